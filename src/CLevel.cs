using System;
using UnityEngine;

// One level of the dungeon: a grid of cells with their walls, corners, fields and 3D objects.
internal class CLevel
{
	////////////////////////////////////
	/// Static members
	///
	internal static CGame m_Game;
	internal static CMap m_Map;
	internal static bool baa;
	internal static short bae;          // row of the cell being loaded (absolute)
	internal static short H;            // column of the cell being loaded (absolute)
	internal static CLevel baf;         // level being loaded
	internal static global::c.b[] bag;  // wall direction names, indexed by (int)b.v
	internal static string bal;         // field effect name meaning "none"

	internal static global::c.b[] DecodeMapStr { get { return bag; } }
	internal static global::c.b[] DecodeMapToChk { get { return bag; } }
	internal static global::c.b[] Wall { get { return bag; } }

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
	internal CLocation azf;     // party start
	internal CEnv azg;          // default environment
	internal CChainList azh;    // paths (CPath)
	internal CChainList azi;    // dead mob group start locations (CLocation)
	internal CChainList azj;    // notes (CLevel.z)
	internal CPath azk;         // selected path
	internal uint azm;          // frame the level was last displayed
	internal bool azn;
	internal bool azo;
	internal bool azp;
	internal bool azq;          // touched since the last save
	internal bool azt;          // displayed
	internal bool azu;
	internal int F;             // selected path index
	internal bool m_Visited;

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

	////////////////////////////////////
	/// Static helpers
	///
	internal static void StaticInit()
	{
		throw new NotImplementedException();
	}

	internal static bool Valid(CLevel.m Cell)
	{
		throw new NotImplementedException();
	}

	internal static bool FallThrough(CLevel.m.n Type)
	{
		throw new NotImplementedException();
	}

	internal static string CleanName(string Name)
	{
		throw new NotImplementedException();
	}

	internal static CLevel.m.n GetCellTypeFromName(string Name)
	{
		throw new NotImplementedException();
	}

	internal static CLevel.e.F GetWallTypeFromName(string Name)
	{
		throw new NotImplementedException();
	}

	internal static CLevel.g.H GetFieldTypeFromName(string Name)
	{
		throw new NotImplementedException();
	}

	internal static int GetKitType(CEnv.p EnvType, string Name)
	{
		throw new NotImplementedException();
	}

	internal static int GetNbNeededVars(global::b.w Type)
	{
		throw new NotImplementedException();
	}

	internal static bool IsDoor(CLevel.e.F Type, bool OnlyOpenable)
	{
		throw new NotImplementedException();
	}

	internal static bool IsRepeatableSwitch(global::b.w Type)
	{
		throw new NotImplementedException();
	}

	internal static bool IsTargettingSwitch(global::b.w Type)
	{
		throw new NotImplementedException();
	}

	internal static bool IsTriggeredByItem(CLevel.c.D Type)
	{
		throw new NotImplementedException();
	}

	internal static bool SeeThrough(ref CLevel.e Wall)
	{
		throw new NotImplementedException();
	}

	internal static object GetSavingCellLocation()
	{
		throw new NotImplementedException();
	}

	internal static global::b.v GetWall(string Name, string Context)
	{
		throw new NotImplementedException();
	}

	internal static global::b.v GetOppositeWall(global::b.v Wall)
	{
		throw new NotImplementedException();
	}

	internal static global::b.v GetLeftWall(global::b.v Wall)
	{
		throw new NotImplementedException();
	}

	internal static global::b.v GetRightWall(global::b.v Wall)
	{
		throw new NotImplementedException();
	}

	internal static global::b.v Turn(global::b.v Wall, int Steps)
	{
		throw new NotImplementedException();
	}

	internal static global::b.W Turn(global::b.W Corner, int Steps)
	{
		throw new NotImplementedException();
	}

	internal static Vector3 GetDir(global::b.v Wall)
	{
		throw new NotImplementedException();
	}

	internal static Vector3 GetDir(global::b.W Corner)
	{
		throw new NotImplementedException();
	}

	internal static global::b.v GetDir(int DeltaRow, int DeltaCol)
	{
		throw new NotImplementedException();
	}

