/*
 * Draws the map editor's confirmation and sub-menu panels, one panel per value of the bkc state,
 * and holds helper methods used by those panels and by the rest of the editor. GuiConfirmMenu lays
 * widgets out top to bottom by moving Area.y down after each one, and most buttons send bkc back
 * to X.A; some panels lead to another instead, such as resize to confirm (X.b to X.C) or loot
 * owner to loot list (X.E to X.D). Level deletion, insertion, resizing and moving change the
 * shared dungeon object bhu and then call SetCurrentLevel, which refreshes display, item and mob
 * levels and XP totals for the new index. The remaining helpers carve sub-rectangles out of a
 * cell's rectangle, tally XP per level, and copy the current item selection into switch targets.
 */
using UnityEngine;

internal partial class CMapEditor : MonoBehaviour
{
  /// <summary>
  /// Runs on each immediate-mode GUI pass, so every button returns true only on the pass it is
  /// clicked. Area is passed by value, so moving Area.y here does not affect the caller. Level is
  /// the level the panel edits.
  /// </summary>
  private void GuiConfirmMenu(Rect Area, CLevel Level)
  {
    switch (this.bkc)
    {
      // Delete panel. The first button deletes level C, or only clears it when it is the sole
      // level. The second button clears the level and the undo history. The third button just
      // closes the panel.
      case CMapEditor.X.a:
        Area.height = 75f;
        GUI.Box(CGui.AutoGetLocal(Area), string.Format(CMenuSys.GetText(global::c.b.BK), (object) (this.C + 1)));
        Area.y += Area.height + 5f;
        Area.height = 25f;
        if (CGui.Button(Area, global::c.b.Bk))
        {
          this.bkc = CMapEditor.X.A;
          // With more than one level, later levels shift down one slot and get renumbered. For
          // example, with 4 levels and C = 1, levels 2 and 3 move to slots 1 and 2, the count
          // drops to 3 and C stays 1. With C = 3 the loop does not run, and C is clamped to 2.
          if (CMapEditor.bhu.m_NbLevel > 1)
          {
            Level.Uninit();
            // The reorder flag is set only when at least one later level actually moves.
            if (this.C < CMapEditor.bhu.m_NbLevel - 1)
              CMapEditor.bhu.m_LevelsReordered = true;
            for (int index = this.C; index < CMapEditor.bhu.m_NbLevel - 1; ++index)
            {
              CMapEditor.bhu.m_Levels[index] = CMapEditor.bhu.m_Levels[index + 1];
              CMapEditor.bhu.m_Levels[index].aza = index;
              CMapEditor.bhu.m_Levels[index].SetParentName();
            }
            // Drop the last slot, then copy into an array sized to the new count, so that
            // m_Levels.Length equals m_NbLevel again.
            CMapEditor.bhu.m_Levels[CMapEditor.bhu.m_NbLevel - 1] = null;
            --CMapEditor.bhu.m_NbLevel;
            CLevel[] clevelArray = new CLevel[CMapEditor.bhu.m_NbLevel];
            for (int index = 0; index < CMapEditor.bhu.m_NbLevel; ++index)
              clevelArray[index] = CMapEditor.bhu.m_Levels[index];
            CMapEditor.bhu.m_Levels = clevelArray;
            // SeeLevel is set to the same index, and SetCurrentLevel is forced because C may equal
            // the old value while the level in that slot has changed.
            this.SeeLevel = this.C = Mathf.Min(this.C, CMapEditor.bhu.m_NbLevel - 1);
            this.SetCurrentLevel(this.C, true);
          }
          else
            Level.Clear();
        }
        Area.y += Area.height + 5f;
        if (CGui.Button(Area, global::c.b.BL))
        {
          this.bkc = CMapEditor.X.A;
          Level.Clear();
          this.ClearUndo();
        }
        Area.y += Area.height + 5f;
        if (CGui.Button(Area, global::c.b.b))
          this.bkc = CMapEditor.X.A;
        Area.y += Area.height + 5f;
        break;
      // Insert panel. The four buttons add a level before C, after C, before the first level
      // (AddLevel(0, true)), or after the last level (AddLevel(m_NbLevel - 1, false)).
      case CMapEditor.X.B:
        GUI.Box(CGui.AutoGetLocal(Area), CMenuSys.GetText(global::c.b.Bl));
        Area.y += Area.height + 15f;
        if (CGui.Button(Area, CMenuSys.GetText(global::c.b.BM) + " " + (this.C + 1).ToString()))
        {
          this.AddLevel(this.C, true);
          this.bkc = CMapEditor.X.A;
        }
        Area.y += Area.height + 5f;
        if (CGui.Button(Area, CMenuSys.GetText(global::c.b.Bm) + " " + (this.C + 1).ToString()))
        {
          this.AddLevel(this.C, false);
          this.bkc = CMapEditor.X.A;
        }
        Area.y += Area.height + 5f;
        if (CGui.Button(Area, global::c.b.BN))
        {
          this.AddLevel(0, true);
          this.bkc = CMapEditor.X.A;
        }
        Area.y += Area.height + 5f;
        if (CGui.Button(Area, global::c.b.Bn))
        {
          this.AddLevel(CMapEditor.bhu.m_NbLevel - 1, false);
          this.bkc = CMapEditor.X.A;
        }
        Area.y += Area.height + 5f;
        Area.y += 10f;
        if (CGui.Button(Area, global::c.b.b))
          this.bkc = CMapEditor.X.A;
        Area.y += Area.height + 5f;
        break;
      // Resize and move panel. Y and bmg hold one-based lower and upper bounds along the ayz/ayv
      // axis, and bmf and bmh hold them along the d/ayw axis. Each lower bound's maximum is capped
      // by its upper bound, and each upper bound's minimum by its lower bound, so a lower bound
      // can never pass its upper bound.
      case CMapEditor.X.b:
        GUI.Box(CGui.AutoGetLocal(Area), CMenuSys.GetText(global::c.b.aI));
        Area.y += Area.height + 5f;
        this.Y = this.ArrowBarButton(ref Area, CMenuSys.GetText(global::c.b.BO) + ": " + (object) this.Y, this.Y, -500, Mathf.Min(500, this.bmg), Mathf.Min(1, this.bmg));
        this.bmg = this.ArrowBarButton(ref Area, CMenuSys.GetText(global::c.b.Bo) + ": " + (object) this.bmg, this.bmg, Mathf.Max(this.Y, -500), 500, Mathf.Max(30, this.Y));
        this.bmf = this.ArrowBarButton(ref Area, CMenuSys.GetText(global::c.b.BP) + ": " + (object) this.bmf, this.bmf, -500, Mathf.Min(500, this.bmh), Mathf.Min(1, this.bmh));
        this.bmh = this.ArrowBarButton(ref Area, CMenuSys.GetText(global::c.b.Bp) + ": " + (object) this.bmh, this.bmh, Mathf.Max(this.bmf, -500), 500, Mathf.Max(30, this.bmf));
        // The resize button is enabled only when some bound differs from the level's current
        // extent. For example, with ayz = 0 and ayv = 20 the current range is 1 to 20, so it is
        // enabled unless Y = 1 and bmg = 20.
        GUI.enabled = this.Y != Level.ayz + 1 || this.bmf != Level.d + 1 || (this.bmg != Level.ayz + Level.ayv || this.bmh != Level.d + Level.ayw);
        if (CGui.Button(Area, global::c.b.aI))
        {
          // The bounds are converted back to zero-based by subtracting 1. When Cropping returns
          // true, the same bounds are kept and the resize waits for confirmation in X.C; otherwise
          // it is applied at once.
          if (Level.Cropping(this.Y - 1, this.bmf - 1, this.bmg - 1, this.bmh - 1))
          {
            this.bkd = false;
            this.bkc = CMapEditor.X.C;
          }
          else
          {
            Level.Resize(this.Y - 1, this.bmf - 1, this.bmg - 1, this.bmh - 1);
            this.ForceReSetCam();
            this.bkc = CMapEditor.X.A;
          }
        }
        Area.y += Area.height + 5f;
        // Enabling is restored so the buttons below are not greyed out by the condition above.
        GUI.enabled = true;
        if (CGui.Button(Area, global::c.b.BQ))
        {
          this.Y = Level.ayz + 1;
          this.bmf = Level.d + 1;
          this.bmg = Level.ayz + Level.ayv;
          this.bmh = Level.d + Level.ayw;
        }
        Area.y += Area.height + 5f;
        if (CGui.Button(Area, global::c.b.Bq))
        {
          // GetAutoCropping writes zero-based bounds, so each bound is raised by one to match the
          // one-based fields.
          Level.GetAutoCropping(ref this.Y, ref this.bmf, ref this.bmg, ref this.bmh);
          ++this.Y;
          ++this.bmf;
          ++this.bmg;
          ++this.bmh;
        }
        Area.y += Area.height + 5f;
        Area.y += 5f;
        GUI.Box(CGui.AutoGetLocal(Area), CMenuSys.GetText(global::c.b.BR));
        Area.y += Area.height + 5f;
        // The offset range keeps offset plus size within 501. For example, with ayv = 20 the
        // maximum is 481, so the last row falls at 481 + 20 - 1 = 500. The default is 0 unless the
        // level is too large for that to fit.
        int MaxV1 = this.ArrowBarButton(ref Area, CMenuSys.GetText(global::c.b.Br) + ": " + (Level.ayz + 1).ToString(), Level.ayz, -500, Mathf.Min(500, 501 - Level.ayv), Mathf.Min(0, 501 - Level.ayv));
        int MaxV2 = this.ArrowBarButton(ref Area, CMenuSys.GetText(global::c.b.BS) + ": " + (Level.d + 1).ToString(), Level.d, -500, Mathf.Min(500, 501 - Level.ayw), Mathf.Min(0, 501 - Level.ayw));
        // When an offset changes, the old-minus-new shift is added to R and r (not yet applied to
        // pits) and to d and E. bkd takes MoveLevel's result, and is cleared again if R and r are
        // back to zero. The party start is re-set if it lies on this level, and undo is cleared.
        if (MaxV1 != Level.ayz || MaxV2 != Level.d)
        {
          this.ForceReSetCam();
          this.R += Level.ayz - MaxV1;
          this.r += Level.d - MaxV2;
          this.d += Level.ayz - MaxV1;
          this.E += Level.d - MaxV2;
          this.bkd = CMapEditor.bhu.MoveLevel(this.C, MaxV1, MaxV2);
          if (CMapEditor.bhu.m_PartyStart.bej == Level.aza)
            CMapEditor.bhu.m_PartyStart.Set(Level.azf);
          if (this.R == 0 && this.r == 0)
            this.bkd = false;
          this.ClearUndo();
        }
        // The ayx range widens with the level count. For example, 4 levels give a maximum of 62, a
        // minimum of -110 and a default of -aza * 9.
        int MaxV3 = CMapEditor.bhu.m_NbLevel * 3 + 50;
        int MinV = -(CMapEditor.bhu.m_NbLevel * 15 + 50);
        int Value = this.ArrowBarButton(ref Area, CMenuSys.GetText(global::c.b.aG) + ": " + Level.ayx, Level.ayx, MinV, MaxV3, -Level.aza * 9);
        if (Value != Level.ayx)
        {
          Level.ayx = Value;
          Level.SetParentPos();
        }
        bool flag1 = false;
        // Apply and revert buttons appear while a move is pending or ayx differs from L. Apply
        // passes the accumulated R and r to MovePits, then records the current ayx in L as the new
        // baseline.
        this.bkd = this.bkd || this.L != Level.ayx;
        if (this.bkd)
        {
          if (CGui.Button(Area, global::c.b.Bs))
          {
            Level.MovePits(this.R, this.r, true);
            this.R = this.r = 0;
            this.L = Level.ayx;
            this.bkd = false;
            this.SetCurrentLevel(this.C, true);
          }
          Area.y += Area.height + 5f;
          if (CGui.Button(Area, global::c.b.b))
            flag1 = true;
          Area.y += Area.height + 5f;
        }
        Area.y += 10f;
        if (CGui.Button(Area, global::c.b.C))
        {
          this.bkc = CMapEditor.X.A;
          flag1 = true;
        }
        Area.y += Area.height + 5f;
        // Revert runs on the cancel-style button or when leaving the panel. It moves the level
        // back by the pending shift. For example, if the offset went from 0 to 3, R = -3, so To_X
        // = 3 + (-3) = 0. It also subtracts the same shift from d and E and restores ayx from L.
        if (flag1 && this.bkd)
        {
          this.ForceReSetCam();
          this.d -= this.R;
          this.E -= this.r;
          int To_X = Level.ayz + this.R;
          int To_Z = Level.d + this.r;
          CMapEditor.bhu.MoveLevel(this.C, To_X, To_Z);
          this.R = this.r = 0;
          if (this.L != Level.ayx)
          {
            Level.ayx = this.L;
            Level.SetParentPos();
          }
          this.bkd = false;
        }
        // Leaving the panel drops any pending flag; both branches end the case.
        if (this.bkc != CMapEditor.X.b)
        {
          this.bkd = false;
          break;
        }
        break;
      // Resize confirmation, using the bounds kept from X.b. The third button goes back to X.b
      // with those bounds unchanged.
      case CMapEditor.X.C:
        Area.height = 75f;
        GUI.Box(CGui.AutoGetLocal(Area), CMenuSys.GetText(global::c.b.BT));
        Area.y += Area.height + 5f;
        Area.height = 25f;
        if (CGui.Button(Area, global::c.b.ah))
        {
          Level.Resize(this.Y - 1, this.bmf - 1, this.bmg - 1, this.bmh - 1);
          this.ForceReSetCam();
          this.bkc = CMapEditor.X.A;
          this.ClearUndo();
        }
        Area.y += Area.height + 5f;
        if (CGui.Button(Area, global::c.b.b))
          this.bkc = CMapEditor.X.A;
        Area.y += Area.height + 5f;
        if (CGui.Button(Area, global::c.b.C))
          this.bkc = CMapEditor.X.b;
        Area.y += Area.height + 5f;
        break;
      // Item list for cell (I, i), filtered to items whose afs equals J. A clicked item is only
      // remembered during the loop and deleted after it, so the list is not changed while it is
      // being enumerated.
      case CMapEditor.X.c:
        if (CGui.Button(Area, global::c.b.C))
          this.bkc = CMapEditor.X.A;
        CItem obj1 = (CItem) null;
        Area.y += Area.height + 15f;
        CLevel.m cell1 = Level.GetCell(this.I, this.i);
        foreach (CItem current in cell1.bdp)
        {
          if ((int) current.afs == this.J)
          {
            string str = "x- [" + CMapEditor.ItemTexts[(int) current.axi.axt] + "] " + CMenuSys.GetText(current.axi.axu);
            // Long labels are cut. For example, a 30-character label becomes its first 26
            // characters plus "...", 29 in all.
            if (str.Length > 28)
              str = str.Substring(0, 26) + "...";
            if (CGui.Button(Area, str))
              obj1 = current;
            // The item under the pointer is added to bnu on this pass.
            if (Area.Contains(CGui.avj))
              this.bnu += current;
            Area.y += Area.height + 5f;
          }
        }
        // azq is set after the deletion so the level is marked as changed.
        if (obj1 != null)
        {
          cell1.DeleteItem(obj1);
          Level.azq = true;
          break;
        }
        break;
      // Loot list of the mob stored in bkv by the X.E panel. As with items, the clicked entry is
      // removed only after the loop.
      case CMapEditor.X.D:
        if (CGui.Button(Area, global::c.b.C))
          this.bkc = CMapEditor.X.A;
        CLoot cLoot = (CLoot) null;
        Area.y += Area.height + 15f;
        foreach (CLoot current in this.bkv.brm)
        {
          string str = "x- [" + CMapEditor.ItemTexts[(int) current.A.axt] + "] " + CMenuSys.GetText(current.A.axu);
          if (str.Length > 28)
            str = str.Substring(0, 26) + "...";
          if (CGui.Button(Area, str))
            cLoot = current;
          Area.y += Area.height + 5f;
        }
        if (cLoot != null)
        {
          this.bkv.brm.Remove((CChainElement) cLoot);
          Level.azq = true;
          break;
        }
        break;
      // Mob list for cell (I, i), filtered by J. Clicking a mob gives it a new CLoot built from
      // the current item selection; j is one-based here, hence j - 1. The mob's loot list is
      // created first if it is null.
      case CMapEditor.X.d:
        if (CGui.Button(Area, global::c.b.C))
          this.bkc = CMapEditor.X.A;
        Area.y += Area.height + 15f;
        CLevel.m cell2 = Level.GetCell(this.I, this.i);
        foreach (CMob bun in cell2.bdz.bun)
        {
          if ((int) bun.afs == this.J)
          {
            // bnv is emptied by setting Length to 0 and refilled for each mob.
            this.bnv.Length = 0;
            this.bnv += "-> " + (object) bun;
            if (CGui.Button(Area, this.bnv.ToString()))
            {
              if (bun.brm == null)
                bun.brm = new CChainList();
              bun.brm.Add((CChainElement) new CLoot(CGame.ajd.arf[(int) this.m_ItemType][this.j - 1], this.m_ItemLevel, this.bly, this.GetItemSubId()));
              this.bkc = CMapEditor.X.A;
              Level.azq = true;
            }
            Area.y += Area.height + 5f;
          }
        }
        break;
      // Only mobs whose loot list exists and is not empty are listed. Clicking one opens X.D for
      // that mob.
      case CMapEditor.X.E:
        if (CGui.Button(Area, global::c.b.C))
          this.bkc = CMapEditor.X.A;
        Area.y += Area.height + 15f;
        CLevel.m cell3 = Level.GetCell(this.I, this.i);
        foreach (CMob bun in cell3.bdz.bun)
        {
          if ((int) bun.afs == this.J && bun.brm != null && bun.brm.acv != 0)
          {
            this.bnv.Length = 0;
            this.bnv += "-> " + (object) bun;
            if (CGui.Button(Area, this.bnv.ToString()))
            {
              this.bkc = CMapEditor.X.D;
              this.bkv = bun;
            }
            Area.y += Area.height + 5f;
          }
        }
        break;
      // C and SeeLevel are reset to 0 before loading, because the loaded dungeon's level count is
      // not yet known. SetCurrentLevel then shows level 0.
      case CMapEditor.X.e:
        if (CGui.Button(Area, global::c.b.C))
          this.bkc = CMapEditor.X.A;
        Area.y += Area.height + 15f;
        CGui.Text(CMenuSys.GetText(global::c.b.af), Area, true, CGui.S.A, CGui.S.A, (GUIStyle) null, 5f);
        Area.y += Area.height + 5f;
        foreach (string str in CMapEditor.bkw)
        {
          if (CGui.Button(Area, str))
          {
            this.SeeLevel = this.C = 0;
            CMapEditor.bhu.LoadDungeon(str, false, false);
            this.ForceReSetCam();
            this.SetCurrentLevel(this.C, true);
            this.bkc = CMapEditor.X.A;
          }
          Area.y += Area.height + 5f;
        }
        break;
      // Path panel. A new path is named after the new count, so with 2 paths the third becomes
      // "Path003". It is selected, and the editor X.f opens with S = 0, the first point.
      case CMapEditor.X.F:
        if (CGui.Button(Area, global::c.b.C))
          this.bkc = CMapEditor.X.A;
        Area.y += Area.height + 5f;
        if (CGui.Button(Area, global::c.b.bX))
        {
          CPath newPath = new CPath("Path" + (Level.azh.acv + 1).ToString("000"));
          Level.azh.AddEnd((CChainElement) newPath);
          Level.SelectPath(Level.azh.acv - 1);
          this.S = 0;
          this.BuildPathLocName(Level);
          this.bkc = CMapEditor.X.f;
        }
        Area.y += Area.height + 5f;
        if (CMapEditor.bio.Length > 0)
        {
          // S is set to the point count. That is the extra last entry added by BuildPathLocName,
          // so no point is selected.
          if (Level.azk != null && CGui.Button(Area, global::c.b.bx))
          {
            this.S = Level.azk.bxe.acv;
            this.BuildPathLocName(Level);
            this.bkc = CMapEditor.X.f;
          }
          Area.y += Area.height + 5f;
          // Rows are 25 px high in a 200 px viewport, so 8 rows fit. Above 8 rows, the content is
          // narrowed by 13 px.
          Area = new Rect(this.m_Area.width * 0.05f, Area.y + 5f, this.m_Area.width * 0.9f, 200f);
          Rect rect1 = Area;
          Rect position = new Rect(this.m_Area.width * 0.025f, Area.y - 2.5f, this.m_Area.width * 0.95f, Area.height + 2.5f);
          rect1.height = (float) (CMapEditor.bio.Length * 25);
          GUIStyle GUIStyle1 = new GUIStyle(GUI.skin.button);
          GUIStyle1.alignment = TextAnchor.MiddleLeft;
          if (CMapEditor.bio.Length > 8)
            rect1.width -= 13f;
          GUI.Box(CGui.AutoGetLocal(position), string.Empty);
          this.bjm = GUI.BeginScrollView(CGui.AutoGetLocal(Area), this.bjm, CGui.AutoGetLocal(rect1));
          int num = GUI.SelectionGrid(CGui.AutoGetLocal(rect1), Level.F, CMapEditor.bio, 1, GUIStyle1);
          GUI.EndScrollView();
          // Only an actual change of selection calls SelectPath.
          if (num != Level.F)
          {
            Level.SelectPath(num);
            break;
          }
          break;
        }
        break;
      // Path editor. Delete removes the current path and selects index F - 1.
      case CMapEditor.X.f:
        if (CGui.ButtonGT(Area, "DeletePath"))
        {
          Level.RemovePath(Level.azk, Level.F);
          Level.SelectPath(Level.F - 1);
          this.bkc = CMapEditor.X.A;
        }
        else
        {
          Area.y += Area.height + 5f;
          if (CGui.Button(Area, global::c.b.B))
          {
            // An empty name gets a default from the one-based index, so F = 0 gives "Path001".
            // CheckPathName then runs on the result.
            if (Level.azk.Name.Length == 0)
              Level.azk.Name = "Path" + (Level.F + 1).ToString("000");
            Level.CheckPathName(Level.azk);
            this.bkc = CMapEditor.X.A;
            Level.azq = true;
          }
          Area.y += Area.height + 5f;
          // The typed name goes through CleanName on every pass, so filtered characters never stay
          // in Name.
          Level.azk.Name = CLevel.CleanName(GUI.TextField(CGui.AutoGetLocal(Area), Level.azk.Name));
          Area.y += Area.height + 5f;
          // A non-negative s is shown with one label and a suffix, and a negative s as its
          // absolute value with another label. The range runs from minus the point count to 60,
          // with default 0.
          this.s = CGui.ArrowBarButton(ref Area, this.s >= 0 ? CMenuSys.GetText(global::c.b.by) + ": " + (object) this.s + CMenuSys.GetText(global::c.b.aL) : CMenuSys.GetText(global::c.b.bZ) + ": " + (object) -this.s, this.s, -Level.azk.bxe.acv, 60, true, 0);
          // Removal is offered only when a real point is selected, meaning S is not the extra last
          // entry.
          if (this.S != Level.azk.bxe.acv && CGui.Button(Area, global::c.b.bz))
          {
            Level.azk.bxe.Remove(this.S);
            this.BuildPathLocName(Level);
          }
          Area.y += Area.height + 5f;
          Area = new Rect(this.m_Area.width * 0.05f, Area.y + 5f, this.m_Area.width * 0.9f, 200f);
          Rect rect2 = Area;
          Rect position = new Rect(this.m_Area.width * 0.025f, Area.y - 2.5f, this.m_Area.width * 0.95f, Area.height + 2.5f);
          rect2.height = (float) (CMapEditor.bip.Length * 25);
          GUIStyle GUIStyle2 = new GUIStyle(GUI.skin.button);
          GUIStyle2.alignment = TextAnchor.MiddleLeft;
          if (CMapEditor.bip.Length > 8)
            rect2.width -= 13f;
          GUI.Box(CGui.AutoGetLocal(position), string.Empty);
          this.bjn = GUI.BeginScrollView(CGui.AutoGetLocal(Area), this.bjn, CGui.AutoGetLocal(rect2));
          this.S = GUI.SelectionGrid(CGui.AutoGetLocal(rect2), this.S, CMapEditor.bip, 1, GUIStyle2);
          // bkt is null when the extra last entry is selected.
          this.bkt = this.S != Level.azk.bxe.acv ? Level.azk.bxe.Get(this.S) as CPath.Z : (CPath.Z) null;
          GUI.EndScrollView();
          break;
        }
        break;
    }
  }

