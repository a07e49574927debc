using System;
using System.Globalization;
using System.IO;
using UnityEngine;

// One level of the dungeon: a grid of cells with their walls, corners, fields and 3D objects.
//
// Cell (row r, column c, absolute) spans x = c*3 .. c*3+3 and z = r*3 .. r*3+3 in the world; the
// level's base height ayx is the y of its floors. Directions (b.v): A north (+z, row+1), a east
// (+x, col+1), B south, b west, C down / none, c up. Cell positions (b.W): even ones are the
// middles of the four sides (wall * 2), odd ones the corners between them, E the centre.
//
// The level file is Maps/<name>.lvl, binary through CTooFile (Save/Load by name, below): the
// names of the item, mob and environment tables it refers to, the level's size and origin, its
// environment, party start and paths, then every cell. Cross-level links (level above/below a
// cell, the level behind a level-link wall) are worked out from the geometry by PreFinalizeCells.
internal class CLevel
{
	////////////////////////////////////
	/// Static members
	///
	internal static CGame m_Game;
	internal static CMap m_Map;
	internal static bool baa = true;	// level ambience on (the dialog command AmbienceChange)
	internal static short bae;			// row of the cell being saved or loaded (absolute)
	internal static short H;			// column of the cell being saved or loaded (absolute)
	internal static CLevel baf;			// level being saved or loaded
	internal static global::c.b[] bag;	// direction names, indexed by (int)b.v
	internal static global::c.b[] m_TeleportDirNames;	// teleporter arrival directions, by (int)b.v
	internal static string bal;			// field effect content name meaning "none"

	internal static global::c.b[] DecodeMapStr { get { return bag; } }
	internal static global::c.b[] DecodeMapToChk { get { return m_TeleportDirNames; } }
	internal static global::c.b[] Wall { get { return bag; } }

	const string m_FileHeader = "DungeonLevel";
	const short m_FileVersion = 1;
	internal const string m_FileExt = ".lvl";
	internal const int NoLevel = 65535;		// no level above or below, or behind a wall
	internal const float CellSize = 3f;
	internal const float DefaultRoomHeight = 3f;

	////////////////////////////////////
	/// Members
	///
	internal int ayv;           // number of rows
	internal int ayw;           // number of columns, the row stride of azb
	internal int ayx;           // base height
	internal int ayz;           // first row
	internal int d;             // first column
	internal int aza;           // level number
	internal CLevel.m[] azb;    // cells, row * ayw + col
	internal GameObject azc;    // root of the level's 3D objects
	internal string azd;        // name
	internal CLocation azf;     // party start on this level
	internal CEnv azg;          // default environment
	internal CChainList azh;    // paths (CPath)
	internal CChainList azi;    // dead mob group start locations (CLocation)
	internal CChainList azj;    // notes (CLevel.z)
	internal CPath azk;         // selected path
	internal uint azm;          // frame the level was last displayed
	internal bool azn;			// auto-mapped: its map can be shown
	internal bool azo;			// visited and autosaved
	internal bool azp;			// fully mapped: undiscovered cells are shown too
	internal bool azq;          // touched since the last save
	internal bool azt;          // displayed
	internal bool azu;			// holds mob groups that need processing
	internal int F;             // selected path index
	internal bool m_Visited { get { return azo; } set { azo = value; } }	// the same flag as azo: the entrance level is visited from the start, so it is not autosaved
	internal CMap m_TheMap;		// map the level belongs to
	bool m_Finalized;			// its 3D objects are built

	internal int Row { get { return ayz; } set { ayz = value; } }
	internal int Col { get { return d; } set { d = value; } }
	internal int m_RowShift { get { return ayz; } set { ayz = value; } }
	internal int m_ColShift { get { return d; } set { d = value; } }
	internal int nbRows { get { return ayv; } set { ayv = value; } }
	internal int nbCols { get { return ayw; } set { ayw = value; } }
	internal int mh { get { return ayv; } set { ayv = value; } }
	internal int mw { get { return ayw; } set { ayw = value; } }
	internal int Level { get { return aza; } set { aza = value; } }
	internal CEnv mEnv { get { return azg; } set { azg = value; } }

	CMap Map { get { return m_TheMap != null ? m_TheMap : m_Map; } }

	////////////////////////////////////
	/// Static helpers
	///
	internal static void StaticInit()
	{
		bag = new global::c.b[] {
			global::c.b.bL, global::c.b.bl, global::c.b.bM, global::c.b.bm,		// North, East, South, West
			global::c.b.bn, global::c.b.Z,											// Center, Up
			global::c.b.bQ, global::c.b.bq,										// WallLeft, WallRight
			global::c.b.bO, global::c.b.bo,										// WallNoChange, WallOpposite
			global::c.b.bP, global::c.b.bp, global::c.b.bN,						// Pit, AllWall, WallAuto
		};
		m_TeleportDirNames = (global::c.b[])bag.Clone();
		m_TeleportDirNames[(int)global::b.v.C] = global::c.b.bO;			// WallNoChange
		m_TeleportDirNames[(int)global::b.v.c] = global::c.b.bo;			// WallOpposite
		bal = "None";
		baa = true;
	}

	internal static bool Valid(CLevel.m Cell)
	{
		return Cell != null && Cell.bdl != CLevel.m.n.A;
	}

	/// <summary>
	/// Pits always let things fall; a trap door only when it is open (CLevel.m.FallThrough).
	/// </summary>
	internal static bool FallThrough(CLevel.m.n Type)
	{
		return Type == CLevel.m.n.B;
	}

	/// <summary>
	/// Keeps the letters, digits, '-' and '_' of a name typed in the editor (path names are saved
	/// and looked up by name).
	/// </summary>
	internal static string CleanName(string Name)
	{
		System.Text.StringBuilder Clean = new System.Text.StringBuilder(Name.Length);
		foreach (char Ch in Name)
		{
			if (char.IsLetterOrDigit(Ch) || Ch == '-' || Ch == '_')
				Clean.Append(Ch);
		}
		return Clean.ToString();
	}

	/// <summary>
	/// The kind of floor an asset stands for, from its name: "Pit...", "Trap..." (trap door),
	/// "Plate..." (pressure plate), "Stair..." and "Ramp..." (slopes, "Ramp-1.5_2": height and
	/// steps), anything else a plain floor.
	/// </summary>
	internal static CLevel.m.n GetCellTypeFromName(string Name)
	{
		if (Name.StartsWith("Pit"))
			return CLevel.m.n.B;
		if (Name.StartsWith("Trap"))
			return CLevel.m.n.b;
		if (Name.StartsWith("Plate"))
			return CLevel.m.n.D;
		if (Name.StartsWith("Stair"))
			return CLevel.m.n.d;
		if (Name.StartsWith("Ramp"))
			return CLevel.m.n.E;
		return CLevel.m.n.a;
	}

	/// <summary>
	/// The kind of wall an asset stands for, from its name: "Exit..." or "Passage..." (to another
	/// level), "Grate..." (a door one sees through), "Door..." (openable door; "FakeDoor..." never
	/// opens), "Fake..." (walked through), "Bars..." (seen and hit through, not walked through),
	/// anything else a solid wall. "Thin" in the name marks a wall of no depth.
	/// </summary>
	internal static CLevel.e.F GetWallTypeFromName(string Name)
	{
		CLevel.e.F Type;
		if (Name.StartsWith("Exit") || Name.StartsWith("Passage"))
			Type = CLevel.e.F.B;
		else if (Name.StartsWith("Grate"))
			Type = CLevel.e.F.C;
		else if (Name.StartsWith("FakeDoor"))
			Type = CLevel.e.F.c;
		else if (Name.StartsWith("Door"))
			Type = CLevel.e.F.D;
		else if (Name.StartsWith("Fake"))
			Type = CLevel.e.F.d;
		else if (Name.StartsWith("Bars"))
			Type = CLevel.e.F.b | CLevel.e.F.E;
		else
			Type = CLevel.e.F.b;
		if (Name.Contains("Thin"))
			Type |= CLevel.e.F.e;
		return Type;
	}

	/// <summary>
	/// The kind of field an asset stands for, from the start of its name.
	/// </summary>
	internal static CLevel.g.H GetFieldTypeFromName(string Name)
	{
		if (Name.StartsWith("Dialog"))
			return CLevel.g.H.a;
		if (Name.StartsWith("Trigger"))
			return CLevel.g.H.B;
		if (Name.StartsWith("Teleport"))
			return CLevel.g.H.b;
		if (Name.StartsWith("Generator"))
			return CLevel.g.H.C;
		if (Name.StartsWith("Barrier"))
			return CLevel.g.H.c;
		if (Name.StartsWith("Effect"))
			return CLevel.g.H.D;
		if (Name.StartsWith("Bridge"))
			return CLevel.g.H.d;
		if (Name.StartsWith("Lift"))
			return CLevel.g.H.e;
		if (Name.StartsWith("Message"))
			return CLevel.g.H.E;
		return CLevel.g.H.A;
	}

	/// <summary>
	/// The kind of a wall prop, from its name: "Button...", "Lever...", "Holder..." or
	/// "Alcove..." (items are put on it), "Keyhole...", anything else a decoration.
	/// </summary>
	internal static CLevel.c.D GetPropTypeFromName(string Name)
	{
		if (Name.StartsWith("Button"))
			return CLevel.c.D.B;
		if (Name.StartsWith("Lever"))
			return CLevel.c.D.b;
		if (Name.StartsWith("Holder") || Name.StartsWith("Alcove"))
			return CLevel.c.D.C;
		if (Name.StartsWith("Keyhole"))
			return CLevel.c.D.c;
		return CLevel.c.D.a;
	}

	/// <summary>
	/// The kind of a corner or centre object, from its name: "Pillar...", "Column..." or
	/// "Statue..." block, "Carpet..." and "Altar..." lie on the floor, anything else decorates.
	/// </summary>
	static CLevel.f.G GetCornerTypeFromName(string Name)
	{
		if (Name.StartsWith("Pillar") || Name.StartsWith("Column") || Name.StartsWith("Statue"))
			return CLevel.f.G.B;
		if (Name.StartsWith("Carpet") || Name.StartsWith("Altar"))
			return CLevel.f.G.C;
		return CLevel.f.G.a;
	}

	/// <summary>
	/// The kit type of an asset of an environment (CEnv.mKitTypes): the kind of wall, floor or
	/// field its name stands for, 0 for the other layers.
	/// </summary>
	internal static int GetKitType(CEnv.p EnvType, string Name)
	{
		switch (EnvType)
		{
		case CEnv.p.A:
			return (int)GetCellTypeFromName(Name);
		case CEnv.p.B:
			return (int)GetWallTypeFromName(Name);
		case CEnv.p.c:
			return (int)GetFieldTypeFromName(Name);
		}
		return 0;
	}

	/// <summary>
	/// Number of values (ced, then a) a switch mode uses.
	/// </summary>
	internal static int GetNbNeededVars(global::b.w Type)
	{
		switch (Type)
		{
		case global::b.w.c:		// SetIfTo
		case global::b.w.D:		// SetIfToElse0
		case global::b.w.H:		// Cycle
			return 2;
		case global::b.w.e:		// CancelSwitch
		case global::b.w.G:		// SetMobBehavior
		case global::b.w.h:		// TeleportToPath
		case global::b.w.I:		// ApplyAbility
		case global::b.w.i:		// SetTo
			return 1;
		}
		return 0;
	}

	internal static bool IsDoor(CLevel.e.F Type, bool OnlyOpenable)
	{
		Type &= CLevel.e.F.G;
		if (Type == CLevel.e.F.D || Type == CLevel.e.F.C)
			return true;
		return !OnlyOpenable && Type == CLevel.e.F.c;
	}

	/// <summary>
	/// Timed switches (TimedSwitch, TimedOppSwitch) run their target's own switch list again
	/// after their delay.
	/// </summary>
	internal static bool IsRepeatableSwitch(global::b.w Type)
	{
		return Type == global::b.w.d || Type == global::b.w.E;
	}

	/// <summary>
	/// The modes whose target is a switch (its list is run) rather than a switchable.
	/// </summary>
	internal static bool IsTargettingSwitch(global::b.w Type)
	{
		return IsRepeatableSwitch(Type);
	}

	internal static bool IsTriggeredByItem(CLevel.c.D Type)
	{
		return Type == CLevel.c.D.C || Type == CLevel.c.D.c;
	}

	internal static bool SeeThrough(ref CLevel.e Wall)
	{
		return Wall.SeeThrough(global::b.y.a);
	}

	/// <summary>
	/// The location of the cell being saved or loaded, for the messages of the loaders.
	/// </summary>
	internal static object GetSavingCellLocation()
	{
		return new CLocation(baf != null ? baf.aza : -1, bae, H, global::b.v.C, false);
	}

	/// <summary>
	/// A direction by its name in the language table (North, East, South, West, Center), or
	/// WallNoChange (b.v.E: the party's facing) and WallOpposite (b.v.e: facing the party).
	/// </summary>
	internal static global::b.v GetWall(string Name, string Context)
	{
		for (int i = 0; i < 4; i++)
		{
			if (CMenuSys.m_AllCode[(int)bag[i]] == Name)
				return (global::b.v)i;
		}
		if (CMenuSys.m_AllCode[(int)global::c.b.bn] == Name)
			return global::b.v.C;
		if (CMenuSys.m_AllCode[(int)global::c.b.bO] == Name)
			return global::b.v.E;
		if (CMenuSys.m_AllCode[(int)global::c.b.bo] == Name)
			return global::b.v.e;
		Debug.LogWarning(CToo.AddContext("Unknown direction '" + Name + "'", Context));
		return global::b.v.C;
	}

	internal static global::b.v GetOppositeWall(global::b.v Wall)
	{
		if (Wall == global::b.v.C)
			return global::b.v.c;
		if (Wall == global::b.v.c)
			return global::b.v.C;
		return Turn(Wall, 2);
	}

	internal static global::b.v GetLeftWall(global::b.v Wall)
	{
		return Turn(Wall, -1);
	}

	internal static global::b.v GetRightWall(global::b.v Wall)
	{
		return Turn(Wall, 1);
	}

	/// <summary>
	/// Quarter turns, clockwise seen from above for a positive count; only the four walls turn.
	/// </summary>
	internal static global::b.v Turn(global::b.v Wall, int Steps)
	{
		if ((int)Wall < 0 || (int)Wall >= 4)
			return Wall;
		return (global::b.v)(((int)Wall + Steps) & 3);
	}

	/// <summary>
	/// Eighth turns around the cell; the centre stays.
	/// </summary>
	internal static global::b.W Turn(global::b.W Corner, int Steps)
	{
		if ((int)Corner < 0 || (int)Corner >= 8)
			return Corner;
		return (global::b.W)(((int)Corner + Steps) & 7);
	}

	internal static Vector3 GetDir(global::b.v Wall)
	{
		switch (Wall)
		{
		case global::b.v.A: return new Vector3(0f, 0f, 1f);
		case global::b.v.a: return new Vector3(1f, 0f, 0f);
		case global::b.v.B: return new Vector3(0f, 0f, -1f);
		case global::b.v.b: return new Vector3(-1f, 0f, 0f);
		case global::b.v.C: return new Vector3(0f, -1f, 0f);
		case global::b.v.c: return new Vector3(0f, 1f, 0f);
		}
		return Vector3.zero;
	}

	/// <summary>
	/// The place in the 3x3 grid of a cell: (x, z) each -1, 0 or 1.
	/// </summary>
	internal static Vector3 GetDir(global::b.W Corner)
	{
		switch (Corner)
		{
		case global::b.W.A: return new Vector3(0f, 0f, 1f);
		case global::b.W.a: return new Vector3(1f, 0f, 1f);
		case global::b.W.B: return new Vector3(1f, 0f, 0f);
		case global::b.W.b: return new Vector3(1f, 0f, -1f);
		case global::b.W.C: return new Vector3(0f, 0f, -1f);
		case global::b.W.c: return new Vector3(-1f, 0f, -1f);
		case global::b.W.D: return new Vector3(-1f, 0f, 0f);
		case global::b.W.d: return new Vector3(-1f, 0f, 1f);
		}
		return Vector3.zero;
	}

	static global::b.W GetCorner(int X, int Z)
	{
		for (global::b.W Corner = global::b.W.A; Corner <= global::b.W.E; Corner++)
		{
			Vector3 Dir = GetDir(Corner);
			if ((int)Dir.x == X && (int)Dir.z == Z)
				return Corner;
		}
		return global::b.W.E;
	}

	/// <summary>
	/// The direction of the larger of the two steps (rows first on a tie); none for no step.
	/// </summary>
	internal static global::b.v GetDir(int DeltaRow, int DeltaCol)
	{
		if (DeltaRow == 0 && DeltaCol == 0)
			return global::b.v.C;
		if (Mathf.Abs(DeltaRow) >= Mathf.Abs(DeltaCol))
			return DeltaRow > 0 ? global::b.v.A : global::b.v.B;
		return DeltaCol > 0 ? global::b.v.a : global::b.v.b;
	}

	/// <summary>
	/// The place reached from Corner by Coeff steps toward Wall, kept inside the cell.
	/// </summary>
	internal static global::b.W GetCorner(global::b.W Corner, global::b.v Wall, float Coeff)
	{
		Vector3 Pos = GetDir(Corner) + GetDir(Wall) * Coeff;
		return GetCorner(Mathf.Clamp(Mathf.RoundToInt(Pos.x), -1, 1), Mathf.Clamp(Mathf.RoundToInt(Pos.z), -1, 1));
	}

	/// <summary>
	/// One of the three places along a side: Side 0 and 2 the corners on either end, 1 its middle.
	/// </summary>
	internal static global::b.W GetCorner(global::b.v Wall, int Side)
	{
		return Turn((global::b.W)((int)Wall * 2), Side - 1);
	}

	internal static Quaternion GetRotation(global::b.v Wall, float Angle = 0f, float Tilt = 0f)
	{
		return Quaternion.Euler(Tilt, (int)Wall * 90f + Angle, 0f);
	}

	////////////////////////////////////
	/// Init / Uninit / Save / Load
	///
	internal CLevel()
	{
		azh = new CChainList();
		azi = new CChainList();
		azj = new CChainList();
		azf = new CLocation();
		F = -1;
	}

	/// <summary>
	/// A new empty level of NbRows x NbCols cells whose first cell is (FirstRow, FirstCol).
	/// </summary>
	internal void Init(CMap Map, int Num, CEnv Env, int NbRows, int NbCols, int FirstRow, int FirstCol, int BaseHeight)
	{
		m_TheMap = Map;
		aza = Num;
		azg = Env;
		ayv = NbRows;
		ayw = NbCols;
		ayz = FirstRow;
		d = FirstCol;
		ayx = BaseHeight;
		azb = new CLevel.m[ayv * ayw];
		azf = new CLocation(aza, ayz, d, global::b.v.a, false);
		azd = Map.GetDefaultLevelName(Num);
		CreateRoot();
	}

	internal void Uninit()
	{
		if (azb != null)
		{
			foreach (CLevel.m Cell in azb)
			{
				if (Cell != null)
					Cell.Uninit();
			}
		}
		if (azc != null)
			UnityEngine.Object.Destroy(azc);
		azc = null;
		m_Finalized = false;
	}

	/// <summary>
	/// Empties the level: no cell, path or note is left, its size and place are kept.
	/// </summary>
	internal void Clear()
	{
		Uninit();
		azb = new CLevel.m[ayv * ayw];
		azh.Clear();
		azi.Clear();
		azj.Clear();
		azk = null;
		F = -1;
		azq = true;
		CreateRoot();
	}

	void CreateRoot()
	{
		if (azc == null)
			azc = new GameObject();
		SetParentName();
		SetParentPos();
	}

	internal string GetFileName(string BackupTag)
	{
		return "Maps/" + azd + (BackupTag != null ? "-" + BackupTag : "") + m_FileExt;
	}

