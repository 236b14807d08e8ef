using System.ComponentModel;
using System.Windows;

namespace DordaVio.Icd.Controls
{
    /// <summary>
    /// Tells whether the code runs inside a XAML designer rather than in the program.
    /// </summary>
    public static class DesignTimeHelpers
    {
        public static bool IsInDesignMode
        {
            get { return DesignerProperties.GetIsInDesignMode(new DependencyObject()); }
        }
    }
}
