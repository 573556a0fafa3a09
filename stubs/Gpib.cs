// Stand-in for the instrument host framework: its GPIB port, an in-memory GPIB device. The
// device side is what the GPIB hook uses (R2D2StreamFilter over a Gpib488Stream: input bytes
// with EOI, replies, bus hold-off, status byte, SRQ, device clear); the controller side is for
// tests (write a message, read the reply, device clear, serial poll, SRQ).
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using Agilent.SA.ScpiServer;
using GpsaCommServer;

namespace GpsaCommServer
{
    public class SessionIdEventArgs : EventArgs { }

    public class DriverErrorEventArgs : EventArgs
    {
        public DriverErrorEventArgs(int error, string message, string operation)
        {
            Error = error;
            ErrorMessage = message;
            ErrorOperation = operation;
        }

        public int Error { get; private set; }
        public string ErrorMessage { get; private set; }
        public string ErrorOperation { get; private set; }
    }

    public class ServiceRequestEventArgs : EventArgs
    {
        public ServiceRequestEventArgs(bool requestingService)
        {
            RequestingService = requestingService;
        }

        public bool RequestingService { get; private set; }
    }
}

namespace Keysight.Ccl.Api.UI.Scpi
{
    /// <summary>A transport the SCPI server serves.</summary>
    public abstract class ScpiStream { }
}

namespace Keysight.Ccl.Api.UI.Scpi.IO
{
    public delegate void ByteReceivedCallback(short data, bool eoi);

    /// <summary>Why a read ended without data, other than the EOI of a message.</summary>
    [Flags]
    public enum EosReasons { None = 0, DeviceClear = 1, SessionTerminated = 2 }

    public enum OutputState { Complete, PartialResultAvailable, SysErrorOccured, TransportErrorOccured }

    public interface IGpibHook
    {
        int InputBufferCount { get; }
        int FromTransport(byte[] buffer, int count);
        EosReasons WhyEos();
        void ForwardEos();
        void ToScpi(string command);
        void ToScpi(byte[] command, int length);
        string QueryScpi(string query);
        OutputState QueryState { get; }
        void ToTransport(byte[] data, int length, bool endOfMessage);
        void EndOfMessageParsed();
        void WriteNewLineAndEoi();
        void Disable();
    }

    public abstract class Ieee488Stream : ScpiStream { }

    /// <summary>
    /// The GPIB bus seen from the instrument, with the controller's end. Bytes the controller
    /// writes go, one by one with their EOI flag, into the input buffer (in legacy mode) or to
    /// the SCPI dispatcher (otherwise); what the instrument sends collects in the output buffer
    /// until the controller reads it. Waits block on a monitor with a timeout.
    /// </summary>
    public class Gpib488Stream : Ieee488Stream
    {
        const int OutputLimit = 1 << 20;
        const byte Mav = 0x10;
        static readonly Encoding Latin1 = Encoding.GetEncoding(28591);

        readonly object _sync = new object();
        readonly Queue<KeyValuePair<byte, bool>> _in = new Queue<KeyValuePair<byte, bool>>();
        readonly Queue<KeyValuePair<byte, bool>> _out = new Queue<KeyValuePair<byte, bool>>();
        readonly ScpiDispatcher _dispatcher;
        EosReasons _eos;
        bool _endPending, _readerWaiting, _holdOff, _legacy, _mepe = true, _mavHandling = true;
        bool _condition, _srq;
        byte _stb, _sre;
        ByteReceivedCallback _byteReceived;

        public Gpib488Stream(ScpiDispatcher dispatcher)
        {
            _dispatcher = dispatcher;
            Address = 18;
            Timeout = TimeSpan.FromSeconds(10);
        }

        public event EventHandler<SessionIdEventArgs> DeviceClearInitiated;
        public event EventHandler<SessionIdEventArgs> DeviceClearCompleting;
        public event EventHandler<DriverErrorEventArgs> DriverError;
        public event EventHandler<ServiceRequestEventArgs> ServiceRequestChanged;

        /// <summary>The instrument's GPIB address (:SYST:COMM:GPIB:ADDR).</summary>
        public int Address { get; set; }
        /// <summary>How long a controller write may wait while the instrument holds off the bus.</summary>
        public TimeSpan Timeout { get; set; }

        public byte ServiceRequestEnableGet()
        {
            lock (_sync)
                return _sre;
        }

        public void ServiceRequestEnableSet(byte value)
        {
            ChangeStatus(0, 0, value);
        }

        public void StatusByteClearBits(byte bits)
        {
            ChangeStatus(0, bits, null);
        }

        // ------------------------------------------------------------ controller side

