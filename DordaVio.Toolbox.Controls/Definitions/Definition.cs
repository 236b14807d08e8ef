using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;

namespace DordaVio.Toolbox.Controls.Definitions
{
    /// <summary>
    /// A named definition in a <see cref="Definitions"/> list. Copies (clone, duplicate, clipboard)
    /// are made by writing it to memory and reading it into a new one; a duplicate or pasted copy
    /// whose name is taken by a sibling gets a numbered name.
    /// </summary>
    public abstract class Definition : PersistableElement
    {
        private readonly Func<IEnumerable<string>> m_siblingNames;
        private string m_name = string.Empty;

        /// <param name="parent">The definitions the definition belongs to.</param>
        /// <param name="siblingNames">Reads the names of the definitions in the same list.</param>
        protected Definition(Definitions parent, Func<IEnumerable<string>> siblingNames)
            : base(parent)
        {
            m_siblingNames = siblingNames;
        }

        public string Name
        {
            get { return m_name; }
            set
            {
                if (value == null)
                {
                    value = string.Empty;
                }
                if (value != m_name)
                {
                    m_name = value;
                    OnNameChanged();
                }
            }
        }

        public event EventHandler NameChanged;

        protected virtual void OnNameChanged()
        {
            NameChanged?.Invoke(this, EventArgs.Empty);
            OnPropertyChanged("Name");
        }

        /// <summary>
        /// The clipboard format the definition is copied under.
        /// </summary>
        protected abstract string ClipboardFormat { get; }

        /// <summary>
        /// Makes an empty definition of the same kind for another list.
        /// </summary>
        protected virtual Definition CreateNew(Definitions newParent)
        {
            return Create(newParent);
        }

        /// <summary>
        /// Makes an empty definition of the same kind.
        /// </summary>
        protected abstract Definition Create(Definitions parent);

        /// <summary>
        /// A copy, name included, belonging to the given definitions.
        /// </summary>
        public Definition Clone(Definitions newParent)
        {
            Definition clone = CreateNew(newParent);
            clone.Read(ToBytes());
            return clone;
        }

        /// <summary>
        /// A copy for the same list, under a name no sibling has.
        /// </summary>
        public Definition Duplicate(Definitions parent)
        {
            Definition duplicate = Create(parent);
            duplicate.Read(ToBytes());
            duplicate.MakeNameUnique();
            return duplicate;
        }

        public void CopyToClipboard()
        {
            Clipboard.SetData(ClipboardFormat, ToBytes());
        }

        /// <summary>
        /// Reads the definition from the clipboard; false when it holds none this version can read.
        /// </summary>
        public bool PasteFromClipboard()
        {
            byte[] bytes = Clipboard.GetData(ClipboardFormat) as byte[];
            if (bytes == null)
            {
                return false;
            }
            try
            {
                Read(bytes);
            }
            catch (IOException)
            {
                return false;
            }
            MakeNameUnique();
            return true;
        }

        private void MakeNameUnique()
        {
            List<string> names = m_siblingNames().ToList();
            if (names.Contains(Name))
            {
                Name = NumberedNameGenerator.Generate(Name, names);
            }
        }

        private byte[] ToBytes()
        {
            using (MemoryStream stream = new MemoryStream())
            {
                using (BinaryWriter writer = new BinaryWriter(stream))
                {
                    Serialize(writer);
                }
                return stream.ToArray();
            }
        }

        private void Read(byte[] bytes)
        {
            using (BinaryReader reader = new BinaryReader(new MemoryStream(bytes)))
            {
                Deserialize(reader);
            }
        }
    }
}
