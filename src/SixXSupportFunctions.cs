/*
 * Keeps a table of legacy error numbers read from an embedded comma-separated resource, counts
 * each time an error is reported, and signals pending errors through the shared status byte.
 * Errors arrive either by legacy number or as an enum error that maps to one or more legacy
 * numbers. Queries return the pending errors and reset them. Each public method locks the buffer,
 * and nested calls re-enter that same lock on the same thread.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing.Drawing2D;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows.Forms;
using Keysight.Ccl.Api.UI.Scpi;
using Agilent.SA.InstInterfaces;
using Agilent.SA.MessageCatalog;

using Common.DR;
using Common.DR.Dependencies;
using Keysight.SA.Data;

namespace Agilent.SA.Rlbc
{
	#region Errors
	
	/// <summary>
	/// Defines a 6x Error
	/// </summary>
	public class LegacyError
	{
		public int ID;
		public string ShortDesc;
		public string LongDesc;
		/// <summary>
		/// Number of reports since the error was last read or cleared; zero means the error is not
		/// pending.
		/// </summary>
		public int Count;
		public LegacyError(int id, string sDesc, string lDesc)
		{
			ID = id;
			ShortDesc = sDesc;
			LongDesc = lDesc;
			Count = 0;
		}
	}

	/// <summary>
	/// Defines a 6x Error buffer
	/// </summary>
	public class LegacyErrorBuffer
	{
		System.Collections.Hashtable m_ErrorTable;
		LegacyStatusByte m_StatusByte;

		public LegacyErrorBuffer(LegacyStatusByte statusByte)
		{
			char[] c = {','};
			string line;

            System.Resources.ResourceManager rm = new System.Resources.ResourceManager(typeof(Rlbc.Properties.Resources));

			m_StatusByte = statusByte;
			System.IO.StringReader sr = new System.IO.StringReader(Rlbc.Properties.Resources._6xErrorList);
			m_ErrorTable = new System.Collections.Hashtable();
			while((line = sr.ReadLine()) != null)
			{
				// Lines whose first character is '#' are skipped; each other line holds the
				// number, short description and long description separated by commas.
				if (line[0] != '#')
				{
					string[] values = line.Split(c);
					int errorNumber = Int32.Parse(values[0]);

					LegacyError error = new LegacyError(errorNumber, values[1], values[2]);

					// Hashtable.Add throws on a repeated key, so each error number may appear only
					// once in the list.
					m_ErrorTable.Add(errorNumber, error);
				}
			}
		}

		/// <summary>
		/// Returns the count before this report (0 for a first occurrence, then 1, 2 and so on), or
		/// -1 when the number is not in the table, in which case the status byte is left untouched.
		/// </summary>
		public int ErrorDetected(int errorId, bool withMask = false)
		{
			int errorCount = -1;

			lock (this)
			{
				if (m_ErrorTable[errorId] != null)
				{
					m_StatusByte.ErrorDetected(withMask);
					LegacyError error = m_ErrorTable[errorId] as LegacyError;
					errorCount = error.Count++;
				}
			}
			return errorCount;
		}

        public void xSAErrorDetected(Enum error, bool withMask = false)
        {
            lock (this)
            {
                char[] c = { ',' };

                string errorCSVList = null;

                // The mapping yields a comma-separated list of legacy numbers, so one enum error
                // can raise several legacy errors; null means no legacy equivalent and nothing is
                // recorded.
                errorCSVList = LegacyErrorMapping.GetLegacyErrorForXSAError(error);

                if (errorCSVList != null)
                {
                    string[] listOfErrors = errorCSVList.Split(c);

                    foreach (string errorValue in listOfErrors)
                    {
                        ErrorDetected(Int32.Parse(errorValue), withMask);
                    }
                }
            }

        }

        public void xSAErrorClear()
        {
            lock (this)
            {
                char[] c = { ',' };

                // Iterate through Dictionary's value collection
                foreach(string errorCSVList in LegacyErrorMapping.GetLegacyErrorsForXSAErrors().Values)
                {
                    string[] listOfErrors = errorCSVList.Split(c);

                    foreach (string errorValue in listOfErrors)
                    {
                        // Only the legacy errors reachable through the enum mapping are reset;
                        // other pending errors keep their counts.
                        LegacyError error = m_ErrorTable[Int32.Parse(errorValue)] as LegacyError;
                        error.Count = 0;
                    }
                }
            }
        }

		/// <summary>
		/// Pending counts on 101 and 203 give "101,203", in Hashtable enumeration order; each
		/// reported error is reset, and "0" is returned when nothing is pending.
		/// </summary>
		public string GetCurrentErrors()
		{
			lock (this)
			{
				StringBuilder sb = new StringBuilder();

				int errorCount = 0;
				foreach (int errorNumber in m_ErrorTable.Keys)
				{
					LegacyError error = m_ErrorTable[errorNumber] as LegacyError;
					if (error.Count > 0)
					{
						errorCount++;
						sb.Append(error.ID.ToString() + ",");
						error.Count = 0;
					}
				}

				if (errorCount > 0)
				{
					// Drops the trailing comma left by the last append.
					sb.Remove(sb.Length - 1, 1);
				}
				else
				{
					sb.Append("0");
				}

				// The status byte is cleared in both branches, because every pending error was
				// just reported and reset.
				m_StatusByte.ErrorCleared();
				return sb.ToString();
			}
		}

		public void ClearErrors()
		{
			lock (this)
			{
				foreach (int errorNumber in m_ErrorTable.Keys)
				{
					LegacyError error = m_ErrorTable[errorNumber] as LegacyError;
					error.Count = 0;
				}
				m_StatusByte.ErrorCleared();
			}
		}

		public void CheckErrors(bool bDestroyErrors, bool withMask)
		{
			lock (this)
			{
				if (bDestroyErrors)
				{
					ClearErrors();
				}
				else
				{
					// Without clearing, the status byte is signalled once for each error still
					// pending, so it again reflects errors that have not been read.
					foreach (int errorNumber in m_ErrorTable.Keys)
					{
						LegacyError error = m_ErrorTable[errorNumber] as LegacyError;
						if (error.Count > 0)
						{
							m_StatusByte.ErrorDetected(withMask);
						}
					}
				}
			}
		}

		//INTERNAL USE ONLY

		/// <summary>
		/// Clears all errors
		/// Used for INIT command
		/// </summary>
		public void Preset()
		{
			ClearErrors();
		}
	}
	#endregion
}
