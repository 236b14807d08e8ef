/*
 * Base for the metric displays: it forwards names, ordering and change events to whichever
 * MetricTable a subclass assigns, and offers copy and export commands built from that table.
 * Subclasses must set MetricTable in their own constructors, after this base constructor has
 * created the commands and the Ctrl+Shift+C binding. Setting MetricTable moves a PropertyChanged
 * subscription from the old table to the new one, and every table property change is re-raised as
 * a "Names" change. Each export command gathers its tables through ExportTables, optionally led by
 * outing info tables, and reports the outcome in a message box. Drops carrying "Tbx_DragMetrics"
 * data add the dragged metric names to the table.
 */
using System;
using System.Linq;
using DordaVio.Toolbox.Integration;
using DordaVio.Toolbox.Metrics;
using DordaVio.DataAnalysis;
using DordaVio.Toolbox.Controls.Controls;
using System.Runtime.Serialization;
using Qualefen.UI;
using DordaVio.Toolbox.Metrics.Export;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Windows;
using System.IO;
using System.Windows.Controls;
using System.Windows.Input;
using DragEventArgs = System.Windows.Forms.DragEventArgs;
using DragDropEffects = System.Windows.Forms.DragDropEffects;

namespace DordaVio.Toolbox.Displays
{
    public abstract class MetricDisplay : Display, IMetricDisplay, IDisplayDropTarget, IMetricSingleConfiguration, IMetricOrderingProperties
    {
        #region constructor
        protected MetricDisplay() : base(true) 
        {
            // Newly created displays include outing info in exports by default.
            IncludeOutingInfoInExports = true;
            Init();
        }

        protected MetricDisplay(SerializationInfo info, StreamingContext context) : base(true)
        {
            // Data written without this key throws SerializationException, so such data loads with
            // the flag off instead of failing.
            try
            {
                IncludeOutingInfoInExports = info.GetBoolean("IncludeOutingInfoInExports");
            }
            catch (SerializationException)
            {
                IncludeOutingInfoInExports = false;
            }
            
            Init();
        }         
        #endregion
        #region static constructor and constants
        private static readonly System.ComponentModel.PropertyChangedEventArgs s_isDisplayVisibleChangedEventArgs = new System.ComponentModel.PropertyChangedEventArgs("IsDisplayVisible");
        private static readonly System.ComponentModel.PropertyChangedEventArgs s_includeOutingInfoInExportsChangedEventArgs = new System.ComponentModel.PropertyChangedEventArgs("IncludeOutingInfoInExports");
        private static readonly System.ComponentModel.PropertyChangedEventArgs s_namesChangedEventArgs = new System.ComponentModel.PropertyChangedEventArgs("Names");
        #endregion
        #region private methods
        private void Init()
        {
            CopyToClipboard = new SimpleCommand(OnCopyToClipboard);
            ExportToAscii = new SimpleCommand(OnExportToAscii);
            ExportToExcelApplication = new SimpleCommand(OnExportToExcelApplication);
            ExportToExcelFile = new SimpleCommand(OnExportToExcelFile);
            ExportToMatlab = new SimpleCommand(OnExportToMatlab);
            ExportToXml = new SimpleCommand(OnExportToXml);

            // Ctrl+Shift+C runs the copy command while the display has keyboard focus.
            InputBindings.Add(new KeyBinding(CopyToClipboard, Key.C, ModifierKeys.Shift | ModifierKeys.Control));
        }

        /// <summary>
        /// Protected and not virtual; subclasses call it from their explicit
        /// ISerializable.GetObjectData before adding their own values.
        /// </summary>
        protected void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            if (info == null)
                throw new ArgumentNullException("info");

            info.AddValue("IncludeOutingInfoInExports", IncludeOutingInfoInExports);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // FindName returns null when the template lacks the part, leaving ScalingElement null;
            // a part of another type makes the cast throw.
            ScalingElement = (Grid)Template.FindName(PART_OuterGrid, this);
        }

