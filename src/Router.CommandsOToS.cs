/*
 * Command handlers that turn short text commands into instrument actions. Each handler receives
 * the command's tokens in m, with arguments from index 1, and does one of three things: sends SCPI
 * text with m_cdf.ToScpi, reads a setting back with m_cdf.QueryScpi or a lookup in m_gpsaParms, or
 * writes a reply with m_cdf.ToTransport. Several handlers read the LegacyEmuMode parameter, parse
 * four digits from its text starting at index 2, and choose a behaviour for models up to 8565 or
 * another one above. The reference-level handlers record the old level and display line before
 * changing the level, then pass both to UpdateDLFromRL.
 */
using Agilent.SA.GPSA;
using Agilent.SA.GpsaTypes;
using Agilent.SA.InstInterfaces;
using Agilent.SA.PowerMeas;
using Agilent.SA.Rlbc.Properties;
using Agilent.SA.Scpi.Base;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
namespace Agilent.SA.Rlbc
{
	public partial class Router
	{
		/// <summary>
		/// Builds a block of status text from the current settings and sends it as one transport
		/// string. Every branch adds the same number of line breaks, so each field always lands on
		/// the same line. After the 13 padding lines the block has 31 line breaks.
		/// </summary>
		public void ot(string[] m)
		{
			// The block opens with two empty lines before the first field.
			string output = "\r\n";
			output += "\r\n";
			Keysight.SA.Data.IFrequencyParameter resolutionBandwidth = (m_gpsaParms["Resolution Band Width"] as Keysight.SA.Data.IFrequencyParameter);
			output = output + "RES BW " + resolutionBandwidth.FormattedValue.ToString() + "\r\n";
			Keysight.SA.Data.IFrequencyParameter videoBandwidth = (m_gpsaParms["Video Bandwidth"] as Keysight.SA.Data.IFrequencyParameter);
			output = output + "VBW " + videoBandwidth.FormattedValue.ToString() + "\r\n";
			Keysight.SA.Data.ITimeParameter sweepTime = (Keysight.SA.Data.ITimeParameter)m_gpsaParms["Sweep Time"];
			output = output + "SWP " + sweepTime.FormattedValue.ToString() + "\r\n";
			Keysight.SA.Data.IRelativeAmplitudeParameter totalAttenuation = (Keysight.SA.Data.IRelativeAmplitudeParameter)m_gpsaParms["TotalAtten"];
			output = output + "ATTEN " + totalAttenuation.FormattedValue.ToString() + "\r\n";
			Keysight.SA.Data.IAmplitudeParameter referenceLevel = (m_gpsaParms["YRefValue"] as Keysight.SA.Data.IAmplitudeParameter);
			output = output + "REF " + referenceLevel.FormattedValue.ToString() + "\r\n";
			Agilent.SA.Measurements.ScaleTypeEnumParam scaleType = (Agilent.SA.Measurements.ScaleTypeEnumParam)m_gpsaParms["Y Scale Type"];
			Keysight.SA.Data.IRelativeAmplitudeParameter scalePerDivision = (m_gpsaParms["YScalePerDiv"] as Keysight.SA.Data.IRelativeAmplitudeParameter);
			// In linear scale only the word LINEAR is shown. Otherwise the per-division value is
			// shown followed by a slash.
			if (scaleType.Value == Agilent.SA.Types.ScaleType.Linear)
			{
				output += "LINEAR\r\n";
			}
			else
			{
				output = output + scalePerDivision.FormattedValue.ToString() + "/\r\n";
			}
			Keysight.SA.Data.IEnumParameterArray detector = (Keysight.SA.Data.IEnumParameterArray)m_gpsaParms["Detector"];
			// The Sample test reads the detector entry for the trace that FindTrace returns, minus
			// one. The Peak and Normal tests read entry 0. Any other detector leaves an empty
			// line.
			if ((Agilent.SA.Types.Detector)detector[FindTrace() - 1].Value == Agilent.SA.Types.Detector.Sample)
			{
				output += "SAMPLE\r\n";
			}
			else if ((Agilent.SA.Types.Detector)detector[0].Value == Agilent.SA.Types.Detector.Peak)
			{
				output += "POS PK\r\n";
			}
			else if ((Agilent.SA.Types.Detector)detector[0].Value == Agilent.SA.Types.Detector.Normal)
			{
				output += "NEG PK\r\n";
			}
			else
			{
				output += "\r\n";
			}
			Keysight.SA.Data.IFrequencyParameter centerFrequency = (Keysight.SA.Data.IFrequencyParameter)m_gpsaParms["Center Frequency"];
			Keysight.SA.Data.IFrequencyParameter startFrequency = (Keysight.SA.Data.IFrequencyParameter)m_gpsaParms["Start Frequency"];
			Keysight.SA.Data.IFrequencyParameter stopFrequency = (Keysight.SA.Data.IFrequencyParameter)m_gpsaParms["Stop Frequency"];
			Keysight.SA.Data.IFrequencyParameter span = (Keysight.SA.Data.IFrequencyParameter)m_gpsaParms["Span"];
			Keysight.SA.Data.IBooleanParameter centerSpanMode = (Keysight.SA.Data.IBooleanParameter)m_gpsaParms["CenterSpanMode"];
			// CenterSpanMode decides which pair of frequencies is reported: center and span, or
			// start and stop. Either way the pair fills two lines.
			if (centerSpanMode.Value)
			{
				output = output + "CENTER " + centerFrequency.FormattedValue.ToString() + "\r\n";
				output = output + "SPAN " + span.FormattedValue.ToString() + "\r\n";
			}
			else
			{
				output = output + "START " + startFrequency.FormattedValue.ToString() + "\r\n";
				output = output + "STOP " + stopFrequency.FormattedValue.ToString() + "\r\n";
			}
			Keysight.SA.Data.IRelativeAmplitudeParameter referenceLevelOffset = (m_gpsaParms["ReferenceLevelOffset"] as Keysight.SA.Data.IRelativeAmplitudeParameter);
			output = output + "OFFSET " + referenceLevelOffset.FormattedValue.ToString() + "\r\n";
			Keysight.SA.Data.IBooleanParameter displayLineState = (Keysight.SA.Data.IBooleanParameter)m_gpsaParms["DisplayLineState"];
			Keysight.SA.Data.IAmplitudeParameter displayLineValue = (Keysight.SA.Data.IAmplitudeParameter)m_gpsaParms["DisplayLineValue"];
			if (displayLineState.Value)
			{
				output = output + "DL " + displayLineValue.FormattedValue.ToString() + "\r\n";
			}
			else
			{
				output += "\r\n";
			}
			Keysight.SA.Data.IDoubleParameter peakThreshold = (m_gpsaParms["PeakThreshold"] as Keysight.SA.Data.IDoubleParameter);
			Keysight.SA.Data.IBooleanParameter peakThresholdOn = (m_gpsaParms["PeakThresholdOn"] as Keysight.SA.Data.IBooleanParameter);
			output = output + "TH " + peakThreshold.FormattedValue.ToString() + "\r\n";
			// ActiveMarker is one-based, so it is reduced by one to index the marker arrays. An
			// Off marker still fills its two lines with blanks.
			if (m_markerControls.m_Markers[m_markerControls.ActiveMarker - 1].Mode == LegacyMarkerMode.Off)
			{
				output += "\r\n";
				output += "\r\n";
			}
			else
			{
				double xValue = m_markerControls.m_Markers[m_markerControls.ActiveMarker - 1].XValue;
				string markerFrequency = NormalizeFreq(xValue);
				output = output + "MKR " + markerFrequency + "\r\n";
				Keysight.SA.Data.IMarkerYParameterArray markerY = (m_gpsaParms["MarkerY"] as Keysight.SA.Data.IMarkerYParameterArray);
				output = output + markerY[m_markerControls.ActiveMarker - 1].FormattedValue.ToString() + "\r\n";
			}
			Keysight.SA.Data.IFrequencyParameter frequencyOffset = (m_gpsaParms["Frequency Offset"] as Keysight.SA.Data.IFrequencyParameter);
			// A frequency offset of exactly 0.0 counts as no offset and leaves a blank line.
			if (frequencyOffset.Value == 0.0)
			{
				output += "\r\n";
			}
			else
			{
				output = output + "OFS " + frequencyOffset.FormattedValue.ToString() + "\r\n";
			}
			Keysight.SA.Data.IIntParameter averageCount = (m_gpsaParms["Average Counter"] as Keysight.SA.Data.IIntParameter);
			Keysight.SA.Data.IBooleanParameter averageState = (m_gpsaParms["Average State"] as Keysight.SA.Data.IBooleanParameter);
			if (!averageState.Value)
			{
				output += "\r\n";
			}
			else
			{
				output = output + "VID AVG " + averageCount.Value.ToString() + "\r\n";
			}
			// Pads the block out to a fixed height. The loop runs 13 times, for i = 19 through 31.
			for (int i = 19; i <= 31; i++)
			{
				output += "\r\n";
			}
			string leadingSpaces = "";
			for (int j = 0; j < 11; j++)
			{
				leadingSpaces += " ";
			}
			string trailingSpaces = "";
			for (int k = 0; k < 59; k++)
			{
				trailingSpaces += " ";
			}
			// Eleven spaces go in front and 59 spaces plus a carriage return go at the end of the
			// whole block.
			output = leadingSpaces + output + trailingSpaces + "\r";
			m_cdf.ToTransport(output);
		}

