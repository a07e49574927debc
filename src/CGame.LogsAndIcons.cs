/*
 * Draws in-game GUI panels with Unity's immediate-mode GUI. These are per-side damage indicators,
 * a chat log with a six-row entry list and a detail column, a row of system icons, a damage-rate
 * line graph with its option buttons, and the global action icon bar with a pop-up
 * quick-consumable menu. Each method runs once per GUI event and sets its own GUI matrix, colour
 * and font size. Several methods test for the Repaint event, so each one draws once per frame.
 * State that must survive between events lives in fields. These include the chat log's scroll
 * positions and its selected entry and line (aom, aop, aon, aoq, aor, aoo), the graph's vertical
 * range aos from the previous frame, and the quick menu's mode, count and list (ala, alx, alb).
 */
using System;
using UnityEngine;

internal partial class CGame : MonoBehaviour 
{
    private void GuiDamageIndicator()
    {
        // The matrix is saved before the loop because each indicator rotates GUI.matrix, and it
        // must be restored before the next side is drawn.
        Matrix4x4 savedMatrix = GUI.matrix;
        Rect indicatorRect = new Rect(0, 0, 512, 48); // data below are "hard-coded".
        for (CParty.AttackDirection side = CParty.AttackDirection.Left; (int)side < 3; side++)
        {
            // A side is drawn only while the current time ale is still below that side's stored
            // end time.
            if (ale < ako.AttackedTime[(int)side])
            {
                // Fade timer: AttackedTime holds a per-side end time. With 1.5 s as the span, alpha runs
                // from near 1 down to 0 as that end time approaches; at or past it nothing is
                // drawn.
                float alpha = (float)(ako.AttackedTime[(int)side] - ale) / 1.5f;
                // Above 0.9, the first 0.15 s of the 1.5 s span, alpha ramps up: 1.0 gives 0 and
                // 0.9 gives 1. Between 0.9 and 0.75 it holds at 1. Below 0.75 it falls linearly to
                // 0, so 0.375 becomes 0.375/0.75 = 0.5.
                if (alpha > 0.9f) 
                {
                    alpha = (1.0f - alpha) * 10.0f;
                }
                else if (alpha < 0.75f)
                {
                    alpha = Mathf.Lerp(1, 0, 1.0f - alpha / 0.75f);
                }
                else
                {
                    alpha = 1.0f;
                }

                // Each step in the side's integer value adds 90 degrees of rotation; a side whose
                // value is 1 is turned 180 degrees.
                float angle = 90f * (1 + (int)side);
                switch (side)
                {
                    case CParty.AttackDirection.Left:
                    case CParty.AttackDirection.Right:
                        // The rotation happens about the rect's centre, so x is chosen to place
                        // that centre rather than the corner. For Right the centre ends at
                        // CGui.aun + 5 + 48, and for Left at CGui.e - 5 - 48.
                        indicatorRect.y = aol * 0.5f - indicatorRect.height * 0.5f;
                        if (side == CParty.AttackDirection.Right)
                        {
                            indicatorRect.x = CGui.aun + 5 - indicatorRect.width * 0.5f + indicatorRect.height;
                        }
                        else
                        {
                            indicatorRect.x = CGui.e - 5 - indicatorRect.width * 0.5f - indicatorRect.height;
                        }
                        break;
                    // Any other side is centred horizontally at 512 and sits one strip height plus
                    // 5 above aol.
                    default:
                        indicatorRect.x = 512f - indicatorRect.width * 0.5f;
                        indicatorRect.y = aol - 5 - indicatorRect.height;
                        break;
                }

                // The indicator is red at half the computed alpha, so even at full strength it is
                // drawn at 50% opacity.
                GUI.color = CGui.GetColor(1, 0, 0, alpha * 0.5f);
                CGui.RotateAroundPivot(angle, indicatorRect.center);
                CGui.DrawTexture(indicatorRect, CGui.q.U, CGui.r.A);

                // Without this reset, each rotation would stack on the previous side's rotation.
                GUI.matrix = savedMatrix;
                GUI.color = UnityEngine.Color.white;
            }
        }
    }

