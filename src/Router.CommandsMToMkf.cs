/*
 * Handles the legacy remote commands and queries for mixer mode and for markers: activation,
 * amplitude, bandwidth, center-to-marker, delta, reciprocal delta, frequency and frequency-counter
 * settings. Each handler takes the split command in m, where m[1] is usually the numeric text and
 * m[2] its unit, and acts on the shared m_gpsaParms parameter table and on m_markerControls.
 * Replies go out through m_cdf.ToTransport or the m_utilities send helpers. Many handlers branch
 * on the four-digit number parsed from the LegacyEmuMode value, with separate paths for values up
 * to 8565, for 8566 and for 8568. Some handlers call each other, such as mkbw_q calling mkn_n,
 * mkd_n and mkt_n, and mka_n and mkd calling CaclcuteMarkerPoint.
 */
using System;
using System.Diagnostics;

using Agilent.SA.GPSA;
using Agilent.SA.GPSAEngine;
using Agilent.SA.InstInterfaces;
using Agilent.SA.Rlbc;
using Agilent.SA.Types;

using System.Text.RegularExpressions;
using Agilent.SA.Dsp;
using Keysight.SA.Data;
using Keysight.Ccl.Api.UI;

using Agilent.SA.Measurements;

namespace Agilent.SA.Rlbc
{
    /// <summary>
    /// This class contains methods to handle Legacy Trace Data SCPI Quries.
    /// </summary>
    public partial class Router
    {
        /// <summary>
        /// Sets the mixer mode from m[1], so m must hold at least two entries. Only the INT and EXT
        /// paths exist, and any other text takes the INT path through the default label.
        /// </summary>
        public void mxrmode(string[] m)
        {
            // Characters 2 to 5 of the LegacyEmuMode value text are parsed as an integer, so that
            // text must be at least six characters long with digits there. Values of 8566 and
            // above leave every setting unchanged.
            int mode = int.Parse(((IEnumParameter)m_gpsaParms["LegacyEmuMode"]).Value.ToString().Substring(2, 4));
            if (mode >= 8566)
            {
                return;
            }
            IEnumParameter mxrMode = m_gpsaParms.SafeGet<IEnumParameter>("MXRMode");
            IEnumParameter InputPort = m_gpsaParms.SafeGet<IEnumParameter>("Input Port");
            IEnumParameter AREF = m_gpsaParms.SafeGet<IEnumParameter>("Input Aref");
            IBooleanParameterArray Amlitude = m_gpsaParms.SafeGet<IBooleanParameterArray>("AmpcorState");
            IFrequencyParameter startFrequencyUI = m_gpsaParms.SafeGet<IFrequencyParameter>("Start Frequency UI");
            IFrequencyParameter stopFrequencyUI = m_gpsaParms.SafeGet<IFrequencyParameter>("Stop Frequency UI");
            IFrequencyParameter startFrequency = m_gpsaParms.SafeGet<IFrequencyParameter>("Start Frequency");
            IFrequencyParameter stopFrequency = m_gpsaParms.SafeGet<IFrequencyParameter>("Stop Frequency");
            // The upper-casing lets "ext" and "Ext" match EXT.
            string arg = m[1].ToUpper();

            switch (arg)
            {
                default:
                case "INT":
                    // Stores the reply that mxrmode_q will send later.
                    _mxrmode_query = "INT";
                    mxrMode.Value = MXRModeType.Standard;
                    InputPort.Value = SignalInput.PortRF;
                    AREF.Value = RFCalibrator.Internal;
                    // Clears amplitude-correction entries 1 and 2, which the EXT path turns on.
                    Amlitude[1].Value = false;
                    Amlitude[2].Value = false;
                    // Resets all four start and stop frequency parameters to their defaults.
                    startFrequencyUI.Value = startFrequencyUI.DefaultValue;
                    startFrequency.Value = startFrequency.DefaultValue;
                    stopFrequencyUI.Value = stopFrequencyUI.DefaultValue;
                    stopFrequency.Value = stopFrequency.DefaultValue;
                    break;

                case "EXT":
                    _mxrmode_query = "EXT";
                    mxrMode.Value = MXRModeType.External;
                    InputPort.Value = SignalInput.Probe;
                    AREF.Value = RFCalibrator.Internal;
                    Amlitude[1].Value = true;
                    Amlitude[2].Value = true;
                    // In EXT the correction table in slot 2 gets a flat line. For example, with
                    // start 2 GHz, stop 3 GHz and CNVLOSS 30, X becomes {2e9, 3e9} and Y becomes
                    // {30, 30}.
                    IRelativeAmplitudeParameter cnvloss = (IRelativeAmplitudeParameter)m_gpsaParms["CNVLOSS"];
                    IListParameterArray AMPCORx = m_gpsaParms.SafeGet<IListParameterArray>("AmpcorX");
                    IListParameterArray AMPCORy = m_gpsaParms.SafeGet<IListParameterArray>("AmpcorY");
                    // The table is built from the current start and stop values before the lines
                    // below reset them to defaults, so moving the reset above this line would
                    // change the table's X points.
                    AMPCORx[2].Value = new ListValue(new double[] { startFrequency.Value, stopFrequency.Value });
                    AMPCORy[2].Value = new ListValue(new double[] { cnvloss.Value, cnvloss.Value });
                    startFrequencyUI.Value = startFrequencyUI.DefaultValue;
                    startFrequency.Value = startFrequency.DefaultValue;
                    stopFrequencyUI.Value = stopFrequencyUI.DefaultValue;
                    stopFrequency.Value = stopFrequency.DefaultValue;
                    break;
            }
        }

