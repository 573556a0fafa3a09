/*
 * Builds the setup settings for the legacy emulation mode. Each setting is a typed parameter with
 * a key, a default, a starting value equal to that default, and a save/recall category that
 * decides when it is reset or stored. All of this happens in the constructor. The constructor then
 * calls SetupScpiCommand, which binds six of those parameters to SCPI command paths, so it has to
 * run after every field it passes has been assigned. The default emulation language is chosen
 * once, at construction, by the license lookup in GetDefaultMode. A few parameters are exposed
 * through read/write properties, while the rest stay in private fields used only inside this
 * class.
 */
using System.ComponentModel;

using Agilent.SA;
using Agilent.SA.Application;
using Agilent.SA.InstInterfaces;
using Agilent.SA.MessageCatalog;
using Agilent.SA.Types;
using Agilent.SA.GPSA;
using Agilent.SA.LogicalLicenseInterfaces;
using Agilent.SA.Utils;

using Keysight.SA.Data;
using Keysight.Ccl.Api.UI;

using Agilent.SA.Measurements;

namespace Agilent.SA.Rlbc
{
    /// <summary>
    /// Create the setup parameters of the legacy emulation mode
    /// </summary>
    public class LegacyModeSetupParamFactory : StateFactoryBase
    {

        #region Construction

        /// <summary>
        /// Band choices stored by m_fulBand. None is the first member, so it has the underlying
        /// value 0 and is the default used there.
        /// </summary>
        public enum FULBANDSelection
        {
            None,
            K,
            A,
            Q,
            U,
            V,
            E,
            W,
            F,
            D,
            G,
            Y,
            J,
        };

