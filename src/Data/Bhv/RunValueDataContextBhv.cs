/*
 * Keeps the sibling DataContextBhv filled with the current run values: it subscribes to run-start
 * and run-value-change events in Start, unsubscribes in OnDestroy, and repopulates on either
 * event.
 */
using Assets.Code.Data.Utils;
using Assets.Code.Events;
using Assets.Code.Run;
using Assets.Code.Run.Events;
using Assets.Code.Utils;
using UnityEngine;

namespace Assets.Code.Data.Bhv
{
    [RequireComponent(typeof(DataContextBhv))]
    public class RunValueDataContextBhv : MonoBehaviour
    {
        private DataContextBhv m_DataContextBhv;

        private void Awake()
        {
            // Cached in Awake, which Unity runs before Start subscribes, so the handlers never see
            // this unset.
            m_DataContextBhv = GetComponent<DataContextBhv>();
        }

        private void Start()
        {
            AddEventListeners();
        }

        private void OnDestroy()
        {
            RemoveEventListeners();
        }

        private void AddEventListeners()
        {
            EventManager.AddListener<EventRunStarted>(HandleEventRunStarted, false, EventManager.PRIORITY_VERY_LOW);
            EventManager.AddListener<EventRunValueChanged>(HandleEventRunValueChanged, false, 0);
        }

        private void RemoveEventListeners()
        {
            EventManager.RemoveListener<EventRunStarted>(HandleEventRunStarted);
            EventManager.RemoveListener<EventRunValueChanged>(HandleEventRunValueChanged);
        }

        private void HandleEventRunStarted(EventRunStarted campaignStartedEvent)
        {
            Populate();
        }

        private void HandleEventRunValueChanged(EventRunValueChanged campaignValueChangedEvent)
        {
            Populate();
        }

        private void Populate()
        {
            // Events arriving before a run has started are ignored, and every refresh rewrites all
            // run value types rather than just the one that changed.
            if (SingletonMonoBehaviour<RunBhv>.Instance.IsRunStarted)
            {
                RunValueDataContextUtil.PopulateDataFromRunValue(m_DataContextBhv, SingletonMonoBehaviour<RunBhv>.Instance.RunValues);
            }
        }
    }
}
