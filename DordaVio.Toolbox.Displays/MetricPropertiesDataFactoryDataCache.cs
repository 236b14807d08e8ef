using System;
using System.Collections.Generic;
using System.Drawing;
using DordaVio.DataAnalysis;
using DordaVio.Toolbox;
using System.Drawing.Drawing2D;

namespace DordaVio.Toolbox.Displays
{
    /// <summary>
    /// Metric-specific data cache class
    /// </summary>
    internal sealed class MetricPropertiesDataFactoryDataCache : PropertyDataFactoryDataCache<QuantifiedName, Metric, Scalar>
    {
        #region [ Members ]

        /// <summary>
        /// The three triangle corners lie inside the 15x15 icon bitmap, giving a downward-pointing
        /// marker from (2,1)-(13,1) to a tip at (7,13).
        /// </summary>
        private static readonly Point s_trianglePointLeft = new Point(2, 1);
        private static readonly Point s_trianglePointRight = new Point(13, 1);
        private static readonly Point s_trianglePointTip = new Point(7, 13);
        /// <summary>
        /// Shared by every icon draw; FillPolygon and DrawPolygon both use this same order, so the
        /// outline matches the fill exactly.
        /// </summary>
        private static readonly Point[] s_points = new Point[]
        { 
            s_trianglePointLeft, 
            s_trianglePointRight, 
            s_trianglePointTip
        };
        /// <summary>
        /// One units database shared by all cache instances, used only for quantity and unit
        /// description lookups.
        /// </summary>
        private static readonly UnitsDatabase s_unitsDatabase = new UnitsDatabase();

        /// <summary>
        /// Holds the display whose MetricPropertiesChanged event is subscribed, so the handler can
        /// be detached when the control changes.
        /// </summary>
        private IMetricDisplay m_metricDisplay;

        /// <summary>
        /// Property keys are the factory's standard display names, looked up once here rather than
        /// on every get or set.
        /// </summary>
        private readonly string m_displayNameDisplayName;
        private readonly string m_displayNameQuantity;
        private readonly string m_displayNameUnit;
        private readonly string m_displayNameUserUnit;
        private readonly string m_displayNameDecimalPlaces;
        private readonly string m_displayNameColor;
        private readonly string m_displayNameUseDefaultColor;
        private readonly string m_displayNameDisplayMaximum;
        private readonly string m_displayNameDisplayMinimum;
        private readonly string m_displayNameAutoscale;
        private readonly string m_displayNameUseValidRanges;
        private readonly string m_displayNameValidValueMaximum;
        private readonly string m_displayNameValidValueMinimum;
        private readonly string m_displayNameValueColorMaximum;
        private readonly string m_displayNameValueColorMinimum;

        #endregion

        #region [ Properties ]

        /// <summary>
        /// True only when the bound control implements IMetricDisplay; a null control also gives
        /// false.
        /// </summary>
        public override bool IsDataCacheForControlType
        {
            get
            {
                return Control as IMetricDisplay != null;
            }
        }

        #endregion

        #region [ Constructors ]

