using UnityEngine;

public class CFxStarter : MonoBehaviour
{
	/// <summary>
	/// Hook for subclasses to run when the effect is spawned; the base does nothing.
	/// </summary>
	virtual internal void Spawn()
	{
	}
	
} // end class: CFxStarter
