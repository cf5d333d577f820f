/*
 * Base for one weighted entry of a randomizer table. It holds the chance weight, id, tags and
 * owning table id parsed from CSV cells, plus a quantity range. Subclasses implement collection
 * and validity, while the table weights its draws by GetChance and reads exclusivity from
 * GetIsValidOption. Quantities come from a plain integer or a bracketed range with an optional
 * slice. GetQty draws from the range, scales the result by the slice and adds any extra quantity.
 */
using Assets.Code.Utils;

using System;
using System.Collections.Generic;

using UnityEngine;

namespace Assets.Code.Math.Randomizer
{
    public abstract class TableOption<T, K> where T : TableOption<T, K>
    {
        public readonly float m_Chance;

        public readonly string m_Id;
        public readonly string[] m_Tags;
        public readonly string m_TableId;

        /// <summary>
        /// Defaults to 1 to 1, so an option with no qty cell yields 1 before extra quantity. When a
        /// slice is given, it holds the range already divided by m_Slice.
        /// </summary>
        private RangeI m_Qty;
        /// <summary>
        /// The multiplier GetQty applies; it stays 1 unless the qty cell carries a (slice).
        /// </summary>
        private int m_Slice = 1;

        public abstract bool Collect(IRandomIdentifierContainer randomIdentifier, List<K> outResult);
        public abstract bool Collect(IRandomIdentifierContainer randomIdentifier, List<K> outResult, Func<K, bool> additionalCheck);

        public abstract void CollectAllPossible(bool isValidOnly, HashSet<K> outAll);

        /// <summary>
        /// Setting isExclusive tells Table to discard the valid options gathered before this one.
        /// </summary>
        public abstract bool GetIsValidOption(bool checkConditions, bool checkUnlocks, ref bool isExclusive);

        /// <summary>
        /// GetChance adds this to m_Chance, so an override changes the weight Table draws with.
        /// </summary>
        protected virtual float GetAdditionalChance()
        {
            return 0;
        }

        /// <summary>
        /// The default adds nothing; an override raises every GetQty result, truncated to int.
        /// </summary>
        protected virtual float GetAdditionalQty()
        {
            return 0;
        }

        public virtual bool Validate()
        {
            return true;
        }

        /// <summary>
        /// A null qtyString keeps the 1 to 1 default, and a null tagsString leaves m_Tags null.
        /// </summary>
        public TableOption(string chanceString, string qtyString, string id, string tagsString, string tableId)
        {
            m_Chance = StringUtils.ToFloat(chanceString);
            m_Qty = new RangeI(1, 1);
            if (qtyString != null)
            {
                ParseRange(qtyString, tableId);
            }

            m_Id = id;
            m_Tags = tagsString?.Split(',');
            m_TableId = tableId;
        }

        public float GetChance()
        {
            return m_Chance + GetAdditionalChance();
        }

