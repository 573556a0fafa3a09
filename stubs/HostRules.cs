// Stand-in for the instrument host framework: the dependency rules of its swept measurement.
// Each watches its parameter under the name the resolver knows it by; they do no coupling of their
// own, except the frequency, detector, sweep time, bandwidth, attenuation, reference level offset
// and trigger delay rules that the jobs rest on.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Agilent.SA.InstInterfaces;
using Agilent.SA.Types;
using Common.DR;
using Keysight.SA.Data;

namespace Agilent.SA.GPSA.Deps
{
    /// <summary>
    /// A host rule over one parameter of the measurement dictionary.
    /// </summary>
    public class HostDepInfo : DataObjDepInfo
    {
        public HostDepInfo(IDataDictionary info, string key, params Type[] superiors)
            : base(key == null ? null : info[key], info, superiors)
        {
        }
    }

    /// <summary>
    /// A host rule over one parameter array of the measurement dictionary.
    /// </summary>
    public class HostArrayDepInfo : ParameterArrayDepInfo
    {
        public HostArrayDepInfo(IDataDictionary info, string key, params Type[] superiors)
            : base(key == null ? null : info[key] as IParameterArray, info, superiors)
        {
        }
    }

    public class AdcDitherOnDepInfo : HostDepInfo { public AdcDitherOnDepInfo(IDataDictionary info) : base(info, null) { } }
    public class AutoTriggerTimeDepInfo : HostDepInfo { public AutoTriggerTimeDepInfo(IDataDictionary info) : base(info, null) { } }
    public class AutoTriggerTimeStateDepInfo : HostDepInfo { public AutoTriggerTimeStateDepInfo(IDataDictionary info) : base(info, null) { } }
    public class BandlockDepInfo : HostDepInfo { public BandlockDepInfo(IDataDictionary info) : base(info, null) { } }
    public class CFStepAutoDepInfo : HostDepInfo { public CFStepAutoDepInfo(IDataDictionary info) : base(info, "Center Frequency Step State") { } }
    public class ChannelBWDepInfo : HostDepInfo { public ChannelBWDepInfo(IDataDictionary info) : base(info, null) { } }
    public class CommonPreselectorAdjustDepInfo : HostDepInfo { public CommonPreselectorAdjustDepInfo(IDataDictionary info) : base(info, null) { } }
    public class CommonPreselectorDepInfo : HostDepInfo { public CommonPreselectorDepInfo(IDataDictionary info) : base(info, null) { } }
    public class DeemphasisDepInfo : HostDepInfo { public DeemphasisDepInfo(IDataDictionary info) : base(info, null) { } }
    public class DemodTimeDepInfo : HostDepInfo { public DemodTimeDepInfo(IDataDictionary info) : base(info, null) { } }
    public class DemodTypeDepInfo : HostDepInfo { public DemodTypeDepInfo(IDataDictionary info) : base(info, null) { } }
    public class ElecAttenDepInfo : HostDepInfo { public ElecAttenDepInfo(IDataDictionary info) : base(info, null) { } }
    public class ElecAttenOnDepInfo : HostDepInfo { public ElecAttenOnDepInfo(IDataDictionary info) : base(info, "Electrical Atten State") { } }
    public class ExtFreqRefDepInfo : HostDepInfo { public ExtFreqRefDepInfo(IDataDictionary info) : base(info, null) { } }
    public class ExtGainPreampDepInfo : HostDepInfo { public ExtGainPreampDepInfo(IDataDictionary info) : base(info, null) { } }
    public class FftIFGainDepInfo : HostDepInfo { public FftIFGainDepInfo(IDataDictionary info) : base(info, null) { } }
    public class FftPerSpanDepInfo : HostDepInfo { public FftPerSpanDepInfo(IDataDictionary info) : base(info, null) { } }
    public class ForceSimulateDepInfo : HostDepInfo { public ForceSimulateDepInfo(IDataDictionary info) : base(info, "ForceSimulation") { } }
    public class GateLevelDepInfo : HostDepInfo { public GateLevelDepInfo(IDataDictionary info) : base(info, null) { } }
    public class GateMethodDepInfo : HostDepInfo { public GateMethodDepInfo(IDataDictionary info) : base(info, "GateMethod") { } }
    public class GatePolarityDepInfo : HostDepInfo { public GatePolarityDepInfo(IDataDictionary info) : base(info, null) { } }
    public class GateSourceDepInfo : HostDepInfo { public GateSourceDepInfo(IDataDictionary info) : base(info, "GateSource") { } }
    public class GateStateDepInfo : HostDepInfo { public GateStateDepInfo(IDataDictionary info) : base(info, "GateState") { } }
    public class GateViewDepInfo : HostDepInfo { public GateViewDepInfo(IDataDictionary info) : base(info, null) { } }
    public class GateViewSweepTimeDepInfo : HostDepInfo { public GateViewSweepTimeDepInfo(IDataDictionary info) : base(info, null) { } }
    public class InpCouplingDepInfo : HostDepInfo { public InpCouplingDepInfo(IDataDictionary info) : base(info, "Input Coupling") { } }
    public class InputArefDepInfo : HostDepInfo { public InputArefDepInfo(IDataDictionary info) : base(info, "Input Aref") { } }
    public class LoBandlockDepInfo : HostDepInfo { public LoBandlockDepInfo(IDataDictionary info) : base(info, null) { } }
    public class MaxMixerLevelDepInfo : HostDepInfo { public MaxMixerLevelDepInfo(IDataDictionary info) : base(info, "Max Mixer Level") { } }
    public class MechAttenAutoDepInfo : HostDepInfo { public MechAttenAutoDepInfo(IDataDictionary info) : base(info, "Mechanical Atten Auto") { } }
    public class MechAttenOffsetDepInfo : HostDepInfo { public MechAttenOffsetDepInfo(IDataDictionary info) : base(info, null) { } }
    public class MicrowavePathControlDepInfo : HostDepInfo { public MicrowavePathControlDepInfo(IDataDictionary info) : base(info, "Microwave Path Control") { } }
    public class NoiseCorrectionDepInfo : HostDepInfo { public NoiseCorrectionDepInfo(IDataDictionary info) : base(info, "NoiseCorrections") { } }
    public class ParkLOFrequencyDepInfo : HostDepInfo { public ParkLOFrequencyDepInfo(IDataDictionary info) : base(info, null) { } }
    public class ParkLOModeDepInfo : HostDepInfo { public ParkLOModeDepInfo(IDataDictionary info) : base(info, null) { } }
    public class ParkYTFDepInfo : HostDepInfo { public ParkYTFDepInfo(IDataDictionary info) : base(info, null) { } }
    public class PreampModeDepInfo : HostDepInfo { public PreampModeDepInfo(IDataDictionary info) : base(info, null) { } }
    public class PresetEventDepInfo : HostDepInfo { public PresetEventDepInfo(IDataDictionary info) : base(info, "Presetting") { } }
    public class RbwFilterBWDepInfo : HostDepInfo { public RbwFilterBWDepInfo(IDataDictionary info) : base(info, "Resolution Bandwidth Filter Bandwidth") { } }
    public class RbwModeDepInfo : HostDepInfo { public RbwModeDepInfo(IDataDictionary info) : base(info, "RbwMode") { } }
    public class RbwShapeDepInfo : HostDepInfo { public RbwShapeDepInfo(IDataDictionary info) : base(info, "Resolution Bandwidth Shape") { } }
    public class RbwXDepInfo : HostDepInfo { public RbwXDepInfo(IDataDictionary info) : base(info, null) { } }
    public class RefLevelDepInfo : HostDepInfo { public RefLevelDepInfo(IDataDictionary info) : base(info, "YRefValue") { } }
    public class RefOscDepInfo : HostDepInfo { public RefOscDepInfo(IDataDictionary info) : base(info, null) { } }
    public class ScalePerDivDepInfo : HostDepInfo { public ScalePerDivDepInfo(IDataDictionary info) : base(info, "YScalePerDiv") { } }
    public class SignalInputDepInfo : HostDepInfo { public SignalInputDepInfo(IDataDictionary info) : base(info, "Input Port") { } }
    public class SimulationDataDepInfo : HostDepInfo { public SimulationDataDepInfo(IDataDictionary info) : base(info, "SimulationData") { } }
    public class SweepPointsDepInfo : HostDepInfo { public SweepPointsDepInfo(IDataDictionary info) : base(info, "Sweep Points") { } }
    public class SweepTimeAutoDepInfo : HostDepInfo { public SweepTimeAutoDepInfo(IDataDictionary info) : base(info, "Sweep Time Auto") { } }
    public class SweepTimeAutoRuleDepInfo : HostDepInfo { public SweepTimeAutoRuleDepInfo(IDataDictionary info) : base(info, null) { } }
    public class SweepTimeFftDepInfo : HostDepInfo { public SweepTimeFftDepInfo(IDataDictionary info) : base(info, null) { } }
    public class SweepTypeHWDepInfo : HostDepInfo { public SweepTypeHWDepInfo(IDataDictionary info) : base(info, "Sweep Type") { } }
    public class SweptIFGainDepInfo : HostDepInfo { public SweptIFGainDepInfo(IDataDictionary info) : base(info, "Swept IF Gain") { } }
    public class TriggerRestartDepInfo : HostDepInfo { public TriggerRestartDepInfo(IDataDictionary info) : base(info, null) { } }
    public class VbwModeDepInfo : HostDepInfo { public VbwModeDepInfo(IDataDictionary info) : base(info, "VbwMode") { } }
    public class VbwRbwRatioDepInfo : HostDepInfo { public VbwRbwRatioDepInfo(IDataDictionary info) : base(info, "Video Bandwidth Resolution Bandwidth Ratio") { } }
    public class SpanRbwRatioDepInfo : HostDepInfo { public SpanRbwRatioDepInfo(IDataDictionary info) : base(info, "Span Rbw Ratio") { } }
    public class ZeroSpanDepInfo : HostDepInfo { public ZeroSpanDepInfo(IDataDictionary info) : base(info, "ZeroSpanBoolean") { } }
    public class AverageStateDepInfo : HostDepInfo { public AverageStateDepInfo(IDataDictionary info) : base(info, "Average State") { } }
    public class PeakThresholdDepInfo : HostDepInfo { public PeakThresholdDepInfo(IDataDictionary info) : base(info, "PeakThreshold") { } }
    public class TraceNormalizeDepInfo : HostDepInfo { public TraceNormalizeDepInfo(IDataDictionary info) : base(info, "NormalizeState") { } }
    public class GateLengthDepInfo : HostDepInfo { public GateLengthDepInfo(IDataDictionary info) : base(info, "GateLength") { } }
    public class StartDepInfo : HostDepInfo { public StartDepInfo(IDataDictionary info) : base(info, "Start Frequency") { } }
    public class StopDepInfo : HostDepInfo { public StopDepInfo(IDataDictionary info) : base(info, "Stop Frequency") { } }
    public class CFStepDepInfo : HostDepInfo { public CFStepDepInfo(IDataDictionary info) : base(info, "Center Frequency Step") { } }
    public class SweepDepInfo : HostDepInfo { public SweepDepInfo(IDataDictionary info) : base(info, "Restart") { } }
    public class FreqMaxMinDepInfo : HostDepInfo { public FreqMaxMinDepInfo(IDataDictionary info) : base(info, "ZeroSpanBoolean") { } }
    public class MarkerModeDepInfo : HostArrayDepInfo { public MarkerModeDepInfo(IDataDictionary info) : base(info, "MarkerMode") { } }
    public class MarkerStateDepInfo : HostArrayDepInfo { public MarkerStateDepInfo(IDataDictionary info) : base(info, null) { } }
    public class MarkerTraceAutoDepInfo : HostArrayDepInfo { public MarkerTraceAutoDepInfo(IDataDictionary info) : base(info, "MarkerTraceAuto") { } }
    public class MarkerTraceDepInfo : HostArrayDepInfo { public MarkerTraceDepInfo(IDataDictionary info) : base(info, "MarkerTraceNum") { } }
    public class TraceDisplayDepInfo : HostArrayDepInfo { public TraceDisplayDepInfo(IDataDictionary info) : base(info, "Trace Display") { } }
    public class TraceTypeDepInfo : HostArrayDepInfo { public TraceTypeDepInfo(IDataDictionary info) : base(info, "Trace Type") { } }
    public class TraceUpdateDepInfo : HostArrayDepInfo { public TraceUpdateDepInfo(IDataDictionary info) : base(info, "Trace Update") { } }
    public class TraceMathTypeDepInfo : HostArrayDepInfo { public TraceMathTypeDepInfo(IDataDictionary info) : base(info, "TraceMathType") { } }
    public class RelToRLDepInfo : HostArrayDepInfo { public RelToRLDepInfo(IDataDictionary info) : base(info, "LimitRelToRL") { } }
    public class RelToCFDepInfo : HostArrayDepInfo { public RelToCFDepInfo(IDataDictionary info) : base(info, "LimitRelToCF") { } }

