/*
 * Code-behind for a titled tracks view whose view model lives in DataContext. The Unity Dependency
 * attribute lets the container fill ViewModel when it builds the view, and setting it assigns
 * DataContext for the XAML bindings.
 */
using System.IO.IsolatedStorage;
using System.Runtime.CompilerServices;
using System.Security.Principal;
using System.Windows;
using System.Windows.Controls;
using DordaVio.DataAnalysis;
using Qualefen.Toolbox.ViewModels;
using Qualefen.Toolbox.Infrastructure.Controls;
using DordaVio.Toolbox.Integration;
using Microsoft.Practices.Unity;

namespace Qualefen.Toolbox.Views
{
    /// <summary>
    /// Interaction logic for TracksView.xaml
    /// </summary>
    public partial class TracksView
        : UserControlWithTitle
    {
        public TracksView()
        {
            InitializeComponent();
        }

        [Microsoft.Practices.Unity.Dependency]
        public TracksViewModel ViewModel
        {
            // The cast throws if DataContext holds any other non-null type.
            get { return (TracksViewModel)DataContext; }
            set { DataContext = value; }
        }
    }
}
