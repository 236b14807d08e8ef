using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using DordaVio.DataAnalysis;

namespace DordaVio.Toolbox.Controls.Controls
{
    /// <summary>
    /// Picks one name from the available ones. The pick is the current item of the default view
    /// of <see cref="Names"/>, which the caller reads once the dialog returns true.
    /// </summary>
    public partial class ChooseQuantifiedNameWindow
    {
        public NameFilter Filter { get; } = new NameFilter();

        /// <param name="nameFilterPredicate">Which names are offered; null offers them all.</param>
        public ChooseQuantifiedNameWindow(
            Func<QuantifiedName, bool> nameFilterPredicate,
            string resourceTypeNameInUI,
            IEnumerable<IHasName> availableNames)
        {
            InitializeComponent();

            Title = string.Format(
                CultureInfo.CurrentCulture,
                ControlsResources.ChooseQuantifiedNameWindowTitle,
                resourceTypeNameInUI);

            Names = availableNames
               .Select(item => item.Name)
               .Where(name => nameFilterPredicate == null || nameFilterPredicate(name))
               .OrderBy(name => name.Name)
               .ToList();

            ICollectionView view = CollectionViewSource.GetDefaultView(Names);
            view.Filter = item => Filter.IsMatch(((QuantifiedName)item).Name);
            Filter.FilterChanged += (s, e) => view.Refresh();

            DataContext = this;
        }

        public IList<QuantifiedName> Names { get; }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
