/*
 * Holds an actor's quirks, adds them by fixed id or from a seeded, filtered random pool, and trims
 * them to per-tag limits after each change in the instance count. Each new instance is stamped
 * with an add group, which rises once on the first Add after a node, battle or inn event, a debug
 * add, or the end of initial generation. Tag-limit trimming removes only unlocked instances from
 * earlier groups, so the newest arrivals stay.
 */
using System;
using System.Collections.Generic;
using Assets.Code.Actor.ActorContainer;
using Assets.Code.Buff;
using Assets.Code.Combat.Events;
using Assets.Code.Condition;
using Assets.Code.Data;
using Assets.Code.Events;
using Assets.Code.Game;
using Assets.Code.Game.Events;
using Assets.Code.Inn.Events;
using Assets.Code.Library;
using Assets.Code.Math;
using Randomizer = Assets.Code.Math.Randomizer;
using Assets.Code.Profile;
using Assets.Code.Quirk.Events;
using Assets.Code.Source;
using Assets.Code.UI.Events;
using Assets.Code.Utils;
using Assets.Code.Utils.Serialization;

namespace Assets.Code.Quirk {
    public class QuirkContainer : ActorContainer<QuirkInstance, QuirkDefinition> {
		/// <summary>
		/// Parent of every held quirk definition's DataContainer. It is not serialized, and it is
		/// cleared and refilled after each change in the instance count.
		/// </summary>
		[DontSerializeToJson]
		private DataContainer m_ActorData;
		public DataContainer ActorData {
			get {
				return m_ActorData;
			}
		}

		[DontSerializeToJson]
		private readonly QuirkContainerDefinition m_QuirkContainerDefinition;

		/// <summary>
		/// Set by the event handlers and GenerateInitialQuirks, and consumed by the next Add, which
		/// bumps m_AddGroup once and clears it.
		/// </summary>
		private bool m_IncrementAddGroup;
		/// <summary>
		/// Restored in OnLoadFromJson as the highest group among loaded instances, so quirks added
		/// after a load never get a lower group.
		/// </summary>
		private int m_AddGroup;

		public QuirkContainer(QuirkContainerDefinition quirkContainerDefinition) {
			m_ActorData = new DataContainer(SourceType.QUIRK);
			m_QuirkContainerDefinition = quirkContainerDefinition;
		}

		protected override void InitInternal() {
			AddEventListeners();
		}

		protected override void DestroyInternal() {
			RemoveEventListeners();
		}

		protected override void OnChangeNumberOfInstancesInternal() {
			foreach (KeyValuePair<string, int> tagLimitElement in m_QuirkContainerDefinition.TagLimits) {
				// Excess over the limit: limit 2 with 3 tagged instances gives 1.
				int numberOfExtraInstancesWithTag = GetNumberOfInstancesWithTag(tagLimitElement.Key) - tagLimitElement.Value;
				// Only tagged, unlocked instances with a group below the current one qualify, so
				// if the excess all sits in the newest group or is locked, the count stays over
				// the limit.
				if (numberOfExtraInstancesWithTag > 0) {
					//instaitnes that are a higher add group DONT get removed, only actor brand new ones from going over
					RemoveInstances(quirkInstance =>
						ListUtils.Contains(quirkInstance.Definition.Tags, tagLimitElement.Key) &&
						!quirkInstance.IsLocked() &&
						quirkInstance.GetAddGroup() < m_AddGroup,
						numberOfExtraInstancesWithTag, false, false, SourceType.QUIRK, null, 0);
				}
			}

			// Rebuilt after trimming so the merged data reflects only surviving instances; null
			// slots are skipped.
			m_ActorData.Clear();
			for (int i = 0; i < GetNumberOfInstances(); i++) {
				QuirkInstance quirkInstance = GetInstanceAtIndex(i);
				if (quirkInstance != null) {
					m_ActorData.AddChild(quirkInstance.Definition.DataContainer);
				}
			}
		}

		protected override void OnBeforeDecrementDurations() {}

		protected override void OnDecrementDuration(QuirkInstance quirkInstance) {}

		protected override void OnAfterDecrementDurations() {}

		/// <summary>
		/// Token ignores are registered even when sendEvent is false; the flag only suppresses
		/// EventQuirkAdded.
		/// </summary>
		protected override void OnAddedInstance(QuirkInstance combatContainerInstance, bool sendEvent) {
			AddPersistentTokenIgnores(combatContainerInstance.Definition.TokenIgnores);

			if (sendEvent) {
				EventQuirkAdded.Trigger(ActorInstance.m_ActorGuid, combatContainerInstance.Definition.Id, combatContainerInstance.SourceType, combatContainerInstance.SourceId, combatContainerInstance.SourceActorGuid);
			}
		}

