/*
 * Legacy remote-command handlers in the Router partial class, one public method per command. Each
 * receives the parsed tokens in m: m[1] onward carry the arguments, and numeric values usually
 * come as a number token followed by a unit token. Handlers either forward SCPI text through
 * m_cdf.ToScpi, answer queries through m_cdf.ToTransport or the m_utilities Send helpers, or write
 * named entries of m_gpsaParms directly. Many handlers first read the emulated model by parsing
 * four characters, starting at index 2, of the LegacyEmuMode enum value's string, then compare
 * that integer with 8565, 8566 or 8568. State shared between calls lives in m_State (display
 * address, occupied power percent) and in the reusable measurement objects m_meanPwrMeas,
 * m_chanPowerMeas and m_obwMeas, whose properties must be set before Execute.
 */
using System;
using System.Text.RegularExpressions;
using Agilent.SA.Dsp;
using Agilent.SA.FPGA;
using Agilent.SA.GPSA.Application;
using Agilent.SA.Instrument.Domain;
using Agilent.SA.InstInterfaces;
using Agilent.SA.PerfLogger;
using Agilent.SA.Rlbc.Adapters;
using Keysight.SA.Data;

namespace Agilent.SA.Rlbc
{
    public partial class Router
    {
        /// <summary>
        /// Ignores its tokens and delegates the trace B to C copy to the math controls.
        /// </summary>
        public void btc(string[] m)
        {
            m_mathControls.ExecuteBCopyToC();
        }
   
        public void bxc(string[] m)
        {
            m_mathControls.ExecuteBxC();
        }
        
        /// <summary>
        /// Reuses amb by building a token array whose m[1] is OFF, so amb sees the same layout a
        /// parsed command would give it.
        /// </summary>
        public void C1(string[] m)
        {
            amb(new string[2] { "AMB OFF", "OFF" });
        }
        
        /// <summary>
        /// Same as C1 but hands amb the argument ON.
        /// </summary>
        public void C2(string[] m)
        {
            amb(new string[2] { "AMB ON", "ON" });
        }
        
        public void ca(string[] m)
        {
            m_cdf.ToScpi(":POW:ATT:AUTO ON");
        }
        
        public void cal(string[] m)
        {
            m_cdf.ToScpi(":CAL:ALL");
        }
        
        /// <summary>
        /// Measures only when Span is exactly 0. It targets the trace named in m[1] with
        /// MeanPowerLevel -1 and reports the result. In any nonzero span it reports -99.99 without
        /// running the measurement.
        /// </summary>
        public void carroff(string[] m)
        {
            double span = (m_gpsaParms["Span"] as IFrequencyParameter).Value;
            // The comparison is exact, so any nonzero span, however small, takes the -99.99
            // branch.
            if (span == 0)
            {
                m_meanPwrMeas.TraceID = m[1];
                m_meanPwrMeas.MeanPowerLevel = -1;
                double value = m_meanPwrMeas.Execute();
                value = m_utilities.FromDBM(value.ToString());//because CARRPWR comes in DBM and SendPower converts it back
                m_utilities.SendPower(value);
            }
            else
                m_utilities.SendPower(-99.99);
        }

        /// <summary>
        /// Identical to carroff except MeanPowerLevel is 20.
        /// </summary>
        public void carron(string[] m)
        {
            double span = (m_gpsaParms["Span"] as IFrequencyParameter).Value;
            if (span == 0)
            {
                m_meanPwrMeas.TraceID = m[1];
                m_meanPwrMeas.MeanPowerLevel = 20;
                double value = m_meanPwrMeas.Execute();
                value = m_utilities.FromDBM(value.ToString());//because CARRPWR comes in DBM and SendPower converts it back
                m_utilities.SendPower(value);
            }
            else
                m_utilities.SendPower(-99.99);
        }
        
        /// <summary>
        /// Variant of carroff that never sets TraceID, so it measures whatever trace an earlier
        /// carroff or carron left on m_meanPwrMeas.
        /// </summary>
        public void carroff_b(string[] m)
        {
            double span = (m_gpsaParms["Span"] as IFrequencyParameter).Value;
            if (span == 0)
            {
                m_meanPwrMeas.MeanPowerLevel = -1;
                double value = m_meanPwrMeas.Execute();
                value = m_utilities.FromDBM(value.ToString());//because CARRPWR comes in DBM and SendPower converts it back
                m_utilities.SendPower(value);
            }
            else
                m_utilities.SendPower(-99.99);
        }
        
        /// <summary>
        /// Variant of carron that keeps the previously set TraceID, like carroff_b.
        /// </summary>
        public void carron_b(string[] m)
        {
            double span = (m_gpsaParms["Span"] as IFrequencyParameter).Value;
            if (span == 0)
            {
                m_meanPwrMeas.MeanPowerLevel = 20;
                double value = m_meanPwrMeas.Execute();
                value = m_utilities.FromDBM(value.ToString());//because CARRPWR comes in DBM and SendPower converts it back
                m_utilities.SendPower(value);
            }
            else
                m_utilities.SendPower(-99.99);
        }
        
