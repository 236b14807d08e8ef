/*
 * Code-behind for a titled page whose view model Unity injects through the ViewModel property,
 * which stores it as the control's DataContext.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Practices.Unity;
using Qualefen.Toolbox.CarAnalysis.ViewModels;
using Qualefen.Toolbox.Infrastructure;
using Qualefen.Toolbox.Infrastructure.Controls;

namespace Qualefen.Toolbox.CarAnalysis.Views
{
	///////////////////////////////////////////////////////////////////////////////
	/// <summary>
	/// This View contains the debug charts
	/// </summary>
	///////////////////////////////////////////////////////////////////////////////
	[SynchronizesData]
	[DisplaysTimeRegions]
	public partial class DebugPage : UserControlWithTitle
	{
		///////////////////////////////////////////////////////////////////////////
		/// <summary>
		/// Constructor
		/// </summary>
		///////////////////////////////////////////////////////////////////////////
		public DebugPage()
		{
			// Builds the XAML-defined elements; Unity property injection runs only after
			// construction, so DataContext is still unset here.
			InitializeComponent();
		}

		///////////////////////////////////////////////////////////////////////////
		/// <summary>
		/// Gets/sets the View data context viewmodel
		/// </summary>
		///////////////////////////////////////////////////////////////////////////
		[Dependency]
		public DebugPageViewModel ViewModel
		{
			get
			{
				// A null DataContext returns null, while a DataContext of another type throws
				// InvalidCastException.
				return (DebugPageViewModel)DataContext;
			}
			set
			{
				// Child elements inherit DataContext, so bindings across the page resolve against
				// this view model.
				DataContext = value;
			}
		}
	}
}
