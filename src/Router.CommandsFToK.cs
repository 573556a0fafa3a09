using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;
using System.Threading;
using System.Text.RegularExpressions;

using Agilent.SA.MessageCatalog;
using Agilent.SA.ResourceCatalog;
using Agilent.SA.Application.Interaction;
using Agilent.SA.CCL;
using Keysight.SA.Data;
using Agilent.SA.DataStorage;
using Agilent.SA.Dsp;
using Agilent.SA.FPGA;
using Agilent.SA.Instrument;
using Agilent.SA.Instrument.Graphics.Shared.LegacyEmulation;
using Agilent.SA.GPSA;
using Agilent.SA.Hardware;
using Agilent.SA.Hardware.Components;
using Agilent.SA.Measurements;
using Agilent.SA.Measurements.Shared.Data;
using Agilent.SA.MetaData;
using Agilent.SA.Presenter;
using InstrApp = Agilent.SA.Instrument.Application;
using SA = Agilent.SA;
using Agilent.SA.Rlbc.Support;
using Agilent.SA.Types;
using Agilent.SA.Utility.Converter;


namespace Agilent.SA.Rlbc
{
    #region Parser

    /// <summary>
    /// This class operates as a remote language processing.
    /// </summary>
    public partial class Router
    {
        //********************************************************* public methods ******************************************************************************
        #region public methods

        /// ---------------------------------------------------------------------------
        /// <summary>
        /// Change the Frequency of the Stop Frequency.
        /// COMMAND SYNTAX:  <i>FB n [5-14-15 - Not Supported]</i>
        /// </summary>
        public void fb_n(String[] m)
        {
            double newFreq = 0;

            // The mode number is the four characters after the first two of the LegacyEmuMode enum
            // name; a name shorter than six characters or without digits there makes int.Parse
            // throw, so every handler that reads it depends on that naming.
            int mode = int.Parse(((IEnumParameter)m_gpsaParms["LegacyEmuMode"]).Value.ToString().Substring(2, 4));
            // Modes up to 8565 use the generic number parser; 8566 and above use the 8566-specific
            // parser, so the same text can give a different value in Hz depending on the emulated
            // model.
            if (mode <= 8565)
            {
                newFreq = m_utilities.Number(m[1], m[2]);
            }
            else
            {
                newFreq = m_utilities.Number_8566(m[1], m[2]);
            }

            // 8566 mode
            if (mode == 8566)
            {
                // snag the start frequency
                IFrequencyParameter sF = (IFrequencyParameter)m_gpsaParms["Start Frequency UI"];
                double startF = sF.Value;

                // if the values are the same change to cf and no span
                if (startF == newFreq)
                {
                    m_cdf.ToScpi(":FREQ:CENT " + newFreq);
                    m_cdf.ToScpi(":FREQ:SPAN 0");
                    return;
                }

                // Keeps at least 100 Hz between start and stop by pulling start down; for example
                // a stop of 1000 Hz with start at 950 Hz moves start to 900 Hz.
                if (startF > (newFreq - 100) && startF != newFreq)
                {
                    startF = (newFreq - 100);
                }

                // snag the stop frequency
                IFrequencyParameter eF = (IFrequencyParameter)m_gpsaParms["Stop Frequency UI"];
                // Order matters: when the new start is above the current stop, writing start first
                // would put start above stop and break the minimum span, so stop is raised first.
                if (startF > eF.Value) // need to start slower
                {
                    eF.Value = newFreq;  // stop first to avoif min viol.
                    sF.Value = startF;
                }
                else
                {
                    // Both branches write start before stop, so the order here does not depend on
                    // this comparison.
                    if (newFreq < sF.Value)
                    {
                        sF.Value = startF;
                        eF.Value = newFreq;
                    }
                    else
                    {
                        sF.Value = startF;
                        eF.Value = newFreq;
                    }
                    
                }
            }
            else
            {
                m_cdf.ToScpi(":FREQ:STOP " + newFreq);
                // After a stop-only change the span can fall below the minimum; start is then
                // moved 100 Hz below the new stop.
                if (double.Parse(m_cdf.QueryScpi(":FREQ:SPAN?")) < LegacyInstrument.MinimumSpan)
                {
                    m_cdf.ToScpi(":FREQ:STAR " + (newFreq - 100));
                }
            }
        }
        /// ---------------------------------------------------------------------------
        /// <summary>
        /// Change the Frequency of the Stop Frequency.
        /// COMMAND SYNTAX:  <i>FB n [5-14-15 - Not Supported]</i>
        /// </summary>
        public void fb ( String[] m )
        {

            string strTemp = m[1];
            // A leading integer is read as a step count for UP/DOWN, not as a frequency; anything
            // else goes through r2s as an absolute value.
            Regex r = new Regex(@"-?\d+"); //-? matches a possible negetive sign. \d+ matches 1 or more numbers.
            Match theMatch = r.Match(strTemp);
            if (theMatch.Success) //Input is in bursts.
            {
                // Int32.Parse needs the whole argument to be an integer; text such as "10MHZ"
                // still matches the regex and then makes Parse throw.
                int temp = Int32.Parse(m[1]);
                if (temp > 0) //new frequency's coming in bigger bursts than normal.
                {
                    for (int i = 0; i < temp; i++)
                    {
                        m_cdf.ToScpi(":FREQ:STOP UP");
                    }
                }
                else if (temp != 0 && temp < 0) //new frequency's coming in a smaller bursts.
                {
                    for (int i = 0; i < Math.Abs(temp); i++)
                    {
                        m_cdf.ToScpi(":FREQ:STOP DOWN");
                    }
                }
            }

            else
            {
                m_cdf.ToScpi(":FREQ:STOP " + r2s(m[1]));
            }
            if (double.Parse(m_cdf.QueryScpi(":FREQ:SPAN?")) < LegacyInstrument.MinimumSpan)
            {
                m_cdf.ToScpi(":FREQ:STAR " + (double.Parse(m_cdf.QueryScpi(":FREQ:STOP?")) - 100));
            }


        }

