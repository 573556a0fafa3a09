/*
 * Checks a legacy error buffer against the status byte it reports into: an accepted error number
 * sets the error bit, reading the errors returns and clears them, and host frequency events turn
 * into legacy numbers.
 */
using Agilent.SA.MessageCatalog.files.QuestionableFreqEvents;
using Xunit;

namespace Agilent.SA.Rlbc.Tests
{
    public class ErrorBufferTests
    {
        /// <summary>
        /// Mask for the error-present bit, so the checks ignore the other status bits.
        /// </summary>
        const byte ErrorBit = 1 << (int)LegacyStatusByte.StatusBit.ErrorPresent;

        [Fact]
        public void CommandErrorSetsTheErrorBitAndIsReportedOnce()
        {
            Agilent856xStatusByte statusByte = new Agilent856xStatusByte(new StreamHook());
            LegacyErrorBuffer errors = new LegacyErrorBuffer(statusByte);

            // 999 is refused with -1 and sets no status bit, while 112 is accepted with 0.
            Assert.Equal(-1, errors.ErrorDetected(999));
            Assert.Equal(0, statusByte.ReadStatusByte);

            Assert.Equal(0, errors.ErrorDetected(112));
            Assert.Equal(ErrorBit, statusByte.ReadStatusByte & ErrorBit);

            // Reading drains the buffer: the first read returns 112 and clears the bit, and the
            // next read returns "0".
            Assert.Equal("112", errors.GetCurrentErrors());
            Assert.Equal(0, statusByte.ReadStatusByte & ErrorBit);
            Assert.Equal("0", errors.GetCurrentErrors());
        }

        [Fact]
        public void HostEventsMapToTheirLegacyNumbers()
        {
            LegacyErrorBuffer errors = new LegacyErrorBuffer(new Agilent856xStatusByte(new StreamHook()));

            // This one host event is reported as two legacy numbers.
            errors.xSAErrorDetected(QuestionableFreqEvents.InvalidPLLLockCondition);
            string reported = errors.GetCurrentErrors();
            Assert.Contains("905", reported);
            Assert.Contains("333", reported);

            // Every mapped number is in the table, or clearing them throws.
            errors.xSAErrorDetected(QuestionableFreqEvents.HighBand3G21GhzNotLocked);
            errors.xSAErrorClear();
            Assert.Equal("0", errors.GetCurrentErrors());
        }
    }
}
