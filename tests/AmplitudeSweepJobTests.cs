/*
 * Tests drive the emulated legacy analyzer through the shared host: each one selects a model,
 * sends legacy command strings and compares the replies to that model's expected text. The host
 * comes from the "RLC" collection, so settings left by one test carry into the next. Several tests
 * therefore set every value they read, and end by putting back modes such as continuous sweep,
 * service requests off, normal detector or a -10 dBm mixer level. Expect compares exact strings,
 * so each model's number format, such as "1.0000E4" against "10000.0", is checked along with the
 * value.
 */
using Agilent.SA.GPSA;
using Agilent.SA.Types;
using Keysight.SA.Data;
using Xunit;

namespace Agilent.SA.Rlbc.Tests
{
    /// <summary>Amplitude, bandwidths, sweep and trigger, gating and detector, over GPIB.</summary>
    [Collection("RLC")]
    public class AmplitudeSweepJobTests
    {
        /// <summary>
        /// The same host instance is handed to every test class in the collection; nothing here
        /// disposes or resets it.
        /// </summary>
        readonly RlbcHost _host;

        public AmplitudeSweepJobTests(RlbcHost host)
        {
            _host = host;
        }

        /// <summary>
        /// Fails on any difference in text, including padding, exponent form and decimal places,
        /// not just on a different number.
        /// </summary>
        void Expect(string query, string reply)
        {
            Assert.Equal(reply, _host.Query(query));
        }

        [Theory]
        [InlineData(LegacyEmulationMode.HP8563E, "5", "-110,-10")]
        [InlineData(LegacyEmulationMode.HP8566B, "5.0000E0", "0,1000,-110,-10")]
        [InlineData(LegacyEmulationMode.HP8594E, "5.0000E0", "-110,-10")]
        public void ReferenceLevelSetsStepsAndTakesItsOffset(LegacyEmulationMode model, string offset, string mdu)
        {
            _host.Select(model);
            // KSA sets the amplitude units to dBm, as the units test below shows, and the zero
            // offset keeps earlier offsets out of the readings that follow.
            _host.Send("KSA;LG 10DB;ROFFSET 0DB;RL -20DM;");
            Expect("RL?;", "-20.00");
            // With LG at 10 dB, one step up moves the level by one division: -20 becomes -10.
            _host.Send("RL UP;");
            Expect("RL?;", "-10.00");
            // The span runs ten 10 dB divisions down from the -10 dBm reference, so its bottom is
            // -110. 8566B reports two more leading values than the other models.
            Expect("MDU?;", mdu);
            // A 5 dB offset adds to the displayed reference: -10 reads -5. Only 8563E prints the
            // offset without exponent form.
            _host.Send("ROFFSET 5DB;");
            Expect("ROFFSET?;", offset);
            Expect("RL?;", "-5.00");
            // KSZ with 0 dB takes the offset off again, so the reference reads its unshifted -10.
            _host.Send("KSZ 0DB;");
            Expect("RL?;", "-10.00");
        }

        [Fact]
        public void AttenuationIsSetOrCoupledToReferenceAndMixerLevel()
        {
            _host.Select(LegacyEmulationMode.HP8566B);
            // AT UP from 30 dB steps 10 dB, to 40.
            _host.Send("KSA;ROFFSET 0DB;RL 0DM;ML -10DM;AT 30DB;AT UP;");
            Expect("AT?;", "40");
            // Coupled attenuation is reference level minus mixer level: 0 - (-10) = 10 dB.
            _host.Send("AT AUTO;");
            Expect("AT?;", "10");
            // KS, sets the mixer level, and the coupling follows: 0 - (-30) = 30 dB.
            _host.Send("KS,-30DM;");
            Expect("ML?;", "-30");
            Expect("AT?;", "30");
            // CA recouples after the manual 20 dB, so the reading returns to the coupled 30.
            _host.Send("AT MAN;AT 20DB;CA;");
            Expect("AT?;", "30");
            // Puts the mixer level back to -10 dBm for later tests on the shared host.
            _host.Send("ML -10DM;");
        }

