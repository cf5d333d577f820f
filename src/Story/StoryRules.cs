using Assets.Code.Effect;
using Assets.Code.Rules;
using Assets.Code.UI;
using Assets.Code.Utils;
using System.Collections.Generic;

namespace Assets.Code.Story
{
    /// <summary>
    /// Effects applied for harmonious and disharmonious alignment outcomes, read from a single
    /// "story_rules" CSV. A key with no matching row leaves an empty list.
    /// </summary>
    public class StoryRules : IRules
    {
        private const string CSV_KEY_HARMONIOUS_EFFECTS = "harmonious_effects";
        private const string CSV_KEY_HARMONIOUS_RELATIONSHIP_EFFECTS = "harmonious_relationship_effects";
        private const string CSV_KEY_DISHARMONIOUS_EFFECTS = "disharmonious_effects";
        private const string CSV_KEY_DISHARMONIOUS_RELATIONSHIP_EFFECTS = "disharmonious_relationship_effects";

        private readonly List<EffectDefinition> m_HarmoniousEffects;
        private readonly List<EffectDefinition> m_HarmoniousRelationshipEffects;
        private readonly List<EffectDefinition> m_DisharmoniousEffects;
        private readonly List<EffectDefinition> m_DisharmoniousRelationshipEffects;

        /// <summary>
        /// Creates all four lists before parsing, so any property can be read even if its key is
        /// absent.
        /// </summary>
        public StoryRules()
        {
            m_HarmoniousEffects = new List<EffectDefinition>();
            m_HarmoniousRelationshipEffects = new List<EffectDefinition>();
            m_DisharmoniousEffects = new List<EffectDefinition>();
            m_DisharmoniousRelationshipEffects = new List<EffectDefinition>();
        }

        public StoryRules(string csvText) : this()
        {
            // Row keys that do not match these four constants return false and are passed back to
            // the generic reader.
            CsvUtils.ParseText(csvText, "story_rules", this, true, (key, cells) =>
            {
                bool isKeyParsed = false;
                switch (key)
                {
                    case CSV_KEY_HARMONIOUS_EFFECTS:
                        {
                            isKeyParsed = EffectParse.ParseCellsIntoEffects(cells, GetType(), "story_rules", m_HarmoniousEffects);
                            break;
                        }
                    case CSV_KEY_HARMONIOUS_RELATIONSHIP_EFFECTS:
                        {
                            isKeyParsed = EffectParse.ParseCellsIntoEffects(cells, GetType(), "story_rules", m_HarmoniousRelationshipEffects);
                            break;
                        }
                    case CSV_KEY_DISHARMONIOUS_EFFECTS:
                        {
                            isKeyParsed = EffectParse.ParseCellsIntoEffects(cells, GetType(), "story_rules", m_DisharmoniousEffects);
                            break;
                        }
                    case CSV_KEY_DISHARMONIOUS_RELATIONSHIP_EFFECTS:
                        {
                            isKeyParsed = EffectParse.ParseCellsIntoEffects(cells, GetType(), "story_rules", m_DisharmoniousRelationshipEffects);
                            break;
                        }
                }
                return isKeyParsed;
            });
        }
        public IReadOnlyList<EffectDefinition> HarmoniousEffects { get { return m_HarmoniousEffects; } }
        public IReadOnlyList<EffectDefinition> HarmoniousRelationshipEffects { get { return m_HarmoniousRelationshipEffects; } }
        public IReadOnlyList<EffectDefinition> DisharmoniousEffects { get { return m_DisharmoniousEffects; } }
        public IReadOnlyList<EffectDefinition> DisharmoniousRelationshipEffects { get { return m_DisharmoniousRelationshipEffects; } }
    }
}