        /// <summary>
        /// Model the type of setting parameters present in the system.
        /// </summary>
        /// <param name="parent">Parent data dictionary containing a list of parameters</param>
        /// <param name="thisApp">The RLBC appliation that creates this factory</param>
        public LegacyModeSetupParamFactory(IDataDictionary parent, RLBCApplication thisApp)
            : base("ModeSetupParamFactory")
        {

            // Keeps the creating application for the lifetime of the factory.
            m_thisApp = thisApp;

            // Select mode setup
            language = new EnumParameter<LegacyEmulationMode>();
            // Language is the only parameter whose default is decided at run time. GetDefaultMode
            // is queried here, and the same result becomes the starting value, so a new factory
            // starts in whatever mode the license supports.
            language.Key = "LegacyEmuMode";
            language.DefaultValue = GetDefaultMode();
            language.Value = language.DefaultValue;
            language.SaveRecallType = SaveRecallType.InitResetPersistent;

            // GPIB ATT offset setting
            attenuationOffset = new EnumParameter<LegacyAttenuationOffset>();
            // The key is used exactly as written; no other spelling is set anywhere in this class.
            attenuationOffset.Key = "LeagcyAttOffsetEnabled";
            attenuationOffset.DefaultValue = LegacyAttenuationOffset.Off;
            attenuationOffset.Value = attenuationOffset.DefaultValue;
            attenuationOffset.SaveRecallType = SaveRecallType.InitResetPersistent;

            // GPIB Sweep Time rules option
            sweepTimeRules = new EnumParameter<LegacySweepTimeRule>();
            sweepTimeRules.Key = "LegacySweepTime";
            sweepTimeRules.DefaultValue = LegacySweepTimeRule.MeasOptimized;
            sweepTimeRules.Value = sweepTimeRules.DefaultValue;
            sweepTimeRules.SaveRecallType = SaveRecallType.InitResetPersistent;

            // GPIB AC DC coupling enhancement
            acdcMode = new EnumParameter<LegacyACDCMode>();
            acdcMode.Key = "LegacyInputCoupling";
            acdcMode.DefaultValue = LegacyACDCMode.Off;
            acdcMode.Value = acdcMode.DefaultValue;
            acdcMode.SaveRecallType = SaveRecallType.InitResetPersistent;

            // The RBW/VBW limit starts On and keeps its value across init/reset and persistence;
            // it is one of the six parameters bound to SCPI below.
            limitRBWVBW = new EnumParameter<LegacyRBWVBWLimit>();
            limitRBWVBW.Key = "LegacyFreqLimits";
            limitRBWVBW.DefaultValue = LegacyRBWVBWLimit.On;
            limitRBWVBW.Value = limitRBWVBW.DefaultValue;
            limitRBWVBW.SaveRecallType = SaveRecallType.InitResetPersistent;

            limitSwpTime = new EnumParameter<LegacySwpTimeLimit>();
            limitSwpTime.Key = "RlbcLimitSwpTime";
            limitSwpTime.DefaultValue = LegacySwpTimeLimit.On;
            limitSwpTime.Value = limitSwpTime.DefaultValue;
            limitSwpTime.SaveRecallType = SaveRecallType.InitResetPersistent;

            // Command-log enable is InitResetPersistent, unlike logVisable further down, which is
            // only Preset scoped, so a preset can hide the log without turning logging off.
            logEnabled = new EnumParameter<LegacyCommandLogMode>();
            logEnabled.Key = "LegacyCommandLogEnabled";
            logEnabled.DefaultValue = LegacyCommandLogMode.Off;
            logEnabled.Value = logEnabled.DefaultValue;
            logEnabled.SaveRecallType = SaveRecallType.InitResetPersistent;

            advisoriesEnabled = new EnumParameter<LegacyAdvisoriesEnabled>();
            advisoriesEnabled.Key = "LegacyAdvisories";
            advisoriesEnabled.DefaultValue = LegacyAdvisoriesEnabled.On;
            advisoriesEnabled.Value = advisoriesEnabled.DefaultValue;
            advisoriesEnabled.SaveRecallType = SaveRecallType.InitResetPersistent;
            

            // Shadow copy of the reference oscillator choice, starting and defaulting to Internal.
            // Its save/recall category is built from three separate flags, InitReset, State and
            // Persistent, instead of one combined constant.
            m_frequencyRefShadow = new EnumParameter<ReferenceOscillator>();
            m_frequencyRefShadow.Key               = "_frequencyRefShadow";
            m_frequencyRefShadow.DefaultValue      = ReferenceOscillator.Internal;
            m_frequencyRefShadow.Value             = ReferenceOscillator.Internal;
            m_frequencyRefShadow.SaveRecallType    = SaveRecallType.InitReset | SaveRecallType.State | SaveRecallType.Persistent;
           
            // Visibility of the command log is saved and restored only under the Preset category.
            logVisable = new EnumParameter<LegacyCommandLogMode>();
            logVisable.Key = "LegacyCommandLogVisable";
            logVisable.DefaultValue = LegacyCommandLogMode.Off;
            logVisable.Value = logVisable.DefaultValue;
            logVisable.SaveRecallType = SaveRecallType.Preset;

            // Integer flag with default 0 and no MinValue or MaxValue set, so this code puts no
            // bounds on it. It is exposed through the RLCAveragingOnorOff property.
            m_RLCAveragingOnorOff = new IntParameter();
            m_RLCAveragingOnorOff.Key = "RLCAveragingOnorOff";
            m_RLCAveragingOnorOff.DefaultValue = 0;
            m_RLCAveragingOnorOff.Value = 0;
            m_RLCAveragingOnorOff.SaveRecallType = SaveRecallType.StatePersistent;

            // Register lock is saved with State and Persistent only; no InitReset flag is included
            // for it.
            m_lockRegister = new BooleanParameter();
            m_lockRegister.Key = "RLCLockRegister";
            m_lockRegister.DefaultValue = false;
            m_lockRegister.Value = false;
            m_lockRegister.SaveRecallType = SaveRecallType.State | SaveRecallType.Persistent;

            // Stores the last trace type as a plain integer with default 0 and no range limits
            // set. It is exposed through RLCLastTraceType.
            m_RLCLastTraceType = new IntParameter();
            m_RLCLastTraceType.Key = "RLCLastTraceType";
            m_RLCLastTraceType.DefaultValue = 0;
            m_RLCLastTraceType.Value = 0;
            m_RLCLastTraceType.SaveRecallType = SaveRecallType.StatePersistent;

            // Last and current detector are two separate parameters that both start at Peak. Only
            // the last one is exposed through a property; the current one is reachable only inside
            // this class.
            m_RLCLastDetector = new EnumParameter<Detector>();
            m_RLCLastDetector.Key = "RLCLastDetector";
            m_RLCLastDetector.DefaultValue = Detector.Peak;
            m_RLCLastDetector.Value = Detector.Peak;
            m_RLCLastDetector.SaveRecallType = SaveRecallType.StatePersistent;

            m_RLCCurrentDetector = new EnumParameter<Detector>();
            m_RLCCurrentDetector.Key = "RLCCurrentDetector";
            m_RLCCurrentDetector.DefaultValue = Detector.Peak;
            m_RLCCurrentDetector.Value = m_RLCCurrentDetector.DefaultValue;
            m_RLCCurrentDetector.SaveRecallType = SaveRecallType.StatePersistent;

            m_mknoiseStates = new BooleanParameter();
            m_mknoiseStates.Key = "RLCMkNoiseState";
            m_mknoiseStates.DefaultValue = false;
            m_mknoiseStates.Value = false;
            m_mknoiseStates.SaveRecallType = SaveRecallType.StatePersistent;

            m_theStates = new BooleanParameter();
            m_theStates.Key = "RLCTheState";
            m_theStates.DefaultValue = false;
            m_theStates.Value = false;
            m_theStates.SaveRecallType = SaveRecallType.StatePersistent;

            // One of the boolean states here that default to true; the other is m_bSystemOpt just
            // below.
            m_bRLCEnableEOS = new BooleanParameter();
            m_bRLCEnableEOS.Key = "RLCEnableEOS";
            m_bRLCEnableEOS.DefaultValue = true;
            m_bRLCEnableEOS.Value = true;
            m_bRLCEnableEOS.SaveRecallType = SaveRecallType.StatePersistent;

            m_bSystemOpt = new BooleanParameter();
            m_bSystemOpt.Key = "RLCSystemOpt";
            m_bSystemOpt.DefaultValue = true;
            m_bSystemOpt.Value = true;
            m_bSystemOpt.SaveRecallType = SaveRecallType.InitResetPersistent;

            // The user option and user revision strings both start as empty strings and are kept
            // across init/reset and persistence.
            m_userOpt = new StringParameter();
            m_userOpt.Key = "RLCUserOpt";
            m_userOpt.DefaultValue = "";
            m_userOpt.Value = "";
            m_userOpt.SaveRecallType = SaveRecallType.InitResetPersistent;

            m_bThState = new BooleanParameter();
            m_bThState.Key = "RLCThState";
            m_bThState.DefaultValue = false;
            m_bThState.Value = false;
            m_bThState.SaveRecallType = SaveRecallType.StatePersistent;


            m_userRev = new StringParameter();
            m_userRev.Key = "RLCUserRev";
            m_userRev.DefaultValue = "";
            m_userRev.Value = "";
            m_userRev.SaveRecallType = SaveRecallType.InitResetPersistent;

            m_kskTolState = new BooleanParameter();
            m_kskTolState.Key = "KSKToleranceState";
            m_kskTolState.DefaultValue = false;
            m_kskTolState.Value = false;
            m_kskTolState.SaveRecallType = SaveRecallType.InitResetPersistent;
            
            // KSK tolerance defaults to 0.1 dB. The format "{0:F2}dB" shows it as 0.10dB. No min
            // or max is set, so this code does not limit its range. It is enabled separately by
            // the KSKToleranceState flag above.
            m_kskTol = new RelativeAmplitudeParameter();
            m_kskTol.Key = "KSKTolerance";
            m_kskTol.DisplayName = "KSK Tolerance";
            m_kskTol.FormatString = "{0:F2}dB";
            m_kskTol.Accuracy = new FixedAccuracy(2);
            m_kskTol.DefaultValue = 0.1;
            m_kskTol.Value = 0.1;
            m_kskTol.SaveRecallType = SaveRecallType.InitResetPersistent;           

            // The AC/DC and analog-out preset states both start at NoPreset and persist across
            // init/reset.
            m_acPresetState = new EnumParameter<ACDCPresetState>();
            m_acPresetState.Key = "ACPresetState";
            m_acPresetState.DefaultValue = ACDCPresetState.NoPreset;
            m_acPresetState.Value = ACDCPresetState.NoPreset;
            m_acPresetState.SaveRecallType = SaveRecallType.InitResetPersistent;
                       
            m_analogOut = new EnumParameter<AnalogOutPresetState>();
            m_analogOut.Key = "AnalogOutPresetState";
            m_analogOut.DefaultValue = AnalogOutPresetState.NoPreset;
            m_analogOut.Value = AnalogOutPresetState.NoPreset;
            m_analogOut.SaveRecallType = SaveRecallType.InitResetPersistent;
                        
            m_noTermCmdsState = new BooleanParameter();
            m_noTermCmdsState.Key = "NoTerminatorCommandsState";
            m_noTermCmdsState.DefaultValue = false;
            m_noTermCmdsState.Value = false;
            m_noTermCmdsState.SaveRecallType = SaveRecallType.InitResetPersistent;

            // Only this parameter uses the User save/recall category.
            m_adjIFSTate = new BooleanParameter();
            m_adjIFSTate.Key = "AdjIFState";
            m_adjIFSTate.DefaultValue = false;
            m_adjIFSTate.Value = false;
            m_adjIFSTate.SaveRecallType = SaveRecallType.User;

            // 8560 compatibility flag. Its key contains spaces, unlike the other keys here, and it
            // is bound to SCPI in SetupScpiCommand.
            _gpib8560Compatibility = new BooleanParameter();
            _gpib8560Compatibility.Key = "GPIB 8560 Compatibility";
            _gpib8560Compatibility.DefaultValue = false;
            _gpib8560Compatibility.Value = _gpib8560Compatibility.DefaultValue;

            
            // Hidden from the customer, and saved only with InitReset and Seamless.
            _gpib8560Compatibility.CustomerVisible = false;
            _gpib8560Compatibility.SaveRecallType = SaveRecallType.InitReset | SaveRecallType.Seamless;
            
            
            // MXR mode starts at None and uses Persistent alone, with no InitReset flag, so
            // init/reset handling includes no reset category for it.
            m_mxrMode = new EnumParameter<MXRModeType>();
            m_mxrMode.Key = "MXRMode";
            m_mxrMode.DefaultValue = MXRModeType.None;
            m_mxrMode.Value = m_mxrMode.DefaultValue;
            m_mxrMode.SaveRecallType = SaveRecallType.Persistent;

            // Conversion loss is limited to 0 to 100 dB and defaults to 30 dB. Both the step key
            // and the knob move it by 0.1, for example 30.0 to 30.1. The display format shows four
            // decimals, such as 30.0000dB, while the accuracy is FixedAccuracy(2).
            m_cnvloss = new RelativeAmplitudeParameter();
            m_cnvloss.Key = "CNVLOSS";
            m_cnvloss.DisplayName = "CNV Loss";
            m_cnvloss.FormatString = "{0:F4}dB";
            m_cnvloss.Accuracy = new FixedAccuracy(2);
            m_cnvloss.MinValue = 0.0;
            m_cnvloss.MaxValue = 100.0;
            m_cnvloss.DefaultValue = 30.0;
            m_cnvloss.Value = 30.0;
            m_cnvloss.StepProvider = new ConstantStepProvider(0.1);
            m_cnvloss.RpgProvider = new ConstantStepProvider(0.1);
            m_cnvloss.SaveRecallType = SaveRecallType.InitResetSeamless;

            // Band selection starts at FULBANDSelection.None and is saved with state and
            // persistence.
            m_fulBand = new EnumParameter<FULBANDSelection>();
            m_fulBand.Key = "FULBANDIndex";
            m_fulBand.DefaultValue = FULBANDSelection.None;
            m_fulBand.Value = m_fulBand.DefaultValue;
            m_fulBand.SaveRecallType = SaveRecallType.StatePersistent;

            // Lock index is limited to 1 through 54 and starts at the lower bound, 1.
            m_hnLock = new IntParameter();
            m_hnLock.Key = "HNLOCKIndex";
            m_hnLock.MinValue = 1;
            m_hnLock.MaxValue = 54;
            m_hnLock.DefaultValue = 1;
            m_hnLock.Value = 1;
            m_hnLock.SaveRecallType = SaveRecallType.StatePersistent;
            
            // Setup the SCPI commands 
            SetupScpiCommand();    
        }//end ModeSetupParamFactory

