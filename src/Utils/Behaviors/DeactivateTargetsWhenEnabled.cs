/*
 * Each time this component is enabled, deactivates every object in its serialized target list;
 * nothing here reactivates them.
 */
using UnityEngine;

namespace Assets.Code.Utils.Behaviors
{
    [AddComponentMenu("Acme/Utils/Deactivate Targets When Enabled")]
    public class DeactivateTargetsWhenEnabled : MonoBehaviour
    {
        [SerializeField]
        private GameObject[] m_Targets = default;

        private void OnEnable()
        {
            // Every entry is dereferenced without a null check.
            foreach (var target in m_Targets)
            {
                target.SetActive(false);
            }
        }
    }
}
