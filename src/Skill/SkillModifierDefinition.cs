/*
 * Library element for a skill modifier, built from CSV text under its own id. The parse callback
 * handles only the "effects" row, which EffectParse turns into EffectDefinitions stored in
 * m_Effects and exposed read-only through Effects. Validate accepts the definition only when
 * m_Chance is greater than zero.
 */
using System.Collections.Generic;
using Assets.Code.Effect;
using UnityEngine;
using Assets.Code.Library;
using Assets.Code.Utils;
#nullable enable

namespace Assets.Code.Skill
{
	public class SkillModifierDefinition : SerializedLibraryElement<SkillModifierDefinition>
	{
        public IReadOnlyList<EffectDefinition> Effects { get { return m_Effects; } }

        public readonly IReadOnlyList<string> m_Tags = new List<string>();

        public readonly float m_Chance;
        public readonly bool m_IsForceEquip;

        private List<EffectDefinition> m_Effects = new List<EffectDefinition>();

        public SkillModifierDefinition(string id, string csvText) : base(id)
        {
            // Rows with any other key make the callback return false. Effects from several rows
            // are appended to the same list.
            CsvUtils.ParseText(csvText, id, this, true, (key, cells) =>
            {
                bool parsedKey = false;

                if (key == "effects")
                    parsedKey = EffectParse.ParseCellsIntoEffects(cells, GetType(), id, m_Effects);

                return parsedKey;
            });
        }

		public override bool Validate()
        {
            bool isValid = true;

            // Zero is rejected along with negative values, so a chance must be strictly positive.
            if (m_Chance <= 0)
            {
                Debug.LogErrorFormat("SkillModifierDefinition: [{0}] has invalid chance[{1}], post be a positive number", m_Id, m_Chance);
                isValid = false;
            }

            return isValid;
        }
	}
}
