/*
 * Sets up and maintains an actor's class, path, skills and spawn state, and reacts to the events
 * and queries routed to it. Class changes go through SetActorData, which trims or extends
 * m_ActorDataIds. OnUpdateActorDataIds then rebuilds the class data and drops any path or boss
 * modifier the new class rejects. OnActorSetClass, given the previous class id, clears containers,
 * restores health and refreshes stats. SetResource computes combined health totals across
 * death-class chains and builds the starting skills, riposte skill and act-out skills from a
 * ResourceActor. TextBasedEditorPrefs switches let testing override health, stress, skills and
 * paths, and Destroy tears everything down once.
 */
using Assets.Code.Actor.ActorContainer;
using Assets.Code.Actor.Events;
using Assets.Code.Actor.Queries;
using Assets.Code.ActOut;
using Assets.Code.ActOut.Events;
using Assets.Code.Audio;
using Assets.Code.Audio.Events;
using Assets.Code.Boss;
using Assets.Code.Boss.Events;
using Assets.Code.Buff;
using Assets.Code.Campaign;
using Assets.Code.Campaign.Events;
using Assets.Code.Combat;
using Assets.Code.Combat.Events;
using Assets.Code.Combat.Queries;
using Assets.Code.Condition;
using Assets.Code.Data;
using Assets.Code.Duration;
using Assets.Code.Effect;
using static Assets.Code.Effect.AppliedEffects;
using Assets.Code.Game;
using Assets.Code.Game.Events;
using Assets.Code.Item;
using Assets.Code.Library;
using Assets.Code.Locale;
using Assets.Code.Loot;
using Assets.Code.Math;
using Assets.Code.Profile;
using Assets.Code.Profile.Events;
using Assets.Code.Run;
using Assets.Code.Run.Events;
using Assets.Code.Skill;
using Assets.Code.Source;
using Assets.Code.Token;
using Assets.Code.Unlock;
using Assets.Code.Utils;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

namespace Assets.Code.Actor
{
    public partial class ActorInstance : ILibraryElement<uint>, IReadOnlyActorInstance
    {
        #region Actor Events
        /// <summary>
        /// Answers a gathering query: each actor with a non-null ActOutSelectedSkillId appends its
        /// own guid to the shared list on the query, so the caller collects every such responder.
        /// Actors with a null id add nothing.
        /// </summary>
        private void HandleQueryActOutEquippedSkillActors(QueryActOutSelectedSkillActors actOutEquippedSkillActorsQuery)
        {
            if (ActOutSelectedSkillId != null)
            {
                actOutEquippedSkillActorsQuery.m_ActOutSelectedSkillActorGuids.Add(ActorGuid);
            }
        }
        #endregion

        #region Campaign Events
        /// <summary>
        /// Marks matching locked combat skills as unlocked and records their ids in
        /// m_UnviewedNewSkillIds, then does the same for the replaced skill in each skill
        /// replacement. A skill matches when its ActorDataSkill unlock id equals the event's unlock
        /// id. Skills whose id is missing from the skill library are skipped.
        /// </summary>
        private void HandleEventProfileUnlock(EventProfileUnlock evt)
        {
            foreach (SkillInstance combatSkill in m_CombatSkills)
            {
                // Already unlocked skills are skipped, so only a change from locked to unlocked
                // adds an id to m_UnviewedNewSkillIds.
                if (!combatSkill.GetIsUnlocked())
                {
                    ActorDataSkill skillDefinition = SingletonMonoBehaviour<Library<string, ActorDataSkill>>.Instance.GetLibraryElement(combatSkill.SkillId);

                    if (skillDefinition != null)
                    {
                        if (skillDefinition.GetUnlockId() == evt.m_UnlockId)
                        {
                            combatSkill.SetIsUnlocked();
                            m_UnviewedNewSkillIds.Add(combatSkill.SkillId);
                        }
                    }
                }
            }

            // Replaced skills are not checked for being unlocked already, and they are not added
            // to m_UnviewedNewSkillIds. A match only sets this flag, so the replacements are
            // rebuilt once after the loop rather than once per match.
            bool refreshSkillReplacements = false;
            foreach (SkillReplacementInstance combatSkillReplacement in m_CombatSkillReplacements)
            {
                ActorDataSkill replacedSkillDefinition = SingletonMonoBehaviour<Library<string, ActorDataSkill>>.Instance.GetLibraryElement(combatSkillReplacement.m_ReplacedSkill.SkillId);
                if (replacedSkillDefinition != null)
                {
                    if (replacedSkillDefinition.GetUnlockId() == evt.m_UnlockId)
                    {
                        combatSkillReplacement.m_ReplacedSkill.SetIsUnlocked();
                        refreshSkillReplacements = true;
                    }
                }
            }
            if (refreshSkillReplacements)
            {
                // Passes false as the refund flag, and runs at most once per unlock event.
                RefreshSkillReplacements(false);
            }
        }

        /// <summary>
        /// Only the actor named in the event applies DEATHS_DOOR_SURVIVE effects to itself; any
        /// other actor ignores it.
        /// </summary>
        private void HandleEventActorSurviveDeathsDoor(EventActorSurviveDeathsDoor actorSurviveDeathsDoorEvent)
        {
            if (m_ActorGuid == actorSurviveDeathsDoorEvent.m_ActorGuid)
            {
                EffectApply.Apply(this, ActorDataEffectType.DEATHS_DOOR_SURVIVE);
            }
        }

        /// <summary>
        /// Refreshes stats on every run value change, whatever the value; unlike the profile
        /// handler below, no type filter is applied.
        /// </summary>
        private void HandleEventRunValueChanged(EventRunValueChanged campaignValueChangedEvent)
        {
            RefreshStats();
        }
        #endregion

