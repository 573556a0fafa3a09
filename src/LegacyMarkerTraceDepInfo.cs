/*
 * Chooses which trace markers follow by emulating older analyzer rules. The constructor builds a
 * 6x6 lookup table, and GetTraceState reduces a trace's display, update and type settings to a
 * state. LagacyFindTraceNum indexes the table with the states of the first two traces, and Adjust
 * writes the result to each marker not in noise density mode. Depending on the emulation mode,
 * that write happens on every Adjust or only when resolution was not started by a marker trace or
 * marker mode change. A first direct edit of a marker's trace turns that marker's trace auto off.
 */
using Agilent.SA.GPSA;
using Agilent.SA.GPSA.Deps;
using Agilent.SA.InstInterfaces;
using Keysight.SA.Data;

namespace Agilent.SA.Rlbc
{
    public class LegacyMarkerTraceDepInfo : SelectMarkerBaseDepInfo
    {
        // The supe/subrodinates are in REVERSE ORDER from what is shown
        // in the spreadsheet (so that the first column is weakest and the last column
        // is strongest -- greatest influence
        private static System.Type[] m_sups = new System.Type[]
                                                  {
                                                      typeof (Agilent.SA.GPSA.Deps.MarkerStateDepInfo),
                                                      typeof (Agilent.SA.GPSA.Deps.MarkerTraceAutoDepInfo),
                                                      typeof (TraceUpdateDepInfo),
                                                      typeof (Agilent.SA.GPSA.Deps.TraceDisplayDepInfo),
                                                      typeof (DetectorDepInfo)
                                                  };

        /// <summary>
        /// This is the same array as _externalObj: the per-marker trace numbers that Adjust writes.
        /// </summary>
        private IIntParameterArray m_traceNum;
        private IEnumParameterArray m_markerMode;

        private IBooleanParameterArray m_traceUpdate;
        private IBooleanParameterArray m_traceDisplay;
        private IEnumParameterArray m_traceType;
        private IBooleanParameterArray m_auto;
        /// <summary>
        /// The row index is the state of Trace0 and the column index is the state of Trace1, both
        /// as returned by GetTraceState. Entries are cast to int to give the trace number.
        /// </summary>
        private LegacyTraceMapping[][] markerTraceMap;

        public LegacyMarkerTraceDepInfo(IDataDictionary info)
            : base((IIntParameterArray) info["MarkerTraceNum"],info, m_sups)
        {
            m_traceNum = (IIntParameterArray) _externalObj;

            m_traceUpdate = _data.SafeGet<IBooleanParameterArray>("Trace Update");
            m_traceDisplay = _data.SafeGet<IBooleanParameterArray>("Trace Display");
            m_traceType = _data.SafeGet<IEnumParameterArray>("Trace Type");
            m_auto = _data.SafeGet<IBooleanParameterArray>("MarkerTraceAuto");
            m_markerMode = _data.SafeGet<IEnumParameterArray>("MarkerMode");
            // A 6x6 table indexed by [Trace1 state][Trace2 state], giving the one-based trace that
            // markers follow. It is filled first with Trace1, so unlisted pairs default to Trace1.
            markerTraceMap = new LegacyTraceMapping[6][];
            // Allocates six rows of six entries, so every LegacyTraceState value used as an index
            // must be below 6.
            for (int i = 0; i < 6; ++i)
            {
                markerTraceMap[i] = new LegacyTraceMapping[6];
            }
            // Every cell starts as Trace1. Swapping i and j here makes no difference because the
            // table is square.
            for (int i = 0; i < 6; ++i)
            {
                for (int j = 0; j < 6; ++j)
                {
                    markerTraceMap[j][i] = LegacyTraceMapping.Trace1;
                }
            }

            // Rows 0 and 5 are set to Trace1 again, which matches the default. Row 4 and columns 4
            // and 5 keep the default.
            markerTraceMap[0][0] = LegacyTraceMapping.Trace1;
            markerTraceMap[0][1] = LegacyTraceMapping.Trace1;
            markerTraceMap[0][2] = LegacyTraceMapping.Trace1;
            markerTraceMap[0][3] = LegacyTraceMapping.Trace1;

            markerTraceMap[5][0] = LegacyTraceMapping.Trace1;
            markerTraceMap[5][1] = LegacyTraceMapping.Trace1;
            markerTraceMap[5][2] = LegacyTraceMapping.Trace1;
            markerTraceMap[5][3] = LegacyTraceMapping.Trace1;

            // In rows 1 to 3, a cell is Trace2 exactly when its column is below its row: [2][1]
            // gives Trace2, while [2][2] gives Trace1.
            markerTraceMap[1][0] = LegacyTraceMapping.Trace2;
            markerTraceMap[1][1] = LegacyTraceMapping.Trace1;
            markerTraceMap[1][2] = LegacyTraceMapping.Trace1;
            markerTraceMap[1][3] = LegacyTraceMapping.Trace1;

            markerTraceMap[2][0] = LegacyTraceMapping.Trace2;
            markerTraceMap[2][1] = LegacyTraceMapping.Trace2;
            markerTraceMap[2][2] = LegacyTraceMapping.Trace1;
            markerTraceMap[2][3] = LegacyTraceMapping.Trace1;

            markerTraceMap[3][0] = LegacyTraceMapping.Trace2;
            markerTraceMap[3][1] = LegacyTraceMapping.Trace2;
            markerTraceMap[3][2] = LegacyTraceMapping.Trace2;
            markerTraceMap[3][3] = LegacyTraceMapping.Trace1;

            // Called last, once every field and the whole table have been set.
            ConnectDataTouchedEvent();
        }

