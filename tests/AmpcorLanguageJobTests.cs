/*
 * Drives the legacy emulation end to end through a shared host: each test selects an emulated
 * model, sends command strings, then checks query answers, error numbers, serial poll bits, data
 * dictionary parameters and saved files. The host outlives each test, so state one test changes
 * reaches the next. That is why several tests undo their changes at the end, in finally blocks,
 * with AMPCORRESET or by writing a parameter back. Every test calls Select before sending, so it
 * does not depend on the model an earlier test left behind.
 */
using System;
using System.IO;
using System.Linq;
using Agilent.SA.GPSA;
using Agilent.SA.InstInterfaces;
using Agilent.SA.ScpiServer;
using Keysight.Ccl.Api.UI.Scpi.IO;
using Agilent.SA.Utils;
using Keysight.Ccl.Api.UI;
using Keysight.SA.Data;
using Xunit;

namespace Agilent.SA.Rlbc.Tests
{
    /// <summary>
    /// Amplitude correction and its file, the emulation language and the remote preferences,
    /// input and mixer, diagnostics and the unsupported commands.
    /// </summary>
    [Collection("RLC")]
    public class AmpcorLanguageJobTests
    {
        /// <summary>
        /// The host fixture that xUnit passes into the constructor. Its application, translator and
        /// dictionary carry state from test to test.
        /// </summary>
        readonly RlbcHost _host;

        public AmpcorLanguageJobTests(RlbcHost host)
        {
            _host = host;
        }

        /// <summary>
        /// Looked up on every access rather than cached, so it always follows the application's
        /// current measurement, including after a mode switch.
        /// </summary>
        IDataDictionary Data { get { return _host.App.CurrentMeasurement.DataDictionary; } }

        object Value(string key) { return Data[key].Value; }

        /// <summary>
        /// Reads one element of a parameter array; the cast throws if the key names a plain
        /// parameter.
        /// </summary>
        object Value(string key, int index) { return ((IParameterArray)Data[key])[index].Value; }

        static string AmpCorFile
        {
            // The saved correction tables live under the personal folder in RLC/data; tests read
            // this file directly to check its layout.
            get { return Path.Combine(SaveRecallHelper.GetPersonalFolder(), "RLC", "data", "AmpCor6x.txt"); }
        }

        [Fact]
        public void AmplitudeCorrectionTablesAndTheirFileOn856x()
        {
            _host.Select(LegacyEmulationMode.HP8563E);
            // Frequencies and amplitudes are given with units. The query answers plain hertz and
            // amplitudes to two decimals, so 1GHZ,-3DB reads back as 1000000000,-3.00.
            _host.Send("AMPCORRESET;AMPCORDATA 1GHZ,-3DB,2GHZ,-2.5DB;");
            Assert.Equal("1000000000,-3.00,2000000000,-2.50", _host.Query("AMPCORDATA?;"));
            Assert.Equal("2", _host.Query("AMPCORSIZE?;"));
            Assert.Equal("2", _host.Query("AMPLEN?;"));

            _host.Send("AMPCOR ON;");
            Assert.Equal("1", _host.Query("AMPCOR?;"));
            // Turning correction on mirrors the current table into element 0 of the AmpcorState,
            // AmpcorX and AmpcorY arrays.
            Assert.Equal(true, Value("AmpcorState", 0));
            Assert.Equal(new ListValue(new double[] { 1e9, 2e9 }), Value("AmpcorX", 0));
            Assert.Equal(new ListValue(new double[] { -3, -2.5 }), Value("AmpcorY", 0));

            _host.Send("AMPCORSAVE 2;AMPCORCLEAR;");
            Assert.Equal("1", _host.Query("AMPCORCFGCNT?;"));
            Assert.Equal("0,0.00", _host.Query("AMPCORDATA?;"));
            // The file holds a CURRENT section with the current table as formatted, then each
            // saved slot's number and its input text exactly as typed, units included.
            Assert.Equal("CURRENT\n0,0.00\n2\n1GHZ,-3DB,2GHZ,-2.5DB\n", File.ReadAllText(AmpCorFile));

            _host.Send("AMPCORRCL 2;");
            Assert.Equal("1000000000,-3.00,2000000000,-2.50", _host.Query("AMPCORDATA?;"));
            // Clearing the saved tables and turning correction off keeps them from leaking into
            // later tests.
            _host.Send("AMPCORRESET;AMPCOR OFF;");
            Assert.Equal("0", _host.Query("AMPCORCFGCNT?;"));
            Assert.Equal("0", _host.Query("AMPCOR?;"));
        }

