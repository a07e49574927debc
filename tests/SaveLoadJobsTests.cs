using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

// Jobs from the program's start, as a player types them: save a game and load it back
// on a new game of the default dungeon with the default party.
public class SaveLoadJobsTests : IDisposable
{
	readonly string m_Home = Path.Combine(Path.GetTempPath(), "saveload-test-" + Guid.NewGuid().ToString("N"));
	readonly StringWriter m_Log = new StringWriter();
	readonly TextWriter m_Out = Console.Out, m_Err = Console.Error;

	public SaveLoadJobsTests()
	{
		// The menus live as long as the process: the ones a former test left open are closed.
		if (CGame.akf != null && CGame.akf.Active()) CGame.akf.MenuExit();
		Host.Reset();
		HostInput.Reset();
		Host.SetScreenSize(1024, 768);
		Directory.CreateDirectory(m_Home);
		CTooFile.m_BasePath = m_Home;
		CTooFile.m_DataPath = StartProcess.DataFolder();
		ForgetLastSave();
		// The settings, the database and the static tables are made again by the first game to start.
		CGame.ajd = null;
		Console.SetOut(m_Log);
		Console.SetError(m_Log);
		Scenes.Register();
		Host.LoadScene(Scenes.Menu);
		Host.RunFrames(5);
		// Without a licence the registration page is over the main menu.
		ClickText("Back");
	}

	public void Dispose()
	{
		Console.SetOut(m_Out);
		Console.SetError(m_Err);
		if (CGame.akf != null && CGame.akf.Active()) CGame.akf.MenuExit();
		HostInput.Reset();
		ForgetLastSave();
		if (Directory.Exists(m_Home)) Directory.Delete(m_Home, true);
	}

	// The game's settings are read once per process: no last save is left to the next test.
	static void ForgetLastSave()
	{
		CTooIni.Section Game = CGame.ajn != null ? CGame.ajn.FindSection("Game", false, false) : null;
		CTooIni.Entry LastSave = Game != null ? Game.FindEntry("LastSave") : null;
		if (LastSave != null) CGame.ajn.RemoveEntry(LastSave);
	}

	static DrawCall Drawn(string text)
	{
		return HostInput.LastFrame.LastOrDefault(d => d.Text == text);
	}

	static DrawCall DrawnStarting(string text)
	{
		return HostInput.LastFrame.LastOrDefault(d => d.Text != null && d.Text.StartsWith(text));
	}

	// As the start's "click": the press and the release each in a frame of their own.
	static void Click(DrawCall shown, string what)
	{
		Assert.True(shown != null, what + " is not on the screen:\n" + HostInput.FormatLastFrame());
		HostInput.MouseMove(shown.Rect.center.x, shown.Rect.center.y);
		HostInput.MouseDown(0);
		Host.Frame();
		HostInput.MouseUp(0);
		Host.Frame();
	}

	static void ClickText(string text) { Click(Drawn(text), "\"" + text + "\""); }

	static void Key(KeyCode key)
	{
		HostInput.KeyDown(key);
		Host.Frame();
		HostInput.KeyUp(key);
		Host.Frame();
	}

	string SavePath(string name) { return Path.Combine(m_Home, "Saves", name + ".sav"); }

	static CParty Party { get { return CGame.Get().ako; } }

	// "Start Game", "Normal", then the default party: the party stands at the dungeon's entrance.
	static void NewGameWithDefaultParty()
	{
		ClickText("Start Game");
		ClickText("Normal");
		Host.RunFrames(10);
		ClickText("Default party");
		Host.RunFrames(20);
	}

	// The in-game menu's "Save Game" page, "New save", the name typed and "Ok".
	static void SaveAs(string name)
	{
		Key(KeyCode.Escape);
		ClickText("Save Game");
		Click(DrawnStarting("<color=#50C0ff>New save"), "New save");
		for (int i = 0; i < 10; i++) Key(KeyCode.Backspace);
		HostInput.TypeText(name);
		Host.Frame();
		ClickText("Ok");
	}