		/// <summary>
		/// Picks the largest unit among Hz, kHz, MHz and GHz whose range holds Value, then scales
		/// by that unit's factor. For example, 1500 falls in [1e3, 1e6), so it becomes about 1.5
		/// with "kHz". Values below 1000, including negative ones, and values of 1e12 or more stay
		/// in Hz unscaled. The number is formatted with the current culture's default double
		/// formatting.
		/// </summary>
		public string NormalizeFreq(double Value)
		{
			string unit = "";
			double scaledValue = 0.0;
			if (Value >= 1000.0 && Value < 1000000.0)
			{
				unit = "kHz";
				scaledValue = Value * 0.001;
			}
			else if (Value >= 1000000.0 && Value < 1000000000.0)
			{
				unit = "MHz";
				scaledValue = Value * 1E-06;
			}
			else if (Value >= 1000000000.0 && Value < 1000000000000.0)
			{
				unit = "GHz";
				scaledValue = Value * 1E-09;
			}
			else
			{
				unit = "Hz";
				scaledValue = Value;
			}
			string result = scaledValue + " " + unit;
			return result;
		}

		/// <summary>
		/// Finds the peaks on the trace named by m[2] and reports how many were found. The peak
		/// positions are also handed to the math controls under the slot named by m[1]. m[3] set to
		/// "AMP" orders the peaks by descending amplitude. Any other value keeps the order
		/// GetTracePeaks returned.
		/// </summary>
		public void peaks(string[] m)
		{
			int traceId = translateTraIDtoInt(m[2]);
			int type = translateTraIDtoInt(m[1]);
			string sortBy = m[3];
			int peakCount = 0;
			List<XYPair> peakList = new List<XYPair>();
			UserTrace userTrace = m_gpsaEngine.UserTraces[traceId];
			Keysight.SA.Data.IBooleanParameter peakExcursionOn = (Keysight.SA.Data.IBooleanParameter)m_gpsaParms["PeakExcursionOn"]; //determine if excursion is on or if we should use 6 db by default
			Keysight.SA.Data.IRelativeAmplitudeParameter peakExcursion = (Keysight.SA.Data.IRelativeAmplitudeParameter)m_gpsaParms["PeakExcursion"];
			// With peak excursion off, a 6 dB excursion is used. With it on, the parameter's value
			// is used.
			double excursion = 6.0;
			if (peakExcursionOn.Value)
			{
				excursion = peakExcursion.Value;
			}
			Keysight.SA.Data.IBooleanParameter peakThresholdOn = (Keysight.SA.Data.IBooleanParameter)m_gpsaParms["PeakThresholdOn"];
			Keysight.SA.Data.IAmplitudeParameter peakThreshold = (Keysight.SA.Data.IAmplitudeParameter)m_gpsaParms["PeakThreshold"];
			// With the threshold off, peaks are searched down to -90.
			double threshold = -90.0;
			if (peakThresholdOn.Value)
			{
				threshold = peakThreshold.Value;
			}
			peakList.RemoveRange(0, peakList.Count);
			m_gpsaEngine.PkSearchHandler.GetTracePeaks(peakList, userTrace, threshold, excursion); //go and get the peaks

			if (sortBy == "AMP")
			{
				// The list is sorted by ascending Y and then reversed, so the strongest peak comes
				// first.
				peakList.Sort(new XYPair.SortByY());
				peakList.Reverse();
			}
			XYPair[] peakPairs = peakList.ToArray();
			peakCount = peakPairs.Length;
			//create a double array of the x-values of the peaks

			if (peakCount != 0)
			{
				double[] peakXValues = new double[peakCount];
				for (int i = 0; i < peakCount; i++)
				{
					peakXValues[i] = peakPairs[i].X;
				}
				m_mathControls.UpdatePeakSearchTrace(type, peakXValues);//only do this if something was found
			}
			else
			{
				m_mathControls.UpdatePeakSearchTrace(type); //pass 0 peaks found.
			}

			m_cdf.ToTransport(peakCount.ToString());
		}

