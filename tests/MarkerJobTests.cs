/*
 * Sweeps the emulated analyzer over the input tone and checks marker commands for each emulated
 * model: peak searches, delta markers, the counter, readback formats, marker-to functions, peak
 * excursion, marker bandwidth and occupied bandwidth. Most tests go through Sweep, which sends a
 * fixed preamble, the test's settings, a 10 kHz RBW and then TS, so markers are placed on a
 * finished trace. A few checks read their effect through the host's SCPI hook, and one adds a tone
 * to the measurement engine.
 */
using System;
using Agilent.SA.GPSA;
using Agilent.SA.Measurements;
using Keysight.Ccl.Api.UI.Scpi.IO;
using Agilent.SA.InstInterfaces;
using Agilent.SA.ScpiServer;
using Xunit;

namespace Agilent.SA.Rlbc.Tests
{
    /// <summary>
    /// Markers, marker functions and marker bandwidths (jobs J13-J15) on the swept input tone
    /// (50 MHz, -25 dBm), with an RBW set so that the tone has one highest trace point.
    /// </summary>
    [Collection("RLC")]
    public class MarkerJobTests
    {
        readonly RlbcHost _host;

        public MarkerJobTests(RlbcHost host)
        {
            _host = host;
        }

        double Number(string query)
        {
            return double.Parse(_host.Query(query));
        }

        /// <summary>
        /// TS comes last so the sweep runs with every setting applied; MKOFF ALL and MKTYPE PSN
        /// come first so that markers from an earlier test do not carry over.
        /// </summary>
        void Sweep(LegacyEmulationMode model, string settings)
        {
            _host.Select(model);
            _host.Send("SNGLS;MKOFF ALL;MKTYPE PSN;" + settings + ";RB 10KZ;TS;");
        }

        [Theory]
        [InlineData(LegacyEmulationMode.HP8563E)]
        [InlineData(LegacyEmulationMode.HP8566B)]
        [InlineData(LegacyEmulationMode.HP8594E)]
        public void PeakSearchFindsTheToneAndMarkerToCenterMovesThere(LegacyEmulationMode model)
        {
            Sweep(model, "CF 48MZ;SP 10MZ");
            // From 45 MHz the peak search lands on the 50 MHz tone; the amplitude is compared to
            // one decimal place, and MKCF then moves the center to the marker.
            _host.Send("MKN 45MZ;MKPK HI;");
            Assert.Equal(50e6, Number("MKF?;"));
            Assert.Equal(-25, Number("MKA?;"), 1);
            _host.Send("MKCF;");
            Assert.Equal(50e6, Number("CF?;"));
        }

        /// <summary>
        /// Marker searches and moves while the instrument sweeps continuously, as after a
        /// preset: every reply comes back within the bounded wait of a query, and no sweep
        /// undoes a move.
        /// </summary>
        [Fact]
        public void MarkersAnswerWhileSweepingContinuously()
        {
            _host.Select(LegacyEmulationMode.HP8563E);
            // Twenty rounds of search and delta moves run while sweeping, and each query must
            // return the value just set, so no sweep in between may reset the marker.
            _host.Send("CONTS;MKOFF ALL;CF 50MZ;SP 1MZ;RB 10KZ;");
            for (int i = 0; i < 20; i++)
            {
                _host.Send("MKN 49.8MZ;MKPK HI;");
                Assert.Equal(50e6, Number("MKF?;"));
                _host.Send("MKD 100KZ;");
                Assert.Equal(100e3, Number("MKD?;"));
            }
            _host.Send("SNGLS;MKOFF ALL;");
        }

        [Theory]
        [InlineData(LegacyEmulationMode.HP8563E, "-5.25883820070E13")]
        [InlineData(LegacyEmulationMode.HP8566B, "0")]
        [InlineData(LegacyEmulationMode.HP8594E, "0")]
        public void DeltaMarkerReadsRelativeToWhereItStarted(LegacyEmulationMode model, string deltaOfNormalMarker)
        {
            Sweep(model, "CF 50MZ;SP 1MZ");
            _host.Send("MKN 50MZ;");
            // 856x answers a constant for a normal marker; the others turn it into a delta marker.
            Assert.Equal(deltaOfNormalMarker, _host.Query("MKD?;"));
            // MKD alone makes a delta marker that reads 0; MKD 100KZ moves it 100 kHz above the
            // tone, where the level is below -50, while MKN? gives its absolute 50.1 MHz.
            _host.Send("MKD;");
            Assert.Equal(0, Number("MKD?;"));
            _host.Send("MKD 100KZ;");
            Assert.Equal(100e3, Number("MKD?;"));
            Assert.True(Number("MKA?;") < -50);
            Assert.Equal(50.1e6, Number("MKN?;"));
        }

