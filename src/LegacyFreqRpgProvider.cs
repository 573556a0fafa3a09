using System;

using Keysight.Ccl.Api.UI;
using Keysight.SA.Data;

namespace Agilent.SA.Rlbc
{
    /// <summary>
    /// Provide list of numeric values to emulate CFRPG and AUTOMATIC frequency parameters
    /// </summary>
    public class LegacyFreqRpgProvider : INumericStepProvider<double>
    {
        /// <summary>
        /// Must be sorted ascending and non-empty, because the search below relies on the order.
        /// </summary>
        private double[] m_valueTable;   // assumed to be same as m_values array stored by the numericParameter

        public LegacyFreqRpgProvider(double[] valueTable)
        {
            m_valueTable = valueTable;
        }
      
        #region INumericStepProvider<double> members
        #region NextValue()

        /// <summary>
        /// Method called by framework when they need to get the next value 
        ///	in the sequence of values.
        /// </summary>
        /// <param name="curVal">the current value of the numeric parameter</param>
        /// <param name="numTicks">How many steps are requested.</param>
        /// <returns></returns>
        public double GetNextValue(double curVal, int numTicks)
        {
            // find the element that has the current value
            int i = 0;
            while (curVal > m_valueTable[i])
                i++;

            double res = m_valueTable[i];
            double temp = 0;
            // both traversal directions are same algorithm - determined by sign of numTicks
            for (int j = 0; j < Math.Abs(numTicks); j++)
            {
                // Once an end of the table is reached, temp becomes curVal and not the edge entry.
                // Example with table {1,2,5}, curVal 2 and numTicks -3: the steps give 1, then
                // curVal 2, then 2 again, so the result is the starting value.
                if (numTicks < 0)
                {
                    if (i != 0)
                    {   // get next lower value (go down 1 element)
                        temp = m_valueTable[--i];
                    }
                    else
                    {   // no more lower values - return original value
                        temp = curVal;
                    }
                }
                else // (numTicks >= 0)
                {
                    if (i != m_valueTable.Length - 1)
                    {   // advance to next relay (go up 1 element)
                        temp = m_valueTable[++i];
                    }
                    else
                    {   // no more positive values - return original value
                        temp = curVal;
                    }
                }
            }
            // When numTicks is 0 the loop does not run and the result is 0, not curVal.
            return temp;
        }

        #endregion NextValue()
        #endregion INumericStepProvider<double> members
    }
}