        [Fact]
        public void AmplitudeCorrectionStateIsKeptBy856xAndOffIn8566()
        {
            _host.Select(LegacyEmulationMode.HP8563E);
            _host.Send("AMPCOR ON;");
            // Switching to an 8566 model turns the correction parameter off, but the remembered
            // 856x state stays true so it can come back later.
            _host.Select(LegacyEmulationMode.HP8566B);
            Assert.Equal(false, Value("AmpcorState", 0));
            Assert.True(_host.App._856xAmpCorState);
            // The 8566 emulation refuses AMPCOR ON: the query still answers 0 and the parameter
            // stays off.
            _host.Send("AMPCOR ON;");
            Assert.Equal("0", _host.Query("AMPCOR?;"));
            Assert.Equal(false, Value("AmpcorState", 0));
            // Reset by hand because the flag survives on the shared application.
            _host.App._856xAmpCorState = false;
        }

        [Fact]
        public void AmplitudeCorrectionErrorsSetTheStatusByteErrorBit()
        {
            _host.Select(LegacyEmulationMode.HP8563E);
            _host.Send("AMPCORDATA 1GHZ,-1DB;");
            _host.Query("ERR?;");
            // A frequency without an amplitude is rejected. The 0x20 bit of the serial poll is set
            // and the previous one-point table is kept.
            _host.Send("AMPCORDATA 1GHZ,-3DB,2GHZ;");
            Assert.Equal(0x20, _host.Gpib.SerialPoll() & 0x20);
            Assert.Equal("1000000000,-1.00", _host.Query("AMPCORDATA?;"));
            _host.Query("ERR?;");
            // Recalling a slot that was never saved sets the same error bit.
            _host.Send("AMPCORRESET;AMPCORRCL 7;");
            Assert.Equal(0x20, _host.Gpib.SerialPoll() & 0x20);
            _host.Query("ERR?;");
        }

        [Fact]
        public void SavedTablesAreReadBackWhenTheApplicationStartsAgain()
        {
            _host.Select(LegacyEmulationMode.HP8563E);
            _host.Send("AMPCORRESET;");
            // Slot i gets the one-point table iGHZ,-iDB, so slots 1 to 5 are filled in order.
            for (int i = 1; i <= 5; i++)
                _host.Send("AMPCORDATA " + i + "GHZ,-" + i + "DB;AMPCORSAVE " + i + ";");
            _host.Send("AMPCORDATA 7MHZ,-7DB;");

            // A fresh application reads the file back when it is built. The input text, the
            // formatted current table and the saved slots, as number and text pairs in slot order,
            // must all match what was sent.
            RLBCApplication again = new RLBCApplication();
            Assert.Equal("7MHZ,-7DB", again._sAmpCorInput);
            Assert.Equal("7000000,-7.00", again._sAmpCor);
            Assert.Equal(Enumerable.Range(1, 5).Select(i => Tuple.Create(i.ToString(), i + "GHZ,-" + i + "DB")), again._ampCorList);
            _host.Send("AMPCORRESET;");
        }

        [Fact]
        public void LanguageChangeBehindTheLicence()
        {
            _host.Select(LegacyEmulationMode.HP8563E);
            // Enables the 8566B member so the language change is allowed.
            _host.Mode.Members[LegacyEmulationMode.HP8566B].Enabled = true;
            // The center frequency is set before the change; a different answer afterwards shows
            // that the change preset the instrument.
            _host.Send("CF 100MZ;:SYST:LANG HP8566B;");
            Assert.Equal(LegacyEmulationMode.HP8566B, _host.Mode.Value);
            Assert.Equal("HP8566B", _host.Query(":SYST:LANG?;"));
            // Changing to an 8566 language also switches the stream hook to 8566 parsing.
            Assert.True(((GPIBStreamHook)_host.App.Translator.StreamHook).Parse8566);
            Assert.NotEqual("1.00000000E8", _host.Query("CF?;"));
            Assert.True(_host.App.Translator.PresentOnLanguageChange);
        }