        /// <summary>
        /// Replies with the text stored by the last mxrmode call. Before any call it sends whatever
        /// _mxrmode_query holds at creation.
        /// </summary>
        public void mxrmode_q(string[] m)
        {
            m_cdf.ToTransport(_mxrmode_query);
        }

        /// <summary>
        /// ? Query the marker’s setting. 
        /// </summary>
        /// <param name="m"></param>
        public void mka(string[] m)
        {
            // Creates or selects a normal marker for its side effect in m_markerControls; the
            // returned object is not used.
            LegacyMarker mLoopFrequency = m_markerControls.CreateMarker(LegacyMarkerMode.Normal);
        }

        /// <summary>
        /// ? Query the marker’s setting. 
        /// </summary>
        /// <param name="m"></param>
        public void mka_q(string[] m)
        {
            // Passes null, so ma must not read its argument on this path.
            ma(null);
        }

        /// <summary>
        /// Moves or sets the active marker by amplitude level m[1], which must parse as a double.
        /// </summary>
        public void mka_n(string[] m)
        {
            double level = double.Parse(m[1]);
            Agilent.SA.Measurements.ScaleTypeEnumParam scaleType = (Agilent.SA.Measurements.ScaleTypeEnumParam)m_gpsaParms["Y Scale Type"];
            // A linear Y scale ends the command with no change.
            if(scaleType.Value == ScaleType.Linear)
            {
                return;
            }
            // Maps the marker's trace number to a trace mapping: 1 gives A, 2 gives B, 3 gives C,
            // and any other value keeps A.
            IIntParameterArray tracerNumMapping = (IIntParameterArray)m_gpsaParms["MarkerTraceNum"];
            int traceNum = tracerNumMapping[m_markerControls.ActualMarker].Value;
            LegacyTraceMapping trace = LegacyTraceMapping.MapA;
            switch (traceNum)
            {
                case 1:
                    trace = LegacyTraceMapping.MapA;
                    break;
                case 2:
                    trace = LegacyTraceMapping.MapB;
                    break;
                case 3:
                    trace = LegacyTraceMapping.MapC;
                    break;
            }
            IEnumParameter markerType = m_gpsaParms["LagacyMarkerType"] as IEnumParameter;

            // Normal mode, or an NDB marker type, only ensures a normal marker and returns without
            // searching the trace.
            if (m_markerControls.m_Markers[m_markerControls.ActiveMarker - 1].Mode == LegacyMarkerMode.Normal || (LegacyMarkerType)markerType.Value == LegacyMarkerType.NDB)
            {
                m_markerControls.CreateMarker(LegacyMarkerMode.Normal);
                return;
            }
            // Delta mode searches for reference Y plus level. For example, a reference of -20 with
            // level -10 searches for -30, and the point found goes into MarkerXPointBase.
            if (m_markerControls.m_Markers[m_markerControls.ActiveMarker - 1].Mode == LegacyMarkerMode.Delta)
            {                
                IDoubleParameterArray markerY = (IDoubleParameterArray)m_gpsaParms["MarkerYBase"];
                double y = markerY[m_markerControls.ActualMarker].Value;
                double peakLevel = y + level;
                int point = CaclcuteMarkerPoint(trace, peakLevel, true);
                IDoubleParameterArray markerXPoint = (IDoubleParameterArray)m_gpsaParms["MarkerXPointBase"];
                markerXPoint[m_markerControls.ActualMarker].Value = point;
            }
            else if (m_markerControls.m_Markers[m_markerControls.ActiveMarker - 1].Mode == LegacyMarkerMode.Fixed)
            {
                IDoubleParameterArray markerY = (IDoubleParameterArray)m_gpsaParms["MarkerYBase"];
                markerY[m_markerControls.ActualMarker].Value = level;
            }
            else
            {
                LegacyMarker mLoopFrequency = m_markerControls.CreateMarker(LegacyMarkerMode.Normal);
                int point = CaclcuteMarkerPoint(trace, level, true);
                IDoubleParameterArray markerXPoint = (IDoubleParameterArray)m_gpsaParms["MarkerXPoint"];
                markerXPoint[m_markerControls.ActualMarker].Value = point;
            }            
        }

