/*
 * Implements legacy analyzer remote commands from S through T as handlers on the partial Router
 * class. Each handler takes a tokenized command array m, where m[1] and usually m[2] carry the
 * argument and its unit. Handlers turn commands into SCPI strings through m_cdf, set named
 * parameters in m_gpsaParms, or update emulator state in m_State. Query forms reply through
 * m_cdf.ToTransport or the m_utilities send helpers. Many handlers parse the emulated model number
 * from characters 2 to 5 of the LegacyEmuMode parameter text and branch on whether it is at most
 * 8565. Threshold commands share thValue, mkptValue and the threshold flags in m_State, and they
 * all apply those values through enableThreshold.
 */
using System;
using System.Text.RegularExpressions;
using Agilent.SA.GPSA;
using Keysight.Ccl.Api;
using Keysight.SA.Data;


namespace Agilent.SA.Rlbc
{
    public partial class Router 
    {
		/// <summary>
		/// A bare command token is accepted silently; otherwise m[1] is a one-based segment number
		/// stored zero-based, so "3" selects index 2, and the limit is marked as not flat.
		/// </summary>
		public void sedi_n(string[] m)	// !
		{
			if (m.Length == 1) // Added for MSA compatibility to not issue an error
				return;
			m_limitControls.CurrentSegmentIndex = int.Parse(m[1]) - 1;
			m_limitControls.IsFlat = false;
		}

        /// <summary>
        /// Replies with the third comma-separated field of the *IDN? reply. In legacy format that
        /// field is rebuilt as characters 2 to 5, then "A", then the rest from character 6, then
        /// "0", so "AB12345678" becomes "1234A56780".
        /// </summary>
        public void ser_q(string[] m)	// ##! (Added !)
        {
            m_cdf.Comment("Serial # is the third item in the *IDN? string");
            string idnString = m_cdf.QueryScpi("*IDN?");
            string[] idnStringArray = idnString.Split(new char[] { ',' });
            if (!m_useOriginalSerialNumber)
                m_cdf.ToTransport(idnStringArray[2]);
            else
            {
                m_cdf.Comment("Changing to legacy format");
                string newSerial = idnStringArray[2].Substring(2, 4) + "A" + idnStringArray[2].Substring(6) + "0";
                m_cdf.ToTransport(newSerial);
            }
        }

        /// <summary>
        /// Concatenates comma-separated fields with no separators, left-padding any field shorter
        /// than two characters with one "0". For example, "9,5,30" gives "090530", and an empty
        /// field becomes "0".
        /// </summary>
        public string translateDateTime(string input)
        {
            string output = "";
            string[] fields = input.Split(new char[] { ',' });
            foreach (string f in fields)
            {
                if (f.Length < 2)
                    output += "0";
                output += f;
            }
            return output;
        }

        /// <summary>
        /// The argument must be exactly six characters. The two-digit year gets 1900 added, and a
        /// further 100 if the result is below 1960, so "59" becomes 2059 while "60" stays 1960.
        /// </summary>
        public void setdate(string[] m)	// ##
        {
            if (m[1].Length != 6)
                throw new Exception("SETDATE must have the format YYMMDD");
            int year = int.Parse(m[1].Substring(0, 2)) + 1900;
            if (year < 1960)
            {
                year += 100;
                m_cdf.Comment("Years less than 60 are assumed to be in the 21st century");
            }
            // Month and day are passed through as text and are not range-checked here.
            m_cdf.ToScpi(":SYST:DATE " + year.ToString() + "," + m[1].Substring(2, 2) + "," + m[1].Substring(4, 2));
        }

        /// <summary>
        /// The date reply is flattened to digits, and its first two characters are dropped to leave
        /// a two-digit year, giving YYMMDD.
        /// </summary>
        public void setdate_q(string[] m)	// ##
        {
            string response = translateDateTime(m_cdf.QueryScpi(":SYST:DATE?"));
            m_cdf.ToTransport(response.Substring(2));
        }

        /// <summary>
        /// Splits the six characters into hour, minute and second text fields for the SCPI time
        /// command, without checking their ranges.
        /// </summary>
        public void settime(string[] m)	// ##
        {
            if (m[1].Length != 6)
                throw new Exception("SETTIME must have the format HHMMSS");
            m_cdf.ToScpi(":SYST:TIME " + m[1].Substring(0, 2) + "," + m[1].Substring(2, 2) + "," + m[1].Substring(4, 2));
        }

