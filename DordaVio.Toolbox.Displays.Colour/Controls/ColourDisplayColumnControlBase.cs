/*
 * Shows one column of per-channel values as a WPF items control, with ItemsSource bound to a list
 * of channel view models that derived classes fill and refresh through
 * UpdateChannelViewModelValues. It follows the task exposed by Source and recomputes values
 * whenever that task's cursor time or auto-move setting changes, staying subscribed only while a
 * task is present and the control or display is visible. Layout work is batched through dirty
 * flags: property changes call SetDirty, which posts one UpdateControl at render priority, and
 * that rebuilds the cell template and/or re-triggers auto-sizing of the values column. Mouse-wheel
 * input is forwarded to an external vertical scroll bar, whose value then drives the list's inner
 * scroll viewer.
 */
using DordaVio.DataAnalysis;
using DordaVio.Toolbox.Displays.Colour.ViewModels;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Qualefen.UI;

namespace DordaVio.Toolbox.Displays.Colour.Controls
{
	public abstract class ColourDisplayColumnControlBase : ItemsControl, INotifyPropertyChanged
	{
		#region Fields

		/// <summary>
		/// Extra width added to measured header sizes to get the minimum column width, and also the
		/// temporary width set before re-auto-sizing a column; e.g. a header grid measuring 40
		/// gives a minimum width of 41.
		/// </summary>
		const double s_headerOffset = 1;

		Grid m_headerGrid;
		TextBlock m_headerTextBlock;
		ListView m_valuesListView;
		ScrollViewer m_valuesListScrollViewer;
		GridViewColumn m_valuesColumn;

		/// <summary>
		/// Task taken from Source; the cursor handlers are attached to this instance, so it must
		/// still refer to the same task when UnhookCursor runs.
		/// </summary>
		Task m_task = null;
		/// <summary>
		/// True only while the cursor handlers are attached to m_task, so handlers are never added
		/// twice or removed when they were never added.
		/// </summary>
		bool m_cursorSubscribed = false;
		/// <summary>
		/// True between Loaded and Unloaded; SetDirty posts work and UpdateControl acts only while
		/// it is set, so flags raised before loading wait until the Loaded handler runs
		/// UpdateControl.
		/// </summary>
		bool m_isLoaded = false;

		/// <summary>
		/// Width passed to CreateCellTemplate; it is replaced from the header grid's measured size
		/// once the template parts report their sizes.
		/// </summary>
		double m_minimumColumnWidth = 31;
		IList<ChannelViewModel> m_channelViewModels = new List<ChannelViewModel>();
		/// <summary>
		/// Pending layout work, accumulated by SetDirty and cleared at the start of UpdateControl.
		/// </summary>
		DirtyFlags m_dirty = DirtyFlags.None;

		#endregion // Fields 

		#region Control Parts

		/// <summary>
		/// Template part names looked up in OnApplyTemplate; a missing part is tolerated and the
		/// work that needs it is skipped.
		/// </summary>
		const string PART_HeaderGrid = "PART_HeaderGrid";
		const string PART_HeaderTextBlock = "PART_HeaderTextBlock";
		const string PART_ValuesListView = "PART_ValuesListView";
		const string PART_ValuesColumn = "PART_ValuesColumn";

		#endregion // Control Parts

		#region Constructors

		protected ColourDisplayColumnControlBase()
		{
			// ItemsSource gets the initial list instance; assigning a new ChannelViewModels later
			// raises PropertyChanged but does not reassign ItemsSource here.
			ItemsSource = ChannelViewModels;


			Loaded += ColourDisplayColumnControlBase_Loaded;
			Unloaded += ColourDisplayColumnControlBase_Unloaded;
		}

		#endregion // Constructors

		#region Properties

		#region Source

		public ITaskSource Source
		{
			get => GetValue(SourceProperty) as ITaskSource;
			set => SetValue(SourceProperty, value);
		}

