using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

// The shipped data's texts and formulas as the player meets them on the dungeon "Guardians".
public class TextsAndFormulasJobsTests : IDisposable
{
	readonly string m_Home = Path.Combine(Path.GetTempPath(), "textsandformulas-test-" + Guid.NewGuid().ToString("N"));

	public TextsAndFormulasJobsTests()
	{
		InProcessGame.Begin(m_Home);
	}

	public void Dispose()
	{
		InProcessGame.End(m_Home);
	}

	// From the main menu, the difficulty button at Y and the default party; then the commands.
	string[] Play(int Y, string Commands)
	{
		if (Directory.Exists(Path.Combine(m_Home, "Saves"))) Directory.Delete(Path.Combine(m_Home, "Saves"), true);
		return StartProcess.Run(m_Home, "click 916 730\nclick 512 339\nclick 512 " + Y + "\nwait 60\nclick 512 354\nwait 60\n" + Commands + "quit\n");
	}

	const int Story = 233, Hard = 465;
	// Down the pit to level 2, then east: the rat comes to bite and Tab targets it (its frame shows its health).
	const string MeetTheRat = "key W\nwait 40\nkey Q\nwait 40\nkey W\nwait 130\nkey E\nwait 40\nkey W\nwait 400\nkey Tab\nwait 2\nscreen\n";

	// The difficulty scales the rat's health (BaseSys.ini's mob HP reads HpScale).
	[Fact]
	public void TheRatsHealthFollowsTheDifficulty()
	{
		Assert.Contains(Play(Story, MeetTheRat), l => l.EndsWith("\"100 / 100\""));
		Assert.Contains(Play(Hard, MeetTheRat), l => l.EndsWith("\"200 / 200\""));
	}

	// The sheet's weapon speed: the bare hand's (Weapons.ini's Fist), the Longsword's once it is dragged from the
	// inventory onto the main hand, the bare hand's again once it is dragged back.
	[Fact]
	public void TheWeaponSpeedOnTheSheetFollowsTheLongsword()
	{
		string Drag = "down Mouse0\nwait 3\nmove {0}\nwait 3\nup Mouse0\nwait 10\nscreen\n";
		string[] Printed = Play(Hard, "key W\nwait 40\nkey E\nwait 40\nclick 512 489\nwait 40\nkey Q\nwait 40\nclick 512 591 1\nwait 5\n"
			+ "key C\nwait 5\nscreen\nmove 533 237\n" + string.Format(Drag, "313 467") + "move 313 467\n" + string.Format(Drag, "533 237"));
		Assert.Equal(new[] { "2.0", "2.4", "2.0" }, Printed.Where(l => l.Contains("\"Weapon speed: ")).Select(l => l.Split(' ').Last().Trim('"')));
	}

	// The rat's tooltip, Strike's, the sheet scrolled to its statistics and the empty main hand's tooltip show
	// texts, not the codes the code asks for.
	[Fact]
	public void TheSheetAndTooltipsShowNoTextCode()
	{
		string[] Printed = Play(Story, MeetTheRat + "move 512 400\nwait 30\nscreen\nmove 682 704\nwait 2\nscreen\n"
			+ "key C\nwait 5\nclick 65 540\nwait 2\nscreen\nmove 313 467\nwait 2\nscreen\n");
		// The notice of the level's first visit names its save file, not a text.
		string[] Texts = Printed.Where(l => l.StartsWith("Label ") && !l.Contains("Game saved: ")).ToArray();
		Assert.Contains(Texts, l => l.Contains("Rat\\nCritter level 1\\n"));
		Assert.Contains(Texts, l => l.Contains("Weapon damage"));
		Assert.Contains(Texts, l => l.EndsWith("\"Kills: 0\""));
		Assert.Contains(Texts, l => l.EndsWith("\"Empty slot for Main hand\""));
		Assert.DoesNotContain(Texts, l => l.Contains("Unknown Code!") || Regex.IsMatch(Regex.Replace(l, "<[^>]*>", ""), "\\b[A-Z][a-z]+[A-Z0-9]\\w*"));
	}

	static void Run(int Frames)
	{
		for (int i = 0; i < Frames; i++) Host.Frame();
	}

	static void Key(KeyCode Key)
	{
		HostInput.KeyDown(Key);
		Host.Frame();
		HostInput.KeyUp(Key);
		Host.Frame();
	}

	static void Click(float X, float Y)
	{
		HostInput.MouseMove(X, Y);
		HostInput.MouseDown(0);
		Host.Frame();
		HostInput.MouseUp(0);
		Host.Frame();
	}

	static string Stamina()
	{
		Key(KeyCode.C);
		string Line = HostInput.FormatLastFrame().Split('\n').First(l => l.Contains("\"Stamina: "));
		Key(KeyCode.C);
		return Line.Split(' ').Last().Trim('"');
	}

	// Toughness (Abilities.ini's Sturdiness reads TalentX): each rank learnt in the talent panel and confirmed adds
	// stamina on the sheet.
	[Fact]
	public void EachRankOfToughnessAddsStamina()
	{
		InProcessGame.LoadGame();
		Run(60);
		Click(512, 354);
		Run(60);
		CGame Game = CGame.Get();
		Game.ako.AddXp(3000, null);
		Click(37, 655);
		string[] Shown = { Stamina(), null, null };
		for (int Rank = 1; Rank < 3; Rank++)
		{
			Key(KeyCode.T);
			Click(416, 271);
			Run(1);
			Click(717, 130);
			Run(1);
			Key(KeyCode.T);
			Shown[Rank] = Stamina();
		}
		Assert.Equal(3, Game.ako.bvt[0].cjv.GetRank(Game.ako.bvt[0].cia.adq[0].Talents[0]));
		Assert.Equal(new[] { "20", "22", "24" }, Shown);
	}
}
