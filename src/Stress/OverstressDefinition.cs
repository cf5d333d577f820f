/*
 * Holds one overstress outcome read from CSV text: its id, tags, selection chance, leaning change
 * and the effects it applies. The constructor passes the text to the shared CSV parser along with
 * this object and a callback. The callback handles only the "effects" row, turning its cells into
 * effect definitions, and reports whether it consumed the row. Validate checks the chance
 * afterwards.
 */
using System.Collections.Generic;
using Assets.Code.Effect;
using Assets.Code.Library;
using Assets.Code.UI;
using Assets.Code.Utils;

namespace Assets.Code.Stress
{
    public class OverstressDefinition : ILibraryElement<string>
    {
        public readonly string m_Id;
        public readonly IReadOnlyList<string> m_Tags;
        public readonly float m_Chance;
        private List<EffectDefinition> m_Effects;

        public readonly int m_LeaningChange;

        public OverstressDefinition()
        {
            m_Tags = new List<string>();
            m_Effects = new List<EffectDefinition>();
        }

        public OverstressDefinition(string id, string csvText) : this()
        {
            m_Id = id;
            CsvUtils.ParseText(csvText, id, this, true, (key, cells) =>
            {
                bool processed = false;
                if (key == "effects")
                {
                    processed = EffectParse.ParseCellsIntoEffects(cells, GetType(), m_Id, m_Effects);
                }
                return processed;
            });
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
            bool isValid = true;
            // Zero counts as invalid because the chance is used as a selection weight when
            // StressManager draws an overstress.
            if (m_Chance <= 0)
            {
                ValidationCheckUtils.LogValidationFail(
                    $"OverstressDefinition: [{m_Id}] has invalid chance[{m_Chance}], post be a positive number");
                isValid = false;
            }
            return isValid;
        }

        public bool IsPositive
        {
            get
            {
                // A leaning change of zero counts as not positive.
                return m_LeaningChange > 0;
            }
        }

        public IReadOnlyList<EffectDefinition> Effects
        {
            get
            {
                return m_Effects;
            }
        }
    }
}