		/// <summary>
		/// Maps TRA, TRB and TRC, in any letter case, to 0, 1 and 2. Every other text yields -1.
		/// </summary>
		private int translateTraIDtoInt(string tra)
		{
			switch (tra.ToUpper())
			{
				case "TRA":
					return 0;
				case "TRB":
					return 1;
                case "TRC":
                    return 2;
				default:
					return -1;
			}
		}

		/// <summary>
		/// Runs a peak search on the active marker and reports its point index. mktrace is called
		/// first, with the same tokens, before the search runs.
		/// </summary>
		public void pkpos(string[] m)
		{
			mktrace(m);
			Keysight.SA.Data.IDoubleParameterArray markerXPoint = (Keysight.SA.Data.IDoubleParameterArray)m_gpsaParms["MarkerXPoint"];
			m_markerControls.GetActiveMarker.DoPeakSearch();
			// The reported point is the MarkerXPoint value plus 1.
			double markerPoint = markerXPoint[m_markerControls.ActiveMarker - 1].Value + 1.0;
			m_cdf.ToTransport(markerPoint.ToString());
		}

		/// <summary>
		/// Presets the instrument. Both frequency arguments are ignored.
		/// </summary>
		public void preset(double fStart, double fStop)
		{
			m_cdf.PresetInstrument(null);
		}

		public void pp(string[] m)
		{
			m_cdf.ToScpi(":POW:PCEN");
		}

		public void print(string[] m)
		{
			m_cdf.ToScpi(":HCOPY");
		}

