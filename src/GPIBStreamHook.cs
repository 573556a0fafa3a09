using System;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

using Agilent.SA.ScpiServer;
using Agilent.SA.Application;
using Agilent.SA.GPSA;

using GpsaCommServer;
using Agilent.SA.InstInterfaces;
using Keysight.Ccl.Api.UI.Scpi.IO;
using Keysight.Ccl.Api.UI.Scpi;

namespace Agilent.SA.Rlbc
{
    public class GPIBStreamHook : StreamHook
    {
        #region constants
        /// <summary>
        /// Minimum message length before the terminator list is checked; it equals the length of
        /// "ERR?", the only terminator in _terminators.
        /// </summary>
        private int _minTermLength = 4;
        /// <summary>
        /// ASCII codes of the letters T, S, I, N and L in both cases, matched against each incoming
        /// byte by the CharReady state machine.
        /// </summary>
        private const int T_DECIMAL = 84;
        private const int t_DECIMAL = 116;
        private const int S_DECIMAL = 83;
        private const int s_DECIMAL = 115;
        private const int I_DECIMAL = 73;
        private const int i_DECIMAL = 105;
        private const int N_DECIMAL = 78;
        private const int n_DECIMAL = 110;
        private const int L_DECIMAL = 76;
        private const int l_DECIMAL = 108;
        /// <summary>
        /// When NoTerminator is set, a message whose trimmed text ends with one of these strings,
        /// in any letter case, is ended without waiting for CR, LF or EOI.
        /// </summary>
        private string[] _terminators = new string[]{"ERR?"};
        #endregion
        /// <summary>
        /// Both thresholds are 32768 bytes: CharReady holds off the bus once the input buffer count
        /// is at or above it, and receiveTransportMessage releases the bus once the count is below
        /// it.
        /// </summary>
        private static int GPIBHOLDOFFTHRESHOLD = 32768;
        private static int GPIBHOLDRELESETHRESHOLD = 32768;
        /// <summary>
        /// Static, so one state is shared by every instance; CharReady advances it byte by byte and
        /// the receive loop resets it to None when it stops on a TS.
        /// </summary>
        private static Legacy8566ByteReceivedState byteReceivedState = Legacy8566ByteReceivedState.None;
        /// <summary>
        /// Static 8566 mode flag; it changes the reply terminator, the CharReady logic, when the
        /// read loop stops, and which event is raised for an empty command.
        /// </summary>
        private static bool parse8566 = false;
        private static object holdOffSync = new object();

        private bool _inBinaryState;

        public bool InBinaryState
        {
            get
            {
                return _inBinaryState;
            }
            private set { _inBinaryState = value; }
        }
        /// <summary>
        /// In 8566 mode replies always end with CR LF and the setter has no effect; otherwise the
        /// stored terminator is used and changed.
        /// </summary>
        public string terminator
        {
            get
            {
                return parse8566 ? "\r\n" : m_terminator;
            }
            set
            {
                if (!parse8566)
                    m_terminator = value;
            }
        }


        public IScpiServer CurrentScpiServer
        {
            get
            {
                return _scpiServer;
            }
        }

        /// <summary>
        /// Null when the server's GpibHook is not an R2D2StreamFilter; every caller checks for that
        /// and only logs that the GPIB-only feature was skipped.
        /// </summary>
        public R2D2StreamFilter CurrentR2D2StreamFilter
        {
            get
            {
                return _scpiServer.GpibHook as R2D2StreamFilter;
            }
        }

        public Gpib488Stream CurrentGpib488Stream
        {
            get
            {
                var stream = CurrentR2D2StreamFilter;

                if (stream == null)
                    return null;

                return stream.GpibTransportStream;
            }
        }

        /// <summary>
        /// False when the server is not the concrete ScpiServer type, in which case hook setup,
        /// hold-off and status byte calls do nothing.
        /// </summary>
        public bool GpibStreamEnabled
        {
            get
            {
                var InternalScpi = _scpiServer as Agilent.SA.ScpiServer.ScpiServer;

                if (InternalScpi == null)
                    return false;

                return InternalScpi.GpibServerAvailable;
            }
        }

