/*
 * Manages one actor's combat skills: their equip state and limits, their skill modifiers, skill
 * replacements and unlock upgrades, and the combat-item and trinket inventories tied to them. Most
 * lookups scan m_CombatSkills by skill id and take the first match. m_CombatSkillReplacements
 * stores each original skill that a replacement displaced, along with its old index, so
 * RefreshSkillReplacements can put the originals back before it applies the actor data's
 * replacements again. Unlock upgrades and modifier changes must update both the live skill list
 * and those stored originals, so the two stay consistent.
 */
using System.Collections.Generic;
using UnityEngine;
using Assets.Code.Actor.Events;
using Assets.Code.Actor.ActorController;
using Assets.Code.Affinity;
using Assets.Code.Cost;
using Assets.Code.Data;
using Assets.Code.Game;
using Assets.Code.Item;
using Assets.Code.Library;
using Assets.Code.Math;
using Assets.Code.Math.Randomizer;
using Assets.Code.Memory;
using Assets.Code.Player;
using Assets.Code.Rules;
using Assets.Code.Run.Events;
using Assets.Code.Skill;
using Assets.Code.Source;
using Assets.Code.Token;
using Assets.Code.Trinket;
using Assets.Code.Unlock;
using Assets.Code.Utils;
using RedExternal;
using System;

namespace Assets.Code.Actor
{
    public partial class ActorInstance : ILibraryElement<uint>, IReadOnlyActorInstance
    {
        /// <summary>
        /// Equips or unequips the first skill whose id matches. Nothing happens if no skill
        /// matches, if that skill refuses equip changes, or if it is already in the requested
        /// state. In those cases no event fires either. Only equipping is checked against the
        /// limit, and a limit of 0 or less disables the check. For example, with a limit of 2 and
        /// two skills already equipped, an equip request is refused, but an unequip request still
        /// goes through.
        /// </summary>
        public void SetSkillEquipped(ref List<SkillInstance> skills, int equipLimit, string skillId, bool equip)
        {
            bool valid = true;
            SkillInstance skillInstance = null;

            foreach (SkillInstance skill in skills)
            {
                if (skill.SkillId == skillId)
                {
                    skillInstance = skill;
                    valid &= skillInstance.GetCanChangeEquip();
                    break;
                }
            }

            if (valid)
            {
                if (equip && equipLimit > 0)
                {
                    valid &= SkillUtils.GetNumberOfSkillsEquipped(skills) < equipLimit;
                }

                if (valid && skillInstance != null && skillInstance.GetIsEquipped() != equip)
                {
                    skillInstance.SetIsEquipped(equip, skills);
                    EventActorChangeSkillEquipped.Trigger(this.m_ActorGuid, skillId, equip);
                }
            }
        }

        public void SetCombatSkillEquipped(string skillId, bool equip)
        {
            // Without class data the limit is 0, which means SetSkillEquipped applies no cap.
            int equipLimit = this.ActorDataClass != null ? this.ActorDataClass.m_EquippedCombatSkillLimit : 0;
            this.SetSkillEquipped(ref this.m_CombatSkills, equipLimit, skillId, equip);
        }

        /// <summary>
        /// Each requested base id equips the first combat skill that resolves to it through
        /// GetCombatBaseSkillId. The error is logged only when no skill maps to the id. A match
        /// that the equip limit then refuses still counts as handled.
        /// </summary>
        public void SetBaseCombatSkillIdsEquipped(IReadOnlyList<string> toEquipBaseCombatskillIds)
        {
            foreach (string toEquipBaseCombatSkillId in toEquipBaseCombatskillIds)
            {
                bool equippedCalculated = false;
                foreach (SkillInstance skillInstance in this.m_CombatSkills)
                {
                    string combatSkillBaseSkillId = this.GetCombatBaseSkillId(skillInstance);
                    if (toEquipBaseCombatSkillId == combatSkillBaseSkillId)
                    {
                        this.SetCombatSkillEquipped(skillInstance.SkillId, true);
                        equippedCalculated = true;
                        break;
                    }
                }

                if (!equippedCalculated)
                {
                    Debug.LogError("Skill: Failed to equip BaseCombatSkillId:[" + toEquipBaseCombatSkillId + "]");
                }
            }
        }

        /// <summary>
        /// Returns false both for an unequipped skill and for an id that matches no combat skill.
        /// </summary>
        public bool GetCombatSkillEquipped(string skillId)
        {
            bool equip = false;
            foreach (SkillInstance skillInstance in this.m_CombatSkills)
            {
                if (skillInstance.SkillId == skillId)
                {
                    equip = skillInstance.GetIsEquipped();
                    break;
                }
            }

            return equip;
        }

        public bool GetHasValidCombatSkillOfType(SkillType skillType)
        {
            return this.m_ActorController.CalculateValidCombatSkillTargetEntries(skillType, false);
        }

        /// <summary>
        /// Uses the typed overload, so the result also counts skills from the combat inventory or
        /// tokens when the skill type enables them.
        /// </summary>
        public bool GetHasEquippedCombatSkillOfType(SkillType skillType)
        {
            IReadOnlyList<string> equippedSkillIds = this.GetEquippedCombatSkillIds(skillType, true);
            return equippedSkillIds.Count > 0;
        }

