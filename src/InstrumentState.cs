/*
 * Builds a set of typed parameter objects, each with a key, a default and a save/recall category.
 * Each is exposed through a plain property or accessor method that casts it to the generic
 * parameter interface and reads or writes its Value. Most parameters are created and owned here,
 * but four come from the parent data dictionary passed to the constructor, so the properties that
 * use them read and write state shared with that dictionary. The threshold value property picks
 * between a local parameter and a parent one on every call, using a number parsed from the current
 * mode parameter's text. The constructor must run before any property is used, since every
 * property dereferences a field it assigns.
 */
using System;
using System.Text;
using Agilent.SA.Application;
using Keysight.SA.Data;
using Agilent.SA.InstInterfaces;
using Agilent.SA.Application.ResourceCatalog;
using Agilent.SA.GPSA;
using Agilent.SA.MessageCatalog;
using Agilent.SA.Types;

namespace Agilent.SA.Rlbc
{
    /// <summary>
    /// Specialized parameters needed for backward compatibility with legacy commands
    /// that are running in parallel with SCPI commands.
    /// </summary>
    public class InstrumentState : StateFactoryBase
    {
        /// <summary>
        /// The base class receives a fixed factory name. The parent dictionary is read only at the
        /// end, to fetch four existing entries by key; an entry of a type other than the one it is
        /// cast to makes the explicit cast throw InvalidCastException.
        /// </summary>
        public InstrumentState(IDataDictionary parent)
            : base("InstrumentSetupParamFactory")
        {
            // The trace threshold default of -90.0 matches m_thValue's default below, but they are
            // separate parameter objects and setting one does not change the other.
            m_traceThreshold = new DoubleParameter();
            m_traceThreshold.DefaultValue = -90.0;
            m_traceThreshold.Key = "LegacyTraceThreshold";
            // Three save/recall categories are used in this constructor: State for most
            // parameters, Instrument for the ACP group, and None for occupied power percent.
            m_traceThreshold.SaveRecallType = SaveRecallTypes.State;

            m_lastNumAverages = new IntParameter();
            m_lastNumAverages.Key = "m_lastNumAverages";
            m_lastNumAverages.DefaultValue = 100;
            m_lastNumAverages.SaveRecallType = SaveRecallTypes.State;

            m_videoAverageOn = new BooleanParameter();
            m_videoAverageOn.Key = "m_videoAverageOn";
            m_videoAverageOn.DefaultValue = false;
            m_videoAverageOn.SaveRecallType = SaveRecallTypes.State;

            m_lastSpan = new DoubleParameter();
            m_lastSpan.Key = "m_lastSpan";
            m_lastSpan.DefaultValue = 1.0e6;
            m_lastSpan.SaveRecallType = SaveRecallTypes.State;

            m_fdspFlag = new BooleanParameter();
            m_fdspFlag.Key = "m_fdspFlag";
            m_fdspFlag.DefaultValue = false;
            m_fdspFlag.SaveRecallType = SaveRecallTypes.State;

            m_mathOn = new BooleanParameter();
            m_mathOn.Key = "m_mathOn";
            m_mathOn.DefaultValue = false;
            m_mathOn.SaveRecallType = SaveRecallTypes.State;

            m_activeMarker = new IntParameter();
            m_activeMarker.Key = "m_activeMarker";
            m_activeMarker.DefaultValue = 1;
            m_activeMarker.SaveRecallType = SaveRecallTypes.State;

            // Size is set to 6 before the loop so the foreach has elements to default to 0. Valid
            // indices for getMarkerOn and setMarkerOn are therefore 0 through 5.
            m_markerOn = new IntParameterArray();
            m_markerOn.Size = 6;
            foreach (IIntParameter mrkOn in m_markerOn)
                mrkOn.DefaultValue = 0;
            m_markerOn.Key = "m_markerOn";
            m_markerOn.SaveRecallType = SaveRecallTypes.State;

            m_displayAddress = new IntParameter();
            m_displayAddress.Key = "m_displayAddress";
            m_displayAddress.DefaultValue = 100;
            m_displayAddress.SaveRecallType = SaveRecallTypes.State;

            m_displayAddressInc = new IntParameter();
            m_displayAddressInc.Key = "m_displayAddressInc";
            m_displayAddressInc.DefaultValue = 0;
            m_displayAddressInc.SaveRecallType = SaveRecallTypes.State;

            m_thresholdOn = new BooleanParameter();	
            m_thresholdOn.Key = "m_thresholdOn";
            m_thresholdOn.DefaultValue = false;
            m_thresholdOn.SaveRecallType = SaveRecallTypes.State;

            m_thValue = new DoubleParameter();
            m_thValue.Key = "m_thValue";
            m_thValue.DefaultValue = -90;
            m_thValue.SaveRecallType = SaveRecallTypes.State;
    
            m_mkptValue = new DoubleParameter();
            
            m_mkptValue.Key = "m_mkptValue";
            m_mkptValue.DefaultValue = -130;
            m_mkptValue.SaveRecallType = SaveRecallTypes.State;

            m_traceMathMode = new EnumParameter<LegacyTraceMathMode>();
            m_traceMathMode.Key = "m_traceMathMode";
            m_traceMathMode.DefaultValue = LegacyTraceMathMode.Off;
            m_traceMathMode.SaveRecallType = SaveRecallTypes.State;

            // Occupied power percent is the only parameter here given limits and a display
            // accuracy: range 0.1 to 100.0, default 99.99, shown with two fixed decimals. Whether
            // an out-of-range write is clamped or rejected is up to DoubleParameter. It is also
            // the only one using SaveRecallTypes.None.
            m_occupPowerPercent = new DoubleParameter();
            m_occupPowerPercent.Key = "m_occupPowerPercent";
            m_occupPowerPercent.DefaultValue = 99.99;
            m_occupPowerPercent.MaxValue = 100.0;
            m_occupPowerPercent.MinValue = 0.1;
            m_occupPowerPercent.SaveRecallType = SaveRecallTypes.None;
            m_occupPowerPercent.Accuracy = new Keysight.Ccl.Api.UI.FixedAccuracy(2);

            m_traceDataFormat = new EnumParameter<LegacyTraceFormat>();
            m_traceDataFormat.Key = "m_traceDataFormat";
            m_traceDataFormat.DefaultValue = LegacyTraceFormat.Ascii;
            m_traceDataFormat.SaveRecallType = SaveRecallTypes.State;


            m_mdsFormat = new EnumParameter<LegacyMdsFormat>();
            m_mdsFormat.Key = "m_mdsFormat";
            m_mdsFormat.DefaultValue = LegacyMdsFormat.Complex;
            m_mdsFormat.SaveRecallType = SaveRecallTypes.State;


            m_aunitsAuto = new BooleanParameter();
            m_aunitsAuto.Key = "m_aunitsAuto";
            m_aunitsAuto.DefaultValue = true;
            m_aunitsAuto.SaveRecallType = SaveRecallTypes.State;


            // The ACP parameters assign Value as well as DefaultValue, so Value holds the default
            // from construction regardless of how the parameter initialises it. These nine are the
            // only parameters using SaveRecallTypes.Instrument.
            m_acpMeasurementBandwidth = new DoubleParameter();
            m_acpMeasurementBandwidth.DefaultValue = 8.5E+3;
            m_acpMeasurementBandwidth.Value = 8.5E+3;
            m_acpMeasurementBandwidth.Key = "AcpMeasurementBandwidth";
            m_acpMeasurementBandwidth.SaveRecallType = SaveRecallTypes.Instrument;

            m_acpAlternateChannels = new DoubleParameter();
            m_acpAlternateChannels.DefaultValue = 0;
            m_acpAlternateChannels.Value = 0;
            m_acpAlternateChannels.Key = "AcpAlternateChannels";
            m_acpAlternateChannels.SaveRecallType = SaveRecallTypes.Instrument;

            m_acpMeasurementSpacing = new DoubleParameter();
            m_acpMeasurementSpacing.DefaultValue = 12500;
            m_acpMeasurementSpacing.Value = 12500;
            m_acpMeasurementSpacing.Key = "AcpMeasurementSpacing";
            m_acpMeasurementSpacing.SaveRecallType = SaveRecallTypes.Instrument;

            m_acpAlpha = new DoubleParameter();
            m_acpAlpha.DefaultValue = .35;
            m_acpAlpha.Value = .35;
            m_acpAlpha.Key = "AcpAlpha";
            m_acpAlpha.SaveRecallType = SaveRecallTypes.Instrument;

            m_acpBurstPeriod = new DoubleParameter();
            m_acpBurstPeriod.DefaultValue = 0;
            m_acpBurstPeriod.Value = 0;
            m_acpBurstPeriod.Key = "AcpBurstPeriod";
            m_acpBurstPeriod.SaveRecallType = SaveRecallTypes.Instrument;

            m_acpBurstWidth = new DoubleParameter();
            m_acpBurstWidth.DefaultValue = 0;
            m_acpBurstWidth.Value = 0;
            m_acpBurstWidth.Key = "AcpBurstWidth";
            m_acpBurstWidth.SaveRecallType = SaveRecallTypes.Instrument;

            m_acpTWeighting = new DoubleParameter();
            m_acpTWeighting.DefaultValue = 0;
            m_acpTWeighting.Value = 0;
            m_acpTWeighting.Key = "AcpTWeighting";
            m_acpTWeighting.SaveRecallType = SaveRecallTypes.Instrument;

            // The two ACP string parameters default to the tokens "OFF" and "CURR". Their
            // properties accept any string, with no check against a list of allowed tokens.
            m_acpFrequencyWeighting = new StringParameter();
            m_acpFrequencyWeighting.DefaultValue = "OFF";
            m_acpFrequencyWeighting.Value = "OFF";
            m_acpFrequencyWeighting.Key = "AcpFrequencyWeighting";
            m_acpFrequencyWeighting.SaveRecallType = SaveRecallTypes.Instrument;

            m_acpMState = new StringParameter();
            m_acpMState.DefaultValue = "CURR";
            m_acpMState.Value = "CURR";
            m_acpMState.Key = "AcpMeasuremetState";
            m_acpMState.SaveRecallType = SaveRecallTypes.Instrument;

            m_needToAdd = new BooleanParameter();
            m_needToAdd.Key = "m_needToAdd";
            m_needToAdd.DefaultValue = false;
            m_needToAdd.SaveRecallType = SaveRecallTypes.State;

            m_readyForEdit = new BooleanParameter();
            m_readyForEdit.Key = "m_readyForEdit";
            m_readyForEdit.DefaultValue = false;
            m_readyForEdit.SaveRecallType = SaveRecallTypes.State;

            m_needToRestore = new BooleanParameter();
            m_needToRestore.Key = "m_needToRestore";
            m_needToRestore.DefaultValue = false;
            m_needToRestore.SaveRecallType = SaveRecallTypes.State;

            m_editDone = new BooleanParameter();
            m_editDone.Key = "m_editDone";
            // m_editDone starts true, while the other four edit-related flags around it start
            // false.
            m_editDone.DefaultValue = true;
            m_editDone.SaveRecallType = SaveRecallTypes.State;

            m_addShowUp = new BooleanParameter();
            m_addShowUp.Key = "m_addShowUp";
            m_addShowUp.DefaultValue = false;
            m_addShowUp.SaveRecallType = SaveRecallTypes.State;

            m_currentIndex = new IntParameter();
            m_currentIndex.DefaultValue = 0;
            m_currentIndex.Value = 0;
            m_currentIndex.Key = "m_currentIndex";
            m_currentIndex.SaveRecallType = SaveRecallTypes.State;

            m_MarkerType = new EnumParameter<LegacyMarkerType>();
            m_MarkerType.Key = "LagacyMarkerType";
            m_MarkerType.DefaultValue = LegacyMarkerType.PSN;
            m_MarkerType.SaveRecallType = SaveRecallTypes.State;

           
            // The 856x threshold state is a local parameter explicitly set to false at
            // construction. It is separate from the parent-backed PeakThresholdOn used by
            // thresholdOn.
            m_thState856x = new BooleanParameter();
            m_thState856x.Key = "ThresholdState856x";
            m_thState856x.DefaultValue = false;
            m_thState856x.Value = false;
            m_thState856x.SaveRecallType = SaveRecallTypes.State;

            // These four come from the parent rather than being created here, so their values are
            // shared. A write through thresholdOn, thresholdLineOn, or thValue in its upper-mode
            // branch changes the parent's parameter, and changes made through the parent show up
            // here.
            m_thresholdOn_8566 = (IBooleanParameter)parent["PeakThresholdOn"];
            m_thresholdLineState_8566 = (IBooleanParameter)parent["PeakThreshLineState"];
            m_thValue_8566 = (IDoubleParameter)parent["PeakThreshold"];
            m_mode = (IEnumParameter)parent["LegacyEmuMode"];
        }
        /// <summary>
        /// Has an empty body; construction already sets up every parameter, so calling it changes
        /// nothing.
        /// </summary>
        public void SetUpPersistantParameters()
        {
            // This appears to be a no-op code
        }
        /// <summary>
        /// Each simple property follows one pattern: cast the field to IParameter&lt;T&gt;, then
        /// get or set Value. Any validation or change notification therefore comes from the
        /// parameter object, since this class adds none.
        /// </summary>
        public double traceThreshold
        {
            get { return (double)((IParameter<double>)m_traceThreshold).Value; }
            set { ((IParameter<double>)m_traceThreshold).Value = value; }
        }
        public int lastNumAverages
        {
            get { return (int)((IParameter<int>)m_lastNumAverages).Value; }
            set { ((IParameter<int>)m_lastNumAverages).Value = value; }
        }
        public bool videoAverageOn
        {
            get { return (bool)((IParameter<bool>)m_videoAverageOn).Value; }
            set { ((IParameter<bool>)m_videoAverageOn).Value = value; }
        }
        public double lastSpan
        {
            get { return (double)((IParameter<double>)m_lastSpan).Value; }
            set { ((IParameter<double>)m_lastSpan).Value = value; }
        }
        public bool fdspFlag
        {
            get { return (bool)((IParameter<bool>)m_fdspFlag).Value; }
            set { ((IParameter<bool>)m_fdspFlag).Value = value; }
        }
        public bool mathOn
        {
            get { return (bool)((IParameter<bool>)m_mathOn).Value; }
            set { ((IParameter<bool>)m_mathOn).Value = value; }
        }
        /// <summary>
        /// Defaults to 1. No range is set on the parameter, so this class places no bound on the
        /// marker number written.
        /// </summary>
        public int activeMarker
        {
            get { return (int)((IParameter<int>)m_activeMarker).Value; }
            set { ((IParameter<int>)m_activeMarker).Value = value; }
        }