	static string State()
	{
		CParty P = Party;
		return P.aso.bej + "," + P.aso.a + "," + P.aso.B + "," + P.aso.bek + " | "
			+ string.Join(";", P.bvt.Select(t => t.cio + ":" + string.Join(",", t.cih.Select(g => g == null ? "-" : g.axi.axu)))) + " | "
			+ string.Join(",", P.InventorySlots.Where(s => s.A != null).Select(s => s.A.axi.axu));
	}

	static CItem NewItem(CItemDesc.Z Type, string Name)
	{
		return new CItem(CGame.ajd.GetItem(Type, Name), 1, CItemDesc.cb.a, 0, -1, 0, 0, null, CItemDesc.AffixTable.e);
	}

	// A named save (an empty name is not taken), its overwrite after the confirm, the quick-save key;
	// each file starts with the header and the last save is in the settings.
	[Fact]
	public void TheGameIsSavedUnderItsNameOverwrittenAfterTheConfirmAndByTheQuickSaveKey()
	{
		NewGameWithDefaultParty();

		Key(KeyCode.Escape);
		ClickText("Save Game");
		Click(DrawnStarting("<color=#50C0ff>New save"), "New save");
		for (int i = 0; i < 10; i++) Key(KeyCode.Backspace);
		ClickText("Ok");
		Assert.False(Directory.Exists(Path.Combine(m_Home, "Saves")) && Directory.EnumerateFiles(Path.Combine(m_Home, "Saves")).Any());
		HostInput.TypeText("Crypt/1");
		Host.Frame();
		ClickText("Ok");
		byte[] Saved = File.ReadAllBytes(SavePath("Crypt1"));
		Assert.Equal("DungeonBreaker1-c", Encoding.ASCII.GetString(Saved, 1, Saved[0]));
		Assert.Equal("Crypt1", CGame.ajn.GetString("Game", "LastSave"));
		Assert.NotNull(Drawn("Game saved: Crypt1"));

		Key(KeyCode.Escape);
		ClickText("Save Game");
		Click(DrawnStarting("Crypt1 ("), "Crypt1");
		File.Delete(SavePath("Crypt1"));
		ClickText("Overwrite Crypt1");
		Assert.True(File.Exists(SavePath("Crypt1")));

		Key(KeyCode.F5);
		Assert.True(File.Exists(SavePath("Quick")));
		Assert.Equal("Quick", CGame.ajn.GetString("Game", "LastSave"));
		Assert.Contains("Saving game to " + SavePath("Quick"), m_Log.ToString());
	}

	// With the whole party dead CanSave says no: no "Save Game" in the menu and the key saves nothing.
	[Fact]
	public void ADeadPartyCannotSave()
	{
		NewGameWithDefaultParty();
		Key(KeyCode.Escape);
		Assert.NotNull(Drawn("Save Game"));
		Key(KeyCode.Escape);
		foreach (CToon Toon in Party.bvt) Toon.abo = 0;
		Party.NbAlive = 0;

		Key(KeyCode.F5);
		Assert.False(File.Exists(SavePath("Quick")));
		Key(KeyCode.Escape);
		Assert.Null(Drawn("Save Game"));
	}

