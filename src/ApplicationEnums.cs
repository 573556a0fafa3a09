// The application's enums: the values that the parameters of its mode setup and of its
// instrument state hold, and the states of its GPIB byte handling.
namespace Agilent.SA.Rlbc
{
    public enum ACDCPresetState
    {
        NoPreset,
        PersistApp,
        xSeries = PersistApp,
        Ac,
        acOnly = Ac,
        dcOnly,
    }

    public enum AnalogOutPresetState
    {
        NoPreset,
        PersistApp,
        xSeries = PersistApp,
        AsLegacy,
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
        NormalMode = 3,
        FreeRunning = 4,
        WithinTenPercent = Off,
        Bw3to8p4GHz = 6,
    }

    public enum LegacySweepTimeRule
    {
        MeasOptimized = 0,
        AUTO = Auto,
        Auto = 1,
        AsLegacy = 2,
        Speed = 3,
        Legacy = 4,
        LEGACY = Legacy,
        Manual10ms = 5,
        Manual100us = 6,
        BEST_SPEED = 7,
        DYNAMIC_RANGE = 8,
    }

    public enum LegacySwpTimeLimit
    {
        OFF = Off,
        Off = 0,
        On = 1,
        ON = On,
    }

    public enum LegacyTraceFormat
    {
        ASCII = Ascii,
        Ascii = 0,
        Format32Bit = 1,
        Format32BitFloat = 2,
        Format64Bit = 3,
        TraceInfo = 4,
        MdsFormat = 5,
        FlexFormat = 6,
        INT16 = 7,
        INT32 = 8,
        REAL64 = 9,
        DOUBLE64 = 10,
        Positive = 11,
        Absolute = 12,
        Inverted = 13,
        Magnified = 14,
        Bilog = 15,
        SANorm = 16,
        SATrueAvgLog = 17,
        Density = 18,
        FrequencyError = 19,
        FrequencyErrorTable = 20,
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
