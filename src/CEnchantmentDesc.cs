/*
 * Describes one enchantment loaded from an ini section: the attributes it grants and the roles,
 * slots, gear kinds and weapon kinds it fits. GetBonus values one of its attributes for a given
 * item from level, slot, quality and an upgrade table, and GetTip formats them all. FindMatch
 * scans the global enchantment list twice, counting eligible entries and then picking one at
 * random, preferring perfect matches when any exist. The statics afa, a and afc must be assigned
 * before GetBonus runs.
 */
using UnityEngine;

class CEnchantmentDesc : CDictionary
{
    const float k_WeightOfMaxBonus = 1.5f; // Weight of item with equals 100% of enchant value

    /// <summary>
    /// Level formulas indexed by attribute value.
    /// </summary>
    static internal CInterpreter.F[] afa;
    /// <summary>
    /// Factor indexed by item quality.
    /// </summary>
    static internal float[] a;
    /// <summary>
    /// Level formula applied to every bonus.
    /// </summary>
    static internal CInterpreter.F afc;
    /// <summary>
    /// Indexed by the item's slot value; entry 11 is also added for two-handed weapons.
    /// </summary>
    static internal float[] afb = { 6, 12, 0, 15, 6, 0, 9, 0, 6, 9, 20, 9, 13, 13, 0, 10, 100 }; // Expressed in % of bounus value

    // Specific naming
    static internal int[] k_SharpNaming = { 0, 1, 2, 3, 4, 4 };
    /// <summary>
    /// Indexed by quality: FindMatch uses k_FlatNaming as the minimum and k_SharpNaming as the
    /// maximum attribute count, e.g. quality 3 allows 2 to 3.
    /// </summary>
    static internal int[] k_FlatNaming = { 0, 1, 2, 2, 3, 3 };

    static internal int[] k_BonusStatNumbering = { 1, -1, -1, 1 };
    static internal int[] k_BonusStatLvNUmbering = { 1, 0, -1, -1, 0, 1, 1, -1, 0, -1, 1, 0, 0,
                                            1, -1, 0, -1, 1
                                          };
    static internal int[] k_BonusStatBestVarianceNumbering = { 1, 0, 0, -1, -1, 1, -1, 1, 1, 1, -1, -1, -1, 1,
                                                      1, -1, 1, -1, 0, 0, 0, 1, -1, 0
                                                    };
    static internal int[] k_BonusStatBestVariance2Numbering = { 1, 1, 0, -1, -1, -1, -1, 0, 1, 1, 1, 0, 0,
                                                       0, -1, 0, 1, -1, 1, -1, 1, -1, 0, -1, 1, 0, 1, 1, -1, -1
                                                     };
    /// <summary>
    /// GetBonus reads row MaxSlotIndex - 2 in groups of MaxSlotIndex entries, one per attribute; an
    /// entry of -1, 0 or 1 means -20%, 0 or +20%.
    /// </summary>
    static internal int[][] m_BonusStatSingle = { k_BonusStatNumbering, k_BonusStatLvNUmbering, k_BonusStatBestVarianceNumbering, k_BonusStatBestVariance2Numbering };

    internal int afg;
    internal string afh;
    internal CToo.COdds[] m_Attributes;
    internal CClassDesc.CRole[] m_Roles;
    internal CItemDesc.CSlot[] m_Slots;
    internal CGearDesc.GearKind[] m_GearKind;
    internal CWeaponDesc.CStat[] m_WeaponKind;

    internal void Load(CTooIni.Section Section, int Index, CGameDb Db)
    {
        // afh is the text key suffix used by GetName.
        afg = Index++;
        afh = Section.Name;

        string Data = Section.GetString("Att", "Str");
        string[] Subs = Data.Split(new char[] { ',' });
        m_Attributes = new CToo.COdds[Subs.Length];
        for (int i = 0; i < Subs.Length; ++i)
        {
            m_Attributes[i] = CClassDesc.GetAttribute(Subs[i].Trim());
        }

        // "None" leaves m_Roles null, so Match(role) then accepts only CRole.All.
        Data = Section.GetString("Role", "All");
        if (Data != "None")
        {
            Subs = Data.Split(new char[] { ',' });
            m_Roles = new CClassDesc.CRole[Subs.Length];
            for (int i = 0; i < Subs.Length; ++i)
            {
                m_Roles[i] = CClassDesc.GetRole(Subs[i].Trim(), afh);
            }
        }

        Data = Section.GetString("Slot", "All");
        Subs = Data.Split(new char[] { ',' });
        m_Slots = new CItemDesc.CSlot[Subs.Length];
        for (int i = 0; i < Subs.Length; ++i)
        {
            m_Slots[i] = (CItemDesc.CSlot)CGearDesc.GetSlot(Subs[i].Trim());
        }

        Data = Section.GetString("Gear", "All");
        Subs = Data.Split(new char[] { ',' });
        m_GearKind = new CGearDesc.GearKind[Subs.Length];
        for (int i = 0; i < Subs.Length; ++i)
        {
            m_GearKind[i] = CGearDesc.GetKind(Subs[i].Trim());
        }

        Data = Section.GetString("Weapon", "All");
        Subs = Data.Split(new char[] { ',' });
        m_WeaponKind = new CWeaponDesc.CStat[Subs.Length];
        for (int i = 0; i < Subs.Length; ++i)
        {
            // Each entry gets hand E.A, the value Match passes to IsAllowed.
            m_WeaponKind[i].m_Kind = CWeaponDesc.GetKind(Subs[i].Trim());
            m_WeaponKind[i].m_Hand = CWeaponDesc.E.A;
        }
    }

