/*
 * Handles the emulated remote commands from marker peak, noise, trace and type, through mixer
 * level, marker table, normalize, noise correction and display output format, to occupied power.
 * Each handler receives the parsed command as a string array, where index 1 is the first argument
 * and index 2 a unit. Most handlers read and write named entries of the shared m_gpsaParms
 * collection, act on the active marker through m_markerControls, or forward SCPI through m_cdf.
 * Query handlers (the _q suffix) answer through m_cdf.ToTransport or the m_utilities Send helpers.
 * Several handlers parse a model number from the LegacyEmuMode name and pick an older (up to 8565)
 * or newer reply style.
 */
using System;
using Agilent.SA.GpsaTypes;
using Agilent.SA.Types;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using Agilent.SA.Rlbc;
using Agilent.SA.Dsp;
using Agilent.SA.Instrument.Shared;
using Agilent.SA.InstInterfaces;
using Keysight.SA.Data;
using Agilent.SA.GPSA;


namespace Agilent.SA.Rlbc
{
    /// <summary>
    /// Congtains implementation method and data for remote interface commands
    /// </summary>
    public partial class Router
    {
        //----------------------------------mk-------------------------------------
        public void mkmcf(string[] m)
        {
            // Acts only on a delta marker; any other mode returns without changing the center
            // frequency.
            if (m_markerControls.GetActiveMarker.Mode != LegacyMarkerMode.Delta)
            {
                return;
            }

            // The center sent is DeltaXValue plus half of RefXValue; for example 1e9 and 2e6 give
            // ":FREQ:CENT 1001000000".
            double start = m_markerControls.GetActiveMarker.DeltaXValue;
            double delta = m_markerControls.GetActiveMarker.RefXValue;
            m_cdf.ToScpi(":FREQ:CENT " + ((start + delta / 2.0)));
        }

        public void mkmin(string[] m)
        {
            // Maps the trace number from FindTrace to a trace keyword: 3 gives TRC, 2 gives TRB,
            // and any other value gives TRA. The marker is then bound to that trace before the
            // minimum search runs on it.
            int traceRef = FindTrace();
            string tk = "TRC";

            if (traceRef == 3)
            {
                tk = "TRC";
            }
            else if (traceRef == 2)
            {
                tk = "TRB";
            }
            else
            {
                tk = "TRA";

            }

            traceMarker(tk);
            m_markerControls.GetActiveMarker.DoMinSearch();
        }

        public void mkn(string[] m)
        {
            // CreateMarker is called first so an active marker exists before its mode is read.
            m_markerControls.CreateMarker(LegacyMarkerMode.Normal);

            //force normal mode for emulation
            if (m_markerControls.GetActiveMarker.Mode == LegacyMarkerMode.Delta)
            {
                m_markerControls.GetActiveMarker.Mode = LegacyMarkerMode.Normal;
            }

            // When an argument follows the command, the whole array goes to mkf, so the marker is
            // also placed at that frequency.
            if (m.Length > 1 && m[1].Length > 0)
            {
                mkf(m);
            }
        }

        public void mkn_n(string[] m)
        {
            m_markerControls.CreateMarker(LegacyMarkerMode.Normal);
            //force normal mode for emulation
            if (m_markerControls.GetActiveMarker.Mode == LegacyMarkerMode.Delta)
            {
                m_markerControls.GetActiveMarker.Mode = LegacyMarkerMode.Normal;
            }

            // In zero span the argument is a time and goes to mkt_n; otherwise mkf_n reads it as a
            // frequency.
            if (((IBooleanParameter)m_gpsaParms["ZeroSpanBoolean"]).Value)
            {
                mkt_n(m);
                return;
            }
            mkf_n(m);
        }

        public void mkn_q(string[] m)
        {
            //force normal mode for emulation
            if (m_markerControls.GetActiveMarker.Mode == LegacyMarkerMode.Delta)
            {
                m_markerControls.GetActiveMarker.Mode = LegacyMarkerMode.Normal;
            }

            // Outside zero span the reply is the marker frequency, using the counted value when
            // frequency counting is on. In zero span the reply comes from cf_q.
            if (!((IBooleanParameter)m_gpsaParms["ZeroSpanBoolean"]).Value)
            {
                LegacyMarker cm = m_markerControls.CreateMarker(LegacyMarkerMode.Normal);
                if (cm.FrequencyCount)
                {
                    m_utilities.SendFrequency(m_markerControls.GetActiveMarker.XCountValue);
                }
                else
                {
                    m_utilities.SendFrequency(m_markerControls.GetActiveMarker.XValue);
                }
            }
            else
            {

                cf_q(m);
            }

        }

