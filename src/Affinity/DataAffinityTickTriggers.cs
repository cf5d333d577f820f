/*
 * Holds a list of tick trigger definitions read from affinity_tick_triggers rows of CSV text, with
 * parseId used as the id in error messages. AddInternal merges another container by appending its
 * list and keeps any duplicates. InitInternal does nothing and ValidateInternal always passes;
 * missing ids are already reported while parsing.
 */
using System.Collections.Generic;
using Assets.Code.Data;
using Assets.Code.Utils;
using Assets.Code.Utils.Serialization;

namespace Assets.Code.Affinity
{
    public class DataAffinityTickTriggers : DataContainer
    {
        private List<AffinityTickTriggerDefinition> m_AffinityTickTriggers;

        public DataAffinityTickTriggers()
        {
            m_AffinityTickTriggers = new List<AffinityTickTriggerDefinition>();
        }

        public DataAffinityTickTriggers(string parseId, string csvText) : this()
        {
            CsvUtils.ParseText(csvText, parseId, this, true, (key, cells) =>
            {
                bool found = false;
                switch (key)
                {
                    case AffinityTickTriggerParse.CSV_KEY_AFFINITY_TICK_TRIGGERS:
                        found = AffinityTickTriggerParse.ParseTextIntoAffinityTickTriggers(cells, GetType(), parseId, m_AffinityTickTriggers);
                        break;
                }
                return found;
            });
        }

        protected override void AddInternal(IAddable addable)
        {
            // The cast throws InvalidCastException if the addable is not a
            // DataAffinityTickTriggers.
            DataAffinityTickTriggers dataAffinityTickTriggers = (DataAffinityTickTriggers)addable;

            m_AffinityTickTriggers.AddRange(dataAffinityTickTriggers.m_AffinityTickTriggers);
        }

        protected override void InitInternal()
        {
        }

        protected override bool ValidateInternal()
        {
            return true;
        }

        public IReadOnlyList<AffinityTickTriggerDefinition> AffinityTickTriggers => m_AffinityTickTriggers;
    }
}
