/*
 * Drives one selectable biome card on the inn's biome choice screen. Init fills a data context
 * with the biome's sprites, localized labels, mutator summary, goal and goal reward, and registers
 * input listeners that Reset removes again. Pointer and navigation events share HoverStart and
 * HoverEnd. These retarget lerped scale, name-scale and overlay-colour values, which Update
 * advances and applies each frame until the card is clicked. A click goes through ClickAttempt,
 * which reports the card index to the owner and plays a click timeline whose stop callback closes
 * the screen. The owner feeds state back through SetDisplaySelected and OnBiomeSelected, and
 * timeline signals drive fading in and out.
 */
using Assets.Code.Audio;
using Assets.Code.Buff;
using Assets.Code.Data;
using Assets.Code.Inputs;
using Assets.Code.Item;
using Assets.Code.Library;
using Assets.Code.Loot;
using Assets.Code.Locale;
using Assets.Code.Map;
using Assets.Code.Map.Generation.Biome;
using Assets.Code.Math;
using Assets.Code.Run;
using Assets.Code.UI;
using Assets.Code.UI.Items;
using Assets.Code.UI.Screens;
using Assets.Code.UI.Tooltips;
using Assets.Code.UI.Widgets;
using Assets.Code.Utils;
using Assets.Code.Utils.Serialization;
using System;
using System.Collections.Generic;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Playables;
using UnityEngine.UI;

namespace Assets.Code.Inn.Presentation
{
    public class BiomeChoiceBhv : MonoBehaviour, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler, ISubmitHandler, ISelectHandler, IDeselectHandler, ICancelHandler
    {
        /// <summary>
        /// Duration in seconds of the overlay-colour lerp; Start also passes this value to the
        /// name-scale lerp.
        /// </summary>
        [SerializeField] private float m_colorRatioTime = 0.3f;
        [SerializeField] private float m_scaleRatioTime = 0.5f;
        /// <summary>
        /// Target image scale while hovered; 1 is the resting scale.
        /// </summary>
        [SerializeField] private float m_maxScale = 1.1f;
        [SerializeField] private DataContextBhv m_DataContextBhv = null;
        [SerializeField] private Transform m_imageTransform = null;
        [SerializeField] private Transform2DParallaxBhv m_windowParallax = null;
        [SerializeField] private GameObject m_biomeGoalObj = null;
        [SerializeField] private TextTooltipBhv m_tooltipBhv = null;
        [SerializeField] private TextTooltipBhv m_biomeGoalTooltip = null;
        [SerializeField] private GameObject m_textRewardObj = null;
        [SerializeField] private UninteractableRewardItemBhv m_rewardItem = null;
        /// <summary>
        /// Overlay colour shown over the mutator area while the card is neither hovered nor
        /// selected; Color.clear is used when it is.
        /// </summary>
        [SerializeField] private Color m_coveredOverlayColor;
        [SerializeField] private TextMeshProUGUI m_choiceNameLabel = null;
        [SerializeField] private Color m_choiceNameSelectedColour;
        [SerializeField] private List<GameObject> m_choiceHighlights = new List<GameObject>();
        [SerializeField] private Color m_choiceNameDeselectedColour = Color.grey;

        [SerializeField] private Transform m_mutatorName = null;
        [SerializeField] private Transform m_biomeGoalName = null;

        /// <summary>
        /// Target scale of the mutator and goal names while hovered, reached over m_nameScaleTime.
        /// </summary>
        [SerializeField] private float m_nameScaleVal = 1.1f;
        [SerializeField] private float m_nameScaleTime = 0.25f;

        //Nonserialised

