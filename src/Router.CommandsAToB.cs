/*
 * Translates legacy remote commands into SCPI text sent through m_cdf, into writes to named
 * entries of m_gpsaParms, or into updates of m_State and m_thisApp. Each handler gets the split
 * command as a string array: m[0] holds the command token and m[1] usually the first argument.
 * Several handlers read a four-digit number from the LegacyEmuMode parameter text and change their
 * reply format, or do nothing, when it is above 8565. The amplitude-correction handlers share
 * m_thisApp._sAmpCorInput (raw user text), _sAmpCor (text converted for SCPI) and _ampCorList
 * (named saved sets), and most of them call SaveAmpCor after a change so the file stays in step.
 */
namespace Agilent.SA.Rlbc {
    using Agilent.SA.GPSA;
    using Agilent.SA.Types;
    using Agilent.SA.Utils;
    using Keysight.SA.Data;
    using System;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.Text.RegularExpressions;

    public partial class Router {
        #region Trace/Display Commands

        /// <summary>
        /// Sets one trace's display, update, trace type and detector from a two-character token in
        /// m[0]. The first character picks the trace or an averaging action, and the second is a
        /// digit mode from 1 to 6. For example, "A4" selects trace 1 and mode 4, which becomes 3
        /// after rebasing, so the blank branch turns display and update off. m[0] must have at
        /// least two characters and a digit in the second one, or Int32.Parse throws before any
        /// branch runs.
        /// </summary>
        public void AbTraceStatus(string[] m) {
            IBooleanParameterArray pTraceDisplay = m_gpsaParms["Trace Display"] as IBooleanParameterArray;
            IBooleanParameterArray pTraceUpdate = m_gpsaParms["Trace Update"] as IBooleanParameterArray;
            IEnumParameterArray pTraceType = m_gpsaParms["Trace Type"] as IEnumParameterArray;
            IBooleanParameter pAverageState = m_gpsaParms["Average State"] as IBooleanParameter;
            IEnumParameterArray pDetector = m_gpsaParms["Detector"] as IEnumParameterArray;
            IBooleanParameterArray pDetectorAuto = m_gpsaParms["Detector Auto"] as IBooleanParameterArray;
            IEnumParameter pLastDetector = m_gpsaParms["RLCLastDetector"] as IEnumParameter;
            IIntParameter pRlcLastTraceTypePar = m_gpsaParms["RLCLastTraceType"] as IIntParameter;
            IIntParameter pRlcAveragingOnorOff = m_gpsaParms["RLCAveragingOnorOff"] as IIntParameter;

            // Stays 1 for the F and averaging tokens, so those tokens always act on the first
            // trace.
            int traceNumber = 1;
            char traceChar = m[0].ToUpper()[0];
            int traceMode = Int32.Parse(m[0][1].ToString());

            switch (traceChar) {
                case 'A':
                    traceNumber = 1;
                    break;

                case 'B':
                    traceNumber = 2;
                    break;

                case 'C':
                    traceNumber = 3;
                    break;

                // F turns averaging off and forces mode 6. After rebasing, the avg branch then
                // sees AverageState false and restores the last stored trace type and detector.
                case 'F':
                    m_State.videoAverageOn = false;
                    pAverageState.Value = false;
                    traceMode = 6; // convert F inot modes
                    break;

                // Any other first character turns averaging on and forces mode 6, so the avg
                // branch takes its averaging-on path.
                default:
                    // if we got here the tracechar must be U,D, or 9.
                    m_State.videoAverageOn = true;
                    pAverageState.Value = true;
                    if (traceChar == 'U') {
                        // increment averageNumber.
                        int averageNumber = 1 + ((IIntParameter)m_gpsaParms["Average Number"]).Value;
                        // The average count is clamped to 999 on increment. For example, 999 stays
                        // 999 instead of becoming 1000.
                        if (averageNumber > 999) 	averageNumber = 999;
                        ((IIntParameter)m_gpsaParms["Average Number"]).Value = averageNumber;
                    }
                    else if (traceChar == 'D') {
                        // decrement averageNumber
                        int averageNumber = -1 + ((IIntParameter)m_gpsaParms["Average Number"]).Value;
                        // The average count is clamped to 1 on decrement, so it never reaches
                        // zero.
                        if (averageNumber < 1) averageNumber = 1;
                        ((IIntParameter)m_gpsaParms["Average Number"]).Value = averageNumber;
                    }
                    else if (traceChar == '0') {
                        // set the exact averageNumber
                        int averageNumber = Int32.Parse(m[0]);
                        ((IIntParameter)m_gpsaParms["Average Number"]).Value = averageNumber;
                    }
                    // This overrides the digit parsed from m[0], so every averaging token lands in
                    // the avg branch.
                    traceMode = 6;
                    break;
            }

            // double check that we got a valid traceMode.
            if (traceMode < 1 || traceMode > 6)
                traceMode = 1; // error.
            // Shifts the valid range 1..6 to 0..5. Out-of-range digits were first forced to 1, so
            // they act as mode 0 (normal).
            traceMode--;	// this re-based it from 1->5 to 0->4

            // These detector modes all set detector auto....
            // this is primary difference between the custom modes and the regular modes

            if (traceMode == 0) {
                // normal mode custom detector.
                ((IBooleanParameter)pDetectorAuto[traceNumber - 1]).Value = true;
                // Trace B returning to an active mode also resets the legacy trace-math mode to
                // Normal. The same check appears in the pos peak and peak branches.
                if (traceChar == 'B') {
                    m_State.mathMode = LegacyTraceMathMode.Normal;
                }
                // Records the chosen trace type as 0, 2 or 3. The avg branch later reads it back
                // to pick the detector and to restore the trace type when averaging is switched
                // off.
                pRlcLastTraceTypePar.Value = 0;
                ((IBooleanParameter)pTraceDisplay[traceNumber - 1]).Value = true;
                ((IBooleanParameter)pTraceUpdate[traceNumber - 1]).Value = true;
                // When averaging was left on, the normal mode keeps an Average trace on the
                // positive-peak detector. Otherwise it restores the detector saved in
                // RLCLastDetector.
                if (pRlcAveragingOnorOff.Value == 1) {
                    ((IBooleanParameter)pAverageState).Value = true;
                    ((IDataObject)pTraceType[traceNumber - 1]).Value = TraceType.Average;
                    ((IDataObject)pDetector[traceNumber - 1]).Value = Detector.PositivePeakDetector;
                }
                else {
                    ((IBooleanParameter)pAverageState).Value = false;
                    ((IDataObject)pDetector[traceNumber - 1]).Value = ((IDataObject)pLastDetector).Value;
                    ((IDataObject)pTraceType[traceNumber - 1]).Value = TraceType.Normal;
                }
            }
            else if (traceMode == 1) {
                // pos peak mode.
                ((IBooleanParameter)pDetectorAuto[traceNumber - 1]).Value = true;
                if (traceChar == 'B') {
                    m_State.mathMode = LegacyTraceMathMode.Normal;
                }
                // Code 2 marks max-peak. In the avg branch, any code other than 0 or 3 selects the
                // maximum-peak detector.
                pRlcLastTraceTypePar.Value = 2;
                ((IBooleanParameter)pTraceDisplay[traceNumber - 1]).Value = true;
                ((IBooleanParameter)pTraceUpdate[traceNumber - 1]).Value = true;
                ((IDataObject)pDetector[traceNumber - 1]).Value = Detector.MaximumPeakDetector;
                // With averaging on, the auto flag set above is cleared again, so the maximum-peak
                // detector stays as a manual choice.
                if (pRlcAveragingOnorOff.Value == 1) {
                    ((IBooleanParameter)pAverageState).Value = true;
                    ((IDataObject)pTraceType[traceNumber - 1]).Value = TraceType.Average;
                    // special case...  If we were in this state previous to this set the last detector
                    ((IBooleanParameter)pDetectorAuto[traceNumber - 1]).Value = false;
                }
                else {
                    ((IBooleanParameter)pAverageState).Value = false;
                    ((IDataObject)pTraceType[traceNumber - 1]).Value = TraceType.MaxPeakHold;
                }
            }
            else if (traceMode == 4) {
                // Peak mode.
                ((IBooleanParameter)pDetectorAuto[traceNumber - 1]).Value = true;
                if (traceChar == 'B') {
                    m_State.mathMode = LegacyTraceMathMode.Normal;
                }
                // Code 3 marks the sample detector, which the avg branch matches explicitly.
                pRlcLastTraceTypePar.Value = 3;
                ((IBooleanParameter)pTraceDisplay[traceNumber - 1]).Value = true;
                ((IBooleanParameter)pTraceUpdate[traceNumber - 1]).Value = true;
                ((IDataObject)pDetector[traceNumber - 1]).Value = Detector.SampleDetector;
                // Same averaging override as the pos peak branch, but with the sample detector.
                if (pRlcAveragingOnorOff.Value == 1) {
                    ((IBooleanParameter)pAverageState).Value = true;
                    ((IDataObject)pTraceType[traceNumber - 1]).Value = TraceType.Average;
                    // special case...  If we were in this state previous to this set the last detector
                    ((IBooleanParameter)pDetectorAuto[traceNumber - 1]).Value = false;
                }
                else {
                    ((IBooleanParameter)pAverageState).Value = false;
                    ((IDataObject)pTraceType[traceNumber - 1]).Value = TraceType.PeakHold;
                }
            }
            else if (traceMode == 2) {
                // view mode
                ((IBooleanParameter)pTraceDisplay[traceNumber - 1]).Value = true;
                ((IBooleanParameter)pTraceUpdate[traceNumber - 1]).Value = false;
            }
            else if (traceMode == 3) {
                // blank mode.
                ((IBooleanParameter)pTraceDisplay[traceNumber - 1]).Value = false;
                ((IBooleanParameter)pTraceUpdate[traceNumber - 1]).Value = false;
            }
            else if (traceMode == 5) {
                // avg mode.
                if (((IBooleanParameter)pAverageState).Value == true) {
                    // normal state.
                    pRlcAveragingOnorOff.Value = 1;
                    ((IDataObject)pTraceType[traceNumber - 1]).Value = TraceType.Average;
                    // Chooses the detector for averaging from the last trace type: 0 gives
                    // positive peak, 3 gives sample, and any other code gives maximum peak.
                    if (pRlcLastTraceTypePar.Value == 0) ((IDataObject)pDetector[traceNumber - 1]).Value = Detector.PositivePeakDetector;
                    else if (pRlcLastTraceTypePar.Value == 3) ((IDataObject)pDetector[traceNumber - 1]).Value = Detector.SampleDetector;

                    else ((IDataObject)pDetector[traceNumber - 1]).Value = Detector.MaximumPeakDetector;
                }
                else {
                    // all other states are moved to normal averaging.
                    pRlcAveragingOnorOff.Value = 0;
                    ((IDataObject)pTraceType[traceNumber - 1]).Value = pRlcLastTraceTypePar.Value;
                    // With averaging off, the trace type is set straight from the stored integer
                    // code, and the detector goes back to RLCLastDetector only for code 0.
                    if (pRlcLastTraceTypePar.Value == 0) ((IDataObject)pDetector[traceNumber - 1]).Value = ((IDataObject)pLastDetector).Value;
                    else if (pRlcLastTraceTypePar.Value == 3) ((IDataObject)pDetector[traceNumber - 1]).Value = Detector.SampleDetector;

                    else ((IDataObject)pDetector[traceNumber - 1]).Value = Detector.MaximumPeakDetector;
                }
            }

            // set current detector
            int backwardsController = Int32.Parse(((IDataObject)(IEnumParameter)m_gpsaParms["LegacyEmuMode"]).Value.ToString().Substring(2, 4));
            IEnumParameter currentDetector = m_gpsaParms["RLCCurrentDetector"] as IEnumParameter;
            // At 8565 or lower, the current detector always follows the trace FindTrace returns,
            // used here as a one-based index. Above that, it is refreshed only after an averaging
            // token.
            if (backwardsController <= 8565) {
                ((IDataObject)currentDetector).Value = ((IDataObject)pDetector[FindTrace() - 1]).Value;
            }
            else {
                if (traceMode == 5) {
                    // avg  was changed
                    ((IDataObject)currentDetector).Value = ((IDataObject)pDetector[FindTrace() - 1]).Value;
                }
            }

        }

