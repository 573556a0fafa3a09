// Stand-in for the instrument host framework: the GPSA engine of the swept measurement, with its
// user traces.
using System;
using System.Linq;

namespace Agilent.SA.GPSA
{
    public interface IXYData
    {
        int NumValidPoints { get; set; }
        double[] X { get; }
        double[] Y { get; }
    }

    public interface ISpectrum : IXYData
    {
        double[] Freq { get; }
        double[] Time { get; }
        bool IsFreqDomain { get; }
        double Span { get; }
    }

    public interface ITimePlots : ISpectrum
    {
        int FindIFromVal(double value);
    }

    /// <summary>
    /// One trace: Y values (dBm) at X positions, which are frequencies, or times in zero span.
    /// </summary>
    public class Spectrum : ITimePlots
    {
        double[] _x = new double[0];
        double[] _y = new double[0];

        public Spectrum() { }

        public Spectrum(ISpectrum source)
        {
            SetData(source.X, source.Y, source.IsFreqDomain);
            NumValidPoints = source.NumValidPoints;
        }

        public int NumValidPoints { get; set; }
        public double[] X { get { return _x; } }
        public double[] Y { get { return _y; } }
        public bool IsFreqDomain { get; private set; }
        public double[] Freq { get { return IsFreqDomain ? _x : new double[0]; } }
        public double[] Time { get { return IsFreqDomain ? new double[0] : _x; } }
        public double Span { get { return _x.Length > 1 ? _x[_x.Length - 1] - _x[0] : 0; } }

        public void SetData(double[] x, double[] y, bool freqDomain)
        {
            _x = (double[])x.Clone();
            _y = (double[])y.Clone();
            IsFreqDomain = freqDomain;
            NumValidPoints = _y.Length;
        }

        /// <summary>The index of the point nearest to an X value.</summary>
        public int FindIFromVal(double value)
        {
            int best = 0;
            for (int i = 1; i < _x.Length; i++)
                if (Math.Abs(_x[i] - value) < Math.Abs(_x[best] - value))
                    best = i;
            return best;
        }
    }

    public class UserTraceHandler
    {
        readonly Spectrum[] _traces;

        public UserTraceHandler(int traces)
        {
            _traces = Enumerable.Range(0, traces).Select(i => new Spectrum()).ToArray();
        }

        public ISpectrum[] AllUserTraces { get { return _traces; } }

        /// <summary>Whether a restart clears the traces' data.</summary>
        public bool TraceClearing { get; set; } = true;
    }

    public class GpsaEngine
    {
        public enum Data { UserTraces, Result }

        public GpsaEngine(int traces)
        {
            UserTraceHandler = new UserTraceHandler(traces);
        }

        public UserTraceHandler UserTraceHandler { get; private set; }
    }
}
