/*
 * Bundle of team parameters, turn order parameters and a battle modifier definition. The
 * constructor stores each argument in a readonly field without checks, which fixes the references
 * but not the objects they point to.
 */
using Assets.Code.Combat.BattleModifier;

namespace Assets.Code.Combat
{
	public class BattleParameters
	{
		public readonly BattleTeams.Parameters		m_BattleTeamParameters;
		public readonly BattleTurnOrder.Parameters	m_BattleTurnOrderParameters;

		public readonly BattleModifierDefinition	m_BattleModifierDefinition;

		public BattleParameters( BattleTeams.Parameters battleTeamParameters, BattleTurnOrder.Parameters battleTurnOrderParameters, BattleModifierDefinition battleModifierDefinition )
		{
			m_BattleTeamParameters		= battleTeamParameters;
			m_BattleTurnOrderParameters	= battleTurnOrderParameters;
			m_BattleModifierDefinition = battleModifierDefinition;
		}
	}
}
