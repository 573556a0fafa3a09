/*
 * Runs an adjacent channel power measurement and handles its SCPI-style set and query routes,
 * keeping all settings in the m_gpsaParms parameter table and all results and saved state in
 * m_acpMeas. adjchanpwr clears the error flag and reads the center frequency. When the state
 * string is exactly "DFLT", it saves the user's span, bandwidth, detector, sweep, averaging and
 * gate settings and applies derived ones. It then checks span and RBW against the channel
 * geometry, sweeps, waits, calls m_acpMeas.Execute and restores the saved settings. acpcompute
 * runs the same checks and Execute on the existing trace without sweeping or touching settings.
 * Setters clamp input before storing it, and the result queries read m_acpMeas properties only.
 */
using System;
using Keysight.SA.Data;
using Agilent.SA.InstInterfaces;
using Agilent.SA.MessageCatalog;
using Agilent.SA.Rlbc;
using Agilent.SA.Utility;

namespace Agilent.SA.Rlbc
{
    public partial class Router
    {
        #region Adjacent Channel Power
         // ********************* Measurement ********************

        // route  :ADJChanpwr
        public void adjchanpwr(string[] m)
        {
            // The error flag is cleared right after this so that a code left from an earlier call
            // cannot block this run; 0 is the only value that lets the measurement proceed.
            m_cdf.Comment("ACP Meas");

            // set as errors will be detected
            m_acpMeas.acpErrorFlag = 0;

            // Get the data that doesnt need to be saved and restored
            // read center frequency
            m_acpMeas.AcpFrequency = ((IFrequencyParameter)m_gpsaParms["Center Frequency"]).Value;


            // trick to use measurement or switch to default
            if (((IStringParameter)m_gpsaParms["AcpMeasuremetState"]).Value == "DFLT")
            {
                // Only the exact, case-sensitive string "DFLT" enters this branch. Every value
                // saved here is what both revert blocks write back later, so the saves must come
                // before any of the writes below.
                m_cdf.Comment("Measurement Default selected, changing settings to optomise measurement");
                //save present settings
                m_acpMeas.measurementSpan = ((IFrequencyParameter)m_gpsaParms["Span"]).Value;
                // The auto flags are saved separately from the bandwidth values so that the revert
                // step can tell whether to restore a fixed number or to switch auto coupling back
                // on.
                m_acpMeas.resBandwidthAuto = ((IBooleanParameter)m_gpsaParms["RbwMode"]).Value;
                m_acpMeas.resBandwidth = ((IFrequencyParameter)m_gpsaParms["Resolution Band Width"]).Value;
                m_acpMeas.videoBandwidthAuto = ((IBooleanParameter)m_gpsaParms["VbwMode"]).Value;
                m_acpMeas.videoBandwidth = ((IFrequencyParameter)m_gpsaParms["Video Bandwidth"]).Value;
                // The detector enum is stored as an int so it can be compared with acpDetectorMode
                // and cast back on restore.
                m_acpMeas.detectorMode = (int)((IEnumParameter)m_gpsaParms["LegacyDetector"]).Value;
                m_acpMeas.sweepMode = ((IBooleanParameter)m_gpsaParms["Sweep Time Auto"]).Value;
                m_acpMeas.videoAveragingMode = ((IBooleanParameter)m_gpsaParms["Average State"]).Value;
                // Gate state is the last setting saved; anything added to the saved set also needs
                // a matching write in both revert blocks.
                m_acpMeas.gatedMode = ((IBooleanParameter)m_gpsaParms["GateState"]).Value;

                // set defaults
                // span is multiplied by 1.035 to enable seamless stitching when span is reduced
                // this is not the reducd span  for the ACP measurement it is the span that has been
                // saved away and thus will get recovered on exit
                m_acpMeas.acpSpan = (((IDoubleParameter)m_gpsaParms["AcpMeasurementBandwidth"]).Value + 2.0*(((IDoubleParameter)m_gpsaParms["AcpAlternateChannels"]).Value+1.0)*((IDoubleParameter)m_gpsaParms["AcpMeasurementSpacing"]).Value) * 1.035;
                
                // res BW in ACP is two decades lower
                m_acpMeas.acpResBandwidth = ((IDoubleParameter)m_gpsaParms["AcpMeasurementBandwidth"]).Value * 0.01;

                // vid BW is 10X res BW
                m_acpMeas.acpVideoBandwidth = m_acpMeas.acpResBandwidth * 10.0;


                // change the required values an exit
               
                if(m_acpMeas.acpSpan != m_acpMeas.measurementSpan)
                {
                    ((IFrequencyParameter)m_gpsaParms["Span"]).Value = m_acpMeas.acpSpan;
                }

                // Worked example for the derivation above, with bandwidth 1 MHz, spacing 1 MHz and
                // 1 alternate channel: acpSpan = (1e6 + 2*(1+1)*1e6)*1.035 = 5.175 MHz, RBW =
                // 1e6*0.01 = 10 kHz, and VBW = 100 kHz. Each setting is written only when it
                // differs from the saved one.
                if(m_acpMeas.acpResBandwidth != m_acpMeas.resBandwidth)
                {
                    ((IFrequencyParameter)m_gpsaParms["Resolution Band Width"]).Value = m_acpMeas.acpResBandwidth;
                }

                // The video bandwidth target comes from the derived RBW, not from the user's saved
                // RBW.
                if (m_acpMeas.acpVideoBandwidth != m_acpMeas.videoBandwidth)
                {
                    ((IFrequencyParameter)m_gpsaParms["Video Bandwidth"]).Value = m_acpMeas.acpVideoBandwidth;
                }

                // The detector, sweep, averaging and gate targets are read from m_acpMeas as they
                // stand; this method never assigns them.
                if (m_acpMeas.acpDetectorMode != m_acpMeas.detectorMode)
                {
                    ((IEnumParameter)m_gpsaParms["LegacyDetector"]).Value = m_acpMeas.acpDetectorMode;
                }

                // Sweep time auto is compared as a boolean, so it is written only when the saved
                // state and the target differ.
                if (m_acpMeas.acpSweepMode != m_acpMeas.sweepMode)
                {
                    ((IBooleanParameter)m_gpsaParms["Sweep Time Auto"]).Value = m_acpMeas.acpSweepMode;
                }

               

                // Averaging is switched only on a mismatch; the saved value is still restored
                // unconditionally later.
                if (m_acpMeas.acpVideoAveraging != m_acpMeas.videoAveragingMode)
                {
                    ((IBooleanParameter)m_gpsaParms["Average State"]).Value = m_acpMeas.acpVideoAveraging;
                }

                // Gate state follows the same compare-then-write pattern as the settings above.
                if (m_acpMeas.acpGatedMode != m_acpMeas.gatedMode)
                {
                    ((IBooleanParameter)m_gpsaParms["GateState"]).Value = m_acpMeas.acpGatedMode;
                }

            }

            // check for legal settings
            m_cdf.Comment("Checking for legal parameter settings");
            
            // The minimum span is the channel bandwidth plus (alternates + 1) spacings on each
            // side, which is 5 MHz for the example above. The checks read the live Span, so in
            // "DFLT" mode they see the span just written. Because this is an else-if chain, only
            // the first failing rule sets the flag.
            if (((IFrequencyParameter)m_gpsaParms["Span"]).Value < ((IDoubleParameter)m_gpsaParms["AcpMeasurementBandwidth"]).Value + 2.0 * (((IDoubleParameter)m_gpsaParms["AcpAlternateChannels"]).Value + 1.0) * ((IDoubleParameter)m_gpsaParms["AcpMeasurementSpacing"]).Value)
            {
                // This flag code is left in m_acpMeas.acpErrorFlag for later inspection; no sweep
                // or Execute happens while it is non-zero.
                m_acpMeas.acpErrorFlag = 909; // span too small
            }
            else if (((IFrequencyParameter)m_gpsaParms["Span"]).Value > 25.0 * ((IDoubleParameter)m_gpsaParms["AcpMeasurementBandwidth"]).Value) 
            {
                // The upper bound is 25 times the bandwidth and does not depend on spacing. With 2
                // alternates, the two bounds leave no legal span once spacing exceeds 4 times the
                // bandwidth; for example, a 1 MHz bandwidth with 5 MHz spacing needs at least 31
                // MHz but allows at most 25 MHz.
                m_acpMeas.acpErrorFlag = 910; // span too big
            }
            else if (((IFrequencyParameter)m_gpsaParms["Resolution Band Width"]).Value > ((IDoubleParameter)m_gpsaParms["AcpMeasurementBandwidth"]).Value) 
            { 
                // The RBW may not exceed the channel bandwidth; the derived "DFLT" RBW of 1% of
                // the bandwidth always meets this rule for a positive bandwidth.
                m_acpMeas.acpErrorFlag = 919; // res BW too big for peak to rms comp
            }


            // go and measure
            if (m_acpMeas.acpErrorFlag == 0)
            {
                // Restart a new sweep
                m_cdf.Comment("Restarting a new sweep");
                // Starts a new sweep so that Execute works on fresh trace data.
                m_cdf.ToScpi(":INIT:IMM");
                // The *OPC? query answers only after pending operations finish, so it holds back
                // Execute until the sweep started above is complete.
                m_cdf.QueryScpi("*OPC?");

                // Main function
                // Calculate results from trace
                m_cdf.Comment("Calculating results from trace and user settings");
                // The result queries in the Results region read m_acpMeas properties directly, so
                // they return whatever the most recent Execute from this method or acpcompute left
                // there.
                m_acpMeas.Execute();

                // revert settings
                if (((IStringParameter)m_gpsaParms["AcpMeasuremetState"]).Value == "DFLT")
                {
                    // The state is read again here, not cached from entry. Unlike the apply step,
                    // the restore writes every setting unconditionally, with span first and the
                    // detector last.
                    m_cdf.Comment("Changing settings to original user settings");
                    ((IFrequencyParameter)m_gpsaParms["Span"]).Value = m_acpMeas.measurementSpan;

                    // When RBW was on auto at entry, setting the mode flag back to true returns
                    // RBW to auto coupling instead of pinning it to the number read at entry.
                    if (!m_acpMeas.resBandwidthAuto)
                    {
                        ((IFrequencyParameter)m_gpsaParms["Resolution Band Width"]).Value = m_acpMeas.resBandwidth;
                    }
                    else
                    {
                        ((IBooleanParameter)m_gpsaParms["RbwMode"]).Value = m_acpMeas.resBandwidthAuto;
                    }


                    // Video bandwidth is restored by the same rule as RBW: a fixed value if auto
                    // was off, otherwise the auto flag.
                    if (!m_acpMeas.videoBandwidthAuto)
                    {
                        ((IFrequencyParameter)m_gpsaParms["Video Bandwidth"]).Value = m_acpMeas.videoBandwidth;
                    }
                    else
                    {
                        ((IBooleanParameter)m_gpsaParms["VbwMode"]).Value = m_acpMeas.videoBandwidthAuto;
                    }

                    ((IBooleanParameter)m_gpsaParms["Sweep Time Auto"]).Value = m_acpMeas.sweepMode;
                    ((IBooleanParameter)m_gpsaParms["Average State"]).Value = m_acpMeas.videoAveragingMode;
                    ((IBooleanParameter)m_gpsaParms["GateState"]).Value = m_acpMeas.gatedMode;
                    ((IEnumParameter)m_gpsaParms["LegacyDetector"]).Value = m_acpMeas.detectorMode;
                }

            }
            else
            {
                // The "DFLT" settings were applied before validation, so a failed check must still
                // restore them; otherwise the measurement's span and bandwidths would stay in
                // place for the user.
                if (((IStringParameter)m_gpsaParms["AcpMeasuremetState"]).Value == "DFLT")
                {
                    //revert settings on exit as error happened on entry
                    
                    m_cdf.Comment("Changing settings to original user settings");
                    ((IFrequencyParameter)m_gpsaParms["Span"]).Value = m_acpMeas.measurementSpan;

                    // This restore matches the success path line for line, so any change to one
                    // should be made to both.
                    if (!m_acpMeas.resBandwidthAuto)
                    {
                        ((IFrequencyParameter)m_gpsaParms["Resolution Band Width"]).Value = m_acpMeas.resBandwidth;
                    }
                    else
                    {
                        ((IBooleanParameter)m_gpsaParms["RbwMode"]).Value = m_acpMeas.resBandwidthAuto;
                    }


                    // The VBW restore follows the same auto-or-fixed rule as the success path.
                    if (!m_acpMeas.videoBandwidthAuto)
                    {
                        ((IFrequencyParameter)m_gpsaParms["Video Bandwidth"]).Value = m_acpMeas.videoBandwidth;
                    }
                    else
                    {
                        ((IBooleanParameter)m_gpsaParms["VbwMode"]).Value = m_acpMeas.videoBandwidthAuto;
                    }

                    ((IBooleanParameter)m_gpsaParms["Sweep Time Auto"]).Value = m_acpMeas.sweepMode;
                    ((IBooleanParameter)m_gpsaParms["Average State"]).Value = m_acpMeas.videoAveragingMode;
                    ((IBooleanParameter)m_gpsaParms["GateState"]).Value = m_acpMeas.gatedMode;
                    ((IEnumParameter)m_gpsaParms["LegacyDetector"]).Value = m_acpMeas.detectorMode;
                }

                // inform user of illegal parameters
                m_cdf.Comment("Illegal parmeter settings, measurement aborted, check error flag for details");

            }
        }

