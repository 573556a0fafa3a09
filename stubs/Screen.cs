// Stand-in for the instrument host framework: the program's window and the application's display
// (its result views, the soft-key column with a Mode Setup key, the active function, the text
// editor) and the helpers the display code uses. There is no graph renderer: the measurement's
// view is a placeholder.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Agilent.SA.Application;
using Agilent.SA.GPSA;
using Agilent.SA.Measurements;
using Keysight.SA.Data;
using IDataObject = Keysight.SA.Data.IDataObject;
using Syncfusion.Windows.Forms.Tools;

namespace Agilent.SA.Application
{
    public class ApplicationMainBase
    {
        /// <summary>The program's start: runs the form (whose load starts the application) until it closes.</summary>
        public static void DoMain<TMain, TForm>(string[] args) where TMain : ApplicationMainBase, new() where TForm : Form, new()
        {
            System.Windows.Forms.Application.EnableVisualStyles();
            System.Windows.Forms.Application.Run(new TForm());
        }
    }

    /// <summary>The program's window: it starts the application and holds its view; closing it ends the application.</summary>
    public class ApplicationFormBase : Form
    {
        protected IApplication _theApp;
        protected Control _theAppView;

        public ApplicationFormBase()
        {
            ClientSize = new Size(1000, 760);
        }

        /// <summary>Creates the application, puts its view in the window, then starts it as the host does.</summary>
        protected void Start<TApp>(string name) where TApp : GPSAApplication, new()
        {
            TApp app = ApplicationHost.Create<TApp>(name);
            _theApp = app;
            CreateView();
            _theAppView.Dock = DockStyle.Fill;
            Controls.Add(_theAppView);
            Text = name;
            ApplicationHost.Run(app);
        }

        /// <summary>Creates the application's view; by default the host's display.</summary>
        protected virtual void CreateView()
        {
            _theAppView = new GpsaAppDisplay(InstrumentStyle.Parallel, _theApp);
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            IDisposable app = _theApp as IDisposable;
            _theApp = null;
            if (disposing && app != null)
                app.Dispose();
        }
    }

    public interface IResultsView
    {
        string ViewName { get; }
    }

    public interface IMeasurementViewContainer
    {
        void ActiveView(IResultsView view);
    }

    /// <summary>A view of results: windows docked in it by its docking manager, one of them in front.</summary>
    public class ResultsView : UserControl, IResultsView
    {
        protected DockingManager _dockingManager = new DockingManager();
        Control _currentWindow;

        public string ViewName { get; set; }

        public Control CurrentWindow
        {
            get { return _currentWindow; }
            set { _currentWindow = value; value.BringToFront(); }
        }

        public void AddWindow(Control window)
        {
            Controls.Add(window);
        }

        /// <summary>The view comes into sight.</summary>
        protected virtual void Activate()
        {
            Visible = true;
            BringToFront();
        }

        protected virtual void InActivate()
        {
            Visible = false;
        }

        internal void SetActive(bool active)
        {
            if (active)
                Activate();
            else
                InActivate();
        }
    }

    /// <summary>One result in a view, with the border the host frames it with (the stand-in draws none, so it is hidden).</summary>
    public class ResultControl : UserControl
    {
        protected Control _border = new Panel { Name = "_border", Visible = false };

        public ResultControl()
        {
            Controls.Add(_border);
        }
    }

    /// <summary>The active function: the parameter a key or a command made active, its value, and an entry for a new one.</summary>
    public class ActiveFunctionControl : Panel
    {
        readonly Label _label = new Label { Dock = DockStyle.Top, Height = 36 };
        readonly TextBox _entry = new TextBox { Dock = DockStyle.Top };
        object _selected;
        bool _parameterVisible = true;

        public ActiveFunctionControl()
        {
            BackColor = Color.Black;
            _label.ForeColor = Color.Yellow;
            _entry.KeyDown += (s, e) => { if (e.KeyCode == Keys.Enter) Enter(_entry.Text); };
            Controls.AddRange(new Control[] { _entry, _label });
        }