        /// ---------------------------------------------------------------------------
        /// <summary>
        /// Return the stop frequency as a number in Hz in NR1 format <i>whitespace followed by numeric data [FB?]</i>
        /// </summary>
        public void fb_q ( String[] m )
        {

            m_utilities.SendFrequency(m_cdf.QueryScpi(":FREQ:STOP?"));

        }

        /// ---------------------------------------------------------------------------
        /// <summary>
        /// Blank the display. Only OFF is supported. [1-FDSP]\n 
        /// </summary>
        public void fdsp ( String[] m )
        {
            // Only OFF is acted on; any other argument leaves the display and fdspFlag unchanged,
            // and nothing here clears the flag.
            if ( m[1].Trim().ToUpper() == "OFF" )
            {
                m_cdf.ToScpi(":DISP:ANN:SCR OFF");
                m_cdf.ToScpi(":DISP:ACT:STAT OFF");
                // The flag lets FDSP? report the blanked state and stops KSo/KSp from re-enabling
                // annotation while blanked.
                m_State.fdspFlag = true;
            }
        }


        //------------------------------------------------
        /// <summary>
        /// returns a 0 if the display is off
        /// </summary>
        public void fdsp_q ( String[] m )
        {
            // now return the display status
            m_cdf.ToTransport(m_State.fdspFlag ? "0" : "1");
        }

        /// ---------------------------------------------------------------------------
        /// <summary>
        /// Return a reading of the peak power in dBm( Not dependent on units selection).  [FPKA?]
        /// </summary>
        public void fpka ( String[] m )
        {
            m_cdf.ToScpi(":POW:PCEN");
            // Waits for the peak-centre operation to finish before reading the marker.
            m_cdf.QueryScpi("*OPC?");
            // A fixed one-second settle time after *OPC? before reading the marker amplitude;
            // removing it can return a reading taken before the centred sweep completes.
            System.Threading.Thread.Sleep(1000);
            m_utilities.SendPower(m_cdf.QueryScpi(":CALC:MARK:Y? "));
        }

        /// ---------------------------------------------------------------------------
        /// <summary>Adjust 8566/68 power calibration, used by ADJ suite.</summary>
        public void fpkaj(string[] m)
        {
            // Always uses the 8566 number parser whatever the emulated mode.
            double adj = m_utilities.Number_8566(m[1], m[2]);
            m_cdf.ToScpi(":POWer:PADJust " + adj.ToString());
        }

        /// ---------------------------------------------------------------------------
        /// <summary>
        /// Command a new frequency instrumand of Hz; value-range is +-80GHz.[5-30-13]\n
        /// </summary>
        public void foffset_n ( String[] m )
        {
            int mode = int.Parse(((IEnumParameter)m_gpsaParms["LegacyEmuMode"]).Value.ToString().Substring(2, 4));
            if (mode <= 8565)
            {
                m_cdf.ToScpi(":FREQ:OFFS " + m_utilities.Number(m[1], m[2]));
            }
            else
            {
                m_cdf.ToScpi(":FREQ:OFFS " + m_utilities.Number_8566(m[1], m[2]));
            }
        }

        /// ---------------------------------------------------------------------------
        /// <summary>
        /// Change the frequency offset only.
        /// COMMAND SYNTAX:  <i>FOFFSET <frequency> [5-14-15]</i>
        /// </summary>
        public void foffset ( String[] m )
        {
            // r2s converts the legacy argument text into the native form before it is sent.
            m_cdf.ToScpi(":FREQ:OFFS " + r2s(m[1]));
        }

        /// ---------------------------------------------------------------------------
        /// <summary>
        /// Return the frequency offset as a number in Hz in NR1 format, whitespace followed by numeric data[FOFFSET?]
        /// </summary>
        public void foffset_q ( String[] m )
        {
            m_utilities.SendAccurateFrequency(m_cdf.QueryScpi(":FREQ:OFFS?"));
        }

        /// ---------------------------------------------------------------------------
        /// <summary>
        /// Select INT(internal) or EXT reference.<i>[FREF INT|EXT]</i>
        /// </summary>
        public void fref ( String[] m )
        {
            // The argument is passed through unchecked, so it must already be a valid native
            // reference source keyword.
            m_cdf.ToScpi(":ROSC:SOUR:TYPE " + m[1]);
        }

        /// ---------------------------------------------------------------------------
        /// <summary>
        /// Query frequency reference.<i>[FREF?]</i>
        /// </summary>
        public void fref_q ( String[] m )
        {
            m_cdf.ToTransport(m_cdf.QueryScpi(":ROSC:SOUR:TYPE?"));
        }


