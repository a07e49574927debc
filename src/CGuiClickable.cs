using System;
using UnityEngine;

/// <summary>
/// A wall switch, lever or button clicked with the mouse (CMap.Clicked).
/// </summary>
class CGuiClickable : CGuiEntity
{
	// Placeholder name: the files use this type only through the field avs.
	internal class avs_
	{
		// Number of positions; more than 1 makes the switch togglable (CMap.cs:818).
		internal int A;
	}

	internal avs_ avs;
	// Where the switch is, and its cell.
	internal CLocation avt;
	internal CLevel.m avw;
	// Bit 0 clear: the click is the first kind of action (CMap.cs:553).
	internal int avu;
	// The clickable that actually acts, when this one forwards to it.
	internal CGuiClickable avv;

	// The click works the switch (that of avv when this one forwards to it).
	internal override void OnMouseDown()
	{
		m_Game.akp.Clicked(avv != null ? avv : this);
	}

	// The item lying in this wall's holder: an item of the cell whose place is twice the wall's
	// side (CGame.FindHolderBase); null if none.
	internal CGuiEntity GetAttachedItem()
	{
		for (CItem Item = avw.bdp != null ? avw.bdp.A as CItem : null; Item != null; Item = ((CChainElement)Item).a as CItem) {
			if ((int)Item.afs == (int)avt.bek * 2) {
				return Item.afv;
			}
		}
		return null;
	}
}
