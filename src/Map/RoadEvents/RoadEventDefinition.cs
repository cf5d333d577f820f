/*
 * A road event library entry whose category and spawn chance come from its CSV text. The
 * constructor passes that text, the id and the entry itself to CsvUtils.ParseText; Validate logs
 * an error and fails when no category is set.
 */
using Assets.Code.Utils;
using Newtonsoft.Json;
using UnityEngine;
using Assets.Code.Math;
using Assets.Code.Library;
namespace Assets.Code.Map.RoadEvents
{
    public class RoadEventDefinition : SerializedLibraryElement<RoadEventDefinition>
    {
        public readonly RoadEventCategory m_RoadEventCategory;
        public readonly float m_Chance;

        public RoadEventDefinition(string parseId, string csvText) : base (parseId)
        {
            CsvUtils.ParseText(csvText, m_Id, this);
        }

        public override bool Validate()
        {
            bool isValid = true;

            if (m_RoadEventCategory == null)
            {
                Debug.LogError("RoadEvent: " + m_Id + " has no m_RoadEventCategory");
                isValid = false;
            }

            return isValid;
        }
    }
}
