/*
 * A hold-to-buy button for a group of altar unlock tables. A left-click, or Submit while this
 * button is selected, starts a press. Update accumulates the hold time, and once it reaches the
 * button timeline's length Purchase rolls the current table. Purchase then asks the parent screen
 * to present the reward, raises the unlock event and grants the items to the run inventory.
 * RefreshProgress chooses the current table and totals progress. UpdateCostLabelText uses the lock
 * state and cost to toggle the complete and incomplete objects. InitActorCosmeticButton derives
 * the lock state from DLC ownership and track progress. Releasing a locked button offers the DLC
 * store page.
 */
using Assets.Code.Actor;
using Assets.Code.Cost;
using Assets.Code.Data;
using Assets.Code.Item;
using Assets.Code.Item.Events;
using Assets.Code.Locale;
using Assets.Code.Profile;
using Assets.Code.Run;
using Assets.Code.Source;
using Assets.Code.UI.Managers;
using Assets.Code.Utils;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Playables;

namespace Assets.Code.UI.Screens
{
    public class AltarItemRewardButtonBhv : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
    {
        [SerializeField]
        private GameObject m_screenParent;

        [SerializeField]
        private PlayableDirector m_buttonDirector;

        [SerializeField]
        private PlayableAsset m_clickAsset;

        [SerializeField]
        private PlayableAsset m_hoverAsset;

        [SerializeField]
        private List<string> m_unlockTableIds;

        [SerializeField]
        protected DataContextBhv m_dataContextBhv;

        [SerializeField]
        private List<GameObject> m_incompleteObjs;

        [SerializeField]
        private List<GameObject> m_completeObjs;

        [Header("Actor Cosmetic Panel")]

        [SerializeField]
        private string m_dlcConfigID;

        [SerializeField]
        private string m_unlockTrackID;

        [SerializeField]
        private UnityEngine.UI.Image m_iconImage;

        [SerializeField]
        private Material m_greyscaleMaterial;

        [SerializeField]
        private Tooltips.TextTooltipBhv m_textTooltip;

        [SerializeField]
        private GameObject m_costBackground;

        /// <summary>
        /// Read from m_screenParent in Awake, and used by every press, hover and purchase path.
        /// </summary>
        private IItemRewardScreen m_parentRewardInterface;

        private bool m_hovering;
        private bool m_pressed;
        private float m_pressDuration;
        /// <summary>
        /// The hold needed to buy equals the button timeline's duration, read once in Awake. A 1.5
        /// s timeline needs 1.5 s of holding.
        /// </summary>
        private float m_pressHoldDuration;

        /// <summary>
        /// Chosen by RefreshProgress. It supplies the cost, the roll check and the purchase.
        /// </summary>
        private string m_currentUnlockTableId;
        private int m_numUnlocked;
        private int m_totalItemCount;

        /// <summary>
        /// Set by InitActorCosmeticButton. A locked button cannot start a press, and releasing it
        /// may open the DLC dialog.
        /// </summary>
        protected bool m_isLocked;

        public int NumUnlocked => m_numUnlocked;

        public int TotalItemCount => m_totalItemCount;

        private void Awake()
        {
            m_parentRewardInterface = m_screenParent.GetComponent<IItemRewardScreen>();
            m_pressHoldDuration = (float)m_buttonDirector.duration;
            // Runs in Awake so the current table, progress text and cost labels are ready before
            // the first frame.
            RefreshProgress();

            if (m_greyscaleMaterial != null && m_iconImage != null)
            {
                // The icon stays greyscale until hovered.
                m_iconImage.material = m_greyscaleMaterial;
            }
        }

        private void Start()
        {
            // Listeners live from Start until OnDestroy, whether or not the object is enabled.
            // HandleSubmit filters by selection.
            AddListeners();
        }

        private void OnDestroy()
        {  
            RemoveListeners();
        }

        private void AddListeners()
        {
            Inputs.InputSystemBhv.AddListener("Submit", HandleSubmit);
        }

        private void RemoveListeners()
        {
            Inputs.InputSystemBhv.RemoveListener("Submit", HandleSubmit);
        }

        private void UpdateCostLabelText()
        {
            // A null cost is treated as the complete state.
            CostDefinition cost = SingletonMonoBehaviour<ProfileBhv>.Instance.GetCurrentProfile().GetUnlockTableCost(m_currentUnlockTableId);
            foreach (var go in m_completeObjs)
            {
                // Complete objects show only with no cost, incomplete ones only with a cost, and
                // both hide while locked. For example, an unlocked button with a cost shows the
                // incomplete objects only.
                go.SetActive(cost == null && !m_isLocked);
            }
            foreach (var go in m_incompleteObjs)
            {
                go.SetActive(cost != null && !m_isLocked);
            }

            // An unlocked button with no cost stops receiving raycasts. A locked one keeps them,
            // so a click can still reach SubmitUp and the DLC dialog.
            GetComponent<CanvasGroup>().blocksRaycasts = cost != null || m_isLocked;

            if (cost != null)
            {
                // Writes the cost amount as plain text into the cost_value binding.
                m_dataContextBhv.SetStringValue("cost_value", string.Format("{0}", cost.GetProfileValueValue(1)));
            }

            m_costBackground.SetActive(!m_isLocked);
        }

