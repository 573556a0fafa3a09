/*
 * Measures the power in a single band of one spectrum trace using BandPower. Callers set MeasBW,
 * Frequnecy and TraceID, then call Execute, which fetches the spectrum, integrates it over that
 * band and returns the result.
 */
using Agilent.SA.Application;
using Agilent.SA.Dsp;
using Agilent.SA.GPSA;
using Agilent.SA.Instrument.Shared.Server.LanServer;
using Agilent.SA.InstInterfaces;
using Agilent.SA.Types;
using Keysight.SA.Data;

namespace Agilent.SA.Rlbc
{
    public class ChannelPowerMeas 
    {
        private GpsaEngine engine;
        private LegacyTraceDataAdapter m_traceDataAdapter;
        private double measurementBandwidth;
        private double frequency;
        private LegacyTraceMapping trace;
        private BandPower bf;

        public ChannelPowerMeas(LegacyTraceDataAdapter traceDataAdapter, GpsaEngine e)
        {
            engine = e;
            m_traceDataAdapter = traceDataAdapter;
            // A single BandPower instance is reused across calls, and Execute reapplies width,
            // centre and trace data each time.
            bf = new BandPower(engine.HwData);
        }

        /// <summary>
        /// Returns NaN instead of a value when BandPower reports its result as invalid.
        /// </summary>
        public double Execute()
        {
            bf.Width = measurementBandwidth;
            bf.XPosition = frequency;
            bf.TraceData = m_traceDataAdapter.GetSpectrum(trace);
            bf.Execute();
            double power;
            if (bf.Valid)
            {
                power = bf.Result;
            }
            else
            {
                power = double.NaN;
            }

            return power;
        }

        #region Get/Set Methods
        public double MeasBW
        {
            get { return measurementBandwidth; }
            set { measurementBandwidth = value; }
        }
        public double Frequnecy
        {
            get { return frequency; }
            set { frequency = value; }
        }

        public LegacyTraceMapping TraceID
        {
            get { return trace; }
            set { trace = value; }
        }
        #endregion
    }
}
