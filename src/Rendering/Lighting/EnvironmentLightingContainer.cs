/*
 * Stores reusable environment lighting settings as an asset and pushes them into Unity's global
 * render state. The ScriptableObject wrapper owns one EnvironmentLightingData, and on Awake it
 * points that data's Asset back at itself, which also names the DD fog settings after the asset.
 * Apply on the data clears every fog variant and applies the selected one, then sets the global
 * shadow, character-light and ambient colours and the skybox. All data objects share one static
 * custom skybox instance, matched by GameObject name, so switching environments reuses or hides
 * that object rather than stacking copies.
 */
namespace Assets.Code.Rendering.Lighting
{
    using Data;
    using Game;
    using RedExternal;
    using UnityEngine;
    using UnityEngine.Rendering;
    using Utils;
    using Utils.Attributes;

    /// <summary>
    /// A scriptable object designed to contain reusable effect information for environmental effect containers.
    /// </summary>
    [CreateAssetMenu(menuName = "TalbeVik/Environment Lighting")]
    public class EnvironmentLightingContainer : ScriptableObject, IEnvironmentEffectContainer
    {
        #region Fields

        [SerializeField]
        private EnvironmentLightingData m_Data = new EnvironmentLightingData();

        #endregion Fields

        #region Properties

        public string Name
        {
            get { return base.name; }
        }

        #endregion Properties

        #region Methods

        private void Awake()
        {
            // Runs when the asset loads; assigning Asset here forwards the reference and the
            // asset's name to the FogSettings.
            m_Data.Asset = this;
        }

        #endregion Methods

        /// <summary>
        /// Gets the effect data.
        /// </summary>
        public EnvironmentLightingData Data
        {
            get { return m_Data; }
        }
    }

    [System.Serializable]
    public class EnvironmentLightingData
    {
        #region Fields

        /// <summary>
        /// Shared by every EnvironmentLightingData: the custom skybox object currently in use,
        /// whichever data object found or created it. Apply and SetSkyboxActive toggle it, and its
        /// name is compared with a prefab name to decide whether it can be reused.
        /// </summary>
        private static GameObject GlobalSkyboxInstance;

        [SerializeField]
        private VolumeProfile m_PostProcessingProfile;
        /// <summary>
        /// Selects which of the three fog blocks below Apply uses and which one the inspector
        /// draws; NONE applies no fog.
        /// </summary>
        [SerializeField, Header("Fog")] private FogType m_FogType;
        [SerializeField, Conditional("m_FogType", ComparisonType.EQUALS, FogType.UNITY, DisablingType.DONT_DRAW)]
        private UnityFogLightingData m_UnityFog = new UnityFogLightingData();
        [SerializeField, Conditional("m_FogType", ComparisonType.EQUALS, FogType.LEGACY, DisablingType.DONT_DRAW)]
        private CustomFogLightingData m_LegacyFog = new CustomFogLightingData();
        [SerializeField, Conditional("m_FogType", ComparisonType.EQUALS, FogType.DD_FOG, DisablingType.DONT_DRAW)]
        private FogSettings m_DDFog = new FogSettings();

        [SerializeField, ColorUsage(false, false)]
        private Color m_ShadowColor = new Color(0.1f, 0.1f, 0.1f, 1.0f);
        [SerializeField, ColorUsage(false, false)]
        private Color m_CharacterLightColor = Color.white;
        [SerializeField]
        private bool m_SetAmbientColor;
        [SerializeField]
        private Color m_AmbientColour = Color.white;

        [SerializeField, Header("Skybox")]
        private Material m_SkyboxMaterial;
        [SerializeField]
        private GameObject m_CustomSkyboxPrefab;
        /// <summary>
        /// Skybox object this data found or instantiated; kept so a repeated Apply skips the
        /// lookup, and destroyed by Dispose.
        /// </summary>
        private GameObject m_SkyboxInstance;

        /// <summary>
        /// Reference to the ScriptableObject
        /// </summary>
        private ScriptableObject asset;
        #endregion Fields

        #region Methods

        /// <summary>
        /// Displays a string summary of an EnvironmentLightingData instance.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // For example, UNITY fog with a custom skybox and no profile yields
            // "EnvironmentLightingData: fogType=UNITY, customSkybox=True, postprocessing=False".
            return string.Format("EnvironmentLightingData: fogType={0}, ", m_FogType) + string.Format("customSkybox={0}, ", m_CustomSkyboxPrefab != null) + string.Format("postprocessing={0}", m_PostProcessingProfile != null);
        }