        /// <summary>
        /// Returns equipped skill ids in equip order, without always-equipped skills, combat
        /// inventory items or token skills.
        /// </summary>
        public IReadOnlyList<string> GetEquippedCombatSkillIds()
        {
            return this.GetEquippedCombatSkillIds(null, false, false, false, false);
        }

        /// <summary>
        /// The predicate filters by the library data's skill type. The filter passes a skill when
        /// the battle-test pref that ignores skill type is set, when the skill has no library
        /// entry, or when skillType is null. The skill type's own flags decide whether inventory
        /// and token skills are appended.
        /// </summary>
        public IReadOnlyList<string> GetEquippedCombatSkillIds(SkillType skillType, bool includeAlwaysEquippedSkills)
        {
            return this.GetEquippedCombatSkillIds(skillInstance =>
            {   
                bool skillTypeCheck = true;
                if (!TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.BATTLE_TEST_IGNORE_SKILL_TYPE))
                {

                    ActorDataSkill actorDataSkill = LibraryActorDataSkill.Instance.GetLibraryElement(skillInstance.SkillId);
                    if (actorDataSkill != null && skillType != null)
                    {
                        skillTypeCheck &= actorDataSkill.m_Type == skillType;
                    }
                }
                return skillTypeCheck;
            }, false, true, skillType.m_IncludeCombatInventorySkills, skillType.m_IncludeTokenSkills);
        }

        /// <summary>
        /// Builds the list in three parts. First come the equipped combat skills, sorted by equip
        /// order. Then the combat inventory's item ids are appended, followed by the skill ids
        /// granted by tokens. The predicate and the always-equipped rule apply only to the first
        /// part. Inventory and token ids are appended unfiltered.
        /// </summary>
        public IReadOnlyList<string> GetEquippedCombatSkillIds(Predicate<SkillInstance> combatSkillIsValidPredicate, bool getBaseSkillIds, bool includeAlwaysEquippedSkills, bool includeCombatSkillInventory, bool includeTokenSkills)
        {
            // Ascending by equip order. For example, orders 3 and 1 give 2, which is positive, so
            // the skill with order 1 sorts first.
            int EquipSortPredicate(SkillInstance skillInstanceA, SkillInstance skillInstanceB)
            {
                return skillInstanceA.GetEquippedOrder() - skillInstanceB.GetEquippedOrder();
            }

            List<string> equippedCombatSkillIds = new List<string>();
            // Sorting a copy leaves the stored order of m_CombatSkills unchanged.
            List<SkillInstance> equippedCombatSkills = new List<SkillInstance>(this.m_CombatSkills);
            equippedCombatSkills.Sort(EquipSortPredicate);

            foreach (SkillInstance skillInstance in equippedCombatSkills)
            {
                bool valid = true;
                if (skillInstance.m_IsAlwaysEquipped)
                {
                    valid &= includeAlwaysEquippedSkills;
                }

                if (combatSkillIsValidPredicate != null)
                {
                    valid &= combatSkillIsValidPredicate(skillInstance);
                }

                if (valid && skillInstance.GetIsEquipped())
                {
                    // Base ids undo replacements and unlock upgrades, so callers get the id of the
                    // skill the current one was derived from.
                    string skillId = getBaseSkillIds ? this.GetCombatBaseSkillId(skillInstance) : skillInstance.SkillId;
                    equippedCombatSkillIds.Add(skillId);
                }
            }

            if (includeCombatSkillInventory && this.m_CombatSkillInventory.GetNumberOfFilledSlots() > 0)
            {
                equippedCombatSkillIds.AddRange(this.m_CombatSkillInventory.GetItemIds());
            }

            if (includeTokenSkills)
            {
                for (int i = 0; i < this.m_TokenContainer.GetNumberOfInstances(); i++)
                {
                    TokenDefinition tokenDefinition = this.m_TokenContainer.GetDefinitionAtIndex(i);
                    if (tokenDefinition != null)
                    {
                        ActorDataSkill actorDataSkill = tokenDefinition.ActorDataSkill;
                        if (actorDataSkill != null)
                        {
                            equippedCombatSkillIds.Add(actorDataSkill.Id);
                        }
                    }
                }
            }

            return equippedCombatSkillIds;
        }

        /// <summary>
        /// Returns the base ids of the equipped, non-always-equipped combat skills, and nothing
        /// from the inventory or tokens.
        /// </summary>
        public IReadOnlyList<string> GetBaseEquippedCombatSkillIds()
        {
            return this.GetEquippedCombatSkillIds(null, true, false, false, false);
        }

        /// <summary>
        /// Returns ids in list order, whether or not the skills are equipped.
        /// </summary>
        public IReadOnlyList<string> GetUnlockedCombatSkillIds()
        {
            return this.GetSkillIds(this.m_CombatSkills, skillInstance => skillInstance.GetIsUnlocked());
        }

