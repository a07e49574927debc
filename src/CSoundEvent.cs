using UnityEngine;

[RequireComponent(typeof(AudioSource))]
/*
 * CSoundEvent
 * 
 * Sound component that plays the AudioSource of the gameObject to which it
 * is attached to.
 */
class CSoundEvent : MonoBehaviour
{
    /// <summary>
    /// Plays whatever clip is set on this object's own AudioSource.
    /// </summary>
    internal void Play()
    {
        GetComponent<AudioSource>().Play();
    }
}