        #region Profile Events
        /// <summary>
        /// Only a change to the CANDLES profile value refreshes the memory inventory slots, with
        /// true passed to RefreshSlots; other value types are ignored.
        /// </summary>
        private void HandleEventProfileValueChanged(EventProfileValueChanged valueChangedEvent)
        {
            if (valueChangedEvent.m_ProfileValueType == ProfileValueType.CANDLES)
            {
                m_MemoryInventory.RefreshSlots(true);
            }
        }
        #endregion

        /// <summary>
        /// Answers a lookup by class: if this actor has a class whose Id compares equal to the
        /// requested string, it writes itself into the query. An answer stored earlier by another
        /// responder is overwritten, and actors without a class never answer. string.Compare uses
        /// the default culture-sensitive comparison here, with 0 meaning equal.
        /// </summary>
        private void HandleQueryActorInstanceWithClass(QueryActorInstanceWithClass obj)
        {
            if (ActorDataClass != null)
            {
                if (string.Compare(obj.m_ActorDataClassString, ActorDataClass.Id) == 0)
                {
                    obj.m_ActorInstance = this;
                }
            }
        }

        /// <summary>
        /// Runs OnSelectBoss without looking at the event's contents; HandleEventActorReset reaches
        /// the same method for a single rostered actor.
        /// </summary>
        private void HandleEventSelectBoss(EventSelectBoss selectBossEvent)
        {
            OnSelectBoss();
        }

        /// <summary>
        /// Only a loaded campaign makes the memory inventory finish its JSON load; a fresh campaign
        /// start leaves it untouched.
        /// </summary>
        private void HandleEventCampaignStarted(EventCampaignStarted campaignStartedEvent)
        {
            if (campaignStartedEvent.m_IsLoad)
            {
                m_MemoryInventory.PostLoadFromJson();
            }
        }

        /// <summary>
        /// Clears the selection only when all three hold: a controller exists, it reports valid
        /// input, and a skill id is selected. Otherwise the reset request is ignored.
        /// </summary>
        private void HandleEventActorTryResetSelection(EventActorTryResetSelection evt)
        {
            if (m_ActorController != null)
            {
                if (m_ActorController.GetIsInputValid())
                {
                    if (!StringUtils.IsNullOrEmpty(m_SelectedSkillId))
                    {
                        ResetSelection();
                    }
                }
            }
        }

        #region Run Events
        /// <summary>
        /// Runs in a fixed order. The combat skill and trinket inventories finish their JSON load
        /// first, and only when a campaign was loaded. The actor then rejoins through OnAddedToRun
        /// if m_IsInRun is already set, or starts fresh through OnRunStart. Last, paused stat
        /// refreshing is resumed if the actor is outside battle.
        /// </summary>
        private void HandleEventRunStarted(EventRunStarted runStartedEvent)
        {
            if (runStartedEvent.m_IsCampaignLoad)
            {
                m_CombatSkillInventory.PostLoadFromJson();
                m_TrinketInventory.PostLoadFromJson();
            }

            if (m_IsInRun)
            {
                OnAddedToRun();
            }
            else
            {
                OnRunStart();
            }

            // Stat refreshing stays paused while m_IsInBattle is true; when resumed here, false is
            // passed to UnpauseRefreshStats.
            if (m_IsRefreshStatsPaused)
            {
                if (m_IsInBattle == false)
                {
                    UnpauseRefreshStats(false);
                }
            }
        }
        #endregion

        #region Battler Events
        private void HandleEventActorReset(EventActorReset actorResetEvent)
        {
            // Only login an actors restoration if it is their own event and they are currently in the roster
            if (m_ActorGuid == actorResetEvent.m_ActorGuid)
            {
                // The roster check goes through the CampaignBhv singleton, so that instance must
                // exist whenever this event fires.
                if (SingletonMonoBehaviour<CampaignBhv>.Instance.Roster.GetIsActorInRoster(m_ActorGuid))
                {
                    OnSelectBoss();
                }
            }
        }
        #endregion

