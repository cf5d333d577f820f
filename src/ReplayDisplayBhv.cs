/*
 * Singleton text overlay shown during replay playback. The changeset string and completion flag
 * are static, so they can be set before the instance exists. Initialize hides the text unless a
 * changeset is already known. SetChangesetNumber shows it if the instance exists. While the text
 * is enabled, Update rewrites it every frame with the changeset, the elapsed time and, once
 * marked, a completion line.
 */
using Assets.Code.Loading;
using Assets.Code.Utils;
using LoadingSequencer.Src;
using TMPro;
using UnityEngine;

//================================================================
//================================================================
[RequireComponent(typeof(TMP_Text))]
public class ReplayDisplayBhv : SingletonMonoBehaviour<ReplayDisplayBhv>
{
  /// <summary>
  /// Static so a value set before Initialize is still seen there.
  /// </summary>
  private static string m_changesetNumber = null;
  private static bool m_playbackComplete = false;
  private TMP_Text m_text = null;

  //================================================================
  //================================================================
  private void Update()
  {
    if (m_text != null && m_text.enabled)
    {
      // Time.time is shown to one decimal place, for example 12.345 is shown as "12.3"; a null
      // changeset concatenates as empty text.
      m_text.text =  "Replay Playback\n" +
                     "Changeset: " + m_changesetNumber + "\n" +
                     "Replay time: " + Time.time.ToString("0.0");
      if (m_playbackComplete)
      {
        m_text.text += "\nPlayback Complete";
      }
    }
  }

  //================================================================
  //================================================================
  [LoadingSequencer.Src.SystemStart]
  [LoadingSequencer.Src.RunInMainThread]
  protected override void Initialize()
  {
    base.Initialize();

    m_text = GetComponent<TMP_Text>();
    // Hidden by default, so the overlay stays off in sessions that never set a changeset.
    m_text.enabled = false;

    if (m_changesetNumber != null)
    {
      m_text.enabled = true;
    }
  }

  //================================================================
  //================================================================
  public static void SetChangesetNumber(string changesetNumber)
  {
    m_changesetNumber = changesetNumber;

    // Passing null stores null but does not hide text that is already showing.
    if (SingletonMonoBehaviour<ReplayDisplayBhv>.HasInstance() &&
        changesetNumber != null)
    {
      SingletonMonoBehaviour<ReplayDisplayBhv>.s_instance.m_text.enabled = true;
    }
  }

  //================================================================
  //================================================================
  public static void MarkPlaybackAsComplete()
  {
    // Nothing in this class clears the flag, so the completion line stays for the rest of the
    // session.
    m_playbackComplete = true;
  }
}
