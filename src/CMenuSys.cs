/// <summary>
/// Loads a table of text codes from language files and serves their display strings.
/// ParseLanguageFile builds the table from the English file, with one CCodeText per line plus a
/// placeholder at index 0. It then overlays the requested language and expands "[&gt;Code]"
/// references. m_CodeIndex maps each code to its slot in m_CodeTexts, but only after
/// CreateDictionary has sorted that array. Each entry holds two alternative strings, taken from
/// "[:a|b]" groups and from an optional "#Alternate N" section; m_AllCodeText caches, per EText
/// value, the entry for the same position in m_AllCode, so the enum and that list must stay in the
/// same order.
/// </summary>
internal class CMenuSys
{
  /// <summary>
  /// Text holds the active language's two alternatives and EnglishText the defaults; both fields
  /// reference the same array until a translation supplies that code.
  /// </summary>
  private static CCodeText[] m_CodeTexts;
  /// <summary>
  /// Indexed by (int)EText and rebuilt after each three-argument parse; names missing from the file
  /// point at the "Unknown Code!" placeholder.
  /// </summary>
  private static CCodeText[] m_AllCodeText;
  /// <summary>
  /// Indexes are only valid for the order CreateDictionary's sort left in m_CodeTexts.
  /// </summary>
  private static System.Collections.Generic.Dictionary<string, int> m_CodeIndex;
  /// <summary>
  /// Code names in EText order: position i is looked up for enum value i, so inserting a name here
  /// without the same change to EText shifts every later text. The count 235 is repeated in
  /// ParseLanguageFile.
  /// </summary>
  internal static string[] m_AllCode = new string[235]
  {
    "None",
    "Auto",
    "Done",
    "Cancel",
    "Back",
    "Ok",
    "Default",
    "Remove",
    "On",
    "Off",
    "StartLevel",
    "StartGame",
    "MapEditor",
    "Windowed",
    "FullScreen",
    "DevMode",
    "Exit",
    "Credits",
    "BrushNormal",
    "BrushSmart",
    "BrushAll",
    "BrushAll/Center",
    "SetPartyStart",
    "Add",
    "SetTo0",
    "SetTo1",
    "Toggle",
    "ToggleAlways",
    "SetIfTo",
    "SetIfToElse0",
    "TimedSwitch",
    "TimedOppSwitch",
    "CancelSwitch",
    "CancelDelayedS",
    "CancelDelayedA",
    "SetMobBehavior",
    "AlwaysActivate",
    "Cycle",
    "TeleportToPath",
    "ApplyAbility",
    "SetTo",
    "TotalXpInLevel",
    "NoConstraint",
    "OnlyOnActivate",
    "OnlyOnDeactivat",
    "Once",
    "OnceOnActivate",
    "OnceOnDeactivat",
    "Normal",
    "Down",
    "Up",
    "Quantity",
    "SubId",
    "Toon",
    "MapEdError",
    "DungeonLevel",
    "SeeOther",
    "NbEditCell",
    "DungeonName",
    "DungeonIni",
    "SaveLevel",
    "LoadLevel",
    "SaveDungeon",
    "LoadDungeon",
    "BaseHeight",
    "DeleteLevel",
    "AddLevel",
    "MoveResizeLvl",
    "ResizeLevel",
    "TestDungeon",
    "SelectTarget",
    "Var1",
    "Var2",
    "Delay",
    "SecondSymbol",
    "Activate",
    "Times",
    "AlwaysRepeat",
    "TriggeredByToon",
    "TriggeredByMob",
    "TriggeredByItem",
    "TargetInLevel",
    "Targets",
    "Triggered",
    "TriggeredBy",
    "TriggeringDir",
    "NoItemSelected",
    "OtherItemUnTrig",
    "TrigItemAnyNum",
    "TrigItemAnyLvl",
    "TrigItemAnySub",
    "AutoCeilHeight",
    "CeilHeight",
    "DownTo",
    "Direction",
    "MeterSymbol",
    "MsSymbol",
    "ResetLast",
    "TriggerValue",
    "AutoHeight",
    "Height",
    "SetToLast",
    "TriggerOnAggro",
    "TriggerOnDeath",
    "TriggerOnBattle",
    "OpenTriggered",
    "ClosedUntrig'ed",
    "OpenUntriggered",
    "ClosedTriggered",
    "ItemLoot",
    "Weight",
    "KgSymbol",
    "ItemLevel",
    "ItemQuality",
    "GearSlot",
    "GearKind",
    "Enchantment",
    "ItemRandDetail",
    "Active",
    "Inactive",
    "ActiveTriggered",
    "InactUntrig'ed",
    "InactiveTrig'ed",
    "ActiveUntrig'ed",
    "DelOrClearLev",
    "Delete",
    "Clear",
    "AddLev?",
    "BeforeLev",
    "AfterLev",
    "AtFirst",
    "AtEnd",
    "1stRow",
    "LastRow",
    "1stColumn",
    "LastColumn",
    "CopyLevelExtent",
    "GetAutoExtent",
    "MoveLevel",
    "MoveRow",
    "MoveCol",
    "ApplyPitChanges",
    "WarnCrop",
    "Floor",
    "Ceiling",
    "Wall",
    "Corner",
    "Prop",
    "Mob",
    "Item",
    "Field",
    "EditCells",
    "Dungeon",
    "Undo",
    "Redo",
    "SelectAll",
    "SelectOnlyUsed",
    "SelectOnlyEmpty",
    "Select",
    "Paste",
    "Copy",
    "Cut",
    "NoCopiedCell",
    "SelectOnPaste",
    "SetCellHeight",
    "MoveCellHeight",
    "SetCeilingHgt",
    "MoveCeilingHgt",
    "Speed",
    "Angle",
    "Damage",
    "GenMaxTotal",
    "GenMaxAlive",
    "DelayAtStart",
    "OnlyNotVisible",
    "DialogFile",
    "EffectName",
    "EffectContent",
    "North",
    "East",
    "South",
    "West",
    "WallAuto",
    "Center",
    "WallNoChange",
    "WallOpposite",
    "Pit",
    "AllWall",
    "WallLeft",
    "WallRight",
    "BhvGuard",
    "BhvRoam",
    "BhvPatrol",
    "BhvAttack",
    "BhvFlee",
    "BhvSleep",
    "BhvAmbush",
    "NoLimit",
    "MaxRoamDist",
    "MaxRoamLevel",
    "RandomLoot",
    "NoPathSelected",
    "CreatePath",
    "ModifyPath",
    "NewPathPoint",
    "PathDelay",
    "PathJumpTo",
    "DeletePathPoint",
    "Generic",
    "Weapon",
    "Gear",
    "Consumable",
    "Key",
    "Projectile",
    "TargetedRandom",
    "TargetUncons",
    "NotEnoughMana",
    "QueueFull",
    "NoTarget",
    "MainMenu",
    "BackToEditor",
    "VideoOptions",
    "Controls",
    "ShowDataFolder",
    "Gamma",
    "Ambient",
    "Brightness",
    "Contrast",
    "VSync",
    "ViewRange",
    "Bloom",
    "SSAO",
    "MouseSensivity",
    "WheelSensivity",
    "AssertCheck"
  };
  /// <summary>
  /// Alternate of the last three-argument parse, -1 before any; the four-argument overload compares
  /// against it to decide whether the English defaults must be re-read.
  /// </summary>
  private static int m_Alternate = -1;