        /// <summary>
        /// Applies effects from the event actor's summed ActorDataEffects, only while the game mode
        /// is COMBAT and the event actor is found in the library. If this actor caused the event,
        /// it applies the self type to itself, and the random-friendly and random-enemy types to
        /// one random teammate and one random opponent. Any other actor applies the friendly or
        /// enemy type to itself. The non-random friendly and enemy types are never used in the self
        /// branch.
        /// </summary>
        private void ApplyCombatEventEffects(uint eventActorGuid,
                                             int eventTeamIndex,
                                             ActorDataEffectType selfActorDataEffectType,
                                             ActorDataEffectType friendlyTeamActorDataEffectType,
                                             ActorDataEffectType friendlyTeamRandomActorDataEffectType,
                                             ActorDataEffectType enemyTeamActorDataEffectType,
                                             ActorDataEffectType enemyTeamRandomActorDataEffectType)
        {
            if (GameModeMgr.CurrentMode == GameModeType.COMBAT)
            {
                ActorInstance eventActorInstance = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(eventActorGuid);
                if (eventActorInstance != null)
                {
                    // The effect definitions always come from the event actor. In the self branch
                    // these are this actor's own.
                    ActorDataEffects sourceEffect = eventActorInstance.ActorData.GetDataContainerSum<ActorDataEffects>();

                    if (eventActorGuid == m_ActorGuid)
                    {
                        EffectApply.Apply(this, selfActorDataEffectType);

                        // The query supplies one random friendly and one random enemy guid; a guid
                        // of 0 means there is no such actor, and that target is skipped.
                        QueryRandomTeamActorGuids randomTeamActorGuidsQuery = QueryRandomTeamActorGuids.Trigger(m_ActorGuid);

                        if (randomTeamActorGuidsQuery.m_RandomFriendlyTeamActorGuid != 0)
                        {
                            ActorInstance randomFriendlyTeamActorGuid = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(randomTeamActorGuidsQuery.m_RandomFriendlyTeamActorGuid);
                            if (randomFriendlyTeamActorGuid != null)
                            {
                                // This actor is the source and the random teammate is the target,
                                // in the same order for the condition input and the applied
                                // effect.
                                ConditionCalculation.Input conditionInput = new ConditionCalculation.Input(this,
                                                                                                          randomFriendlyTeamActorGuid);
                                EffectApply.Apply(new AppliedEffects.Input<SourceDefinition<EffectDefinition>>(this,
                                                                                                               randomFriendlyTeamActorGuid,
                                                                                                               conditionInput),
                                                  sourceEffect,
                                                  friendlyTeamRandomActorDataEffectType);
                            }
                        }

                        if (randomTeamActorGuidsQuery.m_RandomEnemyTeamActorGuid != 0)
                        {
                            ActorInstance randomEnemyTeamActorGuid = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(randomTeamActorGuidsQuery.m_RandomEnemyTeamActorGuid);
                            if (randomEnemyTeamActorGuid != null)
                            {
                                ConditionCalculation.Input conditionInput = new ConditionCalculation.Input(this,
                                                                                                          randomEnemyTeamActorGuid);
                                EffectApply.Apply(new AppliedEffects.Input<SourceDefinition<EffectDefinition>>(this,
                                                                                                               randomEnemyTeamActorGuid,
                                                                                                               conditionInput),
                                                  sourceEffect,
                                                  enemyTeamRandomActorDataEffectType);
                            }
                        }
                    }
                    else
                    {
                        // Roles are reversed here: the event actor is the source and this actor is
                        // the target, for both the condition input and the applied effect.
                        ConditionCalculation.Input conditionInput = new ConditionCalculation.Input(eventActorInstance,
                                                                                                   this);
                        // The type is chosen by team. For example, with the event actor on team 0,
                        // an actor on team 0 gets the friendly type and an actor on team 1 gets
                        // the enemy type.
                        ActorDataEffectType actorDataEffectType = eventTeamIndex == TeamIndex ? friendlyTeamActorDataEffectType : enemyTeamActorDataEffectType;
                        EffectApply.Apply(new AppliedEffects.Input<SourceDefinition<EffectDefinition>>(eventActorInstance,
                                                                                                       this,
                                                                                                       conditionInput),
                                          sourceEffect,
                                          actorDataEffectType);
                    }
                }
            }
        }

        /// <summary>
        /// Re-initialises the actor after its class is set; previousActorClassId is null on a first
        /// assignment. It resets stress and refreshes buffs, drops the quirk container when the new
        /// class has no quirk definition, and clears the containers the class lists. It then
        /// restores health by the heal type, refreshes stats and status, marks the actor living
        /// with zero rounds, and may finally zero m_PreviousHpMax.
        /// </summary>
        public void OnActorSetClass(string previousActorClassId)
        {
            // The test stat overrides are re-read from TextBasedEditorPrefs on every class change,
            // so a change to those prefs takes effect at the next class set.
            m_EditorPrefsTestActorStatType = CustomEnum<ActorStatType>.Cast(TextBasedEditorPrefs.GetString(TextBasedEditorPrefsBaseType.BATTLE_TEST_ACTOR_STAT_TYPE));
            m_EditorPrefsTestActorStatValue = TextBasedEditorPrefs.GetFloat(TextBasedEditorPrefsBaseType.BATTLE_TEST_ACTOR_STAT_VALUE);
            m_Stress = 0;
            m_BuffContainer.RefreshActiveBuffs();
            // Full heal is the default. The class's own heal type replaces it only when there was
            // a previous class and that type is not COUNT, so a first assignment always sets
            // health to the maximum. MAX_HP_DELTA can only be reached with a non-null
            // previousActorClassId.
            ActorChangeClassHealType healType = ActorChangeClassHealType.MAX_HP;

            if (ActorDataClass != null)
            {
                if (previousActorClassId != null)
                {
                    if (ActorDataClass.m_ActorChangeClassHealType != ActorChangeClassHealType.COUNT)
                    {
                        healType = ActorDataClass.m_ActorChangeClassHealType;
                    }
                }

                if (m_QuirkContainer != null)
                {
                    // The quirk container is removed here, before the loop below, because
                    // m_Containers is enumerated in that loop. Its ActorData is also removed as a
                    // child of m_ActorData.
                    if (ActorDataClass.QuirkContainerDefinition == null)
                    {
                        m_Containers.Remove(m_QuirkContainer);
                        m_ActorData.RemoveChild(m_QuirkContainer.ActorData);
                        m_QuirkContainer = null;
                    }
                }

                foreach (IActorContainer container in m_Containers)
                {
                    // A container is cleared when GetLastString of its runtime type is listed in
                    // the class's m_ClearContainerTypes. The class's keep tags are passed along,
                    // and the removal is attributed to SourceType.CLASS with this actor's data id
                    // and guid.
                    if (ListUtils.Contains(ActorDataClass.m_ClearContainerTypes, container.GetType().GetLastString()))
                    {
                        container.RemoveAllInstances(ActorDataClass.m_ClearContainerKeepTags,
                                                     true,
                                                     SourceType.CLASS,
                                                     ActorDataId,
                                                     m_ActorGuid,
                                                     true);
                    }
                }
            }

            float maxHp = HpMax;

            switch (healType)
            {
                case ActorChangeClassHealType.MAX_HP:
                    {
                        m_Hp = maxHp;
                        break;
                    }
                // Heals only the gain in maximum health over m_PreviousHpMax, and only if the
                // previous class id resolves in the class library. For example, a previous maximum
                // of 20 and a new maximum of 30 heal 10. A new maximum of 18 gives -2 and no heal,
                // so current health is never lowered here.
                case ActorChangeClassHealType.MAX_HP_DELTA:
                    {
                        ActorDataClass previousActorDataClass = SingletonMonoBehaviour<Library<string, ActorDataClass>>.Instance.GetLibraryElement(previousActorClassId);
                        if (previousActorDataClass != null)
                        {
                            float deltaMaxHp = maxHp - m_PreviousHpMax;
                            if (deltaMaxHp > 0)
                            {
                                ApplyHealthHeal(deltaMaxHp, false, SourceType.CLASS, false);
                            }
                        }
                        break;
                    }
            }

            // The delta case above must read m_PreviousHpMax before this update runs.
            UpdatePreviousHpMax();

            RefreshStats();
            ResetStatus();

            m_IsLiving = true;
            m_RoundCount = 0;

            // m_PreviousHpMax is cleared on a first assignment, and on a later one only when stat
            // refreshing is not paused. While refreshing is paused, it keeps whatever
            // UpdatePreviousHpMax stored.
            if (previousActorClassId == null)
            {
                m_PreviousHpMax = 0;
            }
            else
            {
                if (!m_IsRefreshStatsPaused)
                {
                    m_PreviousHpMax = 0;
                }
            }
        }