        public void mknoise(string[] m)
        {
            // The four characters starting at index 2 of the emulation mode name are parsed as a
            // model number. int.Parse throws if those characters are not digits.
            int val = int.Parse(((IEnumParameter)m_gpsaParms["LegacyEmuMode"]).Value.ToString().Substring(2, 4));
            IEnumParameter amParm = m_gpsaParms["Average Type"] as IEnumParameter;
            IBooleanParameter mkNoiseStState = m_gpsaParms["RLCMkNoiseState"] as IBooleanParameter;

            // "ON" is matched without regard to case and "1" exactly; any other argument,
            // including "0", takes the off branch.
            if (m[1].ToUpper() == "ON" || m[1] == "1")
            {
                mkNoiseStState.Value = true;
                // Turning noise on sets the sample detector, power averaging and band power on the
                // marker, and sets the RLCMkNoiseState flag that mknoise_q reports.
                setDetector("SMP");

                amParm.Value = AverageType.PowerAverage;

                m_markerControls.CreateMarker(LegacyMarkerMode.Normal).Function = BandFunctionMode.BandPower;

            }
            else
            {
                IEnumParameter detParam = m_gpsaParms["RLCCurrentDetector"] as IEnumParameter;

                // For models up to 8565 the detector saved in RLCCurrentDetector is restored.
                // Newer models always go back to the normal detector, and that saved value is
                // overwritten with Normal.
                if (val <= 8565)
                {
                    //off state
                    setDetector(m_utilities.DetectorTypeToLegacyString((Detector)detParam.Value));
                }
                else
                {
                    setDetector("NRM");
                    detParam.Value = Detector.Normal;
                }

                m_markerControls.CreateMarker(LegacyMarkerMode.Normal).Function = BandFunctionMode.None;
                mkNoiseStState.Value = false;
            }

        }

        public void mknoise_q(string[] m)
        {
            IBooleanParameter mkNoiseState = m_gpsaParms["RLCMkNoiseState"] as IBooleanParameter;

            int val = int.Parse(((IEnumParameter)m_gpsaParms["LegacyEmuMode"]).Value.ToString().Substring(2, 4));
            // Models up to 8565 answer "1" or "0"; newer models answer "ON" or "OFF".
            if (val <= 8565)
            {
                m_cdf.ToTransport(mkNoiseState.Value ? "1" : "0");
            }
            else
            {
                m_cdf.ToTransport(mkNoiseState.Value ? "ON" : "OFF");
            }
        }

        public void mkoff(string[] m)
        {
            // Only "ALL" (any case) turns off every marker; any other argument turns off just the
            // active marker.
            if (m[1].ToUpper() == "ALL")
            {
                m_markerControls.DisableAllMarkers();
            }
            else
            {
                m_markerControls.DisableMarker();
            }
        }

        public void mkp(string[] m)
        {
            LegacyMarker cm = m_markerControls.GetActiveMarker;
            m_markerControls.EnableMarker();
            // The argument is a position in display units. Values above MaxDisplayUnit are clamped
            // to it, while values below are passed through unchanged.
            int val = (int)m_utilities.Number(m[1], "");
            if (val > m_instrument.MaxDisplayUnit)
            {
                val = m_instrument.MaxDisplayUnit;
            }

            IDoubleParameterArray markXBase = (IDoubleParameterArray)m_gpsaParms["MarkerXBase"];
            IBooleanParameter isZeroSpan = (IBooleanParameter)m_gpsaParms["ZeroSpanBoolean"];


            // A fixed marker is placed by writing MarkerXBase at the ActualMarker index. Other
            // markers are placed by setting XValue. Zero span converts display units to time,
            // otherwise to frequency. The delta flag is passed only for the non-fixed paths.
            if (cm.Mode == LegacyMarkerMode.Fixed)
            {
                if (isZeroSpan.Value)
                {
                    double newVal = m_displayControls.XTimeValFromDisplayUnits(val, false);
                    markXBase[m_markerControls.ActualMarker].Value = newVal;
                }
                else
                {
                    double newVal = m_displayControls.XValFromDisplayUnits(val, false);
                    markXBase[m_markerControls.ActualMarker].Value = newVal;
                }
            }
            else if (isZeroSpan.Value)
            {
                double newVal = m_displayControls.XTimeValFromDisplayUnits(val, cm.Mode == LegacyMarkerMode.Delta);
                cm.XValue = newVal;
            }
            else
            {
                double newVal = m_displayControls.XValFromDisplayUnits(val, cm.Mode == LegacyMarkerMode.Delta);
                cm.XValue = newVal;
            }
        }


        public void mkp_q(string[] m)
        {
            LegacyMarker cm = m_markerControls.GetActiveMarker;
            // The active marker is enabled before its position is read, so this query also turns
            // the marker on.
            m_markerControls.EnableMarker();
            int val = 0;
            IBooleanParameter isZeroSpan = (IBooleanParameter)m_gpsaParms["ZeroSpanBoolean"];

            double displayVal = 0;
            displayVal = m_markerControls.GetActiveMarker.XValue;

            // The reverse of mkp: the marker X is converted to display units, as time in zero span
            // or as frequency otherwise, and sent as an integer string.
            if (isZeroSpan.Value)
            {
                val = m_displayControls.XTimeValToDisplayUnits(cm.XValue, cm.Mode == LegacyMarkerMode.Delta);
            }
            else
            {

                val = m_displayControls.XValToDisplayUnits(displayVal, cm.Mode == LegacyMarkerMode.Delta);
            }
            m_cdf.ToTransport(val.ToString());
        }


