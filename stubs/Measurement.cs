// Stand-in for the instrument host framework: the swept spectrum measurement, with the
// parameters of its data dictionary, its platform database and its dependency rules, and the
// host's RBW/VBW, span and frequency stepping.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Agilent.SA.Application;
using Agilent.SA.GPSA;
using Agilent.SA.GPSA.Deps;
using Agilent.SA.InstInterfaces;
using Agilent.SA.Types;
using Common.DR;
using Keysight.Ccl.Api.UI;
using Keysight.SA.Data;

namespace Agilent.SA.Application
{
    /// <summary>
    /// Builds a simulated swept measurement. The constructor fills a child data dictionary with
    /// ranged, defaulted parameters and parameter arrays, placing a few instrument-wide enums in
    /// the parent dictionary instead. It then creates the engine over that dictionary and the
    /// shared state lock, and registers the marker actions as immediate actions keyed by name. Next
    /// it builds, by reflection, the concrete dependency rules of two namespaces whose dictionary
    /// constructor finds its parameter. Spans, bandwidths and steps move through 1-2-5 or 1-3-10
    /// grids, or by another parameter's value. Continuous sweeping runs on one background thread,
    /// started the first time continuous mode is on, which an auto-reset event set by Abort or a
    /// mode change wakes before its timed wait ends.
    /// </summary>
    public interface IMeasurement
    {
        IDataDictionary DataDictionary { get; }
    }
}

namespace Agilent.SA.GPSA
{
    public class PeakCriteriaEnumParam : EnumParameter<PeakCriteriaType> { }
    public class RbwFilterBwEnumParam : EnumParameter<RbwFilterBw> { }
    public class RbwShapeEnumParam : EnumParameter<RbwShape> { }
    public class SweepTypeAutoRuleEnumParam : EnumParameter<SwpTypeAutoRule> { }
    public class SweepTypeHWEnumParam : EnumParameter<AcquisitionTech> { }
    public class SweepTypeUIEnumParam : EnumParameter<SweepTypeUI> { }
    public class TriggerSourceSetParameter : EnumParameter<TriggerSource> { }

    /// <summary>
    /// Steps a bandwidth through the 1-3-10 sequence; the parameter keeps the result in its range.
    /// </summary>
    public class BandwidthStepProvider : INumericStepProvider<double>
    {
        public double GetNextValue(double currentValue, int stepCount)
        {
            double decade = Math.Floor(Math.Log10(currentValue));
            double mantissa = currentValue / Math.Pow(10, decade);
            // Position on the grid 1, 3, 10, 30 ...: two steps per decade.
            double position = decade * 2 + (mantissa >= 3 - 1e-9 ? 1 : 0) + stepCount;
            return Math.Pow(10, Math.Floor(position / 2)) * (((int)position % 2 + 2) % 2 == 1 ? 3 : 1);
        }
    }

    /// <summary>
    /// Steps a span or a frequency step through the 1-2-5 sequence; a value off the sequence
    /// steps to its neighbour on it.
    /// </summary>
    public class OneTwoFiveStepProvider : INumericStepProvider<double>
    {
        static readonly double[] Mantissas = { 1, 2, 5 };

        public double GetNextValue(double currentValue, int stepCount)
        {
            if (currentValue <= 0)
                return stepCount > 0 ? 1 : currentValue;
            double decade = Math.Floor(Math.Log10(currentValue) + 1e-9);
            double mantissa = currentValue / Math.Pow(10, decade);
            int index = mantissa >= 5 - 1e-9 ? 2 : mantissa >= 2 - 1e-9 ? 1 : 0;
            if (stepCount < 0 && mantissa > Mantissas[index] + 1e-9)
                stepCount++;
            int position = (int)decade * 3 + index + stepCount;
            int d = (int)Math.Floor(position / 3.0);
            return Math.Pow(10, d) * Mantissas[position - d * 3];
        }
    }

