/*
 * Holds switch and talent data for the game. CSwitchLocation is one target cell with its mode and
 * parameters, and CSwitchTarget is a chained list of such locations plus the item conditions that
 * fire the switch. Switch data is read from and written to CTooFile streams in one fixed field
 * order, and a smaller dynamic save carries only the passable state of each location. CTalentDesc
 * is one part of a talent, filled by Load from an ini section. Its Match overloads check the Of
 * filters first and the trigger conditions second.
 */
using System;
using UnityEngine;

//////////////////////////////////////////////////////////////////////////////////////////
// switch location

class CSwitchLocation : CLocation {
	internal global::b.w		A;
	internal int		ced;
	internal int		a;
	internal int		B;
	internal int		b;
	internal global::b.x		cee;
	internal bool		Passable;
	//
	internal int		TapCount;
//----------------------------------------------------------------------------------------
	internal CSwitchLocation(CTooFile Fp) : base(Fp) {
		// These fields follow the base location data in the stream, in the same order that Save
		// writes them. Changing one side without the other shifts every later read.
		A = (global::b.w) Fp.ReadByte();
		ced = Fp.ReadInt();
		a = Fp.ReadInt();
		B = Fp.ReadInt();
		b = Fp.ReadInt();
		cee = (global::b.x) Fp.ReadByte();
		Passable = Fp.ReadBool();
		TapCount = Fp.ReadShort();
		}
//-------------------------------------------------------- CSwitchLocation
	internal CSwitchLocation() {
		// Both of these constructors start in mode b.w.b, and the remaining numeric fields stay
		// zero.
		A = global::b.w.b;
	}

	internal CSwitchLocation(CSwitchLocation Loc) {
		// Copies through Set, so the base location fields and all switch fields are taken from
		// Loc.
		Set(Loc);
		}

	internal CSwitchLocation(int Level, int Row, int Col, global::b.v Wall, bool Relative)
				: base (Level, Row, Col, Wall, Relative) {
		A = global::b.w.b;
		}
//-------------------------------------------------------- Save
	internal void Save(CTooFile Fp) {
		base.Save(Fp);
		Fp.WriteByte((byte)A);
		Fp.WriteInt(ced);
		Fp.WriteInt(a);
		Fp.WriteInt(B);
		Fp.WriteInt(b);
		Fp.WriteByte((byte)cee);
		Fp.WriteBool(Passable);
		Fp.WriteShort((short)TapCount);
		}
//-------------------------------------------------------- SaveDynamic
	internal void SaveDynamic(CTooFile Fp) {
		// Only Passable is stored here. LoadDynamic and SkipLoadDynamic each read exactly one
		// bool, so all three must stay in step.
		Fp.WriteBool(Passable);
		}
//-------------------------------------------------------- LoadDynamic
	internal void LoadDynamic(CTooFile Fp) {
		Passable = Fp.ReadBool();
		}
//-------------------------------------------------------- SkipLoadDynamic
	internal static void SkipLoadDynamic(CTooFile Fp) {
		// Reads the same bool as LoadDynamic without storing it anywhere, which keeps the stream
		// aligned when no location exists to receive it.
		Fp.ReadBool();
		}
//-------------------------------------------------------- Set
	internal void Set(CSwitchLocation Loc) {
		base.Set(Loc);
		A = Loc.A;
		ced = Loc.ced;
		a = Loc.a;
		B = Loc.B;
		b = Loc.b;
		cee = Loc.cee;
		Passable = Loc.Passable;
		TapCount = Loc.TapCount;
		}
//-------------------------------------------------------- ToString
	public override String ToString() {
		// B is shown divided by ten with the localized unit text, so B = 25 prints 2.5. A B of 0
		// or less leaves this part out.
		return base.ToString() +" - "+ CMapEditor.SwitchModeToName(A) + (B > 0 ? ", "+ CMenuSys.GetText(c.b.ak,0) +" = "+ (B / 10f) + CMenuSys.GetText(c.b.aL,0) : "");
		}
};

//////////////////////////////////////////////////////////////////////////////////////////
// switch single target

