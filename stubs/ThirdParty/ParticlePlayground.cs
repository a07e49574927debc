// Stand-in for the Particle Playground asset (no particles here): the fields the game sets and the skinned-mesh source it builds.
using UnityEngine;

namespace ParticlePlayground
{
	public class SkinnedWorldObject
	{
		public Transform transform;
		public int downResolution;
	}

	public class PlaygroundParticlesC : MonoBehaviour
	{
		public bool loop;
		public bool disableOnDone;
		public int particleCount;
		public SkinnedWorldObject skinnedWorldObject;

		public static SkinnedWorldObject NewSkinnedWorldObject(Transform meshTransform, int downResolution)
		{
			return new SkinnedWorldObject { transform = meshTransform, downResolution = downResolution };
		}
	}
}
