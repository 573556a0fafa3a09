// Stand-in for the instrument host framework: the GPSA engine of the swept measurement. A sweep
// reads a simulated input (a noise floor and CW tones seen through the RBW filter), or a stored trace file, at the trace
// points and fills each updating trace by its trace type; the engine also restarts traces and
// holds the objects that read them (markers, limit lines, peak search).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Agilent.SA.InstInterfaces;
using Agilent.SA.Types;
using Keysight.SA.Data;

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

        /// <summary>Takes the data of another trace.</summary>
        public void CopyFrom(ISpectrum source)
        {
            SetData(source.X, source.Y, source.IsFreqDomain);
            NumValidPoints = source.NumValidPoints;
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

    /// <summary>A user trace of the engine: its data and its display mode.</summary>
    public class UserTrace
    {
        readonly IBooleanParameter _display;
        TraceTypes _mode;

        public UserTrace(ISpectrum result, IBooleanParameter display)
        {
            Result = result;
            _display = display;
        }

        public ISpectrum Result { get; private set; }

        /// <summary>Blank hides the trace ("Trace Display" off); its data stays.</summary>
        public TraceTypes Mode
        {
            get { return _mode; }
            set
            {
                _mode = value;
                if (value == TraceTypes.Blank)
                    _display.Value = false;
            }
        }
    }

    /// <summary>A CW signal at the input: frequency (Hz) and level (dBm).</summary>
    public class CwTone
    {
        public CwTone(double frequency, double level)
        {
            Frequency = frequency;
            Level = level;
        }

        public double Frequency { get; set; }
        public double Level { get; set; }
    }

    public class GpsaEngine
    {
        public enum Data { UserTraces, Result }

        static readonly string[] Keys = { "Start Frequency", "Stop Frequency", "Center Frequency", "Span", "ZeroSpanBoolean",
            "Sweep Time", "Sweep Points", "Resolution Band Width", "Trace Type", "Trace Update", "Trace Display", "Detector",
            "Average Number", "Average Counter", "Restart", "Frequency Offset", "Center Frequency Step", "YRefValue",
            "MarkerMode", "MarkerX", "MarkerXBase", "MarkerXPoint", "MarkerXPointBase", "MarkerY", "MarkerYBase", "MarkerRef",
            "MarkerTraceNum", "MarkerCountState", "MarkerCountResults", "MarkerCountResolution", "SelectedMarker",
            "NdBState", "NdBValue", "NdBResult", "PeakExcursion", "PeakExcursionOn", "PeakThreshold", "PeakThresholdOn" };

        // The parameters the engine reads, looked up once: a sweep may run on another thread
        // while the application adds keys to the dictionary.
        readonly Dictionary<string, IDataObject> _p;
        readonly IDataDictionary _data;
        readonly object _stateLock;
        readonly ManualResetEvent _idle = new ManualResetEvent(true);
        readonly Random _random = new Random(1);
        readonly bool[] _fresh;
        readonly LegacyUserTraceHandler _traces;

        public GpsaEngine(IDataDictionary data, object stateLock, int traces, int markers)
        {
            _data = data;
            _stateLock = stateLock;
            _p = Keys.ToDictionary(k => k, k => data[k]);
            // A sweep writes the markers and results: a write of the engine's parameters from
            // another thread holds the state lock too, so that no sweep comes between the write
            // and its handling.
            foreach (IDataObject o in _p.Values)
                foreach (ISyncParameter p in ((o as IParameterArray) ?? (IEnumerable)new[] { o }).OfType<ISyncParameter>())
                    p.SyncRoot = stateLock;
            _fresh = Enumerable.Repeat(true, traces).ToArray();
            IBooleanParameterArray display = P<IBooleanParameterArray>("Trace Display");
            _traces = new LegacyUserTraceHandler(traces, P<IBooleanParameterArray>("Trace Update"), display, P<IEnumParameterArray>("Trace Type"));
            UserTraces = Enumerable.Range(0, traces).Select(i => new UserTrace(_traces.Trace(i), display[i])).ToArray();
            LimitHandler = new LimitHandler(data, _traces);
            PkSearchHandler = new PeakSearchHandler();
            NdBPoints = Enumerable.Range(0, markers).Select(i => new NdBPoint()).ToArray();
            Markers = Enumerable.Range(0, markers).Select(i => new GpsaMarker(_traces, P<IIntParameterArray>("MarkerTraceNum")[i])).ToArray();
            MarkerHandler = new MarkerHandler(this);
            IBooleanParameter restart = P<IBooleanParameter>("Restart");
            restart.DataTouched += (s, e) =>
            {
                if (!restart.Value)
                    return;
                restart.Value = false;
                Restart();
            };
        }

        /// <summary>
        /// The CW tones at the input; by default one at 50 MHz and -25 dBm. Change them under
        /// lock (engine) while sweeps may run.
        /// </summary>
        public List<CwTone> Tones { get; } = new List<CwTone> { new CwTone(50e6, -25) };

        /// <summary>
        /// A stored trace ({x, y} pairs) that sweeps read in place of the simulated input, each
        /// point taking the value stored nearest its X; null: the input.
        /// </summary>
        public double[][] StoredInput { get; set; }

        /// <summary>The displayed noise level in a 1 MHz RBW, in dBm.</summary>
        public double NoiseFloor { get; set; } = -90;

        /// <summary>Raised after each sweep.</summary>
        public event EventHandler Completed;

        /// <summary>Set while no sweep is in progress.</summary>
        public WaitHandle IdleWait { get { return _idle; } }

        public UserTraceHandler UserTraceHandler { get { return _traces; } }
        public UserTrace[] UserTraces { get; private set; }

        /// <summary>The acquisition settings (the measurement dictionary), for band power.</summary>
        public object HwData { get { return _data; } }

        public LimitHandler LimitHandler { get; private set; }
        public GpsaMarker[] Markers { get; private set; }
        public NdBPoint[] NdBPoints { get; private set; }
        public PeakSearchHandler PkSearchHandler { get; private set; }
        internal MarkerHandler MarkerHandler { get; private set; }

        /// <summary>The measurement's state lock: every path takes it before the engine's own lock.</summary>
        internal object StateLock { get { return _stateLock; } }

        internal T P<T>(string key) where T : class
        {
            return _p[key] as T;
        }

        /// <summary>The traces changed outside a sweep: markers read them again.</summary>
        public void DataChanged(Data data)
        {
            lock (_stateLock)
            lock (this)
                MarkerHandler.UpdateAll();
        }

        /// <summary>
        /// Restarts the measurement: averaging and max/min hold start over with the next sweep,
        /// and with TraceClearing on, the updating traces are emptied.
        /// </summary>
        public void Restart()
        {
            lock (_stateLock)
            lock (this)
            {
                IBooleanParameterArray update = P<IBooleanParameterArray>("Trace Update");
                for (int t = 0; t < _fresh.Length; t++)
                {
                    if (!update[t].Value)
                        continue;
                    _fresh[t] = true;
                    if (_traces.TraceClearing)
                        _traces.Trace(t).NumValidPoints = 0;
                }
                P<IIntParameter>("Average Counter").Value = 0;
            }
        }

        /// <summary>
        /// One sweep: every updating trace takes the input at its points by its trace type, then
        /// the markers read their traces; Completed is raised after the locks are released.
        /// </summary>
        public void Sweep()
        {
            lock (_stateLock)
            {
                lock (this)
                {
                    _idle.Reset();
                    try
                    {
                        Acquire();
                        MarkerHandler.UpdateAll();
                    }
                    finally
                    {
                        _idle.Set();
                    }
                }
            }
            EventHandler completed = Completed;
            if (completed != null)
                completed(this, EventArgs.Empty);
        }

        /// <summary>
        /// The X positions of n trace points: start to stop frequency, or 0 to the sweep time in
        /// zero span.
        /// </summary>
        double[] Axis(int n, out bool zeroSpan)
        {
            zeroSpan = P<IBooleanParameter>("ZeroSpanBoolean").Value;
            double start = zeroSpan ? 0 : P<IDoubleParameter>("Start Frequency").Value;
            double stop = zeroSpan ? P<IDoubleParameter>("Sweep Time").Value : P<IDoubleParameter>("Stop Frequency").Value;
            return Enumerable.Range(0, n).Select(i => n > 1 ? start + (stop - start) * i / (n - 1) : start).ToArray();
        }

        void Acquire()
        {
            bool zeroSpan;
            double[] x = Axis(Math.Max(1, P<IIntParameter>("Sweep Points").Value), out zeroSpan);
            int n = x.Length;
            double halfBin = zeroSpan || n < 2 ? 0 : (x[n - 1] - x[0]) / (n - 1) / 2;
            double rbw = P<IDoubleParameter>("Resolution Band Width").Value;
            double cf = P<IDoubleParameter>("Center Frequency").Value;
            IBooleanParameterArray update = P<IBooleanParameterArray>("Trace Update");
            IEnumParameterArray type = P<IEnumParameterArray>("Trace Type");
            IEnumParameterArray detector = P<IEnumParameterArray>("Detector");
            IIntParameter counter = P<IIntParameter>("Average Counter");
            int count = Math.Min(counter.Value + 1, P<IIntParameter>("Average Number").Value);
            bool averaging = false;
            // A stored input is the same for every trace: looked up once a sweep.
            double[][] stored = StoredInput;
            double[] storedY = stored == null ? null : x.Select(f => stored.OrderBy(r => Math.Abs(r[0] - f)).First()[1]).ToArray();
            for (int t = 0; t < _fresh.Length; t++)
            {
                if (!update[t].Value)
                    continue;
                Detector det = (Detector)detector[t].Value;
                double[] y = storedY != null ? (double[])storedY.Clone()
                    : x.Select(f => Input(zeroSpan ? cf : f, zeroSpan ? 0 : halfBin, det, rbw)).ToArray();
                if (t == 0)
                    _traces.ApplyMath(y);
                _traces.Condition(y);
                Spectrum s = _traces.Trace(t);
                TraceType tt = (TraceType)type[t].Value;
                averaging |= tt == TraceType.Average;
                bool fresh = _fresh[t] || s.NumValidPoints != n || s.X.Length != n || s.X[0] != x[0] || s.X[n - 1] != x[n - 1];
                for (int i = 0; i < n && !fresh; i++)
                {
                    if (tt == TraceType.MaxHold)
                        y[i] = Math.Max(y[i], s.Y[i]);
                    else if (tt == TraceType.MinHold)
                        y[i] = Math.Min(y[i], s.Y[i]);
                    else if (tt == TraceType.Average)
                        y[i] = s.Y[i] + (y[i] - s.Y[i]) / count;
                }
                s.SetData(x, y, !zeroSpan);
                _fresh[t] = false;
            }
            if (averaging)
                counter.Value = count;
        }

        /// <summary>
        /// The level (dBm) read at frequency f: noise (scaled by the RBW, with 1 dB of jitter)
        /// plus each tone through a Gaussian RBW filter (3 dB down at RBW/2). A peak-type
        /// detector sees the nearest offset within the point's bin, the negative peak detector
        /// the farthest, and sample or average detectors the point itself.
        /// </summary>
        double Input(double f, double halfBin, Detector det, double rbw)
        {
            double noise = NoiseFloor + 10 * Math.Log10(rbw / 1e6) + _random.NextDouble() - 0.5;
            double power = Math.Pow(10, noise / 10);
            foreach (CwTone tone in Tones)
            {
                double df = Math.Abs(tone.Frequency - f);
                if (det == Detector.Negative)
                    df += halfBin;
                else if (det != Detector.Sample && det != Detector.Average && det != Detector.RMSAverage)
                    df = Math.Max(0, df - halfBin);
                power += Math.Pow(10, (tone.Level - 3.0103 * Math.Pow(2 * df / rbw, 2)) / 10);
            }
            return 10 * Math.Log10(power);
        }

        /// <summary>Loads values into a trace, on its X axis or on the sweep's axis for them.</summary>
        internal void LoadTrace(int trace, double[] values)
        {
            lock (_stateLock)
            lock (this)
            {
                Spectrum s = _traces.Trace(trace);
                bool zeroSpan;
                double[] axis = Axis(values.Length, out zeroSpan);
                s.SetData(s.X.Length == values.Length ? s.X : axis, values, !zeroSpan);
            }
            DataChanged(Data.UserTraces);
        }
    }
}
