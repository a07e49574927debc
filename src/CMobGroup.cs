/*
 * Keeps a group of CMob members that share one map cell as a unit: construction lays mobs out on
 * the cell's corners, CalculateLimit folds their descriptions into group-wide speeds, detection
 * values and L flags, and Save and Load stream the state in one fixed order. Process is the
 * per-update driver; it advances the running command (asv) in fixed 1/60 steps, settles each mob's
 * local position with gravity and fall damage, then dispatches on the behaviour buo to Roam,
 * Patrol or MoveToTarget, which start moves and turns through GoTo and Turn. Merge and Remove
 * reshuffle members across a 2x2 corner grid when groups meet or a mob dies. The base-class pairs
 * aso/asp (location now and at move start), asr/ass (cell now and before) and each cell's bdz
 * back-reference must change together, as GoTo, SetLocation and Merge do.
 */
using UnityEngine;
using System;

internal class CMobGroup : CGroup 
{ 
	/// <summary>
	/// Behaviour values. GetBehavior returns (e)index into buj, so the order here must follow buj:
	/// "Patrol" loads as e.B and "Attack" as e.b, and d has no name.
	/// </summary>
	internal enum e 
	{
		A,
		a,
		B,
		b,
		C,
		c,
		D,
		d,
	}

	private enum Line
	{
		Front, Side, Back
	}

	internal const int A = 4;
	internal const int a = 1;
	internal const int B = -2;		// Default roam value.

	/// <summary>
	/// Name table indexed by the integer value of e. GetBehavior searches it linearly, so
	/// reordering either list changes which behaviour a name loads as.
	/// </summary>
	internal static string[] buj =
	{
		"Guard",
		"Roam",
		"Patrol",
		"Attack",
		"Flee",
		"Sleep",
		"Ambush",
	};

	internal static string[] buk =
	{
		"Aggro",
		"Death",
		"Battle",
	};
					
	// Event.
	internal enum F { A, a, B, b }

	/// <summary>
	/// Roam distance override read by GetMaxRoamDist. The initial -2 yields 4, and TooFarToRoam
	/// applies no distance limit when the result is 0 or less.
	/// </summary>
	internal int b					= -2;
	/// <summary>
	/// Roam level override read by GetMaxRoamLevel. -2 yields 1, and any other negative value turns
	/// off the level check in TooFarToRoam.
	/// </summary>
	internal int C					= -2;

	/// <summary>
	/// Location given at Init. Roam limits measure from it, Dying records it in its level's azi
	/// list, and Merge copies the absorbed group's value over it when L.d is set.
	/// </summary>
	internal CLocation bul;
	/// <summary>
	/// Set to aso whenever FindTarget picks the party. After an L.g group's battle times out,
	/// Process searches again only if aso differs from it.
	/// </summary>
	internal CLocation bum;
	internal CChainList bun;
	/// <summary>
	/// Current behaviour. bup is the base one that SetBaseBehavior, LostAggro and flee timeouts
	/// return to.
	/// </summary>
	internal CMobGroup.e buo;
	internal CMobGroup.e bup;
	/// <summary>
	/// Stamp from asl.ale set at Init and on every Turn. Roam's threshold 3 / (now - buq + 1) keeps
	/// a fresh turn from being followed at once by another.
	/// </summary>
	internal double buq;
	/// <summary>
	/// Stamp of the last Roam random draw, so a draw with a free path ahead happens at most once
	/// per asl.ale unit. Turn also sets it.
	/// </summary>
	internal double bur;
	/// <summary>
	/// Stamp read by timed checks: FindTarget waits until bus + 5, CheckFlee until bus + 20, and a
	/// stuck flee turns to attack after bus + 15. With -10 the first search runs once asl.ale
	/// passes -5.
	/// </summary>
	internal double bus				= -10.0d;
	/// <summary>
	/// Stamp from Fighting. Process drops the aggro of L.g groups 10 after it, and MoveToTarget
	/// recruits a neighbouring group only when its but is more than 15 old.
	/// </summary>
	internal double but;
	/// <summary>
	/// Stamp from GotHit. Mobs regenerate with a flag that is true within 10 of it, and
	/// SetBehavior's achievement check needs it above zero.
	/// </summary>
	internal double buu;
	/// <summary>
	/// Roaming speed: the minimum bsw over members. GoTo uses it for roaming moves, and Add resets
	/// bux to it.
	/// </summary>
	internal float buv;
	/// <summary>
	/// Chase speed: the minimum bsv over members, replaced by buv when it comes out zero. Attack
	/// and flee moves and turns use it, and StepSound plays "Run" rather than "Roam" when bux is
	/// not below it.
	/// </summary>
	internal float buw;
	/// <summary>
	/// Speed in use, returned by GetCurrentSpeed. Process scales move progress, turn progress and
	/// mob interpolation by it.
	/// </summary>
	internal float bux;
	/// <summary>
	/// Height offset target for L.a groups. FindTarget and GoTo set it, and Process adds it to mob
	/// heights once a mob has left the previous cell.
	/// </summary>
	internal float buy;
	/// <summary>
	/// buy as it was when GoTo started a move. Mobs still over the previous cell use it when c is
	/// zero.
	/// </summary>
	internal float buz;
	/// <summary>
	/// Height offset that GoTo sets for mobs still over the previous cell. It is nonzero only when
	/// the floor or ceiling step into the new cell calls for it.
	/// </summary>
	internal float c;
	/// <summary>
	/// Largest btb among members. CalculateLimit computes it and FindTarget passes it to
	/// IsTargetInLOS.
	/// </summary>
	internal float D;
	/// <summary>
	/// Last turn command. Roam repeats it when both sides are open or only the back is, and GoTo
	/// and teleports reset it to A.
	/// </summary>
	private c.j m_LastTurn;
	/// <summary>
	/// Group whose aso is chased. It is set to asl.ako when aggro starts, cleared by LostAggro and
	/// inherited in Merge.
	/// </summary>
	internal CGroup bvb;

	/// <summary>
	/// Init, Load and the copy constructor create three slots. Slot 0 fires when SetBehavior enters
	/// e.b and slot 1 fires from Dying. Merge moves filled slots over from the absorbed group.
	/// </summary>
	internal CSwitchTarget[] bvc; // 0 = Aggro, 1= Death

	internal CPath bvd;												// Path.
	internal CPath.Z bve;											// Current path point.
	internal int bvf;												// Current path point index.

	internal int bvg;												// Current path level.

	/// <summary>
	/// Largest member B value. CalculateLimit computes it and Remove hands it to RandomLoot.
	/// </summary>
	internal int d;
	/// <summary>
	/// Largest bsu among members. FindTarget gives up at once when it is 0 or less unless the group
	/// already attacks; otherwise it serves as the search range.
	/// </summary>
	internal int E;
	/// <summary>
	/// Besides a future stamp, values at or below zero count blocked time in Patrol. The value
	/// falls by 1/60 per blocked step and jumps to -100.5 once it reaches -5. The group then roams
	/// until the value drops below -110, and it resets to 0.
	/// </summary>
	internal double bvh;											// Delay in patrolling path.
	/// <summary>
	/// Combined bub of the members. It starts from the first mob and becomes B.m.B when a non-A mob
	/// joins an A group or an A mob joins an a group.
	/// </summary>
	internal B.m bvi;
	/// <summary>
	/// Member with the highest btr, ties going to the higher buf. It plays the group's sounds and
	/// supplies the step-sound interval.
	/// </summary>
	internal CMob bvj;
	internal short bvk;
	/// <summary>
	/// Corner for each cell of Merge's 2x2 grid. It matches the switch in Merge that maps W.d, W.a,
	/// W.c and W.b to [0,0], [0,1], [1,0] and [1,1].
	/// </summary>
	private static b.W[,] s_MergeCorners = { { global::b.W.d, global::b.W.a }, { global::b.W.c, global::b.W.b } };
	/// <summary>
	/// Scratch state for Merge, allocated on first use and cleared at the start of each later call.
	/// m_MergeSavedCorners holds up to four corners for the rollback.
	/// </summary>
	private bool[,] m_MergeTaken;
	private CMob[,] m_MergeMobs;
	private b.W[] m_MergeSavedCorners;

	internal CMobGroup()
	{
	}

	/// <summary>
	/// Copies Src field by field. Locations are cloned, event slots go through CSwitchTarget.Clone,
	/// and each mob is rebuilt with this group as its owner. bvb, the path and its current point
	/// stay shared with Src. Src.bvc must hold at least three slots.
	/// </summary>
	internal CMobGroup(CMobGroup Src)
	{
		aso = new CLocation(Src.aso);
		asp = new CLocation(Src.asp);
		asq = Src.asq;
		asr = Src.asr;
		ass = Src.ass;
		ast = Src.ast;
		asu = Src.asu;
		asv = Src.asv;
		asw = Src.asw;

		base.Progress = Src.Progress;
		base.GroupHeight = Src.GroupHeight;
		base.D = ((CGroup) Src).D;
		base.d = ((CGroup) Src).d;
		base.E = ((CGroup) Src).E;
		StateFlags = Src.StateFlags;
		b = Src.b;

		bul = new CLocation(Src.bul);
		bum = new CLocation(Src.bum);
		buo = Src.buo;
		bup = Src.bup;
		buq = Src.buq;
		bur = Src.bur;
		buv = Src.buv;
		buw = Src.buw;
		bux = Src.bux;
		m_LastTurn = Src.m_LastTurn;
		bvb = Src.bvb;
		b = Src.b;
		C = Src.C;

		// Events.
		bvc = new CSwitchTarget[3];
		for (int i = 0; i < bvc.Length; i++)
		{
			bvc[i] = CSwitchTarget.Clone(Src.bvc[i]);
		}


		// Mobs.
		if (Src.bun != null)
		{
			bun = new CChainList();
			foreach (CMob mob in Src.bun)
			{
				bun.Add(new CMob(mob, this));
			}
		}
		else
		{
			bun = null;
		}

		// Path.
		bvd = Src.bvd;
		bvg = Src.bvg;
		bve = Src.bve;
		bvf = Src.bvf;
		bvh = Src.bvh;
	}

	internal CMobGroup(CLevel MapLevel, CLevel.m Cell, int Row, int Column, b.v Dir, bool RandomLoot, int NumDb = 0, int Nb = 0, int MobLevel = 0, e BaseBehavior = e.a)
	{
		Init(MapLevel, Cell, Row, Column, Dir, NumDb, Nb, MobLevel, RandomLoot, BaseBehavior);
	}	

	/// <summary>
	/// Write order must match Load field for field, including the trailing int and double. buv,
	/// buw, bvi, bvj, E and D are not written; Load rebuilds them from the mobs.
	/// </summary>
	internal void Save(CTooFile Fp) 
	{
		base.Save(Fp);
		Fp.WriteShort((short) b);
		Fp.WriteShort((short) C);

		bul.Save(Fp);
		bum.Save(Fp);
		Fp.WriteByte((byte) buo);
		Fp.WriteByte((byte) bup);
		Fp.WriteDouble(buq);
		Fp.WriteDouble(bur);
		Fp.WriteDouble(bus);
		Fp.WriteDouble(but);
		Fp.WriteDouble(buu);
		Fp.WriteFloat(bux);
		Fp.WriteFloat(buy);
		Fp.WriteFloat(buz);
		Fp.WriteFloat(c);
		Fp.WriteByte((byte) m_LastTurn);
		// bvb is stored only as a presence flag plus index 0, which Load maps back to asl.ako.
		Fp.WriteBool(bvb != null);
		if (bvb != null)
		{
			Fp.WriteInt(0);
		}

		for (int i = 0; i < bvc.Length; i++)
		{
			Fp.WriteBool(bvc[i] != null);
			if (bvc[i] != null)
			{
				bvc[i].Save(Fp);
			}
		}

		// The count is written as a byte, so the format holds at most 255 members. Each mob
		// follows as an Entity chunk in list order.
		Fp.WriteByte((byte) bun.Count);
		CMob lcMob = bun.A as CMob;
		while (lcMob != null)
		{
			asl.WriteChunk(Fp, CGame.EChunk.Entity, lcMob, 0);
			lcMob = ((CChainElement) lcMob).a as CMob;
		}

		// The path is stored by level index and name plus the point index, and Load resolves it
		// again through GetPath.
		Fp.WriteBool(bvd != null);
		if (bvd != null)
		{
			Fp.WriteShort((short) bvg);
			Fp.WriteString(bvd.Name);
			Fp.WriteShort((short) bvf);
			Fp.WriteDouble(bvh);
		}

		// Future version.
		Fp.WriteInt(0);
		Fp.WriteDouble(0.0d);
	}

	internal void Load(CTooFile Fp, CLevel.m Cell)
	{
		base.Load(Fp, Cell);
		b = Fp.ReadShort();
		C = Fp.ReadShort();

		bul = new CLocation(Fp);
		bum = new CLocation(Fp);
		buo = (e) Fp.ReadByte();
		bup = (e) Fp.ReadByte();
		buq = Fp.ReadDouble();
		bur = Fp.ReadDouble();
		bus = Fp.ReadDouble();
		but = Fp.ReadDouble();
		buu = Fp.ReadDouble();
		bux = Fp.ReadFloat();
		buy = Fp.ReadFloat();
		buz = Fp.ReadFloat();
		c = Fp.ReadFloat();
		m_LastTurn = (c.j) Fp.ReadByte();

		if (Fp.ReadBool())
		{
			// Save writes only index 0, which maps to asl.ako; any other value leaves bvb unset.
			int lcIndex = Fp.ReadInt();
			if (lcIndex == 0)
			{
				bvb = asl.ako;
			}
		}

		// Events.
		bvc = new CSwitchTarget[3];
		for (int i = 0; i < bvc.Length; i++)
		{
			if (Fp.ReadBool())
			{
				bvc[i] = new CSwitchTarget(Fp);
			}
		}
			
		// Mobs.
		int lcNewNb = Fp.ReadByte();
		// AddEnd keeps the list in the saved order.
		bun = new CChainList();
		for (int lcMob = 0; lcMob < lcNewNb; lcMob++)
		{
			CMob newMob = new CMob();
			asl.LoadChunk(Fp, CGame.EChunk.Entity, newMob, Cell, CGame.EChunk.None, 0);
			bun.AddEnd(newMob);
		}

		// Limits are rebuilt from the loaded members before the path is resolved, since buv and
		// buw are not in the file.
		CalculateLimit();

		// Path.
		if (Fp.ReadBool())
		{
			bvg = Fp.ReadShort();
			bvd = asm.GetLevel(bvg).GetPath(Fp.ReadString());
			bvf = Fp.ReadShort();
			bvh = Fp.ReadDouble();

			// Get path point.
			if (bvd != null)
			{
				// If the path name or the saved point index no longer resolves, SetPath(-1) clears
				// the path and turns e.B behaviours into e.A.
				bve = bvd.bxe.Get(bvf) as CPath.Z;
			}
			else
			{
				bve = null;
			}

			if (bve == null)
			{
				SetPath(-1, null);
			}
		}

		// Future version.
		Fp.ReadInt();
		Fp.ReadDouble();
	}

	/// <summary>
	/// Recomputes group values from every member in list order. L.a, L.E, L.F and L.f start set,
	/// and any member that fails their test clears them. L.D, L.G and L.g start cleared, and any
	/// member that qualifies sets them. Speeds take the minimum; GroupHeight, d, E and D take the
	/// maximum; bvj takes the highest btr. With an empty list, the speeds, bvi and bvj keep their
	/// old values.
	/// </summary>
	internal void CalculateLimit()
	{
		bool lcFirstPass = true;
		Set(CGroup.L.a);
		Set(CGroup.L.E);
		Clear(CGroup.L.D);
		Clear(CGroup.L.G);
		Clear(CGroup.L.g);
		Set(CGroup.L.f);
		Set(CGroup.L.F);
		base.GroupHeight = 0.0f;
		d = 0;
		CMob lcLast = null;
		CMob lcMob = bun.A as CMob;
		while (lcMob != null)
		{
			if (lcFirstPass)
			{
				lcFirstPass = false;
				buw = lcMob.brb.bsv;
				buv = lcMob.brb.bsw;
				bvi = lcMob.brb.bub;
				E = lcMob.brb.bsu;
				D = lcMob.brb.btb;
				bvj = lcMob;
			}
			else
			{
				buw = Mathf.Min(buw, lcMob.brb.bsv);
				buv = Mathf.Min(buv, lcMob.brb.bsw);
				E = Mathf.Max(E, lcMob.brb.bsu);
				D = Mathf.Max(D, lcMob.brb.btb);

				if (lcMob.brb.bub != global::B.m.A)
				{
					if (bvi == global::B.m.A)
					{
						bvi = global::B.m.B;
					}
				}
				else if (bvi == global::B.m.a)
				{
					bvi = global::B.m.B;
				}

				if (lcMob.brb.btr > bvj.brb.btr || (lcMob.brb.btr == bvj.brb.btr && lcMob.brb.buf > bvj.brb.buf))
				{
					bvj = lcMob;
				}
			}

			base.GroupHeight = Mathf.Max(base.GroupHeight, lcMob.brb.bsz);
			d = Mathf.Max(d, ((CEntity) lcMob).B);

			if (!lcMob.brb.btu)
			{
				Clear(CGroup.L.a);
			}

			// A member below 0.9 on this ratio clears L.E, and MoveToTarget then uses 2.5 instead
			// of 9.0 for base.E.
			if (lcMob.GetAttributeRatio(global::B.i.m, ((CEntity) lcMob).B) < 0.9f)	// Hot/Cold.
			{
				Clear(CGroup.L.E);
			}

			// A member with zero bsv sets L.D. L.F survives only if every member has zero bsv and
			// an AnimList with K. MoveToTarget and SetBehavior read L.D together with L.F to hide
			// or refuse attacks.
			if (CMath.IsZero(lcMob.brb.bsv))
			{
				Set(CGroup.L.D);

				if (lcMob.brb.AnimList == null || lcMob.brb.AnimList.K == null)
				{
					Clear(CGroup.L.F);
				}
			}
			else
			{
				Clear(CGroup.L.F);
			}

			// L.f stays set only while every mob has bst equal to bss, a corner with the W.a bit,
			// and the same brb and B as the member before it. Turn and Process then leave mob
			// positions alone while turning.
			if (lcMob.brb.bst != lcMob.brb.bss
				|| (lcMob.afs & global::b.W.a) == 0 
				|| (lcLast != null && (lcLast.brb != lcMob.brb || ((CEntity) lcLast).B != ((CEntity) lcMob).B)))
			{
				Clear(CGroup.L.f);
			}

			if (lcMob.brb.btx)
			{
				Set(CGroup.L.G);
			}

			if (lcMob.brb.btz)
			{
				Set(CGroup.L.g);
			}

			lcLast = lcMob;
			lcMob = ((CChainElement) lcMob).a as CMob;
		}

		// A zero chase speed falls back to the roaming speed.
		if (CMath.IsZero(buw))
		{
			buw = buv;
		}

		// L.D groups get L.f back regardless of the per-mob tests.
		if (Is(CGroup.L.D))
		{
			Set(CGroup.L.f);
		}
	}

