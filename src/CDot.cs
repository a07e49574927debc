/*
 * Holds one ticking ability effect in a chained list: who cast it, who carries it, the ability,
 * its tick schedule and the variables used to evaluate damage. It is built from a save stream,
 * from a cast, or from a level list; the last two share BaseInit, which fills timing, haste, tick
 * count and mana cost. CDotList.Process drives ticks through m_Ceiling and m_Tick and calls
 * Finish, which marks the dot with a negative m_Time, unlinks it through Remove and runs the end
 * handling. Save and the loading constructor must keep their field order in step.
 */
using UnityEngine;
using System.Collections.Generic;

class CDot : CChainElement    
{
    /// <summary>
    /// Shared by all instances; must be set before any dot is created, loaded, ticked or finished.
    /// </summary>
    internal static CGame m_Game;

    internal CEntity m_Owner;            // Owner of the dot
    internal CAncestor m_Target;         // Who gets the dot
    internal CAbilityDesc m_Ability;       // Ability causing the dot
    internal double m_Ceiling;            // Next tick time
    /// <summary>
    /// Also the finished flag: Finish sets it to -1 and Finished tests for a negative value.
    /// </summary>
    internal double m_Time;               // Timer
    /// <summary>
    /// Counts up from 0; GetDamage uses (m_Tick + 1) / m_NbTick as the Time variable.
    /// </summary>
    internal int m_Tick;                 // Tick counter
    internal int m_NbTick;               // Total nb of ticks
    internal int m_NbStack;              // Nb of application stack
    internal int m_Level;                // Level being applied
    /// <summary>
    /// A negative value makes CDotList.Process finish the dot without OnEnd.
    /// </summary>
    internal int m_ManaCost;             // Mana tick cost of the parent effect
    internal float m_Attribute;          // Actual attribute applied for damage calculation
    /// <summary>
    /// Multiplies the tick interval: m_Ceiling advances by m_Ability.m_Ceiling * m_Haste, so a
    /// larger value means slower ticks.
    /// </summary>
    internal float m_Haste;              // Speed up of dot timer
    internal float m_CritChance;         // Chance to crit
    internal float m_Value;
    internal Dictionary<string, double> m_Variables;    //List of special variables needed     
    /// <summary>
    /// Taken from CAbilityDesc.k_LastFx and then cleared there, so no second dot claims the same
    /// object.
    /// </summary>
    internal GameObject m_Fx;            // Fx bound to the dot if in its list
    internal int m_ParentManaCost;
    internal double m_SpecialHalfLife;   // Half-life kept when the dot is refreshed (CGame.StartDot)
    internal int m_DotOverrideTime;      // Override time handed over from CAncestor.m_DotOverrideTime
    internal int m_GainStack;            // Gained stacks, carried over by AddCharge abilities

    // The other names of these members, as CAbilityDesc and the game files use them. (m_Time has
    // none here: its other name, a, is taken by the chain link of CChainElement.)
    internal CEntity aeo { get { return m_Owner; } set { m_Owner = value; } }
    internal CAncestor aep { get { return m_Target; } set { m_Target = value; } }
    internal CAbilityDesc aeq { get { return m_Ability; } set { m_Ability = value; } }
    internal double aer { get { return m_Ceiling; } set { m_Ceiling = value; } }
    internal int aes { get { return m_Tick; } set { m_Tick = value; } }
    internal int aet { get { return m_NbTick; } set { m_NbTick = value; } }
    internal int B { get { return m_NbStack; } set { m_NbStack = value; } }
    internal float aew { get { return m_Haste; } set { m_Haste = value; } }
    internal float aex { get { return m_CritChance; } set { m_CritChance = value; } }
    internal int C { get { return (int)m_Value; } set { m_Value = value; } }  // absorb left, jump count; -1 = dispelled
    internal Dictionary<string, double> aey { get { return m_Variables; } set { m_Variables = value; } }