        public void Write(string message)
        {
            Write(Latin1.GetBytes(message), true);
        }

        /// <summary>
        /// Sends a message to the instrument, EOI on its last byte when eoi is set. In legacy mode
        /// each byte waits while the bus is held off (TimeoutException after Timeout), then goes
        /// into the input buffer and to the registered byte callback; otherwise the message is run
        /// by the SCPI dispatcher and a reply is queued for reading.
        /// </summary>
        public void Write(byte[] data, bool eoi)
        {
            bool legacy;
            lock (_sync)
            {
                legacy = _legacy;
                // Message exchange protocol: a new message discards a reply not yet read.
                if (legacy && _mepe && _out.Count > 0)
                    _out.Clear();
            }
            if (!legacy)
            {
                string reply = _dispatcher.Execute(Latin1.GetString(data));
                if (reply != null)
                    Send(Latin1.GetBytes(reply + "\n"), 0, reply.Length + 1, true);
                EndOfMessage();
                return;
            }
            for (int i = 0; i < data.Length; i++)
            {
                bool last = eoi && i == data.Length - 1;
                ByteReceivedCallback callback;
                lock (_sync)
                {
                    DateTime deadline = DateTime.UtcNow + Timeout;
                    while (_holdOff)
                        if (!Monitor.Wait(_sync, Remaining(deadline)))
                            throw new TimeoutException("GPIB write timed out: the instrument holds off the bus");
                    _in.Enqueue(new KeyValuePair<byte, bool>(data[i], last));
                    callback = _byteReceived;
                    Monitor.PulseAll(_sync);
                }
                if (callback != null)
                    callback(data[i], last);
            }
        }

        /// <summary>What the instrument sent, up to a byte with EOI; null when nothing came in time.</summary>
        public string Read(TimeSpan timeout)
        {
            byte[] bytes = ReadBytes(timeout);
            return bytes == null ? null : Latin1.GetString(bytes);
        }

        public byte[] ReadBytes(TimeSpan timeout)
        {
            List<byte> got = new List<byte>();
            DateTime deadline = DateTime.UtcNow + timeout;
            bool end = false;
            lock (_sync)
            {
                while (!end)
                {
                    while (_out.Count > 0 && !end)
                    {
                        KeyValuePair<byte, bool> b = _out.Dequeue();
                        got.Add(b.Key);
                        end = b.Value;
                    }
                    if (!end && !Monitor.Wait(_sync, Remaining(deadline)))
                        break;
                }
            }
            if (_mavHandling && OutputCount == 0 && (StatusByte & Mav) != 0)
                ChangeStatus(0, Mav, null);
            return got.Count > 0 ? got.ToArray() : null;
        }

        /// <summary>Device clear: empties both buffers, releases hold-off, ends a pending read and raises the clear events.</summary>
        public void DeviceClear()
        {
            lock (_sync)
            {
                _in.Clear();
                _out.Clear();
                _endPending = _holdOff = false;
                if (_legacy)
                    _eos |= EosReasons.DeviceClear;
                Monitor.PulseAll(_sync);
            }
            if (DeviceClearInitiated != null)
                DeviceClearInitiated(this, new SessionIdEventArgs());
            if (DeviceClearCompleting != null)
                DeviceClearCompleting(this, new SessionIdEventArgs());
        }

        /// <summary>The status byte, with bit 6 while SRQ is asserted; the poll releases SRQ.</summary>
        public byte SerialPoll()
        {
            byte value;
            bool released;
            lock (_sync)
            {
                value = (byte)(_stb | (_srq ? 0x40 : 0));
                released = _srq;
                _srq = false;
            }
            if (released && ServiceRequestChanged != null)
                ServiceRequestChanged(this, new ServiceRequestEventArgs(false));
            return value;
        }

        public bool SrqAsserted
        {
            get { lock (_sync) return _srq; }
        }

        /// <summary>Waits until SRQ is asserted.</summary>
        public bool WaitSrq(TimeSpan timeout)
        {
            return WaitFor(() => _srq, timeout);
        }

        /// <summary>
        /// Waits until the instrument has taken every byte written and waits for more, that is
        /// has handled the messages (at once outside legacy mode, once no reader still waits for
        /// the end of the legacy session).
        /// </summary>
        public bool WaitIdle(TimeSpan timeout)
        {
            return WaitFor(() => (!_legacy && (_eos == EosReasons.None || !_readerWaiting)) || (_readerWaiting && _in.Count == 0), timeout);
        }

        bool WaitFor(Func<bool> condition, TimeSpan timeout)
        {
            DateTime deadline = DateTime.UtcNow + timeout;
            lock (_sync)
            {
                while (!condition())
                    if (!Monitor.Wait(_sync, Remaining(deadline)))
                        return condition();
                return true;
            }
        }

