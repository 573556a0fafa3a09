/*
 * Covers the display line, threshold, screen settings, title and limit lines on the shared host,
 * checked through GPIB replies and two other routes. P reads a parameter from the current
 * measurement's data dictionary. Scpi sends a SCPI query straight to the instrument's dispatcher,
 * bypassing the legacy command path. Tests that change lasting state restore it in finally blocks,
 * often with IP, TH OFF, LIMIPURGE or CONTS.
 */
using System;
using System.Linq;
using Agilent.SA.GPSA;
using Agilent.SA.InstInterfaces;
using Agilent.SA.ScpiServer;
using Keysight.SA.Data;
using Xunit;

namespace Agilent.SA.Rlbc.Tests
{
    /// <summary>Display line and threshold, display settings and limit lines.</summary>
    [Collection("RLC")]
    public class DisplayLimitJobTests
    {
        readonly RlbcHost _host;

        public DisplayLimitJobTests(RlbcHost host)
        {
            _host = host;
        }

        /// <summary>
        /// Returns null both for a missing key and for a value that is not a T.
        /// </summary>
        T P<T>(string key) where T : class
        {
            return _host.App.CurrentMeasurement.DataDictionary[key] as T;
        }

        static string Scpi(string query)
        {
            return ((Agilent.SA.ScpiServer.ScpiServer)InstrumentServiceProvider.GetService<IScpiServer>()).Dispatcher.Execute(query);
        }

        [Theory]
        [InlineData(LegacyEmulationMode.HP8563E, "DL DN;DL DN;")]
        [InlineData(LegacyEmulationMode.HP8566B, "DL DN DN;")]
        [InlineData(LegacyEmulationMode.HP8591E, "DL DN DN;")]
        public void DisplayLineSetsStepsByDivisionAndSwitches(LegacyEmulationMode model, string twoDown)
        {
            _host.Select(model);
            // Turning the line off before setting it shows that setting a level also switches it
            // on.
            _host.Send("AUNITS DBM;RL 0DM;LG 10DB;DL OFF;DL -30DM;");
            Assert.Equal("-30.00", _host.Query("DL?;"));
            Assert.Equal("ON", _host.Query("DLE?;"));
            // Steps are one 10 dB division: -30 up to -20, then two down to -40. 8563E takes two
            // separate DN commands where the others take "DN DN" in one.
            _host.Send("DL UP;");
            Assert.Equal("-20.00", _host.Query("DL?;"));
            _host.Send(twoDown);
            Assert.Equal("-40.00", _host.Query("DL?;"));
            _host.Send("DL OFF;");
            Assert.Equal("OFF", _host.Query("DLE?;"));
            // L0 turns the line off even after DLE ON.
            _host.Send("DLE ON;L0;");
            Assert.Equal("OFF", _host.Query("DLE?;"));
        }

        [Fact]
        public void DisplayLineUnitsByFamily()
        {
            // Up to 8565 a bare DB is dBm; above, the level is taken in the display's units.
            _host.Select(LegacyEmulationMode.HP8563E);
            // On 8563E a bare DB level is stored as -30 dBm.
            _host.Send("DL -30DB;");
            Assert.Equal(-30, P<IDoubleParameter>("DisplayLineValue").Value, 6);
            _host.Select(LegacyEmulationMode.HP8566B);
            // On 8566B the dBmV level is converted to dBm: 20 - 10·log10(50000) ≈ 20 - 46.99 =
            // -26.99.
            _host.Send("AUNITS DBMV;DL 20DBMV;");
            Assert.Equal(20 - 10 * Math.Log10(50000), P<IDoubleParameter>("DisplayLineValue").Value, 6);
            _host.Send("AUNITS DBM;");
        }