        /// <summary>
        /// Handlers are built once and kept so that releaseHooks can unsubscribe the same delegate
        /// instances that connectHooks subscribed.
        /// </summary>
        EventHandler<SessionIdEventArgs> GpibDeviceClearInitiatedDelegate;
        EventHandler<SessionIdEventArgs> GpibDeviceClearCompletingDelegate;
        EventHandler<DriverErrorEventArgs> gpibDriverError;
        EventHandler<ServiceRequestEventArgs> gpibServiceRequest;
        IScpiServer _scpiServer;

        /// <summary>
        /// Cleared at the start of each received message and set by WriteBytes when it sends EOM
        /// before an EOI reply, so the receive path does not send EOM a second time.
        /// </summary>
        bool messageUnitParsed;
        /// <summary>
        /// Raised in 8566 mode, with a null sender, in place of MessageReady for a command that is
        /// empty or only ";".
        /// </summary>
        public event MessageReady dummyMessageReady;
        protected void RaiseDummyMessageReady(DateTime stamp)
        {
            if (dummyMessageReady != null)
                dummyMessageReady(null, stamp);
        }

        public GPIBStreamHook(IScpiServer scpiServer)
        {
            _scpiServer = scpiServer;

            response = new StringBuilder();
            message = new StringBuilder();
            messageByte = new System.Collections.Generic.List<byte>();

            GpibDeviceClearInitiatedDelegate = new EventHandler<SessionIdEventArgs>(OnGpibDeviceClearInitiated);
            GpibDeviceClearCompletingDelegate = new EventHandler<SessionIdEventArgs>(OnGpibDeviceClearCompleting);
            gpibDriverError = new EventHandler<DriverErrorEventArgs>(gpibDriverErrorDetected);
            gpibServiceRequest = new EventHandler<ServiceRequestEventArgs>(gpibServiceRequestDetected);
        }
        #region GPIB stream communication
        /// <summary>
        /// Resets the ready signal, hooks the driver events, then starts a reader thread unless one
        /// is still running for an attached session.
        /// </summary>
        public override int AttachToStream()
        {
            m_StreamReady.Reset();
            connectHooks();
            // A reader that was released or has taken the end of the last session is on its way
            // out; it is waited for, so that the check below starts a new one.
            Thread oldThread = hookThread;
            if (oldThread != null && !isAttached)
                oldThread.Join();
            // Set before the thread starts, because threadEntry exits its loop as soon as it sees
            // isAttached false.
            isAttached = true;
            if (hookThread == null)
            {
                hookThreadStart = new ThreadStart(threadEntry);
                hookThread = new Thread(hookThreadStart);
                hookThread.Name = "R2D2StreamHookThread"; // Named thread for debug!
                hookThread.Start();
            }
            return 0;
        }

        /// <summary>
        /// Does not wait for the reader thread; that thread ends after its current read returns,
        /// and the next AttachToStream joins it.
        /// </summary>
        public override int ReleaseFromStream()
        {
            isAttached = false;
            releaseHooks();
            m_StreamReady.Reset();
            return 0;
        }

        private void OnGpibDeviceClearInitiated(object sender, SessionIdEventArgs e)
        {
            TextFileLog.LogState("StreamHook: Device Clear Initiated", DateTime.Now);
            RaiseDeviceClearInitiated(DateTime.Now);
        }

        private void OnGpibDeviceClearCompleting(object sender, SessionIdEventArgs e)
        {
            TextFileLog.LogState("StreamHook: Device Clear Completing", DateTime.Now);
            RaiseDeviceClearCompleting(DateTime.Now);
        }

        private void gpibDriverErrorDetected(object sender, DriverErrorEventArgs e)
        {
            // Error code, message and operation are concatenated directly into the text of the
            // stored exception.
            lastError = new Exception(e.Error
                + e.ErrorMessage
                + e.ErrorOperation);
            RaiseErrorDetected();
        }

        /// <summary>
        /// Tracks the last service request state; on a change from requesting to not requesting,
        /// all eight status byte bits are cleared.
        /// </summary>
        private void gpibServiceRequestDetected(object sender, ServiceRequestEventArgs e)
        {
            bool oldIsSrq = m_bIsSrq;
            m_bIsSrq = e.RequestingService;

            if (oldIsSrq && !m_bIsSrq)
                CurrentR2D2StreamFilter.GpibTransportStream.StatusByteClearBits((byte)0xFF);
        }

