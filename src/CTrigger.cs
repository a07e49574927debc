/*
 * Tracks which trigger each entity is inside: on enter, the nearest CGuiEntity above the collider
 * records this trigger's game object in mTrigger, and on exit it clears it only if it still points
 * here. The static game, map and layer values are shared by all triggers.
 */
using UnityEngine;

// Base of the trigger colliders put on switchable 3D objects (plates, teleporters).
public class CTrigger : MonoBehaviour
{
	internal static CGame m_Game;
	internal static CMap m_Map;
	internal static int m_Layer;
	internal static int m_LayerMask;
	internal static bool Disabled;

	/// <summary>
	/// Each alias reads and writes the same backing field, so setting any one changes all its
	/// aliases.
	/// </summary>
	internal static CMap ckp { get { return m_Map; } set { m_Map = value; } }
	internal static CMap ToEvent { get { return m_Map; } }
	internal static CGame ckr { get { return m_Game; } set { m_Game = value; } }
	internal static int A { get { return m_Layer; } set { m_Layer = value; } }
	internal static int Layer { get { return m_Layer; } set { m_Layer = value; } }
	internal static int a { get { return m_LayerMask; } set { m_LayerMask = value; } }
	internal static int k_LayerMask { get { return m_LayerMask; } set { m_LayerMask = value; } }
	internal static int mLayerMask { get { return m_LayerMask; } set { m_LayerMask = value; } }
	internal static int TriggerMask { get { return m_LayerMask; } set { m_LayerMask = value; } }

	/// <summary>
	/// The entity entering remembers the trigger, which then hears its OnTriggerExit even when it
	/// is destroyed inside (CEntity.DestroyObj).
	/// </summary>
	internal void OnTriggerEnter(Collider Other)
	{
		CGuiEntity Entity = GetEntity(Other);
		if (Entity != null)
			Entity.mTrigger = gameObject;
	}

	internal void OnTriggerExit(Collider Other)
	{
		CGuiEntity Entity = GetEntity(Other);
		// The equality check keeps a newer trigger the entity entered before leaving this one.
		if (Entity != null && Entity.mTrigger == gameObject)
			Entity.mTrigger = null;
	}

	static CGuiEntity GetEntity(Collider Other)
	{
		if (Other == null)
			return null;
		// Walks up from the collider through its parents, so a collider on a child object still
		// finds its entity.
		for (Transform Obj = Other.transform; Obj != null; Obj = Obj.parent)
		{
			CGuiEntity Entity = Obj.GetComponent<CGuiEntity>();
			if (Entity != null)
				return Entity;
		}
		return null;
	}
}