        [Fact]
        public void LineAndThresholdFollowReferenceAndScaleOn856x()
        {
            _host.Select(LegacyEmulationMode.HP8563E);
            try
            {
                // On 8563E the line and threshold keep their distance in divisions from the
                // reference. Raising it 10 dB moves -40 to -30 and -60 to -50.
                _host.Send("AUNITS DBM;RL 0DM;LG 10DB;MKPT -130;DL -40DM;TH -60DM;RL 10DM;");
                Assert.Equal("-30.00", _host.Query("DL?;"));
                Assert.Equal(-50, P<IDoubleParameter>("PeakThreshold").Value, 6);
                // At 5 dB per division the same division counts give 10 - 4×5 = -10 for the line
                // and 10 - 6×5 = -20 for the threshold.
                _host.Send("LG 5DB;");
                Assert.Equal("-10.00", _host.Query("DL?;"));
                Assert.Equal(-20, P<IDoubleParameter>("PeakThreshold").Value, 6);
            }
            finally
            {
                _host.Send("TH OFF;");
            }
            // Above 8565 the router moves the line with the reference level; the threshold stays.
            _host.Select(LegacyEmulationMode.HP8566B);
            // Lowering the reference by 10 dB moves the 8566B line from -40 to -50, while the
            // threshold stays at -60.
            _host.Send("AUNITS DBM;RL 0DM;LG 10DB;DL -40DM;TH -60DM;RL -10DM;T0;");
            Assert.Equal("-50.00", _host.Query("DL?;"));
            Assert.Equal("-60.00", _host.Query("TH?;"));
        }

        [Theory]
        [InlineData(LegacyEmulationMode.HP8563E)]
        [InlineData(LegacyEmulationMode.HP8566B)]
        [InlineData(LegacyEmulationMode.HP8591E)]
        public void ThresholdSetsStepsAndSwitches(LegacyEmulationMode model)
        {
            _host.Select(model);
            // Fetched once and read after each command, so the asserts see the parameter's live
            // value.
            IBooleanParameter on = P<IBooleanParameter>("PeakThresholdOn");
            try
            {
                // TH UP steps one 10 dB division, from -60 to -50.
                _host.Send("AUNITS DBM;LG 10DB;TH -60DM;TH UP;");
                Assert.Equal("-50.00", _host.Query("TH?;"));
                _host.Send("THE ON;");
                Assert.Equal("ON", _host.Query("THE?;"));
                Assert.True(on.Value);
                // T0 turns off both the threshold and its line state.
                _host.Send("T0;");
                Assert.False(on.Value);
                Assert.False(P<IBooleanParameter>("PeakThreshLineState").Value);
                _host.Send("THE OFF;");
                Assert.Equal("OFF", _host.Query("THE?;"));
            }
            finally
            {
                _host.Send("THE OFF;TH OFF;");
            }
        }

        [Fact]
        public void ThresholdClampsMarkerAndTraceOutputOn856x()
        {
            _host.Select(LegacyEmulationMode.HP8563E);
            try
            {
                // The peak of the -25 dBm tone and the noise below it are raised to -10 dBm.
                _host.Send("IP;RL 0DM;SNGLS;CF 50MZ;SP 10MZ;TS;MKPK HI;TH -10DM;");
                Assert.Equal("-10.00", _host.Query("MA;"));
                // With the threshold above the tone, every trace point is raised to -10, so the
                // largest is -10.
                Assert.Equal(-10, _host.Query("TRA?;").Split(',').Select(double.Parse).Max(), 6);
                _host.Send("TH OFF;");
                // Turning the threshold off returns the marker to the tone's -25 dBm.
                Assert.Equal("-25.00", _host.Query("MA;"));
            }
            finally
            {
                _host.Send("TH OFF;CONTS;");
            }
        }

        [Fact]
        public void BadDisplayLineAndThresholdArgumentsAreCommandErrors()
        {
            _host.Select(LegacyEmulationMode.HP8563E);
            // Empties the error queue so each following read shows only the error just caused.
            _host.Query("ERR?;");
            _host.Send("DLE 5;");
            Assert.Equal("112", _host.Query("ERR?;"));
            _host.Send("TH XX;");
            Assert.Equal("112", _host.Query("ERR?;"));
        }

