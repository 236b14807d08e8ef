using System;

namespace DordaVio.Forms
{
	/// <summary>
	/// Specifies the default logo image embedded in an executable assembly.
	/// </summary>
	[AttributeUsage(AttributeTargets.Assembly)]
	public class AssemblyLogoAttribute : Attribute 
	{
		/// <summary>
		/// AttributeUsage leaves AllowMultiple at false, so an assembly carries at most one logo.
		/// Both names are stored exactly as given, and nothing here checks that the resource
		/// exists.
		/// </summary>
		private string m_baseName;
        private string m_resourceName;

		/// <summary>
		/// Locates the embedded <see cref="System.Drawing.Image"/> in the compiled ResouceAssembly.
		/// </summary>
		/// <param name="baseName">
        /// The default namespace and compiled file name of the assembly.
		/// </param>
		/// <param name="resourceName">
		/// The name of the image file embedded in the resources collection.
		/// </param>
		public AssemblyLogoAttribute(string baseName, string resourceName) 
		{
			m_baseName = baseName;
			m_resourceName = resourceName;
		}

        /// <summary>
        /// The base name of the logo image resource for this assembly.
        /// </summary>
		public string BaseName
		{
			get { return m_baseName; }
			set { m_baseName = value; }
		}

        /// <summary>
        /// The name of the logo image resource for this assembly.
        /// </summary>
		public string ResourceName 
		{
			get { return m_resourceName; }
			set { m_resourceName = value; }
		}
	}
}
