using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A party member: class, race and specialization, gear, abilities and their queue, talents,
/// experience, portrait and voice, combat statistics.
/// </summary>
class CToon : CAncestor
{
	/// <summary>
	/// Kind of combat log entry, and of the party's combat graph (one sample row per kind): A damage
	/// dealt, a absorbed for others, B absorbed for oneself.
	/// </summary>
	internal enum H { A = 0, a = 1, B = 2 }

	/// <summary>
	/// Statistic of the toon (names in cjr, values in cjs): A damage dealt, a healing done, B
	/// damage taken, b kills.
	/// </summary>
	internal enum h { A = 0, a = 1, B = 2, b = 3 }

	/// <summary>
	/// An ability of the toon with its cooldown.
	/// </summary>
	internal class G
	{
		internal CAbilityDesc A;				// Ability
		internal double a;						// Game time the cooldown ended early
		internal float ckc;						// Cooldown length
		internal float ckd;						// Game time the cooldown ends
	}

	/// <summary>
	/// A quick-access slot: an ability, or a consumable item given by its description, level,
	/// sub id and quality.
	/// </summary>
	internal struct g
	{
		internal CAncestor.t A;					// Ability, t.A for an item or nothing
		internal int a;							// Sub id of the item
		internal CItemDesc cjz;					// Item description
		internal int cka;						// Level of the item
		internal CItemDesc.cb ckb;				// Quality of the item

		// Readable name of the member above
		internal CAncestor.t m_Stat { get { return A; } set { A = value; } }

		internal bool IsEmpty()
		{
			return A == CAncestor.t.A && cjz == null;
		}

		internal void Clear()
		{
			A = CAncestor.t.A;
			a = 0;
			cjz = null;
			cka = 0;
			ckb = default(CItemDesc.cb);
		}

		internal void Set(CItem Item)
		{
			A = CAncestor.t.A;
			cjz = Item.axi;
			cka = Item.B;
			a = Item.axl;
			ckb = Item.axj;
		}
	}

	/// <summary>
	/// A talent part the toon has points in, in the list of the phase it acts in.
	/// </summary>
	internal class I : CChainElement
	{
		internal CTalentDesc A;					// Talent part
		internal double ckj;					// Game time the part may act again (parts with a cooldown)
		internal CSpecialization.Talent m_Talent;	// The talent the part belongs to
		internal int m_Rank;					// Points in that talent

		/// <summary>
		/// Strength of the part at the talent's rank: the rank over the talent's ranks.
		/// </summary>
		internal float GetBaseScale()
		{
			return (float)Mathf.Min(m_Rank, m_Talent.NbRank) / m_Talent.NbRank;
		}

		/// <summary>
		/// Strength of the part's Index-th applied ability: its scale in the part, at the rank.
		/// </summary>
		internal float GetScale(int Index)
		{
			if (A.Scale != null && Index < A.Scale.Length)
				return A.Scale[Index] * GetBaseScale();
			return GetBaseScale();
		}
	}

	/// <summary>
	/// A talent point: the talent it went into and its specialization. A set keeps its points in
	/// the order they were spent, so the rank of a talent is the number of its points.
	/// </summary>
	internal class i : CChainElement
	{
		internal CSpecialization.Talent A;		// Talent
		internal CSpecialization cke;			// Its specialization
	}

	/// <summary>
	/// The mobs that target a toon. A mob already belongs to its group's chain, so it is held in a
	/// list of its own here.
	/// </summary>
	internal class Aggro : List<CMob>
	{
		internal void AddFirst(CMob Mob)
		{
			if (!Contains(Mob))
				Insert(0, Mob);
		}
	}

	/// <summary>
	/// The talent points of a toon: per specialization, per talent and per phase.
	/// </summary>
	internal class TalentPointsSet_
	{
		internal CChainList[] A;				// Parts acting in each phase (CToon.I), by CTalentDesc.v
		internal CChainList ckk;				// Points spent (CToon.i), in order
		internal int ckl;						// Points left to spend
		internal int[] ckm;						// Points spent per specialization
		internal bool ckn;						// A reroll is pending (the points were all taken back)

		// Readable name of the member above
		internal int m_Base { get { return ckl; } set { ckl = value; } }

		internal TalentPointsSet_(int NbSpec)
		{
			A = new CChainList[Enum.GetValues(typeof(CTalentDesc.v)).Length];
			for (int j = 0; j < A.Length; j++)
				A[j] = new CChainList();
			ckk = new CChainList();
			ckm = new int[NbSpec];
		}

		internal void Copy(TalentPointsSet_ Src)
		{
			ckl = Src.ckl;
			ckn = Src.ckn;
			if (ckm.Length != Src.ckm.Length)
				ckm = new int[Src.ckm.Length];
			Array.Copy(Src.ckm, ckm, ckm.Length);
			ckk.Clear();
			for (i P = Src.ckk.A as i; P != null; P = P.a as i)
				ckk.AddEnd(new i { A = P.A, cke = P.cke });
			UpdateParts();
		}

		internal bool IsSame(TalentPointsSet_ Other)
		{
			if (ckl != Other.ckl || ckn != Other.ckn || ckk.acv != Other.ckk.acv)
				return false;
			i Q = Other.ckk.A as i;
			for (i P = ckk.A as i; P != null; P = P.a as i, Q = Q.a as i)
			{
				if (P.A != Q.A)
					return false;
			}
			return true;
		}

		/// <summary>
		/// One more point in the TalentIndex-th talent of Spec, when a point is left and the talent
		/// is below its ranks.
		/// </summary>
		internal void Increase(CSpecialization Spec, int TalentIndex)
		{
			CSpecialization.Talent Talent = Spec.Talents[TalentIndex];
			if (ckl <= 0 || GetRank(Talent) >= Talent.NbRank)
				return;
			ckk.AddEnd(new i { A = Talent, cke = Spec });
			ckl--;
			ckm[Spec.Index]++;
			UpdateParts();
		}

		/// <summary>
		/// Takes back the last point put in Talent.
		/// </summary>
		internal void Decrease(CSpecialization.Talent Talent, int SpecIndex)
		{
			i Last = null;
			for (i P = ckk.A as i; P != null; P = P.a as i)
			{
				if (P.A == Talent)
					Last = P;
			}
			if (Last == null)
				return;
			ckk.Remove(Last);
			ckl++;
			ckm[SpecIndex]--;
			UpdateParts();
		}

		internal int GetRank(CSpecialization.Talent Talent)
		{
			int Rank = 0;
			for (i P = ckk.A as i; P != null; P = P.a as i)
			{
				if (P.A == Talent)
					Rank++;
			}
			return Rank;
		}

		/// <summary>
		/// The specialization whose first talent (the one of no point required) has a point.
		/// </summary>
		internal CSpecialization GetMainSpecialization()
		{
			for (i P = ckk.A as i; P != null; P = P.a as i)
			{
				if (P.A.PointRequired == 0 && P.cke.Talents[0] == P.A)
					return P.cke;
			}
			return null;
		}

		/// <summary>
		/// Count points lost (a level lost): the points left first, then the last points spent.
		/// </summary>
		internal void RemoveLastPoint(int Count)
		{
			int Free = Mathf.Min(ckl, Count);
			ckl -= Free;
			Count -= Free;
			for (; Count > 0 && ckk.acv > 0; Count--)
			{
				i Last = ckk.GetLast() as i;
				ckk.Remove(Last);
				ckm[Last.cke.Index]--;
			}
			UpdateParts();
		}

		/// <summary>
		/// Takes back every point to spend again; the reroll counts when the changes are confirmed.
		/// </summary>
		internal void Reroll()
		{
			ckl += ckk.acv;
			ckk.Clear();
			for (int j = 0; j < ckm.Length; j++)
				ckm[j] = 0;
			ckn = true;
			UpdateParts();
		}