	internal static global::b.W GetCorner(global::b.W Corner, global::b.v Wall, float Coeff)
	{
		throw new NotImplementedException();
	}

	internal static global::b.W GetCorner(global::b.v Wall, int Side)
	{
		throw new NotImplementedException();
	}

	internal static Quaternion GetRotation(global::b.v Wall, float Angle = 0f, float Tilt = 0f)
	{
		throw new NotImplementedException();
	}

	////////////////////////////////////
	/// Init / Uninit / Save / Load
	///
	internal void Init(CMap Map, int Num, CEnv Env, int NbRows, int NbCols, int FirstRow, int FirstCol, int BaseHeight)
	{
		throw new NotImplementedException();
	}

	internal void Uninit()
	{
		throw new NotImplementedException();
	}

	internal void Clear()
	{
		throw new NotImplementedException();
	}

	internal void Save(CTooFile Fp, int Pass)
	{
		throw new NotImplementedException();
	}

	internal void Save(string Name, object Unused, bool OnlyLevel)
	{
		throw new NotImplementedException();
	}

	internal void Load(CTooFile Fp, int Pass, long Version)
	{
		throw new NotImplementedException();
	}

	internal void Load(string Name, CMap Map, int Num, bool Finalize, bool Editor, int Version)
	{
		throw new NotImplementedException();
	}

	////////////////////////////////////
	/// Cells
	///
	internal CLevel.m GetCell(int Row, int Col)
	{
		throw new NotImplementedException();
	}

	internal CLevel.m GetCell(CLocation Loc)
	{
		throw new NotImplementedException();
	}

	internal CLevel.m GetCell(CLevel Level, int Row, int Col)
	{
		throw new NotImplementedException();
	}

	internal void SetCell(int Row, int Col, CEnv.p EnvType, int EnvNum, int AssetNum, int Wall, global::b.Y Mode)
	{
		throw new NotImplementedException();
	}

	internal void SetMob(int Row, int Col, CEnv.p EnvType, int GroupMode, int BrushMode, int AssetNum, global::b.v Dir, CMobGroup.e Behavior, int Speed, int SpeedOverLevel, int PathNum, bool CanFall)
	{
		throw new NotImplementedException();
	}

	internal CItem AddItem(int Row, int Col, global::b.W Corner, CItemDesc.Z Type, int AssetNum, int ItemLevel, CItemDesc.cb Quality, short SubId)
	{
		throw new NotImplementedException();
	}

	internal int FindFirstAvailableSubId(CItemDesc Desc, int Start)
	{
		throw new NotImplementedException();
	}

	internal CMobGroup FindMobGroupFromStartLocation(CLocation Loc)
	{
		throw new NotImplementedException();
	}

	internal CLevel.m GetNextCell(int Row, int Col, global::b.v Dir, out Vector3 Pos)
	{
		throw new NotImplementedException();
	}

	internal CLevel.m GetNextVisibleCell(CLevel.m Cell, CLocation Loc, out CLevel Level, global::b.y Mode)
	{
		throw new NotImplementedException();
	}

	internal CLevel.m GetNextVisibleCell(CLevel.m Cell, CLocation Loc, global::b.y Mode)
	{
		throw new NotImplementedException();
	}

	internal CLevel.m GetNextGlobalVisibleCell(CLevel.m Cell, int Row, int Col, global::b.v Dir, ref CLevel Level)
	{
		throw new NotImplementedException();
	}

	internal void SetAllAutoMapped()
	{
		throw new NotImplementedException();
	}

	internal void ZoneMoved(CLocation From, CLocation To, bool CheckOutsideReference)
	{
		throw new NotImplementedException();
	}

	////////////////////////////////////
	/// Size and position
	///
	internal void CalculateExtents(bool Finalize)
	{
		throw new NotImplementedException();
	}

	internal bool Cropping(int FirstRow, int FirstCol, int LastRow, int LastCol)
	{
		throw new NotImplementedException();
	}

	internal void GetAutoCropping(ref int FirstRow, ref int FirstCol, ref int LastRow, ref int LastCol)
	{
		throw new NotImplementedException();
	}