        bool m_bIsSrq = false;

        /// <summary>
        /// Reads one message per loop pass while attached; any exception ends the thread and is
        /// reported through lastError, and the finally block clears hookThread so the next
        /// AttachToStream starts a new thread.
        /// </summary>
        private void threadEntry()
        {

            try
            {
                while (isAttached)
                {
                    if (CurrentR2D2StreamFilter != null)
                        CurrentR2D2StreamFilter.TurnOffMepe();
                    else
                        TextFileLog.LogState("GPIB only feature was skipped,The client program was connected via [VXI-11 | Socket | USB]", DateTime.Now);

                    receiveTransportMessage();
                }


            }
            catch (Exception e)
            {
                lastError = e;
                RaiseErrorDetected();
            }
            finally
            {
                m_StreamReady.Reset();
                hookThread = null;
            }
        }

        /// <summary>
        /// Always returns 1. Hooks are released first so handlers are never subscribed twice, then
        /// the filter's default message handling is turned off and CharReady is registered to see
        /// every incoming byte.
        /// </summary>
        private int connectHooks()
        {
            if (!GpibStreamEnabled)
                return 1;

            releaseHooks();

            if (CurrentR2D2StreamFilter != null)
            {
                CurrentR2D2StreamFilter.DefaultMessageAvailableHandling(false);

                CurrentGpib488Stream.DeviceClearInitiated += GpibDeviceClearInitiatedDelegate;
                CurrentGpib488Stream.DeviceClearCompleting += GpibDeviceClearCompletingDelegate;
                CurrentGpib488Stream.DriverError += gpibDriverError;
                CurrentGpib488Stream.ServiceRequestChanged += gpibServiceRequestDetected;

                CurrentR2D2StreamFilter.RegisterByteReceived(new ByteReceivedCallback(CharReady));
            }
            else
            {
                TextFileLog.LogState("GPIB only feature was skipped,The client program was connected via [VXI-11 | Socket | USB]", DateTime.Now);
            }

            return 1;
        }

        /// <summary>
        /// Reverses connectHooks: unsubscribes the driver events, clears the byte callback and
        /// turns the filter's default message handling back on; always returns 1.
        /// </summary>
        private int releaseHooks()
        {
            if (!GpibStreamEnabled)
                return 1;

            if (CurrentR2D2StreamFilter != null)
            {
                CurrentGpib488Stream.DeviceClearInitiated -= GpibDeviceClearInitiatedDelegate;
                CurrentGpib488Stream.DeviceClearCompleting -= GpibDeviceClearCompletingDelegate;
                CurrentGpib488Stream.DriverError -= gpibDriverError;
                CurrentGpib488Stream.ServiceRequestChanged -= gpibServiceRequestDetected;

                CurrentR2D2StreamFilter.RegisterByteReceived(null);
                CurrentR2D2StreamFilter.DefaultMessageAvailableHandling(true);
            }
            else
            {
                TextFileLog.LogState("GPIB only feature was skipped,The client program was connected via [VXI-11 | Socket | USB]", DateTime.Now);
            }

            return 1;
        }

