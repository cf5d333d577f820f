/*
 * Pushes a preset's lighting data onto a lighting stack and later releases it, at a lifecycle
 * point chosen by m_executeOn. Execute looks the stack up through the manager by m_lightingStackId
 * and keeps the returned releaseable in m_effect, releasing any earlier one first, so this
 * component tracks at most one entry. Start mode releases on destroy, while OnEnable and Update
 * modes release on disable. Update mode also pushes again whenever another container is on top of
 * its stack.
 */
using System;
using System.Collections.Generic;
using Assets.Code.Game;
using Assets.Code.Utils;
using Assets.Code.Utils.Serialization;
using UnityEngine;

namespace Assets.Code.Rendering.Lighting
{
    public class EnvironmentEffectContainerBhv : MonoBehaviour, IEnvironmentEffectContainer
    {
        #region Enums

        /// <summary>
        /// Picks the Unity callback that calls Execute; the release callback follows from this
        /// choice, as described on OnDestroy.
        /// </summary>
        public enum ExecuteOnTypes
        {
            Start,
            OnEnable,
            Update
        }

        #endregion
        #region Fields

        [Header("Behaviour")]
        [SerializeField]
        private ExecuteOnTypes m_executeOn = ExecuteOnTypes.OnEnable;

        [Header("Preset")]
        [Tooltip("Drag and drop an existing Environment Lighting Container to use those settings instead")]
        [SerializeField]
        private EnvironmentLightingContainer m_override;

        [Header("Overrides")]
        [SerializeField]
        private UnityEngine.Rendering.Universal.UniversalRenderPipelineAsset m_pipelineAsset;

        [GeneratedDropDownMenu(nameof(GetLightingStackIDs))]
        [SerializeField]
        private string m_lightingStackId;

        /// <summary>
        /// Handle to the entry this component last pushed; Release pops that entry from its stack.
        /// </summary>
        private IReleaseable m_effect;
        #endregion

        #region Properties

        public string Name => this.gameObject.name;

        public EnvironmentLightingData Data => this.m_override ? this.m_override.Data : null;
        #endregion

        #region Methods

        /// <summary>
        /// Dropdown options: an empty first entry, meaning the active stack, followed by three
        /// game-mode names in the same form stacks use as keys.
        /// </summary>
        private static string[] GetLightingStackIDs()
        {
            List<string> list = new List<string>() { GameModeType.DRIVING.ToString(), GameModeType.COMBAT.ToString(), GameModeType.INN.ToString() };
            list.Insert(0, string.Empty);
            return list.ToArray();
        }
        #endregion
        #region Callbacks

        private void OnEnable()
        {
            if (this.m_executeOn == ExecuteOnTypes.OnEnable)
            {
                this.Execute();
            }
        }

        private void Start()
        {
            if (this.m_executeOn == ExecuteOnTypes.Start)
            {
                this.Execute();
            }
        }

        /// <summary>
        /// Each mode releases in the callback that pairs with where it pushed; Update mode releases
        /// on disable, as it pushes only while enabled.
        /// </summary>
        private void OnDestroy()
        {
            if (this.m_executeOn == ExecuteOnTypes.Start)
            {
                m_effect?.Release();
                m_effect = null;
            }
        }

        private void OnDisable()
        {
            if(this.m_executeOn == ExecuteOnTypes.OnEnable || this.m_executeOn == ExecuteOnTypes.Update)
            {
                m_effect?.Release();
                m_effect = null;
            }   
        }
        /// <summary>
        /// The base entry has a null container, so on the first enabled frame the top is never this
        /// component and it pushes. After that it pushes again only when another container has
        /// pushed above it.
        /// </summary>
        private void Update()
        {
            if (this.m_executeOn == ExecuteOnTypes.Update)
            {
                var stack = EnvironmentEffectsMgr.Instance.GetStack(m_lightingStackId);
                if (stack != null && stack.isActiveAndEnabled && stack.Top != null && stack.Top.Container != this)
                {
                    m_effect?.Release();
                    m_effect = null;
                    Execute();
                }
            }
        }
        #endregion

        #region Methods
        [ContextMenu("Execute")]
        public void Execute()
        {
            // Releasing first stops this component from leaving a second entry of its own; if the
            // stack lookup returns null, m_effect becomes null and nothing is pushed.
            EnvironmentEffectsMgr.CallOnInstance((EnvironmentEffectsMgr instance) => {
                m_effect?.Release();
                m_effect = instance.GetStack(this.m_lightingStackId)?.PushLightingData(this);
            });
        }

        /// <summary>
        /// Pushes onto a stack component on this same GameObject after the main installer runs,
        /// unless this container is already on top; the returned handle is not kept in m_effect, so
        /// the disable and destroy callbacks do not pop it.
        /// </summary>
        [ContextMenu("Debug Execute")]
        public void DebugExecute()
        {
            Globals.RegisterPostInstallerCallback<IMainInstaller>(() => {
                var customBhv = this.GetComponent<EnvironmentEffectsStackBhv>();
                if (customBhv != null)
                {
                    if (customBhv.Top == null || customBhv.Top.Container != this)
                    {
                        customBhv.PushLightingData(this);
                    }
                }
            });
        }
        #endregion
    }
}
