/*
 * Keeps active markers at the same relative position when the frequency range, offset or sweep
 * time changes. SaveCurrentSettings snapshots start, stop, sweep time, zero-span state and offset.
 * On each Adjust, a marker's base value is turned into a fraction of the snapshot range and mapped
 * onto the current range, and then the snapshot is refreshed. While signal track is on, markers
 * are left where they are and only the snapshot is refreshed. The parsed model number decides
 * whether delta markers are moved in non-zero span.
 */
using Agilent.SA.GPSA;
using Agilent.SA.InstInterfaces;
using Agilent.SA.Types;
using Keysight.SA.Data;
using Syncfusion.Windows.Forms.Tools;
using System;

namespace Agilent.SA.Rlbc
{
    public class LegacyMarkerPositionDepInfo : global::Common.DR.DependencyInfo
    {
        /// <summary>
        /// The model is taken from the text of the LegacyEmuMode value: four characters starting at
        /// index 2, parsed by int.Parse, which throws if they are not an integer.
        /// </summary>
        public LegacyMarkerPositionDepInfo(IDataDictionary info) : base(m_sups)
        {
            m_markerXBase = info["MarkerXBase"] as IDoubleParameterArray;
            m_markerX = info["MarkerX"] as ITimeFreqParameterArray;
            m_span = info["Span"] as IFrequencyParameter;
            m_markerRef = info["MarkerRef"] as IIntParameterArray;
            m_zeroSpan = info["ZeroSpanBoolean"] as IBooleanParameter;
            m_markerModes = info["MarkerMode"] as IEnumParameterArray;
            m_startFreq = info["Start Frequency UI"] as IFrequencyParameter;
            m_stopFreq = info["Stop Frequency UI"] as IFrequencyParameter;
            m_sweepTime = info["Sweep Time"] as ITimeParameter;
            m_SignalTrack = info["SignalTrackState"] as IBooleanParameter;
            m_FreqOffset = info["Frequency Offset"] as IFrequencyParameter;
            this.model = int.Parse(((IEnumParameter)info["LegacyEmuMode"]).Value.ToString().Substring(2, 4));
            m_LagacyModes = info["LegacyEmuMode"] as IEnumParameter;
        }

        /// <summary>
        /// Widens the element's limits to the full double range.
        /// </summary>
        private void ResetLimits(IDoubleParameter dp)
        {
            dp.MinValue = double.MinValue;
            dp.MaxValue = double.MaxValue;
        }

        public override void Adjust()
        {
            base.Adjust();
            // Refreshing the snapshot here means that, once tracking stops, positions are scaled
            // from the settings in force at that point.
            if (m_SignalTrack.Value)
            {
                this.SaveCurrentSettings();
                return;
            }
            // Re-parsed on every adjust, so a change of emulation mode affects the delta-marker
            // rule at once.
            if (m_LagacyModes != null)
            {
                this.model = int.Parse(m_LagacyModes.Value.ToString().Substring(2, 4));
            }
            if (m_zeroSpan.Value)
            {
                this.AdjustMarkerZeroSpan();
                return;
            }
            this.AdjustMarkerNonZeroSpan();
        }
           
        private void AdjustMarkerZeroSpan()
        {
            double ratio = 0.5;
            bool saveNeeded = false;
            for (int i = 0; i < m_markerModes.Size; i++)
            {
                MarkerMode mode = (MarkerMode)m_markerModes[i].Value;
                if (mode != MarkerMode.Off)
                {
                    // With a NaN snapshot this branch is skipped, so the first adjust only stores
                    // the settings. Later, it only runs while the stored frequency range is 0.01 Hz
                    // or narrower.
                    if (!(this.m_lastStop - this.m_lastStart > 0.01) && !double.IsNaN(this.m_lastSweepTime))
                    {
                        // For example, a stored sweep time of 10 ms and a marker at 2 ms give a
                        // ratio of 0.2. With the sweep time now 50 ms, the marker moves to 10 ms.
                        ratio = this.FindTimeRatio(m_markerXBase[i].Value);
                        m_markerXBase[i].Value = this.FindTime(ratio);
                    }
                    // Set for every marker that is not Off, even one that was not moved. If all
                    // markers are Off, the snapshot is not refreshed.
                    saveNeeded = true;
                }
            }
            if (saveNeeded)
            {
                SaveCurrentSettings();
            }
        }

