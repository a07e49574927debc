using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

// Options, key bindings, language, screenshot, registration and trial, data folder,
// developer mode; each run from the start (Start.dll in a process of its own: Dungeon.ini, the language and the
// licence state are read once a process), typed commands in, the printed screen, the log and the files out.
public class OptionsJobsTests : IDisposable
{
	readonly string m_Home = Path.Combine(Path.GetTempPath(), "options-test-" + Guid.NewGuid().ToString("N"));

	public OptionsJobsTests() { Directory.CreateDirectory(m_Home); }

	public void Dispose()
	{
		if (Directory.Exists(m_Home)) Directory.Delete(m_Home, true);
	}

	// The lines the start printed (console and log) while it ran the commands; the first one closes the Register page.
	string[] Run(string commands)
	{
		return StartProcess.Run(m_Home, "click 916 730\n" + commands + "quit\n");
	}

	string Ini { get { return File.ReadAllText(Path.Combine(m_Home, "Dungeon.ini")); } }

	static void AssertIniValue(string ini, string key, string value)
	{
		Assert.Matches("(?m)^" + key + "\\t*=\\t" + System.Text.RegularExpressions.Regex.Escape(value) + "\\r?$", ini);
	}

	// Video, Controls, GameOptions, Interface and Audio change their values, Dungeon.ini holds them after the
	// game is left, the next start shows them, and a page's "Default" resets its own.
	[Fact]
	public void OptionsAreSavedInTheIniReadAtTheNextStartAndDefaultResetsThem()
	{
		Run("click 512 654\n" +
			"click 512 309\nclick 512 431\nclick 512 571\nclick 916 730\n" +	// Video: V-Sync off, anti-aliasing on
			"click 512 394\nclick 625 267\nclick 512 450\nclick 916 730\n" +	// Controls: mouse sensitivity +, invert Y
			"click 512 479\nclick 651 267\nclick 916 730\n" +					// GameOptions: difficulty one step up
			"click 512 564\nclick 512 496\nclick 916 730\n" +					// Interface: damage log on
			"click 512 649\nclick 348 367\nclick 916 730\n" +					// Audio: music -1%
			"click 916 730\nclick 916 730\n");
		string ini = Ini;
		AssertIniValue(ini, "VSync", "0");
		AssertIniValue(ini, "Fsaa", "1");
		AssertIniValue(ini, "InvertMouseY", "1");
		Assert.Contains("MouseSensitivity=\t1.1", ini);
		AssertIniValue(ini, "Level", "3");
		AssertIniValue(ini, "DrawDpsLog", "1");
		Assert.Contains("MusicVol\t=\t0.98999", ini);

		string[] printed = Run("click 512 654\nclick 512 309\nscreen\nclick 916 730\nclick 512 649\nscreen\nclick 110 730\nscreen\nclick 916 730\nclick 916 730\nclick 916 730\n");
		Assert.Contains(printed, l => l.EndsWith("\"Vertical sync\" off"));
		Assert.Contains(printed, l => l.EndsWith("\"Anti-aliasing\" on"));
		int music = Array.FindIndex(printed, l => l.EndsWith("\"Music volume: 99%\""));
		int reset = Array.FindIndex(printed, l => l.EndsWith("\"Music volume: 100%\""));
		Assert.True(0 <= music && music < reset);
		AssertIniValue(Ini, "MusicVol", "1");
	}

