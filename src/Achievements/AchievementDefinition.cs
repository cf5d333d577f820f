/*
 * Describes one achievement loaded from CSV text. The constructor builds localisation keys from
 * the id, starts every tag list empty, and reads an optional integer or float target that also
 * sets the progress type. Validate rejects a definition that has both targets non-zero, or that
 * fills only one of the source and destination tag lists. Callers then test candidate tags with
 * AreTagsValid and AreSourceAndDestinationTagsValid, and test progress values with the target
 * method that matches ProgressType. Calling the other target method on a definition that has a
 * target logs an error and returns false.
 */
using Assets.Code.UI;
using Assets.Code.Utils;
using Assets.Code.Utils.Attributes;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Code.Achievements
{
    public class AchievementDefinition : Library.ILibraryElement<string>
    {
        public readonly string m_id;

        public readonly string m_titleLocKey;

        public readonly string m_descriptionLocKey;

        public readonly AchievementType m_type;
        public readonly IReadOnlyList<string> m_allTags;
        public readonly IReadOnlyList<string> m_anyTags;

        public readonly IReadOnlyList<string> m_sourceTags;
        public readonly IReadOnlyList<string> m_destinationTags;

        /// <summary>
        /// Stays NONE unless a target key is parsed, and NONE makes both target checks pass for any
        /// value.
        /// </summary>
        private AchievementProgressType m_progressType = AchievementProgressType.NONE;

        public AchievementProgressType ProgressType
        {
            get
            {
                return m_progressType;
            }
        }

        public int TargetInt { get; private set; }
        public float TargetFloat { get; private set; }

        public AchievementDefinition(string id, string csvText)
        {
            m_id = id;

            m_titleLocKey = "achievement_title_" + id;
            m_descriptionLocKey = "achievement_description_" + id;

            m_allTags = new List<string>();
            m_anyTags = new List<string>();

            m_sourceTags = new List<string>();
            m_destinationTags = new List<string>();

            // The callback returns false for every key other than the two target keys. A target
            // key sets the progress type even when its number fails to parse, which leaves the
            // target at 0. If both keys appear, the later one decides the type.
            CsvUtils.ParseText(csvText, id, this, true, (key, cells) =>
            {
                bool isParsed = false;

                switch (key)
                {
                    case "m_targetInt":
                        m_progressType = AchievementProgressType.INT;
                        isParsed = int.TryParse(cells[1], out int intValue);
                        TargetInt = intValue;
                        break;
                    case "m_targetFloat":
                        m_progressType = AchievementProgressType.FLOAT;
                        isParsed = float.TryParse(cells[1], out float floatValue);
                        TargetFloat = floatValue;
                        break;
                }

                return isParsed;
            });
        }

        public string GetKey()
        {
            return m_id;
        }

        public bool IsKeyEqual(string key)
        {
            return m_id == key;
        }

        public bool Validate()
        {
            // A target of 0 counts as undefined here, so m_targetInt 0 together with m_targetFloat
            // 2.5 passes this check.
            if (TargetInt != 0 && TargetFloat != 0)
            {
                ValidationCheckUtils.LogValidationFail("\"" + m_id + "\" can't have both TargetInt and TargetFloat defined.");
                return false;
            }

            if (m_sourceTags.IsNullOrEmpty() != m_destinationTags.IsNullOrEmpty())
            {
                ValidationCheckUtils.LogValidationFail("\"" + m_id + "\" m_sourceTags and m_destinationTags must both be empty or not empty.");
                return false;
            }

            return true;
        }

        public bool AreTagsValid(IReadOnlyList<string> tags)
        {
            bool areValid = true;
            // An empty requirement list skips its check, so a definition with no tags accepts any
            // tag list. Each non-empty list must pass its ContainsAll or ContainsAny test, and &=
            // makes both results count.
            areValid &= m_allTags.IsNullOrEmpty() || tags.ContainsAll(m_allTags);
            areValid &= m_anyTags.IsNullOrEmpty() || tags.ContainsAny(m_anyTags);
            return areValid;
        }

        public bool AreSourceAndDestinationTagsValid(IReadOnlyList<string> sourceTags, IReadOnlyList<string> destinationTags)
        {
            bool areValid = true;

            // With no required source tags nothing is checked and the result is true. Otherwise an
            // empty given list fails at once. The destination requirement is not guarded
            // separately because Validate keeps the two lists either both empty or both filled.
            if (!m_sourceTags.IsNullOrEmpty())
            {
                areValid &= !sourceTags.IsNullOrEmpty() && sourceTags.ContainsAll(m_sourceTags);
                areValid &= !destinationTags.IsNullOrEmpty() && destinationTags.ContainsAll(m_destinationTags);
            }

            return areValid;
        }

        public bool IsIntegerTargetMet(int value)
        {
            if (m_progressType == AchievementProgressType.NONE)
            {
                return true;
            }

            if (m_progressType != AchievementProgressType.INT)
            {
                Debug.LogError(nameof(AchievementDefinition) + ": expected " + nameof(AchievementProgressType) + "." + nameof(AchievementProgressType.INT) + ", was " + m_progressType + ".");
                return false;
            }

            // The comparison is inclusive: with TargetInt 10, a value of 10 meets it and 9 does
            // not.
            return value >= TargetInt;
        }

        public bool IsFloatTargetMet(float value)
        {
            if (m_progressType == AchievementProgressType.NONE)
            {
                return true;
            }

            if (m_progressType != AchievementProgressType.FLOAT)
            {
                Debug.LogError(nameof(AchievementDefinition) + ": expected " + nameof(AchievementProgressType) + "." + nameof(AchievementProgressType.FLOAT) + ", was " + m_progressType + ".");
                return false;
            }

            return value >= TargetFloat;
        }
    }
}
