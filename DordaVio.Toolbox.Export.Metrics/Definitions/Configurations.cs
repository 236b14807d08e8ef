/*
 * Owns the ordered list of Configuration items and the shared RootPath and RelativePath that items
 * fall back on when they have no output path override. Add, Duplicate, Paste and Remove change
 * Items and fire the persisted-state notice. Every change to Items revalidates all items, and
 * Validate does nothing while m_deserializing is set, so a load validates once at its end.
 * Serialize writes the version, the item count, each item's own block, then the two paths.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using DordaVio.Toolbox.Controls;
using DordaVio.Toolbox.Controls.Definitions;

namespace DordaVio.Toolbox.Export.Metrics.Definitions
{
    public class Configurations : DordaVio.Toolbox.Controls.Definitions.Definitions
    {
        #region Fields

        /// <summary>
        /// Set only inside Deserialize, so the many Validate requests raised by item adds and name
        /// sets during loading are skipped until every item is in place.
        /// </summary>
        private bool m_deserializing;

        private const int s_currentVersion = 2;

        #endregion

        #region Properties

        public ObservableCollection<Configuration> Items { get; } = new ObservableCollection<Configuration>();

        #endregion

        #region Constructors

        internal Configurations(DordaVio.DataAnalysis.ADM adm)
        {
            ADM = adm;
            Items.CollectionChanged += Items_CollectionChanged;
        }

        #endregion

        #region Methods
        #endregion

        #region Events
        #endregion

        #region Event handlers
        #endregion

        #region Types
        #endregion

        #region Public Persisted Properties

        /// <summary>
        /// Defaults to a Metrics Export folder under the Toolbox application folder.
        /// </summary>
        private string m_rootPath = Path.Combine(DordaVio.Folders.GetApplicationFolderPath("Toolbox"), "Metrics Export");
        /// <summary>
        /// Null is not normalized here; Serialize writes null as empty. Validate runs because an
        /// item without an override is checked against this path.
        /// </summary>
        public string RootPath
        {
            get => m_rootPath;
            set
            {
                if (value != m_rootPath)
                {
                    m_rootPath = value;
                    OnPropertyChanged(nameof(RootPath));
                    OnRootPathChanged();
                    Validate();
                }
            }
        }
        public event EventHandler RootPathChanged;
        private void OnRootPathChanged()
        {
            RootPathChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Default is the first resolver suggestion with .&lt;configuration&gt; appended.
        /// </summary>
        private string m_relativePath = $"{OutingPropertyResolver.RelativePathSuggestions.First()}.<configuration>";
        public string RelativePath
        {
            get => m_relativePath;
            set
            {
                if (value != m_relativePath)
                {
                    m_relativePath = value;
                    OnPropertyChanged(nameof(RelativePath));
                    OnRelativePathChanged();
                    Validate();
                }
            }
        }
        public event EventHandler RelativePathChanged;
        private void OnRelativePathChanged()
        {
            RelativePathChanged?.Invoke(this, EventArgs.Empty);
        }

        #endregion

        #region Public Non-Persisted Properties

        #endregion

        #region Public Static Properties
        #endregion

        #region Public Non-Static Methods
        #region Public Non-Static Methods

        protected override IEnumerable<Definition> AllDefinitions => Items;

        #endregion

        #region PersistableElement overrides

        public override void Serialize(BinaryWriter writer)
        {
            if (writer == null)
                throw new ArgumentNullException(nameof(writer));

            writer.Write(s_currentVersion);
            writer.Write(Items.Count);
            foreach (var item in Items)
                item.Serialize(writer);
            writer.Write(RootPath ?? string.Empty);
            writer.Write(RelativePath ?? string.Empty);
        }

        /// <summary>
        /// Items are appended to whatever the list already holds. Version 1 data carries no paths,
        /// so the defaults stay.
        /// </summary>
        public override void Deserialize(BinaryReader reader)
        {
            if (reader == null)
                throw new ArgumentNullException(nameof(reader));

            var version = reader.ReadInt32();
            if (version > s_currentVersion)
                throw new IOException(PersistenceVersionTooNew);

            m_deserializing = true;
            for (int i = reader.ReadInt32(), j = 0; j < i; j++)
            {
                Configuration t = new Configuration(this);
                t.Deserialize(reader);
                Items.Add(t);
            }
            if (version > 1)
            {
                m_rootPath = reader.ReadString();
                m_relativePath = reader.ReadString();
            }
            m_deserializing = false;
            // One validation pass over all loaded items once the flag is cleared.
            Validate();
        }

        public override void Clear() => Items.Clear();

        #endregion

        internal void Add()
        {
            // The generator is given the existing names, so the new default name does not repeat
            // one already in use.
            var newName = DordaVio.NumberedNameGenerator.Generate(DefinitionsResources.DefaultNamePrefix, Items.Select(c => c.Name));
            Items.Add(new Configuration(this) { Name = newName });
            FirePersistedStateChanged();
        }

        internal void Add(Configuration configuration)
        {
            Items.Add(configuration);
            FirePersistedStateChanged();
        }

        internal void Duplicate(Configuration configuration)
        {
            // The copy is built with this collection as its parent, and the cast assumes the base
            // returns a Configuration.
            Items.Add((Configuration)configuration.Duplicate(this));
            FirePersistedStateChanged();
        }

        internal void Copy(Configuration configuration) => configuration.CopyToClipboard();

        internal void Paste()
        {
            var newConfig = new Configuration(this);
            // The new item is added only if the paste reports success; otherwise it is dropped and
            // nothing is persisted.
            if (newConfig.PasteFromClipboard())
            {
                Items.Add(newConfig);
                FirePersistedStateChanged();
            }
        }

        internal void Remove(Configuration configuration)
        {
            Items.Remove(configuration);
            FirePersistedStateChanged();
        }

        /// <summary>
        /// HasErrors is sampled before and after the pass, and ErrorsChanged is raised with an
        /// empty property name only when the overall state flips. Example: no errors before, then a
        /// duplicate name appears, so HasErrors becomes true and the event fires once.
        /// </summary>
        internal void Validate()
        {
            if(!m_deserializing)
            {
                var hasErrors = HasErrors;
                foreach (var i in Items)
                    i.Validate();
                if (hasErrors != HasErrors)
                    OnErrorsChanged(string.Empty);
            }
        }

        #endregion

        #region PersistableElement overrides
        #endregion

        #region Non-Public Non-Static Methods

        #region Event handlers
        /// <summary>
        /// Adds, removes and replacements all revalidate every item, since a change to the set can
        /// create or clear duplicate-name errors.
        /// </summary>
        private void Items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => Validate();
        #endregion

        #endregion
    }
}