        /// <summary>
        /// Replies with HHMMSS, each field zero-padded to two digits by translateDateTime.
        /// </summary>
        public void settime_q(string[] m)	// ##
        {
            m_cdf.ToTransport(translateDateTime(m_cdf.QueryScpi(":SYST:TIME?")));
        }

        /// <summary>
        /// TRB and TRC select TRACE2 and TRACE3; TRA or any other name falls back to TRACE1. m[2]
        /// is sent raw as the point count, and it is set before smoothing is applied.
        /// </summary>
        public void smooth(string[] m)	// ##
        {
            string trace = "TRACE1";
            string arg1 = m[1].ToUpper();
            if (arg1 == "TRA")
                trace = "TRACE1";
            if (arg1 == "TRB")
                trace = "TRACE2";
            if (arg1 == "TRC")
                trace = "TRACE3";
            m_cdf.ToScpi(":TRACe:MATH:SMOoth:POINts " + m[2]);
            m_cdf.ToScpi(":TRAC:MATH:SMO " + trace);
        }

        /// <summary>
        /// Above model 8565, any running sweep is aborted and waited on first; then continuous
        /// sweep is turned off and one immediate sweep is started.
        /// </summary>
        public void sngls(string[] m)
        {
            // Int32.Parse throws if characters 2 to 5 of the LegacyEmuMode text are not digits;
            // every handler below that reads the model number shares this rule.
            int n = Int32.Parse(m_gpsaParms["LegacyEmuMode"].Value.ToString().Substring(2, 4));
            if (n > 8565)
                m_cdf.ToScpi("ABORt;*WAI");

            m_cdf.ToScpi("INIT:CONT 0");
            m_cdf.ToScpi("INIT:IMM");
        }

        /// <summary>
        /// The value and unit are parsed with Number up to 8565 and with Number_8566 above it. The
        /// result is then written to the Span parameter.
        /// </summary>
        public void sp_n(string[] m)	// ##
        {
            double sp = 0.0;
            int n = Int32.Parse(m_gpsaParms["LegacyEmuMode"].Value.ToString().Substring(2, 4));
            if (n <= 8565)
                sp = m_utilities.Number(m[1], m[2]);
            else
                sp = m_utilities.Number_8566(m[1], m[2]);

            if (n <= 8565)
                (m_gpsaParms["Span"] as IFrequencyParameter).Value = sp;
            else
            {
                // Only model 8566 clamps the span at 22 GHz here; 8567 and 8568 are passed through
                // unchanged.
                if (n == 8566 && sp > 22 * Math.Pow(10, 9))
                    sp = 22 * Math.Pow(10, 9);
                
                // If the emulator is in 8566 mode and signal counting is on, we have to
                // request a blocking sweep after changing the span in order to have the
                // lock value for TD0 ready in time.
                if (m_markerControls.m_Markers[m_markerControls.ActiveMarker-1].SignalTrack)
                {
                    // ActiveMarker is one-based, hence the -1 index above. The mask save and
                    // restore bracket only the span change and the blocking sweep, so status
                    // reporting is silenced just for that interval.
                    byte mask = m_cdf.StatusByte.StatusByteMask;	//save off the current mask for the existing controller
                    m_cdf.EnableEOS(false);	//disable the EOS response message for remote
                    m_cdf.StatusByte.ResetAll(false);//reset the status byte for remote
                    m_cdf.StatusByte.StatusByteMask = 0;	//zero the mask so that status reporting will not assert the GPSA SRQ bit
                    (m_gpsaParms["Span"] as IFrequencyParameter).Value = sp;	//Set new span
                    // can't use DoGpsaCommand because the call to DoOperationComplete from MeasurementController
                    // when the first sweep completes is blocked until sweep return code is served.
                    m_cdf.TakeBlockingSweep();
                    m_cdf.StatusByte.StatusByteMask = mask;	//put the user's mask back for the next command
                    m_cdf.EnableEOS(true);	//re-enable the EOS response message for remote
                }
                else
                {
                    (m_gpsaParms["Span"] as IFrequencyParameter).Value = sp;
                }
            }
        }

