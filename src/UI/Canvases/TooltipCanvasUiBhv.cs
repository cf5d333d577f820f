/*
 * Keeps one pooled panel GameObject per tooltip behaviour, drawn from one of four pools chosen by
 * the tooltip's exact runtime type, and lets callers place, size, fill, show and hide that panel.
 * A panel is spawned on first request by GetTooltipPanel or by a public Add method, recorded in a
 * dictionary keyed by the tooltip, and sent back to the same pool by RemoveTooltipPanel. Most
 * content setters do not apply their value at once; they hand a closure to the panel element's
 * AddPostStartCallback. Showing prefers toggling a Canvas component, cached in a second
 * dictionary, over activating the GameObject. The pools are initialised in Initialize and purged
 * on Restart and DoShutdown.
 */
using System;
using System.Collections.Generic;
using Assets.Code.Actor;
using Assets.Code.CommonLogic.Pooling;
using Assets.Code.UI.Tooltips;
using Assets.Code.Utils;
using LoadingSequencer.Src;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Code.UI.Canvases
{
    public class TooltipCanvasUiBhv : SingletonMonoBehaviour<TooltipCanvasUiBhv>
    {
        /// <summary>
        /// Z used by SetTooltipPosition, so every positioned panel sits on the same depth whatever
        /// z the caller had.
        /// </summary>
        public const float TOOLTIP_Z_POSITION = 5f;

        /// <summary>
        /// Names given back to panels on recycle. Each Add method appends " - TypeName" to the
        /// spawned name, so resetting it means a panel the pool hands out again gets a single
        /// suffix rather than a growing chain.
        /// </summary>
        private const string TOOLTIP_CLONE_NAME = "TooltipCanvasElement";
        private const string SKILL_TOOLTIP_CLONE_NAME = "SkillTooltipCanvasElement";
        private const string UPGRADE_SKILL_TOOLTIP_CLONE_NAME = "UpgradeSkillTooltipCanvasElement";
        private const string REWARD_LINKED_TOOLTIP_CLONE_NAME = "RewardLinkedTooltipCanvasElement";

        /// <summary>
        /// Pairs a pool with the parent transform its spawned panels are placed under; Serializable
        /// so both can be set in the inspector.
        /// </summary>
        [Serializable]
        public class TooltipContainer
        {
            [Tooltip("The object pool for this tooltip type.")]
            public GameObjectPoolBhv m_pool;

            [Tooltip("Where all the in-use tooltip instances of this type live.")]
            public Transform m_containerTransform;
        }

        /// <summary>
        /// One container per tooltip kind: default, skill, upgrade skill and reward linked. The
        /// same four appear in every pool loop below.
        /// </summary>
        [SerializeField]
        private TooltipContainer m_tooltipContainer;

        [SerializeField]
        private TooltipContainer m_skillTooltipContainer;

        [SerializeField]
        private TooltipContainer m_upgradeSkillTooltipContainer;

        [SerializeField]
        private TooltipContainer m_rewardLinkedTooltipContainer;

        /// <summary>
        /// Each pool is initialised here, before any Spawn in the Add methods can run.
        /// </summary>
        [RunInMainThread]
        protected override void Initialize()
        {
            base.Initialize();

            m_tooltipContainer.m_pool.Init();
            m_skillTooltipContainer.m_pool.Init();
            m_upgradeSkillTooltipContainer.m_pool.Init();
            m_rewardLinkedTooltipContainer.m_pool.Init();
        }

        [ExperimentalPlaymodeRestart]
        public void Restart()
        {
            m_tooltipContainer.m_pool.Purge();
            m_skillTooltipContainer.m_pool.Purge();
            m_upgradeSkillTooltipContainer.m_pool.Purge();
            m_rewardLinkedTooltipContainer.m_pool.Purge();
        }

        protected override void DoShutdown()
        {
            m_tooltipContainer.m_pool.Purge();
            m_skillTooltipContainer.m_pool.Purge();
            m_upgradeSkillTooltipContainer.m_pool.Purge();
            m_rewardLinkedTooltipContainer.m_pool.Purge();
        }

        /// <summary>
        /// Tooltip to panel. A key is present only between an Add and RemoveTooltipPanel;
        /// Dictionary.Add throws if the same tooltip is added twice.
        /// </summary>
        private Dictionary<TooltipUiBhv, GameObject> m_tooltipInstanceDict = new Dictionary<TooltipUiBhv, GameObject>();

        /// <summary>
        /// Filled only by SetTooltipActive, the first time it finds a Canvas on a tooltip's panel.
        /// HideActiveTooltipPanels walks it and RemoveTooltipPanel drops the entry.
        /// </summary>
        private readonly Dictionary<TooltipUiBhv, Canvas> m_tooltipCanvasesDict = new Dictionary<TooltipUiBhv, Canvas>();

        /// <summary>
        /// Unlike the getters below, this check never spawns a panel.
        /// </summary>
        public bool HasTooltipPanel(TooltipUiBhv tooltipBhv)
        {
            return m_tooltipInstanceDict.ContainsKey(tooltipBhv);
        }

        private GameObject GetTooltipPanel(TooltipUiBhv tooltipBhv)
        {
            // A tooltip that is not registered gets a panel from the pool matching its type here.
            // So every getter below returns a panel rather than failing the lookup.
            if (!m_tooltipInstanceDict.ContainsKey(tooltipBhv))
            {
                // Exact type comparison, not "is", so a subclass of SkillTooltipBhv or another
                // listed type falls through to the default pool. RemoveTooltipPanel uses the same
                // order and tests, which keeps each panel going back to the pool it came from.
                if (tooltipBhv.GetType() == typeof(RewardLinkedTooltipBhv))
                {
                    AddRewardLinkedTooltipPanel(tooltipBhv);
                }
                else if (tooltipBhv.GetType() == typeof(UpgradeSkillTooltipBhv))
                {
                    AddUpgradeSkillTooltipPanel(tooltipBhv);
                }
                else if (tooltipBhv.GetType() == typeof(SkillTooltipBhv))
                {
                    AddSkillTooltipPanel(tooltipBhv);
                }
                else
                {
                    AddTooltipPanel(tooltipBhv);
                }
            }
            
            return m_tooltipInstanceDict[tooltipBhv];
        }

        private RectTransform GetTooltipTransform(TooltipUiBhv tooltipBhv)
        {
            // Explicit cast: if the pooled prefab's root had a plain Transform this throws
            // InvalidCastException.
            return (RectTransform) GetTooltipPanel(tooltipBhv).transform;
        }

        public Vector3 GetTooltipPosition(TooltipUiBhv tooltip)
        {
            return GetTooltipTransform(tooltip).position;
        }

        private T GetTooltipCanvasElementBhv<T>(TooltipUiBhv tooltipBhv) where T : TooltipCanvasElementBhv
        {
            return GetTooltipPanel(tooltipBhv).GetComponent<T>();
        }

        public bool IsTooltipActive(TooltipUiBhv tooltipBhv)
        {
            // Calling this on an unregistered tooltip spawns a panel for it as a side effect.
            var tooltipTransform = GetTooltipPanel(tooltipBhv);
            var canvas = tooltipTransform.GetComponent<Canvas>();

            // Default-pool panels always get a Canvas in AddTooltipPanel, so for them only
            // canvas.enabled counts, even if the GameObject is active.
            return canvas != null ? canvas.enabled : tooltipTransform.activeInHierarchy;
        }

        public Vector2 GetTooltipWorldDimensions(TooltipUiBhv tooltipBhv)
        {
            var rectTransform = GetTooltipTransform(tooltipBhv);
            var corners = new Vector3[4];
            // Unity fills the corners in order bottom-left, top-left, top-right, bottom-right.
            rectTransform.GetWorldCorners(corners);

            var bottomLeft = corners[0];

            var topLeft = corners[1];
            var bottomRight = corners[3];

            // Example: corners (10,20), (10,70), (210,70), (210,20) give width 210 − 10 = 200 and
            // height 70 − 20 = 50. Axis differences like these match the panel's size only while
            // it is not rotated.
            var width = bottomRight.x - bottomLeft.x;
            var height = topLeft.y - bottomLeft.y;

            var dimensions = new Vector2(width, height);
            return dimensions;
        }

        /// <summary>
        /// Default panels are made to carry a Canvas so that SetTooltipActive shows and hides them
        /// by toggling that component; the GameObject's active state is left as the pool returns
        /// it.
        /// </summary>
        public void AddTooltipPanel(TooltipUiBhv tooltipBhv)
        {
            var goInstance = m_tooltipContainer.m_pool.Spawn(m_tooltipContainer.m_containerTransform); 
            goInstance.name = goInstance.name + " - " + tooltipBhv.GetType().Name; ;

            var canvasComp = goInstance.GetComponent<Canvas>();
            if (canvasComp == null)
            {
                canvasComp = goInstance.AddComponent<Canvas>();
            }

            // Starts hidden; it stays so until SetTooltipActive(tooltip, true) enables the canvas.
            canvasComp.enabled = false;

            m_tooltipInstanceDict.Add(tooltipBhv, goInstance);
        }

        public void SetTooltipMaxWidth(TooltipUiBhv tooltipBhv, float maxWidth)
        {
            var elementBhv = GetTooltipCanvasElementBhv<TooltipCanvasElementBhv>(tooltipBhv);

            // The width is captured in a closure and passed to the element's AddPostStartCallback
            // instead of being set here.
            elementBhv.AddPostStartCallback(() => { elementBhv.SetMaxWidth(maxWidth); });
        }

        public void SetTooltipForcedWidth(TooltipUiBhv tooltipBhv, float forcedWidth)
        {
            var elementBhv = GetTooltipCanvasElementBhv<TooltipCanvasElementBhv>(tooltipBhv);

            elementBhv.AddPostStartCallback(() => { elementBhv.SetForceWidth(forcedWidth); });
        }

        public void SetTooltipPosition(TooltipUiBhv tooltipBhv, Vector2 position)
        {
            GetTooltipTransform(tooltipBhv).position = new Vector3(position.x, position.y, TOOLTIP_Z_POSITION);
        }

        public void SetTooltipPivot(TooltipUiBhv tooltipBhv, Vector2 pivot)
        {
            GetTooltipTransform(tooltipBhv).pivot = pivot;
        }

        /// <summary>
        /// Unlike the neighbouring setters, the text is applied at once rather than through a
        /// post-start callback.
        /// </summary>
        public void SetTooltipText(TooltipUiBhv tooltipBhv, string text)
        {
            var elementBhv = GetTooltipCanvasElementBhv<TooltipCanvasElementBhv>(tooltipBhv);
            elementBhv.SetText(text);
        }

        /// <summary>
        /// Returns early without spawning, so refreshing the text of a tooltip that holds no panel
        /// does nothing. The layout is rebuilt and repositioned only when the element's UpdateText
        /// returns true.
        /// </summary>
        public void UpdateText(TooltipUiBhv tooltipBhv)
        {
            // Only if this is in use.
            if (!HasTooltipPanel(tooltipBhv))
            {
                return;
            }

            var elementBhv = GetTooltipCanvasElementBhv<TooltipCanvasElementBhv>(tooltipBhv);

            if (elementBhv.UpdateText())
            {
                RebuildTooltipLayoutAndUpdatePosition(tooltipBhv);
            }
        }

        public void SetTooltipActive(TooltipUiBhv tooltipBhv, bool active)
        {
            // Text is refreshed before the panel is shown, so any layout rebuild uses the current
            // text.
            if (active)
            {
                UpdateText(tooltipBhv);
            }

            // Activate the panel.
            if (m_tooltipInstanceDict.TryGetValue(tooltipBhv, out var goInstance))
            {
                // The GameObject is only ever switched on here; hiding a panel that has a Canvas
                // leaves its GameObject active and disables the canvas below.
                if (active && !goInstance.activeSelf)
                {
                    goInstance.SetActive(true);
                }
            }
            else
            {
                // Unlike the getters, this method does not spawn a panel for an unregistered
                // tooltip.
                Debug.LogError($"{tooltipBhv.GetType().Name} not registered.", gameObject);
                return;
            }

            // If the panel has a canvas toggle it.
            if (m_tooltipCanvasesDict.TryGetValue(tooltipBhv, out var canvas))
            {
                // Cached canvas from an earlier call: toggle it and stop.
                canvas.enabled = active;
                return;
            }

            var canvasComp = goInstance.GetComponent<Canvas>();
            if (canvasComp != null)
            {
                canvasComp.enabled = active;
                // First time a Canvas is found: toggle it and cache it so later calls skip
                // GetComponent.
                m_tooltipCanvasesDict.Add(tooltipBhv, canvasComp);
                return;
            }

            // Otherwise, toggle the whole thing.
            goInstance.SetActive(active);
        }

        public void RemoveTooltipPanel(TooltipUiBhv tooltipBhv)
        {
            if (m_tooltipInstanceDict.TryGetValue(tooltipBhv, out var goInstance))
            {
                // The entry is removed before recycling, so HasTooltipPanel turns false and the
                // next getter call spawns a fresh panel.
                m_tooltipInstanceDict.Remove(tooltipBhv);
                if (tooltipBhv.GetType() == typeof(RewardLinkedTooltipBhv))
                {
                    m_rewardLinkedTooltipContainer.m_pool.Recycle(goInstance);
                    goInstance.name = REWARD_LINKED_TOOLTIP_CLONE_NAME;
                }
                else if (tooltipBhv.GetType() == typeof(UpgradeSkillTooltipBhv))
                {
                    m_upgradeSkillTooltipContainer.m_pool.Recycle(goInstance);
                    goInstance.name = UPGRADE_SKILL_TOOLTIP_CLONE_NAME;
                }
                else if (tooltipBhv.GetType() == typeof(SkillTooltipBhv))
                {
                    m_skillTooltipContainer.m_pool.Recycle(goInstance);
                    goInstance.name = SKILL_TOOLTIP_CLONE_NAME;
                }
                else
                {
                    m_tooltipContainer.m_pool.Recycle(goInstance);
                    goInstance.name = TOOLTIP_CLONE_NAME;
                }
            }
            else
            {
                Debug.LogError($"Tried removing non-existent {tooltipBhv.GetType().Name}.", gameObject);
            }

            // Dropped whether or not a panel was found, so HideActiveTooltipPanels never touches
            // the canvas of a panel that is back in a pool.
            if (m_tooltipCanvasesDict.TryGetValue(tooltipBhv, out var canvas))
            {
                m_tooltipCanvasesDict.Remove(tooltipBhv);
            }
        }

        public void AddSkillTooltipPanel(TooltipUiBhv tooltipBhv)
        {
            // Spawned inactive and with no Canvas added, unlike AddTooltipPanel, so
            // SetTooltipActive shows it by activating the GameObject.
            var goInstance = m_skillTooltipContainer.m_pool.Spawn(m_skillTooltipContainer.m_containerTransform);
            goInstance.SetActive(false);
            goInstance.name = goInstance.name + " - " + tooltipBhv.GetType().Name;

            m_tooltipInstanceDict.Add(tooltipBhv, goInstance);
        }

        public void AddUpgradeSkillTooltipPanel(TooltipUiBhv tooltipBhv)
        {
            var goInstance = m_upgradeSkillTooltipContainer.m_pool.Spawn(m_upgradeSkillTooltipContainer.m_containerTransform);
            goInstance.SetActive(false);
            goInstance.name = goInstance.name + " - " + tooltipBhv.GetType().Name;

            m_tooltipInstanceDict.Add(tooltipBhv, goInstance);
        }

        public void SetUpgradeObjectsActive(TooltipUiBhv tooltipBhv, bool active)
        {
            // The tooltip's panel must come from the upgrade skill pool; otherwise GetComponent
            // returns null and the call on elementBhv throws.
            var elementBhv = GetTooltipCanvasElementBhv<UpgradeSkillTooltipCanvasElementBhv>(tooltipBhv);

            elementBhv.AddPostStartCallback(() => { elementBhv.SetUpgradeObjectsActive(active); });
        }

        public void SetSkillTooltipText(TooltipUiBhv tooltipBhv, string text)
        {
            var elementBhv = GetTooltipCanvasElementBhv<SkillTooltipCanvasElementBhv>(tooltipBhv);

            elementBhv.AddPostStartCallback(() => { elementBhv.SkillText = text; });
        }

        public void SetSkillTooltipDataSkill(TooltipUiBhv tooltipBhv, ActorDataSkill skill, uint actorGuid = 0)
        {
            var elementBhv = GetTooltipCanvasElementBhv<SkillTooltipCanvasElementBhv>(tooltipBhv);

            elementBhv.AddPostStartCallback(() => { elementBhv.SetSkill(skill, actorGuid); });
        }

        public void SetSkillTooltipUpgradeDataSkill(TooltipUiBhv tooltipBhv, ActorDataSkill skill, uint actorGuid)
        {
            var elementBhv = GetTooltipCanvasElementBhv<UpgradeSkillTooltipCanvasElementBhv>(tooltipBhv);

            elementBhv.AddPostStartCallback(() => { elementBhv.SetUpgradeSkill(skill, actorGuid); });
        }

        public void SetSkillTooltipUpgradeText(TooltipUiBhv tooltipBhv, string text)
        {
            var elementBhv = GetTooltipCanvasElementBhv<UpgradeSkillTooltipCanvasElementBhv>(tooltipBhv);

            elementBhv.AddPostStartCallback(() => { elementBhv.UpgradeSkillText = text; });
        }

        public void SetSkillTooltipUpgradeExpandable(TooltipUiBhv tooltipBhv, bool expandable)
        {
            var elementBhv = GetTooltipCanvasElementBhv<UpgradeSkillTooltipCanvasElementBhv>(tooltipBhv);

            elementBhv.AddPostStartCallback(() => { elementBhv.Expandable = expandable; });
        }

        /// <summary>
        /// Reads the element's current value directly, while the setter above hands its value to
        /// AddPostStartCallback rather than setting it at once.
        /// </summary>
        public bool GetSkillTooltipUpgradeExpandable(TooltipUiBhv tooltipBhv)
        {
            var elementBhv = GetTooltipCanvasElementBhv<UpgradeSkillTooltipCanvasElementBhv>(tooltipBhv);

            return elementBhv.Expandable;
        }

        /// <summary>
        /// When a new HUD is opened and another HUD is re-enabled, this can cause
        /// unwanted tooltip popups pointing at nothing, if the mouse is off screen.
        /// Call this function after initializing the HUD to fix. See GM-11219.
        /// </summary>
        public void HideActiveTooltipPanels()
        {
            // Disables only canvases cached by SetTooltipActive; panels shown by activating their
            // GameObject are not affected.
            foreach (var kvp in m_tooltipCanvasesDict)
            {
                kvp.Value.enabled = false;
            }
        }

        public void RebuildTooltipLayoutAndUpdatePosition(TooltipUiBhv tooltipBhv)
        {
            // Spawns a panel if the tooltip has none, as every GetTooltipPanel caller does.
            var panelTransform = GetTooltipTransform(tooltipBhv);
            if (tooltipBhv != null && panelTransform != null)
            {
                // The content fitter is refreshed first so the panel's size matches its current
                // content before the tooltip recomputes where it should be shown.
                UiUtils.RefreshContentFitter(panelTransform);

                tooltipBhv.UpdateDisplayPosition();
            }
        }

        public void AddRewardLinkedTooltipPanel(TooltipUiBhv tooltipBhv)
        {
            // Same steps as AddSkillTooltipPanel, using the reward-linked pool.
            var goInstance = m_rewardLinkedTooltipContainer.m_pool.Spawn(m_rewardLinkedTooltipContainer.m_containerTransform);
            goInstance.SetActive(false);
            goInstance.name = goInstance.name + " - " + tooltipBhv.GetType().Name;

            m_tooltipInstanceDict.Add(tooltipBhv, goInstance);
        }

        public void SetRewardLinkedSkillTooltipActive(TooltipUiBhv tooltipBhv, bool active)
        {
            // Needs a RewardLinkedTooltipBhv, whose panel comes from the reward-linked pool and
            // carries this element; any other tooltip yields null from GetComponent.
            var elementBhv = GetTooltipCanvasElementBhv<RewardLinkedTooltipCanvasElement>(tooltipBhv);

            elementBhv.AddPostStartCallback(() => { elementBhv.SetSkillTooltipActive(active); });
        }

        public void SetRewardLinkedTextRewardTooltipActive(TooltipUiBhv tooltipBhv, bool active)
        {
            var elementBhv = GetTooltipCanvasElementBhv<RewardLinkedTooltipCanvasElement>(tooltipBhv);

            elementBhv.AddPostStartCallback(() => { elementBhv.SetTextRewardTooltipActive(active); });
        }

        public void SetRewardLinkedTextRewardTooltip(TooltipUiBhv tooltipBhv, string text)
        {
            var elementBhv = GetTooltipCanvasElementBhv<RewardLinkedTooltipCanvasElement>(tooltipBhv);

            elementBhv.AddPostStartCallback(() => { elementBhv.RewardText = text; });
        }

        public void SetRewardLinkedSkillTooltipTitleText(TooltipUiBhv tooltipBhv, string text)
        {
            var elementBhv = GetTooltipCanvasElementBhv<RewardLinkedTooltipCanvasElement>(tooltipBhv);

            elementBhv.AddPostStartCallback(() => { elementBhv.SkillRewardTitle = text; });
        }

        public void SetRewardLinkedTooltipAnchor(TooltipUiBhv tooltipBhv, TextAnchor anchor)
        {
            var elementBhv = GetTooltipCanvasElementBhv<RewardLinkedTooltipCanvasElement>(tooltipBhv);

            elementBhv.AddPostStartCallback(() => { elementBhv.SetLayoutContainerAlignment(anchor); });
        }
    }
}
