using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using Qualefen.Toolbox.Properties;

namespace Qualefen.Toolbox.ViewModels
{
    /// <summary>
    /// An action that can be taken to confirm an operation.
    /// </summary>
    public class ConfirmationAction
    {
        /// <summary>
        /// Action to be invoked if confirmed.
        /// </summary>
        public Action Action { get; set; }
        /// <summary>
        /// Content for the confirmation button (typically a string).
        /// </summary>
        public object ButtonContent { get; set; }
        /// <summary>
        /// Indicates whether the action cancels the operation.
        /// The first action found with this flag will be invoked if the dialog
        /// is closed without choosing an action (e.g. by pressing ESC).
        /// </summary>
        public bool IsCancel { get; set; }
    }

    /// <summary>
    /// This view model is used to display a dialog from which the user may 
    /// confirm or abort an operation.
    /// </summary>
    public class ConfirmationDialogViewModel : NotificationObject
    {
        /// <summary>
        /// Stores the title of the confirmation diloag.
        /// </summary>
        private string m_title;

        /// <summary>
        /// The message to be displayed in the confirmation dialog.
        /// </summary>
        private string m_message;

        /// <summary>
        /// Constructor.
        /// </summary>
        public ConfirmationDialogViewModel()
        {
            // Actions holds only the buttons shown to the user, while m_allActions also keeps
            // actions without button content so that Cancel can still find a cancel action among
            // them.
            Actions = new ObservableCollection<ConfirmationAction>();
            ExecuteCommand = new DelegateCommand<ConfirmationAction>(Execute);
            CancelCommand = new DelegateCommand(Cancel);

            // Prevent application from closing while dialog is open when canceling or closing the window otherwise
            if (Application.Current.MainWindow != null)
            {
                // The handlers are attached only when a main window exists at construction time,
                // so a view model created earlier never blocks closing. They are never detached,
                // so this instance keeps receiving the events for the lifetime of the main window.
                Application.Current.MainWindow.Closing += new CancelEventHandler(MainWindow_Closing);
                Application.Current.SessionEnding += new SessionEndingCancelEventHandler(Application_Current_SessionEnding);
            }
        }

        /// <summary>
        /// The title of the confirmation dialog.
        /// </summary>
        public string Title
        {
            get { return m_title; }
            private set
            {
                if (value != m_title)
                {
                    m_title = value;
                    RaisePropertyChanged(() => Title);
                }
            }
        }

        /// <summary>
        /// The message to be displayed in the confirmation dialog.
        /// </summary>
        public string Message 
        {
            get { return m_message; }
            private set
            {
                if (value != m_message)
                {
                    m_message = value;
                    RaisePropertyChanged(() => Message);
                }
            }
        }

        /// <summary>
        /// The actions that the user may chose to take regarding the operation to be confirmed.
        /// </summary>
        public ObservableCollection<ConfirmationAction> Actions { get; private set; }

        /// <summary>
        /// The command to be executed when the user chooses to confirm an operation.
        /// </summary>
        public DelegateCommand<ConfirmationAction> ExecuteCommand { get; private set; }

        /// <summary>
        /// Implementation of <see cref="ExecuteCommand"/>.
        /// </summary>
        /// <param name="action"></param>
        private void Execute(ConfirmationAction action)
        {
            // Clearing Message first marks the dialog as closed, so HandleApplicationClosing no
            // longer cancels a close or shutdown that the chosen action starts.
            Message = null;
            // Both lists are emptied before the action runs, so the same dialog instance can be
            // reused by the next ConfirmOperation call, including one that the action makes.
            Actions.Clear();
            m_allActions.Clear();
            if (action.Action != null)
            {
                action.Action();
            }
        }

        /// <summary>
        /// The command to cancel handling the confirmation prompt.
        /// </summary>
        public DelegateCommand CancelCommand { get; private set; }

        /// <summary>
        /// Implementation of <see cref="CancelCommand"/>.
        /// </summary>
        private void Cancel()
        {
            Message = null;
            // This searches m_allActions rather than Actions, so a cancel action with null
            // ButtonContent is still invoked when the dialog is dismissed without a button (e.g.
            // ESC). If no action has IsCancel set, nothing runs.
            var cancelAction = m_allActions.FirstOrDefault(a => a.IsCancel);
            Actions.Clear();
            m_allActions.Clear();
            if (cancelAction != null && cancelAction.Action != null)
            {
                cancelAction.Action();
            }
        }

        /// <summary>
        /// All available actions.
        /// </summary>
        private List<ConfirmationAction> m_allActions = new List<ConfirmationAction>();

        /// <summary>
        /// Shows the confirmation dialog with a title and a message.
        /// </summary>
        /// <param name="title"></param>
        /// <param name="message"></param>
        internal void ConfirmOperation(string title, string message, object confirmButtonContent, Action confirm)
        {
            // Any actions from an earlier prompt are discarded, so only the confirm and cancel
            // actions of this prompt are offered.
            Actions.Clear();
            m_allActions.Clear();

            var action = new ConfirmationAction
            {
                Action = confirm,
                ButtonContent = confirmButtonContent
            };
            Actions.Add(action);
            m_allActions.Add(action);
            
            // The built-in cancel action has no delegate, so cancelling this prompt only closes
            // the dialog.
            action = new ConfirmationAction
            {
                Action = null,
                ButtonContent = Qualefen.Toolbox.Properties.Resources.Cancel,
                IsCancel = true
            };
            Actions.Add(action);
            m_allActions.Add(action);

            // Message is set last because a non-empty Message is what counts as the dialog being
            // open, so the actions are complete before it shows. A null or empty message leaves it
            // counted as closed.
            Title = title;
            Message = message;
        }

        /// <summary>
        /// Shows the confirmation dialog with a title and a message.
        /// </summary>
        /// <param name="title"></param>
        /// <param name="message"></param>
        internal void ConfirmOperation(string title, string message, IEnumerable<ConfirmationAction> actions)
        {
            Actions.Clear();
            m_allActions.Clear();

            foreach (var action in actions)
            {
                // Actions with null ButtonContent get no button but are still kept in
                // m_allActions, e.g. to supply a cancel action for ESC without showing it.
                if (action.ButtonContent != null)
                {
                    Actions.Add(action);
                }

                m_allActions.Add(action);
            }

            Title = title;
            Message = message;
        }

        /// <summary>
        /// Handles the application closing event for cleanup.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Application_Current_SessionEnding(object sender, SessionEndingCancelEventArgs e)
        {
            HandleApplicationClosing(e);
        }

        /// <summary>
        /// Handles the main window closing to cacnel the event if the dialog is open.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            HandleApplicationClosing(e);
        }

        /// <summary>
        /// Cancels the application closing actions if the dialog is open.
        /// </summary>
        /// <param name="e"></param>
        private void HandleApplicationClosing(CancelEventArgs e)
        {
            // Open is derived from Message alone: the close is vetoed only while Message is
            // non-null and non-empty.
            if (!String.IsNullOrEmpty(Message))
            {
                e.Cancel = true;
            }
        }
    }
}