	internal void Resize(int FirstRow, int FirstCol, int LastRow, int LastCol)
	{
		throw new NotImplementedException();
	}

	internal bool MoveLevel(int DeltaRow, int DeltaCol, int DeltaHeight)
	{
		throw new NotImplementedException();
	}

	internal void MovePits(int DeltaRow, int DeltaCol, bool Apply)
	{
		throw new NotImplementedException();
	}

	internal void ReorderLevel(int Num)
	{
		throw new NotImplementedException();
	}

	internal void SetParentName()
	{
		throw new NotImplementedException();
	}

	internal void SetParentPos()
	{
		throw new NotImplementedException();
	}

	internal float GetStartX()
	{
		throw new NotImplementedException();
	}

	internal float GetStartZ()
	{
		throw new NotImplementedException();
	}

	internal Vector3 GetPos(int Row, int Col)
	{
		throw new NotImplementedException();
	}

	internal Vector3 GetExactCellPos(int Row, int Col)
	{
		throw new NotImplementedException();
	}

	internal CEnv GetEnv(int Num)
	{
		throw new NotImplementedException();
	}

	////////////////////////////////////
	/// Heights
	///
	internal float GetExactHeight(CLevel.m Cell, global::b.v Wall)
	{
		throw new NotImplementedException();
	}

	internal float GetExactHeight(CLevel.m Cell, global::b.W Corner)
	{
		throw new NotImplementedException();
	}

	internal float GetExactCeilingHeight(CLevel.m Cell, global::b.v Wall = global::b.v.C, float Coeff = 1f)
	{
		throw new NotImplementedException();
	}

	internal float GetExactCeilingHeight(CLevel.m Cell, global::b.W Corner)
	{
		throw new NotImplementedException();
	}

	internal float GetRelativeHeight(CLevel.m Cell)
	{
		throw new NotImplementedException();
	}

	internal float GetRelativeHeight(CLevel.m Cell, global::b.W Corner)
	{
		throw new NotImplementedException();
	}

	internal float GetRelativeHeight(CLevel.m Cell, Vector3 DeltaPos)
	{
		throw new NotImplementedException();
	}

	internal float GetRelativeHeight(CLevel.m Cell, global::b.v Wall, float Coeff)
	{
		throw new NotImplementedException();
	}

	internal float GetRelativeCeilingHeight(CLevel.m Cell, global::b.W Corner)
	{
		throw new NotImplementedException();
	}

	internal float GetRelativeCeilingHeight(CLevel.m Cell, Vector3 DeltaPos)
	{
		throw new NotImplementedException();
	}

	internal float GetWorldHeight(CLevel.m Cell, global::b.v Wall)
	{
		throw new NotImplementedException();
	}

	internal float GetWorldHeight(CLevel.m Cell, global::b.W Corner)
	{
		throw new NotImplementedException();
	}

	internal float GetWorldCeilingHeight(CLevel.m Cell, global::b.v Wall)
	{
		throw new NotImplementedException();
	}

	internal float GetLocalHeight(float WorldHeight, CLevel Level)
	{
		throw new NotImplementedException();
	}

	internal CEnv.CSlope GetSlope(CLevel.m Cell)
	{
		throw new NotImplementedException();
	}

	internal float GetSlopeHeight(CLevel.m Cell)
	{
		throw new NotImplementedException();
	}

	////////////////////////////////////
	/// Paths
	///
	internal CPath GetPath(int Num)
	{
		throw new NotImplementedException();
	}

	internal CPath GetPath(string Name)
	{
		throw new NotImplementedException();
	}

	internal int GetPathIndex(CPath Path)
	{
		throw new NotImplementedException();
	}

	internal void SelectPath(int Num)
	{
		throw new NotImplementedException();
	}

	internal void RemovePath(CPath Path, int Num)
	{
		throw new NotImplementedException();
	}

	internal void CheckPathName(CPath Path)
	{
		throw new NotImplementedException();
	}

	////////////////////////////////////
	/// 3D objects and play
	///
	internal void PreFinalizeCells()
	{
		throw new NotImplementedException();
	}

	internal void FinalizeAll(bool Editor, bool Items, bool Mobs)
	{
		throw new NotImplementedException();
	}