		/// <summary>
		/// Rebuilds the phase lists: each part of each talent with points, at the talent's rank.
		/// </summary>
		internal void UpdateParts()
		{
			for (int j = 0; j < A.Length; j++)
				A[j].Clear();
			for (i P = ckk.A as i; P != null; P = P.a as i)
			{
				if (P.A.Parts == null)
					continue;
				bool Done = false;
				for (i Q = ckk.A as i; Q != P; Q = Q.a as i)
				{
					if (Q.A == P.A)
					{
						Done = true;
						break;
					}
				}
				if (Done)
					continue;
				int Rank = GetRank(P.A);
				for (int j = 0; j < P.A.Parts.Length; j++)
				{
					CTalentDesc Part = P.A.Parts[j];
					if (Part != null)
						A[(int)Part._phases_].AddEnd(new I { A = Part, m_Talent = P.A, m_Rank = Rank });
				}
			}
		}

		internal void Save(CTooFile Fp)
		{
			Fp.WriteShort(ckl);
			Fp.WriteBool(ckn);
			Fp.WriteShort(ckk.acv);
			for (i P = ckk.A as i; P != null; P = P.a as i)
			{
				Fp.WriteByte(P.cke.Index);
				Fp.WriteShort(P.A.Index);
				Fp.WriteString(P.A.Name);
			}
		}

		internal void Load(CTooFile Fp, CClassDesc Class)
		{
			ckl = Fp.ReadShort();
			ckn = Fp.ReadBool();
			ckk.Clear();
			for (int j = 0; j < ckm.Length; j++)
				ckm[j] = 0;
			int Count = Fp.ReadShort();
			for (int j = 0; j < Count; j++)
			{
				CSpecialization Spec = Class.adq[Mathf.Min(Fp.ReadByte(), Class.adq.Length - 1)];
				CSpecialization.Talent Talent = Spec.GetTalent(Fp);
				ckk.AddEnd(new i { A = Talent, cke = Spec });
				ckm[Spec.Index]++;
			}
			UpdateParts();
		}
	}

	const int k_MaxLevel = 40;
	const int k_QueueSize = 3;
	const int k_NbQuickSlot = 10;
	const int k_NbGear = 17;
	const int k_NbLogSample = 600;		// Seconds of combat graph
	const int k_NbAttribute = 32;		// Attributes with formulas; the others are worked out
	const int k_MaxCombo = 5;

	static Color[] m_GraphColors = { new Color(1f, 0.3f, 0.3f), new Color(0.3f, 1f, 0.3f), new Color(0.4f, 0.6f, 1f), new Color(1f, 0.9f, 0.2f) };
	static CWeaponDesc m_Unarmed;		// Weapon of an empty hand

	internal static CInterpreter.F chu { get { return m_BaseConstant; } }	// Global cooldown of a toon's ability that gives none
	internal static string[] chy = new string[4];	// Names of the first four editor characters
	internal static string[] cjr = { "Damage", "Healing", "DamageTaken", "Kill" };	// Statistic names, by h
	internal static CInterpreter.f m_BaseConstant;

	internal new int B;								// Experience gained in the level
	internal new int b;								// Experience of the next level
	internal int c;									// Abilities shown in the quick-access bar
	internal new int C;								// Talent rerolls done
	internal int d;									// Combo points
	internal int E;									// Entries of cjt left
	internal Dictionary<string, double> chz;		// Formula variables
	internal CClassDesc cia;						// Class
	internal CRaceDesc cib;							// Race
	internal CRaceDesc cic;							// Race the portrait is taken from
	internal bool cid;								// Selected
	internal bool cie;								// Shown in the combat graph
	internal CMob cif;								// Target
	internal Aggro cig;								// Mobs that have aggro on the toon
	internal CItem[] cih;							// Gear, by slot
	internal G[] cii;								// Abilities
	internal int cij;								// Place in the party
	internal int cik;								// Index in the party
	internal string cio;							// Name
	internal string cip;							// Portrait name
	internal string ciq;							// Voice
	internal bool cis;								// Female
	internal bool cit;								// Voice chosen automatically
	internal Vector2 ciu;							// Offset of the floating numbers
	internal Rect civ;								// Portrait rectangle on screen
	internal float ciw;
	internal float cix;								// Length of the cast in progress
	internal float ciy;
	internal double ciz;							// Game time the cast in progress ends
	internal double cja;							// Game time the target was last in sight
	internal double cjb;							// Game time the toon may cast again after an interruption
	internal CAbilityDesc cjc;						// Ability that was interrupted
	internal g[] cjd;								// Quick-access slots
	internal CAncestor.t[] cje;						// Queued abilities
	internal CAncestor[] cjf;						// Their targets
	internal CDot cjg;								// A dot on the toon chosen as the target of an ability
	internal global::b.c cjk;						// Slot of the weapon in use
	internal CDotList cjm;							// Dots on the toon
	internal short[][] cjp;							// Combat graph samples, by H, one per second
	internal Color cjq;								// Color in the combat graph
	internal float[] cjs;							// Statistic values, by h
	internal bool[] cjt;							// Slots already given random loot in this round
	internal Texture2D cju;							// Portrait
	internal TalentPointsSet_ cjv;					// Talent points in use
	internal TalentPointsSet_ cjw;					// Talent points being edited in the talent tree
	internal TalentPointsSet_[] cjx;				// Talent points at each level reached

	CParty m_Party;
	CAncestor m_CastTarget;							// Target of the ability in progress
	CItem m_EmptyHand;								// The item of an empty hand, at the toon's level
	float[] m_BaseAtt = new float[k_NbAttribute];
	float[] m_Att = new float[k_NbAttribute];
	int m_LastSample = -1;

	// Readable names of the members above
	internal Dictionary<string, double> m_FakeVariables { get { return chz; } }
	internal CItem[] m_Gear { get { return cih; } }
	internal CDotList m_DotList { get { return cjm; } }
	internal CDotList m_Effects { get { return cjm; } }
	internal TalentPointsSet_ m_Varraw { get { return cjv; } }
	internal TalentPointsSet_ m_CombatStyles { get { return cjw; } }
	internal CWeaponDesc m_PassiveAbilityDescs { get { return GetWeaponDesc(global::b.c.F); } }

	internal CToon(CParty Party, int Index)
	{
		m_Party = Party;
		afr = CEntity.T.c;
		cij = cik = Index;
		cid = true;
		cie = true;
		chz = new Dictionary<string, double>();
		cig = new Aggro();
		cih = new CItem[k_NbGear];
		cii = new G[0];
		cjd = new g[k_NbQuickSlot];
		for (int j = 0; j < cjd.Length; j++)
			cjd[j].Clear();
		cje = new CAncestor.t[k_QueueSize];
		cjf = new CAncestor[k_QueueSize];
		for (int j = 0; j < cje.Length; j++)
			cje[j] = CAncestor.t.A;
		cjm = new CDotList();
		cjp = new short[3][];
		for (int j = 0; j < cjp.Length; j++)
			cjp[j] = new short[k_NbLogSample];
		cjq = m_GraphColors[Index % m_GraphColors.Length];
		cjs = new float[cjr.Length];
		cjt = new bool[k_NbGear];
		ciu = new Vector2((Index & 1) == 0 ? -1f : 1f, Index < 2 ? 0f : 1f);
		cjk = global::b.c.F;
		((CEntity)this).B = 1;
		ClearRandomSlot();
	}

	/// <summary>
	/// The party's toons, each made the editor character of its place (CToon.chy).
	/// </summary>
	internal static CToon[] NewArray(CParty Party, int Count)
	{
		CToon[] Toons = new CToon[Count];
		for (int j = 0; j < Count; j++)
		{
			Toons[j] = new CToon(Party, j);
			Toons[j].SetCharacter(chy[j % chy.Length], true);
		}
		// A new party starts with everyone alive; deaths, revivals, Process and Load count from here.
		Party.NbAlive = Count;
		return Toons;
	}

