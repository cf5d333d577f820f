/*
 * Combines several cost definitions into one object that also acts as a cost definition and an
 * item filter. The numeric getters add up every child's value at the same multiplier. The Has*
 * flags and the type, id and tag properties come only from the first child. GetCanAdd accepts a
 * cost only if it matches the first child on run value type, profile value type, item id and item
 * tag. Calling it before Add, which does no checking, keeps those properties true for every child.
 * An empty sum reports no costs, null identity values and zero totals.
 */
using Assets.Code.Item;
using Assets.Code.Profile;
using Assets.Code.Run;
using System.Collections.Generic;
using System.Linq;

namespace Assets.Code.Cost
{
    public class CostSum : ICostDefinition, IItemDefinitionFilter
    {
        /// <summary>
        /// This list is public, so entries added directly bypass the GetCanAdd matching check.
        /// </summary>
        public List<ICostDefinition> m_Costs;

        public CostSum()
        {
            m_Costs = new List<ICostDefinition>();
        }

        /// <summary>
        /// Each child gets the same multiplier and the results are added; with no children the
        /// result is 0.
        /// </summary>
        public float GetRunValue(float multiplier)
        {
            float value = 0.0f;

            foreach (ICostDefinition cost in m_Costs)
            {
                value += cost.GetRunValue(multiplier);
            }

            return value;
        }

        public float GetProfileValueValue(float multiplier = 1f)
        {
            float value = 0.0f;

            foreach (ICostDefinition cost in m_Costs)
            {
                value += cost.GetProfileValueValue(multiplier);
            }

            return value;
        }

        /// <summary>
        /// Quantities are summed as integers, each child scaling its own quantity by the
        /// multiplier.
        /// </summary>
        public int GetItemQty(float multiplier)
        {
            var qty = 0;
            foreach (var cost in m_Costs)
            {
                qty += cost.GetItemQty(multiplier);
            }
            return qty;
        }

        /// <summary>
        /// A null item gives false. Otherwise the item matches if its id equals the first child's
        /// ItemId or its tags contain the first child's ItemTag.
        /// </summary>
        public bool IsValid(ItemDefinition itemDefinition)
        {
            bool isValid = false;

            if (itemDefinition == null)
            {
                return isValid;
            }

            isValid |= itemDefinition.m_id == ItemId;
            isValid |= itemDefinition.m_tags.Contains(ItemTag);

            return isValid;
        }

        /// <summary>
        /// With no children anything is accepted, and the first cost added becomes the reference
        /// that later candidates must match.
        /// </summary>
        public bool GetCanAdd(ICostDefinition costDefinition)
        {
            bool canAdd = true;

            if (FirstCost != null)
            {
                canAdd &= costDefinition.RunValueType == RunValueType;
                canAdd &= costDefinition.ProfileValueType == ProfileValueType;
                canAdd &= costDefinition.ItemId == ItemId;
                canAdd &= costDefinition.ItemTag == ItemTag;
            }

            return canAdd;
        }

        public void Add(ICostDefinition costDefinition)
        {
            m_Costs.Add(costDefinition);
        }

        public bool HasRunValueCost
        {
            get
            {
                if (FirstCost == null)
                {
                    return false;
                }

                return FirstCost.HasRunValueCost;
            }
        }

        public bool HasItemCost
        {
            get
            {
                if (FirstCost == null)
                {
                    return false;
                }

                return FirstCost.HasItemCost;
            }
        }

        public bool HasProfileValueCost
        {
            get
            {
                if (FirstCost == null)
                {
                    return false;
                }

                return FirstCost.HasProfileValueCost;
            }
        }

        public RunValueType RunValueType
        {
            get
            {
                if (FirstCost == null)
                {
                    return null;
                }

                return FirstCost.RunValueType;
            }
        }

        public ProfileValueType ProfileValueType
        {
            get
            {
                if (FirstCost == null)
                {
                    return null;
                }

                return FirstCost.ProfileValueType;
            }
        }

        public string ItemId
        {
            get
            {
                if (FirstCost == null)
                {
                    return null;
                }

                return FirstCost.ItemId;
            }
        }

        public string ItemTag
        {
            get
            {
                if (FirstCost == null)
                {
                    return null;
                }

                return FirstCost.ItemTag;
            }
        }

        /// <summary>
        /// All identity properties and Has* flags read from this first entry, which gives null when
        /// the list is empty.
        /// </summary>
        private ICostDefinition FirstCost
        {
            get
            {
                if (m_Costs.Count <= 0)
                {
                    return null;
                }

                return m_Costs.First();
            }
        }
    }
}
