/*
 * Pushes inspector-assigned GameObjects into ScriptableGameObjectParameter assets. Since the
 * component also runs in edit mode, injection happens on every enable, from its context menu and
 * on the editor play-mode change callback, filling the shared parameter values in both edit and
 * play.
 */
using Code.EditorBroadcastOperations;
using UnityEngine;

namespace Assets.Code.Data
{
    [ExecuteAlways]
    public class InjectScriptableParameterBhv : MonoBehaviour, IEditorPlayModeChanged, IEditorBroadcastListener
    {
        [System.Serializable]
        public struct GameObjectPair
        {
            public ScriptableGameObjectParameter parameter;
            public GameObject value;
        }

        [SerializeField]
        private GameObjectPair[] m_gameObjectPairs;

        private void OnEnable()
        {
            Inject();
        }

        [ContextMenu(nameof(Inject))]
        public void Inject()
        {
            for (int index = 0; index < m_gameObjectPairs.Length; index++)
            {
                // The parameter stores the value only when it differs from its current one.
                m_gameObjectPairs[index].parameter.SetValue(m_gameObjectPairs[index].value);
            }
        }

        public void OnEditorPlayModeChanged()
        {
            Inject();
        }
    }
}