	/// <summary>
	/// Makes the toon this character: name, portrait, race, sex, voice, class and the first talent
	/// of its specialization. Reset makes it a new level 1 toon (experience, gear, quick slots and
	/// statistics cleared, full health); without it the level and gear stay, and the talents only
	/// start again when the class or the specialization changes.
	/// </summary>
	internal void SetCharacter(CCharacter Character, bool Reset)
	{
		cio = Character.A;
		cip = Character.a;
		cib = Character.acw;
		cic = Character.acx;
		cis = Character.acy;
		ciq = Character.B;
		cit = Character.B == null;
		cju = Character.adb as Texture2D;

		if (Reset)
			((CEntity)this).B = 1;
		bool NewTalents = Reset || cia != Character.acz || cjv == null || cjv.GetMainSpecialization() != Character.ada;
		cia = Character.acz;
		if (NewTalents)
		{
			cjv = new TalentPointsSet_(cia.adq.Length);
			cjw = new TalentPointsSet_(cia.adq.Length);
			cjx = new TalentPointsSet_[k_MaxLevel + 1];
			for (int j = 0; j < cjx.Length; j++)
				cjx[j] = new TalentPointsSet_(cia.adq.Length);
			C = 0;
			cjv.ckl = ((CEntity)this).B;
			if (Character.ada != null && Character.ada.Talents.Length > 0)
				cjv.Increase(Character.ada, 0);
			cjw.Copy(cjv);
		}

		if (Reset)
		{
			for (int j = 0; j < cih.Length; j++)
				cih[j] = null;
			for (int j = 0; j < cjd.Length; j++)
				cjd[j].Clear();
			cii = new G[0];
			for (int j = 0; j < cjs.Length; j++)
				cjs[j] = 0f;
			ClearAbilityQueue(null, false, null);
			ClearRandomSlot();
			SetLevel(1, true);
		}
		else
			CalculateAllAttribute();

		RemoveLostAbilities();
		GearUpdated();
		if (Reset)
		{
			abo = m_MaxHp;
			abp = m_MaxMana;
		}
	}

	/// <summary>
	/// SetCharacter with the editor character of that name.
	/// </summary>
	internal void SetCharacter(string Name, bool Reset)
	{
		SetCharacter(CGame.ajd.GetCharacter(Name), Reset);
	}

	/// <summary>
	/// Makes the toon of level Level: its formula variables, the experience of the next level and
	/// its attributes. Reset starts the level's experience at 0 and fills health and mana; else
	/// health and mana keep within the new maximums.
	/// </summary>
	internal void SetLevel(int Level, bool Reset)
	{
		Level = Mathf.Clamp(Level, 1, k_MaxLevel);
		((CEntity)this).B = Level;
		if (CDictionary.A[Level] == null)
			CDictionary.Init(Level);
		foreach (KeyValuePair<string, double> Var in CDictionary.A[Level])
			chz[Var.Key] = Var.Value;
		b = Mathf.Max(1, CDictionary.EvalInt(CGame.ajd.XpToNextLevel, Level));
		if (m_EmptyHand != null)
			m_EmptyHand.B = Level;
		if (Reset)
			B = 0;
		CalculateAllAttribute();
		if (Reset)
		{
			abo = m_MaxHp;
			abp = m_MaxMana;
		}
		else if (!IsDead())
		{
			abo = Mathf.Clamp(abo, 1, Mathf.Max(1, m_MaxHp));
			abp = Mathf.Clamp(abp, 0, m_MaxMana);
		}
		if (m_Party != null)
			m_Party.CalculateAverageLevel();
	}

	/// <summary>
	/// Experience gained; each level it completes gives a level, a talent point and full health
	/// and mana. True when a level was gained.
	/// </summary>
	internal bool AddXp(int Xp)
	{
		bool LevelUp = false;
		B += Xp;
		while (B >= b && ((CEntity)this).B < k_MaxLevel)
		{
			B -= b;
			SetLevel(((CEntity)this).B + 1, false);
			cjv.ckl++;
			cjw.ckl++;
			if (!IsDead())
			{
				abo = m_MaxHp;
				abp = m_MaxMana;
			}
			LevelUp = true;
		}
		return LevelUp;
	}

	/// <summary>
	/// The portrait named cip among the portraits of the portrait race (the own race when cic is
	/// none), or the race's first one.
	/// </summary>
	internal void LoadPortrait()
	{
		CRaceDesc Race = cic != null ? cic : cib;
		cju = null;
		if (Race == null)
			return;
		Race.LoadAllPortrait(cis);
		Texture2D[] Portraits = Race.Portraits != null ? Race.Portraits[cis ? 1 : 0] : null;
		if (Portraits == null || Portraits.Length == 0)
			return;
		cju = Portraits[0];
		for (int j = 0; j < Portraits.Length; j++)
		{
			if (Portraits[j] != null && Portraits[j].name == cip)
			{
				cju = Portraits[j];
				break;
			}
		}
	}

	internal void AssignVoice(string Voice)
	{
		ciq = Voice;
	}

	/// <summary>
	/// One game step of the toon: the combat graph, the ability in progress (it fires at abr, a
	/// channel ticks, it ends at ciz), then, unless stunned or still in its global cooldown, the
	/// next queued ability, or the main weapon's ability on its target when nothing is queued.
	/// </summary>
	internal void Process()
	{
		double Now = CEntity.A.ale;
		UpdateLog(Now);
		if (IsDead())
			return;

		if (abt != CAncestor.t.A)
		{
			CAbilityDesc Ab = cii[(int)abt].A;
			if (!Is(CAncestor.U.A))
			{
				if (Now >= abr)
				{
					if (!Ab.m_Friendly && !Ab.m_SelfTarget && (m_CastTarget == null || m_CastTarget.IsDead()))
						ClearCurrentAbility();
					else
					{
						if (Ab.zs)
							SetVar("Time", 1f / Mathf.Max(1, Ab.GetNbDotTick(this)));
						global::B.K Result = Hit(abt, m_CastTarget, false);
						if (Result == global::B.K.A || Result == global::B.K.a)
						{
							// Out of range or cancelled: the ability is ready again.
							cii[(int)abt].ckd = (float)Now;
							ClearCurrentAbility();
						}
						else
							Set(CAncestor.U.A);
					}
				}
			}
			else if (Ab.zs && !Channel(Ab, abt, m_CastTarget))
				ClearCurrentAbility();
			if (abt != CAncestor.t.A && Is(CAncestor.U.A) && Now >= ciz)
			{
				abt = CAncestor.t.A;
				Clear(CAncestor.U.A);
			}
		}

		if (Is(CAncestor.U.B) || abt != CAncestor.t.A || Now < abq || Now < cjb)
			return;

		if (cje[0] != CAncestor.t.A)
		{
			CAncestor.t Next = cje[0];
			CAncestor Target = cjf[0];
			CAbilityDesc Ab = cii[(int)Next].A;
			if (!Ab.m_Friendly && !Ab.m_SelfTarget && Ab.NeedTarget())
			{
				if (Target == null || Target.IsDead())
					Target = cif;
				if (Target == null || Target.IsDead())
				{
					Dequeue(0);
					return;
				}
				if (!Ab.IsRanged() && !InMeleeRange(Target))
					return;
			}
			if (cii[(int)Next].ckd > Now)
				return;
			Dequeue(0);
			StartAbility(Next, Target);
		}
		else if (cif != null && !cif.IsDead())
		{
			// Nothing queued: the main weapon's own ability, when it has one, strikes the target.
			CWeaponDesc Main = GetWeaponDesc(global::b.c.F);
			CAncestor.t Attack = Main != null && Main.ayk != null ? GetAbilityIndex(Main.ayk) : CAncestor.t.A;
			if (Attack == CAncestor.t.A)
				return;
			CAbilityDesc Ab = cii[(int)Attack].A;
			if (Ab.m_Friendly || cii[(int)Attack].ckd > Now || !EnoughMana(Ab, false))
				return;
			if (!Ab.IsRanged() && !InMeleeRange(cif))
				return;
			StartAbility(Attack, cif);
		}
	}