        [Fact]
        public void RefusedLanguageKeepsTheModelAndLaterChangesStillPreset()
        {
            _host.Select(LegacyEmulationMode.HP8563E);
            EnumMemberInfo refused = _host.Mode.Members[LegacyEmulationMode.HP8594L];
            bool enabled = refused.Enabled;
            // A disabled member stands for a language the licence does not allow. The finally
            // block restores its earlier state for later tests.
            refused.Enabled = false;
            try
            {
                _host.Query("ERR?;");
                _host.Send(":SYST:LANG HP8594L;");
                Assert.Equal("112", _host.Query("ERR?;"));
                // An unknown model name gives the same error 112 as a refused one, and the model
                // stays HP8563E.
                _host.Send(":SYST:LANG HP9999X;");
                Assert.Equal("112", _host.Query("ERR?;"));
                Assert.Equal("HP8563E", _host.Query(":SYST:LANG?;"));
                Assert.True(_host.App.Translator.PresentOnLanguageChange);
            }
            finally
            {
                refused.Enabled = enabled;
            }
            // Shows that a refused change leaves nothing behind: a later model change still
            // presets the center frequency.
            _host.Send("CF 100MZ;");
            _host.Select(LegacyEmulationMode.HP8566B);
            Assert.NotEqual("1.00000000E8", _host.Query("CF?;"));
        }

        [Fact]
        public void PreferenceCommandsReachTheirConsumers()
        {
            _host.Select(LegacyEmulationMode.HP8563E);
            // ATOFFSET ON drives LegacyAttOffset to 10.0 and OFF back to 0.0, and the SCPI form
            // reports the same state.
            _host.Send("ATOFFSET ON;");
            Assert.Equal("ON", _host.Query("ATOFFSET?;"));
            Assert.Equal("ON", _host.Query(":SENS:RLC:ATT:STAT?;"));
            Assert.Equal(10.0, Value("LegacyAttOffset"));
            _host.Send("ATOFFSET OFF;");
            Assert.Equal(0.0, Value("LegacyAttOffset"));

            // With LIMITBW on, a 5 MHz RBW request is held at 2 MHz; with it off, 5 MHz is
            // accepted. The SCPI and legacy queries report the same switch.
            _host.Send("LIMITBW ON;RB 5MZ;");
            Assert.Equal("2.0000E6", _host.Query("RB?;"));
            _host.Send("LIMITBW OFF;RB 5MZ;");
            Assert.Equal("OFF", _host.Query("RLC:BAND:LIM?;"));
            Assert.Equal("5.0000E6", _host.Query("RB?;"));
            _host.Send("RLC:BAND:LIM ON;");
            Assert.Equal("ON", _host.Query("LIMITBW?;"));

            // With LIMITST on, a 1 ms sweep time over a 10 MHz span answers 20 ms; with it off, 1
            // ms stays. Setting it ON again restores the state later tests see.
            _host.Send("LIMITST ON;SP 10MZ;ST 1MS;");
            Assert.Equal("2.0000E-2", _host.Query("ST?;"));
            _host.Send("LIMITST OFF;ST 1MS;");
            Assert.Equal("OFF", _host.Query("LIMITST?;"));
            Assert.Equal("1.0000E-3", _host.Query("ST?;"));
            _host.Send("LIMITST ON;");

            // The SPE rule also turns FftWidthAuto off and AUTO turns it back on. The rule is
            // written back to MeasOptimized directly on the dictionary at the end.
            _host.Send("RLC:SWE:TYPE:AUTO:RUL SPE;");
            Assert.Equal(LegacySweepTimeRule.Speed, Data["LegacySweepTime"].Value);
            Assert.Equal(false, Value("FftWidthAuto"));
            _host.Send("RLC:SWE:TYPE:AUTO:RUL AUTO;");
            Assert.Equal("AUTO", _host.Query("RLC:SWE:TYPE:AUTO:RUL?;"));
            Assert.Equal(true, Value("FftWidthAuto"));
            Data["LegacySweepTime"].Value = LegacySweepTimeRule.MeasOptimized;

            _host.Send(":INP:COUP AC;");
            Assert.Equal("AC", _host.Query(":INP:COUP?;"));
            Assert.Equal(LegacyACDCMode.AC, Value("LegacyInputCoupling"));
            _host.Send("NFE ON;");
            Assert.Equal("ON", _host.Query("NFE?;"));
            Assert.Equal(OnOffValue.On, Value("NoiseCorrections"));
            _host.Send("NFE OFF;");
            // Written straight into the dictionary to show ANALOGOUT? reads the parameter's
            // current value rather than a copy.
            Data["Analog Out"].Value = "Linear";
            Assert.Equal("Linear", _host.Query("ANALOGOUT?;"));

            IGpibHook scpi = InstrumentServiceProvider.GetService<IScpiServer>().GpibHook;
            // Sent through the SCPI server's hook instead of the host, so the compatibility flag
            // is checked on the GPIB service itself.
            scpi.ToScpi(":SYST:RLC:GPIB:COMP ON");
            Assert.True(InstrumentServiceProvider.GetService<IGpibService>().Is8560CompatibilityMode);
            scpi.ToScpi(":SYST:RLC:GPIB:COMP OFF");
            Assert.False(InstrumentServiceProvider.GetService<IGpibService>().Is8560CompatibilityMode);
        }