        private LerpedValue<float> m_windowAlpha = new LerpedValue<float>(1, 1, 0.25f);
        /// <summary>
        /// Tooltips cycled by the PrevStat and NextStat inputs: the mutator tooltip, the goal
        /// tooltip, then one per displayed reward. The list is rebuilt on each Init.
        /// </summary>
        private List<TooltipUiBhv> m_rewardTooltips = new List<TooltipUiBhv>();
        /// <summary>
        /// Position in m_rewardTooltips whose tooltip is shown. A value equal to the list count, or
        /// -1 before the first hover, means none is shown.
        /// </summary>
        private int m_currentRewardTooltipIndex = -1;
        private int m_index = -1;
        /// <summary>
        /// Set once the card is clicked; from then on Update stops animating the hover values.
        /// </summary>
        private bool m_clicked = false;
        private Action<int> m_onSelected = null;
        private Action m_onClose = null;
        /// <summary>
        /// Whether the owner currently displays this card as the chosen one; clicking a card in
        /// this state closes the screen.
        /// </summary>
        private bool m_selected = false;
        /// <summary>
        /// Set by OnBiomeSelected; it blocks further clicks and hover starts.
        /// </summary>
        private bool m_biomeSelected = false;
        /// <summary>
        /// Whether an end biome may be picked; it is false for every other biome type.
        /// </summary>
        private bool m_isTrophyEquipped = false;
        private bool m_hovered = false;

        private LerpedValue<float> m_scaleRatio = new LerpedValue<float>(1, 1, 0.5f);
        private LerpedValue<float> m_nameScaleRatio = new LerpedValue<float>(1, 1, 0.25f);
        private LerpedValue<Color> m_goalOverlay = new LerpedValue<Color>(Color.grey, Color.grey, 0.3f);

        [SerializeField] private GameObject m_frameObject;
        [SerializeField] private GameObject m_mountainObject;
        [SerializeField] private LocalizedTextTooltipBhv m_equipTrophyTooltip = null;

        [SerializeField] private PlayableDirector m_director = null;
        [SerializeField] private PlayableAsset m_openAsset = null;
        [SerializeField] private PlayableAsset m_onClickAsset = null;

        [SerializeField] private GameObject m_choiceHighlight = null;

        // unity events handlers
        private void Start()
        {
            // The inspector durations are applied in Start, replacing the durations given in the
            // field initializers.
            m_scaleRatio.SetTimeBetween(m_scaleRatioTime);
            m_goalOverlay.SetTimeBetween(m_colorRatioTime);
            m_nameScaleRatio.SetTimeBetween(m_colorRatioTime);
        }

        // public methods
        public void Reset()
        {
            // Returns the card to a blank state for reuse. Removing the input handlers pairs with
            // the AddListener calls in Init, so every Init should be matched by a Reset before the
            // next Init.
            foreach(GameObject choiceHighlight in m_choiceHighlights)
            {
                choiceHighlight.SetActive(false);
            }
            m_goalOverlay.Reset(m_coveredOverlayColor);
            m_clicked = false;
            m_selected = false;
            m_biomeSelected = false;
            m_index = -1;
            m_onSelected = null;
            m_onClose = null;

            InputSystemBhv.RemoveListener("PrevStat", HandleInputPrevStat);
            InputSystemBhv.RemoveListener("NextStat", HandleInputNextStat);

            m_rewardItem.OnRecycle();
        }