    internal string GetName()
    {
        return CMenuSys.GetText("Ench" + afh);
    }

    // Return the bonus of one desc, knowing the number of desc matching (Index) and the current Item.
    internal float GetBonus(int Index, CItem Item)
    {
        CItemDesc ItemDesc = Item.m_Desc;

        CToo.COdds Attribute = m_Attributes[Index];
        var Lvl = Item.m_ItemLevel;

        float BonusRatio = afb[(int)ItemDesc.m_Slot];

        // 2H weapons have more enchant
        if (ItemDesc.m_Slot == CItemDesc.CSlot.Hand && ItemDesc.m_Type == CItemDesc.Z.B
            && ((CWeaponDesc)ItemDesc).m_Hand == CWeaponDesc.E.C)
        {
            BonusRatio += afb[11];
        }
        // Ring have 50% more enchant
        else if (ItemDesc.m_Slot == CItemDesc.CSlot.Finger && ItemDesc.m_Type == CItemDesc.Z.D && ((CGearDesc)ItemDesc).Kind == CGearDesc.GearKind.NoGear)
        {
            BonusRatio *= 1.5f;
        }

        // Formula × slot percent / 100 × quality factor × global formula, split evenly over the
        // attributes, so two attributes halve each share.
        float Value = (CDictionary.Eval(afa[(int)Attribute], Lvl) * BonusRatio * 0.01f * a[(int)Item.m_Quality] * CDictionary.Eval(afc, Lvl) / m_Attributes.Length);

        // Unbreakable upgrade for epic enchanted item
        int Upgrade = Item.m_Desc.m_Upgrade;
        // Example: 3 attributes, Upgrade 8: row 1 holds 18 / 3 = 6 groups, (8 - 1) % 6 + 1 = 2, so
        // Index 0 reads entry 3 (-1) and loses 20%. Single-attribute enchants are not scaled.
        if (Upgrade > 0)
        {
            int MaxSlotIndex = Mathf.Min(m_BonusStatSingle.Length, m_Attributes.Length);
            if (Index < MaxSlotIndex && MaxSlotIndex >= 2)
            {
                Upgrade = (Upgrade - 1) % (m_BonusStatSingle[MaxSlotIndex - 2].Length / MaxSlotIndex) + 1;
                Value *= 1 + 0.2f * m_BonusStatSingle[MaxSlotIndex - 2][(Upgrade - 1) * MaxSlotIndex + Index];
            }
        }

        // Later attributes are rounded a bit lower
        float Offset = m_Attributes.Length <= 1 ? 0.0f : 0.95f * Index / (m_Attributes.Length - 1.0f);

        // Offset runs from 0 for the first attribute to 0.95 for the last. With 3 attributes, 4.5
        // ceils to 5, 5 and 4. Ratings are converted first; non-integer attributes return
        // unrounded.
        if (CClassDesc.IsRating(Attribute))
            return Mathf.Ceil(CClassDesc.GetRatingFromPercent(Attribute, Value, Lvl) - Offset);

        if (CClassDesc.IsDisplayInt(Attribute))
            return Mathf.Ceil(Value - Offset);

        return Value;
    }

    internal string GetTip(CItem Item)
    {
        string Ret = string.Empty;

        // One italic signed line per attribute, joined by newlines.
        for (int i = 0; i < m_Attributes.Length; ++i)
        {
            if (i > 0)
                Ret += "\n";

            CToo.COdds Attribute = m_Attributes[i];
            float Value = GetBonus(i, Item);
            Ret += CGui.Italic(CToo.GetSignFormat(Value, CClassDesc.IsDisplayInt(Attribute)) + " " + CMenuSys.GetText(CClassDesc.GetName(Attribute)));
        }

        return Ret;
    }

