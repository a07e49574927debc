// Stand-in for Unity's Space (the engine is the game's host, not rebuilt here): the frame Transform.Translate uses.
namespace UnityEngine
{
	public enum Space
	{
		World = 0,
		Self = 1,
	}
}
