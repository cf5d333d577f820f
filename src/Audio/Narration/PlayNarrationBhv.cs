/*
 * Queues narration of a type chosen in the inspector when its play signal fires, using the
 * inspector tags plus any tags added by an optional UnityEvent.
 */
using System.Collections.Generic;
using Assets.Code.Utils;
using UnityEngine;
using UnityEngine.Events;

namespace Assets.Code.Audio.Narration {
  public class PlayNarrationBhv : MonoBehaviour {
    [SerializeField] private SelectionNarrationType m_type;

    [SerializeField] private string[] m_tags;

    [SerializeField] [Tooltip("(Optional) Populates tags for this narration at runtime instead of in the inspector.")]
    private UnityEvent<List<string>> m_tagsFunc;

    public void OnPlaySignal() {
      NarrationType type = m_type.GetSelection();

      List<string> tags = new List<string>();

      if (!m_tags.IsNullOrEmpty()) {
        tags.AddRange(m_tags);
      }

      // Only persistent listeners, the ones assigned in the inspector, are counted. They fill the
      // same list in place after the static tags are already in it.
      if (m_tagsFunc != null && m_tagsFunc.GetPersistentEventCount() > 0) {
        m_tagsFunc.Invoke(tags);
      }

      SingletonMonoBehaviour<NarrationMgr>.Instance.Queue(type, tags);
    }
  }
}
