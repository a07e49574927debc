/*
 * Builds the party inventory screen and its item tooltips, and moves items between bag slots,
 * paper-doll gear slots, the world and party members. GuiInventory draws a 12 by 7 grid of bag
 * slots with GuiInventorySlot, and runs drag and drop through the shared index alw: -1 means
 * nothing is dragged, 0 to 83 is a bag slot, and 84 or more is a gear slot in the ant grid.
 * Hovering an item calls SetToolTip, which registers SubTooltipItem; that draws per-member
 * comparison boxes whose text comes from ToolTipCompare. Drops end in DropDraggedItem, Equip or a
 * direct swap, and each of these resets alw to -1 once the item has left its source.
 */
using UnityEngine;

internal partial class CGame : MonoBehaviour {
    /// <summary>
    /// Builds one multi-line string and hands it to CGui.SetToolTip. Equip, weapon and consumable
    /// lines are chosen by the descriptor's axt. Gear and weapons also register SubTooltipItem, so
    /// comparison boxes are drawn beside the main tooltip. NbStack above 1 adds stack size and
    /// total weight, and Bastard only changes the weapon DPS figure.
    /// </summary>
    internal void SetToolTip(CItem Item, bool ForGui = true, int NbStack = 0, bool Bastard = false) {
        CItemDesc itemDescription = Item.axi;
        string tooltip;
        // Items of kind Z.o whose axu starts with "Note" show their wrapped note text instead of a
        // name. The shared StringBuilder akg is cleared first because it is reused on every call.
        if (itemDescription.axt == CItemDesc.Z.o && itemDescription.axu.StartsWith("Note")) {
            akg.Length = 0;
            // BreakLine wraps the note text at 40 characters into akg.
            CToo.BreakLine(itemDescription.GetNoteTip(Item.B, Item.axl), 40, akg);
            tooltip = akg.ToString() + "\n";
        } else {
            tooltip = CGui.ColorTag(CGui.Bold(Item.GetName()), CItemDesc.GetColor(Item.axj));
        }
        // Quality cb.a gets no quality line; any other quality adds its name under the title.
        if (Item.axj != CItemDesc.cb.a) {
            tooltip = tooltip + "\n" + CMenuSys.GetText(c.b.Be, 0) + ": " + CItemDesc.GetName(Item.axj);
        }
        // The item level is shown only for items with a nonzero B, and only when ayf or m_DevMode is
        // set.
        bool debug = Item.B != 0 && (itemDescription.ayf || m_DevMode);
        switch (itemDescription.axt) {
            case CItemDesc.Z.b:
                CGearDesc gear = itemDescription as CGearDesc;
                tooltip = tooltip + "\n" + gear.GetSlotName();
                if (debug) {
                    tooltip = tooltip + " - " + string.Format(CMenuSys.GetText("ItemLevelN", true, 0), Item.B);
                }
                // Cloth and Other gear kinds have no kind line; every other kind shows its
                // localized "Gear" + KindNames entry.
                if (gear.Kind != CGearDesc.GearKind.Cloth && gear.Kind != CGearDesc.GearKind.Other) {
                    tooltip = tooltip + "\n" + CMenuSys.GetText(c.b.Bf, 0) + ": " + CMenuSys.GetText("Gear" + CGearDesc.KindNames[(int)gear.Kind], true, 0);
                }
                int armorRating = gear.GetArmorRating(Item);
                if (armorRating != 0) {
                    tooltip = tooltip + "\n" + CMenuSys.GetText("ArmorRating", true, 0) + ": " + armorRating;
                }
                CGui.SetSubTooltip(new CGui.D(SubTooltipItem), Item);
                break;
            case CItemDesc.Z.B:
                CWeaponDesc weapon = itemDescription as CWeaponDesc;
                tooltip = tooltip + "\n" + CWeaponDesc.GetName(weapon.ckw);
                if (debug) {
                    tooltip = tooltip + " " + string.Format(CMenuSys.GetText("ItemLevelN", true, 0), Item.B);
                }
                tooltip = tooltip + "\n" + CMenuSys.GetText("Wielding", true, 0) + ": " + CWeaponDesc.GetName(weapon.ckz);
                // The range is that of the ability the weapon strikes with (CToon.Process), its own.
                if (weapon.ckx) {
                    tooltip = tooltip + "\n" + string.Format(CMenuSys.GetText("AbRangeDist", true, 0), weapon.ayk.GetRange(weapon));
                }
                // Damage per hit is DPS times the speed value clc. For example, a DPS of 10 at clc
                // 2.5 prints a damage of "25", since the "0." format rounds to a whole number.
                float dps = weapon.GetDps(Item.B, Item.axj, Bastard);
                float damage = dps * weapon.clc;
                tooltip = tooltip + "\n" + CMenuSys.GetText("WpSpeed", true, 0) + ": " + CGui.Bold(weapon.clc.ToString("0.#") + CMenuSys.GetText(c.b.aL, 0));
                tooltip = tooltip + "\n" + CMenuSys.GetText("Damage", true, 0) + ": " + CGui.ColorTag(damage.ToString("0."), false);
                tooltip = tooltip + "\n" + CMenuSys.GetText("WpDps", true, 0) + ": " + CGui.ColorTag(dps.ToString("0.#"), false);
                CGui.SetSubTooltip(new CGui.D(SubTooltipItem), Item);
                break;
            case CItemDesc.Z.C:
                CConsumableDesc consumable = itemDescription as CConsumableDesc;
                if (debug) {
                    tooltip = tooltip + " - " + string.Format(CMenuSys.GetText("ItemLevelN", true, 0), Item.B);
                }
                if (consumable.ayk != null) {
                    // The ability's tooltip is built from SetVariable(Item.B, 1), so the text
                    // reflects this item's level.
                    tooltip = tooltip + "\n" + consumable.ayk.GetToolTip(consumable.SetVariable(Item.B, 1), 0f, null, false, 0f, null, null) + "\n";
                }
                break;
            default:
                if (debug) {
                    tooltip = tooltip + "\n" + CMenuSys.GetText(c.b.BE, 0) + ": " + Item.B;
                }
                break;
        }
        CEnchantmentDesc enchan = Item.GetEnchantment();
        if (enchan != null) {
            tooltip = tooltip + "\n" + enchan.GetTip(Item);
        }
        // Weight lines appear only for a positive ayi. For a stack of 4 items weighing 0.5 each,
        // the total reads "2" after the "0.##" format.
        if (itemDescription.ayi > 0f) {
            tooltip = tooltip + "\n" + CMenuSys.GetText(c.b.BD, 0) + ": " + itemDescription.ayi.ToString("0.##") + CMenuSys.GetText(c.b.Bd, 0);
        }
        if (NbStack > 1) {
            tooltip = tooltip + "\n" + CMenuSys.GetText("StackSize", true, 0) + ": " + NbStack;
            if (itemDescription.ayi > 0f) {
                tooltip = tooltip + "\n" + CMenuSys.GetText("TotalWeight", true, 0) + ": " + (itemDescription.ayi * NbStack).ToString("0.##") + CMenuSys.GetText(c.b.Bd, 0);
            }
        }
        CGui.SetToolTip(tooltip, b.p.a, ForGui, false);
    }

