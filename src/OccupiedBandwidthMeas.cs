/*
 * Computes occupied bandwidth from a spectrum fetched through the trace adapter. Powers in dBm are
 * converted to watts and summed over the index window set by StartFrequency and StopFrequency.
 * Each edge is then walked inward until half of the excluded power share has been passed. The two
 * edge points are kept for MinMarkerX and MaxMarkerX, and their difference is returned for
 * frequency-domain data. TraceID, StartFrequency and StopFrequency must be set before Execute,
 * since CalculateOBW reads them on every call.
 */
using System;
using System.Linq;
using Agilent.SA.GPSA;
using Agilent.SA.Types;
using Keysight.SA.Data;
using Keysight.Ccl.Api.UnitConversions;

namespace Agilent.SA.Rlbc
{
    public class OccupiedBandwidthMeas
    {
        Agilent.SA.GPSA.GpsaEngine engine;
        private LegacyTraceDataAdapter m_traceDataAdapter;
        private Keysight.SA.Data.IDoubleParameter occupPowerPercent;
        double markerStart;
        double markerStop;
        double startFrequency;
        double stopFrequency;

        Agilent.SA.GPSA.LegacyTraceMapping trace;

        public OccupiedBandwidthMeas(LegacyTraceDataAdapter traceDataAdapter, Agilent.SA.GPSA.GpsaEngine e, Keysight.SA.Data.IDoubleParameter OBWPercent)
        {
            this.m_traceDataAdapter = traceDataAdapter;
            engine = e;
            occupPowerPercent = OBWPercent;
        }

        public double Execute()
        {
            double retval = CalculateOBW(m_traceDataAdapter.GetSpectrum(this.trace));
            // A stop edge that lands before the start edge gives a negative width, which is
            // reported as 0.
            return (retval > 0) ? retval : 0.0;
        }

        private double CalculateOBW(Agilent.SA.GPSA.ISpectrum results)
        {
            bool invalidValue = true;
            double[] Wseries;

            double portionOfPower;
            double wseries;
            double wseriesWorking = 0;
            double wseriesWorking2 = 0;
            double wseriesMax = 0;
            int i0, i1;

            double occupPower = occupPowerPercent.Value;
            // At exactly 100 percent the whole span is returned and both markers keep their
            // previous values.
            if (occupPower == 100)
            {
                return results.Span;
            }

            double[] Yseries = results.Y;

            Wseries = new double[Yseries.Length];

            if (results.IsFreqDomain)
            {
                i0 = Array.BinarySearch(results.Freq, this.startFrequency);
                i1 = Array.BinarySearch(results.Freq, this.stopFrequency);
            }
            else
            {
                i0 = Array.BinarySearch(results.Time, this.startFrequency);
                i1 = Array.BinarySearch(results.Time, this.stopFrequency);
            }

            // BinarySearch returns the bitwise complement of the insertion index when no exact
            // match exists, so ~i gives the first point past the requested value; the stop takes
            // the point before it, so the window holds no point past either edge.
            if (i1 < 0)
                i1 = Math.Max(~i1 - 1, 0);

            // The start takes the insertion index itself, which is the first point at or after the
            // requested start.
            if (i0 < 0)
                i0 = ~i0;

            //Convert from dBm to W
            for (int i = 0; i < Yseries.Length; i++)
            {
                // The trace counts as invalid only when every point equals -100.
                if (Yseries[i] != -100)
                {
                    invalidValue = false;
                }
                Wseries[i] = ConvertAmplitudeAndPower.DbmToWatt(Yseries[i]);
                if ((i >= i0) && (i <= i1))
                    wseriesWorking += Wseries[i];
            }
            // For an invalid trace, each point is weighted 1 W so the edges split by point count,
            // and the total becomes the whole trace length rather than the window sum.
            if (invalidValue)
            {
                for (int i = 0; i < Wseries.Length; i++)
                    Wseries[i] = 1;
                wseriesWorking = Wseries.Length;
            }
            // For example, 99 percent gives (100 - 99) / 200 = 0.005, so each side excludes 0.5
            // percent of the window power.
            portionOfPower = (100.0 - occupPower) / 200;
            wseries = portionOfPower * wseriesWorking;

            int k = i0;
            // Points are accumulated upward from i0 until the running sum passes the threshold, so
            // k ends one past the point that crossed it.
            while (wseriesWorking2 <= wseries)
            {
                wseriesWorking2 += Wseries[k];
                k++;
            }

            //drive the start marker position
            if (results.IsFreqDomain)
                markerStart = results.Freq[k];
            else
                markerStart = results.Time[k];

            k = i1;
            // The same walk runs downward from i1 and stops at index 0, so k ends one below the
            // point that crossed the threshold.
            for (; wseriesMax <= wseries && k > 0; k--)
            {
                wseriesMax += Wseries[k];
            }

            //drive the end marker position
            if (results.IsFreqDomain)
                markerStop = results.Freq[k];
            else
                markerStop = results.Time[k];

            // Time-domain data still moves the markers, but the method returns 0 instead of a
            // width.
            if (results.IsFreqDomain)
                return markerStop - markerStart;
            else
                return 0;
        }

        /// <summary>
        /// The mapping chosen here is what Execute passes to GetSpectrum.
        /// </summary>
        public Agilent.SA.GPSA.LegacyTraceMapping TraceID
        {
            get
            {
                return this.trace;
            }
            set
            {
                this.trace = value;
            }
        }

        public int TraceNum
        {
            get
            {
                return (int)this.trace;
            }

        }
        public double MinMarkerX
        {
            get
            {
                return markerStart;

            }
        }

        public double MaxMarkerX
        {
            get
            {
                return markerStop;
            }
        }

        public double StartFrequency
        {
            get
            {
                return startFrequency;
            }
            set
            {
                startFrequency = value;
            }
        }

        public double StopFrequency
        {
            get
            {
                return stopFrequency;
            }
            set
            {
                stopFrequency = value;
            }
        }

    }
}
