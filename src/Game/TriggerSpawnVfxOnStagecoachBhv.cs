/*
 * Plays a one-shot effect on the player's wagon when a collider enters the trigger. Awake starts
 * loading the addressable prefab, and Handle_PrefabLoaded instantiates it under this object, stops
 * it and hides it. Execute moves the instance onto the wagon's body VFX parent and plays it. One
 * of three removal paths (timeline stop, particle duration or a fixed ten seconds) then calls
 * ReturnVfx. ReturnVfx brings the effect back here hidden, or destroys it and releases the asset
 * if this object is gone. m_vfxAttached tracks whether the instance currently sits on the wagon.
 */
using System.Collections;
using Assets.Code.Game.StageCoach;
using Assets.Code.Map;
using Assets.Code.Management;
using Assets.Code.Utils;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Playables;

namespace Assets.Code.Game
{
    public class TriggerSpawnVfxOnStagecoachBhv : TriggerPresentationBhv
    {
        [SerializeField] private AssetReferenceGameObject m_vfxToSpawnOnStageCoachPrefab;

        /// <summary>
        /// Unity's overloaded null check makes this copy of gameObject compare equal to null once
        /// the object is destroyed, so callbacks that outlive it can detect that.
        /// </summary>
        private GameObject m_DestroySafeGameObject;
        private GameObject m_vfxInstance;
        private PlayableDirector m_playableDirector;
        private ParticleSystem m_particleSystemInstance;

        /// <summary>
        /// While true, OnDestroy leaves the instance alone and ReturnVfx cleans it up when playback
        /// ends.
        /// </summary>
        private bool m_vfxAttached;

        protected override void Awake()
        {
            base.Awake();

            m_DestroySafeGameObject = gameObject;

            StartCoroutine(AddressableUtils.SafeLoad<GameObject>(m_vfxToSpawnOnStageCoachPrefab, (bool loaded, GameObject prefab) => Handle_PrefabLoaded(loaded, prefab)));
        }

        private void OnDestroy()
        {
            if (m_vfxInstance != null && !m_vfxAttached)
            {
                DestroyAndReleaseAddressable();
            }
        }

        private void Handle_PrefabLoaded(bool loaded, GameObject prefab)
        {
            // Loading finished after this object was destroyed, so no instance is made and the
            // asset is released at once.
            if(m_DestroySafeGameObject == null)
            {
                DestroyAndReleaseAddressable();
                return;
            }

            m_vfxInstance = GameObject.Instantiate(prefab, transform, false);

            m_playableDirector = m_vfxInstance.GetComponentInChildren<PlayableDirector>();

            if (m_playableDirector != null)
            {
                m_playableDirector.Stop();
            }
            else
            {
                m_particleSystemInstance = m_vfxInstance.GetComponentInChildren<ParticleSystem>();

                if (m_particleSystemInstance != null)
                {
                    m_particleSystemInstance.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
                }
            }

            // Kept hidden under this trigger until Execute.
            m_vfxInstance.SetActive(false);
        }

        public override void Execute(Collider other)
        {
            base.Execute(other);

            // The load is asynchronous, so a trigger entered before it completes shows nothing.
            if (m_vfxInstance == null)
            {
                Debug.LogError($"VFX {m_vfxToSpawnOnStageCoachPrefab.RuntimeKey} not Spawned in time for {typeof(TriggerSpawnVfxOnStagecoachBhv).Name}", this);
                return;
            }

            WagonBhv ranCoach = MapMgrBhv.Instance.GetStageCoachGameObject().GetComponentInChildren<WagonBhv>();

            // The local transform is reset so the effect sits exactly on the spawn point at unit
            // scale.
            m_vfxInstance.transform.SetParent(ranCoach.GetBodyVfxSpawnParent(), false);
            m_vfxInstance.transform.localPosition = Vector3.zero;
            m_vfxInstance.transform.localRotation = Quaternion.identity;
            m_vfxInstance.transform.localScale = Vector3.one;
            m_vfxInstance.SetActive(true);

            if (m_playableDirector != null)
            {
                // The stopped handler unsubscribes itself, so each Execute adds one subscription
                // that lasts for one playback.
                m_playableDirector.stopped += RemovePlayableDirector;
                m_playableDirector.Play();
            }
            else if (m_particleSystemInstance != null)
            {
                m_particleSystemInstance.Play();

                // Waits the particle system's main duration, then clears it and returns the
                // instance.
                MonoBehaviourRunner.RunRoutine(RemoveParticleSystem(m_particleSystemInstance));
            }
            else
            {
                Debug.LogError($"{name} TriggerVfxBhv has neither a " +
                                                        $"{nameof(PlayableDirector)} or a {nameof(ParticleSystem)}, going to just remove it in 10 seconds as a backup", this);

                MonoBehaviourRunner.RunRoutine(RemoveInstance());
            }

            m_vfxAttached = true;
        }

        private void RemovePlayableDirector(PlayableDirector playableDirector)
        {
            playableDirector.stopped -= RemovePlayableDirector;
            playableDirector.Stop();

            ReturnVfx(m_vfxInstance);
        }

        private IEnumerator RemoveParticleSystem(ParticleSystem particleSystem)
        {
            yield return new WaitForSeconds(particleSystem.main.duration);
            particleSystem.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            ReturnVfx(m_vfxInstance);
        }

        private IEnumerator RemoveInstance()
        {
            yield return new WaitForSeconds(10);
            ReturnVfx(m_vfxInstance);
        }

        private void ReturnVfx(GameObject vfx)
        {
            // If this object was destroyed while the effect played, the instance cannot come back
            // here, so it is destroyed and the asset released.
            if (m_DestroySafeGameObject == null)
            {
                DestroyAndReleaseAddressable();
            }
            else
            {
                vfx.transform.SetParent(transform);
                vfx.SetActive(false);
            }
            m_vfxAttached = false;
        }

        private void DestroyAndReleaseAddressable()
        {
            //This object got destroyed before it could finish and will never be reattached. Destroy the game object and unload the addressable.
            if (m_vfxInstance != null)
            {
                GameObject.Destroy(m_vfxInstance);
            }
            AddressableUtils.SafeRelease(m_vfxToSpawnOnStageCoachPrefab);
        }
    }
}