    /// <summary>
    /// A frequency rule: the displayed (UI) frequencies are the hardware ones plus the offset.
    /// </summary>
    public class FrequencyDepInfo : HostDepInfo
    {
        public FrequencyDepInfo(IDataDictionary info, string key, params Type[] superiors) : base(info, key, superiors) { }

        protected IFrequencyParameter F(string key)
        {
            return (IFrequencyParameter)_data[key];
        }

        protected double Offset { get { return F("Frequency Offset").Value; } }

        /// <summary>
        /// Start and stop around the center, at the present span (zero span when it is 0); a span
        /// that would reach past the start or stop range is narrowed to fit, or, where the span
        /// is kept, the center is moved so that it fits.
        /// </summary>
        protected void StartStopFromCenter(bool keepSpan = false)
        {
            double cf = F("Center Frequency").Value, span = F("Span").Value;
            double low = F("Start Frequency").MinValue + span / 2, high = F("Stop Frequency").MaxValue - span / 2;
            if (keepSpan && low <= high && (cf < low || cf > high))
                F("Center Frequency").Value = cf = Math.Min(Math.Max(cf, low), high);
            double fit = Math.Max(0, 2 * Math.Min(cf - F("Start Frequency").MinValue, F("Stop Frequency").MaxValue - cf));
            if (span > fit)
                F("Span").Value = span = fit;
            ((IBooleanParameter)_data["ZeroSpanBoolean"]).Value = span == 0;
            F("Start Frequency").Value = cf - span / 2;
            F("Stop Frequency").Value = cf + span / 2;
        }
    }

