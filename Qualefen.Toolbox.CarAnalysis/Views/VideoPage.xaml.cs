/*
 * Video page whose view model Unity injects through the ViewModel setter; the setter stores it as
 * DataContext and the getter casts it back.
 */
using Qualefen.Toolbox.CarAnalysis.ViewModels;
using Qualefen.Toolbox.Infrastructure;
using Qualefen.Toolbox.Infrastructure.Controls;
using Microsoft.Practices.Unity;


namespace Qualefen.Toolbox.CarAnalysis.Views
{
	[SynchronizesData]
	[DisplaysTimeRegions]
	public partial class VideoPage : UserControlWithTitle
	{
		#region Constructor

		public VideoPage()
		{
			InitializeComponent();
		}

		#endregion

		#region ViewModel

		[Dependency]
		public VideoPageViewModel ViewModel
		{
			get { return (VideoPageViewModel)DataContext; }
			set { DataContext = value; }
		}

		#endregion
	}
}
