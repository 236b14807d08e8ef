/*
 * A WPF templated control that edits either a plain string Key or a QuantifiedName through a
 * templated text box and a browse button. Which of the two it edits depends on which one has a
 * local value or binding; having both throws. Typed text is committed when the text box loses
 * focus, and the browse button opens ChooseResourceWindow, filtered by SourceType, to pick from
 * the ADM channels. Each property change updates the text box when the template is present and
 * raises a matching bubbling routed event.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DordaVio.DataAnalysis;
using Qualefen.UI.Converters;
using DordaVio.Toolbox.PopUpAlarms.Definitions;
using DordaVio.Toolbox.PopUpAlarms.Monitoring;

namespace DordaVio.Toolbox.PopUpAlarms.Controls
{
	[TemplatePart( Name = "PART_BrowseButton", Type = typeof (System.Windows.Controls.Button) )]
	[TemplatePart( Name = "PART_TextBox", Type = typeof (TextBox) )]
	public class ResourceTextBox : System.Windows.Controls.Control
	{
		/// <summary>
		/// Overriding the default style key makes WPF look up the theme style for ResourceTextBox,
		/// which supplies the template parts. The converter is built once and shared by all
		/// instances to label the browse dialog.
		/// </summary>
		static ResourceTextBox()
		{
			DefaultStyleKeyProperty.OverrideMetadata( typeof (ResourceTextBox), new FrameworkPropertyMetadata( typeof (ResourceTextBox) ) );

			s_sourceTypeLabelConverter = new EnumLabelConverter {EnumType = typeof (SourceType)};
		}

		public static readonly DependencyProperty KeyProperty =
			DependencyProperty.Register
			(
				"Key",
				typeof (string),
				typeof (ResourceTextBox),
				new FrameworkPropertyMetadata
				(
					null,
					FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
					OnKeyChanged
				)
			);

		public string Key
		{
			get { return (string) GetValue( KeyProperty ); }
			set { SetValue( KeyProperty, value ); }
		}

		public static readonly RoutedEvent KeyChangedEvent =
			EventManager.RegisterRoutedEvent( "KeyChanged", RoutingStrategy.Bubble, typeof (RoutedEventHandler), typeof (ResourceTextBox) );

		public event RoutedEventHandler KeyChanged
		{
			add { AddHandler( KeyChangedEvent, value ); }
			remove { RemoveHandler( KeyChangedEvent, value ); }
		}

		private static void OnKeyChanged( DependencyObject o, DependencyPropertyChangedEventArgs e )
		{
			( (ResourceTextBox) o ).OnKeyChanged( e.OldValue as string, e.NewValue as string );
		}

		/// <summary>
		/// Any local value on QuantifiedName makes this throw, including a binding or an explicit
		/// null. A control therefore works either in Key mode or in QuantifiedName mode, never
		/// both.
		/// </summary>
		protected virtual void OnKeyChanged( string oldResourceKey, string newResourceKey )
		{
			if( ReadLocalValue( QuantifiedNameProperty ) != DependencyProperty.UnsetValue )
			{
				throw new InvalidOperationException( "Key and QuantifiedName can't both be bound" );
			}

			var textBox = TextBox;
			if( textBox != null )
			{
				// A null Key is shown as an empty box.
				textBox.Text = Key ?? string.Empty;
			}

			RaiseEvent( new RoutedEventArgs( KeyChangedEvent, this ) );
		}

		public static readonly DependencyProperty QuantifiedNameProperty =
			DependencyProperty.Register
			(
				"QuantifiedName",
				typeof (QuantifiedName),
				typeof (ResourceTextBox),
				new FrameworkPropertyMetadata
				(
					null,
					FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
					OnQuantifiedNameChanged
				)
			);

		public QuantifiedName QuantifiedName
		{
			get { return (QuantifiedName) GetValue( QuantifiedNameProperty ); }
			set { SetValue( QuantifiedNameProperty, value ); }
		}

		public static readonly RoutedEvent QuantifiedNameChangedEvent =
			EventManager.RegisterRoutedEvent( "QuantifiedNameChanged", RoutingStrategy.Bubble, typeof (RoutedEventHandler), typeof (ResourceTextBox) );

		public event RoutedEventHandler QuantifiedNameChanged
		{
			add { AddHandler( QuantifiedNameChangedEvent, value ); }
			remove { RemoveHandler( QuantifiedNameChangedEvent, value ); }
		}

		private static void OnQuantifiedNameChanged( DependencyObject o, DependencyPropertyChangedEventArgs e )
		{
			( (ResourceTextBox) o ).OnQuantifiedNameChanged( e.OldValue as QuantifiedName, e.NewValue as QuantifiedName );
		}

		/// <summary>
		/// Mirrors the Key callback: a local value or binding on Key makes this throw, and a null
		/// QuantifiedName shows an empty box.
		/// </summary>
		protected virtual void OnQuantifiedNameChanged( QuantifiedName oldQuantifiedName, QuantifiedName newQuantifiedName )
		{
			if( ReadLocalValue( KeyProperty ) != DependencyProperty.UnsetValue )
			{
				throw new InvalidOperationException( "Key and QuantifiedName can't both be bound" );
			}

			var textBox = TextBox;
			if( textBox != null )
			{
				textBox.Text = QuantifiedName != null ? QuantifiedName.Name : string.Empty;
			}

			RaiseEvent( new RoutedEventArgs( QuantifiedNameChangedEvent, this ) );
		}

		/// <summary>
		/// Defaults to Channel, and values are checked by OnValidateSourceType before they are
		/// stored.
		/// </summary>
		public static readonly DependencyProperty SourceTypeProperty =
			DependencyProperty.Register
			(
				"SourceType",
				typeof (SourceType),
				typeof (ResourceTextBox),
				new FrameworkPropertyMetadata( SourceType.Channel, OnSourceTypeChanged ),
				OnValidateSourceType
			);

		public SourceType SourceType
		{
			get { return (SourceType) GetValue( SourceTypeProperty ); }
			set { SetValue( SourceTypeProperty, value ); }
		}

		public static readonly RoutedEvent SourceTypeChangedEvent =
			EventManager.RegisterRoutedEvent( "SourceTypeChanged", RoutingStrategy.Bubble, typeof (RoutedEventHandler), typeof (ResourceTextBox) );

		public event RoutedEventHandler SourceTypeChanged
		{
			add { AddHandler( SourceTypeChangedEvent, value ); }
			remove { RemoveHandler( SourceTypeChangedEvent, value ); }
		}

		private static void OnSourceTypeChanged( DependencyObject o, DependencyPropertyChangedEventArgs e )
		{
			( (ResourceTextBox) o ).OnSourceTypeChanged( (SourceType) e.OldValue, (SourceType) e.NewValue );
		}

		protected virtual void OnSourceTypeChanged( SourceType oldType, SourceType newType )
		{
			RaiseEvent( new RoutedEventArgs( SourceTypeChangedEvent, this ) );
		}

		/// <summary>
		/// No default is given, so ADM starts as null, which turns the browse button into a no-op
		/// and skips the channel lookup on text entry.
		/// </summary>
		public static readonly DependencyProperty ADMProperty =
			DependencyProperty.Register
			(
				"ADM",
				typeof (AdmMonitor),
				typeof (ResourceTextBox),
				new FrameworkPropertyMetadata( OnADMChanged )
			);

		public AdmMonitor ADM
		{
			get { return (AdmMonitor) GetValue( ADMProperty ); }
			set { SetValue( ADMProperty, value ); }
		}

		public static readonly RoutedEvent ADMChangedEvent =
			EventManager.RegisterRoutedEvent( "ADMChanged", RoutingStrategy.Bubble, typeof (RoutedEventHandler), typeof (ResourceTextBox) );

		public event RoutedEventHandler ADMChanged
		{
			add { AddHandler( ADMChangedEvent, value ); }
			remove { RemoveHandler( ADMChangedEvent, value ); }
		}

		private static void OnADMChanged( DependencyObject o, DependencyPropertyChangedEventArgs e )
		{
			( (ResourceTextBox) o ).OnADMChanged( e.OldValue as ADM, e.NewValue as ADM );
		}

		protected virtual void OnADMChanged( ADM oldADM, ADM newADM )
		{
			RaiseEvent( new RoutedEventArgs( ADMChangedEvent, this ) );
		}

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			var browseButton = BrowseButton;
			if( browseButton != null )
			{
				browseButton.Click += browseButton_Click;
			}

			var textBox = TextBox;
			if( textBox != null )
			{
				textBox.LostFocus += textBox_LostFocus;
				// Shows the current Key or QuantifiedName once the template exists, since either
				// may have been set before the template parts could be found.
				textBox.Text = Key ?? ( QuantifiedName != null ? QuantifiedName.Name : string.Empty );
			}
		}

		/// <summary>
		/// Commits typed text back to whichever property is in use, chosen by whether Key has a
		/// local value.
		/// </summary>
		private void textBox_LostFocus( object sender, RoutedEventArgs e )
		{
			var text = ( (TextBox) sender ).Text;
			if( ReadLocalValue( KeyProperty ) != DependencyProperty.UnsetValue )
			{
				Key = text;
			}
			else
			{
				// In QuantifiedName mode an empty box clears the name to null. Otherwise the text
				// is matched exactly against channel names, and SingleOrDefault throws if two
				// channels share that name.
				if( !string.IsNullOrEmpty( text ) )
				{
					var channel = ADM != null ? ADM.Channels.SingleOrDefault( c => ( c.Name.Name == text ) ) : null;
					if( channel != null )
					{
						QuantifiedName = channel.Name;
					}
					else
					{
						// When no channel matches, the previous quantity is kept. For example, a
						// name of "Speed" with quantity q, retyped as "Spd", becomes ("Spd", q),
						// or ("Spd", default) if there was no previous name.
						QuantifiedName = new QuantifiedName( text, QuantifiedName != null ? QuantifiedName.Quantity : default( Quantity ) );
					}
				}
				else
				{
					QuantifiedName = null;
				}
			}
		}

		private void browseButton_Click( object sender, RoutedEventArgs e )
		{
			// There is nothing to browse without a monitor.
			if( ADM == null )
			{
				return;
			}

			// The SourceType label, taken from the enum resources, is passed to the dialog as its
			// condition text.
			var condition = (string) s_sourceTypeLabelConverter.Convert( SourceType, typeof (string), null, CultureInfo.CurrentCulture );
			System.Func<QuantifiedName, bool> filter;
			switch( SourceType )
			{
				case SourceType.Channel:
					// A null filter lets the dialog list every name.
					filter = null;
					break;
				case SourceType.BitFieldChannel:
					// Keeps only names whose channel has a status channel definition, which limits
					// the choice to bit field channels.
					filter = name =>
					         {
						         var channel = ADM.Channels.SingleOrDefault( c => ( c.Name == name ) );
						         return ( channel != null ) && ( channel.StatusChannelDefinition != null );
					         };
					break;
				default:
					// Reached only if SourceType holds a value the validation callback does not
					// allow, since that callback accepts just the two handled members.
					throw new UnexpectedEnumValueException( "SourceType", (int) SourceType, typeof (SourceType) );
			}

			var dialog = new ChooseResourceWindow( filter, condition, ADM ) {Owner = Window.GetWindow( this )};
			var view = System.Windows.Data.CollectionViewSource.GetDefaultView( dialog.Names );
			// Preselects the entry whose name equals Key in the default view of dialog.Names. When
			// nothing matches, FirstOrDefault passes null.
			view.MoveCurrentTo( dialog.Names.FirstOrDefault( n => ( n.Name == Key ) ) );
			if( dialog.ShowDialog() == true )
			{
				// The selection is read from the current item of that same default view rather
				// than from a property of the dialog. In Key mode only the name string is stored.
				var name = (QuantifiedName) view.CurrentItem;
				if( ReadLocalValue( KeyProperty ) != DependencyProperty.UnsetValue )
				{
					Key = ( name != null ) ? name.Name : null;
				}
				else
				{
					QuantifiedName = name;
				}
			}

			// Returns focus to the button after the modal dialog closes. The field is already set
			// here because this handler is attached only after BrowseButton found the part.
			m_browseButton.Focus();
		}

		/// <summary>
		/// Looks up the template part and caches it once found. A null result is not cached, so the
		/// lookup is retried on the next access, for example before the template is applied.
		/// </summary>
		protected TextBox TextBox
		{
			get { return m_textBox ?? ( m_textBox = GetTemplateChild( "PART_TextBox" ) as TextBox ); }
		}

		protected System.Windows.Controls.Button BrowseButton
		{
			get { return m_browseButton ?? ( m_browseButton = GetTemplateChild( "PART_BrowseButton" ) as System.Windows.Controls.Button ); }
		}

		private System.Windows.Controls.TextBox m_textBox;

		private System.Windows.Controls.Button m_browseButton;

		private static EnumLabelConverter s_sourceTypeLabelConverter;

		/// <summary>
		/// A null value passes. Otherwise only Channel and BitFieldChannel are valid, so an integer
		/// cast to SourceType outside those two is rejected when it is set.
		/// </summary>
		private static bool OnValidateSourceType( object value )
		{
			if( value == null )
			{
				return true;
			}

			var sourceType = (SourceType) value;

			return sourceType == SourceType.Channel ||
			       sourceType == SourceType.BitFieldChannel;
		}
	}
}