    /// <summary>A center frequency entered on the display sets the hardware center.</summary>
    public class CFUIDepInfo : FrequencyDepInfo
    {
        public CFUIDepInfo(IDataDictionary info) : base(info, "Center Frequency UI") { }

        public override void FirstChange()
        {
            F("Center Frequency").Value = F("Center Frequency UI").Value - Offset;
        }
    }

    /// <summary>A new center moves start and stop with it.</summary>
    public class CenterFreqDepInfo : FrequencyDepInfo
    {
        public CenterFreqDepInfo(IDataDictionary info) : base(info, "Center Frequency", typeof(CFUIDepInfo)) { }

        public override void FirstChange()
        {
            StartStopFromCenter();
        }

        public override void Adjust()
        {
            StartStopFromCenter();
        }
    }

    /// <summary>A new span sets start and stop around the center, which moves where the span would not fit.</summary>
    public class SpanDepInfo : FrequencyDepInfo
    {
        public SpanDepInfo(IDataDictionary info) : base(info, "Span") { }

        public override void FirstChange()
        {
            StartStopFromCenter(true);
        }
    }

    /// <summary>A start frequency entered on the display sets the hardware start.</summary>
    public class StartUIDepInfo : FrequencyDepInfo
    {
        public StartUIDepInfo(IDataDictionary info) : base(info, "Start Frequency UI") { }