    // From Save
    internal CDot(CTooFile Fp, CToon Target)
    {
        // Reads in exactly the order Save writes; any change must be mirrored in Save.
        int IdOwn = Fp.ReadInt();
        int IdTarget = Fp.ReadInt();        

        m_Owner = m_Game.FindEntity(IdOwn, CEntity.T.Level);
        var Ancestor = m_Game.FindEntity(IdTarget, CEntity.T.b);

        m_Target = Ancestor as CAncestor;

        // Falls back to the list's carrier when the saved id does not resolve to an ancestor.
        if (m_Target == null)
            m_Target = Target;

        int Index = Fp.ReadInt();
        string Name = Fp.ReadString();

        // The saved index is used only if it is in range and still names the same ability;
        // otherwise the ability is looked up by name.
        if (Index >= CGame.ajd.Abilities.Length || Name != CGame.ajd.Abilities[Index].m_Name)
        {
            m_Ability = CGame.ajd.GetAbility(Name, "Loading Dot", false);
        }
        else
        {
            m_Ability = CGame.ajd.Abilities[Index];
        }

        // Timers are restored as saved, not rebased to the current clock.
        m_Ceiling = Fp.ReadDouble();
        m_Time = Fp.ReadDouble();
        m_Tick = Fp.ReadInt();
        m_NbTick = Fp.ReadInt();
        m_NbStack = Fp.ReadInt();        
        m_Attribute = Fp.ReadFloat();
        m_CritChance = Fp.ReadFloat();
        m_Haste = Fp.ReadFloat();

        m_Level = Fp.ReadInt();
        m_ManaCost = Fp.ReadInt();
        m_Value = Fp.ReadFloat();
        m_ParentManaCost = Fp.ReadInt();

        m_Variables = CGame.LoadDic(Fp);

        // Hack, set light when the game is opened
        if (m_Ability.IsEffect(CAbilityDesc.EffectType.Light) && (m_Target.afr == CEntity.T.c))
            m_Game.ako.SetLight(true);

        // Position and rotation are read whenever the flag is set, even if no fx is respawned, so
        // the stream stays aligned.
        if (Fp.ReadBool())
        {
            Vector3 Pos = Fp.ReadVector3();
            Quaternion Rot = Fp.ReadQuaternion();

            if (m_Ability.m_SpawnFx)
            {
                CAncestor Owner = m_Owner as CAncestor;
                if (Owner != null)
                {
                    // SpawnFx leaves its object in CAbilityDesc.k_LastFx, which is claimed and
                    // cleared here.
                    Owner.SpawnFx(m_Ability, m_Target, true);

                    m_Fx = CAbilityDesc.k_LastFx;
                    CAbilityDesc.k_LastFx = null;

                    if (m_Fx != null)
                    {
                        m_Fx.transform.position = Pos;
                        m_Fx.transform.rotation = Rot;
                    }
                }
            }
        }
    }

    // From Spell
    internal CDot(CEntity Owner, CAncestor Target, CAbilityDesc Ab, double CurrentTime, int NbStack, Dictionary<string, double> Variables = null, float CritChance = 0)
    {
        // Owners whose afr is CEntity.T.b or above are treated as ancestors: GetDotDamage runs
        // with their stack count and their variables are copied. Otherwise the passed dictionary
        // is copied, so later changes to the source do not reach the dot.
        if (Owner != null && Owner.afr >= CEntity.T.b)
        {
            var Ancestor = Owner as CAncestor;
            Ab.GetDotDamage(Ancestor, NbStack);
            m_Variables = new Dictionary<string, double>(Ancestor.GetVariables());
        }
        else if (Variables != null)
        {
            m_Variables = new Dictionary<string, double>(Variables);
        }

        // BaseInit must run before NbTick is stored because it computes m_NbTick, reading
        // m_Variables for ownerless dots.
        BaseInit(Owner, Target, Ab, CurrentTime, NbStack, CritChance);

        m_Variables["NbTick"] = m_NbTick;
        m_Variables["NbStack"] = m_NbStack;
    }

    // From List (GameDesc)
    internal CDot(int Level, int GenLevel, CAncestor Target, CAbilityDesc Ab, double CurrentTime)
    {
        // The ability builds the variables from Level and GenLevel before BaseInit, which needs
        // them for an ownerless tick count.
        m_Variables = Ab.GetDotVariable(Level, m_NbStack, GenLevel);
        BaseInit(null, Target, Ab, CurrentTime, 1);

        // m_Level is set only here; the spell constructor leaves it 0.
        m_Level = Level;        
        m_Variables["NbTick"] = m_NbTick;
        m_Variables["NbStack"] = m_NbStack;        
    }