        /// <summary>
        /// Assembles one command: reads the first byte, then reads until EOI, CR or LF, a matching
        /// terminator, or (in 8566 mode) a TS, and raises the message event. A zero-byte first read
        /// means end of stream; its reason decides whether the session ends or EOS is forwarded.
        /// </summary>
        private void receiveTransportMessage() // Work over the GPIB
        {
            messageUnitParsed = false;
            m_StreamReady.Set();

            // Outside 8566 mode, a hold-off left from a full buffer is lifted once the buffer has
            // drained below the threshold; in 8566 mode the hold-off that CharReady set on TS is
            // not released here.
            if (_scpiServer.GpibHook.InputBufferCount < GPIBHOLDRELESETHRESHOLD && !Parse8566)
            {
                TextFileLog.LogState("StreamHook: Releasing Bus. bCount = " + _scpiServer.GpibHook.InputBufferCount.ToString(), DateTime.Now);

                if (CurrentR2D2StreamFilter != null)
                    CurrentR2D2StreamFilter.ReleaseBusHoldOff();
                else
                    TextFileLog.LogState("GPIB only feature was skipped,The client program was connected via [VXI-11 | Socket | USB]", DateTime.Now);
            }

            EosReasons eosReason;
            // Reads at most one byte into inBuffGPIB; every later read in this method also takes
            // one byte at a time.
            int bytesRead = _scpiServer.GpibHook.FromTransport(inBuffGPIB,1);
            TextFileLog.LogState("StreamHook: FirstRead " + bytesRead.ToString() + " " + inBuffGPIB[0].ToString(), DateTime.Now);

            if (bytesRead == 0)
            {
                eosReason = _scpiServer.GpibHook.WhyEos();
                // A terminated session clears isAttached, so both this method's loop and the
                // thread loop end.
                if ((eosReason & EosReasons.SessionTerminated) != 0)
                    isAttached = false;

                // When the reason is None nothing more is done and the thread loop simply reads
                // again.
                if (eosReason != EosReasons.None)   // Why EOS can return DeviceClear
                {
                    TextFileLog.LogState("StreamHook: ForwardEos!", DateTime.Now);
                    _scpiServer.GpibHook.ForwardEos(); // Added to prevent infinite while loop below.
                    return; // Device clear is serviced elsewhere       
                }
            }
            else
            {
                // Starts a new message from the first byte; a CR or LF becomes a space.
                message.Length = 0;
                AppendChar(message, inBuffGPIB);

                TextFileLog.LogState("StreamHook: First InputBuffer Count " + _scpiServer.GpibHook.InputBufferCount.ToString(), DateTime.Now);
                while (isAttached)
                {
                    // Checked before each further read, so in 8566 mode the message stops right
                    // after a TS not preceded by I, L or N; e.g. "IP;TS" stops after the S, but
                    // "ITS" does not.
                    if (parse8566 && regexTsHoldOff.Match(message.ToString().ToUpper()).Success)
                    {
                        byteReceivedState = Legacy8566ByteReceivedState.None;
                        break;
                    }
                    bytesRead = _scpiServer.GpibHook.FromTransport(inBuffGPIB,1);
                    TextFileLog.LogState("StreamHook: Reading " + inBuffGPIB[0].ToString(), DateTime.Now);
                    // A zero-byte read marks the end of the message and also ends any binary
                    // block.
                    if (bytesRead == 0) // End
                    {
                        InBinaryState = false;

                        TextFileLog.LogState("StreamHook: EOI Detected", DateTime.Now);
                        break;
                    }
                    else
                    {
                        // Inside a block every byte, CR and LF included, is kept raw in
                        // messageByte.
                        if (InBinaryState)
                        {
                            messageByte.Add(inBuffGPIB[0]);
                            continue;
                        }

                        // Outside a block, CR or LF ends the command and is not added to it.
                        if (inBuffGPIB[0] == '\n' || inBuffGPIB[0] == '\r') // next command...
                        {
                            TextFileLog.LogState("StreamHook: Terminator Detected", DateTime.Now);
                            break;
                        }

                        // Tested before the current byte is appended: once the text so far ends
                        // with a block header such as "TRA #A", the current byte is the first byte
                        // of the block, so messageByte is restarted with it.
                        if (ReceivedBlockAOrBlockI())
                        {
                            InBinaryState = true;
                            messageByte.Clear();
                            messageByte.Add(inBuffGPIB[0]);
                            continue;
                        }
                        AppendChar(message, inBuffGPIB);
                        // E.g. with NoTerminator set, "SYST:ERR?" ends here after its last "?",
                        // without CR, LF or EOI.
                        if (NoTerminator && message.Length >= _minTermLength
                            && Array.Exists(_terminators, term => message.ToString().Trim().EndsWith(term, StringComparison.CurrentCultureIgnoreCase)))
                        {
                            break;
                        }
                    }
                    TextFileLog.LogState("StreamHook: Next InputBuffer Count " + _scpiServer.GpibHook.InputBufferCount.ToString(), DateTime.Now);
                }
                TextFileLog.LogState("StreamHook: Parsing " + message.ToString().Trim(), DateTime.Now);

                string cmd = message.ToString().Trim();
                // In 8566 mode an empty command or a lone ";" raises the dummy event instead, and
                // messageUnitParsed is cleared so EOM is still sent below.
                if (parse8566)
                {
                    if (message.ToString().Trim() != ";" & message.ToString().Trim() != "")
                        RaiseMessageReady(new Tuple<string, System.Collections.Generic.List<byte>>(cmd, messageByte), DateTime.Now);
                    else
                    {
                        RaiseDummyMessageReady(DateTime.Now);
                        messageUnitParsed = false;
                    }
                }
                else
                    RaiseMessageReady(new Tuple<string, System.Collections.Generic.List<byte>>(cmd, messageByte), DateTime.Now);
                // EOM is sent here only if WriteBytes did not already send it with an EOI reply
                // while this message was being handled.
                if (!messageUnitParsed)
                {
                    _scpiServer.GpibHook.EndOfMessageParsed();
                    TextFileLog.LogState("StreamHook: Sending EOM()", DateTime.Now);
                }
            }
        }