		/// <summary>
		/// Measures occupied bandwidth and reports it. The handler also places markers to show the
		/// result. The marker calls receive arrays laid out like the m arrays of other handlers:
		/// the full text, then the number at index 1, then the unit at index 2.
		/// </summary>
		public void pwrbw_q(string[] m)
		{
			m_markerControls.DisableAllMarkers();
			m_obwMeas.StartFrequency = (m_gpsaParms["Start Frequency"] as Keysight.SA.Data.IFrequencyParameter).Value;
			m_obwMeas.StopFrequency = (m_gpsaParms["Stop Frequency"] as Keysight.SA.Data.IFrequencyParameter).Value;
			bool zeroSpan = (m_gpsaParms["ZeroSpanBoolean"] as Keysight.SA.Data.IBooleanParameter).Value;
			double sweepTime = (m_gpsaParms["Sweep Time"] as Keysight.SA.Data.ITimeParameter).Value;
			double occupiedPowerPercent;
			// A non-empty m[2] is stored as the new occupied-power percentage. The stored value is
			// then read back, so if m_State keeps a different value, the kept value is the one
			// used. An empty m[2] reuses the stored percentage.
			if (m[2] != "")
			{
				occupiedPowerPercent = double.Parse(m[2]);
				m_State.occupiedPowerPercent = occupiedPowerPercent;
				if (m_State.occupiedPowerPercent != occupiedPowerPercent)
				{
					occupiedPowerPercent = m_State.occupiedPowerPercent;
				}
			}
			else
			{
				occupiedPowerPercent = m_State.occupiedPowerPercent;
			}
			double occupiedBandwidth;
			if (!zeroSpan)
			{
				// With a span, the bandwidth comes from m_obwMeas. A normal marker is placed at
				// the lower edge, and a delta marker is placed at the bandwidth away from it.
				m_obwMeas.TraceID = m_utilities.String2TraceMapping(m[1]);
				occupiedBandwidth = m_obwMeas.Execute();
				mkn_n(new string[]
				{
					m_obwMeas.MinMarkerX + "HZ",
					m_obwMeas.MinMarkerX.ToString(),
					"HZ"
				});
				mkd_n(new string[]
				{
					occupiedBandwidth + "HZ",
					occupiedBandwidth.ToString(),
					"HZ"
				});
			}
			else
			{
				// In zero span no bandwidth is measured, and 0 is reported. The markers are set in
				// time instead. For example, 99 percent over a 0.1 s sweep puts the marker at (100
				// - 99) / 200 * 0.1 = 0.0005 s and the delta at 0.99 * 0.1 = 0.099, sent with the
				// unit text "MHZ".
				occupiedBandwidth = 0.0;
				mkt_n(new string[]
				{
					(100.0 - occupiedPowerPercent) / 200.0 * sweepTime + "S",
					((100.0 - occupiedPowerPercent) / 200.0 * sweepTime).ToString(),
					"S"
				});
				mkd_n(new string[]
				{
					occupiedPowerPercent / 100.0 * sweepTime + "MHZ",
					(occupiedPowerPercent / 100.0 * sweepTime).ToString(),
					"MHZ"
				});
			}
			m_cdf.ToTransport(m_utilities.FormatFrequency(occupiedBandwidth));
		}

		public void pwruptime(string[] m)
		{
			// The queried power-on time is multiplied by 1000 and reduced modulo 4290000000. For
			// example, 5e9 becomes 710000000. The result is then truncated to a whole number for
			// the reply.
			double upTime = double.Parse(m_cdf.QueryScpi(":SYST:PON:TIME?"));
			upTime *= 1000.0;
			upTime -= 4290000000.0 * Math.Floor(upTime / 4290000000.0);
			m_cdf.ToTransport(((long)upTime).ToString());
		}

		/// <summary>
		/// Selects the detector through setDetector and also records the matching enum value in
		/// RLCCurrentDetector. q1 follows the same two steps.
		/// </summary>
		public void q0(string[] m)
		{
			setDetector("EPK");
			Keysight.SA.Data.IEnumParameter currentDetector = (m_gpsaParms["RLCCurrentDetector"] as Keysight.SA.Data.IEnumParameter);
			currentDetector.Value = Agilent.SA.Types.Detector.NormalPlus;
		}

		public void q1(string[] m)
		{
			setDetector("QPD");
			Keysight.SA.Data.IEnumParameter currentDetector = (m_gpsaParms["RLCCurrentDetector"] as Keysight.SA.Data.IEnumParameter);
			currentDetector.Value = Agilent.SA.Types.Detector.QuasiPeak;
		}

		/// <summary>
		/// r1 through r4 each replace the whole status-byte mask with a fixed value. They do not
		/// combine it with the existing bits.
		/// </summary>
		public void r1(string[] m)
		{
			byte statusByteMask = 32;
			m_cdf.StatusByte.StatusByteMask = statusByteMask;
		}

		public void r2(string[] m)
		{
			byte statusByteMask = 36;
			m_cdf.StatusByte.StatusByteMask = statusByteMask;
		}

		public void r3(string[] m)
		{
			byte statusByteMask = 40;
			m_cdf.StatusByte.StatusByteMask = statusByteMask;
		}

		public void r4(string[] m)
		{
			byte statusByteMask = 34;
			m_cdf.StatusByte.StatusByteMask = statusByteMask;
		}

		/// <summary>
		/// The new resolution bandwidth is converted from m[1] and its unit m[2]. Up to model 8565
		/// m_utilities.Number does the conversion; above it Number_8566 does. int.Parse throws if
		/// the four characters from index 2 of the mode text are not digits.
		/// </summary>
		public void rb_n(string[] m)
		{
			Keysight.SA.Data.IEnumParameter emulationMode = (Keysight.SA.Data.IEnumParameter)m_gpsaParms["LegacyEmuMode"];
			int model = int.Parse(emulationMode.Value.ToString().Substring(2, 4));
			if (model <= 8565)
			{
				(m_gpsaParms["Resolution Band Width"] as Keysight.SA.Data.IFrequencyParameter).Value = m_utilities.Number(m[1], m[2]);
			}
			else
			{
				(m_gpsaParms["Resolution Band Width"] as Keysight.SA.Data.IFrequencyParameter).Value = m_utilities.Number_8566(m[1], m[2]);
			}
		}

