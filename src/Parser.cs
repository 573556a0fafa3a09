/*
 * Parses each message that arrives through an IStreamHook, splits it into delimiter-separated
 * tokens and runs the RouterFunc handler registered for each token, keeping an emulated status
 * byte, error buffer and active function for a set of numbered emulation modes. Handlers are
 * registered as eight-slot ArrayLists, either in a CmdTree keyed by a command prefix or in a list
 * of patterns that parse tries before the tree. parse then picks the plain, query, numeric or
 * action slot by re-matching the token against patterns rebuilt from the matched command text.
 * After each handler, ExecuteCommand updates the status byte and sets m_commandComplete, which
 * sweeps and presets reset and set around their own work. The constructor's ConfigureDataObjects
 * creates the status byte and error buffer, and ConnectTransport must run before messages arrive,
 * since it wires the transport, parameter and sweep events to the handlers here.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

using Agilent.SA.InstInterfaces;
using Agilent.SA.Serialize;
using Agilent.SA.Application;
using Keysight.SA.Data;
using Agilent.SA.Rlbc.Properties;
using Agilent.SA.Rlbc.ScpiServer;
using Agilent.SA.GPSA;

using Xsa.InstConfiguration;

namespace Agilent.SA.Rlbc
{
    /// <summary>
    /// Holds the per-connection parsing state: the command tables, the current active function, the
    /// pattern fields that parse rebuilds for each token, and the events that coordinate command,
    /// sweep and device-clear completion across threads.
    /// </summary>
    public class Parser
    {
        /// <summary>
        /// Define the function prototype to be used by the parser's router
        /// </summary>
        /// <param name="m">The commands to execute</param>
        public delegate void RouterFunc(string[] m);
        /// <summary>
        /// Built in the constructor from the LegacyEmuMode parameter's string form; RefreshLanguage
        /// updates its Instrument name, its setup and its sweep-time rules whenever that parameter
        /// changes.
        /// </summary>
        public LegacyInstrument ThisInstrument { get; private set; }

        /// <summary>
        /// Created once in the constructor; parse uses it for the auto-save before 8566-style
        /// commands, and UpdateStatusByte reads and resets its m_bClearError flag.
        /// </summary>
        public Router CurrentRouter
        {
            get { return m_router; }
        }

        /// <summary>
        /// Collects replies while ThisInstrument.BufferedResponse is on. ToTransport(string)
        /// replaces the content rather than appending, and parse sends whatever is left once at the
        /// end of the message.
        /// </summary>
        public StringBuilder ResponseBuffer { get; private set; }
        /// <summary>
        /// The transport this parser reads from and writes to; several methods cast it to
        /// GPIBStreamHook when it is one, to reach the dummy-message event and the 8566 parsing
        /// switch.
        /// </summary>
        public IStreamHook StreamHook { get; private set; }
        /// <summary>
        /// Replaced by a new status byte object in each RefreshLanguage call; the constructor runs
        /// that handler through ConfigureDataObjects, so it is set once construction has finished.
        /// </summary>
        public LegacyStatusByte CurrentLegacyStatusByte { get; private set; }
        /// <summary>
        /// Every parameter read or written here is looked up by its string key in this dictionary,
        /// so a key renamed elsewhere must be renamed in each lookup here as well.
        /// </summary>
        public IDataDictionary GpsaParameters { get; private set; }

        /// <summary>
        /// Raw bytes of the most recent message, copied by parse from the tuple's byte list before
        /// the string form is trimmed, so handlers can read the bytes as they were passed in.
        /// </summary>
        public byte[] BAInput
        {
            get
            {
                return _baInput;
            }
            private set
            {
                _baInput = value;
            }
        }

        /// <summary>
        /// Records the flag in MavDefEnabled and forwards it to the GPIB server's hook object.
        /// StreamHook must be a GPIBStreamHook here, because the direct cast throws
        /// InvalidCastException for any other hook type.
        /// </summary>
        public void EnableDefaultMav(bool bEnabled)
        {
            MavDefEnabled = bEnabled;
            GPIBStreamHook gpibHook = (GPIBStreamHook)StreamHook;
            ((Keysight.Ccl.Api.UI.Scpi.IO.R2D2StreamFilter)(object)gpibHook.CurrentScpiServer.GpibHook).DefaultMessageAvailableHandling(bEnabled);
        }

        /// <summary>
        /// Extracts the tree key from a registration expression: at its start, KS plus one letter,
        /// one letter plus one digit, or a run of letters, tried in that order; failing those, a
        /// literal '?' anywhere. For example 'CF(?&lt;a&gt;...)' gives 'CF' and 'A1...' gives 'A1',
        /// because the letter-digit form is tried before the letter run.
        /// </summary>
        private Regex m_matchCommand = new Regex(@"^(ks[a-z]|[a-z][0-9]|[a-z]+)|(\?{1})", RegexOptions.IgnoreCase);
        /// <summary>
        /// Generic query, action and numeric patterns; ConstructRegex replaces all six of these
        /// fields before any of them is used in parse, anchoring them to the exact command text in
        /// place of the \w+ or letter prefix.
        /// </summary>
        private Regex m_simpleQuery = new Regex(@"^\w+\s*\?", RegexOptions.IgnoreCase);
        private Regex m_simpleQueryOa = new Regex(@"^\w+\s*OA", RegexOptions.IgnoreCase);
        private Regex m_matchAction = new Regex(@"^\w+\s*(?<a>(UP|DN|FULL|LAST|ZERO|MAN|AUTO|EP))", RegexOptions.IgnoreCase);
        /// <summary>
        /// Captures a run of UP, DN and whitespace after the command, so parse can net out repeated
        /// steps such as 'CF UP UP DN'; the run may also be whitespace alone, which parse treats as
        /// no steps.
        /// </summary>
        private Regex m_matchActionUpDn = new Regex(@"^\w+\s*(?<a>(UP|DN|\s)+)", RegexOptions.IgnoreCase);
        /// <summary>
        /// Same as m_matchNumeric but without the exponent part; parse falls back to it when the
        /// value with exponent cannot be converted. Group a is the signed decimal value and group b
        /// the optional unit.
        /// </summary>
        private Regex m_matchNumericNoE = new Regex(@"^[A-Za-z]+\s*(?<a>[+-]?(\d*\.)?[0-9]*) *(?<b>(HZ|KHZ|MHZ|GHZ|KZ|MZ|GZ|DBMV|DBM|DBUV|MV|UV|V|MW|UW|W|DB|DM|MS|US|SEC|SC|S)?)", RegexOptions.IgnoreCase);
        /// <summary>
        /// Group a takes a signed decimal with an optional exponent and group b an optional unit
        /// from the list. Every part after the command is optional, so the pattern also matches a
        /// bare command, leaving group a empty.
        /// </summary>
        private Regex m_matchNumeric = new Regex(@"^[A-Za-z]+\s*(?<a>[+-]?(\d*\.)?[0-9]*(e[-+]?\d+)?) *(?<b>(HZ|KHZ|MHZ|GHZ|KZ|MZ|GZ|DBMV|DBM|DBUV|MV|UV|V|MW|UW|W|DB|DM|MS|US|SEC|SC|S)?)", RegexOptions.IgnoreCase);


        /// <summary>
        /// The eight-slot entry of the current active function, or null. CallActive, Oa and
        /// UpdateDisplayActiveFunction read it; SetActiveFunction replaces it only while
        /// m_changeActiveFunction is true, and RefreshLanguage clears it.
        /// </summary>
        private ArrayList m_activeFunction = null;
        /// <summary>
        /// Entries with no tree key from AddCommandHash plus every addScpi entry; parse tries all
        /// of them against each token, and a match anywhere later in the message stops the tree
        /// lookup for that token.
        /// </summary>
        private ArrayList m_miscActions = null;
        private CmdTree m_cmdTree = null;
        private IEnumParameter m_loggingEnabled;
        private IEnumParameter m_panelAdvisoryEnabled;
        /// <summary>
        /// When true, RefreshLanguage queues a preset after a language change; exposed through
        /// PresentOnLanguageChange.
        /// </summary>
        private bool m_presetOnLanguageChange = true;
        /// <summary>
        /// Set by parse for each token according to the emulation mode and the command form, and
        /// read by SetActiveFunction; it keeps its last value between tokens and between messages,
        /// and RefreshLanguage sets it back to true.
        /// </summary>
        private bool m_changeActiveFunction = true;
        private PhoenixUtilities m_utilities = null;
        private Router m_router = null;
        /// <summary>
        /// Handler delegates are kept in fields; ConnectTransport adds and DisconnectTransport
        /// removes these same instances, and ConfigureDataObjects calls the parameter handlers
        /// through them.
        /// </summary>
        private MessageReady m_processMessage = null;
        private MessageReady m_processDummyMessage = null;
        private DeviceClear m_deviceClearInitiatedDelegate = null;
        private DeviceClear m_deviceClearCompletingDelegate = null;
        /// <summary>
        /// Guards m_deviceClearInProgress and the signalling of m_deviceClearWait, which the
        /// transport notifications and the thread-pool preset touch from different threads.
        /// </summary>
        private readonly object m_deviceClearStateLock = new object();
        /// <summary>
        /// Auto-reset: DoPresetInstrument sets it once and the single WaitOne in
        /// OnDeviceClearCompleting consumes it; if the preset finishes first, the signal stays
        /// until that wait arrives.
        /// </summary>
        private AutoResetEvent m_deviceClearWait = new AutoResetEvent(false);
        private PushStatusByte m_pushStatusByteDetected = null;
        private EventHandler m_gpibErrorDetected = null;
        private LegacyErrorBuffer m_legacyErrorBuffer = null;
        private Agilent.SA.GPSA.GpsaEngine m_gpsaEngine = null;
        private Agilent.SA.Measurements.GPSAMeasurement m_gpsaMeasurement = null;
        private LegacyActiveFunction m_displayActiveFunction = null;
        /// <summary>
        /// Static, so this lock and m_intEventCounter are shared by every Parser instance; through
        /// ConnDiscGpsaSweepComplete they allow at most one sweep-complete subscription at a time
        /// across all of them.
        /// </summary>
        public static object m_objectLockEvent = new object();
        public static int m_intEventCounter = 0;
        private IApplicationContainer m_application = null;

        private  IStateManager _stateMgr = null;

        private IMessageService m_messageService;


        /// <summary>
        /// Parameter-change handlers, also invoked directly with null arguments by
        /// ConfigureDataObjects so that the instrument rules are set up once before any event
        /// fires.
        /// </summary>
        private EventHandler m_languageChanged = null;
        private EventHandler m_limitVbwrbwChanged = null;
        private EventHandler m_attenOffsetChanged = null;
        private EventHandler m_rbwAutoManChanged = null;
        private EventHandler m_sweepTypeRulesChanged = null;
        private EventHandler m_gpsaSweepComplete = null;
        /// <summary>
        /// Manual-reset event that starts set. TakeSweep, RestartSweep and AsyncPresetInstrument
        /// reset it; ExecuteCommand, parseDummy, SweepComplete, PresetInstrument and
        /// ConnectTransport set it; WaitCommandComplete blocks on it.
        /// </summary>
        private ManualResetEvent m_commandComplete = null;
        /// <summary>
        /// True when the registry value checked in the constructor exists. ExecuteCommand then
        /// skips the RQS status-byte adjustment, and UpdateStatusByte applies the remote-mode bit
        /// after every update for modes below 8566.
        /// </summary>
        private bool m_useNetPort;
        /// <summary>
        /// Backs ProcessMessages; in this class it is read only by the two preset methods and
        /// ConfigureDataObjects, and the presets do nothing while it is false.
        /// </summary>
        private bool m_active;
        /// <summary>
        /// Counts device-clear notifications since ConnectTransport; the first is ignored, and the
        /// count wraps to 2 rather than 0, so the ignore rule does not fire again after a wrap.
        /// </summary>
        private long m_deviceClearCount = 0;
        /// <summary>
        /// Entry built by FormDefaultActiveFunction and kept out of the tree and the misc list;
        /// SetDefaultActiveFunction restores it as the active function after a device clear in
        /// modes 8566 and 8568.
        /// </summary>
        private ArrayList m_defaultActiveFunction = null;
        /// <summary>
        /// True from the start of a device clear in OnDeviceClearInitiated until
        /// OnDeviceClearCompleting has waited for the preset; further Initiated notifications are
        /// dropped meanwhile.
        /// </summary>
        private bool m_deviceClearInProgress = false;
        private byte[] _baInput;
        /// <summary>
        /// Query handler names that UpdateStatusByte leaves without the remote-mode bit;
        /// InRemoteMode compares against them after trimming and uppercasing both sides.
        /// </summary>
        private string[] _remoteModeExcludedFuncList = new string[] {"tra_q",
                                                                     "trb_q",
                                                                     "ta_q",
                                                                     "tb_q"};
        /// <summary>
        /// Last value passed to EnableDefaultMav.
        /// </summary>
        public bool MavDefEnabled = false;
        private RLBCApplication m_thisApp = null;
        public RLBCApplication ThisApplication
        {
            get { return m_thisApp; }
        }

        /// <summary>
        /// Order matters: the tree entries, the router and the handler delegates must exist before
        /// ConfigureDataObjects, which calls those handlers and, through RefreshLanguage, creates
        /// the status byte and error buffer. m_active is false at that point, so the language
        /// handler queues no preset during construction.
        /// </summary>
        public Parser(Agilent.SA.GPSA.GpsaEngine gpsaEngine,
                      IDataDictionary gpsaParms,
                      RLBCApplication thisApp,
                      Agilent.SA.Measurements.GPSAMeasurement measurement,
                      IStreamHook hook)
        {
            m_thisApp = thisApp;
            m_active = false;
            m_cmdTree = new CmdTree();
            m_miscActions = new ArrayList();
            ResponseBuffer = new StringBuilder();
            // Starts set, so WaitCommandComplete returns at once until a sweep or preset resets
            // it.
            m_commandComplete = new ManualResetEvent(true);

            //
            // add commands to cmdTree
            //
            addDirectCommand("HD", new RouterFunc(Hd), new Regex("HD", RegexOptions.IgnoreCase));
            // OA and ? share the Oa handler, so in modes 8566 and 8568 both read back the active
            // function through its query slot; these three keys go straight into the tree instead
            // of through m_matchCommand.
            addDirectCommand("OA", new RouterFunc(Oa), new Regex("OA", RegexOptions.IgnoreCase));
            addDirectCommand("?", new RouterFunc(Oa), new Regex(@"\?", RegexOptions.IgnoreCase));

            m_gpsaEngine = gpsaEngine;
            GpsaParameters = gpsaParms;
            m_gpsaMeasurement = measurement;

            //Establish hardware model (8560, 8561, etc.)
            IEnumParameter enumParm = GpsaParameters["LegacyEmuMode"] as IEnumParameter;
            // The LegacyEmuMode entry must be an IEnumParameter, since the as cast yields null for
            // anything else and ToString is called on the result.
            ThisInstrument = new LegacyInstrument(enumParm.ToString(), GpsaParameters);
            StreamHook = hook;
            // The display object that UpdateDisplayActiveFunction writes the active function's
            // parameter into after each message.
            m_displayActiveFunction = GpsaParameters.SafeGet<LegacyActiveFunction>("LegacyActiveFunction");


            m_application = InstrumentServiceProvider.GetService<IApplicationContainer>();
            _stateMgr = InstrumentServiceProvider.GetService<IStateManager>();

            IGpibService gpibService = InstrumentServiceProvider.GetService<IGpibService>();
            m_messageService = InstrumentServiceProvider.GetService<IMessageService>();

            // Both receive this parser. m_utilities also test-converts numeric values during
            // parse, and the router provides autoSaveReg7, m_bClearError and the marker and limit
            // control changes that RefreshLanguage calls.
            m_utilities = new PhoenixUtilities(this);
            m_router = new Router(this, 
                                  m_utilities, 
                                  ThisInstrument, 
                                  m_gpsaMeasurement, 
                                   GpsaParameters,
                                  m_gpsaEngine,
                                  m_thisApp);

            m_useNetPort = false;
            int ns;
            // Only the presence of a readable int value turns the network-port mode on; the value
            // itself, read into ns, is not used.
            if (RegHelper.TryGetKeyValue<int>(RegistryKeys.RLBC, "R2D2FromSocket", out ns))
            {
                m_useNetPort = true;
            }

            m_processMessage = new MessageReady(parse);
            m_processDummyMessage = new MessageReady(parseDummy);
            m_deviceClearInitiatedDelegate = new DeviceClear(OnDeviceClearInitiated);
            m_deviceClearCompletingDelegate = new DeviceClear(OnDeviceClearCompleting);
            m_pushStatusByteDetected = new PushStatusByte(pushStatusByte);
            m_gpibErrorDetected = new EventHandler(HardwareErrorDetected);
            m_languageChanged = new EventHandler(RefreshLanguage);
            m_limitVbwrbwChanged = new EventHandler(RefreshVbwrbw);
            m_attenOffsetChanged = new EventHandler(RefreshAttenOffset);
            m_rbwAutoManChanged = new EventHandler(RefreshRbwAutoMan);
            m_sweepTypeRulesChanged = new EventHandler(RefreshSweepTypeRules);
            m_gpsaSweepComplete = new EventHandler(SweepComplete);
            // Both settings are read again on every use, so logging and advisory output follow
            // their current values without any event subscription.
            m_loggingEnabled = GpsaParameters["LegacyCommandLogEnabled"] as IEnumParameter;
            m_panelAdvisoryEnabled = GpsaParameters["LegacyAdvisories"] as IEnumParameter;

            // Must be the last step: it runs the refresh handlers, which need m_router, the
            // parameter fields and the delegates set above.
            ConfigureDataObjects();
        }


        // for CMPApplication Dispose 
        public void Dispose()
        {
        }

        /// <summary>
        /// Friendly name of the current instrument config set
        /// </summary>
        public string Instrument
        {
            get { return ThisInstrument.Instrument; }
            set { ThisInstrument.Instrument = value; }
        }

        /// <summary>
        /// Empties ResponseBuffer; parse sends the buffer at the end of a message only when it is
        /// non-empty, so clearing it drops the pending buffered reply.
        /// </summary>
        public void ClearOutputBuffer()
        {
            if (ResponseBuffer.Length > 0)
            {
                ResponseBuffer.Remove(0, ResponseBuffer.Length);
            }
        }
        /// <summary>
        /// Adds commands to the Command tree
        /// </summary>
        /// <param name="expression">
        /// Regular expression that first part of the command must match
        /// (only first two alphabetic and any numeric following before
        /// switching to named groups is relevant to the operation,
        /// other characters can be included for clarity)
        /// </param>
        /// <param name="a">command hash parameters</param>
        private void AddCommandHash(string expression, ArrayList a)
        {
            // The tree key is the whole m_matchCommand match. An expression with no leading letter
            // and no '?' anywhere gives an empty key, and its entry goes to m_miscActions, where
            // parse tries it against every token before the tree.
            Match m_match = m_matchCommand.Match(expression);
            string cmd = m_match.Groups[0].ToString();
            if (cmd.Length > 0)
            {
                m_cmdTree.AddCommand(cmd, a);
            }
            else
            {
                m_miscActions.Add(a);                
            }
        }
        /// <summary>
        /// Every entry is an eight-slot ArrayList: 0 the match Regex, 1 the plain handler, 2 query,
        /// 3 numeric, 4 action, 5 the parameter shown as active function, 6 the case flag, 7 the
        /// CmdType. parse and CallActive index these slots by number, so every builder must keep
        /// this order.
        /// </summary>
        public void AddCommand(string expression, RouterFunc function)
        {
            ArrayList commandActions = new ArrayList(8);
            commandActions.Add(new Regex(expression, RegexOptions.IgnoreCase));
            commandActions.Add(function);
            commandActions.Add(null);
            commandActions.Add(null);
            commandActions.Add(null);
            commandActions.Add(null);
            commandActions.Add(false);
            // Normal entries always run slot 1 in parse, whatever follows the command text, and
            // never become the active function.
            commandActions.Add(CmdType.Normal);
            AddCommandHash(expression, commandActions);
        }

        /// <summary>
        /// Stores caseSensitive in slot 6; otherwise identical to the two-argument form,
        /// registering a Normal entry that parse runs through slot 1 only.
        /// </summary>
        public void AddCommand(string expression, RouterFunc function, bool caseSensitive)
        {
            ArrayList commandActions = new ArrayList(8);
            commandActions.Add(new Regex(expression, RegexOptions.IgnoreCase));
            commandActions.Add(function);
            commandActions.Add(null);
            commandActions.Add(null);
            commandActions.Add(null);
            commandActions.Add(null);
            commandActions.Add(caseSensitive);
            commandActions.Add(CmdType.Normal);
            AddCommandHash(expression, commandActions);

        }

        /// <summary>
        /// Registers an ActiveFunction entry; only this CmdType lets parse choose the query,
        /// numeric or action handler from the token's form, and such an entry can become the active
        /// function that OA and ? read back.
        /// </summary>
        public void AddCommand(string expression, RouterFunc function, 
            RouterFunc query, RouterFunc numeric, RouterFunc action, 
            object xSAActiveFunction = null, bool caseSensitive = false)
        {
            ArrayList commandActions = new ArrayList(8);
            commandActions.Add(new Regex(expression, RegexOptions.IgnoreCase));
            commandActions.Add(function);
            commandActions.Add(query);
            commandActions.Add(numeric);
            commandActions.Add(action);
            commandActions.Add(xSAActiveFunction);
            commandActions.Add(caseSensitive);
            commandActions.Add(CmdType.ActiveFunction);
            AddCommandHash(expression, commandActions);
        }

        public void FormDefaultActiveFunction(string expression, RouterFunc function,
            RouterFunc query, RouterFunc numeric, RouterFunc action,
            object xSAActiveFunction, bool caseSensitive = false)
        {
            // Builds the same eight-slot layout as the five-handler AddCommand but keeps it only
            // in m_defaultActiveFunction; a later call replaces the earlier entry.
            m_defaultActiveFunction = new ArrayList(8);
            m_defaultActiveFunction.Add(new Regex(expression, RegexOptions.IgnoreCase));
            m_defaultActiveFunction.Add(function);
            m_defaultActiveFunction.Add(query);
            m_defaultActiveFunction.Add(numeric);
            m_defaultActiveFunction.Add(action);
            m_defaultActiveFunction.Add(xSAActiveFunction);
            m_defaultActiveFunction.Add(caseSensitive);
            m_defaultActiveFunction.Add(CmdType.ActiveFunction);
        }

        /// <summary>
        /// Adds a command which ignores trailing letter(s)
        /// </summary>
        /// <param name="command">Command verb (no trailing characters are tokenized)</param>
        /// <param name="function">Function to execute at test time</param>
        /// <param name="match">regex to apply to the string</param>
        public void addDirectCommand(string command, RouterFunc function, Regex match)
        {
            // The key is taken as given rather than derived through m_matchCommand, and the caller
            // supplies the Regex, so key and pattern can differ, as with the '?' key matched by
            // \?.
            ArrayList commandActions = new ArrayList(8);

            commandActions.Add(match);
            commandActions.Add(function);
            commandActions.Add(null);
            commandActions.Add(null);
            commandActions.Add(null);
            commandActions.Add(null);
            commandActions.Add(false);
            commandActions.Add(CmdType.Normal);
            m_cmdTree.AddCommand(command, commandActions);
        }

        /// <summary>
        /// Adds a command but treats syntax compatibility differently
        /// </summary>
        /// <param name="expression">
        /// Regular expression that first part of the command must match
        /// (only first two alphabetic and any numeric following before
        /// switching to named groups is relevant to the operation,
        /// other characters can be included for clarity)
        /// </param>
        public void addNumeric(string expression, RouterFunc function)
        {
            ArrayList commandActions = new ArrayList(8);
            commandActions.Add(new Regex(expression, RegexOptions.IgnoreCase));
            commandActions.Add(function);
            commandActions.Add(null);
            commandActions.Add(null);
            commandActions.Add(null);
            commandActions.Add(null);
            commandActions.Add(false);
            commandActions.Add(CmdType.Normal);
        }

        /// <summary>
        /// Adds a command but treats syntax compatibility differently
        /// </summary>
        /// <param name="expression">
        /// Regular expression that first part of the command must match
        /// (only first two alphabetic and any numeric following before
        /// switching to named groups is relevant to the operation,
        /// other characters can be included for clarity)
        /// </param>
        public void addScpi(string expression, RouterFunc function)
        {
            // Goes straight into m_miscActions whatever the expression starts with, so its pattern
            // is tried against every token, scanning forward from the token start, before any tree
            // lookup.
            ArrayList commandActions = new ArrayList(8);
            commandActions.Add(new Regex(expression, RegexOptions.IgnoreCase));
            commandActions.Add(function);
            commandActions.Add(null);
            commandActions.Add(null);
            commandActions.Add(null);
            commandActions.Add(null);
            commandActions.Add(false);
            commandActions.Add(CmdType.Normal);
            m_miscActions.Add(commandActions);
        }

        /// <summary>
        /// Create and add the built in commands to the command tree
        /// </summary>
        public void ConnectTransport()
        {
            //open the logger
            TextFileLog.Open(false);

            //subscribe to events
            IEnumParameter enumParm = GpsaParameters["LegacyEmuMode"] as IEnumParameter;
            // The same keys are looked up in DisconnectTransport to remove these handlers, so a
            // key changed here must be changed there too; a missing key gives null and the +=
            // throws.
            enumParm.ValueChanged += m_languageChanged;

            //parameter subscriptions
            enumParm = GpsaParameters["LegacyFreqLimits"] as IEnumParameter;
            enumParm.ValueChanged += m_limitVbwrbwChanged;

            enumParm = GpsaParameters["LegacySweepTime"] as IEnumParameter;
            // Sweep-time rules are refreshed on both the DataTouched and ValueChanged events of
            // this parameter.
            enumParm.DataTouched += m_sweepTypeRulesChanged;
            enumParm.ValueChanged += m_sweepTypeRulesChanged;

            enumParm = GpsaParameters["LeagcyAttOffsetEnabled"] as IEnumParameter;
            enumParm.ValueChanged += m_attenOffsetChanged;

            //rbw auto/man change handler for rbwlkdn command verify
            //current value
            IBooleanParameter boolParm = GpsaParameters["RbwMode"] as IBooleanParameter;
            // RbwMode is a boolean parameter, unlike the enum parameters above; its handler
            // reapplies the RBW/VBW setup.
            boolParm.ValueChanged += m_rbwAutoManChanged;


            // Goes through the static counter, so the sweep-complete handler is added only when no
            // Parser currently holds that subscription.
            ConnDiscGpsaSweepComplete(true);

            //subscribe to transport messages
            StreamHook.transportMessageReady += m_processMessage;
            StreamHook.DeviceClearInitiated += m_deviceClearInitiatedDelegate;
            StreamHook.DeviceClearCompleting += m_deviceClearCompletingDelegate;
            StreamHook.pushStatusByte += m_pushStatusByteDetected;
            StreamHook.triggerDetected += gpibGet;
            StreamHook.errorDetected += m_gpibErrorDetected;

            // Only a GPIB hook raises dummy messages; parseDummy just sets m_commandComplete for
            // them.
            if (StreamHook is GPIBStreamHook)
            {
                GPIBStreamHook gpibHook = (GPIBStreamHook)StreamHook;
                gpibHook.dummyMessageReady += m_processDummyMessage;
            }

            // Resetting the count means the next device clear after connecting is the ignored
            // first one again.
            m_deviceClearCount = 0;


            // The event is set and AttachToStream is called only after every handler above is
            // subscribed, so messages delivered once attached find the handlers in place.
            m_commandComplete.Set();
            StreamHook.AttachToStream();


        }
        // Connect&Disconnect g_GpsaEngine Completed Event
        public void ConnDiscGpsaSweepComplete(bool bConn)
        {
            // The counter moves only between 0 and 1, so repeated connects or disconnects have no
            // further effect; because it is static, a second Parser calling with true while the
            // counter is 1 does not subscribe its own handler.
            lock (m_objectLockEvent)
            {
                if (bConn == true)
                {
                    if (m_intEventCounter == 0)
                    {
                        m_gpsaEngine.Completed += m_gpsaSweepComplete;
                        m_intEventCounter = 1;
                    }
                }
                else
                {
                    if (m_intEventCounter == 1)
                    {
                        m_gpsaEngine.Completed -= m_gpsaSweepComplete;
                        m_intEventCounter = 0;
                    }
                }
            }
        }
        public void DisconnectTransport()
        {
            //unsubscribe to transport messages
            StreamHook.transportMessageReady -= m_processMessage;
            StreamHook.DeviceClearInitiated -= m_deviceClearInitiatedDelegate;
            StreamHook.DeviceClearCompleting -= m_deviceClearCompletingDelegate;
            StreamHook.pushStatusByte -= m_pushStatusByteDetected;
            StreamHook.triggerDetected -= gpibGet;
            StreamHook.errorDetected -= m_gpibErrorDetected;


            if (StreamHook is GPIBStreamHook)
            {
                GPIBStreamHook gpibHook = (GPIBStreamHook)StreamHook;
                gpibHook.dummyMessageReady -= m_processDummyMessage;
            }

            StreamHook.ReleaseFromStream();

            //unsbuscribe to events
            IEnumParameter enumParm = GpsaParameters["LegacyEmuMode"] as IEnumParameter;
            enumParm.ValueChanged -= m_languageChanged;

            //parameter subscriptions
            enumParm = GpsaParameters["LegacyFreqLimits"] as IEnumParameter;
            enumParm.ValueChanged -= m_limitVbwrbwChanged;

            enumParm = GpsaParameters["LegacySweepTime"] as IEnumParameter;
            enumParm.DataTouched -= m_sweepTypeRulesChanged;

            enumParm = GpsaParameters["LeagcyAttOffsetEnabled"] as IEnumParameter;
            enumParm.ValueChanged -= m_attenOffsetChanged;

            //rbw auto/man change handler for rbwlkup command
            IBooleanParameter boolParm = GpsaParameters["RbwMode"] as IBooleanParameter;
            boolParm.ValueChanged -= m_rbwAutoManChanged;


            // Resets the static counter only when it is 1, so the next ConnectTransport on any
            // Parser can subscribe again.
            ConnDiscGpsaSweepComplete(false);

            TextFileLog.CloseLogger();
        }

        public void parseDummy(Tuple<string, List<Byte>> input, DateTime timeStamp)
        {
            // No parsing happens; the finally only sets m_commandComplete, releasing any
            // WaitCommandComplete caller for a message that starts no sweep.
            try
            {
                // do nothing
            }
            finally
            {
                // don't wait for sweep complete since no sweep happened
                m_commandComplete.Set();
            }
        }

        /// <summary>
        /// Each token is first tried against the misc patterns; otherwise m_cmdTree finds a node
        /// whose entries are tried, and the emulation mode and CmdType decide which handler slot
        /// runs. lastPos advances past the matched text and its delimiters, or past a failed token,
        /// until the input is used up. Afterwards the displayed active function is refreshed and,
        /// in buffered mode, the buffered reply is sent once.
        /// </summary>
        public void parse(Tuple<string, List<Byte>> inputTuple, DateTime timeStamp)
        {
            string input = inputTuple.Item1;
            // Copied before the string is trimmed, so BAInput keeps the message bytes as passed
            // in.
            BAInput = inputTuple.Item2.ToArray();
		
            if (input == null)
            {
                input = "";
            }
            input = input.Trim();

            //trim off any leading semi-colons
            while (input.StartsWith(";"))
            {
                // Strips one semicolon at a time and re-trims, so '; ;CF' reduces to 'CF' and a
                // message of only semicolons and blanks ends up empty.
                input = input.Substring(1);
                if (input == null)
                {
                    input = "";
                }
                input = input.Trim();
            }

            //trim off any trailing semi-colons
            while (input.EndsWith(";"))
            {
                input = input.Substring(0, input.Length - 1);
                if (input == null)
                {
                    input = "";
                }
                input = input.Trim();
            }

            // A message of only blanks and semicolons stops here, before logging, clearing
            // ResponseBuffer or any handler call.
            if (input.Length < 1)
            {
                return;
            }

            Match command;
            ArrayList commandActions;
            RouterFunc function;
            CmdNode matchedFunc;
            // Per-token flags: foundCommand means some misc pattern matched at or after lastPos,
            // nonLegacyCommand that one was chosen to run, and length the matched length, left 0
            // when nothing ran.
            bool nonLegacyCommand = false;
            bool foundCommand = false;
            int length = 0;
            int lastPos = 0;

            //let's log some junk...
            if ((LegacyCommandLogMode)m_loggingEnabled.Value == LegacyCommandLogMode.ON)
            {
                TextFileLog.LogInput(input, timeStamp);
            }

            //make sure the response buffer is clear
            ResponseBuffer.Length = 0;

            //look for 8566/68 delimeters
            if (StreamHook is GPIBStreamHook)
            {
                // Parse8566 is set by RefreshLanguage for modes 8566 and 8568. The input is
                // non-empty here, so ca[0] exists, and after trimming a leading comma is the only
                // delimiter that can still be at the start.
                if (((GPIBStreamHook)StreamHook).Parse8566)
                {
                    char[] ca = input.ToCharArray();
                    if (IsDelim(ca[0]))
                    {
                        lastPos = FindNextToken(input, 1, 0);
                    }
                }
            }

            while (lastPos < input.Length)
            {
                length = 0;
                nonLegacyCommand = false;
                foundCommand = false;

                //see if we have a command here that is not handled by the command tree
                foreach (ArrayList action in m_miscActions)
                {

                    // Match(input, lastPos) scans forward from lastPos, so a misc pattern can
                    // match text later in the message, not only at the token start; the Index
                    // check below handles that case.
                    command = (action[0] as Regex).Match(input, lastPos);

                    if (command.Length > 0)
                    {
                        foundCommand = true;

                        ArrayList nonLegacyActions = new ArrayList();

                        // The match starts after lastPos. If a ';' follows, only the text up to
                        // and including it is retried against every misc pattern; if none matches,
                        // the loop stops with foundCommand still true, so the token is reported as
                        // an error and skipped to the next ';' without consulting the tree.
                        if (command.Index != lastPos)
                        {
                            int endOfNonLegacyToken = input.IndexOf(";", lastPos);

                            if(endOfNonLegacyToken != -1)
                            {
                                // For 'AB 1;XY' at lastPos 0 the ';' is at index 4, so the
                                // substring is 'AB 1;', (4 - 0) + 1 = 5 characters including the
                                // semicolon.
                                string nonLegacySubstring = input.Substring(lastPos, ((endOfNonLegacyToken - lastPos) + 1));

                                foreach(ArrayList aa in m_miscActions)
                                {
                                    // Each retry matches from index 0 of the substring, and the
                                    // first pattern with a non-empty match is chosen.
                                    command = (aa[0] as Regex).Match(nonLegacySubstring, 0);

                                    if(command.Length >0)
                                    {
                                        nonLegacyCommand = true;
                                        nonLegacyActions = aa;
                                        break;
                                    }
                                }

                                if(!nonLegacyCommand)
                                {
                                    break;
                                }
                            }
                            else
                            {
                                // With no ';' after lastPos, the pattern's later match is run as
                                // this token's command, and length below is that match's length,
                                // applied from lastPos when the loop advances.
                                nonLegacyCommand = true;
                                nonLegacyActions = action;
                            }

                        }
                        else
                        {
                            nonLegacyCommand = true;
                            nonLegacyActions = action;
                        }

                        if(nonLegacyCommand)
                        {
                            // For a retried match, command refers to the substring, so the
                            // arguments come from that substring's groups.
                            string[] arguments = ExtractArguments(nonLegacyActions[0] as Regex, command);
                            Exception e = ExecuteCommand(nonLegacyActions[1] as RouterFunc, arguments);
                            if (e != null)
                            {
                                // On a handler exception the error is logged and counted through
                                // CommandError, the exception text is logged as a state change,
                                // and lastPos skips past the token.
                                CommandError(input, lastPos, DateTime.Now);
                                StateChange("Exception: " + e.Message + " at " + e.Source, DateTime.Now);
                                lastPos = SkipThisToken(input, lastPos);
                            }
                            length = command.Length;
                            break;
                        }

                    }
                }

                //it's a 'legacy emulated' command so look it up in the command tree
                if ((nonLegacyCommand == false) && (foundCommand == false))
                {
                    // Reached only when no misc pattern matched anywhere at or after lastPos; the
                    // tree returns the node for the command prefix at lastPos, or null, and the
                    // node's entries are then tried in order.
                    matchedFunc = this.m_cmdTree.Parse(input, lastPos);
                    if (matchedFunc != null)
                    {
                        foreach (ArrayList action in matchedFunc.m_commandActions)
                        {
                            command = (action[0] as Regex).Match(input, lastPos);
                            // Only a match beginning exactly at lastPos counts; the first such
                            // entry with a non-empty match runs, and the break after it ends the
                            // search.
                            if (command.Index == lastPos)
                            {
                                bool IsQuery = false;
                                if (command.Length != 0)//check for 0 result, 856x and 8568 distinguish EPSILON (EP) command from HOLDoffe(release) command. command cahr "E" will match nonEPSILON in case 8566
                                {
                                    // Arguments from the entry's own pattern; the query and
                                    // plain-handler paths below pass these, while the action and
                                    // numeric paths replace them with the groups of the rebuilt
                                    // patterns.
                                    string[] arguments = ExtractArguments(action[0] as Regex, command);
                                    // Takes four characters starting at index 2 of the
                                    // LegacyEmuMode value's string form and parses them as the
                                    // mode number; int.Parse throws if those characters are not
                                    // digits. The same expression recurs in UpdateStatusByte,
                                    // CommandError, Oa, RefreshLanguage, SweepComplete and
                                    // OnDeviceClearCompleting.
                                    int currentEmuMode = int.Parse(((GpsaParameters["LegacyEmuMode"] as Keysight.SA.Data.IEnumParameter).Value).ToString().Substring(2, 4));
                                    Exception e;
                                    
                                    switch (currentEmuMode)
                                    {
                                        // In these modes every form of an ActiveFunction entry
                                        // (query, OA, action or numeric) makes it the active
                                        // function at the SetActiveFunction after the branches,
                                        // and there is no UP/DN counting.
                                        case 8560:
                                        case 8561:
                                        case 8562:
                                        case 8563:
                                        case 8564:
                                        case 8565:
                                            m_changeActiveFunction = true;
                                            if ((CmdType)action[7] == CmdType.ActiveFunction)
                                            {
                                                // Rebuilds the six pattern fields anchored on the
                                                // exact text just matched, e.g. 'CF'. The
                                                // three-argument Match treats the text from lastPos
                                                // onward as the whole input, so each '^' anchors at
                                                // lastPos rather than at the start of the message.
                                                ConstructRegex(command);

                                                // The checks run in this order: '?' query, then OA,
                                                // then keyword action, then numeric. The numeric
                                                // pattern has only optional parts after the command
                                                // text, so it matches whenever the token starts with
                                                // that text, including a bare command.
                                                if (m_simpleQuery.Match(input, lastPos, input.Length - lastPos).Success)
                                                {
                                                    command = m_simpleQuery.Match(input, lastPos, input.Length - lastPos);
                                                    if ((LegacyCommandLogMode)m_loggingEnabled.Value == LegacyCommandLogMode.ON)
                                                    {
                                                        Command(arguments, true, timeStamp);
                                                    }

                                                    // Slot 2 is the query handler; its arguments are
                                                    // those of the entry's own pattern, and command now
                                                    // spans the text through the '?', so length covers
                                                    // it.
                                                    function = action[2] as RouterFunc;
                                                }
                                                else if (m_simpleQueryOa.Match(input, lastPos, input.Length - lastPos).Success)
                                                {
                                                    command = m_simpleQueryOa.Match(input, lastPos, input.Length - lastPos);
                                                    if ((LegacyCommandLogMode)m_loggingEnabled.Value == LegacyCommandLogMode.ON)
                                                    {
                                                        Command(arguments, true, timeStamp);
                                                    }

                                                    function = action[2] as RouterFunc;
                                                }
                                                else if (m_matchAction.Match(input, lastPos, input.Length - lastPos).Success)
                                                {
                                                    command = m_matchAction.Match(input, lastPos, input.Length - lastPos);
                                                    // Re-extracted from the action pattern: its inner
                                                    // unnamed group is dropped, so arguments is [whole
                                                    // match, keyword], e.g. ['CF UP', 'UP'].
                                                    arguments = ExtractArguments(m_matchAction, command);

                                                    // EP selects the function rather than stepping it:
                                                    // slot 1 runs and the entry is made active at once.
                                                    if (arguments[1] == "EP")
                                                    {
                                                        function = action[1] as RouterFunc;
                                                        SetActiveFunction(action);
                                                    }
                                                    else
                                                    {
                                                        if ((LegacyCommandLogMode)m_loggingEnabled.Value == LegacyCommandLogMode.ON)
                                                        {
                                                            Command(arguments, true, timeStamp);
                                                        }

                                                        // Slot 4 is the action handler; it receives the
                                                        // keyword, e.g. 'DN', in arguments[1].
                                                        function = action[4] as RouterFunc;
                                                    }



                                                }                                               
                                                else if (m_matchNumeric.Match(input, lastPos, input.Length - lastPos).Success)
                                                {
                                                    command = m_matchNumeric.Match(input, lastPos, input.Length - lastPos);
                                                    arguments = ExtractArguments(m_matchNumeric, command);
                                                    // A non-empty value is test-converted through
                                                    // m_utilities.Number with its unit; the converted
                                                    // number is discarded and only whether Number throws
                                                    // matters. The numeric pattern yields three
                                                    // arguments, so the three-element branch is the one
                                                    // that runs.
                                                    bool convRes = true;
                                                    if (arguments != null && arguments.Length == 2 && arguments[1] != "")
                                                    {
                                                        try
                                                        {
                                                            double st_value = m_utilities.Number(arguments[1], "");
                                                        }
                                                        catch (Exception)
                                                        {
                                                            convRes = false;
                                                        }
                                                    }
                                                    else if (arguments != null && arguments.Length == 3 && arguments[1] != "")
                                                    {
                                                        try
                                                        {
                                                            double st_value = m_utilities.Number(arguments[1], arguments[2]);
                                                        }
                                                        catch (Exception)
                                                        {
                                                            convRes = false;
                                                        }
                                                    }

                                                    if (convRes == true)
                                                    {
                                                        if ((LegacyCommandLogMode)m_loggingEnabled.Value == LegacyCommandLogMode.ON)
                                                        {
                                                            Command(arguments, true, timeStamp);
                                                        }


                                                        // An empty value means a bare command, e.g. 'CF;'
                                                        // gives arguments[1] == "", so the plain handler
                                                        // runs and the entry becomes active; otherwise slot
                                                        // 3 gets value and unit, e.g. 'CF 10MHZ' gives '10'
                                                        // and 'MHZ'.
                                                        if (arguments[1] == "")
                                                        {
                                                            function = action[1] as RouterFunc;
                                                            SetActiveFunction(action);
                                                        }
                                                        else
                                                        {
                                                            function = action[3] as RouterFunc;
                                                        }

                                                    }
                                                    else if (m_matchNumericNoE.Match(input, lastPos, input.Length - lastPos).Success)
                                                    {
                                                        // Without the exponent part, a value such as '1E3'
                                                        // that Number rejects stops at '1'; the match 'CF 1'
                                                        // then ends before the 'E', and the next token
                                                        // starts there.
                                                        command = m_matchNumericNoE.Match(input, lastPos, input.Length - lastPos);
                                                        arguments = ExtractArguments(m_matchNumericNoE, command);
                                                        if ((LegacyCommandLogMode)m_loggingEnabled.Value == LegacyCommandLogMode.ON)
                                                        {
                                                            Command(arguments, true, timeStamp);
                                                        }
                                                        if (arguments[1] == "")
                                                        {
                                                            function = action[1] as RouterFunc;
                                                            SetActiveFunction(action);
                                                        }
                                                        else
                                                        {
                                                            function = action[3] as RouterFunc;
                                                        }

                                                    }
                                                    else
                                                    {
                                                        if ((LegacyCommandLogMode)m_loggingEnabled.Value == LegacyCommandLogMode.ON)
                                                        {
                                                            Command(arguments, false, timeStamp);
                                                        }

                                                        function = action[1] as RouterFunc;
                                                    }


                                                }
                                                else
                                                {
                                                    if ((LegacyCommandLogMode)m_loggingEnabled.Value == LegacyCommandLogMode.ON)
                                                    {
                                                        Command(arguments, false, timeStamp);
                                                    }
                                                    function = action[1] as RouterFunc;
                                                }
                                            }
                                            else
                                            {
                                                // Normal entries clear m_changeActiveFunction, so
                                                // the SetActiveFunction below leaves the current
                                                // active function in place.
                                                m_changeActiveFunction = false;
                                                if ((LegacyCommandLogMode)m_loggingEnabled.Value == LegacyCommandLogMode.ON)
                                                {
                                                    Command(arguments, false, timeStamp);
                                                }

                                                function = action[1] as RouterFunc;
                                            }
                                            SetActiveFunction(action);
                                            break;
                                        // Here a '?' query leaves the active function unchanged,
                                        // while OA, actions and successful numeric forms make the
                                        // entry active; IsQuery tells Execute8566Command whether
                                        // to skip the auto-save.
                                        case 8566:
                                        case 8568:
                                            if ((CmdType)action[7] == CmdType.ActiveFunction)
                                            {
                                                ConstructRegex(command);

                                                if (m_simpleQuery.Match(input, lastPos, input.Length - lastPos).Success)
                                                {
                                                    // Clearing the flag keeps a query such as 'CF?' from
                                                    // taking over the active function that OA later
                                                    // reads back.
                                                    m_changeActiveFunction = false;
                                                    command = m_simpleQuery.Match(input, lastPos, input.Length - lastPos);
                                                    if ((LegacyCommandLogMode)m_loggingEnabled.Value == LegacyCommandLogMode.ON)
                                                    {
                                                        Command(arguments, true, timeStamp);
                                                    }

                                                    function = action[2] as RouterFunc;
                                                    IsQuery = true;
                                                }
                                                else if (m_simpleQueryOa.Match(input, lastPos, input.Length - lastPos).Success)
                                                {
                                                    // OA counts as a query for the auto-save, yet it may
                                                    // still make this entry the active function.
                                                    m_changeActiveFunction = true;
                                                    command = m_simpleQueryOa.Match(input, lastPos, input.Length - lastPos);
                                                    if ((LegacyCommandLogMode)m_loggingEnabled.Value == LegacyCommandLogMode.ON)
                                                    {
                                                        Command(arguments, true, timeStamp);
                                                    }

                                                    function = action[2] as RouterFunc;
                                                    IsQuery = true;

                                                }
                                                else if (m_matchAction.Match(input, lastPos, input.Length - lastPos).Success)
                                                {
                                                     m_changeActiveFunction = true;
                                                    // For a run of steps, e.g. 'CF UP UP DN', upCnt 2
                                                    // and dnCnt 1 give a net '1' in arguments[1] and the
                                                    // action handler runs once. A single step, or a run
                                                    // of whitespace alone, falls back to the plain
                                                    // action pattern.
                                                    if (m_matchActionUpDn.Match(input, lastPos, input.Length - lastPos).Success)
                                                    {
                                                        command = m_matchActionUpDn.Match(input, lastPos, input.Length - lastPos);
                                                        arguments = ExtractArguments(m_matchActionUpDn, command);
                                                        string opStr = arguments[1];
                                                        if (opStr.Trim().Length != 0)
                                                        {
                                                            // The counts are case-sensitive; this works on the
                                                            // group text because ExtractArguments has already
                                                            // uppercased it unless the match begins with KSE.
                                                            Regex upPtn = new Regex(@"UP");
                                                            Regex dnPtn = new Regex(@"DN");
                                                            MatchCollection upMatch = upPtn.Matches(opStr);
                                                            int upCnt = upMatch.Count;
                                                            MatchCollection dnMatch = dnPtn.Matches(opStr);
                                                            int dnCnt = dnMatch.Count;
                                                            if (upCnt + dnCnt > 1)
                                                            {
                                                                function = action[4] as RouterFunc; //the last action to be executed
                                                                // The net count replaces the keyword, so three DN
                                                                // steps pass '-3' and equal numbers of UP and DN
                                                                // pass '0' to the same action handler.
                                                                arguments[1] = (upCnt - dnCnt).ToString();
                                                            }
                                                            else
                                                            {
                                                                command = m_matchAction.Match(input, lastPos, input.Length - lastPos);
                                                                arguments = ExtractArguments(m_matchAction, command);
                                                                if (arguments[1] == "EP")
                                                                {
                                                                    function = action[1] as RouterFunc;
                                                                    SetActiveFunction(action);
                                                                }
                                                                else
                                                                {
                                                                    if ((LegacyCommandLogMode)m_loggingEnabled.Value == LegacyCommandLogMode.ON)
                                                                    {
                                                                        Command(arguments, true, timeStamp);
                                                                    }
                                                                    function = action[4] as RouterFunc;
                                                                }
                                                            }
                                                        }
                                                        else
                                                        {
                                                            command = m_matchAction.Match(input, lastPos, input.Length - lastPos);
                                                            arguments = ExtractArguments(m_matchAction, command);
                                                            if (arguments[1] == "EP")
                                                            {
                                                                function = action[1] as RouterFunc;
                                                                SetActiveFunction(action);
                                                            }
                                                            else
                                                            {
                                                                if ((LegacyCommandLogMode)m_loggingEnabled.Value == LegacyCommandLogMode.ON)
                                                                {
                                                                    Command(arguments, true, timeStamp);
                                                                }
                                                                function = action[4] as RouterFunc;
                                                            }
                                                        }
                                                    }
                                                    else
                                                    {
                                                        command = m_matchAction.Match(input, lastPos, input.Length - lastPos);
                                                        arguments = ExtractArguments(m_matchAction, command);
                                                        if (arguments[1] == "EP")
                                                        {
                                                            function = action[1] as RouterFunc;
                                                            SetActiveFunction(action);
                                                        }
                                                        else
                                                        {
                                                            if ((LegacyCommandLogMode)m_loggingEnabled.Value == LegacyCommandLogMode.ON)
                                                            {
                                                                Command(arguments, true, timeStamp);
                                                            }
                                                            function = action[4] as RouterFunc;
                                                        }
                                                    }

                                                    IsQuery = false;
                                                }
                                                else if (m_matchNumeric.Match(input, lastPos, input.Length - lastPos).Success)
                                                {
                                                    // As in the other modes, a valid number runs slot 3
                                                    // and an empty value runs slot 1 and makes the entry
                                                    // active.
                                                    m_changeActiveFunction = true;

                                                    command = m_matchNumeric.Match(input, lastPos, input.Length - lastPos);
                                                    arguments = ExtractArguments(m_matchNumeric, command);
                                                    bool convRes = true;
                                                    if (arguments != null && arguments.Length == 2 && arguments[1] != "")
                                                    {
                                                        try
                                                        {
                                                            double st_value = m_utilities.Number(arguments[1], "");
                                                        }
                                                        catch (Exception)
                                                        {
                                                            convRes = false;
                                                        }
                                                    }
                                                    else if (arguments != null && arguments.Length == 3 && arguments[1] != "")
                                                    {
                                                        try
                                                        {
                                                            double st_value = m_utilities.Number(arguments[1], arguments[2]);
                                                        }
                                                        catch (Exception)
                                                        {
                                                            convRes = false;
                                                        }
                                                    }

                                                    if (convRes == true)
                                                    {
                                                        if ((LegacyCommandLogMode)m_loggingEnabled.Value == LegacyCommandLogMode.ON)
                                                        {
                                                            Command(arguments, true, timeStamp);
                                                        }


                                                        if (arguments[1] == "")
                                                        {
                                                            function = action[1] as RouterFunc;
                                                            SetActiveFunction(action);
                                                        }
                                                        else
                                                        {
                                                            function = action[3] as RouterFunc;
                                                        }

                                                        IsQuery = false;
                                                    }
                                                    else if (m_matchNumericNoE.Match(input, lastPos, input.Length - lastPos).Success)
                                                    {
                                                        m_changeActiveFunction = true;

                                                        command = m_matchNumericNoE.Match(input, lastPos, input.Length - lastPos);
                                                        arguments = ExtractArguments(m_matchNumericNoE, command);
                                                        if ((LegacyCommandLogMode)m_loggingEnabled.Value == LegacyCommandLogMode.ON)
                                                        {
                                                            Command(arguments, true, timeStamp);
                                                        }
                                                        if (arguments[1] == "")
                                                        {
                                                            function = action[1] as RouterFunc;
                                                            SetActiveFunction(action);
                                                        }
                                                        else
                                                        {
                                                            function = action[3] as RouterFunc;
                                                        }

                                                        IsQuery = false;
                                                    }
                                                    else
                                                    {
                                                        // Neither numeric pattern matched, so the plain
                                                        // handler runs and the active function is left
                                                        // unchanged.
                                                        m_changeActiveFunction = false;
                                                        if ((LegacyCommandLogMode)m_loggingEnabled.Value == LegacyCommandLogMode.ON)
                                                        {
                                                            Command(arguments, false, timeStamp);
                                                        }

                                                        function = action[1] as RouterFunc;
                                                        IsQuery = false;
                                                    }


                                                }
                                                else
                                                {
                                                    // No rebuilt pattern matched, so the plain handler
                                                    // runs without changing the active function.
                                                    m_changeActiveFunction = false;
                                                    if ((LegacyCommandLogMode)m_loggingEnabled.Value == LegacyCommandLogMode.ON)
                                                    {
                                                        Command(arguments, false, timeStamp);
                                                    }
                                                    function = action[1] as RouterFunc;
                                                    IsQuery = false;
                                                }
                                            }
                                            else
                                            {
                                                // Normal entries never change the active function in
                                                // these modes.
                                                m_changeActiveFunction = false;
                                                if ((LegacyCommandLogMode)m_loggingEnabled.Value == LegacyCommandLogMode.ON)
                                                {
                                                    Command(arguments, false, timeStamp);
                                                }

                                                function = action[1] as RouterFunc;
                                            }
                                            SetActiveFunction(action);
                                            break;
                                        // Any other mode number follows the same selection rules
                                        // as 8566 and 8568, including UP/DN counting.
                                        default:
                                            if ((CmdType)action[7] == CmdType.ActiveFunction)
                                            {
                                                ConstructRegex(command);

                                                if (m_simpleQuery.Match(input, lastPos, input.Length - lastPos).Success)
                                                {
                                                    m_changeActiveFunction = false;
                                                    command = m_simpleQuery.Match(input, lastPos, input.Length - lastPos);
                                                    if ((LegacyCommandLogMode)m_loggingEnabled.Value == LegacyCommandLogMode.ON)
                                                    {
                                                        Command(arguments, true, timeStamp);
                                                    }

                                                    function = action[2] as RouterFunc;
                                                    IsQuery = true;
                                                }
                                                else if (m_simpleQueryOa.Match(input, lastPos, input.Length - lastPos).Success)
                                                {
                                                    m_changeActiveFunction = true;
                                                    command = m_simpleQueryOa.Match(input, lastPos, input.Length - lastPos);
                                                    if ((LegacyCommandLogMode)m_loggingEnabled.Value == LegacyCommandLogMode.ON)
                                                    {
                                                        Command(arguments, true, timeStamp);
                                                    }

                                                    function = action[2] as RouterFunc;
                                                    IsQuery = true;
                                                }
                                                else if (m_matchAction.Match(input, lastPos, input.Length - lastPos).Success)
                                                {
                                                     m_changeActiveFunction = true;
                                                    if (m_matchActionUpDn.Match(input, lastPos, input.Length - lastPos).Success)
                                                    {
                                                        command = m_matchActionUpDn.Match(input, lastPos, input.Length - lastPos);
                                                        arguments = ExtractArguments(m_matchActionUpDn, command);
                                                        string opStr = arguments[1];
                                                        if (opStr.Trim().Length != 0)
                                                        {
                                                            Regex upPtn = new Regex(@"UP");
                                                            Regex dnPtn = new Regex(@"DN");
                                                            MatchCollection upMatch = upPtn.Matches(opStr);
                                                            int upCnt = upMatch.Count;
                                                            MatchCollection dnMatch = dnPtn.Matches(opStr);
                                                            int dnCnt = dnMatch.Count;
                                                            if (upCnt + dnCnt > 1)
                                                            {
                                                                function = action[4] as RouterFunc; //the last action to be executed
                                                                arguments[1] = (upCnt - dnCnt).ToString();
                                                            }
                                                            else
                                                            {
                                                                command = m_matchAction.Match(input, lastPos, input.Length - lastPos);
                                                                arguments = ExtractArguments(m_matchAction, command);
                                                                if (arguments[1] == "EP")
                                                                {
                                                                    function = action[1] as RouterFunc;
                                                                    SetActiveFunction(action);
                                                                }
                                                                else
                                                                {
                                                                    if ((LegacyCommandLogMode)m_loggingEnabled.Value == LegacyCommandLogMode.ON)
                                                                    {
                                                                        Command(arguments, true, timeStamp);
                                                                    }
                                                                    function = action[4] as RouterFunc;
                                                                }
                                                            }
                                                        }
                                                        else
                                                        {
                                                            command = m_matchAction.Match(input, lastPos, input.Length - lastPos);
                                                            arguments = ExtractArguments(m_matchAction, command);
                                                            if (arguments[1] == "EP")
                                                            {
                                                                function = action[1] as RouterFunc;
                                                                SetActiveFunction(action);
                                                            }
                                                            else
                                                            {
                                                                if ((LegacyCommandLogMode)m_loggingEnabled.Value == LegacyCommandLogMode.ON)
                                                                {
                                                                    Command(arguments, true, timeStamp);
                                                                }
                                                                function = action[4] as RouterFunc;
                                                            }
                                                        }
                                                    }
                                                    else
                                                    {
                                                        command = m_matchAction.Match(input, lastPos, input.Length - lastPos);
                                                        arguments = ExtractArguments(m_matchAction, command);
                                                        if (arguments[1] == "EP")
                                                        {
                                                            function = action[1] as RouterFunc;
                                                            SetActiveFunction(action);
                                                        }
                                                        else
                                                        {
                                                            if ((LegacyCommandLogMode)m_loggingEnabled.Value == LegacyCommandLogMode.ON)
                                                            {
                                                                Command(arguments, true, timeStamp);
                                                            }
                                                            function = action[4] as RouterFunc;
                                                        }
                                                    }
                                                }

                                                else if (m_matchNumeric.Match(input, lastPos, input.Length - lastPos).Success)
                                                {
                                                    m_changeActiveFunction = true;
                                                    command = m_matchNumeric.Match(input, lastPos, input.Length - lastPos);
                                                    arguments = ExtractArguments(m_matchNumeric, command);
                                                    bool convRes = true;
                                                    if (arguments != null && arguments.Length == 2 && arguments[1] != "")
                                                    {
                                                        try
                                                        {
                                                            double st_value = m_utilities.Number(arguments[1], "");
                                                        }
                                                        catch (Exception)
                                                        {
                                                            convRes = false;
                                                        }
                                                    }
                                                    else if (arguments != null && arguments.Length == 3 && arguments[1] != "")
                                                    {
                                                        try
                                                        {
                                                            double st_value = m_utilities.Number(arguments[1], arguments[2]);
                                                        }
                                                        catch (Exception)
                                                        {
                                                            convRes = false;
                                                        }
                                                    }

                                                    if (convRes == true)
                                                    {
                                                        if ((LegacyCommandLogMode)m_loggingEnabled.Value == LegacyCommandLogMode.ON)
                                                        {
                                                            Command(arguments, true, timeStamp);
                                                        }


                                                        if (arguments[1] == "")
                                                        {
                                                            function = action[1] as RouterFunc;
                                                            SetActiveFunction(action);
                                                        }
                                                        else
                                                        {
                                                            function = action[3] as RouterFunc;
                                                        }


                                                    }
                                                    else if (m_matchNumericNoE.Match(input, lastPos, input.Length - lastPos).Success)
                                                    {
                                                        m_changeActiveFunction = true;

                                                        command = m_matchNumericNoE.Match(input, lastPos, input.Length - lastPos);
                                                        arguments = ExtractArguments(m_matchNumericNoE, command);
                                                        if ((LegacyCommandLogMode)m_loggingEnabled.Value == LegacyCommandLogMode.ON)
                                                        {
                                                            Command(arguments, true, timeStamp);
                                                        }
                                                        if (arguments[1] == "")
                                                        {
                                                            function = action[1] as RouterFunc;
                                                            SetActiveFunction(action);
                                                        }
                                                        else
                                                        {
                                                            function = action[3] as RouterFunc;
                                                        }


                                                    }
                                                    else
                                                    {
                                                        m_changeActiveFunction = false;
                                                        if ((LegacyCommandLogMode)m_loggingEnabled.Value == LegacyCommandLogMode.ON)
                                                        {
                                                            Command(arguments, false, timeStamp);
                                                        }

                                                        function = action[1] as RouterFunc;
                                                    }


                                                }
                                                else
                                                {
                                                    m_changeActiveFunction = false;
                                                    if ((LegacyCommandLogMode)m_loggingEnabled.Value == LegacyCommandLogMode.ON)
                                                    {
                                                        Command(arguments, false, timeStamp);
                                                    }
                                                    function = action[1] as RouterFunc;
                                                }
                                            }
                                            else
                                            {
                                                m_changeActiveFunction = false;
                                                if ((LegacyCommandLogMode)m_loggingEnabled.Value == LegacyCommandLogMode.ON)
                                                {
                                                    Command(arguments, false, timeStamp);
                                                }

                                                function = action[1] as RouterFunc;
                                            }
                                            SetActiveFunction(action);
                                            break;

                                    }
                                    // length comes from whichever pattern was last assigned to
                                    // command, so the token is consumed through the end of the
                                    // query, action or numeric text rather than just the command
                                    // name.
                                    length = command.Length;

                                    e = null;

                                    // Models up to 8565 run through ExecuteCommand with
                                    // bClearCmdCompleteBit set, so an RQS with 16 or 32 adjusts
                                    // the status byte before the handler runs. Higher models go
                                    // through Execute8566Command, which auto-saves the state first
                                    // for non-queries and returns any handler exception.
                                    if (currentEmuMode <= 8565)
                                    {
                                        e = ExecuteCommand(function, arguments, true);
                                    }
                                    else
                                    {
                                        // matchedFunc.m_command is the tree node's command text,
                                        // which Execute8566Command compares against the commands
                                        // exempt from the auto-save.
                                        e = Execute8566Command(function, arguments, IsQuery, matchedFunc.m_command);
                                    }
                                    if (e != null)
                                    {
                                        CommandError(input, lastPos, DateTime.Now);
                                        StateChange("Exception: " + e.Message + " at " + e.Source, DateTime.Now);
                                        lastPos = SkipThisToken(input, lastPos);
                                    }
                                    // Only the first entry that matches at lastPos runs; the other
                                    // entries of the node are not tried for this token.
                                    break;

                                }
                            }
                        }
                    }
                }

                /////////////////////
                //command didn't match
                /////////////////////
                if (length == 0)
                {
                    // Nothing ran for this token. If a misc pattern had matched later in the
                    // message, the skip runs to the next ';', passing over spaces and commas;
                    // otherwise it stops at the next space, comma, ';' or tab.
                    CommandError(input, lastPos, DateTime.Now);

                    if(foundCommand)
                    {
                        lastPos = SkipThisTokenBySemicolon(input, lastPos);
                    }
                    else
                    {
                        lastPos = SkipThisToken(input, lastPos);
                    }
                }
                else
                {
                    // Steps over the matched text and then over delimiters; e.g. 'CF 10MZ;SP 1MZ'
                    // with length 7 moves lastPos from 0 to 8, the 'S'.
                    lastPos = FindNextToken(input, length, lastPos);
                }
            }

            //update dislayed active function
            UpdateDisplayActiveFunction();

            // Buffered replies are sent once per message. Because ToTransport(string) overwrites
            // the buffer, only the last reply of the message is sent; two queries in one message
            // send the second one's text.
            if (ThisInstrument.BufferedResponse && ResponseBuffer.Length > 0)
            {
                StreamHook.ToTransport(ResponseBuffer.ToString());
                if ((LegacyCommandLogMode)m_loggingEnabled.Value == LegacyCommandLogMode.ON)
                {
                    TextFileLog.LogOutput(ResponseBuffer.ToString(), DateTime.Now);
                }
            }
        }
       
        /// <summary>
        /// Calculate the command opcode string based on the command token and the
        /// command instance (query, simple command, numeric, or action command), it's
        /// the test harness's responsibility to figure out the actual parameters of
        /// the commands for 8566 and 8568(target commands), so we just create two different 
        /// sets of commands.
        /// </summary>
        /// <param name="command">Token found in input stream matching the regular express
        /// define in the routool.xml file</param>       
        private void ConstructRegex(Match command)
        {
            // Each pattern now starts with '^' plus the matched text, e.g. '^CF\s*\?' for CF, and
            // keeps the suffix and group layout of the field it replaces.
            m_simpleQuery = new Regex("^" + command + @"\s*\?", RegexOptions.IgnoreCase);
            m_simpleQueryOa = new Regex("^" + command + @"\s*OA", RegexOptions.IgnoreCase);
            m_matchAction = new Regex("^" + command + @"\s*(?<a>(UP|DN|FULL|LAST|ZERO|MAN|AUTO|EP))", RegexOptions.IgnoreCase);
            m_matchNumericNoE = new Regex("^" + command + @"\s*(?<a>[+-]?(\d*\.)?[0-9]*) *(?<b>(HZ|KHZ|MHZ|GHZ|KZ|MZ|GZ|DBMV|DBM|DBUV|MV|UV|V|MW|UW|W|DB|DM|MS|US|SEC|SC|S)?)",
                                         RegexOptions.IgnoreCase);
            m_matchNumeric = new Regex("^" + command + @"\s*(?<a>[+-]?(\d*\.)?[0-9]*(e[-+]?\d+)?) *(?<b>(HZ|KHZ|MHZ|GHZ|KZ|MZ|GZ|DBMV|DBM|DBUV|MV|UV|V|MW|UW|W|DB|DM|MS|US|SEC|SC|S)?)", RegexOptions.IgnoreCase);
            m_matchActionUpDn = new Regex("^"+command+@"\s*(?<a>(UP|DN|\s)+)",RegexOptions.IgnoreCase);
        }

        private Exception Execute8566Command(RouterFunc func, string[] parms, bool isquery, string cmd)
        {
            //do we need special 856xx-type processing?
            if (!isquery)//*NOT* a query => change front-pannel setting
            {
                // Uppercased so the exemption list matches any case; RCLS, RC, SV, SAVES and TS
                // skip the auto-save, and every other non-query performs it before its handler.
                cmd = cmd.ToUpper();
                if (cmd != "RCLS" && cmd != "RC" && cmd != "SV" && cmd != "SAVES" && cmd != "TS")
                {
                    m_router.autoSaveReg7();
                }
            }
            return ExecuteCommand(func, parms);
        }

        /// <summary>
        /// Runs without the RQS status-byte adjustment; used for the misc-pattern commands and by
        /// Execute8566Command.
        /// </summary>
        private Exception ExecuteCommand(RouterFunc func, string[] parms)
        {
            return ExecuteCommand(func, parms, false);
        }

        /// <summary>
        /// Returns the handler's exception instead of throwing, so parse can log it and skip the
        /// token. The status byte is updated only after a handler that returned normally, and
        /// m_commandComplete is set in the finally whether the handler threw or not.
        /// </summary>
        private Exception ExecuteCommand(RouterFunc func, string[] parms, bool bClearCmdCompleteBit)
        {
            Exception rv = null;
            bool bProcStatusByte = false;
            try
            {
                //8566/68 requires us to clear the command complete bit when a new
                //RQS is issued as we have to "enable" the bit for that command.
                if (bClearCmdCompleteBit && !m_useNetPort)
                {
                    if (func != null)
                    {
                        // The decision is keyed on the handler's method name: names starting with
                        // rqs and not ending in _q, compared case-insensitively, count as RQS
                        // settings, and parms[1] holds their value, e.g. '16' or '32'.
                        string funcName = func.Method.Name.Trim();
                        int irqsVal = 0;
                        if (funcName.StartsWith("rqs", StringComparison.CurrentCultureIgnoreCase) &&
                            !funcName.EndsWith("_q", StringComparison.CurrentCultureIgnoreCase))
                        {
                            if (parms != null && parms.Length > 0)
                            {                              
                                if (int.TryParse(parms[1], out irqsVal))
                                {
                                    if (irqsVal == 16)
                                    {
                                        // Must call on 8560
                                        CurrentLegacyStatusByte.ClearCommandComplete();
                                    }
                                    if (irqsVal == 32)
                                    {
                                        // The flag set here is passed to CheckErrors by
                                        // UpdateStatusByte after this handler and reset there, so
                                        // it affects only the current command.
                                        m_router.m_bClearError = true;
                                        CurrentLegacyStatusByte.ErrorCleared();

                                    }
                                }
                            }
                        }
                    }
                }

                if (func != null)
                {
                    func(parms);
                }
                bProcStatusByte = true;
            }
            catch (Exception ex)
            {
                rv = ex;
            }
            finally
            {
                if (bProcStatusByte)
                {
                    if (null != func)
                    {
                        // UpdateStatusByte gets the same method name and tests it against IP, the
                        // rqs prefix and the _q suffix.
                        UpdateStatusByte(func.Method.Name.Trim(), parms);
                    }
                }
                m_commandComplete.Set();
            }
            return rv;
        }
        /// <summary>
        /// Build the list of arguments from the named groups of the regular expression and string that matched them
        /// </summary>
        /// <param name="reg">
        /// regular expression whose group names are used
        /// </param>
        /// <param name="match">
        /// match produced by the regular expression
        /// </param>
        private string[] ExtractArguments(Regex reg, Match match)
        {
            // GetGroupNames lists numbered groups before named ones; names whose first character
            // is 1 to 9 are dropped, so slot 0 is the whole match and the named groups follow. For
            // the numeric pattern on 'CF 10MHZ' this gives ['CF 10MHZ', '10', 'MHZ'].
            string[] groupNames = reg.GetGroupNames();
            int i = 0;
            foreach (string numStr in groupNames)
            {
                if (numStr[0] < '1' || numStr[0] > '9')
                {
                    i++;
                }
            }
            string[] commands = new string[i];
            i = 0;
            foreach (string numStr in groupNames)
            {
                if (numStr[0] < '1' || numStr[0] > '9')
                {
                    // Checked case-sensitively on the raw match, so only text beginning with
                    // uppercase KSE keeps its case; every other argument is uppercased.
                    if (match.Value.StartsWith("KSE"))
                    {
                        commands[i++] = match.Groups[numStr].ToString();
                    }
                    else
                    {
                        commands[i++] = match.Groups[numStr].ToString().ToUpper();
                    }
                }
            }
            return commands;
        }
        /// <summary>
        /// Find the first non-delimiter character after lastPos
        /// </summary>
        /// <param name="inStr">String to tokenize</param>
        /// <param name="offset">number of characters to skip from lastPos</param>
        /// <param name="lastPos">start position</param>
        /// <returns></returns>
        private int FindNextToken(string inStr, int offset, int lastPos)
        {
            // Returns the input length when only delimiters remain, which ends the loop in parse.
            int startPos;
            startPos = lastPos + offset;
            while (startPos < inStr.Length)
            {
                if (!IsDelim(inStr[startPos]))
                {
                    break;
                }
                startPos++;
            }
            return startPos;
        }
        /// <summary>
        /// Find the next delimiter character after lastPos and then the next non-delimiter after that
        /// </summary>
        /// <param name="inStr">String to tokenize</param>
        /// <param name="lastPos">start position</param>
        /// <returns></returns>
        private int SkipThisToken(string inStr, int lastPos)
        {
            // Example: in 'XX1 CF' from 0, the first loop stops at the space at 3 and the second
            // at 'C', returning 4. If lastPos already sits on a delimiter, only the second loop
            // moves it.
            int index;
            index = lastPos;
            while (index < inStr.Length)
            {
                if (IsDelim(inStr[index]))
                {
                    break;
                }
                index++;
            }
            while (index < inStr.Length)
            {
                if (!IsDelim(inStr[index]))
                {
                    break;
                }
                index++;
            }
            return index;
        }


        private int SkipThisTokenBySemicolon(string inStr, int lastPos)
        {
            // Unlike SkipThisToken, only ';' ends the skipped text, so 'FOO BAR;CF' from 0 stops
            // at 7 and returns 8; with no ';' the rest of the input is skipped.
            int index;
            index = lastPos;
            while (index < inStr.Length)
            {
                if (IsSemicolon(inStr[index]))
                {
                    break;
                }
                index++;
            }
            while (index < inStr.Length)
            {
                if (!IsDelim(inStr[index]))
                {
                    break;
                }
                index++;
            }
            return index;
        }

        private bool IsSemicolon(char c)
        {
            if (c == ';')
            {
                return true;
            }

            return false;
        }
        /// <summary>
        /// A Delimiter for this purpose is a space, tab, ',' or ';'
        /// </summary>
        /// <param name="c">character to check for delimiter status</param>
        /// <returns></returns>
        private bool IsDelim(char c)
        {
            // Carriage return and line feed are not delimiters here, so they stay part of a token.
            if (c == ' ' || c == ',' || c == ';' || c == '\t')
            {
                return true;
            }
            return false;
        }

       

        public string QueryScpi(string scpi)
        {
            // Logs the outgoing query and then the reply when command logging is on; with no
            // StreamHook the reply is an empty string.
            if ((LegacyCommandLogMode)m_loggingEnabled.Value == LegacyCommandLogMode.ON)
            {
                TextFileLog.LogScpi(scpi, true, DateTime.Now);
            }
            string rv = "";
            if (StreamHook != null)
            {
               rv = StreamHook.QueryScpi(scpi);
            }

            if ((LegacyCommandLogMode)m_loggingEnabled.Value == LegacyCommandLogMode.ON)
            {
                TextFileLog.LogScpi(rv, false, DateTime.Now);
            }
            return rv;
        }
        
        //commands only no queries
        public void ToScpi(string scpi)
        {
            // Sends without waiting for a reply; with a null StreamHook the command is logged but
            // not sent.
            if ((LegacyCommandLogMode)m_loggingEnabled.Value == LegacyCommandLogMode.ON)
            {
                TextFileLog.LogScpi(scpi, true, DateTime.Now);
            }
            if (StreamHook != null)
            {
                StreamHook.ToScpi(scpi);
            }
        }

        public void ToScpi(byte[] scpi)
        {
            if ((LegacyCommandLogMode)m_loggingEnabled.Value == LegacyCommandLogMode.ON)
            {
                // Binary commands are logged as hex text through ConvertByteArray.
                TextFileLog.LogScpi(Parser.ConvertByteArray(scpi), true, DateTime.Now);
            }
            if (StreamHook != null)
            {
                StreamHook.ToScpi(scpi);
            }
        }

        public static string ConvertByteArray(byte[] ba)
        {
            // Two uppercase hex digits per byte with no separator, e.g. {0x0A, 0xFF} gives '0AFF';
            // null or empty input gives an empty string.
            if (ba == null || ba.Length < 1)
            {
                return "";
            }
            StringBuilder sb = new StringBuilder();
            foreach (byte bit in ba)
            {
                sb.Append(bit.ToString("X2"));
            }
            return sb.ToString();
        }


        public void ToTransport(string output)
        {
            // In buffered mode any earlier content is discarded before appending, and logging
            // waits until parse sends the buffer; otherwise the output is logged and sent at once.
            if (ThisInstrument.BufferedResponse)
            {
                if (ResponseBuffer.Length > 0)
                {
                    ResponseBuffer.Remove(0, ResponseBuffer.Length);
                }
                ResponseBuffer.Append(output);
            }
            else
            {
                if ((LegacyCommandLogMode)m_loggingEnabled.Value == LegacyCommandLogMode.ON)
                {
                    TextFileLog.LogOutput(output, DateTime.Now);
                }
                StreamHook.ToTransport(output);
            }
        }
        public void ToTransport(byte[] output)
        {
            // Bytes always go straight to the transport, bypassing ResponseBuffer and the log even
            // in buffered mode.
            if (StreamHook != null)
            {
                StreamHook.ToTransport(output, output.Length);
            }
        }

        /// <summary>
        /// Both properties return the objects that RefreshLanguage last created.
        /// </summary>
        public LegacyStatusByte StatusByte
        {
            get
            {
                return CurrentLegacyStatusByte;
            }
        }
        public LegacyErrorBuffer ErrorBuffer
        {
            get
            {
                return m_legacyErrorBuffer;
            }
        }
        /// <summary>
        /// These overloads pass an empty name and null parameters, so only the error checks, the
        /// network-port bit and the mask update run, not the command-complete or RQS handling.
        /// </summary>
        public void UpdateStatusByte()
        {
            UpdateStatusByte(null);
        }

        public void UpdateStatusByte(string strFunc)
        {
            UpdateStatusByte(strFunc, null);
        }

        public void UpdateStatusByte(string strFunc, string[] parm)
        {
            if (strFunc != null)
            {
                strFunc = strFunc.Trim();
            }
            else
            {
                strFunc = "";
            }
            int currentEmuMode = int.Parse(((GpsaParameters["LegacyEmuMode"] as Keysight.SA.Data.IEnumParameter).Value).ToString().Substring(2, 4));
            // Below 8566 every handler call clears the command-complete bit except IP and an RQS
            // setting of 16, which keep it set.
            if (currentEmuMode < 8566)
            {
                if (strFunc.Length > 0)
                {
                    bool clearStatusBit = true;
                    if (strFunc.ToUpper() == "IP")
                    {
                        clearStatusBit = false;
                    }
                    else if (strFunc.StartsWith("rqs", StringComparison.CurrentCultureIgnoreCase) &&
                            !strFunc.EndsWith("_q", StringComparison.CurrentCultureIgnoreCase))
                    {
                        if (parm != null && parm.Length > 0)
                        {
                            int irqsVal = 0;
                            if ((int.TryParse(parm[1].Trim(), out irqsVal)))
                            {
                                if (irqsVal == 16)
                                {
                                    // Keep Cmd complete bit set
                                    clearStatusBit = false;
                                }
                            }
                        }
                    }

                    if (clearStatusBit)
                    {
                        CurrentLegacyStatusByte.CommandComplete(false);
                    }
                }
                CheckBaseInstrumentErrors(m_messageService);
                // m_bClearError, set by ExecuteCommand for an RQS value of 32, is handed to
                // CheckErrors once and then cleared.
                m_legacyErrorBuffer.CheckErrors(m_router.m_bClearError, false);

                if (m_router.m_bClearError)
                {
                    m_router.m_bClearError = false;
                }

                // With the network port, every update below 8566 ends by applying the remote-mode
                // bit, whatever the command.
                if (m_useNetPort)
                {
                    CurrentLegacyStatusByte.RemoteMode();
                    return;
                }

                //if remote mode apply bit to status byte regardless of the command
                //except for previously excluded commands and rqs commands
                if (strFunc.Length > 0 &&
                    !strFunc.StartsWith("rqs", StringComparison.CurrentCultureIgnoreCase) &&
                    strFunc.EndsWith("_q", StringComparison.CurrentCultureIgnoreCase) &&
                    InRemoteMode(strFunc))
                {
                    // Reached only for query handlers, names ending in _q, that are not rqs
                    // handlers and not in _remoteModeExcludedFuncList; e.g. 'cf_q' gets the bit
                    // and 'tra_q' does not.
                    CurrentLegacyStatusByte.RemoteMode();
                    return;
                }
            }
            else
            {
                // 8566 and above check errors with the mask flag true only for 8566, never pass
                // the clear-error flag, and then apply the status-byte mask.
                CheckBaseInstrumentErrors(m_messageService, (currentEmuMode == 8566));
                m_legacyErrorBuffer.CheckErrors(false, (currentEmuMode == 8566));
                StatusByte.SetStatusBitsWithMask();
            }
        }
        private bool InRemoteMode(string func)
        {
            if(String.IsNullOrWhiteSpace(func))
            {
                return false;
            }

            // Both sides are trimmed and uppercased before CompareTo, so ' tra_q ' and 'TRA_Q'
            // match the same entry; null or blank names return false earlier.
            func = func.Trim().ToUpper();

            foreach(string arrayFunc in _remoteModeExcludedFuncList)
            {
                if(arrayFunc.Trim().ToUpper().CompareTo(func) == 0)
                {
                    return false;
                }
            }
            return true;
        }

        public void Command(string[] parms, bool isQuery, DateTime timeStamp)
        {
            string opCode = "";
            // Logs parms[0], which ExtractArguments fills with the whole matched text, plus '?'
            // for queries; as a public method it rechecks the logging switch itself.
            if ((LegacyCommandLogMode)m_loggingEnabled.Value == LegacyCommandLogMode.ON)
            {
                opCode = parms[0];
                if (isQuery)
                {
                    opCode += "?";
                }
                TextFileLog.LogCommand(opCode, timeStamp);
            }
        }
        public void Comment(string comment)
        {
            if ((LegacyCommandLogMode)m_loggingEnabled.Value == LegacyCommandLogMode.ON)
            {
                TextFileLog.LogComment(comment);
            }
        }
        public void CommandError(string input, int location, DateTime timeStamp)
        {
            int currentEmuMode = int.Parse(((GpsaParameters["LegacyEmuMode"] as Keysight.SA.Data.IEnumParameter).Value).ToString().Substring(2, 4));
            // Modes 8566 and above release the bus hold-off through ReleaseHoldOff before the
            // error is logged and counted.
            if (currentEmuMode >= 8566)
            {
                ReleaseHoldOff();
            }

            if ((LegacyCommandLogMode)m_loggingEnabled.Value == LegacyCommandLogMode.ON)
            {
                TextFileLog.LogCommandError("At " + location.ToString() + ":" + input, timeStamp);
            }

            if ((LegacyAdvisoriesEnabled)m_panelAdvisoryEnabled.Value == LegacyAdvisoriesEnabled.ON)
            {
                string txt;
                // The advisory keeps at most 20 characters of the input: a 25-character message
                // shows its first 20 followed by '...'.
                if (input.Length < 20)
                {
                    txt = input;
                }
                else
                {
                    txt = input.Substring(0, 20) + "...";
                }
                m_messageService.PostAdvisoryMsg(RLBCStrings.CMD_ERROR + "at " + location.ToString() + "," + txt);
            }

            // Every command error records error 112 in the legacy error buffer; the second
            // argument is true only in mode 8566.
            m_legacyErrorBuffer.ErrorDetected(112, (currentEmuMode == 8566));

        }
        public void CommandNotSupported(string command, DateTime timeStamp)
        {
            // Only logs the command; unlike CommandError it records no error in the legacy buffer.
            if ((LegacyCommandLogMode)m_loggingEnabled.Value == LegacyCommandLogMode.ON)
            {
                TextFileLog.LogCommandNotSupported(command, timeStamp);
            }
        }
        public void StateChange(string state, DateTime timeStamp)
        {
            if ((LegacyCommandLogMode)m_loggingEnabled.Value == LegacyCommandLogMode.ON)
            {
                TextFileLog.LogState(state, timeStamp);
            }
        }
        public void SetLogLevel(int level)
        {
            TextFileLog.LogDetail = level;
        }
        private void CallActive(int index, string[] arg)
        {
            // index selects a slot of the active entry, e.g. 2 for its query handler as Oa uses; a
            // null active function is only logged, and a slot holding no RouterFunc is skipped
            // without any error.
            if (m_activeFunction == null)
            {
                TextFileLog.LogCommandError("No active function found", DateTime.Now);
            }
            else if (m_activeFunction[index] is RouterFunc)
            {
                (m_activeFunction[index] as RouterFunc)(arg);
            }
        }
        private void CallActive(int index, string arg)
        {
            // Wraps a single value as arguments[1], matching ExtractArguments, where slot 1 holds
            // the first named group; slot 0 stays null.
            string[] f = new string[2];
            f[1] = arg;
            CallActive(index, f);
        }

        private void SetActiveFunction(ArrayList activeFunction)
        {
            // null always clears the active function; a non-null entry is stored only while
            // m_changeActiveFunction is true, which parse sets for each token.
            if (activeFunction == null)
            {
                m_activeFunction = null;
            }
            else
            {
                if (m_changeActiveFunction)
                {
                    m_activeFunction = activeFunction;
                }
            }
        }
        public void SetDefaultActiveFunction()
        {
            // Does nothing until FormDefaultActiveFunction has been called.
            if (m_defaultActiveFunction != null)
            {
                m_activeFunction = m_defaultActiveFunction;
            }
        }

        private void UpdateDisplayActiveFunction()
        {
            // Slot 5 must hold an IParameterArray, whose element 0 is shown, or an IParameter;
            // with no active function or an empty slot 5 the display keeps its previous function.
            if (m_activeFunction != null)
            {
                if (m_activeFunction[5] != null)
                {
                    object actualFunction;
                    actualFunction = m_activeFunction[5];
                    if (actualFunction is IParameterArray)
                    {
                        m_displayActiveFunction.Function = (actualFunction as IParameterArray)[0];
                    }
                    else
                    {
                        m_displayActiveFunction.Function = (IParameter)(actualFunction);
                    }
                }
            }
        }
        private void Hd(string[] m)
        {
            // After HD, an OA or ? in modes 8566 and 8568 answers with a single carriage-return
            // byte instead of calling a query handler.
            SetActiveFunction(null);
            UpdateDisplayActiveFunction();
        }
        private void Oa(string[] m)
        {
            int currentEmuMode = int.Parse(((GpsaParameters["LegacyEmuMode"] as Keysight.SA.Data.IEnumParameter).Value).ToString().Substring(2, 4));
            // 8566 and 8568 send one 0x0d byte when nothing is active, or else run the active
            // entry's query handler with OA's own arguments; 8567 and unlisted modes do nothing.
            switch (currentEmuMode)
            {
                case 8567:
                    //NO OP
                    break;
                case 8566:
                case 8568:
                    if (m_activeFunction == null)
                    {
                        byte[] nlBA = new byte[] { 0x0d };
                        ToTransport(nlBA);
                    }
                    else
                    {
                        CallActive(2, m);
                    }
                    break;
                case 8560:
                case 8561:
                case 8562:
                case 8563:
                case 8564:
                case 8565:
                    // some of the 8560 - 8565 support OA response... basically this is not
                    // required but does not break anything else...
                   m_legacyErrorBuffer.ErrorDetected(112, false);
                    break;
                default:
                    break;

            }


        }
        public void RefreshLanguage(object sender, EventArgs e)
        {
            // Also runs from ConfigureDataObjects with null arguments. It rebuilds the status byte
            // and error buffer, clears the active function and, on a GPIB hook, turns 8566-style
            // delimiter parsing on only for 8566 and 8568.
            m_changeActiveFunction = true;
            IEnumParameter language = GpsaParameters["LegacyEmuMode"] as IEnumParameter;
            ThisInstrument.Instrument = language.ToString();
            LegacyEmulationMode prevEmuMode = (LegacyEmulationMode)language.PreviousValue;
            LegacyEmulationMode emuMode = (LegacyEmulationMode)language.Value;

            // The amplitude-correction state is saved and switched off when moving from below 8566
            // to 8566 or above, and restored when moving back; changes to or from NONE, or within
            // one side, leave it alone. E.g. 8563 to 8568 stores element 0's value in the
            // application and sets it false.
            if ((prevEmuMode != LegacyEmulationMode.NONE) &&
                (emuMode != LegacyEmulationMode.NONE))
            {
                IBooleanParameterArray ampCorState = GpsaParameters.SafeGet<IBooleanParameterArray>("AmpcorState");
                int prevEmuModeInt = int.Parse((prevEmuMode.ToString().Substring(2, 4)));
                int emuModeInt = int.Parse((emuMode.ToString().Substring(2, 4)));
                if ((prevEmuModeInt < 8566) &&
                    (emuModeInt >= 8566))
                {
                    m_thisApp._856xAmpCorState = ampCorState[0].Value;
                    ampCorState[0].Value = false;
                }
                else if ((prevEmuModeInt >= 8566) &&
                         (emuModeInt < 8566))
                {
                    ampCorState[0].Value = m_thisApp._856xAmpCorState;
                }
            }

            m_router.changeMarkerControls();
            m_router.changeLimitControls();

            ThisInstrument.SetupInstrument(GpsaParameters);
            ThisInstrument.SetupSweepTimeRules(GpsaParameters);
            // New objects replace the old status byte and error buffer on every language change,
            // so their earlier bits and errors are dropped; the new error buffer is tied to the
            // new status byte.
            CurrentLegacyStatusByte = new Agilent856xStatusByte(StreamHook);
            m_legacyErrorBuffer = new LegacyErrorBuffer(CurrentLegacyStatusByte);
            m_legacyErrorBuffer.ClearErrors();
            m_activeFunction = null;

            if (StreamHook is GPIBStreamHook)
            {
                GPIBStreamHook gpibStreamHook = (GPIBStreamHook)StreamHook;
                // The hold-off is released and the received-byte state set to Normal before
                // Parse8566 is chosen for the new mode.
                ReleaseHoldOff();
                gpibStreamHook.ByteReceivedState = Legacy8566ByteReceivedState.Normal;
                int currentEmuMode = int.Parse(((GpsaParameters["LegacyEmuMode"] as Keysight.SA.Data.IEnumParameter).Value).ToString().Substring(2, 4));
                if (currentEmuMode == 8566 || currentEmuMode == 8568)
                {
                    gpibStreamHook.Parse8566 = true;
                }
                else
                {
                    gpibStreamHook.Parse8566 = false;
                }
            }

            // AsyncPresetInstrument returns at once while m_active is false, as it is during
            // construction.
            if (m_presetOnLanguageChange)
            {
                AsyncPresetInstrument();
            }
            RLBCApplication rlbcApp;
            rlbcApp = m_application.CurrentApplication as RLBCApplication;
            // Only when the current application is an RLBCApplication; otherwise the AC/DC and
            // analog-output adjustments are skipped.
            if (rlbcApp != null)
            {
                rlbcApp.AdjustACDC();
                rlbcApp.AdjustAnalogOut();
            }
        }
        private void RefreshVbwrbw(object sender, EventArgs e)
        {
            ThisInstrument.SetupRbwVbw(GpsaParameters);
        }
        private void RefreshRbwAutoMan(object sender, EventArgs e)
        {
            ThisInstrument.SetupRbwVbw(GpsaParameters);
        }
        private void RefreshAttenOffset(object sender, EventArgs e)
        {
            IEnumParameter aoeParm = GpsaParameters["LeagcyAttOffsetEnabled"] as IEnumParameter;
            IRelativeAmplitudeParameter aoParm = GpsaParameters["LegacyAttOffset"] as IRelativeAmplitudeParameter;

            // ON sets the offset to 10 and any other value to 0; the same number is then stored as
            // the parameter's DefaultValue.
            if ((LegacyAttenuationOffset)aoeParm.Value == LegacyAttenuationOffset.ON)
            {
                aoParm.Value = 10;
            }
            else
            {
                aoParm.Value = 0;
            }
            aoParm.DefaultValue = aoParm.Value;
        }
        private void RefreshSweepTypeRules(object sender, EventArgs e)
        {
            ThisInstrument.SetupSweepTimeRules(GpsaParameters);
        }
        public void EnableEOS(bool bSet)
        {
            // Writes the RLCEnableEOS parameter that SweepComplete reads to decide whether to
            // report the end of a sweep in the status byte.
            IBooleanParameter enableEOS = GpsaParameters["RLCEnableEOS"] as IBooleanParameter;
            enableEOS.Value = bSet;
        }
        public bool EnableEOSState()
        {
            IBooleanParameter enableEOS = GpsaParameters["RLCEnableEOS"] as IBooleanParameter;
            return enableEOS.Value;
        }
        private void SweepComplete(object sender, EventArgs e)
        {
            // Called by the engine's Completed event when subscribed and by TakeBlockingSweep; the
            // end-of-sweep bit is reported only when a status byte exists and EOS is enabled, with
            // the 8566 flag passed on, while m_commandComplete is set in every case.
            if (CurrentLegacyStatusByte != null)
            {
                int currentEmuMode = int.Parse(((GpsaParameters["LegacyEmuMode"] as Keysight.SA.Data.IEnumParameter).Value).ToString().Substring(2, 4));
                if (EnableEOSState() == true)
                {
                    CurrentLegacyStatusByte.EndSweep((currentEmuMode == 8566));
                }
            }

            m_commandComplete.Set();
        }

        private void OnDeviceClearInitiated(DateTime timeStamp)
        {
            m_deviceClearCount++;
            if (m_deviceClearCount == 1)
            {
                // ignore the first one -- its due to the GPIB.dll loading
                return;
            }
            if (m_deviceClearCount == long.MaxValue)
            {
                m_deviceClearCount = 2;
            }

            // Only one device clear is handled at a time; an Initiated notification that arrives
            // before Completing returns here without queueing another preset.
            lock (m_deviceClearStateLock)
            {
                if (m_deviceClearInProgress)
                {
                    return;
                }
                m_deviceClearInProgress = true;
            }

            StateChange("Device Clear " + m_deviceClearCount.ToString() + " Initiated", DateTime.Now);
            // The preset runs on a pool thread, so this notification returns at once;
            // OnDeviceClearCompleting later waits for it through m_deviceClearWait.
            ThreadPool.QueueUserWorkItem(DoPresetInstrument);
        }
        private void DoPresetInstrument(object o)
        {

            // Resets the status byte and the errors, presets only when
            // ThisInstrument.PresetOnDeviceClear is set (PresetInstrument itself does nothing
            // while m_active is false), then sets m_deviceClearWait under the lock.
            CurrentLegacyStatusByte.DeviceClear();
            m_legacyErrorBuffer.ClearErrors();
            if (ThisInstrument.PresetOnDeviceClear)
            {
                PresetInstrument(this);
            }
            lock (m_deviceClearStateLock)
            {
                m_deviceClearWait.Set();
            }
        } 

        private void OnDeviceClearCompleting(DateTime timeStamp)
        {
            // A Completing notification with no device clear in progress, such as the one after
            // the ignored first Initiated, returns here.
            lock (m_deviceClearStateLock)
            {
                if (!m_deviceClearInProgress)
                {
                    return;
                }
            }

            StateChange("Device Clear " + m_deviceClearCount.ToString() + " Completing", DateTime.Now);

            // Blocks the notifying thread until DoPresetInstrument finishes. Afterwards 8566 and
            // 8568 restore the default active function and reset with true, while other modes zero
            // the mask and reset with false.
            m_deviceClearWait.WaitOne();
            lock (m_deviceClearStateLock)
            {
                m_deviceClearInProgress = false;
            }

            int currentEmuMode = int.Parse(((GpsaParameters["LegacyEmuMode"] as Keysight.SA.Data.IEnumParameter).Value).ToString().Substring(2, 4));
            if (currentEmuMode == 8566 || currentEmuMode == 8568)
            {
                SetDefaultActiveFunction();
                StatusByte.ResetAll(true);
            }
            else
            {
                StatusByte.StatusByteMask = 0;
                StatusByte.ResetAll(false);
            }
        } 

        private void HardwareErrorDetected(object sender, EventArgs e)
        {
            // Reports the hook's last error as a command error at location 0, using its message as
            // the input text; a null LastError is ignored.
            Exception ex = StreamHook.LastError;
            if (ex != null)
            {
                CommandError(ex.Message, 0, DateTime.Now);
            }
        }
        //this will pull xSA errors and set the proper Legacy Error Buffer bit
        public void CheckBaseInstrumentErrors(IMessageService ims, bool withMask = false)
        {
            object[] items;
            // Each call re-polls the status items: earlier error bits are cleared through
            // xSAErrorClear, then every item of Fail severity records its Id; when the poll
            // returns null the earlier bits stay. Every item must be a MessageOrStatusItem.
            ims.GetStatusLineItems(out items);
            if (items != null)
            {
                //clear out any bits that may be set from last poll
                m_legacyErrorBuffer.xSAErrorClear();
                for (int i = 0; i < items.Length; i++)
                {
                    MessageOrStatusItem item;
                    item = (MessageOrStatusItem)items[i];
                    if (item.Severity == Agilent.SA.Types.StatusEntryType.Fail)
                    {
                        //then there is an error this occured
                        if (m_legacyErrorBuffer != null)
                        {
                            m_legacyErrorBuffer.xSAErrorDetected(item.Id, withMask);
                        }
                    }
                }
            }
        }

        private void pushStatusByte(DateTime timeStamp)
        {
            // Answers a status-byte request by sending ReadStatusByte's string form directly to
            // the transport, bypassing ResponseBuffer.
            StreamHook.ToTransport(CurrentLegacyStatusByte.ReadStatusByte.ToString());
        }
        private void gpibGet(DateTime timeStamp)
        {
            // A GPIB group execute trigger is logged and starts a new sweep through TakeSweep.
            StateChange("GPIB GET Detected", DateTime.Now);
            TakeSweep();
        }
        public void ReleaseHoldOff()
        {
            StreamHook.ReleaseBus();
        }
        //we should never call this directly but from another thread to avoid application lockup!!
        public void AsyncPresetInstrument()
        {
            if (!m_active)
            {
                return;
            }
            // Reset before queueing, so WaitCommandComplete blocks until the finally of
            // PresetInstrument sets the event again.
            m_commandComplete.Reset();
            WaitCallback callbackToPresetInstrument = new WaitCallback(PresetInstrument);
            System.Threading.ThreadPool.QueueUserWorkItem(callbackToPresetInstrument);
        }
        /*
         * Preset the instrument per the current emulation root
         */
        public void PresetInstrument(object sync)
        {
            // While inactive it returns without touching m_commandComplete; otherwise it runs an
            // application preset through the state manager and sets m_commandComplete even if
            // Preset throws.
            if (!m_active)
            {
                return;
            }
            try
            {
                StateChange("Presetting Instrument", DateTime.Now);
                IStateManager svs = InstrumentServiceProvider.GetService<IStateManager>();
                if (svs != null)
                {
                    svs.Preset(PresetType.AppPreset);
                }
            }
            finally
            {
                m_commandComplete.Set();
            }
        }

        /// <summary>
        /// This method will do a Preset suitable for external hardware that doesn't use
        /// any state file.  It can set initial hardware states not set otherwise.
        /// </summary>
        public void PresetHardware()
        {
            StateChange("Presetting Hardware", DateTime.Now);
            // Reapplies the RBW/VBW setup and saves the last state before presetting the status
            // byte and error buffer, each only when it exists.
            RefreshVbwrbw(this, EventArgs.Empty);
            _stateMgr.SaveLastState();
            if (CurrentLegacyStatusByte != null)
            {
                CurrentLegacyStatusByte.Preset();
            }
            if (m_legacyErrorBuffer != null)
            {
                m_legacyErrorBuffer.Preset();
            }
        }
        /// <summary>
        /// Only changes m_active; it gates the preset methods and is not consulted by parse.
        /// </summary>
        public bool ProcessMessages
        {
            get
            {
                return m_active;
            }
            set
            {
                m_active = value;
            }
        }
        /// <summary>
        /// RefreshLanguage checks this value before queueing a preset on a language change.
        /// </summary>
        public bool PresentOnLanguageChange
        {
            get { return m_presetOnLanguageChange; }
            set { m_presetOnLanguageChange = value; }
        }
        public void ConfigureDataObjects()
        {
            //setup some initial values
            bool oldActive = m_active;
            // m_active is forced false while the handlers run, so the language handler queues no
            // preset, and is restored afterwards; the language handler runs last, after the
            // RBW/VBW, attenuation-offset and sweep-time handlers.
            m_active = false;

            m_limitVbwrbwChanged(null, null);
            m_attenOffsetChanged(null, null);
            m_rbwAutoManChanged(null, null);
            m_sweepTypeRulesChanged(null, null);
            m_languageChanged(null, null);

            m_active = oldActive;
        }
        public void TakeSweep()
        {
            // Resets m_commandComplete, then aborts any sweep in progress and starts a new one;
            // SweepComplete sets the event again when the engine reports completion.
            m_commandComplete.Reset();
            m_gpsaMeasurement.Abort();
            m_gpsaMeasurement.InitiateMeasurement();
        }
        public void TakeBlockingSweep()
        {
            // Waits for the measurement and then calls SweepComplete itself, so the end-of-sweep
            // handling and the event set happen on this thread.
            TakeSweep();
            m_gpsaMeasurement.WaitMeasureDone();
            SweepComplete(this, EventArgs.Empty);
        }
        public void RestartSweep()
        {
            // Like TakeSweep, but the measurement aborts and restarts in one call.
            m_commandComplete.Reset();
            m_gpsaMeasurement.AbortAndRestart();
        }
        public void WaitCommandComplete()
        {
            // Returns at once while the event is set; after TakeSweep, RestartSweep or
            // AsyncPresetInstrument it blocks until the matching completion sets it.
            m_commandComplete.WaitOne();
        }
        public void SetSingleMode()
        {
            m_gpsaMeasurement.ContinuousMode.Value = false;
        }
        public void SetContMode()
        {
            m_gpsaMeasurement.ContinuousMode.Value = true;
        }
        public bool GetContMode()
        {
            return m_gpsaMeasurement.ContinuousMode.Value;
        }

        public void InstrumentSelect(string[] m)
        {
            // Selects an application by the name text in m[1]; LoadApp applies the input checks.
            LoadApp(m);
            return;
        }

        public void InstrumentSelectQ(string[] m)
        {
            // Replies through ToTransport(string), so in buffered mode the name is sent at the end
            // of the message.
            ToTransport(m_application.CurrentApplicationInfo.ScpiName);
            return;
        }
        public void InstrumentNSelect(string[] m)
        {
            LoadNApp(m);
        }

        public void InstrumentNSelectQ(string[] m)
        {
            ToTransport(m_application.CurrentApplicationInfo.ApplicationID.ToString());
        }
        /*
         * loads app from databind string parameters
         */
        public void LoadApp(object m)
        {
            // Returns without loading when m is null, has fewer than two elements, m[1] is shorter
            // than two characters, or the container maps it to no name; m must be a string array,
            // since the cast throws otherwise.
            string[] updateData = (string[])m;
            if (updateData == null)
            {
                return;
            }
            if (updateData.Length < 2)
            {
                return;
            }
            if (updateData[1].Length < 2)
            {
                return;
            }
            string appNameStr = m_application.GetApplicationName(updateData[1]);
            if (appNameStr == null)
            {
                return;
            }
            if (appNameStr.Length < 1)
            {
                return;
            }

            m_application.LoadApplication(appNameStr);
        }

        /*
         * loads app from databind string parameters
         */
        public void LoadNApp(object m)
        {
            // Same length checks as LoadApp, so a one-character ID such as '5' returns before
            // parsing. A non-numeric ID falls back to 1, e.g. 'AB' loads the application whose
            // ApplicationID is 1; the first catalog entry with the ID is loaded, and no match
            // loads nothing.
            string[] updateData = (string[])m;
            if (updateData == null)
            {
                return;
            }
            if (updateData.Length < 2)
            {
                return;
            }
            if (updateData[1].Length < 2)
            {
                return;
            }
            int id = 0;
            try
            {
                string s1 = updateData[1];
                id = int.Parse(s1);
            }
            catch
            {
                id = 1;
            }
            foreach (DictionaryEntry e in m_application.Catalog)
            {
                int m1 = ((ApplicationInfo)e.Value).ApplicationID;
                if (m1 == id)
                {
                    m_application.LoadApplication(((ApplicationInfo)e.Value).Name);
                    break;
                }
            }
        }
    }
}
