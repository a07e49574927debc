using System;
using UnityEngine;

/// <summary>
/// The immediate-mode GUI layer over UnityEngine.GUI. The game draws in a 1024x768 virtual screen
/// that these helpers scale to the real one. The component sits on the camera object of each scene
/// (CGame.cs:746 reads m_MenuMode from it); atg is that instance.
/// </summary>
class CGui : MonoBehaviour
{
	// Icon and panel textures, obtained with GetTexture(q, r). The values are the obfuscator's order
	// (A=0, a=1, B=2, ... z=51, aA=52, aa=53 ...): CGame.4.cs indexes CParty.bvr with d=7 and E=8.
	internal enum q : int
	{
		A = 0, a = 1, b = 3, d = 7, E = 8, e = 9, F = 10, f = 11, G = 12, g = 13, H = 14, h = 15,
		I = 16, i = 17, J = 18, j = 19, K = 20, k = 21, L = 22, l = 23, M = 24, m = 25, N = 26, n = 27,
		O = 28, P = 30, p = 31, Q = 32, q = 33, R = 34, r = 35, S = 36, s = 37, T = 38, t = 39,
		U = 40, u = 41, V = 42, v = 43, W = 44, w = 45, X = 46, x = 47, Y = 48, y = 49, Z = 50, z = 51,
		aA = 52, aa = 53, aB = 54, ab = 55, aC = 56, ac = 57, aD = 58, ad = 59, aE = 60, ae = 61,
		aF = 62, af = 63, aG = 64, ag = 65, aH = 66, ah = 67, aI = 68, ai = 69, aj = 71, ak = 73,
		aL = 74, al = 75, aM = 76, am = 77, aN = 78, an = 79, aO = 80, ao = 81, aP = 82, ap = 83,
		aQ = 84, ar = 87, aS = 88,
	}

	// State of a texture: A normal, a and b hovered, B pressed, C active; k and m are variants.
	internal enum r : int
	{
		A = 0, a = 1, B = 2, b = 3, C = 4, k = 21, m = 25,
	}

	// Text alignment: A centre, a left (top), B right (bottom); CMapEditor.2.cs names it EAlign.
	internal enum S : int
	{
		A = 0, a = 1, B = 2,
	}

	// The same alignment under the names of CMapEditor.2.cs, with S's values.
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
	// Read by the obfuscated callers; the same flag as m_MenuMode (see CGame.2.cs:228, CMenuManager.cs:1482).
	internal bool ate {
		get { return m_MenuMode; }
		set { m_MenuMode = value; }
	}

	// Camera controller of the scene's camera.
	internal static CCamera atf;
	internal static GUISkin atb;
	internal static GUISkin sdef;
	internal static GUIStyle ath;
	internal static GUIStyle ati;
	internal static GUIStyle atj;
	internal static GUIStyle atk;
	internal static bool atr;
	internal static bool ats;
	internal static Color att;
	internal static Color atu;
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
	internal static float h;
	internal static Matrix4x4 auo;
	// Mouse position in the virtual screen (aur) and in the frame of SetRelativeGuiMatrix (avj);
	// aus and avi: where the button went down, in the same two frames.
	internal static Vector2 aur;
	internal static Vector2 aus;
	internal static Vector2 avi;
	internal static Vector2 avj;
	internal static double aut;
	internal static double avo;
	internal static R aux;
	internal static Rect avh;
	internal static GUIContent avn;

	// The names CMapEditor.2.cs gives to atf, aun and aur.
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

	//----------------------------------------------------------------------- setup
	internal static void StaticInit()
	{
		throw new NotImplementedException();
	}

	internal static void ComputeContext()
	{
		throw new NotImplementedException();
	}

	internal static void SetContext()
	{
		throw new NotImplementedException();
	}

	internal static void SetUserScale(float Scale)
	{
		throw new NotImplementedException();
	}

	internal static Texture2D LoadTexture(string Path, bool p1)
	{
		throw new NotImplementedException();
	}

	internal static Texture GetSilouhette(string Name, bool p1, bool p2)
	{
		throw new NotImplementedException();
	}

	internal static Texture GetTexture(q Icon)
	{
		throw new NotImplementedException();
	}

	internal static Texture2D GetTexture(q Icon, r State)
	{
		throw new NotImplementedException();
	}

	internal static string GetWaitingDot()
	{
		throw new NotImplementedException();
	}

	internal static void Set(GUITexture Tex, Rect Zone)
	{
		throw new NotImplementedException();
	}

	//----------------------------------------------------------------------- virtual screen
	internal static Rect AutoGet(Rect Zone)
	{
		throw new NotImplementedException();
	}

