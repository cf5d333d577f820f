/*
 * Collects gameplay analytics and forwards them to a PlayFab-backed server interface. Events sent
 * before sign-in wait in a pending list when they are cacheable, and the authentication callback
 * flushes them; disabling drops that list and blocks later sends. Event-bus listeners tally
 * purchases, inn rest items, loot and discards into collections. These stay until an inn end
 * event, inventory add event or node event takes a copy, and they are then cleared. Static members
 * compare loaded data files with a hash list to report modded or missing data, and
 * ReadExcelHashFiles must run before the tests for any file to be checked.
 */
using System.Collections.Generic;
using System.IO;
using Assets.Code.Actor;
using Assets.Code.Analytics.Events;
using Assets.Code.Analytics.PlayFab;
using Assets.Code.Events;
using Assets.Code.Game;
using Assets.Code.Inn.Events;
using Assets.Code.Item;
using Assets.Code.Item.Events;
using Assets.Code.Library;
using Assets.Code.Run;
using Assets.Code.Utils;
using UnityEngine;

namespace Assets.Code.Analytics
{
    /// <summary>
    /// Sends the game's analytics events once signed in, and gathers the data that inn, node and
    /// inventory events report. Also checks the data files against their shipped hashes to tell
    /// whether the game runs modded data.
    /// </summary>
    public class AnalyticsBhv : SingletonMonoBehaviour<AnalyticsBhv>
    {
        /// <summary>
        /// One row per actor and rest item pair; m_quantity counts how often that pair was applied.
        /// </summary>
        public class InnItemConsumptionData
        {
            public string m_actorId;
            public string m_restItemId;
            public int m_quantity;
        }

        private const string EXCEL_HASH_FILE_NAME = "excel_hashes.txt";

        /// <summary>
        /// Keyed by normalized relative path. When it is empty, no hash file was read and the hash
        /// test does nothing.
        /// </summary>
        private static readonly Dictionary<string, Hash128> s_ExpectedExcelHashes = new Dictionary<string, Hash128>();
        /// <summary>
        /// Normalized paths that went through TestHashForFileModification, compared with the
        /// expected keys by LogMissingExcelFiles.
        /// </summary>
        private static readonly HashSet<string> s_TestedExcelFiles = new HashSet<string>();
        /// <summary>
        /// Both flags are only ever set to true by the checks below.
        /// </summary>
        private static bool s_IsModDetected;
        private static bool s_AreMissingFilesDetected;

        private IAnalyticsServerInterface m_ServerInterface;
        /// <summary>
        /// Cacheable events waiting for authentication, in the order they were sent.
        /// </summary>
        private readonly List<AnalyticsEventBase> m_PendingEvents = new List<AnalyticsEventBase>();
        private bool m_IsDisabled;

        /// <summary>
        /// Actor id to upgraded skill ids in upgrade order; a skill upgraded twice appears twice.
        /// </summary>
        private readonly Dictionary<string, List<string>> m_UpgradedSkills = new Dictionary<string, List<string>>();
        private readonly Dictionary<string, int> m_PurchasedItems = new Dictionary<string, int>();
        private readonly List<InnItemConsumptionData> m_InnItemsConsumed = new List<InnItemConsumptionData>();
        /// <summary>
        /// Stagecoach items captured when the inn starts, kept until
        /// ClearStagecoachEquippedItemSnapshot and handed to the inn end event through
        /// AddStagecoachItemChanges.
        /// </summary>
        private IReadOnlyList<IReadOnlyItemInstance> m_StagecoachSnapshot;
        /// <summary>
        /// Loot counts for the next inventory add event. m_NodeAddedItems receives the same loot
        /// but is emptied separately, at each node event.
        /// </summary>
        private readonly Dictionary<string, int> m_AddedItems = new Dictionary<string, int>();
        private readonly Dictionary<string, int> m_NodeAddedItems = new Dictionary<string, int>();
        private readonly Dictionary<string, int> m_NodeDiscardedItems = new Dictionary<string, int>();