        private void Update()
        {
            if (m_pressed)
            {
                // First frame
                if (m_pressDuration == 0)
                {
                    // m_pressDuration is zero only before the first increment, so the hold loop
                    // starts once per press.
                    m_parentRewardInterface.StartButtonHoldSfx();
                }

                m_pressDuration += Time.deltaTime;

                // m_pressed stays true after Purchase. IsPresenting becomes true as soon as a
                // presentation starts, which stops later frames from buying again.
                if (m_pressDuration >= m_pressHoldDuration && !m_parentRewardInterface.IsPresenting)
                {
                    Purchase();
                }
            }
            else
            {
                // Zeroed while not pressed so the next press starts its hold sound again.
                m_pressDuration = 0;
            }
        }

        private void Purchase()
        {
            ProfileInstance profile = SingletonMonoBehaviour<ProfileBhv>.Instance.GetCurrentProfile();
            CostDefinition cost = profile.GetUnlockTableCost(m_currentUnlockTableId);

            if (profile.HasPossibleUnlockTableRoll(m_currentUnlockTableId))
            {
                // Rolls only while the table still has something to give. The roll uses
                // SourceType.RUN, the same source the affordability check in SubmitDown uses.
                var roll = profile.TryUnlockTableRoll(m_currentUnlockTableId, SourceType.RUN);

                if (roll != null && roll.Count > 0)
                {
                    // Only the first unlock id of the roll is presented.
                    var unlockId = roll.First();

                    var itemsIds = LibraryItem.LibraryItemInstance.GetItemIdsForUnlockId(unlockId);
                    if (itemsIds.Count > 0)
                    {
                        var itemId = itemsIds.First();

                        // Jumps the click timeline to its end before the reward presentation
                        // starts.
                        PlayableDirectorUtil.ForceDirectorToEndOfTimeline(m_buttonDirector);
                        m_parentRewardInterface.PlayRewardPresentation(itemId);

                        // The event carries the item id, the table id and the cost amount cast to
                        // int.
                        EventItemUnlocked.Trigger(itemId, m_currentUnlockTableId, (int)cost.GetProfileValueValue(1));
                    }
                    else
                    {
                        // An unlock with no items is presented by its own id. The parent then
                        // shows it with the palette label unless it is a weapon kit id.
                        m_parentRewardInterface.PlayRewardPresentation(unlockId);
                    }

                    foreach (var tmpItemId in itemsIds)
                    {
                        var itemDef = SingletonMonoBehaviour<Library.Library<string, ItemDefinition>>.Instance.GetLibraryElement(tmpItemId);
                        // Each item is added to the run inventory at its maximum quantity.
                        SingletonMonoBehaviour<RunBhv>.Instance.PlayerInventory.AddItems(itemDef, itemDef.m_maxQty);
                    }

                    // Recounts progress and may move the current table on to the next one that is
                    // not full, which also updates the cost label.
                    RefreshProgress();
                }
            }
        }

        private void HandleSubmit(string actionName, Inputs.InputActionDelegateValues values)
        {
            // Submit is a global action, so only the selected button reacts to it.
            if (EventSystem.current.currentSelectedGameObject != this.gameObject)
            {
                return;
            }

            // performed acts as press and canceled as release. Both are checked independently.
            if (values.m_performed)
            {
                SubmitDown();
            }
            if (values.m_canceled)
            {
                SubmitUp();
            }
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            // Only the left mouse button presses or releases.
            if (eventData.button == PointerEventData.InputButton.Left)
            {
                SubmitDown();
            }
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left)
            {
                SubmitUp();
            }
        }
               
