/*
 * Drives a fire effect from two Animator float parameters. A Fire value of 2 or above starts
 * particles, light and sound, values between 1 and 2 set the body glow, and dropping below 1 after
 * that shuts everything off and disables the component. While burning, FireEnd controls light,
 * glow and emission. Start leaves the component disabled, so Update runs only after it is enabled
 * again.
 */
using UnityEngine;

public class CFxPredatorFire : CFxStarter {
  public ParticleSystem FireParticles;
  public SkinnedMeshRenderer BodyRenderer;
  public Light FireLight;
  internal Animator FireAnimator;
  internal Material GlowMaterial;

  internal bool IsEnding;
  internal bool IsBurning = false;
  internal float LastFireEnd;

  AudioSource FireAudio;

  void Start() {
    FireAnimator = GetComponent<Animator>();
    GlowMaterial = (BodyRenderer != null) ? BodyRenderer.material : null;
    FireParticles.enableEmission = false;
    FireParticles.Stop();
    enabled = false;
    // 2 marks that no FireEnd has been read yet; any FireEnd below it counts as still burning
    // down.
    LastFireEnd = 2;
    FireLight.gameObject.SetActive(false);
    FireAudio = GetComponentInChildren<AudioSource>();
  }

  void OnDestroy() {
    if (GlowMaterial != null) {
      Destroy(GlowMaterial);
      GlowMaterial = null;
    }
  }

  void Update() {
    float Fire = FireAnimator.GetFloat("Fire");

    if (Fire < 1) {
      if (IsEnding) {
        IsEnding = false;
        enabled = false;
        FireParticles.Stop();
        FireParticles.enableEmission = false;
        IsBurning = false;
        SetGlow(0);
        LastFireEnd = 2;
        FireLight.gameObject.SetActive(false);
        if (FireAudio != null)
          FireAudio.Stop();
      } // end if: end fire

    } else if (IsBurning) {
      float FireEnd = FireAnimator.GetFloat("FireEnd");

      // A FireEnd higher than last frame's ends burning; the glow is set halfway between the last
      // FireEnd and the amount by which Fire exceeds 1.
      if (LastFireEnd < FireEnd) {
        IsBurning = false;
        SetGlow(Mathf.Lerp(LastFireEnd, Mathf.Max(0, Fire - 1), 0.5f));
        LastFireEnd = 2;
        FireLight.intensity = 0;

      } else {
        LastFireEnd = FireEnd;
        FireLight.intensity = 2 * Mathf.Min(1, FireEnd);

        SetGlow(FireEnd * 0.5f);
        if (FireAudio != null) {
          if (Fire < 1.5f) {
            // A Fire value of 1.25 gives volume 0.5; at 1.5 or more the volume stays as last set.
            FireAudio.volume = (Fire - 1f) * 2f;
          }
        }
        // Emission is switched off once FireEnd falls to 1 or below.
        if (1 < FireEnd)
          return;
        if (FireParticles.enableEmission)
          FireParticles.enableEmission = false;
      } // end if-else: alive?

    } else {
      if (Fire < 2) {
        IsEnding = true;
        SetGlow(Fire - 1);
      } else {
        if (!FireParticles.enableEmission) {
          FireParticles.enableEmission = true;
          FireParticles.Play();
          IsBurning = true;
          FireLight.gameObject.SetActive(true);

          FireLight.intensity = 0.5f;

          if (FireAudio != null) {
            FireAudio.Play();
            FireAudio.volume = 1f;
          }
        }
      }

    } // end if-else: start/end fire

  } // end function: Update

  void SetGlow(float Value) {
    if (GlowMaterial != null) {
      // A value of 0.5 becomes a gray of 0.675.
      Value *= 1.35f;
      GlowMaterial.SetColor("_GlowColor", new Color(Value, Value, Value));
    }
  }
} // end class: CFxPredatorFire
