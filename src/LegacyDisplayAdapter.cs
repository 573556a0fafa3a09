/*
 * Links a legacy display coordinate model to the instrument's amplitude, frequency and sweep-time
 * parameters. The constructor fetches these parameters from the data dictionary and subscribes to
 * their change events. It then pushes an initial amplitude window to the engine's user-trace
 * handler. After that, the handlers keep the handler's trace limits, reference level, scale, span
 * and start frequency in step with the parameters. The public conversion methods map amplitudes,
 * frequencies and times to integer display units and back, using the instrument's Min, Max and
 * Overrange display units and a ten-division grid.
 */
using Agilent.SA.GPSA;
using Agilent.SA.InstInterfaces;
using Agilent.SA.Measurements;
using Agilent.SA.Types;
using Keysight.Ccl.Api;
using Keysight.Ccl.Api.UnitConversions;
using Keysight.SA.Data;
using System;

namespace Agilent.SA.Rlbc
{
    public class LegacyDisplayAdapter
    {
        GpsaEngine m_Engine;
        /// <summary>
        /// Shared lock from the caller. Wherever both locks are held in this class, this one is
        /// taken before the engine lock, so that order should be kept.
        /// </summary>
        object m_StateLock;
        /// <summary>
        /// Supplies the display-unit bounds (Min, Max, Overrange) that every conversion below
        /// scales against.
        /// </summary>
        public LegacyInstrument m_Instrument;
        LegacyActiveFunction m_ActiveFunction;

        /// <summary>
        /// These parameter references are read anew on each conversion, so results always follow
        /// the current settings rather than a cached copy.
        /// </summary>
        IAmplitudeParameter m_RefLevel;
        IRelativeAmplitudeParameter m_YScalePerDiv;
        ScaleTypeEnumParam m_YScaleType;
        IAmplitudeUnitParameter m_YScaleUnits;
        IImpedanceParameter m_impedance;

        IBooleanParameter m_traceNormilize;
        IIntParameter m_traceNormalizeRefPosition;
        IRelativeAmplitudeParameter m_traceNormalizeRefLevel;

        IFrequencyParameter m_span;
        IFrequencyParameter m_cf;
        IFrequencyParameter m_StartFreq;

        ITimeParameter sweepTime;
        IEnumParameter m_emulatedModelNumber;
        IDataDictionary m_data;