        public object SelectedObject
        {
            get { return _selected; }
            set { _selected = value; ShowValue(); }
        }

        public bool ParameterVisible
        {
            get { return _parameterVisible; }
            set { _parameterVisible = value; ShowValue(); }
        }

        /// <summary>A value typed for the active function, written to its parameter.</summary>
        void Enter(string text)
        {
            IDataObject data = _selected as IDataObject;
            if (data == null)
                return;
            try
            {
                data.Value = text;
                _entry.Clear();
                ShowValue();
            }
            catch (Exception e)
            {
                _label.Text = e.Message;
            }
        }

        internal void ShowValue()
        {
            IParameter p = _selected as IParameter;
            _entry.Visible = _label.Visible = _parameterVisible && p != null;
            if (p != null)
                _label.Text = (string.IsNullOrEmpty(p.DisplayName) ? p.Key : p.DisplayName) + "\n" + p.FormattedValue;
        }
    }

    /// <summary>A text editor shown in place of the soft keys: Done (or Enter) gives the text, Cancel drops it.</summary>
    public class AlphaEditorPanel : UserControl
    {
        readonly TextBox _text = new TextBox { Dock = DockStyle.Top };

        public AlphaEditorPanel(GpsaMeasViewContainer container)
        {
            Button done = new Button { Text = "Done", Dock = DockStyle.Top, Height = 40 };
            Button cancel = new Button { Text = "Cancel", Dock = DockStyle.Top, Height = 40 };
            done.Click += (s, e) => { if (DoneEvent != null) DoneEvent(this, new StringEventArgs(_text.Text)); };
            cancel.Click += (s, e) => { if (CancelEvent != null) CancelEvent(this, EventArgs.Empty); };
            _text.KeyDown += (s, e) => { if (e.KeyCode == Keys.Enter) done.PerformClick(); };
            Controls.AddRange(new Control[] { cancel, done, _text });
        }

        public event EventHandler DoneEvent;
        public event EventHandler CancelEvent;

        public void ShowEditBox(string text)
        {
            _text.Text = text;
        }
    }

    public class StringEventArgs : EventArgs
    {
        public StringEventArgs(string value)
        {
            Value = value;
        }

        public string Value { get; private set; }
    }

    public static class AppHelpProvider
    {
        /// <summary>Whether help mode is on (a key then shows its help instead of acting). The stand-in has no help.</summary>
        public static bool State { get { return false; } }
    }

    public static class ControlsHelper
    {
        /// <summary>Runs the action on the control's thread, waiting at most timeoutMs; at once on that thread or before the control has a window.</summary>
        public static void SafeInvoke(Control control, Action action, int timeoutMs)
        {
            if (control.IsHandleCreated && control.InvokeRequired)
                control.BeginInvoke(action).AsyncWaitHandle.WaitOne(timeoutMs);
            else
                action();
        }

        public static void SafeBeginInvoke(this Control control, MethodInvoker method)
        {
            if (control.IsHandleCreated && control.InvokeRequired)
                control.BeginInvoke(method);
            else
                method();
        }
    }
}

namespace Agilent.SA.GPSA
{
    /// <summary>
    /// An application's display: the views of its measurement, and beside them the soft-key
    /// column with a Mode Setup key and a Return key (back to the panel before).
    /// </summary>
    public class GpsaAppDisplay : UserControl
    {
        protected GpsaMeasViewContainer m_gpsaMeasViewContainer;
        protected IMeasurementViewContainer _currentMeasView;
        readonly Panel _views = new Panel { Dock = DockStyle.Fill };

