/*
 * Holds the whole dungeon as an array of CLevel and handles everything that spans levels. It
 * builds the dungeon from a Maps/<name>.ini and writes it back, streams a saved game's level
 * chunks over several frames, and inserts and shifts levels. It also dispatches switch activations
 * to their targets and answers height and neighbour-cell queries that follow the links between
 * stacked levels. Each frame UpdateVisibleCells walks outward from the viewer through openings,
 * clips them against a 16-band screen span buffer, and swaps two chain lists so cells that dropped
 * out of view are hidden. Start must run first: it publishes s_Instance, loads the shared static
 * environment table and allocates the portal buffers the visibility pass reuses. The frame stamps
 * in each cell's bea and the markers in its beb are the state shared by the portal walk, the
 * border walk and the list bookkeeping.
 */
using b;
using C;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Unity component used as the single map: Start stores it in s_Instance and Get returns that
/// reference.
/// </summary>
internal class CMap : MonoBehaviour
{
	/// <summary>
	/// Writes the file name, the level count and the version as a short, then 62 zero bytes, then
	/// every level's chunk twice: first with version 0, then with version 1. Load and
	/// SequencialLoading read the same layout, so any change here must be mirrored there.
	/// </summary>
	internal void Save(CTooFile Fp)
	{
		Fp.WriteString(this.m_FileName);
		Fp.WriteInt(this.m_NbLevel);
		Fp.WriteShort((short)this.m_Version);
		// Load skips exactly this many bytes (NbReservedBytes), so the padding length is part of
		// the file layout.
		for (int i = 0; i < 62; i++)
		{
			Fp.WriteByte(0);
		}
		// All version-0 chunks come before any version-1 chunk, and SequencialLoading relies on
		// this order with one chunk per level per pass.
		for (int version = 0; version < 2; version++)
		{
			for (int j = 0; j < this.m_Levels.Length; j++)
			{
				this.m_Game.WriteChunk(Fp, CGame.EChunk.Level, this.m_Levels[j], version);
			}
		}
	}

	/// <summary>
	/// Reads the header written by Save and rebuilds the dungeon from its ini without finalizing.
	/// It then hands the rest of the stream to the SequencialLoading coroutine. Fp keeps being read
	/// on later frames, so the caller must leave it open and untouched until that coroutine ends.
	/// </summary>
	internal void Load(CTooFile Fp)
	{
		string name = Fp.ReadString();
		int nbSavedLevel = Fp.ReadInt();
		// Stored before LoadDungeon runs, because LoadDungeon compares it with the ini version to
		// choose m_Version and m_LastSavedLevel.
		this.m_SavedVersion = Fp.ReadShort();
		for (int i = 0; i < 62; i++)
		{
			Fp.ReadByte();
		}
		// LoadingSaveGame true makes LoadDungeon flag each level up to m_LastSavedLevel as coming
		// from a save. Finalize false leaves FinalizeAll to the coroutine.
		this.LoadDungeon(name, true, false);
		// A mismatch only raises the assertion; loading goes on and SequencialLoading works with
		// whichever count is smaller.
		CAssert.Check(nbSavedLevel == this.m_NbLevel, string.Concat(new object[]
		{
			"Error : Saved Game has ",
			nbSavedLevel,
			" but Dungeon '",
			this.m_Name,
			"' has ",
			this.m_NbLevel,
			" Levels"
		}));
		base.StartCoroutine(this.SequencialLoading(Fp, nbSavedLevel));
	}

	/// <summary>
	/// Pauses time, then runs two passes over the levels in the order Save wrote them. Pass 0
	/// finalizes each level and reads its version-0 chunk; pass 1 reads the version-1 chunk and
	/// displays the level. Levels in the save but not in the dungeon are skipped chunk by chunk so
	/// the stream stays aligned: with 5 saved and 3 loaded levels, each pass reads 3 chunks and
	/// skips 2.
	/// </summary>
	internal IEnumerator SequencialLoading(CTooFile Fp, int NbSavedLevel)
	{
		this.m_Game.StartSequentialLoading();
		// One frame passes after StartSequentialLoading before any level work begins.
		yield return null;
		bool Paused;
		// Remembers whether time was already stopped, so the end of loading restores timeScale 1
		// only when this coroutine was the one that set it to 0.
		if (Time.timeScale > 0f)
		{
			Paused = false;
			Time.timeScale = 0f;
		}
		else
		{
			Paused = true;
		}
		for (int Version = 0; Version < 2; Version++)
		{
			int i = 0;
			while (i < Mathf.Min(NbSavedLevel, this.m_NbLevel))
			{
				if (Version == 0)
				{
					// The third argument is true only for levels up to m_LastSavedLevel, the same
					// cutoff LoadDungeon used.
					this.m_Levels[i].FinalizeAll(false, true, i <= this.m_LastSavedLevel);
					// Pass 0 yields one frame per level unless CGameState.arz is set. Pass 1 never
					// yields, so all version-1 chunks are read within one frame.
					if (!CGameState.arz)
					{
						yield return null;
					}
				}
				this.m_Game.LoadChunk(Fp, CGame.EChunk.Level, this.m_Levels[i], null, CGame.EChunk.None, Version);
				if (Version == 1)
				{
					this.m_Levels[i].Display(false, true);
				}
				i++;
			}
			// Runs only when the save holds more levels than the dungeon; the extra chunks sit
			// after the loaded ones in each pass.
			int j = this.m_NbLevel;
			while (j < NbSavedLevel)
			{
				this.m_Game.SkipChunk(Fp);
				j++;
			}
		}
		Debug.Log(string.Format("GC Memory Used: {0:0.0}MB", CMemory.GetUsedMemory()));
		this.m_Game.SequentialLoadingFinished(101);
		if (!Paused)
		{
			Time.timeScale = 1f;
		}
		this.AddForgottenStuff();
		yield break;
	}

	/// <summary>
	/// Calls FinalizeTargetedItems on every level, or, when Loading, only on those after
	/// m_LastSavedLevel. With m_LastSavedLevel 2 and five levels, Loading touches levels 3 and 4.
	/// </summary>
	internal void FinalizeTargetedItem(bool Loading = false)
	{
		for (int i = (!Loading) ? 0 : (this.m_LastSavedLevel + 1); i < this.m_NbLevel; i++)
		{
			this.m_Levels[i].FinalizeTargetedItems();
		}
	}

	/// <summary>
	/// Finalizes and displays every level, yielding between levels. When CGameState.arz is false,
	/// each level yields and is wrapped in one EnterLoop/ExitLoop pair on CGame.D.b. When it is
	/// true, only the party start level yields and gets that pair; the rest are done without
	/// pausing.
	/// </summary>
	internal IEnumerator SequencialFinalizing()
	{
		// Must not start while another sequential load is running, since both share
		// StartSequentialLoading and SequentialLoadingFinished.
		CAssert.Check(!this.m_Game.SequentialLoadingInProgress(), string.Empty);
		this.m_Game.StartSequentialLoading();
		for (int Lvl = 0; Lvl < this.m_Levels.Length; Lvl++)
		{
			bool Debugging = !CGameState.arz || Lvl == this.m_PartyStart.bej;
			// Level 0 enters the loop further down instead, so with arz false every level enters
			// exactly once before the ExitLoop after Display.
			if (Lvl > 0 && !CGameState.arz)
			{
				CGame.Get().EnterLoop(CGame.D.b);
			}
			this.m_Levels[Lvl].FinalizeAll(false, true, false);
			if (Debugging)
			{
				yield return null;
			}
			if (Lvl == 0 || CGameState.arz)
			{
				if (Debugging)
				{
					CGame.Get().EnterLoop(CGame.D.b);
				}
			}
			this.m_Levels[Lvl].Display(false, true);
			if (Debugging)
			{
				CGame.Get().ExitLoop(CGame.D.b);
			}
		}
		this.m_Game.SequentialLoadingFinished(2);
		Debug.Log(string.Format("GC Memory Used: {0:0.0}MB", CMemory.GetUsedMemory()));
		yield break;
	}

	private void AddForgottenStuff()
	{
	}

	internal static CMap Get()
	{
		return CMap.s_Instance;
	}

	/// <summary>
	/// Builds the static environment table once per run; later calls return at once because s_Envs
	/// is already set. Index 0 is LevelDefault and index 1 is Default, followed by the names from
	/// the space-separated Global/List entry. For example, List "Cave Ice" gives four environments,
	/// with Cave at 2 and Ice at 3.
	/// </summary>
	internal void LoadAllEnv()
	{
		if (CMap.s_Envs != null)
		{
			return;
		}
		CTooIni ini = new CTooIni("Ini/Environment.ini", true);
		string[] tokens = CToo.GetToken(ini.GetString("Global", "List", string.Empty), ' ');
		CMap.s_EnvNames = new string[tokens.Length + 2];
		CMap.s_EnvNames[0] = "LevelDefault";
		CMap.s_EnvNames[1] = "Default";
		for (int i = 0; i < tokens.Length; i++)
		{
			CMap.s_EnvNames[i + 2] = tokens[i];
		}
		CMap.s_Envs = new CEnv[CMap.s_EnvNames.Length];
		for (int j = 0; j < CMap.s_EnvNames.Length; j++)
		{
			// s_Envs[1] is passed as the fallback environment. It is still null while entries 0
			// and 1 are built, so only entries from index 2 onward receive Default.
			CMap.s_Envs[j] = new CEnv(CMap.s_EnvNames[j], j, CMap.s_Envs[1], ini);
		}
	}

	/// <summary>
	/// Linear search by exact name; an unknown name fails the assertion and returns null.
	/// </summary>
	internal CEnv GetEnv(string Name)
	{
		for (int i = 0; i < CMap.s_Envs.Length; i++)
		{
			if (CMap.s_Envs[i].mName == Name)
			{
				return CMap.s_Envs[i];
			}
		}
		CAssert.Check(false, "Error: couldn't find Env '" + Name + "'");
		return null;
	}

	/// <summary>
	/// Indexes s_Envs directly with no range check, so Num must be below the table length and
	/// LoadAllEnv must have run.
	/// </summary>
	internal CEnv GetEnv(int Num)
	{
		return CMap.s_Envs[Num];
	}

	/// <summary>
	/// Environments are loaded before any level Init can call GetEnv, and InitPortal allocates the
	/// buffers UpdateVisibleCells expects. m_Frame starts at 1, so the first UpdateVisibleCells
	/// moves it to 2 with m_PreviousFrame 1.
	/// </summary>
	private void Start()
	{
		CMap.s_Instance = this;
		this.m_PartyStart = new CLocation();
		CLocation.G = this;
		this.LoadAllEnv();
		this.m_VisibleCells = new CChainList();
		this.m_NextVisibleCells = new CChainList();
		this.m_Frame = 1u;
		this.m_BorderFrom = new CLocation();
		this.InitPortal();
	}

	/// <summary>
	/// Builds a one-level dungeon of 30 by 30, matching DefaultLevelSize, with the Default
	/// environment. The party start is level 0 at the origin.
	/// </summary>
	internal void DefaultInit()
	{
		this.m_NbLevel = 1;
		this.m_Levels = new CLevel[this.m_NbLevel];
		this.m_LevelsReordered = false;
		this.m_Name = this.m_FileName = "DefaultDungeon";
		this.m_RootName = this.m_LangName = "Level";
		for (int i = 0; i < this.m_NbLevel; i++)
		{
			this.m_Levels[i] = new CLevel();
			this.m_Levels[i].Init(this, i, this.GetEnv("Default"), 30, 30, 5, 10, 0);
		}
		this.SetPartyStart(0, 0, 0, v.a);
	}

	/// <summary>
	/// Releases the current dungeon: generators, every level, the level array and the ini. It
	/// iterates m_NbLevel entries, so m_NbLevel must match the array length whenever m_Levels is
	/// set.
	/// </summary>
	internal void Uninit()
	{
		if (this.m_Game.m_GeneratorList != null)
		{
			this.m_Game.m_GeneratorList.Clear();
		}
		if (this.m_Levels != null)
		{
			for (int i = 0; i < this.m_NbLevel; i++)
			{
				this.m_Levels[i].Uninit();
			}
		}
		this.m_Levels = null;
		this.m_Ini = null;
	}

	/// <summary>
	/// Every dungeon ini lives under Maps/ with the dungeon name as file name; SaveDungeon reuses
	/// this path when no ini is open.
	/// </summary>
	private void OpenDungeonIni(string Name)
	{
		this.m_Ini = new CTooIni("Maps/" + Name + ".ini", true);
		this.m_Ini.SetExtend(16, 1024);
	}

	/// <summary>
	/// Replaces the current dungeon. Otherwise the Desc section gives version, level count (at
	/// least 1), names and start level. Each level is then loaded from its Level entry 01, 02 and
	/// so on, or from the default name. Finally all levels are pre-finalized and are either fully
	/// finalized or only have their extents computed.
	/// </summary>
	internal void LoadDungeon(string Name, bool LoadingSaveGame = false, bool Finalize = false)
	{
		this.Uninit();
		this.m_LevelsReordered = false;
		this.m_Name = Name;
		this.m_FileName = Name;
		this.OpenDungeonIni(Name);
		// An empty or missing ini falls back to one level loaded directly by Name; m_Version,
		// m_RootName and m_LangName keep their previous values in that case.
		if (this.m_Ini.Sections == null || this.m_Ini.Sections.Count == 0)
		{
			this.m_NbLevel = 1;
			this.m_Levels = new CLevel[this.m_NbLevel];
			this.SetPartyStart(0, 0, 0, v.a);
			this.m_Levels[0] = new CLevel();
			this.m_Levels[0].Load(Name, this, 0, true, false, -1);
		}
		else
		{
			this.m_Version = this.m_Ini.GetInt("Desc", "Version", 0);
			this.m_NbLevel = Mathf.Max(1, this.m_Ini.GetInt("Desc", "NbLevel", 1));
			this.m_Levels = new CLevel[this.m_NbLevel];
			this.SetPartyStart(0, 0, 0, v.a);
			// StartLvl in the ini is 1-based, since SaveDungeon writes bej + 1. It is clamped to
			// the level count and then shifted down: StartLvl 3 with 5 levels gives index 2, and a
			// missing StartLvl gives -1. In the other branch CGameState.arv is used directly,
			// clamped to the last index.
			if (CGameState.arv < 0 || this.m_Game.amu != null || CGameState.asa)
			{
				this.m_PartyStart.bej = Mathf.Min(this.m_NbLevel, this.m_Ini.GetInt("Desc", "StartLvl", 0)) - 1;
			}
			else
			{
				this.m_PartyStart.bej = Mathf.Min(this.m_NbLevel - 1, CGameState.arv);
			}
			this.m_Name = this.m_Ini.GetString("Desc", "Name", "Dungeon");
			this.m_RootName = this.m_Ini.GetString("Desc", "RootName", "Level");
			this.m_LangName = this.m_Ini.GetString("Desc", "LangName", "Level");
			// When loading a save with ako.B negative, the saved version replaces the ini version
			// for everything below.
			if (LoadingSaveGame && this.m_Game.ako.B < 0)
			{
				this.m_Version = this.m_SavedVersion;
			}
			// Picks the last level that takes saved state. It is the last index when ako.B is
			// negative or when the Dungeon/ReloadEnt setting is false; that setting defaults to
			// true only when ini and save versions differ. Example: 6 levels, ako.B 2, versions
			// differ and no setting gives 2, so levels 3 to 5 get false for the saved-game flag.
			this.m_LastSavedLevel = ((this.m_Game.ako.B < 0 || !CGame.ajn.GetBool("Dungeon", "ReloadEnt", this.m_Version != this.m_SavedVersion)) ? (this.m_NbLevel - 1) : this.m_Game.ako.B);
			for (int i = 0; i < this.m_NbLevel; i++)
			{
				this.m_Levels[i] = new CLevel();
				// The key is the 1-based number padded to two digits, so index 0 reads Level/01.
				// Without that key, GetDefaultLevelName supplies RootName plus the same number.
				this.m_Levels[i].Load(this.m_Ini.GetString("Level", string.Format("{0:00}", i + 1), this.GetDefaultLevelName(i)), this, i, false, LoadingSaveGame && i <= this.m_LastSavedLevel, -1);
			}
			this.m_NbDisplayedLevel = 0;
			// Every level is loaded before any PreFinalizeCells call, and every PreFinalizeCells
			// runs before any FinalizeAll or CalculateExtents.
			for (int j = 0; j < this.m_NbLevel; j++)
			{
				this.m_Levels[j].PreFinalizeCells();
			}
			if (Finalize)
			{
				for (int k = 0; k < this.m_NbLevel; k++)
				{
					this.m_Levels[k].FinalizeAll(true, true, LoadingSaveGame && k <= this.m_LastSavedLevel);
				}
			}
			else
			{
				for (int l = 0; l < this.m_NbLevel; l++)
				{
					this.m_Levels[l].CalculateExtents(false);
				}
			}
			if (this.m_Game.aks)
			{
				this.m_Game.amu.LoadIni(this.m_Ini);
			}
		}
	}

