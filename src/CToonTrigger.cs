using UnityEngine;

// Put on each "Toon<N>" child of the party model; links the collider to its character.
public class CToonTrigger : MonoBehaviour
{
	internal CToon A;
}
