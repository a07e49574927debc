using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

// Jobs from the program's start, typed as a player types them, each in a process of its own
// (the settings are read once a process, and quitting is what writes them): start a new game, make
// the party, choose the dungeon and its start level, move, quit.
public class NewGameJobsTests : IDisposable
{
	readonly string m_Home = Path.Combine(Path.GetTempPath(), "newgame-test-" + Guid.NewGuid().ToString("N"));

	// Back on the Register page shows the main menu.
	const string MainMenu = "click 916 730\n";
	// Start Game (lower on the menu when Select Dungeon is offered), Normal, the party creation.
	const string NewGame = MainMenu + "click 512 339\nclick 512 405\nwait 30\n";
	const string NewGameDev = MainMenu + "click 512 309\nclick 512 405\nwait 30\n";
	const string DefaultParty = "click 512 354\nwait 10\n";

	public NewGameJobsTests()
	{
		Directory.CreateDirectory(m_Home);
	}

	public void Dispose()
	{
		if (Directory.Exists(m_Home)) Directory.Delete(m_Home, true);
	}

	// What the start printed while it ran the commands, split in lines.
	string[] Run(string commands)
	{
		return StartProcess.Run(m_Home, commands);
	}

	string HomeFile(string name)
	{
		return File.ReadAllText(Path.Combine(m_Home, name)).Replace("\r", "");
	}

	// The settings the next start reads, as a player writes them.
	void WriteIni(string text)
	{
		File.WriteAllText(Path.Combine(m_Home, "Dungeon.ini"), text);
	}

	// The developer's overlay: "[level] (row ; column) - facing", one-based, after each screen.
	static string[] Places(string[] printed)
	{
		return printed.Where(l => l.StartsWith("Label 5,5,")).Select(l => l.Substring(l.IndexOf('"') + 1).Split(" - ").Take(2).Aggregate((x, y) => x + " " + y)).ToArray();
	}

	[Fact]
	public void ANewGameOpensThePartyCreationAtTheEntranceAndKeepsTheDifficulty()
	{
		// "Hard" is the fifth difficulty.
		string[] printed = Run(MainMenu + "click 512 339\nscreen\nclick 512 463\nwait 30\nscreen\nquit\n");

		Assert.Contains(printed, l => l.EndsWith("\"Hard\""));
		Assert.Contains("PartyStart: L1 R3 C1 East", printed);
		Assert.Contains(printed, l => l.EndsWith("\"<b>Create the Party</b>\""));
		Assert.Contains(printed, l => l.EndsWith("\"Default party\""));
		string ini = HomeFile("Dungeon.ini");
		Assert.Contains("[Difficulty]\n", ini);
		Assert.Contains("Level\t\t=\t4\n", ini);
		Assert.Contains("Global\t\t=\t1\n", ini);
	}

	// A custom party: a new member for the healer's place, through every step of the creation; an empty
	// name is refused; the party with a warrior as healer is taken after the warning.
	[Fact]
	public void ACharacterMadeForTheCustomPartyIsInItAndInCharactersIni()
	{
		string[] printed = Run(NewGame
			+ "click 512 484\n"			// Custom party
			+ "click 512 339\n"			// the healer's place
			+ "click 512 661\n"			// Create a member
			+ "click 512 429\n"			// Human
			+ "click 512 474\n"			// female
			+ "click 512 384\nkey Backspace\nkey Backspace\nkey Backspace\nkey Backspace\n"
			+ "click 512 474\nscreen\n"	// Ok with no name: the name page stays
			+ "click 512 384\ntype Zoe\nclick 512 474\n"
			+ "click 512 429\n"			// Warrior
			+ "click 512 474\n"			// Arms
			+ "click 507 444\n"			// the portrait
			+ "click 512 474\n"			// Voice 01
			+ "click 512 181\nscreen\n"	// Zoe for the healer
			+ "click 512 676\nclick 617 730\nwait 5\nquit\n");

		int name = Array.FindIndex(printed, l => l.EndsWith("\"<b>Choose the name</b>\""));
		Assert.True(name >= 0 && printed[name + 3].StartsWith("TextField") && !printed[name + 3].Contains('"'));
		Assert.Contains(printed, l => l.EndsWith("\"Zoe\""));
		Assert.Contains(printed, l => l.EndsWith("\"Human female, Warrior Arms, Voice 01\""));
		Assert.Equal("[Zoe]\nFemale\t=\t1\nPortrait=\tFemale\nClass\t=\tWarrior\nSpec\t=\tArms\nVoice\t=\t01", HomeFile("Characters.ini").Trim());
	}