	/// <summary>
	/// Writes the level file Maps/azd[-BackupTag].lvl in the user's folder. OnlyLevel: the editor
	/// saves this level alone and says so.
	/// </summary>
	internal void Save(string BackupTag, object Unused, bool OnlyLevel)
	{
		string Name = GetFileName(BackupTag);
		CTooFile Fp = CTooFile.Create(CTooFile.GetBasePath() + Name);
		if (Fp == null)
		{
			Debug.LogError("Error: can't create level file '" + Name + "'");
			return;
		}
		Fp.WriteString(m_FileHeader);
		Fp.WriteShort(m_FileVersion);
		SaveNames(Fp);
		Fp.WriteShort(ayv);
		Fp.WriteShort(ayw);
		Fp.WriteShort(ayz);
		Fp.WriteShort(d);
		Fp.WriteInt(ayx);
		Fp.WriteString(azg.mName);
		azf.Save(Fp);
		Fp.WriteShort(azh.Count);
		foreach (CPath Path in azh)
		{
			Fp.WriteString(Path.Name);
			Fp.WriteBool(Path.Drawing);
			Fp.WriteShort(Path.bxe.Count);
			foreach (CPath.Z Point in Path.bxe)
			{
				Point.Save(Fp);
				Fp.WriteInt(Point.Inc);
			}
		}
		for (int i = 0; i < azb.Length; i++)
		{
			Fp.WriteBool(Valid(azb[i]));
			if (Valid(azb[i]))
				azb[i].SaveData(Fp, this);
		}
		CTooFile.Close(ref Fp);
		if (OnlyLevel)
			m_Game.akq.AddNotification("LevelSaved", new string[] { Name });
	}

	/// <summary>
	/// Reads the level file Maps/Name.lvl (the user's one first, then the shipped one). FromSave:
	/// a saved game brings the level's items and mob groups, so those of the file are skipped.
	/// Finalize: a dungeon of one level, built at once.
	/// </summary>
	internal void Load(string Name, CMap Map, int Num, bool Finalize, bool FromSave, int Version)
	{
		m_TheMap = Map;
		aza = Num;
		azd = Name;
		string FileName = GetFileName(null);
		CTooFile Fp = CTooFile.Open(FileName, FileAccess.Read);
		if (Fp == null)
		{
			Debug.LogError("Error: can't find level file '" + FileName + "'");
			Init(Map, Num, Map.GetEnv("Default"), 30, 30, 0, 0, -Num * 9);
			azd = Name;
			return;
		}
		if (Fp.ReadString() != m_FileHeader)
		{
			Debug.LogError("Error: '" + FileName + "' isn't a level file");
			CTooFile.Close(ref Fp);
			Init(Map, Num, Map.GetEnv("Default"), 30, 30, 0, 0, -Num * 9);
			azd = Name;
			return;
		}
		Fp.ReadShort();
		CLevel.baf = this;
		// The tables of the file are used while its cells are read, as a saved game uses its own.
		int[][] OldItems = m_Game.aqc;
		int[] OldMobs = m_Game.aqe;
		LoadNames(Fp);
		ayv = Fp.ReadShort();
		ayw = Fp.ReadShort();
		ayz = Fp.ReadShort();
		d = Fp.ReadShort();
		ayx = Fp.ReadInt();
		azg = Map.GetEnv(Fp.ReadString());
		azf = new CLocation(Fp);
		azf.bej = aza;
		int NbPath = Fp.ReadShort();
		for (int i = 0; i < NbPath; i++)
		{
			CPath Path = new CPath(Fp.ReadString());
			Path.Drawing = Fp.ReadBool();
			int NbPoint = Fp.ReadShort();
			for (int j = 0; j < NbPoint; j++)
			{
				CLocation Loc = new CLocation(Fp);
				CPath.Z Point = new CPath.Z(aza, Loc.a, Loc.B, Loc.bek, Fp.ReadInt());
				Path.bxe.AddEnd(Point);
			}
			azh.AddEnd(Path);
		}
		azb = new CLevel.m[ayv * ayw];
		CreateRoot();
		for (int i = 0; i < azb.Length; i++)
		{
			if (!Fp.ReadBool())
				continue;
			CLevel.m Cell = azb[i] = new CLevel.m();
			Cell.CreateArrays();
			CLevel.bae = (short)(i / ayw + ayz);
			CLevel.H = (short)(i % ayw + d);
			Cell.LoadData(Fp, this, i / ayw, i % ayw, FromSave);
		}
		// Mob groups are made once every cell exists: they stand on cells and look around.
		for (int i = 0; i < azb.Length; i++)
		{
			if (azb[i] != null && azb[i].m_LoadedGroup != null)
			{
				azb[i].LoadMobGroup(this, i / ayw, i % ayw);
			}
		}
		CTooFile.Close(ref Fp);
		// Generators made to run from the start do so (a saved game restarts its own).
		if (!FromSave)
		{
			foreach (CLevel.m Cell in azb)
			{
				CLevel.J Generator = Cell != null ? Cell.bds as CLevel.J : null;
				if (Generator != null && Generator.m_AutoActivation)
					Generator.Activate();
			}
		}
		m_Game.aqc = OldItems;
		m_Game.aqe = OldMobs;
		if (Map.m_PartyStart.bej == aza)
			Map.SetPartyStart(aza, azf.a, azf.B, azf.bek);
		if (Finalize)
		{
			PreFinalizeCells();
			FinalizeAll(true, true, FromSave);
		}
	}

	////////////////////////////////////
	/// Name tables of the level file
	///
	// Environment numbers of the file, in the map's numbering.
	internal int[] m_Envs;
	// Item numbers of the file (by item group) and mob numbers, in the database's numbering.
	internal int[][] m_ItemIndex;
	internal int[] m_MobIndex;

	void SaveNames(CTooFile Fp)
	{
		Fp.WriteShort(CMap.s_Envs.Length);
		foreach (CEnv Env in CMap.s_Envs)
			Fp.WriteString(Env.mName);
		Fp.WriteShort(CGame.ajd.arf.Length);
		foreach (CItemDesc[] Group in CGame.ajd.arf)
		{
			Fp.WriteShort(Group.Length);
			foreach (CItemDesc Desc in Group)
				Fp.WriteString(Desc.axu);
		}
		Fp.WriteShort(CGame.ajd.aqz.Length);
		foreach (CMobDesc Desc in CGame.ajd.aqz)
			Fp.WriteString(Desc.bsl);
	}

	/// <summary>
	/// Maps the numbers of the file to the current ones by name; a name that no longer exists
	/// maps to the first entry of its table, with a warning.
	/// </summary>
	void LoadNames(CTooFile Fp)
	{
		m_Envs = new int[Fp.ReadShort()];
		for (int i = 0; i < m_Envs.Length; i++)
		{
			string Name = Fp.ReadString();
			m_Envs[i] = 0;
			for (int j = 0; j < CMap.s_Envs.Length; j++)
			{
				if (CMap.s_Envs[j].mName == Name)
				{
					m_Envs[i] = j;
					break;
				}
			}
		}
		int NbGroup = Fp.ReadShort();
		m_ItemIndex = new int[NbGroup][];
		for (int i = 0; i < NbGroup; i++)
		{
			m_ItemIndex[i] = new int[Fp.ReadShort()];
			for (int j = 0; j < m_ItemIndex[i].Length; j++)
			{
				CItemDesc Desc = CGame.ajd.GetItem((CItemDesc.Z)i, Fp.ReadString(), azd, false);
				m_ItemIndex[i][j] = Desc.axw;
			}
		}
		m_MobIndex = new int[Fp.ReadShort()];
		for (int i = 0; i < m_MobIndex.Length; i++)
		{
			CMobDesc Desc = CGame.ajd.GetMob(Fp.ReadString());
			m_MobIndex[i] = Desc != null ? Desc.bsp : 0;
		}
		m_Game.aqc = m_ItemIndex;
		m_Game.aqe = m_MobIndex;
	}

	internal int GetFileEnv(int Env)
	{
		return m_Envs[Env];
	}

	////////////////////////////////////
	/// Saved game chunks
	///
	/// <summary>
	/// Pass 0: what the player changed on the level (map flags, notes, dead groups) and, per cell,
	/// its switches, fields and items. Pass 1: the mob groups, per cell they stand on.
	/// </summary>
	internal void Save(CTooFile Fp, int Pass)
	{
		CLevel.baf = this;
		if (Pass == 0)
		{
			Fp.WriteBool(azn);
			Fp.WriteBool(azo);
			Fp.WriteBool(azp);
			Fp.WriteBool(m_Visited);
			Fp.WriteShort(azj.Count);
			foreach (CLevel.z Note in azj)
			{
				Fp.WriteString(Note.A);
				Fp.WriteFloat(Note.bec.x);
				Fp.WriteFloat(Note.bec.y);
				Fp.WriteFloat(Note.bed.r);
				Fp.WriteFloat(Note.bed.g);
				Fp.WriteFloat(Note.bed.b);
				Fp.WriteFloat(Note.bed.a);
				Fp.WriteBool(Note.bef);
			}
			Fp.WriteShort(azi.Count);
			foreach (CLocation Dead in azi)
				Dead.Save(Fp);
		}
		for (int i = 0; i < azb.Length; i++)
		{
			CLevel.m Cell = azb[i];
			if (!Valid(Cell) || (Pass == 1 && Cell.bdz == null))
				continue;
			CLevel.bae = (short)(i / ayw + ayz);
			CLevel.H = (short)(i % ayw + d);
			m_Game.WriteChunk(Fp, CGame.EChunk.Cell, Cell, Pass);
		}
	}

	/// <summary>
	/// EndPos is the end of the level's chunk: the cell chunks run up to it.
	/// </summary>
	internal void Load(CTooFile Fp, int Pass, long EndPos)
	{
		CLevel.baf = this;
		if (Pass == 0)
		{
			azn = Fp.ReadBool();
			azo = Fp.ReadBool();
			azp = Fp.ReadBool();
			m_Visited = Fp.ReadBool();
			azj.Clear();
			int NbNote = Fp.ReadShort();
			for (int i = 0; i < NbNote; i++)
			{
				string Text = Fp.ReadString();
				Vector2 Pos = new Vector2(Fp.ReadFloat(), Fp.ReadFloat());
				Color Col = new Color(Fp.ReadFloat(), Fp.ReadFloat(), Fp.ReadFloat(), Fp.ReadFloat());
				CLevel.z Note = new CLevel.z(Pos, Col);
				Note.A = Text;
				Note.bef = Fp.ReadBool();
				azj.AddEnd(Note);
			}
			azi.Clear();
			int NbDead = Fp.ReadShort();
			for (int i = 0; i < NbDead; i++)
				azi.AddEnd(new CLocation(Fp));
		}
		while (Fp.GetPosition() < EndPos)
			m_Game.LoadChunk(Fp, CGame.EChunk.Cell, null, this, CGame.EChunk.None, Pass);
	}

	////////////////////////////////////
	/// Cells
	///
	/// <summary>
	/// Row and Col are the level's own (0 is its first row and column).
	/// </summary>
	internal CLevel.m GetCell(int Row, int Col)
	{
		if (Row < 0 || Row >= ayv || Col < 0 || Col >= ayw)
			return null;
		return azb[Row * ayw + Col];
	}

	/// <summary>
	/// Loc is absolute.
	/// </summary>
	internal CLevel.m GetCell(CLocation Loc)
	{
		return GetCell(Loc.a - ayz, Loc.B - d);
	}

	/// <summary>
	/// The cell of Level at the place of this level's cell (Row, Col).
	/// </summary>
	internal CLevel.m GetCell(CLevel Level, int Row, int Col)
	{
		return Level.GetCell(Row + ayz - Level.ayz, Col + d - Level.d);
	}

	CLevel.m NewCell(int Row, int Col)
	{
		CLevel.m Cell = new CLevel.m();
		Cell.CreateArrays();
		Cell.bdl = CLevel.m.n.a;
		azb[Row * ayw + Col] = Cell;
		return Cell;
	}

	/// <summary>
	/// Paints one layer of a cell (Row, Col of the level). Floors, ceilings and fields take
	/// AssetNum 0 for none; walls, corners and props take -1 for none and 0 for automatic. Asset
	/// numbers are the asset's place in environment EnvNum plus one. Wall is the side (walls,
	/// props, slopes) or the place in the cell (corners). Mode a paints, A paints again what the
	/// cell holds, B rebuilds the cell from its data (a pasted cell).
	/// </summary>
	internal void SetCell(int Row, int Col, CEnv.p EnvType, int EnvNum, int AssetNum, int Wall, global::b.Y Mode)
	{
		if (Row < 0 || Row >= ayv || Col < 0 || Col >= ayw)
			return;
		azq = true;
		CLevel.m Cell = azb[Row * ayw + Col];
		// A paint in the editor is undone to the cell's state before it (a pasted cell's rebuild, B, is not).
		if (Mode == global::b.Y.a && m_Game.aks)
			m_Game.amu.AddUndo(this, Row, Col, Cell);
		if (Mode == global::b.Y.B)
		{
			if (Valid(Cell))
			{
				UpdateAutoWalls(Row, Col);
				RebuildAround(Row, Col);
			}
			else
			{
				RemoveCell(Row, Col);
			}
			return;
		}
		CEnv Env = GetEnv(EnvNum);
		string AssetName = AssetNum > 0 ? Env.GetCleanName(EnvType, AssetNum - 1) : null;
		switch (EnvType)
		{
		case CEnv.p.A:
			if (AssetNum <= 0)
			{
				RemoveCell(Row, Col);
				return;
			}
			if (!Valid(Cell))
				Cell = NewCell(Row, Col);
			Cell.bdm.A = (sbyte)EnvNum;
			Cell.bdm.bat = (short)(AssetNum - 1);
			Cell.SetType(GetCellTypeFromName(AssetName));
			if (Cell.m_Sloped && Wall < 4)
				Cell.bdv = (global::b.v)Wall;
			UpdateAutoWalls(Row, Col);
			break;
		case CEnv.p.a:
			if (!Valid(Cell))
				return;
			Cell.a.A = (sbyte)EnvNum;
			Cell.a.bat = (short)(AssetNum - 1);
			break;
		case CEnv.p.B:
			if (!Valid(Cell) || Wall >= 4)
				return;
			SetWall(Cell, Row, Col, Wall, EnvNum, AssetNum, AssetName, Mode);
			break;
		case CEnv.p.b:
			if (!Valid(Cell) || Wall >= Cell.bdo.Length)
				return;
			{
				CLevel.f Corner = Cell.bdo[Wall];
				Corner.A = AssetNum == 0;
				Corner.bbi.A = (sbyte)EnvNum;
				Corner.bbi.bat = (short)(AssetNum > 0 ? AssetNum - 1 : -1);
				Corner.bbh = AssetNum > 0 ? GetCornerTypeFromName(AssetName) : CLevel.f.G.A;
			}
			break;
		case CEnv.p.C:
			if (!Valid(Cell) || Wall >= 4)
				return;
			{
				CLevel.e WallData = Cell.bdn[Wall];
				WallData.bax.m_Auto = AssetNum == 0;
				WallData.bax.bas.A = (sbyte)EnvNum;
				WallData.bax.bas.bat = (short)(AssetNum > 0 ? AssetNum - 1 : -1);
				WallData.bax.bar = AssetNum > 0 ? GetPropTypeFromName(AssetName) : CLevel.c.D.A;
				WallData.bax.m_Flags = (AssetName != null && (AssetName.Contains("Window") || AssetName.Contains("Opening"))) ? CLevel.c.d.a : (CLevel.c.d)0;
				if (WallData.bax.Triggering(false, new CSwitchTarget()))
				{
					if (WallData.baz == null || Mode == global::b.Y.a)
						WallData.baz = NewSwitchTarget(WallData.bax.bar);
				}
				else if (!WallData.Triggering(false))
				{
					WallData.baz = null;
				}
			}
			break;
		case CEnv.p.c:
			if (!Valid(Cell))
				return;
			SetField(Cell, Row, Col, EnvNum, AssetNum, AssetName, Wall);
			break;
		}
		if (m_Finalized)
			RebuildAround(Row, Col);
	}

	/// <summary>
	/// The switch target of a new switch; one that needs an item takes the editor's item.
	/// </summary>
	CSwitchTarget NewSwitchTarget(CLevel.c.D Prop)
	{
		CSwitchTarget Target = new CSwitchTarget();
		if (IsTriggeredByItem(Prop) && m_Game != null && m_Game.amu != null)
			m_Game.amu.SetTargetItem(Target, Prop == CLevel.c.D.C);
		return Target;
	}

	void SetWall(CLevel.m Cell, int Row, int Col, int Wall, int EnvNum, int AssetNum, string AssetName, global::b.Y Mode)
	{
		CLevel.e WallData = Cell.bdn[Wall];
		// Painted again (its overlays changed): an automatic wall stays so, an empty one stays
		// empty, another takes the asset and keeps its kind, door and switch.
		if (Mode == global::b.Y.A)
		{
			if (AssetNum == 0)
			{
				WallData.A = true;
				UpdateAutoWalls(Row, Col);
			}
			else if (WallData.bav != CLevel.e.F.a)
			{
				WallData.baw.A = (sbyte)EnvNum;
				WallData.baw.bat = (short)(AssetNum - 1);
			}
			return;
		}
		WallData.baw.A = (sbyte)EnvNum;
		if (AssetNum == 0)
		{
			WallData.A = true;
			UpdateAutoWalls(Row, Col);
		}
		else if (AssetNum < 0)
		{
			WallData.A = false;
			WallData.bav = CLevel.e.F.a;
			WallData.baw.bat = -1;
		}
		else
		{
			WallData.A = false;
			WallData.baw.bat = (short)(AssetNum - 1);
			WallData.bav = GetWallTypeFromName(AssetName);
		}
		if (CLevel.IsDoor(WallData.GetType(), true))
		{
			WallData.bay = new CLevel.E();
			WallData.bay.bbd = WallData.baw;
			WallData.bay.m_Solid = true;
			if (m_Game != null && m_Game.amu != null)
				WallData.bay.bbc = Mathf.Max(1, m_Game.amu.ae);
		}
		else
		{
			WallData.bay = null;
		}
		if (WallData.GetType() == CLevel.e.F.B)
			WallData.m_NextLevel = FindLevelBehind(Cell, Row + ayz, Col + d, (global::b.v)Wall);
		// A door the editor marks as a switch opens itself and its targets when clicked.
		if (WallData.GetType() == CLevel.e.F.D && m_Game != null && m_Game.amu != null && m_Game.amu.bki)
		{
			if (WallData.baz == null)
				WallData.baz = new CSwitchTarget();
		}
		else if (!WallData.bax.Triggering(false, WallData.baz ?? new CSwitchTarget()))
		{
			WallData.baz = null;
		}
	}

	/// <summary>
	/// A new field of the kind its asset stands for, set up with the editor's current field
	/// settings when the editor runs.
	/// </summary>
	void SetField(CLevel.m Cell, int Row, int Col, int EnvNum, int AssetNum, string AssetName, int Wall)
	{
		if (Cell.bds != null)
			RemoveField(Cell);
		if (AssetNum <= 0)
			return;
		CLevel.g Field = CLevel.g.New(GetFieldTypeFromName(AssetName));
		if (Field == null)
			return;
		Field.A.A = (sbyte)EnvNum;
		Field.A.bat = (short)(AssetNum - 1);
		Field.bbd = Field.A;
		Cell.bds = Field;
		Field.InitNew(this, Cell, Row + ayz, Col + d);
		CMapEditor Editor = m_Game != null ? m_Game.amu : null;
		if (Editor != null)
			Field.SetFromEditor(this, Editor);
	}

	void RemoveField(CLevel.m Cell)
	{
		CLevel.J Generator = Cell.bds as CLevel.J;
		if (Generator != null && m_Game != null && m_Game.m_GeneratorList != null)
			m_Game.RemoveGenerator(Generator);
		Cell.bds.Destroy3dObj();
		Cell.bds = null;
	}

	void RemoveCell(int Row, int Col)
	{
		CLevel.m Cell = azb[Row * ayw + Col];
		if (Cell == null)
			return;
		Cell.Uninit();
		azb[Row * ayw + Col] = null;
		UpdateAutoWalls(Row, Col);
		if (m_Finalized)
			RebuildAround(Row, Col);
	}

