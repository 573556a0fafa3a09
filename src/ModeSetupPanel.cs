/*
 * Builds the mode setup menu: three branch keys that each list a family of emulated analyzer
 * models, a command-error on/off key, branches to the preferences and logging menus, and a key
 * that restores mode defaults. All three model keys write the same LegacyEmuMode parameter.
 * LicenseChanged shows only the families licensed under RLC and counts them. LanguageChanged marks
 * the family holding the current model as the active selection. The constructor runs
 * ConfigureSoftkeys, then LicenseChanged, then LanguageChanged. While the panel is connected,
 * ConnectEvents keeps both handlers subscribed to later license and parameter changes.
 */
using System;
using System.Windows.Forms;
using System.Resources;

using Agilent.SA.Application;
using Agilent.SA.AppCommon;
using Agilent.SA.InstInterfaces;
using Agilent.SA.GPSA;
using Agilent.SA.FPA;
using Agilent.Sa.System;
using Agilent.SA.Utils;
using Agilent.SA.Types;
using Agilent.SA.MessageCatalog;
using Keysight.SA.Data;
using Agilent.SA.Framework;
using Agilent.SA.Serialize;
using Keysight.SA.SCPIInformation;
using Keysight.Ccl.Api;

using Agilent.SA.LogicalLicenseInterfaces;
using Agilent.SA.UI.Presentation;
using Agilent.SA.Utils.Amplitude;

using LControl = System.Windows.Forms.Control;

using Agilent.SA.DisplayService;
using Agilent.SA.AppFramework;
using Agilent.Sa.Scpi;
using Agilent.SA.TransitionGuard;
using Keysight.SA.FPA;
using Agilent.SA.Data;
using Keysight.Ccl.Api.UI.Scpi;
using Agilent.SA.LicenseHandlerInterfaces;

namespace Agilent.SA.Rlbc
{
    class ModeSetupPanel : SoftPanelInfo
    {
        protected IOneOfNMenuSoftKeyInfo key8560Langs;
        protected IOneOfNMenuSoftKeyInfo key8590Langs;
        protected IOneOfNMenuSoftKeyInfo key8566_68Langs;
        protected IRotarySoftKeyInfo keyCommandError;
        protected IBranchSoftKeyInfo keyLogging;
        protected IBranchSoftKeyInfo keyPreferences;
        protected IAlertGreenSoftKeyInfo keyRestoreModeDefaults;
        protected GpsaMeasViewContainer gpsaMeasViewContainer;
        protected RLBCApplication rlbcApplication;
        /// <summary>
        /// Number of model families (0 to 3) whose license check passed in the last LicenseChanged
        /// run. The constructor and LanguageChanged act on it only when it exceeds 1.
        /// </summary>
        private int languagesLicensed;
        /// <summary>
        /// Kept so the preferences branch can pass the same dictionary to PreferencesPanel.
        /// </summary>
        private IDataDictionary m_data;

        public ModeSetupPanel(IDataDictionary data, object[] args)
            : base(data, args)
        {
            this.m_data = data;
            // args must hold the GpsaMeasViewContainer at index 0 and the RLBCApplication at index
            // 1. Both are cast directly, so another type at either index throws
            // InvalidCastException.
            this.rlbcApplication = (RLBCApplication)args[1];

            System.Resources.ResourceManager resource = new System.Resources.ResourceManager(typeof(ModeSetupPanel));
            this.Name = "ModeSetupPanel";
            this.Title = resource.GetString("MenuTitle");
            // This must be set before ConfigureSoftkeys runs, because the preferences key captures
            // this field and rlbcApplication in its activation arguments.
            this.gpsaMeasViewContainer = (GpsaMeasViewContainer)args[0];
            this.HelpContext = 28855;

            ConfigureSoftkeys(resource);
            // LicenseChanged has to run before LanguageChanged. It sets languagesLicensed and the
            // key visibility, and LanguageChanged changes nothing unless more than one family is
            // licensed.
            LicenseChanged(this, EventArgs.Empty);
            LanguageChanged(this, EventArgs.Empty);
            // With two or three licensed families, the three keys are grouped into one
            // OneOfNInfoList and registered in OneOfNInfoListCollection. With one or none, no
            // group is added. The count used here is the one taken at construction.
            if (this.languagesLicensed > 1)
            {
                OneOfNInfoList emuLangsList = new OneOfNInfoList(this.key8560Langs, this.key8590Langs, this.key8566_68Langs);
                OneOfNInfoListCollection.Add(emuLangsList);
            }
        }

