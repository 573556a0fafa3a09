// Stand-in for the instrument host framework: soft panels (the menus of soft keys beside the
// display), the kinds of soft key, and the container that shows the active panel as a column of
// buttons and does what a pressed key means.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Windows.Forms;
using Agilent.SA.AppCommon;
using Agilent.SA.Diagnostics;
using Agilent.SA.InstInterfaces;
using Keysight.SA.Data;
using IDataObject = Keysight.SA.Data.IDataObject;

namespace Agilent.SA.Application
{
    /// <summary>The panel a key opens: its type and the arguments its constructor takes after the data dictionary.</summary>
    public class SoftPanelActivationInfo
    {
        public SoftPanelActivationInfo(Type panelType, params object[] constructorArgs)
        {
            PanelType = panelType;
            ConstructorArgs = constructorArgs ?? new object[0];
        }

        public Type PanelType { get; private set; }
        public object[] ConstructorArgs { get; private set; }

        /// <summary>The panel, made by its (IDataDictionary, object[]) constructor, or by (IDataDictionary) where it has only that.</summary>
        internal SoftPanelInfo CreatePanel(IDataDictionary data)
        {
            bool withArgs = PanelType.GetConstructor(new[] { typeof(IDataDictionary), typeof(object[]) }) != null;
            try
            {
                return (SoftPanelInfo)Activator.CreateInstance(PanelType, withArgs ? new object[] { data, ConstructorArgs } : new object[] { data });
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }
    }

    /// <summary>A menu of soft keys, each at its position; connected while a container shows it.</summary>
    public class SoftPanelInfo
    {
        static readonly SoftPanelActivationInfo _returnToPrevious = new SoftPanelActivationInfo(typeof(SoftPanelInfo));
        protected IDataDictionary _dataDictionary;
        readonly List<ISoftKeyInfo> _keys = new List<ISoftKeyInfo>();

        public SoftPanelInfo(IDataDictionary data)
        {
            _dataDictionary = data;
            OneOfNInfoListCollection = new List<OneOfNInfoList>();
        }

        public SoftPanelInfo(IDataDictionary data, object[] args)
            : this(data)
        {
        }

        /// <summary>A branch to this goes back to the panel shown before.</summary>
        public static SoftPanelActivationInfo ReturnToPrevious { get { return _returnToPrevious; } }

        public string Name { get; set; }
        public string Title { get; set; }
        public int HelpContext { get; set; }
        public List<OneOfNInfoList> OneOfNInfoListCollection { get; private set; }
        /// <summary>The container that shows the panel, while it shows it.</summary>
        public Control ParentControl { get; private set; }
        public IList<ISoftKeyInfo> Keys { get { return _keys.AsReadOnly(); } }

        public void Add(ISoftKeyInfo key)
        {
            _keys.Add(key);
        }

        protected virtual void ConnectEvents() { }

        protected virtual void DisconnectEvents() { }

        internal void Connect(Control parent)
        {
            ParentControl = parent;
            ConnectEvents();
        }

        internal void Disconnect()
        {
            DisconnectEvents();
            ParentControl = null;
        }
    }

    /// <summary>
    /// Shows the active soft panel: its title, the active function, a button per key at the key's
    /// position (hidden keys leave their place empty) and a status line. A button press does what
    /// its key means; the buttons follow the keys' labels and values twice a second.
    /// </summary>
    public class SoftPanelContainer : Panel
    {
        const int KeyHeight = 60;
        readonly IDataDictionary _data;
        readonly Stack<SoftPanelInfo> _previous = new Stack<SoftPanelInfo>();
        readonly List<Button> _buttons = new List<Button>();
        readonly Panel _keys = new Panel { Dock = DockStyle.Fill };
        readonly Label _title = new Label { Dock = DockStyle.Top, Height = 36, Font = new Font(FontFamily.GenericSansSerif, 9f, FontStyle.Bold) };
        readonly Label _status = new Label { Dock = DockStyle.Bottom, Height = 48, ForeColor = Color.DarkRed };
        readonly Timer _refresh = new Timer { Interval = 500 };
        Control _context;

        public SoftPanelContainer(IDataDictionary data)
        {
            _data = data;
            ActiveFunction = new ActiveFunctionControl { Dock = DockStyle.Top, Height = 64 };
            Controls.AddRange(new Control[] { _keys, ActiveFunction, _title, _status });
            _refresh.Tick += (s, e) => Render();
            _refresh.Start();
        }

        public ActiveFunctionControl ActiveFunction { get; private set; }
        /// <summary>The panel shown, or null before any.</summary>
        public SoftPanelInfo Panel { get; private set; }

