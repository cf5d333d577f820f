/*
 * Runs one inn visit within a run. On a fresh inn, PostCreate buys inn bonuses and rolls the inn
 * definition, hire candidates and next-biome choices. It then builds an InnStateMachine from the
 * definition and bonuses and stocks the store from that machine's loot tables. On load, the JSON
 * constructor restores fields and store stock, and PostCreate rebuilds the state machine,
 * rerolling biome choices only if a saved one has an INVALID type. Update and player input drive
 * the machine, and the roster listener that PostCreate adds must be removed through Destroy.
 */
using System.Collections.Generic;
using UnityEngine;
using Assets.Code.Actor;
using Assets.Code.Campaign;
using Assets.Code.Campaign.Events;
using Assets.Code.Cost;
using Assets.Code.Game;
using Assets.Code.Item;
using Assets.Code.Library;
using Assets.Code.Loot;
using Assets.Code.Map;
using Assets.Code.Events;
using Assets.Code.Math;
using Assets.Code.Math.Randomizer;
using Assets.Code.Run;
using Assets.Code.Store;
using Assets.Code.Utils;
using Newtonsoft.Json.Linq;
using Assets.Code.Map.Generation.Biome;
using Assets.Code.Map.Generation.Biome.Events;
using Assets.Code.Utils.Serialization;
using System.Linq;
using Assets.Code.Source;
using Assets.Code.Analytics;
using Assets.Code.Analytics.Events;

namespace Assets.Code.Inn
{
   public class InnSystem : IJsonSerializable
   {
      /// <summary>
      /// Key for the store inventory, which is written and read separately because the field is
      /// marked DontSerializeToJson and so skipped by per-field serialization.
      /// </summary>
      private const string JSON_KEY_STORE_INVENTORY = "store_inventory";

      private InnDefinition m_InnDefinition;
      private List<InnBonusDefinition> m_InnBonusDefinitions;
      /// <summary>
      /// -1 means no biome choice is selected; GetSelectedBiomeChoice returns null for any index
      /// outside the list.
      /// </summary>
      private int m_SelectedBiomeChoiceIndex = -1;
      /// <summary>
      /// Stays -1 until SetInnKeeperIndex is called.
      /// </summary>
      private int m_InnKeeperIndex = -1;
      private bool m_storeViewed;

      /// <summary>
      /// Roster actor guids offered for hire here; HandleEventRosterEntryStatusChanged removes an
      /// entry when that actor leaves HIRE status.
      /// </summary>
      private List<uint> m_HireActorGuids;

      [DontSerializeToJson]
      private ItemInventory m_StoreInventory;

      private List<BiomeChoice> m_BiomeChoices;
      [DontSerializeToJson]
      private InnStateMachine m_InnStateMachine;
      [DontSerializeToJson]
      private bool m_IsComplete;

      /// <summary>
      /// Also chained by the JSON constructor, so the store inventory and both lists exist before
      /// saved fields are applied.
      /// </summary>
      public InnSystem()
      {
         m_StoreInventory = new StoreItemInventory();
         m_BiomeChoices = new List<BiomeChoice>();
         m_HireActorGuids = new List<uint>();
      }

      /// <summary>
      /// Picks the inn definition. A test id from editor prefs wins. Otherwise the active biome's
      /// inn table is rolled with a filter, and one result is chosen at random. If no id comes out,
      /// the "default" table is rolled unfiltered. m_InnDefinition stays null if every step yields
      /// nothing.
      /// </summary>
      private void RollInnDefinition()
      {
         BiomeType biomeType = RunBhv.ActiveBiome;

         string innId = null;
         if (TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.INN_TEST))
         {
            innId = TextBasedEditorPrefs.GetString(TextBasedEditorPrefsBaseType.INN_TEST);
         }
         else
         {
            if (biomeType != null && biomeType.IsValid())
            {
               BiomeDefinition biomeDef = SingletonMonoBehaviour<Library<string, BiomeDefinition>>.Instance.GetLibraryElement(biomeType.ToString());
               if (biomeDef != null)
               {
                  List<string> innTables = new List<string>();
                  // IsInValid returns true only for inns the run has not visited, so visited inns
                  // are excluded from the roll.
                  bool foundTables = LibraryInnTables.RollInnDefinition(biomeDef.m_InnTable, RandomIdentifier.INN, innTables, IsInValid);
                  if (foundTables)
                  {
                     innId = innTables.GetRandomValue(RandomIdentifier.INN);
                  }
               }
            }
         }

