using UnityEngine;
using System.Collections;



// ================================================================================================
/// <summary> Mob (monster) object that is either "aggroing" a toon, wandering around, guarding or attacking it's target. </summary>
// ================================================================================================
internal class CMob : CAncestor
{
    internal static int Spare;

    internal CMobDesc brb;                                 // Cached reference to the mob's description
    internal double[] CoolDowns;                            // An array holding the time each ability is available again
    internal CToon Aggressor;                               // Our current target
    internal CToon TopThreat;                               // Toon with the highest threat
    internal CMobGroup MobGroup;                            // Cached reference to the mob's groupList
    internal float[] Threats;                               // An array holding the threat of each toon
    internal double TargetTime;                             // Time the aggroing toon is selected
    internal float GoalRotation;                            // Goal rotation
    internal float Rotation;                                // Actual rotation
    internal float FlyHeight;                               // Current floor height of the mob, moved toward GoalFlyHeight
    internal float GoalFlyHeight;                           // Goal floor height of the mob to come to
    internal float C;
    internal float WaitBeforeMove;                          // Delay before the mob moves
    internal CMob.IMobAnimator AnimCtrl;                    // Cached reference to the mob's animator
    internal CMobDesc.AnimType CurAnim;                            // Current animation
    internal CChainList brm;                           // Chain list of loot items to drop when this mob dies

    // ----------------------------------------------------------------------------------------------
    /// <summary> Empty constructor </summary>
    // ----------------------------------------------------------------------------------------------
    internal CMob()
    {
    }

    // ----------------------------------------------------------------------------------------------
    /// <summary> Create a new mob from scratch </summary>
    // ----------------------------------------------------------------------------------------------
    internal CMob(CMobGroup Group, int NumDb, int Level, CLevel.m Cell, b.v Dir, b.W Corner, bool Finalize = true)
    {
        Init(Group, NumDb, Level, Cell, Dir, Corner, Finalize);
    }

    // ----------------------------------------------------------------------------------------------
    /// <summary> Create a copy of a mob, notably used for mob descriptors </summary>
    // ----------------------------------------------------------------------------------------------
    internal CMob(CMob Src, CMobGroup Group)
    {
        afs = Src.afs;
        aft = Src.aft;
        ((CEntity)this).B = ((CEntity)Src).B;
        brb = Src.brb;

        // Each loot entry is copied, so the copy and the source never share CLoot objects.
        if (Src.brm != null)
        {
            brm = new CChainList();
            foreach (CLoot Loot in Src.brm)
                brm.Add(new CLoot(Loot));
        }
        else
        {
            brm = null;
        }
    }


    // Layer of the renderers affected by the dying shader
    internal static int DyingLayer = 0;
    internal static int m_Layer;                 // Mob layer
    internal static int m_LayerMask;             // Layer mask of the mob layer

    // ----------------------------------------------------------------------------------------------
    /// <summary> Get the current time of the current animation </summary>
    // ----------------------------------------------------------------------------------------------
    internal void GetAnimState(out float Time, out float Length)
    {
        AnimCtrl.GetState(this, out Time, out Length);
    }

    // ----------------------------------------------------------------------------------------------
    /// <summary> Request a different built-in animation and wrap-mode. Set the current time if Time > 0 </summary>
    // ----------------------------------------------------------------------------------------------
    internal void PlayAnim(CMobDesc.AnimType Anim, float Time = 0f)
    {
        // Looping clips are only suppressed when the cell has flag b and not C. CurAnim is still
        // updated, so the state stays consistent if the clip is replayed later.
        if (CMobDesc.bsb[(int)Anim] != WrapMode.Loop || MobGroup.asr == null || MobGroup.asr.Is(CLevel.m.N.C) || !MobGroup.asr.Is(CLevel.m.N.b))
            AnimCtrl.Play(Anim, this, Time);
        CurAnim = Anim;
    }

    // ----------------------------------------------------------------------------------------------
    /// <summary> Play immediately an animation </summary>
    // ----------------------------------------------------------------------------------------------
    internal void PlayAnimDirect(CMobDesc.AnimType Anim, float NormalizedTime = float.NegativeInfinity)
    {
        AnimCtrl.PlayDirect(Anim, this, NormalizedTime);
        CurAnim = Anim;
    }

    // ----------------------------------------------------------------------------------------------
    /// <summary> Is the animation "Anim" considered playing for the mob? </summary>
    // ----------------------------------------------------------------------------------------------
    internal bool IsAnimPlaying(CMobDesc.AnimType Anim, bool ExcludeFadingOut = false)
    {
        return AnimCtrl.IsPlaying(Anim, this, ExcludeFadingOut);
    }

    // ----------------------------------------------------------------------------------------------
    /// <summary> Check if mob is walking or running </summary>
    // ----------------------------------------------------------------------------------------------
    internal bool IsMoving()
    {
        // Relies on the walking and running clips being contiguous in CMobDesc.AnimType from Run to TurnRight.
        return CurAnim >= CMobDesc.AnimType.Run && CurAnim <= CMobDesc.AnimType.TurnRight;
    }

    // New convenient names

    internal float m_DelayToDeath { set { Threats[0] = value; } get { return Threats[0]; } }
    /// <summary>
    /// m_DelayToDeath and m_HeightInCellOnDeath share Threats[0] and Threats[1], so they are only
    /// meaningful once the mob has died and stops adding threat. Killed overwrites Threats[1], and
    /// Save writes these slots out with the rest of Threats.
    /// </summary>
    internal float m_HeightInCellOnDeath { set { Threats[1] = value; } get { return Threats[1]; } }
    /// <summary>
    /// m_DeathFxCreation shares abp with the value Init fills from m_MaxMana and ApplyDamage lowers
    /// for mana damage. After Dying, abp holds a death-fx state and no longer holds mana.
    /// </summary>
    internal a.V m_DeathFxCreation { set { abp = (int)value; } get { return (a.V)abp; } }

    private enum Reserved : int
    {
        Value = 4,
    }

    // ----------------------------------------------------------------------------------------------
    /// <summary> </summary>
    // ----------------------------------------------------------------------------------------------
    public override string ToString()
    {
        return brb.bsl + '°' + ((CEntity)this).B;
    }

    // ----------------------------------------------------------------------------------------------
    /// <summary> Save a full mob state to a quick in-ram file </summary>
    // ----------------------------------------------------------------------------------------------
    internal override void Save(CTooFile Fp)
    {
        // Do not save "just about to die" mobs, unless instruct to create fx on death
        bool IsDead = this.IsDead() && m_DeathFxCreation != global::a.V.A;
        // The write order here must match Load field by field. A dead mob whose m_DeathFxCreation
        // is still a.V.A (set in Dying, not yet through Dead) is saved as not dead.
        Fp.WriteBool(IsDead);
        if (IsDead)
            Fp.WriteFloat(0f);

        Fp.WriteShort((short)brb.bsp);
        Fp.WriteShort((short)CoolDowns.Length);
        for (int i = 0; i < CoolDowns.Length; i++)
            Fp.WriteDouble(CoolDowns[i]);

        // -1 marks no target or top threat.
        Fp.WriteInt(Aggressor != null ? Aggressor.cij : -1);
        Fp.WriteInt(TopThreat != null ? TopThreat.cij : -1);
        // Threats always has 4 entries, so no count is written. Load reads the same fixed length.
        for (int i = 0; i < Threats.Length; i++)
            Fp.WriteFloat(Threats[i]);
        Fp.WriteDouble(TargetTime);
        Fp.WriteFloat(GoalRotation);
        Fp.WriteFloat(Rotation);
        Fp.WriteFloat(FlyHeight);
        Fp.WriteFloat(GoalFlyHeight);
        // Stored as a byte, so CMobDesc.AnimType must stay under 256 values.
        Fp.WriteByte((byte)CurAnim);

        Fp.WriteBool(AnimCtrl != null);
        if (AnimCtrl != null)
            AnimCtrl.Save(Fp);

        // The loot count is 0 when there is no list.
        Fp.WriteShort((short)(brm != null ? brm.acv : 0));
        if (brm != null && brm.acv > 0)
            foreach (CLoot Loot in brm)
                Loot.Save(Fp);

        Fp.WriteFloat(C);
        Fp.WriteFloat(WaitBeforeMove);

        // Kept so the layout matches Load, which reads and discards it.
        Fp.WriteInt(0);    // Not in use anymore

        // Base chain elements
        base.Save(Fp);
    }

