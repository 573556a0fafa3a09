/*
 * Keeps the peak threshold within fixed bounds and, on its first change, turns on both the
 * threshold line and the threshold state. The reference level, reference level offset and both
 * flags are fetched from the dictionary at construction.
 */
using Agilent.SA.GPSA.Deps;
using Agilent.SA.InstInterfaces;
using Keysight.SA.Data;
using System;

namespace Agilent.SA.Rlbc
{
    public class PeakThresholdDepInfo : global::Common.DR.DataObjDepInfo
    {
        /// <summary>
        /// The base is built on the "PeakThreshold" entry, and _externalObj is then cast directly,
        /// which throws if it is not an IAmplitudeParameter.
        /// </summary>
        public PeakThresholdDepInfo(IDataDictionary info)
            : base(info["PeakThreshold"], info, m_superiors)
        {
            // Save references to parameters we are interested in.
            m_pkThreshold = (IAmplitudeParameter)_externalObj;
            m_refLevelUI = _data.SafeGet<IAmplitudeParameter>("YRefValue");
            m_refLevelOffset = _data.SafeGet<IRelativeAmplitudeParameter>("ReferenceLevelOffset");
            this.m_lineState = _data.SafeGet<IBooleanParameter>("PeakThreshLineState");
            this.m_threshState = _data.SafeGet<IBooleanParameter>("PeakThresholdOn");

            ConnectDataTouchedEvent();
        }

        /// <summary>
        /// Any first change of the threshold switches both flags on, after the base first-change
        /// handling.
        /// </summary>
        public override void FirstChange()
        {
            base.FirstChange();

        this.m_lineState.Value = true;
        this.m_threshState.Value = true;
        }


        /// <summary>
        /// Unlike the other adjustments, this does not call base.Adjust. It only writes the same
        /// bounds, -200 to 30, to the threshold on each call.
        /// </summary>
        public override void Adjust()
        {
            mkpeakThreshMax = 30;
            mkpeakThreshMin = -200;

            this.m_pkThreshold.MaxValue = mkpeakThreshMax;
            this.m_pkThreshold.MinValue = mkpeakThreshMin;
        }

        // Fields
        static private Type[] m_superiors = new Type[] { typeof(RefLevelDepInfo), typeof(RefLevelOffsetDepInfo) };
        IAmplitudeParameter m_pkThreshold;
        IAmplitudeParameter m_refLevelUI;
        IRelativeAmplitudeParameter m_refLevelOffset;
        IBooleanParameter m_lineState;
        IBooleanParameter m_threshState;

        double mkpeakThreshMax;
        double mkpeakThreshMin;
    }
} 
