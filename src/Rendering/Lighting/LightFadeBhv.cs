namespace Assets.Code.Rendering.Lighting
{
    using Assets.Code.Data;
    using Assets.Code.Utils;
    using UnityEngine;

    /// <summary>
    /// Controls the intensity of the lights over a certain range from the camera.
    /// The further the camera is away from the light the lower the intensity will become.
    /// </summary>
    [RequireComponent(typeof(Light))]
    [AddComponentMenu("TalbeVik/Rendering/Light Fade Bhv")]
    [ExecuteAlways]
    public class LightFadeBhv : MonoBehaviour
    {
        #region Fields & Properties
        /// <summary> Resource path to the default animation curve for light fade effect </summary>
        private const string fadeAnimationCurveDefaultResourcePath = "Light Data/Basic_LightFadeCurve_EaseOut.asset";
        /// <summary> Resource path to the default animation curve for light flicker effect </summary>
        private const string flickerAnimationCurveResourcePath = "Light Data/Basic_LightFadeCurve_Flicker.asset";

        /// <summary> If true, the light fades in and out based on its distance from the camera. </summary>
        public bool m_useFadeByDistance = true;
        [SerializeField]
        private float m_fadeInTime = 0.5f;
        [SerializeField]
        private float m_fadeInDistance = 75.0f;

        #region Flicker
        [SerializeField]
        private float m_fullIntensity;
        [SerializeField]
        private AnimationCurveData m_fadeCurve;
        private Light m_LightComponent;
        private Coroutine routine;

        /// <summary> If true, light will flicker (intensity and color)</summary>
        public bool m_useFlicker;
        /// <summary> Animation curve to control the timing for flicker effect </summary>
        [SerializeField] private AnimationCurveData m_flickerCurve;
        /// <summary> Time between flicker change </summary>
        private const float UPDATE_TIME = 0.5f;
        /// <summary> The multiplier to apply to the lights normal speed </summary>
        [SerializeField]
        public float m_flickerSpeed = 1f;
        /// <summary> Base intensity value </summary>
        public float baseIntensity = 1.5f;
        /// <summary> If true, the light intensity will flicker within the intensity range. </summary>
        [SerializeField]
        public bool m_useFlickerIntensity;
        /// <summary> The intensity values to flicker between </summary>
        public Vector2 m_flickerIntensityRange = new Vector2(0.2f, 3f);
        /// <summary> Whether to use light color flicker between target dim and bright color values.  Needed with HDR.  </summary>
        public bool m_useFlickerLightColor;
        /// <summary> The dim color value to apply on flicker </summary>
        [ColorUsage(false, false)] public Color m_flickerColorDim;
        /// <summary> The bright color value to apply on flicker </summary>
        [ColorUsage(false, false)] public Color m_flickerColorBright;
        /// <summary> Original light color.  Cached off if flicker is not used, this should be used by other things if they want control the light color. </summary>
        [SerializeField, ColorUsage(false, false)] private Color m_flickerColorOriginal;

        private float targetIntensity;
        private Color targetColor;
        private float timer;
        private float changeTime;
        #endregion Flicker

        public float FadeInDistance
        {
            get
            {
                return m_fadeInDistance;
            }
        }

        /// <summary>
        /// Reference to the light component that this behaviour is controlling the strength.
        /// </summary>
        public Light LightComponent
        {
            get
            {
                // Light must require Awake logic, need info at edit type too
                if (m_LightComponent == null)
                {
                    m_LightComponent = GetComponent<Light>();
                }
                return m_LightComponent;
            }
        }

        public bool IsVisible { get; private set; }

        public float FadeProgress { get; private set; }
        #endregion Fields & Properties

        #region Unity Methods
        private void OnEnable()
        {
            // NOTE-DD: It is required to wait until Play mode 
            m_flickerColorOriginal = LightComponent.color;
            baseIntensity = LightComponent.intensity;
            // Edit mode stops here; registration for distance fading only happens in play mode.
            if (!Application.IsPlaying(gameObject))
            {
                return;
            }
            // Handle Enable/disable list registration based on fade distance.
            if (m_useFadeByDistance)
            {
                // Starts hidden and waits for the fade manager's distance check to call FadeIn.
                LightComponent.enabled = false;
                IsVisible = false;
                LightFadeSingleton.RegisterLight(this);
            }
            else
            {
                LightComponent.enabled = true;
                IsVisible = true;
                // Removal is harmless if this light was never registered, since the manager
                // removes it by instance id.
                LightFadeSingleton.DeregisterLight(this);
            }
        }

        private void OnDisable()
        {
            // Restore light color on disable so we can safely edit this at runtime after deactivation 
            LightComponent.color = m_flickerColorOriginal;
            LightComponent.intensity = baseIntensity;

            if (!Application.IsPlaying(gameObject))
            {
                return;
            }
            // Handle Enable/disable list registration based on fade distance.
            if (m_useFadeByDistance)
            {
                LightFadeSingleton.DeregisterLight(this);
            }
        }

        private void Start()
        {
            // Default curves are loaded only outside play mode, so they are stored on the
            // component when it is edited instead of being loaded at runtime.
            if (Application.IsPlaying(gameObject))
            {
                return;
            }
            if (m_fadeCurve == null)
            {
                m_fadeCurve = AddressableUtils.LoadAsset<AnimationCurveData>(fadeAnimationCurveDefaultResourcePath);
            }

            if (m_flickerCurve == null)
            {
                m_flickerCurve = AddressableUtils.LoadAsset<AnimationCurveData>(flickerAnimationCurveResourcePath);
            }
        }
        #endregion Unity Methods

        #region Animation Development
        /// <summary>
        /// Fade light in over a certain time
        /// </summary>

        private System.Collections.IEnumerator FadeInRoutine()
        {
            if (m_useFadeByDistance)
            {
                // Starts from zero and switches the light on before the loop, so the fade starts
                // dark and does not begin with a flash at full intensity.
                LightComponent.SetIntensity(0.0f);
                LightComponent.enabled = true;
                float timer = 0.0f;
                while (timer < m_fadeInTime)
                {
                    timer += Time.deltaTime;
                    FadeProgress = timer / m_fadeInTime;
                    if (m_fadeCurve != null)
                    {
                        // The fade-in reads the curve forwards and the fade-out reads it backwards
                        // (1 - progress), so both directions use the same falloff shape.
                        FadeProgress = m_fadeCurve.m_value.Evaluate(FadeProgress);
                    }
                    LightComponent.SetIntensity(m_fullIntensity * FadeProgress);
                    yield return null;
                }
                // The final values are set after the loop because the last frame's timer can
                // overshoot the fade time.
                LightComponent.SetIntensity(m_fullIntensity);
                FadeProgress = 1.0f;
                routine = null;
            }
        }

        /// <summary>
        /// Fade light out over a certain time
        /// </summary>
        private System.Collections.IEnumerator FadeOutRoutine()
        {
            if (m_useFadeByDistance)
            {
                float timer = 0.0f;
                while (timer < m_fadeInTime)
                {
                    timer += Time.deltaTime;
                    FadeProgress = 1.0f - timer / m_fadeInTime;
                    if (m_fadeCurve != null)
                    {
                        FadeProgress = m_fadeCurve.m_value.Evaluate(FadeProgress);
                    }
                    LightComponent.SetIntensity(m_fullIntensity * FadeProgress);
                    yield return null;
                }
                LightComponent.SetIntensity(0.0f);
                FadeProgress = 0.0f;
                // The light is switched off only after it reaches zero; FadeOut depends on this to
                // skip the routine for a light that is already off.
                LightComponent.enabled = false;
                routine = null;
            }
        }
        #endregion Animation Development

        #region Control Methods
        private void Reset()
        {
            // Setup flicker:
            baseIntensity = LightComponent.intensity;
            m_fullIntensity = LightComponent.intensity;
            // The intensity range defaults come from the light's range: for range 10 the flicker
            // runs between 7 and 10.
            m_flickerIntensityRange.x = LightComponent.range * 0.7f;
            m_flickerIntensityRange.y = LightComponent.range;
            m_flickerColorOriginal = LightComponent.color;
            m_flickerColorBright = m_flickerColorOriginal;
            m_flickerColorDim = m_flickerColorOriginal;
        }

        private void LateUpdate()
        {
            if (m_useFlicker)
            {
                if (!gameObject.activeInHierarchy)
                {
                    LightComponent.enabled = true;
                }
                // A range of zero or less turns flicker off entirely.
                if (LightComponent.isActiveAndEnabled && LightComponent.range > 0.0f)
                {
                    if (timer < changeTime)
                    {
                        // Flicker speed is divided by 10: with speed 1 the timer moves 0.1 s per
                        // real second, so a change time of 0.25 takes 2.5 s.
                        timer += Time.deltaTime * (m_flickerSpeed / 10f);
                        float t = Mathf.Clamp01(timer / changeTime);
                        float lerp = t;
                        if (m_flickerCurve != null)
                        {
                            lerp = m_flickerCurve.m_value.Evaluate(t);
                        }
                        targetIntensity = LightComponent.intensity;

                        if (m_useFlickerIntensity)
                        {
                            // This extra lerp creates a target from the same lerp about to be passed to both these lerps.
                            targetIntensity = Mathf.Lerp(m_flickerIntensityRange.x, m_flickerIntensityRange.y, lerp);
                            // The same curve value is used to pick the target and to step toward
                            // it, so the intensity eases in twice in each cycle.
                            LightComponent.intensity = Mathf.Lerp(LightComponent.intensity, targetIntensity, lerp);
                        }
                        else
                        {
                            LightComponent.intensity = baseIntensity;
                            targetIntensity = LightComponent.intensity;
                        }

                        if (m_useFlickerLightColor)
                        {
                            targetColor = Color.Lerp(m_flickerColorDim, m_flickerColorBright, lerp);
                            LightComponent.color = Color.Lerp(LightComponent.color, targetColor, lerp);
                        }
                        else
                        {
                            LightComponent.color = m_flickerColorOriginal;
                        }
                    }
                    else
                    {
                        timer = 0;
                        // Each flicker cycle lasts a random 0 to 0.5 curve-seconds. A zero roll
                        // makes the next frame roll again, with no division by zero.
                        changeTime = Random.value * UPDATE_TIME;
                    }
                }
            }
        }

        /// <summary>
        /// Will turn the light on, and fade it in
        /// </summary>
        public void FadeIn()
        {
            if (m_useFadeByDistance)
            {
                IsVisible = true;
                // Any running fade is stopped first so that a fade in and a fade out never run
                // together on the same light.
                if (routine != null)
                {
                    StopCoroutine(routine);
                }
                routine = StartCoroutine(FadeInRoutine());
            }
        }

        /// <summary>
        /// Will turn the light off, and fade it out
        /// </summary>
        public void FadeOut()
        {
            if (m_useFadeByDistance)
            {
                IsVisible = false;
                if (routine != null)
                {
                    StopCoroutine(routine);
                }
                // A light that is already off is snapped to zero instead of fading.
                if (LightComponent.enabled == false)
                {
                    FadeProgress = 0;
                    LightComponent.SetIntensity(0);
                }
                else
                {
                    routine = StartCoroutine(FadeOutRoutine());
                }
            }
        }
        #endregion Control Methods
    }
}