        [Theory]
        [InlineData(LegacyEmulationMode.HP8563E)]
        [InlineData(LegacyEmulationMode.HP8566B)]
        [InlineData(LegacyEmulationMode.HP8594E)]
        public void DeltaAmplitudeFindsTheLevelOnTheTrace(LegacyEmulationMode model)
        {
            Sweep(model, "CF 50MZ;SP 1MZ");
            // MKA -3 moves the delta marker to the point 3 dB below the peak, 4 to 7 kHz lower in
            // frequency, where it reads between -4 and -1.
            _host.Send("MKPK HI;MKD;MKA -3;");
            Assert.InRange(Number("MKD?;"), -7e3, -4e3);
            Assert.InRange(Number("MKA?;"), -4, -1);
            // A level the trace never reaches: the middle point, here the reference.
            _host.Send("MKA 10;");
            Assert.Equal(0, Number("MKD?;"));
            _host.Send("MKOFF ALL;");
        }

        [Theory]
        [InlineData(LegacyEmulationMode.HP8563E)]
        [InlineData(LegacyEmulationMode.HP8568B)]
        public void CounterReadsTheToneToItsResolution(LegacyEmulationMode model)
        {
            Sweep(model, "CF 50MZ;SP 1MZ");
            // With a 1 kHz counter resolution, the marker at 50.0003 MHz reads the tone as 50 MHz;
            // after MC0, MKF? gives the marker position again.
            _host.Send("MKN 50.0003MZ;TS;MKFCR 1KZ;MKFC ON;");
            Assert.Equal(50e6, Number("MKF?;"));
            _host.Send("MC0;");
            Assert.Equal(50.0003e6, Number("MKF?;"));
        }

        /// <summary>
        /// For the same trace, tracking and active-marker settings, the 8563E answers with numbers
        /// and the 8566B with words.
        /// </summary>
        [Theory]
        [InlineData(LegacyEmulationMode.HP8563E, "2", "1", "0", "1")]
        [InlineData(LegacyEmulationMode.HP8566B, "TRB", "ON", "OFF", "2")]
        public void MarkerSettingsReadBack(LegacyEmulationMode model, string traceB, string on, string off, string secondMarker)
        {
            Sweep(model, "CF 50MZ;SP 1MZ");
            _host.Send("MKN 50MZ;MKTRACE TRB;");
            Assert.Equal(traceB, _host.Query("MKTRACE?;"));
            _host.Send("MKTRACE TRA;MKTRACK ON;");
            Assert.Equal(on, _host.Query("MKTRACK?;"));
            _host.Send("MT0;");
            Assert.Equal(off, _host.Query("MKTRACK?;"));
            _host.Send("MKREAD PER;MKTYPE AMP;MKP 100;");
            Assert.Equal("PER", _host.Query("MKREAD?;"));
            Assert.Equal("AMP", _host.Query("MKTYPE?;"));
            Assert.Equal("100", _host.Query("MKP?;"));
            _host.Send("MKREAD FRQ;MKTYPE PSN;MKACT 2;");
            Assert.Equal(secondMarker, _host.Query("MKACT?;"));
            _host.Send("MKACT 1;MKOFF ALL;");
        }

        [Fact]
        public void MarkerTimeIsAPointOfTheSweep()
        {
            // A 100 ms sweep over 49.5 to 50.5 MHz puts 25 ms a quarter of the way through, at
            // 49.5 + 0.25 = 49.75 MHz.
            Sweep(LegacyEmulationMode.HP8566B, "CF 50MZ;SP 1MZ;ST 100MS");
            _host.Send("MKT 25MS;");
            Assert.Equal(49.75e6, Number("MKF?;"));
            Assert.Equal(25e-3, Number("MKT?;"));
            // In zero span the marker keeps its time, and a 20 ms delta makes MKDR? read 50, which
            // is 1 / 0.02 s.
            _host.Send("SP 0HZ;TS;MKT 30MS;");
            Assert.Equal(30e-3, Number("MKT?;"));
            _host.Send("MKD 20MS;");
            Assert.Equal(50, Number("MKDR?;"));
            _host.Send("MKOFF ALL;SP 1MZ;");
        }

