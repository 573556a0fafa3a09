/*
 * Ties the center-frequency UI parameter to the dependency framework with no superior types. It
 * also caches the center frequency and offset parameters from the same dictionary, and its
 * first-change handling only calls the base class.
 */
using System;
using Agilent.SA.GPSA.Deps;

using Agilent.SA.InstInterfaces;
using Agilent.SA.Types;
using Agilent.SA.Dsp;
using Agilent.SA.GpsaTypes;
using Agilent.SA.Utilities.Diagnostics;
using Keysight.SA.Data;
using Keysight.SA.Data.Utilities;

namespace Agilent.SA.Rlbc
{
    /// <summary>
    /// Freq dependency information class
    /// </summary>
    public class CFUIDepInfo : Common.DR.DataObjDepInfo
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public CFUIDepInfo(IDataDictionary info) :
            base(info["Center Frequency UI"], info, m_superiors, null)
        {
            m_cf = (IFrequencyParameter)info["Center Frequency"];
            m_offset = (IFrequencyParameter)info["Frequency Offset"];
        }
        private IFrequencyParameter m_cf;
        private IFrequencyParameter m_offset;
        /// <summary>
        /// Empty array passed to the base constructor as the superior types. As a static
        /// initializer it is set before any instance constructor reads it.
        /// </summary>
        private static Type[] m_superiors = new Type[0];
    


    public override void FirstChange()
    {
        base.FirstChange();
    }

    }
}
