/*
 * Event raised through EventManager once a library finishes initializing, carrying the concrete
 * library type so listeners can tell which library loaded.
 */
using Assets.Code.Events;
using System;

namespace Assets.Code.Library
{
    public class EventLibraryLoaded : EventBase
    {
        public readonly Type m_LibraryType;

        private EventLibraryLoaded(Type libraryType)
        {
            m_LibraryType = libraryType;
        }

        public static void Trigger(Type libraryType)
        {
            EventManager.TriggerEvent(new EventLibraryLoaded(libraryType));
        }
    }
}