	/// <summary>
	/// Linear search of buj. An unknown name trips CAssert.Check and yields e.A. Example: "Patrol"
	/// sits at index 2 and returns (e)2, which is e.B.
	/// </summary>
	internal static e GetBehavior(string Name)
	{
		for (int lcBehavior = 0; lcBehavior < buj.Length; lcBehavior++)
		{
			if (buj[lcBehavior] == Name)
			{
				return (e) lcBehavior;
			}
		}
		CAssert.Check(false, "Couldn't find Behavior '" + Name + "'");
		return e.A;
	}

	/// <summary>
	/// Places the group at Row/Column facing Dir on MapLevel, registers it in Cell through
	/// SetLocation, then adds Nb mobs of description NumDb. Corners are values on an eight-step
	/// ring taken &amp; 7, turned by Dir * 2 so the layout follows the facing.
	/// </summary>
	internal void Init(CLevel MapLevel, CLevel.m Cell, int Row, int Column, b.v Dir, int NumDb, int Nb, int MobLevel, bool RandomLoot, e BaseBehavior)
	{
		bul = new CLocation(MapLevel.aza, Row, Column, Dir, false);
		bum = new CLocation();
		bun = new CChainList();

		asq = MapLevel;
		asr = Cell;
		// Current and base behaviour both start at BaseBehavior.
		bup = (buo = BaseBehavior);
		asv = global::c.j.A;
		base.GroupHeight = 2.0f;
		bvk = (short) CGroup.asm.m_Version;

		bvc = new CSwitchTarget[3];
		SetLocation(bul, false, 0, false);

		if (RandomLoot)
		{
			Set(CGroup.L.C);
		}

		// With Nb zero the group keeps an empty list, and both CalculateLimit and the buq stamp
		// are skipped.
		if (Nb == 0)
		{
			return;
		}
		

		CMobDesc lcMobDesc = CGame.ajd.aqz[NumDb];
		for (int i = 0; i < Nb; i++)
		{
			b.W lcPlace;
			if (Nb > 1)
			{
				// Default spread: every other ring step, starting one step before the facing.
				// Example for Nb = 4, Dir = 0: (i * 2 - 1) & 7 gives 7, 1, 3, 5.
				lcPlace = (b.W) (i * 2 + (int) Dir * 2 - 1 & 7);
				if (Nb == 6)
				{
					// Six mobs use consecutive ring steps with 3 skipped, so lcI runs 0, 1, 2, 4,
					// 5, 6. bss == 3 shifts them by -1 and anything else by +1. Example for Dir =
					// 0 and bss == 3: 7, 0, 1, 3, 4, 5.
					int lcI = (i < 3) ? i : i + 1;
					if (lcMobDesc.bss == 3)
					{
						lcPlace = (b.W) (lcI + (int) Dir * 2 - 1 & 7);
					}
					else
					{
						lcPlace = (b.W) (lcI + (int) Dir * 2 + 1 & 7);
					}
				}
				else if (Nb == 3)
				{
					// Three mobs put the middle one (i == 1) at W.E and the other two four steps
					// apart. Example for Dir = 0: bss == 1 gives 0 and 4, and bst == 1 gives 6 and
					// 2.
					if (lcMobDesc.bss == 1)
					{
						if (i == 1)
						{
							lcPlace = global::b.W.E;
						}
						else
						{
							lcPlace = (b.W) ((int) Dir * 2 + i * 2 & 7);
						}
					}
					else if (lcMobDesc.bst == 1)
					{
						if (i == 1)
						{
							lcPlace = global::b.W.E;
						}
						else
						{
							lcPlace = (b.W) ((int) Dir * 2 - 2 + i * 2 & 7);
						}
					}
					else if (i == 2)
					{
						// Otherwise only the third mob moves, to (Dir + 2) * 2; with Dir = 0 the
						// three mobs take 7, 1 and 4.
						lcPlace = (b.W) (((int) Dir + 2) * 2 & 7);
					}
				}
				else if (Nb == 2)
				{
					// Two mobs sit four steps apart. With Dir = 0 they take 0 and 4 when bss == 1,
					// else 6 and 2.
					if (lcMobDesc.bss == 1)
					{
						lcPlace = (b.W) ((int) Dir * 2 + i * 4 & 7);
					}
					else
					{
						lcPlace = (b.W) ((int) Dir * 2 - 2 + i * 4 & 7);
					}
				}
			}
			else
			{
				lcPlace = global::b.W.E;
			}

			// b.v.C asks Add to use the group's own facing, and Finalize spawns each mob.
			Add(NumDb, MobLevel, lcPlace, true, global::b.v.C);
		}

		CalculateLimit();

		buq = asl.ale;
	}

	/// <summary>
	/// Creates the slot only when it is empty, so an existing target in it is kept.
	/// </summary>
	internal void InitEvent(F Event)
	{
		if (bvc[(int) Event] == null)
		{
			bvc[(int) Event] = new CSwitchTarget();
		}
	}

	/// <summary>
	/// True when no command is running (A), or in the f wait state that Process ends by timer or by
	/// animation.
	/// </summary>
	internal bool Idling()
	{
		return asv == global::c.j.A || asv == global::c.j.f;
	}

	/// <summary>
	/// The current behaviour follows only if it still equals the old base one. Otherwise the new
	/// base applies when LostAggro or a flee timeout restores bup.
	/// </summary>
	internal void SetBaseBehavior(e Behavior)
	{
		if (buo == bup)
		{
			SetBehavior(Behavior);
		}

		bup = Behavior;
	}

	/// <summary>
	/// Returns false when the change is refused and true once buo is set. Entering e.b replays
	/// animation values, marks the group as fighting, fires event slot 0, defaults bvb to asl.ako
	/// and staggers the mobs. Any other behaviour clears the mobs' targets.
	/// </summary>
	internal bool SetBehavior(e Behavior, bool Force = false)
	{
		// While fleeing (e.C), a switch to e.b needs Force, and L.D groups cannot switch at all.
		if (buo == e.C)
		{
			if ((Behavior == e.b && !Force) || Is(CGroup.L.D))
			{
				return false;
			}

			if (buo != e.C)
			{
				bus = asl.ale;
			}
		}
		else if (Behavior == e.b)
		{
			if (buo != e.b)
			{
				// Entering attack with a btr >= n.a member stamps the party's SavedTime2, which
				// Remove compares with LastUpdateTime before an elite achievement.
				CMob lcMob = bun.A as CMob;
				while (lcMob != null)
				{
					if (lcMob.brb.btr >= CMobDesc.n.a)
					{
						asl.ako.SavedTime2 = asl.ale;
						break;
					}
					lcMob = ((CChainElement) lcMob).a as CMob;
				}
			}
		}
		else
		{
			// Returning to e.a from attack after having been hit unlocks an achievement and sets
			// the party's CurrentLevel to its own level index.
			if (Behavior == e.a && buo == e.b && buu > 0.0d)
			{
				CAchievements.UnlockAchievement(global::B.l.D);
				asl.ako.CurrentLevel = asl.ako.asq.aza;
			}
		}

		// Stationary L.F groups refuse to attack from e.c or with bvi A unless the party stands
		// within one row and one column.
		if (Is(CGroup.L.F) && Is(CGroup.L.D) && Behavior == e.b)
		{
			if (buo == e.c || bvi == global::B.m.A) 
			{
				if (Mathf.Abs(asl.ako.aso.a - aso.a) > 1 || Mathf.Abs(asl.ako.aso.B - aso.B) > 1)
				{
					return false;
				}
			}
		}

		buo = Behavior;
		if (buo == e.b)
		{
			CMob lcMob = bun.A as CMob;
			while (lcMob != null)
			{
				lcMob.AnimCtrl.SetAnimValue(lcMob);
				lcMob = ((CChainElement) lcMob).a as CMob;
			}

			Fighting();

			if (bvc[0] != null)
			{
				asl.akp.Clicked(bvc[0], aso, global::b.v.E, false, true, global::C.P.a);
			}

			if (bvb == null)
			{
				bvb = asl.ako;
			}

			// A group caught mid-move under command a below chase speed switches to buw at once
			// and restarts Run on members not already running it.
			if (asv == global::c.j.a && bux < buw)
			{
				bux = buw;
				CMob lcMob2 = bun.A as CMob;
				while (lcMob2 != null)
				{
					if (!lcMob2.IsAnimPlaying(CMobDesc.AnimType.Run, true))
					{
						lcMob2.PlayAnim(CMobDesc.AnimType.Run, 0.0f);
					}
					lcMob2 = ((CChainElement) lcMob2).a as CMob;
				}
			}

			// FindFreeSpot hands out spots over the member count. Each mob's abq is raised to at
			// least asl.ale + spot * 0.07, so the values are spread 0.07 apart. Example: spot 2
			// adds 0.14.
			int lcNb = 0;
			int lcCursor = 0;
			CMob lcMob3 = bun.A as CMob;
			while (lcMob3 != null)
			{
				lcMob3.PlaySound("Taunt", true, 1.0f);
				int lcSpot = CParty.FindFreeSpot(ref lcCursor, bun.acv - lcNb, bun.acv);
				lcMob3.abq = System.Math.Max(lcMob3.abq, asl.ale + lcSpot * 0.07);
				lcMob3 = ((CChainElement) lcMob3).a as CMob;
				lcNb++;
			}
		}
		else
		{
			// Leaving attack clears every member's target, and entering e.c also resets abt to
			// t.A.
			CMob lcMob4 = bun.A as CMob;
			while (lcMob4 != null)
			{
				lcMob4.SetTarget(null);
				if (buo == e.c)
				{
					lcMob4.abt = CAncestor.t.A;
				}
				lcMob4 = ((CChainElement) lcMob4).a as CMob;
			}
		}
		return true;
	}

	/// <summary>
	/// A negative PathIndex clears the path; otherwise Level must be non-null. Patrol starts at the
	/// first point with no delay. When the path is Drawing, FindClosestPoint is set and asl.aks is
	/// false, it starts instead at the point matching aso.
	/// </summary>
	internal void SetPath(int PathIndex, CLevel Level = null, bool FindClosestPoint = true)
	{
		if (PathIndex < 0)
		{
			bvd = null;
			bvg = -1;
		}
		else
		{
			bvd = Level.GetPath(PathIndex);
			bvg = Level.aza;
		}

		bvf = 0;
		bvh = 0.0d;

		if (bvd != null)
		{
			bve = bvd.bxe.A as CPath.Z;
			// Find the point at the current location.
			if (!asl.aks)
			{
				if (bvd.Drawing && FindClosestPoint)
				{
					CPath.Z lcPatrol = bve;
					int lcIndex = 0;
					while (lcPatrol != null)
					{
						if (lcPatrol.SameThan(aso, false))
						{
							bve = lcPatrol;
							bvf = lcIndex;
							break;
						}
						lcPatrol = ((CChainElement) lcPatrol).a as CPath.Z;
						lcIndex++;
					}
				}
			}
		}
		else
		{
			bve = null;
		}

		// With no point to walk to, e.B is replaced by e.A in both the current and the base
		// behaviour.
		if (bve == null)
		{
			if (buo == e.B)
			{
				buo = e.A;
			}

			if (bup == e.B)
			{
				bup = e.A;
			}
		}
	}

	internal override float GetCurrentSpeed()
	{
		return bux;
	}

	/// <summary>
	/// A teleport first releases the old cell's back-reference and resolves any group standing on
	/// the target through Crush. After the base move it claims the new cell, resets the command and
	/// re-seats each mob.
	/// </summary>
	internal override void SetLocation(CLocation Loc, bool Teleport = false, int Turn = 0, bool TeleporterJustActivated = false)
    {
		b.v lcNewDir = asp.bek;
        CLevel.m lcFromCell = asr;
        
        if (Teleport)
        {
			if (asr.bdz == this)
			{
				asr.bdz = null;
			}

			Crush(asm.GetCell(Loc));
		}

		base.SetLocation(Loc, Teleport, Turn, TeleporterJustActivated);
		if (Teleport)
		{
			m_LastTurn = global::c.j.A;

			asr.bdz = this;

			// Reposition.
			int lcPlacementDelta = ((int) aso.bek - (int) lcNewDir) * 2;
			CMob lcMob = bun.A as CMob;
			while (lcMob != null)
			{
				lcMob.aft = aso.bek;
				lcMob.SetParent(asr.bdm.bau);
				lcMob.SetPosCorner(CLevel.Turn(lcMob.afs, lcPlacementDelta), false, 0.0f);
				lcMob = ((CChainElement) lcMob).a as CMob;
			}

			// Display and parenting follow the cell change before the group idles and plays its
			// spawn effects.
			PostChangeCell(lcFromCell);

			asv = global::c.j.A;
			ass = null;

			// Idle / Spawn.
			Idle();
			SpawnFx();
		}
	}

	internal void PostChangeCell(CLevel.m From, bool ReparentMob = false)
	{
		bool lcIsRendered = asr.IsRendered();
		// True when the new cell's IsRendered equals the old cell's IsHidden, for example rendered
		// now and hidden before; only then is each mob's display set to lcIsRendered. ReparentMob
		// moves mob transforms under the new cell's object either way.
		bool lcIsRenderedCondition = !(lcIsRendered ^ From.IsHidden());

		// Display.
		if (lcIsRenderedCondition || ReparentMob)
		{
			CMob lcMob = bun.A as CMob;
			while (lcMob != null)
			{
				if (lcIsRenderedCondition)
				{
					CLevel.m.DisplayToggle(lcIsRendered, lcMob.afp, false);
				}

				if (ReparentMob)
				{
					lcMob.afp.parent = asr.bdm.bau.transform;
				}
				
				lcMob = ((CChainElement) lcMob).a as CMob;
			}
		}
	}

	/// <summary>
	/// Drops the target, restores the base behaviour and stamps bus, so the next target search
	/// waits 5 and the next flee check waits 20.
	/// </summary>
	internal void LostAggro()
	{
		bvb = null;
		SetBehavior(bup);
		bus = asl.ale;
	}

	/// <summary>
	/// Uninits each member and drops the list. aso is nulled, so the group has no location
	/// afterwards.
	/// </summary>
	internal void Uninit()
	{
		if (bun != null)
		{
			CMob lcMob = bun.A as CMob;
			while (lcMob != null)
			{
				lcMob.Uninit();
				lcMob = ((CChainElement) lcMob).a as CMob;
			}
			bun = null;
		}

		aso = null;
	}

	internal int GetMaxRoamDist()
	{
		if (b != -2)
		{
			return b;
		}

		return 4;
	}

	internal int GetMaxRoamLevel()
	{
		if (C != -2)
		{
			return C;
		}

		return 1;
	}

	/// <summary>
	/// b.v.C stands for the group's facing. Speed minima are updated as members are added and bux
	/// is reset to buv, but flags, E, D and bvj wait for CalculateLimit, which Init runs after its
	/// loop.
	/// </summary>
	internal CMob Add(int NumDb, int MobLevel, b.W Corner, bool Finalize = true, b.v Dir = global::b.v.C)
	{
		if (Dir == global::b.v.C)
		{
			Dir = aso.bek;
		}

		CMob lcMob = new CMob(this, NumDb, MobLevel, asr, Dir, Corner, Finalize);
		bun.AddEnd(lcMob);

		if (bun.Count <= 1)
		{
			buw = lcMob.brb.bsv;
			buv = lcMob.brb.bsw;
		}
		else
		{
			buw = Mathf.Min(buw, lcMob.brb.bsv);
			buv = Mathf.Min(buv, lcMob.brb.bsw);
		}

		if (Finalize)
		{
			lcMob.Spawn();
		}

		bux = buv;

		return lcMob;
	}

	internal CLevel.m GetNextReachableCell(b.v WallDir, out int GoalRow, out int GoalCol, out CLevel NextLevel)
	{
		c.K lcReachable;
		float lcBorderHeight;
		return GetNextReachableCell(WallDir, out GoalRow, out GoalCol, out NextLevel, out lcReachable, out lcBorderHeight, false, null);
	}

