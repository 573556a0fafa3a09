using Agilent.SA.GPSA;
using Agilent.SA.GPSA.Deps;
using Agilent.SA.InstInterfaces;
using Agilent.SA.Types;
using Common.DR;
using System;
using Keysight.SA.Data;

namespace Agilent.SA.Rlbc
{
    /// <summary>
    /// Gives all traces one detector when a trace type is changed, and reports whether trace 1 is
    /// disabled for the real-time spectrogram views.
    /// </summary>
    public class TraceTypeDepInfo : global::Common.DR.ParameterArrayDepInfo
    {
        #region Member variables
        private IEnumParameterArray m_traceType;
        private IEnumParameterArray m_det;
        private IBooleanParameter m_restart;
        private IEnumParameter m_acqTech;
        private IEnumParameter m_viewType;
        
//		This array determines which DataObjDepInfo types should
//		have their Adjust() functions called before we are called
//		Note that this array uses the types of the DepInfo classes,
//		not the parameters that they are supporting.
        private static Type[] m_sups = new Type[] { };
        #endregion

        public TraceTypeDepInfo(IDataDictionary info) : base(info["Trace Type"] as IEnumParameterArray, info, m_sups)
        {
            m_traceType = (IEnumParameterArray)_externalObj;
            m_det = info.SafeGet<IEnumParameterArray>("Detector");
            m_restart = (IBooleanParameter)info["Restart"];
            m_acqTech = info.SafeGet<IEnumParameter<AcquisitionTech>>("Sweep Type");
            m_viewType = info.SafeGet<IEnumParameter>("ViewType");
            ConnectDataTouchedEvent();
        }
		public override void ElementFirstChanged(int indexThatChanged)
		{
            base.ElementFirstChanged(indexThatChanged);
        
            //Get latest requestor object
            DependencyInfo requestor = _dependencyResolver.Instigator;
            // The detector is only copied when the change comes from a trace type edit, so changes
            // made by other rules do not spread.
            if ((requestor is TraceTypeDepInfo))
            {
                for (int i = 0; i < m_traceType.Size; i++)
                {
                    if (indexThatChanged == i)
                    {
                        //When we have changed only one Trace Type, reset the Restart parameter.
                        
                        m_restart.Value = true;
                        
                        //When we have changed one Trace Type, give every trace the detector of the changed trace
                        for (int j = 0; j < m_traceType.Size; j++)
                        {
                            // The changed trace's detector is written to every trace, including
                            // itself.
                            m_det[j].Value = m_det[i].Value;
                        }
                    }
                }
            }
        }

        public override void Adjust()
        {
            base.Adjust();
            bool rtSa = RtsaSpectrogram();
            // Trace 1 is disabled only when real-time sweep is combined with the spectrogram or
            // real-time spectrum view.
            _data["Trace1Disabled"].Value = rtSa;
        }

        protected bool RtsaSpectrogram()
        {
           return 
            m_acqTech.ValueEquals<AcquisitionTech>(AcquisitionTech.RTSpect)
            && (m_viewType.ValueEquals<GpsaViewType>(GpsaViewType.Spectrogram) 
            || m_viewType.ValueEquals<GpsaViewType>(GpsaViewType.RTSpect));
        }
        
    }

}