        [Fact]
        public void PreferenceArgumentOutsideTheCommandIsACommandError()
        {
            _host.Select(LegacyEmulationMode.HP8563E);
            _host.Send(":INP:COUP DC;");
            _host.Query("ERR?;");
            // An argument outside the command's choices gives error 112 and leaves the earlier DC
            // setting in place.
            _host.Send(":INP:COUP XX;");
            Assert.Equal("112", _host.Query("ERR?;"));
            Assert.Equal("DC", _host.Query(":INP:COUP?;"));
        }

        [Fact]
        public void PresetPoliciesReachCouplingAndAnalogOut()
        {
            _host.Select(LegacyEmulationMode.HP8563E);
            try
            {
                // Each preset policy decides what IP leaves in coupling and analog out: acOnly
                // gives AC, dcOnly gives DC, xSeries gives SALegacyDefault and AsLegacy gives
                // Linear.
                Data["ACPresetState"].Value = ACDCPresetState.acOnly;
                Data["AnalogOutPresetState"].Value = AnalogOutPresetState.xSeries;
                _host.Send("IP;");
                Assert.Equal("AC", Value("Input Coupling").ToString());
                Assert.Equal("SALegacyDefault", Value("Analog Out").ToString());

                Data["ACPresetState"].Value = ACDCPresetState.dcOnly;
                Data["AnalogOutPresetState"].Value = AnalogOutPresetState.AsLegacy;
                _host.Send("IP;");
                Assert.Equal("DC", Value("Input Coupling").ToString());
                Assert.Equal("Linear", Value("Analog Out").ToString());
            }
            finally
            {
                // NoPreset is restored so that later IP commands in other tests leave coupling and
                // analog out alone.
                Data["ACPresetState"].Value = ACDCPresetState.NoPreset;
                Data["AnalogOutPresetState"].Value = AnalogOutPresetState.NoPreset;
            }
        }

        [Fact]
        public void InstrumentSelectAnswersTheMode()
        {
            _host.Select(LegacyEmulationMode.HP8563E);
            Assert.Equal("RLC", _host.Query(":INST?;"));
            Assert.Equal(_host.App.ApplicationInfo.ApplicationID.ToString(), _host.Query(":INST:NSEL?;"));
            // An unknown instrument name leaves the mode where it was.
            _host.Send(":INST NOSUCH;");
            Assert.Equal("RLC", _host.Query(":INST?;"));
        }