        public void mkpk(string[] m)
        {
            // The marker is bound to the trace found by FindTrace, mapped in the same way as in
            // mkmin, before any peak search.
            int traceRef = FindTrace();
            string tk = "TRC";

            if (traceRef == 3)
            {
                tk = "TRC";
            }
            else if (traceRef == 2)
            {
                tk = "TRB";
            }
            else
            {
                tk = "TRA";

            }

            traceMarker(tk);

            // The current excursion and threshold states are saved so they can be turned off for a
            // single maximum search and restored afterwards.
            IBooleanParameter peakExcursionOn = m_gpsaParms["PeakExcursionOn"] as IBooleanParameter;
            bool peCurSt = peakExcursionOn.Value;
            IBooleanParameter peakThresholdOn = m_gpsaParms["PeakThresholdOn"] as IBooleanParameter;
            bool thCurSt = peakThresholdOn.Value;

            IBooleanParameter peakLineState = m_gpsaParms["PeakThreshLineState"] as IBooleanParameter;
            int val = int.Parse(((IEnumParameter)m_gpsaParms["LegacyEmuMode"]).Value.ToString().Substring(2, 4));

            switch (m[1].ToUpper())
            {
                // An empty argument runs the same highest-peak search as "HI".
                case "HI":
                case "":
                    // Models up to 8565 suspend only peak excursion around the search. Newer
                    // models also suspend the threshold and resync the threshold line state when
                    // it is restored.
                    if (val <= 8565)
                    {
                        if (peCurSt)
                        {
                            peakExcursionOn.Value = false;
                        }
                        m_markerControls.CreateMarker(LegacyMarkerMode.Normal).DoPeakSearch();
                        if (peCurSt)
                        {
                            peakExcursionOn.Value = true;
                        }
                    }
                    else
                    {
                        //8566,7 detects peakExcursion and Threshold.. just to say on and off
                        // so have to turn them off to basically do a one Max Search,
                        //then back on at the end
                        if (peCurSt)
                        {
                            peakExcursionOn.Value = false;
                        }

                        if (thCurSt)
                        {
                            peakThresholdOn.Value = false;
                        }

                        m_markerControls.CreateMarker(LegacyMarkerMode.Normal).DoPeakSearch();

                        if (peCurSt)
                        {
                            peakExcursionOn.Value = true;
                        }

                        if (thCurSt)
                        {
                            peakThresholdOn.Value = true;
                            peakLineState.Value = peakThresholdOn.Value;// Explicitly flipping this parameter for there is no handler to do it now.
                        }
                    }
                    break;
                case "NH":

                    // For next peak, only models up to 8565 suspend and restore peak excursion;
                    // newer models search with the criteria as set.
                    if (val <= 8565)
                    {
                        if (peCurSt)
                        {
                            peakExcursionOn.Value = false;
                        }

                        m_markerControls.CreateMarker(LegacyMarkerMode.Normal).DoNextPeak();
                        if (peCurSt)
                        {
                            peakExcursionOn.Value = true;
                        }
                    }
                    else
                    {
                        m_markerControls.CreateMarker(LegacyMarkerMode.Normal).DoNextPeak();
                    }
                    break;

                case "NR":
                    m_markerControls.CreateMarker(LegacyMarkerMode.Normal).DoNextPeakRight();
                    break;

                case "NL":
                    m_markerControls.CreateMarker(LegacyMarkerMode.Normal).DoNextPeakLeft();
                    // Unrecognized arguments do nothing here, but the marker has already been
                    // moved to the trace above.
                    break;
            }
        }

        public void mkpt_n(string[] m)
        {
            // The threshold value is stored and applied only for models up to 8565; on newer
            // models this command has no effect.
            int val = int.Parse(((IEnumParameter)m_gpsaParms["LegacyEmuMode"]).Value.ToString().Substring(2, 4));
            if (val <= 8565)
            {
                m_State.mkptValue = m_utilities.Number(m[1], "");
                enableThreshold();
            }
        }

        public void mkpt(string[] m)
        {
            int val = int.Parse(((IEnumParameter)m_gpsaParms["LegacyEmuMode"]).Value.ToString().Substring(2, 4));

            // "UP" and "DN" move the stored threshold by 10 units. enableThreshold runs for any
            // argument, so an unknown one re-applies the unchanged value.
            if (val <= 8565)
            {
                if (m[1].ToUpper() == "UP")
                {
                    m_State.mkptValue = m_State.mkptValue + 10;
                }
                else if (m[1].ToUpper() == "DN")
                {
                    m_State.mkptValue = m_State.mkptValue - 10;
                }

                enableThreshold();
            }
        }
        public void mkpt_q(string[] m)
        {
            // Sends the stored threshold value whatever the emulated model.
            m_utilities.SendGeneric(m_State.mkptValue);
        }