        /// <summary>
        /// Applies a ResourceActor: records the death class id and re-enables the death class
        /// mechanic. It computes the combined health figures when the resource displays combined
        /// HP, then builds skills and AI. m_DeathActorDataId stays null when the resource has no
        /// death class, and GetIsDeathClassValid treats that as invalid.
        /// </summary>
        public void SetResource(ResourceActor actorResource)
        {
            m_DeathActorDataId = actorResource.m_DeathClassResource?.name;
            m_IsDeathClassIgnored = false;

            // Combined health has two parts. The next part sums HEALTH_MAX along the death-class
            // chain that follows. The previous part sums it over every id already in
            // m_ActorDataIds except this resource's own name. Example: with ids [A, B] and
            // resource B, whose death class C shows combined HP while C's death class D does not,
            // next is HP(C) and previous is HP(A).
            if (actorResource.m_DisplayCombinedHp)
            {
                m_CombinedPreviousClassHpMax = 0;
                m_CombinedNextClassHpMax = 0;
                m_CombinedNextClassHpMax = AddCombinedHpMaxFromResource(actorResource.m_DeathClassResource);

                foreach (string actorDataId in m_ActorDataIds)
                {
                    if (actorDataId != actorResource.name)
                    {
                        m_CombinedPreviousClassHpMax += AddCombinedHpMaxFromClassId(actorDataId);
                    }
                }
            }

            SetInitialSkills(actorResource);
            SetAi(actorResource);

        }

        /// <summary>
        /// Walks the death-class chain recursively, adding each resource's class HEALTH_MAX while
        /// the resource is non-null and has m_DisplayCombinedHp set. The first resource failing
        /// either test ends the chain and contributes 0.
        /// </summary>
        private float AddCombinedHpMaxFromResource(ResourceActor combinedHpMaxActorResource)
        {
            float hp = 0;

            if (combinedHpMaxActorResource != null)
            {
                if (combinedHpMaxActorResource.m_DisplayCombinedHp)
                {
                    hp += AddCombinedHpMaxFromClassId(combinedHpMaxActorResource.name);
                    hp += AddCombinedHpMaxFromResource(combinedHpMaxActorResource.m_DeathClassResource);
                }
            }

            return hp;
        }

        /// <summary>
        /// Looks up the class by id and returns the HEALTH_MAX total of its summed stats; an
        /// unknown id yields 0 rather than an error.
        /// </summary>
        private float AddCombinedHpMaxFromClassId(string combinedHpMaxActorClassId)
        {
            float hp = 0;

            ActorDataClass combinedHpMaxActorDataClass = SingletonMonoBehaviour<Library<string, ActorDataClass>>.Instance.GetLibraryElement(combinedHpMaxActorClassId);
            if (combinedHpMaxActorDataClass != null)
            {
                ActorDataStats combinedHpMaxActorDataStats = combinedHpMaxActorDataClass.GetDataContainerSum<ActorDataStats>();
                hp += combinedHpMaxActorDataStats.StatContainer.GetStatTotal(ActorStatType.HEALTH_MAX);
            }

            return hp;
        }

        public void SetActorName(string name)
        {
            m_ActorName = name;
        }

        /// <summary>
        /// Treats m_ActorDataIds as a stack of class ids. Setting an id already present truncates
        /// everything after it, so [A, B, C] set to B becomes [A, B]; a new id goes through Push.
        /// The class data is rebuilt in either case, even when the list did not change.
        /// </summary>
        private void SetActorData(string actorDataId)
        {
            if (m_ActorDataIds.Contains(actorDataId))
            {
                int idIndex = m_ActorDataIds.IndexOf(actorDataId);
                if (idIndex + 1 < m_ActorDataIds.Count)
                {
                    m_ActorDataIds.RemoveRange(idIndex + 1, m_ActorDataIds.Count - idIndex - 1);
                }
            }
            else
            {
                m_ActorDataIds.Push(actorDataId);
            }
            OnUpdateActorDataIds();
        }

