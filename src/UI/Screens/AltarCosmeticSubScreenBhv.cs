/*
 * Runs the reward presentation for the cosmetic altar sub-screen. A child button asks it to
 * present an item id. It fills the data context with a label, an icon and a description, waits one
 * frame, then chains three timelines through signals: initial director, then reward director, then
 * rarity director plus narration. The reward director pauses on a signal until Submit resumes it,
 * and its stopped callback ends the presentation. IsPresenting combines the playing directors, the
 * pause flag and the purchase flag, so buttons ignore input while a reward is shown. Pushing the
 * screen resets all of this state.
 */
using Assets.Code.Actor;
using Assets.Code.Data;
using Assets.Code.Inputs;
using Assets.Code.Library;
using Assets.Code.Locale;
using Assets.Code.UI.Managers;
using Assets.Code.UI.Screens;
using Assets.Code.UI.Widgets;
using Assets.Code.Utils;
using Newtonsoft.Json;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.UI;
using Assets.Code.Utils.Serialization;
using Assets.Code.Audio;
using Assets.Code.Audio.Narration;
using TMPro;

namespace Assets.Code.UI.Screens
{
    /// <summary>
    /// Child AltarItemRewardButtonBhv objects find this screen through the IItemRewardScreen
    /// interface on their screen parent, and they route presentations and hold sounds through it.
    /// </summary>
    public class AltarCosmeticSubScreenBhv : SubScreenElementBhv, IItemRewardScreen
    {
        [UnityEngine.SerializeField]
        private DataContextBhv m_dataContextBhv;

        [UnityEngine.SerializeField]
        private PlayableDirector m_initialRewardDirector;

        [UnityEngine.SerializeField]
        private PlayableDirector m_rewardDirector;

        [UnityEngine.SerializeField]
        private PlayableDirector m_rarityDirector;

        [UnityEngine.SerializeField]
        private Sprite m_weaponKitSprite;

        [UnityEngine.SerializeField]
        private Sprite m_colorPaletteSprite;

        /// <summary>
        /// Every id listed here must be unlocked in the current profile for this sub-screen to
        /// count as unlocked.
        /// </summary>
        [UnityEngine.SerializeField]
        private List<string> m_unlockScreenIds = new List<string>();

        [UnityEngine.Header("Audio")]
        [UnityEngine.SerializeField]
        private FMODUnity.EventReference m_buttonHoldEventRef;
        [UnityEngine.SerializeField]
        private FMODUnity.EventReference m_buttonCancelEventRef;
        [UnityEngine.SerializeField]
        private FMODUnity.EventReference m_rewardCloseEventRef;

        [UnityEngine.Header("Language / Font")]
        [UnityEngine.SerializeField]
        private TextMeshProUGUI m_itemNameText;
        [UnityEngine.SerializeField]
        private Material m_defaultTitleTextMaterial;
        [UnityEngine.SerializeField]
        private Material m_cjkTitleTextMaterial;
        [UnityEngine.SerializeField]
        private Mask m_itemNameMask;
        [UnityEngine.SerializeField]
        private GameObject m_itemNameSheen;

        /// <summary>
        /// Set by a timeline signal while the reward director waits for Submit, so the screen
        /// counts as presenting even though no director is playing.
        /// </summary>
        private bool m_timelinePaused = false;
        /// <summary>
        /// Set at the start of LoadIconAndPlay and cleared in OnRewardDirectorStop, which covers
        /// the skipped frame before the first director plays.
        /// </summary>
        private bool m_isPurchasing;

        public bool IsPresenting
        {
            // Buttons check this before hovering, pressing or purchasing, so any one true term
            // blocks them.
            get { return PlayableDirectorUtil.IsPlaying(m_rewardDirector) || PlayableDirectorUtil.IsPlaying(m_initialRewardDirector) || m_timelinePaused || m_isPurchasing; }
        }

        public override bool IsUnlocked()
        {
            // The editor pref unlocks the screen without checking the profile.
            if (TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.ALTAR_OF_HOPE_UNLOCK_COSMETIC_ALTAR))
            {
                return true;
            }

            // Starts true and ANDs each id's state, so an empty list counts as unlocked. For
            // example, A unlocked and B locked gives true & true & false = false.
            bool isUnlocked = true;
            foreach (string screenId in m_unlockScreenIds)
            {
                isUnlocked &= SingletonMonoBehaviour<Profile.ProfileBhv>.Instance.GetCurrentProfile().GetIsUnlocked(screenId);
            }
            return isUnlocked;
        }