        protected override void Initialize()
        {
            base.Initialize();
            m_ServerInterface = new AnalyticsServerInterface_PlayFab();
            EventManager.AddListener<EventInventoryItemPurchased>(HandleItemPurchased);
            EventManager.AddListener<EventRestItemApplied>(HandleRestItemApplied);
            EventManager.AddListener<EventLootItemReceived>(HandleLootItemReceived);
            EventManager.AddListener<EventItemDiscarded>(HandleItemDiscarded);
            EventManager.AddListener<EventInnStateChanged>(HandleInnStateChanged);
        }

        protected override void OnDestroy()
        {
            EventManager.RemoveListener<EventInventoryItemPurchased>(HandleItemPurchased);
            EventManager.RemoveListener<EventRestItemApplied>(HandleRestItemApplied);
            EventManager.RemoveListener<EventLootItemReceived>(HandleLootItemReceived);
            EventManager.RemoveListener<EventItemDiscarded>(HandleItemDiscarded);
            EventManager.RemoveListener<EventInnStateChanged>(HandleInnStateChanged);
            base.OnDestroy();
        }

        // ------------------------------
        // Sending
        // ------------------------------
        public void AttemptSignin()
        {
            // Authentication starts only when not already signed in, with SendPendingEvents as its
            // callback.
            if (!m_IsDisabled && m_ServerInterface != null && !m_ServerInterface.IsAuthenticated())
            {
                m_ServerInterface.Authenticate(SendPendingEvents);
            }
        }

        /// <summary>
        /// Events made before sign-in are kept when cacheable and sent once signed in.
        /// </summary>
        public void SendEvent(AnalyticsEventBase analyticsEvent)
        {
            if (m_IsDisabled || analyticsEvent == null || m_ServerInterface == null)
            {
                return;
            }
            // Non-cacheable events sent before sign-in are dropped.
            if (m_ServerInterface.IsAuthenticated())
            {
                m_ServerInterface.SendEvent(analyticsEvent);
            }
            else if (analyticsEvent.GetIsCacheable())
            {
                m_PendingEvents.Add(analyticsEvent);
            }
        }

        private void SendPendingEvents()
        {
            // Copy, then clear. SendEvent can add an event back to m_PendingEvents if the
            // interface still reports unauthenticated, and adding to the list being iterated would
            // throw.
            List<AnalyticsEventBase> pendingEvents = new List<AnalyticsEventBase>(m_PendingEvents);
            m_PendingEvents.Clear();
            foreach (AnalyticsEventBase pendingEvent in pendingEvents)
            {
                SendEvent(pendingEvent);
            }
        }

        /// <summary>
        /// Runs with cheats or debug tools are not reported from release builds.
        /// </summary>
        public void DisableAnalyticsInRelease()
        {
            // Debug builds keep reporting; in release the queue is dropped and every later
            // SendEvent returns early.
            if (!Debug.isDebugBuild)
            {
                m_IsDisabled = true;
                m_PendingEvents.Clear();
            }
        }

        // ------------------------------
        // Inn
        // ------------------------------
        public void CacheSkillUpgrade(string actorId, string skillId)
        {
            // The actor's list is created on its first upgrade.
            if (!m_UpgradedSkills.TryGetValue(actorId, out List<string> skillIds))
            {
                skillIds = new List<string>();
                m_UpgradedSkills.Add(actorId, skillIds);
            }
            skillIds.Add(skillId);
        }

        public void AddSkillUpgradedInfo(AnalyticsInnEndEvent innEndEvent)
        {
            innEndEvent.AddSkillUpgradedInfo(m_UpgradedSkills);
        }

        public void ClearSkillUpgradeInfo()
        {
            m_UpgradedSkills.Clear();
        }

        public void AddPurchasedItemsInfo(AnalyticsInnEndEvent innEndEvent)
        {
            innEndEvent.AddAcquiredItemsInfo(m_PurchasedItems);
        }

        /// <summary>
        /// Purchases are reported with the inn's end event, so the list only clears at store close
        /// outside the inn.
        /// </summary>
        public void OnStoreClose()
        {
            if (GameModeMgr.CurrentMode != GameModeType.INN)
            {
                m_PurchasedItems.Clear();
            }
        }

