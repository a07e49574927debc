using System;
using System.IO;
using System.Linq;
using Xunit;

// The map editor's panel settings, the kinds of asset, the centre trigger's tooltip; each run from the start
// (Start.dll in a process of its own), typed commands in, the printed screen out.
public class EditorPanelJobsTests : IDisposable
{
	readonly string m_Home = Path.Combine(Path.GetTempPath(), "editorpanel-test-" + Guid.NewGuid().ToString("N"));

	// Register page "Back", main menu "Map Editor", Return lets the key field's focus go.
	const string Enter = "click 916 730\nclick 512 564\nwait 10\nkey Return\n";
	// The Floor brush paints the cell at 300 300.
	const string Floor = "key Alpha1\nclick 300 300\nwait 2\n";
	// "Load dungeon" (the "Dungeon" brush's tools), then the dungeon saved in the home folder.
	const string Load = "key Alpha0\nwait 2\nclick 921 170\nwait 2\nclick 921 125\nwait 5\n";

	public EditorPanelJobsTests() { Directory.CreateDirectory(m_Home); }

	public void Dispose()
	{
		if (Directory.Exists(m_Home)) Directory.Delete(m_Home, true);
	}

	// The automap (M) printed, then shut: the party's mark [MapParty] tells where it stands.
	const string Map = "key M\nwait 2\nscreen\nkey M\n";

	// The settings map the cells the party sees, so the automap shows them.
	void AutoMapping()
	{
		File.WriteAllText(Path.Combine(m_Home, "Dungeon.ini"), "[Game]\nAutoMapping = 1\n");
	}

	string[] Run(string commands)
	{
		return StartProcess.Run(m_Home, Enter + commands + "quit\n");
	}

	// A trigger painted (Field brush, asset "Trigger") in the middle of the cell, saved and loaded back: its tooltip
	// names the centre.
	[Fact]
	public void TheCentreTriggersTooltipNamesTheCentre()
	{
		Run(Floor + "key Alpha6\nwait 2\nclick 900 121\nwait 2\nmove 299 309\nwait 2\nclick 299 309\nwait 2\nclick 921 380\nwait 2\nkey F7\nwait 2\n");
		string[] printed = Run(Load + "key Alpha6\nwait 2\nmove 300 310\nwait 2\nscreen\n");
		Assert.Contains(printed, l => l.EndsWith("\\nTriggering dir: Center\\nNot a remote trigger\""));
	}

	// A lift (Field brush, the list scrolled to its end), a door on the start cell's north side (Wall brush) and a lever
	// on the next cell's; painted, the lever is wired at once: its delay set to 3 s (the delay bar under "Done"), a click
	// on the door's side and one on the lift, "Done". In the test game the lever is pulled and the door opens only after
	// the delay (the party, stopped at first, goes through later); loaded back, the lever's tooltip shows the delays.
	[Fact]
	public void ALeverWiredToALiftWithADelay()
	{
		AutoMapping();
		string[] printed = Run(Floor + "click 340 300\nclick 380 300\nclick 300 260\nwait 2\nkey Alpha6\nwait 2\nclick 1006 243\nwait 2\nclick 900 208\nwait 2\n" +
			"move 379 309\nwait 2\nclick 379 309\nwait 2\nkey Alpha3\nwait 2\nclick 900 199\nwait 2\nclick 299 295\nwait 2\nkey Alpha5\nwait 2\nclick 900 174\nwait 2\n" +
			"click 339 295\nwait 2\n" + string.Concat(Enumerable.Repeat("click 1008 359\n", 30)) + "move 299 295\nwait 2\nclick 299 295\nwait 2\n" +
			"move 384 307\nwait 2\nclick 384 307\nwait 2\nclick 921 330\nwait 2\nkey F7\nwait 2\nkey Alpha0\nwait 2\nclick 299 292\nwait 2\nclick 921 270\nwait 30\n" +
			"key D\nwait 40\nclick 512 489\nwait 10\nkey A\nwait 40\nkey W\nwait 40\n" + Map + "wait 120\nkey W\nwait 40\n" + Map);
		int[] y = printed.Where(l => l.EndsWith("[MapParty]")).Select(l => int.Parse(l.Split(' ', ',')[2])).ToArray();
		Assert.Equal(new[] { 402, 388 }, y);
		printed = Run(Load + "key Alpha5\nwait 2\nmove 339 295\nwait 2\nscreen\n");
		Assert.Contains(printed, l => l.EndsWith("\"Lever\\n Targets :\\n-> L1 R16 C19 Up - Toggle, Delay = 3s\\n-> L1 R16 C17 North - Toggle, Delay = 3s\""));
	}

