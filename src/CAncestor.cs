using System;
using UnityEngine;

/// <summary>
/// What party members (CToon) and mobs (CMob) share: health and mana, the ability being cast,
/// states such as casting or stunned, attributes, and the combat rules of hitting and being hit.
/// </summary>
class CAncestor : CEntity
{
	/// <summary>
	/// Ability slot; the value indexes the caster's abilities, and A (-1) means "no ability".
	/// </summary>
	internal enum t { A = -1 }

	/// <summary>
	/// State, set with Set, cleared with Clear and tested with Is: A the current ability has fired
	/// (a channel is running, or the cast is recovering), a the toon wields a ranged weapon, B
	/// stunned.
	/// </summary>
	internal enum U { A = 0, a = 1, B = 2, m_Wait = B }

	// The attributes (B.i, named by CClassDesc.ade) whose role the combat rules fix.
	internal const global::B.i k_MaxHp = global::B.i.c;				// HP
	internal const global::B.i k_HpRegen = global::B.i.d;				// HpRegen: health regained every 5 s out of combat
	internal const global::B.i k_HpRegenFight = global::B.i.E;			// HpRegenFight: ... and in combat
	internal const global::B.i k_MaxMana = global::B.i.e;				// Mana
	internal const global::B.i k_ManaRegen = global::B.i.F;				// ManaRegen: mana regained every 5 s out of combat
	internal const global::B.i k_ManaRegenFight = global::B.i.f;		// ManaRegenFight: ... and in combat
	internal const global::B.i k_AttackPower = global::B.i.G;			// AP: variable "AP" of melee strikes
	internal const global::B.i k_RangedPower = global::B.i.g;			// RAP: variable "AP" of strikes with a ranged weapon
	internal const global::B.i k_SpellPower = global::B.i.H;			// SP: variable "SP"
	internal const global::B.i k_Dodge = global::B.i.h;					// Dodge (rating)
	internal const global::B.i k_Parry = global::B.i.I;					// Parry (rating)
	internal const global::B.i k_Armor = global::B.i.i;					// Armor: resistance to Physical damage (rating)
	internal const global::B.i k_ResFall = global::B.i.J;				// ResFall; ResNature .. ResHoly follow, in the order of the damage types
	internal const global::B.i k_Critical = global::B.i.N;				// Crit (rating): chance of a critical hit
	internal const global::B.i k_Haste = global::B.i.n;					// Haste (rating): speed of casts and attacks
	internal const global::B.i k_Hit = global::B.i.p;					// Hit (rating): lowers the chance to miss
	internal const global::B.i k_WeaponSpeed = global::B.i.Q;			// WeaponSpeed: seconds per swing of the main weapon
	internal const global::B.i k_RangedSpeed = global::B.i.q;			// RangedSpeed: the same for a ranged weapon

	internal const float k_CritDamage = 2f;		// Damage of a critical hit
	internal const float k_CritHealing = 1.5f;	// Healing of a critical heal
	internal const float k_BlockRatio = 0.5f;	// Share of the damage a block stops
	internal const float k_InterruptTime = 1.5f;	// Time an interrupted caster waits before acting again

	internal static int abv;						// Number of entries of abw in use
	internal static CAncestor[] abw = new CAncestor[16];	// Targets of the last area hit
	internal static float b;						// Mana cost of the parent ability
	internal static int C;							// Counts 5-second steps of game time
	internal static int CurSeq;						// Attack sequence being resolved
	internal static int m_DotOverrideTime;

	internal int abo;								// Health
	internal int abp;								// Mana
	internal double abq;							// Game time the current action ends (global cooldown for a toon)
	internal double abr;							// Game time the current ability fires (or its channel starts)
	internal CAncestor.t abt;						// Ability being cast
	internal new float B;							// Length of the current action (abq is its end)
	internal double m_InterruptedTime;				// Game time the current cast was interrupted
	int m_States;									// U states set, one bit each

	// Readable names of the members above
	internal int m_Hp { get { return abo; } set { abo = value; } }
	internal int m_Mana { get { return abp; } set { abp = value; } }
	internal int m_MaxHp { get { return Mathf.RoundToInt(GetAttribute(k_MaxHp)); } }
	internal int m_MaxMana { get { return Mathf.RoundToInt(GetAttribute(k_MaxMana)); } }
	internal int Seq { get { return Num; } }

	internal CAncestor()
	{
		abt = t.A;
	}

	internal bool IsDead()
	{
		return abo <= 0;
	}

	internal void Set(U State)
	{
		m_States |= 1 << (int)State;
	}

