/*
 * Scales the object uniformly from a start factor to an end factor over a set time. Awake applies
 * the start scale, and each Update advances the lerp by the frame time.
 */
using Assets.Code.Math;
using UnityEngine;

namespace Assets.Code.Utils.Behaviors
{
    public class ScaleOverTimeBhv : MonoBehaviour
    {
        [SerializeField]
        private float m_startScale;

        [SerializeField]
        private float m_endScale;

        [SerializeField]
        private float m_scaleTime;

        private LerpedValue<float> m_scale;

        private void Awake()
        {
            m_scale = new LerpedValue<float>(m_startScale, m_endScale, m_scaleTime);
            // All three axes get the same factor, which replaces any authored non-uniform scale.
            transform.localScale = Vector3.one * m_scale.GetValue();
        }

        private void Update()
        {
            m_scale.Update(Time.deltaTime);
            transform.localScale = Vector3.one * m_scale.GetValue();
        }
    }
}
