/*
 * While in driving mode, plays a snapshot event when a boss is selected and stops it when driving
 * mode finishes exiting. The boss-selection listener is added on driving enter start and removed
 * on driving exit complete, so selections outside driving make no sound.
 */
using Assets.Code.Boss.Events;
using Assets.Code.Events;
using Assets.Code.Game;
using Assets.Code.Utils;
using FMODUnity;
using UnityEngine;

namespace Assets.Code.Audio.Sfx {

  public class DrivingSfxBhv : MonoBehaviour, IGameModeEnterStart, IGameModeExitComplete {

    private const string NARRATION_PANEL_SNAPSHOT = "snapshot:/stagecoach_up_during_panels";
    private static EventReference NarrationPanelSnapshotEventRef {
      // Builds a new EventReference from the path string each time it is read.
      get => AudioEventUtils.MakeEventReference(NARRATION_PANEL_SNAPSHOT);
    }

    #region LIFE CYCLE
    public void OnGameModeEnterStart(GameModeType enteringGameMode, bool isLoad) {
      if (enteringGameMode == GameModeType.DRIVING) {
        AddListeners();
      }
    }

    public void OnGameModeExitComplete(GameModeType exitingGameMode) {
      if (exitingGameMode == GameModeType.DRIVING) {
        RemoveListeners();

        AudioMgr.Instance.Stop(NarrationPanelSnapshotEventRef, true);
      }
    }
    #endregion

    #region EVENT LISTENERS
    private void AddListeners() {
      EventManager.AddListener<EventSelectBoss>(HandleEventSelectBoss);
    }

    private void RemoveListeners() {
      EventManager.RemoveListener<EventSelectBoss>(HandleEventSelectBoss);
    }

    private void HandleEventSelectBoss(EventSelectBoss evt) {
      AudioMgr.Instance.Play(NarrationPanelSnapshotEventRef, 8, null);
    }
    #endregion
  }
}
