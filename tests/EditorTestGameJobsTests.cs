using System;
using System.IO;
using System.Linq;
using Xunit;

// The map editor's item trigger, lift, bridge and generator in the test game; each run from the start
// (Start.dll in a process of its own), typed commands in, the printed screen out.
public class EditorTestGameJobsTests : IDisposable
{
	readonly string m_Home = Path.Combine(Path.GetTempPath(), "editortestgame-test-" + Guid.NewGuid().ToString("N"));

	// Register page "Back", main menu "Map Editor", Return lets the key field's focus go.
	const string Enter = "click 916 730\nclick 512 564\nwait 10\nkey Return\n";
	// The Floor brush paints four cells in a row from the one at 300 300.
	const string Floors = "key Alpha1\nclick 300 300\nwait 2\nclick 340 300\nclick 380 300\nclick 420 300\nwait 2\n";
	// "Load dungeon" (the "Dungeon" brush's tools), then the dungeon saved in the home folder.
	const string Load = "key Alpha0\nwait 2\nclick 921 170\nwait 2\nclick 921 125\nwait 5\n";
	// The party's start on the first cell, facing east, and "Test dungeon".
	const string Test = "key Alpha0\nwait 2\nclick 313 309\nwait 2\nclick 921 270\nwait 30\n";
	// The automap (M) printed, then shut: the party's mark [MapParty] tells where it stands.
	const string Map = "key M\nwait 2\nscreen\nkey M\n";

	public EditorTestGameJobsTests()
	{
		Directory.CreateDirectory(m_Home);
		File.WriteAllText(Path.Combine(m_Home, "Dungeon.ini"), "[Game]\nAutoMapping = 1\n");
	}

	public void Dispose()
	{
		if (Directory.Exists(m_Home)) Directory.Delete(m_Home, true);
	}

	string[] Run(string commands)
	{
		return StartProcess.Run(m_Home, Enter + commands + "quit\n");
	}

	// Where the party stands on each automap printed.
	static int[] X(string[] printed)
	{
		return printed.Where(l => l.EndsWith("[MapParty]")).Select(l => int.Parse(l.Split(' ', ',')[1])).ToArray();
	}

	static string Clicks(string at, int n)
	{
		return string.Concat(Enumerable.Repeat("click " + at + "\n", n));
	}

	// A teleporter on the fourth cell sends the party to the second; a trigger on the third, triggered by the Item
	// brush's bone (any sub id), sets it to 1 ("Triggered by item" on in its wiring). The item painted on the second
	// cell's near side is right-clicked into the bag; two steps on, it is let go by the sheet's drop icon, and a step
	// on: the bone sends the party through the teleporter, the health potion (and the party walking over) does not.
	[Fact]
	public void AnItemSetsOffTheTriggerThatTakesIt()
	{
		int[] Walk(string item) => X(Run(Floors + "key Alpha8\nwait 2\nclick 900 172\nwait 2\nkey Alpha6\nwait 2\nclick 900 149\nwait 2\n" +
			"move 419 309\nwait 2\nclick 419 309\nwait 2\nclick 921 305\nwait 2\nmove 353 309\nwait 2\nclick 353 309\nwait 2\nclick 921 380\nwait 2\n" +
			"click 900 123\nwait 2\nclick 921 275\nwait 2\nclick 921 330\nwait 2\nclick 921 430\nwait 2\nmove 379 309\nwait 2\nclick 379 309\nwait 2\n" +
			"click 834 285\nwait 2\nclick 921 355\nwait 2\nmove 423 305\nwait 2\nclick 423 305\nwait 2\nclick 921 380\nwait 2\nkey Alpha8\nwait 2\n" + item +
			"move 332 305\nwait 2\nclick 332 305\nwait 2\nkey F7\nwait 2\n" + Test + "click 314 665 1\nwait 5\nkey W\nwait 60\nkey W\nwait 60\n" +
			"key C\nwait 5\nmove 533 237\ndown Mouse0\nwait 3\nmove 25 301\nwait 3\nup Mouse0\nwait 5\nkey C\nwait 5\nkey W\nwait 90\n" + Map));
		Assert.Equal(new[] { 398 }, Walk(""));
		Assert.Equal(new[] { 427 }, Walk(Clicks("1004 40", 3) + "click 900 172\nwait 2\n"));
	}

