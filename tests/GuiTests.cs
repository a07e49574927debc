using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

// The game's GUI on the engine's (CGui) and its keys and mouse (CInput), on a 16:9 screen.
public class GuiTests : IDisposable
{
	readonly string m_Home = Path.Combine(Path.GetTempPath(), "gui-test-" + Guid.NewGuid().ToString("N"));

	public GuiTests()
	{
		Host.Reset();
		HostInput.Reset();
		Host.SetScreenSize(1920, 1080);
		CGui.StaticInit();
		CInput.InitKeys(null);
	}

	public void Dispose()
	{
		Host.SetScreenSize(1024, 768);
		HostInput.Reset();
		if (Directory.Exists(m_Home)) Directory.Delete(m_Home, true);
	}

	// Draws what the test gives it each OnGUI, as the game's behaviours do.
	class GuiProbe : MonoBehaviour
	{
		internal Action Draw;
		void OnGUI() { CGui.SetContext(); Draw(); }
	}

	static GuiProbe NewProbe(Action Draw)
	{
		var go = new GameObject("Gui");
		go.AddComponent<CInput>();
		var probe = go.AddComponent<GuiProbe>();
		probe.Draw = Draw;
		Host.Frame();
		return probe;
	}

	// The program's start on the main menu: the menu scene of the start, the user's folder a temp one.
	void StartMainMenu()
	{
		Host.Reset();
		HostInput.Reset();
		Host.SetScreenSize(1024, 768);
		Directory.CreateDirectory(m_Home);
		CTooFile.m_BasePath = m_Home;
		CTooFile.m_DataPath = StartProcess.DataFolder();
		// A start of the program: the game's static setup (ini, menus, bindings) runs again.
		CGame.ajd = null;
		Scenes.Register();
		Host.LoadScene(Scenes.Menu);
		Host.RunFrames(5);
		// Without a licence the registration page is over the main menu.
		ClickText("Back");
	}

	static DrawCall Drawn(string text)
	{
		return HostInput.LastFrame.LastOrDefault(d => d.Text == text);
	}

	// Clicks the middle of what shows the text, and lets a frame go by.
	static void ClickText(string text)
	{
		DrawCall shown = Drawn(text);
		Assert.True(shown != null, "\"" + text + "\" is not on the screen:\n" + HostInput.FormatLastFrame());
		Click(shown.Rect.center.x, shown.Rect.center.y);
		Host.Frame();
	}

	static void Key(KeyCode key)
	{
		HostInput.KeyDown(key);
		Host.Frame();
		HostInput.KeyUp(key);
		Host.Frame();
	}

	static void AssertRect(Rect expected, Rect actual)
	{
		Assert.True(Math.Abs(expected.x - actual.x) < 0.01f && Math.Abs(expected.y - actual.y) < 0.01f
			&& Math.Abs(expected.width - actual.width) < 0.01f && Math.Abs(expected.height - actual.height) < 0.01f, "drawn at " + actual);
	}

	static void Click(float x, float y, int button = 0)
	{
		HostInput.MouseMove(x, y);
		HostInput.MouseDown(button);
		HostInput.MouseUp(button);
		Host.Frame();
	}

	// Menu pages: a button of the 1024x768 virtual screen answers a click on the screen where it is drawn, and nowhere else.
	[Fact]
	public void AButtonAnswersOnlyInsideItsRectScaledToTheScreen()
	{
		int clicks = 0;
		NewProbe(() => { if (CGui.Button(new Rect(100, 200, 200, 50), "Go")) clicks++; });

		// 1080/768 pixels a unit; the 1024 wide virtual screen is centred, 240 pixels from the left.
		DrawCall button = HostInput.LastFrame.Single(d => d.Kind == "Button");
		AssertRect(new Rect(380.625f, 281.25f, 281.25f, 70.3125f), button.Rect);
		Assert.Equal("Go", button.Text);

		Click(521, 316);
		Assert.Equal(1, clicks);
		// Inside the rect as given, outside it as drawn; then just past its right and bottom edges.
		Click(150, 225);
		Click(663, 316);
		Click(521, 352);
		Assert.Equal(1, clicks);
	}

