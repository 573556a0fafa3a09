/*
 * Keeps a cached copy of an instrument status byte and its enable mask in step with the matching
 * registers of an IStreamHook port. Each change locks the port's Sync object, reads both registers
 * into the cache, alters the byte or mask, then writes both back and reads them again, so the
 * cache ends up holding what the port reports. Apart from the constructor, with no port every
 * method leaves the cache unchanged and returns the cached value. Model-specific subclasses
 * override the empty virtual event methods and map each event onto bits through the protected
 * helpers.
 */
using System;

namespace Agilent.SA.Rlbc
{
	public class LegacyStatusByte
	{
		/// <summary>
		/// Refreshed from the port at the start of each locked operation, so between calls it can
		/// lag what the port holds.
		/// </summary>
		protected byte _statusByte;
        private IStreamHook gpibPort;

        protected byte CurrentStatusByte
        {
            get
            {
                return _statusByte;
            }
            set
            {
                _statusByte = value;
            }
        }

        /// <summary>
        /// The constructor sets this to 0 and writes it to the port, so an instance begins with no
        /// bits enabled unless the port reports otherwise on the read-back.
        /// </summary>
        protected byte _statusByteMask = 0xFF;
        protected byte CurrentStatusByteMask
        {
            get
            {
                return _statusByteMask;
            }
            set
            {
                _statusByteMask = value;
            }
        }
        
        
        public IStreamHook CurrentGpibPort
        {
            get
            {
                return gpibPort;
            }
        }

        /// <summary>
        /// Reads the port first, logging its prior values, then clears byte and mask and writes
        /// them; the cached values are zeroed even when the port is null.
        /// </summary>
        public LegacyStatusByte(IStreamHook gpibPort)
        {
            this.gpibPort = gpibPort;
            ReadFromHardware();
            CurrentStatusByte = (byte)0;
            CurrentStatusByteMask = (byte)0;
            WriteToHardware();
        }

        /// <summary>
        /// ANDs the byte with the mask so only enabled bits survive; e.g. byte 0x54 with mask 0x40
        /// leaves 0x40.
        /// </summary>
        public byte SetStatusBitsWithMask()
        {
            if (gpibPort != null)
            {
                lock (gpibPort.Sync)
                {
                    ReadFromHardware();
                    CurrentStatusByte = (byte)(CurrentStatusByte & CurrentStatusByteMask);
                    WriteToHardware();
                }
            }
            return CurrentStatusByte;
        }

        /// <summary>
        /// Clears the byte; when model is true it also sets the mask to 0x40, the RQS position (6)
        /// of StatusBit, otherwise the mask read from the port is written back unchanged.
        /// </summary>
        public byte ResetAll(bool model)
        {
            if (gpibPort != null)
            {
                lock (gpibPort.Sync)
                {
                    ReadFromHardware();
                    CurrentStatusByte = 0;
                    if (model)
                        CurrentStatusByteMask = (byte)0x40;
                    WriteToHardware();
                }
            }
            return CurrentStatusByte;
        }

        /// <summary>
        /// Sets one bit by its StatusBit position, e.g. Trigger is 0x01, EndOfSweep 0x04,
        /// ErrorPresent 0x20; reading first keeps bits already set on the port.
        /// </summary>
        protected byte SetStatusBit(StatusBit bit)
        {
            if (gpibPort != null)
            {
                lock (gpibPort.Sync)
                {
                    ReadFromHardware();
                    CurrentStatusByte |= (byte)(1 << (byte)bit);
                    WriteToHardware();
                }
            }
            return CurrentStatusByte;
        }

        public byte SetStatusBits(byte b)
        {
            if (gpibPort != null)
            {
                lock (gpibPort.Sync)
                {
                    ReadFromHardware();
                    CurrentStatusByte |= b;
                    WriteToHardware();
                }
            }
            return CurrentStatusByte;
        }
        /// <summary>
        /// Unlike the other setters it skips the initial read and replaces the whole byte with b;
        /// the mask written alongside is whatever was cached last.
        /// </summary>
        public byte SetNewStatusBits(byte b)
        {
            if (gpibPort != null)
            {
                lock (gpibPort.Sync)
                {
                    CurrentStatusByte = b;
                    WriteToHardware();
                }
            }
            return CurrentStatusByte;
        }

        /// <summary>
        /// E.g. clearing ErrorPresent: b is 0x20, so a byte of 0x70 becomes 0x50.
        /// </summary>
        protected byte ClearStatusBit(StatusBit bit)
        {
            if (gpibPort != null)
            {
                lock (gpibPort.Sync)
                {
                    byte b = (byte)(1 << (byte)bit);
                    ReadFromHardware();
                    CurrentStatusByte = (byte)(CurrentStatusByte & ~b);
                    WriteToHardware();
                }
            }
            return CurrentStatusByte;
        }

        protected byte SetStatusBitMask(StatusBit bit)
        {
            if (gpibPort != null)
            {
                lock (gpibPort.Sync)
                {
                    ReadFromHardware();
                    CurrentStatusByteMask |= (byte)(1 << (byte)bit);
                    WriteToHardware();
                }
            }
            return CurrentStatusByteMask;
        }

