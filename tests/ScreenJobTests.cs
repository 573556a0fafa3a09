/*
 * Starts the program through its assembly entry point on a background STA thread. It then waits
 * for the window and display to appear and for the translator to process messages, and wraps the
 * program in an RlbcHost so tests can both click keys and send remote commands. ScreenHost is a
 * collection fixture, so every class in the Window collection sees the panels and parameters that
 * earlier tests left. Control reads and clicks go through Ui onto the window's thread, while Value
 * reads parameters directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Agilent.SA.Application;
using Agilent.SA.GPSA;
using Agilent.SA.InstInterfaces;
using Keysight.SA.Data;
using Xunit;

namespace Agilent.SA.Rlbc.Tests
{
    /// <summary>
    /// The program started by its own Main on a UI thread, its window shown (under Xvfb), and
    /// driven as a user does: by clicking the window's buttons. Its own process (trait
    /// Transport=Window), since the program serves one transport per process.
    /// </summary>
    public sealed class ScreenHost : IDisposable
    {
        readonly Thread _ui;

        public ScreenHost()
        {
            // The entry point gets an empty argument array. IsBackground lets the test process
            // exit even if the message loop is still running.
            _ui = new Thread(() => typeof(RLBCApplication).Assembly.EntryPoint.Invoke(null, new object[] { new string[0] })) { IsBackground = true };
            // Windows Forms needs a single-threaded apartment, and the apartment must be set
            // before Start.
            _ui.SetApartmentState(ApartmentState.STA);
            _ui.Start();
            // Polls every 50 ms for up to 30 s. The display is searched only once the first open
            // form has a handle, because Invoke needs one. If time runs out, Display stays null
            // and the line after the loop throws.
            for (DateTime end = DateTime.UtcNow.AddSeconds(30); Display == null && DateTime.UtcNow < end; Thread.Sleep(50))
            {
                Window = System.Windows.Forms.Application.OpenForms.Cast<Form>().FirstOrDefault();
                if (Window != null && Window.IsHandleCreated)
                    Display = Ui(() => All(Window).OfType<RLBCApplicationDisplay>().FirstOrDefault());
            }
            App = (RLBCApplication)Display.Application;
            // The loop body is empty: it waits up to 30 s for the translator to exist and process
            // messages before Remote is built.
            for (DateTime end = DateTime.UtcNow.AddSeconds(30); (App.Translator == null || !App.Translator.ProcessMessages) && DateTime.UtcNow < end; Thread.Sleep(50)) { }
            Remote = new RlbcHost(App);
        }

        /// <summary>The controller side of the program's GPIB port.</summary>
        public RlbcHost Remote { get; private set; }

        public Form Window { get; private set; }
        public RLBCApplicationDisplay Display { get; private set; }
        public RLBCApplication App { get; private set; }

        public T Ui<T>(Func<T> f)
        {
            // Control.Invoke runs f on the window's thread and waits for it to finish. The boxed
            // result is then cast back to T.
            return (T)Window.Invoke(f);
        }

        /// <summary>Clicks the shown button whose text begins with the label.</summary>
        public void Press(string label)
        {
            // Returning 0 only lets the action fit Ui's Func. First throws if no visible button in
            // the display starts with the label.
            Ui(() => { Buttons(Display).First(b => b.Text.StartsWith(label)).PerformClick(); return 0; });
        }

        /// <summary>The first line of each soft key shown.</summary>
        public string[] Keys()
        {
            // Only the panel base's buttons count here, unlike Press, which searches the whole
            // display. Multi-line key text keeps only the part before the first newline.
            return Ui(() => Buttons(Display.PanelBase).Select(b => b.Text.Split('\n')[0]).ToArray());
        }

        public string Title()
        {
            return Ui(() => Display.PanelBase.Panel.Title);
        }

        public string ShownView()
        {
            return Ui(() => All(Display).OfType<ResultsView>().Single(v => v.Visible).ViewName);
        }

        public object Value(string key)
        {
            // Reads the parameter on the calling thread, not through Ui.
            return App.CurrentMeasurement.DataDictionary[key].Value;
        }

        internal static IEnumerable<Control> All(Control c)
        {
            // Walks depth-first, yielding each control before its children, at every depth.
            return c.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(All(x)));
        }

        static IEnumerable<Button> Buttons(Control c)
        {
            // Visible is false for a control whose parent is hidden, so only buttons on screen are
            // returned.
            return All(c).OfType<Button>().Where(b => b.Visible);
        }

        public void Dispose()
        {
            // Close runs on the UI thread, and Join waits up to 10 s for the entry point to
            // return. The background thread does not hold the process open after that.
            Window.Invoke(new Action(Window.Close));
            _ui.Join(10000);
        }
    }

    /// <summary>
    /// xUnit creates one ScreenHost for all classes in the Window collection and disposes it after
    /// the last of them.
    /// </summary>
    [CollectionDefinition("Window")]
    public class WindowCollection : ICollectionFixture<ScreenHost> { }

    [Collection("Window")]
    [Trait("Transport", "Window")]
    public class ScreenJobTests
    {
        readonly ScreenHost _s;

        public ScreenJobTests(ScreenHost s)
        {
            _s = s;
        }

        [Fact]
        public void StartOpensTheMainWindowWithTheRlcApplicationRunning()
        {
            Assert.True(_s.Ui(() => _s.Window.Visible));
            // The caption and the container's current application both point to the application
            // started by the fixture.
            Assert.Equal("RLC", _s.Ui(() => _s.Window.Text));
            Assert.Same(_s.App, InstrumentServiceProvider.GetService<IApplicationContainer>().CurrentApplication);
            Assert.True(_s.App.Translator.ProcessMessages);
            Assert.Equal("Normal", _s.ShownView());
        }

        [Fact]
        public void ModeSetupOpensItsPanelAndItsBranches()
        {
            _s.Press("Mode Setup");
            Assert.Equal("Mode > Mode Setup", _s.Title());
            Assert.Equal(new[] { "Command Error", "Logging", "Preferences", "Restore" }, _s.Keys());

            _s.Press("Logging");
            Assert.Equal(new[] { "Prev Page", "Next Page", "Cmd Err Log", "Refresh", "Clear Log" }, _s.Keys());
            Assert.Equal("CommandLogView", _s.ShownView());
            _s.Press("Return");
            Assert.Equal("Normal", _s.ShownView());

            IDoubleParameter cf = (IDoubleParameter)_s.App.CurrentMeasurement.DataDictionary["Center Frequency"];
            // CF is set to 1 GHz in code, so the test can see Restore bring it back to its
            // default.
            cf.Value = 1e9;
            _s.Press("Restore");
            Assert.Equal(cf.DefaultValue, cf.Value);

            _s.Press("Preferences");
            Assert.Equal("Preferences", _s.Title());
            _s.Press("Command");
            Assert.Equal(new[] { "KSK Tolerance", "Analog Out", "No Terminator" }, _s.Keys());
            _s.Press("Return");
            _s.Press("System/User");
            Assert.Equal("IDN Response", _s.Title());
            Assert.Equal(new[] { "System Option", "User Option" }, _s.Keys());
        }

        [Fact]
        public void KeysSetTheirParameters()
        {
            _s.Press("Mode Setup");
            // Each press of Command Error flips LegacyAdvisories: the first gives Off and the
            // second gives On again.
            _s.Press("Command Error");
            Assert.Equal(LegacyAdvisoriesEnabled.Off, _s.Value("LegacyAdvisories"));
            _s.Press("Command Error");
            Assert.Equal(LegacyAdvisoriesEnabled.On, _s.Value("LegacyAdvisories"));

            _s.Press("Preferences");
            // One press of LimitBw turns the frequency limits Off. Choosing Best Speed under Sweep
            // sets the sweep-time rule and leaves the Preferences panel shown.
            _s.Press("LimitBw");
            Assert.Equal(LegacyRBWVBWLimit.Off, _s.Value("LegacyFreqLimits"));
            _s.Press("Sweep");
            _s.Press("Best Speed");
            Assert.Equal(LegacySweepTimeRule.Speed, _s.Value("LegacySweepTime"));
            Assert.Equal("Preferences", _s.Title());
        }
    }
}
