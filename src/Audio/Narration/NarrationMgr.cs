/*
 * Chooses narration lines from library definitions, queues them and plays them one at a time
 * through AudioMgr with subtitles. Queue and HasNarration run type-level gates and then
 * GenerateEntryBag, which filters entries by playback, queue contents, per-scope occurrence
 * limits, tags, guarantee type and cooldown before a weighted random pick. Chosen entries are
 * counted in m_saveInst per active occurrence scope, and game-mode hooks and game events clear the
 * counts of scopes that end. MonoUpdate pops the queue front whenever nothing is playing. The
 * occurrence log is saved to and loaded from one JSON file per profile.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Assets.Code.Audio.Narration.Events;
using Assets.Code.Events;
using Assets.Code.Game;
using Assets.Code.Game.Events;
using Assets.Code.Library;
using Assets.Code.Math;
using Assets.Code.Math.Randomizer;
using Assets.Code.Profile;
using Assets.Code.Profile.Events;
using Assets.Code.Subtitles;
using Assets.Code.UI.Managers;
using Assets.Code.Utils;
using Assets.Code.Utils.Serialization;
using FMOD.Studio;
using FMODUnity;
using LoadingSequencer.Src;
using Newtonsoft.Json.Linq;
using RedExternal;
using UnityEngine;

namespace Assets.Code.Audio.Narration
{
	/// <summary>
	/// Singleton that also takes game-mode transition callbacks, so scope counters can be reset
	/// when combat, inn or altar modes are entered or left.
	/// </summary>
	public class NarrationMgr : SingletonMonoBehaviour<NarrationMgr>, IGameModeEnterAsyncPreStart, IGameModeEnterStart, IGameModeExitComplete
	{
		/// <summary>
		/// GetSaveFilename writes these same texts as literals instead of reading these constants,
		/// so the two must be kept matching.
		/// </summary>
		public const string SAVE_PREFIX = "narration_";

		public const string SAVE_SUFFIX = ".json";

		/// <summary>
		/// First-in, first-out list of entries waiting to play. Queue adds at most one entry per
		/// narration type, because IsTypeInQueue rejects a type already waiting.
		/// </summary>
		private List<NarrationEntryDefinition> m_queue;

		/// <summary>
		/// Start time of each entry's most recent playback, keyed by entry id and used for
		/// cooldowns. It lives only in memory and is not part of the save instance, so cooldowns do
		/// not survive a restart.
		/// </summary>
		private Dictionary<string, DateTime> m_entryLastPlayedTimes;

		/// <summary>
		/// Holds the PlayedNarrations occurrence log. Its contents are cleared and refilled on
		/// profile change and by LoadFromJson, but the object itself is never replaced.
		/// </summary>
		private NarrationSaveInstance m_saveInst;

		/// <summary>
		/// Handle of the narration event now playing, or a stale or default handle. MonoUpdate
		/// resets it to default once playback has ended.
		/// </summary>
		private EventInstance m_currentEventInst;

		private SubtitleState m_subtitleState;

		public NarrationSaveInstance SaveInstance => m_saveInst;

		public bool IsPlaying => AudioEventUtils.IsInstancePlaying(m_currentEventInst);

		public string GetCurrentAudioEventId()
		{
			return AudioEventUtils.GetEventName(m_currentEventInst);
		}

		/// <summary>
		/// Finds the type of the playing narration by scanning the whole entry library for an entry
		/// whose event GUID matches. It returns the first match, or null when nothing plays or no
		/// entry matches.
		/// </summary>
		private NarrationType GetCurrentNarrationType()
		{
			if (!IsPlaying)
			{
				return null;
			}
			var currentGuid = AudioEventUtils.GetEventGuid(m_currentEventInst);
			NarrationType narrationType = null;
			var entryCount = LibraryNarrationEntry.Instance.GetNumberOfLibraryElements();
			for (var i = 0; i < entryCount; i++)
			{
				var narrationEntryDefinition = LibraryNarrationEntry.Instance.GetLibraryElementAtIndex(i);
				if (narrationEntryDefinition.EventRef.Guid == currentGuid)
				{
					narrationType = narrationEntryDefinition.m_type;
					break;
				}
			}
			return narrationType;
		}

		/// <summary>
		/// Sums the counts for one scope over all logged entries of the given type. Example: two
		/// entries of the type with RUN counts 2 and 1 give 3. Logged ids missing from the library
		/// are warned about and skipped.
		/// </summary>
		public int GetTypeOccurrenceCount(NarrationType narrationType, NarrationOccurrenceType occurrenceType)
		{
			var playedNarrations = m_saveInst.PlayedNarrations;
			if (playedNarrations.IsNullOrEmpty())
			{
				return 0;
			}
			var occurrenceCount = 0;
			foreach (var narrationLogEntry in playedNarrations)
			{
				var entryId = narrationLogEntry.m_entryId;
				var entryDef = LibraryNarrationEntry.Instance.GetLibraryElement(entryId);
				if (entryDef == null)
				{
					RedDebug.LogWarning(TextBasedEditorPrefsBaseType.NARRATION_TAG, string.Format("Couldn't get {0} \"{1}\" for \"{2}\" type occurrence count.", "NarrationEntryDefinition", entryId, narrationType), null);
				}
				else if (entryDef.m_type == narrationType)
				{
					foreach (var narrationOccurrenceLogEntry in narrationLogEntry.m_occurrences)
					{
						if (narrationOccurrenceLogEntry.m_occurrenceType == occurrenceType)
						{
							occurrenceCount += narrationOccurrenceLogEntry.m_count;
						}
					}
				}
			}
			return occurrenceCount;
		}

		/// <summary>
		/// Returns the count for the first log entry with this id that holds a record of the scope,
		/// or 0 when there is none.
		/// </summary>
		private int GetEntryOccurrenceCount(string entryId, NarrationOccurrenceType occurrenceType)
		{
			var playedNarrations = m_saveInst.PlayedNarrations;
			if (playedNarrations.IsNullOrEmpty())
			{
				return 0;
			}
			foreach (var narrationLogEntry in playedNarrations)
			{
				if (narrationLogEntry.m_entryId == entryId)
				{
					foreach (var narrationOccurrenceLogEntry in narrationLogEntry.m_occurrences)
					{
						if (narrationOccurrenceLogEntry.m_occurrenceType == occurrenceType)
						{
							return narrationOccurrenceLogEntry.m_count;
						}
					}
				}
			}
			return 0;
		}

		/// <summary>
		/// A scope limits the type only when the type defines occurrence info for it and that scope
		/// is active now. The &amp;&amp; chain stops at the first scope over its limit. Example:
		/// RUN max 1 with a type RUN count of 1 gives false.
		/// </summary>
		private bool IsTypeUnderOccurrenceLimits(NarrationTypeDefinition typeDef)
		{
			Func<NarrationOccurrenceType, Func<bool>, bool> checkOccurrenceLimit = delegate (NarrationOccurrenceType occurrenceType, Func<bool> isScopeActiveFunc)
			{
				var narrationOccurrenceInfo = typeDef.FindOccurrenceInfo(occurrenceType);
				if (narrationOccurrenceInfo == null)
				{
					return true;
				}
				if (!isScopeActiveFunc())
				{
					return true;
				}
				if (GetTypeOccurrenceCount(typeDef.m_id, occurrenceType) >= narrationOccurrenceInfo.m_maxOccurrences)
				{
					RedDebug.Log(TextBasedEditorPrefsBaseType.NARRATION_TAG, string.Format("{0} \"{1}\" is at {2} occurrence limit ({3}).", new object[]
					{
						"NarrationTypeDefinition",
						typeDef.m_id,
						occurrenceType,
						narrationOccurrenceInfo.m_maxOccurrences
					}), base.gameObject);
					return false;
				}
				return true;
			};
			return checkOccurrenceLimit(NarrationOccurrenceType.PROFILE, new Func<bool>(NarrationUtils.IsProfileOccurrenceScopeActive)) && checkOccurrenceLimit(NarrationOccurrenceType.RUN, new Func<bool>(NarrationUtils.IsRunOccurrenceScopeActive)) && checkOccurrenceLimit(NarrationOccurrenceType.BIOME, new Func<bool>(NarrationUtils.IsBiomeOccurrenceScopeActive)) && checkOccurrenceLimit(NarrationOccurrenceType.NODE, new Func<bool>(NarrationUtils.IsNodeOccurrenceScopeActive)) && checkOccurrenceLimit(NarrationOccurrenceType.COMBAT, new Func<bool>(NarrationUtils.IsCombatOccurrenceScopeActive)) && checkOccurrenceLimit(NarrationOccurrenceType.INN, new Func<bool>(NarrationUtils.IsInnOccurrenceScopeActive)) && checkOccurrenceLimit(NarrationOccurrenceType.ALTAR_OF_HOPE, new Func<bool>(NarrationUtils.IsAltarOfHopeOccurrenceScopeActive));
		}

		/// <summary>
		/// An entry must pass its type's limits first and then its own per-entry limits, which are
		/// checked in the same scope order.
		/// </summary>
		private bool IsEntryUnderOccurrenceLimits(NarrationEntryDefinition entryDef)
		{
			Func<NarrationOccurrenceType, Func<bool>, bool> checkOccurrenceLimit = delegate (NarrationOccurrenceType occurrenceType, Func<bool> isScopeActiveFunc)
			{
				var narrationOccurrenceInfo = entryDef.FindOccurrenceInfo(occurrenceType);
				if (narrationOccurrenceInfo == null)
				{
					return true;
				}
				if (!isScopeActiveFunc())
				{
					return true;
				}
				if (GetEntryOccurrenceCount(entryDef.m_id, occurrenceType) >= narrationOccurrenceInfo.m_maxOccurrences)
				{
					RedDebug.Log(TextBasedEditorPrefsBaseType.NARRATION_TAG, string.Format("{0} \"{1}\" is at {2} occurrence limit ({3}).", new object[]
					{
						"NarrationEntryDefinition",
						entryDef.m_id,
						occurrenceType,
						narrationOccurrenceInfo.m_maxOccurrences
					}), base.gameObject);
					return false;
				}
				return true;
			};
			var typeDef = LibraryNarrationType.Instance.GetLibraryElement(entryDef.m_type);
			return IsTypeUnderOccurrenceLimits(typeDef) && checkOccurrenceLimit(NarrationOccurrenceType.PROFILE, new Func<bool>(NarrationUtils.IsProfileOccurrenceScopeActive)) && checkOccurrenceLimit(NarrationOccurrenceType.RUN, new Func<bool>(NarrationUtils.IsRunOccurrenceScopeActive)) && checkOccurrenceLimit(NarrationOccurrenceType.BIOME, new Func<bool>(NarrationUtils.IsBiomeOccurrenceScopeActive)) && checkOccurrenceLimit(NarrationOccurrenceType.NODE, new Func<bool>(NarrationUtils.IsNodeOccurrenceScopeActive)) && checkOccurrenceLimit(NarrationOccurrenceType.COMBAT, new Func<bool>(NarrationUtils.IsCombatOccurrenceScopeActive)) && checkOccurrenceLimit(NarrationOccurrenceType.INN, new Func<bool>(NarrationUtils.IsInnOccurrenceScopeActive)) && checkOccurrenceLimit(NarrationOccurrenceType.ALTAR_OF_HOPE, new Func<bool>(NarrationUtils.IsAltarOfHopeOccurrenceScopeActive));
		}

		/// <summary>
		/// The only gameplay state that blocks narration is the biome title being shown.
		/// </summary>
		private bool IsNarrationTypeAllowed(NarrationType narrationType)
		{
			if (CommonUiBhv.Instance.IsBiomeTitleDisplaying)
			{
				RedDebug.LogWarning(TextBasedEditorPrefsBaseType.NARRATION_TAG, string.Format("Narration \"{0}\" not allowed during biome title.", narrationType), base.gameObject);
				return false;
			}
			return true;
		}

		/// <summary>
		/// An entry that has never played in this session always passes. Example:
		/// m_timeLimitSeconds 30 and a last play 20 seconds ago gives 20 &lt; 30, so the entry is
		/// still waiting.
		/// </summary>
		private bool IsEntryDoneWaitingOnTimeLimit(NarrationEntryDefinition entryDef)
		{
			var id = entryDef.m_id;
			DateTime lastPlayedTime;
			return !m_entryLastPlayedTimes.TryGetValue(id, out lastPlayedTime) || DateTime.Now.Subtract(lastPlayedTime).TotalSeconds >= entryDef.m_timeLimitSeconds;
		}

		private bool IsTypeInQueue(NarrationTypeDefinition typeDef)
		{
			return m_queue.Find((NarrationEntryDefinition def) => def.m_type == typeDef.m_id) != null;
		}

		private bool IsEntryInQueue(NarrationEntryDefinition entryDef)
		{
			return m_queue.Find((NarrationEntryDefinition def) => def.m_id == entryDef.m_id) != null;
		}

		/// <summary>
		/// The collections are built before AddListeners so that handlers never see null fields.
		/// </summary>
		[SystemStart((string)null)]
		protected override void Initialize()
		{
			base.Initialize();
			m_queue = new List<NarrationEntryDefinition>();
			m_entryLastPlayedTimes = new Dictionary<string, DateTime>();
			m_subtitleState = new SubtitleState();
			m_saveInst = new NarrationSaveInstance();
			AddListeners();
		}

		/// <summary>
		/// Stops at once, with no fade-out as in Stop, because the manager is going away.
		/// </summary>
		protected override void DoShutdown()
		{
			RemoveListeners();
			if (m_currentEventInst.isValid())
			{
				string eventName = AudioEventUtils.GetEventName(m_currentEventInst);
				if (m_currentEventInst.stop(STOP_MODE.IMMEDIATE) != FMOD.RESULT.OK)
				{
					Debug.LogError("Couldn't stop narration event \"" + eventName + "\".", base.gameObject);
				}
			}
			base.DoShutdown();
		}

		/// <summary>
		/// Each listener here must have a matching removal in RemoveListeners.
		/// </summary>
		private void AddListeners()
		{
			EventManager.AddListener<EventCurrentProfileChanged>(new Action<EventCurrentProfileChanged>(HandleEventCurrentProfileChanged), false, -1000);
			EventManager.AddListener<EventExecuteNodeCompleted>(new Action<EventExecuteNodeCompleted>(HandleEventExecuteNodeCompleted), false, -1000);
			EventManager.AddListener<EventGameOver>(new Action<EventGameOver>(HandleEventGameOver), false, -1000);
		}

		private void RemoveListeners()
		{
			EventManager.RemoveListener<EventCurrentProfileChanged>(new Action<EventCurrentProfileChanged>(HandleEventCurrentProfileChanged));
			EventManager.RemoveListener<EventExecuteNodeCompleted>(new Action<EventExecuteNodeCompleted>(HandleEventExecuteNodeCompleted));
			EventManager.RemoveListener<EventGameOver>(new Action<EventGameOver>(HandleEventGameOver));
		}

		/// <summary>
		/// No asynchronous work is needed before the mode starts, so this reports ready at once.
		/// </summary>
		public bool GameModeEnterAsyncPreStart(GameModeType previousGameMode, GameModeType nextGameMode, bool isLoad)
		{
			return true;
		}

		/// <summary>
		/// Entering the inn ends a biome, so BIOME counts reset. Entering the main menu drops
		/// pending entries but leaves any line already playing.
		/// </summary>
		public void OnGameModeEnterStart(GameModeType enteringGameMode, bool isLoad)
		{
			if (enteringGameMode == GameModeType.INN)
			{
				ClearOccurrenceCountsOfType(NarrationOccurrenceType.BIOME);
				return;
			}
			if (enteringGameMode == GameModeType.MAIN_MENU)
			{
				ClearQueue();
			}
		}

		/// <summary>
		/// Each mode's own scope counters reset when that mode is left.
		/// </summary>
		public void OnGameModeExitComplete(GameModeType exitingGameMode)
		{
			if (exitingGameMode == GameModeType.COMBAT)
			{
				ClearOccurrenceCountsOfType(NarrationOccurrenceType.COMBAT);
				return;
			}
			if (exitingGameMode == GameModeType.INN)
			{
				ClearOccurrenceCountsOfType(NarrationOccurrenceType.INN);
				return;
			}
			if (exitingGameMode == GameModeType.ALTAR_OF_HOPE)
			{
				ClearOccurrenceCountsOfType(NarrationOccurrenceType.ALTAR_OF_HOPE);
			}
		}

		/// <summary>
		/// The previous profile's log is written before m_saveInst.Clear; in the other order that
		/// profile's file would be overwritten with an empty log.
		/// </summary>
		private void HandleEventCurrentProfileChanged(EventCurrentProfileChanged evt)
		{
			if (evt.IsPreviousProfileValid)
			{
				var previousProfileGuid = evt.m_PreviousProfileGuid;
				var previousProfile = ProfileBhv.Instance.GetProfileByGUID(previousProfileGuid);
				if (previousProfile != null)
				{
					SaveToJson(SaveUtils.PROFILES_SAVE_ROOT_PATH, previousProfileGuid);
				}
			}
			m_saveInst.Clear();
			SaveUtils.LoadNarrationForProfile(ProfileBhv.Instance.GetProfileByGUID(evt.m_CurrentProfileGuid));
		}

		private void HandleEventExecuteNodeCompleted(EventExecuteNodeCompleted evt)
		{
			ClearOccurrenceCountsOfType(NarrationOccurrenceType.NODE);
		}

		/// <summary>
		/// Game over ends every scope except PROFILE, so per-profile limits carry over into the
		/// next run.
		/// </summary>
		private void HandleEventGameOver(EventGameOver evt)
		{
			ClearOccurrenceCountsOfType(NarrationOccurrenceType.RUN);
			ClearOccurrenceCountsOfType(NarrationOccurrenceType.BIOME);
			ClearOccurrenceCountsOfType(NarrationOccurrenceType.NODE);
			ClearOccurrenceCountsOfType(NarrationOccurrenceType.COMBAT);
			ClearOccurrenceCountsOfType(NarrationOccurrenceType.INN);
			ClearOccurrenceCountsOfType(NarrationOccurrenceType.ALTAR_OF_HOPE);
		}

		/// <summary>
		/// Example: profile 42 gives "narration_42.json".
		/// </summary>
		public static string GetSaveFilename(uint profileGuid)
		{
			return string.Format("{0}{1}{2}", "narration_", profileGuid, ".json");
		}

		/// <summary>
		/// A missing or unparsable file leaves the current log unchanged. Only a successful parse
		/// replaces it, by clearing it and then copying in the loaded data.
		/// </summary>
		public void LoadFromJson(string loadFolder, uint profileGuid)
		{
			var filePath = loadFolder + "/" + GetSaveFilename(profileGuid);
			if (!File.Exists(filePath))
			{
				RedDebug.Log(TextBasedEditorPrefsBaseType.NARRATION_TAG, "No narration save file \"" + filePath + "\" exists.", base.gameObject);
				return;
			}
			var fileText = FileUtils.ReadAllText(filePath, true);
			var jobject = JsonSerializationUtils.TryParse(fileText, false);
			if (jobject == null)
			{
				Debug.LogError("Couldn't obtain valid JObject from narration save file \"" + filePath + "\".", base.gameObject);
				return;
			}
			var narrationSaveInstance = NarrationSaveInstance.FromJson(jobject);
			m_saveInst.Clear();
			narrationSaveInstance.CopyTo(m_saveInst);
		}

		/// <summary>
		/// Overwrites the profile's file with the whole current log.
		/// </summary>
		public void SaveToJson(string saveFolder, uint profileGuid)
		{
			var filePath = saveFolder + "/" + GetSaveFilename(profileGuid);
			var jobject = m_saveInst.ToJson() as JObject;
			FileUtils.SaveTextToFile(filePath, jobject.ToString());
		}

		/// <summary>
		/// Builds the weighted pick set for Queue and HasNarration, each entry weighted by
		/// m_chance. If any entry with all- or any-tags survives the filters, only tagged entries
		/// are returned, so tag-specific lines take priority over generic ones.
		/// </summary>
		private WeightedBag<NarrationEntryDefinition> GenerateEntryBag(NarrationEntryDefinition[] entryDefs, IReadOnlyList<string> queueTags, bool checkForQueue = true, bool checkIsPlaying = true)
		{
			var taggedBag = new WeightedBag<NarrationEntryDefinition>();
			var untaggedBag = new WeightedBag<NarrationEntryDefinition>();
			foreach (var narrationEntryDefinition in entryDefs)
			{
				// HasNarration passes false here so the line now playing is not excluded.
				if (IsPlaying && checkIsPlaying)
				{
					var currentGuid = AudioEventUtils.GetEventGuid(m_currentEventInst);
					if (narrationEntryDefinition.EventRef.Guid == currentGuid)
					{
						RedDebug.Log(TextBasedEditorPrefsBaseType.NARRATION_TAG, string.Format("Skipping {0} narration \"{1}\" already playing right now.", narrationEntryDefinition.m_type, narrationEntryDefinition.EventRef), base.gameObject);
						continue;
					}
				}
				if (IsEntryInQueue(narrationEntryDefinition) && checkForQueue)
				{
					RedDebug.Log(TextBasedEditorPrefsBaseType.NARRATION_TAG, string.Format("Skipping {0} narration \"{1}\" already in queue.", narrationEntryDefinition.m_type, narrationEntryDefinition.EventRef), base.gameObject);
				}
				else if (!IsEntryUnderOccurrenceLimits(narrationEntryDefinition))
				{
					RedDebug.Log(TextBasedEditorPrefsBaseType.NARRATION_TAG, string.Format("Skipping {0} narration \"{1}\" not under occurrence limits.", narrationEntryDefinition.m_type, narrationEntryDefinition.EventRef), base.gameObject);
				}
				else if (!narrationEntryDefinition.IsValidWithTags(queueTags))
				{
					var queueTagsText = queueTags.IsNullOrEmpty() ? "" : (string.Join(",", queueTags) ?? "");
					RedDebug.Log(TextBasedEditorPrefsBaseType.NARRATION_TAG, string.Format("Skipping {0} narration \"{1}\" since queue tags \"{2}\" make it invalid.", narrationEntryDefinition.m_type, narrationEntryDefinition.EventRef, queueTagsText), base.gameObject);
				}
				else
				{
					// Always entries, and ProfileFirst entries never yet counted in PROFILE scope,
					// may queue behind other narration. Every other entry is skipped while
					// something plays or waits in the queue.
					var guaranteeType = narrationEntryDefinition.GuaranteeType;
					if ((guaranteeType != GuaranteeType.Always && (guaranteeType != GuaranteeType.ProfileFirst || GetEntryOccurrenceCount(narrationEntryDefinition.m_id, NarrationOccurrenceType.PROFILE) != 0) && (IsPlaying || !m_queue.IsEmpty())))
					{
						RedDebug.Log(TextBasedEditorPrefsBaseType.NARRATION_TAG, string.Format("Skipping {0} narration \"{1}\" since it can't be queued while other narration is playing.", narrationEntryDefinition.m_type, narrationEntryDefinition.EventRef), base.gameObject);
					}
					else if (narrationEntryDefinition.GuaranteeType != GuaranteeType.Always && !IsEntryDoneWaitingOnTimeLimit(narrationEntryDefinition))
					{
						RedDebug.Log(TextBasedEditorPrefsBaseType.NARRATION_TAG, string.Format("Skipping {0} narration \"{1}\" since it played too recently.", narrationEntryDefinition.m_type, narrationEntryDefinition.EventRef), base.gameObject);
					}
					else
					{
						// An entry with either tag list set counts as tagged, even if it passes
						// with no queue tags.
						if (!narrationEntryDefinition.m_allTags.IsNullOrEmpty() || !narrationEntryDefinition.m_anyTags.IsNullOrEmpty())
						{
							taggedBag.AddValueWeight(narrationEntryDefinition, narrationEntryDefinition.m_chance);
						}
						else
						{
							untaggedBag.AddValueWeight(narrationEntryDefinition, narrationEntryDefinition.m_chance);
						}
					}
				}
			}
			// When no tagged entry survived, the untagged bag is used, and it may also be empty.
			if (taggedBag.GetNumberOfValues() <= 0)
			{
				return untaggedBag;
			}
			return taggedBag;
		}

		/// <summary>
		/// Gates run in this order: null type, gameplay state, type definition, type already
		/// queued, entries present, type chance roll, then the filtered bag.
		/// </summary>
		public void Queue(NarrationType narrationType, IReadOnlyList<string> queueTags = null)
		{
			if (narrationType == null)
			{
				RedDebug.LogWarning(TextBasedEditorPrefsBaseType.NARRATION_TAG, "Cannot queue null narration type.", base.gameObject);
				return;
			}
			if (!IsNarrationTypeAllowed(narrationType))
			{
				RedDebug.LogWarning(TextBasedEditorPrefsBaseType.NARRATION_TAG, string.Format("{0} narration is not allowed due to current gameplay state.", narrationType), base.gameObject);
				return;
			}
			var typeDef = LibraryNarrationType.Instance.GetLibraryElement(narrationType);
			if (typeDef == null)
			{
				RedDebug.LogWarning(TextBasedEditorPrefsBaseType.NARRATION_TAG, string.Format("No {0} {1} exists.", narrationType, "NarrationTypeDefinition"), base.gameObject);
				return;
			}
			if (IsTypeInQueue(typeDef))
			{
				RedDebug.Log(TextBasedEditorPrefsBaseType.NARRATION_TAG, string.Format("Skipping {0} narration type already in queue.", narrationType), base.gameObject);
				return;
			}
			var entriesOfType = LibraryNarrationEntry.GetEntriesOfType(narrationType);
			if (entriesOfType.IsNullOrEmpty())
			{
				RedDebug.LogWarning(TextBasedEditorPrefsBaseType.NARRATION_TAG, string.Format("No {0} {1}s exist.", narrationType, "NarrationEntryDefinition"), base.gameObject);
				return;
			}
			// The NARRATION_ALWAYS_PLAY editor pref skips the roll. Example: type m_chance 0.25
			// with a roll of 0.3 is ignored.
			if (TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.NARRATION_ALWAYS_PLAY) || RandomContainer.Range(RandomIdentifier.NARRATION, 0f, 1f) <= typeDef.m_chance)
			{
				var weightedBag = GenerateEntryBag(entriesOfType, queueTags, true, true);
				if (!weightedBag.CanGetRandomValue())
				{
					var queueTagsText = !queueTags.IsNullOrEmpty() ? ("queue tags \"" + string.Join(",", queueTags) + "\"") : "no queue tags";
					RedDebug.LogWarning(TextBasedEditorPrefsBaseType.NARRATION_TAG, string.Format("No {0} {1}s in generated bag with {2} possible entries and {3}.", new object[]
					{
						narrationType,
						"NarrationEntryDefinition",
						entriesOfType.Length,
						queueTagsText
					}), base.gameObject);
					return;
				}
				// The entry is counted when it is queued, not when it is played, so an entry later
				// cleared from the queue still uses up its occurrence limits.
				var chosenEntry = weightedBag.GetRandomValue(RandomIdentifier.NARRATION);
				LogEntryOccurrence(chosenEntry);
				m_queue.Add(chosenEntry);
				return;
			}
			else
			{
				RedDebug.LogWarning(TextBasedEditorPrefsBaseType.NARRATION_TAG, string.Format("Ignoring {0} narration due to {1} chance ({2}).", narrationType, "NarrationTypeDefinition", typeDef.m_chance), base.gameObject);
			}
		}

		/// <summary>
		/// Forces one entry to play next. It skips every filter and records no occurrence, and it
		/// replaces the pending queue and fades out current playback.
		/// </summary>
		public void QueueEntry(NarrationEntryDefinition def)
		{
			ClearQueue();
			Stop();
			m_queue.Add(def);
		}

		public void ClearQueue()
		{
			m_queue.Clear();
		}

		/// <summary>
		/// Fades the event out and clears subtitles. MonoUpdate later resets the handle once the
		/// event is no longer playing.
		/// </summary>
		public void Stop()
		{
			if (m_currentEventInst.isValid())
			{
				if (m_currentEventInst.stop(STOP_MODE.ALLOWFADEOUT) != FMOD.RESULT.OK)
				{
					var eventName = AudioEventUtils.GetEventName(m_currentEventInst);
					Debug.LogError("Couldn't stop event \"" + eventName + "\".", base.gameObject);
				}
				m_subtitleState.Clear();
			}
		}

		/// <summary>
		/// Runs the same gates as Queue except the type-already-queued check and the chance roll,
		/// and records nothing. The guarantee rule inside GenerateEntryBag can still reject entries
		/// while other narration plays or waits.
		/// </summary>
		public bool HasNarration(NarrationType narrationType, IReadOnlyList<string> queueTags = null)
		{
			if (narrationType == null)
			{
				return false;
			}
			if (!IsNarrationTypeAllowed(narrationType))
			{
				return false;
			}
			var typeDef = LibraryNarrationType.Instance.GetLibraryElement(narrationType);
			if (typeDef == null)
			{
				return false;
			}
			var entriesOfType = LibraryNarrationEntry.GetEntriesOfType(narrationType);
			if (entriesOfType.IsNullOrEmpty())
			{
				return false;
			}
			return GenerateEntryBag(entriesOfType, queueTags, false, false).CanGetRandomValue();
		}

		/// <summary>
		/// Static so the audio callback can reach it. A "Next" marker, in any letter case, advances
		/// the subtitle segment. Every marker, "Next" included, is also raised as
		/// EventNarrationMarker with the entry id.
		/// </summary>
		private static void NarrationMarkerCallback(string eventName, string entryId)
		{
			if (eventName.Equals("Next", StringComparison.OrdinalIgnoreCase))
			{
				if (!HasInstance(false))
				{
					RedDebug.LogWarning(TextBasedEditorPrefsBaseType.NARRATION_TAG, "No NarrationMgr instance for timeline marker callback \"" + eventName + "\".", null);
					return;
				}
				Instance.m_subtitleState.NextSegment();
			}
			EventNarrationMarker.Trigger(eventName, entryId);
		}

		/// <summary>
		/// An entry with a null event reference is dropped without a log. The cooldown time is
		/// recorded and a save is made only after the event instance is valid, that is, after
		/// playback has started.
		/// </summary>
		private void PlayEntry(NarrationEntryDefinition entryDef)
		{
			m_subtitleState.Clear();
			var eventRef = entryDef.EventRef;
			if (!eventRef.IsNull)
			{
				var id = entryDef.m_id;
				AudioMgr.Instance.Play(eventRef, null, ref m_currentEventInst, AudioMgr.DEFAULT_MAX_CONCURRENT, new AudioMgr.ParamData(null, null, delegate (string eventName)
				{
					NarrationMarkerCallback(eventName, id);
				}, null));
				if (!m_currentEventInst.isValid())
				{
					RedDebug.LogWarning(TextBasedEditorPrefsBaseType.NARRATION_TAG, string.Format("Couldn't play narration \"{0}\" with event \"{1}\".", id, eventRef), base.gameObject);
					return;
				}
				m_entryLastPlayedTimes[id] = DateTime.Now;
				m_subtitleState.Start(entryDef.SubtitlesLocKeyBase);
				RedDebug.Log(TextBasedEditorPrefsBaseType.NARRATION_TAG, string.Format("Playing narration \"{0}\" with event \"{1}\".", id, eventRef), base.gameObject);
				SaveUtils.SaveNarrationManager();
			}
		}

		/// <summary>
		/// Adds 1 to this entry's counter in each scope active now, creating log records as needed.
		/// Example: with PROFILE, RUN and COMBAT active, three counters rise by 1.
		/// </summary>
		private void LogEntryOccurrence(NarrationEntryDefinition entryDef)
		{
			var playedNarrations = m_saveInst.PlayedNarrations;
			if (playedNarrations == null)
			{
				RedDebug.LogWarning(TextBasedEditorPrefsBaseType.NARRATION_TAG, "Couldn't get log entries list for narration.", base.gameObject);
				return;
			}
			var activeOccurrenceScopes = NarrationUtils.GetActiveOccurrenceScopes();
			for (var i = 0; i < activeOccurrenceScopes.Length; i++)
			{
				var occurrenceType = activeOccurrenceScopes[i];
				var narrationLogEntry = playedNarrations.Find((NarrationLogEntry logEntry) => logEntry.m_entryId == entryDef.m_id);
				if (narrationLogEntry == null)
				{
					narrationLogEntry = new NarrationLogEntry(entryDef.m_id);
					playedNarrations.Add(narrationLogEntry);
				}
				var occurrences = narrationLogEntry.m_occurrences;
				var narrationOccurrenceLogEntry = occurrences.Find((NarrationOccurrenceLogEntry logEntry) => logEntry.m_occurrenceType == occurrenceType);
				if (narrationOccurrenceLogEntry == null)
				{
					narrationOccurrenceLogEntry = new NarrationOccurrenceLogEntry(occurrenceType, 0);
					occurrences.Add(narrationOccurrenceLogEntry);
				}
				narrationOccurrenceLogEntry.m_count++;
			}
		}
		/// <summary>
		/// For each logged entry, removes the first record of this scope. The entry records
		/// themselves stay, with their other scopes' counts.
		/// </summary>
		private void ClearOccurrenceCountsOfType(NarrationOccurrenceType occurrenceType)
		{
			var playedNarrations = m_saveInst.PlayedNarrations;
			if (playedNarrations.IsNullOrEmpty())
			{
				RedDebug.Log(TextBasedEditorPrefsBaseType.NARRATION_TAG, string.Format("No log entries to clear for {0} {1}.", occurrenceType, "NarrationOccurrenceType"), base.gameObject);
				return;
			}
			foreach (var narrationLogEntry in playedNarrations)
			{
				var occurrences = narrationLogEntry.m_occurrences;
				var index = occurrences.FindIndex((NarrationOccurrenceLogEntry entry) => entry.m_occurrenceType == occurrenceType);
				if (index >= 0)
				{
					occurrences.RemoveAt(index);
				}
			}
		}

		/// <summary>
		/// Starts at most one entry per frame, and only once the previous one has stopped, so
		/// queued lines never overlap.
		/// </summary>
		protected override void MonoUpdate()
		{
			base.MonoUpdate();
			if (!m_queue.IsEmpty())
			{
				if (!IsPlaying)
				{
					// A finished instance still counts as valid, so it is reset to default before
					// PlayEntry passes the field by ref to AudioMgr.
					if (m_currentEventInst.isValid())
					{
						m_currentEventInst = default(EventInstance);
					}
					PlayEntry(m_queue.PopFront());
					return;
				}
			}
			else if (!IsPlaying)
			{
				// While idle with an empty queue, the stale handle and any leftover subtitles are
				// cleared on every frame.
				if (m_currentEventInst.isValid())
				{
					m_currentEventInst = default(EventInstance);
				}
				m_subtitleState.Clear();
			}
		}
	}
}
