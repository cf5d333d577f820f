using Assets.Code.Actor;
using Assets.Code.Affinity;
using Assets.Code.Analytics.PlayFab;
using Assets.Code.Item;
using Assets.Code.Loot;
using Assets.Code.Map.Generation.Biome;
using Assets.Code.Rules;
using Assets.Code.Run;
using Assets.Code.Utils;
using PlayFab;
using PlayFab.ClientModels;
using System.Collections.Generic;
using UnityEngine;
using IReadOnlyItemInstance = Assets.Code.Item.IReadOnlyItemInstance;

namespace Assets.Code.Analytics.Events
{
    public class AnalyticsTitleEvent : AnalyticsEventBase
    {
        public const string NUM_TRINKETS_EQUIPPED_ID = "NumTrinketsEquipped";
        public const string TRINKETS_EQUIPPED_ID = "TrinketsEquipped";
        public const string STAGECOACH_NUM_TRINKETS_EQUIPPED_ID = "StageCoachTrinketsEquipped";
        public const string NODE_TYPE_ID = "NodeType";
        public const string NODE_COUNT_ID = "NodeCount";
        public const string BIOME_COUNT_ID = "BiomeCount";
        public const string TYPICAL_BIOME_COUNT_ID = "TypicalBiomeCount";
        public const string COMBAT_GUID_ID = "CombatGuid";
        public const string COMBAT_COUNTER_ID = "CombatCounter";
        public const string INN_GUID_ID = "InnGuid";
        public const string INN_COUNTER_ID = "InnCounter";
        public const string BIOME_NAME_ID = "BiomeName";
        public const string COMBAT_CONFIGURATION_ID = "CombatConfiguration";
        public const string CANDLE_UFACTOR_UNLOCKS = "CandleUFactorUnlocks";
        public const string CANDLE_UFACTOR_TOTAL_UNLOCKS_POSSIBLE = "CandleUFactorTotalUnlocksPossible";
        public const string CANDLE_CFACTOR_UNLOCKS = "CandleCFactorUnlocks";
        public const string CANDLE_CFACTOR_TOTAL_UNLOCKS_POSSIBLE = "CandleCFactorTotalUnlocksPossible";
        public const string CANDLE_IFACTOR_UNLOCKS = "CandleIFactorUnlocks";
        public const string CANDLE_IFACTOR_TOTAL_UNLOCKS_POSSIBLE = "CandleIFactorTotalUnlocksPossible";

        private string m_partyInfo;
        private string m_inventoryInfo;
        private bool m_actorsAddedToParty;
        private bool m_affinitiesAdded;
        private bool m_inventoryAdded;

        public AnalyticsTitleEvent(string name) : base(name) { }

        public override void SendEventToServer(AnalyticsServerInterface_PlayFab playFabInterface)
        {
            if (!playFabInterface.IsAuthenticated())
            {
                return;
            }

            FillBodyData();
            AddCommonBodyData(playFabInterface);
            PlayFabClientAPI.WriteTitleEvent
            (
                new WriteTitleEventRequest {
                    Body = m_bodyDictionary,
                    EventName = m_eventName
                },
                result => { playFabInterface.OnEventSent(result); },
                error => { playFabInterface.OnErrorCompletion(error); });
        }

        public void StartPartyLog()
        {
            m_partyInfo = "[";
            m_actorsAddedToParty = false;
        }

        public void AddActorToPartyLog(string actorId, float HPPercent, float stress, string quirkString)
        {
            if (m_actorsAddedToParty)
            {
                m_partyInfo += ",";
            }

            m_partyInfo += $"{{ID:\"{actorId}\", HPPercent:{HPPercent}, Stress:{stress}, Quirks:\"{quirkString}\"}}";

            m_actorsAddedToParty = true;
        }

        public void EndPartyLog()
        {
            m_partyInfo += "]";
            AddBodyData("Party", m_partyInfo);
        }

