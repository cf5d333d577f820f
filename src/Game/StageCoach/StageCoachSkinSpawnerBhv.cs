/*
 * Loads the selected stage coach skin prefab through Addressables and instantiates it as a child,
 * connecting its ConfigurableJoint to the horse rigidbody. A refresh runs on the first Update
 * after a run has started and again on every skin-changed event. Each refresh bumps
 * m_skinRequestId, so only the most recently started load may apply its result. After a successful
 * swap the previous asset reference is released, and the current one is released on destroy.
 */
using System;
using Assets.Code.Campaign;
using Assets.Code.Events;
using Assets.Code.Game.Events;
using Assets.Code.Run;
using Assets.Code.Utils;
using UnityEngine;
using UnityEngine.AddressableAssets;
using Random = UnityEngine.Random;

namespace Assets.Code.Game.StageCoach
{
    using System.Collections;

    public class StageCoachSkinSpawnerBhv : MonoBehaviour
    {
        [SerializeField] private StageCoachSkinPrefabType m_prefabType;
        [SerializeField] private ResourceDatabaseStageCoachSkin m_resourceDatabaseStageCoachSkin;
        [SerializeField] private Rigidbody m_jointConnectedBody;
        /// <summary>
        /// Authoring-time local anchor of the joint; with m_startingOffset it positions this object
        /// relative to the horse on a first spawn.
        /// </summary>
        [SerializeField] private Vector3 m_jointDefaultPos;

        private ResourceStageCoachSkin m_currentStageCoachSkin;
        private AssetReferenceGameObject m_currentAssetRef;
        private GameObject m_currentWagonGObj;
        /// <summary>
        /// This object's local position captured in Awake, before any refresh moves it.
        /// </summary>
        private Vector3 m_startingOffset;
        /// <summary>
        /// Pending local pose for the first spawned wagon. Vector3.zero means no pending pose, and
        /// both values are reset after use.
        /// </summary>
        private Vector3 m_nextSpawnPos;
        private Quaternion m_nextSpawnRot;
        /// <summary>
        /// Set in Start so the first eligible Update requests a refresh, and cleared once that
        /// refresh starts.
        /// </summary>
        private bool m_updateStageCoachSkin;
        /// <summary>
        /// Incremented by every refresh of a known resource; a load whose id no longer matches is
        /// discarded.
        /// </summary>
        private int m_skinRequestId;

        void Awake()
        {
            m_startingOffset = transform.localPosition;
        }

        void Start()
        {
            AddListeners();
            m_updateStageCoachSkin = true;
        }

        public void SetNextSpawnPos(Vector3 pos)
        {
            m_nextSpawnPos = pos;
        }

        public void SetNextSpawnRot(Quaternion rot)
        {
            m_nextSpawnRot = rot;
        }

        public bool HasSpawnedWagon()
        {
            return m_currentWagonGObj != null;
        }

        public Vector3 GetSkinLocalPosition()
        {
            // Before a wagon exists, this and GetSkinLocalRotation report the pending spawn pose.
            if (m_currentWagonGObj != null)
            {
                return m_currentWagonGObj.transform.localPosition;
            }

            return m_nextSpawnPos;
        }

        public Quaternion GetSkinLocalRotation()
        {
            if (m_currentWagonGObj != null)
            {
                return m_currentWagonGObj.transform.localRotation;
            }

            return m_nextSpawnRot;
        }

        void RespawnSC()
        {
            StartCoroutine(RefreshStageCoachSkin(m_currentStageCoachSkin.name));
        }

        void OnDestroy()
        {
            RemoveListeners();
        }

        void Update()
        {
            if (m_updateStageCoachSkin &&
                CampaignBhv.Instance &&
                RunBhv.Instance &&
                RunBhv.Instance.IsRunStarted)
            {
                string currentStageCoachSkin = RunBhv.Instance.StageCoach.GetStageCoachSkinId();
                StartCoroutine(RefreshStageCoachSkin(currentStageCoachSkin));
                
                m_updateStageCoachSkin = false;
            }
        }

        private void AddListeners()
        {
            EventManager.AddListener<EventStageCoachSkinChanged>(OnStageCoachSkinChanged, false, EventManager.PRIORITY_VERY_HIGH);
            EventManager.AddListener<QueryStageCoachVisualsNeedsToChange>(OnQueryStageCoachVisualUpgradeNeedsToChange);
        }

        private void RemoveListeners()
        {
            EventManager.RemoveListener<EventStageCoachSkinChanged>(OnStageCoachSkinChanged);
            EventManager.RemoveListener<QueryStageCoachVisualsNeedsToChange>(OnQueryStageCoachVisualUpgradeNeedsToChange);

            if (m_currentAssetRef != null)
            {
                m_currentAssetRef.SafeRelease();
            }
        }

        private void OnStageCoachSkinChanged(EventStageCoachSkinChanged stageCoachSkinChangedEvent)
        {
            StartCoroutine(RefreshStageCoachSkin(stageCoachSkinChangedEvent.m_NewStageCoachSkinId));
        }

