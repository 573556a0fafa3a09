using System;
using Agilent.SA.GPSA.Deps;

using Agilent.SA.InstInterfaces;
using Agilent.SA.Types;
using Agilent.SA.Dsp;
using Agilent.SA.GpsaTypes;
using Keysight.SA.Data;
using System.Collections;

namespace Agilent.SA.Rlbc
{
    /// <summary>
    /// Freq Max/Min dependency information class
    /// </summary>
    public class FreqMaxMinDepInfo : Common.DR.DependencyInfo
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public FreqMaxMinDepInfo(IDataDictionary info) :
            base(m_superiors)
        {
            _info = info;
            m_zeroSpan = (IBooleanParameter)info["ZeroSpanBoolean"];
            m_startFreq = (IFrequencyParameter)info["Start Frequency"];
            m_startFreqUI = (IFrequencyParameter)info["Start Frequency UI"];
            m_cf = (IFrequencyParameter)info["Center Frequency"];
            m_cfUI = (IFrequencyParameter)info["Center Frequency UI"];
            m_stopFreq = (IFrequencyParameter)info["Stop Frequency"];
            m_stopFreqUI = (IFrequencyParameter)info["Stop Frequency UI"];
            m_freqOff = (IFrequencyParameter)info["Frequency Offset"];
            m_pdb = info.SafeGet<Hashtable>("PlatformDatabase"); // needed platform device min and max
        }

        IBooleanParameter m_zeroSpan;
        IFrequencyParameter m_startFreq;
        IFrequencyParameter m_startFreqUI;
        IFrequencyParameter m_cf;
        IFrequencyParameter m_cfUI;
        IFrequencyParameter m_freqOff;    
        IFrequencyParameter m_stopFreq;
        IFrequencyParameter m_stopFreqUI;
        Hashtable m_pdb;
        IDataDictionary _info;
        static Type[] m_superiors = new Type[] { typeof(Agilent.SA.GPSA.Deps.ZeroSpanDepInfo),
            typeof(Agilent.SA.GPSA.Deps.PresetEventDepInfo) };



        /// <summary>
        /// Somewhat lame function to assign values to maxvalue and minvalue
        /// </summary>
        private void SafeAssignMinMax(IDoubleParameter dp, double max, double min)
        {
            // The order of the two assignments depends on where the new range lies, so that min
            // never passes max in between. If the new range is wholly above the old one, max is
            // raised first; if it is wholly below, min is lowered first.
            if (min > dp.MaxValue) // new max is greater than the old
            {
                dp.MaxValue = max;
                dp.MinValue = min;
            }
            else if (max < dp.MinValue)
            {
                dp.MinValue = min;
                dp.MaxValue = max;
            }
            else
            {
                dp.MaxValue = max;
                dp.MinValue = min;
            }
        }
        /// <summary>
        /// Standard
        /// </summary>
        public override void Adjust()
        {
            LimitFreq();
        }

