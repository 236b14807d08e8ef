using System;
using System.Runtime.Serialization;
using DordaVio.DataAnalysis;


namespace DordaVio.Toolbox
{
    /// <summary>
    /// Generic set of properties derived from a specific Quantified Name
    /// Allows polymorphic Clone as well as generic lookup
    /// </summary>
    internal abstract class KeyedPropertySet : PropertySet<QuantifiedName>
    {
        /// <summary>
        /// Decides whether the display name carries a quantity suffix; it changes only through
        /// Embellished.
        /// </summary>
        private bool m_embellished;
        /// <summary>
        /// One units database is shared by every property set, to look up quantity descriptions.
        /// </summary>
        private static UnitsDatabase m_unitsDatabase = new UnitsDatabase();
        protected abstract string QuantityIdentifier { get; }
        protected abstract string UnitIdentifier { get; }
        protected abstract string UserUnitIdentifier { get; }

        /// <summary>
        /// Constructor - builds an empty collection
        /// </summary>
        /// <param name="quantifiedName">Name for the associated property set</param>
        protected internal KeyedPropertySet(QuantifiedName quantifiedName) : base(quantifiedName, quantifiedName.Name)
        {
        }

        /// <summary>
        /// Constructor - builds a new collection that copy's the provided properties from an existing entry
        /// </summary>
        /// <param name="quantifiedName">Name for the associated property set</param>
        /// <param name="copyFrom">Properties to copy initial values from</param>
        protected internal KeyedPropertySet(QuantifiedName quantifiedName, PropertySet copyFrom) : base(quantifiedName, quantifiedName.Name, copyFrom)
        {
        }

        /// <summary>
        /// Constructor - Serialization
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        protected internal KeyedPropertySet(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        internal bool Embellished
        {
            get { return m_embellished; }
            set
            {
                // Setting the same value returns early, so no Changed event is raised without a
                // real change.
                if (value == m_embellished)
                {
                    // already in the requested state
                    return;
                }
                m_embellished = value;
                (this[DisplayNameIdentifier] as RealProperty).SetValue(m_embellished ? EmbellishedName : RawDisplayName);
                
                // we must generate an event to remain sync'd
                OnChanged(EventArgs.Empty);
            }
        }

        private string EmbellishedName
        {
            get
            {
                // we embellish for things that don't have a raw quantity matched with another quantity
                // we'd rather have a row called rotor.Displacement that is distance and one that is a linear quantity
                // but won't compare against strain gauges etc. than ones which already have the quantity name in them
                // all concepts have a "Quantity" name - this is QuantifiedName in the context of this intellisense stuff
                return RawDisplayName + "." + m_unitsDatabase.QuantityDesc(KeyName.Quantity);
            }
        }

        /// <summary>
        /// Gives the value for each default property; unknown names return null.
        /// </summary>
        protected override object GetDefault(string name)
        {
            object result = null;
            if (name == DisplayNameIdentifier)
            {
                // The default follows the current embellished state, so it matches whatever
                // Embellished last wrote.
                result = this.m_embellished ? EmbellishedName : RawDisplayName;
            }
            else if (name == QuantityIdentifier)
            {
                result = KeyName.Quantity;
            }
            else if (name == UnitIdentifier)
            {
                // New sets start with no unit, and the user unit starts as an empty string.
                result = Unit.SI;
            }
            else if (name == UserUnitIdentifier)
            {
                result = String.Empty;
            }
            return result;
        }

        protected override string[] GetDefaultIdentifiers()
        {
            // These four identifiers are the properties every keyed set starts with.
            return new[] { DisplayNameIdentifier, QuantityIdentifier, UnitIdentifier, UserUnitIdentifier };
        }

        protected override bool IsDefaultReadOnly(string name)
        {
            bool result = false;
            // the generic property factory handles any requests for settig the names which may be allowed
            // if the sub classes allow for that
            if (name == DisplayNameIdentifier)
            {
                // Only the display name is read-only by default; quantity, unit and user unit stay
                // writable and so are saved.
                result = true;
            }
            return result;
        }

    }
}
