/*
 * Fades the object's alpha from a start value to an end value over a set time. Awake applies the
 * start alpha so the first frame already looks right, and each Update advances the lerp by the
 * frame time.
 */
using Assets.Code.Math;
using UnityEngine;

namespace Assets.Code.Utils.Behaviors
{
    public class FadeOverTimeBhv : MonoBehaviour
    {
        [SerializeField]
        private float m_startAlpha;

        [SerializeField]
        private float m_endAlpha;

        [SerializeField]
        private float m_fadeTime;

        private LerpedValue<float> m_alpha;

        private void Awake()
        {
            m_alpha = new LerpedValue<float>(m_startAlpha, m_endAlpha, m_fadeTime);
            // Applied here so the object does not show its authored alpha before the first Update.
            GameObjectUtils.SetAlpha(gameObject, m_alpha.GetValue());
        }

        private void Update()
        {
            m_alpha.Update(Time.deltaTime);
            GameObjectUtils.SetAlpha(gameObject, m_alpha.GetValue());
        }
    }
}