        /// <summary>
        /// configure softkeys
        /// </summary>
        private void ConfigureSoftkeys(System.Resources.ResourceManager res)
        {
            //key 1 select 8560E/EC
            this.key8560Langs = SoftKeyInfoFactory.CreateInstance(key8560Langs);
            // Each family key opens a submenu of models. All three bind LegacyEmuMode, so the
            // parameter holds one model, and picking one in any submenu replaces the choice made
            // in the others.
            this.key8560Langs.Position = 0;
            this.key8560Langs.AutoReturn = 1;
            this.key8560Langs.MenuTitle = res.GetString("Key8560Title");
            this.key8560Langs.LabelText1 = res.GetString("Key8560Title");
            this.key8560Langs.Param = _dataDictionary["LegacyEmuMode"] as IEnumParameter;
            this.key8560Langs.ButtonStyle = OneOfNBranchStyle.Large9;
            // Each Add pairs a LegacyEmulationMode value with its menu label. The four digits in
            // these names decide which family LanguageChanged highlights.
            this.key8560Langs.Add(LegacyEmulationMode.HP8560E, "HP8560E/EC");
            this.key8560Langs.Add(LegacyEmulationMode.HP8561E, "HP8561E/EC");
            this.key8560Langs.Add(LegacyEmulationMode.HP8562E, "HP8562E/EC");
            this.key8560Langs.Add(LegacyEmulationMode.HP8563E, "HP8563E/EC");
            this.key8560Langs.Add(LegacyEmulationMode.HP8564E, "HP8564E/EC");
            this.key8560Langs.Add(LegacyEmulationMode.HP8565E, "HP8565E/EC");
            key8560Langs.HelpContext = 28856;
            Add(key8560Langs);

            //key2 select 8590 series
            this.key8590Langs = SoftKeyInfoFactory.CreateInstance(key8590Langs);
            this.key8590Langs.Position = 1;
            this.key8590Langs.AutoReturn = 1;
            this.key8590Langs.MenuTitle = res.GetString("Key8590Title");
            this.key8590Langs.LabelText1 = res.GetString("Key8590Title");
            this.key8590Langs.Param = _dataDictionary["LegacyEmuMode"] as IEnumParameter;
            this.key8590Langs.ButtonStyle = OneOfNBranchStyle.Large9;
            // Every model number in this family is above 8568, which is what sends these models to
            // the third branch in LanguageChanged.
            this.key8590Langs.Add(LegacyEmulationMode.HP8590L, "HP8590L");
            this.key8590Langs.Add(LegacyEmulationMode.HP8592L, "HP8592L");
            this.key8590Langs.Add(LegacyEmulationMode.HP8594L, "HP8594L");
            this.key8590Langs.Add(LegacyEmulationMode.HP8591E, "HP8591E");
            this.key8590Langs.Add(LegacyEmulationMode.HP8593E, "HP8593E");
            this.key8590Langs.Add(LegacyEmulationMode.HP8594E, "HP8594E");
            this.key8590Langs.Add(LegacyEmulationMode.HP8595E, "HP8595E");
            this.key8590Langs.Add(LegacyEmulationMode.HP8596E, "HP8596E");
            key8590Langs.HelpContext = 28856;
            Add(key8590Langs);

            //key3 select 8566(68)B/A
            this.key8566_68Langs = SoftKeyInfoFactory.CreateInstance(key8566_68Langs);
            this.key8566_68Langs.Position = 2;
            this.key8566_68Langs.AutoReturn = 1;
            this.key8566_68Langs.MenuTitle = res.GetString("Key8566_68Title");
            this.key8566_68Langs.LabelText1 = res.GetString("Key8566_68Title");
            this.key8566_68Langs.Param = _dataDictionary["LegacyEmuMode"] as IEnumParameter;
            this.key8566_68Langs.ButtonStyle = OneOfNBranchStyle.Large9;
            this.key8566_68Langs.Add(LegacyEmulationMode.HP8566A, "HP8566A");
            this.key8566_68Langs.Add(LegacyEmulationMode.HP8566B, "HP8566B");
            this.key8566_68Langs.Add(LegacyEmulationMode.HP8568A, "HP8568A");
            this.key8566_68Langs.Add(LegacyEmulationMode.HP8568B, "HP8568B");
            key8566_68Langs.HelpContext = 28856;
            Add(key8566_68Langs);

            //preferences
            this.keyPreferences = SoftKeyInfoFactory.CreateInstance(keyPreferences);
            this.keyPreferences.ButtonStyle = Agilent.SA.AppCommon.BranchStyle.Large9;
            this.keyPreferences.LabelText1 = res.GetString("Preferences");
            this.keyPreferences.Position = 5;
            this.keyPreferences.Enabled = true;
            this.keyPreferences.KeyState = Agilent.SA.AppCommon.SoftKeyStates.Inactive;
            this.keyPreferences.Name = "keyPreferences";
            this.keyPreferences.UserEnabled = false;
            this.keyPreferences.Visible = true;
            // Opening the preferences menu activates PreferencesPanel with the data dictionary,
            // the measurement view container and the application, in that order.
            this.keyPreferences.BranchContext = new Agilent.SA.Application.SoftPanelActivationInfo(
                                                                                            typeof(PreferencesPanel),
                                                                                            new object[] { m_data, this.gpsaMeasViewContainer, rlbcApplication });
            this.keyPreferences.HelpContext = 28863;
            this.Add(keyPreferences);

            //keyCommandError
            this.keyCommandError = SoftKeyInfoFactory.CreateInstance(keyCommandError);
            this.keyCommandError.Position = 3;
            this.keyCommandError.LabelText1 = res.GetString("CommandError");
            this.keyCommandError.ButtonStyle = RotaryStyle.Large9;
            this.keyCommandError.Enabled = true;
            this.keyCommandError.KeyState = SoftKeyStates.Inactive;
            this.keyCommandError.Name = "_commandError";
            this.keyCommandError.UserEnabled = false;
            this.keyCommandError.Visible = true;
            this.keyCommandError.AddElement(res.GetString("On"), LegacyAdvisoriesEnabled.On);
            this.keyCommandError.AddElement(res.GetString("Off"), LegacyAdvisoriesEnabled.Off);
            // The key is bound to LegacyAdvisories, and its On and Off elements carry
            // LegacyAdvisoriesEnabled values.
            this.keyCommandError.SelectedEnumParameter = _dataDictionary["LegacyAdvisories"] as IEnumParameter;
            this.keyCommandError.HelpContext = 28857;
            this.Add(keyCommandError);

            //keyLogging
            this.keyLogging = SoftKeyInfoFactory.CreateInstance(keyLogging);
            this.keyLogging.ButtonStyle = Agilent.SA.AppCommon.BranchStyle.Large9;
            // Unlike the other labels, this one is a literal string rather than a resource lookup.
            this.keyLogging.LabelText1 = "Logging";
            this.keyLogging.Position = 4;
            this.keyLogging.Enabled = true;
            this.keyLogging.KeyState = Agilent.SA.AppCommon.SoftKeyStates.Inactive;
            this.keyLogging.Name = "keyLogging";
            this.keyLogging.UserEnabled = false;
            this.keyLogging.Visible = true;
            // LoggingPanel's constructor takes only the data dictionary, so no argument array is
            // supplied here.
            this.keyLogging.BranchContext = new Agilent.SA.Application.SoftPanelActivationInfo(typeof(LoggingPanel));
            this.keyLogging.HelpContext = 28858;
            this.Add(keyLogging);

            //RestoreModeDefaults
            this.keyRestoreModeDefaults = SoftKeyInfoFactory.CreateInstance(keyRestoreModeDefaults);
            this.keyRestoreModeDefaults.KeyState = SoftKeyStates.Inactive;
            this.keyRestoreModeDefaults.Position = 6;
            // Unlike the LoggingPanel keys, this click handler is wired once at construction, not
            // in ConnectEvents.
            this.keyRestoreModeDefaults.Click = OnModeDefault;
            this.keyRestoreModeDefaults.ButtonStyle = GreenButtonStyle.Small11;
            string textFromKey = ApplicationResourceHelper.GetMessage(Agilent.SA.Application.ResourceCatalog.files.Common.CommonResources.SDKModeDefaults);

            // The mode-defaults text is split on single spaces, and its first three words fill the
            // three label lines. The text must hold at least three words, or GetValue throws for
            // the missing index.
            string[] temp = textFromKey.Split(' ');

            this.keyRestoreModeDefaults.LabelText1 = (string)temp.GetValue(0);
            this.keyRestoreModeDefaults.LabelText2 = (string)temp.GetValue(1);
            this.keyRestoreModeDefaults.LabelText3 = (string)temp.GetValue(2);
            this.keyRestoreModeDefaults.Name = "keyRestoreModeDefaults";

            // The caption reuses the full SDKModeDefaults text that was split for the label.
            this.keyRestoreModeDefaults.MsgBoxCaption = ApplicationResourceHelper.GetMessage(Agilent.SA.Application.ResourceCatalog.files.Common.CommonResources.SDKModeDefaults);
            this.keyRestoreModeDefaults.MsgBoxMessage = ApplicationResourceHelper.GetMessage(Agilent.SA.Application.ResourceCatalog.files.Common.CommonResources.SDKNoModeDefaults);
            this.keyRestoreModeDefaults.HelpContext = 28872;
            this.Add(keyRestoreModeDefaults);

        }