  /// <summary>
  /// Full reload: parses English and then Name, and replaces each "[&gt;Code]" with that code's
  /// text in the same alternative. Example: "Press [&gt;Ok] now" becomes "Press " + GetText("Ok") +
  /// " now". The elapsed time is logged.
  /// </summary>
  internal static void ParseLanguageFile(string DirName, string Name, int Alternate)
  {
    CGame.m_GameTimer.Start();
    // Nulling m_CodeTexts makes the overload treat this as a first load, so English is parsed
    // afresh with the new alternate.
    if (CMenuSys.m_CodeIndex != null)
    {
      CMenuSys.m_CodeIndex.Clear();
      CMenuSys.m_AllCodeText = null;
      CMenuSys.m_CodeTexts = null;
    }
    CMenuSys.ParseLanguageFile(DirName, Name, Alternate, false);
    for (int codeIdx = 0; codeIdx < CMenuSys.m_CodeTexts.Length; ++codeIdx)
    {
      for (int alt = 0; alt < 2; ++alt)
      {
        string text = CMenuSys.m_CodeTexts[codeIdx].Text[alt];
        // A text without a reference ends the scan of this code, including its second alternative.
        int refStart = text.IndexOf("[>");
        if (refStart < 0)
          break;
        string result = string.Empty;
        int refEnd = 0;
        while (true)
        {
          result += text.Substring(refEnd, refStart - refEnd);
          // A "[>" in the last two characters has nothing after it and counts as unclosed.
          refEnd = refStart >= text.Length - 2 ? -1 : text.IndexOf(']', refStart + 2);
          // When unclosed, result keeps only the text before that "[>" and is still stored below.
          if (refEnd < 0)
          {
            UnityEngine.Debug.LogWarning(string.Format("Found '[>' but not ']' in '{0}' (in Language file)", text));
            break;
          }
          int StartI = refStart + 2;
          // Default true inserts an unknown name as the name itself; a referenced text whose own
          // entry comes later in the array is inserted before its "[>" are expanded.
          result += CMenuSys.GetText(text.Substring(StartI, refEnd - StartI), true, alt);
          refStart = text.IndexOf("[>", refEnd);
          // Moves past ']' so the tail copy starts after the reference.
          ++refEnd;
          if (refStart < 0)
          {
            if (refEnd < text.Length)
              result += text.Substring(refEnd);
            break;
          }
        }
        // If both alternatives are the same string object, the result goes to both and alt
        // advances, so the shared text is not expanded twice.
        int firstAlt = alt;
        for (; alt < 1 && object.ReferenceEquals(CMenuSys.m_CodeTexts[codeIdx].Text[alt], CMenuSys.m_CodeTexts[codeIdx].Text[alt + 1]); ++alt)
          CMenuSys.m_CodeTexts[codeIdx].Text[alt + 1] = result;
        CMenuSys.m_CodeTexts[codeIdx].Text[firstAlt] = result;
      }
    }
    if (CMenuSys.m_AllCodeText == null)
    {
      // GetCodeText with Default true logs each m_AllCode name missing from the file and
      // substitutes the placeholder.
      CMenuSys.m_AllCodeText = new CCodeText[235];
      for (int index = 0; index < 235; ++index)
        CMenuSys.m_AllCodeText[index] = CMenuSys.GetCodeText(CMenuSys.m_AllCode[index], true);
    }
    // Checks the enum/list alignment by requiring code "None", position 0, to read "---" in
    // alternative 0.
    CAssert.Check(CMenuSys.GetText(EText.None, 0) == "---", "ETc enums mismatch with CMenuSys.m_AllCode !");
    CMenuSys.m_Alternate = Alternate;
    CGame.m_GameTimer.Stop();
    UnityEngine.Debug.Log("TotalParseLang " + CMenuSys.m_CodeTexts.Length.ToString() + " codes = " + CGame.m_GameTimer.GetElapsedMs().ToString() + "ms");
  }