        public override void FirstChange()
        {
            F("Start Frequency").Value = F("Start Frequency UI").Value - Offset;
        }
    }

    /// <summary>A stop frequency entered on the display sets the hardware stop.</summary>
    public class StopUIDepInfo : FrequencyDepInfo
    {
        public StopUIDepInfo(IDataDictionary info) : base(info, "Stop Frequency UI") { }

        public override void FirstChange()
        {
            F("Stop Frequency").Value = F("Stop Frequency UI").Value - Offset;
        }
    }

    /// <summary>
    /// A bandwidth that couples to another value while its auto mode is on: the value divided
    /// (RBW from span) or multiplied (VBW from RBW) by a ratio, put on the parameter's entry
    /// quantizer. A bandwidth written outside a pass is a user's entry and turns its auto off.
    /// </summary>
    public class CoupledBandwidthDepInfo : HostDepInfo
    {
        readonly string _mode, _source, _ratio;
        readonly bool _divide;

        public CoupledBandwidthDepInfo(IDataDictionary info, string key, string mode, string source, string ratio, bool divide, params Type[] superiors)
            : base(info, key, superiors)
        {
            _mode = mode;
            _source = source;
            _ratio = ratio;
            _divide = divide;
        }

        public override void FirstChange()
        {
            ((IBooleanParameter)_data[_mode]).Value = false;
        }