        // route  :ACPCOMpute
        // send the command without re-measurement
        public void acpcompute(string[] m)
        {
            // Recomputes from the trace already taken: there is no sweep, no *OPC? wait and no
            // "DFLT" settings change, so validation runs against the instrument's current span and
            // RBW.
            m_acpMeas.acpErrorFlag = 0;
            m_cdf.Comment("ACP Compute");

            // read center frequency
            m_acpMeas.AcpFrequency = ((IFrequencyParameter)m_gpsaParms["Center Frequency"]).Value;

            // These checks and codes duplicate those in adjchanpwr; limits changed in one place
            // need the same change here.
            if (((IFrequencyParameter)m_gpsaParms["Span"]).Value < ((IDoubleParameter)m_gpsaParms["AcpMeasurementBandwidth"]).Value + 2.0 * (((IDoubleParameter)m_gpsaParms["AcpAlternateChannels"]).Value + 1.0) * ((IDoubleParameter)m_gpsaParms["AcpMeasurementSpacing"]).Value)
            {
                m_acpMeas.acpErrorFlag = 909; // span too small
            }
            else if (((IFrequencyParameter)m_gpsaParms["Span"]).Value > 25.0 * ((IDoubleParameter)m_gpsaParms["AcpMeasurementBandwidth"]).Value)
            {
                m_acpMeas.acpErrorFlag = 910; // span too big
            }
            else if (((IFrequencyParameter)m_gpsaParms["Resolution Band Width"]).Value > ((IDoubleParameter)m_gpsaParms["AcpMeasurementBandwidth"]).Value)
            {
                m_acpMeas.acpErrorFlag = 919; // res BW too big for peak to rms comp
            }


            // go and measure
            if (m_acpMeas.acpErrorFlag == 0)
            {


                // Calculate results from trace
                m_cdf.Comment("Calculating results from trace and user settings");
                // Execute runs on whatever trace data exists, which may come from a sweep taken
                // under different settings.
                m_acpMeas.Execute();

            }
            else
            {
                // inform user of illegal parameters
                m_cdf.Comment("Illegal parmeter settings, measurement aborted, check error flag for details");

            }
        }

