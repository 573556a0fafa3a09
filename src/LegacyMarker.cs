/*
 * Presents one legacy-style marker as a pair of slots in shared GPSA parameter arrays: a normal
 * slot that carries position, amplitude, function, counting and readout, and a delta slot that
 * acts as the fixed reference while the pair is in Delta mode. The constructor looks up every
 * parameter and action by key in a data dictionary. No mode is stored in the class; it is derived
 * on each read from the two slots' marker types, so all state lives in the shared arrays. Setting
 * Mode moves the pair between Off, Normal and Delta by rewriting marker types, positions, the
 * reference link and the selected marker. Search and tuning calls invoke dictionary callbacks with
 * the normal slot's one-based number.
 */
using System.Linq;
using Agilent.SA.GPSA;
using Keysight.SA.Data;
using Agilent.SA.InstInterfaces;

namespace Agilent.SA.Rlbc
{
    /// <summary>
    /// Instances built on the same dictionary share its arrays, so each needs its own pair of slot
    /// indices, or two markers will overwrite each other's settings.
    /// </summary>
    public class LegacyMarker
    {
        /// <summary>
        /// Read only by the N dB point properties, which index the engine's point list by the
        /// normal slot.
        /// </summary>
        private GpsaEngine m_engine;
        private ITimeFreqParameterArray m_markerX;
        private IDoubleParameterArray m_markerBaseX;
        private IFrequencyParameterArray m_markerCountX;
        private IMarkerYParameterArray m_markerY;
        private IEnumParameterArray m_markerType;
        private IEnumParameterArray m_markerFunction;
        private IEnumParameterArray m_markerReadOut;
        private IIntParameterArray m_referenceMarker;
        private IIntParameterArray m_markerTraceNum;
        private IIntParameter m_selectedMarker;
        private PeakCriteriaEnumParam m_peakSearchCriteria;
        private IRelativeAmplitudeParameter m_excursion;
        private IAmplitudeParameter m_threshold;
        private IBooleanParameterArray m_markerCountState;
        private IBooleanParameter m_markerTrackState;
        private IFrequencyParameterArray m_markerCountResolution;
        private IRelativeAmplitudeParameter m_ndbValue;
        private IBooleanParameter m_ndbState;
        private ITimeFreqParameter m_ndbResult;

        private ImmediateAction m_peakSearch;
        private ImmediateAction m_nextPeakLeft;
        private ImmediateAction m_nextPeakRight;
        private ImmediateAction m_nextPeak;
        private ImmediateAction m_minSearch;
        private ImmediateAction m_markerToCF;
        private ImmediateAction m_markerToCFStep;
        private ImmediateAction m_markerToStart;
        private ImmediateAction m_markerToStop;
        private ImmediateAction m_markerDeltaToSpan;
        private ImmediateAction m_markerDeltaToSpanBWCC;
        private ImmediateAction m_markerDeltaToCF;
        private ImmediateAction m_markerToRefLvl;
        /// <summary>
        /// These are zero-based indices into every parameter array. The constructor replaces these
        /// initial values with the caller's numbers.
        /// </summary>
        private int m_GpsaNormal = 1;
        private int m_GpsaDelta = 2;

