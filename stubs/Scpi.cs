// Stand-in for the instrument host framework: its SCPI server. One dispatcher serves the SCPI
// text of the GPIB hook (ToScpi/QueryScpi), the in-memory GPIB device and a socket on
// localhost:5025; it binds headers to the measurement's parameters, to the parameters the
// application bound with StateFactoryBase.SetScpiCommand, to settings the stand-in instrument
// holds itself, and to the common commands.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Agilent.SA.Application;
using Agilent.SA.GPSA;
using Agilent.SA.InstInterfaces;
using Agilent.SA.Measurements;
using Agilent.SA.Types;
using Agilent.SA.Utils;
using Keysight.Ccl.Api;
using Keysight.Ccl.Api.UI;
using Keysight.Ccl.Api.UI.Scpi;
using Keysight.Ccl.Api.UI.Scpi.IO;
using Keysight.Ccl.Api.UnitConversions;
using Keysight.SA.Data;

namespace Agilent.SA.ScpiServer
{
    public interface IScpiServer
    {
        IGpibHook GpibHook { get; }
        bool GpibServerAvailable { get; }
        bool LegacyGpibModeAvailable();
        void SetLegacyGpibMode();
    }

    /// <summary>Who the stand-in instrument says it is (*IDN?, SYST:OPT?).</summary>
    public static class InstrumentIdentity
    {
        public static string Manufacturer { get; set; } = "Stand-in";
        public static string Model { get; set; } = "SA-HOST";
        public static string Serial { get; set; } = "SN0000001";
        public static string Firmware { get; set; } = "A.00.00";
        public static string Options { get; set; } = "503,P03";
    }

    /// <summary>
    /// The SCPI server: the dispatcher, the GPIB port (in-memory device) and the SCPI socket.
    /// The host registers it as IScpiServer, attaches the measurement and starts the socket.
    /// </summary>
    public class ScpiServer : IScpiServer, IDisposable
    {
        static readonly Dictionary<string, ScpiStream> _streams = new Dictionary<string, ScpiStream>();
        readonly R2D2StreamFilter _gpib;
        readonly List<TcpClient> _clients = new List<TcpClient>();
        TcpListener _listener;

        public ScpiServer()
        {
            Dispatcher = new ScpiDispatcher();
            _gpib = new R2D2StreamFilter(Dispatcher);
            Dispatcher.Gpib = _gpib.GpibTransportStream;
            lock (_streams)
                _streams["GPIB0"] = _gpib.GpibTransportStream;
        }

        public static IDictionary<string, ScpiStream> ScpiStreamList { get { return _streams; } }

        public ScpiDispatcher Dispatcher { get; private set; }
        public IGpibHook GpibHook { get { return _gpib; } }
        public bool GpibServerAvailable { get { return true; } }

        /// <summary>Legacy mode can be entered whenever the GPIB port exists.</summary>
        public bool LegacyGpibModeAvailable()
        {
            return GpibServerAvailable;
        }

        /// <summary>From now on the GPIB port's bytes go to the hook instead of the SCPI parser.</summary>
        public void SetLegacyGpibMode()
        {
            _gpib.GpibTransportStream.BeginLegacySession();
        }

        /// <summary>Gives the dispatcher the measurement whose parameters the headers reach.</summary>
        public void Attach(GPSAMeasurement measurement)
        {
            Dispatcher.Measurement = measurement;
        }

        /// <summary>
        /// Serves the dispatcher on a TCP port of the loopback address only: a newline ends a
        /// message, and a message with a query gets one reply line. Returns the port (0 picks one).
        /// </summary>
        public int StartSocket(int port = 5025)
        {
            if (_listener == null)
            {
                // Only the loopback address is bound, so only clients on the same machine can
                // connect. An analyzer's SCPI socket on port 5025 accepts connections over the
                // LAN.
                _listener = new TcpListener(IPAddress.Loopback, port);
                _listener.Start();
                TcpListener listener = _listener;
                new Thread(() => Accept(listener)) { IsBackground = true, Name = "ScpiSocket" }.Start();
            }
            return ((IPEndPoint)_listener.LocalEndpoint).Port;
        }