	// A lift two cells east of the start, given two stops (0 and 2 m: the Field brush's stop count, the second stop
	// typed) and a lever on the cell between, wired to it. In the test game the party steps onto the lift, but once the
	// lever is pulled the lift is up at its second stop and the party stays on the lever's cell.
	[Fact]
	public void ALeverRaisesALiftToItsNextStop()
	{
		AutoMapping();
		string Paint = Floor + "click 340 300\nclick 380 300\nwait 2\nkey Alpha6\nwait 2\nclick 1006 243\nwait 2\nclick 900 208\nwait 2\n" +
			"click 1008 359\nclick 1008 359\nwait 2\nclick 900 405\nkey Backspace\ntype 2\nkey Return\nwait 2\nmove 379 309\nwait 2\nclick 379 309\nwait 2\n" +
			"key Alpha5\nwait 2\nclick 900 174\nwait 2\nclick 339 295\nwait 2\nmove 384 307\nwait 2\nclick 384 307\nwait 2\nclick 921 330\nwait 2\n" +
			"key Alpha0\nwait 2\nclick 299 292\nwait 2\nclick 921 270\nwait 30\nkey D\nwait 40\n";
		int[] Walk(string lever) => Run(Paint + lever + "wait 300\nkey D\nwait 60\n" + Map)
			.Where(l => l.EndsWith("[MapParty]")).Select(l => int.Parse(l.Split(' ', ',')[1])).ToArray();
		Assert.Equal(new[] { 412 }, Walk(""));
		Assert.Equal(new[] { 398 }, Walk("click 512 489\n"));
	}

	// A teleporter sent to the first cell; a trigger (the Field brush's "Triggered by item" on, the Item brush's bone, "Any
	// sub id") sets it to 1. In the test game the party walks over the trigger and the teleporter stays shut (the map shows
	// it three cells on); loaded back, the trigger's tooltip names its item.
	[Fact]
	public void ATriggerTriggeredOnlyByAnItem()
	{
		AutoMapping();
		string[] printed = Run(Floor + "click 340 300\nclick 380 300\nclick 420 300\nwait 2\nkey Alpha8\nwait 2\nclick 900 172\nwait 2\n" +
			"key Alpha6\nwait 2\nclick 900 149\nwait 2\nmove 419 309\nwait 2\nclick 419 309\nwait 2\nclick 921 305\nwait 2\nmove 299 295\nwait 2\nclick 299 295\nwait 2\n" +
			"click 921 380\nwait 2\nclick 900 123\nwait 2\nclick 921 275\nwait 2\nclick 921 330\nwait 2\nclick 921 430\nwait 2\nmove 379 293\nwait 2\nclick 379 293\nwait 2\n" +
			"click 834 285\nwait 2\nmove 423 305\nwait 2\nclick 423 305\nwait 2\nclick 921 380\nwait 2\nkey F7\nwait 2\n" +
			"key Alpha0\nwait 2\nclick 299 292\nwait 2\nclick 921 270\nwait 30\n" + Map + "key D\nwait 40\nkey D\nwait 40\nkey D\nwait 60\n" + Map);
		string[] at = printed.Where(l => l.EndsWith("[MapParty]")).ToArray();
		Assert.Equal(2, at.Length);
		Assert.NotEqual(at[0], at[1]);
		printed = Run(Load + "key Alpha6\nwait 2\nmove 379 300\nwait 2\nscreen\n");
		Assert.Contains(printed, l => l.Contains("\\nTriggered by 1X\\n[Generic] Bone 1 id. *\\n"));
	}

