/*
 * Checks legacy frequency commands on the shared emulation host for each emulated model: center
 * and span against start and stop, step keys, offset, full span, channel steps, range limits and a
 * bad argument. Each test selects a model, sends semicolon-separated commands and compares the
 * replies, either as exact text where the reply format differs by model or as numbers through
 * Number. Because the host keeps its state between tests, some tests end by sending FOFFSET 0HZ or
 * CS.
 */
using Agilent.SA.GPSA;
using Xunit;

namespace Agilent.SA.Rlbc.Tests
{
    /// <summary>Center frequency, start/stop, offset, span and center-frequency step (J01-J03, N13).</summary>
    [Collection("RLC")]
    public class FrequencyJobTests
    {
        /// <summary>
        /// One host is shared by the RLC collection, so settings left by one test reach the next.
        /// </summary>
        readonly RlbcHost _host;

        public FrequencyJobTests(RlbcHost host)
        {
            _host = host;
        }

        double Number(string query)
        {
            return double.Parse(_host.Query(query));
        }

        /// <summary>
        /// The span reply text differs by model: exponent form on the 8563E, plain decimal on the
        /// others.
        /// </summary>
        [Theory]
        [InlineData(LegacyEmulationMode.HP8563E, "1.0000000E7")]
        [InlineData(LegacyEmulationMode.HP8566B, "10000000.0")]
        [InlineData(LegacyEmulationMode.HP8594E, "10000000.0")]
        public void CenterAndSpanGiveStartAndStop(LegacyEmulationMode model, string span)
        {
            _host.Select(model);
            // With the offset at zero, a 100 MHz center and a 10 MHz span show start 95 MHz and
            // stop 105 MHz.
            _host.Send("FOFFSET 0HZ;CF 100MZ;SP 10MZ;");
            Assert.Equal("1.00000000E8", _host.Query("CF?;"));
            Assert.Equal("9.5000000E7", _host.Query("FA?;"));
            Assert.Equal("1.05000000E8", _host.Query("FB?;"));
            Assert.Equal(span, _host.Query("SP?;"));
        }

        [Fact]
        public void CenterStepsByTheStepSize()
        {
            _host.Select(LegacyEmulationMode.HP8563E);
            // A 2 MHz step takes 100 MHz to 102 MHz, and two steps down give 98 MHz, which CF OA
            // returns just as CF? does.
            _host.Send("CF 100MZ;SP 10MZ;SS 2MZ;CF UP;");
            Assert.Equal(102e6, Number("CF?;"));
            _host.Send("CF DN;CF DN;");
            Assert.Equal("9.8000000E7", _host.Query("CF OA;"));
            _host.Select(LegacyEmulationMode.HP8566B);
            // On the 8566B each UP or DN word in one command steps once: three up and one down
            // from 100 MHz give 104 MHz.
            _host.Send("CF 100MZ;SP 10MZ;SS 2MZ;CF UP UP UP DN;");
            Assert.Equal(104e6, Number("CF?;"));
            _host.Send("CS;");
        }

        [Fact]
        public void StartAndStopSetCenterAndSpan()
        {
            _host.Select(LegacyEmulationMode.HP8563E);
            // Start 10 MHz and stop 20 MHz give center 15 MHz and span 10 MHz; moving stop down to
            // the start gives zero span.
            _host.Send("FA 10MZ;FB 20MZ;");
            Assert.Equal(15e6, Number("CF?;"));
            Assert.Equal(10e6, Number("SP?;"));
            _host.Select(LegacyEmulationMode.HP8566B);
            _host.Send("FA 10MZ;FB 20MZ;FB 10MZ;");
            Assert.Equal(10e6, Number("CF?;"));
            Assert.Equal(0, Number("SP?;"));
        }

        [Fact]
        public void StartAndStopStepByTheCenterStep()
        {
            _host.Select(LegacyEmulationMode.HP8563E);
            // Start and stop step by the 1.5 MHz center step, not by the span: 95 + 1.5 = 96.5 MHz
            // and 105 - 1.5 = 103.5 MHz.
            _host.Send("CF 100MZ;SP 10MZ;SS 1.5MZ;FA UP;FB DN;");
            Assert.Equal(96.5e6, Number("FA?;"));
            Assert.Equal(103.5e6, Number("FB?;"));
            // In zero span a step leaves start and stop the minimum span apart, without an error.
            _host.Query("ERR?;");
            _host.Send("SP ZERO;FA UP;");
            Assert.Equal("0", _host.Query("ERR?;"));
            Assert.Equal(100, Number("FB?;") - Number("FA?;"));
            _host.Send("CS;");
        }

        [Fact]
        public void OffsetShiftsTheShownFrequencies()
        {
            _host.Select(LegacyEmulationMode.HP8563E);
            _host.Send("FOFFSET 0HZ;CF 100MZ;SP 10MZ;FOFFSET 10MZ;");
            Assert.Equal("1.00000000000E7", _host.Query("FOFFSET?;"));
            Assert.Equal(110e6, Number("CF?;"));
            // KSV also sets the offset: 5 MHz makes the 100 MHz center read 105 MHz.
            _host.Send("KSV 5MZ;");
            Assert.Equal(5e6, Number("FOFFSET?;"));
            Assert.Equal(105e6, Number("CF?;"));
            _host.Send("FOFFSET 0HZ;");
        }