        /// <summary>
        /// Returns a trace point index, scanning the Sweep Points of the trace. In the
        /// first-crossing mode, the result is the first point at or above para, or the point just
        /// before it when that point is closer to para. If no point reaches para, the result falls
        /// back to the middle point.
        /// </summary>
        public int CaclcuteMarkerPoint(LegacyTraceMapping trace, double para, bool first)
        {
            // Read only by the second (first == false) mode, which uses it as the starting point.
            IDoubleParameterArray markerXPointBase = (IDoubleParameterArray)m_gpsaParms["MarkerXPointBase"];
            int points = ((IIntParameter)m_gpsaParms["Sweep Points"]).Value;
            double[] y = new double[points];
            // Fills y with the current trace; its length is the Sweep Points value.
            int num = m_traceControls.GetTraceData(trace, y);
            // Starts the nearest-distance tracker very large, so the i-- step cannot trigger when
            // the very first point already reaches para, and 0 is returned.
            double yError = 10000000.0;
            int i = 0;
            bool hasPeak = false;
            // For example, with y = {-50, -40, -32, -20} and para -30, yError reaches 2 at index
            // 2. Index 3 reaches para but is 10 away, so i steps back and 2 is returned.
            if (first)
            {
                hasPeak = false;
                for (i = 0; i < points; ++i)
                {
                    if (y[i] >= para)
                    {
                        hasPeak = true;
                        if (yError < Math.Abs(y[i] - para))
                        {
                            i--;
                        }
                        break;
                    }
                    yError = Math.Abs(y[i] - para);
                }
                // No point reaching para leaves i equal to points, and then the middle index is
                // used. With 1001 points that is 500.
                if (i == points && !hasPeak)
                {
                    i = points / 2;
                }
            }
            else
            {
                // The second mode starts from the marker's stored point index, truncated to int.
                i = (int)markerXPointBase[m_markerControls.ActualMarker].Value;
                if (i >= points - 1)
                {
                    // A marker already at or past the last point is returned unchanged, because
                    // the peak test reads y[i + 1].
                    return i;
                }
                // Looks for the first point after the marker that exceeds para and is higher than
                // both neighbours. The loop stops one short of the end so that y[i + 1] stays in
                // range.
                i++;
                for (; i < points - 1; i++)
                {
                    if (y[i] > para && y[i] > y[i - 1] && y[i] > y[i + 1])
                    {
                        break;
                    }
                }
                // Then moves past that peak to the first point that falls below para. As in the
                // first mode, the point before it is chosen when that one is closer to para.
                hasPeak = false;
                i++;
                yError = 10000000.0;
                for (; i < points; ++i)
                {
                    if (y[i] < para)
                    {
                        hasPeak = true;
                        if (yError < Math.Abs(y[i] - para))
                        {
                            i--;
                        }
                        break;
                    }
                    yError = Math.Abs(y[i] - para);
                }
            }
            return i;
        }

        /// <summary>
        /// Converts a point index into a frequency as start + span × point / 1000. For example,
        /// start 1 GHz, span 2 MHz and point 250 give 1.0005 GHz, written to MarkerXBase at
        /// ActualMarker.
        /// </summary>
        public void SetMarker(int point)
        {
            IFrequencyParameter start = (IFrequencyParameter)m_gpsaParms["Start Frequency UI"];
            IFrequencyParameter span = (IFrequencyParameter)m_gpsaParms["Span"];
            double frequency = ((double)start.Value + ((double)span.Value * point / 1000.0));
            IDoubleParameterArray markerX = (IDoubleParameterArray)m_gpsaParms["MarkerXBase"];
            markerX[m_markerControls.ActualMarker].Value = frequency;
        }

        /// <summary>
        /// MKACt [<Marker number>] ON|OFF  Turn on Marker.
        /// </summary>
        /// <param name="m"></param>
        public void mkact(string[] m)
        {
            m_markerControls.EnableMarker(LegacyMarkerMode.Normal);
        }

        /// <summary>
        /// MKACt [<Marker number>] ON|OFF  Turn on Marker.
        /// </summary>
        /// <param name="m"></param>
        public void mkact_n(string[] m)
        {
            // m[1] must parse as an integer. The active marker changes before it is enabled, so
            // the enable applies to the new number.
            this.m_markerControls.ActiveMarker = int.Parse(m[1]);
            m_markerControls.EnableMarker(LegacyMarkerMode.Normal);
        }

        /// <summary>
        ///  MKACt?  Query marker number.
        /// </summary>
        /// <param name="m"></param>
        public void mkact_q(string[] m)
        {
            m_cdf.ToTransport(this.m_markerControls.ActiveMarker.ToString());
        }

