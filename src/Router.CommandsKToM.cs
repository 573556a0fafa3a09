/*
 * Carries out a set of legacy remote-language commands, mostly turning each one into SCPI strings
 * sent through m_cdf, direct writes to parameters in m_gpsaParms, or calls on the marker, limit,
 * trace and display control objects. Each handler receives its parsed tokens in the string array
 * m, and queries answer through m_cdf.ToTransport or the m_utilities send helpers. Many handlers
 * branch on the emulated model number, which they parse from the "LegacyEmuMode" parameter. The
 * Y-scale handlers read the old per-division and display-line values before changing the scale,
 * then pass them to UpdateDL so the display line keeps its place on screen. Private helpers format
 * single marker values in whichever trace or MDS output format is currently stored in m_State.
 */
using Agilent.SA.GPSA;
using Agilent.SA.Instrument.Shared;
using Agilent.SA.MessageCatalog;
using Agilent.SA.Rlbc;
using Keysight.SA.Data;
using System;
using System.Text;
using System.Text.RegularExpressions;

namespace Agilent.SA.Rlbc
{
    /// <summary>
    /// This class is for legacy language command.
    /// </summary>
    public partial class Router
    {
        //*************************************************************************/
        private void processingVideoAverage(string[] m)
        {
            //set a variable of the selection boolean
            IBooleanParameterArray traceDisp = m_gpsaParms["Trace Display"] as IBooleanParameterArray;
            IBooleanParameterArray traceUpdate = m_gpsaParms["Trace Update"] as IBooleanParameterArray;
            IEnumParameterArray traceType = m_gpsaParms["Trace Type"] as IEnumParameterArray;
            // The Average State parameter is written first. The branch below then reads it back,
            // so trace types and detectors follow the value the parameter actually holds rather
            // than the raw argument.
            IBooleanParameter avgOnOff = m_gpsaParms["Average State"] as IBooleanParameter;
            IEnumParameterArray detector = m_gpsaParms["Detector"] as IEnumParameterArray;
            IBooleanParameterArray detectorAuto = m_gpsaParms["Detector Auto"] as IBooleanParameterArray;
            IEnumParameter detectorRLC = m_gpsaParms["RLCLastDetector"] as IEnumParameter;
            IIntParameter intTraceType = m_gpsaParms["RLCLastTraceType"] as IIntParameter;
            IIntParameter averagingOnorOff = m_gpsaParms["RLCAveragingOnorOff"] as IIntParameter;

            //turn on average
            if (m[0].ToUpper() == "ON")
            {
                // m[0] equal to "ON" (any case) turns averaging on; any other value turns it off.
                // m_State.videoAverageOn is kept in step with the parameter.
                m_State.videoAverageOn = true;
                avgOnOff.Value = true;
                // The token "NA" keeps the current average count. Any other m[1] is parsed as the
                // new count, and Int32.Parse throws if that text is not an integer.
                if (m[1].ToUpper() != "NA")
                {
                    int n = Int32.Parse(m[1]);
                    IIntParameter avgNumber = m_gpsaParms["Average Number"] as IIntParameter;
                    avgNumber.Value = n;
                }
            }
            else
            {
                m_State.videoAverageOn = false;
                avgOnOff.Value = false;
            }

            //to make sure that whether or not average is on  
            if (avgOnOff.Value)
            {
                // RLCAveragingOnorOff stores the state as 1 or 0 for other handlers to read.
                averagingOnorOff.Value = 1;
                // Only trace indices 0 and 1 are switched to the Average type, and the detectors
                // of TRAC1 and TRAC2 are forced to sample to match.
                for (int i = 0; i < 2; i++)
                {
                    traceType[i].Value = Agilent.SA.GPSA.TraceType.Average;
                }

                m_cdf.ToScpi(":DET:TRAC1 SAMP");//Make sure detection type
                m_cdf.ToScpi(":DET:TRAC2 SAMP");//Make sure detection type
            }
            else
            {
                // With averaging off, both traces go back to the type saved in RLCLastTraceType
                // and the detectors return to normal.
                averagingOnorOff.Value = 0;
                for (int i = 0; i < 2; i++)
                {
                    traceType[i].Value = intTraceType.Value;
                }
                m_cdf.ToScpi(":DET:TRAC1 NORM");//Make sure detection type
                m_cdf.ToScpi(":DET:TRAC2 NORM");//Make sure detection type
            }
            IEnumParameter currentDetector = m_gpsaParms["RLCCurrentDetector"] as IEnumParameter;
            // FindTrace gives a 1-based trace number, so 1 is subtracted to index the detector
            // array. A result of 1 reads detector[0]. That detector is copied into
            // RLCCurrentDetector.
            int index = this.FindTrace() - 1;
            currentDetector.Value = (Agilent.SA.Types.Detector)detector[index].Value;
        }

        public void ksG_q(string[] m)
        {
            // Delegates to vavg_q with the same token array.
            vavg_q(m);
        }

