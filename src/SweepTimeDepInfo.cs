/*
 * Extends the general sweep time rule with minimum sweep times for legacy emulation. After the
 * base rule computes the sweep time in both Adjust and FirstChange, RestrictSweepTime raises it to
 * a floor chosen by the emulated model family and by whether span is zero. Nothing is restricted
 * when the limit switch is Off. The superiors include the language and limit dependencies, so a
 * change to either reruns this rule.
 */
using System;


using Agilent.SA.GPSA;
using Agilent.SA.GPSA.Rules;
using Agilent.SA.GPSA.Rules.K2600;
using Agilent.SA.InstInterfaces;
using Agilent.SA.SmiTools;
using Agilent.SA.Types;
using Agilent.SA.Utility;
using Keysight.SA.Data;

namespace Agilent.SA.Rlbc
{
	public class SweepTimeDepInfo : Agilent.SA.GPSA.Deps.SweepTimeDepInfo
	{
		protected static Type[] m_superiors = new Type[] {
			typeof (StartDepInfo),	
			typeof (StopDepInfo),	
			typeof (Agilent.SA.GPSA.Deps.SpanDepInfo),	
			typeof (Agilent.SA.GPSA.Deps.ZeroSpanDepInfo),	
			typeof (Agilent.SA.GPSA.Deps.RbwDepInfo),	
			typeof (Agilent.SA.GPSA.Deps.RbwShapeDepInfo),	
			typeof (Agilent.SA.GPSA.Deps.VbwDepInfo),	
			typeof (Agilent.SA.GPSA.Deps.SweepPointsDepInfo),	
			typeof (DetectorDepInfo),	
			typeof (TraceMathTypeDepInfo),	
			typeof (TraceUpdateDepInfo),
			typeof (Agilent.SA.GPSA.Deps.SweepTypeHWDepInfo),	
			typeof (Agilent.SA.GPSA.Deps.SweepTimeAutoDepInfo),	
			typeof (Agilent.SA.GPSA.Deps.SweepTimeAutoRuleDepInfo),	
			typeof (Agilent.SA.GPSA.Deps.SweepTimeFftDepInfo),
			typeof (Agilent.SA.GPSA.Deps.PresetEventDepInfo),	
			typeof (Agilent.SA.GPSA.Deps.GateMethodDepInfo),	
			typeof (Agilent.SA.GPSA.Deps.GateStateDepInfo),	
			typeof (Agilent.SA.Measurements.GateDelayDepInfo),	
			typeof (Agilent.SA.Measurements.GateMinFastDepInfo),	
			typeof (Agilent.SA.Measurements.GateControlDepInfo)
			,typeof(LegacyLanguageDepInfo),
			typeof(LegacySwpTimeLimitDepInfo)
		};

		/// <summary>
		/// RestrictSweepTime casts this value to LegacySwpTimeLimit, and only the Off value skips
		/// the floors.
		/// </summary>
		private IEnumParameter m_swpTimeLimit;
		private Keysight.SA.Data.IEnumParameter m_language;
		private IFrequencyParameter m_span;
		private ITimeParameter m_sweepTime;

		public SweepTimeDepInfo(IDataDictionary info) :
			base(info, m_superiors)
		{
			m_swpTimeLimit = info["RlbcLimitSwpTime"] as IEnumParameter;
			m_language = info["LegacyEmuMode"] as Keysight.SA.Data.IEnumParameter;
			m_span = info["Span"] as IFrequencyParameter;
			m_sweepTime = info["Sweep Time"] as ITimeParameter;
		}

		public override void Adjust()
		{
			// The base rule runs first so the floor is applied to its result rather than being
			// overwritten by it.
			base.Adjust();
			RestrictSweepTime();
		}

		public override void FirstChange()
		{
			base.FirstChange();
			RestrictSweepTime();
		}

		/// <summary>
		/// Only raises the sweep time and never lowers it.
		/// </summary>
		private void RestrictSweepTime()
		{
			if ((LegacySwpTimeLimit)m_swpTimeLimit.Value == LegacySwpTimeLimit.Off)
				return;

			LegacyEmulationMode lan = (LegacyEmulationMode)m_language.Value;
			// The six listed E44xx modes get the larger floors, and every other mode falls to the
			// else branch. For example, E4402 at a 1 MHz span with a 10 ms sweep becomes 50 ms,
			// while any other mode would get 20 ms.
			if (((lan == LegacyEmulationMode.E4411) || (lan == LegacyEmulationMode.E4401) || (lan == LegacyEmulationMode.E4402)||(lan == LegacyEmulationMode.E4404) || (lan == LegacyEmulationMode.E4405) || (lan == LegacyEmulationMode.E4407)))
			{
				//zero span
				if (m_span.Value == 0)
				{
					//50us
					if (m_sweepTime.Value < 0.000050)
						m_sweepTime.Value = 0.0000500;
				}
				else
				{//50ms
					if (m_sweepTime.Value < 0.050)
						m_sweepTime.Value = 0.050;
				}
			}
			else
			{
				//zero span
				if (m_span.Value == 0)
				{
					//1us
					if (m_sweepTime.Value < 0.000001)
						m_sweepTime.Value = 0.000001;
				}
				else
				{//20ms
					if (m_sweepTime.Value < 0.020)
						m_sweepTime.Value = 0.020;
				}
			}
		}
	}
}