    /// <summary>
    /// Steps by the size another parameter holds, such as the attenuator's step size.
    /// </summary>
    public class SizedStepProvider : INumericStepProvider<double>
    {
        readonly IDataDictionary _data;
        readonly string _sizeKey;

        public SizedStepProvider(IDataDictionary data, string sizeKey)
        {
            _data = data;
            _sizeKey = sizeKey;
        }

        public double GetNextValue(double currentValue, int stepCount)
        {
            return currentValue + stepCount * ((IDoubleParameter)_data[_sizeKey]).Value;
        }
    }

    public class GpsaRbwStepProvider : BandwidthStepProvider { public GpsaRbwStepProvider(IDataDictionary d) { } }
    public class RbwRpgProvider : BandwidthStepProvider { public RbwRpgProvider(IDataDictionary d) { } }
    public class VbwRpgProvider : BandwidthStepProvider { public VbwRpgProvider(IDataDictionary d) { } }
    public class VbwStepProvider : BandwidthStepProvider { public VbwStepProvider(IDataDictionary d) { } }
    public class VbwRbwRatioRpgProvider : BandwidthStepProvider { public VbwRbwRatioRpgProvider(IDataDictionary d) { } }
    public class VbwRbwRatioStepProvider : BandwidthStepProvider { public VbwRbwRatioStepProvider(IDataDictionary d) { } }
    public class SpanRbwRatioRpgProvider : BandwidthStepProvider { public SpanRbwRatioRpgProvider(IDataDictionary d) { } }
    public class SpanRbwRatioStepProvider : BandwidthStepProvider { public SpanRbwRatioStepProvider(IDataDictionary d) { } }

    /// <summary>The paths of the microwave preselector.</summary>
    public enum MicrowavePath { Standard, LowNoise, FullBypass }

    /// <summary>The traces a trace math operation takes.</summary>
    public enum TraceOperand { Trace1 = 1, Trace2, Trace3, Trace4, Trace5, Trace6 }
}

namespace Agilent.SA.Measurements
{
    public class ScaleTypeEnumParam : EnumParameter<ScaleType> { }

    /// <summary>
    /// The swept spectrum measurement: its data dictionary (under the application's), the
    /// platform database, the engine with its traces, the dependency rules, and the sweep
    /// control. A single sweep runs at once on the caller's thread; in continuous mode a
    /// background thread also sweeps, one sweep every sweep time (10 to 100 ms).
    /// </summary>
    public class GPSAMeasurement : IMeasurement
    {
        public const int NumTraces = 6;
        public const int NumMarkers = 12;
        public const double FreqMin = 0;
        public const double FreqMax = 26.5e9;

        readonly DataDictionary _dictionary;
        readonly AutoResetEvent _wake = new AutoResetEvent(false);
        readonly IBooleanParameter _continuous;
        Thread _loop;

        public GPSAMeasurement(IDataDictionary applicationDictionary)
        {
            _dictionary = new DataDictionary(applicationDictionary);
            DependencyResolver = new DependencyResolver { SyncRoot = StateLock };
            DisplayName = "Swept SA";
            CreateParameters();
            _continuous = (IBooleanParameter)_dictionary["ContinuousMode"];
            Engine = new GpsaEngine(_dictionary, StateLock, NumTraces, NumMarkers);
            MarkerUI = new MarkerUIInfo((IDoubleParameterArray)_dictionary["MarkerY"]);
            UserTraceGroupInstrance = new UserTraceGroup(Engine);
            CreateActions();
            CreateRules();
            ContinuousMode.ValueChanged += (s, e) => ContinuousChanged();
            ContinuousChanged();
        }

        public IDataDictionary DataDictionary { get { return _dictionary; } }
        public DependencyResolver DependencyResolver { get; private set; }
        public GpsaEngine Engine { get; private set; }
        public string DisplayName { get; set; }
        public object StateLock { get; } = new object();
        public Hashtable RLBCOperHT { get; set; }
        public MarkerUIInfo MarkerUI { get; private set; }
        public UserTraceGroup UserTraceGroupInstrance { get; private set; }

