using System;
using UnityEngine;

/// <summary>
/// Description of a weapon kind from Weapons.ini: kind, hand, speed, damage type, range.
/// </summary>
class CWeaponDesc : CItemDesc
{
	/// <summary>
	/// Hand: A right (main) hand, a left (off) hand, B one hand (either), b bastard (one hand, or
	/// both when the other is free), C two hands, c any; named by HandNames.
	/// </summary>
	internal enum ce { A = 0, a = 1, B = 2, b = 3, C = 4, c = 5 }

	/// <summary>
	/// Weapon kind, named by KindNames; indexes the per-kind tables (ckt, ckv, b). f is "All" (any
	/// weapon), G a shield and g a held off-hand item (both worn as gear). Negative values in
	/// weapon requirements mean "all except".
	/// </summary>
	internal enum cf { A = 0, a = 1, B = 2, b = 3, C = 4, c = 5, D = 6, d = 7, E = 8, e = 9, F = 10, f = 11, G = 12, g = 13 }

	/// <summary>
	/// Weapon kind under its readable name; same values as cf. Unknown is the kind an enchantment
	/// names when it fits any weapon ("All").
	/// </summary>
	internal enum CKind { Unknown = 11 }

	internal enum EHandSlot { Primary = 0 }

	internal enum ESlotNum { SubPartHolder = 0 }

	/// <summary>
	/// Weapon requirement of an enchantment: a kind and a hand.
	/// </summary>
	internal struct CStat
	{
		internal cf m_Kind;
		internal E m_Hand;
	}

	internal static string[] KindNames = { "None", "Sword", "Axe", "Mace", "Dagger", "Staff", "Polearm", "Fist", "Bow", "Crossbow", "Thrown", "All", "Shield", "Held" };
	internal static string[] HandNames = { "Main", "Off", "One", "Bastard", "Two", "Any" };

	internal static float[] B = { 1f, 0.75f, 1f, 1.1f, 1.4f, 1f };			// Dps scale per hand
	internal static float[] b = { 2f, 2.4f, 2.6f, 2.6f, 1.8f, 3f, 3f, 2f, 2.8f, 3.2f, 2f, 2.4f, 2f, 2f };		// Default attack speed per kind
	internal static float[] ckt = { 1f, 3f, 3.5f, 3.5f, 1f, 4f, 5f, 1.5f, 2f, 4f, 0.5f, 3f, 6f, 1f };		// Weight per kind
	internal static float[] cku = { 1f, 0.8f, 1f, 1.25f, 1.6f, 1f };		// Weight (and attack time) scale per hand
	internal static bool[] ckv = { false, false, false, false, false, false, true, false, false, false, true, false, false, false };	// Held pointing at the opponent, per kind

	internal cf ckw;					// Kind
	internal bool ckx;					// Ranged
	internal bool cky;					// Held pointing at the opponent
	internal ce ckz;					// Hand
	internal global::B.j cla;			// Damage type
	internal float clb;					// Damage randomness
	internal float clc;					// Speed (seconds per attack)
	internal float cld;					// Hit time ratio
	internal float cle;					// Projectile speed
	internal float clf;					// Two-hand scale
	internal float clg;					// Dps scale
	internal CProjectileDesc clh;		// Projectile
	internal float D;					// Range
	internal bool bIsSaber;
	internal EHandSlot slotPos;
	internal ESlotNum slotNum;

	// Readable names of the members above
	internal ce hand { get { return ckz; } }
	internal E m_Hand { get { return (E)ckz; } }
	internal CKind m_Kind { get { return (CKind)ckw; } }
	internal bool m_Throwback { get { return cky; } }

	internal CWeaponDesc()
	{
		axt = Z.B;
		ayn = global::b.c.F;
	}

	/// <summary>
	/// Whether the weapon goes into Slot: the main hand unless it is an off-hand weapon, the off
	/// hand for an off-hand or either-hand weapon, as Toon holds it (a bastard weapon is one-handed
	/// for a toon with one arm). Whether Toon's class allows it is asked apart (Toon.IsAllowed), so
	/// that CGame.Equip can refuse it with "GearRestricted".
	/// </summary>
	internal override bool CanWield(global::b.c Slot, CToon Toon = null, bool WieldFirsltyInThatSlot = false)
	{
		if (Slot != global::b.c.F && Slot != global::b.c.f) return false;
		ce Hand = Toon != null ? Toon.GetHand(ckz) : ckz;
		if (Slot == global::b.c.F) return Hand != ce.a;
		return Hand == ce.a || Hand == ce.B;
	}

	/// <summary>
	/// Damage per second of an item of Level and Quality: the base dps of the level (BaseSys.ini's
	/// Dps formula), times the weapon's dps scale, its hand's scale (its two-hand scale when a
	/// bastard weapon is held with both hands) and the quality's percent.
	/// </summary>
	internal float GetDps(int Level, cb Quality, bool Bastard)
	{
		return CDictionary.Eval(CGame.ajd.BaseDps, Level) * clg * (Bastard ? clf : B[(int)ckz]) * axq[(int)Quality] * 0.01f;
	}

	internal static cf GetKind(string Name, string Context = "\0\0")
	{
		return (cf)CToo.GetIndex(Name, KindNames, "Weapon Kind", Context, 0);
	}

	internal static ce GetHand(string Name, string Context = "\0\0")
	{
		return (ce)CToo.GetIndex(Name, HandNames, "Hand", Context, 0);
	}

	internal static string GetName(cf Kind)
	{
		return CMenuSys.GetText("Weapon" + KindNames[(int)Kind], true);
	}

	internal static string GetName(ce Hand)
	{
		return CMenuSys.GetText("Hand" + HandNames[(int)Hand], true);
	}
}
