using System;
using System.Collections.Generic;
using System.Linq;

using Agilent.SA.InstInterfaces;
using Agilent.SA.Dsp;
using Agilent.SA.Types;
using Agilent.SA.GPSA;
using Keysight.SA.Data;

namespace Agilent.SA.Rlbc
{
    /// <summary>
    /// This class is the main purpose of the RLBC application.  
    /// It will scan the string given by the Parser class and route it to 
    /// a method within this class to execute
    /// The naming convention of the method will be the same as the RLBC command 
    /// being implemented.  
    /// All of these methods run synchronously and their arguments must match:
    /// method(string[] m)
    /// </summary>
    public partial class Router 
    {
        /// <summary>
        /// Demodulation Type
        /// </summary>
        public enum DemodType
        {
            /// <summary>
            /// AM demod.
            /// </summary>
            AM,
            /// <summary>
            /// FM demod.
            /// </summary>
            FM,
            /// <summary>
            /// No demod.
            /// </summary>
            OFF
        }

        /// <summary>
        /// Executes the 8566 emulated function 'XCH', which exchanges the trace in <paramref name="m"/>
        /// </summary>
        /// <param name="m">Array of strings that represent a sub-path in the GPSA parameter Dictionary to
        /// be exchanged</param>
        public void xch(string[] m)
        {
            // The translated trace IDs are 0 based, the math controls expect 1 based
            // trace numbers, so we need to add one.
            int traceIndex2 = translateTraIDtoInt(m[2]) + 1;
            // The second trace ID is passed to ExecuteXch before the first, so swapping these two
            // arguments changes which trace ExecuteXch receives in each position.
            int traceIndex1 = translateTraIDtoInt(m[1]) + 1;

            // Both indices are already shifted to 1 based here; passing the raw translated IDs
            // would address the wrong traces.
            m_mathControls.ExecuteXch(traceIndex2, traceIndex1);
        }

        /// <summary>
        /// Executes the identification routine, *IDN? subset whcih identifies and returns the
        /// model number of the analyzer emulated.  Fourth element can be the SW Rev.
        /// </summary>
        /// <param name="m">Array of strings</param>
        public void idn_q(string[] m)
        {
            // Write the response to the gpib port
            m_cdf.ToTransport(m_cdf.QueryScpi("*IDN?"));
        }

        /// <summary>
        /// Reset the instrument user settings
        /// </summary>
        /// <param name="m">Array of strings</param>
        public void rst(string[] m)
        {
            // This is a plain *RST sent to the native instrument, unlike instrumentDefault, which
            // also resets Amp Cor constants and runs a service preset.
            m_cdf.ToScpi("*RST");
        }
        
        /// <summary>
        /// Second half of trigger.  An external system can send the 'wrapped' form
        /// of this command to place the instrument in 550 specific trigger mode
        /// </summary>
        /// <param name="m"></param>
        public void trg(string[] m)
        {
            // Only a sweep is taken here; the arguments in m are not read.
            m_cdf.TakeSweep();
        }

        /// <summary>
        /// Sets the legacy input coupling through the GPSA parameter rather than sending SCPI. When
        /// coupling is not allowed the command is silently ignored, and a null argument also leaves
        /// the setting unchanged.
        /// </summary>
        public void inputCoupling(string[] m)
        {
            // As opposed to transmitting scpi on the scpi port, we'll emulate.
            // may be ugly now, but more elegant after the binding layer is changed

            // check to see if this function is dis-allowed in opt 305
            if (m_thisApp.InputCouplingAllowed)
            {
                if (null != m[1])
                {
                    // The parameter is cast with 'as', so a missing or differently typed
                    // "LegacyInputCoupling" entry surfaces as a null reference on assignment, not
                    // here.
                    IEnumParameter param = m_gpsaParms["LegacyInputCoupling"] as IEnumParameter;

                    // Set param to a valid state
                    switch (m[1].ToUpper())
                    {
                        // Matching is case insensitive because of ToUpper; only AC, DC and RLC are
                        // accepted.
                        case "AC":
                           param.Value = LegacyACDCMode.AC;
                            break;
                        case "DC":
                            param.Value = LegacyACDCMode.DC;
                            break;
                        case "RLC":
                            param.Value = LegacyACDCMode.RLC;
                            break;
                        // Any other keyword raises a command error naming the rejected argument.
                        default:
                            throw (new Exception("Command Error: " + m[1]));
                    }
                }
            }
        }

        /// <summary>
        /// Answers the legacy coupling query. When coupling is not allowed the answer is always
        /// "DC", regardless of the stored parameter.
        /// </summary>
        public void inputCoupling_q(string[] m)
        {
            if (m_thisApp.InputCouplingAllowed)
            {
                IEnumParameter param = m_gpsaParms["LegacyInputCoupling"] as IEnumParameter;

                // The reply is the SCPI string of the current enum member, passed through trimScpi
                // before it reaches the transport.
                m_cdf.ToTransport(m_utilities.trimScpi(param.Members[(Enum)param.Value].SCPIString));
            }
            else
            {
                m_cdf.ToTransport("DC");
            }
        }