        public GpsaAppDisplay(InstrumentStyle style, IApplication app)
        {
            Application = app;
            IMeasurement meas = app == null ? null : app.CurrentMeasurement;
            PanelBase = new SoftPanelContainer(meas == null ? null : meas.DataDictionary) { Dock = DockStyle.Fill };
            Button modeSetup = new Button { Text = "Mode Setup", Dock = DockStyle.Bottom, Height = 40 };
            Button back = new Button { Text = "Return", Dock = DockStyle.Bottom, Height = 40 };
            modeSetup.Click += (s, e) => PanelBase.Guard(ProcessModeSetup);
            back.Click += (s, e) => PanelBase.Guard(() => PanelBase.SetContext(SoftPanelInfo.ReturnToPrevious));
            Panel column = new Panel { Dock = DockStyle.Right, Width = 194 };
            column.Controls.AddRange(new Control[] { PanelBase, back, modeSetup });
            Controls.AddRange(new Control[] { _views, column });
            Size = new Size(1000, 760);
            if (meas != null)
                InitializeDefaultGpsaView();
        }

        public IApplication Application { get; private set; }
        public SoftPanelContainer PanelBase { get; private set; }

        protected virtual void InitializeDefaultGpsaView()
        {
            m_gpsaMeasViewContainer = new GpsaMeasViewContainer(Application.CurrentMeasurement, this, false);
            _currentMeasView = m_gpsaMeasViewContainer;
            AddView(Application.CurrentMeasurement, _currentMeasView);
        }

        /// <summary>Shows the measurement's views in the display.</summary>
        protected void AddView(IMeasurement meas, IMeasurementViewContainer view)
        {
            Control control = (Control)view;
            control.Dock = DockStyle.Fill;
            _views.Controls.Add(control);
            control.BringToFront();
        }

        /// <summary>What the Mode Setup key does.</summary>
        protected virtual void ProcessModeSetup() { }
    }

    /// <summary>The views of a measurement, one shown at a time; the first is the measurement's own.</summary>
    public class GpsaMeasViewContainer : Panel, IMeasurementViewContainer
    {
        readonly List<ResultsView> _views = new List<ResultsView>();

        public GpsaMeasViewContainer(IMeasurement meas, GpsaAppDisplay display, bool flag)
        {
            AddView(new MeasurementView(meas));
            ActiveView(_views[0]);
        }

        public IResultsView CurrentView { get; private set; }

        public void AddView(ResultsView view)
        {
            view.Dock = DockStyle.Fill;
            view.Visible = false;
            _views.Add(view);
            Controls.Add(view);
        }

        public void ActiveView(string viewName)
        {
            ActiveView(_views.FirstOrDefault(v => v.ViewName == viewName));
        }

        /// <summary>Shows the view in place of the one shown; null leaves the shown one.</summary>
        public void ActiveView(IResultsView view)
        {
            ResultsView next = view as ResultsView;
            if (next == null || next == CurrentView)
                return;
            ControlsHelper.SafeInvoke(this, () =>
            {
                ResultsView shown = CurrentView as ResultsView;
                CurrentView = next;
                if (shown != null)
                    shown.SetActive(false);
                next.SetActive(true);
            }, 5000);
        }
    }

    /// <summary>The measurement's view. The stand-in has no graph renderer: it names the measurement.</summary>
    class MeasurementView : ResultsView
    {
        public MeasurementView(IMeasurement meas)
        {
            GPSAMeasurement gpsa = meas as GPSAMeasurement;
            ViewName = "Normal";
            BackColor = Color.Black;
            Controls.Add(new Label
            {
                Dock = DockStyle.Fill,
                ForeColor = Color.LightGreen,
                TextAlign = ContentAlignment.MiddleCenter,
                Text = (gpsa == null ? "Measurement" : gpsa.DisplayName) + "\n(the host stand-in draws no graph)",
            });
        }
    }
}

namespace Agilent.SA.Forms
{
    /// <summary>A list view with a title and a header, as printed.</summary>
    public class ListViewEx : ListView
    {
        public bool FitToPage { get; set; }
        public string Header { get; set; }
        public string Title { get; set; }
    }
}
