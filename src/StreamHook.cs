/*
 * Supplies the default IStreamHook behaviour that concrete transports build on: the virtual
 * transport operations do nothing here, except that AttachToStream and ReleaseFromStream return 1
 * and QueryScpi returns an empty string. The status byte and its mask are plain stored bytes that
 * LegacyStatusByte reads and writes through the interface while holding the Sync object. Incoming
 * messages, device clears, triggers, status pushes and errors reach listeners through events, each
 * raised by a protected method that a subclass calls.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;

using Agilent.Sa.System;
using Agilent.SA.MessageCatalog;

namespace Agilent.SA.Rlbc
{
	/// <summary>
	/// Base implementation of IStreamHook.
	/// </summary>
	public class StreamHook : IStreamHook
    {
        
		#region private variables

		/// <summary>
		/// Each instance allocates its input and output buffers at this size, 131072 bytes apiece.
		/// </summary>
		protected static int BUFFERSIZE = 131072;
		protected byte[] inBuff = new byte[BUFFERSIZE];
		protected byte[] inBuffGPIB = new byte[1];
		protected byte[] nullBuff = new byte[1];
		protected byte[] outBuff = new byte[BUFFERSIZE];
		protected System.Text.Encoding ascii = System.Text.Encoding.ASCII;
		protected System.Exception lastError = null;
		/// <summary>
		/// The terminator starts as a newline, EOI assertion on and NoTerminator off; apart from
		/// the property getters, this class only stores these values and never acts on them.
		/// </summary>
		protected string m_terminator = "\n";
		protected bool assertEOI = true;
        protected bool _noTerminator = false;

		/// <summary>
		/// Static, so one hook thread, attach flag and stream-ready event are shared by every
		/// StreamHook instance; the event starts unsignaled.
		/// </summary>
		protected static Thread hookThread = null;
		protected static ThreadStart hookThreadStart;
		protected static bool isAttached = false;
		protected static ManualResetEvent m_StreamReady = new ManualResetEvent(false);

		/// <summary>
		/// Not initialized here, so these stay null until something assigns them.
		/// </summary>
		protected System.Text.StringBuilder response;
		protected System.Text.StringBuilder message;
		protected List<byte> messageByte;

		#endregion

        #region IStreamHook Members

        public string terminator
        {
            get
            {
                return m_terminator;
            }
            set
            {
                m_terminator = value;
            }
        }

        #region Bus Hold Off 
        // Bus hold-off locks out scpi bytes sent to the parser while this value is set to true.
        private object syncObject = new Object();

        /// <summary>
        /// The lock object LegacyStatusByte takes around each status byte read-modify-write;
        /// anything else that touches StatusByte or StatusByteMask needs the same lock so updates
        /// are not lost.
        /// </summary>
        public object Sync
        {
            get
            {
                return syncObject;
            }
        }
        /// <summary>
        /// The hold-off flag and pattern are only stored here; HoldOffBus and ReleaseBus are empty,
        /// so nothing in this class acts on them.
        /// </summary>
        protected bool enableBusHoldOff = false;

        public bool BusHoldOffEnabled
        {
            get { return enableBusHoldOff; }
            set { enableBusHoldOff = value; }
        }

        protected string busHoldOffPattern = "";

        public string BusHoldOffPattern
        {
            get { return busHoldOffPattern; }
            set { busHoldOffPattern = value; }
        }

        public virtual void HoldOffBus()
        {
        }
        public virtual void ReleaseBus()
        {
        }
        #endregion

        public bool NoTerminator
        {
            get { return _noTerminator; }
            set { _noTerminator = value; }
        }

        /// <summary>
        /// Plain stored bytes with no hardware access; a subclass can override these virtual
        /// properties to reach a real register, which LegacyStatusByte then reads and writes under
        /// Sync.
        /// </summary>
        public virtual byte StatusByte
        {
            get { return statusByte; }
            set { statusByte = value; }
        }
        protected byte statusByte;

        public virtual byte StatusByteMask
        {
            get { return statusByteMask; }
            set { statusByteMask = value; }
        }
        protected byte statusByteMask;

        public System.Exception LastError
        {
            get { return lastError; }
        }

        /// <summary>
        /// Returns 1 without doing anything; a subclass overrides this and ReleaseFromStream to
        /// attach to and detach from a real stream.
        /// </summary>
        public virtual int AttachToStream()
        {
            return 1;
        }

        public virtual int ReleaseFromStream()
        {
            return 1;
        }

        public virtual void ToScpi(string command)
        {
        }

        public virtual void ToScpi(byte[] command)
        {
        }

        /// <summary>
        /// Returns an empty string rather than null, so callers can use the result without a null
        /// check.
        /// </summary>
        public virtual string QueryScpi(string query)
        {
            return "";
        }

        /// <summary>
        /// Empty here; LegacyStatusByte.RaiseSQR calls it under Sync with the bits to signal.
        /// </summary>
        public virtual void RaiseSRQ(byte bits)
        {
        }

        public virtual void ToTransport(byte[] data, int length)
        {            
        }
        public virtual void ToTransport(string data)
        {
        }

        // Notifications
        /// <summary>
        /// Fires when data is received from the interface that is to be sent to the parser.
        /// </summary>
        public event MessageReady transportMessageReady;
        /// <summary>
        /// Each Raise method tests its event for listeners and invokes it on the caller's thread;
        /// with no subscribers nothing happens.
        /// </summary>
        protected void RaiseMessageReady(
            System.Tuple<string, List<byte>> data,
            DateTime stamp
            )
        {
            if (transportMessageReady != null)
            {
                transportMessageReady(data, stamp);
            }
        }

        /// <summary>
        /// Device Clear has been initiated. Pending commands should be cleared.
        /// </summary>
        public event DeviceClear DeviceClearInitiated;
        protected void RaiseDeviceClearInitiated(DateTime stamp)
        {
            if (DeviceClearInitiated != null)
            {
                DeviceClearInitiated(stamp);
            }
        }

        /// <summary>
        /// Device Clear has completed. All pending commands should have been cleared.
        /// </summary>
        public event DeviceClear DeviceClearCompleting;
        protected void RaiseDeviceClearCompleting(DateTime stamp)
        {
            if (DeviceClearCompleting != null)
            {
                DeviceClearCompleting(stamp);
            }
        }

        /// <summary>
        /// External trigger has been detected
        /// </summary>
        public event TriggerSet triggerDetected;
        protected void RaiseTriggerDetected(DateTime stamp)
        {
            if (triggerDetected != null)
            {
                triggerDetected(stamp);
            }
        }

        /// <summary>
        /// Push any status bytes to the port
        /// </summary>
        public event PushStatusByte pushStatusByte;
        protected void RaisePushStatusByte(DateTime stamp)
        {
            if (pushStatusByte != null)
            {
                pushStatusByte(stamp);
            }
        }

        /// <summary>
        /// Unlike the other events this one uses EventHandler, passing this hook as sender and
        /// empty event args.
        /// </summary>
        public event EventHandler errorDetected;
        protected void RaiseErrorDetected()
        {
            if (errorDetected != null)
            {
                errorDetected(this, EventArgs.Empty);
            }
        }

        #endregion
    }
}
