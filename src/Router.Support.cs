/*
 * Most handlers in this part of Router take one split legacy command as the string array m, read
 * or change named parameters in m_gpsaParms, and answer through m_cdf, either as text or bytes on
 * the transport or as SCPI strings passed on to the instrument. Private helpers filter unit
 * suffixes against the amplitude units or the current Y-axis unit, and pick a trace to export.
 * Another helper packs trace points into one or two bytes each according to the emulation level
 * and the MDS format. Detector selection maps the quasi-peak detectors onto Peak and may switch
 * the EMC standard. Other handlers load or store limit-line file pairs, and the get* queries
 * report keys with their default, minimum or maximum values.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Resources;
using Agilent.MMHErrorManager;
using Agilent.SA.Instrument;
using Agilent.SA.MessageCatalog;
using Agilent.SA.Types;
using Agilent.SA.FrontEnd;
using Agilent.SA.ApplicationFramework;
using Agilent.SA.Dsp;
using Agilent.SA.UI;
using Agilent.SA.IO;
using Agilent.SA.LicenseManager;
using Agilent.SA.MeasManager;
using Agilent.SA.Application;
using Agilent.SA.GPSA;
using ArrayProcessing = Agilent.SA.Apps.ArrayProcessing;
using Agilent.SA.Apps.Platform;


#pragma warning disable 0219

namespace Agilent.SA.Rlbc
{
    public partial class Router
    {
        #region Local Support Functions
        /// <summary>
        /// Keeps the units only when their trimmed, upper-cased form is an amplitude unit; anything
        /// else, such as a frequency or time suffix like "HZ" or "MS", yields "". The string is
        /// returned as given, untrimmed, so " dBm " comes back with its spaces, and a null argument
        /// throws at ToUpper.
        /// </summary>
        private string ignoreFrequencyTimeUnits(string units)
        {
            string upperUnits = units.ToUpper().Trim();
            switch (upperUnits)
            {
                case "DB":
                case "DM":
                case "DBM":
                case "DBUV":
                case "DBMV":
                case "UV":
                case "V":
                case "MV":
                case "UW":
                case "W":
                case "MW": return units;
                default: return "";
            }
        }

        /// <summary>
        /// Keeps the units only when they belong to the Y-axis unit that is currently set. For
        /// example, with Watts set, "mw" is returned and "dBm" gives "". Unlike
        /// ignoreFrequencyTimeUnits the input is not trimmed, and any unit not handled by a case
        /// falls through to "".
        /// </summary>
        private string ignoreAllButCurrentAUnits(string units)
        {
            // The answer depends on the "Y Axis Unit" enum parameter at call time, read and cast
            // to YAxisUnits.
            Agilent.SA.Types.YAxisUnits currentUnits = (Agilent.SA.Types.YAxisUnits)((Keysight.SA.Data.IEnumParameter)m_gpsaParms["Y Axis Unit"]).Value;
            string upperUnits = units.ToUpper();

            switch (currentUnits)
            {
                case YAxisUnits.dB:
                    {
                        // In dB mode "DM" is accepted as well as "DB" and "DBM".
                        if (upperUnits == "DM" || upperUnits == "DB" || upperUnits == "DBM")
                            return units;
                        break;
                    }
                case YAxisUnits.dBmV:
                    {
                        if (upperUnits == "DBMV")
                            return units;
                        break;
                    }
                case YAxisUnits.dBuV:
                    {
                        if (upperUnits == "DBUV")
                            return units;
                        break;
                    }
                case YAxisUnits.Vrms:
                    {
                        if (upperUnits == "V" || upperUnits == "MV" || upperUnits == "UV")
                            return units;
                        break;
                    }
                case YAxisUnits.Watts:
                    {
                        if (upperUnits == "W" || upperUnits == "MW" || upperUnits == "UW")
                            return units;
                        break;
                    }
            }

            return "";
        }

        /// <summary>
        /// Delegates to m_utilities.Reciprocal, which also sets recip_units.
        /// </summary>
        private double reciprocal(string real, string units, out string recip_units)
        {
            return m_utilities.Reciprocal(real, units, out recip_units);
        }

        // Output Trace Data
        private void printBinaryTraceData(double[] traceData, bool outputBigEndian = false)
        {
            // An empty preamble means the buffer holds only trace bytes.
            printBinaryTraceData(new byte[0], traceData, outputBigEndian);
        }

        /// <summary>
        /// Builds one buffer with the preamble first and then each point converted to display
        /// units. Each point takes one or two bytes, and the whole buffer is sent in a single
        /// transport write.
        /// </summary>
        private void printBinaryTraceData(byte[] preamble, double[] traceData, bool outputBigEndian = false)
        {
            // preamble byte aray added, it is outputed first.
            int emuLevel = Int32.Parse(((Keysight.SA.Data.IEnumParameter)m_gpsaParms["LegacyEmuMode"]).Value.ToString().Substring(2, 4));

            // tBytePos starts just past the preamble and is the write cursor; each packed byte
            // advances it.
            int tBytePos = preamble.Length;

            // xBytes is the trace payload size: two bytes per point when emuLevel is at most 8565
            // or the MDS format is DASE, otherwise one. For example, 601 points in DASE give 1202
            // bytes plus the preamble.
            int xBytes = 0;
            // emuLevel comes from characters 2–5 of the LegacyEmuMode value's text, so a name
            // without four digits there throws in Substring or Int32.Parse.
            if (emuLevel <= 8565)
            {
                xBytes = traceData.Length * 2;
            }
            else
            {
                if (m_State.mdsFormat == Agilent.SA.GPSA.LegacyMdsFormat.DASE)
                    xBytes = traceData.Length * 2;
                else
                    xBytes = traceData.Length;
            }

            // Create a byte buffer for output
            byte[] outputBuffer = new byte[xBytes + tBytePos];

            // Add the optional prefix data
            for (int j = 0; j < tBytePos; j++)
                outputBuffer[j] = preamble[j];

            // Output Trace Data
            for (int i = 0; i < traceData.Length; i++)
            {

                // Convert from Watts to Display units.
                int yValInDisplayUnits = m_displayControls.YValToDisplayUnits(traceData[i]);
                // Output based on Endian setting
                if (outputBigEndian && xBytes == traceData.Length * 2)
                {
                    // With the flag set, the low byte is written before the high byte. This applies
                    // only when points are 2 bytes each.
                    outputBuffer[tBytePos++] = (byte)((yValInDisplayUnits) & 0xff);
                    // The big-endian flag only takes effect in two-byte mode; in one-byte mode the
                    // else branch runs. Only bits 0–15 of the display value survive the masks.
                    outputBuffer[tBytePos++] = (byte)((yValInDisplayUnits >> 8) & 0xff);

                }
                else
                {
                    // 8565 emulation
                    if (emuLevel <= 8565)
                    {
                        // The default two-byte order is high byte first, so 0x1234 is sent as 0x12
                        // then 0x34.
                        outputBuffer[tBytePos++] = (byte)((yValInDisplayUnits >> 8) & 0xff);
                        outputBuffer[tBytePos++] = (byte)((yValInDisplayUnits) & 0xff);
                    }
                    else
                    {
                        // Phoenix 16 bit mode.
                        if (m_State.mdsFormat == Agilent.SA.GPSA.LegacyMdsFormat.DASE)
                        {
                            // DASE uses the same high-then-low order as the 8565 branch.
                            outputBuffer[tBytePos++] = (byte)((yValInDisplayUnits >> 8) & 0xff);
                            outputBuffer[tBytePos++] = (byte)((yValInDisplayUnits) & 0xff);

                        }
                        else
                        {
                            // One-byte mode keeps bits 2–9, that is the value shifted right by
                            // two: 1000 becomes 250. Values of 1024 and above wrap because of the
                            // 0xff mask.
                            outputBuffer[tBytePos++] = (byte)((yValInDisplayUnits >> 2) & 0xff);
                        }
                    }
                }
            }

            // Preamble and trace go out together in one call.
            m_cdf.ToTransport(outputBuffer);
        }

        /// <summary>
        /// Sends "*SAV 7" as SCPI, which saves the instrument state to register 7.
        /// </summary>
        public void autoSaveReg7()
        {
            m_cdf.ToScpi("*SAV 7");
        }

        // finds next trace for export, Update checked and Displayed
        // if not found update trace is skipped and only DIsplayed
        // is used. Shouldn't happen unless user is wrong.
        private int FindTrace()
        {
            // No valid traces < 0
            int tNext = -1;

            // Returns a one-based trace number, tried in order: the first trace that is both
            // updating and displayed, then the first displayed, then the first updating, else 1.
            // For example, with update [F,T,T] and display [T,F,T] the result is 3.
            Keysight.SA.Data.IBooleanParameterArray tUpdate = (Keysight.SA.Data.IBooleanParameterArray)m_gpsaParms["Trace Update"];
            Keysight.SA.Data.IBooleanParameterArray tDisplay = (Keysight.SA.Data.IBooleanParameterArray)m_gpsaParms["Trace Display"];

            // tDisplay is indexed within tUpdate's range, so it must have at least as many
            // entries.
            for (int i = 0; i < tUpdate.Size; i++)
            {
                if ((bool)tUpdate[i].Value && (bool)tDisplay[i].Value)
                {
                    // Adding 1 turns the zero-based index into a trace number.
                    tNext = i + 1;
                    break;
                }
            }

            // If not found that is valid and display
            if (tNext < 0)
            {
                for (int i = 0; i < tDisplay.Size; i++)
                {
                    if ((bool)tDisplay[i].Value)
                    {
                        tNext = i + 1;
                        break;
                    }
                }
            }

            // Still not found, then updated
            if (tNext < 0)
            {
                for (int i = 0; i < tUpdate.Size; i++)
                {
                    if ((bool)tUpdate[i].Value)
                    {
                        tNext = i + 1;
                        break;
                    }
                }
            }

            // Use the default of 1 if not found
            if (tNext < 0)
                tNext = 1;

            return tNext;
        }

        /// <summary>
        /// The converted detector is stored in RLCLastDetector before any mapping, so a requested
        /// QP is remembered as QP even though it is applied as Peak below.
        /// </summary>
        private void setDetector(string detectorString)
        {
            // Store to our last requested value.
            Keysight.SA.Data.IEnumParameter dummyDetector = m_gpsaParms["RLCLastDetector"] as Keysight.SA.Data.IEnumParameter;
            dummyDetector.Value = m_utilities.String2Detector(detectorString);

            setDetector(m_utilities.String2Detector(detectorString));
        }

        /// <summary>
        /// Applies one detector to every entry of the Detector array. With EMC support, QP sets the
        /// CISPR standard, MIL QP sets MIL, and both become Peak; any other detector resets the
        /// standard to NONE. Without EMC support both QP types become Peak and no standard command
        /// is sent.
        /// </summary>
        private void setDetector(Agilent.SA.Types.Detector detectorType)
        {
            Keysight.SA.Data.IEnumParameterArray allDetectors = (Keysight.SA.Data.IEnumParameterArray)m_gpsaParms["Detector"];

            // The platform database must hold a boolean under "EMCSupportAvail"; unboxing a
            // missing entry throws.
            Hashtable platformDb = m_thisApp.DataDictionary.SafeGet<Hashtable>("PlatformDatabase");
            bool EMCSupportIsAvailable = (bool)platformDb["EMCSupportAvail"];
            if (EMCSupportIsAvailable == true)
            {
                // Check for EMI Detector types and alter the standard accordingly.
                if (detectorType == Agilent.SA.Types.Detector.QP)
                {
                    // The standard command is sent before the detector parameters change.
                    m_cdf.ToScpi("EMC:STANdard CISPr");
                    detectorType = Agilent.SA.Types.Detector.Peak;
                }
                else if (detectorType == Agilent.SA.Types.Detector.MIL_STResq_QP)
                {
                    m_cdf.ToScpi("EMC:STANdard MIL");
                    detectorType = Agilent.SA.Types.Detector.Peak;
                }
                else
                {
                    m_cdf.ToScpi("EMC:STANdard NONE");
                }
            }
            else
            {
                // Map EMI detector to Peak and move on.
                if (detectorType == Agilent.SA.Types.Detector.QP || detectorType == Agilent.SA.Types.Detector.MIL_STResq_QP)
                {
                    detectorType = Agilent.SA.Types.Detector.Peak;
                }
            }

            // Every trace gets the same detector.
            foreach (Keysight.SA.Data.IEnumParameter p in allDetectors)
                p.Value = detectorType;

            return;
        }

        /// <summary>
        /// Delegates to m_utilities.Increment125, with updn giving the step direction.
        /// </summary>
        private double increment125(double current, string updn)
        {
            return m_utilities.Increment125(current, updn);
        }

        /// <summary>
        /// Delegates to m_utilities.R2S.
        /// </summary>
        public string r2s(string from)
        {
            return m_utilities.R2S(from);
        }

        #endregion


        #region Command Routines

        /// <summary>
        /// Not Supported command
        /// </summary>
        public void notYet(string[] m)
        {
                // Reports the command name in m[0] and the current time; m must have at least one
                // element.
                m_cdf.CommandNotSupported("Command Not Supported : " + m[0], System.DateTime.Now);
        }

        public void notYet_q(string[] m)
        {
            // The query form also replies "0", so a controller waiting for an answer still
            // receives one.
            notYet(m);
            m_cdf.ToTransport("0");
        }

        #region Basic Commands

        /// <summary>
        /// m[1] equal to "ON", in any case, enables the offset; every other value, including a
        /// misspelling, disables it. m needs at least two entries, and the parameter key must match
        /// its registered name exactly.
        /// </summary>
        public void atoffset(string[] m)
        {

            Keysight.SA.Data.IEnumParameter oYN = m_gpsaParms["LeagcyAttOffsetEnabled"] as Keysight.SA.Data.IEnumParameter;
            if (m[1].ToUpper() == "ON")
                oYN.Value = LegacyAttenuationOffset.ON;
            else
                oYN.Value = LegacyAttenuationOffset.OFF;
            return;
        }

        public void atoffset_q(string[] m)
        {
            Keysight.SA.Data.IEnumParameter oYN = m_gpsaParms["LeagcyAttOffsetEnabled"] as Keysight.SA.Data.IEnumParameter;
            // Replies with the enum name upper-cased, e.g. "ON" or "OFF".
            m_cdf.ToTransport(oYN.Value.ToString().ToUpper());

        }

        // LIMITBW
        public void limitbw(string[] m)
        {

            // Same ON/anything-else-is-OFF rule as atoffset, applied to LegacyFreqLimits.
            Keysight.SA.Data.IEnumParameter oYN = m_gpsaParms["LegacyFreqLimits"] as Keysight.SA.Data.IEnumParameter;
            if (m[1].ToUpper() == "ON")
                oYN.Value = LegacyRBWVBWLimit.ON;
            else
                oYN.Value = LegacyRBWVBWLimit.OFF;
            return;
        }

        public void limitbw_q(string[] m)
        {
            Keysight.SA.Data.IEnumParameter oYN = m_gpsaParms["LegacyFreqLimits"] as Keysight.SA.Data.IEnumParameter;
            m_cdf.ToTransport(oYN.Value.ToString().ToUpper());

        }

        /// <summary>
        /// Expects exactly one element that holds the whole command with a quoted name; '%' is
        /// accepted in place of a double quote. The text between the first two quotes, trimmed,
        /// becomes the base of two limit files: %MYLIM% loads MYLIM_0000.csv into LLINE1 and
        /// MYLIM_0001.csv into LLINE2. Any malformed input just returns with no error or reply.
        /// </summary>
        public void limitrlc(string[] m)
        {
            if (m == null)
               return;
            if (m.Length != 1)
               return;
            string tString = m[0].Trim();
            tString = tString.Replace("%","\"");
            int tQuote1;
            int tQuote2;
            tQuote1 = tString.IndexOf("\"");
            if (tQuote1 < 0)
                return;
            tQuote2 = tString.IndexOf("\"", tQuote1 + 1);
            if (tQuote2 < 0)
                return;
            // The length counts only the characters between the quotes, so both quote marks are
            // dropped.
            tString = tString.Substring(tQuote1 + 1, tQuote2 - tQuote1 - 1);
            if (tString == null)
                return;
            tString = tString.Trim();
            if (tString.Length < 1)
                return;
            m_cdf.ToScpi("MMEM:LOAD:LIM LLINE1,\"" + tString + "_0000.csv\"");
            m_cdf.ToScpi("MMEM:LOAD:LIM LLINE2,\"" + tString + "_0001.csv\"");

        }

        /// <summary>
        /// Parses the name exactly as limitrlc does, but stores both limit lines instead of loading
        /// them.
        /// </summary>
        public void limitsave(string[] m)
        {
            if (m == null)
                return;
            if (m.Length != 1)
                return;
            string tString = m[0].Trim();
            tString = tString.Replace("%","\"");
            int tQuote1;
            int tQuote2;
            tQuote1 = tString.IndexOf("\"");
            if (tQuote1 < 0)
                return;
            tQuote2 = tString.IndexOf("\"", tQuote1 + 1);
            if (tQuote2 < 0)
                return;
            tString = tString.Substring(tQuote1 + 1, tQuote2 - tQuote1 - 1);
            if (tString == null)
                return;
            tString = tString.Trim();
            if (tString.Length < 1)
                return;
            // The names match those limitrlc loads, so a pair saved here can be reloaded under the
            // same name.
            m_cdf.ToScpi("MMEM:STOR:LIM LLINE1,\"" + tString + "_0000.csv\"");
            m_cdf.ToScpi("MMEM:STOR:LIM LLINE2,\"" + tString + "_0001.csv\"");

        }

        /// <summary>
        /// Same ON/anything-else-is-OFF rule, applied to RlbcLimitSwpTime.
        /// </summary>
        public void limitst(string[] m)
        {

            Keysight.SA.Data.IEnumParameter oYN = m_gpsaParms["RlbcLimitSwpTime"] as Keysight.SA.Data.IEnumParameter;
            if (m[1].ToUpper() == "ON")
                oYN.Value = LegacySwpTimeLimit.ON;
            else
                oYN.Value = LegacySwpTimeLimit.OFF;
            return;
        }

        public void limitst_q(string[] m)
        {
            Keysight.SA.Data.IEnumParameter oYN = m_gpsaParms["RlbcLimitSwpTime"] as Keysight.SA.Data.IEnumParameter;
            m_cdf.ToTransport(oYN.Value.ToString().ToUpper());

        }

        /// <summary>
        /// m[1] names the limit and is upper-cased before the lookup in m_limitControls. The
        /// returned values are joined with commas and end in a newline, so [1.5, -20] gives
        /// "1.5,-20\n". An empty name sends no reply, and an empty array throws at limit[0].
        /// </summary>
        public void limitQuery_q(string[] m)
        {
            if (m[1] == "") 
               return;

           double [] limit = m_limitControls.RetriveLimitFormDataDict(m[1].ToUpper());
           string result = limit[0].ToString();
           for (int i = 1; i < limit.Length; i++) 
           {
               result += "," + limit[i].ToString();
           }
           result +=  "\n";
           m_cdf.ToTransport(result);
       }


     /// <summary>
     /// Replies "&lt;key&gt; - &lt;default&gt; : &lt;UI key&gt; - &lt;UI default&gt;" for the
     /// center frequency parameter and its UI counterpart; the min and max queries below use the
     /// same layout.
     /// </summary>
     public void getdefcf_q(string[] m)
     {
         Keysight.SA.Data.IFrequencyParameter centerFreq = m_gpsaParms["Center Frequency"] as Keysight.SA.Data.IFrequencyParameter;
         Keysight.SA.Data.IFrequencyParameter centerFreqUI = m_gpsaParms["Center Frequency UI"] as Keysight.SA.Data.IFrequencyParameter;

         m_cdf.ToTransport(centerFreq.Key + " - " + centerFreq.DefaultValue.ToString()
             + " : " + centerFreqUI.Key + " - " + centerFreqUI.DefaultValue.ToString());
     }

     public void getmincf_q(string[] m)
     {
         Keysight.SA.Data.IFrequencyParameter centerFreq = m_gpsaParms["Center Frequency"] as Keysight.SA.Data.IFrequencyParameter;
         Keysight.SA.Data.IFrequencyParameter centerFreqUI = m_gpsaParms["Center Frequency UI"] as Keysight.SA.Data.IFrequencyParameter;

         m_cdf.ToTransport(centerFreq.Key + " - " + centerFreq.MinValue.ToString()
             + " : " + centerFreqUI.Key + " - " + centerFreqUI.MinValue.ToString());
     }

     public void getmaxcf_q(string[] m)
     {
         Keysight.SA.Data.IFrequencyParameter centerFreq = m_gpsaParms["Center Frequency"] as Keysight.SA.Data.IFrequencyParameter;
         Keysight.SA.Data.IFrequencyParameter centerFreqUI = m_gpsaParms["Center Frequency UI"] as Keysight.SA.Data.IFrequencyParameter;

         m_cdf.ToTransport(centerFreq.Key + " - " + centerFreq.MaxValue.ToString()
             + " : " + centerFreqUI.Key + " - " + centerFreqUI.MaxValue.ToString());
     }

     /// <summary>
     /// Span has no UI counterpart here, so the reply is just "&lt;key&gt; - &lt;value&gt;".
     /// </summary>
     public void getdefspan_q(string[] m)
     {
         Keysight.SA.Data.IFrequencyParameter ans = m_gpsaParms["Span"] as Keysight.SA.Data.IFrequencyParameter;

         m_cdf.ToTransport(ans.Key + " - " + ans.DefaultValue.ToString());
     }

     public void getminspan_q(string[] m)
     {
         Keysight.SA.Data.IFrequencyParameter ans = m_gpsaParms["Span"] as Keysight.SA.Data.IFrequencyParameter;

         m_cdf.ToTransport(ans.Key + " - " + ans.MinValue.ToString());
     }

     public void getmaxspan_q(string[] m)
     {
         Keysight.SA.Data.IFrequencyParameter ans = m_gpsaParms["Span"] as Keysight.SA.Data.IFrequencyParameter;

         m_cdf.ToTransport(ans.Key + " - " + ans.MaxValue.ToString());
     }

     /// <summary>
     /// Start frequency queries follow the center frequency layout, pairing each parameter with its
     /// UI counterpart.
     /// </summary>
     public void getdefstart_q(string[] m)
     {
         Keysight.SA.Data.IFrequencyParameter startFreq = m_gpsaParms["Start Frequency"] as Keysight.SA.Data.IFrequencyParameter;
         Keysight.SA.Data.IFrequencyParameter startFreqUI = m_gpsaParms["Start Frequency UI"] as Keysight.SA.Data.IFrequencyParameter;

         m_cdf.ToTransport(startFreq.Key + " - " + startFreq.DefaultValue.ToString()
             + " : " + startFreqUI.Key + " - " + startFreqUI.DefaultValue.ToString());
     }

     public void getminstart_q(string[] m)
     {
         Keysight.SA.Data.IFrequencyParameter startFreq = m_gpsaParms["Start Frequency"] as Keysight.SA.Data.IFrequencyParameter;
         Keysight.SA.Data.IFrequencyParameter startFreqUI = m_gpsaParms["Start Frequency UI"] as Keysight.SA.Data.IFrequencyParameter;

         m_cdf.ToTransport(startFreq.Key + " - " + startFreq.MinValue.ToString()
             + " : " + startFreqUI.Key + " - " + startFreqUI.MinValue.ToString());
     }

     public void getmaxstart_q(string[] m)
     {
         Keysight.SA.Data.IFrequencyParameter startFreq = m_gpsaParms["Start Frequency"] as Keysight.SA.Data.IFrequencyParameter;
         Keysight.SA.Data.IFrequencyParameter startFreqUI = m_gpsaParms["Start Frequency UI"] as Keysight.SA.Data.IFrequencyParameter;

         m_cdf.ToTransport(startFreq.Key + " - " + startFreq.MaxValue.ToString()
             + " : " + startFreqUI.Key + " - " + startFreqUI.MaxValue.ToString());
     }

     /// <summary>
     /// Stop frequency queries follow the same paired layout.
     /// </summary>
     public void getdefstop_q(string[] m)
     {
         Keysight.SA.Data.IFrequencyParameter stopFreq = m_gpsaParms["Stop Frequency"] as Keysight.SA.Data.IFrequencyParameter;
         Keysight.SA.Data.IFrequencyParameter stopFreqUI = m_gpsaParms["Stop Frequency UI"] as Keysight.SA.Data.IFrequencyParameter;

         m_cdf.ToTransport(stopFreq.Key + " - " + stopFreq.DefaultValue.ToString()
             + " : " + stopFreqUI.Key + " - " + stopFreqUI.DefaultValue.ToString());
     }

     public void getminstop_q(string[] m)
     {
         Keysight.SA.Data.IFrequencyParameter stopFreq = m_gpsaParms["Stop Frequency"] as Keysight.SA.Data.IFrequencyParameter;
         Keysight.SA.Data.IFrequencyParameter stopFreqUI = m_gpsaParms["Stop Frequency UI"] as Keysight.SA.Data.IFrequencyParameter;

         m_cdf.ToTransport(stopFreq.Key + " - " + stopFreq.MinValue.ToString()
             + " : " + stopFreqUI.Key + " - " + stopFreqUI.MinValue.ToString());
     }

     public void getmaxstop_q(string[] m)
     {
         Keysight.SA.Data.IFrequencyParameter stopFreq = m_gpsaParms["Stop Frequency"] as Keysight.SA.Data.IFrequencyParameter;
         Keysight.SA.Data.IFrequencyParameter stopFreqUI = m_gpsaParms["Stop Frequency UI"] as Keysight.SA.Data.IFrequencyParameter;

         m_cdf.ToTransport(stopFreq.Key + " - " + stopFreq.MaxValue.ToString()
             + " : " + stopFreqUI.Key + " - " + stopFreqUI.MaxValue.ToString());
     }
    


        #endregion

        #endregion

    }
}
