using System;
using System.IO;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

// The player's jobs on the shipped dungeon "Guardians": an item let go through the character sheet's "drop in the world" icon
// falls to its cell's floor (and onto the plate there); two map notes edited one after the other keep their text.
public class DropAndNotesJobsTests : IDisposable
{
	readonly string m_Home = Path.Combine(Path.GetTempPath(), "dropandnotes-test-" + Guid.NewGuid().ToString("N"));
	CGame m_Game;
	CItem m_Sword;

	public DropAndNotesJobsTests()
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

	static void Click(float X, float Y, int Button = 0)
	{
		HostInput.MouseMove(X, Y);
		HostInput.MouseDown(Button);
		Host.Frame();
		HostInput.MouseUp(Button);
		Run(5);
	}

	static void Key(KeyCode Key, int Frames = 40)
	{
		HostInput.KeyDown(Key);
		Host.Frame();
		HostInput.KeyUp(Key);
		Run(Frames);
	}

	CLevel.m Cell(int Row, int Col)
	{
		return m_Game.akp.GetCell(new CLocation(0, Row, Col, b.v.C, false));
	}

	// A new game: the hall opened by its button, the sword beyond the door right-clicked into the inventory, the
	// party in the hall's cell (2,1) facing east.
	void StartGameWithTheSword()
	{
		InProcessGame.LoadGame();
		m_Game = CGame.Get();
		m_Game.alm = a.z.A;
		Run(30);
		Key(KeyCode.W);
		Key(KeyCode.E);
		Click(512f, 489f);
		Run(40);
		Key(KeyCode.Q);
		m_Sword = Cell(2, 2).bdp.A as CItem;
		Click(512f, 591f, 1);
		Assert.Same(m_Sword, m_Game.ako.InventorySlots[0].A);
	}

	// A step east; in (2,2) the dialog is clicked through.
	void StepIntoTheDialogCell()
	{
		Key(KeyCode.W, 60);
		Click(37f, 655f);
		Click(37f, 655f);
	}

	// On the character sheet, the inventory's first item let go on the "drop in the world" icon; a second to fall.
	static void DropBySheetIcon()
	{
		Key(KeyCode.C, 5);
		HostInput.MouseMove(533f, 237f);
		HostInput.MouseDown(0);
		Run(3);
		HostInput.MouseMove(25f, 301f);
		Run(3);
		HostInput.MouseUp(0);
		Run(60);
	}

	// The item dropped in the cell behind, seen after turning round from the next cell east, right-clicked on its
	// part right of the toons' slots.
	static void TurnRoundAndRightClickTheSword()
	{
		Key(KeyCode.Q);
		Key(KeyCode.Q);
		Click(770f, 710f, 1);
	}

	[Fact]
	public void TheSwordDroppedByTheIconLiesOnItsCellsFloorAndIsPickedUpByARightClick()
	{
		StartGameWithTheSword();
		DropBySheetIcon();
		Assert.Same(m_Sword, Cell(2, 1).bdp.A);
		Assert.Equal(Cell(2, 1).bdt, m_Sword.afp.GetComponentInChildren<Collider>().bounds.min.y, 3);

		StepIntoTheDialogCell();
		TurnRoundAndRightClickTheSword();
		Assert.Same(m_Sword, m_Game.ako.InventorySlots[0].A);
		Assert.Equal(0, Cell(2, 1).bdp.Count);
	}

	// Dropped by the icon on the plate (2,3), the sword holds the door east of (2,4) open once the party has walked
	// off the plate; taken off, the door shuts.
	[Fact]
	public void TheSwordDroppedOnThePlateHoldsTheDoorOpenAndTakenOffTheDoorShuts()
	{
		StartGameWithTheSword();
		StepIntoTheDialogCell();
		Key(KeyCode.W, 60);
		DropBySheetIcon();
		CLevel.E Door = Cell(2, 4).bdn[(int)b.v.a].bay;

		Key(KeyCode.W, 60);
		Assert.Equal(4, m_Game.ako.aso.B);
		Assert.Equal(b.X.B, Door.GetState());
		TurnRoundAndRightClickTheSword();
		Run(40);
		Assert.Same(m_Sword, m_Game.ako.InventorySlots[0].A);
		Assert.Equal(b.X.A, Door.GetState());
	}

	// In the map, a note "Lever here" and a note "Door" typed, then each edited in turn: the typed text goes to
	// the end of each one's own text.
	[Fact]
	public void TwoNotesEditedOneAfterTheOtherKeepTheirText()
	{
		string Screen = string.Join("\n", StartProcess.Run(m_Home, "click 916 730\nclick 512 339\nclick 512 406\nwait 60\nclick 512 354\nwait 60\n"
			+ "key M\nwait 5\nclick 300 500\ntype Lever here\nkey Return\nclick 300 600\ntype Door\nkey Return\n"
			+ "click 340 500\ntype !\nkey Return\nclick 330 600\ntype ?\nkey Return\nwait 2\nscreen\nquit\n"));
		Assert.Contains("\"Lever here!\"", Screen);
		Assert.Contains("\"Door?\"", Screen);
	}
}