        [Theory]
        [InlineData(LegacyEmulationMode.HP8563E, "V")]
        [InlineData(LegacyEmulationMode.HP8566B, "DBM")]
        public void ScaleAndUnits(LegacyEmulationMode model, string linearUnits)
        {
            _host.Select(model);
            // 7 dB per division is not kept: the reply shows 5.
            _host.Send("AUNITS AUTO;LG 7DB;");
            Expect("LG?;", "5");
            // Linear scale reports 0 dB per division. The automatic units differ by model: volts
            // on 8563E, dBm on 8566B.
            _host.Send("LN;");
            Expect("LG?;", "0");
            Expect("SCALETYPE?;", "LIN");
            Expect("AUNITS?;", linearUnits);
            // Returning to log scale brings back the 5 dB scale that was set before. KSB, KSC and
            // KSD then select dBmV, dBuV and volts.
            _host.Send("SCALETYPE LOG;KSB;");
            Expect("LG?;", "5");
            Expect("AUNITS?;", "DBMV");
            _host.Send("KSC;");
            Expect("AUNITS?;", "DBUV");
            _host.Send("KSD;");
            Expect("AUNITS?;", "V");
            // KSA leaves the units at dBm, which the display tests below also expect.
            _host.Send("KSA;LG 10DB;");
            Expect("AUNITS?;", "DBM");
        }

        [Theory]
        [InlineData(LegacyEmulationMode.HP8563E, "1.0000E4", "1.0000E3", "1.0000E5")]
        [InlineData(LegacyEmulationMode.HP8566B, "10000.0", "1000.0", "100000.0")]
        [InlineData(LegacyEmulationMode.HP8594E, "10000.0", "1000.0", "100000.0")]
        public void ResolutionBandwidthStepsOnTheModelsTableAndCouplesToSpan(LegacyEmulationMode model, string stepped, string entered, string auto)
        {
            _host.Select(model);
            // RB UP from 3 kHz gives 10 kHz on every model. Only 8563E prints it in exponent form.
            _host.Send("RBR AUTO;SP 10MZ;RB 3KZ;RB UP;");
            Expect("RB?;", stepped);
            // An entered 1.5 kHz reads back as 1 kHz.
            _host.Send("RB 1.5KZ;");
            Expect("RB?;", entered);
            // With the ratio on AUTO and a 10 MHz span, the coupled value is 100 kHz on all three
            // models.
            _host.Send("RB AUTO;");
            Expect("RB?;", auto);
            // The ratio reply uses exponent form on all three models, unlike RB.
            _host.Send("RBR 0.01;");
            Expect("RBR?;", "1.0000E-2");
        }

        [Fact]
        public void VideoBandwidthRatioAndCoupling()
        {
            _host.Select(LegacyEmulationMode.HP8563E);
            // VB UP from 3 kHz steps to 10 kHz.
            _host.Send("SP 10MZ;RBR 0.05;RB 10KZ;VB 3KZ;VB UP;");
            Expect("VB?;", "1.0000E4");
            // Setting the ratio recouples the video bandwidth: 10 kHz RB × 0.3 = 3 kHz.
            _host.Send("VBR 0.3;");
            Expect("VBR?;", "3.0000E-1");
            Expect("VB?;", "3.0000E3");
            // An offset of 1 raises the coupled value from 3 kHz to 30 kHz. Offsets of -1 and 0
            // are accepted and read back, and 0 leaves no offset for the steps that follow.
            _host.Send("VBO 1;");
            Expect("VBO?;", "1");
            Expect("VB?;", "3.0000E4");
            _host.Send("VBO -1;");
            Expect("VBO?;", "-1");
            _host.Send("VBO 0;");
            Expect("VBO?;", "0");
            // CR couples RB to the span. RBR UP takes the 0.05 ratio to 0.1, and 10 MHz × 0.1 = 1
            // MHz.
            _host.Send("CR;");
            Expect("RB?;", "3.0000E5");
            _host.Send("RBR UP;");
            Expect("RBR?;", "1.0000E-1");
            Expect("RB?;", "1.0000E6");
            // CV replaces the manual 1 kHz video bandwidth with the coupled 10 kHz.
            _host.Send("RB 10KZ;VB 1KZ;CV;");
            Expect("VB?;", "1.0000E4");
            // AUTOCPL on a 1 GHz span couples all three at once: ratio 0.011, RB 1 MHz and VB 1
            // MHz.
            _host.Send("VB 1KZ;SP 1GZ;AUTOCPL;");
            Expect("RBR?;", "1.1000E-2");
            Expect("RB?;", "1.0000E6");
            Expect("VB?;", "1.0000E6");
        }

