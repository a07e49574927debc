/*
 * Loads and indexes one environment's prefab assets from Resources under Env/<Name>/, with one
 * folder per type 0 to 5 named by mEnvTypeNames plus a corner-quarter folder and a prop-alt
 * folder. The constructor calls LoadAll for each type. LoadAll strips name tags into clean names
 * and, given a default environment, merges in that environment's assets that this one lacks. The
 * constructor then moves any asset named Default to index 0, parses slope heights, builds the
 * weighted random table from the ini and caches kit types. Lookups by type and index rely on those
 * arrays staying aligned, and corner widths are measured lazily.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Globalization;

//////////////////
// Environment
//
// Contains an Env of Assets

internal class CEnv : CChainElement
{
	////////////////////////////////////
	/// Constants
	///
	public enum p
	{
		/// <summary>
		/// Values 0 to 5 index the six per-type arrays and mEnvTypeNames (0 is Floor, 3 Corner, 4
		/// Prop). GetAllObj maps g and H to the corner-quarter and prop-alt arrays, and the 14-slot
		/// arrays reach up to H = 13.
		/// </summary>
		A = 0,
		a = 1,
		B = 2,
		b = 3,
		C = 4,
		c = 5,
		D = 6,
		d = 6,
		E = 7,
		e = 8,
		F = 9,
		f = 10,
		G = 11,
		g = 12,
		H = 13,
		h = 14,
		L = 22,	// by the A=0, a=1, ... order; the editor's "no last brush" mark while targeting switches
	}
	/// <summary>
	/// Brush types under the names the editor's asset panel (CMapEditor.AssetPanel.cs) gives them; same values as p
	/// (Floor 0, Ceiling 1, Wall 2, Corner 3, Prop 4, Field 5, Mob 6, Item 7, EditCells 8, Dungeon 9). Tile layers
	/// are the first six. Ground is the wall brush (the only one with wall parts), Complements the cell edit brush.
	/// </summary>
	internal static class ELayer { internal const p Border = p.a, Ground = p.B, Deco = p.b, Props = p.C, Goal = p.c, Mobs = p.D, Items = p.E, Complements = p.e, Walls = p.F; }
	
	/// <summary>
	/// Tags that LoadAll strips from floor and corner names. The first sets the floor's
	/// mRandomAllowed entry to false, and the second is followed by a retarget number.
	/// </summary>
	internal const string mNoRandName = @"-NR";
	internal const string mRetargetName = @"-RR";

	////////////////////////////////////
	/// Members
	///
	internal UnityEngine.Object[][] mAllObjs;
	/// <summary>
	/// Corner-quarter prefabs, searched by name in FindCornerQuarter; with a default environment
	/// this also holds the default's quarters for corners this environment lacks.
	/// </summary>
	internal UnityEngine.Object[] mAllCorners;
	internal UnityEngine.Object[] mAllAltObjs;
	internal bool[][] mAllCornersInWall;
	/// <summary>
	/// Environment number; the constructor asserts it stays below 256.
	/// </summary>
	internal int age;
	internal string mName;
	internal string sLocalizedTextName { get { return CMenuSys.GetText(mName, true, 0); } }
	internal bool mUsed;
	internal CSlope[][] mSlopes;
	/// <summary>
	/// Per-corner width cache filled by GetCornerWidth; 0 marks an entry not yet measured.
	/// </summary>
	private float[] mCornerWidths;
	/// <summary>
	/// Scratch list of default-environment indices that LoadAll must merge in; it is cleared after
	/// each merge so the next call starts empty.
	/// </summary>
	private LinkedList<int> mAssetsOutOfEnv;
	private CEnvRandom[] mTable;
	internal int[][] mKitTypes;
	internal bool[] mPropIsLight;
	/// <summary>
	/// Per type: true for assets from this environment's own folder, false for those merged from
	/// the default; null when nothing was merged.
	/// </summary>
	internal bool[][] mAssetsInEnv;
	/// <summary>
	/// Floor entries only, false when the name carried the -NR tag; kept parallel to mAllObjs[A]
	/// through the merge and the Default move.
	/// </summary>
	internal bool[] mRandomAllowed;
	/// <summary>
	/// Corner entries only: the number parsed after the -RR tag, or 0 when there is none.
	/// </summary>
	internal int[] mRetargetWhenDestroyed;
	/// <summary>
	/// Only floors and corners get an array; other types stay null, so GetCleanName falls back to
	/// the raw name.
	/// </summary>
	internal string[][] mAllEnvCleanNames;

	internal CEnv(string Name, int Num, CEnv DefaultEnv, CTooIni EnvIni)
	{
		mName = Name;
		age = Num;
		CAssert.Check(age < 256, "Too Much Environments (Max = 255)");
		// From here on, Name is the Resources folder prefix, e.g. Stone becomes Env/Stone/.
		Name = "Env/" + Name + "/";
		mAllObjs = new UnityEngine.Object[6][];
		mSlopes = new CSlope[6][];
		Debug.Log("Loading Env: " + Name);
		// Must exist before the LoadAll calls below, which fill it and clear it.
		if (mAssetsOutOfEnv == null)
		{
			mAssetsOutOfEnv = new LinkedList<int>();
		}
		mTable = new CEnvRandom[6];
		mKitTypes = new int[6][];
		// 14 slots so that the types loaded after the loop, g (12) and H (13), can be indexed too.
		mAssetsInEnv = new bool[14][];
		mAllEnvCleanNames = new string[14][];

		for (int i = 0; i < 6; i++)
		{
			p EnvType = (p)i;
			bool HasSlopes = EnvType == p.A || EnvType == p.a;
			// Besides returning the objects, LoadAll sets this type's mAssetsInEnv, clean-name and
			// flag arrays.
			mAllObjs[i] = LoadAll(Name + mEnvTypeNames[i], EnvType, DefaultEnv);
			// An empty folder leaves mSlopes[i] null.
			if (HasSlopes && mAllObjs[i].Length > 0)
			{
				mSlopes[i] = new CSlope[mAllObjs[i].Length];
			}

			int SlopeNum = 0;
			foreach (UnityEngine.Object Obj in mAllObjs[i])
			{
				if (HasSlopes)
				{
					// CSlope is a struct, so Set and FindMatchingSlope are called on the array
					// element itself to change it in place.
					mSlopes[i][SlopeNum].Set(Obj.name);
					if (EnvType == p.a)
					{
						// Each ceiling writes its own index into every floor slope of the same
						// height; floors are loaded first as type 0.
						mSlopes[i][SlopeNum].FindMatchingSlope(mSlopes[(int)p.A], SlopeNum);
					}
					SlopeNum++;
				}
			}

			// Move the 'Default' asset to the first place
			int DefaultNum = -1;
			for (int k = 0; k < mAllObjs[i].Length; k++)
			{
				if (mAllObjs[i][k].name == "Default")
				{
					DefaultNum = k;
					break;
				}
			}
			// At index 0 nothing moves. Otherwise every parallel array rotates so that entries
			// 0..DefaultNum-1 move up by one, e.g. Default at 3 gives Default, old0, old1, old2.
			if (DefaultNum > 0)
			{
				UnityEngine.Object DefObj = mAllObjs[i][DefaultNum];
				// A parallel array is null when no merge happened or its type keeps no clean
				// names, so each one is saved and shifted only when present.
				bool DefInEnv = mAssetsInEnv[i] != null ? mAssetsInEnv[i][DefaultNum] : true;
				string DefCleanName = mAllEnvCleanNames[i] != null ? mAllEnvCleanNames[i][DefaultNum] : null;
				int DefRetarget = EnvType == p.b ? mRetargetWhenDestroyed[DefaultNum] : 0;
				// mRandomAllowed belongs to floors and mRetargetWhenDestroyed to corners, so each
				// is touched only for its own type.
				bool DefRandomAllowed = EnvType == p.A ? mRandomAllowed[DefaultNum] : false;
				CSlope DefSlope = HasSlopes ? mSlopes[i][DefaultNum] : new CSlope();
				for (int k = DefaultNum; k > 0; k--)
				{
					mAllObjs[i][k] = mAllObjs[i][k - 1];
					if (mAssetsInEnv[i] != null)
						mAssetsInEnv[i][k] = mAssetsInEnv[i][k - 1];
					if (mAllEnvCleanNames[i] != null)
						mAllEnvCleanNames[i][k] = mAllEnvCleanNames[i][k - 1];
					if (EnvType == p.A)
						mRandomAllowed[k] = mRandomAllowed[k - 1];
					else if (EnvType == p.b)
						mRetargetWhenDestroyed[k] = mRetargetWhenDestroyed[k - 1];
					if (HasSlopes)
						mSlopes[i][k] = mSlopes[i][k - 1];
				}
				mAllObjs[i][0] = DefObj;
				if (mAssetsInEnv[i] != null)
					mAssetsInEnv[i][0] = DefInEnv;
				if (mAllEnvCleanNames[i] != null)
					mAllEnvCleanNames[i][0] = DefCleanName;
				if (EnvType == p.A)
					mRandomAllowed[0] = DefRandomAllowed;
				else if (EnvType == p.b)
					mRetargetWhenDestroyed[0] = DefRetarget;
				if (HasSlopes)
					mSlopes[i][0] = DefSlope;
				// The floors linked to a moved ceiling follow it.
				if (EnvType == p.a)
				{
					for (int k = 0; k < mSlopes[(int)p.A].Length; k++)
					{
						int Link = mSlopes[(int)p.A][k].mMatchingSlope;
						// A link equal to DefaultNum becomes 0 and links below it shift up by one;
						// with DefaultNum 3, link 1 becomes 2, link 3 becomes 0 and link 5 stays.
						if (Link >= 0 && Link <= DefaultNum)
							mSlopes[(int)p.A][k].mMatchingSlope = Link == DefaultNum ? 0 : Link + 1;
					}
				}
			}

			// Random table from the Env section, or from the default Env one
			CTooIni.Section Section = EnvIni.FindSection(mName + "_" + mEnvTypeNames[i], false, false);
			// Looked up as <Env>_<Folder>, e.g. Stone_Floor; mName still holds the bare name,
			// without the Env/ prefix.
			if (Section == null && DefaultEnv != null)
			{
				Section = EnvIni.FindSection(DefaultEnv.mName + "_" + mEnvTypeNames[i], false, false);
			}
			// Built after the Default move, so table indices match the final order; kit types
			// below are aligned the same way.
			mTable[i] = new CEnvRandom(Section, mAllObjs[i], mAllEnvCleanNames[i]);

			mKitTypes[i] = new int[mAllObjs[i].Length];
			for (int k = 0; k < mAllObjs[i].Length; k++)
			{
				mKitTypes[i][k] = CLevel.GetKitType(EnvType, mAllObjs[i][k].name);
			}

			if (EnvType == p.C)
			{
				mPropIsLight = new bool[mAllObjs[i].Length];
				for (int k = 0; k < mAllObjs[i].Length; k++)
				{
					mPropIsLight[k] = mAllObjs[i][k].name.Contains("Burner");
				}
			}
		}

		// Loaded after the loop because LoadAll for type g reads the finished corner list and its
		// mAssetsInEnv.
		mAllCorners = LoadAll(Name + mEnvTypeNames[(int)p.b] + "Quarter", p.g, DefaultEnv);
		mCornerWidths = new float[mAllObjs[(int)p.b].Length];
		// Type H makes LoadAll return the folder unfiltered and unmerged.
		mAllAltObjs = LoadAll(Name + mEnvTypeNames[(int)p.C] + "Alt", p.H, DefaultEnv);
	}

	internal static string[] mWallDirections = { "Cl", "Cg", "Wl", "Cr", "Pp", "Fd" };
	internal static string[] mCwDir = { "N", "E", "S", "W" };
	internal static string[] mAllDir = {	"N", "NE", "E", "SE", "S", "SW", "W", "NW", "C" };
	internal static string[] mEnvTypeNames = {
		"Floor", "Ceiling", "Wall", "Corner", "Prop", "Field", "Mob", "Item"
	};

	internal static p GetEnvType(string Name)
	{
		// Maps a folder name to its type by position, e.g. Wall gives 2 (B).
		return (p)CToo.GetIndex(Name, mEnvTypeNames, "EnvType");
	}

	public override string ToString()
	{
		return mName;
	}

	/// <summary>
	/// Any value other than g or H indexes mAllObjs, which has six entries.
	/// </summary>
	UnityEngine.Object[] GetAllObj(p Type)
	{
		switch (Type)
		{
			case p.g:
				return mAllCorners;
			case p.H:
				return mAllAltObjs;
			default:
				return mAllObjs[(int)Type];
		}
	}

	internal string GetCleanName(p Type, int AssetNum)
	{
		if (mAllEnvCleanNames[(int)Type] != null)
		{
			return mAllEnvCleanNames[(int)Type][AssetNum];
		}
		return mAllObjs[(int)Type][AssetNum].name;
	}

	/// <summary>
	/// Loads every GameObject in Folder and returns the array the caller stores. For floors and
	/// corners it builds clean names and flags. With DefaultEnv it inserts the default's assets
	/// that are missing here and stores the per-type arrays on this environment.
	/// </summary>
	internal UnityEngine.Object[] LoadAll(string Folder, p Type, CEnv DefaultEnv)
	{
		UnityEngine.Object[] Objects = Resources.LoadAll(Folder, typeof(GameObject));

		// Prop alternates skip tag stripping and merging.
		if (Type == p.H)
		{
			return Objects;
		}

		// Remove NoRand tag for floors & Retarget tag for corners
		string[] CleanNames = null;
		bool[] RandomAllowed = null;
		int[] RetargetNums = null;

		if (Type == p.A)
		{
			RandomAllowed = new bool[Objects.Length];
			CleanNames = new string[Objects.Length];
			for (int i = 0; i < Objects.Length; i++)
			{
				int Index = Objects[i].name.IndexOf(mNoRandName);
				if (Index < 0)
				{
					CleanNames[i] = Objects[i].name;
					RandomAllowed[i] = true;
				}
				else
				{
					// E.g. Stone-NR gives the clean name Stone with RandomAllowed false; untagged
					// floors get true.
					CleanNames[i] = Objects[i].name.Remove(Index, mNoRandName.Length);
				}
			}
		}
		else if (Type == p.b)
		{
			RetargetNums = new int[Objects.Length];
			CleanNames = new string[Objects.Length];
			for (int i = 0; i < Objects.Length; i++)
			{
				int Index = Objects[i].name.IndexOf(mRetargetName);
				if (Index >= 0)
				{
					// Index moves past the tag to the first digit, and EndNum stops at the first
					// non-digit.
					Index += mRetargetName.Length;
					int EndNum = Index;
					for (; EndNum < Objects[i].name.Length; EndNum++)
					{
						char c = Objects[i].name[EndNum];
						if (c < '0' || c > '9')
							break;
					}
					if (EndNum > Index)
					{
						string StrNum = Objects[i].name.Substring(Index, EndNum - Index);
						// E.g. Pillar-RR12_X gives retarget 12 and clean name Pillar_X; a tag
						// without digits is simply removed and leaves 0.
						RetargetNums[i] = int.Parse(StrNum);
						Index -= mRetargetName.Length;
						CleanNames[i] = Objects[i].name.Remove(Index, EndNum - Index);
					}
					else
					{
						CleanNames[i] = Objects[i].name.Remove(Index - mRetargetName.Length, mRetargetName.Length);
					}
				}
				else
				{
					CleanNames[i] = Objects[i].name;
				}
			}
		}
		
		int EnvType = (int)Type;

		// Use a custom DefaultEnv ?
		if (DefaultEnv != null)
		{
			UnityEngine.Object[] DefObjects = DefaultEnv.GetAllObj(Type);

			for (int j = 0; j < DefObjects.Length; j++)
			{
				// Default names are compared in clean form for types 0 to 5 and raw for quarters.
				string Name = ((int)Type < 6) ? DefaultEnv.GetCleanName(Type, j) : DefObjects[j].name;

				// Don't add a Corner Quarter whose Corner belongs to this Env
				if (Type == p.g)
				{
					// A quarter belongs to the corner named before its last underscore, e.g.
					// Arch_2Q to Arch, which matches the names FindCornerQuarter builds.
					int Sep = Name.LastIndexOf('_');
					if (Sep > 0)
					{
						string StrEnd = Name.Substring(0, Sep);
						bool[] CornersInEnv = mAssetsInEnv[(int)p.b];
						UnityEngine.Object[] Corners = mAllObjs[(int)p.b];
						int c;
						for (c = 0; c < Corners.Length; c++)
						{
							// A null flag array means every corner here is this environment's own.
							if ((CornersInEnv == null || CornersInEnv[c]) && Corners[c].name == StrEnd)
								break;
						}
						if (c < Corners.Length)
							continue;
					}
				}

				int k;
				// Floors and corners match on clean names, so a different tag does not make an
				// asset count as missing.
				if (Type == p.A || Type == p.b)
				{
					for (k = 0; k < Objects.Length; k++)
					{
						if (CleanNames[k] == Name)
							break;
					}
				}
				else
				{
					for (k = 0; k < Objects.Length; k++)
					{
						if (Objects[k].name == Name)
							break;
					}
				}

				if (k == Objects.Length)
				{
					// Records, in default order, the default index of each asset this environment
					// lacks.
					mAssetsOutOfEnv.AddLast(j);
				}
			}

			if (mAssetsOutOfEnv.Count > 0)
			{
				UnityEngine.Object[] NewObjects = new UnityEngine.Object[Objects.Length + mAssetsOutOfEnv.Count];
				mAssetsInEnv[EnvType] = new bool[NewObjects.Length];

				bool KeepCleanNames = (Type == p.A || Type == p.b);
				if (KeepCleanNames)
					mAllEnvCleanNames[EnvType] = new string[NewObjects.Length];
				
				if (RandomAllowed != null)
					mRandomAllowed = new bool[NewObjects.Length];

				if (RetargetNums != null)
					mRetargetWhenDestroyed = new int[NewObjects.Length];
				
				int SrcDef = 0, Dst = 0;
				foreach (int i in mAssetsOutOfEnv)
				{
					UnityEngine.Object Asset = DefObjects[i];

					// Merges by string.Compare on raw names: this environment's objects that sort
					// before the next missing default asset are copied first, so two lists already
					// in name order stay in order.
					while (SrcDef < Objects.Length && string.Compare(Asset.name, Objects[SrcDef].name) > 0)
					{
						mAssetsInEnv[EnvType][Dst] = true;
						if (KeepCleanNames)
						{
							mAllEnvCleanNames[EnvType][Dst] = CleanNames[SrcDef];
						}
						if (RandomAllowed != null)
							mRandomAllowed[Dst] = RandomAllowed[SrcDef];
						if (RetargetNums != null)
							mRetargetWhenDestroyed[Dst] = RetargetNums[SrcDef];
						NewObjects[Dst++] = Objects[SrcDef++];
					}

					if (KeepCleanNames)
					{
						mAllEnvCleanNames[EnvType][Dst] = DefaultEnv.GetCleanName(Type, i);
					}
					if (RandomAllowed != null)
						mRandomAllowed[Dst] = DefaultEnv.mRandomAllowed[i];
					if (RetargetNums != null)
						mRetargetWhenDestroyed[Dst] = DefaultEnv.mRetargetWhenDestroyed[i];
					// The inserted default asset keeps false as its in-env flag, since new bool
					// arrays start false.
					NewObjects[Dst++] = Asset;
				}

				// Copies this environment's objects that sort after the last missing default
				// asset.
				while (SrcDef < Objects.Length)
				{
					mAssetsInEnv[EnvType][Dst] = true;
					if (KeepCleanNames)
					{
						mAllEnvCleanNames[EnvType][Dst] = CleanNames[SrcDef];
					}
					if (RandomAllowed != null)
						mRandomAllowed[Dst] = RandomAllowed[SrcDef];
					if (RetargetNums != null)
						mRetargetWhenDestroyed[Dst] = RetargetNums[SrcDef];
					NewObjects[Dst++] = Objects[SrcDef++];
				}
				mAssetsOutOfEnv.Clear();
				return NewObjects;
			}
		}

		// Without a merge, the arrays are stored as built and mAssetsInEnv stays null.
		if (RandomAllowed != null)
			mRandomAllowed = RandomAllowed;

		if (RetargetNums != null)
			mRetargetWhenDestroyed = RetargetNums;

		mAllEnvCleanNames[EnvType] = CleanNames;
		return Objects;
	}

	internal int GetAssetIndex(p Type, string Name)
	{
		// Linear search on clean names; returns -1 with a warning when the name is absent.
		for (int i = 0; i < mAllObjs[(int)Type].Length; i++)
		{
			if (GetCleanName(Type, i) == Name)
				return i;
		}
		Debug.LogWarning("Cannot find Asset '" + Name + "' of Type " + Type);
		return (-1);
	}

	internal UnityEngine.Object FindCornerQuarter(string CornerName, int NbQuarter)
	{
		int i;
		// E.g. Arch with 2 searches for Arch_2Q; returns null when absent.
		CornerName = CornerName + "_" + NbQuarter + "Q";
		for (i = 0; i < mAllCorners.Length; i++)
		{
			if (mAllCorners[i].name == CornerName)
			{
				return mAllCorners[i];
			}
		}
		return null;
	}

	internal UnityEngine.Object GetObj(p EnvType, int Asset)
	{
		return mAllObjs[(int)EnvType][Asset];
	}
	internal UnityEngine.Object GetProp(int Asset, ref CLevel.C WallKit)
	{
		UnityEngine.Object Obj;

		Obj = mAllObjs[(int)p.C][Asset];

		// The wall asset of the cell's kit supplies two optional name tags: from @ up to # selects
		// an alternate prop, and from # to the end a bonus variant.
		UnityEngine.Object Alt = GetObj(p.B, WallKit.mWall);
		string AltName = Alt.name;
		int BonusType = AltName.IndexOf('#');
		if (mAllAltObjs.Length != 0)
		{
			int AltTags = AltName.IndexOf('@');
			if (AltTags >= 0)
			{
				// alt first
				int StyleTag = Obj.name.IndexOf('#');
				// With wall Brick@Moss#Gold and prop Torch, AltTag is @Moss, FullAlt Torch@Moss
				// and FullTag Torch@Moss#Gold; the prop's own # suffix is dropped before the tag
				// is added.
				string AltTag = (BonusType < 0) ? AltName.Substring(AltTags) : AltName.Substring(AltTags, BonusType - AltTags);
				string FullAlt = (StyleTag < 0) ? (Obj.name + AltTag) : Obj.name.Substring(0, StyleTag) + AltTag;
				if (BonusType >= 0)
				{
					UnityEngine.Object SimpleAlt = null;
					string FullTag = FullAlt + AltName.Substring(BonusType);
					// One pass returns an exact FullTag match at once and remembers a FullAlt
					// match as the second choice.
					foreach (UnityEngine.Object Prop in mAllAltObjs)
					{
						if (Prop.name == FullTag)
							return Prop;
						if (Prop.name == FullAlt)
							SimpleAlt = Prop;
					}
					if (SimpleAlt != null)
						return SimpleAlt;
				}
				else
				{
					foreach (UnityEngine.Object Prop in mAllAltObjs)
					{
						if (Prop.name == FullAlt)
							return Prop;
					}
				}
			}
		}
		// Reached when no @ alternate was found: tries the bonus suffix alone, e.g. Torch#Gold,
		// but only for props without their own # suffix.
		if (BonusType >= 0)
		{
			int StyleTag = Obj.name.IndexOf('#');
			if (StyleTag < 0)
			{
				string FullAlt = Obj.name + AltName.Substring(BonusType);
				foreach (UnityEngine.Object Prop in mAllAltObjs)
				{
					if (Prop.name == FullAlt)
						return Prop;
				}
			}
		}
		return Obj;
	}
	
	internal int GetRandomAsset(CEnv.p EnvType, int Seed)
	{
		// -1 means this seed selects no random asset.
		return mTable[(int)EnvType].GetRandomIndex(Seed);
	}

	internal int GetKitType(CEnv.p EnvType, int Asset)
	{
		return mKitTypes[(int)EnvType][Asset];
	}

	internal bool IsFromCeiling(CEnv.p EnvType, int Asset)
	{
		return mAllObjs[(int)EnvType][Asset].name.Contains("CLG");
	}
	
	internal bool IsPropLight(int Asset)
	{
		return (mPropIsLight[Asset]);
	}

	internal CSlope GetSlope(CEnv.p Type, int AssetNum)
	{
		// Negative asset numbers read entry 0, which holds the Default asset when one exists.
		return mSlopes[(int)Type][Mathf.Max(0, AssetNum)];
	}

	internal int FindAsset(p EnvType, string Name, bool NeedToBeFromThisEnv = false)
	{
		for (int i = 0; i < mAllObjs[(int)EnvType].Length; i++)
		{
			if (mAllObjs[(int)EnvType][i].name == Name)
			{
				// An asset merged from the default environment counts as not found when
				// NeedToBeFromThisEnv is set.
				if (NeedToBeFromThisEnv && mAssetsInEnv[(int)EnvType] != null && !mAssetsInEnv[(int)EnvType][i])
					return -1;
				return i;
			}
		}
		return -1;
	}

	// Width of a Corner : the largest extent apart from its longest axis
	internal float GetCornerWidth(int Asset, GameObject Obj)
	{
		// Measured once and cached; a measured width of 0 is measured again on the next call.
		if (mCornerWidths[Asset] == 0f)
		{
			MeshFilter[] Meshes = Obj.GetComponentsInChildren<MeshFilter>();
			Vector3 Extents = Vector3.zero;
			for (int i = 0; i < Meshes.Length; i++)
			{
				for (int Axis = 0; Axis < 3; Axis++)
				{
					Extents[Axis] = Mathf.Max(Extents[Axis], Meshes[i].mesh.bounds.extents[Axis]);
				}
			}

			int Longest = 0;
			for (int Axis = 1; Axis < 3; Axis++)
			{
				if (Extents[Axis] > Extents[Longest])
					Longest = Axis;
			}
			// E.g. extents (0.2, 1.5, 0.3): y is longest, so the width is max(0.3, 0.2) = 0.3. On
			// a tie, the earlier axis counts as longest.
			mCornerWidths[Asset] = Mathf.Max(Extents[(Longest + 1) % 3], Extents[(Longest + 2) % 3]);
		}
		return mCornerWidths[Asset];
	}
	
	////////////////////////////////////
	/// variables
	///
	internal struct CSlope
	{
		internal void Set(string A)
		{
			// Only the two slope cell types parse a height; other names keep mMatchingSlope -1 and
			// their existing height and flags.
			CLevel.m.n t = CLevel.GetCellTypeFromName(A);
			mMatchingSlope = -1;
			if (t != CLevel.m.n.E && t != CLevel.m.n.d)
				return;
			int Sep = A.IndexOf('-');
			if (Sep < 0)
				return;

			A = A.Substring(Sep + 1);
			Sep = A.IndexOf('_');
			if (Sep > 0)
			{
				mFlags = System.Convert.ToInt32(A.Substring(Sep + 1));
				A = A.Substring(0, Sep);
			}
			mHeight = (float)System.Convert.ToDouble(A);
			// Heights smaller than 0.1 in size count as flat, and FindMatchingSlope skips flat
			// slopes.
			if (Mathf.Abs(mHeight) < 0.1f)
				mHeight = 0f;
		}
		
		internal void FindMatchingSlope(CSlope[] MatchingSlopes, int MatchingSlopeEnv)
		{
			if (mHeight == 0f)
				return;
			bool Found = false;
			for (int i = 0; i < MatchingSlopes.Length; i++)
			{
				// Every slope within 0.005 of this height gets linked, so several floors can point
				// at one ceiling; the last parameter carries the ceiling's asset index.
				if (Mathf.Abs(MatchingSlopes[i].mHeight - mHeight) < 0.005f)
				{
					MatchingSlopes[i].mMatchingSlope = MatchingSlopeEnv;
					Found = true;
				}
			}
			CAssert.Check(Found, "FindMatchingSlope: couldn't find a matching slope of Height: " + mHeight);
		}

		internal bool Match(ref CSlope A)
		{
			return CMath.Same(mHeight, A.mHeight) && mFlags == A.mFlags;
		}
		
		internal float mHeight;
		internal int mFlags;
		internal int mMatchingSlope;
	}

	internal struct CAssetRand
	{
		internal int mAssetNum;
		internal float mFreq;
	}

	internal class CEnvRandom
	{
		internal CEnvRandom(CTooIni.Section Section, UnityEngine.Object[] Objs, string[] CleanNames)
		{
			if (Section != null)
			{
				// Random is a comma list of entries, each an asset name with an optional
				// space-separated weight, e.g. Rock 2, Moss. RandFreq is a percentage: the default
				// 10 is stored as 0.1.
				string RndList = Section.GetString("Random", null);
				if (RndList != null)
				{
					string[] Rnds = CToo.GetToken(RndList, ',');
					mRandFreq = Section.GetFloat("RandFreq", 10.0f) * 0.01f;
					mFreq = new CAssetRand[Rnds.Length];
					for (int i = 0; i < Rnds.Length; i++)
					{
						string[] Couple = CToo.GetToken(Rnds[i], ' ');
						int AssetNum = 0;
						for (; AssetNum < Objs.Length; AssetNum++)
						{
							if (CleanNames != null)
							{
								if (CleanNames[AssetNum] == Couple[0])
									break;
							}
							else
							{
								if (Objs[AssetNum].name == Couple[0])
									break;
							}
						}
						if (AssetNum < Objs.Length)
						{
							mFreq[i].mAssetNum = AssetNum;
							mFreq[i].mFreq = 1.0f;
							if (Couple.Length > 1)
							{
								// A weight that fails to parse becomes 0, since TryParse zeroes
								// its out value.
								if (!float.TryParse(Couple[1], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out mFreq[i].mFreq))
								{
									Debug.LogWarning(string.Format("Incorrect Weight for entry '{0}' in 'Random' environment list '{1}'", Rnds[i], Section.Name));
								}
							}
							mFreqTotal += mFreq[i].mFreq;
						}
						else
						{
							// Unknown names keep weight 0 and add nothing to mFreqTotal.
							mFreq[i].mAssetNum = 0;
							Debug.LogWarning(string.Format("Unknown Asset for entry '{0}' in 'Random' environment list '{1}'", Rnds[i], Section.Name));
						}
					}
				}
			}
		}

		internal CAssetRand[] mFreq;
		internal float mFreqTotal;
		internal float mRandFreq;

		internal int GetRandomIndex(int Seed)
		{
			// Without a Random list, mRandFreq stays 0, so every seed returns -1.
			if (mRandFreq <= 0)
				return -1;
			float V = CToo.FastRand(Seed);
			if (V >= mRandFreq)
				return -1;
			// Values below mRandFreq are rescaled to 0..mFreqTotal and walked through the weights.
			// With mRandFreq 0.1 and weights 2 and 1, V 0.05 becomes 1.5 and picks the first
			// entry; V 0.08 becomes 2.4 and picks the second.
			V *= mFreqTotal / mRandFreq;
			for (int i = 0; i < mFreq.Length; i++)
			{
				V -= mFreq[i].mFreq;
				if (V <= 0.0f)
					return mFreq[i].mAssetNum;
			}
			// Reached only if no weight brings V to zero or below.
			return 0;
		}
	}
}
