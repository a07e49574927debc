using UnityEngine;

// Light animation of the party light and of story props; callers only switch it off and on.
public class CLightAnim : MonoBehaviour
{
}