    // ----------------------------------------------------------------------------------------------
    /// <summary> Load mob from file </summary>
    // ----------------------------------------------------------------------------------------------
    internal override void Load(CTooFile Fp, CLevel.m Cell)
    {
        bool IsDead = Fp.ReadBool();
        float TimeLoot = 0f;
        if (IsDead)
            TimeLoot = Fp.ReadFloat();

        if (Cell != null)
            MobGroup = Cell.bdz;

        // Mobs sent across through GuId by the in build editor
        int mobIndex = Fp.ReadShort();
        // When aqe is set, the saved index is remapped through it before indexing aqz.
        brb = CGame.ajd.aqz[CEntity.A.aqe != null ? CEntity.A.aqe[mobIndex] : mobIndex];

        // Must run before AnimCtrl.Load, because AnimCtrl is assigned here. Dead mobs are created
        // non-selectable.
        Create3dObj(Cell, !IsDead);

        // Needs Desc, so it must follow the line above.
        ArraysInit();
        int Length = Fp.ReadShort();
        // Reads every saved cooldown and keeps as many as the current descriptor holds.
        for (int i = 0; i < Length; i++)
        {
            double CoolDown = Fp.ReadDouble();
            if (i < CoolDowns.Length)
                CoolDowns[i] = CoolDown;
        }

        Aggressor = CEntity.A.GetToon(Fp.ReadInt());
        TopThreat = CEntity.A.GetToon(Fp.ReadInt());
        for (int i = 0; i < Threats.Length; i++)
            Threats[i] = Fp.ReadFloat();
        TargetTime = Fp.ReadDouble();
        GoalRotation = Fp.ReadFloat();
        Rotation = Fp.ReadFloat();
        FlyHeight = Fp.ReadFloat();
        GoalFlyHeight = Fp.ReadFloat();
        CurAnim = (CMobDesc.AnimType)Fp.ReadByte();

        // The animator reports how many clips it restored, or 0 when none were saved.
        int LegAnim;
        if (Fp.ReadBool())
            LegAnim = AnimCtrl.Load(Fp, this);
        else
            LegAnim = 0;

        Length = Fp.ReadShort();
        if (Length > 0)
        {
            brm = new CChainList();
            for (int i = 0; i < Length; i++)
                brm.Add(new CLoot(Fp));
        }

        C = Fp.ReadFloat();
        WaitBeforeMove = Fp.ReadFloat();

        Fp.ReadInt();     // Not in use anymore

        // Base chain elements
        base.Load(Fp, Cell);

        // If nothing restored the death clip, a dead mob jumps to its end (normalized 1) and a
        // living one replays it.
        if (LegAnim == 0 && CurAnim == CMobDesc.AnimType.Die)
        { if (IsDead) PlayAnimDirect(CMobDesc.AnimType.Die, 1f); else PlayAnim(CMobDesc.AnimType.Die); }

        if (IsDead)
            Dead();

        BaseInit();
    }

    // ----------------------------------------------------------------------------------------------
    /// <summary> Init a mob from scratch </summary>
    // ----------------------------------------------------------------------------------------------
    internal void Init(CMobGroup Group, int NumDb, int Level, CLevel.m Cell, b.v Dir, b.W Corner, bool Finalize = true)
    {
        CGameDb Db = CGame.ajd;

        // Link to the group
        MobGroup = Group;

        // Our element type = mob
        afr = CEntity.T.C;

        // Store informations about the mob nature
        brb = Db.aqz[NumDb];

        // Get the mob level
        ((CEntity)this).B = Level;

        // Initial direction
        aft = Dir;

        // Calc mob position
        afs = Corner;

        // Allocate the arrays
        ArraysInit();

        BaseInit();

        // Set it alive
        abo = m_MaxHp;
        abp = m_MaxMana;
        // Hidden groups (state c, which IsVisible reports as not visible) start on clip J.
        CurAnim = MobGroup.buo == CMobGroup.e.c ? CMobDesc.AnimType.Sleep : CMobDesc.AnimType.Idle;
    }

    private void ArraysInit()
    {
        // CoolDowns is only allocated when the descriptor lists abilities. Otherwise it keeps its
        // previous value.
        if (brb.bug.Length > 0)
        {
            CoolDowns = new double[brb.bug.Length];
        }
        // Threat of each of the 4 toons of the party
        Threats = new float[4];
    }

    private void InitCoolDown()
    {
        if (brb.bug.Length > 0)
        {
            for (int i = 0; i < brb.bug.Length; i++)
            {
                // The first availability is the descriptor's bui offset from now. With bui 2 and
                // ale 100, the ability becomes available at 102.
                CoolDowns[i] = brb.bug[i].bui + CEntity.A.ale;
            }
        }
    }

    private void BaseInit()
    {
    }

    // ----------------------------------------------------------------------------------------------
    /// <summary> Spawn a mob onto the world by parenting the 3d object </summary>
    // ----------------------------------------------------------------------------------------------
    internal void Spawn()
    {
        Create3dObj(MobGroup.asr);

        if (MobGroup.asr.IsHidden())
            CLevel.m.DisplayToggle(false, afp, false);

        // NegativeInfinity leaves the start time to the animator.
        PlayAnimDirect(CurAnim, float.NegativeInfinity);
    }

    // ----------------------------------------------------------------------------------------------
    /// <summary> Actually create the 3d mob </summary>
    // ----------------------------------------------------------------------------------------------
    internal void Create3dObj(CLevel.m Cell, bool Selectable = true)
    {
        Set3dObj(brb.InstantiateObj(), Selectable);

        if (afp != null)
        {
            // Mecanim is preferred. The legacy Animation is used only when there is no Animator.
            // With neither, AnimCtrl keeps its previous value.
            Animator Ani = CMobDesc.GetAnimator(afp.gameObject);
            if (Ani == null)
            {
                Animation Ani2 = afp.GetComponentInChildren<Animation>();
                if (Ani2 != null)
                {
                    AnimCtrl = new LegacyInterface(Ani2);
                }
            }
            else
            {
                AnimCtrl = new Mecanim(Ani);
            }
        }

        if (Cell != null && Cell.bdm.bau != null)
            SetParent(Cell.bdm.bau);
    }

    // ----------------------------------------------------------------------------------------------
    /// <summary> </summary>
    // ----------------------------------------------------------------------------------------------
    internal void SetParent(GameObject Parent)
    {
        SetParent(Parent, Vector3.zero);
    }

    // ----------------------------------------------------------------------------------------------
    /// <summary> </summary>
    // ----------------------------------------------------------------------------------------------
    internal void SetParent(GameObject Parent, Vector3 BasePos)
    {
        // Recomputes afu before it is used as the local position.
        SetPosCorner(afs);
        // Parent first, so the rotation and position below are relative to it.
        afp.parent = Parent.transform;
        afp.localRotation = CLevel.GetRotation(aft);
        afp.localPosition = afu + BasePos;
    }

    ~CMob()
    {
    }

    // ----------------------------------------------------------------------------------------------
    /// <summary> Get the default height on flying mobs before analysis </summary>
    // ----------------------------------------------------------------------------------------------
    internal float GetDefaultFlyHeight()
    {
        // Only for btu descriptors. bsz 1 gives 1.0 and bsz 3 gives 0.
        if (brb.btu)
            return 1.5f - brb.bsz * 0.5f;
        return 0f;
    }

    /// <summary> Number of xp point given when this mob dies </summary>
    internal int GetXp()
    {
        return brb.GetXp(((CEntity)this).B);
    }

    // CAncestor

    internal override CGroup GetGroup()
    {
        return MobGroup;
    }

    internal override CAncestor GetTarget()
    {
        return Aggressor;
    }

    /// <summary> Return our own target if our current ability is self-casted, Aggressor otherwise. </summary>
    internal override CAncestor GetCurrentTarget()
    {
        // abt equal to A means no ability is active.
        return abt != CAncestor.t.A && brb.bug[(int)abt].A.m_SelfTarget
            ? (CAncestor)this : Aggressor;
    }

    internal override float GetHeight()
    {
        return brb.bsz;
    }

    internal override Vector3 GetPos(bool ExactHeight = false)
    {
        // Before the 3d object exists, the group position is used.
        if (afp == null)
            return MobGroup.ast;
        return base.GetPos(ExactHeight);
    }

    internal override Vector3 GetFirePos()
    {
        GameObject FxStart = CGame.FindInChildren(afp, "_FSP");
        if (FxStart != null)
            return FxStart.transform.position;
        if (!brb.btw)
        {
            Debug.LogWarning(brb.bsl + " has no _FSP (FireStartPoint)");
            // The warning is logged only once per descriptor.
            brb.btw = true;
        }
        return base.GetFirePos();
    }

    internal override bool Interrupt(bool NoAnim = false)
    {
        bool Flag = base.Interrupt(NoAnim);
        if (Flag && !NoAnim)
            PlayAnim(CMobDesc.AnimType.Hit);
        return Flag;
    }

    internal override CAbilityDesc GetAbility(CAncestor.t AbilityNum)
    {
        return brb.bug[(int)AbilityNum].A;
    }

    internal override int GetDeltaLevel(int OtherLevel)
    {
        // Descriptors of class n.C always report 3. Otherwise this is the level difference, so 12
        // against 10 gives 2.
        return brb.btr == CMobDesc.n.C ? 3 : ((CEntity)this).B - OtherLevel;
    }

    internal override float GetAttribute(B.i Att)
    {
        float Base = brb.bud[(int)Att] != null ? Eval(brb.bud[(int)Att]) : 0f;
        float BaseMod = 0f;

        // Loop into the dot list. Search for variables that modify this ability outcome
        CChainList Dots = CEntity.A.GetDotList(this);
        CDot Dot = Dots.A as CDot;
        while (Dot != null)
        {
            CAbilityDesc.EffectDesc[] Mods = Dot.aeq.m_Effects;
            for (int m = 0; m < Mods.Length; m++)
                if (Dot.aep == this && Mods[m].A == CAbilityDesc.R.B && Mods[m].Match((int)Att))
                {
                    // Each modifier receives the running total (Base + BaseMod) and the unmodified
                    // Base, and its result minus Base becomes the new BaseMod. Modifiers therefore
                    // chain in dot-list order. If the first turns 100 into 120, the next one sees
                    // 120.
                    BaseMod = Mods[m].ApplyModifier(Base + BaseMod, Base, Dot) - Base;
                }
            Dot = ((CChainElement)Dot).a as CDot;
        }

        Base += BaseMod;

        // Rating attributes are converted from percent using the mob's level after all modifiers
        // are applied.
        if (CClassDesc.IsRating(Att))
            return CClassDesc.GetRatingFromPercent(Att, Base, ((CEntity)this).B);
        return Base;
    }