        /// <summary>
        /// Sets up the SCPI commands for various settings
        /// </summary>
        protected void SetupScpiCommand()
        {
            // Only these six parameters receive SCPI paths. The remaining parameters built in the
            // constructor get no command binding in this class.
            SetScpiCommand(language, ":SYSTem:LANGuage");
            SetScpiCommand(attenuationOffset, "[:SENSe]:RLC:ATTenuation:STATe");
            SetScpiCommand(sweepTimeRules, "[:SENSe]:RLC:SWEep:RULes");
            SetScpiCommand(limitRBWVBW, "[:SENSe]:RLC:BANDwidth:LIMit");
            SetScpiCommand(limitSwpTime, "[:SENSe]:RLC:SWEep:TIME:LIMit");           
            // This path has no leading colon and no optional [:SENSe] node, unlike the RLC paths
            // above it.
            SetScpiCommand(_gpib8560Compatibility, "SYSTem:RLC:GPIB:COMPatible");
        }//end SetupScpiCommand

        #endregion  // public
        /// <summary>
        /// Picks the default emulation language from the "RLC" license property. It returns
        /// E7405AMode when the property cannot be obtained. Otherwise it checks the license types
        /// in a fixed order: SDA first, then RLC. For example, a license holding both SDA and RLC
        /// yields E4406AMode, because the SDA check returns before RLC is tested.
        /// </summary>
        public LegacyEmulationMode GetDefaultMode()
        {
            // A failed lookup falls straight through to the same E7405AMode result as a license
            // with neither type.
            if (!LicenseUtil.TryGetLicenseProperty<ILicenseState<RLBCType>>("RLC", out ILicenseState<RLBCType> RLCLicense, true))
            {
                return LegacyEmulationMode.E7405AMode;
            }

            if (RLCLicense.IsLicensed(RLBCType.SDA))
                return LegacyEmulationMode.E4406AMode;

            if (RLCLicense.IsLicensed(RLBCType.RLC))
                return LegacyEmulationMode.HP8566BMode;

            // Reached when the property exists but neither SDA nor RLC is licensed.
            return LegacyEmulationMode.E7405AMode;        
        }

