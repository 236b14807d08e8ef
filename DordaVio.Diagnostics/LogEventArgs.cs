/*
 * Carries one log entry: its time, severity, source and description. Formatting the description
 * with its parameter values is put off until Description is first read. The result is then stored
 * and the parameters dropped, so later reads return the same text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace DordaVio.Diagnostics
{
	public class LogEventArgs : EventArgs
	{
		#region CONSTRUCTORS & DESTRUCTORS

		public LogEventArgs(DateTime dateTime, Severity severity, string source, string description, params object[] parameterValues)
		{
			this.m_datetime = dateTime;
			this.m_severity = severity;
			this.m_source = source;
			this.m_description = description;
			this.m_parameterValues = parameterValues;
		}

		#endregion CONSTRUCTORS & DESTRUCTORS

		#region PROPERTIES

		public DateTime DateTime
		{
			get { return m_datetime; }
		}

		public Severity Severity
		{
			get { return m_severity; }
		}

		public string Source
		{
			get { return m_source; }
		}

		/// <summary>
		/// Example: "Count {0}" with parameter 5 reads as "Count 5". "{1}" with the single
		/// parameter 5 throws FormatException and reads as INVALID FORMAT STRING: "{1}" Params:
		/// "5", with null parameters shown as (null). With a null or empty parameter array the text
		/// is returned unchanged, braces included.
		/// </summary>
		public string Description
		{
			get
			{
				if ((m_parameterValues != null) && (m_parameterValues.Length > 0))
				{
					try
					{
						m_description = string.Format(CultureInfo.CurrentCulture, m_description, m_parameterValues);
					}
					catch (FormatException)
					{
						List<string> paramStrings = new List<string>();
						foreach (object param in m_parameterValues)
						{
							paramStrings.Add((param != null) ? "\"" + param.ToString() + "\"" : "(null)");
						}
						m_description = string.Format(CultureInfo.CurrentCulture, "INVALID FORMAT STRING: \"{0}\" Params: {1}", m_description,
							string.Join(", ", paramStrings.ToArray()));
					}
					m_parameterValues = null;
				}
				return m_description;
			}
		}

		#endregion PROPERTIES

		#region FIELDS

		private readonly DateTime m_datetime;
		private readonly Severity m_severity;
		private readonly string m_source;
		private string m_description;
		private object[] m_parameterValues;

		#endregion FIELDS
	}
}