        /// <summary>
        /// Each lookup uses an "as" cast, so a parameter of another type leaves its field null. The
        /// fault then appears only when a member that uses that field runs.
        /// </summary>
        public LegacyMarker(IDataDictionary parms, int normalMarker, int deltaMarker, GpsaEngine engine)
        {
            // store all the arrays and parameters that we need from the GPSA
            m_engine = engine;
            m_markerX = parms["MarkerX"] as ITimeFreqParameterArray;
            m_markerBaseX = parms["MarkerXBase"] as IDoubleParameterArray;
            m_markerY = parms["MarkerY"] as IMarkerYParameterArray;
            m_markerType = parms["MarkerMode"] as IEnumParameterArray;
            m_referenceMarker = parms["MarkerRef"] as IIntParameterArray;
            m_markerTraceNum = parms["MarkerTraceNum"] as IIntParameterArray;
            m_markerFunction = parms["MarkerFunction"] as IEnumParameterArray;
            m_markerReadOut = parms["MarkerXReadOut"] as IEnumParameterArray;
            m_selectedMarker = parms["SelectedMarker"] as IIntParameter;
            m_markerCountX = parms["MarkerCountResults"] as IFrequencyParameterArray;
            m_peakSearchCriteria = parms["PeakSearchCriteria"] as PeakCriteriaEnumParam;
            m_excursion = parms["PeakExcursion"] as IRelativeAmplitudeParameter;
            m_threshold = parms["PeakThreshold"] as IAmplitudeParameter;
            m_markerCountState = parms["MarkerCountState"] as IBooleanParameterArray;
            m_markerTrackState = parms["SignalTrackState"] as IBooleanParameter;
            m_markerCountResolution = parms["MarkerCountResolution"] as IFrequencyParameterArray;

            m_ndbValue = parms["NdBValue"] as IRelativeAmplitudeParameter;
            m_ndbState = parms["NdBState"] as IBooleanParameter;
            m_ndbResult = parms["NdBResult"] as ITimeFreqParameter;

            m_peakSearch = parms["PeakSearchAction"] as ImmediateAction;
            m_nextPeak = parms["NextPeakAction"] as ImmediateAction;
            m_nextPeakRight = parms["NextPeakRightAction"] as ImmediateAction;
            m_nextPeakLeft = parms["NextPeakLeftAction"] as ImmediateAction;
            m_minSearch = parms["MinSearchAction"] as ImmediateAction;
            m_markerToCF = parms["MarkerToCFAction"] as ImmediateAction;
            m_markerToCFStep = parms["MarkerToCFStepAction"] as ImmediateAction;
            m_markerToStart = parms["MarkerToStartAction"] as ImmediateAction;
            m_markerToStop = parms["MarkerToStopAction"] as ImmediateAction;
            m_markerDeltaToSpan = parms["MarkerDeltaToSpanAction"] as ImmediateAction;
            m_markerDeltaToSpanBWCC = parms["MarkerDeltaToSpanBwccAction"] as ImmediateAction;
            m_markerDeltaToCF = parms["MarkerDeltaToCFAction"] as ImmediateAction;
            m_markerToRefLvl = parms["MarkerToRefLevelAction"] as ImmediateAction;

            m_GpsaNormal = normalMarker;
            m_GpsaDelta = deltaMarker;
            // This loop walks the whole marker-type array, not just this pair. Constructing any
            // marker therefore switches off every marker that shares the array.
            foreach (IEnumParameter mt in m_markerType)
                mt.Value = (MarkerMode.Off);
        }

        /// <summary>
        /// Returns the normal slot's X parameter object itself, so the caller can edit or step it
        /// directly.
        /// </summary>
        public IParameter GetActiveFunction()
        {
            return m_markerX[m_GpsaNormal];
        }

        private double GetXValue()
        {
            return m_markerX[m_GpsaNormal].Value;
        }

        private double GetCountedXValue()
        {
            return m_markerCountX[m_GpsaNormal].Value;
        }

        private double GetYValue()
        {
            return m_markerY[m_GpsaNormal].Value;
        }

        /// <summary>
        /// In Delta mode the Reference choice writes the normal slot, which holds the offset from
        /// the reference, and the other choice writes the delta slot. The method returns the value
        /// read back after assignment, so the caller sees what the parameter actually holds.
        /// </summary>
        private double SetXValue(double value, LegacyMarkerPair which)
        {
            if (this.Mode == LegacyMarkerMode.Normal)
            {
                m_markerX[m_GpsaNormal].Value = (value);
                return m_markerX[m_GpsaNormal].Value;
            }
            else if (this.Mode == LegacyMarkerMode.Delta)
            {
                if (which == LegacyMarkerPair.Reference)
                {
                    m_markerX[m_GpsaNormal].Value = (value);
                    return m_markerX[m_GpsaNormal].Value;
                }
                else
                {
                    m_markerX[m_GpsaDelta].Value = (value);
                    return m_markerX[m_GpsaDelta].Value;
                }
            }
            else
            {
                // Off and Fixed pairs are left untouched and the method reports 0.
                return 0;
            }
        }