        /// ---------------------------------------------------------------------------
        /// <summary>
        /// Set the current span to the full span for the current mode.\n 
        /// </summary>
        public void fs ( String[] m )
        {
            int mode = int.Parse(((IEnumParameter)m_gpsaParms["LegacyEmuMode"]).Value.ToString().Substring(2, 4));

            // In 8566 mode full span is delegated to lf; other modes rebuild it from the default
            // start and stop.
            if (mode == 8566)
            {
                lf(null);
            }
            else
            {
                IFrequencyParameter span = (m_gpsaParms["Span"] as IFrequencyParameter);
                IFrequencyParameter cf = (m_gpsaParms["Center Frequency"] as IFrequencyParameter);
                IFrequencyParameter start = (m_gpsaParms["Start Frequency"] as IFrequencyParameter);
                IFrequencyParameter stop = (m_gpsaParms["Stop Frequency"] as IFrequencyParameter);

                // Centre is the midpoint of default start and stop and span their difference; e.g.
                // defaults of 0 Hz and 22 GHz give centre 11 GHz and span 22 GHz.
                cf.Value = (start.DefaultValue + stop.DefaultValue) / 2;
                span.Value = (stop.DefaultValue - start.DefaultValue);
            }
        }

        /// ---------------------------------------------------------------------------
        /// <summary>Set the current mode FULBAND range.</summary>
        public void fulband(String[] m)
        {
            int mode = int.Parse(((IEnumParameter)m_gpsaParms["LegacyEmuMode"]).Value.ToString().Substring(2, 4));
            // FULBAND is ignored for 8566/8568 and when the internal mixer is selected; it applies
            // only with an external mixer.
            if (mode == 8566 || mode == 8568)
            {
                return;
            }
            IEnumParameter mxr = (IEnumParameter)m_gpsaParms["MXRMode"];
            if ((MXRModeType)mxr.Value == MXRModeType.Internal)
            {
                return;
            }

            if (null == m || m.Length < 2)
            {
                return;
            }

            string upMl = m[1].Trim().ToUpper();
            string Wr = "UW"; // Waveguide FULBANDs
            string Coax = "AQV"; // Coax FULBANDs
            // The position of the band letter in this string picks the harmonic index from
            // HNLOCKIndexSettings, so both must keep the same order and length.
            string LOBands = "KAQUVEWFDGYJ"; // LO bands must have a valid ascii character that exists in LegacyModeSetupParamFactory.cs (excluding N)
            int[] HNLOCKIndexSettings = new int[12] { 6, 8, 10, 10, 14, 16, 18, 24, 30, 36, 44, 54 };

            // IndexOf finds substrings, so any run of adjacent letters such as "KA" is also
            // accepted and uses the index of its first letter.
            int i = LOBands.IndexOf(upMl);
            if (i < 0)
            {
                return;
            }

            // Waveguide bands go out as the bare letter, coax bands with a "COM" suffix, and all
            // others with an "N" prefix.
            if (Wr.IndexOf(upMl) >= 0)
            {
                m_cdf.ToScpi("MIXer:BAND " + upMl);
            }
            else if (Coax.IndexOf(upMl) >= 0)
            {
                m_cdf.ToScpi("MIXer:BAND " + upMl + "COM");
            }
            else
            {
                m_cdf.ToScpi("MIXer:BAND N" + upMl);
            }

            IEnumParameter fulbandIndex = (IEnumParameter)m_gpsaParms["FULBANDIndex"];
            LegacyModeSetupParamFactory.FULBANDSelection selectedFulband = LegacyModeSetupParamFactory.FULBANDSelection.None;
            // If the text is not a FULBANDSelection name, the stored index keeps its previous
            // value while the mixer band has already changed.
            if (Enum.TryParse(upMl, out selectedFulband))
            {
                fulbandIndex.Value = selectedFulband;
            }
            IIntParameter hnlockIndex = (IIntParameter)m_gpsaParms["HNLOCKIndex"];
            // For example band "Q" is at position 2, which sets the harmonic index to 10.
            hnlockIndex.Value = HNLOCKIndexSettings[i];

            // reset the CF and SPAN if necessary
            IFrequencyParameter currCF_UI = (IFrequencyParameter)m_gpsaParms["Center Frequency UI"];
            IFrequencyParameter currCF = (IFrequencyParameter)m_gpsaParms["Center Frequency"];
            IFrequencyParameter currSpan = (IFrequencyParameter)m_gpsaParms["Span"];
            if (_bandFreqHT.ContainsKey(upMl))
            {
                var t = (Tuple<double, double>)_bandFreqHT[upMl];
                // Centre and span are written only when off by 1 Hz or more, so repeating the same
                // band does not re-send unchanged values.
                if (Math.Abs(currCF_UI.Value - (t.Item2 + t.Item1) / 2) >= 1)
                {
                    currCF_UI.Value = (t.Item2 + t.Item1) / 2;
                }
                if (Math.Abs(currCF.Value - (t.Item2 + t.Item1) / 2) >= 1)
                {
                    currCF.Value = (t.Item2 + t.Item1) / 2;
                }
                if (Math.Abs(currSpan.Value - (t.Item2 - t.Item1)) >= 1)
                {
                    currSpan.Value = t.Item2 - t.Item1;
                }
            }

        }

        /// ---------------------------------------------------------------------------
        /// <summary>
        /// Sets the current mode FULBAND range.
        /// COMMAND SYNTAX:  <i>FULBAND #[5-14-15 - Not Supported]</i>
        /// </summary>
        public void fulband_n(String[] m)
        {
        }

