/*
 * Records whether the frequency range was last set as center and span (true) or as start and stop
 * (false). The choice depends on which dependency started the current resolution. The constructor
 * casts the managed object to a boolean and looks up the UI frequency parameters, but Adjust reads
 * only the resolver's instigator.
 */
using Agilent.SA.GPSA.Deps;
using Agilent.SA.InstInterfaces;
using Keysight.SA.Data;
using System;

namespace Agilent.SA.Rlbc
{
    public class CenterSpanModeDepInfo : Common.DR.DataObjDepInfo
    {
        private static Type[] m_superiors = new Type[]
        {
            typeof(Agilent.SA.Measurements.SpanDepInfo),
            typeof(CenterFreqDepInfo),
            typeof(StartDepInfo),
            typeof(StopDepInfo)
        };

        private IBooleanParameter m_centerSpanMode;
        private IFrequencyParameter m_cf;
        private IFrequencyParameter m_span;
        private IFrequencyParameter m_start;
        private IFrequencyParameter m_stop;

        public CenterSpanModeDepInfo(IDataDictionary info)
            : base(info["CenterSpanMode"],info, m_superiors,null)
        {
            m_centerSpanMode = (IBooleanParameter) _externalObj;
            m_cf = _data.SafeGet<IFrequencyParameter>("Center Frequency UI");
            m_span = _data.SafeGet<IFrequencyParameter>("Span");
            m_start = _data.SafeGet<IFrequencyParameter>("Start Frequency UI");
            m_stop = _data.SafeGet<IFrequencyParameter>("Stop Frequency UI");
        }

        public override void Adjust()
        {
            Common.DR.DependencyInfo dependencyInfo = _dependencyResolver.Instigator;
            // With no instigator, or with one not listed below, the mode keeps its current value.
            if (dependencyInfo != null)
            {
                // A change to center frequency, center frequency UI or span selects center/span
                // mode.
                if ((dependencyInfo is CenterFreqDepInfo) ||
                    (dependencyInfo is CFUIDepInfo) ||
                    (dependencyInfo is SpanDepInfo))
                {
                    _externalObj.Value = true;
                }
                else if ((dependencyInfo is StartUIDepInfo) || (dependencyInfo is StopUIDepInfo))
                {
                    _externalObj.Value = false;
                }
            }
        }
    }
}
