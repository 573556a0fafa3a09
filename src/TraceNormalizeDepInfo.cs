using System;
using Agilent.SA.InstInterfaces;
using Agilent.SA.GPSA.Deps;
using Keysight.SA.Data;

namespace Agilent.SA.Rlbc
{
	/// <summary>
	/// Keeps normalisation, trace 2 update and the math and scale controls consistent. While
	/// normalisation is on, math and Y scale type are disabled.
	/// </summary>
	public class TraceNormalizeDepInfo : global::Common.DR.DataObjDepInfo
	{
		#region Member variables
		private IBooleanParameter m_normState;
		private IBooleanParameterArray m_traceUpdate;
		private IBooleanParameterArray m_traceDisplay;
		private IEnumParameterArray m_traceType;
		private IEnumParameterArray m_mathType;
		private IEnumParameter m_yScaleType;

//		This array determines which DataObjDepInfo types should
//		have their Adjust() functions called before we are called
//		Note that this array uses the types of the DepInfo classes,
//		not the parameters that they are supporting.
		private static Type[] m_sups = new Type[] {typeof(TraceUpdateDepInfo), 
					     	typeof(PresetEventDepInfo)};

		#endregion

		public TraceNormalizeDepInfo(IDataDictionary info) : base(info["NormalizeState"], info, m_sups)
		{
			m_normState = (IBooleanParameter)this._externalObj;
			m_traceUpdate = (IBooleanParameterArray)info["Trace Update"];
			m_traceDisplay = (IBooleanParameterArray)info["Trace Display"];
			m_traceType = (IEnumParameterArray)info["Trace Type"];
			m_mathType = (IEnumParameterArray)info["TraceMathType"];
			m_yScaleType = (IEnumParameter)info["Y Scale Type"];
		}
		
		private void UpdateEnable()
		{
			//Do not allow math and normalize to be on at the same time
			if (m_normState.Value == true)
			{
				// Disabling the controls does not change their current values.
				m_mathType.Enabled = m_yScaleType.Enabled = false;
			}
			else
			{
				m_mathType.Enabled = m_yScaleType.Enabled = true;
			}
		}

		#region DataObjDepInfo functions

		public override void FirstChange()
		{
			base.FirstChange ();
			//We can end up in a loop with Trace Update and Normalize State, so
			//move out the normalize part of this instead.
			if (m_normState.Value == true)
			{
				//Normalize requires the reference trace (Trace 1)
                if (m_traceUpdate[0].Value == false)
                {
                    m_traceUpdate[0].Value = true;
                }
				// Also requires display of the math function result (Trace A)
				if  ( m_traceDisplay[0].Value == false )
				{
					m_traceDisplay[0].Value = true;
				}
				//And we kill trace B, which we use for the normalized trace
                if (m_traceUpdate[1].Value == true)
                {
                    m_traceUpdate[1].Value = false;
                }
			}
			UpdateEnable();
        }


		//Check when toggled
		public override void Adjust()
		{
			base.Adjust();

			//One-way link from B to norm state
			if( m_traceUpdate[1].Value == true && m_normState.Value == true)
			{
				// Turning trace 2 update back on always switches normalisation off. The reverse
				// link is applied only in FirstChange.
				m_normState.Value = false;
			}
			//B has control over the enable of normalize
			UpdateEnable();
		}
		#endregion
	}
} 