	internal void Clear(U State)
	{
		m_States &= ~(1 << (int)State);
	}

	internal bool Is(U State)
	{
		return (m_States & (1 << (int)State)) != 0;
	}

	internal virtual CGroup GetGroup()
	{
		return null;
	}

	internal virtual CAncestor GetTarget()
	{
		return null;
	}

	internal virtual CAncestor GetCurrentTarget()
	{
		return GetTarget();
	}

	internal virtual float GetHeight()
	{
		return 1.7f;
	}

	/// <summary>
	/// Where projectiles and fx leave from: three quarters of the height.
	/// </summary>
	internal virtual Vector3 GetFirePos()
	{
		return GetPos(false) + Vector3.up * GetHeight() * 0.75f;
	}

	internal virtual Vector3 GetStaticAttackPos()
	{
		return GetPos(false);
	}

	internal virtual global::b.v GetDir()
	{
		return aft;
	}

	/// <summary>
	/// Stops the cast or channel in progress, unless the ability can't be interrupted. True when
	/// the ancestor is open to interruption (and to stuns): alive and not casting an ability that
	/// can't be interrupted. The interrupted caster waits k_InterruptTime before acting again.
	/// </summary>
	internal virtual bool Interrupt(bool NoAnim = false)
	{
		if (IsDead())
			return false;
		if (abt != t.A)
		{
			CAbilityDesc Ab = GetAbility(abt);
			if (Ab.Is(CAbilityDesc.CastFlags.CantInterrupt))
				return false;
			if (!Is(U.A) || Ab.zs)
			{
				m_InterruptedTime = CEntity.A.ale;
				B = k_InterruptTime;
				abq = CEntity.A.ale + B;
				Set(U.A);
			}
		}
		return true;
	}

	/// <summary>
	/// The cast in progress was interrupted (it stays shown until abq).
	/// </summary>
	internal bool GotInterrupted()
	{
		return abt != t.A && m_InterruptedTime > 0 && m_InterruptedTime >= abq - B;
	}

	/// <summary>
	/// Share of the current action elapsed (the channel bar).
	/// </summary>
	internal float GetCastRatio()
	{
		return B > 0f ? Mathf.Clamp01((float)(CEntity.A.ale - (abq - B)) / B) : 1f;
	}

	/// <summary>
	/// Share of the way from the start of the cast to the moment it fires (the cast bar).
	/// </summary>
	internal float GetCastRatioToHit()
	{
		double Start = abq - B;
		return abr > Start ? Mathf.Clamp01((float)((CEntity.A.ale - Start) / (abr - Start))) : 1f;
	}

	/// <summary>
	/// Length of the cast the channel ticks are spread over.
	/// </summary>
	internal virtual float GetCastTime()
	{
		return B;
	}

	internal virtual bool CantStun()
	{
		return false;
	}

	internal virtual CAbilityDesc GetAbility(CAncestor.t AbilityNum)
	{
		return null;
	}

	/// <summary>
	/// How many levels above an attacker of level OtherLevel this one counts.
	/// </summary>
	internal virtual int GetDeltaLevel(int OtherLevel)
	{
		return ((CEntity)this).B - OtherLevel;
	}

	internal virtual float GetAttribute(global::B.i Att)
	{
		return 0f;
	}

	internal float GetAttribute(CToo.COdds Att)
	{
		return GetAttribute((global::B.i)(int)Att);
	}

	internal virtual float GetBaseAttribute(global::B.i Att)
	{
		return GetAttribute(Att);
	}

	/// <summary>
	/// A rating as a ratio (0.05 for 5%) against an opponent of level OtherLevel.
	/// </summary>
	internal virtual float GetAttributeRatio(global::B.i Att, int OtherLevel)
	{
		return CClassDesc.GetRatio(GetAttribute(Att), Att, OtherLevel);
	}

	/// <summary>
	/// Chance to miss (in percent) an opponent of level Level: 5% plus 1% per level it has over
	/// this one, less the hit rating.
	/// </summary>
	internal virtual float GetMissChance(int Level, bool Ranged)
	{
		float Miss = 5f + Mathf.Max(0, Level - ((CEntity)this).B) - GetAttributeRatio(k_Hit, Level) * 100f;
		return Mathf.Clamp(Miss, 0f, 100f);
	}