    internal bool Match(CGearDesc.GearKind Kind, CItemDesc.CSlot Slot, out bool PerfectMatch)
    {
        // Not a perfect match only for a lone wildcard CSlot.A entry. The first wildcard or equal
        // slot decides the result through IsAllowed; no match returns false.
        PerfectMatch = m_Slots.Length > 1 || m_Slots[0] != CItemDesc.CSlot.A;

        for (int i = 0; i < m_Slots.Length; ++i)
        {
            if (m_Slots[i] == CItemDesc.CSlot.A || m_Slots[i] == Slot)
            {
                return (CClassDesc.IsAllowed(m_GearKind, Kind, Slot));
            }
        }

        return false;
    }

    internal bool Match(CWeaponDesc.CKind Kind, out bool PerfectMatch)
    {
        // Same rule for weapon kinds: a lone Unknown entry is not a perfect match.
        PerfectMatch = m_WeaponKind.Length > 1 || (CWeaponDesc.CKind)m_WeaponKind[0].m_Kind != CWeaponDesc.CKind.Unknown;
        return (CClassDesc.IsAllowed(m_WeaponKind, Kind, CWeaponDesc.E.A));
    }

    internal bool Match(CClassDesc.CRole Role)
    {
        if (Role == CClassDesc.CRole.All)
            return true;

        // Accepts the exact role or its root from GetRoot.
        CClassDesc.CRole RoleRoot = CClassDesc.GetRoot(Role);

        for (int i = 0; m_Roles != null && i < m_Roles.Length; ++i)
        {
            CClassDesc.CRole ItemRole = m_Roles[i];

            if (ItemRole == Role || ItemRole == RoleRoot)
                return true;
        }

        return false;
    }

    // The party's role (CClassDesc.x) and item quality (CItemDesc.cb) have the same values as CRole and E here.
    internal bool Match(CClassDesc.x Role) { return Match((CClassDesc.CRole)Role); }
    internal static CEnchantmentDesc FindMatch(CItemDesc Item, int ItemLevel, CItemDesc.cb Quality, CClassDesc.x Role) { return FindMatch(Item, ItemLevel, (CItemDesc.E)Quality, (CClassDesc.CRole)Role); }

    internal static CEnchantmentDesc FindMatch(CItemDesc Item, int ItemLevel, CItemDesc.E Quality, CClassDesc.CRole Role = CClassDesc.CRole.All)
    {
        int Count = 0;
        int PerfectCount = 0;
        // Quality indexes the naming tables, so it must be within their six entries.
        int MinLevelSharp = k_FlatNaming[(int)Quality];
        int MaxLevelSharp = k_SharpNaming[(int)Quality];

        // First pass for counting, second pass for selecting
        for (int i = 0; i < 2; ++i)
        {
            // Count enchant descriptors first
            int RandNumber = i == 1 ? Mathf.FloorToInt(CGame.GetRand(PerfectCount > 0 ? PerfectCount : Count)) : 0;
            // Scanning starts at index 5; earlier entries are never picked.
            for (int ieb = 5; ieb < CGame.ajd.Enchantments.Length; ++ieb)
            {
                CEnchantmentDesc Ench = CGame.ajd.Enchantments[ieb];

                // Skips entries whose attribute count falls outside this quality's range.
                if (Ench.m_Attributes == null || Ench.m_Attributes.Length < MinLevelSharp || Ench.m_Attributes.Length > MaxLevelSharp)
                    continue;

                bool PerfectMatch;

                // Check if this enchant can fit in this item
                if (Item.m_Type == CItemDesc.Z.B)
                {
                    CWeaponDesc Wd = Item as CWeaponDesc;

                    if (!Ench.Match(Wd.m_Kind, out PerfectMatch))
                        continue;
                }
                else
                {
                    CGearDesc Gd = Item as CGearDesc;

                    if (!Ench.Match(Gd.Kind, Gd.m_Slot, out PerfectMatch))
                        continue;
                }

                // Role check
                if (!Ench.Match(Role))
                    continue;

                // If second round, check random matching
                if (i == 1)
                {
                    // Final result
                    if (PerfectCount > 0 && !PerfectMatch)
                        continue;

                    // Example: 3 perfect matches and a draw of 1.7 floor to 1, so the second
                    // perfect match is returned.
                    --RandNumber;
                    if (RandNumber == -1)                    
                        return Ench;                   
                }
                // First round, set count increment
                else
                {
                    ++Count;

                    if (PerfectMatch)
                        ++PerfectCount;
                }
            }

            // First pass cannot be zero !
            if (Count == 0)
                break;
        }

        // Null when the first pass found no fitting enchantment.
        return null;
    }
}
