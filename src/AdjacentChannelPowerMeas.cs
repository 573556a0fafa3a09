/*
 * Measures adjacent channel power from one spectrum trace by integrating a BandPower object over
 * several frequency bands. Execute first integrates a wide reference band around AcpFrequency,
 * then steps outward by AcpMeasurementSpacing to each lower and upper offset channel and stores
 * each band's power minus the reference power. Settings are read from the shared gpsaParms
 * dictionary during each run, and TraceID and AcpFrequency must be set before Execute is called.
 * When AcpFrequencyWeighting is "RRCOS", the raw trace is copied once and then re-weighted in
 * place with a raised-cosine shape in dB before each band is integrated.
 */
using System;
using System.Collections.Generic;

using Agilent.SA.Application;
using Agilent.SA.GPSA;
using Agilent.SA.Dsp;
using Agilent.SA.Types;
using Agilent.SA.InstInterfaces;
using Keysight.SA.Data;
using Agilent.SA.Instrument.Shared.Server;
using Agilent.SA.Instrument.Shared.Server.LanServer;


namespace Agilent.SA.Rlbc
{
    #region ACPOperationInfo
    /// <summary>
    /// Holds both the inputs and the outputs of one ACP run; Execute overwrites acpPowerTotal,
    /// acpLower, acpUpper, acpMax and acpResults as it goes, so read them only after it returns.
    /// </summary>
    public class AdjacentChannelPowerMeas : StateFactoryBase
    {
        #region Constants
        public int acpDetectorMode = 4;
        public bool acpSweepMode = true;
        #endregion

        #region Data
        /// <summary>
        /// -99.99 is the value reported before any Execute has run; the AcpResults getter fills its
        /// default array with the same value.
        /// </summary>
        public double acpLower = -99.99;
        public double acpUpper = -99.99;
        public double acpPowerTotal = -99.99;
        public double acpMax = -99.99;

        private GpsaEngine engine;
        private LegacyTraceDataAdapter m_traceDataAdapter;
        private IDataDictionary gpsaParms;

        /// <summary>
        /// Set to 911 by the catch block in Execute when any exception occurs during a run.
        /// </summary>
        public int acpErrorFlag;
        public double measurementSpan;

        public double resBandwidth;
        public bool resBandwidthAuto;

        public bool videoBandwidthAuto;
        public double videoBandwidth;

        public int detectorMode;
        public bool sweepMode;
        public bool videoAveragingMode;
        public bool gatedMode;


        public double acpSpan;

        public double acpResBandwidth;
        public double acpVideoBandwidth;
        public bool acpVideoAveraging;
        public bool acpGatedMode;
        public double acpFrequency;

        public double[] acpResults;
        /// <summary>
        /// Per-point weighting in dB for the band being integrated; it is rebuilt for every band.
        /// </summary>
        private double[] acpRRCFilterTRace;
        /// <summary>
        /// Unweighted copy of the trace Y values, kept so that each band is weighted from the raw
        /// data rather than from the previous band's weighted values.
        /// </summary>
        private double[] acpTraceResults;
        private double[] acpTraceFrequencyPoints;
        /// <summary>
        /// Shared index into the trace arrays during the weighting loops; it is reset to 0 before
        /// each loop.
        /// </summary>
        private int acpResultsLocation;

        private LegacyTraceMapping trace;

        /// <summary>
        /// A single BandPower instance is reused for every band, and Execute changes its XPosition,
        /// Width and TraceData between calls to bf.Execute.
        /// </summary>
        private BandPower bf;
        #endregion


        #region Constructor
        /// <summary>
        /// The dictionary is kept by reference, so Execute reads whatever parameter values are
        /// current at the time of each run.
        /// </summary>
        public AdjacentChannelPowerMeas(LegacyTraceDataAdapter traceDataAdapter, GpsaEngine e, IDataDictionary gpsaParms)
        {
            engine = e;
            m_traceDataAdapter = traceDataAdapter;
            this.gpsaParms = gpsaParms;
            bf = new BandPower(engine.HwData);
        }
        #endregion

