/*
 * Turns combat events into narration requests for NarrationMgr, and is subscribed only while
 * combat, or the results screen that follows combat, is active. Some handlers queue a line at
 * once. Deaths, boss kills, DoT applications and hero death's door survivals are stored in fields
 * instead, and LateUpdate queues at most one of them per frame, in a fixed order of precedence,
 * then clears them all. Skill outcomes arrive through EventProcessSkillNarration;
 * ProcessSkillResults picks one random actor per kind of outcome from the NARRATION random stream
 * and hands it to a small per-outcome handler.
 */
using System.Collections.Generic;
using Assets.Code.Actor;
using Assets.Code.Actor.Events;
using Assets.Code.Actor.Queries;
using Assets.Code.Buff.Events;
using Assets.Code.Combat;
using Assets.Code.Combat.BattleConfiguration;
using Assets.Code.Combat.Events;
using Assets.Code.Combat.Presentation;
using Assets.Code.Dot;
using Assets.Code.Dot.Events;
using Assets.Code.Events;
using Assets.Code.Game;
using Assets.Code.Library;
using Assets.Code.Map.Generation.Biome;
using Assets.Code.Math;
using Assets.Code.Rules;
using Assets.Code.Run;
using static Assets.Code.Skill.SkillCalculation;
using Assets.Code.Source;
using Assets.Code.Token;
using Assets.Code.Token.Events;
using Assets.Code.Utils;

using RedExternal;
using UnityEngine;
using Assets.Code.Campaign;


namespace Assets.Code.Audio.Narration {


// Handles firing of combat narration events.
public class CombatNarrationBhv : MonoBehaviour, IGameModeEnterStart, IGameModeEnterComplete, IGameModeExitStart {


	// Boss kills can happen via actor death and skill results, so we use this to process them last.
	private BossKillInfo m_bossKillInfo;

	/// <summary>
	/// Pending death line for this frame. A hero death replaces a pending enemy death, but an enemy
	/// death is recorded only when nothing is pending, so the first hero death in a frame wins
	/// among heroes and the first enemy death wins among enemies.
	/// </summary>
	private ActorDeathInfo m_actorDeathInfo;
	/// <summary>
	/// Pending DoT line for this frame, using the same rule: a hero DoT replaces a pending enemy
	/// one, and an enemy one is kept only if nothing is pending.
	/// </summary>
	private DotAddInfo m_dotAddInfo;