        public override void Adjust()
        {
            IDoubleParameter bw = (IDoubleParameter)_externalObj;
            double source = ((IDoubleParameter)_data[_source]).Value, ratio = ((IDoubleParameter)_data[_ratio]).Value;
            if (((IBooleanParameter)_data[_mode]).Value && source > 0 && ratio > 0)
            {
                double value = _divide ? source / ratio : source * ratio;
                bw.Value = bw.EntryQuantizer != null ? bw.EntryQuantizer.AdjustValue(value) : value;
            }
            // Once more after the rules that follow, which may set the ratio from the same change.
            Visited = false;
        }
    }

    /// <summary>A new reference level offset moves the displayed reference level by the change.</summary>
    public class RefLevelOffsetDepInfo : HostDepInfo
    {
        public RefLevelOffsetDepInfo(IDataDictionary info) : base(info, "ReferenceLevelOffset") { }

        public override void FirstChange()
        {
            IDoubleParameter offset = (IDoubleParameter)_externalObj;
            ((IDoubleParameter)_data["YRefValue"]).Value += offset.Value - Convert.ToDouble(offset.PreviousValue);
        }
    }

    /// <summary>
    /// With auto on, the attenuation keeps the input level at the reference level within the
    /// mixer's range: reference level less its offset and the max mixer level, rounded up to a
    /// step. An attenuation written outside a pass turns auto off.
    /// </summary>
    public class MechAttenDepInfo : HostDepInfo
    {
        public MechAttenDepInfo(IDataDictionary info)
            : base(info, "Mechanical Atten", typeof(RefLevelDepInfo), typeof(RefLevelOffsetDepInfo), typeof(MaxMixerLevelDepInfo), typeof(MechAttenAutoDepInfo)) { }

        double Value(string key) { return ((IDoubleParameter)_data[key]).Value; }

        public override void FirstChange()
        {
            ((IBooleanParameter)_data["Mechanical Atten Auto"]).Value = false;
        }

        public override void Adjust()
        {
            if (!((IBooleanParameter)_data["Mechanical Atten Auto"]).Value)
                return;
            double step = Value("Mechanical Atten Step Size");
            ((IDoubleParameter)_externalObj).Value = Math.Ceiling((Value("YRefValue") - Value("ReferenceLevelOffset") - Value("Max Mixer Level")) / step - 1e-9) * step;
        }
    }

    public class RbwDepInfo : CoupledBandwidthDepInfo
    {
        public RbwDepInfo(IDataDictionary info)
            : base(info, "Resolution Band Width", "RbwMode", "Span", "Span Rbw Ratio", true, typeof(SpanDepInfo), typeof(RbwModeDepInfo), typeof(SpanRbwRatioDepInfo)) { }
    }

    public class VbwDepInfo : CoupledBandwidthDepInfo
    {
        public VbwDepInfo(IDataDictionary info)
            : base(info, "Video Bandwidth", "VbwMode", "Resolution Band Width", "Video Bandwidth Resolution Bandwidth Ratio", false, typeof(RbwDepInfo), typeof(VbwModeDepInfo), typeof(VbwRbwRatioDepInfo)) { }
    }

    /// <summary>
    /// A marker rule whose array the subclass names.
    /// </summary>
    public class SelectMarkerBaseDepInfo : ParameterArrayDepInfo
    {
        public SelectMarkerBaseDepInfo(IParameterArray array, IDataDictionary info, Type[] superiors)
            : base(array, info, superiors)
        {
        }
    }

    /// <summary>
    /// With Sweep Time Auto on, the sweep time follows span, RBW and VBW:
    /// 2.5 * span / (RBW * min(RBW, VBW)), at least 1 ms; in zero span it is left alone.
    /// </summary>
    public class SweepTimeDepInfo : DataObjDepInfo
    {
        static readonly Type[] m_sups = { typeof(SpanDepInfo), typeof(RbwDepInfo), typeof(VbwDepInfo), typeof(SweepTimeAutoDepInfo), typeof(SweepPointsDepInfo) };

        public SweepTimeDepInfo(IDataDictionary info) : this(info, m_sups) { }

        public SweepTimeDepInfo(IDataDictionary info, Type[] superiors) : base(info["Sweep Time"], info, superiors)
        {
        }

