using System;

namespace Qualefen.Toolbox.Media
{
	/// <summary>
	/// A format for which an encoder is installed, with the Media Foundation subtype that selects it.
	/// </summary>
	public class SupportedFormat<T>
	{
		public SupportedFormat(T type, Guid subType)
		{
			Type = type;
			SubType = subType;
		}

		public T Type { get; private set; }
		public Guid SubType { get; private set; }
	}
}