	// A key given to an action that another action of its page had swaps the two; a right click clears a key
	// (the button is not pressed by it); "Default" after its confirmation gives the defaults back; saved and read back.
	[Fact]
	public void RebindSwapsClearsAndDefaultsAndTheIniKeepsThem()
	{
		string[] printed = Run("click 512 654\nclick 512 394\nclick 512 507\n" +
			"click 538 327\nscreen\nkey Q\n" +				// Quick consumable 1: R -> Q, Turn left had Q
			"move 538 403\nclick 538 403 1\nwait 1\n" +		// Character sheet cleared
			"click 512 730\nclick 538 251\ndown LeftControl\nkey Z\nup LeftControl\n" +	// Action bar: Ability 1 rank 1
			"click 916 730\nclick 916 730\nclick 916 730\nclick 916 730\n");
		Assert.Contains(printed, l => l.EndsWith("\"???\""));
		Assert.Contains(printed, l => l.EndsWith("\"Press the new key.\""));
		string ini = Ini;
		AssertIniValue(ini, "QuickConsumableA", "113 0 0 0");
		AssertIniValue(ini, "TurnLeft", "114 0 276 0");
		AssertIniValue(ini, "CharacterSheet", "0 0 0 0");
		AssertIniValue(ini, "Toon1Ability1", "122 2 0 0");

		printed = Run("click 512 654\nclick 512 394\nclick 512 507\nscreen\nclick 512 730\nscreen\n" +
			"click 110 730\nclick 617 730\nclick 916 730\nclick 916 730\nclick 916 730\nclick 916 730\n");
		int consumable = Array.FindIndex(printed, l => l.EndsWith("\"Quick consumable 1\""));
		Assert.EndsWith("\"Q\"", printed[consumable + 1]);
		int sheet = Array.FindIndex(printed, l => l.EndsWith("\"Character sheet\""));
		Assert.EndsWith("162,33", printed[sheet + 1]);
		Assert.Contains(printed, l => l.EndsWith("\"LeftControl+Z\""));
		ini = Ini;
		AssertIniValue(ini, "QuickConsumableA", "114 0 0 0");
		AssertIniValue(ini, "CharacterSheet", "99 0 0 0");
		AssertIniValue(ini, "Toon1Ability1", "49 0 0 0");
	}

	// The list holds the shipped languages; a choice changes the texts at once, [Menu] Lang keeps it and the next
	// start opens in it.
	[Fact]
	public void ChoosingALanguageChangesTheTextsAndTheNextStartKeepsIt()
	{
		string[] printed = Run("click 512 654\nclick 512 564\nclick 512 256\nscreen\nclick 512 356\nclick 916 730\nscreen\n" +
			"click 916 730\nclick 916 730\nclick 916 730\n");
		Assert.Contains(printed, l => l.EndsWith("\"Deutsch\""));
		Assert.Contains(printed, l => l.EndsWith("\"English\""));
		Assert.Contains(printed, l => l.EndsWith("\"Sprache\""));
		AssertIniValue(Ini, "Lang", "Deutsch");

		printed = Run("screen\n");
		Assert.Contains(printed, l => l.EndsWith("\"Spiel starten\""));
		Assert.DoesNotContain(printed, l => l.EndsWith("\"Start Game\""));
	}

	// The screenshot key writes the next numbered picture in the user's folder, a blank one of the screen's size,
	// and the game tells where.
	[Fact]
	public void TheScreenshotKeyWritesNumberedPicturesOfTheScreensSize()
	{
		string[] printed = Run("click 512 339\nclick 512 405\nwait 5\nclick 512 354\nwait 5\nkey F12\nwait 1\nscreen\nkey Print\nwait 1\n");
		string first = Path.Combine(m_Home, "Screenshot0001.png");
		Assert.Contains(printed, l => l.EndsWith("\"Screenshot: " + first + "\""));
		Assert.True(File.Exists(Path.Combine(m_Home, "Screenshot0002.png")));
		byte[] png = File.ReadAllBytes(first);
		Assert.Equal(new byte[] { 0, 0, 4, 0, 0, 0, 3, 0 }, png.Skip(16).Take(8).ToArray());
	}