		/// <summary>
		/// Steps the resolution bandwidth up or down, switches auto mode, or sets a value. The
		/// regex match is not anchored, so any argument containing a digit takes the step branch
		/// and must then parse wholly as an integer.
		/// </summary>
		public void rb(string[] m)
		{
			Regex regex = new Regex("-?\\d+");
			if (regex.Match(m[1]).Success)
			{
				int steps = int.Parse(m[1]);
				// A positive count sends that many BAND UP commands, and a negative count sends
				// that many BAND DOWN. A count of 0 sends nothing.
				if (steps > 0)
				{
					for (int i = 0; i < steps; i++)
					{
						m_cdf.ToScpi(":BAND UP");
					}
					return;
				}
				if (steps != 0 && steps < 0)
				{
					for (int j = 0; j < Math.Abs(steps); j++)
					{
						m_cdf.ToScpi(":BAND DOWN");
					}
					return;
				}
			}
			else
			{
				string setting = m[1].ToUpper();
				if ("AUTO" == setting)
				{
					m_cdf.ToScpi(":BAND:AUTO ON");
					return;
				}
				if ("MAN" == setting)
				{
					m_cdf.ToScpi(":BAND:AUTO OFF");
					return;
				}
				// Any text other than AUTO or MAN is passed through r2s and sent as the bandwidth
				// value.
				m_cdf.ToScpi(":BAND " + r2s(m[1]));
			}
		}

		public void rb_q(string[] m)
		{
			Keysight.SA.Data.IFrequencyParameter resolutionBandwidth = m_gpsaParms["Resolution Band Width"] as Keysight.SA.Data.IFrequencyParameter;
			Keysight.SA.Data.IEnumParameter emulationMode = (Keysight.SA.Data.IEnumParameter)m_gpsaParms["LegacyEmuMode"];
			int model = int.Parse(emulationMode.Value.ToString().Substring(2, 4));
			if (model <= 8565)
			{
				m_utilities.SendGeneric(resolutionBandwidth.Value);
				return;
			}
			// Above model 8565 the value is written with one decimal place, so 3000000 is sent as
			// "3000000.0".
			m_cdf.ToTransport(resolutionBandwidth.Value.ToString("0.0"));
		}

		/// <summary>
		/// The instrument holds the span-to-bandwidth ratio as the reciprocal of rbr, so rbr 0.011
		/// is sent as about 90.9.
		/// </summary>
		public void rbr_set(double rbr)
		{
			m_cdf.ToScpi(":FREQ:SPAN:BAND:RAT " + 1.0 / rbr);
		}

		public void rbr_n(string[] m)
		{
			double rbr = double.Parse(m[1]);
			rbr_set(rbr);
		}

		public void rbr(string[] m)
		{
			if (m[1].ToUpper() == "AUTO")
			{
				// AUTO sets the ratio to 0.011.
				rbr_set(0.011);
				return;
			}
			// The queried ratio is inverted and rounded to three decimals. For example, 90.9 gives
			// 1/90.9 ≈ 0.0110011, and (int)(0.5 + 11.0011) / 1000 gives 0.011. increment125 then
			// adjusts it using m[1] before the result is sent back.
			double ratio = (int)(0.5 + 1000.0 * (1.0 / double.Parse(m_cdf.QueryScpi(":FREQ:SPAN:BAND:RAT?")))) / 1000.0;
			ratio = increment125(ratio, m[1]);
			rbr_set(ratio);
		}

		public void rbr_q(string[] m)
		{
			double ratio = (int)(0.5 + 1000.0 * (1.0 / double.Parse(m_cdf.QueryScpi(":FREQ:SPAN:BAND:RAT?")))) / 1000.0;
			m_utilities.SendGeneric(ratio.ToString());
		}

		/// <summary>
		/// Register arguments of 0 or less become 10. Arguments above 9 become 9. Values from 1 to
		/// 9 pass unchanged to *RCL.
		/// </summary>
		public void rcls_n(string[] m)
		{
			if (int.Parse(m[1]) <= 0)
			{
				m[1] = "10";
			}
			else if (int.Parse(m[1]) > 9)
			{
				m[1] = "9";
			}
			m_cdf.ToScpi("*RCL " + m[1]);
		}

		/// <summary>
		/// Recalls a named state through IStateManager. If that service is absent, nothing happens.
		/// </summary>
		public void rcls(string[] m)
		{
			IStateManager stateManager = InstrumentServiceProvider.GetService<IStateManager>();
			if (stateManager == null)
			{
				return;
			}
			if (string.Compare(m[1], "last", StringComparison.OrdinalIgnoreCase) == 0)
			{
				m_cdf.Comment("Use register 11 to store the last state");
				// "last" recalls register 11.
				stateManager.RecallState(11, ".state");
				return;
			}
			if (string.Compare(m[1], "pwron", StringComparison.OrdinalIgnoreCase) == 0)
			{
				// "pwron" recalls register 12. When that recall returns false, the instrument is
				// preset instead.
				if (!stateManager.RecallState(12, ".state"))
				{
					this.preset(this.m_instrument.InstPstMinFreq, this.m_instrument.HighBandMaxFreq);
				}
				m_cdf.Comment("Use register 10 to store the power on state");
				return;
			}
			// Any other name posts an invalid-parameter error, if a message service exists.
			IMessageService messageService = InstrumentServiceProvider.GetService<IMessageService>();
			if (messageService != null)
			{
				messageService.PostErrorMsg(Keysight.Ccl.Api.ScpiStatusNumber.T2220_InvalidParameter, "Invalid parameter : " + m[1]);
			}
		}

		public void resetrl(string[] m)
		{
			m_cdf.ToScpi(":DISP:WIND:TRAC:Y:RLEV 0");
		}

