/*
 * Watches the per-trace math type array and disables the normalize state whenever any trace uses a
 * math mode other than NoMath. Normalize is enabled again only when every trace is set to NoMath.
 */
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

namespace Agilent.SA.Rlbc
{
    public class TraceMathTypeDepInfo : ParameterArrayDepInfo
    {
        static private Type[] m_sups = new Type[0];

        IEnumParameterArray m_mathType;
        IBooleanParameterArray m_traceUpdate;
        IBooleanParameterArray m_traceDisplay;
        IBooleanParameter m_normState;

        public TraceMathTypeDepInfo(IDataDictionary info)
            : base((IParameterArray)info["TraceMathType"], info, m_sups)
        {
            m_mathType = (IEnumParameterArray)_externalObj;
            m_traceUpdate = (IBooleanParameterArray)info["Trace Update"];
            m_traceDisplay = (IBooleanParameterArray)info["Trace Display"];
            m_normState = (IBooleanParameter)info["NormalizeState"];

            ConnectDataTouchedEvent();
        }

        public override void ElementFirstChanged(int indexThatChanged)
        {
            base.ElementFirstChanged(indexThatChanged);

            int nMathType = m_mathType.Size;
            bool fNormAllowed = false;
            for (int i = 0; i < nMathType; i++)
            {
                // The loop stops at the first trace whose mode is not NoMath; for modes NoMath
                // then any other mode, the flag is set at index 1.
                if ((TraceMathMode)m_mathType[i].Value != TraceMathMode.NoMath)
                {
                    fNormAllowed = true;
                    break;
                }
            }
            // A true flag means some trace has math active, which disables normalize.
            m_normState.Enabled = (!fNormAllowed);
        }

    }
}
