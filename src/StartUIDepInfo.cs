/*
 * Turns an edit of the start-frequency UI value into the hardware start frequency by removing the
 * frequency offset, then keeps stop, span and center in step. It has no superior types and works
 * in FirstChange, doing nothing when the emulated model is CXA.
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
    /// StartUI dependency information class
    /// </summary>
    public class StartUIDepInfo : Common.DR.DataObjDepInfo
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public StartUIDepInfo(IDataDictionary info) :
            base(info["Start Frequency UI"], info, m_superiors, null)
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

            double stop = m_stop.Value;
            // Example: UI value 1.5 GHz with offset 0.5 GHz sets start to 1 GHz.
            m_start.Value = (double)_externalObj.Value - m_offset.Value;

            // diff is the new span truncated to whole hertz. When it is odd, stop moves by one and
            // span and center are recomputed. Example: stop 1101, new start 100, span 1000 gives
            // diff 1001, which is above span, so stop becomes 1102, span 1002 and center 601.
            long diff = (long)(stop - m_start.Value);
            if (diff / 2 * 2 != diff)
            {
                if (diff < m_span.Value)
                {
                    m_stop.Value = stop - 1;
                }
                else if (diff > m_span.Value)
                {
                    m_stop.Value = stop + 1;
                }
                m_span.Value = m_stop.Value - m_start.Value;
                m_center.Value = m_start.Value + m_span.Value / 2;
            }
        }
    }
}
