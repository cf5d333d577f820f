/*
 * Animates a light's intensity and range between target values over time. Init seeds the start
 * values and picks the first target. Each Update call advances a timer and picks a new target once
 * the current segment ends. GetIntensity and GetRange interpolate along the current segment when
 * the controller is enabled, and otherwise return the caller's own value.
 */
using UnityEngine;

[System.Serializable]
public class LightIntensityLerpController
{
    [System.Serializable]
    public struct Range
    {
        public bool randomize;
        public float min;
        public float max;

        public Range(bool randomRange, float min, float max)
        {
            randomize = randomRange;
            this.min = min;
            this.max = max;
        }
    }

    [SerializeField]
    private bool m_enabled = false;
    public bool IsEnabled
    {
        get { return m_enabled; }
    }

    [SerializeField]
    private Range m_intensityRange = new Range(false, 0.5f, 1.5f);

    [SerializeField]
    private Range m_distanceRange = new Range(false, 1f, 10f);

    [SerializeField]
    private float m_speed = 1;

    /// <summary>
    /// m_timer counts seconds into the current segment, and m_duration is that segment's length.
    /// GenerateValues resets both.
    /// </summary>
    private float m_timer;
    private float m_duration;

    private float m_fromIntensity;
    private float m_toIntensity;

    private float m_fromDistance;
    private float m_toDistance;

    /// <summary>
    /// Reset must run before GenerateValues so the first segment starts from the light's real
    /// intensity and range.
    /// </summary>
    public void Init(float intensity, float range)
    {
        Reset(intensity, range);
        GenerateValues();
    }

    public void Update()
    {
        m_timer += Time.deltaTime;

        if(m_timer >= m_duration)
        {
            GenerateValues();
        }
    }

    /// <summary>
    /// Mathf.Lerp clamps percent to 0–1, so a timer that has passed the duration returns the target
    /// value until Update starts the next segment.
    /// </summary>
    public float GetIntensity(float standardIntensity)
    {
        if (m_enabled)
        {
            float percent = m_timer / m_duration;

            return Mathf.Lerp(m_fromIntensity, m_toIntensity, percent);
        }
        
        return standardIntensity;
    }

    public float GetRange(float standardRange)
    {
        if (m_enabled)
        {
            float percent = m_timer / m_duration;

            return Mathf.Lerp(m_fromDistance, m_toDistance, percent);
        }

        return standardRange;
    }

    public void Reset(float intensity, float range)
    {
        m_fromIntensity = m_toIntensity = intensity;
        m_fromDistance = m_toDistance = range;
    }

    /// <summary>
    /// Each new segment starts where the previous one ended, so the motion has no jumps.
    /// </summary>
    private void GenerateValues()
    {
        m_fromIntensity = m_toIntensity;
        if (m_intensityRange.randomize)
        {
            m_toIntensity = Assets.Code.Math.RandomContainer.Range(Assets.Code.Game.RandomIdentifier.LIGHT_INTENSITY, m_intensityRange.min, m_intensityRange.max);
        }
        else
        {
            // Without randomizing, the target alternates between the two ends. With the defaults
            // and a start of 1, the targets run 1.5, 0.5, 1.5 and so on.
            m_toIntensity = m_toIntensity != m_intensityRange.max ? m_intensityRange.max : m_intensityRange.min;
        }

        m_fromDistance = m_toDistance;
        if (m_distanceRange.randomize)
        {
            m_toDistance = Assets.Code.Math.RandomContainer.Range(Assets.Code.Game.RandomIdentifier.LIGHT_INTENSITY, m_distanceRange.min, m_distanceRange.max);
        }
        else
        {
            // Example with the defaults 0.5–1.5 and 1–10: at an intensity target of 1.5, percent
            // is 1 and the reach is 10. The min values are added as offsets.
            float percent = (m_toIntensity - m_intensityRange.min) / (m_intensityRange.max - m_intensityRange.min);
            m_toDistance = m_distanceRange.min + (m_distanceRange.max - m_distanceRange.min) * percent;
        }

        m_timer = 0;
        // Duration scales with the distance travelled. Going from 1 to 1.5 at speed 1 takes 0.5
        // seconds, and from 1.5 to 0.5 takes 1 second.
        m_duration = Mathf.Abs(m_toIntensity - m_fromIntensity) / m_speed;
    }
}