        private void SubmitUp()
        {
            // Releases are ignored while a reward is presenting.
            if (!m_parentRewardInterface.IsPresenting)
            {
                if (m_isLocked)
                {
                    DLC.DLCManager.Instance.TryGetDLCConfigForActor(m_unlockTrackID, out DLC.DLCConfig dlcConfig);
                    // Only when a DLC config exists and the DLC is not owned does the dialog open.
                    // Confirming it opens the Steam store URL on Steam and the Epic Games URL on
                    // any other platform.
                    if (dlcConfig != null && !DLC.DLCManager.Instance.DoesOwnDLCByName(dlcConfig.DLCName))
                    {
                        Action onConfirm = () => { Application.OpenURL(Platform.PlatformMgr.Instance.Type == Platform.PlatformMgr.PlatformType.STEAM ? dlcConfig.SteamURL : dlcConfig.EpicGamesURL); };
                        SingletonMonoBehaviour<CommonUiBhv>.Instance.ShowConfirmationDialog(
                            CommonUiBhv.ConfirmationDialogType.HotkeyCloseable,
                            Singleton<Locale.Localization>.Instance.GetString("dlc_confirmation_dialog_title"),
                            Singleton<Locale.Localization>.Instance.GetString("dlc_confirmation_dialog_desc"),
                            onConfirm,
                            Singleton<Locale.Localization>.Instance.GetString("continue_label"),
                            Utils.FunctionUtils.DoNothing,
                            Singleton<Locale.Localization>.Instance.GetString("cancel_label"),
                            ScreenStackBhv.Layer.Modal,
                            false);
                    }
                }
                else if (m_pressed)
                {
                    // Releasing before the hold completes cancels the press and plays the cancel
                    // sound through the parent.
                    ResetPress(true);
                }
            }
        }

        private void SubmitDown()
        {
            // A press starts only when it is not already pressed, the button is unlocked, nothing
            // is presenting, and the current table has a roll the profile can afford.
            if (!m_pressed
                && !m_isLocked
                && !m_parentRewardInterface.IsPresenting
                && SingletonMonoBehaviour<ProfileBhv>.Instance.GetCurrentProfile().HasPossibleUnlockTableRoll(m_currentUnlockTableId)
                && SingletonMonoBehaviour<ProfileBhv>.Instance.GetCurrentProfile().CanAffordUnlockTableRoll(m_currentUnlockTableId, SourceType.RUN))
            {
                m_pressed = true;
                m_buttonDirector.extrapolationMode = DirectorWrapMode.None; //Don't want to extrap the button hover timeline from the hold sfx playing
                // Rewinds first so the click timeline always plays from its start.
                PlayableDirectorUtil.ResetPlayableDirectorToBeginning(m_buttonDirector);
                m_buttonDirector.Play(m_clickAsset);
            }
        }

        /// <summary>
        /// The parent calls this with false on push and on resume. Release and unhover pass true to
        /// play the cancel sound.
        /// </summary>
        public void ResetPress(bool stopButtonHoldSfx = false)
        {
            m_pressed = false;
            m_buttonDirector.Stop();
            PlayableDirectorUtil.ResetPlayableDirectorToBeginning(m_buttonDirector);

            if (m_hovering)
            {
                // A button that is still hovered jumps straight to the end of the hover timeline,
                // so it keeps its hovered look.
                PlayableDirectorUtil.ForceDirectorToEndOfTimeline(m_buttonDirector, m_hoverAsset);
            }

            m_pressDuration = 0;
            if (stopButtonHoldSfx)
            {
                m_parentRewardInterface.StopButtonHoldSfx();
            }
        }

        /// <summary>
        /// The parent calls this on every push. Several outcomes are possible. With a DLC config
        /// id: owned and progressable or holding candles means unlocked; owned otherwise means
        /// locked with a quest tooltip; not owned means locked with the DLC tooltip. Without a DLC
        /// config id the button is unlocked.
        /// </summary>
        public void InitActorCosmeticButton()
        {
            m_textTooltip.Reset();

            if (!string.IsNullOrEmpty(m_dlcConfigID))
            {
                DLC.DLCManager.Instance.TryGetDLCConfigForActor(m_unlockTrackID, out DLC.DLCConfig config);
                if (DLC.DLCManager.Instance.DoesOwnDLCByName(m_dlcConfigID))
                {
                    var profileValues = SingletonMonoBehaviour<ProfileBhv>.Instance.GetCurrentProfile().GetProfileValuesForUnlockTrack(m_unlockTrackID);
                    if (SingletonMonoBehaviour<ProfileBhv>.Instance.GetCurrentProfile().GetCanProgressOnUnlockTrack(m_unlockTrackID) || profileValues.GetValue(ProfileValueType.CANDLES) > 0)
                    {
                        var resourceActor = Singleton<ResourceDatabaseActors>.Instance.GetResource(m_unlockTrackID);
                        m_dataContextBhv.SetSpriteValue("icon_sprite", resourceActor.m_ColorPortrait);
                        m_dataContextBhv.SetSpriteValue("dlc_sprite", null);
                        m_isLocked = false;
                    }
                    else
                    {
                        m_dataContextBhv.SetSpriteValue("icon_sprite", null);
                        m_dataContextBhv.SetSpriteValue("dlc_sprite", config.DLCIcon);
                        // Tooltip text is set after the tooltip starts. It is built from the key
                        // "hero_" + track id + "_locked", a newline, and the quest label.
                        m_textTooltip.AddPostStartCallback((Action)(() =>
                        {
                            m_textTooltip.Populate(Singleton<Locale.Localization>.Instance.GetString("hero_" + m_unlockTrackID + "_locked") + "\n" + Singleton<Locale.Localization>.Instance.GetString("dlc_complete_quest_label"));
                        }));

                        m_isLocked = true;
                    }
                }
                else
                {
                    m_dataContextBhv.SetSpriteValue("icon_sprite", null);
                    m_dataContextBhv.SetSpriteValue("dlc_sprite", config.DLCIcon);
                    m_isLocked = true;

                    m_textTooltip.AddPostStartCallback((Action)(() =>
                    {
                        m_textTooltip.Populate(Singleton<Locale.Localization>.Instance.GetString(config.DLCLocKey));
                    }));
                }
            }
            else
            {
                var resourceActor = Singleton<ResourceDatabaseActors>.Instance.GetResource(m_unlockTrackID);
                m_dataContextBhv.SetSpriteValue("icon_sprite", resourceActor.m_ColorPortrait);
                m_dataContextBhv.SetSpriteValue("dlc_sprite", null);
                m_isLocked = false;
            }

            // The lock state may have changed, so the cost and complete visuals are refreshed.
            UpdateCostLabelText();
        }