    internal void Save(CTooFile Fp)
    {
        // -1 marks a missing owner; index and name are both written so loading can detect an
        // ability that moved.
        Fp.WriteInt(m_Owner != null ? m_Owner.Num : -1);
        Fp.WriteInt(m_Target.Num);
        Fp.WriteInt(m_Ability.m_Index);
        Fp.WriteString(m_Ability.m_Name);
        Fp.WriteDouble(m_Ceiling);
        Fp.WriteDouble(m_Time);
        Fp.WriteInt(m_Tick);
        Fp.WriteInt(m_NbTick);
        Fp.WriteInt(m_NbStack);        
        Fp.WriteFloat(m_Attribute);            
        Fp.WriteFloat(m_CritChance);
        Fp.WriteFloat(m_Haste);
        Fp.WriteInt(m_Level);
        Fp.WriteInt(m_ManaCost);
        Fp.WriteFloat(m_Value);
        Fp.WriteInt(m_ParentManaCost);

        CGame.WriteDic(Fp, m_Variables);

        Fp.WriteBool(m_Fx != null);

        if (m_Fx != null)
        {
            Fp.Write(m_Fx.transform.position);
            Fp.Write(m_Fx.transform.rotation);
        }
    }

    public override string ToString()
    {
        return m_Ability != null ? m_Ability.m_Name : "<NoAbility>";
    }

    // Base init for spell
    void BaseInit(CEntity Owner, CAncestor Target, CAbilityDesc Ab, double CurrentTime, int NbStack = 1, float CritChance = 0.0f)
    {
        // For OnlyOne abilities, an existing carrier found for this ability and owner is finished
        // without OnEnd or dispel before this one takes over.
        if ( Ab.Is(CAbilityDesc.CastFlags.OnlyOne))
        {
            CDot Found = m_Game.FindAbilityCarrier(Ab, Owner);
            if (Found != null)
                Found.Finish(false, false);
        }

        m_Owner = Owner;
        m_Target = Target;
        m_Ability = Ab;
        m_Time = CurrentTime;
        m_NbStack = NbStack;
        // With haste 1 the first tick comes one ability interval after CurrentTime.
        m_Haste = 1.0f;
        m_CritChance = CritChance;

        if ((m_Owner != null) && (m_Owner.afr >= CEntity.T.b))
        {
            CAncestor Ancestor = m_Owner as CAncestor;
            // An ancestor owner's damage attribute is read now; later changes to it do not reach
            // this dot.
            m_Attribute = Ancestor.GetAttribute(CToo.COdds.m_MaxDamage);

            if (!Ab.Is(CAbilityDesc.CastFlags.NoDotHaste) && ((Ab.m_Effect != null) || (Ab.m_Heal != null)))
                m_Haste = Ancestor.GetHaste();

            // A stun sets the target's m_Wait state only when Interrupt(false) returns true.
            if (Ab.IsEffect(CAbilityDesc.EffectType.Stun) && Target.Interrupt(false))
                Target.Set(CAncestor.U.m_Wait);
        }
        else
        {
            m_Attribute = 1.5f; //normal
        }

        if ((m_Owner != null) && (m_Owner.afr >= CEntity.T.b))
        {
            // For ancestor owners the tick count and a haste rescale come from CAbilityDesc's
            // static Get and GetInt. Example: a value of 2 with m_Ceiling 1 turns haste 1 into 2,
            // doubling the interval.
            m_NbTick = CAbilityDesc.GetInt(global::B.P.b);
            m_Haste *= CAbilityDesc.Get(global::B.P.B) / Ab.m_Ceiling;
        }
        else
        {
            m_NbTick = Mathf.RoundToInt((float)Ab.GetNbDotTick(m_Variables));
        }

        // Example: m_Ceiling 2 and haste 1.5 put the first tick 3 time units after CurrentTime.
        m_Ceiling = CurrentTime + (Ab.m_Ceiling * m_Haste);

        if (Ab.IsEffect(CAbilityDesc.EffectType.Light) && (Target.afr == CEntity.T.c))
            m_Game.ako.SetLight(true);

        // Claims whatever the last spawn left in k_LastFx, possibly null, and clears it.
        m_Fx = CAbilityDesc.k_LastFx;
        CAbilityDesc.k_LastFx = null;

        // Only the first ManaUse or Stun effect with a positive mana tick sets m_ManaCost,
        // randomised by GetDualRand over m_RandomRange and rounded; e.g. 10 with a roll of 0.1
        // gives 11.
        for ( int i = 0 ; i < Ab.m_Effects.Length; ++i )
        {
            if (Ab.m_Effects[i].m_Kind == CAbilityDesc.EffectType.ManaUse || Ab.m_Effects[i].m_Kind == CAbilityDesc.EffectType.Stun)
            {
                if (Ab.m_Effects[i].m_ManaTick != null && Owner != null)
                {
                    float ManaCost = Owner.Eval(Ab.m_Effects[i].m_ManaTick);

                    if (ManaCost > 0)
                    {
                        ManaCost *= 1 + CGame.GetDualRand(Ab.m_RandomRange);
                        m_ManaCost = Mathf.RoundToInt(ManaCost);
                        break;
                    }
                }
            }
        }
    }

