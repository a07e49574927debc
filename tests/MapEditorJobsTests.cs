using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

// The map editor, entered from the main menu's "Map Editor" button; each run from the start
// (Start.dll in a process of its own), typed commands in, the printed screen, the log and the files out.
public class MapEditorJobsTests : IDisposable
{
	readonly string m_Home = Path.Combine(Path.GetTempPath(), "mapeditor-test-" + Guid.NewGuid().ToString("N"));

	// Register page "Back", main menu "Map Editor", then Return: the Register page's key field kept the keyboard and
	// the editor takes its keys only once the focus is let go (Return does it, CMapEditor.OnGUI).
	const string Enter = "click 916 730\nclick 512 564\nwait 10\nkey Return\n";
	// The "Dungeon" brush (key 0) shows the dungeon's name and the level and dungeon tools under the panel.
	const string DungeonTools = "key Alpha0\n";
	// "Load dungeon", then the first dungeon of the list: the one saved in the home folder.
	const string Load = DungeonTools + "wait 2\nclick 921 170\nwait 2\nclick 921 125\nwait 5\n";

	static string Hover(int X, int Y)
	{
		return "move " + X + " " + Y + "\nwait 2\nscreen\n";
	}

	public MapEditorJobsTests() { Directory.CreateDirectory(m_Home); }

	public void Dispose()
	{
		if (Directory.Exists(m_Home)) Directory.Delete(m_Home, true);
	}

	string[] Run(string commands, string home = null)
	{
		return StartProcess.Run(home ?? m_Home, Enter + commands + "quit\n");
	}

	// The corner of the grid shows the edited level over the other level shown ("--": none).
	static string[] Corners(string[] printed)
	{
		return printed.Where(l => l.StartsWith("Label ") && l.EndsWith("\\n--\"") || System.Text.RegularExpressions.Regex.IsMatch(l, "^Label .*\"\\d+\\\\n\\d+\"$")).ToArray();
	}

	// The editor opens on an empty level 1; "Add level" / "After the level 1" makes a level 2 and shows it (with
	// level 1 under it), PageDown goes on past the last level back to level 1, and two Right arrows pan two columns.
	[Fact]
	public void EnterTheEditorAddAndChangeLevelAndPan()
	{
		string[] printed = Run("screen\n" + DungeonTools + "click 921 220\nscreen\nclick 921 75\nwait 2\nscreen\n" +
			"key PageDown\nkey RightArrow\nkey RightArrow\nwait 2\nscreen\n");
		Assert.Contains(printed, l => l == "Button 829,65,184,20 \"After the level 1\"");
		Assert.Equal(new[] { "1\\n--", "1\\n--", "2\\n1", "1\\n--" }, Corners(printed).Select(l => l.Substring(l.IndexOf('"') + 1).TrimEnd('"')).ToArray());
		Assert.EndsWith("\"-1\"", printed.First(l => l.StartsWith("HorizontalSlider")));
		Assert.EndsWith("\"1\"", printed.Last(l => l.StartsWith("HorizontalSlider")));
	}

	// The Floor brush (key 1, its asset "Floor" chosen) paints the cells clicked on the grid; the saved level
	// (F7 saves the dungeon) holds them: it is larger than the same level saved unpainted.
	[Fact]
	public void TheFloorBrushPaintsTheClickedCells()
	{
		string plain = m_Home + "-plain";
		try {
			Run("key F7\nwait 2\n", plain);
			Run("key Alpha1\nclick 300 300\nclick 330 300\nclick 360 330\nwait 2\nkey F7\nwait 2\n");
			long unpainted = new FileInfo(Path.Combine(plain, "Maps", "Level01.lvl")).Length;
			long painted = new FileInfo(Path.Combine(m_Home, "Maps", "Level01.lvl")).Length;
			Assert.True(painted > unpainted, painted + " <= " + unpainted);
		}
		finally {
			if (Directory.Exists(plain)) Directory.Delete(plain, true);
		}
	}

