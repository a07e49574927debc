using System;
using UnityEngine;

// Base of the trigger colliders put on switchable 3D objects (plates, teleporters).
public class CTrigger : MonoBehaviour
{
	internal static CGame m_Game;
	internal static CMap m_Map;
	internal static int m_Layer;
	internal static int m_LayerMask;
	internal static bool Disabled;

	internal static CMap ckp { get { return m_Map; } set { m_Map = value; } }
	internal static CMap ToEvent { get { return m_Map; } }
	internal static CGame ckr { get { return m_Game; } set { m_Game = value; } }
	internal static int A { get { return m_Layer; } set { m_Layer = value; } }
	internal static int Layer { get { return m_Layer; } set { m_Layer = value; } }
	internal static int a { get { return m_LayerMask; } set { m_LayerMask = value; } }
	internal static int k_LayerMask { get { return m_LayerMask; } set { m_LayerMask = value; } }
	internal static int mLayerMask { get { return m_LayerMask; } set { m_LayerMask = value; } }
	internal static int TriggerMask { get { return m_LayerMask; } set { m_LayerMask = value; } }

	internal void OnTriggerEnter(Collider Other)
	{
		throw new NotImplementedException();
	}

	internal void OnTriggerExit(Collider Other)
	{
		throw new NotImplementedException();
	}
}
