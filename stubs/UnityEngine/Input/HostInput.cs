// Stand-in host API for Unity's input and GUI (the engine is the game's host, not rebuilt here): feeds keys, mouse and
// text to the next frame, and shows what the last frame's GUI drew.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace UnityEngine.StandIn
{
	// One thing the Repaint pass drew: Kind is the GUI call ("Label", "Box", "Button", "Toggle", "TextField", "Texture",
	// "SelectionGrid", "HorizontalSlider", ...), Rect is on the screen (pixels, top-left origin, after GUI.matrix,
	// groups and scroll views), Texture is the texture's name, On is a toggle's value, a grid cell's selection or a
	// text field's focus.
	public sealed class DrawCall
	{
		public string Kind { get; }
		public Rect Rect { get; }
		public string Text { get; }
		public string Texture { get; }
		public bool? On { get; }

		public DrawCall(string kind, Rect rect, string text, string texture, bool? on)
		{
			Kind = kind; Rect = rect; Text = text; Texture = texture; On = on;
		}

		// e.g.  Button 412,300,200,40 "New game"   Texture 0,0,1024,768 [MainBg]   Toggle 10,10,100,20 "Music" on
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			sb.Append(Kind).Append(' ')
				.Append(R(Rect.x)).Append(',').Append(R(Rect.y)).Append(',').Append(R(Rect.width)).Append(',').Append(R(Rect.height));
			if (!string.IsNullOrEmpty(Text)) sb.Append(" \"").Append(Text.Replace("\\", "\\\\").Replace("\n", "\\n").Replace("\"", "\\\"")).Append('"');
			if (Texture != null) sb.Append(" [").Append(Texture).Append(']');
			else if (Kind == "Texture") sb.Append(" [null]");
			if (On.HasValue) {
				if (Kind == "TextField" || Kind == "TextArea" || Kind == "PasswordField") { if (On.Value) sb.Append(" focused"); }
				else sb.Append(On.Value ? " on" : " off");
			}
			return sb.ToString();
		}

		static string R(float v) { return ((int)Math.Round(v)).ToString(CultureInfo.InvariantCulture); }
	}

	public static class HostInput
	{
		// Everything below takes effect at the start of the next frame, in the order called.
		public static void KeyDown(KeyCode key) { Input.Queue(new Input.Raw { kind = Input.RawKind.KeyDown, key = key }); }
		public static void KeyUp(KeyCode key) { Input.Queue(new Input.Raw { kind = Input.RawKind.KeyUp, key = key }); }

		// Screen pixels, top-left origin (as GUI rects). With a button held this is a drag.
		public static void MouseMove(float x, float y) { Input.Queue(new Input.Raw { kind = Input.RawKind.MouseMove, x = x, y = y }); }

		// 0 left, 1 right, 2 middle.
		public static void MouseDown(int button) { Input.Queue(new Input.Raw { kind = Input.RawKind.MouseDown, button = button }); }
		public static void MouseUp(int button) { Input.Queue(new Input.Raw { kind = Input.RawKind.MouseUp, button = button }); }

		// Wheel notches: positive scrolls up (away from the user). Input.GetAxis("Mouse ScrollWheel") gives 0.1 a notch,
		// Event.delta.y -3 a notch.
		public static void Scroll(float delta) { Input.Queue(new Input.Raw { kind = Input.RawKind.Scroll, x = delta }); }

		// Characters typed (KeyDown events with a character and no key code, and Input.inputString); no key goes down.
		public static void TypeText(string text) { Input.Queue(new Input.Raw { kind = Input.RawKind.Text, text = text }); }

		// What the last Repaint pass drew, in drawing order.
		public static IReadOnlyList<DrawCall> LastFrame { get { return GUIDispatcher.lastFrame; } }

		// LastFrame as text, one draw call a line.
		public static string FormatLastFrame()
		{
			StringBuilder sb = new StringBuilder();
			foreach (DrawCall d in GUIDispatcher.lastFrame) sb.Append(d.ToString()).Append('\n');
			return sb.ToString();
		}

		// Forgets every held key and button, queued input, GUI focus and the last frame's record.
		public static void Reset()
		{
			Input.ResetAll();
			GUIDispatcher.ResetAll();
		}
	}
}