        /// <summary>Continuous sweeping ("ContinuousMode", on by default) or single sweeps.</summary>
        public IBooleanParameter ContinuousMode { get { return _continuous; } }

        /// <summary>Takes a sweep now; it has completed when this returns.</summary>
        public void InitiateMeasurement()
        {
            Engine.Sweep();
        }

        /// <summary>
        /// Ends the sweep in progress; in continuous mode the next sweep starts at once.
        /// </summary>
        public void Abort()
        {
            WaitMeasureDone();
            _wake.Set();
        }

        /// <summary>Restarts averaging and holds, and takes a sweep.</summary>
        public void AbortAndRestart()
        {
            Engine.Restart();
            InitiateMeasurement();
        }

        /// <summary>Returns when no sweep is in progress.</summary>
        public void WaitMeasureDone()
        {
            Engine.IdleWait.WaitOne();
        }

        void ContinuousChanged()
        {
            lock (_wake)
            {
                if (_loop == null && ContinuousMode.Value)
                {
                    _loop = new Thread(Loop) { IsBackground = true, Name = "Sweep" };
                    _loop.Start();
                }
            }
            _wake.Set();
        }

        void Loop()
        {
            while (true)
            {
                if (!ContinuousMode.Value)
                {
                    _wake.WaitOne();
                    continue;
                }
                Engine.Sweep();
                _wake.WaitOne((int)Math.Max(10, Math.Min(100, Engine.P<IDoubleParameter>("Sweep Time").Value * 1000)));
            }
        }

        /// <summary>The marker actions; each takes the marker number, from 1.</summary>
        void CreateActions()
        {
            MarkerHandler m = Engine.MarkerHandler;
            Action<string, Action<int>> add = (key, action) => Add(key, new ImmediateAction(action));
            add("PeakSearchAction", m.PeakSearch);
            add("NextPeakAction", m.NextPeak);
            add("NextPeakRightAction", m.NextPeakRight);
            add("NextPeakLeftAction", m.NextPeakLeft);
            add("MinSearchAction", m.MinSearch);
            add("MarkerToCFAction", m.MarkerToCF);
            add("MarkerToCFStepAction", m.MarkerToCFStep);
            add("MarkerToStartAction", m.MarkerToStart);
            add("MarkerToStopAction", m.MarkerToStop);
            add("MarkerDeltaToSpanAction", m.MarkerDeltaToSpan);
            add("MarkerDeltaToSpanBwccAction", m.MarkerDeltaToSpan);
            add("MarkerDeltaToCFAction", m.MarkerDeltaToCF);
            add("MarkerToRefLevelAction", m.MarkerToRefLevel);
        }

        void Add(string key, IDataObject data, object defaultValue = null)
        {
            data.Key = key;
            if (defaultValue != null)
                data.DefaultValue = defaultValue;
            _dictionary.Add(key, data);
        }

        void Freq(string key, double value) { Add(key, new FrequencyParameter { MinValue = FreqMin, MaxValue = FreqMax }, value); }
        void Num<T>(string key, double value, double min, double max) where T : DoubleParameterBase, new() { Add(key, new T { MinValue = min, MaxValue = max }, value); }
        void Int(string key, int value, int min, int max) { Add(key, new IntParameter { MinValue = min, MaxValue = max }, value); }
        void Bool(string key, bool value) { Add(key, new BooleanParameter(), value); }
        void Enum<T>(string key, T value) where T : struct { Add(key, new EnumParameter<T>(), value); }

        /// <summary>An instrument-wide setting: it is kept in the application's dictionary, which this one reads through.</summary>
        void Global<T>(string key, T value) where T : struct
        {
            IDataDictionary target = _dictionary.Parent ?? _dictionary;
            EnumParameter<T> p = new EnumParameter<T> { Key = key, DefaultValue = value };
            target.Add(key, p);
        }