        /// ---------------------------------------------------------------------------
        /// <summary>
        /// Return the FULBAND currently selected<i>[FULBAND?]</i>
        /// </summary>
        public void fulband_q(String[] m)
        {
            IEnumParameter fulbandIndex = (IEnumParameter)m_gpsaParms["FULBANDIndex"];
            m_cdf.ToTransport(fulbandIndex.Value.ToString().ToUpper());
        }

        /// ---------------------------------------------------------------------------
        /// <summary>
        /// Turn on ("on"|1) or off ("off"|0).\n 
        /// </summary>
        public void gate ( String[] m )
        {
            IEnumParameter gateMethod = m_gpsaParms["GateMethod"] as IEnumParameter;
            IEnumParameter gateSource = m_gpsaParms["GateSource"] as IEnumParameter;

            // Turning the gate on also forces filter gating, line source and the positive
            // detector; turning it off leaves those settings as they are.
            if ( m[1] == "1" || m[1].ToUpper() == "ON" )
            {
                gateMethod.Value = GateMethod.Filter;
                gateSource.Value = TriggerSource.Line;
                setDetector("POS");
            }
            // The raw argument is forwarded, so both "1"/"ON" and "0"/"OFF" must be
            // native-accepted.
            m_cdf.ToScpi(":SWE:EGAT " + m[1]);
        }

        /// ---------------------------------------------------------------------------
        /// <summary>
        /// Query switch status 1 = "ON", 0 = "OFF"<i>whitespace followed by numeric data [GATE?]</i>
        /// </summary>
        public void gate_q ( String[] m )
        {
            int mode = int.Parse(((IEnumParameter)m_gpsaParms["LegacyEmuMode"]).Value.ToString().Substring(2, 4));
            // Up to 8565 the native 1/0 is returned; later modes answer ON/OFF.
            if (mode <= 8565)
                m_cdf.ToTransport(m_cdf.QueryScpi(":SWE:EGAT?"));
            else
                if (m_cdf.QueryScpi(":SWE:EGAT?").Equals("1"))
                    m_cdf.ToTransport("ON");
                else
                    m_cdf.ToTransport("OFF");
        }

        //GATECTL
        /// ---------------------------------------------------------------------------
        /// <summary>
        /// Will accept either "0 or "1" or "EDGE" or "LEVEL"<i>[gatectl]</i>
        /// </summary>
        public void gatectl ( String[] m )
        {
            m_cdf.ToScpi(":SWE:EGAT:CONT " + r2s(m[1]));
        }

        /// ---------------------------------------------------------------------------
        /// <summary>
        /// Return 1 for LEVEL & 0 for EDGE. instrumand of a true or false value.<i>[GATECTL?]</i>
        /// </summary>
        public void gatectl_q ( String[] m )
        {
            // S2R maps the native edge/level keyword back to the legacy 0/1 reply.
            m_cdf.ToTransport(m_utilities.S2R(m_cdf.QueryScpi(":SWE:EGAT:CONT?")));
        }

        #region GD

        /// ---------------------------------------------------------------------------
        /// <summary>
        /// Set the delay in seconds; value can range from 100ns to 32.767ms.<i>GD n [5-14-15-Not Supported]</i>
        /// </summary>
        public void gd_n ( String[] m )
        {
            m_cdf.ToScpi(":SWE:EGAT:DEL " + m_utilities.ToSeconds(m[1], m[2]));
        }

        /// ---------------------------------------------------------------------------
        /// <summary>
        /// Set the delay in seconds; value can range from 100ns to 32.767ms.<i>[GD ##]</i>
        /// </summary>
        public void gd ( String[] m )
        {
            // get the current Gate delay
            ITimeParameter GD = m_gpsaParms["GateDelay"] as ITimeParameter;

            String strSecs = r2s(m[1]);
            // UP and DOWN step the stored parameter directly; any other text is sent as an
            // absolute delay.
            switch (strSecs)
            {
                case "UP":
                    GD.StepUp();
                    break;
                case "DOWN":
                    GD.StepDown();
                    break;
                default:
                    m_cdf.ToScpi(":SWE:EGAT:DEL " + strSecs);
                    break;
            }
        }

        /// ---------------------------------------------------------------------------
        /// <summary>
        /// Return the presently selected gate delay in seconds. 
        /// </summary>
        public void gd_q ( String[] m )
        {
            m_utilities.SendGeneric(m_cdf.QueryScpi(":SWE:EGAT:DEL?"));
        }
        #endregion

        #region GL

        /// ---------------------------------------------------------------------------
        /// <summary>
        /// Set the length of the gate in seconds; can range from 100ns to 32.767ms. <i>GL n [5-14-15-Not Supported]</i>
        /// </summary>
        public void gl_n ( String[] m )
        {
            m_cdf.ToScpi(":SWE:EGAT:LENG " + m_utilities.ToSeconds(m[1], m[2]));
        }

        /// ---------------------------------------------------------------------------
        /// <summary>
        /// Set the length of the gate in seconds; can range from 100ns to 32.767ms. <i>[GL ##|UP|DOWN]</i>
        /// </summary>
        public void gl ( String[] m )
        {
            // get the current Gate Length
            ITimeParameter GL = m_gpsaParms["GateLength"] as ITimeParameter;

            String strSecs = r2s(m[1]);

            // Same stepping rule as the gate delay: UP/DOWN step the parameter, other text sets an
            // absolute length.
            switch (strSecs)
            {
                case "UP":
                    GL.StepUp();
                    break;
                case "DOWN":
                    GL.StepDown();
                    break;
                default:
                    m_cdf.ToScpi(":SWE:EGAT:LENG " + strSecs);
                    break;
            }
        }