	/// <summary>
	/// Automatic walls are solid where the cell beside is missing and open elsewhere; this sets
	/// them for the cell and its four neighbours.
	/// </summary>
	void UpdateAutoWalls(int Row, int Col)
	{
		for (int i = -1; i < 4; i++)
		{
			int R = Row, C = Col;
			if (i >= 0)
			{
				Vector3 Dir = GetDir((global::b.v)i);
				R += (int)Dir.z;
				C += (int)Dir.x;
			}
			CLevel.m Cell = GetCell(R, C);
			if (!Valid(Cell))
				continue;
			for (int w = 0; w < 4; w++)
			{
				CLevel.e WallData = Cell.bdn[w];
				if (!WallData.A)
					continue;
				Vector3 Dir = GetDir((global::b.v)w);
				bool Open = Valid(GetCell(R + (int)Dir.z, C + (int)Dir.x));
				WallData.bav = Open ? CLevel.e.F.a : CLevel.e.F.b;
				WallData.baw.bat = (short)(Open ? -1 : 0);
				WallData.bay = null;
			}
		}
	}

	/// <summary>
	/// Builds again the 3D objects of a cell and of its neighbours, whose walls may have changed.
	/// </summary>
	void RebuildAround(int Row, int Col)
	{
		if (!m_Finalized)
			return;
		for (int i = -1; i < 4; i++)
		{
			int R = Row, C = Col;
			if (i >= 0)
			{
				Vector3 Dir = GetDir((global::b.v)i);
				R += (int)Dir.z;
				C += (int)Dir.x;
			}
			CLevel.m Cell = GetCell(R, C);
			if (Valid(Cell))
				BuildCell(Cell, R, C);
		}
	}

	/// <summary>
	/// Places a mob group (or takes the one there away, AssetNum 0): Nb mobs of the kind
	/// AssetNum - 1 at level MobLevel, facing Dir, roaming up to RoamDist cells and RoamLevel
	/// levels away, on path PathNum when they patrol.
	/// </summary>
	internal void SetMob(int Row, int Col, CEnv.p EnvType, int MobLevel, int Nb, int AssetNum, global::b.v Dir, CMobGroup.e Behavior, int RoamDist, int RoamLevel, int PathNum, bool RandomLoot)
	{
		CLevel.m Cell = GetCell(Row, Col);
		if (!Valid(Cell))
			return;
		azq = true;
		if (Cell.bdz != null)
		{
			Cell.bdz.Uninit();
			Cell.bdz = null;
		}
		if (AssetNum <= 0)
			return;
		CMobGroup Group = new CMobGroup(this, Cell, Row + ayz, Col + d, Dir, RandomLoot, AssetNum - 1, Mathf.Max(1, Nb), MobLevel, Behavior);
		Cell.bdz = Group;
		Group.b = RoamDist;
		Group.C = RoamLevel;
		if (Behavior == CMobGroup.e.B && PathNum >= 0)
			Group.SetPath(PathNum, this, true);
	}

	internal CItem AddItem(int Row, int Col, global::b.W Corner, CItemDesc.Z Type, int AssetNum, int ItemLevel, CItemDesc.cb Quality, short SubId)
	{
		CLevel.m Cell = GetCell(Row, Col);
		if (!Valid(Cell))
			return null;
		azq = true;
		return CItem.New(CGame.ajd.arf[(int)Type][AssetNum], ItemLevel, Quality, SubId, aza, Row + ayz, Col + d, Cell, Corner);
	}

	/// <summary>
	/// The first sub id from Start that no item of Desc in the dungeon uses (keys open the doors
	/// of their own sub id).
	/// </summary>
	internal int FindFirstAvailableSubId(CItemDesc Desc, int Start)
	{
		for (int SubId = Start; ; SubId++)
		{
			bool Used = false;
			for (int l = 0; l < Map.m_NbLevel && !Used; l++)
			{
				foreach (CLevel.m Cell in Map.m_Levels[l].azb)
				{
					if (!Valid(Cell) || Cell.bdp == null)
						continue;
					foreach (CItem Item in Cell.bdp)
					{
						if (Item.axi == Desc && Item.GetSubId() == SubId)
						{
							Used = true;
							break;
						}
					}
					if (Used)
						break;
				}
			}
			if (!Used)
				return SubId;
		}
	}

	internal CMobGroup FindMobGroupFromStartLocation(CLocation Loc)
	{
		foreach (CLevel.m Cell in azb)
		{
			if (Cell != null && Cell.bdz != null && Cell.bdz.bul != null && Cell.bdz.bul.SameThan(Loc, false))
				return Cell.bdz;
		}
		return null;
	}

	/// <summary>
	/// The cell beside (Row, Col of the level) on this level, and its position.
	/// </summary>
	internal CLevel.m GetNextCell(int Row, int Col, global::b.v Dir, out Vector3 Pos)
	{
		Vector3 Delta = GetDir(Dir);
		Row += (int)Delta.z;
		Col += (int)Delta.x;
		Pos = GetPos(Row + ayz, Col + d);
		return GetCell(Row, Col);
	}

	/// <summary>
	/// The cell seen through the wall Loc.bek of Cell (at Loc), on the level behind a level-link
	/// wall; null when that wall can't be seen through in Mode or no cell is there.
	/// </summary>
	internal CLevel.m GetNextVisibleCell(CLevel.m Cell, CLocation Loc, out CLevel Level, global::b.y Mode)
	{
		Level = this;
		if ((int)Loc.bek >= 4 || !Cell.bdn[(int)Loc.bek].SeeThrough(Mode))
			return null;
		if (Cell.bdn[(int)Loc.bek].GetType() == CLevel.e.F.B)
		{
			Level = Cell.GetNextLevel(Loc.bek);
			if (Level == null)
			{
				Level = this;
				return null;
			}
		}
		Vector3 Dir = GetDir(Loc.bek);
		CLevel.m Next = Level.GetCell(Loc.a + (int)Dir.z - Level.ayz, Loc.B + (int)Dir.x - Level.d);
		return Valid(Next) ? Next : null;
	}

	internal CLevel.m GetNextVisibleCell(CLevel.m Cell, CLocation Loc, global::b.y Mode)
	{
		return GetNextVisibleCell(Cell, Loc, out _, Mode);
	}

	/// <summary>
	/// One step of a line of sight: from Cell into the cell (Row, Col, absolute) beside it in Dir;
	/// null when a wall on either side stops the sight. Level follows level-link walls.
	/// </summary>
	internal CLevel.m GetNextGlobalVisibleCell(CLevel.m Cell, int Row, int Col, global::b.v Dir, ref CLevel Level)
	{
		CLevel.e WallData = Cell.bdn[(int)Dir];
		if (!WallData.SeeThrough(global::b.y.a))
			return null;
		CLevel Next = Level;
		if (WallData.GetType() == CLevel.e.F.B)
		{
			Next = Cell.GetNextLevel(Dir);
			if (Next == null)
				return null;
		}
		CLevel.m NextCell = Next.GetCell(Row - Next.ayz, Col - Next.d);
		if (!Valid(NextCell) || !NextCell.bdn[(int)GetOppositeWall(Dir)].SeeThrough(global::b.y.a))
			return null;
		Level = Next;
		return NextCell;
	}

	/// <summary>
	/// The whole map of the level is known (a second map key).
	/// </summary>
	internal void SetAllAutoMapped()
	{
		azp = true;
	}

	/// <summary>
	/// Cells moved in the editor from the zone at From to the zone at To (the pasted cells carry
	/// m_InPasteZone): the level's references into the old zone now point into the new one.
	/// CheckOutsideReference: references held outside the pasted cells too.
	/// </summary>
	internal void ZoneMoved(CLocation From, CLocation To, bool CheckOutsideReference)
	{
		int DeltaRow = To.a - From.a;
		int DeltaCol = To.B - From.B;
		CLevel ToLevel = Map.GetLevel(To.bej);
		ForEachLocation((CLocation Loc, CLevel.m Holder) => {
			if (Loc.bej != From.bej || (!CheckOutsideReference && (Holder == null || !Holder.m_InPasteZone)))
				return;
			CLevel.m Dest = ToLevel.GetCell(Loc.a + DeltaRow - ToLevel.ayz, Loc.B + DeltaCol - ToLevel.d);
			if (Dest != null && Dest.m_InPasteZone)
			{
				Loc.bej = To.bej;
				Loc.a += DeltaRow;
				Loc.B += DeltaCol;
			}
		});
	}

	/// <summary>
	/// Every location the level holds (switch targets, teleporter targets, paths, mob groups,
	/// items, party start, dead groups), with the cell holding it when there is one.
	/// </summary>
	void ForEachLocation(Action<CLocation, CLevel.m> Do)
	{
		Do(azf, null);
		foreach (CLocation Dead in azi)
			Do(Dead, null);
		foreach (CPath Path in azh)
		{
			foreach (CPath.Z Point in Path.bxe)
				Do(Point, null);
		}
		foreach (CLevel.m Cell in azb)
		{
			if (!Valid(Cell))
				continue;
			foreach (CSwitchTarget Target in Cell.GetAllSwitchTargets())
			{
				foreach (CSwitchLocation Loc in Target)
					Do(Loc, Cell);
			}
			CLevel.i Teleporter = Cell.bds as CLevel.i;
			if (Teleporter != null && Teleporter.A != null)
				Do(Teleporter.A, Cell);
			CLevel.l Lift = Cell.bds as CLevel.l;
			if (Lift != null && Lift.bbe != null)
				Do(Lift.bbe, Cell);
			if (Cell.bdz != null)
			{
				Do(Cell.bdz.bul, Cell);
				Do(Cell.bdz.aso, Cell);
				Do(Cell.bdz.asp, Cell);
			}
			if (Cell.bdp != null)
			{
				foreach (CItem Item in Cell.bdp)
				{
					if (Item.axo != null)
						Do(Item.axo, Cell);
				}
			}
		}
	}

	/// <summary>
	/// The level numbers the level holds (levels above and below its cells, behind its level-link
	/// walls), to be changed when levels are inserted or moved.
	/// </summary>
	void ForEachLevelLink(Func<int, int> Change)
	{
		foreach (CLevel.m Cell in azb)
		{
			if (!Valid(Cell))
				continue;
			if (Cell.B != NoLevel)
				Cell.B = Change(Cell.B);
			if (Cell.bdy != NoLevel)
				Cell.bdy = Change(Cell.bdy);
			foreach (CLevel.e WallData in Cell.bdn)
			{
				if (WallData.m_NextLevel != NoLevel)
					WallData.m_NextLevel = Change(WallData.m_NextLevel);
			}
		}
	}

	////////////////////////////////////
	/// Size and position
	///
	/// <summary>
	/// The used extent of the level (first and last rows and columns holding a cell, absolute),
	/// for the editor; Finalize also builds the level's 3D objects.
	/// </summary>
	internal void CalculateExtents(bool Finalize)
	{
		m_FirstUsedRow = m_FirstUsedCol = int.MaxValue;
		m_LastUsedRow = m_LastUsedCol = int.MinValue;
		for (int Row = 0; Row < ayv; Row++)
		{
			for (int Col = 0; Col < ayw; Col++)
			{
				if (!Valid(azb[Row * ayw + Col]))
					continue;
				m_FirstUsedRow = Mathf.Min(m_FirstUsedRow, Row + ayz);
				m_LastUsedRow = Mathf.Max(m_LastUsedRow, Row + ayz);
				m_FirstUsedCol = Mathf.Min(m_FirstUsedCol, Col + d);
				m_LastUsedCol = Mathf.Max(m_LastUsedCol, Col + d);
			}
		}
		if (Finalize)
			FinalizeAll(true, true, false);
	}
	int m_FirstUsedRow, m_FirstUsedCol, m_LastUsedRow, m_LastUsedCol;

	/// <summary>
	/// True when the new bounds (absolute, first and last rows and columns) leave cells out.
	/// </summary>
	internal bool Cropping(int FirstRow, int FirstCol, int LastRow, int LastCol)
	{
		CalculateExtents(false);
		if (m_FirstUsedRow > m_LastUsedRow)
			return false;
		return m_FirstUsedRow < FirstRow || m_FirstUsedCol < FirstCol || m_LastUsedRow > LastRow || m_LastUsedCol > LastCol;
	}

	/// <summary>
	/// The smallest bounds holding every cell (absolute); the level's own ones when it is empty.
	/// </summary>
	internal void GetAutoCropping(ref int FirstRow, ref int FirstCol, ref int LastRow, ref int LastCol)
	{
		CalculateExtents(false);
		if (m_FirstUsedRow > m_LastUsedRow)
		{
			FirstRow = ayz;
			FirstCol = d;
			LastRow = ayz + ayv - 1;
			LastCol = d + ayw - 1;
			return;
		}
		FirstRow = m_FirstUsedRow;
		FirstCol = m_FirstUsedCol;
		LastRow = m_LastUsedRow;
		LastCol = m_LastUsedCol;
	}

	/// <summary>
	/// New bounds (absolute, first and last rows and columns): cells keep their place in the
	/// world, those outside are dropped.
	/// </summary>
	internal void Resize(int FirstRow, int FirstCol, int LastRow, int LastCol)
	{
		int NbRows = LastRow - FirstRow + 1;
		int NbCols = LastCol - FirstCol + 1;
		CLevel.m[] Cells = new CLevel.m[NbRows * NbCols];
		for (int Row = 0; Row < ayv; Row++)
		{
			for (int Col = 0; Col < ayw; Col++)
			{
				CLevel.m Cell = azb[Row * ayw + Col];
				if (Cell == null)
					continue;
				int NewRow = Row + ayz - FirstRow, NewCol = Col + d - FirstCol;
				if (NewRow >= 0 && NewRow < NbRows && NewCol >= 0 && NewCol < NbCols)
					Cells[NewRow * NbCols + NewCol] = Cell;
				else
					Cell.Uninit();
			}
		}
		azb = Cells;
		ayv = NbRows;
		ayw = NbCols;
		ayz = FirstRow;
		d = FirstCol;
		azq = true;
		for (int Row = 0; Row < ayv; Row++)
		{
			for (int Col = 0; Col < ayw; Col++)
			{
				if (Valid(azb[Row * ayw + Col]))
					UpdateAutoWalls(Row, Col);
			}
		}
		SetParentPos();
		if (m_Finalized)
		{
			m_Finalized = false;
			FinalizeAll(true, true, false);
		}
	}

	/// <summary>
	/// Level Num moved by (DeltaRow, DeltaCol): the places this level holds on it move along, its
	/// party start too (the map's one with it). For the moved level itself, true when it has cells
	/// linked to other levels above or below, whose links need the pits applied again (MovePits).
	/// </summary>
	internal bool MoveLevel(int Num, int DeltaRow, int DeltaCol)
	{
		azq = true;
		ForEachLocation((CLocation Loc, CLevel.m Holder) => {
			if (Loc.bej == Num)
			{
				Loc.a += DeltaRow;
				Loc.B += DeltaCol;
			}
		});
		if (Num != aza)
			return false;
		if (Map.m_PartyStart.bej == aza)
			Map.m_PartyStart.Set(azf);
		foreach (CLevel.m Cell in azb)
		{
			if (Valid(Cell) && (Cell.B != NoLevel || Cell.bdy != NoLevel))
				return true;
		}
		return false;
	}

	/// <summary>
	/// The level was moved by (DeltaRow, DeltaCol): with Apply, the links between levels (pits,
	/// openings, passages) are worked out again for the whole dungeon.
	/// </summary>
	internal void MovePits(int DeltaRow, int DeltaCol, bool Apply)
	{
		if (!Apply)
			return;
		for (int i = 0; i < Map.m_NbLevel; i++)
			Map.m_Levels[i].PreFinalizeCells();
	}

	/// <summary>
	/// A level was inserted at Num: the level numbers from Num on that this level holds go up.
	/// </summary>
	internal void ReorderLevel(int Num)
	{
		// The new level (called once) moves the party start along with the level it is on.
		if (aza == Num)
		{
			if (Map.m_PartyStart.bej >= Num)
				Map.m_PartyStart.bej++;
			return;
		}
		ForEachLocation((CLocation Loc, CLevel.m Holder) => {
			if (Loc.bej >= Num)
				Loc.bej++;
		});
		ForEachLevelLink(Level => Level >= Num ? Level + 1 : Level);
		azf.bej = aza;
	}

	internal void SetParentName()
	{
		if (azc != null)
			azc.name = "Level" + (aza + 1).ToString("00");
	}

	/// <summary>
	/// The level's root sits at its first cell, at its base height.
	/// </summary>
	internal void SetParentPos()
	{
		if (azc != null)
			azc.transform.position = new Vector3(GetStartX(), ayx, GetStartZ());
	}

	internal float GetStartX()
	{
		return d * CellSize;
	}

	internal float GetStartZ()
	{
		return ayz * CellSize;
	}

	/// <summary>
	/// Centre of the cell (Row, Col, absolute) at the level's base height.
	/// </summary>
	internal Vector3 GetPos(int Row, int Col)
	{
		return new Vector3((Col + 0.5f) * CellSize, ayx, (Row + 0.5f) * CellSize);
	}

	/// <summary>
	/// Centre of the cell (Row, Col of the level) on its floor.
	/// </summary>
	internal Vector3 GetExactCellPos(int Row, int Col)
	{
		Vector3 Pos = GetPos(Row + ayz, Col + d);
		CLevel.m Cell = GetCell(Row, Col);
		if (Valid(Cell))
			Pos.y += GetExactHeight(Cell, global::b.W.E);
		return Pos;
	}

	/// <summary>
	/// Environment Num of the map; 0 ("LevelDefault") is the level's own.
	/// </summary>
	internal CEnv GetEnv(int Num)
	{
		if (Num == 0)
			return azg;
		return Map.GetEnv(Num);
	}

	////////////////////////////////////
	/// Heights
	///
	/// Heights "exact" are from the level's base, "relative" from the cell's floor (bdt), "world"
	/// are absolute. A sloped floor rises by its slope height toward bdv and lies at bdt there.
	/// A sloped ceiling rises toward bdw the same way.
	///
	static float SlopeCoeff(global::b.v SlopeDir, Vector3 DeltaPos)
	{
		// Where the point lies along the slope: 0 on the low side, 1 on the high side.
		Vector3 Dir = GetDir(SlopeDir);
		return Mathf.Clamp01(0.5f + Vector3.Dot(Dir, DeltaPos) / CellSize);
	}

	float FloorSlope(CLevel.m Cell, Vector3 DeltaPos)
	{
		if (!Cell.m_Sloped || (int)Cell.bdv >= 4)
			return 0f;
		float Height = GetSlopeHeight(Cell);
		return Height * (SlopeCoeff(Cell.bdv, DeltaPos) - 1f);
	}

	float CeilingSlope(CLevel.m Cell, Vector3 DeltaPos)
	{
		if ((int)Cell.bdw >= 4 || Cell.a.bat < 0)
			return 0f;
		float Height = GetEnv(Cell.a.A).GetSlope(CEnv.p.a, Cell.a.bat).mHeight;
		return Height * SlopeCoeff(Cell.bdw, DeltaPos);
	}

	static Vector3 GetDeltaPos(global::b.v Wall, float Coeff)
	{
		if ((int)Wall >= 4)
			return Vector3.zero;
		return GetDir(Wall) * (CellSize * 0.5f * Coeff);
	}

	static Vector3 GetDeltaPos(global::b.W Corner)
	{
		return GetDir(Corner) * (CellSize * 0.5f);
	}

	internal float GetExactHeight(CLevel.m Cell, global::b.v Wall)
	{
		return Cell.bdt + GetRelativeHeight(Cell, Wall, 1f);
	}

	internal float GetExactHeight(CLevel.m Cell, global::b.W Corner)
	{
		return Cell.bdt + GetRelativeHeight(Cell, Corner);
	}

