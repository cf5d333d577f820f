/*
 * Tracks an actor's item, skill and tag use, checks whether items, skills, skill attributes or
 * targets are blocked, and picks which act-outs to queue for an event. Item and skill histories
 * are appended elsewhere or by RecordSkillUseHistory and read back by the limit and count queries
 * until the clear methods empty them. Block checks look at the actor class's block definition and
 * then at every container in m_Containers, which the duration, cleanup and locked-team-position
 * methods also change. Queuing has two steps: the public-facing overload chooses actor roles
 * (self, performer, target, party), and the role overload gathers this actor's act-out data and
 * sends each matching act-out to the run's ActOutManager.
 */
namespace Assets.Code.Actor
{
	public partial class ActorInstance : Assets.Code.Library.ILibraryElement<uint>, Assets.Code.Actor.IReadOnlyActorInstance
	{
		/// <summary>
		/// Returns true unless a positive per-item or per-tag limit has been reached; a limit of
		/// zero or less is not checked, and a null definition is always under limit. Example:
		/// m_useLimit 2 with history [a, b, a] gives a count of 2, and 2 &lt; 2 fails, so the item
		/// is over its limit.
		/// </summary>
		public bool GetIsItemUnderUseLimit(Assets.Code.Item.ItemDefinition itemDefinition)
		{
			bool isUnderLimit = true;
			if (itemDefinition != null)
			{
				if (itemDefinition.m_useLimit > 0)
				{
					int useCount = 0;
					foreach (string usedItemId in m_ItemUseHistory)
					{
						if (usedItemId == itemDefinition.m_id)
						{
							useCount++;
						}
					}
					isUnderLimit &= useCount < itemDefinition.m_useLimit;
				}
				// The tag count adds one for every pair of a history entry and an item tag that
				// are equal. Example: item tags [fire, heal] and tag history [fire, fire, heal]
				// give 3, so a tag limit of 3 blocks the item.
				if (itemDefinition.m_useTagLimit > 0)
				{
					int tagUseCount = 0;
					foreach (string usedTag in m_ItemTagUseHistory)
					{
						foreach (string itemTag in itemDefinition.m_tags)
						{
							if (usedTag == itemTag)
							{
								tagUseCount++;
							}
						}
					}
					isUnderLimit &= tagUseCount < itemDefinition.m_useTagLimit;
				}
			}
			return isUnderLimit;
		}

		/// <summary>
		/// Feeds both histories read by GetIsItemUnderUseLimit: the id once, and every tag of the
		/// item, so one use of an item with two tags adds two tag entries.
		/// </summary>
		public void RecordSkillUseHistory(Assets.Code.Item.ItemDefinition itemDefinition)
		{
			if (itemDefinition != null)
			{
				m_ItemUseHistory.Add(itemDefinition.m_id);
				foreach (string itemTag in itemDefinition.m_tags)
				{
					m_ItemTagUseHistory.Add(itemTag);
				}
			}
		}

		/// <summary>
		/// Scans each container instance's definition in order and stops at the first block
		/// definition that lists the item id. The out value is overwritten for every definition it
		/// checks, so after a false result it can still hold the last block definition seen rather
		/// than null.
		/// </summary>
		public bool GetIsItemBlocked(Assets.Code.Item.ItemDefinition itemDefinition, out Assets.Code.Item.ItemBlockDefinition itemBlockDefinition)
		{
			bool isBlocked = false;
			itemBlockDefinition = null;
			foreach (Assets.Code.Actor.ActorContainer.IActorContainer container in m_Containers)
			{
				for (int i = 0; i < container.GetNumberOfInstances(); i++)
				{
					Assets.Code.Actor.ActorContainer.IActorContainerDefinition containerDefinition = container.GetActorContainerDefinitionAtIndex(i);
					if (containerDefinition != null)
					{
						itemBlockDefinition = containerDefinition.ItemBlockDefinition;
						if (itemBlockDefinition != null)
						{
							// Reads itemDefinition.m_id with no null check, so callers must pass a
							// definition.
							isBlocked = itemBlockDefinition.m_ItemIds.Contains(itemDefinition.m_id);
						}
					}
					if (isBlocked)
					{
						break;
					}
				}
				if (isBlocked)
				{
					break;
				}
			}
			return isBlocked;
		}

		private void ClearItemHistories()
		{
			m_ItemUseHistory.Clear();
			m_ItemTagUseHistory.Clear();
		}

