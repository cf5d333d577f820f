/*
 * Broadcasts a narration marker through EventManager, carrying the marker name and the narration
 * entry id as read-only fields.
 */
using Assets.Code.Events;

namespace Assets.Code.Audio.Narration.Events {
  public class EventNarrationMarker : EventBase {
    public readonly string m_markerName;
    public readonly string m_narrationEntryId;

    /// <summary>
    /// The constructor is private, so instances only come from Trigger.
    /// </summary>
    private EventNarrationMarker(string markerName, string narrationEntryId) {
      m_markerName = markerName;
      m_narrationEntryId = narrationEntryId;
    }

    public static void Trigger(string markerName, string narrationEntryId) {
      EventManager.TriggerEvent(new EventNarrationMarker(markerName, narrationEntryId));
    }
  }
}
