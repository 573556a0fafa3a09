/*
 * Steps a gate value by one size-dependent increment per call, up or down by the sign of
 * stepCount; a stepCount of zero returns the value unchanged.
 */
using System;
using Keysight.Ccl.Api.UI;

namespace Agilent.SA.Rlbc
{
    public class LegacyGateStepProvider : INumericSequenceProvider, INumericSequenceProvider<double>, INumericStepProvider<double>, INumericStepProvider
    {
        #region INumericSequenceProvider Members

        public Double GetNextValue(Double currentValue, Int32 stepCount)
        {
            if (stepCount > 0)
            {
                currentValue += GetNextValue(currentValue);
            }
            else if (stepCount < 0)
            {
                currentValue -= GetNextValue(currentValue);
            }
            return currentValue;
        }

        #endregion

        /// <summary>
        /// Decades 1e-5, 1e-4 and 1e-3 are tried in turn: a value below twice a decade gets a tenth
        /// of it, and a value below ten times the decade gets the decade itself; anything larger
        /// gets 0.001. For 0.00003 the step is 1e-5.
        /// </summary>
        private Double GetNextValue(double input)
        {
            for (double j = 0.00001; j < 0.01; j *= 10)
            {
                if (input <= j)
                {
                    return (j / 10.0);
                }
                else if (input / 2.0 < j)
                {
                    return (j / 10.0);
                }
                else if (input < j * 10.0)
                {
                    return (j);
                }
            }
            return (0.001);
        }
    }
}
