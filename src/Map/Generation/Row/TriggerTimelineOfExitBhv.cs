/*
 * When the vehicle leaves the trigger, switches the timeline director to the despawn animation and
 * plays it from the start; Execute does nothing.
 */
using Assets.Code.Game;
using Assets.Code.Map.Triggers;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace Assets.Code.Map.Generation.Row
{
    public class TriggerTimelineOfExitBhv : TriggerBhv
    {
        [SerializeField]
        PlayableDirector m_timeline;
        [SerializeField]
        TimelineAsset m_despawnAnim;

        void Awake()
        {
        }

        public override void Execute()
        {
        }
        public override void OnLeave()
        {
            // Stops first, then sets time to 0 on both sides of the asset swap, so the new
            // animation starts at its beginning.
            m_timeline.Stop();
            m_timeline.time = 0;
            m_timeline.playableAsset = m_despawnAnim;
            m_timeline.time = 0;
            m_timeline.Play();
        }
    }
}
