// Stand-in for the instrument host framework: its parameter data layer (typed parameters with
// defaults, ranges, events, enable state, enum member infos and stepping, parameter arrays, and
// the data dictionary that holds them by key).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Agilent.SA.InstInterfaces;
using Keysight.Ccl.Api.UI;

namespace Keysight.SA.Data
{
    /// <summary>
    /// Save/recall classes of a parameter, combined as bits.
    /// </summary>
    public static class SaveRecallType
    {
        public const int State = 1;
        public const int Persistent = 2;
        public const int StatePersistent = 3;
        public const int InitReset = 4;
        public const int InitResetPersistent = 6;
        public const int Preset = 8;
        public const int User = 16;
        public const int Seamless = 32;
        public const int InitResetSeamless = 36;
        public const int Hardware = 128;
    }

    public static class SaveRecallTypes
    {
        public const int None = 0;
        public const int State = SaveRecallType.State;
        public const int Instrument = 64;
    }

    public enum AntennaAmplitudeUnit
    {
        Dbm = 0, dBm = Dbm,
        dBmV = 1, dBmv = dBmV,
        dBmA = 2,
        Watt = 3, Watts = Watt, W = Watt,
        Volt = 4, Volts = Volt, Vrms = Volt,
        A = 5, Amperes = A,
        dBuV = 6,
        dBuA = 7,
        dBpW = 8,
        NanoWatt = 9
    }

    public enum OnOffValue { Off, On }

    public interface IDataObject
    {
        string Key { get; set; }
        object Value { get; set; }
        object DefaultValue { get; set; }
        bool Enabled { get; set; }
        int SaveRecallType { get; set; }
        /// <summary>Raised after the value changed; the sender is the data object.</summary>
        event EventHandler ValueChanged;
        /// <summary>Raised on every write, also when the value stays the same.</summary>
        event EventHandler DataTouched;
    }

    public interface IParameter : IDataObject
    {
        bool CustomerVisible { get; set; }
        string DisabledErrorMessage { get; set; }
        string DisplayName { get; set; }
        object FormattedValue { get; }
        object PreviousValue { get; }
        void StepUp();
        void StepDown();
        /// <summary>Puts the default value back, as a preset does.</summary>
        void RestoreDefault();
    }

    public interface IParameter<T> : IParameter
    {
        new T Value { get; set; }
        new T DefaultValue { get; set; }
        new T PreviousValue { get; }
    }

    public interface INumericParameter : IParameter
    {
        INumericQuantizationProvider EntryQuantizer { get; set; }
        INumericSequenceProvider RpgProvider { get; set; }
        INumericSequenceProvider StepProvider { get; set; }
    }

    public interface IDoubleParameter : IParameter<double>, INumericParameter
    {
        IAccuracy Accuracy { get; set; }
        bool AllowReentrantCalls { get; set; }
        string FormatString { get; set; }
        double MaxValue { get; set; }
        double MinValue { get; set; }
    }

    public interface IIntParameter : IParameter<int>, INumericParameter
    {
        int MaxValue { get; set; }
        int MinValue { get; set; }
    }

    public interface IBooleanParameter : IParameter<bool> { }
    public interface IStringParameter : IParameter<string> { }
    public interface IListParameter : IParameter<ListValue> { }
    public interface IFrequencyParameter : IDoubleParameter { }
    public interface IAmplitudeParameter : IDoubleParameter { }
    public interface IRelativeAmplitudeParameter : IDoubleParameter { }
    public interface ITimeParameter : IDoubleParameter { }
    public interface ITimeFreqParameter : IDoubleParameter { }
    public interface IImpedanceParameter : IDoubleParameter { }

    public interface IEnumParameter : IParameter
    {
        EnumMemberInfoCollection Members { get; }
        bool ValueEquals<TEnum>(TEnum value);
    }

    public interface IEnumParameter<T> : IEnumParameter, IParameter<T> { }
    public interface IAmplitudeUnitParameter : IEnumParameter<AntennaAmplitudeUnit> { }
    public interface IOnOffParameter : IEnumParameter<OnOffValue> { }

    public interface IParameterArray : IDataObject, IEnumerable
    {
        int Size { get; set; }
        IParameter this[int index] { get; }
    }

