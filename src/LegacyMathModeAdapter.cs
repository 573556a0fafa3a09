/*
 * Connects the legacy trace-math parameters to the engine's user-trace handler. The constructor
 * fetches parameters by key, subscribes change handlers, then runs each handler once so the trace
 * handler starts in step with the current values. A math-mode change routes to one of the enable
 * methods or to DisableMathMode. The public methods run one-shot trace operations such as copies,
 * swaps and queries. Each operation acts only when the engine's UserTraceHandler implements
 * ILegacyUserTraces, and ExecuteXch acts only on the concrete LegacyUserTraceHandler. Where both
 * locks are taken, m_StateLock is always the outer lock and the engine the inner one. Most
 * operations then signal the engine through DataChanged.
 */
using System;
using Agilent.SA.GPSA;
using Agilent.SA.InstInterfaces;
using Keysight.SA.Data;

namespace Agilent.SA.Rlbc
{
    public class LegacyMathModeAdapter
    {
        /// <summary>
        /// Indexes into the per-trace parameter arrays for traces A, B and C.
        /// </summary>
        private const int PARAM_TRACE_A = 0;
        private const int PARAM_TRACE_B = 1;
        private const int PARAM_TRACE_C = 2;

        private GpsaEngine m_Engine;
        /// <summary>
        /// Lock object shared with other adapters built with the same object. It is always taken
        /// before the engine lock, which keeps one lock order and avoids lock-order deadlock.
        /// </summary>
        private object m_StateLock;
        private LegacyInstrument m_Instrument;
        private IDoubleParameter m_LegacyTraceThreshold;
        private IBooleanParameter m_LegacyTraceThesholdOn;
        private IEnumParameter m_LegacyEmuMode;
        private IEnumParameterArray m_mathModes;
        private IBooleanParameterArray m_traceUpdates;
        private IBooleanParameterArray m_traceDisplays;
        private IEnumParameterArray m_traceOp1s;
        private IEnumParameterArray m_traceOp2s;
        private IBooleanParameter m_traceNormilize;
        private IBooleanParameter m_displayLineState;
        private IAmplitudeParameter m_displayLineValue;
        private IRelativeAmplitudeParameter m_RefLevelOffset;
        private IAmplitudeParameter m_RefLevel;
        private IRelativeAmplitudeParameter m_YScalePerDiv;
        private IEnumParameter m_LegacyMathMode;
        private IIntParameter m_averageCount;

        /// <summary>
        /// Every parameter comes from an as-cast on a dictionary key. A missing key or wrong type
        /// leaves a null field, which throws on the event subscriptions below or on first use.
        /// </summary>
        public LegacyMathModeAdapter(GpsaEngine engine, object stateLock, IDataDictionary parms, LegacyInstrument instrument)
        {
            m_Engine = engine;
            m_StateLock = stateLock;
            m_Instrument = instrument;
            m_LegacyTraceThreshold = parms["m_thValue"] as IDoubleParameter;
            m_LegacyTraceThesholdOn = parms["m_thresholdOn"] as IBooleanParameter;
            m_LegacyMathMode = parms["m_traceMathMode"] as IEnumParameter;
            m_LegacyEmuMode = parms["LegacyEmuMode"] as IEnumParameter;
            m_RefLevel = parms["YRefValue"] as IAmplitudeParameter; 
            m_RefLevelOffset = parms["ReferenceLevelOffset"] as IRelativeAmplitudeParameter;
            m_averageCount = parms["Average Counter"] as IIntParameter;
            m_YScalePerDiv = parms["YScalePerDiv"] as IRelativeAmplitudeParameter;
            m_mathModes = parms["TraceMathType"] as IEnumParameterArray;
            m_traceUpdates = parms["Trace Update"] as IBooleanParameterArray;
            m_traceDisplays = parms["Trace Display"] as IBooleanParameterArray;
            m_traceOp1s = parms["TraceMathOp1"] as IEnumParameterArray;
            m_traceOp2s= parms["TraceMathOp2"] as IEnumParameterArray;
            m_traceNormilize = parms["NormalizeState"] as IBooleanParameter ;
            m_displayLineState = parms["DisplayLineState"] as IBooleanParameter;
            m_displayLineValue = parms["DisplayLineValue"] as IAmplitudeParameter; 

            // initialize
            m_LegacyTraceThreshold.ValueChanged += new EventHandler(ThresholdChanged);
            m_LegacyTraceThesholdOn.ValueChanged += new EventHandler(ThresholdChanged);
            m_LegacyEmuMode.ValueChanged += new EventHandler(LanguageChanged);
            m_displayLineValue.ValueChanged += new EventHandler(DisplayLineValueChanged);
            m_RefLevelOffset.ValueChanged += new EventHandler(RefLevelOffsetValueChanged);
            m_LegacyMathMode.ValueChanged += new EventHandler(MathTypeChanged);
            // The math mode is re-applied on DataTouched as well as on ValueChanged, so touching
            // the parameter without changing its value also re-runs MathTypeChanged.
            m_LegacyMathMode.DataTouched += new EventHandler(MathTypeChanged);
            // The initial calls pass EventArgs.Empty, which none of the handlers reads. They have
            // side effects at construction: if the math mode is LINear or DL, this clears trace
            // B's update flag and sets the average count to 0.
            ThresholdChanged(this, EventArgs.Empty);
            LanguageChanged(this, EventArgs.Empty);
            DisplayLineValueChanged(this, EventArgs.Empty);
            RefLevelOffsetValueChanged(this, EventArgs.Empty);
            MathTypeChanged(this, EventArgs.Empty);
        }

