/*
 * Builds a fixed-layout binary status reply for a legacy controller protocol in the class's send
 * buffer. It also converts trace settings between legacy trace states and the analyzer's trace
 * parameters. ol_getinfo reads named parameters from m_gpsaParms and state from m_State,
 * m_markerControls, m_displayControls and m_cdf, packs each value into bytes through
 * add2SendBuffer, and ends with the 0xA2 terminator. Both add2SendBuffer overloads share
 * sendBuffer and sendIndex, and ol_getinfo resets sendIndex to zero first, so each reply
 * overwrites the last one from the start. Get8566TraceState and Set8566TraceState translate
 * between a legacy state and the Trace Display, Trace Update and Trace Type arrays.
 */
namespace Agilent.SA.Rlbc
{
    using Agilent.SA.GPSA;
    using Agilent.SA.Instrument.Shared;
    using Agilent.SA.InstInterfaces;
    using Agilent.SA.MeasLib;
    using Agilent.SA.Types;
    using System;

    public partial class Router
    {
        /// <summary>
        /// Produces the whole reply in one pass, and the order of the add2SendBuffer calls is the
        /// wire layout. Inserting, removing or reordering any call shifts every later field the
        /// controller reads. The early parameter lookups run before sendIndex is reset, but the
        /// Detector, unit and Sweep Time lookups run midway, so a cast failure there leaves a
        /// partly written buffer.
        /// </summary>
        public void ol_getinfo()
        {
            // The parameter handles are fetched once here, and each direct cast fixes the kind of
            // parameter expected under that name. Values are read later through IParameter<T>, so
            // they reflect the settings at the moment each byte is built.
            Keysight.SA.Data.IFrequencyParameter centerFreqParam = (Keysight.SA.Data.IFrequencyParameter)m_gpsaParms["Center Frequency"];
            Keysight.SA.Data.IFrequencyParameter startFreqParam = (Keysight.SA.Data.IFrequencyParameter)m_gpsaParms["Start Frequency"];
            Keysight.SA.Data.IFrequencyParameter stopFreqParam = (Keysight.SA.Data.IFrequencyParameter)m_gpsaParms["Stop Frequency"];
            Keysight.SA.Data.IFrequencyParameter spanParam = (Keysight.SA.Data.IFrequencyParameter)m_gpsaParms["Span"];
            Keysight.SA.Data.IFrequencyParameter freqOffsetParam = (Keysight.SA.Data.IFrequencyParameter)m_gpsaParms["Frequency Offset"];
            Keysight.SA.Data.IBooleanParameter signalTrackState = (Keysight.SA.Data.IBooleanParameter)m_gpsaParms["SignalTrackState"];
            Keysight.SA.Data.IBooleanParameter centerFreqStepState = (Keysight.SA.Data.IBooleanParameter)m_gpsaParms["Center Frequency Step State"];
            Keysight.SA.Data.IFrequencyParameter centerFreqStepParam = (Keysight.SA.Data.IFrequencyParameter)m_gpsaParms["Center Frequency Step"];
            Keysight.SA.Data.IBooleanParameter mechAttenAutoParam = (Keysight.SA.Data.IBooleanParameter)m_gpsaParms["Mechanical Atten Auto"];
            Keysight.SA.Data.IBooleanParameter sweepTimeAutoParam = (Keysight.SA.Data.IBooleanParameter)m_gpsaParms["Sweep Time Auto"];
            Keysight.SA.Data.IBooleanParameter VbwModeParam = (Keysight.SA.Data.IBooleanParameter)m_gpsaParms["VbwMode"];
            Keysight.SA.Data.IBooleanParameter RbwModeParam = (Keysight.SA.Data.IBooleanParameter)m_gpsaParms["RbwMode"];
            Keysight.SA.Data.IBooleanParameter displayLineState = (Keysight.SA.Data.IBooleanParameter)m_gpsaParms["DisplayLineState"];
            Keysight.SA.Data.IAmplitudeParameter displayLineValue;
            Keysight.SA.Data.IBooleanParameter peakSearchThresholdOnParam = (Keysight.SA.Data.IBooleanParameter)m_gpsaParms["PeakThresholdOn"];
            Keysight.SA.Data.IDoubleParameter peakSearchThresholdParam = m_gpsaParms["PeakThreshold"] as Keysight.SA.Data.IDoubleParameter;
            Keysight.SA.Data.IEnumParameterArray markerFunction = (Keysight.SA.Data.IEnumParameterArray)m_gpsaParms["MarkerFunction"];
            Keysight.SA.Data.IBooleanParameter centerSpanModeParam = (Keysight.SA.Data.IBooleanParameter)m_gpsaParms["CenterSpanMode"];
            Keysight.SA.Data.IEnumParameter triggerSource = (Keysight.SA.Data.IEnumParameter)m_gpsaParms["TriggerSource"];
            Keysight.SA.Data.IAmplitudeParameter maxMixerLevel = (Keysight.SA.Data.IAmplitudeParameter)m_gpsaParms["Max Mixer Level"];
            Keysight.SA.Data.IRelativeAmplitudeParameter totalAtten = (Keysight.SA.Data.IRelativeAmplitudeParameter)m_gpsaParms["TotalAtten"];
            Keysight.SA.Data.IAmplitudeParameter refValue = (Keysight.SA.Data.IAmplitudeParameter)m_gpsaParms["YRefValue"];
            Agilent.SA.Measurements.ScaleTypeEnumParam logLinear = (Agilent.SA.Measurements.ScaleTypeEnumParam)m_gpsaParms["Y Scale Type"];
            Keysight.SA.Data.IRelativeAmplitudeParameter scalePerDiv = (Keysight.SA.Data.IRelativeAmplitudeParameter)m_gpsaParms["YScalePerDiv"];
            Keysight.SA.Data.IFrequencyParameter rbwParam = (Keysight.SA.Data.IFrequencyParameter)m_gpsaParms["Resolution Band Width"];
            Keysight.SA.Data.IFrequencyParameter vbwParam = (Keysight.SA.Data.IFrequencyParameter)m_gpsaParms["Video Bandwidth"];

            displayLineValue = (Keysight.SA.Data.IAmplitudeParameter)m_gpsaParms["DisplayLineValue"];
            Keysight.SA.Data.IRelativeAmplitudeParameter refLevelOffset = (Keysight.SA.Data.IRelativeAmplitudeParameter)m_gpsaParms["ReferenceLevelOffset"];
            Keysight.SA.Data.IIntParameter averageNum = (Keysight.SA.Data.IIntParameter)m_gpsaParms["Average Number"];
            Keysight.SA.Data.IBooleanParameter avgState = (Keysight.SA.Data.IBooleanParameter)m_gpsaParms["Average State"];
            Keysight.SA.Data.IEnumParameterArray markerMode = (Keysight.SA.Data.IEnumParameterArray)m_gpsaParms["MarkerMode"];
            Keysight.SA.Data.IDoubleParameterArray xPointBase = (Keysight.SA.Data.IDoubleParameterArray)m_gpsaParms["MarkerXPointBase"];
            Keysight.SA.Data.IDoubleParameterArray yBase = (Keysight.SA.Data.IDoubleParameterArray)m_gpsaParms["MarkerYBase"];

            // Initialize
            sendIndex = 0;   // reset to beginning of list

            // ii is reused as the index of the RBW and VBW table searches. tempByteTwo holds the
            // trigger code from the trigger switch until it is sent after the detector byte.
            int ii = 0;
            byte tempByte = 0;
            byte tempByteTwo = 0;
            double tempVal = 0.0;
            string strTemp = "";

            ////////////////////////////////////////////////////////////////
            // Send SA status
            ////////////////////////////////////////////////////////////////

            // protocol status byte (we report that everything is ok always)
            tempByte = 31;  //  0001 1111
            add2SendBuffer(tempByte);

            // SA reports its model number
            tempByte = (byte)'v';
            add2SendBuffer(tempByte);

            // SA reports its scaling factor
            if (((Keysight.SA.Data.IParameter<double>)centerFreqParam).Value < 0)
            {
                // 127 marks a negative center frequency and 126 a non-negative one; only the
                // magnitude follows, so this byte alone carries the sign.
                tempByte = 127;
            }
            else
            {
                tempByte = 126;
            }
            add2SendBuffer(tempByte);

            // reply with the center frequency
            tempVal = System.Math.Truncate(System.Math.Abs(((Keysight.SA.Data.IParameter<double>)centerFreqParam).Value));
            // Example: a center value of -1500000000.7 gives flag 127, and the truncated magnitude
            // 1500000000 is padded to "001500000000" and packed as 00 15 00 00 00 00.
            strTemp = tempVal.ToString();
            add2SendBuffer(strTemp, 12);

            // now the span
            tempByte = 0;
            // The mode byte starts at 0x80 for zero span, then the trace format adds 1 for
            // MdsFormat, 2 for FlexFormat with Standard mds format, 3 for Flex with any other mds
            // format, and nothing for other formats; zero span with Standard Flex gives 0x82.
            if (((Keysight.SA.Data.IParameter<double>)spanParam).Value == 0.0)
            {
                tempByte = 0x80;
            }
            switch (m_State.traceFormat)
            {
                case LegacyTraceFormat.MdsFormat:
                    tempByte++;
                    break;
                case LegacyTraceFormat.FlexFormat:
                    if (m_State.mdsFormat == LegacyMdsFormat.Standard)
                    {
                        tempByte = (byte)(tempByte + 2);
                    }
                    else
                    {
                        tempByte = (byte)(tempByte + 3);
                    }
                    break;
            }

            add2SendBuffer(tempByte);
            tempByte = 0;			// these bits need to be ignored by the controller. just send 0.
            add2SendBuffer(tempByte);
            // Span is truncated toward zero before packing, so 2500.9 is sent as the digits
            // 000000002500.
            tempVal = System.Math.Truncate(((Keysight.SA.Data.IParameter<double>)spanParam).Value);
            strTemp = tempVal.ToString();
            add2SendBuffer(strTemp, 12);		// span is 12 bytes in the protocol

            //*****  At this point anything coming back after here is not used by the sof.  
            //*****  It is just there so the existing binary controller stays compatible with the new code.

            tempByte = 0;
            // 0x40 is set when signal tracking is on. 0x04, 0x02 and 0x01 are set when the center
            // step state, mechanical attenuation auto and sweep time auto parameters are false.
            // The increment can only land on bit 0 because nothing else touches that bit.
            if (((Keysight.SA.Data.IParameter<bool>)signalTrackState).Value)
            {
                tempByte = (byte)(tempByte | 0x40);
            }
            if (!((Keysight.SA.Data.IParameter<bool>)centerFreqStepState).Value)
            {
                tempByte = (byte)(tempByte | 0x04);
            }
            if (!((Keysight.SA.Data.IParameter<bool>)mechAttenAutoParam).Value)
            {
                tempByte = (byte)(tempByte | 0x02);
            }
            if (!((Keysight.SA.Data.IParameter<bool>)sweepTimeAutoParam).Value)
            {
                tempByte++;
            }
            add2SendBuffer(tempByte);

            tempByte = 0;
            // Set bits report the false state of VBW mode (0x80), RBW mode (0x40), peak threshold
            // (0x20), display line (0x10) and center/span mode (0x01). 0x08 reports a Delta band
            // function on the active marker.
            if (!((Keysight.SA.Data.IParameter<bool>)VbwModeParam).Value)
            {
                tempByte = (byte)(tempByte | 0x80);
            }
            if (!((Keysight.SA.Data.IParameter<bool>)RbwModeParam).Value)
            {
                tempByte = (byte)(tempByte | 0x40);
            }
            if (!((Keysight.SA.Data.IParameter<bool>)peakSearchThresholdOnParam).Value)
            {
                tempByte = (byte)(tempByte | 0x20);
            }
            if (!((Keysight.SA.Data.IParameter<bool>)displayLineState).Value)
            {
                tempByte = (byte)(tempByte | 0x10);
            }
            Agilent.SA.GPSA.BandFunctionMode deltaState =
                (Agilent.SA.GPSA.BandFunctionMode)((Keysight.SA.Data.IDataObject)markerFunction[m_markerControls.ActiveMarker - 1]).Value;
            if (deltaState == Agilent.SA.GPSA.BandFunctionMode.Delta)
            {
                tempByte = (byte)(tempByte | 0x08);
            }
            if (!((Keysight.SA.Data.IParameter<bool>)centerSpanModeParam).Value)
            {
                tempByte++;
            }
            add2SendBuffer(tempByte);

            tempByte = 0;
            // The trigger source sets one bit here (0x20 video, 0x10 line or external, 0x08 free)
            // and a separate code in tempByteTwo that is sent much later; any other source leaves
            // both at zero.
            switch ((TriggerSource)((Keysight.SA.Data.IDataObject)triggerSource).Value)
            {
                case TriggerSource.Video:
                    tempByteTwo = 0x18;
                    tempByte = (byte)(tempByte | 0x20);
                    break;
                case TriggerSource.Line:
                case TriggerSource.External:
                    tempByteTwo = 0x08;
                    tempByte = (byte)(tempByte | 0x10);
                    break;
                case TriggerSource.Free:
                    tempByteTwo = 0x10;
                    tempByte = (byte)(tempByte | 0x08);
                    break;
            }
            // 0x04 is set when m_cdf reports continuous mode off.
            if (!m_cdf.GetContMode())
            {
                tempByte = (byte)(tempByte | 0x04);
            }
            // The three legacy trace states are read once here and reused by several later bytes,
            // so every field that depends on them agrees.
            LegacyTraceState traceA = Get8566TraceState(LegacyTraceMapping.TraceA);
            LegacyTraceState traceB = Get8566TraceState(LegacyTraceMapping.TraceB);
            LegacyTraceState traceC = Get8566TraceState(LegacyTraceMapping.TraceC);
            if (traceB == LegacyTraceState.View)
            {
                tempByte++;
            }
            add2SendBuffer(tempByte);

            tempByte = 0;
            // Trace A and trace B use separate bits of this byte. States without a case add
            // nothing, such as MinHold or Average for either trace and ClearWrite for trace B.
            // 0x40 reports the OnMinus trace math mode.
            switch (traceA)
            {
                case LegacyTraceState.Blank:
                    tempByte = (byte)(tempByte | 0x04);
                    break;
                case LegacyTraceState.MaxHold:
                    tempByte++;
                    break;
                case LegacyTraceState.View:
                    tempByte = (byte)(tempByte | 0x02);
                    break;
                case LegacyTraceState.ClearWrite:
                    tempByte = (byte)(tempByte | 0x80);
                    break;
            }
            switch (traceB)
            {
                case LegacyTraceState.Blank:
                    tempByte = (byte)(tempByte | 0x20);
                    break;
                case LegacyTraceState.MaxHold:
                    tempByte = (byte)(tempByte | 0x08);
                    break;
                case LegacyTraceState.View:
                    tempByte = (byte)(tempByte | 0x10);
                    break;
            }
            if (m_State.mathMode == LegacyTraceMathMode.OnMinus)
            {
                tempByte = (byte)(tempByte | 0x40);
            }
            add2SendBuffer(tempByte);

            tempByte = 0;   // just leave as 0
            add2SendBuffer(tempByte);

            double maxMixer = ((Keysight.SA.Data.IParameter<double>)maxMixerLevel).Value;

            // The mixer level picks a high nibble in steps of ten: it stays 0x90 at or below -70,
            // each threshold it exceeds raises it by 0x10 up to 0xF0, and above -10 it becomes
            // 0x00. Example: -25 exceeds -30 but not -20, giving 0xE0.
            tempByte = 0x90;
            if (maxMixer > -70)
            {
                tempByte = 0xA0;
            }
            if (maxMixer > -60)
            {
                tempByte = 0xB0;
            }
            if (maxMixer > -50)
            {
                tempByte = 0xC0;
            }
            if (maxMixer > -40)
            {
                tempByte = 0xD0;
            }
            if (maxMixer > -30)
            {
                tempByte = 0xE0;
            }
            if (maxMixer > -20)
            {
                tempByte = 0xF0;
            }
            if (maxMixer > -10)
            {
                tempByte = 0x00;
            }


            // Total attenuation in tens is added into the low nibble: with 0xE0 and an attenuation
            // of 20, floor(20/10) = 2 gives 0xE2. Only attenuations below 160 stay within the low
            // nibble.
            tempByte = (byte)(tempByte + (byte)System.Math.Floor((double)((Keysight.SA.Data.IParameter<double>)totalAtten).Value / 10.0));
            add2SendBuffer(tempByte);
            tempVal = ((Keysight.SA.Data.IParameter<double>)refValue).Value;
            // Adding 640 keeps reference values down to -640 non-negative. The result is split
            // into hundreds, tens, units and a rounded tenth, and these are packed two digits per
            // byte. Example: -12.3 becomes 627.7, which gives 6, 2, 7 and 7, sent as 0x62 then
            // 0x77.
            tempVal = tempVal + 640.0;

            int hundreds = (int)System.Math.Floor(tempVal / 100);
            tempVal = tempVal - (100 * hundreds);
            int tens = (int)System.Math.Floor(tempVal / 10);
            tempVal = tempVal - (10 * tens);
            int decimals = (int)System.Math.Floor(tempVal / 1);
            tempVal = tempVal - decimals;
            int fracs = (int)System.Math.Round(tempVal * 10.0);

            tempByte = (byte)((hundreds * 16) + tens);
            add2SendBuffer(tempByte);

            tempByte = (byte)((decimals * 16) + fracs);
            add2SendBuffer(tempByte);

            tempByte = 0;
            // Linear scale adds 0x80. The per-division value then adds 0x60 below 2, 0x40 from 2
            // up to 4, 0x20 from 4 up to 8, and nothing at 8 or more.
            if ((Agilent.SA.Types.ScaleType)((Keysight.SA.Data.EnumParameter<ScaleType>)logLinear).Value == Agilent.SA.Types.ScaleType.Linear)
            {
                tempByte = (byte)(tempByte + 0x80);
            }
            tempVal = ((Keysight.SA.Data.IParameter<double>)scalePerDiv).Value;
            if (tempVal < 2)		// scale is 20dB/div, 1mV/div, or 1nW/div
            {
                tempByte = (byte)(tempByte + 0x60);
            }
            else if (tempVal >= 2 && tempVal < 4)
            {
                tempByte = (byte)(tempByte + 0x40);	// 5dB/div, 5mV/div, or 0.5nW/div
            }
            else if (tempVal >= 4 && tempVal < 8)
            {
                tempByte = (byte)(tempByte + 0x20);	// 2dB/div, 2mV/div, or .2nW/div
            }
            // '1dB/div, 10mV/div, or 0.1nW/div = note in lin mode there are only 3 settings so make this the default
            strTemp = m_cdf.QueryScpi(":DISP:ENAB?");

            // The display-enable reply is compared as an exact string, so only "OFF" or "0" adds
            // 0x04; any other text, including one with trailing whitespace, leaves the bit clear.
            if ((strTemp.Equals("OFF") || strTemp.Equals("0")))
            {
                tempByte = (byte)(tempByte + 0x04);
            }
            add2SendBuffer(tempByte);


            tempByte = 0;
            ii = 0;		// handle RBW
            // Finds the first index from 2 to 13 where BWTable[ii] <= RBW < BWTable[ii + 1]. A
            // value under BWTable[2] is clamped to 2, and a value matching no bracket leaves ii at
            // 14 after the loop.
            for (ii = 2; ii <= 13; ii++)
            {
                if (((Keysight.SA.Data.IParameter<double>)rbwParam).Value >= this.BWTable[ii] &&
                    ((Keysight.SA.Data.IParameter<double>)rbwParam).Value < this.BWTable[ii + 1])
                { break; }
            }
            if (((Keysight.SA.Data.IParameter<double>)rbwParam).Value < this.BWTable[2])
            {
                ii = 2;
            }
            // Codes of 7 and above are shifted up by 2, so 7 and 8 are never sent. Example: an RBW
            // between BWTable[7] and BWTable[8] gives code 9, which lands in the high nibble as
            // 0x90.
            if (ii >= 7)
            {
                ii = ii + 2;
            }
            tempByte = (byte)(ii * 0x10);

            ii = 0;
            // VBW uses the same bracket search starting at index 0 with no lower clamp, and its
            // code is added into the low nibble of the same byte.
            for (ii = 0; ii <= 13; ii++)
            {
                if (((Keysight.SA.Data.IParameter<double>)vbwParam).Value >= this.BWTable[ii] &&
                    ((Keysight.SA.Data.IParameter<double>)vbwParam).Value < this.BWTable[ii + 1])
                { break; }
            }
            if (ii >= 7)
            {
                ii = ii + 2;
            }
            tempByte = (byte)(tempByte + ii);
            add2SendBuffer(tempByte);

            tempByte = 0;
            add2SendBuffer(tempByte);

            tempByte = 0;
            // Trace B in View adds 1 and in MaxHold adds 4. Trace A in View forces 7 under OnMinus
            // math, or adds 1 when B is in max hold. Trace A in MaxHold forces 6 under OnMinus, or
            // else adds 2. Example: A in MaxHold and B in View without OnMinus gives 1 + 2 = 3.
            if (traceB == LegacyTraceState.View)
            {
                tempByte++;
            }
            if (traceB == LegacyTraceState.MaxHold)
            {
                tempByte = (byte)(tempByte + 0x04);
            }
            if (traceA == LegacyTraceState.View)
            {
                if (m_State.mathMode == LegacyTraceMathMode.OnMinus)
                {
                    tempByte = 7;	// just set it up to view digital trace 2
                }
                else if (traceB == LegacyTraceState.MaxHold)
                {
                    tempByte++;		// use max hold
                }
            }
            if (traceA == LegacyTraceState.MaxHold)
            {
                if (m_State.mathMode == LegacyTraceMathMode.OnMinus)
                {
                    tempByte = 6;	// just set it up to view digital trace 1 & 2
                }
                else
                {
                    tempByte = (byte)(tempByte + 0x02);
                }
            }

            // The detector of the trace numbered by FindTrace is read one-based. RMS average adds
            // 0x20, positive peak 0x08 and sample 0x10, and other detectors leave the display code
            // unchanged.
            Keysight.SA.Data.IEnumParameterArray detectorParam = (Keysight.SA.Data.IEnumParameterArray)m_gpsaParms["Detector"];
            Detector detectorMode = (Detector)((Keysight.SA.Data.IDataObject)detectorParam[FindTrace()-1]).Value;
            switch (detectorMode)
            {
                case Detector.RmsAvg:
                    tempByte = (byte)(tempByte + 0x20);
                    break;
                case Detector.PosPk:
                    tempByte = (byte)(tempByte + 0x08);
                    break;
                case Detector.SmplNorm:
                    tempByte = (byte)(tempByte + 0x10);
                    break;
            }
            add2SendBuffer(tempByte);
            // The trigger code chosen in the trigger switch is emitted here, directly after the
            // detector byte.
            tempByte = tempByteTwo;
            add2SendBuffer(tempByte);

            tempByte = 0;
            add2SendBuffer(tempByte);

            // reference the 2 bytes at the end of most return packets
            // these bytes are the Y value of the display line in display units
            // inserted for the A1 variation of the SOF
            int idisplayLineValue = m_displayControls.YValToDisplayUnits(((Keysight.SA.Data.IParameter<double>)displayLineValue).Value);

            // Display-unit values go out big-endian, high byte first, so 1000 (0x03E8) is sent as
            // 0x03 then 0xE8; only the low 16 bits survive.
            tempByte = (byte)(idisplayLineValue >> 8);
            add2SendBuffer(tempByte); 								// "Display Line" value

            tempByte = (byte)(idisplayLineValue & 0xFF);
            add2SendBuffer(tempByte);  								// "Display Line" value

            // The peak threshold is converted to display units and split the same way as the
            // display line.
            int peakSearchYValueInDisplayUnits = m_displayControls.YValToDisplayUnits(((Keysight.SA.Data.IParameter<double>)peakSearchThresholdParam).Value);

            tempByte = (byte)(peakSearchYValueInDisplayUnits >> 8);
            add2SendBuffer(tempByte);  								// peak search threshold

            tempByte = (byte)(peakSearchYValueInDisplayUnits & 0xFF);
            add2SendBuffer(tempByte);							// peak search threshold

            // back to actual binary protocol stuff
            tempByte = 0;
            // The reference level offset is sent in tenths as a 16-bit value. Multiplying and then
            // casting truncates toward zero, so 2.57 becomes 25.
            Int16 refOffset = (Int16)(((Keysight.SA.Data.IParameter<double>)refLevelOffset).Value * 10.0);
            // For negatives, these steps rebuild the bit pattern the plain cast already has.
            // Example: -1.5 gives -15; abs gives 15, minus one gives 14, and 32767 - 14 = 32753;
            // adding 32768 wraps the Int16 back to -15, so the bytes are 0xFF, 0xF1.
            if (refOffset < 0)
            {
                refOffset = System.Math.Abs(refOffset);
                refOffset--;
                refOffset = (Int16)(Int16.MaxValue - refOffset);
                refOffset = (Int16)(refOffset + Int16.MaxValue + 1);
            }
            tempByte = (byte)(refOffset >> 8);
            add2SendBuffer(tempByte);
            tempByte = (byte)(refOffset & 0xff);
            add2SendBuffer(tempByte);

            tempByte = 0;
            add2SendBuffer(tempByte);

            double freqOffset = ((Keysight.SA.Data.IParameter<double>)freqOffsetParam).Value;
            tempByte = 0;
            // Frequency offset is sent as a sign byte (0x01 for negative, otherwise 0) followed by
            // its truncated magnitude as twelve packed digits.
            if (freqOffset < 0)
            {
                tempByte = 0x01;
            }
            add2SendBuffer(tempByte);
            tempVal = System.Math.Truncate(System.Math.Abs(freqOffset));
            strTemp = tempVal.ToString();
            add2SendBuffer(strTemp, 12);

            int averages = ((Keysight.SA.Data.IParameter<int>)averageNum).Value;
            // Example: 100 averages become 200 and are sent as 0x00 then 0xC8.
            averages *= 2;
            // ignore this. report 2 * the # of averages that controller asks for
            tempByte = (byte)(averages >> 8);
            add2SendBuffer(tempByte);
            tempByte = (byte)(averages & 0xFF);
            add2SendBuffer(tempByte);

            // The center frequency step is truncated toward zero like span and packed into twelve
            // digits.
            tempVal = System.Math.Truncate(((Keysight.SA.Data.IParameter<double>)centerFreqStepParam).Value);
            strTemp = tempVal.ToString();
            add2SendBuffer(strTemp, 12);

            ////////////////////////////////////////////////////////////////
            // Send any applicable marker status
            ////////////////////////////////////////////////////////////////

            int defaultPos = 500;
            // Positions that the marker mode does not fill stay at 500, so all four 16-bit fields
            // are always present; 500 goes out as 0x01, 0xF4.
            int yposBase = defaultPos;
            int xposBase = defaultPos;
            int yposDelta = defaultPos;
            int xposDelta = defaultPos;
            int binaryMarkerType = 0;

            // The marker type code is 0 when the active marker is off and 18 in Normal mode, where
            // only the base position is filled. Any other mode gives 19 and also fills the delta
            // position from the next marker.
            int binaryMarkerSelect = m_markerControls.ActiveMarker;
            LegacyMarkerMode markerMode1 = (LegacyMarkerMode)((Keysight.SA.Data.IDataObject)markerMode[binaryMarkerSelect-1]).Value;
            
            if (markerMode1 == LegacyMarkerMode.OffMarkerMode)
            {
                binaryMarkerType = 0;
            }
            else if (markerMode1 == LegacyMarkerMode.Normal)
            {
                // The X position is truncated to int by the cast, while Y is converted to display
                // units.
                xposBase = (int)((Keysight.SA.Data.IParameter<double>)xPointBase[binaryMarkerSelect - 1]).Value;		// this is keeping backwards compatibility
                double tempYval = ((Keysight.SA.Data.IParameter<double>)yBase[binaryMarkerSelect - 1]).Value;				// dddd.ddd because it is truncated in the DLL
                yposBase = m_displayControls.YValToDisplayUnits(tempYval);						// returns back in display units too
                binaryMarkerType = 18;
            }
            else
            {
                // The marker arrays are indexed one-based by marker number, so active marker 2
                // reads element 1 for the base and element 2 for the delta. The delta read needs
                // an array element for marker ActiveMarker + 1.
                int delta = binaryMarkerSelect + 1;								// delta is the next marker number
                xposDelta = (int)((Keysight.SA.Data.IParameter<double>)xPointBase[delta - 1]).Value;
                double tempYval = ((Keysight.SA.Data.IParameter<double>)yBase[delta-1]).Value;
                yposDelta = m_displayControls.YValToDisplayUnits(tempYval);

                xposBase = (int)((Keysight.SA.Data.IParameter<double>)xPointBase[binaryMarkerSelect - 1]).Value;
                tempYval = ((Keysight.SA.Data.IParameter<double>)yBase[binaryMarkerSelect-1]).Value;
                yposBase = m_displayControls.YValToDisplayUnits(tempYval); 
                binaryMarkerType = 19;
            }

            // The delta pair is sent first and then the base pair, each as X then Y, with the high
            // byte before the low byte.
            tempByte = (byte)(xposDelta >> 8);
            add2SendBuffer(tempByte);  								// Marker X delta value
            tempByte = (byte)(xposDelta & 0xFF);
            add2SendBuffer(tempByte);  								// Marker X delta value

            tempByte = (byte)(yposDelta >> 8);
            add2SendBuffer(tempByte);  								// Marker Y delta value
            tempByte = (byte)(yposDelta & 0xFF);
            add2SendBuffer(tempByte);  								// Marker Y delta value

            tempByte = (byte)(xposBase >> 8);
            add2SendBuffer(tempByte);  								// Marker X base value
            tempByte = (byte)(xposBase & 0xFF);
            add2SendBuffer(tempByte);  								// Marker X base value

            tempByte = (byte)(yposBase >> 8);
            add2SendBuffer(tempByte);  								// Marker Y base value
            tempByte = (byte)(yposBase & 0xFF);
            add2SendBuffer(tempByte);  								// Marker Y base value

            tempByte = 0;
            add2SendBuffer(tempByte);  								// don't know, return 0
            tempByte = (byte)binaryMarkerType;
            add2SendBuffer(tempByte);

            tempByte = 0;

            ////////////////////////////////////////////////////////////////
            // More SA status
            ////////////////////////////////////////////////////////////////

            Keysight.SA.Data.IAmplitudeUnitParameter logParam = (Keysight.SA.Data.IAmplitudeUnitParameter)m_gpsaParms["LogYAxisUnits"];
            // The log and linear unit settings are read separately because they are reported in
            // different bytes.
            Keysight.SA.Data.IAmplitudeUnitParameter linParam = (Keysight.SA.Data.IAmplitudeUnitParameter)m_gpsaParms["LinYAxisUnits"];
            Keysight.SA.Data.AntennaAmplitudeUnit logYAxisUnits = ((Keysight.SA.Data.IParameter<Keysight.SA.Data.AntennaAmplitudeUnit>)logParam).Value;
            Keysight.SA.Data.AntennaAmplitudeUnit linYAxisUnits = ((Keysight.SA.Data.IParameter<Keysight.SA.Data.AntennaAmplitudeUnit>)linParam).Value;
            // Log Y-axis units take the top two bits: Watts 0x40, Volts 0x80, Amperes 0xC0, and
            // any other unit 0.
            switch (logYAxisUnits)	// Y unit
            {
                case Keysight.SA.Data.AntennaAmplitudeUnit.Watts:
                    tempByte = (byte)(tempByte + 0x40);
                    break;
                case Keysight.SA.Data.AntennaAmplitudeUnit.Volts:
                    tempByte = (byte)(tempByte + 0x80);
                    break;
                case Keysight.SA.Data.AntennaAmplitudeUnit.Amperes:
                    tempByte = (byte)(tempByte + 0xC0);
                    break;
            }

            // The low bits come from the status byte mask: bit 0x08 clear adds 0x04, bit 0x04 set
            // adds 0x02, and bit 0x02 set adds 0x01. None of these overlap the unit bits, so the
            // additions act like OR.
            byte registerStatus = m_cdf.StatusByte.StatusByteMask;
            // if the LO is unlocked then tell controller that LO is unlocked
            if ((registerStatus & 0x08) == 0)
            {
                tempByte = (byte)(tempByte + 0x04);
            }
            if ((registerStatus & 0x04) != 0)
            {
                tempByte = (byte)(tempByte + 0x02);
            }
            if ((registerStatus & 0x02) != 0)
            {
                tempByte++;
            }
            add2SendBuffer(tempByte);

            tempByte = 0;
            tempByte = (byte)(tempByte + 0x20);				// use as a flag to figure out when is good to send data back to box
            tempByte = (byte)(tempByte + 0x10);				// relative marker attributes in sweep list
            // Linear units fill bits 2 and 3 the same way (0x04, 0x08, 0x0C), and trace C in View
            // adds 0x02. With the two fixed flags, Volts and a viewed trace C give 0x3A.
            switch (linYAxisUnits)	// 9x8 linear units
            {
                case Keysight.SA.Data.AntennaAmplitudeUnit.Watts:
                    tempByte = (byte)(tempByte + 0x04);
                    break;
                case Keysight.SA.Data.AntennaAmplitudeUnit.Volts:
                    tempByte = (byte)(tempByte + 0x08);
                    break;
                case Keysight.SA.Data.AntennaAmplitudeUnit.Amperes:
                    tempByte = (byte)(tempByte + 0x0C);
                    break;
            }
            if (traceC == LegacyTraceState.View)
            {
                tempByte = (byte)(tempByte + 0x02);
            }
            add2SendBuffer(tempByte);

            Keysight.SA.Data.ITimeParameter SweepTimeParam;
            SweepTimeParam = (Keysight.SA.Data.ITimeParameter)m_gpsaParms["Sweep Time"];
            // Sweep time is scaled by one million and rounded by Convert.ToInt64, which rounds
            // exact halves to even. Example: 0.05 gives 50000, which is packed as 00 00 00 05 00
            // 00.
            tempVal = ((Keysight.SA.Data.IParameter<double>)SweepTimeParam).Value * 1e+6;
            long SweepTimeInt64 = Convert.ToInt64(tempVal);
            strTemp = SweepTimeInt64.ToString();
            add2SendBuffer(strTemp, 12);

            tempByte = 0;
            add2SendBuffer(tempByte);

            tempByte = 0;
            // 0x04 reports that averaging is on; every other bit of this byte stays zero.
            if (((Keysight.SA.Data.IParameter<bool>)avgState).Value == true)
            { tempByte = (byte)(tempByte | 0x04); }
            add2SendBuffer(tempByte);

            // Six zero bytes follow before the terminator, and their count keeps 0xA2 at the
            // position the controller expects.
            tempByte = 0;
            add2SendBuffer(tempByte);

            add2SendBuffer(tempByte);
            add2SendBuffer(tempByte);
            add2SendBuffer(tempByte);
            add2SendBuffer(tempByte);
            tempByte = 0;
            add2SendBuffer(tempByte);

            tempByte = 0xA2;  									// protocol end (this value must always be A2)	
            add2SendBuffer(tempByte);

        }


