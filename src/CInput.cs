using System;
using UnityEngine;

/// <summary>
/// Keys and mouse: the key bindings of the actions (global::b.t), two per action, each a key with a
/// modifier; the mouse button states of the frame; mouse and wheel sensitivity. Saved in Dungeon.ini.
/// Actions 0-2 are the modifier keys themselves (bound bare, CMenuManager.GetBindingDesc); the
/// modifier of a binding holds one bit per modifier action that must be held with its key.
/// </summary>
class CInput : MonoBehaviour
{
	// One binding: a key and the modifier that goes with it.
	internal struct u
	{
		internal KeyCode A;
		internal int awy;

		internal u(KeyCode Key, int Modifier = 0)
		{
			A = Key;
			awy = Modifier;
		}

		internal string GetName()
		{
			if (A == KeyCode.None) return string.Empty;
			return AddModifierDesc(A.ToString(), awy);
		}
	}

	// Number of actions (global::b.t 0-92) and of modifier actions (0-2).
	internal const int NbKey = 93;
	const int NbModifier = 3;
	// Seconds a key is held before GetKeyReapeat repeats it, and between two repeats.
	const float RepeatDelay = 0.4f;
	const float RepeatRate = 0.08f;
	// The action that toggles the active pause (D).
	const int PauseKey = 25;
	// The action that selects the next target (F), and the modifier bit with which CGame.Update
	// selects the previous one instead (Shift, modifier 0).
	const int NextTargetKey = (int)global::b.t.F;
	const int ShiftBit = 1;

	// Mouse button states of the frame: awi left went down, B left held, a left went up;
	// b right went down, c right held, C and E right went up; D the pause key went down.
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
	// The left button went down: a press on the editor's preview starts orbiting it.
	internal static bool bStartOrbiting;
	// Mouse and wheel sensitivity.
	internal static float awt = 1f;
	internal static float awu = 1f;
	// Modifier held now (bit i: modifier action i), read while a key is being bound.
	internal static int awv;
	// Action names: the text codes "Key" + name and "DescKey" + name, and the keys of [Keys] in the ini.
	internal static string[] awm = {
		"Modifier1", "Modifier2", "Modifier3", "QuickConsumableA", "QuickConsumableB",
		"CharacterSheet", "TalentTree", "ChatLog", "Map", "Menu",
		"NextTarget", "SelectToon1", "SelectToon2", "SelectToon3", "SelectToon4",
		"QuickSave", "QuickLoad", "Screenshot", "StepDialog", "MoveForward",
		"MoveBackward", "StrafeLeft", "StrafeRight", "TurnLeft", "TurnRight",
		"ActivePause", "Reserved", "SecondaryUse",
		"Toon1Ability1", "Toon1Ability2", "Toon1Ability3", "Toon1Ability4", "Toon1Ability5",
		"Toon1Ability6", "Toon1Ability7", "Toon1Ability8", "Toon1Ability9", "Toon1Ability10",
		"Toon2Ability1", "Toon2Ability2", "Toon2Ability3", "Toon2Ability4", "Toon2Ability5",
		"Toon2Ability6", "Toon2Ability7", "Toon2Ability8", "Toon2Ability9", "Toon2Ability10",
		"Toon3Ability1", "Toon3Ability2", "Toon3Ability3", "Toon3Ability4", "Toon3Ability5",
		"Toon3Ability6", "Toon3Ability7", "Toon3Ability8", "Toon3Ability9", "Toon3Ability10",
		"Toon4Ability1", "Toon4Ability2", "Toon4Ability3", "Toon4Ability4", "Toon4Ability5",
		"Toon4Ability6", "Toon4Ability7", "Toon4Ability8", "Toon4Ability9", "Toon4Ability10",
		"SaveLevel", "SaveDungeon", "TestDungeon", "BackToEditor", "NextLevel",
		"PreviousLevel", "SeeLevelUp", "SeeLevelDown", "ScrollUp", "ScrollDown",
		"ScrollLeft", "ScrollRight", "BrushFloor", "BrushCeiling", "BrushWall",
		"BrushCorner", "BrushProp", "BrushField", "BrushMob", "BrushItem",
		"BrushEditCells", "BrushDungeon", "FlyForward", "FlyBackward", "MiddleButton"
	};
	// Main and alternative binding of each action.
	internal static u[] awr = new u[NbKey];
	internal static u[] aws = new u[NbKey];
	// When each held action repeats next (GetKeyReapeat).
	static float[] m_RepeatTime = new float[NbKey];