class CSwitchTarget : CChainList {
	internal Int32		Op;
	internal int		CondFlags;
	internal b.v		ceh = b.v.C;		// Optional switch direction
	internal CItemDesc.Z	triggItemTp = CItemDesc.Z.A;// Optional item type need to trigger the switch (Mouse1)
	internal int		triggKind;				// E_SW_KND_BLADE etc
	internal int		Hold;
	internal int		triggItemIndex;
	internal sbyte		triggSubId;				// Optional item substatus need to trigger the switch
	internal bool		cek;
	/// <summary>
	/// In the matching methods, -1 in triggKind or triggItemIndex and _ANY_SW_ID_ in triggSubId act
	/// as wildcards.
	/// </summary>
	internal const int	_ANY_SW_KND_ = -1;
	internal const sbyte	_ANY_SW_ID_ = -1;
//---------------------------------------------------------------------- CSwitchTarget
	internal CSwitchTarget(CTooFile Fp) {
		// The leading short sits where Save writes CondFlags and is read without being kept.
		// triggItemTp is read through sbyte so that a negative type value survives byte storage.
		Fp.ReadShort();
		Op = Fp.ReadShort();
		ceh = (b.v) Fp.ReadByte();
		triggItemTp = (CItemDesc.Z)(sbyte)Fp.ReadByte();
		triggKind = Fp.ReadShort();
		Hold = Fp.ReadShort();
		triggItemIndex = Fp.ReadShort();
		triggSubId = (sbyte)Fp.ReadByte();

		// Only a concrete item type with a concrete kind is converted. Wildcard kinds and the
		// no-item type Z.A keep the value that was read.
		if ((triggItemTp != CItemDesc.Z.A) && (triggKind != _ANY_SW_KND_))
			triggKind = CGame.ajd.arf[(int)triggItemTp][CGame.Get().aqc[(int)triggItemTp][triggKind]].axw; // real index -> unique index

        // The location count follows the header. Each location is read by its own constructor and
        // appended in file order.
        int NbLoc = Fp.ReadShort();
		for (int L = 0; L < NbLoc; L++) {
			AddEnd(new CSwitchLocation(Fp));
			}
		}
//-------------------------------------------------------- CSwitchTarget
	internal CSwitchTarget() {
		}
//-------------------------------------------------------- CSwitchTarget
	internal CSwitchTarget(CSwitchTarget Src) {
		// Locations are copied one by one into new objects, so this target builds its own chain
		// rather than sharing Src's.
		foreach (CSwitchLocation Loc in Src) {
			AddEnd(new CSwitchLocation(Loc));
			}
		Op = Src.Op;
		ceh = Src.ceh;
		triggItemTp = Src.triggItemTp;
		triggKind = Src.triggKind;
		Hold = Src.Hold;
		triggItemIndex = Src.triggItemIndex;
		triggSubId = Src.triggSubId;
		}
//-------------------------------------------------------- Save
	internal void Save(CTooFile Fp) {
		// The layout must match the file constructor: the header fields, then a short count, then
		// each location's full record.
		Fp.WriteShort((short)CondFlags);
		Fp.WriteShort((short)Op);
		Fp.WriteByte((byte)ceh);
		Fp.WriteByte((byte)triggItemTp);
		Fp.WriteShort((short)triggKind);
		Fp.WriteShort((short)Hold);
		Fp.WriteShort((short)triggItemIndex);
		Fp.WriteByte((byte)triggSubId);
		Fp.WriteShort((short)Count);
		foreach (CSwitchLocation Loc in this) {
			Loc.Save(Fp);
			}
		}
//-------------------------------------------------------- SaveDynamic
	internal void SaveDynamic(CTooFile Fp) {
		// The dynamic layout is CondFlags, then the count, then one Passable bool per location in
		// chain order.
		Fp.WriteShort((short)CondFlags);
		Fp.WriteShort((short)Count);
		foreach (CSwitchLocation Loc in this) {
			Loc.SaveDynamic(Fp);
			}
		}
//-------------------------------------------------------- LoadDynamic
	internal void LoadDynamic(CTooFile Fp) {
		// Walks the current chain alongside the saved entries. If the file holds more entries than
		// the chain, the extra ones are skipped so the stream stays aligned. If it holds fewer,
		// the remaining locations keep their values.
		Fp.ReadShort();
		int NbLoc = Fp.ReadShort();
		CSwitchLocation	Loc = A as CSwitchLocation;
		for (int L = 0; L < NbLoc; L++) {
			if (Loc != null) {
				Loc.LoadDynamic(Fp);
				Loc = ((CChainElement)Loc).a as CSwitchLocation;
				}
			else {
				CSwitchLocation.SkipLoadDynamic(Fp);
				}
			}
		}
//-------------------------------------------------------- Clone
	internal static CSwitchTarget Clone(CSwitchTarget Src) {
		if (Src == null)
			return null;

		return new CSwitchTarget(Src);
		}
//-------------------------------------------------------- IsTriggering
	// ItemTH,ToolTH pushed, i.e. called after, middle mouse click
	internal bool IsTriggering(CItem Item) {
		// Z.A means no item is required, so any item triggers. Otherwise the type, kind, index and
		// sub id must all match, and each of the last three accepts -1 as a wildcard.
		if (triggItemTp == CItemDesc.Z.A)
		  return true;

		return ((Item.axi.axt == triggItemTp)
			 && ((Item.axi.axw == triggKind) || triggKind == _ANY_SW_KND_)
			 && ((Item.B == triggItemIndex)	|| triggItemIndex == -1)
			 && ((Item.GetSubId() == triggSubId) || triggSubId == _ANY_SW_ID_));
		}
//-------------------------------------------------------- IsHoldable
	// ItemCursor held, i.e. when throwing away an item
	internal bool IsHoldable(CItem Item) {// cases separated for clarity
		// Unlike IsTriggering, only the type and kind are checked here; the index and sub id are
		// ignored.
		if (triggItemTp == CItemDesc.Z.A) {
			return true;
			}

		if (Item.axi.axt != triggItemTp) {
			return false;
			}
		// same type from here
		if (triggKind == _ANY_SW_KND_) {
			return true;
			}
		if (triggItemTp == CItemDesc.Z.B) {// to avoid comparing a Mace with a Mace1
			// Here triggKind is used as an index into the game's item table for this type, and the
			// held item's ckw is compared with the ckw of that entry.
			return ((Item.axi as CWeaponDesc).ckw == (CGame.ajd.arf[(int)triggItemTp][triggKind] as CWeaponDesc).ckw);
			}
		if (triggItemTp == CItemDesc.Z.b) {// to avoid comparing a Shield with a Shield1
			return ((Item.axi as CGearDesc).ayn == (CGame.ajd.arf[(int)triggItemTp][triggKind] as CGearDesc).ayn);
			}
		return (Item.axi.axw == triggKind);
		}
//-------------------------------------------------------- IsTriggering
	// Projectile pushed on this switch target -> switch to Off
	internal bool IsTriggering(CProjectile Proj) {// not relevant when destroyed
		// An exploded projectile never triggers. Otherwise the same four tests as for an item
		// apply, using the projectile's item description, its initial item index and its own sub
		// id.
		if (Proj.Exploded) return false;

		if (triggItemTp == CItemDesc.Z.A)
		  return true;

		return ((Proj.Itm.axt == triggItemTp)
			 && ((Proj.Itm.axw == triggKind) || triggKind == _ANY_SW_KND_)
			 && ((Proj.initItmId.B == triggItemIndex)	|| triggItemIndex == -1)
			 && ((Proj.SubId == triggSubId) || triggSubId == _ANY_SW_ID_));
		}
//-------------------------------------------------------- GetTriggeringItemTip
	internal String	GetTriggeringItemTip() {
	  if (triggItemTp == CItemDesc.Z.A)
		return String.Empty;

	  CItemDesc[] list = CGame.ajd.arf[(int)triggItemTp];

	  // The text starts with the Hold count followed by X, then a newline and the item type in
	  // brackets; Hold 2 gives "... 2X" before "[type] ".
	  String Str = CMenuSys.GetText(c.b.aQ,0)+" "+ Hold +"X\n"+ "["+ CMapEditor.ItemTypeName[(int)triggItemTp] +"] ";

	  // A wildcard kind is shown as *, and any other kind as the localized name of the table entry
	  // at triggKind.
	  if (triggKind == _ANY_SW_KND_)
		Str += "*";
	  else
		Str += CMenuSys.GetText(list[triggKind].axu,true,0);

	  if ((triggItemIndex != 0) || (triggSubId != 0)) {// does not display: id.1 if // they are both set at 0
		// For example, index 2 with sub id -1 yields " 2 id. *". A sub id of 0 leaves nothing
		// after "id. ".
		if (triggItemIndex == _ANY_SW_KND_)
			Str += " *";
		else
			Str += " "+ triggItemIndex;
		Str += " id. ";
		if (triggSubId == _ANY_SW_ID_)
			Str += "*";
		else if (triggSubId != 0) {
			Str += triggSubId;
			}
		}

	  // Bit 8 of Op adds one more localized line.
	  if ((Op & 8) != 0)
		Str += "\n"+ CMenuSys.GetText(c.b.ar,0);

	  return Str;
	}
//-------------------------------------------------------- GetOtherLevelTip
	internal String	GetOtherLevelTip(int CurrentLevel, bool DisplayIntro=true) {
		// Makes two passes over the locations. The first lists those on CurrentLevel under an
		// optional heading. The second runs only if some location lies on another level and lists
		// those under a second heading. Each entry uses the location's ToString.
		bool		Heading = true;
		bool		Other = false;
		String		Str = String.Empty;

		// Same Level -> write localaly connected targets
		foreach (CSwitchLocation Loc in this) {
			if (Loc.bej == CurrentLevel) {
				if (Heading) {
					Heading = false;
					if (DisplayIntro)
						Str += "\n "+ CMenuSys.GetText(c.b.aP,0) +" :";
					}
				Str += "\n-> "+ Loc;
				}
			else {
				Other = true;
				}
			}
		// Other Level
		if (Other) {
			Heading = true;
			foreach (CSwitchLocation Loc in this) {
				if (Loc.bej != CurrentLevel) {
					if (Heading) {
						Heading = false;
						Str += "\n "+ CMenuSys.GetText(c.b.ao,0) +" : ";
						}
					Str += "\n-> "+ Loc;
					}
				}
			}
		return Str;
		}
};
//////////////////// End of CSwitchTarget