	/// <summary>
	/// For L.G groups outside attacks, adds a wall test on top of the base lookup. The goal cell's
	/// walls WallDir + 3, WallDir and WallDir + 1 (all but WallDir + 2) must be of type F.a, and so
	/// must the matching wall of the neighbour beyond each one, or no cell is returned. Example:
	/// WallDir 0 checks walls 3, 0 and 1.
	/// </summary>
	internal CLevel.m GetNextReachableCell(b.v WallDir, out int GoalRow, out int GoalCol, out CLevel GoalLevel, out c.K Reachable, out float BorderHeight, bool ForAttack = false, CLocation FromLocation = null)
	{
		// Base.
		CLevel.m lcGoalCell = base.GetNextReachableCell(WallDir, out GoalRow, out GoalCol, out GoalLevel, out Reachable, out BorderHeight, ForAttack, FromLocation);

		// Validate how we get there: from a goal wall.
		if (Is(CGroup.L.G))
		{
			if (lcGoalCell != null && !ForAttack)
			{
				for (int i = 0; i < 3; i++)
				{
					b.v lcDir = (b.v) (((int) WallDir + 3 + i) & 3);
				
					// Try with the wall.
					CLevel.e.F lcWallType = lcGoalCell.bdn[(int) lcDir].GetType();
					if (lcWallType != CLevel.e.F.a)
					{
						return null;
					}

					// Try with the next cell, if any.
					Vector3 lcSpawnPosition;
					CLevel.m lcValidatingCell = GoalLevel.GetNextCell(GoalRow - GoalLevel.ayz, GoalCol - GoalLevel.d, lcDir, out lcSpawnPosition);
					if (lcValidatingCell != null)
					{
						lcWallType = lcValidatingCell.bdn[(int) CLevel.GetOppositeWall(lcDir)].GetType();
						if (lcWallType != CLevel.e.F.a)
						{
							return null;
						}

					}
				}
			}
		}

		return lcGoalCell;
	}

	/// <summary>
	/// Classifies a corner against the facing. It subtracts facing * 2 and wraps the result into
	/// -4..4; a distance of 0 or 1 is Front, 2 is Side, and 3 or 4 is Back, while W.E counts as
	/// Side. Example: facing 1, corner 7 gives 7 - 2 = 5, wrapped to -3, so Back.
	/// </summary>
	private Line GetLine(b.W Corner)
	{
		if (Corner == global::b.W.E)
		{
			return Line.Side;
		}

		int lcCorner = (int) Corner - ((int) aso.bek * 2);
		if (lcCorner > 4)
		{
			lcCorner -= 8;
		}
		else if (lcCorner < -4)
		{
			lcCorner += 8;
		}

		switch (Mathf.Abs(lcCorner))
		{
		case 0:
		case 1:
		default:
			return Line.Front;

		case 2:
			return Line.Side;

		case 3:
		case 4:
			return Line.Back;
		}
	}

	/// <summary>
	/// Unlinks Mob and refills the front line. It then recomputes limits, or ends the group when it
	/// empties, and handles loot and elite achievements for the removed mob.
	/// </summary>
	internal void Remove(CMob Mob, bool Uninit = true, bool CanSave = true)
	{
		bun.Remove(Mob);
		if (Uninit)
		{
			Mob.Uninit();
		}

		if (bun.acv > 0)
		{
			// Only when a front-line mob leaves a group of two or more that is not L.D are the
			// others shuffled, so the group keeps a front.
			if (bun.acv > 1 && !Is(CGroup.L.D) && GetLine(Mob.afs) == Line.Front)
			{
				b.v lcDir = aso.bek;

				// Create space and split the group line, if needed.
				bool lcMobFront = false;
				bool lcMobSide = false;
				CMob lcMobRest = bun.A as CMob;
				while (lcMobRest != null)
				{
					switch (GetLine(lcMobRest.afs))
					{
					case Line.Front:
						lcMobFront = true;
						break;

					case Line.Side:
						lcMobSide = true;
						break;
					}
					lcMobRest = ((CChainElement) lcMobRest).a as CMob;
				}

				// With no front left, the mobs step one corner along the facing, but only when
				// every remaining mob is in the back line.
				if (!lcMobFront)
				{
					int lcBackNb = 0;
					lcMobRest = bun.A as CMob;
					while (lcMobRest != null)
					{
						if (GetLine(lcMobRest.afs) == Line.Back)
						{
							lcBackNb++;
						}
						lcMobRest = ((CChainElement) lcMobRest).a as CMob;
					}

					if (lcBackNb == bun.acv)
					{
						lcMobFront = true;
						lcMobRest = bun.A as CMob;
						while (lcMobRest != null)
						{
							lcMobRest.SetPosCorner(CLevel.GetCorner(lcMobRest.afs, lcDir, 1.0f), true, 1.0f);
							lcMobRest = ((CChainElement) lcMobRest).a as CMob;
						}	
					}
				}
				else
				{
					// With a front remaining, a mob of the same size takes the vacated corner. The
					// first pass wants one exactly behind it (one step from the side line, two
					// from the back); the second pass accepts any side or back mob.
					lcMobFront = false;
					for (int i = 0; i < 2; i++)
					{	
						lcMobRest = bun.A as CMob;
						while (lcMobRest != null)
						{
							if (lcMobRest.brb.bst == Mob.brb.bst
								&& lcMobRest.brb.bss == Mob.brb.bss)
							{
								Line lcLine = GetLine(lcMobRest.afs);
								if ((lcMobSide && lcLine == Line.Side) || (!lcMobSide && lcLine == Line.Back))
								{
									if (CLevel.GetCorner(lcMobRest.afs, lcDir, lcMobSide ? 1.0f : 2.0f) == Mob.afs
										|| i > 0)
									{
										lcMobFront = true;
										lcMobRest.SetPosCorner(Mob.afs, true, 1.0f);
										break;
									}
								}
							}
							lcMobRest = ((CChainElement) lcMobRest).a as CMob;
						}

						if (lcMobFront)
						{
							break;
						}
					}
				}
				
				// L.B makes Process keep interpolating mob positions until they settle.
				if (lcMobFront)
				{
					Set(CGroup.L.B);
				}
			}

			CalculateLimit();
		}
		else
		{
			// With the last mob gone, the group dies and its cell is freed. asl.j is set only when
			// the party's ClearTarget returns false, the party is player-controlled and CanSave
			// allows it.
			Dying();

			// Bypass scroll when killing the last mob.
			asm.Clicked(aso, false, global::C.P.a, Is(CGroup.L.a), false);

			asr.bdz = null;
			if (!asl.ako.ClearTarget(null))
			{
				if (asl.ako.PlayerControlled && CanSave)
				{
					asl.j = true;
				}
			}
		}

		// Loot.
		if (bun.acv == 0 || (Is(CGroup.L.e) && Mob.brb.btr >= CMobDesc.n.a))
		{
			// Loot is rolled when the group empties, or, in an L.e group, for each btr >= n.a
			// death. RandomLoot gets the current cell and location, captured before asr and aso
			// roll back to the previous cell when less than half a move is done. L.C stays set
			// only while another btr >= n.a member remains.
			if (Is(CGroup.L.C))
			{
				// Undo transition if needed.
				CLevel.m lcRandomLootCell = asr;
				CLocation lcRandomLootLoc = aso;
				if (ass != null && base.Progress < 0.5f)
				{
					asr = ass;
					aso = asp;
				}
					 
				asl.ako.RandomLoot(d, lcRandomLootCell, lcRandomLootLoc, Mob, 0);
				Clear(CGroup.L.C);
				CMob lcMob = bun.A as CMob;
				while (lcMob != null)
				{
					if (lcMob.brb.btr >= CMobDesc.n.a)
					{
						Set(CGroup.L.C);
						break;
					}
					lcMob = ((CChainElement) lcMob).a as CMob;
				}
			}
		}

		// Elite.
		if (Mob.brb.btr >= CMobDesc.n.a)
		{
			// Check the rest of the group.
			bool lcElite = true;
			if (bun.acv != 0)
			{
				CMob lcMob = bun.A as CMob;
				while (lcMob != null)
				{
					if (lcMob.brb.btr >= CMobDesc.n.a)
					{
						lcElite = false;
						break;
					}
					lcMob = ((CChainElement) lcMob).a as CMob;
				}
			}

			// The achievement needs the removed mob to be the last btr >= n.a member and the
			// party's SavedTime2 to be no older than its LastUpdateTime. btr == n.C picks the
			// other achievement.
			if (lcElite
				&& asl.ako.SavedTime2 >= asl.ako.LastUpdateTime)
			{
				CAchievements.UnlockAchievement((Mob.brb.btr == CMobDesc.n.C) ? global::B.l.N : global::B.l.m); // Epic/Elite.
			}
		}
	}

	/// <summary>
	/// Records aso in asl.anf and adds bul to its level's azi list unless AddToDeadList is false or
	/// L.d is set. Then it fires event slot 1.
	/// </summary>
	internal void Dying(bool AddToDeadList = true)
	{
		asl.anf.Set(aso);
		
		if (AddToDeadList && !Is(CGroup.L.d))
		{
			asm.GetLevel(bul.bej).azi.Add(bul);
		}

		// Event.
		if (bvc[1] != null)
		{
			asl.akp.Clicked(bvc[1], aso, global::b.v.e, false, true, global::C.P.a);
		}
	}

	internal void GotHit()
	{
		buu = asl.ale;
	}

	/// <summary>
	/// Sets asq.azu so the level keeps processing, and stamps but for the battle timeout.
	/// </summary>
	internal void Fighting()
	{
		asq.azu = true;
		but = asl.ale;
	}

	/// <summary>
	/// Only a new target, or a group that is not attacking, switches to the party and to e.b at
	/// chase speed. L.b is set on every call; MoveToTarget reads it in the same update, and Process
	/// clears it at its end.
	/// </summary>
	internal void AttackedBy(CToon Toon)
	{
		Fighting();
		if (bvb != asl.ako || buo != e.b)
		{
			bvb = asl.ako;
			SetBehavior(e.b);
			bux = buw;

			// Wake Up if needed.
			if (bup == e.c)
			{
				WakeUp();
			}
			else if (asv == global::c.j.f)
			{
				asv = global::c.j.A;
			}

			// Each mob keeps its own aggressor unless that aggressor is null or at abo <= 0.
			CMob lcMob = bun.A as CMob;
			while (lcMob != null)
			{
				if (lcMob.Aggressor == null || lcMob.Aggressor.abo <= 0)
				{
					lcMob.SetTarget(Toon);
				}
				lcMob = ((CChainElement) lcMob).a as CMob;
			}
		}

		Set(CGroup.L.b);
	}

	/// <summary>
	/// Uses the group's bridge surface in the cell when its height is above zero and the floor is
	/// at most 0.25 above RelativePos.y, or the ceiling at most 0.25 below it. Otherwise asm
	/// answers.
	/// </summary>
	internal float GetRelativeHeightAndRotation(CLocation Loc, Vector3 RelativePos, b.v Dir, out float Ang, CLocation RelativeTo = null, bool GetCeilingHeight = false)
	{
		CLevel lcLevel = asm.GetLevel(Loc.bej);
		CLevel.m lcCell = lcLevel.GetCell(Loc);
		if (CLevel.Valid(lcCell))
		{
			float lcHeight = GetCeilingHeight ? GetBridgeHeightAsCeiling(lcCell) : GetBridgeHeight(lcCell, RelativePos);
			if (lcHeight > 0.0f)
			{
				if (RelativeTo != null)
				{
					CLevel lcLevelTo = asm.GetLevel(RelativeTo.bej);
					CLevel.m lcCellTo = lcLevelTo.GetCell(RelativeTo);
					if (lcCellTo != null)
					{
						// Rebases the height by the difference in cell bdt plus level ayx between
						// the two locations.
						lcHeight += (lcCell.bdt + lcLevel.ayx) - (lcCellTo.bdt + lcLevelTo.ayx);
					}
				}

				if ((GetCeilingHeight && CMath.GreaterOrEqual(lcHeight + 0.25f, RelativePos.y))
				    || (!GetCeilingHeight && CMath.LowerOrEqual(lcHeight - 0.25f, RelativePos.y)))
				{
					Ang = 0.0f;

					if (!GetCeilingHeight)
					{
						// Slope.
						CLevel.L lcSlope = lcCell.bds as CLevel.L;
						if (lcSlope.B != 0.0f)
						{
							if (Dir == lcSlope.bcl)
							{
								// The slope angle is atan(B / 3) converted to degrees (57.29578
								// per radian), negated for the opposite facing. Example: B = 1
								// gives about 18.4.
								Ang = Mathf.Atan2(lcSlope.B, 3.0f) * 57.29578f;
							}
							else if (Dir == CLevel.Turn(lcCell.bdv, 2))
							{
								Ang = Mathf.Atan2(-lcSlope.B, 3.0f) * 57.29578f;
							}	
						}
					}

					return lcHeight;
				}
			}
		}

		return asm.GetRelativeHeightAndRotation(Loc, RelativePos, Dir, out Ang, RelativeTo, GetCeilingHeight);
	}

	internal float GetRelativeHeightAndRotation(CLocation FromLocation, CLocation Location, Vector3 RelativePos, b.v Dir, out float Ang, bool GetCeilingHeight = false)
	{
		bool lcIrrelevant;
		return GetRelativeHeightAndRotation(FromLocation, Location, RelativePos, Dir, out Ang, out lcIrrelevant, GetCeilingHeight);
	}

	/// <summary>
	/// A point more than half a cell (1.5) back along Dir is shifted one cell (3) into
	/// FromLocation's frame, and StillOnFrom is set. Example: Dir A with z = -2 becomes z = 1,
	/// measured on FromLocation with Location as RelativeTo.
	/// </summary>
	internal float GetRelativeHeightAndRotation(CLocation FromLocation, CLocation Location, Vector3 RelativePos, b.v Dir, out float Ang, out bool StillOnFrom, bool GetCeilingHeight = false)
	{
		StillOnFrom = false;
		switch (Dir)
		{
		case global::b.v.A:
			if (RelativePos.z < -1.5f)
			{
				RelativePos.z += 3.0f;
				StillOnFrom = true;
			}
			break;

		case global::b.v.a:
			if (RelativePos.x < -1.5f)
			{
				RelativePos.x += 3.0f;
				StillOnFrom = true;
			}
			break;

		case global::b.v.B:
			if (RelativePos.z > 1.5f)
			{
				RelativePos.z -= 3.0f;
				StillOnFrom = true;
			}
			break;

		case global::b.v.b:
			if (RelativePos.x > 1.5f)
			{
				RelativePos.x -= 3.0f;
				StillOnFrom = true;
			}
			break;
		}

		if (StillOnFrom)
		{
			return GetRelativeHeightAndRotation(FromLocation, RelativePos, Dir, out Ang, Location, GetCeilingHeight);
		}
		else
		{
			return GetRelativeHeightAndRotation(Location, RelativePos, Dir, out Ang, null, GetCeilingHeight);
		}
	}

	private float GetExactHeightAndFall()
	{
		CLevel.m lcPrevousCell = asr;
		float lcMaxHeight = 0.0f;
		// With L.B set, the largest C among members is passed to the base height check.
		if (Is(CGroup.L.B))
		{
			CMob lcMob = bun.A as CMob;
			while (lcMob != null)
			{
				if (lcMob.C > lcMaxHeight)
				{
					lcMaxHeight = lcMob.C;
				}
				lcMob = ((CChainElement) lcMob).a as CMob;
			}
		}

		float lcReturn = GetExactHeightAndFall(lcMaxHeight);

		// If we reparented, then reflect the cell reference change.
		if (asr != lcPrevousCell)
		{
			// The base call may have changed asr, so the cell back-references and mob parents
			// follow it here.
			lcPrevousCell.bdz = null;
			asr.bdz = this;
			PostChangeCell(lcPrevousCell, true);
		}

		return lcReturn;
	}

	internal void KillAllGenerated(CLevel.J Gen)
	{
		CMob lcMob = bun.A as CMob;
		while (lcMob != null)
		{
			// The next link is read first so the walk continues even if Killed unlinks the mob.
			CMob lcNext = ((CChainElement) lcMob).a as CMob;

			if (lcMob.mGenerator == Gen)
			{
				lcMob.Killed(0.0f);
			}
			
			lcMob = lcNext;
		}
	}

	/// <summary>
	/// Returns at once for an empty cell, and when the occupant's RunAway returns true, which
	/// happens whenever its command was A, even if it found no cell. Otherwise, groups that differ
	/// in L.c, or that Merge refuses, go to base.Crush.
	/// </summary>
	internal override void Crush(CLevel.m Cell)
	{
		// No mob.
		if (Cell.bdz == null)
		{
			return;
		}

		// Runaway.
		if (Cell.bdz.RunAway())
		{
			return;
		}

		// Crush with other group.
		if (Is(CGroup.L.c) ^ Cell.bdz.Is(CGroup.L.c) || !Merge(Cell))
		{
			base.Crush(Cell);
		}
	}

	private void SetMergeGrid(int i, int j, CMob Mob)
	{
		m_MergeTaken[i, j] = true;
		m_MergeMobs[i, j] = Mob;
	}