	internal float GetExactCeilingHeight(CLevel.m Cell, global::b.v Wall = global::b.v.C, float Coeff = 1f)
	{
		return Cell.bdt + Cell.bdu + CeilingSlope(Cell, GetDeltaPos(Wall, Coeff));
	}

	internal float GetExactCeilingHeight(CLevel.m Cell, global::b.W Corner)
	{
		return Cell.bdt + GetRelativeCeilingHeight(Cell, Corner);
	}

	internal float GetRelativeHeight(CLevel.m Cell)
	{
		return FloorSlope(Cell, Vector3.zero);
	}

	internal float GetRelativeHeight(CLevel.m Cell, global::b.W Corner)
	{
		return FloorSlope(Cell, GetDeltaPos(Corner));
	}

	/// <summary>
	/// DeltaPos is from the cell's centre.
	/// </summary>
	internal float GetRelativeHeight(CLevel.m Cell, Vector3 DeltaPos)
	{
		return FloorSlope(Cell, DeltaPos);
	}

	/// <summary>
	/// At Coeff of the way from the centre (0) to the side Wall (1).
	/// </summary>
	internal float GetRelativeHeight(CLevel.m Cell, global::b.v Wall, float Coeff)
	{
		return FloorSlope(Cell, GetDeltaPos(Wall, Coeff));
	}

	internal float GetRelativeCeilingHeight(CLevel.m Cell, global::b.W Corner)
	{
		return Cell.bdu + CeilingSlope(Cell, GetDeltaPos(Corner));
	}

	internal float GetRelativeCeilingHeight(CLevel.m Cell, Vector3 DeltaPos)
	{
		return Cell.bdu + CeilingSlope(Cell, DeltaPos);
	}

	internal float GetWorldHeight(CLevel.m Cell, global::b.v Wall)
	{
		return ayx + GetExactHeight(Cell, Wall);
	}

	internal float GetWorldHeight(CLevel.m Cell, global::b.W Corner)
	{
		return ayx + GetExactHeight(Cell, Corner);
	}

	internal float GetWorldCeilingHeight(CLevel.m Cell, global::b.v Wall)
	{
		return ayx + GetExactCeilingHeight(Cell, Wall, 1f);
	}

	/// <summary>
	/// A height given from Level's base, from this level's base.
	/// </summary>
	internal float GetLocalHeight(float Height, CLevel Level)
	{
		return Height + Level.ayx - ayx;
	}

	internal CEnv.CSlope GetSlope(CLevel.m Cell)
	{
		return GetEnv(Cell.bdm.A).GetSlope(CEnv.p.A, Cell.bdm.bat);
	}

	internal float GetSlopeHeight(CLevel.m Cell)
	{
		if (!Cell.m_Sloped)
			return 0f;
		return GetSlope(Cell).mHeight;
	}

	////////////////////////////////////
	/// Paths
	///
	internal CPath GetPath(int Num)
	{
		if (Num < 0)
			return null;
		return azh.Get(Num) as CPath;
	}

	internal CPath GetPath(string Name)
	{
		foreach (CPath Path in azh)
		{
			if (Path.Name == Name)
				return Path;
		}
		return null;
	}

	internal int GetPathIndex(CPath Path)
	{
		int Index = 0;
		foreach (CPath Other in azh)
		{
			if (Other == Path)
				return Index;
			Index++;
		}
		return -1;
	}

	internal void SelectPath(int Num)
	{
		azk = GetPath(Num);
		F = azk != null ? Num : -1;
	}

	/// <summary>
	/// Groups walking the path lose it (patrols fall back to guarding).
	/// </summary>
	internal void RemovePath(CPath Path, int Num)
	{
		azh.Remove(Path);
		foreach (CLevel.m Cell in azb)
		{
			if (Cell != null && Cell.bdz != null && Cell.bdz.bvd == Path)
				Cell.bdz.SetPath(-1, null, true);
		}
		if (azk == Path)
			SelectPath(-1);
		azq = true;
	}

	/// <summary>
	/// A path's name is unique on its level: a taken one gets a number.
	/// </summary>
	internal void CheckPathName(CPath Path)
	{
		string Name = Path.Name;
		for (int Num = 2; ; Num++)
		{
			bool Taken = false;
			foreach (CPath Other in azh)
			{
				if (Other != Path && Other.Name == Path.Name)
				{
					Taken = true;
					break;
				}
			}
			if (!Taken)
				return;
			Path.Name = Name + Num;
		}
	}

	////////////////////////////////////
	/// Links between levels
	///
	/// <summary>
	/// Works out, for every cell, the level below an open floor (pit, trap door, lift) and above
	/// an open ceiling (no ceiling asset), from the cells of the other levels at the same place
	/// whose ceiling or floor meets it; and the level behind each level-link wall. Runs for all
	/// levels before any is built, since cells refer across levels.
	/// </summary>
	internal void PreFinalizeCells()
	{
		for (int Row = 0; Row < ayv; Row++)
		{
			for (int Col = 0; Col < ayw; Col++)
			{
				CLevel.m Cell = azb[Row * ayw + Col];
				if (!Valid(Cell))
					continue;
				int AbsRow = Row + ayz, AbsCol = Col + d;
				bool OpenFloor = Cell.bdl == CLevel.m.n.B || Cell.bdl == CLevel.m.n.b || Cell.bds is CLevel.l;
				bool OpenCeiling = Cell.a.bat < 0;
				Cell.bdy = OpenFloor ? FindLevelAt(AbsRow, AbsCol, ayx + Cell.bdt, false) : NoLevel;
				Cell.B = OpenCeiling ? FindLevelAt(AbsRow, AbsCol, ayx + Cell.bdt + Cell.bdu, true) : NoLevel;
				for (int w = 0; w < 4; w++)
				{
					CLevel.e WallData = Cell.bdn[w];
					WallData.m_NextLevel = WallData.GetType() == CLevel.e.F.B ? FindLevelBehind(Cell, AbsRow, AbsCol, (global::b.v)w) : NoLevel;
				}
			}
		}
	}

	/// <summary>
	/// The other level with a cell at (Row, Col) whose floor (Above) or ceiling (below) lies
	/// within half a unit of Height; NoLevel if none.
	/// </summary>
	int FindLevelAt(int Row, int Col, float Height, bool Above)
	{
		int Found = NoLevel;
		float Best = 0.5f;
		for (int i = 0; i < Map.m_NbLevel; i++)
		{
			CLevel Level = Map.m_Levels[i];
			if (Level == null || Level == this || Level.azb == null)
				continue;
			CLevel.m Cell = Level.GetCell(Row - Level.ayz, Col - Level.d);
			if (!Valid(Cell))
				continue;
			float Meet = Level.ayx + Cell.bdt + (Above ? 0f : Cell.bdu);
			float Dist = Mathf.Abs(Meet - Height);
			if (Dist <= Best)
			{
				Best = Dist;
				Found = i;
			}
		}
		return Found;
	}

	/// <summary>
	/// The other level whose cell beside the wall has its floor nearest this cell's floor at that
	/// wall; NoLevel if no level has a cell there.
	/// </summary>
	int FindLevelBehind(CLevel.m Cell, int Row, int Col, global::b.v Wall)
	{
		Vector3 Dir = GetDir(Wall);
		Row += (int)Dir.z;
		Col += (int)Dir.x;
		float Height = GetWorldHeight(Cell, Wall);
		int Found = NoLevel;
		float Best = float.MaxValue;
		for (int i = 0; i < Map.m_NbLevel; i++)
		{
			CLevel Level = Map.m_Levels[i];
			if (Level == null || Level == this || Level.azb == null)
				continue;
			CLevel.m Next = Level.GetCell(Row - Level.ayz, Col - Level.d);
			if (!Valid(Next))
				continue;
			float Dist = Mathf.Abs(Level.GetWorldHeight(Next, GetOppositeWall(Wall)) - Height);
			if (Dist < Best)
			{
				Best = Dist;
				Found = i;
			}
		}
		return Found;
	}

	////////////////////////////////////
	/// 3D objects and play
	///
	/// <summary>
	/// Builds the level's 3D objects once (cells, walls, props, corners, fields, triggers and the
	/// colliders picking needs); Items: also the items' objects; SkipMobs: the mob groups come from
	/// a saved game and build their own. Editor: the level is built for the map editor.
	/// </summary>
	internal void FinalizeAll(bool Editor, bool Items, bool SkipMobs)
	{
		if (!m_Finalized)
		{
			CreateRoot();
			for (int Row = 0; Row < ayv; Row++)
			{
				for (int Col = 0; Col < ayw; Col++)
				{
					CLevel.m Cell = azb[Row * ayw + Col];
					if (Valid(Cell))
						BuildCell(Cell, Row, Col);
				}
			}
			m_Finalized = true;
		}
		if (Items)
			FinalizeItems(Editor);
		if (!SkipMobs)
		{
			foreach (CLevel.m Cell in azb)
			{
				if (Valid(Cell) && Cell.bdz != null)
					Cell.FinalizeMob(Editor);
			}
		}
	}

	/// <summary>
	/// The cell's root object: its floor, at the centre of the cell on the floor. Everything the
	/// cell holds (walls, props, mobs, items) hangs under it.
	/// </summary>
	void BuildRoot(CLevel.m Cell, int Row, int Col)
	{
		if (Cell.bdm.bau == null)
		{
			GameObject Root = Instantiate(Cell.bdm, CEnv.p.A, "Cell");
			Root.transform.parent = azc.transform;
			BoxCollider Floor = Root.AddComponent<BoxCollider>();
			Floor.center = new Vector3(0f, -0.05f, 0f);
			Floor.size = new Vector3(CellSize, 0.1f, CellSize);
			Floor.enabled = !Cell.FallThrough();
			Cell.bdm.bau = Root;
		}
		Cell.bdm.bau.transform.localPosition = new Vector3((Col + 0.5f) * CellSize, Cell.bdt, (Row + 0.5f) * CellSize);
	}

	void BuildCell(CLevel.m Cell, int Row, int Col)
	{
		BuildRoot(Cell, Row, Col);
		Cell.ClearParts(Cell.a);
		if (Cell.a.bat >= 0)
		{
			GameObject Ceiling = MakePart(Cell, Cell.a, CEnv.p.a, new Vector3(0f, Cell.bdu, 0f), Quaternion.identity);
			BoxCollider Box = Ceiling.AddComponent<BoxCollider>();
			Box.center = new Vector3(0f, 0.05f, 0f);
			Box.size = new Vector3(CellSize, 0.1f, CellSize);
		}
		BuildWalls(Cell, Row, Col);
		BuildProps(Cell, Row, Col);
		BuildCorners(Cell);
		BuildField(Cell, Row, Col);
		BuildPlate(Cell, Row, Col);
		if (Cell.IsHidden())
			CLevel.m.DisplayToggle(false, Cell.bdm.bau.transform, true);
	}

	GameObject Instantiate(CLevel.C Slot, CEnv.p Type, string Default)
	{
		GameObject Obj;
		if (Slot.bat >= 0)
		{
			UnityEngine.Object Asset = GetEnv(Slot.A).GetObj(Type, Slot.bat);
			Obj = (GameObject)UnityEngine.Object.Instantiate(Asset);
			Obj.name = Asset.name;
		}
		else
		{
			Obj = new GameObject(Default);
		}
		return Obj;
	}

	/// <summary>
	/// An asset of the cell, as a child of its root at a place of the cell.
	/// </summary>
	GameObject MakePart(CLevel.m Cell, CLevel.C Slot, CEnv.p Type, Vector3 LocalPos, Quaternion Rot)
	{
		GameObject Obj = Instantiate(Slot, Type, Type.ToString());
		Obj.transform.parent = Cell.bdm.bau.transform;
		Obj.transform.localPosition = LocalPos;
		Obj.transform.localRotation = Rot;
		Slot.bau = Obj;
		return Obj;
	}

	void BuildWalls(CLevel.m Cell, int Row, int Col)
	{
		for (int w = 0; w < 4; w++)
		{
			CLevel.e WallData = Cell.bdn[w];
			Cell.ClearParts(WallData.baw, WallData.a, WallData.B);
			CLevel.e.F Type = WallData.GetType();
			if (Type == CLevel.e.F.a || Type == CLevel.e.F.B || WallData.baw.bat < 0)
				continue;
			Vector3 Pos = GetDir((global::b.v)w) * (CellSize * 0.5f);
			Quaternion Rot = GetRotation((global::b.v)w);
			GameObject Obj = MakePart(Cell, WallData.baw, CEnv.p.B, Pos, Rot);
			BoxCollider Box = Obj.AddComponent<BoxCollider>();
			Box.center = new Vector3(0f, Cell.bdu * 0.5f, 0f);
			Box.size = new Vector3(CellSize, Cell.bdu, WallData.IsFlag(CLevel.e.F.e) ? 0.05f : 0.2f);
			if (WallData.bay != null)
				Box.enabled = WallData.bay.bbb == global::b.X.A;
			if (WallData.a.bat >= 0)
				MakePart(Cell, WallData.a, CEnv.p.B, Pos, Rot);
			if (WallData.B.bat >= 0)
				MakePart(Cell, WallData.B, CEnv.p.B, Pos, Rot);
			// A door or wall that works switches is clicked on.
			if (WallData.baz != null && WallData.bax.bar == CLevel.c.D.A)
				AddClickable(Obj, Cell, Row, Col, w, 1);
		}
	}

	void BuildProps(CLevel.m Cell, int Row, int Col)
	{
		for (int w = 0; w < 4; w++)
		{
			CLevel.e WallData = Cell.bdn[w];
			Cell.ClearParts(WallData.bax.bas);
			if (WallData.bax.bas.bat < 0)
				continue;
			Vector3 Pos = GetDir((global::b.v)w) * (CellSize * 0.5f - 0.15f);
			GameObject Obj = MakePart(Cell, WallData.bax.bas, CEnv.p.C, Pos, GetRotation((global::b.v)w));
			BoxCollider Box = Obj.AddComponent<BoxCollider>();
			Box.center = new Vector3(0f, 1.2f, 0f);
			Box.size = new Vector3(0.8f, 0.8f, 0.3f);
			switch (WallData.bax.bar)
			{
			case CLevel.c.D.C:
				// Items put on a holder rest on its base.
				GameObject Base = new GameObject("Base");
				Base.transform.parent = Obj.transform;
				Base.transform.localPosition = new Vector3(0f, 1f, -0.1f);
				Base.transform.localRotation = Quaternion.identity;
				BoxCollider BaseBox = Base.AddComponent<BoxCollider>();
				BaseBox.size = new Vector3(1f, 0.1f, 0.5f);
				AddClickable(Obj, Cell, Row, Col, w, 1);
				break;
			case CLevel.c.D.B:
			case CLevel.c.D.c:
				AddClickable(Obj, Cell, Row, Col, w, 1);
				break;
			case CLevel.c.D.b:
				AddClickable(Obj, Cell, Row, Col, w, 2);
				break;
			}
		}
	}

	/// <summary>
	/// What a click on a switch works: the switch of the wall (CMap.Clicked). A lever has two
	/// positions, the others one.
	/// </summary>
	void AddClickable(GameObject Obj, CLevel.m Cell, int Row, int Col, int Wall, int Positions)
	{
		CGuiClickable Clickable = Obj.AddComponent<CGuiClickable>();
		Clickable.avs = new CGuiClickable.avs_();
		Clickable.avs.A = Positions;
		Clickable.avt = new CLocation(aza, Row + ayz, Col + d, (global::b.v)Wall, false);
		Clickable.avw = Cell;
	}

	void BuildCorners(CLevel.m Cell)
	{
		for (int i = 0; i < Cell.bdo.Length; i++)
		{
			CLevel.f Corner = Cell.bdo[i];
			Cell.ClearParts(Corner.bbi);
			if (Corner.bbi.bat < 0)
				continue;
			Vector3 Pos = GetDir((global::b.W)i) * (CellSize * 0.5f - 0.15f);
			GameObject Obj = MakePart(Cell, Corner.bbi, CEnv.p.b, Pos, Quaternion.identity);
			if (Corner.IsBlocking())
			{
				BoxCollider Box = Obj.AddComponent<BoxCollider>();
				Box.center = new Vector3(0f, Cell.bdu * 0.5f, 0f);
				Box.size = new Vector3(0.6f, Cell.bdu, 0.6f);
			}
		}
	}

	void BuildField(CLevel.m Cell, int Row, int Col)
	{
		if (Cell.bds == null)
			return;
		Cell.bds.Destroy3dObj();
		Cell.bds.Build(this, Cell, Row, Col);
	}

	/// <summary>
	/// A pressure plate notices what falls or is put on it (CPlateTrigger).
	/// </summary>
	void BuildPlate(CLevel.m Cell, int Row, int Col)
	{
		if (Cell.m_Plate != null)
			UnityEngine.Object.Destroy(Cell.m_Plate);
		Cell.m_Plate = null;
		if (Cell.bdl != CLevel.m.n.D || Cell.bdr == null)
			return;
		GameObject Plate = new GameObject("PlateTrigger");
		Plate.transform.parent = Cell.bdm.bau.transform;
		Plate.transform.localPosition = Vector3.zero;
		Plate.transform.localRotation = Quaternion.identity;
		BoxCollider Box = Plate.AddComponent<BoxCollider>();
		Box.isTrigger = true;
		Box.center = new Vector3(0f, 0.15f, 0f);
		Box.size = new Vector3(CellSize - 0.6f, 0.3f, CellSize - 0.6f);
		Plate.AddComponent<CPlateTrigger>().Init(aza, Row + ayz, Col + d);
		Cell.m_Plate = Plate;
	}

	internal void FinalizeWalls()
	{
		ForEachBuiltCell((CLevel.m Cell, int Row, int Col) => BuildWalls(Cell, Row, Col));
	}

	internal void FinalizeProps()
	{
		ForEachBuiltCell((CLevel.m Cell, int Row, int Col) => BuildProps(Cell, Row, Col));
	}

	internal void FinalizeCorners()
	{
		ForEachBuiltCell((CLevel.m Cell, int Row, int Col) => BuildCorners(Cell));
	}

	void ForEachBuiltCell(Action<CLevel.m, int, int> Build)
	{
		for (int Row = 0; Row < ayv; Row++)
		{
			for (int Col = 0; Col < ayw; Col++)
			{
				CLevel.m Cell = azb[Row * ayw + Col];
				if (!Valid(Cell))
					continue;
				BuildRoot(Cell, Row, Col);
				Build(Cell, Row, Col);
			}
		}
	}

	/// <summary>
	/// Items without a 3D object get theirs, at their place in their cell.
	/// </summary>
	internal void FinalizeItems(bool Editor)
	{
		for (int Row = 0; Row < ayv; Row++)
		{
			for (int Col = 0; Col < ayw; Col++)
			{
				CLevel.m Cell = azb[Row * ayw + Col];
				if (!Valid(Cell) || Cell.bdp == null)
					continue;
				BuildRoot(Cell, Row, Col);
				foreach (CItem Item in Cell.bdp)
				{
					if (Item.afp == null)
						Item.Init(Item.axi, Item.B, Item.axj, Item.GetExtendedSubId(), aza, Row + ayz, Col + d, Cell, Item.afs);
					else if (Item.OnHolder(Cell))
						Item.afp.localPosition = Item.afu;
				}
			}
		}
	}

