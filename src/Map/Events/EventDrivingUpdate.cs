/*
 * Publishes driving progress as three floats: progress between biomes, progress between nodes, and
 * BetweenNodesNumberOfDeltas. All three travel on one static event instance that is created lazily
 * and then reused.
 */
using Assets.Code.Events;
using UnityEngine;

namespace Assets.Code.Map.Events
{
    /// <summary>
    /// The message format employed by the Driving Update messages.
    /// </summary>
    public class EventDrivingUpdate : EventBase
    {
        // Cache our copy so re-init isn't a constant allocation.
        static private EventDrivingUpdate s_CachedEvent = null;
        private EventDrivingUpdate()
        {
        }

        static public void Trigger(float betweenBiomesPercentage, float betweenNodesPercentage, float betweenNodesNumberOfDeltas)
        {
            if (s_CachedEvent == null)
            {
                s_CachedEvent = new EventDrivingUpdate();
            }
            // The shared instance is overwritten on every call, so a listener that keeps the event
            // object will later see the values of the next update.
            s_CachedEvent.BetweenBiomesPercentage = betweenBiomesPercentage;
            s_CachedEvent.BetweenNodesPercentage = betweenNodesPercentage;
            s_CachedEvent.BetweenNodesNumberOfDeltas = betweenNodesNumberOfDeltas;
            EventManager.TriggerEvent(s_CachedEvent);
        }

        /// <summary>
        /// The private setters leave Trigger as the only place these values change.
        /// </summary>
        public float BetweenBiomesPercentage { get; private set; }
        public float BetweenNodesPercentage { get; private set; }
        public float BetweenNodesNumberOfDeltas { get; private set; }
    }
}
