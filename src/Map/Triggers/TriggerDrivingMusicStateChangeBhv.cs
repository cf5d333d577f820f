/*
 * Presentation trigger that turns driving music on or off through the music manager, passing
 * whether the node focus parameter should be set.
 */
using Assets.Code.Audio;
using Assets.Code.Audio.Music;
using Assets.Code.Game;
using Assets.Code.Utils;
using RedExternal;
using UnityEngine;

namespace Assets.Code.Map.Triggers
{
  public class TriggerDrivingMusicStateChangeBhv : TriggerPresentationBhv
  {
    [SerializeField]
    [Tooltip("Whether to play or stop the driving music.")]
    private bool m_play = false;

    [SerializeField]
    [Tooltip("Whether the node focus parameter should be set on the driving music.")]
    private bool m_isNodeFocus = true;

    public override void Execute(Collider collider)
    {
      base.Execute(collider);

      // Without a music manager instance it logs a warning under the audio tag and returns, after
      // the base Execute has already run.
      if (!SingletonMonoBehaviour<MusicMgrBhv>.HasInstance())
      {
        RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG,
                            "No MusicMgrBhv instance available for changing driving music state.",
                            gameObject);

        return;
      }

      SingletonMonoBehaviour<MusicMgrBhv>.Instance.SetDrivingMusicActive(m_play, m_isNodeFocus);
    }
  }
}