        /// <summary>
        /// Applies the lighting data based on the data supplied.
        /// </summary>
        /// <param name="sender"></param>
        public void Apply(GameObject sender = null)
        {
            RedDebug.Log("EnvironmentEffects", string.Format("Apply lighting data {0}", this));

            // Every fog variant is cleared before the switch so that only the selected one is
            // applied afterwards; for NONE, the Unity fog Clear leaves RenderSettings.fog off.
            m_UnityFog.Clear();
            m_LegacyFog.Clear();
            m_DDFog.Clear();

            switch (m_FogType)
            {
                case FogType.LEGACY:
                    Debug.LogWarning("Using legacy fog settings");
                    m_LegacyFog.Apply();
                    break;
                case FogType.UNITY:
                    m_UnityFog.Apply();
                    break;
                case FogType.DD_FOG:
                    m_DDFog.Apply();
                    // Unity's bool conversion treats a destroyed sender as absent, so in that case
                    // the global sender also falls back to the default Scene value.
                    if (sender)
                    {
                        DDFog.GlobalSender = sender.scene;
                    }
                    else
                    {
                        DDFog.GlobalSender = default(UnityEngine.SceneManagement.Scene);
                    }
                    break;
                case FogType.NONE:
                default:
                    break;
            }

            Shader.SetGlobalColor(ShaderProp.globalShadowColor, m_ShadowColor);
            AttackLightBhv.LightColor = m_CharacterLightColor;

            // Ambient colour is written only when this data enables it and the current game mode
            // is not ALTAR_OF_HOPE; otherwise the existing ambientSkyColor stays.
            if (m_SetAmbientColor && GameModeMgr.CurrentMode != GameModeType.ALTAR_OF_HOPE)
            {
                RenderSettings.ambientSkyColor = m_AmbientColour;
            }

            // A skybox material hides the shared custom skybox object; if a custom prefab is also
            // set, the block below may reactivate or replace it.
            if (m_SkyboxMaterial != null)
            {
                RenderSettings.skybox = m_SkyboxMaterial;
                if (GlobalSkyboxInstance != null)
                {
                    GlobalSkyboxInstance.SetActive(false);
                }
            }

            if (m_CustomSkyboxPrefab != null)
            {
                // Reuse check: the shared instance is renamed to the prefab name when it is set
                // up, so a match means this prefab is already live. For example, prefab "SkyA" is
                // instantiated as "SkyA(Clone)" and renamed "SkyA"; a later Apply with the same
                // prefab only reactivates it and returns.
                if (GlobalSkyboxInstance != null && GlobalSkyboxInstance.name.Equals(m_CustomSkyboxPrefab.name, System.StringComparison.Ordinal))
                {
                    //Data not change, skip
                    if (!GlobalSkyboxInstance.activeInHierarchy)
                    {
                        GlobalSkyboxInstance.SetActive(true);
                    }
                    return;
                }

                //Turn off shared skybox first
                if (GlobalSkyboxInstance != null)
                {
                    GlobalSkyboxInstance.SetActive(false);
                }

                //Find/Instantiate/Dontdestroy skybox
                if (m_SkyboxInstance == null)
                {
                    // A scene object already named after the prefab is reused before a new copy is
                    // instantiated.
                    m_SkyboxInstance = GameObject.Find(m_CustomSkyboxPrefab.name);
                    if (!m_SkyboxInstance)
                    {
                        m_SkyboxInstance = GameObject.Instantiate(m_CustomSkyboxPrefab);
                        // Instantiated objects land in the active scene; moving the copy into the
                        // sender's scene ties it to that scene's lifetime instead.
                        if (sender != null && sender.scene != m_SkyboxInstance.scene)
                        {
                            UnityEngine.SceneManagement.SceneManager.MoveGameObjectToScene(m_SkyboxInstance, sender.scene);
                        }
                    }
                }

                //Setup skybox
                if (m_SkyboxInstance)
                {
                    // Renaming keeps the later name comparison in the reuse check working, since
                    // Instantiate appends "(Clone)".
                    GlobalSkyboxInstance = m_SkyboxInstance;
                    GlobalSkyboxInstance.SetActive(true);
                    GlobalSkyboxInstance.name = m_CustomSkyboxPrefab.name;
                }
            }
        }

        /// <summary>
        /// Cleans up any data held by the environment lighting data object.
        /// </summary>
        public void Dispose()
        {
            // Destroys only this object's own skybox instance; the static shared reference is not
            // cleared here.
            GameObject.Destroy(m_SkyboxInstance);
        }

        /// <summary>
        /// Gets the underlying volume profile for this environment lighting data.
        /// </summary>
        /// <returns></returns>
        public VolumeProfile GetVolumeProfile()
        {
            return m_PostProcessingProfile;
        }