	/// <summary>
	/// Health and mana regeneration of one 5-second step, by the regeneration attributes of the
	/// fighting or resting state.
	/// </summary>
	internal void Regen(bool Fighting)
	{
		if (IsDead())
			return;
		abo = Mathf.Clamp(abo + Mathf.RoundToInt(GetAttribute(Fighting ? k_HpRegenFight : k_HpRegen)), 1, Mathf.Max(1, m_MaxHp));
		abp = Mathf.Clamp(abp + Mathf.RoundToInt(GetAttribute(Fighting ? k_ManaRegenFight : k_ManaRegen)), 0, Mathf.Max(0, m_MaxMana));
	}

	internal virtual int GetManaCost(CAbilityDesc Ab)
	{
		return Ab.m_ManaCost != null ? EvalInt(Ab.m_ManaCost) : 0;
	}

	/// <summary>
	/// Mana for the ability; Warn shows "NotEnoughMana" when short.
	/// </summary>
	internal bool EnoughMana(CAbilityDesc Ab, bool Warn)
	{
		if (abp >= GetManaCost(Ab))
			return true;
		if (Warn)
			CGui.SetWarning(CMenuSys.GetText(global::c.b.CE, 0));
		return false;
	}

	/// <summary>
	/// Factor of cast times, cooldowns and dot ticks: 1 at no haste, smaller with haste rating.
	/// </summary>
	internal float GetHaste()
	{
		return 1f / (1f + Mathf.Max(0f, GetAttributeRatio(k_Haste, ((CEntity)this).B)));
	}

	internal float GetChannelTick(CAbilityDesc Ab, double Time)
	{
		return Ab.GetChannelTick(Time, abr, GetCastTime(), this);
	}

	internal double GetChannelTickTime(CAbilityDesc Ab, int Tick)
	{
		return Ab.GetChannelTickTime(Tick, abr, GetCastTime(), this);
	}

	/// <summary>
	/// The ticks of a channel reached since the last step, each a hit of the ability (its first
	/// tick is the hit that starts the channel). False when the channel is over: all ticks done,
	/// interrupted, or the target lost.
	/// </summary>
	internal bool Channel(CAbilityDesc Ab, CAncestor.t AbilityNum, CAncestor Target)
	{
		if (GotInterrupted() || IsDead())
			return false;
		if (!Ab.m_Friendly && !Ab.m_SelfTarget && (Target == null || Target.IsDead()))
			return false;
		int NbTick = Ab.GetNbDotTick(this);
		int Previous = Mathf.FloorToInt(GetChannelTick(Ab, CEntity.A.alf));
		int Current = Mathf.FloorToInt(GetChannelTick(Ab, CEntity.A.ale));
		for (int Tick = Mathf.Max(1, Previous + 1); Tick <= Current && Tick < NbTick; Tick++)
		{
			SetVar("Time", (Tick + 1f) / NbTick);
			Hit(AbilityNum, Target, true);
			if (IsDead())
				return false;
		}
		return Current < NbTick - 1;
	}

	internal Vector3 GetDeltaPos(CAncestor Target)
	{
		return Target.GetPos(false) - GetPos(false);
	}

	/// <summary>
	/// Nothing solid between this one and Target (the party is CellDist away in the next cell).
	/// </summary>
	internal bool IsTargetVisible(CAncestor Target, float CellDist, bool Local)
	{
		if (Target == null || Target.IsDead())
			return false;
		Vector3 From = GetFirePos();
		Vector3 Delta = Target.GetPos(true) + Vector3.up * Target.GetHeight() * 0.5f - From;
		RaycastHit Hit;
		if (!Physics.Raycast(From, Delta, out Hit, Delta.magnitude, CGame.m_ObstructLayerMask))
			return true;
		CGuiEntity Gui = Hit.collider != null ? Hit.collider.gameObject.GetComponentInParent<CGuiEntity>() : null;
		return Gui != null && Gui.avz == Target;
	}

	/// <summary>
	/// Where an area ability lands: around the caster for a self ability or with no target,
	/// around the target otherwise.
	/// </summary>
	internal Vector3 GetTargetPos(CAbilityDesc Ab, CAncestor Caster)
	{
		CAncestor Target = Caster.GetCurrentTarget();
		if (Ab.m_SelfTarget || Target == null)
			return Caster.GetPos(false);
		return Target.GetPos(false);
	}

	/// <summary>
	/// Damage from an attacker: health (or mana) lost; false when it did not count (already dead,
	/// or killed by it).
	/// </summary>
	internal virtual bool ApplyDamage(CEntity Attacker, CAbilityDesc Ab, int Value, float ThreatScale = 1f, bool TargetMana = false, bool PushBack = false, bool Dot = false)
	{
		if (abo <= 0)
			return false;
		if (TargetMana)
		{
			abp = Mathf.Max(0, abp - Value);
			return true;
		}
		abo -= Value;
		if (abo <= 0)
		{
			abo = 0;
			Dead();
			return false;
		}
		return true;
	}

