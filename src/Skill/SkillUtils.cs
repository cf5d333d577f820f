/*
 * Equip-group helpers for lists of SkillInstance. Counting and renumbering skip skills that are
 * always equipped, while GetHighestEquippedOrder reads every skill's order. UpdateEquippedOrder
 * sorts the equipped skills with UpdateEquippedOrderSortPredicate and reassigns orders 1 to n with
 * no gaps. SkillInstance calls it after every equip change.
 */
using System;
using System.Collections.Generic;
using Assets.Code.Math;
#nullable enable

namespace Assets.Code.Skill
{
	public static class SkillUtils
    {
		public static int GetNumberOfSkillsEquipped(this IReadOnlyList<SkillInstance> skills)
		{
			int numSkillsEquipped = 0;

			foreach (SkillInstance skillInstance in skills)
			{
				if (skillInstance.GetIsEquipped() && skillInstance.m_IsAlwaysEquipped == false)
					numSkillsEquipped++;
			}

			return numSkillsEquipped;
		}

        public static int GetHighestEquippedOrder(IReadOnlyList<SkillInstance> skills)
        {
            // Starts at 0, so an empty group or one with nothing equipped gives 0, and the next
            // equipped skill gets 1.
            int highestOrder = 0;

            foreach (SkillInstance skillInstance in skills)
                highestOrder = MathUtils.Max(skillInstance.GetEquippedOrder(), highestOrder);

            return highestOrder;
        }

        /// <summary>
        /// Skills whose modifier forces equipping sort after all others, and ties within each class
        /// are ordered by their current equipped order. For example, A forced at 1, B at 3 and C at
        /// 5 sort as B, C, A.
        /// </summary>
        public static int UpdateEquippedOrderSortPredicate(SkillInstance equippedSkillA, SkillInstance equippedSkillB)
        {
            int predicate = 0;

            if (equippedSkillA.GetHasSkillModifierWithForceEquip() && equippedSkillB.GetHasSkillModifierWithForceEquip())
                predicate = equippedSkillA.GetEquippedOrder() - equippedSkillB.GetEquippedOrder();
            else if (equippedSkillA.GetHasSkillModifierWithForceEquip())
                predicate = 1;
            else if (equippedSkillB.GetHasSkillModifierWithForceEquip())
                predicate = -1;
            else
                predicate = equippedSkillA.GetEquippedOrder() - equippedSkillB.GetEquippedOrder();

            return predicate;
        }

        public static void UpdateEquippedOrder(this IReadOnlyList<SkillInstance> skills)
        {
            List<SkillInstance> equippedSkills = new List<SkillInstance>();
            foreach (SkillInstance skillInstance in skills)
            {
                if (skillInstance.GetIsEquipped() && skillInstance.m_IsAlwaysEquipped == false)
                    equippedSkills.Add(skillInstance);
            }

            if (equippedSkills.Count > 0)
            {
                // List.Sort is not stable, so skills with equal orders in the same class may swap
                // places. The loop below then assigns 1, 2, 3 in sorted order, so B, C, A becomes
                // B=1, C=2, A=3.
                equippedSkills.Sort(UpdateEquippedOrderSortPredicate);
                int equippedOrder = 1;
                foreach (SkillInstance equippedSkillInstance in equippedSkills)
                {
                    equippedSkillInstance.SetEquippedOrder(equippedOrder);
                    equippedOrder++;
                }
            }
        }
    }
}