        #endregion

        #region External Calibration Commands

        /// <summary>
        /// Runs a full calibration and ignores any arguments.
        /// </summary>
        public void adjall(string[] m) {
            m_cdf.ToScpi(":CAL");
        }

        public void adjif(string[] m) {
            // A missing or absent argument leaves both the calibration state and the instrument
            // untouched.
            if ((m == null) || (m.Length < 2)) {
                return;
            }
            String arg = m[1].Trim().ToUpper();
            IBooleanParameter startState = m_gpsaParms["AdjIFState"] as IBooleanParameter;
            switch (arg) {
                case "ON":
                    startState.Value = true;
                    m_cdf.ToScpi(":CAL:AUTO ON");
                    break;

                // CURR and FULL start a full calibration but leave AdjIFState as it was.
                case "CURR":
                case "FULL":
                    // ADJIF doesn't actually changes the state sent to it in the argument.
                    m_cdf.ToScpi(":CAL:ALL");
                    break;

                // Any unrecognised argument is treated like OFF. It clears AdjIFState and switches
                // auto calibration to partial.
                case "OFF":
                default:
                    startState.Value = false;
                    m_cdf.ToScpi(":CAL:AUTO PART");
                    break;
            }
        }

        public void adjif_q(string[] m) {
            IBooleanParameter pCalAutoState = m_gpsaParms["AdjIFState"] as IBooleanParameter;
            // Reports the stored AdjIFState as "1" or "0", not the instrument's own calibration
            // setting.
            m_cdf.ToTransport((pCalAutoState.Value ? "1" : "0"));
        }