        #endregion

        #region Parameters
        // *********************  Parameters  ********************




        // route  :ACPSP 
        public void acpsp_n(string[] m)
        {
            // m[1] and m[2] both go to m_utilities.Number, so the argument array needs at least
            // three entries. The result is clamped to 100 through 25e9; for example, an input of
            // 50 is stored as 100.
            double temp = m_utilities.Number(m[1], m[2]);

            // range check
            if (temp < 100)
            {
                temp = 100;
            }

            // spec > 25GHz
            if (temp > 25.0e9)
            {
                temp = 25.0e9;
            }


            // set it in the app
            ((IDoubleParameter)m_gpsaParms["AcpMeasurementSpacing"]).Value = temp;
        }

        // route  :ACPBW 
        public void acpbw_n(string[] m)
        {
            // The bandwidth is clamped to 200 through 50e9, twice the spacing limits; for example,
            // 60e9 is stored as 50e9.
            double temp = m_utilities.Number(m[1], m[2]);

            // range check
            if (temp < 200)
            {
                temp = 200;
            }

            // spec > 50GHz
            if (temp > 50.0e9)
            {
                temp = 50.0e9;
            }

            ((IDoubleParameter)m_gpsaParms["AcpMeasurementBandwidth"]).Value = temp;
        }

        // route  :ACPSP UP|DN
        public void acpsp(string[] m)
        {
            // UP scales by 1.1 and DN by 0.9, so the two steps do not cancel: 1e6 UP gives 1.1e6,
            // and then DN gives 0.99e6. Any other word leaves the value unchanged, but the clamp
            // below still runs.
            if (m[1] == "UP")
            {
                ((IDoubleParameter)m_gpsaParms["AcpMeasurementSpacing"]).Value *= 1.1;
            }
            else if (m[1] == "DN")
            {
                ((IDoubleParameter)m_gpsaParms["AcpMeasurementSpacing"]).Value *= 0.9;
            }

            // Rounding to 4 significant digits comes before the clamp so that the stored bounds
            // stay exact; for example, 1.234e6 UP gives 1.3574e6, which is stored as 1.357e6.
            if (m[1] == "UP" || m[1] == "DN")
            {
                // round to make in line with screen resolution
                ((IDoubleParameter)m_gpsaParms["AcpMeasurementSpacing"]).Value = m_utilities.RoundToSignificantDigits(((IDoubleParameter)m_gpsaParms["AcpMeasurementSpacing"]).Value, 4);
            }

            // check for silly values
            // range check
            if (((IDoubleParameter)m_gpsaParms["AcpMeasurementSpacing"]).Value < 100)
            {
                ((IDoubleParameter)m_gpsaParms["AcpMeasurementSpacing"]).Value = 100;
            }

            // spec > 25GHz
            else if (((IDoubleParameter)m_gpsaParms["AcpMeasurementSpacing"]).Value > 25.0e9)
            {
                ((IDoubleParameter)m_gpsaParms["AcpMeasurementSpacing"]).Value = 25.0e9;
            }
        }