        [Theory]
        [InlineData(LegacyEmulationMode.HP8563E, "0", "1")]
        [InlineData(LegacyEmulationMode.HP8566B, "OFF", "ON")]
        public void AnnotationGraticuleAndBlanking(LegacyEmulationMode model, string off, string on)
        {
            _host.Select(model);
            try
            {
                // KSp turns annotation on and KSo turns it off. The replies are "1"/"0" on 8563E
                // and "ON"/"OFF" on 8566B.
                _host.Send("IP;ANNOT OFF;");
                Assert.Equal(off, _host.Query("ANNOT?;"));
                _host.Send("KSp;");
                Assert.Equal(on, _host.Query("ANNOT?;"));
                _host.Send("KSo;");
                Assert.Equal(off, _host.Query("ANNOT?;"));
                // KSn turns the graticule on and KSm turns it off; GRAT? answers "1"/"0" on both
                // models.
                _host.Send("ANNOT ON;GRAT OFF;");
                Assert.Equal("0", _host.Query("GRAT?;"));
                _host.Send("KSn;");
                Assert.Equal("1", _host.Query("GRAT?;"));
                _host.Send("KSm;");
                Assert.Equal("0", _host.Query("GRAT?;"));
                // KSg blanks the display and KSh restores it, seen through the SCPI display-enable
                // query.
                _host.Send("GRAT ON;KSg;");
                Assert.Equal("0", Scpi(":DISP:ENAB?"));
                _host.Send("KSh;");
                Assert.Equal("1", Scpi(":DISP:ENAB?"));
                // Blanking turns annotation off and holds it off until a preset.
                Assert.Equal("1", _host.Query("FDSP?;"));
                _host.Send("FDSP OFF;ANNOT ON;KSp;");
                Assert.Equal("0", _host.Query("FDSP?;"));
                Assert.Equal(off, _host.Query("ANNOT?;"));
            }
            finally
            {
                // The preset in finally is what clears the blanking, as the FDSP reading of "1"
                // afterwards shows.
                _host.Send("IP;");
            }
            Assert.Equal("1", _host.Query("FDSP?;"));
        }

        [Fact]
        public void TitleTextReachesTheScreen()
        {
            _host.Select(LegacyEmulationMode.HP8566B);
            // TITLE text is upper-cased like every argument; KSE keeps its case.
            _host.Send("TITLE @Band Edge@;");
            Assert.Equal("\"BAND EDGE\"", Scpi(":DISP:ANN:TITL:DATA?"));
            _host.Send("KSE Mixed Case@;");
            Assert.Equal("\"Mixed Case\"", Scpi(":DISP:ANN:TITL:DATA?"));
        }

