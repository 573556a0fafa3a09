/*
 * Presents a two-key choice for the IDN response, "System Option" and "User Option". The keys form
 * a one-of-N list bound to the boolean RLCSystemOpt, with true for System and false for User.
 * Pressing User sets RLCSystemOpt to false and, outside help mode and inside a SoftPanelContainer,
 * opens an AlphaEditorPanel preloaded with the RLCUserOpt text. Done writes the edited string back
 * to RLCUserOpt; Done and Cancel both restore the active-function parameter display, unhook their
 * handlers and dispose the editor. OptionType_ValueChanged moves the Selected flag to whichever
 * key matches RLCSystemOpt.
 */
using Agilent.SA.Application;
using Agilent.SA.AppCommon;
using Agilent.SA.GPSA;
using Agilent.SA.InstInterfaces;
using Keysight.SA.Data;
using System;

namespace Agilent.SA.Rlbc
{
    class SystemUserOptionPanelInfo : SoftPanelInfo
    {
        private IOneOfNSelectionSoftKeyInfo _system;
        private IActiveOneOfNSelectionSoftKeyInfo _user;
        protected GpsaMeasViewContainer gpsaMeasViewContainer;
        /// <summary>
        /// Shared by the User key, which shows and edits it, and by OnEditDoneEvent, which stores
        /// the edited text.
        /// </summary>
        protected IStringParameter userOpt;
        private IDataDictionary m_data;

        private EventHandler _OptionTypeChanged;

        #region Constructor

        public SystemUserOptionPanelInfo(IDataDictionary dict, object[] constructorArgs)
            : base(dict, constructorArgs)
        {
            this.m_data = dict;
            this.gpsaMeasViewContainer = (GpsaMeasViewContainer)constructorArgs[1];
            this.userOpt = dict["RLCUserOpt"] as IStringParameter;

            this._system = SoftKeyInfoFactory.CreateInstance(_system);
            this._user = SoftKeyInfoFactory.CreateInstance(_user);

            this._system.LabelText1 = "System Option";
            this._system.ButtonStyle = ImmediateActionStyle.Standard;
            this._system.BranchContext = SoftPanelInfo.ReturnToPrevious;
            // The true and false ButtonData values pair these keys with the boolean RLCSystemOpt
            // that the one-of-N list binds below.
            this._system.ButtonData = true;

            this._user.LabelText1 = "User Option";
            this._user.ButtonData = false;
            // Clicking User opens the text editor through OnChangeIdn, in addition to the list
            // selection.
            this._user.Click += OnChangeIdn;

            this._user.SelectedDataParameter = this.userOpt;

            this.Add(_system);
            this.Add(_user);

            this.Title = "IDN Response";
            Name = this.Title;


            OneOfNInfoList oneOfNInfoList = new OneOfNInfoList(new IOneOfNSelectionInfo[] { _system, _user });
            // Binding the list to RLCSystemOpt links the two keys' ButtonData to that parameter.
            oneOfNInfoList.BindParameter = m_data.SafeGet<IBooleanParameter>("RLCSystemOpt");
            this.OneOfNInfoListCollection.Add(oneOfNInfoList);

            // Seeds the Selected flags before any ConnectEvents call, so the panel opens matching
            // the current option.
            OptionType_ValueChanged(null, null);
        }
        #endregion

        protected override void ConnectEvents()
        {
            base.ConnectEvents();
            this._OptionTypeChanged = new EventHandler(OptionType_ValueChanged);
            if (m_data.Contains("RLCSystemOpt"))
            {
                IBooleanParameter param = m_data.SafeGet<IBooleanParameter>("RLCSystemOpt");
                param.ValueChanged += this._OptionTypeChanged;
            }
        }

