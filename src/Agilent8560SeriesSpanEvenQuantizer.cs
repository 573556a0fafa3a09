using System;
using System.Windows.Forms;
using Keysight.Ccl.Api.UI;

using Agilent.SA.Types;
using Agilent.SA.GpsaTypes;
using Agilent.SA.InstInterfaces;
using Agilent.SA.Utils;
using Keysight.SA.Data;


namespace Agilent.SA.Rlbc
{
    /// <summary>
    /// Span quantizer that clamps a requested span so it stays inside the start/stop frequency
    /// range around the current centre, then rounds it up to an even whole number.
    /// </summary>
    public class Agilent8560SeriesSpanEvenQuantizer : INumericQuantizationProvider, INumericQuantizationProvider<double>
    {
        IDataDictionary m_parms;
        IFrequencyParameter m_cf;
        IFrequencyParameter m_start;
        IFrequencyParameter m_stop;
        IFrequencyParameter m_frequencyOffset;
        IMessageService m_MessageService;

        public Agilent8560SeriesSpanEvenQuantizer(IDataDictionary state)
        {
            m_parms = state;
        }

        /// <summary>
        /// Reads the frequency parameters fresh on every call, so they always reflect the current
        /// state dictionary.
        /// </summary>
        public double AdjustValue(double candidate)
        {
            m_MessageService = InstrumentServiceProvider.GetService<IMessageService>();

            m_cf = (IFrequencyParameter)m_parms["Center Frequency UI"];
            m_start = (IFrequencyParameter)m_parms["Start Frequency UI"];
            m_stop = (IFrequencyParameter)m_parms["Stop Frequency UI"];

            m_frequencyOffset = (IFrequencyParameter)m_parms["Frequency Offset"];

            // 8566 - if current center frequency is less than the FreqOffset value, then set the center frequency to FreqOffset
            if ((m_stop.Value + m_start.Value) / 2 < m_frequencyOffset.Value)
            {
                m_cf.Value = m_frequencyOffset.Value;
            }

            // if new value will be less than allowed then use allowed span set center
            // frequency to where it was and alert the user
            if (((m_stop.Value + m_start.Value) / 2) - candidate / 2 < m_start.MinValue)
            {
                // calc from center back out to desired parameters
                candidate = (((m_stop.Value + m_start.Value) / 2) - m_start.MinValue - m_frequencyOffset.Value) * 2;
                // The maximum span is limited by Frequency Range and current Center Frequency setting.
                m_MessageService.PostAdvisoryMsg("Allowable span exceeded for current centre frequency");
            }
            else
            {
                // are we too high?
                if (((m_stop.Value + m_start.Value) / 2) + candidate / 2 > m_stop.MaxValue)
                {
                    // do calc from current center to max value
                    candidate = (m_stop.MaxValue - ((m_stop.Value + m_start.Value) / 2) - m_frequencyOffset.Value) * 2;
                    // The maximum span is limited by Frequency Range and current Center Frequency setting.
                    m_MessageService.PostAdvisoryMsg("Allowable span exceeded for current centre frequency");
                }
            }

            // Last step is to check the answer to make sure it doesnt go below minimum resolution
            if (candidate < LegacyInstrument.MinimumSpan && candidate != 0.0)
                candidate = LegacyInstrument.MinimumSpan;

            //round it up to the neareast even frequency value
            double newCandidate = Math.Ceiling(candidate);
            // Rounds up to an even value: 1001.2 becomes 1002 after ceiling, and 1001.0 becomes
            // 1002. The result is even, so half the span is a whole number.
            if ((newCandidate % 2) == 0)
                return newCandidate;
            else
                return newCandidate + 1;
        }
    }
}
