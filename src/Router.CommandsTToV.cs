/*
 * Carries out the legacy remote commands from TRA through VTL by turning each into SCPI strings,
 * parameter writes, trace loads or replies. Trace loads follow one path. ASCII words
 * (ExtractTraceAsciiData) or a binary byte block (ProcessBinaryTrace) become a ":TRACe TRACE<n>,"
 * text command. LoadTrace then passes that command to GetTraceListValue, which parses it into a
 * 601-point list for the user trace group. Trace queries read a trace, may clamp it to a
 * threshold, convert it from dBm to the Y axis unit and hand it to processTraceQuery, which
 * formats it by the stored trace format. Many handlers take four characters from index 2 of the
 * LegacyEmuMode enumeration name as an integer and branch on whether it is at most 8565.
 */
namespace Agilent.SA.Rlbc
{
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

using Agilent.SA.Measurements;
using Agilent.SA.GPSA;
using Agilent.SA.Types;
using Agilent.SA.Application.Catalogs;
using Agilent.SA.Application.Services.ServiceCatalog;
using Agilent.SA.Application.Services.ResourceCatalog;
using Agilent.SA.Instrument.Shared;
using Agilent.SA.GpsaGui;
using Agilent.SA.GpsaGui.Presentation;
using Keysight.SA.Data;
using Agilent.SA.InstInterfaces;
using Keysight.Ccl.Api;
using Keysight.Ccl.Api.UI;
using Keysight.Ccl.Api.UI.Scpi;
using Keysight.Ccl.Api.UnitConversions;

/// <summary>
/// Hardware class "router"
/// 
/// This class manages the list of incoming Hardware Commands and figures out what method to call.
/// </summary>
public partial class Router
{
    #region Trace Utilities

        /// <summary>
        /// Turns the ASCII values of a trace command into a comma-joined list of numbers and
        /// returns it with the count of comma-separated fields. m[0] is trimmed and upper-cased,
        /// and its first three characters are dropped before splitting. Returns null, after posting
        /// an error, when there is no argument, nothing follows those characters, or any field is
        /// blank.
        /// </summary>
        private Tuple<string, int> ExtractTraceAsciiData(string[] m, string traceName)
        {
            if (m == null || m.Length < 1)
            {
                m_message.PostErrorMsg(ScpiStatusNumber.ParameterError, "Invalid parameter for " + traceName);
                return null;
            }

            string str = m[0].Trim().ToUpper().Substring(3);
            
            if(str == null || str.Trim().Length < 1)
            {
                m_message.PostErrorMsg(ScpiStatusNumber.ParameterError, "Invalid parameter for " + traceName);
                return null;
            }

            // This count is the raw field count, so it includes fields later skipped for a parse
            // error in INT32 format. Example: "TRB 1,X,3" gives cnt 3 but only two values in the
            // string.
            string[] ws = str.Trim().Split(new char[]{','});
            int cnt = ws.Length;
            StringBuilder sb = new StringBuilder();

            // Impedance and the Y axis unit are read once per call. The impedance feeds every
            // dBm/volt conversion below, and the unit decides the output scale of ASCII values.
            double imp = m_gpsaMeas.DataDictionary.SafeGet<IImpedanceParameter>("Impedance").Value;
            AntennaAmplitudeUnit antUnit = m_gpsaMeas.DataDictionary.SafeGet<IAmplitudeUnitParameter>("Y Axis Unit").Value;

            for (int i = 0; i < cnt; i++)
            {
                string wt = ws[i];

                if (wt == null || wt.Trim().Length < 1)
                {
                    m_message.PostErrorMsg(ScpiStatusNumber.ParameterError, "Invalid parameter for " + traceName);
                    return null;
                }

                wt = wt.Trim();

                // The format comes from m_State, so the same words are read as integers or as
                // unit-tagged reals depending on the last format setting.
                switch (m_State.traceFormat)
                {
                    case LegacyTraceFormat.INT32:
                        int inputInt16 = 0;
                        // A field that fails to parse posts an error and is skipped, so the output
                        // holds fewer values than cnt.
                        if (!int.TryParse(wt, out inputInt16))
                        {
                            m_message.PostErrorMsg(ScpiStatusNumber.ParameterError, "Invalid parameter for " + traceName + " : " + wt);
                            continue;
                        }
                        else
                        {
                            // Integer display units are mapped back to a trace value by the
                            // display controls, the inverse of the YValToDisplayUnits call used by
                            // the INT32 query.
                            double d = m_displayControls.YDisplayUnitsToVal(inputInt16);
                            // The first value is appended bare and later ones with a leading
                            // comma, giving "a,b,c" with no trailing separator.
                            sb = (sb.Length < 1) ? sb.Append(d.ToString()) : sb.Append("," + d.ToString());
                        }
                        break;
                    case LegacyTraceFormat.ASCII:
                        bool isAmpUnit = false;
                        double iv = 0;

                        // Suffixes are tried in the order of _saUnit and the first one the word
                        // ends with wins. That order decides which suffix is stripped from a word
                        // ending in more than one of them.
                        foreach (string unit in _saUnit)
                        {
                            if (wt.EndsWith(unit))
                            {
                                // Example: "-20DBM" with suffix "DBM" leaves "-20" to parse.
                                string s = wt.Substring(0, wt.Length - unit.Length);
                                if (!double.TryParse(s, out iv))
                                {
                                    m_message.PostErrorMsg(ScpiStatusNumber.ParameterError, "Invalid parameter for " + traceName + " : " + wt);
                                    break;
                                }
                                isAmpUnit = true;
                                // Each listed suffix is first brought to volts RMS at the
                                // measurement impedance; a V value is already in volts.
                                switch (unit)
                                {
                                    case "DBM":
                                    case "DM":
                                        iv = iv.DbmToVrms(imp);
                                        break;
                                    case "DBMV":
                                        iv = (iv.DbmvToDbm(imp)).DbmToVrms(imp);
                                        break;
                                    case "DBUV":
                                        iv = (iv.DbuvToDbm(imp)).DbmToVrms(imp);
                                        break;
                                    case "W":
                                        iv = (iv.WattToDbm()).DbmToVrms(imp);
                                        break;
                                    case "V": // no conversion needed.
                                        break;
                                }

                                // The volts value is then converted to the Y axis unit; for a unit
                                // not listed here it stays in volts.
                                switch (antUnit)
                                {
                                    case AntennaAmplitudeUnit.Watt:
                                        iv = (iv.VrmsToDbm(imp)).DbmToWatt();
                                        break;
                                    case AntennaAmplitudeUnit.dBm:
                                        iv = iv.VrmsToDbm(imp);
                                        break;
                                    case AntennaAmplitudeUnit.dBmv:
                                        iv = (iv.VrmsToDbm(imp)).DbmToDbmv(imp);
                                        break;
                                    case AntennaAmplitudeUnit.dBuV:
                                        iv = (iv.VrmsToDbm(imp)).DbmToDbuv(imp);
                                        break;
                                }

                                // Leaves the suffix loop after the first matching suffix, whether
                                // or not its number parsed.
                                break;
                            }
                        }
                        // Words with no known suffix are read as plain numbers. The value in iv is
                        // appended next whether or not an error was posted for it.
                        if (!isAmpUnit && !double.TryParse(wt, out iv))
                        {
                            m_message.PostErrorMsg(ScpiStatusNumber.ParameterError, "Invalid parameter for " + traceName + " : " + wt);
                        }

                        sb = (sb.Length < 1) ? sb.Append(iv.ToString()) : sb.Append("," + iv.ToString());
                        break;
                    // Formats other than INT32 and ASCII post one error per field and add nothing
                    // to the list.
                    default:
                        m_message.PostErrorMsg(ScpiStatusNumber.ParameterError, "Invalid data format : " + m_State.traceFormat.ToString());

                        break;
                }
            }

            // Item2 is the field count, not the number of values appended.
            return new Tuple<string, int>(sb.ToString(), cnt);
        }