		public static readonly DependencyProperty SourceProperty =
			DependencyProperty.Register("Source",
				typeof(ITaskSource),
				typeof(ColourDisplayColumnControlBase),
				new FrameworkPropertyMetadata(OnSourceChanged));

		static void OnSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((ColourDisplayColumnControlBase)d).OnSourceChanged((ITaskSource)e.OldValue, (ITaskSource)e.NewValue);
		}

		void OnSourceChanged(ITaskSource oldValue, ITaskSource newValue)
		{
			// The old source is detached first, and UnhookCursor runs while m_task still refers to
			// the old task, so its handlers can be removed before m_task is replaced.
			if (oldValue != null)
			{
				oldValue.TaskChanged -= Source_TaskChanged;
				UnhookCursor();
				m_task = null;
			}
			if (newValue != null)
			{
				newValue.TaskChanged += Source_TaskChanged;
				m_task = newValue.Task;
				// Handlers are attached here whatever the current visibility; the visibility
				// handlers detach them again when the control or display is hidden.
				HookupCursor();
			}
		}
		#endregion // Source

		#region ChannelPropertyFactory
		public ChannelPropertyFactory ChannelPropertyFactory
		{
			get => GetValue(ChannelPropertyFactoryProperty) as ChannelPropertyFactory;
			set => SetValue(ChannelPropertyFactoryProperty, value);
		}

		public static readonly DependencyProperty ChannelPropertyFactoryProperty =
			DependencyProperty.Register("ChannelPropertyFactory",
				typeof(ChannelPropertyFactory),
				typeof(ColourDisplayColumnControlBase),
				new FrameworkPropertyMetadata(OnChannelPropertyFactoryChanged));

		static void OnChannelPropertyFactoryChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((ColourDisplayColumnControlBase)d).OnChannelPropertyFactoryChanged((ChannelPropertyFactory)e.OldValue, (ChannelPropertyFactory)e.NewValue);
		}

		/// <summary>
		/// Derived classes decide how a new factory changes their channel view models.
		/// </summary>
		protected abstract void OnChannelPropertyFactoryChanged(ChannelPropertyFactory oldValue, ChannelPropertyFactory newValue);
		#endregion //ChannelPropertyFactory

		#region ShowChannelName

		public bool ShowChannelName
		{
			get => (bool)GetValue(ShowChannelNameProperty);
			set => SetValue(ShowChannelNameProperty, value);
		}

		public static readonly DependencyProperty ShowChannelNameProperty =
			DependencyProperty.Register("ShowChannelName",
				typeof(bool),
				typeof(ColourDisplayColumnControlBase),
				new FrameworkPropertyMetadata(OnShowChannelNameChanged));

		static void OnShowChannelNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((ColourDisplayColumnControlBase)d).OnShowChannelNameChanged();
		}

		void OnShowChannelNameChanged()
		{
			// the width of the columns need to be re-set
			SetDirty(DirtyFlags.Column);
		}
		#endregion // ShowChannelName

		#region ShowOuting

		public bool ShowOuting
		{
			get => (bool)GetValue(ShowOutingProperty);
			set => SetValue(ShowOutingProperty, value);
		}

		public static readonly DependencyProperty ShowOutingProperty =
			DependencyProperty.Register("ShowOuting",
				typeof(bool),
				typeof(ColourDisplayColumnControlBase),
				new FrameworkPropertyMetadata(OnShowOutingChanged));

		static void OnShowOutingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((ColourDisplayColumnControlBase)d).OnShowOutingChanged();
		}

		void OnShowOutingChanged()
		{
			// the width of the headers may vary
			SetDirty(DirtyFlags.Column);
		}

		#endregion // ShowOuting

		#region ShowOutingText

		public bool ShowOutingText
		{
			get => (bool)GetValue(ShowOutingTextProperty);
			set => SetValue(ShowOutingTextProperty, value);
		}

		public static readonly DependencyProperty ShowOutingTextProperty =
			DependencyProperty.Register("ShowOutingText",
				typeof(bool),
				typeof(ColourDisplayColumnControlBase),
				new FrameworkPropertyMetadata(OnShowOutingTextChanged));

		static void OnShowOutingTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((ColourDisplayColumnControlBase)d).OnShowOutingTextChanged();
		}

		void OnShowOutingTextChanged()
		{
			// the width of the headers may vary
			SetDirty(DirtyFlags.Column);
		}
		#endregion // ShowOutingText

		#region LayoutMode

		public LayoutMode LayoutMode
		{
			get => (LayoutMode)GetValue(LayoutModeProperty);
			set => SetValue(LayoutModeProperty, value);
		}

		public static readonly DependencyProperty LayoutModeProperty =
			DependencyProperty.Register("LayoutMode",
				typeof(LayoutMode),
				typeof(ColourDisplayColumnControlBase),
				new FrameworkPropertyMetadata(OnLayoutModeChanged));

		static void OnLayoutModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((ColourDisplayColumnControlBase)d).OnLayoutModeChanged();
		}

		void OnLayoutModeChanged()
		{
			// the width of the headers may vary
			UpdateChannelViewModelValues();
			// Values are recomputed at once, while the column rebuild is deferred to the posted
			// UpdateControl.
			SetDirty(DirtyFlags.Column);
		}

		#endregion // LayoutMode

		#region GridBrush

		public SolidColorBrush GridBrush
		{
			get => (SolidColorBrush)GetValue(GridBrushProperty);
			set => SetValue(GridBrushProperty, value);
		}

		public static readonly DependencyProperty GridBrushProperty =
			DependencyProperty.Register("GridBrush",
				typeof(SolidColorBrush),
				typeof(ColourDisplayColumnControlBase),
				new FrameworkPropertyMetadata());

		#endregion // GridBrush

		#region VerticalScrollBar

		public ScrollBar VerticalScrollBar
		{
			get => (ScrollBar)GetValue(VerticalScrollBarProperty);
			set => SetValue(VerticalScrollBarProperty, value);
		}

		public static readonly DependencyProperty VerticalScrollBarProperty =
			DependencyProperty.Register("VerticalScrollBar",
				typeof(ScrollBar),
				typeof(ColourDisplayColumnControlBase),
				new FrameworkPropertyMetadata(OnVerticalScrollBarChanged));

		static void OnVerticalScrollBarChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((ColourDisplayColumnControlBase)d).OnVerticalScrollBarChanged((ScrollBar)e.OldValue, (ScrollBar)e.NewValue);
		}

		/// <summary>
		/// Scroll handlers move from the old bar to the new one, so only the current bar drives the
		/// list's offset.
		/// </summary>
		void OnVerticalScrollBarChanged(ScrollBar oldValue, ScrollBar newValue)
		{
			if (oldValue != null)
			{
				oldValue.Scroll -= VerticalScrollBar_Scroll;
				oldValue.ValueChanged -= VerticalScrollBar_ValueChanged;
			}
			if (newValue != null)
			{
				newValue.Scroll += VerticalScrollBar_Scroll;
				newValue.ValueChanged += VerticalScrollBar_ValueChanged;
			}
		}

		#endregion // VerticalScrollBar

		#region IsDisplayVisible

		public bool IsDisplayVisible
		{
			get => (bool)GetValue(IsDisplayVisibleProperty);
			set => SetValue(IsDisplayVisibleProperty, value);
		}

		public static readonly DependencyProperty IsDisplayVisibleProperty =
			DependencyProperty.Register("IsDisplayVisible",
				typeof(bool),
				typeof(ColourDisplayColumnControlBase),
				new FrameworkPropertyMetadata(OnIsDisplayVisibleChanged));

		static void OnIsDisplayVisibleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((ColourDisplayColumnControlBase)d).OnIsDisplayVisibleChanged();
		}

		/// <summary>
		/// Toggles the cursor subscription independently of IsVisible, so whichever of the two
		/// changes last decides whether the handlers are attached.
		/// </summary>
		void OnIsDisplayVisibleChanged()
		{
			if (IsDisplayVisible)
				HookupCursor();
			else
				UnhookCursor();
		}

		#endregion // IsDisplayVisible

		#region MinimumColumnWidth

		public double MinimumColumnWidth
		{
			get => m_minimumColumnWidth;
			// Only the header size and visibility handlers set this, and only a real change marks
			// the column for rebuilding.
			private set
			{
				if (m_minimumColumnWidth != value)
				{
					m_minimumColumnWidth = value;
					SetDirty(DirtyFlags.Column);
				}
			}
		}

		#endregion // MinimumColumnWidth

		#region ChannelViewModels

		public IList<ChannelViewModel> ChannelViewModels
		{
			get => m_channelViewModels;
			// Derived classes may swap the list; CleanUpViewModels works on whichever list is
			// current.
			protected set
			{
				if (m_channelViewModels != value)
				{
					m_channelViewModels = value;
					OnPropertyChanged();
				}
			}
		}

		#endregion // ChannelViewModels

		protected Task Task
		{
			get { return m_task; }
		}

		#endregion //Properties

		#region Overrides

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			// template parts
			m_headerGrid = GetTemplateChild(PART_HeaderGrid) as Grid;
			if (m_headerGrid != null)
			{
				// Header size changes feed MinimumColumnWidth, which in turn schedules a column
				// rebuild.
				m_headerGrid.SizeChanged += m_headerGrid_SizeChanged;
				m_headerTextBlock = GetTemplateChild(PART_HeaderTextBlock) as TextBlock;
				if (m_headerTextBlock != null)
					m_headerTextBlock.IsVisibleChanged += m_headerTextBlock_IsVisibleChanged;
			}

			m_valuesListView = GetTemplateChild(PART_ValuesListView) as ListView;
			if (m_valuesListView != null)
			{
				m_valuesListView.PreviewMouseWheel += m_valuesListView_PreviewMouseWheel;
				m_valuesListView.PreviewMouseDown += m_valuesListView_PreviewMouseDown;
			}
			// The list view's template is applied first so its inner ScrollViewer exists to be
			// found; the result is null when there is no list view.
			m_valuesListScrollViewer = GetScrollViewer(m_valuesListView);
			m_valuesColumn = GetTemplateChild(PART_ValuesColumn) as GridViewColumn;

			// A rebuild is only scheduled when both the list view and its column part exist.
			if (m_valuesListView != null && m_valuesColumn != null)
				SetDirty(DirtyFlags.Column);
		}

		#endregion // Overrides

		#region Event Handlers

		private void Source_TaskChanged(object sender, EventArgs e)
		{
			// Unhooking before reading the new task makes sure the handlers come off the previous
			// task rather than the new one.
			UnhookCursor();
			m_task = Source?.Task;
			HookupCursor();
		}

		protected virtual void m_task_CursorTimeChanged(object sender, EventArgs e)
		{
			UpdateChannelViewModelValues();
		}

		private void m_task_AutoMoveChanged(object sender, EventArgs e)
		{
			UpdateChannelViewModelValues();
		}

		void HookupCursor()
		{
			// Starting with UnhookCursor lets source, task and visibility changes all call this
			// without attaching the handlers twice.
			UnhookCursor();

			if (m_task != null)
			{
				m_task.CursorTimeChanged += m_task_CursorTimeChanged;
				m_task.AutoMoveChanged += m_task_AutoMoveChanged;

				m_cursorSubscribed = true;
			}
		}

		void UnhookCursor()
		{
			if (m_task != null && m_cursorSubscribed)
			{
				m_task.CursorTimeChanged -= m_task_CursorTimeChanged;
				m_task.AutoMoveChanged -= m_task_AutoMoveChanged;
				m_cursorSubscribed = false;
			}
		}

		protected void ChannelViewModel_ChannelDataChanged(object sender, EventArgs e)
		{
			UpdateChannelViewModelValues();
		}

		protected void dataSelectionItemViewModel_DataSelectionItem_StartTimeChanged(object sender, EventArgs e)
		{
			UpdateChannelViewModelValues();
		}

		protected void dataSelectionItemViewModel_DataSelectionItem_EndTimeChanged(object sender, EventArgs e)
		{
			UpdateChannelViewModelValues();
		}

		protected abstract void UpdateChannelViewModelValues();

		/// <summary>
		/// Detaches and disposes each view model, then empties the list that also serves as
		/// ItemsSource.
		/// </summary>
		protected void CleanUpViewModels()
		{
			// clean up the subscribed viewmodels
			foreach (var item in ChannelViewModels)
			{
				item.ChannelDataChanged -= ChannelViewModel_ChannelDataChanged;
				item.Dispose();
			}
			ChannelViewModels.Clear();
		}

		void ColourDisplayColumnControlBase_Loaded(object sender, RoutedEventArgs e)
		{
			m_isLoaded = true;
			// IsVisibleChanged is observed only while loaded and is removed again in Unloaded.
			IsVisibleChanged += ColourDisplayColumnControlBase_IsVisibleChanged;

			// Flushes any dirty flags raised before loading, then computes the first values.
			UpdateControl();
			UpdateChannelViewModelValues();
		}

		private void ColourDisplayColumnControlBase_Unloaded(object sender, RoutedEventArgs e)
		{
			IsVisibleChanged -= ColourDisplayColumnControlBase_IsVisibleChanged;

			m_isLoaded = false;
		}

		private void ColourDisplayColumnControlBase_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if (IsVisible)
				HookupCursor();
			else
				UnhookCursor();
		}

		#endregion // Event Handlers

		#region Layout

		protected abstract DataTemplate CreateCellTemplate(double width);

		void UpdateColumnWidth()
		{
			if (m_valuesColumn != null)
				ResizeColumn(m_valuesColumn);
		}

		/// <summary>
		/// Setting Width to NaN when it is already NaN is not a change, so a fixed width is set
		/// first to force the column to re-measure to its content.
		/// </summary>
		void ResizeColumn(GridViewColumn column)
		{
			if (double.IsNaN(column.Width))
				column.Width = s_headerOffset;
			column.Width = double.NaN;
		}

		/// <summary>
		/// UpdateLayout forces a synchronous layout pass, so the new template is measured before
		/// UpdateControl's width step runs.
		/// </summary>
		void UpdateColumn()
		{
			if (m_valuesColumn != null)
				m_valuesColumn.CellTemplate = CreateCellTemplate(MinimumColumnWidth);

			UpdateLayout();
		}

		#endregion // Layout

		#region DirtyFlags

		/// <summary>
		/// Column (0x3) contains the ColumnWidth bit (0x1), so a column rebuild always also
		/// triggers a width refresh.
		/// </summary>
		[Flags]
		protected enum DirtyFlags
		{
			None = 0x0,
			ColumnWidth = 0x1,
			Column = 0x3
		}

		/// <summary>
		/// Example: from None, SetDirty(ColumnWidth) sets 0x1 and posts UpdateControl; a following
		/// SetDirty(Column) fails HasFlag because 0x1 lacks bit 0x2, so it sets 0x3 but posts
		/// nothing more. SetDirty(ColumnWidth) while Column is pending is skipped.
		/// </summary>
		protected void SetDirty(DirtyFlags flag)
		{
			if (!m_dirty.HasFlag(flag))
			{
				var dirty = m_dirty != DirtyFlags.None;
				m_dirty |= flag;

				// A pass is posted only on the change from clean to dirty and only while loaded,
				// so many changes in a row share one render-priority update.
				if (!dirty && m_isLoaded)
					Dispatcher.InvokeAsync(UpdateControl, DispatcherPriority.Render);
			}
		}

		void UpdateControl()
		{
			if (m_isLoaded)
			{
				// Flags are copied and cleared before the work runs, so a SetDirty raised during
				// the update posts a fresh pass instead of being lost.
				var dirty = m_dirty;
				m_dirty = DirtyFlags.None;
				// The rebuild runs before the width step, so the width is recomputed for the new
				// template.
				if (dirty.HasFlag(DirtyFlags.Column))
					UpdateColumn();
				if (dirty.HasFlag(DirtyFlags.ColumnWidth))
					UpdateColumnWidth();
			}
		}

		#endregion // DirtyFlags

		#region Event Handlers

		private void m_headerTextBlock_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			// While the header text is visible the measured header width sets the minimum; when
			// hidden, the header grid's MinWidth does.
			if (m_headerTextBlock.IsVisible)
				MinimumColumnWidth = m_headerGrid.DesiredSize.Width + s_headerOffset;
			else
				MinimumColumnWidth = m_headerGrid.MinWidth + s_headerOffset;
		}

		ScrollViewer GetScrollViewer(ListView listView)
		{
			ScrollViewer result = null;

			if (listView != null)
			{
				listView.ApplyTemplate();
				// Takes the first ScrollViewer that FindChildren returns below the list view.
				result = listView.FindChildren<ScrollViewer>().FirstOrDefault();
			}

			return result;
		}

		protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
		{
			base.OnRenderSizeChanged(sizeInfo);
			// Only height changes mark the width dirty; width-only changes are ignored.
			if (sizeInfo.HeightChanged)
				SetDirty(DirtyFlags.ColumnWidth);
		}

		private void m_headerGrid_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			MinimumColumnWidth = m_headerGrid.DesiredSize.Width + s_headerOffset;
		}

		private void m_valuesListView_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
		{
			// scroll the grid when user moves the mouse
			if (!e.Handled && VerticalScrollBar != null)
			{
				// Marking the event handled keeps the list from scrolling itself; a copy is raised
				// as PreviewMouseWheel on the external bar with the list view as source.
				e.Handled = true;

				var args1 = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta)
				{
					RoutedEvent = PreviewMouseWheelEvent,
					Source = sender
				};

				VerticalScrollBar.RaiseEvent(args1);
			}
		}

		private void m_valuesListView_PreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
			//  make sure that left clicks don't scroll the list, we want the left clicks to set the time cursor instead
			if (e.LeftButton == MouseButtonState.Pressed)
				e.Handled = true;
		}

		/// <summary>
		/// Both user scrolling and value changes apply the bar's value directly as the list's
		/// vertical offset, so the bar's range must be in the scroll viewer's offset units.
		/// </summary>
		private void VerticalScrollBar_Scroll(object sender, ScrollEventArgs e)
		{
			SetScrollViewersVerticalOffset(VerticalScrollBar.Value);
		}

		private void VerticalScrollBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			SetScrollViewersVerticalOffset(VerticalScrollBar.Value);
		}

		private void SetScrollViewersVerticalOffset(double offset)
		{
			if (m_valuesListScrollViewer != null)
				m_valuesListScrollViewer.ScrollToVerticalOffset(offset);
		}

		#endregion // Event Handlers

		#region Static Helpers

		/// <summary>
		/// Copies alpha and RGB channels into a new WPF brush on each call; e.g. ARGB (255, 255, 0,
		/// 0) gives an opaque red brush.
		/// </summary>
		protected static System.Windows.Media.Brush ColorToBrush(System.Drawing.Color colour)
		{
			return new SolidColorBrush(System.Windows.Media.Color.FromArgb(colour.A, colour.R, colour.G, colour.B));
		}

		#endregion

		#region INotifyPropertyChanged

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// CallerMemberName fills in the calling property's name when no name is passed.
		/// </summary>
		protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		#endregion // INotifyPropertyChanged
	}
}