        /// <summary>
        /// The post-increment leaves sendIndex equal to the number of bytes written, which is the
        /// reply length once ol_getinfo finishes.
        /// </summary>
        public void add2SendBuffer(byte data)
        {
            this.sendBuffer[this.sendIndex++] = data;
        }


        /// <summary>
        /// Left-pads the string with '0' up to bufferLength, then packs the first twelve characters
        /// two at a time into six bytes. Each call appends six bytes whatever bufferLength is.
        /// Example: "2500" with length 12 becomes "000000002500" and is sent as 00 00 00 00 25 00.
        /// </summary>
        public void add2SendBuffer(string strTemp, int bufferLength)
        {
            int ii = 0;
            int jj = 0;
            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            // create the 12 character string by prefixing "0"s to it
            // stretch the total string out to bufferLength
            // note that the leading "-" is not considered
            for (jj = 0; jj < (bufferLength - strTemp.Length); jj++)
            {
                sb.Append('0');
            }
            ii = 0;
            for (jj = bufferLength - strTemp.Length; jj < bufferLength; jj++)
            {
                sb.Append(strTemp[ii++]);
            }

            int tempInt = 0;
            int tempInt2 = 0;

            jj = 0;
            for (ii = 0; ii < 6; ii++)
            {
                // Subtracting '0' turns a digit character into 0 to 9. A pair "15" becomes 1 * 16
                // + 5 = 0x15, so the byte's hex digits read as the decimal digits.
                tempInt = sb[jj] - '0';
                jj++;
                // convert the already converted protocol hex back into a single byte that the binary controllers like
                tempInt2 = sb[jj] - '0';
                byte tempByte = (byte)(tempInt * 16 + tempInt2);
                jj++;
                add2SendBuffer(tempByte);
            }
        }