        [Fact]
        public void LeavingAndEnteringTheModeSwapTheCorrectionTables()
        {
            _host.Select(LegacyEmulationMode.HP8563E);
            // Read before leaving the mode; table 2 is expected to hold this conversion loss at
            // both of its points on return.
            double loss = (double)Value("CNVLOSS");
            _host.Send(":INST SA;");
            try
            {
                Assert.Equal("SA", _host.Query(":INST?"));
                // A one-point correction set made in SA mode must not show in table 0 of this
                // mode, and must come back unchanged when SA is entered again.
                _host.Send(":CORR:CSET1:DATA 1E9,-4;:CORR:CSET1:STAT ON");
                _host.Send(":INST RLC");
                Assert.Equal(new ListValue(new double[0]), Value("AmpcorX", 0));
                Assert.Equal(new ListValue(new double[] { loss, loss }), Value("AmpcorY", 2));
                Assert.Equal(false, Value("AmpcorState", 0));
                Assert.Equal("HP8563E", _host.Query("ID?;"));

                _host.Send(":INST SA;");
                Assert.Equal(new ListValue(new double[] { 1e9 }), Value("AmpcorX", 0));
                Assert.Equal(new ListValue(new double[] { -4 }), Value("AmpcorY", 0));
                Assert.Equal(true, Value("AmpcorState", 0));
            }
            finally
            {
                // Returns to RLC only when the translator is not already processing messages, so
                // the final check finds the mode every later test expects.
                if (!_host.App.Translator.ProcessMessages)
                    _host.Send(":INST RLC");
            }
            Assert.Equal("RLC", _host.Query(":INST?;"));
        }

        [Fact]
        public void InputReferenceAndAlignment()
        {
            _host.Select(LegacyEmulationMode.HP8563E);
            _host.Send("COUPLE AC;");
            Assert.Equal("AC", _host.Query("COUPLE?;"));
            Assert.Equal("AC", _host.Query("IRFCOUP?;"));
            // I1 selects DC coupling and I2 AC; COUPLE? and IRFCOUP? report the same setting.
            _host.Send("I1;");
            Assert.Equal("DC", _host.Query("COUPLE?;"));
            _host.Send("I2;");
            Assert.Equal("AC", _host.Query("COUPLE?;"));

            _host.Send("FREF EXT;");
            Assert.Equal("EXT", _host.Query("FREF?;"));
            _host.Send("FREF INT;");
            Assert.Equal("INT", _host.Query("FREF?;"));

            _host.Query("ERR?;");
            _host.Send("ADJIF ON;");
            Assert.Equal("1", _host.Query("ADJIF?;"));
            Assert.Equal("On", Value("Auto Align Type").ToString());
            // After ADJIF OFF, the calibration commands and ADJIF FULL, the query still answers 0,
            // Auto Align Type is Off and no error is queued.
            _host.Send("ADJIF OFF;CAL ALL;ADJALL;ADJIF FULL;");
            Assert.Equal("0", _host.Query("ADJIF?;"));
            Assert.Equal("Off", Value("Auto Align Type").ToString());
            Assert.Equal("0", _host.Query("ERR?;"));
        }

        [Fact]
        public void ExternalMixerBandsAndConversionLoss()
        {
            _host.Select(LegacyEmulationMode.HP8563E);
            // An external mixer turns correction table 2 on, and band K puts the center frequency
            // at 22.25 GHz.
            _host.Send("MXRMODE EXT;FULBAND K;");
            Assert.Equal("EXT", _host.Query("MXRMODE?;"));
            Assert.Equal(true, Value("AmpcorState", 2));
            Assert.Equal("K", _host.Query("FULBAND?;"));
            Assert.Equal("2.2250000000E10", _host.Query("CF?;"));
            _host.Send("HNLOCK 4;");
            Assert.Equal("4", _host.Query("HNLOCK?;"));
            // The conversion loss fills both points of table 2, here 25 dB each.
            _host.Send("CNVLOSS 25DB;");
            Assert.Equal("2.5000E1", _host.Query("CNVLOSS?;"));
            Assert.Equal(new ListValue(new double[] { 25, 25 }), Value("AmpcorY", 2));

            // With the internal mixer, table 2 goes off and a band change is ignored, so FULBAND?
            // still answers K.
            _host.Send("MXRMODE INT;FULBAND A;");
            Assert.Equal("INT", _host.Query("MXRMODE?;"));
            Assert.Equal(false, Value("AmpcorState", 2));
            Assert.Equal("K", _host.Query("FULBAND?;"));

            _host.Select(LegacyEmulationMode.HP8566B);
            // The 8566B emulation refuses the external mixer and stays INT.
            _host.Send("MXRMODE EXT;");
            Assert.Equal("INT", _host.Query("MXRMODE?;"));
        }

