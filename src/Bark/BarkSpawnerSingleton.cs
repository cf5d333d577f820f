/*
 * Spawns pooled bark popups, tracks the ones that are live, and dismisses them on the Skip input
 * or when an actor zoom-in is added. Initialize builds the pool and hooks the listeners, and
 * DoShutdown removes both. SpawnBark keeps the optional spawn-sound override only while the pool
 * spawns the bark, so TryPlayBarkSpawnAudio sees it only if it is called during that spawn. A
 * per-frame flag, cleared in LateUpdate, limits spawn audio to one sound per frame. While any
 * tracked bark has not finished, the pre-start check for leaving a game mode reports false.
 */
using Assets.Code.Actor;
using Assets.Code.Actor.Events;
using Assets.Code.Audio;
using Assets.Code.Campaign;
using Assets.Code.CommonLogic.Pooling;
using Assets.Code.Events;
using Assets.Code.Game;
using Assets.Code.Utils;
using Assets.Code.Inputs;
using FMODUnity;
using LoadingSequencer.Src;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Code.Bark
{
    public class BarkSpawnerSingleton : Utils.SingletonMonoBehaviour<BarkSpawnerSingleton>, IGameModeExitAsyncPreStart
    {
        private GameObjectPool m_BarkPool;

        [SerializeField]
        private BarkInstanceBhv m_Prefab;

        [RunInMainThread]
        protected override void Initialize()
        {
            base.Initialize();

            GameObject barkPool = new GameObject("Pool");
            GameObjectUtils.SetParent(barkPool, this.gameObject);
            // The pool's storage object is a child of this spawner, so it is destroyed along with
            // it. The pool starts with 8 bark objects and uses the Expand capacity behaviour.
            m_BarkPool = new GameObjectPool(m_Prefab.gameObject, barkPool.transform, 8, ObjectPool<GameObject>.MaxCapacityBehaviour.Expand);

            AddEventListeners();
        }

        protected override void DoShutdown()
        {
            base.DoShutdown();

            if (m_BarkPool != null)
            {
                // Unity allows the deferred Destroy only in play mode, so the edit-mode path has
                // to use DestroyImmediate.
                if (Application.isPlaying)
                {
                    Destroy(m_BarkPool.StorageTransform.gameObject);
                }
                else
                {
                    DestroyImmediate(m_BarkPool.StorageTransform.gameObject);
                }
            }

            RemoveEventListeners();
        }

        private void AddEventListeners()
        {
            InputSystemBhv.AddListener("Skip", this.HandleInputSkipButtonPressed);
            EventManager.AddListener<EventActorZoomIn>(HandleEventActorZoomIn);
        }

        private void RemoveEventListeners()
        {
            InputSystemBhv.RemoveListener("Skip", this.HandleInputSkipButtonPressed);
            EventManager.RemoveListener<EventActorZoomIn>(HandleEventActorZoomIn);
        }

        private List<BarkInstanceBhv> m_SpawnedBarks = new List<BarkInstanceBhv>();
        private EventReference m_OverrideSpawnEventRef;
        private bool m_PlayedSpawnSfx;

        public BarkInstanceBhv SpawnBark(uint actorGuid, string barkKey, BarkDisplayType barkDisplayType, Source.SourceType sourceType, string sourceId, EventReference overrideSpawnEventRef = default)
        {
            // The override is set only around the Spawn call and then reset to default. Any later
            // TryPlayBarkSpawnAudio call therefore falls back to the default sound.
            m_OverrideSpawnEventRef = overrideSpawnEventRef;
            BarkInstanceBhv barkInstance = m_BarkPool.Spawn<BarkInstanceBhv>(this.transform);
            m_OverrideSpawnEventRef = default;

            barkInstance.Populate(actorGuid, barkKey, barkDisplayType, sourceType, sourceId);
            // Handle_BarkFinished removes this subscription again, so a pooled instance that is
            // reused never holds two handlers from this spawner.
            barkInstance.OnFinished += Handle_BarkFinished;

            m_SpawnedBarks.Add(barkInstance);

            return barkInstance;
        }

        private void Handle_BarkFinished(UI.PopGraphicBase barkInstance)
        {
            barkInstance.OnFinished -= Handle_BarkFinished;
            // The cast holds because only barks spawned by SpawnBark subscribe this handler.
            m_SpawnedBarks.Remove((BarkInstanceBhv)barkInstance);
        }

        private void HandleInputSkipButtonPressed(string actionName, InputActionDelegateValues values)
        {
            // Input phases other than performed are ignored, so one press dismisses the barks only
            // once.
            if (!values.m_performed)
            {
                return;
            }

            DismissAllBarks();
        }

        private void HandleEventActorZoomIn(EventActorZoomIn actorZoomInEvent)
        {
            if (actorZoomInEvent.IsAdd)
            {
                DismissAllBarks();
            }
        }

        public void DismissAllBarks()
        {
            foreach (BarkInstanceBhv barkInstance in m_SpawnedBarks)
            {
                // Barks that last indefinitely survive both skip and zoom-in. They stay in
                // m_SpawnedBarks until they raise OnFinished.
                if (barkInstance.LastingIndefinitely)
                {
                    continue;
                }

                barkInstance.Dismiss();
            }
        }

        [ContextMenu("Test Bark")]
        public void TestSpawnBark()
        {
            if (!Application.isPlaying)
            {
                return;
            }

            // This editor test only runs in play mode. It uses the first party actor, so it needs
            // at least one actor in the roster.
            ActorInstance actor = CampaignBhv.Instance.Roster.GetPartyActors()[0];
            _ = SpawnBark(actor.ActorGuid, "Test Bark", BarkDisplayType.NEUTRAL, Source.SourceType.DEBUG, "");
        }

        public void TryPlayBarkSpawnAudio(Transform barkTransform)
        {
            // The flag is cleared in LateUpdate, so only the first call in a frame plays a sound.
            // For example, three barks spawned in the same Update produce one sound.
            if (m_PlayedSpawnSfx)
            {
                return;
            }

            EventReference spawnEvent = AudioPathsBhv.TextOpen;
            // A non-null override replaces the default text-open sound.
            if (!m_OverrideSpawnEventRef.IsNull)
            {
                spawnEvent = m_OverrideSpawnEventRef;
            }

            AudioMgr.Instance.Play(spawnEvent, barkTransform);
            m_PlayedSpawnSfx = true;
        }

        private void LateUpdate()
        {
            m_PlayedSpawnSfx = false;
        }

        public bool GameModeExitAsyncPreStart(GameModeType previousGameMode, GameModeType nextGameMode)
        {
            // Returns true only when no bark is tracked. For example, with two live barks it
            // returns false until both have raised OnFinished.
            int spawnedCount = m_SpawnedBarks.Count;

            return spawnedCount == 0;
        }

        public bool GetIsBarkSpawned()
        {
            return m_SpawnedBarks.Count > 0;
        }

    }
}