	// With AllowDev the main menu offers the dungeons and a start level; the game starts there and the
	// level the party starts on is not autosaved (it is visited from the start).
	[Fact]
	public void TheChosenDungeonAndStartLevelAreWhereTheGameStartsAndAreKept()
	{
		WriteIni("[Game]\nAllowDev\t=\t1\n");
		string[] printed = Run(MainMenu + "click 512 504\nclick 512 272\nclick 604 414\nclick 604 414\nscreen\n"
			+ "click 916 730\n" + NewGameDev.Substring(MainMenu.Length) + DefaultParty + "wait 60\nquit\n");

		Assert.Contains(printed, l => l.EndsWith("\"Start level: 2\""));
		Assert.Contains("PartyStart: L2 R4 C3 East", printed);
		string ini = HomeFile("Dungeon.ini");
		Assert.Contains("[Dungeon]\nName\t\t=\tGuardians\nStartLevel\t=\t1\n", ini);
		Assert.False(Directory.Exists(Path.Combine(m_Home, "Saves")));
	}

	// Keys and the on-screen arrows move the party; a wall stops it; the pit north of the hall drops it
	// to level 2, whose first visit saves the game.
	[Fact]
	public void ThePartyMovesByKeysAndArrowsStopsAtWallsAndALevelsFirstVisitIsSaved()
	{
		WriteIni("[Game]\nDevMode\t=\t1\n");
		string[] printed = Run(NewGameDev + DefaultParty
			+ "key W\nwait 40\nscreen\n"			// forward
			+ "key E\nwait 40\nscreen\n"			// turn right
			+ "key W\nwait 40\nscreen\n"			// a wall
			+ "click 469 704\nwait 40\nclick 469 704\nwait 40\nscreen\n"	// turn left twice by the arrows
			+ "click 469 746\nwait 40\nscreen\n"	// strafe left by the arrow
			+ "key D\nwait 40\nscreen\n"			// strafe right
			+ "click 512 704\nwait 150\nscreen\nquit\n");	// forward into the pit

		Assert.Equal(new[] { "[1] (3 ; 2) East", "[1] (3 ; 2) South", "[1] (3 ; 2) South", "[1] (3 ; 2) North",
			"[1] (3 ; 1) North", "[1] (3 ; 2) North", "[2] (4 ; 2) North" }, Places(printed));
		Assert.Contains(printed, l => l.EndsWith("Saves/Guardians-Level02.sav"));
		Assert.True(File.Exists(Path.Combine(m_Home, "Saves", "Guardians-Level02.sav")));
	}

	// Exit on the game menu and on the main menu ends the program (nothing is shown after it) and writes
	// the settings; quitting writes Characters.ini when a character was deleted.
	[Fact]
	public void ExitOnTheGameMenuAndOnTheMainMenuWritesTheSettingsAndTheCharacters()
	{
		string[] printed = Run(MainMenu + "click 512 339\nclick 512 463\nwait 30\n" + DefaultParty + "key Escape\nwait 2\nscreen\nclick 108 730\nscreen\n");
		Assert.Equal(2, printed.Count(l => l.EndsWith("\"<b>Game Menu</b>\"")));
		Assert.Contains("Level\t\t=\t4\n", HomeFile("Dungeon.ini"));

		File.Delete(Path.Combine(m_Home, "Dungeon.ini"));
		printed = Run(MainMenu + "click 916 730\nscreen\n");
		Assert.DoesNotContain(printed, l => l.StartsWith("Label"));
		Assert.Contains("[Dungeon]\nName\t\t=\tGuardians\n", HomeFile("Dungeon.ini"));

		File.WriteAllText(Path.Combine(m_Home, "Characters.ini"), "[Zoe]\nFemale\t=\t1\nClass\t=\tWarrior\nSpec\t=\tArms\n");
		// The healer's place, your characters, all of them, Zoe's delete icon, confirmed.
		printed = Run(NewGame + "click 512 484\nclick 512 339\nclick 412 611\nclick 612 611\nscreen\nclick 784 181\nclick 617 730\nscreen\nquit\n");
		Assert.Contains(printed, l => l.EndsWith("\"Zoe: Human female, Warrior Arms, Voice Automatic\""));
		Assert.Contains(printed, l => l.EndsWith("\"No character\""));
		Assert.Equal("", HomeFile("Characters.ini").Trim());
	}
}
