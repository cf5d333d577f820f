/*
 * A singleton that keeps one lighting stack per game mode and switches which one is live. Stacks
 * register under their game-mode name, and each registered stack other than Active is deactivated.
 * Entering a game mode activates the matching stack and deactivates the previous one, or
 * re-applies the top entry if that stack is already active. GetStack serves the containers'
 * pushes. Separately, BuildOutlines turns m_outlineSettings into one material copy per distance
 * band, and on each MonoUpdate, UpdateOutlines gives nearby outline objects the band material that
 * fits their distance from the main camera.
 */
using System;
using System.Collections.Generic;
using Assets.Code.Game;
using Assets.Code.Utils;
using Assets.Code.Utils.Serialization;
using UnityEngine;
using Assets.Code;

namespace Assets.Code.Rendering.Lighting
{
    public class EnvironmentEffectsMgr : SingletonMonoBehaviour<EnvironmentEffectsMgr>, IGameModeEnterStart, IEnvironmentLightingMgr
    {
        #region Inner class

        [System.Serializable]
        public class OutlineRangeSettings 
        {
            /// <summary>
            /// Upper edge of this band as a fraction of m_outlineDistance; OnValidate keeps each
            /// band's range at least 0.01 above the previous one, up to 1.
            /// </summary>
            [Range(0f, 1f)]
            public float range;
            public bool enabled = true;
            public Color color = Color.white;
            public float thickness = 3.0f;
            public float depthSensitivity = 0.12f;
        }

        [System.Serializable]
        public class OutlinePassInstance 
        {
            public OutlineRangeSettings settings;
            public Material material;

            public OutlinePassInstance(OutlineRangeSettings settings, Material material) 
            {
                this.settings = settings;
                this.material = material;
            }
        }

        public const String DEBUG_TAG = "EnvironmentEffects";
        #endregion

        #region Fields
        [SerializeField]
        private EnvironmentEffectsStackBhv m_default;

        /// <summary>
        /// Objects beyond this distance from the main camera are skipped. Distances inside it are
        /// divided by it before they are compared with band ranges.
        /// </summary>
        [SerializeField]
        private float m_outlineDistance = 200f;

        [SerializeField]
        private Material m_outlineMaterial;
        [SerializeField]
        private List<OutlineRangeSettings> m_outlineSettings = new List<OutlineRangeSettings>();

        /// <summary>
        /// Maps game-mode names to stacks case-insensitively; registering a second stack for the
        /// same mode replaces the first.
        /// </summary>
        [NonSerialized]
        private Dictionary<string, EnvironmentEffectsStackBhv> m_stackInstances = new Dictionary<string, EnvironmentEffectsStackBhv>(capacity: 8, StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Built in the same order as m_outlineSettings. It stays null when there are no settings,
        /// and UpdateOutlines then returns at once.
        /// </summary>
        private OutlinePassInstance[] m_outlineInstances;
        #endregion

        #region Properties
        public EnvironmentEffectsStackBhv Active { get; private set; }
        #endregion

        #region Callbacks

        /// <summary>
        /// Walks front to back, so a raised value is used in the next comparison: ranges 0.3, 0.2,
        /// 0.5 become 0.3, 0.31, 0.5. At the top, Clamp01 can leave two bands both at 1.
        /// </summary>
        private void OnValidate() 
        {
            int range = m_outlineSettings.Count;
            for(int i = 0; i < range; i++) 
            {
                OutlineRangeSettings rangeSettings = m_outlineSettings[i];

                if((i + 1) < range) 
                {
                    OutlineRangeSettings nextRangeSetting = m_outlineSettings[i + 1];
                    if(nextRangeSetting.range <= rangeSettings.range) 
                    {
                        nextRangeSetting.range = Mathf.Clamp01(rangeSettings.range + 0.01f);
                    }
                }
            }
        }
        #endregion
        #region TemplateMethodPattern override

        /// <summary>
        /// Only when no default stack is assigned does this search the children, including inactive
        /// ones, and make the result Active; with an assigned default, Active stays null until
        /// SetActiveStack runs.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();
            this.m_stackInstances.Clear();

            if (m_default == null)
            {
                this.m_default = this.GetComponentInChildren<EnvironmentEffectsStackBhv>(true);
                this.Active = this.m_default;
            }

            BuildOutlines();
        }

        protected override void DoShutdown()
        {
            base.DoShutdown();
            this.m_stackInstances.Clear();
            this.Active = null;
        }

        [ContextMenu("Rebuild Outlines")]
        private void BuildOutlines() 
        {
            if(m_outlineSettings.Count > 0) 
            {
                m_outlineInstances = new OutlinePassInstance[m_outlineSettings.Count];
                for(int i = 0; i < m_outlineSettings.Count; ++i) 
                {
                    OutlineRangeSettings setting = m_outlineSettings[i];

                    // Each band gets its own copy of the template, so per-band thickness, color
                    // and depth sensitivity do not change the template.
                    var newMaterial = new Material(m_outlineMaterial);
                    m_outlineInstances[i] = new OutlinePassInstance(setting, newMaterial);
                    newMaterial.SetFloat("_Thickness", setting.thickness);
                    newMaterial.SetColor("_Color", setting.color);
                    newMaterial.SetFloat("_DepthSensitivity", setting.depthSensitivity);
                }
            }
        }

