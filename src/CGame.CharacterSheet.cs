/*
 * Draws the character sheet panel and handles its gear input for the character in anv, and holds
 * the game's handlers for damage-over-time icons and for clicking a character. GuiCharacterSheet
 * lays out a header, a scrolled list of attribute rows, and a portrait, silhouette and grid of
 * gear slots, all inside the frame set by CGui.SetRelativeGuiMatrix. Input and drawing run in
 * separate GUI passes: non-Repaint events count every row for the scrollbar, while the Repaint
 * pass draws only the visible rows and processes slot clicks, drags and drops. SelectToon either
 * changes which characters have cid set or points the sheet at a character. SelectTargetedToon
 * resolves a pending target choice into a warning, an item use or a queued ability.
 */
using System;
using UnityEngine;

internal partial class CGame : MonoBehaviour
{
    private void GuiCharacterSheet(Vector2 Pos, float Scale)
    {
        float pos;
        // b.c.J serves as "no slot under the mouse"; the drop and right-click checks at the end
        // compare against it.
        b.c hoveredSlot = b.c.J;
        Rect rect = new Rect(-660f, -300f, 600f, 600f);
        Rect rect2 = new Rect(rect.x + 30f, rect.y + 30f, 60f, 60f);
        // Scale and Pos.y go by ref, so the call can change the panel's scale and vertical
        // position before the GUI frame is set from them.
        BindScaleAndGetCenterY(rect.height, ref Scale, ref Pos.y, G.a, G.A);
        CGui.SetRelativeGuiMatrix(Pos, Scale);
        CGui.SetFontSize(18f, b.p.b);
        // Frame, icon, title and banner are drawn only in the Repaint pass, and DeclareZone claims
        // the mouse there, when CGui.OnGUI checks whether a click hit the GUI.
        if (Event.current.type == EventType.Repaint)
        {
            // Border is half the width times 24/1000: for the 600-unit panel, 7.2 units on each
            // side.
            Rect frame = CGui.AddBorder(rect, (((rect.width * 0.5f) * 24f) / 1000f), 0f, 0f);
            frame.x -= 0.705f;
            frame.y += 0.272f;
            CGui.DrawTexture(frame, CGui.q.aM, CGui.r.A);
            CGui.DeclareZone(rect, null);
            Rect iconRect = new Rect(rect.x + (rect.width * 0.049f), rect.y + (rect.height * 0.048f), rect.width * 0.111f, rect.height * 0.111f);
            CSpecialization mainSpecialization = this.anv.cjv.GetMainSpecialization();
            CGui.DrawTexture(iconRect, (mainSpecialization != null) ? mainSpecialization.GetIcon() : CGui.GetTexture(CGui.q.w, CGui.r.A));
            if (CGui.IsMouseIn(iconRect) && (mainSpecialization != null))
            {
                CGui.SetToolTip(CMenuSys.GetText("Specialization", true, 0) + " : " + mainSpecialization.GetName(this.anv.cis), b.p.a, true, false);
            }
            // CGui.Text returns its rect in real screen pixels (avh), not in the panel's frame.
            Rect titleRect = CGui.Text(string.Concat(new object[] { this.anv.cio, " : ", (mainSpecialization != null) ? mainSpecialization.GetName(this.anv.cis) : this.anv.cia.GetName(this.anv.cis), " ", CMenuSys.GetText("ToonLevel", true, 0), " ", ((CEntity)this.anv).B, " (", this.anv.cib.GetName(this.anv.cis), ", ", CMenuSys.GetText("SexGender", true, this.anv.cis), ")" }), rect.x + (rect.width * 0.204f), rect.y + (rect.height * 0.087f), CGui.S.a, CGui.S.A, true, false, 99999f, null, 5f);
            // Converted back into the current frame first because IsMouseIn expects a frame rect
            // and converts it to pixels itself.
            if (CGui.IsMouseIn(CGui.AutoGetVirtualRect(titleRect)))
            {
                CGui.SetToolTip(this.anv.cib.GetTip(this.anv, this.anv.cis, false), b.p.a, true, false);
            }
            Rect banner = frame;
            Vector2 center = rect.center;
            banner.x = center.x;
            banner.width = rect.width * 0.75f;
            banner.x -= banner.width * 0.5f;
            banner.height = (banner.width * 270f) / 1180f;
            banner.y = rect.y - (banner.height * 0.55f);
            CGui.DrawTexture(banner, CGui.q.aM, CGui.r.a);
        }
        rect2.y += rect2.height + 4f;
        CGui.SetFontSize(17f, b.p.b);
        rect2.y += 22f;
        rect2.x += 17f;
        // Worked from the defaults: rect2.y ends at -184, so the list gets 600 - 30 - 116 = 454
        // units of height.
        Rect listRect = new Rect(rect2.x + 5f, rect2.y, (rect.width * 0.5f) - 5f, (rect.height - 30f) - (rect2.y - rect.y));
        listRect.width -= 6f;
        // Rows are 22 units high; 454 units gives 20 whole rows (440), and the 14 units left over
        // are split evenly above and below (7 each).
        int visibleLines = Mathf.FloorToInt(listRect.height / 22f);
        float fullHeight = listRect.height;
        listRect.height = 22f * visibleLines;
        listRect.y += (fullHeight - listRect.height) * 0.5f;
        // topY keeps the list's top so the portrait on the right can be aligned with it later.
        float topY = rect2.y;
        rect2.y = listRect.y;
        rect2.x = listRect.x + 5f;
        rect2.width = listRect.width - 5f;
        rect2.height = 22f;
        // Rows tied to attribute e, and the c_md_FSFLogStats and c_md_FSCLogStats groups, are
        // shown only when that attribute is above zero.
        bool hasResource = this.anv.GetAttribute(B.i.e) > 0f;
        // Rating percentages use the B of the selected CMob when CGuiSelectable.A's avz has afr
        // equal to CEntity.T.C, and anv's B otherwise.
        int ratingLevel = ((CGuiSelectable.A != null) && (CGuiSelectable.A.avz.afr == CEntity.T.C)) ? ((CEntity)(CGuiSelectable.A.avz as CMob)).B : ((CEntity)this.anv).B;
        // line counts every row, header or value, from the top of the list whether shown or not;
        // apj is the first row shown.
        int line = 0;
        // c_md_LifeStyleBarLabels is read with the same index i, so header labels stay parallel to
        // these groups; null groups are skipped.
        B.i[][] groups = c_CombatLogStats;
        for (int i = 0; i < groups.Length; i++)
        {
            B.i[] group = groups[i];
            if (group != null)
            {
                // apb is listed only when anv's weapon desc for slot b.c.F has ckx set, and
                // c_md_AttackStyleLogStats only when it has not, so one of the two is shown.
                if (group == apb)
                {
                    if (!this.anv.GetWeaponDesc(b.c.F).ckx)
                    {
                        continue;
                    }
                }
                else if (group == c_md_AttackStyleLogStats)
                {
                    if (this.anv.GetWeaponDesc(b.c.F).ckx)
                    {
                        continue;
                    }
                }
                else if (((group == c_md_FSFLogStats) || (group == c_md_FSCLogStats)) && !hasResource)
                {
                    continue;
                }
                if (Event.current.type == EventType.Repaint)
                {
                    // A header past the last visible row ends the whole list, including groups
                    // after it.
                    if ((line - apj) >= visibleLines)
                    {
                        break;
                    }
                    // Headers scrolled above apj are counted but not drawn.
                    if (line >= apj)
                    {
                        GUI.color = Color.red;
                        CGui.Text(CMenuSys.GetText(c_md_LifeStyleBarLabels[i], true, 0), rect2, true, CGui.S.a, CGui.S.A, null, 5f);
                        GUI.color = Color.white;
                        rect2.y += 22f;
                    }
                }
                line++;
                for (int j = 0; j < group.Length; j++)
                {
                    B.i attr = group[j];
                    // Outside Repaint, and for rows above the scroll position, rows are only
                    // counted; the same skips as in drawing apply so the count matches the rows a
                    // Repaint would draw.
                    if ((Event.current.type != EventType.Repaint) || (line < apj))
                    {
                        if ((attr == B.i.e) && !hasResource)
                        {
                            continue;
                        }
                        if (attr == B.i.r)
                        {
                            // Attribute r is kept only where (group is apb) equals ckx: in apb
                            // when ckx is set, in every other group when it is not.
                            if ((group == apb) ^ this.anv.GetWeaponDesc(b.c.F).ckx)
                            {
                                continue;
                            }
                        }
                        line++;
                        continue;
                    }
                    if ((line - apj) >= visibleLines)
                    {
                        break;
                    }
                    string text = null;
                    bool isRating = false;
                    if (attr == B.i.r)
                    {
                        if ((group == apb) ^ this.anv.GetWeaponDesc(b.c.F).ckx)
                        {
                            continue;
                        }
                        text = CMenuSys.GetText("DamagePerSecond", true, 0) + ": " + this.anv.GetDps().ToString("f1");
                    }
                    else if (attr == B.i.R)
                    {
                        text = string.Concat(new object[] { CMenuSys.GetText("Experience", true, 0), ": ", this.anv.B, " / ", this.anv.b });
                    }
                    else
                    {
                        float value;
                        isRating = CClassDesc.IsRating(attr);
                        if (isRating)
                        {
                            value = this.anv.GetAttributeRatio(attr, ratingLevel) * 100f;
                        }
                        else
                        {
                            value = this.anv.GetAttribute(attr);
                        }
                        // Attributes below 5 show the current value plus the base value cut to an
                        // integer.
                        if (((int)attr) < 5)
                        {
                            value += (int)this.anv.GetBaseAttribute(attr);
                        }
                        switch (attr)
                        {
                            case B.i.c:
                                text = this.anv.abo + " / " + ((int)value);
                                break;

                            case B.i.e:
                                if (!hasResource)
                                {
                                    // continue inside the switch goes to the next attribute,
                                    // skipping the row and its line++.
                                    continue;
                                }
                                text = this.anv.abp + " / " + ((int)value);
                                break;

                            default:
                                // IsInt attributes use the default format; others one decimal,
                                // e.g. 12.34 shows as "12.3".
                                text = value.ToString(CClassDesc.IsInt(attr) ? "" : "f1");
                                break;
                        }
                        text = CMenuSys.GetText(CClassDesc.GetName(attr), true, 0) + ": " + text;
                        if (isRating)
                        {
                            text = text + "%";
                        }
                    }
                    line++;
                    CGui.Text(text, rect2, false, CGui.S.a, CGui.S.A, null, 5f);
                    rect2.y += 22f;
                    if (CGui.IsMouseInTextZone())
                    {
                        switch (attr)
                        {
                            case B.i.d:
                            case B.i.f:
                            case B.i.E:
                            case B.i.F:
                                text = CMenuSys.GetText("RegenTip", true, 0);
                                break;

                            case B.i.r:
                                text = CMenuSys.GetText("DpsTip", true, 0);
                                break;

                            case B.i.R:
                                text = CMenuSys.GetText("ExperienceTip", false, 0);
                                break;

                            default:
                                text = CMenuSys.GetText(CClassDesc.GetName(attr) + "Tip", false, 0);
                                break;
                        }
                        if (text != null)
                        {
                            // akg is a shared buffer; it is emptied before BreakLine fills it with
                            // the tip wrapped at 40.
                            akg.Length = 0;
                            CToo.BreakLine(text, 40, akg);
                            text = akg.ToString();
                        }
                        // For attributes below 0x20 the tip adds the base value and the signed
                        // difference, coloured green when above the base and red when below, but
                        // only when they differ.
                        if (((int)attr) < 0x20)
                        {
                            float current = this.anv.GetAttribute(attr);
                            float baseValue = this.anv.GetBaseAttribute(attr);
                            if (((int)attr) < 5)
                            {
                                current += baseValue;
                            }
                            if (!CMath.Same(current, baseValue))
                            {
                                if (text != null)
                                {
                                    text = text + "\n\n";
                                }
                                bool displayInt = CClassDesc.IsDisplayInt(attr);
                                bool isBonus = CMath.Bigger(current, baseValue);
                                text = text + string.Format(CMenuSys.GetText(isBonus ? "BaseBonus" : "BaseMalus", true, 0), displayInt ? Mathf.RoundToInt(baseValue).ToString() : baseValue.ToString("0.0"), CGui.ColorTag(CToo.GetSignFormat(current - baseValue, displayInt), isBonus));
                            }
                        }
                        if (isRating && (attr != B.i.P))
                        {
                            if (text != null)
                            {
                                text = text + "\n\n";
                            }
                            text = text + this.GetRatingRates(attr, this.anv.GetAttribute(attr), ratingLevel, ((CEntity)this.anv).B);
                        }
                        if (text != null)
                        {
                            CGui.SetToolTip(text, b.p.a, true, false);
                        }
                    }
                }
            }
        }
        if (Event.current.type == EventType.Repaint)
        {
            // Post-increment: the header's index is compared with the window before line moves on
            // to the first stat row.
            if ((line++ - apj) < visibleLines)
            {
                GUI.color = Color.red;
                CGui.Text(CMenuSys.GetText("CharStats", true, 0), rect2, true, CGui.S.a, CGui.S.A, null, 5f);
                GUI.color = Color.white;
                rect2.y += 22f;
                for (int index = 0; index < this.anv.cjs.Length; index++)
                {
                    if ((line++ - apj) >= visibleLines)
                    {
                        break;
                    }
                    // Text codes are "CharStat" plus a two-digit index, e.g. index 3 reads
                    // "CharStat03", and the value comes from GetString with that index as CToon.h.
                    CGui.Text(CMenuSys.GetText("CharStat" + index.ToString("00"), true, 0) + ": " + this.anv.GetString((CToon.h) index), rect2, false, CGui.S.a, CGui.S.A, null, 5f);
                    rect2.y += 22f;
                }
            }
        }
        else
        {
            // Matches the header plus one row per cjs entry that the Repaint branch would count.
            line += this.anv.cjs.Length + 1;
        }
        // Only non-Repaint passes reach the end with every row counted, because Repaint breaks out
        // early; apk keeps that total for the scrollbar.
        if (Event.current.type != EventType.Repaint)
        {
            this.apk = line;
        }
        listRect.width = 15f;
        // Places the 15-unit bar 27.5 units left of the list.
        listRect.x -= (listRect.width + 2.5f) + 10f;
        // VerticalScrollbar clamps the result to 0 through apk minus visibleLines (never below 0);
        // its wheel zone is widened by the list's width and a notch moves 3 rows. It runs in every
        // pass so the slider gets its input events.
        this.apj = Mathf.RoundToInt(CGui.VerticalScrollbar(listRect, this.apj, visibleLines, 0f, this.apk, rect2.width + 2.5f, 3f));
        // Everything after this, including slot clicks and drops, runs only in the Repaint pass.
        if (Event.current.type != EventType.Repaint)
        {
            return;
        }
        int rows = ant.GetLength(0);
        int columns = ant.GetLength(1);
        // Cells are 60 units with a 79.98 step, so the width is the step per column minus the last
        // gap: 3 columns give 219.96.
        float gridWidth = (79.979996f * columns) - 19.98f;
        float gridHeight = (79.979996f * rows) - 19.98f;
        // The grid is right-aligned 30 units inside the panel's right edge.
        pos = rect.xMax - gridWidth;
        pos -= 30f;
        rect2.x = pos;
        float gridX = pos;
        pos = 135f;
        rect2.height = pos;
        rect2.width = pos;
        rect2.y = topY;
        // The 135-unit portrait is centred over the grid at the list's top.
        rect2.x = gridX + (gridWidth * 0.5f) - (rect2.width * 0.5f);
        CGui.Draw9Cell(rect2, akn);
        CGui.DrawTexture(CGui.AddBorder(rect2, 0f, 0f, 0f), this.anv.cju);
        rect2.y = topY + rect2.height + 9.99f;
        Rect silhouetteRect = new Rect(gridX, rect2.y, gridWidth, gridHeight);
        // The silhouette covers the grid's area just below the portrait; GUI.DrawTexture is called
        // directly, so the rect goes through AutoGetLocal first.
        GUI.DrawTexture(CGui.AutoGetLocal(silhouetteRect), CGui.GetSilouhette(this.anv.cib.adg, this.anv.cis, true), ScaleMode.ScaleToFit);
        CItem draggedItem = this.GetDraggedItem();
        CItemDesc draggedDesc = (draggedItem != null) ? draggedItem.axi : null;
        CItemDesc highlightDesc = null;
        // Without a drag, slots that can take amr's item are highlighted; during a drag, those
        // that can take the dragged item.
        if ((draggedItem == null) && (this.amr != null))
        {
            highlightDesc = this.amr.axi;
        }
        else
        {
            highlightDesc = draggedDesc;
        }
        pos = 60f;
        rect2.height = pos;
        rect2.width = pos;
        int slotIndex = 0;
        for (int row = 0; row < rows; row++)
        {
            rect2.x = gridX;
            for (int column = 0; column < columns; column++)
            {
                b.c slot = ant[row, column];
                bool canWield = (highlightDesc != null) && highlightDesc.CanWield(slot, this.anv, false);
                // A true result makes this the hovered slot for the drop and right-click handling
                // after the loop.
                if (GuiGearSlot(rect2, row, column, false))
                {
                    hoveredSlot = slot;
                    CItem item = this.anv.cih[(int) slot];
                    if (draggedItem != null)
                    {
                        if (canWield)
                        {
                            CGui.DrawTexture(rect2, CGui.q.V, CGui.r.B);
                            // Cleared so the state-A highlight at 368 is not drawn again over the
                            // state-B one on the hovered slot.
                            canWield = false;
                        }
                    }
                    else if (item != null)
                    {
                        if (CInput.B)
                        {
                            CGui.DrawTexture(rect2, CGui.q.V, CGui.r.B);
                        }
                        else
                        {
                            CGui.DrawTexture(rect2, CGui.q.V, CGui.r.A);
                        }
                    }
                    if (CInput.UseRightButtonDown())
                    {
                        // Slots F and f cannot be changed while Fighting is set; the same check guards
                        // starting a drag.
                        if (this.ako.Fighting && ((slot == b.c.F) || (slot == b.c.f)))
                        {
                            CGui.SetWarning(CMenuSys.GetText("WarnEquipCombat", true, 0));
                        }
                        else if ((this.anv.cih[(int) slot] != null) && this.ako.AddToInventory(this.anv.cih[(int) slot], false))
                        {
                            // The slot is emptied only when AddToInventory accepted the item, then
                            // GearUpdated runs for the changed gear.
                            this.anv.cih[(int) slot] = null;
                            this.anv.GearUpdated();
                        }
                    }
                    else if (CInput.awi && (item != null))
                    {
                        if (this.ako.Fighting && ((slot == b.c.F) || (slot == b.c.f)))
                        {
                            CGui.SetWarning(CMenuSys.GetText("WarnEquipCombat", true, 0));
                        }
                        else
                        {
                            // slotIndex counts row by row, so row 1, column 2 of a 3-column grid
                            // gives 5 and alw becomes 89.
                            this.alw = slotIndex + 84;
                        }
                    }
                }
                if (canWield)
                {
                    CGui.DrawTexture(rect2, CGui.q.V, CGui.r.A);
                }
                slotIndex++;
                rect2.x += 79.979996f;
            }
            rect2.y += 79.979996f;
        }
        // A release with a dragged item equips it on amo when that is set, otherwise in the
        // hovered slot if CanWield allows; both clear alw to -1.
        if (draggedDesc != null)
        {
            if (CInput.a)
            {
                if (this.amo != null)
                {
                    Equip(this.amo, draggedDesc, this.alw, b.c.J);
                    this.alw = -1;
                }
                else if (hoveredSlot != b.c.J)
                {
                    if (draggedDesc.CanWield(hoveredSlot, this.anv, false))
                    {
                        Equip(this.anv, draggedDesc, this.alw, hoveredSlot);
                        this.alw = -1;
                    }
                }
            }
            else if ((this.amo != null) && !draggedItem.Usable())
            {
                SetToolTip(draggedItem, true, 0, false);
            }
        }
        // A right click inside the panel that is not on a filled slot calls ShowExtra.
        if (rect.Contains(CGui.avj) && CInput.UseRightButtonDown() && ((hoveredSlot == b.c.J) || (this.anv.cih[(int) hoveredSlot] == null)))
        {
            this.ShowExtra(false, CGame.a.C);
        }
    }