        /// <summary>
        /// Called by Adjust().  These functions limit the freq UI values according to the UI and the 
        /// Device SH7001, the USB-IQ and so forth. 
        ///    Boundary values are set from the SH7001 device's 'frequency max' and 'min'
        /// </summary>
        internal void LimitFreq()
        {
            // In mixer bypass mode no limits are changed.
            IEnumParameter mxrMode = (IEnumParameter)_info["MXRMode"];
            if ((MXRModeType)mxrMode.Value == MXRModeType.Bypass)
                return;

            // These are the hardware bounds from the platform database. The casts throw if a key
            // is absent or is not a boxed double.
            double freqMax = ((double)m_pdb["FreqMax"]);
            double freqMin = ((double)m_pdb["FreqMin"]);

            // In zero span, start and stop share the full device range.
            if (m_zeroSpan.Value)
            {
                //Start freq MaxValue and Min Value is assigned the SH7001 device's frequenecy max or min
                //This same bounds will be used for Center freq and Stop freq

                //Setting the min and max for the startFreqUI  and stopFreqUI 
                SafeAssignMinMax(m_startFreq, freqMax, freqMin);
                SafeAssignMinMax(m_stopFreq, freqMax, freqMin);

                //frequency plan: 100 Hz ~ 20 GHz, frequency offset 40 GHz
                if (m_freqOff.Value >= 0)
                {
                    //UI will be max possible frequency + the offset
                    SafeAssignMinMax(m_cfUI, m_cf.MaxValue + m_freqOff.Value, m_cf.MinValue);    //cf=20GHz+40GHz=60GHz
                    //will have 20GHz+40GHz, 100Hz+40GHz
                    SafeAssignMinMax(m_startFreqUI, m_startFreq.MaxValue + m_freqOff.Value, m_startFreq.MinValue);
                    SafeAssignMinMax(m_stopFreqUI, m_startFreq.MaxValue + m_freqOff.Value, m_stopFreq.MinValue);
                }
                //frequency plan: 100 Hz ~ 20 GHz, frequency offset -40 GHz
                else if (m_freqOff.Value < 0)
                {

                    //UI will be max possible frequency + the offset
                    SafeAssignMinMax(m_cfUI, m_cf.MaxValue, m_cf.MinValue + m_freqOff.Value);    //cf = 20GHz + -40GHz = -20GHz

                    //Becasue of offset, new Setting the min and max for the startFreqUI and stopFreqUI
                    SafeAssignMinMax(m_startFreqUI, m_startFreq.MaxValue, m_stopFreq.MinValue + m_freqOff.Value);  //will have 0Ghz, -40GHz
                    SafeAssignMinMax(m_stopFreqUI, m_stopFreq.MaxValue, m_stopFreq.MinValue + m_freqOff.Value);
                }
            }//if (m_zeroSpan.Value)
            else //if (m_zeroSpan.Value == false)
            {
                //Start freq max is max possible frequency(40 GHz) - the LegacyInstrument.MinimumSpan (100 Hz). 
                //Start freq minValue is assigned the SH7001 device's frequenecy max or min
                SafeAssignMinMax(m_startFreq, freqMax - LegacyInstrument.MinimumSpan, freqMin);

                //Stop freq minValue is the SH7001 device's Min + the LegacyInstrument.MinimumSpan 
                //Stop freq maxValue is assigned the SH7001 device's frequenecy max or min
                SafeAssignMinMax(m_stopFreq, freqMax, freqMin + LegacyInstrument.MinimumSpan);


                //frequency plan: 100 Hz ~ 20 GHz, frequency offset 40 GHz
                if (m_freqOff.Value >= 0)
                {
                    //The new UI limits will be the current max and min + the positive offset 
                    //cf    = (20GHz      +  40GHz, 100 Hz  + 40GHz)
                    SafeAssignMinMax(m_cfUI, m_cf.MaxValue + m_freqOff.Value, m_cf.MinValue);

                    //num startFreq = (20GHz + 40GHz, 100 Hz + 40GHz)
                    SafeAssignMinMax(m_startFreqUI, m_startFreq.MaxValue + m_freqOff.Value, m_startFreq.MinValue);

                    //num stopFreq = (20GHz + 40GHz, 100 Hz + 40GHz + minspan)
                    SafeAssignMinMax(m_stopFreqUI, m_stopFreq.MaxValue + m_freqOff.Value, m_stopFreq.MinValue);
                }
                //frequency plan: 100 Hz ~ 20 GHz, frequency offset -40 GHz
                else if (m_freqOff.Value < 0)
                {
                    //The new UI limits will be the current max and min + the negative offset 

                   //cf    = (20GHz     , 100 Hz  + -40GHz)  or (20GHz, -40GHz)
                    SafeAssignMinMax(m_cfUI, m_cf.MaxValue, (m_cf.MinValue + m_freqOff.Value));

                    //num startFreq = (100 Hz - minspan + -40GHz, -40GHz)
                    SafeAssignMinMax(m_startFreqUI, m_startFreq.MaxValue, (m_startFreq.MinValue + m_freqOff.Value));

                    //numstopFreq = ((100 Hz - minspan + -40GHz, + -40GHz + minspan)
                    SafeAssignMinMax(m_stopFreqUI, m_stopFreq.MaxValue, (m_stopFreq.MinValue + m_freqOff.Value));
                }
            }
        }
    }
}
