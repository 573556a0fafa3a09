/*
 * Displays the shared text log as a paged, colour-coded list and lets a results view page through
 * it. LogViewResultControl treats the log as 256-byte lines: it counts lines from the file length,
 * seeks to the first line of the page and reads a page of lines. It splits each line on '|' into
 * timestamp, type and message columns. CommandLogView hosts that control, subscribes to the
 * TextFileLog page, refresh and clear events while it is active, and forwards each one to the
 * control.
 */
using System;
using System.IO;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Resources;

using Agilent.SA.Types;
using Agilent.SA.Utils;
using Agilent.SA.PluginUtils;
using Agilent.SA.Application;
using Agilent.SA.Application.Controls;
using Agilent.SA.GpsaApplication;
using Agilent.SA.GpsaTypes;
using Agilent.SA.InstInterfaces;
using Agilent.SA.GPSA;
using Agilent.SA.Forms;
using Agilent.SA.Rlbc;
using Keysight.SA.MeasCore;
using Keysight.SA.MeasPresentation;
using Agilent.SA.Measurements;
using Keysight.SA.Data;

namespace Agilent.SA.Rlbc
{
    #region LogViewResultControl
    class LogViewResultControl : ResultControl
    {
        String m_filePath;

        IDataDictionary m_settings;

        FileStream m_fileStream = null;
        StreamReader m_textStream = null;

        /// <summary>
        /// Page size; UpdateLog reads while its counter is at most this value, so up to 33 lines
        /// show on a page.
        /// </summary>
        const int m_textBoxLines = 32;
        /// <summary>
        /// Zero-based first line of the page on display; PageUp and PageDown step from it.
        /// </summary>
        int m_currentStart = 0;
        int m_totalLines = 0;

        ResourceManager res;

        private ListViewEx lst_LogDisplay;
        private System.Windows.Forms.ColumnHeader TimeStamp;
        private System.Windows.Forms.ColumnHeader Type;
        private System.Windows.Forms.ColumnHeader Message;
        public LogViewResultControl(String filePath,IDataDictionary settings)
        {

            InitializeComponent();

            res = new ResourceManager(typeof(LogViewResultControl));


            m_filePath = filePath;
            m_settings = settings;
        }

        public void DrawLog()
        {
            // UpdateLog clamps Int32.MaxValue to the last full page, so a redraw always shows the
            // end of the log.
            UpdateLog(Int32.MaxValue);
        }