	/// <summary>
	/// Pads the 1-based number to at least two digits. With RootName "Level", index 0 gives
	/// "Level01", index 11 gives "Level12" and index 99 gives "Level100".
	/// </summary>
	internal string GetDefaultLevelName(int LevelNum)
	{
		return this.m_RootName + string.Format("{0:00}", LevelNum + 1);
	}

	internal void SaveDungeon()
	{
		this.SaveDungeon(this.m_Name);
	}

	/// <summary>
	/// Saves each level under BackupTag; with OnlyTouched, only those whose azq flag is set,
	/// clearing the flag as it goes. Unlike SaveDungeon, it neither writes the dungeon ini nor
	/// clears m_LevelsReordered.
	/// </summary>
	internal void BackupDungeon(string BackupTag, bool OnlyTouched = false)
	{
		for (int i = 0; i < this.m_NbLevel; i++)
		{
			CLevel level = this.m_Levels[i];
			if (!OnlyTouched || level.azq)
			{
				level.azq = false;
				string defaultLevelName = this.GetDefaultLevelName(i);
				// After a reorder every level takes its default name again, so level names follow
				// the new positions.
				if (level.azd == null || this.m_LevelsReordered)
				{
					level.azd = defaultLevelName;
				}
				// The level's own aza must equal its slot; AddLevel renumbers shifted levels to
				// keep this true.
				CAssert.Check(level.aza == i, string.Empty);
				level.Save(BackupTag, null, false);
			}
		}
	}

	/// <summary>
	/// Writes the Desc values and any non-default level names into the ini and saves every level.
	/// It then saves the ini and raises a DungeonSaved notification with its path. Name only
	/// changes the Desc/Name value; the ini file keeps m_FileName.
	/// </summary>
	internal void SaveDungeon(string Name)
	{
		this.m_Name = Name;
		if (this.m_Ini == null)
		{
			this.OpenDungeonIni(this.m_FileName);
		}
		// Replaces the file name part of the ini path with m_FileName.ini, so saving under a new
		// Name never renames the file.
		this.m_Ini.chi = CTooFile.PutName(this.m_Ini.chi, this.m_FileName + ".ini");
		this.m_Ini.SetValue("Desc", "NbLevel", (double)this.m_NbLevel);
		// Stored 1-based; LoadDungeon subtracts one when reading it back.
		this.m_Ini.SetValue("Desc", "StartLvl", (double)(this.m_PartyStart.bej + 1));
		this.m_Ini.SetValue("Desc", "Name", this.m_Name);
		this.m_Ini.SetValue("Desc", "RootName", this.m_RootName);
		this.m_Ini.SetValue("Desc", "Version", (double)this.m_Version);
		for (int i = 0; i < this.m_NbLevel; i++)
		{
			CLevel level = this.m_Levels[i];
			string defaultLevelName = this.GetDefaultLevelName(i);
			if (level.azd == null || this.m_LevelsReordered)
			{
				level.azd = defaultLevelName;
			}
			CAssert.Check(level.aza == i, string.Empty);
			level.Save(null, null, false);
			// Only names that differ from the default are written, because LoadDungeon falls back
			// to the same default name when the key is absent.
			if (level.azd != defaultLevelName)
			{
				this.m_Ini.SetValue("Level", string.Format("{0:00}", i + 1), level.azd);
			}
		}
		if (this.m_Game.aks)
		{
			this.m_Game.amu.SaveIni(this.m_Ini);
		}
		this.m_Ini.Save(null);
		// Cleared only after the levels were saved under their new default names.
		this.m_LevelsReordered = false;
		this.m_Game.akq.AddNotification("DungeonSaved", new string[]
		{
			this.m_Ini.chi
		});
	}

	/// <summary>
	/// Inserts a new level before or after Num and shifts later levels up by one. Example: with 3
	/// levels, Num 1 and Before false, newNum is 2 and m_NbLevel becomes 4. Old level 2 moves to
	/// slot 3 and is renumbered, and the new level goes into slot 2. Because that is not the last
	/// slot, every level gets ReorderLevel(2). Appending after the last level sets no reorder flag.
	/// </summary>
	internal void AddLevel(int Num, bool Before, CEnv Env, int NbRow, int NbCol, int StartRow, int StartCol)
	{
		// The prefix increment grows m_NbLevel before the array is sized, so every later use of
		// m_NbLevel here already counts the new level.
		CLevel[] levels = new CLevel[++this.m_NbLevel];
		int newNum = Num + ((!Before) ? 1 : 0);
		if (newNum < this.m_NbLevel - 1)
		{
			this.m_LevelsReordered = true;
		}
		// Shifted levels take their new index in aza and refresh their parent name, keeping the
		// slot/aza match that the save methods assert.
		for (int i = this.m_NbLevel - 1; i > newNum; i--)
		{
			levels[i] = this.m_Levels[i - 1];
			levels[i].aza = i;
			levels[i].SetParentName();
		}
		levels[newNum] = new CLevel();
		levels[newNum].Init(this, newNum, Env, NbRow, NbCol, StartRow, StartCol, -newNum * 9);
		for (int j = newNum - 1; j >= 0; j--)
		{
			levels[j] = this.m_Levels[j];
		}
		this.m_Levels = levels;
		if (newNum < this.m_NbLevel - 1)
		{
			for (int k = 0; k < this.m_NbLevel; k++)
			{
				this.m_Levels[k].ReorderLevel(newNum);
			}
		}
	}

	/// <summary>
	/// Moves level Num so its ayz and d become StartRow and StartCol, then hands the difference to
	/// every level's MoveLevel. Example: ayz 10 and StartRow 12 give deltaRow 2. The return value
	/// is the one reported by the moved level itself; the other levels are called only for their
	/// side effects.
	/// </summary>
	internal bool MoveLevel(int Num, int StartRow, int StartCol)
	{
		CLevel level = this.m_Levels[Num];
		bool result = false;
		int deltaRow = StartRow - level.ayz;
		int deltaCol = StartCol - level.d;
		level.ayz = StartRow;
		level.d = StartCol;
		level.SetParentPos();
		for (int i = 0; i < this.m_NbLevel; i++)
		{
			bool moved = this.m_Levels[i].MoveLevel(Num, deltaRow, deltaCol);
			if (i == Num)
			{
				result = moved;
			}
		}
		return result;
	}

	/// <summary>
	/// With CheckOutsideReference every level is told; otherwise only the destination level To.bej
	/// is.
	/// </summary>
	internal void ZoneMoved(CLocation From, CLocation To, bool CheckOutsideReference)
	{
		for (int i = 0; i < this.m_NbLevel; i++)
		{
			if (CheckOutsideReference || i == To.bej)
			{
				this.m_Levels[i].ZoneMoved(From, To, CheckOutsideReference);
			}
		}
	}

	/// <summary>
	/// Fills the shared m_PartyStart in place, so anything holding that CLocation sees the new
	/// start.
	/// </summary>
	internal void SetPartyStart(int Level, int Row, int Col, v Dir)
	{
		this.m_PartyStart.bej = Level;
		this.m_PartyStart.B = Col;
		this.m_PartyStart.a = Row;
		this.m_PartyStart.bek = Dir;
		Debug.Log("PartyStart: " + this.m_PartyStart);
	}

	/// <summary>
	/// Returns null for any index outside 0 to m_NbLevel - 1 instead of throwing.
	/// </summary>
	internal CLevel GetLevel(int Num)
	{
		if (Num < 0 || Num >= this.m_NbLevel)
		{
			return null;
		}
		return this.m_Levels[Num];
	}

	internal CLevel.m GetCell(CLocation Loc)
	{
		if (Loc.bej < 0 || Loc.bej >= this.m_NbLevel)
		{
			return null;
		}
		return this.m_Levels[Loc.bej].GetCell(Loc);
	}

	/// <summary>
	/// Level is also set to null when the index is out of range, so callers can test either result.
	/// </summary>
	internal CLevel.m GetCell(CLocation Loc, out CLevel Level)
	{
		if (Loc.bej < 0 || Loc.bej >= this.m_NbLevel)
		{
			Level = null;
			return null;
		}
		Level = this.m_Levels[Loc.bej];
		return Level.GetCell(Loc);
	}

	/// <summary>
	/// Subtracts the level's ayz and d from Loc.a and Loc.B before calling CLevel.AddItem; with ayz
	/// 10 and Loc.a 15 the level receives 5. Returns null when Loc.bej names no level.
	/// </summary>
	internal CItem AddItem(CLocation Loc, W Corner, CItemDesc.Z Type, int AssetNum, int ItemLevel, CItemDesc.cb Quality, short SubId)
	{
		CLevel level = this.GetLevel(Loc.bej);
		if (level != null)
		{
			return level.AddItem(Loc.a - level.ayz, Loc.B - level.d, Corner, Type, AssetNum, ItemLevel, Quality, SubId);
		}
		return null;
	}

	internal CSwitchTarget GetSwitchTarget(CLocation Loc)
	{
		CLevel.m cell = this.GetCell(Loc);
		if (cell != null)
		{
			return cell.GetSwitchTarget(Loc.bek);
		}
		return null;
	}

	/// <summary>
	/// Handles a click on a wall clickable. The wall slot bdn[bek] of the clicked cell must hold a
	/// switch target in baz. The click counts as togglable when avs.A is above 1 and as activated
	/// when bit 0 of avu is clear; the triggerer is P.A.
	/// </summary>
	internal void Clicked(CGuiClickable Gc)
	{
		CLevel.m cell = this.GetCell(Gc.avt);
		if (CLevel.Valid(cell))
		{
			if (cell.bdn[(int)Gc.avt.bek].baz != null)
			{
				C.o result = this.Clicked(cell.bdn[(int)Gc.avt.bek].baz, Gc.avt, Gc.avt.bek, Gc.avs.A > 1, (Gc.avu & 1) == 0, C.P.A);
				// The C.o result indexes s_ClickedSounds, so its values must stay within those
				// four entries; a state-change result of 0 or 1 picks Activated or Deactivated.
				CSoundEngine.Play(Gc.name, CMap.s_ClickedSounds[(int)result], Gc.transform.position, null, null, 1f, false, true);
			}
			else
			{
				Debug.Log("Clicked(): No Switchtarget");
			}
		}
	}

	/// <summary>
	/// Decides whether a switch target facing ceh reacts to a location facing bek. Without Turning,
	/// v.C on either side matches anything; otherwise the two must be equal. With Turning, v.C on
	/// either side never matches and only an exact match counts. Example: ceh v.C with bek v.a is
	/// true when walking and false when turning.
	/// </summary>
	private static bool Triggering(CSwitchTarget SwitchTarget, CLocation Loc, bool Turning)
	{
		if (Turning)
		{
			if (SwitchTarget.ceh == v.C || Loc.bek == v.C)
			{
				return false;
			}
			return Loc.bek == SwitchTarget.ceh;
		}
		else
		{
			if (SwitchTarget.ceh == v.C)
			{
				return true;
			}
			if (Loc.bek == v.C)
			{
				return true;
			}
			if (Loc.bek == SwitchTarget.ceh)
			{
				return true;
			}
			return false;
		}
	}

	/// <summary>
	/// Runs switch logic for something entering or leaving cell Loc. Two sources are tried: first
	/// the cell's own switch target bdr with its switchable bdq, then a currently triggered special
	/// bds of kind H.B, using its target A. Each passes only if Op shares no bit with Triggerer and
	/// Triggering accepts the facing.
	/// </summary>
	internal void Clicked(CLocation Loc, bool WalkedIn, P Triggerer, bool Flying = false, bool Turning = false)
	{
		CLevel level = this.GetLevel(Loc.bej);
		if (level == null)
		{
			return;
		}
		CLevel.m cell = level.GetCell(Loc);
		if (!CLevel.Valid(cell))
		{
			return;
		}
		for (int i = 0; i < 2; i++)
		{
			CSwitchTarget switchTarget;
			CLevel.E switchable;
			v sourceType;
			if (i == 0)
			{
				switchTarget = cell.bdr;
				switchable = cell.bdq;
				// A flying triggerer skips the cell's own switch when bdq.bbd.A is positive.
				if (Flying && switchable != null && switchable.bbd.A > 0)
				{
					continue;
				}
				sourceType = v.C;
			}
			else
			{
				if (cell.bds == null || cell.bds.bbj != CLevel.g.H.B || !cell.bds.Triggered())
				{
					continue;
				}
				switchTarget = (cell.bds as CLevel.I).A;
				switchable = null;
				sourceType = v.c;
			}
			if (switchTarget != null && (switchTarget.Op & (int)Triggerer) == 0 && CMap.Triggering(switchTarget, Loc, Turning))
			{
				if (switchable != null)
				{
					if (WalkedIn)
					{
						// Entering is ignored when the switchable is already in state X.B or X.a.
						X state = switchable.GetState(true, 0f, 1f);
						if (state == X.B || state == X.a)
						{
							continue;
						}
					}
					else
					{
						// On leaving, three checks keep the switch held: a plate trigger with
						// positive Count, the party (ako) still on the cell, or a mob still there.
						// Op bits 4, 1 and 2 turn these checks off, and each is also skipped for
						// one triggerer value: P.B, P.A and P.a respectively.
						if (Triggerer != P.B && (switchTarget.Op & 4) == 0)
						{
							CPlateTrigger plateTrigger = cell.bdm.bau.GetComponentInChildren<CPlateTrigger>();
							if (plateTrigger != null && plateTrigger.Count > 0)
							{
								continue;
							}
						}
						if (Triggerer != P.A && (switchTarget.Op & 1) == 0 && this.m_Game.ako.IsOn(cell))
						{
							continue;
						}
						if (Triggerer != P.a && (switchTarget.Op & 2) == 0 && cell.IsMobThere())
						{
							continue;
						}
					}
					// X state 1 when walking in and 3 when leaving, the same pair Clicked uses
					// when a target's triggered state flips.
					switchable.Anim((X)(WalkedIn ? 1 : 3), false);
				}
				// SwitchTogglable is always true here, so each target treats WalkedIn as
				// activation or deactivation.
				this.Clicked(switchTarget, Loc, sourceType, true, WalkedIn, Triggerer);
			}
		}
	}