        /// <summary>
        /// Reads element i of the six-element marker array. An index outside 0 to 5 is handled
        /// however the array's indexer handles it.
        /// </summary>
        public int getMarkerOn(int i)
        {
            return ((IParameter<int>)m_markerOn[i]).Value;
        }
        public void setMarkerOn(int index, int val)
        {
            ((IParameter<int>)m_markerOn[index]).Value = val;
        }
        /// <summary>
        /// Returns the array object itself, so changes made through it are seen by getMarkerOn and
        /// setMarkerOn, and the reverse.
        /// </summary>
        public IIntParameterArray getMarkersOn()
        {
            return m_markerOn;
        }
        public bool aunitsAuto
        {
            get { return (bool)((IParameter<bool>)m_aunitsAuto).Value; }
            set { ((IParameter<bool>)m_aunitsAuto).Value = value; }
        }
        public int displayAddress
        {
            get { return (int)((IParameter<int>)m_displayAddress).Value; }
            set { ((IParameter<int>)m_displayAddress).Value = value; }
        }
        public int displayAddressInc
        {
            get { return (int)((IParameter<int>)m_displayAddressInc).Value; }
            set { ((IParameter<int>)m_displayAddressInc).Value = value; }
        }
        /// <summary>
        /// Reads and writes the parent's PeakThresholdOn parameter, not the locally built
        /// m_thresholdOn, so the two can hold different values.
        /// </summary>
        public bool thresholdOn
        {
            get
            {
                bool b = ((IParameter<bool>)m_thresholdOn_8566).Value;
                return b;
            }
            set
            {
                ((IParameter<bool>)m_thresholdOn_8566).Value = value;
            }
        }
        /// <summary>
        /// Backed only by the parent's PeakThreshLineState parameter; this class creates no local
        /// counterpart.
        /// </summary>
        public bool thresholdLineOn
        {
            get { bool b = ((IParameter<bool>)m_thresholdLineState_8566).Value;
            return b;
            }
            set
            {
                ((IParameter<bool>)m_thresholdLineState_8566).Value = value;
            }
        }
        /// <summary>
        /// Uses the local ThresholdState856x parameter, independent of both thresholdOn and
        /// thresholdLineOn.
        /// </summary>
        public bool thresholdOn856x
        {
            get { bool b = ((IParameter<bool>)m_thState856x).Value;
            return b;
            }
            set
            {
                ((IParameter<bool>)m_thState856x).Value = value;
            }
        }
        /// <summary>
        /// Chooses the backing parameter on every call. It takes the four characters starting at
        /// index 2 of the mode value's string, parses them as an integer, and compares the result
        /// with 8565. For example, if those characters are "8566", then 8566 &gt; 8565 and the
        /// parent's PeakThreshold is read; any value up to 8565 reads the local m_thValue. A string
        /// shorter than six characters makes Substring throw ArgumentOutOfRangeException, and
        /// non-digit characters make Int32.Parse throw FormatException.
        /// </summary>
        public double thValue
        {
            get
            {
                int newVal = Int32.Parse(((IDataObject)m_mode).Value.ToString().Substring(2, 4));

                if (newVal <= 8565)
                {
                    return (double)((IParameter<double>)m_thValue).Value;
                }
                else
                {
                    return (double)((IParameter<double>)m_thValue_8566).Value;
                }
            }
            set
            {
                // The setter repeats the same parse independently of the getter, so a mode change
                // between a get and a set can send them to different parameters.
                int newVal = Int32.Parse(((IDataObject)m_mode).Value.ToString().Substring(2, 4));
                if (newVal <= 8565)
                {
                    ((IParameter<double>)m_thValue).Value = value;
                }
                else
                {
                    // Saves PeakThresholdOn before writing PeakThreshold and writes it back
                    // afterwards, so the threshold-on state after the call is what it was before,
                    // even if writing the value altered it. Only this branch does so; the local
                    // branch writes m_thValue alone.
                    bool thresholdOnBefSetThValV = ((IParameter<bool>)m_thresholdOn_8566).Value;
                    ((IParameter<double>)m_thValue_8566).Value = value;
                    ((IParameter<bool>)m_thresholdOn_8566).Value = thresholdOnBefSetThValV;
                }

            }

        }

