/*
 * Window whose XAML bindings resolve against a ProductViewModel that wraps the product passed in.
 */
using Qualefen.SoftwareLicensing;
using Qualefen.SoftwareLicensing.Configuration.ViewModels;
using Qualefen.UI.Controls;

namespace Qualefen.SoftwareLicensing.Configuration.Views
{
	/// <summary>
	///     Interaction logic for ProductSeatInfoDialog.xaml
	/// </summary>
	public partial class ProductSeatInfoDialog : ModernWindow
	{
		public ProductSeatInfoDialog(Product productToView)
		{
			InitializeComponent();
			// Setting DataContext after InitializeComponent lets the loaded bindings read this
			// view model.
			DataContext = new ProductViewModel(productToView);
		}
	}
}
