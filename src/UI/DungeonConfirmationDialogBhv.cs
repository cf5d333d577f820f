/*
 * Confirmation dialog shown before moving on to the next battle. Show stores the confirm and
 * decline callbacks, prepares and locks the hero ribbons, and sets guardian or dungeon text. It
 * also fills two containers with pooled reward items built from the loot pre-rolls, split into
 * already looted and upcoming. Confirm and decline each run their callback, then Clear, then ask
 * the screen to close. Clear nulls both callbacks, so a repeated press does nothing. Clear also
 * returns every spawned item to the pool, and Show calls it first so nothing carries over from a
 * previous showing.
 */
using Assets.Code.Audio;
using Assets.Code.UI;
using Assets.Code.CommonLogic.Pooling;
using Assets.Code.Data;
using Assets.Code.Inputs;
using Assets.Code.Item;
using Assets.Code.Library;
using Assets.Code.Locale;
using Assets.Code.UI.Banter;
using Assets.Code.UI.Items;
using Assets.Code.UI.Screens;
using Assets.Code.UI.Widgets;
using Assets.Code.Utils;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Assets.Code.Locale.Events;
using UnityEngine.EventSystems;
using Assets.Code.Combat;
using Assets.Code.Run;
using Assets.Code.Loot;

namespace Assets.Code.UI
{
    public class DungeonConfirmationDialogBhv : UiScreenWidgetBhv
    {
        /// <summary>
        /// These ribbons are locked in Show and deactivated when the screen starts closing.
        /// </summary>
        [SerializeField] private List<HeroRibbonBhv> m_heroRibbons = new List<HeroRibbonBhv>();

        [SerializeField] private UiScreenBhv m_screenBhv;
        [SerializeField] private GameObjectPoolBhv m_rewardItemPool;
        [SerializeField] private Transform m_lootedItemsContainer;
        [SerializeField] private Transform m_upcomingItemsContainer;
        [SerializeField] private ScrollRect m_scrollRect;
        [SerializeField] private DataContextBhv m_dataContextBhv;
        [SerializeField] private TextMeshProUGUI m_titleText;
        [SerializeField] private TextMeshProUGUI m_descText;

        [SerializeField] private GameObject m_continueButton;
        [SerializeField] private GameObject m_declineBtn;
        [SerializeField] private HeroRibbonContainerBhv m_heroRibbonContainer;
        
        private Action m_onConfirmCmd;
        private Action m_onDeclineCmd;
        /// <summary>
        /// Records every item spawned by Show, so Clear recycles exactly those and no others.
        /// </summary>
        private List<GameObject> m_itemsAdded = new List<GameObject>();


        protected override void Awake()
        {
            base.Awake();
            // The pool is initialized here, before any Show can spawn from it.
            m_rewardItemPool.Init();
        }

        public override void OnScreenOpenStart()
        {
            base.OnScreenOpenStart();

            AudioMgr.Instance.Play(AudioPathsBhv.MenuOpen);
        }

        public override void OnScreenCloseStart()
        {
            base.OnScreenCloseStart();

            AudioMgr.Instance.Play(AudioPathsBhv.MenuClose);

            //Deactivate the ribbons otherwise the can mask the campaign map
            foreach(HeroRibbonBhv ribbon in m_heroRibbons) {
                ribbon.Deactivate();
            }

        }
        protected override void AddListeners()
        {
            base.AddListeners();
            // Submit is tied to the screen's listener lifetime and removed again in
            // RemoveListeners.
            InputSystemBhv.AddListener("Submit", HandleOnConfirmPressed);
        }

        protected override void RemoveListeners()
        {
            base.RemoveListeners();
            InputSystemBhv.RemoveListener("Submit", HandleOnConfirmPressed);
        }

        private void HandleOnConfirmPressed(string actionname, InputActionDelegateValues values)
        {
            // A performed Submit only selects the continue button. The dialog confirms on the
            // canceled phase, so one press-and-release first highlights continue and then
            // confirms.
            if (values.m_performed == true)
            {
                EventSystem.current.SetSelectedGameObject(m_continueButton);
            }

            if (values.m_canceled == true)
            {
                OnConfirm();
            }
        }

