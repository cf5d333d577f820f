/*
 * Moves its GameObject to a target transform plus an offset in LateUpdate, so it runs after
 * ordinary updates have moved the target, and optionally copies the target's rotation or turns to
 * face it. Because of ExecuteAlways it also runs in the editor. Per-axis toggles can hold chosen
 * coordinates fixed, and a null target or a set m_DisableUpdates stops all movement.
 */
using UnityEngine;

using Assets.Code.CommonLogic.Presentation;
using Assets.Code.Data;

namespace Assets.Code.Game
{
    // -------------------------------------------------------------
    // Unity doesn't have this
    // -------------------------------------------------------------
    [AddComponentMenu("TalbeVik/Gameplay/Follow Target")]
    [ExecuteAlways]
    public class FollowTargetBhv : MonoBehaviour, IFollowTarget
    {
        [SerializeField]
        private Transform       m_Target;
        public Transform        Target          { get { return m_Target; } set { SetTarget(value); } }

        [SerializeField]
        public Vector3          m_Offset;

        [SerializeField]
        public bool             m_FollowRotation    = true;
        [SerializeField]
        public bool             m_IsLocalSpace;

        [SerializeField]
        private AxisToggle      m_SetPositionOptions = new AxisToggle(true, true, true);

        [SerializeField]
        public bool             m_LookAtTarget;

        protected bool          m_DisableUpdates;

        public Vector3          AdditionalWorldOffset  { get; set; }
        /// <summary>
        /// Always reads as zero, and assigned values are discarded.
        /// </summary>
        public Vector2          AdditionalScreenOffset { get { return Vector2.zero; } set {} }

        public void SetTarget(Transform target)
        {
            m_Target = target;
        }

        public void StopFollowing()
        {
            m_Target = null;
        }

        bool IFollowTarget.enabled
        {
            get { return this.enabled; }
            set { this.enabled = value; }
        }

        private void LateUpdate()
        {
            UpdatePosition();
        }

        public void UpdatePosition()
        {
            if (m_Target != null && !m_DisableUpdates)
            {
                Vector3 newPos;

                if (m_IsLocalSpace)
                {
                    // In local space the offset is turned and scaled by the target's transform,
                    // and AdditionalWorldOffset is added only in the world-space branch below.
                    newPos = m_Target.TransformPoint(m_Offset);
                }
                else
                {
                    newPos = m_Target.position + m_Offset + this.AdditionalWorldOffset;
                }

                // A disabled axis keeps this object's current coordinate; for example, with Y off
                // the object tracks the target horizontally at a fixed height.
                newPos.x = m_SetPositionOptions.X ? newPos.x : this.transform.position.x;
                newPos.y = m_SetPositionOptions.Y ? newPos.y : this.transform.position.y;
                newPos.z = m_SetPositionOptions.Z ? newPos.z : this.transform.position.z;

                transform.position = newPos;

                if (m_LookAtTarget)
                {
                    // LookAt takes precedence, so m_FollowRotation has no effect while
                    // m_LookAtTarget is set.
                    transform.LookAt(m_Target);
                }
                else if (m_FollowRotation)
                {
                    transform.rotation = m_Target.rotation;
                }
            }
        }
    }
}
