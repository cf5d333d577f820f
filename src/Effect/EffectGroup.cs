/*
 * Holds source-tagged effect definitions for one effect type, plus an apply limit where zero means
 * no limit. Groups can be copied, extended and stamped with a source, and two groups may combine
 * only when neither has a limit and both hold the same type instance.
 */
using System.Collections.Generic;
using Assets.Code.Source;

namespace Assets.Code.Effect {
    public class EffectGroup<EffectDataType> : ISourceSetable where EffectDataType : EffectType<EffectDataType> {
        public readonly EffectDataType m_EffectType;

        List<SourceDefinition<EffectDefinition>> m_SourceEffects;

        int m_ApplyLimit;

        public EffectGroup () {
            m_SourceEffects = new List<SourceDefinition<EffectDefinition>>();
        }

        /// <summary>
        /// A true flag gives a limit of 1, and false leaves it at 0.
        /// </summary>
        public EffectGroup (EffectDataType effectType, bool isApplyLimit) : this() {
            m_EffectType = effectType;
            if (isApplyLimit) { m_ApplyLimit = 1; }
        }

        /// <summary>
        /// The list is new, but it holds the same entries as the given group.
        /// </summary>
        public EffectGroup (EffectGroup<EffectDataType> effectGroup) : this() {
            m_EffectType = effectGroup.m_EffectType;
            m_SourceEffects.AddRange(effectGroup.m_SourceEffects);
            m_ApplyLimit = effectGroup.ApplyLimit;
        }

        /// <summary>
        /// Stamps the given source onto every effect currently in the group.
        /// </summary>
        public void SetSource (SourceType sourceType, string sourceId) {
            foreach (SourceDefinition<EffectDefinition> sourceEffect in m_SourceEffects) {
                sourceEffect.SetSource(sourceType, sourceId);
            }
        }

        public IReadOnlyList<SourceDefinition<EffectDefinition>> SourceEffects => m_SourceEffects;

        public int ApplyLimit => m_ApplyLimit;

        public bool HasApplyLimit => m_ApplyLimit > 0;

        /// <summary>
        /// Each test becomes 1 or 0, so the AND is 1 only when all three hold. For example, limits
        /// 0 and 0 with the same instance give 1&amp;1&amp;1, which is true. The object casts
        /// compare references, so equal but distinct type objects do not combine.
        /// </summary>
        public bool GetCanCombine (EffectGroup<EffectDataType> combineEffectGroup) {
            return (System.Convert.ToInt32(m_ApplyLimit == 0)
                 & System.Convert.ToInt32(combineEffectGroup.m_ApplyLimit == 0)
                 & System.Convert.ToInt32((object)m_EffectType == (object)combineEffectGroup.m_EffectType)) == 1;
        }

        public void AddEffects (IReadOnlyList<SourceDefinition<EffectDefinition>> sourceEffects) {
            m_SourceEffects.AddRange(sourceEffects);
        }

        /// <summary>
        /// A value of 0 or less makes HasApplyLimit false.
        /// </summary>
        public void SetApplyLimit (int applyLimit) {
            m_ApplyLimit = applyLimit;
        }
    }
}