        /// <summary>
        /// this method places the instrument into the preset state.  It is the 
        /// external equivalent to the instrument preset function
        /// s also reprsents the external preset set command.
        /// </summary>
        /// <param name="m">Not used</param>
        public void instrumentDefault(string[] m)
        {
            // See if the property queries succeed. If they do, get access to its
            // service interface and to the Application to reset the Amp Cor correction
            // constants and call the userPreset service.
            IApplicationContainer appContainer = InstrumentServiceProvider.GetService<IApplicationContainer>();
            // If no application container is found, preset does nothing at all.
            if (appContainer != null)
            {
                // We're going to read all the BUS bits back from the PSA. Each bit read back requires a VISA call to
                // the PSA which takes about 50 msec. Disable this readback for preset.
                m_cdf.PresentOnLanguageChange = false;

                // The cast uses 'as', so psaApp is null when the current application is not an
                // RLBCApplication; ResetAmpCor below is skipped in that case.
                RLBCApplication psaApp = appContainer.CurrentApplication as RLBCApplication;
                // Reset the Amp Cor correction constants.
                if (psaApp != null)
                {
                    psaApp.ResetAmpCor();
                }

                // Now call the UserPreset service
                IStateManager stateManager = InstrumentServiceProvider.GetService<IStateManager>();
                // Without a state manager, the Amp Cor constants are still reset but no service
                // preset runs.
                if (stateManager != null)
                {
                    // use the service preset (aka instrument preset)
                    stateManager.Preset(PresetType.ServicePreset);
                }

                // Bus bit readback is turned back on only after the preset; an exception from
                // Preset or ResetAmpCor would leave it disabled.
                m_cdf.PresentOnLanguageChange = true;

                // Ensure that the UI matches the related parameters' state.
                if (psaApp != null)
                {
                    // These run after the preset so the UI reflects the post-preset coupling and
                    // analog output state.
                    psaApp.AdjustACDC();
                    psaApp.AdjustAnalogOut();
                }
            }
        }

        /// <summary>
        /// switches the modes of the 550 instrument in code.
        /// To switch the instrument modes the program need to switch the app, very simple
        /// and atomic.
        /// </summary>
        /// <param name="m">Command arguments</param>
        public void instrumentSelect(string[] m)
        {
            // Mode switching is delegated entirely to m_cdf, with the raw command arguments.
            m_cdf.InstrumentSelect(m);
        }

        public void instrumentSelect_q(string[] m)
        {
            m_cdf.InstrumentSelectQ(m);
        }

        public void instrumentNSelect(string[] m)
        {
            m_cdf.InstrumentNSelect(m);
        }

        public void instrumentNSelect_q(string[] m)
        {
            m_cdf.InstrumentNSelectQ(m);
        }


        /// <summary>
        /// Turns the legacy attenuation offset on or off. Accepts ON/1 and OFF/0 in any case; a
        /// null argument leaves the setting unchanged.
        /// </summary>
        public void senseRLBCAttenState(string[] m)
        {
            // As opposed to transmitting scpi on the scpi port, we'll emulate.
            // may be ugly now, but more elegant after the binding layer is changed

            if (null != m[1])
            {
                // The key is spelled "LeagcyAttOffsetEnabled" and must match the parameter
                // dictionary entry exactly; the query below uses the same spelling.
                IEnumParameter attOffset = m_gpsaParms["LeagcyAttOffsetEnabled"] as IEnumParameter;

                // Set param to a valid state
                switch (m[1].ToUpper())
                {
                    case "ON":
                    case "1":
                        attOffset.Value = LegacyAttenuationOffset.ON;
                        break;
                    case "OFF":
                    case "0":
                        attOffset.Value = LegacyAttenuationOffset.OFF;
                        break;
                    default:
                        throw (new Exception("Command Error: " + m[1]));
                }
            }
        }

        public void senseRLBCAttenState_q(string[] m)
        {
            IEnumParameter attOffset = m_gpsaParms["LeagcyAttOffsetEnabled"] as IEnumParameter;

            m_cdf.ToTransport(m_utilities.trimScpi(attOffset.Members[(Enum)attOffset.Value].SCPIString));
        }

        /// <summary>
        /// Turns the legacy RBW/VBW limit on or off. Accepts ON/1 and OFF/0 in any case; a null
        /// argument is ignored.
        /// </summary>
        public void senseRLBCBandLimit(string[] m)
        {
            // As opposed to transmitting scpi on the scpi port, we'll emulate.
            // may be ugly now, but more elegant after the binding layer is changed

            if (null != m[1])
            {
                IEnumParameter rbwLimit = m_gpsaParms["LegacyFreqLimits"] as IEnumParameter;

                // Set param to a valid state
                switch (m[1].ToUpper())
                {
                    case "ON":
                    case "1":
                        rbwLimit.Value = LegacyRBWVBWLimit.ON;
                        break;
                    case "OFF":
                    case "0":
                        rbwLimit.Value = LegacyRBWVBWLimit.OFF;
                        break;
                    default:
                        throw new Exception("Command Error: " + m[1]);
                }
            }
        }