        /// <summary>
        /// Trims and upper-cases the text, drops a trailing "#A" or "#I", trims again and checks
        /// for TRA or TRB; e.g. "tra #a" gives true, "TRC#A" gives false.
        /// </summary>
        private bool ReceivedBlockAOrBlockI()
        {
            var msg = message.ToString().Trim().ToUpper();
            if (msg.EndsWith("#A") || msg.EndsWith("#I"))
            {
                msg = msg.Substring(0, msg.Length - 2).Trim();
                if (msg.EndsWith("TRA") || msg.EndsWith("TRB")) return true;
            }
            return false;
        }

        /// <summary>
        /// Appends one byte decoded with the ascii encoding, except that CR or LF is appended as a
        /// space.
        /// </summary>
        private void AppendChar(System.Text.StringBuilder sb, byte[] c)
        {
            if (c[0] == '\n' || c[0] == '\r')
            {
                sb.Append(" ");
            }
            else
            {
                sb.Append(ascii.GetString(c, 0, 1));
            }
        }
        #endregion

        #region Query and command calls
        public override void ToScpi(string command)
        {
            // A newline is appended so the server sees a complete command.
            _scpiServer.GpibHook.ToScpi(command + "\n");
        }

        public override void ToScpi(byte[] command)
        {
            _scpiServer.GpibHook.ToScpi(command, command.Length);
        }

        /// <summary>
        /// Appends a newline to the query and keeps calling with an empty query while a partial
        /// result is available, joining the parts. Returns "" on a transport or system error state,
        /// or after an exception, which is stored in lastError and reported.
        /// </summary>
        public override string QueryScpi(string query)
        {
            response.Length = 0;
            try
            {
                response.Append(_scpiServer.GpibHook.QueryScpi(query + "\n"));

                while (_scpiServer.GpibHook.QueryState == OutputState.PartialResultAvailable)
                {
                    response.Append(_scpiServer.GpibHook.QueryScpi(""));
                }

                if (_scpiServer.GpibHook.QueryState == OutputState.TransportErrorOccured ||
                    _scpiServer.GpibHook.QueryState == OutputState.SysErrorOccured)
                    return "";

                return response.ToString().Trim();
            }
            catch (Exception e)
            {
                lastError = e;
                RaiseErrorDetected();
                return "";
            }
        }
        #endregion

        #region Output data
        public override void ToTransport(byte[] data, int length)
        {
            WriteBytes(data, length);
        }

        /// <summary>
        /// Appends the current terminator (CR LF in 8566 mode), encodes into outBuff, and writes
        /// message.Length bytes, one byte per character.
        /// </summary>
        public override void ToTransport(string message)
        {
            message += terminator;;
            ascii.GetBytes(message, 0, message.Length, outBuff, 0);
            WriteBytes(outBuff, message.Length);
        }