        /// <summary>
        /// Handles span keywords, plus integer step counts above 8565. Unknown keywords change
        /// nothing.
        /// </summary>
        public void sp(string[] m)		// ##
        {
            IDoubleParameter span = m_gpsaParms["Span"] as IDoubleParameter;
            int n = Int32.Parse(m_gpsaParms["LegacyEmuMode"].Value.ToString().Substring(2, 4));

            string arg = m[1].ToUpper();

			// The current span is stored as lastSpan before any branch runs, even when the
			// argument is not recognized.
			m_State.lastSpan = span.Value;
            if (n <= 8565)
            {
                if ("FULL" == arg)
                {
                    IFrequencyParameter centerFrequency = m_gpsaParms["Center Frequency"] as IFrequencyParameter;
                    IFrequencyParameter startFrequency = m_gpsaParms["Start Frequency"] as IFrequencyParameter;
                    IFrequencyParameter stopFrequency = m_gpsaParms["Stop Frequency"] as IFrequencyParameter;
                    // Centre is the midpoint of the default start and stop frequencies, and span
                    // is their difference. For example, defaults of 0 Hz and 10 GHz give a 5 GHz
                    // centre and a 10 GHz span.
                    centerFrequency.Value = (startFrequency.DefaultValue + stopFrequency.DefaultValue) / 2;
                    span.Value = stopFrequency.DefaultValue - startFrequency.DefaultValue;
                }
                else if ("LAST" == arg)
                {
                    span.Value = span.PreviousValue;
                }
                else if ("ZERO" == arg)
                {
                    span.Value = 0.0;
                }
                else if ("DN" == arg)
                {
                    span.StepDown();
                }
                else if ("UP" == arg)
                {
                    span.StepUp();
                }
            }
            else
            {
                // The pattern is unanchored, so it succeeds whenever m[1] contains a digit, and
                // int.Parse then needs the whole token to be an integer. "-3" steps down three
                // times, and "0" does nothing.
                Regex r = new Regex(@"-?\d+");
                if (r.Match(m[1]).Success)
                {
                    int x = int.Parse(m[1]);
                    if (x > 0)
                    {
                        for (int i = 0; i < x; i++)
                            span.StepUp();
                    }
                    else if ((x != 0) && (x < 0))
                    {
                        for (int i = 0; i < Math.Abs(x); i++)
                            span.StepDown();
                    }
                }
                else
                {

                    // limitState is only consulted in the DN branch.
                    IEnumParameter limitState = m_gpsaParms["LegacyFreqLimits"] as IEnumParameter;
                    if ("FULL" == arg)
                    {
                        // In the above-8565 path FULL sets span to the parameter maximum instead
                        // of using the default start and stop frequencies.
                        span.Value = span.MaxValue;
                    }
                    // End of "FULL" with SP command
                    else if ("LAST" == arg)
                    {
                        span.Value = span.PreviousValue;
                    }
                    else if ("ZERO" == arg)
                    {
                        span.Value = 0.0;
                    }
                    else if ("DN" == arg)
                    {
                        // On the 8568 with free-running limits, a step that lands exactly on 1 GHz
                        // is followed by a second step down, so that value is skipped.
                        span.StepDown();
                        if ((n == 8568) && ((LegacyRBWVBWLimit)limitState.Value == LegacyRBWVBWLimit.FreeRunning) &&
                           (span.Value == 1000000000.0))
                            span.StepDown();
                    }
                    else if (("UP" == arg) && ((n != 8566) || (span.Value != 20000000000.0)))
                    {
                        // Reached unless the model is 8566 and the span is already exactly 20 GHz,
                        // so UP does not step past that value on the 8566.
                        span.StepUp();
                    }
                }
            }
        }

        /// <summary>
        /// Up to 8565 the span is always sent with SendFrequency. Above 8565 only spans of 1 GHz or
        /// more use it; smaller spans go out as plain hertz with one decimal, so 2500000 becomes
        /// "2500000.0".
        /// </summary>
        public void sp_q(string[] m)	// ! = ## Changed
        {
            IDoubleParameter span = m_gpsaParms["Span"] as IDoubleParameter;
            int n = Int32.Parse(m_gpsaParms["LegacyEmuMode"].Value.ToString().Substring(2, 4));
            if (n <= 8565)
                m_utilities.SendFrequency(span.Value);
            else
            {
                if (span.Value >= 1000000000.0)
                    m_utilities.SendFrequency(span.Value);
                else
                    m_cdf.ToTransport(span.Value.ToString("0.0"));
            }
        }

