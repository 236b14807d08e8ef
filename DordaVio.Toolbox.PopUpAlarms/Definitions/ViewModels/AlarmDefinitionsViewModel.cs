/*
 * Backs the alarm definitions editor dialog. The model's qualifier and alarm lists are wrapped in
 * name-sorted collection view models. The add, duplicate, copy, paste and remove commands act on
 * the model, and the current item of each view serves as the selection. Current-item changes,
 * model error changes, persisted-state changes and clipboard updates all go through
 * UpdateCanExecuteCommands. Apply passes the model to the supplied callback and needs unapplied,
 * error-free changes; Ok needs only an error-free model, applies if it can, then closes the
 * editor.
 */
using System;
using System.ComponentModel;
using System.Windows;
using Qualefen.UI;
using DordaVio.Toolbox.Controls.Utility;
using DordaVio.Toolbox.PopUpAlarms.Definitions.Views;
using DordaVio.Toolbox.PopUpAlarms.Monitoring;

namespace DordaVio.Toolbox.PopUpAlarms.Definitions.ViewModels
{
    public sealed class AlarmDefinitionsViewModel : DisposableNotifyPropertyChangedBase
    {
        /// <summary>
        /// Dialog window; OnOk sets its DialogResult and closes it, and the clipboard monitor is
        /// built on it.
        /// </summary>
        private readonly AlarmsEditor m_editor;
        private readonly Action<AlarmDefinitions> m_onApply;
        /// <summary>
        /// Starts false, so Apply stays disabled until the model reports a persisted change;
        /// OnApply clears it again.
        /// </summary>
        private Boolean m_isDirty;
        /// <summary>
        /// Set to null on disposal so that a second Dispose skips it.
        /// </summary>
        private ClipboardMonitor m_clipboardMonitor;

        internal AlarmDefinitionsViewModel(AlarmsEditor editor, AlarmDefinitions definitions,
            Action<AlarmDefinitions> onApply)
        {
            m_editor = editor;
            Definitions = definitions;
            // Error changes decide whether Ok and Apply are available; persisted-state changes
            // mark the dialog dirty.
            Definitions.ErrorsChanged += Definitions_ErrorsChanged;
            Definitions.PersistedStateChanged += Definitions_PersistedStateChanged;

            m_onApply = onApply;

            ADM = new AdmMonitor(definitions.ADM);

            #region Qualifiers

            Qualifiers = new CollectionViewModel<Qualifier, QualifierViewModel>(Definitions.Qualifiers,
                member =>
                {
                    // Refreshing re-applies the Name sort after a rename; the handler reads the
                    // Qualifiers property when the event fires, not when the view model is
                    // created.
                    member.NameChanged += (s, e) => { Qualifiers.ItemsView.Refresh(); };
                    return new QualifierViewModel(this, member);
                }, viewModel => viewModel.Qualifier);

            // Keeps the list ordered by name, e.g. qualifiers added as Beta then Alpha appear as
            // Alpha, Beta.
            Qualifiers.ItemsView.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));
            Qualifiers.ItemsView.CurrentChanged += Qualifiers_ItemsView_CurrentChanged;

            #endregion

            #region Alarms

            Alarms = new CollectionViewModel<Alarm, AlarmViewModel>(Definitions.Alarms,
                member =>
                {
                    // Same rename re-sort as for qualifiers.
                    member.NameChanged += (s, e) => { Alarms.ItemsView.Refresh(); };
                    return new AlarmViewModel(this, member);
                }, viewModel => viewModel.Alarm);