        #endregion

        #region Annotation Commands & Variants

        public void annot(string[] m) {
            // While fdspFlag is set, the command is ignored. Otherwise m[1] is passed unchanged to
            // the screen annotation, active-function and menu-bar state commands.
            if (m_State.fdspFlag == false) {
                m_cdf.ToScpi(":DISP:ANN:SCR " + m[1]);
                m_cdf.ToScpi(":DISP:ACT:STAT " + m[1]);
                m_cdf.ToScpi(":DISP:ANN:MBAR " + m[1]);
            }
        }

        public void annot_q(string[] m) {
            int backwardsController = Int32.Parse(((IDataObject)(IEnumParameter)m_gpsaParms["LegacyEmuMode"]).Value.ToString().Substring(2, 4));

            // The older emulation range echoes the instrument reply as it is. The newer range maps
            // "1" to ON and any other reply to OFF.
            if (backwardsController <= 8565) {
                m_cdf.ToTransport(m_cdf.QueryScpi(":DISP:ANN:SCR?"));
            }
            else {
                m_cdf.ToTransport(m_cdf.QueryScpi(":DISP:ANN:SCR?").Equals("1") ? "ON" : "OFF");
            }
        }

        #endregion

        #region Math & Ambient Commands

        public void apb(string[] m) {
            m_cdf.Comment("APB is a single operation command and dosn't effect any other trace math operations");
            // Runs A plus B once through m_mathControls without changing m_State.mathMode.
            m_mathControls.ExecuteAPlusB();
        }