        public void LogAffinity()
        {
            int numberOfAffinityConnections = SingletonMonoBehaviour<RunBhv>.Instance.AffinityManager.GetNumberOfConnections();
            bool affinitiesAdded = false;

            string affinityInfoString = "[";

            for (int pairIndex = 0; pairIndex < numberOfAffinityConnections; pairIndex++)
            {
                AffinityConnection affinityConnection = SingletonMonoBehaviour<RunBhv>.Instance.AffinityManager.GetConnectionAtIndex(pairIndex);

                if (affinityConnection == null)
                {
                    continue;
                }

                ActorInstance actorInstance1 = SingletonMonoBehaviour<Library.Library<uint, ActorInstance>>.Instance.GetLibraryElement(affinityConnection.ActorGuids[0]);
                ActorInstance actorInstance2 = SingletonMonoBehaviour<Library.Library<uint, ActorInstance>>.Instance.GetLibraryElement(affinityConnection.ActorGuids[1]);
                int affinityConnectionValue = affinityConnection.GetLeaning();
                string relationship;
                if (affinityConnection.GetHasRelationship())
                {
                    relationship = affinityConnection.GetPendingOrCurrentRelationship().m_Id;
                    if (affinityConnectionValue >= 0)
                    {
                        affinityConnectionValue += RulesManager.GetRules<AffinityRules>().m_LeaningMax;
                    }
                    else
                    {
                        affinityConnectionValue += RulesManager.GetRules<AffinityRules>().m_LeaningMin;
                    }
                }
                else
                {
                    relationship = "";
                }
                string affinityConnectionValueString = affinityConnectionValue.ToString();

                if (affinitiesAdded)
                {
                    affinityInfoString += ",";
                }

                affinityInfoString += "{Actor1ID:\"" + actorInstance1.ActorDataId + "\", Actor2ID:\"" + actorInstance2.ActorDataId + "\", Connection:\"" + affinityConnectionValueString + "\", Relationship:\"" + relationship + "\"}";
                affinitiesAdded = true;
            }

            affinityInfoString += "]";
            AddBodyData("Affinity", affinityInfoString);
        }

        public void StartInventoryLog()
        {
            m_inventoryInfo = "[";
            m_inventoryAdded = false;
        }

        public void AddInventoryItem(string itemID, int itemQty)
        {
            if (m_inventoryAdded)
            {
                m_inventoryInfo += ",";
            }

            m_inventoryInfo += $"{{ItemID:\"{itemID}\", itemQty:{itemQty}}}";

            m_inventoryAdded = true;
        }

        public void EndInventoryLog()
        {
            m_inventoryInfo += "]";
            AddBodyData("Inventory", m_inventoryInfo);
        }

        public void LogEquippedTrinkets(IReadOnlyList<ActorInstance> partyActors)
        {
            string trinketInfo = "[";
            bool isTrinketAdded = false;

            foreach(ActorInstance partyActor in partyActors)
            {
                foreach (IReadOnlyItemInstance trinketItem in partyActor.GetTrinketInventory().GetItems())
                {
                    if (!trinketItem.IsValid())
                    {
                        continue;
                    }

                    if (isTrinketAdded)
                    {
                        trinketInfo += ",";
                    }

                    trinketInfo += $"{{ActorID:\"{partyActor.ActorDataId}\", trinketID:\"{trinketItem.GetItemDefinition().m_id}\", trinketType:\"{trinketItem.GetItemType()}\", trinketQty:{trinketItem.GetQty()}, trinketRarity:\"{trinketItem.GetItemDefinition().SubType.m_Id}\"}}";
                    isTrinketAdded = true;
                }
            }

            trinketInfo += "]";
            AddBodyData(TRINKETS_EQUIPPED_ID, trinketInfo);
        }

        public void LogCurrentBiomeName()
        {
            BiomeType biomeDef = RunBhv.ActiveBiome;
            AddBodyData(BIOME_NAME_ID, biomeDef.GetName());
        }

        public void LogBattleConfiguration()
        {
            string battleConfigurationId = "none";
            if (SingletonMonoBehaviour<RunBhv>.Instance.CombatScenarioData != null &&
                SingletonMonoBehaviour<RunBhv>.Instance.CombatScenarioData.CurrentBattleConfiguration != null)
            {
                battleConfigurationId = SingletonMonoBehaviour<RunBhv>.Instance.CombatScenarioData.CurrentBattleConfiguration.m_Id;
            }
            AddBodyData(COMBAT_CONFIGURATION_ID, battleConfigurationId);
        }
    }
}
