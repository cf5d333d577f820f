using Assets.Code.Campaign;
using Assets.Code.Item;
using Assets.Code.Library;
using Assets.Code.Locale;
using Assets.Code.Math;
using Assets.Code.Profile;
using Assets.Code.Run;
using Assets.Code.UI;
using Assets.Code.Utils;

namespace Assets.Code.Cost
{
    /// <summary>
    /// A cost parsed from CSV text that may combine a run value, an item by id or tag, and a
    /// profile value.
    /// </summary>
    public class CostDefinition : ILibraryElement<string>, ICostDefinition, IItemDefinitionFilter
    {
        public readonly string m_Id;

        private readonly RunValueType m_RunValueType;
        private readonly float m_RunValue;

        private readonly ProfileValueType m_ProfileValueType;
        private readonly float m_ProfileValue;

        private readonly string m_ItemId;
        private readonly string m_ItemTag;
        private readonly int m_ItemQty;
        private readonly string m_AddedLocTag = "";

        public CostDefinition(string id, string csvText)
        {
            m_Id = id;

            // Parse instance from text
            CsvUtils.ParseText(csvText, id, this, true, null);
        }

        public void Init()
        {
            
        }

        public void PostLibraryLoadValidate()
        {
            // Item id and tag are checked only after every library has loaded, since they refer to
            // other libraries.
            if(!StringUtils.IsNullOrEmpty(m_ItemId) && !SingletonMonoBehaviour<Library<string, ItemDefinition>>.Instance.GetHasLibraryKey(m_ItemId))
            {
                ValidationCheckUtils.LogValidationFail($"Cost:{m_Id} has invalid m_ItemId");
            }

            if(!StringUtils.IsNullOrEmpty(m_ItemTag) && !ListUtils.Contains(LibraryItem.LibraryItemInstance.AllTags, m_ItemTag))
            {
                ValidationCheckUtils.LogValidationFail($"Cost:{m_ItemTag} has invalid m_ItemTag");
            }
        }

        public bool IsKeyEqual(string key)
        {
            return m_Id == key;
        }

        public string GetKey()
        {
            return m_Id;
        }

        public bool Validate()
        {
            bool isValid = false;

            // A cost with no positive part fails validation.
            if (HasRunValueCost || HasItemCost || HasProfileValueCost)
            {
                isValid = true;
            }
            else
            {
                ValidationCheckUtils.LogValidationFail("Cost: " + m_Id + " is empty and is missing either campaign value or item data or profile data");
            }

            return isValid;
        }

        public bool IsValid(ItemDefinition itemDefinition)
        {
            bool isValid = false;

            if (itemDefinition != null)
            {
                // An item matches by its id or by carrying the cost's tag.
                isValid |= itemDefinition.m_id == m_ItemId;
                isValid |= ListUtils.Contains(itemDefinition.m_tags, m_ItemTag);
            }

            return isValid;
        }

        /// <summary>
        /// Gets the value with a multiplier. If we are not free and have no cost
        /// then our minimum cost after mulitplier will be one. Multiplier is ignored if it is less than 0
        /// </summary>
        public float GetRunValue(float multiplier)
        {
            float cost = 0f;

            // Multipliers of -1 or less give zero cost; values between -1 and 0 still multiply and
            // round.
            if (multiplier > -1f)
            {
                // Do not discount past zero
                bool doClampToOwn = this.m_RunValue > 0f;

                cost = MathUtils.Round(this.m_RunValue * multiplier);

                if (doClampToOwn)
                {
                    // A positive base never rounds to free, e.g. 3 * 0.1 rounds to 0 and becomes
                    // 1.
                    cost = MathUtils.Max(cost, 1);
                }
            }

            return cost;
        }

        /// <summary>
        /// Gets the quantity with a multiplier. If we are not free and have no cost
        /// then our minimum cost after mulitplier will be one. Multiplier is ignored if it is less than 0
        /// </summary>
        public int GetItemQty(float multiplier)
        {
            int cost = 0;

            if (multiplier > -1f)
            {
                // Do not discount past zero
                bool doClampToOwn = this.m_ItemQty > 0;

                // Already clamped to at least 1, so the quantity is never below 1 for multipliers
                // above -1.
                cost = MathUtils.Max(MathUtils.RoundToInt(this.m_ItemQty * multiplier), (int)1);

                if (doClampToOwn)
                {
                    cost = MathUtils.Max(cost, (int)1);
                }
            }

            return cost;
        }

        /// <summary>
        /// Gets the value with a multiplier. If we are not free and have no cost
        /// then our minimum cost after mulitplier will be one. Multiplier is ignored if it is less than 0
        /// </summary>
        public float GetProfileValueValue(float multiplier = 1f)
        {
            float cost = 0f;

            if (multiplier > -1f)
            {
                // Do not discount past zero
                bool doClampToOwn = this.m_ProfileValue > 0f;

                cost = MathUtils.Round(this.m_ProfileValue * multiplier);

                if (doClampToOwn)
                {
                    cost = MathUtils.Max(cost, 1);
                }
            }

            return cost;
        }

        public bool HasRunValueCost
        {
            // Zero or negative values mean no run value cost, whatever the type.
            get { return m_RunValueType != null && m_RunValue > 0f; }
        }

        public bool HasItemCost
        {
            // Either an id or a tag is enough, but only with a positive quantity.
            get { return (!StringUtils.IsNullOrEmpty(m_ItemId) || !StringUtils.IsNullOrEmpty(m_ItemTag)) && m_ItemQty > 0; }
        }
        
        public bool HasProfileValueCost
        {
            get { return m_ProfileValueType != null && m_ProfileValue > 0f; }
        }

        public RunValueType RunValueType { get => m_RunValueType; }
        public ProfileValueType ProfileValueType { get => m_ProfileValueType; }
        public string ItemId { get => m_ItemId; }
        public string ItemTag { get => m_ItemTag; }
        public string LocTag { get { return m_AddedLocTag; } }
    }
}
