/*
 * Event carrying the battle configuration that was selected. Only the static Trigger creates it
 * and sends it through the event manager.
 */
using Assets.Code.Combat.BattleConfiguration;
using Assets.Code.Events;

namespace Assets.Code.Combat.Events
{
	public class EventBattleConfigurationSelected : EventBase
	{
		public readonly BattleConfigurationDefinition m_BattleConfiguration;

		private EventBattleConfigurationSelected(BattleConfigurationDefinition battleConfiguration)
		{
			m_BattleConfiguration = battleConfiguration;
		}

		public static void Trigger(BattleConfigurationDefinition battleConfiguration)
		{
			EventManager.TriggerEvent(new EventBattleConfigurationSelected(battleConfiguration));
		}
	}
}