	/// <summary>
	/// Damage without an ability (falls, traps, projectiles): a new combat event of the given
	/// damage type, applied with the usual critical rules.
	/// </summary>
	internal CCombatEvent ApplyDamage(CEntity Attacker, float Damage, global::B.j DamageType)
	{
		CCombatEvent Ce = CGame.Get().NewCombatEvent(Attacker, this, null, DamageType, null, global::B.K.D);
		Ce.DoDamage(Damage, 2f, 0f);
		return Ce;
	}

	internal virtual global::B.K Hit(CAncestor.t AbilityNum, CAncestor Target, bool Channeling = false)
	{
		return Hit(GetAbility(AbilityNum), Target);
	}

	/// <summary>
	/// The ability's effect on Target: its on-fire effects, then a friendly ability on an ally (the
	/// caster itself when the target is none or an enemy), or an area, ranged or melee attack;
	/// then its chained abilities.
	/// </summary>
	internal virtual global::B.K Hit(CAbilityDesc Ab, CAncestor Target, bool CheckSelfTarget = true, bool DoChainHit = true)
	{
		global::B.K Outcome = global::B.K.D;
		if (CheckSelfTarget && Ab.m_SelfTarget)
			Target = this;

		ApplyOnHitOrFireEffects(Ab, Target, null);

		if (Ab.m_Friendly)
		{
			if (Target == null || (Target.afr != afr && !Ab.Is(CAbilityDesc.CastFlags.TargetFriendly)))
				Target = this;
			Outcome = FriendlyAbility(Ab, Target);
		}
		else
		{
			if (Ab.IsAoe() && !Ab.IsRanged())
				Outcome = AoeHit(Ab, GetTargetPos(Ab, this), GetHeight(), Target, null, afr == CEntity.T.C);
			if (Target != null)
			{
				if (Ab.IsRanged())
					Outcome = RangedFire(Ab, Target, null);
				else if (!Ab.IsAoe())
					Outcome = MeleeHit(Ab, Target, null);
			}
		}

		if (DoChainHit)
			ChainHit(Ab, Target);
		return Outcome;
	}

	/// <summary>
	/// The "OnHitOrFire" effects of the caster's talents and dots (they set the hit, dodge, parry
	/// and block modifiers the attack then reads), and the ability's fx: on the target, or on the
	/// caster when there is none, it is the caster or a toon (a toon has no body to show it on).
	/// </summary>
	internal void ApplyOnHitOrFireEffects(CAbilityDesc Ab, CAncestor Target, CCombatEvent FromCe)
	{
		if (FromCe != null)
			CAbilityDesc.ApplyAllEffects(CTalentDesc.v.B, this, Ab, Target, FromCe.adx as CWeaponDesc, FromCe.adz, FromCe);
		else
			CAbilityDesc.ApplyAllEffects(CTalentDesc.v.B, this, Ab, Target, GetWeaponDesc(Ab));
		SpawnFx(Ab, Target, Target == null || Target == this || Target.afr == CEntity.T.c);
	}

	/// <summary>
	/// A friendly ability on Target (a heal when it deals "damage", a buff when it has a dot), and
	/// on its allies around when it covers an area.
	/// </summary>
	internal global::B.K FriendlyAbility(CAbilityDesc Ab, CAncestor Target)
	{
		if (Target.IsDead() && !Ab.Is(CAbilityDesc.CastFlags.OnDead))
			return global::B.K.a;
		CItem Weapon = GetWeapon(Ab);
		CCombatEvent Ce = CGame.Get().NewCombatEvent(this, Target, Ab, Ab.GetDamageType(GetWeaponDesc(Ab)), Weapon != null ? Weapon.axi : null, global::B.K.D);
		DamageTarget(((CEntity)Target).B, k_Critical, Ce, Weapon, -1f);
		if (Ab.IsAoe())
			AoeHit(Ab, Target.GetPos(false), GetHeight(), Target, Ce);
		return Ab.IsDamaging() ? global::B.K.F : global::B.K.d;
	}

