/*
 * Notifies listeners through the event manager that a language definition was applied, with two
 * flags alongside it. The constructor is private, so Trigger is the only way to raise the event,
 * and both flags default to false.
 */
using Assets.Code.Events;


namespace Assets.Code.Locale.Events
{
    public class EventLanguageChanged : EventBase
    {
        public readonly LanguageDefinition m_languageDef;
        public readonly bool m_isInitialize;
        public readonly bool m_ignoreEarlyAccessWarning;

        private EventLanguageChanged(LanguageDefinition languageDef, bool isInitialize, bool ignoreEarlyAccessWarning)
        {
            m_languageDef = languageDef;
            m_isInitialize = isInitialize;
            m_ignoreEarlyAccessWarning = ignoreEarlyAccessWarning;
        }

        public static void Trigger(LanguageDefinition languageDef, bool isInitialize = false, bool ignoreEarlyAccessWarning = false)
        {
            EventManager.TriggerEvent(new EventLanguageChanged(languageDef, isInitialize, ignoreEarlyAccessWarning));
        }
    }
}
