/*
 * Exercises trace handling of the emulated HP8563E, HP8566B and HP8591E analyzers by sending
 * mnemonic strings through the shared RlbcHost and checking the replies. Each test first selects
 * an emulation mode and sometimes drains the error queue with Errors. It then drives Send, Query
 * and the raw-byte helpers, while Values, Word and IndexOfMax turn the replies into numbers. The
 * tests share one host and one engine whose first tone is expected at 50 MHz, so tests that move
 * that tone, hide a trace or load stored input restore them in finally blocks. On the HP8563E,
 * expected values at 0 dBm reference and 10 dB/div follow units = 600 + 6 × dBm, so -25 dBm is
 * 450.
 */
using System;
using System.Linq;
using Agilent.SA.GPSA;
using Agilent.SA.InstInterfaces;
using Agilent.SA.Measurements;
using Xunit;

namespace Agilent.SA.Rlbc.Tests
{
    /// <summary>Trace modes, trace data and its formats, trace math and trace statistics.</summary>
    [Collection("RLC")]
    public class TraceJobTests
    {
        /// <summary>
        /// Prefix for sweep tests: a single sweep centred on 50 MHz over a 1 MHz span, with trace A
        /// in clear-write, ending in one taken sweep; tests append further commands after it.
        /// </summary>
        const string Sweep = "SNGLS;CF 50MZ;SP 1MZ;RB 10KZ;RL 0DM;LG 10DB;A1;TS;";
        readonly RlbcHost _host;

        /// <summary>
        /// xUnit supplies the host fixture for the "RLC" collection, so every test here works on
        /// the same instrument state and these tests never run in parallel with each other.
        /// </summary>
        public TraceJobTests(RlbcHost host)
        {
            _host = host;
        }

        /// <summary>
        /// Throws InvalidCastException if the current measurement is not a GPSAMeasurement.
        /// </summary>
        GpsaEngine Engine { get { return ((GPSAMeasurement)_host.App.CurrentMeasurement).Engine; } }

        /// <summary>
        /// Splits on both commas and CRLF so that comma lists and line-per-point replies parse
        /// alike, e.g. "-10,-20" gives [-10, -20]; an empty reply makes double.Parse throw.
        /// </summary>
        static double[] Values(string reply)
        {
            return reply.Split(new[] { ",", "\r\n" }, StringSplitOptions.None).Select(double.Parse).ToArray();
        }

        /// <summary>
        /// Big-endian 16-bit read: bytes 0x01, 0xC2 give 256 + 194 = 450.
        /// </summary>
        static int Word(byte[] data, int at)
        {
            return (data[at] << 8) + data[at + 1];
        }

        /// <summary>
        /// Returns the first index holding the maximum; an empty array throws from Max.
        /// </summary>
        static int IndexOfMax(double[] y)
        {
            return Array.IndexOf(y, y.Max());
        }

        byte[] QueryBytes(string message)
        {
            _host.Gpib.Write(message);
            byte[] reply = _host.Gpib.ReadBytes(TimeSpan.FromSeconds(10));
            // Settles after the read so that the next command does not overlap this reply.
            _host.Settle();
            return reply;
        }

        void SendBlock(string header, params int[] words)
        {
            byte[] head = System.Text.Encoding.ASCII.GetBytes(header);
            // Each word is sent high byte first and cut to 16 bits, e.g. 450 becomes 0x01, 0xC2,
            // matching what Word decodes.
            _host.Gpib.Write(head.Concat(words.SelectMany(w => new[] { (byte)(w >> 8), (byte)w })).ToArray(), true);
            _host.Settle();
        }

        /// <summary>The errors posted to the host's queue since the last call.</summary>
        static string Errors()
        {
            MessageService messages = (MessageService)InstrumentServiceProvider.GetService<IMessageService>();
            string all = "";
            // Reads until an entry starting with "+0" and joins the others with ";"; calling it
            // and discarding the result clears errors left by earlier tests.
            for (string e = messages.NextError(); !e.StartsWith("+0"); e = messages.NextError())
                all += e + ";";
            return all;
        }

        void MoveTone(double frequency)
        {
            // Takes the engine's monitor so the change is serialized with any other code locking
            // the same object.
            lock (Engine)
                Engine.Tones[0].Frequency = frequency;
        }

