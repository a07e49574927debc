using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

// Jobs from the program's start, as a player types them: the automap and its notes,
// the HUD panels and the toon selection, the dialogs and the credits, the chat log.
public class HudJobsTests : IDisposable
{
	readonly string m_Home = Path.Combine(Path.GetTempPath(), "hud-test-" + Guid.NewGuid().ToString("N"));

	public HudJobsTests()
	{
		StartProgram();
	}

	// The program's start: its scenes, the registration page, then "Back" to the main menu. The
	// game's settings and static tables (the chat log among them) are made again, as in a new process.
	void StartProgram()
	{
		// The menus live as long as the process: the ones a former test left open are closed.
		if (CGame.akf != null && CGame.akf.Active()) CGame.akf.MenuExit();
		CGame.ajd = null;
		// The default keys, the shipped dungeon and no save to load, as a new process has them,
		// whatever a former test left.
		CInput.InitKeys(null);
		CGameState.B = "Guardians";
		CGameState.arv = -1;
		CGameState.m_SaveName = null;
		Host.Reset();
		HostInput.Reset();
		Host.SetScreenSize(1024, 768);
		Directory.CreateDirectory(m_Home);
		CTooFile.m_BasePath = m_Home;
		CTooFile.m_DataPath = StartProcess.DataFolder();
		CGame.AutoMapping = false;
		Scenes.Register();
		Host.LoadScene(Scenes.Menu);
		Host.RunFrames(5);
		// Without a licence the registration page is over the main menu.
		ClickText("Back");
	}

	public void Dispose()
	{
		CGame.AutoMapping = false;
		if (CGame.akf != null && CGame.akf.Active()) CGame.akf.MenuExit();
		CInput.InitKeys(null);
		HostInput.Reset();
		if (Directory.Exists(m_Home)) Directory.Delete(m_Home, true);
	}

	static DrawCall Drawn(string text)
	{
		return HostInput.LastFrame.LastOrDefault(d => d.Text == text);
	}

	static DrawCall Icon(string texture)
	{
		return HostInput.LastFrame.LastOrDefault(d => d.Texture == texture);
	}

	static string Screen()
	{
		return HostInput.FormatLastFrame();
	}

	// As the start's "click" (the press and the release each in a frame of their own), and a frame
	// more to draw what the click changed.
	static void Click(float x, float y, int button = 0)
	{
		HostInput.MouseMove(x, y);
		HostInput.MouseDown(button);
		Host.Frame();
		HostInput.MouseUp(button);
		Host.RunFrames(2);
	}

	static void Click(DrawCall shown, int button = 0)
	{
		Assert.True(shown != null, "not on the screen:\n" + Screen());
		Click(shown.Rect.center.x, shown.Rect.center.y, button);
	}

	static void ClickText(string text)
	{
		DrawCall shown = Drawn(text);
		Assert.True(shown != null, "\"" + text + "\" is not on the screen:\n" + Screen());
		Click(shown);
	}

	static void Key(KeyCode key, int Frames = 1)
	{
		HostInput.KeyDown(key);
		Host.Frame();
		HostInput.KeyUp(key);
		Host.RunFrames(Frames);
	}

	// Start Game, Normal, Default party: the party stands at the hall's west end, facing east.
	CGame StartGame()
	{
		ClickText("Start Game");
		ClickText("Normal");
		Host.RunFrames(30);
		ClickText("Default party");
		Host.RunFrames(30);
		return CGame.Get();
	}

