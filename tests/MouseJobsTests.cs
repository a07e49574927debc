using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

// The player's jobs on the shipped dungeon "Guardians", driven with the mouse as the player does it.
public class MouseJobsTests : IDisposable
{
	readonly string m_Home = Path.Combine(Path.GetTempPath(), "mouse-test-" + Guid.NewGuid().ToString("N"));
	CGame m_Game;
	CMap m_Map;

	public MouseJobsTests()
	{
		InProcessGame.Begin(m_Home);
	}

	public void Dispose()
	{
		InProcessGame.End(m_Home);
	}

	static void Run(int Frames)
	{
		for (int i = 0; i < Frames; i++) Host.Frame();
	}

	// The party is taken as made (the party creation menu stays shut), or, with MakeParty, made
	// by the menu's "Default party" button as the start does it.
	void StartGame(bool MakeParty = false)
	{
		InProcessGame.LoadGame();
		m_Game = CGame.Get();
		m_Map = m_Game.akp;
		if (MakeParty)
		{
			Run(60);
			Click(new Vector3(512f, 354f, 0f));
			Run(60);
			return;
		}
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

	static void Key(KeyCode Key)
	{
		HostInput.KeyDown(Key);
		Host.Frame();
		HostInput.KeyUp(Key);
		Host.Frame();
	}

	// Start.dll in a process of its own from the main menu: the Register page's "Back", "Start Game", "Easy", "Default
	// party", then the commands; the home's settings map every level (the map panel shows where the party is).
	string Play(string Commands)
	{
		File.WriteAllText(Path.Combine(m_Home, "Dungeon.ini"), "[Game]\nAutoMapping\t=\t1\n");
		return string.Join("\n", StartProcess.Run(m_Home, "click 916 730\nclick 512 339\nclick 512 406\nwait 60\nclick 512 354\nwait 60\n" + Commands + "quit\n"));
	}

	// On the open character sheet, the inventory's first item dragged onto the paper doll's main hand.
	static void DragTheFirstItemOntoTheMainHand()
	{
		HostInput.MouseMove(533f, 237f);
		HostInput.MouseDown(0);
		Run(2);
		HostInput.MouseMove(313f, 467f);
		Run(2);
		HostInput.MouseUp(0);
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

	// A click on the wall's button opens the door east of the hall; the party goes through.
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

	// A click on the bare wall beside the button plays the "Check" "Wall" sound (its clip, Sounds/CheckWall, on a
	// channel); a click on the button before does not.
	[Fact]
	public void AClickOnABareWallPlaysCheckWall()
	{
		StartGame();
		FaceTheButton();
		Func<bool> Played = () => CSoundEngine.CHANNEL.Any(Ch => Ch.ASource.clip != null && Ch.ASource.clip.name.EndsWith("CheckWall"));
		foreach (Vector3 P in new[] { OnScreen(Button()), OnScreen(Button()) + new Vector3(300f, 0f, 0f) }) {
			// The mouse comes over it, then clicks.
			HostInput.MouseMove(P.x, P.y);
			Run(2);
			Assert.False(Played());
			Click(P);
		}
		Assert.True(Played());
	}

	// The hall's button given, as a level file carries it, a timed switch on itself (TimedSwitch, delay 2 s, once):
	// the click opens the door, 2 s on the timer runs the button's list again and the door shuts, and it stays shut.
	[Fact]
	public void ATimedSwitchShutsTheDoorAgainAfterItsDelayOnce()
	{
		StartGame();
		FaceTheButton();
		CSwitchTarget Switch = Cell(0, 2, 1).bdn[(int)b.v.B].baz;
		CSwitchLocation Timer = new CSwitchLocation((CSwitchLocation)Switch.A);
		Timer.bek = b.v.B;
		Timer.A = b.w.d;
		Timer.B = 20;
		Timer.a = 1;
		Switch.AddEnd(Timer);
		CLevel.E Door = Cell(0, 2, 1).bdn[(int)b.v.a].bay;

		Click(OnScreen(Button()));
		Run(100);
		Assert.Equal(b.X.B, Door.GetState());
		Run(40);
		Assert.Equal(b.X.A, Door.GetState());
		Run(130);
		Assert.Equal(b.X.A, Door.GetState());
		Assert.Equal(0, m_Game.m_SwitchList.Count);
	}

	// Right-click on the sword lying beyond the open door: into the inventory, off the floor,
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

	// The sword dragged with the left button (listed in the party's cell while it is held) and
	// let go over its own cell: it falls there and is listed there, not in the party's cell.
	[Fact]
	public void ADraggedItemDroppedOnTheFloorLiesInTheCellItFallsInto()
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
		Assert.Same(Sword, Cell(0, 2, 1).bdp.A);
		HostInput.MouseUp(0);
		Run(30);
		Assert.Null(CGuiItem.A);
		Assert.Equal(0, Cell(0, 2, 1).bdp.Count);
		Assert.Same(Sword, Cell(0, 2, 2).bdp.A);
		Assert.Equal(2, Sword.axo.B);
	}

	// The sword picked up with the left button and held, the party turned to the bare wall with the button: pointed at
	// the floor before that wall, the sword stays within the party's cell.
	[Fact]
	public void ASwordHeldBeforeAWallStaysInThePartysCell()
	{
		StartGame();
		FaceTheButton();
		Click(OnScreen(Button()));
		Command(c.j.c);
		Vector3 P = OnScreen((Cell(0, 2, 2).bdp.A as CItem).afp.gameObject);
		HostInput.MouseMove(P.x, P.y);
		HostInput.MouseDown(0);
		Run(3);
		for (int i = 0; i < 3; i++)
			Command(c.j.c);
		HostInput.MouseMove(700f, 500f);
		Run(3);
		Vector3 Held = CGuiItem.A.transform.position;
		Assert.InRange(Held.x, 3.13f, 5.87f);
		Assert.InRange(Held.z, 6.13f, 8.87f);
		HostInput.MouseUp(0);
		Run(30);
	}

	// On the character sheet (key C) the sword is dragged from the inventory onto the main hand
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

		DragTheFirstItemOntoTheMainHand();
		Run(5);
		Assert.Contains(Sword, m_Game.anv.cih);
		Assert.Null(m_Game.ako.InventorySlots[0].A);
		Assert.Contains("Texture 292,446,43,43 [LongswordCommon]", HostInput.FormatLastFrame());

		Click(new Vector3(313f, 467f, 0f), 1);
		Run(5);
		Assert.DoesNotContain(Sword, m_Game.anv.cih);
		Assert.Same(Sword, m_Game.ako.InventorySlots[0].A);
	}

