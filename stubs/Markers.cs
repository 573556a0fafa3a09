// Stand-in for the instrument host framework: the markers of the swept measurement (each reads
// its trace at its point), their search and marker-to actions, N dB bandwidth, the marker
// counter, and peak search on a trace.
using System;
using System.Collections.Generic;
using System.Linq;
using Agilent.SA.InstInterfaces;
using Keysight.SA.Data;

namespace Agilent.SA.GPSA
{
    /// <summary>A marker of the engine; Plot is the trace it reads ("MarkerTraceNum", from 1).</summary>
    public class GpsaMarker
    {
        readonly UserTraceHandler _traces;
        readonly IIntParameter _trace;

        public GpsaMarker(UserTraceHandler traces, IIntParameter trace)
        {
            _traces = traces;
            _trace = trace;
        }

        public ITimePlots Plot
        {
            get { return (ITimePlots)_traces.AllUserTraces[Math.Max(1, Math.Min(_traces.AllUserTraces.Length, _trace.Value)) - 1]; }
        }
    }

    /// <summary>The N dB points of a marker; NaN where the trace does not fall that far.</summary>
    public class NdBPoint
    {
        public double LeftPointX { get; internal set; } = double.NaN;
        public double RightPointX { get; internal set; } = double.NaN;
    }

    public class PeakSearchHandler
    {
        /// <summary>The peaks of a trace, in X order.</summary>
        public void GetTracePeaks(List<XYPair> peaks, UserTrace trace, double threshold, double excursion)
        {
            ISpectrum s = trace.Result;
            foreach (int i in Peaks(s, threshold, excursion))
                peaks.Add(new XYPair(s.X[i], s.Y[i]));
        }

        /// <summary>
        /// The points that are peaks: above the threshold, a local maximum (the first point of a
        /// flat top), and falling by at least the excursion on each side before the trace rises
        /// above the point again or ends.
        /// </summary>
        public List<int> Peaks(ISpectrum s, double threshold, double excursion)
        {
            double[] y = s.Y;
            int n = Math.Min(s.NumValidPoints, y.Length);
            List<int> result = new List<int>();
            for (int i = 0; i < n; i++)
            {
                if (y[i] <= threshold || (i > 0 && y[i - 1] >= y[i]) || (i < n - 1 && y[i + 1] > y[i]))
                    continue;
                double left = y[i], right = y[i];
                for (int j = i - 1; j >= 0 && y[j] <= y[i]; j--)
                    left = Math.Min(left, y[j]);
                for (int j = i + 1; j < n && y[j] <= y[i]; j++)
                    right = Math.Min(right, y[j]);
                if (y[i] - left >= excursion && y[i] - right >= excursion)
                    result.Add(i);
            }
            return result;
        }
    }

    /// <summary>The highest peak of a trace, by excursion and threshold where these are used.</summary>
    public class ParamPeakSearch
    {
        public double Excursion { get; set; }
        public double Threshold { get; set; } = -90;
        public bool UseExcursion { get; set; }
        public bool UseThreshold { get; set; }
        public ITimePlots TargetTrace { get; set; }

        /// <summary>The peak found (X, Y); not Valid when the trace has none.</summary>
        public XYPair Results { get; private set; } = new XYPair(double.NaN, double.NaN) { Valid = false };

        public void CalcMaxPeak()
        {
            ISpectrum s = TargetTrace;
            List<int> peaks = new PeakSearchHandler().Peaks(s, UseThreshold ? Threshold : double.NegativeInfinity, UseExcursion ? Excursion : 0);
            Results = peaks.Count == 0 ? new XYPair(double.NaN, double.NaN) { Valid = false }
                : peaks.Select(i => new XYPair(s.X[i], s.Y[i])).OrderByDescending(p => p.Y).First();
        }
    }