	/// <summary>
	/// Set when a hero survives death's door in a skill result, and read and cleared by LateUpdate.
	/// </summary>
	private bool m_shouldProcessHeroDeathsDoorSurvive;


/// <summary>
/// The condition comes down to leaving COMBAT for RESULTS. Exiting combat removes the listeners, so
/// they are added back here and events fired while results show are still narrated.
/// </summary>
public void OnGameModeEnterStart(GameModeType enteringGameMode, bool isLoad) {
	GameModeType prevGameMode = Singleton<GameModeMgr>.Instance.GetPreviousMode();
	if (prevGameMode == GameModeType.COMBAT
		&& enteringGameMode != GameModeType.COMBAT
		&& enteringGameMode == GameModeType.RESULTS
	) {
		AddListeners();
	}
}


/// <summary>
/// Combat subscribes when its entry completes, not when it starts.
/// </summary>
public void OnGameModeEnterComplete(GameModeType enteringGameMode, bool isLoad) {
	if (enteringGameMode == GameModeType.COMBAT) {
		AddListeners();
	}
}


/// <summary>
/// Both modes that subscribe also unsubscribe, so the listeners never outlive combat and its
/// results screen.
/// </summary>
public void OnGameModeExitStart(GameModeType exitingGameMode) {
	if (exitingGameMode == GameModeType.COMBAT || exitingGameMode == GameModeType.RESULTS) {
		RemoveListeners();
	}
}


/// <summary>
/// Each listener here needs a matching removal in RemoveListeners, or it would stay subscribed
/// after combat. The death handler is registered with a different priority from the others.
/// </summary>
private void AddListeners() {
	EventManager.AddListener<EventActorDeath>(HandleEventActorDeath, priority:100);

	EventManager.AddListener<EventArenaModifierChanged>(HandleEventArenaModifierChanged, priority:-1000);
	EventManager.AddListener<EventBattleBegin>(HandleEventBattleBegin, priority:-1000);
	EventManager.AddListener<EventBattleStartRound>(HandleEventBattleStartRound, priority:-1000);
	EventManager.AddListener<EventCombatPresentationStateChanged>(HandleEventCombatPresentationStateChanged, priority:-1000);
	EventManager.AddListener<EventBuffAdded>(HandleEventBuffAdded, priority:-1000);
	EventManager.AddListener<EventDotAdded>(HandleEventDotAdded, priority:-1000);
	EventManager.AddListener<EventDotRemoved>(HandleEventDotRemoved, priority:-1000);
	EventManager.AddListener<Audio.Events.EventProcessSkillNarration>(HandleEventProcessSkillNarration, priority:-1000);
	EventManager.AddListener<EventTokenAdded>(HandleEventTokenAdded, priority:-1000);
}


private void RemoveListeners() {
	EventManager.RemoveListener<EventActorDeath>(HandleEventActorDeath);

	EventManager.RemoveListener<EventArenaModifierChanged>(HandleEventArenaModifierChanged);
	EventManager.RemoveListener<EventBattleBegin>(HandleEventBattleBegin);
	EventManager.RemoveListener<EventBattleStartRound>(HandleEventBattleStartRound);
	EventManager.RemoveListener<EventCombatPresentationStateChanged>(HandleEventCombatPresentationStateChanged);
	EventManager.RemoveListener<EventBuffAdded>(HandleEventBuffAdded);
	EventManager.RemoveListener<EventDotAdded>(HandleEventDotAdded);
	EventManager.RemoveListener<EventDotRemoved>(HandleEventDotRemoved);
	EventManager.RemoveListener<Audio.Events.EventProcessSkillNarration>(HandleEventProcessSkillNarration);
	EventManager.RemoveListener<EventTokenAdded>(HandleEventTokenAdded);
}


/// <summary>
/// Runs a chain of early-outs, then either records a boss kill or passes the death to
/// HandleKilledActor. Team index 1 is treated as the enemy team throughout.
/// </summary>
private void HandleEventActorDeath(EventActorDeath evt) {
	// Gather and early-out on failure the actor instances.

	uint deadActorGuid = evt.m_DyingActorGuid;
	ActorInstance deadActor = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(deadActorGuid);
	if (deadActor == null) {
		RedDebug.LogWarning(TextBasedEditorPrefsBaseType.NARRATION_TAG, $"Couldn't get dying actor instance {deadActorGuid} for narration.", gameObject);
		return;
	}

	// Ignore actors in hero story combats.
	if (AudioConditionUtils.IsHeroStoryCombat) {
		RedDebug.Log(TextBasedEditorPrefsBaseType.NARRATION_TAG, $"Ignoring actor death narration in hero story combat for \"{deadActor.ActorDataId}\".", gameObject);
		return;
	}

	// Ignore actors with certain death types.
	if (! evt.m_DeathType.m_IsNarrationValid) {
		RedDebug.Log(TextBasedEditorPrefsBaseType.NARRATION_TAG, $"Ignoring actor death narration for \"{deadActor.ActorDataId}\" because of death type {evt.m_DeathType.GetName()}.", gameObject);
		return;
	}

	// Ignore enemy suicides.
	int dyingActorTeamIndex = deadActor.TeamIndex;
	// A suicide means the dying actor is among its own killers. An enemy dying to its own DoT is
	// still narrated, because the DOT source type is excluded from this skip.
	if (ListUtils.Contains(evt.m_KillingActorGuids, deadActorGuid) && dyingActorTeamIndex == 1 && evt.m_SourceType != SourceType.DOT) {
		RedDebug.Log(TextBasedEditorPrefsBaseType.NARRATION_TAG, $"Ignoring actor death narration for \"{deadActor.ActorDataId}\" because it was an enemy suicide (source type: {evt.m_SourceType}).", gameObject);
		return;
	}
	// Ignore enemy kills.
	foreach (uint killingActorGuid in evt.m_KillingActorGuids) {
		int killingActorTeamIndex = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(killingActorGuid).TeamIndex;
		if (killingActorTeamIndex == dyingActorTeamIndex && killingActorTeamIndex == 1) {
			RedDebug.Log(TextBasedEditorPrefsBaseType.NARRATION_TAG, $"Ignoring actor death narration for \"{deadActor.ActorDataId}\" because it was killed by a fellow enemy.", gameObject);
			return;
		}
	}

	ResourceActor resourceActor = Singleton<ResourceDatabaseActors>.Instance.GetResource(deadActor.ActorDataId);
	if (resourceActor.m_disableDeathNarration) {
		RedDebug.Log(TextBasedEditorPrefsBaseType.NARRATION_TAG, $"Ignoring actor death narration for \"{deadActor.ActorDataId}\" because their ResourceActor ignores it.", gameObject);
		return;
	}

	// Ignore invalid actors.
	ActorDataClass actorDataClass = deadActor.ActorDataClass;
	// An actor whose data class already has m_IsBattleComplete set is treated as a corpse and not
	// narrated again.
	if (actorDataClass == null || actorDataClass.m_IsBattleComplete) {
		RedDebug.Log(TextBasedEditorPrefsBaseType.NARRATION_TAG, $"Ignoring actor death narration for invalid/corpse ActorDataClass for \"{deadActor.ActorDataId}\".", gameObject);
		return;
	}

	// If the dying actor is the last one alive, that means this was a team wipe. The one exception is if the chain has a
	// death actor set but it hasn't died yet.
	QueryTeamActors query = QueryTeamActors.Trigger(teamIndex:dyingActorTeamIndex, isFriendly:true);
	// Another team member keeps the team alive unless the dead actor's data id is in its
	// m_DeathChainIds or it is already battle complete. Members with no data class are skipped and
	// never keep the team alive. For example, if A dies and B's chain lists A, this is still a
	// wipe.
	bool isTeamWipe = true;
	foreach (uint teamActorGuid in query.m_TeamActorGuids) {
		if (teamActorGuid != deadActorGuid) {
			ActorInstance actor = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(teamActorGuid);
			ActorDataClass dataClass = actor.ActorDataClass;
			if (dataClass == null) {
				RedDebug.LogWarning(TextBasedEditorPrefsBaseType.NARRATION_TAG, $"Missing an ActorDataClass for actor \"{actor.ActorDataId}\".", gameObject);
				continue;
			}
			if (! ListUtils.Contains(dataClass.m_DeathChainIds, deadActor.ActorDataId) && ! dataClass.m_IsBattleComplete) {
				isTeamWipe = false;
				break;
			}
		}
	}
	ActorDataClass deathActorDataClass = SingletonMonoBehaviour<Library<string, ActorDataClass>>.Instance.GetLibraryElement(deadActor.DeathActorDataId);
	// Even when no living member is left, a death actor that resolves to a data class not yet
	// battle complete blocks the wipe. If the lookup returns null, the wipe stands.
	isTeamWipe = isTeamWipe && (deathActorDataClass == null || deathActorDataClass.m_IsBattleComplete);

	BiomeType activeBiome = RunBhv.ActiveBiome;
	CombatScenarioData scenarioData = SingletonMonoBehaviour<RunBhv>.Instance.CombatScenarioData;
	BattleConfigurationDefinition battleConfig = scenarioData.CurrentBattleConfiguration;

	// The boss path needs a wipe, a boss fight and the enemy team. If the boss tag list comes back
	// null or empty, this death records nothing, because the ordinary kill path sits in the else
	// branch.
	if (isTeamWipe && NarrationUtils.IsBossFight(battleConfig, scenarioData.m_LoadedFrom) && dyingActorTeamIndex == 1) {
		List<string> bossBattleKillNarrationTags = NarrationUtils.GetBossBattleNarrationTags(activeBiome, scenarioData.m_LoadedFrom, scenarioData.CurrentBattleConfigurationIndex, battleConfig);
		if (! ListUtils.IsNullOrEmpty(bossBattleKillNarrationTags)) {
			// Add the boss-specific narration talk to the rest of the tags.
			bossBattleKillNarrationTags.Add(resourceActor.DataClassId);
			// Returning here keeps HandleKilledActor from also recording an ordinary death for the
			// boss.
			m_bossKillInfo = new BossKillInfo(bossBattleKillNarrationTags);
			return;
		}
	} else {
		// A kill is one-shot when the killing damage reaches the full max HP. With HpMax 20, a
		// 20-damage kill counts and a 19-damage kill does not.
		bool isOneShotKill = evt.m_KillDamage >= deadActor.HpMax;
		bool isKilledByDot = evt.m_SourceType == SourceType.DOT;
		// The kill counts as the first of combat only while CombatBhv still reports no killed data
		// ids.
		bool isFirstKillOfCombat = SingletonMonoBehaviour<CombatBhv>.Instance.GetKilledActorDataIds().Count == 0;
		HandleKilledActor(deadActor, resourceActor, isOneShotKill, isKilledByDot, isFirstKillOfCombat);
	}
}


/// <summary>
/// Narrates only a modifier that is starting, tagged with the new modifier's id.
/// </summary>
private void HandleEventArenaModifierChanged(EventArenaModifierChanged evt) {
	string arenaModifierId = evt.m_ArenaModifierToId;
	if (! AudioConditionUtils.IsArenaModifierStarting(arenaModifierId)) {
		return;
	}

	IReadOnlyList<string> tags = new List<string> {arenaModifierId};
	SingletonMonoBehaviour<NarrationMgr>.Instance.Queue(NarrationType.ARENA_MODIFIER, tags);
}


/// <summary>
/// Stagecoach repair fights get their own start line and skip the boss battle check entirely.
/// </summary>
private void HandleEventBattleBegin(EventBattleBegin evt) {
	CombatSource loadedFrom = evt.m_CombatSource;

	if (NarrationUtils.IsStagecoachRepairFight(loadedFrom)) {
		SingletonMonoBehaviour<NarrationMgr>.Instance.Queue(NarrationType.REPAIR_BATTLE_START);
		return;
	}

	// We can't do this at EventBattleEnd because the battle logic is sometimes restored before then.
	BiomeType activeBiome = RunBhv.ActiveBiome;
	IReadOnlyList<string> bossBattleNarrationTags = NarrationUtils.GetBossBattleNarrationTags(activeBiome, loadedFrom, evt.m_battleIndex, evt.m_BattleConfiguration);
	if (! ListUtils.IsNullOrEmpty(bossBattleNarrationTags)) {
		SingletonMonoBehaviour<NarrationMgr>.Instance.Queue(NarrationType.BOSS_BATTLE_START, bossBattleNarrationTags);
	}
}


/// <summary>
/// Queues a long-combat line on the configured first round and every second round after it. With a
/// first round of 5, rounds 5, 7 and 9 fire, while round 6 and rounds 1 to 4 do not.
/// </summary>
private void HandleEventBattleStartRound(EventBattleStartRound evt) {
	if (AudioConditionUtils.IsHeroStoryCombat) {
		RedDebug.Log(TextBasedEditorPrefsBaseType.NARRATION_TAG, "Ignoring combat round narration in a hero story combat.", gameObject);
		return;
	}

	// The final boss fight has no round narration.
	if (AudioConditionUtils.IsFinalBossCombat(SingletonMonoBehaviour<RunBhv>.Instance.CombatScenarioData.CurrentBattleConfiguration.m_Id)) {
		RedDebug.Log(TextBasedEditorPrefsBaseType.NARRATION_TAG, "Ignoring combat round narration in final boss combat.", gameObject);
		return;
	}

	CombatRules combatRules = RulesManager.GetRules<CombatRules>();
	if (combatRules == null) {
		Debug.LogError("Couldn't get CombatRules for combat round narration.", gameObject);
		return;
	}

	int firstCombatNarrationRound = combatRules.m_LongCombatNarrationFirstRound;
	int currentRound = evt.m_Round;
	if (currentRound >= firstCombatNarrationRound && (currentRound - firstCombatNarrationRound) % 2 == 0) {
		SingletonMonoBehaviour<NarrationMgr>.Instance.Queue(NarrationType.COMBAT_ROUND);
	}
}


/// <summary>
/// Acts only when presentation leaves the INTRO state. Hero story combats get a single fight-start
/// line built from the combat source and battle id, and nothing else.
/// </summary>
private void HandleEventCombatPresentationStateChanged(EventCombatPresentationStateChanged evt) {
	if (evt.m_FromState == CombatPresentationState.INTRO) {
		CombatScenarioData scenarioData = SingletonMonoBehaviour<RunBhv>.Instance.CombatScenarioData;
		if (AudioConditionUtils.IsHeroStoryCombat) {
			CombatSource combatSource = scenarioData.m_LoadedFrom;
			string battleConfigurationId = scenarioData.CurrentBattleConfiguration.m_Id;
			IReadOnlyList<string> tags = NarrationUtils.MakeHeroStoryTagsForCombat(combatSource, battleConfigurationId);
			SingletonMonoBehaviour<NarrationMgr>.Instance.Queue(NarrationType.HERO_STORY_FIGHT_START, tags);
			return;
		}

		// Say boss appear narration.
		QueryTeamActors query = QueryTeamActors.Trigger(teamIndex:1, isFriendly:true);
		// Every enemy whose ResourceActor has a non-empty boss appear tag queues its own
		// BOSS_APPEAR line, so several bosses produce several lines.
		foreach (uint guid in query.m_TeamActorGuids) {
			ActorInstance actor = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(guid);
			string actorId = actor.ActorDataId;
			ResourceActor resourceActor = Singleton<ResourceDatabaseActors>.Instance.GetResource(actorId);
			if (resourceActor == null) {
				RedDebug.LogWarning(TextBasedEditorPrefsBaseType.NARRATION_TAG, $"Couldn't get {nameof(ResourceActor)} \"{actorId}\" for actor GUID {guid}.", gameObject);
				continue;
			}

			if (resourceActor.m_disablePostCombatIntroNarration) {
				RedDebug.Log(TextBasedEditorPrefsBaseType.NARRATION_TAG, $"Skipping post-combat-intro boss appear narration for \"{resourceActor.name}\" because their {nameof(ResourceActor)} disables it.", gameObject);
				continue;
			}

			// This is a hack, but whatever.
			string postCombatIntroBossAppearNarrationTag = resourceActor.m_bossAppearNarrationTag;
			if (! string.IsNullOrEmpty(postCombatIntroBossAppearNarrationTag)) {
				List<string> tags = new List<string> {postCombatIntroBossAppearNarrationTag};
				if (scenarioData != null) {
					BattleConfigurationDefinition battleConfig = scenarioData.CurrentBattleConfiguration;
					if (battleConfig != null) {
						// The battle configuration id is added after the actor's tag when it is
						// available.
						tags.Add(battleConfig.m_Id);
					}
				}
				SingletonMonoBehaviour<NarrationMgr>.Instance.Queue(NarrationType.BOSS_APPEAR, tags);
			}
		}
	}
}


/// <summary>
/// Classifies the buff by its tags. A buff tagged both "buff" and "debuff" counts as a buff,
/// because that check comes first.
/// </summary>
private void HandleEventBuffAdded(EventBuffAdded evt) {
	uint performerActorGuid = evt.PerformerActorGuid;
	uint targetActorGuid = evt.TargetActorGuid;
	ActorInstance targetActor = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(targetActorGuid);
	if (! NarrationUtils.IsActorValidForCombatNarration(targetActor)) {
		RedDebug.Log(TextBasedEditorPrefsBaseType.NARRATION_TAG, $"Ignoring buff narration for actor {targetActorGuid}.", gameObject);
		return;
	}

	IReadOnlyList<string> tags = evt.Buff.Tags;
	bool isBuff = ListUtils.Contains(tags, "buff");
	bool isDebuff = ListUtils.Contains(tags, "debuff");

	if (isBuff) {
		bool isSelf = performerActorGuid == targetActorGuid;
		// Only a hero buffed by someone else is narrated.
		HandleBuffedActor(targetActor, isSelf);
	} else if (isDebuff) {
		HandleDebuffedActor(targetActor);
	}
}


/// <summary>
/// Skips targets that are not valid for narration and heal-over-time effects. For team 0, stacking
/// is also checked before HandleDotAddedActor records the DoT.
/// </summary>
private void HandleEventDotAdded(EventDotAdded evt) {
	ActorInstance actor = evt.m_Actor;
	if (! NarrationUtils.IsActorValidForCombatNarration(actor)) {
		RedDebug.Log(TextBasedEditorPrefsBaseType.NARRATION_TAG, $"Ignoring DoT add narration for \"{actor.ActorDataId}\".", gameObject);
		return;
	}

	DotDefinition dot = evt.m_DotDefinition;
	if (dot.IsHoT) {
		RedDebug.Log(TextBasedEditorPrefsBaseType.NARRATION_TAG, $"Ignoring DoT add narration for \"{actor.ActorDataId}\" since it's a heal-over-time.", gameObject);
		return;
	}

	if (actor.TeamIndex == 0) {
		int numInstances = 0;
		// Counts instances in the actor's DoT container that share this DoT's id. Two or more skip
		// narration, one allows it. Team 1 actors are not filtered by stacking.
		foreach (DotInstance instance in actor.ReadOnlyDotContainer.GetInstances()) {
			if (instance.Definition.Id == dot.Id) {
				++numInstances;
			}
		}

		if (numInstances >= 2) {
			RedDebug.Log(TextBasedEditorPrefsBaseType.NARRATION_TAG, $"Ignoring DoT add narration for \"{actor.ActorDataId}\" since they were DoT'd already.", gameObject);
			return;
		}
	}

	HandleDotAddedActor(actor);
}


private void HandleEventDotRemoved(EventDotRemoved evt) {
	ActorInstance actor = evt.Actor;
	if (! NarrationUtils.IsActorValidForCombatNarration(actor)) {
		RedDebug.Log(TextBasedEditorPrefsBaseType.NARRATION_TAG, $"Ignoring DoT removed narration for actor {actor.ActorGuid}.", gameObject);
		return;
	}

	ActorInstance sourceActor = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(evt.SourceActorGuid);
	// An enemy removing a DoT from a team-0 actor is skipped. If the source actor lookup returns
	// null, the removal is narrated.
	if (sourceActor != null && sourceActor.TeamIndex == 1 && actor.TeamIndex == 0) {
		RedDebug.Log(TextBasedEditorPrefsBaseType.NARRATION_TAG, $"Ignoring DoT removed narration for actor {actor.ActorGuid} because it was removed by an enemy.", gameObject);
		return;
	}

	bool isSelf = evt.Actor.ActorGuid == evt.SourceActorGuid;
	// A removal counts as a cure when its source type is SKILL.
	bool isFromCure = evt.Source == SourceType.SKILL;
	HandleDotRemovedActor(actor, isSelf, isFromCure, evt.Dot.m_Type);
}


/// <summary>
/// Skill results reach narration only through this event, along with the skill's full target list.
/// </summary>
private void HandleEventProcessSkillNarration(Audio.Events.EventProcessSkillNarration evt) {
	ProcessSkillResults(evt.m_skillResults, evt.m_targetActorGuids);
}


/// <summary>
/// Only heroes are considered, and only the "stun" token queues anything, as a hurt-debuff line
/// tagged "stun".
/// </summary>
private void HandleEventTokenAdded(EventTokenAdded evt) {
	uint actorGuid = evt.m_ActorGuid;
	ActorInstance actor = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(actorGuid);
	if (! NarrationUtils.IsActorValidForCombatNarration(actor)) {
		RedDebug.LogWarning(TextBasedEditorPrefsBaseType.NARRATION_TAG, $"Ignoring token added narration for actor {actorGuid}.", gameObject);
		return;
	}

	if (! AudioConditionUtils.IsHero(actor)) {
		 // Only care about heroes right now.
		return;
	}

	string tokenId = evt.m_TokenId;
	TokenDefinition token = SingletonMonoBehaviour<Library<string, TokenDefinition>>.Instance.GetLibraryElement(tokenId);
	if (token == null) {
		RedDebug.LogWarning(TextBasedEditorPrefsBaseType.NARRATION_TAG, $"Couldn't get token \"{tokenId}\" for narration.", gameObject);
		return;
	}

	if (token.m_Id == "stun") {
		IReadOnlyList<string> tags = new List<string> {"stun"};
		SingletonMonoBehaviour<NarrationMgr>.Instance.Queue(NarrationType.HERO_HURT_DEBUFF, tags);
	}
}


/// <summary>
/// Records a pending death line rather than queuing it. Hero deaths may carry the hero's id as a
/// tag. Enemy deaths pick one type from a fixed precedence: unique, final boss spectre, early first
/// kill, large, DoT, one-shot weak or strong, then generic. Only the unique type carries tags.
/// </summary>
private void HandleKilledActor(ActorInstance actor, ResourceActor resourceActor, bool isOneShotKill, bool isKilledByDot, bool isFirstKillOfCombat) {
	CombatRules combatRules = RulesManager.GetRules<CombatRules>();

	IReadOnlyList<string> tags = null;
	string actorDataId = actor.ActorDataId;
	if (AudioConditionUtils.IsHero(actor)) {
		// A roll at or below the hero-specific chance tags the line with the hero's data id.
		// Otherwise the tags stay null and a generic hero death line results.
		if (RandomContainer.GetValue(RandomIdentifier.NARRATION) <= combatRules.m_HeroSpecificDeathNarrationChance) {
			tags = new List<string> {actorDataId};
		}

		if (m_actorDeathInfo == null || ! m_actorDeathInfo.m_isHero) {
			m_actorDeathInfo = new ActorDeathInfo(NarrationType.HERO_DEATH, tags, isHero:true);
		}
	} else if (AudioConditionUtils.IsEnemy(actor)) {
		bool focusKill = resourceActor.m_hasUniqueMonsterDeathNarration;
		bool isFinalBossSpecter = AudioConditionUtils.IsFinalBossSpectre(actor);
		// The first kill counts only up to the configured round. With a max of 2, a first kill in
		// round 3 falls through to the later checks.
		bool isFirstKillOfCombatAndEarly = isFirstKillOfCombat && SingletonMonoBehaviour<CombatBhv>.Instance.CurrentRound <= combatRules.m_FirstKillNarrationMaxRound;
		// Actors of size 2 or more count as large.
		bool isLargeActor = actor.Size >= 2;

		NarrationType narrationType;
		if (focusKill) {
			bool canBeSaid = true;
			ResourceActor requiredLivingHero = resourceActor.m_uniqueMonsterDeathRequiredLivingHero;
			// When a required hero is set, the unique line is allowed only if a living party
			// member has that hero's data class. The data classes are compared by reference.
			if (requiredLivingHero != null) {
				canBeSaid = false;
				var requiredLivingHeroDataClass = SingletonMonoBehaviour<Library<string, ActorDataClass>>.Instance.GetLibraryElement(requiredLivingHero.DataClassId);
				IReadOnlyList<IReadOnlyActorInstance> partyActors = SingletonMonoBehaviour<CampaignBhv>.Instance.Roster.GetPartyActors();
				foreach (IReadOnlyActorInstance partyActor in partyActors) {
					if (partyActor.IsLiving && partyActor.ActorDataClass == requiredLivingHeroDataClass) {
						canBeSaid = true;
						break;
					}
				}
			}

			if (! canBeSaid) {
				// With no such hero alive, this death records nothing at all, not even a generic
				// kill line.
				return;
			}

			narrationType = NarrationType.MONSTER_KILL_UNIQUE;
			tags = new List<string> {actorDataId};
		} else if (isFinalBossSpecter) {
			narrationType = NarrationType.MONSTER_KILL_GOD_FAILURE;
		} else if (isFirstKillOfCombatAndEarly) {
			narrationType = NarrationType.MONSTER_KILL_FIRST;
		} else if (isLargeActor) {
			narrationType = NarrationType.MONSTER_KILL_LARGE;
		} else if (isKilledByDot) {
			narrationType = NarrationType.MONSTER_KILL_DOT;
		} else if (isOneShotKill) {
			ActorDataClass actorDataClass = actor.ActorDataClass;
			if (actorDataClass == null) {
				RedDebug.LogWarning(TextBasedEditorPrefsBaseType.NARRATION_TAG, $"No {nameof(ActorDataClass)} available for {actorDataId}.", gameObject);
				return;
			}

			// A one-shot kill on a class tagged "weak" gets the weak line, and any other class
			// gets the strong one.
			if (actorDataClass.ContainsTag("weak")) {
				narrationType = NarrationType.MONSTER_KILL_WEAK;
			} else {
				narrationType = NarrationType.MONSTER_KILL_STRONG;
			}
		} else {
			narrationType = NarrationType.MONSTER_KILL;
		}

		if (m_actorDeathInfo == null) {
			m_actorDeathInfo = new ActorDeathInfo(narrationType, tags, isHero:false);
		}
	} else {
		RedDebug.Log(TextBasedEditorPrefsBaseType.NARRATION_TAG, $"Ignoring killed actor narration for \"{actor.ActorDataId}\".", gameObject);
	}
}


/// <summary>
/// Only heroes are considered, and the hurt line fires when the damage percentage reaches the rules
/// threshold.
/// </summary>
private void HandleHealthDamagedActor(ActorInstance actor, float healthDamagePercent) {
	if (AudioConditionUtils.IsHero(actor)) {
		CombatRules combatRules = RulesManager.GetRules<CombatRules>();
		if (combatRules == null) {
			Debug.LogError("Couldn't get CombatRules for damaged hero narration.", gameObject);
			return;
		}

		if (healthDamagePercent >= combatRules.m_HeroHurtBigNarrationHealthPercent) {
			SingletonMonoBehaviour<NarrationMgr>.Instance.Queue(NarrationType.HERO_HURT);
		}
	}
}


/// <summary>
/// Records rather than queues, keeping the hero-over-enemy precedence described for m_dotAddInfo.
/// </summary>
private void HandleDotAddedActor(ActorInstance actor) {
	if (AudioConditionUtils.IsHero(actor)) {
		if (m_dotAddInfo == null || ! m_dotAddInfo.m_isHero) {
			m_dotAddInfo = new DotAddInfo(NarrationType.HERO_HURT_DOT, isHero:true);
		}
	} else if (AudioConditionUtils.IsEnemy(actor)) {
		if (m_dotAddInfo == null) {
			m_dotAddInfo = new DotAddInfo(NarrationType.MONSTER_DOT, isHero:false);
		}
	}
}


/// <summary>
/// Only a hero cured by someone else is narrated, tagged with the removed DoT's type.
/// </summary>
private void HandleDotRemovedActor(ActorInstance actor, bool isSelf, bool isFromCure, string dotType) {
	if (!isSelf && isFromCure && AudioConditionUtils.IsHero(actor)) {
		IReadOnlyList<string> tags = new List<string> {dotType};
		SingletonMonoBehaviour<NarrationMgr>.Instance.Queue(NarrationType.HERO_CURE_OTHER, tags);
	}
}


/// <summary>
/// ProcessSkillResults always passes true, so any stress damage to a hero queues the line.
/// </summary>
private void HandleStressDamagedActor(ActorInstance actor, bool isStrongHit) {
	if (AudioConditionUtils.IsHero(actor)) {
		if (isStrongHit) {
			SingletonMonoBehaviour<NarrationMgr>.Instance.Queue(NarrationType.HERO_HURT_STRESS);
		}
	}
}


/// <summary>
/// The line type follows the target's side: a hero critting an enemy queues MONSTER_CRIT, an enemy
/// critting a hero queues HERO_CRIT, and any other pairing queues nothing.
/// </summary>
private void HandleCrittedActor(ActorInstance actor, ActorInstance performer) {
	if (AudioConditionUtils.IsHero(performer) && AudioConditionUtils.IsEnemy(actor)) {
		SingletonMonoBehaviour<NarrationMgr>.Instance.Queue(NarrationType.MONSTER_CRIT);
	} else if (AudioConditionUtils.IsEnemy(performer) && AudioConditionUtils.IsHero(actor)) {
		SingletonMonoBehaviour<NarrationMgr>.Instance.Queue(NarrationType.HERO_CRIT);
	}
}


/// <summary>
/// A hero healing themselves is narrated only when coming back from death's door, tagged "dd".
/// Healing another hero uses the death's door variant when the target was there.
/// </summary>
private void HandleHealthHealedActor(ActorInstance actor, bool isSelf, bool wasAtDeathsDoor) {
	if (AudioConditionUtils.IsHero(actor)) {
		if (isSelf) {
			if (wasAtDeathsDoor) {
				IReadOnlyList<string> tags = new List<string>{"dd"};
				SingletonMonoBehaviour<NarrationMgr>.Instance.Queue(NarrationType.HERO_HEAL, tags);
			}
		} else {
			NarrationType narrationType = wasAtDeathsDoor ? NarrationType.HERO_HEAL_OTHER_DD : NarrationType.HERO_HEAL_OTHER;
			SingletonMonoBehaviour<NarrationMgr>.Instance.Queue(narrationType);
		}
	}
}


private void HandleStressHealedActor(ActorInstance actor, bool isSelf) {
	if (AudioConditionUtils.IsHero(actor) && ! isSelf) {
		SingletonMonoBehaviour<NarrationMgr>.Instance.Queue(NarrationType.HERO_HEAL_OTHER_STRESS);
	}
}


/// <summary>
/// Only enemies that are missed are narrated.
/// </summary>
private void HandleMissedActor(ActorInstance actor) {
	if (AudioConditionUtils.IsEnemy(actor)) {
		SingletonMonoBehaviour<NarrationMgr>.Instance.Queue(NarrationType.MONSTER_MISS);
	}
}


/// <summary>
/// Only a hero buffed by another actor is narrated.
/// </summary>
private void HandleBuffedActor(ActorInstance actor, bool isSelf) {
	if (AudioConditionUtils.IsHero(actor) && ! isSelf) {
		SingletonMonoBehaviour<NarrationMgr>.Instance.Queue(NarrationType.HERO_BUFF_OTHER);
	}
}


/// <summary>
/// Only enemies that are debuffed are narrated.
/// </summary>
private void HandleDebuffedActor(ActorInstance actor) {
	if (AudioConditionUtils.IsEnemy(actor)) {
		SingletonMonoBehaviour<NarrationMgr>.Instance.Queue(NarrationType.MONSTER_DEBUFF);
	}
}


/// <summary>
/// The first entry into death's door and any later return use different lines.
/// </summary>
private void HandleEnteringDeathsDoorActor(ActorInstance actor, bool isFirstDeathsDoor) {
	if (AudioConditionUtils.IsHero(actor)) {
		NarrationType narrationType = isFirstDeathsDoor ? NarrationType.HERO_HURT_DD_FIRST : NarrationType.HERO_HURT_DD_RETURN;
		SingletonMonoBehaviour<NarrationMgr>.Instance.Queue(narrationType);
	}
}


/// <summary>
/// Deferred to LateUpdate, where it ranks below boss kills and deaths but above DoT adds.
/// </summary>
private void HandleSurvivedDeathsDoorActor(ActorInstance actor) {
	if (AudioConditionUtils.IsHero(actor)) {
		m_shouldProcessHeroDeathsDoorSurvive = true;
	}
}


/// <summary>
/// Each kind of outcome is checked on its own in a fixed order, so one skill can queue several
/// lines, but at most one per kind. The narrated actor is drawn at random from the NARRATION
/// stream.
/// </summary>
public void ProcessSkillResults(IReadOnlyList<ActorResult> skillResults, IReadOnlyList<uint> targetActorGuids) {
	// Picks a random guid and resolves it to its actor instance.
	ActorInstance getRandomNarrationActorInstance(IReadOnlyList<uint> elements) {
		uint narratedActorGuid = RandomContainer.ListElement(RandomIdentifier.NARRATION, elements);
		return SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(narratedActorGuid);
	}

	if (AudioConditionUtils.IsHeroStoryCombat) {
		RedDebug.Log(TextBasedEditorPrefsBaseType.NARRATION_TAG, "Ignoring skill result narration in a hero story combat.", gameObject);
		return;
	}

	SkillResultNarrationActors skillResultNarrationActors = AudioSkillUtils.GetSkillResultNarrationActors(skillResults);

	if (skillResultNarrationActors.m_enteringDeathsDoorActors.Count > 0) {
		SkillResultNarrationActors.DeathsDoor narratedActor = GetRandomNarrationElement(skillResultNarrationActors.m_enteringDeathsDoorActors);
		ActorInstance enteringDeathsDoorActor = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(narratedActor.m_actorGuid);
		HandleEnteringDeathsDoorActor(enteringDeathsDoorActor, narratedActor.m_isFirstTime);
	}

	if (skillResultNarrationActors.m_survivedDeathsDoorActorGuids.Count > 0) {
		ActorInstance survivedDeathsDoorActor = getRandomNarrationActorInstance(skillResultNarrationActors.m_survivedDeathsDoorActorGuids);
		HandleSurvivedDeathsDoorActor(survivedDeathsDoorActor);
	}

	if (skillResultNarrationActors.m_crittedActors.Count > 0) {
		SkillResultNarrationActors.Crit narratedActor = GetRandomNarrationElement(skillResultNarrationActors.m_crittedActors);
		ActorInstance performerActor = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(narratedActor.m_performerActorGuid);
		ActorInstance targetActor = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(narratedActor.m_targetActorGuid);
		HandleCrittedActor(targetActor, performerActor);
	}

	if (skillResultNarrationActors.m_healthDamagedActors.Count > 0) {
		SkillResultNarrationActors.HealthDamaged narratedActor = GetRandomNarrationElement(skillResultNarrationActors.m_healthDamagedActors);
		ActorInstance actor = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(narratedActor.m_actorGuid);
		HandleHealthDamagedActor(actor, narratedActor.m_healthDamagePercent);
	}

	// Misses are narrated only when every target missed. With targets {1, 2}, a miss list of {1}
	// queues nothing, and {1, 2} queues MONSTER_MISS.
	if (skillResultNarrationActors.m_missedActorGuids.Count > 0 && ListUtils.ContainsAll(skillResultNarrationActors.m_missedActorGuids, targetActorGuids)) {
		ActorInstance actor = getRandomNarrationActorInstance(skillResultNarrationActors.m_missedActorGuids);
		HandleMissedActor(actor);
	}

	if (skillResultNarrationActors.m_stressDamagedActorGuids.Count > 0) {
		ActorInstance actor = getRandomNarrationActorInstance(skillResultNarrationActors.m_stressDamagedActorGuids);
		HandleStressDamagedActor(actor, isStrongHit:true);
	}

	if (skillResultNarrationActors.m_healthHealedActors.Count > 0) {
		SkillResultNarrationActors.HealthHealed narratedActor = GetRandomNarrationElement(skillResultNarrationActors.m_healthHealedActors);
		ActorInstance actor = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(narratedActor.m_actorGuid);
		HandleHealthHealedActor(actor, narratedActor.m_isSelf, narratedActor.m_wasAtDeathsDoor);
	}

	if (skillResultNarrationActors.m_stressHealedActors.Count > 0) {
		SkillResultNarrationActors.StressHealed narratedActor = GetRandomNarrationElement(skillResultNarrationActors.m_stressHealedActors);
		ActorInstance actor = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(narratedActor.m_actorGuid);
		HandleStressHealedActor(actor, narratedActor.m_isSelf);
	}
}


/// <summary>
/// Queues at most one deferred line per frame, in the order boss kill, death, death's door
/// survival, DoT add. Clearing every field afterwards drops the lower-ranked items instead of
/// carrying them into the next frame.
/// </summary>
private void LateUpdate() {
	if (m_bossKillInfo != null) {
		SingletonMonoBehaviour<NarrationMgr>.Instance.Queue(NarrationType.BOSS_KILL, m_bossKillInfo.m_tags);
	} else if (m_actorDeathInfo != null) {
		SingletonMonoBehaviour<NarrationMgr>.Instance.Queue(m_actorDeathInfo.m_narrationType, m_actorDeathInfo.m_tags);
	} else if (m_shouldProcessHeroDeathsDoorSurvive) {
		SingletonMonoBehaviour<NarrationMgr>.Instance.Queue(NarrationType.HERO_HURT_DD_SURVIVE);
	} else if (m_dotAddInfo != null) {
		SingletonMonoBehaviour<NarrationMgr>.Instance.Queue(m_dotAddInfo.m_narrationType);
	}

	m_bossKillInfo = null;
	m_actorDeathInfo = null;
	m_shouldProcessHeroDeathsDoorSurvive = false;
	m_dotAddInfo = null;
}


#region Misc

/// <summary>
/// Tags for a pending boss kill line: the battle's boss tags followed by the boss's data class id.
/// </summary>
private class BossKillInfo {
	public readonly IReadOnlyList<string> m_tags;

