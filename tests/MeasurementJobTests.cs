/*
 * Sends legacy command strings through the shared host's GPIB controller side and checks the
 * replies. Each test selects its emulation model first, because the shared host keeps whatever
 * model an earlier test left.
 */
using Agilent.SA.GPSA;
using Xunit;

namespace Agilent.SA.Rlbc.Tests
{
    [Collection("RLC")]
    public class MeasurementJobTests
    {
        readonly RlbcHost _host;

        public MeasurementJobTests(RlbcHost host)
        {
            _host = host;
        }

        [Fact]
        public void PeakSearchFindsTheInputTone()
        {
            _host.Select(LegacyEmulationMode.HP8566B);
            _host.Send("SNGLS;CF 50MZ;SP 10MZ;TS;MKPK HI;");
            Assert.Equal(50e6, double.Parse(_host.Query("MF;")), 0);
            Assert.Equal(-25, double.Parse(_host.Query("MA;")), 0);
        }

        [Fact]
        public void BandwidthStepsThroughTheModelsTable()
        {
            _host.Select(LegacyEmulationMode.HP8566B);
            _host.Send("RB 100KZ;RB UP;");
            Assert.Equal(300e3, double.Parse(_host.Query("RB?;")));
        }

        [Fact]
        public void DisplayLineFollowsTheReferenceLevelOn856x()
        {
            _host.Select(LegacyEmulationMode.HP8563E);
            // Raising the reference level by 10 dB moves the display line with it, from -40 to -30
            // dBm.
            _host.Send("RL 0DM;DL -40DM;RL 10DM;");
            Assert.Equal(-30, double.Parse(_host.Query("DL?;")));
        }
    }
}
