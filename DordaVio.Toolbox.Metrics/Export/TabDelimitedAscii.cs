/*
 * Turns a set of tables into one tab-separated text and either writes it to a file or puts it on
 * the clipboard. Export checks the path and the format, then appends each table's text with a
 * blank line after it. It then writes or copies the result, reporting progress from 20 up to 100.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace DordaVio.Toolbox.Metrics.Export
{
	public static class TabDelimitedAscii
	{
		/// <summary>
		/// Offers only the tab-delimited format to the shared save helper; the chosen path is
		/// written back through filePath.
		/// </summary>
		public static bool BrowseToSave(ref string filePath, out FileFormat fileFormat)
		{
			return FileFormatExtensions.BrowseToSave(new[]{FileFormat.TabDelimitedAscii}, filePath, out filePath, out fileFormat);
		}

		/// <summary>
		/// Returns true on success; otherwise errorMessage says why. filePath is checked and used
		/// only when toFile is true. Tables are enumerated twice: once to count them and once to
		/// write them.
		/// </summary>
		public static bool Export(IEnumerable<Table> tables, bool toFile, string filePath, FileFormat fileFormat, Action<double> progressFeedback, out string errorMessage)
		{
			bool success = false;
			errorMessage = string.Empty;
			if (!toFile || !string.IsNullOrEmpty(filePath))
			{
				if (fileFormat == FileFormat.TabDelimitedAscii)
				{
					double progress = 20;
					progressFeedback(progress);
					// Writing the tables covers the range from 20 to 80; with four tables each one
					// adds 15.
					double progressPerTable = 60.0 / tables.Count();
					StringBuilder stringBuilder = new StringBuilder();
					foreach (Table table in tables)
					{
						table.ExportToTabDelimitedAscii(stringBuilder);
						stringBuilder.AppendLine();
						progress += progressPerTable;
						progressFeedback(progress);
					}
					string results = stringBuilder.ToString();
					progressFeedback(90);
					if (toFile)
					{
						try
						{
							// The create text stream will fail if the directory doesn't already exist
							string directory = Path.GetDirectoryName(filePath);
							if (Directory.Exists(directory) == false)
							{
								Directory.CreateDirectory(directory);
							}
							using (StreamWriter streamWriter = File.CreateText(filePath))
							{
								streamWriter.Write(results);
							}
							success = true;
						}
						catch (Exception e) when (e is IOException || e is DirectoryNotFoundException || e is UnauthorizedAccessException)
						{
							// Only the listed file errors become a false result with their
							// message, and any other exception reaches the caller. After a caught
							// error, progress still goes on to 100.
							errorMessage = e.Message;
						}
					}
					else
					{
						// Clipboard path: filePath is not used.
						Table.CopyToClipboard(results);
						success = true;
					}
					progressFeedback(100);
				}
				else
				{
					errorMessage = "Invalid file format";
				}
			}
			else
			{
				errorMessage = "Invalid file path";
			}
			return success;
		}
	}
}