        protected byte ClearStatusBitMask(StatusBit bit)
        {
            if (gpibPort != null)
            {
                lock (gpibPort.Sync)
                {
                    ReadFromHardware();
                    CurrentStatusByteMask &= (byte)~(1 << (byte)bit);
                    WriteToHardware();
                }
            }
            return CurrentStatusByteMask;
        }

        /// <summary>
        /// Called from inside callers' locks on the same Sync object; a C# lock is reentrant for
        /// the thread that holds it, so the nested locks here and in ReadFromHardware do not
        /// deadlock.
        /// </summary>
        private void WriteToHardware()
        {
            if (gpibPort != null)
            {
                // Make sure only one thread touches the port to write and read the Status Byte
                // Otherwise the status byte may be toggled to 0 after it is set.
                lock (gpibPort.Sync)
                {
                    TextFileLog.LogStatusByte("Write HW Status Byte: " + CurrentStatusByte.ToString(), DateTime.Now);
                    TextFileLog.LogStatusByte("Write HW Status Byte Mask: " + CurrentStatusByteMask.ToString(), DateTime.Now);
                    gpibPort.StatusByteMask = CurrentStatusByteMask;
                    gpibPort.StatusByte = CurrentStatusByte;
                }
                // The read-back after writing makes the cache match what the port reports, which
                // matters when a port overrides the StatusByte or StatusByteMask properties.
                ReadFromHardware();
            }
        }

        /// <summary>
        /// Refreshes both cached values from the port and logs each with the current time; without
        /// a port the cache is left as it is.
        /// </summary>
        private void ReadFromHardware()
        {
            if (gpibPort != null)
            {
                lock (gpibPort.Sync)
                {
                    CurrentStatusByte = gpibPort.StatusByte;
                    CurrentStatusByteMask = gpibPort.StatusByteMask;
                    TextFileLog.LogStatusByte("Read HW Status Byte: " + CurrentStatusByte.ToString(), DateTime.Now);
                    TextFileLog.LogStatusByte("Read HW Status Byte Mask: " + CurrentStatusByteMask.ToString(), DateTime.Now);
                }
            }
        }

        /// <summary>
        /// Read-and-clear: returns the byte as it was on the port, then writes 0 back, so a second
        /// read returns 0 unless a bit was set in between; returns 0 when there is no port.
        /// </summary>
        public byte GetStatusByte
        {
            get
            {
                byte statusByte = 0;

                if (gpibPort != null)
                {
                    lock (gpibPort.Sync)
                    {
                        ReadFromHardware();
                        statusByte = CurrentStatusByte;
                        CurrentStatusByte = 0;
                        WriteToHardware();
                    }
                }
                return statusByte;
            }
        }

        /// <summary>
        /// Non-destructive counterpart of GetStatusByte: the port byte is only read, and with no
        /// port the cached byte is returned.
        /// </summary>
        public byte ReadStatusByte
        {
            get
            {
                if (gpibPort != null)
                {
                    lock (gpibPort.Sync)
                    {
                        ReadFromHardware();
                    }
                }
                return CurrentStatusByte;
            }
        }

        /// <summary>
        /// The setter needs a port: with none, the new mask is dropped and the cached mask stays as
        /// it was.
        /// </summary>
        public byte StatusByteMask
        {
            get
            {
                if (gpibPort != null)
                {
                    lock (gpibPort.Sync)
                    {
                        ReadFromHardware();
                    }
                }
                return CurrentStatusByteMask;
            }
            set
            {
                if (gpibPort != null)
                {
                    lock (gpibPort.Sync)
                    {
                        ReadFromHardware();
                        CurrentStatusByteMask = value;
                        WriteToHardware();
                    }
                }
            }
        }

        /// <summary>
        /// Passes the bits to the port's RaiseSRQ under Sync and returns them unchanged whether or
        /// not a port is present.
        /// </summary>
        protected byte RaiseSQR(byte bits)
        {
            if (gpibPort != null)
            {
                lock (gpibPort.Sync)
                {
                    gpibPort.RaiseSRQ(bits);
                }
            }
            return bits;
        }

        /// <summary>
        /// Member order fixes each bit's position: value n maps to 1 &lt;&lt; n, so Trigger is bit
        /// 0 (0x01) and Unused7 is bit 7 (0x80).
        /// </summary>
        public enum StatusBit { Trigger, Message, EndOfSweep, Unused3, CommandComplete, ErrorPresent, RQS, Unused7 };

        #region Virtual methods
        /// <summary>
        /// Empty defaults; a subclass overrides only the events its model reports, and the rest do
        /// nothing.
        /// </summary>
        public virtual void StartSweep() {}
        public virtual void EndSweep(bool withMask = false){}
        public virtual void Triggered(bool withMask = false){}
        public virtual void StartMeasure(){}
        public virtual void EndMeasure(){}
        public virtual void RequestService(byte b){}
        public virtual void RequestServiceComplete(){}
        public virtual void MessageReady(bool withMask = false){}
        public virtual void CommandComplete(bool withMask = false){}
        public virtual void ClearCommandComplete(){}
        public virtual void ErrorDetected(bool withMask = false){}
        public virtual void ErrorCleared(){}
        public virtual void DeviceClear(){}
        public virtual void Preset(){}
        public virtual void RemoteMode(){}
        public virtual void LocalMode(){}
        public virtual void EndSweepCleared(){}
        #endregion
    }
}