        public void Init(int index, BiomeChoice biomeChoice, Action<int> OnSelected, Action OnClose)
        {
            // Clears the click and selection flags so a reused card accepts clicks and hovers
            // again.
            m_clicked = false;
            m_selected = false;
            m_biomeSelected = false;

            m_index = index;
            m_onSelected = OnSelected;
            m_onClose = OnClose;

            // The highlight starts hidden with zero alpha; OnSelect restores both.
            m_choiceHighlight.SetActive(false);
            m_choiceHighlight.GetComponent<CanvasGroup>().alpha = 0;

            BiomeGenerationData choiceBiomeGenerationData = biomeChoice.m_BiomeGenerationData;
            BiomeData choiceBiomeData = SingletonMonoBehaviour<BiomeDataMgr>.Instance.GetBiomeData(choiceBiomeGenerationData);

            BiomeType choiceBiomeType = choiceBiomeData.GetBiomeType();
            // Sprites are set only when the inn presentation has an entry for the biome type;
            // otherwise the data context keeps the sprite it already held.
            if(SingletonMonoBehaviour<InnPresentationBhv>.Instance.BiomeChoiceSprites.TryGetValue(choiceBiomeType, out var biomeChoiceSprite))
            {
                m_DataContextBhv.SetSpriteValue("biome_sprite", biomeChoiceSprite);
            }

            if(SingletonMonoBehaviour<InnPresentationBhv>.Instance.BiomeChoiceFrameSprites.TryGetValue(choiceBiomeType, out var biomeChoiceFrameSprite))
            {
                m_DataContextBhv.SetSpriteValue("biome_frame", biomeChoiceFrameSprite);
            }

            // Stores a localization key built from the biome type; the INN_SHOW_ALL_BIOMES branch
            // below may replace it.
            m_DataContextBhv.SetStringValue("biome_label", "biome_name_" + choiceBiomeType);

            m_scaleRatio.Reset(1, 1, m_scaleRatioTime);
            m_nameScaleRatio.Reset(1, 1, 0);

            // A zero duration snaps the overlay to the covered colour. UpdateContentColor then
            // pushes it to the data context at once instead of waiting for Update.
            m_goalOverlay.Reset(m_coveredOverlayColor, m_coveredOverlayColor, 0);
            // Fades the window back to opaque from wherever OnFadeOutChoicesSignal left it.
            m_windowAlpha.Reset(m_windowAlpha.GetValue(), 1, 0.25f);

            UpdateContentColor();

            // Both reward displays start hidden; the reward loop shows only the ones this choice
            // carries.
            m_rewardItem.gameObject.SetActive(false);

            m_textRewardObj.SetActive(false);

            // End biomes use the mountain art and a wider layout slot (800 instead of 280).
            // ClickAttempt treats an active mountain object as the sign of an end biome.
            bool isEndBiomeType = choiceBiomeData.GetBiomeType().m_SubType == BiomeSubType.END;
            m_mountainObject.SetActive(isEndBiomeType);
            m_frameObject.SetActive(!isEndBiomeType);

            // Order matters: index 0 is the mutator tooltip and index 1 the goal tooltip, with
            // reward tooltips appended after them.
            m_rewardTooltips.Clear();
            m_rewardTooltips.Add(m_tooltipBhv);
            m_rewardTooltips.Add(m_biomeGoalTooltip);

            InputSystemBhv.AddListener("PrevStat", HandleInputPrevStat);
            InputSystemBhv.AddListener("NextStat", HandleInputNextStat);

            if(isEndBiomeType)
            {
                GetComponent<LayoutElement>().preferredWidth = 800;
            }
            else
            {
                GetComponent<LayoutElement>().preferredWidth = 280;
            }

            // Without a RunBhv instance, an end biome stays locked. If the run returns no required
            // slot type the biome is open; otherwise it opens once at least one slot of that stage
            // coach inventory is filled.
            if(isEndBiomeType && SingletonMonoBehaviour<RunBhv>.HasInstance(false))
            {
                ItemSlotType itemSlot = SingletonMonoBehaviour<RunBhv>.Instance.GetEndBiomeRequiredStageCoachItemSlotType();
                if(itemSlot != null)
                {
                    m_isTrophyEquipped = SingletonMonoBehaviour<RunBhv>.Instance.StageCoach.GetSlotInventory(itemSlot).GetNumberOfFilledSlots() > 0;
                }
                else
                {
                    m_isTrophyEquipped = true;
                }
            }
            else
            {
                m_isTrophyEquipped = false;
            }
            // The equip-trophy hint is enabled whenever m_isTrophyEquipped is false, which
            // includes every non-end biome.
            m_equipTrophyTooltip.enabled = !m_isTrophyEquipped;

            // An editor preference unlocks every biome. For biome types ordered at or after
            // MOUNTAIN_BRAIN, it also shows the type's GetName text in place of the localization
            // key.
            if(TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.INN_SHOW_ALL_BIOMES))
            {
                m_equipTrophyTooltip.enabled = false;
                m_isTrophyEquipped = true;

                if(choiceBiomeData.GetBiomeType().EnumValue >= BiomeType.MOUNTAIN_BRAIN.EnumValue)
                {
                    m_DataContextBhv.SetStringValue("biome_label", choiceBiomeData.GetBiomeType().GetName());
                }
            }

