/*
 * Opens the outing management panel on a chosen tab. Execute selects the tab on the open-outings
 * view model, asks the region manager to navigate OutingManagementRegion to OpenOutingsView, then
 * runs the panel toggle if the panel is hidden. The command can execute only when all three
 * dependencies are present and the panel is either visible or its toggle can run. It re-raises
 * CanExecuteChanged whenever the toggle's executability changes. Through ICommand it takes an
 * OpenOutingType parameter.
 */
using System;
using System.Windows.Input;

using Microsoft.Practices.Prism.Regions;

using Qualefen.Toolbox.ViewModels;
using Qualefen.Toolbox.Views;

namespace Qualefen.Toolbox.Commands
{
    public class NavigateToOpenOutingUICommand
        : ICommand
    {
        public NavigateToOpenOutingUICommand(IRegionManager regionManager, IMainViewNavigation mainViewNavigation, OpenOutingsViewModel openOutingsViewModel)
        {
            this.m_regionManager = regionManager;
            this.m_mainViewNavigation = mainViewNavigation;
            this.m_openOutingsVM = openOutingsViewModel;

            // Re-evaluates this command whenever the panel toggle's executability changes.
            if (this.m_mainViewNavigation != null)
            {
                this.m_mainViewNavigation.ToggleOutingManagement.CanExecuteChanged += (sender, e) => this.RaiseCanExecuteChanged();
            }

            if (this.CanExecute)
            {
                RaiseCanExecuteChanged();
            }
        }

        public bool CanExecute
        {
            get
            {
                // False if any dependency is null; otherwise true when the panel is visible, or
                // when it is hidden but the toggle can run. Example: a hidden panel with a toggle
                // that cannot execute gives false.
                return (this.m_regionManager != null && this.m_mainViewNavigation != null && this.m_openOutingsVM != null
                   && (this.m_mainViewNavigation.IsOutingManagementVisible || this.m_mainViewNavigation.ToggleOutingManagement.CanExecute()));
            }
        }

        public void Execute(OpenOutingType showUiForOuting)
        {
            // Does nothing when CanExecute is false, so a direct call never reaches a null
            // dependency.
            if (this.CanExecute)
            {
                this.m_openOutingsVM.SelectTab(showUiForOuting);

                this.m_regionManager.RequestNavigate("OutingManagementRegion", typeof(OpenOutingsView).Name);

                // The toggle runs only when the panel is hidden; an already visible panel is left
                // as it is.
                if (!this.m_mainViewNavigation.IsOutingManagementVisible)
                {
                    this.m_mainViewNavigation.ToggleOutingManagement.Execute();
                }
            }
        }

        #region ICommand interface

        public event System.EventHandler CanExecuteChanged;

        void ICommand.Execute(object parameter)
        {
            // A null parameter also fails this type test and throws.
            if (!(parameter is OpenOutingType))
            {
                throw new System.ArgumentException("parameter is null or not of type " + typeof(OpenOutingType).Name);
            }

            OpenOutingType showReplayUi = (OpenOutingType)parameter;
            this.Execute(showReplayUi);
        }

        bool ICommand.CanExecute(object parameter)
        {
            // The parameter is ignored; executability does not depend on which tab is requested.
            return this.CanExecute;
        }

        private void RaiseCanExecuteChanged()
        {
            if (this.CanExecuteChanged != null)
            {
                this.CanExecuteChanged(this, System.EventArgs.Empty);
            }
        }

        #endregion

        #region Fields

        private readonly IRegionManager m_regionManager;
        private readonly IMainViewNavigation m_mainViewNavigation;
        private readonly OpenOutingsViewModel m_openOutingsVM;

        #endregion
    }
}
