using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Xunit;

// Issue 18 (E1, E2, E8, E9): the map editor, entered from the main menu's "Map Editor" button; each run from the start
// (Start.dll in a process of its own), typed commands in, the printed screen, the log and the files out.
public class Issue18JobsTests : IDisposable
{
	readonly string m_Home = Path.Combine(Path.GetTempPath(), "jobs18-test-" + Guid.NewGuid().ToString("N"));

	// Register page "Back", main menu "Map Editor", then Return: the Register page's key field kept the keyboard and
	// the editor takes its keys only once the focus is let go (Return does it, CMapEditor.OnGUI).
	const string Enter = "click 916 730\nclick 512 564\nwait 10\nkey Return\n";
	// The "Dungeon" brush (key 0) shows the dungeon's name and the level and dungeon tools under the panel.
	const string DungeonTools = "key Alpha0\n";

	public Issue18JobsTests() { Directory.CreateDirectory(m_Home); }

	public void Dispose()
	{
		if (Directory.Exists(m_Home)) Directory.Delete(m_Home, true);
	}

	static string DataFolder([CallerFilePath] string here = "")
	{
		return Path.Combine(Path.GetDirectoryName(here), "..", "data");
	}

	string[] Run(string commands, string home = null)
	{
		var start = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
		foreach (string a in new[] { Path.Combine(AppContext.BaseDirectory, "Start.dll"), "--home", home ?? m_Home, "--data", DataFolder() })
			start.ArgumentList.Add(a);
		using (Process p = Process.Start(start))
		{
			p.StandardInput.Write(Enter + commands + "quit\n");
			p.StandardInput.Close();
			var errors = p.StandardError.ReadToEndAsync();
			string printed = p.StandardOutput.ReadToEnd();
			Assert.True(p.WaitForExit(60000));
			Assert.Equal(0, p.ExitCode);
			Assert.DoesNotContain("Exception", errors.Result + printed);
			return (printed + errors.Result).Split('\n').Select(l => l.TrimEnd('\r')).ToArray();
		}
	}

	// The corner of the grid shows the edited level over the other level shown ("--": none).
	static string[] Corners(string[] printed)
	{
		return printed.Where(l => l.StartsWith("Label ") && l.EndsWith("\\n--\"") || System.Text.RegularExpressions.Regex.IsMatch(l, "^Label .*\"\\d+\\\\n\\d+\"$")).ToArray();
	}

	// E1: the editor opens on an empty level 1; "Add level" / "After the level 1" makes a level 2 and shows it (with
	// level 1 under it), PageDown goes on past the last level back to level 1, and two Right arrows pan two columns.
	[Fact]
	public void E1_EnterTheEditorAddAndChangeLevelAndPan()
	{
		string[] printed = Run("screen\n" + DungeonTools + "click 921 220\nscreen\nclick 921 75\nwait 2\nscreen\n" +
			"key PageDown\nkey RightArrow\nkey RightArrow\nwait 2\nscreen\n");
		Assert.Contains(printed, l => l == "Button 829,65,184,20 \"After the level 1\"");
		Assert.Equal(new[] { "1\\n--", "1\\n--", "2\\n1", "1\\n--" }, Corners(printed).Select(l => l.Substring(l.IndexOf('"') + 1).TrimEnd('"')).ToArray());
		Assert.EndsWith("\"-1\"", printed.First(l => l.StartsWith("HorizontalSlider")));
		Assert.EndsWith("\"1\"", printed.Last(l => l.StartsWith("HorizontalSlider")));
	}

	// E2: the Floor brush (key 1, its asset "Floor" chosen) paints the cells clicked on the grid; the saved level
	// (F7 saves the dungeon) holds them: it is larger than the same level saved unpainted.
	[Fact]
	public void E2_TheFloorBrushPaintsTheClickedCells()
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

	// E8 and E9: the name field keeps only letters, digits, '-' and '_' ("My Dungeon!" -> MyDungeon); "Save dungeon"
	// writes Maps/MyDungeon.ini (2 levels, the editor's view) and its level files and says so; the next start lists it
	// under "Load dungeon" and loading it gives its 2 levels back, on the level it was saved on.
	[Fact]
	public void E8_SaveTheDungeonUnderItsNameAndE9_LoadItBack()
	{
		string[] printed = Run(DungeonTools + "click 921 220\nclick 921 75\nwait 2\nclick 921 70\n" +
			string.Concat(Enumerable.Repeat("key Backspace\n", 14)) + "type My Dungeon!\nkey Return\nclick 921 145\nwait 2\nscreen\n");
		Assert.Contains(printed, l => l == "TextField 829,60,184,20 \"MyDungeon\"");
		Assert.Contains(printed, l => l.EndsWith("\"Dungeon saved: Maps/MyDungeon.ini\""));
		string ini = File.ReadAllText(Path.Combine(m_Home, "Maps", "MyDungeon.ini"));
		Assert.Matches("(?m)^NbLevel\\t*=\\t2\\r?$", ini);
		Assert.Matches("(?m)^Level\\t*=\\t1\\r?$", ini);
		Assert.True(File.Exists(Path.Combine(m_Home, "Maps", "Level02.lvl")));

		printed = Run(DungeonTools + "click 921 170\nscreen\nclick 921 125\nwait 5\nscreen\n");
		Assert.Contains(printed, l => l == "Button 829,115,184,20 \"MyDungeon\"");
		Assert.Contains(printed, l => l == "TextField 829,60,184,20 \"MyDungeon\"");
		Assert.Equal("2\\n--", Corners(printed).Last().Split('"')[1]);
	}
}
