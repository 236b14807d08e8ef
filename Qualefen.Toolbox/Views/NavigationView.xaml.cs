/*
 * Code-behind that forwards three Unity-injected dependencies to the navigator control from its
 * XAML, keeping no state of its own.
 */
using System.Windows;


using Qualefen.Toolbox.Controls;
using Qualefen.Toolbox.Models;
using Qualefen.Toolbox.ViewModels;

using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Unity;



namespace Qualefen.Toolbox.Views
{
	/// <summary>
	/// Interaction logic for NavigationView.xaml
	/// </summary>
	public partial class NavigationView : System.Windows.Controls.UserControl
	{
		public NavigationView()
		{
			InitializeComponent();
		}


		[Dependency]
		public CurrentTimeRegionsViewModel CurrentTimeRegions
		{
			// The setter hands the navigator the view model's Model, while this getter casts the
			// navigator's value back with as, giving null when that value is not this view-model
			// type.
			get { return navigator.CurrentTimeRegions as CurrentTimeRegionsViewModel; }
			set { navigator.CurrentTimeRegions = value.Model; }
		}

		[Dependency]
		public DatumTimeRegionsViewModel DatumTimeRegions
		{
			get { return navigator.DatumTimeRegions as DatumTimeRegionsViewModel; ;  }
			set { navigator.DatumTimeRegions = value.Model;  }
		}

		[Dependency]
		public ITrackMapModel TrackMapModel
		{
			get { return navigator.TrackMapModel; }
			set { navigator.TrackMapModel = value; }
		}
	}
}
