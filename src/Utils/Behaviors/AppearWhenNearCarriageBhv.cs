/*
 * Fades the object in once the spawned carriage comes within a set distance on the ground plane,
 * and can fade it back out when the carriage gets much closer. Awake hides the object and sets up
 * a flat zero alpha lerp. Update does nothing while the map is not playable. Otherwise it sets a
 * one-way trigger flag and then a one-way fade-out flag, each of which restarts the lerp, and
 * every frame it applies the lerped alpha to the object.
 */
using Assets.Code.Math;
using UnityEngine;

namespace Assets.Code.Utils.Behaviors
{
    public class AppearWhenNearCarriageBhv : MonoBehaviour
    {
        [SerializeField]
        private float m_appearDist = 25f;

        [SerializeField]
        private float m_fadeInTime = 5f;

        [SerializeField]
        private bool m_disappearWhenNear = true;

        [SerializeField]
        private float m_disappearDist = 2.5f;

        [SerializeField]
        private float m_fadeOutTime = .5f;

        private LerpedValue<float> m_alpha;

        /// <summary>
        /// Once true it never resets, so the fade-in happens at most once per instance.
        /// </summary>
        private bool m_triggered = false;

        private bool m_fadingOut = false;

        private void Awake()
        {
            GameObjectUtils.SetAlpha(gameObject, 0f);
            m_alpha = new LerpedValue<float>(0f, 0f, m_fadeInTime);
        }

        public void Update()
        {
            var mapMgrBhv = Map.MapMgrBhv.Instance;
            if (!mapMgrBhv.IsPlayable())
            {
                return;
            }

            // Only trigger reveal if the carriage has already spawned (we don't want to trigger
            // because of a potential position of 0,0)
            if (!m_triggered)
            {
                if (mapMgrBhv.HasSpawnedCarriage()
                    && (transform.position.ToXZ() - mapMgrBhv.GetCarriagePos2D()).sqrMagnitude
                        < m_appearDist.Squared()
                )
                {
                    m_triggered = true;
                    // Distances are compared squared to avoid a square root: with the default 25,
                    // any squared XZ distance below 625 starts a fade from 0 to 1 over
                    // m_fadeInTime.
                    m_alpha.Reset(0f, 1f, m_fadeInTime);
                }
            }
            else
            {
                if (!m_fadingOut && m_disappearWhenNear
                    && (transform.position.ToXZ() - mapMgrBhv.GetCarriagePos2D()).sqrMagnitude
                        < m_disappearDist.Squared()
                )
                {
                    m_fadingOut = true;
                    // Starting from the current alpha means a fade-out that begins partway through
                    // the fade-in, say at 0.4, ramps from 0.4 to 0 instead of jumping.
                    m_alpha.Reset(m_alpha.GetValue(), 0f, m_fadeOutTime);
                }
            }

            m_alpha.Update(Time.deltaTime);
            GameObjectUtils.SetAlpha(gameObject, m_alpha.GetValue());
        }
    }
}