        /// <summary>
        /// Selects skills whose source type is PATH, meaning skills that came from a path upgrade.
        /// </summary>
        public IReadOnlyList<string> GetActorPathUpgradedSkillIds()
        {
            return this.GetSkillIds(this.m_CombatSkills, skillInstance => skillInstance.m_SourceType == SourceType.PATH);
        }

        private IReadOnlyList<string> GetSkillIds(List<SkillInstance> skills, Predicate<SkillInstance> skillPredicate)
        {
            List<string> skillIds = new List<string>();

            foreach (var skillInstance in skills)
            {
                if (skillPredicate(skillInstance))
                {
                    skillIds.Add(skillInstance.SkillId);
                }
            }

            return skillIds;
        }

        /// <summary>
        /// True if either a regular combat skill slot or the combat item slot can take another
        /// skill.
        /// </summary>
        public bool CanEquipSkills()
        {
            bool canEquipSkills = false;

            if (this.CanEquipCombatSkills())
            {
                canEquipSkills = true;
            }
            else if (this.CanEquipCombatItemSkills())
            {
                canEquipSkills = true;
            }

            return canEquipSkills;
        }

        /// <summary>
        /// True only when an equip slot is free and an unlocked skill remains to fill it. For
        /// example, with a limit of 3, 2 equipped and 4 unlocked, it returns true. With 2 equipped
        /// but only 2 unlocked, it returns false. Without class data the limit is set to the
        /// equipped count, so the result is always false.
        /// </summary>
        public bool CanEquipCombatSkills()
        {
            int totalEquipped = SkillUtils.GetNumberOfSkillsEquipped(this.m_CombatSkills);
            int league = 0;
            if (this.ActorDataClass != null)
            {
                league = this.ActorDataClass.m_EquippedCombatSkillLimit;
            }
            else
            {
                league = totalEquipped;
            }

            int totalUnlocked = this.GetUnlockedCombatSkillIds().Count;
            if (totalEquipped < league && totalEquipped < totalUnlocked)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// The combat item slot counts as equippable only while the actor holds no combat item and
        /// the run's player inventory has at least one item of the COMBAT type.
        /// </summary>
        public bool CanEquipCombatItemSkills()
        {
            if (this.m_CombatSkillInventory.GetNumberOfFilledSlots() < 1 &&
                SingletonMonoBehaviour<Run.RunBhv>.Instance.PlayerInventory.HasItemsOfType(ItemType.COMBAT))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// True as soon as any unlocked combat skill is listed as a requirement of some unlock
        /// definition.
        /// </summary>
        public bool HasUpgradeableSkills()
        {
            IReadOnlyList<string> skillIds = this.GetUnlockedCombatSkillIds();

            foreach (string skillId in skillIds)
            {
                IReadOnlyList<UnlockDefinition> unlockDefinitions = LibraryUnlock.GetUnlocksFromRequirementId(skillId);
                if (ListUtils.IsEmpty(unlockDefinitions) == false && unlockDefinitions.Count > 0)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns null when no combat skill has that id.
        /// </summary>
        public SkillInstance GetCombatSkillInstance(string skillId)
        {
            SkillInstance skillInstance = null;
            foreach (SkillInstance combatSkill in this.m_CombatSkills)
            {
                if (combatSkill.SkillId == skillId)
                {
                    skillInstance = combatSkill;
                    break;
                }
            }
            return skillInstance;
        }

        /// <summary>
        /// Skills that refuse equip changes stay equipped. Unlike SetSkillEquipped, this raises no
        /// equip-change event.
        /// </summary>
        public void UnequipAllPossibleCombatSkills()
        {
            foreach (var combatSkillInstance in this.m_CombatSkills)
            {
                if (combatSkillInstance.GetIsEquipped() && combatSkillInstance.GetCanChangeEquip())
                {
                    combatSkillInstance.SetIsEquipped(false, this.m_CombatSkills);
                }
            }
        }

        /// <summary>
        /// Walks back at most one replacement and then one unlock step. If the skill is the target
        /// of an active replacement, the displaced original's id is used. If that id is itself an
        /// unlock, the first requirement id is taken. For example, if A is replaced by X, X maps
        /// back to A, and if A is an upgrade requiring A0, the result is A0.
        /// </summary>
        public string GetCombatBaseSkillId(SkillInstance skillInstance)
        {
            string skillId = skillInstance.SkillId;
            SkillInstance combatReplacedSkill = this.GetCombatReplacedSkill(skillId);
            if (combatReplacedSkill != null)
            {
                skillId = combatReplacedSkill.SkillId;
            }

            UnlockDefinition unlockDefinition = LibraryUnlock.Instance.GetLibraryElement(skillId);
            if (unlockDefinition != null)
            {
                foreach (string requirementId in unlockDefinition.RequirementIds)
                {
                    skillId = requirementId;
                    break;
                }
            }

            return skillId;
        }

        /// <summary>
        /// True when the skill is the live replacement of baseSkillId, or is an unlock that lists
        /// baseSkillId among its requirements. Only one level of each is checked.
        /// </summary>
        public bool GetIsFromBaseSkillId(SkillInstance skillInstance, string baseSkillId)
        {
            bool valid = false;

            if (valid == false)
            {
                SkillInstance replacingSkill = this.GetCombatReplacingSkill(baseSkillId);
                valid = replacingSkill != null && replacingSkill.SkillId == skillInstance.SkillId;
            }

            if (valid == false)
            {
                UnlockDefinition unlockDefinition = LibraryUnlock.Instance.GetLibraryElement(skillInstance.SkillId);
                if (unlockDefinition != null)
                {
                    valid = unlockDefinition.RequirementIds.Contains(baseSkillId);
                }
            }

            return valid;
        }

        /// <summary>
        /// Picks a single combat skill to receive the modifier. Each eligible skill with a positive
        /// chance enters a weighted bag, using that chance as its weight. If the modifier forces
        /// equipping and the chosen skill is unequipped, a random changeable equipped skill is
        /// unequipped first to free a slot. The modifier is set on the chosen skill whether or not
        /// the equip succeeded. If no skill qualifies, nothing changes.
        /// </summary>
        public void AddSkillModifier(SkillModifierInstance skillModifier)
        {
            bool skillEquipOrderChanged = false;

            WeightedBag<SkillInstance> combatSkillWeightedBag = new WeightedBag<SkillInstance>();

            foreach (SkillInstance combatSkill in this.m_CombatSkills)
            {
                if(combatSkill.CanSetSkillModifier())
                {
                    ActorDataSkill combatDataSkill = LibraryActorDataSkill.Instance.GetLibraryElement(combatSkill.SkillId);
                    float chanceToApplySkillModifier = this.GetSkillModifierChance(combatDataSkill, skillModifier.m_SkillModifierDefinition);
                    RedDebug.Log(TextBasedEditorPrefsBaseType.SKILL_TAG, $"Skill Modifier: Chance:[{chanceToApplySkillModifier}] of adding {skillModifier.m_SkillModifierDefinition.m_Id} to [{this.ActorDataId}-{this.ActorGuid}] {combatSkill.SkillId}");

                    // Chance to add to list
                    if (chanceToApplySkillModifier > 0f)
                    {
                        // A chance of zero or below keeps the skill out of the draw entirely,
                        // rather than giving it zero weight.
                        combatSkillWeightedBag.AddValueWeight(combatSkill, chanceToApplySkillModifier);
                    }
                }
            }

            if (combatSkillWeightedBag.CanGetRandomValue())
            {
                SkillInstance combatSkillToModify = combatSkillWeightedBag.GetRandomValue(RandomIdentifier.SKILL_MODIFIER);
                if (skillModifier.m_SkillModifierDefinition.m_IsForceEquip)
                {
                    if (combatSkillToModify.GetIsEquipped())
                    {
                        // The skill is already equipped, so it keeps its slot, and only the equip
                        // order is refreshed at the end.
                        skillEquipOrderChanged = true;
                    }
                    else
                    {                   
                        Bag<SkillInstance> combatSkillBag = new Bag<SkillInstance>();
                        foreach (SkillInstance combatSkill in this.m_CombatSkills)
                        {
                            if (combatSkill.GetCanChangeEquip() && combatSkill.GetIsEquipped())
                            {
                                combatSkillBag.AddValue(combatSkill);
                            }
                        }

                        // If no equipped skill can be unequipped, the equip below still runs, and
                        // SetSkillEquipped applies the limit as usual.
                        if (combatSkillBag.CanGetRandomValue())
                        {
                            SkillInstance combatSkillToUnequip = combatSkillBag.GetRandomValue(RandomIdentifier.SKILL_MODIFIER);
                            this.SetCombatSkillEquipped(combatSkillToUnequip.SkillId, false);
                            RedDebug.Log(TextBasedEditorPrefsBaseType.SKILL_TAG, $"Skill Modifier: Unequipping [{this.ActorDataId}-{this.ActorGuid}] {combatSkillToUnequip.SkillId} to make room for skill modifier");
                        }

                        this.SetCombatSkillEquipped(combatSkillToModify.SkillId, true);
                    }
                }

                // set skill modifier after selecting the base skill
                combatSkillToModify.SetSkillModifier(skillModifier);
                RedDebug.Log(TextBasedEditorPrefsBaseType.SKILL_TAG, $"Skill Modifier: Adding {skillModifier.m_SkillModifierDefinition.m_Id} to [{this.ActorDataId}-{this.ActorGuid}] {combatSkillToModify.SkillId} from {skillModifier.m_SourceType.GetName()} - {skillModifier.m_SourceId}");

                // if replaced skill, have the conversion carry the modifier too
                foreach (SkillReplacementInstance skillReplacementInstance in this.m_CombatSkillReplacements)
                {
                    if (skillReplacementInstance.m_SourceDefinition.Definition.m_ToActorDataSkillId == combatSkillToModify.SkillId)
                    {
                        skillReplacementInstance.m_ReplacedSkill.SetSkillModifier(skillModifier);
                    }
                }
            }

            // make sure combat skill order is up to date with what we have equipped 
            if (skillEquipOrderChanged)
            {
                SkillUtils.UpdateEquippedOrder(this.m_CombatSkills);
            }
        }

        /// <summary>
        /// Adds three terms: the rule's base chance, the per-use bonus times the skill's use count,
        /// and the skill's own adjustment for this modifier definition. For example, with base 0.1,
        /// per-use 0.02, 5 uses and an adjustment of 0, the result is 0.2. Without skill data, only
        /// the base applies.
        /// </summary>
        private float GetSkillModifierChance(ActorDataSkill actorDataSkill, SkillModifierDefinition skillModifierDefinition)
        {
            float modifierChance = RulesManager.GetRules<AffinityRules>().m_SkillModifierChanceBase;

            if (actorDataSkill != null)
            {
                string skillHistoryId = actorDataSkill.SkillHistoryId;
                float nSkillUsed = this.GetActorCount(ActorCountType.SKILL_USE, skillHistoryId);
                modifierChance += nSkillUsed * RulesManager.GetRules<AffinityRules>().m_SkillModifierChancePerSkillUse;

                modifierChance += actorDataSkill.GetSkillModifierChanceModifier(skillModifierDefinition);
            }

            return modifierChance;
        }

        /// <summary>
        /// Clears every modifier from the given source, on both live skills and stored replaced
        /// originals. Otherwise a removed modifier would come back when a replacement is undone.
        /// </summary>
        public void RemoveSkillModifier(SourceType sourceType, string sourceId, uint sourceActorGuid)
        {
            foreach (SkillInstance combatSkill in this.m_CombatSkills)
            {
                if (combatSkill.GetHasSkillModifierOfSource(sourceType, sourceId, sourceActorGuid))
                {
                    combatSkill.ClearSkillModifier();
                }
            }

            // if replaced skill, have the conversion remove the modifier too
            foreach (SkillReplacementInstance skillReplacementInstance in this.m_CombatSkillReplacements)
            {
                if (skillReplacementInstance.m_ReplacedSkill.GetHasSkillModifierOfSource(sourceType, sourceId, sourceActorGuid))
                {
                    skillReplacementInstance.m_ReplacedSkill.ClearSkillModifier();
                }
            }
        }

        /// <summary>
        /// Finds a combat skill whose modifier came from another actor in the relationship. The
        /// break leaves only the inner loop, so a match for a later actor guid overwrites an
        /// earlier one. Returns null if the connection has no relationship or no skill matches.
        /// </summary>
        public SkillInstance GetModifiedCombatSkillInstance(AffinityConnection affinityConnection)
        {
            SkillInstance modifiedSkillInstance = null;
            if (affinityConnection.GetHasRelationship())
            {
                foreach (uint actorGuid in affinityConnection.ActorGuids)
                {
                    if (actorGuid != this.m_ActorGuid)
                    {
                        foreach (var combatSkill in this.m_CombatSkills)
                        {
                            if (combatSkill.SkillModifier != null && combatSkill.SkillModifier.m_SourceActorGuid == actorGuid)
                            {
                                modifiedSkillInstance = combatSkill;
                                break;
                            }
                        }
                    }
                }
            }
            return modifiedSkillInstance;

        }

        //--------------------------------- Skill Replacements

        private void RefreshSkillReplacements(bool refundUnlockedSkills)
        {
            bool changedCombatSkills = false;

            foreach (SkillReplacementInstance skillReplacement in this.m_CombatSkillReplacements)
            {
                if (skillReplacement != null)
                {
                    bool replacedSkillSuccessfully = false;
                    int index = -1;

                    if (skillReplacement.m_SourceDefinition.Definition != null)
                    {
                        for (int i = 0; i < this.m_CombatSkills.Count; i++)
                        {
                            // Matching uses the replacement's target id, so a target that was
                            // later swapped out by an unlock upgrade is not found here and falls
                            // through to the insert below.
                            if (this.m_CombatSkills[i].SkillId == skillReplacement.m_SourceDefinition.Definition.m_ToActorDataSkillId) // look for base of skill replacement, not modified was upgraded which lost modifier
                            {
                                index = i;
                                break;
                            }
                        }
                    }
                    else
                    {
                        // The source definition is gone, so the stored original index is used
                        // instead. That index is checked against the list bounds here in the log
                        // line and again below.
                        index = skillReplacement.m_ReplacedSkillIndex;
                        Debug.LogError("Actor: Skill replacement has been removed so replacing " + (0 <= index && index < this.m_CombatSkills.Count ? this.m_CombatSkills[index].SkillId : "index " + index) + " with " + skillReplacement.m_ReplacedSkill.SkillId);
                    }

                    if (0 <= index && index < this.m_CombatSkills.Count)
                    {
                        this.ChangeSkillForSkillReplacement(ref this.m_CombatSkills, index, skillReplacement.m_ReplacedSkill);
                        replacedSkillSuccessfully = true;
                        changedCombatSkills = true;
                    }

                    if (replacedSkillSuccessfully == false)
                    {
                        // The stored index is clamped to the list size. For example, a stored
                        // index of 5 with 3 skills inserts at position 3, which is the end.
                        int indexToInsert = MathUtils.Min(skillReplacement.m_ReplacedSkillIndex, this.m_CombatSkills.Count);
                        this.m_CombatSkills.Insert(indexToInsert, skillReplacement.m_ReplacedSkill);
                    }
                }
            }
            // The stored originals have all been restored or inserted, so the list is rebuilt
            // below from the current data.
            this.m_CombatSkillReplacements.Clear();

            if (refundUnlockedSkills)
            {
                this.RefundUnlockedSkills(ref this.m_CombatSkills);
            }

            var skillReplacementContainer = this.ActorData.GetDataContainerSum<ActorDataSkillReplacement>(null, null);
            IReadOnlyList<SourceDefinition<SkillReplacementDefinition>> sourceSkillReplacements = skillReplacementContainer.SourceSkillReplacements;
            foreach (SourceDefinition<SkillReplacementDefinition> skillReplacementDefinition in sourceSkillReplacements)
            {
                for (int i = 0; i < this.m_CombatSkills.Count; i++)
                {
                    SkillInstance skillInstance = this.m_CombatSkills[i];
                    // Every skill whose id equals the replacement's from-id is swapped, and the
                    // loop keeps scanning after each swap.
                    if (skillInstance.SkillId == skillReplacementDefinition.Definition.m_FromActorDataSkillId)
                    {
                        SkillReplacementInstance skillReplacementInstance = new SkillReplacementInstance(skillInstance, i, skillReplacementDefinition);
                        this.m_CombatSkillReplacements.Add(skillReplacementInstance);

                        ActorDataSkill actorDataSkill = skillReplacementDefinition.Definition.ToActorDataSkill;
                        // The new skill takes the replacement's source type and the target data's
                        // always-equipped flag, but keeps the displaced skill's unlocked state.
                        SkillInstance newSkillInstance = new SkillInstance(actorDataSkill.Id, skillReplacementDefinition.SourceType, actorDataSkill.m_IsAlwaysEquipped, skillInstance.GetIsUnlocked());

                        this.ChangeSkillForSkillReplacement(ref this.m_CombatSkills, i, newSkillInstance);
                        changedCombatSkills = true;
                    }
                }
            }

            if (changedCombatSkills)
            {
                EventActorSkillReplacementsRefreshed.Trigger(this.m_ActorGuid);
            }
        }

        /// <summary>
        /// Puts newSkillInstance at skillIndex and copies the displaced skill's state onto it. The
        /// unlock container is kept in step: the old skill's unlock id is removed if it was
        /// upgraded, and the new skill's unlock id is added if it is upgraded.
        /// </summary>
        private void ChangeSkillForSkillReplacement(ref List<SkillInstance> skills, int skillIndex, SkillInstance newSkillInstance)
        {
            SkillInstance conversionSkillInstance = skills[skillIndex];
            skills[skillIndex] = newSkillInstance;
            newSkillInstance.SetFromSource(conversionSkillInstance);

            if (conversionSkillInstance.GetIsUpgraded())
            {
                ActorDataSkill oldSkillActorDatdSkill = LibraryActorDataSkill.Instance.GetLibraryElement(conversionSkillInstance.SkillId);
                m_UnlockContainer.RemoveUnlock(oldSkillActorDatdSkill.GetUnlockId());
            }

            if (newSkillInstance.GetIsUpgraded())
            {
                ActorDataSkill newSkillActorDatdSkill = LibraryActorDataSkill.Instance.GetLibraryElement(newSkillInstance.SkillId);
                m_UnlockContainer.AddUnlock(newSkillActorDatdSkill.GetUnlockId());
            }
        }

        /// <summary>
        /// Returns the original skill displaced by the replacement whose target id matches, taking
        /// the first match. Returns null if there is none.
        /// </summary>
        private SkillInstance GetCombatReplacedSkill(string replacingSkillId)
        {
            SkillInstance skillInstance = null;
            foreach (SkillReplacementInstance skillReplacement in this.m_CombatSkillReplacements)
            {
                skillReplacement.m_SourceDefinition.GetContent();

                if (skillReplacement.m_SourceDefinition.GetContent().m_ToActorDataSkillId == replacingSkillId)
                {
                    skillInstance = skillReplacement.m_ReplacedSkill;
                    break;
                }
            }
            return skillInstance;
        }

        /// <summary>
        /// No break, so the last matching replacement wins. The target is looked up by id in the
        /// live skills, so the result is null if that skill is no longer present.
        /// </summary>
        private SkillInstance GetCombatReplacingSkill(string replacedSkillId)
        {
            SkillInstance skillInstance = null;

            foreach (SkillReplacementInstance skillReplacement in this.m_CombatSkillReplacements)
            {
                SkillReplacementDefinition skillReplacementDefinition = skillReplacement.m_SourceDefinition.GetContent();
                if (skillReplacementDefinition.m_FromActorDataSkillId == replacedSkillId)
                {
                    skillInstance = this.GetCombatSkillInstance(skillReplacementDefinition.m_ToActorDataSkillId);
                }
            }

            return skillInstance;
        }

        #region Combat Skill Inventory

        public ItemInventory GetCombatSkillInventory()
        {
            return this.m_CombatSkillInventory;
        }

        public IReadOnlyList<string> GetCombatSkillInventoryIds()
        {
            return this.m_CombatSkillInventory.GetItemIds();
        }

        /// <summary>
        /// Compares against the skill id of each item's skill data, not the item id.
        /// </summary>
        public bool HasCombatSkillItemWithId(string skillId)
        {
            foreach (var combatSkilLInventoryItemInstance in this.m_CombatSkillInventory.GetValidItems())
            {
                if (combatSkilLInventoryItemInstance.GetItemDefinition().GetActorDataSkill().Id == skillId)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the quantity of the first valid item whose item id matches, or 0 if none does.
        /// </summary>
        public int GetItemCountFromSkillId(string skillId)
        {
            int count = 0;
            foreach (IReadOnlyItemInstance item in m_CombatSkillInventory.GetValidItems())
            {
                if (item.GetItemDefinition().m_id == skillId)
                {
                    return item.GetQty();
                }
            }
            return count;
        }

        /// <summary>
        /// Only the first item with a matching id is considered. A non-consumable match stops the
        /// search without removing anything. The battle-test infinite-items pref skips removal
        /// altogether.
        /// </summary>
        public void RemoveOneUseOfCombatSkillItemIfConsumable(string skillId)
        {
            if (TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.BATTLE_TEST_INFINITE_COMBAT_ITEMS) == false)
            {
                foreach (var combatSkilLInventoryItemInstance in this.m_CombatSkillInventory.GetValidItems())
                {
                    ItemDefinition inventorySkillItemDefinition = combatSkilLInventoryItemInstance.GetItemDefinition();
                    if (inventorySkillItemDefinition.m_id == skillId)
                    {
                        if (inventorySkillItemDefinition.m_isConsumable)
                        {
                            this.m_CombatSkillInventory.RemoveItem(inventorySkillItemDefinition, 1);
                        }
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Items without skill data are rejected with an error log, because the combat inventory
        /// only holds items that grant a skill.
        /// </summary>
        public void AddCombatSkillInventoryItem(ItemDefinition combatSkillInventoryItemDefinition, int qty = 1)
        {
            if (combatSkillInventoryItemDefinition.GetActorDataSkill() != null)
            {
                bool initializeData = false;
                this.m_CombatSkillInventory.AddItems(combatSkillInventoryItemDefinition, qty, initializeData);
            }
            else
            {
                Debug.LogErrorFormat("Actor: Combat item [{0}] has no skill data so not adding to actor", combatSkillInventoryItemDefinition.m_id);
            }
        }

        #endregion

        #region Trinkets

        public ItemInventory GetTrinketInventory()
        {
            return this.m_TrinketInventory;
        }

        /// <summary>
        /// With no trinket, a trinket can always be equipped. With one, the run's player inventory
        /// must hold a trinket instance not already in the actor's inventory. With two or more, it
        /// returns false.
        /// </summary>
        public bool HasEquippableTrinkets()
        {
            ItemInventory actorTrinketInventory = this.GetTrinketInventory();
            int numberOfTrinkets = actorTrinketInventory.GetNumberOfFilledSlots();
            switch (numberOfTrinkets)
            {
                case 0:
                    return true;
                case 1:
                    PlayerItemInventory playerItemInventory = SingletonMonoBehaviour<Run.RunBhv>.Instance.PlayerInventory;
                    IReadOnlyList<IReadOnlyItemInstance> actorTrinketInventoryItems = actorTrinketInventory.GetValidItems();
                    foreach (IReadOnlyItemInstance playerItemInstance in playerItemInventory.GetValidItems())
                    {
                        if (playerItemInstance.GetItemDefinition().m_type == ItemType.TRINKET && actorTrinketInventoryItems.Contains(playerItemInstance) == false)
                        {
                            return true;
                        }
                    }
                    return false;
                case 2:
                default:
                    return false;
            }
        }

        #endregion

        public ItemInventory GetMemoryInventory()
        {
            return this.m_MemoryInventory;
        }

        /// <summary>
        /// The unlock is recorded before the swap, so the container already holds it when the skill
        /// list changes.
        /// </summary>
        public void UnlockSkill(UnlockDefinition unlockDefinition, SourceType sourceType)
        {
            this.m_UnlockContainer.AddUnlock(unlockDefinition);
            this.UnlockSwapSkillIds(ref this.m_CombatSkills, ref this.m_CombatSkillReplacements, unlockDefinition, sourceType);
        }

        /// <summary>
        /// Replaces the first skill whose id is a requirement of the unlock with a new unlocked
        /// instance. That instance keeps the old skill's state and always-equipped flag. If no
        /// skill qualifies, the unlock is appended as an always-equipped, unlocked skill. Any
        /// stored replacement targeting the old skill is rebuilt so that its original is upgraded
        /// too. For example, if A is replaced by X and X is upgraded to X+, the original becomes
        /// A+, which is the first unlock requiring A. The replacement then uses the A+ to X+
        /// definition.
        /// </summary>
        private void UnlockSwapSkillIds(ref List<SkillInstance> skills, ref List<SkillReplacementInstance> skillReplacements, UnlockDefinition unlockDefinition, SourceType sourceType)
        {
            bool skillFound = false;
            bool skillConversionErrors = false;

            int numSkills = skills.Count;
            for (int i = 0; i < numSkills; i++)
            {
                SkillInstance skill = skills[i];
                string requirementId = skill.SkillId;

                if (unlockDefinition.RequirementIds.Contains(requirementId))
                {
                    SkillInstance unlockedSkillInstance = new SkillInstance(unlockDefinition.m_Id, sourceType, skill.m_IsAlwaysEquipped, true);
                    unlockedSkillInstance.SetFromSource(skill);

                    int numSkillConversions = skillReplacements.Count;
                    for (int j = 0; j < numSkillConversions; j++)
                    {
                        SkillReplacementInstance skillReplacementInstance = skillReplacements[j];
                        // The replacement keeps its source type, source id and original index.
                        // Only the from-skill and the definition change.
                        if (skillReplacementInstance.m_SourceDefinition.Definition.m_ToActorDataSkillId == skill.SkillId)
                        {
                            // match the unlocks requirement with the skill conversions from, could change unlocks potentially changing conversion
                            string fromSkillId = skillReplacementInstance.m_SourceDefinition.Definition.m_FromActorDataSkillId;

                            // find the skill that is upgrading
                            string updatedFromSkillId = fromSkillId;
                            SkillReplacementDefinition skillReplacementDefinition = null;
                            IReadOnlyList<UnlockDefinition> requirementUnlockDefinitions = LibraryUnlock.GetUnlocksFromRequirementId(fromSkillId);
                            foreach (UnlockDefinition requirementUnlockDefinition in requirementUnlockDefinitions)
                            {
                                updatedFromSkillId = requirementUnlockDefinition.m_Id;
                                skillReplacementDefinition = LibrarySkillReplacement.GetSkillReplacement(updatedFromSkillId, unlockDefinition.m_Id);
                                break; // should only have 1
                            }

                            if (skillReplacementDefinition != null)
                            {
                                SkillInstance fromSkillInstance = new SkillInstance(updatedFromSkillId, skillReplacementInstance.m_SourceDefinition.SourceType, skillReplacementInstance.m_ReplacedSkill.m_IsAlwaysEquipped, skillReplacementInstance.m_ReplacedSkill.GetIsUnlocked());
                                SourceDefinition<SkillReplacementDefinition> definitionSource = new SourceDefinition<SkillReplacementDefinition>(skillReplacementDefinition, skillReplacementInstance.m_SourceDefinition.SourceType, skillReplacementInstance.m_SourceDefinition.SourceId);
                                SkillReplacementInstance newConversionInstance = new SkillReplacementInstance(fromSkillInstance, skillReplacementInstance.m_ReplacedSkillIndex, definitionSource);
                                skillReplacements[j] = newConversionInstance;
                            }
                            else
                            {
                                Debug.LogError("Skill Replacement: Found no skill replacement for " + updatedFromSkillId + " -> " + unlockDefinition.m_Id);
                                skillConversionErrors = true;
                                // A replacement with no upgraded definition is nulled here and
                                // removed after the loop, so the index j stays valid while
                                // iterating.
                                skillReplacements[j] = null;
                            }
                        }
                    }

                    skills[i] = unlockedSkillInstance;
                    skillFound = true;
                    break; //should only have 1
                }
            }

            if (skillFound == false)
            {
                SkillInstance skillInstance = new SkillInstance(unlockDefinition.m_Id, sourceType, true, true);
                skills.Add(skillInstance);
            }

            if (skillConversionErrors)
            {
                skillReplacements.RemoveAllNull();
            }
        }

        /// <summary>
        /// Each skill strips its upgrades from the unlock container and collects the unlocks that
        /// need a refund. Their costs are then summed and returned in one PATH-sourced receive.
        /// Unlocks without a cost add nothing.
        /// </summary>
        private void RefundUnlockedSkills(ref List<SkillInstance> skills)
        {
            List<UnlockDefinition> needsRefundUnlocks = new List<UnlockDefinition>();
            {
                int numSkills = skills.Count;
                for (int i = 0; i < numSkills; i++)
                {
                    skills[i].TryRemoveUpgrades(this.m_UnlockContainer, needsRefundUnlocks);
                }
            }

            CostSum costSpent = new CostSum();
            foreach (var refundUnlock in needsRefundUnlocks)
            {
                if (refundUnlock.CostDefinition != null)
                {
                    costSpent.Add(refundUnlock.CostDefinition);
                }
            }

            CostCalculation.AttemptReceiveCost(costSpent, SourceType.PATH);
        }

        /// <summary>
        /// A team position of -1 means unset.
        /// </summary>
        public bool GetIsTeamPositionSet()
        {
            return this.m_TeamPosition != -1;
        }
    }
}
