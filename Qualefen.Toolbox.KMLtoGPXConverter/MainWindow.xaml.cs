/*
 * Builds the window and binds it to a view model that keeps the window as dialog owner.
 */
using System.Windows.Controls;
using Qualefen.UI.Controls;

namespace Qualefen.Toolbox.KMLtoGPXConverter {
	public partial class MainWindow : ModernWindow {
		public MainWindow() {
			this.InitializeComponent();
			DataContext = new MainWindowViewModel(this);
			}
		}
	}