    internal override float GetBaseAttribute(B.i Att)
    {
        return GetAttribute(Att);
    }

    internal override float GetAttributeRatio(B.i Att, int OtherLevel)
    {
        return CClassDesc.GetRatio(GetAttribute(Att), Att, OtherLevel);
    }

    internal override Vector3 GetStaticAttackPos()
    {
        return CEntity.afn.GetPosHeight(MobGroup.bum);
    }

    internal override bool CantStun()
    {
        return brb.bua;
    }

    internal void SetPosCorner(b.W Corner, bool KeepLocalY = false, float WaitBeforeMove = 0f)
    {
        afs = Corner;
        float OldLocalY = afu.y;

        // The offset is the corner direction × 0.7175 (2.87 × 0.25).
        afu = CLevel.GetDir(Corner) * 2.87f * 0.25f;
        if (KeepLocalY)
            afu.y = OldLocalY;
        else
            afu.y = MobGroup.GetRelativeHeightAndRotation(MobGroup.aso, afu, aft, out GoalFlyHeight, null, false) + GetDefaultFlyHeight();

        // Descriptors without bts always aim for height 0.
        if (!brb.bts)
            GoalFlyHeight = 0f;

        this.WaitBeforeMove = WaitBeforeMove;
    }

    // ----------------------------------------------------------------------------------------------
    /// <summary> Check if can be aggroed or fought </summary>
    // ----------------------------------------------------------------------------------------------
    internal bool IsVisible()
    {
        return MobGroup.buo != CMobGroup.e.c;
    }

    // ----------------------------------------------------------------------------------------------
    /// <summary> True if the mob would reward items when it dies </summary>
    // ----------------------------------------------------------------------------------------------
    internal bool HasLoot()
    {
        return brm != null && brm.acv > 0;
    }

    // ----------------------------------------------------------------------------------------------
    /// <summary> Apply damage from a caster to ourselves </summary>
    // ----------------------------------------------------------------------------------------------
    internal override bool ApplyDamage(CEntity Attacker, CAbilityDesc Ab, int Value, float ThreatScale = 1f, bool TargetMana = false, bool PushBack = false, bool Dot = false)
    {
        if (abo <= 0)
        {
            // Condition can occur for multiple hits etc.
            return false;
        }

        // Enqueue ourselves to current combat mode
        CToon Toon = Attacker as CToon;
        if (Toon != null)
        {
            // Every toon hit puts the group into combat, mana damage included.
            MobGroup.AttackedBy(Toon);
            if (!TargetMana)
                Toon.LogCombat(Value, CToon.H.A);
        }

        if (!TargetMana)
        {
            // Check if we still have enough health
            abo -= Value;
            if (abo <= 0)
            {
                // Only descriptors with bty, or a killing blow from an r.K ability, can die. Any
                // other mob is held at 1.
                if (brb.bty || Ab != null && Ab.Is(CAbilityDesc.r.K))
                {
                    if (Toon != null)
                    {
                        Toon.Increase(CToon.h.b, 1f);
                        CEntity.A.ako.Increase(CParty.Stat.Hit, 1f);

                        CAchievements.UnlockAchievement(global::B.l.A);
                        CAchievements.IncreaseStat(global::B.M.B, 1, true);

                        if (brb.btr >= CMobDesc.n.a && CEntity.A.ako.NbAlive == 1)
                        {
                            // The loop stops at the first living toon in bvt, so achievement F
                            // only looks at that one toon.
                            foreach (CToon Tojet in CEntity.A.ako.bvt) if (!Tojet.IsDead())
                                {
                                    if (Tojet.abo < 0.05f * Tojet.m_MaxHp)
                                        CAchievements.UnlockAchievement(global::B.l.F);
                                    break;
                                }
                        }
                    }
                    // The killing blow returns false and adds no threat.
                    Killed();
                    return false;
                }
                else
                {
                    abo = 1;
                }
            }

            if (PushBack)
            {
                // Hurt plays unless a cast is pending and within btf + 0.5 of abr, so it does not
                // cut the charge-up clip.
                if (abt == CAncestor.t.A || Is(CAncestor.U.A) || (CEntity.A.ale < abr - brb.btf[brb.bug[(int)abt].buh] - 0.5))
                    PlayAnim(CMobDesc.AnimType.Hit);
                PlaySound("Hurt");
            }
        }
        else
        {
            abp = Mathf.Max(0, abp-Value);
        }

        // Add threat from the attacker
        if (Toon != null)
            Threat(Toon, Mathf.Max(1, Value) * ThreatScale);

        return true;
    }

    // ----------------------------------------------------------------------------------------------
    /// <summary> Killswitch. Effectively make ourselves as dead and request next update to display us as dead </summary>
    // ----------------------------------------------------------------------------------------------
    internal void Killed(float Delay = 0f)
    {
        // Zeroed first, so further hits during the rest of the kill return false in ApplyDamage.
        abo = 0;
        if (CGuiSelectable.A == afv)
            CGuiSelectable.ClearSelection();
        (afv as CGuiSelectable).DetachIndicator(true);

        // We may no more act once we got killed, just lay down here
        if (Aggressor != null)
            Aggressor.cig.Remove(this);
        CEntity.A.ako.ClearTarget(this);

        // Stored before afu is changed below.
        m_HeightInCellOnDeath = afu.y;

        // Show it if it was hidden
        if (MobGroup.asr.IsHidden())
            CLevel.m.DisplayToggle(true, afp, false);
        MobGroup.Remove(this, false, true);

        //  Transform coordinates from child to parent
        afu += afp.position;
        afp.parent = null;

        // Will soon be dead
        CEntity.A.AddDying(this, Delay);
        // With a nonzero Delay, Dying is not called from here.
        if (Delay == 0f)
            Dying();
    }

    // ----------------------------------------------------------------------------------------------
    /// <summary> Called once hp reach 0 to spawn mob loot and give the xp </summary>
    // ----------------------------------------------------------------------------------------------
    internal void Dying(bool PlayDieAnim = true)
    {
        PlaySound("Die");
        // A marks "dying, not yet Dead". Dead then moves it to a.
        m_DeathFxCreation = global::a.V.A;
        if (PlayDieAnim)
            PlayAnim(CMobDesc.AnimType.Die);

        if (HasLoot())
        {
            CLoot Loot = brm.A as CLoot;
            while (Loot != null)
            {
                CItem Item = CItem.New(Loot.A, Loot.Level, Loot.Quality, Loot.SubId, MobGroup.aso.bej, MobGroup.aso.a, MobGroup.aso.B, MobGroup.asr, afs);
                Item.SetPosition(GetLootPos(), true);
                Loot = Loot.a as CLoot;
            }
        }

        // Xp is granted whether or not loot dropped.
        CEntity.A.ako.AddXp(GetXp(), brb.GetNameCode(), ((CEntity)this).B);
    }

    internal Vector3 GetLootPos()
    {
        Vector3 Point = afp.position - MobGroup.asr.bdm.bau.transform.position;
        // Loot floats above the death height by half the size, capped at 1.5, but never lower than
        // 0.5 above the floor. With death height 0 and bsz 2, y is 1.0. With bsz 5, y is 1.5.
        Point.y = Mathf.Max(m_HeightInCellOnDeath + Mathf.Min(brb.bsz * 0.5f, 1.5f), CEntity.afn.GetRelativeHeight(MobGroup.aso, afs) + 0.5f);
        return Point;
    }

    // ----------------------------------------------------------------------------------------------
    /// <summary> Set ourselves materials as dying with a dissolve shader </summary>
    // ----------------------------------------------------------------------------------------------
    internal Material[][] SetDyingShader()
    {
        Renderer[] Rend = afp.GetComponentsInChildren<Renderer>();
        // Skipped renderers leave a null entry, which SetDyingCoeff skips.
        Material[][] AllMat = new Material[Rend.Length][];
        for (int i = 0; i < Rend.Length; i++)
        {
            // Only block those on the base layer, that way we do not affect fx
            if (Rend[i].gameObject.layer != CMob.DyingLayer)
                continue;
            if (Rend[i].GetComponent<ParticleSystem>() != null)
                continue;

            // Renderer.materials instantiates per-renderer copies, so shared assets stay
            // untouched. AllMat[i] and Mat hold the same instances, so edits to Mat show in
            // AllMat.
            AllMat[i] = Rend[i].materials;
            Material[] Mat = Rend[i].materials;
            CAssert.Check(Rend[i].gameObject != CGame.ajd.UnderMouseMarker, string.Empty);

            for (int m = 0; m < Mat.Length; m++)
            {
                Mat[m].shader = CGame.m_DyingMaterial.shader;
                Mat[m].SetFloat("_DissolveEmissionThickness", CGame.m_DyingMaterial.GetFloat("_DissolveEmissionThickness"));
                Mat[m].SetTexture("_DissolveTex", CGame.m_DyingMaterial.GetTexture("_DissolveTex"));
                Texture2D Env = CMobDesc.bsj[(int)brb.btq];
                Mat[m].SetTexture("_BorderTex", Env != null ? Env : CGame.m_DyingMaterial.GetTexture("_BorderTex"));
                Mat[m].SetTextureScale("_BorderTex", CGame.m_DyingMaterial.GetTextureScale("_BorderTex"));
            }
        }

        // Coeff 0 maps to dissolve 1, so the mob starts fully visible.
        SetDyingCoeff(0f, AllMat);
        return AllMat;
    }

