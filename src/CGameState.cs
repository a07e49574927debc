using UnityEngine;

/// <summary>
/// Static fields keep their values across scene loads, so this holds state for the whole session.
/// </summary>
public class CGameState : MonoBehaviour {
			 internal static string gGameVersion     = "1.0a";
			 internal static int    gMaxLevel        = 33;
			 internal static string gSaveGameMainKey = "Level", gSaveGameNewGuardians = "Guardians";
	[HideInInspector] internal static string gSaveGameSubKey;
	[HideInInspector] internal static string gLevelToLoad = string.Empty;
	/// <summary>
	/// A value of -1 means no level or menu page has been chosen yet.
	/// </summary>
	[HideInInspector] internal static int    gCurrentLevel = -1;
	[HideInInspector] internal static int    gMainMenuPage = -1;
	[HideInInspector] internal static int    gLastLevel;
	[HideInInspector] internal static bool   gFirstStart = true;
	[HideInInspector] internal static bool   gNetwork = false;
	[HideInInspector] internal static bool   gMenuAlreadyLoaded = false;
	[HideInInspector] internal static bool   gSaveGameReload = false;
	[HideInInspector] internal static bool   gDebugDontLoadSaveGames = false;
	internal static string B;					// dungeon to play ("Dungeon","Name")
	internal static int    arv = -1;			// level to start at, -1: the dungeon's own start ("Dungeon","StartLevel")
	internal static int    arx;					// build date as yyyymmdd
	internal static bool   arz;					// the game was started from the map editor (StartFromEditor)
	internal static bool   asa;					// the key back to the map editor is allowed
	internal static bool   asb;					// a reload after the party died
	internal static int    m_Build;
	internal static bool   m_LanguageUnset;		// no language chosen yet in the ini
	internal static bool   m_LoadFromEditor;	// the map editor loads dungeon B on start
	internal static string m_SaveName;			// save to load on start ("": the last one, null: none)
	internal static string m_SaveData;			// second save, loaded instead when it is more recent
}