        /// <summary>
        /// Loads trace A from a binary A block. The bytes come from m_cdf.BAInput, not from m, and
        /// the block's first word is skipped. A null result posts a second error on top of the one
        /// ProcessBinaryTrace posted.
        /// </summary>
        public void tra_n_ablock(string[] m)
        {
            Tuple<string, int> inputs = ProcessBinaryTrace(m, "TRA", "1", "A");
            if(inputs == null)
            {
                m_message.PostErrorMsg(ScpiStatusNumber.ParameterError, "Invalid parameter for TRA");
                return;
            }

            LoadTrace("TRA", inputs.Item1);
        }

        public void tra_n_iblock(string[] m)
        {
            Tuple<string, int> inputs = ProcessBinaryTrace(m, "TRA", "1");
            if (inputs == null)
            {
                m_message.PostErrorMsg(ScpiStatusNumber.ParameterError, "Invalid parameter for TRA");
                return;
            }

            LoadTrace("TRA", inputs.Item1);
        }

        /// <summary>
        /// Parses a ":TRACe TRACE&lt;n&gt;," text command into a trace target and a point list and
        /// hands both to the user trace group. A null parse posts an error and loads nothing.
        /// </summary>
        private void LoadTrace(string traceName, string sTrace)
        {
            Tuple<WhichTrace, ListValue> data = GetTraceListValue(sTrace);

            if (data == null)
            {
                m_message.PostErrorMsg(ScpiStatusNumber.ParameterError, "Invalid parameter for " + traceName);
                return;
            }

            m_gpsaMeas.UserTraceGroupInstrance.DoLoadTrace(data.Item1, data.Item2);
        }

        /// <summary>
        /// Parses a trace text command into its target trace and exactly 601 values. A leading
        /// colon is added when missing. The first 14 characters must read ":TRACe TRACE1," for the
        /// data trace, and any other header selects the memory trace. Returns null when the string
        /// is blank, shorter than 14 characters, or has nothing after the header.
        /// </summary>
        private Tuple<WhichTrace, ListValue> GetTraceListValue(string sCmd)
        {
            if (string.IsNullOrWhiteSpace(sCmd))
            {
                return null;
            }

            sCmd = sCmd.Trim();

            if (!sCmd.StartsWith(":"))
                sCmd = ":" + sCmd;

            // 14 is the length of ":TRACe TRACE1,", the header the following Substring calls
            // expect.
            if (sCmd.Length < 14)
            {
                return null;
            }

            string head = sCmd.Substring(0, 14);
            bool isTraA = head == ":TRACe TRACE1,";
            string trace = sCmd.Substring(14);
            if (string.IsNullOrWhiteSpace(trace))
            {
                return null;
            }

            sCmd = sCmd.Trim();

            // Empty entries are dropped, so a ",," pair does not count as a point.
            string[] ws = trace.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            int cnt = ws.Length;

            double[] dt = new double[601];
            // Any count other than 601 only posts an advisory; the data is still loaded after
            // truncation or padding below.
            if (cnt != 601)
            {
                m_message.PostAdvisoryMsg("The length of the controller data is " + cnt.ToString() + ".");
            }

            // Above 601 only the first 601 fields are read. A field that fails to parse becomes
            // -100 and posts a GUI-only error naming its index.
            if (cnt >= 601)
            {
                for (int i = 0; i < 601; i++)
                {
                    if (!double.TryParse(ws[i], out dt[i]))
                    {
                        m_message.PostErrorMsgGuiOnly(ScpiStatusNumber.ParameterError, "Invalid parameter for " + (isTraA ? "TRA" : "TRB") + " : index is " + i.ToString());
                        dt[i] = -100d;
                    }
                }
            }
            else
            {
                // With fewer than 601 fields each is parsed the same way, then indices cnt to 600
                // are padded with -100. Example: 400 fields leave 201 padded points.
                for (int i = 0; i < cnt; i++)
                {
                    if (!double.TryParse(ws[i], out dt[i]))
                    {
                        m_message.PostErrorMsgGuiOnly(ScpiStatusNumber.ParameterError, "Invalid parameter for " + (isTraA ? "TRA" : "TRB") + " : index is " + i.ToString());
                        dt[i] = -100d;
                    }
                }
                //fill with the smallest
                for (int i = cnt; i < 601; i++)
                {
                    dt[i] = -100d;
                }
            }
            // TRACE1 data goes to WhichTrace.Data; any other header, including TRACE2 from the TRB
            // handlers, goes to WhichTrace.Memory.
            if (isTraA)
            {
                return new Tuple<WhichTrace, ListValue>(WhichTrace.Data, new ListValue(dt));
            }
            return new Tuple<WhichTrace, ListValue>(WhichTrace.Memory, new ListValue(dt));
        }

