using System;
using UnityEngine;

/// <summary>
/// Keys and mouse: the key bindings of the actions (global::b.t), two per action, each a key with a
/// modifier; the mouse button states of the frame; mouse and wheel sensitivity. Saved in Dungeon.ini.
/// </summary>
class CInput : MonoBehaviour
{
	// One binding: a key and the modifier that goes with it.
	internal struct u
	{
		internal KeyCode A;
		internal int awy;

		internal string GetName()
		{
			throw new NotImplementedException();
		}
	}

	// Mouse button states of the frame (B: left button held; awi: left button went down; a: it went up).
	internal static bool a;
	internal static bool B;
	internal static bool b;
	internal static bool C;
	internal static bool c;
	internal static bool D;
	internal static bool E;
	internal static bool awi;
	// Invert the mouse Y axis.
	internal static bool d;
	internal static bool bStartOrbiting;
	// Mouse and wheel sensitivity.
	internal static float awt;
	internal static float awu;
	// Modifier held while a key is being bound.
	internal static int awv;
	// Action names: the text codes "Key" + name and "DescKey" + name.
	internal static string[] awm;
	// Main and alternative binding of each action.
	internal static u[] awr;
	internal static u[] aws;

	internal static void Init(CTooIni Ini)
	{
		throw new NotImplementedException();
	}

	// Default bindings, or the ones of the ini.
	internal static void InitKeys(CTooIni Ini)
	{
		throw new NotImplementedException();
	}

	internal static void Save(CTooIni Ini)
	{
		throw new NotImplementedException();
	}

	internal static bool GetKey(global::b.t Key)
	{
		throw new NotImplementedException();
	}

	internal static bool GetKeyDown(global::b.t Key)
	{
		throw new NotImplementedException();
	}

	internal static bool GetKeyUp(global::b.t Key)
	{
		throw new NotImplementedException();
	}

	internal static bool GetKeyRaw(global::b.t Key)
	{
		throw new NotImplementedException();
	}

	internal static bool GetKeyReapeat(global::b.t Key)
	{
		throw new NotImplementedException();
	}

	internal static float GetAxis(global::b.t Negative, global::b.t Positive)
	{
		throw new NotImplementedException();
	}

	internal static int GetBinaryAxis(string Axis)
	{
		throw new NotImplementedException();
	}

	internal static bool IsKey(KeyCode Code, global::b.t Key)
	{
		throw new NotImplementedException();
	}

	internal static bool IsModifier(KeyCode Code)
	{
		throw new NotImplementedException();
	}

	internal static string AddModifierDesc(string Str, int Modifier)
	{
		throw new NotImplementedException();
	}

	internal static bool UsePressedDown()
	{
		throw new NotImplementedException();
	}

	internal static bool UsePressedUp()
	{
		throw new NotImplementedException();
	}

	internal static bool UseRightButtonDown()
	{
		throw new NotImplementedException();
	}

	internal static bool UseRightButtonUp()
	{
		throw new NotImplementedException();
	}
}