    /// <summary>
    /// Lays out the entry list to the left of the origin and the detail column to the right of it,
    /// both inside one shared background.
    /// </summary>
    private void GuiChatLog(Vector2 Pos, float Scale, float GlobalIconHalfWidth = 0)
    {
        // Each row reserves 96 units for a portrait plus 16 of margins. With GlobalIconHalfWidth
        // 150, a row is 362 wide and its text 250 wide.
        float entryWidth = 512 - GlobalIconHalfWidth;
        float textWidth = entryWidth - 96 - 16;
        float entryHeight = 116; // data below are "hard-coded".

        // logs
        Rect logRect = new Rect(0, 0, entryWidth, 6 * entryHeight);
        CGui.atj.wordWrap = true;
        CGui.atj.alignment = TextAnchor.MiddleLeft;
        CGui.atj.fontSize = CGui.ati.fontSize = 15;
        // The list ends 30 units left of the origin and is centred vertically on it; with 116-unit
        // rows it spans y from -348 to 348.
        logRect.x = -30f - logRect.width;
        logRect.y -= logRect.height * 0.5f;


        // The background starts 35 left of the list and is widened by 60 + 70 plus another list
        // width, so it also covers the detail column that starts at x = 30.
        Rect itemRect, backgroundRect = logRect;
        backgroundRect.x -= 35;
        backgroundRect.width += 60 + logRect.width + 70;
        backgroundRect.y -= 25;
        backgroundRect.height += 50;
        // Scale and Pos.y are passed by reference, so the matrix set next uses whatever values
        // this call leaves in them.
        BindScaleAndGetCenterY(backgroundRect.height, ref Scale, ref Pos.y, G.a, G.a);
        CGui.SetRelativeGuiMatrix(Pos, Scale);
        CGui.SetFontSize(15);
        // The background grows by 8% in width and 12% in height, and half of each growth is
        // subtracted from x and y so it stays centred.
        backgroundRect.x -= backgroundRect.width * 0.04f;
        backgroundRect.width *= 1.08f;
        backgroundRect.y -= backgroundRect.height * 0.06f;
        backgroundRect.height *= 1.12f;
        CGui.DrawTexture(backgroundRect, CGui.q.am, CGui.r.A);
        CGui.DeclareZone(backgroundRect);

        // 6 on 6
        if (CStory.ChatLog.Count > 6)
        {
            // A scrollbar appears only when there are more than six entries. aom is the index of
            // the first visible entry, and aop is re-found by walking from the head only when that
            // index changes. With 10 entries and scroll 4, rows show entries 4 through 9.
            itemRect = new Rect(logRect.x - 16, logRect.y, 16, logRect.height);
            int newScroll = Mathf.RoundToInt(CGui.VerticalScrollbar(itemRect, aom, 6, 0, CStory.ChatLog.Count, logRect.width, 3));
            if (newScroll != aom)
            {
                aom = newScroll;
                aop = CStory.ChatLog.First;
                for (int i = 0; i < aom; i++)
                {
                    aop = aop.next;
                }
            }
            GUI.color = Color.black;
        }
        else if (CStory.ChatLog.Count == 0)
        {
            GUI.color = Color.black;
            CGui.SetFontSize(20);
            CGui.Text(CMenuSys.GetText("NoChatLog"), logRect);
        }

        // aop is null before the first draw or once the walk above runs off the list; it then
        // restarts at the head, and the detail scroll aon is reset with it.
        if (aop == null)
        {
            aop = CStory.ChatLog.First;
            aon = 0;
        }

        // Locals start from the committed selection (aor, aoq, aoo), but hovering another row
        // replaces them below. That previews the hovered entry's lines in the detail column
        // without changing the fields.
        CStory.ChatLog.Entry selectedLines = aor;
        CStory.ChatLog entry = aop;
        CStory.ChatLog scrollEntry = aoq;
        int lineCount = aoo;
        itemRect = new Rect(logRect.x, logRect.y - 6, entryWidth, entryHeight);
        Color nameColor = CGui.GetColor(0.05f, 0.1f, 0.25f, 1f);
        int row = 0;
        bool hovered;
        while (row < 6 && entry != null)
        {
            hovered = CGui.IsMouseIn(itemRect);
            if (hovered)
            {
                // Lines are counted only for a hovered entry that is not already selected;
                // otherwise the committed count aoo kept from the click is used.
                if (aoq != entry)
                {
                    selectedLines = entry.lines;
                    scrollEntry = entry;
                    lineCount = 0;
                    for (CStory.ChatLog.Entry line = entry.lines; line != null; line = line.next)
                    {
                        lineCount++;
                    }
                }

                // A click on a row toggles it: clicking the selected entry clears the selection,
                // and clicking any other entry commits it with its line count. Either way the
                // detail scroll returns to the top.
                if (Event.current.type == EventType.Repaint && CInput.a)
                {
                    if (aoq == entry)
                    {
                        aoq = null;
                        aor = null;
                    }
                    else
                    {
                        aoq = entry;
                        aor = entry.lines;
                        aoo = lineCount;
                    }
                    aon = 0;
                }
            }

            if (Event.current.type == EventType.Repaint)
            {
                string talkerName;
                string summary = entry.description;
                Texture2D portrait;
                // This assumes every entry has at least one line, since lines is dereferenced
                // without a check.
                CStory.Dialog.GetTalker(entry.lines.talker, out talkerName, out portrait);

                GUI.color = Color.white;
                if (hovered || entry == aoq)
                {
                    // The highlight is 106 wide with its texture's 506:270 aspect, about 56.5
                    // tall. It is centred on the row and raised by a quarter of its height.
                    Rect highlightRect = new Rect(itemRect.center.x, itemRect.y, 106, 0);
                    highlightRect.height = highlightRect.width * (270f / 506f);
                    highlightRect.y -= highlightRect.height * 0.25f;
                    highlightRect.x -= highlightRect.width * 0.5f;

                    CGui.DrawTexture(highlightRect, CGui.GetTexture(CGui.q.ao, hovered ? CGui.r.a : CGui.r.A));
                }

                // Separators go only under the first five rows, so none is drawn below the sixth.
                if (row < 5)
                {
                    Rect separatorRect = new Rect(itemRect.x + 8, itemRect.yMax + 16, itemRect.width - 16, 24);
                    separatorRect.y -= separatorRect.height;
                    CGui.DrawTexture(separatorRect, CGui.GetTexture(CGui.q.ao, CGui.r.b));
                }

                GUI.color = Color.black;
                if (portrait != null)
                {
                    Rect portraitRect = new Rect(itemRect.x + 8, itemRect.y + 8, 96, 96);
                    Graphics.DrawTexture(CGui.AutoGetLocal(portraitRect), portrait, CGui.aub);

                    if (talkerName != null)
                    {
                        GUI.color = nameColor;
                        CGui.SetFontSize(12.75f);
                        // The name box reuses the portrait rect, moved to start just below the
                        // portrait and 15 units tall.
                        portraitRect.y = portraitRect.yMax;
                        portraitRect.height = 15;
                        portraitRect = CGui.AddBorder(portraitRect, 7, 0, 0);
                        CGui.Text(talkerName, portraitRect);

                        // The font size is set back to 15 directly on the style after the smaller
                        // name text.
                        CGui.ati.fontSize = 15;
                        GUI.color = Color.black;
                    }
                }

                CGui.SetFontSize(15);
                // The summary is built once and cached on the entry (description), so the costly trimming
                // loop below does not run every frame.
                if (summary == null)
                {
                    // time is a count of seconds. For example 3725 becomes "1:02:05".
                    int hours = entry.time / 3600;
                    int minutes = (entry.time / 60) % 60;
                    int seconds = entry.time % 60;
                    // The same header and first-line format feeds the trimming loop; its spaces
                    // count as cut points too.
                    summary = string.Format("-- {0}:{1}:{2} --\n{3}", hours, minutes.ToString("00"), seconds.ToString("00"), entry.lines.text);
                    char[] separators = { ' ', '\n' };
                    // Each pass drops everything from the last space or newline onward until the
                    // text fits the row height. If no separator is left, the text becomes "[...]".
                    // Every pass either shortens the string or breaks, so the loop ends.
                    while (true)
                    {
                        float height = CGui.GetVirtualH(CGui.ati, summary, textWidth);
                        if (height <= itemRect.height)
                        {
                            break;
                        }

                        int cut = summary.LastIndexOfAny(separators);
                        if (cut == -1)
                        {
                            summary = "[...]";
                            break;
                        }
                        else
                        {
                            summary = summary.Substring(0, cut);
                        }
                    }
                    entry.description = summary;
                }
                Rect textRect = new Rect(itemRect.x + 16 + 96, itemRect.y + 8, textWidth, itemRect.height);
                GUI.Label(CGui.AutoGetLocal(textRect), summary);
            }

            row++;
            entry = entry.next;
            itemRect.y += itemRect.height;
        }

        // allShown turns false when a detail line would pass the bottom of the column, which
        // forces the detail scrollbar on below.
        bool allShown = true;
        if (selectedLines != null)
        {
            // The detail column starts 30 units right of the origin, mirroring the list's 30-unit
            // gap on the left.
            itemRect = new Rect(30, logRect.y, entryWidth, entryHeight);
            float bottom = logRect.yMax;

            bool first = true;
            CStory.ChatLog.Entry line = selectedLines;
            string talker;
            while (line != null)
            {
                string text = line.text;
                Texture2D icon;
                CStory.Dialog.GetTalker(line.talker, out talker, out icon);

                CGui.SetFontSize(15);
                // A line is at least as tall as the 96-unit portrait, plus 16 of margin: text
                // measuring 40 gives a 112-unit row.
                itemRect.height = Mathf.Max(CGui.GetVirtualH(CGui.ati, text, textWidth), 96) + 16;
                // The first line is always placed even if it overflows, so a selection never shows
                // an empty column.
                if ((itemRect.y + itemRect.height > bottom) && (!first))
                {
                    allShown = false;
                    break;
                }
                first = false;

                if (Event.current.type == EventType.Repaint)
                {
                    Rect labelRect = new Rect(itemRect.x + 16 + 96, itemRect.y + 8, textWidth, itemRect.height);
                    GUI.Label(CGui.AutoGetLocal(labelRect), text);

                    if (icon != null)
                    {
                        Rect iconRect = new Rect(itemRect.x + 8, itemRect.y + 8, 96, 96);
                        Graphics.DrawTexture(CGui.AutoGetLocal(iconRect), icon, CGui.aub);

                        if (talker != null)
                        {
                            GUI.color = nameColor;
                            CGui.SetFontSize(12.75f);
                            CGui.Text(talker, iconRect.x + iconRect.width * 0.5f, iconRect.yMax + 5, CGui.S.A, CGui.S.A, false);
                            CGui.ati.fontSize = 15;
                            GUI.color = Color.black;
                        }
                    }
                }
                line = line.next;
                itemRect.y += itemRect.height;
            }
        }
        else if ((Event.current.type == EventType.Repaint) && (CStory.ChatLog.Count > 0))
        {
            CGui.SetFontSize(20);
            CGui.Text(CMenuSys.GetText("ClickOnLog"), 30 + logRect.width * 0.5f, logRect.center.y, CGui.S.A, CGui.S.A, false);
        }

        // vertical scrollbar
        GUI.color = Color.white;
        // The scrollbar also stays while the committed entry is scrolled down (aon > 0) and is the
        // one shown. This keeps it visible after the remaining lines fit, so the user can scroll
        // back up.
        if (!allShown || ((aon > 0) && (scrollEntry == aoq)))
        {
            itemRect = new Rect(itemRect.x - 16, logRect.y, 16, logRect.height);
            int newScroll = Mathf.RoundToInt(CGui.VerticalScrollbar(itemRect, aon, 6, 0, lineCount, logRect.width, 3));
            if (newScroll != aon)
            {
                aon = newScroll;
                // aor becomes the first visible detail line, found by walking aon steps from the
                // committed entry's first line.
                aor = aoq.lines;
                for (int i = 0; i < aon; i++)
                {
                    aor = aor.next;
                }
            }
        }
        // Restores the style values changed at the start, so later GUI code sees word wrap off,
        // centred text and the default font size.
        CGui.atj.wordWrap = false;
        CGui.atj.alignment = TextAnchor.MiddleCenter;
        CGui.atj.fontSize = 0;
        CGui.SetFontSize();

        if ((Event.current.type == EventType.Repaint) && (backgroundRect.Contains(CGui.avj)) && (CInput.UseRightButtonDown()))
            ShowExtra(false, a.C);
    }

