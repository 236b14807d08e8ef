using Qualefen.Toolbox.Commands;
using Microsoft.Practices.Prism.Commands;

namespace Qualefen.Toolbox.ViewModels
{
    /// <summary>
    /// This interface identifies view models that support navigation around the 'big' UI
    /// choices that have an influence on what data is used.
    /// </summary>
    public interface IMainViewNavigation
    {
        /// <summary>
        /// True if the outing management is currently selected, false otherwise.
        /// </summary>
        bool IsOutingManagementVisible { get; }
        /// <summary>
        /// Command for toggling between the outing management and analysis displays.
        /// </summary>
        DelegateCommand ToggleOutingManagement { get; }
        /// <summary>
        /// Command for going directly to the open outing dialog.
        /// </summary>
        NavigateToOpenOutingUICommand NavigateToOpenOutingUICommand { get; }
        /// <summary>
        /// Identifies whether the control can be used to go back to the main view.
        /// </summary>
        bool CanShowMainView { get; }
    }
}