        /// <summary>
        /// Builds a ":TRACe TRACE&lt;traceIndex&gt;," text command from the binary block in
        /// m_cdf.BAInput; m is not read. Each point is a big-endian 16-bit word converted from
        /// display units to a trace value and written in "E" notation. The result is padded or
        /// truncated to 601 points like GetTraceListValue. Item2 is the word count numPts, which
        /// includes the skipped A-block word.
        /// </summary>
        private Tuple<string, int> ProcessBinaryTrace(string[] m, string traceName, string traceIndex, string blockName="")
        {
            // An empty block fails for both block kinds; an A block also needs at least two bytes,
            // enough for the one word it skips.
            if (m_cdf.BAInput == null || m_cdf.BAInput.Length < 1)
            {
                m_message.PostErrorMsg(ScpiStatusNumber.ParameterError, "Empty trace data for " + traceName);
                return null;
            }

            if(blockName == "A" && m_cdf.BAInput.Length < 2)
            {
                m_message.PostErrorMsg(ScpiStatusNumber.ParameterError, "Invalid trace data for " + traceName);
                return null;
            }

            int numPts = 0;
            // An odd byte count drops its last byte, which the layout comment describes as a
            // trailing block byte or CR. Example: 1203 bytes give 601 words, as do 1202.
            if (m_cdf.BAInput.Length % 2 == 0)
            {
                // #NA	a 0	B1	1	B2	W(x) MSB	W(x)	W(x+1) MSB	W(x +1)	…	Last byte of trace data	Last byte of block/CR
                numPts = m_cdf.BAInput.Length/2;
            }
            else
            {
                //#IB	B1	B2	W(x) MSB	W(x)	W(x+1) MSB	W(x +1)	…	Last byte of trace data	Last byte of block/CR
                numPts = (m_cdf.BAInput.Length - 1 )/2;
            }

            int skiplen = 0;
            // In an A block the first word is not trace data and is skipped, so point data starts
            // at byte 2.
            if(blockName == "A")
            {
                skiplen = 1;
            }

            StringBuilder sb = new StringBuilder();

            // realPts counts only data words. Example: a 1204-byte A block gives numPts 602 and
            // realPts 601.
            int realPts = numPts - skiplen;

            if (realPts != 601)
            {
                m_message.PostAdvisoryMsg("The length of the controller data is " + realPts.ToString() + ".");
            }

            // With 601 or more data words, only words skiplen through 600+skiplen are read and any
            // extra words are ignored.
            if (realPts >= 601)
            {
                for (int t = skiplen; t < (601 + skiplen); t++)
                {
                    // Big-endian word example: bytes 0x01 and 0x2C give (1 << 8) + 44 = 300, which
                    // is then mapped from display units.
                    int rawValue = (this.m_cdf.BAInput[2 * t] << 8) + this.m_cdf.BAInput[2 * t + 1];

                    // Convert to display units
                    double dblTrace = m_displayControls.YDisplayUnitsToVal(rawValue);

                    if (sb.Length < 1)
                    {
                        sb.Append(dblTrace.ToString("E"));
                    }
                    else
                    {
                        sb.Append("," + dblTrace.ToString("E"));
                    }
                }
            }
            else
            {
                // With fewer words, all are converted and then 601 - realPts copies of -100.0 are
                // appended, keeping the command at 601 values.
                for (int t = skiplen; t < numPts; t++)
                {
                    int rawValue = (this.m_cdf.BAInput[2 * t] << 8) + this.m_cdf.BAInput[2 * t + 1];

                    // Convert to display units
                    double dblTrace = m_displayControls.YDisplayUnitsToVal(rawValue);

                    if (sb.Length < 1)
                    {
                        sb.Append(dblTrace.ToString("E"));
                    }
                    else
                    {
                        sb.Append("," + dblTrace.ToString("E"));
                    }
                }

                int dist = 601 - realPts;
                
                for (int i = 0; i < dist; i++)
                {
                    sb.Append(",-100.0");
                }
            }

            //:TRACe<Trace number> <block>
            string trmCmd = ":TRACe TRACE" + traceIndex + "," + sb.ToString();

            // The command carries the header GetTraceListValue checks, so traceIndex "1" loads the
            // data trace and "2" the memory trace.
            return new Tuple<string, int>(trmCmd, numPts);
        }
 
    

        /// <summary>
        /// TRA? replies with trace A using commas as separators.
        /// </summary>
        public void tra_q(string[] m)
        {
            DoTaTraQ(m, false);
        }
    #endregion

       /// <summary>
       /// TB? replies with trace B and asks for CR LF separators, which processTraceQuery honours
       /// only when the mode value is above 8565.
       /// </summary>
       public void tb_q(string[] m)
        {
            DoTbTrbQ(m, true);
        }

        /// <summary>
        /// Loads ASCII values into trace B by prefixing the converted list with the TRACE2 header,
        /// which GetTraceListValue routes to the memory trace.
        /// </summary>
        public void trb_n(string[] m)
        {
            Tuple<string,int> inputs = ExtractTraceAsciiData(m, "TRB");
            if(inputs == null)
            {
                m_message.PostErrorMsg(ScpiStatusNumber.ParameterError, "Invalid parameter for TRB");
                return;
            }

            LoadTrace("TRB", ":TRACe TRACE2," + inputs.Item1);
        }

