/*
 * Shows one map node on the minimap as two stacked UI objects, the node icon and an unknown-node
 * placeholder, which cross-fade through one lerped alpha. The constructor builds both objects at
 * the given position, plus a doom marker for doom nodes. The owner must call Update each frame: it
 * advances the color and alpha lerps, moves raycasts and tooltips to whichever object is visible,
 * and notices when the node instance finishes generating. Reveal sets the revealed flag and tells
 * listeners once; the fade starts then or later through PlayRevealAnimation.
 */
using Assets.Code.Library;
using Assets.Code.Map.Generation;
using Assets.Code.Map.Generation.Biome;
using Assets.Code.Math;
using Assets.Code.UI;
using Assets.Code.UI.Tooltips;
using Assets.Code.Utils;
using FMODUnity;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Code.Map.Minimap
{
    public class MinimapIcon
    {
        /// <summary>
        /// LinkToIncomingIcon keeps these two lists symmetric: adding B as an incoming icon of A
        /// also adds A as an outgoing icon of B.
        /// </summary>
        private List<MinimapIcon> m_incomingIcons = new List<MinimapIcon>();
        private List<MinimapIcon> m_outgoingIcons = new List<MinimapIcon>();

        /// <summary>
        /// Reveal dispatches to these listeners only on its first effective call, and nothing sets
        /// the flag back, so each listener gets at most one event from this icon.
        /// </summary>
        private EventDispatcher<bool> m_revealedListeners = new EventDispatcher<bool>();
        /// <summary>
        /// This is the logical reveal flag, set as soon as Reveal runs. The visible fade in
        /// m_revealedAlpha can lag behind it, or not start at all in WAIT_FOR_ANIMATION_CALL mode.
        /// </summary>
        private bool m_revealed;

        /// <summary>
        /// Holds the enum's default value until SetAsChosen or SetAsUnchosen runs.
        /// </summary>
        private MinimapState m_state;
        private MinimapMgrBhv m_minimapRef;

        // has generation occurred
        private bool m_nodeInstGenerated;

        private NodeType m_type;
        private NodeInstance m_nodeInst;
        private Vector2 m_pos;

        /// <summary>
        /// Only the RGB of this lerp shows. Update replaces its alpha every frame with the reveal
        /// alpha.
        /// </summary>
        private LerpedValue<Color> m_color;
        /// <summary>
        /// 0 shows only the placeholder and 1 shows only the node icon. Update treats any value
        /// above 0.5 as revealed for input and tooltips.
        /// </summary>
        private LerpedValue<float> m_revealedAlpha;
        private GameObject m_iconObj;
        private GameObject m_unknownObj;
        /// <summary>
        /// Created in OnGenerate only when the node has loot rewards, so it can be null.
        /// </summary>
        private GameObject m_candleObj;
        /// <summary>
        /// Created in the constructor only for doom nodes, otherwise null.
        /// </summary>
        private GameObject m_doomObj;

        private Image m_iconImage;
        private Image m_iconBaseImage;
        private LocalizedTextTooltipBhv m_iconTooltip;
        private Image m_unknownImage;
        private Image m_unknownBaseImage;
        private LocalizedTextTooltipBhv m_unknownTooltip;

        /// <summary>
        /// Chooses how Reveal starts the fade: jump to full alpha, animate with the reveal effect,
        /// or change nothing until PlayRevealAnimation is called.
        /// </summary>
        public enum RevealMode
        {
            IMMEDIATE_NO_ANIM,
            IMMEDIATE_WITH_ANIM,
            WAIT_FOR_ANIMATION_CALL
        }

        public MinimapIcon(MinimapMgrBhv minimapRef, NodeInstance nodeInstance, Vector2 position, bool isDoomNode)
        {
            this.m_minimapRef = minimapRef;
            this.m_type = nodeInstance.NodeType;
            this.m_pos = position;
            this.m_nodeInst = nodeInstance;
            m_nodeInstGenerated = false;

            // Create obj
            this.m_iconObj = minimapRef.CreateNodeIcon(this.m_type);
            // Every object of this icon uses this same local position, and SetYPosition keeps them
            // in step.
            this.m_iconObj.transform.localPosition = position.ToXY0();

            // Set background image
            this.m_iconBaseImage = this.m_iconObj.GetComponent<Image>();
            this.m_iconBaseImage.sprite = minimapRef.GetNodeMinimapBackground(this.m_type);
            this.m_iconBaseImage.color = minimapRef.GetNodeMinimapBackgroundColor(this.m_type);

            // Set icon image
            this.m_iconImage = this.m_iconObj.transform.GetChild(0).gameObject.GetComponent<Image>();
            this.m_iconImage.sprite = MapMgrBhv.Instance.GetNodeIcon(this.m_type);
            this.m_iconImage.color = m_minimapRef.GetUpcomingColor();

            // Set tooltip
            this.m_iconTooltip = this.m_iconObj.GetComponent<LocalizedTextTooltipBhv>();

            // Start and end are both the upcoming color, so nothing animates until SetAsChosen or
            // SetAsUnchosen sets a new target.
            this.m_color = new LerpedValue<Color>(m_minimapRef.GetUpcomingColor(), m_minimapRef.GetUpcomingColor(),
                m_minimapRef.GetColorChangeTime());

            //Doom object creation
            if (isDoomNode)
            {
                this.m_doomObj = minimapRef.CreateDoomIcon();
                this.m_doomObj.transform.localPosition = position.ToXY0();
            }

            // Create unknown set
            this.m_revealedAlpha = new LerpedValue<float>(0.0f, 0.0f, m_minimapRef.GetColorChangeTime());

            this.m_unknownObj = minimapRef.CreateUnknownNodeIcon();
            this.m_unknownObj.transform.localPosition = position.ToXY0();
            this.m_unknownObj.SetAlpha(this.m_revealedAlpha.GetValue());

            this.m_unknownBaseImage = this.m_unknownObj.GetComponent<Image>();
            this.m_unknownImage = this.m_unknownObj.transform.GetChild(0).GetComponent<Image>();
            this.m_unknownTooltip = this.m_unknownObj.GetComponent<LocalizedTextTooltipBhv>();
            
            // With the reveal-all editor preference on, the icon starts fully revealed. This must
            // run after m_revealedAlpha exists, because Reveal resets it.
            if (TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.MINIMAP_REVEAL_ALL))
            {
                this.Reveal(RevealMode.IMMEDIATE_NO_ANIM);
            }
        }

        #region
        public TooltipUiBhv Tooltip { get; set; }

        /// <summary>
        /// Grid neighbours are set from outside through the setters below. They stay null when
        /// unset, for example at an edge.
        /// </summary>
        public MinimapIcon NextRowIcon { get; private set; }
        public MinimapIcon PrevRowIcon { get; private set; }
        public void SetNextRowLink(MinimapIcon next) => NextRowIcon = next;
        public void SetPrevRowLink(MinimapIcon prev) => PrevRowIcon = prev;

        public MinimapIcon NextColIcon { get; private set; }
        public MinimapIcon PrevColIcon { get; private set; }
        public void SetNextColLink(MinimapIcon next) => NextColIcon = next;
        public void SetPrevColLink(MinimapIcon prev) => PrevColIcon = prev;

        public Vector2 GetPosition()
        {
            return m_pos;
        }

        public Vector3 GetWorldPosition()
        {
            return m_iconObj.transform.position;
        }

        /// <summary>
        /// Only Y changes. Every object this icon created is moved, so the icon, placeholder,
        /// candle and doom marker stay stacked.
        /// </summary>
        public void SetYPosition(float yPos)
        {
            m_pos.y = yPos;
            Vector3 pos = m_pos.ToXY0();
            m_iconObj.transform.localPosition = pos;
            m_unknownObj.transform.localPosition = pos;
            if (m_candleObj != null)
            {
                m_candleObj.transform.localPosition = pos;
            }
            if (m_doomObj != null)
            {
                m_doomObj.transform.localPosition = pos;
            }
        }

        public NodeType GetNodeType()
        {
            return m_type;
        }

        /// <summary>
        /// Returns null until OnGenerate has run, even if the node instance already has a subtype.
        /// </summary>
        public string GetNodeSubType()
        {
            if(this.m_nodeInstGenerated)
                return this.m_nodeInst.NodeSubType;
            return null;
        }

        /// <summary>
        /// Example: with the reveal alpha at 0.3 during a fade, the node icon is at 30% opacity and
        /// ignores clicks, while the placeholder is at 70% and still takes clicks and shows its
        /// tooltip. Once the alpha passes 0.5, both swap in the same frame.
        /// </summary>
        public void Update(float elapsedTime)
        {
            // Update the color
            this.m_color.Update(elapsedTime);
            this.m_revealedAlpha.Update(elapsedTime);

            Color lerpColor = m_color.GetValue();
            lerpColor.a = this.m_revealedAlpha.GetValue();
            bool revealed = lerpColor.a > 0.5f;
            m_iconImage.color = lerpColor;
            this.m_iconBaseImage.raycastTarget = revealed;
            this.m_iconImage.raycastTarget = revealed;
            this.m_iconTooltip.enabled = revealed;

            // Generate if needed
            if (!m_nodeInstGenerated && m_nodeInst.IsGenerated)
            {
                OnGenerate();
            }

            // Unknown icon flipping between revealed/unreveal state
            lerpColor.a = 1.0f - m_revealedAlpha.GetValue();
            m_unknownImage.color = lerpColor;
            m_unknownImage.raycastTarget = !revealed;
            m_unknownBaseImage.raycastTarget = !revealed;
            this.m_unknownTooltip.enabled = !revealed;
        }

        /// <sumary>
        /// Creates a link between the current icon and an icon that is an incoming icon. This is
        /// to be called externally to reduce dependancy complexity between the icons
        /// </sumary>
        public void LinkToIncomingIcon(MinimapIcon incomingIcon)
        {
            this.m_incomingIcons.Add(incomingIcon);
            incomingIcon.m_outgoingIcons.Add(this);
        }

        public void AddRevealedListener(Action<bool> onRevealedChange)
        {
            this.m_revealedListeners.AddListener(onRevealedChange);
        }

        public void RemoveRevealedListener(Action<bool> onRevealedChange)
        {
            this.m_revealedListeners.RemoveListener(onRevealedChange);
        }

        public bool IsRevealed()
        {
            return this.m_revealed;
        }

        /// <summary>
        /// Calls after the first do nothing, even with a different mode. After a
        /// WAIT_FOR_ANIMATION_CALL reveal, listeners are told at once, but the icon stays hidden
        /// until PlayRevealAnimation runs.
        /// </summary>
        public void Reveal(RevealMode mode)
        {
            if (this.m_revealed == false)
            {
                this.m_revealed = true;
                switch (mode)
                {
                    case RevealMode.IMMEDIATE_NO_ANIM:
                        // Start and end are both 1, so the alpha jumps to full with no fade.
                        this.m_revealedAlpha.Reset(1.0f, 1.0f, m_minimapRef.GetColorChangeTime());
                        break;
                    case RevealMode.IMMEDIATE_WITH_ANIM:
                        this.PlayRevealAnimation();
                        break;
                    case RevealMode.WAIT_FOR_ANIMATION_CALL:
                        // do nothing we'll wait for the call 
                        break;
                }
                this.m_revealedListeners.DispatchEvent(this.m_revealed);
            }
        }

        public void PlayRevealAnimation()
        {
            // This targets full alpha and spawns the reveal effect. It neither checks nor sets
            // m_revealed, so calling it directly shows the icon without notifying listeners.
            this.m_revealedAlpha.ResetTo(1.0f, m_minimapRef.GetColorChangeTime());
            MapMgrBhv.Instance.GetMinimapMgr().CreateRevealFx(this);
        }

        public MinimapState GetChosenState()
        {
            return this.m_state;
        }

        /// <summary>
        /// The new lerp starts from the current value, so a change in the middle of a fade carries
        /// on smoothly. A repeated call in the same state does nothing, so a running fade is not
        /// restarted.
        /// </summary>
        public void SetAsChosen()
        {
            if (this.m_state != MinimapState.CHOSEN)
            {
                this.m_state = MinimapState.CHOSEN;
                this.m_color.Reset(this.m_color.GetValue(), m_minimapRef.GetChosenColor());
            }
        }

        public void SetAsUnchosen()
        {
            if (this.m_state != MinimapState.UNCHOSEN)
            {
                this.m_state = MinimapState.UNCHOSEN;
                this.m_color.Reset(this.m_color.GetValue(), m_minimapRef.GetUnchosenColor());
            }
        }
        
        /// <summary>
        /// Only deactivates the candle. Clear is what destroys it.
        /// </summary>
        public void ClearCandle()
        {
            if (m_candleObj != null)
            {
                m_candleObj.SetActive(false);
            }
        }

        public void ClearDoomObject()
        {
            if (m_doomObj != null) 
            {
                m_doomObj.SetActive(false);
            }
        }

        /// <summary>
        /// Destroys every GameObject this icon created, where ClearCandle and ClearDoomObject only
        /// deactivate theirs.
        /// </summary>
        public void Clear()
        {
            UnityEngine.Object.Destroy(this.m_iconObj);
            UnityEngine.Object.Destroy(this.m_unknownObj);
            if (m_candleObj != null)
            {
                UnityEngine.Object.Destroy(this.m_candleObj);
            }
            if(m_doomObj != null)
            {
                UnityEngine.Object.Destroy(this.m_doomObj);
            }
        }

        /// <summary>
        /// Update calls this once it sees generation. Example: a base key K with subtype S becomes
        /// K_S_subtype_label; with an empty subtype, K is used unchanged.
        /// </summary>
        public void OnGenerate()
        {
            // Update state
            m_nodeInstGenerated = true;

            // Generate 
            if (this.m_nodeInst.LootRewards.Count > 0)
            {
                m_candleObj = m_minimapRef.CreateCandleIcon();
                m_candleObj.transform.localPosition = m_pos.ToXY0();
            }

            // Update tooltips
            if (this.m_iconTooltip != null)
            {
                string localizationKey = this.m_type.m_minimapIconTooltipLocKey;

                if (!string.IsNullOrEmpty(this.m_nodeInst.NodeSubType))
                {
                    localizationKey = $"{localizationKey}_{this.m_nodeInst.NodeSubType}_subtype_label";
                }

                this.m_iconTooltip.SetLocKey(localizationKey);
            }
        }

        public void HideTooltip()
        {
            GetTooltip()?.OnHoverStopped();
        }

        public void ShowTooltip()
        {
            GetTooltip()?.OnHoverStarted();
        }

        /// <summary>
        /// Chooses by the logical reveal flag rather than the fade alpha that Update uses to enable
        /// the tooltips.
        /// </summary>
        public TooltipUiBhv GetTooltip()
        {
            if (!m_revealed)
                return m_unknownTooltip;
            return m_iconTooltip;
        }
        #endregion
    }
}
