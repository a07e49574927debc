using System;
using UnityEngine;

/// <summary>
/// One item, lying in a cell of the map or carried by the party: its description, level,
/// quality, sub id and enchantment, and its 3D object.
/// </summary>
class CItem : CEntity
{
	internal static new int a;						// Layer mask of the item layer
	internal static int m_Layer;					// Item layer

	internal CItemDesc axi;							// Description
	internal CItemDesc.cb axj;						// Quality
	internal sbyte axl;								// Sub id
	internal int axm;								// Enchantment (upper byte of the extended sub id)
	internal CLocation axo;							// Position on the map

	// Readable names of the members above
	internal static int m_LayerMask { get { return a; } set { a = value; } }
	internal static int k_LayerMask { get { return a; } }
	internal static int mLayerMask { get { return a; } }
	internal CItemDesc m_Desc { get { return axi; } }
	internal CItemDesc Desc { get { return axi; } }
	internal CItemDesc.cb m_Quality { get { return axj; } }
	internal CItemDesc.cb m_special { get { return axj; } set { axj = value; } }
	internal int m_ItemLevel { get { return B; } }
	internal int m_EnchantNum { get { return axm; } set { axm = value; } }
	internal CLocation m_Pos { get { return axo; } }
	internal CLevel.m m_Cell { get { return Cell; } }
	internal int Seq { get { return Num; } }

	internal CItem()
	{
		afr = CEntity.T.a;
		axo = new CLocation();
	}

	/// <summary>
	/// A copy of an item without its 3D object (an item taken off a stack).
	/// </summary>
	internal CItem(CItem Src)
	{
		afr = CEntity.T.a;
		axi = Src.axi;
		B = Src.B;
		axj = Src.axj;
		axl = Src.axl;
		axm = Src.axm;
		afs = Src.afs;
		aft = Src.aft;
		axo = new CLocation(Src.axo);
	}

	internal CItem(CItemDesc Desc, int Level, CItemDesc.cb Quality, short SubId, int MapLevel, int Row, int Col, CLevel.m Cell, global::b.W Corner)
	{
		Init(Desc, Level, Quality, SubId, MapLevel, Row, Col, Cell, Corner);
	}

	/// <summary>
	/// An item made for a toon's gear (no cell): the affix table only tells it apart from the
	/// corner of an item of the map.
	/// </summary>
	internal CItem(CItemDesc Desc, int Level, CItemDesc.cb Quality, short SubId, int MapLevel, int Row, int Col, CLevel.m Cell, CItemDesc.AffixTable Affixes)
	{
		Init(Desc, Level, Quality, SubId, MapLevel, Row, Col, Cell, global::b.W.e);
	}

	/// <summary>
	/// A new item lying in a cell (loot).
	/// </summary>
	internal static CItem New(CItemDesc Desc, int Level, CItemDesc.cb Quality, short SubId, int MapLevel, int Row, int Col, CLevel.m Cell, global::b.W Corner)
	{
		CItem Item = new CItem(Desc, Level, Quality, SubId, MapLevel, Row, Col, Cell, Corner);
		if (Cell != null)
			Cell.Add(Item);
		return Item;
	}

	/// <summary>
	/// Makes the item Desc of Level and Quality (SubId: the sub id in its lower byte, the
	/// enchantment in its upper byte) at a place of the map: in Cell at Corner, with its 3D object,
	/// when a cell is given.
	/// </summary>
	internal void Init(CItemDesc Desc, int Level, CItemDesc.cb Quality, short SubId, int MapLevel, int Row, int Col, CLevel.m Cell, global::b.W Corner)
	{
		afr = CEntity.T.a;
		axi = Desc;
		B = Level;
		axj = Quality;
		axl = (sbyte)(SubId & 0xff);
		axm = (SubId >> 8) & 0xff;
		afs = Corner;
		axo = new CLocation(MapLevel, Row, Col, (int)Corner < 8 ? (global::b.v)((int)Corner / 2) : global::b.v.C);
		afu = (int)Corner < 8 ? CLevel.GetDir(Corner) * 2.87f * 0.25f : Vector3.zero;
		this.Cell = Cell;
		if (Cell != null)
			Create3dObj(Cell);
	}

	/// <summary>
	/// The item's object in Cell, on the item layer, picked up with the mouse through its CGuiItem; one
	/// with a body keeps to the cells it falls or flies into (CDontGoThroughStuff).
	/// </summary>
	void Create3dObj(CLevel.m Cell)
	{
		UnityEngine.Object Model = axi.GetObj();
		if (Model == null)
			return;
		GameObject Obj = UnityEngine.Object.Instantiate(Model) as GameObject;
		foreach (Transform Child in Obj.GetComponentsInChildren<Transform>())
			Child.gameObject.layer = m_Layer;
		afp = Obj.transform;
		CGuiItem Gui = Obj.AddComponent<CGuiItem>();
		Gui.avz = this;
		Gui.avy = CGuiEntity.s.B;
		afv = Gui;
		if (Cell.mGuiCell != null && Cell.mGuiCell.mBaseObj != null)
			SetCell(Cell);
		OnHolder(Cell);
		afp.localPosition = afu;
		afp.localRotation = CLevel.GetRotation(axo.bek);
		if (Obj.GetComponent<Rigidbody>() != null)
			Obj.AddComponent<CDontGoThroughStuff>().Init(this);
	}