         // Reached when the test pref, biome lookup or filtered roll gives no id, for example when
         // every inn in the biome's table has already been visited.
         if (StringUtils.IsNullOrEmpty(innId))
         {
            Debug.LogError("Inn: No Inn definition defined, picking a random one");
            Table<InnDefinitionOption, string> innTable = SingletonMonoBehaviour<Library<string, Table<InnDefinitionOption, string>>>.Instance.GetLibraryElement("default");
            if (innTable != null)
            {
               List<string> outInnId = new List<string>();
               bool found = innTable.Collect(RandomIdentifier.INN, outInnId, null);
               if (found)
               {
                  innId = outInnId.GetRandomValue(RandomIdentifier.INN);
               }
            }
         }

         if (!StringUtils.IsNullOrEmpty(innId))
         {
            m_InnDefinition = SingletonMonoBehaviour<Library<string, InnDefinition>>.Instance.GetLibraryElement(innId);
         }

         bool IsInValid(string innId)
         {
            return !SingletonMonoBehaviour<RunBhv>.Instance.RunManager.GetHasVisitedInn(innId);
         }
      }

      /// <summary>
      /// Tries to buy every inn bonus in the library, each as many times as its cost can be paid,
      /// so one bonus may appear in the list several times. The INN_BONUSES_TEST pref instead lists
      /// ids directly without spending anything.
      /// </summary>
      private void BuyInnBonuses()
      {
         m_InnBonusDefinitions = new List<InnBonusDefinition>();

         // check if we have editor pref text for grabbing a specific inn bonus
         if (TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.INN_BONUSES_TEST))
         {
            // Comma-separated ids with empty entries dropped, so "a,,b" gives two lookups.
            string[] innIds = TextBasedEditorPrefs.GetString(TextBasedEditorPrefsBaseType.INN_BONUSES_TEST).Split(StringUtils.COMMA_CHARACTER, System.StringSplitOptions.RemoveEmptyEntries);
            foreach (string innId in innIds)
            {
               InnBonusDefinition innBonusDefinition = SingletonMonoBehaviour<Library<string, InnBonusDefinition>>.Instance.GetLibraryElement(innId);
               if (innBonusDefinition != null)
               {
                  m_InnBonusDefinitions.Add(innBonusDefinition);
               }
               else
               {
                  Debug.LogError("Inn: Invalid inn bonus id:" + innId + " in editor pref INN_BONUSES_TEST");
               }
            }
            // Test bonuses replace the purchasing loop entirely.
            return;
         }