        /// <summary>
        /// m[1] must parse as a byte from 0 to 255, or byte.Parse throws before any service request
        /// is made.
        /// </summary>
        public void srq(string[] m)
        {
            m_cdf.StatusByte.RequestService(byte.Parse(m[1]));
        }

        /// <summary>
        /// The value and unit are parsed by model as in sp_n and written directly to the Center
        /// Frequency Step parameter.
        /// </summary>
        public void ss_n(string[] m)	// ##
        {
            double ss = 0.0;
            int n = Int32.Parse(m_gpsaParms["LegacyEmuMode"].Value.ToString().Substring(2, 4));
            if (n <= 8565)
                ss = m_utilities.Number(m[1], m[2]);
            else
                ss = m_utilities.Number_8566(m[1], m[2]);

            IFrequencyParameter ss1 = m_gpsaParms["Center Frequency Step"] as IFrequencyParameter;
            ss1.Value = ss;
        }

        /// <summary>
        /// An integer argument sends one SCPI step command per count, up for positive and down for
        /// negative. AUTO turns automatic stepping on, and any other text is translated by r2s and
        /// sent as the step value.
        /// </summary>
        public void ss(string[] m)		// ##! (Added !)
        {
            string arg = m[1].ToUpper();

            Regex r = new Regex(@"-?\d+");
            if (r.Match(m[1]).Success)
            {
                int x = int.Parse(m[1]);
                if (x > 0)
                {
                    for (int i = 0; i < x; i++)
                        m_cdf.ToScpi(":FREQ:CENT:STEP UP");
                }
                else if ((x != 0) && (x < 0))
                {
                    for (int i = 0; i < Math.Abs(x); i++)
                        m_cdf.ToScpi(":FREQ:CENT:STEP DOWN");
                }
            }
            else
            {
                if ("AUTO" == arg)
                    m_cdf.ToScpi(":FREQ:CENT:STEP:AUTO ON");
                else
                    m_cdf.ToScpi(":FREQ:CENT:STEP " + r2s(m[1]));
            }
        }

        /// <summary>
        /// Reports the current centre frequency step through SendFrequency.
        /// </summary>
        public void ss_q(string[] m)	// ! = ##
        {
            IFrequencyParameter ss = m_gpsaParms["Center Frequency Step"] as IFrequencyParameter;
            m_utilities.SendFrequency(ss.Value);
        }

        /// <summary>
        /// Up to 8565 the value is read as a time with ToSeconds; above that it is read with
        /// Number_8566. Either way it is assigned to the Sweep Time parameter.
        /// </summary>
        public void st_n(string[] m)		// ! ==##
        {
            double st = 0.0;
            int n = Int32.Parse(m_gpsaParms["LegacyEmuMode"].Value.ToString().Substring(2, 4));
            if (n <= 8565)
                st = m_utilities.ToSeconds(m[1], m[2]);
            else
                st = m_utilities.Number_8566(m[1], m[2]);

            ITimeParameter st1 = (ITimeParameter)m_gpsaParms["Sweep Time"];
            st1.Value = st;
        }

        /// <summary>
        /// Steps or sets sweep time. The current value is always read back by SCPI first, because
        /// both increment125 and m_sweepTimeUtil8566 step relative to it.
        /// </summary>
        public void st(string[] m)		// ##! (Added !)
        {
            string arg = m[1].ToUpper();
            int n = Int32.Parse(m_gpsaParms["LegacyEmuMode"].Value.ToString().Substring(2, 4));

            Regex r = new Regex(@"-?\d+");
            if (r.Match(m[1]).Success)
            {
                int x = int.Parse(m[1]);
                // The sweep time is queried even when the count is 0, though nothing is then sent.
                double y = double.Parse(m_cdf.QueryScpi(":SWE:TIME?"));
                if (x != 0)
                {
                    if (n <= 8565)
                    {
                        for (int i = 0; i < (Math.Abs(x)); i++)
                            y = increment125(y, x > 0 ? "UP" : "DN");
                        // The stepped value is written back only on this path; the above-8565
                        // branch leaves the write to GetNextValue's own code.
                        m_cdf.ToScpi(":SWE:TIME " + y.ToString());
                    }
                    else
                    {
                        // X-Series steps (8566 mode legacy only)
                        m_sweepTimeUtil8566.GetNextValue(y, x);
                    }
                }
            }
            else
            {
                if (arg == "AUTO")
                {
                    m_cdf.ToScpi(":SWE:TIME:AUTO ON");
                }
                else if (arg == "MAN")
                {
                    m_cdf.ToScpi(":SWE:TIME:AUTO OFF");
                }
                else
                {
                    double y = double.Parse(m_cdf.QueryScpi(":SWE:TIME?"));
                    if (n <= 8565)
                    {
                        // The raw m[1], not the uppercased arg, is passed to increment125 as the
                        // step direction.
                        m_cdf.ToScpi(":SWE:TIME " + increment125(y, m[1]));
                    }
                    else
                    {
                        // X-Series steps (8566 mode legacy only)
                        if (arg == "UP")
                            m_sweepTimeUtil8566.GetNextValue(y, 1);
                        else if (arg == "DN")
                            m_sweepTimeUtil8566.GetNextValue(y, -1);
                    }
                }
            }
        }