	/// <summary>
	/// Keeps the lower C.o value, so across several targets a 0 (Activated) beats a 1
	/// (Deactivated), which beats higher values.
	/// </summary>
	internal static C.o GetNewClickedResult(C.o NewResult, C.o CurrentResult)
	{
		if (NewResult < CurrentResult)
		{
			return NewResult;
		}
		return CurrentResult;
	}

	/// <summary>
	/// Walks every CSwitchLocation chained on SwitchTarget and combines the per-entry results with
	/// GetNewClickedResult, starting from C.o.b. An entry of kind w.e acts as a guard. When the
	/// switchable at its location has a equal to ced, the walk stops and later entries are not run;
	/// otherwise the guard is passed over.
	/// </summary>
	internal C.o Clicked(CSwitchTarget SwitchTarget, CLocation SwitchLoc, v SourceType, bool SwitchTogglable, bool Activated, P Triggerer)
	{
		// True only when CondFlags is 0. It is passed on as CanEnqueueDelayed, so delayed entries
		// are queued only in that case; CheckConstraint itself is always true here.
		bool checkConstraint = SwitchTarget.CondFlags == 0;
		C.o result = C.o.b;
		CSwitchLocation switchLocation = ((CChainList)SwitchTarget).A as CSwitchLocation;
		while (switchLocation != null)
		{
			if (switchLocation.A == w.e)
			{
				CLevel.m cell = this.GetCell(switchLocation);
				if (CLevel.Valid(cell))
				{
					CLevel.E switchable = cell.GetSwitchable(switchLocation.bek);
					if (switchable != null && switchable.a == switchLocation.ced)
					{
						break;
					}
				}
			}
			else
			{
				result = CMap.GetNewClickedResult(this.Clicked(SwitchLoc, SourceType, switchLocation, SwitchTogglable, Activated, SwitchTarget, false, checkConstraint, Triggerer, true), result);
			}
			switchLocation = ((CChainElement)switchLocation).a as CSwitchLocation;
		}
		return result;
	}

	/// <summary>
	/// Applies one switch entry, TargetLoc, to its target. In order it filters by triggerer and
	/// constraint, queues delayed entries, forwards repeatable switches, cancels queued delays and
	/// handles mob targets. Otherwise it changes the counter or trigger state of a special, floor
	/// or wall switchable and reacts when the triggered state flips. Returns C.o.b when nothing
	/// applies.
	/// </summary>
	internal C.o Clicked(CLocation SourceLoc, v SourceType, CSwitchLocation TargetLoc, bool SwitchTogglable, bool Activated, CSwitchTarget SwitchTarget, bool Inverted, bool CanEnqueueDelayed, P Triggerer, bool CheckConstraint = true)
	{
		// TargetLoc.b is a mask of triggerer values this entry ignores.
		if (((int)Triggerer & TargetLoc.b) != 0)
		{
			return C.o.b;
		}
		// One-shot constraints. Passable records that the constraint has fired. Whether a target acts
		// on activation or deactivation depends on cee.
		if (CheckConstraint)
		{
			switch (TargetLoc.cee)
			{
			// x.b fires once, in either direction.
			case x.b:
				if (TargetLoc.Passable)
				{
					return C.o.b;
				}
				break;
			// x.a fires on every activation; x.C only on the first.
			case x.a:
			case x.C:
				if (!Activated)
				{
					return C.o.b;
				}
				if (TargetLoc.cee == x.C && TargetLoc.Passable)
				{
					return C.o.b;
				}
				break;
			// x.B fires on every deactivation; x.c only on the first. Any other cee value passes,
			// but still sets Passable.
			case x.B:
			case x.c:
				if (Activated)
				{
					return C.o.b;
				}
				if (TargetLoc.cee == x.c && TargetLoc.Passable)
				{
					return C.o.b;
				}
				break;
			}
			TargetLoc.Passable = true;
		}
		CLevel targetLevel;
		CLevel.m cell = this.GetCell(TargetLoc, out targetLevel);
		if (!CLevel.Valid(cell))
		{
			return C.o.b;
		}
		C.o result = C.o.b;
		// A positive TargetLoc.B makes the entry delayed: it goes to the game's delayed switch
		// list with its source, and C.o.B is returned without applying it now. Nothing is queued
		// when CanEnqueueDelayed is false. Nothing is queued either when the entry is repeatable
		// and the target cell's switch target already has positive CondFlags. Both cases return
		// C.o.b.
		if (TargetLoc.B > 0 && SwitchTarget != null)
		{
			if (CanEnqueueDelayed)
			{
				CSwitchTarget targetSwitch = cell.GetSwitchTarget(TargetLoc.bek);
				if (targetSwitch == null || targetSwitch.CondFlags <= 0 || !CLevel.IsRepeatableSwitch(TargetLoc.A))
				{
					this.m_Game.AddDelayedSwitch(TargetLoc, SwitchTarget, SourceLoc, SourceType, SwitchTogglable, Activated, Inverted, Triggerer);
					result = C.o.B;
				}
			}
			return result;
		}
		// A repeatable entry runs the target cell's own switch target, with the target cell as the
		// new source. Togglable is read from the clickable on the target wall, baw or else
		// bax.bas, and is true for non-wall facings. Inverted is set for w.E.
		if (CLevel.IsRepeatableSwitch(TargetLoc.A))
		{
			CSwitchTarget repeatTarget = cell.GetSwitchTarget(TargetLoc.bek);
			if (repeatTarget == null)
			{
				Debug.LogWarning(string.Format("Switch on {0} has an invalid switch-target to {1}", SourceLoc.ToString(), TargetLoc.ToString()));
				return C.o.b;
			}
			if ((int)TargetLoc.bek < 4)
			{
				CGuiClickable clickable = null;
				if (cell.bdn[(int)TargetLoc.bek].baw.bau != null)
				{
					clickable = cell.bdn[(int)TargetLoc.bek].baw.bau.GetComponent<CGuiClickable>();
				}
				else if (cell.bdn[(int)TargetLoc.bek].bax.bas.bau != null)
				{
					clickable = cell.bdn[(int)TargetLoc.bek].bax.bas.bau.GetComponent<CGuiClickable>();
				}
				// Without a clickable the chain is not togglable, so its counter entries never
				// subtract and its w.b entries toggle.
				SwitchTogglable = (clickable != null && clickable.avs.A > 1);
			}
			else
			{
				SwitchTogglable = true;
			}
			Inverted = (TargetLoc.A == w.E);
			CSwitchLocation switchLocation = ((CChainList)repeatTarget).A as CSwitchLocation;
			while (switchLocation != null)
			{
				if (CLevel.IsRepeatableSwitch(switchLocation.A) && switchLocation.B == 0)
				{
					// cek on the calling SwitchTarget is true only while the nested call runs. A
					// nested repeatable entry is followed in two cases: when the calling
					// SwitchTarget is this cell's own target, or when TargetLoc.a is 1 and that
					// target's cek is clear.
					if (SwitchTarget != null)
					{
						SwitchTarget.cek = true;
					}
					if (SwitchTarget == repeatTarget || (TargetLoc.a == 1 && !repeatTarget.cek))
					{
						result = CMap.GetNewClickedResult(this.Clicked(TargetLoc, TargetLoc.bek, switchLocation, SwitchTogglable, Activated, null, Inverted, true, Triggerer, true), result);
					}
					if (SwitchTarget != null)
					{
						SwitchTarget.cek = false;
					}
				}
				else
				{
					// Other entries, delayed ones included, run with repeatTarget as their
					// SwitchTarget, so delays are queued against it.
					result = CMap.GetNewClickedResult(this.Clicked(TargetLoc, TargetLoc.bek, switchLocation, SwitchTogglable, Activated, repeatTarget, Inverted, true, Triggerer, true), result);
				}
				switchLocation = ((CChainElement)switchLocation).a as CSwitchLocation;
			}
			return result;
		}
		// w.F and w.f cancel entries on the game's delayed switch list that aim at this cell's
		// switch target. w.f removes every such entry. w.F acts only when CondFlags is positive,
		// and removes only entries whose source is repeatable. Each removed repeatable entry
		// lowers CondFlags by one, so CondFlags 2 with two such entries ends at 0.
		if (TargetLoc.A == w.F || TargetLoc.A == w.f)
		{
			CSwitchTarget switchTarget = cell.GetSwitchTarget(TargetLoc.bek);
			bool cancelAll = TargetLoc.A == w.f;
			if (switchTarget != null && (cancelAll || switchTarget.CondFlags > 0))
			{
				CGame.CDelayedSwitch delayed = this.m_Game.m_SwitchList.A as CGame.CDelayedSwitch;
				while (delayed != null)
				{
					// The next link is read before Remove, so the walk can continue after the
					// current element is unlinked.
					CGame.CDelayedSwitch nextDelayed = delayed.a as CGame.CDelayedSwitch;
					if (delayed.Target == switchTarget)
					{
						bool repeatable = CLevel.IsRepeatableSwitch(delayed.Source.A);
						if (cancelAll || repeatable)
						{
							this.m_Game.m_SwitchList.Remove(delayed);
							if (repeatable)
							{
								switchTarget.CondFlags--;
							}
							result = C.o.B;
						}
					}
					delayed = nextDelayed;
				}
			}
			return result;
		}
		CLevel.E target;
		bool closedWhenTriggered = false;
		bool isLift = false;
		// v.D targets a mob group on the cell. If bit 16 of TargetLoc.b is set and no matching
		// group stands there, the group is looked up by its start location, first on the target
		// level and then on every other level. If the location is in that level's azi list,
		// nothing happens instead. Entries that are not mob-targeting return C.o.b.
		if (TargetLoc.bek == v.D)
		{
			if (CMapEditor.IsTargettingMob(TargetLoc.A))
			{
				CMobGroup mobGroup = cell.bdz;
				if ((TargetLoc.b & 16) != 0 && (mobGroup == null || !mobGroup.bul.SameThan(TargetLoc, false)))
				{
					CLevel mobLevel = this.GetLevel(TargetLoc.bej);
					CLocation deadLocation = mobLevel.azi.A as CLocation;
					while (deadLocation != null)
					{
						if (deadLocation.SameThan(TargetLoc, false))
						{
							return result;
						}
						deadLocation = ((CChainElement)deadLocation).a as CLocation;
					}
					mobGroup = mobLevel.FindMobGroupFromStartLocation(TargetLoc);
					for (int i = 0; mobGroup == null && i < this.m_NbLevel; i++)
					{
						if (i != TargetLoc.bej)
						{
							mobGroup = this.GetLevel(i).FindMobGroupFromStartLocation(TargetLoc);
						}
					}
				}
				if (mobGroup != null)
				{
					switch (TargetLoc.A)
					{
					case w.G:
						mobGroup.bvb = this.m_Game.ako;
						mobGroup.SetBehavior((CMobGroup.e)TargetLoc.ced, false);
						// Behaviour value 2 also assigns the path numbered TargetLoc.a from the
						// source level.
						if (TargetLoc.ced == 2)
						{
							mobGroup.SetPath(TargetLoc.a, this.GetLevel(SourceLoc.bej), true);
						}
						break;
					// The path numbered ced is looked up on the source level. If it is already the
					// group's path, the group advances to its next patrol point, restarting at the
					// first point when none is left; otherwise the path is assigned. If the group
					// then stands elsewhere, ako.Crush runs on the cell AvoidOccupiedCell picks,
					// the old cell's leave logic runs with P.a, and the group is moved there.
					case w.h:
					{
						CLevel sourceLevel = this.GetLevel(SourceLoc.bej);
						CPath path = sourceLevel.GetPath(TargetLoc.ced);
						if (path != null)
						{
							if (path == mobGroup.bvd)
							{
								mobGroup.GetNextPatrolPoint();
								if (mobGroup.bve == null)
								{
									mobGroup.bvf = 0;
									mobGroup.bve = (mobGroup.bvd.bxe.A as CPath.Z);
								}
							}
							else
							{
								mobGroup.SetPath(TargetLoc.ced, sourceLevel, false);
							}
							if (!mobGroup.aso.SameThan(mobGroup.bve, false))
							{
								CLocation freeLocation = mobGroup.AvoidOccupiedCell(mobGroup.bve);
								if (!mobGroup.aso.SameThan(freeLocation, false))
								{
									this.m_Game.ako.Crush(this.GetCell(freeLocation));
									this.Clicked(mobGroup.aso, false, P.a, mobGroup.Is(CGroup.L.a), false);
									mobGroup.SetLocation(freeLocation, true, 0, false);
								}
							}
						}
						else if (TargetLoc.ced >= 0)
						{
							Debug.LogError(string.Format("TeleportToPath (from '{0}' to '{1}') references a Path that doesn't exist anymore!", SourceLoc.ToString(), TargetLoc.ToString()));
						}
						break;
					}
					// Applies the ability numbered ced to every mob in the group.
					case w.I:
					{
						CAbilityDesc abilityDesc = CGame.ajd.Abilities[TargetLoc.ced];
						CMob mob = mobGroup.bun.A as CMob;
						while (mob != null)
						{
							abilityDesc.Do(null, mob, null, null, ((CEntity)mob).B, true);
							mob = (CMob)((CChainElement)mob).a;
						}
						break;
					}
					}
					// Any found group yields C.o.A, even when the action changed nothing.
					result = C.o.A;
				}
			}
			return result;
		}
		else if (TargetLoc.bek == v.c)
		{
			CLevel.g special = cell.bds;
			if (special == null)
			{
				special = this.FindLift(TargetLoc, cell);
			}
			if (special != null)
			{
				if (special.bbj == CLevel.g.H.e)
				{
					isLift = true;
				}
				closedWhenTriggered = special.TriggeredStateIsClosed();
			}
			target = special;
		}
		else if (TargetLoc.bek == v.C)
		{
			target = cell.bdq;
			if (cell.bdl == CLevel.m.n.b)
			{
				closedWhenTriggered = true;
				if (cell.bdy != 65535)
				{
					CLocation lowerLocation = new CLocation(TargetLoc);
					lowerLocation.bej = (int)cell.bdy;
					CLevel.m lowerCell = this.GetCell(lowerLocation);
					float closedHeight = this.GetExactHeight(lowerLocation, W.E) + lowerCell.bdu;
					CParty party = this.m_Game.ako;
					if ((lowerCell.bdz != null && lowerCell.bdz.ast.y > closedHeight - lowerCell.bdz.GroupHeight * 0.75f) || (party.asr == lowerCell && party.ast.y > closedHeight - party.GroupHeight * 0.75f))
					{
						return C.o.B;
					}
				}
			}
		}
		else
		{
			// Any other facing is one of the four walls and uses that wall's switchable bay.
			target = cell.bdn[(int)TargetLoc.bek].bay;
		}
		if (target == null)
		{
			Debug.LogWarning("Switch Target doesn't exist!");
			return C.o.b;
		}
		bool wasTriggered = target.Triggered();
		// Counter entries of kind 5 or lower add GetAddValue to the target's counter a, and a
		// togglable release subtracts it. Kind 2 adds 3 on press and removes 3 on release;
		// negative kinds add their own value.
		if ((int)TargetLoc.A <= 5)
		{
			int addValue = CMap.GetAddValue(TargetLoc.A);
			if (SwitchTogglable && !Activated)
			{
				addValue = -addValue;
			}
			target.a += addValue;
			result = C.o.B;
		}
		else
		{
			result = C.o.B;
			switch (TargetLoc.A)
			{
			// Without a togglable source, w.b toggles; with one it follows Activated, so a release
			// resets. Inverted flips either way. It returns C.o.b unless the triggered state
			// changes below.
			case w.b:
				if (!SwitchTogglable)
				{
					if (target.Triggered() ^ Inverted)
					{
						target.Reset();
					}
					else
					{
						target.Trigger();
					}
				}
				else if (Activated ^ Inverted)
				{
					target.Trigger();
				}
				else
				{
					target.Reset();
				}
				result = C.o.b;
				break;
			case w.C:
				if (target.Triggered() ^ Inverted)
				{
					target.Reset();
				}
				else
				{
					target.Trigger();
				}
				break;
			case w.a:
				if (Inverted)
				{
					target.Trigger();
				}
				else
				{
					target.Reset();
				}
				break;
			case w.B:
				if (Inverted)
				{
					target.Reset();
				}
				else
				{
					target.Trigger();
				}
				break;
			// w.c moves the counter only from the expected value: not inverted, ced becomes a;
			// inverted, a becomes ced. With ced 0 and a 3, counter 0 goes to 3, while counter 2
			// stays and the result is C.o.b.
			case w.c:
				if (Inverted)
				{
					if (target.a == TargetLoc.a)
					{
						target.a = TargetLoc.ced;
					}
					else
					{
						result = C.o.b;
					}
				}
				else if (target.a == TargetLoc.ced)
				{
					target.a = TargetLoc.a;
				}
				else
				{
					result = C.o.b;
				}
				break;
			// Like w.c, except that a counter at neither value is forced to 0, or to 1 when
			// inverted.
			case w.D:
				if (Inverted)
				{
					if (target.a == TargetLoc.a)
					{
						target.a = TargetLoc.ced;
					}
					else
					{
						target.a = 1;
					}
				}
				else if (target.a == TargetLoc.ced)
				{
					target.a = TargetLoc.a;
				}
				else
				{
					target.a = 0;
				}
				break;
			// Sets wasTriggered to the opposite of the requested state, so the animation and state
			// reaction below run even if the target was already in that state.
			case w.g:
				if (Inverted)
				{
					wasTriggered = true;
					target.Reset();
				}
				else
				{
					wasTriggered = false;
					target.Trigger();
				}
				break;
			// Cycles the counter through ced to a inclusive. With ced 1 and a 3, 3 steps to 1, and
			// inverted 1 steps back to 3.
			case w.H:
				if (Inverted)
				{
					if (--target.a < (int)TargetLoc.ced)
					{
						target.a = TargetLoc.a;
					}
				}
				else if (++target.a > (int)TargetLoc.a)
				{
					target.a = TargetLoc.ced;
				}
				break;
			case w.i:
				target.a = TargetLoc.ced;
				break;
			}
		}
		bool nowTriggered = target.Triggered();
		// A lift starts moving only when its counter is a valid index into A and the stop it names
		// differs from B.
		if (isLift)
		{
			CLevel.l lift = target as CLevel.l;
			if (((CLevel.E)lift).a >= 0 && ((CLevel.E)lift).a < lift.A.Length && lift.B != lift.A[((CLevel.E)lift).a])
			{
				this.m_Game.AddMovingLift(lift);
			}
		}
		else if (nowTriggered != wasTriggered)
		{
			// State is 1 when the new triggered state differs from closedWhenTriggered, else 3.
			// The result is 0 (Activated) when now triggered and 1 (Deactivated) otherwise.
			// Example: a floor that closes when triggered, now triggered, gives state 3 and result
			// 0.
			X state = (X)(nowTriggered ^ closedWhenTriggered ? 1 : 3);
			result = (C.o)(nowTriggered ? 0 : 1);
			// The target cell's special animates and then reacts according to its kind; any other
			// target only animates.
			if (TargetLoc.bek == v.c && cell.bds != null)
			{
				cell.bds.Anim(state, closedWhenTriggered);
				switch (cell.bds.bbj)
				{
				case CLevel.g.H.b:
				{
					// A teleporter acts when its state becomes X.a. bbk bit 1 keeps the party from
					// being teleported, and bit 2 keeps a mob group from being moved. A moved
					// group goes through ako.Crush on the destination, then this cell's leave
					// logic, then SetLocation.
					CLevel.i teleporter = cell.bds as CLevel.i;
					if (state == X.a)
					{
						if ((teleporter.bbk & 1) == 0 && this.m_Game.ako.IsOn(cell))
						{
							this.m_Game.ako.Teleport(teleporter.A, TargetLoc, true);
						}
						if ((teleporter.bbk & 2) == 0 && cell.IsMobThere())
						{
							this.m_Game.ako.Crush(this.GetCell(teleporter.A));
							this.Clicked(TargetLoc, false, P.a, cell.bdz.Is(CGroup.L.a), false);
							cell.bdz.SetLocation(teleporter.A, true, 0, false);
						}
					}
					break;
				}
				case CLevel.g.H.a:
					if (nowTriggered)
					{
						this.m_Game.akq.LoadDialog((cell.bds as CLevel.h).A, TargetLoc, 0, 0f, true);
					}
					break;
				case CLevel.g.H.C:
				{
					CLevel.J activable = cell.bds as CLevel.J;
					if (nowTriggered)
					{
						activable.Activate();
					}
					else
					{
						activable.Deactivate();
					}
					break;
				}
				// An effect applies on X.a to the party and to the mob group bdz, each only when
				// its current cell asr is this cell.
				case CLevel.g.H.D:
					if (state == X.a)
					{
						CLevel.k effect = cell.bds as CLevel.k;
						if (this.m_Game.ako.asr == cell)
						{
							effect.Apply((CGroup)this.m_Game.ako, true);
						}
						if (cell.bdz != null && cell.bdz.asr == cell)
						{
							effect.Apply((CGroup)cell.bdz, true);
						}
					}
					break;
				// With bbl set, this cell's switch entries run again through the enter/leave
				// logic, with nowTriggered as WalkedIn.
				case CLevel.g.H.B:
				{
					CLevel.I trigger = cell.bds as CLevel.I;
					if (trigger.bbl)
					{
						this.Clicked(TargetLoc, nowTriggered, Triggerer, false, false);
					}
					break;
				}
				}
			}
			else
			{
				target.Anim(state, closedWhenTriggered);
			}
		}
		return result;
	}

