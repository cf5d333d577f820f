/*
 * Wraps another condition definition and replaces only its ConditionType, using a value set
 * through OverrideConditionType. All other members read through to the wrapped definition.
 */
namespace Assets.Code.Condition
{
    public class OverrideConditionDefinition : IConditionDefinition
    {
        public OverrideConditionDefinition(IConditionDefinition conditionDefinition)
        {
            // Kept by reference, and the other members read from it on each access rather than
            // copying values here.
            m_ConditionDefinition = conditionDefinition;
        }

        public void OverrideConditionType(ConditionType overrideConditionType)
        {
            m_OverrideConditionType = overrideConditionType;
        }

        public string Id => m_ConditionDefinition.Id;

        /// <summary>
        /// Never falls back to the wrapped type. It returns null until OverrideConditionType is
        /// called, and the last call wins.
        /// </summary>
        public ConditionType ConditionType => m_OverrideConditionType;

        public ConditionActorType ConditionActorType => m_ConditionDefinition.ConditionActorType;

        public ConditionActorType SourceConditionActorType => m_ConditionDefinition.SourceConditionActorType;

        public string ConditionString => m_ConditionDefinition.ConditionString;

        public float ConditionNumber => m_ConditionDefinition.ConditionNumber;

        public ConditionNumberType ConditionNumberType => m_ConditionDefinition.ConditionNumberType;

        public bool ConditionMetTarget => m_ConditionDefinition.ConditionMetTarget;

        public bool IsInverse => m_ConditionDefinition.IsInverse;

        public bool IsVisible => m_ConditionDefinition.IsVisible;

        private IConditionDefinition m_ConditionDefinition;
        private ConditionType m_OverrideConditionType;
    }
}