        /// <summary>A sweep time written outside a pass is a user's entry and turns auto off.</summary>
        public override void FirstChange()
        {
            ((IBooleanParameter)_data["Sweep Time Auto"]).Value = false;
        }

        public override void Adjust()
        {
            base.Adjust();
            IBooleanParameter auto = _data["Sweep Time Auto"] as IBooleanParameter;
            IDoubleParameter span = _data["Span"] as IDoubleParameter;
            IDoubleParameter rbw = _data["Resolution Band Width"] as IDoubleParameter;
            IDoubleParameter vbw = _data["Video Bandwidth"] as IDoubleParameter;
            if (auto == null || !auto.Value || span == null || span.Value <= 0 || rbw == null || vbw == null)
                return;
            double bw = Math.Min(rbw.Value, vbw.Value);
            ((IDoubleParameter)_externalObj).Value = Math.Max(1e-3, 2.5 * span.Value / (rbw.Value * bw));
        }
    }

    /// <summary>
    /// Detector per trace. A trace whose detector is auto takes the detector its trace type
    /// calls for: max hold peak, min hold negative peak, average the average detector, and
    /// otherwise normal. A change set keeps these writes from counting as user edits.
    /// </summary>
    public class DetectorDepInfo : ParameterArrayDepInfo
    {
        protected bool _constraining;
        protected IEnumParameterArray _det;
        protected IBooleanParameterArray _auto;
        protected IEnumParameterArray _traceMath;
        readonly IEnumParameterArray _traceType;

        public DetectorDepInfo(IDataDictionary info) : base(info["Detector"] as IParameterArray, info, new[] { typeof(TraceTypeDepInfo) })
        {
            _det = info["Detector"] as IEnumParameterArray;
            _auto = info["Detector Auto"] as IBooleanParameterArray;
            _traceMath = info["TraceMathType"] as IEnumParameterArray;
            _traceType = info["Trace Type"] as IEnumParameterArray;
        }

        protected void StartDetChangeSet()
        {
            _constraining = true;
        }

        protected void ApplyDetChangeSet(bool apply)
        {
            _constraining = false;
        }

        protected void PeakPitAdjust()
        {
            for (int i = 0; i < _det.Size && i < _auto.Size; i++)
            {
                if (!_auto[i].Value)
                    continue;
                TraceType type = (TraceType)_traceType[i].Value;
                _det[i].Value = type == TraceType.MaxHold ? Detector.Peak
                    : type == TraceType.MinHold ? Detector.NegPeak
                    : type == TraceType.Average ? Detector.Average
                    : Detector.Normal;
            }
        }

        public override void Adjust()
        {
            base.Adjust();
            StartDetChangeSet();
            PeakPitAdjust();
            ApplyDetChangeSet(true);
        }
    }
}

namespace Agilent.SA.Measurements
{
    using Agilent.SA.GPSA.Deps;