    /// <summary>
    /// Lays out six 60-unit icons leftward from the origin; x is moved before drawing, so the first
    /// one spans -60 to 0.
    /// </summary>
    private void GuiSystemIcon(Vector2 Pos, float Scale)
    {
        CGui.SetRelativeGuiMatrix(Pos, Scale);
        Rect iconRect = new Rect(0, 0, 60, 60);
        for (int i = 0; i < 6; i++)
        {
            iconRect.x -= 60;
            // The position maps to an icon value: 0 gives 18, 1 gives 16, and 2 to 5 give 15 down
            // to 12.
            CGui.q icon = (CGui.q)((i > 1) ? (15 - (i - 2)) : ((i == 0) ? 18 : 16));
            bool hovered = CGui.IsMouseIn(iconRect);
            CGui.r state = (hovered ? (CInput.B ? CGui.r.B : CGui.r.a) : CGui.r.A);
            GUI.color = UnityEngine.Color.white;

            // When q is false the loop stops at this icon, so it and every icon after it are
            // skipped.
            if (icon == CGui.q.I)
            {
                if (!q)
                    break;
            }
            else if ((int)icon - (int)CGui.q.G == (int)akz)
            {
                state = CGui.r.A;
                GUI.color = UnityEngine.Color.gray;
            }

            CGui.DrawTexture(iconRect, icon, state);
            if (hovered && CInput.a && (state != CGui.r.b))
            {
                switch (icon)
                {
                    case CGui.q.J:
                        OpenInGameMenu(global::c.c.B);
                        break;

                    case CGui.q.I:
                        ShowExtra(false, a.C);
                        break;

                    default:
                        SetNewExtraMode(icon);
                        break;
                }
            }

            if (hovered)
            {
                // Tooltip text is looked up by "Gi" followed by the icon texture's name.
                CGui.SetToolTip(CMenuSys.GetText("Gi" + CGui.GetTexture(icon).name), global::b.p.B);
            }
        }
    }