	/// <summary>
	/// Rolls the outcome of an attack on Target: miss, dodge, parry (not against ranged attacks),
	/// block, or a normal hit, from the ratings of both sides and the modifiers the OnHitOrFire
	/// effects left in the ability's members.
	/// </summary>
	global::B.K RollHit(CAbilityDesc Ab, CAncestor Target, bool Ranged)
	{
		int Level = ((CEntity)this).B;
		int TargetLevel = Level + Target.GetDeltaLevel(Level);
		float Miss = Ab.Is(CAbilityDesc.CastFlags.CantMiss) ? 0f : Mathf.Max(0f, GetMissChance(TargetLevel, Ranged) * 0.01f - CAbilityDesc.Get(global::B.P.g));
		float Dodge = Ab.Is(CAbilityDesc.CastFlags.CantDodge) ? 0f : Mathf.Max(0f, Target.GetAttributeRatio(k_Dodge, Level) + CAbilityDesc.Get(global::B.P.H));
		float Parry = Ranged || Ab.Is(CAbilityDesc.CastFlags.CantParry) ? 0f : Mathf.Max(0f, Target.GetAttributeRatio(k_Parry, Level) + CAbilityDesc.Get(global::B.P.h));
		float Block = Ab.Is(CAbilityDesc.CastFlags.CantBlock) ? 0f : Mathf.Max(0f, CAbilityDesc.Get(global::B.P.I));

		float Roll = CGame.GetRand();
		if (Roll < Miss)
			return global::B.K.B;
		Roll -= Miss;
		if (Roll < Dodge)
			return global::B.K.b;
		Roll -= Dodge;
		if (Roll < Parry)
			return global::B.K.C;
		Roll -= Parry;
		if (Roll < Block)
			return global::B.K.c;
		return global::B.K.D;
	}

	/// <summary>
	/// A melee attack: out of range (A) when the target is not next to the attacker, else the
	/// rolled outcome, and the damage on a hit.
	/// </summary>
	internal global::B.K MeleeHit(CAbilityDesc Ab, CAncestor Target, CCombatEvent FromCe)
	{
		if (Target.IsDead())
			return global::B.K.a;
		if (!InMeleeRange(Target))
			return global::B.K.A;

		global::B.K Result = RollHit(Ab, Target, false);
		CItem Weapon = GetWeapon(Ab);
		CWeaponDesc Wd = Weapon != null ? Weapon.axi as CWeaponDesc : null;
		CCombatEvent Ce = CGame.Get().NewCombatEvent(this, Target, Ab, Ab.GetDamageType(Wd), Weapon != null ? Weapon.axi : null, Result);
		PlaySound(Result, Ab, Target, Wd);
		if (Result >= CCombatEvent.S.c)
		{
			float Critical = -1f;
			if (FromCe != null && Ab.m_CriticalMode == global::B.p.b)
				Critical = FromCe.aee ? 1f : 0f;
			DamageTarget(((CEntity)Target).B, k_Critical, Ce, Weapon, Critical);
		}
		return Result;
	}

	/// <summary>
	/// A melee attacker reaches a target in the cell next to its group (a toon: the cell the party
	/// faces).
	/// </summary>
	internal bool InMeleeRange(CAncestor Target)
	{
		CGroup Group = GetGroup();
		CGroup TargetGroup = Target.GetGroup();
		if (Group == null || TargetGroup == null || Group == TargetGroup)
			return true;
		if (afr == CEntity.T.c)
			return Group.GetNextReachableCell(Group.aso.bek, true) == TargetGroup.asr;
		return true;
	}

	/// <summary>
	/// A ranged attack: the outcome is rolled now and a projectile carries it to the target
	/// (RangedHit resolves it on arrival); an ability with no projectile hits at once.
	/// </summary>
	internal global::B.K RangedFire(CAbilityDesc Ab, CAncestor Target, CCombatEvent FromCe)
	{
		if (Target.IsDead())
			return global::B.K.a;
		CItem Weapon = GetWeapon(Ab);
		CWeaponDesc Wd = Weapon != null ? Weapon.axi as CWeaponDesc : null;
		global::B.K Result = RollHit(Ab, Target, true);

		CProjectileDesc Projectile = Ab.m_Projectile;
		if (Projectile == null && Ab.m_WeaponDependant && Wd != null)
			Projectile = Wd.clh;
		if (Projectile == null || GetGroup() == null)
		{
			CCombatEvent Ce = CGame.Get().NewCombatEvent(this, Target, Ab, Ab.GetDamageType(Wd), Weapon != null ? Weapon.axi : null, Result);
			PlaySound(Result, Ab, Target, Wd);
			if (Result >= CCombatEvent.S.c)
				DamageTarget(((CEntity)Target).B, k_Critical, Ce, Weapon, -1f);
			return Result;
		}

		float Speed = Ab.yq >= 0f ? Ab.yq : (Wd != null && Wd.cle > 0f ? Wd.cle : Projectile.Speed);
		Vector3 From = GetFirePos();
		Vector3 Dir = Target.GetPos(true) + Vector3.up * Target.GetHeight() * 0.5f - From;
		CProjectile.New(Projectile, GetGroup().aso, From, Dir, Speed, Result, this, Weapon, CGame.GetRand(), Ab, Target);
		return Result;
	}

