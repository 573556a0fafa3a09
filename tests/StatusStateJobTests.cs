/*
 * Checks the legacy status and state commands of the emulated models through the shared host's
 * GPIB controller side. The status byte is read either by serial poll, which also drops SRQ, or
 * with STB?. Replies are masked so that bits left by other activity do not matter. Tests turn
 * service requests, the serial-number diagnostic and the user revision back off at the end,
 * because the host outlives each test. Raw Write and Read calls skip Settle, so those paths wait
 * with WaitIdle themselves. A Window-collection class at the end checks the active function on the
 * display.
 */
using System;
using System.Linq;
using Agilent.SA.GPSA;
using Agilent.SA.InstInterfaces;
using Agilent.SA.MessageCatalog.files.QuestionableFreqEvents;
using Agilent.SA.Types;
using Agilent.SA.ScpiServer;
using Keysight.Ccl.Api.UI.Scpi.IO;
using Keysight.SA.Data;
using Xunit;

namespace Agilent.SA.Rlbc.Tests
{
    /// <summary>
    /// Status byte and service request, errors, device clear, identity and clock, preset and
    /// save/recall, learn string and the active function, through the GPIB controller side.
    /// </summary>
    [Collection("RLC")]
    public class StatusStateJobTests
    {
        readonly RlbcHost _host;

        public StatusStateJobTests(RlbcHost host)
        {
            _host = host;
        }

        /// <summary>Nothing more comes from the instrument within a short wait.</summary>
        string Pending()
        {
            // Returns null when nothing arrives within 300 ms. Tests use this to show that a reply
            // was dropped or never made.
            return _host.Gpib.Read(TimeSpan.FromMilliseconds(300));
        }

        void Poll()
        {
            // Reads and discards the status byte, which releases any pending service request so
            // the next check starts with SRQ off.
            _host.Gpib.SerialPoll();
        }

        [Fact]
        public void ServiceRequestMaskAndStatusByteOn856x()
        {
            _host.Select(LegacyEmulationMode.HP8563E);
            _host.Send("RQS 0;");
            Poll();
            // Each R command replaces the mask rather than adding to it. All four masks include
            // 32; R2 adds 4, R3 adds 8 and R4 adds 2, and R1 ends back at 32.
            Assert.Equal("36", _host.Query("R2;RQS?;"));
            Assert.Equal("40", _host.Query("R3;RQS?;"));
            Assert.Equal("34", _host.Query("R4;RQS?;"));
            Assert.Equal("32", _host.Query("R1;RQS?;"));

            // Command complete, enabled by RQS 16, asks for service after the next command.
            _host.Send("RQS 16;CF 10MZ;");
            // Send has already waited for the command to finish, so SRQ is up by the time it is
            // checked.
            Assert.True(_host.Gpib.SrqAsserted);
            // 0x50 is 0x10, enabled by RQS 16, plus 0x40. The poll then releases SRQ.
            Assert.Equal(0x50, _host.Gpib.SerialPoll() & 0x50);
            Assert.False(_host.Gpib.SrqAsserted);

            // STB? clears the error with the RQS bit only, which SRQ 64 sets.
            _host.Send("RQS 32;XQZ;");
            // Under the mask 0x60, the first STB? shows 0x20 without 0x40.
            Assert.Equal(0x20, int.Parse(_host.Query("STB?;")) & 0x60);
            _host.Send("SRQ 64;");
            // After SRQ 64 both bits read 0x60, and that read clears them. The next STB? gives 0,
            // and ERR? reports no error left.
            Assert.Equal(0x60, int.Parse(_host.Query("STB?;")) & 0x60);
            Assert.Equal(0, int.Parse(_host.Query("STB?;")) & 0x60);
            Assert.Equal("0", _host.Query("ERR?;"));
            // CLRSTB5 clears an error bit that no numbered error holds.
            _host.Send("RQS 0;AMPCORRCL 99;");
            // AMPCORRCL 99 sets bit 0x20 even with the mask at 0.
            Assert.Equal(0x20, int.Parse(_host.Query("STB?;")) & 0x20);
            _host.Send("CLRSTB5;");
            Assert.Equal(0, int.Parse(_host.Query("STB?;")) & 0x20);

            // SRQ raises the bits it names whatever the mask.
            Poll();
            // With the mask still at 0, SRQ 2 raises SRQ and the poll shows 0x02 together with
            // 0x40.
            _host.Send("SRQ 2;");
            Assert.True(_host.Gpib.SrqAsserted);
            Assert.Equal(0x42, _host.Gpib.SerialPoll() & 0x42);
            Assert.Equal("", _host.Query("CMDERRQ?;"));
        }