        /// <summary>
        /// Every accessor below depends on these names, so they must all be resolved before any
        /// property is read or written.
        /// </summary>
        public MetricPropertiesDataFactoryDataCache(MetricPropertiesConfigurationPage configurationPage, bool isGlobal)
            : base(configurationPage, isGlobal)
        {
            m_displayNameDisplayName = DataAnalysis.MetricPropertyFactory.GetStandardPropertyDisplayName(StandardMetricProperty.DisplayName);
            m_displayNameQuantity = DataAnalysis.MetricPropertyFactory.GetStandardPropertyDisplayName(StandardMetricProperty.Quantity);
            m_displayNameUnit = DataAnalysis.MetricPropertyFactory.GetStandardPropertyDisplayName(StandardMetricProperty.Unit);
            m_displayNameUserUnit = DataAnalysis.MetricPropertyFactory.GetStandardPropertyDisplayName(StandardMetricProperty.UserUnit);
            m_displayNameDecimalPlaces = DataAnalysis.MetricPropertyFactory.GetStandardPropertyDisplayName(StandardMetricProperty.DecimalPlaces);
            m_displayNameColor = DataAnalysis.MetricPropertyFactory.GetStandardPropertyDisplayName(StandardMetricProperty.Color);
            m_displayNameUseDefaultColor = DataAnalysis.MetricPropertyFactory.GetStandardPropertyDisplayName(StandardMetricProperty.UseDefaultColor);
            m_displayNameDisplayMaximum = DataAnalysis.MetricPropertyFactory.GetStandardPropertyDisplayName(StandardMetricProperty.DisplayMaximum);
            m_displayNameDisplayMinimum = DataAnalysis.MetricPropertyFactory.GetStandardPropertyDisplayName(StandardMetricProperty.DisplayMinimum);
            m_displayNameAutoscale = DataAnalysis.MetricPropertyFactory.GetStandardPropertyDisplayName(StandardMetricProperty.Autoscale);
            m_displayNameUseValidRanges = DataAnalysis.MetricPropertyFactory.GetStandardPropertyDisplayName(StandardMetricProperty.UseValidRanges);
            m_displayNameValidValueMaximum = DataAnalysis.MetricPropertyFactory.GetStandardPropertyDisplayName(StandardMetricProperty.ValidValueMaximum);
            m_displayNameValidValueMinimum = DataAnalysis.MetricPropertyFactory.GetStandardPropertyDisplayName(StandardMetricProperty.ValidValueMinimum);
            m_displayNameValueColorMaximum = DataAnalysis.MetricPropertyFactory.GetStandardPropertyDisplayName(StandardMetricProperty.ValueColorMaximum);
            m_displayNameValueColorMinimum = DataAnalysis.MetricPropertyFactory.GetStandardPropertyDisplayName(StandardMetricProperty.ValueColorMinimum);
        }

        #endregion

        #region [ Methods ]

        /// <summary>
        /// Override Revert to perform custom logic for the Metric property factory
        /// </summary>
        /// <param name="name"><see cref="QuantifiedName"/> for which a revert is being attempted.</param>
        public override bool CanRevert(string name)
        {
            // The string name is wrapped in a QuantifiedName because the factory is keyed by it.
            return ((MetricPropertyFactory)PropertyFactory).CanRevert(new QuantifiedName(name));
        }

        /// <summary>
        /// Override Revert to perform custom logic for the Metric property factory
        /// </summary>
        /// <param name="name"><see cref="QuantifiedName"/> for which a revert is being performed.</param>
        public override void Revert(string name)
        {
            // The override flag is cleared before the factory reverts, and the entry is refreshed
            // afterwards so the list shows the reverted values.
            QuantifiedName metricName = new QuantifiedName(name);
            GetInfo(metricName).IsOverridden = false;
            ((MetricPropertyFactory)PropertyFactory).Revert(metricName);
            Refresh(new QuantifiedName[] { new QuantifiedName(name) });
        }

        /// <summary>
        /// Override Remove to perform custom logic for the Metric property factory
        /// </summary>
        /// <param name="name"><see cref="QuantifiedName"/> for which a remove is being attempted.</param>
        public override bool CanRemove(string name)
        {
            // Only RemoveOption.Ok allows removal; every other option is reported as false.
            QuantifiedName metricName = new QuantifiedName(name);
            return ((MetricPropertyFactory)PropertyFactory).CanRemove(metricName) == RemoveOption.Ok;
        }

        /// <summary>
        /// Override Remove to perform custom logic for the Metric property factory
        /// </summary>
        /// <param name="name"><see cref="QuantifiedName"/> for which a remove is being performed.</param>
        public override void Remove(string name)
        {
            // The factory entry is removed first, then the cached entry for the same key.
            QuantifiedName metricName = new QuantifiedName(name);
            ((MetricPropertyFactory)PropertyFactory).Remove(metricName);
            Remove(new QuantifiedName[] { metricName });
        }

        // Display Name operations
        #region [ DisplayName ]

        /// <summary>
        /// Retrieves the DisplayName value
        /// </summary>
        /// <param name="name">The name of the Metric to retrieve the DisplayName property for.</param>
        public string GetDisplayName(string name)
        {
            // Returns null when the factory is null; callers that cast to a value type must not
            // reach this with a null factory.
            return (string)GetPropertyValue((MetricPropertyFactory)PropertyFactory, name, m_displayNameDisplayName);
        }

        /// <summary>
        /// Sets the DisplayName value
        /// </summary>
        /// <param name="name">The name of the Mertic to set the DisplayName property for.</param>
        /// <param name="displayName">The new DisplayName property value given to the Metric.</param>
        public void SetDisplayName(string name, string displayName)
        {
            SetPropertyValue(name, displayName, m_displayNameDisplayName);
        }