	/// <summary>
	/// A projectile of this one reached Pos, hitting Ent (none: a wall): the outcome rolled at the
	/// firing applies to the ancestor hit, and an area projectile or ability hits around.
	/// </summary>
	internal virtual void RangedHit(Vector3 Pos, CEntity Ent, CProjectile Proj)
	{
		CAbilityDesc Ab = Proj.AbDesc;
		if (Ab == null)
			return;
		CAncestor Target = Ent as CAncestor;
		CCombatEvent Ce = null;
		if (Target != null && !Target.IsDead())
		{
			CWeaponDesc Wd = Proj.Weapon != null ? Proj.Weapon.axi as CWeaponDesc : null;
			Ce = CGame.Get().NewCombatEvent(this, Target, Ab, Ab.GetDamageType(Wd), Proj.Weapon != null ? Proj.Weapon.axi : null, Proj.AttackResult);
			PlaySound(Proj.AttackResult, Ab, Target, Wd);
			if (Proj.AttackResult >= CCombatEvent.S.c)
				DamageTarget(((CEntity)Target).B, k_Critical, Ce, Proj.Weapon, -1f);
		}
		if (Proj.IsAoe() || Ab.IsAoe())
			AoeHit(Ab, Pos, 0f, Target, Ce);
	}

	/// <summary>
	/// An area hit around Pos: every opponent (every ally for a friendly ability) within the
	/// ability's area range takes the ability, without an avoidance roll; the ones hit are kept in
	/// abw for the area target kinds. Aoe (e) when one was hit.
	/// </summary>
	internal global::B.K AoeHit(CAbilityDesc Ab, Vector3 Pos, float Height, CAncestor Target, CCombatEvent FromCe = null, bool Mob = false)
	{
		CGame Game = CGame.Get();
		float Range = Ab.IsAoe() ? Ab.yr : 1f;
		bool HitMobs = (afr == CEntity.T.c) ^ Ab.m_Friendly;
		abv = 0;

		if (HitMobs)
		{
			CGroup Group = GetGroup();
			CLocation Loc = Target != null && Target.GetGroup() != null ? Target.GetGroup().aso : (Group != null ? Group.aso : null);
			if (Loc != null && Game.akp != null)
			{
				foreach (CMob Victim in Game.akp.GetMobs(Loc, Pos, Range, Ab.zq))
				{
					if (!Victim.IsDead() && abv < abw.Length)
						abw[abv++] = Victim;
				}
			}
		}
		else
		{
			Vector3 PartyPos = Game.ako.ast;
			PartyPos.y = Pos.y;
			if ((PartyPos - Pos).sqrMagnitude <= Range * Range || Target is CToon)
			{
				foreach (CToon Toon in Game.ako.bvt)
				{
					if ((!Toon.IsDead() || Ab.Is(CAbilityDesc.CastFlags.OnDead)) && abv < abw.Length)
						abw[abv++] = Toon;
				}
			}
		}

		CItem Weapon = GetWeapon(Ab);
		CWeaponDesc Wd = Weapon != null ? Weapon.axi as CWeaponDesc : null;
		for (int i = 0; i < abv; i++)
		{
			CAncestor Victim = abw[i];
			// The direct target of a ranged or friendly ability already had its share.
			if (Victim == Target && FromCe != null)
				continue;
			CCombatEvent Ce = Game.NewCombatEvent(this, Victim, Ab, Ab.GetDamageType(Wd), Weapon != null ? Weapon.axi : null, global::B.K.D);
			float Critical = -1f;
			if (FromCe != null && Ab.m_CriticalMode == global::B.p.b)
				Critical = FromCe.aee ? 1f : 0f;
			DamageTarget(((CEntity)Victim).B, k_Critical, Ce, Weapon, Critical);
		}
		CAbilityDesc.ApplyAllEffects(CTalentDesc.v.g, this, Ab, Target, Wd);
		return abv > 0 ? global::B.K.e : global::B.K.d;
	}

