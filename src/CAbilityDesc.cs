/*
 * Holds one ability definition read from game data: its formulas, cast flags, effects, visual
 * effect and chained follow-up abilities. It also runs the shared machinery that applies them. The
 * static table m_Values, indexed by m_Depth, carries the values being modified. A caller seeds a
 * value with Set, runs ApplyAllEffects, and then reads the result back with Get. ApplyAllEffects
 * passes the values through the attacker's dots and talents, and then through each effect's
 * ApplyEffects and EffectDesc.ApplyModifier. Do, ApplyOnHit and OnEnd perform the ability and use
 * GetNewTarget to pick targets for chained abilities. GetToolTip runs the same pipeline in tip
 * mode to build the description text.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// All instances share the static fields, so nested evaluations are kept apart only by m_Depth; any
/// code that changes m_Depth must restore it before returning.
/// </summary>
class CAbilityDesc
{
  internal const string WhiteColor = "ffffff";
  /// <summary>
  /// All the recursed values for each recursion level
  /// </summary>
  internal static float[][,] m_Values;
  /// <summary>
  /// Ability History for each recursion level
  /// </summary>
  internal static CAbilityDesc[] m_History;
  /// <summary>
  /// Last instantiated Fx (ie: the fx it spawned last)
  /// </summary>
  internal static GameObject m_LastFx;
  /// <summary>
  /// This is 0 at top level. It is raised only around the nested Do in ApplyAllEffects and lowered
  /// straight after, so Set, Get and ApplyModifier always work on the row set of the current
  /// nesting level.
  /// </summary>
  static int m_Depth = 0;

  /// <summary>
  /// Flags indexed by (int)EffectType in EffectNames order; SetEffect logs an error when an effect
  /// whose flag is true is written without a ':' parameter list.
  /// </summary>
  internal static bool[] EffectNeedTarget = new bool[] { true, true, true, false, false, false, false, false, true, true, false, false, true, true, true, true, true, false, true, true, false, true, true, false, false, false, false, true, false, false, false, true, true };
  /// <summary>
  /// When an effect's flag is true, SetEffect reads the words after each parameter's first word as
  /// ability member names. IsPercent also requires this flag.
  /// </summary>
  internal static bool[] EffectUseMembers = new bool[] { true, true, false, false, false, false, false, false, false, true, false, false, false, false, false, false, false, false, false, false, false, false, false, false, false, false, false, false, false, true, false, false, false };
  /// <summary>
  /// Effects flagged here are shown with up to two decimals in tooltips ("0.##"); all others are
  /// rounded to whole numbers ("0").
  /// </summary>
  internal static bool[] EffectTwoDigits = new bool[] { false, false, true, false, true, false, false, true, false, false, true, false, false, false, false, false, false, false, true, false, false, true, false, true, true, true, false, false, false, true, false, true, false };
  /// <summary>
  /// For flagged effects the tooltip shows how far the modifier is from 1, not the modified value
  /// itself. For example, a modifier of 1.25 shows as 0.25, which becomes 25% after scaling.
  /// </summary>
  internal static bool[] EffectShowDelta = new bool[] { true, true, true, true, true, true, true, true, true, true, true, true, true, true, false, false, true, true, true, true, true, true, false, false, true, false, true, true, false, false, false, false, false };
  /// <summary>
  /// SetEffect compares the first token against these names exactly, case included, and uses the
  /// matching position as the EffectType. The order must therefore match the enum.
  /// </summary>
  internal static string[] EffectNames = new string[] { "Ability", "Family", "Attribute", "Stun", "Healing", "ManaRestore", "Interrupt", "ManaUse", "DamageType", "Weapon", "SpellCastSpeed", "TeleportToBack", "Trigger", "SelectAggro", "AlsoHit", "AlsoDo", "Taunt", "Light", "Deflect", "ChangeHand", "Dispel", "ChangeCD", "ChangeLevel", "ReflectDamage", "Aggro", "Redirect", "Absord", "Jump", "Tooltip", "ResetDot", "Combo", "ThreatTransfer", "SetNbTick" };
  /// <summary>
  /// GetCastMode maps the name at position i to the flag 1 &lt;&lt; i, ignoring case. Position 10
  /// (SelfTarget) gives 1024, and position 31 (PartyCD) gives the sign bit. The order must stay in
  /// step with CastFlags.
  /// </summary>
  internal static string[] CastModeNames = new string[] { "CantInterrupt", "CantMove", "CantStop", "CantMiss", "CantParry", "CantDodge", "CantBlock", "NoQueue", "InBack", "StaticTarget", "SelfTarget", "Friendly", "OnBeingHit", "OffHand", "TargetMana", "IgnoreGear", "TargetFriendly", "OnDead", "RatingBonus", "TrueDeath", "HideEvent", "CantDeflect", "CastSound", "BindSound", "OutsideCombat", "NoSelfTarget", "WhenStunned", "ShowAbsoluteParentDmg", "OnlyOne", "AddCharge", "NoDotHaste", "PartyCD" };
  /// <summary>
  /// GetAbilityMember turns one of these names into its position, and that position is the row used
  /// in m_Values. For example, "Damage" is row 0, "ManaCost" row 6 and "Speed" row 11.
  /// </summary>
  internal static string[] MemberNames = new string[] { "Damage", "Threat", "DotTickSpeed", "DotNbTick", "DotMaxStack", "DotCritChance", "ManaCost", "CritDamage", "CritChance", "Cast", "Dps", "Speed", "Hand", "HitChance", "DodgedChance", "ParriedChance", "BlockedChance", "CD" };
  /// <summary>
  /// The position of a name here is cast directly to the target type B.Q, both by AbilityTarget and
  /// by EffectDesc.GetTarget.
  /// </summary>
  internal static string[] TargetNames = new string[] { "Auto", "Attacker", "Target", "EnemyRandom", "AllyRandom", "EnemyNext", "Group", "AoeHitRandom", "AbilityCarrier", "EnemyNotAttacking", "EnemyByHealth", "Aggro", "FriendByHealth", "AoeHitByHealth" };
  /// <summary>
  /// GetCriticalMode casts the position of a matching name directly to B.p, so the order defines
  /// the enum values.
  /// </summary>
  internal static string[] CriticalModeNames = new string[] { "Normal", "Always", "Never", "SameParent" };
  /// <summary>
  /// GetDeflectTarget casts the position of a matching name to DeflectTarget, whose declared values
  /// follow the same order.
  /// </summary>
  internal static string[] DeflectTargetNames = new string[] { "All", "Projectile", "Spell", "Melee" };
  internal static string[] FxLinkNames = new string[] { "Base", "FSP", "FspToTarget", "FrontCell" };
  /// <summary>
  /// This runs parallel to MemberNames, with 18 entries. IsPercent uses it so that a tooltip
  /// multiplies an effect on a member such as CritChance (row 8) by 100, even when the effect is
  /// absolute.
  /// </summary>
  internal static bool[] MemberPercent = new bool[] { false, false, false, false, false, true, false, true, true, false, false, false, true, true, true, true, true, false };

  internal float m_BaseRange;
  /// <summary>
  /// IsRanged is true only when this is above 0. GetRange may replace it with the weapon's range
  /// for weapon-dependent abilities.
  /// </summary>
  internal float m_Range;
  internal float m_RandomDamage;
  /// <summary>
  /// GetDamageRand returns this unless the ability is weapon-dependent and a weapon is given, in
  /// which case the weapon's value is used.
  /// </summary>
  internal float m_DamageRand;
  /// <summary>
  /// This is the fraction of the channel duration at the end that has no ticks. With a duration of
  /// 4 and a value of 0.25, ticks are spread over the first 3 seconds; see GetChannelTick.
  /// </summary>
  internal float m_ChannelEnd;
  internal float m_RepeatSpacing;
  /// <summary>
  /// IsAoe is true only when this is above 0; the tooltip prints it with one decimal.
  /// </summary>
  internal float m_AoeRange;
  /// <summary>
  /// A positive m_TickTime is the only thing that makes an ability a dot (IsDot). The tooltip's
  /// duration is m_TickTime times the tick count times the tick-speed ratio.
  /// </summary>
  internal float m_TickDelay, m_TickTime;
  /// <summary>
  /// SpawnFx adds Height times m_FxHeightRatio to the spawn height. m_FxLerp, taken as a fraction,
  /// pulls the spawn point toward the hit point or the origin.
  /// </summary>
  internal float m_FxHeightRatio, m_FxLerp;
  /// <summary>
  /// A zero m_FxDelay makes SpawnFx spawn only in phase B.L.A. A nonzero delay makes it skip that
  /// phase and spawn only inside a time window starting at HitTime + delay.
  /// </summary>
  internal float m_FxDelay, m_Latency;
  /// <summary>
  /// SetContext seeds this into the B.P.C row for damage phases, and the tooltip prints it as
  /// placeholder {4}.
  /// </summary>
  internal int m_MaxStack;
  internal int m_RefreshThreshold;  // Refresh count below which a refreshed dot carries its override time (CGame.StartDot)
  internal int m_Index; //Index in the ability database
  /// <summary>
  /// ApplyAllEffects raises and lowers this around its work on this ability, and AlsoDo skips any
  /// ability whose count has reached 2. This limits how deeply an ability can re-enter itself.
  /// </summary>
  internal int m_Recursion;
  /// <summary>
  /// m_Name builds the localisation keys ("Ab", "Desc", "Tick" + name). m_Icon and m_IconOverlay
  /// are paths under Gui/Abilities. m_Family is compared for Named families, and an m_Fx of "CFx"
  /// triggers the CFxStarter path in SpawnFx.
  /// </summary>
  internal string m_Name, m_Icon, m_IconOverlay, m_Fx, m_Family, m_Tag;
  internal CProjectileDesc m_Projectile;
  /// <summary>
  /// A null formula means the ability lacks that part. For example, a null m_DamageType-independent
  /// m_Damage makes GetDamage return 0, and a null m_DotNbTick means 0 ticks.
  /// </summary>
  internal CInterpreter.F m_Damage, m_Speed, m_CoolDown, m_GlobalCoolDown, m_ManaCost, m_DotDamage, m_DotDamageEnd, m_Threat, m_DotNbTick;
  internal B.j m_DamageType;
  internal Texture2D m_IconTexture, m_OverlayTexture;
  internal bool m_WeaponDependant, m_WeaponSpeed, m_AtCursor, m_DestroyProjectile, m_Channeled, m_IgnoreChangeCD, m_FreeFx, m_KeepFx, m_TopAggro;
  internal FxLink m_FxLink;
  /// <summary>
  /// SpawnFx fills this cache from Resources on first use, so later spawns skip the load.
  /// </summary>
  internal Object m_FxObject; //Ability's Fx
  /// <summary>
  /// GetCastMode builds this bit set from data; the m_SelfTarget-style properties below read single
  /// bits of it through Is.
  /// </summary>
  internal CastFlags m_CastMode;
  internal B.p m_CriticalMode;
  /// <summary>
  /// Each entry names an ability plus a target rule. ApplyOnHit runs m_OnHit, and OnEnd runs
  /// m_OnEnd, once for every target that GetNewTarget yields.
  /// </summary>
  internal AbilityTarget[] m_OnHit, m_OnEnd, m_OnHitTaken;
  /// <summary>
  /// A null value means any weapon is allowed, both in IsAllowed and in the tooltip, which then
  /// prints no requirement line.
  /// </summary>
  internal B.q[] m_Weapons; //Weapon Required
  /// <summary>
  /// After SetEffect this is never null; with no effect string it is an empty array, so the loops
  /// over it need no null check.
  /// </summary>
  internal EffectDesc[] m_Effects; //Effect list

  /// <summary>
  /// These are reused tooltip buffers for the first three effects only. When an ability has fewer
  /// effects, the unused slots keep what an earlier call wrote.
  /// </summary>
  string[] m_TipStrings = new string[3];
  float[] m_TipValues = new float[3];
  bool[] m_TipSigns = new bool[3];

  /// <summary>
  /// Each of these is a single-flag test on m_CastMode via Is.
  /// </summary>
  internal bool m_SelfTarget { get { return Is(CastFlags.SelfTarget); } }
  internal bool m_OffHand { get { return Is(CastFlags.OffHand); } }
  internal bool m_IgnoreGear { get { return Is(CastFlags.IgnoreGear); } }
  internal bool m_TargetMana { get { return Is(CastFlags.TargetMana); } }
  internal bool m_Friendly { get { return Is(CastFlags.Friendly); } }
  internal bool m_OnBeingHit { get { return Is(CastFlags.OnBeingHit); } }

  // The other names of the members above (the loader and several files use them), in declaration order.
  internal float yl { get { return m_BaseRange; } set { m_BaseRange = value; } }
  internal float ym { get { return m_Range; } set { m_Range = value; } }
  internal float yn { get { return m_RandomDamage; } set { m_RandomDamage = value; } }
  internal float yo { get { return m_DamageRand; } set { m_DamageRand = value; } }
  internal float yp { get { return m_ChannelEnd; } set { m_ChannelEnd = value; } }
  internal float yq { get { return m_RepeatSpacing; } set { m_RepeatSpacing = value; } }
  internal float yr { get { return m_AoeRange; } set { m_AoeRange = value; } }
  internal float E { get { return m_TickTime; } set { m_TickTime = value; } }
  internal float e { get { return m_FxHeightRatio; } set { m_FxHeightRatio = value; } }
  internal float F { get { return m_FxLerp; } set { m_FxLerp = value; } }
  internal float f { get { return m_FxDelay; } set { m_FxDelay = value; } }
  internal int ys { get { return m_MaxStack; } set { m_MaxStack = value; } }
  internal int yt { get { return m_Index; } set { m_Index = value; } }
  internal string yv { get { return m_Name; } set { m_Name = value; } }
  internal string yw { get { return m_Icon; } set { m_Icon = value; } }
  internal string yx { get { return m_IconOverlay; } set { m_IconOverlay = value; } }
  internal string yy { get { return m_Fx; } set { m_Fx = value; } }
  internal string yz { get { return m_Family; } set { m_Family = value; } }
  internal string za { get { return m_Tag; } set { m_Tag = value; } }
  internal CProjectileDesc zb { get { return m_Projectile; } set { m_Projectile = value; } }
  internal CInterpreter.F zc { get { return m_Damage; } set { m_Damage = value; } }
  internal CInterpreter.F zd { get { return m_Speed; } set { m_Speed = value; } }
  internal CInterpreter.F ze { get { return m_CoolDown; } set { m_CoolDown = value; } }
  internal CInterpreter.F zf { get { return m_GlobalCoolDown; } set { m_GlobalCoolDown = value; } }
  internal CInterpreter.F zg { get { return m_ManaCost; } set { m_ManaCost = value; } }
  internal CInterpreter.F zh { get { return m_DotDamage; } set { m_DotDamage = value; } }
  internal CInterpreter.F zi { get { return m_DotDamageEnd; } set { m_DotDamageEnd = value; } }
  internal CInterpreter.F zk { get { return m_DotNbTick; } set { m_DotNbTick = value; } }
  internal B.j zl { get { return m_DamageType; } set { m_DamageType = value; } }
  internal Texture2D zm { get { return m_IconTexture; } set { m_IconTexture = value; } }
  internal Texture2D zn { get { return m_OverlayTexture; } set { m_OverlayTexture = value; } }
  internal bool zo { get { return m_WeaponDependant; } set { m_WeaponDependant = value; } }
  internal bool zp { get { return m_WeaponSpeed; } set { m_WeaponSpeed = value; } }
  internal bool zq { get { return m_AtCursor; } set { m_AtCursor = value; } }
  internal bool zr { get { return m_DestroyProjectile; } set { m_DestroyProjectile = value; } }
  internal bool zs { get { return m_Channeled; } set { m_Channeled = value; } }
  internal bool zt { get { return m_IgnoreChangeCD; } set { m_IgnoreChangeCD = value; } }
  internal bool zu { get { return m_FreeFx; } set { m_FreeFx = value; } }
  internal bool zv { get { return m_KeepFx; } set { m_KeepFx = value; } }
  internal bool zw { get { return m_TopAggro; } set { m_TopAggro = value; } }
  internal B.p aaa { get { return m_CriticalMode; } set { m_CriticalMode = value; } }
  internal EffectDesc[] aaf { get { return m_Effects; } set { m_Effects = value; } }
  // The names CDot.cs and CDotList.cs use for the same members.
  internal float m_Ceiling { get { return m_TickTime; } }
  internal CInterpreter.F m_Heal { get { return m_DotDamage; } }
  internal CInterpreter.F m_Effect { get { return m_DotDamageEnd; } }
  internal float m_RandomRange { get { return m_DamageRand; } }
  internal B.j m_School { get { return m_DamageType; } }
  internal bool m_SpawnFx { get { return m_KeepFx; } }
  internal static GameObject k_LastFx { get { return m_LastFx; } set { m_LastFx = value; } }
  // The names TOClient.cs (CProjectile) uses for the same members.
  internal int Seq { get { return m_Index; } }
  internal string Name { get { return m_Name; } }
  internal float MinRange { get { return m_BaseRange; } }
  internal bool AllowPointSelect { get { return m_AtCursor; } }
  internal float d;  // AoE half-angle in radians ("AoEang")
  internal float G;  // Hp ratio under which the AI uses the ability ("AiHp%")

  /// <summary>
  /// A null string or any name not listed gives Named, and Match then compares m_Family with that
  /// string. Both "Unfriendly" and "UnFriendly" are accepted.
  /// </summary>
  internal static FamilyType GetFamilyType(string Family)
  {
    switch (Family)
    {
      case "All": return FamilyType.All;
      case "Friendly": return FamilyType.Friendly;
      case "Unfriendly":
      case "UnFriendly": return FamilyType.Unfriendly;
      case "AoE": return FamilyType.AoE;
      case "NotAoE": return FamilyType.NotAoE;
      case "Projectile": return FamilyType.Projectile;
    }
    return FamilyType.Named;
  }
  /// <summary>
  /// For a Projectile family, the ability needs a projectile and no AoE range. So an ability with a
  /// projectile and m_AoeRange 3 matches AoE but not Projectile.
  /// </summary>
  internal bool Match(FamilyType Type, string Name)
  {
    switch (Type)
    {
      case FamilyType.All: return true;
      case FamilyType.Friendly: return m_Friendly;
      case FamilyType.Unfriendly: return !m_Friendly;
      case FamilyType.AoE: return IsAoe();
      case FamilyType.NotAoE: return !IsAoe();
      case FamilyType.Projectile: return m_Projectile != null && !IsAoe();
      default: return m_Family == Name;
    }
  }
  /// <summary>
  /// The spec is split on ';' into one EffectDesc per part. Each array element is a struct, so
  /// calling SetEffect on m_Effects[i] fills the stored element in place.
  /// </summary>
  internal void SetEffect(string Name, CGameDb GameDb)
  {
    if (Name != null)
    {
      string[] SplittedEffect = CToo.GetToken(Name, ';');

      m_Effects = new EffectDesc[SplittedEffect.Length];
      for (int i = 0; i < m_Effects.Length; i++)
        m_Effects[i].SetEffect(SplittedEffect[i], GameDb, this);
    }
    else
      m_Effects = new EffectDesc[0];
  }
  /// <summary>
  /// This is a linear scan of m_Effects, so SetEffect must have run first.
  /// </summary>
  internal bool IsEffect(EffectType Effect)
  {
    for (int i = 0; i < m_Effects.Length; i++)
      if (m_Effects[i].m_Type == Effect)
        return true;
    return false;
  }
  /// <summary>
  /// The returned index is the m_Values row that an effect member modifies.
  /// </summary>
  static B.P GetAbilityMember(string Name, string Context = null)
  {
    return (B.P)CToo.GetIndex(Name, MemberNames, "AbilityMember", Context);
  }
  internal static B.p GetCriticalMode(string Name, string Context = null)
  {
    return (B.p)CToo.GetIndex(Name, CriticalModeNames, "Critical Mode", Context);
  }
  internal static DeflectTarget GetDeflectTarget(string Name, string Context = null)
  {
    return (DeflectTarget)CToo.GetIndex(Name, DeflectTargetNames, "Critical Mode", Context);
  }
  /// <summary>
  /// Loading happens only while m_IconTexture is still null. A missing icon falls back to a GUI
  /// texture, so later calls do nothing. The overlay is tried only on that first load, and only
  /// when it is named.
  /// </summary>
  internal void LoadIcon()
  {
    if (m_IconTexture == null)
    {
      m_IconTexture = CGui.LoadTexture("Gui/Abilities/" + m_Icon, false);
      if (m_IconTexture == null)
        m_IconTexture = CGui.GetTexture(CGui.q.i, CGui.r.A);
      if (m_IconOverlay != null)
        m_OverlayTexture = CGui.LoadTexture("Gui/Abilities/" + m_IconOverlay, false);
    }
  }
  internal string GetName() { return CMenuSys.GetText("Ab" + m_Name); }
  public override string ToString() { return m_Name; }

  /// <summary>
  /// Sets attack power for this ability and the owner's weapon, then pushes the ability's variables
  /// with one stack so NbTick and NbStack are defined. It then formats the text from the owner's
  /// variable dictionary.
  /// </summary>
  internal string GetToolTip(CAncestor Owner, float RemainingCD = 0, CStringBuilder Sb = null)
  {
    Owner.SetAttackPower(this, Owner.GetWeapon(this), Owner.BastardWielding());
    SetVariables(Owner, 1);
    return GetToolTip(Owner.GetVariables(), RemainingCD, Owner, Sb:Sb);
  }
  /// <summary>
  /// Builds the text into Sb. With no Sb, it clears and fills the shared CGame.akg builder and
  /// returns its text; with a caller's Sb, it appends and returns a fixed marker string. A positive
  /// RemainingTime switches to tick mode: a time-left line replaces the cast block, and "Tick" text
  /// is preferred.
  /// </summary>
  internal string GetToolTip(Dictionary<string, double> Variables, float RemainingCD = 0, CEntity Owner = null, bool ShowName = true, float RemainingTime = 0, CStringBuilder Sb = null, CDot Dot = null)
  {
    bool SbIsNull = false;
    bool IsTick = RemainingTime > 0;
    CToon Toon = Owner as CToon;
    CWeaponDesc Weapon = (Toon == null) ? null : Toon.GetWeaponDesc(b.c.F);
    double ParentDmg;
    // Effect formulas may read ParentDmg, so the key is created when absent. The original value,
    // or 0, is put back after the tip values have been computed.
    if (!Variables.TryGetValue("ParentDmg", out ParentDmg))
      Variables["ParentDmg"] = 0;
    if (Sb == null)
    {
      Sb = CGame.akg;
      Sb.Length = 0;
      SbIsNull = true;
    }

    if (ShowName)
    {
      Sb += CGui.Bold(GetName());
      Sb += "\n";
    }
    int ManaCost;
    float Haste;
    CInterpreter.F CastTime;
    float SpeedValue;
    float CooldownValue;
    string TempStr;
    int NbTick, FinalDamage;
    float TickSpeed;
    float Damage;
    if (IsTick)
    {
      Sb += "\n";
      Sb += string.Format(CMenuSys.GetText("AbTimeleft"), GetFormattedTime(RemainingTime, "0"));
    }
    else if (Owner != null)//For Cast Bar and Ability Bar, adding the speed and CD
    {
      Sb += "\n";
      if (m_ManaCost != null)
      {
        // For toons, the mana cost comes from the toon itself; for other owners, the formula is
        // evaluated as an int against the given variables.
        ManaCost = (Toon == null) ? EvalInt(m_ManaCost, Variables) : Toon.GetManaCost(this);
        Sb += string.Format(CMenuSys.GetText("AbManaCost"), ManaCost);
        Sb += "\n";
      }

      Haste = 1;
      // Haste is applied only to owners whose afr is at or above CEntity.T.b, which are then cast
      // to CAncestor.
      if (Owner != null && Owner.afr >= CEntity.T.b)
        Haste = ((CAncestor)Owner).GetHaste();

      // For owners of type c, the cooldown falls back to CToon.chu when neither a cooldown nor a
      // global cooldown formula exists; other owners fall back to m_Speed.
      CastTime = GetCoolDown(Owner.afr == CEntity.T.c);

      SpeedValue = Eval(m_Speed, Variables) * Haste;
      CooldownValue = Eval(CastTime, Variables);

      // Speed and cooldown are seeded, and phase-v.a talents and dots are run in tip mode. The
      // modified values are read back only when something reported applying. For example, a speed
      // of 2 with haste 0.8 shows 1.6 unless an effect changes it.
      Set(B.P.f, SpeedValue);
      Set(B.P.i, CooldownValue);

      if (ApplyAllEffects(CTalentDesc.v.a, Toon, this, null, Weapon, B.j.e, null, true, Variables))
      {
        SpeedValue = Get(B.P.f);
        CooldownValue = Get(B.P.i);
      }

      // A zero speed prints the "instant" text; otherwise up to two decimals are shown, so 1.5
      // prints as "1.5" and 2 as "2".
      TempStr = string.Format(CMenuSys.GetText("AbSpeed"), (CMath.IsZero(SpeedValue) ? CMenuSys.GetText("AbInstant") : SpeedValue.ToString("0.##") + CMenuSys.GetText(c.b.aL, 0)));
      if (m_Channeled)
        TempStr += " " + CMenuSys.GetText("AbChanneled");
      if (m_WeaponSpeed)
      {
        TempStr += " (";
        TempStr += CMenuSys.GetText("WeaponBased");
        TempStr += ")";
      }
      if ((m_CastMode & CastFlags.NoQueue) != 0)
      {
        TempStr += " (";
        TempStr += CMenuSys.GetText("AbNoQueue");
        TempStr += ")";
      }
      Sb += CToo.BreakLine(TempStr);
      Sb += "\n";

      // Cooldowns above 10000 are left out of the text, together with the remaining-cooldown line.
      if (CooldownValue <= 10000)
      {
        TempStr = string.Format(CMenuSys.GetText("AbCD"), GetFormattedTime(CooldownValue));
        // The weapon-based tag is added when the cooldown formula refers to the WpSpeed variable.
        if (CastTime.ContainVariable("WpSpeed"))
        {
          TempStr += " (";
          TempStr += CMenuSys.GetText("WeaponBased");
          TempStr += ")";
        }
        Sb += CToo.BreakLine(TempStr);
        if (RemainingCD > 0)
        {
          Sb += "\n";
          Sb += string.Format(CMenuSys.GetText("AbCDleft"), GetFormattedTime(RemainingCD, "0"));
        }
      }
      if (Is(CastFlags.PartyCD))
      {
        Sb += "\n";
        Sb += CMenuSys.GetText("PartyCD");
      }

      if (!m_SelfTarget)
      {
        Sb += "\n";
        // For a ranged ability the distance comes from GetRange, so a weapon-dependent ability
        // shows its weapon's range when one is given.
        Sb += (IsRanged() ? string.Format(CMenuSys.GetText("AbRangeDist"), GetRange(Weapon)) : CMenuSys.GetText("AbMeleeRange"));
      }
      if (IsAoe())
      {
        Sb += "\n";
        Sb += string.Format(CMenuSys.GetText("AbAoeRange"), m_AoeRange.ToString("0.#"));
      }
      if (Is(CastFlags.OutsideCombat))
      {
        Sb += "\n";
        TempStr = CMenuSys.GetText("AbNoCombat");
        // While the party is fighting, the out-of-combat notice is wrapped with ColorTag(…,
        // false).
        if (CGame.Get().ako.Fighting)
          TempStr = CGui.ColorTag(TempStr, false);
        Sb += TempStr;
      }
    }
    if (Is(CastFlags.OnlyOne))
    {
      Sb += "\n";
      Sb += CMenuSys.GetText("OnlyOneTarget");
    }

    if (!m_Friendly)
    {
      // The damage-type line is shown only for unfriendly abilities that have a direct or dot
      // damage formula.
      if (m_Damage != null || m_DotDamage != null)
      {
        Sb += "\n";
        Sb += string.Format(CMenuSys.GetText("AbDamageType"), CMenuSys.GetText("Dmg" + CGameDb.DamageTypeNames[(int)m_DamageType]));
      }
    }
    TempStr = null;

    // Tick mode first tries the "Tick" text for this ability and falls back to "Desc". When
    // neither exists, the whole numbers block is skipped.
    if (IsTick)
      TempStr = CMenuSys.GetText("Tick" + m_Name, false);
    if (TempStr == null)
      TempStr = CMenuSys.GetText("Desc" + m_Name, false);
    if (TempStr != null)
    {
      // Non-channeled abilities seed their direct damage and run phase-v.b effects in tip mode;
      // channeled ones show 0 direct damage.
      if (!m_Channeled)
      {
        Set(B.P.A, GetDamage(Variables));
        ApplyAllEffects(CTalentDesc.v.b, Toon, this, null, Weapon, B.j.e, null, true, Variables);
      }
      else
        Set(B.P.A, 0);
      if (Dot == null)
      {
        // The tick-speed ratio is the possibly modified tick time divided by the base one. For
        // example, an effect that turns a 3-second tick into 2.4 gives 0.8. Haste multiplies it
        // for dots with a damage formula unless NoDotHaste is set.
        TickSpeed = Get(B.P.B) / m_TickTime;
        if (!Is(CastFlags.NoDotHaste))
        {
          if (m_DotDamage != null || m_DotDamageEnd != null)
            if (Owner != null && Owner.afr >= CEntity.T.B)
              TickSpeed *= ((CAncestor)Owner).GetHaste();
        }
        NbTick = GetInt(B.P.b);
      }
      else
      {
        // A live dot supplies its own current tick speed and tick count instead of values
        // recomputed from the formulas.
        TickSpeed = Dot.aew;
        NbTick = Dot.aet;
      }
      // Damage is read before GetTotalDotDamage, because that call overwrites the same row once
      // per tick. The row is then reseeded with the end damage for phase v.E.
      Damage = Get(B.P.A);
      FinalDamage = Mathf.RoundToInt(Damage);
      int TotalDmg = GetTotalDotDamage(Toon, Variables, Weapon, NbTick);
      Set(B.P.A, GetDotDamageEnd(Variables));

      ApplyAllEffects(CTalentDesc.v.E, Toon, this, null, Weapon, B.j.e, null, true, Variables);

      int FinalDotDmg = GetInt(B.P.A);
      // Time is set to 1 and left there. ParentDmg is set to 1 unless ShowAbsoluteParentDmg is
      // set, so a formula such as ParentDmg*0.3 evaluates to 0.3 and is shown as a ratio.
      Variables["Time"] = 1;
      float OldDamage = Damage;
      if (!Is(CastFlags.ShowAbsoluteParentDmg))
        Variables["ParentDmg"] = 1;
      for (int i = 0; i < Mathf.Min(m_Effects.Length, m_TipStrings.Length); i++)
      {
        // The effect is applied to a value of 1. For a relative 1.25: 1 + 1×0.25 = 1.25, the delta
        // is 0.25, scaled ×100 that is 25, and the text is "25%". For 0.8: 1×0.8, the delta is
        // 0.2, giving "20%". For an absolute +5 shown as a delta: 5.
        if (EffectShowDelta[(int)m_Effects[i].m_Type])
          m_TipValues[i] = Mathf.Abs(m_Effects[i].ApplyModifier(1, 1, Variables) - 1);
        else
          m_TipValues[i] = m_Effects[i].ApplyModifier(1, 1, Variables);
        // The negate flag picks the colour used by ColorTag for that tip value.
        m_TipSigns[i] = m_Effects[i].m_Negate;

        // Relative effects, and absolute effects on a percent member, are scaled by 100 before
        // formatting.
        if (!m_Effects[i].m_Absolute || m_Effects[i].IsPercent())
          m_TipValues[i] *= 100;

        if (EffectTwoDigits[(int)m_Effects[i].m_Type])
          m_TipStrings[i] = m_TipValues[i].ToString("0.##");
        else
          m_TipStrings[i] = m_TipValues[i].ToString("0");

        if (!m_Effects[i].m_Absolute)
          m_TipStrings[i] += "%";
      }
      Variables["ParentDmg"] = ParentDmg;

      // Placeholder {6} uses the unrounded direct damage multiplied by the projectile's
      // BonusDamage and floored. Placeholder {0} is the rounded damage without that bonus.
      if (m_Projectile != null)
        OldDamage *= m_Projectile.BonusDamage;

      // Placeholder map: {0} damage, {1} total dot damage, {2} duration, {3} end damage, {4} max
      // stack, {5}/{9}/{10} the three tip strings, {7}/{8} opening colour tags for the text to
      // use, and {11}-{13} the raw tip values.
      TempStr = string.Format(TempStr,
        CGui.Bold(CGui.ColorTag(FinalDamage.ToString(), m_Friendly)),
        CGui.Bold(CGui.ColorTag(TotalDmg.ToString(), m_Friendly)),
        CGui.Bold(CGui.ColorTag(GetFormattedTime(m_TickTime * NbTick * TickSpeed), "ffffff")),
        CGui.Bold(CGui.ColorTag(FinalDotDmg.ToString(), m_Friendly)),
        CGui.Bold(CGui.ColorTag(m_MaxStack.ToString(), "ffffff")),
        CGui.Bold(CGui.ColorTag(m_TipStrings[0], m_TipSigns[0])),
        CGui.Bold(CGui.ColorTag(Mathf.FloorToInt(OldDamage).ToString(), m_Friendly)),
        "<color=#60ff60ff>",
        "<color=#ff3030ff>",
        CGui.Bold(CGui.ColorTag(m_TipStrings[1], m_TipSigns[1])),
        CGui.Bold(CGui.ColorTag(m_TipStrings[2], m_TipSigns[2])),
        m_TipValues[0], m_TipValues[1], m_TipValues[2]);
      Sb += "\n\n";
      // The description is coloured and wrapped at 40 characters straight into Sb.
      CToo.BreakLine(CGui.ColorTag(TempStr, "f4bc02"), 40, Sb);
    }
    if (m_Weapons != null && Toon != null)//Weapon Required
    {
      Sb += "\n\n";
      // The opening colour tag depends on whether the toon's current weapon passes IsAllowed, and
      // the tag is closed after the weapon list.
      Sb += (IsAllowed(Weapon) ? "<color=#60ff60ff>" : "<color=#ff3030ff>");
      Sb += CMenuSys.GetText("AbRequire");
      Sb += ": ";
      GetWeaponRequirement(Sb);
      Sb += "</color>";
    }

    if (SbIsNull)
      return Sb.ToString();
    return "String Added to Sb";
  }
  /// <summary>
  /// With NbTick 0, the count comes from the formula. Tick i is evaluated with Time = (i+1)/NbTick,
  /// so four ticks use 0.25, 0.5, 0.75 and 1. Each tick goes through phase v.b (channeled) or v.D
  /// effects in tip mode and is rounded before summing. Afterwards Time is left at 1 and the damage
  /// row holds the last tick.
  /// </summary>
  internal int GetTotalDotDamage(CToon Toon, Dictionary<string, double> Variables, CWeaponDesc Weapon = null, int NbTick = 0)
  {
    int FinalDamage = 0;
    if (m_DotDamage != null)
    {
      if (NbTick == 0)
        NbTick = GetNbDotTick(Toon, Variables);
      for (int i = 0; i < NbTick; i++)
      {
        Variables["Time"] = (i + 1f) / NbTick;
        Set(B.P.A, GetDotDamage(Variables));

        ApplyAllEffects((m_Channeled ? CTalentDesc.v.b : CTalentDesc.v.D), Toon, this, null, Weapon, B.j.e, null, true);

        FinalDamage += Mathf.RoundToInt(Get(B.P.A));
      }
    }
    return FinalDamage;
  }
  /// <summary>
  /// Under 60 seconds only seconds are shown, with the singular text at 1 or below (0.5 is
  /// singular). For 90 it shows 1 minute 30 seconds. For 120 it shows 2 minutes, because a zero
  /// remainder is dropped.
  /// </summary>
  internal static string GetFormattedTime(float Time, string SecondFormat = "0.##")
  {
    if (Time < 60)
      return Time.ToString(SecondFormat) + " " + CMenuSys.GetText(Time > 1 ? "AbSeconds" : "AbSecond");
    int Min = (int)(Time / 60);
    Time = Time % 60;
    string Str = Min + " " + CMenuSys.GetText(Min > 1 ? "AbMinutes" : "AbMinute");
    if (!CMath.IsZero(Time))
      Str += " " + Time.ToString(SecondFormat) + " " + CMenuSys.GetText(Time > 1 ? "AbSeconds" : "AbSecond");
    return Str;
  }

  internal CStringBuilder GetWeaponRequirement(CStringBuilder Sb)
  {
    return GetWeaponRequirement(Sb, m_Weapons);
  }
  /// <summary>
  /// Entries are joined with ", ". A negative weapon kind has its sign removed, and when it is the
  /// first entry the "all except" text is put in front. Entries whose xt is neither ce.B nor ce.c
  /// are formatted through the WeaponTip pattern with both names; the rest show only the kind name.
  /// </summary>
  internal static CStringBuilder GetWeaponRequirement(CStringBuilder Sb, B.q[] Weapon)
  {
    string Tip = CMenuSys.GetText("WeaponTip");
    // When the WeaponTip text is empty, the WeaponAll text is written first.
    if (Tip.Length == 0)
      Sb += CMenuSys.GetText("WeaponAll");
    for (int i = 0; i < Weapon.Length; i++)
    {
      if (i > 0)
        Sb += ", ";
      CWeaponDesc.cf Kind = Weapon[i].A;
      if ((int)Kind < 0)
      {
        Kind = (CWeaponDesc.cf)(-(int)Kind);
        if (i == 0)
          Sb += CMenuSys.GetText("AllExceptTip") + " ";
      }
      if (Weapon[i].xt != CWeaponDesc.ce.B && Weapon[i].xt != CWeaponDesc.ce.c)
        Sb += string.Format(Tip, CWeaponDesc.GetName(Kind), CWeaponDesc.GetName(Weapon[i].xt));
      else
        Sb += CWeaponDesc.GetName(Kind);
    }
    return Sb;
  }

  /// <summary>
  /// The order of preference is an explicit global cooldown formula, then m_Speed for ancestors
  /// whose afr is CEntity.T.C, then a fixed 6.
  /// </summary>
  internal float GetGlobalCoolDown(CAncestor Ancestor)
  {
    if (m_GlobalCoolDown != null)
      return Ancestor.Eval(m_GlobalCoolDown);
    if (Ancestor.afr == CEntity.T.C)
      return Ancestor.Eval(m_Speed);
    return 6;
  }
  /// <summary>
  /// This returns a formula rather than a value: the global cooldown formula if present, m_Speed
  /// for non-toons, and the toon default CToon.chu otherwise.
  /// </summary>
  internal CInterpreter.F GetGlobalCoolDown(bool ForToon)
  {
    if (m_GlobalCoolDown != null)
      return m_GlobalCoolDown;
    if (!ForToon)
      return m_Speed;
    return CToon.chu;
  }
  /// <summary>
  /// Without its own cooldown formula, the ability uses its global cooldown; the formula overload
  /// below follows the same rule.
  /// </summary>
  internal float GetCoolDown(CAncestor Ancestor)
  {
    if (m_CoolDown != null)
      return Ancestor.Eval(m_CoolDown);
    return GetGlobalCoolDown(Ancestor);
  }
  internal CInterpreter.F GetCoolDown(bool ForToon)
  {
    if (m_CoolDown != null)
      return m_CoolDown;
    return GetGlobalCoolDown(ForToon);
  }
  /// <summary>
  /// Self-targeted abilities never need a target. Otherwise a target is needed unless the ability
  /// is a non-ranged AoE without a projectile. For example, m_Range 0 and m_AoeRange 5 with no
  /// projectile gives false.
  /// </summary>
  internal bool NeedTarget()
  {
    return (!m_SelfTarget && (IsRanged() || (!IsAoe() || m_Projectile != null)));
  }
  internal bool NeedMana()
  {
    return (m_ManaCost != null);
  }
  /// <summary>
  /// Whether an ability is a dot depends only on m_TickTime, not on whether dot formulas exist.
  /// </summary>
  internal bool IsDot()
  {
    return (m_TickTime > 0);
  }
  /// <summary>
  /// A damage type of B.j.E defers to the weapon's type, falling back to B.j.A when no weapon is
  /// given.
  /// </summary>
  internal B.j GetDamageType(CWeaponDesc Weapon = null)
  {
    if (m_DamageType == B.j.E)
      return (Weapon == null) ? B.j.A : (B.j)(int)Weapon.cla;
    return m_DamageType;
  }
  internal float GetDamageRand(CWeaponDesc Weapon)
  {
    if (m_WeaponDependant && Weapon != null)
      return Weapon.clb;
    return m_DamageRand;
  }
  /// <summary>
  /// The weapon's range replaces m_Range only for weapon-dependent abilities whose weapon has a
  /// positive range.
  /// </summary>
  internal float GetRange(CWeaponDesc Weapon)
  {
    if (m_WeaponDependant && Weapon != null && Weapon.D > 0)
      return Weapon.D;
    return m_Range;
  }

  /// <summary>
  /// Nothing is spawned without m_Fx. "CFx" only enables the CFxStarter under Parent, and only in
  /// phase B.L.a. Every other fx is gated by phase and delay, then loaded, placed, parented
  /// according to m_FxLink, and finally either kept in m_LastFx or handed to DestroyPS.
  /// </summary>
  internal void SpawnFx(Vector3 Origin, Vector3 Pos, Quaternion Rot, float Height = 0, Transform Parent = null, B.L Phase = B.L.A, double HitTime = 0)
  {
    if (m_Fx != null)
    {
      if (m_Fx == "CFx")
      {
        if (Parent != null && Phase == B.L.a)
        {
          CFxStarter Starter = CGame.GetComponentInChildren<CFxStarter>(Parent);
          if (Starter != null)
          {
            Starter.enabled = true;
            Starter.Spawn();
          }
          else
            Debug.LogError(string.Format("{0} doesn't have a CFxStarter component", Parent.name));
        }
        return;
      }
      if (CMath.IsZero(m_FxDelay))
      {
        if (Phase != B.L.A)
          return;
      }
      else
      {
        if (Phase == B.L.A)
          return;
        double SpawnEvent = HitTime + m_FxDelay;
        // The && binds first, so this skips when the spawn time is at or past CGame.ale. Outside
        // phase B.L.a, it also skips when the spawn time is before CGame.alf.
        if (Phase != B.L.a && SpawnEvent < CGame.Get().alf ||
          SpawnEvent >= CGame.Get().ale)
          return;
      }

      if (m_FxObject == null)
        m_FxObject = Resources.Load("Models/Fx/" + m_Fx, typeof(GameObject));
      if (m_FxObject != null)
      {
        // FspToTarget skips the height lift because SetInstantHitPos adds the scaled height
        // itself.
        if (m_FxLink != FxLink.FspToTarget)
          Pos.y += Height * m_FxHeightRatio;//Height Hack
        if (m_FxLerp > 0)
        {
          // Ray normalises its direction, so the 0.01 check only rejects Pos equal to Origin. A
          // hit on the parent's first collider within 100 units moves Pos toward the hit point by
          // m_FxLerp.
          if (Parent != null && m_FxLink != FxLink.FrontCell)
          {
            Ray ray = new Ray(Origin, Pos - Origin);
            if (ray.direction.sqrMagnitude > 0.01f)
            {
              RaycastHit hit;
              Collider Coll = Parent.GetComponentInChildren<Collider>();
              if (Coll != null && Coll.Raycast(ray, out hit, 100))
                Pos = CMath.Lerp(Pos, hit.point, m_FxLerp);
            }
          }
          else
            Pos = Vector3.Lerp(Pos, Origin, m_FxLerp);
        }
        GameObject Fx = Object.Instantiate(m_FxObject, Pos, Rot) as GameObject;
        // Base parents the fx to Parent unless m_FreeFx is set. Fsp snaps it onto the "_FSP"
        // child, or only copies that child's position when free. FspToTarget starts the homing
        // coroutine. FrontCell leaves the fx unparented.
        if (Parent != null)
          switch (m_FxLink)
          {
            case FxLink.Base: if (!m_FreeFx) Fx.transform.parent = Parent; break;
            case FxLink.Fsp:
              GameObject HandBone = CGame.FindInChildren(Parent, "_FSP");
              if (!m_FreeFx)
              {
                Fx.transform.SetParent(HandBone.transform, false);
                Fx.transform.localPosition = Vector3.zero;
              }
              else
                Fx.transform.position = HandBone.transform.position;
              break;
            case FxLink.FspToTarget:
              CGame.Get().StartCoroutine(SetInstantHitPos(Fx.transform, Parent, Height));
              break;
          }

        if (m_KeepFx)
          m_LastFx = Fx;
        else
          CGame.DestroyPS(Fx);
      }
      else
        Debug.LogWarning(string.Format("Fx '{0}' for Ability '{1}' not found", m_Fx, m_Name));
    }
  }
  /// <summary>
  /// Waits one frame, then aims at the target's position plus the scaled height as it is on that
  /// frame. It moves a fifth of the offset on each of the next five frames, so the fx arrives over
  /// five frames. Unless m_FreeFx is set, it is parented to the target, keeping its world position,
  /// so it also follows the target's moves.
  /// </summary>
  internal IEnumerator SetInstantHitPos(Transform Fx, Transform Target, float TargetHeight)
  {
    yield return null;
    Vector3 Pos;
    Pos.x = 0;
    Pos.y = TargetHeight * m_FxHeightRatio;
    Pos.z = 0;
    Vector3 Dir = (Pos + Target.position - Fx.position) / 5;
    if (!m_FreeFx)//If Fx shouldnt be set free
      Fx.SetParent(Target, true);

    for (int i = 0; i < 5; i++)
    {
      yield return null;
      Fx.Translate(Dir, Space.World);
    }
  }

  /// <summary>
  /// A channeled ability with a dot formula counts as direct damage here and is excluded from
  /// IsDotDamaging, so the two never both hold for it.
  /// </summary>
  internal bool IsDamaging()
  {
    return (m_Damage != null || (m_Channeled && m_DotDamage != null));
  }
  internal bool IsDotDamaging()
  {
    return (m_DotDamage != null && !m_Channeled);
  }
  internal bool IsAoe()
  {
    return m_AoeRange > 0;
  }
  internal bool IsRanged()
  {
    return m_Range > 0;
  }
  /// <summary>
  /// True when any bit of Mode is set, so a combined mask tests "any of", not "all of".
  /// </summary>
  internal bool Is(CastFlags Mode)
  {
    return ((m_CastMode & Mode) != 0);
  }
  /// <summary>
  /// When m_Weapons is set, Weapon must not be null, because its fields are read.
  /// </summary>
  internal bool IsAllowed(CWeaponDesc Weapon)
  {
    if (m_Weapons == null) return true;
    return CClassDesc.IsAllowed(m_Weapons, Weapon.ckw, Weapon.ckz);
  }
  /// <summary>
  /// Returns the fractional tick index. With a TotalTime of 4, m_ChannelEnd 0.25 (3 active seconds)
  /// and 6 ticks, 1.5 seconds after the start gives 1.5 × 6 / 3 = 3.
  /// </summary>
  internal float GetChannelTick(double CurrentTime, double StartTime, float TotalTime, CAncestor Ancestor)
  {
    return (float)((CurrentTime - StartTime) * GetNbDotTick(Ancestor) / (TotalTime * (1 - m_ChannelEnd)));
  }
  /// <summary>
  /// This is the inverse of GetChannelTick: with the same numbers, tick 3 falls at StartTime + 4 ×
  /// 0.75 × 3 / 6 = StartTime + 1.5.
  /// </summary>
  internal double GetChannelTickTime(int CurrentTick, double StartTime, float TotalTime, CAncestor Ancestor)
  {
    return StartTime + (TotalTime * (1 - m_ChannelEnd) * CurrentTick / GetNbDotTick(Ancestor));
  }
  /// <summary>
  /// Sets AbSpeed, CD and GCD on the ancestor so formulas can read them. NbTick and NbStack are
  /// written only when NbStack is 0 or more, so the default -1 leaves earlier values in place.
  /// </summary>
  internal void SetVariables(CAncestor Ancestor, int NbStack = -1)
  {
    Ancestor.SetVar("AbSpeed", Ancestor.Eval(m_Speed));
    Ancestor.SetVar("CD", GetCoolDown(Ancestor));
    Ancestor.SetVar("GCD", GetGlobalCoolDown(Ancestor));
    if (NbStack >= 0)
    {
      Ancestor.SetVar("NbTick", GetNbDotTick(Ancestor));
      Ancestor.SetVar("NbStack", NbStack);
    }
  }
  /// <summary>
  /// Channeled abilities take their damage from the dot formula with one stack. Otherwise the
  /// ancestor's ability variables are refreshed before the direct formula is evaluated.
  /// </summary>
  internal float GetDamage(CAncestor Ancestor)
  {
    if (m_Channeled)
      return GetDotDamage(Ancestor, 1);
    if (m_Damage == null)
      return 0;
    SetVariables(Ancestor);
    return Ancestor.Eval(m_Damage);
  }
  /// <summary>
  /// Unlike the ancestor overload, this one writes no variables; the dictionary must already hold
  /// everything the formula reads.
  /// </summary>
  internal float GetDamage(Dictionary<string, double> Variables)
  {
    if (m_Channeled)
      return GetDotDamage(Variables);
    if (m_Damage == null)
      return 0;
    return (float)m_Damage.GetValue(Variables);
  }
  internal float GetDotDamage(CAncestor Ancestor, int NbStack)
  {
    if (m_DotDamage == null)
      return 0;
    SetVariables(Ancestor, NbStack);
    return Ancestor.Eval(m_DotDamage);
  }
  /// <summary>
  /// The per-level base dictionary is created on first use and then copied, so setting PowLvl,
  /// NbTick and NbStack does not change the shared one.
  /// </summary>
  internal Dictionary<string, double> GetDotVariable(int Level, int NbStack, int GenLevel)
  {
    if (CDictionary.A[Level] == null)
      CDictionary.Init(Level);
    Dictionary<string, double> Stats = new Dictionary<string, double>(CDictionary.A[Level]);
    Stats["PowLvl"] = GenLevel;
    Stats["NbTick"] = GetNbDotTick(Stats);
    Stats["NbStack"] = NbStack;
    return Stats;
  }
  internal float GetDotDamage(Dictionary<string, double> Variables)
  {
    if (m_DotDamage == null)
      return 0;
    return (float)m_DotDamage.GetValue(Variables);
  }
  internal float GetDotDamageEnd(CAncestor Ancestor, int NbStack)
  {
    if (m_DotDamageEnd == null)
      return 0;
    SetVariables(Ancestor, NbStack);
    return Ancestor.Eval(m_DotDamageEnd);
  }
  internal float GetDotDamageEnd(Dictionary<string, double> Variables)
  {
    if (m_DotDamageEnd == null)
      return 0;
    return (float)m_DotDamageEnd.GetValue(Variables);
  }

  /// <summary>
  /// Splits the string on single spaces and matches each token against CastModeNames, ignoring
  /// case; unknown tokens log a warning. For example, "SelfTarget CantStop" gives SelfTarget,
  /// Friendly, CantStop, CantInterrupt and BindSound. A null string gives None.
  /// </summary>
  internal static CastFlags GetCastMode(string Str)
  {
    CastFlags CastMode = CastFlags.None;
    if (Str != null)
    {
      string[] Tokens = Str.Split(' ');
      bool NotFriendly = false;
      bool DontBindSound = false;
      for (int k = 0; k < Tokens.Length; k++)
      {
        // "Unfriendly" and "DontBindSound" are matched case-sensitively. "Unfriendly" clears any
        // Friendly set earlier and stops a later SelfTarget from adding it again.
        if (Tokens[k] == "Unfriendly")
        {
          CastMode &= ~CastFlags.Friendly;
          NotFriendly = true;
        }
        else if (Tokens[k] == "DontBindSound")
        {
          DontBindSound = true;
        }
        else
        {
          int i = 0;
          for (; i < CastModeNames.Length; i++)
          {
            if (string.Equals(CastModeNames[i], Tokens[k], System.StringComparison.OrdinalIgnoreCase))
            {
              CastFlags Mode = (CastFlags)(1 << i);
              CastMode |= Mode;
              if (Mode == CastFlags.SelfTarget && !NotFriendly)
                CastMode |= CastFlags.Friendly;//SelfTarget force Friendly
              break;
            }
          }
          if (i == CastModeNames.Length)
            Debug.LogWarning(Tokens[k] + " is not a recognized Cast Mode");
        }
      }
      //CantStop imply CantInterrupt
      if ((CastMode & CastFlags.CantStop) != 0)
        CastMode |= CastFlags.CantInterrupt;
      if (!DontBindSound && (CastMode & CastFlags.SelfTarget) != 0)
        CastMode |= CastFlags.BindSound;
    }
    return CastMode;
  }

  /// <summary>
  /// Both wrappers require a non-null formula.
  /// </summary>
  internal static float Eval(CInterpreter.F Tree, Dictionary<string, double> Variables)
  {
    return (float)Tree.GetValue(Variables);
  }
  internal static int EvalInt(CInterpreter.F Tree, Dictionary<string, double> Variables)
  {
    return Tree.GetValueInt(Variables);
  }

  /// <summary>
  /// Writing both columns makes this value the base that later relative increases scale from; see
  /// ApplyModifier.
  /// </summary>
  internal static void Set(B.P Member, float Value)
  {
    m_Values[m_Depth][(int)Member, 0] = m_Values[m_Depth][(int)Member, 1] = Value;
  }
  internal static float Get(B.P Member)
  {
    return m_Values[m_Depth][(int)Member, 1];
  }
  /// <summary>
  /// Rounds with Mathf.RoundToInt, where halves go to the even neighbour, so 2.5 gives 2 and 3.5
  /// gives 4.
  /// </summary>
  internal static int GetInt(B.P Member)
  {
    return Mathf.RoundToInt(m_Values[m_Depth][(int)Member, 1]);
  }
  /// <summary>
  /// Seeds the current depth's rows for a phase. Phase v.B zeroes four rows and sets D to 1. The
  /// damage phases (v.b, v.c, v.D, v.d) seed threat, tick time, tick count, max stack and c. Phase
  /// v.i sets D to 1. Other phases leave rows as they are, and the damage row is always left for
  /// the caller to Set.
  /// </summary>
  internal void SetContext(CTalentDesc.v Phase, CAncestor Ancestor, Dictionary<string, double> Variables = null)
  {
    switch (Phase)
    {
      case CTalentDesc.v.B:
        Set(B.P.g, 0);
        Set(B.P.H, 0);
        Set(B.P.h, 0);
        Set(B.P.I, 0);
        Set(B.P.D, 1);
        break;
      case CTalentDesc.v.b:
      case CTalentDesc.v.c:
      case CTalentDesc.v.D:
      case CTalentDesc.v.d:
        // This evaluates m_Threat without variables, so in these phases the ability must have a
        // threat formula.
        Set(B.P.a, (float)m_Threat.GetValue());
        Set(B.P.B, m_TickTime);
        Set(B.P.b, GetNbDotTick(Ancestor, Variables));
        Set(B.P.C, m_MaxStack);
        Set(B.P.c, 0);
        break;
      case CTalentDesc.v.i:
        Set(B.P.D, 1);
        break;
    }
  }
  /// <summary>
  /// An ancestor's own variables take priority over the dictionary argument.
  /// </summary>
  internal int GetNbDotTick(CAncestor Ancestor, Dictionary<string, double> Variables = null)
  {
    if (Ancestor == null)
      return GetNbDotTick(Variables);
    return GetNbDotTick(Ancestor.GetVariables());
  }
  /// <summary>
  /// A missing formula gives 0 ticks. A result below 0.5 warns and gives 1. Otherwise the result is
  /// rounded, so 2.4 gives 2 and 0.6 gives 1.
  /// </summary>
  internal int GetNbDotTick(Dictionary<string, double> Variables = null)
  {
    if (m_DotNbTick == null)
      return 0;
    float NbTickFloat;
    if (Variables == null)
      NbTickFloat = (float)m_DotNbTick.GetValue();
    else
      NbTickFloat = (float)m_DotNbTick.GetValue(Variables);
    if (NbTickFloat < 0.5f)
    {
      Debug.LogWarning(string.Format("DotNbTick should be bigger than 0.5f (it's {0} for Ability {1})", NbTickFloat, m_Name));
      return 1;
    }
    return Mathf.RoundToInt(NbTickFloat);
  }

  /// <summary>
  /// Unpacks the combat event's attacker, ability, target, weapon and damage type into the full
  /// overload, and passes the event along.
  /// </summary>
  internal static bool ApplyAllEffects(CTalentDesc.v Phase, CCombatEvent Ce)
  {
    return ApplyAllEffects(Phase, Ce.A as CAncestor, Ce.adw, Ce.adv, Ce.adx as CWeaponDesc, Ce.adz, Ce);
  }
  /// <summary>
  /// Order of work: raise the ability's recursion count and seed its context. Then apply every dot
  /// on the attacker's list that sits on the attacker, except in phase v.A. For toons, run the
  /// talent points of this phase, possibly casting their abilities one depth deeper. Finally mirror
  /// the call to the target with its companion phase. The result is true if anything reported
  /// applying.
  /// </summary>
  internal static bool ApplyAllEffects(CTalentDesc.v Phase, CAncestor Attacker, CAbilityDesc Ability, CAncestor Target = null, CWeaponDesc ToonWeapon = null, B.j DamageType = B.j.e, CCombatEvent Ce = null, bool ForTip = false, Dictionary<string, double> Variables = null)
  {
    bool Applied = false;
    if (Ability != null)
    {
      Ability.m_Recursion++;
      Ability.SetContext(Phase, Attacker, Variables);
    }
    if (Ce == null)
      DamageType = Ability.GetDamageType(ToonWeapon);
    if (Attacker != null)
    {
      if (Phase != CTalentDesc.v.A)
      {
        CDotList DotList = CGame.Get().GetDotList(Attacker);
        // Next is read before the dot applies its effects, so a dot that removes or finishes
        // itself (for example through Jump or Dispel) does not cut the walk short.
        for (CDot Dot = ((CChainList)DotList).A as CDot, Next; Dot != null; Dot = Next)
        {
          Next = ((CChainElement)Dot).a as CDot;
          if (Dot.aep == Attacker)
            Applied |= Dot.aeq.ApplyEffects(Phase, ForTip, Attacker, Target, Ability, Dot, null, Ce);
        }
      }
      if (Attacker.afr == CEntity.T.c)
      {
        // In phase v.b, a combat event is processed only when its ady is at least
        // CCombatEvent.S.c; tip and event-less calls always pass.
        if (Phase != CTalentDesc.v.b || Ce == null || Ce.ady >= CCombatEvent.S.c)
        {
          CToon Toon = Attacker as CToon;
          // Phase v.i reuses the talent list of phase v.B.
          CChainList List = Toon.cjv.A[(int)(Phase != CTalentDesc.v.i ? Phase : CTalentDesc.v.B)];
          double LastTalentX;
          // Remembers the toon's TalentX so it can be restored after the loop. When none existed,
          // the last point's scale is left behind.
          bool IsntFirst = Toon.chz.TryGetValue("TalentX", out LastTalentX);
          for (CToon.I Points = List.A as CToon.I; Points != null; Points = ((CChainElement)Points).a as CToon.I)
          {
            Toon.SetVar("TalentX", Points.GetBaseScale());
            if (Points.A.Match(Toon, Ability, ToonWeapon, DamageType, Target, Ce))
            {
              Points.A.SetVar(Toon);
              if (Points.A.Duration != 0)
              {
                // A talent with a cooldown (Duration) is skipped until its next-ready time ckj;
                // otherwise ckj is pushed ahead by Duration.
                if (Points.ckj > CGame.Get().ale)
                  continue;
                Points.ckj = CGame.Get().ale + Points.A.Duration;
              }

              CAncestor NewTarget = null;
              for (int i = 0; i < Points.A.Apply.Length; i++)
              {
                CAbilityDesc Abi = Points.A.Apply[i];
                // When nested, a talent may not cast the very ability that triggered it.
                if (Abi == Ability && m_Depth > 0)
                  continue;
                while (true)
                {
                  // A new target is chosen when there is an initial target, or when the talent's
                  // target rule is one of the four that need none. Only rule B.Q.D gives more than
                  // one target; the others end after one.
                  if (Target != null || Points.A.AbilityTaget == B.Q.g || Points.A.AbilityTaget == B.Q.d || Points.A.AbilityTaget == B.Q.a || Points.A.AbilityTaget == B.Q.E)
                  {
                    NewTarget = Abi.GetNewTarget(Points.A.AbilityTaget, Points.A.AbilityTagetLevel, Toon, Target, NewTarget);
                    if (NewTarget == null)
                      break;
                  }

                  Toon.SetVar("TalentX", Points.GetScale(i));
                  // Dot abilities are skipped here because their effects reach the pipeline
                  // through the dot list walked above.
                  if (!Abi.IsDot())
                    Applied |= Abi.ApplyEffects(Phase, ForTip, Attacker, NewTarget, Ability, null, Toon, Ce);
                  // A talent ability is cast only outside tip mode. It also needs either a combat
                  // event, or a phase that is neither v.A nor v.b-with-a-damaging-ability. The
                  // ability must damage, hit an area or be a dot.
                  if (!ForTip && (Ce != null || Phase != CTalentDesc.v.A && (Phase != CTalentDesc.v.b || !Abi.IsDamaging())))
                    if (Abi.IsDamaging() || Abi.IsAoe() || Abi.IsDot())
                    {
                      // Nesting stops one level short of the table's size. With four depth levels,
                      // casts go down to depth 3, and beyond that a warning replaces the cast.
                      if (m_Depth < m_Values.Length - 1)
                      {
                        CWeaponDesc W = ToonWeapon;
                        if (Abi.Is(CastFlags.OffHand))
                          W = Toon.GetWeaponDesc(b.c.f);
                        m_History[++m_Depth] = Ability;
                        Abi.Do(Toon, NewTarget, Ce, W, 0, false);
                        m_Depth--;
                      }
                      else
                        Debug.LogWarning(string.Format("Too much Recursion in CAbilityDesc.ApplyEffects! (Max = {0})", m_Values.Length - 1));
                    }
                  if (Target == null)
                    break;
                }
              }
            }
          }
          if (IsntFirst) Toon.SetVar("TalentX", (float)LastTalentX);
        }
      }
    }
    // Attacker and target may be the same, so this runs regardless. The target receives the
    // companion phase with the roles swapped: v.b and v.D become v.C, v.e becomes v.F, and v.c
    // becomes v.h.
    if (Target != null)//No else since attacker and target can be the same
    {
      if (Phase == CTalentDesc.v.b || Phase == CTalentDesc.v.D)
      {
        Applied |= ApplyAllEffects(CTalentDesc.v.C, Target, Ability, Attacker, ToonWeapon, DamageType, Ce);
      }
      else if (Phase == CTalentDesc.v.e)
      {
        Applied |= ApplyAllEffects(CTalentDesc.v.F, Target, Ability, Attacker, ToonWeapon, DamageType, Ce);
      }
      else if (Phase == CTalentDesc.v.c)
      {
        Applied |= ApplyAllEffects(CTalentDesc.v.h, Target, Ability, Attacker, ToonWeapon, DamageType, Ce);
      }
    }
    if (Ability != null)
      Ability.m_Recursion--;
    return Applied;
  }
  /// <summary>
  /// A mob target gives its own group. Otherwise the group comes from the attacking toon's cif,
  /// then from the first party member that has one. The result is null if none do.
  /// </summary>
  static CMobGroup GetTargetMobGroup(CEntity Attacker, CAncestor Target)
  {
    if (Target.afr == CEntity.T.C)
      return (Target as CMob).MobGroup;
    CToon Toon = Attacker as CToon;
    if (Toon != null && Toon.cif != null)
      return Toon.cif.MobGroup;
    CParty Party = CGame.Get().ako;
    foreach (CToon Member in Party.bvt) if (Member.cif != null)
        return Member.cif.MobGroup;
    return null;
  }
  /// <summary>
  /// Can return null.
  /// </summary>
  /// <param name="Type">Type of target</param>
  /// <param name="Num">Variant of the target type</param>
  /// <param name="Attacker">Attacker</param>
  /// <param name="InitialTarget">Can be null if the target type doesn't require it</param>
  /// <param name="CurrentTarget"></param>
  /// <returns></returns>
  internal CAncestor GetNewTarget(B.Q Type, int Num, CAncestor Attacker, CAncestor InitialTarget, CAncestor CurrentTarget = null)
  {
    if (Type != B.Q.D && CurrentTarget != null)
      return null;
    switch (Type)
    {
      // The walk starts from the attacker when there is no initial target, from the first mob of
      // the target's group, or from party slot 0. It skips the initial and current targets. For a
      // party of four with the target in slot 1, the calls yield slots 0, 2 and 3, and then null.
      case B.Q.D:
        CAncestor Member;
        if (CurrentTarget == null)
        {
          if (InitialTarget == null)
          {
            if (Attacker == null)
              return null;
            Member = Attacker;
          }
          else
          {
            Member = InitialTarget;
            if (Member.afr == CEntity.T.C)
              Member = (Member as CMob).MobGroup.bun.A as CAncestor;//Any mob in the group
            else if (Member.afr == CEntity.T.c)
              Member = CGame.Get().ako.bvt[0];//First toon in party
          }
        }
        else
          Member = CurrentTarget;
        if (Member.afr == CEntity.T.C)
        {
          while ((Member == InitialTarget || Member == CurrentTarget) && Member != null)
            Member = ((CChainElement)Member).a as CAncestor;
          return Member;
        }
        if (Member.afr == CEntity.T.c)
        {
          CToon Toon = Member as CToon;
          while (Toon == InitialTarget || Toon == CurrentTarget)
          {
            if (Toon.cij == 3)
              return null;
            Toon = CGame.Get().ako.bvt[(Toon.cij + 1)];
          }
          return Toon;
        }
        return null;
      // A self-targeted ability targets its attacker; otherwise it keeps the initial target.
      case B.Q.A:
        if (Is(CastFlags.SelfTarget))
          return Attacker;
        return InitialTarget;
      case B.Q.a: return Attacker;
      case B.Q.B: return InitialTarget;
      // Only mob attackers use this rule: they take the aggro entry at position Num-1, clamped to
      // at least 0. Other attackers get null.
      case B.Q.f:
        if (Attacker.afr == CEntity.T.C)
        {
          CMob Mob = Attacker as CMob;
          return Mob.GetAggroingToon(Mathf.Max(0, Num - 1), -1, InitialTarget);
        }
        break;
      // B.Q.F picks by health from the attacker's opposing side (mobs for a toon, toons for a
      // mob). B.Q.G picks from the attacker's own side, with the other flag value.
      case B.Q.F:
        if (Attacker.afr == CEntity.T.c)
        {
          CMobGroup Group = GetTargetMobGroup(Attacker, InitialTarget);
          return Group.GetMobByHealth(Num, InitialTarget as CMob, false);
        }
        else if (Attacker.afr == CEntity.T.C)
          return CGame.Get().ako.GetToonByHealth(Num, InitialTarget as CToon, false);
        break;
      case B.Q.G:
        if (Attacker.afr == CEntity.T.C)
        {
          CMobGroup Group = GetTargetMobGroup(Attacker, InitialTarget);
          return Group.GetMobByHealth(Num, InitialTarget as CMob, true);
        }
        else if (Attacker.afr == CEntity.T.c)
          return CGame.Get().ako.GetToonByHealth(Num, InitialTarget as CToon, true);
        break;
      case B.Q.g:
        return CAncestor.GetAoeHitByHealth(Num, false);
      // Picks a random entry from the first abv slots of CAncestor.abw, capped at the array
      // length; it returns null when abv is 0.
      case B.Q.d:
        if (CAncestor.abv == 0) return null;
        return CAncestor.abw[CGame.GetRand(Mathf.Min(CAncestor.abv, CAncestor.abw.Length))];
      // Here Num holds an ability index, set at parse time from the carrier's name. The target is
      // the aep of that ability's dot found for the attacker, falling back to the attacker itself.
      case B.Q.E:
        CDot Dot = CGame.Get().FindAbilityCarrier(CGame.ajd.Abilities[Num], Attacker);
        if (Dot != null)
          return Dot.aep;
        return Attacker;
      case B.Q.b:
      case B.Q.C:
        // The XOR means B.Q.b from a toon, or B.Q.C from a mob, picks a random mob other than the
        // initial target. B.Q.b from a mob, or B.Q.C from a toon, picks a random living party
        // member other than the initial target. Attackers of any other type get null.
        if ((Attacker.afr == CEntity.T.c) ^ (Type == B.Q.C))//Attacker is Toon and targetting Mob or Attacker is Mob and targetting Toon
        {
          CMobGroup mobGrp = GetTargetMobGroup(Attacker, InitialTarget);
          if (mobGrp != null && mobGrp.bun.acv > 1)
          {
            int RandTarget = CGame.GetRand(mobGrp.bun.acv - 1);
            for (CMob Mob = mobGrp.bun.A as CMob; Mob != null; Mob = ((CChainElement)Mob).a as CMob) if (Mob != InitialTarget)
                if (RandTarget-- == 0)
                  return Mob;
          }
        }
        else if ((Attacker.afr == CEntity.T.C) ^ (Type == B.Q.C))
        {
          CParty Party = CGame.Get().ako;
          if (Party.NbAlive > 1)
          {
            int RandTarget = CGame.GetRand(Party.NbAlive - 1);
            foreach (CToon Toon in Party.bvt)
              if (Toon != InitialTarget && !Toon.IsDead())
                if (RandTarget-- == 0)
                  return Toon;
          }
        }
        break;
      // A toon hitting a mob gets the mob before the target in the chain, or the one after it when
      // there is none before. A mob hitting a toon searches outward from the target's slot.
      case B.Q.c:
        if (Attacker.afr == CEntity.T.c)
        {
          if (InitialTarget.afr == CEntity.T.C)
          {
            CMob MobTarget = InitialTarget as CMob;
            if (((CChainElement)MobTarget).A != null)
              return ((CChainElement)MobTarget).A as CAncestor;
            if (((CChainElement)MobTarget).a != null)
              return ((CChainElement)MobTarget).a as CAncestor;
          }
        }
        else if (Attacker.afr == CEntity.T.C && InitialTarget.afr == CEntity.T.c)
        {
          CParty Party = CGame.Get().ako;
          CToon ToonTarget = InitialTarget as CToon;
          if (Party.NbAlive > 1)
          {
            for (int i = 0; i < Party.bvt.Length - 1; i++)
            {
              int Target;
              // The search alternates outward and wraps around. For four slots with the target in
              // slot 0, it tries slots 3 (from -1), 1 and 2 (from -2), and takes the first living
              // toon.
              if ((i & 1) == 0)
                Target = ToonTarget.cij - 1 - (i >> 1);//Start with the former position of the InitialTarget in the party
              else
                Target = ToonTarget.cij + 1 + (i >> 1);//Then goes to the next one
              if (Target < 0)
                Target += Party.bvt.Length;
              else if (Target >= Party.bvt.Length)
                Target -= Party.bvt.Length;
              CToon NewTarget = Party.bvt[Target];
              if (!NewTarget.IsDead())
                return NewTarget;
            }
          }
        }
        break;
      // A toon attacker gets the first mob in the target's group whose Aggressor is someone else.
      // A mob attacker gets the first living toon whose cif is someone else. When nothing matches,
      // the B.Q.c rule is used.
      case B.Q.e:
        if (Attacker.afr == CEntity.T.c)
        {
          if (InitialTarget.afr == CEntity.T.C)
          {
            CMob MobTarget = (InitialTarget as CMob).MobGroup.bun.A as CMob;
            while (MobTarget != null)
            {
              if (MobTarget.Aggressor != Attacker)
                return MobTarget;
              MobTarget = ((CChainElement)MobTarget).a as CMob;
            }
          }
        }
        else if (Attacker.afr == CEntity.T.C && InitialTarget.afr == CEntity.T.c)
        {
          CParty Party = CGame.Get().ako;
          for (int i = 0; i < Party.bvt.Length; i++)
          {
            CToon NewTarget = Party.bvt[i];
            if (!NewTarget.IsDead() && NewTarget.cif != Attacker)
              return NewTarget;
          }
        }
        return GetNewTarget(B.Q.c, Num, Attacker, InitialTarget, CurrentTarget);
    }
    return null;
  }
  /// <summary>
  /// Performs the ability on one target. Self-targeted abilities are redirected to the attacker
  /// unless a target was given with CheckSelfTarget false. The chain's ParentDmg and ParentManaCost
  /// are exposed first. The work then splits between attacker-less calls and calls with an
  /// attacker.
  /// </summary>
  internal void Do(CAncestor Attacker, CAncestor Target, CCombatEvent FromCe = null, CWeaponDesc ToonWeapon = null, int AttackerLevel = 0, bool CheckSelfTarget = true)
  {
    if (CheckSelfTarget || Target == null)
      if (m_SelfTarget)
        Target = Attacker;
    if (Target != null && Attacker != null)
      Attacker.PlaySound(B.K.D, this, Target, ToonWeapon);
    if (Attacker != null)
    {
      // When nested, ParentDmg is the current value of row 0 one depth up; at top level it is the
      // triggering event's aea.
      if (m_Depth > 0)
        Attacker.SetVar("ParentDmg", m_Values[m_Depth - 1][0, 1]);
      else if (FromCe != null)
        Attacker.SetVar("ParentDmg", FromCe.aea);
      Attacker.SetVar("ParentManaCost", CAncestor.b);
    }
    // With no attacker the ability is resolved directly. A damaging ability heals or damages using
    // the level dictionary and fixed arguments (1.5 or 2, and 0). A non-damaging ability that is
    // not a damaging dot runs ApplyOnHit. A dot ability starts its dot in either case.
    if (Attacker == null)
    {
      if (Target != null)
      {
        if (!Target.IsDead())
        {
          if (IsDamaging())
          {
            CItemDesc Weapon = FromCe != null ? FromCe.adx : ToonWeapon;
            CCombatEvent Ce = CGame.Get().NewCombatEvent(Attacker, Target, this, GetDamageType(Weapon as CWeaponDesc), Weapon, B.K.D);
            if (m_Friendly)
              Ce.DoHealing(GetDamage(CDictionary.A[AttackerLevel]), 1.5f, 0);
            else
              Ce.DoDamage(GetDamage(CDictionary.A[AttackerLevel]), 2, 0);
          }
          else if (!IsDot() || !IsDotDamaging())
            ApplyOnHit(Attacker, Target);
          if (IsDot())
            CGame.Get().StartDot(Attacker, Target, this, null, null, AttackerLevel);
        }
      }
    }
    else
    {
      if (Target != null && !Target.IsDead())
      {
        // A ranged ability with a projectile goes through Hit; everything else is resolved
        // immediately through DamageTarget.
        if (IsRanged() && m_Projectile != null)
          Attacker.Hit(this, Target, true, true);
        else//Melee or Spell
        {
          CItemDesc Weapon = FromCe != null ? FromCe.adx : ToonWeapon;

          int DLevel = Target.GetDeltaLevel(((CEntity)Attacker).B);
          // The level is the attacker's level minus the target's delta; for example, 20 - 3 = 17.
          int ResultLevel = ((CEntity)Attacker).B - DLevel;
          float parry = -1;
          // With critical mode B.p.b and a triggering event, the event's aee flag is passed on as
          // 1 or 0; otherwise -1 is passed.
          if (FromCe != null && m_CriticalMode == B.p.b)
            parry = FromCe.aee ? 1 : 0;

          Attacker.DamageTarget(ResultLevel, B.i.o, CGame.Get().NewCombatEvent(Attacker, Target, this, GetDamageType(Weapon as CWeaponDesc), Weapon, B.K.D), Attacker.GetWeapon(this), parry);
        }
      }
      // The AoE is centred on the target, or on the attacker when there is no target, even when
      // the single-target part was skipped.
      if (IsAoe())
        Attacker.AoeHit(this, (Target != null ? Target : Attacker).GetPos(false), Attacker.GetHeight(), Target);
    }
  }
  /// <summary>
  /// Runs m_OnHit chains for each yielded target at the attacker's level (0 without an attacker).
  /// It then runs this ability's own phase-v.b effects with no parent ability, so Ability and
  /// Family effects do not match. Without an event, it also runs the attacker's phase-v.b talents
  /// and dots.
  /// </summary>
  internal void ApplyOnHit(CAncestor Attacker, CAncestor Target, CCombatEvent FromCe = null, CWeaponDesc Weapon = null)
  {
    if (m_OnHit != null)
    {
      int Level = (Attacker != null) ? ((CEntity)Attacker).B : 0;
      for (int i = 0; i < m_OnHit.Length; i++)
      {
        CAncestor NewTarget = null;
        while (true)
          if ((NewTarget = m_OnHit[i].m_Ability.GetNewTarget(m_OnHit[i].m_Target, m_OnHit[i].m_Num, Attacker, Target, NewTarget)) != null)
            m_OnHit[i].m_Ability.Do(Attacker, NewTarget, FromCe, null, Level, true);
          else
            break;
      }
    }
    if (FromCe == null || !FromCe.aef)
    {
      CCombatEvent Ce = FromCe;
      ApplyEffects(CTalentDesc.v.b, false, Attacker, Target, null, null, null, Ce);
    }
    if (FromCe == null)
      ApplyAllEffects(CTalentDesc.v.b, Attacker, this, Target, Weapon, B.j.e, null);

    if (Attacker != null && m_Channeled)//Channel
    {
      // A channeled ability ends when the next tick fraction reaches 1. With 5 ticks and current
      // tick 4, (4 + 1) / 5 = 1, so OnEnd runs.
      float Tick = (Attacker.GetChannelTick(this, CGame.Get().ale) + 1f) / GetNbDotTick(Attacker);
      if (CMath.Same(Tick, 1f))
        OnEnd(Attacker, Target, ((CEntity)Target).B);
    }
  }
  /// <summary>
  /// Applies the end-of-dot damage or heal, after passing it through phase-v.E effects, then runs
  /// the m_OnEnd chains. Without an end formula, only the phase-v.E effects run. The level is taken
  /// from the entity whenever one is given.
  /// </summary>
  internal void OnEnd(CEntity EntityAttacker, CAncestor Target, int AttackerLevel, int NbStack = -1, Dictionary<string, double> Variables = null)
  {
    CAncestor Attacker = EntityAttacker as CAncestor;
    CWeaponDesc ToonWeapon = (Attacker != null) ? Attacker.GetWeaponDesc(this) : null;
    if (EntityAttacker != null)
      AttackerLevel = EntityAttacker.B;

    if (m_DotDamageEnd != null)
    {
      // The haste attribute depends on the ability. A ranged, weapon-dependent ability with damage
      // type B.j.A uses B.i.n, any other ranged ability uses B.i.O, and a melee ability uses
      // B.i.N. Without an attacker the haste is 1.5 and the skill is 0.
      B.i AttType = IsRanged() ? m_WeaponDependant && m_DamageType == B.j.A ? B.i.n : B.i.O : B.i.N;
      float Haste = Attacker != null ? Attacker.GetAttribute(AttType) : 1.5f;
      float Skill = Attacker != null ? Attacker.GetAttributeRatio(B.i.N, ((CEntity)Target).B) : 0;
      CCombatEvent ce = CGame.Get().NewCombatEvent(Attacker, Target, this, m_DamageType, null, B.K.D);

      float Damage;
      if (Attacker == null)
      {
        // Without an ancestor attacker, the end damage uses the given variables, or else the level
        // dictionary of the entity, or of the target when there is no entity.
        int AbiVarLevel = (EntityAttacker != null) ? EntityAttacker.B : ((CEntity)Target).B;
        Damage = GetDotDamageEnd(Variables != null ? Variables : CDictionary.A[AbiVarLevel]);
      }
      else
        Damage = GetDotDamageEnd(Attacker, NbStack);
      Set(B.P.A, Damage);
      ApplyAllEffects(CTalentDesc.v.E, Attacker, this, Target, ToonWeapon, B.j.e, null, false, Variables);
      Damage = Get(B.P.A);
      if (Attacker != null)
      {
        if (m_Friendly)
          ce.DoHealing(Damage, Haste, Skill);
        else
          ce.DoDamage(Damage, Haste, Skill);
      }
      else if (m_Friendly)
        ce.DoHealing(Damage, Haste, Skill);
      else
        ce.DoDamage(Damage, Haste, Skill);
    }
    else
      ApplyAllEffects(CTalentDesc.v.E, Attacker, this, Target, ToonWeapon, B.j.e, null);

    if (m_OnEnd != null)
      for (int i = 0; i < m_OnEnd.Length; i++)
      {
        CAncestor NewTarget = null;
        while (true)
          if ((NewTarget = m_OnEnd[i].m_Ability.GetNewTarget(m_OnEnd[i].m_Target, m_OnEnd[i].m_Num, Attacker, Target, NewTarget)) != null)
            m_OnEnd[i].m_Ability.Do(Attacker, NewTarget, null, null, AttackerLevel, true);
          else
            break;
      }
  }
  /// <summary>
  /// Applies this ability's effects for one phase. Effects with phase v.A run in every phase,
  /// except phases flagged in CTalentDesc.cel when no talent toon is given. Other effects run only
  /// in their own phase. Many effects change the current depth's rows in place; the result reports
  /// whether any effect matched.
  /// </summary>
  internal bool ApplyEffects(CTalentDesc.v Phase, bool ForTip, CAncestor Attacker, CAncestor Target = null, CAbilityDesc ParentAbility = null, CDot Dot = null, CToon TalentToon = null, CCombatEvent Ce = null)
  {
    bool Applied = false;
    int[] Members;

    for (int i = 0; i < m_Effects.Length; i++)
    {
      if (m_Effects[i].m_Phase == CTalentDesc.v.A)
      {
        if (TalentToon == null && CTalentDesc.cel[(int)Phase])
          continue;
      }
      else if (m_Effects[i].m_Phase != Phase)
        continue;

      switch (m_Effects[i].m_Type)
      {
        case EffectType.DamageType:
          // The effect matches the event's damage type, or in tip mode the parent's type. The
          // modifier is applied only when friendliness and target-mana also agree, but a match
          // alone still counts as applied.
          if (Ce != null && m_Effects[i].Match((int)Ce.adz, out Members)
            || (ForTip && m_Effects[i].Match((int)ParentAbility.GetDamageType(null), out Members)))
          {
            if (ParentAbility.m_Friendly == m_Effects[i].m_Friendly && ParentAbility.m_TargetMana == m_TargetMana)
              m_Effects[i].ApplyModifier(Phase, Dot, TalentToon, Members, Attacker, Target, Ce);
            Applied = true;
          }
          break;
        case EffectType.Interrupt:
          // When the interrupt succeeds on a mob hit by a toon, that toon gains threat from
          // m_Threat, evaluated with its variables.
          if (Target.Interrupt(false) && Target.afr == CEntity.T.C && Attacker != null && Attacker.afr == CEntity.T.c)
          {
            (Target as CMob).Threat(Attacker as CToon, (float)m_Threat.GetValue(Attacker.GetVariables()));
          }
          break;
        case EffectType.Taunt:
          if (Attacker != null && Target != null && Attacker.afr == CEntity.T.c && Target.afr == CEntity.T.C)
          {
            CMob Mob = Target as CMob;
            CToon Toon = Attacker as CToon;
            Mob.SetTarget(Toon);

            int HighestIndex = -1;
            for (int j = 0; j < Mob.Threats.Length; j++)
              if (j != Toon.cik)
                if (HighestIndex < 0 || Mob.Threats[j] > Mob.Threats[HighestIndex])
                  HighestIndex = j;
            // The taunting toon's threat becomes at least the larger of two amounts: the highest
            // other threat plus the larger of two attributes, or that threat × (1 + param%). For
            // example, with 1000, 50 and 10, that is max(1050, 1100) = 1100.
            Mob.Threats[Toon.cik] = Mathf.Max(Mob.Threats[Toon.cik], Mathf.Max(Mob.Threats[HighestIndex] + Mathf.Max(Attacker.GetAttribute(B.i.G), Attacker.GetAttribute(B.i.H)), Mob.Threats[HighestIndex] * (1 + m_Effects[i].m_Params[0].m_Value * 0.01f)));
          }
          break;
        case EffectType.ManaUse:
          // This modifies row 6, which is ManaCost in MemberNames; Healing and ManaRestore below
          // modify row 0, and SpellCastSpeed row 11.
          m_Effects[i].ApplyModifier(Dot, TalentToon, 6);
          break;
        case EffectType.None:
          break;
        case EffectType.Stun:
          // In phase v.G, a dot with a positive C loses the rounded current damage and finishes
          // when C reaches 0 or less. For example, C of 100 hit for 120 drops to -20 and the dot
          // finishes.
          if (Phase == CTalentDesc.v.G && Dot != null && Dot.C > 0)
          {
            int Damage = GetInt(B.P.A);
            Dot.C -= Damage;
            if (Dot.C <= 0)
              Dot.Finish(true, true);
          }
          break;
        case EffectType.Ability:
          if (ParentAbility != null && m_Effects[i].Match(ParentAbility.m_Index, out Members))
          {
            m_Effects[i].ApplyModifier(Phase, Dot, TalentToon, Members, Attacker, Target, Ce, ForTip);
            Applied = true;
          }
          break;
        case EffectType.Family:
          if (ParentAbility != null && m_Effects[i].MatchFamily(ParentAbility, out Members))
          {
            if (ParentAbility.m_TargetMana == m_TargetMana)
              m_Effects[i].ApplyModifier(Phase, Dot, TalentToon, Members, Attacker, Target, Ce);
            Applied = true;
          }
          break;
        case EffectType.Healing:
          if (ParentAbility != null && (ParentAbility.m_Friendly && !ParentAbility.m_TargetMana))
          {
            m_Effects[i].ApplyModifier(Dot, TalentToon, 0);
            Applied = true;
          }
          break;
        case EffectType.ManaRestore:
          if (ParentAbility != null && (ParentAbility.m_Friendly && ParentAbility.m_TargetMana))
          {
            m_Effects[i].ApplyModifier(Dot, TalentToon, 0);
            Applied = true;
          }
          break;
        case EffectType.SpellCastSpeed:
          // Without a parent that has a mana cost, the whole method returns false at once, and
          // later effects in the list are not processed.
          if (ParentAbility == null || ParentAbility.m_ManaCost == null)
            return false;
          m_Effects[i].ApplyModifier(Dot, TalentToon, 11);
          Applied = true;
          break;
        case EffectType.TeleportToBack:
          // The target passed in is replaced by the attacker's current target, and the attacker's
          // group is teleported relative to that target's group.
          Target = Attacker.GetTarget();
          if (Target != null)
            Attacker.GetGroup().TeleportToBack(Target.GetGroup());
          break;
        case EffectType.Trigger:
          if (Attacker.afr == CEntity.T.C)
          {
            CMobGroup Group = Attacker.GetGroup() as CMobGroup;
            if (Group != null)
            {
              // Each param is an index into the mob group's bvc. Each entry found is clicked, and
              // a missing one logs the event name from CMobGroup.buk.
              for (int j = 0; j < m_Effects[i].m_Params.Length; j++)
              {
                CSwitchTarget Target2 = Group.bvc[m_Effects[i].m_Params[j].m_Value];
                if (null != Target2)
                {
                  CGame.Get().akp.Clicked(Target2, Group.aso, b.v.D, false, true, C.P.a);
                }
                else
                {
                  Debug.LogWarning(string.Format("MobGroup doesn't have the Trigger set for Trigger Effect {0} (in Ability {1})", CMobGroup.buk[m_Effects[i].m_Params[j].m_Value], m_Name));
                }
              }
            }
          }
          else
            Debug.LogWarning(string.Format("Trigger Effect is only for Mob (in Ability {0})", m_Name));
          break;
        case EffectType.SelectAggro:
          if (Attacker.afr == CEntity.T.C)
          {
            CMob Mob = Attacker as CMob;
            // Param value (clamped to 0-3 at parse) and member 0 select the aggro entry. The mob
            // switches to it only if it differs from its current Aggressor.
            CToon NewTarget = Mob.GetAggroingToon(m_Effects[i].m_Params[0].m_Value, m_Effects[i].m_Params[0].m_Members[0]);
            if (NewTarget != null && NewTarget != Mob.Aggressor)
              Mob.SetTarget(NewTarget);
          }
          break;
        case EffectType.Dispel:
          // With params, every dot on the target cast by the attacker whose ability index is
          // listed gets C = -1.
          if (m_Effects[i].m_Params != null)
          {
            CDotList DotList = CGame.Get().GetDotList(Target);
            for (CDot Dot2 = ((CChainList)DotList).A as CDot, D; Dot2 != null; Dot2 = D)
            {
              D = (CDot)((CChainElement)Dot2).a;
              if (Dot2.aep == Target && Dot2.aeo == Attacker)
              {
                for (int j = 0; j < m_Effects[i].m_Params.Length; j++)
                {
                  if (m_Effects[i].m_Params[j].m_Value == Dot2.aeq.m_Index)
                  {
                    Dot2.C = -1;
                    break;
                  }
                }
              }
            }
          }
          else
          {
            // Without params, the effect removes one dot whose friendliness is opposite to this
            // ability's. It prefers the target's GetDotTarget, and otherwise takes the first such
            // dot found on the target.
            CDot Dot2 = Target.GetDotTarget();
            if (Dot2 == null || !(Is(CastFlags.Friendly) ^ Dot2.aeq.Is(CastFlags.Friendly)))
            {
              CDotList DotList = CGame.Get().GetDotList(Target);
              for (CDot D = ((CChainList)DotList).A as CDot; D != null; D = (CDot)((CChainElement)D).a)
              {
                if (D.aep == Target && (Is(CastFlags.Friendly) ^ D.aeq.Is(CastFlags.Friendly)))
                {
                  Dot2 = D;
                  break;
                }
              }
            }
            if (Dot2 != null)
              Dot2.Finish(false, false);
          }
          break;
        case EffectType.ChangeCD:
          if (!ForTip)
          {
            if (TalentToon != null)
            {
              // Toon cooldowns change only at depth 0 and only when the parent does not ignore
              // ChangeCD. The parent's own slot is never changed.
              if (m_Depth == 0 && ParentAbility != null && !ParentAbility.m_IgnoreChangeCD)
              {
                for (int j = 0; j < m_Effects[i].m_Params.Length; j++)
                  for (int k = 0; k < TalentToon.cii.Length; k++)
                  {
                    if (TalentToon.cii[k].A != null && ((TalentToon.cii[k].A.m_Index == m_Effects[i].m_Params[j].m_Value)
                        && (TalentToon.cii[k].A != ParentAbility)))
                    {
                      if (TalentToon.cii[k].ckd > CGame.Get().ale)
                      {
                        // The remaining cooldown moves by the modified base minus the base. For
                        // example, a relative 0.5 on a 10-second cooldown gives 5, pulling ckd 5
                        // seconds earlier. If ckd lands before now, the slot's a is set to now.
                        float chv = m_Effects[i].ApplyModifier(TalentToon.cii[k].ckc, TalentToon.cii[k].ckc, TalentToon.GetVariables());
                        TalentToon.cii[k].ckd += chv - TalentToon.cii[k].ckc;
                        if (TalentToon.cii[k].ckd < CGame.Get().ale)
                          TalentToon.cii[k].a = CGame.Get().ale;
                      }
                      Applied = true;
                    }
                  }
              }
            }
            else if (Attacker != null && Attacker.afr == CEntity.T.C)
            {
              CMob Mob = Attacker as CMob;
              for (int j = 0; j < m_Effects[i].m_Params.Length; j++)
              {
                for (int k = 0; k < Mob.brb.bug.Length; k++)
                {
                  if (Mob.brb.bug[k].A.m_Index == m_Effects[i].m_Params[j].m_Value)
                  {
                    float Val = Mob.brb.bug[k].GetCooldown(Mob);
                    float chv = m_Effects[i].ApplyModifier(Val, Val, Mob.GetVariables());
                    // Reset mode first sets the cooldown to now and then adds the change. With an
                    // absolute +2, the ability is ready 2 seconds from now.
                    if (m_Effects[i].m_Params[j].m_Members[0] == 1)//Reset mode
                      Mob.CoolDowns[k] = CGame.Get().ale;
                    Mob.CoolDowns[k] += chv - Val;
                    Applied = true;
                  }
                }
              }
            }
          }
          break;
        case EffectType.ChangeLevel:
          // Each param adds to the level, which never drops below 1. A toon that lost levels
          // restores its talent points from the cjx snapshot for the new level, or removes the
          // extra points when that snapshot is empty, before attributes and abilities are
          // recomputed.
          int OldLevel = ((CEntity)Target).B;
          for (int j = 0; j < m_Effects[i].m_Params.Length; j++)
            ((CEntity)Target).B = Mathf.Max(1, ((CEntity)Target).B + m_Effects[i].m_Params[j].m_Value);
          if (Target.afr == CEntity.T.c)
          {
            CToon Toon = Target as CToon;
            Toon.SetLevel(((CEntity)Toon).B, false);
            if (((CEntity)Target).B < OldLevel)
            {
              if (Toon.cjx[((CEntity)Target).B].ckk.acv == 0)
                Toon.cjv.RemoveLastPoint(OldLevel - ((CEntity)Target).B);
              else
                Toon.cjv.Copy(Toon.cjx[((CEntity)Target).B]);
              Toon.cjw.Copy(Toon.cjv);
            }
            Toon.CalculateAllAttribute(1);
            Toon.RemoveLostAbilities();
            Toon.ClearAbilityQueue(null, false, null);
          }
          break;
        case EffectType.ReflectDamage:
          // Skipped for events that are already reflections, when this ability is the one a level
          // up in the history, in tip mode, or with no target.
          if (Ce != null && Ce.B || (m_Depth > 0 && m_History[m_Depth - 1] == this || ForTip || Target == null))
            break;
          // The formula reads the current damage as ParentDmg. With 200 damage and ParentDmg*0.1,
          // 20 damage goes from Attacker to Target. A negative result, or a friendly ability,
          // heals instead. The new event is marked B so that it is not reflected again.
          Attacker.SetVar("ParentDmg", Get(B.P.A));
          CCombatEvent TempCe = CGame.Get().NewCombatEvent(Attacker, Target, this, this.m_DamageType, null, B.K.D);
          TempCe.aea = Attacker.EvalInt(m_Effects[i].m_Formula);
          TempCe.B = true;
          if (m_Friendly)
            TempCe.aea = -TempCe.aea;
          if (TempCe.aea < 0)
          {
            TempCe.aea = -TempCe.aea;
            TempCe.DoHealing(TempCe.aea, 1.5f, 0);
          }
          else
            TempCe.DoDamage(TempCe.aea, 2, 0);
          break;
        case EffectType.Aggro:
          CToon Toon2 = null;
          // The target toon is preferred, then the attacker toon. A relative effect multiplies
          // that toon's threat on every mob in cig, and a zero factor sets it to -0.01. An
          // absolute effect adds to it.
          if (Target != null && Target.afr == CEntity.T.c)
            Toon2 = Target as CToon;
          else if (Attacker != null && Attacker.afr == CEntity.T.c)
            Toon2 = Attacker as CToon;
          if (null != Toon2)
          {
            float v = Toon2.Eval(m_Effects[i].m_Formula);
            foreach (CMob mob in Toon2.cig)
              if (!m_Effects[i].m_Absolute)
              {
                if (CMath.IsZero(v))
                  mob.Threats[Toon2.cik] = -0.01f;
                else
                  mob.Threats[Toon2.cik] *= v;
              }
              else
                mob.Threats[Toon2.cik] += v;
          }
          break;
        case EffectType.Redirect:
          // This needs a dot; the redirected amount goes to the dot's aeo. Phase v.G uses damage
          // type B.j.d, and other phases use the parent's type.
          CAncestor AgainstDot = Dot.aeo as CAncestor;
          if (!m_Effects[i].MatchFamily(ParentAbility) || (Ce != null && Ce.B || (m_Depth > 0 && m_History[m_Depth - 1] == this || ForTip || AgainstDot.IsDead())))
            break;
          float DotDmg = Get(B.P.A);
          Attacker.SetVar("ParentDmg", DotDmg);

          B.j TempType = (Phase == CTalentDesc.v.G) ? B.j.d : ParentAbility.m_DamageType;
          CCombatEvent TempCe2 = CGame.Get().NewCombatEvent(Attacker, AgainstDot, this, TempType, null, B.K.D);
          TempCe2.aea = Attacker.EvalInt(m_Effects[i].m_Formula);
          TempCe2.B = true;
          if (m_Effects[i].m_Negate)
            TempCe2.aea = -TempCe2.aea;//Negate damage
          if (TempCe2.aea < 0)
          {
            TempCe2.aea = -TempCe2.aea;
            TempCe2.DoHealing(TempCe2.aea, 1.5f, 0);
          }
          else
            TempCe2.DoDamage(TempCe2.aea, 2, 0);
          // The current damage is lowered by the amount sent. With 100 damage and ParentDmg*0.3,
          // 30 is sent and 70 remains. A negated amount is turned positive again before this step.
          Set(B.P.A, DotDmg - TempCe2.aea);
          break;
        case EffectType.Absord:
          if (Dot == null)
          {
            Debug.LogWarning(string.Format("Ability {0} has an absord effect, but it's an instant spell!", m_Name));
          }
          else
          {
            // C is the dot's remaining absorb. It must be nonzero, and the parent must match a
            // family param.
            if (Dot.C == 0 || !m_Effects[i].MatchFamily(ParentAbility))
              break;
            Applied = true;
            int Damage = GetInt(B.P.A);
            if (Damage == 0)
              break;

            CCombatEvent AbsorbCe;
            // In phases flagged by CTalentDesc.cel, the absorb event runs from the event's source
            // to Attacker; otherwise it runs from Attacker to Target.
            if (CTalentDesc.cel[(int)Phase])
            {
              AbsorbCe = CGame.Get().NewCombatEvent(Ce.A, Attacker, this, m_DamageType, null, B.K.h);
            }
            else
              AbsorbCe = CGame.Get().NewCombatEvent(Attacker, Target, this, m_DamageType, null, B.K.h);
            // The dot absorbs the smaller of the damage and C. For example, with C 50 and 80
            // damage, 50 is absorbed, 30 goes through and C drops to 0. An exhausted shield whose
            // ability deals no damage and has only this effect finishes the dot.
            if (Damage < Dot.C)
            {
              AbsorbCe.aea = Damage;
            }
            else
            {
              AbsorbCe.aea = Dot.C;
              if (!IsDamaging() && m_Effects.Length == 1)
                Dot.Finish(true, true);
            }
            Dot.C -= AbsorbCe.aea;
            Set(B.P.A, Damage - AbsorbCe.aea);

            if (Dot.aeo.afr == CEntity.T.c)
            {
              CToon Caster = Dot.aeo as CToon;
              Caster.LogCombat(AbsorbCe.aea, CToon.H.a);
              Caster.ThreatFromHealing(AbsorbCe.aea, Caster.Eval(m_Threat));
            }
            if (Dot.aep.afr == CEntity.T.c)
              (Dot.aep as CToon).LogCombat(AbsorbCe.aea, CToon.H.B);
          }
          break;
        case EffectType.AlsoDo:
          if (Dot == null)
            break;
          // When the phase is not flagged in CTalentDesc.cel, the effect must have its own phase
          // rather than v.A. In flagged phases, the parent's friendliness must match the effect's.
          if ((!CTalentDesc.cel[(int)Phase] && m_Effects[i].m_Phase != CTalentDesc.v.A || CTalentDesc.cel[(int)Phase] && ParentAbility.m_Friendly == m_Effects[i].m_Friendly))
            AlsoDo(ref m_Effects[i], GetInt(B.P.A), Dot.aeo as CAncestor, Attacker, Dot);
          break;
        case EffectType.Jump:
          if (ParentAbility == null || ParentAbility.m_Friendly == m_Effects[i].m_Friendly)
          {
            if (Dot != null)
            {
              // A negative param value lets the dot jump without limit. Otherwise it jumps while C
              // is below the value. The dot leaves its list, picks a new holder with the member 0
              // rule and member 1 number, and joins that holder's list.
              if (m_Effects[i].m_Params[0].m_Value < 0 || Dot.C < m_Effects[i].m_Params[0].m_Value)
              {
                Dot.Remove();
                Dot.aep = Dot.aeq.GetNewTarget((B.Q)m_Effects[i].m_Params[0].m_Members[0], m_Effects[i].m_Params[0].m_Members[1], Dot.aeo as CAncestor, Dot.aep);
                // For a limit of 3, starting at C 0, the dot jumps three times with its timing
                // reset and C raised each time, then finishes on the next call.
                if (m_Effects[i].m_Params[0].m_Value > 0)
                {
                  Dot.m_Time = CGame.Get().ale;
                  Dot.m_Ceiling = Dot.m_Time + Dot.m_Ability.m_TickTime * Dot.m_Haste;
                  Dot.aes = 0;
                }
                CDotList DotList = CGame.Get().GetDotList(Dot.aep);
                DotList.Add(Dot);
                if (m_Effects[i].m_Params[0].m_Value > 0)
                  Dot.C++;//In case the talent is to limit the number of time it can jump
              }
              else if (m_Effects[i].m_Params[0].m_Value >= 0)//Finish
                Dot.Finish(true, false);
            }
            else
              Debug.LogWarning(string.Format("Jump Called outside of a DOT (in '{0}')", m_Name));
          }
          break;
        case EffectType.ResetDot:
        case EffectType.SetNbTick:
          if (!ForTip)
          {
            CDotList DotList = CGame.Get().GetDotList(Target);
            for (int j = 0; j < m_Effects[i].m_Params.Length; j++)
            {
              int IndexToCheck = m_Effects[i].m_Params[j].m_Value;
              for (CDot Dot2 = ((CChainList)DotList).A as CDot; Dot2 != null; Dot2 = ((CChainElement)Dot2).a as CDot)
                if (Dot2.aeq.m_Index == IndexToCheck && Dot2.aeo == Attacker && Dot2.aep == Target)
                {
                  if (m_Effects[i].m_Type == EffectType.ResetDot)
                  {
                    // The dot's start time moves forward by the elapsed time × (1 - formula). With
                    // 6 seconds elapsed and a formula of 0.5, the start moves 3 seconds later;
                    // with a 1.5-second tick, the tick count becomes 2. A formula of 0 is a full
                    // reset.
                    double Time = CGame.Get().ale;
                    float TempIAmDead = (float)(Time - Dot2.m_Time);
                    TempIAmDead *= (1 - Attacker.Eval(m_Effects[i].m_Formula));
                    Dot2.m_Time += TempIAmDead;
                    Dot2.m_Tick = (int)((Time - Dot2.m_Time) / (Dot2.m_Ability.m_TickTime * Dot2.m_Haste));
                  }
                  else
                    Dot2.aet = Mathf.RoundToInt(m_Effects[i].ApplyModifier(Dot2.aet, Dot2.aet, Attacker.GetVariables()));
                  break;
                }
            }
          }
          break;
        case EffectType.Combo:
          if (!ForTip)
          {
            if (Attacker != null && Attacker.afr == CEntity.T.c)
            {
              CToon DaToon = Attacker as CToon;
              // The toon's combo value is modified and then capped at GetMaxCombo.
              DaToon.d = Mathf.Min(DaToon.GetMaxCombo(), Mathf.RoundToInt(m_Effects[i].ApplyModifier(DaToon.d, DaToon.d, DaToon.GetVariables())));
            }
          }
          break;
        case EffectType.ThreatTransfer:
          if (!ForTip)
          {
            // Only in phases v.b and v.D against a mob. Every toon yielded by each param's target
            // rule gains the modified threat from row B.P.a, times the current damage, which
            // counts as at least 1.
            if (Phase == CTalentDesc.v.b || Phase == CTalentDesc.v.D)
            {
              if (Target.afr == CEntity.T.C)
              {
                CAncestor NewTarget = null;
                for (int j = 0; j < m_Effects[i].m_Params.Length; j++)
                  while (true)
                  {
                    NewTarget = GetNewTarget((B.Q)m_Effects[i].m_Params[j].m_Value, m_Effects[i].m_Params[j].m_Members[0], Attacker, Target, NewTarget);
                    if (NewTarget == null)
                      break;
                    if (NewTarget.afr == CEntity.T.c)
                    {
                      CToon TargetToon = NewTarget as CToon;
                      float Threat = Get(B.P.a);
                      Threat = m_Effects[i].ApplyModifier(Threat, Threat, TargetToon.GetVariables());
                      (Target as CMob).Threat(TargetToon, Threat * Mathf.Max(1, Get(B.P.A)));
                    }
                  }
              }
            }
          }
          break;
      }

    }
    return Applied;
  }
  /// <summary>
  /// While it runs, it raises the CCombatEvent.aeh counter and exposes CallerDmg and CallerTime on
  /// the caller. Each listed ability is hit on every target its rule yields; member 0 is the rule,
  /// and member 1 the number, defaulting to 0. Abilities already nested twice are skipped.
  /// </summary>
  internal void AlsoDo(ref EffectDesc Effect, int Damage, CEntity Attacker, CAncestor Target, CDot Dot)
  {
    CCombatEvent.aeh++;
    CAncestor NewTarget = null;
    CAncestor Caller = Attacker as CAncestor;
    if (Caller != null)
    {
      Caller.SetVar("CallerDmg", Damage);
      Caller.SetVar("CallerTime", Dot != null ? Dot.GetExactTime() : 0);
    }
    for (int j = 0; j < Effect.m_Params.Length; j++)
    {
      CAbilityDesc Abi = CGame.ajd.Abilities[Effect.m_Params[j].m_Value];
      if (Abi.m_Recursion >= 2)
        continue;
      while (true)
      {
        NewTarget = GetNewTarget((B.Q)Effect.m_Params[j].m_Members[0],
          (Effect.m_Params[j].m_Members.Length > 1) ? Effect.m_Params[j].m_Members[1] : 0,
          Caller, Target, NewTarget);

        if (NewTarget == null)
          break;

        if (Attacker.afr == CEntity.T.C)
          (Attacker as CMob).Hit(Abi, NewTarget, false, true);
        else if (Attacker.afr == CEntity.T.c)
          (Attacker as CToon).Hit(Abi, NewTarget, false, true);
      }
    }
    CCombatEvent.aeh--;
  }

  /// <summary>
  /// Parsed from "Ability [Target [Number|CarrierAbility]]". With no target word, the rule is B.Q.A
  /// and the number 0. For the AbilityCarrier rule, the third word is an ability name whose index
  /// becomes m_Num.
  /// </summary>
  internal struct AbilityTarget
  {
    internal CAbilityDesc m_Ability;
    internal B.Q m_Target;
    internal int m_Num;

    internal AbilityTarget(string Str, CGameDb GameDb, string Context)
    {
      string[] Tokens = CToo.GetToken(Str, ' ');
      m_Ability = GameDb.GetAbility(Tokens[0], null, false, true);
      m_Num = 0;
      if (Tokens.Length > 1)
      {
        m_Target = (B.Q)CToo.GetIndex(Tokens[1], TargetNames, "TargetMember", Context, 0);
        if (m_Target == B.Q.E)
        {
          if (Tokens.Length > 2)
          {
            CAbilityDesc Carrier = GameDb.GetAbility(Tokens[2], Context, false, true);
            if (Carrier != null)
              m_Num = Carrier.m_Index;
          }
          else
            Debug.LogWarning(CToo.AddContext("No Ability for AbilityCarrier specified", Context));
        }
        else if (Tokens.Length > 2 && !int.TryParse(Tokens[2], out m_Num))
          Debug.LogWarning(CToo.AddContext("Incorrect Number '" + Tokens[2] + "'", Context));
      }
      else
        m_Target = B.Q.A;
    }
  }

  /// <summary>
  /// This is a value type. Callers change stored effects through the array element or a ref, as
  /// AlsoDo does, so their changes are not made on a copy.
  /// </summary>
  internal struct EffectDesc
  {
    internal EffectType m_Type;
    internal CInterpreter.F m_Formula;
    internal bool m_Absolute;
    internal bool m_Negate;
    internal bool m_Friendly;
    internal CTalentDesc.v m_Phase;
    internal Param[] m_Params;
    // The other names of these members, as the callers use them.
    internal EffectType A { get { return m_Type; } set { m_Type = value; } }
    internal CInterpreter.F aau { get { return m_Formula; } set { m_Formula = value; } }
    internal bool aav { get { return m_Absolute; } set { m_Absolute = value; } }
    internal bool a { get { return m_Friendly; } set { m_Friendly = value; } }
    internal CTalentDesc.v aaw { get { return m_Phase; } set { m_Phase = value; } }
    internal EffectType m_Kind { get { return m_Type; } }
    internal CInterpreter.F m_ManaTick { get { return m_Formula; } }
    internal Param[] m_Modifiers { get { return m_Params; } }

    /// <summary>
    /// True only for effects that use members, and only when the first param's first member is a
    /// percent member. CritChance, for example, is row 8.
    /// </summary>
    internal bool IsPercent()
    {
      return EffectUseMembers[(int)m_Type] && m_Params.Length > 0 && m_Params[0].m_Members != null && m_Params[0].m_Members.Length > 0 && MemberPercent[m_Params[0].m_Members[0]];
    }
    internal bool MatchTarget(int Value)
    {
      if (m_Params == null)
        return false;
      for (int i = 0; i < m_Params.Length; i++)
        if (m_Params[i].m_Value == Value)
          return true;
      return false;
    }
    /// <summary>
    /// Parses "Name:param,param,…", where each param is space-separated words. Word 0 is the value
    /// and any further words are members. For example, "Ability:Bolt Damage CritChance" gives the
    /// Bolt index with members [0, 8]. An unknown name logs an error and leaves the type as None,
    /// which no ApplyEffects case acts on.
    /// </summary>
    internal void SetEffect(string Str, CGameDb GameDb, CAbilityDesc Ability)
    {
      m_Type = EffectType.None;
      if (Str == null)
        return;
      string[] Tokens = CToo.GetToken(Str, ':');
      string Context = "Effect '" + Str + "' of Ability '" + Ability.m_Name + "'";
      for (int i = 0; i < EffectNames.Length; i++)
      {
        if (EffectNames[i] != Tokens[0])
          continue;
        m_Type = (EffectType)i;
        if (Tokens.Length > 1)
        {
          string[] Params = CToo.GetToken(Tokens[1], ',');
          m_Params = new Param[Params.Length];
          for (int j = 0; j < Params.Length; j++)
          {
            string[] Words = CToo.GetToken(Params[j], ' ');
            int NbMember = Words.Length - 1;
            // Some types force a fixed member count regardless of the words given: 0, 1 or 2. This
            // keeps the arrays that later code indexes, such as m_Members[1] for Jump, always
            // allocated.
            switch (m_Type)
            {
              case EffectType.Taunt:
              case EffectType.Light:
              case EffectType.Deflect:
              case EffectType.ChangeLevel:
              case EffectType.Aggro:
              case EffectType.Redirect:
              case EffectType.Absord:
              case EffectType.Combo:
                NbMember = 0;
                break;
              case EffectType.SelectAggro:
              case EffectType.ChangeHand:
              case EffectType.ChangeCD:
              case EffectType.ThreatTransfer:
                NbMember = 1;
                break;
              case EffectType.AlsoDo:
              case EffectType.Jump:
                NbMember = 2;
                break;
            }
            if (NbMember > 0)
              m_Params[j].m_Members = new int[NbMember];
            switch (m_Type)
            {
              default:
                if (!int.TryParse(Words[0], out m_Params[j].m_Value))
                  Debug.LogWarning(CToo.AddContext("Incorrect Number '" + Words[0] + "'", Context));
                for (int k = 0; k < Words.Length - 1 && k < NbMember; k++)
                  if (!int.TryParse(Words[k + 1], out m_Params[j].m_Members[k]))
                    Debug.LogWarning(CToo.AddContext("Incorrect Number '" + Words[k + 1] + "'", Context));
                if (m_Type == EffectType.SelectAggro)
                  m_Params[j].m_Value = Mathf.Clamp(m_Params[j].m_Value - 1, 0, 3);
                break;
              case EffectType.Ability:
              case EffectType.Dispel:
              case EffectType.ResetDot:
              case EffectType.SetNbTick:
                CAbilityDesc Abi = GameDb.GetAbility(Words[0], Context, false, true);
                if (Abi != null)
                  m_Params[j].m_Value = Abi.m_Index;
                break;
              case EffectType.Family:
              case EffectType.Redirect:
              case EffectType.Absord:
                m_Params[j].SetFamilyName(Words[0]);
                break;
              case EffectType.Attribute:
                m_Params[j].m_Value = (int)CClassDesc.GetAttribute(Words[0], Context);
                break;
              case EffectType.DamageType:
                m_Params[j].m_Value = (int)CGameDb.GetDamage(Words[0], Context);
                break;
              case EffectType.Weapon:
                m_Params[j].m_Value = (int)CWeaponDesc.GetKind(Words[0], Context);
                break;
              case EffectType.Trigger:
                m_Params[j].m_Value = CToo.GetIndex(Words[0], CMobGroup.buk, "MobGroupEvent", Context, 0);
                break;
              case EffectType.AlsoHit:
                m_Params[j].m_Value = CToo.GetIndex(Words[0], TargetNames, "TargetMember", Context, 0);
                // For these target rules, a second word sets member 0. Without one, a single
                // member with the value 3 is created.
                if (m_Params[j].m_Value >= (int)B.Q.F)
                {
                  if (Words.Length > 1)
                  {
                    if (!int.TryParse(Words[1], out m_Params[j].m_Members[0]))
                      Debug.LogWarning(CToo.AddContext("Incorrect Number '" + Words[1] + "'", Context));
                  }
                  else
                  {
                    m_Params[j].m_Members = new int[1];
                    m_Params[j].m_Members[0] = 3;
                  }
                }
                break;
              case EffectType.AlsoDo:
              case EffectType.Jump:
                if (m_Type == EffectType.Jump)
                {
                  if (!int.TryParse(Words[0], out m_Params[j].m_Value))
                    Debug.LogWarning(CToo.AddContext("Incorrect Number '" + Words[0] + "'", Context));
                }
                else
                {
                  CAbilityDesc Other = GameDb.GetAbility(Words[0], Context, false, true);
                  if (Other != null)
                    m_Params[j].m_Value = Other.m_Index;
                }
                GetTarget(ref m_Params[j].m_Members[0], ref m_Params[j].m_Members[1], Words, 1, Context, GameDb);
                break;
              case EffectType.ThreatTransfer:
                GetTarget(ref m_Params[j].m_Value, ref m_Params[j].m_Members[0], Words, 0, Context, GameDb);
                break;
              case EffectType.Deflect:
                m_Params[j].m_Value = (int)GetDeflectTarget(Words[0], Context);
                break;
              case EffectType.ChangeHand:
                m_Params[j].m_Value = (int)CWeaponDesc.GetHand(Words[0], Context);
                if (Words.Length > 1)
                  m_Params[j].m_Members[0] = (int)CWeaponDesc.GetHand(Words[1], Context);
                else
                  Debug.LogWarning(CToo.AddContext("No Grip Target specified for ChangeGrip", Context));
                break;
              case EffectType.ChangeCD:
                CAbilityDesc CDAbility = GameDb.GetAbility(Words[0], Context, false, true);
                if (CDAbility != null)
                  m_Params[j].m_Value = CDAbility.m_Index;
                if (Words.Length > 1)
                {
                  if (Words[1] == "Reset")
                    m_Params[j].m_Members[0] = 1;
                  else
                    Debug.LogWarning(CToo.AddContext("Unknown Mode '" + Words[1] + "' for ChangeCD", Context));
                }
                break;
              case EffectType.ChangeLevel:
                if (!int.TryParse(Words[0], out m_Params[j].m_Value))
                  Debug.LogWarning(CToo.AddContext("Incorrect Number '" + Words[0] + "'", Context));
                break;
            }
            // Members are read as ability member names. The name that maps to B.P.e consumes the
            // next two words as a phase name and an ability, stored inline for ApplyModifier. With
            // no extra words, the effect gets a single member 0, which is row 0.
            if (EffectUseMembers[(int)m_Type])
            {
              if (Words.Length > 1)
              {
                for (int k = 0; k < Words.Length - 1; k++)
                {
                  m_Params[j].m_Members[k] = (int)GetAbilityMember(Words[k + 1], Context);
                  if (m_Params[j].m_Members[k] == (int)B.P.e)
                  {
                    k++;
                    if (k < Words.Length - 1)
                    {
                      m_Params[j].m_Members[k] = CToo.GetIndex(Words[k + 1], CTalentDesc.PhaseNames, "Cast Phase mode", Context, 0);
                      k++;
                      if (k < Words.Length - 1)
                        m_Params[j].m_Members[k] = GameDb.GetAbility(Words[k + 1], Context, false, true).m_Index;
                      else
                        Debug.LogError(CToo.AddContext("No Ability Specified after 'Cast'", Context));
                    }
                    else
                      Debug.LogError(CToo.AddContext("No Activation State Specified after 'Cast'", Context));
                  }
                }
              }
              else
              {
                m_Params[j].m_Members = new int[1];
                m_Params[j].m_Members[0] = 0;
              }
            }
          }
        }
        else if (EffectNeedTarget[i])
          Debug.LogError(CToo.AddContext("Error: No Target specified", Context));
        return;
      }
      Debug.LogError(string.Format("Error: Can't find Effect '{0}' for Ability {1}", Str, Ability.m_Name));
    }
    /// <summary>
    /// Reads a target rule name at Index. AbilityCarrier takes the next word as an ability, whose
    /// index becomes Num; other rules read an integer, or use 2 when none is given. A missing rule
    /// word only warns and leaves both values unchanged.
    /// </summary>
    void GetTarget(ref int Target, ref int Num, string[] Words, int Index, string Context, CGameDb GameDb)
    {
      if (Words.Length > Index)
      {
        Target = CToo.GetIndex(Words[Index], TargetNames, "TargetMember", Context, 0);
        if (Target == (int)B.Q.E)
        {
          if (Words.Length > Index + 1)
          {
            CAbilityDesc Carrier = GameDb.GetAbility(Words[Index + 1], Context, false, true);
            if (Carrier != null)
              Num = Carrier.m_Index;
          }
          else
            Debug.LogWarning(CToo.AddContext("No Ability for AbilityCarrier specified", Context));
        }
        else if (Words.Length > Index + 1)
        {
          if (!int.TryParse(Words[Index + 1], out Num))
            Debug.LogWarning(CToo.AddContext("Incorrect Number '" + Words[Index + 1] + "'", Context));
        }
        else
          Num = 2;
      }
      else
        Debug.LogWarning(CToo.AddContext("No TargetMember specified", Context));
    }
    /// <summary>
    /// A missing formula gives 0, so a relative effect without a formula multiplies the value by 0.
    /// </summary>
    internal float GetEffectModifier(Dictionary<string, double> Variables)
    {
      if (m_Formula == null)
        return 0;
      return (float)m_Formula.GetValue(Variables);
    }
    internal bool Match(int Value)
    {
      int[] Members;
      return Match(Value, out Members);
    }
    internal bool Match(int Value, out int[] Members)
    {
      if (m_Params == null)
      {
        Members = null;
        return false;
      }
      for (int i = 0; i < m_Params.Length; i++)
      {
        if (m_Params[i].m_Value == Value)
        {
          Members = m_Params[i].m_Members;
          return true;
        }
      }
      Members = null;
      return false;
    }
    internal bool MatchFamily(CAbilityDesc Ability)
    {
      int[] Members;
      return MatchFamily(Ability, out Members);
    }
    internal bool MatchFamily(CAbilityDesc Ability, out int[] Members)
    {
      for (int i = 0; i < m_Params.Length; i++)
      {
        if (Ability.Match((FamilyType)m_Params[i].m_Value, m_Params[i].m_FamilyName))
        {
          Members = m_Params[i].m_Members;
          return true;
        }
      }
      Members = null;
      return false;
    }
    /// <summary>
    /// A relative modifier of 1 or more adds Base × (Modifier - 1); one below 1 multiplies the
    /// current value. With a base of 100 and a current value of 120, 1.5 gives 170 and 0.5 gives
    /// 60. Absolute modifiers are simply added.
    /// </summary>
    internal float ApplyModifier(float Value, float Base, Dictionary<string, double> Variables)
    {
      float Modifier = GetEffectModifier(Variables);
      if (!m_Absolute)
      {
        if (Modifier >= 1)
          Value += Base * (Modifier - 1);
        else
          Value *= Modifier;
      }
      else
        Value += Modifier;
      return Value;
    }
    internal float ApplyModifier(float Value, float Base, CDot Dot)
    {
      // The dot's Time is set before evaluating. For example, with aes 2 and aet 4, Time is 0.75.
      if (Dot.aet > 0)
        Dot.aey["Time"] = (Dot.aes + 1f) / Dot.aet;
      return ApplyModifier(Value, Base, Dot.aey);
    }
    /// <summary>
    /// Modifies each listed member row. A B.P.e entry instead starts a triple: when not in tip mode
    /// and the next entry equals the current phase, the ability in the third entry is cast. The
    /// loop then skips past the triple.
    /// </summary>
    internal void ApplyModifier(CTalentDesc.v Phase, CDot Dot, CToon Toon, int[] Members, CAncestor Attacker = null, CAncestor Target = null, CCombatEvent Ce = null, bool ForTip = false)
    {
      for (int i = 0; i < Members.Length; i++)
      {
        int Member = Members[i];
        if (Member == (int)B.P.e)
        {
          if (!ForTip && i < Members.Length - 2 && (int)Phase == Members[i + 1])
          {
            int Level = Attacker != null ? ((CEntity)Attacker).B : 0;
            CAbilityDesc Abi = CGame.ajd.Abilities[Members[i + 2]];
            Abi.Do(Attacker, Target, Ce, null, Level, true);
          }
          i += 2;
        }
        else
          ApplyModifier(Dot, Toon, Member);
      }
    }
    /// <summary>
    /// Modifies one row at the current depth, using the dot's variables, or the toon's chz
    /// variables when there is no dot; one of the two must be given.
    /// </summary>
    internal void ApplyModifier(CDot Dot, CToon Toon, int Member = 0)
    {
      float Value = m_Values[m_Depth][Member, 1];
      float Base = m_Values[m_Depth][Member, 0];
      m_Values[m_Depth][Member, 1] = Dot != null ? ApplyModifier(Value, Base, Dot) : ApplyModifier(Value, Base, Toon.chz);
    }

    internal struct Param
    {
      internal int m_Value;
      internal string m_FamilyName;
      internal int[] m_Members;
      internal int m_Attribute { get { return m_Value; } }  // the name CDot.cs uses (an attribute index)

      /// <summary>
      /// The raw name is kept for Named matching, while m_Value holds the family kind that
      /// MatchFamily casts back.
      /// </summary>
      internal void SetFamilyName(string Name)
      {
        m_FamilyName = Name;
        m_Value = (int)GetFamilyType(Name);
      }
    }
  }

  /// <summary>
  /// The values must equal the positions in EffectNames and in the parallel flag arrays; Count is
  /// their length, 33.
  /// </summary>
  internal enum EffectType
  {
    None = -1,
    Ability = 0,
    Family = 1,
    Attribute = 2,
    Stun = 3,
    Healing = 4,
    ManaRestore = 5,
    Interrupt = 6,
    ManaUse = 7,
    DamageType = 8,
    Weapon = 9,
    SpellCastSpeed = 10,
    TeleportToBack = 11,
    Trigger = 12,
    SelectAggro = 13,
    AlsoHit = 14,
    AlsoDo = 15,
    Taunt = 16,
    Light = 17,
    Deflect = 18,
    ChangeHand = 19,
    Dispel = 20,
    ChangeCD = 21,
    ChangeLevel = 22,
    ReflectDamage = 23,
    Aggro = 24,
    Redirect = 25,
    Absord = 26,
    Jump = 27,
    Tooltip = 28,
    ResetDot = 29,
    Combo = 30,
    ThreatTransfer = 31,
    SetNbTick = 32,
    Count = 33,
  }
  /// <summary>
  /// The declared values follow the order of FxLinkNames.
  /// </summary>
  internal enum FxLink
  {
    Base = 0,
    Fsp = 1,
    FspToTarget = 2,
    FrontCell = 3,
  }
  internal enum Side
  {
    First = 0,
    Second = 1,
  }
  /// <summary>
  /// Named is what GetFamilyType returns for any string not listed, and Match then compares it
  /// against m_Family.
  /// </summary>
  internal enum FamilyType
  {
    All = 0,
    Friendly = 1,
    Unfriendly = 2,
    Named = 3,
    AoE = 4,
    NotAoE = 5,
    Projectile = 6,
  }
  /// <summary>
  /// Each value is 1 &lt;&lt; i for CastModeNames[i], which is how GetCastMode builds the set.
  /// PartyCD uses the sign bit, so it is negative.
  /// </summary>
  [System.Flags]
  internal enum CastFlags
  {
    None = 0,
    CantInterrupt = 1,
    CantMove = 2,
    CantStop = 4,
    CantMiss = 8,
    CantParry = 16,
    CantDodge = 32,
    CantBlock = 64,
    NoQueue = 128,
    InBack = 256,
    StaticTarget = 512,
    SelfTarget = 1024,
    Friendly = 2048,
    OnBeingHit = 4096,
    OffHand = 8192,
    TargetMana = 16384,
    IgnoreGear = 32768,
    TargetFriendly = 65536,
    OnDead = 131072,
    RatingBonus = 262144,
    TrueDeath = 524288,
    HideEvent = 1048576,
    CantDeflect = 2097152,
    CastSound = 4194304,
    BindSound = 8388608,
    OutsideCombat = 16777216,
    NoSelfTarget = 33554432,
    WhenStunned = 67108864,
    ShowAbsoluteParentDmg = 134217728,
    OnlyOne = 268435456,
    AddCharge = 536870912,
    NoDotHaste = 1073741824,
    PartyCD = -2147483648,
  }
  /// <summary>
  /// The other names of CastFlags members (letters in declaration order from None: A = None,
  /// a = CantInterrupt, B = CantMove ... Q = PartyCD), as the callers use them.
  /// </summary>
  internal static class r
  {
    internal const CastFlags a = CastFlags.CantInterrupt, B = CastFlags.CantMove, b = CastFlags.CantStop, e = CastFlags.InBack;
    internal const CastFlags E = CastFlags.NoQueue, F = CastFlags.StaticTarget, f = CastFlags.SelfTarget, G = CastFlags.Friendly;
    internal const CastFlags H = CastFlags.OffHand, i = CastFlags.TargetFriendly, J = CastFlags.OnDead, K = CastFlags.TrueDeath;
    internal const CastFlags k = CastFlags.HideEvent, l = CastFlags.CastSound, m = CastFlags.OutsideCombat, N = CastFlags.NoSelfTarget;
    internal const CastFlags n = CastFlags.WhenStunned, P = CastFlags.AddCharge;
  }
  /// <summary>
  /// The other names of EffectType members (letters in declaration order from Ability: A = Ability,
  /// a = Family, B = Attribute, b = Stun ...), as the callers use them.
  /// </summary>
  internal static class R
  {
    internal const EffectType B = EffectType.Attribute, b = EffectType.Stun;
  }
  /// <summary>
  /// The declared values follow the order of DeflectTargetNames, which GetDeflectTarget indexes.
  /// </summary>
  internal enum DeflectTarget
  {
    All = 0,
    Projectile = 1,
    Spell = 2,
    Melee = 3,
  }
}