        /// <summary>
        /// A local State parameter defaulting to -130; no range is set, so any double is stored.
        /// </summary>
        public double mkptValue
        {
            get { return (double)((IParameter<double>)m_mkptValue).Value; }
            set { ((IParameter<double>)m_mkptValue).Value = value; }
        }
        /// <summary>
        /// The enum-backed properties go through IDataObject.Value and cast the result to the enum
        /// type. The stored object must be of that enum type, or the unboxing cast throws
        /// InvalidCastException.
        /// </summary>
        public LegacyTraceFormat traceFormat
        {
            get { return (LegacyTraceFormat)((IDataObject)m_traceDataFormat).Value; }
            set { ((IDataObject)m_traceDataFormat).Value = value; }
        }
        public LegacyMdsFormat mdsFormat
        {
            get { return (LegacyMdsFormat)((IDataObject)m_mdsFormat).Value; }
            set { ((IDataObject)m_mdsFormat).Value = value; }
        }
        public LegacyTraceMathMode mathMode
        {
            get { return (LegacyTraceMathMode)((IDataObject)m_traceMathMode).Value; }
            set { ((IDataObject)m_traceMathMode).Value = value; }
        }
        /// <summary>
        /// Writes go straight to the parameter, so the 0.1 to 100.0 limits set in the constructor
        /// are the only bounds applied.
        /// </summary>
        public double occupiedPowerPercent
        {
            get { return (double)((IParameter<double>)m_occupPowerPercent).Value; }
            set { ((IParameter<double>)m_occupPowerPercent).Value = value; }
        }
        /// <summary>
        /// The ACP properties share one pattern and are persisted with the Instrument category, not
        /// State, as set in the constructor.
        /// </summary>
        public double AcpMeasBW
        {
            get { return (double)((IParameter<double>)m_acpMeasurementBandwidth).Value;}
            set { ((IParameter<double>)m_acpMeasurementBandwidth).Value = value;}
        }
        public double AcpMeasSP
        {
            get {return (double)((IParameter<double>)m_acpMeasurementSpacing).Value;}
            set { ((IParameter<double>)m_acpMeasurementSpacing).Value = value; }
        }
        public double AcpAlternateChannels
        {
            get { return (double)((IParameter<double>)m_acpAlternateChannels).Value; }
            set { ((IParameter<double>)m_acpAlternateChannels).Value = value; }
        }
        public double AcpAlpha
        {
            get { return (double)((IParameter<double>)m_acpAlpha).Value; }
            set { ((IParameter<double>)m_acpAlpha).Value = value; }
        }
        public double AcpBurstPeriod
        {
            get { return (double)((IParameter<double>)m_acpBurstPeriod).Value; }
            set { ((IParameter<double>)m_acpBurstPeriod).Value = value; }
        }
        public double AcpBurstWidth
        {
            get { return (double)((IParameter<double>)m_acpBurstWidth).Value; }
            set { ((IParameter<double>)m_acpBurstWidth).Value = value; }
        }
        public string AcpFrequencyWeighting
        {
            get { return (string)((IParameter<string>)m_acpFrequencyWeighting).Value; }
            set { ((IParameter<string>)m_acpFrequencyWeighting).Value = value; }
        }
        public string AcpMState
        {
            get { return (string)((IParameter<string>)m_acpMState).Value; }
            set { ((IParameter<string>)m_acpMState).Value = value; }
        }
        public double AcpTWeighting
        {
            get { return (double)((IParameter<double>)m_acpTWeighting).Value; }
            set { ((IParameter<double>)m_acpTWeighting).Value = value; }
        }
        /// <summary>
        /// All fields are assigned in the constructor and nowhere else, so each property always
        /// reaches the same parameter object for the life of the instance.
        /// </summary>
        private IDoubleParameter m_traceThreshold;
        private IIntParameter m_lastNumAverages;
        private IBooleanParameter m_videoAverageOn;
        private IDoubleParameter m_lastSpan;
        private IBooleanParameter m_fdspFlag;
        private IBooleanParameter m_mathOn;
        private IIntParameter m_activeMarker;
        private IIntParameterArray m_markerOn;
        private IBooleanParameter m_aunitsAuto;
        private IIntParameter m_displayAddress;
        private IIntParameter m_displayAddressInc;
        private IBooleanParameter m_thresholdOn;
        private IDoubleParameter m_thValue;
        private IDoubleParameter m_mkptValue;
        private IEnumParameter m_traceMathMode;
        private IDoubleParameter m_occupPowerPercent;
        private IEnumParameter m_traceDataFormat;
        private IEnumParameter m_mdsFormat;
        private IDoubleParameter m_acpMeasurementBandwidth;
        private IDoubleParameter m_acpAlternateChannels;
        private IDoubleParameter m_acpMeasurementSpacing;
        private IDoubleParameter m_acpAlpha;
        private IDoubleParameter m_acpBurstPeriod;
        private IDoubleParameter m_acpBurstWidth;
        private IStringParameter m_acpFrequencyWeighting;
        private IStringParameter m_acpMState;
        private IDoubleParameter m_acpTWeighting;
        private IBooleanParameter m_needToAdd;
        private IBooleanParameter m_readyForEdit;
        private IBooleanParameter m_needToRestore;
        private IBooleanParameter m_editDone;
        private IBooleanParameter m_addShowUp;
        private IIntParameter m_currentIndex;
        /// <summary>
        /// These four reference parameters owned by the parent dictionary. This class holds them
        /// but did not create them, and they are the only fields not built here.
        /// </summary>
        private Keysight.SA.Data.IBooleanParameter m_thresholdOn_8566;
        private Keysight.SA.Data.IBooleanParameter m_thresholdLineState_8566;
        private Keysight.SA.Data.IDoubleParameter m_thValue_8566;
        private Keysight.SA.Data.IEnumParameter m_mode;
        private Keysight.SA.Data.IBooleanParameter m_thState856x;
        private Keysight.SA.Data.IEnumParameter m_MarkerType;
   }
}
