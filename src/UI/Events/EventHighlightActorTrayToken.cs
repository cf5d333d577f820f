/*
 * Raises an event carrying an actor GUID, a list of token strings and a flag through EventManager.
 */
using System.Collections.Generic;
using Assets.Code.Events;

namespace Assets.Code.UI.Events
{
    public class EventHighlightActorTrayToken : EventBase
    {
        public readonly IReadOnlyList<string> m_tokenStrings;
        public readonly uint m_actorGuid;
        public readonly bool m_isIds;

        private EventHighlightActorTrayToken(uint actorGuid,
            IReadOnlyList<string> tokenStrings,
            bool isIds)
        {
            // The list reference is stored as given, not copied, so changes the caller makes later
            // are visible to listeners.
            m_tokenStrings = tokenStrings;
            m_actorGuid = actorGuid;
            m_isIds = isIds;
        }

        /// <summary>
        /// The parameter order differs from the field declaration order: the GUID comes first, then
        /// the list, then the flag.
        /// </summary>
        public static void Trigger(uint actorGuid, IReadOnlyList<string> tokenStrings, bool isIds)
        {
            EventManager.TriggerEvent(
                new EventHighlightActorTrayToken(actorGuid, tokenStrings, isIds));
        }
    }
}