        public void mkpx_n(string[] m)
        {
            // Sets the excursion directly to the parsed number, without the divisions scaling that
            // mkpx applies.
            m_markerControls.GetActiveMarker.PeakExcursion = m_utilities.Number((m[1]), "");
        }

        public void mkpx(string[] m)
        {
            m_markerControls.CreateMarker(LegacyMarkerMode.Normal);
            // The step is one Y scale division, with 10 used when the scale reads zero.
            double ampPerDivParam = ((IRelativeAmplitudeParameter)m_gpsaParms["YScalePerDiv"]).Value;
            if (0.0 == ampPerDivParam)
            {
                ampPerDivParam = 10.0;
            }
            Regex IntegerExpr = new Regex(@"-?\d+");
            double peakExcursion = 0.0;
            // An integer argument moves the excursion by that many divisions. For example, with an
            // excursion of 6 and 10 per division, "2" gives 26 and "-1" gives -4.
            if (IntegerExpr.Match(m[1]).Success) // Integer value. Treat as write to GPSA directly.
            {
                int intVal = Int32.Parse(m[1]);

                peakExcursion = m_markerControls.GetActiveMarker.PeakExcursion + intVal * ampPerDivParam;
            }
            else //UP/DN
            {
                // Any non-integer argument other than "UP" (any case) steps the excursion down by
                // one division.
                peakExcursion = m_markerControls.GetActiveMarker.PeakExcursion + ((m[1].ToUpper() == "UP") ? ampPerDivParam : -ampPerDivParam);
            }

            m_markerControls.GetActiveMarker.PeakExcursion = peakExcursion;
        }

        public void mkpx_q(string[] m)
        {
            m_utilities.SendGeneric(m_markerControls.GetActiveMarker.PeakExcursion);
        }

        public void mkread(string[] m)
        {
            // CreateMarker makes sure a normal marker exists before its readout setting is written
            // or read.
            LegacyMarker cm = m_markerControls.CreateMarker(LegacyMarkerMode.Normal);
            // String2MarkerReadOut turns the command text into the marker's readout setting.
            // mkread_q converts it back with MarkerReadOutToR2D2.
            cm.Reading = m_utilities.String2MarkerReadOut(m[1]);
        }

        public void mkread_q(string[] m)
        {
            LegacyMarker cm = m_markerControls.CreateMarker(LegacyMarkerMode.Normal);
            m_cdf.ToTransport(m_utilities.MarkerReadOutToR2D2(cm.Reading));
        }

        public void mkrl(string[] m)
        {
            m_markerControls.CreateMarker(LegacyMarkerMode.Normal);
            LegacyMarker cm = m_markerControls.GetActiveMarker;
            // Only a normal-mode marker sets the reference level; delta and other modes are left
            // alone.
            if (cm.Mode == LegacyMarkerMode.Normal)
            {
                // With band power on, the reference level is taken from the trace data rather than
                // from the marker reading. The marker's 1-based trace number minus one selects the
                // spectrum. FindIFromVal gives the bin for the marker X, and that bin's Y value is
                // sent as the reference level.
                if (BandFunctionMode.BandPower == cm.Function)
                {
                    double freq = cm.XValue;
                    LegacyTraceMapping linkedTrace = (LegacyTraceMapping)((int)cm.Trace - 1);
                    double[] dBmvalue = m_traceControls.GetSpectrum(linkedTrace).Y;
                    int nIndex = m_traceControls.GetSpectrum(linkedTrace).FindIFromVal(freq);
                    double refLev = dBmvalue[nIndex];
                    m_cdf.ToScpi(":DISP:WIND:TRAC:Y:RLEV " + refLev);
                }
                else
                {
                    cm.DoMarkerToRefLevel();
                }
            }
        }

        public void mksp(string[] m)
        {
            // Only a delta marker can set the span. After that, its mode is set to Off and then to
            // Normal, leaving a plain normal marker.
            if (m_markerControls.GetActiveMarker.Mode == LegacyMarkerMode.Delta)
            {
                m_markerControls.GetActiveMarker.DoMarkerToSpan();
                m_markerControls.GetActiveMarker.Mode = LegacyMarkerMode.Off;
                m_markerControls.GetActiveMarker.Mode = LegacyMarkerMode.Normal;
            }
        }

        public void mkss(string[] m)
        {
            // Sets the center frequency step size from the active marker, creating a normal marker
            // first if needed.
            m_markerControls.CreateMarker(LegacyMarkerMode.Normal).DoMarkerToCFStep();
        }

        public void mkt_n(string[] m)
        {
            // In zero span, the value and unit are converted to seconds and set as the marker's X.
            if (((IBooleanParameter)m_gpsaParms["ZeroSpanBoolean"]).Value)
            {
                m_markerControls.CreateMarker(LegacyMarkerMode.Normal).XValue = m_utilities.ToSeconds(m[1], m[2]);
            }
            else
            {
                double xValue = 0.0;
                // Without zero span, a time is mapped onto the sweep by mkt; other units are read
                // as frequency.
                if (m[2] == "" || m[2] == "S" || m[2] == "SC" || m[2] == "SEC" || m[2] == "MS" || m[2] == "US")
                {
                    mkt(m);
                    return;
                }
                else
                {
                    xValue = m_utilities.Number(m[1], m[2]);
                }

                m_markerControls.CreateMarker(LegacyMarkerMode.Normal).XValue = xValue;
            }
        }

