/*
 * Drives the vehicle through a road intersection as a state machine fed by a queue. Execute starts
 * it by queueing ENTER. Each Update pops at most one queued state, and SetState runs the old
 * state's exit, the new state's enter, then broadcasts the change. Events add states to the queue
 * and record the chosen road index, which CHOICE_RESULT uses with the RoadIntersection from Init
 * to pick a target past the meeting point. Preview icons registered through AddPreviewIcon stay
 * hidden until ENTER shows them and reports the choices.
 */
using System.Collections.Generic;
using UnityEngine;

using Assets.Code.Events;
using Assets.Code.Game;
using Assets.Code.Map.Events;
using Assets.Code.Map.Triggers;
using Assets.Code.Options;
using Assets.Code.UI;
using Assets.Code.UI.Options;
using Assets.Code.Utils;

namespace Assets.Code.Map.Generation.Row
{
    public class TriggerIntersectionBhv : TriggerBhv
    {
        [SerializeField]
        private Transform m_SlowDownTarget = null;

        [SerializeField]
        private float m_RoadDistanceToAdvance = 0.0f;

        /// <summary>
        /// Set by Init, and read when CHOICE_RESULT is entered, so Init must come first.
        /// </summary>
        private RoadIntersection m_RoadIntersection;

        private IntersectionState m_CurrentState;
        /// <summary>
        /// Created only in Execute, so QueueState needs Execute to have run first; until then
        /// Update finds no state.
        /// </summary>
        private List<IntersectionState> m_NextStateQueue;

        private List<RoadIndicatorUIBhv> m_PreviewIcons = new List<RoadIndicatorUIBhv>();
        private RoadIndicatorUIBhv m_LatestClosest;

        /// <summary>
        /// -1 means no road has been chosen yet; any other value is used as an index into the
        /// intersection's road lists.
        /// </summary>
        private int m_SelectedIntersectionOptionIndex = -1;

        public void Init(RoadIntersection roadIntersection)
        {
            m_RoadIntersection = roadIntersection;
        }

        /// <summary>
        /// Replaces any earlier queue, so states still queued from a previous run are dropped.
        /// </summary>
        public override void Execute()
        {
            m_NextStateQueue = new List<IntersectionState>();

            QueueState(IntersectionState.ENTER);
        }

        /// <summary>
        /// Switches to EXIT at once instead of queueing it, so listeners are removed even while
        /// other states are still waiting.
        /// </summary>
        public override void OnLeave()
        {
            base.OnLeave();

            SetState(IntersectionState.EXIT);
        }

        public void AddEventListeners()
        {
            EventManager.AddListener<EventIntersectionQueueState>(HandleEventIntersectionQueueState, false);
            EventManager.AddListener<EventRoadIntersectionOptionSelected>(HandleEventRoadIntersectionOptionSelected, false);
            EventManager.AddListener<EventNodePathTaken>(HandleEventNodePathTaken, false);
        }

        public void RemoveEventListeners()
        {
            EventManager.RemoveListener<EventIntersectionQueueState>(HandleEventIntersectionQueueState);
            EventManager.RemoveListener<EventRoadIntersectionOptionSelected>(HandleEventRoadIntersectionOptionSelected);
            EventManager.RemoveListener<EventNodePathTaken>(HandleEventNodePathTaken);
        }

        private void HandleEventIntersectionQueueState(EventIntersectionQueueState intersectionQueueStateEvent)
        {
            QueueState(intersectionQueueStateEvent.m_IntersectionState);
        }

        private void HandleEventRoadIntersectionOptionSelected(EventRoadIntersectionOptionSelected roadIntersectionOptionSelectedEvent)
        {
            m_SelectedIntersectionOptionIndex = roadIntersectionOptionSelectedEvent.m_IntersectionOptionIndex;
        }

        private void HandleEventNodePathTaken(EventNodePathTaken nodePathTakenEvent)
        {
            foreach (var previewIcon in m_PreviewIcons)
            {
                previewIcon.FadeOutIcons();
            }
        }

        public void Update()
        {
            var nextState = GetNextState();
            if (nextState != null)
            {
                SetState(nextState);
            }
        }

