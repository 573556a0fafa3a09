using System;
using Agilent.SA.GPSA;
using Agilent.SA.InstInterfaces;
using Agilent.SA.Measurements;
using Agilent.SA.Rlbc.Properties;
using Agilent.SA.Special;
using Agilent.SA.UIUtil;
using DataAdapters;
using Keysight.SA.Data;

namespace Agilent.SA.Rlbc
{
    public partial class Router
	{
		#region Instance Variables

		// general variables 
		private Parser m_cdf;
		private PhoenixUtilities m_utilities;
		private LegacyInstrument m_instrument;
		private InstrumentState m_State;

		// outer instance variables
		private IDataDictionary m_gpsaParms;
		private GPSA.GpsaEngine m_gpsaEngine;
		private IApplicationContainer m_application;
		private RLBCApplication m_thisApp;
		private IMessageService m_message;
		private GPSAMeasurement m_gpsaMeas;

		// inner instance variables
		//Adapter for all the Math Control SCPI
		private LegacyMathModeAdapter m_mathControls;
		//Adapter for all the Display Controls SCPI
		private LegacyDisplayAdapter m_displayControls;
		//Adapter for all trace Controls SCPI
		private LegacyTraceDataAdapter m_traceControls;
		//Adapter for all Marker Controls SCPI
		private LegacyMarkerAdapter m_markerControls;
		//Adapter for all Limit Lines SCPI
		private LegacyLimitAdapter m_limitControls;

		private ChannelPowerMeas m_chanPowerMeas;
		private AdjacentChannelPowerMeas m_acpMeas;
		private OccupiedBandwidthMeas m_obwMeas;
		private MeanPwrMeas m_meanPwrMeas;

		private bool m_useOriginalSerialNumber;
		private Agilent8566SweepTimeStepUtil m_sweepTimeUtil8566;

		private IBooleanParameter m_lockSaveRecall8566;
		private IBooleanParameter m_traceThesholdOn;
		private IBooleanParameter m_traceThesholdLineState;
		public bool _inDebug;
		private double lastMKBWPowerLevel;
		private int sendIndex;
		public bool m_bClearError;
		#endregion Instance Variables

        /// <summary>
        /// Replaces the marker adapter so its marker count matches m_instrument.NumMarkers; call it
        /// after that count changes. The new adapter takes m_displayControls, so the display
        /// adapter must be set before this runs.
        /// </summary>
        public void changeMarkerControls()
        {
			// Any reference to the old marker adapter held elsewhere is not updated by this
			// assignment.
			m_markerControls = new LegacyMarkerAdapter(m_gpsaEngine, m_gpsaMeas.StateLock, m_gpsaParms, m_instrument.NumMarkers, m_displayControls);
        }

		/// <summary>
		/// Rebuilds the limit-line adapter against the same engine, state lock and parameter
		/// dictionary as the marker adapter, so both serialize through m_gpsaMeas.StateLock.
		/// </summary>
		public void changeLimitControls()
		{
			m_limitControls = new LegacyLimitAdapter(m_gpsaEngine, m_gpsaMeas.StateLock, m_gpsaParms);
		}

	    }
}
