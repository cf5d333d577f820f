/*
 * Contract for a battle condition: it is handed the teams and the turn order, both types nested in
 * BattleState and imported by the static using, and then reports whether it is met.
 */
using static Assets.Code.Combat.BattleState;

namespace Assets.Code.Combat.BattleCondition
{
	public interface IBattleCondition
	{
		bool IsConditionMet();
		void SetTeams(BattleTeams battleTeams);
		void SetTurnOrder(BattleTurnOrder battleTurnOrder);
	}
}