        /// <summary>
        /// Peeks at the front state. CHOICE_SELECTED stays at the front until an option index
        /// arrives, which also holds back everything queued behind it. A state is removed from the
        /// queue only when it is returned.
        /// </summary>
        private IntersectionState GetNextState()
        {
            IntersectionState nextState = null;

            if (m_NextStateQueue != null)
            {
                if (m_NextStateQueue.Count > 0)
                {
                    nextState = m_NextStateQueue.First();

                    if (nextState == IntersectionState.CHOICE_SELECTED && m_SelectedIntersectionOptionIndex == -1)
                    {
                        nextState = null;
                    }
                }

                if (nextState != null)
                {
                    m_NextStateQueue.PopFront();
                }
            }

            return nextState;
        }

        private void SetState(IntersectionState nextState)
        {
            // Kept so the change event can report both the old and the new state.
            var prevState = m_CurrentState;

            if (m_CurrentState != null)
            {
                OnExitState(m_CurrentState);
            }

            m_CurrentState = nextState;

            if (m_CurrentState != null)
            {
                OnEnterState(m_CurrentState);
            }

            EventIntersectionStateChanged.Trigger(prevState, m_CurrentState);
        }

        private void QueueState(IntersectionState queueState)
        {
            m_NextStateQueue.Add(queueState);
        }

        private void OnEnterState(IntersectionState enterState)
        {
            var vehicle = MapMgrBhv.Instance.GetVehicleControl();

            // ENTER starts listening, shows the choices, and stops camera retargeting until
            // CHOICE_RESULT is exited.
            if(enterState == IntersectionState.ENTER)
            {
                AddEventListeners();
                CalculatedChoices();

                vehicle.SetCanUpdateCameraTargets(false);
            }
            else if (enterState == IntersectionState.SLOW_DOWN)
            {
                vehicle.EnterIntersectionSlowdown();

                vehicle.RegisterCanDriveDelegate(GetCanDrive);
                vehicle.GoToTarget(m_SlowDownTarget.position);

                // Queued behind any states already waiting, so the choice gate is reached only
                // after them.
                QueueState(IntersectionState.CHOICE_SELECTED);
            }
            else if (enterState == IntersectionState.CHOICE_SELECTED)
            {
            }
            else if (enterState == IntersectionState.CHOICE_RESULT)
            {
                // The option index also serves as the road index: the vehicle heads to the chosen
                // road's point m_RoadDistanceToAdvance past the meeting point.
                float distToAdvance = m_RoadDistanceToAdvance;
                var newPos = m_RoadIntersection.GetPosition(m_SelectedIntersectionOptionIndex, distToAdvance);
                vehicle.GoToTarget(newPos);
            }
            else if (enterState == IntersectionState.EXIT)
            {
                RemoveEventListeners();
            }
        }

        private void OnExitState(IntersectionState exitState)
        {
            var vehicle = MapMgrBhv.Instance.GetVehicleControl();

            if(exitState == IntersectionState.ENTER)
            {
            }
            else if(exitState == IntersectionState.SLOW_DOWN)
            {
                vehicle.ExitIntersectionSlowdown();

                vehicle.UnregisterCanDriveDelegate(GetCanDrive);
            }
            else if(exitState == IntersectionState.CHOICE_SELECTED)
            {
            }
            else if (exitState == IntersectionState.CHOICE_RESULT)
            {
                // With hold-to-drive off, the vehicle is set to keep moving forward by itself
                // after the choice.
                bool alwaysMove = OptionsGame.Instance.ProfileOptions.GetBoolValue(OptionsValue.HOLD_TO_DRIVE);
                if (alwaysMove == false)
                {
                    vehicle.SetInputAlwaysMoveForward(true);
                }

                vehicle.SetCanUpdateCameraTargets(true);
            }
            else if(exitState == IntersectionState.EXIT)
            {
            }
        }

        /// <summary>
        /// Registered during SLOW_DOWN. The vehicle is held only while no road has been chosen and
        /// CHOICE_RESULT is already queued.
        /// </summary>
        private bool GetCanDrive()
        {
            var canDrive = true;
            if (m_CurrentState == IntersectionState.SLOW_DOWN && m_SelectedIntersectionOptionIndex == -1 && m_NextStateQueue.Contains(IntersectionState.CHOICE_RESULT))
            {
                canDrive = false;
            }

            return canDrive;
        }

