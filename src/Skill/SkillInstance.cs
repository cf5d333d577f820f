/*
 * Per-actor state of one skill: its current id, where it came from, whether it is unlocked, its
 * equip flag and position in an equip group, and at most one SkillModifierInstance. Equip changes
 * call SkillUtils so that the group's equipped orders are renumbered from 1 with no gaps. Upgrades
 * form a chain of UnlockDefinitions whose requirements point back to earlier skill ids.
 * TryRemoveUpgrades walks that chain and rewrites the skill id back to its base form. FromJson
 * restores fields one by one and then re-checks the unlock flag against the current profile.
 */
using System.Collections.Generic;
using Assets.Code.Actor;
using Assets.Code.Affinity;
using Assets.Code.Effect;
using Assets.Code.Library;
using Assets.Code.Profile;
using Assets.Code.Source;
using Assets.Code.Unlock;
using Assets.Code.Utils;
using Assets.Code.Utils.Serialization;
using Newtonsoft.Json.Linq;
#nullable enable

namespace Assets.Code.Skill
{
    public class SkillInstance : IJsonSerializable
    {
        public string SkillId { get { return m_SkillId; } }
        public SkillModifierInstance? SkillModifier { get { return m_SkillModifier; } }

        /// <summary>
        /// Not readonly because TryRemoveUpgrades rewrites it while walking back down the upgrade
        /// chain.
        /// </summary>
        private string m_SkillId;
        public readonly SourceType m_SourceType;
        public readonly bool m_IsAlwaysEquipped;
        private bool m_IsUnlocked;

        private bool m_IsEquipped;
        private int m_EquippedOrder; // 1 is bottom of equip group
        private SkillModifierInstance? m_SkillModifier;

        private SkillInstance() { }
        public SkillInstance(string skillId, SourceType sourceType, bool isAlwaysEquipped, bool isStartringUnlocked) : this()
        {
            m_SkillId = skillId;
            m_SourceType = sourceType;
            m_IsAlwaysEquipped = isAlwaysEquipped;
            // Always-equipped skills start equipped. Other skills start unequipped with an order
            // of 0.
            m_IsEquipped = m_IsAlwaysEquipped;
            m_IsUnlocked = isStartringUnlocked;
        }

        /// <summary>
        /// False when the skill is always equipped, or when its modifier's definition forces it to
        /// stay equipped.
        /// </summary>
        public bool GetCanChangeEquip()
        {
            bool canChangeEquip = true;
            canChangeEquip &= !m_IsAlwaysEquipped;
            if (m_SkillModifier != null)
                canChangeEquip &= !m_SkillModifier.m_SkillModifierDefinition.m_IsForceEquip;
            return canChangeEquip;
        }
        /// <summary>
        /// Equipping places this skill just above the group's current highest order. Unequipping
        /// resets its order to 0. The group is then renumbered even when the flag did not change.
        /// Example: orders 1, 2 and 3, where the skill at order 1 is unequipped, become 0 for that
        /// skill and 1 and 2 for the others.
        /// </summary>
        public void SetIsEquipped(bool isEquipped, IReadOnlyList<SkillInstance> equipGroupSkillInstances)
        {
            if (m_IsEquipped != isEquipped)
            {
                m_IsEquipped = isEquipped;
                if (m_IsEquipped)
                    SetEquippedOrderToHighest(equipGroupSkillInstances, false);
                else
                    m_EquippedOrder = 0;
            }
            SkillUtils.UpdateEquippedOrder(equipGroupSkillInstances);
        }
        /// <summary>
        /// The new order is the group's highest order plus 1, so an empty group gives 1. Pass true
        /// to renumber the group at once.
        /// </summary>
        public void SetEquippedOrderToHighest(IReadOnlyList<SkillInstance> equipGroupSkillInstances, bool updateEquipGroupOrder)
        {
            int highestOrder = SkillUtils.GetHighestEquippedOrder(equipGroupSkillInstances);
            int newOrder = highestOrder + 1;
            SetEquippedOrder(newOrder);
            if (updateEquipGroupOrder)
                SkillUtils.UpdateEquippedOrder(equipGroupSkillInstances);
        }
        public bool GetIsEquipped() { return m_IsEquipped; }
        public int GetEquippedOrder() { return m_EquippedOrder; }
        public void SetEquippedOrder(int equippedOrder) { m_EquippedOrder = equippedOrder; }
        /// <summary>
        /// Copies only the equip state and the modifier reference. The modifier object ends up
        /// shared by both instances, and the id, source and unlock flag stay as they were.
        /// </summary>
        public void SetFromSource(SkillInstance sourceSkill)
        {
            m_IsEquipped = sourceSkill.m_IsEquipped;
            m_EquippedOrder = sourceSkill.m_EquippedOrder;
            SetSkillModifier(sourceSkill.m_SkillModifier);
        }

        public bool GetIsUnlocked() { return m_IsUnlocked; }
        public void SetIsUnlocked() { m_IsUnlocked = true; }

        /// <summary>
        /// Looks up the unlock by the current skill id. TryRemoveUpgrades instead uses the unlock
        /// id from the skill data.
        /// </summary>
        public bool GetIsUpgraded()
        {
            bool isUpgraded = false;

            UnlockDefinition currentUnlockDefinition = Library<string, UnlockDefinition>.Instance.GetLibraryElement(m_SkillId);
            if (currentUnlockDefinition != null)
            {
                if (currentUnlockDefinition.RequirementIds.Count > 0)
                    isUpgraded = true; // since we chain unlocks, an unlock with requirements means it has been upgraded
            }

            return isUpgraded;
        }

