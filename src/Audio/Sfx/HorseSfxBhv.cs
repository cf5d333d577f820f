/*
 * Plays hoof sounds for a horse, triggered by animation events through four public methods that
 * each map to one hoof transform. TryPlayHoof filters out calls outside driving mode, outside the
 * map's driving state, from clips that are blending out, and from a hoof still inside its
 * cooldown. A call that passes starts the hoof's event at that hoof transform, then sets horse
 * speed and biome group parameters on it. Last-play times are kept per hoof transform in a
 * dictionary.
 */
using System.Collections.Generic;
using Assets.Code.Game;
using Assets.Code.Map;
using Assets.Code.Map.Generation.Biome;
using Assets.Code.Utils;
using FMODUnity;
using RedExternal;
using UnityEngine;

namespace Assets.Code.Audio.Sfx {

  public class HorseSfxBhv : MonoBehaviour {

    private const string HORSE_VELOCITY_PARAM = "horse_velocity";
    private const string BIOME_PARAM = "biome";

    /// <summary>
    /// Per-hoof cooldown in seconds; each hoof is tracked separately, so different hooves can still
    /// play close together.
    /// </summary>
    [SerializeField, Range(0.0f, 2.0f), Tooltip("How long before a single hoof's event is allowed to play again, to prevent impossibly-high rate of events during animation blending.")]
    private float m_minSecondsBetweenHoofEvents;
    [SerializeField]
    private EventReference m_frontRightHoofEventRef;
    [SerializeField]
    private EventReference m_frontLeftHoofEventRef;
    [SerializeField]
    private EventReference m_backRightHoofEventRef;
    [SerializeField]
    private EventReference m_backLeftHoofEventRef;
    [SerializeField]
    private Transform m_frontRightHoof;
    [SerializeField]
    private Transform m_frontLeftHoof;
    [SerializeField]
    private Transform m_backRightHoof;
    [SerializeField]
    private Transform m_backLeftHoof;

    /// <summary>
    /// Keyed by hoof transform; a hoof has no entry until its first sound, which ShouldPlayHoof
    /// treats as allowed.
    /// </summary>
    private Dictionary<Transform, float> m_lastPlayedHoofTimes;

    private void Awake() {
      m_lastPlayedHoofTimes = new Dictionary<Transform, float>();
    }

    #region HOOF API
    /// <summary>
    /// Time.time is scaled game time, so cooldowns are measured in game seconds.
    /// </summary>
    private static float CurrentTime => Time.time;

    private static string CurrentBiomeGroupTag {
      get {
        BiomeType currentBiome = MapMgrBhv.LoadedBiome;
        if (!currentBiome.IsValid()) {
          // With no valid loaded biome the tag is null, and that null is what gets sent as the
          // biome parameter.
          return null;
        }

        var db = SingletonMonoBehaviour<Library.Library<string, BiomeDefinition>>.Instance;
        BiomeDefinition biomeDef = db.GetLibraryElement(currentBiome.GetName());
        return biomeDef.m_BiomeGroupTag;
      }
    }

    private bool ShouldPlayHoof(Transform hoofTransform) {
      if (!m_lastPlayedHoofTimes.TryGetValue(hoofTransform, out float lastPlayedTime)) {
        return true;
      }
      // Strictly greater: with a 0.2 cooldown and a last play at 1.0, the hoof can play again only
      // once time exceeds 1.2.
      return CurrentTime > (lastPlayedTime + m_minSecondsBetweenHoofEvents);
    }

    private float NormalizedHorseSpeed {
      get {
        if (!MapMgrBhv.HasInstance()) {
          RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG, "No MapMgrBhv available for horse speed.", gameObject);
          // Without a map the speed parameter falls back to 0 and a warning is logged.
          return 0.0f;
        }
        return MapMgrBhv.Instance.GetVehicleControl().GetSpeedRatio();
      }
    }

    private EventReference GetHoofEvent(Transform hoofTransform) {
      if (hoofTransform == m_frontRightHoof) return m_frontRightHoofEventRef;
      if (hoofTransform == m_frontLeftHoof) return m_frontLeftHoofEventRef;
      if (hoofTransform == m_backRightHoof) return m_backRightHoofEventRef;
      if (hoofTransform == m_backLeftHoof) return m_backLeftHoofEventRef;

      // A transform that is none of the four hooves logs an error and yields a default
      // EventReference.
      Debug.LogError("Not a horse hoof transform: " + hoofTransform?.name, gameObject);
      return default(EventReference);
    }

    private void UpdateHoofTimestamp(Transform hoofTransform) {
      float now = CurrentTime;
      // Overwrites an existing time or adds the hoof's first one.
      if (m_lastPlayedHoofTimes.ContainsKey(hoofTransform)) {
        m_lastPlayedHoofTimes[hoofTransform] = now;

      } else {
        m_lastPlayedHoofTimes.Add(hoofTransform, now);
      }
    }

    private void TryPlayHoof(Transform hoofTransform, AnimationEvent animationEvent) {
      // Simple checks to avoid sounds outside of driving.
      if (GameModeMgr.CurrentMode != GameModeType.DRIVING) {
        return;
      }

      if (!MapMgrBhv.HasInstance() || MapMgrBhv.Instance.CurrentState != MapMgrBhv.MapState.DRIVING) {
        return;
      }

      // Prevents playing event if animation is blending OUT.
      if (animationEvent.animatorClipInfo.weight <= 0.01f) {
        return;
      }

      // Only play a hoof if its timestamp indicates it has used been used in a while.
      if (ShouldPlayHoof(hoofTransform)) {
        // The timestamp is recorded before playing, so the cooldown starts even if the play or
        // parameter update fails.
        UpdateHoofTimestamp(hoofTransform);

        // Play sfx.
        var hoofEventRef = GetHoofEvent(hoofTransform);
        AudioMgr.Instance.Play(hoofEventRef, hoofTransform, 8, null);

        // Update params.
        var paramData = new AudioMgr.ParamData(
          floatPairs: new KeyValuePair<string, float>[] { new KeyValuePair<string, float>(HORSE_VELOCITY_PARAM, NormalizedHorseSpeed) },
          stringPairs: new KeyValuePair<string, string>[] { new KeyValuePair<string, string>(BIOME_PARAM, CurrentBiomeGroupTag) }
        );

        // Parameters are set after Play and are addressed by the event reference rather than an
        // instance handle.
        if (!AudioMgr.Instance.TrySetParams(hoofEventRef, paramData)) {
          RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG, $"Couldn't set hoof params \"{hoofEventRef}\" on \"{hoofTransform.name}\".", gameObject);
        }
      }
    }
    #endregion

    #region CALLED BY ANIMATION EVENT
    /// <summary>
    /// Called by animation events on the horse clips; the AnimationEvent supplies the clip weight
    /// used by the blend-out check.
    /// </summary>
    public void PlayFrontRightHoof(AnimationEvent animationEvent) {
      TryPlayHoof(m_frontRightHoof, animationEvent);
    }

    public void PlayFrontLeftHoof(AnimationEvent animationEvent) {
      TryPlayHoof(m_frontLeftHoof, animationEvent);
    }

    public void PlayBackRightHoof(AnimationEvent animationEvent) {
      TryPlayHoof(m_backRightHoof, animationEvent);
    }

    public void PlayBackLeftHoof(AnimationEvent animationEvent) {
      TryPlayHoof(m_backLeftHoof, animationEvent);
    }
    #endregion
  }
}