        #region Execute Method
        public void  Execute()
        {
            try
            {
                double centerPower, lowerPower, upperPower;
                double lower, upper;
                int num;

                // lower and upper both start at the carrier and move outward by one spacing on
                // each loop pass.
                lower = acpFrequency;
                upper = acpFrequency;

                bf.XPosition = acpFrequency;

                // Reference band width, for example with bandwidth 3.84e6, alpha 0.22 and spacing
                // 5e6: under RRCOS it is 3.84e6*1.22 + 1e7 = 14.6848e6, otherwise 3.84e6 + 1e7 =
                // 13.84e6.
                if (((IStringParameter)gpsaParms["AcpFrequencyWeighting"]).Value == "RRCOS")
                {
                    bf.Width = ((IDoubleParameter)gpsaParms["AcpMeasurementBandwidth"]).Value * (1 + ((IDoubleParameter)gpsaParms["AcpAlpha"]).Value) + 2 *
                        ((IDoubleParameter)gpsaParms["AcpMeasurementSpacing"]).Value;
                }
                else
                {
                    bf.Width = ((IDoubleParameter)gpsaParms["AcpMeasurementBandwidth"]).Value + 2 *
                        ((IDoubleParameter)gpsaParms["AcpMeasurementSpacing"]).Value;
                }

                // The spectrum is fetched only once per Execute; every later band reuses this
                // TraceData, whose Y array is overwritten in place by each weighting pass.
                bf.TraceData = m_traceDataAdapter.GetSpectrum(trace); 

                if (((IStringParameter)gpsaParms["AcpFrequencyWeighting"]).Value == "RRCOS")
                {
                    // Saves the raw Y values before any weighting so that later bands start from
                    // unweighted data.
                    int temp = bf.TraceData.NumValidPoints;
                    acpTraceFrequencyPoints = bf.TraceData.X;
                    AcpTraceResults = new double[temp];
                    bf.TraceData.Y.CopyTo(AcpTraceResults, 0);
                    acpRRCFilterTRace = new double[temp];

                    // Filter edges around the carrier: the stopband starts (1+alpha)/(2T) away and
                    // the passband ends (1-alpha)/(2T) away. With alpha 0.5 and T 1e-6, these are
                    // 750e3 and 250e3 Hz from the carrier.
                    double filterFreqStart = acpFrequency - (1 + ((IDoubleParameter)gpsaParms["AcpAlpha"]).Value) / (2*((IDoubleParameter)gpsaParms["AcpTWeighting"]).Value);
                    double filterFreqStopPassBand = acpFrequency - (1 - ((IDoubleParameter)gpsaParms["AcpAlpha"]).Value) / (2 * ((IDoubleParameter)gpsaParms["AcpTWeighting"]).Value);
                    double filterFreqRightStart = acpFrequency + (1 + ((IDoubleParameter)gpsaParms["AcpAlpha"]).Value) / (2 * ((IDoubleParameter)gpsaParms["AcpTWeighting"]).Value);
                    double filterFreqRightStop = acpFrequency + (1 - ((IDoubleParameter)gpsaParms["AcpAlpha"]).Value) / (2 * ((IDoubleParameter)gpsaParms["AcpTWeighting"]).Value);

                    acpResultsLocation = 0;
                    foreach (double i in acpTraceResults)
                    {
                        // Points at or beyond the outer edges are lowered by 100 dB; the boundary
                        // itself is included here, which keeps the log formula below away from
                        // log10(0).
                        if(acpTraceFrequencyPoints[acpResultsLocation] <= filterFreqStart || acpTraceFrequencyPoints[acpResultsLocation] >= filterFreqRightStart)
                        {
                            acpRRCFilterTRace[acpResultsLocation] = -100;
                        }
                        else if(acpTraceFrequencyPoints[acpResultsLocation] < filterFreqStopPassBand || acpTraceFrequencyPoints[acpResultsLocation] > filterFreqRightStop)
                        {
                            // Transition band weighting is 10*log10(0.5*(1 - sin(pi*(2|df|T -
                            // 1)/(2 alpha)))). With alpha 0.5 and T 1e-6, |df| 250e3 gives 0 dB
                            // and 500e3 gives about -3.01 dB, falling toward the 750e3 edge.
                            acpRRCFilterTRace[acpResultsLocation] = (10 * Math.Log10(0.5 * (1 - Math.Sin(Math.PI * ((2 * Math.Abs(acpFrequency - acpTraceFrequencyPoints[acpResultsLocation]) 
                                * ((IDoubleParameter)gpsaParms["AcpTWeighting"]).Value) - 1)/(2 * ((IDoubleParameter)gpsaParms["AcpAlpha"]).Value)))));
                        }
                        else
                        {
                            // Passband points keep their raw value (0 dB weighting).
                            acpRRCFilterTRace[acpResultsLocation] = 0;
                        }
                        // The weighting is added in dB to the saved raw value, not to the current
                        // Y, so repeated passes do not accumulate.
                        bf.TraceData.Y[acpResultsLocation] = acpTraceResults[acpResultsLocation] + acpRRCFilterTRace[acpResultsLocation];

                        acpResultsLocation += 1;
                    }
                }

                // An invalid result becomes NaN, and that NaN then carries into every relative
                // result computed below.
                bf.Execute();
                if (bf.Valid)
                {
                    acpPowerTotal = bf.Result;
                }
                else
                {
                    acpPowerTotal = double.NaN;
                }

                centerPower = acpPowerTotal;
                // Offset channels are integrated over exactly the measurement bandwidth, without
                // the roll-off and spacing margin used for the reference band.
                bf.Width = ((IDoubleParameter)gpsaParms["AcpMeasurementBandwidth"]).Value;
                // Covers the adjacent channel plus each alternate channel; for example,
                // AcpAlternateChannels 2 gives 3 passes and a 6-element result array.
                num = (int)(((IDoubleParameter)gpsaParms["AcpAlternateChannels"]).Value + 1);

                lowerPower = 0;
                upperPower = 0;

                // Lower results go to even indices and upper results to odd ones, ordered from the
                // nearest channel to the farthest.
                acpResults = new double[(((int)((IDoubleParameter)gpsaParms["AcpAlternateChannels"]).Value+1) * 2)];

                // num counts down, so (AcpAlternateChannels + 1 - num) runs 0, 1, 2 and so on;
                // with 1 alternate channel the pairs land at [0,1] and then [2,3].
                for (; num > 0; num--)
                {
                    // Each pass moves one more spacing below the carrier: carrier - spacing, then
                    // carrier - 2*spacing, and so on.
                    lower = lower - ((IDoubleParameter)gpsaParms["AcpMeasurementSpacing"]).Value;
                    bf.XPosition = lower;
                    // Same weighting as for the reference band, now centred on this lower channel
                    // and rebuilt from the saved raw trace.
                    if (((IStringParameter)gpsaParms["AcpFrequencyWeighting"]).Value == "RRCOS")
                    {
                        double filterFreqLeftStart = lower - (1 + ((IDoubleParameter)gpsaParms["AcpAlpha"]).Value) / (2 * ((IDoubleParameter)gpsaParms["AcpTWeighting"]).Value);
                        double filterFreqStopPassBand = lower - (1 - ((IDoubleParameter)gpsaParms["AcpAlpha"]).Value) / (2 * ((IDoubleParameter)gpsaParms["AcpTWeighting"]).Value);
                        double filterFreqRightStart = lower + (1 + ((IDoubleParameter)gpsaParms["AcpAlpha"]).Value) / (2 * ((IDoubleParameter)gpsaParms["AcpTWeighting"]).Value);
                        double filterFreqRightStop = lower + (1 - ((IDoubleParameter)gpsaParms["AcpAlpha"]).Value) / (2 * ((IDoubleParameter)gpsaParms["AcpTWeighting"]).Value);

                        acpResultsLocation = 0;
                        foreach (double i in acpTraceResults)
                        {
                            if (acpTraceFrequencyPoints[acpResultsLocation] <= filterFreqLeftStart || acpTraceFrequencyPoints[acpResultsLocation] >= filterFreqRightStart)
                            {
                                acpRRCFilterTRace[acpResultsLocation] = -100;
                            }
                            else if (acpTraceFrequencyPoints[acpResultsLocation] < filterFreqStopPassBand || acpTraceFrequencyPoints[acpResultsLocation] > filterFreqRightStop)
                            {
                                acpRRCFilterTRace[acpResultsLocation] = (10 * Math.Log10(0.5 * (1 - Math.Sin(Math.PI * ((2 * Math.Abs(lower - acpTraceFrequencyPoints[acpResultsLocation])
                                    * ((IDoubleParameter)gpsaParms["AcpTWeighting"]).Value) - 1) / (2 * ((IDoubleParameter)gpsaParms["AcpAlpha"]).Value)))));
                            }
                            else
                            {
                                acpRRCFilterTRace[acpResultsLocation] = 0;
                            }
                            bf.TraceData.Y[acpResultsLocation] = acpTraceResults[acpResultsLocation] + acpRRCFilterTRace[acpResultsLocation];

                            acpResultsLocation += 1;
                        }
                    }

                    bf.Execute();
                    if (bf.Valid)
                    {
                        lowerPower = bf.Result;
                    }
                    else
                    {
                        lowerPower = double.NaN;
                    }
                    // Relative power is the plain difference between this band's BandPower result
                    // and the reference result.
                    acpLower = lowerPower - centerPower;

                    acpResults[((int)((IDoubleParameter)gpsaParms["AcpAlternateChannels"]).Value + 1 - num)*2] = acpLower;

                    // The upper channel mirrors the lower one at carrier + n*spacing and reuses
                    // the same TraceData.
                    upper = upper + ((IDoubleParameter)gpsaParms["AcpMeasurementSpacing"]).Value;
                    bf.XPosition = upper;

                    if (((IStringParameter)gpsaParms["AcpFrequencyWeighting"]).Value == "RRCOS")
                    {
                        double filterFreqLeftStart = upper - (1 + ((IDoubleParameter)gpsaParms["AcpAlpha"]).Value) / (2 * ((IDoubleParameter)gpsaParms["AcpTWeighting"]).Value);
                        double filterFreqStopPassBand = upper - (1 - ((IDoubleParameter)gpsaParms["AcpAlpha"]).Value) / (2 * ((IDoubleParameter)gpsaParms["AcpTWeighting"]).Value);
                        double filterFreqRightStart = upper + (1 + ((IDoubleParameter)gpsaParms["AcpAlpha"]).Value) / (2 * ((IDoubleParameter)gpsaParms["AcpTWeighting"]).Value);
                        double filterFreqRightStop = upper + (1 - ((IDoubleParameter)gpsaParms["AcpAlpha"]).Value) / (2 * ((IDoubleParameter)gpsaParms["AcpTWeighting"]).Value);

                        acpResultsLocation = 0;
                        foreach (double i in acpTraceResults)
                        {
                            if (acpTraceFrequencyPoints[acpResultsLocation] <= filterFreqLeftStart || acpTraceFrequencyPoints[acpResultsLocation] >= filterFreqRightStart)
                            {
                                acpRRCFilterTRace[acpResultsLocation] = -100;
                            }
                            else if (acpTraceFrequencyPoints[acpResultsLocation] < filterFreqStopPassBand || acpTraceFrequencyPoints[acpResultsLocation] > filterFreqRightStop)
                            {
                                acpRRCFilterTRace[acpResultsLocation] = (10 * Math.Log10(0.5 * (1 - Math.Sin(Math.PI * ((2 * Math.Abs(upper - acpTraceFrequencyPoints[acpResultsLocation])
                                    * ((IDoubleParameter)gpsaParms["AcpTWeighting"]).Value) - 1) / (2 * ((IDoubleParameter)gpsaParms["AcpAlpha"]).Value)))));
                            }
                            else
                            {
                                acpRRCFilterTRace[acpResultsLocation] = 0;
                            }
                            bf.TraceData.Y[acpResultsLocation] = acpTraceResults[acpResultsLocation] + acpRRCFilterTRace[acpResultsLocation];

                            acpResultsLocation += 1;
                        }
                    }

                    bf.Execute();
                    if (bf.Valid)
                    {
                        upperPower = bf.Result;
                    }
                    else
                    {
                        upperPower = double.NaN;
                    }
                    acpUpper = upperPower - centerPower;

                    acpResults[((int)((IDoubleParameter)gpsaParms["AcpAlternateChannels"]).Value + 1 - num)*2 + 1] = acpUpper;
                }

                // After the loop, acpLower and acpUpper hold the farthest pair; these lines reset
                // them to the nearest pair at indices 0 and 1.
                acpUpper = AcpResults[1];
                acpLower = AcpResults[0];

                // Takes the larger of the two nearest-channel results; if acpLower is NaN the
                // comparison is false, so acpMax keeps acpUpper's value.
                acpMax = acpUpper;
                if (acpLower > acpUpper)
                {
                    acpMax = acpLower;
                }
            }
            catch
            {
                // An exception from parameter lookup, trace fetch or integration ends the run
                // here, and fields already assigned keep their values.
                acpErrorFlag = 911;
            }
        }
        #endregion

