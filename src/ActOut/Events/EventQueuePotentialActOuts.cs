using Assets.Code.Actor;
using Assets.Code.Events;

namespace Assets.Code.ActOut.Events
{
    /// <summary>
    /// Event triggered to grab all gambit parts that satisfy a performer.
    /// </summary>
    public class EventQueuePotentialActOuts : EventBase
    {
        /// <summary>
        /// The type of actout.
        /// </summary>
        public readonly ActOutType m_ActOutType;
        /// <summary>
        /// Performer of the actout.
        /// </summary>
        public readonly uint m_PerformerActorGuid;
        /// <summary>
        /// Target of the actout.
        /// </summary>
        public readonly uint m_TargetActorGuid;
        /// <summary>
        /// Additional parameters if this is a skill usage.
        /// </summary>
        public readonly ActOutSkillParameters m_SkillParameters;
        /// <summary>
        /// Additional parameters if this is a story usage.
        /// </summary>
        public readonly ActOutStoryParameters m_StoryParameters;
        /// <summary>
        /// Additional parameters if this is a restitem usage.
        /// </summary>
        public readonly ActOutRestItemParameters m_RestItemParameters;

        /// <summary>
        /// The constructor is private, so Trigger is the only way to create and raise this event.
        /// Fields are readonly and set once here.
        /// </summary>
        private EventQueuePotentialActOuts(ActOutType actOutType, uint performerActorGuid, uint targetActorGuid, 
            ActOutSkillParameters skillParameters, ActOutStoryParameters storyParameters, ActOutRestItemParameters restItemParameters)
        {
            m_ActOutType = actOutType;
            m_PerformerActorGuid = performerActorGuid;
            m_TargetActorGuid = targetActorGuid;
            m_SkillParameters = skillParameters;
            m_StoryParameters = storyParameters;
            m_RestItemParameters = restItemParameters;
        }

        /// <summary>
        /// Builds the event and raises it through EventManager in one step. Callers pass all three
        /// parameter sets; only the one matching actOutType is expected to carry meaning.
        /// </summary>
        public static void Trigger(ActOutType actOutType, uint performerActorGuid, uint targetActorGuid, 
            ActOutSkillParameters skillParameters, ActOutStoryParameters storyParameters, ActOutRestItemParameters restItemParameters)
        {
            // The event object is handed straight to the manager and no reference is kept, so
            // listeners receive the only instance.
            EventManager.TriggerEvent(new EventQueuePotentialActOuts(actOutType, performerActorGuid, targetActorGuid, 
                skillParameters, storyParameters, restItemParameters));
        }
    }
}