            Alarms.ItemsView.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));
            Alarms.ItemsView.CurrentChanged += Alarms_ItemsView_CurrentChanged;

            #endregion

            #region Commands

            // Add commands have no predicate; the selection-based commands need a current item,
            // and both paste commands use the same Alarm clipboard check.
            AddQualifier = new SimpleCommand(OnAddQualifier);
            DuplicateQualifier = new SimpleCommand(OnDuplicateQualifier, IsQualifierSelected);
            CopyQualifier = new SimpleCommand(OnCopyQualifier, IsQualifierSelected);
            PasteQualifier = new SimpleCommand(OnPasteQualifier, CanPasteFromClipboard);
            RemoveQualifier = new SimpleCommand(OnRemoveQualifier, IsQualifierSelected);

            AddAlarm = new SimpleCommand(OnAddAlarm);
            DuplicateAlarm = new SimpleCommand(OnDuplicateAlarm, IsAlarmSelected);
            CopyAlarm = new SimpleCommand(OnCopyAlarm, IsAlarmSelected);
            PasteAlarm = new SimpleCommand(OnPasteAlarm, CanPasteFromClipboard);
            RemoveAlarm = new SimpleCommand(OnRemoveAlarm, IsAlarmSelected);

            // Ok needs only an error-free model; Apply also needs unapplied changes.
            Ok = new SimpleCommand(OnOk, () => IsOkEnabled());
            Apply = new SimpleCommand(OnApply, () => IsApplyEnabled());

            // Clipboard updates re-evaluate both paste commands.
            m_clipboardMonitor = new ClipboardMonitor(editor);
            m_clipboardMonitor.Update += m_clipboardMonitor_Update;

            // Must run after every command above exists, since it calls RaiseCanExecuteChanged on
            // each of them.
            UpdateCanExecuteCommands();

            #endregion
        }

        protected override void Dispose(Boolean disposing)
        {
            // Managed cleanup only: detaches the model, collection-view and clipboard handlers,
            // then disposes the child view models and the ADM monitor.
            if (disposing)
            {
                if (m_clipboardMonitor != null)
                {
                    m_clipboardMonitor.Update -= m_clipboardMonitor_Update;
                    m_clipboardMonitor.Dispose();
                    m_clipboardMonitor = null;
                }

                Definitions.ErrorsChanged -= Definitions_ErrorsChanged;
                Definitions.PersistedStateChanged -= Definitions_PersistedStateChanged;

                Qualifiers.ItemsView.CurrentChanged -= Qualifiers_ItemsView_CurrentChanged;
                Qualifiers.Dispose();
                Alarms.ItemsView.CurrentChanged -= Alarms_ItemsView_CurrentChanged;
                Alarms.Dispose();

                ADM.Dispose();
            }
        }

        public AlarmDefinitions Definitions { get; private set; }

        public AdmMonitor ADM { get; private set; }

        #region Qualifiers

        public CollectionViewModel<Qualifier, QualifierViewModel> Qualifiers { get; private set; }

        #endregion

        #region Alarms

        public CollectionViewModel<Alarm, AlarmViewModel> Alarms { get; private set; }

        #endregion

        private void Qualifiers_ItemsView_CurrentChanged(object sender, EventArgs e)
        {
            UpdateCanExecuteCommands();
        }

        private void Alarms_ItemsView_CurrentChanged(object sender, EventArgs e)
        {
            UpdateCanExecuteCommands();
        }

        private void Definitions_ErrorsChanged(Object sender, DataErrorsChangedEventArgs e)
        {
            UpdateCanExecuteCommands();
        }

        private void Definitions_PersistedStateChanged(Object sender, EventArgs e)
        {
            // Any persisted change counts as unapplied until OnApply runs; Apply becomes available
            // if the model also has no errors.
            m_isDirty = true;
            UpdateCanExecuteCommands();
        }

        private void m_clipboardMonitor_Update(object sender, EventArgs e)
        {
            UpdateCanExecuteCommands();
        }

        #region OK Command

        public SimpleCommand Ok { get; private set; }

        private void OnOk()
        {
            // Applies only when there are unapplied changes and no errors, so an unchanged dialog
            // closes without calling the apply callback; the window closes with DialogResult true
            // either way.
            if (Apply.CanExecute(null))
            {
                OnApply();
            }
            m_editor.DialogResult = true;
            m_editor.Close();
        }

        #endregion

        #region Apply Command

        public SimpleCommand Apply { get; private set; }

        private void OnApply()
        {
            // The callback receives the same Definitions instance this view model edits; dirty is
            // cleared only after it returns, so an exception leaves Apply enabled.
            m_onApply(Definitions);
            m_isDirty = false;
            UpdateCanExecuteCommands();
        }

        #endregion

        #region AddQualifier Command

        public SimpleCommand AddQualifier { get; private set; }

        private void OnAddQualifier()
        {
            Definitions.AddQualifier();
        }

        #endregion

        #region DuplicateQualifier Command

        public SimpleCommand DuplicateQualifier { get; private set; }

        private void OnDuplicateQualifier()
        {
            // CurrentItem is null when nothing is selected; the null check covers Execute calls
            // made without checking CanExecute.
            var current = (QualifierViewModel)Qualifiers.ItemsView.CurrentItem;
            if (current != null)
            {
                Definitions.DuplicateQualifier(current.Qualifier);
            }
        }

        #endregion

        #region CopyQualifier Command

        public SimpleCommand CopyQualifier { get; private set; }

        private void OnCopyQualifier()
        {
            var current = (QualifierViewModel)Qualifiers.ItemsView.CurrentItem;
            if (current != null)
            {
                Definitions.CopyQualifier(current.Qualifier);
            }
        }

        #endregion

        #region PasteQualifier Command

        public SimpleCommand PasteQualifier { get; private set; }

        private void OnPasteQualifier()
        {
            Definitions.PasteQualifier();
        }

        #endregion

        #region RemoveQualifier Command

        public SimpleCommand RemoveQualifier { get; private set; }

        private void OnRemoveQualifier()
        {
            // Same selection guard as duplicate and copy.
            var current = (QualifierViewModel)Qualifiers.ItemsView.CurrentItem;
            if (current != null)
            {
                Definitions.RemoveQualifier(current.Qualifier);
            }
        }

        #endregion

        #region AddAlarm Command

        public SimpleCommand AddAlarm { get; private set; }

        private void OnAddAlarm()
        {
            Definitions.AddAlarm();
        }

        #endregion

        #region DuplicateAlarm Command

        public SimpleCommand DuplicateAlarm { get; private set; }

        private void OnDuplicateAlarm()
        {
            // Same null guard as for qualifiers.
            var current = (AlarmViewModel)Alarms.ItemsView.CurrentItem;
            if (current != null)
            {
                Definitions.DuplicateAlarm(current.Alarm);
            }
        }

        #endregion

        #region CopyAlarm Command

        public SimpleCommand CopyAlarm { get; private set; }

        private void OnCopyAlarm()
        {
            var current = (AlarmViewModel)Alarms.ItemsView.CurrentItem;
            if (current != null)
            {
                Definitions.CopyAlarm(current.Alarm);
            }
        }

        #endregion

        #region PasteAlarm Command

        public SimpleCommand PasteAlarm { get; private set; }

        private void OnPasteAlarm()
        {
            Definitions.PasteAlarm();
        }

        #endregion

        #region RemoveAlarm Command

        public SimpleCommand RemoveAlarm { get; private set; }

        private void OnRemoveAlarm()
        {
            var current = (AlarmViewModel)Alarms.ItemsView.CurrentItem;
            if (current != null)
            {
                Definitions.RemoveAlarm(current.Alarm);
            }
        }

        #endregion

        /// <summary>
        /// Raises CanExecuteChanged on every command that has a predicate; AddQualifier and
        /// AddAlarm have none and are left out.
        /// </summary>
        internal void UpdateCanExecuteCommands()
        {
            DuplicateQualifier.RaiseCanExecuteChanged();
            CopyQualifier.RaiseCanExecuteChanged();
            PasteQualifier.RaiseCanExecuteChanged();
            RemoveQualifier.RaiseCanExecuteChanged();
            DuplicateAlarm.RaiseCanExecuteChanged();
            CopyAlarm.RaiseCanExecuteChanged();
            PasteAlarm.RaiseCanExecuteChanged();
            RemoveAlarm.RaiseCanExecuteChanged();
            Apply.RaiseCanExecuteChanged();
            Ok.RaiseCanExecuteChanged();
        }

        private Boolean IsQualifierSelected()
        {
            return Qualifiers.ItemsView.CurrentItem != null;
        }

        private Boolean IsAlarmSelected()
        {
            return Alarms.ItemsView.CurrentItem != null;
        }

        private Boolean IsApplyEnabled()
        {
            // Example: a pending change with a validation error gives false; after Apply clears
            // the dirty flag the result is false even with no errors.
            return !Definitions.HasErrors && m_isDirty;
        }

        private Boolean CanPasteFromClipboard()
        {
            // Qualifier paste uses this same static Alarm check.
            return Alarm.CanPasteFromClipboard;
        }

        private Boolean IsOkEnabled()
        {
            // Ok ignores the dirty flag; OnOk decides separately whether to apply.
            return !Definitions.HasErrors;
        }
    }
}
