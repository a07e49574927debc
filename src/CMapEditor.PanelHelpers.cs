internal partial class CMapEditor : global::UnityEngine.MonoBehaviour
{
    /// <summary>
    /// Cached count of playable built-in dungeons, filled on the first FindAllDungeon call and
    /// restored on later calls, while bkx is already set.
    /// </summary>
    private static int m_NbPlayableBuiltIn;

    /// <summary>
    /// Treats bod as pairs of (threshold, step size) and sums the whole steps in each span from
    /// bod[k+2] up to bod[k], for every pair from index n on, giving the steps that lie below
    /// threshold n.
    /// </summary>
    private int GetNbDelayTotalStep(
      int n)
    {
        int result = 0;
        while (n <= CMapEditor.bod.Length - 4)
        {
            result += (CMapEditor.bod[n] - CMapEditor.bod[n + 2]) / CMapEditor.bod[n + 3];
            n += 2;
        }
        return result;
    }

    private string DelayToString(
      int Delay)
    {
        // Delay is counted in tenths of a second and shown as minutes, two-digit seconds and
        // tenths, e.g. 1234 gives 2'03"4.
        return Delay / 600 + "'" + (Delay / 10 % 60).ToString("00") + "\"" + Delay % 10;
    }

    private int DelayToStep(
      int Delay)
    {
        // Picks the first pair whose threshold Delay reaches. Whole steps past that threshold are
        // added to the steps of all later spans, and a Delay below every threshold maps to step 0.
        for (int i = 0; i < CMapEditor.bod.Length; i += 2)
        {
            if (Delay >= CMapEditor.bod[i])
            {
                Delay = (Delay - CMapEditor.bod[i]) / CMapEditor.bod[i + 1];
                return Delay + this.GetNbDelayTotalStep(i);
            }
        }
        return 0;
    }

    private int StepToDelay(
      int NbStep)
    {
        int result = 0;
        // Walks from the last full span back toward index 0, so NbStep is used up in the opposite
        // order to DelayToStep's pair search.
        for (int i = CMapEditor.bod.Length - 4; i >= 0; i -= 2)
        {
            int num = (CMapEditor.bod[i] - CMapEditor.bod[i + 2]) / CMapEditor.bod[i + 3];
            if (NbStep <= num)
            {
                // The step falls inside this span, so the delay is its lower bound plus the whole
                // steps at this span's step size.
                result = CMapEditor.bod[i + 2];
                result += NbStep * CMapEditor.bod[i + 3];
                NbStep = 0;
                break;
            }
            // The span is used up, so the running delay moves to its upper threshold before the
            // next span is tried.
            result = CMapEditor.bod[i];
            NbStep -= num;
        }
        // Steps left after every span (NbStep is still above 0 only then) continue past bod[0] at
        // the first pair's step size.
        return result + NbStep * CMapEditor.bod[1];
    }

    private string GetTriggerWall(
      global::b.v TriggerDir)
    {
        return global::CMenuSys.GetText
          (
            TriggerDir != global::b.v.C ? global::CLevel.bag[(int)TriggerDir] : global::c.b.ch,
            0
          );
    }

    internal static string[] FindAllDungeon(
      out int NbPlayableDungeon)
    {
        NbPlayableDungeon = 0;
        int i = 0;
        // The built-in list is read from the ini file once; later calls reuse bkx and the cached
        // playable count.
        if (global::CMapEditor.bkx == null)
        {
            global::CTooIni cTooIni = new global::CTooIni("Ini/Dungeons.ini", true);
            global::CTooIni.Section section = cTooIni.FindSection("Built-In", false, false);
            if (section != null)
            {
                global::CMapEditor.bkx = new string[
                  section.EntryCount];
                for (global::CTooIni.Entry entry = section.FirstEntry; entry != null; entry = (global::CTooIni.Entry)
                  ((global::CChainElement)entry).a)
                {
                    // Only the first space-separated token is the dungeon name. A second token
                    // "[Dev]" keeps the entry listed but not counted as playable.
                    string[] token = global::CToo.GetToken(entry.Value, ' ');
                    global::CMapEditor.bkx[i++] = token[0];
                    if (token.Length <= 1 || token[1] != "[Dev]")
                    {
                        NbPlayableDungeon++;
                    }
                }
            }
            else
            {
                global::CMapEditor.bkx = new string[0];
            }
            global::CMapEditor.m_NbPlayableBuiltIn = NbPlayableDungeon;
        }
        NbPlayableDungeon = global::CMapEditor.m_NbPlayableBuiltIn;
        string[] array = global::CTooFile.FindFiles("Maps", "*.Ini");
        if (array == null || array.Length == 0)
        {
            // With no map files, bkw refers to the same array as bkx, and the current-dungeon
            // check below is not run.
            global::CMapEditor.bkw = global::CMapEditor.bkx;
            return global::CMapEditor.bkw;
        }
        bool[] array2 = new bool[array.Length];
        int num = 0;
        for (i = 0; i < array.Length; i++)
        {
            // Reduces each path to its bare file name with no extension, so it can be compared
            // with built-in names.
            array[i] = global::CTooFile.PutExt(global::CTooFile.GetName(array[i]), string.Empty);
            int j;
            for (j = 0; j < global::CMapEditor.bkx.Length; j++)
            {
                // Case-insensitive match: a map file that repeats a built-in name is flagged and
                // left out, so it is neither listed nor counted twice.
                if (string.Compare(global::CMapEditor.bkx[j], array[i], true) == 0)
                {
                    array2[i] = true;
                    num++;
                    break;
                }
            }
        }
        // Built-ins come first, in ini order, followed by each unmatched map file, and every one
        // of those files counts as playable.
        global::CMapEditor.bkw = new string[array.Length + global::CMapEditor.bkx.Length - num];
        for (int j = 0; j < global::CMapEditor.bkx.Length; j++)
        {
            global::CMapEditor.bkw[j] = global::CMapEditor.bkx[j];
        }
        i = 0;
        int k = global::CMapEditor.bkx.Length;
        while (i < array.Length)
        {
            if (!array2[i])
            {
                global::CMapEditor.bkw[k++] = array[i];
                NbPlayableDungeon++;
            }
            i++;
        }
        // Searches for the game state's current dungeon name. If it is missing from a non-empty
        // list, it is reset to the first entry and arv is set to -1.
        for (i = 0; i < global::CMapEditor.bkw.Length && !(global::CGameState.B ==
          global::CMapEditor.bkw[i]); i++)
        {
        }
        if (i == global::CMapEditor.bkw.Length && global::CMapEditor.bkw.Length > 0)
        {
            global::CGameState.B = global::CMapEditor.bkw[0];
            global::CGameState.arv = -1;
        }
        return global::CMapEditor.bkw;
    }

    internal static bool IsTargettingMob(
      global::b.w SwitchMode)
    {
        return SwitchMode == global::b.w.G || SwitchMode == global::b.w.h ||
               SwitchMode == global::b.w.I;
    }

    private void GuiPathSelection(
      global::CLevel Level,
      ref global::UnityEngine.Rect Area)
    {
        // The arrow button spans -1 to the last path index and shows a bracketed placeholder when
        // no path is selected.
        int num = global::CGui.ArrowButton
          (
            Level.azk == null ?
              "-" + global::CMenuSys.GetText(global::c.b.bw, 0) + "-" :
              Level.azk.Name,
            Area,
            Level.F,
            -1,
            Level.azh.acv - 1,
            true,
            -2
          );
        // The layout area moves down by one row plus a 5-pixel gap whatever the button returns.
        Area.y += Area.height + 5f;
        // A result of -2, the value also passed as the last argument, switches bkc to X.F and
        // fills bio with every path name instead of changing the selection.
        if (num == -2)
        {
            this.bkc = global::CMapEditor.X.F;
            global::CMapEditor.bio = new string[Level.azh.acv];
            int num2 = 0;
            foreach (global::CPath cPath in Level.azh)
            {
                global::CMapEditor.bio[num2++] = cPath.Name;
            }
            return;
        }
        if (num != Level.F)
        {
            Level.SelectPath(num);
        }
    }

    private string GetSelectedItemDesc()
    {
        global::CItemDesc[] array = global::CGame.ajd.arf[(int)this.m_ItemType];
        string text = "[" + CMapEditor.ItemTexts[(int)this.m_ItemType] + "] ";
        // A negative item number is shown as the wildcard "*".
        if (this.m_ItemNum < 0)
        {
            text += "*";
        }
        else
        {
            text += global::CMenuSys.GetText(array[this.m_ItemNum].axu, true, 0);
        }
        // The level/id suffix appears only when at least one of them is set. bkk and bkl show "*"
        // for level and id, and when blr is -1 without bkl the text ends at "id. ". For example,
        // level 3 with id 7 gives "[type] name 3 id. 7".
        if (this.m_ItemLevel != -1 || this.blr != -1 || this.bkk || this.bkl)
        {
            if (this.bkk)
            {
                text += " *";
            }
            else
            {
                text = text + " " + this.m_ItemLevel;
            }
            text += " id. ";
            if (this.bkl)
            {
                text += "*";
            }
            else if (this.blr != -1)
            {
                text += this.blr;
            }
        }
        return text;
    }

    private string GetSelectedMobDesc()
    {
        // The selected asset is 1-based with 0 meaning none, so num is -1 for "any" and is shown
        // as "*". For example, 2 mobs of level 5 give "2x name / 5".
        int num = this.GetSelectedAsset(global::CEnv.p.D) - 1;
        string text = this.m_NbMob.ToString() + "x ";
        if (num >= 0)
        {
            text += global::CMenuSys.GetText(
                global::CGame.ajd.aqz[num].bsl,
                true,
                0
              );
        }
        else
        {
            text += "*";
        }
        if (this.m_MobLevel != 0)
        {
            text = text + " / " + this.m_MobLevel;
        }
        return text;
    }

    private void AssignWallnProp(
      global::CEnv.p BrushType,
      global::CLevel Level,
      int Row,
      int Col,
      global::CLevel.m Cell,
      int Wall)
    {
        // In brush mode B with a decoration mode other than A, the wall keeps its structure and
        // gains a decoration. Undo is recorded before the wall data is changed.
        if (this.biv == global::CEnv.p.B && this.biy[(int)BrushType] != global::CMapEditor.v.A)
        {
            global::CMapEditor.Game.amu.AddUndo(Level, Row, Col, Cell);
            if (this.biy[(int)BrushType] == global::CMapEditor.v.B)
            {
                // Mode B writes the 1-based asset selection, converted to 0-based, into decoration
                // slot a. Any other mode writes into slot B.
                Cell.bdn[Wall].a.bat = (short)(this.SelectedAssets[2][2] - 1);
                Cell.bdn[Wall].a.A = (sbyte)this.bjo.age;
            }
            else
            {
                Cell.bdn[Wall].B.bat = (short)(this.SelectedAssets[2][1] - 1);
                Cell.bdn[Wall].B.A = (sbyte)this.bjo.age;
            }
            // The cell is re-set from its own current wall data, so SetCell, called with Y.A,
            // reapplies the existing wall along with the new decoration.
            if (Cell.bdn[Wall].A)
            {
                Level.SetCell(Row, Col, this.biv, (int)Cell.bdm.A, 0, Wall, global::b.Y.A);
                return;
            }
            if (Cell.bdn[Wall].bav == global::CLevel.e.F.a)
            {
                Level.SetCell(Row, Col, this.biv, (int)Cell.bdm.A, 1, Wall, global::b.Y.A);
                return;
            }
            Level.SetCell(
                Row,
                Col,
                this.biv,
                (int)Cell.bdn[Wall].baw.A,
                (int)(Cell.bdn[Wall].baw.bat + 1),
                Wall,
                global::b.Y.A
              );
            return;
        }
        // Any other case places the selected asset as a new wall and passes Y.a.
        Level.SetCell(
            Row,
            Col,
            this.biv,
            this.bjo.age,
            this.GetSelectedAssetNum(global::CInput.c),
            Wall,
            global::b.Y.a
          );
    }
}