        [Fact]
        public void DiagnosticsCommands()
        {
            _host.Select(LegacyEmulationMode.HP8563E);
            _host.Send("DEBUG ON;");
            Assert.Equal("TRUE", _host.Query("DEBUG?;"));
            _host.Send("DEBUG OFF;");
            Assert.Equal("FALSE", _host.Query("DEBUG?;"));

            _host.Send("DIAGDATA ON 2;");
            Assert.Equal(true, Value("ForceSimulation"));
            Assert.Equal(2, Value("SimulationData"));
            _host.Send("DIAGDATA OFF;");
            Assert.Equal(false, Value("ForceSimulation"));

            _host.Send("DIAGLOGLEVEL 7;");
            // The log detail level is set back to 3 afterwards so later logging is unchanged.
            Assert.Equal(7, TextFileLog.LogDetail);
            _host.Send("DIAGLOGLEVEL 3;");

            string serial = _host.Query("SER?;");
            _host.Send("DIAGSERIALNUM ON;");
            // The serial query's answer is rebuilt from the old one: characters 2 to 5, then A,
            // then the rest from character 6, then 0. For example ABCDEFGH becomes CDEFAGH0.
            Assert.Equal(serial.Substring(2, 4) + "A" + serial.Substring(6) + "0", _host.Query("SER?;"));
            _host.Send("DIAGSERIALNUM OFF;");

            _host.Send("CF 100MZ;");
            Assert.Contains("\nCF    : Value 100000000, ", _host.Query("FREQS?;") + "\n");
            IFrequencyParameter cf = (IFrequencyParameter)Data["Center Frequency"];
            // The expected answers are built from the parameters' own default and maximum values,
            // so they hold whatever those are set to.
            Assert.Equal("Center Frequency - " + cf.DefaultValue + " : Center Frequency UI - " + cf.DefaultValue, _host.Query("GETDEFCF?;"));
            Assert.Equal("Span - " + ((IFrequencyParameter)Data["Span"]).MaxValue, _host.Query("GETMAXSP?;"));
        }

        [Fact]
        public void UnsupportedCommandsAreLoggedAndAnswerZero()
        {
            _host.Select(LegacyEmulationMode.HP8563E);
            _host.Query("ERR?;");
            _host.Send("DIAGLOGLEVEL 3;");
            // The log is moved to a new temporary file so the test reads only its own entries. The
            // finally block deletes the file and restores the old path.
            string path = TextFileLog.filePath;
            TextFileLog.CloseLogger();
            TextFileLog.filePath = Path.Combine(Path.GetTempPath(), "rlbc-unsupported-" + Guid.NewGuid().ToString("N") + ".txt");
            TextFileLog.Open(true);
            Data["LegacyCommandLogEnabled"].Value = LegacyCommandLogMode.On;
            try
            {
                _host.Send("ABORT;");
                // An unsupported query answers 0 and queues no error. The unsupported command is
                // only recorded in the log, with the CommandNotSupported kind.
                Assert.Equal("0", _host.Query("ACPGR?;"));
                Assert.Equal("0", _host.Query("ERR?;"));
                Assert.Contains(TextFileLog.RefreshWpf(), l => l.Item2 == TextFileLog.CommandNotSupported && l.Item3.Trim() == "Command Not Supported : ABORT");
            }
            finally
            {
                Data["LegacyCommandLogEnabled"].Value = LegacyCommandLogMode.Off;
                TextFileLog.CloseLogger();
                File.Delete(TextFileLog.filePath);
                TextFileLog.filePath = path;
            }
        }
    }
}