	/// <summary>
	/// One of the targets of the last area hit by health: Num &gt; 0 the Num-th highest, Num &lt; 0
	/// the |Num|-th lowest (by health lost when SortByLostHealth); null when none.
	/// </summary>
	internal static CAncestor GetAoeHitByHealth(int Num, bool SortByLostHealth)
	{
		int Count = 0;
		int[] Values = new int[abv];
		CAncestor[] Victims = new CAncestor[abv];
		for (int i = 0; i < abv; i++)
		{
			if (abw[i] == null || abw[i].IsDead())
				continue;
			Values[Count] = SortByLostHealth ? abw[i].abo - abw[i].m_MaxHp : abw[i].abo;
			Victims[Count++] = abw[i];
		}
		if (Count == 0 || Num == 0)
			return null;
		Array.Sort(Values, Victims, 0, Count);
		if (Num > 0)
			return Victims[Count - Mathf.Min(Num, Count)];
		return Victims[Mathf.Min(-Num, Count) - 1];
	}

	/// <summary>
	/// The abilities the ability chains to ("ChainHit"), each on the targets its target kind gives.
	/// </summary>
	internal void ChainHit(CAbilityDesc Ab, CAncestor Target)
	{
		if (Ab.m_OnHitTaken == null)
			return;
		for (int i = 0; i < Ab.m_OnHitTaken.Length; i++)
		{
			CAbilityDesc.AbilityTarget Chain = Ab.m_OnHitTaken[i];
			if (Chain.m_Ability == null || Chain.m_Ability == Ab)
				continue;
			CAncestor NewTarget = null;
			while ((NewTarget = Chain.m_Ability.GetNewTarget(Chain.m_Target, Chain.m_Num, this, Target, NewTarget)) != null)
				Hit(Chain.m_Ability, NewTarget, false, false);
		}
	}

	/// <summary>
	/// The landed ability's effect on the event's target: damage or healing (rolled from the
	/// ability's formula, modified by the OnHitSuccess effects, lowered by a block and by the
	/// target's resistance to the damage type, then made critical, with the OnCritical effects,
	/// by the chance of attribute Att against level Level or as Critical says: below 0 rolled, 0
	/// no, above 0 yes); then its on-hit abilities and effects, and its dot.
	/// </summary>
	internal void DamageTarget(int Level, global::B.i Att, CCombatEvent Ce, CItem Weapon, float Critical)
	{
		CAbilityDesc Ab = Ce.adw;
		CAncestor Target = Ce.adv;
		CWeaponDesc Wd = Weapon != null ? Weapon.axi as CWeaponDesc : null;

		if (Ab.IsDamaging())
		{
			SetAttackPower(Ab, Weapon, BastardWielding());
			float Damage = Ab.GetDamage(this) * (1f + CGame.GetDualRand(Ab.GetDamageRand(Wd)));
			CAbilityDesc.Set(global::B.P.A, Damage);
			CAbilityDesc.Set(global::B.P.d, Ab.m_Friendly ? k_CritHealing : k_CritDamage);
			CAbilityDesc.Set(global::B.P.E, GetAttributeRatio(Att, Level));
			CAbilityDesc.ApplyAllEffects(CTalentDesc.v.b, Ce);

			bool Crit = Ab.m_CriticalMode == global::B.p.a || (Ab.m_CriticalMode != global::B.p.B && (Critical < 0f ? CGame.GetRand() < CAbilityDesc.Get(global::B.P.E) : Critical > 0f));
			if (Crit)
			{
				Ce.aee = true;
				CAbilityDesc.ApplyAllEffects(CTalentDesc.v.c, Ce);
			}

			Damage = CAbilityDesc.Get(global::B.P.A);
			if (Ce.ady == global::B.K.c)
				Damage *= 1f - k_BlockRatio;
			if (Ab.m_Friendly)
				Ce.DoHealing(Damage, CAbilityDesc.Get(global::B.P.d), 0f, Crit ? 1 : 0);
			else
			{
				Damage *= 1f - GetResistance(Target, Ce.adz);
				Ce.DoDamage(Damage, CAbilityDesc.Get(global::B.P.d), 0f, Crit ? 1f : 0f);
			}
		}
		else
			CAbilityDesc.ApplyAllEffects(CTalentDesc.v.b, Ce);

		if (!Target.IsDead() || Ab.Is(CAbilityDesc.CastFlags.OnDead))
		{
			Ab.ApplyOnHit(this, Target, Ce, Wd);
			Ce.aef = true;
			if (Ab.IsDot())
				CGame.Get().StartDot(this, Target, Ab, null, Ce, ((CEntity)this).B);
		}
	}