	// What the HUD and the editor rest on: the edges of a screen wider or narrower than 4:3, and the mouse in the virtual screen.
	[Fact]
	public void TheVirtualScreenFitsWideAndNarrowScreens()
	{
		Vector2 mouse = default;
		NewProbe(() => mouse = CGui.aur);
		Assert.Equal(-170.667f, CGui.aun, 3);
		Assert.Equal(1194.667f, CGui.e, 3);
		Assert.Equal(240f, CGui.GetX(0f), 3);
		Assert.Equal(1080f - 281.25f, CGui.GetUnityScreenY(200f), 3);
		HostInput.MouseMove(0f, 1080f);
		Host.Frame();
		Assert.Equal(CGui.aun, mouse.x, 3);
		Assert.Equal(768f, mouse.y, 3);

		// 5:4: the width sets the scale and the virtual screen is centred in height.
		Host.SetScreenSize(1280, 1024);
		HostInput.MouseMove(640f, 512f);
		Host.Frame();
		Assert.Equal(0f, CGui.aun, 3);
		Assert.Equal(1024f, CGui.e, 3);
		Assert.Equal(512f, mouse.x, 3);
		Assert.Equal(384f, mouse.y, 3);
		Assert.Equal(1024f - 32f - 200f * 1.25f, CGui.GetUnityScreenY(200f), 3);
	}

	// HUD panels: in a panel's frame the icons answer a release of the left button on them, once a click.
	[Fact]
	public void APanelsIconAnswersAClickInItsFrameOnce()
	{
		int clicks = 0;
		Vector2 inFrame = default;
		NewProbe(() => {
			CGui.SetRelativeGuiMatrix(new Vector2(1019f, 5f), 0.5f);
			inFrame = CGui.avj;
			if (CGui.Icon(CGui.q.G, new Vector2(-120f, 0f), 60f, null)) clicks++;
			CGui.ResetMatrix();
		});
		DrawCall icon = HostInput.LastFrame.Single(d => d.Kind == "Texture");
		Assert.Equal("CharacterSheet", icon.Texture);
		// 1019 - 120 * 0.5 = 959 virtual, 240 + 959 * 1.40625 on the screen.
		AssertRect(new Rect(1588.594f, 7.031f, 42.188f, 42.188f), icon.Rect);

		Click(1600f, 20f);
		Assert.Equal(1, clicks);
		Assert.Equal(-120f + (1600f - 1588.594f) / 1.40625f / 0.5f, inFrame.x, 2);
		Click(1580f, 20f);
		Click(1600f, 20f, 1);
		Assert.Equal(1, clicks);
	}

	// Options: a bar's arrows step its value within its bounds, a click on its label gives the default, and the next bar goes below.
	[Fact]
	public void AnArrowBarStepsWithinItsBoundsAndItsLabelGivesTheDefault()
	{
		int value = 199;
		Rect next = default;
		NewProbe(() => {
			Rect zone = new Rect(400, 300, 200, 40);
			value = CGui.ArrowBarButton(ref zone, "Gamma", value, 0, 200, true, 100);
			next = zone;
		});
		Assert.Equal(345f, next.y);
		// Right arrow: the bar's lower half, its last 20 units.
		Vector2 right = new Vector2(240f + 590f * 1.40625f, (330f) * 1.40625f);
		Click(right.x, right.y);
		Assert.Equal(200, value);
		Click(right.x, right.y);
		Assert.Equal(200, value);
		Click(240f + 500f * 1.40625f, 310f * 1.40625f);
		Assert.Equal(100, value);
		Click(240f + 410f * 1.40625f, 330f * 1.40625f);
		Assert.Equal(99, value);
	}

