/*
 * Detaches the object from its parent after mDelay seconds, then disables itself.
 */
using UnityEngine;

public class CFxDelayedUnparenting : MonoBehaviour
{
	public float mDelay;

	void Start()
	{
		Invoke("Unparent", mDelay);
	}

	void Unparent()
	{
		transform.parent = null;
		enabled = false;
	}
}
