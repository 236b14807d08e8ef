/*
 * Keeps two persisted lists of previously opened outing files, favorites and recents, as
 * view-model collections for a view, and keeps them current as outings load. At construction it
 * reads both lists from a TStorage instance and subscribes to TOutingSelectedEvent, so each loaded
 * outing is matched by file path first against favorites, then against recents, and otherwise
 * appended as a new recent entry. Events on each entry move it between the lists when its favorite
 * flag flips, reload its file when it is selected, and refresh both collection views when its open
 * date changes. Every collection change recomputes visibility and row heights and writes the
 * changed list back to storage. Date properties reported by the open-outings model are copied onto
 * the entry last matched for this event type.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using Qualefen.Toolbox.Models;
using Qualefen.UI;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.ViewModel;
using OpenFileDialog = Microsoft.Win32.OpenFileDialog;
using DordaVio.DataAnalysis;
using Qualefen.Toolbox.Properties;
using System.Windows.Controls;

#endregion

namespace Qualefen.Toolbox.ViewModels
{
  /// <summary>
  /// TOutingSelectedEvent serves three roles: it is the event subscribed to, the type argument
  /// passed to LoadOuting, and the key into m_currentOutings. Both type arguments need
  /// parameterless constructors, because the class creates TStorage itself.
  /// </summary>
  public class RecentOutingsViewModel<TOutingSelectedEvent, TStorage> :
    NotificationObject, IDisposable
    where TOutingSelectedEvent : CompositePresentationEvent<Outing>, new()
    where TStorage : RecentOutingsListStorage, new()
  {
    #region Private Constants

    /// <summary>
    /// When this many recent outings are reached, the least recently opened entry is dropped before
    /// a new one is appended.
    /// </summary>
    private const int RecentOutingsListMaxCount = 20;

    #endregion

    #region Public Constructors

    public RecentOutingsViewModel(OutingFactory outingFactory,
      OpenOutingsModel openOutingsModel,
      IEventAggregator eventAggregator,
      IMessageService messageService)
      {
        // SelectionMode ends up as Single; the setter at the end of the constructor raises a
        // change notification only because the field first holds Multiple.
        m_selectionMode = SelectionMode.Multiple;

        m_outingFactory = outingFactory;
        m_openOutingsModel = openOutingsModel;
        m_eventAggregator = eventAggregator;
        m_messageService = messageService;

        var outingSelectedEvent = eventAggregator.GetEvent<TOutingSelectedEvent>();
        outingSelectedEvent.Subscribe(HandleOutingLoaded);

        m_recentOutingsListStorage = new TStorage();

        // Setup favorite outings.
        var favoritesList = m_recentOutingsListStorage.LoadFavoriteOutings();
        // The CollectionChanged handler is attached after the collection is filled, so loading
        // stored entries triggers no saves or visibility updates.
        FavoriteOutings = CreateOutingsCollection(favoritesList);
        FavoriteOutings.CollectionChanged += FavoriteOutings_CollectionChanged;

        // Setup recent outings.
        var recentList = m_recentOutingsListStorage.LoadRecentOutings();
        RecentOutings = CreateOutingsCollection(recentList);
        RecentOutings.CollectionChanged += RecentOutings_CollectionChanged;

        SelectionMode = SelectionMode.Single;

        // These are the default views that list bindings use; OutingInfo_FileLastOpenedDateChanged
        // refreshes them.
        m_recentOutingsCollectionView = CollectionViewSource.GetDefaultView(RecentOutings);
        m_favoritesCollectionView = CollectionViewSource.GetDefaultView(FavoriteOutings);

        m_openOutingsModel.OutingPropertiesChanged += OpenOutingsModel_OutingPropertiesChanged;

        m_currentOutings = new Dictionary<Type, OutingInfoViewModel>();

        SelectFileCommand = new DelegateCommand(ExecuteSelectFileCommand);
        
        // Initial visibility and row heights must be computed here, because no collection change
        // fires while the stored lists are loaded.
        UpdateSeparatorVisibility();
        UpdateRecentOutingsVisibility();
      }

    #endregion

    #region INotifyPropertyChanged

    /// <summary>
    /// A collection assigned through this setter does not get the CollectionChanged handler or the
    /// default view that the constructor wires to the first one.
    /// </summary>
    public OutingInfoViewModelsCollection RecentOutings
    {
      get { return m_recentOutings; }
      set
        {
          if (m_recentOutings != value)
          {
            m_recentOutings = value;
            RaisePropertyChanged(() => RecentOutings);
          }
        }
    }

    /// <summary>
    /// Favorite outings.
    /// </summary>
    public OutingInfoViewModelsCollection FavoriteOutings
    {
      get { return m_favoriteOutings; }
      set
        {
          if (m_favoriteOutings != value)
          {
            m_favoriteOutings = value;
            RaisePropertyChanged(() => FavoriteOutings);
          }
        }
    }

    /// <summary>
    /// Outings separator visibility.
    /// </summary>
    public Visibility SeparatorVisibility
    {
      get { return m_separatorVisibility; }
      set
        {
          if (m_separatorVisibility != value)
          {
            m_separatorVisibility = value;
            RaisePropertyChanged(() => SeparatorVisibility);
          }
        }
    }

    /// <summary>
    /// Recent outings visibility.
    /// </summary>
    public Visibility RecentOutingsVisibility
    {
      get { return m_recentOutingsVisibility; }
      set
        {
          if (m_recentOutingsVisibility != value)
          {
            m_recentOutingsVisibility = value;
            RaisePropertyChanged(() => RecentOutingsVisibility);
          }
        }
    }

    /// <summary>
    /// LoadOutings grid row height.
    /// </summary>
    public GridLength LoadOutingsRowHeight
    {
      get { return m_loadOutingsRowHeight; }
      set
        {
          if (m_loadOutingsRowHeight != value)
          {
            m_loadOutingsRowHeight = value;
            RaisePropertyChanged(() => LoadOutingsRowHeight);
          }
        }
    }

    /// <summary>
    /// RecentOutings grid row height.
    /// </summary>
    public GridLength RecentOutingsRowHeight
    {
      get { return m_recentOutingsRowHeight; }
      set
      {
        if (m_recentOutingsRowHeight != value)
        {
          m_recentOutingsRowHeight = value;
          RaisePropertyChanged(() => RecentOutingsRowHeight);
        }
      }
    }

    /// <summary>
    /// SelectionMode.
    /// </summary>
    public SelectionMode SelectionMode
    {
      get { return m_selectionMode; }
      set
        {
          if (m_selectionMode != value)
          {
            m_selectionMode = value;
            RaisePropertyChanged(() => SelectionMode);
          }
        }
    }

    public DelegateCommand SelectFileCommand { get; private set; }

    #endregion

    #region Private Methods

    /// <summary>
    /// Copies each stored OutingInfo into a view model and wires its events, so entries loaded from
    /// storage behave like new ones. A null list gives an empty collection.
    /// </summary>
    private OutingInfoViewModelsCollection CreateOutingsCollection(IEnumerable<OutingInfo> outingInfos)
    {
      var outingsCollection = new OutingInfoViewModelsCollection();

      if (outingInfos != null)
      {
        foreach (var outing in outingInfos)
        {
          var outingInfoViewModel = new OutingInfoViewModel()
            {
              FileLastOpenedDate = outing.FileLastOpenedDate,
              FileLocation = outing.FileLocation,
              IsFavorite = outing.IsFavorite,
              OutingDate = outing.OutingDate,
              OutingName = outing.OutingName
            };

          HookUpOutingInfoEvents(outingInfoViewModel);

          outingsCollection.Add(outingInfoViewModel);
        }
      }

      return outingsCollection;
    }

    private void OnOutingSelected(object sender, EventArgs eventArgs)
    {
      // The sender must be an OutingInfoViewModel; HookUpOutingInfoEvents attaches this handler
      // only to those.
      var outingInfo = (OutingInfoViewModel)sender;

      // When loading the file, this class will get notified through the event aggregator
      // that will let us know that the Outing has been loaded. At that point, we will track it
      // as the Outing for the corresponding outing type.
      if (File.Exists(outingInfo.FileLocation))
      {
        m_openOutingsModel.LoadOuting<TOutingSelectedEvent>(outingInfo.FileLocation);
      }
      else
      {
        // If the file is gone, the user sees its path in a message and the entry stays in its
        // list.
        m_messageService.Show(string.Format(Resources.RecentlyUsedFileNotFound, outingInfo.FileLocation));
      }
    }

    private void OutingInfo_FileLastOpenedDateChanged(object sender, EventArgs eventArgs)
    {
      // Both views are refreshed, because the entry whose date changed may be in either list.
      m_recentOutingsCollectionView.Refresh();
      m_favoritesCollectionView.Refresh();
    }

    /// <summary>
    /// Every entry this class creates, whether from storage or from a newly loaded outing, goes
    /// through here, so later favorite toggles, selections and date changes reach the handlers
    /// below.
    /// </summary>
    private void HookUpOutingInfoEvents(OutingInfoViewModel outingInfo)
    {
      outingInfo.IsFavoriteChanged += OnOutingIsFavoriteChanged;
      outingInfo.Selected += OnOutingSelected;
      outingInfo.FileLastOpenedDateChanged += OutingInfo_FileLastOpenedDateChanged;
    }

    /// <summary>
    /// Paths are compared ignoring case under the current culture, so "C:\A.out" matches
    /// "c:\a.out". Favorites are checked before recents, so reopening a favorite never adds a
    /// duplicate to recents. A null outing is ignored.
    /// </summary>
    private void HandleOutingLoaded(Outing outing)
    {
      if (outing != null)
      {
        // This view model is built before the lookup, but it is only kept when neither list
        // already has the path.
        var outingInfoViewModel = new OutingInfoViewModel();
        HookUpOutingInfoEvents(outingInfoViewModel);
        outingInfoViewModel.FileLocation = outing.Source;
        outingInfoViewModel.FileLastOpenedDate = DateTime.Now;
        outingInfoViewModel.OutingName = Path.GetFileNameWithoutExtension(outing.Source);

        var favoriteOuting = FavoriteOutings.FirstOrDefault(o =>
          string.Compare(o.FileLocation, outingInfoViewModel.FileLocation,
            StringComparison.CurrentCultureIgnoreCase) == 0);

        if (favoriteOuting != null)
        {
          favoriteOuting.FileLastOpenedDate = DateTime.Now;
          m_currentOutings[typeof(TOutingSelectedEvent)] = favoriteOuting;
        }
        else
        {
          var recentOuting = RecentOutings.FirstOrDefault(o =>
            string.Compare(o.FileLocation, outingInfoViewModel.FileLocation,
              StringComparison.CurrentCultureIgnoreCase) == 0);
          if (recentOuting != null)
          {
            recentOuting.FileLastOpenedDate = DateTime.Now;
            m_currentOutings[typeof(TOutingSelectedEvent)] = recentOuting;
          }
          else
          {
            // AddToRecentOutings saves, and so does the CollectionChanged handler;
            // SaveRecentOutings below writes the list again.
            AddToRecentOutings(outingInfoViewModel);
            m_currentOutings[typeof(TOutingSelectedEvent)] = outingInfoViewModel;
          }
        }

        UpdateRecentOutingsVisibility();

        SaveRecentOutings();
      }
    }

    /// <summary>
    /// The view models are projected back to plain OutingInfo records. ToList materializes the
    /// sequence before it is handed to storage.
    /// </summary>
    private void SaveRecentOutings()
    {
      var outingInfos =
       RecentOutings.Select(o => new OutingInfo()
       {
         FileLastOpenedDate = o.FileLastOpenedDate,
         FileLocation = o.FileLocation,
         IsFavorite = o.IsFavorite,
         OutingDate = o.OutingDate,
         OutingName = o.OutingName
       });

      m_recentOutingsListStorage.SaveRecentOutings(outingInfos.ToList());
    }

    private void SaveFavoriteOutings()
    {
      var outingInfos =
        FavoriteOutings.Select(o => new OutingInfo()
          {
            FileLastOpenedDate = o.FileLastOpenedDate,
            FileLocation = o.FileLocation,
            IsFavorite = o.IsFavorite,
            OutingDate = o.OutingDate,
            OutingName = o.OutingName
          });

      m_recentOutingsListStorage.SaveFavoriteOutings(outingInfos.ToList());
    }

    private void AddToFavoriteOutings(OutingInfoViewModel outing)
    {
      FavoriteOutings.Add(outing);
      SaveFavoriteOutings();
    }

    /// <summary>
    /// Trimming happens only when the count is exactly RecentOutingsListMaxCount. With 20 entries,
    /// the one with the earliest FileLastOpenedDate is removed and the new one is appended, so the
    /// count stays at 20. A stored list that is already longer is not trimmed here.
    /// </summary>
    private void AddToRecentOutings(OutingInfoViewModel outing)
    {
      // Does the recently-loaded outings list already have the max count yet?
      if (RecentOutings.Count == RecentOutingsListMaxCount)
      {
        RecentOutings.Remove(RecentOutings.OrderBy(o => o.FileLastOpenedDate).First());
      }

      RecentOutings.Add(outing);
      SaveRecentOutings();
    }

    /// <summary>
    ///	Handles when OutingInfo sets favorite.
    /// </summary>
    private void OnOutingIsFavoriteChanged(object sender, EventArgs eventArgs)
    {
      // Turning the flag on moves the entry from recents to favorites. Turning it off moves it
      // back to recents, which may evict the oldest recent entry. Both lists are saved again at
      // the end, on top of the saves done by the add helpers and the CollectionChanged handlers.
      var outingInfo = (OutingInfoViewModel)sender;

      if (outingInfo.IsFavorite)
      {
        RecentOutings.Remove(outingInfo);
        AddToFavoriteOutings(outingInfo);
      }
      else
      {
        FavoriteOutings.Remove(outingInfo);
        AddToRecentOutings(outingInfo);
      }

      SaveFavoriteOutings();
      SaveRecentOutings();
    }

    /// <summary>
    /// Any add or remove in favorites updates the separator, the recent-area layout and the stored
    /// favorites list.
    /// </summary>
    private void FavoriteOutings_CollectionChanged(object sender,
      System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
      UpdateSeparatorVisibility();
      UpdateRecentOutingsVisibility();
      SaveFavoriteOutings();
    }

    /// <summary>
    /// This does the same for recents; it also runs during the eviction and append in
    /// AddToRecentOutings.
    /// </summary>
    private void RecentOutings_CollectionChanged(object sender,
      System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
      UpdateSeparatorVisibility();
      UpdateRecentOutingsVisibility();
      SaveRecentOutings();
    }

    /// <summary>
    /// The separator appears only when both lists have at least one entry.
    /// </summary>
    private void UpdateSeparatorVisibility()
    {
      if (FavoriteOutings.Any() && RecentOutings.Any())
      {
        SeparatorVisibility = Visibility.Visible;
      }
      else
      {
        SeparatorVisibility = Visibility.Collapsed;
      }
    }

    /// <summary>
    /// When either list has entries, the recent area is shown and takes the star-sized row while
    /// the load row shrinks to Auto. When both lists are empty, the sizes are swapped and the area
    /// collapses.
    /// </summary>
    private void UpdateRecentOutingsVisibility()
    {
      if (FavoriteOutings.Any() || RecentOutings.Any())
      {
        RecentOutingsVisibility = Visibility.Visible;
        LoadOutingsRowHeight = new GridLength(1, GridUnitType.Auto);
        RecentOutingsRowHeight = new GridLength(1, GridUnitType.Star);
      }
      else
      {
        RecentOutingsVisibility = Visibility.Collapsed;
        LoadOutingsRowHeight = new GridLength(1, GridUnitType.Star);
        RecentOutingsRowHeight = new GridLength(1, GridUnitType.Auto);
      }
    }

    /// <summary>
    /// ShowDialog returns a nullable bool, and cancelling gives false, so nothing loads. A chosen
    /// file goes through the same LoadOuting path as selecting an entry, so HandleOutingLoaded
    /// records it.
    /// </summary>
    private void ExecuteSelectFileCommand()
    {
      var dlg = new OpenFileDialog();
      dlg.Filter = Resources.OutingFileFilter;
      var result = dlg.ShowDialog();
      if (result.Value)
      {
        m_openOutingsModel.LoadOuting<TOutingSelectedEvent>(dlg.FileName);
      }
    }

    #endregion

    #region OpenOutingsModel callbacks

    /// <summary>
    /// Only notifications for this instance's event type are handled. The dictionary lookup below
    /// expects HandleOutingLoaded to have already stored an entry under that type.
    /// </summary>
    private void OpenOutingsModel_OutingPropertiesChanged(object sender, OutingPropertiesChangedEventArgsBase e)
    {
      var outingSelectedEventType = e.OutingSelectedEventType;
      if (typeof(TOutingSelectedEvent) == outingSelectedEventType)
      {
        var outingProperties = e.OutingProperties;
        if (outingProperties != null)
        {
          if (outingProperties.ContainsKey(StandardOutingProperty.Date))
          {
            var currentOuting = m_currentOutings[outingSelectedEventType];
            var dt = (DateTime)outingProperties[StandardOutingProperty.Date];
            // The "f" format gives the long date with a short time, in the current UI culture.
            currentOuting.OutingDate = dt.ToString("f", CultureInfo.CurrentUICulture);
          }
        }
      }
    }

    #endregion

    #region Members

    private Visibility m_separatorVisibility;
    private Visibility m_recentOutingsVisibility;
    private GridLength m_loadOutingsRowHeight;
    private GridLength m_recentOutingsRowHeight;

    private readonly OutingFactory m_outingFactory;
    private readonly OpenOutingsModel m_openOutingsModel;

    private readonly IEventAggregator m_eventAggregator;
    private readonly IMessageService m_messageService;

    private readonly RecentOutingsListStorage m_recentOutingsListStorage;

    private readonly ICollectionView m_recentOutingsCollectionView;
    private readonly ICollectionView m_favoritesCollectionView;

    /// <summary>
    /// Keyed by event type, but this class only ever writes the TOutingSelectedEvent key, so it
    /// holds at most one entry: the outing most recently loaded or matched.
    /// </summary>
    private readonly Dictionary<Type, OutingInfoViewModel> m_currentOutings;
    private OutingInfoViewModelsCollection m_favoriteOutings;
    private OutingInfoViewModelsCollection m_recentOutings;
    private SelectionMode m_selectionMode;

    #endregion

    #region IDisposable Members

    public void Dispose()
    {
      Dispose(true);
    }

    /// <summary>
    /// Disposes the open-outings model passed to the constructor as well as both collections.
    /// </summary>
    protected void Dispose(bool isDisposing)
    {
      if (m_openOutingsModel != null)
      {
        m_openOutingsModel.Dispose();
      }
      FavoriteOutings.Dispose();
      RecentOutings.Dispose();
    }

    #endregion
  }
}