        /// <summary>
        /// Sets the center frequency from a number token and a unit token. The model decides
        /// whether Number or Number_8566 does the conversion.
        /// </summary>
        public void cf_n(string[] m)
        {
            double d;
            int model= int.Parse(((IEnumParameter)m_gpsaParms["LegacyEmuMode"]).Value.ToString().Substring(2,4));
            if (model<= 8565)
            {
                d = m_utilities.Number(m[1], m[2]);
                (m_gpsaParms["Center Frequency"] as IFrequencyParameter).Value = d;
            }
            else
            {
                // Above 8565, an active marker with signal track on would interfere with a direct
                // center-frequency write. Tracking is switched off first and switched back on only
                // after the write, and only if it had been on.
                d = m_utilities.Number_8566(m[1], m[2]);
                bool signalTrackIsOn = false;
                if (m_markerControls.GetActiveMarker.SignalTrack)
                {
                    m_markerControls.GetActiveMarker.SignalTrack = false;
                    signalTrackIsOn = true;
                }

                (m_gpsaParms["Center Frequency"] as IFrequencyParameter).Value = d;
                if (signalTrackIsOn)
                {
                    m_markerControls.GetActiveMarker.SignalTrack = true;
                }
            }
        }
        
        /// <summary>
        /// Steps the center frequency by count, or by a single UP or DN. For models above 8565 it
        /// suspends the active marker's signal track around the steps, as cf_n does.
        /// </summary>
        public void cf(string[] m)
        {
            IFrequencyParameter p1 = m_gpsaParms["Center Frequency"] as IFrequencyParameter;
            int model = int.Parse(((IEnumParameter)m_gpsaParms["LegacyEmuMode"]).Value.ToString().Substring(2, 4));
            bool signalTrackIsOn = false;
            if (m_markerControls.GetActiveMarker.SignalTrack && model>8565)
            {
                m_markerControls.GetActiveMarker.SignalTrack = false;
                signalTrackIsOn = true;
            }
            Regex re = new Regex(@"-?\d+");
            // The pattern only has to occur somewhere in m[1]. The whole token then goes to
            // int.Parse, which throws for text such as "2X".
            if (re.Match(m[1]).Success)
            {
                // Example: "-3" gives three StepDown calls, "3" gives three StepUp calls, and "0"
                // gives no step at all.
                int stepCount = int.Parse(m[1]);
                if (stepCount > 0)
                {
                    for (int i = 0; i < stepCount; i++)
                    
                        p1.StepUp();
                }
                else if ((stepCount != 0) && (stepCount < 0))
                {
                    for (int i = 0; i < Math.Abs(stepCount); i++)
                        p1.StepDown();
                }
            }
            else if (m[1] == "UP")
            {
                p1.StepUp();
            }
            else if (m[1] == "DN")
            {
                p1.StepDown();
            }
            if(signalTrackIsOn && model>8565)
            {
                m_markerControls.GetActiveMarker.SignalTrack = true;
            }
        }
       
        public void cf_q(string[] m)
        {
            m_utilities.SendFrequency(m_cdf.QueryScpi(":FREQ:CENT?"));
        }
       
        /// <summary>
        /// Moves the center frequency by one AcpMeasurementSpacing. Example: center 1 GHz, spacing
        /// 5 MHz and UP give 1.005 GHz. Any token other than UP or DN is ignored.
        /// </summary>
        public void channelstep(string[] m)
        {
            IFrequencyParameter p1 = m_gpsaParms["Center Frequency"] as IFrequencyParameter;

            if (m[1] == "UP")
                p1.Value = p1.Value + (m_gpsaParms["AcpMeasurementSpacing"] as IDoubleParameter).Value;
            else if (m[1] == "DN")
                p1.Value = p1.Value - (m_gpsaParms["AcpMeasurementSpacing"] as IDoubleParameter).Value;
        }

        /// <summary>
        /// Runs a channel-power measurement centered on the current center frequency, with the
        /// bandwidth given by m[2] and m[3].
        /// </summary>
        public void chanpwr(string[] m)
        {
            // Only the exact token TRB selects trace B. Every other value, including lower-case
            // trb, falls back to TRA.
            m_chanPowerMeas.TraceID = m[1] == "TRB" ? Agilent.SA.GPSA.LegacyTraceMapping.TRB : Agilent.SA.GPSA.LegacyTraceMapping.TRA;
            m_chanPowerMeas.Frequnecy = (m_gpsaParms["Center Frequency"] as IFrequencyParameter).Value;
            m_chanPowerMeas.MeasBW = m_utilities.Number(m[2], m[3]);
            double value = m_chanPowerMeas.Execute();
            // A NaN result is reported as -99.99 instead of being sent as-is.
            if (double.IsNaN(value))
                value = -99.99;
            m_utilities.SendPower(value);
        }

        /// <summary>
        /// Stores the bandwidth on the shared measurement object, where chanpwrbw_q reads it back.
        /// A later chanpwr call overwrites it with its own m[2]/m[3].
        /// </summary>
        public void chanpwrbw(string[] m)
        {
            m_chanPowerMeas.MeasBW = m_utilities.Number(m[1], m[2]);
        }

        public void chanpwrbw_q(string[] m)
        {
            m_utilities.SendFrequency(m_chanPowerMeas.MeasBW);
        }

        public void clravg(string[] m)
        {
            m_cdf.ToScpi(":AVER:CLEAR");
        }