        public void mkt(string[] m)
        {
            // In zero span only "UP" and "DN" are handled, stepping the marker; other arguments do
            // nothing.
            bool isZeroSpan = ((IBooleanParameter)m_gpsaParms["ZeroSpanBoolean"]).Value;
            if (isZeroSpan)
            {
                if (m[1].ToUpper() == "UP")
                {
                    m_markerControls.CreateMarker(LegacyMarkerMode.Normal).StepUpX();
                }
                else if (m[1].ToUpper() == "DN")
                {
                    m_markerControls.CreateMarker(LegacyMarkerMode.Normal).StepDownX();
                }
            }
            else
            {
                // The "Span" value is read into StopFreq and used as the width of the sweep, not
                // as its end.
                double SweepTime = ((ITimeParameter)m_gpsaParms["Sweep Time"]).Value;
                double StartFreq = ((IFrequencyParameter)m_gpsaParms["Start Frequency UI"]).Value;
                double StopFreq = ((IFrequencyParameter)m_gpsaParms["Span"]).Value;
                double value = m_utilities.ToSeconds(r2s(m[1]), r2s(m[2]));
                // The time is mapped linearly across the sweep. For example, start 1 GHz, span 100
                // MHz, sweep time 50 ms and 25 ms give 1.05 GHz.
                double val = StartFreq + (StopFreq) * (value / SweepTime);
                m_markerControls.CreateMarker(LegacyMarkerMode.Normal).XValue = val;
            }
        }

        /// <summary>
        /// 8561: The units, Percent (PCT), Decibel below carrier (DBC), Absolute power 
        /// in dBm (DBM), and Actual power in Watts (WATT), are optional. If no units 
        /// are given, the current value is returned. The units for percent and for 
        /// absolute power are handled on the response message. The value transmitted 
        /// is always the value in dBm., regardless of setting.
        /// 
        /// 8560: The value is returned in dBm and in Hertz units. There are no optional units.
        /// 
        /// 8566: The query form (for example, “MKT?”) returns the value of only the 
        /// active marker. The query form with the optional unit (for example, “:MKT? S”) 
        /// returns the value from all of the markers, including its marker state.
        /// 
        /// 8566A/B: All analyzers - This command, in zero span and TD Zero Span measurement, 
        /// sets and queries the active marker's time position on the x-axis.
        /// 
        /// 8560 A/E-Series A full set of marker commands is available to those emulating the 
        /// HP 8560 A/E-Series on zero-span displays.
        /// 
        /// Compatibility Notes 
        ///     Emulation modes 8561, 8566, and 8560  tm1p[unit] 
        ///     The optional unit type is retained for compatibility, but is ignored.  
        ///     The instrument returns the R2D2 string in units of seconds. 
        ///     Emulation modes 8566 and 8560 :MKX[unit] 
        /// 
        /// The optional unit type is retained for compatibility, but is ignored. 
        /// The instrument returns the R2D2 string in units of Hertz. This command 
        /// is equivalent to :MKT in zero-span display. For compatibility, the query 
        /// form defaults to returning data for the active marker.
        /// </summary>
        /// <param name="m"></param>
        public void mkt_q(string[] m)
        {
            bool isZeroSpan = ((IBooleanParameter)m_gpsaParms["ZeroSpanBoolean"]).Value;
            if (isZeroSpan)
            {
                // In zero span, the marker X is sent as is, using the counted value when frequency
                // counting is on.
                if (m_markerControls.CreateMarker(LegacyMarkerMode.Normal).FrequencyCount)
                {
                    m_utilities.SendGeneric(m_markerControls.GetActiveMarker.XCountValue);
                }
                else
                {
                    m_utilities.SendGeneric(m_markerControls.GetActiveMarker.XValue);
                }
            }

            else
            {
                m_markerControls.CreateMarker(LegacyMarkerMode.Normal);
                LegacyMarker cm = m_markerControls.GetActiveMarker;
                double SweepTime = ((ITimeParameter)m_gpsaParms["Sweep Time"]).Value;
                double xVal = cm.XValue;
                double StartFreq = ((IFrequencyParameter)m_gpsaParms["Start Frequency UI"]).Value;
                double StopFreq = ((IFrequencyParameter)m_gpsaParms["Span"]).Value;
                // The reverse of mkt: with start 1 GHz, span 100 MHz, sweep time 50 ms and a
                // marker at 1.05 GHz, the reply is 0.025 s.
                double val = (SweepTime) * ((xVal - StartFreq) / (StopFreq));
                m_utilities.SendGeneric(val);
            }
        }

        public void mktrace(string[] m)
        {
            traceMarker(m[1].ToUpper());
        }