		/// <summary>
		/// Undoes the token ignores from OnAddedInstance, then removes every buff sourced from this
		/// quirk id, sending buff events whatever sendEvent is.
		/// </summary>
		protected override void OnRemovedInstance(QuirkInstance combatContainerInstance, SourceType sourceType, string sourceId, uint sourceActorGuid, bool sendEvent) {
			RemovePersistentTokenIgnores(combatContainerInstance.Definition.TokenIgnores);

			if (sendEvent && combatContainerInstance != null) {
				EventQuirkRemoved.Trigger(m_ActorGuid, combatContainerInstance.Definition.m_Id, sourceType, sourceId, sourceActorGuid);
			}

			BuffContainer.RemoveAllInstances(buff => buff.SourceType == SourceType.QUIRK && buff.SourceId == combatContainerInstance.Definition.m_Id, sourceType, sourceId, sourceActorGuid, sendEvent: true);
		}

		protected override bool GetIsCombatSpecificInternal() {
			return false;
		}

		protected override bool GetIsBlockingValid(QuirkDefinition quirkDefinition) {
			return true;
		}

		protected override void OnLoadFromJson() {
			for (int i = 0; i < GetNumberOfInstances(); i++) {
				QuirkInstance quirkInstance = GetInstanceAtIndex(i);
				if (quirkInstance != null) {
					m_AddGroup = MathUtils.Max(quirkInstance.GetAddGroup(), m_AddGroup);
				}
			}
		}

		public void AddEventListeners() {
			EventManager.AddListener<EventReachedNode>(HandleEventReachedNode);
			EventManager.AddListener<EventBattleStateChanged>(HandleEventBattleStateChanged);
			EventManager.AddListener<EventInnStateChanged>(HandleEventInnStateChanged);
			EventManager.AddListener<EventDebugActorAddQuirk>(HandleEventDebugActorAddQuirk);
		}

		public void RemoveEventListeners() {
			EventManager.RemoveListener<EventReachedNode>(HandleEventReachedNode);
			EventManager.RemoveListener<EventBattleStateChanged>(HandleEventBattleStateChanged);
			EventManager.RemoveListener<EventInnStateChanged>(HandleEventInnStateChanged);
			EventManager.RemoveListener<EventDebugActorAddQuirk>(HandleEventDebugActorAddQuirk);
		}

		/// <summary>
		/// The four handlers only flag that the next Add starts a new group; their payloads are
		/// ignored.
		/// </summary>
		public void HandleEventReachedNode(EventReachedNode reachedNodeEvent) {
			m_IncrementAddGroup = true;
		}

		public void HandleEventBattleStateChanged(EventBattleStateChanged battleStateChangedEvent) {
			m_IncrementAddGroup = true;
		}

		public void HandleEventInnStateChanged(EventInnStateChanged innStateChangedEvent) {
			m_IncrementAddGroup = true;
		}

		public void HandleEventDebugActorAddQuirk(EventDebugActorAddQuirk debugActorAddQuirkEvent) {
			m_IncrementAddGroup = true;
		}

		/// <summary>
		/// The generation stream is seeded from the profile's stored seed for this actor, so the
		/// same seed repeats the same picks. Guaranteed ids are added first, so they count toward
		/// the tag quotas that follow.
		/// </summary>
		public void GenerateInitialQuirks() {
			ProfileSeedInstance profileSeedInstance = ProfileBhv.Instance.GetCurrentProfile().GetProfileSeedInstance(ActorInstance.ActorDataId);
			RandomContainer.SetSeed(RandomIdentifier.QUIRK_GENERATION, profileSeedInstance.GetGenerationSeed());

			foreach (KeyValuePair<string, int> idGuaranteeGenerationLimitElement in m_QuirkContainerDefinition.IdGuaranteeGenerationLimits) {
				// A guarantee holds while the generation count is at or under its limit: limit 1
				// adds the quirk at counts 0 and 1 but not 2. Ids missing from the library are
				// skipped.
				if (idGuaranteeGenerationLimitElement.Value >= profileSeedInstance.GetGenerationCount()) {
					QuirkDefinition quirkDefinition = LibraryQuirk.LibraryQuirkInstance.GetLibraryElement(idGuaranteeGenerationLimitElement.Key);
					if (quirkDefinition != null) {
						Add(quirkDefinition, SourceType.QUIRK, null, 0);
					}
				}
			}

			foreach (KeyValuePair<string, int> tagGenerationElement in m_QuirkContainerDefinition.TagGenerations) {
				// Tops each tag up to its target at any rarity: target 3 with 1 held generates 2,
				// and a gap of zero or less adds nothing.
				int numberOfInstancesToGenerate = tagGenerationElement.Value - GetNumberOfInstancesWithTag(tagGenerationElement.Key);
				if (numberOfInstancesToGenerate > 0) {
					AddRandomQuirks(null, tagGenerationElement.Key, numberOfInstancesToGenerate, SourceType.QUIRK, null, 0, RandomIdentifier.QUIRK_GENERATION);
				}
			}

			ActorInstance.SetQuirksViewed();

			// The next Add after generation opens a new group, so later quirks count as newer when
			// trimming.
			m_IncrementAddGroup = true;
		}

