using System;
using UnityEngine;

/// <summary>
/// Mouse interaction on a 3D object of the dungeon: the link back to its entity. CGuiSelectable
/// (mobs), CGuiItem (items on the floor) and CGuiClickable (wall switches) derive from it.
/// CGame.GetMouseOver replays OnMouseOver, OnMouseDown and OnMouseExit on the object its ray hits
/// when the left button goes down.
/// </summary>
class CGuiEntity : MonoBehaviour
{
	// Kind of the object under the mouse: B item, b clickable standing for its attached item,
	// C selectable (mob).
	internal enum s : int
	{
		B = 2, b = 3, C = 4,
	}

	// The entity under the mouse, when the engine reports one.
	internal static CGuiEntity A;
	internal static CGame m_Game;

	internal s avy;
	internal CEntity avz;
	// The trigger object that gets OnTriggerExit when the entity is destroyed.
	internal GameObject mTrigger;

	// The entity this object stands for; CEntity.cs names avz so.
	internal CEntity mEntity {
		get { return avz; }
		set { avz = value; }
	}

	internal virtual void OnMouseOver()
	{
		A = this;
	}

	// A click on the object; what it does is the kind's own (select, grab, switch).
	internal virtual void OnMouseDown()
	{
	}

	internal virtual void OnMouseExit()
	{
		if (A == this) {
			A = null;
		}
	}
}
