/*
 * Offsets the object from its start local position by Delta times the fade value.
 */
using UnityEngine;

public class CFxFadeDeltaPos : CFxFade {
  public Vector3 Delta;
  Vector3 StartPosition;

  void Start() {
    StartPosition = transform.localPosition;
    Init();
  }

  protected override void Set(float Value) {
    transform.localPosition = StartPosition + Value * Delta;
  }
} // end class: CFxFadeDeltaPos