        /// <summary>
        /// Accepts "N" for a fixed quantity, or "[min-max]" with an optional "(slice)" after the
        /// bracket. Because '-' is the separator, a leading minus shows up as an empty part.
        /// </summary>
        private void ParseRange(string qty, string tableId)
        {
            if (qty[0] == '[')
            {
                int lastIndex = StringUtils.FindFirstIndex(qty, ']');
                string[] values = qty.Substring(1, lastIndex - 1).Split('-');

                int minIndex = 0;
                bool isMinNegative = false;
                int maxIndex = 1;
                bool isMaxNegative = false;

                // An invalid count is logged. Too few parts keep the default quantity; otherwise
                // parsing goes on with the default indexes.
                if (values.Length < 2 || values.Length > 4)
                {
                    Debug.LogErrorFormat("Loot Table: {0} has invalid unparsable qty {1}", tableId, qty);
                    if (values.Length < 2)
                    {
                        return;
                    }
                }
                else if (values.Length == 3)
                {
                    // an empty first entry means the negative sign belongs to the min
                    if (values[0] == "")
                    {
                        // "[-3-5]" splits to "", "3", "5", giving min -3 and max 5.
                        minIndex = 1;
                        isMinNegative = true;
                        maxIndex = 2;
                    }
                    else
                    {
                        // "[2--5]" splits to "2", "", "5", giving max -5.
                        maxIndex = 2;
                        isMaxNegative = true;
                    }
                }
                else if (values.Length == 4)
                {
                    // "[-5--2]" splits to "", "5", "", "2", giving min -5 and max -2.
                    minIndex = 1;
                    isMinNegative = true;
                    maxIndex = 3;
                    isMaxNegative = true;
                }

                int rangeMin;
                int rangeMax;
                // A part that fails to parse is logged, and that bound keeps its previous value, 1
                // by default.
                if (StringUtils.TryToInt(values[minIndex], out rangeMin))
                {
                    m_Qty.m_min = isMinNegative ? -rangeMin : rangeMin;
                }
                else
                {
                    Debug.LogErrorFormat("Loot Table: {0} has invalid unparsable qty {1}", tableId, qty);
                }

                if (StringUtils.TryToInt(values[maxIndex], out rangeMax))
                {
                    m_Qty.m_max = isMaxNegative ? -rangeMax : rangeMax;
                }
                else
                {
                    Debug.LogErrorFormat("Loot Table: {0} has invalid unparsable qty {1}", tableId, qty);
                }

                // check for slice
                if (lastIndex < qty.Length - 1)
                {// added sliced qty, must be sliced evenly
                    // The slice is the text between the first '(' and the first ')'. For
                    // "[10-20](5)" the slice is 5 and the stored range is 2 to 4.
                    int sliceLeftIndex = StringUtils.FindFirstIndex(qty, '(');
                    int sliceRightIndex = StringUtils.FindFirstIndex(qty, ')');

                    if(sliceRightIndex <= sliceLeftIndex)
                    {
                        Debug.LogErrorFormat("Loot Table: {0} has invalid unparsable (slice) in {1}", tableId, qty);
                    }
                    else
                    {
                        string sliceString = qty.Substring(sliceLeftIndex + 1, sliceRightIndex - sliceLeftIndex - 1);
                        int sliceValue;
                        if (StringUtils.TryToInt(sliceString, out sliceValue))
                        {
                            m_Slice = sliceValue;
                        }
                        else
                        {
                            Debug.LogErrorFormat("Loot Table: {0} has invalid unparsable (slice) {1}", tableId, qty.Substring(sliceLeftIndex, sliceRightIndex - sliceLeftIndex));
                        }

                        // A bound not divisible by the slice is logged, then divided anyway with
                        // truncating integer division, so [10-22](5) stores 2 to 4.
                        if(m_Qty.m_min % m_Slice != 0)
                        {
                            Debug.LogErrorFormat("Loot Table: {0} must have min value {1} sliceable by {2}", tableId, m_Qty.m_min, m_Slice);
                        }

                        if (m_Qty.m_max % m_Slice != 0)
                        {
                            Debug.LogErrorFormat("Loot Table: {0} must have max value {1} sliceable by {2}", tableId, m_Qty.m_max, m_Slice);
                        }

                        // adjacent past these issues
                        m_Qty.m_min /= m_Slice;
                        m_Qty.m_max /= m_Slice;
                    }
                }

                // swap if needed
                m_Qty.Order();
            }
            else
            {
                int qtyInt;
                // Without a bracket, the whole cell must be an integer, which sets both bounds.
                // Otherwise it is logged and the quantity stays at its default.
                if (StringUtils.TryToInt(qty, out qtyInt))
                {
                    m_Qty.m_min = qtyInt;
                    m_Qty.m_max = qtyInt;
                }
                else
                {
                    Debug.LogErrorFormat("Loot Table: {0} has invalid unparsable qty {1}", tableId, qty);
                }
            }
        }

        /// <summary>
        /// With [10-20](5) and no extra quantity, a draw of 3 from the stored 2 to 4 returns 15.
        /// </summary>
        public int GetQty(IRandomIdentifierContainer randomIdentifier)
        {
            return m_Qty.GetRandomValue(randomIdentifier) * m_Slice + (int)GetAdditionalQty();
        }
    }
}