        [Fact]
        public void TraceModesHoldViewAndAverageOn856x()
        {
            _host.Select(LegacyEmulationMode.HP8563E);
            Errors();
            try
            {
                // A2 puts A in max hold and B4 blanks B. After the tone moves 0.2 MHz, at 1 MHz /
                // 600 intervals that is 120 points, the held trace keeps the 50 MHz peak at 300
                // and gains one at 420.
                _host.Send(Sweep + "A2;B4;TS;");
                MoveTone(50.2e6);
                _host.Send("TS;");
                Assert.Equal("MXMH A;BLANK B;", _host.Query("TRSTAT?;"));
                double[] held = Values(_host.Query("TDF P;TRA?;"));
                Assert.Equal(-25, held[300], 0);
                Assert.Equal(-25, held[420], 0);

                // A3 freezes A in view, so returning the tone leaves A unchanged, while cleared
                // trace B shows the peak back at 300.
                _host.Send("A3;CLRW TRB;");
                MoveTone(50e6);
                _host.Send("TS;");
                Assert.Equal("VIEW A;CLRW B;", _host.Query("TRSTAT?;"));
                Assert.Equal(held, Values(_host.Query("TRA?;")));
                Assert.Equal(300, IndexOfMax(Values(_host.Query("TRB?;"))));

                _host.Send("MINH TRB;MXMH TRA;");
                Assert.Equal("MXMH A;MINH B;", _host.Query("TRSTAT?;"));
                _host.Send("BLANK TRA;VIEW TRB;");
                Assert.Equal("BLANK A;VIEW B;", _host.Query("TRSTAT?;"));
                // Setting a count moves A into averaging, and VAVG OFF below keeps the count at
                // 16.
                _host.Send("CLRW TRA;VAVG 16;CLRAVG;");
                Assert.Equal("16", _host.Query("VAVG?;"));
                Assert.Equal("AVER A;VIEW B;", _host.Query("TRSTAT?;"));
                _host.Send("VAVG OFF;TRDSP TRA,OFF;");
                Assert.Equal("OFF", _host.Query("TRDSP TRA?;"));
                Assert.Equal("16", _host.Query("VAVG?;"));
                Assert.Equal("", Errors());
            }
            finally
            {
                // Restores the tone and display that later tests in the collection rely on.
                MoveTone(50e6);
                _host.Send("TRDSP TRA,ON;A1;B4;");
            }
        }

        [Fact]
        public void VideoAverageCountIsHeldInRange()
        {
            _host.Select(LegacyEmulationMode.HP8563E);
            // 1500 is clamped to 999 and UP cannot pass it; 0 followed by DN shows the lower bound
            // of 1.
            _host.Send("A1;VAVG 1500;VAVG UP;");
            Assert.Equal("999", _host.Query("VAVG?;"));
            _host.Send("VAVG 0;VAVG DN;");
            Assert.Equal("1", _host.Query("VAVG?;"));
            _host.Send("VAVG OFF;");
        }

        [Fact]
        public void VideoAveragingAndTraceCOn8566()
        {
            _host.Select(LegacyEmulationMode.HP8566B);
            // The 8566 soft-key forms: KSG sets the averaging count, KSH resets it to 0, and KSj
            // and KSk show and hide trace C.
            _host.Send("A1;KSG 10;");
            Assert.Equal("10", _host.Query("KSG?;"));
            _host.Send("KSH;");
            Assert.Equal("0", _host.Query("KSG?;"));
            _host.Send("KSj;");
            Assert.Equal("ON", _host.Query("TRDSP TRC?;"));
            _host.Send("KSk;");
            Assert.Equal("OFF", _host.Query("TRDSP TRC?;"));
        }

