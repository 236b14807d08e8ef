using System;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace DordaVio.Toolbox.TelemetryConverter.UI
{
	/// <summary>
	/// The converter's main window view model: its update channel, log source and about-box image.
	/// </summary>
	public sealed class MainWindowViewModel : BaseMainWindowViewModel
	{
		private static readonly ImageSource s_aboutBoxImage = new BitmapImage(new Uri("pack://application:,,,/src/AboutBox.png"));

		public MainWindowViewModel(string settingsFile, bool autoStart)
			: base("Toolbox Telemetry Converter", "TelemetryConverter", nameof(MainWindowViewModel))
		{
			Init(settingsFile, autoStart);
		}

		protected override ImageSource AboutBoxImage => s_aboutBoxImage;
	}
}