        /// ---------------------------------------------------------------------------
        /// <summary>
        /// Return the presently selected gate length. <i>GL?</i>
        /// </summary>
        public void gl_q ( String[] m )
        {
            m_utilities.SendGeneric(m_cdf.QueryScpi(":SWE:EGAT:LENG?"));
        }
        #endregion

        #region GP

        /// ---------------------------------------------------------------------------
        /// <summary>The parameter can be "NEG" for negative or "POS" for positive [GP ##]</summary>
        public void gp ( String[] m )
        {
            m_cdf.ToScpi(":SWE:EGAT:POL " + m[1]);
        }

        /// ---------------------------------------------------------------------------
        /// <summary>
        /// Command the instrand as to whether the sync signal should be positive-going or negative-going polarity. <i>GP?</i>
        /// </summary>
        public void gp_q ( String[] m )
        {
            m_cdf.ToTransport(m_cdf.QueryScpi(":SWE:EGAT:POL?"));
        }
        #endregion

        /// ---------------------------------------------------------------------------
        /// <summary>
        /// Turn grat on or off(calls DGRAT) of Hz; value-range is +-80GHz.  [5-30-13]\n
        /// </summary>
        public void grat ( String[] m )
        {
            m_cdf.ToScpi("DISP:WIND:TRAC:GRAT:GRID " + m[1]);
        }

        /// ---------------------------------------------------------------------------
        /// <summary>
        /// Return the current state of the graticule. GRAT?
        /// </summary>
        public void grat_q ( String[] m )
        {
            // SCPI and RLC languages return ON/OFF; other languages get the native 1/0. A reply
            // other than "1" or "0" sends nothing back in the first case.
            switch (m_instrument.Language)
            {
                case Languages.SCPI:
                case Languages.RLC:
                    String grid = m_cdf.QueryScpi("DISP:WIND:TRAC:GRAT:GRID?");
                    if (grid == "1")
                        m_cdf.ToTransport("ON");
                    else if (grid == "0")
                        m_cdf.ToTransport("OFF");
                    break;

                default:
                    m_cdf.ToTransport(m_cdf.QueryScpi("DISP:WIND:TRAC:GRAT:GRID?"));
                    break;
            };
        }

        /// ---------------------------------------------------------------------------
        /// <summary>
        /// Non-query form of dopt.\n 
        /// </summary>
        public void have ( String[] m )
        {
            // Always reports "1" whatever is asked.
            m_cdf.ToTransport("1");
        }

        /// ---------------------------------------------------------------------------
        /// <summary>
        /// Set input coupling to dc mode.\n 
        /// </summary>
        public void i1 ( String[] m )
        {
            // When input coupling is not allowed, I1 and I2 do nothing and IRFCOUP reports DC.
            if (m_thisApp.InputCouplingAllowed)
                m_cdf.ToScpi(":INP:COUP DC");
        }

        /// ---------------------------------------------------------------------------
        /// <summary>
        /// Set input coupling to ac mode.\n 
        /// </summary>
        public void i2 ( String[] m )
        {
            if (m_thisApp.InputCouplingAllowed)
                m_cdf.ToScpi(":INP:COUP AC");
        }

        /// ---------------------------------------------------------------------------
        /// <summary>
        /// Return "ac" if in ac coupling mode, otherwise return "dc".\n 
        /// </summary>
        public void irfcoup ( String[] m )
        {
            if (m_thisApp.InputCouplingAllowed)
                m_cdf.ToTransport(m_cdf.QueryScpi(":INP:COUP?"));
            else
                m_cdf.ToTransport("DC");
        }

        /// ---------------------------------------------------------------------------
        /// <summary>
        /// Returns the instrand to be "2375" for 2375's emulation. \n
        /// </summary>
        public void id_q ( String[] m )
        {
            IBooleanParameter systemOpt = m_gpsaParms["RLCSystemOpt"] as IBooleanParameter;

            // The system option returns the instrument identity; otherwise a non-empty user string
            // overrides it.
            if (systemOpt.Value == true)
                m_cdf.ToTransport(m_instrument.Instrument);
            else
            {
                IStringParameter userOpt = m_gpsaParms["RLCUserOpt"] as IStringParameter;
                if (userOpt.Value.Length < 1)
                    m_cdf.ToTransport(m_instrument.Instrument);
                else
                    m_cdf.ToTransport(userOpt.Value);
            }
        }

        /// ---------------------------------------------------------------------------
        /// <summary>
        /// Changes to preset state, options(100 x Hz),options(10 dBm)
        /// </summary>
        public void ip ( String[] m )
        {
            int mode = int.Parse(((IEnumParameter)m_gpsaParms["LegacyEmuMode"]).Value.ToString().Substring(2, 4));
            // For 8566 and lower modes, amplitude correction set 0 is turned off before the
            // preset.
            if (mode <= 8566)
            {
                m_thisApp._856xAmpCorState = false;  // restore it to non-set so it won't be use in state-save: b'cos measurement change
                var ampCorState = m_gpsaParms.SafeGet<IBooleanParameterArray>("AmpcorState");
                if (ampCorState[0].Value)
                {
                    ampCorState[0].Value = false;
                }
            }

            DoIp();
        }

        public void DoIp ( )
        {
            DoIp ( true );
        }

