/*
 * Preferences window whose constructor only loads its XAML layout; the caller supplies its
 * DataContext.
 */
using System.Windows;
using System.Windows.Controls;

namespace DordaVio.Toolbox.TelemetryConverter.UI;

/// <summary>Interaction logic for PreferencesDialog.xaml</summary>
public partial class PreferencesDialog : Window
{
    public PreferencesDialog()
    {
        InitializeComponent();
    }
}