        static TimeSpan Remaining(DateTime deadline)
        {
            TimeSpan left = deadline - DateTime.UtcNow;
            return left > TimeSpan.Zero ? left : TimeSpan.Zero;
        }

        // ------------------------------------------------------------ instrument side

        internal int InputCount { get { lock (_sync) return _in.Count; } }
        internal int OutputCount { get { lock (_sync) return _out.Count; } }
        internal byte StatusByte { get { lock (_sync) return _stb; } }

        /// <summary>
        /// Blocks until input is there. Returns up to count bytes, stopping after a byte with EOI;
        /// the next read then returns 0 once (end of message). Returns 0 while an EOS reason is
        /// pending (device clear, session end) until it is forwarded.
        /// </summary>
        internal int Receive(byte[] buffer, int count)
        {
            lock (_sync)
            {
                while (true)
                {
                    if (_eos != EosReasons.None)
                        return 0;
                    if (_endPending)
                    {
                        _endPending = false;
                        return 0;
                    }
                    if (_in.Count > 0)
                    {
                        int n = 0;
                        while (n < count && _in.Count > 0 && !_endPending)
                        {
                            KeyValuePair<byte, bool> b = _in.Dequeue();
                            buffer[n++] = b.Key;
                            _endPending = b.Value;
                        }
                        Monitor.PulseAll(_sync);
                        return n;
                    }
                    _readerWaiting = true;
                    Monitor.PulseAll(_sync);
                    Monitor.Wait(_sync);
                    _readerWaiting = false;
                }
            }
        }

        internal EosReasons Eos { get { lock (_sync) return _eos; } }

        internal void ForwardEos()
        {
            lock (_sync)
            {
                _eos = EosReasons.None;
                Monitor.PulseAll(_sync);
            }
        }

        /// <summary>Queues bytes for the controller, EOI on the last one when eoi is set.</summary>
        internal void Send(byte[] data, int offset, int length, bool eoi)
        {
            bool overflow;
            lock (_sync)
            {
                overflow = _out.Count + length > OutputLimit;
                if (!overflow)
                    for (int i = 0; i < length; i++)
                        _out.Enqueue(new KeyValuePair<byte, bool>(data[offset + i], eoi && i == length - 1));
                Monitor.PulseAll(_sync);
            }
            if (overflow && DriverError != null)
                DriverError(this, new DriverErrorEventArgs(-1, "Output buffer full, " + length + " bytes dropped", "Write"));
        }

        /// <summary>A message has been handled: with default handling, MAV shows a reply to read.</summary>
        internal void EndOfMessage()
        {
            if (_mavHandling && OutputCount > 0)
                ChangeStatus(Mav, 0, null);
        }

        internal void HoldOff(bool hold)
        {
            lock (_sync)
            {
                _holdOff = hold;
                Monitor.PulseAll(_sync);
            }
        }

        internal void SetStatusBits(byte bits)
        {
            ChangeStatus(bits, 0, null);
        }

        internal void RegisterByteReceived(ByteReceivedCallback callback)
        {
            lock (_sync)
                _byteReceived = callback;
        }

        internal void DefaultMessageAvailableHandling(bool enable)
        {
            lock (_sync)
                _mavHandling = enable;
        }

        internal void TurnOffMepe()
        {
            lock (_sync)
                _mepe = false;
        }

        /// <summary>A fresh legacy session: buffers empty, nothing pending, bytes go to the hook.</summary>
        internal void BeginLegacySession()
        {
            lock (_sync)
            {
                _in.Clear();
                _out.Clear();
                _eos = EosReasons.None;
                _endPending = _holdOff = false;
                _legacy = true;
                Monitor.PulseAll(_sync);
            }
        }

        /// <summary>Ends the legacy session: a pending read returns with SessionTerminated.</summary>
        internal void EndLegacySession()
        {
            lock (_sync)
            {
                _legacy = false;
                _mepe = true;
                _holdOff = false;
                _eos |= EosReasons.SessionTerminated;
                Monitor.PulseAll(_sync);
            }
        }

        /// <summary>
        /// Empties a buffer (1: output, else input); the host's application reaches it by
        /// reflection to clear the output buffer.
        /// </summary>
        void A(int buffer)
        {
            lock (_sync)
                (buffer == 1 ? _out : _in).Clear();
        }