  /// <summary>
  /// Builds one label per path point plus one extra last entry. The array index is taken before
  /// ++index runs, so slot 0 gets z.ToString(1). For example, 3 points give 4 labels: points 1 to
  /// 3, then the extra entry at index 3.
  /// </summary>
  private void BuildPathLocName(CLevel Level)
  {
    CMapEditor.bip = new string[Level.azk.bxe.acv + 1];
    int index = 0;
    foreach (CPath.Z z in Level.azk.bxe)
      CMapEditor.bip[index] = z.ToString(++index);
    CMapEditor.bip[index] = CMenuSys.GetText(global::c.b.bY);
  }

  /// <summary>
  /// Passes false, so the bar gets no default value; the overload below passes true with Default.
  /// </summary>
  private int ArrowBarButton(ref Rect Area, string Label, int Value, int MinV, int MaxV)
  {
    return CGui.ArrowBarButton(ref Area, Label, Value, MinV, MaxV, false, 0);
  }

  private int ArrowBarButton(ref Rect Area, string Label, int Value, int MinV, int MaxV, int Default)
  {
    return CGui.ArrowBarButton(ref Area, Label, Value, MinV, MaxV, true, Default);
  }

  /// <summary>
  /// The new level's size comes from the one-based bounds. For example, Y = 1 and bmg = 20 give
  /// size 20 and offset 0. It also copies azg from level C. C then moves to Num, or to Num + 1 when
  /// inserting after.
  /// </summary>
  private void AddLevel(int Num, bool Before)
  {
    CMapEditor.bhu.AddLevel(Num, Before, CMapEditor.bhu.m_Levels[this.C].azg, this.bmg - this.Y + 1, this.bmh - this.bmf + 1, this.Y - 1, this.bmf - 1);
    this.C = Num;
    if (!Before)
      ++this.C;
    CMapEditor.bhu.m_Levels[this.C].azd = CMapEditor.bhu.GetDefaultLevelName(this.C);
    this.ClearUndo();
    this.SetCurrentLevel(this.C, true);
  }

