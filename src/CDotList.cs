/*
 * Holds a chain of CDot entries, saves and loads them, and adds dots while keeping HP and mana in
 * line with changed maximums. Process walks the chain once per call. It finishes dots on a dead
 * target or with a negative mana cost, ends NoDotHaste dots by elapsed time and runs due ticks.
 * Those ticks raise heal or damage combat events or apply effects and threat, then each dot is
 * rescheduled or finished.
 */
using UnityEngine;

class CDotList : CChainList
{
    static internal CGame m_Game;

    internal void Save(CTooFile Fp)
    {
        // Written as a short to match ReadShort in Load.
        Fp.WriteShort((short)Count);
        foreach (CDot Dot in this)
        {
            Dot.Save(Fp);
        }
    }

    internal void Load(CTooFile Fp, CToon Target = null)
    {
        int NbDot = Fp.ReadShort();
        for (int i = 0; i < NbDot; ++i)
        {
            // Dots are appended in saved order; Target is the fallback carrier for unresolved
            // target ids.
            AddEnd(new CDot(Fp, Target));
        }
    }

    /// <summary>
    /// Captures HP and mana before adding, then recomputes toon attributes so HandleHpManaBonus
    /// sees the new maximums.
    /// </summary>
    internal void AddDot(CDot Dot)
    {
        int PreviousMaxHP = 0;
        int PreviousMaxMana = 0;
        int PreviousHP = 0;
        int PreviousMana = 0;
        if (Dot.m_Ability.IsEffect(CAbilityDesc.EffectType.Attribute))
        {
            PreviousMaxHP = Dot.m_Target.m_MaxHp;
            PreviousMaxMana = Dot.m_Target.m_MaxMana;
            PreviousHP = Dot.m_Target.m_Hp;
            PreviousMana = Dot.m_Target.m_Mana;
        }

        AddEnd(Dot);

        if (Dot.m_Target.afr == CEntity.T.c)
        {
            (Dot.m_Target as CToon).CalculateAllAttribute();
        }

        // Handle max effect change
        Dot.HandleHpManaBonus(PreviousMaxHP, PreviousMaxMana, PreviousHP, PreviousMana);
    }

    internal void Process()
    {
        CDot Dot = m_First as CDot;
        while (Dot != null)
        {
            // Taken before handling because Finish unlinks the current dot.
            CDot Next = Dot.m_Next as CDot;

            if (Dot.m_Target.m_Hp <= 0 || Dot.m_ManaCost < 0)
            {
                // Dead target or negative mana cost: finished without OnEnd or sound.
                Dot.Finish(false, false);
            }
            else if (Dot.m_Ability.Is(CAbilityDesc.CastFlags.NoDotHaste) && (m_Game.ale - Dot.m_Time) >= Dot.m_Ability.m_Ceiling * Dot.m_Haste * Dot.m_NbTick)
            {

                // Reached once a NoDotHaste dot's full span m_Ceiling * m_Haste * m_NbTick has
                // passed since m_Time, e.g. 2 * 1 * 5 = 10 units.
                if (Dot.Finish())
                    Dot.m_Target.PlaySound(B.K.g, Dot.m_Ability, Dot.m_Target);
            }
            else if (Dot.m_Ceiling > m_Game.ale)
            {
                // Do nothing
            }
            else
            {                
                // Reached only when m_Ceiling is at or before m_Game.ale, i.e. a tick is due.
                CCombatEvent Combat = null;                

                bool AddTick = true;

                // Friendly m_Heal abilities heal, others damage; a false return from DoDamage
                // leaves tick count and schedule unchanged, so the tick runs again next call.
                if (Dot.m_Ability.m_Heal != null)
                {
                    Combat = m_Game.NewCombatEvent(Dot.m_Owner, Dot.m_Target, Dot.m_Ability, Dot.m_Ability.m_School, null, B.K.G);
                    Combat.m_Axis = B.K.G;

                    if (Dot.m_Ability.m_Friendly)
                        Combat.DoHealing(Dot.GetDamage(), Dot.m_Attribute, Dot.m_CritChance, -1, Dot);
                    else
                        AddTick = Combat.DoDamage(Dot.GetDamage(), Dot.m_Attribute, Dot.m_CritChance, -1, Dot);
                }
                else
                {
                    // A toon owner hitting a CEntity.T.C target adds threat on every tick but the
                    // last.
                    Dot.m_Ability.ApplyEffects(CTalentDesc.v.D, false, Dot.m_Owner as CAncestor, Dot.m_Target);

                    var args = Dot.m_Variables;
                    CAbilityDesc.ApplyAllEffects(CTalentDesc.v.D, Dot.m_Owner as CAncestor, Dot.m_Ability, Dot.m_Target, null, B.j.e, Variables: args);

                    if (
                        (Dot.m_Tick < Dot.m_NbTick - 1)
                        && (Dot.m_Owner != null) && (Dot.m_Owner.afr == CEntity.T.c)
                        && (Dot.m_Target.afr == CEntity.T.C)
                    )
                    {
                        CToon Toon = Dot.m_Owner as CToon;
                        // Example: 0.1 * threat attribute 2 * ability threat 10 * 3 stacks = 6
                        // threat.
                        float ThreatFactor = 0.1f * Mathf.Max(Toon.GetAttribute(CToo.COdds.m_AttackThreat), Toon.GetAttribute( CToo.COdds.m_AttackThreatP ));
                        (Dot.m_Target as CMob).Threat(Toon, ThreatFactor * Dot.m_Ability.m_Threat.GetValue() * Dot.m_NbStack);
                    }
                }

                bool OnEnd = false;

                if (AddTick)
                {
                    // Incremented first, so with 5 ticks the fifth finishes the dot; NoDotHaste
                    // dots only reschedule here.
                    if ((Dot.m_Tick += 1) >= Dot.m_NbTick && !Dot.m_Ability.Is(CAbilityDesc.CastFlags.NoDotHaste))
                    {
                        OnEnd = Dot.Finish();
                    }
                    else
                        Dot.m_Ceiling += Dot.m_Ability.m_Ceiling * Dot.m_Haste;
                }

                // The ending sound plays only when OnEnd ran.
                Dot.m_Target.PlaySound((OnEnd ? B.K.g : B.K.G), Dot.m_Ability, Dot.m_Target);
            }

            Dot = Next;
        }        
    }    
}