        [Fact]
        public void MarkerOffAndTableOn8566()
        {
            Sweep(LegacyEmulationMode.HP8566B, "CF 50MZ;SP 1MZ");
            _host.Send("MKN 50MZ;MKOFF ALL;");
            // With the markers off, both frequency queries return the same all-nines text.
            Assert.Equal("999999999999", _host.Query("MKF?;"));
            Assert.Equal("999999999999", _host.Query("MF;"));
            // MTON and MTOFF are checked through the host's SCPI marker table query.
            IGpibHook scpi = InstrumentServiceProvider.GetService<IScpiServer>().GpibHook;
            _host.Send("MTON;");
            Assert.Equal("1", scpi.QueryScpi(":CALC:MARK:TABL?").Trim());
            _host.Send("MTOFF;");
            Assert.Equal("0", scpi.QueryScpi(":CALC:MARK:TABL?").Trim());
        }

        [Fact]
        public void MarkerCommandErrorsOn856x()
        {
            Sweep(LegacyEmulationMode.HP8563E, "CF 50MZ;SP 1MZ");
            // Empties the error buffer so that each ERR? below reflects only the command just
            // before it.
            _host.Query("ERR?;");
            // The shorter command is found after a longer one (MKNOISE) fails: MKN OA.
            _host.Send("MKN 50MZ;");
            Assert.Equal(50e6, Number("MKNOA;"));
            Assert.Equal("0", _host.Query("ERR?;"));
            // Active marker 9 and trace TRD are each refused with 112.
            _host.Send("MKACT 9;");
            Assert.Equal("112", _host.Query("ERR?;"));
            _host.Send("MKTRACE TRD;");
            Assert.Equal("112", _host.Query("ERR?;"));
        }

        [Theory]
        [InlineData(LegacyEmulationMode.HP8563E)]
        [InlineData(LegacyEmulationMode.HP8566B)]
        public void NextPeaksAndMinimum(LegacyEmulationMode model)
        {
            // A second tone at 52 MHz and -40 dBm is added under a lock on the engine, and the
            // finally block removes index 1, so the list is restored even when an assert fails.
            GpsaEngine engine = ((GPSAMeasurement)_host.App.CurrentMeasurement).Engine;
            lock (engine)
                engine.Tones.Add(new CwTone(52e6, -40));
            try
            {
                Sweep(model, "CF 50MZ;SP 10MZ");
                // From the main peak, NH goes to the 52 MHz tone, NL goes back to 50 MHz and NR
                // returns to 52 MHz; E1;KSK keeps the marker there, and MKMIN finds a point below
                // -80.
                _host.Send("MKPK HI;MKPK NH;");
                Assert.Equal(52e6, Number("MKF?;"));
                _host.Send("MKPK NL;");
                Assert.Equal(50e6, Number("MKF?;"));
                _host.Send("MKPK NR;");
                Assert.Equal(52e6, Number("MKF?;"));
                _host.Send("E1;KSK;");
                Assert.Equal(52e6, Number("MKF?;"));
                _host.Send("MKMIN;");
                Assert.True(Number("MKA?;") < -80);
            }
            finally
            {
                lock (engine)
                    engine.Tones.RemoveAt(1);
            }
        }

        [Fact]
        public void MarkerToFunctions()
        {
            Sweep(LegacyEmulationMode.HP8566B, "CF 48MZ;SP 10MZ;RL 0DM");
            // E2 after the peak centers at 50 MHz without changing the 10 MHz span, and MKSS sets
            // the step to the marker's 50 MHz.
            _host.Send("MKPK HI;E2;");
            Assert.Equal(50e6, Number("CF?;"));
            Assert.Equal(10e6, Number("SP?;"));
            _host.Send("SS 1MZ;MKSS;");
            Assert.Equal(50e6, Number("SS?;"));
            // MKRL and E4 each set the reference level to the peak, about -25.
            _host.Send("MKRL;");
            Assert.Equal(-25, Number("RL?;"), 1);
            _host.Send("RL 0DM;E4;");
            Assert.Equal(-25, Number("RL?;"), 1);
            // With a 2 MHz delta from the 50 MHz peak, MKMCF centers halfway between the markers
            // at 51 MHz, and MKSP makes the span the 2 MHz between them around that center.
            _host.Send("MKPK HI;MKD 2MZ;MKMCF;");
            Assert.Equal(51e6, Number("CF?;"));
            _host.Send("CF 50MZ;TS;MKPK HI;MKD 2MZ;MKSP;");
            Assert.Equal(2e6, Number("SP?;"));
            Assert.Equal(51e6, Number("CF?;"));
        }

