/*
 * Drives the profile selection panel and the nested create-profile window. Each is opened and
 * closed by a PlayableDirector whose assigned asset, the In or Out timeline, doubles as its open
 * state. Opening rewinds and plays the In timeline. Closing subscribes a one-shot stopped handler,
 * plays the Out timeline, and deactivates the panel's object when it stops. RefreshProfiles
 * rebuilds a fixed number of pooled ProfileSelectItemBhv slots from ProfileBhv's profiles. Each
 * slot receives this panel so it can refresh the list after renaming or deleting.
 */
using System.Collections.Generic;
using Assets.Code.Audio;
using Assets.Code.CommonLogic.Pooling;
using Assets.Code.Inputs;
using Assets.Code.Profile;
using Assets.Code.Rules;
using Assets.Code.UI.Elements;
using Assets.Code.UI.Screens;
using Assets.Code.UI.Widgets;
using Assets.Code.Utils;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Playables;
using UnityEngine.UI;

namespace Assets.Code.UI
{
    public class ProfileSelectBhv : UiBaseBhv
    {
        [SerializeField] PlayableDirector m_profileSelectPanel;
        [SerializeField] PlayableAsset m_profileSelectIn;
        [SerializeField] PlayableAsset m_profileSelectOut;

        [SerializeField] PlayableAsset m_createProfileIn;
        [SerializeField] PlayableAsset m_createProfileOut;

        [SerializeField] GameObjectPoolBhv m_profileItemPool;
        [SerializeField] ProfileCreationWidgetBhv m_creationWidgetBhv;
        [SerializeField] MainMenuUiScreenBhv m_mainMenuScreenBhv;
        [SerializeField] ScrollRect m_profilesScroll;
        PlayableDirector m_createWindowDirector;

        public bool IsInputtingText => m_creationWidgetBhv.IsInputtingText;

        /// <summary>
        /// Every slot spawned by the last RefreshProfiles, in display order; they are recycled and
        /// cleared at the start of the next refresh.
        /// </summary>
        List<GameObject> m_profileItemsAdded = new List<GameObject>();

        /// <summary>
        /// The item currently highlighted as the active profile, set by RefreshProfiles and
        /// OnProfileSelected.
        /// </summary>
        ProfileSelectItemBhv m_selectedProfileBhv;

        protected override void Awake()
        {
            base.Awake();
            m_createWindowDirector = m_creationWidgetBhv.GetComponent<PlayableDirector>();
        }

        public void Init()
        {
            // Covers Init being called before Awake has run, which happens while this object is
            // still inactive.
            if (m_createWindowDirector == null)
            {
                m_createWindowDirector = m_creationWidgetBhv.GetComponent<PlayableDirector>();
            }

            m_profileItemPool.Init();

            // Snaps both directors to the end of their Out timelines so both panels start closed.
            PlayableDirectorUtil.ForceDirectorToEndOfTimeline(
                m_profileSelectPanel,
                m_profileSelectOut,
                forceComplete: true);

            PlayableDirectorUtil.ForceDirectorToEndOfTimeline(
                m_createWindowDirector,
                m_createProfileOut,
                forceComplete: true);
        }

        public bool IsCreateProfileWindowActive()
        {
            // Open state is read from the assigned timeline asset. The window counts as active
            // from the moment its In timeline is assigned until Out replaces it.
            return m_createWindowDirector.playableAsset == m_createProfileIn;
        }

        public bool IsProfileSelectWindowActive()
        {
            return m_profileSelectPanel.playableAsset == m_profileSelectIn;
        }

        protected override void OnEnable()
        {
            base.OnEnable();

            // Drops an exit handler left by a close that disabling this object interrupted, before
            // the panels are forced shut.
            m_profileSelectPanel.stopped -= OnProfileSelectExitComplete;

            PlayableDirectorUtil.ForceDirectorToEndOfTimeline(
                m_profileSelectPanel,
                m_profileSelectOut,
                forceComplete: true);

            PlayableDirectorUtil.ForceDirectorToEndOfTimeline(
                m_createWindowDirector,
                m_createProfileOut,
                forceComplete: true);
        }

        void OnDisable()
        {
            m_profileSelectPanel.stopped -= OnProfileSelectExitComplete;
            m_createWindowDirector.stopped -= OnCreateProfileExitComplete;
        }

