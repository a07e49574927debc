using System;
using UnityEngine;

/// <summary>
/// An item lying in the dungeon: it can be grabbed and dragged with the mouse. CGame.DragItem
/// moves the dragged one each fixed step and calls OnMouseUp when the button is released.
/// </summary>
class CGuiItem : CGuiEntity
{
	// The item being dragged, and its object.
	internal static CGuiItem A;
	internal static GameObject awc;
	// Releasing the button drops the dragged item.
	internal static bool awd;

	// The body's colliders on or off (and with p2 its physics: kinematic when off).
	internal static void SetColliding(Rigidbody Body, bool On, bool p2)
	{
		foreach (Collider Col in Body.GetComponentsInChildren<Collider>()) {
			Col.enabled = On;
		}
		if (p2) {
			Body.isKinematic = !On;
		}
	}

	// An item that leaves the map (into the inventory or onto the key ring) leaves its cell's list.
	internal static void TakeFromCell(CItem Item)
	{
		CLevel.m Cell = Item.Cell;
		if (Cell == null || Cell.bdp == null) {
			return;
		}
		foreach (CItem Other in Cell.bdp) {
			if (Other == Item) {
				Cell.bdp.Remove(Item);
				return;
			}
		}
	}

	// It can be picked up when no other item is being dragged.
	internal bool Grabbable()
	{
		return A == null;
	}

	// Taken from a wall's holder: the holder's switch is released as if the item left it.
	internal void UnclickHolder()
	{
		CItem Item = avz as CItem;
		if ((int)Item.axo.bek >= 4) {
			return;
		}
		CLevel.e Wall = Item.Cell.bdn[(int)Item.axo.bek];
		if (Wall.bax.bar == CLevel.c.D.C && Wall.baz != null && Wall.baz.IsTriggering(Item)) {
			m_Game.akp.Clicked(Wall.baz, Item.axo, Item.axo.bek, true, false, C.P.B);
		}
	}

	// It follows the mouse from now on, its collider off; with p0 the release drops it (a drag
	// begun in the inventory), else it is held while the button is.
	internal void StartDragging(bool p0)
	{
		A = this;
		awc = gameObject;
		awd = p0;
		awc.GetComponentInChildren<Collider>().enabled = false;
		// Out of its corner (a holder's included) while it is dragged.
		CItem Item = (CItem)avz;
		Item.afs = global::b.W.e;
		Item.axo.bek = global::b.v.C;
	}

	// A click on it grabs it.
	internal override void OnMouseDown()
	{
		if (Grabbable()) {
			UnclickHolder();
			StartDragging(false);
		}
	}

	// The drag ends: into the inventory over its drop zone, into the holder the mouse is on
	// (its switch works), or it falls where it is.
	internal void OnMouseUp()
	{
		if (A != this) {
			return;
		}
		A = null;
		awc.GetComponentInChildren<Collider>().enabled = true;
		awc = null;
		CItem Item = avz as CItem;
		if (m_Game.DropToInventory(Item)) {
			TakeFromCell(Item);
			return;
		}
		CGuiClickable Holder = m_Game.amk;
		if (Holder == null) {
			Item.SetGravity();
			return;
		}
		Item.afs = (global::b.W)((int)Holder.avt.bek * 2);
		Item.axo.bek = Holder.avt.bek;
		CLevel.e Wall = Holder.avw.bdn[(int)Holder.avt.bek];
		if (Wall.baz.IsTriggering(Item)) {
			m_Game.akp.Clicked(Wall.baz, Holder.avt, Holder.avt.bek, true, true, C.P.B);
		}
	}
}
