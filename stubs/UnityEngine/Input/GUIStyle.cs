// Stand-in for Unity's GUIStyle and its parts (the engine is the game's host, not rebuilt here): stored properties and a plain text-size estimate.
using System;
using System.Text.RegularExpressions;

namespace UnityEngine
{
	public enum TextAnchor { UpperLeft = 0, UpperCenter = 1, UpperRight = 2, MiddleLeft = 3, MiddleCenter = 4, MiddleRight = 5, LowerLeft = 6, LowerCenter = 7, LowerRight = 8 }

	public enum ScaleMode { StretchToFill = 0, ScaleAndCrop = 1, ScaleToFit = 2 }

	public enum FontStyle { Normal = 0, Bold = 1, Italic = 2, BoldAndItalic = 3 }

	public enum TextClipping { Overflow = 0, Clip = 1 }

	public enum ImagePosition { ImageLeft = 0, ImageAbove = 1, ImageOnly = 2, TextOnly = 3 }

	/// <summary>
	/// Only a placeholder: none of Unity's Font members, such as its size or character info, exist
	/// here.
	/// </summary>
	public class Font : Object
	{
		public Font() { }
	}

	public class RectOffset
	{
		public int left, right, top, bottom;

		public RectOffset() { }
		public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }

		public int horizontal { get { return left + right; } }
		public int vertical { get { return top + bottom; } }