        /// <summary>
        /// Maps TRA, TRB or TRC, in any case, to a letter. Anything else falls back to A. The
        /// letter plus "1" goes to AbTraceStatus; for example, TRB becomes "B1".
        /// </summary>
        public void clrw(string[] m)
        {
            //send CW to clear writer
            string trace = "A";
            string m1 = m[1].ToUpper();
            if (m1 == "TRA")
                trace = "A";
            else if (m1 == "TRB")
                trace = "B";
            else if (m1 == "TRC")
                trace = "C";
            string[] param = new string[1] { trace + "1" };
            AbTraceStatus(param);
        }
        /// <summary>
        /// Sends only an empty string through the transport, so the controller gets an empty reply
        /// to the query.
        /// </summary>
        public void cmderrq(string[] m)
        {
            //Just send terminator for Command Error.
            m_cdf.ToTransport("");
        }

        /// <summary>
        /// Formats the conversion loss in the legacy mantissa-exponent style. Example: 25.3 dB is
        /// divided by 10 and sent as "2.5300E1", 7.2 dB is sent as "7.2000E0", and anything at or
        /// above 100 dB is sent as the fixed "1.0000E2".
        /// </summary>
        public void cnvloss_q(string[] m)
        {
            var cnvloss_dB = ((IParameter<double>)(IRelativeAmplitudeParameter)m_gpsaParms["CNVLOSS"]).Value;
            if (cnvloss_dB >= 100)
            {
                m_cdf.ToTransport(@"1.0000E2"); //Clamp upper limit in legacy range is +/- 99.99 dB
            }
            else
            {
                bool isNonZeroTens = false;
                if (cnvloss_dB >= 10)
                {
                    isNonZeroTens = true; //legacy doesn't send 0 mantissa, so we have to watch for that.
                    cnvloss_dB = cnvloss_dB / 10;  //The rest of the expresion assumes a single digit mantissa.
                }
                m_cdf.ToTransport(String.Format(@"{0:0.0000}", cnvloss_dB) + (isNonZeroTens ? @"E1" : "E0"));
            }
        }

        /// <summary>
        /// Sets the conversion loss from a plain number and mirrors it into AmpcorY[2]. It does
        /// nothing for models 8566 and 8568, when MXRMode is NONE, or when m[1] does not parse as a
        /// double.
        /// </summary>
        public void cnvloss_n(string[] m)
        {
            int model = int.Parse(((IEnumParameter)m_gpsaParms["LegacyEmuMode"]).Value.ToString().Substring(2, 4));
            if (model == 8566 || model == 8568 )
            {
                return; //8566 and 8568 don't respond to this.
            }
            var MxrType = (IEnumParameter)m_gpsaParms["MXRMode"];
            if (((Agilent.SA.Types.MXRModeType)((IDataObject)MxrType).Value == Agilent.SA.Types.MXRModeType.NONE))
            {
                return;
            }
            Double param;
            if (Double.TryParse(m[1], out param))
            {
                var cnvloss = (IRelativeAmplitudeParameter)m_gpsaParms["CNVLOSS"];
                ((IParameter<double>)cnvloss).Value = param;
                // Reads the value back after assigning it, so the copy uses whatever the parameter
                // now holds rather than the raw input.
                param = ((IParameter<double>)cnvloss).Value;

                //Now duplicate the CNVLOSS but don't set it so we can avoid all the hoop-jumping where we re-enter here.
                IListParameterArray listArrayParameter = m_gpsaParms.SafeGet<IListParameterArray>("AmpcorY");
                ((IParameter<Keysight.Ccl.Api.UI.ListValue>)listArrayParameter[2]).Value = new Keysight.Ccl.Api.UI.ListValue(new Double[] { param, param });
            }

        }

        /// <summary>
        /// Steps the conversion loss with UP or DN under the same model and mixer gates as
        /// cnvloss_n. Any other token leaves the value alone but still rewrites AmpcorY[2] from the
        /// current value.
        /// </summary>
        public void cnvloss(string[] m)
        {
            int model = int.Parse(((IEnumParameter)m_gpsaParms["LegacyEmuMode"]).Value.ToString().Substring(2, 4));
            if (model == 8566 || model == 8568 )
            {
                return; //8566 and 8568 don't respond to this.
            }
            var MxrType = (IEnumParameter)m_gpsaParms["MXRMode"];
            if (((Agilent.SA.Types.MXRModeType)((IDataObject)MxrType).Value == Agilent.SA.Types.MXRModeType.NONE))
            {
                return;
            }

            var cnvloss = (IRelativeAmplitudeParameter)m_gpsaParms["CNVLOSS"];
            if (m[1] == "UP")
            {
                cnvloss.StepUp();
            }
            else if (m[1] == "DN")
            {
                cnvloss.StepDown();
            }
            //Use the new cnvloss value to update the Y2 axis to represent the conversion loss referenece shift.
            double param = ((IParameter<double>)cnvloss).Value;

            // The same two-element list, both entries equal to the loss, is written here as in
            // cnvloss_n. This keeps the stored AmpcorY entry consistent however the loss was
            // changed.
            IListParameterArray listArrayParameter = m_gpsaParms.SafeGet<IListParameterArray>("AmpcorY");
            ((IParameter<Keysight.Ccl.Api.UI.ListValue>)listArrayParameter[2]).Value = new Keysight.Ccl.Api.UI.ListValue(new Double[]{param, param});
        }
       