        // VIDEO AVERAGE
        public void ksH(string[] m)
        {
            // The caller's tokens are ignored. The fixed pair {"OFF", "NA"} always sends
            // processingVideoAverage down its averaging-off path.
            string[] a = new string[] { "OFF", "NA" };
            m_cdf.ConnDiscGpsaSweepComplete(true);
            processingVideoAverage(a);
        }


        public void ksj(string[] m)
        {
            // Freezes trace 3 by turning updates off while leaving it shown. ksk sends the same
            // freeze but hides the trace.
            m_cdf.ToScpi(":TRACe3:UPDate OFF");
            m_cdf.ToScpi(":TRACe3:DISPlay ON");
        }

        public void ksk(string[] m)
        {
            m_cdf.ToScpi(":TRACe3:UPDate OFF");
            m_cdf.ToScpi(":TRACe3:DISPlay OFF");
        }

        //*************************************************************************/
        // Save/Recall Lock
        public void ksLeftbrace(string[] m)
        {
            // Sets the save/recall lock flag, which ksRightbrace clears.
            m_lockSaveRecall8566.Value = true;
        }

        //*************************************************************************/
        // Save/Recall Unlock
        public void ksRightbrace(string[] m)
        {
            m_lockSaveRecall8566.Value = false;
        }


        public void ksta_q(string[] m)
        {
            // Acts only when m[0] is exactly "KS~ 1,". For any other token the query sends no
            // reply.
            if (m[0] == "KS~ 1,")
            {
                DoTaTraQ(m, true);
            }
        }


        //*************************************************************************/
        public void l0(string[] m)
        {
            // Turns off the horizontal display line on the Y axis.
            m_cdf.ToScpi(":DISP:WIND:TRAC:Y:DLIN:STATE OFF");
        }

        //*************************************************************************/
        public void lf(string[] m)
        {
            // Presets with a start of 0 and the instrument's low-band maximum frequency. For model
            // 8566 only, span and center are then widened so the display runs from 0 to FsFMax.
            // With FsFMax = 22e9, CF becomes 11e9.
            preset(0, m_instrument.LowBandMaxFreq);
            // The four characters starting at index 2 of the LegacyEmuMode value are parsed as the
            // model number. Int32.Parse throws if they are not digits.
            int model = Int32.Parse(m_gpsaParms["LegacyEmuMode"].Value.ToString().Substring(2, 4));
            if (model == 8566)
            {
                m_displayControls.Span = m_instrument.FsFMax;
                m_displayControls.CF = m_instrument.FsFMax / 2;
            }
        }

        //*************************************************************************/
        public void lg_n(string[] m)
        {
            // Log spacing is forced first so the per-division value below applies to a log scale.
            m_cdf.ToScpi(":DISP:WIND:TRAC:Y:SPAC LOG");
            double d;

            // m[1] is snapped to the nearest step of 1, 2, 5 or 10 using the midpoints 1.5, 3.5
            // and 7.5. For example, 0.5 becomes 1, 3 becomes 2, 4 becomes 5, and 20 becomes 10.
            d = Double.Parse(m[1]);
            if (d < 1.5)
            {
                d = 1;
            }
            else if (d < 3.5)
            {
                d = 2;
            }
            else if (d < 7.5)
            {
                d = 5;
            }
            else
            {
                d = 10;
            }

            // The old per-division and display-line values are read before the new scale is sent,
            // because UpdateDL needs both to rescale the display line.
            String prevPdiv = m_cdf.QueryScpi(":DISP:WIND:TRAC:Y:PDIV?");
            String prevDline = m_cdf.QueryScpi(":DISP:WIND:TRAC:Y:DLIN?");

            m_cdf.ToScpi(":DISP:WIND:TRAC:Y:PDIV " + d.ToString());

            UpdateDL(prevPdiv, prevDline);
        }

        //*************************************************************************/
        public void lg_updn(string[] m)
        {
            m_cdf.ToScpi(":DISP:WIND:TRAC:Y:SPAC LOG");
            // Steps along 1, 2, 5, 10. "UP" at 10 and any other direction at 1 leave the value
            // unchanged. A value not in the sequence, such as 3, matches no exact comparison and
            // is also sent back unchanged.
            double pwrDiv = double.Parse(m_cdf.QueryScpi(":DISP:WIND:TRAC:Y:PDIV?"));
            if (m[1].ToUpper() == "UP")
            {
                if (pwrDiv == 5)
                {
                    pwrDiv = 10;
                }
                else if (pwrDiv == 2)
                {
                    pwrDiv = 5;
                }
                else if (pwrDiv == 1)
                {
                    pwrDiv = 2;
                }
            }
            else
            {
                if (pwrDiv == 2)
                {
                    pwrDiv = 1;
                }
                else if (pwrDiv == 5)
                {
                    pwrDiv = 2;
                }
                else if (pwrDiv == 10)
                {
                    pwrDiv = 5;
                }
            }

            // These readings come from the instrument, which still holds the old scale because the
            // new value has not been sent yet.
            String prevPdiv = m_cdf.QueryScpi(":DISP:WIND:TRAC:Y:PDIV?");
            String prevDline = m_cdf.QueryScpi(":DISP:WIND:TRAC:Y:DLIN?");

            m_cdf.ToScpi(":DISP:WIND:TRAC:Y:PDIV " + pwrDiv.ToString());

            UpdateDL(prevPdiv, prevDline);
        }