        /// <summary>
        /// Names the actor from localisation only for classes that populate the roster. The key is
        /// "hero_name_hire_" or "hero_name_canonical_" plus the class id, depending on IsHireClass.
        /// Other classes keep their current name.
        /// </summary>
        private void SetInitialActorName()
        {
            if (m_ActorDataClass != null)
            {
                if (m_ActorDataClass.IsPopulateInRoster == true)
                {
                    string localeKey;
                    if (m_ActorDataClass.IsHireClass)
                    {
                        localeKey = "hero_name_hire_" + m_ActorDataClass.Id;
                    }
                    else
                    {
                        localeKey = "hero_name_canonical_" + m_ActorDataClass.Id;
                    }

                    SetActorName(Localization.Instance.GetString(localeKey));
                }
            }
        }

        public bool GetHasActorDataId(string actorDataId)
        {
            return m_ActorDataIds.Contains(actorDataId);
        }

        /// <summary>
        /// Rebuilds m_ClassActorData from the class found for ActorDataId; an unknown id leaves it
        /// empty and m_ActorDataClass null. A current path or boss modifier that reports itself
        /// invalid for the new class is cleared together with its data, so neither outlives a class
        /// change it does not fit.
        /// </summary>
        private void OnUpdateActorDataIds()
        {
            m_ClassActorData.Clear();
            m_ActorDataClass = SingletonMonoBehaviour<Library<string, ActorDataClass>>.Instance.GetLibraryElement(ActorDataId);
            if (m_ActorDataClass != null)
            {
                m_ClassActorData.AddChild(m_ActorDataClass);
            }

            if (m_ActorDataPath != null)
            {
                if (m_ActorDataPath.GetIsValidForActorDataClass(m_ActorDataClass) == false)
                {
                    m_PathActorData.Clear();
                    m_ActorDataPath = null;
                }
            }

            if (m_BossModifier != null)
            {
                if (m_BossModifier.GetIsValidForActorClass(m_ActorDataClass) == false)
                {
                    m_BossActorData.Clear();
                    m_BossModifier = null;

                }
            }
        }

        /// <summary>
        /// Applies the class's reserve path without refunding skills; nothing changes when the
        /// actor has no class.
        /// </summary>
        public void SetActorPathToReserve()
        {
            if (ActorDataClass != null)
            {
                SetActorPath(ActorDataClass.ReserveActorDataPath, false);
            }
        }

        /// <summary>
        /// Uses the class's default path, replaced by the HERO_TEST_PATH pref path when that id
        /// resolves and the path is valid for this class. The override is only considered when a
        /// default path exists. An id that does not resolve logs an error and keeps the default. A
        /// null default is still passed on to SetActorPath.
        /// </summary>
        public void SetActorPathToDefault()
        {
            if (ActorDataClass != null)
            {
                ActorDataPath actorDataPath = ActorDataClass.DefualtActorDataPath;

                if (actorDataPath != null)
                {
                    ActorDataPath actorDataPathTest = null;
                    string TestActorDataPathId = TextBasedEditorPrefs.GetString(TextBasedEditorPrefsBaseType.HERO_TEST_PATH);
                    if (StringUtils.IsNullOrEmpty(TestActorDataPathId) == false)
                    {
                        actorDataPathTest = SingletonMonoBehaviour<Library<string, ActorDataPath>>.Instance.GetLibraryElement(TestActorDataPathId);
                        if (actorDataPathTest == null)
                        {
                            Debug.LogError("ActorDataPath: Invalid test id " + TestActorDataPathId);
                        }
                    }

                    if (actorDataPathTest != null)
                    {
                        if (actorDataPathTest.GetIsValidForActorDataClass(ActorDataClass))
                        {
                            actorDataPath = actorDataPathTest;
                        }
                    }
                }

                SetActorPath(actorDataPath, false);

            }
        }

        /// <summary>
        /// Compares by reference: setting the path already in place does nothing, so no skill
        /// replacement or stat refresh happens.
        /// </summary>
        public void SetActorPath(ActorDataPath actorDataPath, bool refundUnlockedSkills = false)
        {
            if (m_ActorDataPath != actorDataPath)
            {
                m_ActorDataPath = actorDataPath;
                OnUpdateActorPath(refundUnlockedSkills);
            }
        }

        /// <summary>
        /// Rebuilds the path data child, then refreshes skill replacements, then stats unless
        /// refreshStats is false. A caller passing false must refresh stats itself.
        /// </summary>
        public void OnUpdateActorPath(bool refundUnlockedSkills, bool refreshStats = true)
        {
            m_PathActorData.Clear();
            if (m_ActorDataPath != null)
            {
                m_PathActorData.AddChild(m_ActorDataPath);
            }

            RefreshSkillReplacements(refundUnlockedSkills);

            if (refreshStats)
            {
                RefreshStats();
            }
        }

        /// <summary>
        /// Returns 1 only for PERFORMER_TURN_END while a battle turn type is set and that turn
        /// type's m_IsExtra is false; every other case returns 0. For example, PERFORMER_TURN_END
        /// yields 1 during a turn without m_IsExtra, and 0 during a turn flagged m_IsExtra.
        /// </summary>
        public int GetExtraDuration(DurationType durationType)
        {
            int extraDuration = 0;

            if (m_CurrentBattleTurnType != null)
            {
                bool hasExtraTurn = !m_CurrentBattleTurnType.m_IsExtra;
                if (hasExtraTurn)
                {
                    if (durationType == DurationType.PERFORMER_TURN_END)
                    {
                        extraDuration = 1;
                    }
                }
            }

            return extraDuration;
        }