  /// <summary>
  /// Returns true when input should assign to this cell. While bjz is set, nothing assigns until a
  /// pass where CInput.B is false. The B and c inputs fire again only for a target other than the
  /// last (I, i, J), so holding them does not repeat on one cell. On success the target and level
  /// are recorded in I, i, J and O, o, P, p.
  /// </summary>
  private bool Assign(int Row, int Col, int SubNum = 0, bool UseRightButton = true)
  {
    if (CGame.akf.Active())
      return false;
    if (this.bjz)
    {
      if (CInput.B)
        return false;
      this.bjz = false;
    }
    if (CInput.awi || UseRightButton && CInput.b || (CInput.B || UseRightButton && CInput.c) && (Col != this.i || Row != this.I || SubNum != this.J))
    {
      this.bix = this.bjg == CMapEditor.w.a ? CEnv.p.L : this.biv;
      this.I = Row;
      this.i = Col;
      this.J = SubNum;
      this.O = this.C;
      this.o = Row;
      this.P = Col;
      this.p = SubNum;
      return true;
    }
    return false;
  }

  /// <summary>
  /// Uses the same bjz hold-off as the overload above, but checks only CInput.awi, with no cell.
  /// </summary>
  private bool Assign()
  {
    if (this.bjz)
    {
      if (CInput.B)
        return false;
      this.bjz = false;
    }
    return CInput.awi;
  }