        /// <summary>
        /// With assertEOI, all bytes but the last are written without EOI, EOM is sent and
        /// messageUnitParsed set, then the last byte goes out with EOI. Without an R2D2 filter, a
        /// multi-byte write does not write the last byte itself; WriteNewLineAndEoi is called
        /// instead.
        /// </summary>
        private void WriteBytes(byte[] data, int length)
        {
            if (length == 0)
                return;

            if (length == 1)
            {
                if (assertEOI)
                {
                    _scpiServer.GpibHook.EndOfMessageParsed(); // Tells instrument to parse
                    messageUnitParsed = true;
                    if (CurrentR2D2StreamFilter != null)
                        CurrentR2D2StreamFilter.WriteByteAndEoi(data[0]);
                    else
                        TextFileLog.LogState("GPIB only feature was skipped,The client program was connected via [VXI-11 | Socket | USB]", DateTime.Now);
                }
                else
                {
                    _scpiServer.GpibHook.ToTransport(data, 1, false);
                }
                return;
            }
            else
            {
                if (assertEOI)
                {
                    _scpiServer.GpibHook.ToTransport(data, length - 1, false);
                    _scpiServer.GpibHook.EndOfMessageParsed(); // Tells instrument to parse
                    TextFileLog.LogState("StreamHook: Sending EOM()", DateTime.Now);
                    messageUnitParsed = true;
                    if (CurrentR2D2StreamFilter != null)
                        CurrentR2D2StreamFilter.WriteByteAndEoi(data[length - 1]);
                    else
                    {
                        _scpiServer.GpibHook.WriteNewLineAndEoi();
                        TextFileLog.LogState("GPIB only feature was skipped,The client program was connected via [VXI-11 | Socket | USB]", DateTime.Now);
                    }
                }
                else
                {
                    _scpiServer.GpibHook.ToTransport(data, length, false);
                }
            }
        }
        #endregion
        #region HoldOff and ReleaseBus implementation
        /// <summary>
        /// Per-byte callback from the stream filter. In 8566 mode it tracks a TS that is not
        /// preceded by I, N or L: "T" then "S" holds off the bus. I, N or L sets CommandCancel,
        /// after which a T resets to None, so "ITS" never holds off. Outside 8566 mode it holds off
        /// only when the input buffer reaches the threshold.
        /// </summary>
        private void CharReady(short data, bool eoi)
        {
            if (parse8566)
            {
                switch (data)
                {
                    case S_DECIMAL:
                    case s_DECIMAL:
                        if (byteReceivedState == Legacy8566ByteReceivedState.Ts)
                        {
                            HoldOffBus();
                            byteReceivedState = Legacy8566ByteReceivedState.TsHutOff;
                        }
                        else
                            byteReceivedState = Legacy8566ByteReceivedState.None;
                        break;

                    case T_DECIMAL:
                    case t_DECIMAL:
                        if (byteReceivedState == Legacy8566ByteReceivedState.None)
                            byteReceivedState = Legacy8566ByteReceivedState.Ts;
                        else
                            byteReceivedState = Legacy8566ByteReceivedState.None;
                        break;

                    case I_DECIMAL:
                    case i_DECIMAL:
                    case N_DECIMAL:
                    case n_DECIMAL:
                    case L_DECIMAL:
                    case l_DECIMAL:
                        byteReceivedState = Legacy8566ByteReceivedState.CommandCancel;
                        break;

                    default:
                        byteReceivedState = Legacy8566ByteReceivedState.None;
                        break;
                }
            }
            else
            {
                byteReceivedState = Legacy8566ByteReceivedState.None;
                if (_scpiServer.GpibHook.InputBufferCount >= GPIBHOLDOFFTHRESHOLD)
                {
                    TextFileLog.LogState("StreamHook: Holding Bus. bCount = " + _scpiServer.GpibHook.InputBufferCount.ToString(), DateTime.Now);
                    HoldOffBus();
                }
            }
        }
        private void CharReadyNull(short data, bool eoi)
        {
        }

        public bool BusHoldOffEnabled
        {
            get { return enableBusHoldOff; }
            // Turning hold-off off also clears the pattern to an empty string.
            set
            {
                enableBusHoldOff = value;
                if (!enableBusHoldOff)
                    busHoldOffPattern = "";
            }
        }
        public string BusHoldOffPattern
        {
            get { return busHoldOffPattern; }
            set { busHoldOffPattern = value; }
        }
        static private Regex regexTsHoldOff = new Regex(@"(?<![I|L|N])TS"); // Any TS that is not preceeded by I, L or N
        /// <summary>
        /// Does nothing when the GPIB server is not available; without an R2D2 filter only a log
        /// line is written.
        /// </summary>
        public override void HoldOffBus()
        {
            if (!GpibStreamEnabled)
                return;

            if (CurrentR2D2StreamFilter != null)
                CurrentR2D2StreamFilter.HoldOffBus();
            else
                TextFileLog.LogState("GPIB only feature was skipped,The client program was connected via [VXI-11 | Socket | USB]", DateTime.Now);
        }

