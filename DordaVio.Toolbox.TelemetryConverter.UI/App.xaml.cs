using System;
using System.Linq;
using System.Windows;
using DordaVio.Diagnostics;

namespace DordaVio.Toolbox.TelemetryConverter.UI
{
	/// <summary>
	/// Starts the converter: <c>[settings file] [/autostart]</c>. A settings file given on the command
	/// line is opened, and with /autostart the conversion starts once it has loaded without errors.
	/// </summary>
	public partial class App : Application
	{
		private const string s_source = "App";
		private XmlLogWriter m_logWriter;
		private MainWindowViewModel m_viewModel;

		protected override void OnStartup(StartupEventArgs e)
		{
			base.OnStartup(e);

			m_logWriter = new XmlLogWriter(ApplicationInfo.Title, true);
			Log.Start();
			Log.Add(Severity.Information, s_source, "Application started");

			var settingsFile = e.Args.FirstOrDefault(a => !a.StartsWith("/", StringComparison.Ordinal));
			var autoStart = e.Args.Contains("/autostart", StringComparer.OrdinalIgnoreCase);

			m_viewModel = new MainWindowViewModel(settingsFile, autoStart);
			MainWindow = new MainWindow { DataContext = m_viewModel };
			MainWindow.Show();
		}

		protected override void OnExit(ExitEventArgs e)
		{
			m_viewModel?.Dispose();

			Log.Add(Severity.Information, s_source, "Application closed");
			Log.End();
			m_logWriter?.Dispose();

			base.OnExit(e);
		}
	}
}
