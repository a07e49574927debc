using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The immediate-mode GUI layer over UnityEngine.GUI. The game draws in a 1024x768 virtual screen
/// that these helpers scale to the real one. The component sits on the camera object of each scene
/// (CGame.cs:746 reads m_MenuMode from it); atg is that instance.
/// Every rect the game gives is in the current frame: the whole virtual screen after ResetMatrix,
/// the frame of SetRelativeGuiMatrix (a position and a scale in the virtual screen), or the inside
/// of a BeginGroup. AutoGetLocal turns it into the real screen's pixels, which is what goes to the
/// engine's GUI; GUI.matrix itself stays as the engine set it (auo), but for rotations.
/// </summary>
class CGui : MonoBehaviour
{
	// Icon and panel textures, obtained with GetTexture(q, r). The values are the obfuscator's order
	// (A=0, a=1, B=2, ... z=51, aA=52, aa=53 ...): CGame.LogsAndIcons.cs indexes CParty.bvr with d=7 and E=8,
	// and GuiArrows draws the six arrows a to D (1-6).
	internal enum q : int
	{
		A = 0, a = 1, B = 2, b = 3, C = 4, c = 5, D = 6, d = 7, E = 8, e = 9, F = 10, f = 11, G = 12, g = 13, H = 14, h = 15,
		I = 16, i = 17, J = 18, j = 19, K = 20, k = 21, L = 22, l = 23, M = 24, m = 25, N = 26, n = 27,
		O = 28, P = 30, p = 31, Q = 32, q = 33, R = 34, r = 35, S = 36, s = 37, T = 38, t = 39,
		U = 40, u = 41, V = 42, v = 43, W = 44, w = 45, X = 46, x = 47, Y = 48, y = 49, Z = 50, z = 51,
		aA = 52, aa = 53, aB = 54, ab = 55, aC = 56, ac = 57, aD = 58, ad = 59, aE = 60, ae = 61,
		aF = 62, af = 63, aG = 64, ag = 65, aH = 66, ah = 67, aI = 68, ai = 69, aj = 71, ak = 73,
		aL = 74, al = 75, aM = 76, am = 77, aN = 78, an = 79, aO = 80, ao = 81, aP = 82, ap = 83,
		aQ = 84, ar = 87, aS = 88,
	}

	// State of a texture: A normal, a hovered, B pressed, b disabled, C active; k and m are the
	// elite and boss variants of a frame.
	internal enum r : int
	{
		A = 0, a = 1, B = 2, b = 3, C = 4, k = 21, m = 25,
	}

	// Text alignment: A centre, a left (top), B right (bottom); CMapEditor.AssetPanel.cs names it EAlign.
	internal enum S : int
	{
		A = 0, a = 1, B = 2,
	}

	// The same alignment under the names of CMapEditor.AssetPanel.cs, with S's values.
	internal enum EAlign : int
	{
		Left = 1, Right = 2,
	}

	// Targeting cursor state: a allowed, B refused.
	internal enum R : int
	{
		a = 1, B = 2,
	}

	// Draws the sub-tooltip of an object at a position (SetSubTooltip).
	internal delegate bool D(Vector2 Pos, object Obj);

	// The instance on the scene's camera object.
	internal static CGui atg;
	// The camera this GUI draws for.
	internal Camera atd;
	// Set in the main-menu scene.
	public bool m_MenuMode;
	// Read by the obfuscated callers; the same flag as m_MenuMode (see CGame.Update.cs:228, CMenuManager.cs:1482).
	internal bool ate {
		get { return m_MenuMode; }
		set { m_MenuMode = value; }
	}

	// Camera controller of the scene's camera.
	internal static CCamera atf;
	// The game's skin (the one GUI.skin is set to, also named sdef), its label (ati), button (atj)
	// and box (ath) styles, and the dialog box (atk).
	internal static GUISkin atb;
	internal static GUISkin sdef;
	internal static GUIStyle ath;
	internal static GUIStyle ati;
	internal static GUIStyle atj;
	internal static GUIStyle atk;
	// The cursor is locked (mouse look): a click on nothing does nothing.
	internal static bool atr;
	static bool m_ClickedOnNothing;
	// Dialogs stop on each text line; the action b.t.J toggles it.
	internal static bool ats;
	// Highlight colour, and the colour of the editor's walls.
	internal static Color att;
	internal static Color atu;
	// Materials of Graphics.DrawTexture: cast bar (atv), cooldown cut-off (atw), icon (aty), locked
	// icon (atz), paper-doll slot (aua), portrait (aub), character portrait (d), mob portrait (E).
	internal static Material atv;
	internal static Material atw;
	internal static Material aty;
	internal static Material atz;
	internal static Material aua;
	internal static Material aub;
	internal static Material d;
	internal static Material E;
	// Pending tooltip text.
	internal static string auc;
	// Left (aun) and right (e) edges of the screen in the virtual frame (CStory.cs:2481).
	internal static float aun;
	internal static float e;
	// Font size factor of the panel being drawn: a panel shrunk to fit keeps its text size (CGame.MouseAndGui.cs:763).
	internal static float h = 1f;
	// The GUI matrix the engine gave this pass, restored after a rotation.
	internal static Matrix4x4 auo = Matrix4x4.identity;
	// Mouse position in the virtual screen (aur) and in the frame of SetRelativeGuiMatrix (avj);
	// aus and avi: where the button went down, in the same two frames; aut: the game time it did.
	internal static Vector2 aur;
	internal static Vector2 aus;
	internal static Vector2 avi;
	internal static Vector2 avj;
	internal static double aut;
	internal static double avo;
	internal static R aux;
	// The real screen rect of the last text placed (Text, SetTextZone).
	internal static Rect avh;
	internal static GUIContent avn = new GUIContent();