        /// <summary>
        /// Binary A block for trace B; works like tra_n_ablock with header index 2.
        /// </summary>
        public void trb_n_ablock(string[] m)
        {
            Tuple<string, int> inputs = ProcessBinaryTrace(m, "TRB", "2", "A");
            if(inputs == null)
            {
                m_message.PostErrorMsg(ScpiStatusNumber.ParameterError, "Invalid parameter for TRB");
                return;
            }

            LoadTrace("TRB", inputs.Item1);
        }

        public void trb_n_iblock(string[] m)
        {
            Tuple<string, int> inputs = ProcessBinaryTrace(m, "TRB", "2");
            if (inputs == null)
            {
                m_message.PostErrorMsg(ScpiStatusNumber.ParameterError, "Invalid parameter for TRB");
                return;
            }

            LoadTrace("TRB", inputs.Item1);
        }

        /// <summary>
        /// TRB? replies with trace B using commas.
        /// </summary>
        public void trb_q(string[] m)
        {
            DoTbTrbQ(m, false);
        }


        /// <summary>
        /// Reads trace A, may clamp it, converts it to the Y axis unit and sends it. The array is
        /// sized from the "Sweep Points" parameter, and the count GetTraceData returns is passed on
        /// as the reply's point count.
        /// </summary>
        private void DoTaTraQ(string[] m, bool bCrLf)
        {//:TRACe:DATA? <Trace name>
            int numTracePts = m_gpsaParms["Sweep Points"].AsInteger().Value;
            double[] trace = new double[numTracePts];
            int trapts = m_traceControls.GetTraceData(LegacyTraceMapping.TRA, trace);

            // The mode number is four characters from index 2 of the LegacyEmuMode enumeration
            // name, parsed as an integer. It is compared against 8565 here and in the other
            // handlers.
            int mode = Int32.Parse(m_gpsaParms["LegacyEmuMode"].AsEnumeration().Value.ToString().Substring(2, 4));

            if (mode <= 8565)
            {
                // In modes up to 8565, with thresholdOn856x set and RLCThState true, points below
                // thValue are raised to thValue. Example: with thValue -80, a point at -95 is sent
                // as -80 and one at -60 is unchanged. Clamping happens before the dBm conversion
                // below.
                if (this.m_State.thresholdOn856x == true)
                {
                    for (int i = 0; i < trace.Length; i++)
                    {
                        if (trace[i] < this.m_State.thValue && RLCThState == true)
                        {
                            trace[i] = this.m_State.thValue;
                        }
                    }
                }

                processTraceQuery(trapts, transformTraceYAxisUnits(trace), 1, bCrLf);
                
                return;
            }
            
            // Above mode 8565 the trace is sent without clamping.
            processTraceQuery(trapts, transformTraceYAxisUnits(trace), 1, bCrLf);
            
        }

        /// <summary>
        /// Same as DoTaTraQ for trace B. The array is sized from m_instrument.SweepPoints, and the
        /// trace number passed on is 1 in modes up to 8565 and 2 above.
        /// </summary>
        private void DoTbTrbQ(string[] m, bool bCrLf)
        {//:TRACe:DATA? <Trace name>
            double[] trace = new double[m_instrument.SweepPoints];
            
            int trbpts = m_traceControls.GetTraceData(LegacyTraceMapping.TRB, trace);

            int mode = Int32.Parse(m_gpsaParms["LegacyEmuMode"].AsEnumeration().Value.ToString().Substring(2, 4));

            if (mode <= 8565)
            {
                if (this.m_State.thresholdOn856x == true)
                {
                    for (int i = 0; i < trace.Length; i++)
                    {
                        if (trace[i] < this.m_State.thValue && RLCThState == true)
                        {
                            trace[i] = this.m_State.thValue;
                        }
                    }
                }
                processTraceQuery(trbpts, transformTraceYAxisUnits(trace), 1, bCrLf);
                return;
            }

            processTraceQuery(trbpts, transformTraceYAxisUnits(trace), 2, bCrLf);
        }



        #region Trace

        /// <summary>
        /// TRC? sends trace C with no threshold clamp and comma separators.
        /// </summary>
        public void trc_q(string[] m)
        {//:TRACe:DATA? <Trace name>
            double[] dblTraceC = new double[m_instrument.SweepPoints];
            int trcpts = m_traceControls.GetTraceData(LegacyTraceMapping.TRC, dblTraceC);
        
            processTraceQuery(trcpts, transformTraceYAxisUnits(dblTraceC), 2);
        }

        #endregion
        /// <summary>
        /// Converts a dBm trace to the current Y axis unit. On a dBm axis the input array itself is
        /// returned, so callers cannot rely on a separate copy. Otherwise a new array of the same
        /// length is filled by YAxisConversion using the impedance parameter.
        /// </summary>
        private double[] transformTraceYAxisUnits(double[] traceIn)
        {
            AntennaAmplitudeUnit antUnit = m_gpsaParms.SafeGet<IAmplitudeUnitParameter>("Y Axis Unit").Value;
            if (antUnit == AntennaAmplitudeUnit.dBm)
            {
                return traceIn;
            }
            double[] dbs = new double[traceIn.Length];

            YAxisConversion.ConvertFromDbm(traceIn, ref dbs, antUnit, m_gpsaParms.SafeGet<IImpedanceParameter>("Impedance"));

            return dbs;
        }

        /// <summary>
        /// Converted: YES!
        /// Converted: YES!
        /// TRIGPOL
        /// </summary>
        public void trigpol(string[] m)
        {//:TRIGger:SLOPe NEGative|POSitive
            // The slope word m[1] is passed to SCPI as given, with no check.
            m_cdf.ToScpi(":TRIG:SLOPE " + m[1]);
        }
        /// <summary>
        /// Converted: YES!
        /// Converted: YES!
        /// TRIGPOL?
        /// </summary>
        public void trigpol_q(string[] m)
        {//:TRIGger:SLOPe?
            // The SCPI reply is relayed unchanged.
            m_cdf.ToTransport(m_cdf.QueryScpi(":TRIG:SLOPE?"));
        }