        /// <summary>
        /// Above 8565 the value is rounded to 1e-7 s by scaling, converting to Int64 (to nearest,
        /// ties to even) and dividing, so 0.012345678 becomes 0.0123457. Values of 1 s or more are
        /// then printed with three decimals, so 1.5 becomes "1.500".
        /// </summary>
        public void st_q(string[] m)	// ! = ##
        {
            ITimeParameter st = (ITimeParameter)m_gpsaParms["Sweep Time"];
            int n = Int32.Parse(m_gpsaParms["LegacyEmuMode"].Value.ToString().Substring(2, 4));
            if (n <= 8565)
                m_utilities.SendGeneric(st.Value);
            else
            {
                // X-Series 8566-mode has a different rounding scheme for sweep times
                double stVal = st.Value * 10000000;
                long stInt = Convert.ToInt64(stVal);
                stVal = stInt / 10000000.0;
                if (st.Value >= 1.0)
                    m_cdf.ToTransport(stVal.ToString("0.000"));
                else
                    m_utilities.SendGeneric(stVal);
            }

        }

        /// <summary>
        /// Sends the status byte, then reads it a second time for the bit 6 test (value 64). When
        /// that bit is set, the end-of-sweep, error and service request states are cleared and
        /// m_bClearError becomes true; otherwise only end-of-sweep is cleared and the flag becomes
        /// false.
        /// </summary>
        public void stb_q(string[] m)	// ##!
        {
            m_utilities.SendInteger(m_cdf.StatusByte.ReadStatusByte);

            // Check the status of the attention status bit (B6)
            byte status = m_cdf.StatusByte.ReadStatusByte;
            if ((status & 64) == 64)
            {
                m_cdf.StatusByte.EndSweepCleared();
                m_cdf.StatusByte.ErrorCleared();
                m_cdf.StatusByte.RequestServiceComplete();
                m_bClearError = true;
            }
            else
            {
                m_cdf.StatusByte.EndSweepCleared();

                m_bClearError = false;
            }
        }

        /// <summary>
        /// Computes a population standard deviation in integer display units as the square root of
        /// mean(y²) minus mean(y)². For example, 2,4,4,4,5,5,7,9 gives 232/8 - 5² = 4, whose root
        /// is 2.
        /// </summary>
        public void stdev(string[] m)		// ##!
        {
            string trace = m[1].ToUpper();
            // The buffer and the divisor both come from Sweep Points, so every slot is counted.
            // With zero points, both means are 0/0, and the reply is "NaN".
            int n = ((IIntParameter)m_gpsaParms["Sweep Points"]).Value;
            double[] data = new double[n];
            int actualPoints = this.m_traceControls.GetTraceData(m_utilities.String2TraceMapping(trace), data);
            int sum = 0;
            int sumSquared = 0;
            foreach (double d in data)
            {
                int iY = m_displayControls.YValToDisplayUnits(d);
                sum += iY;
                sumSquared += (iY * iY);
            }

            double stddev = 0;  // standard deviation

            double mean_squared;
            {
                double mean;
                mean_squared = (double)sumSquared / n;
                mean = (double)sum / n;
                stddev = Math.Sqrt(mean_squared - (mean * mean));
            }
            m_cdf.ToTransport(stddev.ToString());

        }

