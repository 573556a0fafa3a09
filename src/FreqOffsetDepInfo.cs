using Agilent.SA.Dsp;
using Agilent.SA.InstInterfaces;
using Agilent.SA.Types;
using Keysight.SA.Data;

namespace Agilent.SA.Rlbc
{
    /// <summary>
    /// Freq dependency information class
    /// </summary>
    public class FreqOffsetDepInfo : Common.DR.DataObjDepInfo
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public FreqOffsetDepInfo(IDataDictionary info) :
            base(info["Frequency Offset"], info, m_superiors, null)
        {
            m_cfUI = (IFrequencyParameter)info["Center Frequency UI"];
            m_startUI = (IFrequencyParameter)info["Start Frequency UI"];
            m_stopUI = (IFrequencyParameter)info["Stop Frequency UI"];
            m_cfHW = (IFrequencyParameter)info["Center Frequency"];
            m_startHW = (IFrequencyParameter)info["Start Frequency"];
            m_stopHW = (IFrequencyParameter)info["Stop Frequency"];
        }

        private IFrequencyParameter m_cfUI;
        private IFrequencyParameter m_startUI;
        private IFrequencyParameter m_stopUI;
        private IFrequencyParameter m_cfHW;
        private IFrequencyParameter m_startHW;
        private IFrequencyParameter m_stopHW;
        private static System.Type[] m_superiors =
            new System.Type[] { typeof(CenterFreqDepInfo),
                                typeof(StartDepInfo),
                                typeof(StopDepInfo),
                                typeof(Agilent.SA.Measurements.SpanDepInfo) };



        private void AdjustFreqUIs()
        {
            // inconsistent but same behavior as PSA 8.0.  Sweep-based Tracking generator marker doesn't
            // move at all and everything else behaves correctly.

            double offset = (double)_externalObj.Value;

            //assigning the UI max to HW max + offset. UI min to HW min + offset.
            //this is because UI max > (or >=) the HW max
            //I don't understand this code.... HW min/max concept makes sense.  Offset is just added in a one time event.
            if (m_cfUI.MinValue >= m_cfHW.MaxValue + offset)
            {
                // When the old UI minimum lies at or above the new maximum, the minimums are
                // lowered first so that no minimum exceeds its maximum in between.
                m_cfUI.MinValue = m_cfHW.MinValue + offset;
                m_startUI.MinValue = m_startHW.MinValue + offset;
                m_stopUI.MinValue = m_stopHW.MinValue + offset;
                m_cfUI.MaxValue = m_cfHW.MaxValue + offset;
                m_startUI.MaxValue = m_startHW.MaxValue + offset;
                m_stopUI.MaxValue = m_stopHW.MaxValue + offset;
            }
            else
            {
                //assigning the UI max to HW max + offset. UI min to HW min + offset
                m_cfUI.MaxValue = m_cfHW.MaxValue + offset;
                m_startUI.MaxValue = m_startHW.MaxValue + offset;
                m_stopUI.MaxValue = m_stopHW.MaxValue + offset;
                m_cfUI.MinValue = m_cfHW.MinValue + offset;
                m_startUI.MinValue = m_startHW.MinValue + offset;
                m_stopUI.MinValue = m_stopHW.MinValue + offset;
            }
            //respectively..
            double cfg_freq = m_cfHW.Value + offset;
            // The displayed values are the hardware values plus the offset. For example, hardware
            // center 1 GHz with an offset of 40 GHz shows 41 GHz.
            m_cfUI.Value = cfg_freq;
            m_startUI.Value = m_startHW.Value + offset;
            m_stopUI.Value = m_stopHW.Value + offset;
        }

        public override void FirstChange()
        {
            base.FirstChange();
            AdjustFreqUIs();
        }

        public override void Adjust()
        {
            base.Adjust();
            AdjustFreqUIs();
            // Visited is cleared so the resolver runs this again on its second pass.
            Visited = false;  // clear visited so we also adjust on second pass
        }
    }

}