        protected override void MonoUpdate() 
        {
            base.MonoUpdate();
            UpdateOutlines();
        }

        [ContextMenu("Update Outlines")]
        private void UpdateOutlines() 
        {
            if(m_outlineInstances == null || m_outlineInstances.Length == 0) 
            {
                return;
            }

            // Camera.main must find a camera tagged MainCamera, otherwise this line throws.
            Vector3 cameraPosition = Camera.main.transform.position;
            // Squared distances let far objects be skipped without a square root; a 200 limit
            // gives 40000.
            float outlineSqrDistance = Mathf.Pow(m_outlineDistance, 2.0f);
            var tmpArray = new List<Material>();
            // Any renderer material whose name starts with this name, ignoring case, counts as the
            // outline slot to replace.
            string outlineMaterialName = this.m_outlineMaterial.name;

            var instances = MonoBehaviourInstances<OutlineInstance>.Instances;
            for(int i = 0; i < instances.Count; ++i) 
            {
                MonoBehaviourInstances<OutlineInstance> outlineInstance = instances[i];
                float sqrDistance = (cameraPosition - outlineInstance.transform.position).sqrMagnitude;
                if(sqrDistance > outlineSqrDistance) 
                {
                    continue;
                }

                OutlinePassInstance setting = null;
                // Distance as a fraction of the limit: 50 units with a 200 limit gives 0.25.
                float enemyDistance = Mathf.Sqrt(sqrDistance) / this.m_outlineDistance;
                // Scanning from the last band down and overwriting means the lowest-indexed
                // enabled band that covers the distance wins. With ranges 0.3 and 0.6, a fraction
                // of 0.25 picks band 0 and 0.5 picks band 1. Beyond every enabled range nothing is
                // picked, and the renderer keeps its materials.
                for(int j = m_outlineInstances.Length - 1; j >= 0; --j) 
                {
                    if(m_outlineInstances[j].settings.enabled && enemyDistance <= m_outlineInstances[j].settings.range) 
                    {
                        setting = m_outlineInstances[j];
                    }
                }

                if(setting != null && outlineInstance.MainRenderer != null) 
                {
                    // The list is reused across objects to build each new material array; the
                    // first outline-named material is replaced in place, or the band material is
                    // appended when none exists.
                    tmpArray.Clear();
                    tmpArray.AddRange(outlineInstance.MainRenderer.sharedMaterials);
                    Material m = System.Linq.Enumerable.FirstOrDefault(tmpArray, m => m.name.StartsWith(outlineMaterialName, StringComparison.OrdinalIgnoreCase));
                    if (m == null) {
                        tmpArray.Add(setting.material);
                    } else {
                        int idx = tmpArray.IndexOf(m);
                        tmpArray[idx] = setting.material;
                    }
                    outlineInstance.MainRenderer.sharedMaterials = tmpArray.ToArray();
                }
            }
        }
        #endregion
        #region Methods

        /// <summary>
        /// Registering a mode that already has an entry overwrites it. Deactivating every stack
        /// except Active leaves at most one stack GameObject active after registration.
        /// </summary>
        public void RegisterStackInstance(EnvironmentEffectsStackBhv instance)
        {
            string gameModeString = instance.ActiveGameMode.ToString();
            this.m_stackInstances[gameModeString] = instance;
            if(instance != this.Active)
                instance.gameObject.SetActive(false);
        }

        /// <summary>
        /// Removes whatever is registered under this mode, even if another stack has since replaced
        /// this one under the same key.
        /// </summary>
        public void UnregisterStackInstance(EnvironmentEffectsStackBhv instance)
        {
            string gameModeString = instance.ActiveGameMode.ToString();
            this.m_stackInstances.Remove(gameModeString);
        }

        /// <summary>
        /// An unknown id leaves the lookup null, so the old stack is deactivated and Active becomes
        /// null. Activating the new stack's GameObject triggers its OnEnable, which re-applies its
        /// last entry.
        /// </summary>
        public void SetActiveStack(string id)
        {
            this.m_stackInstances.TryGetValue(id, out var actEnvEffectsInput);

            if(this.Active == null || actEnvEffectsInput != this.Active)
            {

                if (this.Active != null)
                    this.Active.gameObject.SetActive(false);

                this.Active = actEnvEffectsInput;

                if(this.Active != null)
                    this.Active.gameObject.SetActive(true);   
            }
            else
            {
                // The requested stack is already active, so its top entry and volume profile are
                // applied again instead.
                this.Active?.ExecuteTop();
            }
        }

        /// <summary>
        /// A null or empty id gives Active, or m_default when Active is null. Any other id is
        /// looked up case-insensitively and gives null if nothing is registered under it.
        /// </summary>
        public EnvironmentEffectsStackBhv GetStack(string id = null)
        {
            if (string.IsNullOrEmpty(id))
            {
                return this.Active != null ? this.Active : this.m_default;
            }
            else
            {
                m_stackInstances.TryGetValue(id, out EnvironmentEffectsStackBhv instance);
                return instance;
            }
        }
        /// <summary>
        /// Entering a game mode selects the stack registered under that mode's name.
        /// </summary>
        public void OnGameModeEnterStart(GameModeType enteringGameMode, bool isLoad)
        {
            this.SetActiveStack(enteringGameMode.ToString());
        }
        #endregion
    }
}
