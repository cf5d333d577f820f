/*
 * Defines the fixed set of disable-narration kinds as a CustomEnum with five instances. Each
 * instance is named by its lower-cased member name (for example "valley_bridge") and carries two
 * flags. Only VALLEY_BARRICADE sets both flags; VALLEY_BRIDGE and VALLEY_GRAVEYARD set just the
 * biome flag, and NONE and GAME_RESULTS set neither.
 */
using Assets.Code.Utils;

namespace Assets.Code.Audio.Narration
{
    public class DisableNarrationType : CustomEnum<DisableNarrationType>
    {
        public static readonly DisableNarrationType NONE = new DisableNarrationType(nameof(NONE).ToLowerInvariant(), requiresBiomeTypeTag: false, requiresCompletedIntroValleyBarricadeCount: false);
        public static readonly DisableNarrationType VALLEY_BRIDGE = new DisableNarrationType(nameof(VALLEY_BRIDGE).ToLowerInvariant(), requiresBiomeTypeTag: true, requiresCompletedIntroValleyBarricadeCount: false);
        public static readonly DisableNarrationType VALLEY_GRAVEYARD = new DisableNarrationType(nameof(VALLEY_GRAVEYARD).ToLowerInvariant(), requiresBiomeTypeTag: true, requiresCompletedIntroValleyBarricadeCount: false);
        public static readonly DisableNarrationType VALLEY_BARRICADE = new DisableNarrationType(nameof(VALLEY_BARRICADE).ToLowerInvariant(), requiresBiomeTypeTag: true, requiresCompletedIntroValleyBarricadeCount: true);
        public static readonly DisableNarrationType GAME_RESULTS = new DisableNarrationType(nameof(GAME_RESULTS).ToLowerInvariant(), requiresBiomeTypeTag: false, requiresCompletedIntroValleyBarricadeCount: false);

        /// <summary>
        /// Set for the three valley kinds and false for NONE and GAME_RESULTS.
        /// </summary>
        public readonly bool m_requiresBiomeTypeTag;
        /// <summary>
        /// True only for VALLEY_BARRICADE, the one kind that also depends on the completed intro
        /// valley barricade count.
        /// </summary>
        public readonly bool m_requiresCompletedIntroValleyBarricadeCount;

        public DisableNarrationType(string name, bool requiresBiomeTypeTag, bool requiresCompletedIntroValleyBarricadeCount) : base(name)
        {
            m_requiresBiomeTypeTag = requiresBiomeTypeTag;
            m_requiresCompletedIntroValleyBarricadeCount = requiresCompletedIntroValleyBarricadeCount;
        }
    }
}