    /// <summary>
    /// Returns the comparison text for wearing ToolTipItem in Slot on Toon, or null when that slot
    /// already holds this exact item. Row 0 of apl/apm sums the attributes of what is worn and row
    /// 1 those of the candidate, and each attribute prints as candidate minus worn. For example,
    /// worn armor 10 against a candidate with 14 shows +4.
    /// </summary>
    private string ToolTipCompare(CItem ToolTipItem, CToon Toon, b.c Slot) {
        CItem compared = Toon.cih[(int)Slot];
        CItem compareWithOffHand = null;
        if (compared == ToolTipItem) {
            return null;
        }
        // When Slot is b.c.f and empty, but the item in slot 10 is a weapon whose GetHand result
        // is ce.C, that item is compared instead.
        if (Slot == b.c.f && compared == null && Toon.cih[10] != null && Toon.GetHand((Toon.cih[10].axi as CWeaponDesc).ckz) == CWeaponDesc.ce.C) {
            compared = Toon.cih[10];
        }
        // The header names the worn item with its level, or the slot name between dashes when
        // nothing is compared.
        string tooltip = ((compared != null) ? (CGui.ColorTag(compared.GetName(), CItemDesc.GetColor(compared.axj)) + " " + CMenuSys.GetText("ItemLevelSymbol", true, 0) + compared.B) : (" - " + CGearDesc.GetName(Slot) + " - "));
        // apl flags which of the 37 attributes a side has, and apm holds their sums. Both are
        // allocated once and cleared on later calls, so no totals leak from the previous
        // comparison.
        if (apl == null) {
            apl = new bool[2, 37];
            apm = new float[2, 37];
        } else {
            for (int s = 0; s < 37; s++) {
                apl[1, s] = (apl[0, s] = false);
                apm[1, s] = (apm[0, s] = 0f);
            }
        }
        int nbToCompare = 2;
        // A candidate weapon going to slot F whose GetHand is ce.C would also displace slot 11, so
        // that item becomes a third entry. Its name is appended to the header.
        if (ToolTipItem.axi.axt == CItemDesc.Z.B && Slot == b.c.F && Toon.GetHand((ToolTipItem.axi as CWeaponDesc).ckz) == CWeaponDesc.ce.C) {
            compareWithOffHand = Toon.cih[11];
            if (compareWithOffHand != null) {
                nbToCompare = 3;
                tooltip = tooltip + "\n& " + CGui.ColorTag(compareWithOffHand.GetName(), CItemDesc.GetColor(compareWithOffHand.axj)) + " " + CMenuSys.GetText("ItemLevelSymbol", true, 0) + compareWithOffHand.B;
            }
        }
        for (int i = 0; i < nbToCompare; i++) {
            // Entry 0 is the worn item, 1 the candidate and 2 the off-hand item. The i & 1 mapping
            // puts entries 0 and 2 both into row 0, so their values add up against the candidate.
            CItem comparingItem = ((i == 1) ? ToolTipItem : ((i == 2) ? compareWithOffHand : compared));
            int type = i & 1;
            if (comparingItem == null) {
                continue;
            }
            switch (comparingItem.axi.axt) {
                case CItemDesc.Z.b: {
                        CGearDesc gear = comparingItem.axi as CGearDesc;
                        apm[type, 17] = (float)gear.GetArmorRating(comparingItem);
                        apl[type, 17] = apm[type, 17] > 0f;
                        break;
                    }
                case CItemDesc.Z.B: {
                        CWeaponDesc weapon2 = comparingItem.axi as CWeaponDesc;
                        // The bastard flag is passed only when comparing for slot F, matching how
                        // the DPS would be computed for a weapon held there.
                        float dps = weapon2.GetDps(comparingItem.B, comparingItem.axj, Slot == b.c.F && Toon.BastardWielding(weapon2));
                        // Weapon stats use += rather than =, so the slot 11 weapon's DPS, speed
                        // and damage add to the worn side's totals.
                        apm[type, 34] += dps;
                        apm[type, 36] += dps * weapon2.clc;
                        apl[type, 36] = (apl[type, 35] = (apl[type, 34] = true));
                        apm[type, 35] += weapon2.clc;
                        break;
                    }
            }
            CEnchantmentDesc enchantment = comparingItem.GetEnchantment();
            if (enchantment == null) {
                continue;
            }
            for (int j = 0; j < enchantment.m_Attributes.Length; j++) {
                int property = (int)enchantment.m_Attributes[j];
                // The flag marks that this side has the attribute at all. A side that lacks it
                // contributes nothing to the difference.
                if (!apl[type, property]) {
                    apl[type, property] = true;
                }
                apm[type, property] += enchantment.GetBonus(j, comparingItem);
            }
        }
        bool foundDifference = false;
        for (int prop = 0; prop < 37; prop++) {
            if (apl[0, prop] || apl[1, prop]) {
                float diff = 0f;
                if (apl[0, prop]) {
                    diff -= apm[0, prop];
                }
                if (apl[1, prop]) {
                    diff += apm[1, prop];
                }
                // Attributes whose sums cancel out are skipped, so a line appears only when the
                // swap changes something.
                if (CMath.IsZero(diff)) {
                    continue;
                }
                B.i attribut = (B.i)prop;
                string formated = CToo.GetSignFormat(diff, CClassDesc.IsDisplayInt(attribut)) + " " + CMenuSys.GetText(CClassDesc.GetName(attribut), true, 0);
                // Attribute S is printed without the gain/loss color; every other line is colored
                // by the sign of diff.
                tooltip = tooltip + "\n" + ((attribut == B.i.S) ? formated : CGui.ColorTag(formated, diff >= 0f));
                foundDifference = true;
            }
        }
        // "---" tells the player that the swap changes no attribute.
        if (!foundDifference) {
            tooltip += "\n---";
        }
        return tooltip;
    }