//////////////////////////////////////////////////////////////////////////////////////////
// CTalent sub-description: each talent can be made of different sub-descriptions
// triggered in specific phases.
// Each part MIGHT have many array of conditions: e.g. talent_cast bonus only applies on Dagger AND Bow
internal class CTalentDesc
{
	/// <summary>
	/// AfterDamagedAlias shares the value 0xE with H (AfterDamaged in PhaseNames).
	/// </summary>
	internal enum v { A, a, B, b, C, c, D, d, E, e, F, f, G, g, H, h, I, i, AfterDamagedAlias=0xE }
	/// <summary>
	/// Each flag equals 1 shifted by the name's position in OfNames, so Load turns "Weapon", at
	/// position 2, into 4, and the two orders must stay aligned. Any is 0 and sets no flag.
	/// </summary>
	[Flags] internal enum OfFlags { Ability=1, AbilityFamily=2, Weapon=4, DamageType=8, ItemType=0x10, Healing=0x20, Damaging=0x40, Friendly=0x80, Aggressive=0x100, AttackResult=0x200, Any=0
	 }
	/// <summary>
	/// Despite the Flags attribute these values are ordinals. Load and Is store and test them as
	/// bit 1 &lt;&lt; value in triggCond and triggCondNot, so HpRatio (3) uses bit 8. Count bounds
	/// the loop in MatchCondition, and ConditionNames is indexed by the same ordinals.
	/// </summary>
	[Flags] internal enum CondKind { None=0, OtherAbilityActive=1, FamilyActive=2, HpRatio=3, ManaRatio=4, Random=5, Wield=6, Boolean=7, Count=8
	 }
	/// <summary>
	/// Load combines these with OR, and Match treats 0 as checking both the attacker and the
	/// target.
	/// </summary>
	[Flags] internal enum CondTarget { Any=0, Self=1, Target=2
	 }
	/// <summary>
	/// Load looks names up by position, so the name at position n is phase value n of v.
	/// </summary>
	internal static string[]	PhaseNames={"Always","OnCast","OnHitOrFire","OnHitSuccess","OnBeingHit","OnCritical","OnDot","OnDotCritical","OnDotEnd","OnKill","OnDie","OnDispel","OnDamaging","OnAoeOutcome","AfterDamaged","OnBeingCriticallyHit"
	 };
	internal static string[]	OfNames={ "Ability", "AbilityFamily", "Weapon", "DamageType", "ItemType", "Healing", "Damaging"
		 , "Friendly", "Aggressive", "AttackResult"
	 };
	internal static string[]	ConditionNames={ "None", "OtherAbilityActive", "FamilyActive", "HpRatio", "ManaRatio", "Random", "Wield"
		 , "Boolean"
	 };// case sensitive
	internal static string[]	CondTargetNames={ "Any", "Self", "Target"
	 };
	/// <summary>
	/// A name's position in this list is the B.K value that GetAttackResult returns.
	/// </summary>
	internal static string[]	AttackResultNames={ "OutOfRange", "Cancelled", "Miss", "Dodge", "Parry", "Block", "Normal", "NotDamaging"
		 , "Immune", "Aoe", "Healing", "Deflected", "Dot", "DotEnd", "Absorbed", "Absorbing"
	 };
	/// <summary>
	/// Indexed by v and has two more entries than PhaseNames.
	/// </summary>
	internal static bool[]	cel={ false, false, false, false, true, false, false, false
		 , false, false, true, false, true, false, true, true, false, false
	 };
	internal string _talentDesc_text_;
	internal int		_index_;
	internal v		_phases_;
	// Set of Conditions: Ability, AbilityFamily, Weapon, DamageType, ItemType, Healing, Damaging, Friendly, Aggressive, AttackResult
	internal OfFlags		_conditions_;		// Flag array, Condition name : listed below the talent
	/// <summary>
	/// Uses the same OfFlags bits as _conditions_; a set bit inverts that filter's result in Match.
	/// </summary>
	internal int		NotConditions;
	// ANY of Targetted ability,  Ability family, Weapon, Damage type
	internal CAbilityDesc[]	Abilities;
	/// <summary>
	/// FamilyName and Families are parallel arrays, both filled from the same token.
	/// </summary>
	internal string[]	FamilyName;
	internal CAbilityDesc.FamilyType[]	Families;
	/// <summary>
	/// Weapons and Hands are parallel arrays. In Match, a hand of ce.B accepts any hand and a kind
	/// of cf.f accepts any kind.
	/// </summary>
	internal CWeaponDesc.cf[]	Weapons;
	internal CWeaponDesc.ce[]	Hands;
	internal B.j[]	DamageTypes;
	internal CItemDesc.Z[]	ItemTypes;
	internal B.K[]	AttkResults;
	// ANY/ALL of Switch ability, Switch ability family, Switch Weapon, Adjacent or melee battle, Against mage etc.
	internal CondKind		triggCond;		// ANY of
	/// <summary>
	/// Uses the bits 1 &lt;&lt; CondKind, like triggCond, and a set bit inverts that condition.
	/// </summary>
	internal int		triggCondNot;	// ANY of
	internal CAbilityDesc	AbilityTrigg;
	internal string	AbilityFamilyName;
	internal CInterpreter.F	NumHpCompare;
	internal CInterpreter.F	NumMpCompare;
	internal CInterpreter.F	NumRandCompare;
	internal CInterpreter.F	WieldBoolean;
	internal CondTarget		Target = CondTarget.Any;// ANY of source, target
	internal CWeaponDesc.cf	WeaponTrigg;
	//
	internal CAbilityDesc[]	Apply;		// ALL of
	internal float[]	Scale;		// ALL of, used also for optional talent dual attribute parameter
	internal float	Duration;// optional time limit for all conditions
	internal bool	OnGear;		// The talent stops if the gear is off
	/// <summary>
	/// Set from the Target key. Values at or above B.Q.F also take AbilityTagetLevel from the
	/// second token.
	/// </summary>
	internal B.Q		AbilityTaget;
	internal int		AbilityTagetLevel;
	internal string		SetVarName;
	internal CInterpreter.F		SetVarTree;

