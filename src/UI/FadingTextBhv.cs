/*
 * Keeps a Text fully opaque for a time scaled by its length, then fades its alpha to zero and
 * destroys or disables the GameObject. Restart rewinds the timer.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Code.UI
{
    /// <summary>
    /// Makes the text fade in / out.
    /// </summary>
    public class FadingTextBhv : MonoBehaviour
    {
        [SerializeField]
        [Tooltip("How much each character contributes to text display time.")]
        private float m_secondsPerChar = 0.075f;

        [SerializeField]
        [Tooltip("Minimum number of seconds before the text can start fading.")]
        private float m_minSecondsUntilFadeBegin = 1.75f;

        [SerializeField]
        [Tooltip("Duration between fade start and becoming invisible.")]
        private float m_fadeOutSeconds = 1.5f;

        public enum OnTransparentBehavior { Destroy, Disable };

        [SerializeField]
        private OnTransparentBehavior m_onTransparentBehavior = OnTransparentBehavior.Destroy;

        /// <summary>
        /// Seconds since Awake or Restart, summed from Time.deltaTime, so it follows the time
        /// scale.
        /// </summary>
        private float m_currentSeconds;

        private void Awake()
        {
            m_currentSeconds = 0;
        }

        private void Update()
        {
            Text text = GetComponent<Text>();
            // Recomputed each frame from the current text. For example, 40 characters give 3 s,
            // above the 1.75 s minimum, while 10 characters give 0.75 s, so the minimum holds.
            float secondsUntilFadeBegin = Mathf.Max(m_minSecondsUntilFadeBegin, text.text.Length * m_secondsPerChar);
            m_currentSeconds += Time.deltaTime;
            if (m_currentSeconds < secondsUntilFadeBegin)
            {
                Color color = text.color;
                text.color = new Color(color.r, color.g, color.b, 1.0f);
            }
            else
            {
                // With a 3 s hold, at 3.75 s progress is 0.75 / 1.5 = 0.5, so alpha is 0.5.
                float fadeOutProgress = (m_currentSeconds - secondsUntilFadeBegin) / m_fadeOutSeconds;
                if (fadeOutProgress < 1.0f)
                {
                    Color color = text.color;
                    text.color = new Color(color.r, color.g, color.b, Mathf.Clamp01(1.0f - fadeOutProgress));
                }
                else
                {
                    // With Disable the timer stays past the end, so reactivating without Restart
                    // disables the object again on its next Update.
                    switch (m_onTransparentBehavior)
                    {
                        case OnTransparentBehavior.Destroy:
                            Destroy(gameObject);
                            break;
                        case OnTransparentBehavior.Disable:
                            gameObject.SetActive(false);
                            break;
                        default:
                            Debug.LogError($"Unrecognized {nameof(OnTransparentBehavior)} \"{m_onTransparentBehavior}\".", gameObject);
                            break;
                    }
                }
            }
        }

        public void Restart()
        {
            m_currentSeconds = 0;
        }
    }
}