  /// <summary>
  /// During a GUI event, either Shift or Control counts; outside one, only the Shift keys count.
  /// </summary>
  private bool CopySetting()
  {
    if (Event.current != null)
      return Event.current.shift | Event.current.control;
    return Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
  }

  private void ClearLastAssigned()
  {
    this.bix = CEnv.p.D;
  }

  /// <summary>
  /// j is one-based and bat is zero-based, so j - 1 is compared.
  /// </summary>
  private bool IsSelected(ref CLevel.C Kit)
  {
    return Kit.bat == this.j - 1 && (int) Kit.A == (int) this.bjo.age;
  }

  /// <summary>
  /// Sets Obj and each active descendant to the "MapEdGui" layer. GetComponentsInChildren includes
  /// Obj's own transform.
  /// </summary>
  private void SetLayer(GameObject Obj, string LayerName)
  {
    Transform[] componentsInChildren = Obj.GetComponentsInChildren<Transform>();
    int num1 = LayerMask.NameToLayer("MapEdGui");
    for (int index = 0; index < componentsInChildren.Length; ++index)
      componentsInChildren[index].gameObject.layer = num1;
  }

  /// <summary>
  /// Picks one cell of a 3-by-3 grid from the direction's x and z. For example, with r = (0, 0, 90,
  /// 90) and dir = (1, 0, 1), the width becomes 29.97 and x = 59.94, y = 0: the top-right cell.
  /// </summary>
  private Rect ScaleRectForCorner(Rect r, b.W Corner)
  {
    Vector3 dir = CLevel.GetDir(Corner);
    r.width *= 0.333f;
    r.height *= 0.333f;
    r.x += (dir.x + 1f) * r.width;
    r.y += (1f - dir.z) * r.height;
    return r;
  }

