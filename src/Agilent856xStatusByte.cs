/*
 * Maps analyzer events onto status byte bits for a LegacyStatusByte subclass: each override sets
 * or clears StatusBit bits through the base helpers, which read, change and write the port
 * register under its lock. Preset and DeviceClear only zero the cached byte.
 */
namespace Agilent.SA.Rlbc
{
	public class Agilent856xStatusByte : LegacyStatusByte
	{
		public Agilent856xStatusByte (IStreamHook filter) : base (filter)
		{
			Preset ();
		}

		public override void DeviceClear ()
		{
			Preset ();
		}

		public override void Preset ()
		{
			CurrentStatusByte = (byte)0;
		}

		/// <summary>
		/// withMask is ignored here, so the CommandComplete bit (0x10) is set on every call.
		/// </summary>
		public override void CommandComplete (bool withMask = false)
		{
			SetStatusBit (StatusBit.CommandComplete);
		}

		public override void ClearCommandComplete ()
		{
			ClearStatusBit (StatusBit.CommandComplete);
		}

		public override void EndSweep (bool withMask = false)
		{
			// With withMask, nothing happens unless EndOfSweep (0x04) is enabled in the mask; if
			// it is, CommandComplete, EndOfSweep and RQS are set together, 0x10 | 0x04 | 0x40 =
			// 0x54.
			if (withMask && ((CurrentStatusByteMask & (1 << (int)StatusBit.EndOfSweep)) == 0))
				return;
			if (withMask) {
				SetStatusBits ((byte)((1 << (int)StatusBit.CommandComplete) | (1 << (int)StatusBit.EndOfSweep) | (1 << (int)StatusBit.RQS)));
			} else {
				SetStatusBit (StatusBit.EndOfSweep);
			}
		}
		public override void EndSweepCleared ()
		{
			ClearStatusBit (StatusBit.EndOfSweep);
		}
		public override void RequestServiceComplete ()
		{
			ClearStatusBit (StatusBit.RQS);
		}
		public override void Triggered (bool withMask = false)
		{
			SetStatusBit (StatusBit.Trigger);
		}

		public override void ErrorDetected (bool withMask = false)
		{
			// Same gating as EndSweep, using ErrorPresent: when enabled, 0x10 | 0x20 | 0x40 = 0x70
			// is set.
			if (withMask && ((CurrentStatusByteMask & (1 << (int)StatusBit.ErrorPresent)) == 0))
				return;
			if (withMask) {
				SetStatusBits ((byte)((1 << (int)StatusBit.CommandComplete) | (1 << (int)StatusBit.ErrorPresent) | (1 << (int)StatusBit.RQS)));
			} else {
				SetStatusBit (StatusBit.ErrorPresent);
			}
		}

		public override void ErrorCleared ()
		{
			ClearStatusBit (StatusBit.ErrorPresent);
		}

		public override void RemoteMode ()
		{
			// Remote state is kept in bit 3 (0x08), the Unused3 position, and LocalMode clears it.
			SetStatusBit (StatusBit.Unused3);
		}

		public override void LocalMode ()
		{
			ClearStatusBit (StatusBit.Unused3);
		}

		public override void RequestService (byte b)
		{
			RaiseSQR (b);
		}
	}
}
