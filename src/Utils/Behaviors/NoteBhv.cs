/*
 * Holds a multi-line note and an author name for the inspector; it has no runtime behaviour.
 */
using UnityEngine;

namespace Assets.Code.Utils.Behaviors
{
    [AddComponentMenu("Acme/Utils/Note")]
    public class NoteBhv : MonoBehaviour
    {

        [TextArea, SerializeField]
        private string m_Note;

        [SerializeField]
        private string m_Author;
    }
}
