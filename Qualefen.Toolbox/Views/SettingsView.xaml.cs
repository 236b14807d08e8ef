using System.Windows;
using System.Windows.Input;
using Microsoft.Practices.Unity;
using Qualefen.Toolbox.ViewModels;
using Qualefen.Toolbox.Infrastructure.Controls;
using DordaVio;
using System.Windows.Controls;
using Qualefen.Toolbox.Infrastructure;

namespace Qualefen.Toolbox.Views
{
	/// <summary>
	/// Interaction logic for SettingsView.xaml
	/// </summary>
	public partial class SettingsView : UserControlWithTitle
	{
		public SettingsView()
		{
			this.InitializeComponent();
			// Focus is set on Loaded because elements cannot take focus before they are in the
			// visual tree.
			this.Loaded += (sender, e) =>
			{
				// Moves keyboard focus to the radio button that matches the current scheme.
				switch (ViewModel.UnitScheme)
				{
				case UnitScheme.Auto:
					UnitScheme_AutoRadioButton.Focus();
					break;

				case UnitScheme.Metric:
					UnitScheme_MetricRadioButton.Focus();
					break;

				case UnitScheme.US:
					UnitScheme_USRadioButton.Focus();
					break;

				case UnitScheme.UK:
					UnitScheme_UKRadioButton.Focus();
					break;

				// A scheme added to the enum without a matching case lands here and throws on
				// load.
				default:
					throw new UnexpectedEnumValueException("ViewModel.ActiveUnitScheme", (int)ViewModel.ActiveUnitScheme, typeof(UnitScheme));
				}
			};
		}

		[Dependency]
		public SettingsViewModel ViewModel
		{
			get { return (SettingsViewModel)DataContext; }
			set { DataContext = value; }
		}

		private void regionsListView_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Space || e.Key == Key.Return)
			{
				// For some reason, visibility gets toggled by the built-in space/enter handler, even though we don't declare it in the xaml,
				// so we have to avoid it here.
				TrackRegionViewModel r = (TrackRegionViewModel)regionsListView.SelectedValue;
				// With no selection the key is left unhandled, so the list's default handling
				// still runs.
				if (r != null)
				{
					e.Handled = true;
					r.Visible = !r.Visible; 
				}
			}
		}
	}
}