        public void lg_updn_con(string[] m)
        {
            int cntU = 0;
            int cntD = 0;
            int i;
            int index = -1;
            MatchCollection cont;
            double netCnt;
            // Allowed dB-per-division steps in ascending order. A move is an index shift in this
            // table.
            double[] pwrDivArry = new double[] { 1, 2, 5, 10 };

            m_cdf.ToScpi(":DISP:WIND:TRAC:Y:SPAC LOG");
            double pwrDiv = double.Parse(m_cdf.QueryScpi(":DISP:WIND:TRAC:Y:PDIV?"));

            // Counts the non-overlapping "UP" and "DN" substrings in m[1] (case-sensitive) and
            // takes the difference as a net step. For example, "UPUPDN" gives +1, so 2 dB/div
            // (index 1) moves to index 2, which is 5.
            Regex patU = new Regex("UP");
            Regex patD = new Regex("DN");

            cont = patU.Matches(m[1]);
            cntU = cont.Count;
            cont = patD.Matches(m[1]);
            cntD = cont.Count;

            netCnt = cntU - cntD;

            for (i = 0; i < pwrDivArry.Length; i++)
            {
                if (pwrDiv == pwrDivArry[i])
                {
                    index = i;
                    break;
                }
            }

            // index stays -1 when the current scale is not in the table, and then the scale is
            // sent back unchanged. trim clamps large moves, so "UPUPUPUP" starting from 5 stops at
            // 10.
            if (index >= 0 && index < pwrDivArry.Length)
            {
                pwrDiv = pwrDivArry[trim(index + (int)netCnt, pwrDivArry.Length)];
            }

            String prevPdiv = m_cdf.QueryScpi(":DISP:WIND:TRAC:Y:PDIV?");
            String prevDline = m_cdf.QueryScpi(":DISP:WIND:TRAC:Y:DLIN?");

            m_cdf.ToScpi(":DISP:WIND:TRAC:Y:PDIV " + pwrDiv.ToString());

            UpdateDL(prevPdiv, prevDline);

        }

        /**********************************************************************/
        private void UpdateDL(String prevPdiv, String prevDline)
        {
            // The -999 starting values are always replaced by TryParse, or the method returns
            // before they are used.
            double prevpdv = -999;
            double prevdlv = -999;

            double currpdv = -999;

            double currrefv = -999;
            string sPdiv;

            String refLvl;


            //Get prev cached div line value
            if (!double.TryParse(prevDline, out prevdlv))
            {
                return;
            }
            //Get prev cached pdiv value and set the corrresponding DisDiv value based on applicable unit conversion
            if (!double.TryParse(prevPdiv, out prevpdv))
            {
                return;
            }

            sPdiv = m_cdf.QueryScpi(":DISP:WIND:TRAC:Y:PDIV?");

            if (!double.TryParse(sPdiv, out currpdv))
            {
                return;
            }

            refLvl = m_cdf.QueryScpi(":DISP:WIND:TRAC:Y:RLEV?");

            //Get new ref level of Y scale
            if (!double.TryParse(refLvl, out currrefv))
            {
                return;
            }

            // Keeps the line the same number of divisions below the current reference level. For
            // example, ref 0, old line -20 and old scale 10 give 2 divisions; with a new scale of
            // 5 the line moves to -10.
            double newdlv = currrefv - ((currrefv - prevdlv) / prevpdv) * currpdv;

            // The line is sent with two decimals and the formatted Y Axis Unit appended as its
            // unit suffix.
            string sUnit = ((IParameter)(IAmplitudeUnitParameter)m_gpsaParms["Y Axis Unit"]).FormattedValue.ToString();

            m_cdf.ToScpi(":DISP:WIND:TRAC:Y:DLIN " + String.Format("{0:0.00}", newdlv) + sUnit);
        }

        /**********************************************************************/
        private int trim(int index, int length)
        {
            // Clamp the index into the valid range
            if (index < 0)
            {
                // Clamps index into 0..length-1. With length 4, -1 becomes 0 and 5 becomes 3.
                index = 0;
            }
            else if (index >= length)
            {
                index = length - 1;
            }

            return index;
        }



