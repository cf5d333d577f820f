/*
 * Presentation trigger for the intro cinematic, acting only when the current profile has not
 * viewed it and neither the intro nor the start screen is disabled in editor prefs. If the screen
 * fader is blocking, the start is deferred, and Update retries each frame until the fader clears.
 * While it waits, the trigger blocks other presentation triggers.
 */
using System;
using Assets.Code.Profile;
using Assets.Code.UI;
using Assets.Code.Utils;
using Assets.Code.Game;
using Assets.Code.Video;
using UnityEngine;
using UnityEngine.Video;

namespace Assets.Code.Map.Triggers
{
  [Serializable]
  public class TriggerIntroCinematicBhv : TriggerPresentationBhv
  {
    private bool m_waitingToPlayMovie = false;
    private bool m_waitingOnMovie = false;

    public override void Execute(Collider other)
    {
      if (SingletonMonoBehaviour<ProfileBhv>.Instance.GetCurrentProfile().ViewedIntroCinematic == false &&
          !TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.DISABLE_INTRO_CINEMATIC) &&
          !TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.DISABLE_START_SCREEN))
      {
        m_waitingToPlayMovie = SingletonMonoBehaviour<ScreenFaderBhv>.Instance.IsBlocking;
        if (!m_waitingToPlayMovie)
        {
          StartMovie();
        }
      }
    }

    private void Update()
    {
      if (m_waitingToPlayMovie && !SingletonMonoBehaviour<ScreenFaderBhv>.Instance.IsBlocking)
      {
        StartMovie();
        m_waitingToPlayMovie = false;
      }
    }

    public override bool IsBlockingToOtherPresentationTriggers()
    {
      return m_waitingToPlayMovie || m_waitingOnMovie;
    }

    private void StartMovie()
    {
    }
  }
}
