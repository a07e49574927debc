/*
 * Fades an AudioSource's volume between zero and the volume it had at startup.
 */
using UnityEngine;

public class CFxFadeAudio : CFxFade {
  AudioSource Source;

  void Start() {
    Source = GetComponent<AudioSource>();
    MaxValue = Source.volume;
    Init();
  }

  protected override void Set(float Value) {
    Source.volume = Value;
  }
} // end class: CFxFadeAudio
