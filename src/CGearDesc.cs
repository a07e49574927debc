/*
 * Describes gear items by armor kind and slot, turns kind and slot names into enum values, and
 * computes armor from fixed tables. The armor rating combines a level-based cap with a per-mille
 * share built from the kind percentage, the slot share and the quality table CItemDesc.axq. Each
 * step rounds to nearest by adding 500 before dividing by 1000. Generic icons are cached lazily in
 * one static store keyed by kind, slot and quality.
 */
using UnityEngine;

internal class CGearDesc : CItemDesc {
	internal enum GearKind : int { Apparel, Cloth, Leather, Mail, Plate, Other, All, Weapon, NoGear };
		  internal static bool[] A = new bool[]{true, true, false, true, true,	false, true, false, true, true,		true,		true, true, true, false, true, false, true};
						  internal static  int[] KindArmorPercent = new int[]{0, 25, 40, 66, 100, 100};
		  /// <summary>
		  /// Indexed by slot. The entries sum to 100, so slots holding 0, such as Neck or MainHand,
		  /// add no armor.
		  /// </summary>
		  internal static  int[] SlotArmorShare = new int[]{	 9,    0,    0,    27,    2,     0,    12,    0,   10,    8,		0,		  32,    0,    0,    0,    0,    0};

		internal static string[] KindNames = new string[]{"Apparel", "Cloth", "Leather", "Mail", "Plate", "Other", "All", "Weapon" };																	   
		internal static string[] SlotNames = new string[]{"Head", "Neck", "Shoulder", "Chest", "Back", "Wrist", "Hands", "Waist", "Legs", "Boots", "MainHand", "OffHand", "Ring", "Ring", "Trinket", "Trinket", "AltWeapon", "All"};
		internal static b.c[] ash = new b.c[]{b.c.J, b.c.J, b.c.J, b.c.J, b.c.J, b.c.J, b.c.J, b.c.J, b.c.J, b.c.J, b.c.J, b.c.J, b.c.g, b.c.J, b.c.h, b.c.J, b.c.J, b.c.J };// Who could do this Gear in the given Slot instead
		internal static float[] SpeedChange = new float[]{1.5f, 1, 2, 12, 0.5f, 1, 2.5f, 2, 5, 2.5f, 1, 5, 0.5f, 0.5f, 1, 1, 0};// Speed changes

		internal static int[] StandardMaxPercent = new int[]{10, 20, 50, 75, 100, 100};// Standard max in Percent
		static Texture2D[][][] gGenericIcons = null;

		internal GearKind Kind;

		/// <summary>
		/// For Plate in the Chest slot this gives "/Plate/Chest/".
		/// </summary>
		internal override string GetSubPath() { return "/"+KindNames[(int)Kind]+"/"+SlotNames[(int)ayn]+"/"; }
		/// <summary>
		/// The cache is filled on demand, so each icon loads only once. If the default icon is
		/// missing, a GUI texture is cached in its place, so the warning appears once per
		/// combination.
		/// </summary>
		internal override Texture2D GetGenericIcon(string BasePath, cb Quality) {
			if (gGenericIcons == null) {
				gGenericIcons = new Texture2D[ 6 ][][];
				for (int i = 0; i < 6; i++) {
					gGenericIcons[ i ] = new Texture2D[ 17 ][];
				}
			}
			if (gGenericIcons[ (int)Kind ][ (int)ayn ] == null) {
				gGenericIcons[ (int)Kind ][ (int)ayn ] = new Texture2D[ 6 ];
			}
			if (gGenericIcons[ (int)Kind ][ (int)ayn ][ (int)Quality ] == null) {
			  gGenericIcons[ (int)Kind ][ (int)ayn ][ (int)Quality ] = LoadIcon( BasePath+"Default", Quality );
			  if (gGenericIcons[ (int)Kind ][ (int)ayn ][ (int)Quality ] == null) {
					Debug.LogWarning("Can't find Generic icon for '"+BasePath+"'");
				  gGenericIcons[ (int)Kind ][ (int)ayn ][ (int)Quality ] = CGui.GetTexture(CGui.q.i, CGui.r.A);
			  }
			}
			return gGenericIcons[ (int)Kind ][ (int)ayn ][ (int)Quality ];
		}
		internal static string GetName(b.c Slot) { return CMenuSys.GetText("Slot"+SlotNames[ (int)Slot ]); }
		internal string GetSlotName() { return GetName(ayn); }

		internal int GetArmorRating(CItem Item) {
			// At level 10 the cap is 900. With a per-mille of 27 the rating is (900*27+500)/1000 =
			// 24.
			return (GetMaxTotalArmorForThisLevel(Item.B) * GetArmorPermil(Item.axj) + 500) / 1000;
		}

		internal int GetArmorPermil(cb Quality) { return (KindArmorPercent[ (int)Kind ] * SlotArmorShare[ (int)ayn ] * CItemDesc.axq[ (int)Quality ] + 500) / 1000; }
		internal static int GetMaxTotalArmorForThisLevel(int Level) { return (60 * (400 + Level*20))/40; }

		
		internal GearKind GetMyKind(string Type) {
			if (Type == null) {
						// Without a type, the slots C and f count as Other and every other slot
						// counts as Apparel.
						if (ayn == b.c.C || ayn == b.c.f) { return GearKind.Other;
			} else {							return GearKind.Apparel; }
			}
			return GetKind(Type);
		}

		internal static GearKind GetKind(string Type) {
			// An unknown name logs a warning and falls back to Apparel.
			for (int i = (int)GearKind.All; i >= (int)GearKind.Apparel; i--) {
				if (KindNames[ i ] == Type) { return (GearKind)i; }
			}
			Debug.LogWarning("Error: Can't find Kind '"+Type+"'"); return GearKind.Apparel;
		}
		internal static b.c GetSlot(string Type) {
			// The search runs from the end, so the repeated names "Ring" and "Trinket" resolve to
			// their later index. For example, "Ring" gives slot 13, not 12.
			for (int i = SlotNames.Length - 1; i >= (int)0; i--) {
				if (SlotNames[ i ] == Type) { return (b.c)i; }
			}
			Debug.LogWarning("Error: Can't find GearSlot '"+Type+"'"); return b.c.a;
		}
	
		internal override bool CanWield(b.c Slot, CToon Toon = null, bool WieldFirsltyInThatSlot = false) {
							 // A slot fits if it is this item's own slot, or if its ash entry
							 // names this item's slot.
							 return Slot == ayn ||		ash[(int)Slot] == ayn;
		}

		internal CGearDesc() {
			axt = Z.b;
		}
}
