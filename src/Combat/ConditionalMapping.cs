/*
 * Serializable pairing of a value with DynamicConditions, both exposed read-only; conditions
 * default to an empty instance.
 */
using Assets.Code.CommonLogic;
using UnityEngine;

namespace Assets.Code.Combat
{
    [System.Serializable]
    public class ConditionalMapping<T>
    {
        [SerializeField] private T m_Value;

        [SerializeField] private DynamicConditions m_Conditions = new DynamicConditions();

        public T Value => m_Value;

        public DynamicConditions Conditions => m_Conditions;
    }
}
