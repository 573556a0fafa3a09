/*
 * Sets the FreqRpg frequency from span, or from resolution bandwidth in zero span, each time
 * Adjust runs. Span, zero span and RBW dependencies are its superiors.
 */
using Agilent.SA.GPSA.Deps;
using Agilent.SA.InstInterfaces;
using Agilent.SA.Types;
using Keysight.SA.Data;

namespace Agilent.SA.Rlbc
{
    public class FreqRpgDepInfo : Common.DR.DataObjDepInfo
    {
        private static System.Type[] m_superiors = new System.Type[] {
                                                                          typeof (Agilent.SA.Measurements.SpanDepInfo),
                                                                          typeof (ZeroSpanDepInfo),
                                                                          typeof (Agilent.SA.Measurements.RbwDepInfo)
                                                                      };

        private IFrequencyParameter m_freqRpg;
        private IFrequencyParameter m_span;        
        private IFrequencyParameter m_rbwx;
        private IBooleanParameter m_zeroSpan;

        public FreqRpgDepInfo(IDataDictionary info)
            : base(info["FreqRpg"],info, m_superiors,null)
        {
            m_freqRpg = (IFrequencyParameter) _externalObj;
            m_zeroSpan = _data.SafeGet<IBooleanParameter>("ZeroSpanBoolean");
            m_span = _data.SafeGet<IFrequencyParameter>("Span");
            m_rbwx = _data.SafeGet<IFrequencyParameter>("Gaussian3dBRbw");
        }

        public override void Adjust()
        {
            // With a non-zero span the value is span/200, so a 10 MHz span gives 50 kHz. There is
            // no auto flag, so a value written directly is replaced on the next Adjust.
            if (m_zeroSpan.Value.Equals(false))
            {
                _externalObj.Value = m_span.Value / 200;
            }
            else
            {
                // In zero span the value is RBW/20, so a 1 MHz RBW gives 50 kHz.
                _externalObj.Value = m_rbwx.Value / 20;
            }
        }
    }
}
