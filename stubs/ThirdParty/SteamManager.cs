// Stand-in for Steamworks.NET's SteamManager sample script (there is no Steam here): never initialized, so the game takes its no-Steam path.
using UnityEngine;

public class SteamManager : MonoBehaviour
{
	public static bool Initialized { get { return false; } }
}