    // ----------------------------------------------------------------------------------------------
    /// <summary> Set dying animation state </summary>
    // ----------------------------------------------------------------------------------------------
    internal void SetDyingCoeff(float Coeff, Material[][] AllMat)
    {
        // -0.05 is an artifact for the dissolve shader to remove polygons that are dead
        Coeff = Mathf.Lerp(1f, -0.05f, Coeff);

        // Coeff 0 gives 1, 0.5 gives 0.475, and 1 gives -0.05. Only materials using the template's
        // shader are touched.
        for (int i = 0; i < AllMat.Length; i++)
        {
            Material[] Mat = AllMat[i];
            if (Mat == null)
                continue;

            for (int m = 0; m < Mat.Length; m++)
            {
                if (Mat[m].shader == CGame.m_DyingMaterial.shader)
                    Mat[m].SetFloat("_DissolvePower", Coeff);
            }
        }
    }

    // ----------------------------------------------------------------------------------------------
    /// <summary> Find all Mesh and SkinnedMesh renderer and hide them </summary>
    // ----------------------------------------------------------------------------------------------
    internal void HideMesh()
    {
        MeshRenderer[] Meshes = afp.GetComponentsInChildren<MeshRenderer>();
        foreach (MeshRenderer Render in Meshes)
            Render.enabled = false;

        SkinnedMeshRenderer[] Skins = afp.GetComponentsInChildren<SkinnedMeshRenderer>();
        foreach (SkinnedMeshRenderer Render in Skins)
            Render.enabled = false;
    }

    // ----------------------------------------------------------------------------------------------
    /// <summary> Set ourselves materials as dead </summary>
    // ----------------------------------------------------------------------------------------------
    internal override void Dead()
    {
        // A becomes a. B hides the meshes. Any other value is left as it is.
        if (m_DeathFxCreation == global::a.V.A)
            m_DeathFxCreation = global::a.V.a;
        else if (m_DeathFxCreation == global::a.V.B)
            HideMesh();

        // We do not need it anymore
        Cell = null;

        // Stop ALL playground particle sytems
        ParticlePlayground.PlaygroundParticlesC[] parts = afp.GetComponentsInChildren<ParticlePlayground.PlaygroundParticlesC>();
        foreach (ParticlePlayground.PlaygroundParticlesC particleSystem in parts)
        {
            particleSystem.loop = false;
            particleSystem.disableOnDone = true;
        }

        // Spawn playground particle system on every skinned mesh
        int NbVertex = 0;
        SkinnedMeshRenderer[] Skins = afp.GetComponentsInChildren<SkinnedMeshRenderer>();
        foreach (SkinnedMeshRenderer Render in Skins)
        {
            if (Render.sharedMesh != null)
                NbVertex += Render.sharedMesh.vertexCount;
        }

        foreach (SkinnedMeshRenderer Render in Skins)
        {
            if (Render.sharedMesh == null)
                continue;
            GameObject Obj = Object.Instantiate(CGame.m_DeathParticleSys) as GameObject;
            ParticlePlayground.PlaygroundParticlesC Scr = Obj.GetComponent<ParticlePlayground.PlaygroundParticlesC>();
            // The template's particle count is split by vertex share, multiplying first in
            // integers. A 300-vertex mesh out of 1200 with 1000 particles gets 250.
            Scr.particleCount = Scr.particleCount * Render.sharedMesh.vertexCount / NbVertex;
            // Every Skip-th vertex emits, with at least 1. For example, 300 vertices over 250
            // particles gives 1.
            int Skip = Mathf.Max(1, Render.sharedMesh.vertexCount / Scr.particleCount);
            Scr.skinnedWorldObject = ParticlePlayground.PlaygroundParticlesC.NewSkinnedWorldObject(Render.transform, Skip);
            Scr.disableOnDone = true;

            if (CMobDesc.bsk[(int)brb.btq] != null)
                Scr.GetComponent<Renderer>().material = CMobDesc.bsk[(int)brb.btq];
            Obj.transform.position = afp.position;
            Obj.transform.rotation = afp.rotation;
            Obj.transform.localScale = afp.localScale;
            Obj.transform.parent = afp;
            afp.parent = Obj.transform;
        }
    }

    // ----------------------------------------------------------------------------------------------
    /// <summary> Used by ability outcome: Toon is considered the new target, or at least the highest threat </summary>
    // ----------------------------------------------------------------------------------------------
    internal void Threat(CToon Toon, float Value)
    {
        Threats[Toon.cik] += Value;

        // A toon only becomes TopThreat when it beats the current target's threat by more than 5%.
        // Against 100 that means more than 105. The actual target is only set here when there was
        // none.
        if (Aggressor == null || Threats[Toon.cik] > Threats[Aggressor.cik] * 1.05f)
        {
            TopThreat = Toon;
            if (Aggressor == null)
                SetTarget(Toon);
        }
    }

    // ----------------------------------------------------------------------------------------------
    /// <summary> Return the id of a random toon involved in the fight </summary>
    // ----------------------------------------------------------------------------------------------
    internal CToon GetAggroingToon(int Num, int CapAggro = -1, CAncestor Exclude = null)
    {
        int[] Index = new int[Threats.Length];
        float[] Aggro = new float[Threats.Length];
        CParty Party = CEntity.A.ako;
        int NbNotDead = 0;

        for (int i = 0; i < Index.Length; i++)
        {
            CToon Toon = Party.bvt[i];
            if (!Toon.IsDead() && Toon != Exclude)
            {
                Aggro[i] = Threats[Toon.cik];

                // Priority on current target
                if (Toon == Aggressor)
                    Aggro[i] += 0.1f;

                Index[i] = i;
                NbNotDead++;
            }
            else
            {
                Aggro[i] = -99999f;
                Index[i] = -1;
            }
        }

        // Sort toons by threat
        System.Array.Sort(Aggro, Index);

        // Aggro is sorted ascending, so the highest threat sits last. Num 0 picks the top toon,
        // and Num 1 with four toons picks index 2, the second highest. Dead or excluded toons sort
        // first with index -1, and landing on one returns null.
        int Mask = Index.Length - 1 - Mathf.Min(Num, NbNotDead);

        // Reset lower threat and cap aggro at current the main target aggro level
        if (CapAggro >= 0)
        {
            // Every toon ranked above the chosen one is capped to CapAggro percent of the chosen
            // toon's threat (including its 0.1 bonus). For example, a chosen threat of 200 with
            // CapAggro 50 caps the higher toons at 100.
            float Limit = Aggro[Mask] * CapAggro * 0.01f;

            for (int i = Index.Length - 1; i > Mask; i--)
            {
                CToon Toon = Party.bvt[Index[i]];
                Threats[Toon.cik] = Mathf.Min(Aggro[i], Limit);
            }
        }

        return Index[Mask] >= 0 ? Party.bvt[Index[Mask]] : null;
    }

    internal enum ProcessResult : int
    {
        Move = 0,
        Stay = 1,
        Turn = 2,
    }

    // ----------------------------------------------------------------------------------------------
    /// <summary> Setup ourselves as aggroing a specific toon </summary>
    // ----------------------------------------------------------------------------------------------
    internal void SetTarget(CToon Toon)
    {
        if (Toon != null)
        {
            // Dead toons or group state C clear the target. If switching to behaviour b fails,
            // nothing changes.
            if (Toon.abo <= 0 || MobGroup.buo == CMobGroup.e.C)
                Toon = null;
            else if (MobGroup.buo != CMobGroup.e.b)
                if (!MobGroup.SetBehavior(CMobGroup.e.b, false))
                    return;
        }

        if (Toon == CEntity.A.amh || (Aggressor == CEntity.A.amh && Aggressor != null))
            CEntity.A.m_ShowPrimaryHp = true;

        if (Aggressor != null)
        {
            Aggressor.RestoreAggroColor();
            CEntity.A.m_ShowPrimaryHp = true;
            Aggressor.cig.Remove(this);
        }

        if (Toon != null)
        {
            TargetTime = CEntity.A.ale;
            // Added to the toon's cig list so the toon knows who is targeting it. Killed and
            // retargeting remove it again.
            Toon.cig.AddFirst(this);
            // Cooldowns are seeded from the descriptor only while the first slot is still about 0.
            // After any cast restamps it, retargeting keeps the running cooldowns.
            if (CoolDowns[0] <= 0.001f)
                InitCoolDown();
        }

        Aggressor = Toon;
    }

    // ----------------------------------------------------------------------------------------------
    /// <summary> </summary>
    // ----------------------------------------------------------------------------------------------
    internal float GetRelativeThreat(CToon Toon)
    {
        if (MobGroup.buo != CMobGroup.e.b)
            return 0f;

        // Find toon with max value
        int Max = -1;
        for (int i = 0; i < 4; i++)
            if (Max < 0 || Threats[i] > Threats[Max])
                Max = i;

        // The ratio is between 0 and 1, so 50 against a top of 200 gives 0.25. It is 0 when no
        // threat is positive.
        return Threats[Max] > 0f ? Threats[Toon.cik] / Threats[Max] : 0f;
    }