	// Where the map panel (key M) draws the party: "Level N" and the cell's 14-pixel square.
	static void AssertOnTheMap(string Screen, int Level, string Square)
	{
		Assert.Contains("\"<b>Level " + Level + "</b>\"", Screen);
		Assert.Contains("Texture " + Square + ",14,14 [MapParty]", Screen);
	}

	// By the keys: the button opens the hall, the sword is picked up and, from the sheet's inventory, laid on the
	// plate in front (2,3) through the "to the world" icon; walking over the plate and on, the door it holds stays open
	// and the teleporter (2,5) sends the party to level 2 (3,3). Back west to the lift (3,1), its button takes the
	// party up, a step back (south) is the hall's cell (2,1) of level 1.
	[Fact]
	public void ThePlateHeldByTheSwordLetsThePartyToTheTeleporterAndTheLiftTakesItBack()
	{
		string Screen = Play(OpenTheHall + "click 512 591 1\nwait 5\n"
			+ "key W\nwait 60\nclick 37 655\nwait 5\nclick 37 655\nwait 5\n"
			+ "key C\nwait 5\nmove 533 237\ndown Mouse0\nwait 3\nmove 25 237\nwait 3\nmove 512 700\nwait 3\nup Mouse0\nwait 10\n"
			+ "key W\nwait 60\nkey W\nwait 60\nkey W\nwait 90\nkey M\nwait 2\nscreen\nkey M\n"
			+ "key Q\nwait 40\nkey Q\nwait 40\nkey W\nwait 60\nkey W\nwait 60\nclick 512 489\nwait 200\n"
			+ "key E\nwait 40\nkey S\nwait 60\nkey M\nwait 2\nscreen\n");
		string[] Maps = Screen.Split("[MapBg]");
		Assert.Equal(3, Maps.Length);
		AssertOnTheMap(Maps[1], 2, "512,338");
		AssertOnTheMap(Maps[2], 1, "484,345");
	}