        private void LanguageChanged(object sender, EventArgs e)
        {
        }

        private void MathTypeChanged(object sender, EventArgs e)
        {
            // NORMal and any value not listed below both fall back to DisableMathMode.
            switch ((LegacyTraceMathMode)m_LegacyMathMode.Value)
            {
                case LegacyTraceMathMode.NORMal: DisableMathMode(); break;
                case LegacyTraceMathMode.LINear: EnableAminusB(); break;
                case LegacyTraceMathMode.DL: EnableAminusBplusDL(); break;
                case LegacyTraceMathMode.NORMalize: EnableNormalize(); break;
                default: DisableMathMode(); break;
            }
        }

        /// <summary>
        /// Shared by the threshold value and the on flag, so either change pushes both to the trace
        /// handler together.
        /// </summary>
        private void ThresholdChanged(object sender, EventArgs e)
        {
            lock(m_StateLock)
            {
                lock(m_Engine)
                {
                    ILegacyUserTraces traceHandler = null;
                    if (m_Engine.UserTraceHandler is ILegacyUserTraces)
                    {
                        traceHandler = m_Engine.UserTraceHandler as ILegacyUserTraces;
                        traceHandler.YThreshold = m_LegacyTraceThreshold.Value;
                        traceHandler.EnableTraceThreshold = m_LegacyTraceThesholdOn.Value;
                    }
                }
                
            }
            // DataChanged runs after both locks are released, and it runs even when the handler is
            // not ILegacyUserTraces.
            UpdateEngineData(GpsaEngine.Data.UserTraces);
        }

        /// <summary>
        /// Only the level is pushed to the trace handler, under the engine lock alone.
        /// m_displayLineState is read but not forwarded here.
        /// </summary>
        private void DisplayLineValueChanged(object sender, EventArgs e)
        {
            double value = m_displayLineValue.Value;
            bool state = m_displayLineState.Value;
            lock (m_Engine)
            {
                ILegacyUserTraces traceHandler = null;
                if (m_Engine.UserTraceHandler is ILegacyUserTraces)
                {
                    traceHandler = m_Engine.UserTraceHandler as ILegacyUserTraces;
                    traceHandler.DisplayLineLevel = value;
                }
            }
            UpdateEngineData(GpsaEngine.Data.UserTraces);
        }

        private void RefLevelOffsetValueChanged(object sender, EventArgs e)
        {
            // Moves the threshold by the offset delta, since -(prev - new) equals new - prev. For
            // example, offset 0 → 5 with threshold -50 gives -45.
            m_LegacyTraceThreshold.Value -= m_RefLevelOffset.PreviousValue - m_RefLevelOffset.Value;
        }

        /// <summary>
        /// Stops updates on A and B so both stay fixed, resets the math mode, then has the handler
        /// add them.
        /// </summary>
        public void ExecuteAPlusB()
        {
            #region update params
            m_traceUpdates[PARAM_TRACE_A].Value = false;
            m_traceUpdates[PARAM_TRACE_B].Value = false;
            #endregion
            DisableMathMode();
            lock  (m_StateLock)
            {
                lock (m_Engine)
                {
                    ILegacyUserTraces traceHandler = null;
                    if (m_Engine.UserTraceHandler is ILegacyUserTraces)
                    {
                        traceHandler = m_Engine.UserTraceHandler as ILegacyUserTraces;
                        traceHandler.ExecuteAplusB();
                    }
                }
            }
            UpdateEngineData(GpsaEngine.Data.UserTraces);
        }

