using System;
using System.IO;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

// Issue 15's jobs (J10 fight, J11 talents, J21 achievements and stats) on the shipped dungeon
// "Guardians", in the game scene the start builds: level 2 holds a rat at row 3, column 4.
public class Jobs15Tests : IDisposable
{
	readonly string m_Home = Path.Combine(Path.GetTempPath(), "jobs15-test-" + Guid.NewGuid().ToString("N"));
	CGame m_Game;
	CMap m_Map;

	public Jobs15Tests()
	{
		Host.Reset();
		// Keys and buttons other tests left held.
		HostInput.Reset();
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
		Time.timeScale = 1f;
		Host.LoadScene("Game");
		Host.Frame();
		m_Game = CGame.Get();
		m_Map = m_Game.akp;
		// The party creation menu opens: the default party, as the start's click makes it.
		Run(60);
		Click(512, 354);
		Run(60);
	}

	CMobGroup RatGroup()
	{
		return m_Map.GetCell(new CLocation(1, 3, 4, b.v.C, false)).bdz;
	}

	static void Key(KeyCode Key)
	{
		HostInput.KeyDown(Key);
		Host.Frame();
		HostInput.KeyUp(Key);
		Host.Frame();
	}

	static void Click(float X, float Y, int Button = 0)
	{
		HostInput.MouseMove(X, Y);
		HostInput.MouseDown(Button);
		Host.Frame();
		HostInput.MouseUp(Button);
		Host.Frame();
	}

	// The party stands two cells west of the rat, facing it: close enough to be seen.
	CMobGroup MeetTheRat()
	{
		StartGame();
		CMobGroup Group = RatGroup();
		m_Game.ako.SetLocation(new CLocation(1, 3, 2, b.v.a, false));
		return Group;
	}

	static bool Drawn(string Text)
	{
		return HostInput.FormatLastFrame().Contains(Text);
	}

	int Hurt()
	{
		int Lost = 0;
		foreach (CToon Toon in m_Game.ako.bvt) Lost += Toon.m_MaxHp - Toon.abo;
		return Lost;
	}

	// J10: the rat sees the party two cells away and comes to bite; Tab targets it (its frame
	// shows), the attack icon sets the party on it, the action bar's first hotkey casts the first
	// toon's Taunt; the front toons' swings kill it, and each toon gets its experience.
	[Fact]
	public void TheRatAttacksIsTargetedAndFoughtAndItsDeathGivesExperience()
	{
		CMobGroup Group = MeetTheRat();
		for (int i = 0; i < 20 && Hurt() == 0; i++) Run(60);
		Assert.Equal(CMobGroup.e.b, Group.buo);
		Assert.True(Hurt() > 0);

		Key(KeyCode.Tab);
		Assert.Same(Group.bun.A, CGuiSelectable.A.avz);
		Assert.True(Drawn("\"200 / 200\""));
		Click(426, 661);
		Run(5);
		Assert.True(Drawn("[StopAttack"));
		CToon Tank = m_Game.ako.bvt[0];
		CAncestor.t Taunt = Tank.GetAbilityIndex(CGame.ajd.GetAbility("Taunt"));
		Key(KeyCode.Alpha1);
		Assert.Equal(Taunt, Tank.GetQueuedAbility(0));
		for (int i = 0; i < 600 && Tank.cii[(int)Taunt].ckd <= m_Game.ale; i++) Run(1);
		Assert.True(Tank.cii[(int)Taunt].ckd > m_Game.ale);

		for (int i = 0; i < 60 && Group.bun.Count > 0; i++) Run(60);
		Assert.Equal(0, Group.bun.Count);
		Assert.All(m_Game.ako.bvt, Toon => Assert.Equal(5, Toon.B));
		Assert.Equal(1f, m_Game.ako.Stats[(int)CParty.Stat.Hit]);
		Assert.True(Drawn("5 experience for Rat (level 1)"));
	}

	// J10: with nothing to hit back, the rat's bites fell every toon, and the game over screen
	// follows.
	[Fact]
	public void EveryoneDeadEndsInTheGameOverScreen()
	{
		MeetTheRat();
		foreach (CToon Toon in m_Game.ako.bvt) Toon.abo = 1;
		for (int i = 0; i < 60 && m_Game.ako.NbAlive > 0; i++) Run(60);
		Assert.Equal(0, m_Game.ako.NbAlive);
		Run(300);
		Assert.True(Drawn("Game Over"));
	}

	// J10/J11: the first level gained opens its dialog (its Ok closes it); the talent panel (key T)
	// shows the toon's new point and its talents' ranks.
	[Fact]
	public void AFirstLevelUpOpensItsDialogAndItsPointIsSpentInTheTalentPanel()
	{
		StartGame();
		m_Game.ako.AddXp(1000, null);
		Assert.True(m_Game.akq.IsDialogRunning());
		CToon Toon = m_Game.ako.bvt[0];
		Assert.Equal(1, Toon.cjv.ckl);

		Click(37, 655);
		Assert.False(m_Game.akq.IsDialogRunning());
		Key(KeyCode.T);
		Assert.True(m_Game.k);
		Assert.True(Drawn("Talent points: 1"));
		Assert.True(Drawn("\"<b>1/3</b>\""));

		// A left click on Toughness (the Protection tree's first talent) learns a rank in the
		// edited set during the release frame, after its label is drawn: the next frame shows it.
		Click(416, 271);
		Run(1);
		Assert.True(Drawn("\"<b>2/3</b>\""));
		Assert.True(Drawn("Talent points: 0"));
		CSpecialization.Talent Toughness = Toon.cia.adq[0].Talents[0];
		Assert.Equal(1, Toon.cjv.GetRank(Toughness));

		// Confirm applies it to the toon.
		Click(717, 130);
		Run(1);
		Assert.Equal(2, Toon.cjv.GetRank(Toughness));
		Assert.Equal(0, Toon.cjv.ckl);
		Assert.False(Drawn("[ConfirmChanges]"));
	}
}