	/// <summary>
	/// On a side's corner whose wall holds items (a holder), it rests on the holder's base: true
	/// when it does (CLevel.FinalizeItems places again those made before the base).
	/// </summary>
	internal bool OnHolder(CLevel.m Cell)
	{
		GameObject Base = (int)afs < 8 && ((int)afs & 1) == 0 ? GetBase(ref Cell.bdn[(int)afs / 2]) : null;
		if (Base == null || afp.parent == null)
			return false;
		afu = afp.parent.InverseTransformPoint(Base.transform.position);
		return true;
	}

	/// <summary>
	/// The object of the wall that holds items put on it (a table, an altar...): the "Base" child
	/// of the wall decoration's object; null when the wall has none.
	/// </summary>
	internal static GameObject GetBase(ref CLevel.e Wall)
	{
		if (Wall == null || Wall.bax == null || Wall.bax.bas == null || Wall.bax.bas.bau == null)
			return null;
		return CGame.FindInChildren(Wall.bax.bas.bau, "Base");
	}

	/// <summary>
	/// The item's name, followed by its enchantment's.
	/// </summary>
	internal string GetName()
	{
		string Name = CMenuSys.GetText(axi.loca != null ? axi.loca : axi.axu, true, 0);
		CEnchantmentDesc Ench = GetEnchantment();
		if (Ench != null)
			Name += " " + Ench.GetName();
		return Name;
	}

	internal Texture GetIcon()
	{
		return axi.GetIcon(axj);
	}

	internal sbyte GetSubId()
	{
		return axl;
	}

	internal short GetExtendedSubId()
	{
		return (short)(axl + (axm << 8));
	}

	/// <summary>
	/// The item's own enchantment, else its description's; none for the first (reserved)
	/// enchantment.
	/// </summary>
	internal CEnchantmentDesc GetEnchantment()
	{
		CEnchantmentDesc Ench = axm != 0 && axm < CGame.ajd.Enchantments.Length ? CGame.ajd.Enchantments[axm] : axi.aym;
		return Ench != null && Ench.afg != 0 ? Ench : null;
	}

	/// <summary>
	/// Used on a toon (a consumable or other item with an ability), rather than worn.
	/// </summary>
	internal bool Usable()
	{
		return axi.ayk != null && (axi.axt == CItemDesc.Z.C || axi.axt == CItemDesc.Z.a);
	}

	/// <summary>
	/// Moved to another cell (dragged along with the party, fallen, teleported): it leaves the old
	/// cell's item list for the new one's and takes the new cell's place and heights, keeping its corner.
	/// </summary>
	internal override void SetCell(CLevel.m Cell, CLocation Loc = null)
	{
		CLevel.m Old = this.Cell;
		base.SetCell(Cell, Loc);
		if (Old == Cell || Old == null || Old.bdp == null)
			return;
		foreach (CItem Other in Old.bdp)
		{
			if (Other == this)
			{
				Old.bdp.Remove(this);
				Cell.Add(this);
				break;
			}
		}
		if (Loc != null && Loc != axo)
			axo.Set(Loc.bej, Loc.a, Loc.B, axo.bek);
		afp.GetComponent<CDontGoThroughStuff>().UpdateCurrentHeights();
	}

	/// <summary>
	/// The item falls: its body is moved by physics.
	/// </summary>
	internal void SetGravity()
	{
		if (afp == null)
			return;
		Rigidbody Body = afp.GetComponentInChildren<Rigidbody>();
		if (Body != null)
		{
			Body.isKinematic = false;
			Body.useGravity = true;
		}
	}

	/// <summary>
	/// Places the item at Pos in its cell; Floating keeps it there (loot floating above a corpse)
	/// instead of leaving it to physics.
	/// </summary>
	internal void SetPosition(Vector3 Pos, bool Floating = false)
	{
		afu = Pos;
		if (afp == null)
			return;
		afp.localPosition = Pos;
		if (Floating)
		{
			Rigidbody Body = afp.GetComponentInChildren<Rigidbody>();
			if (Body != null)
				Body.isKinematic = true;
		}
	}

	/// <summary>
	/// The item's chunk: type and index of its description (through the save's item table), quality,
	/// sub id, enchantment (through the save's enchantment table), position on the map, then the
	/// entity. A cell item gets its 3D object before the entity is read.
	/// </summary>
	internal override void Save(CTooFile Fp)
	{
		Fp.WriteByte((int)axi.axt);
		Fp.WriteShort(axi.axw);
		Fp.WriteByte((int)axj);
		Fp.WriteByte(axl);
		Fp.WriteShort(axm);
		axo.Save(Fp);
		base.Save(Fp);
	}

	internal override void Load(CTooFile Fp, CLevel.m Cell)
	{
		CGame Game = CEntity.A;
		int Type = (sbyte)Fp.ReadByte();
		int Index = Fp.ReadShort();
		if (Game.aqc != null)
			Index = Game.aqc[Type][Index];
		axi = CGame.ajd.arf[Type][Index];
		axj = (CItemDesc.cb)Fp.ReadByte();
		axl = (sbyte)Fp.ReadByte();
		axm = Fp.ReadShort();
		if (Game.aqd != null && axm < Game.aqd.Length)
			axm = Game.aqd[axm];
		axo = new CLocation(Fp);
		if (Cell != null && afp == null)
			Create3dObj(Cell);
		base.Load(Fp, Cell);
	}
}
