using FMODUnity;

namespace Assets.Code.Audio.Sfx {
    /// <summary>An attempt for <see cref="PopTextSfxBhv"/> to play a sound effect.</summary>
    public class PopTextSfxAttempt {
        public readonly EventReference m_audioEventRef;

        /// <summary>If non-null, also play the positive confirm or negative confirm SFX.</summary>
        public readonly bool? m_isPositive;

        public PopTextSfxAttempt(EventReference audioEventRef) {
            m_audioEventRef = audioEventRef;
        }

        /// <summary>
        /// Positive wins when both flags are set; with neither set, m_isPositive stays null and no
        /// confirm sound plays.
        /// </summary>
        public PopTextSfxAttempt(EventReference audioEventRef, bool isPositive, bool isNegative) {
            m_audioEventRef = audioEventRef;

            m_isPositive = null;
            if (isPositive) {
                m_isPositive = true;
            }
            else if (isNegative) {
                m_isPositive = false;
            }
        }
    }

}
