/*
 * Runs the altar item-reward presentation. PlayRewardPresentation stores the item id and starts a
 * coroutine. The coroutine waits for the icon to load, fills the data context with icon, name and
 * description, turns on one rarity object, and plays the initial timeline. Timeline signals then
 * chain the rest: the initial timeline starts the reward timeline, the reward timeline picks a
 * rarity timeline, and a pause signal holds the reward timeline until Submit or OnTimelineResume
 * releases it. When the reward director stops, the purchase state is cleared and the unlock totals
 * are recounted. Push and pop reset the flags, the directors and the child reward buttons so each
 * visit starts from the beginning.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Code.Actor;
using Assets.Code.Audio;
using Assets.Code.Audio.Narration;
using Assets.Code.CommonLogic;
using Assets.Code.Data;
using Assets.Code.Inputs;
using Assets.Code.Item;
using Assets.Code.Library;
using Assets.Code.Locale;
using Assets.Code.UI.Items;
using Assets.Code.UI.Managers;
using Assets.Code.UI.Widgets;
using Assets.Code.Unlock;
using Assets.Code.Utils;
using Assets.Code.Utils.Behaviors;
using Assets.Code.Utils.Serialization;
using FMODUnity;
using TMPro;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.UI;

namespace Assets.Code.UI.Screens
{
    public class AltarItemSubScreenBhv : SubScreenElementBhv, IItemRewardScreen
    {
        /// <summary>
        /// Plays first. A signal on its timeline calls OnInitialRewardTimelineSignal, which starts
        /// m_rewardDirector, and a signal on that one calls OnRewardDirectorTimelineSignal, which
        /// starts m_rarityDirector.
        /// </summary>
        [SerializeField] private PlayableDirector m_initialRewardDirector;
        [SerializeField] private PlayableDirector m_rewardDirector;
        [SerializeField] private PlayableDirector m_rarityDirector;
        [SerializeField] private ResourceDatabaseItem m_itemDatabase;
        [SerializeField] private DataContextBhv m_dataContextBhv;

        /// <summary>
        /// OnRewardDirectorTimelineSignal picks one of these from the item's type id, using the
        /// same tests and order as the rarity objects below.
        /// </summary>
        [Header("Rarity Playable Assets")]
        [SerializeField] private PlayableAsset m_coachRarityTimeline;
        [SerializeField] private PlayableAsset m_combatRarityTimeline;
        [SerializeField] private PlayableAsset m_restRarityTimeline;
        [SerializeField] private PlayableAsset m_commonRarityTimeline;
        [SerializeField] private PlayableAsset m_cultistRarityTimeline;
        [SerializeField] private PlayableAsset m_epicRarityTimeline;
        [SerializeField] private PlayableAsset m_rareRarityTimeline;

        [Header("Rarity GameObjects")]
        [SerializeField] private GameObject m_coachRarityObj;
        [SerializeField] private GameObject m_combatRarityObj;
        [SerializeField] private GameObject m_restRarityObj;
        [SerializeField] private GameObject m_commonRarityObj;
        [SerializeField] private GameObject m_cultistRarityObj;
        [SerializeField] private GameObject m_epicRarityObj;
        [SerializeField] private GameObject m_rareRarityObj;

        [Header("Audio")]
        [SerializeField] private EventReference m_buttonHoldEventRef;
        [SerializeField] private EventReference m_buttonCancelEventRef;
        [SerializeField] private EventReference m_rewardCloseEventRef;

        [Header("Language / Font")]
        [SerializeField] private TextMeshProUGUI m_itemNameText;
        [SerializeField] private Material m_defaultTitleTextMaterial;
        [SerializeField] private Material m_cjkTitleTextMaterial;
        [SerializeField] private Mask m_itemNameMask;
        [SerializeField] private GameObject m_itemNameSheen;
        
        /// <summary>
        /// Set by the pause signal. Cleared by OnTimelineResume, push and pop. While it is true,
        /// the Submit input resumes m_rewardDirector.
        /// </summary>
        private bool m_timelinePaused;
        /// <summary>
        /// True from the start of LoadIconAndPlay until OnRewardDirectorStop. This covers the
        /// icon-loading frames, when no director is playing yet, so IsPresenting already reports
        /// true then.
        /// </summary>
        private bool m_isPurchasing;
        private string m_activeRewardId;

        /// <summary>
        /// True while either reward director plays, while the reward timeline is held by the pause
        /// signal, or while a purchase is in flight. m_rarityDirector is not checked.
        /// </summary>
        public bool IsPresenting => PlayableDirectorUtil.IsPlaying(m_rewardDirector)
            || PlayableDirectorUtil.IsPlaying(m_initialRewardDirector)
            || m_timelinePaused || m_isPurchasing;
        public object LibraryItems { get; private set; }

        public override void OnScreenPushed(UiScreenPushParams pushParams = null)
        {
            base.OnScreenPushed(pushParams);

            var currLang = Singleton<Localization>.Instance.GetLanguage();
            // Fallback-reliant languages get the title material swapped and the mask and sheen
            // turned off. Other languages get the mask, the sheen and the default material back.
            if (currLang.IsFallbackReliant)
            {
                m_itemNameMask.enabled = false;
                m_itemNameSheen.SetActive(false);
                m_itemNameText.fontMaterial = m_cjkTitleTextMaterial;
            }
            else
            {
                m_itemNameMask.enabled = true;
                m_itemNameSheen.SetActive(true);
                m_itemNameText.fontMaterial = m_defaultTitleTextMaterial;
            }

            // Removes any handler still subscribed by a presentation that never finished, so the
            // += in OnInitialRewardTimelineSignal cannot stack a second one.
            m_rewardDirector.stopped -= OnRewardDirectorStop;
            m_timelinePaused = false;
            m_isPurchasing = false;
            m_activeRewardId = null;
            PlayableDirectorUtil.ResetPlayableDirectorToBeginning(m_initialRewardDirector);
            PlayableDirectorUtil.ResetPlayableDirectorToBeginning(m_rewardDirector);
            PlayableDirectorUtil.ResetPlayableDirectorToBeginning(m_rarityDirector);
            // Child reward buttons lose any pending press and hover state left from the last
            // visit.
            foreach (var candidateBhv in GetComponentsInChildren<AltarItemRewardButtonBhv>())
            {
                candidateBhv.ResetPress();
                candidateBhv.OnHoverStopped();
            }

            // Recounts the unlocked/total items before the screen shows.
            RefreshProgress();
        }

        public override void OnScreenPopped()
        {
            base.OnScreenPopped();

            SaveUtils.SaveCurrentGameMode(null);
            
            // If the hold loop is still playing when the screen closes, it is stopped and the
            // cancel sound plays.
            StopButtonHoldSfx();

            foreach (var candidateBhv in GetComponentsInChildren<AltarItemRewardButtonBhv>())
            {
                candidateBhv.ResetPress();
            }
            
            // The reward director is rewound and OnRewardDirectorStop is called directly. This
            // unsubscribes the handler, stops the rarity timeline, clears the purchase state and
            // refreshes progress even if the director never raised stopped.
            PlayableDirectorUtil.ResetPlayableDirectorToBeginning(m_rewardDirector);
            OnRewardDirectorStop(m_rewardDirector);
            m_timelinePaused = false;
        }
        
        protected override void AddListeners()
        {
            base.AddListeners();
            // Submit releases a paused reward timeline via HandleContinueFromReward.
            InputSystemBhv.AddListener("Submit", HandleContinueFromReward);
        }

        protected override void RemoveListeners()
        {
            base.RemoveListeners();
            InputSystemBhv.RemoveListener("Submit", HandleContinueFromReward);
        }

        /// <summary>
        /// Each child button refreshes itself, then its counts are summed. For example, buttons at
        /// 3/10 and 5/8 give 8 and 18, which fill the two placeholders of the localized total
        /// string.
        /// </summary>
        private void RefreshProgress()
        {
            var numUnlocked = 0;
            var numTotal = 0;
            foreach (var candidateBhv in GetComponentsInChildren<AltarItemRewardButtonBhv>())
            {
                candidateBhv.RefreshProgress();
                numUnlocked += candidateBhv.NumUnlocked;
                numTotal += candidateBhv.TotalItemCount;
            }

            m_dataContextBhv.SetStringValue("unlock_total_progress", string.Format(Singleton<Localization>.Instance.GetString("altar_item_unlock_total_progress"), numUnlocked, numTotal));
        }

        /// <summary>
        /// Called from a reward-timeline signal to hold the presentation until the player
        /// continues.
        /// </summary>
        public void OnTimelinePauseSignal()
        {
            m_timelinePaused = true;
            m_rewardDirector.Pause();
        }

        private void HandleContinueFromReward(string actionname, InputActionDelegateValues values)
        {
            // Only the performed phase of Submit resumes the timeline.
            if (values.m_performed)
            {
                OnTimelineResume();
            }
        }
        
        public void OnTimelineResume()
        {
            // Without this guard, Submit outside a pause would reset the buttons and play the
            // close sound for nothing.
            if (m_timelinePaused)
            {
                foreach (var candidateBhv in GetComponentsInChildren<AltarItemRewardButtonBhv>())
                {
                    candidateBhv.ResetPress();
                }
                m_timelinePaused = false;
                m_rewardDirector.Resume();
                
                // The close sound plays only when a paused reward is actually dismissed.
                SingletonMonoBehaviour<AudioMgr>.Instance.Play(m_rewardCloseEventRef);
            }
        }

        /// <summary>
        /// Entry point for a purchase. The id is kept in m_activeRewardId because the later
        /// timeline signals look the item up again by this field.
        /// </summary>
        public void PlayRewardPresentation(string itemId)
        {
            m_activeRewardId = itemId;
            
            // The rarity, sfx, and other sequences are timeline controlled
            // Load icon in async ahead of time so there is no delay when loading texture/sprite
            StartCoroutine(LoadIconAndPlay(itemId));
        }

        private IEnumerator LoadIconAndPlay(string itemId)
        {
            m_isPurchasing = true;
            
            //Wait until both sprite and texture are loaded before starting the reward timeline
            var itemDef = SingletonMonoBehaviour<Library<string, ItemDefinition>>.Instance.GetLibraryElement(itemId);
            // Polls once per frame until the icon is loaded, so the timeline never starts with a
            // missing sprite.
            while (!InventoryUiUtils.IsItemIconLoaded(itemDef))
            {
                yield return null;
            }

            // A pooled icon prefab is spawned only to read its sprite at appearance 1. The prefab
            // is recycled right after, and only the sprite reference stays in the data context.
            var itemIcon = InventoryUiUtils.SpawnItemPrefabFromObjectPool(InventoryUiUtils.GetItemIconPrefab(itemDef));
            var iconVab = itemIcon.GetComponent<VariableAppearanceBhv>();
            iconVab.SetAppearance(1f);
            m_dataContextBhv.SetSpriteValue("item_icon", iconVab.GetActiveChild().GetComponent<Image>().sprite);
            
            m_dataContextBhv.SetStringValue("item_name", Singleton<Localization>.Instance.GetString($"item_name_{itemId}"));
            m_dataContextBhv.SetStringValue("item_desc", ItemDescription.GetDescription(itemDef, -1, 0, false, false));
            
            InventoryUiUtils.RecycleItemPrefabToObjectPool(itemIcon);

            // The rarity lookup uses m_activeRewardId rather than the itemId parameter.
            var rarityLibItem = SingletonMonoBehaviour<Library<string, ItemDefinition>>.Instance.GetLibraryElement(m_activeRewardId);
            var rarityType = rarityLibItem.GetTypeAndSubTypeId();
            
            // All seven rarity objects are turned off first, so only the branch chosen below is
            // left visible.
            m_coachRarityObj.SetActive(false);
            m_combatRarityObj.SetActive(false);
            m_restRarityObj.SetActive(false);
            m_commonRarityObj.SetActive(false);
            m_cultistRarityObj.SetActive(false);
            m_epicRarityObj.SetActive(false);
            m_rareRarityObj.SetActive(false);
            
            // "combat" and "rest" must match exactly. The rest are substring tests in the order
            // common, rare, epic, cultist, so an id containing both "rare" and "epic" shows the
            // rare object. Any id that matches none of them falls through to the coach object.
            if(rarityType == "combat") {
                m_combatRarityObj.SetActive(true);
            }
            else if (rarityType == "rest")
            {
                m_restRarityObj.SetActive(true);
            }
            else if (rarityType.Contains("common"))
            {
                m_commonRarityObj.SetActive(true);
            }
            else if (rarityType.Contains("rare"))
            {
                m_rareRarityObj.SetActive(true);
            }
            else if (rarityType.Contains("epic"))
            {
                m_epicRarityObj.SetActive(true);
            }
            else if (rarityType.Contains("cultist"))
            {
                m_cultistRarityObj.SetActive(true);
            }
            else
            {
                m_coachRarityObj.SetActive(true);
            }
            
            // The initial timeline's signal later calls OnInitialRewardTimelineSignal to continue
            // the chain.
            m_initialRewardDirector.Play();
        }

        public void OnInitialRewardTimelineSignal()
        {
            // Subscribed just before play, so OnRewardDirectorStop runs once when this timeline
            // ends. The handler then removes itself.
            m_rewardDirector.stopped += OnRewardDirectorStop;
            m_rewardDirector.Play();
        }

        /// <summary>
        /// Repeats the type-id mapping from LoadIconAndPlay. The two must stay in sync or the
        /// rarity object and the rarity timeline would disagree.
        /// </summary>
        public void OnRewardDirectorTimelineSignal()
        {
            var rarityType = SingletonMonoBehaviour<Library<string, ItemDefinition>>.Instance.GetLibraryElement(m_activeRewardId).GetTypeAndSubTypeId();
            PlayableAsset currTimeline = null;
            if(rarityType == "combat") {
                currTimeline = m_combatRarityTimeline;
            }
            else if (rarityType == "rest")
            {
                currTimeline = m_restRarityTimeline;
            }
            else if (rarityType.Contains("common"))
            {
                currTimeline = m_commonRarityTimeline;
            }
            else if (rarityType.Contains("rare"))
            {
                currTimeline = m_rareRarityTimeline;
            }
            else if (rarityType.Contains("epic"))
            {
                currTimeline = m_epicRarityTimeline;
            }
            else if (rarityType.Contains("cultist"))
            {
                currTimeline = m_cultistRarityTimeline;
            }
            else
            {
                currTimeline = m_coachRarityTimeline;
            }
        
            // Play with an asset assigns that timeline to m_rarityDirector and starts it.
            m_rarityDirector.Play(currTimeline);
            
            SingletonMonoBehaviour<NarrationMgr>.Instance.Queue(NarrationType.ALTAR_OF_HOPE_BUY_ITEM);
        }

        /// <summary>
        /// Ends a presentation. It unsubscribes itself, stops the rarity timeline, clears the
        /// purchase state, recounts progress and lets the collection update its button
        /// notifications.
        /// </summary>
        private void OnRewardDirectorStop(PlayableDirector director)
        {
            m_rewardDirector.stopped -= OnRewardDirectorStop;
            m_rarityDirector.Stop();
            m_isPurchasing = false;
            m_activeRewardId = null;
            RefreshProgress();
            m_subScreenCollectionBhv.CheckButtonNotifications();
        }

        public void StartButtonHoldSfx()
        {
            SingletonMonoBehaviour<AudioMgr>.Instance.Play(m_buttonHoldEventRef);
        }
        
        /// <summary>
        /// Stopping is skipped when the loop is not playing, so the cancel sound only follows a
        /// hold that was actually heard.
        /// </summary>
        public void StopButtonHoldSfx()
        {
            if (AudioEventUtils.IsEventPlaying(m_buttonHoldEventRef))
            {
                SingletonMonoBehaviour<AudioMgr>.Instance.Stop(m_buttonHoldEventRef, false);
                SingletonMonoBehaviour<AudioMgr>.Instance.Play(m_buttonCancelEventRef);
            }
        }
    }
}
