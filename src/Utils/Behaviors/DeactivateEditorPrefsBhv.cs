/*
 * Sets the object's active state at Start from a boolean text-based editor pref named by a
 * serialized string. CheckToDeactivate is public, so other code can run it again later.
 */
using Assets.Code.Utils.Attributes;
using UnityEngine;

namespace Assets.Code.Utils.Behaviors
{
    public class DeactivateEditorPrefsBhv : MonoBehaviour
    {
        [SerializeField]
        private string m_EditorPrefsValue;

        [SerializeField]
        private bool m_DestroyIfExists;


        private void Start()
        {
            CheckToDeactivate();
        }

        public void CheckToDeactivate()
        {
            bool desiredActiveState = true;

            // The cast yields null when the name does not resolve to a boolean pref; that case is
            // logged below and the default state is kept.
            TextBasedEditorPrefsBoolType boolValue = CustomEnum<TextBasedEditorPrefsBaseType>.Cast(m_EditorPrefsValue)
                as TextBasedEditorPrefsBoolType;

            if (boolValue != null)
            {
                if (TextBasedEditorPrefs.GetBool(boolValue))
                {
                    // Only a true pref changes the outcome, which then follows m_DestroyIfExists.
                    desiredActiveState = m_DestroyIfExists;
                }
            }
            else
            {
                Debug.LogError($"{nameof(DeactivateEditorPrefsBhv)}: invalid editor pref value {m_EditorPrefsValue}", gameObject);
            }

            // A true desiredActiveState leads to SetActive(false): an unresolved or false pref
            // deactivates the object, and a true pref leaves it active only when m_DestroyIfExists
            // is false.
            if (desiredActiveState)
            {
                gameObject.SetActive(false);
            }
            else
            {
                gameObject.SetActive(true);
            }
        }
    }
}
