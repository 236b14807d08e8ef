/*
 * Holds a name, a GUID and a byte array, set once in the constructor and exposed through get-only
 * properties.
 */
using System;
using System.Diagnostics;

namespace DordaVio.Toolbox.TelemetryConverter.Input
{
	[DebuggerDisplay("{Name}")]
	public sealed class Blob : IBlob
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
}
