/*
 * Base for tweens driven by one progress value between 0 and 1, running in edit mode as well as
 * play mode. LateUpdate re-evaluates only when progress has changed or the tween has been marked
 * dirty. While a Timeline control track drives the tween, SetTime forces each evaluation instead.
 * Every evaluation calls the subclass EvaluateTween, copies progress into an optional shared float
 * output and raises OnChanged.
 */
using UnityEngine;
using UnityEngine.Timeline;
using Assets.Code.Utils;
using Assets.Code.Data;

namespace Assets.Code.Animation.Tweens
{
    [ExecuteInEditMode]
    public class TweenBase : 
        MonoBehaviour, 
        ITimeControl
    {
        public LightweightAction<TweenBase> OnChanged = new LightweightAction<TweenBase>();

        /// <summary>
        /// When this is true, an enclosing TweenGroup leaves this tween's progress untouched.
        /// </summary>
        public bool IgnoreTweenGroups
        {
            get;
            set;
        }

        [SerializeField, Range(0, 1)]
        private float m_Progress;

        public float Progress
        {
            get => m_Progress;

            set
            {
                m_Progress = value;
                MarkDirty();
            }
        }

        [SerializeField, Tooltip("Set this value to an Output if we need to sync this")]
        private ScriptableFloatParameter m_Output;

        /// <summary>
        /// Starts at 1 and the dirty flag starts true, so the first update always evaluates.
        /// </summary>
        private float m_LastProgress = 1.0f;

        private bool m_IsDirty = true;

        private bool m_IsTimelineControlled;

        private void
        OnEnable()
        {
            m_IsDirty = true;
            UpdateProgress(true);
        }

        private void
        LateUpdate()
        {
            if (m_IsTimelineControlled)
            {
                // Between OnControlTimeStart and OnControlTimeStop the frame loop does not
                // evaluate, so changes to progress only appear when SetTime or Evaluate runs.
                return;
            }

            UpdateProgress(false);
        }

        private void
        UpdateProgress(bool forced = false)
        {
            // A disabled component never evaluates, even when forced through Evaluate or SetTime.
            if (!enabled)
            {
                return;
            }
            // Progress has changed and is different than the last update or was externally marked as dirty
            bool shouldUpdate = (m_Progress != m_LastProgress || m_IsDirty) | forced;
            if (shouldUpdate)
            {
                // Update animations
                EvaluateTween(m_Progress);

                if (m_Output != null)
                {
                    m_Output.value = m_Progress;
                }

                OnChanged.Invoke(this);

                // Store last progress
                m_LastProgress = m_Progress;

                // Turn off our dirty flag 
                m_IsDirty = false;
            }
        }


        protected virtual void
        EvaluateTween(float progress)
        {
        }

        /// <summary>
        /// Subclass setters call this after changing inputs other than progress, so the next update
        /// re-evaluates even though progress is unchanged.
        /// </summary>
        protected void
        MarkDirty()
        {
            m_IsDirty = true;
        }

        public void Evaluate()
        {
            UpdateProgress(true);
        }

        public void SetTime(double time)
        {
            // Unity's overloaded equality makes this true for a destroyed component, so timeline
            // calls that arrive after destruction are ignored.
            if (this == null)
            {
                return;
            }
            UpdateProgress(true);
        }

        public void OnControlTimeStart()
        {
            m_IsTimelineControlled = true;
        }

        public void OnControlTimeStop()
        {
            m_IsTimelineControlled = false;
        }
    }

}