        public void senseRLBCBandLimit_q(string[] m)
        {
            IEnumParameter rbwLimit = m_gpsaParms["LegacyFreqLimits"] as IEnumParameter;

            m_cdf.ToTransport(m_utilities.trimScpi(rbwLimit.Members[(Enum)rbwLimit.Value].SCPIString));
        }

        /// <summary>
        /// Selects the legacy sweep time rule. The short and long keywords (SPE/SPEED, DRAN/DRANGE)
        /// map to the same rule; LEGACY and AUTO have only one form.
        /// </summary>
        public void senseSweepTypeAutoRules(string[] m)
        {
            // As opposed to transmitting scpi on the scpi port, we'll emulate.
            // may be ugly now, but more elegant after the binding layer is changed

            if (null != m[1])
            {
                IEnumParameter swpTimeRule = m_gpsaParms["LegacySweepTime"] as IEnumParameter;

                // Set param to a valid state
                switch (m[1].ToUpper())
                {
                    case "SPE":
                    case "SPEED":
                        swpTimeRule.Value = LegacySweepTimeRule.BEST_SPEED;
                        break;
                    case "DRAN":
                    case "DRANGE":
                        swpTimeRule.Value = LegacySweepTimeRule.DYNAMIC_RANGE;
                        break;
                    case "LEGACY":
                        swpTimeRule.Value = LegacySweepTimeRule.LEGACY;
                        break;
                    case "AUTO":
                        swpTimeRule.Value = LegacySweepTimeRule.AUTO;
                        break;
                    default:
                        throw (new Exception("Command Error: " + m[1]));
                }
            }
        }

        public void senseSweepTypeAutoRules_q(string[] m)
        {
            IEnumParameter swpTimeRule = m_gpsaParms["LegacySweepTime"] as IEnumParameter;

            m_cdf.ToTransport(m_utilities.trimScpi(swpTimeRule.Members[(Enum)swpTimeRule.Value].SCPIString));
        }

        public void senseSweepType(string[] m)
        {
            // The argument is forwarded unchecked to the native sweep type command, so validation
            // is left to the instrument.
            m_cdf.ToScpi("SENS:SWE:TYPE " + m[1]);
        }


        public void senseSweepType_q(string[] m)
        {
            m_cdf.ToTransport( m_cdf.QueryScpi("SENS:SWE:TYPE?"));
        }


        /// <summary>
        /// Selects the emulated legacy language. The match against SCPIString is exact and case
        /// sensitive, unlike the ToUpper matching used by the other setters.
        /// </summary>
        public void systLang(string[] m)
        {
            // As opposed to transmitting scpi on the scpi port, we'll emulate.
            // may be ugly now, but more elegant after the binding layer is changed

            if (null != m[1])
            {
                IEnumParameter legacyMode = m_gpsaParms["LegacyEmuMode"] as IEnumParameter;

                foreach (EnumMemberInfo enm in legacyMode.Members.GetEnumMemberInfo())
                {
                    if (m[1] == enm.SCPIString)
                    {
                        // Bus bit readback is suppressed while the mode changes and DoIp(false)
                        // runs, then restored before returning, also when the model is refused.
                        m_cdf.PresentOnLanguageChange = false;
                        try {
                            legacyMode.Value = enm.EnumValue;
                            DoIp(false);
                        }
                        finally {
                            m_cdf.PresentOnLanguageChange = true;
                        }
                        return;
                    }
                }
                // if we haven't returned by this point, throw an exception
                throw (new Exception("Command Error: " + m[1]));
            }
        }

        public void systLang_q(string[] m)
        {
            IEnumParameter legacyMode = m_gpsaParms["LegacyEmuMode"] as IEnumParameter;

            m_cdf.ToTransport(m_utilities.trimScpi(legacyMode.Members[(Enum)legacyMode.Value].SCPIString));
        }


        /// <summary>
        /// Options come from the instrument when the system-option flag is set, or when no user
        /// option string is stored; otherwise the stored user string is returned verbatim.
        /// </summary>
        public void systOpt_q(string[] m)
        {
            IBooleanParameter systemOptionTypeParam = m_gpsaParms["RLCSystemOpt"] as IBooleanParameter;

            if (systemOptionTypeParam.Value)
            {
                m_cdf.ToTransport(m_cdf.QueryScpi("SYST:OPT?"));
            }
            else
            {
                IStringParameter userOptionsParam = m_gpsaParms["RLCUserOpt"] as IStringParameter;

                // An empty user string falls back to the instrument's own option list.
                if (userOptionsParam.Value.Length < 1)
                {
                    m_cdf.ToTransport(m_cdf.QueryScpi("SYST:OPT?"));
                }
                else
                {
                    m_cdf.ToTransport(userOptionsParam.Value);
                }
            }
        }


        public void opc_q(string[] m)
        {
            m_cdf.ToTransport(m_cdf.QueryScpi("*OPC?"));
        }

        public void opc(string[] m)
        {
            // The *OPC? query is issued so this call waits for completion, but its answer is
            // discarded rather than written to the transport.
            m_cdf.QueryScpi("*OPC?");
        }
    }
}
