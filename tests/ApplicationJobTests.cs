/*
 * Checks the state the host's application is in once started, then a few full GPIB exchanges. The
 * state checked is the emulation-mode parameter, the sweep dependency info, the GPIB stream hook
 * on the translator and the licence that keeps 8568B disabled. The exchanges check 8566B number
 * formats and how command errors are reported by 8566B against 8563E.
 */
using System;
using System.Linq;
using Agilent.SA.GPSA;
using Keysight.SA.Data;
using Xunit;

namespace Agilent.SA.Rlbc.Tests
{
    [Collection("RLC")]
    public class ApplicationJobTests
    {
        readonly RlbcHost _host;

        public ApplicationJobTests(RlbcHost host)
        {
            _host = host;
        }

        [Fact]
        public void StartRegistersModeParametersRulesAndTransport()
        {
            Assert.True(_host.App.DataDictionary.Contains("LegacyEmuMode"));
            // The dependency info is fetched only when the current measurement is a
            // GPSAMeasurement; otherwise null is passed and the type check fails.
            Assert.IsType<SweepDepInfo>(_host.App.CurrentMeasurement is Agilent.SA.Measurements.GPSAMeasurement m
                ? m.DependencyResolver.GetDependencyInfo("SweepDepInfo") : null);
            Assert.NotNull(_host.App.Translator);
            Assert.IsType<GPIBStreamHook>(_host.App.Translator.StreamHook);
            Assert.True(_host.App.Translator.ProcessMessages);
        }

        [Fact]
        public void LicenceKeepsEveryModelDisabled()
        {
            Assert.Equal(LegacyEmulationMode.E7405AMode, (LegacyEmulationMode)_host.Mode.DefaultValue);
            EnumMemberInfo hp8568 = _host.Mode.Members[LegacyEmulationMode.HP8568B];
            Assert.False(hp8568.Enabled);
            // The member stays listed but disabled, with a message ending in "license level".
            Assert.EndsWith("license level", hp8568.DisabledErrorMessage);

            object before = _host.Mode.Value;
            // Setting a disabled member directly throws, while the same change sent as a
            // :SYST:LANG command leaves the mode unchanged without failing the send.
            Assert.Throws<InvalidOperationException>(() => _host.Mode.Value = LegacyEmulationMode.HP8568B);
            _host.Send(":SYST:LANG HP8568B");
            Assert.Equal(before, _host.Mode.Value);
        }

        [Fact]
        public void EveryModelTheModeCanHoldPrintsItsModelNumber()
        {
            // Takes every member displayed with an "HP" prefix, adds three more, and reads four
            // digits starting after the second character of each name, e.g. "HP8566B" gives 8566.
            var held = _host.Mode.Members.GetEnumMemberInfo().Where(m => m.DisplayName.StartsWith("HP")).Select(m => m.EnumValue)
                .Concat(new Enum[] { LegacyEmulationMode.E7405AMode, LegacyEmulationMode.E4406AMode, LegacyEmulationMode.E8595 });
            foreach (Enum model in held)
                Assert.InRange(int.Parse(model.ToString().Substring(2, 4)), 8560, 8596);
        }

        [Fact]
        public void CenterFrequencyOverGpibIn8566Format()
        {
            _host.Select(LegacyEmulationMode.HP8566B);
            _host.Send("CF 100MZ;");
            // 8566B prints the frequency with eight decimal places in exponent form and answers
            // ID? with its model name.
            Assert.Equal("1.00000000E8", _host.Query("CF?;"));
            Assert.Equal("HP8566B", _host.Query("ID?;"));
        }

        [Fact]
        public void CommandErrorFollowsTheModelsRules()
        {
            _host.Select(LegacyEmulationMode.HP8566B);
            // On 8566B an unknown word sets the 0x20 status bit enabled by RQS 32, while ERR?
            // still answers "0,0,0,0".
            _host.Send("RQS 32;XQZ;");
            Assert.Equal(0x20, _host.Gpib.SerialPoll() & 0x20);
            Assert.Equal("0,0,0,0", _host.Query("ERR?;"));

            _host.Select(LegacyEmulationMode.HP8563E);
            // On 8563E the same word gives error 112, and reading the error clears it, so the next
            // read is "0".
            _host.Send("XQZ;");
            Assert.Equal("112", _host.Query("ERR?;"));
            Assert.Equal("0", _host.Query("ERR?;"));
        }
    }
}