	/// <summary>
	/// Looks for a lift on the same row and column, first following bdy links from StartCell and
	/// then B links, and returns the first special of kind H.e. The value 65535 ends a chain; null
	/// is returned when neither chain holds a lift.
	/// </summary>
	internal CLevel.l FindLift(CLocation Loc, CLevel.m StartCell = null)
	{
		if (StartCell == null)
		{
			StartCell = this.GetCell(Loc);
		}
		for (int i = 0; i < 2; i++)
		{
			CLevel.m cell = StartCell;
			int levelNum = Loc.bej;
			while (cell != null)
			{
				if (cell.bds != null && cell.bds.bbj == CLevel.g.H.e)
				{
					return cell.bds as CLevel.l;
				}
				levelNum = (i > 0) ? ((int)cell.B) : ((int)cell.bdy);
				if (levelNum == 65535)
				{
					break;
				}
				cell = this.GetLevel(levelNum).GetCell(Loc);
			}
		}
		return null;
	}

	/// <summary>
	/// Turns a counter kind into the amount added: 0 gives 1 and 2 gives 3, while negative kinds
	/// come back unchanged. A non-negative kind therefore never adds 0.
	/// </summary>
	internal static int GetAddValue(w Switch)
	{
		int value = (int)Switch;
		if (value >= 0)
		{
			value++;
		}
		return value;
	}

	/// <summary>
	/// Invalid cells report 0; the value is relative to the cell, without the level base ayx.
	/// </summary>
	internal float GetRelativeHeight(CLocation Loc, v Dir)
	{
		CLevel level = this.GetLevel(Loc.bej);
		CLevel.m cell = level.GetCell(Loc);
		if (!CLevel.Valid(cell))
		{
			return 0f;
		}
		return level.GetRelativeHeight(cell, Dir, 1f);
	}

	internal float GetRelativeHeight(CLocation Loc, W Corner)
	{
		CLevel level = this.GetLevel(Loc.bej);
		CLevel.m cell = level.GetCell(Loc);
		if (!CLevel.Valid(cell))
		{
			return 0f;
		}
		return level.GetRelativeHeight(cell, Corner);
	}

	/// <summary>
	/// Blends across a step from From to To. Below 0.5, it reads the From cell facing Dir with
	/// Coeff doubled; from 0.5 on, it reads the To cell facing back with the remainder doubled.
	/// Coeff 0.25 reads From at 0.5, and 0.75 reads To at 0.5.
	/// </summary>
	internal float GetExactCeilingHeight(CLocation From, CLocation To, v Dir, float Coeff)
	{
		if (Coeff < 0.5f)
		{
			return this.GetExactCeilingHeight(From, Dir, Coeff * 2f);
		}
		return this.GetExactCeilingHeight(To, CLevel.Turn(Dir, 2), (1f - Coeff) * 2f);
	}

	/// <summary>
	/// Adds the level base ayx; a cell that is not valid gets a ceiling 3 above the base.
	/// </summary>
	internal float GetExactCeilingHeight(CLocation Loc, v Dir, float Coeff = 1f)
	{
		CLevel level = this.GetLevel(Loc.bej);
		CLevel.m cell = level.GetCell(Loc);
		if (!CLevel.Valid(cell))
		{
			return level.ayx + 3f;
		}
		return level.ayx + level.GetExactCeilingHeight(cell, Dir, Coeff);
	}

	internal float GetExactHeight(CLocation Loc, W Corner = W.E)
	{
		CLevel level = this.GetLevel(Loc.bej);
		CLevel.m cell = level.GetCell(Loc);
		if (!CLevel.Valid(cell))
		{
			return level.ayx;
		}
		return level.ayx + level.GetExactHeight(cell, Corner);
	}

	/// <summary>
	/// Both values are taken at corner W.E; an invalid cell gets floor ayx and ceiling ayx + 3.
	/// </summary>
	internal float GetCenterHeight(CLocation Loc, out float CeilingHeight)
	{
		CLevel level = this.GetLevel(Loc.bej);
		CLevel.m cell = level.GetCell(Loc);
		if (!CLevel.Valid(cell))
		{
			CeilingHeight = level.ayx + 3f;
			return level.ayx;
		}
		CeilingHeight = level.ayx + level.GetExactCeilingHeight(cell, W.E);
		return level.ayx + level.GetExactHeight(cell, W.E);
	}

	internal float GetExactHeight(CLocation Loc, out float CeilingHeight)
	{
		return this.GetExactHeight(Loc, out CeilingHeight, Loc.bek);
	}

	/// <summary>
	/// The ceiling adds ayx to the level's relative value, while the floor is taken from
	/// GetWorldHeight as returned.
	/// </summary>
	internal float GetExactHeight(CLocation Loc, out float CeilingHeight, v Wall)
	{
		CLevel level = this.GetLevel(Loc.bej);
		CLevel.m cell = level.GetCell(Loc);
		if (!CLevel.Valid(cell))
		{
			CeilingHeight = level.ayx + 3f;
			return level.ayx;
		}
		CeilingHeight = level.ayx + level.GetExactCeilingHeight(cell, Wall);
		return level.GetWorldHeight(cell, Wall);
	}

	internal float GetExactCeilingHeight(CLocation Loc)
	{
		CLevel level = this.GetLevel(Loc.bej);
		CLevel.m cell = level.GetCell(Loc);
		if (!CLevel.Valid(cell))
		{
			return level.ayx + 3f;
		}
		return level.ayx + level.GetExactCeilingHeight(cell, W.E);
	}

	/// <summary>
	/// Uses only the stored floor bdt and height bdu, with no slope or corner: the floor is ayx +
	/// bdt and the ceiling is that plus bdu.
	/// </summary>
	internal float GetCellExtent(CLocation Loc, out float CeilingHeight)
	{
		CLevel level = this.GetLevel(Loc.bej);
		CLevel.m cell = level.GetCell(Loc);
		if (!CLevel.Valid(cell))
		{
			CeilingHeight = level.ayx + 3f;
			return level.ayx;
		}
		CeilingHeight = level.ayx + cell.bdt + (float)cell.bdu;
		return level.ayx + cell.bdt;
	}

	internal Vector3 GetPos(CLocation Loc)
	{
		CLevel level = this.GetLevel(Loc.bej);
		Vector3 result = level.GetPos(Loc.a, Loc.B);
		return result;
	}

	/// <summary>
	/// Adds the cell's floor bdt to the level position; GetPosExactHeight also adds the relative
	/// height toward Loc.bek.
	/// </summary>
	internal Vector3 GetPosHeight(CLocation Loc)
	{
		CLevel level = this.GetLevel(Loc.bej);
		Vector3 result = level.GetPos(Loc.a, Loc.B);
		CLevel.m cell = level.GetCell(Loc);
		if (CLevel.Valid(cell))
		{
			result.y += cell.bdt;
		}
		return result;
	}

	internal Vector3 GetPosExactHeight(CLocation Loc)
	{
		CLevel level = this.GetLevel(Loc.bej);
		Vector3 result = level.GetPos(Loc.a, Loc.B);
		CLevel.m cell = level.GetCell(Loc);
		if (CLevel.Valid(cell))
		{
			result.y += cell.bdt + level.GetRelativeHeight(cell, Loc.bek, 1f);
		}
		return result;
	}