	void Update()
	{
		awv = GetModifier();
		awi = Input.GetMouseButtonDown(0);
		B = Input.GetMouseButton(0);
		a = Input.GetMouseButtonUp(0);
		b = Input.GetMouseButtonDown(1);
		c = Input.GetMouseButton(1);
		C = E = Input.GetMouseButtonUp(1);
		D = GetKeyDown((global::b.t)PauseKey);
		bStartOrbiting = awi;
	}

	//----------------------------------------------------------------------- bindings
	internal static void Init(CTooIni Ini)
	{
		awt = Ini.GetFloat("Controls", "MouseSensitivity", 1f);
		awu = Ini.GetFloat("Controls", "WheelSensitivity", 1f);
		d = Ini.GetBool("Controls", "InvertMouseY", false);
		InitKeys(Ini);
	}

	// Default bindings, then the ones of the ini ([Keys] Name = key modifier altkey altmodifier).
	internal static void InitKeys(CTooIni Ini)
	{
		for (int i = 0; i < NbKey; i++) {
			awr[i] = new u();
			aws[i] = new u();
		}
		Bind(0, KeyCode.LeftShift, KeyCode.RightShift);
		Bind(1, KeyCode.LeftControl, KeyCode.RightControl);
		Bind(3, KeyCode.R);
		Bind(4, KeyCode.F);
		Bind(5, KeyCode.C);
		Bind(6, KeyCode.T);
		Bind(7, KeyCode.L);
		Bind(8, KeyCode.M);
		Bind(9, KeyCode.Escape);
		Bind(NextTargetKey, KeyCode.Tab);
		for (int i = 0; i < 4; i++) Bind(11 + i, KeyCode.F1 + i);
		Bind(15, KeyCode.F5);
		Bind(16, KeyCode.F9);
		Bind(17, KeyCode.F12, KeyCode.Print);
		Bind(19, KeyCode.W, KeyCode.UpArrow);
		Bind(20, KeyCode.S, KeyCode.DownArrow);
		Bind(21, KeyCode.A);
		Bind(22, KeyCode.D);
		Bind(23, KeyCode.Q, KeyCode.LeftArrow);
		Bind(24, KeyCode.E, KeyCode.RightArrow);
		Bind(PauseKey, KeyCode.Space, KeyCode.Pause);
		Bind(27, KeyCode.LeftAlt);
		// The action bar: the digit keys, with no modifier for the first member, then Modifier1,
		// Modifier2 and both for the others.
		for (int Toon = 0; Toon < 4; Toon++) {
			for (int Slot = 0; Slot < 10; Slot++) {
				awr[28 + Toon * 10 + Slot] = new u(Slot < 9 ? KeyCode.Alpha1 + Slot : KeyCode.Alpha0, Toon);
			}
		}
		Bind(68, KeyCode.F6);
		Bind(69, KeyCode.F7);
		Bind(70, KeyCode.F5);
		Bind(71, KeyCode.F8);
		Bind(72, KeyCode.PageUp);
		Bind(73, KeyCode.PageDown);
		Bind(74, KeyCode.Home);
		Bind(75, KeyCode.End);
		Bind(76, KeyCode.UpArrow, KeyCode.W);
		Bind(77, KeyCode.DownArrow, KeyCode.S);
		Bind(78, KeyCode.LeftArrow, KeyCode.A);
		Bind(79, KeyCode.RightArrow, KeyCode.D);
		for (int i = 0; i < 10; i++) Bind(80 + i, i < 9 ? KeyCode.Alpha1 + i : KeyCode.Alpha0);
		Bind(90, KeyCode.KeypadPlus);
		Bind(91, KeyCode.KeypadMinus);
		Bind(92, KeyCode.Mouse2);

		if (Ini == null) return;
		for (int i = 0; i < NbKey; i++) {
			string Value = Ini.GetString("Keys", awm[i], null);
			if (Value == null) continue;
			string[] Part = Value.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
			awr[i] = new u((KeyCode)Convert.ToInt32(Part[0]), Convert.ToInt32(Part[1]));
			aws[i] = new u((KeyCode)Convert.ToInt32(Part[2]), Convert.ToInt32(Part[3]));
		}
	}

	static void Bind(int Key, KeyCode Main, KeyCode Alt = KeyCode.None)
	{
		awr[Key] = new u(Main);
		aws[Key] = new u(Alt);
	}

	internal static void Save(CTooIni Ini)
	{
		Ini.SetValue("Controls", "MouseSensitivity", awt);
		Ini.SetValue("Controls", "WheelSensitivity", awu);
		Ini.SetValue("Controls", "InvertMouseY", d);
		for (int i = 0; i < NbKey; i++) {
			Ini.SetValue("Keys", awm[i], (int)awr[i].A + " " + awr[i].awy + " " + (int)aws[i].A + " " + aws[i].awy);
		}
	}

