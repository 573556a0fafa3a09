/*
 * Resolves a change to start frequency so that start stays below stop and span and center agree
 * with them, with StopDepInfo as its superior. Nothing changes when the emulated model is CXA.
 * Adjust first moves start below stop, then recomputes span while saving the previous span in
 * LastSpan, and finally sets center to the midpoint.
 */
using System;
using Agilent.SA.GPSA;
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
    /// This checks/guarantees that start &lt; stop after change.
    /// </summary>
    public class StartDepInfo : Common.DR.DataObjDepInfo
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public StartDepInfo(IDataDictionary info) :
            base(info["Start Frequency"], info, m_superiors, null)
        {
            m_span = (IFrequencyParameter)info["Span"];
            m_lastSpan = (IFrequencyParameter)info["LastSpan"];
            m_zeroSpan = (IBooleanParameter)info["ZeroSpanBoolean"];
            m_center = (IFrequencyParameter)info["Center Frequency"];
            m_start = (IFrequencyParameter)info["Start Frequency"];
            m_stop = (IFrequencyParameter)info["Stop Frequency"];
            m_offset = (IFrequencyParameter)info["Frequency Offset"];

            m_emulatedModel = info["LegacyModel"] as IEnumParameter;
        }
        IFrequencyParameter m_span;
        IFrequencyParameter m_lastSpan;
        IBooleanParameter m_zeroSpan;
        IFrequencyParameter m_center;
        IFrequencyParameter m_start;
        IFrequencyParameter m_stop;
        IFrequencyParameter m_offset;
        IEnumParameter m_emulatedModel;
        static Type[] m_superiors = new Type[] { typeof(StopDepInfo) };

        /// <summary>
        /// Keeps Start &lt; Stop and also Span and Center consistent
        /// </summary>
        public override void Adjust()
        {
            if ((LegacyEmulationMode)m_emulatedModel.Value == LegacyEmulationMode.CXA ||
                (LegacyEmulationMode)m_emulatedModel.Value == LegacyEmulationMode.CXA)
            {
                return; // leave everything unchanged. Has no effect on CXA
            }

            // Example: stop 1 GHz and start 1.2 GHz, not in zero span, so start becomes 1 GHz
            // minus the legacy minimum span. In zero span, start equals stop.
            if (m_start.Value >= m_stop.Value)
            {
                if (!m_zeroSpan.Value)
                {
                    m_start.Value = m_stop.Value - LegacyInstrument.MinimumSpan;
                }
                else
                {
                    m_start.Value = m_stop.Value;
                }
            }

            double span = m_stop.Value - m_start.Value;
            if (m_span.Value != span)
            {
                // LastSpan is written only when the span actually changes, and holds the span from
                // before this change.
                m_lastSpan.Value = m_span.Value;
                // Outside zero span, a non-negative span below the minimum is raised to the
                // minimum. This changes only the span value written below, not start or stop.
                if (!m_zeroSpan.Value && (span >= 0 && span < LegacyInstrument.MinimumSpan))
                {
                    span = LegacyInstrument.MinimumSpan;
                }
                Common.DR.DependencyInfo instigator = _dependencyResolver.Instigator;
                if (instigator is Agilent.SA.GPSA.Deps.StopUIDepInfo)
                {
                    // When a stop-UI edit began the pass and stop is at most half the minimum
                    // span, start is placed one minimum span below stop.
                    if (m_stop.Value <= LegacyInstrument.MinimumSpan / 2)
                    { //avoid going to zero and therefore 0 MHz record length
                        m_start.Value = m_stop.Value - LegacyInstrument.MinimumSpan;
                    }
                }
                m_span.Value = span;
            }

            // Uses start and stop as read back after the writes above.
            m_center.Value = (m_start.Value + m_stop.Value) / 2.0;

            double temp = m_span.PreviousValue;
        }
    }
}
