using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

// The dungeon's levels on the shipped dungeon "Guardians", in the game scene the start builds:
// level 1 is a hall (row 2, columns 0-5) with a button opening a door, a dialog field, a sword, a
// pressure plate holding a second door open, a key and a teleporter, and a pit shaft north of
// (2,1); level 2 lies under it with the lift back up, a hall and a rat.
public class LevelTests : IDisposable
{
	readonly string m_Home = Path.Combine(Path.GetTempPath(), "level-test-" + Guid.NewGuid().ToString("N"));
	CGame m_Game;
	CMap m_Map;

	public LevelTests()
	{
		InProcessGame.Begin(m_Home);
		// The rat's model, as the engine's prefab holds it: an animation and a body.
		Host.RegisterPrefab("Models/Mob/Rat", go => {
			go.AddComponent<Animation>();
			go.AddComponent<Rigidbody>().isKinematic = true;
			go.AddComponent<BoxCollider>().isTrigger = true;
		});
	}

	// The game's settings are read once per process and shared by the tests: the saves made here
	// (the level autosaves too) leave no last save behind them.
	public void Dispose()
	{
		InProcessGame.End(m_Home);
	}

	static void Run(int Frames)
	{
		for (int i = 0; i < Frames; i++) Host.Frame();
	}

	// The game scene on the default dungeon, its levels built; the party is taken as made, so the
	// party creation menu stays shut.
	void StartGame()
	{
		InProcessGame.LoadGame();
		m_Game = CGame.Get();
		m_Map = m_Game.akp;
		m_Game.alm = a.z.A;
		Run(30);
	}

	CLevel.m Cell(int Level, int Row, int Col)
	{
		return m_Map.GetCell(new CLocation(Level, Row, Col, b.v.C, false));
	}

	void Command(c.j Command, int Frames = 40)
	{
		m_Game.ako.Process(Command);
		Run(Frames);
	}

	[Fact]
	public void ShippedDungeonLoadsWithItsLevelsCellsAndWalls()
	{
		StartGame();

		Assert.Equal(2, m_Map.m_NbLevel);
		Assert.True(m_Game.ako.aso.Match(new CLocation(0, 2, 0, b.v.a, false)));
		CLevel.m Hall = Cell(0, 2, 1);
		Assert.Equal(CLevel.e.F.D, Hall.bdn[(int)b.v.a].GetType());
		Assert.Equal(b.X.A, Hall.bdn[(int)b.v.a].bay.GetState());
		Assert.Equal(CLevel.e.F.b, Hall.bdn[(int)b.v.B].GetType());
		Assert.Equal(CLevel.c.D.B, Hall.bdn[(int)b.v.B].bax.bar);
		Assert.NotNull(Hall.bdn[(int)b.v.B].bax.bas.bau.GetComponent<CGuiClickable>());
		Assert.Equal(CLevel.e.F.a, Hall.bdn[(int)b.v.b].GetType());
		Assert.Equal(CLevel.m.n.D, Cell(0, 2, 3).bdl);
		Assert.Equal("Longsword", (Cell(0, 2, 2).bdp.A as CItem).axi.axu);
		// The pit opens onto level 2, whose lift cell opens up onto it.
		Assert.Equal(1, Cell(0, 3, 1).bdy);
		Assert.Equal(0, Cell(1, 3, 1).B);
		Assert.IsType<CLevel.l>(Cell(1, 3, 1).bds);
		Assert.Equal("Rat", (Cell(1, 3, 4).bdz.bun.A as CMob).brb.bsl);
		Assert.Null(Cell(0, 1, 1));
	}

