/*
 * Shows a VariableUnitValue as an editable number, with a unit selector or a fixed unit label
 * shown depending on the value's quantity. Assigning Value detaches the QuantityChanged handler
 * from the previous object and attaches it to the new one. It then rebuilds the up-down bindings,
 * refreshes visibility and raises the bubbling ValueChanged event. OnApplyTemplate looks up the
 * template parts and repeats the binding and visibility work, so the control ends up bound whether
 * Value is set before or after the template is applied.
 */
using DordaVio.Toolbox.Controls.Definitions;
using DordaVio.Toolbox.PopUpAlarms.Definitions;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Xceed.Wpf.Toolkit;

namespace DordaVio.Toolbox.PopUpAlarms.Controls
{
    /// <summary>
    /// Control for displaying a value with a unit and quantity
    /// Units can be changed within the quantity.
    /// </summary>
    [TemplatePart(Name = "PART_ContentsDoubleUpDown", Type = typeof(DoubleUpDown))]
    [TemplatePart(Name = "PART_UnitComboBox", Type = typeof(ComboBox))]
    [TemplatePart(Name = "PART_QuantityComboBox", Type = typeof(ComboBox))]
    [TemplatePart(Name = "PART_UnitTextBlock", Type = typeof(TextBlock))]
    public class ValueView : Control
    {
        #region DependencyProperties
        /// <summary>
        /// Changes are forwarded to the instance OnValueChanged, which rewires handlers and
        /// bindings.
        /// </summary>
        public static readonly DependencyProperty ValueProperty
            = DependencyProperty.Register("Value", typeof(VariableUnitValue), typeof(ValueView),
                new FrameworkPropertyMetadata(OnValueChanged));

        /// <summary>
        /// Defaults to null; a change only matters when it switches between empty and non-empty.
        /// </summary>
        public static readonly DependencyProperty UserUnitProperty
            = DependencyProperty.Register("UserUnit", typeof(string), typeof(ValueView),
                new FrameworkPropertyMetadata(null, OnUserUnitChanged));
        #endregion

        #region RoutedEvents
        /// <summary>
        /// Raised after every Value assignment, once bindings and visibility are already updated.
        /// </summary>
        public static readonly RoutedEvent ValueChangedEvent
            = EventManager.RegisterRoutedEvent("ValueChanged", RoutingStrategy.Bubble,
                typeof(RoutedEventHandler), typeof(ValueView));
        #endregion

        #region Variables
        /// <summary>
        /// Template parts stay null until OnApplyTemplate finds them, so every use is null-checked.
        /// </summary>
        TextBlock m_unitTextBlock;
        ComboBox m_unitComboBox;
        DoubleUpDown m_upDown;

        /// <summary>
        /// Holds the object that currently carries our QuantityChanged handler, so the handler can
        /// be removed from that same instance when Value is replaced.
        /// </summary>
        VariableUnitValue m_value;
        #endregion

        #region Constructor
        static ValueView()
        {
            // Makes the theme style for ValueView supply the template that provides the PART_
            // elements.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(ValueView),
                new FrameworkPropertyMetadata(typeof(ValueView)));
        }
        #endregion