	internal static Vector2 AutoGet(Vector2 Pos)
	{
		throw new NotImplementedException();
	}

	internal static Rect AutoGetLocal(Rect Zone)
	{
		throw new NotImplementedException();
	}

	internal static Vector2 AutoGetLocal(Vector2 Pos)
	{
		throw new NotImplementedException();
	}

	internal static Rect AutoGetVirtualRect(Rect Zone)
	{
		throw new NotImplementedException();
	}

	// The same conversion under the name CGame.10.cs:328 uses.
	internal static Rect GetAutoVirtualRect(Rect Zone)
	{
		return AutoGetVirtualRect(Zone);
	}

	internal static float GetAutoH(float H)
	{
		throw new NotImplementedException();
	}

	internal static float GetX(float X)
	{
		throw new NotImplementedException();
	}

	internal static float GetW(float W)
	{
		throw new NotImplementedException();
	}

	internal static float GetH(float H)
	{
		throw new NotImplementedException();
	}

	internal static float GetUnityScreenY(float Y)
	{
		throw new NotImplementedException();
	}

	internal static float GetVirtualX(float X)
	{
		throw new NotImplementedException();
	}

	internal static float GetVirtualW(float W)
	{
		throw new NotImplementedException();
	}

	internal static float GetVirtualH(float H)
	{
		throw new NotImplementedException();
	}

	internal static float GetVirtualH(GUIStyle Style, string Str, float Width)
	{
		throw new NotImplementedException();
	}

	internal static Rect GetFitRect(float X, float Y, float W, float H, float RefW, float RefH, ref Rect Zone)
	{
		throw new NotImplementedException();
	}

	internal static Rect AddBorder(Rect Zone, float Border, float p2 = 0f, float p3 = 0f)
	{
		throw new NotImplementedException();
	}

	internal static bool Intersect(Rect A, Rect B)
	{
		return A.xMin < B.xMax && B.xMin < A.xMax && A.yMin < B.yMax && B.yMin < A.yMax;
	}

	internal static void SetRelativeGuiMatrix(Vector2 Pos, float Scale)
	{
		throw new NotImplementedException();
	}

	internal static void SetRelativeGuiMatrix(Vector3 Pos, float Scale)
	{
		throw new NotImplementedException();
	}

	internal static void ResetMatrix()
	{
		throw new NotImplementedException();
	}

	internal static void RotateAroundPivot(float Angle, Vector2 Pivot)
	{
		throw new NotImplementedException();
	}

	internal static void BeginGroup(Rect Zone)
	{
		throw new NotImplementedException();
	}

	internal static void EndGroup()
	{
		throw new NotImplementedException();
	}

	internal static Vector2 BeginScrollView(Rect Zone, Vector2 Scroll, Rect View)
	{
		throw new NotImplementedException();
	}

	internal static void EndScrollView()
	{
		throw new NotImplementedException();
	}

	//----------------------------------------------------------------------- camera
	internal static Ray ScreenPointToRay(Vector3 Pos)
	{
		throw new NotImplementedException();
	}

	internal static Vector3 ScreenToWorldPoint(Vector3 Pos)
	{
		throw new NotImplementedException();
	}

	internal static Vector3 WorldToScreenPoint(Vector3 Pos)
	{
		throw new NotImplementedException();
	}

	//----------------------------------------------------------------------- mouse and keys
	internal static bool IsMouseIn(Rect Zone)
	{
		throw new NotImplementedException();
	}

	internal static bool IsMouseInTextZone()
	{
		throw new NotImplementedException();
	}

	internal static bool IsMouseOnGui()
	{
		throw new NotImplementedException();
	}

	internal static void MouseIsOnGui(object p0 = null)
	{
		throw new NotImplementedException();
	}

	internal static bool DeclareZone(Rect Zone, object p1 = null)
	{
		throw new NotImplementedException();
	}