	/// <summary>
	/// Starts ability Ability on Target: mana spent, cooldown, cast time and global cooldown (the
	/// speed and cooldown as the OnCast effects leave them, hastened), and its cast fx. An ability
	/// that is not queued fires at once, without a cast.
	/// </summary>
	bool StartAbility(CAncestor.t Ability, CAncestor Target)
	{
		double Now = CEntity.A.ale;
		CAbilityDesc Ab = cii[(int)Ability].A;
		int Mana = GetManaCost(Ab);
		if (abp < Mana)
			return false;

		SetAttackPower(Ab, GetWeapon(Ab), BastardWielding());
		float Haste = GetHaste(Ab);
		float CastTime = Eval(Ab.zd) * Haste;
		float CoolDown = Ab.GetCoolDown(this);
		CAbilityDesc.Set(global::B.P.f, CastTime);
		CAbilityDesc.Set(global::B.P.i, CoolDown);
		if (CAbilityDesc.ApplyAllEffects(CTalentDesc.v.a, this, Ab, Target, GetWeaponDesc(Ab)))
		{
			CastTime = CAbilityDesc.Get(global::B.P.f);
			CoolDown = CAbilityDesc.Get(global::B.P.i);
		}

		abp -= Mana;
		CAncestor.b = Mana;
		SetCoolDown(Ab, CoolDown);
		if (Ab.Is(CAbilityDesc.CastFlags.PartyCD) && m_Party != null)
		{
			foreach (CToon Toon in m_Party.bvt)
			{
				if (Toon != this)
					Toon.SetCoolDown(Ab, CoolDown);
			}
		}

		if (Ab.Is(CAbilityDesc.CastFlags.NoQueue))
		{
			Hit(Ab, Target);
			return true;
		}

		abt = Ability;
		m_CastTarget = Target;
		Clear(CAncestor.U.A);
		cix = CastTime;
		ciz = Now + CastTime;
		abr = Now + CastTime * Ab.yp;
		((CAncestor)this).B = Ab.GetGlobalCoolDown(this) * Haste;
		abq = Now + ((CAncestor)this).B;
		if (Ab.Is(CAbilityDesc.CastFlags.CastSound))
			CSoundEngine.Play(Ab.yv, "Cast", Vector3.zero, CBoundObj.Get(this));
		SpawnFx(Ab, Target, Target == null || Target == this || Target.afr == CEntity.T.c, global::B.L.a, abr);
		return true;
	}

	void SetCoolDown(CAbilityDesc Ab, float CoolDown)
	{
		CAncestor.t Index = GetAbilityIndex(Ab);
		if (Index == CAncestor.t.A)
			return;
		cii[(int)Index].ckc = CoolDown;
		cii[(int)Index].ckd = (float)(CEntity.A.ale + CoolDown);
	}

	/// <summary>
	/// Haste of an ability: of the ranged weapon, the melee weapon or spells.
	/// </summary>
	float GetHaste(CAbilityDesc Ab)
	{
		global::B.i Att = global::B.i.o;
		if (Ab.m_WeaponDependant)
			Att = GetWeaponDesc(Ab) != null && GetWeaponDesc(Ab).ckx ? global::B.i.O : k_Haste;
		return 1f / (1f + Mathf.Max(0f, GetAttributeRatio(Att, ((CEntity)this).B)));
	}

	internal bool IsSelected()
	{
		return cid && !IsDead();
	}

	internal CClassDesc.x GetRole()
	{
		CSpecialization Spec = cjv.GetMainSpecialization();
		return Spec != null ? Spec.cab : default(CClassDesc.x);
	}

	/// <summary>
	/// Works out the attributes: the base of each (the database's formula for the level, the race's
	/// and the class's), the gear (armor of the pieces, bonuses of their enchantments), the
	/// Attribute effects of the dots on the toon and of its passive talents, then the database's
	/// final formula of the attribute ("Base" is the value so far). The primary attributes (below
	/// HP) keep base and bonus apart. Each becomes the formula variable of its name.
	/// </summary>
	internal void CalculateAllAttribute(int Reason = 0)
	{
		if (CGame.ajd == null || cia == null)
			return;
		CGameDb Db = CGame.ajd;
		float[] Bonus = new float[k_NbAttribute];
		for (int j = 0; j < cih.Length; j++)
		{
			CItem Item = cih[j];
			if (Item == null)
				continue;
			CGearDesc Gear = Item.axi as CGearDesc;
			if (Gear != null)
				Bonus[(int)k_Armor] += Gear.GetArmorRating(Item);
			CEnchantmentDesc Ench = Item.GetEnchantment();
			if (Ench != null && Ench.m_Attributes != null)
			{
				for (int k = 0; k < Ench.m_Attributes.Length; k++)
				{
					if ((int)Ench.m_Attributes[k] < k_NbAttribute)
						Bonus[(int)Ench.m_Attributes[k]] += Ench.GetBonus(k, Item);
				}
			}
		}

		for (int j = 0; j < k_NbAttribute; j++)
		{
			global::B.i Att = (global::B.i)j;
			float Base = Eval(Db.GetAttribute(Att)) + Eval(cib != null ? cib.GetBaseAttribute(Att) : null) + Eval(cia.GetBaseAttribute(Att));
			m_BaseAtt[j] = Base;
			float Value = (j < (int)k_MaxHp ? 0f : Base) + Bonus[j];

			for (CDot Dot = cjm.A as CDot; Dot != null; Dot = Dot.a as CDot)
			{
				if (Dot.aep != this)
					continue;
				CAbilityDesc.EffectDesc[] Mods = Dot.aeq.m_Effects;
				for (int m = 0; m < Mods.Length; m++)
				{
					if (Mods[m].A == CAbilityDesc.R.B && Mods[m].Match(j))
						Value = Mods[m].ApplyModifier(Value, Base, Dot);
				}
			}

			for (I Part = cjv.A[(int)CTalentDesc.v.A].A as I; Part != null; Part = Part.a as I)
			{
				if (Part.A.Apply == null || !Part.A.Match(this))
					continue;
				for (int k = 0; k < Part.A.Apply.Length; k++)
				{
					CAbilityDesc Ab = Part.A.Apply[k];
					if (Ab == null)
						continue;
					SetVar("TalentX", Part.GetScale(k));
					for (int m = 0; m < Ab.m_Effects.Length; m++)
					{
						if (Ab.m_Effects[m].A == CAbilityDesc.R.B && Ab.m_Effects[m].Match(j))
							Value = Ab.m_Effects[m].ApplyModifier(Value, Base, chz);
					}
				}
			}

			chz["Base"] = Value;
			float Final = Db.Attributes[1, j] != null ? Eval(Db.Attributes[1, j]) : Value;
			m_Att[j] = Final;
			chz[CClassDesc.GetName(Att)] = j < (int)k_MaxHp ? Base + Final : Final;
		}
	}

	/// <summary>
	/// The gear changed: attributes, the ranged state, the weapon's abilities; health and mana
	/// within their maximums.
	/// </summary>
	internal void GearUpdated()
	{
		CWeaponDesc Main = GetWeaponDesc(global::b.c.F);
		if (Main != null && Main.ckx)
			Set(CAncestor.U.a);
		else
			Clear(CAncestor.U.a);
		CalculateAllAttribute();
		RemoveLostAbilities();
		if (!IsDead())
		{
			abo = Mathf.Clamp(abo, 1, Mathf.Max(1, m_MaxHp));
			abp = Mathf.Clamp(abp, 0, m_MaxMana);
		}
	}

	/// <summary>
	/// The formula variables of the weapon in Slot (tooltips and talent texts read them).
	/// </summary>
	internal void SetWeaponVariables(global::b.c Slot)
	{
		cjk = Slot;
		SetAttackPower(null, GetWeapon(Slot), Slot == global::b.c.F && BastardWielding());
	}