        public void AddInnItemsConsumedInfo(AnalyticsInnEndEvent innEndEvent)
        {
            innEndEvent.AddInnItemsConsumedInfo(m_InnItemsConsumed);
        }

        public void ClearInnItemsConsumedInfo()
        {
            m_InnItemsConsumed.Clear();
        }

        public void AddStagecoachItemChanges(AnalyticsInnEndEvent innEndEvent)
        {
            innEndEvent.AddStagecoachItemChanges(m_StagecoachSnapshot);
        }

        public void ClearStagecoachEquippedItemSnapshot()
        {
            m_StagecoachSnapshot = null;
        }

        /// <summary>
        /// Items added at the inn are reported once it ends, with the purchases cleared with them.
        /// </summary>
        public void InnEndInventoryAddCheck()
        {
            m_PurchasedItems.Clear();
            OnInventoryAddComplete("Inn", false);
        }

        // ------------------------------
        // Inventory
        // ------------------------------
        public void OnInventoryAddComplete(string reason, bool heroDied)
        {
            // No event is sent when nothing was added since the last one.
            if (m_AddedItems.Count == 0)
            {
                return;
            }
            AnalyticsInventoryAddEvent addEvent = new AnalyticsInventoryAddEvent();
            addEvent.AddBodyData(AnalyticsInventoryAddEvent.ADD_REASON, reason);
            // A copy is passed, so clearing m_AddedItems below leaves the event's data intact.
            addEvent.AddBodyData(AnalyticsInventoryAddEvent.ADDED_ITEMS, new Dictionary<string, int>(m_AddedItems));
            addEvent.AddBodyData("HeroDied", heroDied);
            m_AddedItems.Clear();
            SendEvent(addEvent);
        }

        /// <summary>
        /// Adds what was gathered since the last node to the node event, then starts over.
        /// </summary>
        public void LogCachedData(AnalyticsNodeReachedEvent nodeEvent)
        {
            // Copies again, so the clears below start the next node's tally without touching this
            // event.
            nodeEvent.AddBodyData(AnalyticsNodeReachedEvent.ADDED_INVENTORY, new Dictionary<string, int>(m_NodeAddedItems));
            nodeEvent.AddBodyData(AnalyticsNodeReachedEvent.DISCARDED_INVENTORY, new Dictionary<string, int>(m_NodeDiscardedItems));
            m_NodeAddedItems.Clear();
            m_NodeDiscardedItems.Clear();
        }

        private void HandleItemPurchased(EventInventoryItemPurchased purchasedEvent)
        {
            AddCount(m_PurchasedItems, purchasedEvent.m_itemDefinition.m_id, 1);
        }

        private void HandleRestItemApplied(EventRestItemApplied restItemEvent)
        {
            // Falls back to the guid text when the actor isn't in the library, so the consumption
            // is still recorded under some id.
            ActorInstance actor = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(restItemEvent.m_ActorGuid);
            string actorId = actor != null ? actor.ActorDataId : restItemEvent.m_ActorGuid.ToString();
            // A linear search keeps one row per actor and item. For example, the same actor using
            // the same rest item twice gives one row with m_quantity 2.
            InnItemConsumptionData consumption = m_InnItemsConsumed.Find(data => data.m_actorId == actorId && data.m_restItemId == restItemEvent.m_RestItemId);
            if (consumption == null)
            {
                consumption = new InnItemConsumptionData { m_actorId = actorId, m_restItemId = restItemEvent.m_RestItemId };
                m_InnItemsConsumed.Add(consumption);
            }
            ++consumption.m_quantity;
        }

        private void HandleLootItemReceived(EventLootItemReceived lootEvent)
        {
            // Counts quantities, not events: receiving 3 of an item twice adds 6 to both tallies.
            AddCount(m_AddedItems, lootEvent.m_itemDef.m_id, lootEvent.m_qty);
            AddCount(m_NodeAddedItems, lootEvent.m_itemDef.m_id, lootEvent.m_qty);
        }