        /// <summary>
        /// Only TRA, TRB and TRC are accepted; any other name replies "0" and returns before any
        /// trace is read.
        /// </summary>
        public void sum(string[] m)	// ##! (Added !)
        {
            string trace = m[1].ToUpper();
            LegacyTraceMapping t = LegacyTraceMapping.Trace0;
            if (trace == "TRA") t = LegacyTraceMapping.Trace0;
            else if (trace == "TRB") t = LegacyTraceMapping.Trace1;
            else if (trace == "TRC") t = LegacyTraceMapping.Trace2;
            else
            {
                m_cdf.Comment("SUM command dosn't support custom trace names");
                m_cdf.ToTransport("0");
                return;
            }

            // The buffer length comes from m_instrument.SweepPoints, and each point is converted
            // to display units before being summed as a double.
            double[] data = new double[m_instrument.SweepPoints];
            this.m_traceControls.GetTraceData(t, data);

            double sum = 0.0;
            for (int i = 0; i < data.Length; i++)
                sum += (m_displayControls.YValToDisplayUnits(data[i]));

            m_utilities.SendGeneric(sum);

        }

        /// <summary>
        /// The argument is translated by r2s and sent as the sweep time auto rule.
        /// </summary>
        public void swpcpl(string[] m)		// ! = ##
        {
			m_cdf.ToScpi(":SWE:TIME:AUTO:RUL " + r2s(m[1]));
        }

        /// <summary>
        /// A NORM rule is reported as "SA"; any other reply is reported as "SR".
        /// </summary>
        public void swpcpl_q(string[] m)	// # Changed
        {
            m_cdf.ToTransport((m_cdf.QueryScpi(":SWE:TIME:AUTO:RUL?") == "NORM") ? "SA" : "SR");
        }

        /// <summary>
        /// Clears both threshold flags in m_State and sends nothing to the instrument.
        /// </summary>
        public void t0(string[] m)			// ##
        {
            m_State.thresholdOn = false;
            m_State.thresholdLineOn = false;
        }

        /// <summary>
        /// T1 through T4 each select a single trigger source with one SCPI command: immediate,
        /// line, external 1 and video.
        /// </summary>
        public void t1(string[] m)			// ##
        {
            m_cdf.ToScpi(":TRIG:SOUR IMM");
        }

        public void t2(string[] m)			// ##
        {
            m_cdf.ToScpi(":TRIG:SOUR LINE");
        }

        public void t3(string[] m)			// ##
        {
            m_cdf.ToScpi(":TRIG:SOUR EXT1");
        }

        public void t4(string[] m)			// ##
        {
            m_cdf.ToScpi(":TRIG:SOUR VID");
        }

        /// <summary>
        /// T7 and T8 set the gate control to level and to edge respectively.
        /// </summary>
        public void t7(string[] m)			// ##
        {
            m_cdf.ToScpi(":SWE:EGAT:CONT LEV");
        }

        public void t8(string[] m)			// ##
        {
            m_cdf.ToScpi(":SWE:EGAT:CONT EDGE");
        }

        /// <summary>
        /// m[1] is matched case-sensitively against single letters; an unmatched letter leaves the
        /// stored trace format unchanged.
        /// </summary>
        public void tdf(string[] m)			// ##
        {
            switch (m[1])
            {
                case "P":
                    m_State.traceFormat = LegacyTraceFormat.Positive;
                    break;
                case "A":
                    m_State.traceFormat = LegacyTraceFormat.Absolute;
                    break;
                case "I":
                    m_State.traceFormat = LegacyTraceFormat.Inverted;
                    break;
                case "M":
                    m_State.traceFormat = LegacyTraceFormat.Magnified;
                    break;
                case "B":
                    m_State.traceFormat = LegacyTraceFormat.Bilog;
                    break;
            }
        }

        /// <summary>
        /// Replies with the enum member name, such as "Positive", not the single letter that tdf
        /// accepts.
        /// </summary>
        public void tdf_q(string[] m)       // ##
        {
            m_cdf.ToTransport(m_State.traceFormat.ToString());
        }

        /// <summary>
        /// The parameterless form behaves as the MKPT path, using only mkptValue.
        /// </summary>
        private void enableThreshold()
        {
            enableThreshold(false);
        }