        // route  :ACPBW UP|DN
        public void acpbw(string[] m)
        {
            // This is the same step-and-round scheme as acpsp. For example, 200 DN gives 180,
            // which the clamp below raises back to 200.
            if (m[1] == "UP")
            {
                ((IDoubleParameter)m_gpsaParms["AcpMeasurementBandwidth"]).Value *= 1.1;
            }
            else if (m[1] == "DN")
            {
                ((IDoubleParameter)m_gpsaParms["AcpMeasurementBandwidth"]).Value *= 0.9;
            }

            if (m[1] == "UP" || m[1] == "DN")
            {
                // round to make in line with screen resolution
                ((IDoubleParameter)m_gpsaParms["AcpMeasurementBandwidth"]).Value = m_utilities.RoundToSignificantDigits(((IDoubleParameter)m_gpsaParms["AcpMeasurementBandwidth"]).Value, 4);
            }

            // check for silly values
            // range check
            if (((IDoubleParameter)m_gpsaParms["AcpMeasurementBandwidth"]).Value < 200)
            {
                ((IDoubleParameter)m_gpsaParms["AcpMeasurementBandwidth"]).Value = 200;
            }

            // spec > 50GHz
            else if (((IDoubleParameter)m_gpsaParms["AcpMeasurementBandwidth"]).Value > 50.0e9)
            {
                ((IDoubleParameter)m_gpsaParms["AcpMeasurementBandwidth"]).Value = 50.0e9;
            }

        }