  /// <summary>
  /// Returns a strip or sub-box of r with thickness Coeff. With a 100x100 r and Coeff 0.3: A is the
  /// top 30 px, B the bottom 30, b the left 30 and a the right 30. C is the 40x40 centre at (30,
  /// 30). D, c and d are 20x20 quarters of that centre at (30, 50), (50, 30) and (50, 50).
  /// </summary>
  private Rect ScaleRectForWall(Rect r, b.v Wall, float Coeff = 0.3f)
  {
    switch (Wall)
    {
      case global::b.v.A:
        r.height *= Coeff;
        break;
      case global::b.v.B:
        r.y += r.height * (1f - Coeff);
        r.height *= Coeff;
        break;
      case global::b.v.b:
        r.width *= Coeff;
        break;
      case global::b.v.a:
        r.x += r.width * (1f - Coeff);
        r.width *= Coeff;
        break;
      case global::b.v.C:
        r.x += r.width * Coeff;
        r.width *= 1f - Coeff * 2f;
        r.y += r.height * Coeff;
        r.height *= 1f - Coeff * 2f;
        break;
      case global::b.v.D:
        r.x += r.width * Coeff;
        r.width *= (1f - Coeff * 2f) * 0.5f;
        r.y += r.height * Coeff;
        r.height *= (1f - Coeff * 2f) * 0.5f;
        r.y += r.height;
        break;
      case global::b.v.c:
        r.x += r.width * Coeff;
        r.width *= (1f - Coeff * 2f) * 0.5f;
        r.y += r.height * Coeff;
        r.height *= (1f - Coeff * 2f) * 0.5f;
        r.x += r.width;
        break;
      case global::b.v.d:
        r.x += r.width * Coeff;
        r.width *= (1f - Coeff * 2f) * 0.5f;
        r.y += r.height * Coeff;
        r.height *= (1f - Coeff * 2f) * 0.5f;
        r.x += r.width;
        r.y += r.height;
        break;
    }
    return r;
  }