    internal float GetDamage()
    {
        // Example: tick index 2 of 5 sets Time to 0.6; with m_NbTick 0 the previous Time stays.
        if (m_NbTick > 0)
            m_Variables["Time"] = (m_Tick + 1) / (float)m_NbTick;

        return m_Ability.GetDotDamage(m_Variables);
    }

    internal float GetExactTime()
    {
        // Result is the time elapsed since m_Time in tick intervals, so 1.0 means one interval has
        // passed.
        float TimeMax = m_Ability.m_Ceiling * m_Haste;

        return (float)(m_Game.ale - m_Time) / TimeMax;
    }

    internal bool Finished()
    {
        return( m_Time < 0 );
    }

    internal CDotList Remove()
    {
        CDotList List;
        // Toon targets keep dots in their own m_Effects and get their attributes recomputed; other
        // targets use m_Game.amf. The list is returned for Finish to scan.
        if (m_Target.afr == CEntity.T.c)
        {
            CToon Toon = m_Target as CToon;
            List = Toon.m_Effects;
            List.Remove(this);
            Toon.CalculateAllAttribute();
        }
        else
        {
            List = m_Game.amf;
            List.Remove(this);
        }

        return List;
    }

    internal bool Finish(bool ApplyOnEnd = true, bool Dispelled = false)
    {
        // Returns false at once if already finished; otherwise returns true only when OnEnd ran.
        if (Finished())
            return false;

        // Marked before any handling, so reaching Finish again for this dot during the steps below
        // returns at once.
        m_Time = -1;

        // Keep previous HP/Mana for potential max hp/mana modification (see HandleHpManaBonus)
        int PreviousMaxHP = 0;
        int PreviousMaxMana = 0;
        int PreviousHP = 0;
        int PreviousMana = 0;
        // HP and mana are captured before Remove, because Remove recomputes a toon's attributes.
        if (m_Ability.IsEffect(CAbilityDesc.EffectType.Attribute))
        {
            PreviousMaxHP = m_Target.m_MaxHp;
            PreviousMaxMana = m_Target.m_MaxMana;
            PreviousHP = m_Target.m_Hp;
            PreviousMana = m_Target.m_Mana;
        }

        CDotList Parent = Remove();

        // Handle max effect change
        HandleHpManaBonus(PreviousMaxHP, PreviousMaxMana, PreviousHP, PreviousMana);

        // m_Wait is cleared only when no other stun dot for the same target remains in the list it
        // left.
        if (m_Ability.IsEffect(CAbilityDesc.EffectType.Stun))
        {
            CDot Dot = Parent.m_First as CDot;

            while (Dot != null)
            {
                if (Dot.m_Target == m_Target && Dot.m_Ability.IsEffect(CAbilityDesc.EffectType.Stun))
                    break;

                Dot = Dot.m_Next as CDot;
            }
            if (Dot == null)
                m_Target.Clear(CAncestor.U.m_Wait);
        }

        bool OnEnd = false;

        if (ApplyOnEnd)
        {
            // Add the cost of the parent (if any) to OnEnd evaluation
            CAncestor AncestorOwner = m_Owner as CAncestor;
            // ParentManaCost is set on an ancestor owner before OnEnd so the end effects can read
            // it.
            if (AncestorOwner != null)
            {
                AncestorOwner.SetVar("ParentManaCost", m_ParentManaCost);
            }

            m_Ability.OnEnd(m_Owner, m_Target, m_Level, m_NbStack, m_Variables);
            OnEnd = true;
        }

        if (m_Ability.IsEffect(CAbilityDesc.EffectType.Light) && (m_Target.afr == CEntity.T.c))
        {
            bool Found = false;

            // Ambient light is restored only when no toon in m_Game.ako.bvt still carries a light
            // dot.
            foreach (CToon Toon in m_Game.ako.bvt)
            {
                CDot Ab = Toon.m_Effects.m_First as CDot;
                while( Ab != null)
                {
                    if ( Ab.m_Ability.IsEffect( CAbilityDesc.EffectType.Light ) )
                    {
                        Found = true;
                        break;
                    }
                    Ab = Ab.m_Next as CDot;
                }
                if (Found)
                    break;
            }

            if (!Found)
                m_Game.ako.SetAmbientLight();
        }

        // Fx handling
        if (m_Fx != null)
        {
            // Emission stops now and the fx is deleted after the longest start lifetime, e.g. 1.2
            // for particles of 0.5 and 1.2; each light gets a CLightExplosion with the same drop
            // time.
            ParticleSystem[] parts = m_Fx.GetComponentsInChildren<ParticleSystem>();
            float DropTime = 0.0f;
            foreach (ParticleSystem p in parts)
            {
                p.enableEmission = false;
                DropTime = Mathf.Max(DropTime, p.startLifetime);
            }

            // Special handling for light.
            Light[] lights = m_Fx.GetComponentsInChildren<Light>();
            foreach (Light light in lights)
            {
                var lightexpl = light.gameObject.AddComponent<CLightExplosion>();
                lightexpl.SetDropRate(DropTime);
            }

            CGame.Delete(m_Fx, DropTime);
        }

        if (Dispelled)
        {
            var args = m_Variables;
            // A dispel applies the ability's CTalentDesc.v.f effects with the dot's variables.
            CAbilityDesc.ApplyAllEffects(CTalentDesc.v.f, m_Owner as CAncestor, m_Ability, m_Target, null, m_Ability.m_School, Variables: args);
        }

        return OnEnd;
    }