        [Fact]
        public void TraceOutputInEachFormatOn856x()
        {
            _host.Select(LegacyEmulationMode.HP8563E);
            _host.Send(Sweep);
            // 601 points, with the 50 MHz tone at the centre point 300. M format returns units, so
            // -25 dBm reads 450.
            double[] dbm = Values(_host.Query("TDF P;TRA?;"));
            Assert.Equal(601, dbm.Length);
            Assert.Equal(300, IndexOfMax(dbm));
            Assert.Equal(-25, dbm[300], 0);
            Assert.Equal("Positive", _host.Query("TDF?;"));
            Assert.Equal(450, Values(_host.Query("TDF M;TRA?;"))[300]);
            Assert.Equal("Magnified", _host.Query("TDF?;"));

            // An A-block is "#A", a length word of 601 × 2 = 1202, then the data, 1206 bytes in
            // total; point 300 starts at 4 + 600.
            byte[] a = QueryBytes("TDF A;TRA?;");
            Assert.Equal("#A", System.Text.Encoding.ASCII.GetString(a, 0, 2));
            Assert.Equal(1202, Word(a, 2));
            Assert.Equal(1206, a.Length);
            Assert.Equal(450, Word(a, 4 + 600));
            // An I-block has no length word, so point 300 sits at 2 + 600; B format is bare words
            // at 600.
            byte[] i = QueryBytes("TDF I;TRA?;");
            Assert.Equal("#I", System.Text.Encoding.ASCII.GetString(i, 0, 2));
            Assert.Equal(450, Word(i, 2 + 600));
            byte[] b = QueryBytes("TDF B;TRA?;");
            Assert.Equal(1202, b.Length);
            Assert.Equal(450, Word(b, 600));
            Assert.Equal("Bilog", _host.Query("TDF?;"));
            _host.Send("TDF P;");
        }

        [Fact]
        public void TraceOutputFormatsOn8566()
        {
            _host.Select(LegacyEmulationMode.HP8566B);
            _host.Send(Sweep);
            // The 8566 trace has 1001 points with the centre at 500. O1 gives units, O2 one byte
            // per point holding the unit value shifted right by two (751 >> 2 = 187).
            double[] dbm = Values(_host.Query("O3;TRA?;"));
            Assert.Equal(1001, dbm.Length);
            Assert.Equal(-25, dbm[500], 0);
            double[] units = Values(_host.Query("O1;TRA?;"));
            Assert.Equal(500, IndexOfMax(units));
            Assert.Equal(751, units[500]);
            Assert.Equal("751", _host.Query("MKPK HI;MA;"));
            byte[] bytes = QueryBytes("O2;TRA?;");
            Assert.Equal(1001, bytes.Length);
            Assert.Equal(751 >> 2, bytes[500]);
            _host.Send("O3;");
        }

        [Fact]
        public void WordsAndCrLfOn859x()
        {
            _host.Select(LegacyEmulationMode.HP8591E);
            _host.Send(Sweep);
            // On the 8591E, MDS selects bytes (401, one per point) or words (802); point 200
            // starts at byte 400.
            Assert.Equal(401, QueryBytes("TDF B;MDS B;TRA?;").Length);
            byte[] words = QueryBytes("MDS W;TRA?;");
            Assert.Equal(802, words.Length);
            Assert.Equal(450, Word(words, 400));
            Assert.Equal("Word", _host.Query("MDS?;"));
            // TA returns one CRLF-separated line per point.
            string ta = _host.Query("TDF P;TA;");
            Assert.Equal(401, ta.Split(new[] { "\r\n" }, StringSplitOptions.None).Length);
            Assert.Equal(-25, Values(ta)[200], 0);
        }

        [Fact]
        public void TraceWrittenInIsReadBack()
        {
            _host.Select(LegacyEmulationMode.HP8563E);
            // Only the first three points are written; the rest read -100 dBm, which is 0 units.
            _host.Send("SNGLS;RL 0DM;LG 10DB;A3;B3;TDF P;TRA -10,-20DM,-30;");
            Assert.Equal(new double[] { -10, -20, -30, -100 }, Values(_host.Query("TRA?;")).Take(4));
            _host.Send("TDF M;TRB 300,600;");
            Assert.Equal(new double[] { 300, 600, 0 }, Values(_host.Query("TRB?;")).Take(3));

            _host.Send("TDF B;");
            // The length word 4 is the byte count of the two data words; the I-block sent to TRB
            // carries no length.
            SendBlock("TRA #A", 4, 300, 450);
            SendBlock("TRB #I", 420, 540);
            Assert.Equal(new double[] { 300, 450, 0 }, Values(_host.Query("TDF M;TRA?;")).Take(3));
            Assert.Equal(new double[] { 420, 540, 0 }, Values(_host.Query("TRB?;")).Take(3));

            // DA 1 addresses the first point of A, and each DR advances the address by one, giving
            // 3 after two reads; 1025 addresses the first point of B.
            _host.Send("DA 1;");
            Assert.Equal(new[] { "300", "450" }, new[] { _host.Query("DR;"), _host.Query("DR;") });
            Assert.Equal("3", _host.Query("DA?;"));
            _host.Send("DA 1025;");
            Assert.Equal("420", _host.Query("DR;"));
        }