	/// <summary>
	/// Share of damage of type DamageType the target's resistance stops, at the attacker's level.
	/// </summary>
	float GetResistance(CAncestor Target, global::B.j DamageType)
	{
		global::B.i Att;
		if (DamageType == global::B.j.A)
			Att = k_Armor;
		else if (DamageType == global::B.j.d)
			Att = k_ResFall;
		else if (DamageType > global::B.j.A && DamageType < global::B.j.d)
			Att = (global::B.i)((int)k_ResFall + (int)DamageType);
		else
			return 0f;
		return Mathf.Clamp01(Target.GetAttributeRatio(Att, ((CEntity)this).B));
	}

	/// <summary>
	/// The dot chosen as the target of the ability in progress on this one (a toon's), if it still
	/// runs.
	/// </summary>
	internal CDot GetDotTarget()
	{
		CToon Toon = this as CToon;
		if (Toon == null || Toon.cjg == null || Toon.cjg.Finished())
			return null;
		return Toon.cjg;
	}

	/// <summary>
	/// The weapon the ability strikes with: the off hand's for an off-hand ability, else the main
	/// hand's; none for a mob.
	/// </summary>
	internal CItem GetWeapon(CAbilityDesc Ab)
	{
		return GetWeapon(Ab != null && Ab.m_OffHand ? global::b.c.f : global::b.c.F);
	}

	internal virtual CItem GetWeapon(global::b.c Slot)
	{
		return null;
	}

	internal CWeaponDesc GetWeaponDesc(CAbilityDesc Ab)
	{
		CItem Weapon = GetWeapon(Ab);
		return Weapon != null ? Weapon.axi as CWeaponDesc : null;
	}

	/// <summary>
	/// The main weapon is a bastard weapon held with both hands (a toon's).
	/// </summary>
	internal virtual bool BastardWielding()
	{
		return false;
	}

	/// <summary>
	/// The formula variables of a strike with Weapon: AP (melee, or ranged with a ranged weapon),
	/// SP, WpDps, WpSpeed and Wp (the damage of one swing); no weapon strikes at BaseDps every 2 s.
	/// </summary>
	internal void SetAttackPower(CAbilityDesc Ab, CItem Weapon, bool Bastard)
	{
		CWeaponDesc Wd = Weapon != null ? Weapon.axi as CWeaponDesc : null;
		float Dps;
		float Speed;
		if (Wd != null)
		{
			Dps = Wd.GetDps(Weapon.B, Weapon.axj, Bastard);
			Speed = Wd.clc;
		}
		else
		{
			Dps = Eval(CGame.ajd.BaseDps);
			Speed = 2f;
		}
		CToon Toon = this as CToon;
		if (Toon != null && Ab != null)
			Toon.cjk = Ab.m_OffHand ? global::b.c.f : global::b.c.F;
		SetVar("WpDps", Dps);
		SetVar("WpSpeed", Speed);
		SetVar("Wp", Dps * Speed);
		SetVar("AP", GetAttribute(Wd != null && Wd.ckx ? k_RangedPower : k_AttackPower));
		SetVar("SP", GetAttribute(k_SpellPower));
	}

	/// <summary>
	/// The ability's sound for an outcome (the sound names of CGameDb.HitResultNames), at the
	/// target; weapon abilities sound like the weapon.
	/// </summary>
	internal void PlaySound(global::B.K Result, CAbilityDesc Ab, CAncestor Target, CWeaponDesc Weapon = null)
	{
		if ((int)Result < 0 || (int)Result >= CGameDb.HitResultNames.Length)
			return;
		string Clip = CGameDb.HitResultNames[(int)Result];
		if (Clip == null)
			return;
		string Obj = Ab.m_WeaponDependant && Weapon != null ? Weapon.axu : Ab.yv;
		CSoundEngine.Play(Obj, Clip, Vector3.zero, CBoundObj.Get(Target != null ? Target : this));
	}

	/// <summary>
	/// The ability's fx of a phase, on this one (OnSelf, or no target) or on Target.
	/// </summary>
	internal void SpawnFx(CAbilityDesc Ab, CAncestor Target, bool OnSelf, global::B.L Phase = default(global::B.L), double HitTime = 0)
	{
		if (Ab.m_Fx == null)
			return;
		CAncestor On = OnSelf || Target == null ? this : Target;
		Vector3 Pos = On.GetPos(false);
		Vector3 Origin = GetFirePos();
		Vector3 Dir = Pos - GetPos(false);
		Quaternion Rot = Dir.sqrMagnitude > 0.01f ? Quaternion.LookRotation(Dir) : Quaternion.identity;
		Ab.SpawnFx(Origin, Pos, Rot, On.GetHeight(), On.afp, Phase, HitTime);
	}
}
