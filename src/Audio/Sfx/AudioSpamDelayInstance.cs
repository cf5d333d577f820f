/*
 * Remembers when a sound of one delay type last played so IsDelayComplete can check the gap;
 * callers call Refresh when they play.
 */
namespace Assets.Code.Audio.Sfx
{
    public class AudioSpamDelayInstance
    {
        public readonly AudioSpamDelayType m_delayType;

        private float m_prevPlayTime;



        public AudioSpamDelayInstance(AudioSpamDelayType delayType)
        {
            m_delayType = delayType;
            m_prevPlayTime = 0.0f;
        }

        public bool IsDelayComplete => AudioEventUtils.IsSpamDelayDone(m_delayType, m_prevPlayTime);

        public void Refresh()
        {
            m_prevPlayTime = UnityEngine.Time.unscaledTime;
        }

    }
}
