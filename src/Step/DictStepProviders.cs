/*
 * Supplies step and quantization rules for frequency and resolution-bandwidth parameters. The CF
 * step provider and the frequency quantizer read the step size, offset, span, preset and
 * attenuator state from the data dictionary on every call, so they always use current values. The
 * two RBW providers instead hold ascending value tables given at construction, and the
 * auto-coupling switch picks one table. Lower frequency limits are the frequency offset rather
 * than zero, so an offset shifts the legal range.
 */
using Keysight.Ccl.Api.UI;

using Agilent.SA.Custom;
using Agilent.SA.GPSA;
using Agilent.SA.GPSA.Deps;
using Agilent.SA.GPSA.Rules;
using Agilent.SA.GPSA.Rules.K2600;
using Agilent.SA.GPSA.Rules.K2600.T1;
using Agilent.SA.GPSA.Utility;
using Agilent.SA.InstInterfaces;
using Agilent.SA.Instrument;
using Agilent.SA.Instrument.Traits;
using Agilent.SA.MeasurementDomain;
using Agilent.SA.Messaging;
using Agilent.SA.SimpleController;
using Agilent.SA.SmiTools;
using Agilent.SA.Types;
using Agilent.SA.Types.Results;
using Agilent.SA.Utility;
using Agilent.SA.Utility.Marker;
using Keysight.SA.Data;
using Keysight.SA.Data.Base;

namespace Agilent.SA.Rlbc.Step
{
	/// <summary>
	/// Provides step sizes for center frequencies of 8560 family.
	/// </summary>
	public class Agilent8560SeriesCFStepProvider : INumericSequenceProvider
	{
		private Agilent.SA.InstInterfaces.IDataDictionary m_parms;
		/// <summary>
		/// Initialize 8560 CF step
		/// </summary>
		public Agilent8560SeriesCFStepProvider(Agilent.SA.InstInterfaces.IDataDictionary state)
		{
			m_parms = state;
		}

		/// <summary>
		/// Return 8560 CF step
		/// </summary>
		public double GetNextValue(double curVal, int stepCount)
		{
			Keysight.SA.Data.IFrequencyParameter freqParam = (Keysight.SA.Data.IFrequencyParameter)m_parms["Center Frequency Step"];
			Keysight.SA.Data.IFrequencyParameter freqOffset = (Keysight.SA.Data.IFrequencyParameter)m_parms["Frequency Offset"];

			// Moves by stepCount whole steps, with negative counts stepping down, then floors the
			// result at the offset. For example, a 1 MHz step, a count of -3, a current value of 2
			// MHz and an offset of 0 give -1 MHz, which is clamped to 0.
			double ret = (freqParam.Value * stepCount) + curVal;

			if (ret < (0.0 + freqOffset.Value))
			{
				ret = (0.0 + freqOffset.Value);
			}
			return (ret);
		}
	}

	/// <summary>
	/// Some common functionality for proper frequency operation
	/// </summary>
	public class FreqQuantizer : INumericQuantizationProvider
    {
#region Methods (WbRLBC)

		private Agilent.SA.InstInterfaces.IDataDictionary m_state;

		private Keysight.SA.Data.IBooleanParameter m_zeroSpan;
		private Keysight.SA.Data.IBooleanParameter m_electAtten;
		private Keysight.SA.Data.IBooleanParameter m_presetting;
		private IMessageService m_MessageService;

		private WhichFreq m_whichFreq;


		public FreqQuantizer(Agilent.SA.InstInterfaces.IDataDictionary state, WhichFreq freq)
		{
			m_state = state;
			m_whichFreq = freq;
		}
		/// <summary>
		/// Clip CF/Fstart/Fstop/FOffset.
		/// </summary>
		public double AdjustValue(double candidate)
		{
			m_MessageService = InstrumentServiceProvider.GetService<IMessageService>();

			m_zeroSpan = m_state["ZeroSpanBoolean"] as Keysight.SA.Data.IBooleanParameter;
			m_electAtten = m_state["Electrical Atten State"] as Keysight.SA.Data.IBooleanParameter;
			m_presetting = m_state["Presetting"] as Keysight.SA.Data.IBooleanParameter;

			Keysight.SA.Data.IFrequencyParameter freqOffset = m_state.SafeGet<IFrequencyParameter>("Frequency Offset");

			// The ceiling is 3.6 GHz in zero span and for any WhichFreq other than Start or Stop.
			// In a swept span, Start and Stop get a slightly lower ceiling shifted by the offset.
			double maxFreq = 3.6e9;
			if (m_zeroSpan.Value == false)
			{
				if (m_whichFreq == WhichFreq.Start)
				{
					maxFreq = 3.59999999e9 + freqOffset.Value;
				}
				else if (m_whichFreq == WhichFreq.Stop)
				{
					maxFreq = 3.599999995e9 + freqOffset.Value;
				}
			}
			// The ceiling applies only outside preset and only while electronic attenuation is on;
			// otherwise any upper value passes. For example, Start with a 10 MHz offset and a 4
			// GHz candidate returns 3.60999999 GHz and posts an advisory.
			if (m_presetting.Value == false)
			{
				if (candidate > maxFreq && m_electAtten.Value == true)
				{
					m_MessageService.PostAdvisoryMsg("Frequency limited for electronic attenuation");
					return (maxFreq);
				}
			}
			// This line is reached only when no ceiling was returned; values below the offset are
			// raised to it.
			if (candidate < (0.0 + freqOffset.Value))
			{
				candidate = (0.0 + freqOffset.Value);
			}
			return (candidate);
		}
#endregion
	}

