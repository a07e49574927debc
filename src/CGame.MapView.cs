/*
 * Draws the in-game map screen and also holds camera, fog, frost, visibility and save helpers for
 * the same partial class. GuiMap runs once per GUI event. On Repaint it draws the level title and
 * level-switch arrows, the collected keys in columns, and a two-pass cell grid with the player
 * marker. On every event it runs the note palette and the map notes, which can be created, edited,
 * dragged, collapsed and removed. ShowExtra must build m_Palette before the map opens. amx (the
 * level shown), app (the note being edited) and apq (the note being dragged) carry state from one
 * GuiMap call to the next. UpdateVisibility picks one or two locations for UpdateVisibleCells, and
 * Save writes a fixed sequence of chunks after rotating backups.
 */
using UnityEngine;
using System;
using Ext;
using System.IO;
using System.Collections.Generic;

/// <summary>
/// This class contains everything about the gameplay.
/// It also contains a compilation of WalkCube functions and fields.
/// </summary>
partial class CGame : MonoBehaviour
{
     /// <summary>
     /// Switches the extra view on or off and plays a click sound. The default Mode C only toggles
     /// and leaves akz unchanged. Any other Mode also records itself in akz: mode B refreshes akq's
     /// ini, and mode b builds the note palette the first time.
     /// </summary>
     void ShowExtra(bool On, CGame.a Mode = CGame.a.C) {
        // Because && binds tighter than ||, the sound plays when On differs from the stored k, or
        // when On is true and Mode differs from akz.
        if( On ^ k || On && Mode != akz ) {
            CSoundEngine.Play2D("Menu", "ButtonInGame");
        }
        k = On;
        // Any note left in edit mode is dropped, so reopening the view never shows a stale text
        // field.
        app = null;
        if( On && Mode != CGame.a.C ) {
            akz = Mode;
            if( Mode == CGame.a.B ) {
                akq.UpdateIni();
            }
            else {
                // The palette is built only once. Its four entries are indexed by m_PaletteIndex
                // and copied into new notes, so changing their order changes which colour a stored
                // index selects.
                if( Mode == CGame.a.b && m_Palette == null ) {
                    m_Palette = new Color[] {
                        CGui.GetColor(0.75f, 0.5f, 0.25f, 1f),
                        CGui.GetColor(0.1f, 1f, 0.25f, 1f),
                        CGui.GetColor(1f, 0.1f, 0.05f, 1f),
                        CGui.GetColor(0.1f, 0.3f, 1f, 1f),

                    };
                }
            }
        }
    }