	// A dialog field (its file typed in the Field brush's "Dialog file") and, on the cell before it, a trigger painted
	// triggered that sets it to 1 when the party walks in. In the test game a step right plays the dialog of
	// data/Dialog; loaded back, the field's tooltip names its dialog.
	[Fact]
	public void ADialogFieldPlaysItsDialog()
	{
		string[] printed = Run(Floor + "click 340 300\nclick 380 300\nwait 2\nkey Alpha6\nwait 2\nclick 900 171\nwait 2\nclick 921 330\nwait 2\n" +
			"type Guardians-Hall\nkey Return\nwait 2\nmove 379 309\nwait 2\nclick 379 309\nwait 2\nclick 900 121\nwait 2\nclick 921 275\nwait 2\n" +
			"move 339 309\nwait 2\nclick 339 309\nwait 2\nclick 834 285\nwait 2\nclick 921 305\nwait 2\nmove 384 307\nwait 2\nclick 384 307\nwait 2\n" +
			"click 921 380\nwait 2\nkey F7\nwait 2\nkey Alpha0\nwait 2\nclick 299 292\nwait 2\nclick 921 270\nwait 30\nkey D\nwait 60\nscreen\n");
		Assert.Contains(printed, l => l.EndsWith("\"The air is cold, and something stirs far below.\""));
		printed = Run(Load + "key Alpha6\nwait 2\nmove 380 310\nwait 2\nscreen\n");
		Assert.Contains(printed, l => l.Contains("\"Dialog \\\"Guardians-Hall\\\"\\n"));
	}

	// A generator (Field brush) set to make the Mob brush's rat, active from the start, at most one alive, one each 0.5 s.
	// In the test game the party, facing it two cells on, is stopped after one step by the rat it made; loaded back,
	// the generator's tooltip shows its settings.
	[Fact]
	public void AGeneratorMakesMobs()
	{
		AutoMapping();
		string[] printed = Run(Floor + "click 340 300\nclick 380 300\nwait 2\nkey Alpha7\nwait 2\nclick 900 120\nwait 2\nkey Alpha6\nwait 2\nclick 900 197\nwait 2\n" +
			"click 921 305\nwait 2\nclick 921 330\nwait 2\nclick 1008 409\n" + string.Concat(Enumerable.Repeat("click 1008 434\n", 5)) +
			"wait 2\nmove 379 309\nwait 2\nclick 379 309\nwait 2\nkey F7\nwait 2\nkey Alpha0\nwait 2\nclick 313 309\nwait 2\nclick 921 270\nwait 300\n" +
			Map + "key W\nwait 40\nkey W\nwait 40\n" + Map);
		int[] x = printed.Where(l => l.EndsWith("[MapParty]")).Select(l => int.Parse(l.Split(' ', ',')[1])).ToArray();
		Assert.Equal(new[] { 384, 398 }, x);
		printed = Run(Load + "key Alpha6\nwait 2\nmove 380 310\nwait 2\nscreen\n");
		Assert.Contains(printed, l => l.EndsWith("\\n1x Rat / 1\\nMax total: 4\\nMax alive: 1\\nDelay at start: 0.5s\""));
	}

	// The Edit cells brush selects the cell east of the start; its floor set 1 m higher ("Set cell height"). In the test
	// game the party, facing it, can't step up onto it; loaded back, the cell's tooltip shows its height.
	[Fact]
	public void ACellRaisedBySetCellsHeight()
	{
		AutoMapping();
		string[] printed = Run(Floor + "click 340 300\nwait 2\nkey Alpha9\nwait 2\nclick 340 300\nwait 2\n" + string.Concat(Enumerable.Repeat("click 1008 134\n", 10)) +
			"click 921 155\nwait 2\nkey F7\nwait 2\nkey Alpha0\nwait 2\nclick 313 309\nwait 2\nclick 921 270\nwait 30\n" + Map + "key W\nwait 40\n" + Map);
		string[] at = printed.Where(l => l.EndsWith("[MapParty]")).ToArray();
		Assert.Equal(2, at.Length);
		Assert.Equal(at[0], at[1]);
		printed = Run(Load + "key Alpha9\nwait 2\nmove 341 301\nwait 2\nscreen\n");
		Assert.Contains(printed, l => l.EndsWith("\"Floor - \\n1.0m\""));
	}

	// The Dungeon tools' level arrows: a level added after level 1 is shown; "<" goes back to level 1 and the "see
	// other" arrow shows level 2 under it (the grid's corner). Saved there, the dungeon loads back on level 1.
	[Fact]
	public void TheLevelArrows()
	{
		string[] printed = Run("key Alpha0\nwait 2\nclick 921 220\nclick 921 75\nwait 2\nclick 834 304\nwait 2\nclick 1008 334\nwait 2\nscreen\nkey F7\nwait 2\n");
		Assert.Contains("Label 19,723,12,40 \"1\\n2\"", printed);
		Assert.Contains("Button 829,320,184,10 \"See other: 2\"", printed);
		printed = Run(Load + "screen\n");
		Assert.Contains("Label 863,285,120,23 \"Dungeon level 1\"", printed);
		Assert.Contains("Label 15,723,19,40 \"1\\n--\"", printed);
	}
}
