/*
 * Serializable selection wrapper for BattleState that defaults to INACTIVE and converts implicitly
 * from a BattleState, so a plain value can be assigned wherever the wrapper is expected.
 */
using Assets.Code.Utils.Serialization;

namespace Assets.Code.Combat
{
    [System.Serializable]
    public class SelectionBattleState : SelectionCustomEnum<BattleState>
    {
        public SelectionBattleState()
            : base(BattleState.INACTIVE)
        {
        }

        public SelectionBattleState(BattleState battleState)
            : base(battleState)
        {
        }

        static public implicit operator SelectionBattleState(BattleState battleState)
        {
            return new SelectionBattleState(battleState);
        }
    }
}
