// Stand-in for Unity's LayerMask (the engine is the game's host, not rebuilt here): layer names to numbers.
// Unity's built-in layers keep their numbers; the game's own layers take user slots from 8.
using System.Collections.Generic;

namespace UnityEngine
{
	public struct LayerMask
	{
		static readonly Dictionary<string, int> s_Layers = new Dictionary<string, int> {
			{ "Default", 0 }, { "TransparentFX", 1 }, { "Ignore Raycast", 2 }, { "Water", 4 }, { "UI", 5 },
			{ "Item", 8 }, { "Mob", 9 }, { "TriggeredByItem", 10 }, { "Projectile", 11 }, { "MapEdGui", 12 },
		};

		// -1 for a name that is not a layer.
		public static int NameToLayer(string layerName)
		{
			int layer;
			return layerName != null && s_Layers.TryGetValue(layerName, out layer) ? layer : -1;
		}
	}
}