	[Fact]
	public void DungeonSavesUnchangedAndLoadsBackWhatWasSaved()
	{
		StartGame();

		m_Map.SaveDungeon();
		foreach (string Name in new[] { "Guardians.ini", "Guardians01.lvl", "Guardians02.lvl" })
			Assert.Equal(File.ReadAllBytes(Path.Combine(StartProcess.DataFolder(), "Maps", Name)), File.ReadAllBytes(Path.Combine(m_Home, "Maps", Name)));

		// A cell painted as the editor does it is in the user's file, read before the shipped one.
		CLevel Level = m_Map.m_Levels[0];
		Level.SetCell(3 - Level.ayz, 0 - Level.d, CEnv.p.A, 0, 1, 0, b.Y.a);
		m_Map.SaveDungeon();
		byte[] Saved = File.ReadAllBytes(Path.Combine(m_Home, "Maps", "Guardians01.lvl"));
		m_Map.LoadDungeon("Guardians", false, true);
		Assert.True(CLevel.Valid(Cell(0, 3, 0)));
		Assert.Equal(CLevel.e.F.a, Cell(0, 2, 0).bdn[(int)b.v.A].GetType());
		m_Map.SaveDungeon();
		Assert.Equal(Saved, File.ReadAllBytes(Path.Combine(m_Home, "Maps", "Guardians01.lvl")));
	}

	[Fact]
	public void PlateFiresWhenSomethingLandsOnItAndReleasesWhenItLeaves()
	{
		StartGame();
		CLevel.m Plate = Cell(0, 2, 3);
		CLevel.E Door = Cell(0, 2, 4).bdn[(int)b.v.a].bay;
		GameObject Box = new GameObject("Box");
		Box.AddComponent<BoxCollider>().size = new Vector3(0.3f, 0.3f, 0.3f);
		Box.AddComponent<Rigidbody>();
		Box.transform.position = Plate.bdm.bau.transform.position + new Vector3(0f, 2f, 0f);
		Run(3);
		Assert.Equal(b.X.A, Door.GetState());

		Box.transform.position = Plate.bdm.bau.transform.position + new Vector3(0f, 0.1f, 0f);
		Run(3);
		Assert.Equal(1, Plate.bdm.bau.GetComponentInChildren<CPlateTrigger>().Count);
		Assert.Equal(b.X.B, Door.GetState());

		Box.transform.position += new Vector3(0f, 2f, 0f);
		Run(3);
		Assert.Equal(b.X.A, Door.GetState());
		Assert.Equal(b.X.A, Plate.bdq.GetState());
	}

	[Fact]
	public void TheButtonOpensTheDoorThatBlocksTheWayAndTheNextStepStartsTheHallsDialog()
	{
		StartGame();
		CLevel.m Hall = Cell(0, 2, 1);

		Command(c.j.a);
		Assert.Equal(1, m_Game.ako.aso.B);
		Command(c.j.a);
		Assert.Equal(1, m_Game.ako.aso.B);
		Assert.True(m_Game.ako.MoveBlocked);

		m_Map.Clicked(Hall.bdn[(int)b.v.B].bax.bas.bau.GetComponent<CGuiClickable>());
		Assert.Equal(b.X.B, Hall.bdn[(int)b.v.a].bay.GetState());
		Command(c.j.a);
		Assert.Equal(2, m_Game.ako.aso.B);
		Assert.True(m_Game.akq.IsDialogRunning());
	}

	[Fact]
	public void ThePartyFallsDownThePitAndTheLiftTakesItBackUp()
	{
		StartGame();
		Command(c.j.a);
		Command(c.j.c);

		Command(c.j.a, 120);
		Assert.True(m_Game.ako.aso.Match(new CLocation(1, 3, 1, b.v.A, false)));
		Assert.Equal(-3f, m_Game.ako.ast.y, 3);
		// The first visit of level 2 saves the game.
		Assert.True(File.Exists(Path.Combine(m_Home, "Saves", "Guardians-Level02.sav")));

		CLevel.m LiftCell = Cell(1, 3, 1);
		m_Map.Clicked(LiftCell.bdn[(int)b.v.b].bax.bas.bau.GetComponent<CGuiClickable>());
		Run(200);
		Assert.Equal(300, (LiftCell.bds as CLevel.l).B);
		Assert.Equal(0f, m_Game.ako.ast.y, 3);
		Command(c.j.b, 60);
		Assert.True(m_Game.ako.aso.Match(new CLocation(0, 2, 1, b.v.A, false)));
	}

	[Fact]
	public void TheTeleporterSendsThePartyToLevelTwo()
	{
		StartGame();
		m_Game.ako.SetLocation(new CLocation(0, 2, 4, b.v.a, false));
		Cell(0, 2, 4).bdn[(int)b.v.a].bay.Anim(b.X.a, false);

		Command(c.j.a, 60);
		Assert.True(m_Game.ako.aso.Match(new CLocation(1, 3, 3, b.v.a, false)));
	}

