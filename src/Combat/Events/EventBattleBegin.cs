/*
 * Event raised at battle start with the battle index, the configuration, the combat source and
 * whether the battle is being loaded. Trigger constructs the event and dispatches it through the
 * event manager.
 */
using Assets.Code.Combat.BattleConfiguration;
using Assets.Code.Events;

namespace Assets.Code.Combat.Events
{
	public class EventBattleBegin : EventBase
	{
		public readonly BattleConfigurationDefinition m_BattleConfiguration;

		public readonly CombatSource m_CombatSource;

		public readonly bool m_IsLoad;

		public readonly int m_battleIndex;

		private EventBattleBegin(int battleIndex, BattleConfigurationDefinition battleConfiguration, CombatSource combatSource, bool isLoad)
		{
			m_battleIndex = battleIndex;
			m_BattleConfiguration = battleConfiguration;
			m_CombatSource = combatSource;
			m_IsLoad = isLoad;
		}

		/// <summary>
		/// Arguments start with the battle index, matching the constructor rather than the field
		/// declaration order.
		/// </summary>
		public static void Trigger(int battleIndex, BattleConfigurationDefinition battleConfiguration, CombatSource combatSource, bool isLoad)
		{
			EventManager.TriggerEvent(new EventBattleBegin(battleIndex, battleConfiguration, combatSource, isLoad));
		}
	}
}
