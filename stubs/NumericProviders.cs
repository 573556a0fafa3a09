// Stand-in for the instrument host framework: the numeric step, knob and entry-quantizing
// providers of its parameters, their accuracy, and list values.
using System;
using System.Linq;
using System.Reflection;

namespace Keysight.Ccl.Api.UI
{
    public interface INumericSequenceProvider { }

    public interface INumericSequenceProvider<T> : INumericSequenceProvider
    {
        T GetNextValue(T currentValue, int stepCount);
    }

    public interface INumericStepProvider : INumericSequenceProvider { }

    public interface INumericStepProvider<T> : INumericStepProvider
    {
        T GetNextValue(T currentValue, int stepCount);
    }

    public interface INumericQuantizationProvider : INumericSequenceProvider
    {
        double AdjustValue(double value);
    }

    public interface INumericQuantizationProvider<T> : INumericQuantizationProvider, INumericStepProvider
    {
        T AdjustValue(T value);
    }

    public interface IAccuracy
    {
        int Digits { get; }
    }

    public class FixedAccuracy : IAccuracy
    {
        public FixedAccuracy(int digits)
        {
            Digits = digits;
        }

        public int Digits { get; private set; }
    }

    public static class AccuracyFactory
    {
        public static IAccuracy Relative(int digits)
        {
            return new FixedAccuracy(digits);
        }
    }

    /// <summary>
    /// How a parameter steps: a provider's GetNextValue(double, int), found by its interface or,
    /// for a provider that only declares the root interface, by its public method.
    /// </summary>
    public static class NumericProviders
    {
        public static double Next(INumericSequenceProvider provider, double current, int count, double defaultStep)
        {
            if (provider == null)
                return current + count * defaultStep;
            if (provider is INumericStepProvider<double>)
                return ((INumericStepProvider<double>)provider).GetNextValue(current, count);
            if (provider is INumericSequenceProvider<double>)
                return ((INumericSequenceProvider<double>)provider).GetNextValue(current, count);
            MethodInfo next = provider.GetType().GetMethod("GetNextValue", new[] { typeof(double), typeof(int) });
            if (next != null && next.ReturnType == typeof(double))
                return (double)next.Invoke(provider, new object[] { current, count });
            return current + count * defaultStep;
        }
    }

    public class ConstantStepProvider : INumericStepProvider<double>
    {
        readonly double _step;

        public ConstantStepProvider(double step)
        {
            _step = step;
        }

        public double GetNextValue(double currentValue, int stepCount)
        {
            return currentValue + stepCount * _step;
        }
    }

    public class LinearSequenceProvider : ConstantStepProvider
    {
        public LinearSequenceProvider(double step) : base(step) { }
    }

    public class ExplicitSequence
    {
        public ExplicitSequence(double[] values)
        {
            Values = values.OrderBy(v => v).ToArray();
        }

        public double[] Values { get; private set; }
    }

    /// <summary>
    /// Steps through a list of values and snaps an entry to the nearest of them.
    /// </summary>
    public class ExplicitSequenceProvider : INumericStepProvider<double>, INumericQuantizationProvider
    {
        readonly double[] _values;

        public ExplicitSequenceProvider(ExplicitSequence sequence)
        {
            _values = sequence.Values;
        }

        public double AdjustValue(double value)
        {
            return _values[Nearest(value)];
        }

        public double GetNextValue(double currentValue, int stepCount)
        {
            int i = Math.Max(0, Math.Min(_values.Length - 1, Nearest(currentValue) + stepCount));
            return _values[i];
        }

        int Nearest(double value)
        {
            int best = 0;
            for (int i = 1; i < _values.Length; i++)
                if (Math.Abs(_values[i] - value) < Math.Abs(_values[best] - value))
                    best = i;
            return best;
        }
    }

    /// <summary>
    /// Steps by a fixed number of steps per decade, on the grid 10^(k / stepsPerDecade).
    /// </summary>
    public class LogarithmicSequenceProvider : INumericStepProvider<double>, INumericQuantizationProvider
    {
        readonly int _stepsPerDecade;
        readonly int _digits;

        public LogarithmicSequenceProvider(int stepsPerDecade, IAccuracy accuracy)
        {
            _stepsPerDecade = stepsPerDecade;
            _digits = accuracy != null ? accuracy.Digits : 3;
        }

        public double AdjustValue(double value)
        {
            if (value <= 0)
                return value;
            return Round(Math.Pow(10, Math.Round(Math.Log10(value) * _stepsPerDecade) / _stepsPerDecade));
        }

        public double GetNextValue(double currentValue, int stepCount)
        {
            if (currentValue <= 0)
                return currentValue;
            double k = Math.Round(Math.Log10(currentValue) * _stepsPerDecade) + stepCount;
            return Round(Math.Pow(10, k / _stepsPerDecade));
        }

        double Round(double value)
        {
            double scale = Math.Pow(10, Math.Floor(Math.Log10(value)) - (_digits - 1));
            return Math.Round(value / scale) * scale;
        }
    }

    /// <summary>
    /// A list of numbers held by a list parameter.
    /// </summary>
    public class ListValue
    {
        readonly double[] _values;

        public ListValue(double[] values)
        {
            _values = (double[])values.Clone();
        }

        public Array ToArray()
        {
            return (double[])_values.Clone();
        }

        public override bool Equals(object obj)
        {
            ListValue other = obj as ListValue;
            return other != null && other._values.SequenceEqual(_values);
        }

        public override int GetHashCode()
        {
            return _values.Length;
        }
    }
}