	/// <summary>
	/// The weapon in a hand; an empty hand fights with the bare hand's weapon (the database's
	/// first weapon of kind Fist), an off hand also when the main weapon takes both hands. Other
	/// slots: their item.
	/// </summary>
	internal override CItem GetWeapon(global::b.c Slot)
	{
		CItem Item = cih[(int)Slot];
		if (Item != null || (Slot != global::b.c.F && Slot != global::b.c.f))
			return Item;
		if (m_EmptyHand == null)
		{
			if (m_Unarmed == null)
			{
				CItemDesc[] Weapons = CGame.ajd.arf[(int)CItemDesc.Z.B];
				CWeaponDesc.cf Fist = CWeaponDesc.GetKind("Fist", null);
				for (int j = 0; j < Weapons.Length && m_Unarmed == null; j++)
				{
					if ((Weapons[j] as CWeaponDesc).ckw == Fist)
						m_Unarmed = Weapons[j] as CWeaponDesc;
				}
				if (m_Unarmed == null && Weapons.Length > 0)
					m_Unarmed = Weapons[0] as CWeaponDesc;
			}
			if (m_Unarmed == null)
				return null;
			m_EmptyHand = new CItem(m_Unarmed, ((CEntity)this).B, CItemDesc.cb.a, 0, -1, 0, 0, null, CItemDesc.AffixTable.e);
		}
		return m_EmptyHand;
	}

	internal CWeaponDesc GetWeaponDesc(global::b.c Slot)
	{
		CItem Item = GetWeapon(Slot);
		return Item != null ? Item.axi as CWeaponDesc : null;
	}

	/// <summary>
	/// The hand a weapon of hand Hand takes for this toon: as its passive talents' ChangeHand
	/// effects turn it, else unchanged.
	/// </summary>
	internal CWeaponDesc.ce GetHand(CWeaponDesc.ce Hand)
	{
		if (cjv == null)
			return Hand;
		for (I Part = cjv.A[(int)CTalentDesc.v.A].A as I; Part != null; Part = Part.a as I)
		{
			if (Part.A.Apply == null)
				continue;
			for (int k = 0; k < Part.A.Apply.Length; k++)
			{
				CAbilityDesc Ab = Part.A.Apply[k];
				if (Ab == null)
					continue;
				for (int m = 0; m < Ab.m_Effects.Length; m++)
				{
					CAbilityDesc.EffectDesc Effect = Ab.m_Effects[m];
					if (Effect.A != CAbilityDesc.EffectType.ChangeHand || Effect.m_Params == null)
						continue;
					for (int p = 0; p < Effect.m_Params.Length; p++)
					{
						if ((CWeaponDesc.ce)Effect.m_Params[p].m_Value == Hand && Effect.m_Params[p].m_Members != null)
							return (CWeaponDesc.ce)Effect.m_Params[p].m_Members[0];
					}
				}
			}
		}
		return Hand;
	}

	/// <summary>
	/// Weapon (the main one when none) is a bastard weapon the toon holds with both hands: it
	/// does not take one hand for this toon and the off hand is empty.
	/// </summary>
	internal bool BastardWielding(CWeaponDesc Weapon)
	{
		if (Weapon == null)
			Weapon = GetWeaponDesc(global::b.c.F);
		return Weapon != null && Weapon.ckz == CWeaponDesc.ce.b && GetHand(CWeaponDesc.ce.b) != CWeaponDesc.ce.B && cih[(int)global::b.c.f] == null;
	}

	internal override bool BastardWielding()
	{
		return BastardWielding(null);
	}

	/// <summary>
	/// The toon may wield a weapon of Kind and Hand: its main specialization's weapons, else its
	/// class's.
	/// </summary>
	internal bool IsAllowed(CWeaponDesc.cf Kind, CWeaponDesc.ce Hand)
	{
		CSpecialization Spec = cjv != null ? cjv.GetMainSpecialization() : null;
		global::B.q[] Weapons = Spec != null && Spec.WeaponTypes != null ? Spec.WeaponTypes : cia.adl;
		return CClassDesc.IsAllowed(Weapons, Kind, GetHand(Hand));
	}

	/// <summary>
	/// The item can go to this toon: a consumable whose ability suits it (alive, or an ability for
	/// the dead; a mana potion needs mana), a weapon or gear piece it may wear.
	/// </summary>
	internal bool CanUse(CItem Item)
	{
		if (Item == null)
			return false;
		CItemDesc Desc = Item.axi;
		switch (Desc.axt)
		{
			case CItemDesc.Z.C:
				if (Desc.ayk == null)
					return false;
				if (IsDead() != Desc.ayk.Is(CAbilityDesc.CastFlags.OnDead))
					return false;
				return !Desc.ayk.m_TargetMana || m_MaxMana > 0;
			case CItemDesc.Z.B:
				CWeaponDesc Weapon = Desc as CWeaponDesc;
				return !IsDead() && IsAllowed(Weapon.ckw, Weapon.ckz);
			case CItemDesc.Z.b:
				CGearDesc Gear = Desc as CGearDesc;
				return !IsDead() && cia.IsAllowed(Gear.Kind, Gear.ayn);
		}
		return false;
	}

	/// <summary>
	/// The item given to this toon: a consumable is used up on it (its ability, at the item's
	/// level; the carried weight goes down), a weapon or gear piece is put on (what it replaces
	/// goes to the inventory). False when nothing happened; the caller then keeps the item.
	/// </summary>
	internal bool Use(CItem Item)
	{
		if (!CanUse(Item))
			return false;
		CItemDesc Desc = Item.axi;
		if (Desc.axt == CItemDesc.Z.C)
		{
			CAbilityDesc Ab = Desc.ayk;
			Dictionary<string, double> Variables = (Desc as CConsumableDesc).SetVariable(Item.B, 1);
			CCombatEvent Ce = CGame.Get().NewCombatEvent(this, this, Ab, Ab.GetDamageType(null), Desc, global::B.K.D);
			if (Ab.IsDamaging())
			{
				if (Ab.m_Friendly)
					Ce.DoHealing(Ab.GetDamage(Variables), k_CritHealing, 0f, 0);
				else
					Ce.DoDamage(Ab.GetDamage(Variables), k_CritDamage, 0f, 0f);
			}
			if (Ab.IsDot())
				CGame.Get().StartDot(null, this, Ab, Variables, Ce, Item.B);
			CSoundEngine.Play2D(Desc.axu, "Use", Desc.GetSoundFamilyForUse());
			if (m_Party != null)
				m_Party.InventoryWeight -= Desc.ayi;
			return true;
		}

		global::b.c Slot = Desc.ayn;
		if (Desc.axt == CItemDesc.Z.B)
		{
			if (m_Party != null && m_Party.Fighting)
			{
				CGui.SetWarning(CMenuSys.GetText("WarnEquipCombat", true, 0));
				return false;
			}
			CWeaponDesc Weapon = Desc as CWeaponDesc;
			Slot = Weapon.ckz == CWeaponDesc.ce.a ? global::b.c.f : global::b.c.F;
			if (Slot == global::b.c.F && cih[(int)Slot] != null && cih[(int)global::b.c.f] == null && cia.adm && Weapon.CanWield(global::b.c.f, this, true))
				Slot = global::b.c.f;
		}
		else if (cih[(int)Slot] != null)
		{
			for (int s = 0; s < cih.Length; s++)
			{
				if (CGearDesc.ash[s] == Slot && CGearDesc.A[s] && cih[s] == null)
				{
					Slot = (global::b.c)s;
					break;
				}
			}
		}
		if (cih[(int)Slot] != null)
		{
			if (m_Party == null || !m_Party.AddToInventory(cih[(int)Slot], false))
				return false;
		}
		cih[(int)Slot] = Item;
		GearUpdated();
		CSoundEngine.Play2D(Desc.axu, "Equip", "Action");
		return true;
	}

	/// <summary>
	/// Starts a new round of random loot: every gear slot may get one again (the slots of no gear
	/// never do).
	/// </summary>
	internal void ClearRandomSlot()
	{
		E = 0;
		for (int j = 0; j < cjt.Length; j++)
		{
			cjt[j] = !CGearDesc.A[j];
			if (!cjt[j])
				E++;
		}
	}