	/// <summary>
	/// "Targeted random" items (and loot) become a random item fitting the party member and gear
	/// slot their sub id names.
	/// </summary>
	internal void FinalizeTargetedItems()
	{
		CParty Party = m_Game.ako;
		for (int Row = 0; Row < ayv; Row++)
		{
			for (int Col = 0; Col < ayw; Col++)
			{
				CLevel.m Cell = azb[Row * ayw + Col];
				if (!Valid(Cell))
					continue;
				if (Cell.bdp != null)
				{
					foreach (CItem Item in Cell.bdp)
					{
						if (Item.axi.axt != CItemDesc.Z.d)
							continue;
						CEnchantmentDesc Enchant;
						CItemDesc Desc = GetTargetedItem(Party, Item.GetExtendedSubId(), Item.B, Item.axj, out Enchant);
						if (Desc == null)
							continue;
						global::b.W Corner = Item.afs;
						Cell.DeleteItem(Item);
						CItem NewItem = CItem.New(Desc, Item.B, Item.axj, 0, aza, Row + ayz, Col + d, Cell, Corner);
						if (Enchant != null)
							NewItem.m_EnchantNum = Enchant.afg;
					}
				}
				if (Cell.bdz != null)
				{
					foreach (CMob Mob in Cell.bdz.bun)
					{
						if (Mob.brm == null)
							continue;
						foreach (CLoot Loot in Mob.brm)
						{
							if (Loot.A.axt != CItemDesc.Z.d)
								continue;
							CEnchantmentDesc Enchant;
							CItemDesc Desc = GetTargetedItem(Party, Loot.SubId, Loot.Level, Loot.Quality, out Enchant);
							if (Desc == null)
								continue;
							Loot.A = Desc;
							Loot.SubId = (short)(Enchant != null ? Enchant.afg << 8 : 0);
						}
					}
				}
			}
		}
	}

	static CItemDesc GetTargetedItem(CParty Party, short SubId, int ItemLevel, CItemDesc.cb Quality, out CEnchantmentDesc Enchant)
	{
		int Toon;
		global::b.c Slot;
		CMapEditor.UnpackRandomSubId(SubId, out Toon, out Slot);
		return Party.FindRandomLoot(Party.GetBaseToon(Toon), Quality, Slot, ItemLevel, out Enchant, true, false);
	}

	/// <summary>
	/// Shows or hides the whole level (Force: at once, whatever the cells' states).
	/// </summary>
	internal void Display(bool Show, bool Force)
	{
		foreach (CLevel.m Cell in azb)
		{
			if (!Valid(Cell))
				continue;
			bool Was = Cell.IsRendered();
			if (Show)
				Cell.Set(CLevel.m.N.C);
			else
				Cell.Clear(CLevel.m.N.C);
			if ((Force || Was != Cell.IsRendered()) && Cell.bdm.bau != null)
				CLevel.m.DisplayToggle(Cell.IsRendered(), Cell.bdm.bau.transform, Force);
		}
	}

	/// <summary>
	/// The party is near the level (InZone) or went far from it: out of the zone, its cells are
	/// hidden until they are seen again.
	/// </summary>
	internal void SetPlayZone(bool InZone, bool Force)
	{
		if (InZone)
			return;
		foreach (CLevel.m Cell in azb)
		{
			if (Valid(Cell))
				Cell.Display(false, Force);
		}
	}

	internal void AnimateAllMob()
	{
		foreach (CLevel.m Cell in azb)
		{
			if (Cell == null || Cell.bdz == null)
				continue;
			foreach (CMob Mob in Cell.bdz.bun)
			{
				if (Mob.afp != null)
					Mob.PlayAnimDirect(Mob.CurAnim, float.NegativeInfinity);
			}
		}
	}

	/// <summary>
	/// The level's ambience track: that of its environment.
	/// </summary>
	internal void PlayAmbience()
	{
		if (baa)
			CSoundEngine.PlayTrack(azg.mName, CSoundEngine.TRACK.GAME, false, true);
	}

	/// <summary>
	/// One fixed step: the mob groups of a shown level, and those of other levels that still
	/// fight or move, act.
	/// </summary>
	internal void Process()
	{
		if (!azt && !azu)
			return;
		if (m_Groups == null)
			m_Groups = new System.Collections.Generic.List<CMobGroup>();
		m_Groups.Clear();
		foreach (CLevel.m Cell in azb)
		{
			if (Cell != null && Cell.bdz != null && !m_Groups.Contains(Cell.bdz))
				m_Groups.Add(Cell.bdz);
		}
		bool Need = false;
		foreach (CMobGroup Group in m_Groups)
		{
			if (Group.asq != this || Group.bun == null || Group.bun.Count == 0)
				continue;
			if (azt || Group.NeedProcessing())
			{
				Group.Process();
				Need |= Group.NeedProcessing();
			}
		}
		azu = Need;
	}
	System.Collections.Generic.List<CMobGroup> m_Groups;

	////////////////////////////////////
	/// Nested types
	///

	// Asset slot: environment and asset number, and the 3D object built from them.
	internal class C
	{
		internal sbyte A;           // environment number (0: the level's)
		internal short bat = -1;    // asset number, -1 for none
		internal GameObject bau;

		internal int EnvNum { get { return A; } set { A = (sbyte)value; } }
		internal int AssetNum { get { return bat; } set { bat = (short)value; } }
		internal GameObject mBaseObj { get { return bau; } set { bau = value; } }
		internal int mWall { get { return bat; } set { bat = (short)value; } }

		/// <summary>
		/// The asset's name as the editor shows it (sounds are named after it too); empty for none.
		/// </summary>
		internal string GetEdName(CLevel Level, CEnv.p EnvType)
		{
			if (bat < 0)
				return string.Empty;
			return Level.GetEnv(A).GetCleanName(EnvType, bat);
		}

		internal void CopyData(CLevel.C Src)
		{
			A = Src.A;
			bat = Src.bat;
			bau = null;
		}

		internal void SaveData(CTooFile Fp)
		{
			Fp.WriteByte(A);
			Fp.WriteShort(bat);
		}

		internal void LoadData(CTooFile Fp)
		{
			A = (sbyte)CLevel.baf.GetFileEnv(Fp.ReadByte());
			bat = Fp.ReadShort();
		}
	}

	// Wall decoration: switch, holder or keyhole.
	internal class c
	{
		internal enum D
		{
			A = 0,		// none
			a = 1,		// decoration
			B = 2,		// button
			b = 3,		// lever
			C = 4,		// holder
			c = 5,		// keyhole
		}

		[Flags]
		internal enum d
		{
			a = 1,		// an opening: one sees a little further past it
		}

		internal CLevel.c.D bar;
		internal CLevel.C bas = new CLevel.C();
		internal bool m_Auto;
		internal CLevel.c.d m_Flags;

		internal bool Is(CLevel.c.d Flag)
		{
			return (m_Flags & Flag) != 0;
		}

		/// <summary>
		/// The prop works a switch (it has targets to work).
		/// </summary>
		internal bool Triggering(bool Activated, CSwitchTarget Target)
		{
			if (Target == null)
				return false;
			return bar == CLevel.c.D.B || bar == CLevel.c.D.b || bar == CLevel.c.D.C || bar == CLevel.c.D.c;
		}

		internal void CopyData(CLevel.c Src)
		{
			bar = Src.bar;
			bas.CopyData(Src.bas);
			m_Auto = Src.m_Auto;
			m_Flags = Src.m_Flags;
		}
	}

	// Switchable state: counter, state, trigger value.
	internal class E
	{
		internal int a;                 // counter: triggered from the trigger value up
		internal global::b.X bbb;       // state: A closed, a opening, B open, b closing
		internal int bbc = 1;           // trigger value
		internal CLevel.C bbd;          // asset whose object moves
		internal global::b.X m_InitialState;
		internal bool m_Solid;			// its object stops things when closed (door, trap door)

		internal global::b.X InitialState { get { return m_InitialState; } set { m_InitialState = value; } }
		internal int SwitchPositionIndex { get { return bbc; } set { bbc = value; } }

		/// <summary>
		/// Starts to open (X.a) or to close (X.b); the move ends at once here, with no animation to
		/// wait for. ClosedWhenTriggered: the object is closed when triggered.
		/// </summary>
		internal virtual void Anim(global::b.X State, bool ClosedWhenTriggered)
		{
			bbb = (State == global::b.X.a || State == global::b.X.B) ? global::b.X.B : global::b.X.A;
			UpdateObject();
		}

		/// <summary>
		/// The state; Exact with From/To: open only at To, closed only at From, moving between.
		/// </summary>
		internal global::b.X GetState(bool Exact = false, float From = 0f, float To = 0f)
		{
			return bbb;
		}

		internal void Reset()
		{
			a = 0;
		}

		internal void Trigger()
		{
			a = bbc;
		}

		internal bool Triggered()
		{
			return a >= bbc;
		}

		/// <summary>
		/// A closed object blocks the mouse's and the items' way.
		/// </summary>
		internal virtual void UpdateObject()
		{
			if (m_Solid && bbd != null && bbd.bau != null)
			{
				Collider Col = bbd.bau.GetComponent<Collider>();
				if (Col != null)
					Col.enabled = bbb == global::b.X.A;
			}
		}

		internal void CopyData(CLevel.E Src)
		{
			a = Src.a;
			bbb = Src.bbb;
			bbc = Src.bbc;
			m_InitialState = Src.m_InitialState;
			m_Solid = Src.m_Solid;
		}

		/// <summary>
		/// The level file holds the untriggered state (the editor's InitialState); a triggered object
		/// stands the other way (open if it starts closed).
		/// </summary>
		internal void SaveData(CTooFile Fp)
		{
			Fp.WriteInt(a);
			Fp.WriteInt(bbc);
			Fp.WriteByte((byte)m_InitialState);
		}

		internal void LoadData(CTooFile Fp)
		{
			a = Fp.ReadInt();
			bbc = Fp.ReadInt();
			m_InitialState = (global::b.X)Fp.ReadByte();
			SetStateFromTrigger();
		}

		internal void SetStateFromTrigger()
		{
			bbb = Triggered() ^ (m_InitialState == global::b.X.B) ? global::b.X.B : global::b.X.A;
		}

		internal void SaveState(CTooFile Fp)
		{
			Fp.WriteInt(a);
			Fp.WriteByte((byte)bbb);
		}

		internal void LoadState(CTooFile Fp)
		{
			a = Fp.ReadInt();
			bbb = (global::b.X)Fp.ReadByte();
			UpdateObject();
		}
	}

	// Wall of a cell, indexed by (int)b.v.
	internal class e
	{
		[Flags]
		internal enum F
		{
			A = 0,
			a = 1,		// none: open
			B = 2,		// passage to another level
			b = 3,		// solid wall
			C = 4,		// grate: a door one sees through
			c = 5,		// door that never opens
			D = 6,		// door
			d = 7,		// fake wall: walked through
			G = 15,		// the kind, without the flags
			E = 16,		// flag: blocks walking, not sight nor blows (bars)
			e = 32,		// flag: a wall of no depth, walked through in ghost mode
		}

		internal bool A;				// automatic: solid beside a missing cell, open elsewhere
		internal CLevel.C a = new CLevel.C();	// first overlay
		internal CLevel.C B = new CLevel.C();	// second overlay
		internal CLevel.e.F bav = CLevel.e.F.a;
		internal CLevel.C baw = new CLevel.C();	// wall
		internal CLevel.c bax = new CLevel.c();	// prop
		internal CLevel.E bay;					// door state
		internal CSwitchTarget baz;				// what the wall's switch works
		internal int m_NextLevel = CLevel.NoLevel;	// level behind a passage

		internal CSwitchTarget Switch { get { return baz; } set { baz = value; } }

		internal new CLevel.e.F GetType()
		{
			return bav & CLevel.e.F.G;
		}

		/// <summary>
		/// The wall's kind blocks the way (a door whatever its state).
		/// </summary>
		internal bool Blocking()
		{
			switch (GetType())
			{
			case CLevel.e.F.A:
			case CLevel.e.F.a:
			case CLevel.e.F.B:
			case CLevel.e.F.d:
				return IsFlag(CLevel.e.F.E);
			}
			return true;
		}

		/// <summary>
		/// Drawn as a wall on the automap (fake walls look like walls).
		/// </summary>
		internal bool BlockingForMap()
		{
			return Blocking() || GetType() == CLevel.e.F.d;
		}

		/// <summary>
		/// Stops a moving item: a wall that isn't a passage, or a closed door.
		/// </summary>
		internal bool BlockingItem()
		{
			if (IsDoor(true))
				return bay.bbb != global::b.X.B;
			return Blocking() && GetType() != CLevel.e.F.D;
		}

		internal bool IsDoor(bool OnlyOpenable = false)
		{
			return CLevel.IsDoor(GetType(), OnlyOpenable) && (!OnlyOpenable || bay != null);
		}

		internal bool IsFake()
		{
			return GetType() == CLevel.e.F.d;
		}

		internal bool IsFlag(CLevel.e.F Flag)
		{
			return (bav & Flag) == Flag;
		}

		internal bool IsHolder()
		{
			return bax.bar == CLevel.c.D.C;
		}

		internal bool IsTriggeredByItem(bool Activated)
		{
			return CLevel.IsTriggeredByItem(bax.bar) && baz != null && baz.triggItemTp != CItemDesc.Z.A;
		}

		/// <summary>
		/// Mode A and a: sight (rendering, the party's view); B: an item's way; b: the automap's
		/// neighbour hints.
		/// </summary>
		internal bool SeeThrough(global::b.y Mode)
		{
			switch (GetType())
			{
			case CLevel.e.F.A:
			case CLevel.e.F.a:
			case CLevel.e.F.B:
				return true;
			case CLevel.e.F.C:
				return Mode != global::b.y.B || (bay != null && bay.bbb != global::b.X.A);
			case CLevel.e.F.D:
				return bay != null && bay.bbb != global::b.X.A;
			}
			return IsFlag(CLevel.e.F.E) && Mode != global::b.y.B;
		}

		/// <summary>
		/// The wall can be a switch's target (an openable door).
		/// </summary>
		internal bool Triggerable()
		{
			return IsDoor(true);
		}

		/// <summary>
		/// The wall itself is a switch: it works targets when clicked.
		/// </summary>
		internal bool Triggering(bool Activated)
		{
			return baz != null && bax.bar == CLevel.c.D.A;
		}

		internal void CopyData(CLevel.e Src)
		{
			A = Src.A;
			a.CopyData(Src.a);
			B.CopyData(Src.B);
			bav = Src.bav;
			baw.CopyData(Src.baw);
			bax.CopyData(Src.bax);
			if (Src.bay != null)
			{
				bay = new CLevel.E();
				bay.CopyData(Src.bay);
				bay.bbd = baw;
			}
			else
				bay = null;
			baz = CSwitchTarget.Clone(Src.baz);
			m_NextLevel = Src.m_NextLevel;
		}

		internal void SaveData(CTooFile Fp)
		{
			Fp.WriteByte((byte)bav);
			Fp.WriteBool(A);
			baw.SaveData(Fp);
			a.SaveData(Fp);
			B.SaveData(Fp);
			Fp.WriteByte((byte)bax.bar);
			Fp.WriteBool(bax.m_Auto);
			Fp.WriteByte((byte)bax.m_Flags);
			bax.bas.SaveData(Fp);
			Fp.WriteBool(bay != null);
			if (bay != null)
				bay.SaveData(Fp);
			Fp.WriteBool(baz != null);
			if (baz != null)
				baz.Save(Fp);
		}

		internal void LoadData(CTooFile Fp)
		{
			bav = (CLevel.e.F)Fp.ReadByte();
			A = Fp.ReadBool();
			baw.LoadData(Fp);
			a.LoadData(Fp);
			B.LoadData(Fp);
			bax.bar = (CLevel.c.D)Fp.ReadByte();
			bax.m_Auto = Fp.ReadBool();
			bax.m_Flags = (CLevel.c.d)Fp.ReadByte();
			bax.bas.LoadData(Fp);
			if (Fp.ReadBool())
			{
				bay = new CLevel.E();
				bay.LoadData(Fp);
				bay.bbd = baw;
				bay.m_Solid = true;
			}
			if (Fp.ReadBool())
				baz = new CSwitchTarget(Fp);
		}
	}

	// Corner, side or centre object of a cell, indexed by b.W.
	internal class f
	{
		internal enum G
		{
			A = 0,		// none
			a = 1,		// decoration
			B = 2,		// blocking (pillar, statue)
			C = 4,		// lying on the floor (carpet, altar)
		}

		internal bool A;				// automatic
		internal CLevel.f.G bbh;
		internal CLevel.C bbi = new CLevel.C();

		internal bool IsBlocking()
		{
			return bbh == CLevel.f.G.B;
		}

		internal void CopyData(CLevel.f Src)
		{
			A = Src.A;
			bbh = Src.bbh;
			bbi.CopyData(Src.bbi);
		}
	}

	// Field of a cell: the switchable content in the middle of the cell.
	internal class g : E
	{
		internal enum H
		{
			A = 0,		// none
			a = 1,		// dialog
			B = 2,		// trigger: works a switch while triggered
			b = 3,		// teleporter
			C = 4,		// generator
			c = 5,		// barrier
			D = 6,		// effect: an ability on who stands there
			d = 7,		// bridge
			e = 8,		// lift
			E = 9,		// message (tags for the game)
		}

		internal CLevel.C A = new CLevel.C();	// body asset
		internal CLevel.g.H bbj;

		internal CLevel.C Body { get { return A; } set { A = value; } }
		internal CLevel.g.H Type { get { return bbj; } set { bbj = value; } }

		internal static CLevel.g New(CLevel.g.H Type)
		{
			CLevel.g Field;
			switch (Type)
			{
			case CLevel.g.H.a: Field = new CLevel.h(); break;
			case CLevel.g.H.B: Field = new CLevel.I(); break;
			case CLevel.g.H.b: Field = new CLevel.i(); break;
			case CLevel.g.H.C: Field = new CLevel.J(); break;
			case CLevel.g.H.c: Field = new CLevel.K(); break;
			case CLevel.g.H.D: Field = new CLevel.k(); break;
			case CLevel.g.H.d: Field = new CLevel.L(); break;
			case CLevel.g.H.e: Field = new CLevel.l(); break;
			case CLevel.g.H.E: Field = new CLevel.M(); break;
			default: return null;
			}
			Field.bbj = Type;
			return Field;
		}

		internal bool IsBridge()
		{
			return bbj == CLevel.g.H.d || bbj == CLevel.g.H.e;
		}

		/// <summary>
		/// A field that starts open closes when triggered.
		/// </summary>
		internal bool TriggeredStateIsClosed()
		{
			return m_InitialState == global::b.X.B;
		}

		/// <summary>
		/// A field painted in the editor: Row, Col absolute.
		/// </summary>
		internal virtual void InitNew(CLevel Level, CLevel.m Cell, int Row, int Col)
		{
		}

		/// <summary>
		/// The editor's current field settings (as CMapEditor.CopyFieldSetting reads them back).
		/// </summary>
		internal virtual void SetFromEditor(CLevel Level, CMapEditor Editor)
		{
			bbc = Mathf.Max(1, Editor.ae);
			bool Triggered = TriggeredStateIsClosed() ? !Editor.bnb : Editor.bna;
			if (Triggered)
				Trigger();
			SetStateFromTrigger();
		}

		internal virtual void Build(CLevel Level, CLevel.m Cell, int Row, int Col)
		{
			if (A.bat >= 0)
				Level.MakePart(Cell, A, CEnv.p.c, Vector3.zero, Quaternion.identity);
			UpdateObject();
		}

		internal virtual void Destroy3dObj()
		{
			if (A.bau != null)
				UnityEngine.Object.Destroy(A.bau);
			A.bau = null;
		}

		internal virtual CLevel.g Clone()
		{
			CLevel.g Field = New(bbj);
			Field.CopyData(this);
			Field.A.CopyData(A);
			Field.bbd = Field.A;
			Field.CopyFrom(this);
			return Field;
		}

		internal virtual void CopyFrom(CLevel.g Src)
		{
		}

		/// <summary>
		/// Saved game: the kind first (CGame.LoadChunk reads it), then the state.
		/// </summary>
		internal void Save(CTooFile Fp)
		{
			Fp.WriteByte((byte)bbj);
			SaveState(Fp);
			SaveDynamic(Fp);
		}

		internal void Load(CTooFile Fp, CLevel.m Cell, CLevel.g.H Type)
		{
			LoadState(Fp);
			LoadDynamic(Fp, Cell);
		}

		internal virtual void SaveDynamic(CTooFile Fp)
		{
		}

		internal virtual void LoadDynamic(CTooFile Fp, CLevel.m Cell)
		{
		}