	// The map shows the cells walked ([Game] AutoMapping on); a note is added in the second
	// colour and typed, dragged by its pin, edited, deleted by a right-click;
	// once the party has seen level 2, the wheel shows its map.
	[Fact]
	public void TheMapShowsTheWalkedCellsAndItsNotesAreAddedMovedEditedAndDeleted()
	{
		CGame Game = StartGame();
		CGame.AutoMapping = true;
		Key(KeyCode.W, 40);
		Key(KeyCode.M, 5);
		Assert.NotNull(Icon("MapBg"));
		Assert.Equal(2, HostInput.LastFrame.Count(d => d.Texture == "MapCell"));
		Assert.NotNull(Icon("MapParty"));
		CLevel Level = Game.akp.GetLevel(0);

		Click(760, 38);
		Click(300, 500);
		HostInput.TypeText("Lever here");
		Host.Frame();
		Key(KeyCode.Return, 3);
		CLevel.z Note = Level.azj.A as CLevel.z;
		Assert.Equal("Lever here", Note.A);
		Assert.Equal(1f, Note.bed.g); // the second swatch: green
		Assert.NotNull(Drawn("Lever here"));

		HostInput.MouseMove(300, 496);
		HostInput.MouseDown(0);
		Host.Frame();
		HostInput.MouseMove(450, 450);
		Host.Frame();
		HostInput.MouseMove(600, 400);
		Host.Frame();
		HostInput.MouseUp(0);
		Host.RunFrames(2);
		// The pin (its point three quarters down) stands where it was dropped.
		Rect Pin = HostInput.LastFrame.Last(d => d.Texture != null && d.Texture.StartsWith("Ornament")).Rect;
		Assert.Equal(600f, Pin.center.x, 0);
		Assert.Equal(400f, Pin.y + Pin.height * 0.75f, 0);

		Click(640, 403);
		Assert.Contains(HostInput.LastFrame, d => d.Kind == "TextField" && d.Text == "Lever here");
		HostInput.TypeText("!");
		Host.Frame();
		Key(KeyCode.Return, 2);
		Assert.Equal("Lever here!", Note.A);

		Click(600, 400, 1);
		Assert.Null(Level.azj.A);
		Assert.NotNull(Icon("MapBg"));

		Game.ako.B = 1; // the deepest level seen, as after the fall down the pit
		HostInput.Scroll(-1);
		Host.RunFrames(2);
		Assert.NotNull(Drawn("<b>Level 2</b>"));
	}

	// An icon of the bar over the party, in any of its states (Over, Down...).
	static DrawCall BarIcon(string Name)
	{
		return HostInput.LastFrame.LastOrDefault(d => d.Texture != null && d.Texture.StartsWith(Name) && d.Rect.y > 600);
	}

	bool PanelShown(string Background)
	{
		return Icon(Background) != null;
	}

	// Each panel opens by its key and the same key shuts it; the icons open them, the close icon
	// shuts them; the menu key shuts a panel, then opens the game menu; toons are selected by key and
	// by portrait, and a right-click on the select-all icon locks the selection.
	[Fact]
	public void PanelsOpenAndCloseByKeyAndIconAndToonsAreSelected()
	{
		CGame Game = StartGame();
		Key(KeyCode.C, 3);
		Assert.True(PanelShown("InventoryBg"), Screen());
		Key(KeyCode.C, 3);
		Assert.False(PanelShown("InventoryBg"));
		Key(KeyCode.T, 3);
		Assert.NotNull(Icon("TalentReroll"));
		Key(KeyCode.L, 3);
		Assert.True(PanelShown("ChatLogBg"));
		Assert.Null(Icon("TalentReroll"));
		Key(KeyCode.M, 3);
		Assert.True(PanelShown("MapBg"));
		Key(KeyCode.M, 3);
		Key(KeyCode.C, 3);
		Assert.True(PanelShown("InventoryBg"));
		Key(KeyCode.M, 3);
		Key(KeyCode.Escape, 3);
		Assert.False(PanelShown("MapBg"));
		Assert.False(CGame.akf.Active());

		// The panel icon (showing the last panel, the map) opens it again; then the bar holds an
		// icon a panel.
		Click(Icon("Map"));
		Assert.True(PanelShown("MapBg"));
		Click(BarIcon("CharacterSheet"));
		Assert.True(PanelShown("InventoryBg"));
		Click(BarIcon("ChatLog"));
		Assert.True(PanelShown("ChatLogBg"));
		Click(BarIcon("Close"));
		Assert.False(PanelShown("ChatLogBg"));
		Key(KeyCode.Escape, 3);
		Assert.NotNull(Drawn("<b>Game Menu</b>"));
		Key(KeyCode.Escape, 3);
		Assert.Null(Drawn("<b>Game Menu</b>"));

		CToon[] Toons = Game.ako.bvt;
		Key(KeyCode.F2, 2);
		Assert.Equal(new[] { false, true, false, false }, Toons.Select(t => t.cid));
		Click(384, 746); // the third toon's portrait
		Assert.Equal(new[] { false, false, true, false }, Toons.Select(t => t.cid));
		Click(Icon("SelectAll"), 1);
		Key(KeyCode.F1, 2);
		Assert.Equal(new[] { false, false, true, false }, Toons.Select(t => t.cid));
	}

	// From the start, to the hall's dialog field: a step east, the button on the south wall, a step
	// on (the door it opened); the dialog starts once the party stands still.
	CGame WalkToTheDialogField()
	{
		CGame Game = StartGame();
		Key(KeyCode.W, 40);
		Key(KeyCode.E, 40);
		Click(512, 400);
		Key(KeyCode.Q, 40);
		Key(KeyCode.W, 60);
		return Game;
	}

