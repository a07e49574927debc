// Stand-in for Unity's immediate-mode GUI (the engine is the game's host, not rebuilt here): controls answer the current
// Event by their rect through GUI.matrix, groups and scroll views, and every draw of the Repaint pass is recorded.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine
{
	public class GUI
	{
		static GUISkin s_Skin;

		public static Color color { get; set; } = Color.white;
		public static Color backgroundColor { get; set; } = Color.white;
		public static Color contentColor { get; set; } = Color.white;
		public static bool enabled { get; set; } = true;
		public static bool changed { get; set; }
		public static int depth { get; set; }
		public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;

		// Null (or a destroyed skin) means the built-in skin.
		public static GUISkin skin
		{
			get { return s_Skin != null ? s_Skin : GUISkin.Builtin; }
			set { s_Skin = value; }
		}

		internal static void ResetState()
		{
			matrix = Matrix4x4.identity;
			color = backgroundColor = contentColor = Color.white;
			enabled = true;
			changed = false;
			depth = 0;
			s_Skin = null;
		}

		static GUIContent Content(string text) { return new GUIContent(text); }

		/// <summary>
		/// Nothing is rendered in this stub, unlike Unity. Each call only records its kind, rect,
		/// text, texture and on-state. The texture is the content's image, or else the style's
		/// normal background. No color and no other style state is recorded.
		/// </summary>
		static void Draw(string kind, Rect r, GUIContent c, GUIStyle s, bool? on)
		{
			Texture tex = c != null && c.image != null ? c.image : (s != null ? s.normal.background : null);
			GUIDispatcher.Record(kind, r, c == null ? null : c.text, tex, on);
		}

		static bool IsEvent(EventType t) { Event e = Event.current; return e != null && e.type == t; }

		// --- Label, Box ---

		public static void Label(Rect position, string text) { Label(position, Content(text), skin.label); }
		public static void Label(Rect position, string text, GUIStyle style) { Label(position, Content(text), style); }
		public static void Label(Rect position, GUIContent content, GUIStyle style) { Draw("Label", position, content, style ?? skin.label, null); }

		public static void Box(Rect position, string text) { Box(position, Content(text), skin.box); }
		public static void Box(Rect position, string text, GUIStyle style) { Box(position, Content(text), style); }
		// A box takes a control id, as in the engine (a label does not).
		public static void Box(Rect position, GUIContent content, GUIStyle style)
		{
			GUIUtility.GetControlID(FocusType.Passive);
			Draw("Box", position, content, style ?? skin.box, null);
		}

		// --- textures ---

		public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode = ScaleMode.StretchToFill, bool alphaBlend = true, float imageAspect = 0f)
		{
			if (!IsEvent(EventType.Repaint)) return;
			Rect r = position;
			// Only ScaleToFit changes the rect in this stub, and alphaBlend is ignored.
			// ScaleAndCrop is recorded with the full rect, where Unity crops the image to fill it.
			if (scaleMode == ScaleMode.ScaleToFit && image != null) {
				float aspect = imageAspect != 0f ? imageAspect : (image.height > 0 ? (float)image.width / image.height : 0f);
				if (aspect > 0f && position.height > 0f) {
					if (aspect > position.width / position.height) {
						float h = position.width / aspect;
						r = new Rect(position.x, position.y + (position.height - h) * 0.5f, position.width, h);
					} else {
						float w = position.height * aspect;
						r = new Rect(position.x + (position.width - w) * 0.5f, position.y, w, position.height);
					}
				}
			}
			GUIDispatcher.Record("Texture", r, null, image, null);
		}

		/// <summary>
		/// This stub ignores texCoords and alphaBlend and records the whole texture in the rect,
		/// while Unity draws only the part of the texture that texCoords selects.
		/// </summary>
		public static void DrawTextureWithTexCoords(Rect position, Texture image, Rect texCoords, bool alphaBlend = true)
		{
			if (!IsEvent(EventType.Repaint)) return;
			GUIDispatcher.Record("Texture", position, null, image, null);
		}

		// --- buttons and toggles ---

		public static bool Button(Rect position, string text) { return Button(position, Content(text), skin.button); }
		public static bool Button(Rect position, GUIContent content, GUIStyle style)
		{
			int id = GUIUtility.GetControlID(FocusType.Native);
			bool clicked = Click(id, position);
			Paint("Button", position, content, style ?? skin.button, null);
			return clicked;
		}

		public static bool Toggle(Rect position, bool value, string text) { return Toggle(position, value, Content(text), skin.toggle); }
		public static bool Toggle(Rect position, bool value, GUIContent content, GUIStyle style)
		{
			int id = GUIUtility.GetControlID(FocusType.Native);
			if (Click(id, position)) { value = !value; changed = true; }
			Paint("Toggle", position, content, style ?? skin.toggle, value);
			return value;
		}

		static void Paint(string kind, Rect r, GUIContent c, GUIStyle s, bool? on)
		{
			if (IsEvent(EventType.Repaint)) Draw(kind, r, c, s, on);
		}

		// Press inside makes the control hot; true on the release of a press that began inside, when the mouse is inside.
		static bool Click(int id, Rect r)
		{
			Event e = Event.current;
			if (e == null) return false;
			switch (e.type) {
				case EventType.MouseDown:
					if (enabled && GUIDispatcher.MouseIn(r)) { GUIUtility.hotControl = id; e.Use(); }
					break;
				case EventType.MouseDrag:
					if (GUIUtility.hotControl == id) e.Use();
					break;
				case EventType.MouseUp:
					if (GUIUtility.hotControl == id) {
						GUIUtility.hotControl = 0;
						e.Use();
						return GUIDispatcher.MouseIn(r);
					}
					break;
			}
			return false;
		}

		// --- text ---

		static int editId;
		static int cursor;

		public static void SetNextControlName(string name) { GUIDispatcher.SetNextControlName(name); }
		public static void FocusControl(string name) { GUIDispatcher.FocusControl(name); }

		public static string TextField(Rect position, string text) { return EditText("TextField", position, text, -1, skin.textField, false, '\0'); }
		public static string TextField(Rect position, string text, int maxLength) { return EditText("TextField", position, text, maxLength, skin.textField, false, '\0'); }
		public static string TextField(Rect position, string text, GUIStyle style) { return EditText("TextField", position, text, -1, style, false, '\0'); }
		public static string TextField(Rect position, string text, int maxLength, GUIStyle style) { return EditText("TextField", position, text, maxLength, style, false, '\0'); }

		// A click focuses the field (GUIUtility.keyboardControl); while focused it takes typed characters, Backspace,
		// Delete, the arrows, Home and End. Return and other keys are left for the game to see.
		static string EditText(string kind, Rect r, string text, int maxLength, GUIStyle style, bool multiline, char mask)
		{
			int id = GUIUtility.GetControlID(FocusType.Keyboard);
			if (text == null) text = string.Empty;
			Event e = Event.current;
			if (e == null) return text;
			if (GUIUtility.keyboardControl == id && editId != id) { editId = id; cursor = text.Length; }
			cursor = Math.Max(0, Math.Min(cursor, text.Length));
			switch (e.type) {
				case EventType.MouseDown:
					if (enabled && GUIDispatcher.MouseIn(r)) {
						GUIUtility.keyboardControl = id;
						GUIUtility.hotControl = id;
						editId = id;
						cursor = text.Length;
						e.Use();
					}
					break;
				case EventType.MouseDrag:
					if (GUIUtility.hotControl == id) e.Use();
					break;
				case EventType.MouseUp:
					if (GUIUtility.hotControl == id) { GUIUtility.hotControl = 0; e.Use(); }
					break;
				case EventType.KeyDown:
					if (enabled && GUIUtility.keyboardControl == id) {
						string before = text;
						bool used = true;
						switch (e.keyCode) {
							case KeyCode.Backspace: if (cursor > 0) { text = text.Remove(cursor - 1, 1); cursor--; } break;
							case KeyCode.Delete: if (cursor < text.Length) text = text.Remove(cursor, 1); break;
							case KeyCode.LeftArrow: if (cursor > 0) cursor--; break;
							case KeyCode.RightArrow: if (cursor < text.Length) cursor++; break;
							case KeyCode.Home: cursor = 0; break;
							case KeyCode.End: cursor = text.Length; break;
							default: used = false; break;
						}
						char c = e.character;
						if (!used && c != '\0' && (c >= ' ' && c != '\x7f' || (multiline && c == '\n'))) {
							if (maxLength < 0 || text.Length < maxLength) { text = text.Insert(cursor, c.ToString()); cursor++; }
							used = true;
						}
						if (used) e.Use();
						if (text != before) changed = true;
					}
					break;
				case EventType.Repaint:
					Draw(kind, r, Content(mask != '\0' ? new string(mask, text.Length) : text), style ?? skin.textField, GUIUtility.keyboardControl == id);
					break;
			}
			return text;
		}

		// --- sliders ---

		public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue)
		{
			return Slider(position, value, leftValue, rightValue, true, "HorizontalSlider");
		}

		public static float VerticalSlider(Rect position, float value, float topValue, float bottomValue)
		{
			return Slider(position, value, topValue, bottomValue, false, "VerticalSlider");
		}

		// The value follows the mouse from the press inside the rect until the release: start at the left/top edge, end at the right/bottom.
		static float Slider(Rect r, float value, float start, float end, bool horizontal, string kind)
		{
			int id = GUIUtility.GetControlID(FocusType.Native);
			Event e = Event.current;
			if (e == null) return value;
			float lo = Math.Min(start, end), hi = Math.Max(start, end);
			if (Follow(id, r)) {
				Vector2 m;
				GUIDispatcher.MouseLocal(out m);
				float t = horizontal ? (r.width > 0f ? (m.x - r.x) / r.width : 0f) : (r.height > 0f ? (m.y - r.y) / r.height : 0f);
				t = Math.Max(0f, Math.Min(1f, t));
				float v = start + (end - start) * t;
				if (v != value) { value = v; changed = true; }
			}
			switch (e.type) {
				case EventType.MouseUp:
					if (GUIUtility.hotControl == id) { GUIUtility.hotControl = 0; e.Use(); }
					break;
				case EventType.Repaint:
					GUIDispatcher.Record(kind, r, value.ToString("0.###", CultureInfo.InvariantCulture), null, null);
					break;
			}
			return Math.Max(lo, Math.Min(hi, value));
		}

		// True (and the event used) for a press inside the rect, which makes the control hot, and for a drag while it is hot.
		static bool Follow(int id, Rect r)
		{
			Event e = Event.current;
			bool follow = e.type == EventType.MouseDown ? enabled && GUIDispatcher.MouseIn(r)
				: e.type == EventType.MouseDrag && GUIUtility.hotControl == id;
			if (!follow) return false;
			GUIUtility.hotControl = id;
			e.Use();
			return true;
		}

		// --- grids ---

		public static int SelectionGrid(Rect position, int selected, string[] texts, int xCount) { return Grid("SelectionGrid", position, selected, texts, xCount, skin.button); }
		public static int SelectionGrid(Rect position, int selected, string[] texts, int xCount, GUIStyle style) { return Grid("SelectionGrid", position, selected, texts, xCount, style); }

		// Cells fill the rect in rows of xCount, spaced by the style's margins; a click (press and release on a cell) selects it.
		static int Grid(string kind, Rect r, int selected, string[] texts, int xCount, GUIStyle style)
		{
			int id = GUIUtility.GetControlID(FocusType.Native);
			Event e = Event.current;
			int n = texts == null ? 0 : texts.Length;
			if (e == null || n == 0) return selected;
			if (style == null) style = skin.button;
			int cols = Math.Max(1, Math.Min(xCount, n));
			int rows = (n + cols - 1) / cols;
			float hs = Math.Max(style.margin.left, style.margin.right), vs = Math.Max(style.margin.top, style.margin.bottom);
			float cw = style.fixedWidth > 0f ? style.fixedWidth : (r.width - (cols - 1) * hs) / cols;
			float ch = style.fixedHeight > 0f ? style.fixedHeight : (r.height - (rows - 1) * vs) / rows;
			Func<int, Rect> cell = i => new Rect(r.x + (i % cols) * (cw + hs), r.y + (i / cols) * (ch + vs), cw, ch);
			Func<int> under = () => {
				for (int i = 0; i < n; i++) if (GUIDispatcher.MouseIn(cell(i))) return i;
				return -1;
			};
			switch (e.type) {
				case EventType.MouseDown:
					if (enabled && under() >= 0) { GUIUtility.hotControl = id; e.Use(); }
					break;
				case EventType.MouseDrag:
					if (GUIUtility.hotControl == id) e.Use();
					break;
				case EventType.MouseUp:
					if (GUIUtility.hotControl == id) {
						GUIUtility.hotControl = 0;
						e.Use();
						int i = under();
						if (i >= 0) {
							if (i != selected) changed = true;
							selected = i;
						}
					}
					break;
				case EventType.Repaint:
					for (int i = 0; i < n; i++) Draw(kind, cell(i), Content(texts[i]), style, i == selected);
					break;
			}
			return selected;
		}

		// --- groups and scroll views ---

		public static void BeginGroup(Rect position)
		{
			GUIDispatcher.Push(position, new Vector2(position.x, position.y));
		}

		public static void EndGroup() { GUIDispatcher.Pop(); }

		sealed class ScrollState { public Vector2 next; public bool apply; }
		static readonly Dictionary<int, ScrollState> scrollStates = new Dictionary<int, ScrollState>();

		// Wheel notches scroll by this many pixels per unit of Event.delta.
		const float WheelPixels = 10f;

		public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect)
		{
			int id = GUIUtility.GetControlID(FocusType.Passive);
			ScrollState st;
			if (scrollStates.TryGetValue(id, out st) && st.apply) { scrollPosition = st.next; st.apply = false; }
			float barW = skin.verticalScrollbar.fixedWidth, barH = skin.horizontalScrollbar.fixedHeight;
			bool needV = viewRect.height > position.height;
			bool needH = viewRect.width > position.width - (needV ? barW : 0f);
			if (needH && !needV) needV = viewRect.height > position.height - barH;
			Rect clip = new Rect(position.x, position.y, position.width - (needV ? barW : 0f), position.height - (needH ? barH : 0f));
			Vector2 max = new Vector2(Math.Max(0f, viewRect.width - clip.width), Math.Max(0f, viewRect.height - clip.height));
			if (needH) scrollPosition.x = Scrollbar("HorizontalScrollbar", new Rect(clip.x, clip.yMax, clip.width, barH), scrollPosition.x, clip.width, viewRect.width, true);
			if (needV) scrollPosition.y = Scrollbar("VerticalScrollbar", new Rect(clip.xMax, clip.y, barW, clip.height), scrollPosition.y, clip.height, viewRect.height, false);
			scrollPosition.x = Math.Max(0f, Math.Min(max.x, scrollPosition.x));
			scrollPosition.y = Math.Max(0f, Math.Min(max.y, scrollPosition.y));
			GUIDispatcher.Clip c = GUIDispatcher.Push(clip, new Vector2(clip.x - viewRect.x - scrollPosition.x, clip.y - viewRect.y - scrollPosition.y));
			c.scroll = true;
			c.id = id;
			c.position = position;
			c.scrollPos = scrollPosition;
			c.maxScroll = max;
			return scrollPosition;
		}

		// The wheel over the view scrolls it; the new position comes back from the next BeginScrollView.
		public static void EndScrollView()
		{
			GUIDispatcher.Clip c = GUIDispatcher.Pop();
			Event e = Event.current;
			if (c == null || !c.scroll || e == null || e.type != EventType.ScrollWheel || !GUIDispatcher.MouseIn(c.position)) return;
			Vector2 next = c.scrollPos + e.delta * WheelPixels;
			next.x = Math.Max(0f, Math.Min(c.maxScroll.x, next.x));
			next.y = Math.Max(0f, Math.Min(c.maxScroll.y, next.y));
			if (next == c.scrollPos) return;
			ScrollState st;
			if (!scrollStates.TryGetValue(c.id, out st)) scrollStates[c.id] = st = new ScrollState();
			st.next = next;
			st.apply = true;
			e.Use();
		}

		// A scroll bar of a scroll view: pressing or dragging on it puts the middle of the visible part under the mouse.
		static float Scrollbar(string kind, Rect r, float value, float size, float total, bool horizontal)
		{
			int id = GUIUtility.GetControlID(FocusType.Passive);
			Event e = Event.current;
			if (e == null) return value;
			if (Follow(id, r)) {
				Vector2 m;
				GUIDispatcher.MouseLocal(out m);
				float t = horizontal ? (m.x - r.x) / r.width : (m.y - r.y) / r.height;
				float v = Math.Max(0f, Math.Min(total - size, t * total - size * 0.5f));
				if (v != value) { value = v; changed = true; }
			}
			switch (e.type) {
				case EventType.MouseUp:
					if (GUIUtility.hotControl == id) { GUIUtility.hotControl = 0; e.Use(); }
					break;
				case EventType.Repaint:
					GUIDispatcher.Record(kind, r, value.ToString("0.###", CultureInfo.InvariantCulture), null, null);
					break;
			}
			return value;
		}
	}
}
