/*
 * Clamps a marker's base X value when that element first changes. In non-zero span the range is
 * start to stop frequency, each shifted down by the frequency offset. In zero span the range is 0
 * to the sweep time.
 */
using Agilent.SA.InstInterfaces;
using Keysight.SA.Data;


namespace Agilent.SA.Rlbc
{
    public class LegacyMarkerLimitDepInfo : global::Common.DR.ParameterArrayDepInfo
    {

        public LegacyMarkerLimitDepInfo(IDataDictionary info)
            : base(info["MarkerXBase"] as IDoubleParameterArray)
        {
            this.m_MarkerXBase = info["MarkerXBase"] as IDoubleParameterArray;
            this.m_StartFreq = info["Start Frequency UI"] as IFrequencyParameter;
            this.m_StopFreq = info["Stop Frequency UI"] as IFrequencyParameter;
            this.m_SweepTime = info["Sweep Time"] as ITimeParameter;
            this.m_MarkerX = info["MarkerX"] as ITimeFreqParameterArray;
            this.m_ZeroSpan = info["ZeroSpanBoolean"] as IBooleanParameter;
            this.m_FreqOffset = info["Frequency Offset"] as IFrequencyParameter;
            this.m_MinSweepTime = new DoubleParameter();
            this.m_MinSweepTime.Value = 0;
            this.lastZeroSpan = m_ZeroSpan.Value;
        }

        /// <summary>
        /// For example, start 1e6, stop 2e6 and offset 1e5 give the range 9e5 to 1.9e6. A value of
        /// 2.5e6 becomes 1.9e6 and 5e5 becomes 9e5.
        /// </summary>
        public override void ElementFirstChanged(int indexThatChanged)
        {
            IDoubleParameter dp = m_MarkerXBase[indexThatChanged];
            // The element is written inside its own change handling, so reentrant calls are
            // allowed only for the duration of the clamp.
            dp.AllowReentrantCalls = true;

            if (!m_ZeroSpan.Value)  // non-zero span
            {
                // The maximum is applied before the minimum. If start is above stop, the value
                // ends at the start-based minimum.
                if (dp.Value > m_StopFreq.Value - m_FreqOffset.Value)
                    dp.Value = m_StopFreq.Value - m_FreqOffset.Value;
                // limit min
                if (dp.Value < m_StartFreq.Value - m_FreqOffset.Value)
                    dp.Value = m_StartFreq.Value - m_FreqOffset.Value;
            }
            else                    // zero span
            {
                // limit max
                if (dp.Value > m_SweepTime.Value)
                    dp.Value = m_SweepTime.Value;
                // limit min
                if (dp.Value < 0)
                    dp.Value = 0;
            }

            // Restores the non-reentrant state on every path through the method.
            dp.AllowReentrantCalls = false;
        }

        // Fields
        IDoubleParameterArray m_MarkerXBase;
        IFrequencyParameter m_StartFreq;
        IFrequencyParameter m_StopFreq;
        ITimeParameter m_SweepTime;
        ITimeFreqParameterArray m_MarkerX;
        IBooleanParameter m_ZeroSpan;
        IDoubleParameter m_MinSweepTime;
        IFrequencyParameter m_FreqOffset;
        bool lastZeroSpan;
    }
} 