	// The fourth cell raised 2 m (Edit cells), the third's ceiling 2 m higher; on it a lift of two stops (0 and 2 m) and
	// a lever on its north wall wired to it. In the test game the party steps onto the lift, pulls the lever and,
	// up at the second stop, steps onto the ledge.
	[Fact]
	public void ALiftAtItsStopMeetsALedgeOfItsHeight()
	{
		int[] x = X(Run(Floors + "key Alpha9\nwait 2\nclick 420 300\nwait 2\n" + Clicks("1008 134", 20) + "click 921 155\nwait 2\nclick 420 300\nwait 2\n" +
			"click 380 300\nwait 2\n" + Clicks("1008 214", 20) + "click 921 260\nwait 2\nkey Alpha6\nwait 2\nclick 1006 243\nwait 2\nclick 900 208\nwait 2\n" +
			"click 1008 359\nclick 1008 359\nwait 2\nclick 900 405\nkey Backspace\ntype 2\nkey Return\nwait 2\nmove 379 309\nwait 2\nclick 379 309\nwait 2\n" +
			"key Alpha5\nwait 2\nclick 900 174\nwait 2\nclick 379 295\nwait 2\nmove 384 307\nwait 2\nclick 384 307\nwait 2\nclick 921 330\nwait 2\n" +
			"key Alpha0\nwait 2\nclick 299 292\nwait 2\nclick 921 270\nwait 30\nkey D\nwait 40\nkey D\nwait 40\nclick 512 489\nwait 300\n" + Map + "key D\nwait 60\n" + Map));
		Assert.Equal(new[] { 412, 427 }, x);
	}

	// A bridge (Field brush, the list scrolled to its end) set 1 m high, saved and loaded back: its tooltip shows it.
	[Fact]
	public void ABridgesHeight()
	{
		Run(Floors + "key Alpha6\nwait 2\nclick 1006 243\nwait 2\nclick 900 183\nwait 2\n" + Clicks("1008 309", 10) + "move 339 309\nwait 2\nclick 339 309\nwait 2\nkey F7\nwait 2\n");
		string[] printed = Run(Load + "key Alpha6\nwait 2\nmove 340 310\nwait 2\nscreen\n");
		Assert.Contains(printed, l => l.EndsWith("\"Bridge\\nTrigger value: 1\\nClosed triggered\\nHeight: 1m\\nFloor: Floor\""));
	}

	// A generator left on the panel's defaults (the Mob brush on Auto: "1x * / 1"), active from the start, two cells
	// east of the party: in the test game the party is stopped after one step by the mob it made; loaded back into
	// the editor, the Mob brush counts the level's XP.
	[Fact]
	public void AGeneratorOnAnyMobMakesOne()
	{
		Assert.Equal(new[] { 384, 398 }, X(Run("key Alpha1\nclick 300 300\nwait 2\nclick 340 300\nclick 380 300\nwait 2\nkey Alpha6\nwait 2\nclick 900 197\nwait 2\n" +
			"click 921 305\nwait 2\nclick 921 330\nwait 2\nmove 379 309\nwait 2\nclick 379 309\nwait 2\nkey F7\nwait 2\n" + Test + "wait 270\n" + Map +
			"key W\nwait 40\nkey W\nwait 40\n" + Map)));
		Assert.Contains("Label 844,470,158,23 \"Total xp in level: 0\"", Run(Load + "key Alpha7\nwait 2\nscreen\n"));
	}
}