        private void DoIp ( bool bClearOP )
        {
            // With an external mixer the inputs are returned to internal mixer, RF input and split
            // port, and correction sets 1 and 2 are turned off, before the preset.
            if (_mxrmode_query == "EXT")
            {
                var mxr = m_gpsaParms.SafeGet<IEnumParameter>("MXRMode");
                var inputport = m_gpsaParms.SafeGet<IEnumParameter>("Input Port");
                var analyzer = m_gpsaParms.SafeGet<IEnumParameter>("Input Aref");
                var ampCorState = m_gpsaParms.SafeGet<IBooleanParameterArray>("AmpcorState");
                mxr.Value = (MXRModeType.Internal);
                inputport.Value = SignalInput.RF;
                analyzer.Value = RFCalibrator.SplitPort;
                ampCorState[1].Value = false;
                ampCorState[2].Value = false;
            }
            m_limitControls.UpdateLimitAbsRel(false);


            // The preset spans the instrument preset minimum frequency to the high-band maximum.
            preset(m_instrument.InstPstMinFreq, m_instrument.HighBandMaxFreq );
            m_markerControls.ActiveMarker = 1;

            int mode = int.Parse(((IEnumParameter)m_gpsaParms["LegacyEmuMode"]).Value.ToString().Substring(2, 4));
            // 8566/8568 presets clear output unless told not to and set the default active
            // function before status and sweep-complete wiring; the order of these calls matters.
            if (mode == 8566 || mode == 8568)
            {
                if (bClearOP)
                    m_cdf.ThisApplication.ClearOutputBuffer();
                // The default active function must be set before the rest of the hardware is set
                // up.
                m_cdf.SetDefaultActiveFunction(); // active function needs to be set before setting up the rest of hardware

                m_cdf.StatusByte.ResetAll ( true );
                m_cdf.ConnDiscGpsaSweepComplete ( true );
            }
            else
            {
                m_cdf.StatusByte.ResetAll(false);
                m_cdf.StatusByte.CommandComplete(false);
            }

            // give the app a chance to react to the change
            RLBCApplication app = m_application.CurrentApplication as RLBCApplication;
            if (null != app)
            {
                app.AdjustACDC();
                app.AdjustAnalogOut();
            }
            // After an external-mixer reset the full instrument setup is reapplied so the UI
            // matches.
            if (_mxrmode_query == "EXT")
            {
                //update the rest of the UI.
                m_cdf.ThisInstrument.SetupInstrument(m_gpsaParms);
            }
        }


        /// ---------------------------------------------------------------------------
        /// <summary>Change the HIGH BAND HARMoNIC MIXING.</summary>
        public void hnlock(String[] m)
        {
            int mode = int.Parse(((IEnumParameter)m_gpsaParms["LegacyEmuMode"]).Value.ToString().Substring(2, 4));
            if (mode == 8566 || mode == 8568)
            {
                return;
            }

            if (null == m || m.Length < 2)
            {
                return;
            }

            string upMl = m[1].Trim().ToUpper();
            IIntParameter hnlockIndex = (IIntParameter)m_gpsaParms["HNLOCKIndex"];

            // "EP" is accepted and ignored.
            if (upMl == "EP") return;

            if (upMl == "OA")
            {
                // The OA reply uses the parameter object's ToString, not its Value.
                m_cdf.ToTransport(hnlockIndex.ToString());
                return;
            }

            int i = -1;
            if (!int.TryParse(upMl, out i)) { i = -1;}

            // A non-numeric argument other than UP steps down; index is bounded to the range 1 to
            // 54.
            if (i == -1)
            {
                if (upMl == "UP")
                {
                    if (hnlockIndex.Value != 54) { hnlockIndex.Value = hnlockIndex.Value + 1;}
                }
                else
                {
                    if (hnlockIndex.Value != 1) { hnlockIndex.Value = hnlockIndex.Value - 1;}
                }

                i = hnlockIndex.Value;
            }

            // The following commands need to be after the iverloaded if-statement, because
            // in the overloaded if-statement, the values are getting changed!!!

            if (i == 8)
            {
                hnlockIndex.Value = i;
                m_cdf.ToScpi("MIXer:BAND ACOM");
            }
            else if (i == 10)
            {
                hnlockIndex.Value = i;
                m_cdf.ToScpi("MIXer:BAND QCOM");
            }
            else if (i == 14)
            {
                hnlockIndex.Value = i;
                m_cdf.ToScpi("MIXer:BAND VCOM");
            }
            else if (_hnlockDict.ContainsKey(i))
            {
                // The first tuple value picks single (1) or harmonic (2) mixer type; any other
                // value leaves the index unchanged, and the second value is sent as a negative
                // harmonic number.
                if (_hnlockDict[i].Item1 == 1)
                {
                    m_cdf.ToScpi("MIXer:TTYPe SING");                    
                }
                else if (_hnlockDict[i].Item1 == 2)
                {
                    m_cdf.ToScpi("MIXer:TTYPe HARM");
                }
                else
                {
                    return;
                }
                hnlockIndex.Value = i;
                m_cdf.ToScpi("MIXer:HARM -" + _hnlockDict[i].Item2);
            }

        }

