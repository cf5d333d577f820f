/*
 * Runs the loot reward screen. On open it reads the pushed LootUiPushParams and writes localized
 * title, description and button labels into the data context. It also shows hero point, torch and
 * coach stat gains and pooled skill-unlock widgets. OnScreenOpenStart starts OnStart, which hides
 * every item and queues narration; OnScreenOpenCompleted starts LootPresentation, which reveals
 * skills and items and clears m_presenting. One PlayableDirector is shared by the looping timeline
 * and the inventory in/out transitions, and OnInventoryTransition returns it to the loop.
 * OnScreenCloseStart recycles widgets, zeroes the gain totals and releases loaded timelines.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Assets.Code.Animation;
using Assets.Code.Audio;
using Assets.Code.Audio.Narration;
using Assets.Code.CommonLogic.Pooling;
using Assets.Code.Data;
using Assets.Code.Events;
using Assets.Code.Game;
using Assets.Code.Inputs;
using Assets.Code.Item;
using Assets.Code.Item.Events;
using Assets.Code.Library;
using Assets.Code.Loot;
using Assets.Code.Locale;
using Assets.Code.Locale.Events;
using Assets.Code.Map.Generation.Biome;
using Assets.Code.Math;
using Assets.Code.Quest;
using Assets.Code.Rules;
using Assets.Code.Run;
using Assets.Code.Story;
using Assets.Code.UI.Controllers;
using Assets.Code.UI.Items;
using Assets.Code.UI.Managers;
using Assets.Code.UI.Screens;
using Assets.Code.Utils;

using FMODUnity;

using RedExternal;

using TMPro;

using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using UnityEngine.UI;

namespace Assets.Code.UI.Widgets {
	public class LootScreenWidgetBhv : UiScreenWidgetBhv {

		/// <summary>
		/// Data context keys for the screen's text; the LootTitle, LootDescription, LootTakeAll and
		/// LootClose setters write through them.
		/// </summary>
		private const string LOOT_TITLE_KEY = "loot_title";
		private const string LOOT_DESC_KEY = "loot_description";
		private const string LOOT_TAKE_ALL_KEY = "loot_take_all";
		private const string LOOT_CLOSE_KEY = "loot_close";

		/// <summary>
		/// Snapshot path played while the screen is open and stopped on close by
		/// SetAmbienceSnapshotActive; if it cannot be resolved, only a warning is logged.
		/// </summary>
		private const string SNAPSHOT_LOWER_AMBIENCE = "snapshot:/lower_amb_on_reward_screen";

		[SerializeField]
		private UiScreenBhv m_screenBhv;
		[SerializeField]
		private DataContextBhv m_dataContextBhv;
		[SerializeField]
		private LootInventoryItemContainerBhv m_itemContainerBhv;
		[SerializeField]
		private GameObjectPoolBhv m_unlockedSkillsPool;
		[SerializeField]
		private PlayableDirector m_playableDirector;
		[SerializeField]
		private PlayableAsset m_inventoryInTimeline;
		[SerializeField]
		private PlayableAsset m_inventoryInOnOpenTimeline;
		[SerializeField]
		private PlayableAsset m_inventoryOutTimeline;
		[SerializeField]
		private PlayableAsset m_loopingTimeline;
		/// <summary>
		/// Addressable timelines loaded lazily in LootPresentation the first time an item with a
		/// director is revealed, and released in OnScreenCloseStart.
		/// </summary>
		[SerializeField]
		private TimelineReference m_lootItemTransitionTimeline;
		[SerializeField]
		private TimelineReference m_lootBackgroundTransitionTimeline;
		[SerializeField]
		private LootUiControllerBhv m_lootController;
		[SerializeField]
		private GameObject m_masteryPointTextObj;
		[SerializeField]
		private GameObject m_torchGainTextObj;
		[SerializeField]
		private GameObject m_coachStatGainTextObj;
		[SerializeField]
		private GameObject m_hudButtons;
		[SerializeField]
		private Sprite m_defaultBorderSprite;
		[SerializeField]
		private Image m_questCenterImage;
		[SerializeField]
		private Canvas m_titleCanvas;
		[Header("Language / Font")]
		[SerializeField]
		private TextMeshProUGUI m_titleText;
		[SerializeField]
		private Material m_defaultTitleTextMaterial;
		[SerializeField]
		private Material m_cjkTitleTextMaterial;
		[SerializeField]
		private Mask m_takeAllBtnMask;
		[SerializeField]
		private GameObject m_takeAllBtnSheen;
		[Header("Audio")]
		[SerializeField, Tooltip("The FMOD event to use for resolve points audio.")]
		private EventReference m_resolvePointsAudioEventRef;

		/// <summary>
		/// Skill-unlock widgets spawned from m_unlockedSkillsPool for the current opening; they
		/// stay here until OnScreenCloseStart recycles them to the pool.
		/// </summary>
		private List<LootSkillUnlockBhv> m_skillsUnlocked = new List<LootSkillUnlockBhv>();

		/// <summary>
		/// Running totals built up by the Add* methods across calls and zeroed only on close, so
		/// AddPoints(3) followed by AddPoints(2) shows 5.
		/// </summary>
		private int m_heroPointsAdded;
		private int m_torchGain;
		private int m_armorGain;
		private int m_wheelGain;

		/// <summary>
		/// Guards OnInventoryActive, OnInventoryActiveOnOpen and OnInventoryInactive so each in or
		/// out transition plays once per change of state.
		/// </summary>
		private bool m_inventoryActive;

		/// <summary>
		/// Set by SkipPresentation to drop the remaining waits in LootPresentation; cleared when
		/// each presentation starts.
		/// </summary>
		private bool m_skipPresentation;

		/// <summary>
		/// True from the start of OnStart until LootPresentation finishes; IsPresenting exposes it
		/// and the inventory input handler checks it.
		/// </summary>
		private bool m_presenting;

		protected override void Awake() {
			base.Awake();

			// The pool must be initialised before AddSkills spawns from it.
			m_unlockedSkillsPool.Init();
		}

		/// <summary>
		/// Write-only: these setters push the value into the data context and keep no local copy.
		/// </summary>
		private string LootTitle {
			set { m_dataContextBhv.SetStringValue(LOOT_TITLE_KEY, value); }
		}

		private string LootDescription {
			set { m_dataContextBhv.SetStringValue(LOOT_DESC_KEY, value); }
		}

		private string LootTakeAll {
			set { m_dataContextBhv.SetStringValue(LOOT_TAKE_ALL_KEY, value); }
		}

		private string LootClose {
			set { m_dataContextBhv.SetStringValue(LOOT_CLOSE_KEY, value); }
		}

		protected override void AddListeners() {
			base.AddListeners();
			EventManager.AddListener<EventInventoryOpened>(HandleEventInventoryOpened, false, 0);
			EventManager.AddListener<EventInventoryClosed>(HandleEventInventoryClosed, false, 0);
			InputSystemBhv.AddListener("Inventory", HandleInputInventoryMenuUi);
		}
		protected override void RemoveListeners() {
			base.RemoveListeners();
			EventManager.RemoveListener<EventInventoryOpened>(HandleEventInventoryOpened);
			EventManager.RemoveListener<EventInventoryClosed>(HandleEventInventoryClosed);
			InputSystemBhv.RemoveListener("Inventory", HandleInputInventoryMenuUi);

		}
		
		public override void OnScreenOpenStart() {
			base.OnScreenOpenStart();

			if(m_titleCanvas != null) {
				// Sets the title text to the correct anti-aliasing after the Blur pass from the transition into this screen.
				m_titleCanvas.enabled = false;
				m_titleCanvas.enabled = true;
			}

			// Languages that rely on fallback fonts get the alternate title material, and the
			// take-all button's mask and sheen are turned off. Otherwise the defaults are
			// restored, because the widget is reused between openings.
			if (Singleton<Localization>.Instance.GetLanguage().IsFallbackReliant) {
				m_titleText.fontMaterial = m_cjkTitleTextMaterial;
				m_takeAllBtnMask.enabled = false;
				m_takeAllBtnSheen.SetActive(false);
			}
			else {
				m_titleText.fontMaterial = m_defaultTitleTextMaterial;
				m_takeAllBtnMask.enabled = true;
				m_takeAllBtnSheen.SetActive(true);
			}

			// Any push parameter other than LootUiPushParams is logged and the rest of setup is
			// skipped, including OnStart and the ambience snapshot.
			LootUiPushParams parms = m_screenBhv.PushParams as LootUiPushParams;
			if(parms == null) {
				Debug.LogError(string.Format("Invalid push params \"{0}\".", m_screenBhv.PushParams.GetType()), gameObject);
				return;
			}
			
			// Biome goal rewards format the completion string with the localized goal name; a
			// reason id of x looks up biome_goal_x.
			if (parms.m_reason == LootReason.BIOME_GOAL) {
				LootTitle = string.Format(
					Singleton<Localization>.Instance.GetString("inn_log_entry_biome_goal_complete"),
					Singleton<Localization>.Instance.GetString("biome_goal_" + parms.m_reasonId));
				LootDescription = Singleton<Localization>.Instance.GetString("loot_screen_title_biome_goal_reward");
			}
			else {
				string desiredReasonId = parms.m_reasonId;
				// For story loot the reason id is a story choice id. It becomes hero when the
				// choice carries the HERO tag; otherwise it is cleared so the keys without a
				// suffix are used.
				if (parms.m_reason == LootReason.STORY) {
					string storyId = parms.m_reasonId;
					StoryChoiceDefinition def = SingletonMonoBehaviour<Library<string, StoryChoiceDefinition>>.Instance.GetLibraryElement(storyId);
					bool isHero = def.m_AnyTags.Contains(StoryType.HERO.GetName());
					if (isHero) {
						desiredReasonId = "hero";
					}
					else {
						desiredReasonId = null;
					}
				}
				string titleLocKey, descLocKey;
				// With reason name R and a desired id of hero, the keys become
				// loot_screen_title_R_hero and loot_screen_description_R_hero.
				GetLootReasonLocKeys(parms.m_reason, desiredReasonId, out titleLocKey, out descLocKey);
				LootTitle = Singleton<Localization>.Instance.GetString(titleLocKey);
				LootDescription = Singleton<Localization>.Instance.GetString(descLocKey);
			}
			LootTakeAll = Singleton<Localization>.Instance.GetString("loot_screen_take_all");

			// Each Add* call adds onto totals zeroed at the last close, so each opening shows only
			// its own gains.
			AddPoints(parms.m_heroPoints);
			AddTorchGain(parms.m_torchGain);
			AddArmorAndWheelPoints(parms.m_armorGain, parms.m_wheelGain);
			AddSkills(parms.m_skillsGranted);

			// Quest, if present.
			QuestDefinition quest = null;
			string questStepId = null;
			if(quest == null) {
				// First looks for a quest whose completed step matches the loot's quest step id;
				// that step's DisplayId then selects a step-specific description key.
				var questsFromStep = SingletonMonoBehaviour<Campaign.CampaignBhv>.Instance.QuestManager.GetQuestsWithCompletedQuestStepId(parms.m_lootQuestStepId);
				if(questsFromStep != null) {
					quest = questsFromStep.First();
					QuestStepDefinition qsd = SingletonMonoBehaviour<Library<string, QuestStepDefinition>>.Instance.GetLibraryElement(parms.m_lootQuestStepId);
					if(qsd != null) {
						questStepId = qsd.DisplayId;
					}
				}
			}
			// Quest step not found, try item.
			if(quest == null) {
				// If that finds nothing, the first item whose definition id matches a quest step
				// type string picks the quest, and the description key then uses the reason name
				// instead of a step.
				foreach (var item in parms.m_items) {
					var questsFromItem = SingletonMonoBehaviour<Campaign.CampaignBhv>.Instance.QuestManager.GetQuestsWithQuestStepTypeString(item.GetItemDefinition().m_id);
					if (questsFromItem != null) {
						quest = questsFromItem.First();
						break;
					}
				}
			}
			// A found quest replaces the title and description set above; quest q with step s
			// reads loot_quest_q_title_label and loot_quest_q_s_desc_label.
			if (quest != null) {
				string questId = quest.m_Id;
				LootTitle = Singleton<Localization>.Instance.GetString("loot_quest_" + questId + "_title_label");
				LootDescription = questStepId != null ?
					Singleton<Localization>.Instance.TryGetString("loot_quest_" + questId + "_" + questStepId + "_desc_label", false) :
					Singleton<Localization>.Instance.TryGetString("loot_quest_" + questId + "_" + parms.m_reason.GetName() + "_desc_label", false);
			}

			// With items left to take, the close button offers to leave them, and HUD buttons show
			// unless a story screen is active or the mode is INN. With no items, the close button
			// reads as moving on and the HUD buttons are hidden.
			if(parms.m_items.Length > 0) {
				LootClose = Singleton<Localization>.Instance.GetString("loot_leave_items_button");
				m_hudButtons.SetActive(!SingletonMonoBehaviour<CommonUiBhv>.Instance.IsStoryScreenActive && GameModeMgr.CurrentMode != GameModeType.INN);
			}
			else {
				LootClose = Singleton<Localization>.Instance.GetString("loot_onward_button");
				m_hudButtons.SetActive(false);
			}

			// If the inventory is already open, the screen's own opening timeline is blocked and
			// the on-open inventory timeline plays instead, setting m_inventoryActive.
			if (SingletonMonoBehaviour<CommonUiBhv>.Instance.IsInventoryActive) {
				m_screenBhv.BlockOpeningTimeline();
				OnInventoryActiveOnOpen();
			}

			// OnStart runs during the opening transition and hides items before
			// OnScreenOpenCompleted starts revealing them.
			StartCoroutine(OnStart());

			SetAmbienceSnapshotActive(true);
		}

		public override void OnScreenOpenCompleted() {
			base.OnScreenOpenCompleted();

			// The loop starts here only when the inventory is closed; otherwise the inventory
			// transition holds the director and starts the loop itself when it stops.
			if (!SingletonMonoBehaviour<CommonUiBhv>.Instance.IsInventoryActive) {
				PlayLoopingTimeline();
			}

			m_lootController.CheckTakeAllButtonInteractable();
			StartCoroutine(LootPresentation());
		}

		public override void OnScreenCloseStart() {
			base.OnScreenCloseStart();

			// Widgets go back to the pool and the list is cleared, so the next AddSkills starts
			// from an empty list.
			foreach (LootSkillUnlockBhv skillUnlock in m_skillsUnlocked) {
				m_unlockedSkillsPool.Recycle(skillUnlock.gameObject);
			}
			m_skillsUnlocked.Clear();

			// Zeroing here is what makes the Add* totals last for one opening only.
			m_heroPointsAdded = 0;
			m_torchGain = 0;
			m_armorGain = 0;
			m_wheelGain = 0;

			// Only timelines that were loaded are released; the next presentation loads them again
			// on demand.
			if(m_lootItemTransitionTimeline.Asset != null) {
				m_lootItemTransitionTimeline.ReleaseAsset();
			}
			if(m_lootBackgroundTransitionTimeline.Asset != null) {
				m_lootBackgroundTransitionTimeline.ReleaseAsset();
			}

			SetAmbienceSnapshotActive(false);
		}

		/// <summary>
		/// Spawns one widget per skill id under the pool's transform. A null or empty list hides
		/// the pool only when no widgets remain from earlier calls.
		/// </summary>
		public void AddSkills(IReadOnlyList<string> skillIds) {
			if (!skillIds.IsNullOrEmpty()) {
				m_unlockedSkillsPool.gameObject.SetActive(true);
				foreach (string skillId in skillIds) {
					GameObject go = m_unlockedSkillsPool.Spawn(m_unlockedSkillsPool.transform);
					var skillUnlock = go.GetComponent<LootSkillUnlockBhv>();
					skillUnlock.Init(skillId);
					m_skillsUnlocked.Add(skillUnlock);
					go.SetActive(true);
				}
				// Re-activate the unlocked skills pool to make sure UI group sizes are
				// recalculated appropriately.
				m_unlockedSkillsPool.gameObject.SetActive(false);
				m_unlockedSkillsPool.gameObject.SetActive(true);
			}
			else if(m_skillsUnlocked.Count == 0) {
				m_unlockedSkillsPool.gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// Rebuilds the label from the running total, not from the argument. A total of zero or
		/// less clears the label and hides it, so AddPoints(3) then AddPoints(-3) hides it.
		/// </summary>
		public void AddPoints(int points) {
			m_heroPointsAdded += points;
			if (m_heroPointsAdded > 0) {
				string heroPointsLabel = string.Format(
					Singleton<Localization>.Instance.GetString("loot_rewards_hero_points_label"),
					m_heroPointsAdded);
				m_dataContextBhv.SetStringValue("loot_hero_points", heroPointsLabel);
				m_masteryPointTextObj.SetActive(true);
			}
			else {
				m_dataContextBhv.SetStringValue("loot_hero_points", string.Empty);
				m_masteryPointTextObj.SetActive(false);
			}
		}

		/// <summary>
		/// A negative total is shown with the lost label and the negative number itself, such as
		/// -2; only a total of exactly zero hides the text.
		/// </summary>
		public void AddTorchGain(int torchGain) {
			m_torchGain += torchGain;
			if (m_torchGain > 0) {
				string torchGainLabel = string.Format(
					Singleton<Localization>.Instance.GetString("loot_rewards_torch_gain_label"),
					m_torchGain);
				m_dataContextBhv.SetStringValue("loot_torch_gain", torchGainLabel);
				m_torchGainTextObj.SetActive(true);
			}
			else if(m_torchGain < 0) {
				string torchGainLabel = string.Format(
					Singleton<Localization>.Instance.GetString("loot_rewards_torch_lost_label"),
					m_torchGain);
				m_dataContextBhv.SetStringValue("loot_torch_gain", torchGainLabel);
				m_torchGainTextObj.SetActive(true);
			}
			else {
				m_dataContextBhv.SetStringValue("loot_torch_gain", string.Empty);
				m_torchGainTextObj.SetActive(false);
			}
		}

		/// <summary>
		/// Builds up to two lines, armor first, with a line break only when both totals are
		/// non-zero. Positive values get an explicit plus sign and negative values keep their
		/// minus: armor 2 and wheel -1 give the armor text with +2, then the wheel text with -1.
		/// The text object shows only if a line was written.
		/// </summary>
		public void AddArmorAndWheelPoints(int armorGain, int wheelGain) {
			m_armorGain += armorGain;
			m_wheelGain += wheelGain;

			// Build coach stat gain text.
			var statTextBuilder = new StringBuilder();
			if (m_armorGain > 0) {
				statTextBuilder.Append(string.Format(Singleton<Localization>.Instance.GetString("loot_screen_armor_gain_label_positive"),
					"+" + m_armorGain.ToString()));
			}
			else if (m_armorGain < 0) {
				statTextBuilder.Append(string.Format(Singleton<Localization>.Instance.GetString("loot_screen_armor_gain_label_negative"),
					m_armorGain.ToString()));
			}
			if (m_wheelGain > 0) {
				if(statTextBuilder.Length > 0) {
					statTextBuilder.AppendLine();
				}
				statTextBuilder.Append(string.Format(Singleton<Localization>.Instance.GetString("loot_screen_wheel_gain_label_positive"),
					"+" + m_wheelGain.ToString()));
			}
			else if (m_wheelGain < 0) {
				if (statTextBuilder.Length > 0) {
					statTextBuilder.AppendLine();
				}
				statTextBuilder.Append(string.Format(Singleton<Localization>.Instance.GetString("loot_screen_wheel_gain_label_negative"),
					m_wheelGain.ToString()));
			}
			m_dataContextBhv.SetStringValue("loot_coach_stats_gain", statTextBuilder.ToString());
			m_coachStatGainTextObj.SetActive(statTextBuilder.Length > 0);
		}

		/// <summary>
		/// Plays only when this opening granted hero points and an audio event is assigned.
		/// </summary>
		public void TryPlayResolvePointsAudio() {
			if (m_heroPointsAdded > 0 && !m_resolvePointsAudioEventRef.IsNull) {
				SingletonMonoBehaviour<AudioMgr>.Instance.Play(m_resolvePointsAudioEventRef);
			}
		}

		/// <summary>
		/// Appends the suffix _reasonId only when the id is non-empty; with reason name R and a
		/// null id, the title key is loot_screen_title_R.
		/// </summary>
		private static void GetLootReasonLocKeys(LootReason reason, string reasonId, out string titleLocKey, out string descLocKey) {
			string reasonName = reason.GetName();
			titleLocKey = "loot_screen_title_" + reasonName;
			descLocKey = "loot_screen_description_" + reasonName;
			if (!string.IsNullOrEmpty(reasonId)) {
				titleLocKey += "_" + reasonId;
				descLocKey += "_" + reasonId;
			}
		}

		private IEnumerator OnStart() {
			// The flag is raised before the delay, so inventory input waits until LootPresentation
			// lowers it.
			m_presenting = true;

			// Make sure we can get to the screen before we present
			yield return new WaitForSeconds(0.25f);

			// Every item is rewound, made invisible and made non-interactive so LootPresentation
			// can reveal it; raycasts come back only after all items are shown.
			int itemCount = m_itemContainerBhv.GetElementCount();

			for (int i = 0; i < itemCount; i++) {
				InventoryItemBhv itemBhv = m_itemContainerBhv.GetElement(i);
				// The background director is reset under the same check as the main director.
				if(itemBhv.PlayableDirector != null) {
					PlayableDirectorUtil.ResetPlayableDirectorToBeginning(itemBhv.PlayableDirector);
					PlayableDirectorUtil.ResetPlayableDirectorToBeginning(itemBhv.BackgroundPlayableDirector);
				}
				CanvasGroup cg = itemBhv.GetComponent<CanvasGroup>();
				cg.alpha = 0.0f;
				cg.blocksRaycasts = false;
			}

			// Button state and layout are refreshed after the items are hidden, so the list starts
			// scrolled to the top.
			m_lootController.CheckTakeAllButtonInteractable();
			m_itemContainerBhv.AttemptToRelayoutAndScrollToTop();

			// Do not block on narration, so the UI presentation ensues regardless.
			HandleLootOpenNarration();
		}

		private void HandleEventInventoryOpened(EventInventoryOpened obj) {
			OnInventoryActive();
		}

		private void HandleEventInventoryClosed(EventInventoryClosed obj) {
			OnInventoryInactive();
		}

		/// <summary>
		/// Applies the localized strings and font choice again when the language fallbacks change,
		/// reading the stored totals rather than adding to them. It chooses the material by IsCJK,
		/// and the title keys come straight from the pushed reason id.
		/// </summary>
		protected override void HandleEventLanguageFallbacksSet(EventLanguageFallbacksSet obj) {
			base.HandleEventLanguageFallbacksSet(obj);

			if (Singleton<Localization>.Instance.GetLanguage().IsCJK) {
				m_titleText.fontMaterial = m_cjkTitleTextMaterial;
				m_takeAllBtnMask.enabled = false;
				m_takeAllBtnSheen.SetActive(false);
			}
			else {
				m_titleText.fontMaterial = m_defaultTitleTextMaterial;
				m_takeAllBtnMask.enabled = true;
				m_takeAllBtnSheen.SetActive(true);
			}

			LootUiPushParams parms = m_screenBhv.PushParams as LootUiPushParams;
			if (parms == null) {
				Debug.LogError(string.Format("Invalid push params \"{0}\".", m_screenBhv.PushParams.GetType()), gameObject);
				return;
			}

			if (parms.m_reason == LootReason.BIOME_GOAL) {
				LootTitle = string.Format(
					Singleton<Localization>.Instance.GetString("inn_log_entry_biome_goal_complete"),
					Singleton<Localization>.Instance.GetString("biome_goal_" + parms.m_reasonId));
				LootDescription = Singleton<Localization>.Instance.GetString("loot_screen_title_biome_goal_reward");
			}
			else {
				string titleLocKey, descLocKey;
				GetLootReasonLocKeys(parms.m_reason, parms.m_reasonId, out titleLocKey, out descLocKey);
				LootTitle = Singleton<Localization>.Instance.GetString(titleLocKey);
				LootDescription = Singleton<Localization>.Instance.GetString(descLocKey);
			}
			LootTakeAll = Singleton<Localization>.Instance.GetString("loot_screen_take_all");
			// The close label follows the valid items still in the container, so it switches to
			// the onward text once no valid items remain.
			if (m_itemContainerBhv.Inventory.GetValidItems().Count > 0) {
				LootClose = Singleton<Localization>.Instance.GetString("loot_leave_items_button");
			}
			else {
				LootClose = Singleton<Localization>.Instance.GetString("loot_onward_button");
			}

			// Only the text is refreshed here; the visibility set by the Add* methods is left
			// unchanged.
			if (m_heroPointsAdded > 0) {
				string heroPointsLabel = string.Format(
					Singleton<Localization>.Instance.GetString("loot_rewards_hero_points_label"),
					m_heroPointsAdded);
				m_dataContextBhv.SetStringValue("loot_hero_points", heroPointsLabel);
			}
			else {
				m_dataContextBhv.SetStringValue("loot_hero_points", string.Empty);
			}

			if (m_torchGain > 0) {
				string torchGainLabel = string.Format(
					Singleton<Localization>.Instance.GetString("loot_rewards_torch_gain_label"),
					m_torchGain);
				m_dataContextBhv.SetStringValue("loot_torch_gain", torchGainLabel);
			}
			else if (m_torchGain < 0) {
				string torchGainLabel = string.Format(
					Singleton<Localization>.Instance.GetString("loot_rewards_torch_lost_label"),
					m_torchGain);
				m_dataContextBhv.SetStringValue("loot_torch_gain", torchGainLabel);
			}
			else {
				m_dataContextBhv.SetStringValue("loot_torch_gain", string.Empty);
			}

			// Skill tooltips and item widgets refresh their own localized text.
			foreach(LootSkillUnlockBhv skillUnlock in m_skillsUnlocked) {
				skillUnlock.RefreshTooltip();
			}

			int itemCount = m_itemContainerBhv.GetElementCount();
			for (int i = 0; i < itemCount; i++) {
				InventoryItemBhv itemBhv = m_itemContainerBhv.GetElement(i);
				itemBhv.Refresh();
			}
		}

		/// <summary>
		/// In combat mode a performed Inventory action toggles the player inventory itself. In any
		/// mode, once presentation has ended and the inventory is open, the inventory-in transition
		/// plays; closing is handled by the EventInventoryClosed listener.
		/// </summary>
		private void HandleInputInventoryMenuUi(string actionName, InputActionDelegateValues values) {
			if (values.m_performed) {
				if (GameModeMgr.CurrentMode == GameModeType.COMBAT) {
					SingletonMonoBehaviour<CommonUiBhv>.Instance.TogglePlayerInventory();
				}

				if (!IsPresenting() && SingletonMonoBehaviour<CommonUiBhv>.Instance.IsInventoryActive) {
					OnInventoryActive();
				}
			}
		}

		/// <summary>
		/// Loop wrap mode makes the director replay the looping timeline from its start without
		/// stopping.
		/// </summary>
		private void PlayLoopingTimeline() {
			m_playableDirector.extrapolationMode = DirectorWrapMode.Loop;
			PlayableDirectorUtil.ResetPlayableDirectorToBeginning(m_playableDirector, m_loopingTimeline);
			m_playableDirector.Play();
		}

		/// <summary>
		/// Once set, the reveals left in LootPresentation run without their 0.25 s waits; timeline
		/// loads are still awaited.
		/// </summary>
		public void SkipPresentation() {
			m_skipPresentation = true;
		}

		public IEnumerator LootPresentation() {
			// Cleared on entry, so a skip requested before the presentation starts has no effect.
			m_skipPresentation = false;

			// Skills come first, then items, each after a 0.25 s wait; two skills and three items
			// take about 1.25 s unskipped, plus any timeline loading.
			foreach (LootSkillUnlockBhv skillUnlock in m_skillsUnlocked) {
				if (!m_skipPresentation) {
					yield return new WaitForSeconds(0.25f);
				}

				skillUnlock.PlayPresentation();
			}

			int itemCount = m_itemContainerBhv.GetElementCount();
			for(int i = 0; i < itemCount; ++i) {
				LootInventoryItemBhv item = m_itemContainerBhv.GetElementAsDerived<LootInventoryItemBhv>(i);

				if (!m_skipPresentation) {
					yield return new WaitForSeconds(0.25f);
				}

				CanvasGroup cg = item.GetComponent<CanvasGroup>();
				// The item becomes visible at once; the transition timelines then animate it.
				cg.alpha = 1.0f;

				if (item.PlayableDirector != null) {
					// The first item with a director loads each timeline once, and later items
					// reuse the loaded Asset. On a load exception the error is logged and this
					// item keeps no transition but stays visible.
					if(m_lootItemTransitionTimeline.Asset == null) {
						if(!m_lootItemTransitionTimeline.IsValid()) {
							yield return m_lootItemTransitionTimeline.LoadAssetAsync();
						}
						if (m_lootItemTransitionTimeline.OperationHandle.OperationException != null) {
							Debug.LogError("Could not load m_lootItemTransitionTimeline: " + m_lootItemTransitionTimeline.OperationHandle.OperationException.Message, gameObject);
							continue;
						}
					}
					if (m_lootBackgroundTransitionTimeline.Asset == null) {
						if (!m_lootBackgroundTransitionTimeline.IsValid()) {
							yield return m_lootBackgroundTransitionTimeline.LoadAssetAsync();
						}
						if(m_lootBackgroundTransitionTimeline.OperationHandle.OperationException != null) {
							Debug.LogError("Could not load m_lootBackgroundTransitionTimeline: " + m_lootBackgroundTransitionTimeline.OperationHandle.OperationException.Message, gameObject);
							continue;
						}
					}

					// Only play timeline if the timeline exists, if it doesn't just continue with the presentation
					// without the transition.
					if (m_lootItemTransitionTimeline.Asset != null) {
						// The loaded asset is cast to TimelineAsset before being handed to the
						// item's director.
						item.PlayableDirector.Play(m_lootItemTransitionTimeline.Asset as TimelineAsset);
					}
					if (m_lootBackgroundTransitionTimeline.Asset != null) {
						item.BackgroundPlayableDirector.Play(m_lootBackgroundTransitionTimeline.Asset as TimelineAsset);
					}
				}
			}

			// Interaction is enabled only after every item has been revealed, so nothing can be
			// taken mid-presentation.
			for (int i = 0; i < itemCount; ++i) {
				LootInventoryItemBhv item = m_itemContainerBhv.GetElementAsDerived<LootInventoryItemBhv>(i);
				CanvasGroup cg = item.GetComponent<CanvasGroup>();
				cg.blocksRaycasts = true;
			}

			m_presenting = false;
		}

		/// <summary>
		/// Used when the inventory is already open as the screen opens. It plays the on-open
		/// variant without stopping or rewinding the director and hooks OnInventoryTransition to
		/// start the loop afterwards.
		/// </summary>
		public void OnInventoryActiveOnOpen() {
			if (!m_inventoryActive) {
				m_inventoryActive = true;

				m_playableDirector.stopped += OnInventoryTransition;
				m_playableDirector.Play(m_inventoryInOnOpenTimeline);
			}
		}

		/// <summary>
		/// Stop runs before subscribing, so stopping the loop does not fire OnInventoryTransition.
		/// The None wrap mode lets the in timeline end and raise stopped.
		/// </summary>
		public void OnInventoryActive() {
			if (!m_inventoryActive) {
				m_inventoryActive = true;

				m_playableDirector.Stop();
				m_playableDirector.extrapolationMode = DirectorWrapMode.None;
				PlayableDirectorUtil.ResetPlayableDirectorToBeginning(m_playableDirector, m_inventoryInTimeline);

				m_playableDirector.stopped += OnInventoryTransition;
				m_playableDirector.Play(m_inventoryInTimeline);
			}
		}

		/// <summary>
		/// Counterpart of OnInventoryActive using the out timeline; the loop resumes when it stops.
		/// </summary>
		public void OnInventoryInactive() {
			if (m_inventoryActive) {
				m_inventoryActive = false;

				m_playableDirector.extrapolationMode = DirectorWrapMode.None;
				PlayableDirectorUtil.ResetPlayableDirectorToBeginning(m_playableDirector, m_inventoryOutTimeline);

				m_playableDirector.stopped += OnInventoryTransition;
				m_playableDirector.Play(m_inventoryOutTimeline);
			}
		}

		/// <summary>
		/// Unsubscribes first so each subscription fires only once, then returns the director to
		/// the looping timeline.
		/// </summary>
		private void OnInventoryTransition(PlayableDirector director) {
			m_playableDirector.stopped -= OnInventoryTransition;

			PlayLoopingTimeline();
		}

		public override bool IsPresenting() {
			return m_presenting;
		}

		public PlayableAsset GetLoopingTimeline() {
			return m_loopingTimeline;
		}

		/// <summary>
		/// Collects, in item order, the ids of loot items whose resource entry is flagged for
		/// unique narration, so the last entry belongs to the last such item.
		/// </summary>
		private IReadOnlyList<string> GetLootNarrationItemSpecificTags(IReadOnlyItemInstance[] items) {
			List<string> result = new List<string>();

			foreach (IReadOnlyItemInstance itemInstance in items) {
				string itemId = itemInstance.GetItemDefinition().m_id;
				ResourceItem resource = Singleton<ResourceDatabaseItem>.Instance.GetResource(itemId);
				if (resource.m_hasUniqueLootNarration) {
					result.Add(itemId);
				}
			}

			return result;
		}

		/// <summary>
		/// Lists the generic narration tags whose InventoryRules thresholds are met; the caller
		/// picks one at random. With a great-find minimum of 4, four valid items add great.
		/// </summary>
		private IReadOnlyList<string> GetLootNarrationPossibleTags(
			IReadOnlyItemInstance[] items, InventoryRules inventoryRules) {
			List<string> result = new List<string>();

			// 1) Great Find
			if (items.Count(item => item.IsValid()) >= inventoryRules.m_minItemsForLootNarration) {
				result.Add("great");
			}
			// 2) Relics
			if (items.Sum(item => {
				ItemDefinition goldItemDef = inventoryRules.GOLD;
				if (!item.IsValid() || item.GetItemDefinition() != goldItemDef) {
					return 0;
				}
				return item.GetQty();
			}) >= inventoryRules.m_minRelicsForLootNarration) {
				result.Add("relics");
			}
			// 3) SC upgrade
			if (items.Count(item => item.IsValid() && item.GetItemDefinition().m_type == ItemType.STAGE_COACH_UPGRADE) >= inventoryRules.m_minStagecoachUpgradesForLootNarration) {
				result.Add("sc_upgrade");
			}
			// 4) Candles
			if (items.Sum(item => {
				if (!item.IsValid() || item.GetItemDefinition().m_id != "candles") {
					return 0;
				}
				return item.GetQty();
			}) >= inventoryRules.m_minCandlesForLootNarration) {
				result.Add("candles");
			}

			Library<string, ItemSubType> itemSubtypeLibrary = SingletonMonoBehaviour<Library<string, ItemSubType>>.Instance;
			// Each subtype with a narration tag adds that tag when enough valid trinkets of the
			// subtype are present; the threshold comes from the rules array at the subtype's
			// index.
			for (int subTypeIndex = 0; subTypeIndex < itemSubtypeLibrary.GetNumberOfLibraryElements(); ++subTypeIndex) {
				ItemSubType subType = itemSubtypeLibrary.GetLibraryElementAtIndex(subTypeIndex);
				if(string.IsNullOrEmpty(subType.m_LootNarrationTag)) {
					continue;
				}

				int itemsWithSubtypeCount = items.Count(item => {
					if (!item.IsValid()) {
						return false;
					}
					ItemDefinition itemDefinition = item.GetItemDefinition();
					return itemDefinition.m_type == ItemType.TRINKET && itemDefinition.SubType == subType;
				});
				int requiredMinCount = inventoryRules.m_minTrinketCountsForLootNarration[subType.m_MinRequiredCountLootNarrationIndex];
				if (itemsWithSubtypeCount >= requiredMinCount) {
					result.Add(subType.m_LootNarrationTag);
				}
			}

			return result;
		}

		/// <summary>
		/// The event reference is rebuilt from the snapshot path on every call; it is played on
		/// open and stopped on close.
		/// </summary>
		private void SetAmbienceSnapshotActive(bool active) {
			string snapshotName = SNAPSHOT_LOWER_AMBIENCE;
			EventReference snapshotEvent = AudioEventUtils.MakeEventReference(snapshotName);
			if (snapshotEvent.IsNull) {
				RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG, "Couldn't get lower ambience snapshot \"" + snapshotName + "\"" +	" for loot window.", gameObject);
				return;
			}

			if (active) {
				SingletonMonoBehaviour<AudioMgr>.Instance.Play(snapshotEvent);
			}
			else {
				SingletonMonoBehaviour<AudioMgr>.Instance.Stop(snapshotEvent, true);
			}
		}

		/// <summary>
		/// Skips narration for non-combat hero story results, warlord combat results, bad push
		/// params and empty loot, checked in that order.
		/// </summary>
		private void HandleLootOpenNarration() {
			if (AudioConditionUtils.IsHeroStoryNonCombatResults) {
				RedDebug.Log(TextBasedEditorPrefsBaseType.NARRATION_TAG, "Skipping loot open narration for non-combat hero story results.", gameObject);
				return;
			}
			if (AudioConditionUtils.IsWarlordCombatResults) {
				RedDebug.Log(TextBasedEditorPrefsBaseType.NARRATION_TAG, "Skipping loot open narration for warlord combat results.", gameObject);
				return;
			}

			LootUiPushParams pushParams = m_screenBhv.PushParams as LootUiPushParams;
			if (pushParams == null) {
				Debug.LogError("Expected LootUiPushParams to be non-null for narration.", gameObject);
				return;
			}
			IReadOnlyItemInstance[] lootItems = pushParams.m_items;
			if (lootItems.IsNullOrEmpty()) {
				return;
			}
			IReadOnlyList<string> lootNarrationItemSpecificTags = GetLootNarrationItemSpecificTags(lootItems);

			NarrationType narrationType = null;
			List<string> narrationTags = new List<string>(3);

			// 1) Item unique narration
			if (lootNarrationItemSpecificTags.Count > 0) {
				narrationType = NarrationType.LOOT_OPEN_UNIQUE;
				// Use last added item that is item specific.
				string uniqueNarrationItemId = lootNarrationItemSpecificTags.Last();
				narrationTags.Add(uniqueNarrationItemId);
			}
			else {
				LootReason lootReason = pushParams.m_reason;
				// Generic narration happens only for reasons flagged as having narration.
				if (!lootReason.m_HasNarration) {
					RedDebug.Log(TextBasedEditorPrefsBaseType.NARRATION_TAG, string.Format("Ignoring loot narration for loot reason \"{0}\".", lootReason), gameObject);
					return;
				}

				narrationType = NarrationType.LOOT_OPEN;

				// 2) Item-specific generic tags
				InventoryRules inventoryRules = RulesManager.GetRules<InventoryRules>();
				IReadOnlyList<string> lootNarrationPossibleTags = GetLootNarrationPossibleTags(lootItems, inventoryRules);
				if (lootNarrationPossibleTags.Count > 0) {
					// A random index from the NARRATION stream picks one tag; with great and
					// candles possible, either may be chosen.
					int randomTagIndex = RandomContainer.UpTo(RandomIdentifier.NARRATION, lootNarrationPossibleTags.Count);
					string narrationTag = lootNarrationPossibleTags[randomTagIndex];
					narrationTags.Add(narrationTag);
				}
				// 3) Biome tag
				BiomeType activeBiome = RunBhv.ActiveBiome;
				if (activeBiome.IsValid()) {
					BiomeDefinition biomeDefinition = SingletonMonoBehaviour<Library<string, BiomeDefinition>>.Instance.GetLibraryElement(activeBiome.GetName());
					narrationTags.Add(biomeDefinition.m_BiomeGroupTag);
				}
			}

			// The generic path is queued even when it found no tags.
			SingletonMonoBehaviour<NarrationMgr>.Instance.Queue(narrationType, narrationTags);
		}

	}
}
