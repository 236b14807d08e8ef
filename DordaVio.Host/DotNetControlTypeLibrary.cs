using System;
using System.IO;
using System.Reflection;
using System.Collections.Generic;

using System.Drawing;
using DordaVio.Toolbox;
using DordaVio.Toolbox.Displays;

/// <summary>
/// A cache of .NET types that can be created at run time by the Toolbox.
/// </summary>
internal partial class DotNetControlTypeLibrary
{
    /// <summary>
    /// The file name pattern for a DLL.
    /// </summary>
    private static string s_dllPattern = @"*.dll";

    /// <summary>
    /// Name of the sub-directory that holds control assemblies.
    /// </summary>
    private static string s_controlsSubDirectoryName = @"Controls";

    /// <summary>
    /// Name of the export sub-directory.
    /// </summary>
    private static string s_exportSubDirectoryName = @"Export";

    /// <summary>
    /// Provides a list of displays that are available.
    /// </summary>
    public static TypeDictionary Displays
    {
        // Each read triggers a rescan only while the dirty flag is set, so callers always see
        // lists filled from the last scan.
        get
        {
            FindControlsIfDirty();
            return s_displays;
        }
    }

    /// <summary>
    /// Provides a list of configuration pages that are available.
    /// </summary>
    public static TypeDictionary ConfigurationPages
    {
        get
        {
            FindControlsIfDirty();
            return s_configurationPages;
        }
    }

    /// <summary>
    /// Provides descriptions of the display types that are available.
    /// </summary>
    public static DisplayTypeDescriptionList DisplayTypeDescriptions
    {
        get
        {
            FindControlsIfDirty();
            return s_displayTypeDescriptions;
        }
    }

    /// <summary>
    /// Maps a type's full name to the assembly that holds it, so a later lookup can create the type
    /// from that assembly.
    /// </summary>
    public class TypeDictionary : Dictionary<string, Assembly>
    {

    }

    /// <summary>
    /// Holds one entry per display type that was added, in the order the scan found them.
    /// </summary>
    public class DisplayTypeDescriptionList : List<DisplayTypeDescription>
    {
    }

    public partial class DisplayTypeDescription : IDisposable
    {
        public string TypeName;
        public string Name;
        /// <summary>
        /// Holds the GDI bitmap handle from GetHbitmap, boxed as a value type, or null when the
        /// type has no usable toolbox image.
        /// </summary>
        public ValueType BitmapHandle;
        /// <summary>
        /// Width and height are the toolbox bitmap's size in pixels, or 0 when there is no bitmap.
        /// </summary>
        public Int32 Width;
        public Int32 Height;

        public PaneType PaneType;
        public LicenseLevel RequiredLicense;

