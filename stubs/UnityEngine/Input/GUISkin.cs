// Stand-in for Unity's GUISkin (the engine is the game's host, not rebuilt here): the built-in styles plus custom ones found by name.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Unlike Unity's GUISkin, there is no font, no settings and no scrollbar thumb or arrow-button
	/// styles here, only these fourteen built-in styles plus customStyles.
	/// </summary>
	public class GUISkin : ScriptableObject
	{
		public GUIStyle box { get; set; }
		public GUIStyle label { get; set; }
		public GUIStyle textField { get; set; }
		public GUIStyle textArea { get; set; }
		public GUIStyle button { get; set; }
		public GUIStyle toggle { get; set; }
		public GUIStyle window { get; set; }
		public GUIStyle horizontalSlider { get; set; }
		public GUIStyle horizontalSliderThumb { get; set; }
		public GUIStyle verticalSlider { get; set; }
		public GUIStyle verticalSliderThumb { get; set; }
		public GUIStyle horizontalScrollbar { get; set; }
		public GUIStyle verticalScrollbar { get; set; }
		public GUIStyle scrollView { get; set; }
		public GUIStyle[] customStyles { get; set; }

		public GUISkin()
		{
			box = Style("box", TextAnchor.UpperCenter, 4, 4, 4, 4, false);
			label = Style("label", TextAnchor.UpperLeft, 2, 2, 3, 3, true);
			textField = Style("textfield", TextAnchor.UpperLeft, 3, 3, 3, 3, false);
			textField.clipping = TextClipping.Clip;
			textArea = Style("textarea", TextAnchor.UpperLeft, 3, 3, 3, 3, true);
			textArea.clipping = TextClipping.Clip;
			button = Style("button", TextAnchor.MiddleCenter, 6, 6, 3, 3, false);
			toggle = Style("toggle", TextAnchor.UpperLeft, 15, 0, 3, 0, false);
			window = Style("window", TextAnchor.UpperCenter, 8, 8, 20, 8, false);
			horizontalSlider = Style("horizontalslider", TextAnchor.UpperLeft, 0, 0, 0, 0, false);
			horizontalSlider.fixedHeight = 12f;
			horizontalSliderThumb = Style("horizontalsliderthumb", TextAnchor.UpperLeft, 0, 0, 0, 0, false);
			horizontalSliderThumb.fixedWidth = 10f;
			verticalSlider = Style("verticalslider", TextAnchor.UpperLeft, 0, 0, 0, 0, false);
			verticalSlider.fixedWidth = 12f;
			verticalSliderThumb = Style("verticalsliderthumb", TextAnchor.UpperLeft, 0, 0, 0, 0, false);
			verticalSliderThumb.fixedHeight = 10f;
			horizontalScrollbar = Style("horizontalscrollbar", TextAnchor.UpperLeft, 0, 0, 0, 0, false);
			horizontalScrollbar.fixedHeight = 15f;
			verticalScrollbar = Style("verticalscrollbar", TextAnchor.UpperLeft, 0, 0, 0, 0, false);
			verticalScrollbar.fixedWidth = 15f;
			scrollView = Style("scrollview", TextAnchor.UpperLeft, 0, 0, 0, 0, false);
			scrollView.margin = new RectOffset();
			customStyles = new GUIStyle[0];
		}

		static GUIStyle Style(string name, TextAnchor a, int pl, int pr, int pt, int pb, bool wrap)
		{
			return new GUIStyle(name, a, new RectOffset(pl, pr, pt, pb), new RectOffset(4, 4, 4, 4), wrap);
		}

		IEnumerable<GUIStyle> All()
		{
			yield return box; yield return label; yield return textField; yield return textArea; yield return button;
			yield return toggle; yield return window; yield return horizontalSlider; yield return horizontalSliderThumb;
			yield return verticalSlider; yield return verticalSliderThumb; yield return horizontalScrollbar;
			yield return verticalScrollbar; yield return scrollView;
			if (customStyles != null) foreach (GUIStyle s in customStyles) yield return s;
		}

		// Never null: a style the skin lacks is made (blank, under that name) and kept among the custom styles.
		public GUIStyle GetStyle(string styleName)
		{
			// Unity's GetStyle does not add a missing style to the skin; it logs a warning and
			// hands back a shared placeholder style instead.
			foreach (GUIStyle s in All())
				if (s != null && string.Equals(s.name, styleName, StringComparison.OrdinalIgnoreCase)) return s;
			GUIStyle made = new GUIStyle();
			made.name = styleName;
			GUIStyle[] more = new GUIStyle[(customStyles == null ? 0 : customStyles.Length) + 1];
			if (customStyles != null) customStyles.CopyTo(more, 0);
			more[more.Length - 1] = made;
			customStyles = more;
			return made;
		}

		static GUISkin builtin;

		// The skin GUI.skin falls back to.
		internal static GUISkin Builtin { get { if ((object)builtin == null) { builtin = new GUISkin(); builtin.name = "GameSkin"; } return builtin; } }
	}
}