	//----------------------------------------------------------------------- keys
	// The modifier actions held now, one bit each.
	static int GetModifier()
	{
		int Modifier = 0;
		for (int i = 0; i < NbModifier; i++) {
			if (IsHeld(awr[i].A) || IsHeld(aws[i].A)) Modifier |= 1 << i;
		}
		return Modifier;
	}

	static bool IsHeld(KeyCode Code)
	{
		return Code != KeyCode.None && Input.GetKey(Code);
	}

	// The modifier actions are bound bare; any other binding needs exactly its modifier held, but
	// NextTarget takes Shift too.
	static bool ModifierMatch(int Key, u Binding)
	{
		return Key < NbModifier || Binding.awy == GetModifier() || Key == NextTargetKey && Binding.awy == (GetModifier() & ~ShiftBit);
	}

	internal static bool GetKey(global::b.t Key)
	{
		int k = (int)Key;
		return IsHeld(awr[k].A) && ModifierMatch(k, awr[k]) || IsHeld(aws[k].A) && ModifierMatch(k, aws[k]);
	}

	internal static bool GetKeyDown(global::b.t Key)
	{
		int k = (int)Key;
		return awr[k].A != KeyCode.None && Input.GetKeyDown(awr[k].A) && ModifierMatch(k, awr[k])
			|| aws[k].A != KeyCode.None && Input.GetKeyDown(aws[k].A) && ModifierMatch(k, aws[k]);
	}

	// A release counts whatever the modifiers are, so a key never stays down.
	internal static bool GetKeyUp(global::b.t Key)
	{
		int k = (int)Key;
		return awr[k].A != KeyCode.None && Input.GetKeyUp(awr[k].A) || aws[k].A != KeyCode.None && Input.GetKeyUp(aws[k].A);
	}

	// Held, whatever the modifiers.
	internal static bool GetKeyRaw(global::b.t Key)
	{
		int k = (int)Key;
		return IsHeld(awr[k].A) || IsHeld(aws[k].A);
	}

	// True when the key goes down, then again while it is held, after RepeatDelay every RepeatRate.
	internal static bool GetKeyReapeat(global::b.t Key)
	{
		int k = (int)Key;
		float Now = Time.realtimeSinceStartup;
		if (GetKeyDown(Key)) {
			m_RepeatTime[k] = Now + RepeatDelay;
			return true;
		}
		if (GetKey(Key) && Now >= m_RepeatTime[k]) {
			m_RepeatTime[k] = Now + RepeatRate;
			return true;
		}
		return false;
	}

	// 1 while the Positive action is held, -1 while the Negative one is, 0 for both or none.
	internal static float GetAxis(global::b.t Positive, global::b.t Negative)
	{
		return (GetKey(Positive) ? 1f : 0f) - (GetKey(Negative) ? 1f : 0f);
	}

	// The sign of an engine axis: 1, -1 or 0.
	internal static int GetBinaryAxis(string Axis)
	{
		float Value = Input.GetAxis(Axis);
		return Value > 0f ? 1 : (Value < 0f ? -1 : 0);
	}

	// The key (pressed with the modifiers held now) is one of the action's bindings.
	internal static bool IsKey(KeyCode Code, global::b.t Key)
	{
		int k = (int)Key;
		return Code != KeyCode.None && (awr[k].A == Code && ModifierMatch(k, awr[k]) || aws[k].A == Code && ModifierMatch(k, aws[k]));
	}

	// The key is bound to one of the modifier actions.
	internal static bool IsModifier(KeyCode Code)
	{
		for (int i = 0; i < NbModifier; i++) {
			if (Code != KeyCode.None && (awr[i].A == Code || aws[i].A == Code)) return true;
		}
		return false;
	}

	// "Modifier+...+Str", each modifier named by its main key.
	internal static string AddModifierDesc(string Str, int Modifier)
	{
		string Prefix = string.Empty;
		for (int i = 0; i < NbModifier; i++) {
			if ((Modifier & (1 << i)) != 0) Prefix += awr[i].A + "+";
		}
		return Prefix + Str;
	}

	//----------------------------------------------------------------------- mouse, used once
	// Each returns the state of the frame and clears it, so only one caller acts on a click.
	internal static bool UsePressedDown()
	{
		bool Down = awi;
		awi = false;
		return Down;
	}

	internal static bool UsePressedUp()
	{
		bool Up = a;
		a = false;
		return Up;
	}

	internal static bool UseRightButtonDown()
	{
		bool Down = b;
		b = false;
		return Down;
	}

	internal static bool UseRightButtonUp()
	{
		bool Up = C;
		C = false;
		return Up;
	}
}
