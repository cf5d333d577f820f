/*
 * Timeline signal asset carrying one battle state, stored in a serialized selection wrapper and
 * read through Value.
 */
using UnityEngine;
using UnityEngine.Timeline;

namespace Assets.Code.Combat.Signals
{
    [CreateAssetMenu(fileName = "BattleStateSignal", menuName = "Ashen Vale/Combat/Battle State")]
    public class BattleStateSignal : SignalAsset
    {
        public BattleState Value
        {
            get { return m_BattleState.GetSelection(); }
        }
        [SerializeField] SelectionBattleState m_BattleState = new SelectionBattleState(); 
    }
}
