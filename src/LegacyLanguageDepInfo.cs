/*
 * Two dependency nodes each wrap one parameter from the data dictionary: the emulated-language
 * parameter and the sweep-time-limit switch. Other dependencies, such as the sweep time rule, can
 * then list them as superiors and rerun when they change.
 */
using Common.DR;
using Agilent.SA.InstInterfaces;
using Agilent.SA.Measurements;
using Agilent.SA.MessageCatalog.files;
using Agilent.SA.Rlbc.Licensing;
using Agilent.SA.Rlbc.UsageNotification;
using Agilent.SA.SmiTools;
using Agilent.SA.Utility;
using Keysight.SA.Data;

namespace Agilent.SA.Rlbc
{
	public class LegacyLanguageDepInfo : DataObjDepInfo
	{
		/// <summary>
		/// Empty, so this node waits on no other dependency.
		/// </summary>
		private static System.Type[] m_superiors = new System.Type[] { };
		/// <summary>
		/// Init LegacyLanguageDepInfo
		/// </summary>
		public LegacyLanguageDepInfo(IDataDictionary info) :
			base(info["LegacyEmuMode"], info, m_superiors)
		{
		}
	}

	public class LegacySwpTimeLimitDepInfo : DataObjDepInfo
	{
		private static System.Type[] m_superiors = new System.Type[] { };
		/// <summary>
		/// Init LegacySwpTimeLimitDepInfo
		/// </summary>
		public LegacySwpTimeLimitDepInfo(IDataDictionary info) :
			base(info["RlbcLimitSwpTime"], info, m_superiors)
		{
		}
	}

}
