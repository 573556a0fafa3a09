using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Agilent.SA.Types;
using Agilent.SA.Dsp;
using Agilent.SA.GPSA;
using Agilent.SA.Rlbc;
namespace Agilent.SA.Rlbc
{
   public class PhoenixUtilities
   {
      private Parser cdf;


      // These hash tables are used to save redundant case statements and to allow easy addition and subtraction
      //   of Remote Language Compatibility keywords as needed.
      //
      // Translate R2D2 to SCPI
      // Some of the R2D2 commands do not translate to a SCPI parameter.  Those are included also.
      Hashtable r2st = new Hashtable();

      // Translate SCPI to R2D2
      Hashtable s2rt = new Hashtable();

      // Translate Units to Multiplier
      Hashtable unitValue = new Hashtable();

      // Replace character set
      // The last character of the character string must be space.
      public List<string> ReplaceCharSet = new List<string> { "µ ", "U" };

      public PhoenixUtilities(Parser parser)
      {
         cdf = parser;
         // Translate R2D2 Parameter to SCPI Parameter - Detector
         r2st.Add("AVE", "EAV");
         r2st.Add("AVG", "AVER");
         r2st.Add("DBMV", "dBmV");
         // DB and DM both map to DBM, so both resolve to dBm in Normalize.
         r2st.Add("DB", "DBM");
         r2st.Add("DM", "DBM");
         r2st.Add("DN", "DOWN");
         r2st.Add("EPK", "EPOS");
         r2st.Add("EDGE", "EDGE");
         r2st.Add("EXT", "EXT1");  // external trigger, apparently could also be exta
         r2st.Add("FREE", "IMM");
         r2st.Add("FRQ", "FREQ");
         r2st.Add("GZ", "GHZ");
         r2st.Add("IST", "ITIM");
         r2st.Add("KZ", "KHZ");
         r2st.Add("LEVEL", "LEV");     // this was not in 8566/8568/8560ec manual
         r2st.Add("LINE", "LINE");
         r2st.Add("MPK", "MPOS");
         r2st.Add("MZ", "MHZ");
         r2st.Add("NEG", "NEG");
         r2st.Add("NRM", "NORM");
         r2st.Add("POS", "POS");
         r2st.Add("QPD", "QPE");
         r2st.Add("SA", "NORM");
         r2st.Add("SEC", "S");
         r2st.Add("SC", "S");
         r2st.Add("SMP", "SAMP");
         r2st.Add("SR", "SRES");
         r2st.Add("SWT", "TIME");
         r2st.Add("VID", "VID");
         // Translate SCPI Parameter to R2D2 Parameter - Detector
         s2rt.Add("EAV", "AVE");
         s2rt.Add("EDGE", "EDGE");
         s2rt.Add("FREQ", "FRQ");
         s2rt.Add("EXT1", "EXT");
         s2rt.Add("EPOS", "EPK");
         s2rt.Add("IMM", "FREE");
         s2rt.Add("ITIM", "IST");
         s2rt.Add("LEV", "LEVEL");
         s2rt.Add("MPOS", "MPK");
         s2rt.Add("NORM", "NRM");
         s2rt.Add("POS", "POS");
         s2rt.Add("QPE", "QPD");
         s2rt.Add("SAMP", "SMP");
         s2rt.Add("TIME", "SWT");

         // Hash table to save unit multiplicands for numbers with units
         unitValue.Add("HZ", 1.0);
         unitValue.Add("KHZ", 1e3);
         unitValue.Add("MHZ", 1e6);
         unitValue.Add("GHZ", 1e9);
         unitValue.Add("S", 1.0);
         unitValue.Add("MS", 0.001);
         unitValue.Add("US", 1e-6);
      }

      public LegacyTraceMapping String2TraceMapping(string traceString)
      {
         switch (traceString)
         {
            case "TRA":
               return LegacyTraceMapping.TraceA;
            case "TRB":
               return LegacyTraceMapping.TraceB;
            case "TRC":
               return LegacyTraceMapping.TraceC;
            default:
               // Unknown trace names fall back to trace A and raise no error.
               return LegacyTraceMapping.TraceA;
         }
      }