	// The names CMapEditor.AssetPanel.cs gives to atf, aun and aur.
	internal static CCamera mouse_browsing {
		get { return atf; }
		set { atf = value; }
	}
	internal static float leftsafety {
		get { return aun; }
		set { aun = value; }
	}
	internal static Vector2 mouse_pos_in_screen {
		get { return aur; }
		set { aur = value; }
	}

	// Texture names of the icons, by q (a missing name is "Icon" + value); the tooltip codes of
	// the HUD icons are "Gi" + name ("Gid" + name when disabled).
	static readonly string[] IconNames = {
		"WhiteCell", "TurnLeft", "MoveForward", "TurnRight", "StrafeLeft", "MoveBackward", "StrafeRight", "StopAttack",
		"Attack", "SelectAll", "QuickConsumableA", "QuickConsumableB", "CharacterSheet", "TalentTree", "ChatLog", "Map",
		"Close", "UnknownIcon", "Menu", "ErrorIndicator", "DropToInventory", "ToWorld", "DropInWorld", "InventoryBg",
		"WeightBar", "MobFrame", "MobBars", "MobOrnament", "MobLevel", null, "Selected", "PortraitFrame",
		"HealthBar", "ManaBar", "EmptyBar", "CastBar", "Stunned", "Interrupted", "TalentPoints", "Idle",
		"DamageIndicator", "SlotBg", "Highlight", "Cooldown", "DotCooldown", "NoSpec", "MapBg", "MapCell",
		"MapNeighbor", "MapParty", "MapVariant1", "MapVariant2", "MapContent", "MapSloped", "MapWall", "MapDoor",
		"MapBridge", "MapExit", "MapSpecialFloor", "MobCastFrame", "MobCastCap", "MobCastFill", "MobCastIcon", "Ornament",
		"ConfirmChanges", "CancelChanges", "TalentCurve", "TalentCurveOn", "TalentReroll", "TalentHelpBg", null, "ArrowLeft",
		null, "ArrowRight", "LoadingBar", "LoadingCap", "CharacterFrame", "ChatLogBg", "LoadingBg", "Logo",
		"White", "ListHighlight", "Button", "LongButtonLarge", "LongButton", null, null, "Warning",
		"MainCharacter",
	};
	const int NbState = 26;
	// Virtual size of the text when SetFontSize is given 0, and of tooltips and warnings.
	const float DefaultFontSize = 14f;
	const float TipFontSize = 15f;
	const float TipBorder = 8f;
	const float TipMaxWidth = 420f;
	const float WarningTime = 3f;

	// A frame: where its (0,0) is on the real screen and how many pixels a unit is.
	struct Frame
	{
		internal Vector2 Origin;
		internal float Scale;
	}

	// Pixels per virtual unit, and where the virtual (0,0) is on the real screen.
	static float m_Scale = 1f;
	static Vector2 m_ScreenOffset;
	static int m_ScreenWidth, m_ScreenHeight;
	static Frame m_Frame = new Frame { Scale = 1f };
	static Stack<Frame> m_Groups = new Stack<Frame>();
	static float m_FontSize = DefaultFontSize;
	static global::b.p m_Font = global::b.p.b;
	static Font[] m_Fonts = new Font[4];
	static GUIStyle m_TextStyle = new GUIStyle();
	static Texture2D[,] m_Textures = new Texture2D[IconNames.Length, NbState];
	static Dictionary<string, Texture> m_Silhouettes = new Dictionary<string, Texture>();
	// The user's scale of the panel being drawn (SetUserScale), and that of the pending tooltip.
	static float m_UserScale = 1f;
	static float m_TipScale = 1f;
	static global::b.p m_TipFont = global::b.p.a;
	static D m_SubTooltip;
	static object m_SubObject;
	static string m_Warning;
	static float m_WarningStart;
	// The mouse is on a zone of the GUI: in the frame being drawn (m_OnGuiNow), and in the last
	// one drawn (m_MouseOnGui, for the game's Update).
	static bool m_OnGuiNow;
	static bool m_MouseOnGui;
	// The menu manager whose styles are set from the skin.
	static CMenuManager m_StyledMenu;
	bool m_MenuStarted;

	void Start()
	{
		atg = this;
		atd = GetComponent<Camera>();
		atf = GetComponent<CCamera>();
	}

	// The game's GUI: the styles of the menus once, the main menu in the menu scene, then
	// CGame.MyOnGUI (the HUD and the menus over it); the warning and the tooltip are drawn last.
	void OnGUI()
	{
		SetContext();
		if (Event.current.type == EventType.MouseDown && Event.current.button == 0) {
			aut = CGame.Get().ali;
		}
		if (m_StyledMenu != CGame.akf) {
			m_StyledMenu = CGame.akf;
			CGame.akf.InitGuiStyle(atb);
		}
		if (m_MenuMode && !m_MenuStarted) {
			m_MenuStarted = true;
			CGame.akf.StartMainMenu();
		}
		CGame.Get().MyOnGUI();
		// A left click that no control took, with no entity of the dungeon under it, is a click on nothing
		// unless the frame's drawn GUI zones are under it (known at the Repaint).
		m_ClickedOnNothing |= Event.current.type == EventType.MouseDown && Event.current.button == 0 && !m_MenuMode && (object)CGame.Get().alz == null;
		if (Event.current.type == EventType.Repaint) {
			if (m_ClickedOnNothing && !m_OnGuiNow) {
				CGame.Get().ClickedOnNothing();
			}
			m_ClickedOnNothing = false;
			ResetMatrix();
			DrawWarning();
			DrawPendingTooltip();
			m_MouseOnGui = m_OnGuiNow;
			m_OnGuiNow = false;
		}
	}

