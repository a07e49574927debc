/*
 * Fades a Light's intensity between zero and the intensity it had at startup.
 */
using UnityEngine;

public class CFxFadeLight : CFxFade {
  Light LightSource;

  void Start() {
    LightSource = GetComponent<Light>();
    MaxValue = LightSource.intensity;
    Init();
  }

  protected override void Set(float Value) {
    LightSource.intensity = Value;
  }
} // end class: CFxFadeLight
