/*
 * Binds the main window to one Converter. Import opens a file dialog and hands the chosen path to
 * the converter, and Convert runs the conversion and reports the outcome in MessageOut. A third
 * command opens a web page. The view model listens to the converter's InputFileNameChanged event
 * to refresh FilePath and re-check whether Convert may run, so that command becomes available once
 * a path is set.
 */
using System;
using System.IO;
using System.Linq.Expressions;
using Qualefen.Toolbox.KMLtoGPXConverter.Properties;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Microsoft.Win32;
using DordaVio;

namespace Qualefen.Toolbox.KMLtoGPXConverter {
	class MainWindowViewModel : NotificationObject {

		readonly MainWindow m_mainWindow;
		readonly string m_title;
		readonly string m_copyright;
		readonly string m_currentVersionDescription;
		string m_messageOut;

		public MainWindowViewModel(MainWindow mainWindow) {
			m_mainWindow = mainWindow;
			// Assign commands
			ImportCommand = new DelegateCommand( ExecuteImportCommand );
			ConvertCommand = new DelegateCommand( ExecuteConvertCommand, CanExecuteConvertCommand );
			NavigateToGoogleEarthCommand = new DelegateCommand( ExecuteNavigateToGoogleEarthCommand );
			// Register for input file name change event
			m_converter.InputFileNameChanged += Converter_InputFileNameChanged;
			// Use assembly version to create version details
			string ignored = null;
			VersionInfoHelper.GetAppVersionInfo( out m_title, out ignored, out m_currentVersionDescription, out m_copyright );

			}

		/// <summary>
		/// Field initializers run before the constructor body, so the converter already exists when
		/// the constructor subscribes to its event.
		/// </summary>
		Converter m_converter = new Converter();

		#region ViewModel Data Properties

		public string CurrentVersionDescription { get { return m_currentVersionDescription; } }
		public string Title { get { return m_title; } }
		public string Copyright { get { return m_copyright; } }

		public string FilePath {
			// Shows a placeholder resource text until a file is imported.
			get { return string.IsNullOrEmpty( m_converter.InputFileName ) ? Resources.None_Selected : m_converter.InputFileName; }
			}

		public string MessageOut {
			get { return m_messageOut; }
			set {
				if (m_messageOut != value) {
					m_messageOut = value;
					RaisePropertyChanged( () => MessageOut );
					}
				}
			}

		void Converter_InputFileNameChanged( object sender, EventArgs e ) {
			ConvertCommand.RaiseCanExecuteChanged();
			RaisePropertyChanged( () => FilePath );
			}

		#endregion

		#region ViewModel Commands

		#region ImportCommand Implementation

		public DelegateCommand ImportCommand { get; private set; }

		void ExecuteImportCommand() {
			var openFileDialog = new OpenFileDialog { Filter = Resources.Filter_TrackFiles };
			// ShowDialog returns a nullable bool, and only true means a file was picked.
			// Cancelling leaves the converter unchanged.
			if (openFileDialog.ShowDialog( m_mainWindow ) == true) {
				m_converter.Import( openFileDialog.FileName );
				}
			}

		#endregion

		#region ConvertCommand Implementation

		public DelegateCommand ConvertCommand { get; private set; }

		void ExecuteConvertCommand() {
			// The guard repeats the CanExecute test, so running the command with no file set does
			// nothing.
			if (CanExecuteConvertCommand()) {
				// The name is captured here so the success message names the input file.
				var fileName = Path.GetFileName( m_converter.InputFileName );
				var result = m_converter.Convert();
				switch (result) {
					case ConversionResult.Success:
						MessageOut = fileName + Resources.Convert_Success;
						break;
					case ConversionResult.TooFewLocations:
						MessageOut = Resources.Too_Few_Locations_Error;
						break;
					default:
						// Any result other than the two known members throws.
						throw new UnexpectedEnumValueException("result", (int) result, typeof(ConversionResult));
					}
				}
			}

		bool CanExecuteConvertCommand() {
			return !string.IsNullOrEmpty( m_converter.InputFileName );
			}

		#endregion

		#region NavigateToGoogleEarthCommand Implementation

		public DelegateCommand NavigateToGoogleEarthCommand { get; private set; }

		void ExecuteNavigateToGoogleEarthCommand() {
			// Any failure to launch the browser is swallowed, so this command never throws.
			try {
				System.Diagnostics.Process.Start("http://www.google.co.uk/intl/en_uk/earth/");
				}
			catch { /* Deliberately empty */ }
			}

		#endregion

		#endregion

		}

	}
