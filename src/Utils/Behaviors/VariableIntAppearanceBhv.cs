/*
 * Integer version of the variable appearance base class, bounded from 0 up to a serialized maximum
 * that defaults to int.MaxValue.
 */
using Assets.Code.Data;
using UnityEngine;

namespace Assets.Code.Utils.Behaviors
{
    public class VariableIntAppearanceBhv : VariableTAppearanceBhv<int, ScriptableIntParameter>
    {
        [SerializeField]
        private int m_MaxValue = int.MaxValue;

        public override int GetMinValue()
        {
            return 0;
        }

        public override int GetMaxValue()
        {
            return m_MaxValue;
        }
    }
}
