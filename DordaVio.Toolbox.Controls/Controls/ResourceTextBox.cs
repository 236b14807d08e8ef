/*
 * A templated WPF control that edits a name either as a plain string (Key) or as a QuantifiedName,
 * and keeps the template's text box showing whichever one is set. Typed text is committed on
 * LostFocus. It goes to Key when Key has a local value (set directly or by a binding). Otherwise
 * it is resolved against AvailableNames to reuse a matching QuantifiedName or to build a new one.
 * The browse button opens ChooseQuantifiedNameWindow, filtered by SourceType, and writes the
 * choice back the same way. Changing Key while QuantifiedName has a local value, or the reverse,
 * throws, and each property change raises a bubbling routed event.
 */
using Qualefen.UI.Converters;
using DordaVio.DataAnalysis;
using DordaVio.Toolbox.Controls.Definitions;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace DordaVio.Toolbox.Controls.Controls
{
    /// <summary>
    /// Provides a textbox that is resource name aware.
    /// This can be set by the Resource key or by a QuantifiedName.
    /// Can validate input against a supplied list of items with a Name property.
    /// </summary>
    [TemplatePart(Name = "PART_BrowseButton", Type = typeof(Button))]
    [TemplatePart(Name = "PART_TextBox", Type = typeof(TextBox))]
    public class ResourceTextBox : Control
    {

        #region Dependency Properties
        
        /// <summary>
        /// Two-way by default, so names committed from the text box or the chooser flow back to a
        /// bound source.
        /// </summary>
        public static readonly DependencyProperty KeyProperty = DependencyProperty.Register("Key", typeof(string), typeof(ResourceTextBox), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnKeyChanged));
        public static readonly DependencyProperty QuantifiedNameProperty = DependencyProperty.Register("QuantifiedName", typeof(QuantifiedName), typeof(ResourceTextBox), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnQuantifiedNameChanged));
        /// <summary>
        /// The validation callback accepts only Channel and BitFieldChannel, so any other cast
        /// integer is rejected before browseButton_Click's switch sees it.
        /// </summary>
        public static readonly DependencyProperty SourceTypeProperty = DependencyProperty.Register("SourceType", typeof(SourceType), typeof(ResourceTextBox), new FrameworkPropertyMetadata(OnSourceTypeChanged), OnValidateSourceType);
        public static readonly DependencyProperty AvailableNamesProperty = DependencyProperty.Register("AvailableNames", typeof(IEnumerable<IHasName>), typeof(ResourceTextBox), new FrameworkPropertyMetadata(OnAvailableNamesChanged));

        #endregion

        #region Routed Events

        public static readonly RoutedEvent KeyChangedEvent = EventManager.RegisterRoutedEvent("KeyChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ResourceTextBox));
        public static readonly RoutedEvent QuantifiedNameChangedEvent = EventManager.RegisterRoutedEvent("QuantifiedNameChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ResourceTextBox));
        public static readonly RoutedEvent SourceTypeChangedEvent = EventManager.RegisterRoutedEvent("SourceTypeChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ResourceTextBox));
        public static readonly RoutedEvent AvailableNamesChangedEvent = EventManager.RegisterRoutedEvent("ADMChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ResourceTextBox));

        #endregion

        /// <summary>
        /// Filled lazily by the TextBox and BrowseButton getters, and reset in OnApplyTemplate when
        /// the template changes.
        /// </summary>
        private TextBox m_textBox;
        private Button m_browseButton;
        /// <summary>
        /// Shared by all instances; turns the current SourceType into the label handed to the
        /// chooser window.
        /// </summary>
        private static EnumLabelConverter s_sourceTypeLabelConverter = new EnumLabelConverter { EnumType = typeof(SourceType) };

        static ResourceTextBox()
        {
            // Makes the control look up its template from the theme style keyed on this type.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ResourceTextBox), new FrameworkPropertyMetadata(typeof(ResourceTextBox)));
        }

        #region Key dependency property

        private static void OnKeyChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ((ResourceTextBox)o).OnKeyChanged(e.OldValue as string, e.NewValue as string);
        }

        public string Key
        {
            get { return (string)GetValue(KeyProperty); }
            set { SetValue(KeyProperty, value); }
        }

        public event RoutedEventHandler KeyChanged
        {
            add { AddHandler(KeyChangedEvent, value); }
            remove { RemoveHandler(KeyChangedEvent, value); }
        }

        /// <summary>
        /// Before the template is applied TextBox is null, so only the event is raised;
        /// OnApplyTemplate seeds the text later.
        /// </summary>
        protected virtual void OnKeyChanged(string oldResourceKey, string newResourceKey)
        {
            if (ReadLocalValue(QuantifiedNameProperty) != DependencyProperty.UnsetValue)
                throw new InvalidOperationException("Key and QuantifiedName can't both be bound");
            // A null Key shows as an empty box rather than leaving stale text.
            if (TextBox != null)
                TextBox.Text = Key == null ? string.Empty : Key;
            RaiseEvent(new RoutedEventArgs(KeyChangedEvent, this));
        }

        #endregion

        #region QuantifiedName dependency property

        private static void OnQuantifiedNameChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ((ResourceTextBox)o).OnQuantifiedNameChanged(e.OldValue as QuantifiedName, e.NewValue as QuantifiedName);
        }

        public QuantifiedName QuantifiedName
        {
            get { return (QuantifiedName)GetValue(QuantifiedNameProperty); }
            set { SetValue(QuantifiedNameProperty, value); }
        }

        public event RoutedEventHandler QuantifiedNameChanged
        {
            add { AddHandler(QuantifiedNameChangedEvent, value); }
            remove { RemoveHandler(QuantifiedNameChangedEvent, value); }
        }

        /// <summary>
        /// Same mutual-exclusion check as OnKeyChanged, mirrored; only the Name part is shown, so
        /// the quantity is never visible in the box.
        /// </summary>
        protected virtual void OnQuantifiedNameChanged(QuantifiedName oldQuantifiedName, QuantifiedName newQuantifiedName)
        {
            if (ReadLocalValue(KeyProperty) != DependencyProperty.UnsetValue)
                throw new InvalidOperationException("Key and QuantifiedName can't both be bound");
            if (TextBox != null)
                TextBox.Text = QuantifiedName == null ? string.Empty : QuantifiedName.Name;
            RaiseEvent(new RoutedEventArgs(QuantifiedNameChangedEvent, this));
        }

        #endregion

        #region SourceType dependency property

        private static void OnSourceTypeChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ((ResourceTextBox)o).OnSourceTypeChanged((SourceType)e.OldValue, (SourceType)e.NewValue);
        }

        /// <summary>
        /// Only the two members handled by browseButton_Click pass; null is also allowed.
        /// </summary>
        private static bool OnValidateSourceType(object value)
        {
            return value == null
                || (SourceType)value == SourceType.Channel
                || (SourceType)value == SourceType.BitFieldChannel;
        }

        public SourceType SourceType
        {
            get { return (SourceType)GetValue(SourceTypeProperty); }
            set { SetValue(SourceTypeProperty, value); }
        }

        public event RoutedEventHandler SourceTypeChanged
        {
            add { AddHandler(SourceTypeChangedEvent, value); }
            remove { RemoveHandler(SourceTypeChangedEvent, value); }
        }

        /// <summary>
        /// Raises the routed event only; the new type is read from the property when the browse
        /// button is clicked.
        /// </summary>
        protected virtual void OnSourceTypeChanged(SourceType oldType, SourceType newType)
        {
            RaiseEvent(new RoutedEventArgs(SourceTypeChangedEvent, this));
        }

        #endregion

        #region AvailableNames dependency property

        private static void OnAvailableNamesChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ((ResourceTextBox)o).OnAvailableNamesChanged(e.OldValue as IEnumerable<IHasName>, e.NewValue as IEnumerable<IHasName>);
        }

        public IEnumerable<IHasName> AvailableNames
        {
            get { return (IEnumerable<IHasName>)GetValue(AvailableNamesProperty); }
            set { SetValue(AvailableNamesProperty, value); }
        }

        public event RoutedEventHandler AvailableNamesChanged
        {
            add { AddHandler(AvailableNamesChangedEvent, value); }
            remove { RemoveHandler(AvailableNamesChangedEvent, value); }
        }

        /// <summary>
        /// Raises the routed event only; lookups read AvailableNames live each time.
        /// </summary>
        protected virtual void OnAvailableNamesChanged(IEnumerable<IHasName> oldAvailableNames, IEnumerable<IHasName> newAvailableNames)
        {
            RaiseEvent(new RoutedEventArgs(AvailableNamesChangedEvent, this));
        }

        #endregion

        /// <summary>
        /// OnApplyTemplate seeds the text from Key, or from QuantifiedName when Key is null.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Detach handlers from the previous template's parts first, so replaced parts no
            // longer call into this control.
            if (m_browseButton != null)
                m_browseButton.Click -= browseButton_Click;
            if (m_textBox != null)
                m_textBox.LostFocus -= textBox_LostFocus;
            // Clearing the cache makes the getters below resolve the parts from the new template.
            m_browseButton = null;
            m_textBox = null;

            var browseButton = BrowseButton;
            if (browseButton != null)
                browseButton.Click += browseButton_Click;

            var textBox = TextBox;
            if (textBox != null)
            {
                textBox.LostFocus += textBox_LostFocus;
                // Key takes priority: if Key is set it is shown even when QuantifiedName also has
                // a value.
                textBox.Text = Key != null ? Key : (QuantifiedName == null ? string.Empty : QuantifiedName.Name);
            }
        }

        /// <summary>
        /// Commits the typed text when the box loses focus.
        /// </summary>
        private void textBox_LostFocus(object sender, RoutedEventArgs e)
        {
            var name = ((TextBox)sender).Text;
            // Key mode stores the raw text, so an emptied box gives Key an empty string, not null.
            if (ReadLocalValue(KeyProperty) != DependencyProperty.UnsetValue)
            {
                Key = name;
                return;
            }

            // In QuantifiedName mode an empty box clears QuantifiedName to null.
            if (!string.IsNullOrEmpty(name))
            {
                // SingleOrDefault throws if two available items share the same name string.
                var admContainer = AvailableNames == null ? null : AvailableNames.SingleOrDefault(c => c.Name.Name == name);
                if (admContainer != null)
                    QuantifiedName = admContainer.Name;
                else
                    QuantifiedName = new QuantifiedName(name, QuantifiedName == null ? Quantity.SCALAR : QuantifiedName.Quantity);
            }
            else
                QuantifiedName = null;
        }

        /// <summary>
        /// Opens the chooser and writes the accepted selection back into Key or QuantifiedName.
        /// </summary>
        private void browseButton_Click(object sender, RoutedEventArgs e)
        {
            // Without AvailableNames there is nothing to offer, so the click does nothing.
            if (AvailableNames == null)
                return;

            string sourceTypeLabel = (string)s_sourceTypeLabelConverter.Convert(SourceType, typeof(string), null, CultureInfo.CurrentCulture);

            Func<QuantifiedName, bool> nameFilterPredicate;
            switch (SourceType)
            {
                case SourceType.Channel:
                    // No filter predicate is passed for plain channels.
                    nameFilterPredicate = null;
                    break;
                case SourceType.BitFieldChannel:
                    // Keeps only names whose AvailableNames entry (matched with ==) implements
                    // IHasStatusChannelDefinition.
                    nameFilterPredicate = name =>
                    {
                        var admContainer = AvailableNames.SingleOrDefault(c => c.Name == name);
                        return admContainer is IHasStatusChannelDefinition;
                    };
                    break;
                default:
                    throw new UnexpectedEnumValueException("SourceType", (int)SourceType, typeof(SourceType));
            }
            var window = new ChooseQuantifiedNameWindow(nameFilterPredicate, sourceTypeLabel, AvailableNames)
            {
                Owner = Window.GetWindow(this),
            };
            // The selection is read from this default view's CurrentItem once the dialog closes.
            ICollectionView view = System.Windows.Data.CollectionViewSource.GetDefaultView(window.Names);
            // The match is against Key, or against the QuantifiedName's name when Key is null.
            var currentName = Key ?? (QuantifiedName == null ? null : QuantifiedName.Name);
            view.MoveCurrentTo(window.Names.FirstOrDefault(n => n.Name == currentName));
            // A Cancel or closed dialog returns false or null, and both leave the values
            // unchanged.
            if (window.ShowDialog().GetValueOrDefault())
            {
                var selected = (QuantifiedName)view.CurrentItem;

                // The same mode rule as textBox_LostFocus: Key gets only the name string, or null
                // when nothing is current.
                if (ReadLocalValue(KeyProperty) != DependencyProperty.UnsetValue)
                {
                    if (selected != null)
                        Key = selected.Name;
                    else
                        Key = null;
                }
                else
                    QuantifiedName = selected;
            }
            // Focus goes back to the browse button whether or not the dialog was accepted.
            m_browseButton.Focus();
        }

        /// <summary>
        /// Returns null before a template is applied or when the template lacks the part, so every
        /// caller checks for null.
        /// </summary>
        protected TextBox TextBox
        {
            get { return m_textBox ?? (m_textBox = GetTemplateChild("PART_TextBox") as TextBox); }
        }

        protected Button BrowseButton
        {
            get { return m_browseButton ?? (m_browseButton = GetTemplateChild("PART_BrowseButton") as Button); }
        }
    }
}
