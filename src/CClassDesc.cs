using System;
using UnityEngine;

/// <summary>
/// Description of a character class from Classes.ini (base of CRaceDesc): its specializations,
/// allowed weapons and armor, and the static attribute and role tables.
/// A class section holds: Spec (comma list of "Name Role", each read by CSpecialization from
/// Ini/Spec&lt;Class&gt;-&lt;Name&gt;Abilities and ...Talents), Weapon (a weapon requirement, or a
/// name of BaseSys.ini's [WeaponRequirement]), Armor (the heaviest armor kind), OffHand (1: uses
/// the off hand), TwoHand (1: favours two-handed weapons) and a base formula per attribute name.
/// </summary>
class CClassDesc
{
	/// <summary>
	/// Role of a specialization; indexes the role names a. Sub-roles (b, C, c) have a root role
	/// (GetRoot): A tank, a damage (Dps), B healer.
	/// </summary>
	internal enum x { A = 0, a = 1, B = 2, b = 3, C = 4, c = 5 }

	/// <summary>
	/// Role under its readable name; same values as x, with All for "any role".
	/// </summary>
	internal enum CRole { All = -1 }

	internal static string[] a = { "Tank", "Dps", "Healer", "Melee", "Ranged", "Caster" };	// Role names, by x
	static x[] m_RoleRoots = { x.A, x.a, x.B, x.a, x.a, x.a };

	/// <summary>
	/// Rating scale of each attribute, two numbers per attribute: the rating worth 1% is
	/// adc[2i] + adc[2i+1] * level. Ratings are the attributes whose worth grows with the level;
	/// the others count 1 for 1%.
	/// </summary>
	internal static float[] adc = {
		1, 0,	1, 0,	1, 0,	1, 0,	1, 0,	1, 0,	1, 0,	1, 0,		// Str Agi Int Spi Sta HP Threat HpRegen
		1, 0,	1, 0,	1, 0,	1, 0,	1, 0,	1, 0,	1, 0,				// HpRegenFight Mana ManaRegen ManaRegenFight AP RAP SP
		2, 1,	2, 1,	10, 1,	2, 1,	2, 1,	2, 1,	2, 1,	2, 1,		// Dodge Parry Armor ResFall ResNature ResArcane ResFire ResFrost
		2, 1,	2, 1,	2, 1,	2, 1,	2, 1,	2, 1,	2, 1,	2, 1,		// ResShadow ResHoly ResHotCold Crit Haste RangedHaste SpellHaste Penetration
		2, 1,	1, 0,	1, 0,	1, 0,	1, 0,	1, 0 };						// Hit WeaponSpeed RangedSpeed Experience Dps Weight

	/// <summary>
	/// Attribute names, by B.i: the keys of the attribute formulas in the ini files, the text
	/// codes of the attributes and, after "Base" and "Mob", the formula variables (CDictionary).
	/// </summary>
	internal static string[] ade = {
		"Str", "Agi", "Int", "Spi", "Sta", "HP", "Threat", "HpRegen", "HpRegenFight", "Mana", "ManaRegen", "ManaRegenFight",
		"AP", "RAP", "SP", "Dodge", "Parry", "Armor", "ResFall", "ResNature", "ResArcane", "ResFire", "ResFrost", "ResShadow",
		"ResHoly", "ResHotCold", "Crit", "Haste", "RangedHaste", "SpellHaste", "Penetration", "Hit", "WeaponSpeed", "RangedSpeed",
		"Experience", "Dps", "Weight" };

	/// <summary>
	/// Two flags per attribute: adf[2i] the value is a whole number (IsInt), adf[2i+1] it is shown
	/// as one (IsDisplayInt; ratings are whole rating points).
	/// </summary>
	internal static bool[] adf = {
		true, true,		true, true,		true, true,		true, true,		true, true,		true, true,		true, true,		false, false,	// Str .. HpRegen
		false, false,	true, true,		false, false,	false, false,	true, true,		true, true,		true, true,						// HpRegenFight .. SP
		false, true,	false, true,	false, true,	false, true,	false, true,	false, true,	false, true,	false, true,	// Dodge .. ResFrost
		false, true,	false, true,	false, true,	false, true,	false, true,	false, true,	false, true,	false, true,	// ResShadow .. Penetration
		false, true,	false, false,	false, false,	true, true,		false, false,	false, false };									// Hit .. Weight

	/// <summary>
	/// The base formula of an attribute that no ini gives one: worth 0.
	/// </summary>
	static CInterpreter.F m_DefaultAttribute = new CInterpreter.f(0);

	internal string adg;						// Name (ini section)
	internal int m_Index;
	internal CInterpreter.F[] m_Attributes;		// Base formula per attribute (null: none)
	internal global::B.q[] adl;					// Allowed weapons (null: any)
	internal bool adm;							// Uses the off hand (a shield or a second weapon)
	internal bool adn;							// Favours two-handed weapons
	internal CGearDesc.GearKind adp;			// Heaviest armor kind
	internal CSpecialization[] adq;				// Specializations
	internal bool C;							// A race (CRaceDesc), not a class

