/*
 * A titled page that receives its view model from the Unity container through the ViewModel
 * property and keeps it only as the control's DataContext.
 */
using Qualefen.Toolbox.CarAnalysis.ViewModels;
using Qualefen.Toolbox.Infrastructure;
using Qualefen.Toolbox.Infrastructure.Controls;
using Microsoft.Practices.Unity;

namespace Qualefen.Toolbox.CarAnalysis.Views
{
    [DisplaysTimeRegions]
    [ComparesDataValues]
    [SynchronizesData]
    public partial class CornersPage : UserControlWithTitle
    {
        public CornersPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Unity sets this after construction. The getter casts DataContext, so it returns null
        /// before injection.
        /// </summary>
        [Dependency]
        public CornersPageViewModel ViewModel
        {
            get { return (CornersPageViewModel)DataContext; }
            set { DataContext = value; }
        }
    }
}