        /// <summary>
        /// Writes the trace's Type, Display and Update parameters for a legacy state, using
        /// whichTrace's numeric value directly as the array index. Blank and View only switch
        /// display and update and leave the trace type unchanged. Each of the six states handled
        /// here reads back unchanged through Get8566TraceState.
        /// </summary>
        public void Set8566TraceState(LegacyTraceMapping whichTrace, LegacyTraceState status)
        {
            Keysight.SA.Data.IBooleanParameterArray maxHold = (Keysight.SA.Data.IBooleanParameterArray)m_gpsaParms["Trace Update"];
            Keysight.SA.Data.IBooleanParameterArray displayState = (Keysight.SA.Data.IBooleanParameterArray)m_gpsaParms["Trace Display"];
            Keysight.SA.Data.IEnumParameterArray traceType = (Keysight.SA.Data.IEnumParameterArray)m_gpsaParms["Trace Type"];

            switch (status)
            {
                case LegacyTraceState.Average:
                    ((Keysight.SA.Data.IDataObject)traceType[((int)whichTrace)]).Value = Agilent.SA.GPSA.TraceType.Average;
                    ((Keysight.SA.Data.IParameter<bool>)displayState[((int)whichTrace)]).Value = true;
                    ((Keysight.SA.Data.IParameter<bool>)maxHold[((int)whichTrace)]).Value = true;
                    break;
                case LegacyTraceState.Blank:
                    ((Keysight.SA.Data.IParameter<bool>)displayState[((int)whichTrace)]).Value = false;
                    ((Keysight.SA.Data.IParameter<bool>)maxHold[((int)whichTrace)]).Value = false;
                    break;
                case LegacyTraceState.ClearWrite:
                    ((Keysight.SA.Data.IDataObject)traceType[((int)whichTrace)]).Value = Agilent.SA.GPSA.TraceType.Normal;
                    ((Keysight.SA.Data.IParameter<bool>)displayState[((int)whichTrace)]).Value = true;
                    ((Keysight.SA.Data.IParameter<bool>)maxHold[((int)whichTrace)]).Value = true;
                    break;
                case LegacyTraceState.MaxHold:
                    ((Keysight.SA.Data.IDataObject)traceType[((int)whichTrace)]).Value = Agilent.SA.GPSA.TraceType.MaxHold;
                    ((Keysight.SA.Data.IParameter<bool>)maxHold[((int)whichTrace)]).Value = true;
                    ((Keysight.SA.Data.IParameter<bool>)displayState[((int)whichTrace)]).Value = true;
                    break;
                case LegacyTraceState.MinHold:
                    ((Keysight.SA.Data.IDataObject)traceType[((int)whichTrace)]).Value = Agilent.SA.GPSA.TraceType.MinHold;
                    ((Keysight.SA.Data.IParameter<bool>)maxHold[((int)whichTrace)]).Value = true;
                    ((Keysight.SA.Data.IParameter<bool>)displayState[((int)whichTrace)]).Value = true;
                    break;
                case LegacyTraceState.View:
                    ((Keysight.SA.Data.IParameter<bool>)displayState[((int)whichTrace)]).Value = true;
                    ((Keysight.SA.Data.IParameter<bool>)maxHold[((int)whichTrace)]).Value = false;
                    break;
            }
        }