	internal void FinalizeWalls()
	{
		throw new NotImplementedException();
	}

	internal void FinalizeProps()
	{
		throw new NotImplementedException();
	}

	internal void FinalizeCorners()
	{
		throw new NotImplementedException();
	}

	internal void FinalizeItems(bool Editor)
	{
		throw new NotImplementedException();
	}

	internal void FinalizeTargetedItems()
	{
		throw new NotImplementedException();
	}

	internal void Display(bool Show, bool Force)
	{
		throw new NotImplementedException();
	}

	internal void SetPlayZone(bool InZone, bool Force)
	{
		throw new NotImplementedException();
	}

	internal void AnimateAllMob()
	{
		throw new NotImplementedException();
	}

	internal void PlayAmbience()
	{
		throw new NotImplementedException();
	}

	internal void Process()
	{
		throw new NotImplementedException();
	}

	////////////////////////////////////
	/// Nested types
	///

	// Asset slot: environment and asset number, and the 3D object built from them.
	internal class C
	{
		internal sbyte A;           // environment number
		internal short bat;         // asset number, -1 for none
		internal GameObject bau;

		internal int EnvNum { get { return A; } set { A = (sbyte)value; } }
		internal int AssetNum { get { return bat; } set { bat = (short)value; } }
		internal GameObject mBaseObj { get { return bau; } set { bau = value; } }
		internal int mWall { get { return bat; } set { bat = (short)value; } }

		internal string GetEdName(CLevel Level, CEnv.p EnvType)
		{
			throw new NotImplementedException();
		}
	}

	// Wall decoration: switch, holder or keyhole.
	internal class c
	{
		internal enum D
		{
			A = 0,
			C = 4,
		}

		internal enum d
		{
			a = 1,
		}

		internal CLevel.c.D bar;
		internal CLevel.C bas;
		internal bool m_Auto;

		internal bool Is(CLevel.c.d Flag)
		{
			throw new NotImplementedException();
		}

		internal bool Triggering(bool Activated, CSwitchTarget Target)
		{
			throw new NotImplementedException();
		}
	}

	// Switchable state: counter, animation state, trigger and reset.
	internal class E
	{
		internal int a;
		internal global::b.X bbb;       // initial state
		internal int bbc;               // switch position index
		internal CLevel.C bbd;

		internal global::b.X InitialState { get { return bbb; } set { bbb = value; } }
		internal int SwitchPositionIndex { get { return bbc; } set { bbc = value; } }

		internal void Anim(global::b.X State, bool ClosedWhenTriggered)
		{
			throw new NotImplementedException();
		}

		internal global::b.X GetState(bool Exact = false, float From = 0f, float To = 0f)
		{
			throw new NotImplementedException();
		}

		internal void Reset()
		{
			throw new NotImplementedException();
		}

		internal void Trigger()
		{
			throw new NotImplementedException();
		}

		internal bool Triggered()
		{
			throw new NotImplementedException();
		}
	}

	// Wall of a cell, indexed by (int)b.v.
	internal class e
	{
		internal enum F
		{
			a = 1,
			B = 2,
			C = 4,
			D = 6,
			d = 7,
			E = 8,
			e = 9,
			G = 12,
		}

		internal bool A;
		internal CLevel.C a;
		internal CLevel.C B;
		internal CLevel.e.F bav;
		internal CLevel.C baw;
		internal CLevel.c bax;
		internal CLevel.E bay;
		internal CSwitchTarget baz;

		internal CSwitchTarget Switch { get { return baz; } set { baz = value; } }

		internal new CLevel.e.F GetType()
		{
			throw new NotImplementedException();
		}

		internal bool Blocking()
		{
			throw new NotImplementedException();
		}

		internal bool BlockingForMap()
		{
			throw new NotImplementedException();
		}

		internal bool BlockingItem()
		{
			throw new NotImplementedException();
		}

		internal bool IsDoor(bool OnlyOpenable = false)
		{
			throw new NotImplementedException();
		}

		internal bool IsFake()
		{
			throw new NotImplementedException();
		}

		internal bool IsFlag(CLevel.e.F Flag)
		{
			throw new NotImplementedException();
		}

