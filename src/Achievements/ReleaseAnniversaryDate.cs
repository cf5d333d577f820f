/*
 * Serializable day, month and year fields with preset defaults.
 */
using System;

namespace Assets.Code.Achievements
{
    [Serializable]
    public class ReleaseAnniversaryDate
    {
        public int m_day = 8;
        public int m_month = 5;
        public int m_year = 2023;
    }
}
