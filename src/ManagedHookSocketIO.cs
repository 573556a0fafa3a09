namespace Agilent.SA.Rlbc
{
    using System;
    using System.Collections.Generic;
    using System.Net.Sockets;
    using System.Security.AccessControl;
    using System.Security.Principal;

    /// <summary>
    /// Selects the bus the hook serves, either the legacy GPIB interface or a network socket.
    /// </summary>
    public enum StreamType { GPIB, Network };

    /// <summary>
    /// The tuple pairs a message text with its raw bytes, and the time stamp records when it
    /// arrived.
    /// </summary>
    public delegate void MessageReady(Tuple<string, List<byte>> message, DateTime timeStamp);

    public delegate void TriggerSet(DateTime timeStamp);
    public delegate void DeviceClear(DateTime timeStamp);
    /// <summary>
    /// Handlers receive only a time stamp, so they must read the current status from StatusByte.
    /// </summary>
    public delegate void PushStatusByte(DateTime timeStamp);

    /// <summary>
    /// Interface through which Remote Language Compatibility messages are received and answered.
    /// </summary>
    public interface IStreamHook
    {
        /// <summary>
        /// Returns an object used internally to synchronize the initiation of a response to a query.
        /// </summary>
        object Sync { get; }

        /// <summary>
        /// Indicates whether bus hold-off is enabled.
        /// </summary>
        bool BusHoldOffEnabled { get; set; }

        /// <summary>
        /// Command that, when received while bus hold-off is enabled, stops bus hold-off.
        /// </summary>
        string BusHoldOffPattern { get; set; }

        /// <summary>
        /// Prevents query responses from being delivered to client until released.
        /// </summary>
        void HoldOffBus();

        /// <summary>
        /// Reenables query responses to be delivered to client.
        /// </summary>
        void ReleaseBus();

        /// <summary>
        /// Whether to use a terminator to mark the end of a query response
        /// </summary>
        bool NoTerminator { get; set; }

        /// <summary>
        /// Byte returned in response to a serial poll.
        /// </summary>
        byte StatusByte { get; set; }

        /// <summary>
        /// Bit mask applied to StatusByte before it is reported when a serial poll is performed.
        /// </summary>
        byte StatusByteMask { get; set; }

        /// <summary>
        /// Raises service requests on the stream.
        /// </summary>
        /// <param name="bits">unused, required by underlying 'device' driver implementations.</param>
        void RaiseSRQ(byte bits);

        /// <summary>
        /// Error condition if one occurred.
        /// </summary>
        Exception LastError { get; }

        /// <summary>
        /// Attaches to the stream.
        /// </summary>
        /// <returns>0 if successful; 1 if open fails.</returns>
        int AttachToStream();

        /// <summary>
        /// Detaches from the stream.
        /// </summary>
        /// <returns>0 if successful; 1 if fails.</returns>
        int ReleaseFromStream();

        /// <summary>
        /// Sends a character string to the instrument with a trailing NL.
        /// </summary>
        /// <param name="command">COMMAND</param>
        void ToScpi(string command);

        /// <summary>
        /// Sends a byte array to the instrument with a trailing 'NL'.
        /// </summary>
        /// <param name="command">COMMAND</param>
        void ToScpi(byte[] command);

        /// <summary>
        /// Sends a SCPI query to the instrument and returns the string.
        /// </summary>
        /// <param name="query">COMMAND</param>
        /// <returns>RESPONSE</returns>
        string QueryScpi(string query);

        /// <summary>
        /// Raised when the status byte should be pushed to the client, not when it is polled.
        /// </summary>
        event PushStatusByte pushStatusByte;

        /// <summary>
        /// Writes data to the transport.
        /// </summary>
        /// <param name="data">Bytes to write</param>
        /// <param name="length">Number of bytes to be written</param>
        void ToTransport(byte[] data, int length);

        /// <summary>
        /// Writes data to the transport.
        /// </summary>
        /// <param name="data">String to write</param>
        void ToTransport(string data);

        /// <summary>
        /// Handlers are raised with each message received from the transport and the time it
        /// arrived.
        /// </summary>
        event MessageReady transportMessageReady;
        /// <summary>
        /// Clear has two stages: one event when it starts and another as it completes, so handlers
        /// can stop work and then reset state.
        /// </summary>
        event DeviceClear DeviceClearInitiated;
        event DeviceClear DeviceClearCompleting;
        /// <summary>
        /// Raised with the time a trigger was detected on the stream.
        /// </summary>
        event TriggerSet triggerDetected;
        /// <summary>
        /// Handlers can read the error that occurred from LastError.
        /// </summary>
        event EventHandler errorDetected;
    }
}