        private void UpdateLog(Int32 startLine)
        {
            // Holds TextFileLog.syncHandle through the whole open, read and close, so no other
            // code that locks the same handle runs in between.
            lock (TextFileLog.syncHandle)
            {
                lst_LogDisplay.Items.Clear();
                try
                {
                    // Opens TextFileLog.filePath read-only with ReadWrite sharing, so the file can
                    // be read while it is also open for writing.
                    m_fileStream = File.Open(TextFileLog.filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                    m_textStream = new StreamReader(m_fileStream);
                }
                catch
                {
                    // This text splits into three fields, so it shows in the Message column in the
                    // default colour. The finally below is not reached, because the stream never
                    // opened.
                    AppendLine(" ||Error Opening File");
                    lst_LogDisplay.Visible = true;
                    return;
                }

                try
                {
                    m_totalLines = FindNumberOfLines();

                    if (startLine > m_totalLines - m_textBoxLines)
                        startLine = m_totalLines - m_textBoxLines;
                    if (startLine < 0)
                        startLine = 0;

                    m_currentStart = startLine;
                    MoveToLine(startLine);

                    Int32 nLinesUp = 0;
                    String inStr = m_textStream.ReadLine();
                    // Stops at the end of the file or after 33 lines.
                    while ((inStr != null) && (nLinesUp <= m_textBoxLines))
                    {
                        AppendLine(inStr.Trim());
                        nLinesUp++;
                        inStr = m_textStream.ReadLine();
                    }

                    // The header shows a one-based first line; when nothing was read, first and
                    // last both equal the start.
                    Int32 lastLineDisplayed = m_currentStart + nLinesUp;
                    Int32 firstLineDisplayed = m_currentStart;
                    if (nLinesUp != 0)
                        firstLineDisplayed++;
                    lst_LogDisplay.Columns[2].Text = "Message ( "
                                                   + firstLineDisplayed.ToString()
                                                   + " to "
                                                   + lastLineDisplayed.ToString()
                                                   + " of "
                                                   + m_totalLines.ToString()
                                                   + " )";
                }
                catch
                {
                    AppendLine(" ||Error Loading File");
                    lst_LogDisplay.Visible = true;
                    return;
                }
                finally
                {
                    // Runs on success and on a load failure, closing the file stream each time so
                    // it is not left open between redraws.
                    lst_LogDisplay.Visible = true;

                    m_fileStream.Close();
                }
            }
        }

        private void AppendLine(String inStr)
        {
            try
            {
                Char[] delimStr = new Char[] { '|' };
                // Expects 'timestamp|type|message'. The fields become the item's columns and the
                // type picks the text colour; unknown types keep the default colour.
                String[] parseStr = inStr.Split(delimStr);

                ListViewItem item = new ListViewItem(parseStr);

                switch (parseStr[1])
                {
                    case "Command":
                        item.ForeColor = Color.Black;
                        break;
                    case "Comment":
                        item.ForeColor = Color.DarkGreen;
                        break;
                    case "Cmd Error":
                        item.ForeColor = Color.Red;
                        break;
                    case "Param Error":
                        item.ForeColor = Color.Red;
                        break;
                    case "Cmd not Supported":
                        item.ForeColor = Color.Maroon;
                        break;
                    case "Parser Input":
                        item.ForeColor = Color.Gray;
                        break;
                    case "Parser Output":
                        item.ForeColor = Color.Gray;
                        break;
                    case "State":
                        item.ForeColor = Color.Blue;
                        break;
                    case "StatusByte":
                        item.ForeColor = Color.Blue;
                        break;
                    case "Scpi Response":
                        item.ForeColor = Color.Navy;
                        break;
                    case "Scpi Send":
                        item.ForeColor = Color.Navy;
                        break;
                }

                lst_LogDisplay.Items.Add(item);
            }
            catch
            {
                // A line with no '|' has no second field, so indexing it throws and this
                // placeholder is shown instead; an empty line ends up here too.
                lst_LogDisplay.Items.Add(new ListViewItem("Error Adding Line"));

            }
        }

        private Int32 FindNumberOfLines()
        {
            // Treats every log line as 256 bytes, so a partial trailing record is not counted.
            // Example: 25,700 bytes give 100 lines.
            return ((Int32)(m_fileStream.Length / 256));
        }

        private void MoveToLine(Int32 line)
        {
            // Byte offset of the line under the same 256-byte layout; the clamping in UpdateLog
            // keeps it within the file length.
            Int64 seekToLine = line * 256;
            if (seekToLine <= m_fileStream.Length)
            {
                m_fileStream.Seek(seekToLine, SeekOrigin.Begin);
            }
            else
            {
                m_fileStream.Seek(256, SeekOrigin.End);
            }
        }

        public void PageUp()
        {
            // The start can go negative here or past the end in PageDown; UpdateLog clamps both.
            UpdateLog(m_currentStart - m_textBoxLines);
        }

        public void PageDown()
        {
            UpdateLog(m_currentStart + m_textBoxLines);
        }

        private void OnClick(object sender, System.EventArgs e)
        {
            DrawLog();
        }

        private void prg_Location_Click(object sender, System.EventArgs e)
        {

        }

        private void InitializeComponent()
        {
            this.lst_LogDisplay = new Agilent.SA.Forms.ListViewEx();
            this.TimeStamp = new System.Windows.Forms.ColumnHeader();
            this.Type = new System.Windows.Forms.ColumnHeader();
            this.Message = new System.Windows.Forms.ColumnHeader();
            this.SuspendLayout();
            // 
            // _border
            // 
            this._border.Size = new System.Drawing.Size(838, 522);
            // 
            // lst_LogDisplay
            // 
            this.lst_LogDisplay.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.TimeStamp,
            this.Type,
            this.Message});
            this.lst_LogDisplay.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lst_LogDisplay.FitToPage = false;
            this.lst_LogDisplay.Font = new System.Drawing.Font("Tahoma", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lst_LogDisplay.GridLines = true;
            this.lst_LogDisplay.Header = "";
            this.lst_LogDisplay.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.lst_LogDisplay.Location = new System.Drawing.Point(0, 0);
            this.lst_LogDisplay.MultiSelect = false;
            this.lst_LogDisplay.Name = "lst_LogDisplay";
            this.lst_LogDisplay.Scrollable = false;
            this.lst_LogDisplay.Size = new System.Drawing.Size(838, 522);
            this.lst_LogDisplay.TabIndex = 2;
            this.lst_LogDisplay.Title = "Error Log";
            this.lst_LogDisplay.UseCompatibleStateImageBehavior = false;
            this.lst_LogDisplay.View = System.Windows.Forms.View.Details;
            // 
            // TimeStamp
            // 
            this.TimeStamp.Text = "Timestamp";
            this.TimeStamp.Width = 115;
            // 
            // Type
            // 
            this.Type.Text = "Type";
            this.Type.Width = 115;
            // 
            // Message
            // 
            this.Message.Text = "Message";
            this.Message.Width = 650;
            // 
            // LogViewResultControl
            // 
            this.Controls.Add(this.lst_LogDisplay);
            this.Name = "LogViewResultControl";
            this.Size = new System.Drawing.Size(838, 522);
            this.Controls.SetChildIndex(this.lst_LogDisplay, 0);
            this.Controls.SetChildIndex(this._border, 0);
            this.ResumeLayout(false);

        }
    }
    #endregion