        //*************************************************************************/
        public void lg(string[] m)
        {
            int model = Int32.Parse(m_gpsaParms["LegacyEmuMode"].Value.ToString().Substring(2, 4));
            // For models up to 8565, the Y axis unit is saved before the spacing changes. If
            // automatic amplitude units are off, the saved unit is written back and the unit is
            // not forced to dBm.
            if (model <= 8565)
            {
                IAmplitudeUnitParameter temp = new AmplitudeUnitParameter();
                temp.Value = (m_gpsaParms["Y Axis Unit"] as IAmplitudeUnitParameter).Value;
                m_cdf.ToScpi(":DISP:WIND:TRAC:Y:SPAC LOG");
                if (!m_State.aunitsAuto)
                {
                    (m_gpsaParms["Y Axis Unit"] as IAmplitudeUnitParameter).Value = temp.Value;
                    return;
                }
                m_cdf.ToScpi(":UNIT:POW DBM");


            }
            else
            {
                // Models above 8565 change only the spacing and keep whatever unit is active.
                m_cdf.ToScpi(":DISP:WIND:TRAC:Y:SPAC LOG");
            }
        }

        //*************************************************************************/
        public void lg_q(string[] m)
        {
            // Linear scale answers "0". Log scale answers the dB-per-division value through
            // SendInteger.
            string scaleType = m_cdf.QueryScpi(":DISP:WIND:TRAC:Y:SPAC?");
            if (scaleType == "LIN")
            {
                m_cdf.ToTransport("0");
            }
            else
            {
                m_utilities.SendInteger(m_cdf.QueryScpi(":DISP:WIND:TRAC:Y:PDIV?"));
            }
        }

        //*************************************************************************/
        public void ln(string[] m)
        {
            int model = Int32.Parse(m_gpsaParms["LegacyEmuMode"].Value.ToString().Substring(2, 4));
            // Mirrors lg for linear spacing: with automatic amplitude units on, models up to 8565
            // switch the unit to volts, otherwise the saved unit is restored.
            if (model <= 8565)
            {
                IAmplitudeUnitParameter temp = new AmplitudeUnitParameter();
                temp.Value = (m_gpsaParms["Y Axis Unit"] as IAmplitudeUnitParameter).Value;
                m_cdf.ToScpi(":DISP:WIND:TRAC:Y:SPAC LIN");
                if (!m_State.aunitsAuto)
                {
                    (m_gpsaParms["Y Axis Unit"] as IAmplitudeUnitParameter).Value = temp.Value;
                    return;
                }
                m_cdf.ToScpi(":UNIT:POW V");
            }
            else
            {
                m_cdf.ToScpi(":DISP:WIND:TRAC:Y:SPAC LIN");
            }
        }

        //*************************************************************************/
        public void limf_n(string[] m)
        {
            // m_utilities.Number combines the value in m[1] with the text in m[2]. The result is
            // cached under the "LIMF" tag; liml_n and limu_n do the same with "LIML" and "LIMU".
            double db = m_utilities.Number(m[1], m[2]);
            m_limitControls.EditCache(db, "LIMF");
        }

        //*************************************************************************/
        public void limifail_q(string[] m)
        {
            // The integer result from LimiFail is sent back as plain text.
            int res = m_limitControls.LimiFail();
            m_cdf.ToTransport(res.ToString());
        }

        //*************************************************************************/
        public void limiPurge(string[] m)
        {
            //clear all limits
            m_limitControls.ClearLimitLine();
        }

        //*************************************************************************/
        public void limiRel(string[] m)
        {
            // Accepts "ON" (any case) or "1" for relative and "OFF" (any case) or "0" for
            // absolute. Any other argument changes nothing.
            if (m[1].ToUpper() == "ON" || m[1] == "1")
            {
                m_limitControls.UpdateLimitAbsRel(true);
            }
            else if (m[1].ToUpper() == "OFF" || m[1] == "0")
            {
                m_limitControls.UpdateLimitAbsRel(false);
            }
        }

        //*************************************************************************/
        public void limiRel_q(string[] m)
        {
            // Answers 1 when limits are relative and 0 when they are absolute.
            if (m_limitControls.GetLimitAbsRel())
            {
                m_cdf.ToTransport("1");
            }
            else
            {
                m_cdf.ToTransport("0");
            }
        }

        //*************************************************************************/
        public void liml_n(string[] m)
        {
            double db = m_utilities.Number(m[1], m[2]);
            m_limitControls.EditCache(db, "LIML");
        }

        //*************************************************************************/
        public void limtfl(string[] m)
        {
            // Sets IsFlat to true; limtsl sets it back to false.
            m_limitControls.IsFlat = true;
        }

        //*************************************************************************/
        public void limtsl(string[] m)
        {
            m_limitControls.IsFlat = false;
        }

        //*************************************************************************/
        public void limu_n(string[] m)
        {
            double db = m_utilities.Number(m[1], m[2]);
            m_limitControls.EditCache(db, "LIMU");
        }

        //*************************************************************************/
        // Last Span
        public void lspan(string[] m)
        {
            // Asks the instrument to restore its previous span.
            m_cdf.ToScpi(":FREQ:SPAN:PREV");
        }