        /// <summary>
        /// The BATTLE_TEST_DEATH block runs on every call, while the rest runs only on the first
        /// call, guarded by m_IsSpawned. On first spawn, test prefs may adjust health and stress,
        /// and spawn loot is handed to inventories by item type. SPAWN effects are then applied,
        /// stats refreshed and character sheet notifications checked.
        /// </summary>
        public void AttemptSpawn()
        {
            // Death test: classes that can enter death's door start at -1 health with the
            // DEATHS_DOOR status set; all others start at 1.
            if (TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.BATTLE_TEST_DEATH))
            {
                if (ActorDataClass != null)
                {
                    if (ActorDataClass.GetIsDeathsDoorPossible())
                    {
                        m_Hp = -1;
                        m_Statuses[ActorStatusType.DEATHS_DOOR.EnumValue] = true;
                    }
                    else
                    {
                        m_Hp = 1;
                    }
                }
                else
                {
                    m_Hp = 1;
                }
            }

            if (m_IsSpawned == false)
            {
                m_IsSpawned = true;

                // These test overrides run in order, so a later one wins. DEBUG_RAW_HEALTH
                // replaces any health set above with the RandomContainer value times HpMax.
                if (TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.BATTLE_TEST_DEATHS_DOOR))
                {
                    if (ActorDataClass != null)
                    {
                        if (ActorDataClass.GetIsDeathsDoorPossible())
                        {
                            m_Hp = 1;
                        }
                    }
                }

                if (TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.HERO_TEST_STRESS) == true)
                {
                    // Places stress one below its clamped maximum; a maximum of 0 or less leaves
                    // stress unchanged. For example, a maximum of 200 gives 199.
                    float stressMax = GetClampedStatValue(ActorStatType.STRESS_MAX);
                    if (stressMax > 0)
                    {
                        m_Stress = stressMax - 1;
                    }
                }

