using System;
using System.IO;
using System.Linq;
using Xunit;

// The map editor's undo, level and dungeon saves and names, levels and the party start; each run from the
// start (Start.dll in a process of its own), typed commands in, the printed screen, the log and the files out.
public class EditorSavesJobsTests : IDisposable
{
	readonly string m_Home = Path.Combine(Path.GetTempPath(), "editorsaves-test-" + Guid.NewGuid().ToString("N"));

	// Register page "Back", main menu "Map Editor", then Return (the editor takes its keys once the focus is let go).
	const string Enter = "click 916 730\nclick 512 564\nwait 10\nkey Return\n";
	// The "Dungeon" brush (key 0): the dungeon's name and the level and dungeon tools under the panel.
	const string DungeonTools = "key Alpha0\nwait 2\n";
	// A floor on the cell of the default party start (the first cell), so that the test game can start there.
	const string StartFloor = "key Alpha1\nclick 60 708\nwait 2\n";

	static string Hover(int X, int Y)
	{
		return "move " + X + " " + Y + "\nwait 2\nscreen\n";
	}

	static string Name(string Name)
	{
		return DungeonTools + "click 921 70\n" + string.Concat(Enumerable.Repeat("key Backspace\n", 14)) + "type " + Name + "\nkey Return\n";
	}

	public EditorSavesJobsTests() { Directory.CreateDirectory(m_Home); }

	public void Dispose()
	{
		if (Directory.Exists(m_Home)) Directory.Delete(m_Home, true);
	}

	string[] Run(string commands)
	{
		return StartProcess.Run(m_Home, Enter + commands + "quit\n");
	}

	// A cell cut and pasted two cells on; a first Undo takes the pasted cell away, a second brings the cut one
	// back. F6 on the level never saved writes Maps/Level01.lvl and says so; saved (F7), the dungeon loads the cell back.
	[Fact]
	public void UndoBringsTheCutCellBackAndSaveLevelNamesItsFile()
	{
		const string Tip = "Label 346,306,66,23 \"Floor - \"";
		string[] printed = Run("key Alpha1\nclick 300 300\nwait 2\nkey Alpha9\nwait 2\nclick 300 300\nwait 2\nclick 921 100\nwait 2\nclick 1004 40\nwait 2\n" +
			"move 380 300\nwait 2\nclick 380 300\nwait 2\nclick 834 40\nwait 2\nclick 875 753\nwait 2\nclick 875 753\nwait 2\nkey F6\nwait 2\nscreen\nkey F7\nwait 2\n");
		Assert.Contains(printed, l => l.EndsWith("\"Level saved: Maps/Level01.lvl\""));
		printed = Run(DungeonTools + "click 921 170\nwait 2\nclick 921 125\nwait 5\nkey Alpha9\nwait 2\n" + Hover(301, 301) + Hover(381, 301));
		Assert.Contains(Tip, printed);
		Assert.DoesNotContain(printed, l => l.EndsWith("\"Floor - \"") && l != Tip);
	}

	// "Alpha" saved, then a new dungeon named "Beta" tested at once (F5): the test game runs Beta, whose level
	// has a file of its own; Alpha's level file is left as it was.
	[Fact]
	public void TestTheNamedDungeonAndANewNameGetsLevelFilesOfItsOwn()
	{
		Run(StartFloor + "click 300 300\nwait 2\n" + Name("Alpha") + "click 921 145\nwait 2\n");
		byte[] alpha = File.ReadAllBytes(Path.Combine(m_Home, "Maps", "Alpha01.lvl"));
		string[] printed = Run(StartFloor + Name("Beta") + "key F5\nwait 30\nscreen\n");
		Assert.DoesNotContain(printed, l => l.Contains("can't find level file"));
		Assert.Contains(printed, l => l.EndsWith("[HealthBar]"));
		Assert.True(File.Exists(Path.Combine(m_Home, "Maps", "Beta01.lvl")));
		Assert.Equal(alpha, File.ReadAllBytes(Path.Combine(m_Home, "Maps", "Alpha01.lvl")));
	}

	// The last level shown (PageDown to it) deleted, then on level 2 of two a one-level dungeon loaded: the grid stays,
	// on level 1 with no other level shown (the corner of the grid).
	[Fact]
	public void TheGridStaysAfterDeletingTheLastLevelAndLoadingAShorterDungeon()
	{
		const string Level2 = "click 921 220\nclick 921 75\nwait 2\nkey PageDown\nkey PageDown\nwait 2\nscreen\n";
		string[] printed = Run("key F7\nwait 2\n" + DungeonTools + Level2 + "click 921 195\nclick 921 97\nwait 2\nscreen\n" +
			Level2 + "click 921 170\nwait 2\nclick 921 125\nwait 5\nscreen\n");
		string[] corners = printed.Where(l => l.StartsWith("Label 15,723,19,40 ")).ToArray();
		Assert.Equal(new[] { "2\\n--", "1\\n--", "2\\n--", "1\\n--" }, corners.Select(l => l.Split('"')[1]).ToArray());
	}

	// The party start set on a floor of level 1; the level moved two columns with the arrows, then a level added before
	// it: the test game starts the party on its cell, now of level 2, two columns on.
	[Fact]
	public void ThePartyStartFollowsItsLevelMovedAndRenumbered()
	{
		string[] printed = Run("key Alpha1\nclick 300 300\nwait 2\n" + DungeonTools + "click 299 292\nwait 2\nclick 921 245\nwait 2\n" +
			"click 1009 275\nwait 2\nclick 1009 275\nwait 2\nclick 921 330\nwait 2\nclick 921 220\nclick 921 50\nwait 2\nclick 921 270\nwait 30\nscreen\n");
		Assert.Equal("PartyStart: L2 R16 C19 North", printed.Last(l => l.StartsWith("PartyStart: ")));
		Assert.Contains(printed, l => l.EndsWith("[HealthBar]"));
	}
}
