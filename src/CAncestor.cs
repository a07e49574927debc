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
	/// State, set with Set, cleared with Clear and tested with Is: A casting, B stunned.
	/// </summary>
	internal enum U { A = 0, a = 1, B = 2, m_Wait = B }

	internal static int abv;						// Number of entries of abw in use
	internal static CAncestor[] abw;				// Area hit targets, found by GetAoeHitByHealth
	internal static float b;						// Mana cost of the parent ability
	internal static int C;							// Counts 5-second steps of game time
	internal static int CurSeq;						// Attack sequence being resolved
	internal static int m_DotOverrideTime;

	internal int abo;								// Health
	internal int abp;								// Mana
	internal double abq;							// Game time the current action ends
	internal double abr;							// Game time the current cast started
	internal CAncestor.t abt;						// Ability being cast
	internal new float B;							// Cast time of the current ability
	internal int m_MaxHp;
	internal int m_MaxMana;
	int m_States;									// U states set, one bit each

	// Readable names of the members above
	internal int m_Hp { get { return abo; } set { abo = value; } }
	internal int m_Mana { get { return abp; } set { abp = value; } }
	internal int Seq { get { return Num; } }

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
		throw new NotImplementedException();
	}

	internal virtual CAncestor GetTarget()
	{
		throw new NotImplementedException();
	}

	internal virtual CAncestor GetCurrentTarget()
	{
		throw new NotImplementedException();
	}

	internal virtual float GetHeight()
	{
		throw new NotImplementedException();
	}

	internal virtual Vector3 GetFirePos()
	{
		throw new NotImplementedException();
	}

	internal virtual Vector3 GetStaticAttackPos()
	{
		throw new NotImplementedException();
	}

	internal virtual global::b.v GetDir()
	{
		throw new NotImplementedException();
	}

	internal virtual bool Interrupt(bool NoAnim = false)
	{
		throw new NotImplementedException();
	}

	internal virtual bool CantStun()
	{
		throw new NotImplementedException();
	}

	internal virtual CAbilityDesc GetAbility(CAncestor.t AbilityNum)
	{
		throw new NotImplementedException();
	}

	internal virtual int GetDeltaLevel(int OtherLevel)
	{
		throw new NotImplementedException();
	}

	internal virtual float GetAttribute(global::B.i Att)
	{
		throw new NotImplementedException();
	}

	internal float GetAttribute(CToo.COdds Att)
	{
		return GetAttribute((global::B.i)(int)Att);
	}

	internal virtual float GetBaseAttribute(global::B.i Att)
	{
		throw new NotImplementedException();
	}

	internal virtual float GetAttributeRatio(global::B.i Att, int OtherLevel)
	{
		throw new NotImplementedException();
	}

	/// <summary>
	/// Health and mana regeneration of one step, slower while Fighting.
	/// </summary>
	internal void Regen(bool Fighting)
	{
		throw new NotImplementedException();
	}

	internal bool EnoughMana(CAbilityDesc Ab, bool Warn)
	{
		throw new NotImplementedException();
	}

	internal float GetHaste()
	{
		throw new NotImplementedException();
	}

	internal float GetChannelTick(CAbilityDesc Ab, double Time)
	{
		throw new NotImplementedException();
	}

	internal virtual bool ApplyDamage(CEntity Attacker, CAbilityDesc Ab, int Value, float ThreatScale = 1f, bool TargetMana = false, bool PushBack = false, bool Dot = false)
	{
		throw new NotImplementedException();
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
		throw new NotImplementedException();
	}

	internal virtual global::B.K Hit(CAbilityDesc Ab, CAncestor Target, bool CheckSelfTarget = true, bool DoChainHit = true)
	{
		throw new NotImplementedException();
	}

	internal virtual void RangedHit(Vector3 Pos, CEntity Ent, CProjectile Proj)
	{
		throw new NotImplementedException();
	}

	internal global::B.K AoeHit(CAbilityDesc Ab, Vector3 Pos, float Height, CAncestor Target, CCombatEvent FromCe = null, bool Mob = false)
	{
		throw new NotImplementedException();
	}

	internal static CAncestor GetAoeHitByHealth(int Num, bool Friendly)
	{
		throw new NotImplementedException();
	}

	internal void DamageTarget(int Level, global::B.i Att, CCombatEvent Ce, CItem Weapon, float Critical)
	{
		throw new NotImplementedException();
	}

	internal CDot GetDotTarget()
	{
		throw new NotImplementedException();
	}

	internal CItem GetWeapon(CAbilityDesc Ab)
	{
		throw new NotImplementedException();
	}

	internal CItem GetWeapon(global::b.c Slot)
	{
		throw new NotImplementedException();
	}

	internal CWeaponDesc GetWeaponDesc(CAbilityDesc Ab)
	{
		throw new NotImplementedException();
	}

	internal bool BastardWielding()
	{
		throw new NotImplementedException();
	}

	internal void SetAttackPower(CAbilityDesc Ab, CItem Weapon, bool Bastard)
	{
		throw new NotImplementedException();
	}

	internal void PlaySound(global::B.K Result, CAbilityDesc Ab, CAncestor Target, CWeaponDesc Weapon = null)
	{
		throw new NotImplementedException();
	}

	internal void SpawnFx(CAbilityDesc Ab, CAncestor Target, bool OnTarget, global::B.L Phase = default(global::B.L), double HitTime = 0)
	{
		throw new NotImplementedException();
	}
}
