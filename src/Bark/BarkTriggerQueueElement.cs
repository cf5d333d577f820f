/*
 * An immutable pending bark for one actor. It is built either from a trigger definition or from an
 * effect source. Both paths start from a random processing priority drawn from the BARK stream.
 * Only the definition path adds the definition's priority and limit on top of that draw, and it
 * always records the source as BARK. The effect path takes its key, display type and source from
 * the effect.
 */
using Assets.Code.Effect;
using Assets.Code.Game;
using Assets.Code.Math;
using Assets.Code.Source;

namespace Assets.Code.Bark
{
    public class BarkTriggerQueueElement
    {
        private BarkTriggerQueueElement(uint actorGuid)
        {
            m_ActorGuid = actorGuid;
            // The random base means two elements with equal definition priority still get
            // different processing priorities.
            m_ProcessPriority = RandomContainer.GetValue(RandomIdentifier.BARK);
        }

        public BarkTriggerQueueElement(uint actorGuid, BarkTriggerDefinition definition, string keySuffix, BarkDisplayType displayTypeOverride) : this(actorGuid)
        {
            m_Key = definition.m_Id;
            if (keySuffix != null)
            {
                // The key is the definition id plus an optional suffix. For example, id
                // "trigger_a" with suffix "x" gives "trigger_a_x", and a null suffix leaves
                // "trigger_a".
                m_Key += "_" + keySuffix;
            }

            m_TriggerType = definition.m_Type;

            if (displayTypeOverride != null)
            {
                m_DisplayType = displayTypeOverride;
            }
            else
            {
                m_DisplayType = definition.m_DisplayType;
            }

            // The definition priority is added to the random base. For example, a draw of 0.4 plus
            // priority 2 gives 2.4.
            m_ProcessPriority += definition.m_Priority;
            m_Limit = definition.m_Limit;
            m_SourceType = SourceType.BARK;
        }

        /// <summary>
        /// On this path the priority stays as the random draw alone, and m_Limit keeps its default
        /// of 0.
        /// </summary>
        public BarkTriggerQueueElement(uint actorGuid, SourceDefinition<EffectDefinition> sourceEffect) : this(actorGuid)
        {
            m_Key = sourceEffect.Definition.m_BarkId;

            m_TriggerType = BarkTriggerType.EFFECT;
            m_DisplayType = sourceEffect.Definition.m_BarkDisplayType;
            m_SourceType = sourceEffect.SourceType;
            m_SourceId = sourceEffect.SourceId;
        }

        public readonly uint m_ActorGuid;
        public readonly string m_Key;

        public readonly BarkTriggerType m_TriggerType = BarkTriggerType.COUNT;
        public readonly BarkDisplayType m_DisplayType = BarkDisplayType.NEUTRAL;
        public readonly float m_ProcessPriority;
        public readonly int m_Limit;
        public readonly SourceType m_SourceType;
        public readonly string m_SourceId;
    }
}