        [Fact]
        public void VideoBandwidthFollowsResolutionBandwidthOn8566()
        {
            // On 8566B the coupled video bandwidth is 30 kHz for a 100 kHz RB and 10 kHz for a 10
            // kHz RB.
            _host.Select(LegacyEmulationMode.HP8566B);
            _host.Send("RB 100KZ;");
            Expect("VB?;", "30000.0");
            _host.Send("RB 10KZ;");
            Expect("VB?;", "10000.0");
        }

        [Theory]
        [InlineData(LegacyEmulationMode.HP8563E, "1.0000E-1", "5.0000E-2", "2.0000E0")]
        [InlineData(LegacyEmulationMode.HP8566B, "1.0000E-1", "5.0000E-2", "2.000")]
        public void SweepTimeStepsAndCouples(LegacyEmulationMode model, string up, string down, string seconds)
        {
            _host.Select(model);
            // CR and VBO 0 fix the couplings that CT relies on. ST UP from 50 ms gives 100 ms, and
            // STDN brings it back to 50 ms.
            _host.Send("SP 10MZ;CR;VBO 0;ST 50MS;ST UP;");
            Expect("ST?;", up);
            _host.Send("STDN;");
            Expect("ST?;", down);
            // Two seconds prints as "2.0000E0" on 8563E and "2.000" on 8566B.
            _host.Send("ST 2SC;");
            Expect("ST?;", seconds);
            // CT and ST AUTO both give the 20 ms coupled time for this span, on both models.
            _host.Send("CT;");
            Expect("ST?;", "2.0000E-2");
            _host.Send("ST 2SC;ST AUTO;");
            Expect("ST?;", "2.0000E-2");
        }

        [Fact]
        public void PresetSweepsSweptUnderTheDefaultSweepRuleOn8566()
        {
            _host.Select(LegacyEmulationMode.HP8566B);
            // IP presets the sweep type from FFT back to swept.
            _host.Send("SWE:TYPE FFT;");
            _host.Send("IP;");
            Expect("SWE:TYPE?;", "SWE");
        }

        [Fact]
        public void SingleSweepTakesOneSweepAndReportsItsEnd()
        {
            _host.Select(LegacyEmulationMode.HP8566B);
            // S2 selects single sweep and S1 continuous, reported as SNGLS and CONTS.
            _host.Send("S2;");
            Expect("MEAS?;", "SNGLS");
            _host.Send("S1;");
            Expect("MEAS?;", "CONTS");
            // RQS 4 enables bit 4 of the status byte. The first serial poll is read and discarded
            // before that bit is expected clear.
            _host.Send("RQS 4;SNGLS;");
            Expect("MEAS?;", "SNGLS");
            _host.Gpib.SerialPoll();
            Assert.Equal(0, _host.Gpib.SerialPoll() & 4);
            // A taken sweep sets bit 4, and so does a sweep started by *TRG, which DONE? then
            // reports as finished with "1".
            _host.Send("TS;");
            Assert.Equal(4, _host.Gpib.SerialPoll() & 4);
            _host.Send("*TRG;");
            Expect("DONE?;", "1");
            Assert.Equal(4, _host.Gpib.SerialPoll() & 4);
            // Turns service requests off and resumes continuous sweep for later tests.
            _host.Send("RQS 0;CONTS;");
        }

        [Fact]
        public void TriggerModesPolarityDelayAndVideoLevel()
        {
            _host.Select(LegacyEmulationMode.HP8563E);
            // Pairs a command with the mode TM? should report; the T1 to T4 forms select the same
            // four modes as the TM arguments.
            string[][] modes = { new[] { "TM VID;", "VID" }, new[] { "TM EXT;", "EXT" }, new[] { "TM LINE;", "LINE" },
                new[] { "TM FREE;", "FREE" }, new[] { "T3;", "EXT" }, new[] { "T4;", "VID" }, new[] { "T2;", "LINE" }, new[] { "T1;", "FREE" } };
            foreach (string[] m in modes)
            {
                _host.Send(m[0]);
                Expect("TM?;", m[1]);
            }
            _host.Send("TRIGPOL NEG;");
            Expect("TRIGPOL?;", "NEG");
            // 10 ms of delay reads back in seconds, 1.0000E-2. OFF reads back as 0.
            _host.Send("DLYSWP 10MS;");
            Expect("DLYSWP?;", "1.0000E-2");
            _host.Send("DLYSWP OFF;");
            Expect("DLYSWP?;", "0");
            // Setting a video trigger level also selects video triggering: the mode was FREE after
            // T1 and now reads VID.
            _host.Send("KSA;VTL -20DM;");
            Expect("VTL?;", "-20.00");
            Expect("TM?;", "VID");
            _host.Send("SWPCPL SR;");
            Expect("SWPCPL?;", "SR");
            _host.Send("SWE:TYPE FFT;");
            Expect("SWE:TYPE?;", "FFT");
            _host.Send("SWE:TYPE SWE;");
            Expect("SWE:TYPE?;", "SWE");
            // Puts coupling, polarity and trigger mode back to their starting settings.
            _host.Send("SWPCPL SA;TRIGPOL POS;TM FREE;");
        }

