using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine.StandIn;
using Xunit;

// Files, texts and the language: the user's folder is a temp folder, the data folder the repo's.
public class FilesTests : IDisposable
{
	readonly string m_Home = Path.Combine(Path.GetTempPath(), "files-test-" + Guid.NewGuid().ToString("N"));
	readonly string m_Data = Path.Combine(Path.GetTempPath(), "files-data-" + Guid.NewGuid().ToString("N"));

	public FilesTests()
	{
		Host.Reset();
		Directory.CreateDirectory(m_Home);
		CTooFile.m_BasePath = m_Home;
		CTooFile.m_DataPath = StartProcess.DataFolder();
	}

	public void Dispose()
	{
		foreach (string dir in new[] { m_Home, m_Data })
			if (Directory.Exists(dir)) Directory.Delete(dir, true);
	}

	// F1: CGame.Start reads Dungeon.ini from the user's folder and UpdateIni writes it back there.
	[Fact]
	public void DungeonIniIsReadAndWrittenBackWithItsCommentsAndUntouchedLines()
	{
		string before =
			"// My settings\r\n" +
			"[Game]\r\n" +
			"DevMode = 1   // on while I test\r\n" +
			"ShowFps\t= 0\r\n" +
			"[Video]\r\n" +
			"MaxDist = 30\r\n";
		File.WriteAllText(Path.Combine(m_Home, "Dungeon.ini"), before);

		var ini = new CTooIni("Dungeon.ini", true);
		ini.SetExtend(32, 2048);
		Assert.True(ini.GetBool("Game", "DevMode", false));
		Assert.Equal(30, ini.GetInt("Video", "MaxDist", 0));

		ini.SetValue("Game", "ShowFps", true);
		ini.SetValue("Game", "LastSave", "Quick");
		ini.SetValue("Menu", "Lang", "Deutsch");
		Assert.True(ini.Save());

		string after = File.ReadAllText(Path.Combine(m_Home, "Dungeon.ini"));
		Assert.Equal(
			"// My settings\r\n" +
			"[Game]\r\n" +
			"LastSave\t=\tQuick\r\n" +
			"DevMode = 1   // on while I test\r\n" +
			"ShowFps\t= 1\r\n" +
			"[Video]\r\n" +
			"MaxDist = 30\r\n" +
			"\r\n\r\n" +
			"[Menu]\r\n" +
			"Lang\t\t=\tDeutsch\r\n\r\n\r\n", after);
		Assert.False(File.Exists(Path.Combine(m_Home, "Dungeon.ini-new")));

		// The next start reads what was written.
		var next = new CTooIni("Dungeon.ini", true);
		Assert.Equal("Deutsch", next.GetString("Menu", "Lang", null));
		Assert.True(next.GetBool("Game", "ShowFps", false));
	}

	// On a system whose numbers take a decimal comma, the ini's dotted numbers are read as written, by the ini and by
	// its section, and a number set is written back with its dot.
	[Fact]
	public void OnACommaDecimalSystemTheIniNumbersKeepTheirDot()
	{
		CultureInfo Culture = CultureInfo.CurrentCulture;
		CultureInfo.CurrentCulture = new CultureInfo("de-DE");
		try
		{
			File.WriteAllText(Path.Combine(m_Home, "Dungeon.ini"), "[Video]\r\nGamma = 1.5\r\n");
			var ini = new CTooIni("Dungeon.ini", true);
			ini.SetExtend(32, 2048);
			Assert.Equal(1.5f, ini.GetFloat("Video", "Gamma", 1f));
			Assert.Equal(1.5f, ini.FindSection("Video", false, false).GetFloat("Gamma", 1f));
			ini.SetValue("Video", "Gamma", 0.25);
			Assert.True(ini.Save());
			Assert.Equal("[Video]\r\nGamma = 0.25\r\n", File.ReadAllText(Path.Combine(m_Home, "Dungeon.ini")));
		}
		finally
		{
			CultureInfo.CurrentCulture = Culture;
		}
	}

	// The Language page lists Menu/Lang_*.txt and parses the chosen one.
	[Fact]
	public void ChoosingALanguageChangesTheTexts()
	{
		CGame.m_GameTimer = new CStopwatch();
		CMenuSys.ParseLanguageFile("Menu", "English", 0);
		Assert.Equal("Start Game", CMenuSys.GetText("StartGame"));

		string[] names = CToo.FindAllFiles("Menu", "Lang_*.txt", "Languages");
		names = names.Select(n => CTooFile.PutExt(n.Substring(5), string.Empty)).OrderBy(n => n, StringComparer.Ordinal).ToArray();
		Assert.Equal(new[] { "Deutsch", "English" }, names);

		CMenuSys.ParseLanguageFile("Menu", "Deutsch", 0);
		Assert.Equal("Spiel starten", CMenuSys.GetText("StartGame"));
		Assert.Equal("Spiel starten", CMenuSys.GetText(c.b.f));
		Assert.Equal("weiblich", CMenuSys.GetText("SexGender", true, 1));
		// A code the translation lacks shows the English text.
		Assert.Equal("New save", CMenuSys.GetText("NewSave"));
		Assert.Equal("---", CMenuSys.GetText(c.b.A));

		CMenuSys.ParseLanguageFile("Menu", "English", 0);
		Assert.Equal("Start Game", CMenuSys.GetText("StartGame"));
	}