	//-------------------------------------------------------- CTalentDesc::ToString
    public override string ToString() {
        return _talentDesc_text_;
        }
    //-------------------------------------------------------- CTalentDesc::Load
    internal void Load(CTooIni.Section Section, int Index, CGameDb Db) {
        // The section name becomes the display text, and ErrContext tags every warning raised
        // while parsing this part.
        _talentDesc_text_ = Section.Name;// k_Name
        _index_ = Index;

        string ErrContext = "Talent Part '"+ _talentDesc_text_ +"'";
        // A missing Phase key falls back to the first phase name, which maps to v.A.
        _phases_ = (v)CToo.GetIndex(Section.GetString("Phase", PhaseNames[(int)v.A]), PhaseNames, "Phase mode", ErrContext, (int)v.A);

        string DescOf = Section.GetString("Of", "Any");
        // Of is a comma list of groups, each written as "Kind [Not] entries...". For example,
        // "Ability Not X Y" sets the Ability bit in both _conditions_ and NotConditions, starts
        // reading entries at token 2 and sizes the array for 2 entries.
        String[] NameArray = CToo.GetToken(DescOf, ',');
        for (int Nam = 0; Nam < NameArray.Length; Nam++) {
            String[] AttrArray = CToo.GetToken(NameArray[Nam]);// Ability Shield Sword
            OfFlags Prop = (OfFlags)((AttrArray[0] != "Any") ? 1 << CToo.GetIndex(AttrArray[0], OfNames, "Of mode", ErrContext, 0) : 0);
            int Start = 1;
            if ((AttrArray.Length > 1) && (AttrArray[1] == "Not")) {
                NotConditions |= (int)Prop;
                Start = 2;
                }
            int NbEntries = AttrArray.Length - Start;
            _conditions_ |= Prop;

            // A later group of the same kind replaces the earlier arrays. Flag-only kinds such as
            // Healing or Friendly allocate nothing.
            switch (Prop) {
            case OfFlags.Ability:
                Abilities = new CAbilityDesc[NbEntries];
                break;
            case OfFlags.AbilityFamily:
                FamilyName = new string[NbEntries];
                Families = new CAbilityDesc.FamilyType[NbEntries];
                break;
            case OfFlags.Weapon:
                Weapons = new CWeaponDesc.cf[NbEntries];
                Hands = new CWeaponDesc.ce[NbEntries];
                break;
            case OfFlags.DamageType:
                DamageTypes = new B.j[NbEntries];
                break;
            case OfFlags.ItemType:
                ItemTypes = new CItemDesc.Z[NbEntries];
                break;
            case OfFlags.AttackResult:
                AttkResults = new B.K[NbEntries];
                break;
                }

            for (int Attrs = 0; Attrs < NbEntries; Attrs++) {
                String Str = AttrArray[Attrs + Start];

                switch (Prop) {
                case OfFlags.Ability:
                    Abilities[Attrs] = Db.GetAbility(Str, ErrContext);
                    break;
                case OfFlags.AbilityFamily:
                    FamilyName[Attrs] = Str;
                    Families[Attrs] = CAbilityDesc.GetFamilyType(Str);
                    break;
                case OfFlags.Weapon:
                    // A weapon entry is written "kind.hand". Without the hand part it gets ce.B,
                    // which Match accepts for any hand.
                    String[] WMArray = CToo.GetToken(Str, '.');
                    Weapons[Attrs] = CWeaponDesc.GetKind(WMArray[0], ErrContext);
                    if (WMArray.Length > 1) {
                        Hands[Attrs] = CWeaponDesc.GetHand(WMArray[1], ErrContext);
                    } else {
                        Hands[Attrs] = CWeaponDesc.ce.B;
                        }
                    break;
                case OfFlags.DamageType:
                    DamageTypes[Attrs] = CGameDb.GetDamage(Str, ErrContext);
                    break;
                case OfFlags.ItemType:
                    ItemTypes[Attrs] = CItemDesc.GetType(Str, ErrContext);
                    break;
                case OfFlags.AttackResult:
                    AttkResults[Attrs] = GetAttackResult(Str, ErrContext);
                    break;
                    }
                }
            }

        string TriggCond = Section.GetString("Condition");
        if (TriggCond != null) {
            // Condition is a semicolon list of "Name [Not] value" entries. Expr is the text after
            // the name and the optional Not, so "HpRatio Not 0.5" sets bit 8 in both masks and
            // parses "0.5".
            String[] CondArray = CToo.GetToken(TriggCond, ';');
            for (int Cond = 0; Cond < CondArray.Length; Cond++) {
                String[] AttrArray = CToo.GetToken(CondArray[Cond]);
                CondKind Condi = (CondKind)CToo.GetIndex(AttrArray[0], ConditionNames, "Condition mode", ErrContext, (int)CondKind.None);
                triggCond |= (CondKind)(1 << (int)Condi);
                int Start = 1;
                if ((AttrArray.Length > 1) && (AttrArray[1] == "Not")) {
                    this.triggCondNot |= 1 << (int)Condi;
                    Start = 2;
                    }
                String Value = AttrArray[Start];
                String Expr = CondArray[Cond].Substring(AttrArray[0].Length).TrimStart();
                if (Start == 2) Expr = Expr.Substring(AttrArray[1].Length).TrimStart();
                switch (Condi) {
                case CondKind.OtherAbilityActive:
                    AbilityTrigg = Db.GetAbility(Value, null);
                    break;
                case CondKind.FamilyActive:
                    AbilityFamilyName = Value;
                    break;
                case CondKind.HpRatio:
                    // The expression is everything after the condition name and its optional "Not".
                    NumHpCompare = CInterpreter.EvalTree(Expr);
                    break;
                case CondKind.ManaRatio:
                    NumMpCompare = CInterpreter.EvalTree(Expr);
                    break;
                case CondKind.Random:
                    NumRandCompare = CInterpreter.EvalTree(Expr);
                    break;
                case CondKind.Wield:
                    WeaponTrigg = CWeaponDesc.GetKind(Value, null);
                    break;
                case CondKind.Boolean:
                    WieldBoolean = CInterpreter.EvalTree(Expr);
                    break;
                    }
                }
            }

        string CondTgt = Section.GetString("CondTgt");
        if (CondTgt != null) {
            String[] CondArray = CToo.GetToken(CondTgt, ',');
            for (int Cond = 0; Cond < CondArray.Length; Cond++) {
                // Names are combined with OR. Without a CondTgt key the target is Self, so
                // conditions are checked on the attacker only.
                Target |= (CondTarget)CToo.GetIndex(CondArray[Cond], CondTargetNames, "ConditionTarget", ErrContext, (int)CondTarget.Any);
                }
        } else {
          Target = CondTarget.Self;
        }

        string SetVStr = Section.GetString("SetVar");
        if (SetVStr != null) {
            // The first word is the variable name, and everything after it is parsed as the
            // expression that SetVar evaluates later.
            int Pos = 0;
            SetVarName = CToo.GetString(SetVStr, ref Pos, true, false);
            SetVarTree = CInterpreter.EvalTree(SetVStr.Substring(Pos).TrimStart());
            }

        string ApplyStr = Section.GetString("Apply");
        if (ApplyStr != null) {
            // Each comma entry is "Ability [scale]" with the scale defaulting to 1, so "A 2, B"
            // gives scales 2 and 1. An unparsable scale logs a warning, and TryParse leaves 0 in
            // that slot.
            String[] AbilityArray = CToo.GetToken(ApplyStr, ',');
            Apply = new CAbilityDesc[AbilityArray.Length];
            Scale = new float[Apply.Length];
            for (int Abil = 0; Abil < AbilityArray.Length; Abil++) {
                String[] AttrArray = CToo.GetToken(AbilityArray[Abil]);
                Apply[Abil] = Db.GetAbility(AttrArray[0], null);
                Scale[Abil] = 1;
                if ((AttrArray.Length > 1) && !Single.TryParse(AttrArray[1], out Scale[Abil])) {
                    Debug.LogWarning(CToo.AddContext("Incorrect Scale Number '"+ AttrArray[1] +"' for Ability '"+ Apply[Abil].yv, ErrContext));
                    }
                }
        } else {
            // Empty arrays let later loops run zero times. The warning is skipped when the part
            // sets a variable instead.
            Apply = new CAbilityDesc[0];
            Scale = new float[0];
            if (SetVarName == null)
                Debug.LogWarning("No Apply Ability defined for Talent '"+ _talentDesc_text_ +"'");
            }
            // Optional talent dual attribute parameter (cast success)
        string ScaleStr = Section.GetString("Scale");
        if (ScaleStr != null) {
            float		Scalar;
            // The global Scale multiplies every per-ability scale, so with Scale 0.5 the example
            // above becomes 1 and 0.5. A value that does not parse is ignored without a warning.
            if (Single.TryParse(ScaleStr, out Scalar)) {
                for (int Abil = 0; Abil < Mathf.Min(Apply.Length, Scale.Length); Abil++) {
                    Scale[Abil] *= Scalar;
                    }
                }
            }

        OnGear = Section.GetBool("OnGear");

        String[] AbilityTarget = CToo.GetToken(Section.GetString("Target", String.Empty), ' ');
        // An empty Target gives 0. Otherwise the first token is looked up in
        // CAbilityDesc.TargetNames.
        AbilityTaget = (AbilityTarget[0].Length == 0) ? 0 : (B.Q)CToo.GetIndex(AbilityTarget[0], CAbilityDesc.TargetNames, "TargetMember", ErrContext);
        // Targets from B.Q.F upward need a second numeric token, stored in AbilityTagetLevel. A
        // missing or bad number only logs a warning.
        if (AbilityTaget >= B.Q.F) {
            if (AbilityTarget.Length >= 2) {
                if (!Int32.TryParse(AbilityTarget[1], out AbilityTagetLevel))
                    Debug.LogWarning(CToo.AddContext("Incorrect Target Number '"+ AbilityTarget[1], ErrContext));
            } else {
                Debug.LogWarning(CToo.AddContext("Target '"+ CAbilityDesc.TargetNames[(int)AbilityTaget] +"' needs Number", ErrContext));
            }
        }

        // The CD key fills Duration, which is 0 when the key is absent.
        Duration = Section.GetFloat("CD", 0f);
    }
	//-------------------------------------------------------- CTalentDesc::GetAttackResult
    internal static B.K GetAttackResult(String Str, String Context = "\0\0") {
         // Returns the position of Str in AttackResultNames cast to B.K, with 0 passed as the
         // fallback index.
         return (B.K)CToo.GetIndex(Str, AttackResultNames, "AttackResult", Context, 0);
      }
	//-------------------------------------------------------- CTalentDesc::Is
	// _phases_ is a single flag. 
    internal bool Is(v Phase) {
         return _phases_ == Phase;
      }
	//-------------------------------------------------------- CTalentDesc::Is
      // Conditions is a MULTIPLE flag. 
    internal bool Is(OfFlags Of) {
         return (_conditions_ & Of) != 0;
      }
	//-------------------------------------------------------- CTalentDesc::Is
      // Conditions is a MULTIPLE flag. 
    internal bool Is(CondKind Condition) {
         // triggCond holds the bits 1 << kind, so the kind is shifted before it is tested.
         return ((int)triggCond & (1 << (int)Condition)) != 0;
      }