        /// <summary>
        /// Determines whether the DisplayName can be set
        /// </summary>
        /// <param name="name">The name of the Metric to determine whether the DisplayName property can be set for.</param>
        /// <returns>True if the DisplayName of the Metric is read-only; otherwise false.</returns>
        public bool IsDisplayNameReadOnly(string name)
        {
            return IsPropertyReadOnly(name, m_displayNameDisplayName);
        }

        #endregion

        // Quantity operations
        #region [ Quantity ]

        /// <summary>
        /// Retrieves the Quantity value
        /// </summary>
        /// <param name="name">The name of the Metric to retrieve the Quantity property for.</param>
        public Quantity GetQuantity(string name)
        {
            return (Quantity)GetPropertyValue((MetricPropertyFactory)PropertyFactory, name, m_displayNameQuantity);
        }

        /// <summary>
        /// Sets the Quantity value
        /// </summary>
        /// <param name="name">The name of the Metric to set the Quantity property for.</param>
        /// <param name="quantity">The new Quantity property value given to the Metric.</param>
        public void SetQuantity(string name, Quantity quantity)
        {
            SetPropertyValue(name, quantity, m_displayNameQuantity);
        }

        /// <summary>
        /// Determines whether the Quantity can be set
        /// </summary>
        /// <param name="name">The name of the Metric to determine whether the Quantity property can be set for.</param>
        /// <returns>True if the Quantity of the Metric is read-only; otherwise false.</returns>
        public bool IsQuantityReadOnly(string name)
        {
            return IsPropertyReadOnly(name, m_displayNameQuantity);
        }

        #endregion

        // Unit operations
        #region [ Unit ]

        /// <summary>
        /// Retrieves the Unit value
        /// </summary>
        /// <param name="name">The name of the Metric to retrieve the Unit property for.</param>
        public Unit GetUnit(string name)
        {
            return (Unit)GetPropertyValue((MetricPropertyFactory)PropertyFactory, name, m_displayNameUnit);
        }

        /// <summary>
        /// Sets the Unit value
        /// </summary>
        /// <param name="name">The name of the Metric to set the Unit property for.</param>
        /// <param name="unitDescription">The new Unit description given to the Metric.</param>
        public void SetUnit(string name, string unitDescription)
        {
            Unit unit;
            // An unknown description leaves the unit unchanged without raising an error.
            if (GetUnitFromDescription(unitDescription, out unit))
                SetPropertyValue(name, unit, m_displayNameUnit);
        }

        /// <summary>
        /// Determines whether the Unit can be set
        /// </summary>
        /// <param name="name">The name of the Metric to determine whether the Unit property can be set for.</param>
        /// <returns>True if the Unit of the Metric is read-only; otherwise false.</returns>
        public bool IsUnitReadOnly(string name)
        {
            return IsPropertyReadOnly(name, m_displayNameUnit);
        }

        #endregion

        // UserUnit operations
        #region [ UserUnit ]

        /// <summary>
        /// Retrieves the UserUnit value
        /// </summary>
        /// <param name="name">The name of the Metric to retrieve the UserUnit property for.</param>
        public string GetUserUnit(string name)
        {
            return (string)GetPropertyValue((MetricPropertyFactory)PropertyFactory, name, m_displayNameUserUnit);
        }

        /// <summary>
        /// Sets the UserUnit value
        /// </summary>
        /// <param name="name">The name of the Metric to set the UserUnit property for.</param>
        /// <param name="userUnit">The new UserUnit property value given to the Metric.</param>
        public void SetUserUnit(string name, string userUnit)
        {
            SetPropertyValue(name, userUnit, m_displayNameUserUnit);
        }

        /// <summary>
        /// Determines whether the UserUnit can be set
        /// </summary>
        /// <param name="name">The name of the Metric to determine whether the UserUnit property can be set for.</param>
        /// <returns>True if the UserUnit of the Metric is read-only; otherwise false.</returns>
        public bool IsUserUnitReadOnly(string name)
        {
            return IsPropertyReadOnly(name, m_displayNameUserUnit);
        }

        #endregion

        // DecimalPlaces operations
        #region [ DecimalPlaces ]

        public int GetDecimalPlaces(string name)
        {
            // The unboxing cast throws if the factory is null or the stored value is not an int.
            return (int)GetPropertyValue((MetricPropertyFactory)PropertyFactory, name, m_displayNameDecimalPlaces);
        }

