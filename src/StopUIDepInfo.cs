/*
 * Turns an edit of the stop-frequency UI value into the hardware stop frequency by removing the
 * offset, then adjusts start, span and center. It has no superior types and works in FirstChange,
 * doing nothing when the emulated model is CXA.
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
    /// StopUI dependency information class
    /// </summary>
    public class StopUIDepInfo : Common.DR.DataObjDepInfo
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public StopUIDepInfo(IDataDictionary info) :
            base(info["Stop Frequency UI"], info, m_superiors, null)
        {
            m_start = (IFrequencyParameter)info["Start Frequency"];
            m_offset = (IFrequencyParameter)info["Frequency Offset"];
            m_stop = (IFrequencyParameter)info["Stop Frequency"];
            m_span = (IFrequencyParameter)info["Span"];
            m_center = (IFrequencyParameter)info["Center Frequency"];
            m_emulatedModel = info["LegacyModel"] as IEnumParameter;
        }
        IFrequencyParameter m_start;
        IFrequencyParameter m_offset;
        IFrequencyParameter m_stop;
        IFrequencyParameter m_span;
        IFrequencyParameter m_center;
        IEnumParameter m_emulatedModel;
        static Type[] m_superiors = new Type[] { };

        public override void FirstChange()
        {
            if ((LegacyEmulationMode)m_emulatedModel.Value == LegacyEmulationMode.CXA ||
                (LegacyEmulationMode)m_emulatedModel.Value == LegacyEmulationMode.CXA)
            {
                return; // leave everything unchanged. Has no effect on CXA
            }
            
            base.FirstChange();

            double start = m_start.Value;
            // Example: UI value 1.5 GHz with offset 0.5 GHz sets stop to 1 GHz.
            m_stop.Value = (double)_externalObj.Value - m_offset.Value;

            // diff is truncated to whole hertz. When odd, start moves up by one if diff is below
            // the current span, or down by one if above, and span and center follow. Example:
            // start 100, new stop 1101, span 1000 gives start 99, span 1002 and center 600.
            long diff = (long)(m_stop.Value - start);
            if (diff / 2 * 2 != diff)
            {
                if (diff < m_span.Value)
                {
                    m_start.Value = start + 1;
                }
                else if (diff > m_span.Value)
                {
                    m_start.Value = start - 1;
                }
                m_span.Value = m_stop.Value - m_start.Value;
                m_center.Value = m_start.Value + m_span.Value / 2;
            }
        }
    }
}
