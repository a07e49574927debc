// Stand-in for Unity's GUIUtility (the engine is the game's host, not rebuilt here): control ids, hot and keyboard control, pivot transforms.
using System;

namespace UnityEngine
{
	public enum FocusType { Native = 0, Keyboard = 1, Passive = 2 }

	public class GUIUtility
	{
		// The control the mouse is working on (pressed and not yet released), 0 for none.
		public static int hotControl { get; set; }

		// The control that has keyboard focus, 0 for none.
		public static int keyboardControl { get; set; }

		// Ids count up from 1 in each OnGUI pass, so the same controls called in the same order get the same ids in every pass.
		public static int GetControlID(FocusType focus)
		{
			return GUIDispatcher.NextControlID();
		}

		public static void RotateAroundPivot(float angle, Vector2 pivotPoint)
		{
			Vector3 p = pivotPoint + GUIDispatcher.Offset;
			GUI.matrix = Matrix4x4.TRS(p, Quaternion.Euler(0f, 0f, angle), Vector3.one) * Matrix4x4.TRS(-p, Quaternion.identity, Vector3.one) * GUI.matrix;
		}
	}
}
