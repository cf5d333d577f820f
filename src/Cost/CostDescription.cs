/*
 * Builds localized text describing a cost definition for buy, sell and store displays.
 * GetBuyDescription and GetSellDescription both go through GetDescription, which joins a run value
 * part and an item part with ", " and puts the result into a localized template chosen by key.
 * GetStoreBuyDescription builds its own text: it picks a regular or sale template from the
 * multiplier and the strikethrough flag, and passes both the scaled and the full-price item
 * quantity so the template can show both.
 */
using Assets.Code.Item;
using Assets.Code.Utils;
using System.Text;

namespace Assets.Code.Cost
{
    public static class CostDescription
    {
        /// <summary>
        /// Rich-text opening colour tag that callers can put before a cost text; no closing tag is
        /// added alongside it.
        /// </summary>
        public static readonly string INSUFFICIENT_COST_COLOUR_PREFIX = "<color=#8C1111>";

        /// <summary>
        /// The template found under costTypeLocKey gets the whole joined cost list as {0}. For
        /// example, a run value of 10 and an item quantity of 2 produce "10 &lt;type&gt;, 2
        /// &lt;item title&gt;" before templating.
        /// </summary>
        private static string GetDescription(CostDefinition costDef, string costTypeLocKey, float multiplier)
        {
            StringBuilder sb = new StringBuilder();

            if (costDef.HasRunValueCost)
            {
                string costStr = "{0} {1}";
                sb.Append(string.Format(costStr, costDef.GetRunValue(multiplier), costDef.RunValueType.ToString()));
            }

            if (costDef.HasItemCost)
            {
                if (sb.Length > 0)
                {
                    sb.Append(", ");
                }

                // Item by id
                if (!StringUtils.IsNullOrEmpty(costDef.ItemId))
                {
                    string costStr = "{0} {1}";
                    string itemDesc = ItemDescription.GetTitle(costDef.ItemId);

                    sb.Append(string.Format(costStr, costDef.GetItemQty(multiplier), itemDesc));
                }

                // Item by tag
                if (StringUtils.IsNullOrEmpty(costDef.ItemId) && !string.IsNullOrEmpty(costDef.ItemTag))
                {
                    string costStr = "{0} {1}";
                    string itemDesc = ItemDescription.GetTitle(costDef.ItemTag);

                    sb.Append(string.Format(costStr, costDef.GetItemQty(multiplier), itemDesc));
                }
            }

            // When neither part exists the method returns empty, so the template is never filled
            // with a blank slot.
            if (sb.Length > 0)
            {
                string buyDescStr = Locale.Localization.Instance.GetString(costTypeLocKey);
                return string.Format(buyDescStr, sb);
            }

            return string.Empty;
        }

        public static string GetBuyDescription(CostDefinition costDef, float multiplier)
        {
            return GetDescription(costDef, "item_buy_value", multiplier);
        }

        public static string GetSellDescription(CostDefinition costDef, float multiplier)
        {
            return GetDescription(costDef, "item_sell_value", multiplier);
        }

        /// <summary>
        /// Unlike GetDescription, a null costDef gives an empty string. The run value part is
        /// chosen by a non-null RunValueType rather than HasRunValueCost.
        /// </summary>
        public static string GetStoreBuyDescription(CostDefinition costDef, float multiplier, bool showStrikethrough = true)
        {
            if (costDef == null)
                return string.Empty;

            StringBuilder sb = new StringBuilder();
            string costStr;

            if (!string.IsNullOrEmpty(costDef.LocTag))
            {
                // The sale template is used only when the price is discounted (for example
                // multiplier 0.8) and showStrikethrough is true. A LocTag selects a per-item key
                // such as "store_item_<LocTag>_sale_cost".
                costStr = multiplier < 1.0f & showStrikethrough ? Locale.Localization.Instance.GetString("store_item_" + costDef.LocTag + "_sale_cost") : Locale.Localization.Instance.GetString("store_item_" + costDef.LocTag + "_cost");
            }
            else
            {
                costStr = multiplier < 1.0f & showStrikethrough ? Locale.Localization.Instance.GetString("store_item_sale_cost") : Locale.Localization.Instance.GetString("store_item_cost");
            }

            if (costDef.RunValueType != null)
            {              
                string value = costDef.RunValueType.ToString();
                sb.Append(string.Format(costStr, costDef.GetRunValue(multiplier), value));
            }

            if (costDef.HasItemCost)
            {
                // The quantity at multiplier 1 fills the template's third slot, so a sale template
                // can show the original price next to the discounted one.
                int fullPriceItemCost = costDef.GetItemQty(1.0f);

                if (sb.Length > 0)
                {
                    sb.Append(Locale.Localization.Instance.GetString("store_item_cost_concatenate"));
                }

                // Item by id
                if (!StringUtils.IsNullOrEmpty(costDef.ItemId))
                {
                    if (costDef.ItemId == "gold")
                    {
                        // Gold has its own template, which receives the scaled quantity as {0} and
                        // the full price as {1}.
                        string itemCostStr = multiplier < 1.0f ? Locale.Localization.Instance.GetString("store_item_gold_sale_cost") : Locale.Localization.Instance.GetString("store_item_gold_cost");
                        sb.Append(string.Format(itemCostStr, costDef.GetItemQty(multiplier), fullPriceItemCost));
                    }
                    else
                    {
                        // This reuses the run value template, so {1} receives the raw item id
                        // rather than a localized title.
                        sb.Append(string.Format(costStr, costDef.GetItemQty(multiplier), costDef.ItemId, fullPriceItemCost));
                    }
                }

                // Item by tag
                if (!StringUtils.IsNullOrEmpty(costDef.ItemTag))
                {
                    sb.Append(string.Format(costStr, costDef.GetItemQty(multiplier), costDef.ItemTag, fullPriceItemCost));
                }
                
            }
            return sb.ToString();
        }
    }
}
