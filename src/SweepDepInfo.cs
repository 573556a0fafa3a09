using System;

using Common.DR;
using Common.DR.Dependencies;

using Keysight.SA.Data;
using Agilent.SA.InstInterfaces;
using Agilent.SA.Types;
using Agilent.SA.Dsp;
using Agilent.SA.GpsaTypes;
using Agilent.SA.GPSA;
using Agilent.SA.GPSA.Calculations;
using Agilent.SA.GPSA.Syn;
using Agilent.SA.GPSA.Deps;
using Agilent.SA.GPSA.DisplayLogic;
using Agilent.SA.MessageCatalog;

using Agilent.SA.Measurements;


namespace Agilent.SA.Rlbc
{
	public class SweepDepInfo : DependencyInfo
	{
		/// <summary>
		/// Any of these settings changing pulls this dependency in and restarts the sweep.
		/// </summary>
		private static Type[] m_restartSups = new Type[]{ typeof(AdcDitherOnDepInfo),
														typeof(AutoTriggerTimeDepInfo),
														typeof(AutoTriggerTimeStateDepInfo),
														typeof(BandlockDepInfo),
														typeof(CenterFreqDepInfo),
														typeof(ChannelBWDepInfo),
														typeof(DeemphasisDepInfo),
														typeof(DemodTimeDepInfo),
														typeof(DemodTypeDepInfo),
														typeof(ElecAttenDepInfo),
														typeof(ElecAttenOnDepInfo),
														typeof(ExtFreqRefDepInfo),
														typeof(ExtGainPreampDepInfo),
														typeof(FftIFGainDepInfo),
														typeof(FftPerSpanDepInfo),
														typeof(ForceSimulateDepInfo),
														typeof(SimulationDataDepInfo),
														typeof(GateStateDepInfo),
														typeof(GateControlDepInfo),
														typeof(GatePolarityDepInfo),
														typeof(GateDelayDepInfo),
														typeof(GateLengthDepInfo),
														typeof(GateLevelDepInfo),
														typeof(GateMethodDepInfo),
														typeof(GateSourceDepInfo),
														typeof(GateViewDepInfo),
														typeof(GateViewSweepTimeDepInfo),
														typeof(InpCouplingDepInfo),
														typeof(InputArefDepInfo),
														typeof(LoBandlockDepInfo),
														typeof(MechAttenDepInfo),
														typeof(MaxMixerLevelDepInfo),
														typeof(ParkLOModeDepInfo),
														typeof(ParkLOFrequencyDepInfo),
														typeof(ParkYTFDepInfo),
														typeof(PreampModeDepInfo),
														typeof(CommonPreselectorAdjustDepInfo),
														typeof(CommonPreselectorDepInfo),
														typeof(MicrowavePathControlDepInfo),
														typeof(RbwXDepInfo),
														typeof(RbwShapeDepInfo),
														typeof(RefLevelOffsetDepInfo),
														typeof(RefOscDepInfo),
														typeof(SignalInputDepInfo),
														typeof(Agilent.SA.GPSA.Deps.SpanDepInfo),
														typeof(SweepTimeDepInfo),
														typeof(SweepTimeAutoRuleDepInfo),
														typeof(SweepPointsDepInfo),
														typeof(SweepTypeHWDepInfo),
														typeof(SweptIFGainDepInfo),
														typeof(TriggerRestartDepInfo),
														typeof(VbwDepInfo),
														typeof(TraceNormalizeDepInfo),
														typeof(MechAttenOffsetDepInfo),
														typeof(NoiseCorrectionDepInfo),
														typeof (DetectorRestartDepInfo),
														typeof(LagacyTriggerDelayDepInfo)
		
		};

		IBooleanParameter m_restart;
		IBooleanParameter m_dirtyMarker;
		IBooleanParameterArray m_tracesDisplay;
		IBooleanParameterArray m_tracesUpdate;
		IEnumParameterArray m_traceTypes;
		IIntParameter m_dirtyInactiveTrace;
		private GPSAMeasurement m_Measurement;
		private int[] m_NumValidPoints;