      public string DetectorTypeToLegacyString(Detector detector)
      {
         switch (detector)
         {
            case Detector.Negative:
               return "NEG";
            case Detector.Normal:
               return "NRM";
            case Detector.Positive:
               return "POS";
            case Detector.EmiPeak:
               return "EPK";
            case Detector.MilPeak:
               return "MPK";
            case Detector.Sample:
               return "SMP";
            case Detector.QPeak:
               return "QPD";
            case Detector.Average:
               return "AVG";
            case Detector.RMSAverage:
               return "AVE";
            default:
               throw new Exception("Parameter Error");
         }
      }

      public Detector String2Detector(string detectorString)
      {
         // AUTO and MAN also choose the normal detector.
         switch (detectorString.ToUpper())
         {
            case "NEG":
               return Detector.Negative;
            case "NRM":
            case "AUTO":
            case "MAN":
               return Detector.Normal;
            case "POS":
               return Detector.Positive;
            case "EPK":
               return Detector.EmiPeak;
            case "MPK":
               return Detector.MilPeak;
            case "SMP":
               return Detector.Sample;
            case "QPD":
               return Detector.QPeak;
            case "AVG":
               return Detector.Average;
            case "AVE":
               return Detector.RMSAverage;
            default:
               throw new Exception("Parameter Error");
         }
      }

      // Lagacy communication with PXA GPSA enine has 
      // diffenect Detector Enum value.
      public LagacyPSADetector getLagacyPSADetector(string detectorString)
      {
         switch (detectorString.ToUpper())
         {
            case "NEG":
               return LagacyPSADetector.Negative;
            case "NRM":
            case "AUTO":
            case "MAN":
               return LagacyPSADetector.Normal;
            case "POS":
               return LagacyPSADetector.Positive;
            case "EPK":
               return LagacyPSADetector.EmiPeak;
            case "MPK":
               return LagacyPSADetector.MilPeak;
            case "SMP":
               return LagacyPSADetector.Sample;
            case "QPD":
               return LagacyPSADetector.QPeak;
            case "AVG":
               return LagacyPSADetector.Average;
            case "AVE":
               return LagacyPSADetector.RMSAverage;
            default:
               throw new Exception("Parameter Error");
         }
      }


      // Accepted parameters by 8560ec family
      // FREQ|FRQ 
      // TIME|SWT 
      // ITIM|IST 
      // PER
      // anything else - FREQ
      public MarkerReadOutType String2MarkerReadOut(string readout)
      {
         switch (readout.ToUpper())
         {
            case "FREQ":
            case "FRQ":
            // The default shares the frequency case, so any unknown readout means frequency, as
            // the 8560 list above states.
            default:
               return MarkerReadOutType.Frequency;
            case "TIME":
            case "SWT":
               return MarkerReadOutType.Time;
            case "ITIM":
            case "IST":
               return MarkerReadOutType.Inverse_Time;
            case "PER":
               return MarkerReadOutType.Period;
         }
      }

      public string MarkerReadOutToR2D2(MarkerReadOutType readout)
      {
         switch (readout)
         {
            case MarkerReadOutType.Frequency:
            default:
               return "FRQ";
            case MarkerReadOutType.Inverse_Time:
               return "IST";
            case MarkerReadOutType.Period:
               return "PER";
            case MarkerReadOutType.Time:
               return "SWT";
         }
      }

      public double Reciprocal(string real, string units, out string recip_units)
      {
         // A unit ending in Z is a frequency, so its reciprocal is in seconds; any other non-empty
         // unit gives HZ.
         recip_units = ((units.Length == 0) ? "" : (units.Substring(units.Length - 1) == "Z") ? "S" : "HZ");
         // Normalize throws on units missing from unitValue; a zero value gives infinity.
         return 1.0 / this.Normalize(real, units);
      }

      public double Increment125(double current, string updn)
      {
         // Increment or decrement by the 1-2-5 sequence
         if (updn.ToUpper() == "UP")
         {
            // Use the Epsilon constant (the smallest +double used by the CLR - approximately
            //    4.9E-324 ) to make floating point comparisons - avoids problems with two numbers
            //    approximately the same in floating point that are significantly different as
            //    floating points
            double pow10 = Math.Pow(10.0, Math.Floor(Math.Log10(current) + Double.Epsilon));
            // Example: current 3 gives pow10 1; 2 is not above 3 but 5 is, so 5 is returned.
            // Current 5 gives 10.
            if (2 * pow10 - current > Double.Epsilon) return 2 * pow10;
            if (5 * pow10 - current > Double.Epsilon) return 5 * pow10;
            return 10 * pow10;
         }
         else
         {
            // Dividing by 2 before Log10 keeps the decade below for a value equal to a power of
            // ten: 10 gives pow10 1 and returns 5; 3 returns 2.
            double pow10 = Math.Pow(10.0, Math.Floor(Math.Log10(current / 2.0) + Double.Epsilon));
            if (current - 5 * pow10 > Double.Epsilon) return 5 * pow10;
            if (current - 2 * pow10 > Double.Epsilon) return 2 * pow10;
            return pow10;
         }
      }

