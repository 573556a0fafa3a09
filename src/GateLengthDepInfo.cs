/*
 * Keeps gate length tied to resolution bandwidth while the FFT gate method is active. It also
 * writes a localized reason for gate length being disabled into a string parameter. The
 * constructor caches English and localized text for the FFT case and the level-control case.
 * Adjust picks one of these from the gate method and gate control, and leaves the reason empty
 * when neither case applies.
 */
using Agilent.SA.GPSA;
using Agilent.SA.GPSA.Deps;
using Agilent.SA.InstInterfaces;
using Agilent.SA.Types;
using Keysight.SA.Data;
using Agilent.SA.Application;
using Agilent.SA.Application.ResourceCatalog.files.Common;


namespace Agilent.SA.Rlbc
{
    public class GateLengthDepInfo : Common.DR.DataObjDepInfo
    {
        /// <summary>
        /// Superiors are named here by class-name strings rather than by Type arrays.
        /// </summary>
        private static string[] m_sups = new string[] { "GateMethodDepInfo", "GateControlDepInfo", "RbwDepInfo" };

        private IEnumParameter m_gateMethod;
        private IEnumParameter m_gateControl;
        private ITimeParameter m_gateLength;
        private IFrequencyParameter m_rbw;

        private IStringParameter m_disableString;
        private string m_fftDisableMessage;
        private string m_levelDisableMessage;
        private string m_levelLocalizedMessage;
        private string m_fftLocalizedMessage;


        public GateLengthDepInfo(IDataDictionary dict)
            : base(dict.SafeGet<IParameter>("GateLength"), m_sups)
        {
            // The as cast leaves m_gateMethod null when the lookup does not yield an
            // IEnumParameter; Adjust then treats the method as not FFT.
            m_gateMethod = dict["GateMethod"] as IEnumParameter;
            m_gateControl = dict.SafeGet<IEnumParameter>("GateControl");
            m_rbw = dict.SafeGet<IFrequencyParameter>("Resolution Band Width");
            m_disableString = dict.SafeGet<IStringParameter>("GateLengthDisableReason");
            m_gateLength = (ITimeParameter)_externalObj;
            m_fftDisableMessage = ApplicationResourceHelper.GetEnglishMessage(CommonResources.Fft_Gate_Limit_Is_Disabled);
            m_levelDisableMessage = ApplicationResourceHelper.GetEnglishMessage(CommonResources.Level_Gate_Control_Is_Disabled);
            m_fftLocalizedMessage = ApplicationResourceHelper.GetMessage(CommonResources.Fft_Gate_Limit_Is_Disabled);
            m_levelLocalizedMessage = ApplicationResourceHelper.GetMessage(CommonResources.Level_Gate_Control_Is_Disabled);
        }

        public override void Adjust()
        {
            bool isInFftMethod = false;
            if (m_gateMethod != null && GateMethod.Fft == (GateMethod)m_gateMethod.Value)
            {
                isInFftMethod = true;
            }
            // The picked message is stored in the disable-reason parameter.
            string message = "";
            // The empty default becomes the stored reason when neither case below applies.
            string locMessage = "";
            if (isInFftMethod)
            {
                message = this.m_fftDisableMessage;
                locMessage = this.m_fftLocalizedMessage;
                if (m_disableString != null) m_disableString.Value = locMessage;
                double gateLengthValue = m_gateLength.Value;                      
                // In the FFT method the gate length is 1.83/RBW, so a 1 kHz RBW gives 1.83 ms. It
                // is written only when it differs, and the method then returns.
                double temp = 1.83 / m_rbw.Value;
                if (gateLengthValue != temp)
                {
                     m_gateLength.Value = temp;
                     return ;
                }                                 
            }
            else if ((GateControl)m_gateControl.Value == GateControl.Lo)
            {
                message = this.m_levelDisableMessage;
                locMessage = this.m_levelLocalizedMessage;
                if (m_disableString != null) m_disableString.Value = locMessage;
                return;
            }
            // Reached either in FFT mode when gate length already matches, which rewrites the FFT
            // reason, or when neither case applies, which clears the reason.
            if (m_disableString != null) m_disableString.Value = locMessage;
        }
    }
}