        /// ---------------------------------------------------------------------------
        /// <summary>
        /// HNLOCK? No paramaters returns a whitespace followed by a number. [5-28-13]\n
        /// </summary>
        public void hnlock_q(String[] m)
        {
            int mode = int.Parse(((IEnumParameter)m_gpsaParms["LegacyEmuMode"]).Value.ToString().Substring(2, 4));
            if (mode == 8566 || mode == 8568)
            {
                m_cdf.ToTransport("0");
                return;
            }

            IEnumParameter fulbandIndex = (IEnumParameter)m_gpsaParms["FULBANDIndex"];
            IIntParameter hnlockIndex = (IIntParameter)m_gpsaParms["HNLOCKIndex"];

            if ((LegacyModeSetupParamFactory.FULBANDSelection)fulbandIndex.Value == LegacyModeSetupParamFactory.FULBANDSelection.None)
            {
                m_cdf.ToTransport("0");
                return;
            }

            m_cdf.ToTransport(hnlockIndex.Value.ToString());
        }

        /// ---------------------------------------------------------------------------
        /// <summary>
        /// Turns off all harmonic reciever harmonic MIXing. 
        /// </summary>
        public void hnunlk(String[] m)
        {
            int mode = int.Parse(((IEnumParameter)m_gpsaParms["LegacyEmuMode"]).Value.ToString().Substring(2, 4));
            if (mode == 8566 || mode == 8568)
            {
                return;
            }

            IEnumParameter mxrMode = (IEnumParameter)m_gpsaParms["MXRMode"];
            IIntParameter hnlockIndex = (IIntParameter)m_gpsaParms["HNLOCKIndex"];

            // Zero means unlocked; the mixer mode read above is not changed.
            hnlockIndex.Value = 0;
        }

        /// ---------------------------------------------------------------------------
        /// <summary>
        /// DBM unit of power
        /// </summary>
        public void ksA ( String[] m )
        {
            m_cdf.ToScpi(":UNIT:POW DBM");
        }

        /// ---------------------------------------------------------------------------
        /// <summary>
        /// instrand Volts unit of power
        /// </summary>
        public void ksB ( String[] m )
        {
            m_cdf.ToScpi(":UNIT:POW DBMV");
        }

        /// ---------------------------------------------------------------------------
        /// <summary>
        /// dbUV unit of power
        /// </summary>
        public void ksC ( String[] m )
        {
            m_cdf.ToScpi(":UNIT:POW DBUV");
        }

        /// ---------------------------------------------------------------------------
        /// <summary>
        /// volt unit of power
        /// </summary>
        public void ksD ( String[] m )
        {
            m_cdf.ToScpi(":UNIT:POW V");
        }

        //********************************************

        /// ---------------------------------------------------------------------------
        /// <summary>Peak right, omit tolerance</summary>
        public void ksK(String[] m)
        {
            IBooleanParameter PeakExcursionOn = m_gpsaParms["PeakExcursionOn"] as IBooleanParameter;
            IBooleanParameter PeakThresholdOn = m_gpsaParms["PeakThresholdOn"] as IBooleanParameter;
            IBooleanParameter prm = (IBooleanParameter)m_gpsaParms["KSKToleranceState"];
            IRelativeAmplitudeParameter tolr = (IRelativeAmplitudeParameter)m_gpsaParms["KSKTolerance"];
            IRelativeAmplitudeParameter excl = (IRelativeAmplitudeParameter)m_gpsaParms["PeakExcursion"];
            bool prm1, prm2;
            double saveExcursion;

            // With the tolerance on, next-peak runs using the tolerance as excursion with
            // threshold off; otherwise both are off. The user's excursion and threshold settings
            // are put back afterwards.
            if (prm.Value)
            {
                prm1 = PeakExcursionOn.Value;
                prm2 = PeakThresholdOn.Value;

                // really default, we need to store the Excursion and peak threshold values
                saveExcursion = excl.Value;
                excl.Value = tolr.Value;
                PeakExcursionOn.Value = true;
                PeakThresholdOn.Value = false;

                m_markerControls.CreateMarker(LegacyMarkerMode.Normal).DoNextPeak();

                // We have to restore the values that we received
                excl.Value = saveExcursion;
                PeakExcursionOn.Value = prm1;
                PeakThresholdOn.Value = prm2;
            }
            else
            {
                // really default, we need to store the Excursion and peak threshold values
                bool oldPeak = PeakExcursionOn.Value;
                bool oldThresh = PeakThresholdOn.Value;

                // set the Excursion and peak Threshold off
                PeakExcursionOn.Value = false;
                PeakThresholdOn.Value = false;

                m_markerControls.CreateMarker(LegacyMarkerMode.Normal).DoNextPeak();

                // We have to restore the values that we received
                PeakExcursionOn.Value = oldPeak;
                PeakThresholdOn.Value = oldThresh;
            }
        }

        /// ---------------------------------------------------------------------------
        //Get Peak left
        public void ksL(String[] m)
        {
            setDetector("NRM");
            IEnumParameter RLCCurrentDetector = m_gpsaParms["RLCCurrentDetector"] as IEnumParameter;
            RLCCurrentDetector.Value = Detector.Normal;
            m_markerControls.CreateMarker(LegacyMarkerMode.Normal).Function = BandFunctionMode.Off;
        }

        /// ---------------------------------------------------------------------------
        //Check bit and elect min hold or sample
        public void ksM(String[] m)
        {
            IEnumParameter AverageType = m_gpsaParms["Average Type"] as IEnumParameter;
            IEnumParameter RLCCurrentDetector = m_gpsaParms["RLCCurrentDetector"] as IEnumParameter;
            RLCCurrentDetector.Value = Detector.Sample;
            setDetector("SMP");
            AverageType.Value = GPSA.AverageType.Off;
            m_markerControls.CreateMarker(LegacyMarkerMode.Normal).Function = BandFunctionMode.MinimumHold;
        }

