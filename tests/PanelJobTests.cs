/*
 * Clicks through the window's Mode Setup panels and checks that keys reach the state they control:
 * the command log view, the preference parameters, the message terminator and the identity reply.
 * Both tests share one window host, and each starts by pressing Mode Setup. Keys are clicked on
 * the UI thread, while remote commands go in through the host's controller side. The log test
 * empties the log before it counts anything.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Agilent.SA.Types;
using Keysight.SA.Data;
using Xunit;

namespace Agilent.SA.Rlbc.Tests
{
    /// <summary>
    /// The panels' keys and the command log view, in the program started by its own Main;
    /// commands go in through the controller side of its GPIB port.
    /// </summary>
    [Collection("Window")]
    [Trait("Transport", "Window")]
    public class PanelJobTests
    {
        readonly ScreenHost _s;

        public PanelJobTests(ScreenHost s)
        {
            _s = s;
        }

        /// <summary>
        /// Reads the third column header of the display's only list view, which shows the page
        /// range and the total of the command log. Single throws if the display holds more or fewer
        /// than one list view.
        /// </summary>
        string LogHeader()
        {
            return _s.Ui(() => ScreenHost.All(_s.Display).OfType<ListView>().Single().Columns[2].Text);
        }

        /// <summary>
        /// Fills the first visible text box; the caller then presses Done to take the text.
        /// </summary>
        void Type(string text)
        {
            _s.Ui(() => ScreenHost.All(_s.Display).OfType<TextBox>().First(t => t.Visible).Text = text);
        }

        [Fact]
        public void LoggingPanelPagesRefreshesAndClearsTheCommandLog()
        {
            // The measurement hands the log's operations to the host.
            Hashtable operations = ((Agilent.SA.Measurements.GPSAMeasurement)_s.App.CurrentMeasurement).RLBCOperHT;
            // The Refresh entry of the operations table returns the log records as string triples,
            // so the test can count records apart from the view.
            Func<List<Tuple<string, string, string>>> records = (Func<List<Tuple<string, string, string>>>)operations["Refresh"];
            ((Action)operations["ClearLog"])();
            Assert.Empty(records());
            _s.Press("Mode Setup");
            _s.Press("Logging");
            Assert.Equal("Message ( 0 to 0 of 0 )", LogHeader());
            _s.Press("Cmd Err Log");
            Assert.Equal(LegacyCommandLogMode.On, _s.Value("LegacyCommandLogEnabled"));

            // Level 9 logs commands and command errors.
            _s.Remote.Send("DIAGLOGLEVEL 9;CF 100MZ;" + string.Concat(Enumerable.Repeat("XQZ;", 40)));
            _s.Press("Refresh");
            // One CF command and 40 bad commands make 41 records. The last page shows 10 to 41,
            // which is 32 records ending at the newest, and Prev Page goes back to the start.
            Assert.Equal("Message ( 10 to 41 of 41 )", LogHeader());
            _s.Press("Prev Page");
            Assert.Equal("Message ( 1 to 33 of 41 )", LogHeader());
            _s.Press("Next Page");
            Assert.Equal("Message ( 10 to 41 of 41 )", LogHeader());
            Assert.Equal(41, records().Count);
            // The oldest record carries the command type in its second field.
            Assert.Equal(TextFileLog.Command, records()[0].Item2);
            // This is the second press of Cmd Err Log, after the one above that set it On.
            _s.Press("Cmd Err Log");
            _s.Press("Clear Log");
            Assert.Equal("Message ( 0 to 0 of 0 )", LogHeader());
            _s.Press("Return");
            Assert.Equal("Normal", _s.ShownView());
        }

        [Fact]
        public void PreferenceKeysReachTheirConsumers()
        {
            IEnumParameter coupling = (IEnumParameter)_s.App.CurrentMeasurement.DataDictionary["Input Coupling"];
            IEnumParameter analogOut = (IEnumParameter)_s.App.CurrentMeasurement.DataDictionary["Analog Out"];
            _s.Press("Mode Setup");
            _s.Press("Preferences");
            // Two presses of AttOffset go to 10 and then back to 0.
            _s.Press("AttOffset");
            Assert.Equal(10.0, _s.Value("LegacyAttOffset"));
            _s.Press("AttOffset");
            Assert.Equal(0.0, _s.Value("LegacyAttOffset"));
            _s.Press("AC/DC Preset");
            _s.Press("AC Coupled");
            Assert.Equal(InputCoupling.AC, coupling.Value);
            _s.Press("DC Coupled");
            Assert.Equal(InputCoupling.DC, coupling.Value);
            coupling.Value = InputCoupling.AC;
            // As X-Series keeps the AC coupling that was set in code, while the two coupling keys
            // set the coupling directly.
            _s.Press("As X-Series");
            Assert.Equal(InputCoupling.AC, coupling.Value);
            _s.Press("Return");

            _s.Press("Command");
            // Analog Out is set to Linear in code before each choice, so any change can only come
            // from the key. As Legacy replaces Linear with the legacy default, and As X-Series
            // keeps it.
            analogOut.Value = AnalogOutMode.Linear;
            _s.Press("Analog Out");
            _s.Press("As Legacy");
            Assert.Equal(AnalogOutMode.SALegacyDefault, analogOut.Value);
            analogOut.Value = AnalogOutMode.Linear;
            _s.Press("As X-Series");
            Assert.Equal(AnalogOutMode.Linear, analogOut.Value);
            _s.Press("Return");

            // With No Terminator on, a message that ends in ERR? is taken without an end.
            _s.Press("No Terminator");
            // The four-zero reply shows that the unterminated query was answered. The second press
            // of No Terminator turns it off again.
            _s.Remote.Gpib.Write(Encoding.ASCII.GetBytes("ERR?"), false);
            Assert.Equal("0,0,0,0", _s.Remote.Gpib.Read(TimeSpan.FromSeconds(5)).Trim());
            _s.Press("No Terminator");
            _s.Press("Return");

            _s.Press("System/User");
            _s.Press("User Option");
            Type("OPT 1DN");
            _s.Press("Done");
            // The user option string replaces the reply to both the legacy ID? query and the SCPI
            // option query.
            Assert.Equal("OPT 1DN", _s.Remote.Query("ID?;"));
            Assert.Equal("OPT 1DN", _s.Remote.Query(":SYST:OPT?;"));
            _s.Press("System Option");
            // After System Option, ID? gives the model name again and the option query no longer
            // returns the user string.
            Assert.Equal("HP8590L", _s.Remote.Query("ID?;"));
            Assert.NotEqual("OPT 1DN", _s.Remote.Query(":SYST:OPT?;"));
        }
    }
}
