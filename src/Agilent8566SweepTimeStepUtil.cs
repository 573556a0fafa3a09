using Agilent.SA.InstInterfaces;
using Agilent.SA.Types;
using Agilent.SA.GpsaTypes;
using Agilent.SA.GPSA;
using Agilent.SA.Dsp;
using Keysight.SA.Data;

namespace Agilent.SA.Rlbc
{
	/// <summary>
	/// Utility class to provide next sweep time to enable resolution bandwidth auto coupling mode for
	/// backward compatibility
	/// </summary>
	class Agilent8566SweepTimeStepUtil
	{
		/// <summary>
		/// Sweep time to be updated
		/// </summary>
		private ITimeParameter m_sweepTime;

		/// <summary>
		/// Available sweep time list
		/// </summary>
		private double[] m_sweepTimeStep = { 
                                             1.0e-6, 2.0e-6,  5.0e-6,  10.0e-6, 
                                             20.0e-6, 50.0e-6, 100.0e-6, 
                                             200.0e-6, 500.0e-6, 1.0e-3, 2.0e-3, 
                                             5.0e-3, 10.0e-3, 15.0e-3, 20.0e-3, 
                                             30.0e-3, 50.0e-3, 100.0e-3, 150.0e-3, 
                                             200.0e-3, 300.0e-3, 500.0e-3, 1.0,
                                             1.5, 2.0, 3.0, 5.0, 10.0, 15.0, 20.0, 30.0,
                                             50.0, 100.0, 150.0, 200.0, 300.0, 500.0, 1000.0,
                                             1500.0, 2000.0
                                           };

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="state">State object to manage sweep time object</param>
		public Agilent8566SweepTimeStepUtil(IDataDictionary state)
		{
			// The cast gives null if "Sweep Time" is not a time parameter, and GetNextValue would
			// then fail when it writes the value.
			m_sweepTime = state["Sweep Time"] as ITimeParameter;
		}

		/// <summary>
		/// Get next sweep time from sweep time list and update sweep time
		/// </summary>
        /// <param name="curVal">Current value</param>
		/// <param name="stepCount">Step count</param>
        public void GetNextValue(double curVal, int stepCount)
		{
			// Finds the first ladder entry at or above curVal. Values between two entries snap
			// upward, so 3e-6 maps to the 5e-6 slot.
			int curTimeIndex = 0;

			// Values at or beyond the top entry use the last index directly, because the search
			// loop would find no match for them.
			if (curVal >= m_sweepTimeStep[m_sweepTimeStep.Length - 1])
			{
				curTimeIndex = m_sweepTimeStep.Length - 1;
			}
			else
			{
                for (int i = 0; i < m_sweepTimeStep.Length; i++)
				{
                    if (curVal <= m_sweepTimeStep[i])
					{
						curTimeIndex = i;
						break;
					}
				}
			}

            // Moves stepCount rungs from the matched slot and clamps to the ends of the ladder.
            // From 1.0 with stepCount 2 the result is 2.0.
            int newTimeIndex = curTimeIndex + stepCount;

			if (newTimeIndex < 0)
			{
				newTimeIndex = 0;
			}
			else if (newTimeIndex > m_sweepTimeStep.Length - 1)
			{
				newTimeIndex = m_sweepTimeStep.Length - 1;
			}

			// update sweep time
			m_sweepTime.Value = m_sweepTimeStep[newTimeIndex];
		}
	}
}
