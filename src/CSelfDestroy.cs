using UnityEngine;

// Marks an object that removes itself; callers only test for its presence.
public class CSelfDestroy : MonoBehaviour
{
}