	/// <summary>
	/// Damage per second of the weapons in hand.
	/// </summary>
	internal float GetDps()
	{
		float Dps = 0f;
		CItem Main = GetWeapon(global::b.c.F);
		CWeaponDesc Wd = Main != null ? Main.axi as CWeaponDesc : null;
		if (Wd != null)
			Dps += Wd.GetDps(Main.B, Main.axj, BastardWielding(Wd));
		CItem Off = cih[(int)global::b.c.f];
		Wd = Off != null ? Off.axi as CWeaponDesc : null;
		if (Wd != null)
			Dps += Wd.GetDps(Off.B, Off.axj, false);
		return Dps;
	}

	internal override float GetMissChance(int Level, bool Ranged)
	{
		return base.GetMissChance(Level, Ranged);
	}

	internal int GetMaxCombo()
	{
		return k_MaxCombo;
	}

	/// <summary>
	/// Mana cost of an ability, as the talents' mana cost effects leave it.
	/// </summary>
	internal override int GetManaCost(CAbilityDesc Ab)
	{
		if (Ab.m_ManaCost == null)
			return 0;
		float Cost = Eval(Ab.m_ManaCost);
		if (CAbilityDesc.ApplyAllEffects(CTalentDesc.v.i, this, Ab, null, GetWeaponDesc(Ab), global::B.j.e, null, true))
			Cost *= CAbilityDesc.Get(global::B.P.D);
		return Mathf.Max(0, Mathf.RoundToInt(Cost));
	}

	internal CAncestor.t GetAbilityIndex(CAbilityDesc Ab)
	{
		for (int j = 0; j < cii.Length; j++)
		{
			if (cii[j].A == Ab)
				return (CAncestor.t)j;
		}
		return CAncestor.t.A;
	}

	/// <summary>
	/// Puts an ability in the queue, on Target (and on the dot Dot of a toon). An ability that is
	/// not queued fires at once when ready. False when the queue is full or the ability can't go.
	/// </summary>
	internal bool Enqueue(CAncestor.t Ability, CAncestor Target, CDot Dot)
	{
		if (IsDead() || Ability == CAncestor.t.A)
			return false;
		CToon ToonTarget = Target as CToon;
		if (Dot != null && ToonTarget != null)
			ToonTarget.cjg = Dot;
		CAbilityDesc Ab = cii[(int)Ability].A;
		if (Ab.Is(CAbilityDesc.CastFlags.NoQueue))
		{
			if (cii[(int)Ability].ckd > CEntity.A.ale || (Is(CAncestor.U.B) && !Ab.Is(CAbilityDesc.CastFlags.WhenStunned)))
				return false;
			return StartAbility(Ability, Target != null ? Target : (Ab.m_Friendly ? (CAncestor)this : cif));
		}
		if (QueueFull())
			return false;
		for (int j = 0; j < cje.Length; j++)
		{
			if (cje[j] == CAncestor.t.A)
			{
				cje[j] = Ability;
				cjf[j] = Target;
				break;
			}
		}
		return true;
	}

	/// <summary>
	/// Takes the last queued entry of the ability out of the queue.
	/// </summary>
	internal void Dequeue(CAncestor.t Ability)
	{
		for (int j = cje.Length - 1; j >= 0; j--)
		{
			if (cje[j] == Ability)
			{
				Dequeue(j);
				return;
			}
		}
	}

	void Dequeue(int Index)
	{
		for (int j = Index; j < cje.Length - 1; j++)
		{
			cje[j] = cje[j + 1];
			cjf[j] = cjf[j + 1];
		}
		cje[cje.Length - 1] = CAncestor.t.A;
		cjf[cjf.Length - 1] = null;
	}

	internal bool QueueFull()
	{
		return cje[cje.Length - 1] != CAncestor.t.A;
	}

	internal CAncestor.t GetQueuedAbility(int Index)
	{
		return cje[Index];
	}

	/// <summary>
	/// Takes out of the queue the abilities aimed at Mob (all of them when Mob is none) and the
	/// dot target Dot, and stops the ability in progress too unless KeepCurrent.
	/// </summary>
	internal void ClearAbilityQueue(CMob Mob, bool KeepCurrent, CDot Dot)
	{
		for (int j = cje.Length - 1; j >= 0; j--)
		{
			if (cje[j] != CAncestor.t.A && (Mob == null || cjf[j] == Mob))
				Dequeue(j);
		}
		if (Dot != null && cjg == Dot)
			cjg = null;
		if (!KeepCurrent && abt != CAncestor.t.A && (Mob == null || m_CastTarget == Mob))
			ClearCurrentAbility();
	}

	/// <summary>
	/// Stops the ability in progress (its global cooldown stays).
	/// </summary>
	internal void ClearCurrentAbility()
	{
		abt = CAncestor.t.A;
		Clear(CAncestor.U.A);
		m_CastTarget = null;
		if (ciz > CEntity.A.ale)
			ciz = CEntity.A.ale;
	}

	internal void SetTarget(CMob Mob)
	{
		cif = Mob;
		if (Mob != null)
			cja = CEntity.A.ale;
	}

	/// <summary>
	/// The mobs targeting the toon, and its own target, lose the colours the portrait hover gave
	/// them.
	/// </summary>
	internal void RestoreAggroColor()
	{
		foreach (CMob Mob in cig)
		{
			CGuiSelectable Gui = Mob.afv as CGuiSelectable;
			if (Gui != null)
				Gui.RestoreColor();
		}
		CGuiSelectable Target = cif != null ? cif.afv as CGuiSelectable : null;
		if (Target != null)
			Target.RestoreColor();
	}

	/// <summary>
	/// Healing done makes the mobs fighting the party angry at the healer: Value times ThreatScale,
	/// shared among them.
	/// </summary>
	internal void ThreatFromHealing(int Value, float ThreatScale)
	{
		if (m_Party == null)
			return;
		List<CMob> Mobs = new List<CMob>();
		foreach (CToon Toon in m_Party.bvt)
		{
			foreach (CMob Mob in Toon.cig)
			{
				if (!Mob.IsDead() && !Mobs.Contains(Mob))
					Mobs.Add(Mob);
			}
		}
		foreach (CMob Mob in Mobs)
			Mob.Threat(this, Value * ThreatScale / Mobs.Count);
	}

	/// <summary>
	/// Adds to the combat graph sample of the current second; damage dealt counts in the
	/// statistics too.
	/// </summary>
	internal void LogCombat(int Value, H Kind)
	{
		UpdateLog(CEntity.A.ale);
		short[] Samples = cjp[(int)Kind];
		int Index = m_LastSample;
		Samples[Index] = (short)Mathf.Clamp(Samples[Index] + Value, short.MinValue, short.MaxValue);
		if (Kind == H.A)
			Increase(h.A, Value);
	}

	/// <summary>
	/// Clears the graph samples of the seconds gone by since the last one.
	/// </summary>
	void UpdateLog(double Now)
	{
		int Index = (int)Now % k_NbLogSample;
		if (Index == m_LastSample)
			return;
		int From = m_LastSample < 0 ? Index : (m_LastSample + 1) % k_NbLogSample;
		for (int j = From; ; j = (j + 1) % k_NbLogSample)
		{
			for (int k = 0; k < cjp.Length; k++)
				cjp[k][j] = 0;
			if (j == Index)
				break;
		}
		m_LastSample = Index;
	}

	internal void Increase(h Stat, float Value)
	{
		cjs[(int)Stat] += Value;
	}

	internal string GetString(h Stat)
	{
		return cjs[(int)Stat].ToString("0");
	}

	/// <summary>
	/// The talent points edited in the talent tree become the toon's: abilities and attributes
	/// follow.
	/// </summary>
	internal void ApplyNewTalent()
	{
		cjw.ckn = false;
		cjv.Copy(cjw);
		CalculateAllAttribute();
		RemoveLostAbilities();
		if (!IsDead())
		{
			abo = Mathf.Clamp(abo, 1, Mathf.Max(1, m_MaxHp));
			abp = Mathf.Clamp(abp, 0, m_MaxMana);
		}
	}

