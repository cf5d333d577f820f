/*
 * Drives one class hero entry on the altar's unlock track. It shows the class portrait, name and
 * lock state through the data context, and plays icon timelines on hover, click and unlock. Init
 * builds the spend callback it hands to the base track, then caches the actor resource and class
 * data that RefreshIcon and that callback read, so those fields are valid only after Init.
 * InitDLCLocked instead stores a DLC config, which switches RefreshIcon and OnIconClick to the
 * store-prompt path. Init, spends and language changes all end in RefreshIcon, so the visuals
 * follow unlock and candle state.
 */
using Assets.Code.Actor;
using Assets.Code.Audio;
using Assets.Code.Data;
using Assets.Code.DLC;
using Assets.Code.Locale;
using Assets.Code.Platform;
using Assets.Code.Profile;
using Assets.Code.Unlock;
using Assets.Code.UI.Managers;
using Assets.Code.Utils;
using System;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.UI;

namespace Assets.Code.UI
{
    public class AltarClassHeroBhv : AltarProgressTrackBaseBhv
    {
        [SerializeField]
        private Image m_spriteIcon;

        [SerializeField]
        private PlayableDirector m_iconDirector;

        [SerializeField]
        private PlayableAsset m_iconHoverAsset;

        [SerializeField]
        private PlayableAsset m_iconClickAsset;

        [SerializeField]
        private PlayableAsset m_characterUnlockAsset;

        [SerializeField]
        private ui.UIPointerDownBhv m_uiPointerBhv;

        [SerializeField]
        private Color m_questLockedColor;

        [SerializeField]
        private GameObject m_progressSliderObject;

        /// <summary>
        /// Non-null only after InitDLCLocked, and Init clears it. It selects the DLC branch in
        /// RefreshIcon and the store dialog in OnIconClick.
        /// </summary>
        private DLCConfig m_dlcConfig;

        /// <summary>
        /// Last seen unlock state of the class. The spend callback compares against it so that the
        /// unlock timeline plays only on the spend that turns it true.
        /// </summary>
        private bool m_isUnlocked;

        private ActorDataClass m_actorDataClass;
        private Actor.ResourceActor m_resourceActor;

        public override void Init(UnlockTrackDefinition unlockTrackDef, ScrollRect parentScrollRect, Action trackSpendCmd = null)
        {
            // Clearing the config makes RefreshIcon and OnIconClick take the normal track path
            // after Init, even if InitDLCLocked ran on this entry before.
            m_dlcConfig = null;

            m_progressSliderObject.SetActive(true);

            // This callback dereferences m_actorDataClass, which is assigned only after base.Init
            // returns, so it must not be invoked during base.Init.
            trackSpendCmd = delegate
            {
                // Hold keeps the last frame of the click or unlock timeline on screen after it
                // finishes.
                m_iconDirector.extrapolationMode = DirectorWrapMode.Hold;
                PlayableDirectorUtil.ResetPlayableDirectorToBeginning(m_iconDirector, m_iconClickAsset);
                PlayableAsset playableAsset = m_iconClickAsset;
                // Example: locked before a spend and unlocked after it, the character unlock
                // timeline plays once; every later spend finds m_isUnlocked already true and plays
                // the click timeline.
                if (!m_isUnlocked)
                {
                    m_isUnlocked = m_actorDataClass.GetIsUnlocked();
                    if (m_isUnlocked)
                    {
                        playableAsset = m_characterUnlockAsset;
                    }
                }

                m_iconDirector.playableAsset = playableAsset;
                m_iconDirector.Play(playableAsset);
            };

            base.Init(unlockTrackDef, parentScrollRect, trackSpendCmd);

            // Candles stored in the profile for this track. Any amount above zero keeps the icon
            // clickable even when m_canProgress is false.
            float candleCount = SingletonMonoBehaviour<ProfileBhv>.Instance.GetCurrentProfile().GetProfileValuesForUnlockTrack(unlockTrackDef.m_Id).GetValue(ProfileValueType.CANDLES);

            m_resourceActor = Singleton<ResourceDatabaseActors>.Instance.GetResource(unlockTrackDef.m_Id, true);
            m_actorDataClass = SingletonMonoBehaviour<Library.Library<string, ActorDataClass>>.Instance.GetLibraryElement(unlockTrackDef.m_Id);
            m_isUnlocked = m_actorDataClass.GetIsUnlocked();

            // m_canProgress is read only after base.Init has run.
            m_uiPointerBhv.enabled = m_canProgress || candleCount > 0f;
            RefreshIcon();
            SetMilestoneAutoAnchoringActive(true);
        }