      public double Normalize(string real, string units)
      {
         double result = Double.Parse(real);
         if (units.Length > 0)     // normalized version of string empty may be " "
         {
            // A unit that is neither in unitValue nor mapped to one gives null, and the cast then
            // throws.
            result = result * (double)(unitValue[R2S(units.ToUpper())]);
         }
         return (result);
      }

      // Translate a string from R2D2 to SCPI parameter.
      public string R2S(string r2d2)
      {
         if (r2st.ContainsKey(r2d2.ToUpper()))
            return ((r2st[r2d2.ToUpper()]).ToString());
         // Unknown names come back unchanged, in their original case.
         return (r2d2);
      }

      // Translate a string from SCPI to R2D2 parameter.
      public string S2R(string scpi)
      {
         if (s2rt.ContainsKey(scpi.ToUpper()))
            return ((s2rt[scpi.ToUpper()]).ToString());
         return (scpi);
      }

      // Translate a string from SCPI to R2D2 parameter.
      public string S2R(System.Text.RegularExpressions.Group scpi)
      {
         return (S2R(scpi.ToString()));
      }

      // Snarfed this code from normalize but made the units mapping different
      public double Number_8566(string number, string units)  // units need trimmed
      {
         double result = Double.Parse(number);
         units = units.ToUpper();
         // US, UV, MS and MV share their scale factor with the same prefix.
         if (units == "US" || units == "UV") return (1.0E-6 * result);
         if (units == "MS" || units == "MV") return (1.0E-3 * result);
         if (units == "" || units == "HZ" || units == "DM" || units == "DB" || units == "S" || units == "SC" || units == "SEC") return (result);
         if (units == "KHZ" || units == "KZ") return (1.0E+3 * result);
         if (units == "MHZ" || units == "MZ") return (1.0E+6 * result);
         if (units == "GHZ" || units == "GZ") return (1.0E+9 * result);
         // Unknown units leave the number unscaled.
         return (result);
      }

      public double Number(string number, string units)  // units need trimmed
      {
         double result = Double.Parse(number);
         units = units.ToUpper();
         if (units == "" || units == "HZ") return (result);
         if (units == "KHZ" || units == "KZ") return (1.0E+3 * result);
         if (units == "MHZ" || units == "MZ") return (1.0E+6 * result);
         if (units == "GHZ" || units == "GZ") return (1.0E+9 * result);
         return (result);
      }

      public double ToSeconds(string number, string units)
      {
         double result = Double.Parse(number);
         units = units.ToUpper();
         if (units == "" || units == "S" || units == "SC" || units == "SEC") return (result);
         if (units == "MS") return (1.0E-03 * result);
         if (units == "US") return (1.0E-06 * result);
         return (result);
      }

      // No unit means US for PXA GPSA engine
      public double ToSecondsNoUnitUS(string number, string units)
      {
         double result = Double.Parse(number);
         units = units.ToUpper();
         if (units == "S" || units == "SC" || units == "SEC") return (result);
         if (units == "MS") return (1.0E-03 * result);
         // With no unit the value counts as microseconds, unlike ToSeconds.
         if (units == "" || units == "US") return (1.0E-06 * result);
         return (result);
      }

      // Replace the Specific printing Characters before parsing units.
      public string ReplaceSpecificCharacter(string strSource)
      {

         // ReplaceCharSet holds pairs: even entries are the text to find, odd ones their
         // replacement.
         var oldChar = ReplaceCharSet.Where((r, index) =>
         {
            // Get Even index element
            return index % 2 == 0;
         });

         var replaceChar = ReplaceCharSet.Where((r, index) =>
         {
            // Get Odd index element
            return index % 2 == 1;
         });

         // Trim blank
         for (int index = 0; index < oldChar.Count(); index++)
         {
            // The trailing space in each search entry is trimmed before matching.
            String src = oldChar.ElementAt(index).Trim();
            String replace = replaceChar.ElementAt(index);

            // Loops until no match remains, so a replacement that still contains its search text
            // never ends.
            while (strSource.IndexOf(src) >= 0)
            {
               strSource = strSource.Replace(src, replace);
            }
         }

         return strSource;
      }

