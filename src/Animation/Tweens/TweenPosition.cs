/*
 * Moves the object in a straight line between two positions as progress goes from 0 to 1. The
 * endpoints are read in the parent's local space unless UseGlobal is set or there is no parent.
 * The offsets are then added in world space. Every setter marks the tween dirty, so an edit shows
 * on the next update.
 */
using UnityEngine;
using Assets.Code.Animation.Tweens;

namespace Assets.Code.Animation.Tweens
{
    [AddComponentMenu("TalbeVik/Tweens/Position")]
    public class TweenPosition :
        TweenBase
    {
        [Header("From")]
        [SerializeField]
        private Vector3
        m_From;

        public Vector3
        From
        {
            get => m_From;

            set
            {
                m_From = value;
                MarkDirty();
            }
        }

        [SerializeField]
        private Vector3
        m_FromOffset;

        public Vector3
        FromOffset
        {
            get => m_FromOffset;

            set
            {
                m_FromOffset = value;
                MarkDirty();
            }
        }

        [Header("To")]
        [SerializeField]
        private Vector3
        m_To;

        public Vector3
        To
        {
            get => m_To;

            set
            {
                m_To = value;
                MarkDirty();
            }
        }

        [SerializeField]
        private Vector3
        m_ToOffset;

        public Vector3
        ToOffset
        {
            get => m_ToOffset;

            set
            {
                m_ToOffset = value;
                MarkDirty();
            }
        }

        [SerializeField, Space]
        private bool m_UseGlobal;
        public bool UseGlobal
        {
            get => m_UseGlobal;
            set
            {
                m_UseGlobal = value;
                MarkDirty();
            }
        }

        protected override void
        EvaluateTween(float progress)
        {
            // Example: with an unrotated, unscaled parent at (10,0,0), m_From of (1,0,0) and
            // m_FromOffset of (0,2,0), the start point is (11,2,0).
            var from = (m_UseGlobal || transform.parent == null ? m_From : transform.parent.TransformPoint(m_From)) + m_FromOffset;
            var to = (m_UseGlobal || transform.parent == null ? m_To : transform.parent.TransformPoint(m_To)) + m_ToOffset;

            // Lerp clamps progress to 0–1, so progress 0.5 puts the object midway between the two
            // points in world space.
            transform.position = Vector3.Lerp(from, to, progress);
        }
    }
}
