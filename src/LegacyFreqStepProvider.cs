using System;
using System.Linq;

using Keysight.Ccl.Api.UI;


namespace Agilent.SA.Rlbc
{
    /// <summary>
    /// This class will handle sets of frequency values that are dependant in each other.
    /// What this class does is it takes the values, and implements the INumericQuantizationProvider 
    /// interface, that exposes the 'AdjustValue()' method. When the data "framework" inspects
    /// parameters that implement the INumericQuantizationProvider interface, it calls that method
    /// and sets the value to what was returned from 'AdjustValue()'. What this allows us to do is
    /// to set frequency values that are "dependant" to other settings that existed in 8560 and 8590
    /// instruments. I used Range-per-Division specifically for the reason mentioned above, however,
    /// this logic can be very userfull in other areas where similar type of behavior and restrictions
    /// need to be implemented in the application. 
    /// In this case, frequency value is bound by a set of values that relate new SA application to
    /// 8560/8590 behavior.
    /// </summary>
    public class LegacyFreqStepProvider : INumericQuantizationProvider<double>
    {
        /// <summary>
        /// The values must be sorted ascending and non-empty. AdjustValue and both step helpers
        /// index the first and last elements directly.
        /// </summary>
        public LegacyFreqStepProvider(double[] values)
        {
            m_values = values;
        }

        #region Private Methods

        /// <summary>
        /// Returns the first entry strictly greater than currentValue, which clamps to the last
        /// entry at the top. Example with {1,2,5}: 2 gives 5, and 7 gives 5.
        /// </summary>
        private double GetNextValueUp(double currentValue)
        {
            int i = 0;
            for (; i < m_values.Length; i++)
            {
                if (currentValue < m_values[i])
                {
                    break;
                }
            }
            if (i > m_values.Length - 1)
            {
                //overflow
                i--;
            }
            return m_values[i];
        }

        /// <summary>
        /// Returns the last entry strictly below currentValue, which clamps to the first entry at
        /// the bottom. Example with {1,2,5}: 2 gives 1, and 0 gives 1.
        /// </summary>
        private double GetNextValueDown(double currentValue)
        {
            int i = m_values.Length - 1;
            for (; i >= 0; i--)
            {
                if (currentValue > m_values[i])
                {
                    break;
                }
            }
            if (i < 0)
            {
                //underflow
                i++;
            }
            return m_values[i];
        }
        #endregion Private Methods

        #region INumericStepProvider<double> Members

        /// <summary>
        /// Each step starts from the previous result. A value that lies between entries therefore
        /// moves to the neighbouring entry on its first step. A stepCount of 0 returns the value
        /// unchanged.
        /// </summary>
        public double GetNextValue(double currentValue, int stepCount)
        {
            if (stepCount < 0)
            {
                for (int i = 0; i < (-1)*stepCount; i++)
                {
                    currentValue = GetNextValueDown(currentValue);
                }
            }
            else if (stepCount > 0)
            {
                for (int i = 0; i < stepCount; i++)
                {
                    currentValue = GetNextValueUp(currentValue);
                }
            }

            return currentValue;
        }

        #endregion

        #region INumericQuantizationProvider<double> Members

        /// <summary>
        /// Returns the nearest value in the defined table to currentValue
        /// </summary>
        public double AdjustValue(double currentValue)
        {
            // Values outside the table clamp to its ends. This also guarantees the loop below
            // stops before the end of the table and that i is at least 1 when it is decremented.
            if (currentValue <= m_values[0]) return m_values[0];
            if (currentValue >= m_values[m_values.Length - 1]) return m_values[m_values.Length - 1];
            int i = 0;
            while (currentValue > m_values[i])
                i++;
            if (i == m_values.Length) return m_values[m_values.Length - 1];
            i--;
            // A midpoint tie rounds up. Example with {1,2,5}: 3.5 gives 5 and 3.4 gives 2.
            if (currentValue >= ((m_values[i] + m_values[i+1])/2.0)) 
                return m_values[i+1];
            return m_values[i];
        }
        #endregion

        private double[] m_values;
    }
}
