// Stand-in for Unity's Random (the engine is the game's host, not rebuilt here): the game's random source.
// A xorshift128 generator; the same seed always gives the same sequence. Seeded from the clock at
// startup until the game (or a test) sets Random.seed.
using System;

namespace UnityEngine
{
	public sealed class Random
	{
		static int s_Seed;
		static uint s_X, s_Y, s_Z, s_W;

		static Random() { seed = Environment.TickCount; }

		Random() { }

		public static int seed
		{
			get { return s_Seed; }
			set
			{
				s_Seed = value;
				// Spread the seed over the four state words (splitmix-style); never all zero.
				uint s = (uint)value;
				s_X = Mix(ref s); s_Y = Mix(ref s); s_Z = Mix(ref s); s_W = Mix(ref s);
				if ((s_X | s_Y | s_Z | s_W) == 0) s_W = 1;
			}
		}

		static uint Mix(ref uint s)
		{
			s += 0x9E3779B9u;
			uint z = s;
			z = (z ^ (z >> 16)) * 0x85EBCA6Bu;
			z = (z ^ (z >> 13)) * 0xC2B2AE35u;
			return z ^ (z >> 16);
		}

		static uint Next()
		{
			uint t = s_X ^ (s_X << 11);
			s_X = s_Y; s_Y = s_Z; s_Z = s_W;
			s_W = s_W ^ (s_W >> 19) ^ t ^ (t >> 8);
			return s_W;
		}

		// In [0, 1], both ends included.
		public static float value { get { return (Next() & 0x7FFFFF) / (float)0x7FFFFF; } }

		// In [min, max], both ends included.
		public static float Range(float min, float max) { return min + (max - min) * value; }

		// In [min, max): max is excluded; min when they are equal; (max, min] when max < min.
		public static int Range(int min, int max)
		{
			if (min == max) return min;
			if (max > min) return (int)(min + (long)(Next() % (uint)((long)max - min)));
			return (int)(min - (long)(Next() % (uint)((long)min - max)));
		}
	}
}