		internal bool IsHolder()
		{
			throw new NotImplementedException();
		}

		internal bool IsTriggeredByItem(bool Activated)
		{
			throw new NotImplementedException();
		}

		internal bool SeeThrough(global::b.y Mode)
		{
			throw new NotImplementedException();
		}

		internal bool Triggerable()
		{
			throw new NotImplementedException();
		}

		internal bool Triggering(bool Activated)
		{
			throw new NotImplementedException();
		}
	}

	// Corner (pillar) of a cell, indexed by wall * 2.
	internal class f
	{
		internal enum G
		{
			A = 0,
			B = 2,
			C = 4,
		}

		internal bool A;
		internal CLevel.f.G bbh;
		internal CLevel.C bbi;

		internal bool IsBlocking()
		{
			throw new NotImplementedException();
		}
	}

	// Field of a cell: the switchable content in the middle of the cell.
	internal class g : E
	{
		internal enum H
		{
			A = 0,
			a = 1,
			B = 2,
			b = 3,
			C = 4,
			c = 5,
			D = 6,
			d = 7,
			E = 8,
			e = 9,
		}

		internal CLevel.C A;            // body asset
		internal CLevel.g.H bbj;

		internal CLevel.C Body { get { return A; } set { A = value; } }
		internal CLevel.g.H Type { get { return bbj; } set { bbj = value; } }

		internal bool IsBridge()
		{
			throw new NotImplementedException();
		}

		internal bool TriggeredStateIsClosed()
		{
			throw new NotImplementedException();
		}

		internal void Save(CTooFile Fp)
		{
			throw new NotImplementedException();
		}

		internal void Load(CTooFile Fp, CLevel.m Cell, CLevel.g.H Type)
		{
			throw new NotImplementedException();
		}
	}

	// Dialog field.
	internal class h : g
	{
		internal new string A;          // dialog name

		internal string m_Name { get { return A; } set { A = value; } }
	}

	// Trap field.
	internal class I : g
	{
		internal new CSwitchTarget A;
		internal bool bbl;              // remote trigger

		internal CSwitchTarget m_Switch { get { return A; } set { A = value; } }
		internal bool RemoteTrigger { get { return bbl; } set { bbl = value; } }
	}

	// Teleporter field.
	internal class i : g
	{
		internal new CLocation A;       // target
		internal int bbk;

		internal CLocation m_Target { get { return A; } set { A = value; } }
	}

	// Generator field: spawns mobs or items.
	internal class J : g
	{
		internal enum j
		{
			A = 0,
			a = 1,
		}

		internal static new int A;      // next generator id

		internal static int m_NextId { get { return A; } set { A = value; } }

		internal new int a;             // id
		internal int B;                 // count to generate
		internal global::b.v bbm;       // start direction
		internal double bbn;            // next generation time
		internal bool bbs;
		internal CLevel.J.j bca;
		internal int D;
		internal int d;                 // level of what is generated
		internal int F;                 // mob or item number
		internal int LevelNumOut;       // generated things still alive
		internal int m_Invocations;      // delayed switches still pending from this generator
		internal bool m_AtLocationFix;
		internal bool m_AutoActivation;
		internal bool m_CanFall;
		internal int m_GenerationChance;
		internal CItemDesc.cb m_GenUpgrade;
		internal CItemDesc.Z m_ItemType;
		internal int m_ItemUsage;
		internal int m_ItemUsageValue;
		internal float m_MaxCreationSeconds;
		internal int m_MaxNbMob;
		internal int m_MinNbMob;
		internal CMobGroup.e m_MobGroupType;
		internal int m_MobSpeedNum;
		internal bool m_OnlyIfNoMobs;
		internal global::b.v m_PassageType { get { return bbm; } set { bbm = value; } }	// the editor reads it as the field's direction
		internal int m_PathToMobGroup;
		internal short m_RandomSubId;
		internal int m_SpeedOverLevel;
		internal int Seed;

		internal int Num { get { return a; } set { a = value; } }
		internal int Dependents { get { return LevelNumOut; } set { LevelNumOut = value; } }
		internal int m_Count { get { return B; } set { B = value; } }
		internal int m_Level { get { return d; } set { d = value; } }
		internal int m_Num { get { return F; } set { F = value; } }
		internal double m_NextInvokeTime { get { return bbn; } set { bbn = value; } }
		internal CLevel.J.j m_StartDirection { get { return bca; } set { bca = value; } }	// the editor switches on it as the kind (item or mob)