        /// <summary>Opens the panel (the one shown goes on the way back), or goes back for ReturnToPrevious.</summary>
        public void SetContext(SoftPanelActivationInfo info)
        {
            if (info == SoftPanelInfo.ReturnToPrevious)
            {
                if (_previous.Count > 0)
                    Show(_previous.Pop());
                return;
            }
            SoftPanelInfo next = info.CreatePanel(_data);
            if (Panel != null)
                _previous.Push(Panel);
            Show(next);
        }

        /// <summary>Shows a control, such as an editor, in place of the keys until it is disposed.</summary>
        public void SetContext(Control panel)
        {
            _context = panel;
            panel.Dock = DockStyle.Fill;
            panel.Disposed += (s, e) => { _context = null; Render(); };
            _keys.Controls.Add(panel);
            Render();
        }

        /// <summary>What a key's button does: the key acts, and an error shows on the status line.</summary>
        public void Press(ISoftKeyInfo key)
        {
            Guard(() => ((SoftKeyInfo)key).Press(this));
        }

        /// <summary>Runs a user's action; an exception it throws is shown and logged, not thrown.</summary>
        internal void Guard(Action action)
        {
            _status.Text = "";
            try
            {
                action();
            }
            catch (Exception e)
            {
                ShowMessage(e.Message);
                MessageLogger.Instance.PublishException("Soft key", e);
            }
            Render();
        }

        internal void ShowMessage(string text)
        {
            _status.Text = text;
        }

        /// <summary>Writes the selected key's data to the parameter its one-of-N list binds.</summary>
        internal void Select(IOneOfNSelectionInfo key, object data)
        {
            OneOfNInfoList list = Panel.OneOfNInfoListCollection.FirstOrDefault(l => l.Contains(key));
            if (list != null && list.BindParameter != null)
                list.BindParameter.Value = data;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                _refresh.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Shows the panel. A key's menu of values belongs to the key: the key's panel stays
        /// connected under it, and leaving the menu for another panel disconnects both.
        /// </summary>
        void Show(SoftPanelInfo panel)
        {
            ChoicePanel menu = panel as ChoicePanel, shown = Panel as ChoicePanel;
            if (menu != null)
                menu.Owner = Panel;
            else if (Panel != null)
                Panel.Disconnect();
            if (shown != null && shown.Owner != null && shown.Owner != panel)
                shown.Owner.Disconnect();
            Panel = panel;
            if (shown == null || shown.Owner != panel)
                panel.Connect(this);
            Render();
        }

        void Render()
        {
            _title.Text = Panel == null ? "" : Panel.Title;
            ActiveFunction.ShowValue();
            // A key goes to its position, or below the key before it where that one took the place.
            Dictionary<int, SoftKeyInfo> slots = new Dictionary<int, SoftKeyInfo>();
            foreach (SoftKeyInfo k in (Panel == null ? new ISoftKeyInfo[0] : Panel.Keys).OrderBy(k => k.Position))
                slots[Math.Max(k.Position, slots.Count == 0 ? 0 : slots.Keys.Max() + 1)] = k;
            while (_buttons.Count < (slots.Count == 0 ? 0 : slots.Keys.Max() + 1))
            {
                Button b = new Button { Top = _buttons.Count * KeyHeight, Height = KeyHeight - 4, Left = 2, Width = 186, TextAlign = ContentAlignment.MiddleLeft };
                b.Click += (s, e) => { if (b.Tag != null) Press((ISoftKeyInfo)b.Tag); };
                _buttons.Add(b);
                _keys.Controls.Add(b);
            }
            for (int i = 0; i < _buttons.Count; i++)
            {
                SoftKeyInfo key;
                slots.TryGetValue(i, out key);
                Button b = _buttons[i];
                b.Tag = key;
                b.Visible = key != null && key.Visible && _context == null;
                if (key == null)
                    continue;
                b.Enabled = key.Enabled;
                b.Text = key.Text;
                b.BackColor = key.Highlighted ? Color.LightGreen : SystemColors.Control;
            }
        }
    }
}

namespace Agilent.SA.AppCommon
{
    using Agilent.SA.Application;

    public interface ISoftKeyInfo
    {
        EventHandler Click { get; set; }
        bool Enabled { get; set; }
        int HelpContext { get; set; }
        SoftKeyStates KeyState { get; set; }
        string LabelText1 { get; set; }
        string LabelText2 { get; set; }
        string LabelText3 { get; set; }
        string Name { get; set; }
        int Position { get; set; }
        bool UserEnabled { get; set; }
        bool Visible { get; set; }
    }

