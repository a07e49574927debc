// Stand-in for Unity's immediate-mode GUI driver (the engine is the game's host, not rebuilt here): runs OnGUI once per
// input event and once to draw, keeps the GUI clip stack and control ids, and records what the Repaint pass draws.
using System;
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine
{
	internal static class GUIDispatcher
	{
		// One group or scroll view: the offset from its contents' coordinates to the unclipped (pre-matrix) space,
		// and the visible area in unclipped space.
		internal sealed class Clip
		{
			public Vector2 offset;
			public Rect rect;
			public bool scroll;
			public int id;
			public Rect position;     // the scroll view's rect in its parent's coordinates
			public Vector2 scrollPos;
			public Vector2 maxScroll;
		}

		static readonly List<Clip> clips = new List<Clip>();
		static readonly Dictionary<string, int> names = new Dictionary<string, int>();
		static int nextId;
		static string nextName;
		static string pendingFocus;
		static List<DrawCall> record;
		internal static IReadOnlyList<DrawCall> lastFrame = new List<DrawCall>();

		// Called by the player loop once a frame after LateUpdate; onGUI calls OnGUI on every enabled behaviour.
		internal static void Run(Action onGUI)
		{
			try {
				foreach (Event e in Input.TakeFrameEvents()) {
					EventType type = e.type;
					Pass(onGUI, NewEvent(EventType.Layout, e.screenMouse));
					Pass(onGUI, e);
					if (type == EventType.MouseUp) GUIUtility.hotControl = 0;
				}
				Pass(onGUI, NewEvent(EventType.Layout, Input.GuiMouse));
				List<DrawCall> drawn = new List<DrawCall>();
				record = drawn;
				try { Pass(onGUI, NewEvent(EventType.Repaint, Input.GuiMouse)); }
				finally { record = null; lastFrame = drawn; }
			}
			finally {
				Event.current = null;
				pendingFocus = null;
			}
		}

		static Event NewEvent(EventType type, Vector2 screenMouse)
		{
			Event e = new Event();
			e.type = type;
			e.screenMouse = screenMouse;
			e.modifiers = Input.Modifiers;
			return e;
		}

		// Control ids and control names count from the start of each pass over all behaviours.
		static void Pass(Action onGUI, Event e)
		{
			Event.current = e;
			names.Clear();
			nextId = 0;
			BeginOnGUI();
			onGUI();
		}

		// Resets the GUI state as the engine does before OnGUI (the player loop may also call it before each behaviour's OnGUI).
		internal static void BeginOnGUI()
		{
			GUI.ResetState();
			clips.Clear();
			nextName = null;
		}

		internal static void ResetAll()
		{
			BeginOnGUI();
			names.Clear();
			nextId = 0;
			pendingFocus = null;
			lastFrame = new List<DrawCall>();
		}

		// --- control ids and names ---

		internal static int NextControlID()
		{
			int id = ++nextId;
			if (nextName != null) {
				names[nextName] = id;
				if (pendingFocus == nextName) { GUIUtility.keyboardControl = id; pendingFocus = null; }
				nextName = null;
			}
			return id;
		}

		internal static void SetNextControlName(string name) { nextName = name; }

		internal static void FocusControl(string name)
		{
			int id;
			if (string.IsNullOrEmpty(name)) { GUIUtility.keyboardControl = 0; pendingFocus = null; }
			else if (names.TryGetValue(name, out id)) GUIUtility.keyboardControl = id;
			else pendingFocus = name;
		}

		// --- coordinates ---

		internal static Vector2 Offset { get { return clips.Count > 0 ? clips[clips.Count - 1].offset : Vector2.zero; } }

		static Clip Top { get { return clips.Count > 0 ? clips[clips.Count - 1] : null; } }

		internal static Rect ToScreen(Rect local)
		{
			Vector2 o = Offset;
			Matrix4x4 m = GUI.matrix;
			Vector3 a = m.MultiplyPoint3x4(new Vector3(local.xMin + o.x, local.yMin + o.y, 0f));
			Vector3 b = m.MultiplyPoint3x4(new Vector3(local.xMax + o.x, local.yMin + o.y, 0f));
			Vector3 c = m.MultiplyPoint3x4(new Vector3(local.xMin + o.x, local.yMax + o.y, 0f));
			Vector3 d = m.MultiplyPoint3x4(new Vector3(local.xMax + o.x, local.yMax + o.y, 0f));
			float x0 = Math.Min(Math.Min(a.x, b.x), Math.Min(c.x, d.x)), x1 = Math.Max(Math.Max(a.x, b.x), Math.Max(c.x, d.x));
			float y0 = Math.Min(Math.Min(a.y, b.y), Math.Min(c.y, d.y)), y1 = Math.Max(Math.Max(a.y, b.y), Math.Max(c.y, d.y));
			return new Rect(x0, y0, x1 - x0, y1 - y0);
		}

		// The mouse of the current event in local coordinates, and whether it is inside the visible area.
		internal static bool MouseLocal(out Vector2 local)
		{
			Event e = Event.current;
			Vector2 u = GUI.matrix.inverse.MultiplyPoint3x4(e != null ? e.screenMouse : Input.GuiMouse);
			Clip top = Top;
			local = u - Offset;
			return top == null || top.rect.Contains(u);
		}

		internal static bool MouseIn(Rect local)
		{
			Vector2 m;
			return MouseLocal(out m) && local.Contains(m);
		}

		static bool Visible(Rect local)
		{
			Clip top = Top;
			if (top == null) return true;
			Vector2 o = top.offset;
			Rect c = top.rect;
			return local.xMax + o.x > c.xMin && local.xMin + o.x < c.xMax && local.yMax + o.y > c.yMin && local.yMin + o.y < c.yMax;
		}

		static Rect Intersect(Rect a, Rect b)
		{
			float x0 = Math.Max(a.xMin, b.xMin), y0 = Math.Max(a.yMin, b.yMin);
			float x1 = Math.Min(a.xMax, b.xMax), y1 = Math.Min(a.yMax, b.yMax);
			return new Rect(x0, y0, Math.Max(0f, x1 - x0), Math.Max(0f, y1 - y0));
		}

		// --- groups and scroll views ---

		// The contents' point p maps to the parent's contentOrigin + p.
		internal static Clip Push(Rect local, Vector2 contentOrigin)
		{
			Vector2 o = Offset;
			Rect r = new Rect(local.x + o.x, local.y + o.y, local.width, local.height);
			Clip top = Top;
			Clip c = new Clip();
			c.rect = top == null ? r : Intersect(r, top.rect);
			c.offset = o + contentOrigin;
			clips.Add(c);
			return c;
		}

		internal static Clip Pop()
		{
			if (clips.Count == 0) return null;
			Clip c = clips[clips.Count - 1];
			clips.RemoveAt(clips.Count - 1);
			return c;
		}

		// --- the draw record ---

		// Records a draw made during the Repaint pass; rect is in the coordinates of the GUI code now running.
		internal static void Record(string kind, Rect local, string text, Texture texture, bool? on)
		{
			if (record == null || Event.current == null || Event.current.type != EventType.Repaint || !Visible(local)) return;
			record.Add(new DrawCall(kind, ToScreen(local), text, texture == null ? null : texture.name, on));
		}

		// For other drawing in OnGUI (e.g. Graphics.DrawTexture): same as Record, without a toggle value.
		internal static void RecordDraw(string kind, Rect rect, string text, Texture texture)
		{
			Record(kind, rect, text, texture, null);
		}
	}
}
