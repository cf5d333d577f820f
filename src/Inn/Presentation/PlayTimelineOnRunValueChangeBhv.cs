/*
 * Plays a timeline on this object's PlayableDirector when a run value changes in a configured way.
 * While the component is enabled it listens for run value change events. Each event is checked
 * against the serialized conditions in array order, and the first matching condition restarts the
 * director with its timeline. Reset events match through a per-condition flag, and other changes
 * match through a signed minimum delta.
 */
using Assets.Code.Events;
using Assets.Code.Math;
using Assets.Code.Run;
using Assets.Code.Run.Events;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace Assets.Code.Inn.Presentation
{
    [RequireComponent(typeof(PlayableDirector))]
    public class PlayTimelineOnRunValueChangeBhv : MonoBehaviour
    {
        [System.Serializable]
        private class TimelineConditionData
        {
            [SerializeField]
            private TimelineAsset m_timelineAsset;

            [SerializeField]
            private SelectionRunValueType m_runValueType;

            [SerializeField]
            [Tooltip("What is the minimum run value delta that needs to trigger, negative values will not trigger for positive and vice versa")]
            private int m_minimumChange = 1;

            [SerializeField]
            [Tooltip("Should this trigger when the value is reset?")]
            private bool m_triggerOnReset;

            public TimelineAsset timelineAsset => this.m_timelineAsset;
            public SelectionRunValueType runValueType => this.m_runValueType;
            /// <summary>
            /// Exposed as a float for the delta comparison in the handler.
            /// </summary>
            public float minimumChange => this.m_minimumChange;
            public bool triggerOnReset => this.m_triggerOnReset;
        }

        [SerializeField]
        private TimelineConditionData[] m_timelineConditions = System.Array.Empty<TimelineConditionData>();

        /// <summary>
        /// Cached on the first enable; RequireComponent keeps a PlayableDirector on the object.
        /// </summary>
        private PlayableDirector m_playableDirector = null;

        private void AddListeners()
        {
            EventManager.AddListener<EventRunValueChanged>(Handle_EventRunValueChanged);
        }

        private void RemoveListeners()
        {
            EventManager.RemoveListener<EventRunValueChanged>(Handle_EventRunValueChanged);
        }

        private void Handle_EventRunValueChanged(EventRunValueChanged evt)
        {
            foreach (TimelineConditionData condition in this.m_timelineConditions)
            {
                // Conditions for other value types are skipped, and earlier entries win when
                // several match.
                if (evt.m_RunValueType == condition.runValueType.GetSelection())
                {
                    bool passCondition = false;

                    if (evt.m_IsReset)
                    {
                        passCondition = condition.triggerOnReset;
                    }
                    else
                    {
                        // Example: with a minimum of 2, a change from 4 to 7 gives a delta of 3
                        // and passes if the sign check accepts it. A change from 4 to 5 gives 1
                        // and fails the size test.
                        float delta = evt.m_CurrentValue - evt.m_PreviousValue;

                        if (MathUtils.IsDifferentSignThan(delta, condition.minimumChange) == false &&
                            Mathf.Abs(delta) >= Mathf.Abs(condition.minimumChange))
                        {
                            passCondition = true;
                        }
                    }

                    if (passCondition)
                    {
                        // Stop comes before Play, so a timeline that is already playing is
                        // replaced and started over.
                        this.m_playableDirector.Stop();
                        this.m_playableDirector.Play(condition.timelineAsset);

                        // Only 1 is played at a time
                        return;
                    }
                }
            }
        }

        private void OnEnable()
        {
            if (this.m_playableDirector == null)
            {
                this.m_playableDirector = GetComponent<PlayableDirector>();
            }

            AddListeners();
        }

        private void OnDisable()
        {
            // Unsubscribing here keeps a disabled object from reacting to events.
            RemoveListeners();
        }
    }
}