	[Fact]
	public void ASavedGameBringsBackTheLevelsDoorsItemsAndMobs()
	{
		StartGame();
		m_Map.Clicked(Cell(0, 2, 1).bdn[(int)b.v.B].bax.bas.bau.GetComponent<CGuiClickable>());
		Cell(0, 2, 2).DeleteItem(Cell(0, 2, 2).bdp.A as CItem);
		m_Game.Save("Level", CGame.h.B);

		m_Game.Load("Level", false, null);
		Run(60);
		m_Map = m_Game.akp;
		Assert.Equal(b.X.B, Cell(0, 2, 1).bdn[(int)b.v.a].bay.GetState());
		Assert.Equal(b.X.A, Cell(0, 2, 4).bdn[(int)b.v.a].bay.GetState());
		Assert.True(Cell(0, 2, 2).bdp == null || Cell(0, 2, 2).bdp.Count == 0);
		Assert.Equal("IronKey", (Cell(0, 2, 4).bdp.A as CItem).axi.axu);
		Assert.Equal(1, Cell(1, 3, 4).bdz.bun.Count);
	}

	// A save with a few bytes past its last chunk, too few for another, is loaded all the same: the
	// load does not hang on the cut-off chunk, and the door opened before saving is open again.
	[Fact]
	public void ASaveWithACutOffChunkAtItsEndIsLoaded()
	{
		StartGame();
		m_Map.Clicked(Cell(0, 2, 1).bdn[(int)b.v.B].bax.bas.bau.GetComponent<CGuiClickable>());
		m_Game.Save("Level", CGame.h.B);
		File.AppendAllText(Path.Combine(m_Home, "Saves", "Level.sav"), "end");

		Assert.True(System.Threading.Tasks.Task.Run(() => { m_Game.Load("Level", false, null); Run(60); }).Wait(30000), "the load hangs");
		m_Map = m_Game.akp;
		Assert.Equal(b.X.B, Cell(0, 2, 1).bdn[(int)b.v.a].bay.GetState());
	}

	[Fact]
	public void AMissingOrForeignLevelFileGivesAnEmptyLevel()
	{
		StartGame();
		// A saved game given the name of a level file.
		CTooFile Fp = CTooFile.Create(Path.Combine(m_Home, "Maps", "Foreign.lvl"));
		Fp.WriteString("DungeonBreaker1-c");
		Fp.WriteInt(0);
		CTooFile.Close(ref Fp);

		foreach (string Name in new[] { "Missing", "Foreign" })
		{
			m_Map.LoadDungeon(Name, false, true);
			Assert.Equal(1, m_Map.m_NbLevel);
			CLevel Level = m_Map.m_Levels[0];
			Assert.Equal(Name, Level.azd);
			Assert.All(Level.azb, Cell => Assert.Null(Cell));
		}
	}

	// A speaker mode chosen on the Audio page in the game restarts the level's ambience with a
	// crossfade; the ambience fades in at most to its volume (AmbienceVol of the ambience rate).
	[Fact]
	public void TheAmbienceRestartedByTheSpeakerModeFadesInNoLouderThanItsVolume()
	{
		StartGame();
		AudioSource Track = CSoundEngine.GetTrack().ASource;
		Assert.True(Track.isPlaying);
		float Volume = CSoundEngine.GetCurrentTrackVolume();

		CSoundEngine.SetSpeakerMode(0);
		for (int i = 0; i < 200; i++) {
			Run(1);
			Assert.InRange(CSoundEngine.GetTrack().ASource.volume, 0f, Volume);
		}
		Assert.Equal(Volume, CSoundEngine.GetTrack().ASource.volume);
	}

