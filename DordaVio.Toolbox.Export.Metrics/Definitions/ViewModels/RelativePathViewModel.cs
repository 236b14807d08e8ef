/*
 * Editable copy of the definitions' root and relative output paths for the editor. The constructor
 * copies both values and validates them. Each setter revalidates, notifies and marks the editor
 * dirty, and Apply writes both values back only while CanApply holds. Validate records
 * per-property errors, sets CanApply from HasErrors and builds a preview from a sample metric
 * name, or a message naming which path is invalid. Changes on the definitions flow back in through
 * RootPathChanged and RelativePathChanged until Dispose detaches those handlers.
 */
using System;
using System.IO;
using Qualefen.UI;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using DordaVio.Toolbox.Controls.Utility;
using DordaVio.Toolbox.Export.Metrics.Definitions.Views;

namespace DordaVio.Toolbox.Export.Metrics.Definitions.ViewModels
{
	public class RelativePathViewModel : DisposableNotifyPropertyChangedBase
	{
		/// <summary>
		/// Each resolver suggestion gets a placeholder suffix, and the list is materialised once
		/// per instance.
		/// </summary>
		public IEnumerable<String> PathSuggestions { get; } =
			OutingPropertyResolver.RelativePathSuggestions
				.Select(s => s + ".<configuration>")
				.ToList();

		public IEnumerable<OutingProperty> PathTokens { get; } = OutingPropertyResolver.Properties;
		private readonly EditorViewModel m_editor;
		private readonly Configurations m_configurations;
		private string m_rootPath;
		private String m_relativePath;
		private bool m_canApply;
		private string m_previewPath;

		internal RelativePathViewModel(EditorViewModel editor)
		{
			if(editor == null)
				throw new ArgumentNullException("editor");

			m_editor = editor;
			m_configurations = editor.Definitions;

			m_configurations.RootPathChanged += m_configurations_RootPathChanged;
			m_configurations.RelativePathChanged += m_configurations_RelativePathChanged;

			// Fields are set directly, bypassing the setters, so construction neither marks the
			// editor dirty nor raises property notifications.
			m_rootPath = m_configurations.RootPath;
			m_relativePath = m_configurations.RelativePath;

			// Sets CanApply and PreviewPath up front; when EditorViewModel builds this model,
			// nothing has subscribed to CanApplyChanged yet.
			Validate();
		}

		protected override void Dispose(bool disposing)
		{
			if(disposing)
			{
				m_configurations.RootPathChanged -= m_configurations_RootPathChanged;
				m_configurations.RelativePathChanged -= m_configurations_RelativePathChanged;
			}
		}

		public string RootPath
		{
			get { return m_rootPath; }
			set
			{
				// Setting the same text is a no-op. Validate runs before notification, so bindings
				// see updated errors and preview.
				if(m_rootPath != value)
				{
					m_rootPath = value;
					Validate();
					OnPropertyChanged("RootPath");
					// Every real change marks the editor dirty, including one echoed from the
					// definitions by the handlers below.
					m_editor.MarkDirty();
				}
			}
		}

		public String RelativePath
		{
			get { return m_relativePath; }
			set
			{
				if(m_relativePath != value)
				{
					m_relativePath = value;
					Validate();
					OnPropertyChanged("RelativePath");
					m_editor.MarkDirty();
				}
			}
		}

		public String PreviewPath
		{
			get { return m_previewPath; }
			private set
			{
				if(m_previewPath != value)
				{
					m_previewPath = value;
					OnPropertyChanged("PreviewPath");
					OnPropertyChanged("ShowPreviewSizeWarning");
				}
			}
		}

		public String PreviewSizeWarning { get { return OutingPropertyResolver.PathToLongWarningMessage; } }

		public bool ShowPreviewSizeWarning
		{
			get
			{
				// False whenever CanApply is false, because the preview then holds a message
				// rather than a path.
				return CanApply && !OutingPropertyResolver.IsValidPathLength(m_previewPath);
			}
		}

		public bool CanApply
		{
			get { return m_canApply; }
			private set
			{
				if(m_canApply != value)
				{
					m_canApply = value;
					OnPropertyChanged("CanApply");
					OnCanApplyChanged();
				}
			}
		}

		public event EventHandler CanApplyChanged;

		private void OnCanApplyChanged()
		{
			if(CanApplyChanged != null)
				CanApplyChanged(this, EventArgs.Empty);
		}

		public void Apply()
		{
			// When invalid, nothing is written and the caller is not told.
			if(CanApply)
			{
				// These assignments raise the definitions' change events. The handlers below copy
				// the same values back, so the setters see no change and do not mark the editor
				// dirty again.
				m_configurations.RootPath = RootPath;
				m_configurations.RelativePath = RelativePath;
			}
		}

		public void Cancel()
		{
			// Restores only the relative path, leaving an edited root as it is; if the text
			// differed, the setter marks the editor dirty.
			RelativePath = m_configurations.RelativePath;
		}

		private void m_configurations_RootPathChanged(object sender, EventArgs e)
		{
			RootPath = m_configurations.RootPath;
			// Validate runs again here even when the setter found the value unchanged.
			Validate();
		}

		private void m_configurations_RelativePathChanged(object sender, EventArgs e)
		{
			RelativePath = m_configurations.RelativePath;
			Validate();
		}

		private void Validate()
		{
			// Both errors are cleared and rebuilt on each call, so HasErrors reflects only the
			// current two values.
			ClearPropertyError("RootPath");
			ClearPropertyError("RelativePath");

			// Validate root path
			var rootValidation = OutingPropertyResolver.ValidateRootPath(RootPath);
			if(!rootValidation.IsValid)
			{
				// ErrorContent must be a string for this cast.
				SetPropertyError("RootPath", (String) rootValidation.ErrorContent);
			}

			// Validate relative path
			var relValidation = OutingPropertyResolver.ValidateRelativePath(RelativePath);
			if(!relValidation.IsValid)
			{
				SetPropertyError("RelativePath", (String) relValidation.ErrorContent);
			}

			// Validate before attempting to build the preview
			CanApply = !HasErrors;

			// The relative pattern is expanded with a null outing, the sample name and .txt, then
			// joined under the root by Path.Combine. For example, root D:\Out and an expansion of
			// Run\My Metrics.txt give D:\Out\Run\My Metrics.txt; a rooted expansion would replace
			// the root entirely.
			if(CanApply)
			{
				// Compute the result associated with an arbitrary metric name
				PreviewPath = Path.Combine(RootPath,
					OutingPropertyResolver.ExpandPath(RelativePath, null, "My Metrics", ".txt"));
			}
			else
			{
				// Root path takes precedence
				PreviewPath = (!rootValidation.IsValid) ?
					DefinitionsResources.NoPreview_RootPathInvalid
					: DefinitionsResources.NoPreview_RelativePathInvalid;
			}
		}
	}
}