        /// <summary>
        /// XValue's setter comes here. In Delta mode this therefore sets the offset, not the
        /// absolute position.
        /// </summary>
        private double SetXValue(double value)
        {
            return SetXValue(value, LegacyMarkerPair.Reference);
        }

        private double SetYValue(double value)
        {
            m_markerY[m_GpsaNormal].Value = (value);
            return m_markerY[m_GpsaNormal].Value;
        }

        /// <summary>
        /// The blocks below are not exclusive, and each one re-reads Mode. An Off-to-Delta request
        /// first turns the normal slot on in the second block, then converts the pair in the last
        /// block. A request equal to the current mode changes nothing, and neither does Normal
        /// while the pair is Fixed.
        /// </summary>
        private void SetMarkerMode(LegacyMarkerMode targetMode)
        {
            if (targetMode == LegacyMarkerMode.Off)
            {
                m_markerType[m_GpsaNormal].Value = (MarkerMode.Off);
                m_markerType[m_GpsaDelta].Value = (MarkerMode.Off);
            }
            if (targetMode > LegacyMarkerMode.Off)
            {
                if (this.Mode == LegacyMarkerMode.Off)
                {
                    m_markerType[m_GpsaNormal].Value = (MarkerMode.Normal);
                    // The selected-marker parameter is one-based, hence the +1.
                    m_selectedMarker.Value = m_GpsaNormal + 1;
                }
            }
            if (targetMode == LegacyMarkerMode.Normal && this.Mode == LegacyMarkerMode.Delta)
            {
                // In Delta mode the normal slot holds an offset from the reference. The sum gives
                // the absolute position to keep as a plain marker, e.g. reference 1.0e9 plus
                // offset 2.0e6 gives 1.002e9.
                double delta = m_markerX[m_GpsaDelta].Value + m_markerX[m_GpsaNormal].Value;
                m_markerType[m_GpsaNormal].Value = (MarkerMode.Normal);
                m_markerType[m_GpsaDelta].Value = (MarkerMode.Off);
                m_markerX[m_GpsaNormal].Value = (delta);
                m_selectedMarker.Value = (m_GpsaNormal + 1);
            }
            if (targetMode == LegacyMarkerMode.Delta && this.Mode != LegacyMarkerMode.Delta)
            {
                // The band function is saved, switched off during the reconfiguration and restored
                // at the end, so the marker keeps its function across the change.
                BandFunctionMode oldFun = (BandFunctionMode)m_markerFunction[m_GpsaNormal].Value;
                m_markerFunction[m_GpsaNormal].Value = (BandFunctionMode.Off);
                // The delta marker copies the trace, position and amplitude, then becomes the
                // reference of the normal marker, which reads relative to it. Zeroing the normal
                // position makes the readout start at no offset.
                m_markerTraceNum[m_GpsaDelta].Value = m_markerTraceNum[m_GpsaNormal].Value;
                m_markerType[m_GpsaDelta].Value = (MarkerMode.Reference);
                m_markerX[m_GpsaDelta].Value = m_markerX[m_GpsaNormal].Value;
                m_markerY[m_GpsaDelta].Value = m_markerY[m_GpsaNormal].Value;
                // The reference link is stored as a one-based marker number.
                m_referenceMarker[m_GpsaNormal].Value = (m_GpsaDelta + 1);
                m_markerType[m_GpsaNormal].Value = (MarkerMode.Delta);
                m_markerX[m_GpsaNormal].Value = 0;
                m_markerFunction[m_GpsaNormal].Value = (oldFun);
                m_selectedMarker.Value = (m_GpsaNormal + 1);
            }
        }