	/// <summary>
	/// Rebuilds the abilities from the weapon and the talent points: the main weapon's ability,
	/// then per specialization the abilities its points unlock and those of its talents (a talent
	/// ability replaces the one it upgrades). Cooldowns stay with their abilities; quick slots,
	/// the queue and the ability in progress drop the abilities lost; new abilities but the
	/// weapon's swing take the first free quick slots.
	/// </summary>
	internal void RemoveLostAbilities()
	{
		List<CAbilityDesc> List = new List<CAbilityDesc>();
		CWeaponDesc Main = GetWeaponDesc(global::b.c.F);
		if (Main != null && Main.ayk != null)
			List.Add(Main.ayk);
		if (cia != null)
		{
			for (int s = 0; s < cia.adq.Length; s++)
			{
				CSpecialization Spec = cia.adq[s];
				for (int j = 0; j < Spec.Abilities.Length; j++)
				{
					if (Spec.Abilities[j].Ability != null && Spec.Abilities[j].Point <= cjv.ckm[s] && !List.Contains(Spec.Abilities[j].Ability))
						List.Add(Spec.Abilities[j].Ability);
				}
				for (i P = cjv.ckk.A as i; P != null; P = P.a as i)
				{
					if (P.cke != Spec || P.A.Abilities == null)
						continue;
					for (int j = 0; j < P.A.Abilities.Length; j++)
					{
						CAbilityDesc Replaced = P.A.ReplacedAbilities != null ? P.A.ReplacedAbilities[j] : null;
						int At = Replaced != null ? List.IndexOf(Replaced) : -1;
						if (At >= 0)
							List[At] = P.A.Abilities[j];
						else if (!List.Contains(P.A.Abilities[j]))
							List.Add(P.A.Abilities[j]);
					}
				}
			}
		}

		G[] Old = cii;
		cii = new G[List.Count];
		for (int j = 0; j < cii.Length; j++)
		{
			cii[j] = null;
			for (int k = 0; k < Old.Length; k++)
			{
				if (Old[k].A == List[j])
					cii[j] = Old[k];
			}
			if (cii[j] == null)
				cii[j] = new G { A = List[j] };
		}
		c = cii.Length;

		CAbilityDesc Current = abt != CAncestor.t.A && (int)abt < Old.Length ? Old[(int)abt].A : null;
		abt = Current != null ? GetAbilityIndex(Current) : CAncestor.t.A;
		if (Current != null && abt == CAncestor.t.A)
			ClearCurrentAbility();
		for (int j = cje.Length - 1; j >= 0; j--)
		{
			if (cje[j] == CAncestor.t.A)
				continue;
			CAncestor.t Index = (int)cje[j] < Old.Length ? GetAbilityIndex(Old[(int)cje[j]].A) : CAncestor.t.A;
			if (Index == CAncestor.t.A)
				Dequeue(j);
			else
				cje[j] = Index;
		}

		bool[] OnBar = new bool[cii.Length];
		for (int j = 0; j < cjd.Length; j++)
		{
			if (cjd[j].A == CAncestor.t.A)
				continue;
			CAncestor.t Index = (int)cjd[j].A < Old.Length ? GetAbilityIndex(Old[(int)cjd[j].A].A) : CAncestor.t.A;
			cjd[j].A = Index;
			if (Index != CAncestor.t.A)
				OnBar[(int)Index] = true;
		}
		for (int j = 0; j < cii.Length; j++)
		{
			// The weapon's own swing strikes by itself (Process): it takes no quick slot.
			if (OnBar[j] || (Main != null && cii[j].A == Main.ayk))
				continue;
			bool WasThere = false;
			for (int k = 0; k < Old.Length; k++)
			{
				if (Old[k].A == cii[j].A)
					WasThere = true;
			}
			if (WasThere)
				continue;
			for (int k = 0; k < cjd.Length; k++)
			{
				if (cjd[k].IsEmpty())
				{
					cjd[k].A = (CAncestor.t)j;
					break;
				}
			}
		}
	}

	internal void SaveDotTarget(CTooFile Fp)
	{
		int Index = -1;
		int j = 0;
		for (CDot Dot = cjm.A as CDot; Dot != null; Dot = Dot.a as CDot, j++)
		{
			if (Dot == cjg)
				Index = j;
		}
		Fp.WriteShort(Index);
	}

	internal void LoadDotTarget(CTooFile Fp)
	{
		int Index = Fp.ReadShort();
		cjg = Index >= 0 ? cjm.Get(Index) as CDot : null;
	}

	// CAncestor

	internal override CGroup GetGroup()
	{
		return m_Party;
	}

	internal override CAncestor GetTarget()
	{
		return cif;
	}

	internal override CAncestor GetCurrentTarget()
	{
		return abt != CAncestor.t.A ? m_CastTarget : cif;
	}

	internal override Vector3 GetPos(bool ExactHeight = false)
	{
		if (afp != null)
			return afp.position;
		return m_Party != null ? m_Party.ast : Vector3.zero;
	}

	internal override float GetCastTime()
	{
		return cix;
	}

	internal override CAbilityDesc GetAbility(CAncestor.t AbilityNum)
	{
		return cii[(int)AbilityNum].A;
	}

	/// <summary>
	/// The primary attributes (below HP) give their bonus (their base is GetBaseAttribute), the
	/// others their value; the weapon speeds are the hands' weapons', hastened.
	/// </summary>
	internal override float GetAttribute(global::B.i Att)
	{
		if ((int)Att < k_NbAttribute)
			return m_Att[(int)Att];
		if (Att == k_WeaponSpeed || Att == k_RangedSpeed)
		{
			CWeaponDesc Wd = GetWeaponDesc(global::b.c.F);
			if (Wd == null || Wd.ckx != (Att == k_RangedSpeed))
				return 0f;
			return Wd.clc / (1f + Mathf.Max(0f, GetAttributeRatio(Wd.ckx ? global::B.i.O : k_Haste, ((CEntity)this).B)));
		}
		return 0f;
	}

	internal override float GetBaseAttribute(global::B.i Att)
	{
		return (int)Att < k_NbAttribute ? m_BaseAtt[(int)Att] : GetAttribute(Att);
	}

	/// <summary>
	/// Stops a cast or channel (not one that can't be interrupted); the toon casts again after
	/// k_InterruptTime.
	/// </summary>
	internal override bool Interrupt(bool NoAnim = false)
	{
		if (IsDead())
			return false;
		if (abt != CAncestor.t.A)
		{
			CAbilityDesc Ab = cii[(int)abt].A;
			if (Ab.Is(CAbilityDesc.CastFlags.CantInterrupt))
				return false;
			if (!Is(CAncestor.U.A) || Ab.zs)
			{
				cjc = Ab;
				cjb = CEntity.A.ale + k_InterruptTime;
				ClearCurrentAbility();
			}
		}
		return true;
	}

	/// <summary>
	/// Health or mana lost. A hit with push back makes the toon cry out; at no health left the toon
	/// dies.
	/// </summary>
	internal override bool ApplyDamage(CEntity Attacker, CAbilityDesc Ab, int Value, float ThreatScale = 1f, bool TargetMana = false, bool PushBack = false, bool Dot = false)
	{
		if (abo <= 0)
			return false;
		if (TargetMana)
		{
			abp = Mathf.Max(0, abp - Value);
			return true;
		}
		Increase(h.B, Mathf.Min(Value, abo));
		abo -= Value;
		if (abo <= 0)
		{
			abo = 0;
			Dead();
			return false;
		}
		if (PushBack)
			PlayVoice("Hurt");
		return true;
	}

	/// <summary>
	/// The toon died: it stops acting and targeting, its dots end; the party has one member less
	/// alive, and it is over when none is left.
	/// </summary>
	internal override void Dead()
	{
		ClearAbilityQueue(null, false, null);
		SetTarget(null);
		cjg = null;
		for (CDot Dot = cjm.A as CDot, Next; Dot != null; Dot = Next)
		{
			Next = Dot.a as CDot;
			Dot.Finish(false, false);
		}
		PlayVoice("Die");
		if (m_Party != null)
		{
			m_Party.NbAlive = Mathf.Max(0, m_Party.NbAlive - 1);
			m_Party.ComputeNbTarget();
			if (m_Party.NbAlive == 0)
				CGame.Get().GameOver();
		}
	}