            BiomeGoalDefinition choiceBiomeGoal = biomeChoice.m_BiomeGoal;
            // Only this branch builds the mutator, goal and reward displays; without a goal the
            // whole goal object is hidden. The branch reads the modifier's members, so a choice
            // with a goal must also carry a modifier.
            if(choiceBiomeGoal != null)
            {
                m_biomeGoalObj.SetActive(true);

                BiomeModifierDefinition choiceBiomeModifier = biomeChoice.m_BiomeModifier;

                string mutatorLabel = Singleton<Localization>.Instance.GetString("biome_mutator_" + choiceBiomeModifier.m_Id, true);
                // The character limit comes from localization. For example, with a limit of 12, a
                // 15-character name keeps its first 12 characters plus the localized ellipsis.
                ParseInvariantUtils.TryParse(Singleton<Localization>.Instance.GetString("biome_mutator_name_limit", true), out int limit);

                if(mutatorLabel.Length > limit)
                {
                    mutatorLabel = mutatorLabel.Remove(limit);
                    mutatorLabel += Singleton<Localization>.Instance.GetString("concatenated_ellipsis", true);
                }

                m_DataContextBhv.SetStringValue("mutator_name", mutatorLabel);

                StringBuilder sb = new StringBuilder();
                // Each RunStatType instance is passed, with the modifier's run stats, to
                // ProcessStat, which writes into sb.
                if(choiceBiomeModifier.RunDataStats != null)
                {
                    IReadOnlyList<RunStatType> entryPossibilities = CustomEnum<RunStatType>.GetInstances();
                    foreach(RunStatType key in entryPossibilities)
                    {
                        BuffDescription.ProcessStat(key, choiceBiomeModifier.RunDataStats, sb);
                    }
                }

                DataExternalBuffs buffs = choiceBiomeModifier.ActorDataExternalBuffs;
                if(buffs != null)
                {
                    IReadOnlyList<BuffDefinition> buffList = buffs.GetBuffs();
                    foreach(BuffDefinition buffDefinition in buffList)
                    {
                        // A newline is added only between entries, so the text never starts with a
                        // blank line.
                        if(sb.Length > 0)
                        {
                            sb.AppendLine();
                        }

                        string description = BuffDescription.GetDescription(buffDefinition, true);
                        sb.Append(description);
                    }
                }

               
                // Population is deferred through AddPostStartCallback, and the lambda reads sb
                // only when it runs. When neither stats nor buffs produce text, the mutator
                // tooltip is left unpopulated.
                if(sb.Length > 0)
                {
                    m_tooltipBhv.AddPostStartCallback(() =>
                    {
                        m_tooltipBhv.Populate(sb.ToString());
                    });
                }

                m_DataContextBhv.SetStringValue("biome_goal", Singleton<Localization>.Instance.GetString("biome_goal_" + choiceBiomeGoal.m_Id, true));
                m_biomeGoalTooltip.AddPostStartCallback(() =>
                    {
                        // The tooltip text is the localized heading, a newline, then the goal
                        // description, passed through GetSubstitutedText before display.
                        string tooltipFormat = Singleton<Localization>.Instance.GetString("biome_goal_tooltip_label", true) + "\n" + Singleton<Localization>.Instance.GetString("biome_goal_description_" + choiceBiomeGoal.m_Id, true);
                        m_biomeGoalTooltip.Populate(Singleton<Localization>.Instance.GetSubstitutedText(tooltipFormat));
                    });

                // Rewards come from the choice's LootPreRoll list. Only hero-upgrade-point
                // provisions and items are displayed; other loot types and other provision ids are
                // skipped.
                BiomeGoalRewardInstance choiceBiomeGoalReward = biomeChoice.m_BiomeGoalReward;
                if(choiceBiomeGoalReward != null)
                {
                    IReadOnlyList<Reward<LootType>> rewards = choiceBiomeGoalReward.LootPreRoll.LootRewards;
                    foreach(Reward<LootType> reward in rewards)
                    {
                        if(reward.m_type == LootType.PROVISION)
                        {
                            if(CustomEnum<RunValueType>.Cast(reward.m_id) == RunValueType.HERO_UPGRADE_POINTS)
                            {
                                m_textRewardObj.SetActive(true);
                                TextTooltipBhv tooltip = m_textRewardObj.GetComponent<TextTooltipBhv>();
                                // Each displayed reward appends its tooltip after the mutator and
                                // goal tooltips, so PrevStat and NextStat can reach it.
                                m_rewardTooltips.Add(tooltip);
                                tooltip.AddPostStartCallback(() =>
                                {
                                    tooltip.Populate(Singleton<Localization>.Instance.GetString("heropoints_description_label", true));
                                });

                                // The localized format receives the reward quantity as its first
                                // argument.
                                m_DataContextBhv.SetStringValue("text_reward", string.Format(Singleton<Localization>.Instance.GetString("loot_rewards_hero_points_textless_label", true), reward.m_qty));
                            }
                        }
                        else if(reward.m_type == LootType.ITEM)
                        {
                            m_rewardItem.gameObject.SetActive(true);
                            // Item rewards are looked up by id in the item library and shown
                            // through the shared m_rewardItem with the rolled quantity.
                            ItemInstance instance = new ItemInstance(SingletonMonoBehaviour<Library<string, ItemDefinition>>.Instance.GetLibraryElement(reward.m_id), reward.m_qty);
                            m_rewardItem.Init(instance, true, false);
                            TooltipUiBhv tooltip = m_rewardItem.GetComponent<TooltipUiBhv>();

                            m_rewardTooltips.Add(tooltip);
                        }
                    }
                }
            }
            else
            {
                m_biomeGoalObj.SetActive(false);
            }
        }

