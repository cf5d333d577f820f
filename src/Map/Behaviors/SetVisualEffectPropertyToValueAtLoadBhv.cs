/*
 * At Start, writes one of two float values into a named exposed property of the attached
 * VisualEffect, chosen by whether the last visited biome row is below the transition row.
 */
using Assets.Code.Utils;
using UnityEngine;
using UnityEngine.VFX;

namespace Assets.Code.Map.Behaviors
{
    [RequireComponent(typeof(VisualEffect))]
    public class SetVisualEffectPropertyToValueAtLoadBhv : MonoBehaviour
    {
        [SerializeField]
        private int m_transitionRowIndex = 1;
        [SerializeField]
        private string m_propertyName = "";
        [SerializeField]
        private float m_valueBefore;
        [SerializeField]
        private float m_valueAfter = 1.0f;

        public void Start()
        {
            var visualEffect = GetComponent<VisualEffect>();

            // Example with the defaults: transition row 1 gives m_valueBefore on row 0, and
            // m_valueAfter (1.0) on row 1 and beyond.
            if (MapMgrBhv.Instance.GetLastVisitedBiomeRowIndex() < m_transitionRowIndex)
            {
                visualEffect.SetFloat(m_propertyName, m_valueBefore);
            }
            else
            {
                visualEffect.SetFloat(m_propertyName, m_valueAfter);
            }
        }
    }
}