        public void SetDecimalPlaces(string name, int decimalPlaces)
        {
            SetPropertyValue(name, decimalPlaces, m_displayNameDecimalPlaces);
        }

        public bool IsDecimalPlacesReadOnly(string name)
        {
            return IsPropertyReadOnly(name, m_displayNameDecimalPlaces);
        }

        #endregion

        // Color operations
        #region [ Color ]

        public Color GetColor(string name)
        {
            return (Color)GetPropertyValue((MetricPropertyFactory)PropertyFactory, name, m_displayNameColor);
        }

        public void SetColor(string name, Color color)
        {
            SetPropertyValue(name, color, m_displayNameColor);
            // Only colour changes trigger a refresh, because the list icon is drawn from this
            // colour.
            Refresh(new List<QuantifiedName> { new QuantifiedName(name) });
        }

        public bool IsColorReadOnly(string name)
        {
            return IsPropertyReadOnly(name, m_displayNameColor);
        }

        #endregion

        // UseDefaultColor operations
        #region [ UseDefaultColor ]

        public bool GetUseDefaultColor(string name)
        {
            return (bool)GetPropertyValue((MetricPropertyFactory)PropertyFactory, name, m_displayNameUseDefaultColor);
        }

        /// <summary>
        /// The parameter name differs from the property; the value is stored as UseDefaultColor.
        /// </summary>
        public void SetUseDefaultColor(string name, bool usePerQuantityColor)
        {
            SetPropertyValue(name, usePerQuantityColor, m_displayNameUseDefaultColor);
        }

        public bool IsUseDefaultColorReadOnly(string name)
        {
            return IsPropertyReadOnly(name, m_displayNameUseDefaultColor);
        }

        #endregion

        // DisplayMaximum operations
        #region [ DisplayMaximum ]

        public double GetDisplayMaximum(string name)
        {
            return (double)GetPropertyValue((MetricPropertyFactory)PropertyFactory, name, m_displayNameDisplayMaximum);
        }

        public void SetDisplayMaximum(string name, double displayMaximum)
        {
            SetPropertyValue(name, displayMaximum, m_displayNameDisplayMaximum);
        }

        public bool IsDisplayMaximumReadOnly(string name)
        {
            return IsPropertyReadOnly(name, m_displayNameDisplayMaximum);
        }

        #endregion

        // DisplayMinimum operations
        #region [ DisplayMinimum ]

        public double GetDisplayMinimum(string name)
        {
            return (double)GetPropertyValue((MetricPropertyFactory)PropertyFactory, name, m_displayNameDisplayMinimum);
        }

        public void SetDisplayMinimum(string name, double displayMinimum)
        {
            SetPropertyValue(name, displayMinimum, m_displayNameDisplayMinimum);
        }

        public bool IsDisplayMinimumReadOnly(string name)
        {
            return IsPropertyReadOnly(name, m_displayNameDisplayMinimum);
        }

        #endregion

        // Autoscale operations
        #region [ Autoscale ]

        public bool GetAutoscale(string name)
        {
            return (bool)GetPropertyValue((MetricPropertyFactory)PropertyFactory, name, m_displayNameAutoscale);
        }

        public void SetAutoscale(string name, bool autoscale)
        {
            SetPropertyValue(name, autoscale, m_displayNameAutoscale);
        }

        public bool IsAutoscaleReadOnly(string name)
        {
            return IsPropertyReadOnly(name, m_displayNameAutoscale);
        }

        #endregion

        // UseValidRanges operations
        #region [ UseValidRanges ]

        public bool GetUseValidRanges(string name)
        {
            return (bool)GetPropertyValue((MetricPropertyFactory)PropertyFactory, name, m_displayNameUseValidRanges);
        }

        public void SetUseValidRanges(string name, bool useValidRanges)
        {
            SetPropertyValue(name, useValidRanges, m_displayNameUseValidRanges);
        }

        public bool IsUseValidRangesReadOnly(string name)
        {
            return IsPropertyReadOnly(name, m_displayNameUseValidRanges);
        }

        #endregion

        // ValidValueMinimum operations
        #region [ ValidValueMinimum ]

        public double GetValidValueMinimum(string name)
        {
            return (double)GetPropertyValue((MetricPropertyFactory)PropertyFactory, name, m_displayNameValidValueMinimum);
        }

