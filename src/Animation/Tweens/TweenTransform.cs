/*
 * Moves and rotates the object between two reference transforms. It follows them as they move,
 * because their poses are read at every evaluation. Each offset is applied in the local space of
 * its own reference.
 */
using UnityEngine;
using Assets.Code.Animation.Tweens;

namespace Assets.Code.Animation.Tweens
{
    [AddComponentMenu("TalbeVik/Tweens/Transform")]
    public class TweenTransform :
        TweenBase
    {
        public Transform from;
        public Transform to;

        /// <summary>
        /// Neither offset is serialized, so both can only be set from code and return to zero on
        /// each load.
        /// </summary>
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

        protected override void
        EvaluateTween(float progress)
        {      
            // If either reference is missing, the object is left where it is.
            if (from != null && to != null)
            {
                transform.position =
                    Vector3.Lerp
                    (
                        from.TransformPoint(m_FromOffset),
                        to.TransformPoint(m_ToOffset),
                        progress
                    );

                // Rotation blends from the start reference to the end reference with the same
                // clamped progress used for position.
                transform.rotation =
                    Quaternion.Lerp(from.rotation, to.rotation, progress);
            }
        }
    }
}
