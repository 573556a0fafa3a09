// Stand-in for the instrument host framework: the user traces of the GPSA engine and the legacy
// trace handler with its trace math (in the legacy display units: ten divisions below the
// reference level), trace loading, and band power over a trace.
using System;
using System.Linq;
using Agilent.SA.InstInterfaces;
using Agilent.SA.Types;
using Keysight.Ccl.Api.UI;
using Keysight.SA.Data;

namespace Agilent.SA.GPSA
{
    public class UserTraceHandler
    {
        protected readonly Spectrum[] _traces;

        public UserTraceHandler(int traces)
        {
            _traces = Enumerable.Range(0, traces).Select(i => new Spectrum()).ToArray();
        }

        public ISpectrum[] AllUserTraces { get { return _traces; } }

        /// <summary>Whether a restart clears the traces' data.</summary>
        public bool TraceClearing { get; set; } = true;

        /// <summary>The range trace values are clipped to, where clipping is on.</summary>
        public double MaxTraceValue { get; set; } = double.MaxValue;
        public double MinTraceValue { get; set; } = double.MinValue;

        internal Spectrum Trace(int index)
        {
            return _traces[index];
        }
    }

    public interface ILegacyUserTraces
    {
        LegacyEmulationMode EmulatedModel { get; set; }
        bool EnableTraceClipping { get; set; }
        bool EnableTraceThreshold { get; set; }
        double YThreshold { get; set; }
        double DisplayLineLevel { get; set; }
        LegacyTraceMathMode LegacyMathMode { get; set; }
        ScaleType LogLinMode { get; set; }
        double RefLevel { get; set; }
        double ScalePerDiv { get; set; }
        double Span { get; set; }
        double StartFrequency { get; set; }
        void CopyAtoC();
        void ExecuteAplusB();
        void ExecuteBminusDL();
        void ExecuteBCopyToC();
        void ExecuteBxC();
        void SwapAB();
        string ExecuteTrstat();
        double ExecuteDr(int traceNum, int increment);
        void UpdatePeakSearchTrace(int dest);
        void UpdatePeakSearchTrace(int dest, double[] data);
    }

    /// <summary>
    /// The traces of a legacy emulation: trace A, B and C are traces 1 to 3. The one-shot math
    /// works on the trace data; the continuous math mode is applied to each new sweep of trace
    /// A; the threshold raises values below it, and clipping holds values within
    /// MinTraceValue..MaxTraceValue.
    /// </summary>
    public class LegacyUserTraceHandler : UserTraceHandler, ILegacyUserTraces
    {
        const int A = 0, B = 1, C = 2;
        readonly IBooleanParameterArray _update;
        readonly IBooleanParameterArray _display;
        readonly IEnumParameterArray _type;

        public LegacyUserTraceHandler(int traces, IBooleanParameterArray update, IBooleanParameterArray display, IEnumParameterArray type) : base(traces)
        {
            _update = update;
            _display = display;
            _type = type;
        }

        public LegacyEmulationMode EmulatedModel { get; set; }
        public bool EnableTraceClipping { get; set; }
        public bool EnableTraceThreshold { get; set; }
        public double YThreshold { get; set; }
        public double DisplayLineLevel { get; set; }
        public LegacyTraceMathMode LegacyMathMode { get; set; }
        public ScaleType LogLinMode { get; set; }
        public double RefLevel { get; set; }
        public double ScalePerDiv { get; set; } = 10;
        public double Span { get; set; }
        public double StartFrequency { get; set; }

        /// <summary>The bottom of the screen: ten divisions below the reference level.</summary>
        double Bottom { get { return RefLevel - 10 * ScalePerDiv; } }

        void Swap(int a, int b)
        {
            Spectrum t = new Spectrum(_traces[a]);
            _traces[a].CopyFrom(_traces[b]);
            _traces[b].CopyFrom(t);
        }

        /// <summary>Exchanges two traces, numbered from 1.</summary>
        public void Exchange(int srcId, int destId)
        {
            Swap(srcId - 1, destId - 1);
        }

        public void SwapAB() { Swap(A, B); }
        public void ExecuteBxC() { Swap(B, C); }
        public void CopyAtoC() { _traces[C].CopyFrom(_traces[A]); }
        public void ExecuteBCopyToC() { _traces[C].CopyFrom(_traces[B]); }

        /// <summary>A + B into A, adding the heights above the bottom of the screen.</summary>
        public void ExecuteAplusB()
        {
            Spectrum s = _traces[A];
            double[] y = s.Y.Select((a, i) => a + (i < _traces[B].Y.Length ? _traces[B].Y[i] : Bottom) - Bottom).ToArray();
            Condition(y);
            s.SetData(s.X, y, s.IsFreqDomain);
        }

        /// <summary>B - display line into B: equal levels land at the bottom of the screen.</summary>
        public void ExecuteBminusDL()
        {
            Spectrum s = _traces[B];
            double[] y = s.Y.Select(b => b - DisplayLineLevel + Bottom).ToArray();
            Condition(y);
            s.SetData(s.X, y, s.IsFreqDomain);
        }