	// Readable name of the member above
	internal string Name { get { return adg; } }

	internal void Load(CTooIni.Section Section, int Index, CGameDb Db)
	{
		adg = Section.Name;
		m_Index = Index;

		m_Attributes = new CInterpreter.F[32];
		for (int i = 0; i < m_Attributes.Length; i++)
		{
			m_Attributes[i] = CInterpreter.EvalTree(Section.GetString(ade[i]));
		}

		string Requirement = Section.GetString("Weapon");
		if (Requirement != null)
		{
			SetWeaponRequirement(Db.BaseSysIni.GetString("WeaponRequirement", Requirement, Requirement), ref adl, (C ? "Race " : "Class ") + adg);
		}
		adp = CGearDesc.GetKind(Section.GetString("Armor", "Cloth"));
		adm = Section.GetBool("OffHand");
		adn = Section.GetBool("TwoHand");

		string Specs = Section.GetString("Spec");
		string[] Entries = Specs != null ? CToo.GetToken(Specs, ',') : new string[0];
		adq = new CSpecialization[Entries.Length];
		for (int i = 0; i < Entries.Length; i++)
		{
			string[] Tokens = CToo.GetToken(Entries[i], ' ');
			adq[i] = new CSpecialization(this, Tokens[0], i, Db);
			adq[i].cab = (x)CToo.GetIndex(Tokens.Length > 1 ? Tokens[1] : null, a, "Role", "Specialization " + Tokens[0] + " of " + adg, (int)x.a);
		}
	}

	internal string GetName(bool Female)
	{
		return CMenuSys.GetText("Class" + adg, true, Female);
	}

	internal string GetDescription()
	{
		return CMenuSys.GetText("DescClass" + adg, true);
	}

	/// <summary>
	/// The specialization named Name; an unknown one is reported (when Warning is set) and gives
	/// the first one.
	/// </summary>
	internal CSpecialization GetSpec(string Name, bool Warning)
	{
		for (int i = 0; i < adq.Length; i++)
		{
			if (adq[i].Name == Name) return adq[i];
		}
		if (Warning) Debug.LogError("Error: Can't find Specialization '" + Name + "' for Class '" + adg + "'");
		return adq.Length > 0 ? adq[0] : null;
	}

	/// <summary>
	/// Whether the class wears gear of Kind in Slot: armor up to its heaviest kind, a shield (Other
	/// in the off hand) only when it uses the off hand.
	/// </summary>
	internal bool IsAllowed(CGearDesc.GearKind Kind, global::b.c Slot)
	{
		if (Kind == CGearDesc.GearKind.Other && Slot == global::b.c.f) return adm;
		if (Kind >= CGearDesc.GearKind.Cloth && Kind <= CGearDesc.GearKind.Plate) return Kind <= adp;
		return true;
	}

	/// <summary>
	/// Whether a weapon of Kind held with Hand meets the requirement Weapons (null: no requirement).
	/// An entry matches its kind (or any kind for "All") with its hand (or any hand when it names
	/// none). A requirement of negative kinds allows every weapon except the ones it names.
	/// </summary>
	internal static bool IsAllowed(global::B.q[] Weapons, CWeaponDesc.cf Kind, CWeaponDesc.ce Hand)
	{
		if (Weapons == null) return true;
		bool Except = (int)Weapons[0].A < 0;
		for (int i = 0; i < Weapons.Length; i++)
		{
			CWeaponDesc.cf Entry = (CWeaponDesc.cf)Mathf.Abs((int)Weapons[i].A);
			if ((Entry == CWeaponDesc.cf.f || Entry == Kind) && MatchHand(Weapons[i].xt, Hand)) return !Except;
		}
		return Except;
	}

	/// <summary>
	/// The same for the weapon requirement of an enchantment.
	/// </summary>
	internal static bool IsAllowed(CWeaponDesc.CStat[] Weapons, CWeaponDesc.CKind Kind, CItemDesc.E Hand)
	{
		for (int i = 0; i < Weapons.Length; i++)
		{
			CWeaponDesc.cf Entry = Weapons[i].m_Kind;
			if ((Entry == CWeaponDesc.cf.f || Entry == (CWeaponDesc.cf)Kind) && MatchHand((CWeaponDesc.ce)Weapons[i].m_Hand, (CWeaponDesc.ce)Hand)) return true;
		}
		return false;
	}

	/// <summary>
	/// Whether gear of Kind fits the kinds Kinds ("All" fits every kind).
	/// </summary>
	internal static bool IsAllowed(CGearDesc.GearKind[] Kinds, CGearDesc.GearKind Kind, CItemDesc.CSlot Slot)
	{
		for (int i = 0; i < Kinds.Length; i++)
		{
			if (Kinds[i] == CGearDesc.GearKind.All || Kinds[i] == Kind) return true;
		}
		return false;
	}