        /// <summary>
        /// Delta is reported only when the normal marker reads Delta and the delta marker reads
        /// Reference. A normal marker that is otherwise Delta maps to Fixed. Every other combination
        /// counts as Off.
        /// </summary>
        private LegacyMarkerMode GetMarkerMode()
        {
            // The normal slot being Normal wins whatever the delta slot holds. The delta slot is
            // only consulted once the normal slot reads Delta.
            if ((MarkerMode)m_markerType[m_GpsaNormal].Value == MarkerMode.Normal)
            {
                return LegacyMarkerMode.Normal;
            }
            else if ((MarkerMode)m_markerType[m_GpsaNormal].Value == MarkerMode.Delta &&
                     (MarkerMode)m_markerType[m_GpsaDelta].Value == MarkerMode.Reference)
            {
                return LegacyMarkerMode.Delta;
            }
            else if ((MarkerMode)m_markerType[m_GpsaNormal].Value == MarkerMode.Delta)
            {
                return LegacyMarkerMode.Fixed;
            }
            else
            {
                return LegacyMarkerMode.Off;
            }
        }

        private void SetMarkerFunction(BandFunctionMode func)
        {
            m_markerFunction[m_GpsaNormal].Value = (func);
        }

        private BandFunctionMode GetMarkerFunction()
        {
            return (BandFunctionMode)m_markerFunction[m_GpsaNormal].Value;
        }

        private void SetMarkerCount(bool enable)
        {
            m_markerCountState[m_GpsaNormal].Value = (enable);
        }

        private bool GetMarkerCount()
        {
            return m_markerCountState[m_GpsaNormal].Value;

        }

        /// <summary>
        /// The enum's numeric value is written unchanged as the trace number. Its values must
        /// therefore match the numbering the trace parameter expects.
        /// </summary>
        private void SetMarkerTrace(LegacyTraceMapping trace)
        {
            m_markerTraceNum[m_GpsaNormal].Value = (int)trace;
        }

        private LegacyTraceMapping GetMarkerTrace()
        {
            return (LegacyTraceMapping)m_markerTraceNum[m_GpsaNormal].Value;
        }

        /// <summary>
        /// Each action is called through DynamicInvoke with the one-based marker number. An
        /// exception thrown inside the callback arrives wrapped in a TargetInvocationException.
        /// </summary>
        public void DoPeakSearch()
        {
            m_peakSearch.CallbackDelegate.DynamicInvoke(m_GpsaNormal + 1);
        }

        public void DoMinSearch()
        {
            m_minSearch.CallbackDelegate.DynamicInvoke(m_GpsaNormal + 1);
        }

        public void DoNextPeak()
        {
            m_nextPeak.CallbackDelegate.DynamicInvoke(m_GpsaNormal + 1);
        }

        public void DoNextPeakLeft()
        {
            m_nextPeakLeft.CallbackDelegate.DynamicInvoke(m_GpsaNormal + 1);
        }

        public void DoNextPeakRight()
        {
            m_nextPeakRight.CallbackDelegate.DynamicInvoke(m_GpsaNormal + 1);
        }

        /// <summary>
        /// This invokes the marker-delta-to-span action for this pair.
        /// </summary>
        public void DoMarkerToSpan()
        {
            m_markerDeltaToSpan.CallbackDelegate.DynamicInvoke(m_GpsaNormal + 1);
        }

        public void DoMarkerToCF()
        {
            m_markerToCF.CallbackDelegate.DynamicInvoke(m_GpsaNormal + 1);
        }

        public void DoMarkerToCFStep()
        {
            m_markerToCFStep.CallbackDelegate.DynamicInvoke(m_GpsaNormal + 1);
        }

        public void DoMarkerToRefLevel()
        {
            m_markerToRefLvl.CallbackDelegate.DynamicInvoke(m_GpsaNormal + 1);
        }

        /// <summary>
        /// Stepping acts on the normal slot only, which in Delta mode is the offset.
        /// </summary>
        public void StepUpX()
        {
            m_markerX[m_GpsaNormal].StepUp();
        }

        public void StepDownX()
        {
            m_markerX[m_GpsaNormal].StepDown();
        }

        public void StepUpY()
        {
            m_markerY[m_GpsaNormal].StepUp();
        }

        public void StepDownY()
        {
            m_markerY[m_GpsaNormal].StepDown();
        }

