/*
 * Shows or hides every child of this object when the bound value changes. The tested condition is
 * either the bool value or, with m_CheckIfDataIsSet, whether any data is set at all.
 */
using Assets.Code.Data;
using Assets.Code.Utils;
using UnityEngine;

namespace Assets.Code.UI.DataContext
{
    public class UiDisplayChildrenActiveBhv : UiDisplayDataContextElement
    {
        [SerializeField]
        private bool m_TargetBool = true;

        [SerializeField] [Tooltip("Are we checking for an explicit bool or if the data is set")]
        private bool m_CheckIfDataIsSet;

        protected override void OnChange(IReadDataContextValue value)
        {
            bool isActive = m_CheckIfDataIsSet
                ? (value.CurrentDataType != DataContextValue.DataType.Unset)
                : value.BoolValue;

            // Children are active when the condition equals m_TargetBool. For example, with target
            // false and a bool value of false, they are shown.
            bool setActive = m_TargetBool == isActive;
            GameObjectUtils.SetChildrenActive(gameObject, setActive);
        }
    }
}
