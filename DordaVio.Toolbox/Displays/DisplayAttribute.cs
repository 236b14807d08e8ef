namespace DordaVio.Toolbox.Displays
{
	using System;

	/// <summary>
	/// Identifies the Display when used in a context where the PiComponent has knowledge of it.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple=false, Inherited=false)]
	public sealed class DisplayAttribute : Attribute
	{
		/// <summary>
		/// Initializes a new DisplayAttribute.
		/// </summary>
		/// <param name="name">The name of the Display.</param>
		/// <param name="requiredLicense">The level of license required to use the Display.</param>
		public DisplayAttribute(string name, LicenseLevel requiredLicense)
		{
			// A null name is rejected so Name is never null.
			if (name == null)
			{
				throw new ArgumentNullException("name");
			}
			Name = name;
			// Both values are set once here; the private setters keep them fixed afterwards.
			RequiredLicense = requiredLicense;
		}

		/// <summary>
		/// Gets the name of the Display.
		/// </summary>
		/// <value>The name of the Display.</value>
		public string Name
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets the level of license required to use this Display.
		/// </summary>
		/// <value>The required license level.</value>
		public LicenseLevel RequiredLicense
		{
			get;
			private set;
		}
	}
}
