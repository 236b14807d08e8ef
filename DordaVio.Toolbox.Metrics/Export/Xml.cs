/*
 * Builds an XML document of outings, regions and metric results from a set of tables, and writes
 * it to a file or to the clipboard. The last table must be a MetricsTable. When there is more than
 * one table, table i before it holds outing i's properties as an OutingInfoTable, and these become
 * Property elements. For each outing, GetRegions and GetMetrics on the last table's grid supply
 * the Region and Result elements, and the Region ids tie each result to its region. ValidateXml
 * checks a document against a schema embedded in the assembly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;

namespace DordaVio.Toolbox.Metrics.Export
{
	public static class Xml
	{
		/// <summary>
		/// Every element name is placed in this namespace; attributes are left unqualified.
		/// </summary>
		private static readonly XNamespace s_namespace = "http://schemas.qualefen.com/tbx.metricsexport/v1";
		
		public static bool BrowseToSave(ref string filePath, out FileFormat fileFormat)
		{
			return FileFormatExtensions.BrowseToSave(new[] { FileFormat.Xml }, filePath, out filePath, out fileFormat);
		}

		/// <summary>
		/// Same contract as the tab-delimited export: true on success, a message otherwise, and the
		/// path used only when toFile is true.
		/// </summary>
		public static bool Export(Table[] tables, bool toFile, string filePath, FileFormat fileFormat, Action<double> progressFeedback, out string errorMessage)
		{
			bool success = false;
			errorMessage = string.Empty;
			if (!toFile || !string.IsNullOrEmpty(filePath))
			{
				if (fileFormat == FileFormat.Xml)
				{
					double progress = 20;
					progressFeedback(progress);
					double progressPerOuting = 60.0 / tables.Length;
					XDocument xdoc = new XDocument();
					XElement rootElement = new XElement(s_namespace + "Outings");
					// Despite its name this is the last table, and it must be a MetricsTable or
					// the cast throws.
					MetricsTable firstOuting = (MetricsTable)tables.Last();
					// The grid is always taken in horizontal orientation, whatever the table's own
					// layout. That is the [row, column] order the region and metric lookups index.
					TableCell[,] firstOutingCells = firstOuting.GetCells(true);
					bool exportMultipleOutings = tables.Length > 1;
					for (int i = 0; i < firstOuting.Outings.Length; ++i)
					{
						XElement outingElement = new XElement(s_namespace + "Outing");
						outingElement.Add(new XAttribute("Caption", firstOuting.Outings[i].Caption));
						if (exportMultipleOutings)
						{
							// Table i must be an OutingInfoTable for outing i, or the cast throws.
							Dictionary<string, string> propertyValues = ((OutingInfoTable)tables[i]).Properties;
							XElement outingPropertiesElement = new XElement(s_namespace + "Properties");
							foreach (KeyValuePair<string, string> propertyValue in propertyValues)
							{
								outingPropertiesElement.Add(
									new XElement(s_namespace + "Property",
										new XAttribute("Name", propertyValue.Key),
										new XAttribute("Value", propertyValue.Value)));
							}
							outingElement.Add(outingPropertiesElement);
						}

						string[] regions = firstOuting.GetRegions(firstOutingCells, i, out string regionType);
						XElement regionsElement = new XElement(s_namespace + "Regions");
						// The Type attribute is left off when there are no region header rows.
						if (string.IsNullOrEmpty(regionType) == false)
						{
							regionsElement.Add(new XAttribute("Type", regionType));
						}
						// Region ids count from 0 and are reused below as each Result's Region
						// value.
						int j = 0;
						foreach (string region in regions)
						{
							regionsElement.Add(
								new XElement(s_namespace + "Region",
									new XAttribute("Id", j),
									new XAttribute("Name", region)));
							++j;
						}
						outingElement.Add(regionsElement);

						// results is indexed [region, metric], so results[j, k] is region j of
						// metric k.
						string[,] results = firstOuting.GetMetrics(firstOutingCells, i, out MetricNameCell[] metricNames);
						XElement metricsElement = new XElement(s_namespace + "Metrics");
						int k = 0;
						foreach (MetricNameCell metricName in metricNames)
						{
							XElement metricElement = new XElement(s_namespace + "Metric",
								new XAttribute("Name", metricName.Name),
								new XAttribute("Unit", metricName.Unit));
							// Writes one Result per region, whose Region attribute matches the
							// Region Id written above.
							for (j = 0; j < regions.Length; ++j)
							{
								metricElement.Add(
									new XElement(s_namespace + "Result",
										new XAttribute("Region", j),
										new XAttribute("Value", results[j, k])));
							}
							metricsElement.Add(metricElement);
							++k;
						}
						outingElement.Add(metricsElement);

						rootElement.Add(outingElement);
						progress += progressPerOuting;
						progressFeedback(progress);
					}
					xdoc.Add(rootElement);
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
								xdoc.Save(streamWriter);
							}
							success = true;
						}
						catch (Exception e) when (e is IOException || e is DirectoryNotFoundException || e is UnauthorizedAccessException)
						{
							// Only these file errors become a false result with their message; any
							// other exception reaches the caller.
							errorMessage = e.Message;
						}
					}
					else
					{
						// Clipboard path: the document text goes out without writing a file, and
						// filePath is not used.
						Table.CopyToClipboard(xdoc.ToString());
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

		/// <summary>
		/// Calls to this method are compiled only into DEBUG builds. It loads the schema embedded
		/// under the given resource name, validates the document against it, and prints each
		/// problem to the console instead of throwing.
		/// </summary>
		[System.Diagnostics.Conditional("DEBUG")]
		private static void ValidateXml(XDocument xdoc)
		{
			const string c_schemaResourceName = "DordaVio.Toolbox.Metrics.Export.MetricsExport.xsd";

			string schemaText;
			using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(c_schemaResourceName))
			{
				using (StreamReader sr = new StreamReader(stream))
				{
					schemaText = sr.ReadToEnd();
				}
			}
			XmlSchemaSet xmlSchemaSet = new XmlSchemaSet();
			xmlSchemaSet.Add(s_namespace.NamespaceName, XmlReader.Create(new StringReader(schemaText)));
			xdoc.Validate(xmlSchemaSet, new ValidationEventHandler((o, e) =>
				{
					Console.WriteLine("{0}", e.Message);
				}));
		}
	}
}