    // ----------------------------------------------------------------------------------------------
    /// <summary> Returns our current dir as set in the cell </summary>
    // ----------------------------------------------------------------------------------------------
    internal override b.v GetDir()
    {
        return aft;
    }

    // ----------------------------------------------------------------------------------------------
    /// <summary> We're getting hit by Ent, possibly to subtract the damage from our hp </summary>
    // ----------------------------------------------------------------------------------------------
    internal override void RangedHit(Vector3 Pos, CEntity Ent, CProjectile Proj)
    {
        base.RangedHit(Pos, Ent, Proj);

        // Only attackers of type T.c bring the group into fighting.
        if (Ent != null && Ent.afr == CEntity.T.c)
        {
            MobGroup.Fighting();
        }
    }

    // ----------------------------------------------------------------------------------------------
    /// <summary> Get another friendly mob that has the lowest hp, or null if none found </summary>
    // ----------------------------------------------------------------------------------------------
    private CMob GetLowestHpMob(CAbilityDesc Ab, bool OnHit = false)
    {
        CMob BestSoFar = null;
        float LowestHp = 1f;
        int NumFriendlyAlive = 0;
        int NumFriendlyTotal = 0;

        for (CMob Obj = MobGroup.bun.A as CMob; Obj != null; Obj = ((CChainElement)Obj).a as CMob)
        {
            // r.N abilities never target the caster itself.
            if (Obj.IsDead() || (Ab.Is(CAbilityDesc.r.N) && Obj == this))
                continue;

            // Count the number of friendlies
            if (Obj.abt != CAncestor.t.A && Obj.brb.bug[(int)Obj.abt].A.m_Friendly)
                NumFriendlyTotal++;

            // Obtain percentage of hp remaining
            float HpPercent = (float)Obj.abo / Obj.m_MaxHp;

            // Count the number of check
            if (HpPercent < Ab.G)
                NumFriendlyAlive++;

            // Find the one with the lowest hp
            if (BestSoFar == null || HpPercent < LowestHp)
            {
                BestSoFar = Obj;
                LowestHp = HpPercent;
            }
        }

        // Would-be target has too much hp for an offensive spell!, he's probably fighting other monsters
        if (OnHit)
        {
            // OnHit gives up when even the weakest mob is at 90% hp or more.
            if (LowestHp >= 0.9f)
                return null;
        }
        else if (LowestHp > Ab.G || NumFriendlyTotal >= NumFriendlyAlive + 1)
            return null;

        return BestSoFar;
    }

    // ----------------------------------------------------------------------------------------------
    /// <summary> This method should be called everytime our image rotation is to be changed </summary>
    // ----------------------------------------------------------------------------------------------
    internal void SetLocalRotation()
    {
        afp.localRotation = CLevel.GetRotation(aft, Rotation, FlyHeight);
    }

    // ----------------------------------------------------------------------------------------------
    /// <summary> Instant rotation, ex: Aggro'd by party member or local direction change in Frozen mode </summary>
    // ----------------------------------------------------------------------------------------------
    internal void SetDir(b.v Dir)
    {
        aft = Dir;
        SetLocalRotation();
    }

    // ----------------------------------------------------------------------------------------------
    /// <summary> Forward call with the current ability </summary>
    // ----------------------------------------------------------------------------------------------
    internal override B.K Hit(CAncestor.t AbilityNum, CAncestor Target, bool Channeling = false)
    {
        CAbilityDesc Ab = brb.bug[(int)AbilityNum].A;
        B.K Ret = Hit(Ab, Target);

        // If we were able to reach the target (NotOk is ignored)
        if (!Channeling)
            if (Ret == global::B.K.A && !Ab.Is(CAbilityDesc.r.B) || Ret == global::B.K.a)
                CoolDowns[(int)AbilityNum] = CEntity.A.ale;

        return Ret;
    }


    // ----------------------------------------------------------------------------------------------
    /// <summary> Hit a target, use CT_ to check for current ability being used </summary>
    // ----------------------------------------------------------------------------------------------
    internal override B.K Hit(CAbilityDesc Ab, CAncestor Target, bool CheckSelfTarget = true, bool DoChainHit = true)
    {
        B.K Outcome = global::B.K.D;

        if (CheckSelfTarget && Ab.m_SelfTarget)
            Target = this;

        // Runs before the friendly retarget, so these effects see the original target.
        ApplyOnHitOrFireEffects(Ab, Target, null);

        // Change target before if friendly or corpee
        if (Ab.m_Friendly)
        {
            if (!Ab.m_SelfTarget)
            {
                // If casted spell is damaging, target a mob, otherwise, default to self-cast
                if (Ab.IsDamaging() || Ab.IsDotDamaging())
                {
                    // Target the friendly entity with the lowest hp, or cancel if irrelevent
                    Target = GetLowestHpMob(Ab, true);
                }
                else if (Target == null || Target.afr == CEntity.T.c)
                    Target = this;
            }

            Outcome = FriendlyAbility(Ab, Target);
        }
        else
        {
            // Fire the AoE first as it will affect every targets instead of just Target
            if (Ab.IsAoe() && !Ab.IsRanged())
                Outcome = AoeHit(Ab, GetTargetPos(Ab, this), GetHeight(), Target, null, true);

            if (Target != null)
            {
                if (Ab.IsRanged())
                    Outcome = RangedFire(Ab, Target, null);
                else if (!Ab.IsAoe())
                {
                    Outcome = MeleeHit(Ab, Target, null);
                    MobGroup.Fighting();
                }
            }
        }

        if (DoChainHit)
            ChainHit(Ab, Target);

        return Outcome;
    }