        // B - DL => C
        public void ExecuteBMinusDisplayLine()
        {
            #region update params
            m_traceUpdates[PARAM_TRACE_B].Value = false;
            // Turns the display line on before the subtraction that uses it.
            m_displayLineState.Value = true;
            #endregion
            DisableMathMode();
            lock (m_StateLock)
            {
                lock (m_Engine)
                {
                    ILegacyUserTraces traceHandler = null;
                    if (m_Engine.UserTraceHandler is ILegacyUserTraces)
                    {
                        traceHandler = m_Engine.UserTraceHandler as ILegacyUserTraces;
                        // Pushes the current display line, scale and reference level just before
                        // ExecuteBminusDL, so the computation uses the parameter values at this
                        // moment.
                        traceHandler.DisplayLineLevel = m_displayLineValue.Value;
                        traceHandler.ScalePerDiv = m_YScalePerDiv.Value;
                        traceHandler.RefLevel = m_RefLevel.Value;
                        traceHandler.ExecuteBminusDL();
                    }
                }
            }
            UpdateEngineData(GpsaEngine.Data.UserTraces);
        }

        /// <summary>
        /// Stops updates on B and zeroes the average count, then resets to NORMal before selecting
        /// LINear. This takes the engine lock only.
        /// </summary>
        private void EnableAminusB()
        {
            #region update params
            m_traceUpdates[PARAM_TRACE_B].Value = false;
            m_averageCount.Value = 0;
            #endregion
            DisableMathMode();
            lock (m_Engine)
            {
                ILegacyUserTraces traceHandler = null;
                if (m_Engine.UserTraceHandler is ILegacyUserTraces)
                {
                    traceHandler = m_Engine.UserTraceHandler as ILegacyUserTraces;
                    traceHandler.LegacyMathMode = LegacyTraceMathMode.LINear;
                }
            }
            UpdateEngineData(GpsaEngine.Data.UserTraces);
        }

        /// <summary>
        /// Same sequence as EnableAminusB, but it selects the DL mode.
        /// </summary>
        private void EnableAminusBplusDL()
        {
            #region update params
            m_traceUpdates[PARAM_TRACE_B].Value = false;
            m_averageCount.Value = 0;
            #endregion
            DisableMathMode();
            lock (m_Engine)
            {
                ILegacyUserTraces traceHandler = null;
                if (m_Engine.UserTraceHandler is ILegacyUserTraces)
                {
                    traceHandler = m_Engine.UserTraceHandler as ILegacyUserTraces;
                    traceHandler.LegacyMathMode = LegacyTraceMathMode.DL;
                }
            }
            UpdateEngineData(GpsaEngine.Data.UserTraces);
        }

        /// <summary>
        /// Here the reset to NORMal comes before the parameter writes. Trace B is stopped and
        /// hidden, A is copied into C, and NormalizeState is set only when the handler is
        /// ILegacyUserTraces. It makes no UpdateEngineData call of its own.
        /// </summary>
        private void EnableNormalize()
        {
            DisableMathMode();
            #region update params
            m_traceUpdates[PARAM_TRACE_B].Value = false;
            m_traceDisplays[PARAM_TRACE_B].Value = false;
            #endregion
            lock (m_StateLock)
            {
                lock (m_Engine)
                {
                    ILegacyUserTraces traceHandler = null;
                    if (m_Engine.UserTraceHandler is ILegacyUserTraces)
                    {
                        traceHandler = m_Engine.UserTraceHandler as ILegacyUserTraces;
                        traceHandler.LegacyMathMode = LegacyTraceMathMode.NORMalize;
                        traceHandler.CopyAtoC();
                        m_traceNormilize.Value = true;
                    }
                }
            }
        }

        /// <summary>
        /// Takes only the engine lock. Every caller in this class invokes it before acquiring its
        /// own locks.
        /// </summary>
        private void DisableMathMode()
        {
            lock (m_Engine)
            {
                ILegacyUserTraces traceHandler = null;
                if (m_Engine.UserTraceHandler is ILegacyUserTraces)
                {
                    traceHandler = m_Engine.UserTraceHandler as ILegacyUserTraces;
                    traceHandler.LegacyMathMode = LegacyTraceMathMode.NORMal;
                }
            }
        }

        /// <summary>
        /// Stops updates on A and B before the swap. This takes the engine lock only.
        /// </summary>
        public void SwapAB()
        {
            m_traceUpdates[PARAM_TRACE_A].Value = false;
            m_traceUpdates[PARAM_TRACE_B].Value = false;
            lock (m_Engine)
            {
                ILegacyUserTraces traceHandler = null;
                if (m_Engine.UserTraceHandler is ILegacyUserTraces)
                {
                    traceHandler = m_Engine.UserTraceHandler as ILegacyUserTraces;
                    traceHandler.SwapAB();
                }
            }
            UpdateEngineData(GpsaEngine.Data.UserTraces);
        }

        /// <summary>
        /// Both overloads signal Data.Result rather than UserTraces, unlike the trace-math
        /// operations.
        /// </summary>
        public void UpdatePeakSearchTrace(int dest)
        {
            lock (m_Engine)
            {
                ILegacyUserTraces traceHandler = null;
                if (m_Engine.UserTraceHandler is ILegacyUserTraces)
                {
                    traceHandler = m_Engine.UserTraceHandler as ILegacyUserTraces;
                    traceHandler.UpdatePeakSearchTrace(dest);
                }
            }
            UpdateEngineData(GpsaEngine.Data.Result);
        }

