/*
 * Defines the fixed set of tick trigger types as a custom enum. Because the constructor is
 * private, only the seven values declared here exist. Each value is named with the lowercase form
 * of its field name, such as health_heal for HEALTH_HEAL. Each also carries an immediacy flag,
 * which is true for every value except BANTER.
 */
using Assets.Code.Utils;
using Assets.Code.Utils.Attributes;
using System;

namespace Assets.Code.Affinity
{
    public class AffinityTickTriggerType : CustomEnum<AffinityTickTriggerType>
    {
        [StaticInitializer]
        public static readonly AffinityTickTriggerType SKILL = new AffinityTickTriggerType("SKILL".ToLowerInvariant(), isImmmediate: true);
        public static readonly AffinityTickTriggerType EFFECT = new AffinityTickTriggerType("EFFECT".ToLowerInvariant(), isImmmediate: true);
        public static readonly AffinityTickTriggerType HEALTH_HEAL = new AffinityTickTriggerType("HEALTH_HEAL".ToLowerInvariant(), isImmmediate: true);
        public static readonly AffinityTickTriggerType PERFORMER_MOVED = new AffinityTickTriggerType("PERFORMER_MOVED".ToLowerInvariant(), isImmmediate: true);
        public static readonly AffinityTickTriggerType REVENGE = new AffinityTickTriggerType("REVENGE".ToLowerInvariant(), isImmmediate: true);
        public static readonly AffinityTickTriggerType FOLLOW_UP = new AffinityTickTriggerType("FOLLOW_UP".ToLowerInvariant(), isImmmediate: true);
        public static readonly AffinityTickTriggerType BANTER = new AffinityTickTriggerType("BANTER".ToLowerInvariant(), isImmmediate: false);

        public readonly bool m_IsImmediate;

        private AffinityTickTriggerType(string name, bool isImmmediate) : base(name)
        {
            m_IsImmediate = isImmmediate;
        }
    }
}