        [Fact]
        public void FullSpanAndLowBandPerModel()
        {
            _host.Select(LegacyEmulationMode.HP8563E);
            // FS on the 8563E gives 0 to 26.5 GHz (center 13.25 GHz), and LF on the 8566B gives 0
            // to 2.5 GHz (center 1.25 GHz).
            _host.Send("CF 1GZ;SP 10MZ;FS;");
            Assert.Equal(13.25e9, Number("CF?;"));
            Assert.Equal(26.5e9, Number("SP?;"));
            _host.Select(LegacyEmulationMode.HP8566B);
            _host.Send("CF 1GZ;SP 10MZ;LF;");
            Assert.Equal(1.25e9, Number("CF?;"));
            Assert.Equal(2.5e9, Number("SP?;"));
        }

        [Fact]
        public void ChannelStepsByTheChannelSpacing()
        {
            _host.Select(LegacyEmulationMode.HP8563E);
            // With 30 kHz channel spacing, one step up from 1 GHz gives 1.00003 GHz, and two steps
            // down from there give 0.99997 GHz.
            _host.Send("ACPSP 30KZ;CF 1GZ;CHANNEL UP;");
            Assert.Equal(1.00003e9, Number("CF?;"));
            _host.Send("CHANNEL DN;CHANNEL DN;");
            Assert.Equal(0.99997e9, Number("CF?;"));
        }

        [Theory]
        [InlineData(LegacyEmulationMode.HP8563E)]
        [InlineData(LegacyEmulationMode.HP8566B)]
        public void SpanStepsAndItsWords(LegacyEmulationMode model)
        {
            _host.Select(model);
            // Span steps double and halve: 10 to 20 MHz, then 20 to 10 to 5 MHz.
            _host.Send("CF 1GZ;SP 10MZ;SP UP;");
            Assert.Equal(20e6, Number("SP?;"));
            _host.Send("SP DN;SP DN;");
            Assert.Equal(5e6, Number("SP?;"));
            _host.Send("SP FULL;");
            Assert.Equal(26.5e9, Number("SP?;"));
            Assert.Equal(13.25e9, Number("CF?;"));
            // SP LAST brings back the span set before the latest one, here the 26.5 GHz full span;
            // LSPAN after SPZERO likewise gives back 0.
            _host.Send("SP 10MZ;SP LAST;");
            Assert.Equal(26.5e9, Number("SP?;"));
            _host.Send("SP 10MZ;SPZERO;");
            Assert.Equal(0, Number("SP?;"));
            _host.Send("SP 10MZ;LSPAN;");
            Assert.Equal(0, Number("SP?;"));
        }

        [Fact]
        public void FrequenciesPastTheRangeAreLimited()
        {
            // The 8566 caps span at 22 GHz; a span that does not fit moves the center.
            _host.Select(LegacyEmulationMode.HP8566B);
            // A 22 GHz span around a 1 GHz center would reach below 0 Hz, so the center moves to
            // 11 GHz and the sweep covers 0 to 22 GHz.
            _host.Send("CF 1GZ;SP 30GZ;");
            Assert.Equal(22e9, Number("SP?;"));
            Assert.Equal(11e9, Number("CF?;"));
            _host.Select(LegacyEmulationMode.HP8563E);
            // A 30 GHz center leaves stop between 26 and 26.5 GHz, and a negative center leaves
            // start at 0.
            _host.Send("CF 1GZ;SP 10MZ;CF 30GZ;");
            Assert.InRange(Number("FB?;"), 26e9, 26.5e9);
            _host.Send("CF -1GZ;");
            Assert.Equal(0, Number("FA?;"));
        }

        [Fact]
        public void CenterStepManualAndAuto()
        {
            _host.Select(LegacyEmulationMode.HP8563E);
            // Manual steps go 2, 5, 2, 1 MHz; SS AUTO gives 1 MHz, a tenth of the 10 MHz span, and
            // after CS a 20 MHz span gives 2 MHz.
            _host.Send("CF 1GZ;SP 10MZ;SS 2MZ;SS UP;");
            Assert.Equal("5.000000E6", _host.Query("SS?;"));
            _host.Send("SS DN;SS DN;");
            Assert.Equal(1e6, Number("SS?;"));
            _host.Send("SS 3MZ;SS AUTO;");
            Assert.Equal(1e6, Number("SS?;"));
            _host.Send("SS 3MZ;CS;SP 20MZ;");
            Assert.Equal(2e6, Number("SS?;"));
        }

        [Fact]
        public void NewModelPresetsToItsFrequencyRange()
        {
            _host.Select(LegacyEmulationMode.HP8563E);
            _host.Send("CF 1GZ;");
            // With PresentOnLanguageChange set, switching to the 8594E presets its range to 2.75
            // through 22 GHz, so the center is 12.375 GHz.
            _host.App.Translator.PresentOnLanguageChange = true;
            _host.Select(LegacyEmulationMode.HP8594E);
            Assert.Equal("1.2375000000E10", _host.Query("CF?;"));
            Assert.Equal(2.75e9, Number("FA?;"));
            Assert.Equal(22e9, Number("FB?;"));
        }

        [Fact]
        public void BadArgumentIsACommandError()
        {
            _host.Select(LegacyEmulationMode.HP8563E);
            _host.Send("CF 100MZ;");
            _host.Query("ERR?;");
            _host.Send("CF ABC;");
            // The bad argument yields error 112 and leaves the center at 100 MHz.
            Assert.Equal("112", _host.Query("ERR?;"));
            Assert.Equal(100e6, Number("CF?;"));
        }
    }
}