    internal bool GuiDot(CDot Dot, ref Rect DotIco)
    {
        Graphics.DrawTexture(CGui.AutoGetLocal(DotIco), Dot.aeq.zm);
        // Example: a total duration of 10 with 4 elapsed gives ratio 0.4, a cut-off of 0.6 for the
        // atw cooldown material, and 6 remaining.
        float duration = Dot.aet * Dot.aeq.E * Dot.aew;
        float elapsed = (float) (ale - Dot.m_Time);
        float ratio = elapsed / duration;
        float remaining = duration - elapsed;
        CGui.atw.SetFloat("_Cutoff", 1f - ratio);
        Graphics.DrawTexture(CGui.AutoGetLocal(DotIco), CGui.GetTexture(CGui.q.W, CGui.r.A), CGui.atw);
        // Dot.B is printed over the icon at three quarters of its height only when above 1.
        if (Dot.B > 1)
        {
            CGui.SetFontSize(DotIco.height * 0.75f, b.p.b);
            CGui.Text(Dot.B.ToString(), DotIco.x + (DotIco.width * 0.5f), DotIco.y + (DotIco.height * 0.5f), CGui.S.A, CGui.S.A, true, false, 99999f, null, 5f);
        }
        // Returns true only when the mouse is on the icon, after setting its tooltip.
        if (!CGui.IsMouseIn(DotIco))
        {
            return false;
        }
        akg.Length = 0;
        Dot.aeq.GetToolTip(Dot.aey, 0f, Dot.aeo, true, remaining, akg, null);
        // An optional "ChTip" + yv text is formatted with C and aex in the green colour tag and
        // appended to the tooltip.
        string text = CMenuSys.GetText("ChTip" + Dot.aeq.yv, false, 0);
        if (text != null)
        {
            akg = akg + string.Format(text, CGui.ColorTag(Dot.C.ToString(), true), CGui.ColorTag(Dot.aex.ToString(), true));
        }
        CGui.SetToolTip(akg.ToString(), b.p.a, true, false);
        return true;
    }