    // ----------------------------------------------------------------------------------------------
    // Mob process, act based on its current behavior and target. The result tells the group whether
    // the mob needs to move toward or turn to its target
    // ----------------------------------------------------------------------------------------------
    internal CMob.ProcessResult Process()
    {
        CMob.ProcessResult Ret = CMob.ProcessResult.Stay;
        AnimCtrl.Process();

        // Drop the target if it is dead
        if (Aggressor != null && Aggressor.IsDead())
        {
            SetTarget(null);
        }

        // Decay threat and find the toon with the highest threat
        CToon MaxThreat = null;
        foreach (CToon Toon in CEntity.A.ako.bvt)
        {
            // Threat decays by 0.25% per call, so an untouched value halves after about 277 calls
            // (0.9975^277 ≈ 0.5).
            Threats[Toon.cik] *= 0.9975f;

            // A dead toon held as MaxThreat is replaced by the next toon even if that toon has
            // lower threat, so a dead toon only stays selected when no living toon follows it in
            // bvt.
            if (MaxThreat == null || Threats[Toon.cik] > Threats[MaxThreat.cik] || MaxThreat.IsDead())
                MaxThreat = Toon;
        }
        int MaxThreatId = MaxThreat.cik;

        // Do not switch target if casting non instant spells
        if (abt == CAncestor.t.A || Is(CAncestor.U.A) || (Aggressor == null && brb.bug[(int)abt].A.IsRanged()))
        {
            if ((CEntity.A.ale > TargetTime + 2) || Aggressor == null)
            {
                // Margin based threat analysis
                if (MobGroup.buo == CMobGroup.e.b || Threats[MaxThreatId] > ((CEntity)this).B * 2f)
                {
                    // Margin based select new target (level * xx% aggro margin = does not select a new target)
                    if (Aggressor == null || Threats[MaxThreatId] > Threats[Aggressor.cik] * 1.10f)
                    {
                        if (MaxThreat.abo > 0)
                        {
                            // Switch target on regular basis
                            SetTarget(MaxThreat);
                        }
                        else if (Aggressor != null)
                        {
                            SetTarget(null);
                        }
                    }
                }
            }
        }

        // In state U.B the mob skips turning and casting this call.
        if (Is(CAncestor.U.B))
            return Ret;

        // Set dir or position of the image
        if (MobGroup.asv == global::c.j.A && Aggressor != null)
        {
            // The yaw is relative to the cell facing. Angles above 180 wrap to negative and are
            // clamped to ±Limit, so 300 becomes -60 and then -45.
            GoalRotation = Quaternion.FromToRotation(CLevel.GetDir(aft), Aggressor.GetPos(false) - GetPos(false)).eulerAngles.y;
            float Limit = (brb.bst == 1 && brb.bss > 1) ? 22.5f : 45.0f;		// This mob can only put it's reticle to the 8 spots, avoid wierd animation
            if (GoalRotation > 180.0f)
            {
                GoalRotation -= 360.0f;
                if (GoalRotation < -Limit)
                    GoalRotation = -Limit;
            }
            else if (GoalRotation > Limit)
                GoalRotation = Limit;
        }
        else GoalRotation = 0.0f;

        bool DirChange = false;
        if (Rotation != GoalRotation)
        {
            // Rotation moves 1° per call and FlyHeight moves 2 per call toward their goals.
            Rotation = Mathf.MoveTowards(Rotation, GoalRotation, 1f);
            if (MobGroup.asv == global::c.j.F && CMath.Same(Rotation, GoalRotation))
            {
                if (CurAnim == CMobDesc.AnimType.TurnLeft || CurAnim == CMobDesc.AnimType.TurnRight)
                    PlayAnim(Aggressor != null ? CMobDesc.AnimType.IdleBattle : CMobDesc.AnimType.Idle);
            }
            DirChange = true;
        }

        if (!CMath.Same(FlyHeight, GoalFlyHeight))
        {
            FlyHeight = Mathf.MoveTowards(FlyHeight, GoalFlyHeight, 2f);
            DirChange = true;
        }

        // Modes c and D keep their own orientation, so the rotation is not applied there.
        if (DirChange && MobGroup.asv != global::c.j.c && MobGroup.asv != global::c.j.D)
        {
            SetLocalRotation();
        }

        // Begin or terminate channel ability
        int NbTicks;
        if (abt != CAncestor.t.A)
        {
            CAbilityDesc Ab = brb.bug[(int)abt].A;
            if (!Is(CAncestor.U.A))
            {
                // Check if we intenteded to cast the spell, but we moved hence cancelled the cast
                if (CEntity.A.ale >= abr)
                {
                    // Move our position to aim for the target (Aimover)
                    if (Ab.Is(CAbilityDesc.r.F) && Aggressor != null)
                        MobGroup.bum.Set(Aggressor.GetGroup().aso);

                    // Sets "Time" to the tick fraction, for example 0.25 for 4 ticks.
                    if (Ab.zs)
                        SetVar("Time", 1f / Ab.GetNbDotTick(this, null));

                    // Start the channel
                    Hit(abt, Aggressor, false);
                    Set(CAncestor.U.A);
                }
                else if (!Ab.IsRanged())
                {
                    float CellDist;
                    CLevel.m NextCell = MobGroup.GetNextReachableCell(MobGroup.aso.bek, out CellDist, true);
                    // A melee cast waits only when the next reachable cell holds the party and the
                    // target is visible. Otherwise the mob moves.
                    Ret = CEntity.A.ako.asr == NextCell ? CMob.ProcessResult.Stay : CMob.ProcessResult.Move;
                    if (Ret == CMob.ProcessResult.Stay && Aggressor != null)
                        Ret = IsTargetVisible(Aggressor, CellDist, true) ? CMob.ProcessResult.Stay : CMob.ProcessResult.Move;
                }
            }
            else
            {
                // Check if should cancel spell cast
                bool Cancel = CEntity.A.ale > abq;
                if (Ab.zs)
                {
                    if (Channel(Ab, abt, Aggressor))
                    {
                        int NbTotalTicks = Ab.GetNbDotTick(this, null);
                        // Test for priming animation
                        if (GetChannelTick(Ab, CEntity.A.ale - 0.1f) < NbTotalTicks - 1)
                        {
                            int ChargeN = brb.bug[(int)abt].buh;
                            // Charge clips follow O.e consecutively and are indexed by buh. With
                            // ChargeN 0 no priming clip plays here.
                            if (ChargeN > 0 && !IsAnimPlaying(CMobDesc.AnimType.Cast + ChargeN))
                            {
                                PlayAnim(CMobDesc.AnimType.Cast + ChargeN);
                                AbilitySpawnFx(global::B.L.B, abr);
                            }
                        }

                        // Also spawn fx at each ticker
                        if (!CMath.IsZero(Ab.f))
                        {
                            // The fx fires once per tick: only when the tick count, shifted
                            // earlier by Ab.f, advanced between the previous time alf and now.
                            NbTicks = Mathf.FloorToInt(GetChannelTick(Ab, CEntity.A.ale - Ab.f));
                            if (NbTicks < NbTotalTicks && Mathf.FloorToInt(GetChannelTick(Ab, CEntity.A.alf - Ab.f)) < NbTicks)
                            {
                                double TickTime = GetChannelTickTime(Ab, NbTicks);
                                AbilitySpawnFx(global::B.L.B, TickTime);
                            }
                        }
                    }
                    else Cancel = true;
                }

                if (Cancel)
                {
                    // Only abilities without a charge clip return to the E animation on cancel.
                    if (brb.bug[(int)abt].buh == 0)
                        PlayAnim(CMobDesc.AnimType.IdleBattle);
                    abt = CAncestor.t.A;
                    Clear(CAncestor.U.A);
                }
            }
        }

        // Cast ability. This only has an effect if we are in fight, will not be fired if
        // we are about to cast a spell
        if (Aggressor != null && abt == CAncestor.t.A && CEntity.A.ale > abq)
        {
            // In mode f the mob casts only while C is non-negative or the combat idle is playing.
            if (MobGroup.asv != global::c.j.f || MobGroup.Progress >= 0f || IsAnimPlaying(CMobDesc.AnimType.IdleBattle))
            {
                bool Visible = false;
                bool LosVis = false;

                // Check distances <> target
                Vector3 Delta = GetDeltaPos(Aggressor);
                float DeltaAbsX = Mathf.Abs(Delta.x);
                float DeltaAbsY = Mathf.Abs(Delta.z);

                // Exclude spells from being casted in these options
                if (DeltaAbsX < DeltaAbsY)
                {
                    if (DeltaAbsX < 3.0f)
                        Delta.x = 0f;
                }
                else if (DeltaAbsY < 3.0f)
                    Delta.z = 0f;						// Exclude casting if target in possible LOS

                // Check distance and rotation
                Delta.y = 0f;
                float Distance = Delta.sqrMagnitude;
                // Distance is squared here, so the threshold is about 4.59 units.
                if (Distance < 21.09375f)
                {
                    // Pre-detect distance, local LOS test, only visible cell to visible cell
                    float CellDist;
                    CLevel.m NextCell = MobGroup.GetNextReachableCell(MobGroup.aso.bek, out CellDist, true);
                    Visible = CEntity.A.ako.asr == NextCell;
                    if (Visible)
                        LosVis = Visible = IsTargetVisible(Aggressor, CellDist, true);
                }

                // Without local LOS, Distance becomes the real distance and visibility depends on
                // facing: a dot product above 0.4 is within about 66° of forward. With LOS,
                // Distance is 0, so only the yl minimum-range check can reject a hostile ability.
                if (!LosVis)
                {
                    Distance = Mathf.Sqrt(Distance);
                    Vector3 Dir = CLevel.GetDir(aft);
                    Visible = Vector3.Dot(Dir, Delta / Distance) > 0.4f;
                    Ret = CMob.ProcessResult.Turn;
                }
                else
                    Distance = 0f;

                if (!Visible)
                    Ret = CMob.ProcessResult.Move;

                // Look for an ability we could cast
                bool NeedMoreMana = false;
                // Abilities are tried in descriptor order and the first usable one is cast, so
                // earlier slots have priority.
                for (int i = 0; i < brb.bug.Length; i++)
                {
                    if (CoolDowns[i] > CEntity.A.ale)
                        continue;

                    CAbilityDesc Ab = brb.bug[i].A;

                    // Off mana cast another if there's one avail, otherwise spin the first cast for more reloading is available
                    if (Ab.NeedMana() && NeedMoreMana && i < brb.bug.Length - 1)
                        continue;

                    // Check if friendly spell can be casted
                    if (Ab.m_Friendly)
                    {
                        // Check if something bad happen to any of our party member first
                        if (Ab.IsDamaging() || Ab.IsDotDamaging())
                        {
                            if (GetLowestHpMob(Ab) == null)
                                continue;
                        }
                        else if (Ab.Is(CAbilityDesc.r.f) && Ab.G < (float)abo / m_MaxHp)
                        {
                            continue;
                        }

                        if (!EnoughMana(Ab, false))
                        {
                            // Do not set on temp mobs without mana management
                            if (brb.F)
                                NeedMoreMana = true;
                            continue;
                        }
                    }
                    else if (Visible)
                    {
                        // Check if the spell is in range
                        if (Distance > Ab.ym)
                        {
                            // Out of range. Enqueue a moveto action
                            Ret = CMob.ProcessResult.Move;
                            continue;
                        }
                        else if (Distance < Ab.yl || (!Ab.IsRanged() && !LosVis))
                        {
                            // Too close for a ranged attack, or too far for melee
                            Ret = CMob.ProcessResult.Move;
                            continue;
                        }
                        // Check if target is on different floor and we use a range attack (by-the-book approach: LOS check)
                        else if (Ab.Is(CAbilityDesc.r.e) && Aggressor.GetGroup().aso.bek == CLevel.GetOppositeWall(GetGroup().aso.bek))
                        {
                            continue;
                        }

                        // Check for enough mana first, they're pretty rare so this is a sweet check in a semi-fast code path
                        if (!EnoughMana(Ab, false))
                        {
                            // Do not set on temp mobs without mana management
                            if (brb.F)
                                NeedMoreMana = true;
                            continue;
                        }
                    }
                    else continue;

                    // Mob is allowed to cast the target spell, do so, and stop seeking for more
                    abt = (CAncestor.t)i;

                    // Go into combat mode
                    float Haste = GetHaste();
                    float CastTime = Eval(Ab.zd) * Haste;
                    float CoolDown = brb.bug[i].GetCooldown(this);
                    float GlobalCoolDown = Ab.GetGlobalCoolDown(this) * Haste;
                    {
                        // Cooldown is always relative to when we started the cast
                        CoolDowns[i] = CEntity.A.ale + CoolDown;

                        // Set synchronized base glboal cooldown and continue fighting
                        if (CEntity.A.ale >= abq)
                        {
                            base.B = Mathf.Max(CastTime, GlobalCoolDown);
                            abq = CEntity.A.ale + base.B;
                        }
                        else
                        {
                            double Cooldown = Mathf.Max(CastTime, GlobalCoolDown);
                            double NewTime = CEntity.A.ale + Cooldown;
                            if (NewTime > abq)
                            {
                                base.B += (float)(NewTime - abq);
                                abq = NewTime;
                            }
                        }
                    }

                    // Don't cast channeling spells for a short amount of time, or they will fire too quickly
                    abr = CEntity.A.ale + (CastTime * Ab.yp);
                    Clear(CAncestor.U.A);		// Make Mecanim machine think we're not idle anymore

                    int ChargeN = brb.bug[(int)abt].buh;
                    if (Ab.Is(CAbilityDesc.r.l))
                        CSoundEngine.Play(Ab.yv, "Cast", Vector3.zero, CBoundObj.Get(this), "FriendlySpell", 1f, true, false);

                    // If Ab.zq is false, the ability will cause a cast anim to transition into a no-cast anim, which would
                    // start with a weird looking blend or sudden change in speed, so the spell cast anim should only be played if it can be blended
                    // for at least some part of a second
                    if (!Ab.zq && (abr - CEntity.A.ale >= brb.btf[ChargeN] + 0.4f))
                    {
                        PlayAnim(CMobDesc.AnimType.Cast);
                        if (!Ab.Is(CAbilityDesc.r.l) && ChargeN == 0)
                            PlaySound("Grunt", true, CSoundEngine.GRUNT_RATE);
                    }
                    else if (!IsMoving())
                        CurAnim = CMobDesc.AnimType.IdleBattle;
                    AbilitySpawnFx(global::B.L.a, abr);
                    break;
                }

                // No ability was usable, move toward the target
                if (abt == CAncestor.t.A)
                    Ret = CMob.ProcessResult.Move;
            }
        }

        // Cast spell to be fired soon
        if (CEntity.A.ale < abr && !Is(CAncestor.U.A) && abt != CAncestor.t.A)
        {
            CAbilityDesc Ab = brb.bug[(int)abt].A;
            int ChargeN = brb.bug[(int)abt].buh;
            // The charge clip starts btf[ChargeN] before abr. If it starts more than 0.05 late, it
            // jumps ahead by the lateness scaled by bth[ChargeN + 10]. For example, with btf 1 and
            // 0.5 remaining, the clip starts at 0.5 × bth.
            if (CEntity.A.ale >= abr - brb.btf[ChargeN] && CurAnim != CMobDesc.AnimType.Cast + ChargeN)
            {
                float AnimTime = float.NegativeInfinity;
                if (abr - CEntity.A.ale <= brb.btf[ChargeN] - 0.05f)
                    AnimTime = (brb.btf[ChargeN] - (float)(abr - CEntity.A.ale)) * brb.ClipSpeeds[ChargeN + 10];

                // A grunt plays on entering the charge clip, except when coming from clip e on a
                // cast of 3 or less.
                if (CurAnim != CMobDesc.AnimType.Cast || Eval(Ab.zd) * Ab.yp > 3f)
                    PlaySound("Grunt", true, CSoundEngine.GRUNT_RATE);
                PlayAnim(CMobDesc.AnimType.Cast + ChargeN, AnimTime);
            }
            AbilitySpawnFx(global::B.L.B, abr);
        }

        return Ret;
    }