		/// <summary>
		/// Level file: what the field is made of.
		/// </summary>
		internal void SaveFieldData(CTooFile Fp)
		{
			Fp.WriteByte((byte)bbj);
			A.SaveData(Fp);
			base.SaveData(Fp);
			SaveFields(Fp);
		}

		internal static CLevel.g LoadFieldData(CTooFile Fp, CLevel Level, CLevel.m Cell, int Row, int Col)
		{
			CLevel.g Field = New((CLevel.g.H)Fp.ReadByte());
			Field.A.LoadData(Fp);
			Field.bbd = Field.A;
			Field.LoadData(Fp);
			Field.LoadFields(Fp, Level, Cell, Row, Col);
			return Field;
		}

		internal virtual void SaveFields(CTooFile Fp)
		{
		}

		internal virtual void LoadFields(CTooFile Fp, CLevel Level, CLevel.m Cell, int Row, int Col)
		{
		}
	}

	// A field holding one text (its name), saved with the level.
	internal class CNamedField : g
	{
		internal new string A = string.Empty;

		internal override void CopyFrom(CLevel.g Src)
		{
			A = ((CLevel.CNamedField)Src).A;
		}

		internal override void SaveFields(CTooFile Fp)
		{
			Fp.WriteString(A);
		}

		internal override void LoadFields(CTooFile Fp, CLevel Level, CLevel.m Cell, int Row, int Col)
		{
			A = Fp.ReadString();
		}
	}

	// Dialog field: A is the dialog's name.
	internal class h : CNamedField
	{
		internal string m_Name { get { return A; } set { A = value; } }

		internal override void SetFromEditor(CLevel Level, CMapEditor Editor)
		{
			base.SetFromEditor(Level, Editor);
			if (Editor.bni != null)
				A = Editor.bni;
		}
	}

	// Trigger field: while triggered, entering, leaving or turning in the cell works its switch.
	internal class I : g
	{
		internal new CSwitchTarget A = new CSwitchTarget();
		internal bool bbl;              // remote trigger: triggering it works the switch at once

		internal CSwitchTarget m_Switch { get { return A; } set { A = value; } }
		internal bool RemoteTrigger { get { return bbl; } set { bbl = value; } }

		internal override void SetFromEditor(CLevel Level, CMapEditor Editor)
		{
			base.SetFromEditor(Level, Editor);
			bbl = Editor.bnh;
			A.ceh = (global::b.v)Editor.J;
			if (Editor.bkn)
				Editor.SetTargetItem(A, true);
		}

		internal override void CopyFrom(CLevel.g Src)
		{
			A = CSwitchTarget.Clone(((CLevel.I)Src).A);
			A.ceh = ((CLevel.I)Src).A.ceh;
			bbl = ((CLevel.I)Src).bbl;
		}

		internal override void SaveDynamic(CTooFile Fp)
		{
			A.SaveDynamic(Fp);
		}

		internal override void LoadDynamic(CTooFile Fp, CLevel.m Cell)
		{
			A.LoadDynamic(Fp);
		}

		internal override void SaveFields(CTooFile Fp)
		{
			A.Save(Fp);
			Fp.WriteBool(bbl);
		}

		internal override void LoadFields(CTooFile Fp, CLevel Level, CLevel.m Cell, int Row, int Col)
		{
			A = new CSwitchTarget(Fp);
			bbl = Fp.ReadBool();
		}
	}

	// Teleporter field: sends who stands in it (while open) to its target.
	internal class i : g
	{
		internal new CLocation A;       // target
		internal int bbk;				// who it doesn't send (C.P bits)

		internal CLocation m_Target { get { return A; } set { A = value; } }

		internal override void CopyFrom(CLevel.g Src)
		{
			CLevel.i Teleporter = (CLevel.i)Src;
			A = Teleporter.A != null ? new CLocation(Teleporter.A) : null;
			bbk = Teleporter.bbk;
		}

		/// <summary>
		/// Items and projectiles are sent through the trigger's volume (CTeleportTrigger).
		/// </summary>
		internal override void Build(CLevel Level, CLevel.m Cell, int Row, int Col)
		{
			base.Build(Level, Cell, Row, Col);
			GameObject Trigger = new GameObject("TeleportTrigger");
			Trigger.transform.parent = Cell.bdm.bau.transform;
			Trigger.transform.localPosition = Vector3.zero;
			Trigger.transform.localRotation = Quaternion.identity;
			BoxCollider Box = Trigger.AddComponent<BoxCollider>();
			Box.isTrigger = true;
			Box.center = new Vector3(0f, Cell.bdu * 0.5f, 0f);
			Box.size = new Vector3(CellSize, Cell.bdu, CellSize);
			Trigger.AddComponent<CTeleportTrigger>().Init(Cell);
			m_Trigger = Trigger;
		}
		GameObject m_Trigger;

		internal override void Destroy3dObj()
		{
			base.Destroy3dObj();
			if (m_Trigger != null)
				UnityEngine.Object.Destroy(m_Trigger);
			m_Trigger = null;
		}

		internal override void SaveFields(CTooFile Fp)
		{
			Fp.WriteBool(A != null);
			if (A != null)
				A.Save(Fp);
			Fp.WriteInt(bbk);
		}

		internal override void LoadFields(CTooFile Fp, CLevel Level, CLevel.m Cell, int Row, int Col)
		{
			A = Fp.ReadBool() ? new CLocation(Fp) : null;
			bbk = Fp.ReadInt();
		}
	}

	// Generator field: makes mobs, items or projectiles while active.
	internal class J : g
	{
		internal enum j
		{
			A = 0,		// items (projectiles too)
			a = 1,		// mobs
		}

		internal static new int A;      // next generator id

		internal static int m_NextId { get { return A; } set { A = value; } }

		internal new int a;             // id
		internal int B;                 // how many are still to come (negative: no end)
		internal global::b.v bbm;       // direction (of the mobs, of the projectiles)
		internal double bbn;            // time of the next generation
		internal bool bbs;				// the mobs drop random loot
		internal CLevel.J.j bca;		// kind
		internal int D = 1;				// mobs (or items) made at once
		internal int d = 1;             // level of what is made
		internal int F;                 // mob or item number
		internal int LevelNumOut;       // made and still there
		internal int m_Invocations;     // delayed switches pending from this generator
		internal bool m_AtLocationFix;
		internal bool m_AutoActivation;
		internal bool m_CanFall;
		internal int m_GenerationChance = 100;
		internal CItemDesc.cb m_GenUpgrade;
		internal CItemDesc.Z m_ItemType = CItemDesc.Z.a;
		internal int m_ItemUsage;
		internal int m_ItemUsageValue;
		internal float m_MaxCreationSeconds = 10f;
		internal int m_MaxNbMob;		// at most this many at once (0: no limit)
		internal int m_MinNbMob;
		internal CMobGroup.e m_MobGroupType;
		internal int m_MobSpeedNum = CMobGroup.B;
		internal bool m_OnlyIfNoMobs;
		internal global::b.v m_PassageType { get { return bbm; } set { bbm = value; } }	// the editor reads it as the field's direction
		internal int m_PathToMobGroup = -1;
		internal short m_RandomSubId;
		internal int m_SpeedOverLevel = CMobGroup.B;
		internal int Seed;
		CLevel m_TheLevel;
		CLevel.m m_Cell;
		int m_Row, m_Col;

		internal int Num { get { return a; } set { a = value; } }
		internal int Dependents { get { return LevelNumOut; } set { LevelNumOut = value; } }
		internal int m_Count { get { return B; } set { B = value; } }
		internal int m_Level { get { return d; } set { d = value; } }
		internal int m_Num { get { return F; } set { F = value; } }
		internal double m_NextInvokeTime { get { return bbn; } set { bbn = value; } }
		internal CLevel.J.j m_StartDirection { get { return bca; } set { bca = value; } }	// the editor switches on it as the kind (item or mob)

		internal override void InitNew(CLevel Level, CLevel.m Cell, int Row, int Col)
		{
			Place(Level, Cell, Row, Col);
		}

		/// <summary>
		/// Ids follow the order generators are made in, so a saved game finds them again.
		/// </summary>
		void Place(CLevel Level, CLevel.m Cell, int Row, int Col)
		{
			m_TheLevel = Level;
			m_Cell = Cell;
			m_Row = Row;
			m_Col = Col;
			a = A++;
			if (m_Game != null && m_Game.apz != null)
				m_Game.apz.AddLast(this);
		}

		internal override void SetFromEditor(CLevel Level, CMapEditor Editor)
		{
			base.SetFromEditor(Level, Editor);
			bbm = (global::b.v)Editor.J;
			bca = Editor.blg;
			m_MaxNbMob = Editor.blj;
			m_MinNbMob = Editor.blk;
			m_MaxCreationSeconds = Editor.blm * 0.1f;
			m_AutoActivation = Editor.blo;
			m_OnlyIfNoMobs = Editor.blp;
			if (bca == CLevel.J.j.A)
			{
				B = Editor.bln;
				m_ItemType = Editor.m_ItemType;
				d = Editor.m_ItemLevel;
				m_GenUpgrade = Editor.bly;
				F = Editor.m_ItemNum;
				m_RandomSubId = Editor.GetItemSubId();
				m_GenerationChance = Editor.blh;
				m_ItemUsage = Editor.bll;
				m_ItemUsageValue = Editor.bli;
			}
			else
			{
				B = Editor.m_NbMob;
				d = Editor.m_MobLevel;
				F = Editor.GetSelectedAsset(CEnv.p.D) - 1;
				m_MobSpeedNum = Editor.N;
				m_SpeedOverLevel = Editor.n;
				m_MobGroupType = Editor.bjs;
				m_CanFall = Editor.MobCanFall;
				m_PathToMobGroup = Level.F;
				m_AtLocationFix = Editor.blq;
			}
		}

		internal override void CopyFrom(CLevel.g Src)
		{
			CLevel.J Gen = (CLevel.J)Src;
			B = Gen.B; bbm = Gen.bbm; bbs = Gen.bbs; bca = Gen.bca; D = Gen.D; d = Gen.d; F = Gen.F;
			m_AtLocationFix = Gen.m_AtLocationFix; m_AutoActivation = Gen.m_AutoActivation; m_CanFall = Gen.m_CanFall;
			m_GenerationChance = Gen.m_GenerationChance; m_GenUpgrade = Gen.m_GenUpgrade; m_ItemType = Gen.m_ItemType;
			m_ItemUsage = Gen.m_ItemUsage; m_ItemUsageValue = Gen.m_ItemUsageValue; m_MaxCreationSeconds = Gen.m_MaxCreationSeconds;
			m_MaxNbMob = Gen.m_MaxNbMob; m_MinNbMob = Gen.m_MinNbMob; m_MobGroupType = Gen.m_MobGroupType;
			m_MobSpeedNum = Gen.m_MobSpeedNum; m_OnlyIfNoMobs = Gen.m_OnlyIfNoMobs; m_PathToMobGroup = Gen.m_PathToMobGroup;
			m_RandomSubId = Gen.m_RandomSubId; m_SpeedOverLevel = Gen.m_SpeedOverLevel; Seed = Gen.Seed;
			m_TheLevel = Gen.m_TheLevel; m_Cell = Gen.m_Cell; m_Row = Gen.m_Row; m_Col = Gen.m_Col;
		}

		/// <summary>
		/// Starts making, after its delay.
		/// </summary>
		internal void Activate()
		{
			bbn = m_Game.ale + m_MaxCreationSeconds;
			m_Game.RemoveGenerator(this);
			m_Game.AddGenerator(this);
		}

		internal void Deactivate()
		{
			m_Game.RemoveGenerator(this);
		}

		/// <summary>
		/// Makes what it makes when nothing stops it; the next time is set. False when it has
		/// nothing more to make.
		/// </summary>
		internal bool Generate(double Time)
		{
			if (B == 0)
				return false;
			bbn = Time + Mathf.Max(0.1f, m_MaxCreationSeconds);
			if (m_OnlyIfNoMobs && m_Cell.bdz != null)
				return true;
			if (m_MaxNbMob > 0 && LevelNumOut >= m_MaxNbMob)
				return true;
			if (m_GenerationChance < 100 && UnityEngine.Random.Range(0, 100) >= m_GenerationChance)
				return true;
			int Count = B > 0 ? Mathf.Min(B, Mathf.Max(1, D)) : Mathf.Max(1, D);
			if (bca == CLevel.J.j.a)
				MakeMobs(Count);
			else
				MakeItems(Count);
			if (B > 0)
				B -= Count;
			return B != 0;
		}

		// "*" (F < 0) makes any one of the kind: a mob or item of it picked at random.
		void MakeMobs(int Count)
		{
			int F = this.F < 0 ? UnityEngine.Random.Range(0, CGame.ajd.aqz.Length) : this.F;
			CMobGroup Group = m_Cell.bdz;
			if (Group == null)
			{
				m_TheLevel.SetMob(m_Row - m_TheLevel.ayz, m_Col - m_TheLevel.d, CEnv.p.D, d, Count, F + 1, bbm, m_MobGroupType, m_MobSpeedNum, m_SpeedOverLevel, m_PathToMobGroup, bbs);
				Group = m_Cell.bdz;
				foreach (CMob Mob in Group.bun)
					Mob.mGenerator = this;
				Group.SpawnFx(this);
			}
			else
			{
				for (int i = 0; i < Count; i++)
				{
					CMob Mob = Group.Add(F, d, global::b.W.E, true, bbm);
					Mob.mGenerator = this;
				}
				Group.CalculateLimit();
			}
			LevelNumOut += Count;
		}

		void MakeItems(int Count)
		{
			CItemDesc Desc = CGame.ajd.arf[(int)m_ItemType][F < 0 ? UnityEngine.Random.Range(0, CGame.ajd.arf[(int)m_ItemType].Length) : F];
			for (int i = 0; i < Count; i++)
			{
				if (m_ItemType == CItemDesc.Z.D)
				{
					Vector3 Dir = GetDir(bbm);
					Vector3 Pos = m_TheLevel.GetPos(m_Row, m_Col) + new Vector3(0f, m_Cell.bdt + m_Cell.bdu * 0.5f, 0f);
					CProjectileDesc Projectile = (CProjectileDesc)Desc;
					CProjectile.New(Projectile, new CLocation(m_TheLevel.aza, m_Row, m_Col, bbm, false), Pos, Dir, Projectile.Speed, global::B.K.noPoint, null, null, 0f, null, null, false, this);
				}
				else
				{
					CItem Item = CItem.New(Desc, d, m_GenUpgrade, m_RandomSubId, m_TheLevel.aza, m_Row, m_Col, m_Cell, global::b.W.e);
					Item.mGenerator = this;
				}
				LevelNumOut++;
			}
		}

		internal void GetTip(CStringBuilder Tip)
		{
			if (bca == CLevel.J.j.a)
			{
				if (F >= 0 && F < CGame.ajd.aqz.Length)
					Tip += "\n" + D + "x " + CMenuSys.GetText(CGame.ajd.aqz[F].bsl, true, 0) + " / " + d;
			}
			else if (F >= 0 && F < CGame.ajd.arf[(int)m_ItemType].Length)
			{
				Tip += "\n" + CMenuSys.GetText(CGame.ajd.arf[(int)m_ItemType][F].axu, true, 0) + " / " + d;
			}
			Tip += "\n" + CMenuSys.GetText("GenMaxTotal") + ": " + (B < 0 ? "-" : B.ToString());
			Tip += "\n" + CMenuSys.GetText("GenMaxAlive") + ": " + m_MaxNbMob;
			Tip += "\n" + CMenuSys.GetText("DelayAtStart") + ": " + m_MaxCreationSeconds + CMenuSys.GetText(global::c.b.aL);
			if (m_OnlyIfNoMobs)
				Tip += "\n" + CMenuSys.GetText("OnlyNotVisible");
		}

		/// <summary>
		/// Projectiles made hurt by the generator's own damage (its item usage value), scaled.
		/// </summary>
		internal float GetDamage(float Coeff)
		{
			return m_ItemUsageValue * (Coeff < 0f ? 1f : Coeff);
		}

		internal bool IsDamaging()
		{
			return m_ItemType == CItemDesc.Z.D && m_ItemUsageValue > 0;
		}

		internal override void SaveDynamic(CTooFile Fp)
		{
			Fp.WriteInt(a);
			Fp.WriteInt(B);
			Fp.WriteInt(LevelNumOut);
			Fp.WriteInt(m_Invocations);
			Fp.WriteDouble(bbn);
			Fp.WriteInt(Seed);
		}

		internal override void LoadDynamic(CTooFile Fp, CLevel.m Cell)
		{
			a = Fp.ReadInt();
			B = Fp.ReadInt();
			LevelNumOut = Fp.ReadInt();
			m_Invocations = Fp.ReadInt();
			bbn = Fp.ReadDouble();
			Seed = Fp.ReadInt();
		}

		internal override void SaveFields(CTooFile Fp)
		{
			Fp.WriteByte((byte)bca);
			Fp.WriteByte((byte)bbm);
			Fp.WriteInt(B);
			Fp.WriteInt(D);
			Fp.WriteInt(d);
			Fp.WriteInt(F);
			Fp.WriteBool(bbs);
			Fp.WriteBool(m_AtLocationFix);
			Fp.WriteBool(m_AutoActivation);
			Fp.WriteBool(m_CanFall);
			Fp.WriteInt(m_GenerationChance);
			Fp.WriteByte((byte)m_GenUpgrade);
			Fp.WriteByte((byte)m_ItemType);
			Fp.WriteInt(m_ItemUsage);
			Fp.WriteInt(m_ItemUsageValue);
			Fp.WriteFloat(m_MaxCreationSeconds);
			Fp.WriteInt(m_MaxNbMob);
			Fp.WriteInt(m_MinNbMob);
			Fp.WriteByte((byte)m_MobGroupType);
			Fp.WriteInt(m_MobSpeedNum);
			Fp.WriteBool(m_OnlyIfNoMobs);
			Fp.WriteInt(m_PathToMobGroup);
			Fp.WriteShort(m_RandomSubId);
			Fp.WriteInt(m_SpeedOverLevel);
			Fp.WriteInt(Seed);
		}

		internal override void LoadFields(CTooFile Fp, CLevel Level, CLevel.m Cell, int Row, int Col)
		{
			bca = (CLevel.J.j)Fp.ReadByte();
			bbm = (global::b.v)Fp.ReadByte();
			B = Fp.ReadInt();
			D = Fp.ReadInt();
			d = Fp.ReadInt();
			F = Fp.ReadInt();
			if (bca == CLevel.J.j.a && F >= 0)
				F = CLevel.baf.m_MobIndex[F];
			bbs = Fp.ReadBool();
			m_AtLocationFix = Fp.ReadBool();
			m_AutoActivation = Fp.ReadBool();
			m_CanFall = Fp.ReadBool();
			m_GenerationChance = Fp.ReadInt();
			m_GenUpgrade = (CItemDesc.cb)Fp.ReadByte();
			m_ItemType = (CItemDesc.Z)(sbyte)Fp.ReadByte();
			if (bca == CLevel.J.j.A && F >= 0)
				F = CLevel.baf.m_ItemIndex[(int)m_ItemType][F];
			m_ItemUsage = Fp.ReadInt();
			m_ItemUsageValue = Fp.ReadInt();
			m_MaxCreationSeconds = Fp.ReadFloat();
			m_MaxNbMob = Fp.ReadInt();
			m_MinNbMob = Fp.ReadInt();
			m_MobGroupType = (CMobGroup.e)Fp.ReadByte();
			m_MobSpeedNum = Fp.ReadInt();
			m_OnlyIfNoMobs = Fp.ReadBool();
			m_PathToMobGroup = Fp.ReadInt();
			m_RandomSubId = Fp.ReadShort();
			m_SpeedOverLevel = Fp.ReadInt();
			Seed = Fp.ReadInt();
			Place(Level, Cell, Row, Col);
		}
	}

	// Barrier field: while not triggered, stops who it doesn't let through.
	internal class K : g
	{
		internal new global::C.P A;     // who goes through

		internal global::C.P m_Object { get { return A; } set { A = value; } }

