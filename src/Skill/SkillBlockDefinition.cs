/*
 * A library element, keyed by its id, that lists which effects a skill block stops, read from CSV
 * text. Each row keyed effect_skill_attribute_tags names one SkillAttributeType and optional tags,
 * stored per type. GetDoesBlockEffectSkillAttributeContainer tests an effect's attributes against
 * each stored entry through HasSkillAttributeTags. GetDoesBlockEffectSkillAttributeType checks the
 * type alone.
 */
using System.Collections.Generic;
using Assets.Code.Utils;
using Assets.Code.Library;
using UnityEngine;

namespace Assets.Code.Skill
{
	public class SkillBlockDefinition : ILibraryElement<string>
	{
        private const string CSV_KEY_EFFECT_SKILL_ATTRIBUTE_TAGS            = "effect_skill_attribute_tags";

        /// <summary>
        /// Cell positions within a row: cell 0 holds the key, cell 1 the attribute type name, and
        /// cells 2 onward the tags.
        /// </summary>
        private enum CsvSubTypeRows
		{
			KEY = 0,
            SKILL_ATTRIBUTE_TYPE = 1,
            SKILL_ATTRIBUTE_TAG = 2,
			COUNT
		}

        public readonly string m_Id;

        private List<string> m_PerformerSkillTags;
        private List<string> m_TargetSkillTags;

        /// <summary>
        /// A null value means the row listed no tags, which HasSkillAttributeTags treats as
        /// matching any effect that has that type.
        /// </summary>
        private Dictionary<SkillAttributeType, IReadOnlyList<string>> m_EffectSkillAttributeTagsPerType;

        //////////
        public SkillBlockDefinition()
		{
            m_PerformerSkillTags = new List<string>();
            m_TargetSkillTags = new List<string>();
            m_EffectSkillAttributeTagsPerType = new Dictionary<SkillAttributeType, IReadOnlyList<string>>();
		}

        //////////
        public SkillBlockDefinition(string id, string csvText) : this()
        {
            m_Id = id;
            CsvUtils.ParseText(csvText, m_Id, this, true, delegate(string key, string[] cells)
            {
                bool isParsed = false;
                if(key == CSV_KEY_EFFECT_SKILL_ATTRIBUTE_TAGS)
                {
                    int length = cells.Length;
                    SkillAttributeType type = null;
                    // At least two cells are needed to read the type; a row holding only the key
                    // is logged and left unparsed.
                    if((int)CsvSubTypeRows.SKILL_ATTRIBUTE_TYPE < length)
                    {
                        string sType = cells[(int)CsvSubTypeRows.SKILL_ATTRIBUTE_TYPE];
                        type = CustomEnum<SkillAttributeType>.Cast(sType);
                        if(type != null)
                        {
                            // Stays null when the row ends at the type. For example,
                            // [effect_skill_attribute_tags, dot_add] stores null, while
                            // [effect_skill_attribute_tags, dot_add, a, b] stores [a, b].
                            List<string> tags = null;
                            for(int i = (int)CsvSubTypeRows.SKILL_ATTRIBUTE_TAG; i < length; ++i)
                            {
                                if(tags == null){
                                    tags = new List<string>();
                                }
                                tags.Add(cells[i]);
                            }
                            // The indexer overwrites, so a later row for the same type replaces
                            // the earlier tags rather than merging with them.
                            m_EffectSkillAttributeTagsPerType[type] = tags;
                            isParsed = true;
                        }
                        else
                        {
                            // An unknown type name is logged and the row counts as unparsed.
                            Debug.LogErrorFormat("SkillBock: {0} has invalid skill attribute type {1}", m_Id, sType);
                        }
                    }
                    else
                    {
                        Debug.LogErrorFormat("SkillBock: {0} has empty {1}", m_Id, CSV_KEY_EFFECT_SKILL_ATTRIBUTE_TAGS);
                    }
                }
                // Rows with any other key return false to CsvUtils.
                return isParsed;
            });
        }

        //////////
        public void Init()
		{
		}
		
		//////////
		public void PostInit()
		{
		}

        //////////
        public bool IsKeyEqual(string key)
        {
            // Ordinal comparison, so case must match.
            return m_Id == key;
        }

		//////////
        public string GetKey()
        {
            return m_Id;
        }

		//////////
		public bool Validate()
		{
			return true;
		}

        //////////
        public bool GetDoesBlockEffectSkillAttributeContainer(ISkillAttributeContainer effectSkillAttributeContainer)
        {
            // Stops at the first matching entry, and an empty map never blocks.
            bool doesBlockEffect = false;
            foreach(KeyValuePair<SkillAttributeType, IReadOnlyList<string>> pair in m_EffectSkillAttributeTagsPerType)
            {
                if(effectSkillAttributeContainer.HasSkillAttributeTags(pair.Key, pair.Value))
                {
                    doesBlockEffect = true;
                    break;
                }
            }

            return doesBlockEffect;
        }

        //////////
        public bool GetDoesBlockEffectSkillAttributeType(SkillAttributeType skillAttributeType)
        {
            // Ignores tags, so a block that lists dot_add with tags still reports true for every
            // dot_add.
            return m_EffectSkillAttributeTagsPerType.ContainsKey(skillAttributeType);
        }

        //////////
        public IReadOnlyList<string> PerformerSkillTags
        {
            get{ return m_PerformerSkillTags; }
        }

        //////////
        public IReadOnlyList<string> TargetSkillTags
        {
            get{ return m_TargetSkillTags; }
        }
	}
}
