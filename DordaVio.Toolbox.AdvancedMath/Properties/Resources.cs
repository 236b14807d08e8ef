// The texts and images of this assembly: the texts (the labels of ImportAction) come from
// Properties/Resources.resx, the images of the Windows Forms editors are embedded as
// DordaVio.Toolbox.AdvancedMath.Properties.*.png.
using System.Drawing;
using System.Globalization;
using System.Resources;

namespace DordaVio.Toolbox.AdvancedMath.Properties
{
    internal static class Resources
    {
        private static ResourceManager s_resourceManager;

        internal static ResourceManager ResourceManager
        {
            get
            {
                if (s_resourceManager == null)
                {
                    s_resourceManager = new ResourceManager("DordaVio.Toolbox.AdvancedMath.Properties.Resources", typeof(Resources).Assembly);
                }
                return s_resourceManager;
            }
        }

        internal static CultureInfo Culture { get; set; }

        internal static Bitmap Add { get { return new Bitmap(typeof(Resources), "Add.png"); } }
        internal static Bitmap Remove { get { return new Bitmap(typeof(Resources), "Remove.png"); } }
        internal static Bitmap icon_copy { get { return new Bitmap(typeof(Resources), "icon_copy.png"); } }
        internal static Bitmap wiz_header { get { return new Bitmap(typeof(Resources), "wiz_header.png"); } }
    }
}