    /// <summary>A key that can be one of a group of which one is selected.</summary>
    public interface IOneOfNSelectionInfo { }

    public interface IBranchSoftKeyInfo : ISoftKeyInfo
    {
        SoftPanelActivationInfo BranchContext { get; set; }
        BranchStyle ButtonStyle { get; set; }
    }

    public interface IOneOfNBranchSoftKeyInfo : ISoftKeyInfo
    {
        SoftPanelActivationInfo BranchContext { get; set; }
        OneOfNBranchStyle ButtonStyle { get; set; }
        string Readback1 { get; set; }
    }

    public interface IOneOfNMenuSoftKeyInfo : ISoftKeyInfo, IOneOfNSelectionInfo
    {
        void Add(Enum value, string label);
        void Add(Enum value, string label, int helpContext);
        int AutoReturn { get; set; }
        OneOfNBranchStyle ButtonStyle { get; set; }
        string MenuTitle { get; set; }
        IEnumParameter Param { get; set; }
        string Readback1 { get; set; }
    }

    public interface IRotarySoftKeyInfo : ISoftKeyInfo
    {
        void AddElement(string label, object value);
        RotaryStyle ButtonStyle { get; set; }
        IBooleanParameter SelectedBooleanParameter { get; set; }
        IEnumParameter SelectedEnumParameter { get; set; }
    }

    public interface IActiveFunctionSoftKeyInfo : ISoftKeyInfo
    {
        string BinaryLeftText { get; set; }
        string BinaryRightText { get; set; }
        ActiveFunctionStyle ButtonStyle { get; set; }
        IBooleanParameter SelectedBooleanParameter { get; set; }
        IParameter SelectedDataParameter { get; set; }
        IEnumParameter SelectedEnumParameter { get; set; }
    }

    public interface IImmediateActionSoftKeyInfo : ISoftKeyInfo { }

    public interface IAlertGreenSoftKeyInfo : ISoftKeyInfo
    {
        GreenButtonStyle ButtonStyle { get; set; }
        string MsgBoxCaption { get; set; }
        string MsgBoxMessage { get; set; }
    }

    public interface IOneOfNSelectionSoftKeyInfo : ISoftKeyInfo, IOneOfNSelectionInfo
    {
        SoftPanelActivationInfo BranchContext { get; set; }
        bool ButtonData { get; set; }
        ImmediateActionStyle ButtonStyle { get; set; }
    }

    public interface IActiveOneOfNSelectionSoftKeyInfo : ISoftKeyInfo, IOneOfNSelectionInfo
    {
        bool ButtonData { get; set; }
        IParameter SelectedDataParameter { get; set; }
    }

    /// <summary>Keys of which one is selected; a selection writes its data to BindParameter.</summary>
    public class OneOfNInfoList : List<IOneOfNSelectionInfo>
    {
        public OneOfNInfoList(params IOneOfNSelectionInfo[] items)
            : base(items)
        {
        }

        public IParameter BindParameter { get; set; }
    }

    public static class SoftKeyInfoFactory
    {
        static readonly Dictionary<Type, Type> _kinds = new Dictionary<Type, Type>
        {
            { typeof(IBranchSoftKeyInfo), typeof(BranchSoftKeyInfo) },
            { typeof(IOneOfNBranchSoftKeyInfo), typeof(OneOfNBranchSoftKeyInfo) },
            { typeof(IOneOfNMenuSoftKeyInfo), typeof(OneOfNMenuSoftKeyInfo) },
            { typeof(IRotarySoftKeyInfo), typeof(RotarySoftKeyInfo) },
            { typeof(IActiveFunctionSoftKeyInfo), typeof(ActiveFunctionSoftKeyInfo) },
            { typeof(IImmediateActionSoftKeyInfo), typeof(ImmediateActionSoftKeyInfo) },
            { typeof(IAlertGreenSoftKeyInfo), typeof(AlertGreenSoftKeyInfo) },
            { typeof(IOneOfNSelectionSoftKeyInfo), typeof(OneOfNSelectionSoftKeyInfo) },
            { typeof(IActiveOneOfNSelectionSoftKeyInfo), typeof(ActiveOneOfNSelectionSoftKeyInfo) },
        };

        /// <summary>A new key of the kind that the static type of the argument (the still empty field the key goes into) names.</summary>
        public static T CreateInstance<T>(T template) where T : class, ISoftKeyInfo
        {
            return (T)Activator.CreateInstance(_kinds[typeof(T)]);
        }
    }