        public void amb(string[] m) {
            m_cdf.Comment("Trace math handled with GPSA engine changes");
            // C2 and C1 select ambient or normal math from the token alone and never read m[1].
            // Other tokens need m[1], and values other than ON/1/OFF/0 leave the mode unchanged.
            if (m[0] == "C2") {
                m_State.mathMode = LegacyTraceMathMode.Ambient;
            }
            else if (m[0] == "C1") {
                m_State.mathMode = LegacyTraceMathMode.Normal;
            }
            else {
                if ((m[1] == "ON") || (m[1] == "1")) {
                    m_State.mathMode = LegacyTraceMathMode.Ambient;
                }
                else if ((m[1] == "OFF") || (m[1] == "0")) {
                    m_State.mathMode = LegacyTraceMathMode.Normal;
                }
            }
        }

        /// <summary>
        /// Turns on ambient trace math without needing an argument.
        /// </summary>
        public void amb_on(string[] m) {
            m_State.mathMode = LegacyTraceMathMode.Ambient;
        }

        public void amb_q(string[] m) {
            m_cdf.Comment("Trace math handled with GPSA engine changes");
            int backwardsController = Int32.Parse(((IDataObject)(IEnumParameter)m_gpsaParms["LegacyEmuMode"]).Value.ToString().Substring(2, 4));
            // Replies 1/0 in the older emulation range and ON/OFF above 8565.
            if (backwardsController <= 8565) {
                if (m_State.mathMode == LegacyTraceMathMode.Ambient) {
                    m_cdf.ToTransport("1");
                }
                else {
                    m_cdf.ToTransport("0");
                }
            }
            else {
                if (m_State.mathMode == LegacyTraceMathMode.Ambient) {
                    m_cdf.ToTransport("ON");
                }
                else {
                    m_cdf.ToTransport("OFF");
                }
            }
        }

        public void ambpl(string[] m) {
            m_cdf.Comment("Trace math handled with GPSA engine changes");
            int backwardsController = Int32.Parse(((IDataObject)(IEnumParameter)m_gpsaParms["LegacyEmuMode"]).Value.ToString().Substring(2, 4));
            // In the older range, an argument is required. Above 8565, a bare command with no
            // argument turns display-line math on.
            if (backwardsController <= 8565) {
                if ((m[1] == "ON") || (m[1] == "1")) {
                    m_State.mathMode = LegacyTraceMathMode.Display;
                }
                else if ((m[1] == "OFF") || (m[1] == "0")) {
                    m_State.mathMode = LegacyTraceMathMode.Normal;
                }
            }
            else {
                if (m.Length > 1) {
                    if ((m[1] == "ON") || (m[1] == "1")) {
                        m_State.mathMode = LegacyTraceMathMode.Display;
                    }
                    else if ((m[1] == "OFF") || (m[1] == "0")) {
                        m_State.mathMode = LegacyTraceMathMode.Normal;
                    }
                }
                else {
                    m_State.mathMode = LegacyTraceMathMode.Display;
                }
            }
        }

        public void ambpl_q(string[] m) {
            m_cdf.Comment("Trace math handled with GPSA engine changes");
            // Always answers 1 or 0, whichever emulation range is set.
            if (m_State.mathMode == LegacyTraceMathMode.Display) {
                m_cdf.ToTransport("1");
            }
            else {
                m_cdf.ToTransport("0");
            }
        }

        // converts a frequency with an optional unit suffix into whole hertz.
        public static string ConvertFreqFromHZ(string freq) {
            // Returns null for empty input, for input that is only a unit, and for any number
            // Double.TryParse rejects, which uses the current culture.
            if (String.IsNullOrWhiteSpace(freq))
                return null;

            freq = freq.ToUpper();
            // A trailing HZ is removed first, and then a lone trailing Z, so "5Z" and "5HZ" both
            // reduce to "5".
            if (freq.EndsWith("HZ"))
                freq = freq.Substring(0, freq.Length - 2);		// trim off Hz
            if (freq.EndsWith("Z"))
                freq = freq.Substring(0, freq.Length - 1);		// trim off just Z

            if (String.IsNullOrWhiteSpace(freq))
                return null;

            double mul = 1.0;		// start with baseline
            // One prefix letter sets the multiplier. For example, "1.5MHZ" becomes "1.5M", then
            // "1.5" with 1E6, and then "1500000".
            if (freq.EndsWith("G")) {
                mul = 1E9;
                freq = freq.Substring(0, freq.Length - 1);
            }
            if (freq.EndsWith("M")) {
                mul = 1E6;
                freq = freq.Substring(0, freq.Length - 1);
            }
            if (freq.EndsWith("K")) {
                mul = 1E3;
                freq = freq.Substring(0, freq.Length - 1);
            }

            double freqNum = 0.0;
            if (!Double.TryParse(freq, out freqNum))
                return null;		// invalid value

            freqNum *= mul;		// mulitply by adjusters...

            // The cast to long drops any fraction of a hertz. For example, "1.5" with no unit
            // returns "1".
            return ((long)freqNum).ToString();
        }

