using UnityEngine;

/// <summary>
/// One hit or heal of the combat log: who did it to whom, with what, the result and the amount.
/// CGame keeps a ring of 100 of them (NewCombatEvent) and shows the recent ones as floating
/// numbers.
/// </summary>
class CCombatEvent
{
	/// <summary>
	/// Attack results (B.K) under the combat event's own names: c is Block, the first result that
	/// has hit.
	/// </summary>
	internal static class S
	{
		internal const global::B.K c = global::B.K.c;
	}

	/// <summary>
	/// Depth of nested AlsoDo effects being applied.
	/// </summary>
	internal static int aeh;

	internal CEntity A;					// Attacker, null for the environment
	internal int a;
	internal CAncestor adv;				// Target
	internal CAbilityDesc adw;			// Ability, null for a plain hit
	internal CItemDesc adx;				// Weapon or item
	internal global::B.K ady;			// Result
	internal global::B.j adz;			// Damage type
	internal int aea;					// Amount of damage or healing
	internal int[] aeb = new int[0];
	internal float aec;
	internal double aed;				// Game time of the event
	internal bool aee;					// Critical
	internal bool aef;					// Its on-hit effects are already applied
	internal Vector3 aeg;				// Where the floating number starts
	internal bool B;					// Reflected or redirected: not reflected again

	// Readable names of the members above
	internal double m_TimeRemove { get { return aed; } set { aed = value; } }
	internal global::B.K m_Axis { get { return ady; } set { ady = value; } }

	internal void Init(double Time, CEntity Attacker, CAncestor Target, CAbilityDesc Ab, global::B.j DamageType, CItemDesc ItemDesc, global::B.K AttackResult)
	{
		aed = Time;
		A = Attacker;
		adv = Target;
		adw = Ab;
		adz = DamageType;
		adx = ItemDesc;
		ady = AttackResult;
		a = 0;
		aea = 0;
		aec = 0f;
		aee = false;
		aef = false;
		B = false;
		aeg = Vector3.zero;
	}

	/// <summary>
	/// Rolls the critical hit (Crit below 0: with chance CritChance; 0: no; above 0: yes), scales
	/// the damage by CritScale when critical and applies it to the target. Returns what the
	/// target's ApplyDamage returns: false when the damage did not count (target already dead,
	/// or killed by it).
	/// </summary>
	internal bool DoDamage(float Damage, float CritScale, float CritChance, float Crit = -1f, CDot Dot = null)
	{
		if (adv == null) return false;

		aee = Crit < 0f ? CGame.GetRand() < CritChance : Crit > 0f;
		if (aee) Damage *= CritScale;
		aea = Mathf.Max(0, Mathf.RoundToInt(Damage));
		SetPosition();

		bool TargetMana = adw != null && adw.m_TargetMana;
		float ThreatScale = adw != null && adw.m_Threat != null ? adw.m_Threat.GetValue() : 1f;
		return adv.ApplyDamage(A, adw, aea, ThreatScale, TargetMana, Dot == null, Dot != null);
	}

	/// <summary>
	/// Rolls the critical heal like DoDamage and gives the healed amount back to the target's
	/// health (or mana for mana abilities), up to its maximum. The result becomes Healing unless
	/// the event already has a result other than Normal. Only an ability for the dead heals a dead
	/// target, which brings a toon back to the party. A toon's healing counts in its statistics
	/// and angers the mobs fighting the party.
	/// </summary>
	internal void DoHealing(float Heal, float CritScale, float CritChance, int Crit = -1, CDot Dot = null)
	{
		if (adv == null) return;
		bool WasDead = adv.IsDead();
		if (WasDead && (adw == null || !adw.Is(CAbilityDesc.CastFlags.OnDead))) return;

		aee = Crit < 0 ? CGame.GetRand() < CritChance : Crit > 0;
		if (aee) Heal *= CritScale;
		aea = Mathf.Max(0, Mathf.RoundToInt(Heal));
		if (ady == global::B.K.D) ady = global::B.K.F;
		SetPosition();

		if (adw != null && adw.m_TargetMana)
			adv.abp = Mathf.Min(adv.m_MaxMana, adv.abp + aea);
		else
			adv.abo = Mathf.Min(adv.m_MaxHp, adv.abo + aea);

		if (WasDead && !adv.IsDead() && adv is CToon)
			CGame.Get().ako.NbAlive++;
		CToon Healer = A as CToon;
		if (Healer != null && adv.afr == CEntity.T.c && aea > 0)
		{
			Healer.Increase(CToon.h.a, aea);
			Healer.ThreatFromHealing(aea, adw != null && adw.m_Threat != null ? adw.m_Threat.GetValue() : 0.5f);
		}
	}

	/// <summary>
	/// The text of the floating number: the result's name when nothing was dealt (miss, dodge,
	/// parry, immune...), the amount otherwise.
	/// </summary>
	internal string GetResult()
	{
		if (aea == 0 && ady != global::B.K.D && ady != global::B.K.F && (int)ady >= 0 && (int)ady < CTalentDesc.AttackResultNames.Length)
			return CMenuSys.GetText(CTalentDesc.AttackResultNames[(int)ady]);
		return aea.ToString();
	}

	/// <summary>
	/// Numbers on mobs start above them; numbers on party members are drawn at their portraits.
	/// </summary>
	void SetPosition()
	{
		if (!(adv is CToon) && adv.afp != null) aeg = adv.afp.position + Vector3.up * adv.GetHeight();
	}
}
