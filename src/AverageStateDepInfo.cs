using System;
using System.Collections.Generic;
using Agilent.SA.InstInterfaces;
using Agilent.SA.GPSA;
using Agilent.SA.GPSA.Deps;
using Common.DR;
using Keysight.SA.MeasCore;
using Keysight.SA.Data;
using Keysight.SA.MeasPresentation;
using Keysight.SA.Utils.Log;
using CCL = Keysight.Ccl.Api.Core;
using Agilent.SA.InstConfiguration;
using Agilent.SA.GpsaApplication;
using Agilent.SA.Application.Controls;
using Keysight.Ccl.Api.UI.Scpi;
using CCSP = Keysight.Ccl.Api.UI.Scpi.Common.SCPIProcessing;
using Agilent.Sa.System;
using Keysight.SA.FrameworkCore;

namespace Agilent.SA.Rlbc
{
    /// <summary>
    /// Keeps Average State on whenever any trace has Average type, and off otherwise.
    /// </summary>
    public class AverageStateDepInfo : DataObjDepInfo
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="info">Data Dictionary</param>
        public AverageStateDepInfo(IDataDictionary info)
            : base((IBooleanParameter)info["Average State"], info, m_sups)
        {
            m_averageState = (IBooleanParameter)_externalObj;
            m_traceType = (IEnumParameterArray)info["Trace Type"];
            m_traceUpdate = (IBooleanParameterArray)info["Trace Update"];

        }

        /// <summary>
        /// Adjust is called when DataObjDepInfo determines a change in the
        /// dependency has occurred.
        /// </summary>
        public override void Adjust()
        {
            bool traceTypeAvg = false;
            
            // Stops at the first averaging trace, because one is enough to turn averaging on.
            for (Int32 j = 0; j < m_traceType.Size; j++) // look at all traces
            {
                if ((TraceType)m_traceType[j].Value == TraceType.Average)
                {
                    traceTypeAvg = true;
                    break;
                }
            }

            // Average State is written every time Adjust runs, so a value set elsewhere is
            // overwritten on the next adjustment.
            m_averageState.Value = traceTypeAvg;
        } //Adjust

        //The Average State is the external object.  Its value often changes due to traces
        //having modes such as "Max".  This dependency works to properly guard average state
        private static Type[] m_sups = { typeof(TraceTypeDepInfo),
                                         typeof(TraceUpdateDepInfo) };
        private IBooleanParameter m_averageState;
        private IEnumParameterArray m_traceType;
        private IBooleanParameterArray m_traceUpdate;
    } //end class AverageStateDepInfo
}
