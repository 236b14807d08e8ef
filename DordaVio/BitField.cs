using System.Collections;

namespace DordaVio
{
    /// <summary>
    /// A named group of bits in a status value: the mask that selects them and the text for each
    /// value they can take.
    /// </summary>
    public class BitField
    {
        private readonly SortedList m_values;

        /// <param name="values">The entries keyed by value (int to <see cref="BitFieldEntry"/>).</param>
        /// <param name="defaultEntry">The entry for a value with no entry of its own; may be null.</param>
        public BitField(string name, string abbr, int mask, SortedList values, BitFieldEntry defaultEntry)
        {
            Name = name;
            Abbr = abbr;
            Mask = mask;
            m_values = values ?? new SortedList();
            Default = defaultEntry;
        }

        public string Name { get; }

        public string Abbr { get; }

        public int Mask { get; }

        public BitFieldEntry Default { get; }

        /// <summary>
        /// The values that have an entry, in ascending order.
        /// </summary>
        public ICollection Values => m_values.Keys;

        /// <summary>
        /// The entry for <paramref name="value"/>, or <see cref="Default"/> when it has none.
        /// </summary>
        public BitFieldEntry this[int value] => (BitFieldEntry)m_values[value] ?? Default;
    }

    /// <summary>
    /// The text and colour shown for one value of a <see cref="BitField"/>.
    /// </summary>
    public class BitFieldEntry
    {
        public BitFieldEntry(string text, System.Drawing.Color color)
        {
            Text = text;
            Color = color;
        }

        public string Text { get; }

        public System.Drawing.Color Color { get; }
    }
}
