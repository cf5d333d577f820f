/*
 * Holds an actor's run goal definitions, each wrapped with its source. The list is filled by
 * parsing CSV text row by row through RunGoalParse. Containers of this type are merged by
 * AddInternal, which appends the other container's list. SetSource stamps one source type and id
 * on the container and on every definition it holds.
 */
using Assets.Code.Source;
using Assets.Code.Utils;
using System.Collections.Generic;

namespace Assets.Code.Run
{
    public class ActorDataRunGoals : Data.DataContainer, ISourceSetable
    {
        private List<SourceDefinition<RunGoalDefinition>> m_SourceRunGoals;

        public ActorDataRunGoals()
        {
            m_SourceRunGoals = new List<SourceDefinition<RunGoalDefinition>>();
        }

        /// <summary>
        /// Chains this() first so the list exists before any row is parsed into it. The callback
        /// returns whether the row was handled.
        /// </summary>
        public ActorDataRunGoals(string parseId, string csvText) : this()
        {
            CsvUtils.ParseText(csvText, parseId, this, true, (key, cells) =>
            {
                bool wasHandled = false;

                if (!wasHandled)
                {
                    wasHandled = RunGoalParse.ParseTextIntoSourceRunGoals(cells, GetType(), parseId, m_SourceRunGoals);
                }

                return wasHandled;
            });
        }

        protected override void AddInternal(IAddable addable)
        {
            // The cast throws InvalidCastException if the addable is not an ActorDataRunGoals.
            ActorDataRunGoals actorDataRunGoal = (ActorDataRunGoals)addable;

            m_SourceRunGoals.AddRange(actorDataRunGoal.m_SourceRunGoals);
        }

        protected override void InitInternal()
        {
        }

        protected override bool ValidateInternal()
        {
            return true;
        }

        /// <summary>
        /// Sets the container's own source first, then each definition's, so every held entry
        /// reports the same source as the container.
        /// </summary>
        public void SetSource(SourceType sourceType, string sourceId)
        {
            SetSourceType(sourceType);

            foreach (SourceDefinition<RunGoalDefinition> sourceRunGoalDefinition in m_SourceRunGoals)
            {
                sourceRunGoalDefinition.SetSource(sourceType, sourceId);
            }
        }

        public IReadOnlyList<SourceDefinition<RunGoalDefinition>> SourceRunGoals => m_SourceRunGoals;
    }
}