      public double ToDBM(string number, string units)
      {
         double result = Double.Parse(number);
         units = ReplaceSpecificCharacter(units);
         string u = units.ToUpper();
         // Subtracting 10*log10(50000), about 47.0 dB, turns dBmV into dBm: 0 dBmV is about -47
         // dBm.
         if (u == "DBMV") return (result - 10 * Math.Log10(50000.0));
         if (u == "DBUV" || u == "DBµV") return (result - 10 * Math.Log10(50000.0) - 60.0);
         // 20*log10 makes amplitude into dB; 1 mV gives 0 - 47 = -47 dBm, matching dBmV.
         if (u == "MV") return (20 * Math.Log10(result) - 10 * Math.Log10(50000.0));
         if (u == "UV") return (20 * Math.Log10(result) - 10 * Math.Log10(50000.0) - 60.0);
         if (u == "V") return (20 * Math.Log10(result) - 10 * Math.Log10(50000.0) + 60.0);
         if (u == "MW") return (10 * Math.Log10(result));
         if (u == "UW") return (10 * Math.Log10(result) - 30.0);
         if (u == "W") return (10 * Math.Log10(result) + 30.0);
         // Unknown units, and dBm itself, return the number unchanged.
         return (result);
      }

      // According to the 8566 and 8568, either dBm or dB may
      // be accepted according to the last specific unit entered.
      // Therefore, you must to track the setting status using a RLC.
      public double ToDBM_8566(string number, string units, string baseUnits, bool settingML)
      {
         double result = Double.Parse(number);
         units = ReplaceSpecificCharacter(units);
         string u = units.ToUpper();
         if (u == "DM" || u == "DB")
         {
            // DM and DB mean the base units when not setting ML, and plain dBm while setting ML.
            if (!settingML)
            {
               // Note: Default units are dBm
               if (baseUnits == "DBM") return result;
               return ToDBM(number, baseUnits);
            }
            else
            {
               return result;
            }
         }
         if (u == "DBMV") return (result - 10 * Math.Log10(50000.0));
         if (u == "DBUV" || u == "DBµV") return (result - 10 * Math.Log10(50000.0) - 60.0);
         // MS, US and HZ share entries with MV, UV and V, so these units follow the voltage
         // formulas.
         if (u == "MV" || u == "MS") return (20 * Math.Log10(result) - 10 * Math.Log10(50000.0));
         if (u == "UV" || u == "US") return (20 * Math.Log10(result) - 10 * Math.Log10(50000.0) - 60.0);
         if (u == "V" || u == "HZ") return (20 * Math.Log10(result) - 10 * Math.Log10(50000.0) + 60.0);
         // KZ is scaled as a voltage 1000 times V, hence 60 dB above the V formula.
         if (u == "KZ") return (20 * Math.Log10(result) - 10 * Math.Log10(50000.0) + 120.0);
         if (u == "MW") return (10 * Math.Log10(result));
         if (u == "UW") return (10 * Math.Log10(result) - 30.0);
         if (u == "W") return (10 * Math.Log10(result) + 30.0);
         if (u == "MZ") return (-1000000 * result);
         if (u == "GZ") return (1000000000 * result);
         // Negative results from MZ and SC act as markers to the caller, not as power.
         if (u == "SC") return (-result);  // Special hack for sweep time

         // Any other unit falls back to converting with baseUnits.
         return (ToDBM(number, baseUnits));  // Treat unknown as if DM
      }

