/*
 * Keeps a list of recently opened and favourite outings for one outing-selected event type, saves
 * it through a RecentOutingsListStorage, and loads outing files from that list or from a file
 * dialog. Loading goes through OpenOutingsModel.LoadOuting. When TOutingSelectedEvent is
 * published, HandleOutingLoaded adds or refreshes the matching entry, records it as the current
 * outing and saves both lists. Changes to an entry's favourite flag or last-opened date, and any
 * change to the collection, re-sort the view, move the separator between favourites and recents,
 * and save again. Session dates that OpenOutingsModel reports for the same event type are written
 * onto the current outing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.ViewModel;
using Microsoft.Win32;

using DordaVio;
using DordaVio.DataAnalysis;

using Qualefen.Infrastructure;
using Qualefen.Toolbox.Models;
using Qualefen.Toolbox.Properties;
using Qualefen.UI;

namespace Qualefen.Toolbox.ViewModels
{
	/// <summary>
	/// TOutingSelectedEvent picks which published outings this instance reacts to and is also the
	/// key in m_currentOutings; TStorage is created here with its parameterless constructor rather
	/// than injected.
	/// </summary>
	public class OutingsViewModel<TOutingSelectedEvent, TStorage> : NotificationObject, IDisposable where TOutingSelectedEvent : CompositePresentationEvent<Outing>, new() where TStorage : RecentOutingsListStorage, new()
	{
		#region fields

		/// <summary>
		/// Starts as Multiple, but the constructor switches it to Single, which raises
		/// PropertyChanged once.
		/// </summary>
		private SelectionMode m_selectionMode = SelectionMode.Multiple;
		private const int RecentOutingsListMaxCount = 20;
		private Visibility m_recentOutingsVisibility;
		private GridLength m_loadOutingsRowHeight;
		private GridLength m_recentOutingsRowHeight;

		private readonly OutingFactory m_outingFactory;
		private readonly OpenOutingsModel m_openOutingsModel;
		private readonly IEventAggregator m_eventAggregator;
		private readonly IMessageService m_messageService;
		private readonly RecentOutingsListStorage m_recentOutingsListStorage;
		/// <summary>
		/// Must be set before UpdateSeparatorAndSortOutings runs, because that method assigns
		/// CustomSort on it.
		/// </summary>
		private ListCollectionView m_outingsCollectionView;

		/// <summary>
		/// Holds the last loaded outing for each event type; this instance only ever writes the key
		/// typeof(TOutingSelectedEvent), and OpenOutingsModel_OutingPropertiesChanged reads it
		/// back.
		/// </summary>
		private readonly Dictionary<Type, OutingInfoViewModel> m_currentOutings;

		/// <summary>
		/// Holds the outing entries plus at most one shared separator item, which SaveOutings
		/// filters out before saving.
		/// </summary>
		private OutingInfoViewModelsCollection m_outings;

		#endregion fields

		#region constructors

		public OutingsViewModel(OutingFactory outingFactory, OpenOutingsModel openOutingsModel, IEventAggregator eventAggregator, IMessageService messageService)
		{
			m_outingFactory = outingFactory;
			m_openOutingsModel = openOutingsModel;
			m_eventAggregator = eventAggregator;
			m_messageService = messageService;
			TOutingSelectedEvent outingSelectedEvent = eventAggregator.GetEvent<TOutingSelectedEvent>();
			outingSelectedEvent.Subscribe(HandleOutingLoaded);

			// The storage has to exist before CreateOutingsCollection, which loads from it and may
			// already save to it when adding the separator raises CollectionChanged.
			m_recentOutingsListStorage = new TStorage();

			CreateOutingsCollection();

			// SelectionMode controls whether we want multiple outings to be selected (for loading) or single outing (for replacing)

			SelectionMode = SelectionMode.Single;

			m_openOutingsModel.OutingPropertiesChanged += OpenOutingsModel_OutingPropertiesChanged;

			m_currentOutings = new Dictionary<Type, OutingInfoViewModel>();

			SelectFileCommand = new DelegateCommand(ExecuteSelectFileCommand);

			UpdateRecentOutingsVisibility();

		}

		#endregion constructors

		#region properties

		public ICollectionView OutingsView
		{
			get
			{
				return m_outingsCollectionView;
			}
			private set
			{
				if(m_outingsCollectionView != value)
				{
					// A view of any other type is stored as null.
					m_outingsCollectionView = value as ListCollectionView;
					RaisePropertyChanged(() => OutingsView);
				}
			}
		}

		public Visibility RecentOutingsVisibility
		{
			get
			{
				return m_recentOutingsVisibility;
			}
			set
			{
				if(m_recentOutingsVisibility != value)
				{
					m_recentOutingsVisibility = value;
					RaisePropertyChanged(() => RecentOutingsVisibility);
				}
			}
		}

		public GridLength LoadOutingsRowHeight
		{
			get
			{
				return m_loadOutingsRowHeight;
			}
			set
			{
				if(m_loadOutingsRowHeight != value)
				{
					m_loadOutingsRowHeight = value;
					RaisePropertyChanged(() => LoadOutingsRowHeight);
				}
			}
		}

		public GridLength RecentOutingsRowHeight
		{
			get
			{
				return m_recentOutingsRowHeight;
			}
			set
			{
				if(m_recentOutingsRowHeight != value)
				{
					m_recentOutingsRowHeight = value;
					RaisePropertyChanged(() => RecentOutingsRowHeight);
				}
			}
		}

		public SelectionMode SelectionMode
		{
			get
			{
				return m_selectionMode;
			}
			set
			{
				if(m_selectionMode != value)
				{
					m_selectionMode = value;
					RaisePropertyChanged(() => SelectionMode);
				}
			}
		}

		public DelegateCommand SelectFileCommand
		{
			get;
			private set;
		}

		#endregion properties

		#region methods

		/// <summary>
		/// Copies each stored OutingInfo into a view model and hooks its events, so later
		/// favourite, selection and date changes reach this class.
		/// </summary>
		private OutingInfoViewModelsCollection CreateOutingsCollection(IEnumerable<OutingInfo> outingInfos)
		{
			OutingInfoViewModelsCollection outings = new OutingInfoViewModelsCollection();

			// The outings model might be null here
			if(outingInfos != null)
			{
				foreach(OutingInfo outingInfo in outingInfos)
				{
					OutingInfoViewModel outingInfoViewModel = new OutingInfoViewModel()
					{
						FileLastOpenedDate = outingInfo.FileLastOpenedDate,
						FileLocation = outingInfo.FileLocation,
						IsFavorite = outingInfo.IsFavorite,
						OutingDate = outingInfo.OutingDate,
						OutingName = outingInfo.OutingName
					};

					HookUpOutingInfoEvents(outingInfoViewModel);
					outings.Add(outingInfoViewModel);
				}
			}
			return outings;
		}

		private void OnOutingSelected(object sender, EventArgs eventArgs)
		{
			OutingInfoViewModel outingInfo = (OutingInfoViewModel)sender;

			// An entry whose file is gone stays in the list; the error is queued on the dispatcher
			// instead of being shown inline.
			if(File.Exists(outingInfo.FileLocation))
			{
				LoadOuting(outingInfo.FileLocation);
			}
			else
			{
				Application.Current.Dispatcher.InvokeAsync(() =>
				m_messageService.ShowError(String.Format(CultureInfo.CurrentUICulture, Resources.RecentlyUsedFileNotFound, outingInfo.FileLocation), Application.Current.MainWindow.Title));
			}
		}

		private void OutingInfo_FileLastOpenedDateChanged(object sender, EventArgs eventArgs)
		{
			UpdateSeparatorAndSortOutings();
		}

		private void HookUpOutingInfoEvents(OutingInfoViewModel outingInfo)
		{
			outingInfo.IsFavoriteChanged += OnOutingIsFavoriteChanged;
			outingInfo.Selected += OnOutingSelected;
			outingInfo.FileLastOpenedDateChanged += OutingInfo_FileLastOpenedDateChanged;
		}

		private void HandleOutingLoaded(Outing outing)
		{
            // There are no cases where the outing will be null but there might be in future
            if(outing != null)
            {
                OutingInfoViewModel loadedOutingInfo = new OutingInfoViewModel();
                HookUpOutingInfoEvents(loadedOutingInfo);
                loadedOutingInfo.FileLocation = outing.Source;
                loadedOutingInfo.FileLastOpenedDate = DateTime.Now;
                loadedOutingInfo.OutingName = Path.GetFileNameWithoutExtension(outing.Source);

                // Check for a match
                OutingInfoViewModel equalOuting = m_outings.FirstOrDefault(o => String.Compare(o.FileLocation, loadedOutingInfo.FileLocation, StringComparison.CurrentCultureIgnoreCase) == 0); ;
                // Paths are compared ignoring case, so the same file reached with different casing
                // refreshes the existing entry instead of adding a second one.
                if(equalOuting != null)
                {
                    // Update the matching outing's last opened date
                    equalOuting.FileLastOpenedDate = DateTime.Now;
                    // Recording the entry lets a later SessionDate for this event type be written
                    // onto it.
                    m_currentOutings[typeof(TOutingSelectedEvent)] = equalOuting;
                }
                else
                {
                    AddToOutings(loadedOutingInfo);
                    m_currentOutings[typeof(TOutingSelectedEvent)] = loadedOutingInfo;
                }
                
                UpdateRecentOutingsVisibility();
                SaveOutings();

            }
		}

		private void SaveOutings()
		{
			// The query is lazy and is enumerated twice below, once for each list.
			IEnumerable<OutingInfo> realOutings = m_outings.Where(o => !o.IsSeparator).Select(o => new OutingInfo() { FileLastOpenedDate = o.FileLastOpenedDate, FileLocation = o.FileLocation, IsFavorite = o.IsFavorite, OutingDate = o.OutingDate, OutingName = o.OutingName });
			// Favourites and recents are saved to separate lists; CreateOutingsCollection joins
			// them back together with favourites first.
			m_recentOutingsListStorage.SaveRecentOutings(realOutings.Where(x => !x.IsFavorite).ToList());
			m_recentOutingsListStorage.SaveFavoriteOutings(realOutings.Where(x => x.IsFavorite).ToList());
		}

		private void AddToOutings(OutingInfoViewModel outing)
		{
			m_outings.Add(outing);

			UpdateSeparatorAndSortOutings();
			SaveOutings();
		}

		private void OnOutingIsFavoriteChanged(object sender, EventArgs eventArgs)
		{
			UpdateSeparatorAndSortOutings();
			SaveOutings();
		}

		private void m_outings_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			UpdateRecentOutingsVisibility();
			SaveOutings();
		}

		private void UpdateRecentOutingsVisibility()
		{
			// Do we have any recent or favorite outings?
			if(m_outings.Any(x => x.IsSeparator == false))
			{
				// With entries present, the load area sizes to its content and the recent list
				// takes the remaining space; with none, the list collapses and the load area takes
				// the space.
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

		private void ExecuteSelectFileCommand()
		{
			var openFileDialog = new OpenFileDialog();
			openFileDialog.Filter = Resources.OutingFileFilter;

			// ShowDialog returns a nullable bool; the file is loaded only on true, meaning a file
			// was chosen.
			if(openFileDialog.ShowDialog().Value)
			{
				LoadOuting(openFileDialog.FileName);
			}
		}

		private void LoadOuting(string fileName)
		{
			OpenOutingsModel.LoadOutingResult result = m_openOutingsModel.LoadOuting<TOutingSelectedEvent>(fileName);
			switch(result)
			{
				case OpenOutingsModel.LoadOutingResult.InvalidFileType:
					m_messageService.ShowError(Resources.InvalidFileType, Application.Current.MainWindow.Title);
					break;

				case OpenOutingsModel.LoadOutingResult.NoCarData:
					m_messageService.ShowError(Resources.ValidFileTypeNoData, Application.Current.MainWindow.Title);
					break;

				// Nothing to do here on success; the list is updated only in HandleOutingLoaded,
				// which runs when TOutingSelectedEvent is published.
				case OpenOutingsModel.LoadOutingResult.Success:
					break;

				// Any result value not listed above throws, so new enum members have to be handled
				// here.
				default:
					throw new UnexpectedEnumValueException("result", (int)result, typeof(OpenOutingsModel.LoadOutingResult));
			}
		}

		private void OpenOutingsModel_OutingPropertiesChanged(object sender, OutingPropertiesChangedEventArgsBase e)
		{
			Type eventType = e.OutingSelectedEventType;
			// The event carries the event type it concerns, and only this instance's type is
			// handled.
			if(typeof(TOutingSelectedEvent) == eventType)
			{
                OutingProperties outingProperties = e.OutingProperties;
                if ((outingProperties != null) && outingProperties.ContainsKey(StandardOutingProperty.SessionDate))
                {
                    // Relies on HandleOutingLoaded having recorded an outing for this event type
                    // first; otherwise the dictionary indexer throws.
                    OutingInfoViewModel outing = m_currentOutings[eventType];
                    var time = (DateTime)outingProperties[StandardOutingProperty.SessionDate];
                    // Format "f" gives the current culture's long date followed by a short time.
                    outing.OutingDate = time.ToString("f", CultureInfo.CurrentCulture);
                }
            }
		}

		[SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
		private void CreateOutingsCollection()
		{
			var favoriteOutings = m_recentOutingsListStorage.LoadFavoriteOutings();
			var recentOutings = m_recentOutingsListStorage.LoadRecentOutings();

			// Favourites come first; a missing recent list counts as empty, and if both lists are
			// missing an empty collection is built.
			m_outings = CreateOutingsCollection(favoriteOutings != null ? favoriteOutings.Concat(recentOutings ?? Enumerable.Empty<OutingInfo>()) : recentOutings);

			// Watch out for changes to the (recent outings) collection
			m_outings.CollectionChanged += m_outings_CollectionChanged;

			// The default view must be a ListCollectionView for this cast to succeed, because
			// UpdateSeparatorAndSortOutings sets its CustomSort.
			OutingsView = CollectionViewSource.GetDefaultView(m_outings) as ListCollectionView;

			UpdateSeparatorAndSortOutings();
		}

		private void UpdateSeparatorAndSortOutings()
		{
			// For example, two favourites and one recent require a separator, and after sorting
			// the view shows both favourites by name, then the separator, then the recent entry;
			// removing the last favourite then drops the separator.
			bool requireSeparator = m_outings.Any(x => x.IsFavorite) && m_outings.Any(x => !x.IsFavorite && !x.IsSeparator) ? true : false;
			bool haveSeparator = m_outings.Any(x => x.IsSeparator) ? true : false;

			if(requireSeparator && !haveSeparator)
			{
				m_outings.Add(OutingInfoViewModel.Separator);
			}
			else if(!requireSeparator && haveSeparator)
			{
				m_outings.Remove(OutingInfoViewModel.Separator);
			}

			// Assigning a new comparer makes the ListCollectionView re-sort; the order of the
			// underlying collection is unchanged.
			m_outingsCollectionView.CustomSort = new OutingSort();
		}

		#endregion methods

        #region nested classes

        /// <summary>
        /// Orders favourites by name first, then the separator, then all other entries with the
        /// most recently opened first.
        /// </summary>
        private class OutingSort : IComparer
        {
            #region IComparer Members

            public int Compare(object x, object y)
            {
                int result;

                OutingInfoViewModel outingX = (OutingInfoViewModel)x;
                OutingInfoViewModel outingY = (OutingInfoViewModel)y;

                if (outingX.IsSeparator)
                {
                    // The separator sorts after favourites and before recents.
                    result = outingY.IsSeparator ? 0 : (outingY.IsFavorite ? 1 : -1);
                }
                else if (outingX.IsFavorite)
                {
                    // Favourites compare by OutingName using the culture-sensitive String.Compare,
                    // and any favourite sorts ahead of a non-favourite.
                    result = outingY.IsFavorite ? String.Compare(outingX.OutingName, outingY.OutingName) : -1;
                }
                else
                {
                    // Negating DateTime.Compare puts the later FileLastOpenedDate first: if x was
                    // opened later, Compare gives 1 and the result becomes -1.
                    result = (outingY.IsFavorite || outingY.IsSeparator) ? 1 : (DateTime.Compare(outingX.FileLastOpenedDate, outingY.FileLastOpenedDate) * -1);
                }

                return result;
            }

            #endregion IComparer Members
        }
        #endregion
        #region IDisposable Members

        public void Dispose()
		{
			Dispose(true);
		}

		/// <summary>
		/// Disposes the injected OpenOutingsModel as well as the outing collection.
		/// </summary>
		protected void Dispose(bool isDisposing)
		{
			if(m_openOutingsModel != null)
			{
				m_openOutingsModel.Dispose();
			}

			m_outings.Dispose();
		}

		#endregion IDisposable Members
	}
}
