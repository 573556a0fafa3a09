/*
 * Dependency rules that keep legacy-emulation parameters consistent when other parameters change.
 * The display-line and peak-threshold rules act only in the four 8560-series emulation modes. In
 * those modes they call the base Adjust, then check which rule instigated the change. A
 * reference-level change shifts their value by the same amount. A scale change rescales their
 * value so it stays the same number of divisions below the reference level. The span/RBW-ratio
 * rule sets a fixed ratio chosen from the emulated model number, the frequency-limit mode and the
 * span. Each rule fetches its parameters from the data dictionary by key in its constructor.
 */
using System;
using Agilent.SA.GPSA;
using Agilent.SA.GPSA.Deps;
using Agilent.SA.InstInterfaces;
using Common.DR;
using Keysight.SA.Data;

namespace Agilent.SA.Rlbc
{
    /// <summary>
    /// Rule for DisplayLineValue: the display-line parameter is the base's own parameter, and the
    /// reference-level and scale rules are its supports.
    /// </summary>
    public class LegacyDisplayLineDepInfo : DataObjDepInfo
    {
        private IAmplitudeParameter m_reflevelUI;
        private IRelativeAmplitudeParameter m_scalePdiv;
        private IAmplitudeParameter m_displayLineValue;
        private IEnumParameter m_emulatedMode;
        /// <summary>
        /// Division count used to turn a dB offset into a fraction of ten divisions and back.
        /// </summary>
        private const int DIV_NUM = 10;

        /// <summary>
        /// Supporting types handed to the base. Adjust compares the instigator's Name with these
        /// type names as strings, so renaming either class changes which branch runs.
        /// </summary>
        private static Type[] m_sups = new Type[]
		        {
                    typeof(RefLevelDepInfo),
                    typeof(ScalePerDivDepInfo),
		        };

        /// <summary>
        /// DisplayLineValue is fetched twice, once for the base and once for m_displayLineValue. A
        /// missing key or another parameter type leaves a field null through the as-cast.
        /// </summary>
        public LegacyDisplayLineDepInfo(IDataDictionary info) : base(info["DisplayLineValue"] as IAmplitudeParameter, info, m_sups)
        {
            m_reflevelUI = info["YRefValue"] as IAmplitudeParameter;
            m_scalePdiv = info["YScalePerDiv"] as IRelativeAmplitudeParameter;
            m_displayLineValue = info["DisplayLineValue"] as IAmplitudeParameter;
            m_emulatedMode = info["LegacyEmuMode"] as IEnumParameter;
        }

        public override void Adjust()
        {
            // Only the four 8560-series modes fall through. Every other mode returns before
            // base.Adjust, leaving the display line untouched.
            LegacyEmulationMode mode = (LegacyEmulationMode)m_emulatedMode.Value;
            switch (mode)
            {
                case LegacyEmulationMode.Agt8560:
                case LegacyEmulationMode.Agt8561:
                case LegacyEmulationMode.Agt8562:
                case LegacyEmulationMode.Agt8563:
                    break;
                default:
                    return;
            }
            base.Adjust();
            {
                // With no instigator there is no known cause to follow, so nothing is shifted.
                if (_dependencyResolver.Instigator == null) return;
                if (_dependencyResolver.Instigator.Name == typeof(RefLevelDepInfo).Name)
                {
                    // Shifts the line by the reference-level delta. For example, reference -10 → 0
                    // with the line at -40 gives -30, keeping it 40 below the reference.
                    m_displayLineValue.Value += m_reflevelUI.Value - m_reflevelUI.PreviousValue;
                }
                else if (_dependencyResolver.Instigator.Name == typeof(ScalePerDivDepInfo).Name)
                {
                    double oldScale = m_scalePdiv.PreviousValue;
                    double offset = m_reflevelUI.Value - m_displayLineValue.Value;
                    double ruliers = offset / (DIV_NUM * oldScale);
                    m_displayLineValue.Value = m_reflevelUI.Value - ruliers * DIV_NUM * m_scalePdiv.Value;
                }
            }
        }
    }

    /// <summary>
    /// Same rules as LegacyDisplayLineDepInfo, applied to PeakThreshold instead of the display
    /// line.
    /// </summary>
    public class LegacyThresholdDepInfo : DataObjDepInfo
    {
        private IAmplitudeParameter m_reflevelUI;
        private IRelativeAmplitudeParameter m_scalePdiv;
        private IAmplitudeParameter m_peakThreshold;
        private IEnumParameter m_emulatedMode;
        private const int DIV_NUM = 10;

        private static Type[] m_sups = new Type[]
		        {
                    typeof(RefLevelDepInfo),
                    typeof(ScalePerDivDepInfo),
		        };

        public LegacyThresholdDepInfo(IDataDictionary info)
            : base(info["PeakThreshold"] as IAmplitudeParameter, info, m_sups)
        {
            m_reflevelUI = info["YRefValue"] as IAmplitudeParameter;
            m_scalePdiv = info["YScalePerDiv"] as IRelativeAmplitudeParameter;
            m_peakThreshold = info["PeakThreshold"] as IAmplitudeParameter;
            m_emulatedMode = info["LegacyEmuMode"] as IEnumParameter;
        }