        /// <summary>
        /// Connect the state signals
        /// </summary>
        protected override void ConnectEvents()
        {
            base.ConnectEvents();
            // Re-evaluates the highlighted family whenever LegacyEmuMode changes. DisconnectEvents
            // removes the same handler, so repeated connects do not stack subscriptions.
            this._dataDictionary.SafeGet<IEnumParameter>("LegacyEmuMode").ValueChanged += this.LanguageChanged;
            //connect to license change events
            ILogicalLicenseHandler _licenseHandler = LicenseHandlerHelper.GetLicenseHandler();
            // Subscribes to changes of the RLC license, so key visibility and the licensed count
            // are recomputed.
            _licenseHandler.Subscribe("RLC", this.LicenseChanged);
        }

        /// <summary>
        /// Disconnect the state signals
        /// </summary>
        protected override void DisconnectEvents()
        {
            base.DisconnectEvents();
            this._dataDictionary.SafeGet<IEnumParameter>("LegacyEmuMode").ValueChanged -= this.LanguageChanged;
            // unsubscribe to license changes events
            ILogicalLicenseHandler _licenseHandler = LicenseHandlerHelper.GetLicenseHandler();
            _licenseHandler.UnSubscribe("RLC", this.LicenseChanged);
        }

        #region Eventhandlers

