/*
 * Runs the inn dialog for hiring an available bounty hunter into the campaign roster. On open it
 * blocks the inn's floating UI and shows the hire cost. When the party already has four members,
 * it fills portrait slots so the player picks whom to replace; otherwise a single confirm button
 * is used. OnHirePressed hires the first available recruit, closes the screen and registers a
 * one-shot spawn listener that plays the hire animation and timeline on the new actor. Closing
 * plays an accept or decline sound depending on m_HireChosen and restores floating UI interaction
 * either way.
 */
using Assets.Code.Actor;
using Assets.Code.Audio;
using Assets.Code.Audio.Narration;
using Assets.Code.Campaign;
using Assets.Code.Data;
using Assets.Code.Events;
using Assets.Code.Inn;
using Assets.Code.Inn.Presentation;
using Assets.Code.Inputs;
using Assets.Code.Library;
using Assets.Code.Locale;
using Assets.Code.Locale.Events;
using Assets.Code.Run;
using Assets.Code.Score;
using Assets.Code.UI.Events;
using Assets.Code.UI.Managers;
using Assets.Code.UI.Screens;
using Assets.Code.Utils;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Assets.Code.UI.Widgets
{
    public class HunterHireScreenWidgetBhv : UiScreenWidgetBhv
    {
        [SerializeField] private UiScreenBhv m_screenBhv;		
        [SerializeField] private GameObject m_fullPartySelectionContainer;
        [SerializeField] private List<GameObject> m_fullPartyHeroObjects;
        [SerializeField] private DataContextBhv m_dataContextBhv;
        [SerializeField] private Button m_controllerInputBtn;
        /// <summary>
        /// Party member chosen for replacement; 0 means none, and OnHirePressed does not hire into
        /// a full party while it is 0.
        /// </summary>
        private uint m_selectedActorGuid;
        /// <summary>
        /// Reset on every open and set only by OnHireActor, so closing without hiring takes the
        /// decline path.
        /// </summary>
        private bool m_HireChosen;

        public override void OnScreenOpenStart()
        {
            base.OnScreenOpenStart();

            SingletonMonoBehaviour<InnPresentationBhv>.Instance.SetFloatingUIInteractable(false);

            m_HireChosen = false;

            IReadOnlyList<uint> hireGuids = SingletonMonoBehaviour<InnBhv>.Instance.GetHireActorGuids();
            int hireCost = RunBhv.Instance.GameManager.GetGameScore().GetNextScore(ScoreType.HEROES_HIRED);
            // The cost is the next score for heroes hired, shown negated: a next score of 50 is
            // formatted into the label as -50.
            m_dataContextBhv.SetStringValue("hire_desc", string.Format(Singleton<Localization>.Instance.GetString("hunter_hire_dialog_desc_label"), -hireCost));

            IReadOnlyList<uint> partyActorGuids = SingletonMonoBehaviour<CampaignBhv>.Instance.Roster.GetActorGuids(RosterStatusType.PARTY);

            // Four party members means a hero must be replaced, so the portrait slots are filled
            // in the roster's party order, which SelectHero indexes again.
            if (partyActorGuids.Count == 4) // select which hero to replace
            {
                m_fullPartySelectionContainer.SetActive(true);

                for (int i = 0; i < m_fullPartyHeroObjects.Count; i++)
                {
                    uint partyMemberActorGuid = partyActorGuids[i];
                    GameObject heroObj = m_fullPartyHeroObjects[i];

                    ActorInstance partyMember = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(partyMemberActorGuid);
                    ResourceActor resourceActor = Singleton<ResourceDatabaseActors>.Instance.GetResource(partyMember.ActorDataId);

                    DataContextBhv dataContext = heroObj.GetComponent<DataContextBhv>();
                    dataContext.SetSpriteValue("actor_sprite", resourceActor.m_ColorPortrait);
                }

                // Focus starts on the first portrait so a controller can move between the slots.
                EventSystem.current.SetSelectedGameObject(m_fullPartyHeroObjects.First());
            }
            else
            {
                m_fullPartySelectionContainer.SetActive(false);
                EventSystem.current.SetSelectedGameObject(m_controllerInputBtn.gameObject);
            }

            // Any open inn replacement screen is closed when this dialog opens.
            SingletonMonoBehaviour<CommonUiBhv>.Instance.CloseInnReplacementScreen();

            SingletonMonoBehaviour<InnPresentationBhv>.Instance.OnHunterHireScreenOpened();
            
            HandleOpenNarration();
            // Runs last, so its enable and focus decision overrides the selection made above.
            CheckToEnableConfirmNavigation();
        }

        private void CheckToEnableConfirmNavigation()
        {
            // The confirm button is enabled and focused only for a controller with no full-party
            // selection; with a full party, choosing a portrait hires directly, so the button
            // stays disabled.
            if (SingletonMonoBehaviour<InputSystemBhv>.Instance.ActiveInputDevice == InputSystemBhv.InputDevice.CONTROLLER &&
                !m_fullPartySelectionContainer.activeSelf)
            {
                m_controllerInputBtn.enabled = true;
                EventSystem.current.SetSelectedGameObject(m_controllerInputBtn.gameObject);
            }
            else
            {
                m_controllerInputBtn.enabled = false;
            }
        }

        public override void OnScreenCloseStart()
        {
            base.OnScreenCloseStart();

            // Only the decline path tells the inn presentation that the screen closed; the hire
            // path has already rebuilt the party and hidden the poster in OnHireActor.
            if (m_HireChosen)
            {
                SingletonMonoBehaviour<AudioMgr>.Instance.Play(AudioPathsBhv.InnHireBountyHunterAccept, 8);
            }
            else
            {
                SingletonMonoBehaviour<InnPresentationBhv>.Instance.OnHunterHireScreenClosed();
                SingletonMonoBehaviour<AudioMgr>.Instance.Play(AudioPathsBhv.InnHireBountyHunterDecline, 8);
            }
            SingletonMonoBehaviour<InnPresentationBhv>.Instance.SetFloatingUIInteractable(true);
        }

        public void OnHoverHeroIcon()
        {
            SingletonMonoBehaviour<AudioMgr>.Instance.Play(AudioPathsBhv.Mouseover, 8);    //ON HOVER
        }

        public void SelectHero(int index)
        {
            IReadOnlyList<uint> partyActorGuids = SingletonMonoBehaviour<CampaignBhv>.Instance.Roster.GetActorGuids(RosterStatusType.PARTY);
            // The index refers to the party list order used to fill the portraits in
            // OnScreenOpenStart.
            m_selectedActorGuid = partyActorGuids[index];

            for (int i = 0; i < m_fullPartyHeroObjects.Count; i++)
            {
                HighlightableIconButtonBhv highlightableIconButtonBhv = m_fullPartyHeroObjects[i].GetComponent<HighlightableIconButtonBhv>();
                if (i == index)
                {
                    // The click plays only when the slot was not already selected, so clicking the
                    // same hero again is silent.
                    if (!highlightableIconButtonBhv.Selected)
                    {
                        SingletonMonoBehaviour<AudioMgr>.Instance.Play(AudioPathsBhv.MinorClick, 8);
                    }
                    
                    highlightableIconButtonBhv.Select();
                }
                else
                {
                    highlightableIconButtonBhv.Deselect();
                }
            }

            // With a controller, picking a hero confirms at once instead of waiting for a separate
            // hire press.
            if (SingletonMonoBehaviour<InputSystemBhv>.Instance.ActiveInputDevice == InputSystemBhv.InputDevice.CONTROLLER)
            {
                OnHirePressed();
            }
        }

        protected override void HandleEventLanguageFallbacksSet(EventLanguageFallbacksSet obj)
        {
            base.HandleEventLanguageFallbacksSet(obj);
            CheckToEnableConfirmNavigation();
        }

        public void OnHirePressed()
        {
            IReadOnlyList<uint> hireGuids = SingletonMonoBehaviour<InnBhv>.Instance.GetHireActorGuids();

            // With no recruit available nothing happens; otherwise the first listed recruit is
            // hired.
            if (hireGuids.Count > 0)
            {
                uint hireGuid = hireGuids.First();

                if (m_fullPartySelectionContainer.activeSelf)
                {
                    if (m_selectedActorGuid != 0)
                    {
                        SingletonMonoBehaviour<CampaignBhv>.Instance.Roster.Hire(hireGuid, m_selectedActorGuid);
                        OnHireActor(hireGuid);
                    }
                }
                else
                {
                    // A replaced guid of 0 is passed when the party has room, the same value that
                    // means no selection above.
                    SingletonMonoBehaviour<CampaignBhv>.Instance.Roster.Hire(hireGuid, 0);
                    OnHireActor(hireGuid);
                }
            }
        }

        private void OnHireActor(uint hireGuid)
        {
            // Set before closing so OnScreenCloseStart takes the accept path.
            m_HireChosen = true;
            m_screenBhv.TryCloseScreen();

            // rebuild party
            SingletonMonoBehaviour<InnPresentationBhv>.Instance.RebuildParty();

            // hide the hunter poster in the inn
            SingletonMonoBehaviour<InnPresentationBhv>.Instance.HideHunterPoster();

            // register listener to detect new/replaced hero spawn and play hire timeline
            LightweightListener<ActorBhv> listenerActorSpawn = null;
            // The listener is declared first and assigned after, so the lambda can capture itself
            // and unregister once the hired actor spawns; spawns of other actors are ignored and
            // leave it registered.
            listenerActorSpawn = (ActorBhv actorBhv) =>
            {
                if (actorBhv.GetActorGuid() == hireGuid)
                {
                    actorBhv.SetAnimatorState("inn_hire");
                    SingletonMonoBehaviour<InnPresentationBhv>.Instance.PlayHireTimeline(actorBhv);
                    SingletonMonoBehaviour<InnPresentationBhv>.Instance.UnregisterSpawnActorListener(listenerActorSpawn);
                }
            };
            SingletonMonoBehaviour<InnPresentationBhv>.Instance.RegisterSpawnActorListener(listenerActorSpawn);
        }

        protected override void AddListeners()
        {
            base.AddListeners();
            // Confirm navigation is re-evaluated whenever the active input device changes while
            // the listeners are attached.
            EventManager.AddListener<EventActiveInputDeviceChanged>(HandleEventActiveInputDeviceChanged, false, -100);
        }

        protected override void RemoveListeners()
        {
            base.RemoveListeners();
            EventManager.RemoveListener<EventActiveInputDeviceChanged>(HandleEventActiveInputDeviceChanged);
        }

        private void HandleEventActiveInputDeviceChanged(EventActiveInputDeviceChanged obj)
        {
            CheckToEnableConfirmNavigation();
        }

        private void HandleOpenNarration()
        {
            string key = "bounty_hunter";
            IReadOnlyList<string> narrationsKeys = new List<string>() { key };

            // Recruit narration is queued with the single key bounty_hunter.
            SingletonMonoBehaviour<NarrationMgr>.Instance.Queue(NarrationType.INN_AVAILABLE_RECRUIT, narrationsKeys);
        }
    }
}