        public LegacyDisplayAdapter(LegacyInstrument instrument, IDataDictionary data, GpsaEngine engine, object stateLock)
        {
            m_Engine = engine;
            m_StateLock = stateLock;
            m_data = data;
            m_Instrument = instrument;

            // Memorize Parameters
            m_traceNormilize = data["NormalizeState"] as IBooleanParameter;
            // These lookups use `as`, so a missing or differently typed entry gives null, and the
            // event subscriptions below would then throw NullReferenceException.
            m_traceNormalizeRefPosition = data["NormalizeRefPosition"] as IIntParameter;
            m_traceNormalizeRefLevel = data["NormalizeRefLevel"] as IRelativeAmplitudeParameter;
            m_RefLevel = data["YRefValue"] as IAmplitudeParameter;
            m_YScalePerDiv = data["YScalePerDiv"] as IRelativeAmplitudeParameter;
            m_YScaleType = data["Y Scale Type"] as ScaleTypeEnumParam;
            m_YScaleUnits = data["Y Axis Unit"] as IAmplitudeUnitParameter;
            m_impedance = data["Impedance"] as IImpedanceParameter;
            m_ActiveFunction = data.SafeGet<LegacyActiveFunction>("LegacyActiveFunction");

            m_emulatedModelNumber = data["LegacyModel"] as IEnumParameter;
            m_span = data["Span"] as IFrequencyParameter;
            m_cf = data["Center Frequency UI"] as IFrequencyParameter;
            m_StartFreq = data["Start Frequency UI"] as IFrequencyParameter;
            sweepTime = data.SafeGet<ITimeParameter>("Sweep Time");

            // Set up event handlers
            m_RefLevel.ValueChanged += AmplitudeParameterChanged;
            // Every amplitude or normalization change runs the same recompute, which ignores
            // sender and args and re-reads all values.
            m_YScalePerDiv.ValueChanged += AmplitudeParameterChanged;
            m_YScaleType.ValueChanged += AmplitudeParameterChanged;
            m_YScaleUnits.ValueChanged += AmplitudeParameterChanged;
            m_traceNormilize.ValueChanged += AmplitudeParameterChanged;
            m_traceNormalizeRefPosition.ValueChanged += AmplitudeParameterChanged;
            m_traceNormalizeRefLevel.ValueChanged += AmplitudeParameterChanged;

            // A model change only re-applies clipping and the model. Start frequency and span
            // changes refresh the handler's frequency axis.
            m_emulatedModelNumber.ValueChanged += EmulatedModelNumberChanged;
            m_StartFreq.ValueChanged += FrequencyParameterChanged;
            m_span.ValueChanged += FrequencyParameterChanged;

            // Trace clearing is turned off on any handler. Clipping, threshold and the emulated
            // model are set only when the handler is an ILegacyUserTraces.
            lock (m_StateLock)
            {
                lock (m_Engine)
                {
                    m_Engine.UserTraceHandler.TraceClearing = false;
                    
                    if (m_Engine.UserTraceHandler is ILegacyUserTraces)
                    {   
                        ILegacyUserTraces userTraces = m_Engine.UserTraceHandler as ILegacyUserTraces;
                        int userSelection = Int32.Parse(data.SafeGet<IEnumParameter>("LegacyEmuMode").Value.ToString().Substring(2, 4));

                        userTraces.EnableTraceClipping = true;
                        userTraces.EnableTraceThreshold = false;
                        // The enum parameter's value is cast straight to LegacyEmulationMode, so
                        // the two enums' numeric values must line up.
                        userTraces.EmulatedModel = (LegacyEmulationMode)m_emulatedModelNumber.Value;
                    }
                }
                // Seeds the trace limits and scale before any change event fires. It runs under
                // the state lock and takes the engine lock itself, which is fine because C# `lock`
                // is re-entrant on the same thread.
                AmplitudeParameterChanged(null, null);
            }
        }

        /// <summary>
        /// Write-only. It forwards the parameter to the active function object.
        /// </summary>
        public IParameter ActiveFunction
        {
            set
            {
                m_ActiveFunction.Function = value;
            }
        }

        /// <summary>
        /// Reads span and start frequency outside the lock, then writes them under the engine lock.
        /// It does nothing if the handler is not an ILegacyUserTraces.
        /// </summary>
        private void FrequencyParameterChanged(Object sender, EventArgs e)
        {
            double span = m_span.Value;
            double startFreq = m_StartFreq.Value;
            lock (m_Engine)
            {
                ILegacyUserTraces userTraces = null;
                if (m_Engine.UserTraceHandler is ILegacyUserTraces)
                {
                    userTraces = m_Engine.UserTraceHandler as ILegacyUserTraces;
                    userTraces.Span = span;
                    userTraces.StartFrequency = startFreq;
                }
            }
        }

        /// <summary>
        /// Sets the handler's clip window to the visible grid plus overrange. For example, with
        /// display units 0 to 1000, overrange 1100, ref -10 dBm and 10 dB/div, the limits become 0
        /// and -110.
        /// </summary>
        private void AmplitudeParameterChanged(Object sender, EventArgs e)
        {
            double maxTraceValue = MaxTraceValue;
            double minTraceValue = MinTraceValue;
            double normRefLevel = m_traceNormalizeRefLevel.Value;
            double normPositionDivisions = m_traceNormalizeRefPosition.Value;
            double yScalePerDiv = m_YScalePerDiv.Value;
            ScaleType scaleType = m_YScaleType.Value;

            double refLevel = m_RefLevel.Value;

            if (m_traceNormilize.Value)
            {
                // Normalization shifts both limits by the normalize ref level plus the divisions
                // below the top. With ref 0, position 5 and 10 dB/div, the offset is 50, so the
                // limits become 50 and -60.
                double normOffset = normRefLevel + (10.0 - normPositionDivisions) * yScalePerDiv;
                maxTraceValue += normOffset;
                minTraceValue += normOffset;
            }

            lock (m_Engine)
            {
                // Min and Max go to any handler. The log/lin mode, ref level and scale go only to
                // the legacy handler.
                m_Engine.UserTraceHandler.MaxTraceValue = maxTraceValue;
                m_Engine.UserTraceHandler.MinTraceValue = minTraceValue;
                ILegacyUserTraces userTraces = null;
                if (m_Engine.UserTraceHandler is ILegacyUserTraces)
                {
                    userTraces = m_Engine.UserTraceHandler as ILegacyUserTraces;
                    userTraces.LogLinMode = scaleType;
                    userTraces.RefLevel = refLevel;
                    userTraces.ScalePerDiv = yScalePerDiv;
                }
            }
        }

