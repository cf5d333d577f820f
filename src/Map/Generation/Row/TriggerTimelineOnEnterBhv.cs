/*
 * When something enters the trigger, switches the timeline director to the spawn animation and
 * plays it from the start.
 */
using Assets.Code.Game;
using Assets.Code.Map.Triggers;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace Assets.Code.Map.Generation.Row
{
    public class TriggerTimelineOnEnterBhv : TriggerPresentationBhv
    {
        [SerializeField]
        PlayableDirector m_timeline;
        [SerializeField]
        TimelineAsset m_spawnAnim;

        public override void Execute(Collider other)
        {
            // Stops and rewinds on both sides of the asset swap, so a re-entry restarts the spawn
            // animation rather than resuming it.
            m_timeline.Stop();
            m_timeline.time = 0;
            m_timeline.playableAsset = m_spawnAnim;
            m_timeline.time = 0;
            m_timeline.Play();
        }
    }
}