	/// <summary>
	/// With Relative false, Pos is in world space and the cell's position is subtracted first.
	/// </summary>
	internal float GetExactHeight(CLocation Loc, Vector3 Pos, bool Relative = true)
	{
		CLevel level = this.GetLevel(Loc.bej);
		CLevel.m cell = level.GetCell(Loc);
		if (!Relative)
		{
			Pos -= level.GetPos(Loc.a, Loc.B);
		}
		return level.GetRelativeHeight(cell, Pos) + level.ayx + cell.bdt;
	}

	/// <summary>
	/// Returns a height relative to the cell and, for a sloped floor, the pitch in degrees along
	/// Dir. Facing the slope direction bdv gives atan2(slope, 3), and facing the opposite way gives
	/// its negative; a slope of 1.5 gives about 26.6 degrees. Other facings and flat cells give 0.
	/// With RelativeTo, the difference between the two cells' absolute floors is added.
	/// </summary>
	internal float GetRelativeHeightAndRotation(CLocation Loc, Vector3 RelativePos, v Dir, out float Ang, CLocation RelativeTo = null, bool GetCeilingHeight = false)
	{
		CLevel level = this.GetLevel(Loc.bej);
		CLevel.m cell = level.GetCell(Loc);
		float height = 0f;
		Ang = 0f;
		if (CLevel.Valid(cell))
		{
			if (GetCeilingHeight)
			{
				height = level.GetRelativeCeilingHeight(cell, RelativePos);
			}
			else if (cell.m_Sloped)
			{
				float slopeHeight = level.GetSlopeHeight(cell);
				if (slopeHeight != 0f)
				{
					height = level.GetRelativeHeight(cell, RelativePos);
					if (Dir == cell.bdv)
					{
						Ang = Mathf.Atan2(slopeHeight, 3f) * 57.29578f;
					}
					else if (Dir == CLevel.Turn(cell.bdv, 2))
					{
						Ang = Mathf.Atan2(-slopeHeight, 3f) * 57.29578f;
					}
				}
			}
			if (RelativeTo != null)
			{
				CLevel relativeLevel = this.GetLevel(RelativeTo.bej);
				CLevel.m relativeCell = relativeLevel.GetCell(RelativeTo);
				if (relativeCell != null)
				{
					height += cell.bdt + level.ayx - (relativeCell.bdt + relativeLevel.ayx);
				}
			}
		}
		return height;
	}

	/// <summary>
	/// Finds the cell a position has moved into, updating Loc in place. Leaving vertically comes
	/// first: below the floor the bdy link is followed, above the ceiling the B link. Otherwise
	/// only the first horizontal edge crossed by more than 0.001 on the 3-unit grid counts. Null
	/// means either that no edge was crossed or that an F.D wall stopped the move. Cell itself
	/// comes back when a blocking item or a missing vertical link keeps the position.
	/// </summary>
	internal CLevel.m GetNewCell(CLevel.m Cell, CLocation Loc, Vector3 Pos, float CurrentFloorHeight, float CurrentCeilingHeight)
	{
		v dir = v.C;
		int levelNum = Loc.bej;
		int row = Loc.a;
		int col = Loc.B;
		float dist = 0f;
		// Within 0.1 below the floor and with no bdy link, the horizontal checks still run.
		if (Pos.y < CurrentFloorHeight)
		{
			if (Cell.bdy != 65535)
			{
				levelNum = (int)Cell.bdy;
				dir = v.c;
			}
			else if (Pos.y < CurrentFloorHeight - 0.1f)
			{
				return Cell;
			}
		}
		else if (Pos.y > CurrentCeilingHeight)
		{
			if (Cell.B != 65535)
			{
				levelNum = (int)Cell.B;
				dir = v.c;
			}
			else if (Pos.y > CurrentFloorHeight + 0.1f)
			{
				return Cell;
			}
		}
		if (dir == v.C)
		{
			if (Pos.x < (float)col * 3f - 0.001f)
			{
				col--;
				dir = v.b;
				dist = (float)col * 3f - Pos.x;
			}
			else if (Pos.x > (float)(col + 1) * 3f + 0.001f)
			{
				col++;
				dir = v.a;
				dist = Pos.x - (float)col * 3f;
			}
			else if (Pos.z < (float)row * 3f - 0.001f)
			{
				row--;
				dir = v.B;
				dist = (float)row * 3f - Pos.z;
			}
			else if (Pos.z > (float)(row + 1) * 3f + 0.001f)
			{
				row++;
				dir = v.A;
				dist = Pos.z - (float)row * 3f;
			}
		}
		if (dir != v.C)
		{
			if ((int)dir < 4)
			{
				CLevel.e.F wallType = Cell.bdn[(int)dir].GetType();
				if (wallType == CLevel.e.F.B)
				{
					levelNum = (int)Cell.GetNextLevelNum(dir);
				}
				else
				{
					// An F.D wall stops the move when dist is below 0.6, or below 0.025 with flag
					// e; a blocking item stops it within 0.25.
					if (wallType == CLevel.e.F.D && dist < ((!Cell.bdn[(int)dir].IsFlag(CLevel.e.F.e)) ? 0.6f : 0.025f))
					{
						return null;
					}
					if (Cell.bdn[(int)dir].BlockingItem())
					{
						return (dist <= 0.25f) ? null : Cell;
					}
				}
			}
			Loc.a = row;
			Loc.B = col;
			Loc.bej = levelNum;
			return this.GetCell(Loc);
		}
		return null;
	}

	/// <summary>
	/// Returns floor and ceiling for the cell, each widened by 0.05. Example: ayx 0, bdt 2 and bdu
	/// 3 give floor 1.95 and ceiling 5.05; a sloped cell first lowers the floor by its slope
	/// height. A null Cell is looked up from Loc.
	/// </summary>
	internal CLevel.m UpdateCurrentHeights(CLevel.m Cell, CLocation Loc, out float CurrentFloorHeight, out float CurrentCeilingHeight)
	{
		CLevel level = this.GetLevel(Loc.bej);
		if (Cell == null)
		{
			Cell = level.GetCell(Loc);
		}
		if (!CLevel.Valid(Cell))
		{
			CurrentCeilingHeight = level.ayx + 3f;
			CurrentFloorHeight = level.ayx;
		}
		else
		{
			CurrentFloorHeight = level.ayx + Cell.bdt;
			CurrentCeilingHeight = CurrentFloorHeight + (float)Cell.bdu;
			if (Cell.m_Sloped)
			{
				CurrentFloorHeight -= level.GetSlopeHeight(Cell);
			}
		}
		CurrentFloorHeight -= 0.05f;
		CurrentCeilingHeight += 0.05f;
		return Cell;
	}

	internal float GetGlobalHeight(CLocation Loc, float FromY, v Dir = v.C, bool Ceiling = false)
	{
		return this.GetGlobalHeight(Loc.bej, Loc.a, Loc.B, (Dir != v.C) ? Dir : Loc.bek, FromY, Ceiling);
	}

	/// <summary>
	/// Follows level links from a cell until the chain ends and returns the absolute height found
	/// there. For floors it follows bdy and returns the exact floor, raised onto a bridge when
	/// FromY is above the bridge top. For ceilings it follows B and returns the exact ceiling, or
	/// the bridge height when FromY is below it. Row and Column are global: each level's ayz and d
	/// are subtracted.
	/// </summary>
	internal float GetGlobalHeight(int LevelNum, int Row, int Column, v Wall, float FromY, bool Ceiling = false)
	{
		float height = 0f;
		for (;;)
		{
			CLevel level = this.GetLevel(LevelNum);
			if (level == null)
			{
				break;
			}
			CLevel.m cell = level.GetCell(Row - level.ayz, Column - level.d);
			if (cell == null)
			{
				// A missing cell returns the height reached so far, which is 0 on the first level.
				return height;
			}
			if (Ceiling)
			{
				if ((int)cell.B == 65535)
				{
					if (cell.bds != null && cell.bds.IsBridge())
					{
						CLevel.L bridge = cell.bds as CLevel.L;
						float bridgeHeight = level.GetExactHeight(cell, Wall) + level.ayx + bridge.a;
						if (FromY < bridgeHeight)
						{
							return bridgeHeight;
						}
					}
					return level.GetExactCeilingHeight(cell, Wall) + level.ayx;
				}
				height = (float)cell.bdu + cell.bdt + level.ayx;
				LevelNum = (int)cell.B;
			}
			else
			{
				if ((int)cell.bdy == 65535)
				{
					height = level.GetExactHeight(cell, Wall) + level.ayx;
					if (cell.bds != null && cell.bds.IsBridge())
					{
						CLevel.L bridge = cell.bds as CLevel.L;
						float bridgeHeight = height + bridge.a;
						// Example: exact floor 2, bridge a 2 and FromY 5: the bridge top at 4 is
						// below FromY, so 4 is returned.
						if (FromY > bridgeHeight)
						{
							height += bridge.a;
						}
					}
					return height;
				}
				height = cell.bdt + level.ayx;
				LevelNum = (int)cell.bdy;
			}
		}
		// Reached only when a link names no level; the last floor or ceiling is pushed 3 down or
		// up.
		return height + ((!Ceiling) ? -3f : 3f);
	}

	/// <summary>
	/// Breadth-first search of cells reachable from Loc within Range of Center, wave by wave in a
	/// shared array of 100. Each cell is marked N.B when added so it is visited once, and every
	/// mark is cleared before returning. Every call reuses the array, and only the first NbCell
	/// entries are valid. Returns null when the level or cell is missing, and only the start cell
	/// when Range is below 1.5.
	/// </summary>
	internal CMap.ReachableCell[] GetReachableCellInSphere(CLocation Loc, Vector3 Center, float Range, out int NbCell, bool BypassSeeThroughDoor)
	{
		if (this.m_CellsInSphere == null)
		{
			this.m_CellsInSphere = new CMap.ReachableCell[100];
		}
		NbCell = 0;
		CLevel level = this.GetLevel(Loc.bej);
		if (level == null)
		{
			return null;
		}
		int row = Loc.a - level.ayz;
		int col = Loc.B - level.d;
		CLevel.m cell = level.GetCell(row, col);
		if (cell == null)
		{
			return null;
		}
		int end = 0;
		float sqrRange = Range * Range;
		this.m_CellsInSphere[NbCell++].Set(cell, level.aza, row, col, 0f, Center);
		if (Range < 1.5f)
		{
			cell.Clear(CLevel.m.N.B);
			return this.m_CellsInSphere;
		}
		// start to end is the current wave; cells appended after end form the next one. The loop
		// stops when a wave adds nothing or the array is full.
		do
		{
			int start = end;
			end = NbCell;
			for (int i = start; i < end; i++)
			{
				cell = this.m_CellsInSphere[i].Cell;
				row = this.m_CellsInSphere[i].Row;
				col = this.m_CellsInSphere[i].Col;
				level = this.m_Levels[this.m_CellsInSphere[i].Level];
				Vector3 pos = this.m_CellsInSphere[i].Pos;
				float dist = this.m_CellsInSphere[i].Dist;
				for (v dir = v.A; (int)dir < 6; dir++)
				{
					CLevel nextLevel = level;
					int nextRow = row;
					int nextCol = col;
					if ((int)dir < 4)
					{
						CLevel.e.F wallType = cell.bdn[(int)dir].GetType();
						switch (wallType)
						{
						// A wall of kind F.B leads to another level; row and column pass through
						// global coordinates using both levels' ayz and d.
						case CLevel.e.F.B:
							nextRow += nextLevel.ayz;
							nextCol += nextLevel.d;
							nextLevel = cell.GetNextLevel(dir);
							nextRow -= nextLevel.ayz;
							nextCol -= nextLevel.d;
							break;
						// A see-through door in state X.a stops the search unless
						// BypassSeeThroughDoor is set. Other blocking walls stop it unless they
						// are doors not in X.a.
						case CLevel.e.F.C:
							if (cell.bdn[(int)dir].IsFlag(CLevel.e.F.e) && !BypassSeeThroughDoor && cell.bdn[(int)dir].bay.GetState() == X.a)
							{
								continue;
							}
							break;
						default:
							if (cell.bdn[(int)dir].Blocking() && (!CLevel.IsDoor(wallType, true) || cell.bdn[(int)dir].bay.GetState() == X.a))
							{
								continue;
							}
							break;
						}
					}
					Vector3 nextPos = pos;
					float nextDist = dist;
					float tolerance = 1.5f;
					switch (dir)
					{
					case v.B:
						if (--nextRow < 0)
						{
							continue;
						}
						nextPos.z -= 3f;
						break;
					case v.A:
						if (++nextRow >= nextLevel.ayv)
						{
							continue;
						}
						nextPos.z += 3f;
						break;
					case v.b:
						if (--nextCol < 0)
						{
							continue;
						}
						nextPos.x -= 3f;
						break;
					case v.a:
						if (++nextCol >= nextLevel.ayw)
						{
							continue;
						}
						nextPos.x += 3f;
						break;
					// Going down needs a bdy link, a floor that can be fallen through (or the
					// bypass) and a see-through floor; the tolerance later becomes half the lower
					// cell's bdt.
					case v.C:
						if ((int)cell.bdy == 65535)
						{
							continue;
						}
						if (!cell.FallThrough() && !BypassSeeThroughDoor)
						{
							continue;
						}
						if (!cell.SeeThrough())
						{
							continue;
						}
						nextRow += nextLevel.ayz;
						nextCol += nextLevel.d;
						nextLevel = this.m_Levels[(int)cell.bdy];
						nextRow -= nextLevel.ayz;
						nextCol -= nextLevel.d;
						break;
					// Going up needs a B link, and the upper cell's floor is checked once that
					// cell is found; the tolerance is half this cell's bdt.
					case v.c:
						if ((int)cell.B == 65535)
						{
							continue;
						}
						nextRow += nextLevel.ayz;
						nextCol += nextLevel.d;
						nextLevel = this.m_Levels[(int)cell.B];
						nextRow -= nextLevel.ayz;
						nextCol -= nextLevel.d;
						tolerance = (float)cell.bdt * 0.5f;
						break;
					}
					CLevel.m nextCell = nextLevel.azb[nextRow * nextLevel.ayw + nextCol];
					if (nextCell == null || nextCell.Is(CLevel.m.N.B))
					{
						continue;
					}
					// Only the four sides have walls; an up or down step has none to cross.
					if ((int)dir < 4)
					{
						v oppositeWall = CLevel.GetOppositeWall(dir);
						CLevel.e.F oppositeType = nextCell.bdn[(int)oppositeWall].GetType();
						if (oppositeType == CLevel.e.F.C)
						{
							if (nextCell.bdn[(int)oppositeWall].IsFlag(CLevel.e.F.e) && !BypassSeeThroughDoor && nextCell.bdn[(int)oppositeWall].bay.GetState() == X.a)
							{
								continue;
							}
						}
						else if (nextCell.bdn[(int)oppositeWall].Blocking() && (!CLevel.IsDoor(oppositeType, true) || nextCell.bdn[(int)oppositeWall].bay.GetState() == X.a))
						{
							continue;
						}
					}
					// Each side step costs 2.1, and every step adds half the change in floor
					// height. Example with Range 5: two flat side steps cost 4.2 and pass; a third
					// costs 6.3, and 6.3 - 1.5 is not below 5, so it is dropped.
					if ((int)dir < 4)
					{
						nextDist += 2.1f;
					}
					else if (dir == v.C)
					{
						tolerance = (float)nextCell.bdt * 0.5f;
					}
					else
					{
						if (!nextCell.FallThrough() && !BypassSeeThroughDoor)
						{
							continue;
						}
						if (!nextCell.SeeThrough())
						{
							continue;
						}
					}
					nextPos.y = nextLevel.GetWorldHeight(nextCell, W.E);
					nextDist += Mathf.Abs(pos.y - nextPos.y) * 0.5f;
					// Both the path cost and the squared straight distance to Center, each less
					// the tolerance, must stay below Range and Range squared.
					if (nextDist - tolerance < Range && (nextPos - Center).sqrMagnitude - tolerance < sqrRange)
					{
						if (NbCell >= this.m_CellsInSphere.Length)
						{
							// The break leaves only the direction loop; the rest of the wave still
							// runs, and the do-while ends once the array is full.
							Debug.LogWarning("Too much Cells In Sphere! (Max = " + this.m_CellsInSphere.Length + ")");
							break;
						}
						this.m_CellsInSphere[NbCell++].Set(nextCell, nextLevel.aza, nextRow, nextCol, nextDist, nextPos);
					}
				}
			}
		}
		while (NbCell > end && NbCell < this.m_CellsInSphere.Length);
		for (int k = 0; k < NbCell; k++)
		{
			this.m_CellsInSphere[k].Cell.Clear(CLevel.m.N.B);
		}
		return this.m_CellsInSphere;
	}

