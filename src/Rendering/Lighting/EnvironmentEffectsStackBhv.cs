/*
 * A stack of lighting entries in which the last entry's data is the one applied to this
 * GameObject. Awake puts a base entry with a null container and fresh data at the bottom.
 * PushLightingData appends an entry, applies it, sets the volume profile and returns a releaseable
 * that later pops that container's entry. m_NextIndex is the index Top reports; it follows pushes
 * and pops. Registration with the manager and the re-apply in OnEnable both wait for the main
 * installer callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Assets.Code.Game;
using Assets.Code.Utils;
using Assets.Code.Utils.Serialization;
using RedExternal;
using UnityEngine;
using UnityEngine.Rendering;

namespace Assets.Code.Rendering.Lighting
{
    public class EnvironmentEffectsStackBhv : MonoBehaviour
    {
        #region Fields

        /// <summary>
        /// This mode's name is the key the manager registers this stack under.
        /// </summary>
        [SerializeField]
        private SelectionGameModeType m_ActiveGameMode = new SelectionGameModeType(GameModeType.UNDETERMINED);

        private EnvironmentLightingData m_BaseLightingData;

        /// <summary>
        /// Updated on push, on the OnEnable re-apply, and when a pop removes the last entry.
        /// </summary>
        private ContainerDataPair m_CurrentData;

        private List<ContainerDataPair> m_LightingStack = new List<ContainerDataPair>(capacity: 5);

        /// <summary>
        /// Starts at 0, which is the base entry, before anything is pushed.
        /// </summary>
        private int m_NextIndex;

        [SerializeField]
        private IEnvironmentEffectContainer m_DefaultData;

        [SerializeField]
        private Volume m_Volume;

        /// <summary>
        /// Used when the applied data returns no volume profile.
        /// </summary>
        [SerializeField]
        private VolumeProfile m_DefaultProfile;
        #endregion


        #region Properties

        public GameModeType ActiveGameMode => m_ActiveGameMode.GetSelection();

        public ContainerDataPair Top => m_NextIndex >= 0 && m_NextIndex < m_LightingStack.Count ? m_LightingStack[m_NextIndex] : null;

        #endregion
        #region Callbacks

        /// <summary>
        /// Disabling here keeps OnEnable from running until the callback registers the stack and
        /// enables it again. The myGO check skips registration if the object was destroyed before
        /// the callback.
        /// </summary>
        private void Awake()
        {
            this.m_BaseLightingData = new EnvironmentLightingData();
            this.m_CurrentData = new ContainerDataPair(null, this.m_BaseLightingData);
            m_LightingStack.Add(m_CurrentData);

            var myGO = this.gameObject;
            this.enabled = false;
            Globals.RegisterPostInstallerCallback<IMainInstaller>(() => {
                if (myGO == null)
                    return;
                EnvironmentEffectsMgr.Instance.RegisterStackInstance(this);
                this.enabled = true;
            });
        }

        private void OnEnable()
        {
            // Resets the top index to the last entry and applies that entry, so a stack
            // reactivated by the manager shows what is on top.
            Globals.RegisterPostInstallerCallback<IMainInstaller>(() => {
                this.m_CurrentData = this.m_LightingStack.LastOrDefault();
                if (this.m_CurrentData != null)
                {
                    this.m_NextIndex = this.m_LightingStack.Count - 1;
                    this.m_CurrentData.Data.Apply(this.gameObject);
                }
            });
        }

        private void OnDestroy()
        {
            if (EnvironmentEffectsMgr.HasInstance())
            {
                EnvironmentEffectsMgr.Instance.UnregisterStackInstance(this);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// A container that is already on the stack gets another entry; each pop later removes that
        /// container's latest entry.
        /// </summary>
        public IReleaseable PushLightingData(IEnvironmentEffectContainer container)
        {
            var result = new EnvironmentLightReleaseable(this, container);
            this.m_CurrentData = new ContainerDataPair(container, container.Data);
            // Set before Add, so it equals the new entry's index: with only the base entry, Count
            // is 1 and the new entry sits at index 1.
            this.m_NextIndex = this.m_LightingStack.Count;
            this.m_LightingStack.Add(this.m_CurrentData);
            // container.Data must not be null, because it is applied here and read again below.
            container.Data.Apply(this.gameObject);

            // Compute volume profile
            if (this.m_Volume != null)
            {
                var profile = container.Data.GetVolumeProfile();
                if (profile == null)
                    profile = this.m_DefaultProfile;
                this.m_Volume.profile = profile;
            }

            RedDebug.Log(EnvironmentEffectsMgr.DEBUG_TAG, $"Pushed lighting data {container.Name}", this);
            return result;
        }

        public void PopLightingData(IEnvironmentEffectContainer container)
        {
            // When no entry matches the container, nothing happens.
            int idx = this.m_LightingStack.FindLastIndex(x => x.Container == container);
            if (idx > -1)
            {
                // Data still held by another entry (the same container pushed again, or another
                // container with the same preset) keeps its skybox until its last entry goes.
                if (this.m_LightingStack.Count(x => x.Data == this.m_LightingStack[idx].Data) == 1)
                {
                    this.m_LightingStack[idx].Data.Dispose();
                }
                this.m_LightingStack.RemoveAt(idx);
                // Keeps the index on the same entry after the removal: with entries 0 to 3 and
                // index 3, removing entry 1 leaves the old top at index 2.
                if (idx <= this.m_NextIndex)
                {
                    this.m_NextIndex--;

                }
                RedDebug.Log(EnvironmentEffectsMgr.DEBUG_TAG, $"Popped lighting data {container.Name}", this);

                // idx equals the new Count only when the removed entry was last. For base, A and
                // B, popping B applies A, while popping A applies nothing.
                if (idx == this.m_LightingStack.Count)
                {
                    this.m_LightingStack[this.m_NextIndex].Data.Apply(this.gameObject);
                    this.m_CurrentData = this.m_LightingStack[this.m_NextIndex];
                }
            }

        }

        /// <summary>
        /// Refuses to pop when only one entry remains, so this path never removes the base entry.
        /// </summary>
        public void PopTopLightingData()
        {
            if (this.m_LightingStack.Count > 1)
            {
                this.PopLightingData(this.m_LightingStack[this.m_LightingStack.Count - 1].Container);
            }
            else
            {
                Debug.LogError("Cannot pop more lighting data. We are currently at the base lighting data.");
            }
        }

        [ContextMenu("Execute Top")]
        public void ExecuteTop()
        {
            if (this.m_LightingStack.Count > 0)
            {
                var data = this.m_LightingStack.LastOrDefault();
                data.Data.Apply(this.gameObject);

                // Compute volume profile
                if (this.m_Volume != null) {
                    var profile = data.Data.GetVolumeProfile();
                    if (profile == null)
                        profile = this.m_DefaultProfile;
                    this.m_Volume.profile = profile;
                }
            }
        }

        /// <summary>
        /// Returns the live list without copying it, so callers see later pushes and pops.
        /// </summary>
        public IReadOnlyList<ContainerDataPair> GetLightingStack()
        {
            return this.m_LightingStack;
        }

        [ContextMenu("Debug Log Stack")]
        public void DebugLogLightingStack()
        {
            var sb = new StringBuilder();
            sb.AppendLine("Lighting Stack");
            for(int i = 0; i < this.m_LightingStack.Count; i++)
            {
                sb.Append('\t').Append('[').Append(i).Append(']').Append('\t').AppendLine(this.m_LightingStack[i].ToString());
            }
            Debug.Log(sb.ToString());
        }

        #endregion

        #region Types

        /// <summary>
        /// The base entry has a null Container, so ToString prints an empty name for it.
        /// </summary>
        public class ContainerDataPair {
            public IEnvironmentEffectContainer Container { get; private set; }
            public EnvironmentLightingData Data { get; private set; }

            public ContainerDataPair(IEnvironmentEffectContainer container, EnvironmentLightingData data) {
                this.Container = container;
                this.Data = data;
            }

            public override string ToString() {
                return $"Container: name={Container?.Name}";
            }
        }
        #endregion
    }
}