	/// <summary>
	/// Tries to pull the group on Cell into this one, returning true only when that group is fully
	/// absorbed and marked dying. FromDir C means a crush onto the cell; any other value means
	/// Cell's group walked in from that side. The cell is modelled as a 2x2 grid of quarters, 9
	/// square units in all, with corners turned into a facing-0 frame. On failure, corners and
	/// borrowed mobs are restored.
	/// </summary>
	internal bool Merge(CLevel.m Cell, b.v FromDir = global::b.v.C)
	{
		bool lcIsMob = (FromDir == global::b.v.C);
		if (lcIsMob)
		{
			// A crush allows at most 3 members here and 4 there. A walk-in allows at most 4 in
			// total and needs this group to be in command A.
			if (bun.acv > 3 || Cell.bdz.bun.acv > 4)
			{
				return false;
			}
		}
		else
		{
			if (bun.acv + Cell.bdz.bun.acv > 4 || asv != global::c.j.A)
			{
				return false;
			}

			for (int i = 0; i < bvc.Length; i++)
			{
				if (Cell.bdz.bvc[i] != null 
					&& bvc[i] != null)
				{
					// Both groups holding the same event slot block the merge, except slot 0 when
					// both attack.
					if (i == 0 
						&& Cell.bdz.buo == e.b && buo == e.b)
					{
						continue;	// Let them.
					}

					return false;
				}
			}
		}

		// Budgets are 9 for the whole cell and 3 per line. Each mob takes (3 / bss) by (3 / bst).
		float lcFreeMeters = 9.0f;
		float lcLargestMob = 9.0f;
		int lcGroupATakenNb = 0;
		int lcGroupXATakenNb = 0;
		int lcGroupXBTakenNb = 0;
		float lcGroupAFreeMeters = 3.0f;
		float lcGroupXAFreeMeters = 3.0f;
		float lcGroupXBFreeMeters = 3.0f;
		if (m_MergeTaken == null)
		{
			m_MergeTaken = new bool[2, 2];
			m_MergeMobs = new CMob[2, 2];
			m_MergeSavedCorners = new b.W[4];
		}
		else
		{
			for (int i = 0; i < 2; i++)
			{	
				for (int j = 0; j < 2; j++)
				{
					m_MergeTaken[j, i] = false;
					m_MergeMobs[j, i] = null;
				}
			}
		}

		// Space taken by current mobs.
		CMob lcMob = bun.A as CMob;
		while (lcMob != null)
		{
			// Example: bss 2 and bst 1 give 1.5 by 3, so 4.5 of the 9.
			float lcSizeX = 3.0f / lcMob.brb.bss;
			float lcSizeY = 3.0f / lcMob.brb.bst;
			lcFreeMeters -= lcSizeY * lcSizeX;
			switch (GetLine(lcMob.afs))
			{
			case Line.Front:
				lcGroupXAFreeMeters -= lcSizeX;
				++lcGroupXATakenNb;
				break;

			case Line.Side:
				lcGroupXBFreeMeters -= lcSizeX;
				++lcGroupXBTakenNb;

				if (lcSizeY > 1.51f)
				{
					lcGroupXAFreeMeters -= lcSizeX;
					lcGroupAFreeMeters -= lcSizeX;
				}
				break;

			case Line.Back:
				lcGroupATakenNb++;
				lcGroupAFreeMeters -= lcSizeX;
				break;
			}
			lcMob = ((CChainElement) lcMob).a as CMob;
		}

		// A side-line mob cannot share the cell with front or back mobs.
		if (lcGroupXBTakenNb != 0)
		{
			if (lcGroupXATakenNb != 0 || lcGroupATakenNb != 0)
			{
				return false;
			}
		}

		// Space needed by mobs to add.
		float lcMobAreaNeeded = 0.0f;
		CMob lcOtherMob = Cell.bdz.bun.A as CMob;
		while (lcOtherMob != null)
		{
			float lcSizeX = 3.0f / lcOtherMob.brb.bst;
			float lcSizeY = 3.0f / lcOtherMob.brb.bss;
			float lcArea = lcSizeX * lcSizeY;
			lcMobAreaNeeded += lcArea;

			// lcLargestMob starts at 9 and ends as the smallest incoming area. A crush needs only
			// that one to fit; a walk-in needs the whole incoming area to fit.
			if (lcArea < lcLargestMob)
			{
				lcLargestMob = lcArea;
			}

			lcOtherMob = ((CChainElement) lcOtherMob).a as CMob;
		}
		
		// Largest mob doesn't fit.
		if (lcLargestMob > lcFreeMeters || (!lcIsMob && lcMobAreaNeeded > lcFreeMeters))
		{
			return false;
		}

		// Same corners.
		int LastIndex = 0;
		// Own corners are saved for rollback and turned back by facing * 2. Half-cell corners take
		// two quarters, unless the mob is at most 1.5 across (bss or bst of 2 or more); such a mob
		// shrinks to one quarter.
		CMob lcMob2 = bun.A as CMob;
		while (lcMob2 != null)
		{
			m_MergeSavedCorners[LastIndex++] = lcMob2.afs;
			lcMob2.afs = CLevel.Turn(lcMob2.afs, -(int) aso.bek * 2);
			switch (lcMob2.afs)
			{
			case global::b.W.d:
				SetMergeGrid(0, 0, lcMob2);
				break;

			case global::b.W.a:
				SetMergeGrid(0, 1, lcMob2);
				break;

			case global::b.W.c:
				SetMergeGrid(1, 0, lcMob2);
				break;

			case global::b.W.b:
				SetMergeGrid(1, 1, lcMob2);
				break;

			case global::b.W.A:
				if (lcMob2.brb.bss >= 2)
				{
					lcMob2.afs = global::b.W.d;
					SetMergeGrid(0, 0, lcMob2);
				}
				else
				{
					SetMergeGrid(0, 0, lcMob2);
					SetMergeGrid(0, 1, lcMob2);
				}
				break;

			case global::b.W.C:
				if (lcMob2.brb.bss >= 2)
				{
					lcMob2.afs = global::b.W.c;
					SetMergeGrid(1, 0, lcMob2);
				}
				else
				{
					SetMergeGrid(1, 0, lcMob2);
					SetMergeGrid(1, 1, lcMob2);
				}
				break;

			case global::b.W.D:
				if (lcMob2.brb.bst >= 2)
				{
					lcMob2.afs = global::b.W.d;
					SetMergeGrid(0, 0, lcMob2);
				}
				else
				{
					SetMergeGrid(0, 0, lcMob2);
					SetMergeGrid(1, 0, lcMob2);
				}
				break;

			case global::b.W.B:
				if (lcMob2.brb.bst >= 2)
				{
					lcMob2.afs = global::b.W.a;
					SetMergeGrid(0, 1, lcMob2);
				}
				else
				{
					SetMergeGrid(0, 1, lcMob2);
					SetMergeGrid(1, 1, lcMob2);
				}
				break;

			// W.E starts in [0,0] and extends along whichever axis has size 1.
			case global::b.W.E:
				lcMob2.afs = global::b.W.d;
				SetMergeGrid(0, 0, lcMob2);
				if (lcMob2.brb.bss == 1)
				{
					SetMergeGrid(0, 1, lcMob2);
				}
				else if (lcMob2.brb.bst == 1)
				{
					SetMergeGrid(1, 0, lcMob2);
				}
				break;
			}
			lcMob2 = ((CChainElement) lcMob2).a as CMob;
		}

		if (!lcIsMob)
		{
			// FromDir is turned into the same frame, one step per facing, since it is a direction
			// rather than a corner.
			FromDir = CLevel.Turn(FromDir, -(int) aso.bek);
		}

		// 2 single mobs.
		if (Cell.bdz.bun.acv == 1 && bun.acv == 1)
		{
			// Two singles of matching narrow size swap into opposite halves, ordered by FromDir.
			// Any other pair cannot merge and is rolled back.
			CMob lcMob3 = bun.A as CMob;
			CMob lcMob4 = Cell.bdz.bun.A as CMob;
			bool lcCanMove = true;
			if (lcMob3.brb.bss >= 2 && lcMob4.brb.bss >= 2)
			{
				if (!lcIsMob && FromDir == global::b.v.b)
				{
					lcMob4.afs = global::b.W.D;
					lcMob3.afs = global::b.W.B;
				}
				else
				{
					lcMob4.afs = global::b.W.B;
					lcMob3.afs = global::b.W.D;
				}		
			}
			else if (lcMob3.brb.bst >= 2 && lcMob4.brb.bst >= 2)
			{
				if (!lcIsMob && FromDir == global::b.v.A)
				{
					lcMob4.afs = global::b.W.C;
					lcMob3.afs = global::b.W.A;
				}
				else
				{
					lcMob4.afs = global::b.W.A;
					lcMob3.afs = global::b.W.C;
				}
			}
			else
			{
				lcCanMove = false;
			}

			if (lcCanMove)
			{
				Cell.bdz.bun.Remove(lcMob4);
				bun.Add(lcMob4);
			}
		}
		else
		{
			// Neighbour detected, move double to other space.
			if (!lcIsMob)
			{
				// On a walk-in, a mob whose opposite quarter is free slides across when its size
				// allows; FromDir picks lcX1 to lcX2 or lcY1 to lcY2.
				if (FromDir == global::b.v.A || FromDir == global::b.v.B)
				{
					int lcX1;
					int lcX2;
					if (FromDir == global::b.v.A)
					{
						lcX1 = 0;
						lcX2 = 1;
					}
					else
					{
						lcX1 = 1;
						lcX2 = 0;
					}

					for (int i = 0; i < 2; i++)
					{
						if (m_MergeTaken[lcX1, i] && !m_MergeTaken[lcX2, i])
						{
							CMob lcDouble = m_MergeMobs[lcX1, i];
							if (lcDouble.brb.bss > 1)
							{
								SetMergeGrid(lcX1, i, null);
								SetMergeGrid(lcX2, i, lcDouble);
							}
						}
					}
				}
				else
				{
					int lcY1;
					int lcY2;
					if (FromDir == global::b.v.b)
					{
						lcY1 = 0;
						lcY2 = 1;
					}
					else
					{
						lcY1 = 1;
						lcY2 = 0;
					}

					for (int i = 0; i < 2; i++)
					{
						if (m_MergeTaken[i, lcY1] && !m_MergeTaken[i, lcY2])
						{
							CMob lcDouble = m_MergeMobs[i, lcY1];
							if (lcDouble.brb.bst > 1)
							{
								SetMergeGrid(i, lcY1, null);
								SetMergeGrid(i, lcY2, lcDouble);
							}
						}
					}
				}
			}

			int lcEmptySpots = 0;
			for (int i = 0; i < 2; i++)
			{	
				for (int j = 0; j < 2; j++)
				{
					if (!m_MergeTaken[j, i])
					{
						lcEmptySpots++;
					}
				}
			}

			// Incoming mobs are taken one by one, largest area first, and a mob whose turned
			// corner matches an existing member's corner drops to rating 0. Mobs that cannot be
			// placed go back to Cell's fresh list.
			CChainList lcMobExtraList = Cell.bdz.bun;
			Cell.bdz.bun = new CChainList();
			while (lcMobExtraList.acv > 0)
			{
				CMob lcMobExtra = null;
				float lcRating = 0.0f;
				CMob lcMobExtraCursor = lcMobExtraList.A as CMob;

				// Take a new one.
				while (lcMobExtraCursor != null)
				{
					float lcMobExtraCursorRating = 3.0f / lcMobExtraCursor.brb.bss * 3.0f / lcMobExtraCursor.brb.bst;

					// Check against the existing group.
					b.W lcMobCorner = CLevel.Turn(lcMobExtraCursor.afs, -(int) aso.bek * 2);
					CMob lcMob5 = bun.A as CMob;
					while (lcMob5 != null)
					{
						if (lcMob5.MobGroup == this && lcMob5.afs == lcMobCorner)
						{
							lcMobExtraCursorRating = 0.0f;
							break;
						}
						lcMob5 = ((CChainElement) lcMob5).a as CMob;
					}
		
					if (lcMobExtra == null || lcMobExtraCursorRating > lcRating)
					{
						lcMobExtra = lcMobExtraCursor;
						lcRating = lcMobExtraCursorRating;
					}
					
					lcMobExtraCursor = ((CChainElement) lcMobExtraCursor).a as CMob;
				}

				lcMobExtraList.Remove(lcMobExtra);
				bool lcMove = false;

				if (lcEmptySpots > 0)
				{
					m_MergeSavedCorners[LastIndex] = lcMobExtra.afs;

					// Single.
					if (lcMobExtra.brb.bss == 1)
					{
						// A mob with bss == 1 needs a full row, giving W.A or W.C. One with bst ==
						// 1 needs a full column, giving W.D or W.B. Others take the first free
						// quarter from s_MergeCorners.
						if (!m_MergeTaken[0, 0] && !m_MergeTaken[0, 1])
						{
							m_MergeTaken[0, 1] = (m_MergeTaken[0, 0] = true);
							lcEmptySpots -= 2;
							lcMobExtra.afs = global::b.W.A;
							lcMove = true;
						}
						else if (!m_MergeTaken[1, 0] && !m_MergeTaken[1, 1])
						{
							m_MergeTaken[1, 1] = (m_MergeTaken[1, 0] = true);
							lcEmptySpots -= 2;
							lcMobExtra.afs = global::b.W.C;
							lcMove = true;
						}
					}
					// Double.
					else if (lcMobExtra.brb.bst == 1)
					{
						if (!m_MergeTaken[0, 0] && !m_MergeTaken[1, 0])
						{
							m_MergeTaken[1, 0] = (m_MergeTaken[0, 0] = true);
							lcEmptySpots -= 2;
							lcMobExtra.afs = global::b.W.D;
							lcMove = true;
						}
						else if (!m_MergeTaken[0, 1] && !m_MergeTaken[1, 1])
						{
							m_MergeTaken[1, 1] = (m_MergeTaken[0, 1] = true);
							lcEmptySpots -= 2;
							lcMobExtra.afs = global::b.W.B;
							lcMove = true;
						}
					}
					else
					{
						// Find a free corner for the extra mob.
						for (int i = 0; i < 2 && !lcMove; i++)
						{
							for (int j = 0; j < 2; j++)
							{
								if (!m_MergeTaken[i, j])
								{
									m_MergeTaken[i, j] = true;
									lcEmptySpots--;
									lcMobExtra.afs = s_MergeCorners[i, j];
									lcMove = true;
									break;
								}
							}
						}
					}
				}

				// Move the current mob in the other group.
				if (lcMove)
				{
					LastIndex++;
					bun.AddEnd(lcMobExtra);
				}
				// Have to stay in his own group.
				else
				{
					Cell.bdz.bun.Add(lcMobExtra);
				}
			}

			// Apply manual reposition.
			for (int i = 0; i < 2; i++)
			{	
				// Quarter-sized mobs then spread into a free neighbouring quarter, rows on the
				// first pass and columns on the second. Example: corner value 3 gives ((3 - 7) &
				// 7) / 2 = 2, so column 1 and row 0, flipped to row 1.
				CMob lcRepositionMob = bun.A as CMob;
				while (lcRepositionMob != null)
				{
					// Double in a single space.
					if (lcRepositionMob.brb.bst > 1 && lcRepositionMob.brb.bss > 1)
					{
						int lcCornerAsVector = (((int) lcRepositionMob.afs - 7) & 7) / 2;
						int lcColumn = lcCornerAsVector / 2;
						int lcRow = lcCornerAsVector & 1;
						if (lcColumn == 1)
						{
							lcRow = lcRow ^ 1;
						}

						if (i == 0)
						{
							// Move row.
							if (!m_MergeTaken[lcColumn, CToo.Opp(lcRow)])
							{
								m_MergeTaken[lcColumn, CToo.Opp(lcRow)] = true;
								lcRepositionMob.afs = CLevel.GetCorner(lcRepositionMob.afs, (lcRow != 0) ? global::b.v.b : global::b.v.a, 1.0f);
							}
						}
						else
						{
							// Move column.
							if (!m_MergeTaken[CToo.Opp(lcColumn), lcRow])
							{
								m_MergeTaken[CToo.Opp(lcColumn), lcRow] = true;
								lcRepositionMob.afs = CLevel.GetCorner(lcRepositionMob.afs, (lcColumn != 0) ? global::b.v.A : global::b.v.B, 1.0f);
							}
						}
					}

					lcRepositionMob = ((CChainElement) lcRepositionMob).a as CMob;
				}
			}
		}
		
		// Can't add all.
		if (Cell.bdz.bun.acv > 0)
		{
			// Restore state.
			LastIndex = 0;
			// Rollback: saved corners are restored in list order, and mobs whose MobGroup is not
			// this group go back to Cell's group.
			CMob lcMob6 = bun.A as CMob;
			while (lcMob6 != null)
			{
				CMob lcNextMob6 = ((CChainElement) lcMob6).a as CMob;
				lcMob6.afs = m_MergeSavedCorners[LastIndex++];
				if (lcMob6.MobGroup != this)
				{
					bun.Remove(lcMob6);
					Cell.bdz.bun.Add(lcMob6);
				}
				lcMob6 = lcNextMob6;
			}
			return false;
		}

		// Move events.
		for (int i = 0; i < bvc.Length; i++)
		{
			// On success, filled event slots move here and the source slot is emptied.
			if (Cell.bdz.bvc[i] != null)
			{
				bvc[i] = Cell.bdz.bvc[i];
				Cell.bdz.bvc[i] = null;
			}
		}

		// Restore correct corner.
		if (Idling())
		{
			// A group in an idle state enters F, which Process holds until mob rotations and
			// positions settle.
			asv = global::c.j.F;
		}
        CMob lcMob7 = bun.A as CMob;
		while (lcMob7 != null)
		{
			lcMob7.afs = CLevel.Turn(lcMob7.afs, (int) aso.bek * 2);
			
			// Remember current pos.
			Vector3 lcMobPos = lcMob7.afp.position;

			// Finally, reparent.
			if (lcMob7.MobGroup != this)
			{
				// Rotation covers the facing difference in 90 steps, mapped into -180..180.
				// Example: a difference of 3 gives 270, then -90, so TurnRight plays.
				lcMob7.Rotation = (((int) lcMob7.MobGroup.aso.bek - (int) aso.bek) & 3) * 90.0f;
				if (lcMob7.Rotation > 180.0f)
				{
					lcMob7.Rotation -= 360.0f;
				}
					
				lcMob7.MobGroup = this;
				lcMob7.SetParent(asr.bdm.bau);
				
				// World positions are kept across reparenting, and across SetPosCorner for
				// members, so Process interpolates mobs into their new corners.
				lcMob7.afp.position = lcMobPos;

				// Turn if needed.
				if (asv == global::c.j.F)
				{
					lcMob7.PlayAnim((lcMob7.Rotation > 0.0f) ? CMobDesc.AnimType.TurnLeft : CMobDesc.AnimType.TurnRight, 0.0f);
				}
			}
			else
			{
				lcMob7.SetPosCorner(lcMob7.afs, false, 0.0f);

				// Keep the current position.
				lcMob7.afp.position = lcMobPos;
			}
			lcMob7.SetDir(aso.bek);

			lcMob7 = ((CChainElement) lcMob7).a as CMob;
		}

		CalculateLimit();

		// Inherit the aggro target.
		if (bvb == null && Cell.bdz.bvb != null)
		{
			// With no target of its own, this group takes the absorbed group's target and, if that
			// group was attacking, its attack behaviour.
			bvb = Cell.bdz.bvb;
			if (Cell.bdz.buo == e.b)
			{
				SetBehavior(Cell.bdz.buo);
			}
		}		

		// Kill the group.
		if (Cell.bdz.bun.acv == 0)
		{
			// Fully absorbed: L.C passes over and L.e marks the group for per-elite loot. The old
			// group then dies; it enters the dead list unless this group has L.d, in which case
			// its bul is copied here instead.
			if (Cell.bdz.Is(CGroup.L.C))
			{
				Set(CGroup.L.C);
			}

			Set(CGroup.L.e);

			bool lcAddToDeadList = true;
			if (Is(CGroup.L.d))
			{
				lcAddToDeadList = false;
				bul.Set(Cell.bdz.bul);
			}
			
			Cell.bdz.Dying(lcAddToDeadList);
			Cell.bdz = null;

			return true;
		}
		// Update the other group.
		else
		{
			Cell.bdz.CalculateLimit();
		}

		return false;
	}

