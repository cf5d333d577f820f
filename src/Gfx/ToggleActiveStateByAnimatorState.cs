/*
 * Activates its GameObject while an animator is in one of the configured state paths, driven by
 * IAnimatorStateChange callbacks. Initialize hides the object, hashes each path and remembers the
 * animator layer each path lives on, so state entries on other layers are ignored. Each
 * OnEnterState on an observed layer recomputes visibility from that one state. Timeline control
 * can force the object off until control returns.
 */
using System;
using System.Collections.Generic;
using static UnityEngine.Animator;
using Assets.Code.Rendering.MaterialPropertyBlocks;
using Assets.Code.Utils;
using UnityEngine;

namespace Assets.Code.Gfx {
    [AddComponentMenu("TalbeVik/Animation/Toggle Active State By Animator State")]
    public class ToggleActiveStateByAnimatorState : MonoBehaviour, IAnimatorStateChange {
        [SerializeField]
        [AnimatorState]
        [Tooltip("When theses states are active this object will be activated")]
        protected string[] m_ActiveStatePaths = new string[0];
        public string[] ActiveStatePaths => m_ActiveStatePaths;

        [SerializeField]
        [Tooltip("If enabled we will disable this object during these states")]
        protected bool m_Invert;

        [SerializeField]
        [Tooltip("If Timeline is controlling the animator should we disable these objects?")]
        protected bool m_DisableWhenControlledByTimeline = true;

        protected Animator m_Animator;
        protected HashSet<int> m_StateHashes;
        protected HashSet<int> m_ObservedLayers;
        protected int m_ActivatedByLayerIndex = -1;
        protected bool m_IsTimelineControlled;
        int m_ActivatedByStateHash = -1;

        /// <summary>
        /// Must run before any state callback, since OnEnterState reads the hash sets created here.
        /// </summary>
        public virtual void Initialize(Animator animator) {
            gameObject.SetActive(false);
            m_StateHashes = new HashSet<int>();
            m_ObservedLayers = new HashSet<int>();
            m_Animator = animator;
            BuildStateHashes();
        }

        public virtual void OnEnterState(AnimatorStateInfo stateInfo, int layerIndex) {
            if (m_DisableWhenControlledByTimeline && m_IsTimelineControlled) {
                return;
            }

            var fullPathHash = stateInfo.fullPathHash;
            // States entered on layers with no configured path never change visibility.
            if (!m_ObservedLayers.Contains(layerIndex)) {
                return;
            }

            // Only the entered state decides: entering an unlisted state on an observed layer
            // hides the object even if a listed state is still active on another observed layer.
            bool shouldBeActiveOnThisState = m_StateHashes.Contains(fullPathHash);

            if (m_Invert) {
                // if we are supposed to be disabled on this state, instead enable
                shouldBeActiveOnThisState = !shouldBeActiveOnThisState;
            }

            if (shouldBeActiveOnThisState) {
                // Records the layer that owns the activating state, or -1 when the object is to be
                // hidden.
                m_ActivatedByLayerIndex = AnimatorUtils.GetLayerIndexForAnimatorState(m_Animator, fullPathHash);
            } else {
                m_ActivatedByLayerIndex = -1;
            }

            var currentGameObject = gameObject.activeSelf;

            if(shouldBeActiveOnThisState && !currentGameObject) {
                // Remembers which state first turned the object on.
                m_ActivatedByStateHash = fullPathHash;
            }

            // If we activate a game object multiple times and then try to disable it, deactivate once
            if(shouldBeActiveOnThisState && currentGameObject && m_ActivatedByStateHash == fullPathHash) {
                // Re-entering that same state while shown switches the object off and straight
                // back on, so its components go through disable and enable again.
                gameObject.SetActive(false);
            }

            gameObject.SetActive(shouldBeActiveOnThisState);

            // Material overrides are reapplied only when visibility actually changed and the
            // object is active in the hierarchy, that is, on a real show.
            if (gameObject.activeInHierarchy && currentGameObject != shouldBeActiveOnThisState) {
                MaterialPropertyOverrideUtils.ApplyMaterialPropertyOverridesToRenderers(gameObject);
            }
        }

        public virtual void OnExitState(AnimatorStateInfo stateInfo, int layerIndex) {
        }

        /// <summary>
        /// The flag is stored even when m_DisableWhenControlledByTimeline is off, but it only
        /// suppresses OnEnterState when that option is on; releasing control replays the given
        /// state so visibility catches up.
        /// </summary>
        public virtual void OnTimelineControlChanged(AnimatorStateInfo stateInfo, int layerIndex, bool controlled) {
            m_IsTimelineControlled = controlled;

            if (!m_DisableWhenControlledByTimeline) {
                return;
            }

            if (controlled) {
                gameObject.SetActive(false);
            } else {
                OnEnterState(stateInfo, layerIndex);
            }
        }

        /// <summary>
        /// Each path adds its hash, and whatever layer index the lookup returns for it becomes an
        /// observed layer.
        /// </summary>
        void BuildStateHashes() {
            m_StateHashes.Clear();
            m_ObservedLayers.Clear();

            foreach (var viewablePath in m_ActiveStatePaths) {
                int hashedPath = StringToHash(viewablePath);
                m_StateHashes.Add(hashedPath);

                int requiredLayer = AnimatorUtils.GetLayerIndexForAnimatorState(m_Animator, hashedPath);
                m_ObservedLayers.Add(requiredLayer);
            }
        }
    }
}