        /// <summary>
        /// Up to 8565, PeakThreshold is set to mkptValue, or for TH calls to the larger of thValue
        /// and mkptValue; for example, -60 and -70 give -60. Above 8565, only the two threshold
        /// flags are turned on, and PeakThreshold is left untouched.
        /// </summary>
        private void enableThreshold(bool bFromTH)
        {
            int n = Int32.Parse(m_gpsaParms["LegacyEmuMode"].Value.ToString().Substring(2, 4));
            if (n <= 8565)
            {
                double smallVal;
                // calls from TH and MKPT commands behave differently.
                if (bFromTH)
                {
                    // Take the larger of threshold value and marker value
                    smallVal = (m_State.thValue > m_State.mkptValue) ? m_State.thValue : m_State.mkptValue;
                }
                else
                    smallVal = m_State.mkptValue;

                IDoubleParameter peakThreshold = (IDoubleParameter)m_gpsaParms["PeakThreshold"];
                peakThreshold.Value = smallVal;

                if (!m_State.thresholdOn856x)
                    m_State.thresholdOn856x = true;
            }
            else
            {
                if (!m_State.thresholdOn)
                    m_State.thresholdOn = true;
                if (!m_State.thresholdLineOn)
                    m_State.thresholdLineOn = true;

            }
        }

        /// <summary>
        /// Up to 8565 the argument is converted with ToDBM, and RLCThState is set. Above 8565 it is
        /// converted with ToDBM_8566 using the formatted Y Axis Unit text. Both paths apply the
        /// value through the TH branch of enableThreshold.
        /// </summary>
        public void th_n(string[] m)		// ##
        {
            int n = Int32.Parse(m_gpsaParms["LegacyEmuMode"].Value.ToString().Substring(2, 4));
            if (n <= 8565)
            {
                m_State.thresholdOn856x = true;
                m_State.thValue = m_utilities.ToDBM(m[1], m[2]);
                enableThreshold(true);

                RLCThState = true;
            }
            else
            {
                IAmplitudeUnitParameter displayUnits = m_gpsaParms["Y Axis Unit"] as IAmplitudeUnitParameter;
                string displayUnitsString = displayUnits.FormattedValue.ToString();
                m_State.thValue = m_utilities.ToDBM_8566(m[1], m[2], displayUnitsString, false);
                enableThreshold(true);
            }
        }

        public void th(string[] m)		// ##
        {
            // Sensitivity is the display scale per division, so the threshold moves in divisions
            // rather than fixed dB.
            double sensitivity = m_utilities.Number(m_cdf.QueryScpi(":DISP:WIND:TRAC:Y:PDIV?"), "");

            string arg = m[1].ToUpper();

            Regex r = new Regex(@"-?\d+");
            if (r.Match(arg).Success)
            {
                // can't use standard step function because it needs to step in display units rather than dBm
                int x = int.Parse(m[1]);
                // A count moves the threshold that many divisions; at 10 dB per division, "-2"
                // lowers thValue by 20.
                m_State.thValue += x * sensitivity;
                enableThreshold(true);

                int n = Int32.Parse(m_gpsaParms["LegacyEmuMode"].Value.ToString().Substring(2, 4));
                if (n <= 8565)
                {
                    RLCThState = true;
                }
            }
            else if (arg == "OFF")
            {
                // OFF clears the flags but keeps thValue, so a later step or query still starts
                // from the old level.
                m_State.thresholdOn = false;
                m_State.thresholdLineOn = false;

                int n = Int32.Parse(m_gpsaParms["LegacyEmuMode"].Value.ToString().Substring(2, 4));
                if (n <= 8565)
                {
                    RLCThState = false;
                }
            }
            else
            {
                // Words other than UP and DN leave thValue unchanged but still enable the
                // threshold.
                if (arg == "UP")
                    m_State.thValue += sensitivity;
                else if (arg == "DN")
                    m_State.thValue -= sensitivity;
                enableThreshold(true);

                int n = Int32.Parse(m_gpsaParms["LegacyEmuMode"].Value.ToString().Substring(2, 4));
                if (n <= 8565)
                {
                    RLCThState = true;
                }
            }
        }

        /// <summary>
        /// legacy mode emulation for 8562
        /// </summary>
        public bool RLCThState
        {
            // Each access looks up the RLCThState parameter by name, and nothing is cached here,
            // so the property always mirrors the parameter store.
            get
            {
                IBooleanParameter state = m_gpsaParms["RLCThState"] as IBooleanParameter;
                return state.Value;
            }
            set
            {
                IBooleanParameter state = m_gpsaParms["RLCThState"] as IBooleanParameter;
                state.Value = value;
            }
        }