        /// ---------------------------------------------------------------------------
        //Check bit and elect min hold or sample
        public void ksN(String[] m)
        {
            mkmin(m);
        }

        /// ---------------------------------------------------------------------------
        //Check bit and elect max or sample
        public void ksO(String[] m)
        {
            mksp(m);
        }

        /// ---------------------------------------------------------------------------
        //Set GPIB address
        public void ksP(String[] m)
        {
            m_cdf.ToScpi(":SYST:COMM:GPIB:ADDR " + m[1]);
        }

        /// ---------------------------------------------------------------------------
        /// Query GPIB address
        public void ksP_q(String[] m)
        {
            m_cdf.ToTransport(m_cdf.QueryScpi(":SYST:COMM:GPIB:ADDR?"));
        }

        /// ---------------------------------------------------------------------------
        /// Peak neg
        public void ksd(String[] m)
        {
            setDetector("NEG");
            IEnumParameter RLCCurrentDetector = m_gpsaParms["RLCCurrentDetector"] as IEnumParameter;
            RLCCurrentDetector.Value = Detector.Negative;
        }

        /// ---------------------------------------------------------------------------
        /// Peak smp
        public void kse(String[] m)
        {
            setDetector("SMP");
            IEnumParameter RLCCurrentDetector = m_gpsaParms["RLCCurrentDetector"] as IEnumParameter;
            RLCCurrentDetector.Value = Detector.Sample;
        }

        /// ---------------------------------------------------------------------------
        /// Set display enable off.
        public void ksg(String[] m)
        {
            m_cdf.ToScpi(":DISP:ENAB OFF");
        }

        /// ---------------------------------------------------------------------------
        /// Set displayenable on.
        public void ksh(String[] m)
        {
            m_cdf.ToScpi(":DISP:ENAB ON");
        }

        /// ---------------------------------------------------------------------------
        /// grat off.
        public void ksm(String[] m)
        {
            m_cdf.ToScpi("DISP:WIND:TRAC:GRAT:GRID OFF");
        }

        /// ---------------------------------------------------------------------------
        /// grat on.
        public void ksn(String[] m)
        {
            m_cdf.ToScpi("DISP:WIND:TRAC:GRAT:GRID ON");
        }

        /// ---------------------------------------------------------------------------
        /// Acor off
        public void kso(String[] m)
        {
            // Annotation is left alone while the display is blanked by FDSP.
            if (!m_State.fdspFlag)
            {
                m_cdf.ToScpi(":DISP:ANN:SCR OFF");
            }
        }

        /// ---------------------------------------------------------------------------
        /// Acor on
        public void ksp(String[] m)
        {
            if (!m_State.fdspFlag)
            {
                m_cdf.ToScpi(":DISP:ANN:SCR ON");
            }
        }

        /// ---------------------------------------------------------------------------
        /// External trigger
        public void ksx(String[] m)
        {
            m_cdf.ToScpi(":TRIG:SOUR EXT1");
        }

        /// ---------------------------------------------------------------------------
        /// Video Trigger
        public void ksy(String[] m)
        {
            m_cdf.ToScpi(":TRIG:SOUR VID");
        }

        /// ---------------------------------------------------------------------------
        /// Normal Detector
        public void ksa(String[] m)
        {
            setDetector("NRM");
            IEnumParameter RLCCurrentDetector = m_gpsaParms["RLCCurrentDetector"] as IEnumParameter;
            RLCCurrentDetector.Value = Detector.Normal;
        }

        /// ---------------------------------------------------------------------------
        /// Positive Detector
        public void ksb(String[] m)
        {
            setDetector("POS");
            IEnumParameter RLCCurrentDetector = m_gpsaParms["RLCCurrentDetector"] as IEnumParameter;
            RLCCurrentDetector.Value = Detector.Positive;
        }

        /// ---------------------------------------------------------------------------
        /// [KSC], Math A + B
        /// This does A(Blue) + B(Orange)
        public void ksc(String[] m)
        {
            m_mathControls.ExecuteAPlusB();
        }

        /// ---------------------------------------------------------------------------
        public void ksE(String[] m)
        {
            char[] sp = { '@' };
            // Only the text before the first '@' becomes the title.
            String[] temp = m[1].Split(sp);
            m_cdf.ToScpi(":DISP:ANN:TITL:DATA \"" + temp[0] + "\"");
        }

        /// ---------------------------------------------------------------------------
        public void ksG(String[] m)
        {
            m_cdf.ConnDiscGpsaSweepComplete(false);
            // Video averaging on with "NA" count; the sweep-complete hook is disconnected first.
            String[] a = { "ON", "NA" };
            processingVideoAverage(a);
        }

        public void ksG_n(String[] m)
        {
            // The count is clamped to 1 through 999; for example 0 becomes 1 and 5000 becomes 999.
            // Non-numeric text makes int.Parse throw.
            if (int.Parse(m[1]) < 1)
            {
                m[1] = "1";
            }
            if (int.Parse(m[1]) > 999)
            {
                m[1] = "999";
            }
            String[] a = { "ON", m[1] };
            m_cdf.ConnDiscGpsaSweepComplete(false);
            processingVideoAverage(a);
        }
        #endregion

    }
    #endregion
}