	/// <summary>
	/// Provides step sizes for RBW of 85xx family.
	/// </summary>
	internal class Agilent8560SeriesRBWProvider : INumericSequenceProvider, INumericQuantizationProvider
	{
		#region Methods

		/// <summary>
		/// Both tables must be non-empty and sorted ascending, because the clamps and search below
		/// treat index 0 as the smallest entry and the last index as the largest.
		/// </summary>
		public Agilent8560SeriesRBWProvider(double[] manValues, double[] autoValues,
			Keysight.SA.Data.IBooleanParameter rbwAutoMode)
		{
			m_manValues = manValues;
			m_autoValues = autoValues;
			m_rbwAuto = rbwAutoMode;
		}

		public double AdjustValue(double currentValue)
		{
			double[] active = this.getActiveVals();
			if (currentValue <= active[0])
			{
				return (active[0]);
			}
			if (currentValue >= active[active.Length - 1])
			{
				return (active[active.Length - 1]);
			}

			// After the clamps, the value lies strictly between the first and last entries, so the
			// scan stops with i at least 1 and before the end.
			int i = 0;
			while (currentValue > active[i])
				i++;

			if (i == active.Length)
				return (active[active.Length - 1]);

			// Rounds to the nearer neighbour, with ties going down. With {1 kHz, 3 kHz, 10 kHz}, 6
			// kHz is below the 6.5 kHz midpoint and gives 3 kHz, while 7 kHz gives 10 kHz.
			if (currentValue > ((active[i - 1] + active[i]) / 2.0))
				return (active[i]);

			return (active[i - 1]);
		}

		public double GetNextValue(double currentValue, int stepCount)
		{
			double[] active = this.getActiveVals();
			int i = 0;
			// i stops at the first value not below the current one, or past the end when every
			// value is below it; for a current value that matches an entry exactly, a step of +1
			// moves to the next entry.
			while (i < active.Length && currentValue > active[i])
				i++;
			// Step counts that go out of range clamp to the first or last entry instead of
			// wrapping.
			i += stepCount;

			if (i < 0)
			{
				return (active[0]);
			}
			if (i > (active.Length - 1))
			{
				return (active[active.Length - 1]);
			}
			return (active[i]);
		}

		/// <summary>
		/// Get valid rbw values
		/// </summary>
		private double[] getActiveVals()
		{
			// The auto switch is read on every call, so changing auto mode changes the table used
			// by the next adjust or step.
			if (m_rbwAuto.Value == true)
				return (m_autoValues);
			else
				return (m_manValues);
		}

		#endregion

		#region Class Variables

		private double[] m_manValues;

		// reference to rbw auto param
		private Keysight.SA.Data.IBooleanParameter m_rbwAuto;

		// holds values for Res BW
		private double[] m_autoValues;

		#endregion
	}

	/// <summary>
	/// Provides round-down values for a 8560 RBW.
	/// </summary>
	public class Agilent8560SeriesRoundDownProvider : INumericQuantizationProvider
	{
		#region Methods

		public Agilent8560SeriesRoundDownProvider(params double[] allowableValues)
		{
			m_allowableValues = allowableValues;
		}

		public double AdjustValue(double currentValue)
		{
			if (currentValue <= m_allowableValues[0])
			{
				return (m_allowableValues[0]);
			}
			if (currentValue >= m_allowableValues[m_allowableValues.Length - 1])
			{
				return (m_allowableValues[m_allowableValues.Length - 1]);
			}

			// Values must be non-empty and ascending. Returns the largest allowed value not above
			// the input: with {1, 3, 10}, an input of 5 gives 3.
			for (int i = 1; i < m_allowableValues.Length; ++i)
			{
				if (currentValue < m_allowableValues[i])
				{
					return (m_allowableValues[i - 1]);
				}
			}

			return (m_allowableValues[m_allowableValues.Length - 1]);
		}

		#endregion

		#region Class Variables

		// holds legal values for Res BW
		private double[] m_allowableValues;

		#endregion
	}
}
