/*
 * A WPF command that navigates the "OutingManagementRegion" to the view named after TView through
 * Prism, then makes the outing management area visible if it is hidden. Its availability follows
 * the main view's ToggleOutingManagement command: the constructor subscribes to that command's
 * CanExecuteChanged and re-raises it as this command's own event.
 */
#region Using directives

using Qualefen.Toolbox.Views;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Regions;
using System;
using Qualefen.Toolbox.ViewModels;

#endregion

namespace Qualefen.Toolbox.Commands {
    /// <summary>
    /// The navigation target is typeof(TView).Name, the bare class name without namespace.
    /// </summary>
    public class NavigateToOutingManagementViewCommand<TView> : System.Windows.Input.ICommand {
        /// <summary>
        /// Raised when the ability to execute the command changes.
        /// </summary>
        public event EventHandler CanExecuteChanged;

        private readonly IRegionManager m_regionManager;
        private readonly IMainViewNavigation m_mainViewNavigation;
        private readonly EventHandler m_toggleOutingCanExecuteChangedHandler;

        public NavigateToOutingManagementViewCommand(IRegionManager regionManager, IMainViewNavigation mainViewNavigation) {
            if (regionManager == null) {
                throw new ArgumentNullException("regionManager");
            }
            if (mainViewNavigation == null) {
                throw new ArgumentNullException("mainViewNavigation");
            }

            m_regionManager = regionManager;
            m_mainViewNavigation = mainViewNavigation;

            m_toggleOutingCanExecuteChangedHandler = new EventHandler(ToggleOutingManagement_CanExecuteChanged);
            m_mainViewNavigation.ToggleOutingManagement.CanExecuteChanged += m_toggleOutingCanExecuteChangedHandler;

            if (CanExecute) {
                RaiseCanExecuteChanged();
            }
        }

        public bool CanExecute {
            // True while the area is already shown, or while it is hidden but the toggle can run.
            // For example, if the area is hidden and the toggle cannot execute, the result is
            // false.
            get { return m_regionManager != null && m_mainViewNavigation != null && (m_mainViewNavigation.IsOutingManagementVisible || m_mainViewNavigation.ToggleOutingManagement.CanExecute()); }
        }

        /// <summary>
        /// Executes the command.
        /// </summary>
        public virtual void Execute() {
            m_regionManager.RequestNavigate("OutingManagementRegion", typeof(TView).Name);

            // The toggle runs only while the area is hidden, so executing this command twice
            // leaves the area visible.
            if (!m_mainViewNavigation.IsOutingManagementVisible) {
                m_mainViewNavigation.ToggleOutingManagement.Execute();
            }
        }
        #region ICommand Members

        /// <summary>
        /// The command parameter is ignored by both interface members.
        /// </summary>
        void System.Windows.Input.ICommand.Execute(object parameter) {
            Execute();
        }

        bool System.Windows.Input.ICommand.CanExecute(object parameter) {
            return CanExecute;
        }

        #endregion

        private void RaiseCanExecuteChanged() {
            if (CanExecuteChanged != null) {
                CanExecuteChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Re-raised with this command, not the toggle, as the sender.
        /// </summary>
        private void ToggleOutingManagement_CanExecuteChanged(object sender, EventArgs e) {
            RaiseCanExecuteChanged();
        }
    }
}
