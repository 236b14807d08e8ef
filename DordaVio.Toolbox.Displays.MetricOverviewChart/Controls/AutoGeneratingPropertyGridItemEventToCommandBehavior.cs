using System;
using System.Reflection;
using System.Windows;
using Microsoft.Xaml.Behaviors;
using DordaVio.Toolbox.Branding;
using Syncfusion.Windows.PropertyGrid;

namespace DordaVio.Toolbox.Displays.MetricOverviewChart.Controls
{
	/// <summary>
	/// Behavior that hooks an event of the associated element by name and renames auto-generated property grid items.
	/// </summary>
	/// <remarks>
	/// To customize the name of one of the default slow lap with the <see cref="BrandingInfo"/>.
	/// </remarks>
	internal class AutoGeneratingPropertyGridItemEventToCommandBehavior : Behavior<FrameworkElement>
	{
		#region Dependency Properties

		/// <summary>
		/// Name of the event on the associated element to hook; a name the element's type does not
		/// have makes AttachHandler throw ArgumentException.
		/// </summary>
		public static readonly DependencyProperty EventProperty =
			DependencyProperty.Register(
				"Event",
				typeof( string ),
				typeof( AutoGeneratingPropertyGridItemEventToCommandBehavior ),
				new PropertyMetadata( null, OnEventChanged ) );

		public static readonly DependencyProperty PassArgumentsProperty =
			DependencyProperty.Register(
				"PassArguments",
				typeof( bool ),
				typeof( AutoGeneratingPropertyGridItemEventToCommandBehavior ),
				new PropertyMetadata( false ) );

		#endregion Dependency Properties

		#region Properties

		public string Event
		{
			get { return (string)GetValue( EventProperty ); }
			set { SetValue( EventProperty, value ); }
		}

		public bool PassArguments
		{
			get { return (bool)GetValue( PassArgumentsProperty ); }
			set { SetValue( PassArgumentsProperty, value ); }
		}

		#endregion Properties

		// Event, EventHandler
		private Delegate m_handler;
		/// <summary>
		/// Event that m_handler is currently attached to, kept so a later change of Event can
		/// detach it before attaching to the new one.
		/// </summary>
		private EventInfo m_oldEvent;

		#region Event Handling

		private static void OnEventChanged( DependencyObject d, DependencyPropertyChangedEventArgs e )
		{
			var behavior = (AutoGeneratingPropertyGridItemEventToCommandBehavior)d;
			if( behavior.AssociatedObject != null ) // is not yet attached at initial load
				behavior.AttachHandler( (string)e.NewValue );
		}

		protected override void OnAttached()
		{
			AttachHandler( Event );
		}

		private void AttachHandler( string eventName )
		{
			// detach old event
			if( m_oldEvent != null )
			{
				m_oldEvent.RemoveEventHandler( AssociatedObject, m_handler );
			}

			if( !String.IsNullOrEmpty( eventName ) )
			{
				EventInfo eventinfo = AssociatedObject.GetType().GetEvent( eventName );
				if( eventinfo != null )
				{
					// ExecuteCommand is private, hence the NonPublic lookup; it binds to the
					// event's own handler type because its (object, EventArgs) parameters accept
					// handlers whose arguments derive from EventArgs.
					var methodInfo = GetType().GetMethod( "ExecuteCommand", BindingFlags.Instance | BindingFlags.NonPublic );
					m_handler = Delegate.CreateDelegate( eventinfo.EventHandlerType, this, methodInfo );
					eventinfo.AddEventHandler( AssociatedObject, m_handler );

					// cache old event
					m_oldEvent = eventinfo;
				}
				else
					throw new ArgumentException( string.Format( "The event '{0}' was not found on type '{1}'", eventName, AssociatedObject.GetType().Name ) );
			}
		}

		private void ExecuteCommand( object sender, EventArgs e )
		{ 
			var arguments = e as AutoGeneratingPropertyGridItemEventArgs;

			if( arguments != null )
			{
				// The name is lower-cased before comparing, so "Default Slow Laps" also matches
				// and becomes "Show " plus the branded plural title-case lap text; other names
				// stay as they are.
				if( arguments.DisplayName.ToLower() == "default slow laps" )
				{
					using( BrandingInfo branding = new BrandingInfo() )
					{
						arguments.DisplayName = "Show " + branding.GetBrandedText( BrandingText.Lap, BrandingCapitalisation.PluralTitleCase );
					}
				}
			}
		}

		#endregion Event Handling
	}
}