      public double ToDBM(string number, string units, string baseunits)
      {
         double result = Double.Parse(number);
         units = ReplaceSpecificCharacter(units);
         string u = units.ToUpper();
         // Only voltage or power units given by the caller are used; others, dBm included, are
         // replaced by baseunits.
         if (u != "DBMV" && u != "DBUV" && u != "MV" && u != "UV" && u != "V" && u != "MW" && u != "UW" && u != "W")  // use specified units if possible
         {
            u = baseunits.ToUpper();
         }
         if (u == "DBMV") return (result - 10 * Math.Log10(50000.0));
         if (u == "DBUV") return (result - 10 * Math.Log10(50000.0) - 60.0);
         if (u == "MV") return (20 * Math.Log10(result) - 10 * Math.Log10(50000.0));
         if (u == "UV") return (20 * Math.Log10(result) - 10 * Math.Log10(50000.0) - 60.0);
         if (u == "V") return (20 * Math.Log10(result) - 10 * Math.Log10(50000.0) + 60.0);
         if (u == "MW") return (10 * Math.Log10(result));
         if (u == "UW") return (10 * Math.Log10(result) - 30.0);
         if (u == "W") return (10 * Math.Log10(result) + 30.0);
         return (result);
      }

      // PSA reports power in its current units - which only have to be either DBM, DBMV, DBUV, V, W, or A - chose
      //   choose either DBM, V, or W depending on which are supported in RLC.  If something besides these only, then
      //   PSA accepts a :UNIT:POW of 'DBM', 'DBMV', 'DBUV', 'V', 'W', or 'A', so at least one of them
      //   is in the set of 'acceptable' units to return
      public double FromDBM(string number)
      {
         // Asks the instrument for its current power unit on each call; results for other units
         // come back as dBm.
         string units = cdf.QueryScpi(":UNIT:POW?");
         double result = Double.Parse(number);
         units = ReplaceSpecificCharacter(units);
         string u = units.ToUpper();
         if (u == "DBM") return (result);
         if (u == "DBMV") return (result + 10 * Math.Log10(50000.0));
         if (u == "DBUV") return (result + 10 * Math.Log10(50000.0) + 60.0);
         // Linear units use the library conversions with a 50 ohm load for volts.
         if (u == "V") return (Keysight.Ccl.Api.UnitConversions.ConvertAmplitudeAndPower.DbmToVrms(result, 50.0));
         if (u == "W") return (Keysight.Ccl.Api.UnitConversions.ConvertAmplitudeAndPower.DbmToWatt(result));
         return (result);
      }

      public double FromDBM(double number, string parameter)
      {
         double result = number;
         parameter = ReplaceSpecificCharacter(parameter);
         string u = parameter.ToUpper();
         if (u == "DBM") return (result);
         if (u == "DBMV") return (result + 10 * Math.Log10(50000.0));
         if (u == "DBUV") return (result + 10 * Math.Log10(50000.0) + 60.0);
         if (u == "V") return (Keysight.Ccl.Api.UnitConversions.ConvertAmplitudeAndPower.DbmToVrms(result, 50.0));
         if (u == "W") return (Keysight.Ccl.Api.UnitConversions.ConvertAmplitudeAndPower.DbmToWatt(result));
         return (result);
      }

      public bool OnOffToBool(string val)
      {
         // Only ON in any case or "1" count as true; all else is false.
         if (val.ToUpper() == "ON" || val == "1")
            return (true);
         return(false);
      }

      public static void doNothing(string[] m)
      {
      }

      // Formatting of frequency numbers from test
      public string FormatFrequency(double f)
      {
         if (f == 0)
            return ("0");
         string str;
         // Below 100 three significant digits are used; 50 gives "5.00E1".
         if (Math.Abs(f) < 100)
            str = f.ToString("0.00E0");
         else
         {
            // Larger values keep one digit per decade plus one: 1.5e9 has floor(log10)=9, giving
            // "0.000000000E0" and "1.500000000E9".
            str = "0." + "".PadRight((int)Math.Floor(Math.Log10(Math.Abs(f))), '0') + "E0";
            str = f.ToString(str);
         }
         return str;
      }

      public void SendFrequency(double f)
      {
         cdf.ToTransport(FormatFrequency(f));
      }

      public void SendFrequency(string f)
      {
         cdf.ToTransport(FormatFrequency(Double.Parse(f)));
      }

      public void SendFrequencyArray(double[] f)
      {
         int iter = 0;
         // Reads f[0] before the loop, so an empty array throws.
         string strRes = FormatFrequency(f[iter++]);
         for (; iter < f.Length; iter++)
         {
            strRes += "," + FormatFrequency(f[iter]);
         }
         cdf.ToTransport(strRes);
      }

