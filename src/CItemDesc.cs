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
	internal enum cb { A = 0, a = 1, B = 2, b = 3, C = 4, c = 5 }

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
	internal static string[] axp;		// Type names, by Z: the folders of the item models and icons
	internal static int[] axq;			// Armor (and weapon damage) percent per quality, by cb
	static string[] m_QualityColors;	// Colors of the quality names, by cb

	internal Z axt;						// Type
	internal string axu;				// Name (ini section)
	internal int axw;					// Index in the type's table
	internal int axx;					// Stack size (1: no stack)
	internal string axz;				// Model name
	internal float ayb;
	internal bool ayf;					// The item has a level (shown in its tooltip)
	internal float ayi;					// Weight
	internal CAbilityDesc ayk;			// Ability used with the item
	internal CEnchantmentDesc aym;		// Enchantment it carries (random loot gives it to matching roles)
	internal b.c ayn;					// Slot
	internal string loca;				// Text code of the name
	internal int m_Upgrade;				// Upgrade of the enchantment's values
	internal string m_IconName;
	internal string m_Sound;			// Sound family of its use
	internal int m_MinLevel, m_MaxLevel;	// Item levels at which it is random loot
	internal cb m_MinQuality, m_MaxQuality;	// Qualities at which it is random loot
	UnityEngine.Object m_Obj;
	Texture[] m_Icons;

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

	internal CItemDesc()
	{
		ayn = b.c.J;
	}

	internal static void StaticInit()
	{
		a = new string[] { "Poor", "Common", "Uncommon", "Rare", "Epic", "Legendary" };
		m_QualityColors = new string[] { "9d9d9d", "ffffff", "1eff00", "0070dd", "a335ee", "ff8000" };
		axq = new int[] { 80, 90, 100, 110, 120, 130 };
		axp = new string[] { "Generic", "Weapon", "Gear", "Consumable", "Key", "Missile", "Trap" };
	}

	/// <summary>
	/// Reads the keys every item kind shares: Model, Weight (default VarWeight, which the kind works
	/// out), Stack, Sound, Level (1: has a level), Upgrade, Ench (an enchantment), MinLvl, MaxLvl,
	/// MinQual, MaxQual (where it is random loot); for the items the party handles (Icon: all but
	/// projectiles, which load before the abilities) also Ico and Ability (used with the item).
	/// </summary>
	internal void Load(CTooIni.Section Section, int Index, CGameDb Db, float VarWeight, bool Icon)
	{
		axu = Section.Name;
		axw = Index;
		loca = "Item" + axu;
		axz = Section.GetString("Model", axu);
		ayi = Section.GetFloat("Weight", VarWeight);
		axx = Mathf.Max(1, Section.GetInt("Stack", 1));
		m_Sound = Section.GetString("Sound", axp[(int)axt]);
		ayf = Section.GetBool("Level");
		m_Upgrade = Section.GetInt("Upgrade", 0);
		aym = Db.GetEnchantment(Section.GetString("Ench"));
		m_MinLevel = Section.GetInt("MinLvl", 0);
		m_MaxLevel = Section.GetInt("MaxLvl", int.MaxValue);
		m_MinQuality = (cb)CToo.GetIndex(Section.GetString("MinQual"), a, "Quality", "Item " + axu, 0);
		m_MaxQuality = (cb)CToo.GetIndex(Section.GetString("MaxQual"), a, "Quality", "Item " + axu, a.Length - 1);
		if (Icon)
		{
			m_IconName = Section.GetString("Ico", axu);
			string Ability = Section.GetString("Ability");
			if (Ability != null) ayk = Db.GetAbility(Ability, "Item " + axu, true, true);
		}
	}

	/// <summary>
	/// Where the kind's icons and models sit below their type's folder.
	/// </summary>
	internal virtual string GetSubPath()
	{
		return "/";
	}

	/// <summary>
	/// The icon of an item that has none of its own: the "Default" one of its folder.
	/// </summary>
	internal virtual Texture2D GetGenericIcon(string BasePath, cb Quality)
	{
		return LoadIcon(BasePath + "Default", Quality);
	}

	/// <summary>
	/// Whether the item goes into Slot: an item that is worn only in its own slot.
	/// </summary>
	internal virtual bool CanWield(b.c Slot, CToon Toon = null, bool WieldFirsltyInThatSlot = false)
	{
		return Slot == ayn;
	}

	/// <summary>
	/// The icon at Path for Quality: Path followed by the quality name, else Path itself.
	/// </summary>
	internal Texture2D LoadIcon(string Path, cb Quality)
	{
		Texture2D Icon = CGui.LoadTexture(Path + a[(int)Quality], false);
		if (Icon == null) Icon = CGui.LoadTexture(Path, false);
		return Icon;
	}

	/// <summary>
	/// Its icon for Quality, from Gui/Items/&lt;Type&gt;&lt;SubPath&gt;&lt;Ico&gt;, else the generic one.
	/// </summary>
	internal Texture GetIcon(cb Quality)
	{
		if (m_Icons == null) m_Icons = new Texture[a.Length];
		if (m_Icons[(int)Quality] == null)
		{
			string BasePath = "Gui/Items/" + axp[(int)axt] + GetSubPath();
			m_Icons[(int)Quality] = LoadIcon(BasePath + m_IconName, Quality);
			if (m_Icons[(int)Quality] == null) m_Icons[(int)Quality] = GetGenericIcon(BasePath, Quality);
		}
		return m_Icons[(int)Quality];
	}

	/// <summary>
	/// Its model, Models/Item/&lt;Type&gt;/&lt;Model&gt;, loaded once.
	/// </summary>
	internal UnityEngine.Object GetObj()
	{
		if (m_Obj == null)
		{
			m_Obj = Resources.Load("Models/Item/" + axp[(int)axt] + "/" + axz, typeof(GameObject));
			if (m_Obj == null) Debug.LogError("Error: can't find Model '" + axz + "' for Item '" + axu + "'");
		}
		return m_Obj;
	}

	/// <summary>
	/// The text of a note: the text code of its name followed by the two digits of its sub-id.
	/// </summary>
	internal string GetNoteTip(int Level, sbyte SubId)
	{
		return CMenuSys.GetText(loca + SubId.ToString("00"), true);
	}

	internal string GetSoundFamilyForUse()
	{
		return m_Sound;
	}

	/// <summary>
	/// Whether the item is random loot at item level Level.
	/// </summary>
	internal bool RandForLevel(int Level)
	{
		return Level >= m_MinLevel && Level <= m_MaxLevel;
	}

	/// <summary>
	/// Whether the item is random loot at Quality.
	/// </summary>
	internal bool RandForQuality(cb Quality)
	{
		return Quality >= m_MinQuality && Quality <= m_MaxQuality;
	}

	/// <summary>
	/// Color of the quality, as the hexadecimal string CGui.ColorTag takes.
	/// </summary>
	internal static string GetColor(cb Quality)
	{
		return m_QualityColors[(int)Quality];
	}

	internal static string GetName(cb Quality)
	{
		return CMenuSys.GetText("Quality" + a[(int)Quality], true);
	}

	/// <summary>
	/// The item type named Name (one of the type names axp); an unknown name is reported and gives A.
	/// </summary>
	internal static Z GetType(string Name, string Context)
	{
		return (Z)CToo.GetIndex(Name, axp, "ItemType", Context, 0);
	}
}
