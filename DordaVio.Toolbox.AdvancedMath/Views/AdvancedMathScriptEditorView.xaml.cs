/*
 * Script editor window that owns an AdvancedMathScriptEditorViewModel, routes keyboard shortcuts
 * to it and lets it veto closing while modified files are unsaved. Dispose unhooks both event
 * handlers and disposes the view model.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using DordaVio.Toolbox.AdvancedMath.ViewModels.AdvancedMathScriptEditorViewModels;
using DordaVio.Toolbox.Controls.Utility;

namespace DordaVio.Toolbox.AdvancedMath.Views
{
	/// <summary>
	/// Interaction logic for AdvancedMathScriptEditorView.xaml
	/// </summary>
	public partial class AdvancedMathScriptEditorView : Window, IDisposable
	{
		/// <summary>
		/// Runs once, before the first window of this type is created, so shared controls are
		/// initialised before InitializeComponent loads the XAML.
		/// </summary>
		static AdvancedMathScriptEditorView()
		{
			ControlsInitializer.Initialize();
		}

		private readonly AdvancedMathScriptEditorViewModel m_dataContext = new AdvancedMathScriptEditorViewModel();

		internal AdvancedMathScriptEditorView()
		{
			this.InitializeComponent();

			this.DataContext = m_dataContext;

			PreviewKeyDown += AdvancedScriptEditor_PreviewKeyDown;
			Closing += AdvancedScriptEditor_Closing;
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		private void Dispose(bool disposing)
		{
			if (disposing)
			{
				PreviewKeyDown -= AdvancedScriptEditor_PreviewKeyDown;
				Closing -= AdvancedScriptEditor_Closing;
				m_dataContext.Dispose();
			}
		}

		private void AdvancedScriptEditor_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			// F5 is tested first, so it rebuilds whatever modifiers are held.
			if (e.Key == Key.F5)
			{
				m_dataContext.Rebuild();
			}
			else if (Keyboard.Modifiers.HasFlag(ModifierKeys.Control))
			{
				// With Ctrl held: N creates a file, O creates a folder, S saves the current file,
				// and Ctrl+Shift+S saves all files.
				if (e.Key == Key.N)
				{
					m_dataContext.CreateNewFile();
				}
				else if (e.Key == Key.O)
				{
					m_dataContext.CreateNewFolder();
				}
				else if (e.Key == Key.S)
				{
					if (Keyboard.Modifiers.HasFlag(ModifierKeys.Shift))
					{
						m_dataContext.SaveAllFiles();
					}
					else
					{
						m_dataContext.SaveFile();
					}
				}
			}
		}

		private void AdvancedScriptEditor_Closing(object sender, CancelEventArgs e)
		{
			// Only a Cancel answer keeps the window open; any other result lets closing continue.
			if (m_dataContext.SaveModifiedFiles() == MessageBoxResult.Cancel)
			{
				e.Cancel = true;
			}
		}
	}
}
