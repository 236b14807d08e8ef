/*
 * Lets the user view and edit the shared properties of one or more selected metrics through editor
 * controls placed in a tree, grouped under Appearance and Data. When the selection is refreshed,
 * UpdateSelectedItemProperties reads each property from the data cache for every selected name.
 * Each editor shows the first metric's value, or "<multiple>" when the metrics disagree, and is
 * enabled according to read-only flags and related settings. Each editor's change handler writes
 * its value back to the cache for every selected metric, but only while m_updatingSelectedItem is
 * false, so values pushed into controls during a refresh are not stored. The cache can be assigned
 * once, and assigning it triggers the first refresh.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DordaVio;
using DordaVio.DataAnalysis;
using DordaVio.Toolbox.Forms;

namespace DordaVio.Toolbox.Displays
{
    /// <summary>
    /// Relies on the base class for SelectedItems, the metric names being edited, which this class
    /// indexes from 0 and passes to every cache getter and setter, and for PropertyControls, where
    /// each editor is registered.
    /// </summary>
    public class MetricPropertiesList : PropertiesList
    {
        /// <summary>
        /// Created from m_tree in the constructor after InitializeComponent has built the tree, and
        /// not used again in this class.
        /// </summary>
        private readonly SkinScrollWnd m_treeSkin;

        /// <summary>
        /// Source and destination of every property value; null until DataCache is set.
        /// UpdateSelectedItemProperties reads its members directly, so the cache must be assigned
        /// before that method runs.
        /// </summary>
        private MetricPropertiesDataFactoryDataCache m_dataCache;
        /// <summary>
        /// True while controls are being filled from the cache. Every change handler does nothing
        /// while it is set, so programmatic assignments to Text, SelectedItem or SelectedColor are
        /// not treated as user edits and copied to all selected metrics.
        /// </summary>
        private bool m_updatingSelectedItem;

        /// <summary>
        /// Last text placed in each numeric box by a refresh. When new text does not parse, the
        /// matching TextChanged handler restores it. These fields are written only during a
        /// refresh, so a later valid entry typed by the user is not recorded here.
        /// </summary>
        private string m_previousDecimalPlacesValue;
        private string m_previousDisplayMaximumValue;
        private string m_previousDisplayMinimumValue;
        private string m_previousValidValueMaximumValue;
        private string m_previousValidValueMinimumValue;

        /// <summary>
        /// Two alternative Unit rows for the Data group: m_unitNode hosts the combo box of unit
        /// descriptions, and m_userUnitNode hosts a free-text box. UpdateUnits keeps only one of
        /// them in the tree, at s_dataUnitIndex.
        /// </summary>
        private readonly PropertyConfigurationTreeNode m_userUnitNode;
        private readonly PropertyConfigurationTreeNode m_unitNode;

        /// <summary>
        /// Positions of the Appearance and Data groups in m_tree.Nodes, matching the order the
        /// constructor adds them. s_dataUnitIndex is the Unit row's place inside Data, after
        /// Decimal places (0) and Quantity (1).
        /// </summary>
        private const int s_appearanceIndex = 0;
        private const int s_dataIndex = 1;
        private const int s_dataUnitIndex = 2;

        /// <summary>
        /// Shown in a text box or combo box when the selected metrics disagree on that property. In
        /// a numeric box it fails TryParse, so it is never stored as a number.
        /// </summary>
        private const string s_multipleValueString = "<multiple>";
        /// <summary>
        /// The only two items in each yes/no combo box. Handlers turn the selected item back into a
        /// bool by comparing it with s_boolTrueText, so "no" reads as false.
        /// </summary>
        private const string s_boolTrueText = "yes";
        private const string s_boolFalseText = "no";

        private IContainer components;
        /// <summary>
        /// Editor controls created in InitializeComponent; each is registered in PropertyControls
        /// and placed in one tree row.
        /// </summary>
        private Label m_displayNameLabel;
        private TextBox m_quantityTextBox;
        private ExplorerBarComboBox m_unitComboBox;
        private TextBox m_userUnitTextBox;
        private TextBox m_decimalPlacesTextBox;
        private PropertyConfigurationTree m_tree;
        private ColorPicker m_colorPicker;
        private ColorPicker m_maxValueColorPicker;
        private ColorPicker m_minValueColorPicker;
        private ExplorerBarComboBox m_useDefaultColorComboBox;
        private ExplorerBarComboBox m_autoscaleComboBox;
        private ExplorerBarComboBox m_useValidRangesComboBox;
        private TextBox m_displayMaximumTextBox;
        private TextBox m_displayMinimumTextBox;
        private TextBox m_validValueMaximumTextBox;
        private TextBox m_validValueMinimumTextBox;

        /// <summary>
        /// Builds the controls, registers them, fills the yes/no combos and subscribes the change
        /// handlers before laying out the tree rows. No cache exists yet, so no property values are
        /// loaded until DataCache is set.
        /// </summary>
        public MetricPropertiesList()
        {
            InitializeComponent();

            m_treeSkin = new SkinScrollWnd(m_tree);

            PropertyControls.Add(m_displayNameLabel);
            PropertyControls.Add(m_quantityTextBox);
            PropertyControls.Add(m_unitComboBox);
            PropertyControls.Add(m_userUnitTextBox);
            PropertyControls.Add(m_decimalPlacesTextBox);
            PropertyControls.Add(m_colorPicker);
            PropertyControls.Add(m_maxValueColorPicker);
            PropertyControls.Add(m_minValueColorPicker);
            PropertyControls.Add(m_useDefaultColorComboBox);
            PropertyControls.Add(m_autoscaleComboBox);
            PropertyControls.Add(m_useValidRangesComboBox);
            PropertyControls.Add(m_displayMaximumTextBox);
            PropertyControls.Add(m_displayMinimumTextBox);
            PropertyControls.Add(m_validValueMaximumTextBox);
            PropertyControls.Add(m_validValueMinimumTextBox);

            m_colorPicker.DefaultColor = s_defaultColor;
            m_maxValueColorPicker.DefaultColor = s_defaultColor;
            m_minValueColorPicker.DefaultColor = Color.Red;

            m_useDefaultColorComboBox.Items.Add(s_boolTrueText);
            m_useDefaultColorComboBox.Items.Add(s_boolFalseText);
            m_autoscaleComboBox.Items.Add(s_boolTrueText);
            m_autoscaleComboBox.Items.Add(s_boolFalseText);
            m_useValidRangesComboBox.Items.Add(s_boolTrueText);
            m_useValidRangesComboBox.Items.Add(s_boolFalseText);

            // Once subscribed, every later assignment to these controls raises a handler,
            // including the assignments made in UpdateSelectedItemProperties;
            // m_updatingSelectedItem stops those from writing back.
            m_displayNameLabel.TextChanged += m_displayName_TextChanged;
            m_unitComboBox.SelectedItemChanged += m_unit_SelectedValueChanged;
            m_userUnitTextBox.TextChanged += m_userUnit_TextChanged;
            m_decimalPlacesTextBox.TextChanged += m_decimalPlaces_TextChanged;
            m_colorPicker.SelectedColorChanged += m_colorPicker_SelectedColorChanged;
            m_useDefaultColorComboBox.SelectedItemChanged += m_useDefaultColorComboBox_SelectedValueChanged;
            m_autoscaleComboBox.SelectedItemChanged += m_autoscaleComboBox_SelectedValueChanged;
            m_useValidRangesComboBox.SelectedItemChanged += m_useValidRangesComboBox_SelectedValueChanged;
            m_displayMaximumTextBox.TextChanged += m_displayMaximumTextBox_TextChanged;
            m_displayMinimumTextBox.TextChanged += m_displayMinimumTextBox_TextChanged;
            m_validValueMaximumTextBox.TextChanged += m_validValueMaximumTextBox_TextChanged;
            m_validValueMinimumTextBox.TextChanged += m_validValueMinimumTextBox_TextChanged;
            m_maxValueColorPicker.SelectedColorChanged += m_maxValueColorPicker_SelectedColorChanged;
            m_minValueColorPicker.SelectedColorChanged += m_minValueColorPicker_SelectedColorChanged;

            // Appearance must be added first and Data second so that s_appearanceIndex and
            // s_dataIndex point at them.
            m_tree.Nodes.Add("Appearance");

            TreeNode appearanceNode = m_tree.Nodes[s_appearanceIndex];

            appearanceNode.Nodes.Add(new PropertyConfigurationTreeNode(MetricPropertyFactory.GetStandardPropertyDisplayName(StandardMetricProperty.DisplayName), m_displayNameLabel));
            appearanceNode.Nodes.Add(new PropertyConfigurationTreeNode(MetricPropertyFactory.GetStandardPropertyDisplayName(StandardMetricProperty.Color), m_colorPicker));
            appearanceNode.Nodes.Add(new PropertyConfigurationTreeNode(MetricPropertyFactory.GetStandardPropertyDisplayName(StandardMetricProperty.UseDefaultColor), m_useDefaultColorComboBox));
            appearanceNode.Nodes.Add(new PropertyConfigurationTreeNode("Max value color", m_maxValueColorPicker));
            appearanceNode.Nodes.Add(new PropertyConfigurationTreeNode("Min value color", m_minValueColorPicker));
            appearanceNode.Nodes.Add(new PropertyConfigurationTreeNode(MetricPropertyFactory.GetStandardPropertyDisplayName(StandardMetricProperty.Autoscale), m_autoscaleComboBox));
            appearanceNode.Nodes.Add(new PropertyConfigurationTreeNode(MetricPropertyFactory.GetStandardPropertyDisplayName(StandardMetricProperty.DisplayMaximum), m_displayMaximumTextBox));
            appearanceNode.Nodes.Add(new PropertyConfigurationTreeNode(MetricPropertyFactory.GetStandardPropertyDisplayName(StandardMetricProperty.DisplayMinimum), m_displayMinimumTextBox));

            m_tree.Nodes[s_appearanceIndex].Expand();

            m_tree.Nodes.Add("Data");

            TreeNode dataNode = m_tree.Nodes[s_dataIndex];

            dataNode.Nodes.Add(new PropertyConfigurationTreeNode(MetricPropertyFactory.GetStandardPropertyDisplayName(StandardMetricProperty.DecimalPlaces), m_decimalPlacesTextBox));
            dataNode.Nodes.Add(new PropertyConfigurationTreeNode(MetricPropertyFactory.GetStandardPropertyDisplayName(StandardMetricProperty.Quantity), m_quantityTextBox));

            // Both Unit rows are created here with the same label, but only m_unitNode is attached
            // now, at index 2. UpdateUnits swaps in m_userUnitNode when the quantity is Unitless.
            m_userUnitNode = new PropertyConfigurationTreeNode(MetricPropertyFactory.GetStandardPropertyDisplayName(StandardMetricProperty.Unit), m_userUnitTextBox);
            m_unitNode = new PropertyConfigurationTreeNode(MetricPropertyFactory.GetStandardPropertyDisplayName(StandardMetricProperty.Unit), m_unitComboBox);

            dataNode.Nodes.Add(m_unitNode);

            dataNode.Nodes.Add(new PropertyConfigurationTreeNode(MetricPropertyFactory.GetStandardPropertyDisplayName(StandardMetricProperty.UseValidRanges), m_useValidRangesComboBox));
            dataNode.Nodes.Add(new PropertyConfigurationTreeNode("Max valid value", m_validValueMaximumTextBox));
            dataNode.Nodes.Add(new PropertyConfigurationTreeNode("Min valid value", m_validValueMinimumTextBox));

            dataNode.Expand();

            // This ensures the colours are setup properly.
            UpdateBackColor();
            UpdateForeColor();
            UpdateHighlightColor();
            UpdateHighlightTextColor();
            UpdateBorderColor();
            UpdateMenuColor();
        }

        /// <summary>
        /// Excluded from designer serialization. The setter accepts one assignment: after a
        /// non-null cache is set, any further set throws, even one passing the same object or null.
        /// Setting null while no cache is held is accepted and does nothing more.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        internal MetricPropertiesDataFactoryDataCache DataCache
        {
            get
            {
                return m_dataCache;
            }
            set
            {
                if (m_dataCache != null)
                {
                    throw new InvalidOperationException("Data cache is already set");
                }

                m_dataCache = value;

                if (m_dataCache != null)
                {
                    // Fills the editors straight away so they show the current selection from the
                    // new cache.
                    UpdateSelectedItemProperties();
                }
            }
        }

        /// <summary>
        /// Refreshes every editor from the cache for the current selection. It runs only when the
        /// cache has an Adm, its property factory is initialised and at least one item is selected;
        /// otherwise the controls keep what they last showed. Each property is read for
        /// SelectedItems[0], then items 1 to n-1 are compared with it.
        /// </summary>
        internal override void UpdateSelectedItemProperties()
        {
            if (m_dataCache.Adm != null && m_dataCache.IsPropertyFactoryInitialised && SelectedItems.Any())
            {
                // Stays set for the whole refresh, because the Text, SelectedItem and
                // SelectedColor assignments below raise change events that would otherwise be
                // written to every selected metric. It is cleared at the end of this block.
                m_updatingSelectedItem = true;

                string singleName = SelectedItems[0];
                string displayName = m_dataCache.GetDisplayName(singleName);
                bool displayNameChanged = false;
                Quantity quantity = m_dataCache.GetQuantity(singleName);
                bool quantityChanged = false;
                Unit unit = m_dataCache.GetUnit(singleName);
                bool unitChanged = false;
                int decimalPlaces = m_dataCache.GetDecimalPlaces(singleName);
                bool decimalPlacesChanged = false;
                string userUnit = m_dataCache.GetUserUnit(singleName);
                bool userUnitChanged = false;
                Color color = m_dataCache.GetColor(singleName);
                bool colorChanged = false;
                bool useDefaultColor = m_dataCache.GetUseDefaultColor(singleName);
                bool useDefaultColorChanged = false;
                double displayMaximum = m_dataCache.GetDisplayMaximum(singleName);
                bool displayMaximumChanged = false;
                double displayMinimum = m_dataCache.GetDisplayMinimum(singleName);
                bool displayMinimumChanged = false;
                bool autoscale = m_dataCache.GetAutoscale(singleName);
                bool autoscaleChanged = false;
                bool useValidRanges = m_dataCache.GetUseValidRanges(singleName);
                bool useValidRangesChanged = false;
                double validValueMaximum = m_dataCache.GetValidValueMaximum(singleName);
                bool validValueMaximumChanged = false;
                double validValueMinimum = m_dataCache.GetValidValueMinimum(singleName);
                bool validValueMinimumChanged = false;
                Color valueColorMaximum = m_dataCache.GetValueColorMaximum(singleName);
                bool valueColorMaximumChanged = false;
                Color valueColorMinimum = m_dataCache.GetValueColorMinimum(singleName);
                bool valueColorMinimumChanged = false;

                int numberOfMetrics = SelectedItems.Count();

                // Once a property is found to differ, its getter is no longer called for later
                // items. Example: three metrics with decimal places 2, 2, 3: at i=1 they match; at
                // i=2 decimalPlacesChanged becomes true. With one selected metric the loop does
                // not run and every flag stays false.
                for (int i = 1; i < numberOfMetrics; ++i)
                {
                    if (!displayNameChanged)
                    {
                        displayNameChanged = !displayName.Equals(m_dataCache.GetDisplayName(SelectedItems[i]));
                    }
                    if (!quantityChanged)
                    {
                        quantityChanged = !quantity.Equals(m_dataCache.GetQuantity(SelectedItems[i]));
                    }
                    if (!unitChanged)
                    {
                        unitChanged = !unit.Equals(m_dataCache.GetUnit(SelectedItems[i]));
                    }
                    if (!userUnitChanged)
                    {
                        userUnitChanged = !userUnit.Equals(m_dataCache.GetUserUnit(SelectedItems[i]));
                    }
                    if (!decimalPlacesChanged)
                    {
                        decimalPlacesChanged = decimalPlaces != m_dataCache.GetDecimalPlaces(SelectedItems[i]);
                    }
                    if (!colorChanged)
                    {
                        colorChanged = !color.Equals(m_dataCache.GetColor(SelectedItems[i]));
                    }
                    if (!useDefaultColorChanged)
                    {
                        useDefaultColorChanged = useDefaultColor != m_dataCache.GetUseDefaultColor(SelectedItems[i]);
                    }
                    if (!displayMaximumChanged)
                    {
                        displayMaximumChanged = displayMaximum != m_dataCache.GetDisplayMaximum(SelectedItems[i]);
                    }
                    if (!displayMinimumChanged)
                    {
                        displayMinimumChanged = displayMinimum != m_dataCache.GetDisplayMinimum(SelectedItems[i]);
                    }
                    if (!autoscaleChanged)
                    {
                        autoscaleChanged = autoscale != m_dataCache.GetAutoscale(SelectedItems[i]);
                    }
                    if (!useValidRangesChanged)
                    {
                        useValidRangesChanged = useValidRanges != m_dataCache.GetUseValidRanges(SelectedItems[i]);
                    }
                    if (!validValueMaximumChanged)
                    {
                        validValueMaximumChanged = validValueMaximum != m_dataCache.GetValidValueMaximum(SelectedItems[i]);
                    }
                    if (!validValueMinimumChanged)
                    {
                        validValueMinimumChanged = validValueMinimum != m_dataCache.GetValidValueMinimum(SelectedItems[i]);
                    }
                    if (!valueColorMaximumChanged)
                    {
                        valueColorMaximumChanged = valueColorMaximum != m_dataCache.GetValueColorMaximum(SelectedItems[i]);
                    }
                    if (!valueColorMinimumChanged)
                    {
                        valueColorMinimumChanged = valueColorMinimum != m_dataCache.GetValueColorMinimum(SelectedItems[i]);
                    }
                }

                // Values shown come from the first metric. The cache is queried again for most
                // properties, but the three colours use the values read before the loop.
                string firstMetric = SelectedItems.First();

                m_displayNameLabel.Text = displayNameChanged ? s_multipleValueString : m_dataCache.GetDisplayName(firstMetric);
                // The display name and quantity rows are always disabled, so they only display
                // information here.
                m_displayNameLabel.Enabled = false;

                Quantity firstMetricQuantity = m_dataCache.GetQuantity(firstMetric);

                m_quantityTextBox.Text = quantityChanged ? s_multipleValueString : m_dataCache.GetQuantityDescription(firstMetricQuantity);
                m_quantityTextBox.Enabled = false;

                // Passes both flags because when quantities differ there is no shared list of
                // units to offer.
                UpdateUnits(firstMetricQuantity, unitChanged, quantityChanged);

                m_userUnitTextBox.Text = userUnitChanged ? s_multipleValueString : m_dataCache.GetUserUnit(firstMetric);
                m_userUnitTextBox.Enabled = !(m_dataCache.IsUserUnitReadOnly(firstMetric));

                m_decimalPlacesTextBox.Text = decimalPlacesChanged ? s_multipleValueString : m_dataCache.GetDecimalPlaces(firstMetric).ToString();
                // Captured after the text is set, so an entry that fails to parse reverts to
                // exactly what this refresh showed, including "<multiple>".
                m_previousDecimalPlacesValue = m_decimalPlacesTextBox.Text;
                m_decimalPlacesTextBox.Enabled = !(m_dataCache.IsDecimalPlacesReadOnly(firstMetric));

                bool firstMetricUsePreQuantityColor = m_dataCache.GetUseDefaultColor(firstMetric);

                // When the flag differs, the combo only shows "<multiple>" as its text and
                // SelectedItem is not touched. In the other branch, ResetText clears any such text
                // before "yes" or "no" is selected.
                if (useDefaultColorChanged)
                {
                    m_useDefaultColorComboBox.Text = s_multipleValueString;
                }
                else
                {
                    m_useDefaultColorComboBox.ResetText();
                    m_useDefaultColorComboBox.SelectedItem = firstMetricUsePreQuantityColor ? s_boolTrueText : s_boolFalseText;
                    m_colorPicker.Enabled = !firstMetricUsePreQuantityColor;
                }

                m_useDefaultColorComboBox.Enabled = !(m_dataCache.IsUseDefaultColorReadOnly(firstMetric));

                // IsDifferentSelectedValues marks the picker as holding mixed colours. The colour
                // itself is set only when all selected metrics agree.
                if (colorChanged)
                {
                    m_colorPicker.IsDifferentSelectedValues = true;
                }
                else
                {
                    m_colorPicker.IsDifferentSelectedValues = false;
                    m_colorPicker.SelectedColor = color;
                }

                m_colorPicker.Enabled = !(m_dataCache.IsColorReadOnly(firstMetric));

                bool firstMetricAutoscale = m_dataCache.GetAutoscale(firstMetric);

                if (autoscaleChanged)
                {
                    m_autoscaleComboBox.Text = s_multipleValueString;
                }
                else
                {
                    m_autoscaleComboBox.ResetText();
                    m_autoscaleComboBox.SelectedItem = firstMetricAutoscale ? s_boolTrueText : s_boolFalseText;
                }

                m_autoscaleComboBox.Enabled = !(m_dataCache.IsAutoscaleReadOnly(firstMetric));

                m_displayMaximumTextBox.Text = displayMaximumChanged ? s_multipleValueString : m_dataCache.GetDisplayMaximum(firstMetric).ToString();
                m_previousDisplayMaximumValue = m_displayMaximumTextBox.Text;
                // The display range boxes are editable only when the first metric does not
                // autoscale and the value is not read-only for it.
                m_displayMaximumTextBox.Enabled = !firstMetricAutoscale && !(m_dataCache.IsDisplayMaximumReadOnly(firstMetric));

                m_displayMinimumTextBox.Text = displayMinimumChanged ? s_multipleValueString : m_dataCache.GetDisplayMinimum(firstMetric).ToString();
                m_previousDisplayMinimumValue = m_displayMinimumTextBox.Text;
                m_displayMinimumTextBox.Enabled = !firstMetricAutoscale && !(m_dataCache.IsDisplayMinimumReadOnly(firstMetric));

                bool firstMetricUseValidRanges = m_dataCache.GetUseValidRanges(firstMetric);

                if (useValidRangesChanged)
                {
                    m_useValidRangesComboBox.Text = s_multipleValueString;
                }
                else
                {
                    m_useValidRangesComboBox.ResetText();
                    m_useValidRangesComboBox.SelectedItem = firstMetricUseValidRanges ? s_boolTrueText : s_boolFalseText;
                }

                m_useValidRangesComboBox.Enabled = !(m_dataCache.IsUseValidRangesReadOnly(firstMetric));

                m_validValueMaximumTextBox.Text = validValueMaximumChanged ? s_multipleValueString : m_dataCache.GetValidValueMaximum(firstMetric).ToString();
                m_previousValidValueMaximumValue = m_validValueMaximumTextBox.Text;
                // The valid-value boxes are editable only when the first metric uses valid ranges
                // and the value is not read-only for it.
                m_validValueMaximumTextBox.Enabled = firstMetricUseValidRanges && !(m_dataCache.IsValidValueMaximumReadOnly(firstMetric));

                m_validValueMinimumTextBox.Text = validValueMinimumChanged ? s_multipleValueString : m_dataCache.GetValidValueMinimum(firstMetric).ToString();
                m_previousValidValueMinimumValue = m_validValueMinimumTextBox.Text;
                m_validValueMinimumTextBox.Enabled = firstMetricUseValidRanges && !(m_dataCache.IsValidValueMinimumReadOnly(firstMetric));

                if (valueColorMaximumChanged)
                {
                    m_maxValueColorPicker.IsDifferentSelectedValues = true;
                }
                else
                {
                    m_maxValueColorPicker.IsDifferentSelectedValues = false;
                    m_maxValueColorPicker.SelectedColor = valueColorMaximum;
                }

                m_maxValueColorPicker.Enabled = !(m_dataCache.IsValueColorMaximumReadOnly(firstMetric));

                if (valueColorMinimumChanged)
                {
                    m_minValueColorPicker.IsDifferentSelectedValues = true;
                }
                else
                {
                    m_minValueColorPicker.IsDifferentSelectedValues = false;
                    m_minValueColorPicker.SelectedColor = valueColorMinimum;
                }

                m_minValueColorPicker.Enabled = !(m_dataCache.IsValueColorMinimumReadOnly(firstMetric));

                // Forces the tree to repaint so its rows reflect the new texts and enabled states.
                m_tree.Refresh();

                m_updatingSelectedItem = false;
            }
        }

        /// <summary>
        /// Fills and places the Unit editor for the first metric's quantity. When all quantities
        /// match, the combo is enabled and refilled with that quantity's unit descriptions. It
        /// selects the first metric's unit unless the units differ, then the matching Unit row is
        /// put in the tree. When quantities differ, the combo shows "&lt;multiple&gt;" and is
        /// disabled, its old items stay, and the tree rows are left as they were.
        /// </summary>
        private void UpdateUnits(Quantity quantity, bool areUnitsDifferent, bool areQuantitiesDifferent)
        {
            if (!areQuantitiesDifferent)
            {
                m_unitComboBox.Enabled = true;

                // Cleared and refilled on each call so the list matches the current quantity.
                // Called from the refresh, this runs while m_updatingSelectedItem is set, so
                // selection changes caused by clearing are not written back.
                m_unitComboBox.Items.Clear();

                foreach (var description in m_dataCache.GetUnitDescriptions(quantity))
                {
                    m_unitComboBox.Items.Add(description);
                }

                var firstItemUnit = m_dataCache.GetUnit(SelectedItems.First());

                if (areUnitsDifferent)
                {
                    m_unitComboBox.Text = s_multipleValueString;
                }
                else
                {
                    m_unitComboBox.ResetText();
                    m_unitComboBox.SelectedItem = m_dataCache.GetUnitDescription(quantity, firstItemUnit);
                }

                var nodeCollection = m_tree.Nodes[s_dataIndex].Nodes;

                // The Contains checks make repeated calls harmless. Example: Data holds Decimal
                // places, Quantity, the Unit combo, then the range rows. For a Unitless quantity
                // the combo row is removed and the text row is inserted at index 2, so the other
                // rows keep their order.
                if (quantity == Quantity.Unitless)
                {
                    if (nodeCollection.Contains(m_unitNode))
                    {
                        nodeCollection.Remove(m_unitNode);
                    }

                    if (!nodeCollection.Contains(m_userUnitNode))
                    {
                        nodeCollection.Insert(s_dataUnitIndex, m_userUnitNode);
                    }
                }
                else
                {
                    if (nodeCollection.Contains(m_userUnitNode))
                    {
                        nodeCollection.Remove(m_userUnitNode);
                    }

                    if (!nodeCollection.Contains(m_unitNode))
                    {
                        nodeCollection.Insert(s_dataUnitIndex, m_unitNode);
                    }
                }
            }
            else
            {
                m_unitComboBox.Text = s_multipleValueString;
                m_unitComboBox.Enabled = false;
            }
        }

        /// <summary>
        /// Like each handler below, this ignores changes made during a refresh and otherwise copies
        /// one value to every selected metric.
        /// </summary>
        private void m_displayName_TextChanged(object sender, EventArgs e)
        {
            if (!m_updatingSelectedItem)
            {
                foreach (string metric in SelectedItems)
                {
                    m_dataCache.SetDisplayName(metric, m_displayNameLabel.Text);
                }
            }
        }

        private void m_unit_SelectedValueChanged(object sender, EventArgs e)
        {
            if (!m_updatingSelectedItem)
            {
                // SelectedItem is one of the description strings listed by GetUnitDescriptions;
                // the cache receives that description, not a Unit value.
                string unitDescription = (string)m_unitComboBox.SelectedItem;

                foreach (string metric in SelectedItems)
                {
                    m_dataCache.SetUnit(metric, unitDescription);
                }
            }
        }

        private void m_userUnit_TextChanged(object sender, EventArgs e)
        {
            if (!m_updatingSelectedItem)
            {
                foreach (string metric in SelectedItems)
                {
                    // TextChanged fires on each edit, so every keystroke is stored for all
                    // selected metrics.
                    m_dataCache.SetUserUnit(metric, m_userUnitTextBox.Text);
                }
            }
        }

        private void m_decimalPlaces_TextChanged(object sender, EventArgs e)
        {
            if (!m_updatingSelectedItem)
            {
                int value;

                // Example: with "3" shown, typing "3a" fails to parse and the text is set back to
                // "3". That assignment raises TextChanged again, which parses 3 and writes it to
                // each metric. Any text that parses as an int is passed on, including a negative
                // number.
                if (!int.TryParse(m_decimalPlacesTextBox.Text, out value))
                {
                    m_decimalPlacesTextBox.Text = m_previousDecimalPlacesValue;
                    return;
                }

                foreach (string metric in SelectedItems)
                {
                    m_dataCache.SetDecimalPlaces(metric, value);
                }
            }
        }

        /// <summary>
        /// Only metrics whose use-default-colour flag is off in the cache receive the picked
        /// colour. In a mixed selection, metrics using the default colour keep their stored colour.
        /// </summary>
        private void m_colorPicker_SelectedColorChanged(object sender, EventArgs e)
        {
            if (!m_updatingSelectedItem)
            {
                foreach (string metric in SelectedItems)
                {
                    if (!m_dataCache.GetUseDefaultColor(metric))
                    {
                        m_dataCache.SetColor(metric, m_colorPicker.SelectedColor);
                    }
                }
            }
        }

        private void m_useDefaultColorComboBox_SelectedValueChanged(object sender, EventArgs e)
        {
            if (!m_updatingSelectedItem)
            {
                // After a user choice, SelectedItem is one of the two yes/no strings. Choosing
                // "yes" disables the colour picker and choosing "no" enables it.
                bool usePreQuantityColor = m_useDefaultColorComboBox.SelectedItem.Equals(s_boolTrueText);

                m_colorPicker.Enabled = !usePreQuantityColor;
                // The picker is reset to the default colour whichever way the flag is switched,
                // without writing that colour to any channel.
                m_updatingSelectedItem = true;
                m_colorPicker.SelectedColor = s_defaultColor;
                m_updatingSelectedItem = false;

                foreach (string metric in SelectedItems)
                {
                    m_dataCache.SetUseDefaultColor(metric, usePreQuantityColor);
                }
            }
        }

        /// <summary>
        /// Enables the display range boxes only when autoscale is chosen off, then stores the flag
        /// for each selected metric.
        /// </summary>
        private void m_autoscaleComboBox_SelectedValueChanged(object sender, EventArgs e)
        {
            if (!m_updatingSelectedItem)
            {
                bool autoscale = m_autoscaleComboBox.SelectedItem.Equals(s_boolTrueText);

                m_displayMaximumTextBox.Enabled = !autoscale;
                m_displayMinimumTextBox.Enabled = !autoscale;

                foreach (string metric in SelectedItems)
                {
                    m_dataCache.SetAutoscale(metric, autoscale);
                }
            }
        }

        private void m_displayMaximumTextBox_TextChanged(object sender, EventArgs e)
        {
            if (!m_updatingSelectedItem)
            {
                double value;

                // double.TryParse uses the current culture, so the decimal separator the user
                // types must match it. If parsing fails, the previous text is restored and nothing
                // is stored.
                if (!double.TryParse(m_displayMaximumTextBox.Text, out value))
                {
                    m_displayMaximumTextBox.Text = m_previousDisplayMaximumValue;
                    return;
                }

                // Metrics that autoscale, according to the cache, are skipped, so in a mixed
                // selection only the others take the new maximum.
                foreach (string metric in SelectedItems)
                {
                    if (!m_dataCache.GetAutoscale(metric))
                    {
                        m_dataCache.SetDisplayMaximum(metric, value);
                    }
                }
            }
        }

        private void m_displayMinimumTextBox_TextChanged(object sender, EventArgs e)
        {
            if (!m_updatingSelectedItem)
            {
                double value;

                if (!double.TryParse(m_displayMinimumTextBox.Text, out value))
                {
                    m_displayMinimumTextBox.Text = m_previousDisplayMinimumValue;
                    return;
                }

                // As with the maximum, autoscaling metrics keep their stored minimum.
                foreach (string metric in SelectedItems)
                {
                    if (!m_dataCache.GetAutoscale(metric))
                    {
                        m_dataCache.SetDisplayMinimum(metric, value);
                    }
                }
            }
        }

        private void m_useValidRangesComboBox_SelectedValueChanged(object sender, EventArgs e)
        {
            if (!m_updatingSelectedItem)
            {
                // The valid-value boxes follow this choice: enabled for "yes" and disabled for
                // "no". The flag is then written to every selected metric.
                bool useValidRanges = m_useValidRangesComboBox.SelectedItem.Equals(s_boolTrueText);

                m_validValueMaximumTextBox.Enabled = useValidRanges;
                m_validValueMinimumTextBox.Enabled = useValidRanges;

                foreach (string metric in SelectedItems)
                {
                    m_dataCache.SetUseValidRanges(metric, useValidRanges);
                }
            }
        }

        private void m_validValueMaximumTextBox_TextChanged(object sender, EventArgs e)
        {
            if (!m_updatingSelectedItem)
            {
                double value;

                if (!double.TryParse(m_validValueMaximumTextBox.Text, out value))
                {
                    m_validValueMaximumTextBox.Text = m_previousValidValueMaximumValue;
                    return;
                }

                // Unlike the display range, this value is written to every selected metric,
                // whether or not that metric uses valid ranges.
                foreach (string metric in SelectedItems)
                {
                    m_dataCache.SetValidValueMaximum(metric, value);
                }
            }
        }

        private void m_validValueMinimumTextBox_TextChanged(object sender, EventArgs e)
        {
            if (!m_updatingSelectedItem)
            {
                double value;

                if (!double.TryParse(m_validValueMinimumTextBox.Text, out value))
                {
                    m_validValueMinimumTextBox.Text = m_previousValidValueMinimumValue;
                    return;
                }

                // Written to every selected metric, whether or not that metric uses valid ranges.
                foreach (string metric in SelectedItems)
                {
                    m_dataCache.SetValidValueMinimum(metric, value);
                }
            }
        }

        private void m_maxValueColorPicker_SelectedColorChanged(object sender, EventArgs e)
        {
            if (!m_updatingSelectedItem)
            {
                foreach (string metric in SelectedItems)
                {
                    // Every selected metric receives the picker's colour, with no per-metric
                    // condition.
                    m_dataCache.SetValueColorMaximum(metric, m_maxValueColorPicker.SelectedColor);
                }
            }
        }

        private void m_minValueColorPicker_SelectedColorChanged(object sender, EventArgs e)
        {
            if (!m_updatingSelectedItem)
            {
                foreach (string metric in SelectedItems)
                {
                    // Every selected metric receives the picker's colour, with no per-metric
                    // condition.
                    m_dataCache.SetValueColorMinimum(metric, m_minValueColorPicker.SelectedColor);
                }
            }
        }

        /// <summary>
        /// Disposes the designer container, then lets the base class dispose the rest.
        /// InitializeComponent adds nothing to the container.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates all controls and sets their names and sizes. Only m_tree is added to this
        /// control's Controls, docked to fill it; the editors are attached to tree rows in the
        /// constructor instead.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.m_tree = new PropertyConfigurationTree();
            this.m_displayNameLabel = new System.Windows.Forms.Label();
            this.m_quantityTextBox = new System.Windows.Forms.TextBox();
            this.m_unitComboBox = new ExplorerBarComboBox();
            this.m_userUnitTextBox = new System.Windows.Forms.TextBox();
            this.m_decimalPlacesTextBox = new System.Windows.Forms.TextBox();
            this.m_colorPicker = new ColorPicker();
            this.m_maxValueColorPicker = new ColorPicker();
            this.m_minValueColorPicker = new ColorPicker();
            this.m_useDefaultColorComboBox = new ExplorerBarComboBox();
            this.m_autoscaleComboBox = new ExplorerBarComboBox();
            this.m_useValidRangesComboBox = new ExplorerBarComboBox();
            this.m_displayMaximumTextBox = new System.Windows.Forms.TextBox();
            this.m_displayMinimumTextBox = new System.Windows.Forms.TextBox();
            this.m_validValueMaximumTextBox = new System.Windows.Forms.TextBox();
            this.m_validValueMinimumTextBox = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // m_tree
            // 
            this.m_tree.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.m_tree.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_tree.Location = new System.Drawing.Point(0, 23);
            this.m_tree.Name = "m_tree";
            this.m_tree.Size = new System.Drawing.Size(255, 209);
            this.m_tree.TabIndex = 0;
            this.m_tree.Margin = new Padding(0, 0, 3, 0);
            // 
            // m_displayNameLabel
            // 
            this.m_displayNameLabel.Name = "m_displayName";
            this.m_displayNameLabel.AutoSize = false;
            this.m_displayNameLabel.Height = 18;
            this.m_quantityTextBox.Name = "m_quantity";
            this.m_quantityTextBox.AutoSize = false;
            this.m_quantityTextBox.Height = 18;
            this.m_unitComboBox.Name = "m_unit";
            // 
            // m_userUnitTextBox
            // 
            this.m_userUnitTextBox.Name = "m_userUnit";
            this.m_userUnitTextBox.AutoSize = false;
            this.m_userUnitTextBox.Height = 18;
            this.m_userUnitTextBox.BorderStyle = BorderStyle.FixedSingle;
            this.m_userUnitTextBox.SelectAll();
            //
            // m_decimalPlacesTextBox
            //
            this.m_decimalPlacesTextBox.Name = "m_decimalPlaces";
            this.m_decimalPlacesTextBox.AutoSize = false;
            this.m_decimalPlacesTextBox.Height = 18;
            this.m_decimalPlacesTextBox.BorderStyle = BorderStyle.FixedSingle;
            this.m_decimalPlacesTextBox.SelectAll();
            this.m_colorPicker.Name = "m_colorPicker";
            // 
            // m_maxValueColorPicker
            // 
            this.m_maxValueColorPicker.Name = "m_maxValueColorPicker";
            // 
            // m_minValueColorPicker
            // 
            this.m_minValueColorPicker.Name = "m_minValueColorPicker";
            this.m_useDefaultColorComboBox.Name = "m_usePreQuantityColorComboBox";
            this.m_autoscaleComboBox.Name = "m_autoscaleComboBox";
            this.m_useValidRangesComboBox.Name = "m_useValidRangesComboBox";
            //
            // m_displayMaximumTextBox
            //
            this.m_displayMaximumTextBox.Name = "m_displayMaximumTextBox";
            this.m_displayMaximumTextBox.AutoSize = false;
            this.m_displayMaximumTextBox.Height = 18;
            this.m_displayMaximumTextBox.BorderStyle = BorderStyle.FixedSingle;
            this.m_displayMaximumTextBox.SelectAll();
            //
            // m_displayMinimumTextBox
            //
            this.m_displayMinimumTextBox.Name = "m_displayMinimumTextBox";
            this.m_displayMinimumTextBox.AutoSize = false;
            this.m_displayMinimumTextBox.Height = 18;
            this.m_displayMinimumTextBox.BorderStyle = BorderStyle.FixedSingle;
            this.m_displayMinimumTextBox.SelectAll();
            //
            // m_validValueMaximumTextBox
            //
            this.m_validValueMaximumTextBox.Name = "m_validValueMaximumTextBox";
            this.m_validValueMaximumTextBox.AutoSize = false;
            this.m_validValueMaximumTextBox.Height = 18;
            this.m_validValueMaximumTextBox.BorderStyle = BorderStyle.FixedSingle;
            this.m_validValueMaximumTextBox.SelectAll();
            // 
            // m_validValueMinimumTextBox
            // 
            this.m_validValueMinimumTextBox.Name = "m_validValueMinimumTextBox";
            this.m_validValueMinimumTextBox.AutoSize = false;
            this.m_validValueMinimumTextBox.Height = 18;
            this.m_validValueMinimumTextBox.BorderStyle = BorderStyle.FixedSingle;
            this.m_validValueMinimumTextBox.SelectAll();
            //
            // MetricPropertiesList
            //
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Size = new System.Drawing.Size(255, 536);
            this.Controls.Add(this.m_tree);
            this.Name = "MetricPropertiesList";
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Default colour of the main and max-value pickers, and the colour the main picker is
        /// reset to when the use-default choice changes. As a static readonly field it is
        /// initialised before any constructor reads it.
        /// </summary>
        private static readonly Color s_defaultColor = Color.RoyalBlue;
    }
}