        private void EmulatedModelNumberChanged(Object sender, EventArgs e)
        {
            lock (m_StateLock)
            {
                lock (m_Engine)
                {
                    // The cast runs before the type check, so userTraces is null for a non-legacy
                    // handler. It is used only inside the check.
                    ILegacyUserTraces userTraces = m_Engine.UserTraceHandler as ILegacyUserTraces;
                    int userSelection = Int32.Parse(m_data.SafeGet<IEnumParameter>("LegacyEmuMode").Value.ToString().Substring(2, 4));

                    if (m_Engine.UserTraceHandler is ILegacyUserTraces)
                    {
                        userTraces.EnableTraceClipping = true;
                        ((ILegacyUserTraces)m_Engine.UserTraceHandler).EmulatedModel = (LegacyEmulationMode)m_emulatedModelNumber.Value;
                    }
                }
            }
        }

        /// <summary>
        /// Converts to dBm first, then maps onto the grid. Log example with units 0 to 1000 (100
        /// per division), ref -10 dBm and 10 dB/div: -30 dBm gives floor(100 * -2) + 1000 = 800.
        /// Linear maps the voltage ratio to the ref level onto 0..Max, so half the ref voltage
        /// gives 500.
        /// </summary>
        public int YValToDisplayUnits(double yVal)
        {
            int units;
            double unitsPerDivision = (m_Instrument.MaxDisplayUnit - m_Instrument.MinDisplayUnit) / 10;
            ScaleType scaleType = m_YScaleType.Value;
            switch (scaleType)
            {
                case ScaleType.Log:        
                    double logFullScale = m_YScalePerDiv.Value;
                    double logRefLevel = m_RefLevel.Value;
                    double yVal_dBm = ConvertOthersTodBm(yVal);

                    units = (int)Math.Floor(unitsPerDivision * ((yVal_dBm - logRefLevel) / logFullScale)) + m_Instrument.MaxDisplayUnit;
                    break;
  
                case ScaleType.Linear:
                default:
                    double RefLevel_Vrms = ConvertAmplitudeAndPower.DbmToVrms(m_RefLevel.Value, m_impedance.Value);
                    double val_Vrms = ConvertAmplitudeAndPower.DbmToVrms(ConvertOthersTodBm(yVal), m_impedance.Value);
                    units = (int)Math.Floor(val_Vrms / RefLevel_Vrms * m_Instrument.MaxDisplayUnit);
                    
                    break;
            }

            // Clamping to Overrange rather than Max lets values above the top graticule still land
            // in the overrange band.
            if (units > m_Instrument.OverrangeDisplayUnit)
	        {
                units = m_Instrument.OverrangeDisplayUnit;
	        }
            if (units < m_Instrument.MinDisplayUnit)
	        {
		        units = m_Instrument.MinDisplayUnit;
	        }        

            return units;
        }