        /// <summary>The continuous math on a new sweep of trace A.</summary>
        internal void ApplyMath(double[] a)
        {
            for (int i = 0; i < a.Length; i++)
            {
                double b = i < _traces[B].Y.Length ? _traces[B].Y[i] : Bottom;
                double c = i < _traces[C].Y.Length ? _traces[C].Y[i] : 0;
                if (LegacyMathMode == LegacyTraceMathMode.LINear)
                    a[i] = a[i] - b + Bottom;
                else if (LegacyMathMode == LegacyTraceMathMode.DL)
                    a[i] = a[i] - b + DisplayLineLevel;
                else if (LegacyMathMode == LegacyTraceMathMode.NORMalize)
                    a[i] = a[i] - c;
            }
        }

        /// <summary>Threshold and clipping on new trace data and math results.</summary>
        internal void Condition(double[] y)
        {
            for (int i = 0; i < y.Length; i++)
            {
                if (EnableTraceThreshold)
                    y[i] = Math.Max(y[i], YThreshold);
                if (EnableTraceClipping)
                    y[i] = Math.Max(MinTraceValue, Math.Min(MaxTraceValue, y[i]));
            }
        }

        /// <summary>The state of traces A and B, as "CLRW A;VIEW B;".</summary>
        public string ExecuteTrstat()
        {
            string result = "";
            for (int t = A; t <= B; t++)
            {
                string state = !_update[t].Value ? (_display[t].Value ? "VIEW" : "BLANK")
                    : new[] { "CLRW", "AVER", "MXMH", "MINH" }[(int)(TraceType)_type[t].Value];
                result += state + " " + (char)('A' + t) + ";";
            }
            return result;
        }

        /// <summary>
        /// One word of display memory: trace traceNum (from 0) at point increment, in display
        /// units (8566/8568: 1 at the bottom to 1001 at the reference level, others 0 to 600).
        /// </summary>
        public double ExecuteDr(int traceNum, int increment)
        {
            bool hp8566 = EmulatedModel >= LegacyEmulationMode.HP8566A && EmulatedModel <= LegacyEmulationMode.HP8568B;
            int bottom = hp8566 ? 1 : 0, top = hp8566 ? 1001 : 600, over = hp8566 ? 1023 : 610;
            double[] y = _traces[traceNum].Y;
            if (increment < 0 || increment >= y.Length)
                return bottom;
            double fraction = LogLinMode == ScaleType.Linear ? Math.Pow(10, (y[increment] - RefLevel) / 20)
                : (y[increment] - Bottom) / (10 * ScalePerDiv);
            return Math.Max(bottom, Math.Min(over, Math.Round(bottom + fraction * (top - bottom))));
        }

        public void UpdatePeakSearchTrace(int dest)
        {
            UpdatePeakSearchTrace(dest, new double[0]);
        }

        /// <summary>Writes peak positions into a trace, from its first point; the rest are 0.</summary>
        public void UpdatePeakSearchTrace(int dest, double[] data)
        {
            Spectrum s = _traces[dest];
            double[] y = new double[Math.Max(s.X.Length, data.Length)];
            data.CopyTo(y, 0);
            s.SetData(s.X.Length == y.Length ? s.X : Enumerable.Range(0, y.Length).Select(i => (double)i).ToArray(), y, s.IsFreqDomain);
        }
    }

    /// <summary>
    /// The power in a band of a trace: the trace's points within Width around XPosition are
    /// summed as power and scaled from the point spacing to the noise bandwidth of the RBW
    /// filter (1.065 RBW for the Gaussian filter). Invalid when no point lies in the band.
    /// </summary>
    public class BandPower
    {
        readonly IDataDictionary _settings;

        public BandPower(object hwData)
        {
            _settings = hwData as IDataDictionary;
        }

        public double Width { get; set; }
        public double XPosition { get; set; }
        public ITimePlots TraceData { get; set; }
        public bool Valid { get; private set; }
        public double Result { get; private set; }

        public void Execute()
        {
            ISpectrum s = TraceData;
            int n = Math.Min(s.NumValidPoints, s.Y.Length);
            double sum = 0;
            int inBand = 0;
            for (int i = 0; i < n; i++)
            {
                if (Math.Abs(s.X[i] - XPosition) > Width / 2)
                    continue;
                sum += Math.Pow(10, s.Y[i] / 10);
                inBand++;
            }
            Valid = inBand > 0 && n > 1;
            if (!Valid)
            {
                Result = double.NaN;
                return;
            }
            double spacing = (s.X[n - 1] - s.X[0]) / (n - 1);
            IDoubleParameter rbw = _settings != null ? _settings["Resolution Band Width"] as IDoubleParameter : null;
            double noiseBandwidth = 1.0645 * (rbw != null ? rbw.Value : spacing);
            Result = 10 * Math.Log10(sum * Math.Min(1, spacing / noiseBandwidth));
        }
    }
}

namespace Agilent.SA.Measurements
{
    using Agilent.SA.GPSA;

    /// <summary>The user traces of the measurement as the trace load sees them.</summary>
    public class UserTraceGroup
    {
        readonly GpsaEngine _engine;

        public UserTraceGroup(GpsaEngine engine)
        {
            _engine = engine;
        }

        /// <summary>Loads values into trace 1 (Data) or trace 2 (Memory).</summary>
        public void DoLoadTrace(WhichTrace which, ListValue data)
        {
            _engine.LoadTrace(which == WhichTrace.Data ? 0 : 1, (double[])data.ToArray());
        }
    }
}
