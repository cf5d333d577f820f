/*
 * Plays the results pan-out audio once: the first zoom-out signal stops the current music, then
 * after a victorious previous run it starts victory music and the victory sound, otherwise only
 * the failure sound.
 */
using Assets.Code.Audio.Music;
using Assets.Code.Events;
using Assets.Code.Utils;
using FMODUnity;
using UnityEngine;

namespace Assets.Code.Audio.Sfx {

  public class GameResultsAudioBhv : MonoBehaviour {

    [SerializeField]
    private EventReference m_panoutVictorySfxEventRef;
    [SerializeField]
    private EventReference m_panoutFailureSfxEventRef;

    /// <summary>
    /// Set on the first signal and only reset in Awake, so repeated signals on the same object play
    /// nothing.
    /// </summary>
    private bool m_played;

    #region LIFE CYCLE
    private void Awake() {
      m_played = false;
    }
    #endregion

    #region API
    public void OnZoomOutAudioSignal() {
      if (!m_played) {
        m_played = true;

        MusicMgrBhv.Instance.Stop(false, true);

        EventReference sfxEventRef;
        if (AudioConditionUtils.IsPreviousRunVictory) {
          MusicMgrBhv.Instance.PlayGameResultsVictoryMusic();
          sfxEventRef = m_panoutVictorySfxEventRef;

        } else {
          sfxEventRef = m_panoutFailureSfxEventRef;
        }

        AudioMgr.Instance.Play(sfxEventRef, 8, null);
      }
    }
    #endregion
  }
}