        private void m_metricTable_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Any table property change, whatever its name, is re-raised as a Names change.
            OnPropertyChanged(s_namesChangedEventArgs);
        }

        private void OnCopyToClipboard()
        {
            string message = string.Empty;
            // Passes false and an empty path with no file browsing, unlike the file exports; the
            // progress callback is discarded and only a failure is shown.
            if (!TabDelimitedAscii.Export(ExportTables, false, string.Empty, FileFormat.TabDelimitedAscii, _ => { }, out message))
            {
                System.Windows.MessageBox.Show("Copy to the clipboard failed." + Environment.NewLine + message, "Copy to Clipboard", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        }

        private void OnExportToAscii()
        {
            // DisplayName seeds the suggested file name; BrowseToSave hands back the chosen path
            // and format, and the export runs only when it returns true.
            string file = DisplayName;
            FileFormat format = default(FileFormat);
            if (TabDelimitedAscii.BrowseToSave(ref file, out format))
            {
                string message = string.Empty;
                if (TabDelimitedAscii.Export(ExportTables, true, file, format, _ => { }, out message))
                {
                    System.Windows.MessageBox.Show("Successfully exported to" + Environment.NewLine + "\"" + file + "\"" + ".", "Export to ASCII", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.None);
                }
                else
                {
                    System.Windows.MessageBox.Show("Export failed." + Environment.NewLine + message, "Export to ASCII", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                }
            }
        }

        private void OnExportToExcelApplication()
        {
            string message = string.Empty;
            // Like the clipboard copy, this asks for no file and reports only failure.
            if (!Excel.Export(ExportTables, false, string.Empty, FileFormat.Excel, _ => { }, out message))
            {
                System.Windows.MessageBox.Show("Export failed." + Environment.NewLine + message, "Export to Excel", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        }

        private void OnExportToExcelFile()
        {
            string file = DisplayName;
            FileFormat format = default(FileFormat);
            if (Excel.BrowseToSave(ref file, out format))
            {
                string message = string.Empty;
                if (Excel.Export(ExportTables, true, file, format, _ => { }, out message))
                {
                    System.Windows.MessageBox.Show("Successfully exported to" + Environment.NewLine + "\"" + file + "\"" + ".", "Export to Excel", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.None);
                }
                else
                {
                    System.Windows.MessageBox.Show("Failed to export to Excel." + Environment.NewLine + message, "Export to Excel", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                }
            }
        }

        private void OnExportToMatlab()
        {
            string file = DisplayName;
            FileFormat format = default(FileFormat);
            if (Matlab.BrowseToSave(ref file, out format))
            {
                string message = string.Empty;
                if (Matlab.Export(ExportTables, true, file, format, _ => { }, out message))
                {
                    System.Windows.MessageBox.Show("Successfully exported to" + Environment.NewLine + "\"" + file + "\"" + ".", "Export to MATLAB", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.None);
                }
                else
                {
                    System.Windows.MessageBox.Show("Export failed." + Environment.NewLine + message, "Export to MATLAB", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                }
            }
        }

        private void OnExportToXml()
        {
            string file = DisplayName;
            FileFormat format = default(FileFormat);
            if (Toolbox.Metrics.Export.Xml.BrowseToSave(ref file, out format))
            {
                string message = String.Empty;
                if (Toolbox.Metrics.Export.Xml.Export(ExportTables, true, file, format, _ => { }, out message))
                {
                    System.Windows.MessageBox.Show("Successfully exported to" + Environment.NewLine + "\"" + file + "\"" + ".", "Export to XML", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.None);
                }
                else
                {
                    System.Windows.MessageBox.Show("Export failed." + Environment.NewLine + message, "Export to XML", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                }
            }
        }
        #endregion
        #region public methods
        /// <summary>
        /// These members read MetricTable directly, so they need a table to be assigned first.
        /// </summary>
        public int Limit
        {
            get { return MetricTable.Limit; }
        }

        public IList<QuantifiedName> Names
        {
            get { return MetricTable.Names; }
        }

        public QuantifiedName Active
        {
            get { return MetricTable.Active; }
        }

        public bool IsDisplayed(QuantifiedName key)
        {
            return MetricTable.IsDisplayed(key);
        }

        /// <summary>
        /// Handlers attach to the table that is current at subscription time; they are not moved
        /// when MetricTable is later replaced.
        /// </summary>
        public event EventHandler NamesChanged
        {
            add { MetricTable.NamesChanged += value; }
            remove { MetricTable.NamesChanged -= value; }
        }

        public event EventHandler ActiveNameChanged
        {
            add { MetricTable.ActiveNameChanged += value; }
            remove { MetricTable.ActiveNameChanged -= value; }
        }

        public event EventHandler MetricPropertiesChanged
        {
            add => MetricTable.MetricPropertyFactoryChanged += value;
            remove => MetricTable.MetricPropertyFactoryChanged -= value;
        }

        #endregion
        #region IDisplayDropTarget
        void IDisplayDropTarget.DragEnter(DragEventArgs e)
        {
            // Decided once per drag entry and cached, so DragOver reuses the result without
            // querying the data again.
            m_dragEffect = (e.Data.GetDataPresent("Tbx_DragMetrics")) ? DragDropEffects.Copy : DragDropEffects.None;
            e.Effect = m_dragEffect;
        }

        void IDisplayDropTarget.DragOver(DragEventArgs e)
        {
            e.Effect = m_dragEffect;
        }

        void IDisplayDropTarget.DragLeave()
        {
            // Reset so that the next drag starts from no effect.
            m_dragEffect = DragDropEffects.None;
        }

        void IDisplayDropTarget.Drop(DragEventArgs e)
        {
            // Names from the dragged stream that are already in Names are skipped, so a drop adds
            // no duplicates of existing entries.
            Stream stream = e.Data.GetData("Tbx_DragMetrics") as Stream;
            foreach (string s in ControlDragDrop.GetNames(stream))
            {
                QuantifiedName name = new QuantifiedName(s);
                if (!Names.Contains(name))
                {
                    Names.Add(name);
                }
            }
        }
        #endregion
        #region IMetricOrderingProperties
        public IOrdering<QuantifiedName> MetricOrdering 
        {
            get { return MetricTable.MetricOrdering; }
        }
        #endregion
        #region public properties
        public bool IsDisplayVisible
        {
            get { return m_isDisplayVisible; }
            set
            {
                // Raises a change only when the value really differs.
                if (value != m_isDisplayVisible)
                {
                    m_isDisplayVisible = value;
                    this.OnPropertyChanged(s_isDisplayVisibleChangedEventArgs);
                }
            }
        }

        public MetricTable MetricTable
        {
            get { return m_metricTable; }
            protected set
            {
                // Assigning the same table again is ignored, which prevents a second subscription
                // to its PropertyChanged.
                if (value != m_metricTable)
                {
                    if (m_metricTable != null)
                    {
                        // Unsubscribing keeps a replaced table from raising Names changes on this
                        // display.
                        m_metricTable.PropertyChanged -= m_metricTable_PropertyChanged;
                    }
                    m_metricTable = value;
                    if (m_metricTable != null)
                    {
                        m_metricTable.PropertyChanged += m_metricTable_PropertyChanged;
                    }
                }
            }
        }

        public abstract MetricPropertyFactory MetricProperties { get; }

        public SimpleCommand CopyToClipboard { get; private set; }
        public SimpleCommand ExportToAscii { get; private set; }
        public SimpleCommand ExportToExcelApplication { get; private set; }
        public SimpleCommand ExportToExcelFile { get; private set; }
        public SimpleCommand ExportToMatlab { get; private set; }
        public SimpleCommand ExportToXml { get; private set; }
        public bool IncludeOutingInfoInExports 
        {
            get { return m_includeOutingInfoInExports; }
            set 
            {
                if(value != m_includeOutingInfoInExports)
                {
                    m_includeOutingInfoInExports = value;
                    OnPropertyChanged(s_includeOutingInfoInExportsChangedEventArgs);
                }
            }
        }
        #endregion
        #region private properties
        #endregion
        #region internal properties and fields
        protected abstract string DisplayName { get; }
        private bool m_isDisplayVisible;
        private MetricTable m_metricTable;
        private bool m_includeOutingInfoInExports;
        private DragDropEffects m_dragEffect;

        /// <summary>
        /// Rebuilt on every access; outing info tables come first, then the main table. For
        /// example, if ToOutingInfoTables returns two tables and the flag is on, the array is
        /// [outing 1, outing 2, metric]; with the flag off it holds only the metric table.
        /// </summary>
        Table[] ExportTables
        {
            get
            {
                var metric = MetricTable;
                List<Table> tables = new List<Table>();
                // Table building is wrapped in a PreventReentrancy scope that the using statement
                // disposes even if a conversion throws.
                using (new PreventReentrancy())
                {
                    if (IncludeOutingInfoInExports)
                    {
                        tables.AddRange(metric.ToOutingInfoTables());
                    }
                    tables.Add(metric.ToExportTable());
                }

                return tables.ToArray();
            }
        }

        private const string PART_OuterGrid = "PART_OuterGrid";
        #endregion
    }
}