  /// <summary>
  /// Parses one file of "Code text" lines; a "#Alternate N" line starts a section applied only when
  /// N equals Alternate. Default true builds the table from English; otherwise Name is overlaid on
  /// it.
  /// </summary>
  internal static void ParseLanguageFile(
    string DirName,
    string Name,
    int Alternate,
    bool Default)
  {
    string content;
    bool hadCodes = CMenuSys.m_CodeTexts != null;
    // An existing table for another alternate is re-read from English with the new one; a first
    // non-default load parses English first so every code has a default.
    if (hadCodes)
    {
      if (Alternate != CMenuSys.m_Alternate)
        CMenuSys.ParseLanguageFile(DirName, "English", Alternate, true);
    }
    else if (!Default)
      CMenuSys.ParseLanguageFile(DirName, "English", Alternate, true);
    // English as the translation just aliases Text to EnglishText, with no file read.
    if (!Default && string.Compare(Name, "English", true) == 0)
    {
      for (int index = 0; index < CMenuSys.m_CodeTexts.Length; ++index)
        CMenuSys.m_CodeTexts[index].Text = CMenuSys.m_CodeTexts[index].EnglishText;
    }
    else
    {
      string fileName = DirName + "/lang_" + Name + ".Txt";
      CTooTextFile cooTextFile = CTooFile.OpenText(fileName);
      if (cooTextFile == null)
      {
        UnityEngine.Debug.LogWarning("Can't find language file '" + fileName + "' !");
        // A missing file counts as empty: default mode then holds only the placeholder, and
        // overlay mode leaves every code in English.
        content = string.Empty;
      }
      else
      {
        content = cooTextFile.ReadAll();
        cooTextFile.Close();
        cooTextFile = null;
        content = CToo.RemoveComment(content, true, true, true);
      }
      int inAlternate = -1;
      int startLine = 0;
      string[] lines = content.Length > 0 ? content.Split('\n') : new string[0];
      if (Default)
      {
        int codeCount = lines.Length + 1;
        for (int index = 0; index < lines.Length; ++index)
        {
          string line = lines[index];
          if (line[0] == '#' && line.StartsWith("#Alternate", System.StringComparison.OrdinalIgnoreCase))
          {
            codeCount = index + 1;
            // With an existing table, parsing starts at the "#Alternate" line.
            if (hadCodes)
              startLine = index;
            break;
          }
        }
        CMenuSys.m_CodeTexts = CToo.NewArray<CCodeText>(codeCount);
        for (int index = 0; index < codeCount; ++index)
          CMenuSys.m_CodeTexts[index].Init();
        // An empty code sorts before any non-empty code in CreateDictionary, keeping the
        // placeholder at index 0, where GetCodeText's fallback reads it.
        CMenuSys.m_CodeTexts[0].Code = string.Empty;
        for (int index = 0; index < 2; ++index)
          CMenuSys.m_CodeTexts[0].EnglishText[index] = "Unknown Code!";
      }
      else
      {
        for (int index = 0; index < CMenuSys.m_CodeTexts.Length; ++index)
        {
          // Every code restarts from English; Text gets its own array only when this file supplies
          // the code, which the Verbose check at the end relies on.
          CMenuSys.m_CodeTexts[index].Text = CMenuSys.m_CodeTexts[index].EnglishText;
          CMenuSys.m_CodeTexts[index].Used = false;
        }
      }
      System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
      for (int lineIdx = startLine; lineIdx < lines.Length; ++lineIdx)
      {
        int Position = 0;
        string line = lines[lineIdx].TrimEnd();
        string code = CToo.GetString(line, ref Position, true, false);
        if (string.Compare(code, "#Alternate", true) == 0)
        {
          string altValue = CToo.GetString(line, ref Position, true, false);
          // The first "#Alternate" in the English file builds the dictionary over the base lines,
          // so the alternate lines that follow can be looked up by name.
          if (Default && inAlternate == -1)
            CMenuSys.CreateDictionary();
          // A non-numeric value makes Convert.ToInt32 throw.
          inAlternate = System.Convert.ToInt32(altValue);
        }
        else
        {
          if (inAlternate >= 0 && inAlternate != Alternate)
            continue;
          int codeIdx;
          // Overlay and matching alternate lines are found by name; base English lines take slot
          // lineIdx + 1, matching the sizing above.
          if (!Default || inAlternate == Alternate)
          {
            codeIdx = CMenuSys.GetCodeTextIndex(code, false);
            if (codeIdx < 0)
            {
              UnityEngine.Debug.LogWarning("Cannot find code '" + code + "' on " + (inAlternate == Alternate ? "alternate" : Name) + " (InAlt = " + inAlternate.ToString() + ") !\n");
              continue;
            }
          }
          else
            codeIdx = lineIdx + 1;
          if (code.Length > 0)
          {
            CCodeText codeText = CMenuSys.m_CodeTexts[codeIdx];
            if (Default)
              codeText.Code = code;
            int textStart = CToo.GoTo1stChar(line, Position);
            string text = line.Substring(textStart);
            // "\n" gives a newline, "\\" a backslash, and "\" plus decimal digits the character
            // with that code, e.g. "\65x" gives "Ax"; any other backslash stays literal.
            if (text.IndexOf('\\') >= 0)
            {
              stringBuilder.Length = 0;
              int charIdx = 0;
              for (; charIdx < text.Length; ++charIdx)
              {
                bool escaped = false;
                char ch = text[charIdx];
                char next = charIdx < text.Length - 1 ? text[charIdx + 1] : char.MinValue;
                if (ch == '\\')
                {
                  escaped = true;
                  if (next == 'n')
                  {
                    stringBuilder.Append('\n');
                    ++charIdx;
                  }
                  else if (next == '\\')
                  {
                    stringBuilder.Append('\\');
                    ++charIdx;
                  }
                  else if (next >= '0' && next <= '9')
                  {
                    int charCode = 0;
                    do
                    {
                      // Reads digits greedily, 6 then 5 giving 65 for "\65"; charIdx stops on the
                      // last digit, so the outer ++ moves past it.
                      ++charIdx;
                      charCode *= 10;
                      charCode += text[charIdx] - '0';
                    }
                    while (charIdx + 1 < text.Length && text[charIdx + 1] >= '0' && text[charIdx + 1] <= '9');
                    stringBuilder.Append((char) charCode);
                  }
                  else
                    escaped = false;
                }
                if (!escaped)
                  stringBuilder.Append(ch);
              }
              text = stringBuilder.ToString();
            }
            // An empty text shows the code itself.
            if (text.Length == 0)
              text = codeText.Code;
            // Each "[:a|b]" group contributes the part at the alternative's position. Example:
            // "Ami[:|e]" gives "Ami" for alt 0 and "Amie" for alt 1.
            int firstSplit = text.IndexOf("[:");
            for (int alt = 0; alt < 2; ++alt)
            {
              string altText;
              if (firstSplit >= 0)
              {
                int partStart = 0;
                int pos = firstSplit;
                altText = string.Empty;
                while (true)
                {
                  altText += text.Substring(partStart, pos - partStart);
                  pos += 2;
                  int closeIdx = text.IndexOf("]", pos);
                  // Skips alt pipes; if the group has fewer, IndexOf returns -1, pos becomes 0 and
                  // the group adds nothing.
                  for (int pipeCount = 0; pipeCount < alt && pos > 0; ++pipeCount)
                    pos = text.IndexOf("|", pos, closeIdx - pos) + 1;
                  if (pos > 0)
                  {
                    int pipeIdx = text.IndexOf("|", pos, closeIdx - pos);
                    if (pipeIdx >= 0)
                      altText += text.Substring(pos, pipeIdx - pos);
                    else
                      altText += text.Substring(pos, closeIdx - pos);
                  }
                  partStart = closeIdx + 1;
                  pos = text.IndexOf("[:", partStart);
                  if (pos < 0)
                  {
                    altText += text.Substring(partStart);
                    break;
                  }
                }
              }
              else
                altText = text;
              if (Default)
                codeText.EnglishText[alt] = altText;
              else
              {
                // Gives the entry its own array before the first write, so the shared EnglishText
                // array keeps the defaults.
                if (object.ReferenceEquals(codeText.Text, codeText.EnglishText))
                  codeText.Text = new string[2];
                codeText.Text[alt] = altText;
              }
            }
          }
        }
      }
      if (Default)
      {
        // The dictionary already exists if an #Alternate section was reached.
        if (inAlternate != -1)
          return;
        CMenuSys.CreateDictionary();
      }
      else
      {
        if (!CGame.Verbose)
          return;
        // Lists codes whose Text still shares the English array, i.e. with no translation in this
        // file.
        for (int index = 0; index < CMenuSys.m_CodeTexts.Length; ++index)
        {
          if (object.ReferenceEquals(CMenuSys.m_CodeTexts[index].Text, CMenuSys.m_CodeTexts[index].EnglishText))
            UnityEngine.Debug.Log("Info: TextCode '" + CMenuSys.m_CodeTexts[index].Code + "' is only in EnglishText\n");
        }
      }
    }
  }