    /// <summary>What every key has; a press calls Click after what the kind of key does.</summary>
    public abstract class SoftKeyInfo : ISoftKeyInfo
    {
        public EventHandler Click { get; set; }
        public bool Enabled { get; set; } = true;
        public int HelpContext { get; set; }
        public SoftKeyStates KeyState { get; set; }
        public string LabelText1 { get; set; }
        public string LabelText2 { get; set; }
        public string LabelText3 { get; set; }
        public string Name { get; set; }
        public int Position { get; set; }
        public bool UserEnabled { get; set; }
        public bool Visible { get; set; } = true;
        public string Readback1 { get; set; }

        /// <summary>The value the key shows under its label.</summary>
        internal virtual string Readback { get { return Readback1; } }

        internal virtual bool Highlighted { get { return (KeyState & (SoftKeyStates.Selected | SoftKeyStates.ActiveSelection)) != 0; } }

        /// <summary>The button's text: the label lines, then the value.</summary>
        internal string Text
        {
            get
            {
                string label = string.Join("\n", new[] { LabelText1, LabelText2, LabelText3 }.Where(t => !string.IsNullOrEmpty(t)));
                return string.IsNullOrEmpty(Readback) ? label : label + "\n" + Readback;
            }
        }

        internal virtual void Press(SoftPanelContainer container)
        {
            if (Click != null)
                Click(this, EventArgs.Empty);
        }
    }

    /// <summary>A key that opens a panel.</summary>
    public class BranchKey<TStyle> : SoftKeyInfo
    {
        public TStyle ButtonStyle { get; set; }
        public SoftPanelActivationInfo BranchContext { get; set; }

        internal override void Press(SoftPanelContainer container)
        {
            base.Press(container);
            if (BranchContext != null)
                container.SetContext(BranchContext);
        }
    }

    public class BranchSoftKeyInfo : BranchKey<BranchStyle>, IBranchSoftKeyInfo { }

    public class OneOfNBranchSoftKeyInfo : BranchKey<OneOfNBranchStyle>, IOneOfNBranchSoftKeyInfo { }

    /// <summary>A key that selects itself in its one-of-N list, then may branch (for example back).</summary>
    public class OneOfNSelectionSoftKeyInfo : BranchKey<ImmediateActionStyle>, IOneOfNSelectionSoftKeyInfo
    {
        public bool ButtonData { get; set; }

        internal override void Press(SoftPanelContainer container)
        {
            container.Select(this, ButtonData);
            base.Press(container);
        }
    }

    /// <summary>A key that selects itself in its one-of-N list and makes its parameter the active function.</summary>
    public class ActiveOneOfNSelectionSoftKeyInfo : SoftKeyInfo, IActiveOneOfNSelectionSoftKeyInfo
    {
        public bool ButtonData { get; set; }
        public IParameter SelectedDataParameter { get; set; }

        internal override string Readback { get { return SelectedDataParameter == null ? null : Convert.ToString(SelectedDataParameter.Value); } }

        internal override void Press(SoftPanelContainer container)
        {
            container.Select(this, ButtonData);
            container.ActiveFunction.SelectedObject = SelectedDataParameter;
            base.Press(container);
        }
    }

    public class ImmediateActionSoftKeyInfo : SoftKeyInfo, IImmediateActionSoftKeyInfo { }

    /// <summary>A key that acts at once and says so on the status line (its message where it has no action).</summary>
    public class AlertGreenSoftKeyInfo : SoftKeyInfo, IAlertGreenSoftKeyInfo
    {
        public GreenButtonStyle ButtonStyle { get; set; }
        public string MsgBoxCaption { get; set; }
        public string MsgBoxMessage { get; set; }

        internal override void Press(SoftPanelContainer container)
        {
            base.Press(container);
            container.ShowMessage(Click != null ? MsgBoxCaption : MsgBoxMessage);
        }
    }

    /// <summary>A key that opens a menu of the values of its parameter; choosing one sets it.</summary>
    public class OneOfNMenuSoftKeyInfo : SoftKeyInfo, IOneOfNMenuSoftKeyInfo
    {
        internal readonly List<KeyValuePair<Enum, string>> Items = new List<KeyValuePair<Enum, string>>();

        public int AutoReturn { get; set; }
        public OneOfNBranchStyle ButtonStyle { get; set; }
        public string MenuTitle { get; set; }
        public IEnumParameter Param { get; set; }

        public void Add(Enum value, string label)
        {
            Items.Add(new KeyValuePair<Enum, string>(value, label));
        }

        public void Add(Enum value, string label, int helpContext)
        {
            Add(value, label);
        }

        internal override string Readback
        {
            get { return Readback1 ?? Items.Where(i => Param != null && i.Key.Equals(Param.Value)).Select(i => i.Value).FirstOrDefault(); }
        }

