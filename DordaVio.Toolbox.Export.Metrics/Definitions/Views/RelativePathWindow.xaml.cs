/*
 * Window for editing a metrics relative path through a RelativePathViewModel that is both its
 * DataContext and its source of state. OK applies the view model's changes and Cancel discards
 * them; both then close the window. The OK command is re-queried whenever the view model raises
 * CanApplyChanged. The InsertToken routed command puts "<token>" at the caret, using either the
 * command parameter or the current item of the token list.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Qualefen.UI;
using DordaVio.Toolbox.Export.Metrics.Definitions.ViewModels;
using DordaVio.Toolbox.Controls.Controls;

namespace DordaVio.Toolbox.Export.Metrics.Definitions.Views
{
    /// <summary>
    /// Interaction logic for RelativePathWindow.xaml
    /// </summary>
    public partial class RelativePathWindow
    {

        /// <summary>
        /// Insert the supplied token code into the relative path.
        /// </summary>
        public static readonly RoutedCommand InsertToken = new RoutedCommand();

        /// <summary>
        /// The same view model instance is used for commands, token lookup and DataContext.
        /// </summary>
        private readonly RelativePathViewModel m_relativePathViewModel;

        internal RelativePathWindow(RelativePathViewModel relativePathViewModel)
        {
            if (relativePathViewModel == null)
            {
                throw new ArgumentNullException("relativePathViewModel");
            }

            m_relativePathViewModel = relativePathViewModel;
            // Subscribed before the commands exist, but UpdateCanOk only runs after Ok is
            // assigned.
            m_relativePathViewModel.CanApplyChanged += m_relativePathViewModel_CanApplyChanged;
            // The default collection view tracks the current token, which OnInsertToken uses when
            // the command has no parameter.
            m_pathTokensView = CollectionViewSource.GetDefaultView(m_relativePathViewModel.PathTokens);

            // Ok has to be assigned before UpdateCanOk, which calls RaiseCanExecuteChanged on it.
            Ok = new SimpleCommand(OnOk, () => IsOkEnabled());
            UpdateCanOk();
            Cancel = new SimpleCommand(OnCancel);

            InitializeComponent();
            Icon = new System.Drawing.Icon(typeof(MetricExportEngine),
                    "Metrics.ico").ToImageSource();
            DataContext = m_relativePathViewModel;
        }

        /// <summary>
        /// Gets the OK Command.
        /// </summary>
        /// <value>The OK Command.</value>
        public SimpleCommand Ok
        {
            get;
        }

        /// <summary>
        /// Apply runs before Close so the view model's changes are kept.
        /// </summary>
        private void OnOk()
        {
            // Set the path in the path resolver.
            m_relativePathViewModel.Apply();

            Close();
        }

        /// <summary>
        /// Gets the Cancel Command.
        /// </summary>
        /// <value>The Cancel Command.</value>
        public SimpleCommand Cancel
        {
            get;
        }

        private void OnCancel()
        {
            // The view model is told to cancel before the window closes.
            m_relativePathViewModel.Cancel();

            Close();
        }

        private void m_relativePathViewModel_CanApplyChanged(object sender, EventArgs e)
        {
            UpdateCanOk();
        }

        private void UpdateCanOk()
        {
            Ok.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Enablement depends only on the view model's CanApply; the window adds no checks of its
        /// own.
        /// </summary>
        private bool IsOkEnabled()
        {
            // We only allow the OK if path is valid and different from the current path.
            return m_relativePathViewModel.CanApply;
        }

        /// <summary>
        /// An explicit OutingProperty parameter takes priority; otherwise the current item of the
        /// token view is inserted, and nothing happens if neither is present.
        /// </summary>
        private void OnInsertToken(object sender, ExecutedRoutedEventArgs e)
        {
            OutingProperty outingProperty = e.Parameter as OutingProperty;
            if (outingProperty != null)
            {
                InsertTokenString(outingProperty.Token);
            }
            else
            {
                OutingProperty currentProperty = m_pathTokensView.CurrentItem as OutingProperty;
                if (currentProperty != null)
                {
                    InsertTokenString(currentProperty.Token);
                }
            }
        }

        private readonly ICollectionView m_pathTokensView;

        /// <summary>
        /// For example, with text "abc", caret at 1, selection length 1 and token "date", the text
        /// becomes "a&lt;date&gt;c" and the caret is set to 7, just after the inserted token.
        /// </summary>
        private void InsertTokenString(string token)
        {
            token = "<" + token + ">";
            TextBox relativePathTextBox = RelativePathTextBox;
            int start = relativePathTextBox.SelectionStart;
            relativePathTextBox.Text = relativePathTextBox.Text.Remove(start, relativePathTextBox.SelectionLength).Insert(start, token);
            relativePathTextBox.SelectionStart = start + token.Length;
        }
    }
}