        public void OnScreenFadeIn()
        {
            // Plays the open timeline from wherever the director stands. OnScreenFadeOut rewinds
            // that same timeline to its start, so the next fade-in replays it from the beginning.
            m_director.Play(m_openAsset);
            m_windowParallax.Reset();
        }

        public void OnScreenFadeOut()
        {
            PlayableDirectorUtil.ResetPlayableDirectorToBeginning(m_director, m_openAsset);
        }

        public void OnFadeOutChoicesSignal()
        {
            // Fades from the current alpha to 0 over 0.25 seconds; Update applies the value to the
            // parallax window.
            m_windowAlpha.Reset(m_windowAlpha.GetValue(), 0, 0.25f);
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            // Only left clicks count; keyboard and gamepad reach the same path through OnSubmit.
            if(eventData.button != PointerEventData.InputButton.Left)
            {
                return;
            }
            ClickAttempt();
        }

        private void ClickAttempt()
        {
            // The checks run in order. Once a biome is chosen, clicks are ignored. A locked end
            // biome also ignores them. A card already displayed as selected closes the screen at
            // once instead of replaying the click timeline.
            if(m_biomeSelected)
            {
                return;
            }

            if(m_mountainObject.activeSelf && !m_isTrophyEquipped)
            {
                return;
            }

            if(m_selected)
            {
                m_onClose?.Invoke();
                return;
            }

            // The stop handler is added before Play so it catches the end of this timeline; it
            // removes itself when it fires.
            m_director.stopped += OnSelectTimelinePlay;
            m_director.Play(m_onClickAsset);
            // Setting m_clicked stops Update from advancing the hover lerps, which freezes the
            // card at its current scale and overlay while the timeline runs.
            m_clicked = true;
            // Select calls m_onSelected without a null check, so Init must have run before any
            // click.
            Select();
        }

