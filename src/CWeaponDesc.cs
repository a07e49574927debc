using System;
using UnityEngine;

/// <summary>
/// Description of a weapon kind from Weapons.ini: kind, hand, speed, damage type, range.
/// </summary>
class CWeaponDesc : CItemDesc
{
	/// <summary>
	/// Hand: A right (main) hand, a left (off) hand, B one hand (either), b two hands, C both
	/// hands taken (as GetHand answers for a two-hander), c any.
	/// </summary>
	internal enum ce { A = 0, a = 1, B = 2, b = 3, C = 4, c = 5 }

	/// <summary>
	/// Weapon kind; indexes the per-kind tables (ckt, ckv, b). Negative values in weapon
	/// requirements mean "all except".
	/// </summary>
	internal enum cf { f = 11, G = 12, g = 13 }

	/// <summary>
	/// Weapon kind under its readable name; same values as cf.
	/// </summary>
	internal enum CKind { Unknown = 0 }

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

	internal static float[] B;			// Speed per hand
	internal static float[] b;			// Default attack speed per kind
	internal static float[] ckt;		// Weight per kind
	internal static float[] cku;		// Weight scale per hand
	internal static bool[] ckv;			// Thrown by default, per kind

	internal cf ckw;					// Kind
	internal bool ckx;					// Ranged
	internal bool cky;					// Thrown at the opponent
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
	internal bool m_Throwback;
	internal EHandSlot slotPos;
	internal ESlotNum slotNum;

	// Readable names of the members above
	internal ce hand { get { return ckz; } }
	internal E m_Hand { get { return (E)ckz; } }
	internal CKind m_Kind { get { return (CKind)ckw; } }

	internal override bool CanWield(global::b.c Slot, CToon Toon = null, bool WieldFirsltyInThatSlot = false)
	{
		throw new NotImplementedException();
	}

	internal float GetDps(int Level, cb Quality, bool Bastard)
	{
		throw new NotImplementedException();
	}

	internal static cf GetKind(string Name, string Context = "\0\0")
	{
		throw new NotImplementedException();
	}

	internal static ce GetHand(string Name, string Context = "\0\0")
	{
		throw new NotImplementedException();
	}

	internal static string GetName(cf Kind)
	{
		throw new NotImplementedException();
	}

	internal static string GetName(ce Hand)
	{
		throw new NotImplementedException();
	}
}
