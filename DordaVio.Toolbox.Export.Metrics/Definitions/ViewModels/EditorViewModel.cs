/*
 * Drives the definitions editor window. It wraps the Configurations in a Name-sorted collection of
 * ConfigurationViewModel items, owns a RelativePathViewModel and a ClipboardMonitor, and exposes
 * commands to add, duplicate, copy, paste, remove and apply configurations. A dirty flag is set by
 * MarkDirty, which is called from PersistedStateChanged and from path edits in
 * RelativePathViewModel. OnApply clears the flag after pushing the paths into the definitions and
 * passing them to the onApply callback. Every event handled here ends in UpdateCanExecuteCommands,
 * so command enablement follows the selection, clipboard, errors and dirty flag.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using Qualefen.UI;
using DordaVio.Toolbox.Controls.Utility;
using DordaVio.Toolbox.Export.Metrics.Definitions.Views;
using Application = System.Windows.Application;
using DialogResult = System.Windows.Forms.DialogResult;
using FolderBrowserDialog = System.Windows.Forms.FolderBrowserDialog;
using SpecialFolder = System.Environment.SpecialFolder;

namespace DordaVio.Toolbox.Export.Metrics.Definitions.ViewModels
{
	public sealed class EditorViewModel : DisposableNotifyPropertyChangedBase
	{
		public Configurations Definitions { get; }

		public CollectionViewModel<Configuration, ConfigurationViewModel> Configurations { get; }

		public RelativePathViewModel RelativePathViewModel { get; }

		readonly EditorWindow m_editor;
		/// <summary>
		/// Not readonly because Dispose sets it to null, which also makes a second Dispose skip
		/// this cleanup.
		/// </summary>
		ClipboardMonitor m_clipboardMonitor;
		/// <summary>
		/// Receives the definitions each time OnApply runs; Ok reaches it only when Apply is
		/// enabled.
		/// </summary>
		readonly Action<Configurations> m_onApply;
		/// <summary>
		/// Set by MarkDirty and cleared by OnApply; Apply requires it, while Ok ignores it.
		/// </summary>
		bool m_isDirty;

		internal EditorViewModel(EditorWindow editor, Configurations definitions, Action<Configurations> onApply)
		{
			m_editor = editor;
			m_onApply = onApply;

			Definitions = definitions;
			Definitions.ErrorsChanged += Definitions_ErrorsChanged;
			Definitions.PersistedStateChanged += Definitions_PersistedStateChanged;

			Configurations = new CollectionViewModel<Configuration, ConfigurationViewModel>(definitions.Items,
				member =>
					{
						// A rename changes the sort key, and the sorted view is refreshed so the
						// renamed item moves to its new place.
						member.NameChanged += (s, e) =>
						{
							Configurations.ItemsView.Refresh();
						};

						// Each item gets the editor window as parent, so its chooser dialogs are
						// owned by this editor.
						return new ConfigurationViewModel(
							m_editor,
							member);
					},
				viewModel => viewModel.Configuration);

			Configurations.ItemsView.SortDescriptions.Add(new SortDescription("Name",
				ListSortDirection.Ascending));
			// Selects the first configuration in sorted order, if any, before the CurrentChanged
			// handler is attached, so this initial move does not reach that handler.
			Configurations.ItemsView.MoveCurrentToFirst();
			Configurations.ItemsView.CurrentChanged += Configurations_ItemsView_CurrentChanged;

			// Must come after Definitions is assigned, because the RelativePathViewModel
			// constructor reads editor.Definitions and validates straight away.
			RelativePathViewModel = new RelativePathViewModel(this);
			RelativePathViewModel.CanApplyChanged += RelativePathViewModel_CanApplyChanged;

			BrowseRootPath = new SimpleCommand(OnBrowseRootPath);
			EditRelativePath = new SimpleCommand(OnEditRelativePath);
			Add = new SimpleCommand(OnAdd);
			// Every command that acts on the current item uses IsValidSelection as its can-execute
			// test.
			Duplicate = new SimpleCommand(OnDuplicate,
				IsValidSelection);
			Copy = new SimpleCommand(OnCopy,
				IsValidSelection);
			Paste = new SimpleCommand(OnPaste,
				IsPasteEnabled);
			Remove = new SimpleCommand(OnRemove,
				IsValidSelection);
			Ok = new SimpleCommand(OnOk,
				IsOkEnabled);
			Apply = new SimpleCommand(OnApply,
				IsApplyEnabled);

			// Clipboard changes raise Update, which re-queries Paste and the other commands.
			m_clipboardMonitor = new ClipboardMonitor(editor);
			m_clipboardMonitor.Update += m_clipboardMonitor_Update;

			// Sets the initial enabled state; it must run after every command above exists, since
			// it raises an event on each of them.
			UpdateCanExecuteCommands();
		}

		/// <summary>
		/// Releases the path model, which detaches its handlers from the definitions, and then the
		/// clipboard monitor.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if(disposing)
			{
				RelativePathViewModel.Dispose();

				if(m_clipboardMonitor != null)
				{
					m_clipboardMonitor.Update -= m_clipboardMonitor_Update;
					m_clipboardMonitor.Dispose();
					m_clipboardMonitor = null;
				}
			}
		}

		public SimpleCommand BrowseRootPath { get; }

		void OnBrowseRootPath()
		{
			// The chosen folder is written straight to Definitions.RootPath.
			// RelativePathViewModel's RootPathChanged handler then copies it into the editable
			// root, which marks the editor dirty.
			using(var browseDial = new FolderBrowserDialog
			{
				Description = DefinitionsResources.BrowseRootPathDescription,
				RootFolder = SpecialFolder.MyComputer,
				ShowNewFolderButton = true
			})
			{
				// Default the current root as the browsable folder if it already exists
				if(Directory.Exists(Definitions.RootPath))
					browseDial.SelectedPath = Definitions.RootPath;

				// If a folder is selected, set it as the new root
				if(browseDial.ShowDialog() == DialogResult.OK)
					Definitions.RootPath = browseDial.SelectedPath;
			}
		}

		public SimpleCommand EditRelativePath { get; }

		void OnEditRelativePath()
		{
			// Shown modally over the editor and not disposed; it edits the shared
			// RelativePathViewModel, whose values reach the definitions only through Apply.
			var window = new Views.RelativePathWindow(RelativePathViewModel);
			window.Owner = m_editor;
			window.ShowDialog();
		}

		public SimpleCommand Add { get; }

		void OnAdd()
		{
			Definitions.Add();
		}

		public SimpleCommand Duplicate { get; }

		void OnDuplicate()
		{
			// The collection's factory creates only ConfigurationViewModel items, so the cast
			// holds; null means nothing is selected.
			var vm = (ConfigurationViewModel) Configurations.ItemsView.CurrentItem;
			if(vm != null)
				Definitions.Duplicate(vm.Configuration);
		}

		public SimpleCommand Copy { get; }

		void OnCopy()
		{
			var vm = (ConfigurationViewModel) Configurations.ItemsView.CurrentItem;
			if(vm != null)
				Definitions.Copy(vm.Configuration);
		}

		public SimpleCommand Paste { get; }

		void OnPaste()
		{
			Definitions.Paste();
		}

		public SimpleCommand Remove { get; }

		void OnRemove()
		{
			var vm = (ConfigurationViewModel) Configurations.ItemsView.CurrentItem;
			if(vm != null)
				Definitions.Remove(vm.Configuration);
		}

		public SimpleCommand Ok { get; }

		void OnOk()
		{
			// Apply runs only when paths are valid, there are no errors and the editor is dirty,
			// so a clean editor closes with DialogResult true without invoking the callback.
			if(Apply.CanExecute(null))
				OnApply();

			m_editor.DialogResult = true;
			m_editor.Close();
		}

		public SimpleCommand Apply { get; }

		void OnApply()
		{
			// Copies the root and relative path into Definitions only while CanApply holds.
			RelativePathViewModel.Apply();

			// Emit the event
			m_onApply(Definitions);

			// Mark the editor as no longer in a dirty state
			m_isDirty = false;
			// Clearing the flag disables Apply until the next change marks the editor dirty again.
			UpdateCanExecuteCommands();
		}

		internal void MarkDirty()
		{
			m_isDirty = true;
			UpdateCanExecuteCommands();
		}

		void Definitions_ErrorsChanged(object sender, DataErrorsChangedEventArgs e)
		{
			UpdateCanExecuteCommands();
		}

		void Definitions_PersistedStateChanged(object sender, EventArgs e)
		{
			MarkDirty();
			UpdateCanExecuteCommands();
		}

		void Configurations_ItemsView_CurrentChanged(object sender, EventArgs e)
		{
			UpdateCanExecuteCommands();
		}

		void m_clipboardMonitor_Update(object sender, EventArgs e)
		{
			UpdateCanExecuteCommands();
		}

		void RelativePathViewModel_CanApplyChanged(object sender, EventArgs e)
		{
			UpdateCanExecuteCommands();
		}

		/// <summary>
		/// Makes bound controls re-query each predicate; Add, BrowseRootPath and EditRelativePath
		/// have no predicate and are left out.
		/// </summary>
		internal void UpdateCanExecuteCommands()
		{
			Duplicate.RaiseCanExecuteChanged();
			Copy.RaiseCanExecuteChanged();
			Paste.RaiseCanExecuteChanged();
			Remove.RaiseCanExecuteChanged();
			Apply.RaiseCanExecuteChanged();
			Ok.RaiseCanExecuteChanged();
		}

		bool IsValidSelection()
		{
			return Configurations.ItemsView.CurrentItem != null;
		}

		bool IsPasteEnabled()
		{
			// Reads a static member of the Configuration type rather than any selected item;
			// clipboard monitor updates make it re-evaluate.
			return Configuration.CanPasteFromClipboard;
		}

		bool IsApplyEnabled()
		{
			// Conditions:
			//	1) Relative path valid
			//	2) No errors in definitions
			//	3) Marked dirty
			return
				RelativePathViewModel.CanApply &&
				!Definitions.HasErrors &&
				m_isDirty;
		}

		bool IsOkEnabled()
		{
			// Conditions:
			//	1) Relative path valid
			//	2) No errors in definitions
			return
				RelativePathViewModel.CanApply &&
				!Definitions.HasErrors;
		}
	}
}