		/// <summary>
		/// The group bump happens before the duplicate check, so a skipped duplicate still uses it
		/// up. An id already held is never added again.
		/// </summary>
		public void Add(QuirkDefinition quirkDefinition, SourceType sourceType, string sourceId, uint sourceActorGuid) {
			if (m_IncrementAddGroup) {
				m_AddGroup++;
				m_IncrementAddGroup = false;
			}

			if (!GetHasInstanceWithId(quirkDefinition.m_Id, false, 0)) {
				Add(new QuirkInstance(quirkDefinition, ActorInstance, m_AddGroup, sourceType, sourceId, sourceActorGuid), false);
			}
		}

		/// <summary>
		/// Draws from the QUIRK_RANDOM stream rather than the seeded generation stream.
		/// </summary>
		public void AddRandomQuirks(string rarity, string tag, int amount, SourceType sourceType, string sourceId, uint sourceActorGuid) {
			AddRandomQuirks(rarity, tag, amount, sourceType, sourceId, sourceActorGuid, RandomIdentifier.QUIRK_RANDOM);
		}
        
		public void AddRandomQuirks(string rarity, string tag, int amount, SourceType sourceType, string sourceId, uint sourceActorGuid, IRandomIdentifierContainer identifierContainer) {
			Randomizer.Bag<QuirkDefinition> quirkBag = GetQuirksBag(rarity, tag);

			// Fewer than amount quirks are added when the bag has nothing left or a drawn quirk is
			// already held.
			for (int i = 0; i < amount; i++) {
				if (quirkBag.CanGetRandomValue()) {
					QuirkDefinition quirkToAdd = quirkBag.GetRandomValue(identifierContainer);
					Add(quirkToAdd, sourceType, sourceId, sourceActorGuid);
				}
			}
		}

		/// <summary>
		/// A definition qualifies if it matches the rarity (any when null or empty), has the tag,
		/// isn't in the invalid list or already held, fits the actor's buff, effect and act-out
		/// data, and passes its any and all generation conditions. The chained ifs skip later
		/// checks once one fails.
		/// </summary>
		public Randomizer.Bag<QuirkDefinition> GetQuirksBag(string rarity, string tag) {
			return new Randomizer.Bag<QuirkDefinition>(LibraryQuirk.LibraryQuirkInstance.GetLibraryElements(quirkDefinition => {
				bool returnValue = true;
				if (returnValue && !StringUtils.IsNullOrEmpty(rarity)) {
					returnValue &= quirkDefinition.m_Rarity == rarity;
				}
				if (returnValue) {
					returnValue &= ListUtils.Contains(quirkDefinition.Tags, tag);
				}
				if (returnValue) {
					returnValue &= !ListUtils.Contains(m_QuirkContainerDefinition.InvalidQuirks, quirkDefinition);
				}
				if (returnValue) {
					returnValue &= !GetHasInstanceWithId(quirkDefinition.m_Id, false, 0);
				}
				if (returnValue) {
					returnValue &= ActorInstance.GetIsDataExternalBuffsValid(quirkDefinition.DataExternalBuffs);
					returnValue &= ActorInstance.GetIsActorDataEffectsValid(quirkDefinition.ActorDataEffects);
					returnValue &= ActorInstance.GetIsActorDataActOutValid(quirkDefinition.ActorDataActOut);
				}
				if (returnValue) {
					ConditionCalculation.Input conditionInput = new ConditionCalculation.Input(ActorInstance);
					returnValue &= ConditionCalculation.IsAnyConditionsMet(quirkDefinition.GenerationAnyConditions, conditionInput);
					returnValue &= ConditionCalculation.IsAllConditionsMet(quirkDefinition.GenerationAllConditions, conditionInput);
				}
				return returnValue;
			}));
		}

		/// <summary>
		/// True when any held quirk has the tag that QuirkDefinition.IsDisease also checks.
		/// </summary>
		public bool HasDisease() {
			int numberOfInstances = GetNumberOfInstances();
			for (int i = 0; i < numberOfInstances; i++) {
				if (ListUtils.Contains(GetInstanceAtIndex(i).Definition.Tags, "disease")) {
					return true;
				}
			}
			return false;
		}
	}
}
