/*
 * Describes one run goal read from CSV text: its draw chance, completion limit, score, allowed
 * actor classes, category and four condition lists. The constructor fills the condition lists from
 * CSV keys, and Init resolves the category through the category library. RollRunGoal reads the
 * generation conditions, the class check, the completion limit and the chance.
 */
using Assets.Code.Condition;
using Assets.Code.Library;
using Assets.Code.UI;
using Assets.Code.Utils;
using System;
using System.Collections.Generic;
using Assets.Code.Actor;

namespace Assets.Code.Run
{
    public class RunGoalDefinition : SerializedLibraryElement<RunGoalDefinition>, IEquatable<RunGoalDefinition>
    {
        // CSV STUFF

        public readonly float m_Chance;

        private readonly string m_RunGoalCategoryId;
        /// <summary>
        /// Null until Init runs, and still null if no category matches m_RunGoalCategoryId.
        /// </summary>
        private RunGoalCategoryDefinition m_RunGoalCategoryDefinition;

        /// <summary>
        /// An empty list means the goal suits every actor class.
        /// </summary>
        private List<string> m_ActorClassIds = new List<string>();

        public readonly int m_CompletionLimit;

        private List<ConditionDefinition> m_AnyConditions = new List<ConditionDefinition>();
        private List<ConditionDefinition> m_AllConditions = new List<ConditionDefinition>();

        private List<ConditionDefinition> m_GenerationAnyConditions = new List<ConditionDefinition>();
        private List<ConditionDefinition> m_GenerationAllConditions = new List<ConditionDefinition>();

        public readonly int m_Score;

        // CONSTRUCTOR

        public RunGoalDefinition(string id, string csvText) : base(id)
        {
            // Only the four condition keys are handled, each filling its own list; any other key
            // returns false.
            bool CsvParseLineLocal(string key, string[] cells)
            {
                bool ret = false;

                switch (key)
                {
                    case "any_conditions":
                        ret = ConditionParse.ParseCellsIntoConditions( cells, GetType(), m_Id, m_AnyConditions );
                        break;
                    case "all_conditions":
                        ret = ConditionParse.ParseCellsIntoConditions( cells, GetType(), m_Id, m_AllConditions );
                        break;
                    case "generation_any_conditions":
                        ret = ConditionParse.ParseCellsIntoConditions(cells, GetType(), m_Id, m_GenerationAnyConditions);
                        break;
                    case "generation_all_conditions":
                        ret = ConditionParse.ParseCellsIntoConditions(cells, GetType(), m_Id, m_GenerationAllConditions);
                        break;
                }

                return ret;
            }

            CsvUtils.ParseText(csvText, m_Id, this, true, CsvParseLineLocal);
        }

        public void Init()
        {
            // The category library must be loaded before this runs.
            m_RunGoalCategoryDefinition = SingletonMonoBehaviour<Library<string, RunGoalCategoryDefinition>>.Instance.GetLibraryElement(m_RunGoalCategoryId);
        }

        public override bool Validate()
        {
            bool ret = true;

            return ret;
        }

        public RunGoalCategoryDefinition RunGoalCategoryDefinition => m_RunGoalCategoryDefinition;

        public IReadOnlyList<ConditionDefinition> GenerationAnyConditions => m_GenerationAnyConditions;
        public IReadOnlyList<ConditionDefinition> GenerationAllConditions => m_GenerationAllConditions;

        public IReadOnlyList<ConditionDefinition> AnyConditions => m_AnyConditions;

        public IReadOnlyList<ConditionDefinition> AllConditions => m_AllConditions;

        public bool GetIsValidForActorDataClass(ActorDataClass actorDataClass)
        {
            bool ret = true;

            if (m_ActorClassIds.Count > 0)
            {
                // If ids for two classes are listed, an actor of a third class fails.
                ret = m_ActorClassIds.Contains( actorDataClass.Id );
            }

            return ret;
        }

        /// <summary>
        /// Compares by m_Id only, so List.Contains, which reaches this through the default equality
        /// comparer, matches distinct instances with the same id. The == and != operators are not
        /// overloaded and still compare references.
        /// </summary>
        public bool Equals(RunGoalDefinition runGoalDefinition)
        {
            bool ret = false;

            ret = (m_Id == runGoalDefinition.m_Id);

            return ret;
        }
    }
}