	/// <summary>
	/// Lazy: the sphere search runs when enumeration starts, and each mob whose collider bounds lie
	/// within Range of Pos is yielded. m_MobSqrDistance holds the squared distance of the mob just
	/// yielded, so it must be read before moving on. Another sphere query during enumeration
	/// overwrites the shared cell array.
	/// </summary>
	internal IEnumerable GetMobs(CLocation Loc, Vector3 Pos, float Range, bool BypassSeeThroughDoor)
	{
		int nbCell;
		CMap.ReachableCell[] cells = this.GetReachableCellInSphere(Loc, Pos, Range, out nbCell, BypassSeeThroughDoor);
		float sqrRange = Range * Range;
		for (int i = 0; i < nbCell; i++)
		{
			if (cells[i].Cell.bdz == null)
			{
				continue;
			}
			CMob mob = cells[i].Cell.bdz.bun.A as CMob;
			while (mob != null)
			{
				CMob nextMob = ((CChainElement)mob).a as CMob;
				this.m_MobSqrDistance = mob.afv.GetComponentInChildren<Collider>().bounds.SqrDistance(Pos);
				if (this.m_MobSqrDistance <= sqrRange)
				{
					yield return mob;
				}
				mob = nextMob;
			}
		}
	}

	/// <summary>
	/// Yields the mob group of each reached cell, with no per-mob distance check;
	/// BypassSeeThroughDoor defaults to true here.
	/// </summary>
	internal IEnumerable GetMobGroups(CLocation Loc, Vector3 Pos, float Range, bool BypassSeeThroughDoor = true)
	{
		int nbCell;
		CMap.ReachableCell[] cells = this.GetReachableCellInSphere(Loc, Pos, Range, out nbCell, BypassSeeThroughDoor);
		for (int i = 0; i < nbCell; i++)
		{
			if (cells[i].Cell.bdz != null)
			{
				yield return cells[i].Cell.bdz;
			}
		}
	}

	/// <summary>
	/// Advances the frame stamp, may retire one long-unused level, and walks portals from From into
	/// m_NextVisibleCells. It then hides every cell still in m_VisibleCells: reaching a cell moves
	/// it to the next list, so the ones left were shown last frame but not reached now. The lists
	/// swap so the next frame starts from this set. MaxDist 40 gives 14 cells, a 42-unit view
	/// distance.
	/// </summary>
	internal void UpdateVisibleCells(CLocation From, CLocation AddFrom, float FromY, float MaxDist)
	{
		this.m_PreviousFrame = this.m_Frame;
		this.m_Frame += 1u;
		this.RemoveOldLevelInDisplay();
		this.m_VisibleFrom.Set(From);
		this.UpdateVisibleCellsByPortal(this.m_VisibleFrom, From, AddFrom, FromY, Mathf.CeilToInt(MaxDist / 3f));
		CLevel.m cell = this.m_VisibleCells.A as CLevel.m;
		while (cell != null)
		{
			CLevel.m nextCell = ((CChainElement)cell).a as CLevel.m;
			this.m_VisibleCells.Remove(cell);
			cell.Display(false, false);
			cell.beb = -1f;
			cell = nextCell;
		}
		CToo.Swap<CChainList>(ref this.m_VisibleCells, ref this.m_NextVisibleCells);
	}

	/// <summary>
	/// Recursively adds a fringe of cells beyond where the portal walk stopped, each step adding 3
	/// to RenderBorderDist. It stops at 6.05, so from 0 the walk reaches 3 and 6 but not 9. beb
	/// stores the distance a cell was reached with this frame. A cell already reached at a smaller
	/// or equal distance, or marked -1 or -2 by the portal walk, is not walked again. Each step
	/// changes To in place.
	/// </summary>
	internal void SetBorderCell(CLocation To, CLocation From, float FromDownY, float FromUpY, float RenderBorderDist)
	{
		if (RenderBorderDist >= 6.05f)
		{
			return;
		}
		CLevel.m cell = this.GetCell(To);
		if (cell == null)
		{
			return;
		}
		if (cell.bea == this.m_Frame)
		{
			if (cell.beb <= RenderBorderDist && cell.beb >= -2f)
			{
				return;
			}
		}
		else
		{
			// Cells stamped with the previous frame are already displayed and only change lists;
			// others are displayed now and their level is marked as shown.
			if (cell.bea != this.m_PreviousFrame)
			{
				this.DisplayLevel(To);
				cell.Display(true, false);
			}
			else
			{
				this.m_VisibleCells.Remove(cell);
			}
			this.m_NextVisibleCells.Add(cell);
			cell.bea = this.m_Frame;
		}
		cell.beb = RenderBorderDist;
		// delta points from From to this cell. Only sides whose direction has a non-negative dot
		// product with it are followed, so the fringe never walks back toward From.
		Vector3 delta = new Vector3((float)(To.B - From.B), 0f, (float)(To.a - From.a));
		float ceilingHeight;
		float floorHeight = this.GetCellExtent(To, out ceilingHeight);
		int row = To.a;
		int col = To.B;
		int levelNum = To.bej;
		bool hasOpening = false;
		for (int i = 0; i < 4; i++)
		{
			if (cell.bdn[i].bax.Is(CLevel.c.d.a))
			{
				hasOpening = true;
				break;
			}
		}
		for (int j = 0; j < 4; j++)
		{
			if (cell.bdn[j].SeeThrough(y.A))
			{
				Vector3 dir = CLevel.GetDir((v)j);
				To.a = row + (int)dir.z;
				To.B = col + (int)dir.x;
				if (cell.bdn[j].GetType() == CLevel.e.F.B)
				{
					To.bej = (int)cell.GetNextLevelNum((v)j);
				}
				else
				{
					To.bej = levelNum;
				}
				if (Vector3.Dot(dir, delta) >= 0f)
				{
					float nextDist = RenderBorderDist + 3f;
					// A cell with an opening on any side caps the next distance just below the
					// limit, so the walk goes one cell further through it: from 6 it sends 5.95
					// instead of 9.
					if (hasOpening && nextDist >= 6.05f)
					{
						nextDist = 5.9500003f;
					}
					this.SetBorderCell(To, From, FromDownY, FromUpY, nextDist);
				}
			}
		}
		if (cell.bdy != 65535)
		{
			To.a = row;
			To.B = col;
			To.bej = (int)cell.bdy;
			// The cell through bdy is followed only when this floor is at or below FromUpY, and
			// the cell through B only when this ceiling is at or above FromDownY. Each adds a cell
			// height to the distance.
			if (floorHeight <= FromUpY)
			{
				CLevel.m lowerCell = this.GetCell(To);
				this.SetBorderCell(To, From, FromDownY, FromUpY, RenderBorderDist + (float)lowerCell.bdu);
			}
		}
		if (cell.B != 65535)
		{
			To.a = row;
			To.B = col;
			To.bej = (int)cell.B;
			if (ceilingHeight >= FromDownY)
			{
				this.SetBorderCell(To, From, FromDownY, FromUpY, RenderBorderDist + (float)cell.bdu);
			}
		}
	}

	/// <summary>
	/// Fixed sizes: 200 portal cells per wave (MaxPortalCells), 100 border cells, and two span
	/// buffers; the first SpanBuffer construction fills the shared pool of 400 spans.
	/// </summary>
	private void InitPortal()
	{
		this.m_PortalCells = CToo.NewArray<CMap.PortalCell>(200);
		this.m_NextPortalCells = CToo.NewArray<CMap.PortalCell>(200);
		this.m_BorderCells = CToo.NewArray<CMap.BorderCell>(100);
		this.m_Spans = new CMap.SpanBuffer();
		this.m_PreviousSpans = new CMap.SpanBuffer();
	}

	/// <summary>
	/// Checks one level per frame in turn. A displayed level whose last portal frame azm is more
	/// than 3600 frames old leaves the play zone. With 4 levels, each is checked every 4th frame.
	/// </summary>
	private void RemoveOldLevelInDisplay()
	{
		if (this.m_LevelToCheck >= this.m_Levels.Length)
		{
			this.m_LevelToCheck = 0;
		}
		CLevel level = this.m_Levels[this.m_LevelToCheck];
		if (level.azt)
		{
			uint age = this.m_Frame - level.azm;
			if (age > 3600u)
			{
				level.SetPlayZone(false, true);
				level.azt = false;
				this.m_NbDisplayedLevel--;
			}
		}
		this.m_LevelToCheck++;
	}

	/// <summary>
	/// Marks the level as shown and counts it once; RemoveOldLevelInDisplay undoes both.
	/// </summary>
	private void DisplayLevel(CLocation To)
	{
		CLevel level = this.m_Levels[To.bej];
		if (!level.azt)
		{
			level.azt = true;
			this.m_NbDisplayedLevel++;
		}
	}

	/// <summary>
	/// Queues Cell as a portal for the next wave with the same display bookkeeping as
	/// SetBorderCell, and marks it -2. There is no bounds check here; the traversal checks capacity
	/// before its own call.
	/// </summary>
	private void AddToNextPortalCells(CLevel.m Cell, CLocation To, bool Clipped)
	{
		if (Cell.bea != this.m_Frame)
		{
			if (Cell.bea != this.m_PreviousFrame)
			{
				this.DisplayLevel(To);
				Cell.Display(true, false);
			}
			else
			{
				this.m_VisibleCells.Remove(Cell);
			}
			this.m_NextVisibleCells.Add(Cell);
			Cell.bea = this.m_Frame;
		}
		Cell.beb = -2f;
		this.m_NextPortalCells[this.m_NbNextPortalCell++].Set(Cell, To, Clipped);
	}

	/// <summary>
	/// Queues a cell to receive a fringe after the wave. Cells marked -2 as portals, or already
	/// queued with -3 or below, are skipped, so each cell is queued once per wave; the third queued
	/// cell gets beb -5.
	/// </summary>
	private void AddBorderCell(CLevel.m Cell, CLocation Loc, float FromDownY, float FromUpY)
	{
		if (Cell.beb <= -2f)
		{
			return;
		}
		if (this.m_NbBorderCell >= this.m_BorderCells.Length)
		{
			Debug.Log("Error: m_BorderCell is too small");
			return;
		}
		Cell.beb = (float)(-3 - this.m_NbBorderCell);
		this.m_BorderCells[this.m_NbBorderCell++].Set(Cell, Loc, FromDownY, FromUpY);
	}

	/// <summary>
	/// Returns where the ray from In toward Out meets s_NearPlane, which UpdateVisibleCellsByPortal
	/// sets before any clipping.
	/// </summary>
	private static Vector3 ClipSegment(ref Vector3 In, ref Vector3 Out)
	{
		Vector3 dir = Out - In;
		dir.Normalize();
		Ray ray = new Ray(In, dir);
		float dist;
		CMap.s_NearPlane.Raycast(ray, out dist);
		return In + dir * dist;
	}

