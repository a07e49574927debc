/*
 * Spins the object at AngularVelocity degrees per second in 1/60 s steps, optionally from a random
 * start angle and with a damped step.
 */
using UnityEngine;

public class CFxRotation : MonoBehaviour {
  public Vector3 AngularVelocity = Vector3.zero;
  public float Damping;
  public bool RandomStart = true;
  internal Quaternion StepRotation;

  void Start() {
    var LocalRot = transform.localRotation;
    Vector3 EA = LocalRot.eulerAngles;
    if (RandomStart) {
      for (int i = 0; i < 3; i++)
        if (AngularVelocity[i] != 0d)
          EA[i] += CGame.GetRand(360f);
      transform.localRotation = Quaternion.Euler(EA);
    }
    StepRotation = Quaternion.Euler(AngularVelocity * (1 / 60f));
    // Turns the per-second Damping into a per-frame factor: 0.5 with a 1/60 s frame gives about
    // 0.9885, while 0 leaves the spin undamped.
    Damping = Mathf.Pow(Damping, Time.deltaTime);
  }

  void FixedUpdate() {
    transform.localRotation = StepRotation * transform.localRotation;
    if (Damping != 0) {
      StepRotation = Quaternion.Lerp(Quaternion.identity, StepRotation, Damping);
    }
  }
} // end class: CFxRotation