    /// <summary>
    /// Sub-tooltip callback that draws comparison boxes for the hovered item, for each party member
    /// allowed to use it (only amo when amo is set). Members are visited from the last index of
    /// ako.bvt to the first. Returns true.
    /// </summary>
    bool SubTooltipItem(Vector2 Pos, object Obj) {
        CItem subItem = Obj as CItem;
        CWeaponDesc subWeapon = subItem.axi as CWeaponDesc;
        CGearDesc subGear = subItem.axi as CGearDesc;
        float mainX = Pos.x;
        float x = Pos.x;
        float y = Pos.y;
        Rect subIconZone = new Rect(0f, 0f, 60f, 60f);
        // x tracks the left edge the next member's row starts from, and y keeps the starting
        // height for when the rows must restart lower.
        for (int o = ako.bvt.Length - 1; o >= 0; o--) {
            CToon toon = ako.bvt[o];
            if (amo != null && toon != amo) {
                continue;
            }
            if (subWeapon != null && !toon.IsAllowed(subWeapon.ckw, subWeapon.ckz) || (subGear != null && !toon.cia.IsAllowed(subGear.Kind, subGear.ayn))) {
                continue;
            }
            float y2 = x;
            // Pass 0 builds the text into apn and passes false to DrawTooltip, only to learn the
            // row height. Pass 1 passes true and draws at the settled position. Each box is laid
            // to the left of the previous one through Pos.x = tRect.x.
            for (int pass = 0; pass < 2; pass++) {
                bool tooltip = pass == 1;
                Pos.x = mainX;
                float tHeightMax = 0f;
                y2 = x;
                if (subWeapon != null) {
                    for (int j = 0; j < 2; j++) {
                        // For weapons only the two hand slots are tried, 11 first and then 10.
                        b.c slot = (b.c)((j == 1) ? 10 : 11);
                        // Slot b.c.f also needs toon.cia.adm, and a weapon whose GetHand is ce.C
                        // is offered only for slot F.
                        if (subItem.axi.CanWield(slot, toon, true) && (slot != b.c.f || toon.cia.adm) && (toon.GetHand((subItem.axi as CWeaponDesc).ckz) != CWeaponDesc.ce.C || slot == b.c.F)) {
                            if (!tooltip) {
                                apn[(int)slot] = ToolTipCompare(subItem, toon, slot);
                            }
                            if (apn[(int)slot] != null) {
                                Rect tRect3 = CGui.DrawTooltip(apn[(int)slot], Pos.x, Pos.y, 60f, CGui.S.B, CGui.S.B, tooltip);
                                tHeightMax = Mathf.Max(tHeightMax, Pos.y - tRect3.y);
                                Pos.x = tRect3.x;
                            }
                        }
                    }
                } else {
                    for (int i2 = 0; i2 < toon.cih.Length; i2++) {
                        b.c slot2 = (b.c)i2;
                        // For non-weapons every slot marked in CGearDesc.A that the item can go
                        // into gets its own comparison box.
                        if (CGearDesc.A[i2] && subItem.axi.CanWield(slot2, toon, false)) {
                            if (!tooltip) {
                                apn[i2] = ToolTipCompare(subItem, toon, slot2);
                            }
                            if (apn[i2] != null) {
                                Rect tRect2 = CGui.DrawTooltip(apn[i2], Pos.x, Pos.y, 60f, CGui.S.B, CGui.S.B, tooltip);
                                tHeightMax = Mathf.Max(tHeightMax, Pos.y - tRect2.y);
                                Pos.x = tRect2.x;
                            }
                        }
                    }
                }
                // Rows stack only when something was drawn and no single member (amo) is targeted.
                // Otherwise the passes just draw in place.
                if (!(tHeightMax > 0f) || amo != null) {
                    continue;
                }
                if (!tooltip) {
                    // If the row would rise above the top edge (y below 0), the stacking restarts
                    // at the original height in a new column that starts at x, the leftmost edge
                    // reached so far.
                    if (Pos.y - tHeightMax < 0f) {
                        mainX = x;
                        Pos.y = y;
                    }
                } else {
                    // In the drawing pass Pos.y moves up by this row's height, and the member's
                    // portrait cju goes 5 units left of the row. y2 keeps the leftmost edge for
                    // the next column.
                    Pos.y -= tHeightMax;
                    subIconZone.x = Pos.x - subIconZone.width - 5f;
                    subIconZone.y = Pos.y;
                    Graphics.DrawTexture(CGui.AutoGetLocal(subIconZone), toon.cju, CGui.aub);
                    y2 = Mathf.Min(y2, subIconZone.x);
                }
            }
            x = y2;
        }
        return true;
    }