        /// <summary>
        /// Measures the bandwidth at a power level below the peak. Without zero span it uses the
        /// marker's N dB function; in zero span it sets time markers instead.
        /// </summary>
        public void mkbw_q(string[] m)
        {
            double LoopFrequency;
            double resolution;
            double powerLevel;
            double sweepTime;
            double startFreq;
            double spanFreq;
            bool IQMode;
            IBooleanParameter zeroSpanBoolean = (IBooleanParameter)m_gpsaParms["ZeroSpanBoolean"];
            ITimeParameter sweepTimeParam = (ITimeParameter)m_gpsaParms["Sweep Time"];
            IFrequencyParameter startFrequency = (IFrequencyParameter)m_gpsaParms["Start Frequency UI"];
            IFrequencyParameter spanFrequency = (IFrequencyParameter)m_gpsaParms["Span"];
            sweepTime = sweepTimeParam.Value;
            startFreq = startFrequency.Value;
            spanFreq = spanFrequency.Value;
            IQMode = zeroSpanBoolean.Value;

            // An empty m[1] reuses the level from the previous call, kept in lastMKBWPowerLevel.
            if (m[1] == "")
            {
                powerLevel = lastMKBWPowerLevel;
            }
            else
            {
                // For example, "-3" and "3" both give 3, and the N dB offset is set to -3 below.
                powerLevel = Math.Abs(double.Parse(m[1])); //Absolute value for power level no matter negative or positive.
            }

            if (!IQMode)
            {
                // A normal marker is made current and moved to the peak before the N dB
                // measurement; other marker modes are measured where they are.
                if (m_markerControls.GetActiveMarker.Mode == LegacyMarkerMode.Normal)
                {
                    m_markerControls.CreateMarker(LegacyMarkerMode.Normal);
                    m_markerControls.GetActiveMarker.DoPeakSearch();
                }
                m_markerControls.GetActiveMarker.NdbState = true;
                m_markerControls.GetActiveMarker.NdbValue = -powerLevel;
                // A result of -100 or less makes the span be sent in place of the bandwidth.
                resolution = m_markerControls.GetActiveMarker.NdbResult;
                m_utilities.SendFrequency(resolution > -100.00 ? resolution : spanFreq);
                // N dB is switched off again after the result is read, so it stays active only for
                // this query.
                m_markerControls.GetActiveMarker.NdbState = false;
                // A level of 0 sends only the width and leaves the markers where they are.
                if (powerLevel != 0)
                {
                    // For the -100 result the normal marker goes to the start frequency and the
                    // delta to the span. Otherwise they go to the left N dB point and the width.
                    if (resolution == -100.00)
                    {
                        //MKN, MKD, and MKBW should be singular values over the M7 interface, not an array of two
                        mkn_n(new string[] { startFreq + "HZ", startFreq.ToString(), "HZ" });
                        // Arrays are built as {value with unit, number, unit} to match the m
                        // layout that mkn_n and mkd_n read.
                        mkd_n(new string[] { spanFreq + "HZ", spanFreq.ToString(), "HZ" });
                    }
                    else
                    {
                        LoopFrequency = m_markerControls.GetActiveMarker.NdbPointLeft;
                        //MKN, MKD, and MKBW should be singular values over the M7 interface, not an array of two
                        mkn_n(new string[] { LoopFrequency + "HZ", LoopFrequency.ToString(), "HZ" });
                        mkd_n(new string[] { resolution + "HZ", resolution.ToString(), "HZ" });
                    }
                }
            }
            else
            {
                // In zero span a marker that reads as off first triggers mkoff for all markers.
                // Then a time marker is placed at 0 ms and a delta of one sweep time is set.
                if (m_State.getMarkerOn(m_State.activeMarker) == 0)
                {
                    mkoff(new string[] { "ALL", "ALL" });
                }
                mkt_n(new string[] { "0MS", "0", "MS" });
                mkd_n(new string[] { sweepTime + "S", sweepTime.ToString(), "S" });
                m_cdf.ToTransport("0"); //Necessary - without it, the M7 will display the BW without the MKT value.
            }
            // Stored even on the zero-span path, so the next call with an empty argument uses this
            // level.
            lastMKBWPowerLevel = powerLevel;
        }

        /// <summary>
        /// MKCF  Sets the center frequency to the current marker.
        /// </summary>
        /// <param name="m"></param>
        public void mkcf(string[] m)
        {
            IFrequencyParameter centerFrequency = m_gpsaParms["Center Frequency"] as IFrequencyParameter;
            IDoubleParameterArray markerXBase = m_gpsaParms["MarkerXBase"] as IDoubleParameterArray;
            IDoubleParameterArray markerX = m_gpsaParms["MarkerX"] as IDoubleParameterArray;
            IEnumParameterArray markerMode = m_gpsaParms["MarkerMode"] as IEnumParameterArray;
            // Up to 8565 the marker index is ActiveMarker - 1, and the center frequency comes from
            // MarkerX.
            int markerIndex = m_markerControls.ActiveMarker - 1;
            if (int.Parse(((IEnumParameter)m_gpsaParms["LegacyEmuMode"]).Value.ToString().Substring(2, 4)) <= 8565)
            {
                centerFrequency.Value = markerX[markerIndex].Value;
                // The center frequency's value is written back into MarkerXBase, so the marker
                // follows the value the parameter accepted.
                markerXBase[markerIndex].Value = centerFrequency.Value;
            }
            else
            {
                // Above 8565 each marker takes two entries, so marker 1 uses index 0 and marker 3
                // uses index 4. Both the read and the write-back then use MarkerXBase.
                markerIndex = m_markerControls.ActiveMarker * 2 - 2;
                centerFrequency.Value = markerXBase[markerIndex].Value;
                markerXBase[markerIndex].Value = centerFrequency.Value;
            }
        }