        public void OnCreateNewProfileBtn()
        {
            // Ignored while the create window is open, so repeated presses do not create extra
            // profiles.
            if (!IsCreateProfileWindowActive())
            {
                SingletonMonoBehaviour<ProfileBhv>.Instance.CreateNewProfile();

                SingletonMonoBehaviour<AudioMgr>.Instance.Play(
                    AudioPathsBhv.ClickConfirm);

                m_createWindowDirector.gameObject.SetActive(true);

                // Clears a pending exit handler so a close still in flight cannot hide the window
                // just opened.
                m_createWindowDirector.stopped -= OnCreateProfileExitComplete;

                PlayableDirectorUtil
                    .ResetPlayableDirectorToBeginning(m_createWindowDirector, m_createProfileIn);

                m_createWindowDirector.Play(m_createProfileIn);

                m_creationWidgetBhv.Init();
                RefreshProfiles();
            }
        }

        public void OnCreateNewProfileCancel()
        {
            // Only acts once the create window has fully opened; a cancel during the In animation
            // or while closing is ignored.
            if (!PlayableDirectorUtil.IsPlaying(m_createWindowDirector) &&
                m_createWindowDirector.playableAsset == m_createProfileIn)
            {
                // Removes the current profile, which pairs with the CreateNewProfile call made
                // when the window opened.
                SingletonMonoBehaviour<ProfileBhv>.Instance.RemoveCurrentProfile();
                RefreshProfiles();
                EventSystem.current.SetSelectedGameObject(null);
                // Subscribe before Play so the handler catches the stop of the Out timeline; it
                // unsubscribes itself and hides the window.
                m_createWindowDirector.stopped += OnCreateProfileExitComplete;
                m_createWindowDirector.Play(m_createProfileOut);
            }
        }

        void OnCreateProfileExitComplete(PlayableDirector director)
        {
            m_createWindowDirector.stopped -= OnCreateProfileExitComplete;
            m_createWindowDirector.gameObject.SetActive(false);
        }

        public void OnExitProfileSelectButton()
        {
            // Ignored while the select panel is animating in or out.
            if (!PlayableDirectorUtil.IsPlaying(m_profileSelectPanel))
            {
                // Closes the create window first; that call does nothing unless the window is
                // fully open and idle.
                OnCreateNewProfileCancel();
                m_mainMenuScreenBhv.SetMainMenuSelectablesEnabled(true);
                EventSystem.current.SetSelectedGameObject(null);
                // Only a panel showing its In timeline is closed, so pressing exit on an already
                // closed panel plays no Out animation.
                if (m_profileSelectPanel.playableAsset == m_profileSelectIn)
                {
                    m_profileSelectPanel.stopped += OnProfileSelectExitComplete;
                    m_profileSelectPanel.Play(m_profileSelectOut);
                }
            }
        }

        void OnProfileSelectExitComplete(PlayableDirector director)
        {
            m_profileSelectPanel.stopped -= OnProfileSelectExitComplete;
            m_profileSelectPanel.gameObject.SetActive(false);
        }

        public void Show()
        {
            m_profileSelectPanel.gameObject.SetActive(true);

            PlayableDirectorUtil.ResetPlayableDirectorToBeginning(
                m_profileSelectPanel,
                m_profileSelectIn);

            // Removing the exit handler stops a close still in progress from deactivating the
            // panel that is now reopening.
            m_profileSelectPanel.stopped -= OnProfileSelectExitComplete;
            m_profileSelectPanel.Play(m_profileSelectIn);

            RefreshProfiles();

            // Controller users get focus on the first slot's button. This relies on
            // RefreshProfiles having spawned at least one slot, meaning m_maxNumProfiles is above
            // 0.
            if (SingletonMonoBehaviour<InputSystemBhv>.Instance.ActiveInputDevice ==
                InputSystemBhv.InputDevice.CONTROLLER)
            {
                EventSystem.current
                    .SetSelectedGameObject(
                        m_profileItemsAdded.First().GetComponentInChildren<Button>().gameObject);
            }
        }