	internal static void LockCursor(bool Lock)
	{
		throw new NotImplementedException();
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
	internal static void SetFontSize(float Size = 0f, global::b.p Font = global::b.p.b)
	{
		throw new NotImplementedException();
	}

	internal static Rect Text(string Str, float X, float Y, S HAlign = S.A, S VAlign = S.A, bool Shadow = true, bool p6 = false, float MaxWidth = 99999f, GUIStyle Style = null, float p9 = 5f)
	{
		throw new NotImplementedException();
	}

	internal static Rect Text(string Str, float X, float Y, EAlign HAlign, EAlign VAlign, bool Shadow, bool p6)
	{
		return Text(Str, X, Y, (S)HAlign, (S)VAlign, Shadow, p6);
	}

	internal static Rect Text(string Str, Rect Zone, bool Shadow = true, S HAlign = S.A, S VAlign = S.A, GUIStyle Style = null, float p6 = 5f)
	{
		throw new NotImplementedException();
	}

	internal static GUIStyle SetTextZone(string Str, float X, float Y, S HAlign, S VAlign, bool Shadow, float p6)
	{
		throw new NotImplementedException();
	}

	internal static void ShadowText(string Str, GUIStyle Style)
	{
		throw new NotImplementedException();
	}

	internal static void Outline(string Str, float X, float Y, Color Col, S HAlign, S VAlign)
	{
		throw new NotImplementedException();
	}

	internal static string Bold(string Str)
	{
		return "<b>" + Str + "</b>";
	}

	internal static string Italic(string Str)
	{
		return "<i>" + Str + "</i>";
	}

	internal static string ColorTag(string Str)
	{
		throw new NotImplementedException();
	}

	internal static string ColorTag(string Str, bool Good)
	{
		throw new NotImplementedException();
	}

	internal static string ColorTag(string Str, string Color)
	{
		// Color is a hex RGB code without "#", e.g. "ffffff".
		return "<color=#" + Color + ">" + Str + "</color>";
	}

	internal static Color GetColor(float R, float G, float B, float A)
	{
		return new Color(R, G, B, A);
	}

	//----------------------------------------------------------------------- drawing
	internal static void DrawTexture(Rect Zone, Texture Tex)
	{
		throw new NotImplementedException();
	}

	internal static void DrawTexture(Rect Zone, q Icon, r State)
	{
		throw new NotImplementedException();
	}

	internal static void Draw9Cell(Rect Zone, GUIStyle Style)
	{
		throw new NotImplementedException();
	}

	internal static void DrawLine(Vector2 From, Vector2 To, Color Col, float Width)
	{
		throw new NotImplementedException();
	}

	//----------------------------------------------------------------------- widgets
	internal static bool Button(Rect Zone, string Str)
	{
		throw new NotImplementedException();
	}

	internal static bool Button(Rect Zone, global::c.b TextCode)
	{
		throw new NotImplementedException();
	}

	internal static bool ButtonGT(Rect Zone, string TextCode)
	{
		throw new NotImplementedException();
	}

	internal static bool Toggle(Rect Zone, bool Value, string Str, string p3 = null)
	{
		throw new NotImplementedException();
	}

	internal static bool Toggle(Rect Zone, bool Value, global::c.b TextCode)
	{
		throw new NotImplementedException();
	}

	internal static bool ToggleGT(Rect Zone, bool Value, string TextCode)
	{
		throw new NotImplementedException();
	}

	internal static bool Icon(q Icon, Vector2 Pos, float Size, string TipCode = null)
	{
		throw new NotImplementedException();
	}

	internal static bool Icon(q Icon, Rect Zone, string TipCode)
	{
		throw new NotImplementedException();
	}

	internal static int ArrowButton(string Str, Rect Zone, int Value, int Min, int Max, bool HasDefault, int Default)
	{
		throw new NotImplementedException();
	}

	internal static int ArrowButton(string Str, ref Rect Zone, int Value, int Min, int Max, float p5, bool p6, int p7, string[] List, ref bool ListOpen)
	{
		throw new NotImplementedException();
	}

	internal static int ArrowBarButton(ref Rect Zone, string Str, int Value, int Min, int Max, bool HasDefault, int Default)
	{
		throw new NotImplementedException();
	}

	internal static float VerticalScrollbar(Rect Zone, int Value, int Visible, float Min, int Max, float p5, float p6)
	{
		throw new NotImplementedException();
	}

	internal static void WaitingButton(Rect Zone)
	{
		CMenuManager.WaitingButton(Zone);
	}

	//----------------------------------------------------------------------- tooltips and warnings
	internal static void SetToolTip(string Tip, global::b.p Font = global::b.p.a, bool ForGui = true, bool p3 = false)
	{
		throw new NotImplementedException();
	}

	internal static void SetToolTip(CEntity Entity)
	{
		throw new NotImplementedException();
	}

	internal static void SetSubTooltip(D Draw, CItem Item)
	{
		throw new NotImplementedException();
	}

	internal static void ClearToolTip()
	{
		throw new NotImplementedException();
	}

	internal static Rect DrawTooltip(string Tip, float X, float Y, float p3, S HAlign, S VAlign, bool Draw)
	{
		throw new NotImplementedException();
	}

	internal static void SetWarning(string Str)
	{
		throw new NotImplementedException();
	}
}