        /// <summary>
        /// Set  active marker delta.
        /// </summary>
        /// <param name="m"></param>
        public void mkd_n(string[] m)
        {
            IBooleanParameter zeroSpanBoolean= (IBooleanParameter)m_gpsaParms["ZeroSpanBoolean"];
            // A marker already in delta mode is returned to normal first, so CreateMarker below
            // sets up a new delta.
            if (m_markerControls.GetActiveMarker.Mode == LegacyMarkerMode.Delta)
            {
                m_markerControls.GetActiveMarker.Mode = LegacyMarkerMode.Normal;
            }
            if (zeroSpanBoolean.Value)
            {
                // Zero span up to 8565 divides the parsed number by 1e6; the newer-model path
                // converts with ToSecondsNoUnitUS instead.
                if (int.Parse(((IEnumParameter)m_gpsaParms["LegacyEmuMode"]).Value.ToString().Substring(2, 4)) <= 8565)
                {
                    m_markerControls.CreateMarker(LegacyMarkerMode.Delta).XValue = m_utilities.Number(m[1], m[2]) / 1e6;
                }
                else
                {
                    m_markerControls.CreateMarker(LegacyMarkerMode.Delta).XValue = m_utilities.ToSecondsNoUnitUS(m[1], m[2]);
                }
            }
            else
            {
                m_markerControls.CreateMarker(LegacyMarkerMode.Delta).XValue = m_utilities.Number(m[1], m[2]);
            }
            
        }

        /// <summary>
        /// Parse the Marker Delta SCPI commands and Set or Query the required parameters.
        /// </summary>
        /// <param name="m"></param>
        public void mkd(string[] m)
        {
            // An argument sets or steps the delta, and no argument (or an empty one) turns the
            // delta on.
            if (m.Length > 1 && m[1].Length > 0)
            {
                m_markerControls.GetActiveMarker.Mode = LegacyMarkerMode.Normal;
                m_markerControls.CreateMarker(LegacyMarkerMode.Delta);

                // The pattern matches digits anywhere in m[1], so the whole text must still parse
                // as an integer for int.Parse below.
                Regex digit = new Regex(@"-?\d+");
                if (digit.Match(m[1]).Success)
                {
                    int incerase = int.Parse(m[1]);
                    // Zero span first steps the normal marker once per count, down for negative
                    // counts and not at all for 0.
                    if (((IBooleanParameter)m_gpsaParms["ZeroSpanBoolean"]).Value)
                    {
                        if (incerase > 0)
                        {
                            for (int i = 0; i < incerase; i++)
                            {
                                m_markerControls.CreateMarker(LegacyMarkerMode.Normal).StepUpX();
                            }
                        }
                        else if (incerase != 0 && incerase < 0)
                        {
                            for (int i = 0; i < Math.Abs(incerase); i++)
                            {
                                m_markerControls.CreateMarker(LegacyMarkerMode.Normal).StepDownX();
                            }
                        }
                    }
                    double spanValue = ((IFrequencyParameter)m_gpsaParms["Span"]).Value;
                    double originalMarkerValue = m_markerControls.GetActiveMarker.XValue;
                    // Then, in either span mode, the delta moves by count × span / 10. For
                    // example, span 10 MHz and count 3 add 3 MHz.
                    m_markerControls.GetActiveMarker.XValue = originalMarkerValue + incerase * (spanValue / 10.0);
                }
                else if (m[1].CompareTo("DN") == 0 || m[1].CompareTo("UP") == 0)
                {
                    double spanValue = ((IFrequencyParameter)m_gpsaParms["Span"]).Value;                    
                    if (((IBooleanParameter)m_gpsaParms["ZeroSpanBoolean"]).Value)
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
                    // The active marker moves one tenth of the span up or down after any zero-span
                    // step.
                    double originalMarkerValue = m_markerControls.GetActiveMarker.XValue;
                    string s = (spanValue / 10.0 + originalMarkerValue).ToString();
                    if (m[1].CompareTo("UP") == 0)
                    {
                        m_markerControls.GetActiveMarker.XValue = originalMarkerValue + spanValue / 10.0;
                    }
                    else
                    {
                        m_markerControls.GetActiveMarker.XValue = originalMarkerValue - spanValue / 10.0;
                    }
                }
            }
            else
            {
                // Up to 8565 a bare delta command resets the marker to normal and creates a new
                // delta at its position.
                if (int.Parse(((IEnumParameter)m_gpsaParms["LegacyEmuMode"]).Value.ToString().Substring(2, 4)) <= 8565)
                {
                    m_markerControls.GetActiveMarker.Mode = LegacyMarkerMode.Normal;
                    if (m_markerControls.GetActiveMarker.Mode == LegacyMarkerMode.Delta)
                    {
                        m_markerControls.GetActiveMarker.Mode = LegacyMarkerMode.Normal;
                    }
                    m_markerControls.CreateMarker(LegacyMarkerMode.Delta);
                }
                else
                {
                    IEnumParameterArray marker_mode = m_gpsaParms["MarkerMode"] as IEnumParameterArray;
                    IEnumParameter markerType = m_gpsaParms["LagacyMarkerType"] as IEnumParameter;
                    IIntParameterArray tracerNumMapping = (IIntParameterArray)m_gpsaParms["MarkerTraceNum"];
                    IDoubleParameterArray markerXPointBase = (IDoubleParameterArray)m_gpsaParms["MarkerXPointBase"];
                    IDoubleParameterArray markerYBase = (IDoubleParameterArray)m_gpsaParms["MarkerYBase"];
                    // The newer models re-search an existing amplitude-type delta, so the marker
                    // moves to the point after its current one where the trace crosses the
                    // reference level. The reference is entry ActualMarker + 1.
                    if (m_markerControls.GetActiveMarker.Mode == LegacyMarkerMode.Delta && (LegacyMarkerType)markerType.Value == LegacyMarkerType.AMP)
                    {
                        // Equal point indices for the marker and its reference skip the search and
                        // leave everything unchanged.
                        if (markerXPointBase[m_markerControls.ActualMarker].Value != markerXPointBase[m_markerControls.ActualMarker + 1].Value)
                        {
                            int traceNum = tracerNumMapping[m_markerControls.ActualMarker].Value;
                            LegacyTraceMapping trace = LegacyTraceMapping.MapA;
                            switch (traceNum)
                            {
                                case 1:
                                    trace = LegacyTraceMapping.MapA;
                                    break;
                                case 2:
                                    trace = LegacyTraceMapping.MapB;
                                    break;
                                case 3:
                                    trace = LegacyTraceMapping.MapC;
                                    break;
                            }
                            double y = markerYBase[m_markerControls.ActualMarker + 1].Value;
                            int point = CaclcuteMarkerPoint(trace, y, false);
                            // The marker mode is turned off while the new point index is written,
                            // then set back to delta.
                            marker_mode[m_markerControls.ActualMarker].Value = MarkerMode.OFF;
                            markerXPointBase[m_markerControls.ActualMarker].Value = point;
                            marker_mode[m_markerControls.ActualMarker].Value = MarkerMode.Delta;
                        }
                    }
                    else
                    {
                        // Any other state, including a delta of another type, creates a fresh
                        // delta from a normal marker.
                        m_markerControls.GetActiveMarker.Mode = LegacyMarkerMode.Normal;
                        m_markerControls.CreateMarker(LegacyMarkerMode.Delta);
                    }
                }
            }
        }

