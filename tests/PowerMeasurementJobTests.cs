/*
 * Exercises the legacy power commands on the simulated input through the shared host: adjacent
 * channel power settings and runs, channel power, mean power and carrier power. The constants
 * build the setup in layers. Level fixes the trace, detector, units, scale, center and resolution
 * bandwidth. Sweep adds a 500 kHz span and one taken sweep. AcpSetup puts the adjacent channel
 * settings in the current state with one alternate channel. A refused run shows up as a result
 * that equals one read before it.
 */
using Agilent.SA.GPSA;
using Xunit;

namespace Agilent.SA.Rlbc.Tests
{
    /// <summary>
    /// Adjacent channel power, channel power, mean and carrier power, measured on the swept
    /// simulated input (one tone at 50 MHz and -25 dBm, at the center here).
    /// </summary>
    [Collection("RLC")]
    public class PowerMeasurementJobTests
    {
        /// <summary>
        /// Single sweep mode on a cleared trace A with video averaging off, so the trace read later
        /// is the one that TS takes.
        /// </summary>
        const string Level = "SNGLS;CLRW TRA;VAVG OFF;DET POS;AUNITS DBM;RL 0DM;LG 10DB;CF 50MZ;RB 10KZ;";
        const string Sweep = Level + "SP 500KZ;TS;";
        /// <summary>
        /// The 30 kHz channel width sets the span limit at 25 × 30 kHz = 750 kHz. The 500 kHz span
        /// of Sweep fits under it, and 1 MHz is over it.
        /// </summary>
        const string AcpSetup = "ACPMSTATE CURR;ACPFRQWT OFF;ACPALTCH 1;ACPSP 100KZ;ACPBW 30KZ;";
        readonly RlbcHost _host;

        public PowerMeasurementJobTests(RlbcHost host)
        {
            _host = host;
        }

        /// <summary>
        /// A null reply from Query makes double.Parse throw, which fails the test.
        /// </summary>
        double Value(string query)
        {
            return double.Parse(_host.Query(query));
        }

        [Theory]
        [InlineData(LegacyEmulationMode.HP8563E)]
        [InlineData(LegacyEmulationMode.HP8566B)]
        [InlineData(LegacyEmulationMode.HP8594E)]
        public void AcpSettingsStepClampAndReadBack(LegacyEmulationMode model)
        {
            _host.Select(model);
            _host.Send("ACPSP 100KZ;ACPSP UP;");
            // UP adds a tenth, taking 100 kHz to 110 kHz. DN from there takes a tenth of the
            // current value, giving 99 kHz rather than 100 kHz.
            Assert.Equal(110e3, Value("ACPSP?;"));
            _host.Send("ACPSP DN;");
            Assert.Equal(99e3, Value("ACPSP?;"));
            _host.Send("ACPSP 10HZ;");
            // 10 Hz is clamped up to the lowest spacing, 100 Hz.
            Assert.Equal(100, Value("ACPSP?;"));
            _host.Send("ACPBW 30KZ;ACPBW DN;");
            // Bandwidth steps the same way: 30 kHz down a tenth is 27 kHz. A request of 100 GHz is
            // clamped to 50 GHz.
            Assert.Equal(27e3, Value("ACPBW?;"));
            _host.Send("ACPBW 100GZ;");
            Assert.Equal(50e9, Value("ACPBW?;"));
            _host.Send("ACPALTCH 2;ACPALPHA 5;ACPBRPER 10MS;ACPBRWID 500US;ACPT 2SC;ACPFRQWT RRCOS;ACPMSTATE DFLT;");
            Assert.Equal("2", _host.Query("ACPALTCH?;"));
            // Out-of-range values are clamped, not refused: alpha 5 reads back as 1, and ACPT 2 s
            // reads back as 1 s.
            Assert.Equal(1, Value("ACPALPHA?;"));
            Assert.Equal(10e-3, Value("ACPBRPER?;"));
            Assert.Equal(500e-6, Value("ACPBRWID?;"));
            Assert.Equal(1, Value("ACPT?;"));
            Assert.Equal("RRCOS", _host.Query("ACPFRQWT?;"));
            Assert.Equal("DFLT", _host.Query("ACPMSTATE?;"));
            _host.Send("ACPT 0.1US;ACPFRQWT OFF;ACPMSTATE CURR;");
            // At the low end, 0.1 µs reads back as 1 µs. Weighting and state are then put back as
            // AcpSetup has them.
            Assert.Equal(1e-6, Value("ACPT?;"));
            Assert.Equal("CURR", _host.Query("ACPMSTATE?;"));
        }