        /// <summary>
        /// TS
        /// </summary>
        public void ts(string[] m)
        {
            // Above mode 8565 the measurement is aborted before the sweep; at or below it the
            // sweep is taken with no abort.
            int mode = Int32.Parse(m_gpsaParms["LegacyEmuMode"].AsEnumeration().Value.ToString().Substring(2, 4));

            if (mode > 8565)
            {
                m_gpsaMeas.Abort();
            }

            m_cdf.TakeBlockingSweep();
            // Hold-off is released only after TakeBlockingSweep returns.
            m_cdf.ReleaseHoldOff();
        }

        /// <summary>
        /// Utility to process Trace Q request for all Trace formats
        /// </summary>
        /// <param name="tracePts"></param>
        /// <param name="traceData"></param>
        private void processTraceQuery(int tracePts, double[] traceData, int traceNum)
        {
            // Overload that always uses comma separators.
            processTraceQuery(tracePts, traceData, traceNum, false);
        }

        /// <summary>
        /// Utility to process Trace Q request for all Trace formats
        /// </summary>
        /// <param name="tracePts"></param>
        /// <param name="traceData"></param>
        private void processTraceQuery(int tracePts, double[] traceData, int traceNum, bool bCrLf)
        {
            byte[] block;
            StringBuilder str;
            // Sends traceData in the format stored in m_State.traceFormat. tracePts is used only
            // for the INT16 length header, and formats not handled below send nothing.
            int mode = Int32.Parse(m_gpsaParms["LegacyEmuMode"].AsEnumeration().Value.ToString().Substring(2, 4));
            //DOUBLE64 - some languages require a CRLF mode
            string sep = ",";
            // CR LF replaces the comma only when the mode is above 8565 and the caller asked for
            // it. Separators matter only for the INT32 and ASCII text formats.
            if ((mode > 8565) && (bCrLf == true))
            {
                sep = "\r\n";
            }

            switch (m_State.traceFormat)
            {
                case (LegacyTraceFormat.INT16):  //INT16 - always device-specific since this is a Cardinal thing
                    #region INT16
                    // The INT16 header is "#A" plus a 2-byte big-endian byte count at two bytes
                    // per point. Example: 601 points give 1202, sent as 0x04 0xB2.
                    int blockLen = 2 * tracePts;
                    byte[] numChars = Encoding.ASCII.GetBytes("#A");
                    block = new byte[numChars.Length + 2];
                    Array.Copy(numChars, block, numChars.Length);

                    block[numChars.Length] = (byte)(blockLen >> 8 & 0xFF);
                    block[numChars.Length + 1] = (byte)(blockLen & 0xFF);

                    printBinaryTraceData(block, traceData);
                    break; 
                    #endregion
                case (LegacyTraceFormat.DOUBLE64):
                    #region DOUBLE64
                    // DOUBLE64 sends the "#I" prefix with no length; REAL64 below sends the data
                    // with no prefix at all.
                    numChars = Encoding.ASCII.GetBytes("#I");
                    printBinaryTraceData(numChars, traceData);
                    break; 
                    #endregion

                case (LegacyTraceFormat.REAL64):
                    #region Double64
                    printBinaryTraceData(traceData);
                    break;
                    #endregion

                case (LegacyTraceFormat.INT32):  //INT32
                    #region INT32
                    // INT32 is text: each value is converted to integer display units and followed
                    // by the separator, then the last separator is trimmed.
                    str = new StringBuilder();
                    foreach (double d in traceData)
                    {
                        int val = m_displayControls.YValToDisplayUnits(d);

                        str.Append(val);
                        str.Append(sep);
                    }

                    // Removes exactly one trailing separator, one or two characters long.
                    str.Remove(str.Length - sep.Length, sep.Length);

                    m_cdf.ToTransport(str.ToString());
                    break; 
                    #endregion

                case (LegacyTraceFormat.ASCII):  //ASCII
                    #region ASCII
                    // A Log Y scale formats each point with FormatThreeGeneric; any other scale
                    // uses FormatdBm.
                    IEnumParameter yScaleType = m_gpsaParms["Y Scale Type"] as IEnumParameter;
                    str = new StringBuilder();
                    if ((ScaleType)((IDataObject)yScaleType).Value == ScaleType.Log)
                    {
                        for (int i = 0; i < traceData.Length; i++)
                        {
                            str.Append(m_utilities.FormatThreeGeneric(traceData[i]));
                            str.Append(sep);
                        }
                    }
                    else
                    {
                        for (int i = 0; i < traceData.Length; i++)
                        {
                            str.Append(m_utilities.FormatdBm(traceData[i]));
                            str.Append(sep);
                        }
                    }
                    // Trims the final separator before the reply is sent.
                    str.Remove(str.Length - sep.Length, sep.Length);
                    m_cdf.ToTransport(str.ToString());
                    break; 
                    #endregion

            }
        }

        /// <summary>
        /// Converted:  YES!
        /// Converted:  YES!
        /// TRDSP
        /// TRDSP
        /// Command maintained solely for backward compatiblity with 8560 routines
        /// </summary>
        public void trdsp(string[] m) //set trace dipslay on off tracenum
        {
            // m[1] names the trace and m[2] the state. TRA, TRB and TRC map to SCPI traces 1, 2
            // and 3. An unknown trace, or a state other than ON, 1, OFF or 0, sends nothing.
            string whichTraceCaps = m[1].ToUpper();
            string whichDispStatusMode = m[2].ToUpper();

            if (whichDispStatusMode.Equals("ON") || whichDispStatusMode.Equals("1"))
            {

                if (whichTraceCaps.Equals("TRC"))
                {//:TRACe<Trace number>:DISPlay
                    m_cdf.ToScpi(":TRAC3:DISP ON");
                }
                else if (whichTraceCaps.Equals("TRB"))
                {
                    m_cdf.ToScpi(":TRAC2:DISP ON");
                }
                else if (whichTraceCaps.Equals("TRA"))
                {
                    m_cdf.ToScpi(":TRAC1:DISP ON");
                }
            }
            else if (whichDispStatusMode.Equals("OFF") || whichDispStatusMode.Equals("0"))
            {

                if (whichTraceCaps.Equals("TRC"))
                {//:TRACe<Trace number>:DISPlay
                    m_cdf.ToScpi(":TRAC3:DISP OFF");
                }
                else if (whichTraceCaps.Equals("TRB"))
                {
                    m_cdf.ToScpi(":TRAC2:DISP OFF");
                }
                else if (whichTraceCaps.Equals("TRA"))
                {
                    m_cdf.ToScpi(":TRAC1:DISP OFF");
                }
            }
        }