        public override void ElementFirstChanged(int indexThatChanged)
        {
            base.ElementFirstChanged(indexThatChanged);
            // After the base handling, a direct change turns off the trace auto flag for only the
            // marker that changed.
            m_auto[indexThatChanged].Value = false;
        }

        /// <summary>
        /// Checks run in order. A trace that is not displayed is Blank, and a hold or average type
        /// counts only while the trace is updating. An updating trace of any other type is
        /// ClearWrite. A displayed trace that is not updating is View whatever its type, so a
        /// displayed MaxHold trace with update off is View.
        /// </summary>
        private LegacyTraceState GetTraceState(LegacyTraceMapping whichTrace)
        {
            if (m_traceDisplay[(int) whichTrace].Value == false)
            {
                return LegacyTraceState.Blank;
            }
            if (((TraceType) m_traceType[(int) whichTrace].Value == TraceType.MaxHold)
                && m_traceUpdate[(int) whichTrace].Value)
            {
                return LegacyTraceState.MaxHold;
            }
            if (((TraceType) m_traceType[(int) whichTrace].Value == TraceType.MinHold)
                && m_traceUpdate[(int) whichTrace].Value)
            {
                return LegacyTraceState.MinHold;
            }
            if (((TraceType) m_traceType[(int) whichTrace].Value == TraceType.Average)
                && m_traceUpdate[(int) whichTrace].Value)
            {
                return LegacyTraceState.Average;
            }
            if (m_traceUpdate[(int) whichTrace].Value)
            {
                return LegacyTraceState.ClearWrite;
            }
            return LegacyTraceState.View;
        }

        private LegacyTraceMapping LagacyFindTraceNum()
        {
            return
                (LegacyTraceMapping)
                    markerTraceMap[(int) GetTraceState(LegacyTraceMapping.Trace0)][
                        (int) GetTraceState(LegacyTraceMapping.Trace1)];
        }


        private int FindTraceNum()
        {
            int ret = -1;
            for (int i = 0; i < m_traceUpdate.Size; ++i)
            {
                if ((m_traceUpdate[i].Value) && (m_traceDisplay[i].Value))
                {
                    ret = i + 1;
                    break;
                }
            }
            if (ret < 0)
            {
                for (int i = 0; i < m_traceDisplay.Size; ++i)
                {
                    if (m_traceDisplay[i].Value)
                    {
                        ret = i + 1;
                        break;
                    }
                }
            }
            if (ret < 0)
            {
                for (int i = 0; i < m_traceUpdate.Size; ++i)
                {
                    if (m_traceUpdate[i].Value)
                    {
                        ret = i + 1;
                        break;
                    }
                }
            }
            if (ret < 0)
            {
                ret = 1;
            }
            return ret;
        }

        public override void Adjust()
        {
            base.Adjust();
            int traceNum = 1;
            // Takes the four characters starting at index 2 of the emulation mode value's string
            // form and parses them as an integer. Substring throws if that string is shorter than
            // six characters, and int.Parse throws FormatException if the four characters are not
            // digits.
            int emuMode =
                int.Parse(
                    _data.SafeGet<IEnumParameter>("LegacyEmuMode").Value.ToString().Substring(2, 4));
            // For modes up to 8565, markers are reassigned on every Adjust, whatever started the
            // resolution.
            if (emuMode <= 8565)
            {
                traceNum = (int) (LagacyFindTraceNum());
                for (int n = 0; n < m_markerMode.Size; n++)
                {
                    // Markers in noise density mode keep their current trace number.
                    if ((MarkerMode) m_markerMode[n].Value != MarkerMode.NoiseDens)
                        m_traceNum[n].Value = traceNum;
                }
            }
            else
            {                
                // Above 8565, a resolution started by a marker trace or marker mode change leaves
                // every marker's trace number as it is.
                if (!(_dependencyResolver.Instigator is MarkerTraceDepInfo)
                    && !(_dependencyResolver.Instigator is MarkerModeDepInfo))
                {
                    traceNum = (int) (LagacyFindTraceNum());
                    for (int n = 0; n < m_markerMode.Size; n++)
                    {
                        if ((MarkerMode) m_markerMode[n].Value != MarkerMode.NoiseDens)
                            m_traceNum[n].Value = traceNum;
                    }
                }
            }
        }
    }
}
