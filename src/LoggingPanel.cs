/*
 * Builds the soft-key menu for the command log: a rotary key that turns logging on or off through
 * the LegacyCommandLogEnabled parameter, and four action keys for paging, refreshing and clearing
 * the log. The action keys only forward their clicks to static TextFileLog methods. The keys are
 * built once in the constructor. Their Click handlers are attached in ConnectEvents and removed in
 * DisconnectEvents. The same two methods set LegacyCommandLogVisable to On and Off, so that
 * parameter follows whether the menu is connected.
 */
namespace Agilent.SA.Rlbc
{
    using System;
    using System.Resources;
    using System.Windows.Forms;
    using Agilent.SA.Application;
    using Agilent.SA.AppCommon;
    using Agilent.SA.AppFramework;
    using Agilent.SA.GPSA;
    using Agilent.SA.InstInterfaces;
    using Agilent.SA.Serialize;
    using Agilent.SA.Types;
    using Agilent.Sa.System;
    using Keysight.SA.Data;

    class LoggingPanel : SoftPanelInfo
    {
        private IRotarySoftKeyInfo enableLogging;
        private IImmediateActionSoftKeyInfo previousPage;
        private IImmediateActionSoftKeyInfo nextPage;
        private IImmediateActionSoftKeyInfo refresh;
        private IImmediateActionSoftKeyInfo clearLog;
        private IEnumParameter logMenuActivated;

        public LoggingPanel(IDataDictionary data)
            : base(data)
        {
            // The lookup uses as, so a missing or differently typed dictionary entry leaves this
            // field null rather than throwing here.
            this.logMenuActivated = data["LegacyCommandLogVisable"] as IEnumParameter;
            // Strings are looked up by this class's type, so MenuTitle, CmdErrLog, On, Off and the
            // page labels come from the resource set tied to LoggingPanel.
            System.Resources.ResourceManager resource = new System.Resources.ResourceManager(typeof(LoggingPanel));

            this.Name = "Logging Menu";
            this.Title = resource.GetString("MenuTitle");
            this.HelpContext = 28858;

            //Command Error setting
            this.enableLogging = SoftKeyInfoFactory.CreateInstance(enableLogging);
            // Key positions in this menu are: previous page 0, next page 1, logging on/off 2,
            // refresh 5, clear 6. Positions 3 and 4 are left empty.
            this.enableLogging.Position = 2;
            this.enableLogging.LabelText1 = resource.GetString("CmdErrLog");
            this.enableLogging.ButtonStyle = RotaryStyle.Large9;
            this.enableLogging.Enabled = true;
            this.enableLogging.KeyState = SoftKeyStates.Inactive;
            this.enableLogging.Name = "_limitBW";
            this.enableLogging.UserEnabled = false;
            this.enableLogging.Visible = true;
            // Each element pairs a localized label with a LegacyCommandLogMode value, and the
            // selection is tied to the parameter bound below.
            this.enableLogging.AddElement(resource.GetString("On"), LegacyCommandLogMode.On);
            this.enableLogging.AddElement(resource.GetString("Off"), LegacyCommandLogMode.Off);
            // This is a different parameter from LegacyCommandLogVisable, which the panel sets
            // itself when it connects and disconnects.
            this.enableLogging.SelectedEnumParameter = data["LegacyCommandLogEnabled"] as IEnumParameter;
            this.enableLogging.HelpContext = 28860;
            this.Add(enableLogging);

            //previousPage
            this.previousPage = SoftKeyInfoFactory.CreateInstance(previousPage);
            this.previousPage.LabelText1 = resource.GetString("PrevPage");
            this.previousPage.Position = 0;
            this.previousPage.HelpContext = 28859;
            this.Add(previousPage);

            //refresh
            this.refresh = SoftKeyInfoFactory.CreateInstance(refresh);
            this.refresh.LabelText1 = resource.GetString("Refresh");
            this.refresh.Position = 5;
            this.refresh.HelpContext = 28861;
            this.Add(refresh);

            //nextPage
            this.nextPage = SoftKeyInfoFactory.CreateInstance(nextPage);
            this.nextPage.LabelText1 = resource.GetString("NextPage");
            this.nextPage.Position = 1;
            this.nextPage.HelpContext = 28859;
            this.Add(nextPage);

            //clearLog
            this.clearLog = SoftKeyInfoFactory.CreateInstance(clearLog);
            this.clearLog.LabelText1 = resource.GetString("ClearLog");
            this.clearLog.Position = 6;
            this.clearLog.HelpContext = 28862;
            this.Add(clearLog);
        }

        #region EventHandler

        /// <summary>
        /// Each handler forwards the click to a static TextFileLog method and passes this panel as
        /// the sender.
        /// </summary>
        private void PagePreviousClick(object sender, EventArgs e)
        {
            TextFileLog.RaisePageUp(this);
        }

        private void PageNextClick(object sender, EventArgs e)
        {
            TextFileLog.RaisePageDown(this);
        }

        private void RefreshClick(object sender, EventArgs e)
        {
            TextFileLog.RaiseRefresh(this);
        }

        private void ClearClick(object sender, EventArgs e)
        {
            // The log is emptied before the notification is raised, so anything reacting to
            // RaiseClearErrors runs after the clear.
            TextFileLog.ClearLog();
            TextFileLog.RaiseClearErrors(this);
        }

        #endregion

        #region Connect/Disconnect UI events/signals

        /// <summary>
        /// Handlers are attached here rather than in the constructor, so the keys only act while
        /// the panel is connected. The base class connects first.
        /// </summary>
        protected override void ConnectEvents()
        {
            base.ConnectEvents();
            this.previousPage.Click = PagePreviousClick;
            this.nextPage.Click = PageNextClick;
            this.refresh.Click = RefreshClick;
            this.clearLog.Click = ClearClick;
            // Marks the log menu as showing. DisconnectEvents sets the same parameter back to Off.
            this.logMenuActivated.Value = LegacyCommandLogMode.On;
        }

        protected override void DisconnectEvents()
        {
            base.DisconnectEvents();
            // Click is assigned rather than added to, so a later reconnect sets each handler again
            // without stacking it.
            this.previousPage.Click = null;
            this.nextPage.Click = null;
            this.refresh.Click = null;
            this.clearLog.Click = null;
            this.logMenuActivated.Value = LegacyCommandLogMode.Off;
        }

        #endregion
    }
}
