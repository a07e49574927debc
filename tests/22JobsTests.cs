using System;
using System.IO;
using System.Linq;
using Xunit;

// Issue 22: the map editor's panel settings, the kinds of asset, the centre trigger's tooltip; each run from the start
// (Start.dll in a process of its own), typed commands in, the printed screen out.
public class Issue22JobsTests : IDisposable
{
	readonly string m_Home = Path.Combine(Path.GetTempPath(), "jobs22-test-" + Guid.NewGuid().ToString("N"));

	// Register page "Back", main menu "Map Editor", Return lets the key field's focus go; a floor painted at 300 300.
	const string Enter = "click 916 730\nclick 512 564\nwait 10\nkey Return\nkey Alpha1\nclick 300 300\nwait 2\n";
	// "Load dungeon" (the "Dungeon" brush's tools), then the dungeon saved in the home folder.
	const string Load = "key Alpha0\nwait 2\nclick 921 170\nwait 2\nclick 921 125\nwait 5\n";

	public Issue22JobsTests() { Directory.CreateDirectory(m_Home); }

	public void Dispose()
	{
		if (Directory.Exists(m_Home)) Directory.Delete(m_Home, true);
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
		Run("key Alpha6\nwait 2\nclick 900 121\nwait 2\nmove 299 309\nwait 2\nclick 299 309\nwait 2\nclick 921 380\nwait 2\nkey F7\nwait 2\n");
		string[] printed = Run(Load + "key Alpha6\nwait 2\nmove 300 310\nwait 2\nscreen\n");
		Assert.Contains(printed, l => l.EndsWith("\\nTriggering dir: Center\\nNot a remote trigger\""));
	}
}