        /// <summary>
        /// Sets the skybox object active.
        /// </summary>
        /// <param name="active"></param>
        public void SetSkyboxActive(bool active)
        {
            // The call has an effect only when a shared custom skybox exists and the game mode is
            // DRIVING; otherwise it is ignored.
            if (GlobalSkyboxInstance == null)
            {
                return;
            }
            if (GameModeMgr.CurrentMode != GameModeType.DRIVING)
            {
                return;
            }
            GlobalSkyboxInstance.SetActive(active);
        }

        /// <summary>
        /// Copy current editor render settings
        /// </summary>
        public void CopyCurrentSettings()
        {
            //Environment
            {
                // Captures the ambient colour and skybox material from the current RenderSettings
                // into this data.
                m_AmbientColour = RenderSettings.ambientSkyColor;
                m_SkyboxMaterial = RenderSettings.skybox;

                GameObject.FindObjectOfType<Skybox>();
            }

            //Fog
            switch (m_FogType)
            {
                // Fog is copied only for the currently selected type; the other fog blocks keep
                // their stored values.
                case FogType.UNITY:
                    m_UnityFog.CopyCurrentSettings();
                    break;
                case FogType.LEGACY:
                    Debug.LogWarning("Using legacy fog settings");
                    m_LegacyFog.CopyCurrentSettings();
                    break;
                case FogType.DD_FOG:
                    m_DDFog.CopyCurrentSettings();
                    break;
                case FogType.NONE:
                default:
                    break;
            }
        }

        /// <summary>
        /// Gets the dd fog.
        /// </summary>
        /// <returns>The dd fog.</returns>
        public FogSettings FogSettings
        {
            get { return m_DDFog; }
        }

        /// <summary>
        /// The ScriptableObject we are a part of
        /// </summary>
        public ScriptableObject Asset
        {
            get
            {
                return asset;
            }
            set
            {
                asset = value;
                // The asset reference always goes to the DD fog settings, but its name is copied
                // only when the value is a live object.
                FogSettings.Asset = value;
                if(value)
                {
                    FogSettings.Name = value.name;
                }
            }
        }
        #endregion Methods

        /// <summary>
        /// Implicit bool cast for this effect data.
        /// </summary>
        /// <returns></returns>
        public static implicit operator bool(EnvironmentLightingData exists)
        {
            // Lets callers write if (data) as a null check on the reference.
            return exists != null;
        }
    }

    [System.Serializable]
    public class UnityFogLightingData
    {
        #region Fields

        [SerializeField]
        public FogMode m_FogMode = FogMode.Linear;
        [SerializeField]
        public Color m_FogColor = Color.white;
        [SerializeField, Conditional("m_FogMode", ComparisonType.NOT_EQUAL, FogMode.Linear, DisablingType.DONT_DRAW)]
        public float m_FogDensity;
        [SerializeField, Conditional("m_FogMode", ComparisonType.EQUALS, FogMode.Linear, DisablingType.DONT_DRAW)]
        public float m_FogStartDistance = 30.0f;
        [SerializeField, Conditional("m_FogMode", ComparisonType.EQUALS, FogMode.Linear, DisablingType.DONT_DRAW)]
        public float m_FogEndDistance = 400.0f;

        #endregion Fields

        #region Methods

        /// <summary>
        /// Applies this fog data to the environment.
        /// </summary>
        public void Apply()
        {
            // Writes every field regardless of mode, even though the inspector hides density for
            // Linear and start/end for other modes, so hidden values still reach RenderSettings.
            RenderSettings.fog = true;
            RenderSettings.fogMode = m_FogMode;
            RenderSettings.fogColor = m_FogColor;
            RenderSettings.fogDensity = m_FogDensity;
            RenderSettings.fogStartDistance = m_FogStartDistance;
            RenderSettings.fogEndDistance = m_FogEndDistance;
        }

        /// <summary>
        /// Clears the fog data.
        /// </summary>
        public void Clear()
        {
            // Only switches fog off; the mode, colour and distances already in RenderSettings are
            // left as they were.
            RenderSettings.fog = false;
        }

        /// <summary>
        /// Copies the current fog settings of the editor into this data object.
        /// </summary>
        public void CopyCurrentSettings()
        {
            m_FogMode = RenderSettings.fogMode;
            m_FogColor = RenderSettings.fogColor;
            m_FogDensity = RenderSettings.fogDensity;
            m_FogStartDistance = RenderSettings.fogStartDistance;
            m_FogEndDistance = RenderSettings.fogEndDistance;
        }

        #endregion Methods
    }
}
