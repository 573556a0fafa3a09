/*
 * Builds the Command Config soft-key menu with three keys, each bound to an entry in the shared
 * data dictionary: a KSK tolerance on/off active-function key, a one-of-N branch for the
 * analog-out preset, and a no-terminator on/off switch. Constructor args must hold the view
 * container at index 1 and the application at index 2, which is how PreferencesPanel's Command
 * Configuration key passes them. ConnectEvents hooks the analog-out preset parameter so that each
 * change rewrites the key's readback and then asks the application to adjust the analog output;
 * DisconnectEvents removes that same handler.
 */
using System;
using Agilent.SA.InstInterfaces;
using Keysight.SA.Data;
using Agilent.SA.Util;
using Agilent.SA.GPSA;
using Agilent.SA.Application;
using Agilent.SA.GpsaMeasInfo;
using Agilent.SA.Application.Controls;
using Agilent.SA.AppCommon;
using Agilent.SA.Types;

namespace Agilent.SA.Rlbc
{
    class CmdConfigPanel : SoftPanelInfo
    {
        protected GpsaMeasViewContainer gpsaMeasViewContainer;
        private IDataDictionary m_data;
        /// <summary>
        /// Kept in a field so DisconnectEvents removes the exact delegate instance ConnectEvents
        /// added; it is null until ConnectEvents runs.
        /// </summary>
        private EventHandler _AnalogOutPresetStateChanged;
        protected RLBCApplication rlbcApplication;
        protected IActiveFunctionSoftKeyInfo keyKSKTol;
        protected IOneOfNMenuSoftKeyInfo keyAnalogOut;
        protected IRotarySoftKeyInfo keyNoTermCmdsState;

        public CmdConfigPanel(IDataDictionary data, object[] args)
            : base(data, args)
        {
            m_data = data;
            // args needs at least three entries; this cast throws if index 2 holds anything but an
            // RLBCApplication.
            rlbcApplication = (RLBCApplication)args[2];
            Name = "CmdConfigPanel";
            Title = "Command Config";
            this.gpsaMeasViewContainer = (GpsaMeasViewContainer)args[1];

            this.keyKSKTol = SoftKeyInfoFactory.CreateInstance(keyKSKTol);
            keyKSKTol.Position = 0;
            keyKSKTol.LabelText1 = "KSK Tolerance";
            keyKSKTol.ButtonStyle = ActiveFunctionStyle.OnOffActiveFunction;
            keyKSKTol.Enabled = true;
            keyKSKTol.KeyState = SoftKeyStates.Default;
            keyKSKTol.Name = "_kskTol";
            keyKSKTol.UserEnabled = false;
            keyKSKTol.Visible = true;
            keyKSKTol.BinaryLeftText = "On";
            keyKSKTol.BinaryRightText = "Off";
            // The numeric half of the key edits KSKTolerance and the on/off half edits
            // KSKToleranceState; an `as` cast gives null if an entry has a different type.
            keyKSKTol.SelectedDataParameter = data["KSKTolerance"] as IRelativeAmplitudeParameter;
            keyKSKTol.SelectedBooleanParameter = data["KSKToleranceState"] as IBooleanParameter;
            this.Add(keyKSKTol);

            this.keyAnalogOut = SoftKeyInfoFactory.CreateInstance(keyAnalogOut);
            keyAnalogOut.Position = 1;
            keyAnalogOut.ButtonStyle = OneOfNBranchStyle.Branch;
            keyAnalogOut.LabelText1 = "Analog Out";
            keyAnalogOut.LabelText2 = "Preset Default";
            keyAnalogOut.Enabled = true;
            keyAnalogOut.KeyState = SoftKeyStates.Default;
            keyAnalogOut.Name = "_analogOut";
            keyAnalogOut.UserEnabled = false;
            keyAnalogOut.Visible = true;
            keyAnalogOut.Add(AnalogOutPresetState.xSeries, "As X-Series", 28866);
            keyAnalogOut.Add(AnalogOutPresetState.AsLegacy, "As Legacy", 28866);
            // Same dictionary key that AnalogOutPresetState_ValueChanged reads, so the menu
            // selection and the readback refer to one parameter.
            keyAnalogOut.Param = _dataDictionary["AnalogOutPresetState"] as IEnumParameter;
            this.Add(keyAnalogOut);

            this.keyNoTermCmdsState = SoftKeyInfoFactory.CreateInstance(keyNoTermCmdsState);
            // Only positions 0, 1 and 6 are filled on this panel.
            keyNoTermCmdsState.Position = 6;
            keyNoTermCmdsState.ButtonStyle = RotaryStyle.OnOffSwitch;
            keyNoTermCmdsState.LabelText1 = "No Terminator";
            keyNoTermCmdsState.Enabled = true;
            keyNoTermCmdsState.KeyState = SoftKeyStates.Default;
            keyNoTermCmdsState.Name = "_noTerminator";
            keyNoTermCmdsState.UserEnabled = false;
            keyNoTermCmdsState.Visible = true;
            // On stores true and Off stores false in NoTerminatorCommandsState.
            keyNoTermCmdsState.AddElement("On", true);
            keyNoTermCmdsState.AddElement("Off", false);
            keyNoTermCmdsState.SelectedBooleanParameter = _dataDictionary["NoTerminatorCommandsState"] as IBooleanParameter;
            this.Add(keyNoTermCmdsState);
        }

        protected override void ConnectEvents()
        {
            base.ConnectEvents();
            this._AnalogOutPresetStateChanged = new EventHandler(AnalogOutPresetState_ValueChanged);
            // Without this key the handler is never attached, so the readback and AdjustAnalogOut
            // are never driven by changes.
            if (m_data.Contains("AnalogOutPresetState"))
            {
                IEnumParameter param = m_data.SafeGet<IEnumParameter>("AnalogOutPresetState");
                param.ValueChanged += this._AnalogOutPresetStateChanged;
            }
        }

        protected override void DisconnectEvents()
        {
            base.DisconnectEvents();
            // The null check covers a DisconnectEvents call made before any ConnectEvents.
            if ((this._AnalogOutPresetStateChanged != null) && (m_data.Contains("AnalogOutPresetState")))
            {
                IEnumParameter param = m_data.SafeGet<IEnumParameter>("AnalogOutPresetState");
                param.ValueChanged -= this._AnalogOutPresetStateChanged;
            }
        }

        /// <summary>
        /// AsLegacy shows "As Legacy"; every other value, including xSeries, falls to "As
        /// X-Series". AdjustAnalogOut runs on every change, after the readback is written.
        /// </summary>
        void AnalogOutPresetState_ValueChanged(object sender, EventArgs e)
        {
            IEnumParameter recallState = m_data.SafeGet<IEnumParameter>("AnalogOutPresetState");
            switch ((AnalogOutPresetState)recallState.Value)
            {
                case AnalogOutPresetState.AsLegacy: keyAnalogOut.Readback1 = "As Legacy"; break;
                default: keyAnalogOut.Readback1 = "As X-Series"; break;
            }

            rlbcApplication.AdjustAnalogOut();
        }
    }
}
