using System;
using System.Collections.Generic;

/// <summary>
/// Achievements and the stats they count (ids global::B.l and global::B.M, named by
/// CGameDb.AchievementNames and CGameDb.StatNames). Kept in memory for the session.
/// </summary>
class CAchievements
{
	// Kind of a stat achievement (CGameDb.StatAchievements).
	internal enum U : int
	{
	}

	static HashSet<global::B.l> m_Unlocked = new HashSet<global::B.l>();
	static Dictionary<global::B.M, int> m_Stats = new Dictionary<global::B.M, int>();
	static bool m_StatsChanged;

	internal static void UnlockAchievement(global::B.l Id)
	{
		m_Unlocked.Add(Id);
	}

	internal static void IncreaseStat(global::B.M Stat, int Value, bool Store)
	{
		int Old;
		m_Stats.TryGetValue(Stat, out Old);
		m_Stats[Stat] = Old + Value;
		m_StatsChanged = true;
		if (Store) StoreStats();
	}

	// The stats stay in memory: storing only marks them as stored.
	internal static void StoreStats()
	{
		m_StatsChanged = false;
	}
}