        /// <summary>
        /// ? Query Marker x Axis delta value.
        /// </summary>
        /// <param name="m"></param>
        public void mkd_q(string[] m)
        {
            IBooleanParameter zeroSpanBoolean = (IBooleanParameter)m_gpsaParms["ZeroSpanBoolean"];
            ITimeParameter sweepTimeParam = (ITimeParameter)m_gpsaParms["Sweep Time"];
            // Up to 8565 the reply depends on span mode and marker mode. Newer models always
            // ensure a delta and send its X value.
            if (int.Parse(((IEnumParameter)m_gpsaParms["LegacyEmuMode"]).Value.ToString().Substring(2, 4)) <= 8565)
            {
                if (zeroSpanBoolean.Value)
                {
                    if (m_markerControls.GetActiveMarker.Mode == LegacyMarkerMode.Normal)
                    {
                        // A normal marker in zero span replies with a fixed factor times the sweep
                        // time, and a delta marker replies with its X value times 1e6.
                        m_utilities.SendGeneric(-71664.0 * sweepTimeParam.Value);
                    }
                    else
                    {
                        m_utilities.SendGeneric(m_markerControls.GetActiveMarker.XValue * 1e6);
                    }
                }
                else
                {
                    if (m_markerControls.GetActiveMarker.Mode == LegacyMarkerMode.Normal)
                    {
                        // A normal marker outside zero span gets this fixed text in place of a
                        // delta.
                        m_cdf.ToTransport("-5.25883820070E13");
                    }
                    else
                    {
                        // Negative deltas go through the accurate-frequency sender; zero or
                        // positive deltas use the plain one.
                        if (m_markerControls.GetActiveMarker.XValue >= 0)
                        {
                            m_utilities.SendFrequency(m_markerControls.GetActiveMarker.XValue);
                        }
                        else
                        {
                            m_utilities.SendAccurateFrequency(m_markerControls.GetActiveMarker.XValue);
                        }
                    }
                }
            }
            else
            {
                m_markerControls.CreateMarker(LegacyMarkerMode.Delta);
                m_utilities.SendGeneric(m_markerControls.GetActiveMarker.XValue);
            }
        }