    public class BbiqAuxMagTriggerDelayDepInfo : HostDepInfo { public BbiqAuxMagTriggerDelayDepInfo(IDataDictionary info) : base(info, "BBIQ Aux Mag Trigger Delay") { } }
    public class BbiqIDemodTriggerDelayDepInfo : HostDepInfo { public BbiqIDemodTriggerDelayDepInfo(IDataDictionary info) : base(info, "BBIQ I Trigger Delay") { } }
    public class BbiqIInputTriggerDelayDepInfo : HostDepInfo { public BbiqIInputTriggerDelayDepInfo(IDataDictionary info) : base(info, "BBIQ I Input Trigger Delay") { } }
    public class BbiqMagTriggerDelayDepInfo : HostDepInfo { public BbiqMagTriggerDelayDepInfo(IDataDictionary info) : base(info, "BBIQ Mag Trigger Delay") { } }
    public class BbiqQDemodTriggerDelayDepInfo : HostDepInfo { public BbiqQDemodTriggerDelayDepInfo(IDataDictionary info) : base(info, "BBIQ Q Trigger Delay") { } }
    public class BbiqQInputTriggerDelayDepInfo : HostDepInfo { public BbiqQInputTriggerDelayDepInfo(IDataDictionary info) : base(info, "BBIQ Q Input Trigger Delay") { } }
    public class External1TriggerDelayDepInfo : HostDepInfo { public External1TriggerDelayDepInfo(IDataDictionary info) : base(info, "External1 Trigger Delay") { } }
    public class External2TriggerDelayDepInfo : HostDepInfo { public External2TriggerDelayDepInfo(IDataDictionary info) : base(info, "External2 Trigger Delay") { } }
    public class GateControlDepInfo : HostDepInfo { public GateControlDepInfo(IDataDictionary info) : base(info, "GateControl") { } }
    public class GateDelayDepInfo : HostDepInfo { public GateDelayDepInfo(IDataDictionary info) : base(info, "GateDelay") { } }
    public class GateMinFastDepInfo : HostDepInfo { public GateMinFastDepInfo(IDataDictionary info) : base(info, null) { } }
    public class LineTriggerDelayDepInfo : HostDepInfo { public LineTriggerDelayDepInfo(IDataDictionary info) : base(info, "Line Trigger Delay") { } }
    public class PeriodicTriggerDelayDepInfo : HostDepInfo { public PeriodicTriggerDelayDepInfo(IDataDictionary info) : base(info, "Periodic Timer Trigger Delay") { } }
    public class RbwDepInfo : HostDepInfo { public RbwDepInfo(IDataDictionary info) : base(info, "Resolution Band Width") { } }
    public class RfBurstTriggerDelayDepInfo : HostDepInfo { public RfBurstTriggerDelayDepInfo(IDataDictionary info) : base(info, "RFBurst Trigger Delay") { } }
    public class SpanDepInfo : HostDepInfo { public SpanDepInfo(IDataDictionary info) : base(info, "Span") { } }
    public class TriggerSourceDepInfo : HostDepInfo { public TriggerSourceDepInfo(IDataDictionary info) : base(info, "TriggerSource") { } }
    public class VideoTriggerDelayDepInfo : HostDepInfo { public VideoTriggerDelayDepInfo(IDataDictionary info) : base(info, "Video Trigger Delay") { } }

    /// <summary>
    /// The trigger delay of the selected source.
    /// </summary>
    public class TriggerDelayDepInfo : HostDepInfo
    {
        public TriggerDelayDepInfo(IDataDictionary info) : base(info, "Trigger Delay", typeof(TriggerSourceDepInfo)) { }

        /// <summary>
        /// The stand-in's sweeps have no pre-trigger: a negative delay is set to zero.
        /// </summary>
        public static void CheckNegDelay(IDataDictionary data, IDataObject delay)
        {
            IDoubleParameter d = delay as IDoubleParameter;
            if (d != null && d.Value < 0)
                d.Value = 0;
        }
    }
}

namespace Agilent.SA.GPSA.Rules
{
    public static class DetectorRule
    {
        /// <summary>Whether the detector is one of the EMI detectors.</summary>
        public static bool IsEmi(Detector detector)
        {
            return detector == Detector.QPeak || detector == Detector.EmiPeak || detector == Detector.RMSAverage
                || detector == Detector.CispresDet || detector == Detector.MilPeak;
        }
    }
}

namespace Agilent.SA.GPSA.Rules.K2600.T1
{
    /// <summary>
    /// Routes one target parameter to one of several sources, chosen by the selector's value.
    /// </summary>
    public class MuxDep
    {
        readonly IDataObject _target;
        readonly IDataObject _selector;
        readonly List<KeyValuePair<Enum, IDataObject>> _sources = new List<KeyValuePair<Enum, IDataObject>>();

        public MuxDep(IDataObject target, IDataObject selector)
        {
            _target = target;
            _selector = selector;
        }

        public void Add(Enum selectorValue, IDataObject source)
        {
            _sources.Add(new KeyValuePair<Enum, IDataObject>(selectorValue, source));
        }

        /// <summary>Writes the value into every source.</summary>
        public void SetAllValues(object value)
        {
            foreach (IDataObject source in _sources.Select(s => s.Value).Distinct())
                if (!ReferenceEquals(source, _target))
                    source.Value = value;
        }

        /// <summary>
        /// After the selector or a source changed: the target takes the selected source's value.
        /// </summary>
        public void HandleChange(DataObjDepInfo changed)
        {
            if (changed == null || _selector == null)
                return;
            IDataObject selected = _sources.Where(s => s.Key.Equals(_selector.Value)).Select(s => s.Value).FirstOrDefault();
            if (selected == null || ReferenceEquals(selected, _target))
                return;
            if (ReferenceEquals(changed.ExternalObject, _selector) || ReferenceEquals(changed.ExternalObject, selected))
                _target.Value = selected.Value;
        }
    }
}
