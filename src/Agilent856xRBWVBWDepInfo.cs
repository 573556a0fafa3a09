/*
 * Applies the 3-to-8.4 GHz legacy bandwidth limit to the resolution and video bandwidth
 * parameters. It fixes the RBW filter bandwidth and shape and disables them, and copies RBW into
 * the Gaussian 3 dB RBW. When the legacy instrument supplies providers, it installs them on RBW
 * and VBW and snaps both values to them. For the 8560–8565 series it caps RBW at 1,000,000. Change
 * notifications and the first change both go through Adjust, so the same rules hold however the
 * dependency is triggered.
 */
using Agilent.SA.GPSA;
using Agilent.SA.GPSA.Deps;
using Agilent.SA.InstInterfaces;

using Keysight.Ccl.Api.UI;
using Keysight.SA.Data;
using System;

namespace Agilent.SA.Rlbc
{
    class Agilent856xRBWVBWDepInfo : global::Common.DR.DataObjDepInfo
    {
        public Agilent856xRBWVBWDepInfo(IDataDictionary info)
            : base(info["Resolution Band Width"] as IFrequencyParameter, info, m_sups)
        {
            this.limit = info["LegacyFreqLimits"] as IEnumParameter;
            this.rbw = info["Resolution Band Width"] as IFrequencyParameter;
            this.rbwMode = info["RbwMode"] as IBooleanParameter;
            this.rbw3db = info["Gaussian3dBRbw"] as IFrequencyParameter;
            this.vbw = info["Video Bandwidth"] as IFrequencyParameter;
            this.vbwMode = info["VbwMode"] as IBooleanParameter;
            this.rbwVbwRatio = info["Video Bandwidth Resolution Bandwidth Ratio"] as IDoubleParameter;
            this.rbwSpanRatio = info["Span Rbw Ratio"] as IDoubleParameter;
            this.platform = info.SafeGet<System.Collections.Hashtable>("PlatformDatabase");
            this.rbwShape = info["Resolution Bandwidth Shape"] as RbwShapeEnumParam;
            this.rbwFiltBw = info["Resolution Bandwidth Filter Bandwidth"] as RbwFilterBwEnumParam;
            this.emulatedModel = info["LegacyModel"] as IEnumParameter; ;
            
        }

        /// <summary>
        /// Runs the full adjustment on every change notification and then clears Visited.
        /// </summary>
        public override void OnChanged(object sender, EventArgs e)
        {
            Adjust();
            Visited = false;
        }

        /// <summary>
        /// The base first-change handling runs before the limits are applied.
        /// </summary>
        public override void FirstChange()
        {
            base.FirstChange();
            Adjust();
        }
       


        public override void Adjust()
        {
            base.Adjust();
            // legacy emulation frequency limit
            if ((LegacyRBWVBWLimit)limit.Value == LegacyRBWVBWLimit.Bw3to8p4GHz)
            {
                // Both the default and the current value are set before the parameter is disabled,
                // so it holds the normal filter bandwidth while it cannot be edited.
                this.rbwFiltBw.DefaultValue = RbwFilterBw.RBW_NORMAL;
                this.rbwFiltBw.Value = RbwFilterBw.RBW_NORMAL;
                rbwFiltBw.Enabled = false;
                rbwFiltBw.DisabledErrorMessage = "Disabled due to Limit Bandwidth setting";
                this.rbwShape.DefaultValue = RbwShape.GAUSSIAN;
                this.rbwShape.Value = RbwShape.GAUSSIAN;
                rbwShape.Enabled = false;
                rbwShape.DisabledErrorMessage = "Disabled due to Limit Bandwidth setting";
               
                // Copied before the quantization and the 1,000,000 cap below, so it holds the RBW
                // value as it was on entry to this step.
                this.rbw3db.Value = this.rbw.Value;

                // This block is gated only by RbwRpgProvider. The VBW providers are assigned in
                // the same block.
                if (LegacyInstrument.RbwRpgProvider != null)
                {
                    // Both mode flags are captured before RBW and VBW are written and are restored
                    // afterwards. Any change to them caused by those writes is undone.
                    bool intRbw = this.rbwMode.Value;
                    bool intVbw = this.vbwMode.Value;
                    rbw.RpgProvider = LegacyInstrument.RbwRpgProvider as INumericStepProvider;
                    rbw.StepProvider = LegacyInstrument.RbwStepProvider as INumericStepProvider;
                    rbw.EntryQuantizer = LegacyInstrument.RbwValProvider;
                    // AdjustValue snaps the present RBW to a value the installed entry quantizer
                    // accepts. The result is written back at once.
                    this.rbw.Value = ((INumericQuantizationProvider<double>)rbw.EntryQuantizer).AdjustValue(rbw.Value);

                    vbw.RpgProvider = LegacyInstrument.VbwRpgProvider as INumericStepProvider;
                    vbw.StepProvider = LegacyInstrument.VbwStepProvider as INumericStepProvider;
                    vbw.EntryQuantizer = LegacyInstrument.VbwValProvider;
                    this.vbw.Value = ((INumericQuantizationProvider<double>)vbw.EntryQuantizer).AdjustValue(vbw.Value);

                    this.rbwMode.Value = intRbw;
                    this.vbwMode.Value = intVbw;
                }

                LegacyEmulationMode emuType = (LegacyEmulationMode)emulatedModel.Value;
                switch (emuType)
                        {
                            case LegacyEmulationMode.E8560Series:
                            case LegacyEmulationMode.E8561Series:
                            case LegacyEmulationMode.E8562Series:
                            case LegacyEmulationMode.E8563Series:
                            case LegacyEmulationMode.E8564Series:
                            case LegacyEmulationMode.E8565Series:
                                // RBW is capped only while rbwMode is true. VBW follows only while
                                // vbwMode is true. For example, an RBW of 3,000,000 with both
                                // flags true leaves RBW and VBW at 1,000,000. With vbwMode false,
                                // VBW keeps its value.
                                if (this.rbwMode.Value && this.rbw.Value > 1000000)
                                {
                                    this.rbw.Value = 1000000;
                                    if (this.vbwMode.Value)
                                    {
                                        this.vbw.Value = 1000000;
                                    }
                                }
                                break;
                            // Other emulated models get no RBW cap.
                            default:
                                break;
                        }
                 
            }
        }

        // Fields
        private static Type[] m_sups = new Type[] { typeof(RbwDepInfo), typeof(RbwShapeDepInfo), typeof(RbwFilterBWDepInfo), typeof(RbwModeDepInfo), typeof(PresetEventDepInfo) };

        IEnumParameter limit;
        IFrequencyParameter rbw;
        IBooleanParameter rbwMode;
        IFrequencyParameter rbw3db;
        IFrequencyParameter vbw;
        IBooleanParameter vbwMode;
        IDoubleParameter rbwVbwRatio;
        IDoubleParameter rbwSpanRatio;
        System.Collections.Hashtable platform;
        RbwShapeEnumParam rbwShape;
        RbwFilterBwEnumParam rbwFiltBw;
        IEnumParameter emulatedModel;
    }   
} 