		internal void Activate()
		{
			throw new NotImplementedException();
		}

		internal void Deactivate()
		{
			throw new NotImplementedException();
		}

		internal bool Generate(double Time)
		{
			throw new NotImplementedException();
		}

		internal void GetTip(CStringBuilder Tip)
		{
			throw new NotImplementedException();
		}

		internal float GetDamage(float Coeff)
		{
			throw new NotImplementedException();
		}

		internal bool IsDamaging()
		{
			throw new NotImplementedException();
		}
	}

	// Gravity field.
	internal class K : g
	{
		internal new global::C.P A;     // objects not affected

		internal global::C.P m_Object { get { return A; } set { A = value; } }
	}

	// Ability field.
	internal class k : g
	{
		internal CStringBuilder m_Ability;
		internal int m_Duration;
		internal string m_Level;
		internal global::C.P m_Object;

		internal static void Apply(CAbilityDesc Ability, CAncestor Target, int Level, int AttackerLevel)
		{
			throw new NotImplementedException();
		}

		internal void Apply(CGroup Group, bool Entering)
		{
			throw new NotImplementedException();
		}
	}

	// Bridge or lift field.
	internal class L : g
	{
		internal new float a;           // height
		internal float B;               // thickness
		internal CLevel.m.n bck;
		internal global::b.v bcl;
		internal int m_PassableAssetEnvNum;
		internal int m_PassableAssetNum;

		internal float m_Height { get { return a; } set { a = value; } }
		internal global::b.v m_TransitionType { get { return bcl; } set { bcl = value; } }

		internal float GetRelativeHeight(global::b.v Wall, float Coeff)
		{
			throw new NotImplementedException();
		}

		internal float GetRelativeHeight(Vector3 DeltaPos)
		{
			throw new NotImplementedException();
		}
	}

	// Lift with several stops.
	internal class l : L
	{
		internal new int[] A;           // stop heights
		internal new int B;             // current height
		internal CLocation bbe;         // start location
		internal float bce;             // speed
		internal bool bch;
		internal float[] m_Elevations;
		internal string m_WalkSpeed;

		internal CLocation m_LiftStartLoc { get { return bbe; } set { bbe = value; } }

		internal bool Move()
		{
			throw new NotImplementedException();
		}

		internal void SetRelativeHeight(int Height)
		{
			throw new NotImplementedException();
		}
	}

	// Message field.
	internal class M : g
	{
		internal new string A;

		internal string m_Path { get { return A; } set { A = value; } }

		internal bool Is(string Name)
		{
			throw new NotImplementedException();
		}
	}

	internal class CNode : CChainElement
	{
		internal CChainElement CHAIN { get { return a; } }

		internal void Display(bool Show, bool Force)
		{
			throw new NotImplementedException();
		}
	}

	// Cell.
	internal class m : CNode
	{
		internal enum N
		{
			A = 0,
			a = 1,
			B = 2,
			b = 3,
			C = 4,
			D = 6,
		}

		internal enum n
		{
			B = 2,
			b = 3,
			D = 6,
			d = 7,
			E = 8,
		}

		internal new CLevel.C a;        // ceiling asset (layer CEnv.p.a)
		internal int B;                 // level above
		internal CLevel.m.n bdl;        // cell type
		internal CLevel.C bdm;          // floor asset (layer CEnv.p.A), parent of the cell's objects
		internal CLevel.e[] bdn;        // walls, by (int)b.v
		internal CLevel.f[] bdo;        // corners, by wall * 2
		internal CChainList bdp;        // items
		internal CLevel.E bdq;          // switchable floor
		internal CSwitchTarget bdr;
		internal CLevel.g bds;          // field
		internal float bdt;             // floor height
		internal float bdu;             // room height
		internal global::b.v bdv;
		internal global::b.v bdw;
		internal int bdy;               // level below, 65535 for none
		internal CMobGroup bdz;
		internal uint bea;              // frame the cell was last seen
		internal float beb;             // border distance of that frame
		internal bool m_InPasteZone;
		internal bool m_Sloped;
		internal int mWallKit;
		internal int Zone;
		internal global::b.v PassiveSwitch;
		internal global::b.v TriggerTarget;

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

