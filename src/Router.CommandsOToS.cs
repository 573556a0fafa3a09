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
		public void ot(string[] m)
		{
			string text = "\r\n";
			text += "\r\n";
			Keysight.SA.Data.IFrequencyParameter frequencyParameter = (m_gpsaParms["Resolution Band Width"] as Keysight.SA.Data.IFrequencyParameter);
			text = text + "RES BW " + frequencyParameter.FormattedValue.ToString() + "\r\n";
			Keysight.SA.Data.IFrequencyParameter frequencyParameter2 = (m_gpsaParms["Video Bandwidth"] as Keysight.SA.Data.IFrequencyParameter);
			text = text + "VBW " + frequencyParameter2.FormattedValue.ToString() + "\r\n";
			Keysight.SA.Data.ITimeParameter timeParameter = (Keysight.SA.Data.ITimeParameter)m_gpsaParms["Sweep Time"];
			text = text + "SWP " + timeParameter.FormattedValue.ToString() + "\r\n";
			Keysight.SA.Data.IRelativeAmplitudeParameter relativeAmplitudeParameter = (Keysight.SA.Data.IRelativeAmplitudeParameter)m_gpsaParms["TotalAtten"];
			text = text + "ATTEN " + relativeAmplitudeParameter.FormattedValue.ToString() + "\r\n";
			Keysight.SA.Data.IAmplitudeParameter amplitudeParameter = (m_gpsaParms["YRefValue"] as Keysight.SA.Data.IAmplitudeParameter);
			text = text + "REF " + amplitudeParameter.FormattedValue.ToString() + "\r\n";
			Agilent.SA.Measurements.ScaleTypeEnumParam scaleTypeEnumParam = (Agilent.SA.Measurements.ScaleTypeEnumParam)m_gpsaParms["Y Scale Type"];
			Keysight.SA.Data.IRelativeAmplitudeParameter relativeAmplitudeParameter2 = (m_gpsaParms["YScalePerDiv"] as Keysight.SA.Data.IRelativeAmplitudeParameter);
			if (scaleTypeEnumParam.Value == Agilent.SA.Types.ScaleType.Linear)
			{
				text += "LINEAR\r\n";
			}
			else
			{
				text = text + relativeAmplitudeParameter2.FormattedValue.ToString() + "/\r\n";
			}
			Keysight.SA.Data.IEnumParameterArray enumParameterArray = (Keysight.SA.Data.IEnumParameterArray)m_gpsaParms["Detector"];
			if ((Agilent.SA.Types.Detector)enumParameterArray[FindTrace() - 1].Value == Agilent.SA.Types.Detector.Sample)
			{
				text += "SAMPLE\r\n";
			}
			else if ((Agilent.SA.Types.Detector)enumParameterArray[0].Value == Agilent.SA.Types.Detector.Peak)
			{
				text += "POS PK\r\n";
			}
			else if ((Agilent.SA.Types.Detector)enumParameterArray[0].Value == Agilent.SA.Types.Detector.Normal)
			{
				text += "NEG PK\r\n";
			}
			else
			{
				text += "\r\n";
			}
			Keysight.SA.Data.IFrequencyParameter frequencyParameter3 = (Keysight.SA.Data.IFrequencyParameter)m_gpsaParms["Center Frequency"];
			Keysight.SA.Data.IFrequencyParameter frequencyParameter4 = (Keysight.SA.Data.IFrequencyParameter)m_gpsaParms["Start Frequency"];
			Keysight.SA.Data.IFrequencyParameter frequencyParameter5 = (Keysight.SA.Data.IFrequencyParameter)m_gpsaParms["Stop Frequency"];
			Keysight.SA.Data.IFrequencyParameter frequencyParameter6 = (Keysight.SA.Data.IFrequencyParameter)m_gpsaParms["Span"];
			Keysight.SA.Data.IFrequencyParameter frequencyParameter7 = (Keysight.SA.Data.IFrequencyParameter)m_gpsaParms["Frequency Offset"];
			Keysight.SA.Data.IBooleanParameter booleanParameter = (Keysight.SA.Data.IBooleanParameter)m_gpsaParms["CenterSpanMode"];
			if (booleanParameter.Value)
			{
				text = text + "CENTER " + frequencyParameter3.FormattedValue.ToString() + "\r\n";
				text = text + "SPAN " + frequencyParameter6.FormattedValue.ToString() + "\r\n";
			}
			else
			{
				text = text + "START " + frequencyParameter4.FormattedValue.ToString() + "\r\n";
				text = text + "STOP " + frequencyParameter5.FormattedValue.ToString() + "\r\n";
			}
			Keysight.SA.Data.IRelativeAmplitudeParameter relativeAmplitudeParameter3 = (m_gpsaParms["ReferenceLevelOffset"] as Keysight.SA.Data.IRelativeAmplitudeParameter);
			text = text + "OFFSET " + relativeAmplitudeParameter3.FormattedValue.ToString() + "\r\n";
			Keysight.SA.Data.IBooleanParameter booleanParameter2 = (Keysight.SA.Data.IBooleanParameter)m_gpsaParms["DisplayLineState"];
			Keysight.SA.Data.IAmplitudeParameter amplitudeParameter2 = (Keysight.SA.Data.IAmplitudeParameter)m_gpsaParms["DisplayLineValue"];
			if (booleanParameter2.Value)
			{
				text = text + "DL " + amplitudeParameter2.FormattedValue.ToString() + "\r\n";
			}
			else
			{
				text += "\r\n";
			}
			Keysight.SA.Data.IDoubleParameter doubleParameter = (m_gpsaParms["PeakThreshold"] as Keysight.SA.Data.IDoubleParameter);
			Keysight.SA.Data.IBooleanParameter booleanParameter3 = (m_gpsaParms["PeakThresholdOn"] as Keysight.SA.Data.IBooleanParameter);
			text = text + "TH " + doubleParameter.FormattedValue.ToString() + "\r\n";
			if (m_markerControls.m_Markers[m_markerControls.ActiveMarker - 1].Mode == LegacyMarkerMode.Off)
			{
				text += "\r\n";
				text += "\r\n";
			}
			else
			{
				double xValue = m_markerControls.m_Markers[m_markerControls.ActiveMarker - 1].XValue;
				string value = NormalizeFreq(xValue);
				text = text + "MKR " + value + "\r\n";
				Keysight.SA.Data.IMarkerYParameterArray markerYParameterArray = (m_gpsaParms["MarkerY"] as Keysight.SA.Data.IMarkerYParameterArray);
				text = text + markerYParameterArray[m_markerControls.ActiveMarker - 1].FormattedValue.ToString() + "\r\n";
			}
			Keysight.SA.Data.IFrequencyParameter frequencyParameter8 = (m_gpsaParms["Frequency Offset"] as Keysight.SA.Data.IFrequencyParameter);
			if (frequencyParameter8.Value == 0.0)
			{
				text += "\r\n";
			}
			else
			{
				text = text + "OFS " + frequencyParameter8.FormattedValue.ToString() + "\r\n";
			}
			Keysight.SA.Data.IIntParameter intParameter = (m_gpsaParms["Average Counter"] as Keysight.SA.Data.IIntParameter);
			Keysight.SA.Data.IBooleanParameter booleanParameter4 = (m_gpsaParms["Average State"] as Keysight.SA.Data.IBooleanParameter);
			if (!booleanParameter4.Value)
			{
				text += "\r\n";
			}
			else
			{
				text = text + "VID AVG " + intParameter.Value.ToString() + "\r\n";
			}
			for (int i = 19; i <= 31; i++)
			{
				text += "\r\n";
			}
			string text2 = "";
			for (int j = 0; j < 11; j++)
			{
				text2 += " ";
			}
			string text3 = "";
			for (int k = 0; k < 59; k++)
			{
				text3 += " ";
			}
			text = text2 + text + text3 + "\r";
			m_cdf.ToTransport(text);
		}

		public string NormalizeFreq(double Value)
		{
			string text = "";
			double num = 0.0;
			if (Value >= 1000.0 && Value < 1000000.0)
			{
				text = "kHz";
				num = Value * 0.001;
			}
			else if (Value >= 1000000.0 && Value < 1000000000.0)
			{
				text = "MHz";
				num = Value * 1E-06;
			}
			else if (Value >= 1000000000.0 && Value < 1000000000000.0)
			{
				text = "GHz";
				num = Value * 1E-09;
			}
			else
			{
				text = "Hz";
				num = Value;
			}
			string result = num + " " + text;
			return result;
		}

		public void peaks(string[] m)
		{
			int traceId = translateTraIDtoInt(m[2]);
			int type = translateTraIDtoInt(m[1]);
			string a = m[3];
			int num = 0;
			List<XYPair> list = new List<XYPair>();
			UserTrace userTrace = m_gpsaEngine.UserTraces[traceId];
			Keysight.SA.Data.IBooleanParameter booleanParameter = (Keysight.SA.Data.IBooleanParameter)m_gpsaParms["PeakExcursionOn"]; //determine if excursion is on or if we should use 6 db by default
			Keysight.SA.Data.IRelativeAmplitudeParameter relativeAmplitudeParameter = (Keysight.SA.Data.IRelativeAmplitudeParameter)m_gpsaParms["PeakExcursion"];
			double num2 = 6.0;
			if (booleanParameter.Value)
			{
				num2 = relativeAmplitudeParameter.Value;
			}
			Keysight.SA.Data.IBooleanParameter booleanParameter2 = (Keysight.SA.Data.IBooleanParameter)m_gpsaParms["PeakThresholdOn"];
			Keysight.SA.Data.IAmplitudeParameter amplitudeParameter = (Keysight.SA.Data.IAmplitudeParameter)m_gpsaParms["PeakThreshold"];
			double num3 = -90.0;
			if (booleanParameter2.Value)
			{
				num3 = amplitudeParameter.Value;
			}
			list.RemoveRange(0, list.Count);
			m_gpsaEngine.PkSearchHandler.GetTracePeaks(list, userTrace, num3, num2); //go and get the peaks

			if (a == "AMP")
			{
				list.Sort(new XYPair.SortByY());
				list.Reverse();
			}
			XYPair[] array = list.ToArray();
			num = array.Length;
			//create a double array of the x-values of the peaks

			if (num != 0)
			{
				double[] array2 = new double[num];
				for (int i = 0; i < num; i++)
				{
					array2[i] = array[i].X;
				}
				m_mathControls.UpdatePeakSearchTrace(type, array2);//only do this if something was found
			}
			else
			{
				m_mathControls.UpdatePeakSearchTrace(type); //pass 0 peaks found.
			}

			m_cdf.ToTransport(num.ToString());
		}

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

		public void pkpos(string[] m)
		{
			mktrace(m);
			Keysight.SA.Data.IDoubleParameterArray doubleParameterArray = (Keysight.SA.Data.IDoubleParameterArray)m_gpsaParms["MarkerXPoint"];
			m_markerControls.GetActiveMarker.DoPeakSearch();
			double val = doubleParameterArray[m_markerControls.ActiveMarker - 1].Value + 1.0;
			m_cdf.ToTransport(val.ToString());
		}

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

		public void pwrbw_q(string[] m)
		{
			m_markerControls.DisableAllMarkers();
			m_obwMeas.StartFrequency = (m_gpsaParms["Start Frequency"] as Keysight.SA.Data.IFrequencyParameter).Value;
			m_obwMeas.StopFrequency = (m_gpsaParms["Stop Frequency"] as Keysight.SA.Data.IFrequencyParameter).Value;
			bool value = (m_gpsaParms["ZeroSpanBoolean"] as Keysight.SA.Data.IBooleanParameter).Value;
			double value2 = (m_gpsaParms["Sweep Time"] as Keysight.SA.Data.ITimeParameter).Value;
			double num;
			if (m[2] != "")
			{
				num = double.Parse(m[2]);
				m_State.occupiedPowerPercent = num;
				if (m_State.occupiedPowerPercent != num)
				{
					num = m_State.occupiedPowerPercent;
				}
			}
			else
			{
				num = m_State.occupiedPowerPercent;
			}
			double value3;
			if (!value)
			{
				m_obwMeas.TraceID = m_utilities.String2TraceMapping(m[1]);
				value3 = m_obwMeas.Execute();
				mkn_n(new string[]
				{
					m_obwMeas.MinMarkerX + "HZ",
					m_obwMeas.MinMarkerX.ToString(),
					"HZ"
				});
				mkd_n(new string[]
				{
					value3 + "HZ",
					value3.ToString(),
					"HZ"
				});
			}
			else
			{
				value3 = 0.0;
				mkt_n(new string[]
				{
					(100.0 - num) / 200.0 * value2 + "S",
					((100.0 - num) / 200.0 * value2).ToString(),
					"S"
				});
				mkd_n(new string[]
				{
					num / 100.0 * value2 + "MHZ",
					(num / 100.0 * value2).ToString(),
					"MHZ"
				});
			}
			m_cdf.ToTransport(m_utilities.FormatFrequency(value3));
		}

		public void pwruptime(string[] m)
		{
			double num = double.Parse(m_cdf.QueryScpi(":SYST:PON:TIME?"));
			num *= 1000.0;
			num -= 4290000000.0 * Math.Floor(num / 4290000000.0);
			m_cdf.ToTransport(((long)num).ToString());
		}

		public void q0(string[] m)
		{
			setDetector("EPK");
			Keysight.SA.Data.IEnumParameter enumParameter = (m_gpsaParms["RLCCurrentDetector"] as Keysight.SA.Data.IEnumParameter);
			enumParameter.Value = Agilent.SA.Types.Detector.NormalPlus;
		}

		public void q1(string[] m)
		{
			setDetector("QPD");
			Keysight.SA.Data.IEnumParameter enumParameter = (m_gpsaParms["RLCCurrentDetector"] as Keysight.SA.Data.IEnumParameter);
			enumParameter.Value = Agilent.SA.Types.Detector.QuasiPeak;
		}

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

		public void rb_n(string[] m)
		{
			Keysight.SA.Data.IEnumParameter enumParameter = (Keysight.SA.Data.IEnumParameter)m_gpsaParms["LegacyEmuMode"];
			int num2 = int.Parse(enumParameter.Value.ToString().Substring(2, 4));
			if (num2 <= 8565)
			{
				(m_gpsaParms["Resolution Band Width"] as Keysight.SA.Data.IFrequencyParameter).Value = m_utilities.Number(m[1], m[2]);
			}
			else
			{
				(m_gpsaParms["Resolution Band Width"] as Keysight.SA.Data.IFrequencyParameter).Value = m_utilities.Number_8566(m[1], m[2]);
			}
		}

		public void rb(string[] m)
		{
			Regex regex = new Regex("-?\\d+");
			if (regex.Match(m[1]).Success)
			{
				int num = int.Parse(m[1]);
				if (num > 0)
				{
					for (int i = 0; i < num; i++)
					{
						m_cdf.ToScpi(":BAND UP");
					}
					return;
				}
				if (num != 0 && num < 0)
				{
					for (int j = 0; j < Math.Abs(num); j++)
					{
						m_cdf.ToScpi(":BAND DOWN");
					}
					return;
				}
			}
			else
			{
				string strB = m[1].ToUpper();
				if ("AUTO" == strB)
				{
					m_cdf.ToScpi(":BAND:AUTO ON");
					return;
				}
				if ("MAN" == strB)
				{
					m_cdf.ToScpi(":BAND:AUTO OFF");
					return;
				}
				m_cdf.ToScpi(":BAND " + r2s(m[1]));
			}
		}

		public void rb_q(string[] m)
		{
			Keysight.SA.Data.IFrequencyParameter frequencyParameter = m_gpsaParms["Resolution Band Width"] as Keysight.SA.Data.IFrequencyParameter;
			Keysight.SA.Data.IEnumParameter enumParameter = (Keysight.SA.Data.IEnumParameter)m_gpsaParms["LegacyEmuMode"];
			int num2 = int.Parse(enumParameter.Value.ToString().Substring(2, 4));
			if (num2 <= 8565)
			{
				m_utilities.SendGeneric(frequencyParameter.Value);
				return;
			}
			m_cdf.ToTransport(frequencyParameter.Value.ToString("0.0"));
		}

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
				rbr_set(0.011);
				return;
			}
			double num = (int)(0.5 + 1000.0 * (1.0 / double.Parse(m_cdf.QueryScpi(":FREQ:SPAN:BAND:RAT?")))) / 1000.0;
			num = increment125(num, m[1]);
			rbr_set(num);
		}

		public void rbr_q(string[] m)
		{
			double value = (int)(0.5 + 1000.0 * (1.0 / double.Parse(m_cdf.QueryScpi(":FREQ:SPAN:BAND:RAT?")))) / 1000.0;
			m_utilities.SendGeneric(value.ToString());
		}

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

		public void rcls(string[] m)
		{
			IStateManager service = InstrumentServiceProvider.GetService<IStateManager>();
			if (service == null)
			{
				return;
			}
			if (string.Compare(m[1], "last", StringComparison.OrdinalIgnoreCase) == 0)
			{
				m_cdf.Comment("Use register 11 to store the last state");
				service.RecallState(11, ".state");
				return;
			}
			if (string.Compare(m[1], "pwron", StringComparison.OrdinalIgnoreCase) == 0)
			{
				if (!service.RecallState(12, ".state"))
				{
					this.preset(this.m_instrument.InstPstMinFreq, this.m_instrument.HighBandMaxFreq);
				}
				m_cdf.Comment("Use register 10 to store the power on state");
				return;
			}
			IMessageService service2 = InstrumentServiceProvider.GetService<IMessageService>();
			if (service2 != null)
			{
				service2.PostErrorMsg(Keysight.Ccl.Api.ScpiStatusNumber.T2220_InvalidParameter, "Invalid parameter : " + m[1]);
			}
		}

		public void resetrl(string[] m)
		{
			m_cdf.ToScpi(":DISP:WIND:TRAC:Y:RLEV 0");
		}

		public void rev(string[] m)
		{
			Keysight.SA.Data.IStringParameter stringParameter = (m_gpsaParms["RLCUserRev"] as Keysight.SA.Data.IStringParameter);
			if (string.IsNullOrWhiteSpace(stringParameter.Value))
			{
				Keysight.SA.Data.IEnumParameter enumParameter = (Keysight.SA.Data.IEnumParameter)m_gpsaParms["LegacyEmuMode"];
				int num2 = int.Parse(enumParameter.Value.ToString().Substring(2, 4));
				if (num2 <= 8565)
				{
					m_cdf.ToTransport("990108");
					return;
				}
				string text = "Agilent.SA.xSA.exe";
				if (!File.Exists(text))
				{
					return;
				}
				DateTime lastWriteTime = File.GetLastWriteTime(text);
				string text2 = (lastWriteTime.Year - 1950).ToString();
				string text3 = lastWriteTime.Month.ToString();
				string text4 = lastWriteTime.Day.ToString();
				if (text2.Length > 2)
				{
					text2 = text2.Substring(text2.Length - 2, 2);
				}
				if (text2.Length < 2)
				{
					text2 = "0" + text2;
				}
				if (text3.Length < 2)
				{
					text3 = "0" + text3;
				}
				if (text4.Length < 2)
				{
					text4 = "0" + text4;
				}
				m_cdf.ToTransport(text2 + text3 + text4);
				return;
			}
			m_cdf.ToTransport(stringParameter.Value);
		}

		public void rl_n(string[] m)
		{
			Keysight.SA.Data.IEnumParameter enumParameter = (Keysight.SA.Data.IEnumParameter)m_gpsaParms["LegacyEmuMode"];
			int num2 = int.Parse(enumParameter.Value.ToString().Substring(2, 4));
			string prevRlev = m_cdf.QueryScpi(":DISP:WIND:TRAC:Y:RLEV?");
			if (num2 <= 8565)
			{
				m_cdf.ToScpi(":DISP:WIND:TRAC:Y:RLEV " + m[1] + r2s(this.ignoreFrequencyTimeUnits(m[2])));
			}
			else
			{
				Keysight.SA.Data.IAmplitudeUnitParameter amplitudeUnitParameter = (m_gpsaParms["Y Axis Unit"] as Keysight.SA.Data.IAmplitudeUnitParameter);
				string value = amplitudeUnitParameter.FormattedValue.ToString();
				double value2 = m_utilities.ToDBM_8566(m[1].ToUpper(), m[2], value, false);
				m_cdf.ToScpi(":DISP:WIND:TRAC:Y:RLEV " + value2 + "DBM");
			}
			string prevDline = m_cdf.QueryScpi(":DISP:WIND:TRAC:Y:DLIN?");
			this.UpdateDLFromRL(prevRlev, prevDline);
		}
		public void rl(string[] m)
		{
			string prevRlev = m_cdf.QueryScpi(":DISP:WIND:TRAC:Y:RLEV?");
			Regex regex = new Regex("-?\\d+");
			if (regex.Match(m[1]).Success)
			{
				int num = int.Parse(m[1]);
				if (num > 0)
				{
					if (m_cdf.QueryScpi(":DISP:WIND:TRAC:Y:SPAC?") == "LOG")
					{
						for (int i = 0; i < num; i++)
						{
							m_cdf.ToScpi(":DISP:WIND:TRAC:Y:RLEV UP");
						}
					}
					else
					{
						double num2 = double.Parse(m_cdf.QueryScpi(":DISP:WIND:TRAC:Y:RLEV?"));
						for (int j = 0; j < num; j++)
						{
							num2 = this.increment125(num2, "UP");
						}
						m_cdf.ToScpi(":DISP:WIND:TRAC:Y:RLEV " + num2);
					}
				}
				else if (num != 0 && num < 0)
				{
					if (m_cdf.QueryScpi(":DISP:WIND:TRAC:Y:SPAC?") == "LOG")
					{
						for (int k = 0; k < Math.Abs(num); k++)
						{
							m_cdf.ToScpi(":DISP:WIND:TRAC:Y:RLEV DOWN");
						}
					}
					else
					{
						double num3 = double.Parse(m_cdf.QueryScpi(":DISP:WIND:TRAC:Y:RLEV?"));
						for (int l = 0; l < Math.Abs(num); l++)
						{
							num3 = this.increment125(num3, "DN");
						}
						m_cdf.ToScpi(":DISP:WIND:TRAC:Y:RLEV " + num3);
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
					m_cdf.ToScpi(":DISP:WIND:TRAC:Y:RLEV " + this.increment125(double.Parse(m_cdf.QueryScpi(":DISP:WIND:TRAC:Y:RLEV?")), m[1]));
				}
			}

			string prevDline = m_cdf.QueryScpi(":DISP:WIND:TRAC:Y:DLIN?");
			this.UpdateDLFromRL(prevRlev, prevDline);

		}

		private void UpdateDLFromRL(string prevRlev, string prevDline)
		{
			Keysight.SA.Data.IEnumParameter enumParameter = (Keysight.SA.Data.IEnumParameter)m_gpsaParms["LegacyEmuMode"];
			int num2 = int.Parse(enumParameter.Value.ToString().Substring(2, 4));
			if (num2 <= 8565)
			{
				return;
			}
			double num3 = -999.0;
			if (!Double.TryParse(prevRlev, out num3 ))
			{
				return;
			}

			double num4 = -999.0;
			if (!Double.TryParse(prevDline, out num4))
			{
				return;
			}

			double num5 = -999.0;
			string rlev = m_cdf.QueryScpi(":DISP:WIND:TRAC:Y:RLEV?");
			if (!Double.TryParse(rlev, out num5))
			{
				return;
			}

			double num6 = num4 + (num5 - num3);
			Keysight.SA.Data.IAmplitudeUnitParameter amplitudeUnitParameter = (m_gpsaParms["Y Axis Unit"] as Keysight.SA.Data.IAmplitudeUnitParameter);
			string value = amplitudeUnitParameter.FormattedValue.ToString();
			m_cdf.ToScpi(":DISP:WIND:TRAC:Y:DLIN " + string.Format("{0:0.00}", num6) + value);
		}

		public void rl_q(string[] m)
		{
			m_utilities.SendPower(m_cdf.QueryScpi(":DISP:WIND:TRAC:Y:RLEV?"));
		}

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
			Keysight.SA.Data.IEnumParameter enumParameter = (Keysight.SA.Data.IEnumParameter)m_gpsaParms["LegacyEmuMode"];
			int num2 = int.Parse(enumParameter.Value.ToString().Substring(2, 4));
			if (num2 <= 8565)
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
			byte statusByteMask = (byte)int.Parse(m[1]);
			m_cdf.StatusByte.StatusByteMask = statusByteMask;
		}

		public void rms(string[] m)
		{
			string tra = m[1].ToUpper();
			int value = (m_gpsaParms["Sweep Points"] as Keysight.SA.Data.IIntParameter).Value;
			double[] array = new double[value];
			m_traceControls.GetTraceData(m_utilities.String2TraceMapping(tra), array);
			int num = 0;
			double[] array2 = array;
			foreach (double input in array2)
			{
				int num2 = m_displayControls.YValToDisplayUnits(input);
				num += num2 * num2;
			}
			double val = (double)num / (double)value;
			val = Math.Sqrt(val);
			m_cdf.ToTransport(val.ToString());
		}

		public void sadd(string[] m)
		{
			m_limitControls.PrepareForAdding();
		}

		public void scrlc_n(string[] m)
		{
			string str = m[0];
			if (str.Length <= 5)
			{
				return;
			}
			str = str.Substring(5, str.Length - 5).Trim();
			m_cdf.ToScpi("MMEM:STOR:SCR " + str);
		}

		public void saves_n(string[] m)
		{
			Keysight.SA.Data.IEnumParameter enumParameter = (Keysight.SA.Data.IEnumParameter)m_gpsaParms["LegacyEmuMode"];
			int num2 = int.Parse(enumParameter.Value.ToString().Substring(2, 4));
			if (num2 <= 8565)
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

		public void saves(string[] m)
		{
			if (string.Compare(m[1], "pwron", StringComparison.OrdinalIgnoreCase) == 0)
			{
				IStateManager service = InstrumentServiceProvider.GetService<IStateManager>();
				if (service != null)
				{
					service.SaveState(12, ".state");
					return;
				}
			}
			else
			{
				IMessageService service2 = InstrumentServiceProvider.GetService<IMessageService>();
				if (service2 != null)
				{
					service2.PostErrorMsg(Keysight.Ccl.Api.ScpiStatusNumber.T2220_InvalidParameter, "Invalid parameter : " + m[1]);
				}
			}
		}

		public void savet(string[] m)
		{
			if (m == null || m.Length != 3)
			{
				return;
			}
			int traceId = translateTraIDtoInt(m[1]);
			int num = 0;
			if (!int.TryParse(m[2], out num))
			{
				num = 0;
			}
            if (num < 0)
            {
                num = 0;
            }
            if (num > 7)
			{
				num = 7;
			}

            string str = "";
			string filePrefix = "";
			if (traceId == 1)
			{
				str = "TRACE2";
				filePrefix = "TRB";
			}
			else //default is TRACE1
			{
				str = "TRACE1";
				filePrefix = "TRA";
			}

			m_cdf.ToScpi("MMEM:STOR:TRAC " + str + ",\"" + filePrefix + "." + num + ".trace\"");
		}

		public void scaletype(string[] m)
		{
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
			string text = m_cdf.QueryScpi("DISPlay:WINDow:TRACe:Y:SCALe:SPACing?");
			if (text.Trim().ToUpper().StartsWith("LOG"))
			{
				m_cdf.ToTransport("LOG");
				return;
			}
			m_cdf.ToTransport("LIN");
		}

		public void sdon(string[] m)
		{
			m_limitControls.SegmentDone();
			m_limitControls.IsFlat = false;
		}
	}
}