        #region Publics

        /// <summary>
        /// Language setting parameter
        /// </summary>
        public IEnumParameter Language
        {
            // The setters here replace only the field reference. SetupScpiCommand is not run
            // again, so a parameter object assigned later gets no SCPI path from this class.
            get { return language; }
            set { language = value; }
        }

        /// <summary>
        /// Attenuation offset setting parameter
        /// </summary>
        public IEnumParameter AttenuationOffset
        {
            get { return attenuationOffset; }
            set { attenuationOffset = value; }
        }

        /// <summary>
        /// Limit RBW VBW Sweep
        /// </summary>
        public IEnumParameter LimitRBWVBW
        {
            get { return limitRBWVBW; }
            set { limitRBWVBW = value; }
        }

        /// <summary>
        /// Limit sweep time
        /// </summary>
        public IEnumParameter LimitSwpTime
        {
            get { return limitSwpTime; }
            set { limitSwpTime = value; }
        }

        /// <summary>
        /// Sweep time rules setting parameter
        /// </summary>
        public IEnumParameter SweepTimeRules
        {
            get { return sweepTimeRules; }
            set { sweepTimeRules = value; }
        }

        /// <summary>
        /// AC DC coupling setting parameter
        /// </summary>
        public IEnumParameter AcdcMode
        {
            get { return acdcMode; }
            set { acdcMode = value; }
        }