     /// <summary>
     /// Lays out and handles the whole map panel in virtual GUI units around Pos at Scale. Most
     /// drawing runs only on Repaint. Note handling and closing the panel with a right click inside
     /// the grid zone run on every event.
     /// </summary>
     void GuiMap(Vector2 Pos, float Scale) {
        // amx and amy are reset only when ako.asq.aza changes. A level the player picked with the
        // arrows therefore stays shown until the current level itself changes.
        if (this.ako.asq.aza != this.amy)
        {
            this.amy = (this.amx = this.ako.asq.aza);
        }
        CLevel level = this.akp.m_Levels[this.amx];
        // The panel is 883.2 units tall with a 4:3 width of about 1177.3 and is centred on the
        // origin. For example, x becomes about -588.7 and y becomes -441.6.
        Rect rect = new Rect(0f, 0f, 0f, 883.19995f);
        rect.width = rect.height * 1.333f;
         rect.x -= rect.width * 0.5f;
         rect.y -= rect.height * 0.5f;
        bool highlightKey = false;
        int keyRow = 0;
        int keyCol = 0;
        
        
        // Scale and Pos.y are passed by ref and may be changed here before they build the GUI
        // matrix below.
        this.BindScaleAndGetCenterY(rect.height, ref Scale, ref Pos.y, CGame.G.B, CGame.G.a);
        CGui.SetRelativeGuiMatrix(Pos, Scale);
        // zone keeps the unenlarged panel for layout and hit tests. rect is then widened by about
        // 1.213 (1177.3 to 1428.4), re-centred by shifting x about 125.5 left, and made taller
        // only downward, to frame the background texture.
        Rect zone = rect;
        Rect colorRect = default(Rect);
        CGui.DeclareZone(zone, null);
        rect.width *= 1.2132702f;
        rect.x -= (rect.width - zone.width) * 0.5f;
        rect.height *= 1.1716247f;
        CGui.DrawTexture(rect, CGui.q.X, CGui.r.A);
        CGui.SetFontSize(45f, global::b.p.b);
        float titleY = zone.y + 45f;
        // Level numbers are shown one-based, so aza 0 is displayed as level 1.
        Rect titleRect = CGui.Text(CGui.Bold(string.Format(CMenuSys.GetText("LevelN"), level.aza + 1)), zone.center.x, titleY);
        CGui.SetFontSize(33.75f, global::b.p.b);
        if (level.azn)
        {
            // The level name is looked up with a key made of m_LangName and the two-digit
            // one-based number. For example, aza 4 gives the suffix "05".
            CGui.Text(CMenuSys.GetText(this.akp.m_LangName + (level.aza + 1).ToString("00")), zone.x + 70f, titleY, CGui.S.a, CGui.S.A);
        }
        // The colour swatches are centred halfway between the right end of the title and the right
        // edge of the zone.
        colorRect.x = (zone.xMax + CGui.GetVirtualX(titleRect.xMax)) * 0.5f;
        colorRect.y = titleY;
        // These three steps move the zone's top to 22.5 below the title. Unity's yMin setter keeps
        // yMax fixed. With the default panel, top is -374.1, height first drops to 815.7, then
        // yMin gives 748.2, and the final +30 gives 778.2, so the zone spans y -374.1 to 404.1.
        float top = titleY + 22.5f;
        zone.height += zone.y - top;
        zone.yMin = top;
        zone.height += 30f;
        if ( Event.current.type == EventType.Repaint )
        {
            // The arrows and the scroll wheel wrap between 0 and maxLevel. For example, with amx 0
            // and ako.B 3, going back lands on level 3. When maxLevel is 0 no arrows are drawn.
            int maxLevel = Mathf.Max(this.amx, this.ako.B);
            if (maxLevel > 0)
            {
                float arrowOffset = Mathf.Max(125f, CGui.GetVirtualW(titleRect.width) * 0.5f);
                float arrowSize = 30f;
                Vector2 arrowPos = new Vector2(-arrowOffset - arrowSize, titleY - arrowSize * 0.5f);
                // A positive wheel step acts like the left arrow (previous level), and a negative
                // step acts like the right arrow.
                int scroll = CInput.GetBinaryAxis("Mouse ScrollWheel");
                if (CGui.Icon(CGui.q.aj, arrowPos, arrowSize, null) || scroll > 0)
                {
                    this.amx--;
                    if (this.amx < 0)
                    {
                        this.amx = maxLevel;
                    }
                    // Clearing app closes any note editor, because notes belong to the level whose
                    // number has just changed.
                    this.app = null;
                }
                arrowPos.x = arrowOffset;
                if (CGui.Icon(CGui.q.ak, arrowPos, arrowSize, null) || scroll < 0)
                {
                    this.amx++;
                    if (this.amx > maxLevel)
                    {
                        this.amx = 0;
                    }
                    this.app = null;
                }
            }
            // Keys in the ring that belong to level amx are stacked in columns of 8. The first
            // column sits left of the zone, the second starts at zone.xMax + 5, and later ones
            // continue rightward. For example, 11 keys give a column of 8 on the left and a column
            // of 3 on the right.
            int nbKeyInLevel = this.ako.GetNbKeyInLevel(this.amx);
            int keyCount = 0;
            Rect keyRect = new Rect(0f, titleY, 60f, 60f);
            Texture2D keyBack = CGui.GetTexture(CGui.q.u, CGui.r.A);
            // The first column starts 65 units left of the zone and half a key below the title
            // line.
            keyRect.x = zone.x - keyRect.width - 5f;
            keyRect.y += keyRect.height * 0.5f;
            bool newColumn = true;
            // The ring is walked as a chain through each element's a link. Only items whose
            // axo.bej equals amx are placed.
            CItem item = this.ako.KeyRing.A as CItem;
            while (item != null)
            {
                if (item.axo.bej == this.amx)
                {
                    if (newColumn)
                    {
                        // The background is drawn once per column. Its texture coordinates repeat
                        // the tile rows times vertically, so one tile covers each key slot.
                        int rows = Mathf.Min(nbKeyInLevel - keyCount, 8);
                        Rect backRect = keyRect;
                        Rect texCoords = new Rect(0f, 0f, 1f, (float)rows);
                        backRect.height *= (float)rows;
                        GUI.DrawTextureWithTexCoords(CGui.AutoGetLocal(backRect), keyBack, texCoords);
                        newColumn = false;
                    }
                    Graphics.DrawTexture(CGui.AutoGetLocal(keyRect), item.GetIcon(), CGui.aty);
                    if (CGui.IsMouseIn(keyRect))
                    {
                        CGui.DrawTexture(keyRect, CGui.q.V, CGui.r.A);
                        this.SetToolTip(item, true, 0, false);
                        // (int)(ali*5) alternates parity each time ali advances by 0.2. The
                        // hovered key's cell at row axo.a and column axo.B is highlighted only on
                        // even steps, which makes it blink.
                        if (((int)(this.ali * 5.0) & 1) == 0)
                        {
                            highlightKey = true;
                            keyRow = item.axo.a;
                            keyCol = item.axo.B;
                        }
                    }
                    keyRect.y += keyRect.height;
                    keyCount++;
                    if (keyCount % 8 == 0)
                    {
                        newColumn = true;
                        // After every 8th key, the slot moves back up 8 rows to start the next
                        // column.
                        keyRect.y -= keyRect.height * 8f;
                        if (keyCount == 8)
                        {
                            keyRect.x = zone.xMax + 5f;
                        }
                        else
                        {
                            keyRect.x += keyRect.width;
                        }
                    }
                }
                item = (((CChainElement)item).a as CItem);
            }
            // The level is finalized before its cells are read, because the grid below reads azb,
            // cell walls and heights.
            level.FinalizeAll(true, true, false);
            // The grid appears when level.azn is set or AutoMapping is on. Otherwise the "NoMap"
            // text is drawn at the centre of the enlarged background rect.
            if ( level.azn || CGame.AutoMapping )
            {
                Matrix4x4 matrix = GUI.matrix;
                Texture2D texCell = CGui.GetTexture(CGui.q.x, CGui.r.A);
                Texture2D texNeighbor = CGui.GetTexture(CGui.q.Y, CGui.r.A);
                Texture2D texVariant1 = CGui.GetTexture(CGui.q.Z, CGui.r.A);
                Texture2D texVariant2 = CGui.GetTexture(CGui.q.z, CGui.r.A);
                Texture2D texContent = CGui.GetTexture(CGui.q.aA, CGui.r.A);
                Texture2D texSloped = CGui.GetTexture(CGui.q.aa, CGui.r.A);
                Texture2D texWall = CGui.GetTexture(CGui.q.aB, CGui.r.A);
                Texture2D texDoor = CGui.GetTexture(CGui.q.ab, CGui.r.A);
                Texture2D texBridge = CGui.GetTexture(CGui.q.aC, CGui.r.A);
                Texture2D texSpecialFloor = CGui.GetTexture(CGui.q.aD, CGui.r.A);
                Vector2 mouseLocal = CGui.AutoGet(CGui.avj);
                // Cells are at most 20 units and otherwise fit the zone minus a 120-unit margin
                // for the key columns. For example, with a zone of 1177.3 by 778.2, 64 columns and
                // 32 rows, the width limit 1057.3/64 = 16.5 wins over 778.2/32 = 24.3.
                float cellSize = Mathf.Min(20f, Mathf.Min((zone.width - 120f) / (float)level.ayw, zone.height / (float)level.ayv));
                Vector2 origin = zone.center;
                // origin is the grid's left edge and bottom edge. Row 0 is drawn at the bottom,
                // and each later row moves up by one cell.
                origin.x -= (float)level.ayw * 0.5f * cellSize;
                origin.y += (float)level.ayv * 0.5f * cellSize;
                rect.height = (rect.width = cellSize);
                // location mirrors the cell being drawn in level coordinates: a starts at
                // level.ayz for rows and B starts at level.d for columns. Those coordinates are
                // compared with the key highlight and passed to neighbour and exit lookups.
                CLocation location = new CLocation((int)level.aza, (int)level.ayz, (int)level.d, global::b.v.C, false);
                Rect playerRect = default(Rect);
                bool playerFound = false;
                // rect, origin and cellSize are converted to local GUI coordinates once, so the
                // inner loop can call GUI.DrawTexture directly.
                rect = CGui.AutoGetLocal(rect);
                origin = CGui.AutoGetLocal(origin);
                cellSize = CGui.GetAutoH(cellSize);
                // Pass 0 draws floors and pass 1 draws walls, doors and exits. Edge marks are
                // therefore drawn over every floor tile, including the tile on the other side of
                // the edge.
                for (int pass = 0; pass < 2; pass++)
                {
                    rect.y = origin.y;
                    location.a = (int)level.ayz;
                    GUI.color = Color.white;
                    int row = 0;
                    int cellIndex = 0;
                    while (row < level.ayv)
                    {
                        rect.x = origin.x;
                        location.B = (int)level.d;
                        for (int col = 0; col < level.ayw; col++)
                        {
                            // azb is row-major with ayw cells per row. cellIndex runs across rows
                            // and restarts at 0 for each pass.
                            CLevel.m cell = level.azb[cellIndex++];
                            if (cell != null)
                            {
                                bool discovered = cell.Is(CLevel.m.N.D);
                                // When level.azp is set every non-null cell is drawn, and
                                // undiscovered ones are shaded gray. Otherwise only discovered
                                // cells are drawn.
                                if (level.azp || discovered)
                                {
                                    if (pass == 0)
                                    {
                                        Texture2D tex = texCell;
                                        // Floor textures are chosen in priority order: special
                                        // floor of the centre face, then bridge variants, then
                                        // sloped, then the cell's bdl variant.
                                        if (cell.bdo[8].bbh == CLevel.f.G.C || cell.bdo[8].bbh == CLevel.f.G.B )
                                        {
                                            tex = texSpecialFloor;
                                        }
                                        else
                                        {
                                            if (cell.bds != null && cell.bds.IsBridge())
                                            {
                                                switch (((CLevel.L)cell.bds).bck)
                                                {
                                                    case CLevel.m.n.B:
                                                        tex = texVariant1;
                                                        break;
                                                    case CLevel.m.n.b:
                                                        tex = texVariant2;
                                                        break;
                                                    default:
                                                        tex = texBridge;
                                                        break;
                                                }
                                            }
                                            else if (cell.m_Sloped)
                                            {
                                                tex = texSloped;
                                                // A sloped tile is rotated by bdv quarter turns
                                                // about a pivot half a unit left of its centre.
                                                // GUI.matrix is restored right after the draw, so
                                                // only this tile is turned.
                                                if ((int)cell.bdv != 0)
                                                {
                                                    Vector2 pivot = rect.center;
                                                    pivot.x -= 0.5f;
                                                    GUIUtility.RotateAroundPivot((float)((int)cell.bdv) * 90f, matrix.MultiplyPoint3x4(pivot));
                                                }
                                            }
                                            else
                                            {
                                                switch (cell.bdl)
                                                {
                                                    case CLevel.m.n.B:
                                                        tex = texVariant1;
                                                        break;
                                                    case CLevel.m.n.b:
                                                        tex = texVariant2;
                                                        break;
                                                    case CLevel.m.n.D:
                                                        // A D-type cell uses the content texture only when
                                                        // bdq.bbd.A is positive. Otherwise it keeps the
                                                        // plain cell texture.
                                                        if (cell.bdq.bbd.A > 0)
                                                        {
                                                            tex = texContent;
                                                        }
                                                        break;
                                                }
                                            }
                                        }
                                        // The blinking key highlight recolours the matching cell
                                        // red, overriding the discovered and undiscovered shading.
                                        if (highlightKey && location.a == keyRow && location.B == keyCol)
                                        {
                                            GUI.color = CGui.GetColor(0.75f, 0.1f, 0.1f, 1f);
                                        }
                                        else
                                        {
                                            GUI.color = (discovered ? Color.white : Color.gray);
                                        }
                                        GUI.DrawTexture(rect, tex);
                                        GUI.matrix = matrix;
                                    }
                                    else
                                    {
                                        for (int wallIndex = 0; wallIndex < 4; wallIndex++)
                                        {
                                            global::b.v wall = (global::b.v)wallIndex;
                                            // A wall of exit type gets a tooltip with the
                                            // one-based target level. A click copies this location
                                            // into apo, faces it toward the opposite wall, sets
                                            // its level to the target, steps one cell along the
                                            // wall's direction (x to column B, z to row a), and
                                            // switches the map to that level.
                                            if (cell.bdn[wallIndex].GetType() == CLevel.e.F.B)
                                            {
                                                bool hovered = false;
                                                location.bek = wall;
                                                int nextLevelNum = cell.GetNextLevelNum(wall);
                                                if (CMapEditor.Contains(rect.center, rect, mouseLocal, wall))
                                                {
                                                    CGui.SetToolTip(string.Format(CMenuSys.GetText("MapNextLevel"), nextLevelNum + 1), global::b.p.B, true, true);
                                                    if (CGui.IsMouseIn(CGui.GetAutoVirtualRect(rect)))
                                                    {
                                                        hovered = true;
                                                        if (CInput.a)
                                                        {
                                                            this.apo.Set(location);
                                                            this.apo.bek = CLevel.GetOppositeWall(wall);
                                                            this.apo.bej = cell.GetNextLevelNum(wall);
                                                            Vector3 dir = CLevel.GetDir(wall);
                                                            this.apo.B += (int)dir.x;
                                                            this.apo.a += (int)dir.z;
                                                            this.amx = cell.GetNextLevelNum(wall);
                                                        }
                                                    }
                                                }
                                                // The exit texture state is B while hovered and
                                                // pressed, b while only hovered, and A otherwise.
                                                CGui.r state = hovered ? (CInput.B ? CGui.r.B : CGui.r.b) : CGui.r.A;
                                                // The exit texture is drawn for wall A. Other walls
                                                // rotate it by wallIndex quarter turns and restore
                                                // the matrix afterwards.
                                                if (wall != global::b.v.A)
                                                {
                                                    Vector2 pivot = rect.center;
                                                    pivot.x -= 0.5f;
                                                    GUIUtility.RotateAroundPivot((float)wallIndex * 90f, matrix.MultiplyPoint3x4(pivot));
                                                }
                                                if (state == CGui.r.A)
                                                {
                                                    // Unhovered exits are blue when apo already matches
                                                    // this location, magenta when they lead to a
                                                    // lower-numbered level, and red otherwise.
                                                    GUI.color = ( apo.Match(location, true) ? Color.blue : nextLevelNum < location.bej ? Color.magenta : Color.red );
                                                }
                                                GUI.DrawTexture(rect, CGui.GetTexture(CGui.q.ac, state));
                                                GUI.color = Color.white;
                                                if (wall != global::b.v.A)
                                                {
                                                    GUI.matrix = matrix;
                                                }
                                            }
                                            else if (cell.bdn[wallIndex].IsDoor())
                                            {
                                                // Doors are drawn as a 0.3-thick piece of the edge
                                                // and walls as a 0.2-thick strip, so the two stay
                                                // distinguishable.
                                                GUI.DrawTexture(this.ScaleRectForDoor(rect, wall, 0.3f), texDoor);
                                            }
                                            else if (cell.bdn[wallIndex].BlockingForMap())
                                            {
                                                GUI.DrawTexture(this.ScaleRectForWall(rect, wall, 0.2f), texWall);
                                            }
                                            else
                                            {
                                                // An open side gets a thin 0.1 line only when the
                                                // neighbouring floor edge is more than 0.75 higher
                                                // than this cell's edge, which shows a step up that
                                                // can't be climbed from this side.
                                                location.bek = wall;
                                                CLevel nextLevel;
                                                CLevel.m nextVisibleCell = level.GetNextVisibleCell(cell, location, out nextLevel, global::b.y.a);
                                                if (nextVisibleCell != null)
                                                {
                                                    float ownHeight = level.GetExactHeight(cell, wall) + level.ayx;
                                                    float nextHeight = nextLevel.GetExactHeight(nextVisibleCell, CLevel.GetOppositeWall(wall)) + nextLevel.ayx;
                                                    if (nextHeight > ownHeight + 0.75f)
                                                    {
                                                        GUI.DrawTexture(this.ScaleRectForWall(rect, wall, 0.1f), texWall);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                else if (pass == 0)
                                {
                                    // An undiscovered cell gets the neighbour texture in pass 0 if
                                    // any of its four neighbours is discovered. The loop stops at
                                    // the first one. Dev mode looks neighbours up by grid
                                    // coordinates, with the offsets removed, instead of by
                                    // visibility.
                                    for (int wallIndex = 0; wallIndex < 4; wallIndex++)
                                    {
                                        location.bek = (global::b.v)wallIndex;
                                        CLevel.m neighbor;
                                        if (m_DevMode)
                                        {
                                            Vector3 nextPos;
                                            neighbor = level.GetNextCell(location.a - (int)level.ayz, location.B - (int)level.d, location.bek, out nextPos);
                                        }
                                        else
                                        {
                                            neighbor = level.GetNextVisibleCell(cell, location, global::b.y.b);
                                        }
                                        if (neighbor != null && neighbor.Is(CLevel.m.N.D))
                                        {
                                            GUI.color = Color.white;
                                            GUI.DrawTexture(rect, texNeighbor);
                                            break;
                                        }
                                    }
                                }
                                // The player's cell rect is remembered so the marker can be drawn
                                // after both passes, on top of everything.
                                if (cell == this.ako.asr)
                                {
                                    playerFound = true;
                                    playerRect = rect;
                                }
                            }
                            rect.x += cellSize;
                            location.B++;
                        }
                        row++;
                        rect.y -= cellSize;
                        location.a++;
                    }
                }
                if (playerFound)
                {
                    // The marker faces aso.bek quarter turns. While turning, it is offset by 90 -
                    // Progress*90 degrees in the turn's direction. For example, Progress 0.25 adds
                    // or removes 67.5 degrees.
                    float angle = (float)this.ako.aso.bek * 90f;
                    if (this.ako.asv == global::c.j.c)
                    {
                        angle += 90f - this.ako.Progress * 90f;
                    }
                    else if (this.ako.asv == global::c.j.D)
                    {
                        angle -= 90f - this.ako.Progress * 90f;
                    }
                    // While moving, the marker is pulled back toward the previous cell by (1 -
                    // Progress) of a cell along the move direction. y is added because screen y
                    // grows downward while rows grow upward.
                    if (this.ako.IsMoving() && !this.ako.MoveBlocked)
                    {
                        global::b.v moveWall = CLevel.Turn(this.ako.aso.bek, (int)this.ako.asv - 1);
                        Vector3 moveDir = CLevel.GetDir(moveWall);
                        playerRect.x -= cellSize * moveDir.x * (1f - this.ako.Progress);
                        playerRect.y += cellSize * moveDir.z * (1f - this.ako.Progress);
                    }
                    Vector2 pivot = playerRect.center;
                    GUIUtility.RotateAroundPivot(angle, matrix.MultiplyPoint3x4(pivot));
                    GUI.DrawTexture(playerRect, CGui.GetTexture(CGui.q.y, CGui.r.A));
                    GUI.matrix = matrix;
                }
            }
            else
            {
                CGui.SetFontSize(30f, global::b.p.b);
                CGui.Text(CMenuSys.GetText("NoMap"), rect.center.x, rect.center.y);
            }
        }
        if (Event.current.type == EventType.Repaint)
        {
            colorRect.height = (colorRect.width = 20f);
            // Swatches are 20 units wide and 30 apart, centred on colorRect.x. With four colours
            // the start moves back 60, and because step is added before each draw the left edges
            // land at x-30, x, x+30 and x+60.
            float step = colorRect.width * 1.5f;
            // m_Palette must have been built by ShowExtra's note mode before this runs; an m_Palette of null
            // would fail here.
            colorRect.x -= step * 0.5f * (float)this.m_Palette.Length;
            colorRect.y -= colorRect.height * 0.5f;
            Rect border = CGui.AddBorder(colorRect, 5f);
            for (int i = 0; i < this.m_Palette.Length; i++)
            {
                border.x += step;
                colorRect.x += step;
                bool hovered = CGui.IsMouseIn(border);
                // The selected swatch gets a black border. A hovered one gets a white border, or
                // gray while pressed. A release over a swatch selects it.
                if (hovered || i == this.m_PaletteIndex)
                {
                    GUI.color = (hovered ? (CInput.B ? Color.gray : Color.white) : Color.black);
                    CGui.DrawTexture(border, CGui.GetTexture(CGui.q.aO, CGui.r.a));
                }
                GUI.color = this.m_Palette[i];
                CGui.DrawTexture(colorRect, CGui.GetTexture(CGui.q.aO, CGui.r.a));
                if (hovered)
                {
                    CGui.SetToolTip(CMenuSys.GetText("NoteColor"), global::b.p.a, true, false);
                    if (CInput.UsePressedUp())
                    {
                        this.m_PaletteIndex = i;
                    }
                }
            }
        }
        Rect pin = new Rect(0f, 0f, 20f, 20f);
        CLevel.z hoveredNote = null;
        bool pinHovered = false;
        CGui.SetFontSize(18f, global::b.p.a);
        // Notes are a linked list in level.azj. The next link is read first so that removing the
        // current note with a right click does not break the walk.
        CLevel.z note = level.azj.A as CLevel.z;
        while (note != null)
        {
            CLevel.z nextNote = note.a as CLevel.z;
            // The pin is placed so that note.bec lies at its horizontal centre and three quarters
            // of the way down.
            pin.x = note.bec.x - pin.width * 0.5f;
            pin.y = note.bec.y - pin.height * 0.75f;
            // Pins don't react to hover while a note is being dragged.
            bool hovered = CGui.IsMouseIn(pin) && this.apq == null;
            if (hovered)
            {
                pinHovered = hovered;
            }
            GUI.color = Color.white;
            GUI.color = (hovered ? CGui.GetColor(0.5f, 0.5f, 0.5f, 1f) : Color.white);
            CGui.DrawTexture(pin, CGui.q.af, CGui.r.a);
            // The note being edited shows a text field that grows with its text plus 15 units.
            // Return or keypad Enter closes the editor. Escape closes it and restores the text
            // saved in apr when editing began.
            if (note == this.app)
            {
                Rect field = new Rect(pin.xMax, note.bec.y, 0f, pin.height * 1.5f);
                field.y -= field.height * 0.5f;
                // r is set when editing starts. On that first call the field is named, focused and
                // its starting text saved in apr, and then r is cleared.
                if (this.r)
                {
                    GUI.SetNextControlName("MapNote");
                }
                if (Event.current.type == EventType.KeyDown)
                {
                    if (Event.current.keyCode == KeyCode.Return || Event.current.keyCode == KeyCode.KeypadEnter)
                    {
                        this.app = null;
                    }
                    else if (Event.current.keyCode == KeyCode.Escape)
                    {
                        this.app = null;
                        note.A = this.apr;
                    }
                }
                GUI.color = Color.white;
                CGui.avn.text = note.A;
                Vector2 textSize = GUI.skin.textField.CalcSize(CGui.avn);
                field = CGui.AutoGetLocal(field);
                field.width = textSize.x + 15f;
                note.A = GUI.TextField(field, note.A);
                if (this.r)
                {
                    this.apr = note.A;
                    GUI.FocusControl("MapNote");
                    this.r = false;
                }
            }
            else
            {
                GUI.color = Color.white;
                GUI.contentColor = (hovered ? Color.white : note.bed);
                // A collapsed note (bef) shows "...". Texts of 30 or more characters are cut to 27
                // plus "...", so a 40-character text shows as 30 characters. An empty text shows
                // "+".
                string text = note.bef ? "..." : ((note.A.Length >= 30) ? (note.A.Substring(0, 27) + "...") : ((note.A.Length == 0) ? "+" : note.A));
                Rect textRect = CGui.AutoGetVirtualRect(CGui.Text(text, pin.xMax, note.bec.y, CGui.S.a, CGui.S.A, true, true, 99999f, null));
                GUI.contentColor = Color.white;
                // Hovering the text label also counts as hovering the note.
                if (!hovered && CGui.IsMouseIn(textRect))
                {
                    CGui.AutoGetVirtualRect(CGui.Text(text, pin.xMax, note.bec.y, CGui.S.a, CGui.S.A, true, true, 99999f, null));
                    hovered = true;
                }
            }
            if (hovered)
            {
                this.SetToolTip(note.A);
                hoveredNote = note;
                // A right click on a hovered note removes it. If it was being edited, the editor
                // is closed as well.
                if (CInput.UseRightButtonDown())
                {
                    level.azj.Remove(note);
                    if (note == this.app)
                    {
                        this.app = null;
                    }
                }
            }
            note = nextNote;
        }
        GUI.color = Color.white;
        GUI.contentColor = Color.white;
        // A dragged note follows the mouse. Once the squared distance from avi exceeds 140 (about
        // 11.8 units), S marks it as a real drag. A release without a drag counts as a click: it
        // toggles collapse and puts the note back at aps.
        if (this.apq != null)
        {
            this.apq.bec = CGui.avj;
            Vector2 drag = CGui.avj - CGui.avi;
            if (drag.sqrMagnitude > 140f)
            {
                this.S = true;
            }
            if (CInput.UsePressedUp())
            {
                if (!this.S)
                {
                    this.apq.bef = !this.apq.bef;
                    this.apq.bec = this.aps;
                }
                this.apq = null;
            }
        }
        else if (hoveredNote != null)
        {
            // Pressing on a pin starts a drag and saves the note's position in aps. Releasing over
            // the note's text opens it for editing.
            if (pinHovered && CInput.UsePressedDown())
            {
                this.apq = hoveredNote;
                this.app = null;
                this.aps = this.apq.bec;
                this.S = false;
            }
            if (!pinHovered && CInput.UsePressedUp())
            {
                this.app = hoveredNote;
                this.r = true;
            }
        }
        else if (this.app == null)
        {
            // With no note under the mouse and none being edited, a release inside the zone
            // creates a note there in the selected colour, appends it and opens it for editing. If
            // a note is being edited, a release elsewhere just closes the editor.
            if (zone.Contains(CGui.avj) && CInput.UsePressedUp())
            {
                this.app = new CLevel.z(CGui.avj, this.m_Palette[this.m_PaletteIndex]);
                level.azj.AddEnd(this.app);
                this.r = true;
            }
        }
        else if (CInput.UsePressedUp())
        {
            this.app = null;
        }
        // A right click inside the zone closes the map view.
        if (zone.Contains(CGui.avj) && CInput.UseRightButtonDown())
        {
            this.ShowExtra(false, CGame.a.C);
        }
    }

     /// <summary>
     /// Returns a strip of relative thickness Coeff centred on the given edge of r. A is the top
     /// edge, B the bottom, b the left and a the right. For example, a 20x20 rect at y 0 with Coeff
     /// 0.2 gives wall A from y -2 to 2 and wall B from y 18 to 22.
     /// </summary>
     Rect ScaleRectForWall(Rect r, global::b.v Wall, float Coeff = 0.2f) {
        switch (Wall) {
            case global::b.v.A: {
                r.height *= Coeff;
                r.y -= r.height * 0.5f;
                break;
            }
            case global::b.v.B: {
                r.y += r.height * (1.0f - Coeff);
                r.height *= Coeff;
                r.y += r.height * 0.5f;
                break;
            }
            case global::b.v.b: {
                r.width *= Coeff;
                r.x -= r.width * 0.5f;
                break;
            }
            case global::b.v.a: {
                r.x += r.width * (1.0f - Coeff);
                r.width *= Coeff;
                r.x += r.width * 0.5f;
                break;
            }
        }
        return r;
    }

     /// <summary>
     /// Like ScaleRectForWall, but it also shortens the strip along the edge to Coeff of its
     /// length, starting at 1 - 2*Coeff. With 0.3 the door covers 0.4 to 0.7 of the edge.
     /// </summary>
     Rect ScaleRectForDoor(Rect r, global::b.v Wall, float Coeff = 0.3f) {
        switch (Wall) {
            case global::b.v.A: {
                r.height *= Coeff;
                r.y -= r.height * 0.5f;
                r.x += r.width * (1.0f - Coeff * 2.0f);
                r.width *= Coeff;
                break;
            }
            case global::b.v.B: {
                r.y += r.height * (1.0f - Coeff);
                r.height *= Coeff;
                r.y += r.height * 0.5f;
                r.x += r.width * (1.0f - Coeff * 2.0f);
                r.width *= Coeff;
                break;
            }
            case global::b.v.b: {
                r.width *= Coeff;
                r.x -= r.width * 0.5f;
                r.y += r.height * (1.0f - Coeff * 2.0f);
                r.height *= Coeff;
                break;
            }
            case global::b.v.a: {
                r.x += r.width * (1.0f - Coeff);
                r.width *= Coeff;
                r.x += r.width * 0.5f;
                r.y += r.height * (1.0f - Coeff * 2.0f);
                r.height *= Coeff;
                break;
            }
        }
        return r;
    }

    /// <summary>
    /// Rebuilds the default projection and subtracts 0.2 from m12, the term that adds view-space
    /// depth into clip-space y, which shifts the rendered image vertically. It does nothing while
    /// aks is set.
    /// </summary>
    internal void SetCameraBias() {
        if ( aks ) {
            return;
        }
        ald.ResetProjectionMatrix();
        Matrix4x4 cc = ald.projectionMatrix;
        cc.m12 = cc.m12 - 0.2f;
        ald.projectionMatrix = cc;
        ald.fieldOfView = ald.fieldOfView;
    }

    internal void SetMaxDist(float MaxDist) {
        // Runs only when the distance changes. The new value is stored in the "Video" settings.
        // Without amu, the far plane is set to 1.5 past it, fog ends at the far plane and starts
        // at two thirds of the distance. For example, 18 gives a far plane of 19.5 and a fog start
        // of about 12.
        if ( !CMath.Same(MaxDist, ana) ) {
            ana = MaxDist;
            ajn.SetValue("Video", "MaxDist", (double)ana);
            if (amu == null) {
                ald.farClipPlane = ana + 1.5f;
                RenderSettings.fogEndDistance = ald.farClipPlane;
                RenderSettings.fogStartDistance = ana * 0.667f;
            }
            SetCameraBias();
            SetFog();
        }
    }

    internal void SetFog() {
        if ( amu == null ) {
            float fl = ajn.GetFloat("Video", "Gamma", 1.0f);
            // Density drops from 0.26 at ana 9 to 0.1 at ana 28 (Lerp clamps outside that range).
            // Gamma above 1 raises it by half the excess. For example, ana 18.5 gives 0.18, and
            // gamma 1.4 makes that 0.216.
            RenderSettings.fogDensity = Mathf.Lerp(0.26f, 0.1f, (ana - 9.0f) / 19.0f) * (1.0f + 0.5f * Mathf.Max(0.0f, fl - 1.0f ));
        }
    }
    /// <summary>
    /// Animates anq's a, c and C from Time while OutCoeff is below 1. OutCoeff blends a toward 1
    /// and fades out its sine wobble. Once OutCoeff reaches 1, O is cleared and anq is disabled.
    /// </summary>
    internal void SetFrost(float Time, float OutCoeff = 0.0f) {
        if ( OutCoeff < 1.0f ) {
            if( anq != null ) {
                float ec = 1.0f - OutCoeff;
                // With OutCoeff 0, a starts at 1 when Time is 0 and falls no lower than 0.55
                // before the wobble of up to 0.05. c swings within plus or minus 0.25, and C
                // within 0.8 to 0.9.
                anq.a = Mathf.Lerp(Mathf.Max(0.55f, 1.0f - Time), 1.0f, OutCoeff) - Mathf.Sin(Time * 1.25f) * 0.05f * ec;
                anq.c = Mathf.Sin(Time) * 0.25f;
                anq.C = Mathf.Sin(Time * 2.25f) * 0.05f + 0.85f;
            }
        }
        else {
            O = false;
            if ( anq != null ) {
                anq.enabled = false;
            }
        }
    }

    /// <summary>
    /// Chooses a main location and an optional second location around the camera and passes them,
    /// with the camera height and ana, to UpdateVisibleCells. apv and apw serve as scratch copies,
    /// so ako.aso and ako.asp are never changed here.
    /// </summary>
    void UpdateVisibility() {
        if( aks || akp == null ) {
            return;
        }
        akj = ako.ast;
        CLocation mainLoc = ako.aso;
        CLocation secondLoc = null;
        if( alc.acd ) {
            // Cells are 3 world units: z divided by 3 gives the row and x divided by 3 gives the
            // column, on level alc.acm.
            apv.Set(alc.acm, Mathf.FloorToInt(transform.position.z / 3.0f), Mathf.FloorToInt(transform.position.x / 3.0f), global::b.v.C, false);
            mainLoc = apv;
            Vector3 offset = transform.forward * ald.nearClipPlane * 1.5f;
            Vector3 frontPos = transform.position + offset;
            apw.Set(alc.acm, Mathf.FloorToInt(frontPos.z / 3.0f), Mathf.FloorToInt(frontPos.x / 3.0f), global::b.v.C, false);
            // When a point 1.5 near-plane distances ahead of the camera falls in another cell,
            // that cell becomes main and the camera's own cell becomes second. A diagonal step
            // keeps only the axis with the larger offset, so the two cells are always neighbours.
            if ( !apw.SameThan(apv, false) ) {
                if( apw.a != apv.a && apw.B != apv.B ) {
                    if ( Mathf.Abs(offset.z) < Mathf.Abs(offset.x) ) {
                        apw.a = apv.a;
                    }
                    else {
                        apw.B = apv.B;
                    }
                }
                secondLoc = apv;
                mainLoc = apw;
            }
        }
        else {
            if( ako.asv != default(global::c.j) ) {
                Vector3 nextPos = akp.GetPos(ako.asp);
                float halfCell = 1.5f;
                Vector3 cameraPos = ald.cameraToWorldMatrix.MultiplyPoint(new Vector3(0.0f, 0.0f, -ald.nearClipPlane));
                // During a move, main switches to the destination asp once the camera point on the
                // near plane is within half a cell (1.5) of asp's centre on both x and z. Until
                // then asp is only the second location.
                if (Mathf.Abs(cameraPos.x - nextPos.x) < halfCell && Mathf.Abs(cameraPos.z - nextPos.z) < halfCell) {
                    mainLoc = ako.asp;
                    secondLoc = ako.aso;
                }
                else {
                    secondLoc = ako.asp;
                }
                CLevel.m mainCell = akp.GetCell(mainLoc);
                CLevel.m secondCell = akp.GetCell(secondLoc);
                float margin = ald.nearClipPlane * 2.0f;
                float cameraY = ald.transform.position.y;
                // When the cell's B isn't 65535 and the camera is more than two near-plane
                // distances above that cell's ceiling, a copy of the location with bej set to the
                // cell's B is used instead.
                if (mainCell.B != 65535) {
                    float worldCeilingHeight = ako.asq.GetWorldCeilingHeight(mainCell, global::b.v.C);
                    if (cameraY > worldCeilingHeight + margin) {
                        apv.Set(mainLoc);
                        mainLoc = apv;
                        mainLoc.bej = mainCell.B;
                    }
                }
                if (secondCell.B != 65535) {
                    float secondCeiling = ako.asq.GetWorldCeilingHeight(akp.GetCell(secondLoc), global::b.v.C);
                    if (cameraY > secondCeiling + margin) {
                        apw.Set(secondLoc);
                        secondLoc = apw;
                        secondLoc.bej = secondCell.B;
                    }
                }
            }
            else {
                if (ako.asr.B != 65535) {
                    float ceiling = ako.asq.GetWorldCeilingHeight(ako.asr, global::b.v.C);
                    float nearClipPlane = ald.nearClipPlane * 2.0f;
                    float cameraY = ald.transform.position.y;
                    if( cameraY > ceiling + nearClipPlane ) {
                        apv.Set(mainLoc);
                        mainLoc = apv;
                        mainLoc.bej = ako.asr.B;
                    }
                    else {
                        // When the camera is within two near-plane distances of the ceiling, the
                        // location on the cell's B level is added as the second location, and the
                        // main location is kept.
                        if( cameraY > ceiling - nearClipPlane ) {
                            apv.Set(mainLoc);
                            secondLoc = apv;
                            secondLoc.bej = ako.asr.B;
                        }
                    }
                } 
                else {
                    // When the cell's B is 65535 and aoe*1.8*aof.sqrMagnitude exceeds 1.2, main
                    // becomes a copy moved by aof and asp becomes the second location.
                    if (aoe * 1.8000001f * aof.sqrMagnitude > 1.2f) {
                        apv.Set(mainLoc);
                        mainLoc = apv;
                        mainLoc.Move(aof);
                        secondLoc = ako.asp;
                    }
                }
            }
        }
        akp.UpdateVisibleCells(mainLoc, secondLoc, transform.position.y, ana);
    }


     /// <summary>
     /// Writes the game to Saves under the base path with the .sav extension, then records the name
     /// and, except for autosaves, shows a notification. Mode B picks a numbered name (limit 9999)
     /// when the file exists. Mode a rotates two backups before overwriting.
     /// </summary>
     internal void Save(string BaseName, CGame.h SaveMode = default(CGame.h)) {
        string bp = CTooFile.GetBasePath();
        CTooFile.CreateDir(bp);
        CTooFile.CreateDir(bp + "Saves");
        string path = "Saves/" + CTooFile.PutExt(BaseName, ".sav");
        if (SaveMode == CGame.h.B && CTooFile.Exist(path, true)) {
            path = CTooFile.GetNumeratedName(path, 9999);
        }
        else {
            path = (bp + path);
            if (SaveMode == CGame.h.a) {
                string backup1 = CTooFile.PutExt(path, "-1.sav");
                string backup2 = CTooFile.PutExt(path, "-2.sav");
                // The -1 backup is renamed to -2 before the current file is renamed to -1, so the
                // older backup is moved before it could be overwritten.
                CTooFile.Rename(backup1, backup2);
                CTooFile.Rename(path, backup1);
            }
        }
        CTooFile file = CTooFile.Create(path);
        // If the file can't be created, the failure is logged and nothing is written or recorded.
        if (file == null) {
            Debug.Log("Can't create savegame " + path);
            return;
        }
        Debug.Log("Saving game to " + path);
        // The header string is written first, followed by the chunks in this fixed order. The
        // three name-table chunks come before Game, Map and Party, and the order itself is the
        // file layout.
        file.WriteString("DungeonBreaker1-c");
        WriteChunk(file, CGame.EChunk.MobNames);
        WriteChunk(file, CGame.EChunk.ItemNames);
        WriteChunk(file, CGame.EChunk.EnchantNames);
        WriteChunk(file, CGame.EChunk.Game);
        WriteChunk(file, CGame.EChunk.Map);
        WriteChunk(file, CGame.EChunk.Party);
        WriteChunk(file, CGame.EChunk.Music);
        WriteChunk(file, CGame.EChunk.CombatEvents);
        WriteChunk(file, CGame.EChunk.Dying);
        WriteChunk(file, CGame.EChunk.DelayedSwitches);
        WriteChunk(file, CGame.EChunk.MovingLifts);
        WriteChunk(file, CGame.EChunk.Generators);
        WriteChunk(file, CGame.EChunk.Dots);
        WriteChunk(file, CGame.EChunk.Projectiles);
        WriteChunk(file, CGame.EChunk.History);
        WriteChunk(file, CGame.EChunk.GeneralParameters);
        file.Close();
        // LastSave stores the bare file name without folder or extension.
        path = CTooFile.PutExt(CTooFile.GetName(path), string.Empty);
        ajn.SetValue("Game", "LastSave", path);
        if (BaseName != "Auto") {
            akq.AddNotification("GameSaved", new string[] { path });
        }
    }

}