	/// <summary>
	/// Runs one fixed 1/60 update in this order: height and cell effects, the running command
	/// (asv), per-mob placement, aggro timers, each mob's own Process, and behaviour dispatch. L.B
	/// means positions are still moving; it is set wherever a mob is not yet in place and read by
	/// the next update and by NeedProcessing.
	/// </summary>
	internal void Process()
	{
		b.v lcMoveDir = asp.bek;

		bool lcCheckMove = false;
		bool lcTurning = false;
		bool lcMergeTurning = false;
		// L.a groups, the flying groups of FindTarget, skip gravity.
		bool lcGravity = !Is(CGroup.L.a);
		bool lcStairs = false;

        // Actual height.
		float lcExactHeigth = lcGravity ? GetExactHeightAndFall() : GetExactHeight();
		
		// Update cell stuff.
		if (ass != null && base.Progress < 0.5f)
		{
			// During the first half of a move the previous cell's effects still apply.
			ass.ApplyEffect(this, true);
		}
		else
		{
			asr.ApplyEffect(this, true);
        }
		
		// Group vertical displacement.
		if (base.d != 0.0f || base.D > 0.0f)
		{
			// Group bounce: D moves by d / 60 and d loses (25 D + 25) / 60, capped at 5. Above 1
			// while rising, d flips to -0.1; at or below 0, both reset. Example: d = 3, D = 0
			// gives D = 0.05, d = 2.5625.
			base.D += base.d * (1.0f / 60.0f);
			base.d = Mathf.Min(5.0f, base.d - (base.D * 25.0f + 25.0f) * (1.0f / 60.0f)); 

			if (base.D > 1.0f && base.d > 0.0f)
			{
				base.d = -0.1f;
			}
			else if (base.D <= 0.0f)
			{
				base.d = base.D = 0.0f;
			}
		}
		
		// Events.
		if (asv != global::c.j.A)
		{
			switch (asv)
			{
			case global::c.j.f:
				// f wait state: Progress >= 0 waits that long after asw, and -0.5..0 waits until
				// every mob plays an idle animation. Below -0.5 it first counts up by 1/60, so the
				// -1 set by WakeUp or a taunt waits 30 steps before the animation check.
				if (base.Progress >= 0.0f)
				{
					if (asl.ale > asw + base.Progress)
					{
						asv = global::c.j.A;
					}
				}
				else if (base.Progress >= -0.5f)
				{
					bool lcWakingWait = true;
					CMob lcWakingMob = bun.A as CMob;
					while (lcWakingMob != null)
					{
						if (!lcWakingMob.IsAnimPlaying(CMobDesc.AnimType.Idle, false) && !lcWakingMob.IsAnimPlaying(CMobDesc.AnimType.IdleBattle, false))
						{
							lcWakingWait = false;
							break;
						}
						
						lcWakingMob = ((CChainElement) lcWakingMob).a as CMob;
					}
					
					if (lcWakingWait)
					{
						asv = global::c.j.A;
					}
				}
				else
				{
					base.Progress += 1.0f / 60.0f;
				}
				break;

			case global::c.j.c:
			case global::c.j.D:
				Quaternion lcRot = Quaternion.identity;
				// Oriented triggers are notified at the start of a turn and again at its end.
				if (base.Progress == 0.0f && asr.IsOrientedTrigger())
				{
					asm.Clicked(asp, false, global::C.P.a, Is(CGroup.L.a | CGroup.L.c), true);
				}

				// The turn rate is 3/60 scaled by (bux / 3)^0.35, so at bux 3 a turn takes 20
				// steps.
				base.Progress += 1.0f / 60.0f * 3.0f * Mathf.Pow(bux / 3.0f, 0.35f);
				if (base.Progress < 1.0f)
				{
					Quaternion lcFrom = CLevel.GetRotation(asp.bek);
					Quaternion lcTo = CLevel.GetRotation(aso.bek);
					Quaternion lcMobRot = CLevel.GetRotation((b.v) ((int) asp.bek - (int) aso.bek));
					asu = Quaternion.Lerp(lcFrom, lcTo, base.Progress);
					lcRot = Quaternion.Lerp(lcMobRot, Quaternion.identity, base.Progress);
				}
				else
				{
					lcStairs = true;
					SetDir(aso.bek);
					asv = global::c.j.A;

					if (asr.IsOrientedTrigger())
					{
						asm.Clicked(aso, true, global::C.P.a, Is(CGroup.L.a | CGroup.L.c), true);
					}
				}

				// Update mobs.
				CMob lcMob4 = bun.A as CMob;
				while (lcMob4 != null)
				{
					// L.f groups keep their positions during the turn; others swing their offsets
					// from the old facing back toward identity.
					if (!Is(CGroup.L.f))
					{
						Vector3 lcPos = lcRot * lcMob4.afu;
						if (base.Progress < 1.0f)
						{
							lcPos.y = Mathf.MoveTowards(lcMob4.afp.localPosition.y, lcPos.y, 1.0f / 60.0f);
						}

						lcMob4.afp.localPosition = lcPos;
					}

					lcMob4.afp.localRotation = asu * Quaternion.Euler(lcMob4.FlyHeight, lcMob4.Rotation, 0.0f);
					lcMob4 = ((CChainElement) lcMob4).a as CMob;
				}

				lcTurning = (lcCheckMove = true);
				break;

			case global::c.j.a:
			case global::c.j.B:
			case global::c.j.b:
			case global::c.j.C:
				lcCheckMove = true;
				
				// Pushed up.
				if (base.d > 1.0f)
				{
					// A group bounced above d 1 pauses its move.
					break;
				}

				// Wait for the party to leave the cell.
				if (asr == asl.ako.ass && asl.ako.Progress * 3.0f / asl.ako.MoveSpeed < 0.175f)
				{
					// The group waits while the party's previous cell is this cell and the party's
					// Progress * 3 / MoveSpeed is below 0.175.
					break;
				}

				// Update interval.
				bool lcLastCellFirstHalf = false;
				float lcPrevousGroupCell = base.Progress;
				// Progress gains bux / 180 per step, so at bux 3 a cell takes 60 steps. Crossing
				// 0.5 calls MoveToNewCell, and a true result skips positioning for this step. The
				// move direction is the facing turned by the command value minus one, as in GoTo.
				base.Progress += 1.0f / 60.0f * bux / 3.0f;
				if (lcPrevousGroupCell <= 0.5f && base.Progress > 0.5f)
				{
					lcLastCellFirstHalf = MoveToNewCell(CLevel.Turn(lcMoveDir, (int) asv - 1));
				}

				// Stepping sound.
				if (asr.IsRendered())
				{
					// The leader's btd or bte gives the number of sounds per cell, and one plays
					// each time floor(Progress * interval) rises. Example: an interval of 4 plays
					// at 0.25, 0.5, 0.75 and 1.
					float lcSoundInterval = (bux < buw) ? bvj.brb.btd : bvj.brb.bte;
					if (Mathf.FloorToInt(base.Progress * lcSoundInterval) > Mathf.FloorToInt(lcPrevousGroupCell * lcSoundInterval))
					{
						StepSound();
					}
				}

				// Move.
				if (!lcLastCellFirstHalf)
				{
					lcMoveDir = CLevel.Turn(lcMoveDir, (int) asv - 1);
					Vector3 lcDir = CLevel.GetDir(lcMoveDir);
					Vector3 lcPrevousGroupPos = asm.GetPos(asp);
					Vector3 lcDisplacement = lcDir * 3.0f;

					// In progress.
					if (base.Progress < 1.0f)
					{
						float lcCurrentHeight = ast.y;
						// ast moves linearly from the previous location over 3 units, while its
						// height approaches the goal at bux per 60 steps.
						float lcGroupHeight = GetExactHeight(asp, aso, ast.y, lcMoveDir, base.Progress);
						ast = lcPrevousGroupPos + lcDisplacement * base.Progress;
						if (Is(CGroup.L.a))
						{
							ast.y = lcGroupHeight;

							// Extend the ceiling.
							if (bvb != null && buo == e.b && aso.GetSquareDist(bvb.aso) == 1)
							{
								// When chasing an adjacent target, buy is raised so floor plus buy
								// comes within 0.75 of the target's height, capped by the ceiling
								// minus GroupHeight.
								float lcHeight = GetExactHeight(aso, lcMoveDir, ast.y, 1.0f);
								float lcTargetHeight = GetExactHeight(bvb.aso, CLevel.GetOppositeWall(lcMoveDir), ast.y, 1.0f);
								if (lcHeight + buy < lcTargetHeight - 0.75f)
								{
									float lcBuffer = GetExactCeilingHeight() - base.GroupHeight;
									buy = Mathf.Min(lcBuffer, lcTargetHeight) - lcHeight;
								}
							}

							lcExactHeigth = lcGroupHeight;
							lcGroupHeight = Mathf.Min(lcGroupHeight + buy, GetExactCeilingHeight(asp, aso, ast.y, lcMoveDir, base.Progress) - base.GroupHeight);
						}
						else
						{
							lcExactHeigth = lcGroupHeight;
						}
                        	
						ast.y = Mathf.MoveTowards(lcCurrentHeight, lcGroupHeight, bux * 1.0f * (1.0f / 60.0f));
					}
					// Done.
					else
					{
						ast = lcPrevousGroupPos + lcDisplacement;
						float lcFinalHeight = lcExactHeigth;
						if (Is(CGroup.L.a))
						{
							ast.y = lcExactHeigth;

							// Extend the ceiling.
							float lcCeiling = GetExactCeilingHeight() - base.GroupHeight;
							if (bvb != null && buo == e.b && aso.GetSquareDist(bvb.aso) == 1)
							{
								float lcHeight = GetExactHeight(aso, lcMoveDir, ast.y, 1.0f);
								float lcTargetHeight = GetExactHeight(bvb.aso, CLevel.GetOppositeWall(lcMoveDir), ast.y, 1.0f);
								if (lcHeight + buy < lcTargetHeight - 0.75f)
								{
									buy = Mathf.Min(lcCeiling, lcTargetHeight) - lcHeight;
								}
							}

							lcFinalHeight = Mathf.Min(lcFinalHeight + buy, lcCeiling);
						}
						ast.y = lcFinalHeight;

						// End.
						asv = global::c.j.A;
						// Move done: asp catches up with aso, ass is cleared, and lcStairs
						// triggers Idle further down.
						asp.Set(aso);
						ass = null;
						lcStairs = true;
					}	

					// Gravity stays off for the first half of a move.
					if (base.Progress < 0.5f)
					{
						lcGravity = false;
					}
				}
				break;

			case global::c.j.e:
				// e state: the offset above the floor moves toward buy at bux * 2.15 per 60 steps,
				// then the floor height is added back.
				ast.y = Mathf.MoveTowards(ast.y - lcExactHeigth, buy, bux * 2.15f * (1.0f / 60.0f));
				lcCheckMove = true;
				if (CMath.Same(ast.y, buy))
				{
					asv = global::c.j.A;
				}
				ast.y += lcExactHeigth;
				break;

			case global::c.j.F:
				// Merged mobs still turning.
				CMob lcTurningMob = bun.A as CMob;
				// F ends only when no merged mob is still turning toward its GoalRotation and
				// positions have settled.
				while (lcTurningMob != null)
				{
					if (lcTurningMob.Rotation != lcTurningMob.GoalRotation)
					{
						lcMergeTurning = true;
					}
					lcTurningMob = ((CChainElement) lcTurningMob).a as CMob;
				}
				
				lcCheckMove = true;
				break;
			}
		}

		bool lcIgnoreLerp = false;
		bool lcStairsCliff = false;
		if (ast.y >= lcExactHeigth 
			&& Is(CGroup.L.c)
			&& asr.bds != null
			&& asr.bds.bbj == CLevel.g.H.e
			&& ast.y - lcExactHeigth <= (asr.bds as CLevel.l).bce * (1.0f / 60.0f) + 0.05f)
		{
			// L.c groups on a bbj H.e cell, no more than bce / 60 + 0.05 above the floor, snap
			// down and skip height easing; bch makes the fall animation play.
			lcIgnoreLerp = true;
			lcStairsCliff = (asr.bds as CLevel.l).bch;
			ast.y = lcExactHeigth;
			Set(CGroup.L.B);
		}
		else if (lcGravity && ast.y > lcExactHeigth + 0.05f)
		{
			// With gravity on, a group more than 0.05 above the floor snaps down, and its mobs are
			// left to fall.
			ast.y = lcExactHeigth;
			Set(CGroup.L.B);
		}
		
		// Interpolate real pose - placement.
		if (lcCheckMove || Is(CGroup.L.B))
		{
			// Per-mob placement: the goal is the group position plus the mob's afu offset. Heights
			// come from probes at the mob and 0.75 / bst ahead of it, and the result is eased in.
			Vector3 lcGroupPos = (Is(CGroup.L.a)) ? asm.GetPosHeight(aso) : asm.GetPos(aso);
			
			if (Idling())
			{
				lcCheckMove = false;
			}
			
			bool lcMobPosHasJustChanged = Is(CGroup.L.B);
			Clear(CGroup.L.B);
			CMob lcPosMob = bun.A as CMob;
			while (lcPosMob != null)
			{
				bool lcStillOnLastCell = false;
				Vector3 lcMobPos = lcPosMob.afp.localPosition;
				Vector3 lcPositionResult;
				float lcHeight;
				float lcSlopeAngle;
				float lcFloorHeight;
				float lcSmallDistance = 0.75f / lcPosMob.brb.bst;
				if (lcTurning)
				{
					lcPositionResult = lcMobPos;
				}
				else
				{
					lcPositionResult = ast + lcPosMob.afu - lcGroupPos;
					lcPositionResult.y = lcMobPos.y;
				}
				
				if (lcCheckMove)
				{
					// During a command, probes cover both cells through the overload that shifts
					// points back onto asp.
					lcFloorHeight = GetRelativeHeightAndRotation(asp, aso, lcPositionResult, lcMoveDir, out lcSlopeAngle, out lcStillOnLastCell, false);
					lcHeight = GetRelativeHeightAndRotation(asp, aso, lcPositionResult + CLevel.GetDir(lcPosMob.aft) * lcSmallDistance, lcPosMob.aft, out lcSlopeAngle, false);
				}
				else
				{
					lcFloorHeight = GetRelativeHeightAndRotation(aso, lcPositionResult, lcPosMob.aft, out lcSlopeAngle, null, false);
					lcHeight = GetRelativeHeightAndRotation(aso, lcPositionResult + CLevel.GetDir(lcPosMob.aft) * lcSmallDistance, lcPosMob.aft, out lcSlopeAngle, null, false);
				}

				if (Is(CGroup.L.a))
				{
					// L.a mobs that have left the previous cell use GetRelativeHeight when buy is
					// above 1.5, and the floor otherwise.
					if (!lcStillOnLastCell && buy > 1.5f)
					{
						lcSlopeAngle = 0.0f;
						lcHeight = GetRelativeHeight(aso.bek, ast.y, 1.0f, true);
					}
					else
					{
						lcHeight = lcFloorHeight;
					}
				}
				// Keep going up if it's a ramp.
				else if (lcHeight > lcFloorHeight)
				{
					// Mobs with bts climb a ramp by the slope over the probe distance, never
					// dropping below the floor.
					if (lcPosMob.brb.bts)
					{
						lcHeight = Mathf.Max(lcFloorHeight, lcHeight + lcSmallDistance * Mathf.Tan(lcSlopeAngle * Mathf.Deg2Rad));
					}
				}
				else
				{
					lcHeight = lcFloorHeight;
				}

				lcHeight += lcPosMob.GetDefaultFlyHeight();

				if (Is(CGroup.L.a))
				{
					// Flying offset: over the previous cell, use c, or buz when c is zero;
					// elsewhere, use buy. The height then stays under the ceiling by the mob's bsz
					// but not below the floor.
					if (lcStillOnLastCell)
					{
						if (CMath.IsZero(c))
						{
							lcHeight += buz;
						}
						else
						{
							lcHeight += c;
						}
					}
					else
					{
						lcHeight += buy;
					}

					float lcCeilingHeight;
					float lcCeilingAngle;
					if (lcCheckMove)
					{
						lcCeilingHeight = GetRelativeHeightAndRotation(asp, aso, lcPositionResult, lcMoveDir, out lcCeilingAngle, out lcStillOnLastCell, true);
					}
					else
					{
						lcCeilingHeight = GetRelativeHeightAndRotation(aso, lcPositionResult, lcPosMob.aft, out lcCeilingAngle, null, true);
					}

					lcHeight = Mathf.Min(lcHeight, lcCeilingHeight - lcPosMob.brb.bsz);
					if (lcHeight < lcFloorHeight)
					{
						lcHeight = lcFloorHeight;
					}
				}

				if (lcPosMob.brb.bts)
				{
					lcPosMob.GoalFlyHeight = lcSlopeAngle;
				}

				// Fall.
				if ((lcGravity || (!lcStillOnLastCell && !Is(CGroup.L.a))) && lcMobPos.y > lcHeight + 0.05f || lcPosMob.C > 0.0f)
				{
					// A mob falls when gravity applies, or when a non-L.a mob has left the
					// previous cell, and it is more than 0.05 above its height; it keeps falling
					// while C is above 0. C starts at 2 and gains 9.81 / 60 per step, while y
					// drops by C / 60.
					if (lcPosMob.C <= 0.0f)
					{
						lcPosMob.C = 2.0f;
					}

					lcPosMob.C += 9.81f / 60.0f;

					lcMobPos.y = lcMobPos.y - lcPosMob.C * (1.0f / 60.0f);
					if (lcMobPos.y <= lcHeight)
					{
						// Landing.
						lcMobPos.y = lcHeight;
						// Landing adds (C - 2) divided by the member count to the group's d. Fall
						// distance is C squared over 19.62, and the factor min(1, 0.1 * (distance
						// / 3) squared) * 0.5 deals damage at 0.08 or more to members without btu.
						// Example: C = 10 gives about 5.1 and a factor of 0.144.
						base.d += Mathf.Max(0.0f, (lcPosMob.C - 2.0f) * 1.0f) / bun.acv;
						float lcFallAmountInMeter = lcPosMob.C * lcPosMob.C / 19.62f;
						float lcFallFactor = Mathf.Min(1.0f, 0.1f * CMath.Squarred(lcFallAmountInMeter / 3.0f)) * 0.5f;
						if (lcFallFactor >= 0.08f && !lcPosMob.brb.btu)
						{
							// Fall damage.
							CCombatEvent lcCombatEvent = asl.NewCombatEvent(null, lcPosMob, null, global::B.j.d, null, global::B.K.D);
							lcCombatEvent.DoDamage(Mathf.CeilToInt(lcFallFactor * lcPosMob.GetAttribute(global::B.i.c)), 2.0f, 0.0f, -1.0f, null);
						}
						lcPosMob.C = 0.0f;
						if (lcPosMob.IsAnimPlaying(CMobDesc.AnimType.Fall, false))
						{
							lcPosMob.PlayAnim(CMobDesc.AnimType.IdleBattle, 0.0f);
						}
					}
					else
					{
						Set(CGroup.L.B);	// Keep loop.
						// The fall animation starts only beyond 1.5 above the landing height, or
						// on a stair cliff.
						if (lcMobPos.y - lcHeight > 1.5f || lcStairsCliff)
						{
							if (!lcPosMob.IsAnimPlaying(CMobDesc.AnimType.Fall, false))
							{
								lcPosMob.PlayAnim(CMobDesc.AnimType.Fall, 0.0f);
							}
						}
					}
				}
				else if (lcIgnoreLerp)
				{
					lcMobPos.y = lcHeight;
				}
				else
				{
					// Heights ease at 2 * bux per 60 steps, and x and z at bux per 60.
					lcMobPos.y = Mathf.MoveTowards(lcMobPos.y, lcHeight, bux * 2.0f * (1.0f / 60.0f));
					if (!CMath.Same(lcMobPos.y, lcHeight))
					{
						Set(CGroup.L.B);
					}
				}
				
				if (lcPosMob.WaitBeforeMove <= 0.0f)
				{
					lcMobPos.x = Mathf.MoveTowards(lcMobPos.x, lcPositionResult.x, bux * (1.0f / 60.0f));
					lcMobPos.z = Mathf.MoveTowards(lcMobPos.z, lcPositionResult.z, bux * (1.0f / 60.0f));
					
					// If not in position, need to keep on loop.
					if (!Is(CGroup.L.B))
					{
						if (!CMath.Same(lcPositionResult.x, lcMobPos.x) || !CMath.Same(lcPositionResult.z, lcMobPos.z))
						{
							Set(CGroup.L.B);
						}
					}
				}
				else
				{
					// While WaitBeforeMove runs down, the mob keeps its y unless it is falling,
					// and the loop stays alive.
					if (CMath.IsZero(lcPosMob.C))
					{
						lcMobPos.y = lcPosMob.afp.localPosition.y;
					}
					lcPosMob.WaitBeforeMove -= 1.0f / 60.0f;
					Set(CGroup.L.B);	// Keep loop.
				}
				
				lcPosMob.afp.localPosition = lcMobPos;
				lcPosMob.afu.y = lcHeight;
				lcPosMob = ((CChainElement) lcPosMob).a as CMob;
			}

			// F ends once nothing moved and no mob is turning. A group in A whose positions have
			// just settled syncs asp with aso.
			if (asv == global::c.j.F)
			{
				if (!Is(CGroup.L.B) && !lcMergeTurning)
				{
					asv = global::c.j.A;
				}
			}
			else if (lcMobPosHasJustChanged && !Is(CGroup.L.B) && asv == global::c.j.A)
			{
				asp.Set(aso);
			}
		}

		// Aggro Battle duration.
		if (buo == e.b)
		{
			// L.g groups lose aggro 10 after the last Fighting stamp and search again only if they
			// have moved away from bum; until then they check for fleeing. Non-attacking groups
			// search once bus + 5 has passed.
			if (Is(CGroup.L.g))
			{
				if (asl.ale > but + 10.0d)
				{
					LostAggro();
					if (!aso.SameThan(bum, false))
					{
						FindTarget();
					}
				}
				else
				{
					// First check if we need to flee.
					CheckFlee();
				}
			}
		}
		else
		{
			if (asl.ale > bus + 5.0d)
			{
				FindTarget();
			}
		}

		// Process mobs.
		CMob.ProcessResult lcMobsRange = CMob.ProcessResult.Stay;
		bool lcIsIdle = true;
		CMob lcMob7 = bun.A as CMob;
		bool lcIsThereAtLeastOneUnavailableMob = false;
		bool lcIdleMob = true;
		while (lcMob7 != null)
		{
			CMob lcNext = ((CChainElement) lcMob7).a as CMob;
			
			if (asl.M)
            {
				// asl.M gates regeneration, and the flag passed is true within 10 of the last hit.
				lcMob7.Regen(asl.ale < buu + 10.0d);
            }
			
			// Move outranks Turn, which outranks Stay.
			lcIsThereAtLeastOneUnavailableMob = lcIsThereAtLeastOneUnavailableMob || lcMob7.Aggressor != null;
			switch (lcMob7.Process())
			{
			case CMob.ProcessResult.Move:
				lcMobsRange = CMob.ProcessResult.Move;
				break;

			case CMob.ProcessResult.Turn:
				if (lcMobsRange != CMob.ProcessResult.Move)
				{
					lcMobsRange = CMob.ProcessResult.Turn;
				}
				break;
			}
			lcIsThereAtLeastOneUnavailableMob = lcIsThereAtLeastOneUnavailableMob || lcMob7.Aggressor != null || lcMob7.abt != CAncestor.t.A;
			lcIdleMob &= lcMob7.Is(CAncestor.U.B);

			// A mob in an ability with the r.B cast bit and without U.A blocks behaviour, as does
			// a group whose members all have U.B.
			if (lcMob7.abt != CAncestor.t.A)
			{
				CAbilityDesc lcAbility = lcMob7.brb.bug[(int) lcMob7.abt].A;
				if ((lcAbility.m_CastMode & CAbilityDesc.r.B) != 0 && !lcMob7.Is(CAncestor.U.A))
				{
					lcIsIdle = false;
				}
			}

			lcMob7 = lcNext;
		}

		// With no busy mob (no aggressor, abt A), the group is told to move. A Turn result with
		// the party in line of sight stays put.
		if (!lcIsThereAtLeastOneUnavailableMob)
		{
			lcMobsRange = CMob.ProcessResult.Move;
		}
		else if (lcMobsRange == CMob.ProcessResult.Turn && FindTarget(true))
		{
			lcMobsRange = CMob.ProcessResult.Stay;
		}

		// A wiped party ends the attack.
		if (asl.ako.NbAlive == 0 && buo == e.b)
		{
			LostAggro();
		}
		
		if (lcIdleMob)
		{
			lcIsIdle = false;
		}
		
		// Behavior.
		if (!Is(CGroup.L.B) && lcIsIdle && asr.bdz == this)
		{
			// Behaviour runs only when positions have settled, nothing blocks, and this group
			// still owns asr.bdz.
			switch (buo)
			{
			case e.a:
				Roam(false, true);
				break;

			case e.b:
				if (lcMobsRange != CMob.ProcessResult.Stay && bvb != null)
				{
					MoveToTarget(bvb.aso, e.b, lcMobsRange);
				}
				break;

			case e.B:
				Patrol();
				break;

			case e.C:		// Flee.
				if (bvb != null)
				{
					MoveToTarget(bvb.aso, e.C);
				}
				break;

			case e.A:		// Guard.
				if (asv == global::c.j.A)
				{
					// Guard: asw arms a stamp GetRand(9) + 6 ahead. When that stamp passes, it
					// resets and the leader plays Idle if the cell is rendered.
					if (asw == 0.0d)
					{
						asw = asl.ale + CGame.GetRand(9.0f) + 6.0d;
					}
					else if (asl.ale > asw)
					{
						asw = 0.0d;
						if (asr.IsRendered())
						{
							bvj.PlaySound("Idle", true, 1.0f);
						}
					}
				}
				break;
			}
		}

		// L.b lasts for one update.
		Clear(CGroup.L.b);

		// Idle after a completed move.
		if (lcStairs && Idling())
		{
			Idle();
			if (asr.IsRendered())
			{
				bvj.PlaySound("Idle", true, 1.0f);
			}
		}

		// Put back in the update queue.
		if (NeedProcessing())
		{
			asq.azu = true;
		}
	}

