using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

// The start (start/Program.cs) as its user runs it, in a process of its own (the game's once-per-process
// state is its own): arguments and typed commands in, the printed screen out.
public class StartTests : IDisposable
{
	readonly string m_Home = Path.Combine(Path.GetTempPath(), "start-test-" + Guid.NewGuid().ToString("N"));

	public void Dispose()
	{
		if (Directory.Exists(m_Home)) Directory.Delete(m_Home, true);
	}

	// What the start printed on the console while it ran the commands.
	string Run(string commands)
	{
		return string.Join("\n", StartProcess.Run(m_Home, commands));
	}

	// With no key the game opens its Register page over the main menu; "Back" shows the main
	// menu's buttons, a click on "Start Game" opens the difficulty page, and quitting writes
	// Dungeon.ini in the chosen folder.
	[Fact]
	public void OpensTheMainMenuAnswersAClickAndQuittingWritesTheIniInTheHomeFolder()
	{
		string[] printed = Run("screen\n" + "click 916 730\nscreen\n" + "click 512 339\nscreen\n" + "quit\n").Split('\n');

		int register = Array.FindIndex(printed, l => l.EndsWith("\"<b>Register</b>\""));
		int menu = Array.FindIndex(printed, l => l.EndsWith("\"Start Game\""));
		int difficulty = Array.FindIndex(printed, l => l.EndsWith("\"<b>Select Difficulty</b>\""));
		Assert.True(0 <= register && register < menu && menu < difficulty);
		Assert.Contains(printed.Skip(menu).Take(difficulty - menu), l => l.EndsWith("\"Map Editor\""));
		Assert.True(File.Exists(Path.Combine(m_Home, "Dungeon.ini")));
	}
}