	//----------------------------------------------------------------------- setup
	internal static void StaticInit()
	{
		atb = sdef = Resources.Load("Gui/GuiSkin", typeof(GUISkin)) as GUISkin;
		ati = atb.label;
		atj = atb.button;
		ath = atb.box;
		atk = atb.GetStyle("DialogBox");
		ati.normal.textColor = atj.normal.textColor = ath.normal.textColor = atb.toggle.normal.textColor = Color.white;
		ati.richText = atj.richText = true;
		m_TextStyle = new GUIStyle(ati);
		for (int i = 0; i < m_Fonts.Length; i++) {
			m_Fonts[i] = Resources.Load("Gui/Fonts/Font" + i, typeof(Font)) as Font;
		}
		atv = LoadMaterial("GuiCastBar");
		atw = LoadMaterial("GuiCooldown");
		aty = LoadMaterial("GuiIcon");
		atz = LoadMaterial("GuiIconLocked");
		aua = LoadMaterial("GuiSlot");
		aub = LoadMaterial("GuiPortrait");
		d = LoadMaterial("GuiCharacterPortrait");
		E = LoadMaterial("GuiMobPortrait");
		att = new Color(1f, 0.8f, 0.25f, 1f);
		atu = new Color(0.6f, 0.6f, 1f, 1f);
		ats = true;
		ComputeContext();
	}

	static Material LoadMaterial(string Name)
	{
		return Resources.Load("Materials/" + Name, typeof(Material)) as Material;
	}

	// The virtual screen on the real one: 768 units high, the 1024 wide frame in the middle (aun and
	// e are the screen's edges); a screen narrower than 4:3 is 1024 units wide.
	internal static void ComputeContext()
	{
		m_ScreenWidth = Screen.width;
		m_ScreenHeight = Screen.height;
		if (m_ScreenWidth * 768f >= m_ScreenHeight * 1024f) {
			m_Scale = m_ScreenHeight / 768f;
		}
		else {
			m_Scale = m_ScreenWidth / 1024f;
		}
		aun = (1024f - m_ScreenWidth / m_Scale) * 0.5f;
		e = 1024f - aun;
		m_ScreenOffset = new Vector2(-aun * m_Scale, (m_ScreenHeight - 768f * m_Scale) * 0.5f);
	}

	// At the start of each OnGUI: the skin, the whole-screen frame, the mouse of this event (and
	// where the left button went down).
	internal static void SetContext()
	{
		if (Screen.width != m_ScreenWidth || Screen.height != m_ScreenHeight) {
			ComputeContext();
		}
		GUI.skin = atb;
		GUI.matrix = auo = Matrix4x4.identity;
		m_Groups.Clear();
		h = 1f;
		m_UserScale = 1f;
		aur = (Event.current.mousePosition - m_ScreenOffset) * (1f / m_Scale);
		if (Event.current.type == EventType.MouseDown && Event.current.button == 0) {
			aus = aur;
		}
		ResetMatrix();
		SetFontSize();
	}

	// The user's scale (Gui option) of the panels drawn next; it restarts their font factor.
	internal static void SetUserScale(float Scale)
	{
		m_UserScale = Scale;
		h = 1f;
	}

	internal static Texture2D LoadTexture(string Path, bool p1)
	{
		Texture2D Tex = Resources.Load(Path, typeof(Texture2D)) as Texture2D;
		if (Tex == null && p1) {
			Debug.LogWarning("Can't find texture '" + Path + "'");
		}
		return Tex;
	}

	// The silhouette of a race on the character sheet (Gui/Silhouettes/<Race>Male or Female).
	internal static Texture GetSilouhette(string Name, bool p1, bool p2)
	{
		string Path = "Gui/Silhouettes/" + Name + (p1 ? "Female" : "Male");
		Texture Tex;
		if (!m_Silhouettes.TryGetValue(Path, out Tex)) {
			Tex = LoadTexture(Path, p2);
			m_Silhouettes[Path] = Tex;
		}
		return Tex;
	}

	internal static Texture GetTexture(q Icon)
	{
		return GetTexture(Icon, r.A);
	}

	// Gui/Icons/<Name><State>: Over, Down, Off, On, Elite, Boss; loaded once.
	internal static Texture2D GetTexture(q Icon, r State)
	{
		int i = (int)Icon, s = (int)State;
		if (m_Textures[i, s] == null) {
			string Name = IconNames[i] != null ? IconNames[i] : "Icon" + i;
			m_Textures[i, s] = LoadTexture("Gui/Icons/" + Name + StateSuffix(State), true);
		}
		return m_Textures[i, s];
	}

	static string StateSuffix(r State)
	{
		switch (State) {
			case r.a: return "Over";
			case r.B: return "Down";
			case r.b: return "Off";
			case r.C: return "On";
			case r.k: return "Elite";
			case r.m: return "Boss";
		}
		return string.Empty;
	}

	// One to three dots, changing twice a second.
	internal static string GetWaitingDot()
	{
		return new string('.', 1 + (int)(Time.realtimeSinceStartup * 2f) % 3);
	}

