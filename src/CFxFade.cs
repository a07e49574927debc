/*
 * Runs a timed fade through Delay, FadeIn, Hold and FadeOut, feeding a value between MinValue and
 * MaxValue into the virtual Set, which subclasses map onto a property. A subclass readies its
 * target in Start and then calls Init, which enters the first stage with a nonzero time.
 * FixedUpdate then adds 1/60 second per call and walks the stages in enum order.
 */
using UnityEngine;

public class CFxFade : MonoBehaviour {
  public float DelayTime = 0.0f;
  public float FadeInTime = 0.0f;
  public float HoldTime = 0.0f;
  public float FadeOutTime = 0.0f;
  protected float MinValue;
  protected float MaxValue = 1f;
  protected bool IsFading = false;
  float FromValue;
  float ToValue;
  float StateTime = 0f;
  float StateDuration;
  FadeState CurrentState;

  protected void Init() {
    if (DelayTime != 0)
      SetState(FadeState.Delay);
    else if (FadeInTime != 0)
      SetState(FadeState.FadeIn);
    else if (HoldTime != 0)
      SetState(FadeState.Hold);
    else
      SetState(FadeState.FadeOut);
  }

  protected enum FadeState {
    Delay,
    FadeIn,
    Hold,
    FadeOut
  }

  void SetState(FadeState State) {
    CurrentState = State;

    // Keeps the time past the end of the previous stage, so ending a 0.5 s delay at 0.5167 starts
    // the fade-in at about 0.0167.
    StateTime -= StateDuration;

    switch (CurrentState) {
      case FadeState.Delay:
        StateDuration = DelayTime;
        IsFading = false;
        if (0 < StateDuration)
          Set(MinValue);
        break;
      case FadeState.FadeIn:
        StateDuration = FadeInTime;
        IsFading = true;
        FromValue = MinValue;
        ToValue = MaxValue;
        if (0 < StateDuration)
          Set(MinValue);
        break;
      case FadeState.Hold:
        StateDuration = HoldTime;
        IsFading = false;
        Set(MaxValue);
        // A negative hold time leaves the value at MaxValue and stops the timeline.
        if (HoldTime < 0)
          enabled = false;
        break;
      case FadeState.FadeOut:
        StateDuration = FadeOutTime;
        IsFading = true;
        FromValue = MaxValue;
        ToValue = MinValue;
        break;
    }
  }

  void FixedUpdate() {
    StateTime += 1 / 60f;
    while (enabled && StateTime >= StateDuration) {
      if (CurrentState == FadeState.FadeOut) {
        StateTime = StateDuration;
        enabled = false;
        if (0 < FadeOutTime)
          Set(MinValue);
        return;
      } else
        SetState(CurrentState + 1);
    }

    if (IsFading)
      Set(GetCurrentValue());
  }

  protected float GetCurrentValue() {
    return Mathf.Lerp(FromValue, ToValue, StateTime / StateDuration);
  }
  protected virtual void Set(float Value) {
  }
} // end class: CFxFade
