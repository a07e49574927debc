using System;
using UnityEngine;

/// <summary>
/// Mouse interaction on a 3D object of the dungeon: the link back to its entity. CGuiSelectable
/// (mobs), CGuiItem (items on the floor) and CGuiClickable (wall switches) derive from it.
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
		throw new NotImplementedException();
	}

	internal virtual void OnMouseDown()
	{
		throw new NotImplementedException();
	}

	internal virtual void OnMouseExit()
	{
		throw new NotImplementedException();
	}
}
