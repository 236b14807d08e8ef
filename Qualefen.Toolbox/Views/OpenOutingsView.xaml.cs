/*
 * Code-behind for a titled view: Unity injects the view model as a property, stored as DataContext
 * so XAML bindings resolve against it.
 */
using Microsoft.Practices.Unity;
using Qualefen.Toolbox.Infrastructure.Controls;
using Qualefen.Toolbox.ViewModels;

namespace Qualefen.Toolbox.Views
{
	/// <summary>
	/// Interaction logic for OpenOutingsView.xaml
	/// </summary>
	public partial class OpenOutingsView : UserControlWithTitle
	{
		public OpenOutingsView()
		{
			this.InitializeComponent();
		}

	   [Dependency]
		public OpenOutingsViewModel ViewModel
		{
			get { return (OpenOutingsViewModel)DataContext; }
			set { DataContext = value; }
		}
	}
}
