/*
 * Code-behind for a titled view: Unity injects the view model into DataContext, and password edits
 * are pushed to it from the change handler.
 */
using System.Windows;
using Microsoft.Practices.Unity;
using Qualefen.Toolbox.ViewModels;
using Qualefen.Toolbox.Infrastructure.Controls;
namespace Qualefen.Toolbox.Views
{
    /// <summary>
    /// Interaction logic for Accounts.xaml
    /// </summary>
    public partial class AccountsView : UserControlWithTitle
    {
        public AccountsView()
        {
			InitializeComponent();
        }

		private void QualefenLivePassword_PasswordChanged(object sender, RoutedEventArgs e)
		{
			// PasswordBox exposes no bindable password, so each change copies SecurePassword into
			// the view model by hand.
			ViewModel.QualefenLivePassword = QualefenLivePassword.SecurePassword;
		}

        [Dependency]
        public AccountsViewModel ViewModel
        {
            get { return (AccountsViewModel)DataContext; }
            set { DataContext = value; }
        }
   }
}