	/// <summary>
	/// A required hand B (one hand, either) or c (any) accepts every hand.
	/// </summary>
	static bool MatchHand(CWeaponDesc.ce Required, CWeaponDesc.ce Hand)
	{
		return Required == CWeaponDesc.ce.B || Required == CWeaponDesc.ce.c || Required == Hand;
	}

	/// <summary>
	/// Reads a weapon requirement: a comma list of "Kind" or "Kind.Hand" ("Sword, Axe.Two"); a
	/// leading '-' ("-Bow, -Crossbow") makes the list one of the weapons not allowed.
	/// </summary>
	internal static void SetWeaponRequirement(string Requirement, ref global::B.q[] Weapons, string Context)
	{
		string[] Entries = CToo.GetToken(Requirement, ',');
		Weapons = new global::B.q[Entries.Length];
		for (int i = 0; i < Entries.Length; i++)
		{
			string Entry = Entries[i];
			bool Except = Entry.StartsWith("-");
			if (Except) Entry = Entry.Substring(1).Trim();
			string[] Parts = CToo.GetToken(Entry, '.');
			Weapons[i].A = CWeaponDesc.GetKind(Parts[0], Context);
			if (Except) Weapons[i].A = (CWeaponDesc.cf)(-(int)Weapons[i].A);
			Weapons[i].xt = Parts.Length > 1 ? CWeaponDesc.GetHand(Parts[1], Context) : CWeaponDesc.ce.B;
		}
	}

	internal static string GetName(global::B.i Att)
	{
		return ade[(int)Att];
	}

	internal static string GetName(CToo.COdds Att)
	{
		return ade[(int)Att];
	}

	internal static CToo.COdds GetAttribute(string Name)
	{
		return (CToo.COdds)GetAttribute(Name, null);
	}

	/// <summary>
	/// The attribute named Name; an unknown name is reported and gives the first attribute.
	/// </summary>
	internal static global::B.i GetAttribute(string Name, string Context)
	{
		return (global::B.i)CToo.GetIndex(Name, ade, "Attribute", Context, 0);
	}

	internal static CInterpreter.F GetAttributeDefault(global::B.i Att)
	{
		return m_DefaultAttribute;
	}

	/// <summary>
	/// This class's (or race's) formula for the base value of Att (CRaceDesc.GetTip evaluates it for a toon).
	/// </summary>
	internal CInterpreter.F GetBaseAttribute(global::B.i Att)
	{
		return m_Attributes[(int)Att];
	}

	internal static bool IsInt(global::B.i Att)
	{
		return adf[2 * (int)Att];
	}

	internal static bool IsRating(global::B.i Att)
	{
		return adc[2 * (int)Att + 1] != 0;
	}

	internal static bool IsRating(CToo.COdds Att)
	{
		return IsRating((global::B.i)Att);
	}

	internal static bool IsDisplayInt(global::B.i Att)
	{
		return adf[2 * (int)Att + 1];
	}

	internal static bool IsDisplayInt(CToo.COdds Att)
	{
		return IsDisplayInt((global::B.i)Att);
	}

	/// <summary>
	/// The rating worth 1% of Att at Level.
	/// </summary>
	static float GetRatingPerPercent(global::B.i Att, int Level)
	{
		return adc[2 * (int)Att] + adc[2 * (int)Att + 1] * Level;
	}

	/// <summary>
	/// The fraction Rating of Att gives against Level (0.05 for 5%).
	/// </summary>
	internal static float GetRatio(float Rating, global::B.i Att, int Level)
	{
		return Rating / GetRatingPerPercent(Att, Level) * 0.01f;
	}

	/// <summary>
	/// The rating of Att that gives Percent (5 for 5%) at Level.
	/// </summary>
	internal static float GetRatingFromPercent(global::B.i Att, float Percent, int Level)
	{
		return Percent * GetRatingPerPercent(Att, Level);
	}

	internal static float GetRatingFromPercent(CToo.COdds Att, float Percent, int Level)
	{
		return GetRatingFromPercent((global::B.i)Att, Percent, Level);
	}

	/// <summary>
	/// The role named Name ("All" for any role); an unknown name is reported and gives Dps.
	/// </summary>
	internal static CRole GetRole(string Name, string Context)
	{
		if (Name == "All") return CRole.All;
		return (CRole)CToo.GetIndex(Name, a, "Role", Context, (int)x.a);
	}

	internal static CRole GetRoot(CRole Role)
	{
		if (Role == CRole.All) return Role;
		return (CRole)m_RoleRoots[(int)Role];
	}

	internal static x GetRoot(x Role)
	{
		return m_RoleRoots[(int)Role];
	}
}