      public void SendFrequencyArray(string[] f)
      {
         int iter = 0;
         string strRes = FormatFrequency(Double.Parse(f[iter++]));
         for (; iter < f.Length; iter++)
         {
            strRes += "," + FormatFrequency(Double.Parse(f[iter]));
         }
         cdf.ToTransport(strRes);
      }

      // Formatting power - now depends on the scale type - linear power if :DISP:WIND:TRAC:Y:SPAC is LIN
      public string FormatNonPower(double x)
      {
         if (x == 0.0)
            return ("0");
         string result = x.ToString("0.000E0");
         return result;

      }

      public string FormatPower(double y)
      {
         if (y == 0.0)
            return ("0");
         // Linear scale gets four significant digits in exponent form, log scale two decimals; "0"
         // is always sent for zero.
         if (cdf.QueryScpi(":DISP:WIND:TRAC:Y:SPAC?") == "LIN")
            return (y.ToString("0.000E0"));
         return (y.ToString(".00"));
      }

      public string FormatdBm(double y)
      {
         // always in dBm for marker readings
         return (y.ToString(".00"));
      }

      public void SendPower(double f)
      {
         // Return the SA gui current power units if linear (V, A, W)
         //   else always return dBm
         string units = cdf.QueryScpi(":UNIT:POW?");
         // Non-short-circuit | evaluates all three compares; the result is the same as with ||.
         if (units.CompareTo("V") == 0 | units.CompareTo("W") == 0 | units.CompareTo("A") == 0)
            cdf.ToTransport(FormatNonPower(f));
         else
            cdf.ToTransport(FormatPower(f));
      }

      public void SendPower(string f)
      {
        
         // Return the SA gui current power units if linear (V, A, W)
         //   else always return dBm
         string units = cdf.QueryScpi(":UNIT:POW?");
         if (units.CompareTo("V") == 0 | units.CompareTo("W") == 0 | units.CompareTo("A") == 0)
            cdf.ToTransport(FormatNonPower(Double.Parse(f)));
         else
            cdf.ToTransport(FormatPower(Double.Parse(f)));
      }

      public void SendPowerArray(double[] f)
      {
         string units = cdf.QueryScpi(":UNIT:POW?");
         // An empty array sends an empty string here, unlike SendFrequencyArray.
         string strRes = "";
         for (int i = 0; i < f.Length; i++)
         {
            if (units.CompareTo("V") == 0 | units.CompareTo("W") == 0 | units.CompareTo("A") == 0)
            {
               if (i == 0)
                  strRes = FormatNonPower(f[i]);
               else
                  strRes += "," + FormatNonPower(f[i]);
            }
            else
            {
               if (i == 0)
                  strRes = FormatPower(f[i]);
               else
                  strRes += "," + FormatPower(f[i]);
            }
         }
         cdf.ToTransport(strRes);
      }

      public void SendPowerArray(string[] f)
      {
         string units = cdf.QueryScpi(":UNIT:POW?");
         int iter = 0;
         string strRes = "";
         for (; iter < f.Length; iter++)
         {
            if (units.CompareTo("V") == 0 | units.CompareTo("W") == 0 | units.CompareTo("A") == 0)
            {
               if (iter == 0)
                  strRes = FormatNonPower(Double.Parse(f[iter]));
               else
                  strRes += "," + FormatNonPower(Double.Parse(f[iter]));
            }
            else
            {
               if (iter == 0)
                  strRes = FormatPower(Double.Parse(f[iter]));
               else
                  strRes += "," + FormatPower(Double.Parse(f[iter]));
            }
         }
         cdf.ToTransport(strRes);
      }

      // Formatting for the convert power, where power is actually scaled to units of rounded Volts
      public string FormatConvertPower(double y)
      {
         if (cdf.QueryScpi(":DISP:WIND:TRAC:Y:SPAC?") == "LIN")
         {
            // The result rises by a factor of 10 per 20 dB: 0 gives 0.22361, 20 gives 2.2361.
            double result = 0.22361 * Math.Pow(10.0, y / 20.0);
            // The third section formats a value that rounds to zero as "0".
            return (result.ToString("0.000E0;0.000E0;0"));
         }
         if (y == 0.0)
            return ("0");
         return (y.ToString(".00"));
      }