  /// <summary>
  /// When bit a is set, the rect first shrinks to its centre half, then takes a strip of it.
  /// Otherwise A to D give quarter-thick edge strips spanning the middle half. For example, on
  /// 100x100, A is (25, 0, 50, 25) and B is (75, 25, 25, 50).
  /// </summary>
  private Rect ScaleRectForItem(Rect r, b.W Corner)
  {
    if ((Corner & global::b.W.a) != 0)
    {
      r.x += r.width * 0.25f;
      r.y += r.height * 0.25f;
      r.width *= 0.5f;
      r.height *= 0.5f;
      switch (Corner)
      {
        case global::b.W.a:
          r.x += r.width * 0.34f;
          r.width *= 0.66f;
          r.height *= 0.34f;
          break;
        case global::b.W.b:
          r.x += r.width * 0.66f;
          r.y += r.height * 0.34f;
          r.width *= 0.34f;
          r.height *= 0.66f;
          break;
        case global::b.W.c:
          r.y += r.height * 0.66f;
          r.height *= 0.34f;
          r.width *= 0.66f;
          break;
        case global::b.W.d:
          r.width *= 0.34f;
          r.height *= 0.66f;
          break;
      }
    }
    else
    {
      switch (Corner)
      {
        case global::b.W.A:
          r.x += r.width * 0.25f;
          r.width *= 0.5f;
          r.height *= 0.25f;
          break;
        case global::b.W.B:
          r.x += r.width * 0.75f;
          r.y += r.height * 0.25f;
          r.width *= 0.25f;
          r.height *= 0.5f;
          break;
        case global::b.W.C:
          r.x += r.width * 0.25f;
          r.y += r.height * 0.75f;
          r.height *= 0.25f;
          r.width *= 0.5f;
          break;
        case global::b.W.D:
          r.y += r.height * 0.25f;
          r.width *= 0.25f;
          r.height *= 0.5f;
          break;
      }
    }
    return r;
  }