	[Fact]
	public void AMissingLanguageLeavesTheEnglishTexts()
	{
		CGame.m_GameTimer = new CStopwatch();
		CMenuSys.ParseLanguageFile("Menu", "Klingon", 0);
		Assert.Equal("Start Game", CMenuSys.GetText("StartGame"));
		Assert.Equal("---", CMenuSys.GetText(c.b.A));
	}

	// The user's file hides the shipped one of the same name; names match whatever their case, as
	// the code opens "Menu/lang_English.Txt"; GetContent tells where it found the file.
	[Fact]
	public void ReadingTakesTheUserFileFirstThenTheShippedOne()
	{
		Directory.CreateDirectory(Path.Combine(m_Data, "Dialog"));
		File.WriteAllText(Path.Combine(m_Data, "Dialog", "Intro.txt"), "N shipped");
		File.WriteAllText(Path.Combine(m_Data, "Dialog", "Other.txt"), "N other");
		CTooFile.m_DataPath = m_Data;

		Assert.Equal("N shipped", CTooFile.GetContent("Dialog/Intro.txt"));
		Assert.False(CTooFile.chc);

		Directory.CreateDirectory(Path.Combine(m_Home, "dialog"));
		File.WriteAllText(Path.Combine(m_Home, "dialog", "intro.TXT"), "N mine");
		Assert.Equal("N mine", CTooFile.GetContent("Dialog/Intro.txt"));
		Assert.True(CTooFile.chc);
		Assert.Equal("N other", CTooFile.GetContent("Dialog/Other.txt"));

		Assert.Null(CTooFile.GetContent("Dialog/None.txt"));
		Assert.False(CTooFile.chc);
		Assert.Null(CTooFile.OpenText("Dialog/None.txt"));

		string[] found = CTooFile.FindFiles("Dialog", "*.txt").Select(CTooFile.GetName).ToArray();
		Assert.Equal(new[] { "intro.TXT", "Other.txt" }, found);
	}

	// A locked save is found by the lock bytes after the header, patched in place in the
	// file, which keeps its time; without a key nothing unlocks it.
	[Fact]
	public void SavesAreLockedInPlaceAndStayLockedWithoutAKey()
	{
		foreach (string name in new[] { "Quick", "Mine" })
		{
			CTooFile file = CTooFile.Create(CTooFile.GetBasePath() + "Saves/" + name + ".sav");
			file.WriteString("DungeonBreaker1-c");
			file.WriteShort((short)CGame.EChunk.MobNames);
			file.WriteInt(12);
			file.WriteDouble(1.5);
			file.Close();
		}
		DateTime time = new DateTime(2020, 5, 6, 7, 8, 9);
		File.SetLastWriteTime(Path.Combine(m_Home, "Saves", "Mine.sav"), time);

		Assert.True(CToo.CheckTrial(false));
		var menus = new CMenuManager();
		Assert.False(menus.IsLocked("Mine"));
		menus.UnLock(true);
		Assert.True(menus.IsLocked("Mine"));
		Assert.True(menus.IsLocked("Quick"));
		Assert.Equal(time, File.GetLastWriteTime(Path.Combine(m_Home, "Saves", "Mine.sav")));

		CTooFile read = CTooFile.Open("Saves/Mine.sav", FileAccess.Read);
		Assert.Equal("DungeonBreaker1-c", read.ReadString());
		Assert.Equal((short)((int)CGame.EChunk.MobNames ^ 7), read.ReadShort());
		Assert.Equal(12 ^ unchecked((int)0x80001234), read.ReadInt());
		Assert.Equal(1.5, read.ReadDouble());
		Assert.Equal(read.GetSize(), read.GetPosition());
		read.Close();
	}

	// A dungeon dropped in Maps/ is listed after the built-in ones, and each listing (the main menu's, then the
	// editor's "Load dungeon") counts the playable built-in one with it.
	[Fact]
	public void AUserMapIsCountedWithTheBuiltInDungeonsAtEachListing()
	{
		Directory.CreateDirectory(Path.Combine(m_Home, "Maps"));
		File.WriteAllText(Path.Combine(m_Home, "Maps", "Mine.ini"), "[Desc]\r\nNbLevel = 1\r\n");
		CMapEditor.bkx = null;
		CMapEditor.FindAllDungeon(out int first);
		Assert.Equal(new[] { "DG-Menu", "Guardians", "Mine" }, CMapEditor.FindAllDungeon(out int again));
		Assert.Equal(2, first);
		Assert.Equal(2, again);
	}

	// No key is made and nothing passes the check; the version server is never reached.
	[Fact]
	public void WithOrWithoutAKeyFileTheGameIsATrialAndTheVersionCheckFails()
	{
		Assert.True(CToo.CheckTrial(true));
		File.WriteAllText(Path.Combine(m_Home, "Key.txt"), "Name\r\nAnything\r\n");
		Assert.True(CToo.CheckTrial(true));
		Assert.True(CToo.cfx);
		Assert.Null(CToo.b);
		Assert.False(CToo.cga);

		IEnumerator check = CToo.CheckNewBuild(CToo.a.A, null);
		Assert.True(check.MoveNext());
		Assert.True(CToo.cgf);
		Assert.False(check.MoveNext());
		Assert.False(CToo.cgf);
		Assert.Equal(string.Empty, CToo.E);
	}
}