        public LegacyMarkerMode Mode
        {
            get { return GetMarkerMode(); }
            set { SetMarkerMode(value); }
        }

        public double XValue
        {
            get { return GetXValue(); }
            set { SetXValue(value); }
        }

        /// <summary>
        /// Unlike XValue, this reads and writes the normal slot in every mode, including Off and
        /// Fixed.
        /// </summary>
        public double RefXValue
        {
            get { return m_markerX[m_GpsaNormal].Value; }
            set { m_markerX[m_GpsaNormal].Value = value; }
        }

        /// <summary>
        /// In Delta mode the delta slot holds the reference's absolute position.
        /// </summary>
        public double DeltaXValue
        {
            get { return m_markerX[m_GpsaDelta].Value; }
            set { m_markerX[m_GpsaDelta].Value = value; }
        }

        public double XCountValue
        {
            get { return GetCountedXValue(); }
        }

        public double YValue
        {
            get { return GetYValue(); }
            set { SetYValue(value); }
        }

        /// <summary>
        /// Converts the zero-based slot to the one-based number shown to users, e.g. index 4 gives
        /// "5".
        /// </summary>
        public string GpsaNormal
        {
            get { return (m_GpsaNormal + 1).ToString(); }
        }

        public string GpsaDelta
        {
            get { return (m_GpsaDelta + 1).ToString(); }
        }

        public double PeakExcursion
        {
            get { return m_excursion.Value; }
            set { m_excursion.Value = value; }
        }

        public double PeakThreshold
        {
            get { return m_threshold.Value; }
            set { m_threshold.Value = value; }
        }

        public BandFunctionMode Function
        {
            get { return GetMarkerFunction(); }
            set { SetMarkerFunction(value); }
        }

        public bool FrequencyCount
        {
            get { return GetMarkerCount(); }
            set { SetMarkerCount(value); }
        }

        public bool SignalTrack
        {
            get { return m_markerTrackState.Value; }
            set { m_markerTrackState.Value = value; }
        }

        /// <summary>
        /// The setter writes both slots so the reference keeps the same resolution as the normal
        /// marker. The getter reads only the normal slot.
        /// </summary>
        public double FrequencyCountResolution
        {
            get { return m_markerCountResolution[m_GpsaNormal].Value; }
            set
            {
                m_markerCountResolution[m_GpsaNormal].Value = value;
                m_markerCountResolution[m_GpsaDelta].Value = value;
            }
        }

        /// <summary>
        /// As with the count resolution, both slots get the same readout, and the getter reads the
        /// normal slot.
        /// </summary>
        public MarkerReadOutType Reading
        {
            get { return (MarkerReadOutType)m_markerReadOut[m_GpsaNormal].Value; }
            set
            {
                m_markerReadOut[m_GpsaNormal].Value = (value);
                m_markerReadOut[m_GpsaDelta].Value = (MarkerReadOutType)value;
            }
        }

        public LegacyTraceMapping Trace
        {
            get { return GetMarkerTrace(); }
            set { SetMarkerTrace(value); }
        }

        public double NdbValue
        {
            get { return m_ndbValue.Value; }
            set { m_ndbValue.Value = value; }
        }

        /// <summary>
        /// Enabling first makes this pair's normal marker the selected one, then turns the state
        /// on. Disabling leaves the selection as it is.
        /// </summary>
        public bool NdbState
        {
            get { return m_ndbState.Value; }
            set
            {
                if (value)
                {
                    m_selectedMarker.Value = (m_GpsaNormal + 1);
                }
                m_ndbState.Value = value;
            }
        }

        public double NdbResult
        {
            get { return m_ndbResult.Value; }
        }

        /// <summary>
        /// The engine's point list is indexed by the zero-based normal slot, not by the one-based
        /// marker number.
        /// </summary>
        public double NdbPointLeft
        {
            get { return m_engine.NdBPoints[m_GpsaNormal].LeftPointX; }
        }

        public double NdbPointRight
        {
            get { return m_engine.NdBPoints[m_GpsaNormal].RightPointX; }
        }

    }
}