	// The LoadGame list, "Resume Game" from the main menu and the quick-load key bring back the
	// party's place, members and gear as saved.
	[Fact]
	public void ASaveLoadedFromTheListResumedOrQuickLoadedGivesBackThePartyAsSaved()
	{
		NewGameWithDefaultParty();
		Key(KeyCode.W);
		Host.RunFrames(30);
		CItem Cap = NewItem(CItemDesc.Z.b, "LeatherCap");
		Assert.True(CGame.Get().DropToInventory(Cap, true));
		Assert.True(CGame.Get().DropToInventory(NewItem(CItemDesc.Z.C, "HealthPotion"), true));
		CGame.Get().Equip(Party.bvt[1], Cap.axi, Party.GetInventorySmallestStackIndex(Cap));
		string Saved = State();
		Assert.Contains("LeatherCap", Saved);
		SaveAs("Crypt");
		Assert.True(File.Exists(SavePath("Crypt")));
		Key(KeyCode.E);
		Host.RunFrames(30);
		Assert.True(CGame.Get().DropToInventory(NewItem(CItemDesc.Z.B, "Longsword"), true));
		Assert.NotEqual(Saved, State());

		Key(KeyCode.Escape);
		ClickText("Load Game");
		Click(DrawnStarting("Crypt ("), "Crypt");
		Host.RunFrames(40);
		Assert.Equal(Saved, State());
		Assert.NotNull(Drawn("Game loaded: Crypt"));

		Key(KeyCode.E);
		Host.RunFrames(30);
		Key(KeyCode.F9);
		Host.RunFrames(40);
		Assert.Equal(Saved, State());

		Key(KeyCode.Escape);
		ClickText("Main Menu");
		Host.RunFrames(3);
		ClickText("Resume Game");
		Host.RunFrames(40);
		Assert.Equal(Saved, State());
	}

	// A file whose header is not the game's is refused with its message; a new game starts instead.
	[Fact]
	public void ASaveWithAWrongHeaderIsRefused()
	{
		Directory.CreateDirectory(Path.Combine(m_Home, "Saves"));
		File.WriteAllBytes(SavePath("Bad"), new byte[] { 17 }.Concat(Encoding.ASCII.GetBytes("DungeonBreaker1-x")).Concat(new byte[4]).ToArray());

		ClickText("Load Game");
		Click(DrawnStarting("Bad ("), "Bad");
		Host.RunFrames(20);
		Assert.Contains("Error: Saved game 'Saves/Bad.sav' has wrong header!", m_Log.ToString());
		Assert.NotNull(Drawn("Default party"));
	}

	// With every member dead the game-over page opens; its "Load Last Game" brings the party back
	// alive where it was saved.
	[Fact]
	public void LoadLastGameAfterTheGameOverBringsThePartyBackAlive()
	{
		NewGameWithDefaultParty();
		Key(KeyCode.W);
		Host.RunFrames(30);
		string Saved = State();
		SaveAs("Crypt");
		Key(KeyCode.E);
		Host.RunFrames(30);
		foreach (CToon Toon in Party.bvt) Toon.ApplyDamage(null, null, 100000);
		Assert.Equal(0, Party.NbAlive);
		Host.RunFrames(300);
		ClickText("Load the last game");
		Host.RunFrames(40);
		Assert.Equal(Saved, State());
		Assert.Equal(4, Party.NbAlive);
		Assert.All(Party.bvt, t => Assert.True(t.abo > 0));
		Assert.Null(Drawn("<b>Game Over</b>"));
		Key(KeyCode.E);
		Host.RunFrames(30);
		Assert.NotEqual(Saved, State());
	}

	// The chunks of a save file, by their id, after its header: a short id, an int size, the body.
	static Dictionary<CGame.EChunk, byte[]> Chunks(byte[] File)
	{
		var Chunks = new Dictionary<CGame.EChunk, byte[]>();
		for (int Pos = 1 + File[0]; Pos < File.Length; Pos += 6 + BitConverter.ToInt32(File, Pos + 2))
			Chunks.Add((CGame.EChunk)BitConverter.ToInt16(File, Pos), File.Skip(Pos + 6).Take(BitConverter.ToInt32(File, Pos + 2)).ToArray());
		return Chunks;
	}

