/*
 * Describes a biome modifier parsed from CSV and links it to run statistics and external actor
 * buffs held in libraries. Init must run before Validate, because Validate checks the stats link
 * that Init sets.
 */
using System.Collections.Generic;
using Assets.Code.Buff;
using Assets.Code.Library;
using Assets.Code.Run;
using Assets.Code.UI;
using Assets.Code.Utils;

namespace Assets.Code.Map.Generation.Biome
{
    public class BiomeModifierDefinition : SerializedLibraryElement<BiomeModifierDefinition>
    {
        public readonly float m_Chance;
        public readonly IReadOnlyList<BiomeType> m_ValidBiomeTypes;

        public readonly int m_NumberOfTypicalBiomesMin;
        public readonly int m_NumberOfTypicalBiomesMax;

        private readonly string m_RunDataStatsId;
        private RunDataStats m_RunDataStats;

        private readonly string m_ActorDataExternalBuffsId;
        private DataExternalBuffs m_ActorDataExternalBuffs;

        public BiomeModifierDefinition(string id, string csvText) : base(id)
        {
            m_ValidBiomeTypes = new List<BiomeType>();
            // No custom keys are handled; the parser is given the instance itself and a null
            // callback.
            CsvUtils.ParseText(csvText, m_Id, this, true, null);
        }

        public RunDataStats RunDataStats => m_RunDataStats;

        public DataExternalBuffs ActorDataExternalBuffs => m_ActorDataExternalBuffs;

        public void Init()
        {
            // Each lookup falls back to the modifier's own id when no explicit id was parsed.
            m_RunDataStats = SingletonMonoBehaviour<Library<string, RunDataStats>>.Instance
                .GetLibraryElement(m_RunDataStatsId ?? m_Id);
            m_ActorDataExternalBuffs = SingletonMonoBehaviour<Library<string, DataExternalBuffs>>.Instance
                .GetLibraryElement(m_ActorDataExternalBuffsId ?? m_Id);
        }

        public override bool Validate()
        {
            var isValid = true;

            // Only an explicitly set stats id that failed to resolve counts as an error. The buffs
            // link is not checked, so a missing buffs element just leaves ActorDataExternalBuffs
            // null.
            if (m_RunDataStatsId != null && m_RunDataStats == null)
            {
                ValidationCheckUtils.LogValidationFail(
                    string.Format("BiomeModifierDefinition: {0} has invalid RunDataStats {1}]", m_Id,
                        m_RunDataStatsId));
                isValid = false;
            }

            return isValid;
        }
    }
}
