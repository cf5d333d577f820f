/*
 * Publishes a debug event through EventManager that carries a source actor GUID, a target actor
 * GUID, an effect definition and a crit flag. Both GUIDs are uints, so Trigger relies on argument
 * order: the source comes first and the target second. All fields are readonly.
 */
using Assets.Code.Effect;
using Assets.Code.Events;

namespace Assets.Code.UI.Events
{
    public class EventDebugActorApplyEffect : EventBase
    {
        public readonly uint m_SourceActorGuid;
        public readonly uint m_TargetActorGuid;
        public readonly EffectDefinition m_EffectDefinition;
        public readonly bool m_IsCrit;

        private EventDebugActorApplyEffect(uint sourceActorGuid, uint targetActorGuid, EffectDefinition effectDefinition, bool isCrit)
        {
            m_SourceActorGuid = sourceActorGuid;
            m_TargetActorGuid = targetActorGuid;
            m_EffectDefinition = effectDefinition;
            m_IsCrit = isCrit;
        }

        public static void Trigger(uint sourceActorGuid, uint targetActorGuid, EffectDefinition effectDefinition, bool isCrit)
        {
            EventManager.TriggerEvent(new EventDebugActorApplyEffect(sourceActorGuid, targetActorGuid, effectDefinition, isCrit));
        }
    }
}
