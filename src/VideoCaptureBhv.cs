/*
 * Sets a recording flag when the CAPTURE_VIDEO editor pref is on, either at Start or on any later
 * frame. Once set, the flag is never cleared, and StartRecording does nothing beyond setting it.
 */
using UnityEngine;
using Assets.Code.Utils;

public class VideoCaptureBhv : MonoBehaviour
{
  private bool m_isRecording = false;

  //================================================================
  //================================================================
  private void Start()
  {
    if (TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.CAPTURE_VIDEO))
    {
      StartRecording();
    }
  }

  //================================================================
  //================================================================
  private void StartRecording()
  {
    m_isRecording = true;
  }

  //================================================================
  //================================================================
  private void Update()
  {
    // The pref is re-read every frame until recording starts; after that, the check short-circuits
    // on the flag.
    if (!m_isRecording && TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.CAPTURE_VIDEO))
    {
      StartRecording();
    }
  }
}
