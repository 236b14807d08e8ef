/*
 * Swaps the chart's channel list between two string collections kept in the control's resources
 * when either checkbox is checked, ignoring checks that arrive before the template is applied.
 */
using System.Windows;
using System.Windows.Controls;
using Qualefen.Toolbox.Controls;
using DordaVio.Toolbox;
using Qualefen.UI;

namespace Qualefen.Toolbox.CarAnalysis.Views
{
	/// <summary>
	/// Interaction logic for DebugPageGpsLagView.xaml
	/// </summary>
	public partial class DebugPageGpsLagView : UserControl
	{
		/// <summary>
		/// Set in OnApplyTemplate; until then the Checked handlers do nothing, so checks raised
		/// earlier, such as during InitializeComponent, leave Chart untouched.
		/// </summary>
		private bool m_isLoaded;

		public DebugPageGpsLagView()
		{
			InitializeComponent();
		}

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();
			m_isLoaded = true;
		}
		
		private void CheckBoxChannelGroup1_Checked(object sender, RoutedEventArgs e)
		{
			// The cast throws if the resource holds anything other than an
			// ObservableStringCollection.
			if (m_isLoaded)
				Chart.Channels = (ObservableStringCollection)this.Resources["ChannelGroup1"];
		}

		private void CheckBoxChannelGroup2_Checked(object sender, RoutedEventArgs e)
		{
			if (m_isLoaded)
				Chart.Channels = (ObservableStringCollection)this.Resources["ChannelGroup2"];
		}
	}
}
