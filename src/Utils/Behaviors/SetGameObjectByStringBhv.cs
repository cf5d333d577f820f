using UnityEngine;

namespace Assets.Code.Utils.Behaviors
{
    // Set a GameObject on / off by matching the current state as a string. For instance, when the
    // current computer state is equal to "On", the red arrows TMP GameObject will be activated,
    // and when the current computer state is equal to "Off", the red arrows TMP will be
    // deactivated.
    public class SetGameObjectByStringBhv : MonoBehaviour
    {
        [SerializeField]
        private StringObjectPair[] m_pairs = System.Array.Empty<StringObjectPair>();

        /// <summary>
        /// m_currentPair is non-null only while one pair's object is shown.
        /// </summary>
        private StringObjectPair m_currentPair = null;
        private bool m_showing = false;

        void Start()
        {
            // On Start everything is hidden unless Show already ran, so an early Show is kept.
            if (!m_showing)
            {
                Hide();
            }
        }

        public void Hide()
        {
            foreach (var pair in m_pairs)
            {
                pair.ActivateGameObject.SetActive(false);
            }

            m_showing = false;
            m_currentPair = null;
        }

        public void Show(string stringValue)
        {
            // If we don't have a current pair, deactivate all GameObjects as a failsafe incase it
            // had gone unintensionally active at some point
            if (m_currentPair != null)
            {
                // Showing the same value again is a no-op.
                if (m_currentPair.StringValue == stringValue)
                {
                    return;
                }
                else
                {
                    m_currentPair.ActivateGameObject.SetActive(false);
                    m_currentPair = null;
                    m_showing = false;
                }
            }
            else
            {
                // With no current pair, every object is hidden so only the match ends up active.
                Hide();
            }

            // Attempt to match the current state with a state in our list of desired pairs, and
            // set that as the new gameobject
            foreach (var pair in m_pairs)
            {
                // The first pair whose string matches wins; an unmatched value leaves everything
                // hidden and logs a warning.
                if (pair.StringValue == stringValue)
                {
                    m_currentPair = pair;
                    m_currentPair.ActivateGameObject.SetActive(true);
                    m_showing = true;
                    return;
                }
            }

            Debug.LogWarning($"Tried to set a GameObject for {stringValue} but no pair was found", this);
        }

        [System.Serializable]
        public class StringObjectPair
        {
            [SerializeField]
            private string m_stringValue;

            [SerializeField]
            private GameObject m_activeGameObject;

            public string StringValue
            {
                get { return m_stringValue; }
            }

            public GameObject ActivateGameObject
            {
                get { return m_activeGameObject; }
            }
        }
    }
}