        /// <summary>
        /// Converted:  YES!
        /// Converted:  YES!
        /// TRDSP?
        /// TRDSP?
        /// </summary>
        public void trdsp_q(string[] m)
        {//trdsp commands only for backward compatibility
            // Answers ON only when the SCPI reply is exactly "1" and OFF otherwise; an unknown
            // trace name sends no reply.
            string whichTraceCaps = m[1].ToUpper();

            if (whichTraceCaps.Equals("TRC"))
            {//:TRACe<Trace number>:DISPlay?
                m_cdf.ToTransport((m_cdf.QueryScpi(":TRACe3:DISPlay?") == "1") ? "ON" : "OFF");
                return;
            }

            if (whichTraceCaps.Equals("TRB"))
            {
                m_cdf.ToTransport((m_cdf.QueryScpi(":TRACe2:DISPlay?") == "1") ? "ON" : "OFF");
                return;
            }

            if (whichTraceCaps.Equals("TRA"))
            {
                m_cdf.ToTransport((m_cdf.QueryScpi(":TRACe1:DISPlay?") == "1") ? "ON" : "OFF");
                return;
            }
        }

        /// <summary>
        /// Access to the individual trace status registers.
        /// </summary>
        /// <remarks>
        /// Converted: YES!
        /// Converted: YES!
        /// TRSTAT?
        /// </remarks>
        public void trstat_q(string[] m)
        {//trstat? ALL only
            // Polls the three traces in turn with i[0] as the loop counter, using three SCPI
            // queries per trace for display, update and type.
            int[] i = new int[3];
            bool[] disp = { false, false, false };
            bool[] upd = { false, false, false };
            string[] type = { "", "", "" };
            string[] stat = { "", "", "" };


            for (i[0] = 0; i[0] < 3; i[0]++)
            {
                disp[i[0]] = (m_cdf.QueryScpi(":TRACe" + (i[0] + 1).ToString() + ":DISPlay?").Equals("1"));
                upd[i[0]] = (m_cdf.QueryScpi(":TRACe" + (i[0] + 1).ToString() + ":UPDate?").Equals("1"));
                type[i[0]] = (m_cdf.QueryScpi(":TRACe" + (i[0] + 1).ToString() + ":TYPE?"));

                // A trace that does not update reports BLANK when hidden and VIEW when shown,
                // whatever its type.
                if (!upd[i[0]]) //hold or min hold
                {
                    if (!disp[i[0]]) //hold unview (could be blank or view)
                    {
                        stat[i[0]] = "BLANK";
                    }
                    else
                    {
                        stat[i[0]] = "VIEW";
                    }
                }
                else //update trace! (max hold, clr/write, average)
                {
                    // An updating trace reports its type as the legacy word: WRIT becomes CLRW,
                    // MAXH becomes MXMH, MINH and AVER stay the same, and anything else becomes
                    // UNDEFINED.
                    if (type[i[0]].Equals("WRIT"))
                    {
                        stat[i[0]] = "CLRW";
                    }
                    else if (type[i[0]].Equals("MAXH"))
                    {
                        stat[i[0]] = "MXMH";
                    }
                    else if (type[i[0]].Equals("MINH"))
                    {
                        stat[i[0]] = "MINH";
                    }
                    else if (type[i[0]].Equals("AVER"))
                    {
                        stat[i[0]] = "AVER";
                    }
                    else
                    {
                        stat[i[0]] = "UNDEFINED";
                    }
                }
            }
            // Only traces 1 and 2 are reported, as A and B. Example reply: "CLRW A;VIEW B;".
            m_cdf.ToTransport(stat[0] + " A;" + stat[1] + " B;");
        }


        /// <summary>
        /// Converted:  YES!
        /// Converted:  YES!
        /// USERREV
        /// USERREV
        /// </summary>
        public void userrev_n(string[] m)
        {   // USERREV "XXX"
            // Stores the text between the first two double quotes of m[0] in the RLCUserRev
            // parameter. Example: USERREV "REV2" stores REV2, and two adjacent quotes store an
            // empty string. With no argument or no closing quote nothing changes.
            if (m == null || m.Length < 1)
            {
                return;
            }

            string str = m[0];
            int index = str.IndexOf("\"");
            if (index < 0)
            {
                return;
            }

            int endIndex = str.IndexOf("\"", index + 1);
            if (endIndex < 0)
            {
                return;
            }

            string rev = str.Substring(index + 1, endIndex - index - 1);

            if (rev == null)
            {
                return;
            }

            IStringParameter rlcUserRev = m_gpsaParms["RLCUserRev"] as IStringParameter;
            rlcUserRev.Value = rev;
        }

        /// <summary>
        /// Converted:  YES!
        /// Converted:  YES!
        /// VAVG N
        /// VAVG N
        /// </summary>
        public void vavg_n(string[] m)
        {
            // Clamps the count in m[1] to 1..999 and writes the clamped text back into the
            // caller's array. Example: 0 becomes 1 and 1500 becomes 999.
            if (Int32.Parse(m[1]) < 1)
            {
                m[1] = "1";
            }
            else if (Int32.Parse(m[1]) > 999)
            {
                m[1] = "999";
            }
            string caps = m[1].ToUpper();
            // The count goes to AbTraceStatus with a leading "0", as in "0999".
            AbTraceStatus(new string[] { "0" + caps });
        }