        [Fact]
        public void HostConditionIsReportedAsItsLegacyError()
        {
            _host.Select(LegacyEmulationMode.HP8563E);
            // Reading ERR? first drops any error left by earlier tests.
            _host.Query("ERR?;");
            MessageService messages = (MessageService)InstrumentServiceProvider.GetService<IMessageService>();
            // Puts a frequency-lock condition on the host's message service. The finally block
            // clears it even when an assertion fails.
            MessageOrStatusItem unlocked = new MessageOrStatusItem(QuestionableFreqEvents.InvalidPLLLockCondition, StatusEntryType.Fail);
            messages.SetStatusItem(unlocked, true);
            try
            {
                Assert.Equal(0x20, int.Parse(_host.Query("STB?;")) & 0x20);
                string reported = _host.Query("ERR?;");
                // ERR? reports two codes for the one condition, so each is checked with Contains.
                Assert.Contains("905", reported);
                Assert.Contains("333", reported);
            }
            finally
            {
                messages.SetStatusItem(unlocked, false);
            }
            // A condition is reported while the host shows it.
            Assert.Equal("0", _host.Query("ERR?;"));
        }

        [Fact]
        public void ServiceRequestFollowsTheMaskOn8566And859x()
        {
            foreach (LegacyEmulationMode model in new[] { LegacyEmulationMode.HP8566B, LegacyEmulationMode.HP8594E })
            {
                _host.Select(model);
                // On these two models, SRQ 2 raises no service request under mask 0 but does under
                // mask 2.
                _host.Send("RQS 0;SRQ 2;");
                Assert.False(_host.Gpib.SrqAsserted);
                _host.Send("RQS 2;SRQ 2;");
                Assert.True(_host.Gpib.SrqAsserted);
                // On the 859x a sweep that ends in between sets its end-of-sweep bit unmasked.
                Assert.Equal(0x42, _host.Gpib.SerialPoll() & ~0x04);
                _host.Send("RQS 0;");
            }
        }

        [Fact]
        public void EndOfSweepAndDone()
        {
            _host.Select(LegacyEmulationMode.HP8563E);
            // SNGLS makes each TS take a single sweep, and RQS 4 enables bit 0x04.
            _host.Send("SNGLS;RQS 4;");
            Poll();
            _host.Send("TS;");
            Assert.True(_host.Gpib.SrqAsserted);
            // The end of the sweep sets 0x04 together with 0x40.
            Assert.Equal(0x44, _host.Gpib.SerialPoll() & 0x44);
            Assert.Equal("1", _host.Query("TS;DONE?;"));
            _host.Send("TS;DONE;");
            // On this model, DONE without the query mark sends no reply. CONTS and RQS 0 then put
            // the sweep and mask back.
            Assert.Null(Pending());
            _host.Send("RQS 0;CONTS;");

            // The 8566 applies its mask to end of sweep and answers DONE without a query mark.
            _host.Select(LegacyEmulationMode.HP8566B);
            _host.Send("SNGLS;RQS 4;");
            Poll();
            _host.Send("TS;");
            // Here the whole poll equals 0x44, so no other bit is set.
            Assert.Equal(0x44, _host.Gpib.SerialPoll());
            Assert.Equal("1", _host.Query("TS;DONE;"));
            _host.Send("RQS 0;CONTS;");
        }

