/*
 * Holds one limit-line segment as a start point, upper and lower limit values and a sloped flag.
 * The properties read and write without validation, so the lower limit may exceed the upper.
 */
namespace Agilent.SA.Rlbc
{
    public class LegacyLimit
    {
        private double m_startFreqHz;
        private double m_limitUpper;
        private double m_limitLower;	// Units:  UNKNOWN
        private bool m_sloped;

        /// <summary>
        /// The three-argument form always sets Sloped to true, the same as the default.
        /// </summary>
        public LegacyLimit(double SegmentStart, double UpperLimit, double LowerLimit)
        {
            m_startFreqHz = SegmentStart;
            m_limitUpper = UpperLimit;
            m_limitLower = LowerLimit;
            m_sloped = true;
        }

        public LegacyLimit(double SegmentStart, double UpperLimit, double LowerLimit,  bool Sloped)
        {
            m_startFreqHz = SegmentStart;
            m_limitUpper = UpperLimit;
            m_limitLower = LowerLimit;
            m_sloped = Sloped;
        }

        /// <summary>
        /// A parameterless instance starts from the values in RestoreDefault.
        /// </summary>
        public LegacyLimit()
        {
            RestoreDefault();
        }

        public double SegmentStart
        {
            get { return m_startFreqHz; }
            set { m_startFreqHz = value; }
        }
        public double LimitUpper
        {
            get { return m_limitUpper; }
            set { m_limitUpper = value; }
        }
        public double LimitLower 
        {
            get { return m_limitLower; }
            set { m_limitLower = value; }
        }
        public bool Sloped
        {
            get { return m_sloped; }
            set { m_sloped = value; }
        }

        /// <summary>
        /// Resets to a segment starting at 0 with limits 50 and -175, sloped.
        /// </summary>
        public void RestoreDefault()
        {
            m_startFreqHz = 0.0;
            m_limitUpper = 50.0;
            m_limitLower = -175.0;
            m_sloped = true;
        }
    }
}
