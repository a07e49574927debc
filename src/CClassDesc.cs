using System;
using UnityEngine;

/// <summary>
/// Description of a character class from Classes.ini (base of CRaceDesc): its specializations,
/// allowed weapons and armor, and the static attribute and role tables.
/// </summary>
class CClassDesc
{
	/// <summary>
	/// Role of a specialization; indexes the role names a. Sub-roles have a root role (GetRoot).
	/// </summary>
	internal enum x { A = 0, a = 1, B = 2 }

	/// <summary>
	/// Role under its readable name; same values as x, with All for "any role".
	/// </summary>
	internal enum CRole { All = -1 }

	internal static string[] a;					// Role names, by x
	internal static string[] adc;				// 74 entries
	internal static string[] ade;				// 37 entries
	internal static string[] adf;				// 74 entries

	internal string adg;						// Name (ini section)
	internal global::B.q[] adl;					// Allowed weapons
	internal bool adm;							// Can wield a weapon in the off hand
	internal bool adn;
	internal CGearDesc.GearKind adp;			// Armor kind
	internal CSpecialization[] adq;				// Specializations
	internal bool C;

	// Readable name of the member above
	internal string Name { get { return adg; } }

	internal void Load(CTooIni.Section Section, int Index, CGameDb Db)
	{
		throw new NotImplementedException();
	}

	internal string GetName(bool Female)
	{
		throw new NotImplementedException();
	}

	internal string GetDescription()
	{
		throw new NotImplementedException();
	}

	internal CSpecialization GetSpec(string Name, bool Warning)
	{
		throw new NotImplementedException();
	}

	internal bool IsAllowed(CGearDesc.GearKind Kind, global::b.c Slot)
	{
		throw new NotImplementedException();
	}

	internal static bool IsAllowed(global::B.q[] Weapons, CWeaponDesc.cf Kind, CWeaponDesc.ce Hand)
	{
		throw new NotImplementedException();
	}

	internal static bool IsAllowed(CGearDesc.GearKind[] Kinds, CGearDesc.GearKind Kind, CItemDesc.CSlot Slot)
	{
		throw new NotImplementedException();
	}

	internal static bool IsAllowed(CWeaponDesc.CStat[] Weapons, CWeaponDesc.CKind Kind, CItemDesc.E Hand)
	{
		throw new NotImplementedException();
	}

	internal static void SetWeaponRequirement(string Requirement, ref global::B.q[] Weapons, string Context)
	{
		throw new NotImplementedException();
	}

	internal static string GetName(global::B.i Att)
	{
		throw new NotImplementedException();
	}

	internal static string GetName(CToo.COdds Att)
	{
		throw new NotImplementedException();
	}

	internal static CToo.COdds GetAttribute(string Name)
	{
		throw new NotImplementedException();
	}

	internal static global::B.i GetAttribute(string Name, string Context)
	{
		throw new NotImplementedException();
	}

	internal static CInterpreter.F GetAttributeDefault(global::B.i Att)
	{
		throw new NotImplementedException();
	}

	/// <summary>
	/// This class's (or race's) formula for the base value of Att (CRaceDesc.GetTip evaluates it for a toon).
	/// </summary>
	internal CInterpreter.F GetBaseAttribute(global::B.i Att)
	{
		throw new NotImplementedException();
	}

	internal static bool IsInt(global::B.i Att)
	{
		throw new NotImplementedException();
	}

	internal static bool IsRating(global::B.i Att)
	{
		throw new NotImplementedException();
	}

	internal static bool IsRating(CToo.COdds Att)
	{
		throw new NotImplementedException();
	}

	internal static bool IsDisplayInt(global::B.i Att)
	{
		throw new NotImplementedException();
	}

	internal static bool IsDisplayInt(CToo.COdds Att)
	{
		throw new NotImplementedException();
	}

	internal static float GetRatio(float Rating, global::B.i Att, int Level)
	{
		throw new NotImplementedException();
	}

	internal static float GetRatingFromPercent(global::B.i Att, float Percent, int Level)
	{
		throw new NotImplementedException();
	}

	internal static float GetRatingFromPercent(CToo.COdds Att, float Percent, int Level)
	{
		throw new NotImplementedException();
	}

	internal static CRole GetRole(string Name, string Context)
	{
		throw new NotImplementedException();
	}

	internal static CRole GetRoot(CRole Role)
	{
		throw new NotImplementedException();
	}

	internal static x GetRoot(x Role)
	{
		throw new NotImplementedException();
	}
}