	// A GUITexture laid over a zone of the virtual screen.
	internal static void Set(GUITexture Tex, Rect Zone)
	{
		Tex.pixelInset = new Rect(GetX(Zone.x), GetUnityScreenY(Zone.yMax), GetW(Zone.width), GetH(Zone.height));
	}

	//----------------------------------------------------------------------- virtual screen
	// The callers use AutoGet in the whole-screen frame; it converts like AutoGetLocal.
	internal static Rect AutoGet(Rect Zone)
	{
		return AutoGetLocal(Zone);
	}

	internal static Vector2 AutoGet(Vector2 Pos)
	{
		return AutoGetLocal(Pos);
	}

	// From the current frame to the real screen's pixels (the engine's GUI coordinates).
	internal static Rect AutoGetLocal(Rect Zone)
	{
		return new Rect(m_Frame.Origin.x + Zone.x * m_Frame.Scale, m_Frame.Origin.y + Zone.y * m_Frame.Scale, Zone.width * m_Frame.Scale, Zone.height * m_Frame.Scale);
	}

	internal static Vector2 AutoGetLocal(Vector2 Pos)
	{
		return m_Frame.Origin + Pos * m_Frame.Scale;
	}

	// From the real screen's pixels to the current frame.
	internal static Rect AutoGetVirtualRect(Rect Zone)
	{
		return new Rect(GetVirtualX(Zone.x), (Zone.y - m_Frame.Origin.y) / m_Frame.Scale, GetVirtualW(Zone.width), GetVirtualH(Zone.height));
	}

	// The same conversion under the name CGame.MapView.cs:328 uses.
	internal static Rect GetAutoVirtualRect(Rect Zone)
	{
		return AutoGetVirtualRect(Zone);
	}

	// A height of the current frame in pixels.
	internal static float GetAutoH(float H)
	{
		return H * m_Frame.Scale;
	}

	// The real screen's pixels of the whole virtual screen (Camera.pixelRect and GUITexture).
	internal static float GetX(float X)
	{
		return m_ScreenOffset.x + X * m_Scale;
	}

	internal static float GetW(float W)
	{
		return W * m_Scale;
	}

	internal static float GetH(float H)
	{
		return H * m_Scale;
	}

	// The engine's screen y (from the bottom) of a virtual y.
	internal static float GetUnityScreenY(float Y)
	{
		return Screen.height - (m_ScreenOffset.y + Y * m_Scale);
	}

	// Pixels to the current frame.
	internal static float GetVirtualX(float X)
	{
		return (X - m_Frame.Origin.x) / m_Frame.Scale;
	}

	internal static float GetVirtualW(float W)
	{
		return W / m_Frame.Scale;
	}

	internal static float GetVirtualH(float H)
	{
		return H / m_Frame.Scale;
	}

	// The height of a text laid out in a width of the current frame, in the style (its font size set by SetFontSize).
	internal static float GetVirtualH(GUIStyle Style, string Str, float Width)
	{
		avn.text = Str;
		return Style.CalcHeight(avn, Width * m_Frame.Scale) / m_Frame.Scale;
	}

	// A zone given in the pixels of a RefW x RefH picture, placed in the picture's zone.
	internal static Rect GetFitRect(float X, float Y, float W, float H, float RefW, float RefH, ref Rect Zone)
	{
		float ScaleX = Zone.width / RefW, ScaleY = Zone.height / RefH;
		return new Rect(Zone.x + X * ScaleX, Zone.y + Y * ScaleY, W * ScaleX, H * ScaleY);
	}

	// The zone grown by Border on each side, and by p2 more at the top and p3 more at the bottom.
	internal static Rect AddBorder(Rect Zone, float Border, float p2 = 0f, float p3 = 0f)
	{
		return new Rect(Zone.x - Border, Zone.y - Border - p2, Zone.width + Border * 2f, Zone.height + Border * 2f + p2 + p3);
	}

	internal static bool Intersect(Rect A, Rect B)
	{
		return A.xMin < B.xMax && B.xMin < A.xMax && A.yMin < B.yMax && B.yMin < A.yMax;
	}

	// The frame whose (0,0) is at Pos of the virtual screen, Scale units of it a unit.
	internal static void SetRelativeGuiMatrix(Vector2 Pos, float Scale)
	{
		m_Frame.Origin = m_ScreenOffset + Pos * m_Scale;
		m_Frame.Scale = m_Scale * Scale;
		GUI.matrix = auo;
		avj = (aur - Pos) * (1f / Scale);
		avi = (aus - Pos) * (1f / Scale);
	}

	internal static void SetRelativeGuiMatrix(Vector3 Pos, float Scale)
	{
		SetRelativeGuiMatrix((Vector2)Pos, Scale);
	}

	// Back to the whole virtual screen.
	internal static void ResetMatrix()
	{
		m_Frame.Origin = m_ScreenOffset;
		m_Frame.Scale = m_Scale;
		GUI.matrix = auo;
		avj = aur;
		avi = aus;
	}

	internal static void RotateAroundPivot(float Angle, Vector2 Pivot)
	{
		GUIUtility.RotateAroundPivot(Angle, AutoGetLocal(Pivot));
	}

	// The engine's group: inside, rects are given from the zone's corner.
	internal static void BeginGroup(Rect Zone)
	{
		GUI.BeginGroup(AutoGetLocal(Zone));
		m_Groups.Push(m_Frame);
		m_Frame.Origin = Vector2.zero;
	}

	internal static void EndGroup()
	{
		GUI.EndGroup();
		m_Frame = m_Groups.Pop();
	}