        /// <summary>
        /// Strips an optional dB suffix in any letter case and reformats the number with two
        /// decimals. For example, "-3.5dB" gives "-3.50". It returns null for blank or unparsable
        /// text.
        /// </summary>
        public static string GetAmpWithoutDB(string amp) {
            if (String.IsNullOrWhiteSpace(amp))
                return null;

            amp = amp.ToUpper();
            if (amp.EndsWith("DB"))
                amp = amp.Substring(0, amp.Length - 2);		// strip off DB

            if (String.IsNullOrWhiteSpace(amp))
                return null;

            double ampNum = 0.0;
            if (!Double.TryParse(amp, out ampNum))
                return null;		// invalid value

            return ampNum.ToString("F2");
        }

        // sAmpCor *are* strings. giant string of freq/amp pairs. Convert to Data compatible with the SCPI.
        public static string ConvertAmpCorInput2Data(string sAmpCorInput) {
            if (String.IsNullOrWhiteSpace(sAmpCorInput))
                return null;

            // The split keeps empty entries, so a doubled comma creates a blank field. That field
            // makes the conversion fail and the whole string is rejected.
            string[] rgPoints = sAmpCorInput.Split(new string[] { "," }, StringSplitOptions.None);

            int numPoints = rgPoints.Length;
            // The entries must pair up as frequency then amplitude, so an odd count returns null.
            if ((numPoints % 2) != 0)
                return null;		// need even number of points

            string sData = "";
            // For example, "1MHZ,2DB,2MHZ,-1.5" becomes "1000000,2.00,2000000,-1.50". If any one
            // pair fails, null is returned instead of a partial result.
            for (int i = 0; i < numPoints; i += 2) {
                string sFreq = Router.ConvertFreqFromHZ(rgPoints[i]);
                string sAmp = Router.GetAmpWithoutDB(rgPoints[i + 1]);
                if ((sFreq == null) || (sAmp == null))
                    return null;		// invalid data string...

                if (i == 0) {
                    // first point
                    sData = sFreq;
                    sData = sData + "," + sAmp;
                }
                else {
                    // subsequent points
                    sData = sData + "," + sFreq;
                    sData = sData + "," + sAmp;
                }
            }

            return sData;
        }

        /// <summary>
        /// The name and SCPI ampcordata will be inserted or replace in arrays
        /// </summary>
        /// <param name="name"></param>
        /// <param name="sAmpCor"></param>
        public void ReplaceOrInsertAmpCor(string name, string sAmpCor) {
            // Blank names or data return without touching the list or the file.
            if (String.IsNullOrWhiteSpace(name) || String.IsNullOrWhiteSpace(sAmpCor))
                return;

            name = name.Trim();
            sAmpCor = sAmpCor.Trim();

            int count = m_thisApp._ampCorList.Count;
            bool found = false;
            for (int i = 0; i < count; i++) {
                // The name match ignores case. The entry is replaced in place so the saved order
                // stays the same, and only the first match is replaced.
                if (String.Compare(name, m_thisApp._ampCorList[i].Item1, true) == 0) {
                    m_thisApp._ampCorList.RemoveAt(i);
                    m_thisApp._ampCorList.Insert(i, new Tuple<String, String>(name, sAmpCor));
                    found = true;
                    break;
                }
            }
            // If not found in loop, insert new prog list and new ampcordata on end.
            if (!found) {
                // add a new to the config list
                m_thisApp._ampCorList.Add(new Tuple<String, String>(name, sAmpCor));
            }

            // Every insert or replace rewrites the whole file.
            SaveAmpCor();
        }

        // write the current and the saved ampCor to the AmpCor6x.txt file
        public void SaveAmpCor() {
            // The file lives in an RLC\data folder under the personal folder. The folder is
            // created before the try block, so a failure to create it is not caught.
            string personalFolder = SaveRecallHelper.GetPersonalFolder(System.Environment.SpecialFolderOption.None);
            string fileName = Path.Combine(personalFolder, "RLC\\data");
            if (!Directory.Exists(fileName))
                Directory.CreateDirectory(fileName);
            fileName = Path.Combine(fileName, "AmpCor6x.txt");

            // write the current and saved progname/ampcors
            try {
                StreamWriter ampcorFile = new StreamWriter(fileName);
                // The file is written as pairs of lines: a "CURRENT" marker with the raw current
                // input, and then each saved name followed by its raw data.
                ampcorFile.WriteLine("CURRENT\n" + m_thisApp._sAmpCorInput);
                foreach (Tuple<string, string> tuple in m_thisApp._ampCorList) {
                    ampcorFile.WriteLine(tuple.Item1 + "\n" + tuple.Item2);
                }
                ampcorFile.Flush();
                ampcorFile.Close();
                ampcorFile.Dispose();
            }
            catch (Exception ) { }
        }

        public void ampcorclear(string[] m) {
            // Resets the current correction to a single point of 0 Hz and 0.00 dB. Nothing is sent
            // to the instrument, and the named saved sets are kept.
            m_thisApp._sAmpCor = "0,0.00";
            m_thisApp._sAmpCorInput = "0,0.00";
            SaveAmpCor();
        }