	// With the view centred on a move (Controls AutoCenterMouse 2), a step after looking down with the right button
	// brings the pitch back to its rest of 5 and the recentring ends.
	[Fact]
	public void AStepAfterLookingDownBringsTheViewBackToRest()
	{
		StartGame();
		B.A Centre = CGame.m_AutoCenterMouse;
		CGame.m_AutoCenterMouse = B.A.B;
		HostInput.MouseMove(512f, 400f);
		HostInput.MouseDown(1);
		Run(2);
		HostInput.MouseMove(512f, 600f);
		Run(2);
		HostInput.MouseUp(1);
		Run(2);
		Assert.True(m_Game.als.x > 20f, "pitch " + m_Game.als.x);
		Command(c.j.a, 120);
		CGame.m_AutoCenterMouse = Centre;
		Assert.False(m_Game.i);
		Assert.Equal(5f, m_Game.als.x);
	}

	// The HUD's arrows clicked in their middles move and turn the party as the keys do: forward, turn left, forward
	// is the pit north of (2,1), down to the lift's cell (3,1) of level 2.
	[Fact]
	public void TheHudArrowsWalkThePartyIntoThePit()
	{
		AssertOnTheMap(Play("click 512 704\nwait 40\nclick 469 704\nwait 40\nclick 512 704\nwait 130\nkey M\nwait 2\nscreen\n"), 2, "484,338");
	}

	// The hall opened by its button, the party facing east in its cell (2,1), the sword ahead.
	const string OpenTheHall = "key W\nwait 40\nkey E\nwait 40\nclick 512 489\nwait 40\nkey Q\nwait 40\n";

	// By the mouse: the sword dragged from the floor onto the drop zone (bottom right) goes into the inventory, the
	// key right-clicked from the plate goes onto the key ring (the map shows it); from the sheet's inventory, the sword
	// let go on the "drop in the world" icon leaves it, its weight with it.
	[Fact]
	public void TheSwordDraggedOntoTheDropZoneTheKeyOntoTheKeyRingAndTheSwordBackToTheFloor()
	{
		string[] Screens = Play(OpenTheHall + "move 512 591\ndown Mouse0\nwait 3\nmove 968 712\nwait 3\nup Mouse0\nwait 5\n"
			+ "key W\nwait 60\nclick 37 655\nwait 5\nclick 37 655\nwait 5\nkey W\nwait 60\nclick 512 591 1\nwait 5\n"
			+ "key M\nwait 2\nscreen\nkey C\nwait 5\nscreen\nmove 533 237\ndown Mouse0\nwait 3\nmove 25 301\nwait 3\nup Mouse0\nwait 5\nscreen\n")
			.Split("[TurnLeft]");
		Assert.Equal(4, Screens.Length);
		Assert.Contains("\"Longsword put in the inventory\"", Screens[1]);
		Assert.Contains("\"Iron key added to the key ring\"", Screens[1]);
		Assert.Contains("[IronKeyCommon]", Screens[1]);
		Assert.Contains("Texture 512,216,43,43 [LongswordCommon]", Screens[2]);
		Assert.Contains("\"3.0 / 80.0kg\"", Screens[2]);
		Assert.DoesNotContain("Texture 512,216,43,43 [LongswordCommon]", Screens[3]);
		Assert.Contains("\"0.0 / 80.0kg\"", Screens[3]);
	}