                if (TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.DEBUG_RAW_HEALTH))
                {
                    m_Hp = RandomContainer.GetValue(RandomIdentifier.ACTOR) * HpMax;
                }

                if (ActorDataClass != null)
                {
                    // Spawn loot is only collected when the class lists loot ids; invalid loot
                    // types are reported through the callback as logged errors.
                    if (ActorDataClass.m_SpawnLootIds.Count > 0)
                    {
                        IReadOnlyList<ItemInstance> spawnedItems = LibraryLoot.CollectItems(ActorDataClass.m_SpawnLootIds,
                                                       RandomIdentifier.ACTOR,
                                                                                            (LootType lootType) =>
                                                                                            {
                                                                                                Debug.LogError($"Actor: {ActorDataId} has invalid spawn loot reward of type {lootType.GetName()}");
                                                                                            });

                        // Routes each item by type. Trinkets are added only if the trinket
                        // inventory can equip them, and combat and memory items go to their own
                        // inventories. Any other type is logged and not added.
                        foreach (ItemInstance spawnedItem in spawnedItems)
                        {
                            ItemType itemType = spawnedItem.GetItemType();

                            if (itemType == ItemType.TRINKET)
                            {
                                if (m_TrinketInventory.GetCanEquip(spawnedItem.GetItemDefinition()))
                                {
                                    m_TrinketInventory.AddItems(spawnedItem.GetItemDefinition(), spawnedItem.GetQty());
                                }
                                else
                                {
                                    Debug.LogError($"Actor: {ActorDataId} spawned a trinket {spawnedItem.GetItemDefinition().m_id} that they can not equip");
                                }
                            }
                            else if (itemType == ItemType.COMBAT)
                            {
                                m_CombatSkillInventory.AddItems(spawnedItem.GetItemDefinition(), spawnedItem.GetQty());
                            }
                            else if (itemType == ItemType.MEMORY)
                            {
                                m_MemoryInventory.AddItems(spawnedItem.GetItemDefinition(), spawnedItem.GetQty());
                            }
                            else
                            {
                                Debug.LogError($"Actor: {ActorDataId} has invalid spawn item of type {itemType.GetName()}");
                            }
                        }
                    }
                }

                // Spawn effects are applied after loot has been added, and stats are refreshed
                // only after that.
                EffectApply.Apply(this, false, true, ActorDataEffectType.SPAWN);

                RefreshStats();
                CheckForCharacterSheetNotifications();
            }
        }

        /// <summary>
        /// Turns the death class mechanic off until the next SetResource, which resets this flag to
        /// false.
        /// </summary>
        public void SetDeathClassIgnored()
        {
            m_IsDeathClassIgnored = true;
        }

        /// <summary>
        /// All conditions must hold: the death type allows it, the actor has a death class id, and
        /// the mechanic is not ignored. For CHAIN deaths the current class must also allow it; with
        /// no class, that check is skipped.
        /// </summary>
        public bool GetIsDeathClassValid(DeathType deathType)
        {
            bool isDeathClassValid = true;

            isDeathClassValid &= deathType.m_IsDeathClassValid;

            // An actor without a death class cannot use the death class mechanic
            isDeathClassValid &= m_DeathActorDataId != null;

            isDeathClassValid &= !m_IsDeathClassIgnored;

            if (m_ActorDataClass != null)
            {
                if (deathType == DeathType.CHAIN)
                {
                    isDeathClassValid &= m_ActorDataClass.m_IsDeathChainDeathClassValid;
                }
            }

            return isDeathClassValid;
        }

        public bool GetHasDeathsDoorArmor()
        {
            return m_TokenContainer.GetHasTokenAsTarget(TokenType.DEATHS_DOOR_ARMOR);
        }

        public void SetLastDeathsDoorCalculationResult(DeathsDoorCalculationResult lastDeathsDoorCalculationResult)
        {
            m_LastDeathsDoorCalculationResult = lastDeathsDoorCalculationResult;
        }

        /// <summary>
        /// Teardown runs once, guarded by m_IsDestroyed. The run is ended and listeners removed
        /// before containers and the controller are destroyed. Party listeners are removed only
        /// when the actor is in a party.
        /// </summary>
        public void Destroy()
        {
            if (m_IsDestroyed == false)
            {
                OnRunEnd();
                RemoveEventListeners();
                if (m_IsInParty == true)
                {
                    RemovePartyEventListeners();
                }
                foreach (IActorContainer container in m_Containers)
                {
                    container.Destroy();
                }
                if (m_ActorController != null)
                {
                    m_ActorController.Destroy();
                    m_ActorController = null;
                }

                m_IsDestroyed = true;
            }
        }

        /// <summary>
        /// Only raises the flag read by GetShouldDestroy; it does not call Destroy.
        /// </summary>
        public void SetShouldDestroy()
        {
            m_ShouldDestroy = true;
        }

        public bool GetShouldDestroy()
        {
            return m_ShouldDestroy;
        }

        public bool GetIsDestroyed()
        {
            return m_IsDestroyed;
        }

        /// <summary>
        /// The library key is the actor guid, which is what Library&lt;uint, ActorInstance&gt;
        /// lookups such as those in ApplyCombatEventEffects match against.
        /// </summary>
        public bool IsKeyEqual(uint key)
        {
            return m_ActorGuid == key;
        }

        public uint GetKey()
        {
            return m_ActorGuid;
        }

        /// <summary>
        /// Always reports the element as valid.
        /// </summary>
        public bool Validate()
        {
            return true;
        }

        public DataContainer GetActorData()
        {
            return m_ActorData;
        }

        #region Skills
        /// <summary>
        /// Rebuilds the skill set from a resource: equipment is cleared, then starting, additional
        /// and, with BATTLE_TEST_SKILLS, test skills are added before riposte and act-out skills
        /// are selected. Starting skills are equipped and unlocked. Additional skills are
        /// unequipped and unlocked only if their data says so. Test skills are always equipped and
        /// unlocked. BATTLE_TEST_ALL_SKILLS or BATTLE_COVERAGE_TEST_ALL_SKILLS equips and unlocks
        /// every one.
        /// </summary>
        private void SetInitialSkills(ResourceActor actorResource)
        {
            ClearEquippedSkills();

            // A null resource is never equipped, whatever the prefs say.
            bool EquipPredicate(ResourceSkillBase resourceSkill, bool defaultIsEquip)
            {
                bool isEquip = false;
                if (resourceSkill != null)
                {
                    if (TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.BATTLE_TEST_ALL_SKILLS) ||
                        TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.BATTLE_COVERAGE_TEST_ALL_SKILLS))
                    {
                        isEquip = true;
                    }
                    else
                    {
                        isEquip = defaultIsEquip;
                    }
                }

                return isEquip;
            }

            bool StartingEquipPredicate(ResourceSkillBase resourceSkill)
            {
                return EquipPredicate(resourceSkill, true);
            }

            bool AdditionalEquipPredicate(ResourceSkillBase resourceSkill)
            {
                return EquipPredicate(resourceSkill, false);
            }

            // Test prefs force the unlock; otherwise the skill library decides, and a skill
            // missing from the library counts as locked.
            bool AdditionalUnlockedPredicate(ResourceSkillBase resourceSkill)
            {
                bool isUnlocked = false;
                if (TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.BATTLE_TEST_ADDITIONAL_SKILLS) ||
                    TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.BATTLE_TEST_ALL_SKILLS) ||
                    TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.BATTLE_COVERAGE_TEST_ALL_SKILLS))
                {
                    isUnlocked = true;
                }
                else
                {
                    ActorDataSkill actorDataSkill = SingletonMonoBehaviour<Library<string, ActorDataSkill>>.Instance.GetLibraryElement(resourceSkill.name);
                    if (actorDataSkill != null)
                    {
                        isUnlocked = actorDataSkill.GetIsUnlocked();
                    }
                }
                return isUnlocked;
            }

            bool TestEquipPredicate(ResourceSkillBase resourceSkill)
            {
                return resourceSkill != null;
            }

            // Starting skills are added first, so an additional skill sharing an id with a
            // starting one is reported as a duplicate and skipped.
            AddInitalSkillInstances(actorResource.m_StartingCombatSkills, ref m_CombatSkills, ref m_CombatSkillReplacements, StartingEquipPredicate, null);
            AddInitalSkillInstances(actorResource.m_AdditionalCombatSkills, ref m_CombatSkills, ref m_CombatSkillReplacements, AdditionalEquipPredicate, AdditionalUnlockedPredicate);
            if (TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.BATTLE_TEST_SKILLS))
            {
                AddInitalSkillInstances(actorResource.m_TestCombatSkills, ref m_CombatSkills, ref m_CombatSkillReplacements, TestEquipPredicate, null);
            }

            SelectRiposteSkill(actorResource);
            SelectActOutSkills(actorResource);
        }

        /// <summary>
        /// Clears combat skills, the riposte skill and act-out skills; m_CombatSkillReplacements is
        /// left as it is.
        /// </summary>
        public void ClearEquippedSkills()
        {
            m_CombatSkills.Clear();
            m_RiposteSkill = null;
            m_ActOutSkills.Clear();
        }

        /// <summary>
        /// Appends a SkillInstance for each non-null resource. Ids already in skillInstances are
        /// skipped, including ones added earlier in the same call. A null unlock predicate means
        /// unlocked. With HERO_UPGRADE on, each unlock that requires the new skill is applied at
        /// once through UnlockSwapSkillIds with SourceType.DEBUG.
        /// </summary>
        private void AddInitalSkillInstances(List<ResourceSkillBase> skillResources,
                                             ref List<SkillInstance> skillInstances,
                                             ref List<SkillReplacementInstance> skillReplacements,
                                             Predicate<ResourceSkillBase> equipPredicate,
                                             Predicate<ResourceSkillBase> startingUnlockedPredicate)
        {
            foreach (ResourceSkillBase resourceSkill in skillResources)
            {
                if (resourceSkill != null)
                {
                    bool isDuplicate = false;

                    // The scan does not stop at the first match, so each matching entry logs its
                    // own error.
                    foreach (SkillInstance skill in skillInstances)
                    {
                        if (resourceSkill.GetSkillId() == skill.SkillId)
                        {
                            Debug.LogError("Actor: Duplicate initial skill " + skill.SkillId);
                            isDuplicate = true;
                        }
                    }

                    if (!isDuplicate)
                    {
                        bool newIsUnlocked = startingUnlockedPredicate != null ? startingUnlockedPredicate(resourceSkill) : true;

                        ActorDataSkill actorDataSkill = SingletonMonoBehaviour<Library<string, ActorDataSkill>>.Instance.GetLibraryElement(resourceSkill.name);
                        bool isAlwaysEquipped = false;
                        if (actorDataSkill != null)
                        {
                            isAlwaysEquipped = actorDataSkill.m_IsAlwaysEquipped;
                        }

                        SkillInstance newSkill = new SkillInstance(resourceSkill.name, SourceType.CLASS, isAlwaysEquipped, newIsUnlocked);

                        // Equipping happens before the new skill is added, so SetIsEquipped
                        // receives the list without it.
                        if (equipPredicate(resourceSkill))
                        {
                            newSkill.SetIsEquipped(true, skillInstances);
                        }

                        skillInstances.Add(newSkill);

                        if (TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.HERO_UPGRADE))
                        {
                            IReadOnlyList<UnlockDefinition> unlocks = LibraryUnlock.GetUnlocksFromRequirementId(resourceSkill.name);
                            foreach (UnlockDefinition unlockDefinition in unlocks)
                            {
                                UnlockSwapSkillIds(ref skillInstances, ref skillReplacements, unlockDefinition, SourceType.DEBUG);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sets the riposte skill only if the resource names one, the skill exists in the library
        /// and it is flagged as riposte. Otherwise an error is logged and m_RiposteSkill keeps its
        /// value, which is null right after ClearEquippedSkills.
        /// </summary>
        public void SelectRiposteSkill(ResourceActor actorResource)
        {
            if (actorResource.m_RiposteSkill != null)
            {
                string id = actorResource.m_RiposteSkill.name;
                ActorDataSkill actorDataSkill = SingletonMonoBehaviour<Library<string, ActorDataSkill>>.Instance.GetLibraryElement(id);
                if (actorDataSkill != null)
                {
                    if (actorDataSkill.GetIsRiposte())
                    {
                        m_RiposteSkill = actorDataSkill;
                    }
                    else
                    {
                        Debug.LogErrorFormat("Riposte: ActorDataSkill for {0} does not have m_IsRiposte set to true not equipping for {1}", id, m_ActorName);
                    }
                }
                else
                {
                    Debug.LogErrorFormat("Riposte: No ActorDataSkill for {0}, not equipping for {1}", id, m_ActorName);
                }
            }
        }

        /// <summary>
        /// Adds every listed act-out skill that exists and has m_IsActOut, logging the rest. It
        /// then checks that each tag in AllAdditionalSkillTags appears on at least one added
        /// act-out skill. A missing tag is only logged and nothing is removed. The tag check is
        /// skipped when no act-out skill was added.
        /// </summary>
        public void SelectActOutSkills(ResourceActor actorResource)
        {
            foreach (ResourceZoomInSkill actOutSkillResource in actorResource.m_ActOutSkills)
            {
                string id = actOutSkillResource.GetSkillId();
                ActorDataSkill actorDataSkill = SingletonMonoBehaviour<Library<string, ActorDataSkill>>.Instance.GetLibraryElement(id);
                if (actorDataSkill != null)
                {
                    if (actorDataSkill.m_IsActOut)
                    {
                        m_ActOutSkills.Add(actorDataSkill);
                    }
                    else
                    {
                        Debug.LogErrorFormat("ActOut: ActorDataSkill for {0} does not have m_IsActOut set to true not equipping for {1}", id, actorResource.name);
                    }
                }
                else
                {
                    Debug.LogErrorFormat("ActOut: No ActorDataSkill for {0}, not equipping for {1}", id, actorResource.name);
                }
            }

            if (m_ActOutSkills.Count > 0)
            {
                foreach (string tag in LibraryActOutDefinition.LibraryActOutDefinitionInstance.AllAdditionalSkillTags)
                {
                    bool hasTag = false;
                    foreach (ActorDataSkill actOutSkill in m_ActOutSkills)
                    {
                        if (ListUtils.Contains(actOutSkill.m_Tags, tag))
                        {
                            hasTag = true;
                            break;
                        }
                    }

                    if (hasTag == false)
                    {
                        Debug.LogErrorFormat("ActOut: ActorDataSkill with tag {0} does not have exist on actor {1}", tag, actorResource.name);
                    }
                }
            }
        }
        #endregion
    }
}