        /// <summary>
        /// Removes this level's unlock from the container and records it in outRemovedUnlocks, if
        /// either is given. It then switches m_SkillId to the first requirement that names a skill,
        /// and recurses. For a chain C→B→A it removes C's unlock, then B's, then A's if A has one,
        /// and leaves the id as A. The result is true if the first level stepped back at least
        /// once. m_SkillId must be a library skill, because that lookup is used without a null
        /// check.
        /// </summary>
        public bool TryRemoveUpgrades(UnlockContainer? unlockContainer, List<UnlockDefinition>? outRemovedUnlocks = null)
        {
            bool wasRemoved = false;

            ActorDataSkill actorDataSkill = Library<string, ActorDataSkill>.Instance.GetLibraryElement(m_SkillId);
            UnlockDefinition currentUnlockDefinition = Library<string, UnlockDefinition>.Instance.GetLibraryElement(actorDataSkill.GetUnlockId());

            if (currentUnlockDefinition != null)
            {
                if (unlockContainer != null)
                    unlockContainer.RemoveUnlock(currentUnlockDefinition);
				outRemovedUnlocks?.Add(currentUnlockDefinition);

                foreach (string requirementId in currentUnlockDefinition.RequirementIds)
                {
                    if (Library<string, ActorDataSkill>.Instance.GetHasLibraryKey(requirementId))
                    {
                        // Must be set before the recursive call, because the recursion reads
                        // m_SkillId to find the next level.
                        m_SkillId = requirementId;
                        TryRemoveUpgrades(unlockContainer, outRemovedUnlocks);
                        wasRemoved = true;
                        break;
                    }
                }
            }

            return wasRemoved;
        }

        public void SetSkillModifier(SkillModifierInstance? skillModifier)
        {
            m_SkillModifier = skillModifier;
        }
        public void ClearSkillModifier() { m_SkillModifier = null; }
        public bool CanSetSkillModifier() { return m_SkillModifier == null && m_IsAlwaysEquipped == false && m_IsUnlocked; } // for now, skills can only have ONE modifier
        public bool GetHasSkillModifier() {  return m_SkillModifier != null;  }
        /// <summary>
        /// Every one of source type, source id and source actor guid must match. The result is
        /// false when no modifier is set.
        /// </summary>
        public bool GetHasSkillModifierOfSource(SourceType sourceType, string sourceId, uint sourceActorGuid)
        {
            bool hasSkillModifierFromSource = false;

            if (GetHasSkillModifier())
            {
                hasSkillModifierFromSource = true;
                hasSkillModifierFromSource &= (m_SkillModifier!.m_SourceType == sourceType);
                hasSkillModifierFromSource &= (m_SkillModifier!.m_SourceId == sourceId);
                hasSkillModifierFromSource &= (m_SkillModifier!.m_SourceActorGuid == sourceActorGuid);
            }

            return hasSkillModifierFromSource;
        }
        /// <summary>
        /// Returns tags only for a relationship-sourced modifier whose relationship definition
        /// exists in the library. In every other case it returns null.
        /// </summary>
        public IReadOnlyList<string>? GetIsSkillModifierSourceTags()
        {
            IReadOnlyList<string>? modifierTags = null;
            if (GetHasSkillModifier() && m_SkillModifier!.m_SourceType == SourceType.RELATIONSHIP)
            {
                AffinityRelationshipDefinition? affinityRelationshipDefinition = Library<string, AffinityRelationshipDefinition>.Instance.GetLibraryElement(m_SkillModifier.m_SourceId);
                if (affinityRelationshipDefinition != null)
                    modifierTags = affinityRelationshipDefinition.m_Tags;
            }
            return modifierTags;
        }
        public bool GetHasSkillModifierWithForceEquip()
        {
            bool hasSkillModifierWithForceEquip = false;

            if (GetHasSkillModifier())
            {
                if (m_SkillModifier!.m_SkillModifierDefinition.m_IsForceEquip)
                    hasSkillModifierWithForceEquip = true;
            }

            return hasSkillModifierWithForceEquip;
        }

        public JToken ToJson()
        {
            return JsonSerializationUtils.PerFieldToJson<SkillInstance>(this);
        }

        /// <summary>
        /// A skill saved as locked is marked unlocked if the current profile already has its skill
        /// data's unlock id. A saved true is kept as it is.
        /// </summary>
        public static SkillInstance FromJson(JToken data)
        {
            SkillInstance skillInstance = null;
            skillInstance = JsonSerializationUtils.PerFieldFromJson<SkillInstance>(data);

            if (!skillInstance.m_IsUnlocked)
            {
                ActorDataSkill actorDataSkill = Library<string, ActorDataSkill>.Instance.GetLibraryElement(skillInstance.SkillId);
                if (actorDataSkill != null && ProfileBhv.Instance.GetCurrentProfile().GetIsUnlocked(actorDataSkill.GetUnlockId()))
                    skillInstance.SetIsUnlocked();
            }

            return skillInstance;
        }
    }
}