        static TArray Array<TArray>(int size, object value) where TArray : IParameterArray, new()
        {
            TArray a = new TArray();
            a.Size = size;
            if (value != null)
                a.DefaultValue = value;
            return a;
        }

        /// <summary>
        /// The host's platform database: the frequency range and the bandwidths the hardware
        /// has. The application keeps it; a measurement without one makes its own.
        /// </summary>
        public static Hashtable CreatePlatformDatabase()
        {
            Hashtable platform = new Hashtable();
            platform["FreqMin"] = FreqMin;
            platform["FreqMax"] = FreqMax;
            // Bandwidths in steps of about ten percent, as the host's RBW and VBW filters allow.
            double[] tenPercent = Enumerable.Range(0, 61).Select(i => Math.Round(Math.Pow(10, i / 10.0 + 1) * 1000) / 1000).ToArray();
            platform["RbwSetTenPercent"] = tenPercent.Where(v => v <= 8e6).ToArray();
            platform["VbwSetRpgTenPercent"] = tenPercent.Where(v => v <= 50e6).ToArray();
            platform["EMCSupportAvail"] = false;
            return platform;
        }

        void CreateParameters()
        {
            if (_dictionary.SafeGet<Hashtable>("PlatformDatabase") == null)
                _dictionary.Add("PlatformDatabase", CreatePlatformDatabase());

            // Frequency
            Freq("Center Frequency", 13.25e9);
            Freq("Center Frequency UI", 13.25e9);
            Freq("Start Frequency", FreqMin);
            Freq("Start Frequency UI", FreqMin);
            Freq("Stop Frequency", FreqMax);
            Freq("Stop Frequency UI", FreqMax);
            Freq("Span", FreqMax - FreqMin);
            Freq("LastSpan", FreqMax - FreqMin);
            Freq("Center Frequency Step", (FreqMax - FreqMin) / 10);
            Num<FrequencyParameter>("Frequency Offset", 0, -500e9, 500e9);
            Freq("FreqRpg", 0);
            ((INumericParameter)_dictionary["Span"]).StepProvider = new OneTwoFiveStepProvider();
            ((INumericParameter)_dictionary["Center Frequency Step"]).StepProvider = new OneTwoFiveStepProvider();
            ((INumericParameter)_dictionary["Start Frequency UI"]).StepProvider = new SizedStepProvider(_dictionary, "Center Frequency Step");
            ((INumericParameter)_dictionary["Stop Frequency UI"]).StepProvider = new SizedStepProvider(_dictionary, "Center Frequency Step");
            Bool("Center Frequency Step State", true);
            Bool("CenterSpanMode", true);
            Bool("ZeroSpanBoolean", false);

            // Bandwidth
            Num<FrequencyParameter>("Resolution Band Width", 3e6, 1, 8e6);
            Num<FrequencyParameter>("Gaussian3dBRbw", 3e6, 1, 8e6);
            Num<FrequencyParameter>("Video Bandwidth", 3e6, 1, 50e6);
            Num<DoubleParameter>("Video Bandwidth Resolution Bandwidth Ratio", 1, 1e-5, 3e6);
            Num<DoubleParameter>("Span Rbw Ratio", 106, 2, 10000);
            Num<FrequencyParameter>("FftWidth", 4e6, 1, 25e6);
            Bool("RbwMode", true);
            Bool("VbwMode", true);
            Bool("VbwRbwRatioMode", true);
            Bool("SpanRbwRatioMode", true);
            Bool("FftWidthAuto", true);
            Add("Resolution Bandwidth Shape", new RbwShapeEnumParam());
            Add("Resolution Bandwidth Filter Bandwidth", new RbwFilterBwEnumParam());

            // Sweep
            Num<TimeParameter>("Sweep Time", 0.0664, 1e-6, 4000);
            Bool("Sweep Time Auto", true);
            Int("Sweep Points", 1001, 1, 100001);
            Add("Sweep Type", new SweepTypeHWEnumParam());
            Add("SweepTypeRule", new SweepTypeAutoRuleEnumParam());
            Add("SweepTypeUI", new SweepTypeUIEnumParam());
            Bool("SweepTypeMode", true);
            Bool("SweepTypeRuleAuto", true);
            Enum("Swept IF Gain", LowHigh.Low);
            Bool("Swept IF Gain Auto", true);
            Bool("Restart", false);
            Bool("ContinuousMode", true);
            Bool("Presetting", false);
            Bool("ForceSimulation", false);
            Int("SimulationData", 0, 0, int.MaxValue);
            Bool("SAAPISigTrackOff", false);
            Bool("DetectorRestart", false);
            Add("ViewType", new EnumParameter<GpsaViewType>());

            // Amplitude and display
            Num<AmplitudeParameter>("YRefValue", 0, -170, 30);
            ((IDoubleParameter)_dictionary["YRefValue"]).StepProvider = new SizedStepProvider(_dictionary, "YScalePerDiv");
            Num<RelativeAmplitudeParameter>("YScalePerDiv", 10, 0.1, 20);
            Add("Y Scale Type", new ScaleTypeEnumParam(), ScaleType.Log);
            Add("Y Axis Unit", new AmplitudeUnitParameter(), AntennaAmplitudeUnit.dBm);
            Add("LogYAxisUnits", new AmplitudeUnitParameter(), AntennaAmplitudeUnit.dBm);
            Add("LinYAxisUnits", new AmplitudeUnitParameter(), AntennaAmplitudeUnit.Volt);
            Num<RelativeAmplitudeParameter>("ReferenceLevelOffset", 0, -327.6, 327.6);
            Num<RelativeAmplitudeParameter>("Mechanical Atten", 10, 0, 70);
            ((IDoubleParameter)_dictionary["Mechanical Atten"]).StepProvider = new SizedStepProvider(_dictionary, "Mechanical Atten Step Size");
            Num<RelativeAmplitudeParameter>("Mechanical Atten Step Size", 10, 2, 10);
            Num<RelativeAmplitudeParameter>("TotalAtten", 10, 0, 120);
            Num<RelativeAmplitudeParameter>("LegacyAttOffset", 0, 0, 70);
            Bool("Mechanical Atten Auto", true);
            Bool("Electrical Atten State", false);
            Num<AmplitudeParameter>("Max Mixer Level", -10, -50, -10);
            Num<ImpedanceParameter>("Impedance", 50, 50, 75);
            Add("NoiseCorrections", new OnOffParameter(), OnOffValue.Off);
            Num<AmplitudeParameter>("DisplayLineValue", -25, -170, 30);
            ((IDoubleParameter)_dictionary["DisplayLineValue"]).StepProvider = new SizedStepProvider(_dictionary, "YScalePerDiv");
            Bool("DisplayLineState", false);
            Num<RelativeAmplitudeParameter>("NormalizeRefLevel", 0, -327.6, 327.6);
            Int("NormalizeRefPosition", 10, 0, 10);
            Bool("NormalizeState", false);
            Bool("Trace1Disabled", false);

            // Averaging and traces
            Bool("Average State", false);
            Int("Average Number", 100, 1, 10000);
            Int("Average Counter", 0, 0, 10000);
            Enum("Average Type", AverageType.PowerAverage);
            Add("Detector", Array<EnumParameterArray<Detector>>(NumTraces, Detector.Normal));
            Add("Detector Auto", Array<BooleanParameterArray>(NumTraces, true));
            Enum("LegacyDetector", Detector.Normal);
            Enum(Names.EmcStandard, EmcStandard.Cispr);
            Add("Trace Type", Array<EnumParameterArray<TraceType>>(NumTraces, TraceType.Normal));
            Add("Trace Update", Array<BooleanParameterArray>(NumTraces, null));
            Add("Trace Display", Array<BooleanParameterArray>(NumTraces, true));
            Add("TraceBeenActive", Array<BooleanParameterArray>(NumTraces, null));
            Add("TraceMathType", Array<EnumParameterArray<TraceMathMode>>(NumTraces, TraceMathMode.OFF));
            Add("TraceMathOp1", Array<EnumParameterArray<TraceOperand>>(NumTraces, TraceOperand.Trace5));
            Add("TraceMathOp2", Array<EnumParameterArray<TraceOperand>>(NumTraces, TraceOperand.Trace6));
            ((BooleanParameterArray)_dictionary["Trace Update"])[0].DefaultValue = true;
            ((BooleanParameterArray)_dictionary["TraceBeenActive"])[0].DefaultValue = true;
            Int("DirtyInactiveTrace", 0, 0, int.MaxValue);
            Bool("DirtyMarker", false);

            // Markers and peak search
            Add("MarkerMode", Array<EnumParameterArray<MarkerMode>>(NumMarkers, MarkerMode.Off));
            Add("MarkerFunction", Array<EnumParameterArray<BandFunctionMode>>(NumMarkers, BandFunctionMode.Off));
            Add("MarkerXReadOut", Array<EnumParameterArray<MarkerReadOutType>>(NumMarkers, MarkerReadOutType.Frequency));
            IntParameterArray markerRef = Array<IntParameterArray>(NumMarkers, null);
            for (int i = 0; i < NumMarkers; i++)
            {
                markerRef[i].MinValue = 1;
                markerRef[i].MaxValue = NumMarkers;
                markerRef[i].DefaultValue = (i + 1) % NumMarkers + 1;
            }
            Add("MarkerRef", markerRef);
            Add("MarkerTraceNum", Array<IntParameterArray>(NumMarkers, 1));
            Add("MarkerTraceAuto", Array<BooleanParameterArray>(NumMarkers, true));
            Add("MarkerX", Array<TimeFreqParameterArray>(NumMarkers, 0.0));
            Add("MarkerXBase", Array<DoubleParameterArray<DoubleParameter>>(NumMarkers, 0.0));
            Add("MarkerXPoint", Array<DoubleParameterArray<DoubleParameter>>(NumMarkers, 0.0));
            Add("MarkerXPointBase", Array<DoubleParameterArray<DoubleParameter>>(NumMarkers, 0.0));
            Add("MarkerY", Array<MarkerYParameterArray>(NumMarkers, 0.0));
            Add("MarkerYBase", Array<DoubleParameterArray<DoubleParameter>>(NumMarkers, 0.0));
            Add("MarkerCountState", Array<BooleanParameterArray>(NumMarkers, false));
            Add("MarkerCountResults", Array<FrequencyParameterArray>(NumMarkers, 0.0));
            Add("MarkerCountResolution", Array<FrequencyParameterArray>(NumMarkers, 1.0));
            Int("SelectedMarker", 1, 1, NumMarkers);
            Bool("SignalTrackState", false);
            Num<RelativeAmplitudeParameter>("NdBValue", -3, -140, -0.01);
            Num<TimeFreqParameter>("NdBResult", 0, double.MinValue, double.MaxValue);
            Bool("NdBState", false);
            Num<RelativeAmplitudeParameter>("PeakExcursion", 6, 0, 100);
            Bool("PeakExcursionOn", true);
            Num<AmplitudeParameter>("PeakThreshold", -90, -170, 30);
            Bool("PeakThresholdOn", false);
            Bool("PeakThreshLineState", false);
            Add("PeakSearchCriteria", new PeakCriteriaEnumParam(), PeakCriteriaType.Absolute);

            // Limits and amplitude corrections
            Add("LimitDisplay", Array<BooleanParameterArray>(NumTraces, false));
            Add("LimitRelToCF", Array<BooleanParameterArray>(NumTraces, false));
            Add("LimitRelToRL", Array<BooleanParameterArray>(NumTraces, false));
            Add("LimitTrace", Array<IntParameterArray>(NumTraces, 1));
            Add("LimitX", Array<ListParameterArray>(NumTraces, null));
            Add("LimitUpper", Array<ListParameterArray>(NumTraces, null));
            Add("LimitLower", Array<ListParameterArray>(NumTraces, null));
            Add("AmpcorState", Array<BooleanParameterArray>(NumTraces, false));
            Add("AmpcorX", Array<ListParameterArray>(NumTraces, null));
            Add("AmpcorY", Array<ListParameterArray>(NumTraces, null));

            // Trigger and gate
            Add("TriggerSource", new TriggerSourceSetParameter(), TriggerSource.Free);
            foreach (string key in new[] { "Trigger Delay", "Video Trigger Delay", "Line Trigger Delay", "RFBurst Trigger Delay",
                "External1 Trigger Delay", "External2 Trigger Delay", "Periodic Timer Trigger Delay", "BBIQ Mag Trigger Delay",
                "BBIQ I Trigger Delay", "BBIQ Q Trigger Delay", "BBIQ I Input Trigger Delay", "BBIQ Q Input Trigger Delay",
                "BBIQ Aux Mag Trigger Delay" })
                Num<TimeParameter>(key, 1e-6, -150e-3, 500);
            Bool("Trigger Delay State", false);
            Num<TimeParameter>("Trigger Offset", 0, -500, 500);
            Bool("Trigger Offset State", false);
            Bool("Trigger Offset Forced", false);
            Num<AmplitudeParameter>("Video Trigger Level", -25, -170, 30);
            Bool("GateState", false);
            Num<TimeParameter>("GateDelay", 1e-6, 0, 100);
            Num<TimeParameter>("GateLength", 1e-6, 0, 5);
            Add("GateLengthDisableReason", new StringParameter());
            Enum("GateMethod", GateMethod.Filter);
            Enum("GateControl", GateControl.Lo);
            Add("GateSource", new TriggerSourceSetParameter(), TriggerSource.External1);
            Enum("VideoGateMethod", VideoGateMethod.DelayAndLength);
            Bool("VideoGateMethodAuto", true);

            // Input
            Global("Input Coupling", InputCoupling.AC);
            Enum("Input Port", SignalInput.RF);
            Enum("Input Aref", RFCalibrator.Internal);
            Global("Microwave Path Control", MicrowavePath.Standard);
            Global("Analog Out", AnalogOutMode.SALegacyDefault);
            Enum("Auto Align Type", AutoAlignType.On);
            Enum("LegacyModel", LegacyEmulationMode.HP8566B);
        }