	/// <summary>
	/// Attacking or unsettled groups stay in the level's update queue.
	/// </summary>
	internal bool NeedProcessing()
	{
		return buo == e.b || Is(CGroup.L.B);
	}

	/// <summary>
	/// Only after 20 since bus, and only if every member's abo / GetAttribute(B.i.c) is below its
	/// bta, does the group flee.
	/// </summary>
	private void CheckFlee()
	{
		if (asl.ale < bus + 20.0d)
		{
			return;
		}
		
		// All of them needs to flee.
		bool lcFlee = true;
		CMob lcMob = bun.A as CMob;
		while (lcMob != null)
		{
			lcFlee &= lcMob.abo / lcMob.GetAttribute(global::B.i.c) < lcMob.brb.bta;
			lcMob = ((CChainElement) lcMob).a as CMob;
		}

		if (lcFlee)
		{
			SetBehavior(e.C);
		}
	}

	/// <summary>
	/// Follows bve: it waits out delays and running commands, takes the next point on arrival, and
	/// counts blocked time in bvh.
	/// </summary>
	private void Patrol()
	{
		if (bvh <= -100.0d)
		{
			bvh -= 1.0f / 60.0f;
			if (bvh >= -110.0d)
			{
				Roam(false, false);
				return;
			}
			bvh = 0.0d;
		}
		
		if (asv != global::c.j.A)
		{
			return;
		}

		// Delay.
		if (bvh > asl.ale)
		{
			return;
		}

		// Reached next point.
		if (aso.SameThan(bve, true))
		{
			GetNextPatrolPoint();

			if (bve == null)
			{
				SetPath(-1);
			}

			if (bvh > asl.ale)
			{
				return;
			}
		}

		MoveToTarget(bve, e.B);
		
		// Blocked.
		if (asv == global::c.j.A)
		{
			// A stamp in the past is cleared. Blocked steps count down from zero to -5, and then
			// -100.5 starts a roaming detour.
			if (bvh <= 0.0d)
			{
				bvh -= 1.0f / 60.0f;
				if (bvh <= -5.0d)
				{
					bvh = -100.5d;
				}
			}
			else
			{
				bvh = 0.0d;
			}
		}
	}

	/// <summary>
	/// Inc &gt;= 0 means wait Inc, then advance, wrapping to 0 after the last point. A negative Inc
	/// jumps to index -Inc - 1. Example: Inc -3 jumps to point 2.
	/// </summary>
	internal void GetNextPatrolPoint()
	{
		if (bve.Inc >= 0)
		{
			if (bve.Inc > 0)
			{
				bvh = asl.ale + bve.Inc;
			}

			// Next index, back to 0 if needed.
			if (bvf >= bvd.bxe.acv - 1)
			{
				bvf = 0;
			}
			else
			{
				bvf++;
			}
		}
		else
		{
			// Jump to index.
			bvf = -bve.Inc - 1;
		}
		bve = bvd.bxe.Get(bvf) as CPath.Z;
	}

	/// <summary>
	/// Chebyshev distance in cells. Example: from Loc at (2, 5) to row 5, column 3 gives 3.
	/// </summary>
	internal static int GetDist(CLocation Loc, int Row, int Col)
	{
		return Mathf.Max(Mathf.Abs(Row - Loc.a), Mathf.Abs(Col - Loc.B));
	}

	/// <summary>
	/// Picks the living toon nearest to ast by squared distance, without pathfinding, and gives it
	/// to members with no Aggressor. RangedOnly skips members whose bub is A. If every toon is
	/// dead, those targets are set to null.
	/// </summary>
	private void AutoTarget(bool RangedOnly = false)
	{
		CToon Nearest = null;
		float NearestDist = 0.0f;
		CToon[] Toons = asl.ako.bvt;

		// Nearest target - no pathfinding.
		for (int i = 0; i < Toons.Length; i++)
		{
			CToon Toon = Toons[i];
			float SquareDist = (ast - Toon.GetPos(false)).sqrMagnitude;
			if (!Toon.IsDead() && (Nearest == null || SquareDist < NearestDist))
			{
				Nearest = Toon;
				NearestDist = SquareDist;
			}
		}
		
		// Set target.
		for (CMob lcMob = bun.A as CMob; lcMob != null; lcMob = ((CChainElement) lcMob).a as CMob)
		{
			if (RangedOnly && lcMob.brb.bub == global::B.m.A)
			{
				continue;
			}

			if (lcMob.Aggressor == null)
			{
				lcMob.SetTarget(Nearest);
			}
		}
	}

	/// <summary>
	/// Looks for the party in line of sight; JustCheckingLineOfSight only reports and runs even in
	/// ghost mode. e.c and e.D use range 1 with the forbidden flag, and other behaviours use range
	/// E. On success the group attacks, remembers bum, auto-targets unless bvi is A, and wakes if
	/// bup is e.c.
	/// </summary>
	private bool FindTarget(bool JustCheckingLineOfSight = false)
	{
		if (CGame.m_GhostMode && !JustCheckingLineOfSight)
		{
			return false;
		}

		if (E <= 0 && buo != e.b)
		{
			return false;
		}

		bool lcForbidden = buo == e.c || buo == e.D;
		bool lcLOS = IsTargetInLOS(asl.ako.aso, lcForbidden ? 1 : E, D, lcForbidden, JustCheckingLineOfSight);
		if (lcLOS && !JustCheckingLineOfSight)
		{
			bvb = asl.ako;
			SetBehavior(e.b);
            bum.Set(aso);

			if (bvi != global::B.m.A)
			{
				AutoTarget(true);
			}

			if (bup == e.c)
			{
				WakeUp();
			}
		}

		// Flying groups follow the target height.
		if (Is(CGroup.L.a))
		{
			if (asv == global::c.j.A)
			{
				float lcFloorMinus1Meter;
				float lcFloorHeight = asm.GetCenterHeight(aso, out lcFloorMinus1Meter);
				float lcIdealHeight = Mathf.Max(0.0f, asl.ako.ast.y - lcFloorHeight);

				// An L.a group in command A moves toward the party's height above the floor once
				// the difference exceeds 0.75, using the e state.
				if (Mathf.Abs(lcIdealHeight - buy) > 0.75f)
				{
					asv = global::c.j.e;
					buy = lcIdealHeight;
				}
			}
		}

		return lcLOS;
	}