        //*************************************************************************/
        // Load Trace
        public void loadtrace(string[] m)
        {
            // Check syntax, do work, etc... Try to mimic real instrument behavior.
            if ((m == null) || (m.Length < 2) || (m[1] == null) ||
                (m[1].Length < 1) || (m[1].Trim().IndexOf(@"\") <= 0) ||
                (m[1].Trim().IndexOf(@"\") >= m[1].Trim().Length - 1))
            {
                // Rejects a missing or empty path, a path whose first backslash is at position 0
                // or absent, and a path ending in a backslash. The same error text is posted in
                // each case.
                m_message.PostErrorMsg(Keysight.Ccl.Api.ScpiStatusNumber.ParameterError, "Invalid file path.");
                return;
            }

            // See if path is valid, reject if not...
            string path = m[1];		// Path requested by user.
            if ((path == null) || (path.Length < 1))
            {
                m_message.PostErrorMsg(Keysight.Ccl.Api.ScpiStatusNumber.ParameterError, "Invalid file path.");
                return;
            }
            // Surrounding whitespace is removed before the split, so the indices below refer to
            // the trimmed text.
            path = path.Trim();
            int pathLen = path.Length;
            int slashIndex = path.LastIndexOf(@"\");
            if (slashIndex < 1 || slashIndex >= pathLen - 1)	// This is checked above, but
            {													// do it again in case of future edits.
                m_message.PostErrorMsg(Keysight.Ccl.Api.ScpiStatusNumber.ParameterError, "Invalid file path.");
                return;
            }

            // Translate path to new form the SA software understands...
            string fileDir = path.Substring(0, slashIndex);
            // Splits at the last backslash. For example, "C:\dir\tr1" gives fileDir "C:\dir" and
            // fileName "tr1". The length pathLen - slashIndex - 1 takes everything after the
            // backslash.
            string fileName = path.Substring(slashIndex + 1, (pathLen - slashIndex) - 1);

            // Concoct SCPI commands & send to instrument. Uses command(s) which load
            // trace from file WITHOUT updating things, replacing, the state files.
            m_cdf.ToScpi(":DIAGnostic:ACQ:SAN:FILE:BASE \"" + fileDir + "\"");
            // Directory and file name are set before the final FILE command, so that command is
            // sent with both already in place.
            m_cdf.ToScpi(":DIAGnostic:ACQ:SAN:FILE:NAME \"" + fileName + "\"");
            m_cdf.ToScpi(":DIAGnostic:ACQ:SAN FILE");
        }

        //*************************************************************************/
        // Marker1 On
        public void m1(string[] m)
        {
            // Disables every marker, then makes marker 1 the active one.
            m_markerControls.DisableAllMarkers();
            m_markerControls.ActiveMarker = 1;
        }

        //*************************************************************************/
        public void m3_q(string[] m)
        {
            // Models up to 8565 run mkd before answering through mkd_q; other models only answer.
            int model = Int32.Parse(m_gpsaParms["LegacyEmuMode"].Value.ToString().Substring(2, 4));
            if (model <= 8565)
            {
                mkd(m);
            }
            mkd_q(m);
        }

        //*************************************************************************/
        public void m4(string[] m)
        {
            // A token array with arguments after m[0] is handled by sp; a bare command goes to
            // mkn.
            if (m.Length > 1)
            {
                sp(m);
                return;
            }
            mkn(m);
        }

        //*************************************************************************/
        public void ma(string[] m)
        {
            m_markerControls.CreateMarker(LegacyMarkerMode.Normal);	// will not create if it already exists
            // MarkerYPos is read at index (ActiveMarker - 1) * 2. Marker 1 reads element 0 and
            // marker 2 reads element 2.
            double v = (m_gpsaMeas.MarkerUI).MarkerYPos[(m_markerControls.ActiveMarker - 1) * 2].Value;
            int model = Int32.Parse(m_gpsaParms["LegacyEmuMode"].Value.ToString().Substring(2, 4));
            if (model <= 8565)
            {
                // For models up to 8565, a non-delta marker value is raised to the threshold when
                // thresholdOn856x and RLCThState are both set and the value is below
                // m_State.thValue. It is then converted from dBm to Y units. Delta values are sent
                // as they are.
                if (m_markerControls.GetActiveMarker.Mode != LegacyMarkerMode.Delta)
                {
                    if (m_State.thresholdOn856x && v < m_State.thValue && RLCThState)
                    {
                        v = m_State.thValue;
                    }
                    v = m_displayControls.dBmToYUnits(v);
                }
                m_utilities.SendPower(v);
            }
            else
            {
                // Other models answer in the output format stored in m_State.traceFormat.
                processDataQuery(v, model);
            }
        }

        /**********************************************************************/
        private void processDataQuery(double data, int model = 8565)
        {
            //Check for Binary or ASCII to AM number all or not
            double[] dataArray = { data };

            // All three binary formats send the single value through printBinaryTraceData with
            // big-endian false. An unlisted format sends nothing.
            switch (m_State.traceFormat)
            {
                default:
                    break;
                case LegacyTraceFormat.Format32Bit:		// binary = no scale, not difference
                case LegacyTraceFormat.Format64Bit:		// binary = no scale, not difference
                case LegacyTraceFormat.Format32BitFloat:	// binary = no scale,  yes difference
                    printBinaryTraceData(dataArray, false);
                    break;
                case LegacyTraceFormat.TraceInfo:
                    // Trace-info format answers with the value converted to integer display units.
                    int dispData = m_displayControls.YValToDisplayUnits(data);
                    m_cdf.ToTransport(dispData.ToString());
                    break;
                case LegacyTraceFormat.Ascii:
                    if (m_markerControls.GetActiveMarker.Mode != LegacyMarkerMode.Delta)
                    {
                        // Only non-delta markers are converted from dBm to Y units; delta readings
                        // stay as relative values.
                        data = m_displayControls.dBmToYUnits(data);
                    }
                    string outData = "0";
                    // Magnitudes of 0.01 or more are sent with two decimals, so -23.456 becomes
                    // "-23.46".
                    if (Math.Abs(data) >= 0.01)			// this step still needed on some platforms for legacy compatibility
                    {
                        outData = String.Format("{0:0.00}", data);
                    }
                    else
                    {
                        if (model <= 8565)
                        {
                            String.Format("{0:E2}", data);			// sacrifice resolution for legacy
                        }
                        else
                        {
                            // Small values from models above 8565 use scientific form. For
                            // example, 0.00123 becomes "1.23E-3".
                            outData = data.ToString("0.00E+0");
                        }
                    }
                    m_cdf.ToTransport(outData);
                    break;
            }
        }

        //*************************************************************************/
        public void mc0(string[] m)
        {
            // Turns frequency counting off on the active marker; mc1 turns it on.
            m_markerControls.GetActiveMarker.FrequencyCount = false;
        }

        //*************************************************************************/
        public void mc1(string[] m)
        {
            m_markerControls.GetActiveMarker.FrequencyCount = true;
        }

        /****************************************************************************************/
        //MDS B 
        //Byte data returned in normal order, MSB first. 
        //MDS W 
        //Word data (2 byte) returned in normal or swapped order.MSB first, standard model number on IEEE 488.
        public void mds(string[] m)
        {
            // Only "B" and "W" (exact case) change the MDS format. Any other token leaves the
            // current format as it is.
            switch (m[1])
            {
                case "B":
                    m_State.mdsFormat = LegacyMdsFormat.Byte;
                    break;
                case "W":
                    m_State.mdsFormat = LegacyMdsFormat.Word;
                    break;
                default:
                    break;
            }
        }

        //*************************************************************************/
        public void mds_q(string[] m)
        {
            // Sends the name of the stored LegacyMdsFormat value, such as "Byte" or "Word".
            m_cdf.ToTransport(m_State.mdsFormat.ToString());
        }

        //*************************************************************************/
        public void mdu_q(string[] m)
        {
            IAmplitudeParameter refLevel = m_gpsaParms["YRefValue"] as IAmplitudeParameter;
            IRelativeAmplitudeParameter yscale = m_gpsaParms["YScalePerDiv"] as IRelativeAmplitudeParameter;
            int model = Int32.Parse(m_gpsaParms["LegacyEmuMode"].Value.ToString().Substring(2, 4));
            string textOut = "";
            // Models 8566 and 8568 get the "0,1000," prefix.
            if ((model == 8566) || (model == 8568))
            {
                textOut += "0,1000,";
            }
            else if (model == 8566)
            {
                textOut += "0,200,";
            }
            // The bottom of the screen is ten divisions below the reference level. With ref 0 and
            // 10 dB/div this gives -100. A missing parameter is reported as "0", and the reply
            // ends with the reference level.
            textOut += (refLevel != null && yscale != null ? (refLevel.Value - 10 * yscale.Value).ToString() : "0");
            textOut += "," + (refLevel != null ? refLevel.Value.ToString() : "0");
            m_cdf.ToTransport(textOut);

        }

        //*************************************************************************/
        //Mean "TRA"/"TRB"
        public void mean(string[] m)
        {
            string trace = m[1].ToUpper();
            LegacyTraceMapping traceMap = LegacyTraceMapping.TRA;
            // Only TRA, TRB and TRC (any case) are accepted. Any other name gets "0" and a
            // comment, and no trace is read.
            if (trace == "TRA")
            {
                traceMap = LegacyTraceMapping.TRA;
            }
            else if (trace == "TRB")
            {
                traceMap = LegacyTraceMapping.TRB;
            }
            else if (trace == "TRC")
            {
                traceMap = LegacyTraceMapping.TRC;
            }
            else
            {
                m_cdf.Comment("SUM command dosn't support custom trace names");
                //we need report something here
                m_cdf.ToTransport("0");
                return;
            }
            // Reads one value per sweep point, sums them in display units, and averages over the
            // sweep point count. Math.Round rounds halves to the even number, so display values
            // 10, 11 and 12 give 11.
            int len = m_instrument.SweepPoints;
            double[] data = new double[len];
            m_traceControls.GetTraceData(traceMap, data);
            double sum = 0;

            for (int i = 0; i < data.Length; ++i)
            {
                sum += m_displayControls.YValToDisplayUnits(data[i]);
            }

            int retVal = (int)Math.Round((sum / m_instrument.SweepPoints));
            m_utilities.SendLongPlus(retVal);
        }
        //*************************************************************************/
        //Average Power in A percent avg chnnel 
        public void meanpwra(string[] m)
        {
            // m[1] selects the trace and m[2] the percentage. The percentage is clamped to
            // 0.01..100, so 150 becomes 100 and 0 becomes 0.01.
            m_meanPwrMeas.TraceID = m[1];
            double inRes = double.Parse(m[2]);
            if (inRes > 100.00)
                inRes = 100.00;
            else if (inRes < 0.01)
                inRes = 0.01;
            m_meanPwrMeas.MeanPowerLevel = inRes;
            double dbm = m_meanPwrMeas.Execute();
            // The dBm result goes through its string form into FromDBM before being sent as a
            // power.
            dbm = m_utilities.FromDBM((dbm).ToString());
            m_utilities.SendPower(dbm);

        }
        //*************************************************************************/
        public void meanpwrb(string[] m)
        {
            // Same percentage clamp as meanpwra, but taken from m[1]. TraceID is not changed here,
            // so the trace last stored in m_meanPwrMeas is measured.
            double inRes = double.Parse(m[1]);
            if (inRes > 100.00)
                inRes = 100.00;
            else if (inRes < 0.01)
                inRes = 0.01;

            m_meanPwrMeas.MeanPowerLevel = inRes;
            double dbm = m_meanPwrMeas.Execute();
            dbm = m_utilities.FromDBM((dbm).ToString());
            m_utilities.SendPower(dbm);
        }

        //*************************************************************************/
        public void meanpwrc(string[] m)
        {
            // Uses a fixed level of 20 percent and leaves TraceID unchanged.
            double inRes = 20;

            m_meanPwrMeas.MeanPowerLevel = inRes;
            double dbm = m_meanPwrMeas.Execute();
            dbm = m_utilities.FromDBM((dbm).ToString());
            m_utilities.SendPower(dbm);
        }


        //*************************************************************************/
        //Measurement Continous or Single Query
        public void meas_q(string[] m)
        {
            string contStatus = m_cdf.QueryScpi(":INIT:CONT?");
            // An answer of "1" from the instrument maps to "CONTS". Any other answer maps to
            // "SNGLS".
            m_cdf.ToTransport(contStatus == "1" ? "CONTS" : "SNGLS");

        }


        //*************************************************************************/
        public void mf_q(string[] m)
        {
            int model = Int32.Parse(m_gpsaParms["LegacyEmuMode"].Value.ToString().Substring(2, 4));
            if (model <= 8565)
            {
                // For models up to 8565, a normal marker is made sure of and its X value is sent
                // at full frequency accuracy.
                double f = m_markerControls.CreateMarker(LegacyMarkerMode.Normal).XValue;
                m_utilities.SendAccurateFrequency(f);
            }
            else
            {
                if (m_markerControls.GetActiveMarker.Mode == LegacyMarkerMode.Off)
                {
                    // When the active marker is off, this fixed value is sent in place of a
                    // frequency.
                    double sendZero = 999999999999.0;
                    m_cdf.ToTransport(sendZero.ToString());
                }
                else if (model == 8568 && (m_markerControls.CreateMarker(LegacyMarkerMode.Normal).FrequencyCount == true))
                {
                    // For 8568 with counting on, the counted frequency is rounded up to a multiple
                    // of the count resolution. For example, 1000003 with resolution 10 gives
                    // 1000010. A zero resolution returns with no reply.
                    double res = m_markerControls.GetActiveMarker.FrequencyCountResolution;
                    if (res == 0)
                    {
                        return;
                    }
                    double val = m_markerControls.GetActiveMarker.XCountValue;
                    double rVal = Math.Ceiling(val / res) * res;
                    m_utilities.SendInteger(((int)rVal).ToString());
                }
                else
                {
                    double data = 0;
                    data = m_markerControls.GetActiveMarker.XValue;
                    // All other cases send the marker X value in the current trace output format.
                    process8566MarkerFreqDataQuery(data, true);
                }
            }
        }

        /**********************************************************************/
        private void process8566MarkerFreqDataQuery(double data)
        {
            // Single-argument form, which passes false as bSci.
            process8566MarkerFreqDataQuery(data, false);
        }

        /**********************************************************************/
        private void process8566MarkerFreqDataQuery(double data, bool bSci)
        {
            //Check for Binary or ASCII to AM number all or not
            double[] dataArray = new double[] { data };

            // Binary formats send the frequency as display-unit bytes laid out by the stored MDS
            // format.
            switch (m_State.traceFormat)
            {
                case LegacyTraceFormat.Format32Bit:		// binary = no scale, not difference
                case LegacyTraceFormat.Format64Bit:		// binary = no scale, not difference
                case LegacyTraceFormat.Format32BitFloat:	// binary = no scale,  yes difference
                    printFreqBinaryTraceData(dataArray, 1, m_State.mdsFormat, false);
                    break;
                case LegacyTraceFormat.TraceInfo:
                    IDoubleParameterArray xitter = (IDoubleParameterArray)m_gpsaParms["MarkerXPoint"];
                    // Trace-info format answers with the marker's point index plus 1, so point 0
                    // is reported as 1.
                    double val = xitter[m_markerControls.ActiveMarker - 1].Value + 1;
                    if (bSci)
                    {
                        m_cdf.ToTransport(val.ToString());
                    }
                    else
                    {
                        m_cdf.ToTransport(val.ToString());
                    }
                    break;
                default:
                    if (bSci)
                    {
                        // Any other format sends the raw frequency in its default string form.
                        m_cdf.ToTransport(data.ToString());
                    }
                    else
                    {
                        m_cdf.ToTransport(data.ToString());
                    }
                    break;
            }
        }

        // Sends frequency values as binary display units
        private void printFreqBinaryTraceData(double[] dataArry, int num, LegacyMdsFormat mds,
        bool outputBigEndian)
        {
            byte[] sendChars;
            int j = 0;
            int byteNum = 0;
            int model = Int32.Parse(m_gpsaParms["LegacyEmuMode"].Value.ToString().Substring(2, 4));
            if (mds == LegacyMdsFormat.Word)
            {
                // Word format uses two bytes per value and byte format one. With num = 1 the
                // buffer is 2 bytes or 1 byte.
                byteNum = num << 1; // Multiple by two
            }
            else
            {
                byteNum = num;
            }

            sendChars = new byte[byteNum];
            for (int i = 0; i < num; i++)
            {
                // Each frequency is converted to an integer display data point before being split
                // into bytes.
                int val = m_displayControls.XValToDisplayUnits(dataArry[i], false); // Convert freq. to data point

                if (outputBigEndian)	// Should never happen in these functions...
                {						// So, if it does, the results will not look right!
                    sendChars[j] = ((byte)(val & 0xff));
                    j++;
                    sendChars[j] = ((byte)((val >> 8) & 0xff));
                    j++;
                }
                else if (model <= 8565)
                {
                    sendChars[j] = ((byte)((val >> 8) & 0xff));
                    j++;
                    sendChars[j] = ((byte)(val & 0xff));
                    j++;
                }
                else if (m_State.mdsFormat == LegacyMdsFormat.Word)
                {
                    // Word output is MSB first. For val 0x0123 the bytes are 0x01 then 0x23.
                    sendChars[j] = ((byte)((val >> 8) & 0xff));
                    j++;
                    sendChars[j] = ((byte)(val & 0xff));
                    j++;
                }
                else
                {
                    // Byte output drops the two lowest bits. For val 1000 the byte sent is 250.
                    sendChars[j] = ((byte)((val >> 2) & 0xff));
                    j++;
                }
            }
            m_cdf.ToTransport(sendChars);
        }
        //*************************************************************************/
        // Minimum Search
        public void minpos(string[] m)
        {
            // mktrace runs first with the same tokens, then the active marker searches for the
            // minimum.
            mktrace(m);
            IDoubleParameterArray xitter = (IDoubleParameterArray)m_gpsaParms["MarkerXPoint"];
            m_markerControls.GetActiveMarker.DoMinSearch();
            // MarkerXPoint is 0-based, so 1 is added and the answer is a 1-based point index.
            double val = xitter[m_markerControls.ActiveMarker - 1].Value + 1;
            m_cdf.ToTransport(val.ToString());
        }

        //*************************************************************************/
        // Trace C Max Hold / Min Hold
        public void minMaxHold(string[] m)
        {
            // Trace A and code "2" are defaults. A trace name other than TRA, TRB or TRC keeps
            // trace A.
            string trace = "A";
            string maxminTest = "2";
            string tra = m[1].ToUpper();

            if (tra == "TRA")
            {
                trace = "A";
            }
            else if (tra == "TRB")
            {
                trace = "B";
            }
            else if (tra == "TRC")
            {
                trace = "C";
            }
            // The second character of m[0] picks the mode: 'X' gives "2" and any other character
            // gives "5". m[0] must have at least two characters.
            char ch2Upper = m[0].ToUpper()[1];
            if (ch2Upper == 'X')
            {
                maxminTest = "2";

            }
            else
            {
                maxminTest = "5";
            }
            string[] dataArr = new string[1];
            // The trace letter and code are joined into a single token. For example, m[0] "MXMH"
            // with m[1] "TRB" gives "B2", which is passed to AbTraceStatus.
            dataArr[0] = trace + maxminTest;
            AbTraceStatus(dataArr);

        }



    }
}
