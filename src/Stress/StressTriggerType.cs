/*
 * A custom enum of stress triggers. Each value pairs a lowercase name with the SourceType it comes
 * from: "crit" with SKILL, "deaths_door" with STATUS and "death" with DEATH. Because the
 * constructor is private, these static fields are the only instances.
 */
using Assets.Code.Source;
using Assets.Code.Utils;
using Assets.Code.Utils.Attributes;

namespace Assets.Code.Stress
{
    public class StressTriggerType : CustomEnum<StressTriggerType>
    {
        // ------------------------------------------------------------------------------
        // Compound Members
        // ------------------------------------------------------------------------------

        public readonly SourceType m_SourceType;

        // ------------------------------------------------------------------------------
        // Enums
        // ------------------------------------------------------------------------------

        #region Enums

        [StaticInitializer]
        public static readonly StressTriggerType CRIT = new StressTriggerType("CRIT".ToLowerInvariant(), SourceType.SKILL);

        public static readonly StressTriggerType DEATHS_DOOR =
            new StressTriggerType("DEATHS_DOOR".ToLowerInvariant(), SourceType.STATUS);

        public static readonly StressTriggerType DEATH = new StressTriggerType("DEATH".ToLowerInvariant(), SourceType.DEATH);

        #endregion Enums

        // ------------------------------------------------------------------------------
        // Methods
        // ------------------------------------------------------------------------------

        private StressTriggerType(string name, SourceType sourceType)
            : base(name)
        {
            // The source type is fixed per trigger value and can be read from any instance.
            m_SourceType = sourceType;
        }
    }
}
