/*
 * Keeps the roster-side state of an actor: character-sheet notification flags, team membership,
 * cosmetic choices, run lifecycle, loadout selection, checks of whether buff, effect and act-out
 * data suit its class, and many read-only accessors. CheckForCharacterSheetNotifications
 * recomputes the two notification flags from trinkets, unviewed relationships and skills, buffs,
 * combat item skills and quirks, and the Set...Viewed methods clear that pending state piece by
 * piece. OnAddedToTeam and OnRemovedFromTeam work as a pair: the first links battle modifier data,
 * position, rank, controller and listeners, and the second tears them down. OnRunPersist ends a
 * run and then calls OnRunReset, which strips run-granted content, goals, unlocks and counts
 * before restoring full HP and zero stress. The validity checks recurse between buffs and effects,
 * and reject relationship content for classes whose m_IsRelationshipValid is false.
 */
using Assets.Code.ActOut;
using Assets.Code.Actor.ActorContainer;
using Assets.Code.Actor.ActorController;
using Assets.Code.AI;
using Assets.Code.Boss;
using Assets.Code.Buff;
using Assets.Code.Combat;
using Assets.Code.Data;
using Assets.Code.Dot;
using Assets.Code.Effect;
using Assets.Code.Game;
using Assets.Code.Item;
using Assets.Code.Library;
using Assets.Code.Map.Generation;
using Assets.Code.Map.Generation.Row;
using Assets.Code.Quirk;
using Assets.Code.Run;
using Assets.Code.Rules;
using Assets.Code.Skill;
using Assets.Code.Source;
using Assets.Code.Torch;
using Assets.Code.Token;
using Assets.Code.Utils;
using Assets.Code.Utils.Serialization;
using UnityEngine;
using Assets.Code.Campaign;
using Assets.Code.Loadout;
using Assets.Code.Trinket;
using Assets.Code.Unlock;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Assets.Code.Actor
{
    ////////////////////////////////////////////////////////////////////////////////////

    public partial class ActorInstance : ILibraryElement<uint>, IReadOnlyActorInstance
    {
        /// <summary>
        /// Scores the player's route pick against the precomputed m_CalcuatedRouteChoice. With
        /// nothing stored, the result is NEUTRAL and no effect runs. Otherwise a match gives
        /// POSITIVE and a mismatch gives NEGATIVE. The driving rules then supply the effects for
        /// that outcome, which are applied to this actor with ROUTE_CHOICE as their source.
        /// </summary>
        public RouteChoiceResult ApplyRouteChoiceResults(NodeType routeChoice)
        {
            RouteChoiceResult result = RouteChoiceResult.NEUTRAL;

            if (m_CalcuatedRouteChoice != null)
            {
                bool isCorrect = m_CalcuatedRouteChoice == routeChoice;
                if (isCorrect)
                {
                    result = RouteChoiceResult.POSITIVE;
                }
                else
                {
                    result = RouteChoiceResult.NEGATIVE;
                }

                IReadOnlyList<EffectDefinition> effect = RulesManager.GetRules<DrivingRules>().GetRouteChoiceEffects(isCorrect);

                EffectApply.Apply(new AppliedEffects.Input<EffectDefinition>(effect, this), SourceType.ROUTE_CHOICE);
            }


            // The stored choice is cleared in every case, so calling again before a new choice is
            // calculated returns NEUTRAL and applies nothing.
            m_CalcuatedRouteChoice = null;

            return result;
        }

        public void SetCharacterSheetViewed()
        {
            m_ViewedNotificationsInCharacterSheet = true;
        }
        

        /// <summary>
        /// Clears every pending relationship guid, which removes that reason for the sheet
        /// notification on the next CheckForCharacterSheetNotifications.
        /// </summary>
        public void SetCharacterSheetRelationshipViewed()
        {
            m_UnviewedRelationshipGuids.Clear();
        }

        /// <summary>
        /// Viewing the skills tab marks it seen and drops all pending new skill ids at once;
        /// ViewSkill drops them one at a time.
        /// </summary>
        public void SetCharacterSheetSkillsTabViewed()
        {
            m_ViewedCharacterSheetSkillsTab = true;
            m_UnviewedNewSkillIds.Clear();
        }

        public void ViewSkill(string skillId)
        {
            // Removing an id that is not in the list leaves the list unchanged.
            m_UnviewedNewSkillIds.Remove(skillId);
        }

        public bool GetHasNewConditions()
        {
            // Returns true at the first unviewed buff flagged as a character-sheet condition. An
            // empty container, or buffs that are all viewed or unflagged, gives false.
            foreach (BuffInstance buffInstance in m_BuffContainer.GetInstances())
            {
                if (!buffInstance.IsViewed() && buffInstance.IsCharacterSheetCondition == true)
                {
                    return true;
                }
            }
            return false;
        }

        public bool GetHasNewQuirks()
        {
            // A null quirk container counts as having no new quirks.
            if (QuirkContainer != null)
            {
                foreach (QuirkInstance quirk in QuirkContainer.GetInstances())
                {
                    if (quirk.IsNew())
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Calls View on each quirk; with a null container it does nothing.
        /// </summary>
        public void SetQuirksViewed()
        {
            if (QuirkContainer != null)
            {
                foreach (QuirkInstance quirkInstance in QuirkContainer.GetInstances())
                {
                    quirkInstance.View();
                }
            }
        }

        /// <summary>
        /// Only party members are updated; for other actors the flags keep their previous values.
        /// Both flags start as viewed, and each pending item sets one or both back to false, so the
        /// order of the checks does not change the outcome. For example, an actor with one unviewed
        /// new skill ends with both flags false, while one with only a new quirk ends with just the
        /// general flag false.
        /// </summary>
        public void CheckForCharacterSheetNotifications()
        {
            CampaignBhv campaignBhv = CampaignBhv.Instance;
            Roster roster = campaignBhv.Roster;

            bool isActorInParty = roster.GetIsActorInParty(this.m_ActorGuid);

            if (isActorInParty)
            {
                m_ViewedNotificationsInCharacterSheet = true;
                m_ViewedCharacterSheetSkillsTab = true;

                // Equippable trinkets in the run's player inventory affect only the general sheet
                // flag, not the skills tab flag.
                if (RunBhv.Instance.PlayerInventory.HasEquippableTrinketsForActor(this))
                {
                    m_ViewedNotificationsInCharacterSheet = false;
                }

                if (m_UnviewedRelationshipGuids.Count > 0)
                {
                    m_ViewedNotificationsInCharacterSheet = false;
                }

                if (m_UnviewedNewSkillIds.Count > 0)
                {
                    m_ViewedNotificationsInCharacterSheet = false;
                    m_ViewedCharacterSheetSkillsTab = false;
                }

                if (GetHasNewConditions())
                {
                    m_ViewedNotificationsInCharacterSheet = false;
                }

                // Combat item skills that can be equipped raise both the general flag and the
                // skills tab flag, the same as new skills do.
                if (CanEquipCombatItemSkills())
                {
                    m_ViewedNotificationsInCharacterSheet = false;
                    m_ViewedCharacterSheetSkillsTab = false;
                }

                if (GetHasNewQuirks())
                {
                    m_ViewedNotificationsInCharacterSheet = false;
                }
            }
        }

        /// <summary>
        /// The team is stored first because the battle modifier check and later steps read m_Team.
        /// The modifier's data is linked into m_BattleActorData only when the actor has at least
        /// one of the modifier's tags and, if m_TeamActorLimit is positive, the team holds no more
        /// actors than that limit. For example, a limit of 3 with 4 actors on the team leaves it
        /// unlinked.
        /// </summary>
        public void OnAddedToTeam(Team team, int teamPosition, int newRank, ActorControllerBase actorController, bool isLoad)
        {
            m_Team = team;

            if (m_Team.BattleModifier != null)
            {
                bool isValid = true;
                isValid &= ListUtils.ContainsAny(m_Team.BattleModifier.Tags, GetActiveTags());
                if (m_Team.BattleModifier.m_TeamActorLimit > 0)
                {
                    isValid &= team.GetNumberOfActors() <= m_Team.BattleModifier.m_TeamActorLimit;
                }

                if (isValid)
                {
                    m_BattleActorData.AddChild(team.BattleModifier.DataContainer);
                }
            }

            // Battle setup runs only when the actor is not already flagged as in battle.
            if (m_IsInBattle == false)
            {
                OnBattleStart();
            }

            SetTeamPosition(teamPosition, true, false);

            SetFrontRank(newRank);
            SetActorController(actorController);

            // A paused stats refresh is resumed only after position, rank and controller are in
            // place.
            if (m_IsRefreshStatsPaused)
            {
                UnpauseRefreshStats(false);
            }

            AddTeamEventListeners();

        }
        /// <summary>
        /// Reverses OnAddedToTeam, and also clears the pending-removal flag.
        /// </summary>
        public void OnRemovedFromTeam()
        {
            m_ShouldRemoveFromTeam = false;

            //this needs to happen here so that destroying last actor doesn't lose their battle data.
            m_BattleActorData.Clear();
            
            // Positions and front rank are cleared only if the actor had a team. The flag passed
            // to ClearTeamPositions is true only for actors outside the party.
            if (m_Team != null)
            {
                m_Team = null;
                ClearTeamPositions(m_IsInParty == false);
                ClearFrontRank();
            }

            // The controller is destroyed and dropped so that a later OnAddedToTeam can set a new
            // one.
            if (m_ActorController != null)
            {
                m_ActorController.Destroy();
                m_ActorController = null;
            }

            RemoveTeamEventListeners();
        }

        /// <summary>
        /// Finds this actor in its team's list, or in the roster's party list when it has no team.
        /// The front neighbour is at the previous index and the back neighbour at the next. For
        /// example, at index 0 the front index becomes -1 and the result is null. If the actor is
        /// not found, the index stays -1 and null is returned; the neighbouring slot itself may
        /// also hold null.
        /// </summary>
        public ActorInstance GetNeighborActor(bool isFrontNeighbor)
        {
            ActorInstance result = null;

            IReadOnlyList<ActorInstance> actors = null;
            if (m_Team != null)
            {
                actors = m_Team.Actors;
            }
            else
            {
                actors = CampaignBhv.Instance.Roster.GetPartyActors();
            }


            int actorCount = actors.Count;
            int index = -1;
            for (int i = 0; i < actorCount; i++)
            {
                ActorInstance curActor = actors[i];
                if (curActor != null && curActor.ActorGuid == m_ActorGuid)
                {
                    index = i;
                    if (isFrontNeighbor)
                    {
                        index--;
                    }
                    else
                    {
                        index++;
                    }
                    break;
                }
            }
            
            if (index >= 0 && index < actorCount)
            {
                result = actors[index];
            }


            return result;
        }

        /// <summary>
        /// Asks the skins database singleton whether any cosmetic exists for the given actor
        /// resource.
        /// </summary>
        public bool GetHasActorSkins(ResourceDatabaseActorSkins resourceDatabaseActorSkins,
            ResourceActor resourceActor)
        {
            return Singleton<ResourceDatabaseActorSkins>.Instance.HasCosmeticForActor(resourceActor);
        }

        /// <summary>
        /// Stores only the asset name; null clears the skin.
        /// </summary>
        public void SetSkin(IResourceActorArt skin)
        {
            m_ActorSkinId = skin != null ? skin.name : null;
        }


        public bool GetHasActorWeaponKits(ResourceDatabaseActorWeaponKits resourceDatabaseActorWeaponKits,
            ResourceActor resourceActor)
        {
            return Singleton<ResourceDatabaseActorWeaponKits>.Instance.HasCosmeticForActor(resourceActor);
        }

        public void SetWeaponKit(IResourceActorArt weaponKit)
        {
            m_ActorWeaponKitId = weaponKit != null ? weaponKit.name : null;
        }

        public void SetActorPalette(ResourceActorPalette actorPalette)
        {
            m_ActorPaletteId = actorPalette != null? actorPalette.name : null;
        }
        
        public void SetActorPalette(string paletteId)
        {
            m_ActorPaletteId = paletteId;
        }

        /// <summary>
        /// Skin and weapon kit are both reset first, so at most one of them is set afterwards. A
        /// skin also clears the palette, while a weapon kit keeps the current palette. Null or any
        /// other art type leaves both cleared.
        /// </summary>
        public void SetActorArt(IResourceActorArt resourceActorArt)
        {
            m_ActorSkinId = null;
            m_ActorWeaponKitId = null;

            switch (resourceActorArt)
            {
                case ResourceActorSkin resourceActorSkin:
                    SetSkin(resourceActorSkin);
                    SetActorPalette((ResourceActorPalette)null);
                    break;
                case ResourceActorWeaponKit resourceActorWeaponKit:
                    SetWeaponKit(resourceActorWeaponKit);
                    break;
            }
        }

        /// <summary>
        /// The in-run flag is set before run data is linked, and OnRunPersist relies on this flag
        /// to know whether a run still needs ending.
        /// </summary>
        private void OnRunStart()
        {
            m_IsInRun = true;
            
            OnAddedToRun();
        }


        private void OnRunEnd()
        {
            m_IsInRun = false;
            OnRemovedFromRun();
        }


        /// <summary>
        /// Records a survived run under the defeated boss's id; without a boss, nothing is counted.
        /// </summary>
        public void OnRunSurvive(BossDefinition defeatedBossDefinition)
        {
            if (defeatedBossDefinition != null)
            {
                IncrementActorCount(ActorCountType.RUN_SURVIVE, defeatedBossDefinition.m_Id, 1);
            }
        }

        /// <summary>
        /// Acts only while the actor is flagged as in a run. OnRunEnd clears that flag, so repeated
        /// calls do nothing until OnRunStart runs again.
        /// </summary>
        public void OnRunPersist()
        {
            if (m_IsInRun)
            {
                OnRunEnd();
                OnRunReset();
            }
        }

        /// <summary>
        /// Strips everything the run granted: run-sourced dots, tokens and buffs, trinkets, the
        /// combat skill inventory and battle tracking.
        /// </summary>
        public void OnRunReset()
        {
            m_DotContainer.RemoveAllInstances(SourceType.RUN, null, 0u, false);
            m_TokenContainer.RemoveAllInstances(SourceType.RUN, null, 0u, false);
            m_BuffContainer.RemoveAllInstances(SourceType.RUN, null, 0u, false);
            m_TrinketInventory.Clear();

            m_CombatSkillInventory.Clear();
            
            ClearBattleTracking();

            // The current path is kept so its run goals can be marked incomplete again, and so it
            // can be reapplied after skill upgrades are removed under the default path.
            ActorDataPath originalActorDataPath = m_ActorDataPath;
            if (originalActorDataPath != null && originalActorDataPath.ActorDataRunGoals != null)
            {
                foreach (SourceDefinition<RunGoalDefinition> runGoal in originalActorDataPath
                           .ActorDataRunGoals.SourceRunGoals)
                {
                    m_CompletedRunGoalIds.Remove(runGoal.Definition.m_Id);
                }
            }
            SetActorPathToDefault();
            
            
            // Upgrade removal reads m_UnlockContainer, so it must run before that container is
            // cleared below.
            for (int index = 0; index < m_CombatSkills.Count; index++)
            {
                SkillInstance skillInstance = m_CombatSkills[index];
                skillInstance.TryRemoveUpgrades(m_UnlockContainer, null);
                skillInstance.ClearSkillModifier();
            }

            SetActorPath(originalActorDataPath, false);
            
            m_UnlockContainer.Clear();
            
            // Only count types flagged m_IsResetOnRunSurvive are reset; all other counts carry
            // across runs.
            foreach (ActorCountType actorCountType in CustomEnum<ActorCountType>.GetInstances())
            {
                if (actorCountType.m_IsResetOnRunSurvive)
                {
                    ResetActorCount(actorCountType);
                }
            }

            // Stats are refreshed either by resuming a paused refresh or directly, so that HpMax
            // below reflects the reset state.
            if (m_IsRefreshStatsPaused)
            {
                UnpauseRefreshStats(false);
            }
            else
            {
                RefreshStats();
            }

            // Full health and zero stress are set only after the stats settle.
            m_Hp = HpMax;
            m_Stress = 0;

            // A run goal that was already completed is dropped; an incomplete one is kept.
            if (m_RunGoalDefinition != null && GetIsRunGoalComplete(m_RunGoalDefinition))
            {
                m_RunGoalDefinition = null;
            }
        }

        /// <summary>
        /// For each potential class tag, links the torch data and the run value data for that tag
        /// when they exist, then the run manager's data. The run manager's data is linked even for
        /// an actor with no class. OnRemovedFromRun clears all of these links.
        /// </summary>
        private void OnAddedToRun()
        {
            if (m_ActorDataClass != null)
            {
                foreach (string tag in m_ActorDataClass.GetPotentialTags())
                {
                    TorchActorData torchActorData =
                        RunBhv.Instance.TorchManager.GetTorchActorData(tag);
                    if (torchActorData != null)
                    {
                        m_RunActorData.AddChild(torchActorData.ActorData);
                    }

                    DataContainer classActorData =
                        RunBhv.Instance.RunValues.GetActorData(tag);
                    if (classActorData != null)
                    {
                        m_RunActorData.AddChild(classActorData);
                    }
                }
            }

            m_RunActorData.AddChild(RunBhv.Instance.RunManager.ActorData);
        }


        private void OnRemovedFromRun()
        {
            m_RunActorData.Clear();
        }


        public bool GetIsDataExternalBuffsValid(DataExternalBuffs externalBuffs)
        {
            // True only if every buff is valid; a null argument or an empty buff list counts as
            // valid.
            bool isValid = true;
            if (externalBuffs != null)
            {
                foreach (BuffDefinition buffDefinition in externalBuffs.GetBuffs())
                {
                    isValid &= GetIsBuffValid(buffDefinition);
                }
            }
            return isValid;
        }
        

        /// <summary>
        /// A buff is valid when each of its stat types and all of its effects suit this class.
        /// Effects can hold buffs, so this recurses through GetIsEffectValid.
        /// </summary>
        public bool GetIsBuffValid(BuffDefinition buff)
        {
            bool isValid = true;
            if (buff.ActorDataStats != null)
            {
                foreach (ActorStatType actorStatType in buff.ActorDataStats.StatContainer.GetStatTypes())
                {
                    isValid &= GetIsStatTypeValid(actorStatType);
                }
            }

            isValid &= GetIsActorDataEffectsValid(buff.ActorDataEffects);
            
            return isValid;
        }

        /// <summary>
        /// Only the relationship tag chance stat is rejected, and only for a class with
        /// m_IsRelationshipValid false. Every other stat is valid. This reads m_ActorDataClass
        /// directly, so a class must be set.
        /// </summary>
        public bool GetIsStatTypeValid(ActorStatType actorStatType)
        {
            bool isValid = true;
            
            if (m_ActorDataClass.m_IsRelationshipValid == false && actorStatType == ActorStatType.AFFINITY_RELATIONSHIP_TAG_CHANCE_MODIFIER)
            {
                isValid = false;
            }

            return isValid;
        }

        /// <summary>
        /// Checks every effect in both the effect groups and the effect triggers. Null data or null
        /// lists count as valid.
        /// </summary>
        public bool GetIsActorDataEffectsValid(ActorDataEffects actorDataEffects)
        {
            bool isValid = true;
            
            if (actorDataEffects != null)
            {
                if (actorDataEffects.EffectGroups != null)
                {
                    foreach (EffectGroup<ActorDataEffectType> effectGroup in actorDataEffects.EffectGroups)
                    {
                        foreach (SourceDefinition<EffectDefinition> effectSource in effectGroup.SourceEffects)
                        {
                            isValid &= GetIsEffectValid(effectSource.Definition);
                        }
                    }
                }

                if (actorDataEffects.ActorEffectTriggers != null)
                {
                    foreach (ActorEffectTriggerDefinition actorEffectTrigger in actorDataEffects.ActorEffectTriggers)
                    {
                        foreach (SourceDefinition<EffectDefinition> effectSource in actorEffectTrigger.SourceEffects)
                        {
                            isValid &= GetIsEffectValid(effectSource.Definition);
                        }
                    }
                }
            }


            return isValid;
        }

        /// <summary>
        /// Checks the effects of every act-out; null data counts as valid.
        /// </summary>
        public bool GetIsActorDataActOutValid(ActorDataActOut actorDataActOut)
        {
            bool isValid = true;
            if (actorDataActOut != null)
            {
                foreach (SourceDefinition<ActOutDefinition> actOutSource in actorDataActOut.SourceActOuts)
                {
                    foreach (EffectDefinition effectDefinition in actOutSource.Definition.Effects)
                    {
                        isValid &= GetIsEffectValid(effectDefinition);
                    }
                }
            }
            return isValid;
        }

        /// <summary>
        /// An effect is invalid if any of its buffs is invalid or, for a class without
        /// relationships, if it changes affinity leaning. Like GetIsStatTypeValid, it needs
        /// m_ActorDataClass to be set.
        /// </summary>
        public bool GetIsEffectValid(EffectDefinition effect)
        {
            bool isValid = true;
            foreach (BuffDefinition buffDefinition in effect.Buffs)
            {
                isValid &= GetIsBuffValid(buffDefinition);
            }

            if (m_ActorDataClass.m_IsRelationshipValid == false && effect.HasAffinityLeaningChange)
            {
                isValid = false;
            }

            return isValid;
        }
        
        
        /// <summary>
        /// Returns false for a null skill. Otherwise it returns true when either battle-test editor
        /// pref is on, and the given default when neither is.
        /// </summary>
        internal static bool GetDefaultIsEquipSkillTest(ResourceSkillBase resourceSkill, bool defaultIsEquip)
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

        public void SetCurrentActorLoadoutGuid(uint actorLoadoutGuid)
        {
            m_CurrentActorLoadoutGuid = actorLoadoutGuid;
        }


        public uint GetCurrentActorLoadoutGuid()
        {
            return m_CurrentActorLoadoutGuid;
        }

        /// <summary>
        /// The guid is stored even when no loadout matches it; an unknown guid is logged as an
        /// error and nothing is applied to the actor.
        /// </summary>
        public void SetCurrentActorLoadout(uint actorLoadoutGuid, bool canChangePath)
        {
            SetCurrentActorLoadoutGuid(actorLoadoutGuid);
            
            ActorLoadout actorLoadout =
                PlayerLoadoutMgr.Instance.GetActorLoadout(actorLoadoutGuid);
            if(actorLoadout != null)
            {
                actorLoadout.SetActorFromLoadout(this, canChangePath);
            }
            else
            {
                Debug.LogError($"Actor: [{ActorDataId}-{m_ActorGuid}] trying to set current actor loadout to invalid actor loadout guid [{actorLoadoutGuid}]");        
            }
        }

        /// <summary>
        /// Passes isHidden for two arguments of AddActorLoadout and returns whatever that call
        /// returns.
        /// </summary>
        public uint CreateNewActorLoadout(bool isHidden)
        {
            return PlayerLoadoutMgr.Instance.AddActorLoadout(this, isHidden, isHidden);
        }

        public uint ActorGuid => m_ActorGuid;

        public string ActorSkinId => m_ActorSkinId;

        public string ActorWeaponKitId => m_ActorWeaponKitId;

        public string ActorPaletteId => m_ActorPaletteId;

        /// <summary>
        /// m_ActorDataIds lists class ids in order, and the last entry is the current one.
        /// </summary>
        public string ActorDataId => ListUtils.Last(m_ActorDataIds);
        
        public bool HasActorSkinSet()
        {
            return m_ActorSkinId != null;
        }

        public bool HasWeaponKitSet()
        {
            return m_ActorWeaponKitId != null;
        }

        public string LogString => $"{ActorDataId}-{ActorGuid}";

        public string DeathActorDataId => m_DeathActorDataId;

        public DeathsDoorCalculationResult LastDeathsDoorCalculationResult => m_LastDeathsDoorCalculationResult;

        public ActorDataClass ActorDataClass => m_ActorDataClass;

        public ActorDataClass PreviousActorDataClass
        {
            // Looks up the second-to-last id in the class library. With fewer than two ids, the
            // index is negative and the result is null; for example, a single id gives index -1.
            get
            {
                ActorDataClass result = null;
                string actorDataId = null;
                int index = m_ActorDataIds.Count - 2;
                if (index >= 0)
                {
                    actorDataId = m_ActorDataIds[index];
                }

                if (actorDataId != null)
                {
                    result = Library<string, Assets.Code.Actor.ActorDataClass>.Instance.GetLibraryElement(actorDataId);
                }

                return result;
            }
        }

        public ActorDataPath ActorDataPath => m_ActorDataPath;

        public BossModifierDefinition BossModifier => m_BossModifier;

        /// <summary>
        /// Defaults to 1 when no class is set.
        /// </summary>
        public int Size
        {
            get
            {
                int result = 1;
                if (m_ActorDataClass != null)
                {
                    result = m_ActorDataClass.m_Size;
                }
                return result;
            }
        }

        public bool[] Statuses => m_Statuses;

        public DataContainer ActorData => m_ActorData;

        public DataContainer BattleActorData => m_BattleActorData;

        public bool IsLiving => m_IsLiving;

        /// <summary>
        /// Returns -1 when the actor is not on a team.
        /// </summary>
        public int TeamIndex
        {
            get
            {
                int teamIndex = -1;
                if (m_Team != null)
                {
                    teamIndex = m_Team.m_TeamIndex;
                }
                return teamIndex;
            }
        }


        /// <summary>
        /// Logs an error but still returns -1 when no position has been set.
        /// </summary>
        public int TeamPosition
        {
            get
            {
                if (m_TeamPosition == -1)
                {
                    Debug.LogErrorFormat("ActorInstance: Trying to get team position before teamposition is set");
                }

                return m_TeamPosition;
            }
        }

        public int TargetTeamPosition => TeamPosition + m_TargetTeamPositionOffset;
        public int TargetTeamPositionOffset => m_TargetTeamPositionOffset;
        public int SortTeamPosition => m_SortTeamPosition;

        /// <summary>
        /// Adds both offsets to the sort position. For example, sort position 2, target offset 1
        /// and sort target offset 0 give 3.
        /// </summary>
        public int SortTargetTeamPosition =>
            SortTeamPosition + m_TargetTeamPositionOffset + m_SortTargetTeamPositionOffset;

        public float HpRaw => m_Hp;

        /// <summary>
        /// True only while the actor is in battle.
        /// </summary>
        public bool IsHpScalingRounded => m_IsInBattle;

        public float HpRounded => RoundHp(m_Hp);

        /// <summary>
        /// With no class, max HP comes from a battle-test editor pref instead of from stats.
        /// </summary>
        public float HpMax
        {
            get
            {
                float hpMax = 0.0f;
                if (m_ActorDataClass != null)
                {
                    hpMax = GetClampedStatValue(ActorStatType.HEALTH_MAX);
                }
                else
                {
                    hpMax = TextBasedEditorPrefs.GetFloat(TextBasedEditorPrefsBaseType.BATTLE_TEST_STUB_ACTOR_MAX_HP);
                }
                return hpMax;
            }
        }

        /// <summary>
        /// This is the raw HP ratio. With a max of zero, the float division gives infinity or NaN
        /// rather than throwing.
        /// </summary>
        public float HpPercent => HpRaw / HpMax;

        public bool IsAtHpMax => HpRounded >= HpMax;

        /// <summary>
        /// Displayed HP adds the summed max HP of the next classes, and the displayed max adds both
        /// the previous and next totals. For example, HP 10 of 20 with a previous total of 15 and a
        /// next total of 5 displays as 15 of 40.
        /// </summary>
        public float DisplayedHp => HpRounded + m_CombinedNextClassHpMax;

        public float DisplayedHpMax => HpMax + m_CombinedPreviousClassHpMax + m_CombinedNextClassHpMax;

        public float DisplayedHpPercent => DisplayedHp / DisplayedHpMax;

        public float Stress => m_Stress;

        public float StressMax => GetClampedStatValue(ActorStatType.STRESS_MAX);

        public bool IsAtStressMax => Stress >= StressMax;

        public ActorDataSkill RiposteSkill => m_RiposteSkill;

        public string SelectedSkillId => m_SelectedSkillId;

        public string ActOutSelectedSkillId => m_ActOutSelectedSkillId;

        public UnlockContainer UnlockContainer => m_UnlockContainer;

        public IReadOnlyList<IActorContainer> Containers => m_Containers;

        public TokenContainer TokenContainer => m_TokenContainer;

        public BuffContainer BuffContainer => m_BuffContainer;

        public DotContainer DotContainer => m_DotContainer;

        public QuirkContainer QuirkContainer => m_QuirkContainer;

        public IReadOnlyActorContainer<TokenInstance> ReadOnlyTokenContainer => m_TokenContainer;

        public IReadOnlyActorContainer<BuffInstance> ReadOnlyBuffContainer => m_BuffContainer;

        public IReadOnlyActorContainer<DotInstance> ReadOnlyDotContainer => m_DotContainer;

        public IReadOnlyActorContainer<QuirkInstance> ReadOnlyQuirkContainer => m_QuirkContainer;
        
        public ActorControllerBase Controller => m_ActorController;
        
        public string ActorName => m_ActorName;

        public AiRunner AiRunner => m_AiRunner;

        public NodeType CalculatedRouteChoice => m_CalcuatedRouteChoice;

        public bool ViewedCharacterSheetNotifications => m_ViewedNotificationsInCharacterSheet;

        public bool ViewedCharacterSheetSkillsTab => m_ViewedCharacterSheetSkillsTab;

        public List<uint> UnviewedRelationshipGuids => m_UnviewedRelationshipGuids;

        public List<string> UnviewedNewSkills => m_UnviewedNewSkillIds;

        public int CurrentBattleDeathblowCheckCount => m_CurrentBattleDeathblowCheckCount;
        
        public RunGoalDefinition RunGoal => m_RunGoalDefinition;
    }

}