	// Items in an alcove: in the map editor two floors, a holder on the far one's north wall, a bone on its near corner,
	// the party start on the other, "Test dungeon". The bone right-clicked into the inventory, a step on, dragged from
	// the sheet out to the world and let go on the holder, dragged off it and back: it rests there (the mouse finds it on
	// the holder's base) and the inventory is empty; a right-click takes it back.
	[Fact]
	public void ABoneDraggedOntoAnAlcoveRestsThereAndARightClickTakesItBack()
	{
		string[] Screens = string.Join("\n", StartProcess.Run(m_Home, "click 916 730\nclick 512 564\nwait 10\nkey Return\n"
			+ "key Alpha1\nclick 300 300\nclick 300 260\nwait 2\nkey Alpha5\nwait 2\nclick 900 199\nwait 2\nclick 299 255\nwait 2\n"
			+ "key Alpha8\nwait 2\nclick 900 172\nwait 2\nclick 297 275\nwait 2\nkey Alpha0\nwait 2\nclick 299 292\nwait 2\nclick 921 270\nwait 30\n"
			+ "click 314 665 1\nwait 5\nkey W\nwait 60\nkey C\nwait 5\nmove 533 237\ndown Mouse0\nwait 3\nmove 25 237\nwait 3\nmove 512 489\nwait 3\nup Mouse0\nwait 10\n"
			+ "move 512 558\ndown Mouse0\nwait 3\nmove 600 600\nwait 3\nmove 512 489\nwait 3\nup Mouse0\nwait 10\n"
			+ "key C\nwait 5\nscreen\nkey C\nwait 2\nmove 512 558\nwait 3\nscreen\nclick 512 558 1\nwait 5\nkey C\nwait 5\nscreen\nquit\n")).Split("[TurnLeft]");
		Assert.Equal(4, Screens.Length);
		Assert.Contains("\"0.0 / 80.0kg\"", Screens[1]);
		Assert.DoesNotContain("[BoneCommon]", Screens[1]);
		Assert.Contains("<b>Bone</b>", Screens[2]);
		Assert.Contains("Texture 512,216,43,43 [BoneCommon]", Screens[3]);
		Assert.Contains("\"0.5 / 80.0kg\"", Screens[3]);
	}

	// With the rat of level 2 at the party (fallen down the pit, a step toward it), the sword dragged from the
	// sheet's inventory onto the main hand is refused: weapons are not changed in combat.
	[Fact]
	public void InCombatTheSwordIsNotWielded()
	{
		string Screen = Play(OpenTheHall + "click 512 591 1\nwait 5\nkey Q\nwait 40\nkey W\nwait 150\nkey E\nwait 40\nkey W\nwait 600\n"
			+ "key C\nwait 5\nmove 533 237\ndown Mouse0\nwait 3\nmove 313 467\nwait 3\nup Mouse0\nwait 3\nscreen\n");
		Assert.Contains("\"Weapons can't be changed in combat.\"", Screen);
		Assert.Contains("Texture 512,216,43,43 [LongswordCommon]", Screen);
	}

	// A bow, a kind the warrior's "Melee" (Classes.ini, BaseSys.ini's WeaponRequirement) leaves out, loaded by the game
	// from the home's Weapons.ini; dragged on the sheet from the inventory onto the main hand it is refused, "GearRestricted".
	[Fact]
	public void AWarriorIsRefusedABow()
	{
		Directory.CreateDirectory(Path.Combine(m_Home, "Ini"));
		File.WriteAllText(Path.Combine(m_Home, "Ini", "Weapons.ini"), File.ReadAllText(Path.Combine(StartProcess.DataFolder(), "Ini", "Weapons.ini"))
			+ "\n[Shortbow]\nKind\t\t=\tBow\nHand\t\t=\tTwo\nAbility\t\t=\tAttack\nRanged\t\t=\t1\nRange\t\t=\t10\n");
		StartGame();
		CItem Bow = new CItem(CGame.ajd.GetItem(CItemDesc.Z.B, "Shortbow"), 1, CItemDesc.cb.a, 0, -1, 0, 0, null, CItemDesc.AffixTable.e);
		Assert.True(m_Game.DropToInventory(Bow, true));
		Key(KeyCode.C);
		Run(3);

		DragTheFirstItemOntoTheMainHand();
		Run(3);
		Assert.Contains("\"This member can't wear it.\"", HostInput.FormatLastFrame());
		Assert.DoesNotContain(Bow, m_Game.anv.cih);
		Assert.Same(Bow, m_Game.ako.InventorySlots[0].A);
	}