	public BossKillInfo(IReadOnlyList<string> tags) {
		m_tags = tags;
	}
}

/// <summary>
/// A pending death line. m_isHero lets a later hero death in the same frame replace an enemy one.
/// </summary>
private class ActorDeathInfo {
	public readonly NarrationType m_narrationType;
	public readonly IReadOnlyList<string> m_tags;
	public readonly bool m_isHero;

	public ActorDeathInfo(NarrationType narrationType, IReadOnlyList<string> tags, bool isHero) {
		m_narrationType = narrationType;
		m_tags = tags;
		m_isHero = isHero;
	}
}

/// <summary>
/// A pending DoT line, with m_isHero used the same way as in ActorDeathInfo.
/// </summary>
private class DotAddInfo {
	public readonly NarrationType m_narrationType;
	public readonly bool m_isHero;

	public DotAddInfo(NarrationType narrationType, bool isHero) {
		m_narrationType = narrationType;
		m_isHero = isHero;
	}
}

/// <summary>
/// Draws from the NARRATION random stream, the same one used for the hero death chance roll and the
/// guid picks in ProcessSkillResults.
/// </summary>
internal static T GetRandomNarrationElement<T>(IReadOnlyList<T> elements) => RandomContainer.ListElement(RandomIdentifier.NARRATION, elements);

#endregion


} // class


} // namespace