        /// <summary>
        /// Inverse of YValToDisplayUnits, clamping its input to [Min, Overrange] first. Log example
        /// with the same settings: 800 gives (800 - 1000) / 100 * 10 + -10 = -30 dBm, converted to
        /// the selected Y unit.
        /// </summary>
        public double YDisplayUnitsToVal(int yDisplayUnits)
        {
            if (yDisplayUnits > m_Instrument.OverrangeDisplayUnit)
            {
                yDisplayUnits = m_Instrument.OverrangeDisplayUnit;
            }
            if (yDisplayUnits < m_Instrument.MinDisplayUnit)
            {
                yDisplayUnits = m_Instrument.MinDisplayUnit;
            }

            double val;

            double unitsPerDivision = (m_Instrument.MaxDisplayUnit - m_Instrument.MinDisplayUnit) / 10.0;
            ScaleType scaleType = m_YScaleType.Value;
            switch (scaleType)
            {
                case ScaleType.Log:
                    double logFullScale = m_YScalePerDiv.Value;
                    double logRefLevel = m_RefLevel.Value;

                    val = (yDisplayUnits - m_Instrument.MaxDisplayUnit) / unitsPerDivision * logFullScale + logRefLevel; // Value in dBm
                    return ConvertdBmToOthers(val);

                case ScaleType.Linear:
                default:
                    // A linear position at or below zero has no finite dBm, so a fixed -120 dBm
                    // floor is returned instead.
                    if (yDisplayUnits > 0)
                    {
                        double refLevelVolts = ConvertAmplitudeAndPower.DbmToVrms(m_RefLevel.Value, m_impedance.Value);
                        val = ConvertAmplitudeAndPower.VrmsToDbm(yDisplayUnits / (double)(m_Instrument.MaxDisplayUnit) * refLevelVolts, m_impedance.Value); // Vaule in dBm
                        return ConvertdBmToOthers(val);
                    } return ConvertdBmToOthers(-120);
            }
        }

        /// <summary>
        /// Converts only to dBmV, dBuV, Vrms and W. Any other unit, dBm included, passes through
        /// unchanged, a smaller set than dBmToYUnits. If a conversion throws, a Bad parameter
        /// message is posted and 0 is returned.
        /// </summary>
        private double ConvertdBmToOthers(double val)
        {
             try
             {
                 switch (m_YScaleUnits.Value)
                 {
                     case AntennaAmplitudeUnit.dBmV:
                         val = ConvertAmplitudeAndPower.DbmToDbmv(val, m_impedance.Value);
                         break;
                     case AntennaAmplitudeUnit.dBuV:
                         val = ConvertAmplitudeAndPower.DbmToDbuv(val, m_impedance.Value);
                         break;
                     case AntennaAmplitudeUnit.Vrms:
                         val = ConvertAmplitudeAndPower.DbmToVrms(val, m_impedance.Value);
                         break;
                     case AntennaAmplitudeUnit.W:
                         val = ConvertAmplitudeAndPower.DbmToWatt(val);
                         break;
                     default:
                         break;
                 }
                 return val;
             }
             catch (Exception)
             {
                 IMessageService msgSvc = InstrumentServiceProvider.GetService<IMessageService>();
                 msgSvc.PostErrorMsg(ScpiStatusNumber.Bad_parameter_, "Invalid parameter : " + val.ToString());
                 return 0.0;
             }
         }

        /// <summary>
        /// Mirror of ConvertdBmToOthers over the same four units, with the same error message and 0
        /// result on an exception.
        /// </summary>
        private double ConvertOthersTodBm(double val)
        {
            try
           {
                switch (m_YScaleUnits.Value)
                {
                    case AntennaAmplitudeUnit.dBmV:
                        val = ConvertAmplitudeAndPower.DbmvToDbm(val, m_impedance.Value);
                        break;
                    case AntennaAmplitudeUnit.dBuV:
                        val = ConvertAmplitudeAndPower.DbuvToDbm(val, m_impedance.Value);
                        break;
                    case AntennaAmplitudeUnit.Vrms:
                        val = ConvertAmplitudeAndPower.VrmsToDbm(val, m_impedance.Value);
                        break;
                    case AntennaAmplitudeUnit.W:
                        val = ConvertAmplitudeAndPower.WattToDbm(val);
                        break;
                    default:
                        break;
                }
                return val;
            }
            catch (Exception)
            {
                IMessageService msgSvc = InstrumentServiceProvider.GetService<IMessageService>();
                msgSvc.PostErrorMsg(ScpiStatusNumber.Bad_parameter_, "Invalid parameter : " + val.ToString());
                return 0.0;
            }
        }

