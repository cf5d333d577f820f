/*
 * Custom enum of the ways an actor can die. Each value fixes a presentation style and five flags,
 * covering effects, the death-blow graphic, narration, inline death and death class. Each name is
 * its uppercase label lowercased, so "SKILL" becomes "skill".
 */
using Assets.Code.Utils;
using Assets.Code.Utils.Attributes;

namespace Assets.Code.Actor
{
    public class DeathType : CustomEnum<DeathType>
    {
        public readonly DeathPresentationType m_DeathPresentationType;
        public readonly bool m_IsEffectsValid;
        public readonly bool m_SpawnDeathBlowGraphic;
        public readonly bool m_IsNarrationValid;
        /// <summary>
        /// The constructor always overwrites this true initializer with its own argument.
        /// </summary>
        public readonly bool m_IsInlineDeathValid = true;
        public readonly bool m_IsDeathClassValid;

        /// <summary>
        /// The argument order is: name, presentation type, effects, death-blow graphic, narration,
        /// inline death, death class. SKILL is the only type with inline death off. TEAM is the
        /// only one with death class off and the only one using the Detach presentation. Effects
        /// are on only for SKILL, EFFECT and DEBUG.
        /// </summary>
        [StaticInitializer] public readonly static DeathType SKILL = new DeathType("SKILL".ToLowerInvariant(), DeathPresentationType.Standard, true, false, true, false, true);
        public readonly static DeathType EFFECT = new DeathType("EFFECT".ToLowerInvariant(), DeathPresentationType.InLineZoomIn, true, true, true, true, true);
        public readonly static DeathType CHAIN = new DeathType("CHAIN".ToLowerInvariant(), DeathPresentationType.Standard, false, false, false, true, true);
        public readonly static DeathType TEAM = new DeathType("TEAM".ToLowerInvariant(), DeathPresentationType.Detach, false, true, false, true, false);
        public readonly static DeathType ROUND = new DeathType("ROUND".ToLowerInvariant(), DeathPresentationType.Standard, false, true, false, true, true);
        public readonly static DeathType DEBUG = new DeathType("DEBUG".ToLowerInvariant(), DeathPresentationType.InLineZoomIn, true, true, true, true, true);

        private DeathType(
            string name,
            DeathPresentationType deathPresentationType,
            bool isEffectsValid,
            bool spawnDeathBlowGraphics,
            bool isNarrationValid,
            bool isInLineDeathValid,
            bool isDeathClassValid)
            : base(name)
        {
            m_DeathPresentationType = deathPresentationType;
            m_IsEffectsValid = isEffectsValid;
            m_SpawnDeathBlowGraphic = spawnDeathBlowGraphics;
            m_IsNarrationValid = isNarrationValid;
            m_IsInlineDeathValid = isInLineDeathValid;
            m_IsDeathClassValid = isDeathClassValid;
        }
    }
}
