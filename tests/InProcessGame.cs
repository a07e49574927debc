using System.IO;
using UnityEngine.StandIn;

// The game in the test's own process, as the start builds it: a fresh host and input, nothing under the mouse, the home
// folder and the shipped data, the start's scenes; at the end no last save is left in the settings shared by the process.
static class InProcessGame
{
	internal static void Begin(string home)
	{
		Host.Reset();
		HostInput.Reset();
		Host.SetScreenSize(1024, 768);
		// What the mouse is over or drags, as a former test may have left it.
		CGuiEntity.A = null;
		CGuiItem.A = null;
		CGuiItem.awc = null;
		Directory.CreateDirectory(home);
		CTooFile.m_BasePath = home;
		CTooFile.m_DataPath = StartProcess.DataFolder();
		UnityEngine.Random.seed = 7;
		Scenes.Register();
	}

	// The game scene on the shipped dungeon, a new game (no save to load), its settings and tables made again as by the first
	// game of a process; its first frame run. CGame.Start seeds the random numbers from the clock: the test's seed makes each
	// run the same.
	internal static void LoadGame()
	{
		CGameState.B = "Guardians";
		CGameState.arv = -1;
		CGameState.m_SaveName = null;
		CGame.ajd = null;
		UnityEngine.Time.timeScale = 1f;
		Host.LoadScene("Game");
		Host.Frame();
		UnityEngine.Random.seed = 7;
	}

	internal static void End(string home)
	{
		CTooIni.Section Game = CGame.ajn != null ? CGame.ajn.FindSection("Game", false, false) : null;
		CTooIni.Entry LastSave = Game != null ? Game.FindEntry("LastSave") : null;
		if (LastSave != null)
			CGame.ajn.RemoveEntry(LastSave);
		HostInput.Reset();
		if (Directory.Exists(home)) Directory.Delete(home, true);
	}
}