    /// <summary>
    /// Keeps the marker parameters of the dictionary in step with the traces. A marker's
    /// absolute position is "MarkerXBase" (trace X, without the frequency offset); its point on
    /// the trace is "MarkerXPoint"/"MarkerXPointBase" and its trace value "MarkerYBase".
    /// "MarkerX"/"MarkerY" are the readouts: relative to the reference marker ("MarkerRef",
    /// from 1) for a Delta marker, else absolute, with the frequency offset added to X. A Fixed
    /// marker keeps its Y. Writing X, the base, or a point moves the marker.
    /// </summary>
    internal class MarkerHandler
    {
        readonly GpsaEngine _e;
        readonly IEnumParameterArray _mode;
        readonly IDoubleParameterArray _x, _xBase, _xPoint, _xPointBase, _y, _yBase;
        readonly IIntParameterArray _ref;
        bool _syncing;

        public MarkerHandler(GpsaEngine engine)
        {
            _e = engine;
            _mode = engine.P<IEnumParameterArray>("MarkerMode");
            _x = engine.P<IDoubleParameterArray>("MarkerX");
            _xBase = engine.P<IDoubleParameterArray>("MarkerXBase");
            _xPoint = engine.P<IDoubleParameterArray>("MarkerXPoint");
            _xPointBase = engine.P<IDoubleParameterArray>("MarkerXPointBase");
            _y = engine.P<IDoubleParameterArray>("MarkerY");
            _yBase = engine.P<IDoubleParameterArray>("MarkerYBase");
            _ref = engine.P<IIntParameterArray>("MarkerRef");
            Hook(_x, i => _xBase[i].Value = IsDelta(i) ? _x[i].Value + _xBase[Ref(i)].Value : _x[i].Value - Offset(i));
            Hook(_xBase, null);
            Hook(_xPoint, i => MoveToPoint(i, (int)Math.Round(_xPoint[i].Value)));
            Hook(_xPointBase, i => MoveToPoint(i, (int)Math.Round(_xPointBase[i].Value)));
            Hook(engine.P<IParameterArray>("MarkerTraceNum"), null);
            Hook(engine.P<IParameterArray>("MarkerCountState"), null);
            Hook(_mode, i =>
            {
                // A marker turned on off its trace starts at the middle of the trace.
                double[] tx = _e.Markers[i].Plot.X;
                if (tx.Length > 0 && (_xBase[i].Value < tx.Min() || _xBase[i].Value > tx.Max()))
                    _xBase[i].Value = tx[tx.Length / 2];
            });
            engine.P<IDataObject>("NdBState").ValueChanged += (s, a) => Locked(NdB);
            engine.P<IDataObject>("NdBValue").ValueChanged += (s, a) => Locked(NdB);
        }

        MarkerMode Mode(int i) { return (MarkerMode)_mode[i].Value; }
        int Ref(int i) { return Math.Max(1, Math.Min(_ref.Size, _ref[i].Value)) - 1; }
        bool IsDelta(int i) { return Mode(i) == MarkerMode.Delta && Ref(i) != i; }
        double Offset(int i) { return _e.Markers[i].Plot.IsFreqDomain ? _e.P<IDoubleParameter>("Frequency Offset").Value : 0; }

        /// <summary>Runs an action with the state lock and then the engine locked, its own parameter writes not handled again.</summary>
        void Locked(Action action)
        {
            lock (_e.StateLock)
            lock (_e)
            {
                if (_syncing)
                    return;
                _syncing = true;
                try
                {
                    action();
                }
                finally
                {
                    _syncing = false;
                }
            }
        }

        void Hook(IParameterArray array, Action<int> moved)
        {
            array.ValueChanged += (sender, args) => Locked(() =>
            {
                int i = Enumerable.Range(0, array.Size).Where(k => ReferenceEquals(array[k], sender)).DefaultIfEmpty(-1).First();
                if (i < 0 || i >= _mode.Size || Mode(i) == MarkerMode.Off)
                    return;
                if (moved != null)
                    moved(i);
                Update(i);
                NdB();
            });
        }

        void MoveToPoint(int i, int point)
        {
            ITimePlots plot = _e.Markers[i].Plot;
            if (plot.X.Length > 0)
                _xBase[i].Value = plot.X[Math.Max(0, Math.Min(plot.X.Length - 1, point))];
        }

        /// <summary>Every marker that is on reads its trace; then the N dB points.</summary>
        public void UpdateAll()
        {
            Locked(() =>
            {
                for (int i = 0; i < _mode.Size; i++)
                    if (Mode(i) != MarkerMode.Off)
                        Update(i);
                NdB();
            });
        }

