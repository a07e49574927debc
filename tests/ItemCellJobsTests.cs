using System;
using System.IO;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

// On the shipped dungeon "Guardians": an item let go is listed in the cell it falls or is sent into.
public class ItemCellJobsTests : IDisposable
{
	readonly string m_Home = Path.Combine(Path.GetTempPath(), "itemcell-test-" + Guid.NewGuid().ToString("N"));
	readonly StringWriter m_Log = new StringWriter();
	readonly TextWriter m_Err = Console.Error;

	public ItemCellJobsTests()
	{
		InProcessGame.Begin(m_Home);
	}

	public void Dispose()
	{
		Console.SetError(m_Err);
		InProcessGame.End(m_Home);
	}

	static void Key(KeyCode Key)
	{
		HostInput.KeyDown(Key);
		Host.Frame();
		HostInput.KeyUp(Key);
		Host.RunFrames(5);
	}

	static void Move(float X, float Y)
	{
		HostInput.MouseMove(X, Y);
		Host.RunFrames(3);
	}

	// A right-drag that looks down: the item at the party's feet comes into view.
	const string LookDown = "move 512 300\ndown Mouse1\nwait 2\nmove 512 325\nwait 2\nup Mouse1\n";

	// The start from the main menu to the default party, the hall opened by its button (the party facing east in (2,1)),
	// then the commands; the map's key ring page.
	string Play(string Commands)
	{
		File.WriteAllText(Path.Combine(m_Home, "Dungeon.ini"), "[Game]\nAutoMapping\t=\t1\n");
		return string.Join("\n", StartProcess.Run(m_Home, "click 916 730\nclick 512 339\nclick 512 406\nwait 60\nclick 512 354\nwait 60\n"
			+ "key W\nwait 40\nkey E\nwait 40\nclick 512 489\nwait 40\nkey Q\nwait 40\n" + Commands
			+ "key M\nwait 2\nscreen\nquit\n"));
	}

	// The key dragged off the floor from the plate (2,3), carried back to (2,1) and let go over the pit north of it falls
	// to level 2 (3,1); picked up from (3,2) facing west, it is on level 2's page of the key ring.
	[Fact]
	public void TheKeyLetGoOverThePitIsOnLevel2sKeyRingPage()
	{
		string Screen = Play("key W\nwait 60\nclick 37 655\nwait 5\nclick 37 655\nwait 5\nkey W\nwait 60\n"
			+ "move 512 591\ndown Mouse0\nwait 3\nmove 512 500\nwait 3\nkey S\nwait 60\nkey S\nwait 60\nkey Q\nwait 40\nmove 912 300\nwait 5\nup Mouse0\nwait 200\n"
			+ "key W\nwait 150\nkey E\nwait 40\nkey W\nwait 60\nkey E\nwait 40\nkey E\nwait 40\n" + LookDown + "click 250 560 1\nwait 5\n");
		Assert.Contains("\"Iron key added to the key ring\"", Screen);
		Assert.Contains("\"<b>Level 2</b>\"", Screen);
		Assert.Contains("[IronKeyCommon]", Screen);
	}

	// The sword laid on the plate (2,3) holds its door open; the key carried from there to (2,4) and let go over the
	// teleporter (2,5) is sent to level 2 (3,3); picked up from (3,2) facing east, it is on level 2's page of the key ring.
	[Fact]
	public void TheKeyDroppedIntoTheTeleporterIsOnLevel2sKeyRingPage()
	{
		string Screen = Play("click 512 591 1\nwait 5\nkey W\nwait 60\nclick 37 655\nwait 5\nclick 37 655\nwait 5\n"
			+ "key C\nwait 5\nmove 533 237\ndown Mouse0\nwait 3\nmove 25 237\nwait 3\nmove 512 700\nwait 3\nup Mouse0\nwait 10\nkey W\nwait 60\n"
			+ "move 512 591\ndown Mouse0\nwait 3\nmove 512 500\nwait 3\nkey W\nwait 60\nmove 512 720\nwait 3\nup Mouse0\nwait 200\n"
			+ "key W\nwait 90\nkey Q\nwait 40\nkey Q\nwait 40\nkey W\nwait 60\nkey Q\nwait 40\nkey Q\nwait 40\n" + LookDown + "click 512 540 1\nwait 5\n");
		Assert.Contains("\"Iron key added to the key ring\"", Screen);
		Assert.Contains("\"<b>Level 2</b>\"", Screen);
		Assert.Contains("[IronKeyCommon]", Screen);
	}

	// In (2,1) facing west, a sword taken out through the sheet's take-out slot and let go over the cell west (2,0) is
	// saved in that cell: quick saved and loaded, it is listed there, not in the party's cell, and nothing asserts.
	[Fact]
	public void TheSwordLetGoOverTheNextCellIsSavedInThatCell()
	{
		InProcessGame.LoadGame();
		CGame Game = CGame.Get();
		Game.alm = a.z.A;
		Host.RunFrames(30);
		Game.ako.SetLocation(new CLocation(0, 2, 1, b.v.b, false));
		Assert.True(Game.DropToInventory(new CItem(CGame.ajd.GetItem(CItemDesc.Z.B, "Longsword"), 1, CItemDesc.cb.a, 0, -1, 0, 0, null, CItemDesc.AffixTable.e), true));
		Host.RunFrames(10);
		Console.SetError(m_Log);
		Key(KeyCode.C);
		Move(533f, 237f);
		HostInput.MouseDown(0);
		Host.RunFrames(3);
		Move(25f, 237f);
		Move(512f, 720f);
		HostInput.MouseUp(0);
		Host.RunFrames(60);
		Key(KeyCode.F5);
		Key(KeyCode.F9);
		Host.RunFrames(60);
		CMap Map = CGame.Get().akp;
		Assert.Null(Map.GetCell(new CLocation(0, 2, 1, b.v.C, false)).bdp);
		Assert.Equal("Longsword", (Map.GetCell(new CLocation(0, 2, 0, b.v.C, false)).bdp.A as CItem).axi.axu);
		Assert.DoesNotContain("Assert failed", m_Log.ToString());
	}
}
