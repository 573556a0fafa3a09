// Stand-in for the docking manager of the third-party Windows Forms control library that the
// host's result views use; that library is paid for and not to be had here.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;

namespace Syncfusion.Windows.Forms.Tools
{
    /// <summary>
    /// Docks the windows of a view: each window enabled for docking fills its view where
    /// DockToFill is set, once the initialization ends. It has no floating or hidden windows, no
    /// captions and keeps no saved layouts.
    /// </summary>
    public class DockingManager : Component, ISupportInitialize
    {
        readonly List<Control> _docked = new List<Control>();
        bool _initializing;

        public bool AutoHideEnabled { get; set; }
        public bool CloseEnabled { get; set; }
        public MemoryStream DockLayoutStream { get; set; }
        public bool DockToFill { get; set; }
        public bool ShowCaption { get; set; }

        /// <summary>Raised when the docking state has been put in place.</summary>
        public event EventHandler NewDockStateEndLoad;

        /// <summary>The label of a docked window (the text of its caption).</summary>
        public void SetDockLabel(Control control, string label)
        {
            control.Text = label;
        }

        public void SetEnableDocking(Control control, bool enable)
        {
            _docked.Remove(control);
            if (enable)
                _docked.Add(control);
            if (!_initializing)
                Dock();
        }

        public void BeginInit()
        {
            _initializing = true;
        }

        public void EndInit()
        {
            _initializing = false;
            Dock();
            if (NewDockStateEndLoad != null)
                NewDockStateEndLoad(this, EventArgs.Empty);
        }

        void Dock()
        {
            foreach (Control c in _docked)
                c.Dock = DockToFill ? DockStyle.Fill : DockStyle.None;
        }
    }
}