        [Theory]
        [InlineData(LegacyEmulationMode.HP8563E, "1", "0")]
        [InlineData(LegacyEmulationMode.HP8566B, "ON", "OFF")]
        public void GateStateControlDelayLengthAndPolarity(LegacyEmulationMode model, string on, string off)
        {
            _host.Select(model);
            // Gating on turns the measurement's detector to Positive even though DET NRM was sent
            // just before. The detector is read directly from the measurement's data dictionary.
            _host.Send("DET NRM;GATE ON;");
            Expect("GATE?;", on);
            Assert.Equal(Detector.Positive, (Detector)((IEnumParameterArray)_host.App.CurrentMeasurement.DataDictionary["Detector"])[0].Value);
            _host.Send("GATECTL LEVEL;");
            Expect("GATECTL?;", "LEVEL");
            // T8 selects edge gate control, and T7 selects level.
            _host.Send("T8;");
            Expect("GATECTL?;", "EDGE");
            _host.Send("T7;");
            Expect("GATECTL?;", "LEVEL");
            // Gate delay steps 1 us up from 3 us to 4 us; gate length steps from 10 us to 11 us.
            _host.Send("GD 3US;GD UP;");
            Expect("GD?;", "4.0000E-6");
            _host.Send("GL 10US;GL UP;");
            Expect("GL?;", "1.1000E-5");
            _host.Send("GP NEG;");
            Expect("GP?;", "NEG");
            // Restores positive polarity, edge control, gate off and the normal detector. The gate
            // state reply is "1"/"0" on 8563E and "ON"/"OFF" on 8566B.
            _host.Send("GP POS;T8;GATE OFF;DET NRM;");
            Expect("GATE?;", off);
        }

        [Theory]
        [InlineData(LegacyEmulationMode.HP8563E, Detector.Normal)]
        [InlineData(LegacyEmulationMode.HP8566B, Detector.Average)]
        public void DetectorSelectsAndReportsItsChoice(LegacyEmulationMode model, Detector afterAverage)
        {
            _host.Select(model);
            // Lower-case soft-key commands are separate from the upper-case ones: KSa selects the
            // normal detector while KSA sets units. Q0 and Q1 select EPK and QPD.
            string[][] choices = { new[] { "DET POS;", "POS" }, new[] { "DET NEG;", "NEG" }, new[] { "DET SMP;", "SMP" },
                new[] { "KSb;", "POS" }, new[] { "KSd;", "NEG" }, new[] { "KSe;", "SMP" }, new[] { "Q0;", "EPK" },
                new[] { "Q1;", "QPD" }, new[] { "KSa;", "NRM" } };
            foreach (string[] c in choices)
            {
                _host.Send(c[0]);
                Expect("DET?;", c[1]);
            }
            // The parameter object is fetched once and read after the command, so the check sees
            // its live value.
            IEnumParameterArray detector = (IEnumParameterArray)_host.App.CurrentMeasurement.DataDictionary["Detector"];
            // DET? reports AVG on both models, but the detector actually set is Normal on 8563E
            // and Average on 8566B.
            _host.Send("DET AVG;");
            Expect("DET?;", "AVG");
            Assert.Equal(afterAverage, (Detector)detector[0].Value);
            _host.Send("DET NRM;");
        }

        [Fact]
        public void BadArgumentsAreCommandErrorsOn856x()
        {
            _host.Select(LegacyEmulationMode.HP8563E);
            _host.Send("DLYSWP OFF;");
            // Reading the error queue first empties it, so each later read shows only the error
            // just caused.
            _host.Query("ERR?;");
            // Each unaccepted argument gives error 112, and the DLYSWP reading stays 0, so a
            // rejected command leaves the setting unchanged.
            foreach (string bad in new[] { "DLYSWP LATE;", "TM NOW;", "VBO 2;", "GATE HALF;" })
            {
                _host.Send(bad);
                Expect("ERR?;", "112");
            }
            Expect("DLYSWP?;", "0");
        }
    }
}