        public void ampcorreset(string[] m) {
            // Clears only the named saved sets. The current correction stays as it was and is
            // still written to the file.
            m_thisApp._ampCorList.Clear();
            SaveAmpCor();
        }

        public void ampcorconfigcount_q(string[] m) {
            // Reports how many named correction sets are saved.
            m_utilities.SendInteger(m_thisApp._ampCorList.Count);
        }

        #endregion

        #region Frequency/Amplitude &c measurement commands

        public void analogout_q(string[] m) {
            IEnumParameter pAnalogOutput = (IEnumParameter)m_gpsaParms["Analog Out"];
            // Replies with the enum value's text form.
            m_cdf.ToTransport(((IDataObject)pAnalogOutput).Value.ToString());
        }

        public void freqs_q(string[] m) {
            IFrequencyParameter pRangeStartFreqUI = m_gpsaParms.SafeGet<IFrequencyParameter>("Start Frequency UI");
            IFrequencyParameter pRangeStartFreq = m_gpsaParms.SafeGet<IFrequencyParameter>("Start Frequency");
            IFrequencyParameter pRangeStopFreqUI = m_gpsaParms.SafeGet<IFrequencyParameter>("Stop Frequency UI");
            IFrequencyParameter pRangeStopFreq = m_gpsaParms.SafeGet<IFrequencyParameter>("Stop Frequency");
            IFrequencyParameter pRangeCenterFreqUI = m_gpsaParms.SafeGet<IFrequencyParameter>("Center Frequency UI");
            IFrequencyParameter pRangeCenterFreq = m_gpsaParms.SafeGet<IFrequencyParameter>("Center Frequency");
            IFrequencyParameter pRangeSpan = m_gpsaParms.SafeGet<IFrequencyParameter>("Span");

            string res;
            // Builds a multi-line diagnostic report of value, default, previous, min and max for
            // the UI and internal start, stop and center frequencies and for the span.
            res = "\nCF UI : Value " + pRangeCenterFreqUI.Value.ToString() + ", Default " + pRangeCenterFreqUI.DefaultValue.ToString() + ", Previous " + pRangeCenterFreqUI.PreviousValue.ToString() + ", Min " + pRangeCenterFreqUI.MinValue.ToString() + ", Max " + pRangeCenterFreqUI.MaxValue.ToString()
                + "\nCF    : Value " + pRangeCenterFreq.Value.ToString() + ", Default " + pRangeCenterFreq.DefaultValue.ToString() + ", Previous " + pRangeCenterFreq.PreviousValue.ToString() + ", Min " + pRangeCenterFreq.MinValue.ToString() + ", Max " + pRangeCenterFreq.MaxValue.ToString()
                + "\nFA UI : Value " + pRangeStartFreqUI.Value.ToString() + ", Default " + pRangeStartFreqUI.DefaultValue.ToString() + ", Previous " + pRangeStartFreqUI.PreviousValue.ToString() + ", Min " + pRangeStartFreqUI.MinValue.ToString() + ", Max " + pRangeStartFreqUI.MaxValue.ToString()
                + "\nFA    : Value " + pRangeStartFreq.Value.ToString() + ", Default " + pRangeStartFreq.DefaultValue.ToString() + ", Previous " + pRangeStartFreq.PreviousValue.ToString() + ", Min " + pRangeStartFreq.MinValue.ToString() + ", Max " + pRangeStartFreq.MaxValue.ToString()
                + "\nFB UI : Value " + pRangeStopFreqUI.Value.ToString() + ", Default " + pRangeStopFreqUI.DefaultValue.ToString() + ", Previous " + pRangeStopFreqUI.PreviousValue.ToString() + ", Min " + pRangeStopFreqUI.MinValue.ToString() + ", Max " + pRangeStopFreqUI.MaxValue.ToString()
                + "\nFB    : Value " + pRangeStopFreq.Value.ToString() + ", Default " + pRangeStopFreq.DefaultValue.ToString() + ", Previous " + pRangeStopFreq.PreviousValue.ToString() + ", Min " + pRangeStopFreq.MinValue.ToString() + ", Max " + pRangeStopFreq.MaxValue.ToString()
                + "\nSP    : Value " + pRangeSpan.Value.ToString() + ", Default " + pRangeSpan.DefaultValue.ToString() + ", Previous " + pRangeSpan.PreviousValue.ToString() + ", Min " + pRangeSpan.MinValue.ToString() + ", Max " + pRangeSpan.MaxValue.ToString();
            m_cdf.ToTransport(res);
        }
        public void ampcor(string[] m) {
            int backwardsController = Int32.Parse(((IDataObject)(IEnumParameter)m_gpsaParms["LegacyEmuMode"]).Value.ToString().Substring(2, 4));
            // Only the older emulation range acts on this command. Above 8565 it is ignored. ON or
            // 1 enables correction, and any other argument disables it.
            if (backwardsController <= 8565) {
                if ((m[1] == "ON") || (m[1] == "1")) {
                    m_thisApp._856xAmpCorState = true;
                    m_cdf.ToScpi(":SENSe:CORRection:CSET:STATe 1");
                    // The stored converted data is re-sent when correction turns on. If there is
                    // none, the instrument keeps whatever data it holds.
                    if (!String.IsNullOrWhiteSpace(m_thisApp._sAmpCor)) {
                        m_cdf.ToScpi(":SENSe:CORRection:CSET:DATA " + m_thisApp._sAmpCor);
                    }
                }
                else {
                    m_thisApp._856xAmpCorState = false;
                    m_cdf.ToScpi(":SENSe:CORRection:CSET:STATe 0");
                }
            }
        }