        /// <summary>
        /// For models above 8565, any sweep in progress is aborted and waited on with *WAI before
        /// continuous sweep is switched on. Lower models switch it on directly.
        /// </summary>
        public void conts(string[] m)
        {
            int model = int.Parse(((IEnumParameter)m_gpsaParms["LegacyEmuMode"]).Value.ToString().Substring(2, 4));
            if (model > 8565)
            {
                m_cdf.ToScpi("ABORt;*WAI");                
            }
            m_cdf.ToScpi("INIT:CONT 1");
        }
        
        /// <summary>
        /// m[1] is inserted verbatim into the SCPI command, and nothing is sent at all unless the
        /// application allows input coupling.
        /// </summary>
        public void couple(string[] m)
        {
            if (m_thisApp.InputCouplingAllowed)
            {
                m_cdf.ToScpi(":INP:COUP " + m[1]);
            }
        }

        /// <summary>
        /// When coupling is not allowed, the reply is always DC and no query is sent to the
        /// instrument.
        /// </summary>
        public void couple_q(string[] m)
        {
            if (m_thisApp.InputCouplingAllowed)
            {
                m_cdf.ToTransport(m_cdf.QueryScpi(":INP:COUP?"));
            }
            else
            {
                m_cdf.ToTransport("DC");
            }
        }
        
        public void cr(string[] m)
        {
            m_cdf.ToScpi(":BAND:AUTO ON");  //Auto res bw
        }
        
        public void cs(string[] m)
        {
            m_cdf.ToScpi(":FREQ:CENT:STEP:AUTO ON"); //Auto cf step
        }
        
        public void ct(string[] m)
        {
            m_cdf.ToScpi(":SWE:TIME:AUTO ON"); //auto time
        }
        
        public void cv(string[] m)
        {
            m_cdf.ToScpi(":BAND:VID:AUTO ON");  //Auto video bw
        }

        public void clearstbbit5(string[] m)
        {
            m_cdf.StatusByte.ErrorCleared();
        }
        
        /// <summary>
        /// Sets the base display address and resets the read offset. Each dr call advances the
        /// offset, and da_q reports base plus offset. Example: after da 1025 and two dr calls, da_q
        /// answers 1027.
        /// </summary>
        public void da(string[] m)
        {
            m_State.displayAddress = int.Parse(m[1]);
            m_State.displayAddressInc = 0;
        }
        
        public void da_q(string[] m)
        {
            m_cdf.ToTransport((m_State.displayAddress + m_State.displayAddressInc).ToString());
        }
        
        /// <summary>
        /// Only ON, after trimming and upper-casing, enables debug. Every other token disables it.
        /// </summary>
        public void debug(string[] m)
        {
            if (m[1].Trim().ToUpper() == @"ON")
            {
                if (!(_inDebug))
                    _inDebug = true;
            }
            else
            {
                if (_inDebug)
                    _inDebug = false;
            }
        }
       
        public void debug_q(string[] m)
        {
            // Replies TRUE or FALSE, the upper-cased form of the bool.
            m_cdf.ToTransport(_inDebug.ToString().ToUpper());
        }
        
        /// <summary>
        /// Models up to 8565 pass only NRM, NEG, POS or SMP to setDetector. Higher models pass any
        /// token through.
        /// </summary>
        public void det(string[] m)
        {
            int model = int.Parse(((IEnumParameter)m_gpsaParms["LegacyEmuMode"]).Value.ToString().Substring(2, 4));
            if (model <= 8565)
            {
                if (m[1].ToUpper() == @"NRM" || m[1].ToUpper() == @"NEG" || m[1].ToUpper() == @"POS" || m[1].ToUpper() == @"SMP")
                {
                    setDetector(m[1]);
                }
            }
            else
            {
                setDetector(m[1]);
            }
            // RLCCurrentDetector is updated from m[1] even when the token was filtered out above
            // for a lower model, so det_q can report a detector that was not applied.
            var RLCCurrentDetector = m_gpsaParms[@"RLCCurrentDetector"] as IEnumParameter;
            ((IDataObject)RLCCurrentDetector).Value = m_utilities.String2Detector(m[1]);
        }

        /// <summary>
        /// While marker noise is on the reply is always SMP. Otherwise it is the stored
        /// RLCCurrentDetector converted back to its legacy text.
        /// </summary>
        public void det_q(string[] m)
        {
            var RLCMkNoiseState= m_gpsaParms[@"RLCMkNoiseState"] as IBooleanParameter;
            if (((IParameter<bool>)RLCMkNoiseState).Value)
            {
                m_cdf.ToTransport(@"SMP");
            }
            else
            {
                var RLCCurrentDetector = m_gpsaParms[@"RLCCurrentDetector"] as IEnumParameter;
                m_cdf.ToTransport(m_utilities.DetectorTypeToLegacyString((Agilent.SA.Types.Detector)((IDataObject)RLCCurrentDetector).Value));
            }
        }
        
