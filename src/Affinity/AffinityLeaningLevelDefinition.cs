/*
 * Holds one leaning band parsed from CSV text: an inclusive minimum and maximum leaning, plus a
 * table of chances per relationship tag. AffinityConnection.GetAffinityLeaningLevel picks the
 * first definition in the library whose range contains a connection's leaning.
 */
using System.Collections.Generic;
using Assets.Code.Library;
using Assets.Code.Utils;
using UnityEngine;

namespace Assets.Code.Affinity
{
    // Models Affinity.csv

    // Leaning corresponds to overall status of affinity (increased fondness/admiration/compatibility/hatred, etc.) between two actors
    // Chance per tag class for a given leaning
    public class AffinityLeaningLevelDefinition : SerializedLibraryElement<AffinityRelationshipDefinition>
    {
        public readonly int m_LeaningMin;

        public readonly int m_LeaningMax;

        // ""Tag",chance"
        private Dictionary<string, float> m_RelationshipTagChances;

        public AffinityLeaningLevelDefinition(string id, string csvText) : base(id)
        {
            m_RelationshipTagChances = new Dictionary<string, float>();
            // The tag table is created before parsing, so it exists even when the CSV text fills
            // none of it.
            CsvUtils.ParseText(csvText, id, this, true, null);
        }

        public void Init()
        {
        }

        /// <summary>
        /// Only an inverted range is rejected; equal bounds are allowed. Overlaps with other
        /// definitions are not checked here.
        /// </summary>
        public override bool Validate()
        {
            bool valid = true;

            if (m_LeaningMin > m_LeaningMax)
            {
                Debug.LogErrorFormat("AffinityLeaningLevelDefinition: {0} has m_LeaningMin that is greater then m_LeaningMax]", m_Id);
                valid = false;
            }

            return valid;
        }

        /// <summary>
        /// Callers get a read-only view of the table.
        /// </summary>
        public IReadOnlyDictionary<string, float> RelationshipTagChances
        {
            get { return m_RelationshipTagChances; }
        }
    }
}
