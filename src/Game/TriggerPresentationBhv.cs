/*
 * Base for presentation triggers that react to a collider entering and leaving. Subclasses
 * override Execute and EndExecution. Awake wires these to a TriggerEventListenerBhv only when the
 * object is not under a tile node or road event, and OnDestroy unhooks them. The two setter
 * methods store TriggerState, and the blocking queries default to false. TriggerPresentationUtils
 * groups the triggers under a GameObject into successive lists by TriggerOrder.
 */
using Assets.Code.Map.Generation;
using Assets.Code.Map.RoadEvents;
using Assets.Code.Utils;
using Assets.Code.Utils.Behaviors;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Code.Game
{
    public abstract class TriggerPresentationBhv : MonoBehaviour, ITriggerStateChange
    {
        [SerializeField, Tooltip("Sorted from lowest to highest if there are multiple triggers")]
        private int m_TriggerOrder;
        private TriggerEventListenerBhv m_ColliderEvents;

        public int TriggerOrder { get { return m_TriggerOrder; } }
        public TriggerState TriggerState { get; private set; }

        protected virtual void Awake()
        {
            TileNodeBhv tileNode = GetComponentInParent<TileNodeBhv>();
            RoadEventBhv roadEvent = GetComponentInParent<RoadEventBhv>();

            // Under a TileNodeBhv or RoadEventBhv no listener is attached here, so Execute and
            // EndExecution run only when other code calls them.
            if (tileNode == null && roadEvent == null)
            {
                // Reuses a listener already on this object or adds one, so several presentation
                // triggers on one object share it.
                m_ColliderEvents = GameObjectUtils.AddOrGetComponent<TriggerEventListenerBhv>(gameObject);
                m_ColliderEvents.OnTriggerEnterEvent.AddListener(Execute);
                m_ColliderEvents.OnTriggerExitEvent.AddListener(EndExecution);
            }
        }

        private void OnDestroy()
        {
            // Null when Awake skipped the listener setup.
            if (m_ColliderEvents != null)
            {
                m_ColliderEvents.OnTriggerEnterEvent.RemoveListener(Execute);
                m_ColliderEvents.OnTriggerExitEvent.RemoveListener(EndExecution);
            }
        }

        public virtual void Execute(Collider other)
        {

        }

        public virtual void EndExecution(Collider other)
        {

        }

        public virtual bool IsBlockingToOtherPresentationTriggers()
        {
            return false;
        }

        public virtual bool IsExecutionBlocking()
        {
            return false;
        }

        public virtual bool IsEndExecutionBlocking()
        {
            return false;
        }

        public virtual void SetTriggerState(TriggerState triggerState)
        {
            TriggerState = triggerState;
        }

        public virtual void LoadTriggerState(TriggerState triggerState)
        {
            TriggerState = triggerState;
        }
    }

    public static class TriggerPresentationUtils
    {
        /// <summary>
        /// returns presentation triggers by trigger order in separated lists sorted in by trigger order.
        /// 
        /// the separate lists are so that triggers can be run when the lower trigger order animations or triggers are complete
        /// 
        /// unordered triggers will have an order of 0
        /// </summary>
        /// <param name="gameObject"></param>
        public static List<List<TriggerPresentationBhv>> GetPresentationTriggersInTriggerOrderSeparatedLists(this GameObject gameObject)
        {
            List<List<TriggerPresentationBhv>> triggerListInOrder = new List<List<TriggerPresentationBhv>>();

            // Includes triggers on the object itself and on active children. List.Sort is not
            // stable, so triggers that share an order have no guaranteed order among themselves.
            List<TriggerPresentationBhv> presentationTriggers = new List<TriggerPresentationBhv>(gameObject.GetComponentsInChildren<TriggerPresentationBhv>());

            presentationTriggers.Sort((TriggerPresentationBhv a, TriggerPresentationBhv b) =>
            {
                return a.TriggerOrder.CompareTo(b.TriggerOrder);
            });

            // Walks the sorted list and starts a new group each time the order rises. For example,
            // orders 2, 0, 5, 2 sort to 0, 2, 2, 5 and give [[0], [2, 2], [5]]. With no triggers,
            // the outer list is empty.
            if (presentationTriggers.Count > 0)
            {
                int currentTriggerOrder = presentationTriggers.First().TriggerOrder;

                List<TriggerPresentationBhv> currentTriggerList = new List<TriggerPresentationBhv>();

                foreach (TriggerPresentationBhv presentationTrigger in presentationTriggers)
                {
                    if (presentationTrigger.TriggerOrder > currentTriggerOrder)
                    {
                        triggerListInOrder.Add(currentTriggerList);
                        currentTriggerList = new List<TriggerPresentationBhv>();
                        currentTriggerOrder = presentationTrigger.TriggerOrder;
                    }

                    currentTriggerList.Add(presentationTrigger);
                }

                // Adds the final group, which the loop never closes itself.
                triggerListInOrder.Add(currentTriggerList);
            }

            return triggerListInOrder;
        }
    }
}