        public void SetChoiceNameSelected()
        {
            m_choiceNameLabel.color = m_choiceNameSelectedColour;
        }

        public void SetChoiceNameDeselected()
        {
            m_choiceNameLabel.color = m_choiceNameDeselectedColour;
        }

        public void OnSelectTimelinePlay(PlayableDirector director)
        {
            // Unsubscribing first makes this handler fire once per click. The screen closes only
            // if its parent UiScreenBhv is not animating; otherwise no close is issued from here.
            m_director.stopped -= OnSelectTimelinePlay;

            if(!GetComponentInParent<SubScreenBiomeChoiceBhv>().GetComponent<UiScreenBhv>().IsAnimating)
            {
                m_onClose?.Invoke();
            }
        }

        /// <summary>
        /// Lets the owner detach the click-timeline callback before the director stops, so no close
        /// is issued.
        /// </summary>
        public void RemoveDirectorSelectedCallback()
        {
            m_director.stopped -= OnSelectTimelinePlay;
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            // After a biome is chosen, entering a card does nothing, while HoverEnd on exit still
            // runs.
            if(!m_biomeSelected)
            {
                HoverStart();
            }
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            HoverEnd();
        }

        private void Select()
        {
            m_onSelected(m_index);
        }

        private void HoverStart()
        {
            // Lerps the image toward m_maxScale and the names from their current scale toward
            // m_nameScaleVal. It also clears the overlay and hides any reward tooltip by passing
            // -1.
            m_scaleRatio.Reset(m_maxScale);
            m_nameScaleRatio.Reset(m_nameScaleRatio.GetValue(), m_nameScaleVal, m_nameScaleTime);
            SingletonMonoBehaviour<AudioMgr>.Instance.Play(AudioPathsBhv.InnBiomeHoverLeft);

            m_windowParallax.enabled = true;
            m_goalOverlay.Reset(Color.clear);
            m_hovered = true;
            ActivateTooltipAtIndex(-1);
        }

        private void HoverEnd()
        {
            m_scaleRatio.Reset(1);
            m_nameScaleRatio.Reset(m_nameScaleRatio.GetValue(), 1, m_nameScaleTime);
            m_windowParallax.enabled = false;

            // A selected card keeps its overlay clear after the pointer leaves; only unselected
            // cards return to the covered colour.
            if(!m_selected)
            {
                m_goalOverlay.Reset(m_coveredOverlayColor);
            }
            m_hovered = false;
            ActivateTooltipAtIndex(-1);
        }

        private void HandleInputNextStat(string actionname, InputActionDelegateValues values)
        {
            // Stat cycling applies only to the hovered card and only on the performed phase of the
            // input.
            if(m_hovered && values.m_performed)
            {
                ActivateTooltipAtIndex(m_currentRewardTooltipIndex + 1);
            }
        }

        private void HandleInputPrevStat(string actionname, InputActionDelegateValues values)
        {
            if(m_hovered && values.m_performed)
            {
                ActivateTooltipAtIndex(m_currentRewardTooltipIndex - 1);
            }
        }