        public void SetValidValueMinimum(string name, double validValueMinimum)
        {
            SetPropertyValue(name, validValueMinimum, m_displayNameValidValueMinimum);
        }

        public bool IsValidValueMinimumReadOnly(string name)
        {
            return IsPropertyReadOnly(name, m_displayNameValidValueMinimum);
        }

        #endregion

        // ValidValueMaximum operations
        #region [ ValidValueMaximum ]

        public double GetValidValueMaximum(string name)
        {
            return (double)GetPropertyValue((MetricPropertyFactory)PropertyFactory, name, m_displayNameValidValueMaximum);
        }

        public void SetValidValueMaximum(string name, double validValueMaximum)
        {
            SetPropertyValue(name, validValueMaximum, m_displayNameValidValueMaximum);
        }

        public bool IsValidValueMaximumReadOnly(string name)
        {
            return IsPropertyReadOnly(name, m_displayNameValidValueMaximum);
        }

        #endregion

        // ValueColorMaximum operations
        #region [ ValueColorMaximum ]

        public Color GetValueColorMaximum(string name)
        {
            return (Color)GetPropertyValue((MetricPropertyFactory)PropertyFactory, name, m_displayNameValueColorMaximum);
        }

        public void SetValueColorMaximum(string name, Color color)
        {
            SetPropertyValue(name, color, m_displayNameValueColorMaximum);
        }

        public bool IsValueColorMaximumReadOnly(string name)
        {
            return IsPropertyReadOnly(name, m_displayNameValueColorMaximum);
        }

        #endregion

        // ValueColorMinimum operations
        #region [ ValueColorMinimum ]

        public Color GetValueColorMinimum(string name)
        {
            return (Color)GetPropertyValue((MetricPropertyFactory)PropertyFactory, name, m_displayNameValueColorMinimum);
        }

        public void SetValueColorMinimum(string name, Color color)
        {
            SetPropertyValue(name, color, m_displayNameValueColorMinimum);
        }

        public bool IsValueColorMinimumReadOnly(string name)
        {
            return IsPropertyReadOnly(name, m_displayNameValueColorMinimum);
        }

        #endregion

        // Unit/Quantity related operations
        #region [ Unit/Quantity helper methods ]

        public List<string> GetUnitDescriptions(Quantity quantity)
        {
            // One description is produced per unit the database lists for the quantity; an unknown
            // quantity yields an empty list.
            List<string> unitDescriptions = new List<string>();
            foreach (Unit unit in s_unitsDatabase.Units(quantity))
                unitDescriptions.Add(s_unitsDatabase.UnitDesc(quantity, unit));

            // Ordinal sort gives a culture-independent, stable order for the unit combo box.
            unitDescriptions.Sort(StringComparer.Ordinal);
            return unitDescriptions;
        }

        public string GetUnitDescription(Quantity quantity, Unit unit)
        {
            return s_unitsDatabase.UnitDesc(quantity, unit);
        }

        /// <summary>
        /// Returns false and leaves unit at its default when the description is not found.
        /// </summary>
        public bool GetUnitFromDescription(string description, out Unit unit)
        {
            return s_unitsDatabase.UnitFromUnitDesc(description, out unit);
        }

        public string GetQuantityDescription(Quantity quantity)
        {
            return s_unitsDatabase.QuantityDesc(quantity);
        }

        #endregion

        /// <summary>
        /// The global factory is the metric properties held by the given ADM.
        /// </summary>
        protected override PropertyFactory<QuantifiedName> GetGlobalPropertyFactory(ADM adm)
        {
            if (adm == null)
                throw new ArgumentNullException("adm");

            return adm.MetricProperties;
        }

        /// <summary>
        /// Returns null when the control is not a metric display, meaning there is no per-display
        /// factory.
        /// </summary>
        protected override PropertyFactory<QuantifiedName> GetDisplayPropertyFactory()
        {
            MetricPropertyFactory displayFactory = null;

            if (Control is IMetricDisplay)
                displayFactory = ((IMetricDisplay)Control).MetricProperties;

            return displayFactory;
        }

