/*
 * Displays progress on a slider, either set at once or eased toward a target over half a second by
 * a coroutine, and can play an attached bar timeline.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.UI;

namespace Assets.Code.UI
{
    public class ProgressTrackBhv : MonoBehaviour
    {
        [SerializeField] Slider m_progressSlider;

        [SerializeField] PlayableDirector m_barDirector;
        float m_targetValue;
        Coroutine m_animatingCoroutine;

        public void SetValue(float value, bool forceValue = true)
        {
            m_targetValue = value;
            if (forceValue)
            {
                m_progressSlider.value = value;
                return;
            }

            // A running animation is stopped first, so a new target continues from whatever value
            // is currently shown.
            if (m_animatingCoroutine != null)
            {
                StopCoroutine(m_animatingCoroutine);
            }

            m_animatingCoroutine = StartCoroutine(AnimateProgressBar());
        }

        IEnumerator AnimateProgressBar()
        {
            var targetTime = 0f;
            var targetDuration = 0.5f;
            while (targetTime < targetDuration)
            {
                // Each frame lerps from the current value with a factor growing from 0 to 1, so
                // the bar closes a growing share of the remaining gap; at 0.25 seconds it closes
                // half of it.
                m_progressSlider.value =
                    Mathf.Lerp(m_progressSlider.value, m_targetValue, targetTime / targetDuration);
                targetTime += Time.deltaTime;

                yield return null;
            }

            // Snaps to the exact target, since the loop can exit before the factor reaches 1.
            m_progressSlider.value = m_targetValue;
            m_animatingCoroutine = null;
        }

        public void PlayBarDirector()
        {
            m_barDirector.Play();
        }
    }
}