        private void OnModeDefault(object sender, EventArgs e)
        {
            // Nothing happens while AppHelpProvider.State is true, or when no IStateManager
            // service is found.
            if (!AppHelpProvider.State)
            {
                IStateManager stateManager = InstrumentServiceProvider.GetService<IStateManager>();
                if (stateManager != null)
                {
                    //Eliminate app present in the Mode preset
                    rlbcApplication.Translator.PresentOnLanguageChange = false;

                    // The running application is fetched separately from the rlbcApplication field
                    // and null-checked. When it is not an RLBCApplication, the
                    // amplitude-correction reset and the later adjustments are skipped, but the
                    // preset still runs.
                    IApplicationContainer appContainer = InstrumentServiceProvider.GetService<IApplicationContainer>();
                    RLBCApplication rlbcApp = appContainer.CurrentApplication as RLBCApplication;
                    //clea AmpCor for DISPLAY:AMP:ATT:CORR:STAT 
                    if (rlbcApp != null)
                    {
                        rlbcApp.ResetAmpCor();
                    }
                    // The translator flag stays false across ResetAmpCor and the ModeSA preset and
                    // is set back to true right after. AdjustACDC and AdjustAnalogOut run only
                    // once the preset has finished.
                    stateManager.Preset(PresetType.ModeSA);
                    
                    rlbcApplication.Translator.PresentOnLanguageChange = true;
                    if (rlbcApp != null)
                    {
                        rlbcApp.AdjustACDC();
                        rlbcApp.AdjustAnalogOut();
                    }
                }
            }
        }