        [Fact]
        public void MessageAvailableAndOperationComplete()
        {
            _host.Select(LegacyEmulationMode.HP8566B);
            // With MAVCTRL ON and RQS 16, a reply waiting in the output raises a service request.
            _host.Send("RQS 16;MAVCTRL ON;");
            Poll();
            // Write without Read leaves the reply waiting. WaitSrq gives up after 10 s.
            _host.Gpib.Write("CF?;");
            Assert.True(_host.Gpib.WaitSrq(TimeSpan.FromSeconds(10)));
            Assert.Equal(0x50, _host.Gpib.SerialPoll());
            // Reading the reply empties the output for the queries that follow.
            Assert.NotNull(_host.Gpib.Read(TimeSpan.FromSeconds(10)));
            Assert.Equal("ON", _host.Query("MAVCTRL?;"));
            _host.Send("MAVCTRL OFF;RQS 0;");
            Assert.Equal("OFF", _host.Query("MAVCTRL?;"));

            // *OPC? answers 1, while *OPC alone writes nothing to the output.
            Assert.Equal("1", _host.Query("*OPC?"));
            _host.Send("*OPC");
            Assert.Null(Pending());
        }

        [Fact]
        public void DeviceClearPresetsByFamily()
        {
            // CF is read straight from the data dictionary to see whether a clear presets.
            IDoubleParameter cf = (IDoubleParameter)_host.App.CurrentMeasurement.DataDictionary["Center Frequency"];
            foreach (LegacyEmulationMode model in new[] { LegacyEmulationMode.HP8563E, LegacyEmulationMode.HP8566B, LegacyEmulationMode.HP8594E })
            {
                _host.Select(model);
                // Each model gets a distinct CF, a latched error and an unread query, so the clear
                // has something to discard.
                _host.Send("CF 10MZ;RQS 32;XQZ;");
                _host.Gpib.Write("CF?;");
                // A controller opens its device with a clear, which the program ignores.
                _host.Gpib.DeviceClear();
                // The effects checked below come from this second clear.
                _host.Gpib.DeviceClear();
                _host.App.Translator.WaitCommandComplete();
                // The unread CF reply is gone, SRQ is down and bit 0x20 is cleared.
                Assert.Null(Pending());
                Assert.False(_host.Gpib.SrqAsserted);
                Assert.Equal(0, _host.Gpib.SerialPoll() & 0x20);
                // The 859x keeps its settings; the others preset.
                Assert.Equal(model == LegacyEmulationMode.HP8594E ? 10e6 : cf.DefaultValue, cf.Value);
                if (model == LegacyEmulationMode.HP8566B)
                {
                    // On the 8566 model the mask reads 64 after the clear, and OA reports CF, so
                    // CF is the active function.
                    Assert.Equal("64", _host.Query("RQS?;"));
                    Assert.Equal(cf.Value, double.Parse(_host.Query("OA;")));
                }
                else
                    Assert.Equal("0", _host.Query("RQS?;"));
                // The mask goes back to 0 before the next model.
                _host.Send("RQS 0;");
            }
        }

        [Fact]
        public void IdentityOptionsAndClock()
        {
            _host.Select(LegacyEmulationMode.HP8563E);
            Assert.Equal("HP8563E", _host.Query("ID?;"));
            string idn = _host.Query("*IDN?");
            // The third comma-separated field of *IDN? is the serial, which SER? also returns.
            Assert.Equal(InstrumentIdentity.Serial, idn.Split(',')[2]);
            Assert.Equal(InstrumentIdentity.Serial, _host.Query("SER?;"));
            Assert.Equal("990108", _host.Query("REV?;"));
            Assert.Equal("1", _host.Query("HAVE 041?;"));
            // SYST:OPT? returns the option list in double quotes.
            Assert.Equal("\"" + InstrumentIdentity.Options + "\"", _host.Query("SYST:OPT?"));
            Assert.Equal("OFF", _host.Query("DEMOD?;"));
            _host.Send("DIAGSERIALNUM ON;");
            // With DIAGSERIALNUM ON, SER? gives a fixed serial instead of the host's. The
            // diagnostic is switched off on the next line.
            Assert.Equal("0000A0010", _host.Query("SER?;"));
            _host.Send("DIAGSERIALNUM OFF;");

            // SETTIME? is compared only on its first four digits, and TIMEDATE? on its first ten,
            // because the trailing digits move on with the clock.
            _host.Send("SETDATE 261201;SETTIME 101112;");
            Assert.Equal("261201", _host.Query("SETDATE?;"));
            Assert.StartsWith("1011", _host.Query("SETTIME?;"));
            _host.Send("TIMEDATE 251130080910;");
            Assert.StartsWith("2511300809", _host.Query("TIMEDATE?;"));
            _host.Send("SETDATE 1234;");
            // A date of only four digits is refused.
            Assert.Equal("112", _host.Query("ERR?;"));
            // ET? is only checked for range, and PWRUPTIME must be at least 1.
            Assert.InRange(int.Parse(_host.Query("ET?;")), 0, 100000);
            Assert.InRange(int.Parse(_host.Query("PWRUPTIME;")), 1, int.MaxValue);

            _host.Send("KSP 17 HZ;");
            // KSP sets the GPIB address, which the controller side sees as 17. The test then moves
            // it to 18.
            Assert.Equal(17, _host.Gpib.Address);
            Assert.Equal("17", _host.Query("KSP?;"));
            _host.Send("KSP 18 HZ;");

            _host.Select(LegacyEmulationMode.HP8566B);
            // USERREV replaces the REV? reply and is set back to an empty string at the end.
            _host.Send("USERREV \"1234\";");
            Assert.Equal("1234", _host.Query("REV?;"));
            _host.Send("USERREV \"\";");
        }

