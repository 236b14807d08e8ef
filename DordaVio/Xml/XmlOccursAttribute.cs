/*
 * Property-level attribute that records a minimum and a maximum occurrence count; the constructor
 * and setters store the values as given.
 */
using System;

namespace DordaVio.Xml
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public class XmlOccursAttribute : Attribute
    {
        /// <summary>
        /// With the parameterless constructor, both bounds stay at 1, meaning exactly one
        /// occurrence.
        /// </summary>
        private int _maxOccurs = 1;
        private int _minOccurs = 1;

        public XmlOccursAttribute() { }
        public XmlOccursAttribute(int minOccurs, int maxOccurs)
        {
            this._minOccurs = minOccurs;
            this._maxOccurs = maxOccurs;
        }

        public int MinOccurs
        {
            get { return _minOccurs; }
            set { _minOccurs = value; }
        }
        public int MaxOccurs
        {
            get { return _maxOccurs; }
            set { _maxOccurs = value; }
        }
    }
}
