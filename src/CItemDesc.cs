using System;
using UnityEngine;

/// <summary>
/// Description of an item kind, loaded from the item ini files (Generic, Weapons, Gear,
/// Consumable, Keys, Projectiles). Base of CWeaponDesc, CGearDesc, CConsumableDesc, CKeyDesc and
/// CProjectileDesc.
/// </summary>
class CItemDesc
{
	/// <summary>
	/// Item type; the value is the index of the type's table in CGameDb's item tables (0 to 6),
	/// and A (-1) means "no type" (saved as a signed byte).
	/// </summary>
	internal enum Z { A = -1, a = 0, B = 1, b = 2, C = 3, c = 4, D = 5, d = 6, o = 28 }

	/// <summary>
	/// Item type under its readable name; same values as Z.
	/// </summary>
	internal enum T { Missile = 5 }

	/// <summary>
	/// Readable names of item types (Z), as the map editor uses them.
	/// </summary>
	internal static class EType
	{
		internal const Z Weapon = Z.B;
		internal const Z Gear = Z.b;
		internal const Z Trap = Z.d;
	}

	/// <summary>
	/// Quality, from poor (A) to the best (c); indexes the six-entry quality tables.
	/// </summary>
	internal enum cb { a = 1, B = 2, b = 3, C = 4, c = 5 }

	/// <summary>
	/// Quality as the loot records name it; same values as cb.
	/// </summary>
	internal enum EQuality { }

	/// <summary>
	/// Weapon hand under its readable name; same values as CWeaponDesc.ce (A any, C two hands).
	/// </summary>
	internal enum E { A = 0, C = 4 }

	/// <summary>
	/// Equipment slot under its readable name; same values as the slot enum b.c (and the
	/// CGearDesc.SlotNames order): Hand is the main hand, Finger the first ring, A every slot.
	/// </summary>
	internal enum CSlot { Hand = 10, Finger = 12, A = 17 }

	internal enum AffixTable { e = 9 }

	internal enum EUseAttr { }

	internal static string[] a;			// Quality names, by cb
	internal static string[] axp;		// Type names, by Z
	internal static int[] axq;			// Armor permil per quality, by cb

	internal Z axt;						// Type
	internal string axu;				// Name (ini section)
	internal int axw;					// Index in the type's table
	internal int axx;
	internal string axz;				// Model name
	internal float ayb;
	internal bool ayf;
	internal float ayi;					// Weight
	internal CAbilityDesc ayk;			// Ability used with the item
	internal CEnchantmentDesc aym;
	internal b.c ayn;					// Slot
	internal string loca;				// Text code of the name
	internal int m_Upgrade;

	// Readable names of the members above
	internal static string[] NT { get { return axp; } }
	internal string Name { get { return axu; } }
	internal string m_ImpactSoundBank { get { return axu; } }
	internal int Seq { get { return axw; } }
	internal T Tag { get { return (T)axt; } set { axt = (Z)value; } }
	internal Z m_Type { get { return axt; } set { axt = value; } }
	internal Z nameEquip { get { return axt; } }
	internal CSlot m_Slot { get { return (CSlot)ayn; } }
	internal float m_Weight { get { return ayi; } }
	internal int enGroup { get { return (int)axt; } }
	internal int enId { get { return axw; } }

	internal static void StaticInit()
	{
		throw new NotImplementedException();
	}

	internal void Load(CTooIni.Section Section, int Index, CGameDb Db, float VarWeight, bool Icon)
	{
		throw new NotImplementedException();
	}

	internal virtual string GetSubPath()
	{
		throw new NotImplementedException();
	}

	internal virtual Texture2D GetGenericIcon(string BasePath, cb Quality)
	{
		throw new NotImplementedException();
	}

	internal virtual bool CanWield(b.c Slot, CToon Toon = null, bool WieldFirsltyInThatSlot = false)
	{
		throw new NotImplementedException();
	}

	internal Texture2D LoadIcon(string Path, cb Quality)
	{
		throw new NotImplementedException();
	}

	internal Texture GetIcon(cb Quality)
	{
		throw new NotImplementedException();
	}

	internal UnityEngine.Object GetObj()
	{
		throw new NotImplementedException();
	}

	internal string GetNoteTip(int Level, sbyte SubId)
	{
		throw new NotImplementedException();
	}

	internal string GetSoundFamilyForUse()
	{
		throw new NotImplementedException();
	}

	internal bool RandForLevel(int Level)
	{
		throw new NotImplementedException();
	}

	internal bool RandForQuality(cb Quality)
	{
		throw new NotImplementedException();
	}

	/// <summary>
	/// Color of the quality, as the hexadecimal string CGui.ColorTag takes.
	/// </summary>
	internal static string GetColor(cb Quality)
	{
		throw new NotImplementedException();
	}

	internal static string GetName(cb Quality)
	{
		throw new NotImplementedException();
	}

	/// <summary>
	/// The item type named Name (one of the type names axp); an unknown name is reported and gives A.
	/// </summary>
	internal static Z GetType(string Name, string Context)
	{
		return (Z)CToo.GetIndex(Name, axp, "ItemType", Context, 0);
	}
}