		/// <summary>
		/// Reports a revision string. A non-blank RLCUserRev is sent as it is. Otherwise up to
		/// model 8565 a fixed string is sent. Above that model, a six-digit code is built from the
		/// last write time of the executable. If that file is not found relative to the current
		/// directory, no reply is sent at all.
		/// </summary>
		public void rev(string[] m)
		{
			Keysight.SA.Data.IStringParameter userRevision = (m_gpsaParms["RLCUserRev"] as Keysight.SA.Data.IStringParameter);
			if (string.IsNullOrWhiteSpace(userRevision.Value))
			{
				Keysight.SA.Data.IEnumParameter emulationMode = (Keysight.SA.Data.IEnumParameter)m_gpsaParms["LegacyEmuMode"];
				int model = int.Parse(emulationMode.Value.ToString().Substring(2, 4));
				if (model <= 8565)
				{
					m_cdf.ToTransport("990108");
					return;
				}
				string exePath = "Agilent.SA.xSA.exe";
				if (!File.Exists(exePath))
				{
					return;
				}
				DateTime lastWriteTime = File.GetLastWriteTime(exePath);
				// The year is counted from 1950 and cut or padded to two digits: 105 becomes "05"
				// and 7 becomes "07". Month and day are zero-padded to two digits as well.
				string year = (lastWriteTime.Year - 1950).ToString();
				string month = lastWriteTime.Month.ToString();
				string day = lastWriteTime.Day.ToString();
				if (year.Length > 2)
				{
					year = year.Substring(year.Length - 2, 2);
				}
				if (year.Length < 2)
				{
					year = "0" + year;
				}
				if (month.Length < 2)
				{
					month = "0" + month;
				}
				if (day.Length < 2)
				{
					day = "0" + day;
				}
				m_cdf.ToTransport(year + month + day);
				return;
			}
			m_cdf.ToTransport(userRevision.Value);
		}

		public void rl_n(string[] m)
		{
			Keysight.SA.Data.IEnumParameter emulationMode = (Keysight.SA.Data.IEnumParameter)m_gpsaParms["LegacyEmuMode"];
			int model = int.Parse(emulationMode.Value.ToString().Substring(2, 4));
			// The old reference level is read before the change so UpdateDLFromRL can shift the
			// display line by the difference.
			string prevRlev = m_cdf.QueryScpi(":DISP:WIND:TRAC:Y:RLEV?");
			if (model <= 8565)
			{
				// Up to model 8565 the number and its converted unit text are sent as they are.
				// Above it, the value is converted to dBm using the current Y-axis unit and sent
				// in DBM.
				m_cdf.ToScpi(":DISP:WIND:TRAC:Y:RLEV " + m[1] + r2s(this.ignoreFrequencyTimeUnits(m[2])));
			}
			else
			{
				Keysight.SA.Data.IAmplitudeUnitParameter yAxisUnit = (m_gpsaParms["Y Axis Unit"] as Keysight.SA.Data.IAmplitudeUnitParameter);
				string unit = yAxisUnit.FormattedValue.ToString();
				double referenceLevel = m_utilities.ToDBM_8566(m[1].ToUpper(), m[2], unit, false);
				m_cdf.ToScpi(":DISP:WIND:TRAC:Y:RLEV " + referenceLevel + "DBM");
			}
			string prevDline = m_cdf.QueryScpi(":DISP:WIND:TRAC:Y:DLIN?");
			this.UpdateDLFromRL(prevRlev, prevDline);
		}
		/// <summary>
		/// Steps or sets the reference level. In LOG spacing, steps use the instrument's own UP and
		/// DOWN commands, one per step. In linear spacing, increment125 is applied once per step to
		/// the queried level, and the final value is sent once. A step count of 0 changes nothing,
		/// but the display-line update still runs.
		/// </summary>
		public void rl(string[] m)
		{
			string prevRlev = m_cdf.QueryScpi(":DISP:WIND:TRAC:Y:RLEV?");
			Regex regex = new Regex("-?\\d+");
			// The unanchored match sends any argument that contains a digit into the integer
			// branch.
			if (regex.Match(m[1]).Success)
			{
				int steps = int.Parse(m[1]);
				if (steps > 0)
				{
					if (m_cdf.QueryScpi(":DISP:WIND:TRAC:Y:SPAC?") == "LOG")
					{
						for (int i = 0; i < steps; i++)
						{
							m_cdf.ToScpi(":DISP:WIND:TRAC:Y:RLEV UP");
						}
					}
					else
					{
						double referenceLevelUp = double.Parse(m_cdf.QueryScpi(":DISP:WIND:TRAC:Y:RLEV?"));
						for (int j = 0; j < steps; j++)
						{
							referenceLevelUp = this.increment125(referenceLevelUp, "UP");
						}
						m_cdf.ToScpi(":DISP:WIND:TRAC:Y:RLEV " + referenceLevelUp);
					}
				}
				else if (steps != 0 && steps < 0)
				{
					if (m_cdf.QueryScpi(":DISP:WIND:TRAC:Y:SPAC?") == "LOG")
					{
						for (int k = 0; k < Math.Abs(steps); k++)
						{
							m_cdf.ToScpi(":DISP:WIND:TRAC:Y:RLEV DOWN");
						}
					}
					else
					{
						double referenceLevelDown = double.Parse(m_cdf.QueryScpi(":DISP:WIND:TRAC:Y:RLEV?"));
						for (int l = 0; l < Math.Abs(steps); l++)
						{
							referenceLevelDown = this.increment125(referenceLevelDown, "DN");
						}
						m_cdf.ToScpi(":DISP:WIND:TRAC:Y:RLEV " + referenceLevelDown);
					}
				}
			}
			else
			{
				m_cdf.Comment("If in linear mode, calculate reference level step");
				if (m_cdf.QueryScpi(":DISP:WIND:TRAC:Y:SPAC?") == "LOG")
				{
					m_cdf.ToScpi(":DISP:WIND:TRAC:Y:RLEV " + r2s(m[1]));
				}
				else
				{
					// In linear spacing a non-numeric argument is passed to increment125 as its
					// direction text.
					m_cdf.ToScpi(":DISP:WIND:TRAC:Y:RLEV " + this.increment125(double.Parse(m_cdf.QueryScpi(":DISP:WIND:TRAC:Y:RLEV?")), m[1]));
				}
			}

			string prevDline = m_cdf.QueryScpi(":DISP:WIND:TRAC:Y:DLIN?");
			this.UpdateDLFromRL(prevRlev, prevDline);

		}

