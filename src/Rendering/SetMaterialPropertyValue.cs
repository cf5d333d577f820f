/*
 * Keeps one float override on the sibling MaterialPropertyBhv in step with the serialized name,
 * value and priority, in edit mode as well as play mode. LateUpdate creates and registers the
 * override when none exists and copies the value every frame. OnValidate and OnDisable unregister
 * and drop it, so the next LateUpdate rebuilds it with the current name and priority.
 */
using Assets.Code.Rendering.MaterialPropertyBlocks;
using UnityEngine;

namespace Assets.Code.Rendering
{
    [ExecuteAlways]
    [RequireComponent(typeof(MaterialPropertyBhv))]
    public class SetMaterialPropertyValue : MonoBehaviour
    {
        [SerializeField] private string m_PropertyName;
        [SerializeField] private float m_FloatValue;
        [SerializeField] private uint m_Priority = 1;

        private MaterialPropertyBhv m_MaterialPropertyBhv;

        private MaterialPropertyOverride m_PropertyOverride;

        /// <summary>
        /// Dropping the override is how name or priority edits take effect, because LateUpdate
        /// otherwise updates only Float.
        /// </summary>
        private void OnValidate()
        {
            if (m_MaterialPropertyBhv != null && m_PropertyOverride != null)
                m_MaterialPropertyBhv.RemoveOverride(m_PropertyOverride, gameObject);

            m_PropertyOverride = null;
        }

        private void OnDisable()
        {
            // The override is removed while disabled; LateUpdate recreates it once enabled again.
            if (m_MaterialPropertyBhv != null && m_PropertyOverride != null)
                m_MaterialPropertyBhv.RemoveOverride(m_PropertyOverride, gameObject);

            m_PropertyOverride = null;
        }

        private void LateUpdate()
        {
            if (m_MaterialPropertyBhv == null)
            {
                m_MaterialPropertyBhv = GetComponent<MaterialPropertyBhv>();
            }

            // With no name, nothing is created; an override that already exists keeps its last
            // value.
            if (string.IsNullOrEmpty(m_PropertyName))
                return;

            if (m_PropertyOverride == null)
            {
                m_PropertyOverride = new MaterialPropertyOverride(m_PropertyName, m_FloatValue);
                // The weight is fixed at 1 and gameObject is the source, matching the removal
                // calls above.
                m_MaterialPropertyBhv.AddOverride(m_PropertyOverride, m_Priority, 1, gameObject);
            }

            m_PropertyOverride.Float = m_FloatValue;
        }
    }
}