    /// <summary>
    /// Draws the bag grid, the weight box and the drag-and-drop targets, and applies the result
    /// when the dragged item is released (CInput.a). When the drag is released, the drop target is
    /// chosen in this order: the world zone, then K (quick consumable), then a click inside the
    /// grid on no slot (use), then a slot, then amo.
    /// </summary>
    void GuiInventory(Vector2 Pos, float Scale) {
        Texture2D times = CGui.GetTexture(CGui.q.V, CGui.r.A);
        Texture2D tile = CGui.GetTexture(CGui.q.V, CGui.r.B);
        Rect slot = new Rect(0f, -202.5f, 60f, 60f);
        Rect zoneSource = new Rect(0f, 0f, 12f, 7f);
        Rect zone;
        zone = new Rect();
        zone.y = slot.y;
        zone.width = slot.width * 12f;
        zone.height = slot.height * 7f;
        // The zone height plus 15 for the weight box sets the scale and vertical center before the
        // GUI matrix is applied.
        BindScaleAndGetCenterY(zone.height + 15f, ref Scale, ref Pos.y, G.a, G.A);
        CGui.SetRelativeGuiMatrix(Pos, Scale);
        GUI.DrawTextureWithTexCoords(CGui.AutoGetLocal(zone), CGui.GetTexture(CGui.q.l, CGui.r.A), zoneSource);
        int overItem = -1;
        amr = null;
        bool insideZone = CGui.DeclareZone(zone, null);
        CGui.SetFontSize(30f, b.p.b);
        int s = 0;
        int slotNum = 0;
        // 7 rows of 12 slots give slot numbers 0 to 83, which is why gear drag indices start at
        // 84.
        while (s < 7) {
            slot.x = 0f;
            for (int i = 0; i < 12; i++) {
                // The slot being dragged is skipped here, so its icon is drawn only at the cursor
                // further down.
                if (slotNum != alw && GuiInventorySlot(slot, ref ako.InventorySlots[slotNum], slotNum)) {
                    overItem = slotNum;
                    if (ako.InventorySlots[slotNum].A != null || DraggingItem()) {
                        if (CInput.B) {
                            CGui.DrawTexture(slot, tile);
                        } else {
                            CGui.DrawTexture(slot, times);
                        }
                    }
                    // Pressing (awi) on a non-empty slot starts a drag from it. R is reset so the
                    // later move check can tell a click from a real drag.
                    if (CInput.awi && ako.InventorySlots[slotNum].A != null) {
                        alw = slotNum;
                        R = false;
                    }
                }
                slotNum++;
                slot.x += 60f;
            }
            slot.y += 60f;
            s++;
        }
        Rect weightZone = new Rect(zone.x, zone.yMax + 5f, 135f, 30f);
        weightZone.x = weightZone.width * 0.5f;
        GUI.Box(CGui.AutoGetLocal(weightZone), string.Empty);
        float maxWeight = ako.GetMaxWeight();
        // Weight turns yellow from maxWeight and red from 1.2 times it. For example, with a max of
        // 100, it is yellow from 100 and red from 120, each with its own hover warning.
        if (ako.InventoryWeight >= maxWeight * 1.2f) {
            GUI.color = Color.red;
            if (CGui.IsMouseIn(weightZone)) {
                SetToolTipGT("CrushingWeight");
            }
        } else if (ako.InventoryWeight >= maxWeight) {
            GUI.color = Color.yellow;
            if (CGui.IsMouseIn(weightZone)) {
                SetToolTipGT("OverWeight");
            }
        }
        CGui.SetFontSize(15f, b.p.b);
        CGui.Text(ako.InventoryWeight.ToString("f1") + " / " + maxWeight.ToString("f1") + CMenuSys.GetText(c.b.Bd, 0), weightZone, false, CGui.S.A, CGui.S.A, null, 5f);
        GUI.color = Color.white;
        CGui.Draw9Cell(zone, akm);
        weightZone = new Rect(zone.center.x, zone.y, 0f, 60f);
        // The banner keeps a 512:64 aspect ratio: 60 high gives 480 wide. It is centered on the
        // zone and raised by 54 so it overlaps the top edge.
        weightZone.width = weightZone.height * 512f / 64f;
        weightZone.x -= weightZone.width * 0.5f;
        weightZone.y -= weightZone.height * 0.9f;
        CGui.DrawTexture(weightZone, CGui.GetTexture(CGui.q.M, CGui.r.A));
        if (DraggingItem()) {
            slot.x = CGui.avj.x;
            slot.y = CGui.avj.y;
            // Once the cursor is more than 15 units from CGui.avi, R marks a real drag. This stops
            // the release inside the grid from counting as a use click.
            if ((CGui.avj - CGui.avi).sqrMagnitude > CMath.Squarred(15f)) {
                R = true;
            }
            if (DraggingGearSlot()) {
                // Gear drag indices map back to the ant grid as row = (alw - 84) / columns and col
                // = remainder. For example, with 4 columns, alw 90 gives 6, which is row 1, col 2.
                int gearSlot = alw - 84;
                int nbCol = ant.GetLength(1);
                GuiGearSlot(slot, gearSlot / nbCol, gearSlot % nbCol, true);
            } else {
                GuiInventorySlot(slot, ref ako.InventorySlots[alw], alw, true);
            }
            Pos.x = CGui.aun;
            CGui.SetRelativeGuiMatrix(Pos, Scale);
            Rect tradeZone = new Rect(5f, zone.y, 60f, 60f);
            CGui.DrawTexture(tradeZone, CGui.q.k, CGui.r.A);
            // Hovering the trade icon immediately takes the item out of its slot, places it in the
            // party's cell as a world item, and continues the drag on its CGuiItem. The panel then
            // closes and alw is cleared.
            if (tradeZone.Contains(CGui.avj)) {
                CItem itemToTrade;
                if (DraggingGearSlot()) {
                    int gearSlot2 = (int)GetDraggedGearSlot();
                    itemToTrade = anv.cih[gearSlot2];
                    anv.cih[gearSlot2] = null;
                } else {
                    itemToTrade = ako.RemoveFromInventory(alw);
                }
                ako.InventoryWeight -= itemToTrade.axi.ayi;
                itemToTrade.Init(itemToTrade.axi, itemToTrade.B, itemToTrade.axj, (short)(itemToTrade.axl + (itemToTrade.axm << 8)), ako.aso.bej, ako.aso.a, ako.aso.B, ako.asr, b.W.e);
                ako.asr.Add(itemToTrade);
                (itemToTrade.afv as CGuiItem).StartDragging(true);
                ShowExtra(false, a.C);
                alw = -1;
            }
            tradeZone.y += tradeZone.height * 1.5f;
            bool insideWorldZone = CGui.DeclareZone(tradeZone, null);
            CGui.DrawTexture(tradeZone, CGui.q.L, insideWorldZone ? CGui.r.B : CGui.r.A);
            if (CInput.a) {
                if (insideWorldZone) {
                    DropDraggedItem();
                } else if (K) {
                    // Only consumables are handled here; their aei picks which of the two quick
                    // slots gets the item.
                    CItem extractForFight = GetDraggedItem();
                    if (extractForFight.axi.axt == CItemDesc.Z.C) {
                        CConsumableDesc consumable = extractForFight.axi as CConsumableDesc;
                        switch (consumable.aei) {
                            case CConsumableDesc.ca.A:
                                ako.QuickConsumableA = extractForFight;
                                break;
                            case CConsumableDesc.ca.a:
                                ako.QuickConsumableB = extractForFight;
                                break;
                        }
                    }
                } else if (overItem < 0 && insideZone) {
                    if (!R) {
                        CItem itemToUse = GetDraggedItem();
                        if (itemToUse.Usable()) {
                            SetGuiTargeter(itemToUse);
                        }
                    }
                } else if (overItem >= 0) {
                    if (DraggingGearSlot()) {
                        b.c gearSlot3 = GetDraggedGearSlot();
                        int slotIndex = (int)gearSlot3;
                        // A gear item released on an empty bag slot is placed there and its gear
                        // slot emptied.
                        if (ako.InventorySlots[overItem].A == null) {
                            ako.PutInInventory(anv.cih[slotIndex], overItem);
                            anv.cih[slotIndex] = null;
                        } else if (ako.InventorySlots[overItem].A.axi.CanWield(gearSlot3, anv)) {
                            // A single item can swap places with the gear piece. For a stack, the
                            // worn item is added to the bag first, and one item is then taken from
                            // that stack.
                            if (ako.InventorySlots[overItem].xy <= 1) {
                                CItem itemInStorge = ako.RemoveFromInventory(overItem);
                                ako.PutInInventory(anv.cih[slotIndex], overItem);
                                anv.cih[slotIndex] = itemInStorge;
                            } else if (ako.AddToInventory(anv.cih[slotIndex], false)) {
                                anv.cih[slotIndex] = ako.RemoveFromInventory(overItem);
                            }
                        } else if (ako.AddToInventory(anv.cih[slotIndex])) {
                            anv.cih[slotIndex] = null;
                        }
                        anv.GearUpdated();
                    } else {
                        // Two bag slots simply exchange contents, including releasing an item onto
                        // its own slot.
                        CToo.Swap(ref ako.InventorySlots[alw], ref ako.InventorySlots[overItem]);
                    }
                } else if (amo != null) {
                    if (DraggingGearSlot()) {
                        int slotIndex2 = (int)GetDraggedGearSlot();
                        // The source slot is cleared only when amo.Use accepts the item.
                        if (amo.Use(anv.cih[slotIndex2])) {
                            anv.cih[slotIndex2] = null;
                        }
                    } else if (amo.Use(ako.InventorySlots[alw].A)) {
                        ako.RemoveFromInventory(alw);
                    }
                }
                // Every release ends the drag, whatever target was hit.
                alw = -1;
            }
        }
        if (overItem >= 0 && ako.InventorySlots[overItem].A != null) {
            // Right-click release on an item that has an ability (ayk) opens the targeter for it.
            if (CInput.UseRightButtonUp()) {
                CItem itemToUse2 = ako.InventorySlots[overItem].A;
                if (itemToUse2.axi.ayk != null) {
                    SetGuiTargeter(itemToUse2);
                }
            }
        } else if (zone.Contains(CGui.avj) && CInput.UseRightButtonDown()) {
            ShowExtra(false, a.C);
        }
    }

