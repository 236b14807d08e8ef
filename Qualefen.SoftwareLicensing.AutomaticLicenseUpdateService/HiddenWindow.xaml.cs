/*
 * Window class backed by XAML that only loads its component tree.
 */
using System.Windows;

namespace Qualefen.SoftwareLicensing.AutomaticLicenseUpdateService
{
    public partial class HiddenWindow : Window
    {
        public HiddenWindow()
        {
            InitializeComponent();
        }
    }
}
