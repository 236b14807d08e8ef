/*
 * A templated control that edits a VariableUnitValue. It binds the template's DoubleTextBox to the
 * value's Contents and DecimalPlaces, and shows either a unit combo box or a fixed unit text
 * block. It follows the current value's QuantityChanged event, moving the subscription whenever
 * Value is replaced, so the visibility tracks quantity changes. Both OnValueChanged and
 * OnApplyTemplate rebind and refresh visibility, so the value may be assigned before or after the
 * template is applied.
 */
using DordaVio.Toolbox.Controls.Definitions;
using Syncfusion.Windows.Shared;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace DordaVio.Toolbox.Controls.Controls
{
    /// <summary>
    /// Represent a scalar value with a unit of measurement.
    /// </summary>
    [TemplatePart(Name = "PART_ContentsDoubleUpDown", Type = typeof(DoubleTextBox))]
    [TemplatePart(Name = "PART_UnitComboBox", Type = typeof(ComboBox))]
    [TemplatePart(Name = "PART_QuantityComboBox", Type = typeof(ComboBox))]
    [TemplatePart(Name = "PART_UnitTextBlock", Type = typeof(TextBlock))]
    public class ValueView : Control
    {
        #region Dependency properties

        /// <summary>
        /// No default is given, so Value starts as null.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(VariableUnitValue), typeof(ValueView), new FrameworkPropertyMetadata(OnValueChanged));
        public static readonly DependencyProperty UserUnitProperty = DependencyProperty.Register("UserUnit", typeof(string), typeof(ValueView), new FrameworkPropertyMetadata(null, OnUserUnitChanged));

        #endregion

        #region Routed Events

        public static readonly RoutedEvent ValueChangedEvent = EventManager.RegisterRoutedEvent("ValueChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ValueView));

        #endregion

        private TextBlock m_unitTextBlock;
        private ComboBox m_unitComboBox;
        private DoubleTextBox m_upDown;
        /// <summary>
        /// The value currently subscribed to, kept so its handler can be removed when Value is
        /// replaced.
        /// </summary>
        private VariableUnitValue m_value;

        static ValueView()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ValueView), new FrameworkPropertyMetadata(typeof(ValueView)));
        }

        #region Value dependency property

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ValueView)d).OnValueChanged(e.NewValue as VariableUnitValue);
        }

        public VariableUnitValue Value
        {
            get { return (VariableUnitValue)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public event RoutedEventHandler ValueChanged
        {
            add { AddHandler(ValueChangedEvent, value); }
            remove { RemoveHandler(ValueChangedEvent, value); }
        }

        protected virtual void OnValueChanged(VariableUnitValue value)
        {
            // Unsubscribing from the old value stops a replaced value from still driving this
            // control's visibility.
            if (m_value != null)
                m_value.QuantityChanged -= m_value_QuantityChanged;
            m_value = value;
            if (m_value != null)
                m_value.QuantityChanged += m_value_QuantityChanged;
            UpdateBindings();
            UpdateControlVisibility();
            RaiseEvent(new RoutedEventArgs(ValueChangedEvent, this));
        }

        private void UpdateBindings()
        {
            if (m_upDown != null)
            {
                // Clearing DataContext first stops the new bindings from resolving against the
                // previous value before m_value is assigned.
                m_upDown.DataContext = null;

                BindingOperations.ClearBinding(m_upDown, EditorBase.NumberFormatProperty);
                BindingOperations.ClearBinding(m_upDown, DoubleTextBox.ValueProperty);

                // One-way, since the displayed precision comes only from the value.
                BindingOperations.SetBinding(m_upDown, DoubleTextBox.NumberDecimalDigitsProperty, new Binding("DecimalPlaces") { Mode = BindingMode.OneWay });
                // PropertyChanged pushes each edit into Contents at once rather than on focus
                // loss.
                BindingOperations.SetBinding(m_upDown, DoubleTextBox.ValueProperty, new Binding("Contents") { UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });

                // With a null value the bindings have no source and the editor shows no number.
                m_upDown.DataContext = m_value;
            }
        }

        private void m_value_QuantityChanged(object sender, EventArgs eventArgs)
        {
            UpdateControlVisibility();
        }

        #endregion

        #region UserUnit dependency property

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
            // Visibility depends only on whether UserUnit is empty, so a switch such as "m" to
            // "kg" skips the refresh.
            if (string.IsNullOrEmpty(e.OldValue as string) != string.IsNullOrEmpty(e.NewValue as string))
                UpdateControlVisibility();
        }

        #endregion

        /// <summary>
        /// For SCALAR the combo box is hidden, and the text block shows only when UserUnit is
        /// non-empty; for any other quantity the combo box shows and the text block is hidden. A
        /// null Value leaves both as they are.
        /// </summary>
        private void UpdateControlVisibility()
        {
            var value = Value;
            if (value != null)
            {
                if (m_unitComboBox != null)
                    m_unitComboBox.Visibility = value.Quantity == Quantity.SCALAR ? Visibility.Collapsed : Visibility.Visible;
                if (m_unitTextBlock != null)
                    m_unitTextBlock.Visibility = !string.IsNullOrEmpty(UserUnit) && value.Quantity == Quantity.SCALAR ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // The editor is fetched with "as" while the other parts are cast, so a part of the
            // wrong type throws only for those two.
            m_upDown = GetTemplateChild("PART_ContentsDoubleUpDown") as DoubleTextBox;
            m_unitTextBlock = (TextBlock)GetTemplateChild("PART_UnitTextBlock");
            m_unitComboBox = (ComboBox)GetTemplateChild("PART_UnitComboBox");
            UpdateBindings();
            UpdateControlVisibility();
        }
    }
}
