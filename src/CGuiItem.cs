using System;
using UnityEngine;

/// <summary>
/// An item lying in the dungeon: it can be grabbed and dragged with the mouse.
/// </summary>
class CGuiItem : CGuiEntity
{
	// The item being dragged, and its object.
	internal static CGuiItem A;
	internal static GameObject awc;
	// Releasing the button drops the dragged item.
	internal static bool awd;

	internal static void SetColliding(Rigidbody Body, bool On, bool p2)
	{
		throw new NotImplementedException();
	}

	internal bool Grabbable()
	{
		throw new NotImplementedException();
	}

	internal void UnclickHolder()
	{
		throw new NotImplementedException();
	}

	internal void StartDragging(bool p0)
	{
		throw new NotImplementedException();
	}

	internal void OnMouseUp()
	{
		throw new NotImplementedException();
	}
}
