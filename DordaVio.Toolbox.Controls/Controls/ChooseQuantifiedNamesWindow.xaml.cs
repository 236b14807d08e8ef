/*
 * Shows a dialog where the user moves QuantifiedName items between an available list and a
 * selected list, editing a private copy of the caller's collection. Each change to the copy
 * refreshes the available view. That view's filter hides names already selected, names with no
 * text and names the shared NameFilter rejects, and edits to the filter refresh it too. Add and
 * Remove are enabled by each list box's selection, and only Ok writes the copy back into the
 * caller's collection.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Qualefen.UI;
using DordaVio.DataAnalysis;

namespace DordaVio.Toolbox.Controls.Controls
{
   /// <summary>
   /// Interaction logic for ChooseQuantifiedNamesWindow.xaml
   /// </summary>
   public partial class ChooseQuantifiedNamesWindow : IDisposable
   {
      public NameFilter Filter { get; } = new NameFilter();

      public ChooseQuantifiedNamesWindow(
         ObservableCollection<QuantifiedName> selectedNames, 
         IEnumerable<QuantifiedName> availableNames,
         string resourceTypeNameInUI)
      {
         InitializeComponent();

         Title = string.Format(
            CultureInfo.CurrentCulture,
            ControlsResources.ChooseQuantifiedNameWindowTitle,
            resourceTypeNameInUI);

         // We don't actually bind to this collection. Reason is that if the user hits Cancel, we don't want to have
         // changed it.
         m_existingSelectedNames = selectedNames;

         SelectedNames = new ObservableCollection<QuantifiedName>(selectedNames);
         // Refreshing on every change makes moved names leave or rejoin the available list at
         // once.
         SelectedNames.CollectionChanged += SelectedNames_CollectionChanged;
         CollectionViewSource.GetDefaultView(SelectedNames).SortDescriptions.Add(
            new SortDescription("Name", ListSortDirection.Ascending));

         AvailableNames = availableNames;
         // The available list box shows this default view, so the filter and sort set here reach
         // the list.
         m_availableNamesView = CollectionViewSource.GetDefaultView(AvailableNames);
         m_availableNamesView.Filter = DoesNamePassFilter;
         m_availableNamesView.SortDescriptions.Add(
            new SortDescription("Name", ListSortDirection.Ascending));
         m_availableNamesView.MoveCurrentToFirst();

         // Both commands start disabled; the list-box SelectionChanged handlers set these flags
         // and re-query the commands.
         m_isAddEnabled = false;
         m_isRemoveEnabled = false;

         Add = new SimpleCommand(OnAdd, IsAddEnabled);
         Remove = new SimpleCommand(OnRemove, IsRemoveEnabled);
         Ok = new SimpleCommand(OnOk);

         SelectedNamesListBox.SelectionChanged += SelectedNamesListBox_SelectionChanged;
         AvailableNamesListBox.SelectionChanged += AvailableNamesListBox_SelectionChanged;

         Filter.FilterChanged += (s, e) => 
         { 
            m_availableNamesView.Refresh();
         };

         DataContext = this;

         Loaded += ChooseQuantifiedNamesWindow_Loaded;
      }

      public void Dispose()
      {
         Dispose(true);
         GC.SuppressFinalize(this);
      }

      /// <summary>
      /// Detaches the collection and list-box selection handlers attached in the constructor; with
      /// disposing false nothing is done.
      /// </summary>
      void Dispose(bool disposing)
      {
         if (disposing)
         {
            SelectedNames.CollectionChanged -= SelectedNames_CollectionChanged;
            SelectedNamesListBox.SelectionChanged -= SelectedNamesListBox_SelectionChanged;
            AvailableNamesListBox.SelectionChanged -= AvailableNamesListBox_SelectionChanged;
         }
      }

      public ObservableCollection<QuantifiedName> SelectedNames { get; }
      public IEnumerable<QuantifiedName> AvailableNames { get; }
      public SimpleCommand Add { get; }

      private void OnAdd()
      {
         // Snapshot first: each Add refreshes the available view, which drops the item from the
         // list box and so changes SelectedItems mid-loop.
         foreach (var item in AvailableNamesListBox.SelectedItems.Cast<QuantifiedName>().ToList())
         {
            SelectedNames.Add(item);
         }
      }

      public SimpleCommand Remove { get; }

      private void OnRemove()
      {
         // Snapshot first, since each Remove takes the item out of this list box's items and
         // changes SelectedItems mid-loop.
         foreach (var item in SelectedNamesListBox.SelectedItems.Cast<QuantifiedName>().ToList())
         {
            SelectedNames.Remove(item);
         }
      }

      public SimpleCommand Ok { get; }

      /// <summary>
      /// Syncs the caller's collection in place rather than replacing it, so anything bound to it
      /// sees single removals and additions. Example: caller has {A, B}, copy has {B, C}; A is
      /// removed, then C added, leaving {B, C}.
      /// </summary>
      private void OnOk()
      {
         // Remove items which aren't in the selected names.
         foreach (var item in m_existingSelectedNames.Except(SelectedNames).ToList())
         {
            m_existingSelectedNames.Remove(item);
         }

         // Add items which are in selected names but are not already there.
         foreach (var item in SelectedNames.Except(m_existingSelectedNames))
         {
            m_existingSelectedNames.Add(item);
         }

         // Closing the window any other way never runs this, so the caller's collection stays as
         // it was.
         DialogResult = true;
         Close();
      }

      private void ChooseQuantifiedNamesWindow_Loaded(object sender, RoutedEventArgs e)
      {
         // Hmmmmmmmmmm..... annoying gubbins here. 
         // Seems to be the cleanest way to use Owner's icon...!
         if (Owner == null == false)
         {
            // Owner is read at Loaded rather than in the constructor, by which point a caller may
            // have set it; with no owner the icon is left alone.
            Icon = Owner.Icon;
         }
      }

      private void SelectedNames_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
      {
         m_availableNamesView.Refresh();
      }

      private void SelectedNamesListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
      {
         // RaiseCanExecuteChanged makes bound controls re-query IsRemoveEnabled, which returns
         // this flag.
         m_isRemoveEnabled = SelectedNamesListBox.SelectedItems.Count != 0;
         Remove.RaiseCanExecuteChanged();
      }

      private void AvailableNamesListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
      {
         m_isAddEnabled = AvailableNamesListBox.SelectedItems.Count != 0;
         Add.RaiseCanExecuteChanged();
      }

      /// <summary>
      /// Example: a name "Abc" that the filter matches passes only if it is not already in
      /// SelectedNames; a null item or a null or empty Name never passes.
      /// </summary>
      private bool DoesNamePassFilter(object item)
      {
         var passes = false;

         var quantifiedName = (QuantifiedName) item;
         if (!string.IsNullOrEmpty(quantifiedName?.Name))
         {
            if (Filter.IsMatch(quantifiedName.Name))
            {
               passes = !SelectedNames.Contains(quantifiedName);
            }
         }

         return passes;
      }

      private bool IsAddEnabled()
      {
         return m_isAddEnabled;
      }

      private bool IsRemoveEnabled()
      {
         return m_isRemoveEnabled;
      }

      readonly ObservableCollection<QuantifiedName> m_existingSelectedNames;
      readonly ICollectionView m_availableNamesView;

      bool m_isAddEnabled;
      bool m_isRemoveEnabled;
   }
}
