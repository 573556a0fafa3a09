// Stand-in for the instrument host framework: the enumerations of its types, engine and measurement that the project uses.
namespace Agilent.SA.AppCommon
{
    public enum ActiveFunctionStyle
    {
        OnOffActiveFunction,
    }

    public enum BranchStyle
    {
        Branch,
        Large9,
    }

    public enum GreenButtonStyle
    {
        Small11,
    }

    public enum ImmediateActionStyle
    {
        Standard,
    }

    public enum OneOfNBranchStyle
    {
        Branch,
        Large9,
        OptionMenuBranch,
    }

    public enum RotaryStyle
    {
        Large9,
        OnOffSwitch,
    }

    /// <summary>Flags: a key may be Default | Selected.</summary>
    [System.Flags]
    public enum SoftKeyStates
    {
        Default = 0,
        Selected = 1,
        ActiveSelection = 2,
        Inactive = 4,
    }
}

namespace Agilent.SA.Application
{
    public enum InstrumentStyle
    {
        Parallel,
    }
}

namespace Agilent.SA.Application.ResourceCatalog.files.Common
{
    public enum CommonResources
    {
        SDKModeDefaults,
        SDKNoModeDefaults,
        Fft_Gate_Limit_Is_Disabled,
        Level_Gate_Control_Is_Disabled,
    }
}

namespace Agilent.SA.GPSA
{
    /// <summary>
    /// The emulated legacy model. Every model value prints its HP name, from which the model
    /// number is read at characters 2 to 5; the other names of a model are aliases of it.
    /// Values rise in declaration order and each alias sits where Mono's Enum.ToString, a binary
    /// search over the declared order, lands on the HP name, so the order must be kept.
    /// </summary>
    public enum LegacyEmulationMode
    {
        NONE = 0,
        Agt8560 = HP8560E,
        HP8560E = 1,
        E8560Series = HP8560E,
        Agt8561 = HP8561E,
        HP8561E = 2,
        E8561Series = HP8561E,
        Agt8562 = HP8562E,
        HP8562E = 3,
        E8562Series = HP8562E,
        Agt8563 = HP8563E,
        HP8563E = 4,
        E8563Series = HP8563E,
        E8564Series = HP8564E,
        HP8564E = 5,
        HP8565E = 6,
        E8565Series = HP8565E,
        HP8566A = 7,
        HP8566BMode = HP8566B,
        E8566Series = HP8566B,
        HP8566B = 8,
        HP8568A = 9,
        E8568Series = HP8568B,
        HP8568B = 10,
        E7405AMode = HP8590L,
        E8590L = HP8590L,
        HP8590L = 11,
        E4406AMode = HP8590L,
        HP8591E = 12,
        HP8592L = 13,
        HP8593E = 14,
        HP8594E = 15,
        HP8594L = 16,
        HP8595E = 17,
        E8595 = HP8595E,
        HP8596E = 18,
        E8596 = HP8596E,
        SA = 19,
        CXA = 20,
        E4401 = 21,
        E4402 = 22,
        E4404 = 23,
        E4405 = 24,
        E4407 = 25,
        E4411 = 26,
        E8590A = 27,
        E8590B = 28,
        E8590T = 29,
    }

    /// <summary>
    /// Trace math of the legacy models. The names used by the command handlers and the SCPI
    /// names of the same mode share a value.
    /// </summary>
    public enum LegacyTraceMathMode
    {
        Off = 0,
        Normal = 1,
        NORMal = Normal,
        LINear = AMinusB,
        AMinusB = 2,
        OnMinus = AMinusB,
        Ambient = AMinusB,
        Display = 3,
        DL = Display,
        NORMalize = 4,
    }

    /// <summary>
    /// A legacy trace; the value is the zero-based trace index.
    /// </summary>
    public enum LegacyTraceMapping
    {
        TRA = TraceA,
        MapA = TraceA,
        Primary = TraceA,
        TraceA = 0,
        Trace0 = TraceA,
        TRB = TraceB,
        MapB = TraceB,
        TraceB = 1,
        Secondary = TraceB,
        Trace1 = TraceB,
        TRC = TraceC,
        TraceC = 2,
        MapC = TraceC,
        Tertiary = TraceC,
        Trace2 = TraceC,
    }

    /// <summary>MDS W selects the word format that the binary trace output calls DASE; Word sits where ToString lands.</summary>
    public enum LegacyMdsFormat
    {
        Complex,
        Standard,
        Word = DASE,
        DASE = 2,
        Byte,
        Graph,
        Table,
        LogPower,
        LinearPower,
    }

    public enum AverageType
    {
        Off,
        Rms,
        PowerAverage,
    }

    public enum BandFunctionMode
    {
        None = Off,
        Off = 0,
        Band = 1,
        BandPower = 2,
        Power = 3,
        Delta = 4,
        MinimumHold = 5,
    }