	/// <summary>
	/// The base becomes e.a, and the f state with Progress -1 lets Process wait until the GetUp
	/// animations have returned to idle.
	/// </summary>
	private void WakeUp()
	{
		// Done.
		bup = e.a;

		// Animation.
		asv = global::c.j.f;
		asw = asl.ale;
		base.Progress = -1.0f;

		// Update mobs.
		CMob lcMob = bun.A as CMob;
		while (lcMob != null)
		{
			lcMob.PlayAnim(CMobDesc.AnimType.GetUp, 0.0f);
			lcMob.PlaySound("Taunt", true, 1.0f);
			lcMob = ((CChainElement) lcMob).a as CMob;
		}
	}

	/// <summary>
	/// Takes one step toward TargetLocation, or away from it for e.C. The step is a turn, a forward
	/// or side move via GoTo, a merge into a blocking group, or a wait. It runs only while the
	/// command is A and stamps asw and Progress 0 when it starts a command.
	/// </summary>
	private void MoveToTarget(CLocation TargetLocation, e Behavior = e.b, CMob.ProcessResult InRange = CMob.ProcessResult.Stay)
	{
		if (asv != global::c.j.A)
		{
			return;
		}

		int lcTargetRow = TargetLocation.a - aso.a;
		int lcTargetCol = TargetLocation.B - aso.B;
		int lcAbsTargetRow = Mathf.Abs(lcTargetRow);
		int lcAbsTargetCol = Mathf.Abs(lcTargetCol);
		int lcAbsMaxTarget = Mathf.Max(lcAbsTargetRow, lcAbsTargetCol);
		bool lcRange = Behavior == e.b;
		bool lcMoving = false;

		// Flee.
		if (Behavior == e.C)
		{
			// Fleeing mirrors the offset and gives up beyond 10 cells.
			lcTargetRow = -lcTargetRow;
			lcTargetCol = -lcTargetCol;
			if (lcAbsMaxTarget > 10)
			{
				SetBehavior(bup);
				return;
			}
		}

		int lcNextRow;
		int lcNextCol;
		c.K lcReachable;
		CLevel lcNextLevel;
		float lcBorderHeight;

		// Target next to us.
		if (lcRange)
		{
			// Attacks from here when the target is orthogonally adjacent or on this cell, or for
			// any L.D group: the group faces the target and auto-targets if the cell is
			// attack-reachable.
			if ((lcAbsMaxTarget <= 1 && (lcTargetRow == 0 || lcTargetCol == 0))
				|| Is(CGroup.L.D))
			{
				// A stationary L.F group out of reach hides instead, and e.c becomes its base too.
				if (Is(CGroup.L.D) && Is(CGroup.L.F) && lcAbsMaxTarget > 1)
				{
					if (bup == e.c || bvi == global::B.m.A)
					{
						SetBehavior(e.c);
						bup = e.c;
						PlayAnim(CMobDesc.AnimType.Hide, false);
						return;
					}
				}
				
        		b.v lcDir = CLevel.GetDir(lcTargetRow, lcTargetCol);
        		int lcDirectionalDelta = (int) lcDir - (int) aso.bek;
				CLevel.m lcMainCell = GetNextReachableCell(lcDir, out lcNextRow, out lcNextCol, out lcNextLevel, out lcReachable, out lcBorderHeight, true, null);
				if (lcMainCell != null)
				{
					AutoTarget(false);
					
					if (lcDirectionalDelta != 0)
					{
						bux = buw;
						Turn(lcDirectionalDelta);
					}
					lcMoving = true;
				}
			}
		}
		// Reached the target location.
		else if (lcAbsMaxTarget == 0)
		{
			// Other behaviours that reach the location turn to its facing.
			int lcDirectionalDelta = (int) TargetLocation.bek - (int) aso.bek;
			if (lcDirectionalDelta != 0)
			{
				bux = buw;
				Turn(lcDirectionalDelta);
			}
			lcMoving = true;
		}

		// Search for a path.
		if (!lcMoving)
		{
			b.v lcPath, lcPath2, lcOtherPath;
			b.v lcMinorPath = global::b.v.A;
			int lcTryNumber = 2;

			// lcPath2 is the major axis and lcMinorPath the minor one; an aligned target gets one
			// try. The group keeps to the major axis if it already faces it, otherwise it tries
			// the minor axis first.
			if (lcAbsTargetRow > lcAbsTargetCol)
			{
				lcPath2 = CLevel.GetDir(lcTargetRow, 0);
				if (lcTargetCol != 0)
				{
					lcMinorPath = CLevel.GetDir(0, lcTargetCol);
				}
				else
				{
					lcTryNumber = 1;
				}
			}
			else
			{
				lcPath2 = CLevel.GetDir(0, lcTargetCol);
				if (lcTargetRow != 0)
				{
					lcMinorPath = CLevel.GetDir(lcTargetRow, 0);
				}
				else
				{
					lcTryNumber = 1;
				}
			}

			// How to get to target.
			if (lcPath2 == aso.bek || lcTryNumber == 1)
			{
				lcPath = lcPath2;
				lcOtherPath = lcMinorPath;
			}
			else
			{
				lcPath = lcMinorPath;
				lcOtherPath = lcPath2;
			}

			// Diagonal target.
			bool lcDirectAttackPriority = false;
			// For a diagonally adjacent target with neither axis behind the group, the order is
			// swapped and a side-step is preferred.
			if (lcRange && lcAbsTargetRow == lcAbsTargetCol && lcAbsTargetRow == 1)
			{
				int lcNorthOrEast = (int) lcPath - (int) aso.bek & 3;
				if (lcNorthOrEast != 2)
				{
					int lcSouthOrWest = (int) lcOtherPath - (int) aso.bek & 3;
					if (lcSouthOrWest != 2)
					{
						lcDirectAttackPriority = true;
						if (lcPath2 == aso.bek)
						{
							lcPath = lcMinorPath;
							lcOtherPath = lcPath2;
						}
						else
						{
							lcPath = lcPath2;
							lcOtherPath = lcMinorPath;
						}
					}
				}
			}

			// base.E is 0 for L.a, 9 for L.E, and 2.5 otherwise; Roam uses 0.5.
			base.E = Is(CGroup.L.a) ? 0.0f : Is(CGroup.L.E) ? 9.0f : 2.5f;

			// First move.
	        CLevel.m lcNextCell = GetNextReachableCell(lcPath, out lcNextRow, out lcNextCol, out lcNextLevel, out lcReachable, out lcBorderHeight, false, null);
			// Diagonal case: if the target cannot be attacked from the first cell but the other
			// axis is walkable, the group steps that way instead.
			if (lcNextCell != null && lcTryNumber > 1 && lcRange && lcAbsTargetRow == lcAbsTargetCol && lcAbsTargetRow == 1)
			{
    			b.v lcMinorPath2 = (lcPath == lcPath2) ? lcMinorPath : lcPath2;

				int lcM2Row;
				int lcM2Col;
				c.K lcM2Reachable;
				CLevel lcM2Level;
	        	float lcM2FallingHeight;

				// Could we attack from there.
				CLocation lcTryAttackLoc = new CLocation(lcNextLevel.aza, lcNextRow, lcNextCol, aso.bek, false);

				CLevel.m lcCombatTester = GetNextReachableCell(lcMinorPath2, out lcM2Row, out lcM2Col, out lcM2Level, out lcM2Reachable, out lcM2FallingHeight, true, lcTryAttackLoc);
				if (lcCombatTester == null)
				{
					lcCombatTester = GetNextReachableCell(lcMinorPath2, out lcM2Row, out lcM2Col, out lcM2Level, out lcM2Reachable, out lcM2FallingHeight, false, null);
					if (lcCombatTester != null)
					{
						lcDirectAttackPriority = false;

						// Switch priority.
						lcNextRow = lcM2Row;
						lcNextCol = lcM2Col;
						lcReachable = lcM2Reachable;
						lcNextLevel = lcM2Level;
						lcBorderHeight = lcM2FallingHeight;

						lcNextCell = lcCombatTester;
						lcPath = lcMinorPath2;
					}
				}
			}

			if (lcNextCell != null && lcDirectAttackPriority)
			{
				// If the first cell is more than 0.99 off the target's height and the other axis
				// is at least 0.99 better, the group switches to it.
				float lcFutureToonHeight = Mathf.Abs(lcNextLevel.GetExactHeight(lcNextCell, global::b.W.E) + lcNextLevel.ayx - bvb.ast.y);
				if (lcFutureToonHeight > 0.99f)
				{
        			b.v lcMinorPath2 = (lcPath == lcPath2) ? lcMinorPath : lcPath2;

        			int lcM2Row;
        			int lcM2Col;
					c.K lcM2Reachable;
					CLevel lcM2Level;
					float lcM2FallingHeight;
					CLevel.m lcToonConvergenceHorizonal = GetNextReachableCell(lcMinorPath2, out lcM2Row, out lcM2Col, out lcM2Level, out lcM2Reachable, out lcM2FallingHeight, false, null);
					if (lcToonConvergenceHorizonal != null)
					{
						// Second try is better.
						float lcTryToonHeight = Mathf.Abs(lcM2Level.GetExactHeight(lcToonConvergenceHorizonal, global::b.W.E) + lcM2Level.ayx - bvb.ast.y);
						if (lcTryToonHeight < lcFutureToonHeight - 0.99f)
						{
							lcDirectAttackPriority = false;

							// Switch priority.
							lcNextRow = lcM2Row;
							lcNextCol = lcM2Col;
							lcReachable = lcM2Reachable;
							lcNextLevel = lcM2Level;
							lcBorderHeight = lcM2FallingHeight;

							lcNextCell = lcToonConvergenceHorizonal;
							lcPath = lcMinorPath2;
						}
					}
				}
			}
			// Current direction is blocked.
			else if (lcNextCell == null)
			{
				// Blocked: a flee near a target with both offsets nonzero and no more than 2 away
				// skips retries. Otherwise up to 1 + lcTryNumber tries follow.
				if (Behavior != e.C || lcAbsMaxTarget > 2 || lcAbsTargetRow == 0 || lcAbsTargetCol == 0)
				{
					lcDirectAttackPriority = false;
					for (int lcMaxTry = 1 + lcTryNumber, i = 0; i < lcMaxTry; i++)
					{
						// Target reachable.
						if (lcRange && lcReachable == global::c.K.B)
						{
							lcNextCell = GetNextReachableCell(lcPath, out lcNextRow, out lcNextCol, out lcNextLevel, out lcReachable, out lcBorderHeight, true, null);
							
							// A group in the attack-reachable cell that is not the party's is
							// handled in order: it is recruited if not attacking and idle for more
							// than 15, waited for if busy, fled from if its L.c differs, and
							// otherwise merged into; a full merge ends this group.
							if (lcNextCell != asl.ako.asr && lcNextCell.bdz != null)
							{
								// Make the other group join.
								if (lcNextCell.bdz.buo != e.b && lcNextCell.bdz.but < asl.ale - 15)
								{
									lcNextCell.bdz.bvb = bvb;
									lcNextCell.bdz.SetBehavior(e.b);
									lcMaxTry = 1;
								}
								else if (lcNextCell.bdz.asv != global::c.j.A)
								{
									lcMaxTry = 1;
								}
								else if (lcNextCell.bdz.Is(CGroup.L.c) ^ Is(CGroup.L.c))
								{
									SetBehavior(e.C);
								}
								// Move all current mobs to this group.
								else if (lcNextCell.bdz.Merge(asr, CLevel.GetOppositeWall(lcPath)))
								{
									return; // Group is dead.
								}
								lcNextCell = null;
							}
						}
						
						if (i < lcTryNumber && lcNextCell == null)
						{
							// With one try, a random side is chosen from asl.amv's low bit, with
							// the facing used instead of the back; later tries reverse the side.
							if (lcTryNumber == 1)
							{
								// Find another random direction.
								lcMinorPath = CLevel.Turn(lcPath2, ((asl.amv & 1) != 0) ? 1 : -1);
								if (lcMinorPath == CLevel.GetOppositeWall(aso.bek))
								{
									lcMinorPath = aso.bek;
								}
							}
							
							if (i > 0)
							{
								lcPath = lcMinorPath = CLevel.GetOppositeWall(lcMinorPath);
							}
							else
							{
								lcPath = (lcPath == lcPath2) ? lcMinorPath : lcPath2;
							}

							lcNextCell = GetNextReachableCell(lcPath, out lcNextRow, out lcNextCol, out lcNextLevel, out lcReachable, out lcBorderHeight, false, null);

							if (lcNextCell != null)
							{
								// A found cell is kept at once for flee or a Turn result;
								// otherwise it is kept only if the target axis is reachable from
								// it.
								if (Behavior == e.C
									|| InRange == CMob.ProcessResult.Turn)
								{
									break;
								}

								b.v lcAta = (lcPath == lcPath2) ? lcMinorPath : lcPath2;
		        				int lcAtaRow;
		        				int lcAtaCol;
								c.K lcAtaReachable;
								CLevel lcAtaLevel;
								float lcAtaCloseupHeight;
								CLocation lcAttackTest = new CLocation(lcNextLevel.aza, lcNextRow, lcNextCol, aso.bek, false);

								CLevel.m lcCandidate2 = GetNextReachableCell(lcAta, out lcAtaRow, out lcAtaCol, out lcAtaLevel, out lcAtaReachable, out lcAtaCloseupHeight, Behavior == e.b && lcAbsMaxTarget == 1, lcAttackTest);
								if (lcCandidate2 != null)
								{
									break;
								}

								lcNextCell = null;
							}
						}
					}
				}
			}

			// If nothing is found, the group falls back to the axes, reversed for flee, so it at
			// least turns.
			if (lcNextCell == null)
			{
				if (Behavior == e.C)
				{
					lcPath = CLevel.Turn(lcPath2, 2);
					lcOtherPath = CLevel.Turn(lcMinorPath, 2);
				}
				else
				{
					lcPath = lcPath2;
					lcOtherPath = lcMinorPath;
				}
	        }

			// Move or turn.
			if (lcPath == aso.bek)
			{
				// Facing the path, the group moves forward, walking for behaviours other than
				// attack and flee.
				if (lcNextCell != null)
				{
	        		GoTo(lcNextLevel, lcNextCell, lcNextRow, lcNextCol, global::c.j.a, Behavior != e.b && Behavior != e.C);
					lcMoving = true;
				}
			}
			else
			{
				lcMoving = true;

				// Otherwise the group side-steps toward a priority cell (offset 1 gives B, else C)
				// or turns. A path behind the group with two tries turns toward the other axis
				// instead.
				int lcPathDir = (int) lcPath - (int) aso.bek & 3;
				if (lcNextCell != null && lcRange && (lcDirectAttackPriority || (lcPathDir == 0 && lcTryNumber > 1)))
				{
					// Side step.
        			GoTo(lcNextLevel, lcNextCell, lcNextRow, lcNextCol, (lcPathDir == 1) ? global::c.j.B : global::c.j.C, false);
				}
				else if (lcPathDir != 0)
				{
					if (lcPathDir == 2 && lcTryNumber > 1)
					{
						Turn((int) lcOtherPath - (int) aso.bek);
					}
					else
					{
						Turn((int) lcPath - (int) aso.bek);
					}			
				}
				else
				{
					lcMoving = false;
				}

				if (lcMoving)
				{
					bux = buw;
				}
			}
		}

		if (asv != global::c.j.A)
		{
			asw = asl.ale;
			base.Progress = 0.0f;
		}
		// Can't move.
		else if (Behavior == e.C)
		{
			// Stuck while fleeing: within 3 cells after 15 since bus, the group fights; further
			// away it roams without going back. Otherwise it fights if hit this update, or returns
			// to base when the target is more than 3 steps away or diagonal.
			if (lcAbsMaxTarget < 3 && asl.ale > bus + 15.0d)
			{
				SetBehavior(e.b, true);
			}
			else if (lcAbsMaxTarget > 2)
			{
				Roam(true, true);
			}
			else if (asv == global::c.j.A)
			{
				if (Is(CGroup.L.b))
				{
					SetBehavior(e.b, true);
				}
				else if (lcAbsTargetRow + lcAbsTargetCol > 3 || 
						(lcAbsTargetRow == 1 && lcAbsTargetCol == 1))
				{
					SetBehavior(bup, true);
				}
			}
		}
		else if (Behavior == e.b && !lcMoving)
		{
			// Stuck while attacking: the group flees if hit this update, otherwise it taunts every
			// 5 through the f state with Progress -1.
			if (Is(CGroup.L.b))
			{
				SetBehavior(e.C, true);
			}
			else if (asl.ale > asw + 5.0d)
			{
				asv = global::c.j.f;
				asw = asl.ale;
				base.Progress = -1.0f;
				CMob lcMob = bun.A as CMob;
				while (lcMob != null)
				{
					lcMob.Taunt();
					lcMob = ((CChainElement) lcMob).a as CMob;
				}
			}
		}
	}

