namespace DordaVio.Toolbox.Displays.Dash.Controls {

    using System;
    using System.Windows;

    /// <summary>
    /// Shows the dash's diagnostic report as read-only text.
    /// </summary>
    public partial class DiagnosticWindow : Window {

        public DiagnosticWindow(String message) {
            InitializeComponent();
            MessageTextBox.Text = message;
        }
    }
}
