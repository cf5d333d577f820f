/*
 * Holds one resist's data, filled by CsvUtils.ParseText from a resource's text and keyed by id in
 * LibraryResist. It names the stats the resist reads: an actor stat, a run stat, an actor stat
 * that performers subtract, a crit modifier and clamp bounds. It also holds the lists
 * ResistCalculation matches effects against: skill attributes, token ids and tags, buff, dot and
 * quirk tags, and positive or negative run value types. The IsDeath and IsStress flags pick out
 * the resists used by the deaths-door and stress checks. Read-only list views expose its data to
 * callers.
 */
namespace Assets.Code.Resist {
    using System.Collections.Generic;
    using Actor;
    using Library;
    using Run;
    using Skill;
    using Source;
    using Utils;

    public class ResistDefinition : ILibraryElement<string> {
        public readonly string m_Id;
        public readonly ActorStatType m_ActorStatType;
        public readonly string m_ActorStatSubType;
        public readonly ActorStatType m_IgnoreActorStatType;
        public readonly RunStatType m_RunStatType;
        public readonly string m_RunStatSubType;
        public readonly float m_CritMod;
        /// <summary>
        /// The default bounds span the whole float range, so Clamp leaves values unchanged unless
        /// the data sets tighter limits.
        /// </summary>
        public readonly float m_Min = float.MinValue;
        public readonly float m_Max = float.MaxValue;

        private List<SkillAttributeType> m_SkillAttributes;
        private List<string> m_TokenIds;
        private List<string> m_TokenTags;
        private List<string> m_BuffTags;
        private List<string> m_DotTags;
        private List<string> m_QuirkTags;
        private List<RunValueType> m_PositiveRunValueTypes;
        private List<RunValueType> m_NegativeRunValueTypes;
        private List<SourceType> m_IgnoreSourceTypes;
        private List<SourceType> m_IgnorePopTextSourceTypes;
        private bool m_IsDeath;
        private bool m_IsStress;

        /// <summary>
        /// Every list starts empty, so matching code can enumerate and call Contains without null
        /// checks even when the data lists nothing.
        /// </summary>
        public ResistDefinition() {
            this.m_SkillAttributes = new List<SkillAttributeType>();
            this.m_TokenIds = new List<string>();
            this.m_TokenTags = new List<string>();
            this.m_BuffTags = new List<string>();
            this.m_DotTags = new List<string>();
            this.m_QuirkTags = new List<string>();
            this.m_PositiveRunValueTypes = new List<RunValueType>();
            this.m_NegativeRunValueTypes = new List<RunValueType>();
            this.m_IgnoreSourceTypes = new List<SourceType>();
            this.m_IgnorePopTextSourceTypes = new List<SourceType>();
        }

        /// <summary>
        /// Chaining to the parameterless constructor creates the lists before parsing fills this
        /// instance.
        /// </summary>
        public ResistDefinition(string id, string csvText)
            : this() {
            this.m_Id = id;

            CsvUtils.ParseText(
                csvText,
                id,
                this);
        }

        /// <summary>
        /// Does nothing, though LibraryResist calls it for each definition before adding it.
        /// </summary>
        public void Init() { }

        #region ILibraryElement implementation

        public bool IsKeyEqual(string key) { return this.m_Id == key; }

        public string GetKey() { return this.m_Id; }

        /// <summary>
        /// Always reports valid.
        /// </summary>
        public bool Validate() { return true; }

        #endregion

        public IReadOnlyList<SkillAttributeType> SkillAttributes { get { return this.m_SkillAttributes; } }

        public IReadOnlyList<string> TokenIds { get { return this.m_TokenIds; } }

        public IReadOnlyList<string> TokenTags { get { return this.m_TokenTags; } }

        public IReadOnlyList<string> BuffTags { get { return this.m_BuffTags; } }

        public IReadOnlyList<string> DotTags { get { return this.m_DotTags; } }

        public IReadOnlyList<string> QuirkTags { get { return this.m_QuirkTags; } }

        /// <summary>
        /// Source types for which a successful resist fires its event with pop text turned off.
        /// </summary>
        public IReadOnlyList<SourceType> IgnorePopTextSourceTypes {
            get { return this.m_IgnorePopTextSourceTypes; }
        }

        public IReadOnlyList<RunValueType> PositiveRunValueTypes { get { return this.m_PositiveRunValueTypes; } }

        public IReadOnlyList<RunValueType> NegativeRunValueTypes { get { return this.m_NegativeRunValueTypes; } }

        /// <summary>
        /// Marks resists that CalculateDeath tests when deaths door is not saved by a token.
        /// </summary>
        public bool IsDeath { get { return this.m_IsDeath; } }

        /// <summary>
        /// Marks resists that CalculateStress tests, with the actor resisting against itself.
        /// </summary>
        public bool IsStress { get { return this.m_IsStress; } }
    }
}