        /// <summary>
        /// Walks the tables in order. The current id follows each table until one that is not full
        /// is found, then stays there, so if every table is full the last one is current. Example:
        /// T1 5/5, T2 2/6, T3 0/4 gives current T2 and totals 7/15. A table with no possible unlock
        /// definitions can still become current but adds nothing to the totals.
        /// </summary>
        public void RefreshProgress()
        {
            m_numUnlocked = 0;
            m_totalItemCount = 0;
            bool hasFoundNotFullUnlockTable = false;

            foreach (var unlockId in m_unlockTableIds)
            {
                if (!hasFoundNotFullUnlockTable)
                {
                    m_currentUnlockTableId = unlockId;
                }

                if (Unlock.LibraryUnlockTables.HasPossibleUnlockDefinitions(unlockId))
                {
                    int unlockedCount = Unlock.LibraryUnlockTables.GetUnlockedCount(unlockId);
                    int totalCount = Unlock.LibraryUnlockTables.GetTotalCount(unlockId);
                    if (unlockedCount < totalCount)
                    {
                        hasFoundNotFullUnlockTable = true;
                    }
                    m_numUnlocked += unlockedCount;
                    m_totalItemCount += totalCount;
                }
            }

            // The localized pattern receives the unlocked count as {0} and the total as {1}.
            m_dataContextBhv.SetStringValue("unlock_progress", string.Format(Singleton<Localization>.Instance.GetString("altar_item_unlock_progress"), m_numUnlocked, m_totalItemCount));

            UpdateCostLabelText();
        }


        #region Hover State

        public void OnPointerEnter(PointerEventData eventData)
        {
            OnHoverStarted();
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            OnHoverStopped();
        }

        public void OnSelect(BaseEventData eventData)
        {
            OnHoverStarted();
        }

        public void OnDeselect(BaseEventData eventData)
        {
            OnHoverStopped();
        }

        private void OnHoverStarted()
        {
            // Do not change the state of the hover anim while reward is presenting
            if (!m_parentRewardInterface.IsPresenting)
            {
                // Shows the icon in colour while hovered.
                if (m_greyscaleMaterial != null && m_iconImage != null)
                {
                    m_iconImage.material = null;
                }

                // Button director was reverse playing, we also want to switch directions
                if (PlayableDirectorUtil.IsPlayingReverse(m_buttonDirector))
                {
                    PlayableDirectorUtil.StopPlayReverse(m_buttonDirector);
                }

                m_hovering = true;
                m_buttonDirector.extrapolationMode = DirectorWrapMode.Hold; //On mouse hovering we want to extrap effects like glow to stay
                // Hover and select both play the hover timeline forward.
                m_buttonDirector.Play(m_hoverAsset);
            }
        }

        public void OnHoverStopped()
        {
            if (m_greyscaleMaterial != null && m_iconImage != null)
            {
                // The greyscale is restored even while presenting.
                m_iconImage.material = m_greyscaleMaterial;
            }

            // Read once so that the reverse playback and the ResetPress below agree.
            bool isPresenting = m_parentRewardInterface.IsPresenting;
            if (!isPresenting)
            {
                m_buttonDirector.extrapolationMode = DirectorWrapMode.None; //We want to stop the animations when reversed playing hover effects complete
                PlayableDirectorUtil.PlayReverse(m_buttonDirector);
            }

            m_hovering = false;

            // If we unhovered while we press, we reset press
            if (m_pressed)
            {
                // No cancel sound plays if the unhover happens during a presentation.
                bool playButtonHoldCancelSfx = !isPresenting;
                ResetPress(playButtonHoldCancelSfx);
            }
        }
        #endregion

    }
}