        #region Get/Set Methods
        /// <summary>
        /// Carrier frequency; both the reference band and every offset channel are positioned
        /// relative to it.
        /// </summary>
        public double AcpFrequency
        {
            get { return acpFrequency; }
            set { acpFrequency = value; }
        }

        public double AcpLower
        {
            get { return acpLower; }
            set { acpLower = value; }
        }

        public double AcpUpper
        {
            get { return acpUpper; }
            set { acpUpper = value; }
        }

        public double AcpPowerTotal
        {
            get { return acpPowerTotal; }
            set { acpPowerTotal = value; }
        }

        /// <summary>
        /// Raw Y copy from the last RRCOS run; runs with any other weighting leave it unchanged.
        /// </summary>
        public double[] AcpTraceResults
        {
            get { return acpTraceResults; }
            set { acpTraceResults = value; }
        }

        public double AcpMax
        {
            get { return acpMax; }
            set { acpMax = value; }
        }

        /// <summary>
        /// Returns the live array once Execute has built it; before that, each call builds a new
        /// array of -99.99 values sized (AcpAlternateChannels + 1) * 2.
        /// </summary>
        public double[] AcpResults
        {
            get 
            {
                if (acpResults != null)
                    return acpResults;
                else
                {
                    double[] defaultResults = new double[(((int)((IDoubleParameter)gpsaParms["AcpAlternateChannels"]).Value+1) * 2)];

                    int i = 0;

                    foreach (double j in defaultResults)
                    {
                        defaultResults[i] = (double)(-99.99);
                        i++;
                    }
                    return defaultResults;
                }
            }
        }

        /// <summary>
        /// Selects the trace that Execute passes to GetSpectrum.
        /// </summary>
        public LegacyTraceMapping TraceID
        {
            get { return trace; }
            set { trace = value; }
        }
        #endregion
    }
    #endregion
}
