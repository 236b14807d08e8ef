/*
 * Extends the chart so that it builds one series per item of Source from SeriesTemplate, setting
 * each series' DataContext to its item. Changing Source, SeriesTemplate or OrderingSeriesTemplate
 * rebuilds all series through GenerateSeries, while CollectionChanged notifications from an
 * observable Source update Series item by item. A series named PART_OrderingSeries, if present, is
 * kept at index 0 and never passed to CleanupSeries. Every other series that is dropped goes
 * through CleanupSeries, which disposes a numerical axis bound to the same item once no other
 * series uses it. Mouse state tracking lets the chart cancel some pan changes while the left
 * button is held.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Syncfusion.UI.Xaml.Charts;

namespace DordaVio.Toolbox.Displays.MetricOverviewChart.Controls
{
	/// <summary>
	/// Control to display a series for each item in the Source.
	/// </summary>
	public class ToolboxSfChart : SfChart
	{
		/// <summary>
		/// Set by each mouse move and cleared when a pan change is cancelled; together with
		/// m_isMouseDown it decides whether DynamicCollectionSfChart_PanChanging cancels the pan.
		/// </summary>
		private bool m_isMouseMoving;
		private bool m_isMouseDown;

		public static readonly DependencyProperty SourceProperty = DependencyProperty.Register( "Source", typeof( IEnumerable ), typeof( ToolboxSfChart ), new PropertyMetadata( OnSourceChanged ) );
		public static readonly DependencyProperty SeriesTemplateProperty = DependencyProperty.Register( "SeriesTemplate", typeof( DataTemplate ), typeof( ToolboxSfChart ), new PropertyMetadata( OnSeriesTemplateChanged ) );
		public static readonly DependencyProperty OrderingSeriesTemplateProperty = DependencyProperty.Register( "OrderingSeriesTemplate", typeof( DataTemplate ), typeof( ToolboxSfChart ), new PropertyMetadata( OnOrderingSeriesTemplateChanged ) );

		/// <summary>
		/// Name of the series kept at index 0 across rebuilds; Move indices are shifted by one when
		/// it is present.
		/// </summary>
		const string PART_OrderingSeries = "PART_OrderingSeries";

		public ToolboxSfChart()
		{
			PanChanging += DynamicCollectionSfChart_PanChanging;
		}

		/// <summary>
		/// Dispose of all the resource.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				PanChanging -= DynamicCollectionSfChart_PanChanging;

				// Setting Source to null runs OnSourceChanged, which unsubscribes from the old
				// collection; its GenerateSeries call then does nothing because Source is null.
				Source = null;

				var orderingSeries = Series.Where( s => s.Name.Equals( PART_OrderingSeries ) ).FirstOrDefault();

				foreach( var series in Series )
				{
					if( series != orderingSeries )
					{
						CleanupSeries( series );
					}
				}

				if( orderingSeries != null )
				{
					// The ordering series skips CleanupSeries, so axes sharing its DataContext are
					// left alone and only the DataContext is released.
					orderingSeries.DataContext = null;
				}
			}

			base.Dispose( disposing );
		}

		/// <summary>
		/// Gets or sets the source of the chart.
		/// </summary>
		public IEnumerable Source
		{
			get { return GetValue( SourceProperty ) as IEnumerable; }
			set { SetValue( SourceProperty, value ); }
		}

		/// <summary>
		/// Gets or sets the series template.
		/// </summary>
		public DataTemplate SeriesTemplate
		{
			get { return GetValue( SeriesTemplateProperty ) as DataTemplate; }
			set { SetValue( SeriesTemplateProperty, value ); }
		}

		private static void OnSeriesTemplateChanged( DependencyObject d, DependencyPropertyChangedEventArgs e )
		{
			( (ToolboxSfChart)d ).OnSeriesTemplateChanged();
		}

		private void OnSeriesTemplateChanged()
		{
			GenerateSeries();

			if( SeriesTemplateChanged != null )
				SeriesTemplateChanged( this, EventArgs.Empty );
		}

		public event EventHandler SeriesTemplateChanged;

		/// <summary>
		/// Gets or sets the ordering series template.
		/// </summary>
		public DataTemplate OrderingSeriesTemplate
		{
			get { return GetValue( OrderingSeriesTemplateProperty ) as DataTemplate; }
			set { SetValue( OrderingSeriesTemplateProperty, value ); }
		}

		/// <summary>
		/// Mouse left button down action.
		/// </summary>
		/// <param name="e"> <see cref="MouseButtonEventArgs"/> type variable.</param>
		protected override void OnMouseLeftButtonDown( MouseButtonEventArgs e )
		{
			base.OnMouseLeftButtonDown( e );
			m_isMouseDown = true;
		}

		protected override void OnMouseLeftButtonUp( MouseButtonEventArgs e )
		{
			base.OnMouseLeftButtonUp( e );
			m_isMouseDown = false;
		}

		/// <summary>
		/// Mouse move action.
		/// </summary>
		/// <param name="e"> <see cref="MouseEventArgs"/> type variable.</param>
		protected override void OnMouseMove( MouseEventArgs e )
		{
			// Marking the move handled before the base call stops the MouseMove routed event from
			// reaching handlers further up that do not listen for handled events.
			e.Handled = true;
			base.OnMouseMove( e );

			m_isMouseMoving = true;
		}

		private void DynamicCollectionSfChart_PanChanging( object sender, PanChangingEventArgs e )
		{
			// Each mouse move while the left button is down lets one pan change be cancelled; the
			// flag is reset, so a further pan change with no new move goes through.
			if( m_isMouseDown && m_isMouseMoving )
			{
				e.Cancel = true;
				m_isMouseMoving = false;
			}
		}

		private static void OnSourceChanged( DependencyObject d, DependencyPropertyChangedEventArgs e )
		{
			( (ToolboxSfChart)d ).OnSourceChanged( e );
		}

		private void OnSourceChanged( DependencyPropertyChangedEventArgs e )
		{
			var oldCollectionChanged = e.OldValue as INotifyCollectionChanged;
			if( oldCollectionChanged != null )
			{
				oldCollectionChanged.CollectionChanged -= Source_CollectionChanged;
			}

			var newCollectionChanged = e.NewValue as INotifyCollectionChanged;
			if( newCollectionChanged != null )
			{
				newCollectionChanged.CollectionChanged += Source_CollectionChanged;
			}

			GenerateSeries();
		}

		private void Source_CollectionChanged( object sender, NotifyCollectionChangedEventArgs e )
		{
			var series = this.Series;
			switch( e.Action )
			{
				case NotifyCollectionChangedAction.Add:
				case NotifyCollectionChangedAction.Remove:
				case NotifyCollectionChangedAction.Replace:
					if( e.OldItems != null )
					{
						foreach( var item in e.OldItems )
						{
							// Series are matched to removed items by DataContext reference, so
							// every series built from that item is cleaned up and removed.
							var toRemoveSeries = series.Where( s => s.DataContext == item ).ToList();
							foreach( var toRemove in toRemoveSeries )
							{
								CleanupSeries( toRemove );
								series.Remove( toRemove );
							}
						}
					}

					// New series are appended after all existing ones, whatever NewStartingIndex
					// says; nothing is added when SeriesTemplate is null.
					if( e.NewItems != null && SeriesTemplate != null )
					{
						foreach( var item in e.NewItems )
						{
							var newSeries = (ChartSeries)SeriesTemplate.LoadContent();

							newSeries.DataContext = item;

							series.Add( newSeries );
						}
					}
					break;

				case NotifyCollectionChangedAction.Move:
					var newIndex = e.NewStartingIndex;
					var oldIndex = e.OldStartingIndex;

					// The ordering series sits at index 0, so Source indices are shifted by one;
					// e.g. moving Source item 0 to 2 moves the series at 1 to 3.
					if( series.Any( s => s.Name.Equals( PART_OrderingSeries ) ) )
					{
						newIndex++;
						oldIndex++;
					}

					for( var i = 0; i < e.NewItems.Count; i++ )
					{
						// The moved series is not reused: its DataContext is kept, the series
						// removed, and a fresh series from SeriesTemplate inserted at the target
						// index.
						var datacontext = series[oldIndex].DataContext;
						series.RemoveAt( oldIndex );

						var newSeries = (ChartSeries)SeriesTemplate.LoadContent();
						newSeries.DataContext = datacontext;
						series.Insert( newIndex, newSeries );
						newIndex++;
						oldIndex++;
					}
					break;

				case NotifyCollectionChangedAction.Reset:
					GenerateSeries();
					break;

				default:
					throw new DordaVio.UnexpectedEnumValueException( "Action", (int)e.Action, typeof( NotifyCollectionChangedAction ) );
			}
		}

		private static void OnOrderingSeriesTemplateChanged( DependencyObject d, DependencyPropertyChangedEventArgs e )
		{
			( (ToolboxSfChart)d ).GenerateSeries();
		}

		/// <summary>
		/// Rebuilds Series: every series except the ordering one is cleaned up, the collection
		/// cleared, the ordering series re-added first, then one template series per Source item in
		/// Source order. With Source null nothing changes; with SeriesTemplate null only the
		/// ordering series remains.
		/// </summary>
		private void GenerateSeries()
		{
			if( this.Source != null )
			{
				var series = this.Series;
				var orderingSeries = series.Where( s => s.Name.Equals( PART_OrderingSeries ) ).FirstOrDefault();

				foreach( var s in series )
				{
					if( s != orderingSeries )
					{
						CleanupSeries( s );
					}
				}

				series.Clear();

				if( orderingSeries != null )
				{
					series.Add( orderingSeries );
				}

				if( this.SeriesTemplate != null )
				{
					foreach( var item in this.Source )
					{
						var newSeries = (ChartSeries)this.SeriesTemplate.LoadContent();

						newSeries.DataContext = item;

						series.Add( newSeries );
					}
				}
			}
		}

		/// <summary>
		/// Clean up unused series, axes and the series DataContext
		/// </summary>
		/// <param name="series">Series to clean</param>
		private void CleanupSeries( ChartSeries series )
		{
			// An axis sharing the series' DataContext is disposed only if it is a
			// ToolboxNumericalAxis and no other series in Series has that DataContext; e.g. with
			// two series for item A, cleaning the first keeps A's axis.
			foreach( var axis in this.Axes )
			{
				if( axis.DataContext == series.DataContext )
				{
					var numericalAxis = axis as ToolboxNumericalAxis;

					if( numericalAxis != null )
					{
						var useAxis = true;

						foreach( var s in this.Series )
						{
							if( s != series && numericalAxis.DataContext == s.DataContext )
							{
								useAxis = false;
								break;
							}
						}

						if( useAxis )
						{
							numericalAxis.Dispose();
						}
					}
				}
			}

			// Cleared only after the axis checks above, which compare against this DataContext.
			series.DataContext = null;
		}
	}
}
