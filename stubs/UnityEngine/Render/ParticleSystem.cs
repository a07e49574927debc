// Stand-in for Unity's ParticleSystem (the engine is the game's host, not rebuilt here): no particles are made; settings are kept.
namespace UnityEngine
{
	public sealed class ParticleSystem : Component
	{
		public struct Particle
		{
			Vector3 axis;
			float angle;

			public Vector3 axisOfRotation { get { return axis; } set { axis = value; } }
			public float rotation { get { return angle; } set { angle = value; } }
		}

		bool emission = true, looping = true;
		float systemDuration = 5f, delay, lifetime = 5f;
		int max = 1000;

		public ParticleSystem() { }

		public bool enableEmission { get { return emission; } set { emission = value; } }
		public bool loop { get { return looping; } set { looping = value; } }
		public float duration { get { return systemDuration; } }
		public float startDelay { get { return delay; } set { delay = value; } }
		public float startLifetime { get { return lifetime; } set { lifetime = value; } }
		public int maxParticles { get { return max; } set { max = value; } }

		// There are never any live particles.
		public int particleCount { get { return 0; } }
		public int GetParticles(Particle[] particles) { return 0; }
		public void SetParticles(Particle[] particles, int size) { }

		public void Play() { }
		public void Stop() { }
	}
}