        [Fact]
        public void SaveRecallAndPresetOn856x()
        {
            _host.Select(LegacyEmulationMode.HP8563E);
            IDoubleParameter cf = (IDoubleParameter)_host.App.CurrentMeasurement.DataDictionary["Center Frequency"];
            // Saving to register 3 and recalling it brings back 100 MHz over the 200 MHz set in
            // between.
            _host.Send("CF 100MZ;SV 3;CF 200MZ;RC 3;");
            Assert.Equal(100e6, cf.Value);
            // The save lock is the 8566's only.
            _host.Send("KS(;CF 300MZ;SAVES 4;CF 400MZ;RCLS 4;KS);");
            Assert.Equal(300e6, cf.Value);

            // PWRON is a named register. RC LAST brings back the state from before the latest
            // preset, here the 123 MHz set before IP.
            _host.Send("CF 150MZ;SAVES PWRON;CF 250MZ;RC PWRON;");
            Assert.Equal(150e6, cf.Value);
            _host.Send("CF 123MZ;IP;");
            Assert.Equal(cf.DefaultValue, cf.Value);
            _host.Send("RC LAST;");
            Assert.Equal(123e6, cf.Value);
            // Each of the three preset forms resets CF from 110 MHz to its default.
            foreach (string preset in new[] { "*RST", ":INST:DEF", "KST;" })
            {
                _host.Send("CF 110MZ;");
                _host.Send(preset);
                Assert.Equal(cf.DefaultValue, cf.Value);
            }

            // The screen-copy, print and plot commands are taken without an error.
            _host.Send("SCRLC shot;PRINT;PRINT 1;PLOT 0,0,100,100;");
            Assert.Equal("0", _host.Query("ERR?;"));
            _host.Send("RC LASTX;");
            Assert.Equal("112", _host.Query("ERR?;"));

            // The 856x keeps a reply not read over a preset.
            _host.Gpib.Write("CF?;");
            // An IP sent between the write and the read leaves the CF reply for Pending to find.
            _host.Send("IP;");
            Assert.NotNull(Pending());
        }

        [Fact]
        public void SaveLockAndPresetOn8566()
        {
            _host.Select(LegacyEmulationMode.HP8566B);
            IDoubleParameter cf = (IDoubleParameter)_host.App.CurrentMeasurement.DataDictionary["Center Frequency"];
            // KS( locks saving on this model. The second SV 5 is refused, RC 5 brings back 510
            // MHz, and the message line shows text.
            _host.Send("CF 510MZ;SV 5;KS(;CF 520MZ;SV 5;RC 5;");
            Assert.Equal(510e6, cf.Value);
            MessageService messages = (MessageService)InstrumentServiceProvider.GetService<IMessageService>();
            string locked = messages.MessageLine;
            Assert.NotEmpty(locked);
            // After KS) unlocks, SV 5 stores 540 MHz and the message line changes.
            _host.Send("KS);CF 540MZ;SV 5;CF 550MZ;RC 5;");
            Assert.Equal(540e6, cf.Value);
            Assert.NotEqual(locked, messages.MessageLine);

            // IP empties the output buffer and makes CF the active function.
            _host.Gpib.Write("CF?;");
            // Unlike on the other model, the unread reply is gone after IP, and OA reports CF even
            // though SP was entered last.
            _host.Send("SP 1MZ;IP;");
            Assert.Null(Pending());
            Assert.Equal(cf.Value, double.Parse(_host.Query("OA;")));
        }

