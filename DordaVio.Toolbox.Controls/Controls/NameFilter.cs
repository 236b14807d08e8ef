using System;
using System.ComponentModel;

namespace DordaVio.Toolbox.Controls.Controls
{
    /// <summary>
    /// The text that a FilterControl edits and a list filters its names by. A name matches when
    /// it contains the text, ignoring case; an empty text matches every name.
    /// </summary>
    public class NameFilter : INotifyPropertyChanged
    {
        private string m_text = string.Empty;

        public string Text
        {
            get { return m_text; }
            set
            {
                value = value ?? string.Empty;
                if (m_text != value)
                {
                    m_text = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Text"));
                    FilterChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Raised when the text, and so the set of matching names, changes.
        /// </summary>
        public event EventHandler FilterChanged;

        public event PropertyChangedEventHandler PropertyChanged;

        public bool IsMatch(string name)
        {
            return m_text.Length == 0
                || (name != null && name.IndexOf(m_text, StringComparison.CurrentCultureIgnoreCase) >= 0);
        }
    }
}
