/*
 * Resolves a change to stop frequency so that stop is not below start and center stays the
 * midpoint, with StartDepInfo as its superior. Nothing changes when the emulated model is CXA.
 * Span is recomputed here only when StartUIDepInfo began the pass; otherwise only stop and center
 * can change.
 */
using System;
using Agilent.SA.GPSA;
using Agilent.SA.GPSA.Deps;

using Agilent.SA.InstInterfaces;
using Agilent.SA.Types;
using Agilent.SA.Dsp;
using Agilent.SA.GpsaTypes;
using Keysight.SA.Data;

namespace Agilent.SA.Rlbc
{
    /// <summary>
    /// This checks/guarantees that stop &gt; start after change.
    /// </summary>
    public class StopDepInfo : Common.DR.DataObjDepInfo
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public StopDepInfo(IDataDictionary info) :
            base(info["Stop Frequency"], info, m_superiors, null)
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
        static Type[] m_superiors = new Type[] { typeof(StartDepInfo) };

        /// <summary>
        /// Keeps stop &gt; start and keeps SPAN and CENTER consistent.
        /// </summary>
        public override void Adjust()
        {
            if ((LegacyEmulationMode)m_emulatedModel.Value == LegacyEmulationMode.CXA ||
                (LegacyEmulationMode)m_emulatedModel.Value == LegacyEmulationMode.CXA)
            {
                return; // leave everything unchanged. Has no effect on CXA
            }
            
            // Equal start and stop pass unchanged. Only stop below start is corrected, either to
            // start plus the minimum span or, in zero span, to start itself.
            if (m_stop.Value < m_start.Value)
            {
                if (!m_zeroSpan.Value)
                {
                    m_stop.Value = m_start.Value + LegacyInstrument.MinimumSpan;
                }
                else
                {
                    m_stop.Value = m_start.Value;
                }
            }

            Common.DR.DependencyInfo instigator = _dependencyResolver.Instigator;
            // Only a start-UI edit recomputes span here, with the old span saved to LastSpan
            // first.
            if (instigator is Agilent.SA.GPSA.Deps.StartUIDepInfo)
            {
                double span = m_stop.Value - m_start.Value;
                if (m_span.Value != span)
                {
                    m_lastSpan.Value = m_span.Value;
                    // Outside zero span, a non-negative span under the minimum is raised to the
                    // minimum before it is stored.
                    if (!m_zeroSpan.Value && (span >= 0 && span < LegacyInstrument.MinimumSpan))
                    {
                        span = LegacyInstrument.MinimumSpan;
                    }
                    m_span.Value = span;
                    // If the span parameter reads back a value other than the one written, start
                    // is moved so that stop minus start matches the stored span.
                    if (span != m_span.Value)
                    { // keep stop fixed since we're at minimum span.
                        m_start.Value = m_stop.Value - m_span.Value;
                    }
                }
            }
            // Uses start and stop after the corrections above.
            m_center.Value = (m_start.Value + m_stop.Value) / 2;
        }
    }
}
