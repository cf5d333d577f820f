/*
 * Named run end reasons, each carrying a flag for whether it applies to the profile; EndRun passes
 * one to EventRunEnded.
 */
using Assets.Code.Utils;
using Assets.Code.Utils.Attributes;

namespace Assets.Code.Run
{
    public class RunEndType : CustomEnum<RunEndType>
    {
        public readonly         bool                m_ApplyToProfile;

        private RunEndType(string name, bool applyToProfile) : base(name)
        {
            m_ApplyToProfile = applyToProfile;
        }

        /// <summary>
        /// Reset applies to the profile, while reaching a game mode end point does not.
        /// </summary>
        [StaticInitializer]
        public static readonly  RunEndType         RESET                               = new RunEndType("reset", true);
        public static readonly  RunEndType         GAME_MODE_END_POINT                 = new RunEndType("game_mode_end_point", false);
    }
}
