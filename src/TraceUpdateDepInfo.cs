/*
 * Reacts when one element of the per-trace update array changes. Turning a trace's update off
 * records that the trace has been active. Turning it on marks that trace dirty when needed, forces
 * its display on, switches the EMC standard to CISPR for an EMI detector and requests a restart.
 * Every array here is indexed by the changed trace number.
 */
using System;
using System.Diagnostics;

using Agilent.SA.InstInterfaces;
using Agilent.SA.SmiTools;
using Agilent.SA.Types;

using Keysight.SA.Data;

namespace Agilent.SA.Rlbc
{
	public class TraceUpdateDepInfo : Common.DR.ParameterArrayDepInfo
	{
		private Keysight.SA.Data.IBooleanParameterArray m_traceUpdate;
		private Keysight.SA.Data.IBooleanParameterArray m_beenActive;
		private Keysight.SA.Data.IBooleanParameter m_dirtyMarker;
		private Keysight.SA.Data.IBooleanParameterArray m_traceDisplay;
		private Keysight.SA.Data.IIntParameter m_dirtyInactiveTrace;
		private Keysight.SA.Data.IBooleanParameter m_restart;
		private Keysight.SA.Data.IEnumParameterArray m_det;

		public TraceUpdateDepInfo(IDataDictionary info) :
			base((IBooleanParameterArray)info["Trace Update"], info, m_sups)
		{
			m_traceUpdate = (Keysight.SA.Data.IBooleanParameterArray)_externalObj;
			m_beenActive = info["TraceBeenActive"] as Keysight.SA.Data.IBooleanParameterArray;
			m_dirtyMarker = info["DirtyMarker"] as Keysight.SA.Data.IBooleanParameter;
			m_traceDisplay = info["Trace Display"] as Keysight.SA.Data.IBooleanParameterArray;
			m_dirtyInactiveTrace = info["DirtyInactiveTrace"] as Keysight.SA.Data.IIntParameter;
			m_det = info.SafeGet<IEnumParameterArray>("Detector");
			m_restart = _data.SafeGet<IBooleanParameter>("Restart");
		}

		public override void ElementFirstChanged(int indexThatChanged)
		{
			base.ElementFirstChanged(indexThatChanged);
			// Keeps Peak Search from failing on an ACTIVE trace that should be INACTIVE:
			bool newState = (bool)_externalObj[indexThatChanged].Value;
			bool oldState = (bool)_externalObj[indexThatChanged].PreviousValue;
			// Acts only on a true-to-false transition; setting false when the value was already
			// false leaves the flag as it was.
			if (!newState && oldState)
			{
				m_beenActive[indexThatChanged].Value = true;
			}
			if (newState)
			{
				// The index is stored only for a trace that was active before and only while no
				// marker is already dirty.
				if (m_beenActive[indexThatChanged].Value && !m_dirtyMarker.Value)
				{
					m_dirtyInactiveTrace.Value = indexThatChanged;
				}
				if (!m_traceDisplay[indexThatChanged].Value)
				{
					m_traceDisplay[indexThatChanged].Value = true;
				}

				Detector detector = (Detector)m_det[indexThatChanged].Value;
				if (Agilent.SA.GPSA.Rules.DetectorRule.IsEmi(detector))
				{
					IEnumParameter emcStd = _data.SafeGet<IEnumParameter>(Names.EmcStandard);
					emcStd.Value = EmcStandard.Cispr;
				}

				// Set on every switch of update to on, even when the trace's other settings did
				// not change.
				m_restart.Value = true;
			}
		}

		/// <summary>
		/// Empty, so this array node waits on no other dependency.
		/// </summary>
		private static System.Type[] m_sups = new System.Type[] { };
	}
}