        public void UpdatePeakSearchTrace(int dest, double[] input)
        {
            lock (m_Engine)
            {
                ILegacyUserTraces traceHandler = null;
                if (m_Engine.UserTraceHandler is ILegacyUserTraces)
                {
                    traceHandler = m_Engine.UserTraceHandler as ILegacyUserTraces;
                    traceHandler.UpdatePeakSearchTrace(dest, input);
                }
            }
            UpdateEngineData(GpsaEngine.Data.Result);
        }

        private void UpdateEngineData(GpsaEngine.Data data)
        {
            m_Engine.DataChanged(data);
        }

        // B => C
        public void ExecuteBCopyToC()
        {
            DisableMathMode();
            lock (m_StateLock)
            {
                lock (m_Engine)
                {
                    ILegacyUserTraces traceHandler = null;
                    if (m_Engine.UserTraceHandler is ILegacyUserTraces)
                    {
                        traceHandler = m_Engine.UserTraceHandler as ILegacyUserTraces;
                        traceHandler.ExecuteBCopyToC();
                    }
                }
            }
            UpdateEngineData(GpsaEngine.Data.UserTraces);
            #region update params
            m_traceUpdates[PARAM_TRACE_C].Value = false;
            #endregion
        }

        // Swap B and C
        public void ExecuteBxC()
        {
            DisableMathMode();
            lock (m_StateLock)
            {
                lock (m_Engine)
                {
                    ILegacyUserTraces traceHandler = null;
                    if (m_Engine.UserTraceHandler is ILegacyUserTraces)
                    {
                        traceHandler = m_Engine.UserTraceHandler as ILegacyUserTraces;
                        traceHandler.ExecuteBxC();
                    }
                }
            }
            UpdateEngineData(GpsaEngine.Data.UserTraces);
            #region update params
            m_traceUpdates[PARAM_TRACE_C].Value = false;
            #endregion
        }

        public void ExecuteXch(int srcID, int destID)
        {
            DisableMathMode();
            // The cast here is to the concrete handler, and Exchange is skipped when the handler
            // is of another type.
            lock (m_Engine)
            {
                LegacyUserTraceHandler tr = null;
                tr = m_Engine.UserTraceHandler as LegacyUserTraceHandler;
                if (tr != null)
                    tr.Exchange(srcID, destID);
            }
            // Signals Data.Result even when no exchange ran.
            UpdateEngineData(GpsaEngine.Data.Result);
        }

        public string ExecuteTrstat() // query
        {
            DisableMathMode();
            // Stays the empty string when the handler is not ILegacyUserTraces.
            string result = "";
            lock (m_StateLock)
            {
                lock (m_Engine)
                {
                    ILegacyUserTraces traceHandler = null;
                    if (m_Engine.UserTraceHandler is ILegacyUserTraces)
                    {
                        traceHandler = m_Engine.UserTraceHandler as ILegacyUserTraces;
                        result = traceHandler.ExecuteTrstat();
                    }
                }
            }
            UpdateEngineData(GpsaEngine.Data.UserTraces);
            return result;
        }

        public double ExecuteDr(int traceNum, int inc)
        {
            DisableMathMode();
            // Returns 0 when the handler is not ILegacyUserTraces.
            double result = 0;
            lock (m_StateLock)
            {
                lock (m_Engine)
                {
                    ILegacyUserTraces traceHandler = null;
                    if (m_Engine.UserTraceHandler is ILegacyUserTraces)
                    {
                        traceHandler = m_Engine.UserTraceHandler as ILegacyUserTraces;
                        result = traceHandler.ExecuteDr(traceNum, inc);
                    }
                }
            }
            UpdateEngineData(GpsaEngine.Data.UserTraces);
            return result;
        }

        /// <summary>
        /// traceIndex selects an entry of m_Engine.Markers, and that marker's Plot becomes the
        /// search target. The search uses an excursion of 9 with the threshold disabled.
        /// </summary>
        public double GetTraceMax(int traceIndex)
        {
            DisableMathMode();
            ParamPeakSearch peakSearch;
            lock (m_StateLock)
            {
                lock (m_Engine)
                {
                    peakSearch = new ParamPeakSearch();
                    peakSearch.Excursion = 9;
                    peakSearch.UseExcursion = true;
                    peakSearch.UseThreshold = false;
                    peakSearch.TargetTrace = m_Engine.Markers[traceIndex].Plot;
                    peakSearch.CalcMaxPeak();
                }
            }
            UpdateEngineData(GpsaEngine.Data.UserTraces);
            // Returns the X coordinate of the maximum peak found, read after the locks are
            // released.
            return peakSearch.Results.X;
        }
    }


}