	// Moving the party (ProcessCommand) reads each pair of actions as an axis: the first of the pair
	// positive, both held nothing.
	[Fact]
	public void AMovementPairGivesItsAxisItsSign()
	{
		HostInput.KeyDown(KeyCode.W);
		Host.Frame();
		Assert.Equal(1f, CInput.GetAxis(b.t.j, b.t.K));
		HostInput.KeyDown(KeyCode.DownArrow);
		Host.Frame();
		Assert.Equal(0f, CInput.GetAxis(b.t.j, b.t.K));
		HostInput.KeyUp(KeyCode.W);
		HostInput.KeyDown(KeyCode.Q);
		Host.Frame();
		Assert.Equal(-1f, CInput.GetAxis(b.t.j, b.t.K));
		Assert.Equal(1f, CInput.GetAxis(b.t.l, b.t.M));
	}

	// The modifiers: a binding answers with exactly its modifiers held; the raw state and a release ignore them.
	[Fact]
	public void ABindingAnswersOnlyWithItsModifiers()
	{
		// Slot 1 of the first member is 1, of the second Modifier1 + 1.
		HostInput.KeyDown(KeyCode.Alpha1);
		Host.Frame();
		Assert.True(CInput.GetKeyDown((b.t)28));
		Assert.False(CInput.GetKeyDown((b.t)38));
		Assert.True(CInput.IsKey(KeyCode.Alpha1, (b.t)28));

		HostInput.KeyDown(KeyCode.LeftShift);
		Host.Frame();
		Assert.False(CInput.GetKey((b.t)28));
		Assert.True(CInput.GetKey((b.t)38));
		Assert.True(CInput.GetKeyRaw((b.t)28));
		Assert.True(CInput.GetKey(b.t.A));
		Assert.True(CInput.IsModifier(KeyCode.RightShift));
		Assert.False(CInput.IsModifier(KeyCode.LeftAlt));
		Assert.Equal("LeftShift+LeftControl+???", CInput.AddModifierDesc("???", 3));

		HostInput.KeyUp(KeyCode.Alpha1);
		Host.Frame();
		Assert.True(CInput.GetKeyUp((b.t)28));
		Assert.True(CInput.GetKeyUp((b.t)38));
	}

	// The editor's keys repeat while held: at once, after 0.4 s, then every 0.08 s.
	[Fact]
	public void AHeldKeyRepeatsAfterADelay()
	{
		int repeats = 0;
		var go = new GameObject("Keys");
		go.AddComponent<CInput>();
		HostInput.KeyDown(KeyCode.PageUp);
		for (int i = 0; i < 36; i++)
		{
			Host.Frame();
			if (CInput.GetKeyReapeat(b.t.aK)) repeats++;
		}
		// 36 frames of 1/60 s: the press, then 0.4 s later, then twice 0.08 s apart.
		Assert.Equal(4, repeats);
	}

	// The main menu and its pages draw, and their buttons answer clicks.
	[Fact]
	public void TheMainMenuDrawsAndItsButtonsOpenItsPages()
	{
		StartMainMenu();
		Assert.Contains(HostInput.LastFrame, d => d.Texture == "Logo");
		Assert.NotNull(Drawn("Start Game"));
		ClickText("Options");
		Assert.NotNull(Drawn("<b>Options</b>"));
		ClickText("Video");
		Assert.NotNull(Drawn("<b>Video</b>"));
		Assert.NotNull(Drawn("Gamma: 1.00"));
		ClickText("Back");
		ClickText("Back");
		Assert.NotNull(Drawn("Start Game"));
		ClickText("Exit");
		Assert.True(Host.Quitting);
	}