        /// <summary>
        /// Activates every preview icon, giving each the full list, and builds one node type per
        /// icon in the same order. Icons not yet revealed report UNKNOWN, and the count goes out
        /// with the event.
        /// </summary>
        private void CalculatedChoices()
        {
            var resultNodeTypes = new List<NodeType>();
            foreach (var previewIcon in m_PreviewIcons)
            {
                previewIcon.gameObject.SetActive(true);
                previewIcon.GetComponent<RoadIndicatorUIBhv>().SetTriggered(m_PreviewIcons);

                if (previewIcon.IsRevealed())
                {
                    resultNodeTypes.Add(previewIcon.GetNodeType());
                }
                else
                {
                    resultNodeTypes.Add(NodeType.UNKNOWN);
                }
            }

            SingletonMonoBehaviour<GameUIBhv>.Instance.CalculatedHeroRouteChoices(resultNodeTypes); //HUD: UI responces when hero sees the route choices, old behavior
            EventIntersectionCalculatedChoices.Trigger(resultNodeTypes.Count);
        }



        /// <summary>
        /// Icons start inactive and are shown when ENTER runs CalculatedChoices.
        /// </summary>
        public void AddPreviewIcon(GameObject previewIconGObj)
        {
            var previewIcon = previewIconGObj.GetComponent<RoadIndicatorUIBhv>();
            m_PreviewIcons.Add(previewIcon);

            previewIcon.gameObject.SetActive(false);
        }

        /// <summary>
        /// Prefers the nearest icon when UseClosestPreviewIcon allows it, otherwise the one most in
        /// line with the vehicle. Highlight calls happen only when the pick changes, so repeated
        /// calls on the same icon change nothing.
        /// </summary>
        private void HighlightPreviewIconOfAssumedRoadTakenByPlayer()
        {
            RoadIndicatorUIBhv previewIconHighlighted;
            if (UseClosestPreviewIcon(out previewIconHighlighted) == false)
            {
                previewIconHighlighted = FindMostInlinePreviewIcon();
            }

            if (m_LatestClosest != null && m_LatestClosest != previewIconHighlighted)
            {
                m_LatestClosest.HighlightOut();
            }

            if (m_LatestClosest != previewIconHighlighted)
            {
                previewIconHighlighted.HighlightIn();
            }

            m_LatestClosest = previewIconHighlighted;
        }

        /// <summary>
        /// Always outputs the nearest icon. It returns true only if no icon lies ahead of the
        /// vehicle, meaning every dot product with the heading is at most zero, or if the nearest
        /// icon is within the highlight distance.
        /// </summary>
        private bool UseClosestPreviewIcon(out RoadIndicatorUIBhv nextHighlightedPreviewIcon)
        {
            nextHighlightedPreviewIcon = null;

            float minDistance = float.MaxValue;
            Vector2 camPos = MapMgrBhv.Instance.GetCarriagePos2D();
            Vector2 camDir = MapMgrBhv.Instance.GetVehicleDir2D();

            bool shouldUseClosestPreviewIcon = true;
            foreach (var previewIcon in m_PreviewIcons)
            {
                var toPreviewPath = previewIcon.GetPosition2D() - camPos;
                if (Vector2.Dot(camDir, toPreviewPath) > 0.0f)
                {
                    shouldUseClosestPreviewIcon = false;
                }

                var dist = previewIcon.GetDistance2D(camPos);
                if (dist < minDistance)
                {
                    nextHighlightedPreviewIcon = previewIcon;
                    minDistance = dist;
                }
            }

            return shouldUseClosestPreviewIcon || minDistance < MapMgrBhv.Instance.GetIntersectionHighlightClosestChoiceDist();
        }
        /// <summary>
        /// Measures each icon's sideways offset from the line through the vehicle along its
        /// heading, using the heading's perpendicular. Heading (1,0) gives (0,1), so an icon at
        /// offset (10,2) scores 2. Icons directly ahead or behind score lowest.
        /// </summary>
        private RoadIndicatorUIBhv FindMostInlinePreviewIcon()
        {
            RoadIndicatorUIBhv mostInlinePreviewIcon = null;

            float minDistance = float.MaxValue;
            Vector2 camPos = MapMgrBhv.Instance.GetCarriagePos2D();
            Vector2 camDir = Vector2.Perpendicular(MapMgrBhv.Instance.GetVehicleDir2D());

            minDistance = float.MaxValue;
            foreach (var previewIcon in m_PreviewIcons)
            {
                var toPreviewVec = previewIcon.GetPosition2D() - camPos;
                var absInlineDistance = Mathf.Abs(Vector2.Dot(camDir, toPreviewVec));

                if (absInlineDistance < minDistance)
                {
                    mostInlinePreviewIcon = previewIcon;
                    minDistance = absInlineDistance;
                }
            }
            return mostInlinePreviewIcon;
        }
    }
}