        public void RefreshProfiles()
        {
            // Items are reset and returned to the pool before the list is cleared, so no slot is
            // left referencing an old profile.
            foreach (var profileObject in m_profileItemsAdded)
            {
                profileObject.GetComponent<ProfileSelectItemBhv>().OnRecycle();
                m_profileItemPool.Recycle(profileObject);
            }

            m_profileItemsAdded.Clear();

            var currentProfileGuid =
                SingletonMonoBehaviour<ProfileBhv>.Instance.GetCurrentProfileGuid();

            var numberOfProfiles =
                SingletonMonoBehaviour<ProfileBhv>.Instance.GetNumberOfProfiles();

            var maxNumProfiles = RulesManager.GetRules<ProfileRules>().m_maxNumProfiles;

            RectTransform scrollTarget = null;

            // Always spawns m_maxNumProfiles slots: the first numberOfProfiles hold profiles and
            // the rest are empty create slots. With a maximum of 4 and 2 profiles, slots 0 and 1
            // are filled and slots 2 and 3 are empty.
            for (var i = 0; i < maxNumProfiles; ++i)
            {
                var profileObject = m_profileItemPool.Spawn(m_profileItemPool.transform);
                var profileItem = profileObject.GetComponent<ProfileSelectItemBhv>();
                if (i < numberOfProfiles)
                {
                    var profileInstance =
                        SingletonMonoBehaviour<ProfileBhv>.Instance.GetProfileAtIndex(i);
                    profileItem.Init(profileInstance, this);
                    // The slot of the current profile is highlighted, remembered as selected, and
                    // used as the scroll target.
                    if (profileInstance.ProfileGuid == currentProfileGuid)
                    {
                        scrollTarget = profileItem.GetComponent<RectTransform>();
                        profileItem.Select();
                        m_selectedProfileBhv = profileItem;
                    }
                }
                else
                {
                    profileItem.InitEmpty();
                }

                m_profileItemsAdded.Add(profileObject);
            }

            // Snaps the scroll view to the current profile's slot within the pool's layout.
            UiUtils.ScrollRectSnapTo(
                m_profilesScroll,
                m_profileItemPool.GetComponent<RectTransform>(),
                scrollTarget);

            m_mainMenuScreenBhv.UpdateProfileItems();
        }

        public void OnProfileSelected(ProfileSelectItemBhv selectedBhv)
        {
            // Selection is locked while a new profile is being created.
            if (IsCreateProfileWindowActive())
            {
                return;
            }

            // Clicking an empty slot starts profile creation instead of selecting.
            if (selectedBhv.IsEmpty)
            {
                OnCreateNewProfileBtn();
                return;
            }

            // The click sound plays only when a different item is chosen; reselecting the current
            // one still reapplies selection silently.
            if (m_selectedProfileBhv != selectedBhv)
            {
                SingletonMonoBehaviour<AudioMgr>.Instance.Play(
                    AudioPathsBhv.MinorClick);
            }

            m_selectedProfileBhv.Deselect();
            selectedBhv.Select();
            // Makes the chosen profile current in ProfileBhv, so the next RefreshProfiles
            // highlights the same slot.
            SingletonMonoBehaviour<ProfileBhv>.Instance
                .SetCurrentProfile(selectedBhv.GetProfileInstance());

            m_selectedProfileBhv = selectedBhv;
            m_mainMenuScreenBhv.UpdateProfileItems();
        }

        /// <summary>
        /// Closes the create window through the same self-removing stopped handler as cancelling,
        /// but keeps the new profile.
        /// </summary>
        public void OnProfileCreated()
        {
            EventSystem.current.SetSelectedGameObject(null);
            m_createWindowDirector.stopped += OnCreateProfileExitComplete;
            m_createWindowDirector.Play(m_createProfileOut);
            RefreshProfiles();
            m_mainMenuScreenBhv.UpdateProfileItems();
        }

        #region Audio Signals
        public void OnShowProfileSelectionAudioSignal()
        {
            SingletonMonoBehaviour<AudioMgr>.Instance.Play(
                AudioPathsBhv.MenuOpen);
        }

        public void OnHideProfileSelectionAudioSignal()
        {
            SingletonMonoBehaviour<AudioMgr>.Instance.Play(
                AudioPathsBhv.MenuClose);
        }

        public void OnShowCreateProfileAudioSignal()
        {
            SingletonMonoBehaviour<AudioMgr>.Instance.Play(
                AudioPathsBhv.MenuOpen);
        }

        public void OnHideCreateProfileAudioSignal()
        {
            SingletonMonoBehaviour<AudioMgr>.Instance.Play(
                AudioPathsBhv.MenuClose);
        }
        #endregion

        /// <summary>
        /// Only the creation widget is updated here; empty slots pick up localized labels on the
        /// next RefreshProfiles.
        /// </summary>
        public void OnLanguageChange()
        {
            m_creationWidgetBhv.OnLanguageChange();
        }
    }
}