        /// <summary>
        /// Measures occupied bandwidth between the delta marker's reference and its offset, then
        /// moves the markers onto the result and replies with the bandwidth. A delta marker is
        /// created first so the marker X values below are read from a delta marker.
        /// </summary>
        public void delmkbw_q(string[] m)
        {
            double startFreq, stopFreq, obw;
            bool doZeroSpanFlatten;

            IDoubleParameterArray markerXBase = m_gpsaParms["MarkerXBase"] as IDoubleParameterArray;
            IBooleanParameter zeroSpanBoolean = (IBooleanParameter)m_gpsaParms["ZeroSpanBoolean"];
            IBooleanParameterArray traceDisplay = m_gpsaParms["Trace Display"] as IBooleanParameterArray;

            doZeroSpanFlatten = ((IParameter<bool>)zeroSpanBoolean).Value;
            
            m_markerControls.CreateMarker(LegacyMarkerMode.Delta);

            double userMarkerValue = m_markerControls.GetActiveMarker.DeltaXValue;
            double markerX = m_markerControls.GetActiveMarker.XValue;
            // An offset of zero spans no frequency range, so the reply is "0" and no measurement
            // runs.
            if (markerX == 0)
            {
                m_cdf.ToTransport("0");
                return;
            }

            // Orders the window so that start is always below stop. Example: reference 100 MHz and
            // offset -20 MHz give 80 to 100 MHz; an offset of +20 MHz gives 100 to 120 MHz.
            if (markerX < 0)
            {
                startFreq = userMarkerValue + markerX;
                stopFreq = userMarkerValue;
            }
            else
            {
                startFreq = userMarkerValue;
                stopFreq = userMarkerValue + markerX;
            }
            m_obwMeas.StartFrequency = startFreq;
            m_obwMeas.StopFrequency = stopFreq;
            m_obwMeas.TraceID = m_utilities.String2TraceMapping(m[1]);
            double currOccPowerPerc;
            // A nonempty m[2] is parsed with Double.Parse, which throws on bad text, and is stored
            // as the occupied power percent. An empty m[2] keeps the stored percent.
            if (m[2] != "")
            {
                double sentOccPowerPerc = Double.Parse(m[2]);
                m_State.occupiedPowerPercent = sentOccPowerPerc;
                if (m_State.occupiedPowerPercent != sentOccPowerPerc)
                {
                    sentOccPowerPerc = m_State.occupiedPowerPercent;
                }
            }
            else
            {
                currOccPowerPerc = m_State.occupiedPowerPercent;
            }
            // The measurement runs only when the target trace is displayed. Otherwise the reply is
            // 0 and the markers are not moved.
            if (((IParameter<bool>)traceDisplay[m_obwMeas.TraceNum]).Value)  //save some time
            {
                obw = m_obwMeas.Execute();
                // In zero span the markers are rebuilt from scratch. A normal marker goes to the
                // lowest X found and a delta marker spans to the highest. Each call builds the
                // value+unit, value, unit token layout that mkt_n and mkd_n expect.
                if (doZeroSpanFlatten)
                {
                    double flatSpan = m_obwMeas.MaxMarkerX - m_obwMeas.MinMarkerX;
                    m_markerControls.DisableAllMarkers();
                    mkt_n(new string[] { m_obwMeas.MinMarkerX + "S", m_obwMeas.MinMarkerX.ToString(), "S" });
                    mkd_n(new string[] { flatSpan + "MHZ", flatSpan.ToString(), "MHZ" });
                }
                else
                {
                    // In swept span the normal marker goes to the lower edge and the delta marker
                    // is set to the bandwidth in Hz.
                    mkn_n(new string[] { m_obwMeas.MinMarkerX + "HZ", m_obwMeas.MinMarkerX.ToString(), "HZ" });
                    mkd_n(new string[] { obw + "HZ", obw.ToString(), "HZ" });
                }
            }
            else
            {
                m_State.getMarkerOn(m_State.activeMarker);
                obw = 0;
            }
            m_cdf.ToTransport(m_utilities.FormatFrequency(obw));
        }
      
        /// <summary>
        /// Always answers OFF, whatever the instrument state.
        /// </summary>
        public void demod_q(string[] m)
        {
            m_cdf.ToTransport(Router.DemodType.OFF.ToString());
        }
        
        /// <summary>
        /// Any token other than ON, in any case, turns forced simulation off. The array must hold
        /// at least three tokens, and a null or empty m[2] leaves SimulationData unchanged.
        /// </summary>
        public void diagData(string[] m)
         {
            var lsForceSimModeParam = m_gpsaParms["ForceSimulation"] as IBooleanParameter;
            var intSimDataParam = m_gpsaParms["SimulationData"] as IIntParameter;

            if (m[1].ToUpper() == "ON")
            {
                ((IParameter<Boolean>)lsForceSimModeParam).Value = true;
            }
            else
            {
                ((IParameter<Boolean>)lsForceSimModeParam).Value = false;
            }
            // Int32.Parse throws for a nonnumeric m[2]. Zero is written just before the parsed
            // value.
            if(((m[2] != null) && (m[2] != "")))
            {
                ((IParameter<Int32>)intSimDataParam).Value = 0;
                ((IParameter<Int32>)intSimDataParam).Value = Int32.Parse(m[2]);
            }

        }
       
        /// <summary>
        /// Int32.Parse throws for a nonnumeric level, and in that case the log level is not
        /// changed.
        /// </summary>
        public void diagLogLevel(string[] m)
        {
            int logLevel = Int32.Parse(m[1]);
            m_cdf.SetLogLevel(logLevel);
        }
        
