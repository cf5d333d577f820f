using Assets.Code.Utils;
using Assets.Code.Utils.Attributes;
using Assets.Code.Campaign;

namespace Assets.Code.Game
{
    /// <summary>
    /// The streak modifier sign decides the outcome: positive is a victory, negative a failure,
    /// zero leaves the run-end streak untouched.
    /// </summary>
    public class GameOverReason : CustomEnum<GameOverReason>
    {
        [StaticInitializer]
        public static readonly GameOverReason
            PARTY_DEAD ,
            VICTORY,
            CASH_OUT,
            ABANDON,

            // At least for now this is not considered part of the normal flow.  Used to determine how to handle the close out summary screen
            // that comes from the campaign only load.
            CAMPAIGN_ONLY_LOAD;

        /// <summary>
        /// Instances are created in the static constructor so names can be lowercased; the
        /// serialized or looked-up names are the lowercase forms.
        /// </summary>
        static GameOverReason()
        {
            PARTY_DEAD = new GameOverReason("PARTY_DEAD".ToLowerInvariant(), PartyKeepType.NONE, -1);
            VICTORY = new GameOverReason("VICTORY".ToLowerInvariant(), PartyKeepType.ALL, 1);
            // Cash out keeps only memoried party members and does not change the streak.
            CASH_OUT = new GameOverReason("CASH_OUT".ToLowerInvariant(), PartyKeepType.MEMORIED, 0);
            ABANDON = new GameOverReason("ABANDON".ToLowerInvariant(), PartyKeepType.NONE, -1);
            // Zero modifier keeps this outside the streak; the party is set to idle instead of
            // kept or lost.
            CAMPAIGN_ONLY_LOAD = new GameOverReason("CAMPAIGN_ONLY_LOAD".ToLowerInvariant(), PartyKeepType.SET_TO_IDLE, 0);
        }

        public readonly PartyKeepType m_PartyKeepType;
        public readonly int m_RunEndStreakModifier;


        private GameOverReason(string name, PartyKeepType partySurviveType, int runEndStreakModifier) : base(name)
        {
            m_PartyKeepType = partySurviveType;
            m_RunEndStreakModifier = runEndStreakModifier;
        }


        public bool IsVictory => m_RunEndStreakModifier > 0;
        public bool IsFailure => m_RunEndStreakModifier < 0;
        /// <summary>
        /// True only for nonzero modifiers, so CASH_OUT and CAMPAIGN_ONLY_LOAD never affect the
        /// streak.
        /// </summary>
        public bool AffectsRunEndStreak => IsVictory || IsFailure;
    }
}