        /// <summary>
        /// Exposes the averaging flag parameter built in the constructor, with default 0 and no
        /// range limits.
        /// </summary>
        public IIntParameter RLCAveragingOnorOff
        {
            get { return m_RLCAveragingOnorOff; }
            set { m_RLCAveragingOnorOff = value; }
        }
        public IIntParameter RLCLastTraceType
        {
            get { return m_RLCLastTraceType; }
            set { m_RLCLastTraceType = value; }
        }
        /// <summary>
        /// Exposes the last detector only. The current detector parameter has no property.
        /// </summary>
        public IEnumParameter RLCLastDetector
        {
            get { return m_RLCLastDetector; }
            set { m_RLCLastDetector = value; }
        }

        #endregion

        #region Members

        /// <summary>
        /// The protected fields can be read and replaced by derived classes. The private fields
        /// below are reachable only from this class's own code.
        /// </summary>
        protected IEnumParameter language;
        protected IEnumParameter attenuationOffset;
        protected IEnumParameter limitRBWVBW;
        protected IEnumParameter sweepTimeRules;
        protected IEnumParameter acdcMode;
        protected IEnumParameter logEnabled;
        protected IEnumParameter advisoriesEnabled;
        protected IEnumParameter logVisable;
        protected IEnumParameter limitSwpTime;
        private IBooleanParameter m_lockRegister;
        private IIntParameter m_RLCAveragingOnorOff;
        private IIntParameter m_RLCLastTraceType;
        private IEnumParameter m_RLCLastDetector;
        private IEnumParameter m_RLCCurrentDetector;
        private IBooleanParameter m_mknoiseStates;
        private IBooleanParameter m_theStates;
        private IEnumParameter m_frequencyRefShadow;
        private IBooleanParameter m_bRLCEnableEOS;
        private IBooleanParameter m_bSystemOpt;
        private IStringParameter m_userOpt;
        private IBooleanParameter m_bThState;
        private IStringParameter m_userRev;
        private IBooleanParameter m_kskTolState;
        private IRelativeAmplitudeParameter m_kskTol;
        private IEnumParameter m_acPresetState;
        private IBooleanParameter m_noTermCmdsState;
        private IBooleanParameter m_adjIFSTate;
        private IEnumParameter m_analogOut;
        private IBooleanParameter _gpib8560Compatibility;
        private IEnumParameter m_mxrMode;
        private IRelativeAmplitudeParameter m_cnvloss;
        private IEnumParameter m_fulBand;
        private IIntParameter m_hnLock;
        /// <summary>
        /// Set once in the constructor from the thisApp argument.
        /// </summary>
        private RLBCApplication m_thisApp;

        #endregion
    }//end declare ModeSetupParamFactory
}//end namespace