        void Update(int i)
        {
            ITimePlots plot = _e.Markers[i].Plot;
            if (plot.NumValidPoints > 0 && plot.Y.Length > 0)
            {
                int p = plot.FindIFromVal(_xBase[i].Value);
                _xPoint[i].Value = _xPointBase[i].Value = p;
                if (Mode(i) != MarkerMode.Fixed)
                    _yBase[i].Value = plot.Y[p];
            }
            bool delta = IsDelta(i);
            _x[i].Value = delta ? _xBase[i].Value - _xBase[Ref(i)].Value : _xBase[i].Value + Offset(i);
            _y[i].Value = delta ? _yBase[i].Value - _yBase[Ref(i)].Value : _yBase[i].Value;
            if (_e.P<IBooleanParameterArray>("MarkerCountState")[i].Value)
                Count(i);
        }

        /// <summary>
        /// The marker counter reads the frequency of the tone the marker sits on (within the
        /// RBW; the center frequency in zero span), else the marker's, to the resolution.
        /// </summary>
        void Count(int i)
        {
            double f = _e.Markers[i].Plot.IsFreqDomain ? _xBase[i].Value : _e.P<IDoubleParameter>("Center Frequency").Value;
            double rbw = _e.P<IDoubleParameter>("Resolution Band Width").Value;
            CwTone tone = _e.Tones.OrderBy(t => Math.Abs(t.Frequency - f)).FirstOrDefault();
            if (tone != null && Math.Abs(tone.Frequency - f) <= rbw)
                f = tone.Frequency;
            double res = _e.P<IFrequencyParameterArray>("MarkerCountResolution")[i].Value;
            _e.P<IFrequencyParameterArray>("MarkerCountResults")[i].Value = res > 0 ? Math.Round(f / res) * res : f;
        }

        /// <summary>
        /// With "NdBState" on: each marker's N dB points, where its trace falls "NdBValue" below
        /// the marker (between points by straight lines), and the width at the selected marker
        /// as "NdBResult", -100 when a side is not found.
        /// </summary>
        void NdB()
        {
            if (!_e.P<IBooleanParameter>("NdBState").Value)
                return;
            double n = _e.P<IDoubleParameter>("NdBValue").Value;
            for (int i = 0; i < _mode.Size && i < _e.NdBPoints.Length; i++)
            {
                ITimePlots s = _e.Markers[i].Plot;
                int p = s.NumValidPoints > 0 ? s.FindIFromVal(_xBase[i].Value) : -1;
                _e.NdBPoints[i].LeftPointX = Mode(i) == MarkerMode.Off || p < 0 ? double.NaN : Crossing(s, p, _yBase[i].Value + n, -1);
                _e.NdBPoints[i].RightPointX = Mode(i) == MarkerMode.Off || p < 0 ? double.NaN : Crossing(s, p, _yBase[i].Value + n, 1);
            }
            int m = _e.P<IIntParameter>("SelectedMarker").Value - 1;
            double width = m >= 0 && m < _e.NdBPoints.Length ? _e.NdBPoints[m].RightPointX - _e.NdBPoints[m].LeftPointX : double.NaN;
            _e.P<IDoubleParameter>("NdBResult").Value = double.IsNaN(width) ? -100 : width;
        }

        static double Crossing(ISpectrum s, int p, double level, int dir)
        {
            int n = Math.Min(s.NumValidPoints, s.Y.Length);
            for (int k = p; k + dir >= 0 && k + dir < n; k += dir)
                if (s.Y[k + dir] < level)
                    return s.X[k] + (s.X[k + dir] - s.X[k]) * (s.Y[k] - level) / (s.Y[k] - s.Y[k + dir]);
            return double.NaN;
        }