    public interface IBooleanParameterArray : IParameterArray { new IBooleanParameter this[int index] { get; } }
    public interface IIntParameterArray : IParameterArray { new IIntParameter this[int index] { get; } }
    public interface IEnumParameterArray : IParameterArray { new IEnumParameter this[int index] { get; } }
    public interface IListParameterArray : IParameterArray { new IListParameter this[int index] { get; } }
    public interface IDoubleParameterArray : IParameterArray { new IDoubleParameter this[int index] { get; } }
    public interface IFrequencyParameterArray : IDoubleParameterArray { new IFrequencyParameter this[int index] { get; } }
    public interface ITimeFreqParameterArray : IDoubleParameterArray { new ITimeFreqParameter this[int index] { get; } }
    public interface IMarkerYParameterArray : IDoubleParameterArray { new IAmplitudeParameter this[int index] { get; } }

    /// <summary>A parameter whose writes can hold a lock.</summary>
    internal interface ISyncParameter
    {
        object SyncRoot { set; }
    }

    /// <summary>
    /// The shared implementation of a typed parameter: a write stores the value (coerced by the
    /// parameter type), keeps the previous one, raises ValueChanged when it differs and
    /// DataTouched always, under its SyncRoot where it has one. Until the value is first written
    /// it follows DefaultValue.
    /// </summary>
    public abstract class ParameterBase<T> : IParameter<T>, ISyncParameter
    {
        T _value;
        T _default;
        T _previous;
        bool _written;
        object _syncRoot;

        public string Key { get; set; }
        public bool Enabled { get; set; } = true;
        public string DisabledErrorMessage { get; set; } = "";
        public int SaveRecallType { get; set; }
        public bool CustomerVisible { get; set; } = true;
        public string DisplayName { get; set; } = "";
        public event EventHandler ValueChanged;
        public event EventHandler DataTouched;

        public T Value
        {
            get { return _value; }
            set
            {
                if (_syncRoot == null)
                    Write(Coerce(value));
                else
                    lock (_syncRoot)
                        Write(Coerce(value));
            }
        }

        object ISyncParameter.SyncRoot { set { _syncRoot = value; } }

        public T DefaultValue
        {
            get { return _default; }
            set
            {
                _default = value;
                if (!_written)
                    _value = _previous = Coerce(value);
            }
        }

        public T PreviousValue { get { return _previous; } }

        object IDataObject.Value { get { return Value; } set { Value = ConvertIn(value); } }
        object IDataObject.DefaultValue { get { return DefaultValue; } set { DefaultValue = ConvertIn(value); } }
        object IParameter.PreviousValue { get { return PreviousValue; } }

        public virtual object FormattedValue { get { return Convert.ToString(_value, CultureInfo.InvariantCulture); } }

        public void RestoreDefault()
        {
            Value = _default;
        }

        public virtual void StepUp() { }
        public virtual void StepDown() { }

        protected virtual T Coerce(T value)
        {
            return value;
        }

