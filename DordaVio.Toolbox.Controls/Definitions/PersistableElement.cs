using System.IO;
using DordaVio.Toolbox.Controls.Utility;

namespace DordaVio.Toolbox.Controls.Definitions
{
    /// <summary>
    /// A part of a definitions tree that writes itself to and reads itself from a binary stream,
    /// each level leading with its own version. Changes that must be saved are reported to the root
    /// (<see cref="FirePersistedStateChanged"/>).
    /// </summary>
    public abstract class PersistableElement : NotifyPropertyChangedBase
    {
        private readonly Definitions m_root;

        protected PersistableElement(Definitions root)
        {
            m_root = root;
        }

        /// <summary>
        /// The definitions this element belongs to; a root is its own.
        /// </summary>
        public Definitions Root
        {
            get { return m_root ?? this as Definitions; }
        }

        /// <summary>
        /// The message of the IOException thrown when a stream was written by a later version.
        /// </summary>
        public static string PersistenceVersionTooNew
        {
            get { return DefinitionsResources.PersistenceVersionTooNew; }
        }

        public abstract void Serialize(BinaryWriter writer);

        public abstract void Deserialize(BinaryReader reader);

        /// <summary>
        /// Tells the root's listeners that something to be saved has changed.
        /// </summary>
        public virtual void FirePersistedStateChanged()
        {
            Root?.FirePersistedStateChanged();
        }
    }
}