        /// <summary>
        /// The base runs first so that Control already refers to the new control when it is checked
        /// here.
        /// </summary>
        protected override void OnControlChanged()
        {
            base.OnControlChanged();

            // Remove handler from previous metric display if one was set
            if (m_metricDisplay != null)
                m_metricDisplay.MetricPropertiesChanged -= new EventHandler(m_metricDisplay_MetricPropertiesChanged);

            // Add our MetricPropertiesChanged handler to see if the metric properties are changed in a way that is outside of our control
            if (Control is IMetricDisplay)
            {
                m_metricDisplay = (IMetricDisplay)Control;
                // Edits made elsewhere on the display reload the factory so the page does not keep
                // stale values.
                m_metricDisplay.MetricPropertiesChanged += m_metricDisplay_MetricPropertiesChanged;
            }
        }

        private void m_metricDisplay_MetricPropertiesChanged(object sender, EventArgs e)
        {
            UpdatePropertyFactory();
        }

        protected override string GetDisplayName(QuantifiedName keyName)
        {
            string displayName = null;
            // Falls back to the plain key name when no display name is set or it is empty.
            displayName = PropertyFactory[keyName].GetPropertyValue(m_displayNameDisplayName) as string;

            if (string.IsNullOrEmpty(displayName))
                displayName = keyName.Name;

            return displayName;
        }

        /// <summary>
        /// An entry counts as overridden only in a child factory that holds its own entry for the
        /// key; a root factory never reports overrides.
        /// </summary>
        protected override bool IsOverridden(QuantifiedName keyName)
        {
            MetricPropertyFactory factory = (MetricPropertyFactory)PropertyFactory;
            return factory.Parent != null && factory.ContainsKey(keyName);
        }

        /// <summary>
        /// Draws a 15x15 triangle marker in the metric's colour, falling back to RoyalBlue when the
        /// factory has no entry for the key.
        /// </summary>
        protected override Bitmap GetBitmapIcon(QuantifiedName key)
        {
            MetricPropertyFactory factory = (MetricPropertyFactory)PropertyFactory;
            Color color = Color.RoyalBlue;

            PropertySet properties = null;
            if (factory.TryGetValue(key, out properties))
                color = (Color)(properties.GetPropertyValue(m_displayNameColor));

            Bitmap bitmap = new Bitmap(15, 15);
            // The triangle is filled first and then outlined in light grey so it stays visible on
            // any colour.
            Graphics graphics = Graphics.FromImage(bitmap);
            using (Brush brush = new SolidBrush(color))
            using (Pen pen = new Pen(Color.FromArgb(255, 192, 192, 192), 1))
            {
                graphics.FillPolygon(brush, s_points);
                graphics.DrawPolygon(pen, s_points);
            }
            return bitmap;
        }

        /// <summary>
        /// Uses the factory passed in rather than PropertyFactory, and returns null when it is
        /// null.
        /// </summary>
        private object GetPropertyValue(MetricPropertyFactory propertyFactory, string itemName, string propertyDisplayName)
        {
            object propertyValue = null;

            if (propertyFactory != null)
            {
                QuantifiedName key = new QuantifiedName(itemName);
                propertyValue = propertyFactory[key].GetPropertyValue(propertyDisplayName);
            }
            return propertyValue;
        }

        /// <summary>
        /// Writes are silently skipped for properties that are missing or read-only.
        /// </summary>
        private void SetPropertyValue<T>(string name, T value, string propertyDisplayName)
        {
            MetricPropertyFactory propertyFactory = (MetricPropertyFactory)PropertyFactory;
            QuantifiedName key = new QuantifiedName(name);
            Property property = null;
            propertyFactory[key].TryGetValue(propertyDisplayName, out property);

            if (property != null && !property.ReadOnly)
            {
                propertyFactory[key].SetPropertyValue(propertyDisplayName, value);

                // Setting a value in a child factory marks the entry as overridden, which is what
                // Revert later clears.
                if (PropertyFactory.Parent != null)
                    GetInfo(key).IsOverridden = true;
            }
        }

        /// <summary>
        /// A property that does not exist is reported as read-only, so the UI disables its editor.
        /// </summary>
        private bool IsPropertyReadOnly(string name, string propertyDisplayName)
        {
            bool readOnly = true;
            MetricPropertyFactory propertyFactory = (MetricPropertyFactory)PropertyFactory;
            QuantifiedName key = new QuantifiedName(name);
            Property property = null;
            propertyFactory[key].TryGetValue(propertyDisplayName, out property);
            if (property != null)
                readOnly = property.ReadOnly;

            return readOnly;
        }
        #endregion
    }
}