		internal override void SetFromEditor(CLevel Level, CMapEditor Editor)
		{
			base.SetFromEditor(Level, Editor);
			A = 0;
			if (!Editor.bne)
				A |= global::C.P.A;
			if (!Editor.bnf)
				A |= global::C.P.a;
			if (!Editor.bng)
				A |= global::C.P.B;
		}

		internal override void CopyFrom(CLevel.g Src)
		{
			A = ((CLevel.K)Src).A;
		}

		internal override void SaveFields(CTooFile Fp)
		{
			Fp.WriteByte((byte)A);
		}

		internal override void LoadFields(CTooFile Fp, CLevel Level, CLevel.m Cell, int Row, int Col)
		{
			A = (global::C.P)Fp.ReadByte();
		}
	}

	// Effect field: an ability works on who stands in the cell, while the field is open.
	internal class k : g
	{
		internal CStringBuilder m_Ability = new CStringBuilder();
		internal int m_Duration = -1;		// seconds between two uses; -1: once per stay
		internal string m_Level = CLevel.bal;	// effect shown (CGameDb.FieldEffects)
		internal global::C.P m_Object;		// who isn't touched
		CGroup m_LastGroup;
		double m_NextTime;

		/// <summary>
		/// An ability that has no caster (a field, an item) works at once on its target.
		/// </summary>
		internal static void Apply(CAbilityDesc Ability, CAncestor Target, int Level, int AttackerLevel)
		{
			if (Target == null || Target.IsDead())
				return;
			if (Ability.IsDamaging())
			{
				CCombatEvent Ce = m_Game.NewCombatEvent(null, Target, Ability, Ability.GetDamageType(null), null, global::B.K.D);
				if (Ability.m_Friendly)
					Ce.DoHealing(Ability.GetDamage(CDictionary.A[AttackerLevel]), 1.5f, 0);
				else
					Ce.DoDamage(Ability.GetDamage(CDictionary.A[AttackerLevel]), 2, 0);
			}
			Ability.ApplyOnHit(null, Target);
		}

		/// <summary>
		/// Entering: the group stands in the cell this step (after its arrival); the ability works
		/// on it when it comes, then every m_Duration seconds.
		/// </summary>
		internal void Apply(CGroup Group, bool Entering)
		{
			if (bbb != global::b.X.B || (m_Object & Group.NoTriggerType()) != 0)
				return;
			double Now = m_Game.ale;
			if (Group == m_LastGroup && Entering && (m_Duration < 0 || Now < m_NextTime))
				return;
			m_LastGroup = Group;
			m_NextTime = Now + m_Duration;
			CAbilityDesc Ability = CGame.ajd.GetAbility(m_Ability.ToString(), null, true, true);
			if (Ability == null)
				return;
			if (Group.Is(CGroup.L.A))
			{
				foreach (CToon Toon in ((CParty)Group).bvt)
					m_Game.StartDot(null, Toon, Ability, null, null, Toon.B);
			}
			else
			{
				foreach (CMob Mob in ((CMobGroup)Group).bun)
					m_Game.StartDot(null, Mob, Ability, null, null, ((CEntity)Mob).B);
			}
		}

		internal override void SetFromEditor(CLevel Level, CMapEditor Editor)
		{
			base.SetFromEditor(Level, Editor);
			m_Duration = Editor.af;
			if (Editor.bnj != null)
				m_Ability = new CStringBuilder() + Editor.bnj.ToString();
			m_Level = Editor.aG >= 0 ? CGame.ajd.FieldEffects[Editor.aG].name : CLevel.bal;
			m_Object = 0;
			if (!Editor.bnc)
				m_Object |= global::C.P.A;
			if (!Editor.bnd)
				m_Object |= global::C.P.a;
		}

		internal override void CopyFrom(CLevel.g Src)
		{
			CLevel.k Field = (CLevel.k)Src;
			m_Ability = new CStringBuilder() + Field.m_Ability.ToString();
			m_Duration = Field.m_Duration;
			m_Level = Field.m_Level;
			m_Object = Field.m_Object;
		}

		internal override void SaveFields(CTooFile Fp)
		{
			Fp.WriteString(m_Ability.ToString());
			Fp.WriteInt(m_Duration);
			Fp.WriteString(m_Level);
			Fp.WriteByte((byte)m_Object);
		}

		internal override void LoadFields(CTooFile Fp, CLevel Level, CLevel.m Cell, int Row, int Col)
		{
			m_Ability = new CStringBuilder() + Fp.ReadString();
			m_Duration = Fp.ReadInt();
			m_Level = Fp.ReadString();
			m_Object = (global::C.P)Fp.ReadByte();
		}
	}

	// Bridge field: a floor across the cell at a height (walked on from above, passed under).
	internal class L : g
	{
		internal new float a = 1.5f;    // height above the cell's floor
		internal float B = 0.2f;        // thickness
		internal CLevel.m.n bck = CLevel.m.n.a;	// kind of floor it is
		internal global::b.v bcl = global::b.v.C;	// direction it slopes up to (none: flat)
		internal int m_PassableAssetEnvNum;
		internal int m_PassableAssetNum = -1;
		protected GameObject m_Platform;

		internal float m_Height { get { return a; } set { a = value; } }
		internal global::b.v m_TransitionType { get { return bcl; } set { bcl = value; } }

		/// <summary>
		/// Its height at Coeff of the way from the centre (0) to the side Wall (1).
		/// </summary>
		internal float GetRelativeHeight(global::b.v Wall, float Coeff)
		{
			return GetRelativeHeight(GetDeltaPos(Wall, Coeff));
		}

		/// <summary>
		/// DeltaPos from the cell's centre. A sloping bridge meets the floor on its low side.
		/// </summary>
		internal float GetRelativeHeight(Vector3 DeltaPos)
		{
			if ((int)bcl >= 4)
				return a;
			return a * SlopeCoeff(bcl, DeltaPos);
		}

		internal override void SetFromEditor(CLevel Level, CMapEditor Editor)
		{
			base.SetFromEditor(Level, Editor);
			a = bbj == CLevel.g.H.d ? Editor.bnm : Editor.bnn;
			bcl = Editor.bms;
			int Asset = Editor.GetSelectedAsset(CEnv.p.A) - 1;
			m_PassableAssetEnvNum = Editor.bjo.age;
			m_PassableAssetNum = Asset;
			if (Asset >= 0)
				bck = GetCellTypeFromName(Level.GetEnv(m_PassableAssetEnvNum).GetCleanName(CEnv.p.A, Asset));
		}

		internal override void CopyFrom(CLevel.g Src)
		{
			CLevel.L Bridge = (CLevel.L)Src;
			a = Bridge.a;
			B = Bridge.B;
			bck = Bridge.bck;
			bcl = Bridge.bcl;
			m_PassableAssetEnvNum = Bridge.m_PassableAssetEnvNum;
			m_PassableAssetNum = Bridge.m_PassableAssetNum;
		}

		/// <summary>
		/// Its platform can be walked on and things fall onto it.
		/// </summary>
		internal override void Build(CLevel Level, CLevel.m Cell, int Row, int Col)
		{
			base.Build(Level, Cell, Row, Col);
			m_Platform = new GameObject("Platform");
			m_Platform.transform.parent = Cell.bdm.bau.transform;
			m_Platform.transform.localRotation = Quaternion.identity;
			BoxCollider Box = m_Platform.AddComponent<BoxCollider>();
			Box.center = new Vector3(0f, -B * 0.5f, 0f);
			Box.size = new Vector3(CellSize, B, CellSize);
			UpdatePlatform();
		}

		internal void UpdatePlatform()
		{
			if (m_Platform != null)
				m_Platform.transform.localPosition = new Vector3(0f, a, 0f);
		}

		internal override void Destroy3dObj()
		{
			base.Destroy3dObj();
			if (m_Platform != null)
				UnityEngine.Object.Destroy(m_Platform);
			m_Platform = null;
		}

		internal override void SaveFields(CTooFile Fp)
		{
			Fp.WriteFloat(a);
			Fp.WriteFloat(B);
			Fp.WriteByte((byte)bck);
			Fp.WriteByte((byte)bcl);
			Fp.WriteByte(m_PassableAssetEnvNum);
			Fp.WriteShort(m_PassableAssetNum);
		}

		internal override void LoadFields(CTooFile Fp, CLevel Level, CLevel.m Cell, int Row, int Col)
		{
			a = Fp.ReadFloat();
			B = Fp.ReadFloat();
			bck = (CLevel.m.n)Fp.ReadByte();
			bcl = (global::b.v)Fp.ReadByte();
			m_PassableAssetEnvNum = CLevel.baf.GetFileEnv(Fp.ReadByte());
			m_PassableAssetNum = Fp.ReadShort();
		}
	}

	// Lift: a platform going from stop to stop (its counter is the stop it goes to).
	internal class l : L
	{
		internal new int[] A = new int[] { 0 };	// stop heights, in hundredths of a unit
		internal new int B;             // current height, in hundredths of a unit
		internal CLocation bbe;         // cell of the lift
		internal float bce = 1f;        // speed, units per second
		internal bool bch;				// it falls (a script broke it)
		internal float[] m_Elevations = new float[] { 0f };
		internal string m_WalkSpeed = "1";

		internal CLocation m_LiftStartLoc { get { return bbe; } set { bbe = value; } }

		internal override void InitNew(CLevel Level, CLevel.m Cell, int Row, int Col)
		{
			bbe = new CLocation(Level.aza, Row, Col, global::b.v.C, false);
		}

		/// <summary>
		/// One fixed step toward the current stop; false once it is there.
		/// </summary>
		internal bool Move()
		{
			int Target = A[Mathf.Clamp(((CLevel.E)this).a, 0, A.Length - 1)];
			if (B == Target)
				return false;
			int Step = Mathf.Max(1, Mathf.RoundToInt(bce * 100f / 60f));
			SetRelativeHeight(B < Target ? Mathf.Min(Target, B + Step) : Mathf.Max(Target, B - Step));
			return B != Target;
		}

		/// <summary>
		/// Height in hundredths of a unit above the cell's floor.
		/// </summary>
		internal void SetRelativeHeight(int Height)
		{
			B = Height;
			a = Height * 0.01f;
			UpdatePlatform();
		}

		internal override void SetFromEditor(CLevel Level, CMapEditor Editor)
		{
			base.SetFromEditor(Level, Editor);
			m_WalkSpeed = Editor.bno ?? m_WalkSpeed;
			m_Elevations = new float[Mathf.Max(1, Editor.ag)];
			for (int i = 0; i < Editor.ag; i++)
				m_Elevations[i] = (float)Convert.ToDouble(Editor.ScriptParams[i], CultureInfo.InvariantCulture);
			SetStops();
		}

		void SetStops()
		{
			A = new int[m_Elevations.Length];
			for (int i = 0; i < A.Length; i++)
				A[i] = Mathf.RoundToInt(m_Elevations[i] * 100f);
			double Speed;
			bce = double.TryParse(m_WalkSpeed, NumberStyles.Float, CultureInfo.InvariantCulture, out Speed) ? (float)Speed : 1f;
			SetRelativeHeight(A[Mathf.Clamp(((CLevel.E)this).a, 0, A.Length - 1)]);
		}

		internal override void CopyFrom(CLevel.g Src)
		{
			base.CopyFrom(Src);
			CLevel.l Lift = (CLevel.l)Src;
			m_Elevations = (float[])Lift.m_Elevations.Clone();
			m_WalkSpeed = Lift.m_WalkSpeed;
			bbe = Lift.bbe != null ? new CLocation(Lift.bbe) : null;
			bch = Lift.bch;
			SetStops();
		}

		internal override void SaveDynamic(CTooFile Fp)
		{
			Fp.WriteInt(B);
			Fp.WriteBool(bch);
		}

		internal override void LoadDynamic(CTooFile Fp, CLevel.m Cell)
		{
			SetRelativeHeight(Fp.ReadInt());
			bch = Fp.ReadBool();
		}

		internal override void SaveFields(CTooFile Fp)
		{
			base.SaveFields(Fp);
			Fp.WriteShort(m_Elevations.Length);
			foreach (float Elevation in m_Elevations)
				Fp.WriteFloat(Elevation);
			Fp.WriteString(m_WalkSpeed);
		}

		internal override void LoadFields(CTooFile Fp, CLevel Level, CLevel.m Cell, int Row, int Col)
		{
			base.LoadFields(Fp, Level, Cell, Row, Col);
			m_Elevations = new float[Fp.ReadShort()];
			for (int i = 0; i < m_Elevations.Length; i++)
				m_Elevations[i] = Fp.ReadFloat();
			m_WalkSpeed = Fp.ReadString();
			bbe = new CLocation(Level.aza, Row, Col, global::b.v.C, false);
			SetStops();
		}
	}

	// Message field: a text the game reads when the party stands there ("NoLevelSave",
	// "TrackHpLoss#Start" ...).
	internal class M : CNamedField
	{
		internal string m_Path { get { return A; } set { A = value; } }

		internal bool Is(string Name)
		{
			return A == Name;
		}

		internal override void SetFromEditor(CLevel Level, CMapEditor Editor)
		{
			base.SetFromEditor(Level, Editor);
			if (Editor.bnl != null)
				A = Editor.bnl;
		}
	}

	// A cell as an element of the map's lists of visible cells.
	internal class CNode : CChainElement
	{
		internal CChainElement CHAIN { get { return a; } }

		internal virtual void Display(bool Show, bool Force)
		{
		}
	}

	// Cell.
	internal class m : CNode
	{
		[Flags]
		internal enum N
		{
			A = 1,		// floor height set by the editor's automatic height
			a = 2,		// ceiling height set by the editor's automatic height
			B = 4,		// reached by the current search (CMap.GetReachableCellInSphere)
			b = 8,		// shown (in sight)
			C = 16,		// shown with its whole level
			D = 32,		// discovered by the party (automap)
		}

		internal enum n
		{
			A = 0,		// no cell
			a = 1,		// floor
			B = 2,		// pit
			b = 3,		// trap door
			D = 6,		// pressure plate
			d = 7,		// stairs
			E = 8,		// ramp
		}

		internal new CLevel.C a;        // ceiling asset (layer CEnv.p.a)
		internal int B = CLevel.NoLevel;	// level above (through an open ceiling)
		internal CLevel.m.n bdl;        // cell type
		internal CLevel.C bdm;          // floor asset (layer CEnv.p.A), parent of the cell's objects
		internal CLevel.e[] bdn;        // walls, by (int)b.v
		internal CLevel.f[] bdo;        // corners, sides and centre, by b.W
		internal CChainList bdp;        // items
		internal CLevel.E bdq;          // switchable floor (trap door, plate)
		internal CSwitchTarget bdr;		// what the floor works (plate)
		internal CLevel.g bds;          // field
		internal float bdt;             // floor height
		internal float bdu = CLevel.DefaultRoomHeight;	// room height
		internal global::b.v bdv = global::b.v.C;		// floor slope direction
		internal global::b.v bdw = global::b.v.C;		// ceiling slope direction
		internal int bdy = CLevel.NoLevel;	// level below (through an open floor)
		internal CMobGroup bdz;
		internal uint bea;              // frame the cell was last seen
		internal float beb;             // border distance of that frame
		internal bool m_InPasteZone;
		internal bool m_Sloped;
		internal int Zone;
		internal CLevel.m.N m_Flags;
		internal LoadedGroup m_LoadedGroup;
		internal GameObject m_Plate;		// the pressure plate's trigger	// mob group read from the level file, made once all cells exist

		internal int mWallKit { get { return B; } set { B = value; } }
		internal global::b.v PassiveSwitch { get { return bdw; } set { bdw = value; } }
		internal global::b.v TriggerTarget { get { return bdv; } set { bdv = value; } }
		internal CLevel.C Tile { get { return bdm; } set { bdm = value; } }
		internal CLevel.m.n TileOrientation { get { return bdl; } set { bdl = value; } }
		internal CLevel.C Grnd { get { return a; } set { a = value; } }
		internal CLevel.C mGuiCell { get { return bdm; } set { bdm = value; } }
		internal CLevel.e[] Walls { get { return bdn; } set { bdn = value; } }
		internal CLevel.E Triggered { get { return bdq; } set { bdq = value; } }
		internal CSwitchTarget Switch { get { return bdr; } set { bdr = value; } }
		internal CLevel.g Field { get { return bds; } set { bds = value; } }
		internal float Height1 { get { return bdt; } set { bdt = value; } }
		internal float Height2 { get { return bdu; } set { bdu = value; } }
		internal float CellHeight { get { return bdu; } set { bdu = value; } }
		internal float mHeight { get { return bdu; } set { bdu = value; } }
		internal CMobGroup Mob { get { return bdz; } set { bdz = value; } }

		/// <summary>
		/// Shows or hides what is drawn under Obj (a cell, a mob, an item).
		/// </summary>
		internal static void DisplayToggle(bool Show, Transform Obj, bool Force)
		{
			if (Obj == null)
				return;
			foreach (Renderer Rend in Obj.GetComponentsInChildren<Renderer>())
				Rend.enabled = Show;
			foreach (Light Lit in Obj.GetComponentsInChildren<Light>())
				Lit.enabled = Show;
		}

		/// <summary>
		/// Saved game: the position of a wall's switch (Param is the wall).
		/// </summary>
		internal static void SaveGuiClickable(CTooFile Fp, int Param, CGuiClickable Clickable)
		{
			Fp.WriteByte(Param);
			Fp.WriteInt(Clickable.avu);
		}

		internal void CreateArrays()
		{
			a = new CLevel.C();
			bdm = new CLevel.C();
			bdn = new CLevel.e[4];
			for (int i = 0; i < bdn.Length; i++)
				bdn[i] = new CLevel.e { A = true };
			bdo = new CLevel.f[9];
			for (int i = 0; i < bdo.Length; i++)
				bdo[i] = new CLevel.f();
		}

		/// <summary>
		/// The cell's data (a copy for the editor's clipboard and undo); no 3D object is copied.
		/// </summary>
		internal void Copy(CLevel.m Src)
		{
			if (bdn == null)
				CreateArrays();
			// No cell (an empty spot pasted over, then undone): the copy is no cell either.
			if (Src == null)
			{
				Src = new CLevel.m();
				Src.CreateArrays();
			}
			a.CopyData(Src.a);
			B = Src.B;
			bdl = Src.bdl;
			bdm.CopyData(Src.bdm);
			for (int i = 0; i < bdn.Length; i++)
				bdn[i].CopyData(Src.bdn[i]);
			for (int i = 0; i < bdo.Length; i++)
				bdo[i].CopyData(Src.bdo[i]);
			bdp = null;
			if (Src.bdp != null)
			{
				bdp = new CChainList();
				foreach (CItem Item in Src.bdp)
					bdp.AddEnd(new CItem(Item));
			}
			if (Src.bdq != null)
			{
				bdq = new CLevel.E();
				bdq.CopyData(Src.bdq);
				bdq.bbd = bdm;
			}
			else
				bdq = null;
			bdr = CSwitchTarget.Clone(Src.bdr);
			bds = Src.bds != null ? Src.bds.Clone() : null;
			bdt = Src.bdt;
			bdu = Src.bdu;
			bdv = Src.bdv;
			bdw = Src.bdw;
			bdy = Src.bdy;
			bdz = Src.bdz != null ? new CMobGroup(Src.bdz) : null;
			m_Sloped = Src.m_Sloped;
			m_Flags = Src.m_Flags & (CLevel.m.N.A | CLevel.m.N.a);
		}

		internal void Clear(CLevel.m.N Flag)
		{
			m_Flags &= ~Flag;
		}

		internal void Set(CLevel.m.N Flag)
		{
			m_Flags |= Flag;
		}

		internal bool Is(CLevel.m.N Flag)
		{
			return (m_Flags & Flag) != 0;
		}

