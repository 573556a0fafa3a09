/*
 * Translates status events into legacy error-number strings through one static lookup table that
 * the static constructor builds once. Keys are boxed enum values from three event types, so a
 * lookup matches only when the caller passes a value of the same enum type. Values are strings
 * that may hold a comma-separated list, such as "905,333".
 */
using System;
using System.Collections;
using Agilent.SA.GPSA;
using Agilent.SA.MessageCatalog.files;
using QuestionableFreqEvents = Agilent.SA.MessageCatalog.files.QuestionableFreqEvents.QuestionableFreqEvents;
using QuestionableCalEvents = Agilent.SA.MessageCatalog.files.QuestionableCalEvents.QuestionableCalEvents;
using StatusBitSetError = Agilent.SA.MessageCatalog.files.StatusBitSetError.StatusBitSetError;

namespace Agilent.SA.Rlbc
{

  /// <summary>
  /// Summary description for LegacyErrorMapping.
  /// </summary>
  internal static class LegacyErrorMapping
  {
    /// <summary>
    /// The table is public and mutable, so any change made through this field or the returned table
    /// is seen by every later lookup.
    /// </summary>
    public static Hashtable Errors;

    static LegacyErrorMapping()
    {
      Errors = new Hashtable();
      Errors.Add(QuestionableFreqEvents.TrackingGeneratorUnlevelled, "336");
      Errors.Add(QuestionableFreqEvents.InvalidPLLLockCondition, "905,333");
      Errors.Add(QuestionableFreqEvents.SyntesizerNotLocked, "333");
      Errors.Add(QuestionableFreqEvents._100MhzReferenceNotLocked, "336");
      Errors.Add(QuestionableFreqEvents.InvalidHighBand3DLLockCondition, "450");
      Errors.Add(QuestionableFreqEvents.HighBand3G21GhzNotLocked, "300");
      Errors.Add(StatusBitSetError.QuestionableCalibration, "758");
      Errors.Add(QuestionableCalEvents._1DBVCAlNEEDED, "758");
      Errors.Add(QuestionableCalEvents._01DBCAlNEEDED, "758");
      Errors.Add(QuestionableCalEvents._10HzRBWCAL, "758");
      Errors.Add(QuestionableCalEvents._1DBCAlNEEDED, "758");
      Errors.Add(QuestionableCalEvents.INVALIDDATAInBand8, "758");
      Errors.Add(QuestionableCalEvents._5DBvCAlNEEDED, "758");
      Errors.Add(QuestionableCalEvents._5DBCAlNEEDED, "758");
      Errors.Add(QuestionableCalEvents.CALFAILURE, "758");
    }
    public static string GetLegacyErrorForXSAError(Enum xSAError)
    {
      // Hashtable's indexer returns null for a key that was never added, so an unmapped event
      // yields a null string.
      return ((string)Errors[xSAError]);
    }

    public static Hashtable GetLegacyErrorsForXSAErrors()
    {
      return Errors;
    }
  }
}
