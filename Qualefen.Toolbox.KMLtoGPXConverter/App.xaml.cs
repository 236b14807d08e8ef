using System.Windows;

namespace Qualefen.Toolbox.KMLtoGPXConverter {
	/// <summary>
	/// The converter program: it opens the main window, whose view model does the work.
	/// </summary>
	public partial class App : Application {
		}
	}
