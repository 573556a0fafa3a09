// The application's enums: the values that the parameters of its mode setup and of its
// instrument state hold, and the states of its GPIB byte handling.
namespace Agilent.SA.Rlbc
{
    // No preset of the setting keeps the application's own, as the X-Series does; the panel shows
    // both as "As X-Series".
    public enum ACDCPresetState
    {
        NoPreset = 0,
        PersistApp = NoPreset,
        xSeries = NoPreset,
        Ac = 1,
        acOnly = Ac,
        dcOnly = 2,
    }

    public enum AnalogOutPresetState
    {
        NoPreset = 0,
        PersistApp = NoPreset,
        xSeries = NoPreset,
        AsLegacy = 1,
    }

    public enum LagacyPSADetector
    {
        Normal,
        Average,
        Positive,
        Sample,
        Negative,
        QPeak,
        EmiPeak,
        MilPeak,
        RMSAverage,
    }

    public enum Legacy8566ByteReceivedState
    {
        None,
        Normal,
        Ts,
        TsHutOff,
        CommandCancel,
    }

    public enum LegacyACDCMode
    {
        Off,
        AC,
        DC,
        RLC,
    }

    public enum LegacyAdvisoriesEnabled
    {
        Off = 0,
        On = 1,
        ON = On,
    }

    public enum LegacyAttenuationOffset
    {
        OFF = Off,
        Off = 0,
        ON = 1,
    }

    public enum LegacyCommandLogMode
    {
        Off = 0,
        On = 1,
        ON = On,
        Logging = On,
    }

    public enum LegacyRBWVBWLimit
    {
        OFF = Off,
        Off = 0,
        On = 1,
        ON = On,
        Normal = On,
        NormalMode = Off,
        FreeRunning = On,
        WithinTenPercent = Off,
        Bw3to8p4GHz = On,
    }

    public enum LegacySweepTimeRule
    {
        MeasOptimized = Auto,
        AUTO = Auto,
        Auto = 1,
        AsLegacy = 2,
        Speed = 3,
        Legacy = 4,
        LEGACY = Legacy,
        Manual10ms = AsLegacy,
        Manual100us = Legacy,
        BEST_SPEED = Speed,
        DYNAMIC_RANGE = AsLegacy,
    }

    public enum LegacySwpTimeLimit
    {
        OFF = Off,
        Off = 0,
        On = 1,
        ON = On,
    }

    /// <summary>
    /// The trace data format. The names that TDF and O1-O4 set are aliases of the formats that
    /// the trace and marker readers handle. Values rise in declaration order and each TDF name
    /// sits where Mono's Enum.ToString, a binary search over the declared order, lands, so that
    /// TDF? prints it; the order must be kept.
    /// </summary>
    public enum LegacyTraceFormat
    {
        ASCII = Ascii,
        Positive = Ascii,
        Ascii = 0,
        Density = Ascii,
        Format32BitFloat = 2,
        Format64Bit = 3,
        MdsFormat = 5,
        FlexFormat = 6,
        Absolute = INT16,
        INT16 = 7,
        Magnified = INT32,
        INT32 = 8,
        TraceInfo = INT32,
        FrequencyError = INT32,
        REAL64 = 9,
        Format32Bit = REAL64,
        Bilog = REAL64,
        FrequencyErrorTable = REAL64,
        DOUBLE64 = 10,
        Inverted = DOUBLE64,
        SANorm = 16,
        SATrueAvgLog = 17,
    }

    public enum RLBCType
    {
        RLC,
        SDA,
        Five,
        Six,
        NineZero,
        CX1465A,
        CX1465B,
        CX1465E,
    }
}

namespace Agilent.SA.Rlbc.Adapters { }
namespace Agilent.SA.Rlbc.Licensing { }
namespace Agilent.SA.Rlbc.ScpiServer { }
namespace Agilent.SA.Rlbc.Support { }
namespace Agilent.SA.Rlbc.UsageNotification { }
namespace Agilent.SA.RLBC { }