        private void HandleItemDiscarded(EventItemDiscarded discardedEvent)
        {
            // Only discards flagged valid for analytics count, and each counts as 1.
            if (discardedEvent.m_isAnalyticsValid && discardedEvent.m_item != null)
            {
                AddCount(m_NodeDiscardedItems, discardedEvent.m_item.GetItemDefinition().m_id, 1);
            }
        }

        private void HandleInnStateChanged(EventInnStateChanged innStateChangedEvent)
        {
            // Only the first START after a clear is captured, so entering START again keeps the
            // earlier snapshot.
            if (m_StagecoachSnapshot == null && innStateChangedEvent.m_ToInnState == Inn.InnState.START)
            {
                m_StagecoachSnapshot = new List<IReadOnlyItemInstance>(SingletonMonoBehaviour<RunBhv>.Instance.StageCoach.GetStageCoachItems());
            }
        }

        // ------------------------------
        // Data file checks
        // ------------------------------
        /// <summary>
        /// Reads the folder's hash file (lines of "relative path,hash"). Returns false when the
        /// folder has none.
        /// </summary>
        public static bool ReadExcelHashFiles(string folder)
        {
            string hashFilePath = Path.Combine(folder, EXCEL_HASH_FILE_NAME);
            if (!File.Exists(hashFilePath))
            {
                return false;
            }
            // The lists are cleared only once the file is found, so a folder without one leaves
            // any earlier list in place.
            s_ExpectedExcelHashes.Clear();
            s_TestedExcelFiles.Clear();
            foreach (string line in File.ReadAllLines(hashFilePath))
            {
                // The last comma splits, so a path containing commas still parses. separatorIndex
                // > 0 skips lines without a comma or with an empty path, and duplicate paths keep
                // the last hash.
                int separatorIndex = line.LastIndexOf(',');
                if (separatorIndex > 0)
                {
                    s_ExpectedExcelHashes[NormalizePath(line.Substring(0, separatorIndex))] = Hash128.Parse(line.Substring(separatorIndex + 1).Trim());
                }
            }
            return true;
        }

        public static void TestHashForFileModification(string folder, string filePath, Hash128 dataHash)
        {
            // With no expected hashes loaded, nothing is tested or recorded.
            if (s_ExpectedExcelHashes.Count == 0)
            {
                return;
            }
            // The path is made relative to the data folder and normalized like the hash file's
            // keys.
            string relativePath = NormalizePath(Path.GetRelativePath(folder, filePath));
            s_TestedExcelFiles.Add(relativePath);
            // An unlisted file counts as modded, just as a mismatched hash does.
            if (!s_ExpectedExcelHashes.TryGetValue(relativePath, out Hash128 expectedHash) || expectedHash != dataHash)
            {
                s_IsModDetected = true;
            }
        }

        /// <summary>
        /// Logs every hashed file that was never loaded; any such file marks the data incomplete.
        /// </summary>
        public static void LogMissingExcelFiles()
        {
            // Meaningful only after all data files have been tested, because any file still
            // untested is reported missing here.
            foreach (string expectedFile in s_ExpectedExcelHashes.Keys)
            {
                if (!s_TestedExcelFiles.Contains(expectedFile))
                {
                    Debug.LogError("AnalyticsBhv: missing data file " + expectedFile);
                    s_AreMissingFilesDetected = true;
                }
            }
        }

        public static bool IsModDetected()
        {
            return s_IsModDetected;
        }

        public static bool AreMissingFilesDetected()
        {
            return s_AreMissingFilesDetected;
        }

        private static void AddCount(Dictionary<string, int> counts, string key, int amount)
        {
            // TryGetValue leaves count at 0 for a new key. For example, adding 3 then 2 to an
            // absent key stores 3, then 5.
            counts.TryGetValue(key, out int count);
            counts[key] = count + amount;
        }

        private static string NormalizePath(string path)
        {
            // Makes hash file paths and GetRelativePath results comparable: ".\Data\Items.csv"
            // becomes "Data/Items.csv". All leading dots and slashes go too, so "../x" becomes
            // "x".
            return path.Replace('\\', '/').TrimStart('.', '/');
        }
    }
}
