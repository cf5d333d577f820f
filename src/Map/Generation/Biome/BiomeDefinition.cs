/*
 * Describes one biome loaded from CSV text and links it to run statistics held in a library. The
 * constructor parses the text and sends the road_events and routes keys into the private lists,
 * which the public read-only properties expose directly. Init must run before Validate, because
 * Validate judges the RunDataStats reference that Init looks up. The library element methods let
 * the biome be found by its id.
 */
using System.Collections.Generic;
using Assets.Code.Combat.BattleConfiguration;
using Assets.Code.Game;
using Assets.Code.Inn;
using Assets.Code.Item;
using Assets.Code.Library;
using Assets.Code.Map.Generation.Route;
using Assets.Code.Map.RoadEvents;
using Assets.Code.Math.Randomizer;
using Assets.Code.Run;
using Assets.Code.UI;
using Assets.Code.Utils;

namespace Assets.Code.Map.Generation.Biome
{
    public class BiomeDefinition : ILibraryElement<string>
    {
        /// <summary>
        /// Key of this definition. IsKeyEqual and GetKey compare and return it, and Init falls back
        /// to it when no stats id is set.
        /// </summary>
        public readonly string m_Id;

        public readonly string m_StoryDefaultBattleConfigurationTable;

        public readonly string m_InnTable;
        public readonly string m_BiomeGroupTag;
        public readonly ItemSlotType m_RequiredStageCoachItemSlotType;

        private readonly List<RoadEventDefinition> m_RoadEvents;
        private readonly List<RouteDefinition> m_Routes;
        private readonly List<RunValueType> m_DisabledRunValueTypes;
        public readonly string m_RunDataStatsId;
        private RunDataStats m_RunDataStats;

        public BiomeDefinition()
        {
            m_RoadEvents = new List<RoadEventDefinition>();
            m_Routes = new List<RouteDefinition>();
            m_DisabledRunValueTypes = new List<RunValueType>();
        }

        public BiomeDefinition(string id, string csvText) : this()
        {
            m_Id = id;
            // The parser is given the instance itself plus a callback for keys that need custom
            // handling. The callback returns false for any key other than road_events and routes.
            CsvUtils.ParseText(csvText, m_Id, this, true, (key, cells) =>
            {
                var parsed = false;
                switch (key)
                {
                    case "road_events":
                        parsed = RoadEventParse.ParseTextIntoRoutes(cells, GetType(), m_Id, m_RoadEvents);
                        break;
                    case "routes":
                        parsed = RouteParse.ParseTextIntoRoutes(cells, GetType(), m_Id, m_Routes);
                        break;
                }

                return parsed;
            });
        }

        public IReadOnlyList<RoadEventDefinition> RoadEvents => m_RoadEvents;

        public IReadOnlyList<RouteDefinition> Routes => m_Routes;

        public IReadOnlyList<RunValueType> DisabledRunValueTypes => m_DisabledRunValueTypes;

        public RunDataStats RunDataStats => m_RunDataStats;

        public void Init()
        {
            // When m_RunDataStatsId is null, the biome's own id is the lookup key, so a missing
            // element under that id leaves m_RunDataStats null without failing Validate.
            m_RunDataStats = SingletonMonoBehaviour<Library<string, RunDataStats>>.Instance
                .GetLibraryElement(m_RunDataStatsId ?? m_Id);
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
            // Only the RunDataStats check sets the result to false. The battle table, inn table
            // and route checks log a failure but still return true.
            var isValid = true;
            if (m_StoryDefaultBattleConfigurationTable != null)
                if (SingletonMonoBehaviour<Library<string, Table<BattleConfigurationOption, string>>>.Instance.GetLibraryElement(
                        m_StoryDefaultBattleConfigurationTable) == null)
                    ValidationCheckUtils.LogValidationFail(string.Format("Biome: {0} has invalid m_StoryDefaultBattleConfigurationTable: {1}", m_Id,
                        m_StoryDefaultBattleConfigurationTable));

            // A null or empty inn table is logged as missing; only a non-empty name is looked up
            // in the inn library.
            if (StringUtils.IsNullOrEmpty(m_InnTable))
            {
                ValidationCheckUtils.LogValidationFail(string.Format("Biome: {0} has has no Inn table defined", m_Id));
            }
            else if (SingletonMonoBehaviour<Library<string, Table<InnDefinitionOption, string>>>.Instance.GetLibraryElement(m_InnTable) ==
                     null)
            {
                ValidationCheckUtils.LogValidationFail(string.Format("Biome: {0} has invalid m_InnTable: {1}", m_Id, m_InnTable));
            }

            if (m_Routes.IsNullOrEmpty())
                ValidationCheckUtils.LogValidationFail(string.Format("Biome: {0} has has no routes defined", m_Id));

            // Fails only when a stats id was set explicitly and Init found no element for it.
            if (m_RunDataStatsId != null && m_RunDataStats == null)
            {
                ValidationCheckUtils.LogValidationFail(string.Format("Biome: {0} has invalid m_RunDataStatsId: {1}", m_Id, m_RunDataStatsId));
                isValid = false;
            }

            return isValid;
        }
    }
}