	// A save (made in the active pause, so the game's time stands still) quick-loaded and
	// quick-saved again is the same file but for what runs on with the real time: in the Game chunk
	// the elapsed and play times and the real-time stamps (bytes 16-31, 40-47; the game time 0-15 is
	// the same), and the Music chunk, the sounds heard at the moment of saving (the ambience plays on,
	// the load's return to the pause plays its sound again).
	[Fact]
	public void ASaveLoadedAndSavedAgainIsTheSameFileButItsRealTimeClocksAndSounds()
	{
		NewGameWithDefaultParty();
		Key(KeyCode.W);
		Host.RunFrames(40);
		Key(KeyCode.Space);
		Key(KeyCode.F5);
		var Saved = Chunks(File.ReadAllBytes(SavePath("Quick")));
		Key(KeyCode.F9);
		Host.RunFrames(40);
		Key(KeyCode.F5);
		var Again = Chunks(File.ReadAllBytes(SavePath("Quick")));

		Assert.Equal(Saved.Keys, Again.Keys);
		foreach (var Game in new[] { Saved[CGame.EChunk.Game], Again[CGame.EChunk.Game] })
		{
			Array.Clear(Game, 16, 16);
			Array.Clear(Game, 40, 8);
		}
		foreach (CGame.EChunk Chunk in Saved.Keys.Where(c => c != CGame.EChunk.Music))
			Assert.True(Saved[Chunk].SequenceEqual(Again[Chunk]), Chunk + " differs");
	}

	static void ClickAt(float X, float Y, int Button)
	{
		HostInput.MouseMove(X, Y);
		HostInput.MouseDown(Button);
		Host.Frame();
		HostInput.MouseUp(Button);
		Host.Frame();
	}

	// Where an object of the dungeon is on the screen, clicked there.
	static void ClickOn(GameObject Obj, int Button)
	{
		Vector3 P = CGui.WorldToScreenPoint(Obj.GetComponentInChildren<Collider>().bounds.center);
		ClickAt(P.x, P.y, Button);
	}

	static CLevel.m Cell(int Level, int Row, int Col) { return CGame.Get().akp.GetCell(new CLocation(Level, Row, Col, b.v.C, false)); }

	// A note on the map, the door opened by its button, the sword taken from beyond it and the
	// rat of the second level killed are, after a quick load, as saved, not as the dungeon's files
	// have them (no note, door shut, sword on the floor, rat alive).
	[Fact]
	public void AfterALoadTheNotesDoorItemAndKilledMobAreThoseSaved()
	{
		NewGameWithDefaultParty();
		Key(KeyCode.M);
		ClickAt(300, 500, 0);
		HostInput.TypeText("Lever here");
		Host.Frame();
		Key(KeyCode.Return);
		Key(KeyCode.M);
		Key(KeyCode.W);
		Key(KeyCode.E);
		Host.RunFrames(40);
		ClickOn(Cell(0, 2, 1).bdn[(int)b.v.B].bax.bas.bau, 0);
		Key(KeyCode.Q);
		Host.RunFrames(40);
		ClickOn((Cell(0, 2, 2).bdp.A as CItem).afp.gameObject, 1);
		(Cell(1, 3, 4).bdz.bun.A as CMob).ApplyDamage(Party.bvt[0], null, 100000);
		Host.RunFrames(300);
		Key(KeyCode.F5);

		Key(KeyCode.F9);
		Host.RunFrames(40);
		Assert.Contains("Loading game from Saves/Quick.sav", m_Log.ToString());
		Assert.Equal("Lever here", (CGame.Get().akp.GetLevel(0).azj.A as CLevel.z).A);
		Assert.Equal(b.X.B, Cell(0, 2, 1).bdn[(int)b.v.a].bay.GetState());
		Assert.True(Cell(0, 2, 2).bdp == null || Cell(0, 2, 2).bdp.Count == 0);
		Assert.Contains(Party.InventorySlots, s => s.A != null && s.A.axi.axu == "Longsword");
		Assert.Null(Cell(1, 3, 4).bdz);
		Assert.Equal(1, CGame.Get().akp.GetLevel(1).azi.Count);
	}
}