  /// <summary>
  /// Sorts m_CodeTexts in place (the local is the same array) and maps each code to its new index,
  /// so indexes taken before the call are stale. A duplicate is logged and the first one in sorted
  /// order keeps the key.
  /// </summary>
  internal static void CreateDictionary()
  {
    CMenuSys.m_CodeIndex = new System.Collections.Generic.Dictionary<string, int>(CMenuSys.m_CodeTexts.Length);
    CCodeText[] ccodeTextArray = CMenuSys.m_CodeTexts;
    System.Array.Sort<CCodeText>(ccodeTextArray, (c1, c2) => string.Compare(c1.Code, c2.Code));
    for (int index = 0; index < CMenuSys.m_CodeTexts.Length; ++index)
    {
      try
      {
        CMenuSys.m_CodeIndex.Add(CMenuSys.m_CodeTexts[index].Code, index);
      }
      catch (System.Exception)
      {
        UnityEngine.Debug.LogError(string.Format("Code '{0}' is duplicated in Language file!", CMenuSys.m_CodeTexts[index].Code));
      }
    }
  }

  /// <summary>
  /// Female selects alternative 1.
  /// </summary>
  internal static string GetText(string Code, bool Default, bool Female)
  {
    return CMenuSys.GetText(Code, Default, Female ? 1 : 0);
  }