        public void Show(Action confirmCmd, Action declineCmd, int nextBattleIndex, IReadOnlyList<LootPreRoll> nextLootPreRolls)
        {
            this.Clear();

            this.gameObject.SetActive(true);

            // The ribbon container is initialized, cached, activated and repositioned in this
            // order before the ribbons are locked below.
            m_heroRibbonContainer.Init();
            m_heroRibbonContainer.SetUpdateCache();
            m_heroRibbonContainer.SetHeroRibbonsActive(true);
            m_heroRibbonContainer.ResetRibbonPositions();


            m_onConfirmCmd = confirmCmd;
            m_onDeclineCmd = declineCmd;

            // A null decline callback hides the decline button; otherwise the button is shown.
            if (m_onDeclineCmd == null)
            {
                m_declineBtn.SetActive(false);
            }
            else
            {
                m_declineBtn.SetActive(true);
            }



            int ribbonCount = m_heroRibbons.Count;


            for(int i = 0; i < ribbonCount; i++) {
                m_heroRibbons[i].SetLocked(true); //Locked, but I think we want the unlocked sprite for this screen
            }


            SetTitleText();

            // The loop is inclusive. For example, with nextBattleIndex 2, pre-rolls 0 and 1 go to
            // the looted container and pre-roll 2 goes to the upcoming one. A non-null list needs
            // at least nextBattleIndex + 1 entries; a null list adds no items.
            for (int i = 0; i <= nextBattleIndex; i++)
            {
                if (nextLootPreRolls != null)
                {
                    foreach (Loot.Reward<LootType> reward in nextLootPreRolls[i].LootRewards)
                    {
                        ItemDefinition itemDefinition = SingletonMonoBehaviour<Library<string, ItemDefinition>>.Instance.GetLibraryElement(reward.m_id);


                        // Rewards whose id is not found in the item library are skipped.
                        if (itemDefinition != null)
                        {
                            GameObject item = m_rewardItemPool.Spawn();

                            if(i < nextBattleIndex)
                            {
                                item.transform.SetParent(m_lootedItemsContainer);
                                item.GetComponent<DataContextBhv>().SetBoolValue("looted", true);
                            }
                            else
                            {
                                item.transform.SetParent(m_upcomingItemsContainer);
                                item.GetComponent<DataContextBhv>().SetBoolValue("looted", false);
                            }
                            
                            // Resets the scale after reparenting, so the item shows at its own
                            // size inside the container.
                            item.transform.localScale = Vector3.one;

                            ItemInstance itemInstance = new ItemInstance(itemDefinition, reward.m_qty);

                            item.GetComponent<UninteractableRewardItemBhv>().Init(itemInstance, true);

                            m_itemsAdded.Add(item);
                        }
                    }
                }
            }
            // A value of 1 scrolls the list to the top.
            m_scrollRect.verticalNormalizedPosition = 1;
        }


		public void OnConfirm()
		{
			if(m_onConfirmCmd != null)
			{
                // The callback runs before Clear because Clear nulls it.
                m_onConfirmCmd?.Invoke();
                Clear();
                m_screenBhv.TryCloseScreen();
			}
		}
		
		public void OnDecline()
		{

            if (m_onDeclineCmd != null)
            {
                m_onDeclineCmd?.Invoke();
                Clear();

                m_screenBhv.TryCloseScreen();
            }
        }
		
		public void Clear()
		{
            m_onConfirmCmd = null;
            m_onDeclineCmd = null;

            foreach (GameObject item in m_itemsAdded)
            {
                item.GetComponent<UninteractableRewardItemBhv>().OnRecycle();
                m_rewardItemPool.Recycle(item);
            }
            m_itemsAdded.Clear();

            // Child buttons are found afresh on each Clear and reset.
            HighlightableButtonBhv[] buttonBhvs = this.GetComponentsInChildren<HighlightableButtonBhv>();
            foreach(HighlightableButtonBhv buttonBhv in buttonBhvs)
            {
                buttonBhv.Clear();
            }
            
		}

        //This basically shouldnt happen in a real build, but is possible in debug
        protected override void HandleEventLanguageFallbacksSet(EventLanguageFallbacksSet obj)
        {
            base.HandleEventLanguageFallbacksSet(obj);

            // Reloads the localized title and description when the language fallbacks change.
            SetTitleText();
        }


        private void SetTitleText()
        {
            // Guardian combat uses the guardian text keys; any other combat source uses the
            // dungeon keys.
            if(SingletonMonoBehaviour<RunBhv>.Instance.CombatScenarioData.m_LoadedFrom == CombatSource.GUARDIAN)
            {
                m_titleText.text = Localization.Instance.GetString("battle_advance_guardian_confirmation_title");
                m_descText.text = Localization.Instance.GetString("battle_advance_guardian_confirmation_desc");
            }
            else
            {
                m_titleText.text = Localization.Instance.GetString("battle_advance_dungeon_confirmation_title");
                m_descText.text = Localization.Instance.GetString("battle_advance_dungeon_confirmation_desc");
            }
        }
    }
}