    /// <summary>
    /// Each of the four icons G, g, H and h picks its own mode for ShowExtra(true, …); any other
    /// icon falls back to G's mode.
    /// </summary>
    private void SetNewExtraMode(CGui.q CurrentIco)
    {
        switch (CurrentIco)
        {
            case CGui.q.G: default: ShowExtra(true, a.A); break;
            case CGui.q.g: ShowExtra(true, a.a); break;
            case CGui.q.H: ShowExtra(true, a.B); break;
            case CGui.q.h: ShowExtra(true, a.b); break;
        }
    }

    private void GuiDpsLog(Vector2 Pos, float Scale)
    {
        // x is fixed at 2 and the matrix reset, so the graph sits in plain screen units at the
        // left edge; Pos.y is its bottom.
        Pos.x = 2f;
        CGui.ResetMatrix();

        // graph !
        Rect graphRect = new Rect(Pos.x, Pos.y, 362, 100); // data below are "hard-coded".
        graphRect.y -= graphRect.height;

        Rect rect;
        if (Event.current.type == EventType.Repaint)
        {
            CGui.DeclareZone(graphRect);
            rect = CGui.AutoGetLocal(graphRect);
            GUI.Box(CGui.AddBorder(rect, 4, 0, 0), string.Empty);
            // GL.LoadOrtho uses 0 to 1 coordinates with the origin at the bottom left. The rect is
            // therefore divided by the screen size and flipped vertically: on a 1920 by 1080
            // screen, x 2 becomes about 0.001.
            rect = new Rect(rect.x / Screen.width, 1.0f - rect.yMax / Screen.height, rect.width / Screen.width, rect.height / Screen.height);

            GL.PushMatrix();
            GL.LoadOrtho();

            // Samples appear to be per second: m_LogHistory minutes wide, shifted back m_CombatLogBack minutes. Start
            // is taken modulo the ring buffer length, and the loop below brings a negative result
            // back into range.
            int sampleCount = m_LogHistory * 60, start = ((int) ale - sampleCount - m_CombatLogBack * 60) % ako.bvt[0].cjp[0].Length;
            // C# % keeps the sign, so a negative start needs the length added back. For example,
            // ale 100 with 180 samples and no offset gives -80, which becomes 520 for a 600-sample
            // ring.
            while (start < 0)
            {
                start += ako.bvt[0].cjp[0].Length;
            }

            // scaleY uses aos, the range saved at the end of the previous frame. gridValue is half
            // that range, rounded down to one significant digit: aos 347 gives 173.5, digits 2 and
            // floor 1, so 100.
            float stepX = rect.width / sampleCount, maxValue = 0, scaleY = rect.height / aos, invAverage = 1.0f / m_TimeToDisplay, gridValue = aos * 0.5f;
            Vector3 vertex = Vector3.zero;

            int digits = 0;
            while (gridValue >= 10)
            {
                gridValue *= 0.1f;
                digits++;
            }
            gridValue = Mathf.Floor(gridValue);
            for (int i = 0; i < digits; i++)
                gridValue *= 10.0f;

            // A grid line below a third of the range is raised by half; 100 × 3 < 347, so the line
            // moves to 150.
            if (gridValue * 3 < aos)
                gridValue *= 1.5f;

            m_DpsLogMaterial.color = CGui.GetColor(1, 1, 1, 0.5f);
            m_DpsLogMaterial.SetPass(0);
            // A single horizontal reference line is drawn at gridValue across the whole width.
            GL.Begin(GL.LINES);
            vertex.x = rect.x;
            vertex.y = rect.y + gridValue * scaleY;
            GL.Vertex(vertex);
            vertex.x = rect.xMax;
            GL.Vertex(vertex);
            GL.End();

            foreach (CToon toon in ako.bvt)
            {
                // Members are skipped while cie is false; clicking a member's name below flips
                // cie.
                if (!toon.cie)
                    continue;

                int index = start;
                float posX = rect.x;
                m_DpsLogMaterial.color = toon.cjq;
                m_DpsLogMaterial.SetPass(0);
                GL.Begin(GL.LINES);
                float value = 0f;
                float previousValue = 0f;
                // m_CombatLogMode picks which of the member's sample arrays is plotted; the
                // options below cycle that index through 0 to 2.
                short[] samples = toon.cjp[(int)m_CombatLogMode];
                for (int sample = 0; sample < sampleCount; sample++)
                {
                    // Average mode uses a moving window of m_TimeToDisplay samples going backward and
                    // wrapping. Total mode adds up the samples over the visible span.
                    if (!m_CombatLogTotal)
                    {
                        // The sum runs over m_TimeToDisplay samples ending at index and moving
                        // backward, wrapping to the array end. With 12 it is divided by 12.
                        int sum = 0, cursor = index;
                        for (int j = 0; j < m_TimeToDisplay; j++)
                        {
                            sum += samples[cursor];
                            cursor--;
                            if (cursor < 0)
                                cursor = samples.Length - 1;
                        }
                        value = sum * invAverage;

                        if (value > maxValue)
                            maxValue = value;
                    }
                    else
                    {
                        // In total mode value is never reset, so it becomes a running sum from the
                        // first visible sample.
                        value += samples[index];
                    }

                    // The first sample only seeds previousValue, so sampleCount samples give
                    // sampleCount - 1 segments. Both ends are capped at aos to keep lines inside
                    // the box.
                    if (sample > 0)
                    {
                        vertex.x = posX;
                        vertex.y = rect.y + Mathf.Min(aos, previousValue) * scaleY;
                        GL.Vertex(vertex);
                        posX += stepX;
                        vertex.x = posX;
                        vertex.y = rect.y + Mathf.Min(aos, value) * scaleY;
                        GL.Vertex(vertex);
                    }

                    previousValue = value;
                    index++;
                    if (index >= samples.Length)
                        index = 0;
                }
                GL.End();

                // In total mode only the end-of-span total takes part in the range, whereas
                // average mode checks every sample.
                if ((m_CombatLogTotal) && (value > maxValue))
                    maxValue = value;
                // ciy keeps the last plotted value for the name label drawn below.
                toon.ciy = value;
            }
            GL.PopMatrix();

            int fontSize = 13;
            CGui.SetFontSize(fontSize);
            rect = graphRect;
            rect.height = fontSize;
            foreach (CToon member in ako.bvt)
            {
                string label = member.cio;
                GUI.color = member.cjq;
                if (member.cie)
                {
                    label = label + ": " + member.ciy.ToString("0.#");
                }
                else
                {
                    GUI.color /= 2;
                }
                // The clickable width is estimated as one font size per character of the name, and
                // rows are spaced 1.25 lines apart by each member's cij.
                rect.width = fontSize * member.cio.Length;
                rect.y = graphRect.y + member.cij * fontSize * 1.25f;
                CGui.Text(label, rect.x, rect.y, CGui.S.a, CGui.S.a, true);
                if (CGui.IsMouseIn(rect) && CInput.a)
                    member.cie = !member.cie;
            }
            GUI.color = Color.white;
            // The top value aos is labelled at the top right, and the grid value beside its line
            // at the matching height.
            CGui.Text(aos.ToString("0.#"), graphRect.xMax, graphRect.y, CGui.S.a, CGui.S.A, true);
            int gridLabel = (int)(gridValue);
            CGui.Text(gridLabel.ToString(), graphRect.xMax, graphRect.yMax - gridValue * graphRect.height / aos, CGui.S.a, CGui.S.A, true);

            // The range is used from the next frame on and is never below 10, so a spike rescales
            // the graph one frame late.
            aos = Mathf.Max(10.0f, maxValue);
        }
        else rect = new Rect();

        // options
        rect.x = graphRect.x;
        // The option buttons are laid out on every event, not only Repaint, so they receive
        // clicks; rect is zeroed above only to be assigned.
        rect.width = rect.height = 20;
        rect.y = graphRect.y - rect.height;
        string key = (m_CombatLogTotal) ? "DpsTotal" : "DpsAverage";
        if (CGui.Button(rect, CMenuSys.GetText(key)))
            m_CombatLogTotal = !m_CombatLogTotal;
        if (CGui.IsMouseIn(rect))
            CGui.SetToolTip(string.Format(CMenuSys.GetText("Tip" + key), CAbilityDesc.GetFormattedTime((m_CombatLogTotal ? (m_LogHistory * 60) : m_TimeToDisplay))));

        rect.x += rect.width;
        key = "CombatLog" + ((int) m_CombatLogMode).ToString("00");
        if (CGui.Button(rect, CMenuSys.GetText(key)))
        {
            // Three modes cycle: the value after the third wraps back to A, and the button key
            // follows the mode number ("CombatLog00" and so on).
            m_CombatLogMode = (CToon.H) ((int)(m_CombatLogMode + 1));
            if ((int) m_CombatLogMode == 3)
                m_CombatLogMode = CToon.H.A;
        }
        if (CGui.IsMouseIn(rect))
            CGui.SetToolTip(CMenuSys.GetText("Tip" + key));

        // History and the backward offset together stay within 10 minutes: 3 minutes of history
        // allows up to 7 back. This uses the history before this frame's button change, so the Min
        // below clamps again.
        int maxBack = 10 - m_LogHistory;
        rect.x += rect.width;
        rect.width = (graphRect.xMax - rect.x) * 0.30f;
        rect.x += rect.width * 0.1f;
        m_LogHistory = CGui.ArrowButton(m_LogHistory + CMenuSys.GetText("MinuteSymbol"), rect, m_LogHistory, 1, 10, true, (m_LogHistory == 3) ? 10 : 3);
        if (CGui.IsMouseIn(rect))
            CGui.SetToolTip(CMenuSys.GetText("TipCombatPeriod"));

        rect.x += rect.width * 1.1f;
        if (maxBack > 0)
        {
            m_CombatLogBack = Mathf.Min(maxBack, CGui.ArrowButton("-" + m_CombatLogBack + CMenuSys.GetText("MinuteSymbol"), rect, m_CombatLogBack, 0, maxBack, true, (m_CombatLogBack == 0) ? maxBack / 2 : 0));
            if (CGui.IsMouseIn(rect))
                CGui.SetToolTip(CMenuSys.GetText("TipCombatBack"));
        }

        // The averaging window setting is only shown in average mode, since total mode ignores it.
        if (!m_CombatLogTotal)
        {
            rect.x += rect.width * 1.1f;
            m_TimeToDisplay = CGui.ArrowButton(m_TimeToDisplay + CMenuSys.GetText("SecondSymbol"), rect, m_TimeToDisplay, 1, 60, true, (m_TimeToDisplay == 12) ? 60 : 12);
            if (CGui.IsMouseIn(rect))
                CGui.SetToolTip(CMenuSys.GetText("TipCombatAvrg"));
        }

        GUI.enabled = true;
        CGui.SetFontSize();
    }

