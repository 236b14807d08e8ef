/*
 * Base view model for the converter's main window: it exposes commands that drive a shared Engine,
 * tracks the current settings file and its title and recent-files list, and keeps the input-type
 * selector in step with the engine's input. Engine events flow back through handlers that refresh
 * command availability, StartButtonText and InputType. The m_updatingInputType flag separates
 * changes started from the selector from changes that arrive from the engine, so the two paths do
 * not feed each other. After construction, a subclass calls Init to load or create settings,
 * optionally queue a start, and queue the update check. ConverterTypeViewModel wraps either a
 * registered converter type or a bare name, and compares by name.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;
using Qualefen.Infrastructure.ApplicationUpdates;
using Qualefen.UI;
using Qualefen.UI.ApplicationUpdates;
using Microsoft.Win32;
using DordaVio.Diagnostics;
using DordaVio.Toolbox.TelemetryConverter.Input;
using DordaVio.Toolbox.TelemetryConverter.Input.Invalid;
using DordaVio.Toolbox.TelemetryConverter.Output;
using DordaVio.Toolbox.TelemetryConverter.UI.Utility;
using Cs = System.Globalization.CultureInfo;
using Severity = DordaVio.Diagnostics.Severity;
using Win32 = Microsoft.Win32;

namespace DordaVio.Toolbox.TelemetryConverter.UI
{
	/// <summary>
	/// Init is not called by this constructor, so a subclass calls it after construction;
	/// subclasses also supply the about-box image.
	/// </summary>
	public abstract class BaseMainWindowViewModel : INotifyPropertyChanged, IDisposable
	{
		public Mru Mru { get; } = new Mru();
		/// <summary>
		/// One engine per view model; Dispose(true) detaches its handlers and then disposes it.
		/// </summary>
		private readonly Engine m_engine = new Engine();
		private string m_filePath;
		private ITelemetryInput m_input;
		private ConverterTypeViewModel m_inputType;
		/// <summary>
		/// True while the InputType setter is assigning Engine.Input, so the resulting InputChanged
		/// does not re-enter the InputType setter through OnInputChanged.
		/// </summary>
		private bool m_updatingInputType;

		private ApplicationUpdatesService m_appUpdates;

		protected BaseMainWindowViewModel(string updatesApplicationName, string azureStorageFolderPath, string logSource)
		{
			m_updatesApplicationName = updatesApplicationName;
			m_azureStorageFolderPath = azureStorageFolderPath;
			m_logSource = logSource;

			NewCommand = new SimpleCommand(OnNew);
			OpenCommand = new SimpleCommand<string>(OnOpen);
			SaveCommand = new SimpleCommand(OnSave, OnCanSave);
			SaveAsCommand = new SimpleCommand(OnSaveAs);
			PreferencesCommand = new SimpleCommand(OnPreferences);
			CloseCommand = new SimpleCommand<Window>(OnClose);
			ShowAboutBoxCommand = new SimpleCommand(OnShowAboutBox);
			StartCommand = new SimpleCommand(OnStart, OnCanStart);
			PauseCommand = new SimpleCommand(OnPause, OnCanPause);
			StopCommand = new SimpleCommand(OnStop, OnCanStop);
			ShowUpdatesCommand = new SimpleCommand(OnShowUpdates);

			Engine.CanStartChanged += Engine_CanStartChanged;
			Engine.CanPauseChanged += Engine_CanPauseChanged;
			Engine.InputChanged += Engine_InputChanged;

			// Picks up the engine's initial input so its state changes reach StartButtonText
			// before any InputChanged event.
			m_input = Engine.Input;
			if(m_input != null)
				m_input.StateChanged += m_input_StateChanged;
		}

		/// <summary>
		/// A settings file allows autostart only if Open returns true, meaning it loaded without
		/// errors. With no file, a new configuration is built and autostart is dropped.
		/// </summary>
		protected void Init(string settingsFile, bool autoStart)
		{
			if(!string.IsNullOrEmpty(settingsFile))
			{
				if(!Open(settingsFile))
				{
					autoStart = false;
				}
			}
			else
			{
				autoStart = false;

				OnNew();
			}

			if(autoStart)
				Dispatcher.CurrentDispatcher.BeginInvoke(new Action(OnStart));

			// Queued at Background priority, so it waits behind higher-priority pending work;
			// m_appUpdates stays null until then, and AreUpdatesAvailable reads false.
			Dispatcher.CurrentDispatcher.BeginInvoke(new Action(StartCheckingForUpdates), DispatcherPriority.Background);
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		~BaseMainWindowViewModel()
		{
			Dispose(false);
		}

		/// <summary>
		/// Only the disposing path does work; a finalizer call does nothing. Handlers are detached
		/// before Engine.Dispose, so no late event reaches this object.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if(disposing)
			{
				Log.Add(Severity.Information, m_logSource, "Disposing...");

				if(m_appUpdates != null)
				{
					m_appUpdates.Updates.AvailableUpdatesChanged -= m_appUpdates_Updates_AvailableUpdatesChanged;
					m_appUpdates.Dispose();
					m_appUpdates = null;
				}

				if(m_input != null)
				{
					m_input.StateChanged -= m_input_StateChanged;
					m_input = null;
				}

				Engine.CanStartChanged -= Engine_CanStartChanged;
				Engine.CanPauseChanged -= Engine_CanPauseChanged;
				Engine.InputChanged -= Engine_InputChanged;
				Engine.Dispose();

				Log.Add(Severity.Information, m_logSource, "Disposed");
			}
		}

		/// <summary>
		/// For example, FilePath "C:\a.tbxtel" gives "C:\a.tbxtel - " followed by the application
		/// title; an empty path gives the title alone.
		/// </summary>
		public string Title => !string.IsNullOrEmpty(FilePath) ? FilePath + " - " + ApplicationInfo.Title : ApplicationInfo.Title;

		public bool AreUpdatesAvailable => m_appUpdates?.Updates.AnyAvailable ?? false;

		protected string FilePath
		{
			get { return m_filePath; }
			set
			{
				// Assigning the same value does nothing. An empty path clears the title suffix but
				// is never added to the recent-files list. SaveCommand is refreshed because
				// OnCanSave depends on the path.
				if(value != m_filePath)
				{
					m_filePath = value;

					if(!string.IsNullOrEmpty(value))
						Mru.Add(value);

					OnPropertyChanged(new PropertyChangedEventArgs(nameof(Title)));
					SaveCommand.RaiseCanExecuteChanged();
				}
			}
		}

		public Engine Engine => m_engine;

		/// <summary>
		/// Built once from the registered inputs and sorted by name; the "no input" placeholder is
		/// kept out of this list.
		/// </summary>
		private static readonly List<ConverterTypeViewModel> s_inputTypes = TelemetryInputs.Values.Select(i => new ConverterTypeViewModel(i)).OrderBy(i => i.Name).ToList();
		private static readonly ConverterTypeViewModel s_noInputType = new ConverterTypeViewModel(Properties.Resources.NoInputName);
		private static readonly PropertyChangedEventArgs s_inputTypeChangedEventArgs = new PropertyChangedEventArgs(nameof(InputType));
		private static readonly PropertyChangedEventArgs s_inputTypesChangedEventArgs = new PropertyChangedEventArgs(nameof(InputTypes));

		public IEnumerable<ConverterTypeViewModel> InputTypes
		{
			get
			{
				// Yields the sorted known types, then appends the current selection if no listed
				// item has the same name. This covers the placeholder or an input with an unknown
				// name, so the selector can still show it.
				foreach(var item in s_inputTypes)
                    yield return item;

				if(m_inputType != null && !s_inputTypes.Contains(m_inputType))
					yield return m_inputType;
			}
		}

		public ConverterTypeViewModel InputType
		{
			get { return m_inputType; }
			set
			{
				// Null is mapped to the placeholder, so any assignment leaves m_inputType
				// non-null.
				if(value == null)
					value = s_noInputType;

				// Compared by reference, so a new view model with the same name still counts as a
				// change and raises notifications.
				if(!ReferenceEquals(value, m_inputType))
				{
					m_inputType = value;
					Log.Add(Severity.Information, m_logSource, "Input type changed to " + (m_inputType?.Name ?? Properties.Resources.NoInputName));

					// The engine input is replaced only when the names differ. Syncing from the
					// engine, which supplies the same name, therefore does not recreate the input.
					if(Engine.Input?.Name != m_inputType?.Name)
					{
						m_updatingInputType = true;

						if(m_inputType != null)
						{
							try
							{
								// For the placeholder, ConverterType is null, so the expression
								// yields null and the engine input is cleared.
								Engine.Input = (ITelemetryInput)m_inputType.ConverterType?.Create();
							}
							catch(TargetInvocationException exc)
							{
								// A creation failure wrapped by reflection is unwrapped to its
								// inner message. It becomes an InvalidInput that carries the type
								// name, so the selection is kept.
								Engine.Input = new InvalidInput(m_inputType.Name, exc.InnerException.Message);
							}
							catch(Exception exc)
							{
								Engine.Input = new InvalidInput(m_inputType.Name, exc.Message);
							}
						}
						else
							Engine.Input = new InvalidInput(Properties.Resources.NoInputName, string.Empty);

						m_updatingInputType = false;
					}

					// InputTypes is raised as well, because the appended extra entry may appear or
					// disappear.
					OnInputTypeChanged();
				}
			}
		}

		private void OnInputTypeChanged()
		{
			OnPropertyChanged(s_inputTypeChangedEventArgs);
			OnPropertyChanged(s_inputTypesChangedEventArgs);
		}

		/// <summary>
		/// Shows Resume only while the current input is paused, and Start in every other case,
		/// including when there is no input.
		/// </summary>
		public string StartButtonText => m_input != null && m_input.State == TelemetryInputState.Paused ? Properties.Resources.Resume : Properties.Resources.Start;

		public SimpleCommand NewCommand { get; }
		public SimpleCommand<string> OpenCommand { get; }
		public SimpleCommand SaveCommand { get; }
		public SimpleCommand SaveAsCommand { get; }
		public SimpleCommand PreferencesCommand { get; }
		public SimpleCommand<Window> CloseCommand { get; }
		public SimpleCommand ShowAboutBoxCommand { get; }
		public SimpleCommand StartCommand { get; }
		public SimpleCommand PauseCommand { get; }
		public SimpleCommand StopCommand { get; }
		public SimpleCommand ShowUpdatesCommand { get; }

		public event PropertyChangedEventHandler PropertyChanged;

		protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
		{
			PropertyChanged?.Invoke(this, e);
		}

		private void StartCheckingForUpdates()
		{
			// Resolves to the user's roaming application data folder, then the updates application
			// name, then Updates. CreateDirectory does nothing if the folder already exists.
			var releaseFolder = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), m_updatesApplicationName, "Updates");

			System.IO.Directory.CreateDirectory(releaseFolder);

			DordaVio.VersionInfoHelper.GetAppVersion(out var applicationVersion, out var prereleaseApplicationVersion);

			// The log writer converts each update-service severity with ToCorePcSeverity and
			// forwards it to Log.
			m_appUpdates = new ApplicationUpdatesService(m_updatesApplicationName, applicationVersion, prereleaseApplicationVersion, releaseFolder, m_azureStorageFolderPath, new WebOperations(), new FileOperations(), new ActionLogWriter((severity, source, description, parameterValues) => Log.Add(severity.ToCorePcSeverity(), source, description, parameterValues)));

			m_appUpdates.Updates.AvailableUpdatesChanged += m_appUpdates_Updates_AvailableUpdatesChanged;

			// Raised once here because the property leaves its null-service default of false only
			// now.
			OnPropertyChanged(new PropertyChangedEventArgs(nameof(AreUpdatesAvailable)));
		}

		private void m_appUpdates_Updates_AvailableUpdatesChanged(object sender, EventArgs e)
		{
			OnPropertyChanged(new PropertyChangedEventArgs(nameof(AreUpdatesAvailable)));
		}

		private void Engine_CanStartChanged(object sender, EventArgs e)
		{
			// All three commands are refreshed because each CanExecute depends on engine or input
			// state.
			StartCommand.RaiseCanExecuteChanged();
			PauseCommand.RaiseCanExecuteChanged();
			StopCommand.RaiseCanExecuteChanged();
		}

		private void Engine_CanPauseChanged(object sender, EventArgs e)
		{
			StartCommand.RaiseCanExecuteChanged();
			PauseCommand.RaiseCanExecuteChanged();
			StopCommand.RaiseCanExecuteChanged();
		}

		private void Engine_InputChanged(object sender, EventArgs e)
		{
			// Moves the StateChanged subscription from the old input to the new one, so only the
			// current input updates StartButtonText.
			if(m_input != null)
				m_input.StateChanged -= m_input_StateChanged;

			m_input = Engine.Input;

			if(m_input != null)
				m_input.StateChanged += m_input_StateChanged;

			OnPropertyChanged(new PropertyChangedEventArgs(nameof(StartButtonText)));

			OnInputChanged();
		}

		protected virtual void OnInputChanged()
		{
			if(!m_updatingInputType)
				InputType = Engine?.Input != null ? s_inputTypes.FirstOrDefault(i => i.Name == Engine.Input.Name) ?? new ConverterTypeViewModel(Engine.Input.Name) : s_noInputType;
		}

		private void m_input_StateChanged(object sender, EventArgs e)
		{
			OnPropertyChanged(new PropertyChangedEventArgs(nameof(StartButtonText)));
		}

		protected virtual void OnNew()
		{
			Log.Add(Severity.Information, m_logSource, "New");

			// Clears the path without adding to recent files, and adds one fresh output for each
			// registered output type.
			Engine.Reset();
			FilePath = string.Empty;

			foreach(var i in TelemetryOutputs.Values)
			{
				var output = (ITelemetryOutput)i.Create();

				m_engine.AddOutput(output);
            }

			// Selects the alphabetically first input type. If none are registered, the null result
			// becomes the placeholder.
			InputType = InputTypes.FirstOrDefault();
		}

		protected virtual void OnOpen(string filePath)
		{
			// A null or empty path opens a file dialog; cancelling it leaves the current settings
			// untouched.
			if(string.IsNullOrEmpty(filePath))
			{
				var dialog = new OpenFileDialog() { AddExtension = true, Filter = "Lorlaria Toolbox Telemetry Converter Files|*.tbxtel" };

				if(dialog.ShowDialog().GetValueOrDefault())
					filePath = dialog.FileName;
			}

			if(!string.IsNullOrEmpty(filePath))
				Open(filePath);
		}

		/// <summary>
		/// Returns Engine.Load's result. On false, the file loaded with errors but its path is
		/// still adopted. An exception shows a message, removes the file from recent files, clears
		/// the path and returns false.
		/// </summary>
		private bool Open(string filePath)
		{
			var result = false;

			Log.Add(Severity.Information, m_logSource, "Loading \"" + filePath + "\"...");

			try
			{
				result = Engine.Load(filePath);

				if(result)
					Log.Add(Severity.Information, m_logSource, "Loaded \"" + filePath + "\"");
				else
					Log.Add(Severity.Information, m_logSource, "Loaded \"" + filePath + "\", with errors");

				FilePath = filePath;
			}
			catch(Exception exc)
			{
				Log.Add(Severity.Error, m_logSource, "Failed to load \"" + filePath);
				Log.Add(m_logSource, exc);

				_ = MessageBox.Show(string.Format(Cs.CurrentCulture, Properties.Resources.FailedToLoadSettings, exc.Message), ApplicationInfo.Title, MessageBoxButton.OK, MessageBoxImage.Error);

				Mru.Remove(filePath);
				FilePath = string.Empty;
			}

			return result;
        }

		/// <summary>
		/// Writes to the current path; the command is enabled only when that path is non-empty. On
		/// failure the path is kept.
		/// </summary>
		protected virtual void OnSave()
		{
			Log.Add(Severity.Information, m_logSource, "Saving \"" + m_filePath + "\"...");

			try
			{
				Engine.Save(m_filePath);

				Log.Add(Severity.Information, m_logSource, "Saved \"" + m_filePath + "\"");
			}
			catch(Exception exc)
			{
				Log.Add(Severity.Error, m_logSource, "Failed to save \"" + m_filePath);
				Log.Add(m_logSource, exc);

				_ = MessageBox.Show(string.Format(Cs.CurrentCulture, Properties.Resources.FailedToSaveSettings, exc.Message), ApplicationInfo.Title, MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		protected virtual bool OnCanSave()
		{
			return !string.IsNullOrEmpty(m_filePath);
		}

		/// <summary>
		/// The chosen path is adopted, and added to recent files, only after the save succeeds.
		/// </summary>
		protected virtual void OnSaveAs()
		{
			var dialog = new SaveFileDialog() { AddExtension = true, Filter = "Lorlaria Toolbox Telemetry Converter Files|*.tbxtel", OverwritePrompt = true };

			if(dialog.ShowDialog().GetValueOrDefault())
			{
				Log.Add(Severity.Information, m_logSource, "Saving as \"" + dialog.FileName + "\"...");

				try
				{
					Engine.Save(dialog.FileName);

					FilePath = dialog.FileName;

					Log.Add(Severity.Information, m_logSource, "Saved as \"" + dialog.FileName + "\"");
				}
				catch(Exception exc)
				{
					Log.Add(Severity.Error, m_logSource, "Failed to save as \"" + dialog.FileName);
					Log.Add(m_logSource, exc);

					_ = MessageBox.Show(string.Format(Cs.CurrentCulture, Properties.Resources.FailedToSaveSettings, exc.Message), ApplicationInfo.Title, MessageBoxButton.OK, MessageBoxImage.Error);
				}
			}
		}

		protected virtual void OnPreferences()
		{
			var dialog = new PreferencesDialog() { Owner = Application.Current.MainWindow };

			// The view model receives a callback that closes this dialog.
			dialog.DataContext = new PreferencesDialogViewModel(() =>
			{
				dialog.Close();
			});

			_ = dialog.ShowDialog();
		}

		protected virtual void OnClose(Window window)
		{
			Log.Add(Severity.Information, m_logSource, "Close");

			window.Close();
		}

		protected abstract ImageSource AboutBoxImage { get; }

		protected virtual void OnShowAboutBox()
		{
			var aboutBox = new AboutBox() { Owner = Application.Current.MainWindow, DataContext = new AboutBoxViewModel(AboutBoxImage) };

			_ = aboutBox.ShowDialog();
		}

		protected virtual void OnStart()
		{
			Log.Add(Severity.Information, m_logSource, "Start");

			Engine.Start();
		}

		protected virtual bool OnCanStart()
		{
			return Engine.CanStart;
		}

		protected virtual void OnPause()
		{
			Log.Add(Severity.Information, m_logSource, "Pause");

			Engine.Pause();
		}

		protected virtual bool OnCanPause()
		{
			return Engine.CanPause;
		}

		protected virtual void OnStop()
		{
			Log.Add(Severity.Information, m_logSource, "Stop");

			Engine.Stop();
		}

		/// <summary>
		/// Stop is allowed only while the input is starting, running or paused.
		/// </summary>
		protected virtual bool OnCanStop()
		{
			return m_input?.State == TelemetryInputState.Starting || m_input?.State == TelemetryInputState.Running || m_input?.State == TelemetryInputState.Paused;
		}

		protected virtual void OnShowUpdates()
		{
			// The application shuts down when the updates dialog returns true.
			if(ApplicationUpdatesUIHelper.ShowDialog(new WindowInteropHelper(Application.Current.MainWindow).Handle, m_appUpdates) == true)
				Application.Current.Shutdown();
		}

		private readonly string m_updatesApplicationName;
		private readonly string m_azureStorageFolderPath;
		private readonly string m_logSource;
	}

	/// <summary>
	/// Equality and hash code use Name only. The name-only constructor leaves ConverterType null,
	/// as for the placeholder and unknown engine inputs.
	/// </summary>
	[DebuggerDisplay("{Name}")]
	public sealed class ConverterTypeViewModel : IEquatable<ConverterTypeViewModel>
	{
		internal ConverterTypeViewModel(string name)
		{
			Name = name;
		}

		internal ConverterTypeViewModel(ConverterType converterType)
		{
			Name = converterType.Name;
			ConverterType = converterType;
		}

		public string Name { get; }

		internal ConverterType ConverterType { get; }

		public bool Equals(ConverterTypeViewModel other)
		{
			return Name == other?.Name;
		}

		public override bool Equals(object obj)
		{
			return Name == (obj as ConverterTypeViewModel)?.Name;
		}

		public override int GetHashCode()
		{
			return Name.GetHashCode();
		}
	}
}
