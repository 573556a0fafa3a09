// Stand-in for the instrument host framework: the message catalog's status events, which the
// host raises on hardware faults and the project maps to legacy error numbers.
namespace Agilent.SA.MessageCatalog.files.QuestionableFreqEvents
{
    public enum QuestionableFreqEvents
    {
        TrackingGeneratorUnlevelled,
        InvalidPLLLockCondition,
        SyntesizerNotLocked,
        _100MhzReferenceNotLocked,
        InvalidHighBand3DLLockCondition,
        HighBand3G21GhzNotLocked
    }
}

namespace Agilent.SA.MessageCatalog.files.QuestionableCalEvents
{
    public enum QuestionableCalEvents
    {
        _1DBVCAlNEEDED,
        _01DBCAlNEEDED,
        _10HzRBWCAL,
        _1DBCAlNEEDED,
        INVALIDDATAInBand8,
        _5DBvCAlNEEDED,
        _5DBCAlNEEDED,
        CALFAILURE
    }
}

namespace Agilent.SA.MessageCatalog.files.StatusBitSetError
{
    public enum StatusBitSetError
    {
        QuestionableCalibration
    }
}