	// An environment whose floors and ceilings list a ramp before their "Default" asset: Default is
	// moved first and each asset keeps its own slope (the floor's ramp still linked to the ceiling's
	// ramp), and a corner named with a bare retarget tag ("Pillar-RR") is cleaned to "Pillar".
	[Fact]
	public void AnEnvironmentsDefaultAssetMovesFirstWithItsSlopeAndABareRetargetTagIsCleaned()
	{
		foreach (string Asset in new[] { "Floor/Ramp-1.5_2", "Floor/Default", "Ceiling/Ramp-1.5_2", "Ceiling/Default", "Corner/Pillar-RR" })
			Host.RegisterPrefab("Env/Sloped/" + Asset, go => { });

		CEnv Env = new CEnv("Sloped", 2, null, new CTooIni("Ini/Environment.ini", true));
		foreach (CEnv.p Type in new[] { CEnv.p.A, CEnv.p.a })
		{
			Assert.Equal("Default", Env.GetCleanName(Type, 0));
			Assert.Equal(0f, Env.GetSlope(Type, 0).mHeight);
			Assert.Equal(1.5f, Env.GetSlope(Type, 1).mHeight);
			Assert.Equal(2, Env.GetSlope(Type, 1).mFlags);
		}
		Assert.Equal(1, Env.GetSlope(CEnv.p.A, 1).mMatchingSlope);
		Assert.Equal("Pillar", Env.GetCleanName(CEnv.p.b, 0));
	}

	// A save of both levels, the rat moved up to level 1, is loaded into the dungeon cut down to
	// level 1 by the user's Guardians.ini: level 2's chunks are skipped, and the rat, in level 1's
	// chunk read after them, is back.
	[Fact]
	public void ASaveWithMoreLevelsThanTheDungeonBringsBackTheMobsOfItsFirstLevels()
	{
		StartGame();
		Cell(1, 3, 4).bdz.SetLocation(new CLocation(0, 2, 5, b.v.b, false), true);
		m_Game.Save("Level", CGame.h.B);
		Directory.CreateDirectory(Path.Combine(m_Home, "Maps"));
		File.WriteAllText(Path.Combine(m_Home, "Maps", "Guardians.ini"),
			File.ReadAllText(Path.Combine(StartProcess.DataFolder(), "Maps", "Guardians.ini")).Replace("NbLevel\t\t=\t2", "NbLevel\t\t=\t1"));

		m_Game.Load("Level", false, null);
		Run(60);
		m_Map = m_Game.akp;
		Assert.Equal(1, m_Map.m_NbLevel);
		Assert.NotNull(Cell(0, 2, 5).bdz);
		Assert.Equal("Rat", (Cell(0, 2, 5).bdz.bun.A as CMob).brb.bsl);
	}

	// A query of range 1 in the hall does not leave its cell marked: a wider query (7) from the hall's first cell
	// reaches it, and goes down the pit north of (2,1) to level 2.
	[Fact]
	public void AReachableCellQueryGoesDownThePitAndAShortOneLeavesItsCellToTheNext()
	{
		StartGame();
		CLevel Level = m_Map.m_Levels[0];
		int NbCell;
		m_Map.GetReachableCellInSphere(new CLocation(0, 2, 3, b.v.a, false), Level.GetPos(2, 3), 1f, out NbCell, true);

		CMap.ReachableCell[] Cells = m_Map.GetReachableCellInSphere(new CLocation(0, 2, 1, b.v.a, false), Level.GetPos(2, 1), 7f, out NbCell, true);
		var Reached = new ArraySegment<CMap.ReachableCell>(Cells, 0, NbCell).Select(Found => Found.Cell).ToArray();
		Assert.Contains(Cell(0, 2, 3), Reached);
		Assert.Contains(Cell(1, 3, 1), Reached);
	}

	// A bridge painted in level 2's hall (floor at -3, bridge at -1.5, ceiling at 0): seen from
	// above the bridge, the ceiling is the cell's ceiling, not the bridge.
	[Fact]
	public void TheCeilingAboveABridgeOnTheLowerLevelIsTheCellsCeiling()
	{
		StartGame();
		CLevel Level = m_Map.m_Levels[1];
		CLevel.m Hall = Cell(1, 3, 3);
		Level.SetCell(3 - Level.ayz, 3 - Level.d, CEnv.p.c, Hall.bdm.A, Level.GetEnv(Hall.bdm.A).FindAsset(CEnv.p.c, "Bridge") + 1, 0, b.Y.a);
		Assert.True(Hall.bds.IsBridge());

		Assert.Equal(0f, m_Map.GetGlobalHeight(1, 3, 3, b.v.C, -1f, true));
		Assert.Equal(-1.5f, m_Map.GetGlobalHeight(1, 3, 3, b.v.C, -2f, true));
	}
}
