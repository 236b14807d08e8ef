/*
 * Binds the subscription activation confirmation view model as data context and closes the window
 * when the view model raises DialogCloseRequested.
 */
using System;
using System.Windows;
using Qualefen.SoftwareLicensing.Configuration.Models;
using Qualefen.SoftwareLicensing.Configuration.ViewModels;
using Qualefen.SoftwareLicensing.WelcomeDialog;

namespace Qualefen.SoftwareLicensing.Configuration.Views
{
    /// <summary>
    /// Closes when its view model asks to.
    /// </summary>
    public partial class SubscriptionActivationConfirmationDialog : Window
    {
        private readonly SubscriptionActivationConfirmationViewModel m_viewModel;

        internal SubscriptionActivationConfirmationDialog(SubscriptionActivationConfirmationViewModel viewModel)
        {
            InitializeComponent();
            m_viewModel = viewModel ?? throw new ArgumentNullException(nameof(viewModel));
            m_viewModel.DialogCloseRequested += ViewModel_DialogCloseRequested;
            DataContext = m_viewModel;
        }

        /// <summary>
        /// Either result, true or false, closes the window; the value is not read here.
        /// </summary>
        private void ViewModel_DialogCloseRequested(object sender, bool result)
        {
            Close();
        }
    }
}