        void traceMarker(string strTrace)
        {
            // TRA, TRB and TRC (any case) map to traces 1, 2 and 3. Any other text falls back to
            // trace 1. The number is written for the ActualMarker entry of MarkerTraceNum.
            string str = strTrace.ToUpper();
            IIntParameterArray markerTrackTrance = (IIntParameterArray)m_gpsaParms["MarkerTraceNum"];
            int n = 1;
            if (str == "TRA")
            {
                n = 1;
            }
            else if (str == "TRB")
            {
                n = 2;
            }
            else if (str == "TRC")
            {
                n = 3;
            }
            else
            {
                n = 1;
            }


            markerTrackTrance[m_markerControls.ActualMarker].Value = n;
        }

        public void mktrace_q(string[] m)
        {
            IIntParameterArray markerTrackTrance = (IIntParameterArray)m_gpsaParms["MarkerTraceNum"];

            int val = int.Parse(((IEnumParameter)m_gpsaParms["LegacyEmuMode"]).Value.ToString().Substring(2, 4));
            // Models up to 8565 take the index from the active marker's GpsaNormal string minus
            // one, then send that array element's string form.
            if (val <= 8565)
            {
                int i = int.Parse(m_markerControls.GetActiveMarker.GpsaNormal);
                m_cdf.ToTransport(markerTrackTrance[i - 1].ToString());
            }
            else
            {
                // Newer models map the stored trace number back to TRA, TRB or TRC. Any other
                // number sends an empty string.
                int tn = markerTrackTrance[m_markerControls.ActualMarker].Value;
                string str = "";
                switch (tn)
                {
                    case 1:
                        str = "TRA";
                        break;
                    case 2:
                        str = "TRB";
                        break;
                    case 3:
                        str = "TRC";
                        break;
                }
                m_cdf.ToTransport(str);
            }
        }

        public void mktrack(string[] m)
        {
            // Only an exact "1" or "ON" turns tracking on; everything else, including lowercase
            // "on", turns it off.
            if (m[1].CompareTo("1") == 0 || m[1].CompareTo("ON") == 0)
            {
                m_markerControls.CreateMarker(LegacyMarkerMode.Normal).SignalTrack = true;
            }
            else
            {
                m_markerControls.CreateMarker(LegacyMarkerMode.Normal).SignalTrack = false;
            }
        }

        public void mktrack_q(string[] m)
        {
            int val = int.Parse(((IEnumParameter)m_gpsaParms["LegacyEmuMode"]).Value.ToString().Substring(2, 4));
            // Models up to 8565 answer "1" or "0"; newer models answer "ON" or "OFF".
            if (val <= 8565)
            {
                if (m_markerControls.GetActiveMarker.SignalTrack)
                {
                    m_cdf.ToTransport("1");
                }
                else
                {
                    m_cdf.ToTransport("0");
                }
            }
            else
            {
                if (m_markerControls.GetActiveMarker.SignalTrack)
                {
                    m_cdf.ToTransport("ON");
                }
                else
                {
                    m_cdf.ToTransport("OFF");
                }
            }
        }

        public void mktype(string[] m)
        {
            int am = m_markerControls.ActiveMarker;
            // MarkerMode is indexed at twice the zero-based active marker. For example, active
            // marker 3 uses entry 4.
            int i = (am - 1) * 2;
            IEnumParameterArray markerMode = m_gpsaParms["MarkerMode"] as IEnumParameterArray;
            IEnumParameter mtype = m_gpsaParms["LagacyMarkerType"] as IEnumParameter;

            switch (m[1].ToUpper())
            {
                case "PSN":
                    // PSN and AMP keep a Discrete mode and otherwise set Continuous. FIXED always
                    // sets Fixed. Unknown types leave both parameters unchanged.
                    if ((MarkerMode)markerMode[i].Value != MarkerMode.Discrete)
                    {
                        markerMode[i].Value = MarkerMode.Continuous;
                    }

                    mtype.Value = LegacyMarkerType.PSN;
                    break;

                case "FIXED":
                    markerMode[i].Value = MarkerMode.Fixed;
                    mtype.Value = LegacyMarkerType.FIXED;
                    break;

                case "AMP":
                    if ((MarkerMode)markerMode[i].Value != MarkerMode.Discrete)
                    {
                        markerMode[i].Value = MarkerMode.Continuous;
                    }

                    mtype.Value = LegacyMarkerType.AMP;
                    break;
            }
        }

        public void mktype_q(string[] m)
        {
            IEnumParameter mtype = m_gpsaParms["LagacyMarkerType"] as IEnumParameter;
            // The reply is the enum member name of the stored legacy marker type.
            LegacyMarkerType typevalue = (LegacyMarkerType)mtype.Value;
            String type = typevalue.ToString();
            m_cdf.ToTransport(type);
        }

