// Stand-in for the instrument host framework: the limit lines of the swept measurement, tested
// against their traces, and the list values they are kept in.
using System;
using System.Linq;
using Agilent.SA.InstInterfaces;
using Keysight.Ccl.Api.UI;
using Keysight.SA.Data;

namespace Agilent.SA.GPSA
{
    /// <summary>A list value made from an array of numbers of any numeric type.</summary>
    public class SAListValue<T> : ListValue
    {
        public SAListValue(T[] values) : base(values.Select(v => Convert.ToDouble(v)).ToArray()) { }
    }

    /// <summary>
    /// The limit lines, one for each element of the "LimitDisplay" array.
    /// </summary>
    public class LimitHandler
    {
        readonly LimitLine[] _lines;

        public LimitHandler(IDataDictionary data, UserTraceHandler traces)
        {
            int count = ((IParameterArray)data["LimitDisplay"]).Size;
            _lines = Enumerable.Range(0, count).Select(i => new LimitLine(data, traces, i)).ToArray();
        }

        public LimitLine this[int index] { get { return _lines[index]; } }

        /// <summary>Whether a limit line that is on fails its trace.</summary>
        public bool TestLimits { get { return _lines.Any(l => l.On && l.PassFail == LimitPassEnum.Fail); } }
    }

    /// <summary>
    /// One limit line: points "LimitX" with the limits "LimitUpper" (an upper line) or
    /// "LimitLower" (a lower line), X relative to the center frequency and Y to the reference
    /// level where "LimitRelToCF"/"LimitRelToRL" say so, tested on trace "LimitTrace" (1-based).
    /// Its state is "LimitDisplay".
    /// </summary>
    public class LimitLine
    {
        readonly IDataDictionary _data;
        readonly UserTraceHandler _traces;
        readonly int _i;

        public LimitLine(IDataDictionary data, UserTraceHandler traces, int index)
        {
            _data = data;
            _traces = traces;
            _i = index;
        }

        public bool Upper { get; set; }

        public bool On
        {
            get { return Element<IBooleanParameter>("LimitDisplay").Value; }
            set { Element<IBooleanParameter>("LimitDisplay").Value = value; }
        }

        T Element<T>(string key) where T : class { return ((IParameterArray)_data[key])[_i] as T; }

        double[] List(string key) { return (double[])Element<IListParameter>(key).Value.ToArray(); }

        /// <summary>
        /// Fail when a trace point within the line's X range lies above an upper line or below a
        /// lower one; the line runs straight between its points.
        /// </summary>
        public LimitPassEnum PassFail
        {
            get
            {
                double[] x = List("LimitX"), y = List(Upper ? "LimitUpper" : "LimitLower");
                int n = Math.Min(x.Length, y.Length);
                int trace = Element<IIntParameter>("LimitTrace").Value - 1;
                if (!On || n == 0 || trace < 0 || trace >= _traces.AllUserTraces.Length)
                    return LimitPassEnum.Pass;
                double dx = Element<IBooleanParameter>("LimitRelToCF").Value ? ((IDoubleParameter)_data["Center Frequency"]).Value : 0;
                double dy = Element<IBooleanParameter>("LimitRelToRL").Value ? ((IDoubleParameter)_data["YRefValue"]).Value : 0;
                ISpectrum s = _traces.AllUserTraces[trace];
                for (int p = 0; p < s.NumValidPoints && p < s.Y.Length; p++)
                {
                    double px = s.X[p] - dx;
                    if (px < x[0] || px > x[n - 1])
                        continue;
                    int k = 0;
                    while (k < n - 2 && px > x[k + 1])
                        k++;
                    double limit = n == 1 || x[k + 1] == x[k] ? y[k] : y[k] + (y[k + 1] - y[k]) * (px - x[k]) / (x[k + 1] - x[k]);
                    if (Upper ? s.Y[p] > limit + dy : s.Y[p] < limit + dy)
                        return LimitPassEnum.Fail;
                }
                return LimitPassEnum.Pass;
            }
        }
    }
}