	void PlayVoice(string Clip)
	{
		if (ciq != null)
			CSoundEngine.Play2D((cis ? "Female" : "Male") + ciq, Clip, null, 1f, true);
	}

	internal override Dictionary<string, double> GetVariables()
	{
		return chz;
	}

	internal override void SetVar(string Str, float Value)
	{
		chz[Str] = Value;
	}

	internal override float Eval(CInterpreter.F Tree)
	{
		return Tree != null ? Tree.GetValue(chz) : 0f;
	}

	internal override int EvalInt(CInterpreter.F Tree)
	{
		return Tree != null ? Tree.GetValueInt(chz) : 0;
	}

	// Save / Load

	static void WriteName(CTooFile Fp, string Name)
	{
		Fp.WriteBool(Name != null);
		if (Name != null)
			Fp.WriteString(Name);
	}

	static string ReadName(CTooFile Fp)
	{
		return Fp.ReadBool() ? Fp.ReadString() : null;
	}

	/// <summary>
	/// The toon's chunk: who it is, experience, health, mana, talents (in use, and at each level
	/// reached), gear (an item chunk each), ability cooldowns, quick slots, statistics and random
	/// loot round, then the entity. Load reads the same order.
	/// </summary>
	internal override void Save(CTooFile Fp)
	{
		WriteName(Fp, cio);
		WriteName(Fp, cip);
		WriteName(Fp, ciq);
		Fp.WriteBool(cis);
		Fp.WriteBool(cit);
		WriteName(Fp, cia.adg);
		WriteName(Fp, cib != null ? cib.adg : null);
		WriteName(Fp, cic != null ? cic.adg : null);
		Fp.WriteInt(B);
		Fp.WriteInt(abo);
		Fp.WriteInt(abp);
		Fp.WriteShort(C);
		Fp.WriteByte(d);
		Fp.WriteBool(cid);
		Fp.WriteBool(cie);

		cjv.Save(Fp);
		int NbLevel = 0;
		for (int j = 0; j < cjx.Length; j++)
		{
			if (cjx[j].ckk.acv > 0)
				NbLevel++;
		}
		Fp.WriteShort(NbLevel);
		for (int j = 0; j < cjx.Length; j++)
		{
			if (cjx[j].ckk.acv > 0)
			{
				Fp.WriteShort(j);
				cjx[j].Save(Fp);
			}
		}

		Fp.WriteShort(cih.Length);
		for (int j = 0; j < cih.Length; j++)
		{
			Fp.WriteBool(cih[j] != null);
			if (cih[j] != null)
				CEntity.A.WriteChunk(Fp, CGame.EChunk.Entity, cih[j], 0);
		}

		Fp.WriteShort(cii.Length);
		for (int j = 0; j < cii.Length; j++)
		{
			Fp.WriteString(cii[j].A.m_Name);
			Fp.WriteFloat(cii[j].ckc);
			Fp.WriteDouble(cii[j].ckd - CEntity.A.ale);
		}

		Fp.WriteShort(cjd.Length);
		for (int j = 0; j < cjd.Length; j++)
		{
			WriteName(Fp, cjd[j].A != CAncestor.t.A ? cii[(int)cjd[j].A].A.m_Name : null);
			Fp.WriteByte(cjd[j].cjz != null ? (int)cjd[j].cjz.axt : -1);
			Fp.WriteShort(cjd[j].cjz != null ? cjd[j].cjz.axw : 0);
			Fp.WriteShort(cjd[j].cka);
			Fp.WriteByte(cjd[j].a);
			Fp.WriteByte((int)cjd[j].ckb);
		}

		Fp.WriteShort(cjs.Length);
		for (int j = 0; j < cjs.Length; j++)
			Fp.WriteFloat(cjs[j]);
		Fp.WriteShort(cjt.Length);
		for (int j = 0; j < cjt.Length; j++)
			Fp.WriteBool(cjt[j]);
		Fp.WriteShort(E);

		base.Save(Fp);
	}

	internal override void Load(CTooFile Fp, CLevel.m Cell)
	{
		CGame Game = CEntity.A;
		CGameDb Db = CGame.ajd;
		cio = ReadName(Fp);
		cip = ReadName(Fp);
		ciq = ReadName(Fp);
		cis = Fp.ReadBool();
		cit = Fp.ReadBool();
		cia = Db.GetClass(ReadName(Fp), "Loading Toon");
		string Race = ReadName(Fp);
		cib = Race != null ? Db.GetRace(Race, "Loading Toon") : null;
		Race = ReadName(Fp);
		cic = Race != null ? Db.GetRace(Race, "Loading Toon") : null;
		B = Fp.ReadInt();
		abo = Fp.ReadInt();
		abp = Fp.ReadInt();
		C = Fp.ReadShort();
		d = Fp.ReadByte();
		cid = Fp.ReadBool();
		cie = Fp.ReadBool();

		cjv = new TalentPointsSet_(cia.adq.Length);
		cjv.Load(Fp, cia);
		cjw = new TalentPointsSet_(cia.adq.Length);
		cjw.Copy(cjv);
		cjx = new TalentPointsSet_[k_MaxLevel + 1];
		for (int j = 0; j < cjx.Length; j++)
			cjx[j] = new TalentPointsSet_(cia.adq.Length);
		int Count = Fp.ReadShort();
		for (int j = 0; j < Count; j++)
			cjx[Mathf.Min(Fp.ReadShort(), k_MaxLevel)].Load(Fp, cia);

		Count = Fp.ReadShort();
		for (int j = 0; j < Count; j++)
		{
			CItem Item = null;
			if (Fp.ReadBool())
			{
				Item = new CItem();
				Game.LoadChunk(Fp, CGame.EChunk.Entity, Item);
			}
			if (j < cih.Length)
				cih[j] = Item;
		}

		abt = CAncestor.t.A;
		cii = new G[0];
		for (int j = 0; j < cje.Length; j++)
		{
			cje[j] = CAncestor.t.A;
			cjf[j] = null;
		}
		RemoveLostAbilities();
		Count = Fp.ReadShort();
		for (int j = 0; j < Count; j++)
		{
			string Name = Fp.ReadString();
			float Length = Fp.ReadFloat();
			double Left = Fp.ReadDouble();
			for (int k = 0; k < cii.Length; k++)
			{
				if (cii[k].A.m_Name == Name)
				{
					cii[k].ckc = Length;
					cii[k].ckd = (float)(Game.ale + Left);
				}
			}
		}

		Count = Fp.ReadShort();
		for (int j = 0; j < Count; j++)
		{
			string Name = ReadName(Fp);
			int Type = (sbyte)Fp.ReadByte();
			int Index = Fp.ReadShort();
			g Slot = new g();
			Slot.Clear();
			if (Name != null)
			{
				for (int k = 0; k < cii.Length; k++)
				{
					if (cii[k].A.m_Name == Name)
						Slot.A = (CAncestor.t)k;
				}
			}
			if (Type >= 0)
			{
				if (Game.aqc != null)
					Index = Game.aqc[Type][Index];
				Slot.cjz = Db.arf[Type][Index];
			}
			Slot.cka = Fp.ReadShort();
			Slot.a = (sbyte)Fp.ReadByte();
			Slot.ckb = (CItemDesc.cb)Fp.ReadByte();
			if (j < cjd.Length)
				cjd[j] = Slot;
		}

		Count = Fp.ReadShort();
		for (int j = 0; j < Count; j++)
		{
			float Value = Fp.ReadFloat();
			if (j < cjs.Length)
				cjs[j] = Value;
		}
		Count = Fp.ReadShort();
		for (int j = 0; j < Count; j++)
		{
			bool Used = Fp.ReadBool();
			if (j < cjt.Length)
				cjt[j] = Used;
		}
		E = Fp.ReadShort();

		base.Load(Fp, Cell);
		afr = CEntity.T.c;
		m_EmptyHand = null;
		cif = null;
		cig.Clear();
		LoadPortrait();
	}
}