        public void LicenseChanged(object sender, EventArgs e)
        {
            // The count restarts at zero and each licensed family adds one, so after a run it is
            // between 0 and 3.
            this.languagesLicensed = 0;
            IEnumParameter legacyEmuMode;
            legacyEmuMode = _dataDictionary["LegacyEmuMode"] as IEnumParameter;
            ILicenseState<RLBCType> isLicensedItem;
            // When the RLC license property can't be obtained, all three family keys are disabled
            // and hidden.
            if (!LicenseUtil.TryGetLicenseProperty("RLC", out isLicensedItem, true))
            {
                this.key8560Langs.Enabled = false;
                this.key8560Langs.Visible = false;

                this.key8566_68Langs.Enabled = false;
                this.key8566_68Langs.Visible = false;

                this.key8590Langs.Enabled = false;
                this.key8590Langs.Visible = false;
            }

            try
            {
                // License options map to families: CX1465B shows the 8560 key, CX1465E the 8566/68
                // key, and CX1465A the 8590 key. Each unlicensed family's key is disabled and
                // hidden.
                if (isLicensedItem.IsLicensed(RLBCType.CX1465B))
                {
                    this.key8560Langs.Enabled = true;
                    this.key8560Langs.Visible = true;
                    this.languagesLicensed += 1;
                }
                else
                {
                    this.key8560Langs.Enabled = false;
                    this.key8560Langs.Visible = false;
                }
                if (isLicensedItem.IsLicensed(RLBCType.CX1465E))
                {
                    this.key8566_68Langs.Enabled = true;
                    this.key8566_68Langs.Visible = true;
                    this.languagesLicensed += 1;
                }
                else
                {
                    this.key8566_68Langs.Enabled = false;
                    this.key8566_68Langs.Visible = false;
                }
                if (isLicensedItem.IsLicensed(RLBCType.CX1465A))
                {
                    this.key8590Langs.Enabled = true;
                    this.key8590Langs.Visible = true;
                    this.languagesLicensed += 1;
                }
                else
                {
                    this.key8590Langs.Enabled = false;
                    this.key8590Langs.Visible = false;
                }
            }
            catch (Exception ex)
            {
                // Any failure while checking licenses is rethrown as an InstrumentException with
                // ExecutionError, and the original exception is passed along.
                throw new InstrumentException(ScpiStatusNumber.ExecutionError, ex);
            }
        }

        public void LanguageChanged(object sender, EventArgs e)
        {
            IEnumParameter legacyEmuMode;
            legacyEmuMode = _dataDictionary.SafeGet<IEnumParameter>("LegacyEmuMode");
            // The four characters after the two-letter prefix of the mode's text are the model
            // number. For example, HP8566B gives 8566 and HP8594E gives 8594. Text that does not
            // have four digits at that place makes Substring or int.Parse throw.
            int selectedLanguageItem = int.Parse((legacyEmuMode.Value.ToString().Substring(2,4)));
            // With one or no licensed family, the key states are left as they are.
            if (this.languagesLicensed > 1)
            {
                // The ranges are: up to 8565 is the 8560 family, 8566 to 8568 is the 8566/68
                // family (HP8568A gives 8568, so it lands there), and anything higher, such as
                // 8591, falls through to the 8590 family.
                if (selectedLanguageItem <= 8565)
                {
                    this.key8560Langs.KeyState = SoftKeyStates.ActiveSelection;
                    this.key8566_68Langs.KeyState = SoftKeyStates.Inactive;
                    this.key8590Langs.KeyState = SoftKeyStates.Inactive;
                    return;
                }
                if (selectedLanguageItem <= 8568)
                {
                    this.key8560Langs.KeyState = SoftKeyStates.Inactive;
                    this.key8566_68Langs.KeyState = SoftKeyStates.ActiveSelection;
                    this.key8590Langs.KeyState = SoftKeyStates.Inactive;
                    return;
                }
                this.key8560Langs.KeyState = SoftKeyStates.Inactive;
                this.key8566_68Langs.KeyState = SoftKeyStates.Inactive;
                this.key8590Langs.KeyState = SoftKeyStates.ActiveSelection;
            }
        }
        #endregion
    }
}