    /// <summary>
    /// Drops items into the party's cell. With Item null it drops the dragged gear item, or the
    /// dragged bag item, or its whole stack when AllStack is set. A given Item drops once. Weight
    /// is reduced for every dropped item in both cases.
    /// </summary>
    internal void DropDraggedItem(bool AllStack = true, CItem Item = null) {
        int nbDrop = 1;
        bool fromInventory = false;
        if (Item == null) {
            if (DraggingGearSlot()) {
                int slotIndex = (int)GetDraggedGearSlot();
                Item = anv.cih[slotIndex];
                anv.cih[slotIndex] = null;
            } else {
                if (AllStack) {
                    nbDrop = ako.InventorySlots[alw].xy;
                }
                Item = ako.RemoveFromInventory(alw);
            }
            fromInventory = true;
        }
        ako.InventoryWeight -= Item.axi.ayi * nbDrop;
        // The value stored on each item is the facing bek times 2, plus 1 when the faced holder is
        // occupied.
        Vector3 dir = CLevel.GetDir(CLevel.Turn(ako.aso.bek, -1));
        bool dropInMap = ako.IsFacingOccupiedHolder();
        b.W debug = (b.W)((int)ako.aso.bek * 2 + (dropInMap ? 1 : 0));
        float additionalDis = ((!dropInMap) ? 0f : 1f);
        for (int i = 0; i < nbDrop; i++) {
            // An item falls to the floor when: the faced holder is occupied, CGroup.L.c applies,
            // there is no base in the facing direction, or the faced base is a D.C switch that
            // this item does not trigger. Otherwise it goes into the faced base.
            bool useGravity = dropInMap || ako.Is(CGroup.L.c) || CItem.GetBase(ref ako.asr.bdn[(int)ako.aso.bek]) == null || (ako.asr.bdn[(int)ako.aso.bek].bax.bar == CLevel.c.D.C && !ako.asr.bdn[(int)ako.aso.bek].baz.IsTriggering(Item));
            Item.Init(Item.axi, Item.B, Item.axj, (short)(Item.axl + (Item.axm << 8)), ako.aso.bej, ako.aso.a, ako.aso.B, ako.asr, debug);
            ako.asr.Add(Item);
            if (useGravity) {
                Vector3 targetPos = Item.afp.localPosition;
                targetPos.y = ako.ast.y - (ako.asr.bdt + ako.asq.ayx) + Mathf.Min(ako.GroupHeight * 0.75f, (int)ako.asr.bdu * 0.75f);
                // With AllStack, the items spread along dir at 0.75 times (additionalDis + (nbDrop
                // - i) / nbDrop). For example, 4 items with no extra distance land at 0.75,
                // 0.5625, 0.375 and 0.1875. A single drop instead shifts by mouse x: 0 gives +1
                // and 1024 gives -1 in the Lerp.
                targetPos = ((!AllStack) ? (targetPos + dir * 3f * 0.25f * (additionalDis + Mathf.Lerp(1f, -1f, Mathf.Clamp01(CGui.aur.x / 1024f)))) : (targetPos + dir * 3f * 0.25f * (additionalDis + (float)(nbDrop - i) / (float)nbDrop)));
                Item.SetGravity();
                Item.SetPosition(targetPos);
                // A triggered trigger field of the cell is set off, as by the party, by an item its switch takes.
                CLevel.I Trigger = ako.asr.bds as CLevel.I;
                if (Trigger != null && Trigger.Triggered() && Trigger.A.IsTriggering(Item)) {
                    akp.Clicked(Trigger.A, ako.aso, b.v.c, true, true, C.P.B);
                }
            } else if (ako.asr.bdn[(int)ako.aso.bek].GetType() == CLevel.e.F.D) {
                CSoundEngine.Play2D(Item.axi.axu, "Equip", "Action");
            } else if (ako.asr.bdn[(int)ako.aso.bek].bax.bar == CLevel.c.D.C) {
                CSwitchTarget switchable = ako.asr.bdn[(int)ako.aso.bek].baz;
                if (switchable.IsTriggering(Item)) {
                    akp.Clicked(switchable, Item.axo, Item.axo.bek, true, true, C.P.B);
                }
                // For a D.C switch the item may fire the switch. The drop then plays the base's
                // edge sound for the item's sound family.
                dropInMap = true;
                string sound = Item.Cell.bdn[(int)Item.axo.bek].bax.bas.GetEdName(akp.GetLevel(Item.axo.bej), CEnv.p.C);
                CSoundEngine.Play2D(Item.axi.GetSoundFamilyForUse(), sound, "Generic");
            }
            // For a stack, each further item is taken from the same bag slot before the next
            // iteration.
            if (i < nbDrop - 1) {
                Item = ako.RemoveFromInventory(alw);
            }
        }
        if (fromInventory) {
            alw = -1;
        }
    }