        [Theory]
        [InlineData(LegacyEmulationMode.HP8563E, true)]
        [InlineData(LegacyEmulationMode.HP8566B, false)]
        public void PeakExcursionAndThreshold(LegacyEmulationMode model, bool keepsThreshold)
        {
            _host.Select(model);
            // MKPX UP steps the excursion from 10 to 20 dB.
            _host.Send("LG 10DB;MKPX 10DB;");
            Assert.Equal(10, Number("MKPX?;"));
            _host.Send("MKPX UP;");
            Assert.Equal(20, Number("MKPX?;"));
            // Only 856x keeps a threshold.
            double before = Number("MKPT?;");
            _host.Send("MKPX 6DB;MKPT -50DM;");
            Assert.Equal(keepsThreshold ? -50 : before, Number("MKPT?;"));
            _host.Send("MKPT -130DM;");
        }

        [Fact]
        public void NoiseMarkerAndDetectorKeys()
        {
            Sweep(LegacyEmulationMode.HP8566B, "CF 50MZ;SP 1MZ");
            // The noise marker reads back ON with detector SMP; KSM keeps SMP, and KSL selects
            // NRM.
            _host.Send("MKN 50MZ;MKNOISE ON;");
            Assert.Equal("ON", _host.Query("MKNOISE?;"));
            Assert.Equal("SMP", _host.Query("DET?;"));
            _host.Send("MKNOISE OFF;");
            Assert.Equal("OFF", _host.Query("MKNOISE?;"));
            _host.Send("KSM;");
            Assert.Equal("SMP", _host.Query("DET?;"));
            _host.Send("KSL;");
            Assert.Equal("NRM", _host.Query("DET?;"));
        }

        [Fact]
        public void PeakPowerReadsTheMarkerAndAdjustGoesToTheHost()
        {
            Sweep(LegacyEmulationMode.HP8566B, "CF 50MZ;SP 1MZ");
            // With the marker on the peak, PP makes FPKA read about -25; FPKAJ passes its value to
            // the host, where :POW:PADJ? reads it back.
            _host.Send("MKPK HI;PP;");
            Assert.Equal(-25, Number("FPKA;"), 1);
            _host.Send("FPKAJ 10MHZ;");
            IGpibHook scpi = InstrumentServiceProvider.GetService<IScpiServer>().GpibHook;
            Assert.Equal(10e6, double.Parse(scpi.QueryScpi(":POW:PADJ?")));
        }

        [Theory]
        [InlineData(LegacyEmulationMode.HP8563E)]
        [InlineData(LegacyEmulationMode.HP8566B)]
        [InlineData(LegacyEmulationMode.HP8594E)]
        public void MarkerBandwidthOfTheTone(LegacyEmulationMode model)
        {
            Sweep(model, "CF 50MZ;SP 1MZ");
            // Starting from 49.8 MHz, MKBW 3? finds a 3 dB bandwidth of 10 to 13 kHz with the 10
            // kHz RBW.
            _host.Send("MKN 49.8MZ;");
            double bw = Number("MKBW 3?;");
            Assert.InRange(bw, 10e3, 13e3);
            // The markers are left on the 3 dB points.
            Assert.Equal(bw, Number("MKD?;"), 0);
            // Not found: the span, and in zero span 0.
            _host.Send("MKOFF ALL;MKN 50MZ;");
            // A 100 dB level is never found, so the reply is the 1 MHz span.
            Assert.Equal(1e6, Number("MKBW 100?;"));
            _host.Send("SP 0HZ;TS;");
            Assert.Equal("0", _host.Query("MKBW 3?;"));
            _host.Send("MKOFF ALL;SP 1MZ;");
        }

        [Fact]
        public void OccupiedBandwidth()
        {
            Sweep(LegacyEmulationMode.HP8566B, "CF 50MZ;SP 1MZ");
            // After OCCUP 99, PWRBW gives 15 to 25 kHz and leaves the marker about half that width
            // above 50 MHz, within 3 kHz.
            _host.Send("OCCUP 99;");
            Assert.Equal(99, Number("OCCUP?;"));
            double obw = Number("PWRBW TRA,99?;");
            Assert.InRange(obw, 15e3, 25e3);
            Assert.InRange(Number("MKN?;") - 50e6, obw / 2 - 3e3, obw / 2 + 3e3);
            _host.Send("MKN 49.9MZ;MKD 200KZ;");
            // A delta window from 49.9 to 50.1 MHz holds the tone, so DELMKBW matches PWRBW, and
            // the 80 percent bandwidth is narrower.
            Assert.Equal(obw, Number("DELMKBW TRA,99?;"));
            Assert.True(Number("PWRBW TRA,80?;") < obw);
            // No delta, no bandwidth.
            _host.Send("MKN 50MZ;MKD;");
            Assert.Equal(0, Number("DELMKBW?;"));
            _host.Send("OCCUP 99.99;MKOFF ALL;");
        }
    }
}
