/*
 * Code-behind for a titled updates view whose view model lives in DataContext. Unity fills
 * ViewModel during build-up through the Dependency attribute, and setting it assigns DataContext
 * for the XAML bindings.
 */
using System.IO.IsolatedStorage;
using System.Security.Principal;
using System.Windows;
using System.Windows.Controls;
using Qualefen.Toolbox.ViewModels;
using Qualefen.Toolbox.Infrastructure.Controls;
using DordaVio.Toolbox.Integration;
using Microsoft.Practices.Unity;

namespace Qualefen.Toolbox.Views
{
    /// <summary>
    /// Interaction logic for UpdatesView.xaml
    /// </summary>
    public partial class UpdatesView
        : UserControlWithTitle
    {
        public UpdatesView()
        {
            InitializeComponent();
        }

        [Dependency]
        public UpdatesViewModel ViewModel
        {
            // The cast throws if DataContext holds any other non-null type.
            get { return (UpdatesViewModel)DataContext; }
            set { DataContext = value; }
        }
    }
}