    /// <summary>
    /// Moves an item from a bag slot, or from a dragged gear slot of anv, into Toon's ToSlot. With
    /// the default b.c.J, the slot is chosen automatically. The replaced item goes back to the bag
    /// or to the source gear slot, and the equip sound plays only when the move completed.
    /// </summary>
    internal void Equip(CToon Toon, CItemDesc ItemDesc, int FromInventorySlot, b.c ToSlot = b.c.J) {
        CWeaponDesc weapon = ItemDesc as CWeaponDesc;
        CGearDesc gear = ItemDesc as CGearDesc;
        if (ToSlot == b.c.J) {
            if (ItemDesc.axt == CItemDesc.Z.B) {
                // Weapons prefer slot F. They go to f only when F is taken, f can take the weapon
                // and slot 11 is empty, or when F is not allowed at all.
                if (weapon.CanWield(b.c.F, Toon)) {
                    ToSlot = b.c.F;
                    if (Toon.cih[(int)ToSlot] != null && weapon.CanWield(b.c.f, Toon, true) && Toon.cih[11] == null) {
                        ToSlot = b.c.f;
                    }
                } else if (weapon.CanWield(b.c.f, Toon, true)) {
                    ToSlot = b.c.f;
                }
            } else if (ItemDesc.axt == CItemDesc.Z.b) {
                // Gear starts at its own slot ayn. If that is taken, the first free alternative s
                // below 17 with ash[s] equal to it and A[s] set is used.
                ToSlot = ItemDesc.ayn;
                if (Toon.cih[(int)ToSlot] != null) {
                    for (int s = 0; s < 17; s++) {
                        if (CGearDesc.ash[s] == ToSlot && CGearDesc.A[s] && Toon.cih[s] == null) {
                            ToSlot = (b.c)s;
                            break;
                        }
                    }
                }
            }
            if (ToSlot == b.c.J) {
                return;
            }
        }
        // A weapon aimed at f whose GetHand is ce.C or ce.b is moved to F instead.
        if (ToSlot == b.c.f && weapon != null) {
            if (Toon.GetHand(weapon.ckz) == CWeaponDesc.ce.C || Toon.GetHand(weapon.ckz) == CWeaponDesc.ce.b) {
                ToSlot = b.c.F;
            }
        }
        // Weapons cannot be changed while Fighting is set.
        if (ako.Fighting && (ToSlot == b.c.F || ToSlot == b.c.f)) {
            CGui.SetWarning(CMenuSys.GetText("WarnEquipCombat", true, 0));
            return;
        }
        if ((weapon != null && !Toon.IsAllowed(weapon.ckw, weapon.ckz)) || (gear != null && !Toon.cia.IsAllowed(gear.Kind, ToSlot))) {
            CGui.SetWarning(CMenuSys.GetText("GearRestricted", true, 0));
            return;
        }
        // This may move the item in the other hand to the bag. It stops the equip only when that
        // item does not fit.
        if (CantWieldInBothHand(Toon, weapon, ToSlot)) {
            return;
        }
        bool d = true;
        if (IsGearSlot(FromInventorySlot)) {
            b.c gearSlot = GetDraggedGearSlot(FromInventorySlot);
            // A gear-to-gear move swaps the two items unless the displaced item would clash with
            // the hand rules for anv's source slot. In that case it is bagged instead, and when
            // the bag is full nothing moves.
            if (Toon == anv || Toon.cih[(int)ToSlot] == null || !CantWieldInBothHand(anv, Toon.cih[(int)ToSlot].axi as CWeaponDesc, gearSlot)) {
                CToo.Swap(ref anv.cih[(int)gearSlot], ref Toon.cih[(int)ToSlot]);
            } else if (ako.AddToInventory(Toon.cih[(int)ToSlot])) {
                Toon.cih[(int)ToSlot] = anv.cih[(int)gearSlot];
                anv.cih[(int)gearSlot] = null;
            } else {
                d = false;
            }
            if (Toon != anv) {
                anv.GearUpdated();
            }
        } else if (Toon.cih[(int)ToSlot] != null) {
            // The bag item is removed first, so its slot can take the replaced item. If adding
            // fails, it is put back and d stays false, so no sound plays.
            CItem swappedItem = ako.RemoveFromInventory(FromInventorySlot);
            if (ako.AddToInventory(Toon.cih[(int)ToSlot])) {
                Toon.cih[(int)ToSlot] = swappedItem;
            } else {
                ako.AddToInventory(swappedItem);
                d = false;
            }
        } else {
            Toon.cih[(int)ToSlot] = ako.RemoveFromInventory(FromInventorySlot);
        }
        Toon.GearUpdated();
        if (d) {
            CSoundEngine.Play2D(Toon.cih[(int)ToSlot].axi.axu, "Equip", "Action");
        }
    }