    /// <summary>
    /// For each MaxHp or MaxMana modifier in an Attribute effect, shifts current HP or mana by how
    /// far the maximum moved. Example: max 100→120 with 80 HP gives 100. A living target keeps at
    /// least 1 HP, a dead one is set to 0, and mana is floored at 0. GetAttribute must already
    /// reflect the change.
    /// </summary>
    internal void HandleHpManaBonus(int PreviousMaxHP, int PreviousMaxMana, int PreviousHP, int PreviousMana)
    {
        // Is there a HpManaBonus effect within this ability?
        foreach (var Effect in m_Ability.m_Effects)
        {
            if (Effect.m_Kind == CAbilityDesc.EffectType.Attribute)
            {
                // There is a MaxHp,MaxMana or both modification
                foreach (var Modifier in Effect.m_Modifiers)
                {
                    // Try modifying MaxHP/Mana
                    if (Modifier.m_Attribute == (int)CToo.COdds.m_MaxHp || Modifier.m_Attribute == (int)CToo.COdds.m_MaxMana)
                    {
                        // Get new max
                        int NewMax = (int)m_Target.GetAttribute((CToo.COdds)Modifier.m_Attribute);

                        // Calculate Bonus from this modification
                        if (Modifier.m_Attribute == (int)CToo.COdds.m_MaxHp)
                        {
                            // Difference between the recomputed maximum and the value captured
                            // before the change.
                            NewMax -= PreviousMaxHP;
                        }
                        else if (Modifier.m_Attribute == (int)CToo.COdds.m_MaxMana)
                        {
                            NewMax -= PreviousMaxMana;
                        }

                        // Do nothing if there is no change
                        if (NewMax != 0)
                        {
                            // Apply the change
                            if (Modifier.m_Attribute == (int)CToo.COdds.m_MaxHp)
                            {
                                if (PreviousHP > 0)
                                {
                                    m_Target.m_Hp = Mathf.Max(1, PreviousHP + NewMax);
                                }
                                else
                                {
                                    m_Target.m_Hp = 0; //dead
                                }
                            }
                            else if (Modifier.m_Attribute == (int)CToo.COdds.m_MaxMana)
                            {
                                m_Target.m_Mana = Mathf.Max(0, PreviousMana + NewMax);
                            }
                        }
                    }
                }
            }
        }
    }
}