        /// <summary>
        /// Changes the status byte or the service request enable mask. SRQ is asserted when a
        /// status bit enabled by the mask appears (an edge: it is not asserted again while one
        /// stays), and released by a serial poll or when the status byte is cleared to 0.
        /// </summary>
        void ChangeStatus(byte set, byte clear, byte? mask)
        {
            bool changed, srq;
            lock (_sync)
            {
                _stb = (byte)((_stb | set) & ~clear);
                if (mask.HasValue)
                    _sre = mask.Value;
                bool condition = (_stb & _sre) != 0;
                bool was = _srq;
                if (condition && !_condition)
                    _srq = true;
                else if (_stb == 0)
                    _srq = false;
                _condition = condition;
                changed = was != _srq;
                srq = _srq;
                Monitor.PulseAll(_sync);
            }
            if (changed && ServiceRequestChanged != null)
                ServiceRequestChanged(this, new ServiceRequestEventArgs(srq));
        }
    }

    /// <summary>
    /// The GPIB hook of the SCPI server: the legacy hook reads the port's bytes through it,
    /// sends its replies, drives the status byte and bus hold-off, and reaches the SCPI
    /// dispatcher with ToScpi/QueryScpi.
    /// </summary>
    public class R2D2StreamFilter : IGpibHook
    {
        const int Chunk = 65536;
        static readonly Encoding Latin1 = Encoding.GetEncoding(28591);
        readonly ScpiDispatcher _dispatcher;
        string _pendingReply = "";

        public R2D2StreamFilter(ScpiDispatcher dispatcher)
        {
            _dispatcher = dispatcher;
            GpibTransportStream = new Gpib488Stream(dispatcher);
            QueryState = OutputState.Complete;
        }

        public Gpib488Stream GpibTransportStream { get; private set; }
        public int InputBufferCount { get { return GpibTransportStream.InputCount; } }
        public OutputState QueryState { get; private set; }

        public int FromTransport(byte[] buffer, int count)
        {
            return GpibTransportStream.Receive(buffer, count);
        }

        public EosReasons WhyEos()
        {
            return GpibTransportStream.Eos;
        }

        public void ForwardEos()
        {
            GpibTransportStream.ForwardEos();
        }

        public void ToScpi(string command)
        {
            _dispatcher.Execute(command);
        }

        public void ToScpi(byte[] command, int length)
        {
            _dispatcher.Execute(Latin1.GetString(command, 0, length));
        }

        /// <summary>
        /// Runs a query and returns its reply; a long reply comes in parts, each further part
        /// fetched with an empty query while QueryState is PartialResultAvailable.
        /// </summary>
        public string QueryScpi(string query)
        {
            if (query.Length > 0)
            {
                try
                {
                    _pendingReply = _dispatcher.Execute(query) ?? "";
                }
                catch (Exception)
                {
                    _pendingReply = "";
                    QueryState = OutputState.SysErrorOccured;
                    return "";
                }
            }
            string part = _pendingReply.Length > Chunk ? _pendingReply.Substring(0, Chunk) : _pendingReply;
            _pendingReply = _pendingReply.Substring(part.Length);
            QueryState = _pendingReply.Length > 0 ? OutputState.PartialResultAvailable : OutputState.Complete;
            return part;
        }

        public void ToTransport(byte[] data, int length, bool endOfMessage)
        {
            GpibTransportStream.Send(data, 0, length, endOfMessage);
        }

        public void EndOfMessageParsed()
        {
            GpibTransportStream.EndOfMessage();
        }

        public void WriteNewLineAndEoi()
        {
            GpibTransportStream.Send(new[] { (byte)'\n' }, 0, 1, true);
        }

        public void WriteByteAndEoi(byte b)
        {
            GpibTransportStream.Send(new[] { b }, 0, 1, true);
        }

        /// <summary>Ends the legacy session; the GPIB port serves SCPI again.</summary>
        public void Disable()
        {
            GpibTransportStream.EndLegacySession();
        }

        public void DefaultMessageAvailableHandling(bool enable)
        {
            GpibTransportStream.DefaultMessageAvailableHandling(enable);
        }

        public void RegisterByteReceived(ByteReceivedCallback callback)
        {
            GpibTransportStream.RegisterByteReceived(callback);
        }

        public void HoldOffBus()
        {
            GpibTransportStream.HoldOff(true);
        }

        public void ReleaseBusHoldOff()
        {
            GpibTransportStream.HoldOff(false);
        }

        public byte ReadStatusByte()
        {
            return GpibTransportStream.StatusByte;
        }

        public void SetStatusByteBits(byte bits)
        {
            GpibTransportStream.SetStatusBits(bits);
        }

        public void ClearStatusByteBits(byte bits)
        {
            GpibTransportStream.StatusByteClearBits(bits);
        }

        public void TurnOffMepe()
        {
            GpibTransportStream.TurnOffMepe();
        }
    }
}