        public override void ReleaseBus()
        {
            if (!GpibStreamEnabled)
                return;

            if (CurrentR2D2StreamFilter != null)
                CurrentR2D2StreamFilter.ReleaseBusHoldOff();
            else
                TextFileLog.LogState("GPIB only feature was skipped,The client program was connected via [VXI-11 | Socket | USB]", DateTime.Now);
        }
        #endregion

        #region StatusByte and SRQ
        /// <summary>
        /// Reads 0 when the GPIB server is not available or there is no R2D2 filter.
        /// </summary>
        public override byte StatusByte
        {
            get
            {
                if (!GpibStreamEnabled)
                    return 0x00;

                if (CurrentR2D2StreamFilter != null)
                    return CurrentR2D2StreamFilter.ReadStatusByte();

                TextFileLog.LogState("GPIB only feature was skipped,The client program was connected via [VXI-11 | Socket | USB]", DateTime.Now);
                return 0x00;
            }
            set
            {
                if (!GpibStreamEnabled)
                    return;

                // Setting value bits then clearing its complement makes the status byte equal
                // value exactly; e.g. 0x40 sets 0x40 and clears 0xBF.
                lock (Sync)
                {
                    if (CurrentR2D2StreamFilter != null)
                    {
                        CurrentR2D2StreamFilter.SetStatusByteBits(value);
                        CurrentR2D2StreamFilter.ClearStatusByteBits((byte)(~value));
                    }
                    else
                    {
                        TextFileLog.LogState("GPIB only feature was skipped,The client program was connected via [VXI-11 | Socket | USB]", DateTime.Now);
                    }
                }
            }
        }
        /// <summary>
        /// Reads and writes the service request enable mask of the GPIB transport; reads 0 when
        /// unavailable.
        /// </summary>
        public override byte StatusByteMask
        {
            get
            {
                if (!GpibStreamEnabled)
                    return 0x00;

                if (CurrentR2D2StreamFilter != null)
                {
                    return CurrentR2D2StreamFilter.GpibTransportStream.ServiceRequestEnableGet();
                }
                else
                {
                    TextFileLog.LogState("GPIB only feature was skipped,The client program was connected via [VXI-11 | Socket | USB]", DateTime.Now);
                }
                return 0x00;
            }
            set
            {
                if (!GpibStreamEnabled)
                    return;

                if (CurrentR2D2StreamFilter != null)
                {
                    CurrentR2D2StreamFilter.GpibTransportStream.ServiceRequestEnableSet(value);
                }
                else
                {
                    TextFileLog.LogState("GPIB only feature was skipped,The client program was connected via [VXI-11 | Socket | USB]", DateTime.Now);
                }
            }
        }
        /// <summary>
        /// Temporarily enables the given bits in the mask, writes 0 then the ORed status byte, and
        /// restores the mask. E.g. mask 0x00, status 0x10, bits 0x40: mask 0x40, status 0x00,
        /// status 0x50, mask 0x00. The nested lock in the StatusByte setter re-enters on the same
        /// thread.
        /// </summary>
        public override void RaiseSRQ(byte bits)
        {
            lock (Sync)
            {
                TextFileLog.LogState("StreamHook: Raising SRQ", DateTime.Now);
                byte origStatusByteMask = StatusByteMask;
                byte origStatusByte = StatusByte;
                byte newStatusByte = (byte)(origStatusByte | bits);
                byte statusByteMask = (byte)(origStatusByteMask | bits);
                StatusByteMask = statusByteMask;
                StatusByte = 0x00; // R2D2GpibStream filter will not raise SRQ if previous state was SRQ!
                StatusByte = newStatusByte;
                StatusByteMask = origStatusByteMask;
            }
        }
        #endregion

        /// <summary>
        /// Backed by the static field, so a change here is seen by every instance and by CharReady.
        /// </summary>
        public Legacy8566ByteReceivedState ByteReceivedState
        {
            get { return byteReceivedState; }
            set { byteReceivedState = value; }
        }
        /// <summary>
        /// Backed by the static field; setting it on one instance switches 8566 parsing for all of
        /// them.
        /// </summary>
        public bool Parse8566
        {
            get { return parse8566; }
            set { parse8566 = value; }
        }

    }
}
