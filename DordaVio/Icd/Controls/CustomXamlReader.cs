using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Markup;

namespace DordaVio.Icd.Controls
{
	/// <summary>
	/// Static class that provides custom load and parsing behavior for XAML Markup 
	/// created by the Xaml Editor.
	/// </summary>
	/// <seealso cref="FrameworkElementEditor"/>
	public static class CustomXamlReader
	{
		#region " Methods - public "

		/// <summary>
		/// Loads an instance of a class from a XAML file
		/// </summary>
		/// <param name="xamlFile">XAML file to load</param>
		/// <returns><see cref="FrameworkElement"/> instance</returns>
		public static FrameworkElement Load(string xamlFile)
		{
			FrameworkElement rv = null;

			if (!string.IsNullOrEmpty(xamlFile))
			{
				rv = LoadFile(xamlFile);

				if (rv == null)
				{
					// Retried only when the direct load yields null, which covers a missing file,
					// a parse failure, or a root that is not a FrameworkElement.
					// Application.Current must be non-null here.
					string defaultLocation = Application.Current.Resources["DefaultCustomXamlLocation"] as string;

					if (string.IsNullOrEmpty(defaultLocation) == false)
					{
						// Path.Combine returns xamlFile unchanged when it is rooted, so an
						// absolute path is simply loaded a second time.
						rv = LoadFile(Path.Combine(defaultLocation, xamlFile));
					}
				}
			}

			return rv;
		}

		/// <summary>
		/// Processing code for the <see cref="DordaVio.Icd.Controls.CustomXamlReader.Load(string)"/> 
		/// method.
		/// </summary>
		/// <param name="fileName">File from which to load.</param>
		/// <returns>Element result.</returns>
		private static FrameworkElement LoadFile(string fileName)
		{
			FrameworkElement rv = null;

			try
			{
				// XamlReader cannot load directly from a file path,
				// so a stream is used.
				using (StreamReader reader = new StreamReader(fileName))
				{
					// The result is null when the root element is not a FrameworkElement. Any
					// exception also leaves null, so callers cannot tell the failure causes apart.
					rv = XamlReader.Load(reader.BaseStream, new ParserContext()
					{
						XamlTypeMapper = XamlTypeMapper.DefaultMapper
					}) as FrameworkElement;
				}
			}
			catch (Exception)
			{
				// Absorb it
			}

			return rv;
		}

		/// <summary>
		///  Loads an instance of a class from XAML in a string
		/// </summary>
		/// <param name="xaml">XAML as a string</param>
		/// <returns><see cref="FrameworkElement"/> instance</returns>
		public static FrameworkElement Parse(string xaml)
		{
			FrameworkElement rv = null;

			if (!string.IsNullOrEmpty(xaml))
			{
				try
				{
					// Null or empty text returns null without invoking the parser, and parse
					// errors likewise return null.
					rv = XamlReader.Parse(xaml, new ParserContext()
					{
						XamlTypeMapper = XamlTypeMapper.DefaultMapper
					}) as FrameworkElement;
				}
				catch (Exception)
				{
					// Absorb it. Presumably, we're in a Designer of some kind
				}
			}

			return rv;
		}

		#endregion
	}
}
