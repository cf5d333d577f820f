/*
 * Carries an inn state transition to listeners through EventManager: the from and to states, the
 * inn definition and its bonus definitions. The constructor is private, so Trigger is the only way
 * to create and dispatch one, and the readonly fields stay fixed once built.
 */
using Assets.Code.Events;
using System.Collections.Generic;

namespace Assets.Code.Inn.Events
{
	public class EventInnStateChanged : EventBase
	{
		public readonly InnState m_FromInnState;

		public readonly InnState m_ToInnState;

		public readonly InnDefinition m_InnDefinition;

		public readonly IReadOnlyList<InnBonusDefinition> m_InnBonusDefinitions;

		private EventInnStateChanged(InnState fromInnState, InnState toInnState, InnDefinition innDefinition, IReadOnlyList<InnBonusDefinition> innBonusDefinitions)
		{
			this.m_FromInnState = fromInnState;
			this.m_ToInnState = toInnState;
			this.m_InnDefinition = innDefinition;
			this.m_InnBonusDefinitions = innBonusDefinitions;
		}

		public static void Trigger(InnState fromInnState, InnState toInnState, InnDefinition innDefinition, IReadOnlyList<InnBonusDefinition> innBonusDefinitions)
		{
			EventManager.TriggerEvent<EventInnStateChanged>(
				new EventInnStateChanged(fromInnState, toInnState, innDefinition, innBonusDefinitions));
		}
	}
}
