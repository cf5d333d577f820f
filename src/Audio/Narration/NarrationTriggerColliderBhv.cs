using Assets.Code.Utils;
using Assets.Code.Utils.Serialization;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

using ArrayUtils = Assets.Code.Utils.ArrayUtils;

namespace Assets.Code.Audio.Narration
{
    /// <summary>
    /// Begins the queueing process for a given narration type when the player is within close proximity.
    /// Make sure to mark the collider as being a trigger in the inspector.
    /// Don't use if the narration type requires a node object.
    /// </summary>
    public class NarrationTriggerColliderBhv : MonoBehaviour
    {
        /// <summary>
        /// Type that gets queued when the player enters this trigger.
        /// </summary>
        [SerializeField]
        private SelectionNarrationType m_narrationType;
        /// <summary>
        /// Tags to search for when attemping to queue the <see cref="m_narrationType"/>.
        /// </summary>
        [SerializeField]
        private string[] m_tags;
        /// <summary>
        /// (Optional) Populates tags for this narration at runtime instead of in the inspector.
        /// </summary>
        [SerializeField, Tooltip("(Optional) Populates tags for this narration at runtime instead of in the inspector.")]
        private UnityEvent<List<string>> m_tagsFunc;
        /// <summary>
        /// (optional) The disable logic to use for this narration trigger.
        /// </summary>
        [SerializeField, Tooltip("(optional) The disable logic to use for this narration trigger.")]
        private SelectionDisableNarrationType m_disableType;

        /// <summary>
        /// Fires at most once per component lifetime, reset only in Awake.
        /// </summary>
        private bool m_active;


        private void Awake()
        {
            m_active = true;
        }
        private void OnTriggerEnter(Collider other)
        {
            if (m_active)
            {
                // Cleared before the enabled check. If narration is globally disabled on the first
                // entry, this trigger never queues, even after narration is re-enabled.
                m_active = false;
                if (!NarrationUtils.IsNarrationGlobalEnabled(m_disableType.GetSelection()))
                    return;

                List<string> tags = null;
                // Only listeners assigned in the inspector are counted. Listeners added at runtime
                // through AddListener don't make the function take priority over m_tags.
                if (m_tagsFunc != null && m_tagsFunc.GetPersistentEventCount() > 0)
                {
                    tags = new List<string>();
                    // The listeners fill the list in place. An empty list can still be passed on
                    // if they add nothing.
                    m_tagsFunc.Invoke(tags);
                }
                else if (!ArrayUtils.IsNullOrEmpty(m_tags))
                {
                    // Copied, so the queued list never aliases the serialized array.
                    tags = new List<string>(m_tags);
                }
                // tags stays null when neither the function nor m_tags supplies any.
                SingletonMonoBehaviour<NarrationMgr>.Instance.Queue(m_narrationType, tags);
            }
        }
    }
}
