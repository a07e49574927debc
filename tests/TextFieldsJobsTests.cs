using System;
using System.IO;
using Xunit;

// The menu pages' text fields drawn focused behind their repaint-only background; a coloured description
// wrapped by its shown text. Each run from the start (Start.dll in a process of its own), the printed screen out.
public class TextFieldsJobsTests : IDisposable
{
	readonly string m_Home = Path.Combine(Path.GetTempPath(), "textfields-test-" + Guid.NewGuid().ToString("N"));

	public TextFieldsJobsTests() { Directory.CreateDirectory(m_Home); }

	public void Dispose()
	{
		if (Directory.Exists(m_Home)) Directory.Delete(m_Home, true);
	}

	// The Register page's customer id field, then in a new game the Save Game page's name field ("New save").
	[Fact]
	public void TheRegisterAndSaveFieldsAreDrawnFocused()
	{
		string[] Printed = StartProcess.Run(m_Home, "wait 2\nscreen\nclick 916 730\nclick 512 339\nclick 512 406\nwait 60\nclick 512 354\nwait 60\n"
			+ "key Escape\nwait 5\nclick 512 479\nwait 5\nclick 512 224\nwait 5\nscreen\nquit\n");
		Assert.Contains("TextField 392,454,240,40 focused", Printed);
		Assert.Contains("TextField 287,204,400,40 \"Save\" focused", Printed);
	}

	// A health potion painted in the map editor (Item brush, Consumable) beside the party start, picked up in the test
	// game and pointed at in the inventory: its coloured description stands on one line.
	[Fact]
	public void ThePotionsDescriptionStandsOnOneLine()
	{
		string[] Printed = StartProcess.Run(m_Home, "click 916 730\nclick 512 564\nwait 10\nkey Return\nkey Alpha1\nclick 300 300\nclick 340 300\n"
			+ "key Alpha8\nwait 2\nclick 1004 40\nclick 1004 40\nclick 1004 40\nwait 2\nclick 900 172\nmove 333 303\nclick 333 303\nwait 2\n"
			+ "key Alpha0\nwait 2\nclick 299 292\nclick 921 270\nwait 30\nkey E\nwait 40\nclick 330 660 1\nwait 5\nkey C\nwait 5\nmove 533 237\nwait 3\nscreen\nquit\n");
		Assert.Contains(Printed, l => l.StartsWith("Label ") && l.Contains("\\n<color=#f4bc02>Heals <b><color=#40ff40>60</color></b> health.</color>\\n"));
	}
}
