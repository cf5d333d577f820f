/*
 * At Start, turns its own GameObject on or off by comparing the last visited biome row with a
 * transition row, and can push the same state onto its children. Example with the defaults:
 * transition row 1 and visible-until-row true make the object active on row 0 and inactive from
 * row 1 onward.
 */
using Assets.Code.Utils;
using UnityEngine;

namespace Assets.Code.Map.Behaviors
{
    public class SetGameObjectActiveByRowAtLoadBhv : MonoBehaviour
    {
        [SerializeField]
        private int m_transitionRowIndex = 1;
        [SerializeField]
        private bool m_shouldBeVisibleUntilRow = true;
        [SerializeField]
        private bool m_activateChildren = false;

        public void Start()
        {
            bool shouldEnableThis = false;
            if(MapMgrBhv.Instance.GetLastVisitedBiomeRowIndex() < m_transitionRowIndex)
            {
                shouldEnableThis = m_shouldBeVisibleUntilRow;
            }
            else
            {
                shouldEnableThis = !m_shouldBeVisibleUntilRow;
            }

            gameObject.SetActive(shouldEnableThis);
            if(m_activateChildren)
            {
                GameObjectUtils.SetChildrenActive(gameObject, shouldEnableThis);
            }
        }
    }
}