  /// <summary>
  /// bia is indexed from 5, so mode 5 reads bia[0]. Values below 5 fall back to w.A's entry.
  /// </summary>
  internal static string SwitchModeToName(b.w SwitchMode)
  {
    if ((int) SwitchMode < 5)
      SwitchMode = global::b.w.A;
    return CMenuSys.GetText(CMapEditor.bia[(int) SwitchMode - 5]);
  }

  /// <summary>
  /// Out-of-range indices wrap around, so -1 becomes the last level and m_NbLevel becomes 0. af is
  /// the one-based level number, and the item and mob levels follow it. Old C is still read below
  /// before it is replaced.
  /// </summary>
  internal void SetCurrentLevel(int Lvl, bool Force = false)
  {
    if (Lvl == this.C && !Force)
      return;
    this.ClearLastAssigned();
    if (Lvl < 0)
      Lvl = CMapEditor.bhu.m_NbLevel - 1;
    else if (Lvl >= CMapEditor.bhu.m_NbLevel)
      Lvl = 0;
    this.af = Lvl + 1;
    this.m_ItemLevel = this.af;
    this.m_MobLevel = this.af;
    if (this.biv == CEnv.p.D)
      this.t = this.m_MobLevel;
    // d and E are adjusted only when the move is one step. For example, with 4 levels, 3 to 0
    // gives |0 - 3| % 4 = 3, so no shift.
    if (Mathf.Abs(Lvl - this.C) % CMapEditor.bhu.m_NbLevel == 1)
    {
      this.d -= CMapEditor.bhu.m_Levels[Lvl].ayz - CMapEditor.bhu.m_Levels[this.C].ayz;
      this.E -= CMapEditor.bhu.m_Levels[Lvl].d - CMapEditor.bhu.m_Levels[this.C].d;
    }
    // SeeLevel follows along only when it was showing the current level.
    if (this.SeeLevel == this.C)
      this.SeeLevel = Lvl;
    // Force redisplays every level, showing only the new level and SeeLevel. Otherwise only the
    // old level is hidden and the new one shown.
    if (Force)
    {
      for (int index = 0; index < CMapEditor.bhu.m_NbLevel; ++index)
        CMapEditor.bhu.m_Levels[index].Display(CMapEditor.bhu.m_Levels[index].aza == Lvl || CMapEditor.bhu.m_Levels[index].aza == this.SeeLevel, true);
    }
    else
    {
      CMapEditor.bhu.m_Levels[this.C].Display(false, true);
      CMapEditor.bhu.m_Levels[Lvl].Display(true, true);
    }
    CLevel cLevel = CMapEditor.bhu.m_Levels[Lvl];
    cLevel.AnimateAllMob();
    this.C = Lvl;
    cLevel.CalculateExtents(true);
    this.CalculateTotalXpInCurrentLevel(-1);
    this.bjw = true;
    this.D = cLevel.azg.age;
  }

  /// <summary>
  /// Wraps like SetCurrentLevel. The old SeeLevel is hidden unless it is the current level, and the
  /// current level is never shown or hidden here.
  /// </summary>
  private void SetSeeOtherLevel(int Lvl)
  {
    if (Lvl == this.SeeLevel)
      return;
    if (Lvl < 0)
      Lvl = CMapEditor.bhu.m_NbLevel - 1;
    else if (Lvl >= CMapEditor.bhu.m_NbLevel)
      Lvl = 0;
    if (this.SeeLevel != this.C)
      CMapEditor.bhu.m_Levels[this.SeeLevel].Display(false, true);
    this.SeeLevel = Lvl;
    if (this.SeeLevel == this.C)
      return;
    CMapEditor.bhu.m_Levels[this.SeeLevel].Display(true, true);
  }

  /// <summary>
  /// Copies the editor's item selection into SwitchTarget. The bkk and bkl flags, and a negative
  /// m_ItemNum, store -1 in place of index, sub-id and kind. Hold is at least 1 and becomes 1 when
  /// HandleMultiple is false.
  /// </summary>
  internal void SetTargetItem(CSwitchTarget SwitchTarget, bool HandleMultiple = true)
  {
    SwitchTarget.Op = this.bkj ? 13 : 1; // the values of w.g and w.a
    SwitchTarget.triggItemTp = this.m_ItemType;
    SwitchTarget.triggKind = this.m_ItemNum < 0 ? -1 : this.m_ItemNum;
    SwitchTarget.Hold = !HandleMultiple ? 1 : Mathf.Max(1, this.ae);
    SwitchTarget.triggItemIndex = this.bkk ? -1 : this.m_ItemLevel;
    SwitchTarget.triggSubId = this.bkl ? (sbyte) -1 : (sbyte) this.blr;
  }