    /// <summary> Spawn an ability fx for the target phase that is relative to time </summary>
    internal void AbilitySpawnFx(B.L Phase, double HitTime)
    {
        CAbilityDesc Ab = brb.bug[(int)abt].A;
        CAncestor Target = Ab.m_Friendly ? GetCurrentTarget() : Aggressor;
        // The fx attaches to the caster when there is no target, when the target is of type T.c,
        // or when the target is self.
        SpawnFx(Ab, Target, Target == null || Target.afr == CEntity.T.c || Target == this, Phase, HitTime);
    }

    /// <summary> Play an audio clip related to this mob descriptor </summary>
    internal void PlaySound(string Name, bool Replace = true, float Volume = 1f)
    {
        bool rep = Replace;
        CSoundEngine.Play(brb.bsl, Name, Vector3.zero, CBoundObj.Get(this), brb.E, Volume, true, rep);
    }

    // ----------------------------------------------------------------------------------------------
    /// <summary> </summary>
    // ----------------------------------------------------------------------------------------------
    internal void Taunt()
    {
        // Uses taunt clip i when the descriptor has slot 17 or the avatar is humanoid. Legacy
        // animators are never humanoid.
        if (brb.ClipNames[17] == null && !AnimCtrl.IsHuman())
            PlayAnim(CMobDesc.AnimType.IdleBattle);
        else
            PlayAnim(CMobDesc.AnimType.Taunt);
        PlaySound("Taunt");
    }


    internal class LegacyInterface : IMobAnimator
    {
        private Animation Anim;

        internal LegacyInterface(Animation Anim)
        {
            this.Anim = Anim;
        }

        public void SetAnimValue(CMob Mob)
        {
        }

        public void Save(CTooFile Fp)
        {
            CEntity.A.WriteChunk(Fp, CGame.EChunk.Animation, Anim, 0);
        }

        public int Load(CTooFile Fp, CMob Mob)
        {
            CEntity.A.LoadChunk(Fp, CGame.EChunk.Animation, Anim, Mob, CGame.EChunk.None, 0);
            // Counts the enabled clip states. A count of 0 makes Load replay the death clip.
            int ret = 0;
            foreach (AnimationState State in Anim)
                if (State.enabled)
                    ret++;

            // Outside death, hidden groups (state c) keep clip J, and others queue the combat idle
            // E when they have a target or bvb, or A otherwise.
            if (Mob.CurAnim != CMobDesc.AnimType.Die)
            {
                if (Mob.MobGroup.buo == CMobGroup.e.c)
                {
                    if (!Anim.IsPlaying(Mob.brb.GetClipName(CMobDesc.AnimType.Sleep)))
                        Mob.brb.PlayAnimDirect(Anim, CMobDesc.AnimType.Sleep);
                }
                else
                {
                    CMobDesc.AnimType IdleAnim = Mob.Aggressor != null || Mob.MobGroup.bvb != null ? CMobDesc.AnimType.IdleBattle : CMobDesc.AnimType.Idle;
                    if (!Anim.IsPlaying(Mob.brb.GetClipName(IdleAnim)))
                        Mob.brb.EnqueueAnim(Anim, IdleAnim, 0.3f);
                }
            }

            return ret;
        }

        public void Process()
        {
        }

        public void Play(CMobDesc.AnimType Clip, CMob Mob, float Time = 0f)
        {
            if (Anim == null)
            {
                return;
            }
            string Name = Mob.brb.PlayAnim(Anim, Clip);
            if (Time > 0f && Name != null)
                Anim[Name].time = Time;

            // Change loop & wrap mode
            if (!CEntity.A.aks)
            {
                if (Name == null || Anim[Name].wrapMode != WrapMode.Loop)
                    if (Clip != CMobDesc.AnimType.Die && Clip != CMobDesc.AnimType.IdleBattle && Clip != CMobDesc.AnimType.Idle)
                    {
                        CMobDesc.AnimType IdleAnim = Clip == CMobDesc.AnimType.Hide ? CMobDesc.AnimType.Sleep : Mob.Aggressor != null || Mob.MobGroup.bvb != null ? CMobDesc.AnimType.IdleBattle : CMobDesc.AnimType.Idle;
                        Mob.brb.EnqueueAnim(Anim, IdleAnim, Mathf.Min(0.3f, Name != null ? Anim[Name].length * 0.45f : 0.3f));
                    }
            }
        }

        public void PlayDirect(CMobDesc.AnimType Clip, CMob Mob, float NormalizedTime = float.NegativeInfinity)
        {
            string Name = Mob.brb.PlayAnimDirect(Anim, Clip);
            // A NormalizedTime of 0 or less leaves the clip's start time alone.
            if (NormalizedTime > 0f && Name != null)
                Anim[Name].normalizedTime = NormalizedTime;
        }

        public bool IsPlaying()
        {
            return Anim.isPlaying;
        }

        public bool IsPlaying(CMobDesc.AnimType Clip, CMob Mob, bool ExcludeFadingOut = false)
        {
            // With ExcludeFadingOut, Once clips and clips other than CurAnim never count as
            // playing.
            if (ExcludeFadingOut)
            {
                // Check if we're not closing an idle animation
                if (CMobDesc.bsb[(int)Clip] == WrapMode.Once)
                    return false;

                // Check we want to play the animation that is played
                if (Mob.CurAnim != Clip)
                    return false;
            }
            return Anim.IsPlaying(Mob.brb.GetClipName(Clip));
        }

        public void GetState(CMob Mob, out float Time, out float Length)
        {
            AnimationState State = Anim[Mob.brb.GetClipName(Mob.CurAnim)];
            Time = State.time;
            Length = State.length;
        }

        public void ClearLegState()
        {
        }

        public bool IsHuman()
        {
            return false;
        }
    }


    internal class Mecanim : IMobAnimator
    {
        private Animator Ani;
        /// <summary>
        /// -1 means no layer-1 weight fade is in progress.
        /// </summary>
        private float TargetWeight = -1f;

        internal Mecanim(Animator Ani)
        {
            this.Ani = Ani;
        }

        public void SetAnimValue(CMob Mob)
        {
            for (int i = 0; i < 21; i++)
                Ani.SetFloat(CMobDesc.AnimSpeedParams[i], Mob.brb.ClipSpeeds[i]);
        }

