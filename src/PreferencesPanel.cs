/*
 * Builds the preferences soft-key menu with seven keys at positions 0 to 6. Five keys bind to
 * data-dictionary parameters: bandwidth limit, attenuation offset, sweep-time rule, AC/DC preset
 * and sweep-time limit. Two branch keys open SystemUserOptionPanelInfo and CmdConfigPanel. Most
 * label text comes from a ResourceManager tied to this type. The constructor seeds the System/User
 * readback once by calling OptionType_ValueChanged directly. After ConnectEvents, RLCSystemOpt
 * changes refresh that readback, and ACPresetState changes refresh the AC/DC readback and then
 * call the application's AdjustACDC. DisconnectEvents unsubscribes both handlers.
 */
using System;
using System.Resources;
using System.Text;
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
    class PreferencesPanel : SoftPanelInfo
    {
        protected IOneOfNMenuSoftKeyInfo keySweepTypeRules;
        protected IRotarySoftKeyInfo keyLimitBW;
        protected IActiveFunctionSoftKeyInfo keyAttenOffset;
        protected IRotarySoftKeyInfo keyLimitSwpTime;
        protected IOneOfNMenuSoftKeyInfo keyACPreset;
        protected IOneOfNBranchSoftKeyInfo keyUserOpt;
        protected IBranchSoftKeyInfo keyCmdConfig;
        protected GpsaMeasViewContainer gpsaMeasViewContainer;
        private IDataDictionary m_data;
        /// <summary>
        /// Both delegates are kept so DisconnectEvents can remove the same instances that
        /// ConnectEvents added.
        /// </summary>
        private EventHandler _OptionTypeChanged;
        private EventHandler _ACDPresetStateChanged;
        protected RLBCApplication rlbcApplication;

        public PreferencesPanel(IDataDictionary data, object[] args)
            : base(data, args)
        {
            m_data = data;
            // args[2] must be the RLBCApplication; it is forwarded to CmdConfigPanel below and
            // used by ACDPresetState_ValueChanged.
            rlbcApplication = (RLBCApplication)args[2];
            // Resources are looked up by this type's full name; GetString returns null for a name
            // that is not found.
            ResourceManager rm = new ResourceManager(typeof(PreferencesPanel));
            this.Name = "PreferencesPanel";
            this.Title = rm.GetString("MenuTitle");
            HelpContext = 28863;

            this.gpsaMeasViewContainer = (GpsaMeasViewContainer)args[1];

            this.keyLimitBW = SoftKeyInfoFactory.CreateInstance(keyLimitBW);
            keyLimitBW.Position = 0;
            keyLimitBW.LabelText1 = rm.GetString("KeyLimitBwTitle");
            keyLimitBW.ButtonStyle = RotaryStyle.OnOffSwitch;
            keyLimitBW.Enabled = true;
            keyLimitBW.KeyState = SoftKeyStates.Default;
            keyLimitBW.Name = "_limitBW";
            keyLimitBW.UserEnabled = false;
            keyLimitBW.Visible = true;
            // Choosing On or Off writes the matching LegacyRBWVBWLimit value into
            // LegacyFreqLimits.
            this.keyLimitBW.AddElement(rm.GetString("On"), LegacyRBWVBWLimit.On);
            this.keyLimitBW.AddElement(rm.GetString("Off"), LegacyRBWVBWLimit.Off);
            this.keyLimitBW.SelectedEnumParameter = data["LegacyFreqLimits"] as IEnumParameter;
            keyLimitBW.HelpContext = 28864;
            this.Add(keyLimitBW);

            this.keyAttenOffset = SoftKeyInfoFactory.CreateInstance(keyAttenOffset);
            keyAttenOffset.Position = 1;
            keyAttenOffset.LabelText1 = rm.GetString("KeyAttOffsetTitle");
            keyAttenOffset.ButtonStyle = ActiveFunctionStyle.OnOffActiveFunction;
            keyAttenOffset.Enabled = true;
            keyAttenOffset.KeyState = SoftKeyStates.Default;
            keyAttenOffset.Name = "_AttenOffset";
            keyAttenOffset.UserEnabled = false;
            keyAttenOffset.Visible = true;
            keyAttenOffset.BinaryLeftText = "On";
            keyAttenOffset.BinaryRightText = "Off";
            keyAttenOffset.SelectedDataParameter = data["LegacyAttOffset"] as IRelativeAmplitudeParameter;
            // Unlike the KSK Tolerance key in CmdConfigPanel, the on/off half here is an enum
            // parameter, not a boolean one; the key string must match the dictionary entry exactly
            // or the cast yields null.
            keyAttenOffset.SelectedEnumParameter = data["LeagcyAttOffsetEnabled"] as Keysight.SA.Data.IEnumParameter;
            keyAttenOffset.HelpContext = 28865;
            this.Add(keyAttenOffset);

            this.keySweepTypeRules = SoftKeyInfoFactory.CreateInstance(keySweepTypeRules);
            keySweepTypeRules.Position = 2;
            keySweepTypeRules.AutoReturn = 1;
            keySweepTypeRules.MenuTitle = rm.GetString("KeySweepTitle");
            keySweepTypeRules.LabelText1 = rm.GetString("KeySweepTitle");
            // Each item added below writes its LegacySweepTimeRule value into LegacySweepTime.
            // Note the pairing: AsLegacy is labelled with the "DynamicRange" resource, while
            // Legacy uses "Legacy".
            keySweepTypeRules.Param = data["LegacySweepTime"] as IEnumParameter;
            keySweepTypeRules.ButtonStyle = OneOfNBranchStyle.OptionMenuBranch;
            keySweepTypeRules.Add(LegacySweepTimeRule.Auto, rm.GetString("Auto"), 28866);
            keySweepTypeRules.Add(LegacySweepTimeRule.AsLegacy, rm.GetString("DynamicRange"), 28866);
            keySweepTypeRules.Add(LegacySweepTimeRule.Speed, rm.GetString("BestSpeed"), 28866);
            keySweepTypeRules.Add(LegacySweepTimeRule.Legacy, rm.GetString("Legacy"), 28866);
            keySweepTypeRules.HelpContext = 28866;
            this.Add(keySweepTypeRules);

            keyACPreset = SoftKeyInfoFactory.CreateInstance(keyACPreset);
            keyACPreset.Position = 3;
            keyACPreset.ButtonStyle = OneOfNBranchStyle.Branch;
            keyACPreset.LabelText1 = "AC/DC Preset";
            keyACPreset.LabelText2 = "Default";
            keyACPreset.Enabled = true;
            keyACPreset.KeyState = SoftKeyStates.Default;
            keyACPreset.Name = "_acPreset";
            keyACPreset.UserEnabled = false;
            keyACPreset.Visible = true;
            keyACPreset.Add(ACDCPresetState.xSeries, "As X-Series", 28866);
            keyACPreset.Add(ACDCPresetState.acOnly, "AC Coupled", 28866);
            keyACPreset.Add(ACDCPresetState.dcOnly, "DC Coupled", 28866);
            // Uses the same ACPresetState key that ACDPresetState_ValueChanged reads and
            // ConnectEvents subscribes to.
            keyACPreset.Param = _dataDictionary["ACPresetState"] as IEnumParameter;
            this.Add(keyACPreset);

            this.keyLimitSwpTime = SoftKeyInfoFactory.CreateInstance(keyLimitSwpTime);
            keyLimitSwpTime.Position = 4;
            keyLimitSwpTime.LabelText1 = rm.GetString("KeyLimitSwpTimeTitle");
            keyLimitSwpTime.ButtonStyle = RotaryStyle.OnOffSwitch;
            keyLimitSwpTime.Enabled = true;
            keyLimitSwpTime.KeyState = SoftKeyStates.Default;
            keyLimitSwpTime.Name = "_limitSwpTime";
            keyLimitSwpTime.UserEnabled = false;
            keyLimitSwpTime.Visible = true;
            this.keyLimitSwpTime.AddElement(rm.GetString("On"), LegacySwpTimeLimit.On);
            this.keyLimitSwpTime.AddElement(rm.GetString("Off"), LegacySwpTimeLimit.Off);
            this.keyLimitSwpTime.SelectedEnumParameter = data["RlbcLimitSwpTime"] as IEnumParameter;
            keyLimitSwpTime.HelpContext = 0;
            this.Add(keyLimitSwpTime);

            this.keyUserOpt = SoftKeyInfoFactory.CreateInstance(keyUserOpt);
            this.keyUserOpt.LabelText1 = "System/User";
            this.keyUserOpt.LabelText2 = "Option";
            this.keyUserOpt.ButtonStyle = OneOfNBranchStyle.Branch;
            this.keyUserOpt.Position = 5;
            // SystemUserOptionPanelInfo reads only the dictionary and args[1], so the application
            // is not included here.
            this.keyUserOpt.BranchContext = new SoftPanelActivationInfo(typeof(SystemUserOptionPanelInfo), new object[] { m_data, gpsaMeasViewContainer });
            keyUserOpt.HelpContext = 0;
            this.Add(keyUserOpt);

            this.keyCmdConfig = SoftKeyInfoFactory.CreateInstance(keyCmdConfig);
            this.keyCmdConfig.ButtonStyle = BranchStyle.Branch;
            this.keyCmdConfig.LabelText1 = "Command";
            this.keyCmdConfig.LabelText2 = "Configuration";
            this.keyCmdConfig.Position = 6;
            this.keyCmdConfig.Enabled = true;
            this.keyCmdConfig.KeyState = SoftKeyStates.Default;
            this.keyCmdConfig.Name = "keyPreferences";
            this.keyCmdConfig.UserEnabled = false;
            this.keyCmdConfig.Visible = true;
            // CmdConfigPanel casts args[1] to the container and args[2] to RLBCApplication, so
            // this array order must be kept.
            this.keyCmdConfig.BranchContext = new SoftPanelActivationInfo(typeof(CmdConfigPanel), new object[] { m_data, gpsaMeasViewContainer, this.rlbcApplication });
            keyCmdConfig.HelpContext = 28863;
            this.Add(keyCmdConfig);

            // Called with null sender and args because the handler ignores both. It must come
            // after keyUserOpt is created, since it writes that key's readback.
            OptionType_ValueChanged(null, null);
        }

        protected override void ConnectEvents()
        {
            base.ConnectEvents();
            this._OptionTypeChanged = new EventHandler(OptionType_ValueChanged);
            // If RLCSystemOpt is missing, the System/User readback keeps its constructor value.
            if (m_data.Contains("RLCSystemOpt"))
            {
                IBooleanParameter param = m_data.SafeGet<IBooleanParameter>("RLCSystemOpt");
                param.ValueChanged += this._OptionTypeChanged;
            }

            this._ACDPresetStateChanged = new EventHandler(ACDPresetState_ValueChanged);
            if (m_data.Contains("ACPresetState"))
            {
                IEnumParameter param = m_data.SafeGet<IEnumParameter>("ACPresetState");
                param.ValueChanged += this._ACDPresetStateChanged;
            }
        }

        protected override void DisconnectEvents()
        {
            base.DisconnectEvents();
            // Each unsubscription is guarded separately, so a missing key skips only its own
            // handler.
            if ((this._OptionTypeChanged != null) && (m_data.Contains("RLCSystemOpt")))
            {
                IBooleanParameter param = m_data.SafeGet<IBooleanParameter>("RLCSystemOpt");
                param.ValueChanged -= this._OptionTypeChanged;
            }
            if ((this._ACDPresetStateChanged != null) && (m_data.Contains("ACPresetState")))
            {
                IEnumParameter param = m_data.SafeGet<IEnumParameter>("ACPresetState");
                param.ValueChanged -= this._ACDPresetStateChanged;
            }
        }

        /// <summary>
        /// The readback shows "System" when RLCSystemOpt is true and "User" when it is false.
        /// </summary>
        void OptionType_ValueChanged(object sender, EventArgs e)
        {
            IBooleanParameter rlcOpt = m_data.SafeGet<IBooleanParameter>("RLCSystemOpt");
            keyUserOpt.Readback1 = rlcOpt.Value ? "System" : "User";
        }

        /// <summary>
        /// acOnly shows "AC Coupled" and dcOnly shows "DC Coupled"; xSeries and any other value
        /// show "As X-Series". This handler is not called from the constructor, so this readback is
        /// first written on a change. AdjustACDC runs on every change.
        /// </summary>
        void ACDPresetState_ValueChanged(object sender, EventArgs e)
        {
            IEnumParameter recallState = m_data.SafeGet<IEnumParameter>("ACPresetState");
            switch ((ACDCPresetState)recallState.Value)
            {
                case ACDCPresetState.acOnly: keyACPreset.Readback1 = "AC Coupled"; break;
                case ACDCPresetState.dcOnly: keyACPreset.Readback1 = "DC Coupled"; break;
                default: keyACPreset.Readback1 = "As X-Series"; break;
            }

            rlbcApplication.AdjustACDC();
        }
    }
}
