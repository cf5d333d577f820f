/*
 * Keeps a Cinemachine target group in step with actor zoom-in events. On Start it trims the group
 * to its first m_NumFixedTargets entries and subscribes to EventActorZoomIn. Each event adds or
 * removes every camera target found under the event's actor, using that target's weight and
 * radius. The subscription is removed in OnDestroy.
 */
using Assets.Code.Events;
using Cinemachine;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Code.Combat.Presentation
{
    [RequireComponent(typeof(CinemachineTargetGroup))]
    public class CameraZoomInTargetGroup : MonoBehaviour
    {
        [Tooltip("How many targets at the start of the target group will not be cleared")]
        [SerializeField]
        private int m_NumFixedTargets = 2;

        private CinemachineTargetGroup m_CinemachineTargetGroup;
        private CinemachineTargetGroup CameraTargetGroup
        {
            get
            {
                if (m_CinemachineTargetGroup == null)
                {
                    m_CinemachineTargetGroup = GetComponent<CinemachineTargetGroup>();
                }

                return m_CinemachineTargetGroup;
            }
        }


        void Start()
        {
            ClearEmptyObjectReferences();
            AddListeners();
        }

        void OnDestroy()
        {
            RemoveListeners();
        }

        public void ClearEmptyObjectReferences()
        {
            // Rebuilds the array from its first m_NumFixedTargets entries and drops the rest. The
            // group must already hold at least that many targets, or the index read fails.
            List<CinemachineTargetGroup.Target> fixedTargets = new List<CinemachineTargetGroup.Target>(m_NumFixedTargets);
            for(int i = 0; i < m_NumFixedTargets; i++)
            {
                fixedTargets.Add(CameraTargetGroup.m_Targets[i]);
            }

            CameraTargetGroup.m_Targets = fixedTargets.ToArray();
        }

        public void AddMember(CameraTargetBhv cameraTarget)
        {
            CameraTargetGroup.AddMember(cameraTarget.transform, cameraTarget.weight, cameraTarget.radius);
        }

        public void RemoveMember(CameraTargetBhv cameraTarget)
        {
            CameraTargetGroup.RemoveMember(cameraTarget.transform);
        }

        public void AddMembers(IEnumerable<CameraTargetBhv> cameraTargets)
        {
            foreach(CameraTargetBhv target in cameraTargets)
            {
                AddMember(target);
            }
        }

        // =====================================================================
        //   Event Handling
        // =====================================================================

        void AddListeners()
        {
            EventManager.AddListener<Actor.Events.EventActorZoomIn>(Handle_OnEventActorZoomIn, false, 0);
        }

        void RemoveListeners()
        {
            EventManager.RemoveListener<Actor.Events.EventActorZoomIn>(Handle_OnEventActorZoomIn);
        }

        void Handle_OnEventActorZoomIn(Actor.Events.EventActorZoomIn e)
        {
            // GetComponentsInChildren with no arguments skips inactive objects, so only active
            // camera targets are added or removed.
            foreach(CameraTargetBhv cameraTargetBhv in e.Actor.GetComponentsInChildren<CameraTargetBhv>())
            {
                if(e.IsAdd)
                    AddMember(cameraTargetBhv);
                else
                    RemoveMember(cameraTargetBhv);
            }
        }
    }
}