	// A sword worn in the main hand dragged on the sheet onto the inventory's stack of two like it (the home's
	// Weapons.ini stacks them): the worn one goes into the bag, one of the stack into the hand.
	[Fact]
	public void AWornSwordDraggedOntoAStackOfSwordsTakesOneOfThem()
	{
		Directory.CreateDirectory(Path.Combine(m_Home, "Ini"));
		File.WriteAllText(Path.Combine(m_Home, "Ini", "Weapons.ini"), File.ReadAllText(Path.Combine(StartProcess.DataFolder(), "Ini", "Weapons.ini"))
			+ "\n[Shortsword]\nKind\t\t=\tSword\nHand\t\t=\tMain\nAbility\t\t=\tAttack\nStack\t\t=\t2\n");
		StartGame();
		Func<CItem> Sword = () => new CItem(CGame.ajd.GetItem(CItemDesc.Z.B, "Shortsword"), 1, CItemDesc.cb.a, 0, -1, 0, 0, null, CItemDesc.AffixTable.e);
		Assert.True(m_Game.DropToInventory(Sword(), true));
		Key(KeyCode.C);
		Run(3);
		DragTheFirstItemOntoTheMainHand();
		Run(3);
		Assert.True(m_Game.DropToInventory(Sword(), true) && m_Game.DropToInventory(Sword(), true));
		Assert.Equal(2, m_Game.ako.InventorySlots[0].xy);

		HostInput.MouseMove(313f, 467f);
		HostInput.MouseDown(0);
		Run(2);
		HostInput.MouseMove(533f, 237f);
		Run(2);
		HostInput.MouseUp(0);
		Run(3);
		Assert.NotNull(m_Game.anv.cih[(int)b.c.F]);
		Assert.Equal(1, m_Game.ako.InventorySlots[0].xy);
		Assert.Equal(1, m_Game.ako.InventorySlots[1].xy);
	}

	// A potion in the inventory, right-clicked on the character sheet, is drunk by the toon whose portrait is
	// clicked next (the third).
	[Fact]
	public void APotionRightClickedInTheInventoryHealsTheToonClicked()
	{
		StartGame(true);
		CItem Potion = new CItem(CGame.ajd.GetItem(CItemDesc.Z.C, "HealthPotion"), 1, CItemDesc.cb.a, 0, -1, 0, 0, null, CItemDesc.AffixTable.e);
		Assert.True(m_Game.DropToInventory(Potion, true));
		CToon Toon = m_Game.ako.bvt[2];
		Toon.abo = 10;
		Key(KeyCode.C);
		Click(new Vector3(533f, 237f, 0f), 1);
		Click(new Vector3(384f, 746f, 0f));
		Run(2);
		Assert.Equal(70, Toon.abo);
		Assert.Null(m_Game.ako.InventorySlots[0].A);
	}

	// A point learnt in Toughness is taken back by a right click; the reroll takes every point back and
	// Cancel returns them; rerolled again, a point in Arms confirmed makes Arms the toon's specialization (Strike for
	// Taunt).
	[Fact]
	public void APointTakenBackARerollCancelledThenConfirmedChangesTheSpecialization()
	{
		StartGame(true);
		CToon Toon = m_Game.ako.bvt[0];
		CSpecialization Protection = Toon.cia.adq[0], Arms = Toon.cia.adq[1];
		m_Game.ako.AddXp(1000, null);
		Click(new Vector3(37f, 655f, 0f));
		Key(KeyCode.T);
		Click(new Vector3(416f, 271f, 0f));
		Run(1);
		Assert.Equal(2, Toon.cjw.GetRank(Protection.Talents[0]));
		Click(new Vector3(416f, 271f, 0f), 1);
		Run(1);
		Assert.Equal(1, Toon.cjw.GetRank(Protection.Talents[0]));
		Assert.Contains("\"Aldric\\nWarrior level 2\\nTalent points: 1\"", HostInput.FormatLastFrame());

		Click(new Vector3(647f, 130f, 0f));
		Run(1);
		Assert.Contains("\"Aldric\\nWarrior level 2\\nTalent points: 2\"", HostInput.FormatLastFrame());
		Assert.Contains("\"<b>0/3</b>\"", HostInput.FormatLastFrame());
		Click(new Vector3(307f, 130f, 0f));
		Run(1);
		Assert.Equal(1, Toon.cjw.GetRank(Protection.Talents[0]));
		Assert.Same(Protection, Toon.cjw.GetMainSpecialization());

		Click(new Vector3(647f, 130f, 0f));
		Click(new Vector3(613f, 271f, 0f));
		Run(1);
		Click(new Vector3(717f, 130f, 0f));
		Run(1);
		Assert.Same(Arms, Toon.cjv.GetMainSpecialization());
		Assert.Equal(0, Toon.cjv.GetRank(Protection.Talents[0]));
		Assert.Equal(1, Toon.C);
		Assert.Contains("Texture 322,685,39,39 [Strike]", HostInput.FormatLastFrame());
	}
}