        [Fact]
        public void LimitSegmentsAreEditedAndTestedAgainstTheSweptTrace()
        {
            _host.Select(LegacyEmulationMode.HP8563E);
            try
            {
                // A purge and LIMIREL OFF start from an empty table of absolute frequencies.
                _host.Send("RL 0DM;SNGLS;CF 50MZ;SP 40MZ;TS;LIMIPURGE;LIMIREL OFF;");
                // Each SADD ... SDON block adds one point of upper and lower levels, and EDITDONE
                // ends the editing.
                _host.Send("SADD;LIMF 40MZ;LIMU -30DB;LIML -150DB;SDON;SADD;LIMF 60MZ;LIMU -30DB;LIML -150DB;SDON;EDITDONE;");
                Assert.Equal("40000000,60000000", _host.Query("LIMITQUERY XU1;"));
                Assert.Equal("-150,-150", _host.Query("LIMITQUERY YL2;"));
                // The flat -30 upper line lies below the -25 dBm tone, and the reply is 2.
                Assert.Equal("2", _host.Query("LIMIFAIL?;"));
                // Raising the first point lets the tone pass under the sloped line.
                _host.Send("SEDI 1;LIMU 0DB;SDON;EDITDONE;TS;");
                Assert.Equal("0,-30", _host.Query("LIMITQUERY YU1;"));
                Assert.Equal("0", _host.Query("LIMIFAIL?;"));
                // SEDI 2 edits the second point; its lower level becomes -20, and the test now
                // reports 1.
                _host.Send("SEDI 2;LIMTFL;LIMTSL;LIML -20DB;SDON;EDITDONE;TS;");
                Assert.Equal("-150,-20", _host.Query("LIMITQUERY YL1;"));
                Assert.Equal("1", _host.Query("LIMIFAIL?;"));
                // A flat segment holds its level up to the next point.
                _host.Send("SEDI 1;LIMTFL;LIMU -40DB;SDON;EDITDONE;TS;");
                Assert.Equal("40000000,60000000,60000000", _host.Query("LIMITQUERY XU1;"));
                Assert.Equal("-40,-40,-30", _host.Query("LIMITQUERY YU1;"));
                Assert.Equal("-150,-150,-20", _host.Query("LIMITQUERY YL1;"));
                Assert.Equal("2", _host.Query("LIMIFAIL?;"));
                // With no lines left, the reply is 0.
                _host.Send("LIMIPURGE;");
                Assert.Equal("0", _host.Query("LIMIFAIL?;"));
            }
            finally
            {
                _host.Send("LIMIPURGE;CONTS;");
            }
        }

        [Fact]
        public void RelativeLimitsFollowCenterAndAreSavedAndRecalled()
        {
            _host.Select(LegacyEmulationMode.HP8563E);
            try
            {
                // With LIMIREL ON the point frequencies are offsets from the center: ±10 MHz
                // around 50 MHz covers 40 to 60 MHz. The -30 upper line fails again there.
                _host.Send("RL 0DM;SNGLS;CF 50MZ;SP 40MZ;TS;LIMIPURGE;LIMIREL ON;");
                Assert.Equal("1", _host.Query("LIMIREL?;"));
                _host.Send("SADD;LIMF -10MZ;LIMU -30DB;LIML -150DB;SDON;SADD;LIMF 10MZ;LIMU -30DB;LIML -150DB;SDON;EDITDONE;");
                Assert.Equal("2", _host.Query("LIMIFAIL?;"));
                // Moving the center to 80 MHz moves the lines to 70 to 90 MHz, and the new sweep
                // passes.
                _host.Send("CF 80MZ;TS;");
                Assert.Equal("0", _host.Query("LIMIFAIL?;"));
                // The name is saved between % delimiters and recalled in quotes. After the recall,
                // the points come back as the original ±10 MHz offsets with their levels.
                _host.Send("LIMISAV %RelLim%;LIMIPURGE;LIMIREL OFF;");
                Assert.Equal("0", _host.Query("LIMIREL?;"));
                _host.Send("LIMIRCL \"RelLim\";");
                Assert.Equal("-10000000,10000000", _host.Query("LIMITQUERY XL1;"));
                Assert.Equal("-30,-30", _host.Query("LIMITQUERY YU1;"));
                Assert.Equal("-150,-150", _host.Query("LIMITQUERY YL1;"));
            }
            finally
            {
                _host.Send("LIMIPURGE;LIMIREL OFF;CONTS;");
            }
        }

        [Fact]
        public void BadLimitArgumentsAreCommandErrors()
        {
            _host.Select(LegacyEmulationMode.HP8563E);
            // LIMITQUERY on a purged table and a LIMIREL argument other than on or off are each
            // reported as error 112.
            _host.Send("LIMIPURGE;");
            _host.Query("ERR?;");
            _host.Send("LIMITQUERY XU1;");
            Assert.Equal("112", _host.Query("ERR?;"));
            _host.Send("LIMIREL 2;");
            Assert.Equal("112", _host.Query("ERR?;"));
        }
    }
}