        public void ampcor_q(string[] m) {
            int backwardsController = Int32.Parse(((IDataObject)(IEnumParameter)m_gpsaParms["LegacyEmuMode"]).Value.ToString().Substring(2, 4));
            if (backwardsController <= 8565) {
                m_utilities.SendInteger(m_cdf.QueryScpi(":SENSe:CORRection:CSET:STATe?"));
            }
            else {
                // Above 8565, the reply is always 0, whatever the instrument state.
                m_utilities.SendInteger(0.0);
            }
        }

        public void ampcordata(string[] m) {
            // Converts the raw user text. If conversion fails, the legacy error flag is raised and
            // the stored raw and converted strings stay unchanged.
            string sData = Router.ConvertAmpCorInput2Data(m[1].Trim());
            if (String.IsNullOrWhiteSpace(sData))
            {
                m_cdf.CurrentLegacyStatusByte.ErrorDetected(false);
                return;
            }

            // Keeps both forms: the raw text is what gets saved and recalled by name, and the
            // converted text is what the instrument receives.
            m_thisApp._sAmpCorInput = m[1].Trim();
            m_thisApp._sAmpCor = sData;

            // Sends the data without changing the correction on/off state.
            m_cdf.ToScpi(":SENSe:CORRection:CSET:DATA " + sData);
            SaveAmpCor();
        }

        public void ampcordata_q(string[] m) {
            m_cdf.ToTransport(m_thisApp._sAmpCor);
        }

        // num points is half the total stored values (freq/amp pairs)
        public void ampcorsize_q(string[] m) {
            // The field count halved gives the number of points. For example,
            // "1000000,2.00,2000000,-1.50" has 4 fields and gives 2. An odd count rounds down.
            string[] ampParms = m_thisApp._sAmpCor.Split(new string[] { "," }, StringSplitOptions.None);
            int numParms = ampParms.Length;
            numParms = numParms / 2;
            m_cdf.ToTransport(numParms.ToString());
        }

        public void ampcorrcl(string[] m) {
            string sName = m[1].Trim();
            int count = m_thisApp._ampCorList.Count;
            bool found = false;
            for (int i = 0; i < count; i++) {
                // The name lookup ignores case, and only the first match is used.
                if (String.Compare(sName, m_thisApp._ampCorList[i].Item1, true) == 0) {
                    found = true;
                    string sAmpCorrInput = m_thisApp._ampCorList[i].Item2;
                    string sAmpCor = Router.ConvertAmpCorInput2Data(sAmpCorrInput);
                    // If a saved entry no longer converts, the current correction falls back to
                    // one point at 0 Hz and 0.00 dB instead of failing.
                    if (sAmpCor == null) {
                        m_thisApp._sAmpCorInput = "0,0.00";
                        m_thisApp._sAmpCor = "0,0.00";
                    }
                    else {
                        m_thisApp._sAmpCorInput = sAmpCorrInput;
                        m_thisApp._sAmpCor = sAmpCor;
                    }
                    SaveAmpCor();
                    break;
                }
            }

            // A recall that finds the name also turns correction on and sends the data. An unknown
            // name only raises the legacy error flag.
            if (found && m_thisApp._sAmpCor != "") {
                m_cdf.ToScpi(":SENSe:CORRection:CSET:STATe 1");
                m_cdf.ToScpi(":SENSe:CORRection:CSET:DATA " + m_thisApp._sAmpCor);
            }
            else {
                m_cdf.CurrentLegacyStatusByte.ErrorDetected(false);
            }
        }

        public void ampcorsave(string[] m) {
            // Nothing can be saved until some correction data has been entered, so an empty
            // current input raises the error flag.
            if (String.IsNullOrWhiteSpace(m_thisApp._sAmpCorInput)) {
                m_cdf.CurrentLegacyStatusByte.ErrorDetected(false);
                return;
            }

            // ok strip out any spaces, but leave any units intact for decimal conversion
            m_thisApp._sAmpCorInput = m_thisApp._sAmpCorInput.Trim();

            string name = m[1].Trim();
            // Saves under the trimmed name from m[1]. A blank name is silently ignored by
            // ReplaceOrInsertAmpCor.
            ReplaceOrInsertAmpCor(name, m_thisApp._sAmpCorInput);
        }

        public void amplen_q(string[] m) {
            string[] ampParms = m_thisApp._sAmpCor.Split(new string[] { "," }, StringSplitOptions.None);
            int numParms = ampParms.Length;
            // Same point count as the size query, derived from the converted data.
            numParms = numParms / 2;						// this returns num points, not num parms
            m_cdf.ToTransport(numParms.ToString());
        }

