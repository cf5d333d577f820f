using System.Collections.Generic;
using FMODUnity;
using UnityEngine;
using Assets.Code.Audio.Events;
using Assets.Code.Events;
using Assets.Code.Utils;

namespace Assets.Code.Audio.Sfx {
  /// <summary>
  /// Behavior for common sounds.
  /// </summary>
  public class CommonSfxBhv : MonoBehaviour {
    // Private fields.
    private List<EventAttemptStackableSfx> m_stackableSfxAttempts;

    /// <summary>
    /// Called when the script instance is being loaded.
    /// </summary>
    void Awake() {
      m_stackableSfxAttempts = new List<EventAttemptStackableSfx>();
    }

    /// <summary>
    /// Start is called before the first frame update.
    /// </summary>
    void Start() {
      AddListeners();
    }

    /// <summary>
    /// This function is called when the MonoBehaviour will be destroyed.
    /// </summary>
    void OnDestroy() {
      RemoveListeners();
    }

    /// <summary>
    /// Add game event listeners.
    /// </summary>
    private void AddListeners() {
      EventManager.AddListener<EventAttemptStackableSfx>(HandleEventAttemptStackableSfx,
          priority: -1000);
    }

    /// <summary>
    /// Remove game event listeners.
    /// </summary>
    private void RemoveListeners() {
      EventManager.RemoveListener<EventAttemptStackableSfx>(HandleEventAttemptStackableSfx);
    }

    /// <summary>
    /// Handle attempting stackable SFX.
    /// </summary>
    private void HandleEventAttemptStackableSfx(EventAttemptStackableSfx evt) {
      // Attempts are only queued here and merged once per frame in LateUpdate, after the frame's
      // other updates have run.
      m_stackableSfxAttempts.Add(evt);
    }

    /// <summary>
    /// Play stackable SFX.
    /// </summary>
    private void ProcessStackableSfx() {
      if (m_stackableSfxAttempts.Count == 0) {
        return;
      }

      List<(EventReference, Transform)> sfxToPlay = new List<(EventReference, Transform)>();
      for (int iterSfxAttempts = 0; iterSfxAttempts < m_stackableSfxAttempts.Count; iterSfxAttempts++) {
        EventAttemptStackableSfx attemptedEvent = m_stackableSfxAttempts[iterSfxAttempts];
        if (attemptedEvent.m_type == StackableSfxType.GENERAL) {
          // A general sound plays at most once per frame; repeats of the same event reference are
          // dropped, keeping the first transform.
          if (!sfxToPlay.Exists((tuple) => { return tuple.Item1.Equals(attemptedEvent.m_eventRef); })) {
            sfxToPlay.Add((attemptedEvent.m_eventRef, attemptedEvent.m_transform));
          }
        } else if (attemptedEvent.m_type == StackableSfxType.POSITIVE_NEGATIVE) {
          int sumPositive = 0;
          int sumNegative = 0;
          // Counts this attempt and every later positive or negative attempt, removing the later
          // ones so each group is handled once per frame.
          for (int iterSfxAttempts2 = m_stackableSfxAttempts.Count - 1; iterSfxAttempts2 >= iterSfxAttempts;
              iterSfxAttempts2--) {
            EventAttemptStackableSfx iterAttemptedEvent = m_stackableSfxAttempts[iterSfxAttempts2];
            if (iterAttemptedEvent.m_type == StackableSfxType.POSITIVE_NEGATIVE) {
              // Positive or negative attempts must carry a value for m_isPositive, or reading
              // Value throws.
              if (iterAttemptedEvent.m_isPositive.Value) {
                sumPositive++;
              } else {
                sumNegative++;
              }
              if (iterSfxAttempts2 > iterSfxAttempts) {
                m_stackableSfxAttempts.RemoveAt(iterSfxAttempts2);
              }
            }
          }
          // Example: three positives and one negative play the general positive sound; one
          // positive and two negatives play the general negative one; one of each plays the first
          // attempted sound.
          if (sumPositive > 1 && sumPositive > sumNegative) {
            // Play the general positive SFX without any parameters.
            sfxToPlay.Add((AudioPathsBhv.GeneralPositiveToken, attemptedEvent.m_transform));
          } else if (sumNegative > 1) {
            // Play the general negative SFX without any parameters.
            sfxToPlay.Add((AudioPathsBhv.GeneralNegativeToken, attemptedEvent.m_transform));
          } else {
            // Play the attempted SFX.
            sfxToPlay.Add((attemptedEvent.m_eventRef, attemptedEvent.m_transform));
          }
        } else {
          Debug.LogError($"Unhandled {nameof(StackableSfxType)} \"{attemptedEvent.m_type}\".", gameObject);
        }
      }

      foreach ((EventReference, Transform) iterSfx in sfxToPlay) {
        AudioMgr.Instance.Play(iterSfx.Item1, iterSfx.Item2);
      }
      // Cleared after playing so attempts never carry over to the next frame.
      m_stackableSfxAttempts.Clear();
    }

    /// <summary>
    /// LateUpdate is called every frame, if the MonoBehaviour is enabled.
    /// </summary>
    void LateUpdate() {
      ProcessStackableSfx();
    }
  }
}