        protected override void DisconnectEvents()
        {
            base.DisconnectEvents();
            if ((this._OptionTypeChanged != null) && (m_data.Contains("RLCSystemOpt")))
            {
                IBooleanParameter param = m_data.SafeGet<IBooleanParameter>("RLCSystemOpt");
                param.ValueChanged -= this._OptionTypeChanged;
            }
        }

        void OptionType_ValueChanged(object sender, EventArgs e)
        {
            IBooleanParameter rlcOpt = m_data.SafeGet<IBooleanParameter>("RLCSystemOpt");
            if (rlcOpt.Value)
            {
                // The flags combine, so the chosen key is Default plus Selected and the other is
                // plain Default.
                _system.KeyState = SoftKeyStates.Default | SoftKeyStates.Selected;
                _user.KeyState = SoftKeyStates.Default;
            }
            else
            {
                _system.KeyState = SoftKeyStates.Default;
                _user.KeyState = SoftKeyStates.Default | SoftKeyStates.Selected;
            }
        }

        private void OnChangeIdn(object sender, EventArgs e)
        {
            IBooleanParameter rlcOpt = m_data.SafeGet<IBooleanParameter>("RLCSystemOpt");
            // This is set before the help-mode check, so even in help mode pressing User switches
            // the option to User.
            rlcOpt.Value = false;

            if (AppHelpProvider.State)
                return;
            // If the parent is not a SoftPanelContainer, no editor opens, but RLCSystemOpt has
            // already been set to false.
            if (this.ParentControl is SoftPanelContainer)
            {
                SoftPanelContainer container = this.ParentControl as SoftPanelContainer;
                AlphaEditorPanel alphaEditorPanel = new AlphaEditorPanel(this.gpsaMeasViewContainer);
                // The active-function parameter is hidden while the editor is shown;
                // OnEditDoneEvent and OnCancelEvent make it visible again.
                container.ActiveFunction.ParameterVisible = false;
                alphaEditorPanel.ShowEditBox(this.userOpt.Value);
                alphaEditorPanel.DoneEvent += OnEditDoneEvent;
                alphaEditorPanel.CancelEvent += OnCancelEvent;
                container.SetContext(alphaEditorPanel);
            }
        }

        private void OnEditDoneEvent(object sender, EventArgs e)
        {
            // In help mode Done returns at once: the value is not stored, and the editor stays
            // subscribed and undisposed.
            if (AppHelpProvider.State)
                return;
            StringEventArgs stringEventArgs = e as StringEventArgs;
            // If the event args are not StringEventArgs, the method also returns early, leaving
            // the editor hooked up.
            if (stringEventArgs == null)
                return;
            this.userOpt.Value = stringEventArgs.Value;

            SoftPanelContainer softPanelContainer = this.ParentControl as SoftPanelContainer;
            if (softPanelContainer != null)
                softPanelContainer.ActiveFunction.ParameterVisible = true;

            AlphaEditorPanel alphaEditorPanel = sender as AlphaEditorPanel;
            if (alphaEditorPanel != null)
            {
                alphaEditorPanel.DoneEvent -= OnEditDoneEvent;
                alphaEditorPanel.CancelEvent -= OnCancelEvent;
                alphaEditorPanel.Dispose();
            }
        }

        /// <summary>
        /// Cancel leaves RLCUserOpt unchanged, but RLCSystemOpt stays false as set in OnChangeIdn.
        /// </summary>
        private void OnCancelEvent(object sender, EventArgs e)
        {
            SoftPanelContainer softPanelContainer = this.ParentControl as SoftPanelContainer;
            if (softPanelContainer != null)
                softPanelContainer.ActiveFunction.ParameterVisible = true;

            AlphaEditorPanel alphaEditorPanel = sender as AlphaEditorPanel;
            if (alphaEditorPanel != null)
            {
                alphaEditorPanel.DoneEvent -= OnEditDoneEvent;
                alphaEditorPanel.CancelEvent -= OnCancelEvent;
                alphaEditorPanel.Dispose();
            }
        }
    }
}