        public DisplayTypeDescription(string typeName, string name, ValueType bitmapHandle, Int32 width, Int32 height, PaneType paneType
            , LicenseLevel requireLicense)
        {
            TypeName = typeName;
            Name = name;
            BitmapHandle = bitmapHandle;
            Width = width;
            Height = height;
            PaneType = paneType;
            RequiredLicense = requireLicense;
        }
        #region IDisposable Members

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                DisposeUnmanaged();
            }
        }

        /// <summary>
        /// The finalizer is suppressed only after the handle clean-up has run, and KeepAlive keeps
        /// the object from being collected before that point.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
            GC.KeepAlive(this);
        }

        #endregion

    }

    /// <summary>
    /// Find all the .NET display and configuration page types available.
    /// </summary>
    /// <param name="targetDirectoryName">
    /// The directory to search for control assemblies.
    /// </param>
    private static void FindControls(string targetDirectoryName)
    {
        // A directory that is missing or cannot be opened leaves every list unchanged, and no
        // error is raised.
        if (Directory.Exists(targetDirectoryName))
        {
            DirectoryInfo directoryInfo = null;
            try
            {
                directoryInfo = new DirectoryInfo(targetDirectoryName);
            }
            catch (System.Security.SecurityException)
            {
                // Cannot get a directory object.
            }
            if (directoryInfo != null)
            {
                // All assemblies are loaded before any types are inspected, so an attribute in one
                // assembly can name types whose assemblies are loaded by this same pass.
                FileInfo[] files = directoryInfo.GetFiles(s_dllPattern);
                List<Assembly> assemblies = new List<Assembly>();
                // Load the assemblies in one pass.
                foreach (FileInfo file in files)
                {
                    Assembly assembly = null;
                    try
                    {
                        // A file that is not a loadable .NET assembly (a native DLL, a locked file
                        // or a denied one) is skipped in silence, so one bad file does not stop
                        // the scan.
                        assembly = Assembly.LoadFrom(file.FullName);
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
                    catch (System.Security.SecurityException)
                    {
                    }
                    catch (ArgumentException)
                    {
                    }
                    if (assembly != null)
                    {
                        assemblies.Add(assembly);
                    }
                }

                // Then search for types in the loaded assemblies.
                foreach (Assembly assembly in assemblies)
                {
                    Object[] attributes = assembly.GetCustomAttributes(typeof(ContainsDisplaysAttribute), true);
                    // Only an assembly that carries exactly one attribute is used; if it carries
                    // none, nothing in it is registered.
                    if (attributes.Length == 1)
                    {
                        foreach (Type type in ((ContainsDisplaysAttribute)attributes[0]).Types)
                        {
                            HandleDisplayType(assembly, type);
                        }
                    }

                    attributes = assembly.GetCustomAttributes(typeof(ContainsConfigurationPagesAttribute), true);
                    if (attributes.Length == 1)
                    {
                        foreach (Type type in ((ContainsConfigurationPagesAttribute)attributes[0]).Types)
                        {
                            HandleConfigurationPageType(assembly, type);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Returns true only when the type is new to the list, carries exactly one DisplayAttribute,
    /// and derives from a Windows Forms or WPF control.
    /// </summary>
    private static bool HandleDisplayType(Assembly assembly, Type type)
    {
        bool added = false;

        // Must have the display attribute.
        object[] attributes = type.GetCustomAttributes(typeof(DisplayAttribute), true);
        if (attributes.Length == 1)
        {
            string typeName = type.ToString();
            // Don't add what we already have.
            if (!s_displays.ContainsKey(typeName))
            {
                PaneType paneType;
                // The Windows Forms check comes first, so a type that matched both families would
                // be hosted as Win32.
                if( typeof( System.Windows.Forms.Control ).IsAssignableFrom( type ) )
                {
                    paneType = PaneType.Win32;
                }
                else if( IsWpfControl( type ) )
                {
                    paneType = PaneType.Wpf;
                }
                else
                {
                    // Not a supported Control type.
                    return (added);
                }

                // Add the type to our list of available display types.
                s_displays.Add( typeName, assembly );

                // Capture the information about this type that a front-end
                // might need.
                DisplayAttribute displayAttribute = (DisplayAttribute)attributes[0];
                ValueType resource_handle = null;
                Int32 width = 0;
                Int32 height = 0;
                attributes = type.GetCustomAttributes(typeof(System.Drawing.ToolboxBitmapAttribute), true);
                if (attributes.Length == 1)
                {
                    Bitmap bitmap = ((System.Drawing.ToolboxBitmapAttribute)attributes[0]).GetImage(type) as Bitmap;
                    if (bitmap != null)
                    {
                        // Changes the bottom-right pixel of the bitmap. For a 16x16 image that is
                        // pixel (15,15); an image with a zero size is left as it is.
                        if (bitmap.Width > 0 && bitmap.Height > 0)
                        {
                            int x2 = bitmap.Width - 1;
                            int y2 = bitmap.Height - 1;
                            // Mark the bottom-right pixel with a low-intensity colour.
                            bitmap.SetPixel(x2, y2, s_borderColor);
                        }
                        // GetHbitmap creates a GDI object that the caller must free; the
                        // description holds it until it is disposed.
                        resource_handle = bitmap.GetHbitmap();
                        width = bitmap.Width;
                        height = bitmap.Height;
                    }
                }
                // Add it to the display type description list.
                DisplayTypeDescription displayDescription =
                    new DisplayTypeDescription(typeName, displayAttribute.Name,
                                               resource_handle, width, height, paneType, displayAttribute.RequiredLicense);
                s_displayTypeDescriptions.Add(displayDescription);

                added = true;
            }
        }

        return (added);
    }

    /// <summary>
    /// Returns true only when the type carries exactly one ConfigurationPageAttribute and its full
    /// name has not been registered yet.
    /// </summary>
    private static bool HandleConfigurationPageType(Assembly assembly, Type type)
    {
        bool added = false;

        // Must have the configuration page attribute.
        object[] attributes = type.GetCustomAttributes(typeof(ConfigurationPageAttribute), true);
        if (attributes.Length == 1)
        {
            string typeName = type.ToString();
            // Don't add what we already have.
            if (!s_configurationPages.ContainsKey(typeName))
            {
                // Add the type to our list of available configuration page types.
                s_configurationPages.Add(typeName, assembly);
                added = true;
            }
        }
        return (added);
    }

    /// <summary>
    /// A low-intensity grey used to mark toolbox bitmaps.
    /// </summary>
    private static Color s_borderColor = System.Drawing.Color.FromArgb(255, 127, 127, 127);

    /// <summary>
    /// Starts as true, so the first read of any public list runs the scan.
    /// </summary>
    private static bool s_controlsDirty = true;
    private static TypeDictionary s_displays = new TypeDictionary();
    private static TypeDictionary s_configurationPages = new TypeDictionary();
    private static DisplayTypeDescriptionList s_displayTypeDescriptions = new DisplayTypeDescriptionList();
}