        void Accept(TcpListener listener)
        {
            try
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    lock (_clients)
                        _clients.Add(client);
                    new Thread(() => Serve(client)) { IsBackground = true, Name = "ScpiSocketClient" }.Start();
                }
            }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
        }

        void Serve(TcpClient client)
        {
            Encoding latin1 = Encoding.GetEncoding(28591);
            try
            {
                NetworkStream stream = client.GetStream();
                StreamReader reader = new StreamReader(stream, latin1);
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    string reply = Dispatcher.Execute(line);
                    if (reply == null)
                        continue;
                    byte[] bytes = latin1.GetBytes(reply + "\n");
                    stream.Write(bytes, 0, bytes.Length);
                }
            }
            catch (IOException) { }
            catch (ObjectDisposedException) { }
            finally
            {
                client.Close();
                lock (_clients)
                    _clients.Remove(client);
            }
        }

        public void Dispose()
        {
            if (_listener != null)
                _listener.Stop();
            _listener = null;
            lock (_clients)
                foreach (TcpClient c in _clients.ToList())
                    c.Close();
        }
    }

    /// <summary>
    /// Runs SCPI messages. A message holds commands separated by ';' (or newlines); a header is
    /// matched in its long or short form, with its optional [nodes] and numeric suffixes. A set
    /// writes through the bound parameter, a query answers its value in SCPI form; an unknown
    /// header or a bad value posts a SCPI error to the message service.
    /// </summary>
    public class ScpiDispatcher
    {
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        static readonly DateTime PowerOn = StartTime();
        static readonly Regex NumberRx = new Regex(@"^([+-]?(?:\d+\.?\d*|\.\d+)(?:[eE][+-]?\d+)?)\s*([A-Za-z]*)$");
        static readonly Dictionary<string, double> Scales = new Dictionary<string, double>
        {
            { "HZ", 1 }, { "KHZ", 1e3 }, { "MHZ", 1e6 }, { "GHZ", 1e9 },
            { "S", 1 }, { "MS", 1e-3 }, { "US", 1e-6 }, { "NS", 1e-9 }, { "KS", 1e3 }, { "DB", 1 }, { "DBM", 1 }
        };
        // Units of an entered amplitude: dBm = k == 0 ? x + c + a*10lg(Z) : k*lg(x*s) + c + a*10lg(Z), as {k, c, a, s}.
        static readonly Dictionary<string, double[]> AmplitudeUnits = new Dictionary<string, double[]>
        {
            { "DBM", new double[] { 0, 0, 0, 1 } }, { "DB", new double[] { 0, 0, 0, 1 } }, { "DBPW", new double[] { 0, -90, 0, 1 } },
            { "DBMV", new double[] { 0, -30, -1, 1 } }, { "DBUV", new double[] { 0, -90, -1, 1 } },
            { "DBMA", new double[] { 0, -30, 1, 1 } }, { "DBUA", new double[] { 0, -90, 1, 1 } },
            { "V", new double[] { 20, 30, -1, 1 } }, { "MV", new double[] { 20, 30, -1, 1e-3 } }, { "UV", new double[] { 20, 30, -1, 1e-6 } },
            { "W", new double[] { 10, 30, 0, 1 } }, { "MW", new double[] { 10, 30, 0, 1e-3 } }, { "UW", new double[] { 10, 30, 0, 1e-6 } },
            { "NW", new double[] { 10, 30, 0, 1e-9 } },
            { "A", new double[] { 20, 30, 1, 1 } }, { "MA", new double[] { 20, 30, 1, 1e-3 } }, { "UA", new double[] { 20, 30, 1, 1e-6 } }
        };
        static readonly string[] CoupledKeys = { "RbwMode", "VbwMode", "Sweep Time Auto", "Mechanical Atten Auto",
            "Center Frequency Step State", "VbwRbwRatioMode", "SpanRbwRatioMode", "Detector Auto" };

        readonly List<Binding> _table = new List<Binding>();
        readonly List<IParameter> _held = new List<IParameter>();
        readonly Dictionary<string, Regex> _factoryHeaders = new Dictionary<string, Regex>();
        readonly object _noMeasurementLock = new object();
        readonly IntParameter _smoothPoints = new IntParameter { MinValue = 3, MaxValue = 20001, DefaultValue = 3 };
        TimeSpan _clockOffset;

        public ScpiDispatcher()
        {
            MmemFolder = Path.Combine(SaveRecallHelper.GetPersonalFolder(), "RLC", "data");
            OpcTimeout = TimeSpan.FromSeconds(60);
            CreateTable();
        }

        /// <summary>The measurement whose data dictionary the headers reach.</summary>
        public GPSAMeasurement Measurement { get; set; }
        /// <summary>The GPIB port, for its address.</summary>
        public Gpib488Stream Gpib { get; set; }
        /// <summary>Where MMEM file names without a folder go.</summary>
        public string MmemFolder { get; set; }
        /// <summary>The longest *OPC?/*WAI wait for a single sweep.</summary>
        public TimeSpan OpcTimeout { get; set; }

        IDataDictionary Data { get { return Measurement != null ? Measurement.DataDictionary : null; } }

        class Binding
        {
            public Regex Header;
            public string Key;
            public IDataObject Held;
            public string Auto;
            public KeyValuePair<string, string>[] Map;
            public string[] Tokens;
            public bool Quoted;
            public bool Wait;
            public Func<Call, string> Action;
        }

        class Call
        {
            public Match Header;
            public string Args;
            public bool Query;
            public int N { get { Group g = Header.Groups["n"]; return g.Success && g.Length > 0 ? int.Parse(g.Value, Inv) : 1; } }
        }

        class ScpiException : Exception
        {
            public ScpiException(int code, string message) : base(message) { Code = code; }
            public int Code { get; private set; }
        }

        // ---------------------------------------------------------------- the header table

        void P(string header, string key, string auto = null, string map = null)
        {
            _table.Add(new Binding { Header = Compile(header), Key = key, Auto = auto, Map = map == null ? null : ParseMap(map) });
            if (auto != null)
                _table.Add(new Binding { Header = Compile(header + ":AUTO"), Key = auto });
        }

        void H(string header, IParameter held, string tokens = null, bool quoted = false)
        {
            _held.Add(held);
            _table.Add(new Binding { Header = Compile(header), Held = held, Tokens = tokens == null ? null : tokens.Split('|'), Quoted = quoted });
        }

        void A(string header, Func<Call, string> action, bool wait = false)
        {
            _table.Add(new Binding { Header = Compile(header), Action = action, Wait = wait });
        }

        static IParameter Flag(bool value) { return new BooleanParameter { DefaultValue = value }; }
        static IParameter Text(string value) { return new StringParameter { DefaultValue = value }; }

        void CreateTable()
        {
            const string Y = ":DISPlay:WINDow:TRACe:Y[:SCALe]";
            // accept ignores its arguments and returns no reply, so the headers bound to it do
            // nothing in this stub. These are CAL, MMEM:STOR:SCR, HCOP and POW:PCEN. On an
            // analyzer, CAL runs an alignment, MMEM:STOR:SCR saves a screen image and HCOP prints.
            Func<Call, string> accept = c => null;

            // Frequency
            P("[:SENSe]:FREQuency:CENTer", "Center Frequency UI");
            P("[:SENSe]:FREQuency:CENTer:STEP[:INCRement]", "Center Frequency Step", "Center Frequency Step State");
            P("[:SENSe]:FREQuency:STARt", "Start Frequency UI");
            P("[:SENSe]:FREQuency:STOP", "Stop Frequency UI");
            P("[:SENSe]:FREQuency:SPAN", "Span");
            A("[:SENSe]:FREQuency:SPAN:PREVious", c => { IParameter s = Param("Span"); s.Value = s.PreviousValue; return null; });
            P("[:SENSe]:FREQuency:SPAN:BANDwidth[:RESolution]:RATio", "Span Rbw Ratio", "SpanRbwRatioMode");
            P("[:SENSe]:FREQuency:OFFSet", "Frequency Offset");

            // Amplitude and Y scale
            P(Y + ":RLEVel", "YRefValue");
            P(Y + ":RLEVel:OFFSet", "ReferenceLevelOffset");
            P(Y + ":PDIVision", "YScalePerDiv");
            P(Y + ":SPACing", "Y Scale Type", null, "LOGarithmic=Log|LINear=Linear");
            P(Y + ":DLINe", "DisplayLineValue");
            P(Y + ":DLINe:STATe", "DisplayLineState");
            P("[:SENSe]:POWer[:RF]:ATTenuation", "Mechanical Atten", "Mechanical Atten Auto");
            P("[:SENSe]:POWer[:RF]:MIXer:RANGe[:UPPer]", "Max Mixer Level");
            P(":UNIT:POWer", "Y Axis Unit");

            // Bandwidths
            P("[:SENSe]:BANDwidth|BWIDth[:RESolution]", "Resolution Band Width", "RbwMode");
            P("[:SENSe]:BANDwidth|BWIDth:VIDeo", "Video Bandwidth", "VbwMode");
            P("[:SENSe]:BANDwidth|BWIDth:VIDeo:RATio", "Video Bandwidth Resolution Bandwidth Ratio", "VbwRbwRatioMode");
            A(":COUPle", Couple);

            // Sweep, trigger and gate
            P("[:SENSe]:SWEep:TIME", "Sweep Time", "Sweep Time Auto");
            H("[:SENSe]:SWEep:TIME:AUTO:RULes", Text("NORM"), "NORMal|ACCuracy|SRESponse");
            P("[:SENSe]:SWEep:TYPE", "SweepTypeUI", "SweepTypeMode", "SWEep=Swept|FFT=FFT");
            P("[:SENSe]:SWEep:POINts", "Sweep Points");
            P(":INITiate:CONTinuous", "ContinuousMode");
            A(":INITiate[:IMMediate]", c => { Meas().InitiateMeasurement(); return null; });
            A(":ABORt", c => { Meas().Abort(); return null; });
            P(":TRIGger[:SEQuence][:RF]:SOURce", "TriggerSource", null,
                "IMMediate=Free|LINE=Line|EXTernal1=External1|EXTernal2=External2|VIDeo=Video|RFBurst=RfBurst|PERiodic=Periodic");
            H(":TRIGger[:SEQuence][:RF]:SLOPe", Text("POS"), "POSitive|NEGative");
            P(":TRIGger[:SEQuence][:RF]:DELay", "Trigger Delay");
            P(":TRIGger[:SEQuence][:RF]:DELay:STATe", "Trigger Delay State");
            P("[:SENSe]:SWEep:EGATe[:STATe]", "GateState");
            H("[:SENSe]:SWEep:EGATe:CONTrol", Text("EDGE"), "EDGE|LEVel");
            P("[:SENSe]:SWEep:EGATe:DELay", "GateDelay");
            P("[:SENSe]:SWEep:EGATe:LENGth", "GateLength");
            H("[:SENSe]:SWEep:EGATe:POLarity", Text("POS"), "POSitive|NEGative");

            // Detectors, traces and averaging
            P("[:SENSe]:DETector:TRACe<n>[:FUNCtion]", "Detector", "Detector Auto",
                "NORMal=Normal|AVERage=Average|POSitive=Positive|SAMPle=Sample|NEGative=Negative|QPEak=QPeak|EPOSitive=EmiPeak|MPOSitive=MilPeak|RMS=RMSAverage");
            P("[:SENSe]:EMC:STANdard", Names.EmcStandard, null, "CISPr=Cispr|MIL=Mil");
            P(":TRACe<n>:UPDate[:STATe]", "Trace Update");
            P(":TRACe<n>:DISPlay[:STATe]", "Trace Display");
            P(":TRACe<n>:TYPE", "Trace Type", null, "WRITe=Normal|AVERage=Average|MAXHold=MaxHold|MINHold=MinHold");
            H(":TRACe:MATH:SMOoth:POINts", _smoothPoints);
            A(":TRACe:MATH:SMOoth", Smooth);
            P("[:SENSe]:AVERage:COUNt", "Average Number");
            P("[:SENSe]:AVERage[:STATe]", "Average State");
            A("[:SENSe]:AVERage:CLEar", c =>
            {
                // Averaging and holds start over; a continuous measurement sweeps again at once.
                if (Meas().ContinuousMode.Value)
                    Meas().AbortAndRestart();
                else
                    Meas().Engine.Restart();
                return null;
            });

            // Markers
            P(":CALCulate:MARKer<n>:X", "MarkerX");
            P(":CALCulate:MARKer<n>:Y", "MarkerY");
            H(":CALCulate:MARKer:TABLe[:STATe]", Flag(false));
            A("[:SENSe]:POWer[:RF]:PCENter", accept);

            // Display
            H(":DISPlay:ANNotation:SCReen[:STATe]", Flag(true));
            H(":DISPlay:ACTivefunc[:STATe]", Flag(true));
            H(":DISPlay:ANNotation:MBAR[:STATe]", Flag(true));
            H(":DISPlay:ANNotation:TITLe:DATA", Text(""), null, true);
            H(":DISPlay:ENABle", Flag(true));
            H(":DISPlay:WINDow:TRACe:GRATicule:GRID[:STATe]", Flag(true));

            // Input, reference, alignment, mixer and corrections
            P(":INPut:COUPling", "Input Coupling");
            H("[:SENSe]:ROSCillator:SOURce:TYPE", Text("INT"), "INTernal|EXTernal|SENSe");
            A(":CALibration[:ALL]", accept);
            P(":CALibration:AUTO", "Auto Align Type", null, "ON=On|OFF=Off|PARTial=Off");
            H("[:SENSe]:POWer[:RF]:PADJust", new FrequencyParameter { MinValue = -500e6, MaxValue = 500e6, DefaultValue = 0.0 });
            H("[:SENSe]:MIXer:BAND", Text("A"));
            H("[:SENSe]:MIXer:TTYPe", Text("SING"), "SINGle|HARMonic");
            H("[:SENSe]:MIXer:HARMonic", new IntParameter { MinValue = -1000, MaxValue = 1000, DefaultValue = 1 });
            P("[:SENSe]:CORRection:CSET<n>[:STATe]", "AmpcorState");
            A("[:SENSe]:CORRection:CSET<n>:DATA", CorrectionData);

            // Files and hard copy
            A(":MMEMory:STORe:LIMit", c => Limits(c, true));
            A(":MMEMory:LOAD:LIMit", c => Limits(c, false));
            A(":MMEMory:STORe:TRACe", StoreTrace);
            A(":MMEMory:STORe:SCReen", accept);
            A(":HCOPy[:IMMediate]", accept);
            IParameter fileBase = Text(""), fileName = Text("");
            H(":DIAGnostic:ACQuisition:SANalyzer:FILE:BASE", fileBase, null, true);
            H(":DIAGnostic:ACQuisition:SANalyzer:FILE:NAME", fileName, null, true);
            A(":DIAGnostic:ACQuisition:SANalyzer", c => Acquisition(c, (string)fileBase.Value, (string)fileName.Value));

            // System
            A(":SYSTem:ERRor[:NEXT]", c => Errors() != null ? Errors().NextError() : "+0,\"No error\"");
            A(":SYSTem:DATE", c => Clock(c, true));
            A(":SYSTem:TIME", c => Clock(c, false));
            A(":SYSTem:PON:TIME", c => Format(Math.Round((DateTime.Now - PowerOn).TotalSeconds, 3)));
            A(":SYSTem:PON:ETIMe", c => Format(Math.Round((DateTime.Now - PowerOn).TotalSeconds, 3)));
            A(":SYSTem:OPTions", c => "\"" + InstrumentIdentity.Options + "\"");
            A(":SYSTem:COMMunicate:GPIB[:SELF]:ADDRess", c =>
            {
                if (c.Query)
                    return Gpib.Address.ToString(Inv);
                int address = (int)Math.Round(Number(c.Args, null));
                if (address < 0 || address > 30)
                    throw new ScpiException(-222, "Data out of range");
                Gpib.Address = address;
                return null;
            });

            A(":INSTrument[:SELect]", c =>
            {
                IApplicationContainer modes = InstrumentServiceProvider.GetService<IApplicationContainer>();
                if (c.Query)
                    return modes.CurrentApplicationInfo.ScpiName;
                string name = modes.GetApplicationName(c.Args.Trim());
                if (name == null)
                    throw new ScpiException(-224, "Illegal parameter value");
                modes.LoadApplication(name);
                return null;
            });

            // Common commands
            A("*IDN", c => string.Join(",", InstrumentIdentity.Manufacturer, InstrumentIdentity.Model, InstrumentIdentity.Serial, InstrumentIdentity.Firmware));
            // In this stub, *OPC blocks the message until the engine is idle or OpcTimeout passes,
            // and the query then answers 1. The command form sets no status bit, unlike IEEE 488.2
            // *OPC, which sets the Operation Complete bit in the Standard Event Status Register
            // once pending operations finish.
            A("*OPC", c => { WaitPending(); return c.Query ? "1" : null; }, true);
            A("*WAI", c => { WaitPending(); return null; }, true);
            // This *CLS only empties the error queue, and only when the message service is a
            // MessageService. IEEE 488.2 *CLS also clears the status event registers, which this
            // stub does not keep.
            A("*CLS", c => { if (Errors() != null) Errors().ClearErrors(); return null; });
            A("*RST", c =>
            {
                IStateManager states = InstrumentServiceProvider.GetService<IStateManager>();
                if (states != null)
                    states.Preset(PresetType.ModeSA);
                else if (Data is DataDictionary)
                    ((DataDictionary)Data).Preset();
                foreach (IParameter p in _held)
                    p.RestoreDefault();
                return null;
            });
            A("*SAV", c => { States().SaveState((int)Number(c.Args, null), ".state"); return null; });
            A("*RCL", c =>
            {
                if (!States().RecallState((int)Number(c.Args, null), ".state"))
                    throw new ScpiException(-256, "File name not found");
                return null;
            });
        }

        // ---------------------------------------------------------------- running a message

        /// <summary>
        /// Runs a message. Returns the replies of its queries joined by ';' (empty when a query
        /// failed), or null when the message held no query.
        /// </summary>
        public string Execute(string message)
        {
            List<string> replies = new List<string>();
            bool anyQuery = false;
            foreach (string line in (message ?? "").Split('\n'))
            {
                string path = ":";
                foreach (string command in Split(line, ';'))
                {
                    string text = command.Trim();
                    if (text.Length == 0)
                        continue;
                    int blank = text.IndexOfAny(new[] { ' ', '\t' });
                    string header = blank < 0 ? text : text.Substring(0, blank);
                    Call call = new Call { Args = blank < 0 ? "" : text.Substring(blank).Trim(), Query = header.EndsWith("?") };
                    header = header.TrimEnd('?');
                    anyQuery |= call.Query;
                    // A header without a leading colon continues the previous command's path; where
                    // that path does not bind it, it is tried from the root.
                    string fromRoot = header.StartsWith(":") || header.StartsWith("*") ? header : ":" + header;
                    if (!header.StartsWith("*"))
                    {
                        if (!header.StartsWith(":"))
                            header = path + header;
                        path = header.Substring(0, header.LastIndexOf(':') + 1);
                    }
                    try
                    {
                        string reply = Run(call, header, fromRoot);
                        if (reply != null)
                            replies.Add(reply);
                    }
                    catch (Exception e)
                    {
                        Exception inner = e is System.Reflection.TargetInvocationException && e.InnerException != null ? e.InnerException : e;
                        int code = inner is ScpiException ? ((ScpiException)inner).Code
                            : inner is InvalidOperationException ? -221
                            : inner is FormatException ? -104
                            : inner is ArgumentException ? -222 : -200;
                        PostError(code, inner.Message + "; " + text);
                    }
                }
            }
            return anyQuery ? string.Join(";", replies) : null;
        }

        /// <summary>Runs a command by the first of its header forms that is bound.</summary>
        string Run(Call call, params string[] headers)
        {
            Binding binding = null;
            foreach (string h in headers)
                if ((binding = Find(h, call)) != null)
                    break;
            if (binding == null)
                throw new ScpiException(-113, "Undefined header");
            if (binding.Wait)
                return Apply(binding, call);
            lock (Measurement != null ? Measurement.StateLock : _noMeasurementLock)
                return Apply(binding, call);
        }

        Binding Find(string header, Call call)
        {
            lock (StateFactoryBase.ScpiCommands)
            {
                foreach (KeyValuePair<string, IDataObject> bound in StateFactoryBase.ScpiCommands)
                {
                    Regex rx;
                    if (!_factoryHeaders.TryGetValue(bound.Key, out rx))
                        _factoryHeaders[bound.Key] = rx = Compile(bound.Key);
                    if ((call.Header = rx.Match(header)).Success)
                        return new Binding { Header = rx, Held = bound.Value };
                }
            }
            foreach (Binding b in _table)
                if ((call.Header = b.Header.Match(header)).Success)
                    return b;
            return null;
        }

        string Apply(Binding b, Call call)
        {
            if (b.Action != null)
                return b.Action(call);
            IDataObject target = Target(b.Held, b.Key, call.N);
            if (call.Query)
                return Get(target, b);
            Action set = Parse(target, b, call.Args);
            if (set == null)
            {
                // AUTO as a value of a parameter with an auto state.
                Target(null, b.Auto, call.N).Value = true;
                return null;
            }
            if (b.Auto != null)
                Target(null, b.Auto, call.N).Value = false;
            set();
            return null;
        }

        /// <summary>The data object a binding reaches; an array element by the header's suffix.</summary>
        IDataObject Target(IDataObject held, string key, int n)
        {
            IDataObject o = held;
            if (o == null)
            {
                if (Data == null)
                    throw new ScpiException(-200, "No measurement attached");
                o = Data[key];
                if (o == null)
                    throw new ScpiException(-200, "No parameter " + key);
            }
            IParameterArray array = o as IParameterArray;
            if (array == null)
                return o;
            if (n < 1 || n > array.Size)
                throw new ScpiException(-114, "Header suffix out of range");
            return array[n - 1];
        }

        /// <summary>How a set writes the argument; null when the argument is AUTO.</summary>
        Action Parse(IDataObject o, Binding b, string arg)
        {
            string up = arg.Trim().ToUpperInvariant();
            if (up.Length == 0)
                throw new ScpiException(-109, "Missing parameter");
            if (b.Auto != null && up == "AUTO")
                return null;
            IParameter p = o as IParameter;
            bool step = p != null && (up == "UP" || up == "DOWN") && !(o is IBooleanParameter) && !(o is IStringParameter);
            if (step)
                return up == "UP" ? (Action)p.StepUp : p.StepDown;
            if (o is IBooleanParameter)
            {
                bool value = Bool(up);
                return () => o.Value = value;
            }
            if (o is IEnumParameter)
            {
                object value = EnumValue((IEnumParameter)o, b.Map, up);
                return () => o.Value = value;
            }
            if (o is IDoubleParameter || o is IIntParameter)
            {
                double value = up == "MAX" ? Convert.ToDouble(o is IDoubleParameter ? ((IDoubleParameter)o).MaxValue : ((IIntParameter)o).MaxValue)
                    : up == "MIN" ? Convert.ToDouble(o is IDoubleParameter ? ((IDoubleParameter)o).MinValue : ((IIntParameter)o).MinValue)
                    : up == "DEF" ? Convert.ToDouble(o.DefaultValue, Inv)
                    : Number(arg, o);
                if (o is IIntParameter)
                    return () => o.Value = (int)Math.Round(value);
                return () => o.Value = value;
            }
            if (o is IStringParameter)
            {
                string value = b.Tokens != null ? Short(Token(b.Tokens, up)) : Unquote(arg.Trim());
                return () => o.Value = value;
            }
            throw new ScpiException(-200, "Not a settable parameter");
        }

        string Get(IDataObject o, Binding b)
        {
            object v = o.Value;
            if (v is bool)
                return (bool)v ? "1" : "0";
            if (o is IEnumParameter)
                return EnumText((IEnumParameter)o, b.Map);
            if (v is double)
                return Format(o is IAmplitudeParameter ? ConvertAmplitudeAndPower.FromDbm((double)v, ((IAmplitudeUnitParameter)Data["Y Axis Unit"]).Value, ((IDoubleParameter)Data["Impedance"]).Value) : (double)v);
            if (v is int)
                return ((int)v).ToString(Inv);
            if (v is string)
                return b.Quoted ? "\"" + v + "\"" : (string)v;
            if (v is ListValue)
                return string.Join(",", ((double[])((ListValue)v).ToArray()).Select(Format));
            return Convert.ToString(v, Inv);
        }

        // ---------------------------------------------------------------- values

        static bool Bool(string arg)
        {
            switch (arg.Trim().ToUpperInvariant())
            {
                case "ON": case "1": return true;
                case "OFF": case "0": return false;
                default: throw new ScpiException(-224, "Illegal parameter value");
            }
        }

        /// <summary>A number with an optional unit suffix, in the parameter's base unit.</summary>
        double Number(string arg, IDataObject target)
        {
            Match m = NumberRx.Match(arg.Trim());
            if (!m.Success)
                throw new ScpiException(-104, "Data type error");
            double x = double.Parse(m.Groups[1].Value, Inv);
            string unit = m.Groups[2].Value.ToUpperInvariant();
            if (target is IAmplitudeParameter && (unit.Length == 0 || AmplitudeUnits.ContainsKey(unit)))
                return ToDbm(x, unit.Length == 0 ? AmplitudeUnit() : unit);
            double scale;
            if (unit.Length == 0)
                return x;
            if (Scales.TryGetValue(unit, out scale))
                return x * scale;
            if (AmplitudeUnits.ContainsKey(unit))
                return x;
            throw new ScpiException(-131, "Invalid suffix");
        }

        public static string Format(double value)
        {
            return value.ToString("R", Inv);
        }

        string AmplitudeUnit()
        {
            IDataObject unit = Data != null ? Data["Y Axis Unit"] : null;
            return unit is IParameter ? ((IParameter)unit).FormattedValue.ToString().ToUpperInvariant() : "DBM";
        }

        double LgImpedance()
        {
            IDoubleParameter z = Data != null ? Data["Impedance"] as IDoubleParameter : null;
            return 10 * Math.Log10(z != null && z.Value > 0 ? z.Value : 50);
        }

        double ToDbm(double x, string unit)
        {
            double[] u;
            if (!AmplitudeUnits.TryGetValue(unit, out u))
                return x;
            double offset = u[1] + u[2] * LgImpedance();
            return u[0] == 0 ? x + offset : u[0] * Math.Log10(x * u[3]) + offset;
        }

        /// <summary>The short form of a mnemonic: its capitals and digits ("EXTernal1" gives "EXT1").</summary>
        static string Short(string mnemonic)
        {
            return Regex.Replace(mnemonic, "[a-z]", "");
        }

        static bool Matches(string token, string mnemonic)
        {
            return token == mnemonic.ToUpperInvariant() || token == Short(mnemonic).ToUpperInvariant();
        }

        static string Token(string[] tokens, string up)
        {
            string t = tokens.FirstOrDefault(m => Matches(up, m));
            if (t == null)
                throw new ScpiException(-224, "Illegal parameter value");
            return t;
        }

        static KeyValuePair<string, string>[] ParseMap(string map)
        {
            return map.Split('|').Select(e => e.Split('=')).Select(e => new KeyValuePair<string, string>(e[0], e[1])).ToArray();
        }

        /// <summary>
        /// The enum value a token names: through the binding's map, else by the members' SCPI
        /// strings (long or short form, or a unique leading part of at least four letters).
        /// </summary>
        static object EnumValue(IEnumParameter p, KeyValuePair<string, string>[] map, string up)
        {
            Type type = p.Value.GetType();
            if (map != null)
                foreach (KeyValuePair<string, string> e in map)
                    if (Matches(up, e.Key))
                        return Enum.Parse(type, e.Value);
            List<EnumMemberInfo> members = p.Members.GetEnumMemberInfo().ToList();
            EnumMemberInfo info = members.FirstOrDefault(m => Matches(up, m.SCPIString))
                ?? members.Where(m => up.Length >= 4 && m.SCPIString.ToUpperInvariant().StartsWith(up)).OrderBy(m => m.SCPIString.Length).FirstOrDefault();
            if (info == null)
                throw new ScpiException(-224, "Illegal parameter value");
            return info.EnumValue;
        }

        static string EnumText(IEnumParameter p, KeyValuePair<string, string>[] map)
        {
            long value = Convert.ToInt64(p.Value, Inv);
            if (map != null)
                foreach (KeyValuePair<string, string> e in map)
                    if (Convert.ToInt64(Enum.Parse(p.Value.GetType(), e.Value), Inv) == value)
                        return Short(e.Key);
            EnumMemberInfo info = p.Members[(Enum)p.Value];
            return info != null ? Short(info.SCPIString) : p.Value.ToString().ToUpperInvariant();
        }

        /// <summary>Splits at a separator outside quotes.</summary>
        static IEnumerable<string> Split(string text, char separator)
        {
            StringBuilder part = new StringBuilder();
            char quote = '\0';
            foreach (char ch in text)
            {
                if (quote != '\0')
                    quote = ch == quote ? '\0' : quote;
                else if (ch == '"' || ch == '\'')
                    quote = ch;
                else if (ch == separator)
                {
                    yield return part.ToString();
                    part.Length = 0;
                    continue;
                }
                part.Append(ch);
            }
            yield return part.ToString();
        }

        static string Unquote(string text)
        {
            return text.Length >= 2 && (text[0] == '"' || text[0] == '\'') && text[text.Length - 1] == text[0] ? text.Substring(1, text.Length - 2) : text;
        }

        /// <summary>
        /// A header pattern as a regular expression: each node in its long or short form with an
        /// optional numeric suffix (named "n" where the pattern says &lt;n&gt;), [nodes] optional,
        /// "A|B" alternative names.
        /// </summary>
        static Regex Compile(string pattern)
        {
            if (pattern.StartsWith("*"))
                return new Regex("^" + Regex.Escape(pattern) + "$", RegexOptions.IgnoreCase);
            StringBuilder rx = new StringBuilder("^");
            foreach (Match node in Regex.Matches(pattern, @"(\[)?:?([A-Za-z|]+)(<n>)?\]?"))
            {
                string names = string.Join("|", node.Groups[2].Value.Split('|').SelectMany(n => new[] { n.ToUpperInvariant(), Short(n).ToUpperInvariant() }).Distinct());
                string one = ":(?:" + names + ")" + (node.Groups[3].Success ? @"(?<n>\d*)" : @"\d*");
                rx.Append(node.Groups[1].Success ? "(?:" + one + ")?" : one);
            }
            return new Regex(rx.Append("$").ToString(), RegexOptions.IgnoreCase);
        }

        // ---------------------------------------------------------------- helpers of actions

        GPSAMeasurement Meas()
        {
            if (Measurement == null)
                throw new ScpiException(-200, "No measurement attached");
            return Measurement;
        }

        IParameter Param(string key)
        {
            IParameter p = Data != null ? Data[key] as IParameter : null;
            if (p == null)
                throw new ScpiException(-200, "No parameter " + key);
            return p;
        }

        static MessageService Errors()
        {
            return InstrumentServiceProvider.GetService<IMessageService>() as MessageService;
        }

        static IStateManager States()
        {
            IStateManager states = InstrumentServiceProvider.GetService<IStateManager>();
            if (states == null)
                throw new ScpiException(-200, "No state manager");
            return states;
        }

        void PostError(int code, string message)
        {
            IMessageService messages = InstrumentServiceProvider.GetService<IMessageService>();
            if (messages != null)
                messages.PostErrorMsg((ScpiStatusNumber)code, message);
        }

        static DateTime StartTime()
        {
            try
            {
                return Process.GetCurrentProcess().StartTime;
            }
            catch (Exception)
            {
                return DateTime.Now;
            }
        }

        /// <summary>Waits until no sweep is in progress (a single sweep has completed when INIT:IMM returns).</summary>
        void WaitPending()
        {
            GPSAMeasurement m = Measurement;
            if (m != null)
                m.Engine.IdleWait.WaitOne(OpcTimeout);
        }

        /// <summary>The instrument clock: the system clock plus an offset that a set moves.</summary>
        string Clock(Call c, bool date)
        {
            DateTime now = DateTime.Now + _clockOffset;
            if (c.Query)
                return date ? now.Year + "," + now.Month + "," + now.Day : now.Hour + "," + now.Minute + "," + now.Second;
            int[] f = Split(c.Args, ',').Select(s => (int)Math.Round(Number(s, null))).ToArray();
            if (f.Length != 3)
                throw new ScpiException(-109, "Missing parameter");
            DateTime target = date ? new DateTime(f[0], f[1], f[2]) + now.TimeOfDay : now.Date + new TimeSpan(f[0], f[1], f[2]);
            _clockOffset += target - now;
            return null;
        }

        string Couple(Call c)
        {
            if (c.Query)
                return Param("RbwMode").Value.Equals(true) ? "ALL" : "NONE";
            bool all = Token(new[] { "ALL", "NONE" }, c.Args.Trim().ToUpperInvariant()) == "ALL";
            foreach (string key in CoupledKeys)
            {
                IDataObject o = Data != null ? Data[key] : null;
                if (o is IParameterArray)
                    foreach (IParameter e in (IParameterArray)o)
                        e.Value = all;
                else if (o != null)
                    o.Value = all;
            }
            return null;
        }

        /// <summary>Smooths a trace's points with a running mean over TRAC:MATH:SMO:POIN points.</summary>
        string Smooth(Call c)
        {
            Match m = Regex.Match(c.Args.Trim(), @"^TRAC(?:E)?(\d*)$", RegexOptions.IgnoreCase);
            if (!m.Success)
                throw new ScpiException(-224, "Illegal parameter value");
            int n = m.Groups[1].Length > 0 ? int.Parse(m.Groups[1].Value, Inv) : 1;
            ISpectrum[] traces = Meas().Engine.UserTraceHandler.AllUserTraces;
            if (n < 1 || n > traces.Length)
                throw new ScpiException(-222, "Data out of range");
            lock (Meas().Engine)
            {
                double[] y = traces[n - 1].Y;
                double[] copy = (double[])y.Clone();
                int count = Math.Min(traces[n - 1].NumValidPoints, y.Length);
                int half = _smoothPoints.Value / 2;
                for (int i = 0; i < count; i++)
                {
                    int from = Math.Max(0, i - half), to = Math.Min(count - 1, i + half);
                    y[i] = copy.Skip(from).Take(to - from + 1).Average();
                }
            }
            Meas().Engine.DataChanged(GpsaEngine.Data.UserTraces);
            return null;
        }

        /// <summary>Amplitude correction n as "freq,ampl,freq,ampl,...".</summary>
        string CorrectionData(Call c)
        {
            IListParameter x = (IListParameter)Target(null, "AmpcorX", c.N);
            IListParameter y = (IListParameter)Target(null, "AmpcorY", c.N);
            if (c.Query)
            {
                double[] xs = (double[])x.Value.ToArray(), ys = (double[])y.Value.ToArray();
                return string.Join(",", xs.Zip(ys, (f, a) => Format(f) + "," + Format(a)));
            }
            double[] values = Split(c.Args, ',').Select(s => Number(s, null)).ToArray();
            if (values.Length % 2 != 0)
                throw new ScpiException(-109, "Missing parameter");
            x.Value = new ListValue(values.Where((v, i) => i % 2 == 0).ToArray());
            y.Value = new ListValue(values.Where((v, i) => i % 2 == 1).ToArray());
            return null;
        }

        /// <summary>The file a "NAME<n>,\"file\"" argument names, and n.</summary>
        string FileArgument(Call c, string name, out int n)
        {
            string[] args = Split(c.Args, ',').Select(s => s.Trim()).ToArray();
            Match m = Regex.Match(args[0], "^" + name + @"(\d*)$", RegexOptions.IgnoreCase);
            if (args.Length != 2 || !m.Success)
                throw new ScpiException(-224, "Illegal parameter value");
            n = m.Groups[1].Length > 0 ? int.Parse(m.Groups[1].Value, Inv) : 1;
            string file = Unquote(args[1]);
            return Path.IsPathRooted(file) ? file : Path.Combine(MmemFolder, file);
        }

        /// <summary>Stores or loads limit line n as lines of "x,upper,lower" (a missing value left empty).</summary>
        string Limits(Call c, bool store)
        {
            int n;
            string file = FileArgument(c, "LLINE", out n);
            IListParameter x = (IListParameter)Target(null, "LimitX", n);
            IListParameter upper = (IListParameter)Target(null, "LimitUpper", n);
            IListParameter lower = (IListParameter)Target(null, "LimitLower", n);
            if (store)
            {
                double[] xs = (double[])x.Value.ToArray(), us = (double[])upper.Value.ToArray(), ls = (double[])lower.Value.ToArray();
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                File.WriteAllLines(file, xs.Select((v, i) => Format(v) + "," + (i < us.Length ? Format(us[i]) : "") + "," + (i < ls.Length ? Format(ls[i]) : "")));
                return null;
            }
            if (!File.Exists(file))
                throw new ScpiException(-256, "File name not found");
            List<string[]> rows = File.ReadAllLines(file).Where(l => l.Trim().Length > 0).Select(l => l.Split(',')).ToList();
            Func<int, double[]> column = i => rows.Where(r => r.Length > i && r[i].Trim().Length > 0).Select(r => double.Parse(r[i], Inv)).ToArray();
            x.Value = new ListValue(column(0));
            upper.Value = new ListValue(column(1));
            lower.Value = new ListValue(column(2));
            return null;
        }

        /// <summary>
        /// The source of the acquisition: HARDware (the simulated input), or FILE, the trace file
        /// (lines of "x,y") that FILE:BASE (a folder, under the MMEM folder when relative) and
        /// FILE:NAME name.
        /// </summary>
        string Acquisition(Call c, string folder, string name)
        {
            GpsaEngine engine = Meas().Engine;
            if (c.Query)
                return engine.StoredInput == null ? "HARD" : "FILE";
            if (Short(Token(new[] { "HARDware", "FILE" }, c.Args.Trim().ToUpperInvariant())) == "HARD")
            {
                engine.StoredInput = null;
                return null;
            }
            string file = Path.Combine(Path.IsPathRooted(folder) ? folder : Path.Combine(MmemFolder, folder), name);
            try
            {
                engine.StoredInput = File.ReadAllLines(file).Where(l => l.Trim().Length > 0)
                    .Select(l => l.Split(',').Select(v => double.Parse(v, Inv)).ToArray()).ToArray();
            }
            catch (IOException)
            {
                throw new ScpiException(-256, "File name not found");
            }
            return null;
        }

        /// <summary>Stores trace n as lines of "x,y".</summary>
        string StoreTrace(Call c)
        {
            int n;
            string file = FileArgument(c, "TRACE", out n);
            ISpectrum[] traces = Meas().Engine.UserTraceHandler.AllUserTraces;
            if (n < 1 || n > traces.Length)
                throw new ScpiException(-222, "Data out of range");
            ISpectrum t = traces[n - 1];
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllLines(file, Enumerable.Range(0, Math.Min(t.NumValidPoints, Math.Min(t.X.Length, t.Y.Length))).Select(i => Format(t.X[i]) + "," + Format(t.Y[i])));
            return null;
        }
    }
}
