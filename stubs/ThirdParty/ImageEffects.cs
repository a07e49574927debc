// Stand-in for Unity Standard Assets' image effects (no rendering here): switchable components; isSupported is public because the game reads it from outside.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
	public class PostEffectsBase : MonoBehaviour
	{
		public bool isSupported = true;
	}

	public class BloomOptimized : PostEffectsBase
	{
	}

	public class Antialiasing : PostEffectsBase
	{
	}
}
