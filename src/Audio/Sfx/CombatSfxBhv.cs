using System;
using System.Collections.Generic;
using FMODUnity;
using FMOD.Studio;
using UnityEngine;
using UnityEngine.Assertions;
using Assets.Code.Combat.Events;
using Assets.Code.Events;
using Assets.Code.Game;
using Assets.Code.Utils;

namespace Assets.Code.Audio.Sfx {
  /// <summary>
  /// Behavior for additional combat sounds.
  /// </summary>
  public class CombatSfxBhv : MonoBehaviour, IGameModeEnterStart, IGameModeExitComplete {
    /// <summary>
    /// Arena modifier SFX.
    /// </summary>
    [Serializable]
    public class ArenaModifierSfx {

      // Inspector-assigned.
      [SerializeField]
      private string m_modifierId;
      [SerializeField]
      private EventReference m_onsetEventRef;
      [SerializeField]
      private EventReference m_loopEventRef;

      /// <summary>
      /// ID of the modifier with these SFX and parasitic entity instances.
      /// </summary>
      public string ModifierId {
        get { return m_modifierId; }
      }

      /// <summary>
      /// Event reference for the modifier onset SFX.
      /// </summary>
      public EventReference OnsetEventRef {
        get { return m_onsetEventRef; }
      }

      /// <summary>
      /// Event reference for the modifer loop SFX.
      /// </summary>
      public EventReference LoopEventRef {
        get { return m_loopEventRef; }
      }
    }

    // Inspector-assigned.
    [SerializeField]
    private ArenaModifierSfx[] m_arenaModifierSfxs;

    // Private fields.
    private List<EventInstance> m_arenaModifierSfxInsts;

    // Called when the script instance is being loaded.
    private void Awake() {
      m_arenaModifierSfxInsts = new List<EventInstance>();
    }

    /// <summary>
    /// Add event listeners.
    /// </summary>
    private void AddListeners() {
      // Listeners exist only while in combat; they are added on entering and removed on exiting
      // the combat game mode.
      EventManager.AddListener<EventArenaModifierChanged>(HandleEventArenaModifierChanged,
          priority: -1000);
    }

    /// <summary>
    /// Remove event listeners.
    /// </summary>
    private void RemoveListeners() {
      EventManager.RemoveListener<EventArenaModifierChanged>(HandleEventArenaModifierChanged);
    }

    // From IGameModeEnterStart.
    public void OnGameModeEnterStart(GameModeType enteringGameMode, bool isLoad) {
      if (enteringGameMode == GameModeType.COMBAT) {
        AddListeners();
      }
    }

    // From IGameModeExitComplete.
    public void OnGameModeExitComplete(GameModeType exitingGameMode) {
      if (exitingGameMode == GameModeType.COMBAT) {
        RemoveListeners();
        // Listeners are removed before clearing, so no modifier change can add an instance after
        // the list is emptied.
        ClearArenaModifierSfxs();
      }
    }

    /// <summary>
    /// Logic for when arena modifiers change.
    /// </summary>
    private void HandleEventArenaModifierChanged(EventArenaModifierChanged evt) {
      // A starting modifier is keyed by its new ID; an ending one is keyed by the ID it changed
      // from.
      bool isStarting = AudioConditionUtils.IsArenaModifierStarting(evt.m_ArenaModifierToId);
      string modifierIdForSfx = isStarting ? evt.m_ArenaModifierToId : evt.m_ArenaModifierFromId;
      if (string.IsNullOrEmpty(modifierIdForSfx)) {
        Debug.LogError("Expected non-null arena modifier ID for SFX.", gameObject);
        return;
      }
      // Only the first entry matching the modifier ID is used, so duplicate IDs in the array are
      // ignored.
      int index = Array.FindIndex(m_arenaModifierSfxs, (sfx) => { return sfx.ModifierId == modifierIdForSfx; });
      if (index < 0) {
        Debug.LogError($"Couldn't find {nameof(ArenaModifierSfx)} for arena modifier " +
            $"\"{modifierIdForSfx}\".", gameObject);
        return;
      }
      ArenaModifierSfx sfx = m_arenaModifierSfxs[index];
      EventReference loopEventRef = sfx.LoopEventRef;

      // Stop or start the loop event.
      if (isStarting) {
        AudioMgr.Instance.Play(sfx.OnsetEventRef);
        EventInstance instance = new EventInstance();
        // The instance is kept so it can be released when combat ends, even if the modifier never
        // sends a stop.
        AudioMgr.Instance.Play(loopEventRef, null, ref instance);
        m_arenaModifierSfxInsts.Add(instance);
      } else {
        // Stopping goes by event reference, so every playing instance of this loop event stops,
        // not just one.
        AudioMgr.Instance.Stop(loopEventRef);
        // Iterates backwards so RemoveAt doesn't shift entries not yet visited.
        for (int iterInst = m_arenaModifierSfxInsts.Count - 1; iterInst >= 0; iterInst--) {
          bool skipToNext = true;
          // Entries whose event GUID differs from the stopped loop are kept; entries matching it
          // are removed.
          if (skipToNext && AudioEventUtils.GetEventGuid(m_arenaModifierSfxInsts[iterInst]) != loopEventRef.Guid) {
            skipToNext = false;
          }
          if (skipToNext) {
            m_arenaModifierSfxInsts.RemoveAt(iterInst);
          }
        }
      }
    }

    /// <summary>
    /// Clear arena modifier SFX.
    /// </summary>
    private void ClearArenaModifierSfxs() {
      // Releases every tracked instance; the list is empty afterwards and ready for the next
      // combat.
      for (int iterInst = 0; iterInst < m_arenaModifierSfxInsts.Count; iterInst++) {
        AudioMgr.Instance.Release(m_arenaModifierSfxInsts[iterInst]);
      }
      m_arenaModifierSfxInsts.Clear();
    }
  }
}