        private void OnQueryStageCoachVisualUpgradeNeedsToChange(QueryStageCoachVisualsNeedsToChange query)
        {
            if (isActiveAndEnabled)
            {
                // ORs in its answer so other listeners' answers are kept. A change is needed while
                // the first refresh is pending or no skin has been applied yet, and inactive
                // spawners leave the query unchanged.
                query.m_NeedsToChange |= m_updateStageCoachSkin || m_currentStageCoachSkin == null;
            }
        }

        /// <summary>
        /// Resolves the id to a resource and, if it differs from the current one, loads its prefab
        /// and replaces the wagon, unless a newer refresh started during the load. A null or
        /// unknown id logs an error and changes nothing.
        /// </summary>
        private IEnumerator RefreshStageCoachSkin(string currentStageCoachSkinId)
        {
            ResourceStageCoachSkin currentStageCoachSkin = null;
            if (currentStageCoachSkinId != null)
            {
                currentStageCoachSkin = m_resourceDatabaseStageCoachSkin.GetResource(currentStageCoachSkinId, true);
            }

            var pos = new Vector3();
            var rot = new Quaternion();
            if (currentStageCoachSkin != null)
            {
                // Taken before the same-skin check, so asking for the current skin still
                // invalidates any other load in progress.
                int requestId = ++m_skinRequestId;
                if (m_currentStageCoachSkin != currentStageCoachSkin)
                {
                    AssetReferenceGameObject assetRef = currentStageCoachSkin.GetPrefab(m_prefabType);
                    GameObject currentStageCoachSkinPrefab = null;
                    // Waits for the load; a failed load leaves the prefab null and the refresh
                    // ends without changes.
                    yield return assetRef.SafeLoad<GameObject>((bool success, GameObject result) =>
                    {
                        if (success)
                        {
                            currentStageCoachSkinPrefab = result;
                        }
                    });

                    if (requestId == m_skinRequestId && currentStageCoachSkinPrefab != null)
                    {
                        // A first spawn with a pending pose restores that local pose and then
                        // clears it.
                        if (m_currentStageCoachSkin == null && m_nextSpawnPos != Vector3.zero)
                        {
                            m_currentWagonGObj = Instantiate(currentStageCoachSkinPrefab, gameObject.transform);
                            m_currentWagonGObj.transform.localPosition = m_nextSpawnPos;
                            m_currentWagonGObj.transform.localRotation = m_nextSpawnRot;
                            m_nextSpawnPos = new Vector3();
                            m_nextSpawnRot = new Quaternion();
                        }
                        else if (m_currentStageCoachSkin != null)
                        {
                            // Replacing a skin keeps the old wagon's world pose;
                            // DestroyAllChildren removes the old wagon before the new one is
                            // created here.
                            pos = m_currentWagonGObj.transform.position;
                            rot = m_currentWagonGObj.transform.rotation;
                            gameObject.DestroyAllChildren();
                            m_currentWagonGObj = Instantiate(currentStageCoachSkinPrefab, pos, rot, gameObject.transform);
                        }
                        else
                        {
                            // A first spawn without a pending pose places this object relative to
                            // the horse, then spawns the wagon at this object's origin.
                            if (m_jointConnectedBody != null)
                            {
                                // Calculate the relative position of car to the horse
                                var relativeCarPosToHorse = m_jointConnectedBody.transform.localRotation *
                                    (m_startingOffset - m_jointDefaultPos);
                                this.transform.localPosition = relativeCarPosToHorse + m_jointConnectedBody.transform.localPosition;
                                this.transform.localRotation = m_jointConnectedBody.transform.localRotation;
                            }
                            m_currentWagonGObj = Instantiate(currentStageCoachSkinPrefab,
                                gameObject.transform);
                        }

                        // Prefabs without a ConfigurableJoint are left unattached.
                        var joint = m_currentWagonGObj.GetComponent<ConfigurableJoint>();
                        if (joint)
                        {
                            if (m_jointConnectedBody != null)
                            {
                                joint.connectedBody = m_jointConnectedBody;
                            }
                            else
                            {
                                Debug.LogError("StageCoach: missing joint connected body for ResourceStageCoachSkin:" +
                                               currentStageCoachSkinId + " in " + gameObject.name);
                            }
                        }

                        // Set only after a successful instantiate, so a failed or stale load lets
                        // a later refresh retry.
                        m_currentStageCoachSkin = currentStageCoachSkin;

                        // Lets an ancestor MaterialPropertyBhv pick up the new wagon's renderers.
                        var matBhv = transform.GetComponentInParent<MaterialPropertyBhv>();
                        if (matBhv != null)
                        {
                            matBhv.RefreshRenderers();
                        }

                        // The previous prefab reference is released only after its replacement is
                        // in place.
                        if (m_currentAssetRef != null)
                        {
                            m_currentAssetRef.SafeRelease(); 
                        }

                        m_currentAssetRef = assetRef;
                    }
                }
            }
            else
            {
                Debug.LogError("StageCoach: Not refreshing stage coach skin because ResourceStageCoachSkin:" +
                               currentStageCoachSkinId + " does not exist");
            }
        }
    }
}
