using UnityEngine;

public class CFxDelayedSpawn : MonoBehaviour
{
	public GameObject	ObjectToSpawn;
	public float		Delay = 1.0f;
	public bool			SpawnAsChild = false;

	void Start()
	{
		// Spawns once after Delay seconds; disabling the component does not cancel the Invoke.
		Invoke("Spawn", Delay);
	}

	void Spawn()
	{
		GameObject go = Instantiate(ObjectToSpawn, transform.position, Quaternion.identity) as GameObject;
		if (SpawnAsChild)
		{
			// true keeps the world position set at instantiation when joining the parent.
			go.transform.SetParent(transform.parent, true);
		}
	}
}