        [Fact]
        public void BadPowerArgumentsAreCommandErrors()
        {
            _host.Select(LegacyEmulationMode.HP8563E);
            _host.Send("ACPALTCH 1;ACPMSTATE CURR;");
            // Each bad argument is sent alone: three alternate channels, an unknown state, an
            // unknown weighting, and a channel power query on TRC.
            foreach (string bad in new[] { "ACPALTCH 3;", "ACPMSTATE XX;", "ACPFRQWT GAUSS;", "CHANPWR TRC,30KZ?;" })
            {
                // Reading ERR? first empties the error, so the next read reports only the bad
                // command.
                _host.Query("ERR?;");
                _host.Send(bad);
                Assert.Equal("112", _host.Query("ERR?;"));
            }
            // The refused arguments leave the settings made before the loop.
            Assert.Equal("1", _host.Query("ACPALTCH?;"));
            Assert.Equal("CURR", _host.Query("ACPMSTATE?;"));
        }

        [Fact]
        public void AcpMeasuresTheToneAndNeighboursFarBelow()
        {
            _host.Select(LegacyEmulationMode.HP8563E);
            _host.Send(Sweep + AcpSetup + "ACPMEAS;");
            // The third argument is a tolerance, so the main channel must read within 1 dB of the
            // tone's -25 dBm.
            Assert.Equal(-25, Value("ACPPWRTX?;"), 1.0);
            string[] results = _host.Query("ACPRSLTS?;").Split(',');
            // With one alternate channel there are four comma-separated values, and the first two
            // match ACPLOWER and ACPUPPER below.
            Assert.Equal(4, results.Length);
            foreach (string r in results)
                Assert.True(double.Parse(r) < -50, r);
            Assert.Equal(double.Parse(results[0]), Value("ACPLOWER?;"));
            Assert.Equal(double.Parse(results[1]), Value("ACPUPPER?;"));
            Assert.Equal(System.Math.Max(double.Parse(results[0]), double.Parse(results[1])), Value("ACPMAX?;"));

            // The run uses root-raised-cosine weighting with alpha 0.22 and 40 µs. The weighting
            // is switched off again afterward, as AcpSetup had it.
            _host.Send("ACPFRQWT RRCOS;ACPALPHA 0.22;ACPT 40US;ACPMEAS;ACPFRQWT OFF;");
            Assert.Equal(-25, Value("ACPPWRTX?;"), 1.0);
            Assert.True(Value("ACPUPPER?;") < -50);
        }

        [Fact]
        public void AcpComputeReadsTheTraceAsItIs()
        {
            _host.Select(LegacyEmulationMode.HP8563E);
            // Without a new sweep the 10 kHz trace is read against a 30 kHz noise bandwidth.
            _host.Send(Sweep + AcpSetup + "RB 30KZ;ACPCOMPUTE;");
            // The range fits a drop of 10·log10(3), about 4.8 dB, from -25 dBm to roughly -29.8
            // dBm.
            Assert.InRange(Value("ACPPWRTX?;"), -31, -28);
            _host.Send("ACPMEAS;");
            // ACPMEAS sweeps again at 30 kHz, so the reading comes back to the tone's level.
            Assert.Equal(-25, Value("ACPPWRTX?;"), 1.0);
        }

        [Fact]
        public void AcpDefaultStateMeasuresAndRestoresTheSpan()
        {
            _host.Select(LegacyEmulationMode.HP8563E);
            // In the current state this span is over 25 channel widths and the run is refused;
            // the default state sets its own span and bandwidths.
            _host.Send(Level + "SP 1MZ;TS;" + AcpSetup + "ACPALTCH 0;ACPMSTATE DFLT;ACPMEAS;ACPMSTATE CURR;");
            Assert.Equal(-25, Value("ACPPWRTX?;"), 2.5);
            Assert.True(Value("ACPLOWER?;") < -50);
            // After the default-state run and the switch back to the current state, the span is
            // the 1 MHz set before the run.
            Assert.Equal(1e6, Value("SP?;"));
        }