        #region OnValueChanged
        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ValueView)d).OnValueChanged(e.NewValue as VariableUnitValue);
        }
        #endregion

        #region UserUnit
        public string UserUnit
        {
            get { return (string)GetValue(UserUnitProperty); }
            set { SetValue(UserUnitProperty, value); }
        }

        private static void OnUserUnitChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ValueView)d).OnUserUnitChanged(e);
        }

        private void OnUserUnitChanged(DependencyPropertyChangedEventArgs e)
        {
            string oldValue = e.OldValue as string;
            string newValue = e.NewValue as string;

            // Visibility depends only on whether UserUnit is empty. For example, "kg" to "g" is
            // skipped, while null to "kg" triggers a refresh.
            if (string.IsNullOrEmpty(oldValue) != string.IsNullOrEmpty(newValue))
            {
                UpdateControlVisibility();
            }
        }
        #endregion

        #region Properties
        public VariableUnitValue Value
        {
            get { return (VariableUnitValue)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }
        #endregion

        #region Events
        public event RoutedEventHandler ValueChanged
        {
            add { AddHandler(ValueChangedEvent, value); }
            remove { RemoveHandler(ValueChangedEvent, value); }
        }
        #endregion

        #region Raise OnValueChanged
        protected virtual void OnValueChanged(VariableUnitValue value)
        {
            if (m_value != null)
            {
                // Without detaching, quantity changes on a discarded value would still update this
                // control's visibility.
                m_value.QuantityChanged -= m_value_QuantityChanged;
            }

            m_value = value;

            if (m_value != null)
            {
                m_value.QuantityChanged += m_value_QuantityChanged;
            }

            UpdateBindings();
            UpdateControlVisibility();
            RaiseEvent(new RoutedEventArgs(ValueChangedEvent, this));
        } 
        #endregion

        #region Bindings
        private void UpdateBindings()
        {
            if (m_upDown != null)
            {
                // DataContext is cleared first and set again only after both bindings exist, so
                // the new bindings resolve against the new value.
                m_upDown.DataContext = null;
                BindingOperations.ClearBinding(m_upDown, DoubleUpDown.FormatStringProperty);
                BindingOperations.ClearBinding(m_upDown, DoubleUpDown.ValueProperty);

                // Turns DecimalPlaces into a numeric format string. For example, 3 becomes "F3",
                // which displays three decimals.
                Binding formatBinding = new Binding("DecimalPlaces")
                {
                    StringFormat = "F{0}",
                    Mode = BindingMode.OneWay,
                    ConverterCulture = CultureInfo.InvariantCulture
                };

                BindingOperations.SetBinding(m_upDown, DoubleUpDown.FormatStringProperty, formatBinding);

                // PropertyChanged pushes each edit to Contents immediately instead of waiting for
                // focus loss.
                Binding contentsBinding = new Binding("Contents")
                {
                    UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                };

                BindingOperations.SetBinding(m_upDown, DoubleUpDown.ValueProperty, contentsBinding);
                m_upDown.DataContext = m_value;
            }
        }

        /// <summary>
        /// The quantity decides whether the unit selector applies, so visibility is refreshed on
        /// each quantity change.
        /// </summary>
        private void m_value_QuantityChanged(object sender, EventArgs eventArgs)
        {
            UpdateControlVisibility();
        }
        #endregion

        #region UpdateControlVisibility
        private void UpdateControlVisibility()
        {
            VariableUnitValue value = Value;

            // With a null Value, both parts keep whatever visibility they already had.
            if (value != null)
            {
                if (m_unitComboBox != null)
                {
                    m_unitComboBox.Visibility = value.Quantity == Quantity.Dimensionless ?
                        Visibility.Collapsed : Visibility.Visible;
                }

                if (m_unitTextBlock != null)
                {
                    // For example, a Dimensionless value with UserUnit "%" collapses the selector
                    // and shows the text block. A Dimensionless value with no UserUnit shows
                    // neither.
                    m_unitTextBlock.Visibility =
                        !string.IsNullOrEmpty(UserUnit) && value.Quantity == Quantity.Dimensionless ?
                        Visibility.Visible : Visibility.Collapsed;
                }
            }
        }
        #endregion

        #region HandleTemplate
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // A part that is absent from the template leaves its field null, and the later null
            // checks skip it.
            m_upDown = GetTemplateChild("PART_ContentsDoubleUpDown") as DoubleUpDown;
            m_unitTextBlock = (TextBlock)GetTemplateChild("PART_UnitTextBlock");
            m_unitComboBox = (ComboBox)GetTemplateChild("PART_UnitComboBox");

            // Value may have been assigned before the template existed, when the binding work had
            // no parts to act on.
            UpdateBindings();
            UpdateControlVisibility();
        } 
        #endregion
    } 
}