        [Fact]
        public void TraceInputErrors()
        {
            _host.Select(LegacyEmulationMode.HP8563E);
            Errors();
            // ASCII numbers while in binary format post an error naming the format.
            _host.Send("SNGLS;A3;TDF B;TRA 1,2;TDF P;");
            Assert.Contains("Invalid data format : Bilog", Errors());
            _host.Send("TRA 1.2.3,-20;");
            Assert.Contains("Invalid parameter for TRA : 1.2.3", Errors());
            // The malformed point is stored as 0 and the following value is still written.
            Assert.Equal(new double[] { 0, -20 }, Values(_host.Query("TRA?;")).Take(2));
            _host.Send("TRA #A");
            Assert.Contains("Empty trace data for TRA", Errors());
            _host.Send("LOADTRACE NOPATH;");
            Assert.Contains("Invalid file path.", Errors());
        }

        [Fact]
        public void SavedTraceIsLoadedAsTheInput()
        {
            _host.Select(LegacyEmulationMode.HP8563E);
            try
            {
                // The saved trace is loaded as the engine's input, so the sweep keeps the peak at
                // 300 even though the tone has moved to 50.2 MHz.
                _host.Send(Sweep + "SAVET TRA,3;");
                MoveTone(50.2e6);
                _host.Send("LOADTRACE .\\TRA.3.TRACE;TS;");
                double[] y = Values(_host.Query("TDF P;TRA?;"));
                Assert.Equal(300, IndexOfMax(y));
                Assert.Equal(-25, y[300], 0);
            }
            finally
            {
                // Clears the stored input so later sweeps use the live tone again.
                Engine.StoredInput = null;
                MoveTone(50e6);
            }
        }

        [Fact]
        public void OneShotMathOnWrittenTraces()
        {
            _host.Select(LegacyEmulationMode.HP8563E);
            Errors();
            // APB adds in units: -60 and -50 dBm are 240 + 300 = 540, which is -10 dBm; unwritten
            // points give 0 + 0, which is -100.
            _host.Send("SNGLS;RL 0DM;LG 10DB;A3;B3;TDF P;TRA -60,-70;TRB -50,-60;APB;");
            Assert.Equal(new double[] { -10, -30, -100 }, Values(_host.Query("TRA?;")).Take(3));
            _host.Send("AXB;");
            Assert.Equal(new double[] { -50, -60 }, Values(_host.Query("TRA?;")).Take(2));
            Assert.Equal(new double[] { -10, -30 }, Values(_host.Query("TRB?;")).Take(2));
            // BTC copies B to C, then BXC swaps B and C, so B gets the old B and C gets -20, -30.
            _host.Send("BTC;TRB -20,-30;BXC;");
            Assert.Equal(new double[] { -10, -30 }, Values(_host.Query("TRB?;")).Take(2));
            Assert.Equal(new double[] { -20, -30 }, Values(_host.Query("TRC?;")).Take(2));
            _host.Send("XCH TRA,TRB;");
            Assert.Equal(new double[] { -10, -30 }, Values(_host.Query("TRA?;")).Take(2));
            // BML subtracts the display line in units: -20 dBm is 480, minus 360 for -40 dBm gives
            // 120, which is -80 dBm.
            _host.Send("TRB -20,-30;DL -40DM;BML;");
            Assert.Equal(new double[] { -80, -90 }, Values(_host.Query("TRB?;")).Take(2));
            // Three-point smoothing in units: point 0 averages its available neighbours, (540 +
            // 480) / 2 = 510, which is -15 dBm; point 1 is (540 + 480 + 420) / 3 = 480, which is
            // -20 dBm.
            _host.Send("TRA -10,-20,-30,-40;SMOOTH TRA,3;");
            Assert.Equal(new double[] { -15, -20, -30 }, Values(_host.Query("TRA?;")).Take(3));
            Assert.Equal("", Errors());
        }