        /// <summary>
        /// The host rules, each over its parameter; a rule whose parameter this measurement does
        /// not have is left out. Where both namespaces name a rule, the GPSA one is used.
        /// </summary>
        void CreateRules()
        {
            HashSet<string> names = new HashSet<string>();
            foreach (string ns in new[] { "Agilent.SA.GPSA.Deps", "Agilent.SA.Measurements" })
            {
                foreach (Type t in typeof(GPSAMeasurement).Assembly.GetTypes().Where(t => t.Namespace == ns && typeof(DependencyInfo).IsAssignableFrom(t) && !t.IsAbstract).OrderBy(t => t.Name))
                {
                    System.Reflection.ConstructorInfo ctor = t.GetConstructor(new[] { typeof(IDataDictionary) });
                    if (ctor == null || names.Contains(t.Name))
                        continue;
                    DependencyInfo rule = (DependencyInfo)ctor.Invoke(new object[] { _dictionary });
                    DataObjDepInfo single = rule as DataObjDepInfo;
                    ParameterArrayDepInfo array = rule as ParameterArrayDepInfo;
                    if ((single != null && single.ExternalObject == null) || (array != null && array.ExternalObject == null))
                        continue;
                    names.Add(t.Name);
                    DependencyResolver.Add(rule);
                }
            }
        }
    }
}
