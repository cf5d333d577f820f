/*
 * Timeline track for physics force clips. For each clip, it picks the Rigidbody to push and stores
 * it on the clip asset before the base builds the playable.
 */
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using Assets.Code.Map;
using Assets.Code.Game.StageCoach;
using Assets.Code.Utils;

namespace Assets.Code.Gfx.Timeline
{
    [TrackColor(0, 1.0f, 0.25f)]
    [TrackClipType(typeof(PhysicsForcePlayableAsset))]
    [TrackBindingType(typeof(Rigidbody))]
    [ExcludeFromPreset]
    [System.Serializable]
    public class PhysicsForceTrack : TrackAsset
    {
        [SerializeField] private bool m_bindToStagecoach;

        protected override Playable CreatePlayable(PlayableGraph graph, GameObject gameObject, TimelineClip clip)
        {
            // The track's binding on the owner's director wins. A wagon is searched for only when
            // that binding is missing or is not a Rigidbody.
            var target = gameObject.GetComponent<PlayableDirector>().GetGenericBinding(this) as Rigidbody;
            if (target == null)
            {
                WagonBhv wagon = null;
                // The map manager's stage coach object is preferred; without a manager, the code
                // falls back to a lookup by the StageCoach tag.
                if (SingletonMonoBehaviour<MapMgrBhv>.HasInstance())
                {
                    wagon = SingletonMonoBehaviour<MapMgrBhv>.Instance.GetStageCoachGameObject().GetComponentInChildren<WagonBhv>();
                }
                else
                {
                    var wagonGameObject = GameObject.FindWithTag("StageCoach");

                    if (wagonGameObject != null)
                    {
                        wagon = wagonGameObject.GetComponentInChildren<WagonBhv>();
                    }
                }
                // When no wagon is found, target stays null, and the asset then returns a null
                // playable.
                if (wagon != null)
                {
                    target = wagon.GetRoadRigidbodyTarget();
                }
            }
            var rbAsset = clip.asset as PhysicsForcePlayableAsset;
            rbAsset.SetRigidbody(target);
            return base.CreatePlayable(graph, gameObject, clip);
        }
    }
}