	//-------------------------------------------------------- CTalentDesc::IsNot
    private bool IsNot(OfFlags Of) {
        return (NotConditions & (int)Of) != 0;
      }

	//-------------------------------------------------------- CTalentDesc::Match
    internal bool Match(CAncestor Attacker, CAbilityDesc Ability, CItemDesc ItemDesc, B.j DamageType, CAncestor Target, CCombatEvent Ce) {
        // The Of filters run first, and any one that fails rejects the match. Each list search
        // leaves i equal to the length when nothing matched, and XOR with IsNot flips the verdict.
        // For example, Abilities {X} with Ability X passes normally but fails when the group was
        // marked Not.
        if (_conditions_ != 0) {
            int i;
            if (Is(CTalentDesc.OfFlags.Ability)) {
                for (i=0; i<Abilities.Length; i++)
                    if (Abilities[i] == Ability)
                        break;
                if ((i == Abilities.Length) ^ IsNot(OfFlags.Ability))
                    return false;
                }

            if (Is(CTalentDesc.OfFlags.AbilityFamily)) {
                for (i=0; i<FamilyName.Length; i++)
                    if (Ability.Match(Families[i], FamilyName[i]))
                        break;
                if ((i == FamilyName.Length) ^ IsNot(OfFlags.AbilityFamily))
                    return false;
                }

            // The flag-only filters and the attack result filter are checked only when an ability
            // is given. Healing requires a friendly ability that deals direct or periodic damage,
            // and Damaging requires a non-friendly one that does. Friendly and Aggressive test
            // only m_Friendly.
            if (Ability != null) {
                if ((Is(CTalentDesc.OfFlags.Healing) && (!Ability.m_Friendly || (!Ability.IsDamaging() && !Ability.IsDotDamaging())))
                 ^ IsNot(CTalentDesc.OfFlags.Healing))
                    return false;

                if ((Is(CTalentDesc.OfFlags.Damaging) && (Ability.m_Friendly || (!Ability.IsDamaging() && !Ability.IsDotDamaging())))
                 ^ IsNot(CTalentDesc.OfFlags.Damaging))
                    return false;

                if ((Is(CTalentDesc.OfFlags.Friendly) && !Ability.m_Friendly) ^ IsNot(CTalentDesc.OfFlags.Friendly))
                    return false;

                if ((Is(CTalentDesc.OfFlags.Aggressive) && Ability.m_Friendly) ^ IsNot(CTalentDesc.OfFlags.Aggressive))
                    return false;

            // combat event
            if (Is(CTalentDesc.OfFlags.AttackResult))
              {
              // Without a combat event the AttackResult filter rejects outright, even when it is
              // marked Not.
              if (Ce == null) return false;

              for (i=0; i<AttkResults.Length; i++) {
                    if (AttkResults[i] == Ce.ady)
                        break;
                    }
                if ((i == AttkResults.Length) ^ IsNot(OfFlags.AttackResult))
                    return false;
                  }
                }

            if (Is(CTalentDesc.OfFlags.Weapon)) {
                // A weapon filter needs a weapon item description, and when an ability is given
                // its zo must be true. These rejections ignore Not; only the kind and hand test
                // below is inverted.
                if (!(ItemDesc != null) || (ItemDesc.axt != CItemDesc.Z.B) ||
                    (Ability != null && !Ability.zo)) // props on specific abilities !!!
                    return false;
                CWeaponDesc		Weapon = ItemDesc as CWeaponDesc;
                CWeaponDesc.ce	WeaponHand = Weapon.ckz;
                CToon			ToonF = Attacker as CToon;

                // Hand resolution uses the attacker as a toon and its cjk as the slot.
                if (!Match(Weapon.ckw, WeaponHand, ToonF, ToonF.cjk) ^ IsNot(OfFlags.Weapon))
                    return false;
                }

            if (Is(CTalentDesc.OfFlags.ItemType)) {
                if (!(ItemDesc != null))
                    return false;
                for (i=0; i<ItemTypes.Length; i++) {
                    if (ItemTypes[i] == ItemDesc.axt)
                        break;
                    }
                if ((i == ItemTypes.Length) ^ IsNot(OfFlags.ItemType))
                    return false;
                }

            if (Is(CTalentDesc.OfFlags.DamageType)) {
                for (i=0; i<DamageTypes.Length; i++) {	// damage type is there
                    if (DamageTypes[i] == DamageType)
                        break;
                    }
                if ((i == DamageTypes.Length) ^ IsNot(OfFlags.DamageType))
                    return false;
                }
            }

        // With no trigger conditions, the filters alone decide.
        if (triggCond == 0)
            return true;

        // Conditions pass if they hold for either side chosen by Target, and Any (0) checks the
        // attacker first, then the target. Eval always runs on the attacker, while ratios and
        // active effects are read from the side being checked.
        for (int T = 0; T < 2; T++) {	// apply to both attacker(0) and defender(1)
            CAncestor		acstX = null;
            if (T == 0) {
                if ((this.Target == 0) || ((this.Target & CTalentDesc.CondTarget.Self) != 0))
                    acstX = Attacker;
                } else if ((this.Target == 0) || ((this.Target & CTalentDesc.CondTarget.Target) != 0))
                    acstX = Target;
            if (acstX == null)
                continue;

            if (MatchCondition(Attacker, acstX))
                return true;
            }
        return false;
        }
	//-------------------------------------------------------- CTalentDesc::MatchCondition
    internal bool MatchCondition(CAncestor Attacker, CAncestor Target) {
        // Every set condition must hold. Each result is inverted first when its bit is set in
        // triggCondNot.
        for (int Cond = 0; Cond < (int)CondKind.Count; Cond++) {
            CondKind		Condition = (CondKind)Cond;
            if (Is(Condition)) {
                bool		Matches = true;
                switch (Condition) {
                  case CondKind.OtherAbilityActive:
                  case CondKind.FamilyActive:
                      // Only effects whose aep is the checked side count. OtherAbilityActive stops
                      // at the first effect of AbilityTrigg. FamilyActive counts every effect
                      // whose ability family name matches and passes that count to the attacker as
                      // NbActive.
                      CDotList		Active = CGame.Get().GetDotList(Target);
                      int iNbActive=0;
                      for (CDot Dot = Active.A as CDot; Dot != null; Dot = Dot.a as CDot) {
                         if (Dot.aep == Target) {// search only for dots applied at this target
                            if (Condition == CTalentDesc.CondKind.OtherAbilityActive) {
                               if (Dot.aeq == AbilityTrigg) {
                                  iNbActive = 1;
                                  break;
                                  }
                               }
                            else if (Dot.aeq.yz == AbilityFamilyName)
                               iNbActive++;
                            }
                         }
                      if (iNbActive == 0)
                         Matches = false;
                      else if (Condition == CTalentDesc.CondKind.FamilyActive)
                         Attacker.SetVar("NbActive", iNbActive);
                      break;
                  case CondKind.HpRatio:
                      // The sign of the evaluated threshold picks the direction: 0.3 needs at
                      // least 30% of max hp, and -0.3 needs at most 30%. For example, hp 50 of 100
                      // with -0.3 gives 0.5 > 0.3, so the condition fails.
                      float HpTrig = Attacker.Eval(NumHpCompare),HpActual=(float)Target.abo/(float)Target.m_MaxHp;
                      if (HpTrig < 0) {
                         if (HpActual > -HpTrig)
                            Matches = false;
                         }
                      else if (HpActual < HpTrig)
                        Matches = false;
                      break;
                  case CondKind.ManaRatio:
                      // Uses the same sign rule as HpRatio, applied to mana.
                      float MpTrig = Attacker.Eval(NumMpCompare),MpActual=(float)Target.abp/(float)Target.m_MaxMana;
                      if (MpTrig < 0) {
                         if (MpActual > -MpTrig)
                            Matches = false;
                         }
                      else if (MpActual < MpTrig)
                         Matches = false;
                     break;
                  case CondKind.Random:
                      // Passes when the random draw does not exceed the evaluated value.
                      if (CGame.GetRand() > Attacker.Eval(NumRandCompare))
                         Matches = false;
                      break;
                  case CondKind.Wield:// look at gear slots first
                      // Kinds G and g test the gear in slot b.c.f instead of the weapons. G needs
                      // gear of kind Other, g needs kind 0, and an item there that is not gear
                      // fails.
                      if (WeaponTrigg == CWeaponDesc.cf.G || WeaponTrigg == CWeaponDesc.cf.g) {// to verify center and front
                         CItem gear=Attacker.GetWeapon(b.c.f);// only one slot for gears
                         if (gear.axi.axt == CItemDesc.Z.b) {
                            CGearDesc descr = (CGearDesc)gear.axi;
                            if (WeaponTrigg == CWeaponDesc.cf.G) {
                               if (descr.Kind != CGearDesc.GearKind.Other)
                                  Matches = false;
                               }
                            else {
                               if (descr.Kind != 0)
                                  Matches = false;
                               }
                            }
                         else
                            Matches = false;
                         }
                      else {// verify that this weapon is in any slot
                         // Other kinds pass when slot F or slot f holds a weapon of that kind. If
                         // is_ reaches 2, neither slot did.
                         int is_=0;
                         for (; is_<2; is_++) {// RH or LH slot
                            b.c		slot_ = (is_ == 0) ? b.c.F : b.c.f;
                            CItem	weapon=Attacker.GetWeapon(slot_);
                            if (weapon.axi.axt == CItemDesc.Z.B && ((CWeaponDesc)weapon.axi).ckw == WeaponTrigg)
                                break;
                         }
                         if (is_ == 2)
                            Matches = false;
                         }
                      break;
                  case CondKind.Boolean:
                      // A zero result from the expression counts as false.
                      if (Attacker.Eval(WieldBoolean) == 0)
                         Matches = false;
                      break;
                   }

                if ((triggCondNot & (1 << (int)Condition)) != 0)
                   Matches = !Matches;

                if (Matches == false)
                    return false;
               }
            }
        return true;
        }
	//-------------------------------------------------------- CTalentDesc::Match
	// called for cast talent
    internal bool Match(CWeaponDesc.cf WeaponKind, CWeaponDesc.ce Hand, CToon Toon, b.c InSlot = b.c.F) {// F means undefined here
        if (Hand == CWeaponDesc.ce.b) {// pretend it is dual handed if the arm are free
            if (Toon != null) {
                if (Toon.cih[(int)b.c.f] == null || Toon.GetHand(CWeaponDesc.ce.b) == CWeaponDesc.ce.B)//max arms could be disabled
                    Hand = CWeaponDesc.ce.C;// free is in the right hand if max == 1
                else
                    Hand = CWeaponDesc.ce.A;
                }
            }
        else if (Hand == CWeaponDesc.ce.B)
            Hand = (InSlot == b.c.F) ? CWeaponDesc.ce.A : CWeaponDesc.ce.a;// always use preferably the right hand, else the left hand

        // An entry matches when its kind is the one asked for or cf.f, and its hand is the
        // resolved one or ce.B. For example, hand ce.B in slot f resolves to ce.a, which matches
        // entries with hand ce.a or ce.B.
        for (int N=0; N<Weapons.Length; N++)
            if ((Weapons[N] == CWeaponDesc.cf.f) || (Weapons[N] == WeaponKind))
                if ((Hands[N] == CWeaponDesc.ce.B) || (Hands[N] == Hand))
                    return true;
        return false;
        }
	//-------------------------------------------------------- CTalentDesc::Match
    internal bool Match(CToon Toon) {
        // Tries slot F first, then slot f, skipping empty slots. The weapon filter passes if
        // either weapon matches, and Not is not applied here. The conditions are then checked with
        // the toon on both sides.
        if (Is(CTalentDesc.OfFlags.Weapon)) {
            int R=0;
            for (; R<2; R++) {// RH or LH slot
                b.c		slot_ = (R == 0) ? b.c.F : b.c.f;
                CWeaponDesc		Weapon = Toon.GetWeaponDesc(slot_);
                if (Weapon == null)
                    continue;
                if (Match(Weapon.ckw, Weapon.ckz, Toon, slot_))
                    break;
                }
            if (R == 2)
                return false;
            }

        if (triggCond == 0)
            return true;

        if (MatchCondition(Toon, Toon))
        return true;

        return false;
        }
	//-------------------------------------------------------- CTalentDesc::SetVar
    internal void SetVar(CToon Toon) {
        if (SetVarName != null) {
           // Evaluates the expression on the same toon and stores the result under SetVarName.
           // Parts without SetVar do nothing.
           Toon.SetVar(SetVarName, Toon.Eval(SetVarTree));
           }
        }
   };
//////////////////////////////////////////////////////////////////////////////////////// End of CTalentDesc