        protected virtual T ConvertIn(object value)
        {
            if (value is T)
                return (T)value;
            return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Re-applies the coercion to the current value, after the range changed.
        /// </summary>
        protected void Recoerce()
        {
            if (!_written)
            {
                _value = _previous = Coerce(_default);
                return;
            }
            T v = Coerce(_value);
            if (!EqualityComparer<T>.Default.Equals(v, _value))
                Write(v);
        }

        void Write(T value)
        {
            _written = true;
            if (!EqualityComparer<T>.Default.Equals(value, _value))
            {
                _previous = _value;
                _value = value;
                if (ValueChanged != null)
                    ValueChanged(this, EventArgs.Empty);
            }
            if (DataTouched != null)
                DataTouched(this, EventArgs.Empty);
        }

        /// <summary>The value's own text, such as an enum member's name.</summary>
        public override string ToString()
        {
            return Convert.ToString(_value, CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// A numeric parameter: its values are clamped into [MinValue, MaxValue], and StepUp/StepDown
    /// go through the step provider.
    /// </summary>
    public abstract class NumericParameterBase<T> : ParameterBase<T>, INumericParameter where T : struct, IComparable<T>
    {
        T _min;
        T _max;

        protected NumericParameterBase(T min, T max)
        {
            _min = min;
            _max = max;
        }

        public INumericQuantizationProvider EntryQuantizer { get; set; }
        public INumericSequenceProvider RpgProvider { get; set; }
        public INumericSequenceProvider StepProvider { get; set; }

        public T MinValue
        {
            get { return _min; }
            set
            {
                // A minimum above the maximum is held at the maximum.
                _min = value.CompareTo(_max) > 0 ? _max : value;
                Recoerce();
            }
        }

        public T MaxValue
        {
            get { return _max; }
            set
            {
                _max = value.CompareTo(_min) < 0 ? _min : value;
                Recoerce();
            }
        }

        protected override T Coerce(T value)
        {
            if (value.CompareTo(_min) < 0)
                return _min;
            if (value.CompareTo(_max) > 0)
                return _max;
            return value;
        }

        public override void StepUp()
        {
            Step(1);
        }

        public override void StepDown()
        {
            Step(-1);
        }

        void Step(int count)
        {
            double current = Convert.ToDouble(Value, CultureInfo.InvariantCulture);
            double next = NumericProviders.Next(StepProvider, current, count, DefaultStep(current));
            Value = (T)Convert.ChangeType(typeof(T) == typeof(int) ? Math.Round(next) : next, typeof(T), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The step without a step provider: a tenth of the range where it is finite, else 1.
        /// </summary>
        protected virtual double DefaultStep(double current)
        {
            double range = Convert.ToDouble(_max, CultureInfo.InvariantCulture) - Convert.ToDouble(_min, CultureInfo.InvariantCulture);
            return range > 0 && range < 1e100 ? range / 10 : 1;
        }
    }

    public class DoubleParameterBase : NumericParameterBase<double>, IDoubleParameter
    {
        readonly string _unit;

        public DoubleParameterBase() : this("") { }

        protected DoubleParameterBase(string unit) : base(double.MinValue, double.MaxValue)
        {
            _unit = unit;
        }

        public IAccuracy Accuracy { get; set; }
        public bool AllowReentrantCalls { get; set; }
        public string FormatString { get; set; }

        public override object FormattedValue
        {
            get
            {
                // A composite format such as "{0:F2}dB" gives the whole text, unit included.
                if (FormatString != null && FormatString.Contains("{0"))
                    return string.Format(CultureInfo.InvariantCulture, FormatString, Value);
                string text = string.IsNullOrEmpty(FormatString)
                    ? Value.ToString("G10", CultureInfo.InvariantCulture)
                    : Value.ToString(FormatString, CultureInfo.InvariantCulture);
                return _unit.Length > 0 ? text + " " + _unit : text;
            }
        }
    }

    public class DoubleParameter : DoubleParameterBase { }
    public class FrequencyParameter : DoubleParameterBase, IFrequencyParameter { public FrequencyParameter() : base("Hz") { } }
    public class AmplitudeParameter : DoubleParameterBase, IAmplitudeParameter { public AmplitudeParameter() : base("dBm") { } }
    public class RelativeAmplitudeParameter : DoubleParameterBase, IRelativeAmplitudeParameter { public RelativeAmplitudeParameter() : base("dB") { } }
    public class TimeParameter : DoubleParameterBase, ITimeParameter { public TimeParameter() : base("s") { } }
    public class TimeFreqParameter : DoubleParameterBase, ITimeFreqParameter { public TimeFreqParameter() : base("Hz") { } }
    public class ImpedanceParameter : DoubleParameterBase, IImpedanceParameter { public ImpedanceParameter() : base("Ohm") { } }

    public class IntParameter : NumericParameterBase<int>, IIntParameter
    {
        public IntParameter() : base(int.MinValue, int.MaxValue) { }
    }

    public class BooleanParameter : ParameterBase<bool>, IBooleanParameter
    {
        public override object FormattedValue { get { return Value ? "On" : "Off"; } }

        protected override bool ConvertIn(object value)
        {
            if (value is string)
            {
                string s = ((string)value).Trim().ToUpperInvariant();
                return s == "1" || s == "ON" || s == "TRUE";
            }
            return base.ConvertIn(value);
        }
    }

    public class StringParameter : ParameterBase<string>, IStringParameter
    {
        public StringParameter()
        {
            DefaultValue = "";
        }
    }

    public class ListParameter : ParameterBase<ListValue>, IListParameter
    {
        public ListParameter()
        {
            DefaultValue = new ListValue(new double[0]);
        }
    }

    /// <summary>
    /// What a parameter knows of one member of its enum: names, and whether it may be set.
    /// </summary>
    public class EnumMemberInfo
    {
        public EnumMemberInfo(Enum value, string scpi)
        {
            EnumValue = value;
            DisplayName = value.ToString();
            SCPIString = scpi;
            Enabled = true;
            DisabledErrorMessage = "";
        }

        public Enum EnumValue { get; private set; }
        public string DisplayName { get; private set; }
        public string SCPIString { get; private set; }
        public bool Enabled { get; set; }
        public string DisabledErrorMessage { get; set; }
    }

    /// <summary>
    /// One member info for each distinct value of the enum, in value order.
    /// </summary>
    public class EnumMemberInfoCollection
    {
        readonly List<EnumMemberInfo> _members = new List<EnumMemberInfo>();

        public EnumMemberInfoCollection(Type enumType, Func<Enum, string> scpi)
        {
            foreach (Enum value in Enum.GetValues(enumType).Cast<Enum>().Distinct())
                _members.Add(new EnumMemberInfo(value, scpi(value)));
        }

        public IEnumerable<EnumMemberInfo> GetEnumMemberInfo()
        {
            return _members;
        }

        public EnumMemberInfo this[Enum value]
        {
            get { return _members.FirstOrDefault(m => m.EnumValue.Equals(value)); }
        }
    }

    /// <summary>
    /// A parameter holding a member of the enum T. A member that is disabled cannot be set: the
    /// write throws with the member's DisabledErrorMessage.
    /// </summary>
    public class EnumParameter<T> : ParameterBase<T>, IEnumParameter<T> where T : struct
    {
        EnumMemberInfoCollection _members;

        public EnumParameter() { }

        /// <summary>
        /// A parameter created on its own, outside a state factory; the second argument names
        /// nothing the stand-in uses.
        /// </summary>
        public EnumParameter(bool standalone, object owner) { }

        public EnumMemberInfoCollection Members
        {
            get
            {
                if (_members == null)
                    _members = new EnumMemberInfoCollection(typeof(T), ScpiString);
                return _members;
            }
        }

        public bool ValueEquals<TEnum>(TEnum value)
        {
            return Convert.ToInt64(Value, CultureInfo.InvariantCulture) == Convert.ToInt64(value, CultureInfo.InvariantCulture);
        }

        public override object FormattedValue
        {
            get { return Members[(Enum)(object)Value].SCPIString; }
        }

        /// <summary>
        /// The SCPI name of a member; by default its name in upper case.
        /// </summary>
        protected virtual string ScpiString(Enum value)
        {
            return value.ToString().ToUpperInvariant();
        }

        protected override T Coerce(T value)
        {
            EnumMemberInfo info = Members[(Enum)(object)value];
            if (info != null && !info.Enabled && !EqualityComparer<T>.Default.Equals(value, Value))
                throw new InvalidOperationException(info.DisabledErrorMessage);
            return value;
        }

        protected override T ConvertIn(object value)
        {
            if (value is T)
                return (T)value;
            if (value is string)
                return (T)Enum.Parse(typeof(T), (string)value, true);
            return (T)Enum.ToObject(typeof(T), value);
        }

        public override void StepUp()
        {
            Step(1);
        }

        public override void StepDown()
        {
            Step(-1);
        }

        void Step(int count)
        {
            List<EnumMemberInfo> list = Members.GetEnumMemberInfo().ToList();
            int i = list.FindIndex(m => m.EnumValue.Equals(Value)) + count;
            if (i >= 0 && i < list.Count)
                Value = (T)(object)list[i].EnumValue;
        }
    }

    public class AmplitudeUnitParameter : EnumParameter<AntennaAmplitudeUnit>, IAmplitudeUnitParameter
    {
        protected override string ScpiString(Enum value)
        {
            switch ((AntennaAmplitudeUnit)value)
            {
                case AntennaAmplitudeUnit.Volt: return "V";
                case AntennaAmplitudeUnit.Watt: return "W";
                case AntennaAmplitudeUnit.A: return "A";
                case AntennaAmplitudeUnit.NanoWatt: return "NW";
                default: return value.ToString().ToUpperInvariant();
            }
        }
    }

    public class OnOffParameter : EnumParameter<OnOffValue>, IOnOffParameter { }

    /// <summary>
    /// An array of parameters of one kind. Setting Size creates or drops elements; the array's
    /// ValueChanged and DataTouched are raised for a change or write of any element, with the
    /// element as sender.
    /// </summary>
    public class ParameterArray<TElement> : IParameterArray where TElement : IParameter, new()
    {
        readonly List<TElement> _items = new List<TElement>();
        object _default;

        public string Key { get; set; }
        public bool Enabled { get; set; } = true;
        public int SaveRecallType { get; set; }
        public event EventHandler ValueChanged;
        public event EventHandler DataTouched;

        /// <summary>Called on each element the array creates.</summary>
        public Action<TElement> Initializer { get; set; }

        public int Size
        {
            get { return _items.Count; }
            set
            {
                while (_items.Count > value)
                    _items.RemoveAt(_items.Count - 1);
                while (_items.Count < value)
                {
                    TElement e = new TElement();
                    if (Initializer != null)
                        Initializer(e);
                    if (_default != null)
                        e.DefaultValue = _default;
                    e.ValueChanged += (s, a) => { if (ValueChanged != null) ValueChanged(s, a); };
                    e.DataTouched += (s, a) => { if (DataTouched != null) DataTouched(s, a); };
                    _items.Add(e);
                }
            }
        }

        public TElement this[int index] { get { return _items[index]; } }
        IParameter IParameterArray.this[int index] { get { return _items[index]; } }

        public int IndexOf(object element)
        {
            return _items.FindIndex(e => ReferenceEquals(e, element));
        }

        /// <summary>The values of the elements, as an array of the element values.</summary>
        public object Value
        {
            get { return _items.Select(e => e.Value).ToArray(); }
            set
            {
                object[] values = ((IEnumerable)value).Cast<object>().ToArray();
                for (int i = 0; i < values.Length && i < _items.Count; i++)
                    _items[i].Value = values[i];
            }
        }

        /// <summary>The default of every element.</summary>
        public object DefaultValue
        {
            get { return _default; }
            set
            {
                _default = value;
                foreach (TElement e in _items)
                    e.DefaultValue = value;
            }
        }

        public IEnumerator GetEnumerator()
        {
            return _items.GetEnumerator();
        }
    }

    public class BooleanParameterArray : ParameterArray<BooleanParameter>, IBooleanParameterArray { IBooleanParameter IBooleanParameterArray.this[int i] { get { return this[i]; } } }
    public class IntParameterArray : ParameterArray<IntParameter>, IIntParameterArray { IIntParameter IIntParameterArray.this[int i] { get { return this[i]; } } }
    public class ListParameterArray : ParameterArray<ListParameter>, IListParameterArray { IListParameter IListParameterArray.this[int i] { get { return this[i]; } } }
    public class EnumParameterArray<T> : ParameterArray<EnumParameter<T>>, IEnumParameterArray where T : struct { IEnumParameter IEnumParameterArray.this[int i] { get { return this[i]; } } }
    public class DoubleParameterArray<TElement> : ParameterArray<TElement>, IDoubleParameterArray where TElement : DoubleParameterBase, new() { IDoubleParameter IDoubleParameterArray.this[int i] { get { return this[i]; } } }
    public class FrequencyParameterArray : DoubleParameterArray<FrequencyParameter>, IFrequencyParameterArray { IFrequencyParameter IFrequencyParameterArray.this[int i] { get { return this[i]; } } }
    public class TimeFreqParameterArray : DoubleParameterArray<TimeFreqParameter>, ITimeFreqParameterArray { ITimeFreqParameter ITimeFreqParameterArray.this[int i] { get { return this[i]; } } }
    public class MarkerYParameterArray : DoubleParameterArray<AmplitudeParameter>, IMarkerYParameterArray { IAmplitudeParameter IMarkerYParameterArray.this[int i] { get { return this[i]; } } }

    /// <summary>
    /// An action kept in the dictionary: writing it (or invoking its delegate) runs the callback.
    /// </summary>
    public class ImmediateAction : IDataObject
    {
        public ImmediateAction(Delegate callback)
        {
            CallbackDelegate = callback;
        }

        public Delegate CallbackDelegate { get; private set; }
        public string Key { get; set; }
        public bool Enabled { get; set; } = true;
        public int SaveRecallType { get; set; }
        public object DefaultValue { get; set; }
        public event EventHandler ValueChanged;
        public event EventHandler DataTouched;

        /// <summary>Writing a value invokes the action with it as argument.</summary>
        public object Value
        {
            get { return null; }
            set
            {
                CallbackDelegate.DynamicInvoke(CallbackDelegate.Method.GetParameters().Length == 0 ? new object[0] : new object[] { value });
                if (ValueChanged != null)
                    ValueChanged(this, EventArgs.Empty);
                if (DataTouched != null)
                    DataTouched(this, EventArgs.Empty);
            }
        }
    }

    public static class DataObjectExtensions
    {
        public static IEnumParameter AsEnumeration(this IDataObject obj)
        {
            return obj as IEnumParameter;
        }

        public static IFrequencyParameter AsFrequency(this IDataObject obj)
        {
            return obj as IFrequencyParameter;
        }

        public static IIntParameter AsInteger(this IDataObject obj)
        {
            return obj as IIntParameter;
        }
    }
}

namespace Agilent.SA.Serialize
{
    public interface ISaveRecallable
    {
        event EventHandler Presetting;
    }

    /// <summary>State registers: the state saved before a preset, which RC LAST recalls.</summary>
    public static class SaveRecallType
    {
        public const int Hardware = 11;
    }
}

namespace Agilent.SA.InstInterfaces
{
    using Keysight.SA.Data;

    public interface IDataDictionary
    {
        /// <summary>The data object under the key, or null (a plain object is not one).</summary>
        IDataObject this[string key] { get; set; }
        T SafeGet<T>(string key) where T : class;
        bool Contains(string key);
        void Add(string key, object value);
        IDataDictionary Parent { get; }
    }

    /// <summary>
    /// Data objects and plain objects by key. A key this dictionary does not hold is looked up in
    /// its parent.
    /// </summary>
    public class DataDictionary : IDataDictionary, Agilent.SA.Serialize.ISaveRecallable, IEnumerable<KeyValuePair<string, object>>
    {
        readonly Dictionary<string, object> _items = new Dictionary<string, object>();

        /// <summary>Raised before a preset puts the parameters back to their defaults.</summary>
        public event EventHandler Presetting;

        /// <summary>
        /// Puts every parameter this dictionary holds (and each element of its arrays) back to
        /// its default, except the persistent ones, which a preset keeps.
        /// </summary>
        public void Preset()
        {
            if (Presetting != null)
                Presetting(this, EventArgs.Empty);
            foreach (object value in _items.Values.ToList())
            {
                IDataObject d = value as IDataObject;
                if (d == null || (d.SaveRecallType & SaveRecallType.Persistent) != 0)
                    continue;
                IParameter p = value as IParameter;
                if (p != null)
                    p.RestoreDefault();
                IParameterArray a = value as IParameterArray;
                if (a != null)
                    foreach (IParameter e in a)
                        e.RestoreDefault();
            }
        }

        public DataDictionary(IDataDictionary parent)
        {
            Parent = parent;
        }

        public IDataDictionary Parent { get; private set; }

        public IDataObject this[string key]
        {
            get { return Find(key) as IDataObject; }
            set
            {
                if (value != null && value.Key == null)
                    value.Key = key;
                _items[key] = value;
            }
        }

        public T SafeGet<T>(string key) where T : class
        {
            return Find(key) as T;
        }

        public bool Contains(string key)
        {
            return _items.ContainsKey(key) || (Parent != null && Parent.Contains(key));
        }

        public void Add(string key, object value)
        {
            IDataObject data = value as IDataObject;
            if (data != null && data.Key == null)
                data.Key = key;
            _items[key] = value;
        }

        object Find(string key)
        {
            object value;
            if (key != null && _items.TryGetValue(key, out value))
                return value;
            return Parent != null ? Parent.SafeGet<object>(key) : null;
        }

        /// <summary>The entries this dictionary holds itself.</summary>
        public IEnumerator<KeyValuePair<string, object>> GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