        public override void Adjust()
        {
            // As for the display line, any mode outside 8560–8563 returns without calling
            // base.Adjust.
            LegacyEmulationMode mode = (LegacyEmulationMode)m_emulatedMode.Value;
            switch (mode)
            {
                case LegacyEmulationMode.Agt8560:
                case LegacyEmulationMode.Agt8561:
                case LegacyEmulationMode.Agt8562:
                case LegacyEmulationMode.Agt8563:
                    break;
                default:
                    return;
            }
            base.Adjust();
            {
                if (_dependencyResolver.Instigator == null) return;
                if (_dependencyResolver.Instigator.Name == typeof(RefLevelDepInfo).Name)
                {
                    // The threshold follows the reference level by its delta, so it keeps its
                    // distance below the reference.
                    m_peakThreshold.Value += m_reflevelUI.Value - m_reflevelUI.PreviousValue;
                }
                else if (_dependencyResolver.Instigator.Name == typeof(ScalePerDivDepInfo).Name)
                {
                    // Same ratio trace as the display line. For example, reference 0, threshold
                    // -50, scale 10 → 2: ruliers 0.5, new threshold -10.
                    double oldScale = m_scalePdiv.PreviousValue;
                    double offset = m_reflevelUI.Value - m_peakThreshold.Value;
                    double ruliers = offset / (DIV_NUM * oldScale);
                    m_peakThreshold.Value = m_reflevelUI.Value - ruliers * DIV_NUM * m_scalePdiv.Value;
                }
            }
        }

    }
    /// <summary>
    /// Sets "Span Rbw Ratio" from the emulated model, the frequency-limit mode and the span. Span
    /// changes, frequency-limit changes and preset events are its supports.
    /// </summary>
    public class LegacySpanRbwRatioDepInfo : DataObjDepInfo
    {
        private static Type[] m_sups = new Type[]
		        {
                    typeof(SpanDepInfo),
                    typeof(RlbcLimitFrequencyRulesDepInfo),
                    typeof(PresetEventDepInfo),
		        };
        private IEnumParameter m_emulatedMode;
        private IFrequencyParameter m_span;
        private IDoubleParameter m_spanRbwRatio;
        private IEnumParameter m_bwLimit;

        public LegacySpanRbwRatioDepInfo(IDataDictionary info)
            : base(info["Span Rbw Ratio"] as IDoubleParameter, info, m_sups)
        {
            m_span = info["Span"] as IFrequencyParameter;
            m_spanRbwRatio = info["Span Rbw Ratio"] as IDoubleParameter;
            m_bwLimit = info["LegacyFreqLimits"] as IEnumParameter;
            m_emulatedMode = info["LegacyEmuMode"] as IEnumParameter;
        }

        public override void Adjust()
        {
            // The model number is read from four characters starting at index 2 of the mode's enum
            // name. Those characters must be digits, or int.Parse throws FormatException.
            int modelnum = int.Parse(m_emulatedMode.Value.ToString().Substring(2, 4));
            // Models at or below 8565 keep whatever ratio is already set.
            if (modelnum <= 8565) return;
            // In NormalMode the ratio is 106 for every span and model above 8565.
            if ((LegacyRBWVBWLimit)m_bwLimit.Value == LegacyRBWVBWLimit.NormalMode)
            {
                // Each branch assigns only when the value differs, so an unchanged ratio is not
                // written again.
                if (m_spanRbwRatio.Value != 106)
                    m_spanRbwRatio.Value = 106;
            }
            else
            {
                if (modelnum == 8568)
                {
                    // The exact spans are tested before the range test. 100000000 lies above
                    // 15000000 and would otherwise get 260. 10000000, 5000000, 2000000, 500000 and
                    // 200000 lie inside the range and would otherwise get 60.
                    if (m_span.Value == 100000000 || m_span.Value == 10000000 || m_span.Value == 1000000)
                    {
                        if (m_spanRbwRatio.Value != 100)
                            m_spanRbwRatio.Value = 100;
                    }
                    else if (m_span.Value == 5000000)
                    {
                        if (m_spanRbwRatio.Value != 160)
                            m_spanRbwRatio.Value = 160;
                    }
                    else if (m_span.Value == 2000000)
                    {
                        if (m_spanRbwRatio.Value != 200)
                            m_spanRbwRatio.Value = 200;
                    }
                    else if (m_span.Value == 500000)
                    {
                        if (m_spanRbwRatio.Value != 50)
                            m_spanRbwRatio.Value = 50;
                    }
                    else if (m_span.Value == 200000)
                    {
                        if (m_spanRbwRatio.Value != 60)
                            m_spanRbwRatio.Value = 60;
                    }
                    else if (m_span.Value > 0 && m_span.Value <= 15000000)
                    {
                        if (m_spanRbwRatio.Value != 60)
                            m_spanRbwRatio.Value = 60;
                    }
                    else
                    {
                        // A span of zero or below, or any span above 15000000 that is not listed
                        // above, gets 260.
                        if (m_spanRbwRatio.Value != 260)
                            m_spanRbwRatio.Value = 260;
                    }
                }
                else
                {
                    // Other models above 8565 get 60 within the range. Every other span, zero
                    // included, gets 280.
                    if (m_span.Value > 0 && m_span.Value <= 15000000)
                    {
                        if (m_spanRbwRatio.Value != 60)
                            m_spanRbwRatio.Value = 60;
                    }
                    else
                    {
                        if (m_spanRbwRatio.Value != 280)
                            m_spanRbwRatio.Value = 280;
                    }
                }
            }

        }
    }
    /// <summary>
    /// Rule bound to LegacyFreqLimits with an empty supports list. It appears among
    /// LegacySpanRbwRatioDepInfo's supports, so a frequency-limit change can instigate that rule.
    /// </summary>
    public class RlbcLimitFrequencyRulesDepInfo : DataObjDepInfo
    {
        private static Type[] m_sups = new Type[]
		        {
		        };

        public RlbcLimitFrequencyRulesDepInfo(IDataDictionary info) : base(info["LegacyFreqLimits"] as IEnumParameter, info, m_sups)
        {
        }


    }
}