    private void SelectTargetedToon(CToon Toon, CDot Dot = null)
    {
        bool targeting = GuiTargeting();
        if (targeting && amt.Is(CAbilityDesc.r.N) && ReferenceEquals(Toon, this.amn))
        {
            CGui.SetWarning(CMenuSys.GetText("CantCastOnU", true, 0));
        }
        else if (targeting && amt.Is(CAbilityDesc.r.J) && !Toon.IsDead())
        {
            CGui.SetWarning(CMenuSys.GetText("TargetConscious", true, 0));
        }
        else
        {
            // A dead target gets a warning unless targeting with an ability that has flag J.
            if (Toon.IsDead() && (!targeting || !amt.Is(CAbilityDesc.r.J)))
            {
                CGui.SetWarning(CMenuSys.GetText(c.b.Cd, 0));
            }
            else if (this.amq != null)
            {
                // Returning here skips the clearing at the end, so targeting stays active.
                if (!Toon.CanUse(this.amq))
                {
                    return;
                }
                int inventorySmallestStackIndex = this.ako.GetInventorySmallestStackIndex(this.amq);
                // The item is taken from the smallest stack only when one is found and Use
                // succeeds.
                if ((inventorySmallestStackIndex >= 0) && Toon.Use(this.amq))
                {
                    this.ako.RemoveFromInventory(inventorySmallestStackIndex);
                }
            }
            else if (this.amn != null)
            {
                this.amn.Enqueue(this.ams, Toon, Dot);
            }
        }
        // Every path except the early return ends targeting and moves aus, the button-down
        // position, off screen to (-100, -100).
        this.ClearGuiTargeter();
        CInput.awi = false;
        CGui.aus = new Vector2(-100f, -100f);
    }

    private void SelectToon(CToon Toon)
    {
        if (!this.k || ((this.akz != a.D) && (this.akz != a.a)))
        {
            if (!ajl)
            {
                // With exactly one character selected, clicking one that already has cid sets it
                // on every party member; otherwise only the clicked one keeps it.
                if ((this.ako.GetNbSelected() == 1) && Toon.cid)
                {
                    for (int i = 0; i < this.ako.bvt.Length; i++)
                    {
                        this.ako.bvt[i].cid = true;
                    }
                }
                else
                {
                    for (int j = 0; j < this.ako.bvt.Length; j++)
                    {
                        this.ako.bvt[j].cid = false;
                    }
                    Toon.cid = true;
                }
            }
        }
        else
        {
            // Otherwise the clicked character becomes anv, the one the sheet shows.
            this.anv = Toon;
        }
    }
}