    /// <summary>
    /// Returns true when the item in the other hand must leave but the bag has no room. On success
    /// it has already moved that item to the bag and returns false. Case one: a ce.C weapon going
    /// into F displaces slot 11. Case two: anything going into f displaces a ce.C weapon in slot
    /// 10.
    /// </summary>
    internal bool CantWieldInBothHand(CToon Toon, CWeaponDesc Weapon, b.c ToSlot) {
        if (ToSlot == b.c.F && Weapon != null && Toon.GetHand(Weapon.ckz) == CWeaponDesc.ce.C && Toon.cih[11] != null) {
            if (ako.AddToInventory(Toon.cih[11])) {
                Toon.cih[11] = null;
                return false;
            }
            return true;
        }
        if (ToSlot == b.c.f && Toon.cih[10] != null) {
            CWeaponDesc slotWeapon = Toon.cih[10].axi as CWeaponDesc;
            if (slotWeapon != null && Toon.GetHand(slotWeapon.ckz) == CWeaponDesc.ce.C) {
                if (ako.AddToInventory(Toon.cih[10])) {
                    Toon.cih[10] = null;
                    return false;
                }
                return true;
            }
        }
        return false;
    }

    internal bool DraggingItem() {
        return alw >= 0;
    }

    /// <summary>
    /// Returns the gear item of anv or the bag slot's item for the current drag, or null when alw
    /// is negative.
    /// </summary>
    CItem GetDraggedItem() {
        if (DraggingGearSlot()) {
            return anv.cih[(int)GetDraggedGearSlot()];
        }
        if (alw >= 0) {
            return ako.InventorySlots[alw].A;
        }
        return null;
    }