  internal void ClearTargetItem(CSwitchTarget SwitchTarget)
  {
    SwitchTarget.triggItemTp = CItemDesc.Z.A;
  }

  /// <summary>
  /// Fills blx from the selection for IsTriggering and IsHoldable. A null axi makes both return
  /// false.
  /// </summary>
  private void SetFakeItem()
  {
    if (CGame.ajd.arf[(int) this.m_ItemType].Length > 0 && this.m_ItemNum >= 0)
    {
      this.blx.axi = CGame.ajd.arf[(int) this.m_ItemType][this.m_ItemNum >= 0 ? (int) this.m_ItemNum : 0];
      this.blx.B = this.m_ItemLevel;
      this.blx.axl = (sbyte) this.blr;
    }
    else
      this.blx.axi = (CItemDesc) null;
  }

  internal bool IsTriggering(CSwitchTarget SwitchTarget)
  {
    return SwitchTarget != null && this.blx.axi != null && SwitchTarget.IsTriggering(this.blx);
  }

  internal bool IsHoldable(CSwitchTarget SwitchTarget)
  {
    return SwitchTarget != null && this.blx.axi != null && SwitchTarget.IsHoldable(this.blx);
  }

  /// <summary>
  /// Resets every tally, then counts cells row by row from azb[Row * ayw + Col]. A MobLevel of -1
  /// falls back to m_MobLevel.
  /// </summary>
  internal void CalculateTotalXpInCurrentLevel(int MobLevel = -1)
  {
    if (MobLevel < 0)
      MobLevel = this.m_MobLevel;
    this.q = this.Q = 0;
    this.aI = this.ai = this.aH = this.ah = 0;
    CLevel cLevel = CMapEditor.bhu.m_Levels[this.C];
    for (int Row = 0; Row < cLevel.ayv; ++Row)
    {
      for (int Col = 0; Col < cLevel.ayw; ++Col)
        this.CountXpInCell(cLevel.azb[Row * cLevel.ayw + Col], MobLevel, false);
    }
  }

  /// <summary>
  /// Counts above Level go to q, ah and ai, and counts at or below it go to Q, aH and aI. A group
  /// counts once in ah or aH per cell, in ah if any of its mobs is above Level. Remove negates
  /// every amount, so a second call with Remove undoes the first.
  /// </summary>
  internal void CountXpInCell(CLevel.m Cell, int Level, bool Remove = false)
  {
    if (CLevel.Valid(Cell))
    {
      if (Cell.bdz != null)
      {
        bool flag = false;
        foreach (CMob bun in Cell.bdz.bun)
        {
          int num = bun.GetXp();
          if (Remove)
            num = -num;
          if ((int) ((CEntity) bun).B > Level)
          {
            flag = true;
            this.q += num;
          }
          else
            this.Q += num;
        }
        if (flag)
        {
          this.ah += !Remove ? 1 : -1;
          if (Cell.bdz.Is(CGroup.L.C))
            this.ai += !Remove ? 1 : -1;
        }
        else
        {
          this.aH += !Remove ? 1 : -1;
          if (Cell.bdz.Is(CGroup.L.C))
            this.aI += !Remove ? 1 : -1;
        }
      }
      if (Cell.bds != null && Cell.bds.bbj == CLevel.g.H.C)
      {
        CLevel.J bds = (CLevel.J) Cell.bds;
        // A "*" generator's mob (F < 0) is picked only as it makes one: it counts no XP here.
        if (bds.bca == CLevel.J.j.a && bds.B > 0 && bds.F >= 0)
        {
          CMobDesc cmobDesc = CGame.ajd.aqz[(int) bds.F];
          // num1 rounds B up to a multiple of D, and num3 is the number of D-sized groups. For
          // example, B = 7 and D = 3 give num1 = 9, num3 = 3 and XP = 9 times the per-mob XP.
          int num1 = (((int) bds.B - 1) / (int) bds.D + 1) * (int) bds.D;
          int num2 = (int) cmobDesc.GetXp((int) bds.d) * num1;
          int num3 = (num1 + (int) bds.D - 1) / (int) bds.D;
          if (Remove)
          {
            num2 = -num2;
            num3 = -num3;
          }
          if ((int) bds.d > Level)
          {
            this.q += num2;
            this.ah += num3;
            if (bds.bbs)
              this.ai += num3;
          }
          else
          {
            this.Q += num2;
            this.aH += num3;
            if (bds.bbs)
              this.aI += num3;
          }
        }
      }
    }
  }

  internal void AddTargetedRandom(int ForToon, b.c Slot, int ItemLevel, CItemDesc.cb Quality, int MapLevel)
  {
    if ((int) Quality <= 2)
      return;
    if (ForToon == this.blt)
    {
      int index = CMapEditor.SlotIndex[(int) Slot];
      if (this.boe[index] == null)
        this.boe[index] = CMapEditor.bil[index] + ":";
      else
        this.boe[index] += " -";
      this.boe[index] += " " + CItemDesc.GetName(Quality)[0] + ItemLevel + "(L" + (MapLevel + 1) + ")";
      if (Slot != global::b.c.I)
        ++this.aK;
    }
    if (MapLevel != this.C || Slot == global::b.c.I)
      return;
    ++this.ak;
  }
}
