/*
 * Derives the center frequency step from span or resolution bandwidth while the step state flag is
 * true. It clears that flag when the step itself is first changed directly. Span, step state and
 * RBW dependencies are its superiors.
 */
using Agilent.SA.GPSA.Deps;
using Agilent.SA.InstInterfaces;
using Keysight.SA.Data;

namespace Agilent.SA.Rlbc
{
    public class CFStepDepInfo : Common.DR.DataObjDepInfo
    {
        private IBooleanParameter m_cfStepAuto;
        private IFrequencyParameter m_cfStep;
        private IFrequencyParameter m_span;
        private IFrequencyParameter m_rbwx;
        private IFrequencyParameter m_cf;
        private static System.Type[] m_superiors = new System.Type[]
        {
            typeof(SpanDepInfo),
            typeof(Agilent.SA.GPSA.Deps.CFStepAutoDepInfo),
            typeof(RbwDepInfo)
        };

        public CFStepDepInfo(IDataDictionary info)
            : base(info["Center Frequency Step"],info, m_superiors,null)
        {
            m_cfStep = (IFrequencyParameter) _externalObj;
            m_cfStepAuto = _data.SafeGet<IBooleanParameter>("Center Frequency Step State");
            m_span = _data.SafeGet<IFrequencyParameter>("Span");
            m_rbwx = _data.SafeGet<IFrequencyParameter>("Gaussian3dBRbw");
            m_cf = _data.SafeGet<IFrequencyParameter>("Center Frequency");
        }

        public override void FirstChange()
        {
            // A direct edit of the step turns auto off, so later Adjust calls write nothing and
            // the edited value stays.
            m_cfStepAuto.Value = false;
        }

        public override void Adjust()
        {
            if (m_cfStepAuto.Value.Equals(true))
            {
                // In zero span the step is a quarter of RBW, so a 1 MHz RBW gives 250 kHz;
                // otherwise it is a tenth of the span, so a 100 MHz span gives 10 MHz.
                if (m_span.Value.Equals(0.0))
                {
                    _externalObj.Value = m_rbwx.Value / 4;
                }
                else
                {
                    _externalObj.Value = m_span.Value / 10;
                }
            }
        }
    }
}