    #region ErrorLogView
    /// <summary>
    /// Results view that wraps a single LogViewResultControl as its docked window.
    /// </summary>
    class CommandLogView : ResultsView
    {
        String m_filePath;
        IDataDictionary m_settings;

        LogViewResultControl m_logView;
        #region constrctor
        /// <summary>
        /// The fields are set before InitializeComponent because it builds the log control from
        /// them.
        /// </summary>
        public CommandLogView(IDataDictionary settings, String path)
        {
            m_settings = settings;
            m_filePath = path;
            InitializeComponent();
            AddWindow(m_logView);
            CurrentWindow = m_logView;
        }
        #endregion

        #region component functions

        /// <summary>
        /// Creates the log control and applies a dock layout stored as a resource of
        /// LogViewResultControl, with auto-hide, closing and the caption turned off.
        /// </summary>
        private void InitializeComponent()
        {
            ResourceManager resouceManager = new ResourceManager(typeof(LogViewResultControl));

            m_logView = new LogViewResultControl(m_filePath, m_settings);

            ((System.ComponentModel.ISupportInitialize)(this._dockingManager)).BeginInit();
            this._dockingManager.AutoHideEnabled = false;
            this._dockingManager.CloseEnabled = false;
            this._dockingManager.DockLayoutStream = ((System.IO.MemoryStream)(resouceManager.GetObject("_dockingManager.DockLayoutStream")));
            this._dockingManager.DockToFill = true;
            this._dockingManager.ShowCaption = false;
            this._dockingManager.NewDockStateEndLoad += new System.EventHandler(this.OnNewDockStateEnd);
            this._dockingManager.SetDockLabel(m_logView, "SweptMeasResultControl");
            this._dockingManager.SetEnableDocking(m_logView, true);

            // 
            // m_logView
            //             
            this.m_logView.Location = new System.Drawing.Point(1, 21);
            this.m_logView.Name = "m_logView";
            this.m_logView.Size = new System.Drawing.Size(838, 522);
            this.m_logView.TabIndex = 0;


            Name = "ErrorLogView";
            this.Size = new System.Drawing.Size(840, 544);

            ((System.ComponentModel.ISupportInitialize)(this._dockingManager)).EndInit();
        }

        public void AddDataDisplay()
        {
        }

        public void RefreshPaintHandler(object sender, EventArgs e)
        {
        }

        public void RemoveDataDisplay()
        {
        }
        #region setactive

        private void SetActive(IMeasurementViewContainer parent)
        {
            parent.ActiveView(this);
        }
        delegate void SetActiveDelegate(IMeasurementViewContainer parent);

        public void SetActiveView(IMeasurementViewContainer parent)
        {
            this.SafeBeginInvoke(new MethodInvoker(delegate()
            {
                SetActive(parent);
            }));
        }
        #endregion

        /// <summary>
        /// Applies the caption and fill settings again after each dock state finishes loading, so a
        /// loaded layout does not change them.
        /// </summary>
        private void OnNewDockStateEnd(object sender, System.EventArgs e)
        {
            this._dockingManager.ShowCaption = false;
            this._dockingManager.DockToFill = true;
        }

        /// <summary>
        /// The TextFileLog events are static, so they are subscribed only while the view is active
        /// and InActivate removes them. Drawing at the end shows the latest page on activation.
        /// </summary>
        override protected void Activate()
        {
            base.Activate();


            // Register to interested events that will occur when we are active.
            TextFileLog.PageUp += new EventHandler(PageUp);
            TextFileLog.PageDown += new EventHandler(PageDown);
            TextFileLog.Refresh += new EventHandler(RefreshLog);
            TextFileLog.ClearErrors += new EventHandler(LogClear);
            m_logView.DrawLog();
        }

        override protected void InActivate()
        {
            base.InActivate();

            // Removal works with new delegate instances because delegates with the same target and
            // method compare equal.
            TextFileLog.PageUp -= new EventHandler(PageUp);
            TextFileLog.PageDown -= new EventHandler(PageDown);
            TextFileLog.Refresh -= new EventHandler(RefreshLog);
            TextFileLog.ClearErrors -= new EventHandler(LogClear);

        }

        private void RefreshLog(object sender, EventArgs e)
        {
            m_logView.DrawLog();
        }

        private void PageUp(object sender, EventArgs e)
        {
            m_logView.PageUp();
        }

        private void PageDown(object sender, EventArgs e)
        {
            m_logView.PageDown();
        }
        /// <summary>
        /// Clearing only redraws from the end of whatever the file now holds.
        /// </summary>
        private void LogClear(object sender, EventArgs e)
        {
            m_logView.DrawLog();
        }
        #endregion
    }
    #endregion
}
