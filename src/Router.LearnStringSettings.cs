/*
 * Decodes a fixed-layout 80-byte block of settings and applies it to the analyzer's named
 * parameters, trace states, marker arrays and m_State. ol turns a text argument of space-separated
 * decimal byte values into the byte array and hands it to ol_Setting. ol_Setting reads fields at
 * fixed offsets, in order. These fields are nibble-encoded decimal numbers, single-bit flags,
 * small nibble codes and big-endian 16-bit values. Trace states are read at the start, changed by
 * several bytes, and written back only at the end. ol_q runs ol_getinfo and then sends sendBuffer
 * to the transport.
 */
using Agilent.SA.GPSA;
using Agilent.SA.Dsp;
using Agilent.SA.InstInterfaces;
using Agilent.SA.Measurements.Core;
using Agilent.SA.Measurements;
using Keysight.SA.Data;
using Agilent.SA.Definitions;
using Agilent.SA.Framework;
using Agilent.SA.Instrument.Shared;
using Agilent.SA.Types;
using Agilent.SA.Measurements.Utility;
using Agilent.SA.GpsaTypes;
using Agilent.ScpiCommand;
using System;
using Action = Keysight.Ccl.Api.UI.Scpi.Action;
using Agilent.SA.GpsaMarkers;



namespace Agilent.SA.Rlbc
{
	public partial class Router
	{

		/// <summary>
		/// Requires m[1] to hold at least 80 tokens, each separated by a single space and each a
		/// decimal value from 0 to 255; otherwise indexing or byte.Parse throws before ol_Setting
		/// runs. Tokens after the 80th are ignored.
		/// </summary>
		public void ol(string[] m)
		{
			// Every slot holds a space, so Split treats the array as one separator character and
			// breaks only on spaces.
			char[] splitStr = new char[80];
			for (int i = 0; i < 80; i++)
			{
				splitStr[i] = ' ';
			}
			string hold = m[1];
			byte[] buff = new byte[80];
			string[] split = hold.Split(splitStr);
			for (int i = 0; i < 80; i++)
			{
				buff[i] = byte.Parse(split[i]);
			}
			ol_Setting(buff);
		}

