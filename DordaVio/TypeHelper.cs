using System;
using System.IO;
using System.Reflection;
using System.Security;

namespace DordaVio
{
    /// <summary>
    /// Provides common static methods for working with types, type names and assemblies.
    /// </summary>
    public static class TypeHelper 
	{
        /// <summary>
        /// Gets a <see cref="Type"/> value given an input <paramref name="typeName"/>, <paramref name="assemblyName"/>
        /// and <paramref name="codebase"/>.
        /// </summary>
        /// <param name="typeName">Type name of desired <see cref="Type"/>.</param>
        /// <param name="assemblyName">Assembly name of desierd <see cref="Type"/>.</param>
        /// <param name="codebase">Code base (i.e. assembly path) of desired <see cref="Type"/>.</param>
        /// <returns><see cref="Type"/> value for given <paramref name="typeName"/>, <paramref name="assemblyName"/> and <paramref name="codebase"/>.</returns>
		public static Type GetType(string typeName, string assemblyName, string codebase)
		{
			Type type = null;

			if (!string.IsNullOrEmpty(typeName))
			{
				// Type.GetType finds only types in mscorlib and the calling assembly unless
				// typeName is assembly-qualified. Other types need the assembly load that follows.
				type = Type.GetType(typeName);

				if (type == null)
				{
					// If type is not local, then try to get it from the assembly or assembly specification
					var assembly = LoadAssembly(assemblyName, codebase);

					if (assembly != null)
						type = assembly.GetType(typeName, false);
				}
			}

			return type;
		}

        /// <summary>
        /// Gets a <see cref="Assembly"/> value given an input <paramref name="assemblyName"/>
        /// and <paramref name="codebase"/>.
        /// </summary>
        /// <param name="assemblyName">Assembly name of desierd <see cref="Type"/>.</param>
        /// <param name="codebase">Code base (i.e. assembly path) of desired <see cref="Type"/>.</param>
        /// <returns><see cref="Assembly"/> value for given <paramref name="assemblyName"/> and <paramref name="codebase"/>.</returns>
        public static Assembly LoadAssembly(string assemblyName, string codebase)
		{
			Assembly assembly = null;

			// See if assembly is already loaded
			if (!string.IsNullOrEmpty(assemblyName))
			{
				try
				{
					// Load failures are swallowed so that the code can fall back to the codebase
					// path. Other exception types still propagate.
					assembly = Assembly.Load(assemblyName);
				}
                catch (FileNotFoundException)
                {
                }
                catch (FileLoadException)
                {
                }
                catch (BadImageFormatException)
                {
                }
			}
			
			// Note that loaded assembly reference can be modified by above Load call (hence check again below)
			if (assembly == null && !string.IsNullOrEmpty(codebase) && File.Exists(codebase))
			{
				// Attempt to load assembly directly from its codebase
				try
				{
					assembly = Assembly.LoadFrom(codebase);
				}
                catch (FileNotFoundException)
                {
                }
                catch (FileLoadException)
                {
                }
                catch (BadImageFormatException)
                {
                }
                catch (SecurityException)
                {
                }
			}

			return assembly;
		}

		/// <summary>
		/// Parses type string using .NET framework type naming convention.
		/// </summary>
		/// <param name="typeString">.NET framework formatted type string.</param>
		/// <returns>.NET <see cref="Type"/> represented by <paramref name="typeString"/>.</returns>
		/// <remarks>
		/// Both .NET and C++ style type names are recognized, ignoring case. Returned type will be null if
		/// <paramref name="typeString"/> is null, empty or not recognized.
		/// </remarks>
		public static Type Parse(string typeString)
		{
			Type type = null;

			if (!string.IsNullOrEmpty(typeString))
			{
                // Test for .NET boolean type
                if (string.Compare(typeString, "Bool", true) == 0 || string.Compare(typeString, "Boolean", true) == 0)
					type = typeof(bool);
				// Test for .NET and C++ 8-bit types
                else if (string.Compare(typeString, "UInt8", true) == 0 || string.Compare(typeString, "Byte", true) == 0 ||
					     string.Compare(typeString, "Char", true) == 0)
                    type = typeof(byte);
                else if (string.Compare(typeString, "Int8", true) == 0 || string.Compare(typeString, "SByte", true) == 0)
                    type = typeof(sbyte);
				// Test for .NET and C++ 16-bit types
				else if (string.Compare(typeString, "UInt16", true) == 0 || string.Compare(typeString, "Word", true) == 0)
					type = typeof(ushort);
				else if (string.Compare(typeString, "Int16", true) == 0 || string.Compare(typeString, "Short", true) == 0)
					type = typeof(short);
				// Test for .NET and C++ 32-bit types
				else if (string.Compare(typeString, "UInt32", true) == 0 || string.Compare(typeString, "DWord", true) == 0)
                    type = typeof(uint);
                else if (string.Compare(typeString, "Int32", true) == 0 || string.Compare(typeString, "Long", true) == 0)
                    type = typeof(int);
                // Test for .NET and C++ 64-bit types
                else if (string.Compare(typeString, "Int64", true) == 0)
                    type = typeof(long);
                else if (string.Compare(typeString, "UInt64", true) == 0)
                    type = typeof(ulong);
                // Test for .NET float point types
                else if (string.Compare(typeString, "Single", true) == 0 || string.Compare(typeString, "Float", true) == 0)
                    type = typeof(float);
                else if (string.Compare(typeString, "Double", true) == 0)
                    type = typeof(double);
                // Test for .NET string type
                else if (string.Compare(typeString, "String", true) == 0)
                    type = typeof(string);
                // Test for .NET DateTime type
                else if (string.Compare(typeString, "DateTime", true) == 0)
					type = typeof(DateTime);
			}

			return type;
		}

		/// <summary>
		/// Parses type string using .NET framework type naming convention. Returns a default type in
		/// any case where type formatting cannot be determined.
		/// </summary>
		/// <param name="typeString">.NET framework formatted type string.</param>
		/// <param name="defaultType">Default type, which is value returned when any type formatting error occurs.</param>
		/// <returns>.NET type represented by <paramref name="typeString"/>, or <paramref name="defaultType"/> if an error occurs.</returns>
		/// <remarks>This function wraps <see cref="Parse(string)"/> function directly.</remarks>
		public static Type Parse(string typeString, Type defaultType)
		{
			var type = Parse(typeString);
			// A null result, whether from empty input or an unknown name, is replaced with
			// defaultType.
			return type ?? defaultType;
		}
	}
}
