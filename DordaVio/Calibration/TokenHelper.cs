using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;

namespace DordaVio.Calibration
{
	public delegate bool LookupItemDelegate<T>(string name, out T value);

	internal class TokenHelper : IDisposable
	{
		public TokenHelper(string[] tokenList, string delimiters)
		{
			foreach (string token in tokenList)
				m_langTokens[token] = 0;
			m_delimiters = delimiters;

			CalcLongestToken();
		}

		public virtual void Dispose()
		{
		}

		/// <summary>
		/// Callers pair Lock with Unlock; NextToken and SetString take no lock themselves.
		/// </summary>
		public void Lock()
		{
			Monitor.Enter(m_lockObject);
		}
		public void Unlock()
		{
			Monitor.Exit(m_lockObject);
		}

		public void SetString(ref string buffer)
		{
			// Trailing CR, LF and spaces are removed, and the caller's string is replaced through
			// ref, so offsets match the trimmed text.
			buffer = buffer.TrimEnd('\r', '\n', ' ');
			m_initialBuffer = buffer;
			m_buffer = buffer;
		}

		/// <summary>
		/// Call again after adding entries through LangTokens, otherwise longer new tokens are cut
		/// short.
		/// </summary>
		public void CalcLongestToken()
		{
			m_longestToken = 0;
			foreach (string token in m_langTokens.Keys)
				if (token.Length > m_longestToken)
					m_longestToken = token.Length;
		}

		/// <summary>
		/// Returns the token and removes it from buffer
		/// </summary>
		public bool NextToken(ref string result)
		{
			bool found = false;

			// do not lockout attempts to read the buffer, it is meaningless
			// only lockout attempts to write to it, see SetString().
			if (m_buffer.Length > 0)
			{
				bool langTokenFound = false;
				int nextToken;
				do
				{
					m_buffer = m_buffer.TrimStart(m_delimiters.ToCharArray());
					nextToken = WalkToDelim(m_buffer, ref langTokenFound);
					// A zero-length walk means the buffer starts with a character that is neither
					// a language token nor a token start, so drop it and retry rather than return
					// an empty token.
					if (nextToken == 0 && m_buffer.Length > 0)
						m_buffer = m_buffer.Substring(1);
					else
						break;
				} while (m_buffer.Length > 0);
				if (nextToken != 0)
				{
					result = StripQuotes(m_buffer, nextToken);

					// special number processing for 2.3e-2 strings that
					// get broken at the minus sign, look ahead a little
					if (IsStartOfExponentialNumber(result))
					{
						// Only a sign followed by at least one digit is merged; "2.3e" before "+x"
						// leaves the sign for the next call and the token stays "2.3e".
						int ptr = nextToken;
						StringBuilder exponent = new StringBuilder();
						if (ptr < m_buffer.Length)
						{
							if (m_buffer[ptr] == '+' || m_buffer[ptr] == '-')
							{
								exponent.Append(m_buffer[ptr]);
								ptr++;
								while (ptr < m_buffer.Length && char.IsDigit(m_buffer, ptr))
								{
									exponent.Append(m_buffer[ptr]);
									ptr++;
								}
								if (exponent.Length > 1)
								{
									result += exponent.ToString();
									// nextToken now spans the mantissa, sign and digits, so the
									// Substring below drops the whole number, e.g. "2.3e-2"
									// consumes 6 characters.
									nextToken += exponent.Length;
								}
							}
						}

					}

					m_buffer = m_buffer.Substring(nextToken);
					// A token ended by a delimiter leaves that delimiter in the buffer, so skip
					// one character; a token ended by a language token must keep it for the next
					// call.
					if (!langTokenFound && m_buffer.Length > 0)
						m_buffer = m_buffer.Substring(1);
					found = true;
				}
			}

			return found;
		}


		// =====================================================================
		#region PRIVATE IMPLEMENTATION
		// =====================================================================