        /// <summary>
        /// Absolute example with start 1 GHz, span 100 MHz and 1000 display points: 1.05 GHz gives
        /// floor(500) + 1 = 501. A delta skips the start offset and the +1, so 50 MHz gives 500.
        /// Results are not clamped, so values outside the span fall off-screen.
        /// </summary>
        public int XValToDisplayUnits(double xVal, bool isDelta)
        {
            int xPoint;
            int minDisplayUnit = 0;
            double segmentStartVal = 0.0;
            if (!isDelta)
            {
                segmentStartVal = m_StartFreq.Value;

                minDisplayUnit = m_Instrument.MinDisplayUnit;
            }

            double totalDisplayPoints = m_Instrument.MaxDisplayUnit - m_Instrument.MinDisplayUnit;

            xPoint = (int)Math.Floor(totalDisplayPoints * ((xVal - segmentStartVal) / m_span.Value));
            if (!isDelta) {
                // The +1 matches the `points - 1` in XValFromDisplayUnits, so the two round-trip.
                xPoint++;
            }

            return xPoint;
        }

        /// <summary>
        /// Same mapping as XValToDisplayUnits, with time zero at the left edge and the sweep time
        /// as full width. With a 10 ms sweep and 1000 points, 5 ms gives 501.
        /// </summary>
        public int XTimeValToDisplayUnits(double xVal, bool isDelta)
        {
            int xPoint;

            double totalDisplayPoints = m_Instrument.MaxDisplayUnit - m_Instrument.MinDisplayUnit;
            xPoint = (int)Math.Floor(totalDisplayPoints * ((xVal - 0) / sweepTime.Value));

            if (!isDelta) 
            {
                xPoint++;
            }
            
            return xPoint;
        }

        /// <summary>
        /// Absolute positions are clamped to [Min, Max] and shifted down by one before scaling.
        /// With the setup above, 501 gives 500 * 100 MHz / 1000 + 1 GHz = 1.05 GHz. Deltas are
        /// clamped to plus or minus Max and have no start offset.
        /// </summary>
        public double XValFromDisplayUnits(int points, bool isDelta)
        {
            double val;
            int dispPoints, minTrans;

            if (!isDelta)
            {
                dispPoints = m_Instrument.MaxDisplayUnit - m_Instrument.MinDisplayUnit;

                if (points > m_Instrument.MaxDisplayUnit)
                {
                    points = m_Instrument.MaxDisplayUnit;
                }
                if (points < m_Instrument.MinDisplayUnit)
                {
                    points = m_Instrument.MinDisplayUnit ;
                }

                minTrans = 0;

                minTrans = points - 1;
                val = minTrans * m_span.Value / dispPoints;
                val += m_StartFreq.Value;

                return val;
            }
            else
            {
                dispPoints = m_Instrument.MaxDisplayUnit - m_Instrument.MinDisplayUnit;
                if (points > m_Instrument.MaxDisplayUnit)
                {
                    points = m_Instrument.MaxDisplayUnit;
                }
                if (points < 0 - m_Instrument.MaxDisplayUnit)
                {
                    points = 0 - m_Instrument.MaxDisplayUnit;
                }
                val = points * m_span.Value / dispPoints;
                return val;
            }
        }
        /// <summary>
        /// Time counterpart of XValFromDisplayUnits. Absolute results start at zero rather than a
        /// start frequency, so 501 on a 10 ms sweep gives 5 ms.
        /// </summary>
        public double XTimeValFromDisplayUnits(int points, bool isDelta)
        {
            double val;
            int dispPoints, minTrans;

            if (!isDelta)
            {
                dispPoints = m_Instrument.MaxDisplayUnit - m_Instrument.MinDisplayUnit;

                if (points > m_Instrument.MaxDisplayUnit)
                {
                    points = m_Instrument.MaxDisplayUnit;
                }
                if (points < m_Instrument.MinDisplayUnit)
                {
                    points = m_Instrument.MinDisplayUnit;
                }

                minTrans = 0;

                minTrans = points - 1;
                val = minTrans * sweepTime.Value / dispPoints;
                return val;
            }
            else
            {
                dispPoints = m_Instrument.MaxDisplayUnit - m_Instrument.MinDisplayUnit;
                if (points > m_Instrument.MaxDisplayUnit)
                {
                    points = m_Instrument.MaxDisplayUnit;
                }
                if (points < 0 - m_Instrument.MaxDisplayUnit)
                {
                    points = 0 - m_Instrument.MaxDisplayUnit;
                }
                val = points * sweepTime.Value / dispPoints;
                return val;
            }
        }

