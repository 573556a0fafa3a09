/*
 * Moves the band function between a marker and its reference marker when the marker's mode
 * changes, after the base class has handled the change. The constructor looks up the marker
 * function and reference marker arrays by name. ElementChanged then reads the changed marker, its
 * reference marker, and the functions of both.
 */
using Agilent.SA.GPSA;
using Agilent.SA.GPSA.Deps;
using Agilent.SA.InstInterfaces;
using Keysight.SA.Data;

namespace Agilent.SA.Rlbc
{
    internal class Agilent856xMarkerModeDepInfo : Common.DR.ParameterArrayDepInfo
    {
        private static System.Type[] sups = {};
        private IEnumParameterArray m_markerFunctionArray;
        private IIntParameterArray m_referenceMarkerArray;

        public Agilent856xMarkerModeDepInfo(IDataDictionary dd)
            : base((IEnumParameterArray) dd["MarkerMode"], dd, sups)
        {
            m_markerFunctionArray = _data.SafeGet<IEnumParameterArray>("MarkerFunction");
            m_referenceMarkerArray = _data.SafeGet<IIntParameterArray>("MarkerRef");
        }        

        public override void ElementChanged(int indexThatChanged)
        {            
            base.ElementChanged(indexThatChanged);

            // MarkerRef holds a one-based marker number, so subtracting 1 gives the array index; a
            // reference of 1 reads element 0.
            int refMarker = m_referenceMarkerArray[indexThatChanged].Value - 1;
            IEnumParameter ph = (IEnumParameter) ExternalObject[indexThatChanged];
            IEnumParameter phref = (IEnumParameter) ExternalObject[refMarker];
            IEnumParameter markerFunction = m_markerFunctionArray[indexThatChanged];
            IEnumParameter markerFunctionRef = m_markerFunctionArray[refMarker];

            // In Delta mode this marker takes Band from its reference: the reference's function is
            // turned Off and this marker's is set to Band.
            if ((BandFunctionMode)markerFunctionRef.Value == BandFunctionMode.Band
                && (MarkerMode)ph.Value == MarkerMode.Delta)
            {
                // The reference's function is enabled only around this write and is left disabled
                // afterward, as in the other branch.
                markerFunctionRef.Enabled = true;
                markerFunctionRef.Value = BandFunctionMode.Off;
                markerFunctionRef.Enabled = false;
                markerFunction.Value = BandFunctionMode.Band;
            }
            else if ((BandFunctionMode)markerFunction.Value == BandFunctionMode.Band
                     && (MarkerMode)ph.Value == MarkerMode.Normal)
            {
                markerFunction.Value = BandFunctionMode.Off;
                markerFunctionRef.Enabled = true;
                markerFunctionRef.Value = BandFunctionMode.Band;
                markerFunctionRef.Enabled = false;
            }
        }
    }
}
