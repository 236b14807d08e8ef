/*
 * Keeps a changeable quantity-and-unit value inside a definitions tree, so that each property
 * change is reported to the root as a change to be saved. Serialize writes a version number and
 * then the four fields, and Deserialize reads them back in that same order.
 */
using System.IO;
using DordaVio.Toolbox.Controls.Utility;

namespace DordaVio.Toolbox.Controls.Definitions
{
    /// <summary>
    /// A <see cref="VariableUnitValue"/> held by a definition: it is persisted with it, and its
    /// changes are changes of the definitions to be saved.
    /// </summary>
    public class VariableQuantityAndUnitValue : VariableUnitValue
    {
        private const int s_currentVersion = 1;

        public VariableQuantityAndUnitValue(Definitions definitions)
        {
            Root = definitions;
            // Every PropertyChanged reaches the root, including the Units notice that a Quantity
            // change also raises. With a null root, nothing is reported.
            PropertyChanged += (sender, e) => Root?.FirePersistedStateChanged();
        }

        public Definitions Root { get; }

        public VariableQuantityAndUnitValue Clone()
        {
            // The clone's initializer goes through the property setters, so any value that differs
            // from the defaults fires the clone's handler and reports a change to the shared root.
            return new VariableQuantityAndUnitValue(Root) { Quantity = Quantity, Unit = Unit, DecimalPlaces = DecimalPlaces, Contents = Contents };
        }

        public void Serialize(BinaryWriter writer)
        {
            writer.Write(s_currentVersion);
            writer.Write(Contents);
            writer.Write(DecimalPlaces);
            writer.WriteEnum(Quantity);
            writer.WriteEnum(Unit);
        }

        public void Deserialize(BinaryReader reader)
        {
            // A stream that leads with a version above 1 is refused with an IOException, which
            // PasteFromClipboard turns into false. A stream with version 1 or lower is read with
            // this layout.
            if (reader.ReadInt32() > s_currentVersion)
            {
                throw new IOException(PersistableElement.PersistenceVersionTooNew);
            }
            Contents = reader.ReadDouble();
            DecimalPlaces = reader.ReadInt32();
            Quantity = reader.ReadEnum<Quantity>();
            Unit = reader.ReadEnum<Unit>();
        }
    }
}