		internal RectOffset Copy() { return new RectOffset(left, right, top, bottom); }
	}

	public class GUIStyleState
	{
		public Texture2D background { get; set; }
		public Color textColor { get; set; }

		public GUIStyleState() { textColor = Color.black; }

		internal GUIStyleState Copy() { GUIStyleState s = new GUIStyleState(); s.background = background; s.textColor = textColor; return s; }
	}

	public class GUIContent
	{
		public string text { get; set; }
		public Texture image { get; set; }
		public string tooltip { get; set; }

		public GUIContent() : this(string.Empty, null, string.Empty) { }
		public GUIContent(string text) : this(text, null, string.Empty) { }
		public GUIContent(string text, Texture image, string tooltip) { this.text = text; this.image = image; this.tooltip = tooltip; }
	}

	/// <summary>
	/// Unlike Unity's GUIStyle, there is no GUIStyle.none, no implicit conversion from a style name
	/// and no Draw or CalcMinMaxWidth, only stored settings and two size estimates.
	/// </summary>
	public class GUIStyle
	{
		// The size a fontSize of 0 stands for (the skin's default font).
		internal const int DefaultFontSize = 12;

		public string name { get; set; }
		public GUIStyleState normal { get; set; }
		public GUIStyleState hover { get; set; }
		public GUIStyleState active { get; set; }
		public GUIStyleState focused { get; set; }
		public GUIStyleState onNormal { get; set; }
		public GUIStyleState onHover { get; set; }
		public GUIStyleState onActive { get; set; }
		public GUIStyleState onFocused { get; set; }
		public RectOffset border { get; set; }
		public RectOffset padding { get; set; }
		public RectOffset margin { get; set; }
		public RectOffset overflow { get; set; }
		public Font font { get; set; }
		public int fontSize { get; set; }
		public FontStyle fontStyle { get; set; }
		public TextAnchor alignment { get; set; }
		public bool wordWrap { get; set; }
		public bool richText { get; set; }
		public TextClipping clipping { get; set; }
		public ImagePosition imagePosition { get; set; }
		public Vector2 contentOffset { get; set; }
		public float fixedWidth { get; set; }
		public float fixedHeight { get; set; }
		public bool stretchWidth { get; set; }
		public bool stretchHeight { get; set; }

		public GUIStyle()
		{
			name = string.Empty;
			normal = new GUIStyleState(); hover = new GUIStyleState(); active = new GUIStyleState(); focused = new GUIStyleState();
			onNormal = new GUIStyleState(); onHover = new GUIStyleState(); onActive = new GUIStyleState(); onFocused = new GUIStyleState();
			border = new RectOffset(); padding = new RectOffset(); margin = new RectOffset(); overflow = new RectOffset();
			richText = true;
			stretchWidth = true;
		}

		public GUIStyle(GUIStyle other)
		{
			name = other.name;
			normal = other.normal.Copy(); hover = other.hover.Copy(); active = other.active.Copy(); focused = other.focused.Copy();
			onNormal = other.onNormal.Copy(); onHover = other.onHover.Copy(); onActive = other.onActive.Copy(); onFocused = other.onFocused.Copy();
			border = other.border.Copy(); padding = other.padding.Copy(); margin = other.margin.Copy(); overflow = other.overflow.Copy();
			font = other.font; fontSize = other.fontSize; fontStyle = other.fontStyle; alignment = other.alignment;
			wordWrap = other.wordWrap; richText = other.richText; clipping = other.clipping; imagePosition = other.imagePosition;
			contentOffset = other.contentOffset; fixedWidth = other.fixedWidth; fixedHeight = other.fixedHeight;
			stretchWidth = other.stretchWidth; stretchHeight = other.stretchHeight;
		}

		internal GUIStyle(string name, TextAnchor alignment, RectOffset padding, RectOffset margin, bool wordWrap) : this()
		{
			this.name = name; this.alignment = alignment; this.padding = padding; this.margin = margin; this.wordWrap = wordWrap;
		}

		float FontPx { get { return fontSize > 0 ? fontSize : DefaultFontSize; } }
		float CharWidth { get { return FontPx * 0.55f; } }
		float LineHeight { get { return FontPx * 1.2f; } }

		static readonly Regex RichTag = new Regex("</?(b|i|size|color|material|quad)(=[^>]*)?>", RegexOptions.IgnoreCase);

		string Plain(GUIContent content)
		{
			string t = content == null || content.text == null ? string.Empty : content.text;
			return richText ? RichTag.Replace(t, string.Empty) : t;
		}

		// Size of the content: fontSize*0.55 per character, fontSize*1.2 per line, plus padding; fixedWidth/Height win.
		public Vector2 CalcSize(GUIContent content)
		{
			// Unity measures text with the font's glyph metrics, while here a character count
			// stands in, so sizes differ from the engine's and font and fontStyle have no effect.
			string t = Plain(content);
			float w = 0f, h = 0f;
			if (t.Length > 0) {
				string[] lines = t.Split('\n');
				int longest = 0;
				foreach (string l in lines) longest = Math.Max(longest, l.Length);
				w = longest * CharWidth;
				h = lines.Length * LineHeight;
			}
			if (content != null && content.image != null && imagePosition != ImagePosition.TextOnly) {
				float iw = content.image.width, ih = content.image.height;
				if (imagePosition == ImagePosition.ImageAbove) { w = Math.Max(w, iw); h += ih; }
				else if (imagePosition == ImagePosition.ImageOnly) { w = iw; h = ih; }
				else { w += iw; h = Math.Max(h, ih); }
			}
			if (h == 0f) h = LineHeight;
			w += padding.horizontal;
			h += padding.vertical;
			if (fixedWidth > 0f) w = fixedWidth;
			if (fixedHeight > 0f) h = fixedHeight;
			return new Vector2(w, h);
		}

		// Height of the content laid out in the given width (words wrapped when wordWrap is set).
		public float CalcHeight(GUIContent content, float width)
		{
			if (fixedHeight > 0f) return fixedHeight;
			if (!wordWrap) return CalcSize(content).y;
			// Lines break by character count, not by Unity's font measurement, so wrapping can
			// fall elsewhere than in the engine.
			int perLine = Math.Max(1, (int)((width - padding.horizontal) / CharWidth));
			int lines = 0;
			foreach (string para in Plain(content).Split('\n')) {
				int used = 0;
				lines++;
				foreach (string word in para.Split(' ')) {
					int need = used == 0 ? word.Length : used + 1 + word.Length;
					if (used > 0 && need > perLine) { lines++; used = word.Length; }
					else used = need;
					while (used > perLine) { lines++; used -= perLine; }
				}
			}
			return lines * LineHeight + padding.vertical;
		}

		public override string ToString() { return "GUIStyle '" + name + "'"; }
	}
}
