// Stand-in for Unity's Input (the engine is the game's host, not rebuilt here): key, mouse and axis state fed by the host.
// The host's calls are queued and applied at BeginFrame, so a key pressed between two frames is "Down" for exactly one frame.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Input
	{
		internal enum RawKind { KeyDown, KeyUp, MouseMove, MouseDown, MouseUp, Scroll, Text }

		internal struct Raw
		{
			public RawKind kind;
			public KeyCode key;
			public int button;
			public float x, y;
			public string text;
		}

		// Unity's default Input Manager sensitivity for the mouse axes.
		const float MouseAxisScale = 0.1f;
		// Event.delta.y of one wheel notch (positive = towards the user), as Unity reports it.
		const float WheelEventDelta = 3f;

		static readonly List<Raw> pending = new List<Raw>();
		static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> up = new HashSet<KeyCode>();
		static readonly List<Event> frameEvents = new List<Event>();
		static Vector2 mouse;          // GUI pixels, top-left origin, as of the last applied input
		static Vector2 mouseAtFrame;   // the same at the previous BeginFrame
		static Vector2 mouseDelta;     // pixel motion this frame, y downwards
		static float wheel;            // notches this frame, positive = away from the user
		static string typed = string.Empty;
		static bool resetThisFrame;
		static int lastClickButton = -1;
		static float lastClickTime = -10f;
		static Vector2 lastClickPos;
		static int clickCount;

		// --- game-facing API ---

		public static bool GetKey(KeyCode key) { return !resetThisFrame && held.Contains(key); }
		public static bool GetKeyDown(KeyCode key) { return !resetThisFrame && down.Contains(key); }
		public static bool GetKeyUp(KeyCode key) { return !resetThisFrame && up.Contains(key); }

		public static bool GetMouseButton(int button) { return GetKey(KeyCode.Mouse0 + button); }
		public static bool GetMouseButtonDown(int button) { return GetKeyDown(KeyCode.Mouse0 + button); }
		public static bool GetMouseButtonUp(int button) { return GetKeyUp(KeyCode.Mouse0 + button); }

		public static bool anyKeyDown { get { return !resetThisFrame && down.Count > 0; } }

		// Pixels, bottom-left origin.
		public static Vector3 mousePosition { get { return new Vector3(mouse.x, Screen.height - mouse.y, 0f); } }

		public static string inputString { get { return typed; } }

		public static float GetAxis(string axisName)
		{
			switch (axisName) {
				case "Mouse X": return resetThisFrame ? 0f : mouseDelta.x * MouseAxisScale;
				case "Mouse Y": return resetThisFrame ? 0f : -mouseDelta.y * MouseAxisScale;
				case "Mouse ScrollWheel": return resetThisFrame ? 0f : wheel * MouseAxisScale;
			}
			throw new ArgumentException("Input Axis " + axisName + " is not setup.");
		}

		// Axes read 0 and keys/buttons read released until the next frame.
		public static void ResetInputAxes()
		{
			resetThisFrame = true;
			down.Clear();
			up.Clear();
			mouseDelta = Vector2.zero;
			wheel = 0f;
		}

		// --- host side ---

		internal static void Queue(Raw raw) { pending.Add(raw); }

		internal static Vector2 GuiMouse { get { return mouse; } }

		internal static EventModifiers Modifiers { get { return ModifiersOf(held); } }

		// The GUI events of this frame, taken once by GUIDispatcher.Run.
		internal static List<Event> TakeFrameEvents()
		{
			List<Event> list = new List<Event>(frameEvents);
			frameEvents.Clear();
			return list;
		}

		// Called by the player loop at the start of each frame.
		internal static void BeginFrame()
		{
			down.Clear();
			up.Clear();
			frameEvents.Clear();
			typed = string.Empty;
			wheel = 0f;
			resetThisFrame = false;
			foreach (Raw raw in pending) Apply(raw);
			pending.Clear();
			mouseDelta = mouse - mouseAtFrame;
			mouseAtFrame = mouse;
		}

		// Forgets every key, button, queued input and GUI focus (for tests and scene resets by the host).
		internal static void ResetAll()
		{
			pending.Clear(); held.Clear(); down.Clear(); up.Clear(); frameEvents.Clear();
			mouse = mouseAtFrame = mouseDelta = Vector2.zero;
			wheel = 0f; typed = string.Empty; resetThisFrame = false;
			lastClickButton = -1; lastClickTime = -10f; clickCount = 0;
			GUIUtility.hotControl = 0;
			GUIUtility.keyboardControl = 0;
		}

		static void Apply(Raw raw)
		{
			switch (raw.kind) {
				case RawKind.KeyDown: {
					if (held.Add(raw.key)) down.Add(raw.key);
					Event e = NewEvent(EventType.KeyDown);
					e.keyCode = raw.key;
					e.modifiers |= KeyModifiers(raw.key);
					frameEvents.Add(e);
					bool shift = (e.modifiers & EventModifiers.Shift) != 0;
					char c = CharOf(raw.key, shift);
					if (raw.key == KeyCode.Backspace) typed += "\b";
					if (c != '\0') {
						typed += c;
						Event ce = NewEvent(EventType.KeyDown);
						ce.character = c;
						frameEvents.Add(ce);
					}
					break;
				}
				case RawKind.KeyUp: {
					if (held.Remove(raw.key)) up.Add(raw.key);
					Event e = NewEvent(EventType.KeyUp);
					e.keyCode = raw.key;
					e.modifiers |= KeyModifiers(raw.key);
					frameEvents.Add(e);
					break;
				}
				case RawKind.MouseMove: {
					Vector2 to = new Vector2(raw.x, raw.y);
					Vector2 d = to - mouse;
					mouse = to;
					int b = HeldButton();
					if (b >= 0) {
						Event e = NewEvent(EventType.MouseDrag);
						e.button = b;
						e.delta = d;
						frameEvents.Add(e);
					}
					break;
				}
				case RawKind.MouseDown: {
					if (!held.Add(KeyCode.Mouse0 + raw.button)) break;
					down.Add(KeyCode.Mouse0 + raw.button);
					float now = Time.realtimeSinceStartup;
					if (raw.button == lastClickButton && now - lastClickTime < 0.5f && (mouse - lastClickPos).sqrMagnitude < 16f) clickCount++;
					else clickCount = 1;
					lastClickButton = raw.button; lastClickTime = now; lastClickPos = mouse;
					Event e = NewEvent(EventType.MouseDown);
					e.button = raw.button;
					e.clickCount = clickCount;
					frameEvents.Add(e);
					break;
				}
				case RawKind.MouseUp: {
					if (!held.Remove(KeyCode.Mouse0 + raw.button)) break;
					up.Add(KeyCode.Mouse0 + raw.button);
					Event e = NewEvent(EventType.MouseUp);
					e.button = raw.button;
					e.clickCount = raw.button == lastClickButton ? clickCount : 1;
					frameEvents.Add(e);
					break;
				}
				case RawKind.Scroll: {
					wheel += raw.x;
					Event e = NewEvent(EventType.ScrollWheel);
					e.delta = new Vector2(0f, -raw.x * WheelEventDelta);
					frameEvents.Add(e);
					break;
				}
				case RawKind.Text: {
					foreach (char c in raw.text ?? string.Empty) {
						typed += c;
						Event e = NewEvent(EventType.KeyDown);
						e.character = c;
						frameEvents.Add(e);
					}
					break;
				}
			}
		}

		static Event NewEvent(EventType type)
		{
			Event e = new Event();
			e.type = type;
			e.screenMouse = mouse;
			e.modifiers = ModifiersOf(held);
			return e;
		}

		static int HeldButton()
		{
			for (int b = 0; b < 7; b++) if (held.Contains(KeyCode.Mouse0 + b)) return b;
			return -1;
		}

		static EventModifiers ModifiersOf(HashSet<KeyCode> keys)
		{
			EventModifiers m = EventModifiers.None;
			if (keys.Contains(KeyCode.LeftShift) || keys.Contains(KeyCode.RightShift)) m |= EventModifiers.Shift;
			if (keys.Contains(KeyCode.LeftControl) || keys.Contains(KeyCode.RightControl)) m |= EventModifiers.Control;
			if (keys.Contains(KeyCode.LeftAlt) || keys.Contains(KeyCode.RightAlt) || keys.Contains(KeyCode.AltGr)) m |= EventModifiers.Alt;
			if (keys.Contains(KeyCode.LeftCommand) || keys.Contains(KeyCode.RightCommand) || keys.Contains(KeyCode.LeftWindows) || keys.Contains(KeyCode.RightWindows)) m |= EventModifiers.Command;
			return m;
		}

		static EventModifiers KeyModifiers(KeyCode k)
		{
			if (k >= KeyCode.Keypad0 && k <= KeyCode.KeypadEquals) return EventModifiers.Numeric;
			if ((k >= KeyCode.UpArrow && k <= KeyCode.F15) || (k >= KeyCode.Help && k <= KeyCode.Menu)) return EventModifiers.FunctionKey;
			return EventModifiers.None;
		}

		const string ShiftedDigits = ")!@#$%^&*(";
		const string Plain = "-=[]\\;',./`";
		const string Shifted = "_+{}|:\"<>?~";

		// The character a key types on a US layout, or '\0' for keys that type nothing.
		static char CharOf(KeyCode k, bool shift)
		{
			int v = (int)k;
			if (k >= KeyCode.A && k <= KeyCode.Z) return (char)(shift ? v - 32 : v);
			if (k >= KeyCode.Alpha0 && k <= KeyCode.Alpha9) return shift ? ShiftedDigits[v - 48] : (char)v;
			if (k >= KeyCode.Keypad0 && k <= KeyCode.Keypad9) return (char)('0' + v - 256);
			switch (k) {
				case KeyCode.Return: case KeyCode.KeypadEnter: return '\n';
				case KeyCode.Tab: return '\t';
				case KeyCode.KeypadPeriod: return '.';
				case KeyCode.KeypadDivide: return '/';
				case KeyCode.KeypadMultiply: return '*';
				case KeyCode.KeypadMinus: return '-';
				case KeyCode.KeypadPlus: return '+';
				case KeyCode.KeypadEquals: return '=';
			}
			if (v >= 32 && v < 127) {
				int i = Plain.IndexOf((char)v);
				return shift && i >= 0 ? Shifted[i] : (char)v;
			}
			return '\0';
		}
	}
}