        /// <summary>
        /// Clamps to max first, otherwise to min. A value equal to a bound is left unchanged.
        /// </summary>
        private void LimitValue(IDoubleParameter dp, double min, double max)
        {
            if (dp.Value > max)
            {
                dp.Value = max;
            }
            else if (dp.Value < min)
            {
                dp.Value = min;
            }
        }
        private void AdjustMarkerNonZeroSpan()
        {
            double ratio = 0.5;
            bool saveNeeded = false;
            for (int i = 0; i < m_markerModes.Size; i++)
            {
                MarkerMode mode = (MarkerMode)m_markerModes[i].Value;
                // Models numbered 8565 or lower skip both Off and Delta markers. Higher models
                // move every marker that is not Off.
                if (this.model <= 8565)
                {
                    switch (mode)
                    {
                        case MarkerMode.Off:
                        case MarkerMode.Delta:
                            break;
                        default:
                            // A NaN snapshot makes this comparison false, so the first adjust only
                            // saves settings. A stored range of 0.01 or less is also left alone.
                            if (this.m_lastStop - this.m_lastStart > 0.01)
                            {
                                // For example, a stored range of 1e6 to 3e6 with offset 0 and a
                                // marker at 1.5e6 gives a ratio of 0.25. With the range now 2e6 to
                                // 6e6, the marker moves to 3e6.
                                ratio = this.FindFreqRatio(m_markerXBase[i].Value);
                                m_markerXBase[i].Value = this.FindFreq(ratio);
                            }
                            saveNeeded = true;
                            break;
                    }
                }
                else
                {
                    if (mode != MarkerMode.Off)
                    {
                        if (this.m_lastStop - this.m_lastStart > 0.01)
                        {
                            ratio = this.FindFreqRatio(m_markerXBase[i].Value);
                            m_markerXBase[i].Value = this.FindFreq(ratio);
                        }
                        saveNeeded = true;
                    }
                }
            }
            if (saveNeeded)
            {
                SaveCurrentSettings();
            }
        }
        private double FindFreqRatio(double dp)
        {
            // The stored offset is added back so the ratio is measured on the displayed frequency
            // scale. FindFreq then subtracts the current offset, so an offset change alone shifts
            // the base value by the difference.
            return ((dp + this.m_lastFreqOffset) - this.m_lastStart) / (this.m_lastStop - this.m_lastStart);
        }

        private double FindTimeRatio(double dp)
        {
            // A stored sweep time of zero yields infinity or NaN under IEEE division.
            return dp / this.m_lastSweepTime;
        }

        private double FindFreq(double ratio)
        {
            return ((m_startFreq.Value + (((m_stopFreq.Value - m_startFreq.Value) * ratio)) - m_FreqOffset.Value));
        }

        private double FindTime(double ratio)
        {
            return this.m_sweepTime.Value * ratio;
        }

        /// <summary>
        /// The only writer of the snapshot fields, so every ratio is measured against the settings
        /// at the last save.
        /// </summary>
        private void SaveCurrentSettings()
        {
            this.m_lastStart = m_startFreq.Value;
            this.m_lastStop = m_stopFreq.Value;
            this.m_lastSweepTime = m_sweepTime.Value;
            this.m_lastZeroSpan = m_zeroSpan.Value;
            this.m_lastFreqOffset = m_FreqOffset.Value;
        }

        private IDoubleParameterArray m_markerXBase;
        private ITimeFreqParameterArray m_markerX;
        private IFrequencyParameter m_span;
        private IIntParameterArray m_markerRef;
        private IEnumParameterArray m_markerModes;
        private IBooleanParameter m_zeroSpan;
        private IFrequencyParameter m_startFreq;
        private IFrequencyParameter m_stopFreq;
        private ITimeParameter m_sweepTime;
        private IBooleanParameter m_SignalTrack;
        private IFrequencyParameter m_FreqOffset;
        private IEnumParameter m_LagacyModes;
        private int model;
        // Fields
        private static Type[] m_sups = new Type[] { typeof(StopDepInfo), typeof(StartDepInfo), typeof(CenterFreqDepInfo), typeof(Agilent.SA.GPSA.Deps.SpanDepInfo), typeof(SweepTimeDepInfo), typeof(FreqOffsetDepInfo), typeof(Agilent856xMarkerModeDepInfo) };

        bool m_lastZeroSpan;
        /// <summary>
        /// NaN until the first save marks the snapshot as not yet taken.
        /// </summary>
        double m_lastStart = double.NaN;
        double m_lastStop = double.NaN;
        double m_lastSweepTime = double.NaN;
        double m_lastFreqOffset = double.NaN;
    }
} 
