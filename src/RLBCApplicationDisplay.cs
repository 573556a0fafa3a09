/*
 * Main application display that adds a command-log view to the measurement view container and
 * switches to it when the log parameter is set to Logging, returning to the view shown before when
 * it is turned off. It also forwards active-function changes to the panel's active-function
 * control on the UI thread, and copies an emulation mode value into the LegacyModel parameter as
 * both value and default. Dispose unsubscribes the parameter handlers when a current measurement
 * exists.
 */
using System;
using Agilent.Sa.SystemBase;
using Agilent.SA.Application;
using Agilent.SA.Application.Controls;
using Agilent.SA.AppCommon;
using Keysight.SA.Data;
using Agilent.SA.GPSA;
using Agilent.SA.GpsaCommon.Alerts;
using Agilent.SA.InstInterfaces;
using Agilent.SA.MessageCatalog;
using Agilent.SA.Types;
using Agilent.SA.Utils;
using MeasPresentation;

namespace Agilent.SA.Rlbc
{
    // Application Display ============================================================
    /// <summary>
    /// The main application display 
    /// </summary>
    public class RLBCApplicationDisplay : GpsaAppDisplay
    {
    	/// <summary>
    	/// Required designer variable.
    	/// </summary>
    	private System.ComponentModel.Container components = null;
        /// <summary>
        /// View shown before switching to the command log; restored when logging is turned off, and
        /// null until the first switch.
        /// </summary>
        private IResultsView _prevView = null;

        public RLBCApplicationDisplay(InstrumentStyle theStyle, IApplication theApp)
            : base(theStyle, theApp)
        {
            InitializeComponent();
            if (this.Application != null)
            {
                IMeasurement meas = this.Application.CurrentMeasurement;
                if (meas != null)
                {
                    CommandLogView cmdLogView = new CommandLogView(meas.DataDictionary, TextFileLog.filePath);
                    cmdLogView.ViewName = "CommandLogView";
                    this.m_gpsaMeasViewContainer.AddView(cmdLogView);

                    // The dictionary must hold an IEnumParameter under this name, since the cast
                    // gives null and the subscription below then throws.
                    IEnumParameter logMenu = meas.DataDictionary["LegacyCommandLogVisable"] as IEnumParameter;
                    logMenu.ValueChanged += new EventHandler(LogMenuChanged);

                    LegacyActiveFunction activeFunction = meas.DataDictionary.SafeGet<LegacyActiveFunction>("LegacyActiveFunction");
                    activeFunction.ActiveFunctionChanged += new EventHandler(ActiveFuntionChanged);
                }
            }
        }

        /// <summary>
        /// Builds the measurement view container for the current measurement and makes it the
        /// current view; the command-log view is later added to this container.
        /// </summary>
        protected override void InitializeDefaultGpsaView()
        {
            IMeasurement meas = this.Application.CurrentMeasurement;
            m_gpsaMeasViewContainer = new GpsaMeasViewContainer(meas, this, false);
            _currentMeasView = m_gpsaMeasViewContainer;

            AddView(meas, _currentMeasView);
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing && (components != null) )
            {
                components.Dispose();
            }

            // Like the constructor, Dispose only touches the data dictionary when a current
            // measurement exists at teardown.
            IMeasurement meas = this.Application != null ? this.Application.CurrentMeasurement : null;
            if (meas != null)
            {
                var logMenu = meas.DataDictionary["LegacyCommandLogVisable"] as IEnumParameter;
                logMenu.ValueChanged -= LogMenuChanged;

                var emulationModeData = meas.DataDictionary["LegacyEmuMode"] as IEnumParameter;
                emulationModeData.ValueChanged -= EmulationModeChanged;
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Any value other than Logging restores _prevView, the view saved when Logging was last
        /// chosen.
        /// </summary>
        public void LogMenuChanged(object sender, EventArgs e)
        {
            var logMenu = sender as IEnumParameter;
            if ((LegacyCommandLogMode)logMenu.Value == LegacyCommandLogMode.Logging)
            {
                _prevView = this.m_gpsaMeasViewContainer.CurrentView;
                this.m_gpsaMeasViewContainer.ActiveView("CommandLogView");
            }
            else
            {
                this.m_gpsaMeasViewContainer.ActiveView(_prevView);
            }
        }

        /// <summary>
        /// Copies the emulation choice into LegacyModel and makes it that parameter's default as
        /// well.
        /// </summary>
        public void EmulationModeChanged(object sender, EventArgs e)
        {
            var modelParm = this.Application.CurrentMeasurement.DataDictionary["LegacyModel"] as IEnumParameter;
            modelParm.Value = ((IEnumParameter)sender).Value;
            modelParm.DefaultValue = modelParm.Value;
        }

        /// <summary>
        /// Ignores senders that are not a LegacyActiveFunction; the selected object is set through
        /// ControlsHelper.SafeInvoke, which is passed 5000.
        /// </summary>
        public void ActiveFuntionChanged(object sender, EventArgs e)
        {
            var activeFunction = sender as LegacyActiveFunction;
            if (activeFunction == null) return;
            var parm = activeFunction.Function;
            ControlsHelper.SafeInvoke(this.PanelBase.ActiveFunction, () =>
            {
                this.PanelBase.ActiveFunction.SelectedObject = parm;
            }, 5000);
        }

    	/// <summary>
    	/// Opens the mode setup panel with this display's view container and application.
    	/// </summary>
    	protected override void ProcessModeSetup()
    	{
    		PanelBase.SetContext(new SoftPanelActivationInfo(typeof(ModeSetupPanel), m_gpsaMeasViewContainer, this.Application));
    	}

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
        	this.components = new System.ComponentModel.Container();
        }
        #endregion
    }
}