		/// <summary>
		/// Moves the display line by the same amount the reference level moved. Models up to 8565
		/// skip this. If any of the three levels fails to parse, the line is left as it is. For
		/// example, a level change from -10 to 0 with a line at -30 sends "-20.00" followed by the
		/// Y-axis unit text.
		/// </summary>
		private void UpdateDLFromRL(string prevRlev, string prevDline)
		{
			Keysight.SA.Data.IEnumParameter emulationMode = (Keysight.SA.Data.IEnumParameter)m_gpsaParms["LegacyEmuMode"];
			int model = int.Parse(emulationMode.Value.ToString().Substring(2, 4));
			if (model <= 8565)
			{
				return;
			}
			double previousReferenceLevel = -999.0;
			if (!Double.TryParse(prevRlev, out previousReferenceLevel ))
			{
				return;
			}

			double previousDisplayLine = -999.0;
			if (!Double.TryParse(prevDline, out previousDisplayLine))
			{
				return;
			}

			double referenceLevel = -999.0;
			string rlev = m_cdf.QueryScpi(":DISP:WIND:TRAC:Y:RLEV?");
			if (!Double.TryParse(rlev, out referenceLevel))
			{
				return;
			}

			double displayLine = previousDisplayLine + (referenceLevel - previousReferenceLevel);
			Keysight.SA.Data.IAmplitudeUnitParameter yAxisUnit = (m_gpsaParms["Y Axis Unit"] as Keysight.SA.Data.IAmplitudeUnitParameter);
			string unit = yAxisUnit.FormattedValue.ToString();
			m_cdf.ToScpi(":DISP:WIND:TRAC:Y:DLIN " + string.Format("{0:0.00}", displayLine) + unit);
		}

		public void rl_q(string[] m)
		{
			m_utilities.SendPower(m_cdf.QueryScpi(":DISP:WIND:TRAC:Y:RLEV?"));
		}

		/// <summary>
		/// Sends m[1] as it is. roffset passes it through r2s first.
		/// </summary>
		public void roffset_n(string[] m)
		{
			m_cdf.ToScpi(":DISP:WIND:TRAC:Y:RLEV:OFFS " + m[1]);
		}

		public void roffset(string[] m)
		{
			m_cdf.ToScpi(":DISP:WIND:TRAC:Y:RLEV:OFFS " + r2s(m[1]));
		}

		public void roffset_q(string[] m)
		{
			// Up to model 8565 the raw query text goes to SendInteger. Above it, the text is
			// parsed to a double for SendGeneric.
			Keysight.SA.Data.IEnumParameter emulationMode = (Keysight.SA.Data.IEnumParameter)m_gpsaParms["LegacyEmuMode"];
			int model = int.Parse(emulationMode.Value.ToString().Substring(2, 4));
			if (model <= 8565)
			{
				m_utilities.SendInteger(m_cdf.QueryScpi(":DISP:WIND:TRAC:Y:RLEV:OFFS?"));
				return;
			}
			m_utilities.SendGeneric(double.Parse(m_cdf.QueryScpi(":DISP:WIND:TRAC:Y:RLEV:OFFS?")));
		}

		public void rqs_q(string[] m)
		{
			m_cdf.ToTransport(m_cdf.StatusByte.StatusByteMask.ToString());
		}

		public void rqs_n(string[] m)
		{
			// The argument is parsed as an int and cast to byte before it becomes the status-byte
			// mask.
			byte statusByteMask = (byte)int.Parse(m[1]);
			m_cdf.StatusByte.StatusByteMask = statusByteMask;
		}

		/// <summary>
		/// Computes the root mean square of a trace in display units. Each point is converted to
		/// integer display units and squared, the squares are summed, the sum is divided by the
		/// sweep point count, and the square root is taken. For example, the points 3 and 4 give
		/// sqrt((9 + 16) / 2) ≈ 3.54. With zero sweep points the division is 0.0 / 0, which gives
		/// NaN.
		/// </summary>
		public void rms(string[] m)
		{
			string tra = m[1].ToUpper();
			int sweepPoints = (m_gpsaParms["Sweep Points"] as Keysight.SA.Data.IIntParameter).Value;
			double[] traceData = new double[sweepPoints];
			m_traceControls.GetTraceData(m_utilities.String2TraceMapping(tra), traceData);
			int sumOfSquares = 0;
			foreach (double traceValue in traceData)
			{
				int displayUnits = m_displayControls.YValToDisplayUnits(traceValue);
				sumOfSquares += displayUnits * displayUnits;
			}
			double rmsValue = (double)sumOfSquares / sweepPoints;
			rmsValue = Math.Sqrt(rmsValue);
			m_cdf.ToTransport(rmsValue.ToString());
		}