        /// <summary>
        /// Positions 0 to count-1 select a tooltip and position count selects none, so WrapInt gets
        /// count + 1 positions. For example, with two tooltips and index 1 shown, NextStat passes
        /// 2: tooltip 1 stops and nothing starts.
        /// </summary>
        private void ActivateTooltipAtIndex(int index)
        {
            int tooltipCount = m_rewardTooltips.Count;
            int wrappedIndex = MathUtils.WrapInt(index, tooltipCount + 1);
            // The stored index is bounds-checked before stopping its tooltip, because the index
            // survives Init while the list is rebuilt and may be shorter.
            if(m_currentRewardTooltipIndex >= 0 && m_currentRewardTooltipIndex < tooltipCount)
            {
                m_rewardTooltips[m_currentRewardTooltipIndex].OnHoverStopped();
            }
            m_currentRewardTooltipIndex = wrappedIndex;
            if(m_currentRewardTooltipIndex < tooltipCount)
            {
                m_rewardTooltips[m_currentRewardTooltipIndex].OnHoverStarted();
            }
        }

        public void SetDisplaySelected(bool selected)
        {
            // Only a change of state has an effect, so repeated calls with the same value leave
            // the highlights and overlay untouched.
            if(m_selected != selected)
            {
                m_selected = selected;
                if(m_selected)
                {
                    m_goalOverlay.Reset(Color.clear);

                    foreach(GameObject choiceHighlight in m_choiceHighlights)
                    {
                        choiceHighlight.SetActive(true);
                    }
                }
                else
                {
                    m_goalOverlay.Reset(m_coveredOverlayColor);
                    // Deselecting also greys the name label; selecting does not recolour it, which
                    // is left to SetChoiceNameSelected.
                    SetChoiceNameDeselected();

                    foreach(GameObject choiceHighlight in m_choiceHighlights)
                    {
                        choiceHighlight.SetActive(false);
                    }
                }
            }
        }

        public void OnBiomeSelected()
        {
            m_biomeSelected = true;
        }

        public void Update()
        {
            // After a click, the scale, name scale and overlay stop animating. The window alpha
            // keeps updating, so the fade-out signal still works.
            if(!m_clicked)
            {
                m_scaleRatio.Update(Time.deltaTime);
                m_nameScaleRatio.Update(Time.deltaTime);
                m_goalOverlay.Update(Time.deltaTime);
                UpdateContentColor();
                UpdateScale();
            }

            m_windowAlpha.Update(Time.deltaTime);

            // The alpha is written only while below 1, so this loop never touches a fully opaque
            // window.
            if(m_windowAlpha.GetValue() < 1)
            {
                m_windowParallax.gameObject.SetAlpha(m_windowAlpha.GetValue());
            }
        }

        private void UpdateContentColor()
        {
            // The overlay colour reaches the UI only through the data context key
            // mutator_overlay_colour.
            m_DataContextBhv.SetColorValue("mutator_overlay_colour", m_goalOverlay.GetValue());
        }

        private void UpdateScale()
        {
            m_imageTransform.localScale = Vector3.one * m_scaleRatio.GetValue();
            // The mutator and goal names share one scale value.
            m_mutatorName.localScale = Vector3.one * m_nameScaleRatio.GetValue();
            m_biomeGoalName.localScale = Vector3.one * m_nameScaleRatio.GetValue();
        }

        public void OnSubmit(BaseEventData eventData)
        {
            // Submit follows the same rules as a left click.
            ClickAttempt();
        }

        public void OnSelect(BaseEventData eventData)
        {
            // Navigation selection counts as hovering and also shows the choice highlight at full
            // alpha. Once a biome is chosen, nothing happens.
            if(!m_biomeSelected)
            {
                HoverStart();
                m_choiceHighlight.SetActive(true);
                m_choiceHighlight.GetComponent<CanvasGroup>().alpha = 1;
            }
        }

        public void OnDeselect(BaseEventData eventData)
        {
            // HoverEnd always runs, but the highlight stays visible once a biome is chosen.
            HoverEnd();
            if(!m_biomeSelected)
            {
                m_choiceHighlight.SetActive(false);
                m_choiceHighlight.GetComponent<CanvasGroup>().alpha = 0;
            }
        }

        public void OnCancel(BaseEventData eventData)
        {
            // Cancel only ends the hover look; selection state and highlights are left unchanged.
            HoverEnd();
        }
    }
}
