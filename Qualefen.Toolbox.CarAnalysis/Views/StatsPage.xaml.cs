/*
 * A titled statistics page whose view model is injected by Unity through the ViewModel property
 * and stored as its DataContext.
 */
using Qualefen.Toolbox.CarAnalysis.ViewModels;
using Qualefen.Toolbox.Infrastructure.Controls;
using Microsoft.Practices.Unity;

namespace Qualefen.Toolbox.CarAnalysis.Views
{
	public partial class StatsPage : UserControlWithTitle
	{
		public StatsPage()
		{
			InitializeComponent();
		}

		[Dependency]
		public StatsPageViewModel ViewModel
		{
			get { return (StatsPageViewModel)DataContext; }
			set { DataContext = value; }
		}
	}
}