	// The dialog field starts the shipped dialog data/Dialog/Guardians-Hall.txt; a click brings
	// its second line, the last click ends it. The same click-through is in the chat log, also
	// after the game is saved and loaded again in a new start.
	[Fact]
	public void TheDialogFieldsDialogAdvancesByClickAndItsLinesAreInTheChatLogAfterALoad()
	{
		CGame Game = WalkToTheDialogField();
		Assert.True(Game.akq.IsDialogRunning());
		Assert.NotNull(Drawn("The air is cold, and something stirs far below."));
		Assert.NotNull(Drawn("Skip"));
		Click(512, 300);
		Assert.NotNull(Drawn("A lever, a door, a plate: this hall was made to be opened."));
		Click(512, 300);
		Assert.False(Game.akq.IsDialogRunning());

		Key(KeyCode.F5, 10);
		StartProgram();
		Assert.Null(CStory.ChatLog.First);
		ClickText("Load Game");
		Click(HostInput.LastFrame.First(d => d.Text != null && d.Text.Contains("Quick (")));
		Host.RunFrames(60);
		Key(KeyCode.L, 3);
		Assert.True(PanelShown("ChatLogBg"));
		Click(HostInput.LastFrame.Last(d => d.Text != null && d.Text.EndsWith("--\nThe air is cold, and something stirs far below.")));
		Assert.NotNull(Drawn("The air is cold, and something stirs far below."));
		Assert.NotNull(Drawn("A lever, a door, a plate: this hall was made to be opened."));
	}

	// A choice, one of whose options is typed: the user's Dialog folder holds the hall's dialog;
	// the typed name is read back by the line the choice jumps to.
	[Fact]
	public void AChoiceTakesATypedAnswer()
	{
		Directory.CreateDirectory(Path.Combine(m_Home, "Dialog"));
		File.WriteAllText(Path.Combine(m_Home, "Dialog", "Guardians-Hall.txt"),
			"P Where now?\nChoiceStart\ndown Down to the cellar.\nname #Input#\nChoiceEnd\n:down\nP Down we go.\nEnd\n:name\nP {Intern.Choice}, then.\nEnd\n");
		CGame Game = WalkToTheDialogField();
		Click(512, 300);
		Assert.NotNull(Drawn("Down to the cellar."));
		DrawCall Field = HostInput.LastFrame.Single(d => d.Kind == "TextField");
		Click(Field);
		HostInput.TypeText("Bran");
		Host.Frame();
		ClickText("Ok");
		Assert.NotNull(Drawn("Bran, then."));
	}

	// "Credits" on the main menu rolls data/Dialog/Credits.txt; the menu key skips to its end,
	// which opens the main menu again.
	[Fact]
	public void TheCreditsRollAndTheMenuKeySkipsThemBackToTheMainMenu()
	{
		ClickText("Credits");
		Host.RunFrames(400);
		Assert.NotNull(Drawn("Thank you for playing"));
		Assert.Null(Drawn("Start Game"));
		Key(KeyCode.Escape, 3);
		Assert.NotNull(Drawn("Start Game"));
		Assert.Null(Drawn("Thank you for playing"));
	}

	// JumpIf on a script variable not set yet, compared with 0, does not stop the dialog: an
	// unset variable is not the number 0, so the next line shows.
	[Fact]
	public void AScriptTestsAVariableNotSetYet()
	{
		Directory.CreateDirectory(Path.Combine(m_Home, "Dialog"));
		File.WriteAllText(Path.Combine(m_Home, "Dialog", "Guardians-Hall.txt"), "JumpIf zero Quest.Done 0\nP Not zero.\nEnd\n:zero\nP Zero.\nEnd\n");
		WalkToTheDialogField();
		Assert.NotNull(Drawn("Not zero."));
	}

	// SetValue sets the script variable it names, which the next line shows.
	[Fact]
	public void AScriptSetsAVariable()
	{
		Directory.CreateDirectory(Path.Combine(m_Home, "Dialog"));
		File.WriteAllText(Path.Combine(m_Home, "Dialog", "Guardians-Hall.txt"), "SetValue Quest.Count 2\nP Count {Quest.Count}.\nEnd\n");
		WalkToTheDialogField();
		Assert.NotNull(Drawn("Count 2."));
	}

	// A variable tag after a one-letter talker takes that talker's gender: the player (Aldric)
	// speaks of the fourth member (Dara) with the female variant of "SexGender".
	[Fact]
	public void AVariableTagTakesTheGenderOfItsOneLetterTalker()
	{
		Directory.CreateDirectory(Path.Combine(m_Home, "Dialog"));
		File.WriteAllText(Path.Combine(m_Home, "Dialog", "Guardians-Hall.txt"), "P She is {G:>SexGender}.\nEnd\n");
		WalkToTheDialogField();
		Assert.NotNull(Drawn("She is female."));
	}
}
