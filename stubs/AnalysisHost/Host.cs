// The stand-in for the native analysis host: its part in finding the plug-ins (displays and
// configuration pages through DordaVio.Host's DotNetControlTypeLibrary, tools and export engines from the
// Tools and Export folders by their assembly attributes), its licence check, and opening a
// display, configuration page, tool or export engine over its ADM.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using AnalysisHost.Model;
using DordaVio.DataAnalysis;
using DordaVio.Toolbox;
using DordaVio.Toolbox.Displays;
using DordaVio.Toolbox.Export;
using DordaVio.Toolbox.Tools;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Unity;
using Qualefen.Toolbox;
using Qualefen.Toolbox.Infrastructure;
using ChannelPropertyFactory = DordaVio.DataAnalysis.ChannelPropertyFactory;
using Quantity = DordaVio.Quantity;
using Unit = DordaVio.Unit;
using UnitsDatabase = DordaVio.UnitsDatabase;

namespace AnalysisHost
{
	/// <summary>
	/// The host's side of the plug-ins over one ADM.
	/// </summary>
	internal sealed class Host
	{
		private readonly ADM m_adm;
		private readonly TextWriter m_out;
		private readonly Dictionary<string, Type> m_tools;
		private readonly Dictionary<string, Type> m_exportEngines;

		public Host(ADM adm, TextWriter output)
		{
			m_adm = adm;
			m_out = output;
			string baseDirectory = AppDomain.CurrentDomain.BaseDirectory;
			m_tools = Find<ContainsToolsAttribute, ToolAttribute>(Path.Combine(baseDirectory, "Tools"), typeof(ITool), a => a.Types, a => a.Name);
			m_exportEngines = Find<ContainsExportEnginesAttribute, ExportEngineAttribute>(Path.Combine(baseDirectory, "Export"), typeof(ExportEngine), a => a.Types, a => a.Name);
		}

		/// <summary>
		/// The native host reads its licence level from its dongle; the stand-in's dongle is absent,
		/// which its ADM reports as unlicensed: no level.
		/// </summary>
		public LicenseLevel Licence
		{
			get { return LicenseLevel.None; }
		}

		public void List()
		{
			m_out.WriteLine("Licence: {0} ({1}, {2})", Licence, m_adm.LicensingState, m_adm.StatusMessage);
			m_out.WriteLine("Displays:");
			foreach (DotNetControlTypeLibrary.DisplayTypeDescription display in DotNetControlTypeLibrary.DisplayTypeDescriptions)
			{
				m_out.WriteLine("  {0} [{1} licence, {2}] {3}", display.Name, display.RequiredLicense, display.PaneType, display.TypeName);
			}
			m_out.WriteLine("Configuration pages:");
			foreach (KeyValuePair<string, Assembly> page in DotNetControlTypeLibrary.ConfigurationPages)
			{
				m_out.WriteLine("  {0} {1}", PageName(page.Value.GetType(page.Key)), page.Key);
			}
			m_out.WriteLine("Tools:");
			foreach (KeyValuePair<string, Type> tool in m_tools)
			{
				m_out.WriteLine("  {0} {1}", tool.Key, tool.Value.FullName);
			}
			m_out.WriteLine("Export engines:");
			foreach (KeyValuePair<string, Type> engine in m_exportEngines)
			{
				m_out.WriteLine("  {0} {1}", engine.Key, engine.Value.FullName);
			}
		}

		/// <summary>
		/// Opens the named display in a ControlHost in a form, with the configuration pages its
		/// ConfigurationPageReference attributes name; null when it is refused or not found. The
		/// licence is checked from the Display attribute, before the display is created.
		/// </summary>
		public Form OpenDisplay(string name)
		{
			DotNetControlTypeLibrary.DisplayTypeDescription description = DotNetControlTypeLibrary.DisplayTypeDescriptions.FirstOrDefault(d => d.Name == name);
			if (description == null)
			{
				m_out.WriteLine("No display '{0}' was found.", name);
				return null;
			}
			if (description.RequiredLicense > Licence)
			{
				m_out.WriteLine("Display '{0}' needs a {1} licence; this host has none ({2}): refused.", name, description.RequiredLicense, m_adm.StatusMessage);
				return null;
			}
			if (description.PaneType != PaneType.Win32)
			{
				m_out.WriteLine("Display '{0}' is a WPF display, which does not run here.", name);
				return null;
			}
			return Show((Control)DotNetControlTypeLibrary.Displays[description.TypeName].CreateInstance(description.TypeName), name);
		}