        public void InitDLCLocked(DLCConfig config)
        {
            m_progressSliderObject.SetActive(false);

            m_dlcConfig = config;
            m_dataContextBhv.SetBoolValue("dlc_locked", value: true);
            m_dataContextBhv.SetSpriteValue("dlc_icon", config.DLCIcon);
            m_dataContextBhv.SetStringValue("locked_label", Singleton<Locale.Localization>.Instance.GetString(config.DLCLocKey));
            m_dataContextBhv.SetSpriteValue("actor_sprite", null);
            m_dataContextBhv.SetStringValue("track_total_spent", "");
            m_dataContextBhv.SetStringValue("actor_name", "");
        }

        /// <summary>
        /// Returns a per-class sound for the first milestone. Any other milestone, missing class
        /// data, a class without an unlock, or an event reference that comes back null all fall
        /// back to the base sound.
        /// </summary>
        protected override FMODUnity.EventReference GetOverrideMilestoneEventRef(bool isFirstMilestone)
        {
            if (!isFirstMilestone)
            {
                return base.GetOverrideMilestoneEventRef(isFirstMilestone);
            }

            if (m_actorDataClass == null)
            {
                Debug.LogError("Missing ActorDataClass for first milestone override SFX.", gameObject);
                return base.GetOverrideMilestoneEventRef(isFirstMilestone);
            }

            if (!m_actorDataClass.GetHasUnlock())
            {
                return base.GetOverrideMilestoneEventRef(isFirstMilestone);
            }

            // The path is a fixed prefix plus the class id, so each class needs its own matching
            // event to get a custom first-milestone sound.
            FMODUnity.EventReference firstMilestoneEventRef = AudioEventUtils.MakeEventReference("event:/ui/altar_of_hope/city_upgrade_first_" + m_actorDataClass.Id);
            
            if (firstMilestoneEventRef.IsNull)
            {
                return base.GetOverrideMilestoneEventRef(isFirstMilestone);
            }

            return firstMilestoneEventRef;
        }

        /// <summary>
        /// Rewrites every bound data-context value. In the DLC branch it repeats the values
        /// InitDLCLocked set, so the locked look survives later refreshes.
        /// </summary>
        private void RefreshIcon()
        {
            if (m_dlcConfig == null)
            {
                m_isUnlocked = m_actorDataClass.GetIsUnlocked();
                string id = m_unlockTrackDefinition.m_Id;
                float candleCount = SingletonMonoBehaviour<ProfileBhv>.Instance.GetCurrentProfile().GetProfileValuesForUnlockTrack(id).GetValue(ProfileValueType.CANDLES);

                // The colour portrait needs both an unlocked class and an active track, meaning it
                // can progress or holds candles. Example: unlocked, m_canProgress false and zero
                // candles gives the BW portrait and also marks the entry quest-locked.
                if (m_isUnlocked && (m_canProgress || candleCount > 0f))
                {
                    m_dataContextBhv.SetSpriteValue("actor_sprite", m_resourceActor.m_ClassAltarPortrait);
                }
                else
                {
                    m_dataContextBhv.SetSpriteValue("actor_sprite", m_resourceActor.m_ClassAltarPortraitBW);
                }

                // The quest lock reuses the dlc_locked flag and the locked label. It shows the
                // owning DLC's icon when DLCManager returns a config, and no icon otherwise.
                bool isQuestLocked = !m_canProgress && !(candleCount > 0f);
                m_dataContextBhv.SetBoolValue("dlc_locked", isQuestLocked);
                if (isQuestLocked)
                {
                    m_dataContextBhv.SetColorValue("actor_color", m_questLockedColor);
                    DLCManager.Instance.TryGetDLCConfigForActor(id, out var outDLCConfig);
                    if (outDLCConfig != null)
                    {
                        m_dataContextBhv.SetSpriteValue("dlc_icon", outDLCConfig.DLCIcon);
                    }
                    else
                    {
                        m_dataContextBhv.SetSpriteValue("dlc_icon", null);
                    }

                    m_dataContextBhv.SetStringValue("locked_label", Singleton<Locale.Localization>.Instance.GetString("dlc_complete_quest_label"));
                }
                else
                {
                    m_dataContextBhv.SetColorValue("actor_color", Color.white);
                }

                string actorName = Singleton<Locale.Localization>.Instance.GetString(m_actorDataClass.Id);
                if (m_isUnlocked && (m_canProgress || candleCount > 0f))
                {
                    // Under the same condition that picks the colour portrait, the name is wrapped
                    // in a colour tag holding the {stat_buff} placeholder and passed through
                    // GetSubstitutedText.
                    actorName = Singleton<Locale.Localization>.Instance.GetSubstitutedText("<color=#{stat_buff}>" + actorName + "</color>");
                }

                m_dataContextBhv.SetStringValue("actor_name", actorName);
            }
            else
            {
                m_dataContextBhv.SetBoolValue("dlc_locked", value: true);
                m_dataContextBhv.SetSpriteValue("dlc_icon", m_dlcConfig.DLCIcon);
                m_dataContextBhv.SetStringValue("locked_label", Singleton<Locale.Localization>.Instance.GetString(m_dlcConfig.DLCLocKey));
                m_dataContextBhv.SetSpriteValue("actor_sprite", null);
                m_dataContextBhv.SetStringValue("track_total_spent", "");
                m_dataContextBhv.SetStringValue("actor_name", "");
            }
        }

