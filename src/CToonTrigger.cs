using UnityEngine;

// Put on each "Toon<N>" child of the party model; links the collider to its character.
public class CToonTrigger : MonoBehaviour
{
	internal CToon A;

	/// <summary>
	/// A projectile flying into the toon hits it (the projectiles' rays pass the party's triggers);
	/// the party's own leave through them.
	/// </summary>
	void OnTriggerEnter(Collider Other)
	{
		CProjectile Proj = Other.gameObject.GetComponentInParent<CProjectile>();
		if (Proj != null && !Proj.Exploded && !(Proj.Owner is CToon))
			Proj.Explode(Proj.transform.position, null, A);
	}
}
