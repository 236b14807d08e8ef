namespace DordaVio.Toolbox.Displays
{
	using System;

	/// <summary>
	/// Identifies the Display's help file.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple=false, Inherited=false)]
	public sealed class HelpFileAttribute : Attribute
	{
		string m_name;

		/// <summary>
		/// Initializes a new HelpFileAttribute.
		/// </summary>
		/// <param name="name">The file name of the Display's help file.</param>
		public HelpFileAttribute(string name)
		{
			// A null file name is rejected so Name is never null.
			if (name == null)
			{
				throw new ArgumentNullException("name");
			}
			// Set only here, so the name cannot change after construction.
			m_name = name;
		}

		/// <summary>
		/// Gets the name of the Display help file.
		/// </summary>
		/// <value>The file name of the help file.</value>
		public string Name
		{
			get
			{
				return m_name;
			}
		}
	}
}
