/*
 * Finds the output converter types once, in the static constructor. It loads DLLs from a
 * Converters folder beside the executing assembly and collects the types listed in each one's
 * assembly-level TelemetryOutputsAttribute. The result is exposed as Values, which RestrictTo can
 * later narrow to one named type.
 */
using DordaVio.Diagnostics;
using Qualefen.Infrastructure;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Reflection;

namespace DordaVio.Toolbox.TelemetryConverter.Output
{
	[AttributeUsage(AttributeTargets.Assembly)]
	public sealed class TelemetryOutputsAttribute : TypesAttribute
	{
		public TelemetryOutputsAttribute(params Type[] types) : 
			base(types)
		{
		}
	}

	public static class TelemetryOutputs
	{
		private const string s_dllFileFilter = "*.dll";

		private static readonly string s_convertersFolder = "Converters";

		private const string s_source = "TelemetryOutputs";

		static TelemetryOutputs()
		{
			List<ConverterType> values = new List<ConverterType>();

			bool isOnQualefenDomain = QualefenDomain.IsOnQualefenDomain;

			foreach (string path in Directory.EnumerateFiles(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), s_convertersFolder), s_dllFileFilter))
			{
				// When QualefenDomain.IsOnQualefenDomain is false, only the DataAccess converter
				// DLL is loaded; otherwise every DLL in the folder is tried.
				if (isOnQualefenDomain || string.Equals(Path.GetFileName(path), "DordaVio.Toolbox.TelemetryConverter.DataAccess.dll", StringComparison.OrdinalIgnoreCase))
				{
					Assembly assembly = null;

					// A DLL that fails to load is logged as a warning with its exception and
					// skipped, so one bad file does not stop discovery.
					try
					{
						assembly = Assembly.LoadFrom(path);
					}
					catch (Exception e)
					{
						Log.Add(Severity.Warning, s_source, "Failed to load assembly \"" + path + "\"");
						Log.Add(s_source, e);
					}

					if (assembly != null)
					{
						foreach (TelemetryOutputsAttribute attribute in assembly.GetCustomAttributes<TelemetryOutputsAttribute>())
						{
							values.AddRange(attribute.Types);
						}
					}
				}
			}

			Values = values;
		}

		public static IEnumerable<ConverterType> Values { get; private set; }

		public static void RestrictTo(string name)
		{
			var type = Values.SingleOrDefault(i => i.Name == name);

			// An unknown name leaves Values empty, and more than one type with that name makes
			// SingleOrDefault throw.
			Values = type == null ? Enumerable.Empty<ConverterType>() : new[] { type };
		}
	}
}