        // route :ACPBW?
        public void acpbw_q(string[] m)
        {
            // The bandwidth is stored as a plain double but is reported through the frequency
            // formatter.
            m_utilities.SendFrequency(((IDoubleParameter)m_gpsaParms["AcpMeasurementBandwidth"]).Value);

        }

        // route :ACPSP?
        public void acpsp_q(string[] m)
        {
            m_utilities.SendFrequency(((IDoubleParameter)m_gpsaParms["AcpMeasurementSpacing"]).Value);
        }

        // route :ACPALTCH
        public void acpaltch(string[] m)
        {
            // An empty unit string is passed, so the count is taken as a bare number. It is
            // clamped to 0 through 2 but not rounded, so 1.5 is stored and enters the span rule as
            // 2*(1.5+1)*spacing.
            double temp = m_utilities.Number(m[1], "");

            // limit to 0 to 2
            if (temp > 2)
            {
                temp = 2;
            }
            else if (temp < 0)
            {
                temp = 0;
            }

            ((IDoubleParameter)m_gpsaParms["AcpAlternateChannels"]).Value = temp;

        }
        // route :ACPALTCH?
        public void acpaltch_q(string[] m)
        {
            // Unlike the other queries, this one uses double.ToString, which formats with the
            // current culture rather than through m_utilities.
            m_cdf.ToTransport(((IDoubleParameter)m_gpsaParms["AcpAlternateChannels"]).Value.ToString());
        }

        // route :ACPALPHA
        public void acpalpha(string[] m)
        {
            // Alpha is clamped to the range 0 through 1; for example, 1.3 is stored as 1 and -0.2
            // as 0.
            double temp = m_utilities.Number(m[1], "");

            // limit to 0 to 1
            if (temp > 1)
            {
                temp = 1;
            }
            else if (temp < 0)
            {
                temp = 0;
            }

            ((IDoubleParameter)m_gpsaParms["AcpAlpha"]).Value = temp;

        }
        // route :ACPALPHA?
        public void acpalpha_q(string[] m)
        {
            // The 0-to-1 alpha value is reported through the same power formatter used for the dB
            // results.
            m_utilities.SendPower(((IDoubleParameter)m_gpsaParms["AcpAlpha"]).Value);
        }