        /// <summary>
        /// Derives the legacy state by precedence: display off gives Blank. Otherwise a MaxHold,
        /// MinHold or Average type with update on gives that state, any other type with update on
        /// gives ClearWrite, and update off gives View whatever the type. The order matters because
        /// ClearWrite is only the fallback for update-on traces whose type matched none of the
        /// three.
        /// </summary>
        public LegacyTraceState Get8566TraceState(LegacyTraceMapping whichTrace)
        {
            Keysight.SA.Data.IBooleanParameterArray maxHold = (Keysight.SA.Data.IBooleanParameterArray)m_gpsaParms["Trace Update"];
            Keysight.SA.Data.IBooleanParameterArray displayState = (Keysight.SA.Data.IBooleanParameterArray)m_gpsaParms["Trace Display"];
            Keysight.SA.Data.IEnumParameterArray traceType = (Keysight.SA.Data.IEnumParameterArray)m_gpsaParms["Trace Type"];

            if (((Keysight.SA.Data.IParameter<bool>)displayState[((int)whichTrace)]).Value == false)
            {
                return LegacyTraceState.Blank;
            }
            if (((Agilent.SA.GPSA.TraceType)((Keysight.SA.Data.IDataObject)traceType[((int)whichTrace)]).Value == Agilent.SA.GPSA.TraceType.MaxHold) && ((Keysight.SA.Data.IParameter<bool>)maxHold[((int)whichTrace)]).Value)
            {
                return LegacyTraceState.MaxHold;
            }
            if (((Agilent.SA.GPSA.TraceType)((Keysight.SA.Data.IDataObject)traceType[((int)whichTrace)]).Value == Agilent.SA.GPSA.TraceType.MinHold) && ((Keysight.SA.Data.IParameter<bool>)maxHold[((int)whichTrace)]).Value)
            {
                return LegacyTraceState.MinHold;
            }
            if (((Agilent.SA.GPSA.TraceType)((Keysight.SA.Data.IDataObject)traceType[((int)whichTrace)]).Value == Agilent.SA.GPSA.TraceType.Average) && ((Keysight.SA.Data.IParameter<bool>)maxHold[((int)whichTrace)]).Value)
            {
                return LegacyTraceState.Average;
            }
            if (((Keysight.SA.Data.IParameter<bool>)maxHold[((int)whichTrace)]).Value)
            {
                return LegacyTraceState.ClearWrite;
            }
            return LegacyTraceState.View;
        }

    }
}
