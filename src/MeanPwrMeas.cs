using System;
using System.Linq;

using Agilent.SA.GPSA;
using Agilent.SA.Types;
using Keysight.Ccl.Api.UnitConversions;

namespace Agilent.SA.Rlbc
{
    /// <summary>
    /// Encapsulates the mean power measurement. 
    /// </summary>
    public class MeanPwrMeas
    {
        Agilent.SA.GPSA.GpsaEngine engine;
        short trace;
        double meanPowerLevel;

        /// <summary>
        /// Creates an instance of the measurement based on given Engine.
        /// </summary>
        /// <param name="e">GPSA Engine instance</param>
        public MeanPwrMeas(Agilent.SA.GPSA.GpsaEngine e)
        {
            engine = e;
        }

        /// <summary>
        /// Returns the mean power as a double. Blocks until the measurement is complete.
        /// </summary>
        /// <returns>The measurement result from the given Trace Item</returns>
        public double Execute()
        {
            // Waits for the engine to go idle, then locks it so the trace cannot change while it
            // is copied and read.
            engine.IdleWait.WaitOne();
            lock (engine)
            {
                // Only the first NumValidPoints values are copied, so any stale tail of the Y
                // array is ignored.
                int num = ((Agilent.SA.GPSA.IXYData)engine.UserTraceHandler.AllUserTraces[this.trace]).NumValidPoints;
                double[] trace = new double[num];
                Array.Copy(((Agilent.SA.GPSA.IXYData)engine.UserTraceHandler.AllUserTraces[this.trace]).Y, trace, num);

                int i = 0;
                // The starting extremes of -200 and 100 are overwritten by any point inside that
                // range; an empty trace keeps them.
                double max = -200;
                double min = 100;
                double totalActiveBurstPower = 0.0;
                int numBurstPoints = 0;
                double meanPower = 0.0;
                foreach (double I in trace)
                {
                    if (trace[i] > max)
                    {
                        max = trace[i];
                    }
                    if (trace[i] < min)
                    {
                        min = trace[i];
                    }
                    i++;
                }
                i = 0;
                // A positive level averages the points within that many dB of the peak, which is
                // the active burst.
                if (this.meanPowerLevel > 0)
                {
                    //The default behavior calculates the mean power over the maximum active burst.
                    foreach (double I in trace)
                    {
                        // With max -10 and level 3, points at -13 dBm and above are included.
                        if (trace[i] >= max - this.meanPowerLevel)
                        {
                            numBurstPoints++;
                            totalActiveBurstPower += ConvertAmplitudeAndPower.DbmToWatt(trace[i]);
                        }
                        i++;
                    }


                }
                else
                {
                    // A level of zero or less is replaced by 20 for this call only, so
                    // later calls behave the same way.
                    double level = 20;
                    foreach (double I in trace)
                    {
                        // Here only points more than 20 dB below the peak are averaged.
                        if (trace[i] < max - level)
                        {
                            numBurstPoints++;
                            totalActiveBurstPower += ConvertAmplitudeAndPower.DbmToWatt(trace[i]);
                        }
                        i++;
                    }
                    if (numBurstPoints == 0)
                    {//if no points found, ensure that we don't divide by 0 by setting the number of points to 1.
                        totalActiveBurstPower = ConvertAmplitudeAndPower.DbmToWatt(min);
                        numBurstPoints = 1;
                    }
                }
                // Averaging is done in watts, since averaging dBm values directly would understate
                // the mean.
                meanPower = totalActiveBurstPower / numBurstPoints;

                //Ensure that mean power is a linear measure, and then convert back to dBm.
                meanPower = ConvertAmplitudeAndPower.WattToDbm(meanPower);
                return meanPower;
            }
        }

        /// <summary>
        /// Gets and sets the trace ID (TRA, TRB or TRC). 
        /// </summary>
        public String TraceID
        {
            // Any index other than 0, 1 or 2 reads back as TRA.
            get
            {
                if (this.trace == 0)
                    return "TRA";
                else if (this.trace == 1)
                    return "TRB";
                else if (this.trace == 2)
                    return "TRC";
                else
                    return "TRA";
            }
            set
            {
                // Unrecognized names select trace 0, the same as TRA.
                if (value == "TRA")
                    this.trace = 0;
                else if (value == "TRB")
                    this.trace = 1;
                else if (value == "TRC")
                    this.trace = 2;
                else
                    this.trace = 0;
            }
        }

        /// <summary>
        /// Gets and sets the power level below the peak used by the measurement. 
        /// </summary>
        public double MeanPowerLevel
        {
            get
            {
                return meanPowerLevel;
            }
            set
            {
                meanPowerLevel = value;
            }

        }

    }
}