        /// <summary>
        /// Set the value of the reciprocal of the delta marker frequency.
        /// </summary>
        /// <param name="m"></param>
        public void mkdr_n(string[] m)
        {
            double markerDelta;
            string frequencyUnits = "";
            // reciprocal turns the value and unit in m[1] and m[2] into a delta value and gives
            // back the unit to parse it with.
            markerDelta = reciprocal(m[1], m[2], out frequencyUnits);
            m_markerControls.CreateMarker(LegacyMarkerMode.Delta).XValue = m_utilities.Number(markerDelta.ToString(), frequencyUnits);
        }

        /// <summary>
        /// ? Query the value of the reciprocal of the delta marker frequency.
        /// </summary>
        /// <param name="m"></param>
        public void mkdr_q(string[] m)
        {
            double markerValue = m_markerControls.CreateMarker(LegacyMarkerMode.Delta).XValue;
            // Replies with 1 / delta. For example, a delta of 0.002 gives 500, and a delta of 0
            // sends "0" so no division by zero occurs.
            m_utilities.SendAccurateFrequency(markerValue == 0 ? "0" : (1.0 / markerValue).ToString());
        }

        /// <summary>
        /// Set  active marker Frequency value.
        /// </summary>
        /// <param name="m"></param>
        public void mkf_n(string[] m)
        {
            // In zero span m[1] is replaced in the caller's array by its parsed number divided by
            // 1e6. Number then parses it again with unit m[2].
            if (((IBooleanParameter)m_gpsaParms["ZeroSpanBoolean"]).Value)
            {
                m[1] = (m_utilities.Number(m[1], "") / 1e6).ToString();
            }
            m_markerControls.CreateMarker(LegacyMarkerMode.Normal).XValue = m_utilities.Number(m[1], m[2]);
        }

        /// <summary>
        /// Parse the Marker Frequency SCPI commands and Set or Query the required parameters.
        /// </summary>
        /// <param name="m"></param>
        public void mkf(string[] m)
        {
            // m[1] is read without a length check, so m must hold at least two entries. As in mkd,
            // a digit match requires the whole text to parse as an integer.
            Regex digit = new Regex(@"-?\d+");
            if (digit.Match(m[1]).Success)
            {
                int incerase = int.Parse(m[1]);
                // Zero span steps the marker once per count. Otherwise the marker moves by count ×
                // span / 10; for example, span 1 GHz and count -2 subtract 200 MHz.
                if (((IBooleanParameter)m_gpsaParms["ZeroSpanBoolean"]).Value)
                {
                    if (incerase > 0)
                    {
                        for (int i = 0; i < incerase; i++)
                        {
                            m_markerControls.CreateMarker(LegacyMarkerMode.Normal).StepUpX();
                        }
                    }
                    else if (incerase != 0 && incerase < 0)
                    {
                        for (int i = 0; i < Math.Abs(incerase); i++)
                        {
                            m_markerControls.CreateMarker(LegacyMarkerMode.Normal).StepDownX();
                        }
                    }
                }
                else
                {
                    double spanValue = ((IFrequencyParameter)m_gpsaParms["Span"]).Value;
                    double originalMarkerValue = m_markerControls.CreateMarker(LegacyMarkerMode.Normal).XValue;
                    m_markerControls.GetActiveMarker.XValue = originalMarkerValue + incerase * (spanValue / 10.0);
                }
            }
            else if (m[1].CompareTo("DN") == 0 || m[1].CompareTo("UP") == 0)
            {
                double spanValue = ((IFrequencyParameter)m_gpsaParms["Span"]).Value;                
                if (((IBooleanParameter)m_gpsaParms["ZeroSpanBoolean"]).Value)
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
                    double originalMarkerValue = m_markerControls.CreateMarker(LegacyMarkerMode.Normal).XValue;
                    string s = (spanValue / 10.0 + originalMarkerValue).ToString();
                    if (m[1].CompareTo("UP") == 0)
                    {
                        m_markerControls.GetActiveMarker.XValue = originalMarkerValue + spanValue / 10.0;
                    }
                    else
                    {
                        m_markerControls.GetActiveMarker.XValue = originalMarkerValue - spanValue / 10.0;
                    }
                }
            }
        }