	// With no key the game is a trial (Register page first, "Register" in GameOptions); an empty id can't be sent;
	// a request that no server answers ends on the warning; a locked save opens the Locked page and stays locked; no key file.
	[Fact]
	public void TrialRegisterErrorPathAndALockedSaveOpensTheLockedPage()
	{
		string[] printed = Run("click 512 654\nclick 512 479\nscreen\nclick 512 616\nclick 624 538\nwait 1\nscreen\ntype 12345\nclick 624 538\nwait 3\nscreen\n" +
			"click 916 730\nclick 916 730\nclick 916 730\nclick 916 730\nclick 512 339\nclick 512 405\nwait 5\nclick 512 354\nwait 5\nkey F5\nwait 2\n");
		Assert.Contains(printed, l => l.EndsWith("\"Register\""));
		int options = Array.FindIndex(printed, l => l.EndsWith("\"Check now\""));
		int page = Array.FindIndex(printed, options + 1, l => l.EndsWith("\"<b>Register</b>\""));
		int warning = Array.FindIndex(printed, l => l.EndsWith("\"The web site can't be reached.\""));
		Assert.True(0 <= page && page < warning);
		Assert.Contains(printed.Skip(page).Take(warning - page), l => l.EndsWith("\"Enter your customer id\""));
		Assert.False(File.Exists(Path.Combine(m_Home, "Key.txt")));

		// Locked as the game locks a save: the short and the int after the header string XOR-ed with 7 and 0x80001234.
		string save = Path.Combine(m_Home, "Saves", "Quick.sav");
		byte[] b = File.ReadAllBytes(save);
		int header = 1 + b[0];
		BitConverter.GetBytes((short)(BitConverter.ToInt16(b, header) ^ 7)).CopyTo(b, header);
		BitConverter.GetBytes(BitConverter.ToInt32(b, header + 2) ^ unchecked((int)0x80001234)).CopyTo(b, header + 2);
		File.WriteAllBytes(save, b);

		printed = Run("click 512 466\nclick 512 179\nclick 512 179\nwait 1\nscreen\n");
		Assert.Contains(printed, l => l.EndsWith("\"<b>Invalid Key</b>\""));
		Assert.Contains(printed, l => l.EndsWith("\"Check my account\""));
		Assert.Equal(b, File.ReadAllBytes(save));
		Assert.False(File.Exists(Path.Combine(m_Home, "Key.txt")));
	}

	// "Show the data folder" opens the user's folder through the system's opener; with none, the folder is logged
	// and the page goes on.
	[Fact]
	public void ShowTheDataFolderOpensOrLogsTheUsersFolder()
	{
		string[] printed = Run("click 512 466\nclick 110 730\nwait 1\nscreen\n");
		Assert.Contains(printed, l => l.EndsWith("\"<b>Load Game</b>\""));
		bool opener = new[] { "xdg-open", "gnome-open", "kfmclient", "wslview" }
			.Any(o => (Environment.GetEnvironmentVariable("PATH") ?? "").Split(':').Any(d => File.Exists(Path.Combine(d, o))));
		if (!opener) Assert.Contains(printed, l => l == "No opener for the folder: " + m_Home + "/");
	}

	// With [Game] AllowDev the GameOptions page offers developer and ghost mode; on, they are saved and the game
	// shows the developer overlay (level, cell, facing, time, FPS).
	[Fact]
	public void DeveloperModeFromGameOptionsIsSavedAndShowsTheOverlay()
	{
		File.WriteAllText(Path.Combine(m_Home, "Dungeon.ini"), "[Game]\nAllowDev = 1\n");
		string[] printed = Run("click 512 654\nclick 512 479\nclick 512 516\nclick 512 541\nscreen\nclick 916 730\nclick 916 730\nclick 916 730\n");
		Assert.Contains(printed, l => l.EndsWith("\"Developer mode\" on"));
		Assert.Contains(printed, l => l.EndsWith("\"Ghost mode\" on"));
		AssertIniValue(Ini, "DevMode", "1");
		AssertIniValue(Ini, "GhostMode", "1");

		printed = Run("click 512 309\nclick 512 405\nwait 5\nclick 512 354\nwait 5\nscreen\n");
		Assert.Contains(printed, l => l.Contains("\"[1] (3 ; 1) - East - 0:00:00\\n"));
	}
}