        #endregion

        #region Attenuation Variants

        public void at_n(string[] m) {
            // Passes the argument to the attenuation command without any conversion.
            m_cdf.ToScpi(":POW:ATT " + m[1]);
        }

        public void at(string[] m) {
            // Only an argument that is wholly a signed whole number takes the step path; text
            // such as 10DB goes to the absolute path.
            Regex pattern = new Regex("^-?\\d+$");
            Match match = pattern.Match(m[1]);

            // A signed integer is applied as that many single steps. For example, "3" sends three
            // UP commands, "-2" sends two DOWN commands and "0" sends nothing. Digit strings
            // beyond Int32 range throw.
            if (match.Success) {
                int decibels = Int32.Parse(m[1]);
                if (decibels > 0) {
                    for (int i = 0; i < decibels; i++) {
                        m_cdf.ToScpi(":POW:ATT UP");
                    }
                }
                else if (decibels < 0) {
                    for (int i = 0; i < Math.Abs(decibels); i++) {
                        m_cdf.ToScpi(":POW:ATT DOWN");
                    }
                }
            }
            else {
                // AUTO and MAN match in any letter case. Any other text goes through r2s as an
                // absolute attenuation value.
                if (m[1].ToUpper() == "AUTO") {
                    m_cdf.ToScpi(":POW:ATT:AUTO ON");
                }
                else if (m[1].ToUpper() == "MAN") {
                    m_cdf.ToScpi(":POW:ATT:AUTO OFF");
                }
                else {
                    m_cdf.ToScpi(":POW:ATT " + r2s(m[1]));
                }
            }
        }

        public void at_q(string[] m) {
            // Replies with the instrument's attenuation through SendInteger.
            m_utilities.SendInteger(m_cdf.QueryScpi(":POW:ATT?"));
        }

        #endregion


        public void aunits(string[] m) {
            String unit = m[1].ToUpper();

            // MAN returns before touching aunitsAuto, so it leaves both the auto flag and the unit
            // as they were.
            if (unit == "MAN") {
                m_cdf.Comment("MAN does not change instrument state.");
                return;
            }

            if (unit == "AUTO") {
                m_State.aunitsAuto = true;
                m_cdf.Comment("AUTO is DBM for log scale, Volts for linear scale");
                // Auto units depend on the current Y-axis scale: volts for LIN, and dBm for any
                // other reply.
                if (m_cdf.QueryScpi(":DISP:WIND:TRAC:Y:SPAC?") == "LIN") {
                    unit = "V";
                }
                else {
                    unit = "DBM";
                }

            }
            else {
                // Any explicit unit clears auto mode. The unit is then passed through r2s.
                m_State.aunitsAuto = false;
            }
            m_cdf.ToScpi(":UNIT:POW " + r2s(unit));
        }

        public void aunits_q(string[] m) {
            // Replies with the instrument's current power unit.
            m_cdf.ToTransport(m_cdf.QueryScpi(":UNIT:POW?"));
        }

        public void autocpl(string[] m) {
            // Couples all functions, sets a fixed resolution-bandwidth ratio through rbr_set and
            // clears the display line.
            m_cdf.ToScpi(":COUPLE ALL");
            rbr_set(0.011);
            m_cdf.ToScpi(":DISP:WIND:TRAC:Y:DLIN 0");
            // The unit is re-derived from the scale only when auto units were off. If they were
            // already on, no unit command is sent.
            if (m_State.aunitsAuto == false) {
                m_State.aunitsAuto = true;
                if (m_cdf.QueryScpi(":DISP:WIND:TRAC:Y:SPAC?") == "LIN") {
                    m_cdf.ToScpi(":UNIT:POW V");
                }
                else {
                    m_cdf.ToScpi(":UNIT:POW DBM");
                }
            }
        }

        public void axb(string[] m) {
            // Swaps traces A and B through m_mathControls.
            m_mathControls.SwapAB();
        }

        public void blankTrace(string[] m) {
            String traceChar = "A";
            // This is used by the phoenix blank traces commands.
            // It is useful because the second character of the trace name is a number, not a character.
            // Hence, this routine returns just a trace name that can be turned to a number.
            string sTraceCharToUse = m[1].ToUpper();
            // TRA, TRB and TRC in any letter case pick the trace. Any other argument falls back to
            // trace A.
            if (sTraceCharToUse == "TRA") {
                traceChar = "A";
            }
            else if (sTraceCharToUse == "TRB") {
                traceChar = "B";
            }
            else if (sTraceCharToUse == "TRC") {
                traceChar = "C";
            }

            // Mode digit 4 becomes 3 after rebasing in AbTraceStatus, which turns off both display
            // and update for the chosen trace.
            AbTraceStatus(new String[] { (traceChar+"4")} );
        }

        public void bml(string[] m) {
            m_cdf.Comment("BML is a single operation command and dosn't effect any other trace math operations");
            // Runs B minus the display line once through m_mathControls, without changing
            // m_State.mathMode.
            m_mathControls.ExecuteBMinusDisplayLine();
        }
    }
}