		private int WalkToDelim(string buffer, ref bool langTokenFound)
		{
			bool quoteState = false;

			// two-step, check for language tokens
			string originalBuffer = buffer;
			// Longest match first: candidates shrink from m_longestToken characters down to one,
			// so a two-character operator wins over its one-character prefix.
			int tokenSize = Math.Min(m_longestToken, buffer.Length);
			string candidate = buffer.Substring(0, tokenSize);
			while (tokenSize > 0)
			{
				if (m_langTokens.ContainsKey(candidate))
				{
					buffer = buffer.Substring(tokenSize);
					break;
				}
				tokenSize--;
				candidate = candidate.Substring(0, candidate.Length - 1);
			}
			if (buffer != originalBuffer)
				langTokenFound = true;
			else
			{
				bool isQuotedString = false;
				while (!langTokenFound && buffer.Length > 0)
				{
					// is this the start or end of a quote sequence?
					if (buffer[0] == m_quoteCharacter)
					{
						quoteState = !quoteState;
						isQuotedString = true;
					}
					// this check is to speed up delim searching in quote sequences
					// if we are inside a quote, then pass the chars through
					// otherwise check to see if we have reached a delim character
					else if (!quoteState)
					{
						// this is the normal delim check for outside quote sequences
						if (m_delimiters.IndexOf(buffer[0]) != -1)
						{
							break;
						}
						// two-step. check for search for lang tokens
						tokenSize = Math.Min(m_longestToken, buffer.Length - 1);
						candidate = buffer.Substring(1, tokenSize);
						while (tokenSize > 0)
						{
							if (m_langTokens.ContainsKey(candidate))
							{
								langTokenFound = true;
								break;
							}
							candidate = candidate.Substring(0, candidate.Length - 1);
							tokenSize--;
						}

						// Outside quotes after a quote was seen, the quoted name ends at this
						// character, with langTokenFound set so the caller keeps what follows.
						if (isQuotedString)
						{
							langTokenFound = true;
							break;
						}


					}

					buffer = buffer.Substring(1); // move on
				}

			}
			// Returns how many characters belong to the token, zero when the buffer is empty or
			// starts with a delimiter.
			return originalBuffer.Length - buffer.Length;
		}

		private string StripQuotes(string source, int length)
		{
			string returnStr = "";
			bool lastQuote = false;
			// A doubled quote character is kept once; a single quote character is dropped, so
			// "'a''b'" becomes "a'b".
			for (int i = 0; i < length; i++)
				// before we get to the quote character, non-quote is no change
				if ((source[i] != m_quoteCharacter) || lastQuote)
				{
					// second quote set to false here wipes out future quote tokens at the
					// start of the string.  Only add them back to a non-quote token.
					lastQuote = false;
					returnStr += source[i];
				}
				else
					lastQuote = true;

			return returnStr;
		}

		private bool IsStartOfExponentialNumber(string token)
		{
			// An empty token is not an exponential number. "2.3e"
			// splits into "2.3" and "e".
			if (token.Length == 0)
				return false;
			string numPart = token.Substring(0, token.Length - 1);
			string modPart = token.Substring(token.Length - 1, 1);
			double d;
			if (double.TryParse(numPart, out d) && modPart.ToLower() == "e")
				return true;

			return false;
		}

		#endregion

		// =====================================================================
		#region PROPERTIES
		// =====================================================================

		public string Delimiters { get { return m_delimiters; } }
		/// <summary>
		/// Counts characters consumed since SetString, after the trailing trim.
		/// </summary>
		public int TokenOffset { get { return m_initialBuffer.Length - m_buffer.Length; } }

		public Dictionary<string, int> LangTokens { get { return m_langTokens; } }

		public LookupItemDelegate<object> ChannelLookup
		{
			get { return m_channelLookup; }
			set { m_channelLookup = value; }
		}

		public LookupItemDelegate<Lut> LutLookup
		{
			get { return m_lutLookup; }
			set { m_lutLookup = value; }
		}

		public LookupItemDelegate<double> ConstantLookup
		{
			get { return m_constantLookup; }
			set { m_constantLookup = value; }
		}

		public char Quote { get { return m_quoteCharacter; } }
		public string InitialBuffer { get { return m_initialBuffer; } }
		#endregion

		// =====================================================================
		#region DATA MEMBERS
		// =====================================================================

		readonly string m_delimiters = ",";	// list of delimiters as one char string
		readonly char m_quoteCharacter = '\'';
		string m_buffer = null;
		string m_initialBuffer = null;
		int m_longestToken;		// for speed, keep a tab
		readonly Dictionary<string, int> m_langTokens = new Dictionary<string, int>();

		LookupItemDelegate<object> m_channelLookup = null;
		LookupItemDelegate<Lut> m_lutLookup = null;
		LookupItemDelegate<double> m_constantLookup = null;

		// lock ourselves during buffer change
		readonly object m_lockObject = new object();
		#endregion
	}

}