	// The engine's scroll view; the rects inside stay in the current frame, the scroll is in pixels.
	internal static Vector2 BeginScrollView(Rect Zone, Vector2 Scroll, Rect View)
	{
		return GUI.BeginScrollView(AutoGetLocal(Zone), Scroll, AutoGetLocal(View));
	}

	internal static void EndScrollView()
	{
		GUI.EndScrollView();
	}

	//----------------------------------------------------------------------- camera
	// Positions are in the virtual screen (y down); z is the distance from the camera.
	internal static Ray ScreenPointToRay(Vector3 Pos)
	{
		return atg.atd.ScreenPointToRay(ToEngineScreen(Pos));
	}

	internal static Vector3 ScreenToWorldPoint(Vector3 Pos)
	{
		return atg.atd.ScreenToWorldPoint(ToEngineScreen(Pos));
	}

	internal static Vector3 WorldToScreenPoint(Vector3 Pos)
	{
		Vector3 ScreenPos = atg.atd.WorldToScreenPoint(Pos);
		return new Vector3((ScreenPos.x - m_ScreenOffset.x) / m_Scale, (Screen.height - ScreenPos.y - m_ScreenOffset.y) / m_Scale, ScreenPos.z);
	}

	static Vector3 ToEngineScreen(Vector3 Pos)
	{
		return new Vector3(GetX(Pos.x), GetUnityScreenY(Pos.y), Pos.z);
	}

	//----------------------------------------------------------------------- mouse and keys
	// The mouse of the event is in the zone (of the current frame); a disabled GUI (GUI.enabled false)
	// takes no mouse, so the menus' buttons drawn under it are not clicked.
	internal static bool IsMouseIn(Rect Zone)
	{
		return GUI.enabled && AutoGetLocal(Zone).Contains(Event.current.mousePosition);
	}

	// The mouse is on the last text placed.
	internal static bool IsMouseInTextZone()
	{
		return avh.Contains(Event.current.mousePosition);
	}

	internal static bool IsMouseOnGui()
	{
		return m_MouseOnGui || m_OnGuiNow;
	}

	// The whole screen belongs to the GUI this frame (a menu is shown).
	internal static void MouseIsOnGui(object p0 = null)
	{
		m_OnGuiNow = true;
	}

	// A zone of the GUI: the mouse on it is on the GUI, not on the dungeon.
	internal static bool DeclareZone(Rect Zone, object p1 = null)
	{
		bool In = IsMouseIn(Zone);
		if (In) {
			m_OnGuiNow = true;
		}
		return In;
	}

	internal static void LockCursor(bool Lock)
	{
		atr = Lock;
	}

	internal static bool ShiftDown()
	{
		return Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
	}