        public override void OnScreenPushed(UiScreenPushParams pushParams = null)
        {
            base.OnScreenPushed(pushParams);

            // Update title text for fallback languages
            if (Singleton<Localization>.Instance.GetLanguage().IsFallbackReliant)
            {
                // Languages relying on fallback fonts lose the mask and sheen and get the
                // alternate title material. Other languages get them back, because a later push
                // must undo an earlier switch.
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

            // Drops a stopped handler left by an unfinished presentation, so the next
            // OnInitialRewardTimelineSignal cannot attach a second one. Removing a handler that is
            // not attached does nothing.
            m_rewardDirector.stopped -= OnRewardDirectorStop;
            m_timelinePaused = false;
            m_isPurchasing = false;
            // All three directors are rewound so a new presentation starts from their first
            // frames.
            PlayableDirectorUtil.ResetPlayableDirectorToBeginning(m_initialRewardDirector);
            PlayableDirectorUtil.ResetPlayableDirectorToBeginning(m_rewardDirector);
            PlayableDirectorUtil.ResetPlayableDirectorToBeginning(m_rarityDirector);

            // Each button re-reads its DLC and lock state, clears any press without the cancel
            // sound, and plays its unhover.
            foreach (AltarItemRewardButtonBhv altarItemRewardButtonBhv in GetComponentsInChildren<AltarItemRewardButtonBhv>())
            {
                altarItemRewardButtonBhv.InitActorCosmeticButton();
                altarItemRewardButtonBhv.ResetPress(false);
                altarItemRewardButtonBhv.OnHoverStopped();
            }
        }

        public override void OnScreenPopped()
        {
            base.OnScreenPopped();

            // Saves so that unlocks bought on this screen persist.
            SaveUtils.SaveCurrentGameMode();
            // If a hold loop is still playing, it is stopped and the cancel sound plays.
            StopButtonHoldSfx();
        }

        protected override void AddListeners()
        {
            base.AddListeners();

            InputSystemBhv.AddListener("Submit", HandleContinueFromReward);
        }

        protected override void RemoveListeners()
        {
            base.RemoveListeners();

            InputSystemBhv.RemoveListener("Submit", HandleContinueFromReward);
        }

        private void HandleContinueFromReward(string actionName, InputActionDelegateValues values)
        {
            // OnTimelineResume does nothing unless the reward timeline is paused, so Submit at
            // other times has no effect here.
            if (values.m_performed)
            {
                OnTimelineResume();
            }
        }

        /// <summary>
        /// Called by a signal in the reward timeline. Presentation stays blocked until
        /// OnTimelineResume.
        /// </summary>
        public void OnTimelinePauseSignal()
        {
            m_timelinePaused = true;
            m_rewardDirector.Pause();
        }

        public void OnTimelineResume()
        {
            if (m_timelinePaused)
            {
                // Clears button presses silently before resuming, so no hold continues into the
                // rest of the presentation.
                foreach (AltarItemRewardButtonBhv altarItemRewardButtonBhv in GetComponentsInChildren<AltarItemRewardButtonBhv>())
                {
                    altarItemRewardButtonBhv.ResetPress(false);
                }
                m_timelinePaused = false;
                m_rewardDirector.Resume();

                SingletonMonoBehaviour<AudioMgr>.Instance.Play(m_rewardCloseEventRef);
            }
        }

        /// <summary>
        /// Entry point from a button's Purchase. The coroutine sets m_isPurchasing before its first
        /// yield, so IsPresenting is already true when this returns.
        /// </summary>
        public void PlayRewardPresentation(string itemId)
        {
            StartCoroutine(LoadIconAndPlay(itemId));
        }

        private IEnumerator LoadIconAndPlay(string itemId)
        {
            m_isPurchasing = true;

            // Any id missing from the weapon kit database is shown with the palette label and
            // icon.
            if (Singleton<ResourceDatabaseActorWeaponKits>.Instance.GetResource(itemId) == null)
            {
                m_dataContextBhv.SetStringValue("item_name", Singleton<Localization>.Instance.GetString("hero_palette_label"));
                m_dataContextBhv.SetSpriteValue("item_icon", m_colorPaletteSprite);
            }
            else
            {
                m_dataContextBhv.SetStringValue("item_name", Singleton<Localization>.Instance.GetString("weapon_kit_label"));
                m_dataContextBhv.SetSpriteValue("item_icon", m_weaponKitSprite);
            }
            // The item id itself is used as the localization key for the description.
            m_dataContextBhv.SetStringValue("item_desc", Singleton<Localization>.Instance.GetString(itemId));

            // Waiting an additional frame here to hack around 0 duration banner display problem when the description gets to big.
            yield return null;

            // A signal in this timeline calls OnInitialRewardTimelineSignal.
            m_initialRewardDirector.Play();
        }

        public void OnInitialRewardTimelineSignal()
        {
            // Subscribed just before playing and removed in OnRewardDirectorStop, so it runs once
            // per presentation.
            m_rewardDirector.stopped += OnRewardDirectorStop;
            m_rewardDirector.Play();
        }

        public void OnRewardDirectorTimelineSignal()
        {
            // Called by a signal in the reward timeline.
            m_rarityDirector.Play();
            SingletonMonoBehaviour<NarrationMgr>.Instance.Queue(NarrationType.ALTAR_OF_HOPE_BUY_COSMETIC);
        }

        private void OnRewardDirectorStop(PlayableDirector director)
        {
            m_rewardDirector.stopped -= OnRewardDirectorStop;
            // Ending the reward also stops the rarity timeline and clears the purchase flag, which
            // ends IsPresenting unless a director is still playing.
            m_rarityDirector.Stop();
            m_isPurchasing = false;

            // A purchase may change which tabs need notifications, so they are checked again.
            m_subScreenCollectionBhv.CheckButtonNotifications();
        }

        /// <summary>
        /// Buttons call this on the first frame of a press.
        /// </summary>
        public void StartButtonHoldSfx()
        {
            SingletonMonoBehaviour<AudioMgr>.Instance.Play(m_buttonHoldEventRef);
        }

        public void StopButtonHoldSfx()
        {
            // Checked first so the cancel sound plays only when a hold loop was actually running.
            if (AudioEventUtils.IsEventPlaying(m_buttonHoldEventRef))
            {
                SingletonMonoBehaviour<AudioMgr>.Instance.Stop(m_buttonHoldEventRef);
                SingletonMonoBehaviour<AudioMgr>.Instance.Play(m_buttonCancelEventRef);
            }
        }
    }
}