        /// <summary>
        /// Converted: YES!
        /// Converted: YES!
        /// VAVG
        /// VAVG
        /// </summary>
        public void vavg(string[] m)
        {
            // ON, OFF, UP and DN map to N, F, U and D, and any other word falls back to F. The
            // letter goes to AbTraceStatus followed by "0".
            string caps = "F";
            string cmd = m[1].ToUpper();
            if (cmd == "ON")
            {
                caps = "N";
            }
            else if (cmd == "OFF")
            {
                caps = "F";
            }
            else if (cmd == "UP")
            {
                caps = "U";
            }
            else if (cmd == "DN")
            {
                caps = "D";
            }
            AbTraceStatus(new string[] { caps + "0" });
        }

        /// <summary>
        /// Converted: YES!
        /// Converted: YES!
        /// VAVG?
        /// VAVG?
        /// </summary>
        public void vavg_q(string[] m)
        {
            // Modes up to 8565 always report the SCPI average count. Higher modes report it only
            // when one of trace types 0 to 5 is Average, and "0" otherwise.
            bool check = false;

            int mode = Int32.Parse(m_gpsaParms["LegacyEmuMode"].AsEnumeration().Value.ToString().Substring(2, 4));

            if (mode <= 8565)
                check = true;
            else
            {
                IEnumParameterArray traceType = m_gpsaParms["Trace Type"] as IEnumParameterArray;
                for (int i = 0; i < 6; i++)
                {
                    if ((TraceType)((IDataObject)traceType[i]).Value == TraceType.Average)
                    {
                        check = true;
                        break;
                    }
                }
            }

            if (check)
            {
                m_utilities.SendInteger(m_cdf.QueryScpi("AVER:COUNT?"));
            }
            else
            {
                m_cdf.ToTransport("0");
            }
        }


        /// <summary>
        /// Converted: YES!
        /// Converted: YES!
        /// VB
        /// VB
        /// </summary>
        public void vb_n(string[] m)
        {
            // Writes Video Bandwidth directly from m[1] and m[2], using Number up to mode 8565 and
            // Number_8566 above.
            int mode = Int32.Parse(m_gpsaParms["LegacyEmuMode"].AsEnumeration().Value.ToString().Substring(2, 4));
            if (mode <= 8565)
            {
                m_gpsaParms["Video Bandwidth"].AsFrequency().Value = m_utilities.Number(m[1], m[2]);
            }
            else
            {
                m_gpsaParms["Video Bandwidth"].AsFrequency().Value  = m_utilities.Number_8566(m[1], m[2]);
            }
        }
        /// <summary>
        /// VB
        /// </summary>
        public void vb(string[] m)
        {//VB <auto> | <vb number> {GHz | MHz | kHz | Hz}
         //:BANDwidth[:VIDEO][:FILTer][:RESolution] <bandwidth>
         //:BANDwidth[:VIDEO][:FILTer][:RESolution]:AUTO OFF|ON
         //:BANDwidth[:VIDEO][:FILTer][:RESolution]:RAT <ratio>
         //:BANDwidth[:VIDEO][:FILTer][:RESolution]:RATio:AUTO OFF|ON
            string cmd = m[1].ToUpper();

            //:VBANDWIDTH[:VIDEO] STEP| PEAK| UP| DOWN
            Regex r = new Regex(@"-?\d+");

            // The pattern is not anchored, so any argument containing an integer takes the step
            // branch and is parsed whole with int.Parse. A positive n sends n UP steps, a negative
            // n sends |n| DOWN steps, and zero sends nothing. Example: "-2" sends DOWN twice.
            if (r.Match(m[1]).Success)
            {
                int times = int.Parse(m[1]);
                if (times > 0)
                {
                    for (int i = 0; i < times; i++)
                    {
                        m_cdf.ToScpi(":BAND:VID UP");
                    }
                }
                else if (times != 0)
                {
                    for (int i = 0; i < System.Math.Abs(times); i++)
                    {
                        m_cdf.ToScpi(":BAND:VID DOWN");
                    }
                }
            }
            else
            {
                // AUTO and MAN toggle auto coupling by comparing the upper-cased copy. Any other
                // value is sent through r2s using the original m[1].
                if ("AUTO" == cmd)
                {
                    m_cdf.ToScpi(":BAND:VID:AUTO ON");
                    return;
                }
                else if ("MAN" == cmd)
                {
                    m_cdf.ToScpi(":BAND:VID:AUTO OFF");
                    return;
                }

                m_cdf.ToScpi(":BAND:VID " + r2s(m[1]));
            }
        }

        /// <summary>
        /// Converted: YES!
        /// Converted: YES!
        /// VB?
        /// VB?
        /// </summary>
        public void vb_q(string[] m)
        {//Need to have this match the CONVERTED set method!
            // Up to mode 8565 the value goes out through SendGeneric. Above it, the value is
            // written with one decimal place, e.g. 3000000 as "3000000.0".
            IFrequencyParameter vbw = m_gpsaParms["Video Bandwidth"] as IFrequencyParameter;
            int mode = Int32.Parse(m_gpsaParms["LegacyEmuMode"].AsEnumeration().Value.ToString().Substring(2, 4));

            if (mode <= 8565)
            {
                m_utilities.SendGeneric(vbw.Value);
            }
            else
            {
                m_cdf.ToTransport(vbw.Value .ToString("0.0"));
            }
        }

        #region Video Bandwidth (VBR VBO)

