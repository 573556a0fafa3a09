// Stand-in for the instrument host framework: amplitude and power unit conversions (dBm, W, V,
// A and their dB forms, at an impedance) and the conversion of trace data to the Y axis unit.
using System;
using Keysight.SA.Data;

namespace Keysight.Ccl.Api.UnitConversions
{
    /// <summary>
    /// Power in dBm (into the impedance, in ohms) and the units it is read in.
    /// </summary>
    public static class ConvertAmplitudeAndPower
    {
        public static double DbmToWatt(this double dbm) { return Math.Pow(10, dbm / 10) / 1000; }
        public static double WattToDbm(this double watt) { return 10 * Math.Log10(watt * 1000); }
        public static double DbmToDbpw(this double dbm) { return dbm + 90; }
        public static double DbmToVrms(this double dbm, double impedance) { return Math.Sqrt(dbm.DbmToWatt() * impedance); }
        public static double VrmsToDbm(this double vrms, double impedance) { return (vrms * vrms / impedance).WattToDbm(); }
        public static double DbmToAmpere(this double dbm, double impedance) { return Math.Sqrt(dbm.DbmToWatt() / impedance); }
        public static double DbmToDbmv(this double dbm, double impedance) { return 20 * Math.Log10(dbm.DbmToVrms(impedance) * 1e3); }
        public static double DbmToDbuv(this double dbm, double impedance) { return 20 * Math.Log10(dbm.DbmToVrms(impedance) * 1e6); }
        public static double DbmToDbma(this double dbm, double impedance) { return 20 * Math.Log10(dbm.DbmToAmpere(impedance) * 1e3); }
        public static double DbmToDbua(this double dbm, double impedance) { return 20 * Math.Log10(dbm.DbmToAmpere(impedance) * 1e6); }
        public static double DbmvToDbm(this double dbmv, double impedance) { return (Math.Pow(10, dbmv / 20) / 1e3).VrmsToDbm(impedance); }
        public static double DbuvToDbm(this double dbuv, double impedance) { return (Math.Pow(10, dbuv / 20) / 1e6).VrmsToDbm(impedance); }

        /// <summary>A value in dBm in the given unit.</summary>
        public static double FromDbm(double dbm, AntennaAmplitudeUnit unit, double impedance)
        {
            switch (unit)
            {
                case AntennaAmplitudeUnit.dBmV: return dbm.DbmToDbmv(impedance);
                case AntennaAmplitudeUnit.dBmA: return dbm.DbmToDbma(impedance);
                case AntennaAmplitudeUnit.Watt: return dbm.DbmToWatt();
                case AntennaAmplitudeUnit.Volt: return dbm.DbmToVrms(impedance);
                case AntennaAmplitudeUnit.A: return dbm.DbmToAmpere(impedance);
                case AntennaAmplitudeUnit.dBuV: return dbm.DbmToDbuv(impedance);
                case AntennaAmplitudeUnit.dBuA: return dbm.DbmToDbua(impedance);
                case AntennaAmplitudeUnit.dBpW: return dbm.DbmToDbpw();
                case AntennaAmplitudeUnit.NanoWatt: return dbm.DbmToWatt() * 1e9;
                default: return dbm;
            }
        }
    }
}

namespace Agilent.SA.GPSA
{
    using Keysight.Ccl.Api.UnitConversions;

    public static class YAxisConversion
    {
        /// <summary>Converts trace values in dBm to the unit, point by point.</summary>
        public static void ConvertFromDbm(double[] input, ref double[] output, AntennaAmplitudeUnit unit, IImpedanceParameter impedance)
        {
            if (output == null || output.Length != input.Length)
                output = new double[input.Length];
            double z = impedance != null ? impedance.Value : 50;
            for (int i = 0; i < input.Length; i++)
                output[i] = ConvertAmplitudeAndPower.FromDbm(input[i], unit, z);
        }
    }
}

namespace Agilent.SA.Utils
{
    /// <summary>The amplitude correction tables of the host.</summary>
    public static class AmpcorPhysicsUtil
    {
        /// <summary>The number of correction tables a mode owns by default.</summary>
        public const int AmpcorDefaultNumber = 1;
    }
}
