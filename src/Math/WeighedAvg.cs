/*
 * Keeps an exponential moving average: each added value pulls the average toward it by the erosion
 * factor, so 0 ignores new values and 1 replaces the average.
 */
namespace Assets.Code.Math
{
    public class WeighedAvg<NumericT>
    {
        private float m_erosion = 0f;
        private NumericT m_avg;

        public WeighedAvg(NumericT startVal, float erosionFactor)
        {
            m_avg = startVal;
            m_erosion = erosionFactor;
        }

        public void AddValue(NumericT value)
        {
            // E.g. erosion 0.25, average 8 and value 4 give 8*0.75 + 4*0.25 = 7.
            m_avg = OperatorUtils.Add(OperatorUtils.Multiply(m_avg, 1f - m_erosion), OperatorUtils.Multiply(value, m_erosion));
        }

        public void SetValue(NumericT value)
        {
            m_avg = value;
        }

        public NumericT GetAverage()
        {
            return m_avg;
        }
    }
}
