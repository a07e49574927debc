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
}