		/// <summary>
		/// Hands a display its source over the first task and puts it in a ControlHost in a form.
		/// </summary>
		private Form Show(Control display, string name)
		{
			PropertyInfo source = display.GetType().GetProperty("Source");
			if (source.PropertyType.IsAssignableFrom(typeof(DisplaySource)))
			{
				source.SetValue(display, new DisplaySource { Source = m_adm, TaskIndex = 0 }, null);
			}
			else
			{
				source.SetValue(display, new SingleDataSelectionDisplaySource { Source = m_adm, TaskIndex = 0 }, null);
			}
			display.Dock = DockStyle.Fill;
			ControlHost host = new ControlHost { Dock = DockStyle.Fill, BackColor = ColorScheme.BackColor, ForeColor = ColorScheme.ForeColor, GridColor = ColorScheme.BorderColor };
			host.Controls.Add(display);
			Form form = new Form { Text = name };
			form.Controls.Add(host);
			((IDisplay)display).IsDisplayVisible = true;
			foreach (ConfigurationPageReferenceAttribute page in display.GetType().GetCustomAttributes(typeof(ConfigurationPageReferenceAttribute), false))
			{
				Form pageForm = OpenPage(page.Type, (IDisplay)display);
				if (pageForm != null)
				{
					pageForm.Owner = form;
					form.Shown += (sender, e) => pageForm.Show();
				}
			}
			return form;
		}

		/// <summary>
		/// Opens the named configuration page on the ADM, with no display.
		/// </summary>
		public Form OpenPage(string name)
		{
			foreach (KeyValuePair<string, Assembly> page in DotNetControlTypeLibrary.ConfigurationPages)
			{
				Type type = page.Value.GetType(page.Key);
				if (PageName(type) == name)
				{
					return OpenPage(type, null);
				}
			}
			m_out.WriteLine("No configuration page '{0}' was found.", name);
			return null;
		}

		private Form OpenPage(Type type, IDisplay display)
		{
			if (Environment.OSVersion.Platform != PlatformID.Win32NT)
			{
				// DordaVio.Toolbox.Displays's pages are built on DordaVio.Toolbox.Forms's controls, which measure and draw their text, theme
				// and scroll through Windows' own user32 and gdi32 (DordaVio.Toolbox.Forms's Filter, SkinScrollWnd,
				// BaseMultiSelectTreeView); Mono has neither.
				m_out.WriteLine("Configuration page '{0}' is built on controls that draw and scroll through Windows' user32 and gdi32, which Mono does not have: it opens on Windows only.", PageName(type));
				return null;
			}
			IConfigurationPage page = (IConfigurationPage)Activator.CreateInstance(type);
			type.GetProperty("Source").SetValue(page, new ConfigurationPageSource { Source = m_adm }, null);
			page.Control = display;
			((Control)page).Dock = DockStyle.Fill;
			Form form = new Form { Text = PageName(type) };
			form.Controls.Add((Control)page);
			page.IsVisible = true;
			return form;
		}

		/// <summary>
		/// Makes the named tool for each data selection of the first task, joins its data to the
		/// data selection and reports its channels (with their sample counts and ranges), event
		/// sets (with their event counts), metrics (with their values) and commands.
		/// </summary>
		public bool OpenTool(string name)
		{
			return Open(m_tools, "tool", name);
		}

		public bool OpenExportEngine(string name)
		{
			return Open(m_exportEngines, "export engine", name);
		}

		private bool Open(Dictionary<string, Type> types, string kind, string name)
		{
			Type type;
			if (!types.TryGetValue(name, out type))
			{
				m_out.WriteLine("No {0} '{1}' was found.", kind, name);
				return false;
			}
			GiveAppContainer();
			Task task = m_adm.Tasks[0];
			for (int i = 0; i < task.DataSelections.Count; i++)
			{
				HostDataSelection dataSelection = (HostDataSelection)task.DataSelections[i];
				ITool tool = (ITool)Activator.CreateInstance(type);
				tool.ADM = m_adm;
				dataSelection.AddDataFactories(tool);
				m_out.WriteLine("{0} '{1}' on {2}:", kind, name, dataSelection.Caption);
				IDataFactory<QuantifiedName, Channel, IDataBlocks> channels = tool as IDataFactory<QuantifiedName, Channel, IDataBlocks>;
				IDataFactory<string, EventSet, IList<Event>> eventSets = tool as IDataFactory<string, EventSet, IList<Event>>;
				IDataFactory<QuantifiedName, Metric, Scalar> metrics = tool as IDataFactory<QuantifiedName, Metric, Scalar>;
				Write("Channels", channels?.Keys.Select(k => Describe(k, channels.GetData(k))));
				Write("Event sets", eventSets?.Keys.Select(k => string.Format("{0}: {1} events", k, eventSets.GetData(k).Count)));
				Write("Metrics", metrics?.Keys.Select(k => Describe(metrics.GetData(k))));
				Write("Commands", tool.Commands?.SelectMany(g => g.Commands).Select(c => c.Name));
				Write("Data selection commands", tool.DataSelectionCommands?.SelectMany(g => g.Commands).Select(c => c.Name));
			}
			return true;
		}