	// The name field keeps only letters, digits, '-' and '_' ("My Dungeon!" -> MyDungeon); "Save dungeon"
	// writes Maps/MyDungeon.ini (2 levels, the editor's view) and its level files and says so; the next start lists it
	// under "Load dungeon" and loading it gives its 2 levels back, on the level it was saved on.
	[Fact]
	public void SaveTheDungeonUnderItsNameAndLoadItBack()
	{
		string[] printed = Run(DungeonTools + "click 921 220\nclick 921 75\nwait 2\nclick 921 70\n" +
			string.Concat(Enumerable.Repeat("key Backspace\n", 14)) + "type My Dungeon!\nkey Return\nclick 921 145\nwait 2\nscreen\n");
		Assert.Contains(printed, l => l == "TextField 829,60,184,20 \"MyDungeon\"");
		Assert.Contains(printed, l => l.EndsWith("\"Dungeon saved: Maps/MyDungeon.ini\""));
		string ini = File.ReadAllText(Path.Combine(m_Home, "Maps", "MyDungeon.ini"));
		Assert.Matches("(?m)^NbLevel\\t*=\\t2\\r?$", ini);
		Assert.Matches("(?m)^Level\\t*=\\t1\\r?$", ini);
		Assert.True(File.Exists(Path.Combine(m_Home, "Maps", "MyDungeon02.lvl")));

		printed = Run(DungeonTools + "click 921 170\nscreen\nclick 921 125\nwait 5\nscreen\n");
		Assert.Contains(printed, l => l == "Button 829,115,184,20 \"MyDungeon\"");
		Assert.Contains(printed, l => l == "TextField 829,60,184,20 \"MyDungeon\"");
		Assert.Equal("2\\n--", Corners(printed).Last().Split('"')[1]);
	}

	// The Mob brush (Rat, Quantity 4, Level 1) set to Patrol on a path made on the path page (two points) and to
	// random loot places four level-1 rats; the Item brush in "Item loot" gives a bone to the rat of one corner. The
	// saved dungeon loads them back.
	[Fact]
	public void PlaceAPatrolOnItsPathWithRandomLootAndGiveItLoot()
	{
		Run("key Alpha1\nclick 300 300\nclick 340 300\nwait 2\nkey Alpha7\nwait 2\nclick 900 120\nwait 2\nclick 1009 310\nclick 1009 310\nwait 2\n" +
			"click 921 330\nwait 2\nclick 921 40\nwait 2\nclick 299 309\nwait 2\nclick 339 309\nwait 2\nclick 921 40\nwait 2\nclick 835 405\nwait 2\n" +
			"click 299 292\nwait 2\nkey Alpha8\nwait 2\nclick 900 172\nwait 2\nclick 835 355\nwait 2\nclick 285 295\nwait 2\nkey F7\nwait 2\n");
		string[] printed = Run(Load + "key Alpha7\nwait 2\n" + Hover(300, 300) + "key Alpha8\nwait 2\nclick 835 355\n" + Hover(285, 295));
		Assert.Contains(printed, l => l.EndsWith("\"Rat°1 + Rat°1\\n + Rat°1 + Rat°1\\nPatrol -> Path001\\nMax roam dist: Default (4)\\nMax roam level: Default (1)\\nXP: 20\\nRandom loot\""));
		Assert.Contains(printed, l => l.EndsWith("\"-> Rat°1\\n[Generic] Bone 1\""));
	}