	/// <summary>
	/// Normalises Delta into -2..2 and makes one quarter turn by its sign, with 2 counting as
	/// right. Example: 3 becomes -1, a c turn. Corners turn by 2 * Delta while heights are kept,
	/// buq and bur are stamped, and the speed is reset.
	/// </summary>
	private void Turn(int Delta)
	{
		// Normalize.
		if (Delta > 2)
		{
			Delta -= 4;
		}
		else if (Delta < -2)
		{
			Delta += 4;
		}

		// Orientation
		if (Delta > 0)
		{
			Delta = 1;
			asv = global::c.j.D;
		}
		else
		{
			Delta = -1;
			asv = global::c.j.c;
		}

		aso.bek = CLevel.Turn(aso.bek, Delta);
		
		CMobDesc.AnimType lcMobAnim = (Delta < 0) ? CMobDesc.AnimType.TurnLeft : CMobDesc.AnimType.TurnRight;

		CMob lcMob = bun.A as CMob;
		while (lcMob != null)
		{
			lcMob.aft = aso.bek;

			float lcSavedCurrentHeight = lcMob.afp.localPosition.y;

			// Change position (keep height).
			if (!Is(CGroup.L.f))
			{
				lcMob.SetPosCorner(CLevel.Turn(lcMob.afs, Delta * 2), true, 0.0f);

				lcMob.afp.localPosition = new Vector3(lcMob.afp.localPosition.x, lcSavedCurrentHeight, lcMob.afp.localPosition.z);
			}

			// Animate only if needed.
			if (!lcMob.IsAnimPlaying(lcMobAnim, true))
			{
				lcMob.PlayAnim(lcMobAnim, 0.0f);
			}

			lcMob = ((CChainElement) lcMob).a as CMob;
		}
		m_LastTurn = asv;

		// Adjust speed.
		buq = asl.ale;
		bur = asl.ale;
		SetCurrentSpeed();
		
		// Step.
		StepSound();
	}

	/// <summary>
	/// Chase speed while attacking or fleeing, roaming speed otherwise.
	/// </summary>
	private void SetCurrentSpeed()
	{
		bux = (buo == e.b || buo == e.C) ? buw : buv;
	}

	/// <summary>
	/// Example: bul at (0, 0), max 4, target at (5, 1) gives a distance of 5 &gt; 4, so too far.
	/// The level test compares level indexes.
	/// </summary>
	private bool TooFarToRoam(CLocation Loc, CLevel Level, int Row, int Col)
	{
		int lcMaxDist = GetMaxRoamDist();
		if (lcMaxDist > 0 && GetDist(Loc, Row, Col) > lcMaxDist)
		{
			return true;
		}

		int lcMaxLevel = GetMaxRoamLevel();
		if (lcMaxLevel >= 0)
		{
			return Mathf.Abs(Level.aza - Loc.bej) > lcMaxLevel;
		}

		return false;
	}

	/// <summary>
	/// Drops triggered teleporter cells whose A is set and whose bbk &amp; 2 is zero.
	/// </summary>
	internal CLevel.m NoTeleport(CLevel.m Cell)
	{
		if (Cell != null
			&& Cell.bds != null
			&& Cell.bds.bbj == CLevel.g.H.b
			&& Cell.bds.Triggered())
		{
			CLevel.i lcTeleporter = Cell.bds as CLevel.i;
			if (lcTeleporter.A != null && (lcTeleporter.bbk & 2) == 0)
			{
				return null;
			}
		}

		return Cell;
	}

	/// <summary>
	/// Makes one roaming decision. 15% of calls pause (f with Progress 3, a wait of 3 after asw);
	/// otherwise the group may turn, and failing that steps forward at walking speed.
	/// </summary>
	private void Roam(bool DontGoBack = false, bool CheckMaxDistance = true)
	{
		if (asv != global::c.j.A)
		{
			return;
		}

		if (CGame.GetRand() < 0.15f)
		{
			asv = global::c.j.f;
			asw = asl.ale;
			base.Progress = 3.0f;
			return;
		}

		base.E = 0.5f;

		int lcForwardRow;
		int lcForwardCol;
		CLevel lcForwardLevel;
		CLevel.m lcForward = NoTeleport(GetNextReachableCell(aso.bek, out lcForwardRow, out lcForwardCol, out lcForwardLevel));
		float lcRand = -1.0f;
		// Turning is drawn against 3 / (now - buq + 1): right after a turn it is 3, so no turn
		// happens, and 5 units later it is 0.5. A blocked or out-of-range forward cell forces a
		// draw with threshold 0.
		float lcThreshHold = 3.0f / (float) (asl.ale - buq + 1.0d);
		if (CheckMaxDistance && TooFarToRoam(bul, lcForwardLevel, lcForwardRow, lcForwardCol))
		{
			lcForward = null;
		}

		if (lcForward == null)
		{
			lcRand = CGame.GetRand();
			lcThreshHold = 0.0f;
		}
		else if (asl.ale > bur + 1.0d)
		{
			bur = asl.ale;
			lcRand = CGame.GetRand();
		}

		if (lcRand >= lcThreshHold)
		{
			// Can turn.
			int lcMaxRoamDist = GetMaxRoamDist();
			// At the roam limit, side options that would take the group further from bul in
			// distance or in level are dropped.
			int lcMaxRoamLevel = GetMaxRoamLevel();
			int lcRoamDist = lcMaxRoamDist >= 0 ? GetDist(bul, aso.a, aso.B) : -2;
			int lcRoamLevel = lcMaxRoamLevel >= 0 ? Mathf.Abs(aso.bej - bul.bej) : -2;
			int lcLeftRow;
			int lcLeftCol;
			CLevel lcLeftLevel;
			CLevel.m lcLeft = NoTeleport(GetNextReachableCell(CLevel.GetLeftWall(aso.bek), out lcLeftRow, out lcLeftCol, out lcLeftLevel));
			int lcRightRow;
			int lcRightCol;
			CLevel lcRightLevel;
			CLevel.m lcRight = NoTeleport(GetNextReachableCell(CLevel.GetRightWall(aso.bek), out lcRightRow, out lcRightCol, out lcRightLevel));
			int lcBackRow;
			int lcBackCol;
			CLevel lcBackLevel;
			CLevel.m lcBack = NoTeleport(GetNextReachableCell(CLevel.GetOppositeWall(aso.bek), out lcBackRow, out lcBackCol, out lcBackLevel));

			if (lcRoamDist >= lcMaxRoamDist)
			{
				if (lcLeft != null && GetDist(bul, lcLeftRow, lcLeftCol) > lcRoamDist)
				{
					lcLeft = null;
				}
				if (lcRight != null && GetDist(bul, lcRightRow, lcRightCol) > lcRoamDist)
				{
					lcRight = null;
				}
				if (lcBack != null && GetDist(bul, lcBackRow, lcBackCol) > lcRoamDist)
				{
					lcBack = null;
				}
			}
			
			if (lcRoamLevel >= lcMaxRoamLevel)
			{
				if (lcLeft != null && Mathf.Abs(bul.bej - lcLeftLevel.aza) > lcRoamLevel)
				{
					lcLeft = null;
				}
				if (lcRight != null && Mathf.Abs(bul.bej - lcRightLevel.aza) > lcRoamLevel)
				{
					lcRight = null;
				}
				if (lcBack != null && Mathf.Abs(bul.bej - lcBackLevel.aza) > lcRoamLevel)
				{
					lcBack = null;
				}
			}

			// The draw is rescaled into 0..1 past the threshold for the left/right coin.
			lcRand = (lcRand - lcThreshHold) / (1.0f - lcThreshHold);
			// One open side turns toward it (left gives c, right gives D). Both sides open repeat
			// m_LastTurn once or flip the coin. With only the back open, the group repeats the
			// last turn or flips, unless DontGoBack.
			if (lcLeft == null)
			{
				if (lcRight == null)
				{
					if (lcBack == null || DontGoBack)
					{
						// Can't turn.
					}
					else if (m_LastTurn != global::c.j.A)
					{
						asv = m_LastTurn;
					}
					else
					{
						asv = (lcRand > 0.5f) ? global::c.j.c : global::c.j.D;
					}
				}
				else
				{
					asv = global::c.j.D;
				}
			}
			else if (lcRight == null)
			{
				asv = global::c.j.c;
			}
			else if (m_LastTurn != global::c.j.A)
			{
				asv = m_LastTurn;
				m_LastTurn = global::c.j.A;
			}
			else
			{
				asv = (lcRand > 0.5f) ? global::c.j.c : global::c.j.D;
			}

			// Turn.
			if (asv != global::c.j.A)
			{
				Turn((asv == global::c.j.D) ? 1 : -1);
			}
		}

		// Move.
		if (asv == global::c.j.A && lcForward != null)
		{
			GoTo(lcForwardLevel, lcForward, lcForwardRow, lcForwardCol, global::c.j.a, true);
		}
		if (asv != global::c.j.A)
		{
			asw = asl.ale;
			base.Progress = 0.0f;
		}
	}

	/// <summary>
	/// If the command is A, moves forward or steps left, right or back, then attacks the party. It
	/// returns true whenever the command was A, even when no cell was free.
	/// </summary>
	internal bool RunAway()
	{
		if (asv != global::c.j.A)
		{
			return false;
		}

		if (Is(CGroup.L.B))
		{
			asp.Set(aso);
		}

		int lcForwardRow;
		int lcForwardCol;
		CLevel lcForwardLevel;
		CLevel.m lcForward = GetNextReachableCell(aso.bek, out lcForwardRow, out lcForwardCol, out lcForwardLevel);
		if (lcForward == null)
		{
			int lcLeftRow;
			int lcLeftCol;
			CLevel lcLeftLevel;
			CLevel.m lcLeft = GetNextReachableCell(CLevel.GetLeftWall(aso.bek), out lcLeftRow, out lcLeftCol, out lcLeftLevel);
			int lcRightRow;
			int lcRightCol;
			CLevel lcRightLevel;
			CLevel.m lcRight = GetNextReachableCell(CLevel.GetRightWall(aso.bek), out lcRightRow, out lcRightCol, out lcRightLevel);
			int lcBackRow;
			int lcBackCol;
			CLevel lcBackLevel;
			CLevel.m lcBack = GetNextReachableCell(CLevel.GetOppositeWall(aso.bek), out lcBackRow, out lcBackCol, out lcBackLevel);
			if (lcLeft == null)
			{
				if (lcRight == null)
				{
					if (lcBack != null)
					{
						GoTo(lcBackLevel, lcBack, lcBackRow, lcBackCol, global::c.j.b);
					}
				}
				else
				{
					GoTo(lcRightLevel, lcRight, lcRightRow, lcRightCol, global::c.j.B);
				}
			}
			else
			{
				GoTo(lcLeftLevel, lcLeft, lcLeftRow, lcLeftCol, global::c.j.C);
			}
		}
		else
		{
			GoTo(lcForwardLevel, lcForward, lcForwardRow, lcForwardCol, global::c.j.a);
		}

		if (asv != global::c.j.A)
		{
			asw = asl.ale;
			base.Progress = 0.0f;

			// Attack the toon.
			bvb = asl.ako;
			SetBehavior(e.b);
		}

		return true;
	}

	/// <summary>
	/// Starts a move into Cell with Command: it claims Cell, makes the old cell ass, and updates
	/// location (facing unchanged), speed, animations and parenting. It does nothing for L.D
	/// groups. For L.a groups, a floor or ceiling too far from buy first switches to the e state
	/// and returns without moving.
	/// </summary>
	private void GoTo(CLevel Level, CLevel.m Cell, int Row, int Col, c.j Command, bool Roaming = false)
	{
		if (Is(CGroup.L.D))
		{
			return;
		}
        
        // Flying group.
		if (Is(CGroup.L.a))
		{
			b.v lcMoveWall = CLevel.Turn(aso.bek, (int) Command - 1);
			b.v lcEntryWall = CLevel.GetOppositeWall(lcMoveWall);
			c = 0.0f;
			float lcFromHeight = asq.GetWorldHeight(asr, lcMoveWall);
			float lcToHeight = Level.GetWorldHeight(Cell, lcEntryWall);
			// Example with GroupHeight 1, buy 0, from height 0, to height 2 and ceiling 6: half is
			// 1, and the step 2 - 1 - 1.5 = -0.5 passes; adding 2.5 gives c = 2. The ceiling step
			// is 6.5, then 5, which passes, and buz becomes 0.
			float lcHalfHeight = 1.5f - base.GroupHeight * 0.5f;
			float lcFromLevel = lcFromHeight + lcHalfHeight;

			// Floor.
			float lcStep = lcToHeight - lcFromLevel - 1.5f;
			if (lcStep > buy)
			{
				asv = global::c.j.e;
				buy = lcStep;
				return;
			}

			lcStep += 1.5f + lcHalfHeight;
			if (lcStep > 0.0f)
			{
				c = lcStep;
			}

			// Ceiling.
			float lcToCeiling = Level.GetWorldCeilingHeight(Cell, lcEntryWall);
			lcStep = lcToCeiling - lcFromLevel + 1.5f;
			if (lcStep < buy)
			{
				asv = global::c.j.e;
				buy = lcStep;
				return;
			}
			
			lcStep -= 1.5f;
			if (lcStep < 0.0f)
			{
				c = lcStep;
			}

			buz = buy;
			buy = 0.0f;
		}
        
		m_LastTurn = global::c.j.A;
		asv = Command;
		asr.bdz = null;
		Cell.bdz = this;
		ass = asr;
		asr = Cell;
		asq = Level;
		bux = Roaming ? buv : buw;
        aso.a = Row;
        aso.B = Col;
        aso.bej = Level.aza;
		CMobDesc.AnimType lcMobAnim = (Command == global::c.j.C) ? CMobDesc.AnimType.Left : (Command == global::c.j.B) ? CMobDesc.AnimType.Right : ((Roaming) ? CMobDesc.AnimType.Walk : CMobDesc.AnimType.Run);
		CMob lcMob = bun.A as CMob;
		while (lcMob != null)
		{
			if (!lcMob.IsAnimPlaying(lcMobAnim, true))
			{
				lcMob.PlayAnim(lcMobAnim, 0.0f);
			}
			lcMob = ((CChainElement) lcMob).a as CMob;
		}

		PostChangeCell(ass, true);

		if (asr.IsRendered())
		{
			bvj.PlaySound("Turn", false, 1.0f);
		}
	}

	private void StepSound()
	{
		if (asr.IsRendered())
		{
			bvj.PlaySound((bux < buw) ? "Roam" : "Run", false, 1.0f);
		}
	}

	/// <summary>
	/// With OnlyReplaceLoopAnim, mobs in a non-looping animation only clear leg state, letting that
	/// animation finish.
	/// </summary>
	internal void PlayAnim(CMobDesc.AnimType Anim, bool OnlyReplaceLoopAnim = false)
	{
		CMob lcMob = bun.A as CMob;
		while (lcMob != null)
		{
			if (OnlyReplaceLoopAnim && CMobDesc.bsb[(int) lcMob.CurAnim] != WrapMode.Loop)
			{
				lcMob.AnimCtrl.ClearLegState();
			}
			else
			{
				lcMob.PlayAnim(Anim, 0.0f);
			}
			lcMob = ((CChainElement) lcMob).a as CMob;
		}
	}

	internal void Idle()
	{
		PlayAnim((bvb != null) ? CMobDesc.AnimType.IdleBattle : CMobDesc.AnimType.Idle, true);
	}

	/// <summary>
	/// Sorts member HP ascending, or abo - m_MaxHp with SortByLostHealth. Num &gt; 0 picks the
	/// Num-th highest and Num &lt; 0 the -Num-th lowest, clamped to the count; Num 0 gives null,
	/// and a single candidate is returned regardless of Num. Example: for 10, 40, 25, Num 1 gives
	/// 40, Num -1 gives 10, and Num 5 gives 10.
	/// </summary>
	internal CMob GetMobByHealth(int Num, CMob Exclude, bool SortByLostHealth = false)
	{
		// Create copy of every HP.
		int lcListLength = bun.acv;
		// Exclude shrinks the count only if it belongs to this group.
		if (Exclude != null && Exclude.MobGroup == this)
		{
			lcListLength--;
		}
		if (lcListLength <= 0)
		{
			return null;
		}

		int[] lcHpList = new int[lcListLength];
		CMob[] lcRefList = new CMob[lcListLength];
		int lcCursor = 0;

		// Store.
		CMob lcMob = bun.A as CMob;
		while (lcMob != null)
		{
			if (lcMob != Exclude)
			{
				if (SortByLostHealth)
				{
					lcHpList[lcCursor] = lcMob.abo - lcMob.m_MaxHp;
				}
				else
				{
					lcHpList[lcCursor] = lcMob.abo;
				}

				lcRefList[lcCursor++] = lcMob;
			}
			lcMob = ((CChainElement) lcMob).a as CMob;
		}
		CAssert.Check(lcCursor == lcListLength, string.Empty);

		// Return only one.
		if (lcListLength == 1)
		{
			return lcRefList[0];
		}

		// Sort and return according to input arg.
		Array.Sort(lcHpList, lcRefList);
		if (Num > 0)
		{
			Num = Mathf.Min(Num, lcListLength);
			return lcRefList[lcListLength - Num];
		}
		else if (Num < 0)
		{
			Num = Mathf.Max(Num, -lcListLength);
			return lcRefList[-Num - 1];
		}

		return null;
	}

	/// <summary>
	/// Stamps each member's generator, which KillAllGenerated matches against, and plays its spawn
	/// effect.
	/// </summary>
	internal void SpawnFx(CLevel.J Generator = null)
	{
		CMob lcMob = bun.A as CMob;
		while (lcMob != null)
		{
			lcMob.mGenerator = Generator;
			lcMob.brb.SpawnFx(lcMob.afp.position, null);
			lcMob = ((CChainElement) lcMob).a as CMob;
		}
	}
}