        [Fact]
        public void AcpRefusedSettingsKeepTheLastResults()
        {
            _host.Select(LegacyEmulationMode.HP8563E);
            _host.Send(Sweep + AcpSetup + "ACPMEAS;");
            string results = _host.Query("ACPRSLTS?;");
            _host.Send("CF 50.1MZ;SP 1MZ;ACPMEAS;");          // span too big
            _host.Send("SP 200KZ;ACPMEAS;");                  // span too small
            _host.Send("SP 500KZ;RB 100KZ;ACPMEAS;");         // RBW over the channel width
            _host.Send("ACPBW 1KZ;ACPMSTATE DFLT;ACPMEAS;ACPMSTATE CURR;"); // refused after the default settings
            // None of the four refused runs changes the results string. The refused default-state
            // run also leaves the last span set, 500 kHz.
            Assert.Equal(results, _host.Query("ACPRSLTS?;"));
            Assert.Equal(500e3, Value("SP?;"));
        }

        [Fact]
        public void ChannelPowerOfTheNamedTrace()
        {
            _host.Select(LegacyEmulationMode.HP8563E);
            _host.Send(Sweep);
            Assert.Equal(-25, Value("CHANPWR TRA,30KZ?;"), 1.0);
            // Trace B keeps the tone; trace A is swept where the tone is not.
            _host.Send("CLRW TRB;TS;VIEW TRB;CF 51MZ;TS;CF 50MZ;");
            Assert.Equal(-99.99, Value("CHANPWR TRA,30KZ?;"));
            Assert.Equal(-25, Value("CHANPWR TRB,30KZ?;"), 1.0);
            _host.Send("CLRW TRA;BLANK TRB;CHPWRBW 25KZ;");
            // Trace A is cleared to write and trace B is blanked, so later sweeps use trace A
            // alone.
            Assert.Equal(25e3, Value("CHPWRBW?;"));
        }

        [Fact]
        public void MeanPowerOverThePointsNearThePeak()
        {
            _host.Select(LegacyEmulationMode.HP8563E);
            _host.Send(Sweep);
            // The number after the trace is how many points near the peak are averaged. Three
            // points give -28 to -25 dBm.
            double nearPeak = Value("MEANPWR TRA,3?;");
            Assert.InRange(nearPeak, -28, -25);
            // Without a trace name, the query reads trace A.
            Assert.Equal(nearPeak, Value("MEANPWR 3?;"));
            double twenty = Value("MEANPWR?;");
            // Twenty points take in more of the tone's skirt, so their mean is at least 0.5 dB
            // under the three-point mean.
            Assert.InRange(twenty, -40, nearPeak - 0.5);
            // The query with no arguments equals TRA,20, so 20 points is what it averages.
            Assert.Equal(twenty, Value("MEANPWR TRA,20?;"));
            // The test expects 100 and 150 points to give the same mean.
            Assert.Equal(Value("MEANPWR TRA,100?;"), Value("MEANPWR TRA,150?;"));
            Assert.True(Value("MEANPWR TRA,100?;") < twenty);
        }

        [Fact]
        public void CarrierPowerOnlyInZeroSpan()
        {
            _host.Select(LegacyEmulationMode.HP8563E);
            // Span 0 takes a zero-span trace at the 50 MHz center, where CARRON reads the tone's
            // level.
            _host.Send(Level + "SP 0;TS;");
            Assert.Equal(-25, Value("CARRON TRA?;"), 1.0);
            // CARRON without a trace name reads trace A.
            Assert.Equal(-25, Value("CARRON?;"), 1.0);
            // No point lies 20 dB under the carrier, so carrier-off reads the lowest point.
            Assert.Equal(-25, Value("CARROFF TRA?;"), 1.0);
            // Trace B held from a span: carrier-off averages its points 20 dB under the tone.
            _host.Send("CLRW TRB;SP 500KZ;TS;VIEW TRB;SP 0;TS;");
            Assert.InRange(Value("CARROFF TRB?;"), -100, -45);
            // Back in a 500 kHz span, both carrier queries read -99.99 instead of the tone's
            // level.
            _host.Send("BLANK TRB;SP 500KZ;TS;");
            Assert.Equal(-99.99, Value("CARRON?;"));
            Assert.Equal(-99.99, Value("CARROFF TRA?;"));
        }
    }
}