        /// <summary>
        /// Any token other than ON turns the flag off.
        /// </summary>
        public void diagSerial(string[] m)
        {
            if (m[1].ToUpper() == "ON")
            {
                m_useOriginalSerialNumber = true;
            }
            else
            {
                m_useOriginalSerialNumber = false;
            }
        }

        /// <summary>
        /// Sets and enables the display line. Models up to 8565 send the number with its unit
        /// token. "DB" becomes "DBM", so "-20", "DB" produces ":DISP:WIND:TRAC:Y:DLIN -20DBM".
        /// </summary>
        public void dl_n(string[] m)
        {
            int model = int.Parse(((IEnumParameter)m_gpsaParms["LegacyEmuMode"]).Value.ToString().Substring(2, 4));
            if (model <= 8565)
            {
                string d = ignoreFrequencyTimeUnits(r2s(m[2]));
                if (d.ToUpper() == "DB")
                    d = "DBM";
                m_cdf.ToScpi(":DISP:WIND:TRAC:Y:DLIN:STATE ON");
                m_cdf.ToScpi(":DISP:WIND:TRAC:Y:DLIN " + m[1] + d);
            }
            else
            {
                // Higher models convert the value to dBm themselves. The conversion uses the
                // current Y axis unit text, so a relative unit is resolved against that unit and
                // the line is always sent in DBM.
                var amUnits = m_gpsaParms["Y Axis Unit"] as IAmplitudeUnitParameter;
                string refLevUnits = ((IParameter)amUnits).FormattedValue.ToString();
                double d = m_utilities.ToDBM_8566(m[1], m[2], refLevUnits, false);
                m_cdf.ToScpi(":DISP:WIND:TRAC:Y:DLIN:STATE ON");
                m_cdf.ToScpi(":DISP:WIND:TRAC:Y:DLIN " + d + "DBM");
            }
        }
       
        /// <summary>
        /// A numeric token steps the display line that many times up or down, and 0 only enables
        /// it. ON or OFF sets the state, AUTO enables the line at level 0, and anything else is
        /// sent as a level after r2s.
        /// </summary>
        public void dl(string[] m)
        {
            Regex re = new Regex(@"-?\d+");
            // As in cf, the pattern need not match the whole token, and int.Parse then throws for
            // mixed text.
            if (re.Match(m[1]).Success)
            {
                int stepCount = int.Parse(m[1]);
                if (stepCount > 0)
                {
                    m_cdf.ToScpi(":DISP:WIND:TRAC:Y:DLIN:STATE ON");
                    for (int i = 0; i < stepCount; i++)
                            m_cdf.ToScpi(":DISP:WIND:TRAC:Y:DLIN UP");
                }
                else if (stepCount == 0)
                {
                    m_cdf.ToScpi(":DISP:WIND:TRAC:Y:DLIN:STATE ON");
                }
                else if (stepCount < 0)
                {
                    m_cdf.ToScpi(":DISP:WIND:TRAC:Y:DLIN:STATE ON");
                    for (int i = 0; i < Math.Abs(stepCount); i++)
                        m_cdf.ToScpi(":DISP:WIND:TRAC:Y:DLIN DOWN");
                }
            }
            else if (m[1].ToUpper() == "ON" || m[1].ToUpper() == "OFF")
            {
                m_cdf.ToScpi(":DISP:WIND:TRAC:Y:DLIN:STATE " + m[1]);
            }
            else if (m[1].ToUpper() == "AUTO")
            {
                m_cdf.ToScpi(":DISP:WIND:TRAC:Y:DLIN:STATE ON");
                m_cdf.ToScpi(":DISP:WIND:TRAC:Y:DLIN 0");
            }
            else
            {
                m_cdf.ToScpi(":DISP:WIND:TRAC:Y:DLIN:STATE ON");
                m_cdf.ToScpi(":DISP:WIND:TRAC:Y:DLIN " + r2s(m[1]));
            }
        }
        
        public void dl_q(string[] m)
        {
            m_utilities.SendPower(m_cdf.QueryScpi(":DISP:WIND:TRAC:Y:DLIN?"));
        }
        
        public void dle(string[] m)
        {
            m_cdf.ToScpi(":DISP:WIND:TRAC:Y:DLIN:STATE " + m[1]);
        }

        /// <summary>
        /// The query result "0" maps to OFF. Any other reply, including an error string, maps to
        /// ON.
        /// </summary>
        public void dle_q(string[] m)
        {
            m_cdf.ToTransport((m_cdf.QueryScpi(":DISP:WIND:TRAC:Y:DLIN:STATE?") == "0" ? "OFF" : "ON"));        
        }

        /// <summary>
        /// With a unit token, the delay is always enabled, even at zero. Without a unit, zero
        /// disables the delay and any other value enables it. Example: "0", "S" turns the delay on
        /// at 0 s, while "0", "" turns it off.
        /// </summary>
        public void dlyswp_n(string[] m)
        {
            double d = m_utilities.ToSeconds(m[1], r2s(m[2]));
            if (m[2] != "")
            {
                ((IBooleanParameter)m_gpsaParms["Trigger Delay State"]).Value = true;
                ((ITimeParameter)m_gpsaParms["Trigger Delay"]).Value = d;
                return;
            }

            if (d == 0)
            {
                ((IBooleanParameter)m_gpsaParms["Trigger Delay State"]).Value = false;
                ((ITimeParameter)m_gpsaParms["Trigger Delay"]).Value = d;
            }
            else
            {
                ((IBooleanParameter)m_gpsaParms["Trigger Delay State"]).Value = true;
                ((ITimeParameter)m_gpsaParms["Trigger Delay"]).Value = d;
            }
        }
     
