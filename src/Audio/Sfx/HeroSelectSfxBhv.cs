/*
 * Plays hero-select sounds for scene start, actor selection, roster swaps, roster additions and
 * removals, and party confirmation. Listeners are active only between hero-select enter start and
 * exit complete. Roster changes are not played inside their handler: additions queue the actor
 * GUID and removals set a flag, and LateUpdate then plays at most one add sound and one remove
 * sound per frame before clearing both. The add sound's instance is stored so a new addition can
 * stop the previous add sound immediately instead of overlapping it.
 */
using System.Collections.Generic;
using Assets.Code.Actor;
using Assets.Code.Campaign.Events;
using Assets.Code.Events;
using Assets.Code.Game;
using Assets.Code.Library;
using Assets.Code.Utils;
using FMODUnity;
using RedExternal;
using UnityEngine;

namespace Assets.Code.Audio.Sfx {

  public class HeroSelectSfxBhv : MonoBehaviour, IGameModeEnterStart, IGameModeExitComplete {

    [SerializeField, Tooltip("Played at scene start.")]
    private EventReference m_sceneStartEventRef;

    [SerializeField, Tooltip("Played when hero is removed from roster.")]
    private EventReference m_removeHeroEventRef;

    [SerializeField, Tooltip("Played when party is confirmed.")]
    private EventReference m_confirmHeroEventRef;

    [SerializeField, Tooltip("Played when switching selected actors.")]
    private EventReference m_switchHeroEventRef;

    /// <summary>
    /// Filled by roster-change events and emptied every LateUpdate. Only the first GUID is ever
    /// used for a sound.
    /// </summary>
    private List<uint> m_addedActorGuidsQueue;
    /// <summary>
    /// A flag rather than a count, so several removals in one frame produce a single remove sound.
    /// </summary>
    private bool m_shouldPlayRemovedActorSfx;

    /// <summary>
    /// Kept between frames only so the next addition can stop this instance.
    /// </summary>
    private FMOD.Studio.EventInstance m_addedActorSfxInst;

    #region LIFE CYCLE
    private void Awake() {
      m_addedActorGuidsQueue = new List<uint>();
    }
    #endregion

    #region EVENT LISTENERS
    private void AddListeners() {
      EventManager.AddListener<EventHeroSelectActorSelected>(HandleEventHeroSelectActorSelected);
      EventManager.AddListener<EventHeroSelectRosterActorsSwapped>(HandleEventHeroSelectRosterActorsSwapped);
      EventManager.AddListener<EventHeroSelectRosterChanged>(HandleEventHeroSelectRosterChanged);
      EventManager.AddListener<EventRosterConfirmParty>(HandleEventRosterConfirmParty);
    }

    private void RemoveListeners() {
      EventManager.RemoveListener<EventHeroSelectActorSelected>(HandleEventHeroSelectActorSelected);
      EventManager.RemoveListener<EventHeroSelectRosterActorsSwapped>(HandleEventHeroSelectRosterActorsSwapped);
      EventManager.RemoveListener<EventHeroSelectRosterChanged>(HandleEventHeroSelectRosterChanged);
      EventManager.RemoveListener<EventRosterConfirmParty>(HandleEventRosterConfirmParty);
    }

    public void OnGameModeEnterStart(GameModeType enteringGameMode, bool isLoad) {
      if (enteringGameMode == GameModeType.HERO_SELECT) {
        AddListeners();

        // The scene start sound plays once per hero-select entry, right after listeners are added.
        AudioMgr.Instance.Play(m_sceneStartEventRef, 8, null);
      }
    }

    public void OnGameModeExitComplete(GameModeType exitingGameMode) {
      if (exitingGameMode == GameModeType.HERO_SELECT) {
        RemoveListeners();
      }
    }

    private void HandleEventHeroSelectActorSelected(EventHeroSelectActorSelected evt) {
      // Selection sounds depend on the event's m_playAudio, while roster swaps always use the same
      // switch sound.
      if (evt.m_playAudio) {
        AudioMgr.Instance.Play(m_switchHeroEventRef, 8, null);
      }
    }

    private void HandleEventHeroSelectRosterActorsSwapped(EventHeroSelectRosterActorsSwapped evt) {
      AudioMgr.Instance.Play(m_switchHeroEventRef, 8, null);
    }

    private void HandleEventHeroSelectRosterChanged(EventHeroSelectRosterChanged evt) {
      if (evt.m_addedToRoster) {
        m_addedActorGuidsQueue.Add(evt.m_actorGuid);

      } else {
        m_shouldPlayRemovedActorSfx = true;
      }
    }

    private void HandleEventRosterConfirmParty(EventRosterConfirmParty evt) {
      AudioMgr.Instance.Play(m_confirmHeroEventRef, 8, null);
    }
    #endregion

    #region API
    private void LateUpdate() {
      if (m_addedActorGuidsQueue.Count > 0) {
        // Only the first queued GUID gets a sound; for example, three heroes added in one frame
        // give one add sound, for the first hero.
        uint guid = m_addedActorGuidsQueue.First();
        ActorInstance actorInst = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(guid);
        if (actorInst != null) {
          // Don't allow double hero adding sounds.
          if (AudioEventUtils.IsInstancePlaying(m_addedActorSfxInst)) {
            // Immediate stop so the previous hero's add sound is cut rather than faded under the
            // new one.
            var res = m_addedActorSfxInst.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
            if (res != FMOD.RESULT.OK) {
              RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG, $"Couldn't stop {nameof(m_addedActorSfxInst)} event instance ({res}).", gameObject);
            }
          }

          // The event is derived from the actor's data id, so each hero type can have its own add
          // sound.
          EventReference eventRef = AudioPathUtils.MakeHeroPartyAddEventRef(actorInst.ActorDataId);
          // The instance field is passed by ref so the call can store the newly started instance
          // for the next stop check.
          AudioMgr.Instance.Play(eventRef, null, ref m_addedActorSfxInst, 8, null);

        } else {
          RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG, $"Couldn't get actor instance from actor GUID {guid}.", gameObject);
        }

        // Cleared even when the lookup failed, so an unknown GUID is logged once and not retried
        // every frame.
        m_addedActorGuidsQueue.Clear();
      }

      if (m_shouldPlayRemovedActorSfx) {
        m_shouldPlayRemovedActorSfx = false;

        AudioMgr.Instance.Play(m_removeHeroEventRef, 8, null);
      }
    }
    #endregion
  }
}