        public void Save(CTooFile Fp)
        {
            CEntity.A.WriteChunk(Fp, CGame.EChunk.XMob, this, 0);
        }

        /// <summary>
        /// Per layer, the destination of an active transition is saved in preference to the current
        /// state, so a reload lands on where the animator was heading.
        /// </summary>
        internal void WriteChunk(CTooFile Fp)
        {
            Fp.WriteByte((byte)Ani.layerCount);
            for (int i = 0; i < Ani.layerCount; i++)
            {
                AnimatorStateInfo Ai = Ani.GetNextAnimatorStateInfo(i);
                if (Ai.fullPathHash == 0)
                    Ai = Ani.GetCurrentAnimatorStateInfo(i);
                Fp.WriteInt(Ai.fullPathHash);
                Fp.WriteFloat(Ai.normalizedTime);
                Fp.WriteFloat(Ani.GetLayerWeight(i));
            }
        }

        internal void LoadChunk(CTooFile Fp, CMob Mob)
        {
            int NbOfLayers = Fp.ReadByte();
            for (int i = 0; i < NbOfLayers; i++)
            {
                int State = Fp.ReadInt();
                float Time = Fp.ReadFloat();
                float Weight = Fp.ReadFloat();
                // Layer 0 is always restored. Other layers are only restored when their saved
                // weight is positive.
                if (i == 0 || Weight > 0)
                    CEntity.A.StartCoroutine(ApplyAnim(i, State, Weight, Time, Mob));
            }
            // Fades layer 1 back out after a restore.
            TargetWeight = 0f;
        }

        internal IEnumerator ApplyAnim(int iLayer, int GlobAnim, float AnimWeight, float Time, CMob Mob)
        {
            bool FlagDeactivated = false;
            // Waits until aqb drops to 1 or below before touching the animator.
            while (CEntity.A.aqb > 1)
                yield return null;

            // A disabled Animator is enabled for a frame so Play takes effect, then disabled again
            // below if its cell is still hidden and not C.
            if (!Ani.enabled)
            { FlagDeactivated = true; Ani.enabled = true; yield return null; }
            // The index i of the matching hash is the animation enum value.
            for (int i = 0; i < CMobDesc.bsg[iLayer].Length; i++)
                if (CMobDesc.bsg[iLayer][i] == GlobAnim)
                {
                    if (iLayer == 0)
                        AnimWeight = 1f;
                    Ani.SetLayerWeight(iLayer, AnimWeight);
                    if (AnimWeight > 0)
                    {
                        if (Mob.CurAnim == CMobDesc.AnimType.Die && i != (int)CMobDesc.AnimType.Die)
                        {
                            if (iLayer == 0)
                                Ani.Play(CMobDesc.BaseClipNames[(int)CMobDesc.AnimType.Die]);		// We want the spin to stop after complete turn
                        }
                        else
                            Ani.Play(CMobDesc.BaseClipNames[i], iLayer, Time + 1f / 60f);
                    }
                    break;
                }
            // The combat flag is only set while the object is active.
            if (iLayer == 0 && Mob.afp.gameObject.activeInHierarchy)
                Ani.SetBool(CMobDesc.InBattleParam, Mob.Aggressor != null || Mob.MobGroup != null && Mob.MobGroup.bvb != null);

            // Fix weird glitch where mob's animator doesn't play the first frame.
            for (int i = 0; i < 3; i++)
                yield return null;
            // Restores the disabled state once the first frames have played.
            if (FlagDeactivated)
            {
                yield return null;
                if (!Mob.MobGroup.asr.Is(CLevel.m.N.C) && Mob.MobGroup.asr.IsHidden())
                    Ani.enabled = false;
            }
        }

        public int Load(CTooFile Fp, CMob Mob)
        {
            CEntity.A.LoadChunk(Fp, CGame.EChunk.XMob, Mob, null, CGame.EChunk.None, 0);
            // Returns 1 so Load never replays the death clip for Mecanim mobs.
            return 1;
        }

        public void Play(CMobDesc.AnimType Clip, CMob Mob, float Time = 0f)
        {
            AnimatorStateInfo Asi = Ani.GetCurrentAnimatorStateInfo(0);

            // fadeLength is in percentage
            float HalfFade;
            // CrossFade takes a normalized duration: min(0.15, length/2)/length. A 2-long state
            // gives 0.075, and a 0.2-long state gives 0.5.
            if (Asi.length > 0f)
                HalfFade = Mathf.Min(0.15f, Asi.length * 0.5f) / Asi.length;
            else
                HalfFade = 0f;

            // Smooth transition between loop and once (the once anim MUST be the second anim of course!)
            if (CMobDesc.bsb[(int)Clip] == WrapMode.Once && CMobDesc.bsb[(int)Mob.CurAnim] == WrapMode.Loop && Mob.IsMoving())
            {
                // Apply weight progressively to avoid sudden jumps between animation, looks AWKWARD
                TargetWeight = 1f;
                Ani.Play(CMobDesc.bsg[1][(int)Mob.CurAnim], 1, Asi.normalizedTime);
            }
            else
                TargetWeight = 0f;

            // Crossfade normally
            Ani.CrossFade(CMobDesc.BaseClipNames[(int)Clip], HalfFade, 0, Time / Mob.brb.ClipLengths[(int)Clip]);

            if (Mob.afp.gameObject.activeInHierarchy)
                Ani.SetBool(CMobDesc.InBattleParam, Mob.Aggressor != null || Mob.MobGroup.bvb != null);
        }

        public void Process()
        {
            if (TargetWeight >= 0.0f)
            {
                // Apply weight progressively to avoid sudden jumps between animation, looks AWKWARD
                float NewWeight = Ani.GetLayerWeight(1);
                // The weight moves 0.05 per call, so a full fade takes 20 calls. Since the check
                // uses the weight before the move, the reset to -1 comes one call later.
                Ani.SetLayerWeight(1, Mathf.MoveTowards(NewWeight, TargetWeight, 0.05f));
                if (CMath.Same(NewWeight, TargetWeight))
                    TargetWeight = -1f;
            }
        }

        public void ClearLegState()
        {
            TargetWeight = 0f;
        }

        public void PlayDirect(CMobDesc.AnimType Clip, CMob Mob, float NormalizedTime = float.NegativeInfinity)
        {
            Ani.Play(CMobDesc.BaseClipNames[(int)Clip], 0, NormalizedTime);
        }

        public bool IsPlaying()
        {
            // Also use transition if enabled
            AnimatorStateInfo Asi = Ani.GetCurrentAnimatorStateInfo(0);
            // A looping state, an unfinished state or a pending transition all count as playing.
            if (Asi.loop || Asi.normalizedTime < 1f)
                return true;
            Asi = Ani.GetNextAnimatorStateInfo(0);
            return Asi.fullPathHash != 0;
        }

        public bool IsPlaying(CMobDesc.AnimType Clip, CMob Mob, bool ExcludeFadingOut = false)
        {
            // Also use transition if enabled
            if (!ExcludeFadingOut)
            {
                // Unless fading-out is excluded, a pending transition decides the answer alone.
                AnimatorStateInfo Xsi = Ani.GetNextAnimatorStateInfo(0);
                if (Xsi.fullPathHash != 0)
                    return Xsi.fullPathHash == CMobDesc.bsg[0][(int)Clip];
            }

            // return true if the animation played by the mecanim is the queried animation
            if (Ani.GetCurrentAnimatorStateInfo(0).fullPathHash == CMobDesc.bsg[0][(int)Clip])
                return true;

            // Last resort for the mecanim...check if the next animation is also the same queried animation
            if (ExcludeFadingOut)
                return false;

            AnimatorStateInfo Asi = Ani.GetNextAnimatorStateInfo(0);
            return Asi.fullPathHash == CMobDesc.bsg[0][(int)Clip];
        }

        public void GetState(CMob Mob, out float Time, out float Length)
        {
            AnimatorStateInfo Asi = Ani.GetCurrentAnimatorStateInfo(0);

            // Use transition if enabled
            if (Asi.fullPathHash != CMobDesc.bsg[0][(int)Mob.CurAnim])
                Asi = Ani.GetNextAnimatorStateInfo(0);

            if (Asi.fullPathHash == CMobDesc.bsg[0][(int)Mob.CurAnim])
            {
                // normalizedTime counts completed loops too, so Time can exceed Length on looping
                // states. For example, 0.5 × 2 gives 1.
                Time = Asi.normalizedTime * Asi.length;
                Length = Asi.length;
            }
            else
            {
                // -1 for both means neither the current nor the next state is CurAnim.
                Time = Length = -1f;
            }
        }

        public bool IsHuman()
        {
            return Ani.avatar.isHuman;
        }
    }


    /// <summary>
    /// One implementation per animation system, so CMob never checks which one it holds.
    /// </summary>
    internal interface IMobAnimator
    {
        void SetAnimValue(CMob Mob);
        void Save(CTooFile Fp);
        int Load(CTooFile Fp, CMob Mob);
        void Process();
        void Play(CMobDesc.AnimType Clip, CMob Mob, float Time = 0f);
        void PlayDirect(CMobDesc.AnimType Clip, CMob Mob, float NormalizedTime = float.NegativeInfinity);
        bool IsPlaying();
        bool IsPlaying(CMobDesc.AnimType Clip, CMob Mob, bool ExcludeFadingOut = false);
        void GetState(CMob Mob, out float Time, out float Length);
        void ClearLegState();
        bool IsHuman();
    }
}