	// The Item brush puts a bone on a floor slot, then (item type Targeted random) a random item for toon 1's head
	// on the next cell; the saved dungeon loads both back.
	[Fact]
	public void PlaceAnItemAndATargetedRandomItem()
	{
		Run("key Alpha1\nclick 300 300\nclick 340 300\nwait 2\nkey Alpha8\nwait 2\nclick 900 172\nwait 2\nclick 302 302\nwait 2\n" +
			string.Concat(Enumerable.Repeat("click 1004 40\n", 6)) + "wait 2\nclick 342 302\nwait 2\nkey F7\nwait 2\n");
		string[] printed = Run(Load + "key Alpha8\nwait 2\n" + Hover(303, 303) + Hover(343, 303));
		Assert.Contains(printed, l => l.EndsWith("\"[Generic] Bone 1\""));
		Assert.Contains(printed, l => l.EndsWith("\"[Targeted random] Random item 1\\nToon 1\\nGear slot: Head\""));
	}

	// The Edit cells brush selects a painted cell, cuts it and pastes it two cells on (a paste over no cell, whose
	// undo entry is no cell); Undo takes the pasted cell away, Redo brings it back; saved, the cell is only there.
	[Fact]
	public void CutAndPasteACellThenUndoAndRedo()
	{
		const string Tip = "Label 426,306,66,23 \"Floor - \"";
		string[] printed = Run("key Alpha1\nclick 300 300\nwait 2\nkey Alpha9\nwait 2\nclick 300 300\nwait 2\nclick 921 100\nwait 2\nclick 1004 40\nwait 2\n" +
			"move 380 300\nwait 2\nclick 380 300\nwait 2\nclick 834 40\nwait 2\n" + Hover(301, 301) + "click 875 753\nwait 2\n" + Hover(381, 301) +
			"click 968 753\nwait 2\n" + Hover(381, 301) + "key F7\nwait 2\n");
		Assert.Equal(new[] { false, false, true }, Screens(printed).Select(sc => sc.Contains(Tip)).ToArray());
		printed = Run(Load + "key Alpha9\nwait 2\n" + Hover(301, 301) + Hover(381, 301));
		Assert.Equal(new[] { false, true }, Screens(printed).Select(sc => sc.Contains(Tip)).ToArray());
		Assert.DoesNotContain(printed, l => l.EndsWith("\"Floor - \"") && l != Tip);
	}

	// On the shipped dungeon, whose level 1 starts at row 3: a hall cell selected, copied with "Select on paste" and
	// pasted one row up and one column on; the selection is the pasted cell alone (the click over it adds none).
	[Fact]
	public void APasteWithSelectOnPasteSelectsThePastedCell()
	{
		string[] printed = Run(DungeonTools + "wait 2\nclick 921 170\nwait 2\nclick 921 100\nwait 5\nkey Alpha9\nwait 2\nclick 100 700\nwait 2\n" +
			"click 834 290\nwait 2\nclick 921 75\nwait 2\nclick 1004 40\nwait 2\nmove 140 660\nwait 2\nclick 140 660\nwait 2\nscreen\n");
		Assert.Contains(printed, l => l.EndsWith("\"Edited cells: 1\\nNo copied cell\""));
	}

	// The printed screens, each from its Undo button on (every editor screen has one).
	static string[][] Screens(string[] printed)
	{
		var starts = Enumerable.Range(0, printed.Length).Where(i => printed[i].StartsWith("Button 829,743,92,20 \"Undo\"")).ToList();
		return starts.Select((s, k) => printed.Skip(s).Take((k + 1 < starts.Count ? starts[k + 1] : printed.Length) - s).ToArray()).ToArray();
	}

