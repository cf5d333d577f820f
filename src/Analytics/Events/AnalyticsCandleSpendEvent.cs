/*
 * Records candle spending as a single body entry holding a list of category and amount pairs.
 */
using System.Collections.Generic;

namespace Assets.Code.Analytics.Events
{
    public class AnalyticsCandleSpendEvent : AnalyticsTitleEvent
    {
        public const string SPEND_CATEGORIES_ID = "SpendCategories";

        public AnalyticsCandleSpendEvent() : base("CandleSpend")
        {
        }

        /// <summary>
        /// Builds list text such as [{Category:"X", Amount:3},{Category:"Y", Amount:5}], where the
        /// flag puts a comma before every entry after the first, and an empty dictionary gives [].
        /// The result is stored as a string, and a second call on the same event throws because
        /// Dictionary.Add refuses the repeated key.
        /// </summary>
        public void AddSpendCategories(Dictionary<string, int> categories)
        {
            string bodyString = "[";
            bool multipleArrayEntries = false;
            foreach (KeyValuePair<string, int> category in categories)
            {
                if (multipleArrayEntries)
                {
                    bodyString += ",";
                }
                bodyString += string.Format("{{Category:\"{0}\", Amount:{1}}}",
                    category.Key,
                    category.Value);
                multipleArrayEntries = true;
            }
            bodyString += "]";
            AddBodyData(SPEND_CATEGORIES_ID, bodyString);
        }
    }
}