		/// <summary>
		/// Qualefen.Toolbox.AnalysisTool's tool runs inside the Toolbox app, whose container holds what its maths resolve:
		/// the channel alias resolver, the map settings and the map data (as Qualefen.Toolbox's Bootstrapper and
		/// CoreModule register them). The host gives the same, with no aliases and no map.
		/// </summary>
		private static void GiveAppContainer()
		{
			if (PrismUnityContainer.Instance == null)
			{
				UnityContainer container = new UnityContainer();
				container.RegisterInstance(new ChannelAliasResolver());
				container.RegisterInstance<IMapSettings>(new MapSettings());
				container.RegisterInstance(new MapDataProvider(new EventAggregator()));
				PrismUnityContainer.Instance = container;
			}
		}

		private void Write<T>(string what, IEnumerable<T> items)
		{
			List<T> list = items == null ? new List<T>() : items.ToList();
			m_out.WriteLine("  {0}:{1}", what, list.Count == 0 ? " -" : string.Empty);
			foreach (T item in list)
			{
				m_out.WriteLine("    {0}", item);
			}
		}

		/// <summary>
		/// A channel's samples: their number and range, in its display unit (the Unit of its
		/// channel properties; the model holds SI).
		/// </summary>
		private string Describe(QuantifiedName name, Channel channel)
		{
			PropertySet properties = m_adm.ChannelProperties[name];
			object unit = properties == null ? null : properties.GetPropertyValue(ChannelPropertyFactory.GetStandardPropertyDisplayName(StandardChannelProperty.Unit));
			object userUnit = properties == null ? null : properties.GetPropertyValue(ChannelPropertyFactory.GetStandardPropertyDisplayName(StandardChannelProperty.UserUnit));
			bool convert = unit is Unit && name.Quantity != Quantity.UserType && UnitsDatabase.Instance.IsValidUnit(name.Quantity, (Unit)unit);
			List<double> values = new List<double>();
			foreach (DataBlock block in channel.Data)
			{
				values.AddRange(block.Values.Where(v => !double.IsNaN(v)).Select(v => convert ? UnitsDatabase.Instance.Convert(v, name.Quantity, Unit.SI, (Unit)unit) : v));
			}
			return values.Count == 0
				? string.Format("{0}: no samples", name.Name)
				: string.Format("{0}: {1} samples, {2:0.###} to {3:0.###} {4}", name.Name, values.Count, values.Min(), values.Max(), convert ? userUnit : string.Empty).TrimEnd();
		}

		/// <summary>
		/// A metric's value over the data selection, in its unit (named by its user unit, else by the
		/// units database).
		/// </summary>
		private static string Describe(Metric metric)
		{
			string unit = metric.UnitString;
			if (unit.Length == 0 && metric.Quantity != Quantity.UserType && UnitsDatabase.Instance.IsValidUnit(metric.Quantity, metric.Unit))
			{
				unit = UnitsDatabase.Instance.UnitAbbr(metric.Quantity, metric.Unit);
			}
			return string.Format("{0} = {1} {2}", metric.Label, metric.GetDisplayValue(metric.Data).ToString(metric.FormatString), unit).TrimEnd();
		}

		private static string PageName(Type type)
		{
			return ((ConfigurationPageAttribute)type.GetCustomAttributes(typeof(ConfigurationPageAttribute), false)[0]).Name;
		}

		/// <summary>
		/// The plug-in types of a folder's assemblies, by name: each assembly lists them in one
		/// assembly attribute, and each must carry one item attribute and derive from the base.
		/// Only the attributes are read (some assemblies hold types that cannot load here).
		/// </summary>
		private static Dictionary<string, Type> Find<TContains, TItem>(string folder, Type baseType, Func<TContains, IEnumerable<Type>> types, Func<TItem, string> name)
			where TContains : Attribute
			where TItem : Attribute
		{
			Dictionary<string, Type> found = new Dictionary<string, Type>();
			if (!Directory.Exists(folder))
			{
				return found;
			}
			foreach (string file in Directory.GetFiles(folder, "*.dll"))
			{
				Assembly assembly;
				try
				{
					assembly = Assembly.LoadFrom(file);
				}
				catch (Exception e) when (e is IOException || e is BadImageFormatException || e is System.Security.SecurityException)
				{
					continue;
				}
				object[] contains = assembly.GetCustomAttributes(typeof(TContains), true);
				if (contains.Length != 1)
				{
					continue;
				}
				foreach (Type type in types((TContains)contains[0]))
				{
					object[] item = type.GetCustomAttributes(typeof(TItem), false);
					if (item.Length == 1 && baseType.IsAssignableFrom(type) && !found.ContainsKey(name((TItem)item[0])))
					{
						found.Add(name((TItem)item[0]), type);
					}
				}
			}
			return found;
		}
	}
}
