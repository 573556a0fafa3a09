/*
 * Keeps start, stop and center consistent with the current span when center frequency is resolved,
 * with SpanDepInfo listed as its superior. Adjust derives start from center and span unless
 * StartUIDepInfo started the pass. It then re-centers on start if start read back differently,
 * derives stop, and re-centers on stop if stop read back differently.
 */
using System;
using Agilent.SA.GPSA.Deps;

using Agilent.SA.InstInterfaces;
using Agilent.SA.Types;
using Agilent.SA.Dsp;
using Agilent.SA.GpsaTypes;
using Agilent.SA.Utilities.Diagnostics;
using Keysight.SA.Data;

namespace Agilent.SA.Rlbc
{
    /// <summary>
    /// Center Freq dependency information class
    /// </summary>
    public class CenterFreqDepInfo : Common.DR.DataObjDepInfo
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public CenterFreqDepInfo(IDataDictionary info) :
            base(info["Center Frequency"], info, m_superiors, null)
        {
            m_cf = (IFrequencyParameter)info["Center Frequency"];
            m_start = (IFrequencyParameter)info["Start Frequency"];
            m_stop = (IFrequencyParameter)info["Stop Frequency"];
            m_span = (IFrequencyParameter)info["Span"];
            m_offset = (IFrequencyParameter)info["Frequency Offset"];
        }
        private IFrequencyParameter m_cf;
        private IFrequencyParameter m_start;
        private IFrequencyParameter m_stop;
        private IFrequencyParameter m_span;
        private IFrequencyParameter m_offset;
        private static Type[] m_superiors = new Type[] { typeof(Agilent.SA.Measurements.SpanDepInfo) };

        /// <summary>
        /// Identical to SpanDepInfo except calls StartStopCFSpanSet
        /// ensuring a different priority.
        /// </summary>
        public override void Adjust()
        {
            double cf = m_cf.Value;

            // The instigator is the dependency whose change began this pass. After a start-UI
            // edit, start is kept as set rather than derived from center.
            Common.DR.DependencyInfo instigator = _dependencyResolver.Instigator;
            double start;
            if (!(instigator is Agilent.SA.GPSA.Deps.StartUIDepInfo))
            {
                start = cf - m_span.Value / 2.0;
                m_start.Value = start;
            }
            else
            {
                start = m_start.Value;
            }
            // The read-back value can differ from what was written, and the int cast drops
            // differences under one hertz. Example: span 1000, start written as 100 and read back
            // as 200 gives diff 100, so cf becomes 700.
            int diff = (int)(m_start.Value - start);
            if (diff != 0)
            {
                cf = m_start.Value + m_span.Value / 2.0;
                m_cf.Value = cf;
            }
            double stop = cf + m_span.Value / 2.0;
            m_stop.Value = stop;

            // Same read-back check for stop. If stop changed, center moves to stop minus half the
            // span, and when a span change began the pass, start is recomputed from that new
            // center.
            diff = (int)(m_stop.Value - stop);
            if (diff != 0)
            {
                cf = m_stop.Value - m_span.Value / 2.0;
                m_cf.Value = cf;

                if (instigator is Agilent.SA.GPSA.Deps.SpanDepInfo)
                {
                    m_start.Value = m_cf.Value - m_span.Value / 2.0;
                }
            }

        }
    }
}