	// The options pages change their values, and Dungeon.ini holds them once the game is left.
	[Fact]
	public void OptionsChangedOnTheirPagesAreInDungeonIniAfterQuitting()
	{
		StartMainMenu();
		ClickText("Options");
		ClickText("Video");
		DrawCall gamma = Drawn("Gamma: 1.00");
		DrawCall more = HostInput.LastFrame.Single(d => d.Text == ">" && Math.Abs(d.Rect.y - gamma.Rect.yMax) < 1f);
		Click(more.Rect.center.x, more.Rect.center.y);
		Host.Frame();
		Assert.NotNull(Drawn("Gamma: 1.01"));
		ClickText("Back");
		ClickText("Controls");
		ClickText("Invert mouse Y");
		Assert.True(CInput.d);
		Application.Quit();

		var ini = new CTooIni("Dungeon.ini", true);
		Assert.Equal(1.01f, ini.GetFloat("Video", "Gamma", 0f), 3);
		Assert.True(ini.GetBool("Controls", "InvertMouseY", false));
	}

	// A key is rebound on the Key Bindings page, swapped with the action that had it, saved in
	// Dungeon.ini and read back at the next start.
	[Fact]
	public void AKeyReboundOnItsPageSwapsWithItsOwnerAndIsReadBackAtTheNextStart()
	{
		StartMainMenu();
		ClickText("Options");
		ClickText("Controls");
		ClickText("Key Bindings");
		// Quick consumable 1 (R) takes F, the key of quick consumable 2.
		ClickText("R");
		Assert.NotNull(Drawn("???"));
		Key(KeyCode.F);
		Assert.Equal(KeyCode.F, CInput.awr[(int)b.t.b].A);
		Assert.Equal(KeyCode.R, CInput.awr[(int)b.t.C].A);
		Assert.Null(Drawn("???"));
		Application.Quit();

		CInput.InitKeys(null);
		StartMainMenu();
		Assert.Equal(KeyCode.F, CInput.awr[(int)b.t.b].A);
		Assert.Equal(KeyCode.R, CInput.awr[(int)b.t.C].A);
		HostInput.KeyDown(KeyCode.R);
		Host.Frame();
		Assert.True(CInput.GetKeyDown(b.t.C));
		Assert.False(CInput.GetKeyDown(b.t.b));
	}

	// In the game, the HUD panels open and close by their key and by the icons of the bottom bar,
	// and a member's key selects that member alone, then the whole party again.
	[Fact]
	public void HudPanelsOpenAndCloseByKeyAndIconAndMembersAreSelected()
	{
		StartMainMenu();
		ClickText("Start Game");
		ClickText("Normal");
		for (int i = 0; i < 100 && Drawn("Default party") == null; i++) Host.Frame();
		ClickText("Default party");
		Host.RunFrames(5);
		CGame game = CGame.Get();
		Assert.False(game.k);

		Key(KeyCode.C);
		Assert.True(game.k);
		Assert.Equal(CGame.a.A, game.akz);
		Assert.Contains(HostInput.LastFrame, d => d.Texture == "CharacterFrame");
		// With a panel open the bar shows every panel's icon and the close icon.
		DrawCall map = HostInput.LastFrame.Last(d => d.Texture == "Map");
		Click(map.Rect.center.x, map.Rect.center.y);
		Host.Frame();
		Assert.True(game.k);
		Assert.Equal(CGame.a.b, game.akz);
		DrawCall close = HostInput.LastFrame.Last(d => d.Texture == "Close");
		Click(close.Rect.center.x, close.Rect.center.y);
		Host.Frame();
		Assert.False(game.k);
		Key(KeyCode.L);
		Assert.True(game.k);
		Assert.Equal(CGame.a.B, game.akz);
		Key(KeyCode.L);
		Assert.False(game.k);

		Assert.Equal(4, game.ako.GetNbSelected());
		Key(KeyCode.F2);
		Assert.Equal(1, game.ako.GetNbSelected());
		Assert.True(game.ako.bvt[1].IsSelected());
		Key(KeyCode.F2);
		Assert.Equal(4, game.ako.GetNbSelected());
	}
}
