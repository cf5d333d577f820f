/*
 * Holds skill-replacement definitions, each wrapped in a SourceDefinition, that are read from CSV
 * text and merged across containers. The parsing constructor passes each row to
 * SkillReplacementParse, which appends to the shared list. AddInternal appends another container's
 * entries to that list. SetSource stamps one source type and id on the container and on every
 * entry it holds at that moment.
 */
using System.Collections.Generic;
using Assets.Code.Data;
using Newtonsoft.Json;
using Assets.Code.Utils;
using Assets.Code.Source;

namespace Assets.Code.Skill
{
    public class ActorDataSkillReplacement : DataContainer, ISourceSetable
    {
        private List<SourceDefinition<SkillReplacementDefinition>> m_SourceSkillReplacements;

        //////////
        public ActorDataSkillReplacement(){ 
            m_SourceSkillReplacements = new List<SourceDefinition<SkillReplacementDefinition>>();
        }

        //////////
        public ActorDataSkillReplacement(string parseId, string csvText) : this()
        {
            // Every row is offered to SkillReplacementParse whatever its key, and the callback
            // reports the row as handled only when that call returns true.
            CsvUtils.ParseText(csvText, parseId, this, true, delegate(string key, string[] cells)
            {
                bool isParsed = false;
                if(isParsed == false)
                {
                    isParsed = SkillReplacementParse.ParseTextIntoSourceSkillReplacements(cells, GetType(), parseId, m_SourceSkillReplacements);
                }
                return isParsed;
            });
        }

        //////////
        protected override void AddInternal(IAddable addable)
        {
            // The cast throws if another IAddable type is passed in. Entries are appended after
            // the existing ones as the same objects, with no duplicate check.
            ActorDataSkillReplacement actorDataSkillReplacement = (ActorDataSkillReplacement)addable;
            m_SourceSkillReplacements.AddRange(actorDataSkillReplacement.m_SourceSkillReplacements);
        }

        //////////
        protected override void InitInternal()
        {
        }

        //////////
        protected override bool ValidateInternal()
        {
            return true;
        }

        /////////
        public void SetSource(SourceType sourceType, string sourceId)
        {
            // Entries merged in later through AddInternal keep whatever source they already had,
            // so SetSource must come after all merges to cover them.
            SetSourceType(sourceType);
            foreach(SourceDefinition<SkillReplacementDefinition> sourceSkillReplacement in m_SourceSkillReplacements)
            {
                sourceSkillReplacement.SetSource(sourceType, sourceId);
            }
        }

        //////////
        public IReadOnlyList<SourceDefinition<SkillReplacementDefinition>> SourceSkillReplacements
        {
            // The read-only view wraps the live list, so later merges show through it.
            get{return m_SourceSkillReplacements;}
        }
    }
}