        /// <summary>
        /// ? Query Marker x Axis value.
        /// </summary>
        /// <param name="m"></param>
        public void mkf_q(string[] m)
        {
            // Up to 8565 the counter value wins when counting is on; otherwise zero span defers to
            // cf_q and the rest send the marker X.
            if (int.Parse(((IEnumParameter)m_gpsaParms["LegacyEmuMode"]).Value.ToString().Substring(2, 4)) <= 8565)
            {
                if (m_markerControls.CreateMarker(LegacyMarkerMode.Normal).FrequencyCount)
                {
                    m_utilities.SendAccurateFrequency(m_markerControls.GetActiveMarker.XCountValue);
                }
                else
                {
                    if (((IBooleanParameter)m_gpsaParms["ZeroSpanBoolean"]).Value)
                    {
                        cf_q(m);
                    }
                    else
                    {
                        m_utilities.SendAccurateFrequency(m_markerControls.GetActiveMarker.XValue);
                    }
                }
            }
            else
            {
                if (m_markerControls.GetActiveMarker.Mode == LegacyMarkerMode.Off)
                {
                    // In the newer-model path a marker that is off gets this fixed reply instead of
                    // its frequency.
                    double size = 999999999999.00;
                    m_cdf.ToTransport(size.ToString());
                }
                else
                {
                    // Counting on 8568 rounds the count up to a multiple of the resolution. For
                    // example, 1000000123.4 with resolution 10 becomes 1000000130, sent as an
                    // integer.
                    if ((int.Parse(((IEnumParameter)m_gpsaParms["LegacyEmuMode"]).Value.ToString().Substring(2, 4)) == 8568) && m_markerControls.CreateMarker(LegacyMarkerMode.Normal).FrequencyCount)
                    {
                        double count_resolution = m_markerControls.GetActiveMarker.FrequencyCountResolution;
                        // A zero resolution sends no reply at all, so the division below is never
                        // by zero.
                        if (count_resolution == 0)
                        {
                            return;
                        }
                        double count_value = m_markerControls.GetActiveMarker.XCountValue;
                        double count_data = System.Math.Ceiling(count_value / count_resolution) * count_resolution;
                        m_utilities.SendInteger((int)count_data);
                    }
                    else
                    {
                        double count_data = 0;
                        count_data = m_markerControls.GetActiveMarker.XValue;
                        // All other newer-model cases hand the marker X value to
                        // process8566MarkerFreqDataQuery for formatting.
                        process8566MarkerFreqDataQuery(count_data);
                    }
                }
            }
        }

        /// <summary>
        /// Toggles the frequency count. Syntax: MKFC
        /// </summary>
        /// <param name="m"></param>
        public void mkfc(string[] m)
        {
            // m[1] goes through OnOffToBool, and the result switches counting on the normal
            // marker.
            m_markerControls.CreateMarker(LegacyMarkerMode.Normal).FrequencyCount = m_utilities.OnOffToBool(m[1]);
        }

        /// <summary>
        /// Set the marker counter resolution in PSA
        /// </summary>
        /// <param name="m"></param>
        public void mkfcr_n(string[] m)
        {
            // 8566 ignores the resolution commands; all other values set it from the number in
            // m[1] and the unit in m[2].
            if ((int.Parse(((IEnumParameter)m_gpsaParms["LegacyEmuMode"]).Value.ToString().Substring(2, 4)) == 8566))
            {
                return;
            }
            m_markerControls.CreateMarker(LegacyMarkerMode.Normal).FrequencyCountResolution = m_utilities.Number(m[1], m[2]);
        }

        /// <summary>
        /// Parse the marker counter resolution SCPI commands and Set or Query the required parameters in PSA
        /// </summary>
        /// <param name="m"></param>
        public void mkfcr(string[] m)
        {
            if ((int.Parse(((IEnumParameter)m_gpsaParms["LegacyEmuMode"]).Value.ToString().Substring(2, 4)) == 8566))
            {
                return;
            }
            // Steps the current resolution and then clamps it to the range 1 to 100. For example,
            // 95 with a step of 10 gives 105, which is clamped to 100.
            double count_resolution = m_markerControls.CreateMarker(LegacyMarkerMode.Normal).FrequencyCountResolution;
            Regex digit = new Regex(@"-?\d+");
            if (digit.Match(m[1]).Success)
            {
                int incerase = int.Parse(m[1]);
                if (incerase != 0)
                {
                    count_resolution += incerase;
                }
                if (count_resolution > 100.0d)
                {
                    count_resolution = 100d;
                }
                if (count_resolution < 1.0d)
                {
                    count_resolution = 1d;
                }
            }
            else
            {
                // Any non-numeric text other than "UP" (case-insensitive) is taken as one step
                // down.
                count_resolution += (m[1].ToUpper() == "UP" ? 1 : -1);
                if (count_resolution > 100.0d)
                {
                    count_resolution = 100d;
                }
                if (count_resolution < 1.0d)
                {
                    count_resolution = 1d;
                }
            }
            m_markerControls.CreateMarker(LegacyMarkerMode.Normal).FrequencyCountResolution = count_resolution;
        }

        /// <summary>
        /// ? Query the marker counter resolution setting.
        /// </summary>
        /// <param name="m"></param>
        public void mkfcr_q(string[] m)
        {
            // 8566 sends no reply. Up to 8565 the resolution is sent as a frequency, and above
            // that it goes through FormatMarkerCounterResolution.
            if (int.Parse(((IEnumParameter)m_gpsaParms["LegacyEmuMode"]).Value.ToString().Substring(2, 4)) == 8566)
            {
                return;
            }
            double count_resolution = m_markerControls.CreateMarker(LegacyMarkerMode.Normal).FrequencyCountResolution;
            if (int.Parse(((IEnumParameter)m_gpsaParms["LegacyEmuMode"]).Value.ToString().Substring(2, 4)) <= 8565)
            {
                m_utilities.SendAccurateFrequency(count_resolution);
            }
            else
            {
                m_cdf.ToTransport(m_utilities.FormatMarkerCounterResolution(count_resolution));
            }
        }
    }
}