		/// <summary>
		/// Shared by the skill and attribute block checks: the class's own SkillBlockDefinition is
		/// tested first and the containers after it, and the first match ends the search.
		/// </summary>
		private bool GetIsBlocked(System.Predicate<Assets.Code.Skill.SkillBlockDefinition> isBlockedPredicate)
		{
			if (m_ActorDataClass != null && m_ActorDataClass.SkillBlockDefinition != null && isBlockedPredicate(m_ActorDataClass.SkillBlockDefinition))
			{
				return true;
			}
			foreach (Assets.Code.Actor.ActorContainer.IActorContainer container in m_Containers)
			{
				if (container.GetIsBlocked(isBlockedPredicate))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Ids in m_ActOutBlockedSkillIds block a skill outright; otherwise the skill is blocked
		/// when any of its tags is in the block definition's performer list (when this actor uses
		/// it) or its target list (when it is used on this actor). A null skill is never blocked.
		/// </summary>
		public bool GetIsSkillBlocked(ActorDataSkill actorDataSkill, bool isPerformer)
		{
			if (actorDataSkill != null)
			{
				if (m_ActOutBlockedSkillIds.Contains(actorDataSkill.Id))
				{
					return true;
				}
				return GetIsBlocked(skillBlockDefinition =>
				{
					System.Collections.Generic.IReadOnlyList<string> blockedTags = isPerformer ? skillBlockDefinition.PerformerSkillTags : skillBlockDefinition.TargetSkillTags;
					return Assets.Code.Utils.ListUtils.ContainsAny(actorDataSkill.m_Tags, blockedTags);
				});
			}
			return false;
		}

		public bool GetIsSkillAttributeContainerBlocked(Assets.Code.Skill.ISkillAttributeContainer skillAttributeContainer)
		{
			// A null container is never blocked, and the predicate is not evaluated for it.
			return skillAttributeContainer != null && GetIsBlocked(skillBlockDefinition => skillBlockDefinition.GetDoesBlockEffectSkillAttributeContainer(skillAttributeContainer));
		}

		public bool GetIsSkillAttributeBlocked(Assets.Code.Skill.SkillAttributeType skillAttributeType)
		{
			return GetIsBlocked(skillBlockDefinition => skillBlockDefinition.GetDoesBlockEffectSkillAttributeType(skillAttributeType));
		}

		public bool GetIsTargetBlocked(uint targetActorGuid)
		{
			return m_ActOutBlockedTargetActorGuids.Contains(targetActorGuid);
		}

		/// <summary>
		/// Containers marked combat-specific lose every instance; the others lose only the
		/// instances whose duration type has m_CleanupAtCombatEnd set, and instances with no
		/// duration type stay.
		/// </summary>
		private void ClearAllCombatSpecificContainers()
		{
			bool CleanUpAtCombatEnd(Assets.Code.Actor.ActorContainer.IActorContainerInstance actorContainerInstance)
			{
				bool cleanUp = false;
				if (actorContainerInstance.ActorContainerDefinition.DurationType != null)
				{
					cleanUp = actorContainerInstance.ActorContainerDefinition.DurationType.m_CleanupAtCombatEnd;
				}
				return cleanUp;
			}

			foreach (Assets.Code.Actor.ActorContainer.IActorContainer container in m_Containers)
			{
				if (container.GetIsCombatSpecific())
				{
					container.RemoveAllInstances(Assets.Code.Source.SourceType.COMBAT, null, 0u, true);
				}
				else
				{
					container.RemoveAllInstances(CleanUpAtCombatEnd, Assets.Code.Source.SourceType.COMBAT, null, 0u, true);
				}
			}
		}

		/// <summary>
		/// Advances every duration-based holder by one step of the given type: containers, the
		/// three inventories and any skill cooldown whose duration type matches.
		/// </summary>
		private void UpdateDuration(Assets.Code.Duration.DurationType durationType)
		{
			for (int i = 0; i < m_Containers.Count; i++)
			{
				m_Containers[i].UpdateDuration(durationType);
			}
			m_TrinketInventory.UpdateDuration(durationType);
			m_CombatSkillInventory.UpdateDuration(durationType);
			m_MemoryInventory.UpdateDuration(durationType);
			bool hasFinishedCooldown = false;
			foreach (Assets.Code.Skill.SkillCooldownInstance skillCooldown in m_SkillCooldowns)
			{
				if (skillCooldown.m_CooldownDurationType == durationType)
				{
					skillCooldown.DecrementCooldownDuration();
					if (!skillCooldown.GetIsCoolingDown())
					{
						hasFinishedCooldown = true;
					}
				}
			}
			// RemoveAll runs only if at least one cooldown finished during this step, and then it
			// drops every cooldown that is no longer cooling down.
			if (hasFinishedCooldown)
			{
				m_SkillCooldowns.RemoveAll(skillCooldown => !skillCooldown.GetIsCoolingDown());
			}
		}

		/// <summary>
		/// Stats are refreshed only once the actor class is set, so container changes made before
		/// that cause no recalculation.
		/// </summary>
		public void OnActorContainerChange()
		{
			if (m_IsActorClassSet)
			{
				RefreshStats();
			}
		}

		/// <summary>
		/// Gathers the locked-team-position instances from all containers into a new list, which is
		/// empty when none exist.
		/// </summary>
		public System.Collections.Generic.IReadOnlyList<Assets.Code.Actor.ActorContainer.IActorContainerInstance> GetLockedTeamPositionActorContainerInstances()
		{
			bool LockedTeamPositionPredicate(Assets.Code.Actor.ActorContainer.IActorContainerInstance actorContainerInstance)
			{
				return actorContainerInstance.IsLockedTeamPosition;
			}

			System.Collections.Generic.List<Assets.Code.Actor.ActorContainer.IActorContainerInstance> lockedInstances = new System.Collections.Generic.List<Assets.Code.Actor.ActorContainer.IActorContainerInstance>();
			foreach (Assets.Code.Actor.ActorContainer.IActorContainer container in m_Containers)
			{
				System.Collections.Generic.IReadOnlyList<Assets.Code.Actor.ActorContainer.IActorContainerInstance> containerInstances = container.GetActorContainerInstances(LockedTeamPositionPredicate);
				if (!Assets.Code.Utils.ListUtils.IsEmpty(containerInstances))
				{
					lockedInstances.AddRange(containerInstances);
				}
			}
			return lockedInstances;
		}

		public void RemoveLockedTeamPositionActorContainerInstances(bool isTransfer)
		{
			bool LockedTeamPositionPredicate(Assets.Code.Actor.ActorContainer.IActorContainerInstance actorContainerInstance)
			{
				return actorContainerInstance.IsLockedTeamPosition;
			}

			// The source type tells whether the removal is a transfer of the locked position or a
			// combat removal.
			Assets.Code.Source.SourceType sourceType = isTransfer ? Assets.Code.Source.SourceType.LOCKED_TEAM_POSITION_TRANSFER : Assets.Code.Source.SourceType.COMBAT;
			foreach (Assets.Code.Actor.ActorContainer.IActorContainer container in m_Containers)
			{
				container.RemoveAllInstances(LockedTeamPositionPredicate, sourceType, null, 0u, true);
			}
		}

		/// <summary>
		/// The instance is given its source and added to each container whose definition type
		/// equals the instance's; if no container matches, nothing is added.
		/// </summary>
		public void AddActorContainerInstance(Assets.Code.Actor.ActorContainer.IActorContainerInstance actorContainerInstance, bool isLockedTeamPosition, Assets.Code.Source.SourceType sourceType, string sourceId, bool sendEvent = true)
		{
			foreach (Assets.Code.Actor.ActorContainer.IActorContainer container in m_Containers)
			{
				if (container.GetActorContainerDefinitionType() == actorContainerInstance.ActorContainerDefinitionType)
				{
					actorContainerInstance.SetSource(sourceType, sourceId);
					container.Add(actorContainerInstance, isLockedTeamPosition, sendEvent);
				}
			}
		}

		/// <summary>
		/// Requires both the class's act-out flag and current party membership; with no class the
		/// result is false.
		/// </summary>
		public bool GetIsActOutValid()
		{
			bool isValid = false;
			if (ActorDataClass != null)
			{
				isValid = ActorDataClass.m_IsActoutValid;
			}
			isValid &= Assets.Code.Utils.SingletonMonoBehaviour<Assets.Code.Campaign.CampaignBhv>.Instance.Roster.GetIsActorInParty(m_ActorGuid);
			return isValid;
		}

		/// <summary>
		/// Skill act-outs queue once as SELF when performer and target are the same actor,
		/// otherwise once for the performer and once for the target, each with its own role and
		/// queued actor. Other act-out types queue once for the target, using role SELF only when
		/// this actor is both performer and target, and PERFORMER otherwise.
		/// </summary>
		private void QueueActouts(Assets.Code.ActOut.ActOutType actOutType, uint performerActorGuid, uint targetActorGuid, Assets.Code.ActOut.ActOutSkillParameters skillParameters, Assets.Code.ActOut.ActOutStoryParameters storyParameters, Assets.Code.ActOut.ActOutRestItemParameters restItemParamaters)
		{
			if (actOutType.m_ActOutDataType == Assets.Code.ActOut.ActOutDataType.SKILL)
			{
				if (performerActorGuid == targetActorGuid)
				{
					QueueActouts(actOutType, Assets.Code.ActOut.ActOutActorType.SELF, performerActorGuid, performerActorGuid, performerActorGuid, skillParameters, null, null);
					return;
				}
				QueueActouts(actOutType, Assets.Code.ActOut.ActOutActorType.PERFORMER, performerActorGuid, performerActorGuid, targetActorGuid, skillParameters, null, null);
				QueueActouts(actOutType, Assets.Code.ActOut.ActOutActorType.TARGET, targetActorGuid, performerActorGuid, targetActorGuid, skillParameters, null, null);
				return;
			}

			// All three guids must match this actor for the self case, so a self-targeted event
			// passed to another actor's instance is queued as PERFORMER.
			bool isSelf = performerActorGuid == targetActorGuid && m_ActorGuid == performerActorGuid && m_ActorGuid == targetActorGuid;
			Assets.Code.ActOut.ActOutActorType actorType = isSelf ? Assets.Code.ActOut.ActOutActorType.SELF : Assets.Code.ActOut.ActOutActorType.PERFORMER;
			QueueActouts(actOutType, actorType, targetActorGuid, performerActorGuid, targetActorGuid, null, storyParameters, restItemParamaters);
			// In the self case one random other party member also gets a PARTY-role act-out, drawn
			// with the ACT_OUT random stream; no such act-out is queued when the party has no one
			// else.
			if (isSelf)
			{
				System.Collections.Generic.IReadOnlyList<uint> partyActorGuids = Assets.Code.Utils.SingletonMonoBehaviour<Assets.Code.Campaign.CampaignBhv>.Instance.Roster.GetActorGuids(Assets.Code.Campaign.RosterStatusType.PARTY);
				System.Collections.Generic.List<uint> otherPartyActorGuids = new System.Collections.Generic.List<uint>();
				foreach (uint partyActorGuid in partyActorGuids)
				{
					if (partyActorGuid != performerActorGuid && partyActorGuid != targetActorGuid)
					{
						otherPartyActorGuids.Add(partyActorGuid);
					}
				}
				if (otherPartyActorGuids.Count > 0)
				{
					uint partyActorGuid = Assets.Code.Utils.ListUtils.GetRandomValue(otherPartyActorGuids, Assets.Code.Game.RandomIdentifier.ACT_OUT);
					QueueActouts(actOutType, Assets.Code.ActOut.ActOutActorType.PARTY, partyActorGuid, performerActorGuid, partyActorGuid, null, null, null);
				}
			}
		}

		/// <summary>
		/// The queued performer is always this actor and the queued target is actoutActorGuid;
		/// performerActorGuid and targetActorGuid describe the original event and are used only in
		/// the skill checks.
		/// </summary>
		private void QueueActouts(Assets.Code.ActOut.ActOutType actOutType, Assets.Code.ActOut.ActOutActorType actOutActorType, uint actoutActorGuid, uint performerActorGuid, uint targetActorGuid, Assets.Code.ActOut.ActOutSkillParameters skillParameters, Assets.Code.ActOut.ActOutStoryParameters storyParameters, Assets.Code.ActOut.ActOutRestItemParameters restItemParamaters)
		{
			uint actOutQueuePerformerActorGuid = m_ActorGuid;
			uint actOutQueueTargetActorGuid = actoutActorGuid;
			ActorInstance actOutPerformerActorInstance = Assets.Code.Utils.SingletonMonoBehaviour<Assets.Code.Library.Library<uint, ActorInstance>>.Instance.GetLibraryElement(actOutQueuePerformerActorGuid);
			ActorInstance actOutTargetActorInstance = Assets.Code.Utils.SingletonMonoBehaviour<Assets.Code.Library.Library<uint, ActorInstance>>.Instance.GetLibraryElement(actOutQueueTargetActorGuid);
			Assets.Code.ActOut.ActorDataActOut actorDataActOut = new Assets.Code.ActOut.ActorDataActOut();
			// Sums this actor's act-out data, keeping only entries that pass the filter below,
			// into a single ActorDataActOut whose SourceActOuts are then checked one by one.
			m_ActorData.GetDataContainerSum(ref actorDataActOut, null, actorData =>
			{
				bool isIncluded = false;
				Assets.Code.ActOut.ActorDataActOut actOutData = (Assets.Code.ActOut.ActorDataActOut)actorData;
				bool isRelationshipValid = true;
				// Relationship-sourced act-outs count only while each queued actor found in the
				// library is still in a valid relationship; an actor not found is not checked.
				if (actOutData.GetSourceType() == Assets.Code.Source.SourceType.RELATIONSHIP)
				{
					if (actOutPerformerActorInstance != null)
					{
						isRelationshipValid &= actOutPerformerActorInstance.GetIsInValidRelationship();
					}
					if (actOutTargetActorInstance != null)
					{
						isRelationshipValid &= actOutTargetActorInstance.GetIsInValidRelationship();
					}
				}
				if (isRelationshipValid)
				{
					// Data without a valid target guid applies to any target; data bound to a
					// target guid applies only when that guid is the queued target.
					if (!Assets.Code.Utils.ActorUtils.IsValid(actOutData.m_TargetActorGuid))
					{
						isIncluded = true;
					}
					else
					{
						isIncluded = actOutQueueTargetActorGuid == actOutData.m_TargetActorGuid;
					}
				}
				return isIncluded;
			});

			if (actorDataActOut != null)
			{
				// A non-empty test id from the editor prefs limits queuing to the act-out with
				// that id, and logs an error when that act-out has a chance of zero.
				string testActOutId = Assets.Code.Utils.TextBasedEditorPrefs.GetString(Assets.Code.Utils.TextBasedEditorPrefsBaseType.AFFINITY_TEST_ACT_OUT);
				foreach (Assets.Code.Source.SourceDefinition<Assets.Code.ActOut.ActOutDefinition> sourceActOut in actorDataActOut.SourceActOuts)
				{
					bool isValid = sourceActOut.Definition.m_Type == actOutType && sourceActOut.Definition.m_ActorType == actOutActorType;
					if (!isValid)
					{
						continue;
					}
					if (testActOutId.Length > 0)
					{
						isValid &= sourceActOut.Definition.m_Id == testActOutId;
						if (isValid && !Assets.Code.Math.MathUtils.IsAboveZero(sourceActOut.Definition.m_Chance, Assets.Code.Math.MathUtils.EPSILON))
						{
							UnityEngine.Debug.LogErrorFormat("ActOut: Test act out {0} is being tested but it has 0 chance, is this cut? or wip?", testActOutId);
						}
					}
					if (!isValid)
					{
						continue;
					}

					// Type and role were already matched above, so the branches below replace
					// isValid with the checks for each data type.
					if (sourceActOut.Definition.m_Type.m_ActOutDataType == Assets.Code.ActOut.ActOutDataType.SKILL)
					{
						if (skillParameters != null)
						{
							isValid = skillParameters.m_ActorDataSkill.m_ValidActOutTypes.Contains(sourceActOut.Definition.m_Type);
							if (isValid)
							{
								isValid &= sourceActOut.Definition.m_IsFriendly == skillParameters.m_ActorDataSkill.m_IsFriendly;
								// An act-out marked hit needs the skill to have hit; one marked
								// miss (and not hit) needs it to have missed; one with neither
								// flag accepts both.
								if (sourceActOut.Definition.m_IsHit)
								{
									isValid &= sourceActOut.Definition.m_IsHit == skillParameters.m_IsHit;
								}
								else if (sourceActOut.Definition.m_IsMiss)
								{
									isValid &= sourceActOut.Definition.m_IsMiss != skillParameters.m_IsHit;
								}
								if (skillParameters.m_IsMultiHit)
								{
									isValid &= sourceActOut.Definition.m_IsMultihitValid;
								}
								if (skillParameters.m_IsGuarding)
								{
									isValid &= sourceActOut.Definition.m_IsGuardingValid;
								}
								// For an event between two actors, an act-out's m_IsParticipating
								// must equal whether this actor is the skill's performer or
								// target. Example: this actor is the performer of a skill used on
								// another actor, so only participating act-outs pass, and they
								// also need the queued target to differ from this actor.
								if (performerActorGuid != targetActorGuid)
								{
									bool isPerformer = actOutQueuePerformerActorGuid == performerActorGuid;
									bool isTarget = actOutQueuePerformerActorGuid == targetActorGuid;
									bool isParticipating = isPerformer | isTarget;
									isValid &= sourceActOut.Definition.m_IsParticipating == isParticipating;
									if (sourceActOut.Definition.m_IsParticipating)
									{
										isValid &= actOutQueuePerformerActorGuid != actOutQueueTargetActorGuid;
									}
								}
							}
						}
						else
						{
							UnityEngine.Debug.LogErrorFormat("ActOut: Trying to queue skill act out {0} but have not provided ActOutSkillParameters", sourceActOut.Definition.m_Type.GetName());
							isValid = false;
						}
					}
					else if (sourceActOut.Definition.m_Type.m_ActOutDataType == Assets.Code.ActOut.ActOutDataType.STORY_CHOICE)
					{
						if (storyParameters != null)
						{
							// Story and rest-item act-outs need at least one tag shared with the
							// given parameters; null or empty parameter tags reject them.
							if (storyParameters.m_Tags != null && storyParameters.m_Tags.Count > 0)
							{
								isValid = Assets.Code.Utils.ListUtils.ContainsAny(sourceActOut.Definition.m_StoryTags, storyParameters.m_Tags);
							}
							else
							{
								isValid = false;
							}
						}
						else
						{
							UnityEngine.Debug.LogErrorFormat("ActOut: Trying to queue story act out {0} but have not provided ActOutStoryParameters", sourceActOut.Definition.m_Type.GetName());
							isValid = false;
						}
					}
					else if (sourceActOut.Definition.m_Type.m_ActOutDataType == Assets.Code.ActOut.ActOutDataType.REST_ITEM)
					{
						if (restItemParamaters != null)
						{
							if (restItemParamaters.m_Tags != null && restItemParamaters.m_Tags.Count > 0)
							{
								isValid = Assets.Code.Utils.ListUtils.ContainsAny(sourceActOut.Definition.m_RestItemTags, restItemParamaters.m_Tags);
							}
							else
							{
								isValid = false;
							}
						}
						else
						{
							UnityEngine.Debug.LogErrorFormat("ActOut: Trying to queue rest item act out {0} but have not provided ActOutRestItemParameters", sourceActOut.Definition.m_Type.GetName());
							isValid = false;
						}
					}
					else
					{
						isValid = true;
					}

					if (isValid)
					{
						Assets.Code.Utils.SingletonMonoBehaviour<Assets.Code.Run.RunBhv>.Instance.ActOutManager.QueueActOut(actOutQueuePerformerActorGuid, actOutQueueTargetActorGuid, sourceActOut);
					}
				}
			}
		}

		public void ClearActOutSelectedSkillId()
		{
			m_ActOutSelectedSkillId = null;
		}

		/// <summary>
		/// Returns the blocked rest-item act-out whose tags share any tag with itemTags; when
		/// several match, the last one in m_ActOutBlockedRestItems wins, and null or no match
		/// returns null.
		/// </summary>
		public Assets.Code.Source.SourceDefinition<Assets.Code.ActOut.ActOutDefinition> GetRestItemBlockedSourceActOut(System.Collections.Generic.IReadOnlyList<string> itemTags)
		{
			Assets.Code.Source.SourceDefinition<Assets.Code.ActOut.ActOutDefinition> blockedSourceActOut = null;
			if (itemTags != null)
			{
				foreach (Assets.Code.Source.SourceDefinition<Assets.Code.ActOut.ActOutDefinition> sourceActOut in m_ActOutBlockedRestItems)
				{
					if (Assets.Code.Utils.ListUtils.ContainsAny(sourceActOut.Definition.m_RestItemTags, itemTags))
					{
						blockedSourceActOut = sourceActOut;
					}
				}
			}
			return blockedSourceActOut;
		}

		/// <summary>
		/// Valid only when the affinity manager reports at least one relationship for this actor
		/// and the actor is not at maximum stress.
		/// </summary>
		public bool GetIsInValidRelationship()
		{
			bool isInValidRelationship = false;
			if (Assets.Code.Utils.SingletonMonoBehaviour<Assets.Code.Run.RunBhv>.Instance.AffinityManager.GetNummberOfRelationshipsForActor(m_ActorGuid) > 0)
			{
				isInValidRelationship = !IsAtStressMax;
			}
			return isInValidRelationship;
		}

		/// <summary>
		/// An AI runner is created only when the resource has an AI graph; otherwise any existing
		/// runner is replaced with null.
		/// </summary>
		private void SetAi(ResourceActor actorResource)
		{
			if (actorResource.m_AiGraph != null)
			{
				m_AiRunner = new Assets.Code.AI.AiRunner(m_ActorGuid);
				m_AiRunner.SetAi(actorResource.m_AiGraph);
				return;
			}
			m_AiRunner = null;
		}

		/// <summary>
		/// With no controller the actor counts as ready, and its next automated turn as neither a
		/// crit nor a miss.
		/// </summary>
		public bool IsReadyToEndAutomatedTestTurn()
		{
			return m_ActorController == null || m_ActorController.IsReadyToCompleteAutomatedTurn();
		}

		public bool IsNextAutomatedTurnCrit()
		{
			return m_ActorController != null && m_ActorController.NextAutomatedTurnIsCrit();
		}

		public bool IsNextAutomatedTurnMiss()
		{
			return m_ActorController != null && m_ActorController.NextAutomatedTurnIsMiss();
		}

		public void SetToDestroyInAutomatedTest()
		{
			m_DestroyInAutomatedTest = true;
		}

		/// <summary>
		/// Counts every occurrence of the id in the use history; an unknown id gives 0.
		/// </summary>
		public int GetSkillUseCount(string skillId)
		{
			int useCount = 0;
			foreach (string usedSkillId in m_SkillUseHistory)
			{
				if (usedSkillId == skillId)
				{
					useCount++;
				}
			}
			return useCount;
		}

		/// <summary>
		/// Only the newest entry is compared; an empty history gives false.
		/// </summary>
		public bool GetWasLastSkillUsed(string skillId)
		{
			bool wasLastUsed = false;
			if (m_SkillUseHistory.Count > 0)
			{
				wasLastUsed = Assets.Code.Utils.ListUtils.Last(m_SkillUseHistory) == skillId;
			}
			return wasLastUsed;
		}

		public int GetSkillReceivedCount(string skillId)
		{
			int receivedCount = 0;
			foreach (string receivedSkillId in m_SkillReceivedHistory)
			{
				if (receivedSkillId == skillId)
				{
					receivedCount++;
				}
			}
			return receivedCount;
		}

		public bool GetWasLastSkillReceived(string skillId)
		{
			bool wasLastReceived = false;
			if (m_SkillReceivedHistory.Count > 0)
			{
				wasLastReceived = Assets.Code.Utils.ListUtils.Last(m_SkillReceivedHistory) == skillId;
			}
			return wasLastReceived;
		}

		private void ClearSkillHistories()
		{
			m_SkillUseHistory.Clear();
			m_SkillReceivedHistory.Clear();
		}

		/// <summary>
		/// With a class the tags are filtered through GetContainsRank; without one a new empty list
		/// is returned.
		/// </summary>
		public System.Collections.Generic.IReadOnlyList<string> GetActiveTags()
		{
			System.Collections.Generic.IReadOnlyList<string> activeTags;
			if (m_ActorDataClass != null)
			{
				activeTags = m_ActorDataClass.GetTags(GetContainsRank);
			}
			else
			{
				activeTags = new System.Collections.Generic.List<string>();
			}
			return activeTags;
		}

		public bool ContainsTag(string tag)
		{
			bool containsTag = false;
			if (m_ActorDataClass != null)
			{
				containsTag = m_ActorDataClass.ContainsTag(tag);
			}
			return containsTag;
		}

		public void OnBetweenNodes(float betweenNodesNumberOfDeltas)
		{
			// Heal scales with the number of deltas, the clamped heal-percent stat and maximum
			// health. Example: 2 deltas, 0.05 percent and HpMax 40 heal 4.
			float healAmount = betweenNodesNumberOfDeltas * GetClampedStatValue(ActorStatType.HEALTH_HEAL_PERCENT_BETWEEN_NODES) * HpMax;
			ApplyHealthHeal(healAmount, false, Assets.Code.Source.SourceType.DRIVING, false);
		}

		/// <summary>
		/// Only DOT_TAG_TOTAL_HEALTH_DAMAGE_OVER_TIME is handled: it sums the expected remaining
		/// damage of every damage-over-time instance tagged with actorValueString. Other types log
		/// an error and return 0.
		/// </summary>
		public float GetAdditionalDamageValue(AdditionalDamageValueType additionalDamageValueType, string actorValueString)
		{
			float additionalDamage = 0f;
			if (additionalDamageValueType == AdditionalDamageValueType.DOT_TAG_TOTAL_HEALTH_DAMAGE_OVER_TIME)
			{
				int numberOfInstances = DotContainer.GetNumberOfInstances();
				for (int i = 0; i < numberOfInstances; i++)
				{
					Assets.Code.Dot.DotInstance dotInstance = DotContainer.GetInstanceAtIndex(i);
					if (Assets.Code.Utils.ListUtils.Contains(dotInstance.Definition.Tags, actorValueString))
					{
						foreach (Assets.Code.Effect.EffectDefinition effectDefinition in dotInstance.Definition.m_Effects)
						{
							// Example: effect damage 3, value change 1, multiplier 1.5 and
							// duration amount 2 add (3 + 1) * 1.5 * 2 = 12.
							additionalDamage += (effectDefinition.m_HealthDamageAmount + dotInstance.m_EffectValueChange) * dotInstance.m_EffectValueMultiplier * dotInstance.GetDurationAmount();
						}
					}
				}
			}
			else
			{
				UnityEngine.Debug.LogErrorFormat("Actor: Additional Damage Value Type {0} unhandled", additionalDamageValueType);
			}
			return additionalDamage;
		}

		/// <summary>
		/// Acts only when this actor is one of the connected actors and an id is given. For each
		/// other connected actor it removes act-out data targeting that actor and the
		/// relationship's skill modifier for it, then removes the relationship's shared buff and
		/// effect data.
		/// </summary>
		private void RemoveRelationshipActorData(System.Collections.Generic.IReadOnlyList<uint> connectionActorGuids, string relationshipId)
		{
			if (Assets.Code.Utils.ListUtils.Contains(connectionActorGuids, m_ActorGuid) && relationshipId != null)
			{
				Assets.Code.Affinity.AffinityRelationshipDefinition relationshipDefinition = Assets.Code.Utils.SingletonMonoBehaviour<Assets.Code.Library.Library<string, Assets.Code.Affinity.AffinityRelationshipDefinition>>.Instance.GetLibraryElement(relationshipId);
				if (relationshipDefinition.ActorDataActOut != null)
				{
					foreach (uint connectionActorGuid in connectionActorGuids)
					{
						if (connectionActorGuid != m_ActorGuid)
						{
							m_RelationshipActorData.RemoveChildren(actorDataContainer =>
							{
								bool isMatch = false;
								if (actorDataContainer is Assets.Code.ActOut.ActorDataActOut actorDataActOut)
								{
									isMatch = actorDataActOut.m_TargetActorGuid == connectionActorGuid;
								}
								return isMatch;
							});
							RemoveSkillModifier(Assets.Code.Source.SourceType.RELATIONSHIP, relationshipDefinition.m_Id, connectionActorGuid);
						}
					}
				}
				if (relationshipDefinition.ActorDataExternalBuffs != null)
				{
					m_RelationshipActorData.RemoveChild(relationshipDefinition.ActorDataExternalBuffs);
				}
				if (relationshipDefinition.ActorDataEffects != null)
				{
					m_RelationshipActorData.RemoveChild(relationshipDefinition.ActorDataEffects);
				}
			}
		}

		/// <summary>
		/// True only when no relationship guid is waiting to be viewed.
		/// </summary>
		public bool GetHasViewedNewRelationships()
		{
			return m_UnviewedRelationshipGuids.Count == 0;
		}

		public void OnAddedToRoster()
		{
			// The boss handling runs here only if the run already has a boss when the actor joins
			// the roster.
			if (Assets.Code.Utils.SingletonMonoBehaviour<Assets.Code.Run.RunBhv>.Instance.RunManager.Boss != null)
			{
				OnSelectBoss();
			}
		}

		/// <summary>
		/// Duplicate node types are removed first, and no choice is made unless at least two
		/// distinct types remain.
		/// </summary>
		public void CalculateRouteChoicePreference(System.Collections.Generic.IReadOnlyList<Assets.Code.Map.Generation.NodeType> routeChoices)
		{
			routeChoices = System.Linq.Enumerable.ToList(System.Linq.Enumerable.Distinct(routeChoices));
			if (routeChoices.Count > 1)
			{
				// While the run goal is incomplete, condition strings are searched in order
				// (any-conditions first, then all-conditions), and the first route type whose name
				// appears in a string is chosen.
				if (m_RunGoalDefinition != null && !GetIsRunGoalComplete(m_RunGoalDefinition))
				{
					System.Collections.Generic.List<string> conditionStrings = new System.Collections.Generic.List<string>();
					foreach (Assets.Code.Condition.ConditionDefinition condition in m_RunGoalDefinition.AnyConditions)
					{
						conditionStrings.Add(condition.ConditionString);
					}
					foreach (Assets.Code.Condition.ConditionDefinition condition in m_RunGoalDefinition.AllConditions)
					{
						conditionStrings.Add(condition.ConditionString);
					}
					foreach (string conditionString in conditionStrings)
					{
						foreach (Assets.Code.Map.Generation.NodeType routeChoice in routeChoices)
						{
							if (conditionString.Contains(routeChoice.GetName()))
							{
								m_CalcuatedRouteChoice = routeChoice;
								break;
							}
						}
						if (m_CalcuatedRouteChoice != null)
						{
							break;
						}
					}
				}
				// The random fallback runs only while m_CalcuatedRouteChoice is null, which
				// includes a value left set before this call. It first passes a chance roll on the
				// ROUTE_CHOICE_CHANCE stat, then draws from route types weighted by their per-name
				// preference stat.
				if (m_CalcuatedRouteChoice == null)
				{
					float routeChoiceChance = GetClampedStatValue(ActorStatType.ROUTE_CHOICE_CHANCE);
					// The editor pref sets both the chance and every preference to 1, so the roll
					// always passes and every choice gets the same weight.
					if (Assets.Code.Utils.TextBasedEditorPrefs.GetBool(Assets.Code.Utils.TextBasedEditorPrefsBaseType.ACTORS_ALWAYS_HAVE_ROUTE_CHOICE))
					{
						routeChoiceChance = 1f;
					}
					if (Assets.Code.Math.RandomContainer.CheckValue(Assets.Code.Game.RandomIdentifier.ACTOR, routeChoiceChance))
					{
						Assets.Code.Math.Randomizer.WeightedBag<Assets.Code.Map.Generation.NodeType> weightedBag = new Assets.Code.Math.Randomizer.WeightedBag<Assets.Code.Map.Generation.NodeType>(System.Array.Empty<Assets.Code.Math.Randomizer.ValueWeight<Assets.Code.Map.Generation.NodeType>>());
						foreach (Assets.Code.Map.Generation.NodeType routeChoice in routeChoices)
						{
							float preference = GetClampedStatValue(ActorStatType.ROUTE_CHOICE_PREFERENCE, routeChoice.GetName());
							if (Assets.Code.Utils.TextBasedEditorPrefs.GetBool(Assets.Code.Utils.TextBasedEditorPrefsBaseType.ACTORS_ALWAYS_HAVE_ROUTE_CHOICE))
							{
								preference = 1f;
							}
							// Types with a preference of zero or less are left out; if none
							// remain, the bag cannot give a value and no route is chosen.
							if (preference > 0f)
							{
								weightedBag.AddValueWeight(routeChoice, preference);
							}
						}
						if (weightedBag.CanGetRandomValue())
						{
							m_CalcuatedRouteChoice = weightedBag.GetRandomValue(Assets.Code.Game.RandomIdentifier.ACTOR);
						}
					}
				}
			}
		}
	}
}
