/*
 * Writes the entries raised by Log.Added into an XML file. Construction picks a unique,
 * timestamped file name, trims older log files, creates the file with an empty log root element
 * and then subscribes. Each entry arrives on the log thread. AddElement opens the file once, seeks
 * back over the closing tag, writes an item line and then the closing tag again, so the file ends
 * with a complete root after every write. Dispose closes the writer and the stream and
 * unsubscribes. The file is held in a static field that every construction sets.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Security.Permissions;
using System.Threading;
using System.Xml;

namespace DordaVio.Diagnostics
{
	public class XmlLogWriter : IDisposable
	{

		/// <summary>
		/// Writes no suffix in the file name.
		/// </summary>
		[SecurityPermission(SecurityAction.LinkDemand)]
		public XmlLogWriter(string applicationName, bool logDebugEntries)
			:
			this(applicationName, string.Empty, logDebugEntries)
		{
		}

		/// <summary>
		/// The file is created before subscribing, so no entry can arrive while s_xmlLogFile is
		/// still unset by this instance.
		/// </summary>
		[SecurityPermission(SecurityAction.LinkDemand)]
		public XmlLogWriter(string applicationName, string logFileSuffix, bool logDebugEntries)
		{
			LogDebugEntries = logDebugEntries;

			CreateLog(applicationName, logFileSuffix);

			Log.Added += new EventHandler<LogEventArgs>(Log_Added);
		}

		/// <summary>
		/// Debug entries are logged by this overload.
		/// </summary>
		[SecurityPermission(SecurityAction.LinkDemand)]
		public XmlLogWriter(string applicationName)
			:
			this(applicationName, true)
		{
		}

		public bool LogDebugEntries { get; private set; }

		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (m_streamWriter != null)
				{
					m_streamWriter.Dispose();
				}

				if (m_fileStream != null)
				{
					m_fileStream.Dispose();
				}

				// A new delegate over the same instance and method compares equal to the one
				// added, so this removes the subscription.
				Log.Added -= new EventHandler<LogEventArgs>(Log_Added);
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Runs on the log thread. Debug entries pass only when LogDebugEntries is true.
		/// </summary>
		private void Log_Added(object sender, LogEventArgs e)
		{
			if ((e.Severity != Severity.Debug) || LogDebugEntries)
			{
				AddElement(e.DateTime, e.Severity.ToString(), e.Source, e.Description);
			}
		}

		#region PRIVATE CONSTANTS

		private const string s_xmlLogFileExtension = ".xml";
		private const string s_xmlLogFileEnding = " log.xml";
		private const string s_jobLogElementName = "log";
		/// <summary>
		/// Counts the characters "&lt;/" and "&gt;" around the root name, so "&lt;/log&gt;" is 3 +
		/// 3 = 6 characters long.
		/// </summary>
		private const int s_jobLogElementNameWrapLength = 3;
		private const string s_itemElementName = "item";
		private const string s_severityAttributeName = "severity";
		private const string s_sourceAttributeName = "source";
		private const string s_timeAttributeName = "time";
		private const string s_descriptionAttributeName = "description";
		private const int s_retryLimit = 3;
		#endregion

		#region PRIVATE MEMBERS

		private FileStream m_fileStream;
		private StreamWriter m_streamWriter;
		/// <summary>
		/// The static field is shared by all instances, so the latest construction decides which
		/// file is used by instances that open their stream later and what LogLocation reports.
		/// </summary>
		private static FileInfo s_xmlLogFile;
		#endregion PRIVATE

		#region PRIVATE METHODS

		/// <summary>
		/// The directory is the application's Logs folder, then the process name, then "Log". The
		/// name is the current time as "yyyy-MM-dd HH-mm-ss", followed by a space and the suffix
		/// when one is given.
		/// </summary>
		private static string CreateLogFileName(string applicationName, string logFileSuffix)
		{
			string path = Folders.GetApplicationFolderPath(applicationName, Folders.ApplicationFolder.Logs, true);
			string dateTime = DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss", CultureInfo.CurrentCulture);
			string directory = Path.Combine(Path.Combine(path, Process.GetCurrentProcess().ProcessName), "Log");
			string fileName = dateTime;
			if (!string.IsNullOrEmpty(logFileSuffix))
			{
				fileName = string.Format(CultureInfo.InvariantCulture, "{0} {1}", dateTime, logFileSuffix);
			}
			return CreateUniqueFileName(directory.ToString(), fileName);
		}

		/// <summary>
		/// Example: for the part name "run", the name is "run log.xml". If that exists, the name
		/// becomes "run001 log.xml", then "run002 log.xml", each time replacing the previous
		/// postfix. The check compares against the .xml files listed once, before the loop.
		/// </summary>
		private static string CreateUniqueFileName(string directory, string partFileName)
		{
			string oldPostfix = s_xmlLogFileEnding;
			string fileName = Path.Combine(directory, string.Format(CultureInfo.CurrentCulture, "{0}{1}", partFileName, s_xmlLogFileEnding));
			int creationTries = 1;

			List<FileInfo> existingFiles = PathHelper.GetFiles(directory, null, s_xmlLogFileExtension);

			while (true)
			{
				bool isUnique = true;
				string newPostfix;
				foreach (FileInfo fileInfo in existingFiles)
				{
					if (Path.GetFileName(fileName) == fileInfo.Name)
					{
						isUnique = false;
						break;
					}
				}

				if (isUnique)
				{
					break;
				}

				newPostfix = string.Format(CultureInfo.CurrentCulture, "{0}{1}", creationTries.ToString("000", CultureInfo.CurrentCulture), s_xmlLogFileEnding);
				fileName = fileName.Replace(oldPostfix, newPostfix);
				oldPostfix = newPostfix;
				creationTries++;
			}

			return fileName.ToString();
		}

		[SecurityPermission(SecurityAction.LinkDemand)]
		private static void CreateLog(string applicationName, string logFileSuffix)
		{
			s_xmlLogFile = new FileInfo(CreateLogFileName(applicationName, logFileSuffix));

			// The limit is raised to the number of running processes with this process's name.
			// Example: with a limit of 20 and 3 processes it stays 20; with a limit of 2 and 5
			// processes it becomes 5.
			int maximumLogFiles = MaximumLogFiles;
			Process[] processes = Process.GetProcessesByName(Process.GetCurrentProcess().ProcessName);
			if (maximumLogFiles < processes.Length)
			{
				maximumLogFiles = processes.Length;
			}

			// The count passed is one below the limit, because the file created next adds one
			// more.
			PathHelper.EraseOldestFile(s_xmlLogFile.DirectoryName, null, s_xmlLogFileExtension, maximumLogFiles - 1);


			Exception exception = null;

			if (!Directory.Exists(s_xmlLogFile.DirectoryName))
			{
				try
				{
					Directory.CreateDirectory(s_xmlLogFile.DirectoryName);
				}
				catch (IOException ex)
				{
					exception = ex;
				}
				catch (UnauthorizedAccessException ex)
				{
					exception = ex;
				}
				catch (ArgumentException ex)
				{
					exception = ex;
				}
				catch (NotSupportedException ex)
				{
					exception = ex;
				}
			}

			// Failures to create the directory are only kept in exception, and they decide whether
			// the file is created.
			if (exception == null)
			{
				FileStream fileStream = null;

				try
				{
					// FileMode.Create truncates any existing file. The stream is closed in finally
					// whether or not the header was written.
					fileStream = new FileStream(s_xmlLogFile.FullName, FileMode.Create);
					AddHeader(fileStream);
				}
				catch (ArgumentException ex)
				{
					exception = ex;
				}
				catch (System.Security.SecurityException ex)
				{
					exception = ex;
				}
				catch (FileNotFoundException ex)
				{
					exception = ex;
				}
				catch (IOException ex)
				{
					exception = ex;
				}
				finally
				{
					if (fileStream != null)
					{
						fileStream.Close();
					}
				}
			}
		}

		/// <summary>
		/// CloseOutput is false, so the caller keeps ownership of the stream. The header is an XML
		/// declaration and an empty log element written with a full end tag, which gives the
		/// "&lt;/log&gt;" text that AddElement seeks over.
		/// </summary>
		private static void AddHeader(FileStream fileStream)
		{
			if (fileStream != null)
			{
				Exception exception = null;
				try
				{
					using (XmlWriter xmlWriter = XmlWriter.Create(fileStream, new XmlWriterSettings { CloseOutput = false, Indent = true }))
					{
						xmlWriter.WriteStartDocument();

						xmlWriter.WriteStartElement(s_jobLogElementName);
						xmlWriter.WriteFullEndElement();
						xmlWriter.WriteEndDocument();

						xmlWriter.Flush();
					}
				}
				catch (ArgumentException ex)
				{
					exception = ex;
				}
				catch (System.Security.SecurityException ex)
				{
					exception = ex;
				}
				catch (FileNotFoundException ex)
				{
					exception = ex;
				}
				catch (IOException ex)
				{
					exception = ex;
				}
			}
		}

		/// <summary>
		/// The first call on an instance opens the file, keeps the stream and writer for later
		/// calls and writes the header from the start of the file.
		/// </summary>
		private void AddElement(DateTime time, string type, string source, string description)
		{
			if (s_xmlLogFile != null)
			{
				bool bCouldWrite = false;
				int retry = 1;
				do
				{
					try
					{
						bool addHeader = false;
						if (m_fileStream == null)
						{
							m_fileStream = new FileStream(s_xmlLogFile.FullName, FileMode.OpenOrCreate);
							m_streamWriter = new StreamWriter(m_fileStream);
							addHeader = true;
						}

						if (addHeader)
						{
							AddHeader(m_fileStream);
							m_streamWriter.WriteLine();
						}

						// Moves the position 6 bytes back from the end, onto the closing tag, so
						// the new item overwrites it.
						m_streamWriter.BaseStream.Seek(-(s_jobLogElementName.Length + s_jobLogElementNameWrapLength), SeekOrigin.End);

						// Only the time of day, to the millisecond, is written per item; the date
						// is part of the file name.
						string xmlLogEntry =
							string.Format(
								CultureInfo.CurrentCulture,
								"\t<{0} {1}=\"{2}\" {3}=\"{4}\" {5}=\"{6}\" {7}=\"{8}\"/>",
								s_itemElementName,
								s_timeAttributeName, time.ToString("HH:mm:ss.fff", CultureInfo.CurrentCulture),
								s_severityAttributeName, FormatForXml(type),
								s_sourceAttributeName, FormatForXml(source),
								s_descriptionAttributeName, FormatForXml(description));
						m_streamWriter.WriteLine(xmlLogEntry);

						// Puts the closing tag back after the new item, and Flush then pushes the
						// whole write to the file.
						AddFooter();

						m_streamWriter.Flush();

						bCouldWrite = true;
					}
					catch (ObjectDisposedException)
					{
					}
					catch (NotSupportedException)
					{
					}
					catch (IOException)
					{
					}
					catch (ArgumentException)
					{
					}

					// A failed attempt yields the thread and is retried. At most s_retryLimit, 3,
					// attempts are made, and only while s_xmlLogFile reports that the file exists.
					if (!bCouldWrite)
					{
						Thread.Sleep(0);
					}

					retry++;

				} while (!bCouldWrite && (s_xmlLogFile.Exists && (retry <= s_retryLimit)));
			}
		}

		private void AddFooter()
		{
			string xmlLogEntry = string.Format(CultureInfo.CurrentCulture, "</{0}>", s_jobLogElementName);
			m_streamWriter.Write(xmlLogEntry);
		}

		/// <summary>
		/// &amp; becomes &amp;amp;, { and &lt; become (, } and &gt; become ), and " becomes ' inside the
		/// quoted attributes; null gives an empty string.
		/// </summary>
		private static string FormatForXml(string unformatted)
		{
			string formatted;
			if (unformatted != null)
			{
				formatted = unformatted.Replace("&", "&amp;");
				formatted = formatted.Replace("{", "(");
				formatted = formatted.Replace("}", ")");
				formatted = formatted.Replace("<", "(");
				formatted = formatted.Replace(">", ")");
				formatted = formatted.Replace("\"", "'");
			}
			else
			{
				formatted = string.Empty;
			}
			return formatted;
		}

		#endregion PRIVATE METHODS

		/// <summary>
		/// Returns the full path of the file from the most recent construction.
		/// </summary>
		public static string LogLocation
		{
			get
			{
				return s_xmlLogFile.FullName;
			}
		}
		/// <summary>
		/// Reads the user setting MaxLogFiles, which defaults to 20. The setter stores and saves
		/// only positive values; zero or negative values are ignored.
		/// </summary>
		public static int MaximumLogFiles
		{
			get
			{
				return Settings.Default.MaxLogFiles;
			}
			set
			{
				if (value > 0)
				{
					Settings.Default.MaxLogFiles = value;
					Settings.Default.Save();
				}
			}
		}
	}
}
