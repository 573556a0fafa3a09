/*
 * Runs a swept spectrum measurement behind a command translator fed from a GPIB or network stream
 * hook, and emulates older analyzer models. The constructor makes a command log folder and loads
 * amplitude corrections from a text file into public fields; ResetAmpCor clears those fields and
 * passes saving to the translator's router. Initialize records the base frequency, limit and gate
 * defaults so that translator setup and teardown can switch between legacy and base values.
 * DoStart saves and blanks the measurement's amplitude corrections and auto-align type and DoStop
 * puts them back, with _inPreset and _ampcorInOtherModeSaved keeping the pair balanced. License,
 * emulation mode and GPIB compatibility events keep model choices, the legacy model and path
 * control coupling in step.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Xsa.InstConfiguration;
using System.Collections;
using System.Reflection;
using System.Threading;
using Agilent.SA.UI;

using Agilent.SA.Types;

using Agilent.SA.Application;           //for StateFactoryManager 
using Agilent.SA.CalServerInterfaces;
using Agilent.SA.InstInterfaces;
using Agilent.SA.FPGA;
using Agilent.SA.GPSATypes;

using Agilent.SA.GPSA;
using Agilent.SA.Dsp;
using Keysight.Ccl.Api;
using Keysight.Ccl.Api.UI;
using Keysight.Ccl.Api.UI.Scpi;
using Agilent.SA.LicenseHandlerInterfaces;
using Agilent.SA.LogicalLicenseInterfaces;
using Agilent.SA.Utils;

using Keysight.SA.Data;
using Keysight.SA.Data.Persistence;
using Agilent.SA.Measurements;
using Agilent.SA.ScpiServer;
using Agilent.SA.SystemInternal;
using Agilent.SA.ApplicationServices.UI;
using Agilent.SA.Diagnostics;

namespace Agilent.SA.Rlbc
{
    /// <summary>
    /// The RLC App
    /// </summary>
    public class RLBCApplication : GPSAApplication
    {

        /// <summary>
        /// SCPI server used to reach the GPIB hook, check GPIB availability and switch devices into
        /// legacy GPIB mode; cleared to null in Dispose.
        /// </summary>
        private IScpiServer m_scpiServer;
        /// <summary>
        /// Message service whose message line and status line events both feed
        /// SystemErrorQueueChanged; the handlers are removed again in Dispose.
        /// </summary>
        private IMessageService m_messageService;
        /// <summary>
        /// Legacy command translator, created once by the first successful DoLegacyGPIBInitialize
        /// and then kept; it stays null until then, so every user checks it first.
        /// </summary>
        private Parser m_translator;
        /// <summary>
        /// Stream hook that carries legacy commands, a network hook or a GPIB hook depending on
        /// IsNetPort; it also receives the no-terminator setting.
        /// </summary>
        private IStreamHook m_iHook;

        /// <summary>
        /// Data dictionary of the swept measurement, taken in Initialize; most lookups in the
        /// mode-switching and amplitude correction code go through it.
        /// </summary>
        private IDataDictionary m_gpsaParms;
        /// <summary>
        /// Measurement engine taken in Initialize and passed to the translator when it is built.
        /// </summary>
        private GpsaEngine m_gpsaEngine;

        /// <summary>
        /// Cached parameter references, refreshed by GetPrametersFromDataDictionary before each use
        /// so they always point at the current dictionary entries.
        /// </summary>
        IDoubleParameter m_freq;
        IDoubleParameter m_freqUI;
        IDoubleParameter m_startFreq;
        IDoubleParameter m_startFreqUI;
        IDoubleParameter m_stopFreq;
        IDoubleParameter m_stopFreqUI;
        IEnumParameter m_coupleP;
        IEnumParameter m_couplePar;

        /// <summary>
        /// Gate timing parameters whose defaults are swapped between base and legacy values along
        /// with the frequencies.
        /// </summary>
        ITimeParameter m_gateDelay;
        ITimeParameter m_gateLength;

        /// <summary>
        /// True only when both RF input coupling flags in the platform database are set; computed
        /// once in Initialize.
        /// </summary>
        private bool m_inputCouplingAllowed = true;
        public bool InputCouplingAllowed
        {
            get { return m_inputCouplingAllowed; }
            set { m_inputCouplingAllowed = value; }
        }

        /// <summary>
        /// The legacy command translator
        /// </summary>
        public Parser Translator
        {
            get { return m_translator; }
        }

        /// <summary>
        /// Shared by LegacyGPIBInitialize and LegacyGPIBUninitialize so that setup and teardown of
        /// the translator and hook never overlap across threads.
        /// </summary>
        private object _gpibInitLock = new object();

        //move legacy amp corr to app since it is reusable
        public List<Tuple<string, string> > _ampCorList = new List<Tuple<string, string>>();
        /// <summary>
        /// Amplitude correction text as entered, loaded from the second line of the correction file
        /// or reset to the default pair.
        /// </summary>
        public string _sAmpCorInput = "0,0.00";
        /// <summary>
        /// Converted form of _sAmpCorInput produced by Router.ConvertAmpCorInput2Data; falls back
        /// to "0,0" when conversion returns null or loading fails.
        /// </summary>
        public string _sAmpCor = "0,0.00";
        /// <summary>
        /// Amplitude correction on/off states saved by DoStart and restored by DoStop; it must hold
        /// AmpcorDefaultNumber entries whenever DoStop restores, and is cleared afterwards.
        /// </summary>
        public List<bool> _ampCorStates = new List<bool>();
        /// <summary>
        /// Auto-align type in force before DoStart changed it, put back by DoStop.
        /// </summary>
        private AutoAlignType _autoAlign = AutoAlignType.On;
        /// <summary>
        /// True for the duration of Preset, which makes DoStart and DoStop skip the amplitude
        /// correction save and restore.
        /// </summary>
        public bool _inPreset = false;
        /// <summary>
        /// True between a DoStart that saved the amplitude corrections and the DoStop that restores
        /// them, so a second DoStart does not overwrite the saved copies.
        /// </summary>
        public bool _ampcorInOtherModeSaved = false;

        /// <summary>
        /// Saved copies of the measurement's first three AmpcorX and AmpcorY lists, held while the
        /// mode runs with its own corrections.
        /// </summary>
        public ListValue _ampCorX = null;
        public ListValue _ampCorY = null;
        public ListValue _ampCorX1 = null;
        public ListValue _ampCorY1 = null;
        public ListValue _ampCorX2 = null;
        public ListValue _ampCorY2 = null;
        /// <summary>
        /// When the emulation model number is below 8566, DoStart applies this value to the first
        /// amplitude correction state; ResetAmpCor sets it back to false.
        /// </summary>
        public bool _856xAmpCorState = false;

        /// <summary>
        /// Application constructor
        /// </summary>
        public RLBCApplication()
            : base()
        {
            // Only the swept measurement type is offered by this application.
            m_measList = new Type[] { typeof(GPSAMeasurement) };
            ApplicationName = "RLC";
            HelpContext = 3585;

            m_scpiServer = InstrumentServiceProvider.GetService<IScpiServer>();
            m_messageService = InstrumentServiceProvider.GetService<IMessageService>();
            m_messageService.MessageLineChanged += SystemErrorQueueChanged;
            m_messageService.StatusLineChanged += SystemErrorQueueChanged;

            // Command log and correction file live in an RLC\data folder under the personal
            // folder, created here if absent.
            String command_log_directory = SaveRecallHelper.GetPersonalFolder();
            command_log_directory = System.IO.Path.Combine(command_log_directory, "RLC\\data");
            if (!Directory.Exists(command_log_directory))
            {
                Directory.CreateDirectory(command_log_directory);
            }

            // The text log class writes its command log and temporary log to fixed files in that
            // folder.
            TextFileLog.filePath = System.IO.Path.Combine(command_log_directory, "CommandLog.txt");
            TextFileLog.tempFilePath = System.IO.Path.Combine(command_log_directory, "tmpCommandLog.txt");

            // Correction file: the first line is read but not parsed, the second holds the global
            // correction input, and each later pair of lines is a measurement number followed by
            // its user data.
            string filename = System.IO.Path.Combine(command_log_directory, "AmpCor6x.txt");
            //load ampcor from file
            _ampCorList.Clear();
            _sAmpCor = "0,0.00";
            _sAmpCorInput = "0,0.00";
            // A missing or unreadable file throws from the reader and lands in the catch below,
            // which resets everything to "0,0".
            try
            {
                const int MeasNumberRow = 0;    //meas number row
                const int UserDataRow = 1;      //user data row
                StreamReader sr = new StreamReader(filename);
                string line = null;
                // Line counter whose parity decides the role of each line: even for a measurement
                // number, odd for user data.
                int c = 0;
                string sMeasNumber = "";
                string sUserData = "";
                while ((line = sr.ReadLine()) != null)
                {
                    line = line.Trim();
                    // For example, with the lines "x", "100,1.5", "3", "50,2": "x" is stored but
                    // not parsed, "100,1.5" becomes the global correction, and ("3", "50,2") is
                    // added to _ampCorList.
                    if (c % 2 == MeasNumberRow)
                    {
                        sMeasNumber = line;
                        // Row 0 is never parsed. On a later number row that is not a number, an
                        // extra c++ moves the line onto the odd (user data) slot, so the same line
                        // is also handled by the user data branch below.
                        if (c != 0)
                        {
                            int iNumber = 0;
                            if (!int.TryParse(sMeasNumber, out iNumber))
                            {
                                c++; //we should never get in here if data file is correct
                            }
                        }
                    }

                    if (c % 2 == UserDataRow)
                    {
                        sUserData = line;
                        // Only the second line sets the global correction; every later data line
                        // is paired with the number read just before it.
                        if (c == UserDataRow)
                        {
                            // A null result means the input could not be converted, and the global
                            // correction falls back to "0,0" rather than keeping the text.
                            string convert = Router.ConvertAmpCorInput2Data(sUserData);
                            if (convert == null)
                            {
                                _sAmpCorInput = "0,0";
                                _sAmpCor = "0,0";
                            }
                            else
                            {
                                _sAmpCorInput = sUserData;
                                _sAmpCor = convert;
                            }
                        }
                        else
                        {
                            // The number string is stored as read, so duplicates produce duplicate
                            // entries in the list.
                            _ampCorList.Add(new Tuple<string, string>(sMeasNumber, sUserData));
                        }
                    }

                    // Incremented for every line, so an extra increment in the number branch
                    // shifts all later lines by one role.
                    c++;
                }

                try
                {
                    // Closing errors are ignored because the data has already been read into the
                    // fields.
                    sr.Close();
                    sr.Dispose();
                }
                catch (Exception) { }
            }
            catch (Exception)
            {
                // Any failure during loading discards a partly filled list so no half-read
                // corrections remain.
                _ampCorList.Clear();
                _sAmpCor = "0,0";
                _sAmpCorInput = "0,0";
            }
        }

        /// <summary>
        /// clear output buffer
        /// </summary>
        public void ClearOutputBuffer()
        {
            // Walks every registered SCPI stream and acts only on IEEE 488 streams.
            foreach (KeyValuePair<String, ScpiStream> kvp in Agilent.SA.ScpiServer.ScpiServer.ScpiStreamList)
            {
                ScpiStream str = kvp.Value;
                if (str is Keysight.Ccl.Api.UI.Scpi.IO.Ieee488Stream)
                {
                    Type type = str.GetType();
                    // Looks through the stream's non-public instance methods by reflection.
                    MethodInfo[] ms = type.GetMethods(BindingFlags.Instance | BindingFlags.NonPublic);
                    foreach (MethodInfo m in ms)
                    {
                        // Every method whose trimmed, upper-cased name is "A" is invoked with the
                        // integer 1; failures of each call are swallowed so the loop continues
                        // with the remaining methods and streams.
                        if (m.Name.Trim().ToUpper() == "A")
                        {
                            try
                            {
                                m.Invoke(str, new object[] { 1 });
                            }
                            catch (Exception) { }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Dispose managed resources.
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            // Managed cleanup only runs when disposing; the three references below are nulled in
            // both cases.
            if (disposing)
            {
                if (m_messageService != null)
                {
                    m_messageService.MessageLineChanged -= SystemErrorQueueChanged;
                    m_messageService.StatusLineChanged -= SystemErrorQueueChanged;
                }

                // The GPIB hook is disabled only when the server reports GPIB as available.
                if (m_scpiServer != null && m_scpiServer.GpibHook != null && m_scpiServer.GpibServerAvailable)
                {
                    m_scpiServer.GpibHook.Disable();
                }

                // The translator's transport is disconnected before the translator itself is
                // disposed.
                if (m_translator != null)
                {
                    m_translator.DisconnectTransport();
                    m_translator.Dispose();
                }

                if (DataDictionary != null)
                {
                    // Removes the handler that InternalConnectEvents attached; removing a handler
                    // that is not attached has no effect.
                    IEnumParameter emulationModeSpecial = DataDictionary["LegacyEmuMode"] as IEnumParameter;
                    if (emulationModeSpecial != null)
                    {
                        emulationModeSpecial.ValueChanged -= new EventHandler(emulationModelSpecial_ValueChanged);
                    }
                }

                // Ends the license subscription made in InitializeEvents under the same "RLC" key.
                ILogicalLicenseHandler lh = LicenseHandlerHelper.GetLicenseHandler();
                if (lh != null)
                {
                    lh.UnSubscribe("RLC", LicenseChanged);
                }
            }

            m_messageService = null;
            m_scpiServer = null;
            m_translator = null;

            // Base disposal runs last, after this class has dropped its own services.
            base.Dispose(disposing);
        }

        /// <summary>
        /// Supports RLBC extensions 
        /// </summary>
        public override bool SupportsLegacyGPIB
        {
            get
            {
                // Tells the base application that this mode offers legacy GPIB command handling,
                // which leads to LegacyGPIBInitialize and LegacyGPIBUninitialize being used.
                return true;
            }
        }

        protected override bool SupportsNfe()
        {
            // Reports that this application does not support the NFE feature of the base class.
            return false;
        }

        /// <summary>
        /// Initialize the application.
        /// </summary>
        /// <param name="appInfo"></param>
        /// <param name="measName"></param>
        public override void Initialize(IApplicationInfo appInfo, string measName)
        {
            // The base initialization must run first because it creates the swept measurement
            // whose dictionary and engine are read below.
            base.Initialize(appInfo, measName);
            m_GPSAMeasurement.DisplayName = "RLC|Swept SA";

            // The measurement's dictionary and engine are cached here; DoStart, DoStop, the
            // frequency handler and translator creation all rely on them being set.
            m_gpsaParms = m_GPSAMeasurement.DataDictionary;
            m_gpsaEngine = m_GPSAMeasurement.Engine;

            //on initialization
            bool psss = (bool)m_db["RFInputDCCoupling"];
            // Both coupling flags come from the platform database; coupling is allowed only when
            // both are true.
            bool pass = (bool)m_db["RFInputACCoupling"];

            InputCouplingAllowed = psss & pass;
            // Records the base defaults and limits now, before any RLC settings are applied, so
            // they can be restored when leaving legacy mode.
            SaveBaseDefaultValues();

            IBooleanParameter noTerminator = DataDictionary.SafeGet<IBooleanParameter>("NoTerminatorCommandsState");
            // Pushes later changes of the no-terminator setting to the stream hook.
            noTerminator.ValueChanged += NoTermCmdsState_ValueChanged;

            IFrequencyParameter startFreqUI = m_gpsaParms.SafeGet<IFrequencyParameter>("Start Frequency UI");
            IFrequencyParameter stopFreqUI = m_gpsaParms.SafeGet<IFrequencyParameter>("Stop Frequency UI");

            // Both start and stop share one handler, which rebuilds the third amplitude correction
            // frequency list from the current pair.
            startFreqUI.ValueChanged += new EventHandler(StartStopFreqUI_ValueChanged);
            stopFreqUI.ValueChanged += new EventHandler(StartStopFreqUI_ValueChanged);
        }

        /// <summary>
        /// add extra operation to measurement
        /// </summary>
        /// <param name="xScaleEnabled"></param>
        protected override void AddGpsaMeasurement(bool xScaleEnabled)
        {
            // Base setup creates the measurement first; the table below is attached to it
            // afterwards.
            base.AddGpsaMeasurement(xScaleEnabled);

            //add extra operation to measurement
            m_GPSAMeasurement.RLBCOperHT = new Hashtable();
            // Operations are looked up by string key: "ClearLog" runs an action with no result,
            // "Refresh" returns the log rows as string triples.
            m_GPSAMeasurement.RLBCOperHT.Add("ClearLog", new Action(TextFileLog.ClearLog));
            m_GPSAMeasurement.RLBCOperHT.Add("Refresh", new Func<List<Tuple<string, string, string>>>(TextFileLog.RefreshWpf));
        }

        /// <summary>
        /// Adjust the AC/DC coupling mode
        /// </summary>
        public void AdjustACDC()
        {
            // Reads both coupling flags; only the DC coupling flag takes part in the decision
            // below.
            bool psss = (bool)m_db["RFInputDCCoupling"];
            bool pass = (bool)m_db["RFInputACCoupling"];
            IEnumParameter prstPolicy = DataDictionary.SafeGet<IEnumParameter>("ACPresetState");
            IEnumParameter ip = DataDictionary.SafeGet<IEnumParameter>("Input Coupling");

            // With the PersistApp preset policy the current input coupling is left alone.
            if ((ACDCPresetState)prstPolicy.Value != ACDCPresetState.PersistApp)
            {
                // The Ac policy forces AC coupling and every other non-persistent policy forces
                // DC, and in both cases only when the DC coupling flag is true; the value is
                // written only when it differs, so no change event is raised needlessly.
                if ((ACDCPresetState)prstPolicy.Value == ACDCPresetState.Ac)
                {
                    if (psss)
                    {
                        if ((InputCoupling)ip.Value != InputCoupling.AC)
                        {
                            ip.Value = InputCoupling.AC;
                        }
                    }
                }
                else
                {
                    if (psss)
                    {
                        if ((InputCoupling)ip.Value != InputCoupling.DC)
                        {
                            ip.Value = InputCoupling.DC;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adjust the analog out
        /// </summary>
        public void AdjustAnalogOut()
        {
            //if preset, select specific analog out mode according to emulation mode.
            IEnumParameter apstate = DataDictionary.SafeGet<IEnumParameter>("AnalogOutPresetState");
            // With the PersistApp preset policy the analog out mode is kept as it is.
            if ((AnalogOutPresetState)apstate.Value == AnalogOutPresetState.PersistApp)
            {
                return;
            }
            IEnumParameter anaOut = DataDictionary.SafeGet<IEnumParameter>("Analog Out");
            IEnumParameter emulationModeSpecial = DataDictionary["LegacyEmuMode"] as IEnumParameter;
            LegacyEmulationMode em = (LegacyEmulationMode)emulationModeSpecial.Value;

            // The six listed emulation modes get the legacy default analog out mode; every other
            // mode, including unlisted ones, gets linear.
            switch (em)
            {
                default:
                    anaOut.Value = AnalogOutMode.Linear;
                    break;
                case LegacyEmulationMode.E8590T:
                case LegacyEmulationMode.E8590A:
                case LegacyEmulationMode.E8590B:
                case LegacyEmulationMode.E8590L:
                case LegacyEmulationMode.E8595:
                case LegacyEmulationMode.E8596:
                    anaOut.Value = AnalogOutMode.SALegacyDefault;
                    break;
            }
        }

        private void NoTermCmdsState_ValueChanged(object sender, EventArgs e)
        {
            // Ignores senders that are not boolean parameters.
            IBooleanParameter bp = sender as IBooleanParameter;
            if (bp != null)
            {
                // Before the hook exists the setting is not applied; DoStart calls this handler
                // again so the value reaches the hook once it is created.
                if (m_iHook != null)
                {
                    m_iHook.NoTerminator = bp.Value;
                }
            }
        }
        /// <summary>
        /// Keep the amplitude correction frequency list in sync with the start/stop frequency
        /// </summary>
        private void StartStopFreqUI_ValueChanged(object sender, EventArgs e)
        {
            // Called by both frequency events and, with a null sender, from DoStart, so it reads
            // the parameters from the dictionary rather than from the sender.
            IFrequencyParameter startFreqUI = m_gpsaParms.SafeGet<IFrequencyParameter>("Start Frequency UI");
            IFrequencyParameter stopFreqUI = m_gpsaParms.SafeGet<IFrequencyParameter>("Stop Frequency UI");

            IListParameterArray amptCorrX = m_gpsaParms.SafeGet<IListParameterArray>("AmpcorX");

            // Sets the third frequency list to the two points start and stop; with start 10 MHz
            // and stop 1 GHz it becomes [10e6, 1e9], and DoStart pairs it with two equal CNVLOSS
            // values to give a flat correction across the span.
            amptCorrX[2].Value = new ListValue(new double[] { startFreqUI.Value, stopFreqUI.Value });
        }

        /// <summary>
        /// Do start of the application
        /// 1.refresh licenses
        /// 2.modify ampcor list
        /// 3.set no terminator
        /// </summary>
        protected override void DoStart()
        {
            // Base start runs before the license refresh and the amplitude correction swap.
            base.DoStart();

            // Refreshes which emulation modes are enabled under the current license each time the
            // mode starts.
            LicenseChanged(null, null);

            // Skipped during preset and when a save is already held, so the values saved by an
            // earlier DoStart are never overwritten before DoStop restores them.
            if (!_inPreset && !_ampcorInOtherModeSaved)
            {
                IBooleanParameterArray ampCorStates = m_gpsaParms.SafeGet<IBooleanParameterArray>("AmpcorState");
                // Appends each of the first AmpcorDefaultNumber states to the saved list and turns
                // it off, so the swept measurement's own corrections do not act while this mode
                // runs.
                for (int i = 0; i < AmpcorPhysicsUtil.AmpcorDefaultNumber; i++)
                {
                    _ampCorStates.Add(ampCorStates[i].Value);       //save state
                    ampCorStates[i].Value = false;                  //turn off for cur meas
                }

                IEnumParameter emulationMode = m_gpsaParms.SafeGet<IEnumParameter>("LegacyEmuMode");
                LegacyEmulationMode em = (LegacyEmulationMode)emulationMode.Value;
                // In any mode other than plain SA, the four characters after the first two of the
                // mode name are parsed as the model number.
                if (em != LegacyEmulationMode.SA)
                {
                    int emuModelNum = int.Parse(em.ToString().Substring(2, 4));
                    // Models numbered below 8566 take the first correction state from
                    // _856xAmpCorState instead of leaving it off.
                    if (emuModelNum < 8566)
                    {
                        ampCorStates[0].Value = _856xAmpCorState;
                    }
                }

                // CNVLOSS becomes the constant value of the third correction curve set below.
                double cnvloss = m_gpsaParms.SafeGet<Keysight.SA.Data.IRelativeAmplitudeParameter>("CNVLOSS").Value;

                IListParameterArray ampCorX = m_gpsaParms.SafeGet<IListParameterArray>("AmpcorX");
                IListParameterArray ampCorY = m_gpsaParms.SafeGet<IListParameterArray>("AmpcorY");
                // Keeps the measurement's first three X and Y lists so DoStop can put them back
                // unchanged.
                _ampCorX = ampCorX[0].Value;
                _ampCorY = ampCorY[0].Value;
                _ampCorX1 = ampCorX[1].Value;
                _ampCorY1 = ampCorY[1].Value;
                _ampCorX2 = ampCorX[2].Value;
                _ampCorY2 = ampCorY[2].Value;

                // Empties the first two curves and the third frequency list; the third amplitude
                // list gets two equal CNVLOSS points, and the StartStopFreqUI_ValueChanged call at
                // the end of this method fills the matching frequencies.
                ampCorX[0].Value = new ListValue(new double[0]);
                ampCorY[0].Value = new ListValue(new double[0]);
                ampCorX[1].Value = new ListValue(new double[0]);
                ampCorY[1].Value = new ListValue(new double[0]);
                ampCorX[2].Value = new ListValue(new double[0]);
                ampCorY[2].Value = new ListValue(new double[] { cnvloss, cnvloss });

                IBooleanParameter adjIFState = (m_gpsaParms["AdjIFState"] as IBooleanParameter);
                IEnumParameter autoAlignType = m_gpsaParms["Auto Align Type"] as IEnumParameter;
                // Keeps the current auto-align type for DoStop, then sets it to On or Off
                // following the AdjIFState flag.
                _autoAlign = (AutoAlignType)autoAlignType.Value;
                autoAlignType.Value = adjIFState.Value ? AutoAlignType.On : AutoAlignType.Off;

                // Marks the save as held so the next DoStop restores it and the next DoStart skips
                // the save.
                _ampcorInOtherModeSaved = true;
            }

            //set no terminator

            IBooleanParameter noTerminator = DataDictionary.SafeGet<IBooleanParameter>("NoTerminatorCommandsState");
            // Pushes the current no-terminator setting to the hook, which may have been created
            // since the last change event.
            NoTermCmdsState_ValueChanged(noTerminator, EventArgs.Empty);

            // Fills the third correction frequency list from the current start and stop, matching
            // the CNVLOSS points set above.
            StartStopFreqUI_ValueChanged(null, EventArgs.Empty);
        }
        protected override void DoStop()
        {
            // Restores only when DoStart saved and no preset is running; the list order matches
            // the order DoStart appended in.
            if (!_inPreset && _ampcorInOtherModeSaved)
            {
                IBooleanParameterArray ampCorStates = m_gpsaParms.SafeGet<IBooleanParameterArray>("AmpcorState");
                for (int i = 0; i < AmpcorPhysicsUtil.AmpcorDefaultNumber; i++)
                {
                    ampCorStates[i].Value = _ampCorStates[i];        //restore state
                }
                // Cleared so the next DoStart appends a fresh set of AmpcorDefaultNumber states
                // from index 0.
                _ampCorStates.Clear();

                IListParameterArray ampCorX = m_gpsaParms.SafeGet<IListParameterArray>("AmpcorX");
                IListParameterArray ampCorY = m_gpsaParms.SafeGet<IListParameterArray>("AmpcorY");
                // Puts back the list values DoStart kept, undoing the emptied curves and the
                // CNVLOSS curve.
                ampCorX[0].Value = _ampCorX;
                ampCorY[0].Value = _ampCorY;
                ampCorX[1].Value = _ampCorX1;
                ampCorY[1].Value = _ampCorY1;
                ampCorX[2].Value = _ampCorX2;
                ampCorY[2].Value = _ampCorY2;

                IEnumParameter autoAlignType = m_gpsaParms["Auto Align Type"] as IEnumParameter;
                autoAlignType.Value = _autoAlign;

                // Cleared so the next DoStart saves again.
                _ampcorInOtherModeSaved = false;
            }

            // Base stop runs only after the measurement's own settings are back in place.
            base.DoStop();

        }

        protected override void GetPlatformInformation()
        {
            // Base values are filled first; the entries below overwrite or add to them for this
            // application.
            base.GetPlatformInformation();

            Hashtable platformdb = DataDictionary.SafeGet<Hashtable>("PlatformDatabase");

            // Size (in number of points) of the custom Peak Search table for non-Measurement mode. (They only get a single, shared one).
            platformdb["PeakTableSize"] = 20;

            platformdb["GpsaTier"] = 2;       // this is a Tier 2 app.

            // Limits on sweep points, markers and traces for this application.
            platformdb["MaxPoints"] = 1001;
            platformdb["NumMarkers"] = 12; 
            platformdb["NumTraces"] = 6; 

            // Registers the emulation mode parameter in the platform database with E8595 as its
            // starting value.
            IEnumParameter eModeEnumParam = new EnumParameter<LegacyEmulationMode>(true, null);
            eModeEnumParam.Value = LegacyEmulationMode.E8595;        // Default mode
            platformdb["LegacyEmuMode"] = eModeEnumParam;

        }

        /// <summary>
        /// Initialize the mode
        /// 
        /// Needed for cstates usage 
        /// </summary>
        protected override void InitializeModeSetup()
        {
            // Base mode setup must run before this mode's own mode-setup factory is added.
            base.InitializeModeSetup();

            // set up mode-specific mode parameters (e.g. params specific to this particular app)
            // Note that other existing modes will also have this mode parameter registered (with a different factory)
            using (StateFactoryManager sfm = new StateFactoryManager(DataDictionary, _scpiExtender))
            {
                // The factory is added through a state factory manager created for this call and
                // disposed by the using block.
                sfm.Add(new LegacyModeSetupParamFactory(DataDictionary, this), true);
            }

            // Initialize the active function here.
            LegacyActiveFunction lAF = new LegacyActiveFunction();
            // The active function starts with no function and is stored in the dictionary under
            // "LegacyActiveFunction".
            lAF.Function = null;
            DataDictionary.Add("LegacyActiveFunction", lAF);
        }
        /// <summary>
        /// Initialize globals here (app-wide)
        /// </summary>
        protected override void InitializeGlobalParameters()
        {

        }
        /// <summary>
        /// Connect event handlers
        /// </summary>
        protected override void InitializeEvents()
        {
            // The license handler is fetched before base event setup, and the subscription is made
            // after it; Dispose removes it under the same key.
            ILogicalLicenseHandler lh = LicenseHandlerHelper.GetLicenseHandler();
            base.InitializeEvents();
            lh.Subscribe("RLC", LicenseChanged);

            IEnumParameter emulationModeSpecial = CurrentMeasurement.DataDictionary["LegacyEmuMode"] as IEnumParameter;
            // Keeps the legacy model parameter in step with every change of the emulation mode.
            emulationModeSpecial.ValueChanged += new EventHandler(EmulationModeChanged);

            // Register to be notified of changes in GPIB compatibility, as this affects this and
            // other SA applications
            IBooleanParameter generalGpibCompat = CurrentMeasurement.DataDictionary["GPIB 8560 Compatibility"] as IBooleanParameter;
            // The handler is attached only when the measurement has a GPIB compatibility
            // parameter.
            if (generalGpibCompat != null) { generalGpibCompat.ValueChanged += OnGPIBCompatibilityChanged; }

            // Runs both handlers once so license-based enabling and the legacy model match the
            // state before any change event fires.
            LicenseChanged(this, EventArgs.Empty);

            EmulationModeChanged(emulationModeSpecial, EventArgs.Empty);
        }

        /// <summary>
        /// set preset flag to true
        /// </summary>
        /// <param name="ieee"></param>
        public override void Preset(bool ieee)
        {
            // While set, DoStart and DoStop leave the amplitude correction save and restore alone.
            _inPreset = true;

            //save file before preset 
            IStateManager sm = InstrumentServiceProvider.GetService<IStateManager>();
            if (sm != null)
            {
                // Saves the hardware settings to a ".state" file through the state manager before
                // anything is reset; nothing is saved if the service is absent.
                sm.SaveState(Agilent.SA.Serialize.SaveRecallType.Hardware, ".state");
            }

            //note that calls into the HW the data dictionary are also done in base.Preset(),
            //so this is redundant, but this lets the hardware preset before we mess with the dictionary's state
            if (m_translator != null)
            {
                // With a translator present, the hardware is preset and set up from the
                // measurement dictionary before base preset changes the dictionary.
                m_translator.PresetHardware();
                m_translator.ThisInstrument.SetupInstrument(m_gpsaParms);
            }

            // After base preset the Sweep Points parameter is disabled, and the coupling and
            // analog out policies are applied on top of the preset values.
            base.Preset(ieee);
            ((IIntParameter)m_gpsaParms["Sweep Points"]).Enabled = false;

            AdjustACDC();

            // if we are in a Legacy Emulation Mode, select analog out mode to emulation mode
            AdjustAnalogOut();

            // Cleared only after the policies have run, so the whole preset sequence runs with the
            // flag set.
            _inPreset = false;
        }

        /// <summary>
        /// override base to handle special ACDC processing
        /// </summary>
        protected override void RecallPonPersistents()
        {
            // After power-on values are recalled, the coupling and analog out policies are applied
            // again so their preset states win over the recalled values.
            base.RecallPonPersistents();
            AdjustACDC();
            AdjustAnalogOut();
        }
        /// <summary>
        /// Replaces parts of the dependency resolver to override base measurement dependencies
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">event args</param>
        protected override void OnCustomizeDeps(object sender, EventArgs e)
        {
            //dependencies can be overridden if there is no problem
            m_GPSAMeasurement.DependencyResolver.Remove("SweepDepInfo");
            // Each replaced dependency is removed by name before the new one is added, so only one
            // dependency per name stays registered.
            m_GPSAMeasurement.DependencyResolver.Add(new SweepDepInfo(m_GPSAMeasurement.DataDictionary, m_GPSAMeasurement));

            m_GPSAMeasurement.DependencyResolver.Remove("AverageStateDepInfo");
            m_GPSAMeasurement.DependencyResolver.Add(new AverageStateDepInfo(m_GPSAMeasurement.DataDictionary));

            m_GPSAMeasurement.DependencyResolver.Remove("PeakThresholdDepInfo");
            m_GPSAMeasurement.DependencyResolver.Add(new PeakThresholdDepInfo(m_GPSAMeasurement.DataDictionary));

            ((Common.DR.ParameterArrayDepInfo)m_GPSAMeasurement.DependencyResolver.GetDependencyInfo("TraceTypeDepInfo")).DisconnectEvents();
            m_GPSAMeasurement.DependencyResolver.Remove("TraceTypeDepInfo");
            m_GPSAMeasurement.DependencyResolver.Add(new TraceTypeDepInfo(m_GPSAMeasurement.DataDictionary));

            ((Common.DR.ParameterArrayDepInfo)m_GPSAMeasurement.DependencyResolver.GetDependencyInfo("TraceUpdateDepInfo")).DisconnectEvents();
            m_GPSAMeasurement.DependencyResolver.Remove("TraceUpdateDepInfo");
            m_GPSAMeasurement.DependencyResolver.Add(new TraceUpdateDepInfo(m_GPSAMeasurement.DataDictionary));
            
            ((Common.DR.ParameterArrayDepInfo)m_GPSAMeasurement.DependencyResolver.GetDependencyInfo("TraceMathTypeDepInfo")).DisconnectEvents();
            m_GPSAMeasurement.DependencyResolver.Remove("TraceMathTypeDepInfo");
            TraceMathTypeDepInfo dd = new TraceMathTypeDepInfo(m_GPSAMeasurement.DataDictionary);
            m_GPSAMeasurement.DependencyResolver.Add(dd);

            m_GPSAMeasurement.DependencyResolver.Remove("TraceNormalizeDepInfo");
            m_GPSAMeasurement.DependencyResolver.Add(new TraceNormalizeDepInfo(m_GPSAMeasurement.DataDictionary));

            m_GPSAMeasurement.DependencyResolver.Remove("GateLengthDepInfo");
            m_GPSAMeasurement.DependencyResolver.Add(new GateLengthDepInfo(m_GPSAMeasurement.DataDictionary));

            m_GPSAMeasurement.DependencyResolver.Remove("StartDepInfo");
            m_GPSAMeasurement.DependencyResolver.Add(new StartDepInfo(m_GPSAMeasurement.DataDictionary));

            m_GPSAMeasurement.DependencyResolver.Remove("StopDepInfo");
            m_GPSAMeasurement.DependencyResolver.Add(new StopDepInfo(m_GPSAMeasurement.DataDictionary));
            // Frequency offset handling is added next to the replaced start and stop rules without
            // any removal.
            m_GPSAMeasurement.DependencyResolver.Add(new FreqOffsetDepInfo(m_GPSAMeasurement.DataDictionary));

            m_GPSAMeasurement.DependencyResolver.Remove("FreqMaxMinDepInfo");
            m_GPSAMeasurement.DependencyResolver.Add(new FreqMaxMinDepInfo(m_GPSAMeasurement.DataDictionary));

            m_GPSAMeasurement.DependencyResolver.Remove("CFStepDepInfo");
            m_GPSAMeasurement.DependencyResolver.Add(new CFStepDepInfo(m_GPSAMeasurement.DataDictionary));

            ((Common.DR.ParameterArrayDepInfo)m_GPSAMeasurement.DependencyResolver.GetDependencyInfo("DetectorDepInfo")).DisconnectEvents();
            m_GPSAMeasurement.DependencyResolver.Remove("DetectorDepInfo");
            m_GPSAMeasurement.DependencyResolver.Add(new DetectorDepInfo(m_GPSAMeasurement.DataDictionary));

            // Marker, bandwidth, language, sweep time, display line, threshold and trigger rules
            // below are added as new entries; none of them is removed first.
            m_GPSAMeasurement.DependencyResolver.Add(new Agilent856xMarkerModeDepInfo(m_GPSAMeasurement.DataDictionary));
            m_GPSAMeasurement.DependencyResolver.Add(new LegacyMarkerTraceDepInfo(m_GPSAMeasurement.DataDictionary));
            m_GPSAMeasurement.DependencyResolver.Add(new LegacyMarkerPositionDepInfo(m_GPSAMeasurement.DataDictionary));
            m_GPSAMeasurement.DependencyResolver.Add(new LegacyMarkerLimitDepInfo(m_GPSAMeasurement.DataDictionary));

            m_GPSAMeasurement.DependencyResolver.Add(new Agilent856xRBWVBWDepInfo(m_GPSAMeasurement.DataDictionary));
            m_GPSAMeasurement.DependencyResolver.Add(new Agilent8568RBVDepInfo(m_GPSAMeasurement.DataDictionary));

            // The reference-level and center-frequency relative dependencies are removed with no
            // replacement.
            m_GPSAMeasurement.DependencyResolver.Remove("RelToRLDepInfo");
            m_GPSAMeasurement.DependencyResolver.Remove("RelToCFDepInfo");

            m_GPSAMeasurement.DependencyResolver.Remove("SweepTimeDepInfo");
            m_GPSAMeasurement.DependencyResolver.Add(new SweepTimeDepInfo(m_GPSAMeasurement.DataDictionary));

            m_GPSAMeasurement.DependencyResolver.Add(new LegacyLanguageDepInfo(m_GPSAMeasurement.DataDictionary));
            m_GPSAMeasurement.DependencyResolver.Add(new LegacySwpTimeLimitDepInfo(m_GPSAMeasurement.DataDictionary));

            m_GPSAMeasurement.DependencyResolver.Add(new LegacyDisplayLineDepInfo(m_GPSAMeasurement.DataDictionary));
            m_GPSAMeasurement.DependencyResolver.Add(new LegacyThresholdDepInfo(m_GPSAMeasurement.DataDictionary));
            m_GPSAMeasurement.DependencyResolver.Add(new LegacyTriggerOffsetForcedDepInfo(m_GPSAMeasurement.DataDictionary));
            m_GPSAMeasurement.DependencyResolver.Add(new ExternalTriggerDelayOffsetDepInfo(m_GPSAMeasurement.DataDictionary));
            m_GPSAMeasurement.DependencyResolver.Add(new TriggerDelayOffsetStateDepInfo(m_GPSAMeasurement.DataDictionary));

            m_GPSAMeasurement.DependencyResolver.Add(new LegacySpanRbwRatioDepInfo(m_GPSAMeasurement.DataDictionary));
            m_GPSAMeasurement.DependencyResolver.Add(new RlbcLimitFrequencyRulesDepInfo(m_GPSAMeasurement.DataDictionary));

            // Trigger delay dependencies 
            m_GPSAMeasurement.DependencyResolver.Remove("TriggerDelayDepInfo");
            // The trigger delay dependency is swapped for this mode's own version.
            m_GPSAMeasurement.DependencyResolver.Add(new LagacyTriggerDelayDepInfo(m_GPSAMeasurement.DataDictionary));

        }
        /// <summary>
        /// load from pon persistents
        /// </summary>
        public override void LoadPonPersistents()
        {
            try
            {
                // if the PON directory already contains pon file, it's OK since base.loadponpersistent will load pon file according to its creation time.
                // copy pon file to PS path to make sure pon file saved in legacy path has higher priority to be loaded
                string sPath = SaveRecallHelper.GetStateDefaultDirectory(base.ApplicationInfo.ScpiName);
                string sBWCPonFile = System.IO.Path.Combine(sPath, SaveRecallHelper.GetBwcPonPersistentFile(base.ApplicationName));
                string sPSPonFile = System.IO.Path.Combine(sPath, SaveRecallHelper.PonPersistentFile);

                // Only acts when a legacy file exists; otherwise the base load below works with
                // whatever is already there.
                if (System.IO.File.Exists(sBWCPonFile))
                {
                    if (!System.IO.File.Exists(sPSPonFile))
                    {
                        // With no standard file, the legacy file is simply moved into its place.
                        System.IO.File.Move(sBWCPonFile, sPSPonFile);
                    }
                    else if (DateTime.Compare(System.IO.File.GetCreationTime(sPSPonFile), System.IO.File.GetCreationTime(sBWCPonFile)) > 0)
                    {
                        // ps pon file is newer, so delete legacy file
                        System.IO.File.Delete(sBWCPonFile);
                    }
                    else
                    {
                        // legacy file is newer, replace the ps pon file with it so that legacy file has higher priority to be loaded
                        System.IO.File.Delete(sPSPonFile);
                        System.IO.File.Move(sBWCPonFile, sPSPonFile);
                    }
                }
            }
            catch (Exception ex)
            {
                // File errors are logged and do not stop loading.
                MessageLogger.Instance.PublishException("RecallPowerOnPersistents", ex);
            }
            finally
            {
                // Runs whether or not the file shuffle succeeded, so power-on values are always
                // loaded.
                base.LoadPonPersistents();
            }
        }

        /// <summary>
        /// Initialize GPIB
        /// 
        /// Creates the translator and connects it.
        /// </summary>
        /// Comments - the `Local Hardware` and 'Connect' methods will call this off of the UI thread.
        public override void LegacyGPIBInitialize()
        {
            // The lock keeps a concurrent call from another thread waiting until the current
            // initialization or teardown finishes.
            lock (_gpibInitLock)
            {
                DoLegacyGPIBInitialize();
            }
        }

        public bool IsNetPort
        {
            get
            {
                // Network mode only when the registry value can be read and equals 1; a missing
                // value or any other number selects GPIB.
                int netFromSocket = 0;
                if (RegHelper.TryGetKeyValue(RegistryKeys.RLBC, "R2D2FromSocket", out netFromSocket) && netFromSocket == 1)
                {
                    return true;
                }

                return false;
            }
        }

        private void DoLegacyGPIBInitialize()
        {
            // Read once so the same transport choice is used throughout this call.
            bool isNetPort = IsNetPort;
            if (!isNetPort)
            {
                // With GPIB selected and no GPIB server, initialization returns without error and
                // the translator stays unchanged.
                if (!m_scpiServer.GpibServerAvailable)
                {
                    //GPIB server is not available
                    return;
                }
            }

            // Base GPIB setup runs before the hook and translator are created.
            base.LegacyGPIBInitialize();

            try
            {
                // The hook and translator are made only on the first successful call; later calls
                // reuse them and restore RLC settings instead.
                if (m_translator == null)
                {
                    if (isNetPort)
                    {
                        m_iHook = new NetworkStreamHook();
                    }
                    else
                    {
                        // The GPIB hook is created only when the server reports legacy GPIB mode
                        // available; otherwise the check is retried once after 3 seconds before
                        // failing.
                        if (m_scpiServer.LegacyGpibModeAvailable())
                        {
                            m_iHook = new GPIBStreamHook(m_scpiServer);
                        }
                        else
                        {
                            //a simultaneous initialization from another port may still be switching context,
                            //so wait 3 secs for it to finish before trying again
                            Thread.Sleep(3000);
                            if (m_scpiServer.LegacyGpibModeAvailable())
                            {
                                m_iHook = new GPIBStreamHook(m_scpiServer);
                            }
                            else
                            {
                                // This exception is wrapped by the catch below into an execution
                                // error.
                                throw new Exception("Cannot initiate GPIB Hardware, check hardware is present and enabled");
                            }
                        }
                    }
                    // Instantiate ICE and it's related pieces...we do it once, and keep it.

                    m_translator = new Parser(m_gpsaEngine, m_gpsaParms, this, m_GPSAMeasurement, m_iHook);
                }
                else
                {
                    // Synchronize settings states
                    RestoreSettingsEnteringRlc();
                }
                // Attaches the emulation mode handler; teardown detaches it, so every initialize
                // must be matched by an uninitialize to avoid duplicate handlers.
                InternalConnectEvents();

                // Always put any relevant devices into legacy emulation mode
                if (m_scpiServer.LegacyGpibModeAvailable())
                {
                    // Devices are switched into legacy GPIB mode only when the server reports it
                    // as available, including on the network path.
                    m_scpiServer.SetLegacyGpibMode();
                }
                
                // The transport is connected before message processing is turned on.
                m_translator.ConnectTransport();
                m_translator.ProcessMessages = true;
            }
            catch (Exception ex)
            {
                // Wrap any exceptions, and rethrown with the specified error code and the inner exception.
                throw new InstrumentException(ScpiStatusNumber.ExecutionError, ex);
            }
        }

        /// <summary>
        /// Uninitialize GPIB
        /// 
        /// Disconnects the translator.
        /// </summary>
        /// Comments - the `Local Hardware` and 'Disconnect' methods will call this off of the UI thread.
        public override void LegacyGPIBUninitialize()
        {
            // Uses the same lock as initialization so teardown never interleaves with setup.
            lock (_gpibInitLock)
            {
                DoLegacyGPIBUninitialize();
            }
        }

        private void DoLegacyGPIBUninitialize()
        {
            // Detaches the handler that initialization attached and puts back the base frequency,
            // gate and path control settings.
            base.LegacyGPIBUninitialize();
            InternalDisconnectEvents();

            // Synchronize setting states
            RestoreSettingsLeavingRlc();

            if (m_translator != null)
            {
                // Message processing stops first, pending commands are waited for, and only then
                // is the transport disconnected; the translator itself is kept for the next
                // initialization.
                m_translator.ProcessMessages = false;
                m_translator.WaitCommandComplete();
                m_translator.DisconnectTransport();
            }
        }

        /// <summary>
        /// "Connect" any necessary events (like GPIB Emulation Mode Change events, etc.).
        /// </summary>
        private void InternalConnectEvents()
        {
            // Attached on every initialization and detached by InternalDisconnectEvents, so the
            // two calls must stay paired.
            IEnumParameter emulationModeSpecial = DataDictionary["LegacyEmuMode"] as IEnumParameter;
            emulationModeSpecial.ValueChanged += new EventHandler(emulationModelSpecial_ValueChanged);
        }

        /// <summary>
        /// "Disconnect" any events in InternalConnectEvents().
        /// </summary>
        private void InternalDisconnectEvents()
        {
            IEnumParameter emulationModeSpecial = DataDictionary["LegacyEmuMode"] as IEnumParameter;
            emulationModeSpecial.ValueChanged -= new EventHandler(emulationModelSpecial_ValueChanged);
        }

        /// <summary>
        /// Respond to a change in the GPIB emulation mode
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void emulationModelSpecial_ValueChanged(object sender, EventArgs e)
        {
            // Reads the mode from the dictionary rather than from the sender.
            IEnumParameter emulationModeSpecial = DataDictionary["LegacyEmuMode"] as IEnumParameter;
            IEnumParameter traceExchPathControlParam = DataDictionary.SafeGet<IEnumParameter>("Microwave Path Control");
            LegacyEmulationMode e11 = (LegacyEmulationMode)emulationModeSpecial.Value;
            // The same six emulation modes as in RestoreSettingsEnteringRlc make microwave path
            // control part of the saved state; every other mode makes it a hardware setting.
            if (e11 == LegacyEmulationMode.E8596 ||
                e11 == LegacyEmulationMode.E8595 ||
                e11 == LegacyEmulationMode.E8590T || 
                e11 == LegacyEmulationMode.E8590A ||
                e11 == LegacyEmulationMode.E8590B ||
                e11 == LegacyEmulationMode.E8590L)
            {
                // For effected models, the IF Path Control parameter is coupled
                traceExchPathControlParam.SaveRecallType = SaveRecallType.State;
            }
            else
            {
                // Otherwise, it's uncoupled
                traceExchPathControlParam.SaveRecallType = SaveRecallType.Hardware;
            }
        }
        
        private void SystemErrorQueueChanged(object sender, EventArgs e)
        {
            // Both message line and status line changes land here; before a translator exists they
            // are ignored.
            if (m_translator != null)
            {
                m_translator.CheckBaseInstrumentErrors(m_messageService, false);
            }
        }

        /// <summary>
        /// Manage available emulation modes based on licensing
        /// </summary>
        public void LicenseChanged(object sender, EventArgs e)
        {
            // Emulation mode list cannot be nulled, otherwise a Run will crash
            IEnumParameter emulationModeSpecial = DataDictionary["LegacyEmuMode"] as IEnumParameter;
            ILicenseState<RLBCType> rlbcLk;
            // Looks up the license state for "RLC"; if none is found rlbcLk stays null and no
            // member's enabled flag changes.
            Agilent.SA.Utils.LicenseUtil.TryGetLicenseProperty<ILicenseState<RLBCType>>("RLC", out rlbcLk, true);
            try
            {
                foreach (EnumMemberInfo emi in emulationModeSpecial.Members.GetEnumMemberInfo())
                {
                    // Members whose display name yields no model number give 0 and are left
                    // untouched.
                    int nModel = ExtractNumFromModelString(emi.DisplayName);
                    if (0 != nModel)
                    {
                        if (rlbcLk != null)
                        {
                            // Models up to 8565 need license level Five, 8566 and 8568 need Six,
                            // and 8590 and above need NineZero; other numbers such as 8567 keep
                            // their current enabled flag.
                            if (nModel <= 8565)
                            {
                                emi.Enabled = rlbcLk.IsLicensed(RLBCType.Five);
                            }
                            if (nModel == 8566)
                            {
                                emi.Enabled = rlbcLk.IsLicensed(RLBCType.Six);
                            }
                            if (nModel == 8568)
                            {
                                emi.Enabled = rlbcLk.IsLicensed(RLBCType.Six);
                            }
                            if (nModel >= 8590)
                            {
                                emi.Enabled = rlbcLk.IsLicensed(RLBCType.NineZero);
                            }
                        }

                        // The disabled message is set on every numbered member, even when no
                        // license state was found.
                        emi.DisabledErrorMessage = "Not available due to N9061A license level";
                    }
                }
            }
            catch (Exception exception)
            {
                // Any failure while updating members is reported as an execution error.
                throw new InstrumentException(ScpiStatusNumber.ExecutionError, exception);
            }
        }

        /// <summary>
        /// Parse out the emulation model number substring from its string name
        /// </summary>
        /// <param name="inStr"></param>
        /// <returns></returns>
        private int ExtractNumFromModelString(string inStr)
        {
            try
            {
                // Takes the four characters after the first two and parses them; a display name
                // whose third to sixth characters are 8566 gives 8566, while a name that is too
                // short or has non-digits there gives 0.
                string sModelNumber = inStr.Substring(2, 4);
                return Int32.Parse(sModelNumber);
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Keep the legacy and the GPIB emulation mode enum parameters in sync.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void EmulationModeChanged(object sender, EventArgs e)
        {
            // The sender must be an enum parameter; its value is copied into the legacy model
            // parameter.
            IEnumParameter legacyModelParam = CurrentMeasurement.DataDictionary["LegacyModel"] as IEnumParameter;
            legacyModelParam.Value = ((IEnumParameter)sender).Value;
            // The copied value also becomes the legacy model default, so later resets return to
            // the current emulation model.
            legacyModelParam.DefaultValue = legacyModelParam.Value;
        }

        /// <summary>
        /// Handle a change to the GPIB compatibility
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnGPIBCompatibilityChanged(object sender, EventArgs e)
        {
            // Nothing is copied when no GPIB service is registered.
            IGpibService gpibService = InstrumentServiceProvider.GetService<IGpibService>();

            if (gpibService != null)
            {
                IBooleanParameter param = sender as IBooleanParameter;
                if (null != sender)
                {

                    // Copy the value to the IGpibService
                    gpibService.Is8560CompatibilityMode = param.Value;
                }
            }
        }



        /// <summary>
        /// Save the initial values of the settings for easy restoration
        /// </summary>
        private void SaveBaseDefaultValues()
        {
            // Refreshes the cached parameter references before reading their values.
            GetPrametersFromDataDictionary();

            // Defaults come from the core parameters and limits from the UI parameters; these base
            // values are what RestoreSettingsLeavingRlc writes back.
            LegacyInstrument.CenterFrequencyBase = m_freq.DefaultValue;
            LegacyInstrument.MaxCenterFrequencyBase = m_freqUI.MaxValue;
            LegacyInstrument.MinCenterFrequencyBase = m_freqUI.MinValue;

            LegacyInstrument.StartFrequencyBase = m_startFreq.DefaultValue;
            LegacyInstrument.MaxStartFrequencyBase = m_startFreqUI.MaxValue;
            LegacyInstrument.MinStartFrequencyBase = m_startFreqUI.MinValue;

            LegacyInstrument.StopFrequencyBase = m_stopFreq.DefaultValue;
            LegacyInstrument.MaxStopFrequencyBase = m_stopFreqUI.MaxValue;
            LegacyInstrument.MinStopFrequencyBase = m_stopFreqUI.MinValue;

            LegacyInstrument.GateDelayBase = m_gateDelay.DefaultValue;
            LegacyInstrument.GateLengthBase = m_gateLength.DefaultValue;

            // Starts the saved path control coupling as State until RestoreSettingsEnteringRlc
            // records the actual value.
            LegacyInstrument.UwPathCtrlSaveRecallType = SaveRecallType.State;
        }

        /// <summary>
        /// Restores settings back to SA measurement defaults
        /// </summary>
        private void RestoreSettingsLeavingRlc()
        {
            // Writes the values stored by SaveBaseDefaultValues back, so the swept measurement
            // returns to its base defaults and limits when legacy handling stops.
            GetPrametersFromDataDictionary();

            // The default is written to both the UI and the core center frequency parameters, the
            // limits only to the UI parameter.
            m_freqUI.DefaultValue = m_freq.DefaultValue = LegacyInstrument.CenterFrequencyBase;
            m_freqUI.MaxValue = LegacyInstrument.MaxCenterFrequencyBase;
            m_freqUI.MinValue = LegacyInstrument.MinCenterFrequencyBase;

            m_startFreqUI.DefaultValue = m_startFreq.DefaultValue = LegacyInstrument.StartFrequencyBase;
            m_startFreqUI.MaxValue = LegacyInstrument.MaxStartFrequencyBase;
            m_startFreqUI.MinValue = LegacyInstrument.MinStartFrequencyBase;

            m_stopFreqUI.DefaultValue = m_stopFreq.DefaultValue = LegacyInstrument.StopFrequencyBase;
            m_stopFreqUI.MaxValue = LegacyInstrument.MaxStopFrequencyBase;
            m_stopFreqUI.MinValue = LegacyInstrument.MinStopFrequencyBase;

            m_gateDelay.DefaultValue = LegacyInstrument.GateDelayBase;
            m_gateLength.DefaultValue = LegacyInstrument.GateLengthBase;

            // Restore the saved uwave path control coupling
            IEnumParameter uwPathCtrl = DataDictionary.SafeGet<IEnumParameter>("Microwave Path Control");
            // Restores the path control coupling recorded by RestoreSettingsEnteringRlc.
            uwPathCtrl.SaveRecallType = LegacyInstrument.UwPathCtrlSaveRecallType;
        }

        /// <summary>
        /// Restores settings back to RLBC measurement defaults
        /// </summary>
        private void RestoreSettingsEnteringRlc()
        {
            // Applies the legacy defaults and limits when an existing translator is reconnected.
            GetPrametersFromDataDictionary();

            m_freqUI.DefaultValue = m_freq.DefaultValue = LegacyInstrument.CenterFrequencyRlc;
            m_freqUI.MaxValue = LegacyInstrument.MaxCenterFrequencyRlc;
            m_freqUI.MinValue = LegacyInstrument.MinCenterFrequencyRlc;

            m_startFreqUI.DefaultValue = m_startFreq.DefaultValue = LegacyInstrument.StartFrequencyRlc;
            // Start and stop limits are set on both the UI and the core parameters.
            m_startFreqUI.MaxValue = m_startFreq.MaxValue = LegacyInstrument.MaxStartFrequencyRlc;
            m_startFreqUI.MinValue = m_startFreq.MinValue = LegacyInstrument.MinStartFrequencyRlc;

            m_stopFreqUI.DefaultValue = m_stopFreq.DefaultValue = LegacyInstrument.StopFrequencyRlc;
            m_stopFreqUI.MaxValue = m_stopFreq.MaxValue = LegacyInstrument.MaxStopFrequencyRlc;
            m_stopFreqUI.MinValue = m_stopFreq.MinValue = LegacyInstrument.MinStopFrequencyRlc;

            m_gateDelay.DefaultValue = LegacyInstrument.GateDelayRlc;
            m_gateLength.DefaultValue = LegacyInstrument.GateLengthRlc;

            // Manage the uwave path control
            IEnumParameter uwPathCtrl = DataDictionary.SafeGet<IEnumParameter>("Microwave Path Control");
            // Records the current path control coupling so RestoreSettingsLeavingRlc can put it
            // back.
            LegacyInstrument.UwPathCtrlSaveRecallType = uwPathCtrl.SaveRecallType;

            IEnumParameter emulationModeSpecial = DataDictionary["LegacyEmuMode"] as IEnumParameter;
            // For effected models, the IF Path Control parameter is coupled
            switch ((LegacyEmulationMode)emulationModeSpecial.Value)
            {
                case LegacyEmulationMode.E8596:
                case LegacyEmulationMode.E8595:
                case LegacyEmulationMode.E8590T:
                case LegacyEmulationMode.E8590A:
                case LegacyEmulationMode.E8590B:
                case LegacyEmulationMode.E8590L:
                    uwPathCtrl.SaveRecallType = SaveRecallType.State;
                    break;

                default: // Otherwise, it's uncoupled
                    uwPathCtrl.SaveRecallType = SaveRecallType.Hardware;
                    break;
            }
        }

        /// <summary>
        /// Get parameters to be used in emulation control
        /// </summary>
        private void GetPrametersFromDataDictionary()
        {
            // Both fields refer to the same "Input Coupling" entry, one by direct cast and one by
            // as-cast.
            m_coupleP = (IEnumParameter)m_gpsaParms["Input Coupling"];
            m_couplePar = m_gpsaParms["Input Coupling"] as IEnumParameter;
            // Entries of another type give null here through the as-casts.
            m_freq = m_gpsaParms["Center Frequency"] as IDoubleParameter;
            m_freqUI = m_gpsaParms["Center Frequency UI"] as IDoubleParameter;
            m_startFreq = m_gpsaParms["Start Frequency"] as IDoubleParameter;
            m_startFreqUI = m_gpsaParms["Start Frequency UI"] as IDoubleParameter;
            m_stopFreq = m_gpsaParms["Stop Frequency"] as IDoubleParameter;
            m_stopFreqUI = m_gpsaParms["Stop Frequency UI"] as IDoubleParameter;
            m_gateDelay = m_gpsaParms["GateDelay"] as ITimeParameter;
            m_gateLength = m_gpsaParms["GateLength"] as ITimeParameter;
        }
        /// <summary>
        /// Reset the amplitude corrections and save them
        /// </summary>
        public void ResetAmpCor()
        {
            // Clears the legacy amplitude correction state to its defaults before asking the
            // router to save it; the translator must already exist, since Translator is used
            // directly.
            _856xAmpCorState = false;
            _sAmpCor = "0,0.00";
            _sAmpCorInput = "0,0.00";
            _ampCorList.Clear();

            // Saving goes through the translator's current router.
            Translator.CurrentRouter.SaveAmpCor();
        }
    }
}