		public void sadd(string[] m)
		{
			m_limitControls.PrepareForAdding();
		}

		/// <summary>
		/// Takes the file name from m[0] by dropping its first five characters and trimming the
		/// rest, so "abcde file1" yields "file1". Texts of five characters or fewer send nothing.
		/// </summary>
		public void scrlc_n(string[] m)
		{
			string fileName = m[0];
			if (fileName.Length <= 5)
			{
				return;
			}
			fileName = fileName.Substring(5, fileName.Length - 5).Trim();
			m_cdf.ToScpi("MMEM:STOR:SCR " + fileName);
		}

		public void saves_n(string[] m)
		{
			Keysight.SA.Data.IEnumParameter emulationMode = (Keysight.SA.Data.IEnumParameter)m_gpsaParms["LegacyEmuMode"];
			int model = int.Parse(emulationMode.Value.ToString().Substring(2, 4));
			// Up to model 8565 the register mapping matches rcls_n: 0 or less becomes 10 and above
			// 9 becomes 9. Above that model, saving is refused with an advisory while
			// m_lockSaveRecall8566 is set, and the register is clamped to 1 through 6.
			if (model <= 8565)
			{
				if (int.Parse(m[1]) <= 0)
				{
					m[1] = "10";
				}
				else if (int.Parse(m[1]) > 9)
				{
					m[1] = "9";
				}
				m_cdf.ToScpi("*SAV " + m[1]);
				return;
			}
			// Any earlier lock advisory is cleared first, so it stays visible only while the lock
			// is still set.
			m_message.ClearAdvisoryMsg(RLBCStrings.SAVE_LOCK);
			if (m_lockSaveRecall8566.Value)
			{
				m_message.PostAdvisoryMsg(RLBCStrings.SAVE_LOCK);
				return;
			}
			if (int.Parse(m[1]) < 1)
			{
				m[1] = "1";
			}
			else if (int.Parse(m[1]) > 6)
			{
				m[1] = "6";
			}
			m_cdf.ToScpi("*SAV " + m[1]);
		}

		/// <summary>
		/// Only "pwron" is accepted. It saves to register 12, the same register rcls reads for
		/// "pwron". With no state manager, nothing happens. Any other name posts an
		/// invalid-parameter error.
		/// </summary>
		public void saves(string[] m)
		{
			if (string.Compare(m[1], "pwron", StringComparison.OrdinalIgnoreCase) == 0)
			{
				IStateManager stateManager = InstrumentServiceProvider.GetService<IStateManager>();
				if (stateManager != null)
				{
					stateManager.SaveState(12, ".state");
					return;
				}
			}
			else
			{
				IMessageService messageService = InstrumentServiceProvider.GetService<IMessageService>();
				if (messageService != null)
				{
					messageService.PostErrorMsg(Keysight.Ccl.Api.ScpiStatusNumber.T2220_InvalidParameter, "Invalid parameter : " + m[1]);
				}
			}
		}

		/// <summary>
		/// Stores a trace to a file named from the trace and a register. Exactly three tokens are
		/// required; otherwise nothing is sent. A register that does not parse becomes 0, and any
		/// other value is clamped to 0 through 7. Only TRB selects TRACE2; everything else uses
		/// TRACE1. For example, TRB with 9 stores TRACE2 to "TRB.7.trace".
		/// </summary>
		public void savet(string[] m)
		{
			if (m == null || m.Length != 3)
			{
				return;
			}
			int traceId = translateTraIDtoInt(m[1]);
			int register = 0;
			if (!int.TryParse(m[2], out register))
			{
				register = 0;
			}
            if (register < 0)
            {
                register = 0;
            }
            if (register > 7)
			{
				register = 7;
			}

            string traceName = "";
			string filePrefix = "";
			if (traceId == 1)
			{
				traceName = "TRACE2";
				filePrefix = "TRB";
			}
			else //default is TRACE1
			{
				traceName = "TRACE1";
				filePrefix = "TRA";
			}

			m_cdf.ToScpi("MMEM:STOR:TRAC " + traceName + ",\"" + filePrefix + "." + register + ".trace\"");
		}

		public void scaletype(string[] m)
		{
			// Exactly two tokens are required. Only LOG, ignoring case and spaces, selects log
			// spacing; any other argument selects linear.
			if (m == null || m.Length !=2 )
			{
				return;
			}
			if (m[1].Trim().ToUpper() == "LOG")
			{
				m_cdf.ToScpi("DISPlay:WINDow:TRACe:Y:SCALe:SPACing LOG");
			}
			else
			{
				m_cdf.ToScpi("DISPlay:WINDow:TRACe:Y:SCALe:SPACing LIN");
			}
		}

		public void scaletype_q(string[] m)
		{
			string spacing = m_cdf.QueryScpi("DISPlay:WINDow:TRACe:Y:SCALe:SPACing?");
			// Any reply that starts with LOG after trimming is reported as LOG. Every other reply
			// is reported as LIN.
			if (spacing.Trim().ToUpper().StartsWith("LOG"))
			{
				m_cdf.ToTransport("LOG");
				return;
			}
			m_cdf.ToTransport("LIN");
		}

		/// <summary>
		/// Closes the current limit segment and then clears IsFlat.
		/// </summary>
		public void sdon(string[] m)
		{
			m_limitControls.SegmentDone();
			m_limitControls.IsFlat = false;
		}
	}
}