	// A party start set on a floor of level 1; two levels added after it, one deleted; the last row of level 2 cut
	// by two, the level moved one row and its base height one lower (the arrows step it now), the pits applied. Saved,
	// the dungeon has 2 levels and loads them back as they were.
	[Fact]
	public void AddDeleteResizeAndMoveLevelsAndSetThePartyStart()
	{
		Run("key Alpha1\nclick 300 300\nwait 2\n" + DungeonTools + "wait 2\nclick 299 292\nwait 2\n" +
			"click 921 220\nclick 921 75\nwait 2\nclick 921 220\nclick 921 75\nwait 2\nclick 921 195\nclick 921 97\nwait 2\n" +
			"click 921 245\nwait 2\nclick 834 70\nclick 834 70\nclick 921 140\nwait 2\n" +
			"click 921 245\nwait 2\nclick 1009 250\nclick 834 300\nwait 2\nclick 921 320\nwait 2\nclick 921 330\nwait 2\nkey F7\nwait 2\n");
		Assert.Matches("(?m)^NbLevel\\t*=\\t2\\r?$", File.ReadAllText(Path.Combine(m_Home, "Maps", "DefaultDungeon.ini")));
		string[] printed = Run(Load + "click 921 245\nwait 2\nscreen\n");
		Assert.Contains("PartyStart: L1 R16 C17 North", printed);
		Assert.Contains("Label 15,723,19,40 \"2\\n--\"", printed);
		Assert.Contains("Button 829,30,184,10 \"First row: 7\"", printed);
		Assert.Contains("Button 829,55,184,10 \"Last row: 34\"", printed);
		Assert.Contains("Button 829,285,184,10 \"Base height: -10\"", printed);
	}

	// "Test dungeon" runs the dungeon in the game once its start cell has a floor (a start on no cell is the game's
	// own "Group isn't in a valid cell" assert); the test game's BackToEditor key (F8) reopens the editor on it.
	[Fact]
	public void TestTheDungeonAndGoBackToTheEditor()
	{
		string[] printed = Run("key Alpha1\nclick 60 708\nwait 2\n" + DungeonTools + "wait 2\nclick 921 270\nwait 30\nscreen\n" +
			"key F8\nwait 30\nkey Alpha9\nwait 2\n" + Hover(61, 709));
		Assert.Contains(printed, l => l.EndsWith("\"100/100\""));
		Assert.Contains(printed, l => l.EndsWith("\"Floor - \""));
	}

	// A door (Wall brush) on a cell's north side and a lever (Prop brush) on the next cell's; painted, the lever is
	// wired at once (target mode): a click on the door's side, then "Done". A teleporter (Field brush) sent to the first
	// cell, triggered by the party; a trigger painted triggered (the Field brush's toggle: an untriggered one is skipped)
	// sets the teleporter to 1 (a Toggle target follows the trigger and is off again once the party steps off it). In the
	// test game the door stops the party until the lever is pulled; back, three cells right, the party steps over the
	// trigger onto the teleporter and is back on the first cell (the cell south of it, where the move comes from, has a
	// floor). The saved dungeon loads the wiring back (the tooltips).
	[Fact]
	public void WireALeverToADoorAndATriggerToATeleporter()
	{
		const string Map = "key M\nwait 2\nscreen\nkey M\n";
		File.WriteAllText(Path.Combine(m_Home, "Dungeon.ini"), "[Game]\nAutoMapping = 1\n");
		string[] printed = Run("key Alpha1\nclick 300 300\nclick 340 300\nclick 380 300\nclick 420 300\nclick 300 260\nclick 300 340\nwait 2\n" +
			"key Alpha3\nwait 2\nclick 900 199\nwait 2\nclick 299 295\nwait 2\nkey Alpha5\nwait 2\nclick 900 174\nwait 2\nclick 339 295\nwait 2\n" +
			"move 299 295\nwait 2\nclick 299 295\nwait 2\nclick 921 330\nwait 2\nkey Alpha6\nwait 2\nclick 900 149\nwait 2\nmove 419 309\nwait 2\n" +
			"click 419 309\nwait 2\nclick 921 305\nwait 2\nmove 299 295\nwait 2\nclick 299 295\nwait 2\nclick 921 380\nwait 2\nclick 900 123\nwait 2\nclick 921 275\nwait 2\n" +
			"move 379 293\nwait 2\nclick 379 293\nwait 2\nclick 834 285\nwait 2\nmove 423 305\nwait 2\nclick 423 305\nwait 2\nclick 921 380\nwait 2\n" +
			DungeonTools + "wait 2\nclick 299 292\nwait 2\nclick 921 270\nwait 30\nkey W\nwait 60\n" + Map +
			"key D\nwait 40\nclick 512 489\nwait 40\nkey A\nwait 40\nkey W\nwait 60\n" + Map +
			"key S\nwait 40\nkey D\nwait 40\nkey D\nwait 40\nkey D\nwait 60\n" + Map);
		string[] at = printed.Where(l => l.EndsWith("[MapParty]")).ToArray();
		int[] y = at.Select(l => int.Parse(l.Split(' ', ',')[2])).ToArray();
		Assert.Equal(3, y.Length);
		Assert.Equal(y[0] - 14, y[1]);
		Assert.Equal(at[0], at[2]);
		printed = Run(Load + "key Alpha5\nwait 2\n" + Hover(339, 295) + "key Alpha6\nwait 2\n" + Hover(379, 300) + Hover(419, 309));
		Assert.Contains(printed, l => l.EndsWith("\"Lever\\n Targets :\\n-> L1 R16 C17 North - Toggle\""));
		Assert.Contains(printed, l => l.Contains("\"Trigger\\n") && l.EndsWith("Targets :\\n-> L1 R16 C20 Up - Set to 1\""));
		Assert.Contains(printed, l => l.Contains("\"Teleport\\n") && l.EndsWith("\\n-> L1 R16 C17 North\""));
	}