        //-----------------------------------ml-----------------------------------
        public void ml_n(string[] m)
        {
            int val = int.Parse(((IEnumParameter)m_gpsaParms["LegacyEmuMode"]).Value.ToString().Substring(2, 4));

            double vALUE = 0.0;
            string unit = m[2].ToUpper();
            string value = m[1];
            // Models up to 8565 pass a DBM value straight through and convert any other unit with
            // ToDBM. Newer models convert with ToDBM_8566 against the current Y axis unit. The
            // mixer level is always sent in dBm.
            if (val <= 8565)
            {
                if (m[2].ToUpper() != "DBM")
                {
                    vALUE = m_utilities.ToDBM(value, unit);
                }
                else
                {
                    vALUE = double.Parse(m[1]);
                }
            }
            else
            {
                string unitNow = ((IAmplitudeUnitParameter)m_gpsaParms["Y Axis Unit"]).FormattedValue.ToString();
                vALUE = m_utilities.ToDBM_8566(value, unit, unitNow, true);
            }
            m_cdf.ToScpi(":POW:MIX:RANG " + (vALUE) + " dBm");
        }

        public void ml(string[] m)
        {
            Regex IntegerExpr = new Regex(@"-?\d+");
            // An integer argument is a step count. For example, 3 sends UP three times, -2 sends
            // DOWN twice, and 0 sends nothing.
            if (IntegerExpr.Match(m[1]).Success) // 1;  Integer value. Treat as write to GPSA directly.
            {
                int intVal = Int32.Parse(m[1]);

                if (intVal > 0)
                {
                    for (int i = 0; i < intVal; i++)
                    {
                        m_cdf.ToScpi(":POW:MIX:RANG UP");
                    }
                }
                else if (intVal != 0 && intVal < 0)//not DN , if intVal=0, do nothing
                {
                    for (int i = 0; i < Math.Abs(intVal); i++)
                    {
                        m_cdf.ToScpi(":POW:MIX:RANG DOWN");
                    }
                }
            }
            else
            {
                // A non-integer argument such as "UP" or "DN" is passed to the mixer range after
                // r2s conversion.
                m_cdf.ToScpi(":POW:MIX:RANG " + r2s(m[1]));
            }
        }

        public void ml_q(string[] m)
        {
            string scpiResponse;
            // When the power unit is not dBm, the queried mixer level is converted to dBm from
            // that unit before it is sent as an integer. Otherwise the SCPI reply is sent as is.
            if ("dBm" != m_cdf.QueryScpi(":UNIT:POW?"))
            {
                scpiResponse = m_cdf.QueryScpi(":POW:MIX:RANG?");
                string unitType = m_cdf.QueryScpi(":UNIT:POW?");
                double dblVal = m_utilities.ToDBM(scpiResponse, unitType);
                m_utilities.SendInteger(dblVal);
            }
            else
            {
                scpiResponse = m_cdf.QueryScpi(":POW:MIX:RANG?");
                m_utilities.SendInteger(scpiResponse);
            }
        }

        //--------------------mt------------------------------------------
        public void mt0(string[] m)
        {
            // Builds a two-element command array so mktrack sees "OFF" in index 1.
            mktrack(new string[] { "mt0", "OFF" });
        }

        public void mt1(string[] m)
        {
            // Builds a two-element command array so mktrack sees "ON" in index 1.
            mktrack(new string[] { "mt1", "ON" });
        }

        public void mton(string[] m)
        {
            m_cdf.ToScpi("CALC:MARK:TABL ON");
        }

        public void mtoff(string[] m)
        {
            m_cdf.ToScpi("CALC:MARK:TABL OFF");
        }

        public void mavcontrol(string[] m)
        {
            // Only "ON" and "OFF" (any case) change the default MAV setting; other arguments are
            // ignored.
            if (m[1].ToUpper() == "ON")
            {
                m_cdf.EnableDefaultMav(true);
            }
            else if (m[1].ToUpper() == "OFF")
            {
                m_cdf.EnableDefaultMav(false);
            }
        }

        public void mavcontrol_q(string[] m)
        {
            m_cdf.ToTransport(m_cdf.MavDefEnabled ? "ON" : "OFF");
        }

        public void normlize(string[] m)
        {
            // Turning on only sets the emulated math mode. Turning off also clears NormalizeState,
            // which normlize_q reports. Matching is case sensitive, and other arguments are
            // ignored.
            if (m[1] == "ON" || m[1] == "1")
            {
                m_State.mathMode = LegacyTraceMathMode.NORMalize;
            }
            else if (m[1] == "OFF" || m[1] == "0")
            {
                ((IBooleanParameter)m_gpsaParms["NormalizeState"]).Value = false;
                m_State.mathMode = LegacyTraceMathMode.Off;
            }
        }

        public void normlize_q(string[] m)
        {
            if (((IBooleanParameter)m_gpsaParms["NormalizeState"]).Value)
            {
                m_cdf.ToTransport("1");
            }
            else
            {
                m_cdf.ToTransport("0");
            }
        }