        /// <summary>
        /// Mismatched lengths return silently and leave yUnits untouched. Each element goes through
        /// YValToDisplayUnits, including its clamping.
        /// </summary>
        public void YValArrayToDisplayUnits(double[] yVals, int[] yUnits)
        {
            if (yVals.Length != yUnits.Length)
            {
                return;
            }

            for (int i = 0; i < yVals.Length; i++)
            {
                yUnits[i] = YValToDisplayUnits(yVals[i]);
            }
        }

        /// <summary>
        /// Covers more units than ConvertdBmToOthers and has no exception handling. Any unit not
        /// listed returns the dBm value unchanged.
        /// </summary>
        public double dBmToYUnits(double dBmValue)
        {
            AntennaAmplitudeUnit AmpUnits = m_YScaleUnits.Value;
            double imp = m_impedance.Value;

            switch (AmpUnits)
            {
                case AntennaAmplitudeUnit.dBm:
                    return dBmValue;
                case AntennaAmplitudeUnit.dBmV:
                    return ConvertAmplitudeAndPower.DbmToDbmv(dBmValue, imp);
                case AntennaAmplitudeUnit.dBmA:
                    return ConvertAmplitudeAndPower.DbmToDbma(dBmValue, imp);
                case AntennaAmplitudeUnit.W:
                    return ConvertAmplitudeAndPower.DbmToWatt(dBmValue);
                case AntennaAmplitudeUnit.dBpW:
                    return ConvertAmplitudeAndPower.DbmToDbpw(dBmValue);
                case AntennaAmplitudeUnit.Vrms:
                    return ConvertAmplitudeAndPower.DbmToVrms(dBmValue, imp);
                case AntennaAmplitudeUnit.A:
                    return ConvertAmplitudeAndPower.DbmToAmpere(dBmValue, imp);
                case AntennaAmplitudeUnit.dBuV:
                    return ConvertAmplitudeAndPower.DbmToDbuv(dBmValue, imp);
                case AntennaAmplitudeUnit.dBuA:
                    return ConvertAmplitudeAndPower.DbmToDbua(dBmValue, imp);
                default:
                    return dBmValue;
            }
        }

        /// <summary>
        /// Top of the grid plus the overrange band. The per-point step spreads ten divisions over
        /// Max - Min points, so 100 overrange units at 0.1 dB per point add 10 dB.
        /// </summary>
        public double MaxTraceValue
        {
            get
            {
                double unitsOverMax = m_Instrument.OverrangeDisplayUnit - m_Instrument.MaxDisplayUnit;
                double yValPerDisplayPoint = m_YScalePerDiv.Value * 10.0 / (m_Instrument.MaxDisplayUnit - m_Instrument.MinDisplayUnit);
                return m_RefLevel.Value + (unitsOverMax * yValPerDisplayPoint);
            }
        }

        /// <summary>
        /// Ten divisions below the ref level. For example, a ref of -10 at 10 per division gives
        /// -110.
        /// </summary>
        public double MinTraceValue
        {
            get
            {
                return m_RefLevel.Value - m_YScalePerDiv.Value * 10.0;
            }
        }

        public double Span
        {
            get
            {
                return m_span.Value;
            }
            set
            {
                m_span.Value = value;
            }
        }

        /// <summary>
        /// Reads and writes the center frequency parameter directly. No copy is held here.
        /// </summary>
        public double CF
        {
            get
            {
                return m_cf.Value;
            }
            set
            {
                m_cf.Value = value;
            }
        }
    }
}