	// A teleporter painted triggered (the Field brush's toggle on) is open in the test game: three steps right take
	// the party onto it and it is sent back to its start cell.
	[Fact]
	public void ATeleporterPaintedTriggeredSendsThePartyInTheTestGame()
	{
		const string Map = "key M\nwait 2\nscreen\nkey M\n";
		File.WriteAllText(Path.Combine(m_Home, "Dungeon.ini"), "[Game]\nAutoMapping = 1\n");
		string[] printed = Run("key Alpha1\nclick 300 300\nclick 340 300\nclick 380 300\nclick 420 300\nclick 300 260\nclick 300 340\nwait 2\n" +
			"key Alpha6\nwait 2\nclick 900 149\nwait 2\nclick 921 275\nwait 2\nmove 419 309\nwait 2\nclick 419 309\nwait 2\nclick 921 305\nwait 2\n" +
			"move 299 295\nwait 2\nclick 299 295\nwait 2\nclick 921 380\nwait 2\n" + DungeonTools + "wait 2\nclick 299 292\nwait 2\nclick 921 270\nwait 30\n" +
			Map + "key D\nwait 40\nkey D\nwait 40\nkey D\nwait 60\n" + Map);
		string[] at = printed.Where(l => l.EndsWith("[MapParty]")).ToArray();
		Assert.Equal(2, at.Length);
		Assert.Equal(at[0], at[1]);
	}

	// Items in an alcove: a bone placed by the Item brush on the side slot of a holder painted on a wall rests on the
	// holder's base in the test game (the party a step on, the mouse on the alcove finds it).
	[Fact]
	public void AnItemPlacedInAnAlcoveRestsThereInTheTestGame()
	{
		string[] printed = Run("key Alpha1\nclick 300 300\nclick 300 260\nwait 2\nkey Alpha5\nwait 2\nclick 900 199\nwait 2\nclick 299 255\nwait 2\n" +
			"key Alpha8\nwait 2\nclick 900 172\nwait 2\nmove 290 250\nwait 2\nclick 290 250\nwait 2\n" + DungeonTools + "wait 2\nclick 299 292\nwait 2\n" +
			"click 921 270\nwait 30\nkey W\nwait 60\nmove 512 558\nwait 3\nscreen\n");
		Assert.Contains(printed, l => l.Contains("<b>Bone</b></color>\\nWeight: 0.5kg"));
	}
}
