/*
 * Code-behind for a titled user control whose only logic is loading its XAML-defined content
 * through InitializeComponent.
 */
using Microsoft.Practices.Unity;
using Qualefen.Toolbox.Infrastructure.Controls;
using Qualefen.Toolbox.ViewModels;
namespace Qualefen.Toolbox.Views
{
	/// <summary>
	/// Interaction logic for AboutView.xaml.
	/// </summary>
	public partial class AboutView : UserControlWithTitle
	{
		public AboutView()
		{
			this.InitializeComponent();
		}
	}
}