    /// <summary>
    /// Same index mapping as in GuiInventory: subtract 84, then row and column from the ant grid's
    /// width.
    /// </summary>
    b.c GetDraggedGearSlot(int DragInventorySlot) {
        int gearSlot = DragInventorySlot - 84;
        int nbCol = ant.GetLength(1);
        return ant[gearSlot / nbCol, gearSlot % nbCol];
    }

    b.c GetDraggedGearSlot() {
        return GetDraggedGearSlot(alw);
    }

    /// <summary>
    /// Gear positions are compared after adding the 84 offset, so gear index n never matches bag
    /// slot n.
    /// </summary>
    bool DraggingItem(int n, bool GearSlot = false) {
        if (GearSlot) {
            return n + 84 == alw;
        }
        return n == alw;
    }

    bool IsGearSlot(int DragInventorySlot) {
        return DragInventorySlot >= 84;
    }

    bool DraggingGearSlot() {
        return IsGearSlot(alw);
    }

    bool DraggingGearSlot(int Row, int Col) {
        return DraggingItem(Row * ant.GetLength(1) + Col, true);
    }

    /// <summary>
    /// Returns whether the cursor is over Zone, except that the dragged copy (Dragging) with an
    /// item returns false so it never counts as the hovered slot. Hovering sets amr and the tooltip
    /// with the stack count. Right-click release uses a usable item, or else equips it on anv.
    /// </summary>
    bool GuiInventorySlot(Rect Zone, ref c.l Slot, int SlotNum, bool Dragging = false) {
        bool passed = Zone.Contains(CGui.avj);
        if (Slot.A != null) {
            Graphics.DrawTexture(CGui.AutoGetLocal(Zone), Slot.A.GetIcon(), CGui.aty);
            if (Dragging) {
                return false;
            }
            if (passed) {
                amr = Slot.A;
                SetToolTip(Slot.A, true, Slot.xy);
                if (CInput.UseRightButtonUp()) {
                    if (Slot.A.Usable()) {
                        SetGuiTargeter(Slot.A);
                    } else {
                        Equip(anv, Slot.A.axi, SlotNum);
                    }
                }
            }
            // Counts are drawn only for real stacks, at three quarters of the slot's width and
            // height.
            if (Slot.xy > 1) {
                CGui.Text(Slot.xy.ToString(), Zone.x + Zone.width * 0.75f, Zone.y + Zone.height * 0.75f, CGui.S.A, CGui.S.A, true);
            }
        }
        return passed;
    }

    bool GuiGearSlot(Rect Zone, int Row, int Col, bool Dragging = false) {
        bool passed = Zone.Contains(CGui.avj);
        // A gear slot that is being dragged shows as empty in place, while the copy drawn with
        // Dragging still shows the item.
        CItem gearItem = ((!Dragging && DraggingGearSlot(Row, Col)) ? null : anv.cih[(int)ant[Row, Col]]);
        CItemDesc gearDesc = gearItem != null ? gearItem.axi : null;
        if (gearDesc != null) {
            Graphics.DrawTexture(CGui.AutoGetLocal(Zone), gearItem.GetIcon(), CGui.aty);
        } else {
            bool kind = false;
            // An empty slot b.c.f mirrors the main-hand item's icon in style aua when that
            // weapon's GetHand is ce.b or ce.C. Otherwise the paper-doll placeholder texture is
            // drawn.
            if (!Dragging && ant[Row, Col] == b.c.f) {
                CItem mainHandItem = anv.cih[10];
                if (mainHandItem != null) {
                    CWeaponDesc slotWeapon = mainHandItem.axi as CWeaponDesc;
                    if (slotWeapon != null && (anv.GetHand(slotWeapon.ckz) == CWeaponDesc.ce.b || anv.GetHand(slotWeapon.ckz) == CWeaponDesc.ce.C)) {
                        kind = true;
                        Graphics.DrawTexture(CGui.AutoGetLocal(Zone), mainHandItem.GetIcon(), CGui.aua);
                    }
                }
            }
            if (!kind) {
                Graphics.DrawTexture(CGui.AutoGetLocal(Zone), m_PaperDollSlotTextures[Row, Col], CGui.aua);
            }
        }
        if (passed && !Dragging) {
            if (gearItem != null) {
                // The bastard flag comes from anv.BastardWielding(null) and only affects the DPS
                // shown in the tooltip.
                bool bastard = anv.BastardWielding(null);
                SetToolTip(gearItem, true, 0, bastard);
            } else {
                // Empty slots get a hint naming the slot they are for.
                CGui.SetToolTip(string.Format(CMenuSys.GetText("EmptySlotFor", true, 0), CMenuSys.GetText(CGearDesc.GetName(ant[Row, Col]), true, 0)), b.p.a, true, false);
            }
        }
        return passed;
    }
}