	/// <summary>
	/// Walks visibility in waves, with the start cell and AddFrom seeding the first. For each cell
	/// of a wave and each of its six neighbours, the opening between them is built as a quad and
	/// clipped to the near plane when needed. It is then projected and intersected with the screen
	/// area the previous wave left open. A still-visible opening makes the neighbour a portal for
	/// the next wave; a rejected one makes it a border cell. Waves repeat until none adds a portal.
	/// </summary>
	private void UpdateVisibleCellsByPortal(CLocation To, CLocation From, CLocation AddFrom, float FromY, int MaxCellDist)
	{
		CLevel.m cell = this.GetCell(From);
		if (cell == null)
		{
			return;
		}
		this.m_NbNextPortalCell = 0;
		this.AddToNextPortalCells(cell, From, true);
		if (AddFrom != null)
		{
			CLevel.m addCell = this.GetCell(AddFrom);
			if (addCell != null)
			{
				this.AddToNextPortalCells(addCell, AddFrom, true);
			}
		}
		float maxDist = (float)MaxCellDist * 3f;
		Vector3 dir = default(Vector3);
		Camera camera = this.m_Game.ald;
		Vector3 cameraPos = camera.transform.position;
		// The camera looks along its local -z, so this yields the world forward vector; the near
		// plane sits 0.003 in front of the camera.
		Vector3 forward = new Vector3(0f, 0f, -1f);
		forward = camera.cameraToWorldMatrix.MultiplyPoint(forward) - cameraPos;
		forward.Normalize();
		CMap.s_NearPlane = new Plane(forward, cameraPos + forward * 0.003f);
		// The first wave may use the whole width in every band.
		this.m_Spans.SetFullScreen((float)camera.pixelWidth);
		do
		{
			CToo.Swap<CMap.PortalCell[]>(ref this.m_PortalCells, ref this.m_NextPortalCells);
			this.m_NbPortalCell = this.m_NbNextPortalCell;
			this.m_NbNextPortalCell = (this.m_NbBorderCell = 0);
			// The spans one wave produces become the clip window of the next, so each wave sees
			// only through the openings of the last.
			CToo.Swap<CMap.SpanBuffer>(ref this.m_PreviousSpans, ref this.m_Spans);
			this.m_Spans.Clear();
			for (int i = 0; i < this.m_NbPortalCell; i++)
			{
				// -1 marks cells of the current wave; neighbours already marked -1 are skipped.
				this.m_PortalCells[i].Cell.beb = -1f;
			}
			for (int j = 0; j < this.m_NbPortalCell; j++)
			{
				CMap.PortalCell portal = this.m_PortalCells[j];
				cell = portal.Cell;
				CLevel level = this.m_Levels[portal.Level];
				Vector3 pos = level.GetPos(portal.Row, portal.Col);
				for (int k = 0; k < 6; k++)
				{
					if (k < 4)
					{
						dir = CLevel.GetDir((v)k);
						To.bej = portal.Level;
						To.a = portal.Row + (int)dir.z;
						To.B = portal.Col + (int)dir.x;
						// For a closed side, the wall cell becomes a border cell when its floor
						// lies between 1.5 below this cell's floor and 1.5 above its ceiling. It
						// also does when its floor-to-ceiling range contains the lower of those
						// two bounds.
						if (!cell.bdn[k].SeeThrough(y.A))
						{
							if (!cell.bdn[k].IsDoor(true) || cell.bdn[k].bay.GetState(true, 0f, 1f) == X.a)
							{
								CLevel.m wallCell = this.GetCell(To);
								if (wallCell != null)
								{
									To.bej = portal.Level;
									To.bek = (v)(k + 2 & 3);
									float wallCeiling;
									float wallFloor = this.GetExactHeight(To, out wallCeiling);
									float maxY = level.ayx + portal.Cell.bdt + (float)portal.Cell.bdu + 1.5f;
									float minY = level.ayx + portal.Cell.bdt - 1.5f;
									if ((CMath.GreaterOrEqual(wallFloor, minY) && CMath.LowerOrEqual(wallFloor, maxY)) || (CMath.GreaterOrEqual(minY, wallFloor) && CMath.LowerOrEqual(minY, wallCeiling)))
									{
										this.AddBorderCell(wallCell, To, wallFloor, wallCeiling);
									}
								}
								continue;
							}
						}
						if (cell.bdn[k].GetType() == CLevel.e.F.B)
						{
							To.bej = (int)cell.GetNextLevelNum((v)k);
						}
						else
						{
							To.bej = portal.Level;
						}
					}
					else if (k == 4)
					{
						// Index 4 follows bdy and index 5 follows B; a missing link skips that
						// side.
						if ((int)cell.bdy == 65535)
						{
							continue;
						}
						To.a = portal.Row;
						To.B = portal.Col;
						To.bej = (int)cell.bdy;
					}
					else if (k == 5)
					{
						if ((int)cell.B == 65535)
						{
							continue;
						}
						To.a = portal.Row;
						To.B = portal.Col;
						To.bej = (int)cell.B;
					}
					CLevel.m nextCell = this.GetCell(To);
					bool alreadyPortal = false;
					if (nextCell == null)
					{
						Debug.LogWarning("Broken Rendering : NextCell is null !");
					}
					else
					{
						// A neighbour marked -2 this frame is a queued portal; its opening still
						// widens the window, but it is not queued again.
						if (nextCell.bea == this.m_Frame)
						{
							if (CMath.Same(nextCell.beb, -1f))
							{
								continue;
							}
							if (CMath.Same(nextCell.beb, -2f))
							{
								alreadyPortal = true;
							}
						}
						To.bek = (v)(k + 2 & 3);
						float ceilingHeight;
						float floorHeight = this.GetExactHeight(To, out ceilingHeight);
						if (!alreadyPortal)
						{
							Vector3 bottom = new Vector3((float)(To.B - From.B) * 3f, floorHeight - FromY, (float)(To.a - From.a) * 3f);
							Vector3 top = bottom;
							top.y = ceilingHeight - FromY;
							// Openings lying wholly beyond maxDist along forward become border
							// cells.
							if (Mathf.Min(Vector3.Dot(forward, bottom), Vector3.Dot(forward, top)) > maxDist)
							{
								this.AddBorderCell(nextCell, To, floorHeight, ceilingHeight);
								continue;
							}
						}
						Vector3 normal;
						if (k < 4)
						{
							normal = -dir;
							if ((k & 1) != 0)
							{
								for (int n = 0; n < 4; n++)
								{
									this.m_Poly[n].x = pos.x + dir.x * 3f * 0.5f;
									this.m_Poly[n].y = ((n < 2) ? floorHeight : ceilingHeight);
									this.m_Poly[n].z = pos.z - ((float)((n + 1 & 3) >> 1) - 0.5f) * dir.x * 3f;
								}
							}
							else
							{
								for (int n = 0; n < 4; n++)
								{
									this.m_Poly[n].x = pos.x + ((float)((n + 1 & 3) >> 1) - 0.5f) * dir.z * 3f;
									this.m_Poly[n].y = ((n < 2) ? floorHeight : ceilingHeight);
									this.m_Poly[n].z = pos.z + dir.z * 3f * 0.5f;
								}
							}
						}
						else
						{
							// Openings to the linked cells are horizontal 3 by 3 quads: at the bdy
							// cell's ceiling plus 0.2, or at the B cell's floor. Their normal
							// points toward this cell.
							bool down = k == 4;
							normal = new Vector3(0f, (!down) ? -1f : 1f, 0f);
							for (int n = 0; n < 4; n++)
							{
								this.m_Poly[n].x = pos.x;
								if (down)
								{
									this.m_Poly[n].x -= ((float)(n >> 1) - 0.5f) * 3f;
									this.m_Poly[n].y = ceilingHeight + 0.2f;
								}
								else
								{
									this.m_Poly[n].x += ((float)(n >> 1) - 0.5f) * 3f;
									this.m_Poly[n].y = floorHeight;
								}
								this.m_Poly[n].z = pos.z + ((float)((n + 1 & 3) >> 1) - 0.5f) * 3f;
							}
						}
						Plane plane = new Plane(normal, this.m_Poly[0]);
						// An opening whose plane faces away from the camera cannot be seen
						// through, so its neighbour becomes a border cell.
						if (!plane.GetSide(cameraPos))
						{
							if (!alreadyPortal)
							{
								this.AddBorderCell(nextCell, To, floorHeight, ceilingHeight);
							}
						}
						else
						{
							int nbVertex = 4;
							// Only portals flagged Clipped are tested against the near plane. Four
							// vertices behind drop the opening, and two behind are replaced by the
							// edge crossings. One behind becomes a pentagon, and three behind
							// leave a triangle.
							if (portal.Clipped)
							{
								int nbBehind = 0;
								int firstBehind = -1;
								int firstFront = -1;
								for (int c = 0; c < 4; c++)
								{
									this.m_Clipped[c] = !CMap.s_NearPlane.GetSide(this.m_Poly[c]);
									if (this.m_Clipped[c])
									{
										nbBehind++;
										if (firstBehind < 0)
										{
											firstBehind = c;
										}
									}
									else if (firstFront < 0)
									{
										firstFront = c;
									}
								}
								if (nbBehind > 0)
								{
									if (nbBehind == 4)
									{
										if (!alreadyPortal)
										{
											this.AddBorderCell(nextCell, To, floorHeight, ceilingHeight);
										}
										continue;
									}
									if (nbBehind == 2)
									{
										// With vertices 1 and 2 behind, the front pair is 3 and 0,
										// so counting starts at 3; vertices 1 and 2 become the
										// crossings on edges 0-1 and 3-2.
										if (firstFront == 0 && firstBehind == 1)
										{
											CAssert.Check(!this.m_Clipped[3], "Mixed Vertex Order?");
											firstFront = 3;
										}
										Vector3 clipA = CMap.ClipSegment(ref this.m_Poly[firstFront + 1 & 3], ref this.m_Poly[firstFront + 2 & 3]);
										Vector3 clipB = CMap.ClipSegment(ref this.m_Poly[firstFront], ref this.m_Poly[firstFront - 1 & 3]);
										this.m_Poly[firstFront + 2 & 3] = clipA;
										this.m_Poly[firstFront + 3 & 3] = clipB;
									}
									else if (nbBehind == 1)
									{
										// Example with vertex 1 behind: the result is 0, the
										// crossing on 0-1, the crossing on 2-1, then 2 and 3.
										// m_Poly has five slots for this case.
										nbVertex = 5;
										int previous = firstBehind - 1 & 3;
										int next = firstBehind + 1 & 3;
										Vector3 clipPrevious = CMap.ClipSegment(ref this.m_Poly[previous], ref this.m_Poly[firstBehind]);
										Vector3 clipNext = CMap.ClipSegment(ref this.m_Poly[next], ref this.m_Poly[firstBehind]);
										this.m_Poly[firstBehind] = clipPrevious;
										for (int m = 4; m > firstBehind + 1; m--)
										{
											this.m_Poly[m] = this.m_Poly[m - 1];
										}
										this.m_Poly[firstBehind + 1] = clipNext;
									}
									else
									{
										// The single front vertex is kept, with the crossings
										// toward its two neighbours.
										nbVertex = 3;
										Vector3 clipNext = CMap.ClipSegment(ref this.m_Poly[firstFront], ref this.m_Poly[firstFront + 1 & 3]);
										Vector3 clipPrevious = CMap.ClipSegment(ref this.m_Poly[firstFront], ref this.m_Poly[firstFront - 1 & 3]);
										this.m_Poly[0] = this.m_Poly[firstFront];
										this.m_Poly[1] = clipNext;
										this.m_Poly[2] = clipPrevious;
									}
								}
							}
							// x stays in pixels within the viewport, while y becomes a fraction
							// just under 1, which AddPoly scales into 16 bands.
							float yScale = 0.999f / (float)camera.pixelHeight;
							for (int p = 0; p < nbVertex; p++)
							{
								this.m_Poly[p] = camera.WorldToScreenPoint(this.m_Poly[p]);
								this.m_Poly[p].x -= camera.pixelRect.xMin;
								this.m_Poly[p].y = (this.m_Poly[p].y - camera.pixelRect.yMin) * yScale;
							}
							// An opening to an already queued cell only widens the next window,
							// and its result is ignored.
							if (alreadyPortal)
							{
								this.m_Spans.AddPoly(this.m_Poly, nbVertex, this.m_PreviousSpans);
							}
							else if (!this.m_Spans.AddPoly(this.m_Poly, nbVertex, this.m_PreviousSpans))
							{
								this.AddBorderCell(nextCell, To, floorHeight, ceilingHeight);
							}
							else
							{
								Vector3 cellPos = this.GetPos(To);
								Vector3 bottomPos = new Vector3(cellPos.x, floorHeight, cellPos.z);
								Vector3 topPos = new Vector3(cellPos.x, ceilingHeight, cellPos.z);
								bool bottomSide = CMap.s_NearPlane.GetSide(bottomPos);
								bool topSide = CMap.s_NearPlane.GetSide(topPos);
								// The new portal needs near-plane clipping next wave in three
								// cases: its floor and ceiling points are both behind the near
								// plane, they straddle it, or either is within 2.13 of it.
								bool clipped = false;
								if (!bottomSide && !topSide)
								{
									clipped = true;
								}
								else if (!(bottomSide ^ topSide))
								{
									clipped = (CMap.s_NearPlane.GetDistanceToPoint(bottomPos) < 2.1299999f || CMap.s_NearPlane.GetDistanceToPoint(topPos) < 2.1299999f);
								}
								else
								{
									clipped = true;
								}
								// Leaving the direction loop when full drops the remaining sides
								// of this cell, but the wave goes on.
								if (this.m_NbNextPortalCell >= this.m_NextPortalCells.Length)
								{
									Debug.LogWarning("m_NextPortalCell is full! (Length = ) + " + this.m_NextPortalCells.Length + ")");
									break;
								}
								this.AddToNextPortalCells(nextCell, To, clipped);
								// azm records the last frame in which the level gained a portal;
								// RemoveOldLevelInDisplay ages it.
								level.azm = this.m_Frame;
							}
						}
					}
				}
			}
			// Every pending border cell is first stamped with this frame, so a fringe walk that
			// reaches another pending border cell does not list it again. Each cell's saved stamp
			// is restored just before its own walk, so SetBorderCell registers it then. Cells with
			// beb -1, now in the current wave, are skipped.
			for (int b1 = 0; b1 < this.m_NbBorderCell; b1++)
			{
				CMap.BorderCell border = this.m_BorderCells[b1];
				if (border.Cell.beb <= -2f || border.Cell.beb > 0f)
				{
					border.SavedFrame = border.Cell.bea;
					border.Cell.bea = this.m_Frame;
				}
			}
			for (int b2 = 0; b2 < this.m_NbBorderCell; b2++)
			{
				CMap.BorderCell border = this.m_BorderCells[b2];
				if (border.Cell.beb <= -2f || border.Cell.beb > 0f)
				{
					To.a = border.Row;
					To.B = border.Col;
					To.bej = border.Level;
					this.m_BorderFrom.Set(To);
					border.Cell.bea = border.SavedFrame;
					this.SetBorderCell(To, this.m_BorderFrom, border.FromDownY, border.FromUpY, 0f);
				}
			}
		}
		while (this.m_NbNextPortalCell > 0);
	}

	/// <summary>
	/// Must equal the padding length that Save writes and Load skips.
	/// </summary>
	private const int NbReservedBytes = 62;

	/// <summary>
	/// Starting from 0 in steps of 3, distances 0, 3 and 6 pass and 9 stops.
	/// </summary>
	private const float MaxRenderBorderDist = 6.05f;

	/// <summary>
	/// Matches the size InitPortal gives both portal arrays.
	/// </summary>
	private const int MaxPortalCells = 200;

	private const int NbWall = 4;

	/// <summary>
	/// Set in Start and returned by Get.
	/// </summary>
	internal static CMap s_Instance;

	/// <summary>
	/// Must equal m_Levels.Length, since loops here use either one.
	/// </summary>
	internal int m_NbLevel;

	internal int m_Version;

	/// <summary>
	/// Read from the save header and compared with m_Version in LoadDungeon.
	/// </summary>
	internal int m_SavedVersion;

	internal CLevel[] m_Levels;

	internal string m_Name;

	internal string m_FileName;

	internal string m_RootName;

	internal string m_LangName;

	internal CTooIni m_Ini;

	/// <summary>
	/// Set by AddLevel when levels shift; the save methods then give every level its default name.
	/// </summary>
	internal bool m_LevelsReordered;

	internal CGame m_Game;

	internal CLocation m_PartyStart;

	private static string[] s_EnvNames;

	internal static CEnv[] s_Envs;

	/// <summary>
	/// Highest level index that LoadDungeon, SequencialLoading and FinalizeTargetedItem treat as
	/// restored from the save.
	/// </summary>
	internal int m_LastSavedLevel;

	internal int ZoneCur;	// play zone of the current cells (CLevel.m.Zone); CLocation.InZone compares against it

	/// <summary>
	/// Shared result buffer of GetReachableCellInSphere, allocated on first use with room for 100
	/// cells.
	/// </summary>
	private CMap.ReachableCell[] m_CellsInSphere;