         // could do multiple buys right now, each buy adds it
         foreach (InnBonusDefinition innBonusDefinition in SingletonMonoBehaviour<Library<string, InnBonusDefinition>>.Instance.GetLibraryElements())
         {
            bool canAfford = false;

            // Repeats the spend while it succeeds; a bonus with a null Cost leaves canAfford
            // false, so the body runs once and the bonus is never added.
            do
            {
               if (innBonusDefinition.Cost != null)
               {
                  canAfford = CostCalculation.AttemptSpendCost(innBonusDefinition.Cost, SourceType.INN);
               }

               if (canAfford)
               {
                  m_InnBonusDefinitions.Add(innBonusDefinition);
               }
            }
            while (canAfford);
         }
      }

      /// <summary>
      /// Fills the store from the state machine's loot table ids, so it must run after
      /// m_InnStateMachine is created; loot of a non-item type is reported through the callback and
      /// logged.
      /// </summary>
      private void RollSaleItems()
      {
         void OnInvalidLootType(LootType lootType)
         {
            Debug.LogError("Non-Item for inn store of type \"" + lootType.GetName() + "\".");
         }
         IReadOnlyList<ItemInstance> rolledItems = LibraryLoot.CollectItems(m_InnStateMachine.GetStoreLootTableIds(), RandomIdentifier.INN_STORE, OnInvalidLootType);
         m_StoreInventory.AddAsManyAsPossible(rolledItems);
      }

      /// <summary>
      /// Offers hires only when the run's typical-biome count lies in the inclusive range
      /// HIRE_TYPICAL_BIOMES_MIN to HIRE_TYPICAL_BIOMES_MAX (min 2, max 4 and count 3 qualifies);
      /// each HIRE roster actor is then added on a HIRE_CHANCE roll, or whenever the INN_TEST_HIRE
      /// pref is on.
      /// </summary>
      private void RollHireActors()
      {
         if (SingletonMonoBehaviour<RunBhv>.Instance.RunManager.BiomeTypicalCount >= SingletonMonoBehaviour<RunBhv>.Instance.RunManager.GetStatValue(RunStatType.HIRE_TYPICAL_BIOMES_MIN) &&
            SingletonMonoBehaviour<RunBhv>.Instance.RunManager.BiomeTypicalCount <= SingletonMonoBehaviour<RunBhv>.Instance.RunManager.GetStatValue(RunStatType.HIRE_TYPICAL_BIOMES_MAX))
         {
            IReadOnlyList<uint> hireRosterEntryGuids = SingletonMonoBehaviour<CampaignBhv>.Instance.Roster.GetActorGuids(RosterStatusType.HIRE);
            foreach (uint hireRosterEntryGuid in hireRosterEntryGuids)
            {
               if (RandomContainer.CheckValue(RandomIdentifier.INN, SingletonMonoBehaviour<RunBhv>.Instance.RunManager.GetStatValue(RunStatType.HIRE_CHANCE)) ||
                  TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.INN_TEST_HIRE))
               {
                  m_HireActorGuids.Add(hireRosterEntryGuid);
               }
            }
         }
      }

      /// <summary>
      /// Three sources in priority order: the show-all-biomes test pref, the map manager's next
      /// choices sized by m_NumberOfBiomeChoices of InnBhv's inn definition, or a fixed CITY, FARM,
      /// CAVE set when no map manager exists. The test and fixed paths give every choice empty goal
      /// and modifier lists.
      /// </summary>
      private void RollBiomeChoices()
      {
         if (TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.INN_SHOW_ALL_BIOMES))
         {
            List<BiomeGoalDefinition> goalDefinitions = new List<BiomeGoalDefinition>();
            List<BiomeModifierDefinition> modifierDefinitions = new List<BiomeModifierDefinition>();
            // Stays INVALID when there is no run, run manager or boss, so no range-limited biome
            // passes the check below.
            BiomeType bossBiomeType = BiomeType.INVALID;

            // Search for the current boss's biome, so that it is allowed to show
            if (SingletonMonoBehaviour<RunBhv>.HasInstance() &&
               SingletonMonoBehaviour<RunBhv>.Instance.RunManager != null &&
               SingletonMonoBehaviour<RunBhv>.Instance.RunManager.Boss != null)
            {
               bossBiomeType = SingletonMonoBehaviour<RunBhv>.Instance.RunManager.Boss.m_EndBiomeType;
            }

            // Adds every biome in the game for the purposes of cheats and testing
            foreach (BiomeType goingToType in CustomEnum<BiomeType>.GetInstances().ToList())
            {
               // Start biomes and invalid types are never offered.
               if (goingToType.m_SubType != BiomeSubType.START && goingToType.IsValid())
               {
                  bool ok = true;
                  // Enum values from MOUNTAIN_BRAIN up to but excluding INVALID are offered only
                  // when they equal the current boss's end biome.
                  if (goingToType.EnumValue >= BiomeType.MOUNTAIN_BRAIN.EnumValue && goingToType.EnumValue < BiomeType.INVALID.EnumValue)
                  {
                     ok = false;
                     if (goingToType == bossBiomeType)
                        ok = true;
                  }

                  // Appends rather than replaces, which is why PostCreate clears the list before
                  // rerolling on load.
                  if (ok)
                     m_BiomeChoices.Add(new BiomeChoice(new BiomeGenerationData(goingToType), goalDefinitions, modifierDefinitions));
               }
            }
         }
         else if (SingletonMonoBehaviour<MapMgrBhv>.HasInstance())
         {
            m_BiomeChoices = SingletonMonoBehaviour<MapMgrBhv>.Instance.GetNextBiomeChoices(SingletonMonoBehaviour<InnBhv>.Instance.GetInnDefinition().m_NumberOfBiomeChoices);
         }
         else
         {
            List<BiomeGoalDefinition> goalDefinitions = new List<BiomeGoalDefinition>();
            List<BiomeModifierDefinition> modifierDefinitions = new List<BiomeModifierDefinition>();
            m_BiomeChoices = new List<BiomeChoice>()
            {
               new BiomeChoice(new BiomeGenerationData(BiomeType.CITY), goalDefinitions, modifierDefinitions),
               new BiomeChoice(new BiomeGenerationData(BiomeType.FARM), goalDefinitions, modifierDefinitions),
               new BiomeChoice(new BiomeGenerationData(BiomeType.CAVE), goalDefinitions, modifierDefinitions)
            };
         }
      }

      /// <summary>
      /// Must be called after either constructor. On a fresh inn, bonuses are bought before the inn
      /// definition is rolled, the state machine is built from both, and sale items come last
      /// because they read the machine's loot tables. On load, only biome choices can be rerolled.
      /// </summary>
      public void PostCreate(bool isLoad)
      {
         if (!isLoad)
         {
            BuyInnBonuses();
            RollInnDefinition();
            RollHireActors();
            RollBiomeChoices();
         }

         m_InnStateMachine = new InnStateMachine(m_InnDefinition, m_InnBonusDefinitions);
         m_InnStateMachine.PostCreate(isLoad);
         if (!isLoad)
         {
            RollSaleItems();
         }

         // A single saved choice with an INVALID biome type marks the whole set for rerolling.
         bool needToRollNewBiomes = false;
         foreach (BiomeChoice biomeChoice in m_BiomeChoices)
         {
            if (biomeChoice.m_BiomeGenerationData.GetBiomeType() == BiomeType.INVALID)
            {
               needToRollNewBiomes = true;
            }
         }

         if (isLoad)
         {
            if (needToRollNewBiomes)
            {
               // Cleared first because the test path of RollBiomeChoices appends to the list.
               m_BiomeChoices.Clear();
               RollBiomeChoices();
            }
         
            foreach (BiomeChoice biomeChoice in m_BiomeChoices)
            {
               // Passes false for freshly rolled choices and true for restored ones; choices of a
               // new inn do not get this call here.
               biomeChoice.PostCreate(!needToRollNewBiomes);
            }
         }

         // Paired with Destroy, which removes the same listener.
         AddEventListeners();
      }

      public void Destroy()
      {
         RemoveEventListeners();
      }

      public void AddEventListeners()
      {
         EventManager.AddListener<EventRosterEntryStatusChanged>(HandleEventRosterEntryStatusChanged);
      }

      public void RemoveEventListeners()
      {
         EventManager.RemoveListener<EventRosterEntryStatusChanged>(HandleEventRosterEntryStatusChanged);
      }

      /// <summary>
      /// Keeps the hire list in step with the roster. Any actor leaving HIRE status is dropped,
      /// whatever its new status. A move from RESERVE to PARTY sends a hero replacement analytics
      /// event carrying that actor's data id.
      /// </summary>
      public void HandleEventRosterEntryStatusChanged(EventRosterEntryStatusChanged rosterEntryStatusChangedEvent)
      {
         if (rosterEntryStatusChangedEvent.m_FromRosterStatus == RosterStatusType.HIRE)
         {
            m_HireActorGuids.Remove(rosterEntryStatusChangedEvent.m_ActorGuid);
         }

         if(rosterEntryStatusChangedEvent.m_FromRosterStatus == RosterStatusType.RESERVE &&
            rosterEntryStatusChangedEvent.m_ToRosterStatus == RosterStatusType.PARTY)
         {
            // The actor is looked up by guid in the actor instance library.
            ActorInstance actorInstance = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(rosterEntryStatusChangedEvent.m_ActorGuid);
            AnalyticsHeroReplacementEvent analyticsEvent = new AnalyticsHeroReplacementEvent();
            analyticsEvent.AddBodyData("Actor1Id", actorInstance.ActorDataId);
            SingletonMonoBehaviour<AnalyticsBhv>.Instance.SendEvent(analyticsEvent);
         }
      }

      /// <summary>
      /// Applies saved fields, then checks hire guids against the roster and loads the store stock,
      /// but only when an inn definition was restored.
      /// </summary>
      public InnSystem(JObject data) : this()
      {
         JsonSerializationUtils.PerFieldApplyTo(this, data);

         if (m_InnDefinition != null)
         {
            foreach (uint actorGuid in m_HireActorGuids)
            {
               // Only guids that are not a valid HIRE entry are logged, and they stay in the list.
               bool isValidHireEntry = false;
               IReadOnlyRosterEntry rosterEntry = SingletonMonoBehaviour<CampaignBhv>.Instance.Roster.GetReadOnlyRosterEntryByActorGuid(actorGuid);
               if (rosterEntry != null && rosterEntry.GetRosterStatus() == RosterStatusType.HIRE)
               {
                  isValidHireEntry = true;
               }

               if (!isValidHireEntry)
               {
                  Debug.LogError(string.Format("Inn: Invalid hire actor guid: {0}", actorGuid));
               }
            }

            // Reads the separate key that ToJson adds; PostLoadFromJson runs after LoadFromJson.
            m_StoreInventory.LoadFromJson((JObject)data.GetValue(JSON_KEY_STORE_INVENTORY));
            m_StoreInventory.PostLoadFromJson();
         }
      }

      /// <summary>
      /// Writes the per-field data, then adds the store inventory under its own key because the
      /// field is excluded from per-field serialization.
      /// </summary>
      public JToken ToJson()
      {
         JObject dataJson = JsonSerializationUtils.PerFieldToJson(this) as JObject;
         dataJson.Add(JSON_KEY_STORE_INVENTORY, m_StoreInventory.SaveToJson());

         return dataJson;
      }

      /// <summary>
      /// Does nothing while the rest UI reports it is presenting. Stress and bark triggers are
      /// processed each frame, and the state machine advances only when no stress-triggered talk
      /// was shown, so the inn waits behind that talk.
      /// </summary>
      public void Update()
      {
         if (!UI.Queries.QueryIsRestPresenting.Trigger().m_isPresenting)
         {
            bool showStressTriggeredTalk = SingletonMonoBehaviour<RunBhv>.Instance.StressManager.AttemptProcessTrigger();
            SingletonMonoBehaviour<RunBhv>.Instance.BarkManager.AttemptProcessTrigger();
            if (!showStressTriggeredTalk)
            {
               m_InnStateMachine.Update();
            }
         }
      }

      /// <summary>
      /// True only when SetComplete has been called and the state machine is in END; neither alone
      /// is enough.
      /// </summary>
      public bool GetIsComplete()
      {
         bool isComplete = m_IsComplete &&
            m_InnStateMachine.CurrentState == InnState.END;
         return isComplete;
      }

      public void SetComplete()
      {
         m_IsComplete = true;
      }

      /// <summary>
      /// Advances the state machine on player input, apart from the per-frame Update.
      /// </summary>
      public void UserInputIncrementState()
      {
         m_InnStateMachine.IncrementState();
      }

      public InnState GetInnState()
      {
         return m_InnStateMachine.CurrentState;
      }

      public InnDefinition InnDefinition
      {
         get
         {
            return m_InnDefinition;
         }
      }

      public IReadOnlyList<InnBonusDefinition> InnBonusDefinitions
      {
         get
         {
            return m_InnBonusDefinitions;
         }
      }

      public ItemInventory StoreInventory
      {
         get
         {
            return m_StoreInventory;
         }
      }

      public int GetSelectedBiomeChoiceIndex()
      {
         return m_SelectedBiomeChoiceIndex;
      }

      public int GetInnKeeperIndex()
      {
         return m_InnKeeperIndex;
      }

      public void SetInnKeeperIndex(int index)
      {
         m_InnKeeperIndex = index;
      }

      /// <summary>
      /// Returns null when the index is -1 or otherwise out of range, for example index 3 with
      /// three choices.
      /// </summary>
      public BiomeChoice GetSelectedBiomeChoice()
      {
         BiomeChoice selectedBiomeChoice = null;

         if (m_SelectedBiomeChoiceIndex >= 0 &&
            m_SelectedBiomeChoiceIndex < m_BiomeChoices.Count)
         {
            selectedBiomeChoice = m_BiomeChoices[m_SelectedBiomeChoiceIndex];
         }

         return selectedBiomeChoice;
      }

      /// <summary>
      /// Stores the index even when out of range; the next-biome event fires only for a valid
      /// choice, while the game mode is saved either way.
      /// </summary>
      public void SetSelectedBiomeChoiceIndex(int selectedBiomeChoiceIndex)
      {
         m_SelectedBiomeChoiceIndex = selectedBiomeChoiceIndex;

         BiomeChoice selectedBiomeChoice = GetSelectedBiomeChoice();
         if (selectedBiomeChoice != null)
         {
            EventNextBiomeSelected.Trigger(selectedBiomeChoice.m_BiomeGenerationData.GetBiomeType());
         }

         SaveUtils.SaveCurrentGameMode();
      }

      public IReadOnlyList<uint> HireActorGuids
      {
         get
         {
            return m_HireActorGuids;
         }
      }

      public IReadOnlyList<BiomeChoice> BiomeChoices
      {
         get
         {
            return m_BiomeChoices;
         }
      }

      public bool GetStoreViewed()
      {
         return m_storeViewed;
      }

      /// <summary>
      /// One-way flag; nothing in this class resets it.
      /// </summary>
      public void SetStoreViewed()
      {
         m_storeViewed = true;
      }
   }
}