        internal override void Press(SoftPanelContainer container)
        {
            base.Press(container);
            container.SetContext(new SoftPanelActivationInfo(typeof(ChoicePanel), this));
        }
    }

    /// <summary>The menu of a one-of-N menu key: a key per value, the one the parameter holds marked.</summary>
    class ChoicePanel : SoftPanelInfo
    {
        /// <summary>The panel of the key whose values this shows.</summary>
        internal SoftPanelInfo Owner;

        public ChoicePanel(IDataDictionary data, object[] args)
            : base(data, args)
        {
            OneOfNMenuSoftKeyInfo menu = (OneOfNMenuSoftKeyInfo)args[0];
            Title = menu.MenuTitle ?? menu.LabelText1;
            for (int i = 0; i < menu.Items.Count; i++)
                Add(new Choice { Menu = menu, Value = menu.Items[i].Key, LabelText1 = menu.Items[i].Value, Position = i });
        }

        class Choice : SoftKeyInfo
        {
            public OneOfNMenuSoftKeyInfo Menu;
            public Enum Value;

            internal override bool Highlighted { get { return Value.Equals(Menu.Param.Value); } }

            internal override void Press(SoftPanelContainer container)
            {
                Menu.Param.Value = Value;
                base.Press(container);
                if (Menu.AutoReturn != 0)
                    container.SetContext(ReturnToPrevious);
            }
        }
    }

    /// <summary>A key that steps its parameter to the next of its elements, after the last to the first.</summary>
    public class RotarySoftKeyInfo : SoftKeyInfo, IRotarySoftKeyInfo
    {
        readonly List<KeyValuePair<string, object>> _elements = new List<KeyValuePair<string, object>>();

        public RotaryStyle ButtonStyle { get; set; }
        public IBooleanParameter SelectedBooleanParameter { get; set; }
        public IEnumParameter SelectedEnumParameter { get; set; }

        public void AddElement(string label, object value)
        {
            _elements.Add(new KeyValuePair<string, object>(label, value));
        }

        IDataObject Bound { get { return (IDataObject)SelectedEnumParameter ?? SelectedBooleanParameter; } }

        int Current { get { return Bound == null ? -1 : _elements.FindIndex(e => e.Value.Equals(Bound.Value)); } }

        /// <summary>The elements, the one the parameter holds in brackets.</summary>
        internal override string Readback
        {
            get { return string.Join(" ", _elements.Select((e, i) => i == Current ? "[" + e.Key + "]" : e.Key)); }
        }

        internal override void Press(SoftPanelContainer container)
        {
            if (Bound != null && _elements.Count > 0)
                Bound.Value = _elements[(Current + 1) % _elements.Count].Value;
            base.Press(container);
        }
    }

    /// <summary>
    /// An on/off key with a value: a press turns it on and makes the value the active function
    /// (where a value is entered), or turns it off.
    /// </summary>
    public class ActiveFunctionSoftKeyInfo : SoftKeyInfo, IActiveFunctionSoftKeyInfo
    {
        public string BinaryLeftText { get; set; }
        public string BinaryRightText { get; set; }
        public ActiveFunctionStyle ButtonStyle { get; set; }
        public IBooleanParameter SelectedBooleanParameter { get; set; }
        public IParameter SelectedDataParameter { get; set; }
        public IEnumParameter SelectedEnumParameter { get; set; }

        /// <summary>On is the boolean's true, or the enum member named like the left text.</summary>
        bool On
        {
            get
            {
                if (SelectedBooleanParameter != null)
                    return SelectedBooleanParameter.Value;
                return SelectedEnumParameter != null && SelectedEnumParameter.Value.Equals(State(true));
            }
            set
            {
                if (SelectedBooleanParameter != null)
                    SelectedBooleanParameter.Value = value;
                else if (SelectedEnumParameter != null)
                    SelectedEnumParameter.Value = State(value);
            }
        }

        object State(bool on)
        {
            return Enum.Parse(SelectedEnumParameter.Value.GetType(), on ? BinaryLeftText : BinaryRightText, true);
        }

        internal override string Readback
        {
            get
            {
                string value = SelectedDataParameter == null ? "" : SelectedDataParameter.FormattedValue + " ";
                return value + (On ? "[" + BinaryLeftText + "] " + BinaryRightText : BinaryLeftText + " [" + BinaryRightText + "]");
            }
        }

        internal override void Press(SoftPanelContainer container)
        {
            On = !On;
            container.ActiveFunction.SelectedObject = On ? SelectedDataParameter : null;
            base.Press(container);
        }
    }
}