		internal static void DisplayToggle(bool Show, Transform Obj, bool Force)
		{
			throw new NotImplementedException();
		}

		internal static void SaveGuiClickable(CTooFile Fp, int Param, CGuiClickable Clickable)
		{
			throw new NotImplementedException();
		}

		internal void CreateArrays()
		{
			throw new NotImplementedException();
		}

		internal void Copy(CLevel.m Src)
		{
			throw new NotImplementedException();
		}

		internal void Clear(CLevel.m.N Flag)
		{
			throw new NotImplementedException();
		}

		internal void Set(CLevel.m.N Flag)
		{
			throw new NotImplementedException();
		}

		internal bool Is(CLevel.m.N Flag)
		{
			throw new NotImplementedException();
		}

		internal void ClearAll3dObj(bool Items)
		{
			throw new NotImplementedException();
		}

		internal void FinalizeMob(bool Editor)
		{
			throw new NotImplementedException();
		}

		internal void Add(CItem Item)
		{
			throw new NotImplementedException();
		}

		internal void DeleteItem(CItem Item)
		{
			throw new NotImplementedException();
		}

		internal void ApplyEffect(CGroup Group, bool Entering = false)
		{
			throw new NotImplementedException();
		}

		internal bool FallThrough()
		{
			throw new NotImplementedException();
		}

		internal CLevel GetNextLevel(global::b.v Dir)
		{
			throw new NotImplementedException();
		}

		internal int GetNextLevelNum(global::b.v Dir)
		{
			throw new NotImplementedException();
		}

		internal CLevel.E GetSwitchable(global::b.v Wall)
		{
			throw new NotImplementedException();
		}

		internal CSwitchTarget GetSwitchTarget(global::b.v Wall)
		{
			throw new NotImplementedException();
		}

		internal CLevel.i GetTeleporter()
		{
			return bds as CLevel.i;
		}

		internal bool IsHidden()
		{
			throw new NotImplementedException();
		}

		internal bool IsMobThere()
		{
			throw new NotImplementedException();
		}

		internal bool IsOrientedTrigger()
		{
			throw new NotImplementedException();
		}

		internal bool IsRendered()
		{
			throw new NotImplementedException();
		}

		internal bool SeeThrough()
		{
			throw new NotImplementedException();
		}

		internal bool Triggerable()
		{
			throw new NotImplementedException();
		}

		internal bool Triggering()
		{
			throw new NotImplementedException();
		}

		internal void Save(CTooFile Fp, int Pass)
		{
			throw new NotImplementedException();
		}

		internal void Load(CTooFile Fp, int Pass, long Version)
		{
			throw new NotImplementedException();
		}

		internal void SaveItem(CTooFile Fp)
		{
			throw new NotImplementedException();
		}

		internal void LoadItem(CTooFile Fp)
		{
			throw new NotImplementedException();
		}

		internal void SaveSwitchable(CTooFile Fp)
		{
			throw new NotImplementedException();
		}

		internal void LoadSwitchable(CTooFile Fp)
		{
			throw new NotImplementedException();
		}

		internal void SaveSwitchTarget(CTooFile Fp)
		{
			throw new NotImplementedException();
		}

		internal void LoadSwitchTarget(CTooFile Fp)
		{
			throw new NotImplementedException();
		}

		internal void SaveWallSwitchable(CTooFile Fp, int Wall)
		{
			throw new NotImplementedException();
		}

		internal void LoadWallSwitchable(CTooFile Fp)
		{
			throw new NotImplementedException();
		}

		internal void SaveWallSwitchTarget(CTooFile Fp, int Wall)
		{
			throw new NotImplementedException();
		}

		internal void LoadWallSwitchTarget(CTooFile Fp)
		{
			throw new NotImplementedException();
		}

		internal void LoadGuiClickable(CTooFile Fp, bool Pass)
		{
			throw new NotImplementedException();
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