  /// <summary>
  /// An unknown code yields the code name itself, or null when Default is false.
  /// </summary>
  internal static string GetText(string Code, bool Default = true, int Alt = 0)
  {
    CCodeText codeText = CMenuSys.GetCodeText(Code, false);
    if (codeText != null)
      return codeText.Text[Alt];
    return !Default ? null : Code;
  }

  /// <summary>
  /// With Default true, an unknown code logs a warning and returns the placeholder at index 0.
  /// </summary>
  internal static CCodeText GetCodeText(string Code, bool Default)
  {
    int index;
    if (CMenuSys.m_CodeIndex.TryGetValue(Code, out index))
      return CMenuSys.m_CodeTexts[index];
    if (!Default)
      return null;
    UnityEngine.Debug.LogWarning("Unknown TextCode '" + Code + "'");
    return CMenuSys.m_CodeTexts[0];
  }

  /// <summary>
  /// Returns 0, the placeholder's slot, for an unknown code when Default is true, and -1 otherwise.
  /// </summary>
  internal static int GetCodeTextIndex(string Code, bool Default)
  {
    int num;
    if (CMenuSys.m_CodeIndex.TryGetValue(Code, out num))
      return num;
    return Default ? 0 : -1;
  }

  /// <summary>
  /// Plain array access by enum value; m_AllCodeText must have been built by a three-argument
  /// parse.
  /// </summary>
  internal static string GetText(EText TextCode, int Alt = 0)
  {
    return CMenuSys.m_AllCodeText[(int) TextCode].Text[Alt];
  }

  internal static CCodeText GetCodeText(EText TextCode)
  {
    return CMenuSys.m_AllCodeText[(int) TextCode];
  }
}