        /// <summary>
        /// UP and DN enable the delay before stepping, so a step never happens while the delay is
        /// off. Any token other than UP, DN, ON, 1, OFF or 0 throws a plain Exception and leaves
        /// both parameters untouched.
        /// </summary>
        public void dlyswp(string[] m)
        {
            ITimeParameter param = (ITimeParameter)m_gpsaParms["Trigger Delay"];
            IBooleanParameter onOff = (IBooleanParameter)m_gpsaParms["Trigger Delay State"];

            switch(m[1].ToUpper())
            {
                case "UP":
                {
                    onOff.Value = true;
                    ((IParameter)param).StepUp();
                    break;
                }
                case "DN":
                {
                    onOff.Value = true;
                    ((IParameter)param).StepDown();
                    break;
                }
                case "ON":
                case "1":
                {
                    onOff.Value = true;
                    break;
                }
                case "OFF":
                case "0":
                {
                    onOff.Value = false;
                    break;
                }
                default:
                {
                    throw new Exception();
                }
            }
        }
       
        /// <summary>
        /// A disabled delay is reported as 0, whatever delay value is stored.
        /// </summary>
        public void dlyswp_q(string[] m)
        {
            m_cdf.Comment("If the delay line is off, return 0");
            string result = m_cdf.QueryScpi(":TRIG:DEL:STATE?");
            if (result == "0")
            {
                m_cdf.ToTransport("0");
            }
            else
            {
                m_utilities.SendGeneric(m_cdf.QueryScpi(":TRIG:DEL?"));
            }
        }
        
        /// <summary>
        /// Always waits for pending commands, but only models 8566 and 8568 send a reply. Other
        /// models answer nothing, unlike done_q.
        /// </summary>
        public void done(string[] m)
        {
            m_cdf.WaitCommandComplete();

            int model = int.Parse(((IEnumParameter)m_gpsaParms["LegacyEmuMode"]).Value.ToString().Substring(2, 4));
            if (model == 8566 || model == 8568 )   //8566 has this behavior
                m_cdf.ToTransport("1");
        }
       
        /// <summary>
        /// Waits for pending commands, then always replies "1".
        /// </summary>
        public void done_q(string[] m)
        {
            m_cdf.WaitCommandComplete();
            m_cdf.ToTransport("1");
        }

        /// <summary>
        /// Reads one point from the trace selected by the display address and then advances the
        /// read offset, so repeated dr calls walk through consecutive points. Address 1 maps to
        /// index 0, 1025 to 1 and 3073 to 2. Any other address falls back to index 0.
        /// </summary>
        public void dr(string[] m)
        {
            int traceIndex = 0;
            switch (m_State.displayAddress)
            {
                case 1:
                    traceIndex = 0;
                    break;
                case 1025:
                    traceIndex = 1;
                    break;
                case 3073:
                    traceIndex = 2;
                    break;
                default:
                    traceIndex = 0;
                    break;
            }
            int addressOffset = m_State.displayAddressInc;
            double value = m_mathControls.ExecuteDr(traceIndex, addressOffset);
            // Incremented after the read, so the first dr after da uses offset 0.
            m_State.displayAddressInc = m_State.displayAddressInc + 1;
            m_cdf.ToTransport(value.ToString());
        }
        
        /// <summary>
        /// Finishes limit editing and then clears IsFlat.
        /// </summary>
        public void editDone(string[] m)
        {
            m_limitControls.EditDone();
            m_limitControls.IsFlat = false;
        }
        
        /// <summary>
        /// Peak search, expressed as mkpk with the HI argument.
        /// </summary>
        public void e1(string[] m)
        {
            mkpk(new string[2] { "", "HI" });
        }
        
        /// <summary>
        /// Creates a normal marker and moves the center frequency to it. The marker's X is then set
        /// to the new center value, read after DoMarkerToCF has run.
        /// </summary>
        public void e2(string[] m)
        {
            IFrequencyParameter p1 = m_gpsaParms["Center Frequency"] as IFrequencyParameter;
            
            m_markerControls.CreateMarker(LegacyMarkerMode.Normal).DoMarkerToCF();
            m_markerControls.GetActiveMarker.XValue = p1.Value;
        }
        
        public void e3(string[] m)
        {
            m_markerControls.CreateMarker(LegacyMarkerMode.Normal).DoMarkerToCFStep();
        }
        
        public void e4(string[] m)
        {
            m_markerControls.CreateMarker(LegacyMarkerMode.Normal).DoMarkerToRefLevel();
        }
        
        /// <summary>
        /// Models up to 8565 return the current error buffer. Higher models always reply with a
        /// fixed four-field all-zero list, whatever errors are pending.
        /// </summary>
        public void err_q(string[] m)
        {
            int model = int.Parse(((IEnumParameter)m_gpsaParms["LegacyEmuMode"]).Value.ToString().Substring(2, 4));
            if (model <= 8565 )
            {
                m_cdf.ToTransport(m_cdf.ErrorBuffer.GetCurrentErrors());
            }
            else
            {
                //Legacy 8566 ERR? Result string is x,x,x,x.
                string Result = "0,0,0,0";
                m_cdf.ToTransport(Result);
            }
        }
        
