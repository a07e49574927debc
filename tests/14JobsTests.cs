using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

// Issue 14's jobs on the shipped dungeon "Guardians", driven with the mouse as the player does it.
public class Issue14JobsTests : IDisposable
{
	readonly string m_Home = Path.Combine(Path.GetTempPath(), "jobs14-test-" + Guid.NewGuid().ToString("N"));
	CGame m_Game;
	CMap m_Map;

	public Issue14JobsTests()
	{
		Host.Reset();
		HostInput.Reset();
		Host.SetScreenSize(1024, 768);
		// What the mouse is over or drags, as a former test may have left it.
		CGuiEntity.A = null;
		CGuiItem.A = null;
		CGuiItem.awc = null;
		Directory.CreateDirectory(m_Home);
		CTooFile.m_BasePath = m_Home;
		CTooFile.m_DataPath = DataFolder();
		UnityEngine.Random.seed = 7;
		Scenes.Register();
	}

	public void Dispose()
	{
		CTooIni.Section Game = CGame.ajn != null ? CGame.ajn.FindSection("Game", false, false) : null;
		CTooIni.Entry LastSave = Game != null ? Game.FindEntry("LastSave") : null;
		if (LastSave != null)
			CGame.ajn.RemoveEntry(LastSave);
		HostInput.Reset();
		if (Directory.Exists(m_Home)) Directory.Delete(m_Home, true);
	}

	static string DataFolder([CallerFilePath] string here = "")
	{
		return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(here), "..", "data"));
	}

	static void Run(int Frames)
	{
		for (int i = 0; i < Frames; i++) Host.Frame();
	}

	void StartGame()
	{
		CGameState.B = "Guardians";
		CGameState.arv = -1;
		CGameState.m_SaveName = null;
		CGame.ajd = null;
		Host.LoadScene("Game");
		Host.Frame();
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

	// Where an object of the dungeon is on the game's 1024x768 screen.
	static Vector3 OnScreen(GameObject Go)
	{
		Collider Col = Go.GetComponentInChildren<Collider>();
		Vector3 P = CGui.WorldToScreenPoint(Col != null ? Col.bounds.center : Go.transform.position);
		return P;
	}

	static void Click(Vector3 P, int Button = 0)
	{
		HostInput.MouseMove(P.x, P.y);
		HostInput.MouseDown(Button);
		Host.Frame();
		HostInput.MouseUp(Button);
		Host.Frame();
	}

	// Walks in front of the button (cell 2,1 facing south): the first step of the hall, a turn.
	void FaceTheButton()
	{
		Command(c.j.a);
		Command(c.j.c);
		Command(c.j.c);
		Command(c.j.c);
	}

	GameObject Button()
	{
		return Cell(0, 2, 1).bdn[(int)b.v.B].bax.bas.bau;
	}

	// J7: a click on the wall's button opens the door east of the hall; the party goes through.
	[Fact]
	public void AClickOnTheWallButtonOpensTheDoor()
	{
		StartGame();
		FaceTheButton();
		CLevel.E Door = Cell(0, 2, 1).bdn[(int)b.v.a].bay;
		Assert.Equal(b.X.A, Door.GetState());

		Click(OnScreen(Button()));
		Run(40);
		Assert.Equal(b.X.B, Door.GetState());
		Command(c.j.c);
		Command(c.j.a);
		Assert.Equal(2, m_Game.ako.aso.B);
	}

	// J8: right-click on the sword lying beyond the open door: into the inventory, off the floor,
	// its weight carried, the notification shown; the key further on goes to the key ring.
	[Fact]
	public void RightClickPicksUpTheSwordIntoTheInventoryAndTheKeyOntoTheKeyRing()
	{
		StartGame();
		FaceTheButton();
		Click(OnScreen(Button()));
		Command(c.j.c);
		CItem Sword = Cell(0, 2, 2).bdp.A as CItem;
		float Weight = m_Game.ako.InventoryWeight;

		Click(OnScreen(Sword.afp.gameObject), 1);
		Run(5);
		Assert.Same(Sword, m_Game.ako.InventorySlots[0].A);
		Assert.Equal(Weight + Sword.axi.ayi, m_Game.ako.InventoryWeight);
		Assert.Equal(0, Cell(0, 2, 2).bdp.Count);
		Assert.Contains("Longsword put in the inventory", HostInput.FormatLastFrame());

		// On the plate (2,3), facing the key (2,4).
		m_Game.ako.SetLocation(new CLocation(0, 2, 3, b.v.a, false));
		Run(10);
		CItem Key = Cell(0, 2, 4).bdp.A as CItem;
		Assert.Equal("IronKey", Key.axi.axu);
		Click(OnScreen(Key.afp.gameObject), 1);
		Run(5);
		Assert.Contains(Key, m_Game.ako.KeyRing.Cast<CItem>());
		Assert.Equal(0, Cell(0, 2, 4).bdp.Count);
		Assert.Same(Sword, m_Game.ako.InventorySlots[0].A);
	}

	// J8: the sword dragged with the left button along into the party's cell and let go there: it
	// lies in the party's cell, no longer in its own.
	[Fact]
	public void ADraggedItemDroppedOnTheFloorLiesInThePartysCell()
	{
		StartGame();
		FaceTheButton();
		Click(OnScreen(Button()));
		Command(c.j.c);
		CItem Sword = Cell(0, 2, 2).bdp.A as CItem;
		Vector3 P = OnScreen(Sword.afp.gameObject);

		HostInput.MouseMove(P.x, P.y);
		HostInput.MouseDown(0);
		Run(3);
		Assert.Same(Sword.afv, CGuiItem.A);
		HostInput.MouseMove(P.x, P.y + 100f);
		Run(3);
		HostInput.MouseUp(0);
		Run(30);
		Assert.Null(CGuiItem.A);
		Assert.Equal(0, Cell(0, 2, 2).bdp.Count);
		Assert.Same(Sword, Cell(0, 2, 1).bdp.A);
		Assert.Equal(1, Sword.axo.B);
	}

	// J9: on the character sheet (key C) the sword is dragged from the inventory onto the main hand
	// of the selected toon, then a right-click on that slot takes it back into the inventory.
	[Fact]
	public void TheSwordIsEquippedByDragAndUnequippedByRightClick()
	{
		StartGame();
		FaceTheButton();
		Click(OnScreen(Button()));
		Command(c.j.c);
		CItem Sword = Cell(0, 2, 2).bdp.A as CItem;
		Click(OnScreen(Sword.afp.gameObject), 1);
		Run(5);
		HostInput.KeyDown(KeyCode.C);
		Host.Frame();
		HostInput.KeyUp(KeyCode.C);
		Run(5);
		Assert.Contains("[SlotMainHand]", HostInput.FormatLastFrame());

		HostInput.MouseMove(533f, 237f);
		HostInput.MouseDown(0);
		Run(2);
		HostInput.MouseMove(313f, 467f);
		Run(2);
		HostInput.MouseUp(0);
		Run(5);
		Assert.Contains(Sword, m_Game.anv.cih);
		Assert.Null(m_Game.ako.InventorySlots[0].A);
		Assert.Contains("Texture 292,446,43,43 [LongswordCommon]", HostInput.FormatLastFrame());

		Click(new Vector3(313f, 467f, 0f), 1);
		Run(5);
		Assert.DoesNotContain(Sword, m_Game.anv.cih);
		Assert.Same(Sword, m_Game.ako.InventorySlots[0].A);
	}
}