		//Trun on dirty marker if there are active trace(s) with update mode on; otherwise,
		//use 'DirtyInactiveTrace'
		private void TurnOnDirtyMarker()
		{
			int i = 0;
			int nTraces = m_tracesUpdate.Size;

			bool valueDirty = m_dirtyMarker.Value;
			// Finds the first trace whose update mode is on; if one exists the sweep restart must
			// mark data stale, so the dirty marker is set.
			for(;
				i < nTraces && (!m_tracesUpdate[i].Value);
				i++);
			if (i < nTraces)
			{
				// Writes only on a false-to-true change, so an already dirty marker is not written
				// again.
				if (!valueDirty)
				{
					m_dirtyMarker.Value = true;
				}
			
				return;
			}

			// With no updating trace, looks for a displayed trace instead; if none is displayed
			// either, nothing is changed.
			for (i = 0;
				i < nTraces && (!m_tracesDisplay[i].Value);
				i++);
			if (i < nTraces)
			{
				if (!valueDirty)
				{
					// trace Display on but update off, so we need to let it know
					//  which non-dirty trace to display
					m_dirtyInactiveTrace.Value = -1; //default
				}
				else
				{
					// A marker that was already dirty sets 20 here.
					m_dirtyInactiveTrace.Value = 20;
				}
			}
		}		
			


		public SweepDepInfo(IDataDictionary dict, GPSAMeasurement meas) : base(m_restartSups)
		{
			m_restart = dict.SafeGet<IBooleanParameter>("Restart");
			m_dirtyMarker = dict.SafeGet<IBooleanParameter>("DirtyMarker");
			m_tracesDisplay = dict.SafeGet<IBooleanParameterArray>("Trace Display");
			m_tracesUpdate = dict.SafeGet<IBooleanParameterArray>("Trace Update");
			m_dirtyInactiveTrace = dict.SafeGet<IIntParameter>("DirtyInactiveTrace");
			m_traceTypes = dict.SafeGet<IEnumParameterArray>("Trace Type");
			m_Measurement = meas;

			//We have to record the end indicies so we can restore them after fooling with numValidPoints
			//before restarting the sweep
			m_NumValidPoints = new int[24];

		}

		public override void Adjust()
		{
			TurnOnDirtyMarker();

			// Saves every trace's NumValidPoints before the restart request, because the steps
			// that follow can alter them.
			int nTraces = m_Measurement.Engine.UserTraceHandler.AllUserTraces.Length;
			for (int trace = 0; trace <nTraces; trace++)
			{
				ISpectrum spectrum = m_Measurement.Engine.UserTraceHandler.AllUserTraces[trace];
				m_NumValidPoints[trace] = spectrum.NumValidPoints;
				
			}
			
			//If the instigator of this dependency change was the TraceTypeDepInfo or the TraceUpdateDepInfo,
			//then we don't need to set the restart, because it is already set, and the "Post dependency change"
			// occurs after the "Post measurement setup change", but before the Start() of the measurement.
			if (_dependencyResolver.Instigator == null || 
				(!(_dependencyResolver.Instigator.Name == "TraceTypeDepInfo") && 
				 !(_dependencyResolver.Instigator.Name == "TraceUpdateDepInfo")))
			{
				// A restart already pending from a trace type or update change is left alone so it
				// is not requested a second time.
				m_restart.Value = true;
			}
			// Turns off trace clearing so the restart keeps existing trace data instead of wiping
			// it.
			m_Measurement.Engine.UserTraceHandler.TraceClearing = false;

			//Restore the save end indicies after adjusting the NumValidPoints on all ISpectrum
			//So it doesn't interfere with the handle index.
			//DDTS FR D-0436-24
			for (int trace = 0; trace <nTraces; trace++)
			{
				ISpectrum spectrum = m_Measurement.Engine.UserTraceHandler.AllUserTraces[trace];
				spectrum.NumValidPoints = m_NumValidPoints[trace];
				
			}
		}
	}

    /// <summary>
    /// Dep info should be triggered when user change detector
    /// Add feature 4180
    /// </summary>
    public class DetectorRestartDepInfo : DataObjDepInfo
    {
        static private Type[] m_sups = new Type[0];
        public DetectorRestartDepInfo(IDataDictionary info)
            : base(info["DetectorRestart"], info, m_sups, null)
        {
            // Lets touching the detector, even without a value change, raise this dependency.
            ConnectDataTouchedEvent();
        }
    }

}