	/// <summary>
	/// Written by GetMobs for each mob it tests.
	/// </summary>
	internal float m_MobSqrDistance;

	internal float sqrDist { get { return m_MobSqrDistance; } }	// TOClient's name for it

	/// <summary>
	/// m_Frame is stamped into each visible cell's bea; comparing with m_PreviousFrame tells
	/// whether a cell was already displayed last frame.
	/// </summary>
	internal uint m_PreviousFrame;

	internal uint m_Frame;

	/// <summary>
	/// Cells shown last frame; after the portal walk only those not seen again remain, and they are
	/// hidden.
	/// </summary>
	internal CChainList m_VisibleCells;

	internal CChainList m_NextVisibleCells;

	/// <summary>
	/// Reused origin for fringe walks started from border cells.
	/// </summary>
	private CLocation m_BorderFrom;

	private CMap.SpanBuffer m_Spans;

	private CMap.SpanBuffer m_PreviousSpans;

	private CMap.PortalCell[] m_PortalCells;

	private CMap.PortalCell[] m_NextPortalCells;

	private CMap.BorderCell[] m_BorderCells;

	private int m_NbPortalCell;

	private int m_NbNextPortalCell;

	private int m_NbBorderCell;

	private int m_NbDisplayedLevel;

	/// <summary>
	/// Shared by ClipSegment and the portal walk, and rebuilt on every UpdateVisibleCells.
	/// </summary>
	private static Plane s_NearPlane;

	private int m_LevelToCheck;

	private CLocation m_VisibleFrom = new CLocation();

	/// <summary>
	/// Five slots, because near-plane clipping can turn a quad into a pentagon.
	/// </summary>
	private Vector3[] m_Poly = new Vector3[5];

	private bool[] m_Clipped = new bool[4];

	/// <summary>
	/// Indexed by C.o; GetNewClickedResult prefers lower indices.
	/// </summary>
	internal static string[] s_ClickedSounds = new string[]
	{
		"Activated",
		"Deactivated",
		"Something",
		"Nothing"
	};

	/// <summary>
	/// One entry of the sphere search: cell, level, level-local row and column, path cost and world
	/// position. Set marks the cell N.B, and the search clears that mark before returning.
	/// </summary>
	internal struct ReachableCell
	{
		internal void Set(CLevel.m Cell, int Level, int Row, int Col, float Dist, Vector3 Pos)
		{
			this.Cell = Cell;
			this.Level = Level;
			this.Row = Row;
			this.Col = Col;
			this.Dist = Dist;
			this.Pos = Pos;
			Cell.Set(CLevel.m.N.B);
		}

		internal CLevel.m Cell;

		internal int Level;

		internal int Row;

		internal int Col;

		internal float Dist;

		internal Vector3 Pos;
	}

	/// <summary>
	/// The same 30 by 30 size DefaultInit passes for its one level.
	/// </summary>
	internal enum DefaultLevelSize
	{
		NbRow = 30,
		NbCol = 30
	}

	/// <summary>
	/// Screen coverage as 16 horizontal bands, each a chain of x intervals kept sorted and
	/// non-overlapping. Span objects come from one static pool of 400 shared by every buffer.
	/// </summary>
	private class SpanBuffer
	{
		internal SpanBuffer()
		{
			this.m_Lines = CToo.NewArray<CChainList>(16);
			if (CMap.SpanBuffer.s_FreeSpans == null)
			{
				CMap.SpanBuffer.s_FreeSpans = new CChainList();
				for (int i = 0; i < CMap.SpanBuffer.NbSpan; i++)
				{
					CMap.SpanBuffer.s_FreeSpans.Add(new CMap.SpanBuffer.Span());
				}
			}
		}

		/// <summary>
		/// Takes the first pooled span; the assertion fires when the pool is empty.
		/// </summary>
		internal static CMap.SpanBuffer.Span GetFreeSpan(float Min, float Max)
		{
			CMap.SpanBuffer.Span span = CMap.SpanBuffer.s_FreeSpans.A as CMap.SpanBuffer.Span;
			CAssert.Check(span != null, "No More Free Spans!");
			CMap.SpanBuffer.s_FreeSpans.Remove(span);
			span.Min = Min;
			span.Max = Max;
			return span;
		}

		/// <summary>
		/// Runs at the start of each wave on the buffer about to be refilled, and inside
		/// SetFullScreen.
		/// </summary>
		internal void Clear()
		{
			for (int i = 0; i < 16; i++)
			{
				CMap.SpanBuffer.s_FreeSpans.Add(this.m_Lines[i]);
			}
		}

		/// <summary>
		/// Resets the buffer, then gives each band one span from 0 to Width.
		/// </summary>
		internal void SetFullScreen(float Width)
		{
			this.Clear();
			for (int i = 0; i < 16; i++)
			{
				this.m_Lines[i].Add(CMap.SpanBuffer.GetFreeSpan(0f, Width));
			}
		}

		/// <summary>
		/// Inserts [Min, Max] into a sorted band, merging every span it touches. Example: band
		/// [0,10] [20,30] plus [5,25]: the first span grows to [0,25], then absorbs [20,30] to
		/// become [0,30], and the second span returns to the pool.
		/// </summary>
		private void AddSpan(CChainList List, float Min, float Max)
		{
			if (List.A == null)
			{
				List.Add(CMap.SpanBuffer.GetFreeSpan(Min, Max));
				return;
			}
			CMap.SpanBuffer.Span span = List.A as CMap.SpanBuffer.Span;
			CMap.SpanBuffer.Span merged = null;
			for (;;)
			{
				if (Max < span.Min)
				{
					if (merged == null)
					{
						List.AddBefore(CMap.SpanBuffer.GetFreeSpan(Min, Max), span);
					}
					return;
				}
				if (Max <= span.Max)
				{
					if (merged != null)
					{
						merged.Max = span.Max;
						List.Remove(span);
						CMap.SpanBuffer.s_FreeSpans.Add(span);
					}
					else if (span.Min > Min)
					{
						span.Min = Min;
					}
					return;
				}
				CMap.SpanBuffer.Span nextSpan = ((CChainElement)span).a as CMap.SpanBuffer.Span;
				if (Min <= span.Max)
				{
					if (merged != null)
					{
						List.Remove(span);
						CMap.SpanBuffer.s_FreeSpans.Add(span);
					}
					else
					{
						if (Min < span.Min)
						{
							span.Min = Min;
						}
						if (Max < span.Max)
						{
							return;
						}
						merged = span;
						span.Max = Max;
					}
				}
				if (nextSpan == null)
				{
					if (merged == null)
					{
						List.AddAfter(CMap.SpanBuffer.GetFreeSpan(Min, Max), span);
					}
					return;
				}
				span = nextSpan;
			}
		}

		/// <summary>
		/// Adds the parts of [Min, Max] that overlap the previous buffer's band, one piece per
		/// overlapping span, and reports whether anything was added. Spans 0.9 pixel wide or
		/// narrower are rejected. Example: previous [0,100] [200,300] and new [50,250] add [50,100]
		/// and [200,250] and return true.
		/// </summary>
		private bool AddSpan(int Line, float Min, float Max, CMap.SpanBuffer Previous)
		{
			if (Min + 0.9f >= Max)
			{
				return false;
			}
			CChainList previousLine = Previous.m_Lines[Line];
			CChainList line = this.m_Lines[Line];
			CMap.SpanBuffer.Span span = previousLine.A as CMap.SpanBuffer.Span;
			if (span == null)
			{
				return false;
			}
			bool result = false;
			do
			{
				if (Max <= span.Min)
				{
					break;
				}
				bool overlap;
				if (Min <= span.Min && Max >= span.Min)
				{
					overlap = true;
				}
				else
				{
					overlap = (span.Min <= Min && span.Max >= Min);
				}
				if (overlap)
				{
					this.AddSpan(line, Mathf.Max(Min, span.Min), Mathf.Min(Max, span.Max));
					if (Max <= span.Max)
					{
						return true;
					}
					result = true;
				}
				span = ((CChainElement)span).a as CMap.SpanBuffer.Span;
			}
			while (span != null);
			return result;
		}

		/// <summary>
		/// Steps an index with wrap-around: Decrease(0, 4) is 3, and Increase(3, 4) is 0.
		/// </summary>
		private static int Decrease(int Index, int Count)
		{
			if (--Index < 0)
			{
				Index += Count;
			}
			return Index;
		}

		private static int Increase(int Index, int Count)
		{
			if (++Index >= Count)
			{
				Index -= Count;
			}
			return Index;
		}

		/// <summary>
		/// Scan-converts a screen polygon into bands and clips each band against Previous. y values
		/// are scaled by 16 in place, so y 0.1 and 0.5 give bands 1 to 8. Parts outside bands 0 to
		/// 15 are dropped. Returns true if any band overlapped the previous window.
		/// </summary>
		internal bool AddPoly(Vector3[] Poly, int NbVertex, CMap.SpanBuffer Previous)
		{
			// Needs at least 16 pooled spans, one per band, before starting; otherwise the polygon
			// counts as not visible.
			if (CMap.SpanBuffer.s_FreeSpans.acv < 16)
			{
				Debug.LogWarning("Not Enough Free Span Left ( = " + CMap.SpanBuffer.s_FreeSpans.acv + ")");
				return false;
			}
			int top = 0;
			int bottom = 0;
			Poly[0].y *= 16f;
			for (int i = 1; i < NbVertex; i++)
			{
				Poly[i].y *= 16f;
				if (Poly[i].y < Poly[top].y)
				{
					top = i;
				}
				else if (Poly[i].y > Poly[bottom].y)
				{
					bottom = i;
				}
			}
			int line = Mathf.FloorToInt(Poly[top].y);
			int lastLine = Mathf.Min(15, Mathf.FloorToInt(Poly[bottom].y));
			if (line >= 16 || lastLine < 0)
			{
				return false;
			}
			// A polygon lying within one band becomes a single span from its smallest to its
			// largest x.
			if (line == lastLine)
			{
				if (line < 0)
				{
					return false;
				}
				float minX;
				float maxX = minX = Poly[0].x;
				for (int j = 1; j < NbVertex; j++)
				{
					float vertexX = Poly[j].x;
					if (vertexX < minX)
					{
						minX = vertexX;
					}
					else if (vertexX > maxX)
					{
						maxX = vertexX;
					}
				}
				return this.AddSpan(line, minX, maxX, Previous);
			}
			bool result = false;
			float leftX;
			float rightX;
			rightX = (leftX = Poly[top].x);
			// Two edge chains start at the top vertex, one stepping down the indices and one
			// stepping up; each carries its x and the x change per band.
			int leftNext = CMap.SpanBuffer.Decrease(top, NbVertex);
			int rightNext = CMap.SpanBuffer.Increase(top, NbVertex);
			int leftNextLine = Mathf.FloorToInt(Poly[leftNext].y);
			int rightNextLine = Mathf.FloorToInt(Poly[rightNext].y);
			int leftLine;
			int rightLine;
			rightLine = (leftLine = line);
			int left;
			int right;
			right = (left = top);
			float leftSlope;
			float rightSlope;
			if (leftNextLine > leftLine)
			{
				leftSlope = (Poly[leftNext].x - Poly[left].x) / (float)(leftNextLine - leftLine);
				// An edge heading outward starts one band's step ahead, so each band's span covers
				// that edge across the whole band.
				if (leftSlope < 0f)
				{
					leftX += leftSlope;
				}
			}
			else
			{
				leftSlope = 0f;
			}
			if (rightNextLine > rightLine)
			{
				rightSlope = (Poly[rightNext].x - Poly[right].x) / (float)(rightNextLine - rightLine);
				if (rightSlope > 0f)
				{
					rightX += rightSlope;
				}
			}
			else
			{
				rightSlope = 0f;
			}
			do
			{
				// Advances a chain past vertices ending within the current band, stopping at
				// bottom; a vertex in the same band is taken only if it widens the span.
				while (leftNextLine <= line && leftNext != bottom && (line > leftLine || Poly[leftNext].x < Poly[left].x))
				{
					leftX = Poly[leftNext].x;
					left = leftNext;
					leftNext = CMap.SpanBuffer.Decrease(leftNext, NbVertex);
					leftLine = leftNextLine;
					leftNextLine = Mathf.FloorToInt(Poly[leftNext].y);
					if (leftNextLine > leftLine)
					{
						leftSlope = (Poly[leftNext].x - Poly[left].x) / (float)(leftNextLine - leftLine);
						if (leftSlope < 0f)
						{
							leftX += leftSlope;
						}
					}
				}
				while (rightNextLine <= line && rightNext != bottom && (line > rightLine || Poly[rightNext].x > Poly[right].x))
				{
					rightX = Poly[rightNext].x;
					right = rightNext;
					rightNext = CMap.SpanBuffer.Increase(rightNext, NbVertex);
					rightLine = rightNextLine;
					rightNextLine = Mathf.FloorToInt(Poly[rightNext].y);
					if (rightNextLine > rightLine)
					{
						rightSlope = (Poly[rightNext].x - Poly[right].x) / (float)(rightNextLine - rightLine);
						if (rightSlope > 0f)
						{
							rightX += rightSlope;
						}
					}
				}
				// Bands above the screen are stepped through but not added.
				if (line >= 0)
				{
					result |= this.AddSpan(line, leftX, rightX, Previous);
				}
				line++;
				leftX += leftSlope;
				rightX += rightSlope;
			}
			while (line <= lastLine);
			return result;
		}

		internal const int NbLine = 16;

		internal const int NbSpan = 400;

		internal static CChainList s_FreeSpans;

		internal CChainList[] m_Lines;

		internal class Span : CChainElement
		{
			public Span()
			{
			}

			internal float Min;

			internal float Max;
		}
	}

	/// <summary>
	/// A portal cell of one wave; Clipped says whether its openings need near-plane clipping.
	/// </summary>
	private class PortalCell
	{
		public PortalCell()
		{
		}

		internal void Set(CLevel.m Cell, CLocation Loc, bool Clipped)
		{
			this.Cell = Cell;
			this.Row = Loc.a;
			this.Col = Loc.B;
			this.Level = Loc.bej;
			this.Clipped = Clipped;
		}

		internal CLevel.m Cell;

		internal int Row;

		internal int Col;

		internal int Level;

		internal bool Clipped;
	}

	/// <summary>
	/// A border cell waiting for its fringe walk; SavedFrame keeps its bea while all pending border
	/// cells carry the current frame.
	/// </summary>
	private class BorderCell
	{
		public BorderCell()
		{
		}

		internal void Set(CLevel.m Cell, CLocation Loc, float FromDownY, float FromUpY)
		{
			this.Cell = Cell;
			this.Row = Loc.a;
			this.Col = Loc.B;
			this.Level = Loc.bej;
			this.FromDownY = FromDownY;
			this.FromUpY = FromUpY;
		}

		internal CLevel.m Cell;

		internal int Row;

		internal int Col;

		internal int Level;

		internal uint SavedFrame;

		internal float FromDownY;

		internal float FromUpY;
	}
}