      public void SendConvertPower(double f)
      {
         cdf.ToTransport(FormatConvertPower(f));  // Always output in dBm
      }

      public void SendConvertPower(string f)
      {
         cdf.ToTransport(FormatConvertPower(Double.Parse(f)));  // Always output in dBm
      }

      // Returns counter resolution which is actually the last digit of the counter based on the current binwidth
      public string FormatMarkerCounterResolution(double f)
      {
         // From 1000 up only one significant digit is kept: 2500 gives "3e3".
         if (f < 1000.0) return (f.ToString("0"));
         else return (f.ToString("0e0"));
      }

      // Format a number in eleven 'digits' following the 2 send functions.
      public string FormatAccurateFrequency(double f)
      {
         if (f == 0)
            return ("0");
         return (f.ToString("0.00000000000E0"));
      }

      public void SendAccurateFrequency(double f)
      {
         cdf.ToTransport(FormatAccurateFrequency(f));
      }

      public void SendAccurateFrequency(string f)
      {
         cdf.ToTransport(FormatAccurateFrequency(Double.Parse(f)));
      }
      //
      // Use a number with eleven digits including exponent
      public string FormatLongPlus(double x)
      {
         if (x == 0.0)
            return ("0");
         string result = x.ToString("0.00000000000E+00");
         return result;
      }

      public string FormatGeneric(double x)  // use for function type stuff ...
      {
         // generic number
         if (x == 0.0)
            return ("0");
         string result = x.ToString("0.0000E0");
         return result;
      }

      // use three digits (2 decimal places) - for y coordinate (in and out)
      public string FormatThreeGeneric(double y)
      {
         // generic number
         if (y == 0.0)
            return ("0");
         string result = y.ToString("0.000E0");
         return result;
      }

      // use two decimal places, resulting string with no E
      public string FormatShortGeneric(double x)  // use for function type stuff ...
      {
         // generic number
         if (x == 0.0)
            return ("0");
         string result = x.ToString("0.00");
         return result;
      }
      //
      // Revised send functions using each of the above format cases
      public void SendLongPlus(double f)
      {
         cdf.ToTransport(FormatLongPlus(f));
      }

      public void SendThreeGeneric(double f)
      {
         cdf.ToTransport(FormatThreeGeneric(f));
      }

      public void SendShort(double f)
      {
         cdf.ToTransport(FormatShortGeneric(f));
      }

      public void SendGeneric(double f)
      {
         cdf.ToTransport(FormatGeneric(f));
      }

      public void SendGeneric(string f)
      {
         cdf.ToTransport(FormatGeneric(Double.Parse(f)));
      }

      // Format an integer
      public string FormatInteger(double f)
      {
         return (f.ToString("0"));
      }

      public void SendInteger(double f)
      {
         cdf.ToTransport(FormatInteger(f));
      }

      public void SendInteger(string f)
      {
         cdf.ToTransport(FormatInteger(Double.Parse(f)));
      }

      public double RoundToSignificantDigits(double f, int g)
      {
         string FormatString = "0.";
         for (int i = 1; i < g; i++)
         {
            FormatString += "0";
         }

         // The base-10 logarithm of the absolute value, rounded down, gives the decimal exponent:
         // 1234.5 gives 3.
         double magnatide = (f == 0) ? 0 : Math.Floor(Math.Log10(Math.Abs(f)));
         f = f/ Math.Pow(10, magnatide);
         string result = f.ToString(FormatString);
         // Example with g 3: 1234.5 / 1000 = 1.2345, "1.23", giving 1230. Values below 1 use a
         // negative exponent, and zero uses exponent 0.
         f = Double.Parse(result) * Math.Pow(10, magnatide);
        return f;
      }

      // trimScpi
      //
      // Takes a string and attempts to determine the R2D2 equivalent, but
      //       scans the string first to stop at the correct point.
      //
      // Params:
      //       'scpi' - a string that could include SCPI
      //
      public string trimScpi(string scpi)
      {
         // An entirely upper case string is an R2D2 command
         if (scpi.ToUpper() == scpi) return (scpi);
         // stop before the first lower case character
         for (int k = 0; k < scpi.Length; k++)
         {
            // Characters between '`' and '{' are the ASCII letters a to z.
            if (scpi[k] > '`' && scpi[k] < '{') return (scpi.Substring(0, k));
         }
         return (scpi);
      }
   }
}