        /// <summary>
        /// Converted: YES!
        /// Converted: YES!
        /// VBR
        /// VBR
        /// </summary>
        public void vbr_n(string[] m)
        {
            // Auto bandwidth is turned on before the ratio is sent, and the ratio text m[1] is
            // passed unchanged.
            m_cdf.ToScpi(":BAND:VID:AUTO ON");
            m_cdf.ToScpi(":BAND:VID:RAT " + m[1]);
        }
        /// <summary>
        /// VBR
        /// </summary>
        public void vbr(string[] m)
        {
            // Auto bandwidth is turned on first. AUTO also turns ratio auto on; otherwise the
            // ratio goes through r2s.
            m_cdf.ToScpi(":BAND:VID:AUTO ON");
            if (m[1].ToUpper() == "AUTO")
            {
                m_cdf.ToScpi(":BAND:VID:RAT:AUTO ON");
                return;
            }

            m_cdf.ToScpi(":BAND:VID:RAT " + r2s(m[1]));
        }

        /// <summary>
        /// Converted: YES!
        /// Converted: YES!
        /// VBR?
        /// VBR?
        /// </summary>
        public void vbr_q(string[] m)
        {
            // The SCPI ratio reply is relayed through SendGeneric.
            m_utilities.SendGeneric(m_cdf.QueryScpi(":BAND:VID:RAT?"));
        }

        /// <summary>
        /// Converted: YES!
        /// Converted: YES!
        /// VBO
        /// VBO
        /// </summary>
        public void vbo_n(string[] m)
        {//Make sure that you catch possible instances of 'none', but it will be nearly impossible to get 0 and have it treated as Ratio instead of override
            // After enabling auto bandwidth, maps the offset onto a fixed ratio: 1 to 3, 0 to 1,
            // and any other integer to 0.3. vbo_q reads these ratios back.
            int vbores = Int32.Parse(m[1]);

            m_cdf.ToScpi(":BAND:VID:AUTO ON");

            if (vbores == 1)
            {//step up
                m_cdf.ToScpi(":BAND:VID:RAT 3");
            }
            else if (vbores == 0)
            {
                m_cdf.ToScpi(":BAND:VID:RAT 1");
            }
            else
            {//anything else..step down
                m_cdf.ToScpi(":BAND:VID:RAT 0.3");
            }
        }

        public void vbo_q(string[] m)
        {
            // Decodes the ratio with a band around 1: above 1.1 replies 1, below 0.9 replies -1,
            // otherwise 0. So the ratios 3, 1 and 0.3 set by vbo_n read back as 1, 0 and -1.
            double qScpiValue = double.Parse(m_cdf.QueryScpi(":BAND:VID:RAT?"));

            if (qScpiValue > 1.1)
            { //step up
                m_cdf.ToTransport("1");
            }
            else if (qScpiValue < 0.9)
            {//step down
                m_cdf.ToTransport("-1");
            }
            else
            {//otherwise, its a ratio
                m_cdf.ToTransport("0");
            }
        }
        #endregion

        /// <summary>
        /// Converted: YES!
        /// Converted: YES!
        /// VIEW
        /// VIEW
        /// </summary>
        public void view(string[] m)
        {
            // TRA, TRB and TRC select A, B or C, and anything else stays A. AbTraceStatus receives
            // the letter followed by "3".
            string caps = "A";
            string cmd = m[1].ToUpper();
            if (cmd == "TRA")
            {
                caps = "A";
            }
            else if (cmd == "TRB")
            {
                caps = "B";
            }
            else if (cmd == "TRC")
            {
                caps = "C";
            }

            AbTraceStatus(new string[] { caps + "3" });
        }
        /// <summary>
        /// Converted: YES!
        /// Converted: YES!
        /// VTL N X
        /// VTL N X
        /// </summary>
        public void vtl_n(string[] m)
        {
            // Sets the trigger source to external video, writing it only when it differs. Then
            // converts m[1] with unit r2s(m[2]) to dBm, using the current Y axis unit text, and
            // stores it as Video Trigger Level.
            IAmplitudeUnitParameter vbwUnits = m_gpsaParms["Y Axis Unit"] as IAmplitudeUnitParameter;
            TriggerSourceSetParameter triggerMode = m_gpsaParms["TriggerSource"] as TriggerSourceSetParameter;
            if (TriggerSource.EXTERNALVIDEO.CompareTo(triggerMode.Value) != 0)
            {
                triggerMode.Value = TriggerSource.EXTERNALVIDEO;
            }
            
            string curUnits = vbwUnits.FormattedValue.ToString();

            IAmplitudeParameter vbwValue = m_gpsaParms["Video Trigger Level"] as IAmplitudeParameter;
            vbwValue.Value = m_utilities.ToDBM(m[1], r2s(m[2]), curUnits);
        }



        /// <summary>
        /// Converted: YES!
        /// Converted: YES!
        /// VTL UP/DN
        /// VTL UP/DN
        /// </summary>
        public void vtl(string[] m)
        {//VTL <UP | DN>
            // Sets the trigger source the same way as vtl_n. m[1] is compared case-sensitively, so
            // only an exact UP or DN steps the level.
            TriggerSourceSetParameter triggerMode = m_gpsaParms["TriggerSource"] as TriggerSourceSetParameter;
            if (TriggerSource.EXTERNALVIDEO.CompareTo(triggerMode.Value) != 0)
            {
                triggerMode.Value = TriggerSource.EXTERNALVIDEO;
            }

            IAmplitudeParameter vbwValue = m_gpsaParms["Video Trigger Level"] as IAmplitudeParameter;
            if (m[1] == "UP")
            {
                vbwValue.StepUp();
            }
            else if (m[1] == "DN")
            {
                vbwValue.StepDown();
            }
        }



        /// <summary>
        /// Converted: YES!
        /// Converted: YES!
        /// VTL?
        /// VTL?
        /// </summary>
        public void vtl_q(string[] m)
        {
            // Reads the stored level in dBm and converts it into the current Y axis unit text
            // before sending it as a power value.
            IAmplitudeUnitParameter vbwUnits = m_gpsaParms["Y Axis Unit"] as IAmplitudeUnitParameter;

            string curUnits = vbwUnits.FormattedValue.ToString();

            IAmplitudeParameter vbwValue = m_gpsaParms["Video Trigger Level"] as IAmplitudeParameter;

            m_utilities.SendPower(m_utilities.FromDBM(vbwValue.Value, curUnits));
        }

}
}