	internal static bool AltDown()
	{
		return Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt);
	}

	//----------------------------------------------------------------------- text
	// The size (in units of the frame the text is drawn in; 0 for the default) and the font of the
	// texts drawn next; the skin's label (ati) follows it.
	internal static void SetFontSize(float Size = 0f, global::b.p Font = global::b.p.b)
	{
		m_FontSize = Size > 0f ? Size : DefaultFontSize;
		m_Font = Font;
		ApplyFont(ati);
	}

	static void ApplyFont(GUIStyle Style)
	{
		Style.fontSize = Mathf.Max(1, Mathf.RoundToInt(m_FontSize * m_Frame.Scale * h));
		Style.font = m_Fonts[(int)m_Font];
	}

	// Str at (X, Y) of the frame, aligned on it (A centre, a from it, B up to it); with p6 on a box
	// of Style (ath if null) Border (p9) larger; lines wider than MaxWidth wrap. Returns the screen rect.
	internal static Rect Text(string Str, float X, float Y, S HAlign = S.A, S VAlign = S.A, bool Shadow = true, bool p6 = false, float MaxWidth = 99999f, GUIStyle Style = null, float p9 = 5f)
	{
		GUIStyle TextStyle = PlaceText(Str, X, Y, HAlign, VAlign, p6, p9, MaxWidth);
		Rect Zone = avh;
		if (p6) {
			GUI.Box(avh, string.Empty, Style != null ? Style : ath);
			float Border = p9 * m_Frame.Scale;
			Zone = new Rect(avh.x + Border, avh.y + Border, avh.width - Border * 2f, avh.height - Border * 2f);
		}
		else if (Style != null) {
			TextStyle = Style;
		}
		if (Shadow) {
			DrawShadow(Zone, Str, TextStyle);
		}
		GUI.Label(Zone, Str, TextStyle);
		return avh;
	}

	internal static Rect Text(string Str, float X, float Y, EAlign HAlign, EAlign VAlign, bool Shadow, bool p6)
	{
		return Text(Str, X, Y, (S)HAlign, (S)VAlign, Shadow, p6);
	}

	// Str aligned in the zone, p6 from its sides, wrapped to its width.
	internal static Rect Text(string Str, Rect Zone, bool Shadow = true, S HAlign = S.A, S VAlign = S.A, GUIStyle Style = null, float p6 = 5f)
	{
		float X = HAlign == S.a ? Zone.x + p6 : (HAlign == S.B ? Zone.xMax - p6 : Zone.center.x);
		float Y = VAlign == S.a ? Zone.y + p6 : (VAlign == S.B ? Zone.yMax - p6 : Zone.center.y);
		return Text(Str, X, Y, HAlign, VAlign, Shadow, false, Zone.width, Style, p6);
	}

	// Places a text as Text does, without drawing it: avh is where it goes, the style is returned.
	internal static GUIStyle SetTextZone(string Str, float X, float Y, S HAlign, S VAlign, bool Shadow, float p6)
	{
		return PlaceText(Str, X, Y, HAlign, VAlign, Shadow, p6, 99999f);
	}

	static GUIStyle PlaceText(string Str, float X, float Y, S HAlign, S VAlign, bool Box, float Border, float MaxWidth)
	{
		GUIStyle Style = m_TextStyle;
		ApplyFont(Style);
		Style.alignment = HAlign == S.a ? TextAnchor.MiddleLeft : (HAlign == S.B ? TextAnchor.MiddleRight : TextAnchor.MiddleCenter);
		Style.wordWrap = false;
		avn.text = Str;
		Vector2 Size = Style.CalcSize(avn);
		float Max = MaxWidth * m_Frame.Scale;
		if (Size.x > Max) {
			Style.wordWrap = true;
			Size = new Vector2(Max, Style.CalcHeight(avn, Max));
		}
		if (Box) {
			Size += new Vector2(Border * 2f * m_Frame.Scale, Border * 2f * m_Frame.Scale);
		}
		Vector2 Pos = AutoGetLocal(new Vector2(X, Y));
		Pos.x -= HAlign == S.a ? 0f : (HAlign == S.B ? Size.x : Size.x * 0.5f);
		Pos.y -= VAlign == S.a ? 0f : (VAlign == S.B ? Size.y : Size.y * 0.5f);
		avh = new Rect(Pos.x, Pos.y, Size.x, Size.y);
		return Style;
	}

	// The shadow of the text placed last (avh).
	internal static void ShadowText(string Str, GUIStyle Style)
	{
		DrawShadow(avh, Str, Style);
	}

	static void DrawShadow(Rect Zone, string Str, GUIStyle Style)
	{
		GUIStyle ShadowStyle = new GUIStyle(Style);
		ShadowStyle.normal.textColor = Color.black;
		float Offset = Mathf.Max(1f, m_Frame.Scale);
		GUI.Label(new Rect(Zone.x + Offset, Zone.y + Offset, Zone.width, Zone.height), Str, ShadowStyle);
	}

	// Str with an outline of the colour.
	internal static void Outline(string Str, float X, float Y, Color Col, S HAlign, S VAlign)
	{
		GUIStyle Style = PlaceText(Str, X, Y, HAlign, VAlign, false, 0f, 99999f);
		GUIStyle OutlineStyle = new GUIStyle(Style);
		OutlineStyle.normal.textColor = Col;
		float Offset = Mathf.Max(1f, m_Frame.Scale);
		for (int i = 0; i < 4; i++) {
			float Dx = i < 2 ? (i == 0 ? -Offset : Offset) : 0f, Dy = i < 2 ? 0f : (i == 2 ? -Offset : Offset);
			GUI.Label(new Rect(avh.x + Dx, avh.y + Dy, avh.width, avh.height), Str, OutlineStyle);
		}
		GUI.Label(avh, Str, Style);
	}

	internal static string Bold(string Str)
	{
		return "<b>" + Str + "</b>";
	}

	internal static string Italic(string Str)
	{
		return "<i>" + Str + "</i>";
	}

	// In the highlight colour (att).
	internal static string ColorTag(string Str)
	{
		return ColorTag(Str, ToHex(att));
	}

	// Green for a gain, red for a loss.
	internal static string ColorTag(string Str, bool Good)
	{
		return ColorTag(Str, Good ? "40ff40" : "ff4040");
	}

	internal static string ColorTag(string Str, string Color)
	{
		// Color is a hex RGB code without "#", e.g. "ffffff".
		return "<color=#" + Color + ">" + Str + "</color>";
	}

	static string ToHex(Color Col)
	{
		return ((int)(Col.r * 255f)).ToString("x2") + ((int)(Col.g * 255f)).ToString("x2") + ((int)(Col.b * 255f)).ToString("x2");
	}

	internal static Color GetColor(float R, float G, float B, float A)
	{
		return new Color(R, G, B, A);
	}

	//----------------------------------------------------------------------- drawing
	internal static void DrawTexture(Rect Zone, Texture Tex)
	{
		GUI.DrawTexture(AutoGetLocal(Zone), Tex);
	}

	internal static void DrawTexture(Rect Zone, q Icon, r State)
	{
		DrawTexture(Zone, GetTexture(Icon, State));
	}

	// The style's background stretched by its border (nine cells); drawn as a label, which takes no control id (pages
	// draw it in the repaint pass only).
	internal static void Draw9Cell(Rect Zone, GUIStyle Style)
	{
		GUI.Label(AutoGetLocal(Zone), string.Empty, Style);
	}

	internal static void DrawLine(Vector2 From, Vector2 To, Color Col, float Width)
	{
		Vector2 A = AutoGetLocal(From), Dir = AutoGetLocal(To) - A;
		Matrix4x4 Matrix = GUI.matrix;
		Color OldColor = GUI.color;
		GUI.color = Col;
		GUIUtility.RotateAroundPivot(Mathf.Atan2(Dir.y, Dir.x) * Mathf.Rad2Deg, A);
		float W = Width * m_Frame.Scale;
		GUI.DrawTexture(new Rect(A.x, A.y - W * 0.5f, Mathf.Sqrt(Dir.sqrMagnitude), W), GetTexture(q.aO, r.A));
		GUI.matrix = Matrix;
		GUI.color = OldColor;
	}

	//----------------------------------------------------------------------- widgets
	// The engine's button in the skin, with the text size of SetFontSize.
	internal static bool Button(Rect Zone, string Str)
	{
		ApplyFont(GUI.skin.button);
		// The left button presses; a right click is left to the page (clearing a key binding, going back).
		return GUI.Button(AutoGetLocal(Zone), Str) && Event.current.button == 0;
	}

	internal static bool Button(Rect Zone, global::c.b TextCode)
	{
		return Button(Zone, CMenuSys.GetText(TextCode));
	}

	internal static bool ButtonGT(Rect Zone, string TextCode)
	{
		return Button(Zone, CMenuSys.GetText(TextCode, true));
	}

	// The engine's toggle; p3 is the text code of its tooltip.
	internal static bool Toggle(Rect Zone, bool Value, string Str, string p3 = null)
	{
		ApplyFont(GUI.skin.toggle);
		Value = GUI.Toggle(AutoGetLocal(Zone), Value, Str);
		if (p3 != null && IsMouseIn(Zone)) {
			SetToolTip(CMenuSys.GetText(p3, true));
		}
		return Value;
	}

	internal static bool Toggle(Rect Zone, bool Value, global::c.b TextCode)
	{
		return Toggle(Zone, Value, CMenuSys.GetText(TextCode));
	}

	internal static bool ToggleGT(Rect Zone, bool Value, string TextCode)
	{
		return Toggle(Zone, Value, CMenuSys.GetText(TextCode, true));
	}

	// An icon of Size at Pos (its corner); true when the left button is released on it.
	internal static bool Icon(q Icon, Vector2 Pos, float Size, string TipCode = null)
	{
		return CGui.Icon(Icon, new Rect(Pos.x, Pos.y, Size, Size), TipCode);
	}

	internal static bool Icon(q Icon, Rect Zone, string TipCode)
	{
		bool Hovered = IsMouseIn(Zone);
		DrawTexture(Zone, Icon, Hovered ? (CInput.B ? r.B : r.a) : r.A);
		if (Hovered && TipCode != null) {
			SetToolTip(CMenuSys.GetText(TipCode, true), global::b.p.B);
		}
		return Hovered && CInput.a && Event.current.type == EventType.Repaint;
	}

	// < Str >: the arrows step Value between Min and Max; with HasDefault, a click on Str gives Default.
	internal static int ArrowButton(string Str, Rect Zone, int Value, int Min, int Max, bool HasDefault, int Default)
	{
		if (ArrowButton(Str, Zone, ref Value, Min, Max, HasDefault)) {
			Value = Default;
		}
		return Value;
	}

	// The same, then below it (Zone moves down) the list of the values (p5 high each) that a click
	// on Str opens and closes (ListOpen); a click on an entry takes its index. p6 and p7: HasDefault
	// and Default, for a Str without a list.
	internal static int ArrowButton(string Str, ref Rect Zone, int Value, int Min, int Max, float p5, bool p6, int p7, string[] List, ref bool ListOpen)
	{
		if (ArrowButton(Str, Zone, ref Value, Min, Max, p6 || List != null)) {
			if (List != null) {
				ListOpen = !ListOpen;
			}
			else {
				Value = p7;
			}
		}
		Zone.y += Zone.height + 5f;
		if (List != null && ListOpen) {
			Rect Item = new Rect(Zone.x, Zone.y, Zone.width, p5);
			for (int i = 0; i < List.Length; i++) {
				if (Button(Item, List[i])) {
					Value = i;
					ListOpen = false;
				}
				Item.y += p5;
			}
			Zone.y = Item.y + 5f;
		}
		return Value;
	}

	// Draws < Str > and steps Value; Str is a button when StrClicks, and the result says it was clicked.
	static bool ArrowButton(string Str, Rect Zone, ref int Value, int Min, int Max, bool StrClicks)
	{
		Rect Left = new Rect(Zone.x, Zone.y, Zone.height, Zone.height);
		Rect Right = new Rect(Zone.xMax - Zone.height, Zone.y, Zone.height, Zone.height);
		Rect Label = new Rect(Left.xMax, Zone.y, Zone.width - Zone.height * 2f, Zone.height);
		if (Button(Left, "<") && Value > Min) {
			Value--;
		}
		if (Button(Right, ">") && Value < Max) {
			Value++;
		}
		if (StrClicks) {
			return Button(Label, Str);
		}
		Text(Str, Label, true, S.A, S.A, null, 5f);
		return false;
	}

	// Str above a bar of Value between Min and Max (dragged, or stepped by its arrows); with
	// HasDefault, a click on Str gives Default. Zone moves down.
	internal static int ArrowBarButton(ref Rect Zone, string Str, int Value, int Min, int Max, bool HasDefault, int Default)
	{
		Rect Label = new Rect(Zone.x, Zone.y, Zone.width, Zone.height * 0.5f);
		Rect Bar = new Rect(Zone.x, Label.yMax, Zone.width, Zone.height * 0.5f);
		if (HasDefault) {
			if (Button(Label, Str)) {
				Value = Default;
			}
		}
		else {
			Text(Str, Label, true, S.A, S.A, null, 5f);
		}
		Rect Left = new Rect(Bar.x, Bar.y, Bar.height, Bar.height);
		Rect Right = new Rect(Bar.xMax - Bar.height, Bar.y, Bar.height, Bar.height);
		Rect Slider = new Rect(Left.xMax, Bar.y, Bar.width - Bar.height * 2f, Bar.height);
		if (Button(Left, "<")) {
			Value = Mathf.Max(Min, Value - 1);
		}
		if (Button(Right, ">")) {
			Value = Mathf.Min(Max, Value + 1);
		}
		bool Changed = GUI.changed;
		GUI.changed = false;
		float Slid = GUI.HorizontalSlider(AutoGetLocal(Slider), Value, Min, Max);
		if (GUI.changed) {
			Value = Mathf.RoundToInt(Slid);
		}
		GUI.changed |= Changed;
		Zone.y += Zone.height + 5f;
		return Value;
	}

	// A bar showing Visible of the lines Min to Max from Value; the wheel over it and the p5 wide
	// zone at its right scrolls p6 lines a notch.
	internal static float VerticalScrollbar(Rect Zone, int Value, int Visible, float Min, int Max, float p5, float p6)
	{
		float Last = Mathf.Max(Min, Max - Visible);
		float NewValue = Value;
		bool Changed = GUI.changed;
		GUI.changed = false;
		float Slid = GUI.VerticalSlider(AutoGetLocal(Zone), Value, Min, Last);
		if (GUI.changed) {
			NewValue = Slid;
		}
		GUI.changed |= Changed;
		Event Ev = Event.current;
		Rect Wheel = Zone;
		Wheel.width += p5;
		if (Ev.type == EventType.ScrollWheel && IsMouseIn(Wheel)) {
			NewValue += Ev.delta.y > 0f ? p6 : -p6;
			Ev.Use();
		}
		return Mathf.Clamp(NewValue, Min, Last);
	}

	internal static void WaitingButton(Rect Zone)
	{
		CMenuManager.WaitingButton(Zone);
	}

	//----------------------------------------------------------------------- tooltips and warnings
	// The tooltip drawn at the mouse at the end of the frame, at the user's scale of the panel that
	// set it; a tooltip of the GUI puts the mouse on the GUI; p3 drops the sub-tooltip.
	internal static void SetToolTip(string Tip, global::b.p Font = global::b.p.a, bool ForGui = true, bool p3 = false)
	{
		auc = Tip;
		m_TipFont = Font;
		m_TipScale = m_UserScale;
		if (ForGui) {
			MouseIsOnGui();
		}
		if (p3) {
			m_SubTooltip = null;
			m_SubObject = null;
		}
	}

	// The tooltip of an entity of the dungeon (a mob or an item); none for null.
	internal static void SetToolTip(CEntity Entity)
	{
		if (Entity is CMob) {
			CGame.Get().SetToolTip((CMob)Entity);
		}
		else if (Entity is CItem) {
			CGame.Get().SetToolTip((CItem)Entity, false, 0, false);
		}
	}

	// Drawn beside the tooltip: Draw(corner, Item) (an item compared with the gear worn).
	internal static void SetSubTooltip(D Draw, CItem Item)
	{
		m_SubTooltip = Draw;
		m_SubObject = Item;
	}

	internal static void ClearToolTip()
	{
		auc = null;
		m_SubTooltip = null;
		m_SubObject = null;
	}

	// A box holding Tip, aligned at (X, Y) of the frame, at least p3 high, kept on the screen;
	// drawn if Draw. Returns its rect in the frame.
	internal static Rect DrawTooltip(string Tip, float X, float Y, float p3, S HAlign, S VAlign, bool Draw)
	{
		SetFontSize(TipFontSize, m_TipFont);
		GUIStyle Style = PlaceText(Tip, X, Y, HAlign, VAlign, true, TipBorder, TipMaxWidth);
		Rect Zone = avh;
		float MinHeight = p3 * m_Frame.Scale;
		if (Zone.height < MinHeight) {
			Zone.y -= VAlign == S.a ? 0f : (VAlign == S.B ? MinHeight - Zone.height : (MinHeight - Zone.height) * 0.5f);
			Zone.height = MinHeight;
		}
		Zone.x = Mathf.Max(0f, Mathf.Min(Zone.x, Screen.width - Zone.width));
		Zone.y = Mathf.Max(0f, Mathf.Min(Zone.y, Screen.height - Zone.height));
		if (Draw) {
			GUI.Box(Zone, string.Empty, ath);
			float Border = TipBorder * m_Frame.Scale;
			GUI.Label(new Rect(Zone.x + Border, Zone.y + Border, Zone.width - Border * 2f, Zone.height - Border * 2f), Tip, Style);
		}
		return AutoGetVirtualRect(Zone);
	}

	// The pending tooltip beside the mouse, on the side with room, and its sub-tooltip left of it.
	static void DrawPendingTooltip()
	{
		if (auc != null) {
			SetRelativeGuiMatrix(Vector2.zero, m_TipScale);
			bool Right = aur.x > 512f, Low = aur.y > 384f;
			float X = avj.x + (Right ? -10f : 20f), Y = avj.y + (Low ? -10f : 20f);
			Rect Zone = DrawTooltip(auc, X, Y, 0f, Right ? S.B : S.a, Low ? S.B : S.a, true);
			if (m_SubTooltip != null) {
				m_SubTooltip(new Vector2(Zone.x, Zone.yMax), m_SubObject);
			}
			ResetMatrix();
		}
		ClearToolTip();
	}

	// A warning shown for a few seconds over the dungeon.
	internal static void SetWarning(string Str)
	{
		m_Warning = Str;
		m_WarningStart = Time.realtimeSinceStartup;
	}

	static void DrawWarning()
	{
		if (m_Warning == null) {
			return;
		}
		if (Time.realtimeSinceStartup > m_WarningStart + WarningTime) {
			m_Warning = null;
			return;
		}
		Color OldColor = GUI.color;
		GUI.color = new Color(1f, 0.3f, 0.2f, 1f);
		SetFontSize(20f, global::b.p.b);
		Text(m_Warning, 512f, 200f, S.A, S.A, true);
		SetFontSize();
		GUI.color = OldColor;
	}
}