        //----------------------------------nr-----------------------
        public void nrpos(string[] m)
        {
            // "UP" and "DN" move the reference position by one. Matching is case sensitive, and
            // other arguments do nothing.
            if (m[1] == "UP")
            {
                IIntParameter nrPos = (IIntParameter)m_gpsaParms["NormalizeRefPosition"];
                nrPos.Value = nrPos.Value + 1;
            }
            else if (m[1] == "DN")
            {
                IIntParameter nrPos = (IIntParameter)m_gpsaParms["NormalizeRefPosition"];
                nrPos.Value = nrPos.Value - 1;
            }
        }

        public void nrpos_n(string[] m)
        {
            // The argument is parsed as a double and truncated toward zero, so "3.7" sets position
            // 3.
            double val = double.Parse(m[1]);
            IIntParameter nrPos = (IIntParameter)m_gpsaParms["NormalizeRefPosition"];
            nrPos.Value = (int)val;
        }

        public void nrpos_q(string[] m)
        {
            IIntParameter nrPos = (IIntParameter)m_gpsaParms["NormalizeRefPosition"];
            int val = nrPos.Value;
            m_cdf.ToTransport(val.ToString());
        }

        ///  
        /// NORMALIZE REFERENCE LEVEL
        /// 
        public void nrl(string[] m)
        {
            // "UP" and "DN" move the normalize reference level by 10. Matching is case sensitive.
            if (m[1] == "UP")
            {
                IRelativeAmplitudeParameter nrLvl = (IRelativeAmplitudeParameter)m_gpsaParms["NormalizeRefLevel"];
                nrLvl.Value = nrLvl.Value + 10;
            }
            else if (m[1] == "DN")
            {
                IRelativeAmplitudeParameter nrLvl = (IRelativeAmplitudeParameter)m_gpsaParms["NormalizeRefLevel"];
                nrLvl.Value = nrLvl.Value - 10;
            }
        }

        public void nrl_n(string[] m)
        {
            double val = double.Parse(m[1]);
            IRelativeAmplitudeParameter nrLvl = (IRelativeAmplitudeParameter)m_gpsaParms["NormalizeRefLevel"];
            nrLvl.Value = val;
        }

        public void nrl_q(string[] m)
        {
            IRelativeAmplitudeParameter nrLvl = (IRelativeAmplitudeParameter)m_gpsaParms["NormalizeRefLevel"];
            double val = nrLvl.Value;
            // The level is sent through SendShort, the reply helper this handler uses.
            m_utilities.SendShort(val);
        }

        //--------------------------------------nfe------------------

        public void nfe(string[] m)
        {
            IOnOffParameter nfeState = m_gpsaParms["NoiseCorrections"] as IOnOffParameter;

            // Only "ON" and "OFF" (any case) change noise corrections; other arguments are
            // ignored.
            if (m[1].ToUpper() == "ON")
            {
                nfeState.Value = OnOffValue.On;
            }
            else if (m[1].ToUpper() == "OFF")
            {
                nfeState.Value = OnOffValue.Off;
            }
        }

        public void nfe_q(string[] m)
        {
            IOnOffParameter nfeState = m_gpsaParms["NoiseCorrections"] as IOnOffParameter;
            // The reply is the upper-cased name of the on/off value.
            m_cdf.ToTransport((nfeState.Value.ToString()).ToUpper());
        }

        //----------------------------------o------------------
        //Display Output
        public void o1(string[] m)
        {
            // O1 and O3 set only the trace format. O2 and O4 both choose the frequency error table
            // and differ in the MDS format, Graph or Table.
            m_State.traceFormat = LegacyTraceFormat.FrequencyError;
        }

        public void o2(string[] m)
        {
            m_State.traceFormat = LegacyTraceFormat.FrequencyErrorTable;
            m_State.mdsFormat = LegacyMdsFormat.Graph;
        }

        public void o3(string[] m)
        {
            m_State.traceFormat = LegacyTraceFormat.Density;
        }

        public void o4(string[] m)
        {
            m_State.traceFormat = LegacyTraceFormat.FrequencyErrorTable;
            m_State.mdsFormat = LegacyMdsFormat.Table;

        }

        public void occup(string[] m)
        {
            // Stores the percentage as parsed, without range checking; occup_q reports it through
            // SendPower.
            m_State.occupiedPowerPercent = double.Parse(m[1]);
        }
        public void occup_q(string[] m)
        {
            m_utilities.SendPower(m_State.occupiedPowerPercent);
        }

        private double valFromYDiplayUnit(int unit)
        {
            IAmplitudeParameter refValue = (IAmplitudeParameter)m_gpsaParms["YRefValue"];
            IRelativeAmplitudeParameter yscalePerDiv = (IRelativeAmplitudeParameter)m_gpsaParms["YScalePerDiv"];
            // Converts a Y display unit to amplitude, with unit 1 at ten divisions below the
            // reference and each 100 units one division. For example, reference -10 and 10 per
            // division give -110 at unit 1 and -10 at unit 1001.
            double val = refValue.Value - 10 * yscalePerDiv.Value + yscalePerDiv.Value * (unit - 1) / (100.0);

            return val;

        }
    }
}