        public void th_q(string[] m)		// ##
        {
            // The stored dBm value is converted to the current units through its text form and
            // then sent as a power.
            m_utilities.SendPower(m_utilities.FromDBM(m_State.thValue.ToString()));
        }

        /// <summary>
        /// ON and OFF set the trace threshold, its line and the RLCTheState parameter together; any
        /// other argument changes none of them.
        /// </summary>
        public void the(string[] m)
        {
            IBooleanParameter RLCTheState = m_gpsaParms["RLCTheState"] as IBooleanParameter;

            string arg = m[1].ToUpper();
            if (arg == "ON")
            {
                m_traceThesholdOn.Value = true;
                m_traceThesholdLineState.Value = true;
                RLCTheState.Value = true;
            }

            else if (arg == "OFF")
            {
                m_traceThesholdOn.Value = false;
                m_traceThesholdLineState.Value = false;
                RLCTheState.Value = false;
            }
        }

        public void the_q(string[] m)
        {
            // The reply reflects the RLCTheState parameter, not m_traceThesholdOn.
            IBooleanParameter RLCTheState = m_gpsaParms["RLCTheState"] as IBooleanParameter;
            if (RLCTheState.Value == true)
                m_cdf.ToTransport("ON");
            else
                m_cdf.ToTransport("OFF");
        }


        public void timedate(string[] m)  // ##
		{
		}

        /// <summary>
        /// m[1] must hold at least twelve characters, as YYMMDD followed by HHMMSS. m[1] is
        /// overwritten in the caller's array, first for setdate and then for settime, so the array
        /// ends up holding the time part.
        /// </summary>
        public void timedate_n(string[] m)  // ##
		{
			string datePart = m[1].Substring(0, 6);
			string timePart = m[1].Substring(6, 6);
			m[1] = datePart;
			setdate(m);
			m[1] = timePart;
			settime(m);
		}

        public void timedate_q(string[] m)  // ##
        {
            // Builds a twelve-character reply: YYMMDD with the century digits dropped, followed by
            // HHMMSS.
            string response = translateDateTime(m_cdf.QueryScpi(":SYST:DATE?")).Substring(2);
            response += translateDateTime(m_cdf.QueryScpi(":SYST:TIME?"));
            m_cdf.ToTransport(response);
        }

        public void title(string[] m)		// ##
        {
            // The title text comes from m[2] and is wrapped in double quotes; m[1] is not used.
            m_cdf.ToScpi(":DISP:ANN:TITL:DATA \"" + m[2] + "\"");
        }

        public void tm(string[] m)			// ##
        {
            // Trigger delay is switched off only when CompareTo returns 1, that is, when the
            // translated source sorts after "FREE". A value equal to "FREE" leaves the delay
            // alone.
            if (r2s(m[1]).CompareTo("FREE") == 1)
            {
                m_cdf.ToScpi(":TRIG:DEL:STATE 0");
            }
            m_cdf.ToScpi(":TRIG:SOUR " + r2s(m[1]));
        }

        public void tm_q(string[] m)		// ##
        {
            // The SCPI trigger source reply is translated back to its legacy name by S2R.
            m_cdf.ToTransport(m_utilities.S2R(m_cdf.QueryScpi(":TRIG:SOUR?")));
        }

        public void ta_q(string[] m)	// ##
        {
            bool bIncludeClearWrite = true;
            // The TA query includes clear-write traces, so it passes true to the shared TA and TRA
            // query routine.
            DoTaTraQ(m, bIncludeClearWrite);
        }

        public void tra_n(string[] m)		// ##
        {
            // A null result means the ASCII trace data could not be parsed; an error is posted and
            // nothing is loaded.
            System.Tuple<string, int> parms = ExtractTraceAsciiData(m, "TRA");
            if (parms == null)
            {
                m_message.PostErrorMsg(ScpiStatusNumber.ParameterError, "Invalid parameter for TRA");
                return;
            }
            // The parsed data is appended to a TRACE1 SCPI prefix and loaded as trace A.
            LoadTrace("TRA", ":TRACe TRACE1," + parms.Item1);

        }
    }
}
