using UnityEngine;
using UnityEngine.Playables;

namespace Assets.Code.Gfx.Timeline
{
    /// <summary>
    /// Owns an instance of a prefab for a timeline clip: the instance is shown while the clip
    /// plays. An instance carrying a spawned effect despawns itself once it has played out, so it
    /// outlives the graph; any other instance is destroyed with the playable.
    /// </summary>
    public class TalbeVikPrefabControlPlayable : PlayableBehaviour
    {
        bool m_TimelinePreview;

        public GameObject prefabInstance { get; private set; }

        /// <summary>
        /// Returns Null when there is no prefab. The instance is named after the prefab and the
        /// asset that owns it.
        /// </summary>
        public static ScriptPlayable<TalbeVikPrefabControlPlayable> Create(
            PlayableGraph graph,
            GameObject prefabGameObject,
            Transform parentTransform,
            int ownerInstanceId,
            bool startActive,
            bool timelinePreview)
        {
            if (prefabGameObject == null)
            {
                return ScriptPlayable<TalbeVikPrefabControlPlayable>.Null;
            }

            var handle = ScriptPlayable<TalbeVikPrefabControlPlayable>.Create(graph);
            handle.GetBehaviour().Initialize(prefabGameObject, parentTransform, ownerInstanceId, startActive, timelinePreview);
            return handle;
        }

        public GameObject Initialize(GameObject prefabGameObject, Transform parentTransform, int ownerInstanceId, bool startActive, bool timelinePreview)
        {
            m_TimelinePreview = timelinePreview;
            prefabInstance = Object.Instantiate(prefabGameObject, parentTransform, false);
            prefabInstance.name = $"{prefabGameObject.name} [Timeline {ownerInstanceId}]";
            prefabInstance.SetActive(startActive);
            return prefabInstance;
        }

        public override void OnBehaviourPlay(Playable playable, FrameData info)
        {
            if (prefabInstance != null)
            {
                prefabInstance.SetActive(true);
            }
        }

        public override void OnBehaviourPause(Playable playable, FrameData info)
        {
            // At runtime the instance keeps running after the clip, so effects set to play on can
            // finish; a preview hides it again.
            if (m_TimelinePreview && prefabInstance != null)
            {
                prefabInstance.SetActive(false);
            }
        }

        public override void OnPlayableDestroy(Playable playable)
        {
            if (prefabInstance == null)
            {
                return;
            }

            if (m_TimelinePreview || prefabInstance.GetComponent<SpawnedVfxBhv>() == null)
            {
                Object.Destroy(prefabInstance);
            }
            prefabInstance = null;
        }
    }
}
