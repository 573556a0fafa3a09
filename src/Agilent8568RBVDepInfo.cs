/*
 * When the legacy bandwidth limit is the 3-to-8.4 GHz option and the emulated model is an 8566 or
 * 8568 series, ties the video/resolution bandwidth ratio and the video bandwidth to the resolution
 * bandwidth. It runs after the base adjustment. The dependency is built on the ratio parameter,
 * with RbwDepInfo passed to the base as its only superior type.
 */
using Agilent.SA.GPSA;
using Agilent.SA.GPSA.Deps;
using Agilent.SA.InstInterfaces;
using System;
using Keysight.SA.Data;

namespace Agilent.SA.Rlbc
{
    public class Agilent8568RBVDepInfo : global::Common.DR.DataObjDepInfo
    {
        /// <summary>
        /// The ratio parameter handed to the base is the same dictionary entry that is stored again
        /// in rbwVbwRatio.
        /// </summary>
        public Agilent8568RBVDepInfo(IDataDictionary info)
            : base(info["Video Bandwidth Resolution Bandwidth Ratio"] as IDoubleParameter, info, m_sups)
        {
            this.limit = info["LegacyFreqLimits"] as IEnumParameter;
            this.rbw = info["Resolution Band Width"] as IFrequencyParameter;
            this.rbwVbwRatio = info["Video Bandwidth Resolution Bandwidth Ratio"] as IDoubleParameter;
            this.vbw = info["Video Bandwidth"] as IFrequencyParameter;
            this.emulatedModel = info["LegacyModel"] as IEnumParameter;
        }

        public override void Adjust()
        {
            base.Adjust();
            if ((LegacyRBWVBWLimit)limit.Value == LegacyRBWVBWLimit.Bw3to8p4GHz)
            {
                switch ((LegacyEmulationMode)emulatedModel.Value)
                     {
                         case LegacyEmulationMode.E8566Series:
                         case LegacyEmulationMode.E8568Series:
                             // With RBW at 30000 or below the ratio becomes 1, so 10000 gives a
                             // video bandwidth of 10000; above it the ratio is 0.3, so 100000
                             // gives 30000.
                             if (this.rbw.Value <= 30000)
                             {
                                 this.rbwVbwRatio.Value = 1;
                             }
                             else
                             {
                                 this.rbwVbwRatio.Value = 0.3;
                             }
                             
                             // Computed after the ratio is written, so it always uses the ratio
                             // chosen just above.
                             this.vbw.Value = this.rbw.Value * this.rbwVbwRatio.Value;
                             break;
                         // Other emulated models leave the ratio and video bandwidth unchanged.
                         default:
                             break;
                     }
            }
        }

        // Fields
        private static Type[] m_sups = new Type[] { typeof(RbwDepInfo) };


        IEnumParameter limit;
        IFrequencyParameter rbw;
        IDoubleParameter rbwVbwRatio;
        IFrequencyParameter vbw;
		IEnumParameter emulatedModel;
    }
} 
