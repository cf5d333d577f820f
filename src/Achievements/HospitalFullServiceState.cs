/*
 * Records three hospital service flags. IsAllComplete holds only when all three are set, and Clear
 * turns every flag off so a new round can be tracked.
 */
using Assets.Code.Actor;
using System;

namespace Assets.Code.Achievements
{
    [Serializable]
    public class HospitalFullServiceState
    {
        public bool m_diseaseTreated;
        public bool m_negativeQuirkRemoved;
        public bool m_positiveQuirkLocked;

        public bool IsAllComplete
        {
            get
            {
                return m_diseaseTreated
                    && m_negativeQuirkRemoved
                    && m_positiveQuirkLocked;
            }
        }

        public void Clear()
        {
            m_diseaseTreated = false;
            m_negativeQuirkRemoved = false;
            m_positiveQuirkLocked = false;
        }
    }
}
