/*
 * Every 360 frames, starting at frame 3, reads up to 100 particles and logs their rotation axes.
 * It then gives them axes cycling left, up and forward, with rotation reset to zero.
 */
using UnityEngine;

public class CFxParticleRotation : MonoBehaviour {
  int FrameCount;
  int AxisIndex = 0;

  void Start() {
  }

  void Update() {
    if ((++FrameCount) % 360 == 3) {
      var PS = GetComponent<ParticleSystem>();
      var parts = new ParticleSystem.Particle[100];
      int N = PS.GetParticles(parts);
      for (int i = 0; i < N; i++) {
        Debug.Log(i + " " + parts[i].axisOfRotation);
        switch (AxisIndex) {
          case 0:
            parts[i].axisOfRotation = Vector3.left;
            break;
          case 1:
            parts[i].axisOfRotation = Vector3.up;
            break;
          case 2:
            parts[i].axisOfRotation = Vector3.forward;
            break;
        }
        parts[i].rotation = 0f;
        // AxisIndex carries over between particles and between passes, so the cycle continues
        // where it stopped.
        AxisIndex = (AxisIndex + 1) % 3;
      }
      PS.SetParticles(parts, N);
    }
  }
} // end class: CFxParticleRotation