    private float GuiGlobalIcon(Vector2 Pos, float Scale)
    {
        // Pos.y is stored in aml before Pos is reused below as the local layout origin.
        aml = Pos.y;
        CGui.SetRelativeGuiMatrix(Pos, Scale);

        float halfWidth = 150f; // data below are "hard-coded".
        Pos.x = -halfWidth;
        Pos.y = -60f;

        CGui.q lastIcon = (k) ? CGui.q.I : CGui.q.G;
        Rect iconRect = new Rect(Pos.x, Pos.y, 60 * ((int)lastIcon - (int)CGui.q.E + 1), 60);

        CGui.DeclareZone(iconRect);
        iconRect.width = 60;

        // K is cleared every call and set again only while a matching consumable is dragged over a
        // quick slot.
        K = false;
        Rect menuRect = new Rect();
        for (CGui.q icon = CGui.q.E; icon <= lastIcon; icon++)
        {
            bool hovered = CGui.IsMouseIn(iconRect);
            bool showTip = hovered;
            int selectedCount = 0;
            CGui.r state = (hovered ? ((CInput.B) ? CGui.r.B : CGui.r.a) : CGui.r.A);
            // The E slot shows icon d instead whenever ShowAttackStop returns true.
            CGui.q shown = ((icon == CGui.q.E) && (ako.ShowAttackStop())) ? CGui.q.d : icon;

            switch (shown)
            {
                case CGui.q.E:
                    if (!ako.ShowAttack())
                        state = CGui.r.b;
                    break;

                case CGui.q.e:
                    selectedCount = ako.GetNbSelected();
                    // When every living member is already selected, the e icon draws as B when
                    // idle and as A while pressed, the reverse of the usual states.
                    if (selectedCount == ako.NbAlive)
                    {
                        if (!hovered)
                            state = CGui.r.B;
                        else if (CInput.B)
                            state = CGui.r.A;
                    }
                    // Releasing the right button over the e icon flips ajl.
                    if ((hovered) && (CInput.UseRightButtonUp()))
                        ajl = !ajl;
                    break;

                case CGui.q.G:
                    if (!k)
                        switch (akz)
                        {
                            case a.a: shown = CGui.q.g; break;
                            case a.B: shown = CGui.q.H; break;
                            case a.b: shown = CGui.q.h; break;
                        }
                    break;

                case CGui.q.F:
                case CGui.q.f:
                    // F reads quick consumable A and f reads B, and an empty slot is drawn in
                    // state b, which blocks clicks below.
                    CItem item = ((shown == CGui.q.F) ? ako.QuickConsumableA : ako.QuickConsumableB);
                    if (item != null)
                    {
                        if (showTip)
                        {
                            SetToolTip(item);
                            showTip = false;
                            // The inventory count is appended to the tooltip text that
                            // SetToolTip(item) just set.
                            CGui.auc += string.Format(CMenuSys.GetText("InInventory"), ako.GetNbItem(item));
                        }
                    }
                    else state = CGui.r.b;
                    if (iconRect.Contains(CGui.avj))
                    {
                        CItem dragged = GetDraggedItem();
                        // A dragged item is accepted only if its description is a consumable of
                        // the kind that matches the slot: A for F and a for f.
                        if ((dragged != null) && (dragged.axi.axt == CItemDesc.Z.C))
                        {
                            CConsumableDesc consumable = (CConsumableDesc)dragged.axi;
                            if (((shown == CGui.q.F) && (consumable.aei == CConsumableDesc.ca.A))
                                || ((shown == CGui.q.f) && (consumable.aei == CConsumableDesc.ca.a)))
                            {
                                state = CGui.r.B;
                                K = true;
                            }
                        }
                        // Holding the button over a filled slot until ali passes CGui.aut by 0.5
                        // opens the quick menu. It records which slot opened it and fills alb with
                        // matching items, whose count goes to alx.
                        if ((hovered) && (CInput.B) && (ali > (CGui.aut + 0.5)) && (item != null))
                        {
                            ala = ((shown == CGui.q.F) ? QuickMenu.a : QuickMenu.B);
                            alx = ako.GetAllMatchingConsumable(item, ref alb);
                        }
                    }
                    // menuRect anchors the menu to the slot that opened it.
                    if (((shown == CGui.q.F) && (ala == QuickMenu.a)) || ((shown == CGui.q.f) && (ala == QuickMenu.B)))
                        menuRect = iconRect;
                    break;
            }

            if ((k) && ((int)shown - (int)CGui.q.G == (int)akz))
            {
                state = CGui.r.A;
                GUI.color = Color.gray;
            }

            CGui.DrawTexture(iconRect, shown, state);
            GUI.color = Color.white;
            if ((hovered) && (CInput.a) && (state != CGui.r.b))
            {
                switch (shown)
                {
                    case CGui.q.e:
                        // The e icon toggles. If all living members are selected, the selection
                        // saved in amg is restored, and if that leaves nobody selected the first
                        // member that is not dead is selected. Otherwise the current selection is
                        // saved to amg and everyone is selected.
                        if (selectedCount == ako.NbAlive)
                        {
                            bool anySelected = false;
                            for (int i = 0; i < ako.bvt.Length; i++)
                            {
                                CToon toon = ako.bvt[i];
                                toon.cid = amg[i];
                                if (toon.IsSelected())
                                    anySelected = true;
                            }

                            if (!anySelected)
                            {
                                for (int i = 0; i < ako.bvt.Length; i++)
                                {
                                    CToon toon = ako.bvt[i];
                                    if (!toon.IsDead())
                                    {
                                        toon.cid = true;
                                        break;
                                    }
                                }
                            }
                        }
                        else
                        {
                            for (int i = 0; i < ako.bvt.Length; i++)
                            {
                                CToon toon = ako.bvt[i];
                                amg[i] = toon.cid;
                                toon.cid = true;
                            }
                        }
                        break;

                    case CGui.q.G:
                    case CGui.q.g:
                    case CGui.q.H:
                    case CGui.q.h:
                        // With k unset the G slot shows a mode variant, but a click on it always
                        // calls ShowExtra(true, a.C); with k set the shown icon chooses the mode.
                        if ((icon == CGui.q.G) && (!k))
                            ShowExtra(true, a.C);
                        else SetNewExtraMode(shown);
                        break;

                    case CGui.q.I:
                        ShowExtra(false, a.C);
                        break;

                    case CGui.q.F:
                    case CGui.q.f:
                        SetGuiTargeter((shown == CGui.q.F) ? ako.QuickConsumableA : ako.QuickConsumableB);
                        break;

                    default:
                        // Every other icon indexes CParty.bvr by its icon value and passes that
                        // entry to Process.
                        ako.Process(CParty.bvr[(int)shown], true, false, 0f);
                        break;
                }
            }

            if (showTip)
            {
                CGui.SetToolTip(CMenuSys.GetText(((state == CGui.r.b) ? "Gid" : "Gi") + CGui.GetTexture(shown).name),
                    global::b.p.B);
            }
            iconRect.x += 60;
        }

        if (ala != QuickMenu.A)
        {
            if (alx > 0)
            {
                // The menu grows upward from the slot, one slot height per item, and its
                // background texture repeats alx times vertically through the texture coordinates.
                menuRect.y -= menuRect.height * alx;
                menuRect.height *= alx;

                CGui.DeclareZone(menuRect);
                Rect texCoords = new Rect(0, 0, 1, alx);
                GUI.DrawTextureWithTexCoords(CGui.AutoGetLocal(menuRect), CGui.GetTexture(CGui.q.u), texCoords);

                // Each item cell is square, with its count drawn at three quarters of the cell's
                // width and height.
                menuRect.height = menuRect.width;
                CGui.SetFontSize(menuRect.height * 0.5f);
                for (int i = 0; i < alx; i++)
                {
                    bool overItem = menuRect.Contains(CGui.avj);
                    CItem choice = alb[i].A;
                    Graphics.DrawTexture(CGui.AutoGetLocal(menuRect), choice.GetIcon(), CGui.aty);
                    CGui.Text(alb[i].aqg.ToString(), menuRect.x + menuRect.width * 0.75f, menuRect.y + menuRect.height * 0.75f, CGui.S.A, CGui.S.A, true);

                    if (overItem)
                    {
                        CGui.DrawTexture(menuRect, CGui.q.V, CGui.r.B);
                        SetToolTip(choice);
                        // Clicking an item stores it in whichever quick slot opened the menu.
                        if (CInput.a)
                        {
                            if (ala == QuickMenu.a)
                                ako.QuickConsumableA = choice;
                            else if (ala == QuickMenu.B)
                                ako.QuickConsumableB = choice;
                        }
                    }

                    menuRect.y += menuRect.height;
                }
                CGui.SetFontSize();
            }
            // The menu mode resets to A as soon as CInput.B is false, so the menu only stays open
            // while B holds.
            if (!CInput.B)
                ala = QuickMenu.A;
        }

        // The half width is returned in scaled units: at scale 0.8 the 150-unit half width gives
        // 120.
        return halfWidth * Scale;
    }
}