        /// <summary>
        /// Refreshing after the base spend lets the portrait, name and quest lock reflect any
        /// unlock the spend caused.
        /// </summary>
        public override void OnTrackSpendAttempt(float spendValue = 1f)
        {
            base.OnTrackSpendAttempt(spendValue);
            RefreshIcon();
        }

        public void OnIconHoverEnter()
        {
            // If the director still holds a click or unlock timeline, it is forced to its end and
            // swapped for the hover asset, so the hover timeline replaces it.
            if (m_iconDirector.playableAsset == m_iconClickAsset || m_iconDirector.playableAsset == m_characterUnlockAsset)
            {
                PlayableDirectorUtil.ForceDirectorToEndOfTimeline(m_iconDirector);
                m_iconDirector.playableAsset = m_iconHoverAsset;
            }
            if (PlayableDirectorUtil.IsPlayingReverse(m_iconDirector))
            {
                PlayableDirectorUtil.StopPlayReverse(m_iconDirector);
            }
            m_iconDirector.extrapolationMode = DirectorWrapMode.None;
            m_iconDirector.Play(m_iconHoverAsset);
        }

        public override void OnIconHoverExit()
        {
            base.OnIconHoverExit();
            m_iconDirector.extrapolationMode = DirectorWrapMode.Hold;
            // Only a hover timeline is played in reverse; a click or unlock timeline still in the
            // director keeps holding its last frame.
            if (m_iconDirector.playableAsset == m_iconHoverAsset)
            {
                PlayableDirectorUtil.PlayReverse(m_iconDirector);
            }
        }

        /// <summary>
        /// DLC entries open a confirmation dialog whose OK opens the Steam URL on Steam and the
        /// Epic URL on any other platform. All other entries attempt a spend with the default
        /// amount of 1.
        /// </summary>
        public void OnIconClick()
        {
            if (m_dlcConfig != null)
            {
                Action okAction = delegate
                {
                    Application.OpenURL((PlatformMgr.Instance.Type == PlatformMgr.PlatformType.STEAM) ? m_dlcConfig.SteamURL : m_dlcConfig.EpicGamesURL);
                    SingletonMonoBehaviour<AudioMgr>.Instance.Play(AudioPathsBhv.ClickConfirm);
                };

                SingletonMonoBehaviour<CommonUiBhv>.Instance.ShowConfirmationDialog(CommonUiBhv.ConfirmationDialogType.HotkeyCloseable, Singleton<Locale.Localization>.Instance.GetString("dlc_confirmation_dialog_title"), Singleton<Locale.Localization>.Instance.GetString("dlc_confirmation_dialog_desc"), okAction, Singleton<Locale.Localization>.Instance.GetString("continue_label"), AudioEventUtils.PlayDefaultClick, Singleton<Locale.Localization>.Instance.GetString("cancel_label"));
            }
            else
            {
                OnTrackSpendAttempt();
            }
        }

        public override void HandleLanguageChange()
        {
            base.HandleLanguageChange();
            RefreshIcon();
        }
    }
}
