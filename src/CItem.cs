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
	}

	internal CItem(CItem Src)
	{
		throw new NotImplementedException();
	}

	internal CItem(CItemDesc Desc, int Level, CItemDesc.cb Quality, short SubId, int MapLevel, int Row, int Col, CLevel.m Cell, global::b.W Corner)
	{
		throw new NotImplementedException();
	}

	internal CItem(CItemDesc Desc, int Level, CItemDesc.cb Quality, short SubId, int MapLevel, int Row, int Col, CLevel.m Cell, CItemDesc.AffixTable Affixes)
	{
		throw new NotImplementedException();
	}

	internal static CItem New(CItemDesc Desc, int Level, CItemDesc.cb Quality, short SubId, int MapLevel, int Row, int Col, CLevel.m Cell, global::b.W Corner)
	{
		throw new NotImplementedException();
	}

	internal void Init(CItemDesc Desc, int Level, CItemDesc.cb Quality, short SubId, int MapLevel, int Row, int Col, CLevel.m Cell, global::b.W Corner)
	{
		throw new NotImplementedException();
	}

	/// <summary>
	/// The object of the wall that holds items put on it (a table, an altar...), null when the
	/// wall has none.
	/// </summary>
	internal static GameObject GetBase(ref CLevel.e Wall)
	{
		throw new NotImplementedException();
	}

	internal string GetName()
	{
		throw new NotImplementedException();
	}

	internal Texture GetIcon()
	{
		throw new NotImplementedException();
	}

	internal sbyte GetSubId()
	{
		return axl;
	}

	internal short GetExtendedSubId()
	{
		return (short)(axl + (axm << 8));
	}

	internal CEnchantmentDesc GetEnchantment()
	{
		throw new NotImplementedException();
	}

	internal bool Usable()
	{
		throw new NotImplementedException();
	}

	internal void SetGravity()
	{
		throw new NotImplementedException();
	}

	internal void SetPosition(Vector3 Pos, bool Local = false)
	{
		throw new NotImplementedException();
	}
}
