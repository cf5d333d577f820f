/*
 * Library definition for a summon controller, built from CSV text. The constructor parses each row
 * through CsvUtils; only the sequence key is handled, and its cells are resolved into
 * already-loaded sequence element definitions. Sequence exposes the resolved list in order.
 */
using System.Collections.Generic;
using Assets.Code.Library;
using Assets.Code.UI;
using Assets.Code.Utils;
using UnityEngine;

namespace Assets.Code.Combat.Summon
{
    public class SummonControllerConfigurationDefinition : SerializedLibraryElement<SummonControllerConfigurationDefinition>
    {
        public readonly bool m_ShowWaveProgress;

        private List<SummonSequenceElementDefinition> m_Sequence;

        public SummonControllerConfigurationDefinition(string id, string csvText) : base(id)
        {
            m_Sequence = new List<SummonSequenceElementDefinition>();

            // Each row's key picks a parser; the delegate returns false for any key it does not
            // handle.
            CsvUtils.ParseText(csvText, m_Id, this, true, delegate (string key, string[] cells)
            {
                bool didParse = false;

                switch (key)
                {
                    case SummonSequenceParse.CSV_KEY_SEQUENCE:
                        // Each id is resolved from the sequence element library at parse time, so
                        // those definitions must be loaded before this one is parsed.
                        didParse = SummonSequenceParse.ParseTextIntoSummonSequence(cells, GetType(), id, m_Sequence);
                        break;
                }

                return didParse;
            });
        }

        public void Init()
        {
            
        }

        public override bool Validate()
        {
            // No checks are made here, so validation always succeeds.
            bool isValid = true;

            return isValid;
        }

        public IReadOnlyList<SummonSequenceElementDefinition> Sequence => m_Sequence;
    }
}