        /// <summary>
        /// Moves marker number (from 1) to the point the search picks on its trace (-1: none);
        /// a marker that is off is turned on.
        /// </summary>
        void Search(int number, Func<ISpectrum, int, List<int>, int> pick)
        {
            int i = number - 1;
            if (i < 0 || i >= _mode.Size)
                return;
            lock (_e.StateLock)
            lock (_e)
            {
                if (Mode(i) == MarkerMode.Off)
                    _mode[i].Value = MarkerMode.Normal;
                ITimePlots s = _e.Markers[i].Plot;
                if (s.NumValidPoints == 0)
                    return;
                double threshold = _e.P<IBooleanParameter>("PeakThresholdOn").Value ? _e.P<IDoubleParameter>("PeakThreshold").Value : double.NegativeInfinity;
                double excursion = _e.P<IBooleanParameter>("PeakExcursionOn").Value ? _e.P<IDoubleParameter>("PeakExcursion").Value : 0;
                int p = pick(s, s.FindIFromVal(_xBase[i].Value), _e.PkSearchHandler.Peaks(s, threshold, excursion));
                if (p >= 0)
                    MoveToPoint(i, p);
            }
        }

        public void PeakSearch(int number) { Search(number, (s, p, peaks) => peaks.Count == 0 ? -1 : peaks.OrderByDescending(k => s.Y[k]).First()); }
        public void NextPeak(int number) { Search(number, (s, p, peaks) => peaks.Where(k => s.Y[k] < s.Y[p]).OrderByDescending(k => s.Y[k]).DefaultIfEmpty(-1).First()); }
        public void NextPeakRight(int number) { Search(number, (s, p, peaks) => peaks.Where(k => k > p).DefaultIfEmpty(-1).First()); }
        public void NextPeakLeft(int number) { Search(number, (s, p, peaks) => peaks.Where(k => k < p).DefaultIfEmpty(-1).Last()); }
        public void MinSearch(int number) { Search(number, (s, p, peaks) => Enumerable.Range(0, s.NumValidPoints).OrderBy(k => s.Y[k]).First()); }

        /// <summary>Runs a marker-to action on marker number (from 1) when the marker is on.</summary>
        void To(int number, bool delta, Action<int> action)
        {
            int i = number - 1;
            if (i >= 0 && i < _mode.Size && Mode(i) != MarkerMode.Off && (!delta || IsDelta(i)))
                action(i);
        }

        /// <summary>A new start and stop frequency: the center and span, which place start and stop.</summary>
        void Frequencies(double start, double stop)
        {
            if (_e.P<IBooleanParameter>("ZeroSpanBoolean").Value)
                return;
            _e.P<IDoubleParameter>("Center Frequency").Value = (start + stop) / 2;
            _e.P<IDoubleParameter>("Span").Value = stop - start;
        }

        void Center(double cf)
        {
            double half = (_e.P<IDoubleParameter>("Stop Frequency").Value - _e.P<IDoubleParameter>("Start Frequency").Value) / 2;
            Frequencies(cf - half, cf + half);
        }

        public void MarkerToCF(int number) { To(number, false, i => Center(_xBase[i].Value)); }
        public void MarkerToCFStep(int number) { To(number, false, i => _e.P<IDoubleParameter>("Center Frequency Step").Value = Math.Abs(_x[i].Value)); }
        public void MarkerToStart(int number) { To(number, false, i => Frequencies(_xBase[i].Value, _e.P<IDoubleParameter>("Stop Frequency").Value)); }
        public void MarkerToStop(int number) { To(number, false, i => Frequencies(_e.P<IDoubleParameter>("Start Frequency").Value, _xBase[i].Value)); }
        public void MarkerDeltaToSpan(int number) { To(number, true, i => Frequencies(Math.Min(_xBase[i].Value, _xBase[Ref(i)].Value), Math.Max(_xBase[i].Value, _xBase[Ref(i)].Value))); }
        public void MarkerDeltaToCF(int number) { To(number, true, i => Center(Math.Abs(_x[i].Value))); }
        public void MarkerToRefLevel(int number) { To(number, false, i => _e.P<IDoubleParameter>("YRefValue").Value = _yBase[i].Value); }
    }
}

namespace Agilent.SA.Measurements
{
    /// <summary>What the marker display shows: the marker Y readouts.</summary>
    public class MarkerUIInfo
    {
        public MarkerUIInfo(IDoubleParameterArray markerY)
        {
            MarkerYPos = markerY;
        }

        public IDoubleParameterArray MarkerYPos { get; private set; }
    }
}