        // route :ACPBRPER
        public void acpbrper(string[] m)
        {

            // The burst period is converted from value and unit in m[1] and m[2] and stored
            // without any range check.
            double temp = m_utilities.ToSeconds(m[1], m[2]);

            // set it
            ((IDoubleParameter)m_gpsaParms["AcpBurstPeriod"]).Value = temp;

        }

        // route :ACPBRPER?
        public void acpbrper_q(string[] m)
        {
            // It is reported through the generic formatter, not the frequency or power formatter.
            m_utilities.SendGeneric(((IDoubleParameter)m_gpsaParms["AcpBurstPeriod"]).Value);
        }

        // route :ACPBRWID
        public void acpbrwid(string[] m)
        {

            // The burst width is stored unchecked, the same as the burst period, so no relation
            // between width and period is enforced here.
            double temp = m_utilities.ToSeconds(m[1], m[2]);

            // set it
            ((IDoubleParameter)m_gpsaParms["AcpBurstWidth"]).Value = temp;

        }

        // route :ACPBRWID?
        public void acpbrwid_q(string[] m)
        {
            m_utilities.SendGeneric(((IDoubleParameter)m_gpsaParms["AcpBurstWidth"]).Value);
        }


        // route :ACPFRQWT
        public void acpfrqwt(string[] m)
        {

            // set it
            ((IStringParameter)m_gpsaParms["AcpFrequencyWeighting"]).Value = m[1];

        }

        // route :ACPFRQWT?
        public void acpfrqwt_q(string[] m)
        {
            // The weighting string is stored verbatim by acpfrqwt, so this query returns exactly
            // what was sent.
            m_cdf.ToTransport(((IStringParameter)m_gpsaParms["AcpFrequencyWeighting"]).Value);
        }

        // route :ACPMSTATE
        public void acpmstate(string[] m)
        {

            // set it
            ((IStringParameter)m_gpsaParms["AcpMeasuremetState"]).Value = m[1];

        }
        /// <summary>
        /// acpmstate accepts any string; only an exact "DFLT" changes the behavior of adjchanpwr,
        /// and any other value runs the measurement on the user's settings.
        /// </summary>
        public void acpmstate_q(string[] m)
        {
            m_cdf.ToTransport(((IStringParameter)m_gpsaParms["AcpMeasuremetState"]).Value);
        }

        // route :ACPT
        public void acpt(string[] m)
        {

            // The time is clamped to the range 1e-6 through 1 s by two independent checks, which
            // cannot conflict because the bounds do not overlap; for example, 5 s is stored as 1
            // s.
            double temp = m_utilities.ToSeconds(m[1], m[2]);

            //check for silly values
            if (temp > 1.0)
            {
                temp = 1.0;
            }
            if (temp < 1.0e-6)
            {
                temp = 1.0e-6;
            }

            // set it
            ((IDoubleParameter)m_gpsaParms["AcpTWeighting"]).Value = temp;

        }

        // route :ACPT?
        public void acpt_q(string[] m)
        {
            m_utilities.SendGeneric(((IDoubleParameter)m_gpsaParms["AcpTWeighting"]).Value);
        }





        // ************************** Results ***************************
        #endregion

        #region Results
        // Results queries are just accessors for the property variables

        // route  :ACPLOWER?
        public void acplower_q(string[] m)
        {
            //ACP Lower result in dBc
            m_utilities.SendPower(m_acpMeas.AcpLower);
        }

        // route  :ACPUPPER?
        public void acpupper_q(string[] m)
        {
            //ACP Upper result in dBc
            m_utilities.SendPower(m_acpMeas.AcpUpper);
        }

        // route  :ACPMAX?
        public void acpmax_q(string[] m)
        {
            //ACP MAX result in dBc
            m_utilities.SendPower(m_acpMeas.AcpMax);
        }

        // route  :ACPPWRTX?
        public void acppwrtx_q(string[] m)
        {
            //Tx Power result in dBm
            m_utilities.SendPower(m_acpMeas.AcpPowerTotal);
        }

        // route  :ACPRESULTS?
        public void acpresults_q(string[] m)
        {
            //ACP results array
            m_utilities.SendPowerArray(m_acpMeas.AcpResults);
        }



        #endregion



    }
}
