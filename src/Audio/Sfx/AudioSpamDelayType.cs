/*
 * Fixed set of spam-delay levels, each a named minimum gap in seconds between plays, held in
 * m_delaySeconds.
 */
using Assets.Code.Utils;
using Assets.Code.Utils.Attributes;

namespace Assets.Code.Audio.Sfx
{
    public class AudioSpamDelayType : CustomEnum<AudioSpamDelayType>
    {
        public readonly float m_delaySeconds;



        [StaticInitializer]
        public static readonly AudioSpamDelayType NONE;
        public static readonly AudioSpamDelayType SHORT;
        public static readonly AudioSpamDelayType MEDIUM;
        public static readonly AudioSpamDelayType LONG;
        public static readonly AudioSpamDelayType VERY_LONG;



        private AudioSpamDelayType(string name, float delaySeconds) : base(name)
        {
            m_delaySeconds = delaySeconds;
        }

        /// <summary>
        /// Each name is the lowercased field name, such as "very_long" for the 5-second level; NONE
        /// carries 0 seconds.
        /// </summary>
        static AudioSpamDelayType()
        {
            NONE = new AudioSpamDelayType(nameof(NONE).ToLowerInvariant(), 0.0f);
            SHORT = new AudioSpamDelayType(nameof(SHORT).ToLowerInvariant(), 0.25f);
            MEDIUM = new AudioSpamDelayType(nameof(MEDIUM).ToLowerInvariant(), 0.66f);
            LONG = new AudioSpamDelayType(nameof(LONG).ToLowerInvariant(), 1.0f);
            VERY_LONG = new AudioSpamDelayType(nameof(VERY_LONG).ToLowerInvariant(), 5.0f);
        }
        
    }
}