    public enum LimitPassEnum
    {
        Pass,
        Fail,
    }

    public enum MarkerMode
    {
        OFF = Off,
        Off = 0,
        Normal = 1,
        Delta = 2,
        DeltaPair = 3,
        Reference = 4,
        Fixed = 5,
        NoiseDens = 6,
        Continuous = 7,
        Discrete = 8,
    }

    public enum MarkerReadOutType
    {
        Frequency,
        Period,
        Time,
        Inverse_Time,
    }

    public enum PresetType
    {
        ModeSA,
        AppPreset,
        ServicePreset,
    }

    public enum RbwFilterBw
    {
        RBW_NORMAL,
        Rbw3dbFlatTopImplicitGauss,
    }

    public enum RbwShape
    {
        GAUSSIAN,
        Flattop,
    }

    /// <summary>
    /// Trace type; clear/write, average, max hold and min hold are 0 to 3.
    /// </summary>
    public enum TraceType
    {
        Normal = 0,
        Average = 1,
        MaxHold = 2,
        MaxPeakHold = MaxHold,
        MinHold = 3,
        PeakHold = MinHold,
    }

    public enum TraceTypes
    {
        Blank,
    }

    public enum WhichFreq
    {
        Center,
        Start,
        Stop,
    }

    public enum WhichTrace
    {
        Data,
        Memory,
    }
}

namespace Agilent.SA.Markers
{
    public enum MarkerMode
    {
        Off,
    }
}

namespace Agilent.SA.Types
{
    public static class Names
    {
        public const string EmcStandard = "EmcStandard";
    }

    public enum AcquisitionTech
    {
        SA,
        RTSpect,
    }

    public enum AnalogOutMode
    {
        Linear,
        SALegacyDefault,
    }

    public enum AutoAlignType
    {
        Off,
        On,
    }

    public enum Detector
    {
        Normal = 0,
        Average = 1,
        Peak = Positive,
        PosPeak = Positive,
        PosPk = Positive,
        Positive = 2,
        PositivePeakDetector = Positive,
        MaximumPeakDetector = Positive,
        Sample = 3,
        SampleDetector = Sample,
        SmplNorm = Sample,
        Negative = 4,
        NegPeak = Negative,
        QP = QPeak,
        QPeak = 5,
        QuasiPeak = QPeak,
        NormalPlus = EmiPeak,
        EmiPeak = 6,
        MilPeak = 7,
        MIL_STResq_QP = MilPeak,
        RMSAverage = 8,
        RmsAvg = RMSAverage,
        CispresDet = 9,
        DemodDet = 10,
    }

    public enum EmcStandard
    {
        Cispr,
        Mil,
    }

    public enum GateControl
    {
        Lo,
    }

    public enum GateMethod
    {
        Filter,
        Fft,
    }

    public enum GpsaViewType
    {
        Spectrogram,
        RTSpect,
    }

    public enum InputCoupling
    {
        AC,
        DC,
    }

    public enum LowHigh
    {
        Low,
    }

    public enum MXRModeType
    {
        None = 0,
        NONE = None,
        Standard = 1,
        Internal = Standard,
        External = 3,
        Bypass = 4,
    }

    public enum PeakCriteriaType
    {
        Absolute,
    }

    public enum RFCalibrator
    {
        Internal,
        SplitPort,
    }

    public enum ReferenceOscillator
    {
        Internal,
        External10Mhz,
    }

    public enum ScaleType
    {
        Log = 0,
        Linear = 1,
        Lin = Linear,
    }

    public enum SignalInput
    {
        RF,
        PortRF,
        Probe,
    }

    public enum StatusEntryType
    {
        Info,
        Warning,
        Fail,
    }

    public enum SweepTypeUI
    {
        Swept,
        FFT,
    }

    public enum SwpTypeAutoRule
    {
        Coupled,
        Fixed,
    }

    public enum TraceMathMode
    {
        NoMath = 0,
        OFF = NoMath,
    }

    public enum TriggerSource
    {
        Free,
        Internal,
        Video,
        Video4,
        Line,
        External,
        External1,
        External2,
        Rf,
        RfBurst,
        Periodic,
        BbiqMag,
        BbiqMagAux,
        BbiqI,
        BbiqQ,
        BbiqIInput,
        BbiqQInput,
        EXTERNALVIDEO = Video,
    }

    public enum VideoGateMethod
    {
        DelayAndLength,
    }

    public enum YAxisUnits
    {
        dB,
        dBmV,
        dBuV,
        Vrms,
        Watts,
    }
}

namespace Xsa.InstConfiguration
{
    public enum RegistryKeys
    {
        RLBC = 1,
        Emulation = 2,
    }
}