		// Sets internal state based on the provided 80 byte array.
		public void ol_Setting(byte[] binaryBuffer)
		{


			// Parameters are looked up by name in m_gpsaParms and cast to their interface types; a
			// missing or differently typed entry throws here, before any setting is written.
			IFrequencyParameter centerFrequency = (IFrequencyParameter)m_gpsaParms["Center Frequency"];
			IFrequencyParameter startFrequency = (IFrequencyParameter)this.m_gpsaParms["Start Frequency"];
			IFrequencyParameter stopFrequency = (IFrequencyParameter)this.m_gpsaParms["Stop Frequency"];
			IFrequencyParameter span = (IFrequencyParameter)this.m_gpsaParms["Span"];
			IFrequencyParameter frequencyOffset = (IFrequencyParameter)this.m_gpsaParms["Frequency Offset"];
			IBooleanParameter frequencyCount = (IBooleanParameter)this.m_gpsaParms["SignalTrackState"];
			IBooleanParameter centerFreqStepAuto = (IBooleanParameter)this.m_gpsaParms["Center Frequency Step State"];
			IFrequencyParameter centerFreqStepSize = (IFrequencyParameter)this.m_gpsaParms["Center Frequency Step"];
			IBooleanParameter atten_auto = (IBooleanParameter)this.m_gpsaParms["Mechanical Atten Auto"];
			IBooleanParameter sweeptime_auto = (IBooleanParameter)this.m_gpsaParms["Sweep Time Auto"];
			IBooleanParameter vBW_Auto = (IBooleanParameter)this.m_gpsaParms["VbwMode"];
			IBooleanParameter rBW_Auto = (IBooleanParameter)this.m_gpsaParms["RbwMode"];
			IBooleanParameter displayLine = (IBooleanParameter)this.m_gpsaParms["DisplayLineState"];
			IAmplitudeParameter displayValue;
			IBooleanParameter peakThresholdLine = (IBooleanParameter)this.m_gpsaParms["PeakThresholdOn"];
			IDoubleParameter peakThresholdValue = this.m_gpsaParms["PeakThreshold"] as IDoubleParameter;
			IEnumParameterArray function = (IEnumParameterArray)this.m_gpsaParms["MarkerFunction"];
			IBooleanParameter centerStart = (IBooleanParameter)this.m_gpsaParms["CenterSpanMode"];
			IEnumParameter triggerSource = (IEnumParameter)this.m_gpsaParms["TriggerSource"];
			IAmplitudeParameter maxMixerLevel = (IAmplitudeParameter)this.m_gpsaParms["Max Mixer Level"];
			IRelativeAmplitudeParameter totalAtten = (IRelativeAmplitudeParameter)this.m_gpsaParms["TotalAtten"];
			IAmplitudeParameter refLevel = (IAmplitudeParameter)this.m_gpsaParms["YRefValue"];
			ScaleTypeEnumParam scaleType = (ScaleTypeEnumParam)this.m_gpsaParms["Y Scale Type"];
			IRelativeAmplitudeParameter perDiv = (IRelativeAmplitudeParameter)this.m_gpsaParms["YScalePerDiv"];
			IFrequencyParameter resBw = (IFrequencyParameter)this.m_gpsaParms["Resolution Band Width"];
			IFrequencyParameter videoBW = (IFrequencyParameter)this.m_gpsaParms["Video Bandwidth"];
			displayValue = (IAmplitudeParameter)this.m_gpsaParms["DisplayLineValue"];
			IRelativeAmplitudeParameter refLevelOffset = (IRelativeAmplitudeParameter)this.m_gpsaParms["ReferenceLevelOffset"];
			IIntParameter averageCount = (IIntParameter)this.m_gpsaParms["Average Number"];
			IBooleanParameter averageType = (IBooleanParameter)this.m_gpsaParms["Average State"];
			IEnumParameterArray markerMode = (IEnumParameterArray)this.m_gpsaParms["MarkerMode"];
			IDoubleParameterArray m1OffsetX = (IDoubleParameterArray)this.m_gpsaParms["MarkerXPointBase"];
			IDoubleParameterArray m1OffsetY = (IDoubleParameterArray)this.m_gpsaParms["MarkerYBase"];
			IEnumParameterArray detector = (IEnumParameterArray)this.m_gpsaParms["Detector"];
			IAmplitudeUnitParameter logYUnits = (IAmplitudeUnitParameter)this.m_gpsaParms["LogYAxisUnits"];
			IAmplitudeUnitParameter linYUnits = (IAmplitudeUnitParameter)this.m_gpsaParms["LinYAxisUnits"];
			ITimeParameter sweepTimeParam = (ITimeParameter)this.m_gpsaParms["Sweep Time"];
			BandFunctionMode m1BandPower = (BandFunctionMode)((IDataObject)function[this.m_markerControls.ActiveMarker - 1]).Value;
			byte tmp = 0;
			int count = 0;

			short yShort;
			byte tmpChar;
			int tmpCharGet;
			int tmpCharSet;
			int tmpInt;
			int index = 0;
			bool pos = true;

			// A value above 126 in byte 2 marks the center frequency as negative; the digits
			// themselves carry no sign.
			tmpChar = binaryBuffer[2];

			if (tmpChar > 126)
			{

				pos = false;
			}
			else
			{
				pos = true;
			}

			string tmpString = "";
			// Bytes 3 to 8 each give two decimal digits, high nibble first, so the string is 12
			// characters long. For example, 00 01 50 00 00 00 in hex gives "000150000000", which
			// is 150000000.
			index = 3;
			for (tmpInt = 0; tmpInt < 6; tmpInt++)
			{
				tmpCharGet = binaryBuffer[index] >> 4;
				tmpCharSet = binaryBuffer[index] - (tmpCharGet << 4);
				tmpString += tmpCharGet.ToString() + tmpCharSet.ToString();
				index++;
			}
			double tmpFreq = double.Parse(tmpString);
			if (!pos)
				tmpFreq = Math.Abs(tmpFreq) * -1;	// Convert to negative
			centerFrequency.Value = tmpFreq;

			tmp = binaryBuffer[9];
			bool marker_mode = false;
			// The top bit of byte 9 selects marker mode, which later forces the span to zero and
			// ignores the span digits.
			if ((tmp & 0x80) == 0x80)
				marker_mode = true;

			tmpCharGet = tmp >> 4;
			tmpCharSet = tmp - (tmpCharGet << 4);

			// The low nibble picks the trace format: 1 is normal, and 2 and 3 are true-average log
			// with log or linear power. Only 2 and 3 touch mdsFormat; any other value resets
			// traceFormat to its default.
			switch (tmpCharSet)
			{
				case 1:
					m_State.traceFormat = LegacyTraceFormat.SANorm;
					break;
				case 2:
					m_State.traceFormat = LegacyTraceFormat.SATrueAvgLog;
					m_State.mdsFormat = LegacyMdsFormat.LogPower;
					break;
				case 3:
					m_State.traceFormat = LegacyTraceFormat.SATrueAvgLog;
					m_State.mdsFormat = LegacyMdsFormat.LinearPower;
					break;
				default:
					m_State.traceFormat = default(LegacyTraceFormat);
					break;
			}


			string tmpFloat = "";
			index = 11;
			for (tmpInt = 0; tmpInt < 6; tmpInt++)
			{
				tmpCharGet = binaryBuffer[index] >> 4;
				tmpCharSet = binaryBuffer[index] - (tmpCharGet << 4);
				tmpFloat += tmpCharGet.ToString() + tmpCharSet.ToString();
				index++;
			}
			// Bytes 11 to 16 carry the span in the same two-digits-per-byte form as the center
			// frequency.
			if (marker_mode)
				span.Value = 0.0;
			else
				span.Value = double.Parse(tmpFloat);

			// Each flag in bytes 17 and 18 moves its parameter only one way: a set bit writes the
			// value, and a clear bit leaves the current setting as it was.
			tmp = binaryBuffer[17];
			if ((tmp & 0x40) == 0x40)
				frequencyCount.Value = true;

			if ((tmp & 0x04) == 0x04)
				centerFreqStepAuto.Value = false;

			if ((tmp & 0x02) == 0x02)
				atten_auto.Value = false;

			if ((tmp & 0x01) == 0x01)
				sweeptime_auto.Value = false;

			tmp = tmp = binaryBuffer[18];

			if ((tmp & 0x80) == 0x80)
				vBW_Auto.Value = false;

			if ((tmp & 0x40) == 0x40)
				rBW_Auto.Value = false;

			if ((tmp & 0x20) == 0x20)
				peakThresholdLine.Value = false;

			if ((tmp & 0x10) == 0x10)
				displayLine.Value = false;

			if ((tmp & 0x08) == 0x08)
				m1BandPower = BandFunctionMode.Power;

			if ((tmp & 0x01) == 0x01)
				centerStart.Value = false;

			tmp = binaryBuffer[19];

			// Trigger bits are tested in priority order, so 0x20 beats 0x10, which beats 0x08.
			// With none set, the trigger source stays as it is.
			if ((tmp & 0x20) == 0x20)
				triggerSource.Value = TriggerSource.Internal;
			else if ((tmp & 0x10) == 0x10)
				triggerSource.Value = TriggerSource.Video;
			else if ((tmp & 0x08) == 0x08)
				triggerSource.Value = TriggerSource.External;


			// Bit 0x04 switches to continuous mode; a clear bit does not switch to single mode.
			if ((tmp & 0x04) == 0x04) //continuous
				m_cdf.SetContMode();

			if ((tmp & 0x01) == 0x01)
				m_gpsaEngine.UserTraces[1].Mode = TraceTypes.Blank;

			tmp = binaryBuffer[20];
			// The current trace states are the starting point, so a trace with no matching bit
			// keeps its state. Writing them back is left until the end because byte 64 can still
			// change the third trace.
			LegacyTraceState trace1State = Get8566TraceState(LegacyTraceMapping.Primary);
			LegacyTraceState trace2State = Get8566TraceState(LegacyTraceMapping.Secondary);
			LegacyTraceState trace3State = Get8566TraceState(LegacyTraceMapping.Tertiary);

			// The first matching bit wins, so ClearWrite (0x80) overrides Blank, View and MaxHold
			// for trace 1.
			if ((tmp & 0x80) == 0x80)
				trace1State = LegacyTraceState.ClearWrite;
			else if ((tmp & 0x04) == 0x04)
				trace1State = LegacyTraceState.Blank;
			else if ((tmp & 0x02) == 0x02)
				trace1State = LegacyTraceState.View;
			else if ((tmp & 0x01) == 0x01)
				trace1State = LegacyTraceState.MaxHold;


			if ((tmp & 0x20) == 0x20)
				trace2State = LegacyTraceState.Blank;
			else if ((tmp & 0x10) == 0x10)
				trace2State = LegacyTraceState.View;
			else if ((tmp & 0x08) == 0x08)
				trace2State = LegacyTraceState.MaxHold;

			// A set bit selects A minus B; a clear bit does not reset an existing math mode.
			if ((tmp & 0x40) == 0x40)
				m_State.mathMode = LegacyTraceMathMode.AMinusB;

			// Do not need B + C = A, don't process


			tmp = binaryBuffer[22];
			// Byte 22 holds two codes. The low nibble times 10 gives total attenuation, from 0 to
			// 150. The high nibble 9 to 15 maps to a max mixer level from -70 to -10 in steps of
			// 10, and any other value gives 0. For example, hex B2 gives -50 and 20.
			tmpCharGet = tmp >> 4;
			tmpCharSet = tmp - (tmpCharGet << 4);

			totalAtten.Value = tmpCharSet * 10;

			switch (tmpCharGet)
			{
				case 9:
					maxMixerLevel.Value = -70;
					break;
				case 10:
					maxMixerLevel.Value = -60;
					break;
				case 11:
					maxMixerLevel.Value = -50;
					break;
				case 12:
					maxMixerLevel.Value = -40;
					break;
				case 13:
					maxMixerLevel.Value = -30;
					break;
				case 14:
					maxMixerLevel.Value = -20;
					break;
				case 15:
					maxMixerLevel.Value = -10;
					break;
				default:
					maxMixerLevel.Value = 0;
					break;
			}

			int upper, lower, whole, dec;
			upper = binaryBuffer[23] >> 4;
			lower = binaryBuffer[23] - (upper << 4);
			whole = binaryBuffer[24] >> 4;
			dec = binaryBuffer[24] - (whole << 4);


			// Bytes 23 and 24 form a number with one decimal place from four nibbles. For example,
			// hex 63 00 gives "630.0", and subtracting 640 gives a reference level of -10.
			string refVal = upper.ToString() + lower.ToString() + whole.ToString() + "." + dec.ToString();
			double refValDec = double.Parse(refVal);

			// deviation from standard in this byte
			refLevel.Value = refValDec - 640;	//Resets to value in 8566, no offset available in 89600


			tmp = binaryBuffer[25];
			// Bit 0x80 chooses the scale type, and this is written every time, unlike the one-way
			// flags.
			if ((tmp & 0x80) == 0x80)
			{
				scaleType.Value = Agilent.SA.Types.ScaleType.Lin;

			}
			else
			{
				scaleType.Value = Agilent.SA.Types.ScaleType.Log;
			}

			// Reorder for deviation from standard
			if ((tmp & 0x60) == 0x60)
			{
				// With both 0x40 and 0x20 set the scale is 1 per division, 0x40 alone gives 2, and
				// 0x20 alone gives 5. With neither set the scale stays unchanged.
				perDiv.Value = 1;		//Kind of blurred these lines by reorder (Originally == 0x60,  == 0x40, == 0x20)
			}
			else if ((tmp & 0x40) == 0x40)
			{
				perDiv.Value = 2;
			}
			else if ((tmp & 0x20) == 0x20)
			{
				perDiv.Value = 5;
			}

			// Only enables the display; a clear bit sends nothing.
			if ((tmp & 0x04) == 0x04) //display enabled
				m_cdf.ToTransport(":DISP:ENAB ON");

			tmpCharGet = binaryBuffer[26] >> 4;
			tmpCharSet = binaryBuffer[26] - (tmpCharGet << 4);

			// Maps the RBW nibble to a BWTable index. Values 9 to 15 shift down by 2 to 7 to 13,
			// values below 2 become 2, and 7 and 8 both become 6. For example, nibble 10 reads
			// BWTable[8].
			if (tmpCharGet >= 9)
				tmpCharGet -= 2;
			else if (tmpCharGet < 2)
				tmpCharGet = 2;
			else if (tmpCharGet == 7 || tmpCharGet == 8)
				tmpCharGet = 6;

			resBw.Value = (BWTable[tmpCharGet]);


			// The VBW nibble uses the same mapping but has no lower clamp, so indices 0 and 1 are
			// reachable.
			if (tmpCharSet >= 9)
				tmpCharSet -= 2;
			else if (tmpCharSet < 0)
				tmpCharSet = 0;
			else if (tmpCharSet == 7 || tmpCharSet == 8)
				tmpCharSet = 6;

			videoBW.Value = (BWTable[tmpCharSet]);

			tmp = binaryBuffer[28];

			// A minus B is set whenever bits 0x04 and 0x02 are both set; the 0x07 test is covered
			// by the 0x06 test.
			if ((tmp & 0x07) == 0x07 || (tmp & 0x06) == 0x06)
				m_State.mathMode = LegacyTraceMathMode.AMinusB;

			// The detector is set on the trace that FindTrace returns, which is 1-based, hence the
			// -1. The bits are tested in order: positive peak, sample, then negative peak.
			if ((tmp & 0x20) == 0x20)
				((IDataObject)detector[FindTrace() - 1]).Value = Agilent.SA.Types.Detector.PosPeak;
			else if ((tmp & 0x10) == 0x10)
				((IDataObject)detector[FindTrace() - 1]).Value = Agilent.SA.Types.Detector.Sample;
			else if ((tmp & 0x08) == 0x08)
				((IDataObject)detector[FindTrace() - 1]).Value = Agilent.SA.Types.Detector.NegPeak;



			// The detector is read back and pushed through setDetector even when no bit changed
			// it, so the legacy detector setting always matches the parameter.
			Detector currentDetector = (Detector)((IDataObject)detector[FindTrace() - 1]).Value;
			setDetector(m_utilities.DetectorTypeToLegacyString(currentDetector));

			// This is a big-endian 16-bit value. The cast to short makes values of 0x8000 and
			// above negative before valFromYDiplayUnit converts them.
			yShort = (short)(binaryBuffer[31] << 8);
			yShort += (short)binaryBuffer[32];

			displayValue.Value = valFromYDiplayUnit(yShort);

			yShort = (short)(binaryBuffer[33] << 8);
			yShort += (short)binaryBuffer[34];
			peakThresholdValue.Value = valFromYDiplayUnit(yShort);

			// This is an unsigned big-endian value. Values above 32768 are treated as two's
			// complement: hex FFF6 is 65526, minus 32768 is 32758, XOR 7FFF is 9, plus 1 is 10,
			// giving -10. Exactly 32768 stays positive.
			tmpInt = binaryBuffer[35] << 8;
			tmpInt += binaryBuffer[36];
			if (tmpInt > 32768)
			{
				tmpInt -= 32768;
				tmpInt = tmpInt ^ 0x00007fff;
				tmpInt++;
				refLevelOffset.Value = tmpInt * -1.0;
			}
			else
			{
				refLevelOffset.Value = tmpInt * 1.0;
			}
			// Scales the stored offset by 10, so the example above becomes -100.
			refLevelOffset.Value = refLevelOffset.Value * 10;

			tmp = binaryBuffer[38];
			bool posI = true;
			// Bit 0x01 of byte 38 makes the frequency offset in bytes 39 to 44 negative.
			if ((tmp & 0x01) == 0x01)
				posI = false;

			string tmpDLF = "";
			index = 39;
			for (tmpInt = 0; tmpInt < 6; tmpInt++)
			{
				tmpCharGet = binaryBuffer[index] >> 4;
				tmpCharSet = binaryBuffer[index] - (tmpCharGet << 4);
				tmpDLF += tmpCharGet.ToString() + tmpCharSet.ToString();
				index++;
			}

			double tmpFreqI = double.Parse(tmpDLF);

			if (!posI)
				frequencyOffset.Value = tmpFreqI * -1.0;	// Convert to negative
			else
				frequencyOffset.Value = tmpFreqI;

			// This is a big-endian count halved with integer division. For example, 00 64 in hex
			// is 100, which gives an average count of 50.
			tmpInt = binaryBuffer[45] << 8;
			tmpInt = binaryBuffer[46] + tmpInt;
			tmpInt /= 2;			//Deviation from Standard in this byte, /2 necessary to align values.

			averageCount.Value = tmpInt;


			// Byte[47],[48],[49],[50],[51],[52], = centstepsize in ASCII
			tmpDLF = "";
			index = 47;
			for (tmpInt = 0; tmpInt < 6; tmpInt++)
			{
				tmpCharGet = binaryBuffer[index] >> 4;
				tmpCharSet = binaryBuffer[index] - (tmpCharGet << 4);
				tmpDLF += tmpCharGet.ToString() + tmpCharSet.ToString();
				index++;
			}

			// Parses the step size with the same nibble-digit decoding used for the center
			// frequency.
			centerFreqStepSize.Value = double.Parse(tmpDLF);

			int activeMarker = m_markerControls.ActiveMarker; // 1-based
			int k = activeMarker + 1; // 2-based

			// Bytes 53 to 56 set the position of the marker after the active one, at zero-based
			// index activeMarker. Bytes 57 to 60 then set the active marker itself.
			tmpInt = binaryBuffer[53] << 8; // k
			tmpInt = binaryBuffer[54] + tmpInt;	// k
			m1OffsetX[k - 1].Value = (double)tmpInt;

			tmpInt = binaryBuffer[55] << 8; // k
			tmpInt = binaryBuffer[56] + tmpInt;	// k
			m1OffsetY[k - 1].Value = valFromYDiplayUnit(tmpInt);

			tmpInt = binaryBuffer[57] << 8; // activeMarker
			tmpInt = binaryBuffer[58] + tmpInt; // activeMarker
			m1OffsetX[activeMarker - 1].Value = (double)tmpInt;

			tmpInt = binaryBuffer[59] << 8; // activeMarker
			tmpInt = binaryBuffer[60] + tmpInt; // activeMarker
			m1OffsetY[activeMarker - 1].Value = valFromYDiplayUnit(tmpInt);


			tmp = binaryBuffer[62];
			// A zero byte selects Normal, and bits 0x10 plus 0x02 select Delta. Any other value
			// leaves the marker mode unchanged.
			if (tmp == 0)
				((IDataObject)markerMode[activeMarker - 1]).Value = Agilent.SA.GPSA.MarkerMode.Normal;
			else if ((tmp & 18) == 18) // active and delta
				((IDataObject)markerMode[activeMarker - 1]).Value = Agilent.SA.GPSA.MarkerMode.Delta;
			else if ((tmp & 19) == 19) //active and delta
				((IDataObject)markerMode[activeMarker - 1]).Value = Agilent.SA.GPSA.MarkerMode.DeltaPair;


			tmp = binaryBuffer[63];
			logYUnits.Value = Keysight.SA.Data.AntennaAmplitudeUnit.Dbm;
			// Log units default to dBm unless a bit in 0xC0 is set. Both bits give volts, 0x80
			// alone gives watts and 0x40 alone gives nanowatts.
			if ((tmp & 0xc0) == 0xc0)
				logYUnits.Value = Keysight.SA.Data.AntennaAmplitudeUnit.Volt;
			else if ((tmp & 0x80) == 0x80)
				logYUnits.Value = Keysight.SA.Data.AntennaAmplitudeUnit.Watt;
			else if ((tmp & 0x40) == 0x40)
				logYUnits.Value = Keysight.SA.Data.AntennaAmplitudeUnit.NanoWatt;

			byte shadowMask = m_cdf.StatusByte.StatusByteMask;
			// Allow Sweep Data and Device Status events
			if ((tmp & 0x04) == 0x04)
				shadowMask += 8;
			if ((tmp & 0x02) == 0x02) {
				if ((shadowMask & 0x04) == 0x04)
					shadowMask = (byte)(shadowMask & (0xFF - 0x04));
			}
			if ((tmp & 0x01) == 0x01) {
				if ((shadowMask & 0x02) == 0x02)
					shadowMask = (byte)(shadowMask & (0xFF - 0x02));
			}


			tmp = binaryBuffer[64];
			// Linear units default to volts. Bit 0x08 alone gives watts and 0x04 alone gives
			// nanowatts.
			linYUnits.Value = Keysight.SA.Data.AntennaAmplitudeUnit.Volt;

			if ((tmp & 0x0C) == 0x0C)
				linYUnits.Value = Keysight.SA.Data.AntennaAmplitudeUnit.Volt;
			else if ((tmp & 0x08) == 0x08)
				linYUnits.Value = Keysight.SA.Data.AntennaAmplitudeUnit.Watt;
			else if ((tmp & 0x04) == 0x04)
				linYUnits.Value = Keysight.SA.Data.AntennaAmplitudeUnit.NanoWatt;
			// Bit 0x02 turns the third trace to View, overriding the state it was read with.
			if ((tmp & 0x02) == 0x02)
				trace3State = LegacyTraceState.View;


			// Sweep Time
			string tmpSw = "";
			// Bytes 65 to 70 give the sweep time in microseconds. The parameter holds seconds, so
			// it is written only when the values differ after scaling by 1e6. For example,
			// "000000020000" gives 0.02 s.
			index = 65;
			for (tmpInt = 0; tmpInt < 6; tmpInt++)
			{
				tmpCharGet = binaryBuffer[index] >> 4;
				tmpCharSet = binaryBuffer[index] - (tmpCharGet << 4);
				tmpSw += tmpCharGet.ToString() + tmpCharSet.ToString();
				index++;
			}
			if (double.Parse(tmpSw) != (sweepTimeParam.Value * 1000000.0))
				sweepTimeParam.Value = double.Parse(tmpSw) * 1e-6;


			// This phantom byte is indicative of use 856x units, i.e. Time based sweeps.
			tmp = binaryBuffer[72];
			// Bit 0x04 of byte 72 always writes the average state, whether the bit is set or
			// clear.
			if ((tmp & 0x04) == 0x04)
			{
				averageType.Value = true;
			}
			else
			{
				averageType.Value = false;
			}

			// All three trace states are applied together after every byte that can change them
			// has been decoded.
			Set8566TraceState(LegacyTraceMapping.Primary, trace1State);
			Set8566TraceState(LegacyTraceMapping.Secondary, trace2State);
			Set8566TraceState(LegacyTraceMapping.Tertiary, trace3State);
		}

		// Interchangable with Display Unit
		public void ol_q(string[] m)
		{
			// ol_getinfo runs before sendBuffer is handed to m_cdf.ToTransport.
			ol_getinfo();
			m_cdf.ToTransport(sendBuffer);
		}



	}
}