        [Fact]
        public void ContinuousMathOnEachSweep()
        {
            _host.Select(LegacyEmulationMode.HP8566B);
            Errors();
            try
            {
                // B1 sweeps B, B3 freezes it, and C2 turns on A minus B; with equal traces the
                // centre cancels to -100 dBm.
                _host.Send(Sweep + "O3;B1;TS;B3;C2;TS;");
                Assert.Equal("ON", _host.Query("AMB?;"));
                Assert.Equal(-100, Values(_host.Query("TRA?;"))[500], 0);
                _host.Send("C1;DL -30DM;AMBPL ON;TS;");
                Assert.Equal("1", _host.Query("AMBPL?;"));
                Assert.Equal(-30, Values(_host.Query("TRA?;"))[500], 0);
                _host.Send("AMBPL OFF;TS;NORMLIZE ON;TS;");
                Assert.Equal("1", _host.Query("NORMLIZE?;"));
                Assert.Equal(0, Values(_host.Query("TRA?;"))[500], 0);
                _host.Send("NRL -10DB;NRPOS 5;");
                Assert.Equal("-10.00", _host.Query("NRL?;"));
                Assert.Equal("5", _host.Query("NRPOS?;"));
                Assert.Equal("", Errors());
            }
            finally
            {
                // Restores normalization and A minus B even if an assertion failed.
                _host.Send("NORMLIZE OFF;C1;");
            }
            Assert.Equal("0", _host.Query("NORMLIZE?;"));
            // The 8563 reports AMB as "1"/"0", whereas the 8566 reported "ON".
            _host.Select(LegacyEmulationMode.HP8563E);
            _host.Send("AMB ON;");
            Assert.Equal("1", _host.Query("AMB?;"));
            _host.Send("AMB OFF;");
            Assert.Equal("0", _host.Query("AMB?;"));
        }

        [Fact]
        public void StatisticsAndPeakLists()
        {
            _host.Select(LegacyEmulationMode.HP8563E);
            _host.Send("SNGLS;RL 0DM;LG 10DB;A3;TDF P;TRA -100,-50,-10,-30,-50;");
            // Mirrors the instrument in units: the five written points plus 596 unwritten points
            // at 0.
            double[] units = new double[601];
            new double[] { 0, 300, 540, 420, 300 }.CopyTo(units, 0);
            double mean = units.Average(), meanSquare = units.Average(u => u * u);
            Assert.Equal(Math.Round(mean), double.Parse(_host.Query("MEAN TRA?;")));
            Assert.Equal(units.Sum(), double.Parse(_host.Query("SUM TRA?;")));
            // Population standard deviation, sqrt(mean of squares − mean²), compared to 9 digits.
            Assert.Equal(Math.Sqrt(meanSquare - mean * mean), double.Parse(_host.Query("STDEV TRA;")), 9);
            Assert.Equal(Math.Sqrt(meanSquare), double.Parse(_host.Query("RMS TRA;")), 9);
            // Positions are one-based: the maximum at zero-based 2 reports 3, and the first
            // minimum at 0 reports 1.
            Assert.Equal("3", _host.Query("PKPOS TRA;"));
            Assert.Equal("1", _host.Query("MINPOS TRA;"));

            _host.Send("TRA -100,-50,-100,-30,-100;");
            // Two peaks, at indices 1 and 3, are found; with AMP, TRC receives their x values
            // ordered by amplitude, -30 before -50. UserTraces 0 and 2 are the A and C traces
            // here.
            Assert.Equal("2", _host.Query("PEAKS TRC,TRA,AMP;"));
            double[] x = Engine.UserTraces[0].Result.X;
            Assert.Equal(new[] { x[3], x[1] }, Engine.UserTraces[2].Result.Y.Take(2));
            Assert.Equal("2", _host.Query("PEAKS TRC,TRA,FRQ;"));
            Assert.Equal(new[] { x[1], x[3] }, Engine.UserTraces[2].Result.Y.Take(2));

            // An unknown trace name answers "0"; PKPOS then reports the new maximum at index 3 as
            // 4.
            Assert.Equal("0", _host.Query("MEAN FOO?;"));
            Assert.Equal("4", _host.Query("PKPOS TRA;"));
        }
    }
}