		/// <summary>
		/// The floor's kind, and the switchable and switch that go with it.
		/// </summary>
		internal void SetType(CLevel.m.n Type)
		{
			bdl = Type;
			m_Sloped = Type == CLevel.m.n.d || Type == CLevel.m.n.E;
			if (!m_Sloped)
				bdv = global::b.v.C;
			if (Type == CLevel.m.n.b || Type == CLevel.m.n.D)
			{
				if (bdq == null)
				{
					bdq = new CLevel.E();
					bdq.bbd = bdm;
				}
				bdq.m_Solid = Type == CLevel.m.n.b;
			}
			else
				bdq = null;
			if (Type == CLevel.m.n.D)
			{
				if (bdr == null)
					bdr = new CSwitchTarget();
			}
			else
				bdr = null;
		}

		/// <summary>
		/// Takes the cell's 3D objects away; Items: its items' too (else they are only unhooked).
		/// </summary>
		internal void ClearAll3dObj(bool Items)
		{
			if (bdz != null && bdz.bun != null)
			{
				foreach (CMob Mob in bdz.bun)
				{
					if (Mob.afp != null)
						Mob.DestroyObj();
				}
			}
			if (bdp != null)
			{
				foreach (CItem Item in bdp)
				{
					if (Items)
						Item.DestroyObj();
					else if (Item.afp != null)
						Item.afp.parent = null;
				}
			}
			if (bds != null)
				bds.Destroy3dObj();
			ClearParts(a);
			foreach (CLevel.e WallData in bdn)
				ClearParts(WallData.baw, WallData.a, WallData.B, WallData.bax.bas);
			foreach (CLevel.f Corner in bdo)
				ClearParts(Corner.bbi);
			ClearParts(bdm);
		}

		internal void ClearParts(params CLevel.C[] Slots)
		{
			foreach (CLevel.C Slot in Slots)
			{
				if (Slot.bau != null)
					UnityEngine.Object.Destroy(Slot.bau);
				Slot.bau = null;
			}
		}

		/// <summary>
		/// The cell leaves the level: its mob group and items go with it.
		/// </summary>
		internal void Uninit()
		{
			if (bdz != null)
				bdz.Uninit();
			ClearAll3dObj(true);
			bdz = null;
		}

		/// <summary>
		/// The mobs of the cell's group get their 3D objects.
		/// </summary>
		internal void FinalizeMob(bool Editor)
		{
			if (bdz == null || bdz.bun == null)
				return;
			foreach (CMob Mob in bdz.bun)
			{
				if (Mob.afp == null)
					Mob.Spawn();
			}
			// The group's height is the mobs' models' height, known once they are spawned.
			bdz.CalculateLimit();
		}

		internal void Add(CItem Item)
		{
			if (bdp == null)
				bdp = new CChainList();
			bdp.AddEnd(Item);
		}

		internal void DeleteItem(CItem Item)
		{
			bdp.Remove(Item);
			Item.DestroyObj();
		}

		/// <summary>
		/// What the field does to a group standing in the cell.
		/// </summary>
		internal void ApplyEffect(CGroup Group, bool Entering = false)
		{
			CLevel.k Effect = bds as CLevel.k;
			if (Effect != null)
				Effect.Apply(Group, Entering);
		}

		/// <summary>
		/// Things fall through a pit, an open trap door, or an empty lift shaft.
		/// </summary>
		internal bool FallThrough()
		{
			if (bdl == CLevel.m.n.B)
				return true;
			if (bdl == CLevel.m.n.b)
				return bdq != null && bdq.bbb != global::b.X.A;
			return false;
		}

		internal CLevel GetNextLevel(global::b.v Dir)
		{
			return CLevel.m_Map.GetLevel(GetNextLevelNum(Dir));
		}

		/// <summary>
		/// The level behind the wall Dir (a passage), or those above and below (c and C).
		/// </summary>
		internal int GetNextLevelNum(global::b.v Dir)
		{
			if (Dir == global::b.v.C)
				return bdy;
			if (Dir == global::b.v.c)
				return B;
			return bdn[(int)Dir].m_NextLevel;
		}

		internal CLevel.E GetSwitchable(global::b.v Wall)
		{
			if ((int)Wall < 4)
				return bdn[(int)Wall].bay;
			if (Wall == global::b.v.C)
				return bdq;
			if (Wall == global::b.v.c)
				return bds;
			return null;
		}

		internal CSwitchTarget GetSwitchTarget(global::b.v Wall)
		{
			if ((int)Wall < 4)
				return bdn[(int)Wall].baz;
			if (Wall == global::b.v.C)
				return bdr;
			if (Wall == global::b.v.c && bds is CLevel.I)
				return ((CLevel.I)bds).A;
			// A mob group's events (aggro, death, battle) from E on.
			if (Wall >= global::b.v.E && bdz != null && Wall - global::b.v.E < bdz.bvc.Length)
				return bdz.bvc[Wall - global::b.v.E];
			return null;
		}

		internal System.Collections.Generic.IEnumerable<CSwitchTarget> GetAllSwitchTargets()
		{
			foreach (CLevel.e WallData in bdn)
			{
				if (WallData.baz != null)
					yield return WallData.baz;
			}
			if (bdr != null)
				yield return bdr;
			if (bds is CLevel.I)
				yield return ((CLevel.I)bds).A;
			if (bdz != null && bdz.bvc != null)
			{
				foreach (CSwitchTarget Event in bdz.bvc)
				{
					if (Event != null)
						yield return Event;
				}
			}
		}

		internal CLevel.i GetTeleporter()
		{
			return bds as CLevel.i;
		}

		internal bool IsHidden()
		{
			return !IsRendered();
		}

		internal bool IsMobThere()
		{
			return bdz != null;
		}

		/// <summary>
		/// The cell's switch fires only for one facing: turning in the cell works it too.
		/// </summary>
		internal bool IsOrientedTrigger()
		{
			if (bdr != null && bdr.ceh != global::b.v.C)
				return true;
			CLevel.I Trigger = bds as CLevel.I;
			return Trigger != null && Trigger.A.ceh != global::b.v.C;
		}

		internal bool IsRendered()
		{
			return Is(CLevel.m.N.b) || Is(CLevel.m.N.C);
		}

		/// <summary>
		/// One sees through the floor (down) and ceiling (up) of the cell where things fall.
		/// </summary>
		internal bool SeeThrough()
		{
			return FallThrough();
		}

		internal bool Triggerable()
		{
			return bdq != null;
		}

		internal bool Triggering()
		{
			return bdr != null;
		}

		internal override void Display(bool Show, bool Force)
		{
			bool Was = IsRendered();
			if (Show)
				Set(CLevel.m.N.b);
			else
				Clear(CLevel.m.N.b);
			if ((Force || Was != IsRendered()) && bdm != null && bdm.bau != null)
				DisplayToggle(IsRendered(), bdm.bau.transform, Force);
		}

		////////////////////////////////////
		/// Level file
		///
		internal void SaveData(CTooFile Fp, CLevel Level)
		{
			Fp.WriteByte((byte)bdl);
			Fp.WriteFloat(bdt);
			Fp.WriteFloat(bdu);
			Fp.WriteByte((byte)bdv);
			Fp.WriteByte((byte)bdw);
			Fp.WriteByte((byte)(m_Flags & (CLevel.m.N.A | CLevel.m.N.a)));
			bdm.SaveData(Fp);
			a.SaveData(Fp);
			foreach (CLevel.e WallData in bdn)
				WallData.SaveData(Fp);
			foreach (CLevel.f Corner in bdo)
			{
				Fp.WriteByte((byte)Corner.bbh);
				Fp.WriteBool(Corner.A);
				Corner.bbi.SaveData(Fp);
			}
			Fp.WriteBool(bdq != null);
			if (bdq != null)
				bdq.SaveData(Fp);
			Fp.WriteBool(bdr != null);
			if (bdr != null)
				bdr.Save(Fp);
			Fp.WriteBool(bds != null);
			if (bds != null)
				bds.SaveFieldData(Fp);
			Fp.WriteShort(bdp != null ? bdp.Count : 0);
			if (bdp != null)
			{
				foreach (CItem Item in bdp)
				{
					Fp.WriteByte((byte)Item.axi.axt);
					Fp.WriteShort(Item.axi.axw);
					Fp.WriteShort(Item.B);
					Fp.WriteByte((byte)Item.axj);
					Fp.WriteShort(Item.GetExtendedSubId());
					Fp.WriteByte((byte)Item.afs);
				}
			}
			Fp.WriteBool(bdz != null);
			if (bdz != null)
			{
				Fp.WriteByte((byte)bdz.bup);
				Fp.WriteByte((byte)bdz.bul.bek);
				Fp.WriteBool(bdz.Is(CGroup.L.C));
				Fp.WriteShort(bdz.b);
				Fp.WriteShort(bdz.C);
				Fp.WriteString(bdz.bvd != null ? bdz.bvd.Name : string.Empty);
				for (int i = 0; i < bdz.bvc.Length; i++)
				{
					Fp.WriteBool(bdz.bvc[i] != null);
					if (bdz.bvc[i] != null)
						bdz.bvc[i].Save(Fp);
				}
				Fp.WriteByte(bdz.bun.Count);
				foreach (CMob Mob in bdz.bun)
				{
					Fp.WriteShort(Mob.brb.bsp);
					Fp.WriteShort(((CEntity)Mob).B);
					Fp.WriteByte((byte)Mob.afs);
					Fp.WriteByte((byte)Mob.aft);
					Fp.WriteShort(Mob.brm != null ? Mob.brm.Count : 0);
					if (Mob.brm != null)
					{
						foreach (CLoot Loot in Mob.brm)
							Loot.Save(Fp);
					}
				}
			}
		}

		/// <summary>
		/// Row, Col of the level. FromSave: items and mobs are skipped (the save brings them).
		/// </summary>
		internal void LoadData(CTooFile Fp, CLevel Level, int Row, int Col, bool FromSave)
		{
			int AbsRow = Row + Level.ayz, AbsCol = Col + Level.d;
			bdl = (CLevel.m.n)Fp.ReadByte();
			m_Sloped = bdl == CLevel.m.n.d || bdl == CLevel.m.n.E;
			bdt = Fp.ReadFloat();
			bdu = Fp.ReadFloat();
			bdv = (global::b.v)Fp.ReadByte();
			bdw = (global::b.v)Fp.ReadByte();
			m_Flags = (CLevel.m.N)Fp.ReadByte();
			bdm.LoadData(Fp);
			a.LoadData(Fp);
			foreach (CLevel.e WallData in bdn)
				WallData.LoadData(Fp);
			foreach (CLevel.f Corner in bdo)
			{
				Corner.bbh = (CLevel.f.G)Fp.ReadByte();
				Corner.A = Fp.ReadBool();
				Corner.bbi.LoadData(Fp);
			}
			if (Fp.ReadBool())
			{
				bdq = new CLevel.E();
				bdq.LoadData(Fp);
				bdq.bbd = bdm;
				bdq.m_Solid = bdl == CLevel.m.n.b;
			}
			if (Fp.ReadBool())
				bdr = new CSwitchTarget(Fp);
			if (Fp.ReadBool())
				bds = CLevel.g.LoadFieldData(Fp, Level, this, AbsRow, AbsCol);
			// Items and mobs stand on the cell's object: it is made before them.
			Level.BuildRoot(this, Row, Col);
			int NbItem = Fp.ReadShort();
			for (int i = 0; i < NbItem; i++)
			{
				int Group = Fp.ReadByte();
				int Index = Level.m_ItemIndex[Group][Fp.ReadShort()];
				int ItemLevel = Fp.ReadShort();
				CItemDesc.cb Quality = (CItemDesc.cb)Fp.ReadByte();
				short SubId = Fp.ReadShort();
				global::b.W Corner = (global::b.W)Fp.ReadByte();
				if (!FromSave)
					CItem.New(CGame.ajd.arf[Group][Index], ItemLevel, Quality, SubId, Level.aza, AbsRow, AbsCol, this, Corner);
			}
			if (Fp.ReadBool())
			{
				LoadedGroup Group = new LoadedGroup();
				Group.Behavior = (CMobGroup.e)Fp.ReadByte();
				Group.Dir = (global::b.v)Fp.ReadByte();
				Group.RandomLoot = Fp.ReadBool();
				Group.RoamDist = Fp.ReadShort();
				Group.RoamLevel = Fp.ReadShort();
				Group.Path = Fp.ReadString();
				Group.Events = new CSwitchTarget[3];
				for (int i = 0; i < Group.Events.Length; i++)
				{
					if (Fp.ReadBool())
						Group.Events[i] = new CSwitchTarget(Fp);
				}
				Group.Mobs = new LoadedMob[Fp.ReadByte()];
				for (int i = 0; i < Group.Mobs.Length; i++)
				{
					LoadedMob Mob = new LoadedMob();
					Mob.Num = Level.m_MobIndex[Fp.ReadShort()];
					Mob.Level = Fp.ReadShort();
					Mob.Corner = (global::b.W)Fp.ReadByte();
					Mob.Dir = (global::b.v)Fp.ReadByte();
					int NbLoot = Fp.ReadShort();
					for (int j = 0; j < NbLoot; j++)
					{
						if (Mob.Loot == null)
							Mob.Loot = new CChainList();
						Mob.Loot.AddEnd(new CLoot(Fp));
					}
					Group.Mobs[i] = Mob;
				}
				if (!FromSave)
					m_LoadedGroup = Group;
			}
		}

		/// <summary>
		/// The mob group read from the level file, with its mobs (their 3D objects come with the
		/// level's).
		/// </summary>
		internal void LoadMobGroup(CLevel Level, int Row, int Col)
		{
			LoadedGroup Loaded = m_LoadedGroup;
			m_LoadedGroup = null;
			CMobGroup Group = new CMobGroup(Level, this, Row + Level.ayz, Col + Level.d, Loaded.Dir, Loaded.RandomLoot, 0, 0, 0, Loaded.Behavior);
			bdz = Group;
			Group.b = Loaded.RoamDist;
			Group.C = Loaded.RoamLevel;
			for (int i = 0; i < Loaded.Events.Length; i++)
				Group.bvc[i] = Loaded.Events[i];
			foreach (LoadedMob Mob in Loaded.Mobs)
			{
				CMob NewMob = Group.Add(Mob.Num, Mob.Level, Mob.Corner, false, Mob.Dir);
				NewMob.brm = Mob.Loot;
			}
			Group.CalculateLimit();
			if (Loaded.Path.Length > 0)
				Group.SetPath(Level.GetPathIndex(Level.GetPath(Loaded.Path)), Level, true);
		}

		internal class LoadedGroup
		{
			internal CMobGroup.e Behavior;
			internal global::b.v Dir;
			internal bool RandomLoot;
			internal int RoamDist, RoamLevel;
			internal string Path;
			internal CSwitchTarget[] Events;
			internal LoadedMob[] Mobs;
		}

		internal class LoadedMob
		{
			internal int Num, Level;
			internal global::b.W Corner;
			internal global::b.v Dir;
			internal CChainList Loot;
		}

		////////////////////////////////////
		/// Saved game chunks (CGame.WriteChunk / LoadChunk)
		///
		/// <summary>
		/// The cell's place (CLevel.bae, H), then in pass 0 its discovered flag and the chunks of its
		/// switches, field and items, in pass 1 its mob group.
		/// </summary>
		internal void Save(CTooFile Fp, int Pass)
		{
			Fp.WriteShort(CLevel.bae);
			Fp.WriteShort(CLevel.H);
			if (Pass == 1)
			{
				CLevel.m_Game.WriteChunk(Fp, CGame.EChunk.MobGroup, bdz);
				return;
			}
			Fp.WriteBool(Is(CLevel.m.N.D));
			if (bdq != null)
				CLevel.m_Game.WriteChunk(Fp, CGame.EChunk.Switchable, this);
			if (bdr != null)
				CLevel.m_Game.WriteChunk(Fp, CGame.EChunk.SwitchTarget, this);
			for (int w = 0; w < bdn.Length; w++)
			{
				if (bdn[w].bay != null)
					CLevel.m_Game.WriteChunk(Fp, CGame.EChunk.WallSwitchable, this, w);
				if (bdn[w].baz != null)
					CLevel.m_Game.WriteChunk(Fp, CGame.EChunk.WallSwitchTarget, this, w);
				CGuiClickable Clickable = GetClickable(w);
				if (Clickable != null)
					CLevel.m_Game.WriteChunk(Fp, CGame.EChunk.ClickableItem, Clickable, w);
			}
			if (bds != null)
				CLevel.m_Game.WriteChunk(Fp, CGame.EChunk.Field, bds);
			if (bdp != null && bdp.Count > 0)
				CLevel.m_Game.WriteChunk(Fp, CGame.EChunk.LevelItem, this);
		}

		/// <summary>
		/// EndPos is the end of the cell's chunk: the cell's own chunks run up to it.
		/// </summary>
		internal void Load(CTooFile Fp, int Pass, long EndPos)
		{
			if (Pass == 0)
			{
				if (Fp.ReadBool())
					Set(CLevel.m.N.D);
				else
					Clear(CLevel.m.N.D);
			}
			while (Fp.GetPosition() < EndPos)
				CLevel.m_Game.LoadChunk(Fp, CGame.EChunk.None, null, this, CGame.EChunk.None, Pass);
		}

		CGuiClickable GetClickable(int Wall)
		{
			CLevel.e WallData = bdn[Wall];
			if (WallData.bax.bas.bau != null && WallData.bax.bas.bau.GetComponent<CGuiClickable>() != null)
				return WallData.bax.bas.bau.GetComponent<CGuiClickable>();
			if (WallData.baw.bau != null)
				return WallData.baw.bau.GetComponent<CGuiClickable>();
			return null;
		}

		/// <summary>
		/// Count, then each item's entity chunk (what it is, where, its id).
		/// </summary>
		internal void SaveItem(CTooFile Fp)
		{
			Fp.WriteShort(bdp.Count);
			foreach (CItem Item in bdp)
				CLevel.m_Game.WriteChunk(Fp, CGame.EChunk.Entity, Item);
		}

		/// <summary>
		/// The saved items replace those of the cell.
		/// </summary>
		internal void LoadItem(CTooFile Fp)
		{
			if (bdp != null)
			{
				foreach (CItem Old in bdp)
					Old.DestroyObj();
				bdp.Clear();
			}
			int Count = Fp.ReadShort();
			for (int i = 0; i < Count; i++)
			{
				CItem Item = new CItem();
				CLevel.m_Game.LoadChunk(Fp, CGame.EChunk.Entity, Item, this);
				Add(Item);
			}
		}

		internal void SaveSwitchable(CTooFile Fp)
		{
			bdq.SaveState(Fp);
		}

		internal void LoadSwitchable(CTooFile Fp)
		{
			bdq.LoadState(Fp);
		}

		internal void SaveSwitchTarget(CTooFile Fp)
		{
			bdr.SaveDynamic(Fp);
		}

		internal void LoadSwitchTarget(CTooFile Fp)
		{
			bdr.LoadDynamic(Fp);
		}

		internal void SaveWallSwitchable(CTooFile Fp, int Wall)
		{
			Fp.WriteByte(Wall);
			bdn[Wall].bay.SaveState(Fp);
		}

		internal void LoadWallSwitchable(CTooFile Fp)
		{
			bdn[Fp.ReadByte()].bay.LoadState(Fp);
		}

		internal void SaveWallSwitchTarget(CTooFile Fp, int Wall)
		{
			Fp.WriteByte(Wall);
			bdn[Wall].baz.SaveDynamic(Fp);
		}

		internal void LoadWallSwitchTarget(CTooFile Fp)
		{
			bdn[Fp.ReadByte()].baz.LoadDynamic(Fp);
		}

		internal void LoadGuiClickable(CTooFile Fp, bool Pass)
		{
			int Wall = Fp.ReadByte();
			int State = Fp.ReadInt();
			CGuiClickable Clickable = GetClickable(Wall);
			if (Clickable != null)
				Clickable.avu = State;
		}
	}

	// Note pinned on the automap.
	internal class z : CChainElement
	{
		internal new string A;          // text
		internal Vector2 bec;           // position
		internal Color bed;
		internal bool bef;              // folded

		internal z(Vector2 Pos, Color Color)
		{
			bec = Pos;
			bed = Color;
			A = "";
		}
	}
}