        /// <summary>
        /// Divides the reported power-on elapsed time by 60 before sending it as an integer.
        /// Example: a reply of 7200 is sent as 120. A nonnumeric reply makes double.Parse throw.
        /// </summary>
        public void et_q(string[] m)
        {
            double value = double.Parse(m_cdf.QueryScpi(":SYST:PON:ETIM?"));
            value = value / 60;
            m_utilities.SendInteger(value);
        }
        
        /// <summary>
        /// Sets the start frequency. Models up to 8565 use Number and higher ones use Number_8566.
        /// Only model 8566 takes the special path, which writes the UI start and stop parameters
        /// itself; every other model, including 8568, sends SCPI.
        /// </summary>
        public void fa_n(string[] m)
        {
            double d;
            int model = int.Parse(((IEnumParameter)m_gpsaParms["LegacyEmuMode"]).Value.ToString().Substring(2, 4));
            if(model <= 8565)
             {
                d = m_utilities.Number(m[1], m[2]);
            }
            else
            {
                d = m_utilities.Number_8566(m[1], m[2]);
            }
            if (model == 8566)
            {
                IFrequencyParameter stopP = (IFrequencyParameter)m_gpsaParms["Stop Frequency UI"];
                double stopValue = ((IParameter<double>)stopP).Value;
                // An exact match with the current stop turns the command into a zero-span
                // measurement at d.
                if (stopValue == d)
                {
                    m_cdf.ToScpi(":FREQ:CENT " + d); //command says start, but it really works as center in the 8566
                    m_cdf.ToScpi(":FREQ:SPAN 0");
                }
                else
                {
                    //generate an intermediate stop value for GPSA
                    if (d == 1.999999999e9)
                    {
                        stopValue = 2.499999999e9;
                    }
                    else
                    {
                        if (d < 2e9)     //below 2 GHz
                        {
                            if (stopValue > 2.5e9)
                            {
                                stopValue = 2.5e9;
                            }
                            else if (d > (stopValue - 100) && d != stopValue)
                            {
                                stopValue = d + 100;
                            }
                        }
                        else //2 GHz and above
                        {
                            if (d > (stopValue - 100) && d != stopValue)
                            {
                                stopValue = d + 100;
                            }
                        }
                    }

                    IFrequencyParameter startP = (IFrequencyParameter)m_gpsaParms["Start Frequency UI"];
                    // When d exceeds the current stop, stop is raised before start is written, so
                    // start is never written above the stop value in place. In both other cases
                    // start is written first.
                    if (d > ((IParameter<double>)stopP).Value)
                    {
                        ((IParameter<double>)stopP).Value = stopValue;
                        ((IParameter<double>)startP).Value = d;
                    }
                    else if (stopValue < ((IParameter<double>)startP).Value)
                    {
                        ((IParameter<double>)startP).Value = d;
                        ((IParameter<double>)stopP).Value = stopValue;
                    }
                    else
                    {
                        ((IParameter<double>)startP).Value = d;
                        ((IParameter<double>)stopP).Value = stopValue;
                    }
                }
            }
            else
            {
                // After a plain start write, a span below LegacyInstrument.MinimumSpan is widened
                // by setting stop to 100 Hz above the new start.
                m_cdf.ToScpi(":FREQ:STAR " + d);
                double SpanStatus = double.Parse(m_cdf.QueryScpi(":FREQ:SPAN?"));
                if (SpanStatus < LegacyInstrument.MinimumSpan)
                {
                    m_cdf.ToScpi(":FREQ:STOP " + (d + 100));
                }
            }
        }
        
        /// <summary>
        /// Steps the start frequency by count, or sends m[1] through r2s as a value. Then it
        /// applies the same minimum-span widening as fa_n, based on the start value read back from
        /// the instrument.
        /// </summary>
        public void fa(string[] m)
        {
            Regex re = new Regex(@"-?\d+");
            // A token containing digits anywhere enters the step branch, and int.Parse throws if
            // it is not a whole integer. A zero count sends no step.
            if (re.Match(m[1]).Success)
            {
                int stepCount = int.Parse(m[1]);
                if (stepCount > 0)
                {
                    for (int i = 0; i < stepCount; i++)
                    {
                        m_cdf.ToScpi(":FREQ:STAR UP");
                    }
                }
                else if ((stepCount != 0) && (stepCount < 0))
                {
                    for (int i = 0; i < Math.Abs(stepCount); i++)
                    {
                        m_cdf.ToScpi(":FREQ:STAR DOWN");
                    }
                }
            }
            else
            {
                m_cdf.ToScpi(":FREQ:STAR " + r2s(m[1]));
            }

            // The span and start are queried after the change, so the widening uses the values the
            // instrument actually accepted.
            double SpanStatus = double.Parse(m_cdf.QueryScpi(":FREQ:SPAN?"));
            if (SpanStatus < LegacyInstrument.MinimumSpan)
            {
                m_cdf.ToScpi(":FREQ:STOP " + (double.Parse(m_cdf.QueryScpi(":FREQ:STAR?")) + 100));
            }
        }
       
        public void fa_q(string[] m)
        {
            m_utilities.SendFrequency(m_cdf.QueryScpi(":FREQ:STAR?"));
        }
        
    }
}