        [Fact]
        public void LearnStringBringsTheStateBack()
        {
            _host.Select(LegacyEmulationMode.HP8566B);
            _host.Send("CF 123MZ;SP 2MZ;RL -20DM;RB 10KZ;LG 1DB;");
            _host.Gpib.Write("OL?;");
            // ReadBytes rather than Read, because the learn string is binary: 80 bytes ending in
            // 0xA2.
            byte[] learn = _host.Gpib.ReadBytes(TimeSpan.FromSeconds(10));
            _host.Gpib.WaitIdle(TimeSpan.FromSeconds(10));
            Assert.Equal(80, learn.Length);
            Assert.Equal(0xA2, learn[79]);

            _host.Send("IP;");
            // IP runs first so that the values read afterward must come from the learn string. The
            // bytes go back after OL as space-separated decimal numbers.
            _host.Send("OL " + string.Join(" ", learn.Select(b => b.ToString())) + ";");
            Assert.Equal(123e6, double.Parse(_host.Query("CF?;")));
            Assert.Equal(2e6, double.Parse(_host.Query("SP?;")));
            Assert.Equal(-20, double.Parse(_host.Query("RL?;")));
            Assert.Equal(10e3, double.Parse(_host.Query("RB?;")));
            Assert.Equal(1, double.Parse(_host.Query("LG?;")));

            // OT returns annotation text that shows the restored settings.
            string annotation = _host.Query("OT;");
            Assert.Contains("RES BW 10000 Hz", annotation);
            Assert.Contains("SPAN 2000000 Hz", annotation);
            Assert.Contains("REF -20 dBm", annotation);
        }

        [Fact]
        public void ActiveFunctionByFamily()
        {
            _host.Select(LegacyEmulationMode.HP8566B);
            _host.Send("CF 100MZ;");
            Assert.Equal(100e6, double.Parse(_host.Query("OA;")));
            // The query mark after SP 2MZ reads back the value just entered.
            Assert.Equal(2e6, double.Parse(_host.Query("SP 2MZ;?")));
            _host.Gpib.Write("HD;OA;");
            // After HD, OA answers with a bare carriage return.
            Assert.Equal("\r", _host.Gpib.Read(TimeSpan.FromSeconds(10)));
            _host.Gpib.WaitIdle(TimeSpan.FromSeconds(10));

            _host.Select(LegacyEmulationMode.HP8563E);
            // On this model OA writes nothing and is a command error.
            _host.Send("CF 100MZ;OA;");
            Assert.Null(Pending());
            Assert.Equal("112", _host.Query("ERR?;"));

            _host.Select(LegacyEmulationMode.HP8594E);
            // On this model OA also writes nothing, and its error is not checked.
            _host.Send("CF 100MZ;OA;");
            Assert.Null(Pending());
        }
    }

    /// <summary>The active function mirrored to the display of the program's window.</summary>
    [Collection("Window")]
    [Trait("Transport", "Window")]
    public class ActiveFunctionDisplayTests
    {
        readonly ScreenHost _s;

        public ActiveFunctionDisplayTests(ScreenHost s)
        {
            _s = s;
        }

        [Fact]
        public void ActiveFunctionIsShownOnTheDisplay()
        {
            _s.Remote.Send("CF 100MZ;");
            // The selected object of the active-function view is read on the UI thread.
            IParameter shown = (IParameter)_s.Ui(() => _s.Display.PanelBase.ActiveFunction.SelectedObject);
            // It is the UI center-frequency parameter, which holds the value sent remotely.
            Assert.Same(_s.App.CurrentMeasurement.DataDictionary["Center Frequency UI"], shown);
            Assert.Equal(100e6, (double)shown.Value);
        }
    }
}
