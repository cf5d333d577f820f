/*
 * Tracks how much duration is left for one active arena modifier, counting down only on updates of
 * the modifier's own duration type.
 */
using Assets.Code.Duration;

namespace Assets.Code.Combat.ArenaModifier
{
    public class ArenaModifierInstance
    {
        public readonly ArenaModifierDefinition m_Definition;

        /// <summary>
        /// Starts at the definition's m_DurationAmount. A start of 0 or less never counts down, so
        /// such a modifier is never reported for removal.
        /// </summary>
        private int m_DurationAmountRemaining;

        public ArenaModifierInstance()
        {
        }

        public ArenaModifierInstance(ArenaModifierDefinition definition) : this()
        {
            m_Definition = definition;
            m_DurationAmountRemaining = definition.m_DurationAmount;
        }

        /// <summary>
        /// Updates the duration amount
        /// Should the modifier be removed return true
        /// </summary>
        /// <returns>True when this modifier should be removed</returns>
        public bool UpdateDuration(DurationType durrationType)
        {
            bool should_be_removed = false;
            if (m_Definition.m_DurationType == durrationType && m_DurationAmountRemaining > 0)
            {
                // Example: with an amount of 2, the first matching update returns false and the
                // second returns true. Later calls return false because the count stays at 0.
                --m_DurationAmountRemaining;
                if (m_DurationAmountRemaining == 0)
                {
                    should_be_removed = true;
                }
            }
            return should_be_removed;
        }
    }
}
