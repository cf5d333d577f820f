/*
 * Tween whose progress is pushed into every enabled tween on its own object and its children,
 * except those that opt out. The list of tweens is rebuilt when the group is enabled, when it is
 * validated in the inspector and whenever its direct children change.
 */
using UnityEngine;

namespace Assets.Code.Animation.Tweens
{
    [ExecuteInEditMode]
    [AddComponentMenu("TalbeVik/Tweens/Tween Group")]
    public class TweenGroup :
        TweenBase
    {
        private TweenBase[] m_Tweens;

        private void
        OnEnable()
        {
            RefreshTweens();
        }

        private void
        OnValidate()
        {
            RefreshTweens();
        }

        private void
        OnTransformChildrenChanged()
        {
            RefreshTweens();
        }

        private void
        RefreshTweens()
        {
            // The result includes this component itself, because it sits on the same object, which
            // is why the loop below skips it.
            m_Tweens = GetComponentsInChildren<TweenBase>();
        }

        protected override void
        EvaluateTween(float progress)
        {
            foreach (var t in m_Tweens)
            {
                // use enabled instead of activeSelf to support being able to disable these from Timeline tracks
                if (t != this
                    && t.enabled
                    && !t.IgnoreTweenGroups)
                {
                    // Setting Progress marks each child dirty. Children, including nested groups,
                    // therefore evaluate in their own next update rather than immediately.
                    t.Progress = progress;
                }
            }
        }
    }
}
