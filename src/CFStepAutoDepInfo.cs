/*
 * Registers the center frequency step state parameter as a dependency object with no superiors and
 * no behavior of its own.
 */
using Agilent.SA.GPSA.Deps;
using Agilent.SA.InstInterfaces;
using Keysight.SA.Data;
using System;

namespace Agilent.SA.Rlbc
{
    public class CFStepAutoDepInfo : Common.DR.DataObjDepInfo
    {
        private static Type[] m_sups = new Type[0];

        public CFStepAutoDepInfo(IDataDictionary info)
            : base(info["Center Frequency Step State"],info, m_sups,null)
        {
        }
    }
}
