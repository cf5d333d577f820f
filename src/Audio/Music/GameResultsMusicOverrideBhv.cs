/*
 * Chooses the music change when a game-results node receives a zoom signal, based on the node type
 * picked in the inspector and on whether the previous run ended in victory. Both handlers read
 * those two values again on each call and pass the request to the MusicMgrBhv singleton. Node
 * types other than ALTAR_OF_HOPE and BOSS_SELECT only log an error.
 */
using Assets.Code.Map.Generation;
using Assets.Code.Utils;
using UnityEngine;

namespace Assets.Code.Audio.Music {
  public class GameResultsMusicOverrideBhv : MonoBehaviour {
    [SerializeField] [Tooltip("The node type this script is on.")]
    private SelectionNodeType m_nodeType;

    public void OnZoomInAudioSignal() {
      NodeType nodeType = m_nodeType.GetSelection();
      bool isVictory = AudioConditionUtils.IsPreviousRunVictory;

      // At the altar, a lost run makes no music call at all on zoom-in.
      if (nodeType == NodeType.ALTAR_OF_HOPE) {
        if (isVictory) {
          SingletonMonoBehaviour<MusicMgrBhv>.Instance.PlayGameResultsVictoryMusic();
        }
      } else if (nodeType == NodeType.BOSS_SELECT) {
        if (isVictory) {
          SingletonMonoBehaviour<MusicMgrBhv>.Instance.PlayGameResultsVictoryOutroMusic();
        } else {
          SingletonMonoBehaviour<MusicMgrBhv>.Instance.SetDrivingMusicActive(true, true);
        }
      } else {
        Debug.LogError($"Node type \"{nodeType}\" does not have a game results override for zoom-ins.", gameObject);
      }
    }

    public void OnZoomOutAudioSignal() {
      NodeType nodeType = m_nodeType.GetSelection();
      bool isVictory = AudioConditionUtils.IsPreviousRunVictory;

      if (nodeType == NodeType.ALTAR_OF_HOPE) {
        if (isVictory) {
          SingletonMonoBehaviour<MusicMgrBhv>.Instance.PlayGameResultsVictoryMusic();
        } else {
          SingletonMonoBehaviour<MusicMgrBhv>.Instance.Stop(false, true);
        }
      } else if (nodeType == NodeType.BOSS_SELECT) {
        // Unlike zoom-in, the boss-select zoom-out makes the same call whether the run was won or
        // lost.
        SingletonMonoBehaviour<MusicMgrBhv>.Instance.SetDrivingMusicActive(true, false);
      } else {
        Debug.LogError($"Node type \"{nodeType}\" does not have a game results override for zoom-outs.", gameObject);
      }
    }
  }
}
