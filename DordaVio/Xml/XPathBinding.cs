/*
 * Describes one designer-configured link between a control property and an XPath expression, with
 * an update mode, a combo auto-fill flag and an optional format string. XPathBindingSource turns
 * each non-empty instance into a Windows Forms Binding. XPathBindingConverter lets the designer
 * write it out through the five-argument constructor.
 */
using System.ComponentModel;
using System.Windows.Forms;
using System.Xml;
using System.Xml.XPath;

namespace DordaVio.Xml
{
    [TypeConverter("DordaVio.Xml.XPathBindingConverter, DordaVio.Xml")]
    public class XPathBinding
    {
        /// <summary>
        /// Filled only when EndInit attaches the binding; BindingId reads its name.
        /// </summary>
        private Control m_control;
        private string m_xpath;
        private string m_boundProperty;
        private DataSourceUpdateMode m_updateMode;
        private bool m_autoFillItems;
        private string m_formatString;

        /// <summary>
        /// Defaults bind Text with OnPropertyChanged updates and auto-fill on; the empty XPath
        /// keeps a new instance empty until an expression is set.
        /// </summary>
        public XPathBinding()
        {
            m_xpath = string.Empty;
            m_boundProperty = "Text";
            m_updateMode = DataSourceUpdateMode.OnPropertyChanged;
            m_autoFillItems = true;
        }
        
        /// <summary>
        /// Parameter order must match the type and argument arrays in
        /// XPathBindingConverter.ConvertTo, which emits calls to this constructor.
        /// </summary>
        public XPathBinding(string boundProperty, string xpath, DataSourceUpdateMode updateMode, bool autoFillItems, string formatString)
        {
            m_xpath = xpath;
            m_boundProperty = boundProperty;
            m_updateMode = updateMode;
            m_autoFillItems = autoFillItems;
            m_formatString = formatString;
        }

        public override string ToString()
        {
            if (IsEmpty)
            {
                return "(none)";
            }
            return string.Format("{0} = {1}", m_boundProperty, m_xpath);
        }

        [Browsable(true)]
        public string XPath
        {
            get { return m_xpath; }
            set { m_xpath = value; }
        }

        [Browsable(true)]
        public string BoundProperty
        {
            get { return m_boundProperty; }
            set { m_boundProperty = value; }
        }

        [Browsable(true)]
        public DataSourceUpdateMode UpdateMode
        {
            get { return m_updateMode; }
            set { m_updateMode = value; }
        }

        [Browsable(true)]
        public bool AutoFillItems
        {
            get { return m_autoFillItems; }
            set { m_autoFillItems = value; }
        }

        public string FormatString
        {
            get { return m_formatString; }
            set { m_formatString = value; }
        }

        /* internals */

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        internal bool IsEmpty
        {
            get
            {
                // Only the empty string counts; a null XPath or property name does not make the
                // binding empty.
                return (m_xpath == string.Empty || m_boundProperty == string.Empty);
            }
        }

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        internal Control Control
        {
            get { return m_control; }
            set { m_control = value; }
        }

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        internal string BindingId
        {
            // Data member name on the shared BindingSource, e.g. a control named "statusBox" bound
            // on "Text" gives "statusBox_Text"; Control must be set first.
            get { return string.Format("{0}_{1}", m_control.Name, m_boundProperty); }
        }
    }
}
