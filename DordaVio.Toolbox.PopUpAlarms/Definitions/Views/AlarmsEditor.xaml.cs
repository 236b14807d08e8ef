using System.Windows;
using System.Windows.Controls;
using DordaVio.Toolbox.PopUpAlarms.Definitions.ViewModels;

namespace DordaVio.Toolbox.PopUpAlarms.Definitions.Views
{
    /// <summary>
    /// The editor of the alarms and qualifiers; its DataContext is an AlarmDefinitionsViewModel.
    /// </summary>
    public partial class AlarmsEditor : Window
    {
        static AlarmsEditor()
        {
            Toolbox.Controls.Utility.ControlsInitializer.Initialize();
        }

        public AlarmsEditor()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The qualifier's condition commands follow the condition selected in its tree.
        /// </summary>
        private void ConditionTree_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            var qualifier = ((FrameworkElement)sender).DataContext as QualifierViewModel;
            if (qualifier != null)
            {
                qualifier.UpdateCanExecuteCommands(e.NewValue as ConditionViewModel);
            }
        }
    }
}
