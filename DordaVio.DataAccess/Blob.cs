using System;

namespace DordaVio.DataAccess
{
    /// <summary>
    /// A named block of bytes of a data set; Guid is its category.
    /// </summary>
    public sealed class Blob
    {
        public Blob(string name, Guid guid, byte[] data)
        {
            Name = name;
            Guid = guid;
            Data = data;
        }

        public string Name { get; }

        public Guid Guid { get; }

        public byte[] Data { get; }
    }

    /// <summary>
    /// A named constant value of a data set.
    /// </summary>
    public sealed class Constant
    {
        public Constant(string name, string comment, double value)
        {
            Name = name;
            Comment = comment;
            Value = value;
        }

        public string Name { get; }

        public string Comment { get; }

        public double Value { get; }
    }
}
