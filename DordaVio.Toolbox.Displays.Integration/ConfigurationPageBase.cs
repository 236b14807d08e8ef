using System;
using System.Reflection;
using DordaVio.DataAnalysis;
using DordaVio.Toolbox.Integration;
using DordaVio.Toolbox.Integration.Native;

namespace DordaVio.Toolbox.Displays.Integration
{
    /// <summary>
    /// Base class for ConfigurationPage plug-ins
    /// </summary>
    [System.ComponentModel.DesignTimeVisible(true)]
    public abstract class ConfigurationPageBase : System.Windows.Forms.AxHost
    {
        #region Fields
        /// <summary>
        /// Interface to OCX
        /// </summary>
        private ITbxConfigurationPage3 m_baseOcx;

        /// <summary>
        /// Flag indicating if we've suppressed finalisation of Microsoft's internal OleSite object
        /// </summary>
        private bool m_suppressedOleSiteFinalize;

        /// <summary>
        /// Source for data
        /// </summary>
        private ISource m_source;

        /// <summary>
        /// ADM used in pages
        /// </summary>
        private ADM m_adm;
        /// <summary>
        /// The control owning the page
        /// </summary>
        private TbxControlHost m_control;
        /// <summary>
        /// True to allow smart tab stops
        /// </summary>
        private bool m_useSmartFocus;
        /// <summary>
        /// True to allow auto expansion of channel groups
        /// </summary>
        private bool m_autoExpandGroups = true;
        #endregion

        #region Construction
        /// <summary>
        /// Construct for the given OCX class id
        /// </summary>
        public ConfigurationPageBase(String strControlGUID)
            : base(strControlGUID)
        {
        }

        /// <summary>
        /// Releases interfaces to the OCX
        /// </summary>
        /// <param name="disposing">True if the call is from
        /// IDisposable.Dispose</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The flag makes sure the reflection work runs only once, even if Dispose is
                // called again.
                if (!m_suppressedOleSiteFinalize)
                {
                    m_suppressedOleSiteFinalize = true;
                    // Suppress finalisation for Microsoft's internal OleSite object
                    // This is needed to correct a bug in one or more versions of .NET
                    // allegedly fixed in .NET 2.0 but reported to still reoccur.
                    // http://support.microsoft.com/kb/311303/EN-US/
                    // http://support.microsoft.com/kb/321781
                    // http://lists.ximian.com/pipermail/mono-bugs/2005-February/019208.html
                    FieldInfo fi = typeof(System.Windows.Forms.AxHost).GetField("oleSite",
                        BindingFlags.NonPublic | BindingFlags.Instance);
                    // oleSite is a private AxHost field found by reflection; if it is missing,
                    // nothing is done and disposal goes on as normal.
                    if (fi != null)
                    {
                        try
                        {
                            object oleSite = fi.GetValue(this);
                            if (oleSite != null)
                            {
                                // SuppressFinalize stops the finalizer of the internal site object
                                // from running later, once it has already been released here.
                                GC.SuppressFinalize(oleSite);
                            }
                        }
                        catch (ArgumentException)
                        {
                        }
                        catch (NotSupportedException)
                        {
                        }
                        catch (FieldAccessException)
                        {
                        }
                    }
                }
                if (m_baseOcx != null)
                {
                    m_baseOcx = null;
                }
            }
            base.Dispose(disposing);
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Gets/sets the source of data
        /// </summary>
        public ISource Source
        {
            get { return m_source; }
            set
            {
                if (m_source != null)
                {
                    // Unlink previous
                    m_source.SourceChanged -= new EventHandler(m_source_SourceChanged);
                }
                // The ADM is refreshed only when the new source is not null; setting Source to
                // null leaves the old ADM stored.
                m_source = value;
                if (m_source != null)
                {
                    // Update the ADM
                    ADM = m_source.Source;

                    // Listen for source changes
                    m_source.SourceChanged += new EventHandler(m_source_SourceChanged);
                }
            }
        }

        /// <summary>
        /// Handler for  source change
        /// </summary>
        private void m_source_SourceChanged(object sender, EventArgs e)
        {
            // Update the ADM
            ADM = m_source.Source;
        }

        /// <summary>
        /// Gets/sets the ADM for this object
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        private ADM ADM
        {
            get { return m_adm; }
            set
            {
                // The ADM is passed to the OCX only when it is a TbxADM, because only that type
                // exposes a native ADM; any other value is stored here and not forwarded.
                if (m_baseOcx != null)
                {
                    // Get the native C# ADM object
                    TbxADM tbxADM = value as TbxADM;
                    if (tbxADM != null)
                    {
                        m_baseOcx.put_ADM((ITbxADM)tbxADM.NativeADM);
                    }
                }                
                m_adm = value;
            }
        }

        /// <summary>
        /// Gets/sets the associated control
        /// </summary>
        public virtual TbxControlHost Control
        {
            get { return m_control; }
            set
            {
                if (m_baseOcx != null)
                {
                    if (value != null)
                    {
                        // The OCX receives the native control object, not the managed host
                        // wrapper.
                        m_baseOcx.put_Control((ITbxControl)value.NativeControl);
                    }
                    else
                    {
                        m_baseOcx.put_Control(null);
                    }
                }
                m_control = value;
            }
        }

        /// <summary>
        /// Gets/sets value controlling if smart tab stops are allowed
        /// Must be called before create handle
        /// </summary>
        public virtual bool UseSmartFocus
        {
            // Set the new value in the OCX
            get
            {
                return m_useSmartFocus;
            }
            set
            {
                // Before the OCX is attached, the value is only stored here; CreateHandle passes
                // it down later.
                if (m_baseOcx != null)
                {
                    m_baseOcx.put_UseSmartFocus(value);
                }
                m_useSmartFocus = value;
            }
        }
        /// <summary>
        /// Gets/sets value controlling if channel groups are expanded automatically
        /// Must be called before create handle
        /// </summary>
        public virtual bool AutoExpandGroups
        {
            // Set the new value in the OCX
            get
            {
                return m_autoExpandGroups;
            }
            set
            {
                if (m_baseOcx != null)
                {
                    m_baseOcx.put_AutoExpandGroups(value);
                }
                m_autoExpandGroups = value;
            }
        }
        #endregion

        #region Overrides
        /// <summary>
        /// Attach to the OCX and set custom properties
        /// </summary>
        protected override void AttachInterfaces()
        {
            // If the cast fails, m_baseOcx stays null and all of the put_ calls are skipped.
            try
            {
                // Create the interface
                m_baseOcx = (ITbxConfigurationPage3)GetOcx();
                // Finish
                base.AttachInterfaces();
            }
            catch (System.InvalidCastException)
            {
                // No OCX
            }
        }

        /// <summary>
        /// Called after the page object is initialised
        /// Initialise the OCX with the parameters provided
        /// </summary>
        protected override void CreateHandle()
        {
            // The base call creates the OCX first; the stored values are set again afterwards so
            // that anything assigned before the OCX existed reaches it.
            base.CreateHandle();

            // Pass down parameters
            if (m_adm != null)
                ADM = m_adm;
            if (m_control != null)
                Control = m_control;
            // Both flags are always pushed down, so the OCX gets their default values even if they
            // were never set.
            AutoExpandGroups = m_autoExpandGroups;
            UseSmartFocus = m_useSmartFocus;
        }

        /// <summary>
        /// To prevent design-time crashes when microsoft fails to call ProcessDialogKey
        /// on inner form
        /// </summary>
        /// <param name="keyData"></param>
        /// <returns></returns>
        protected override bool ProcessDialogKey(System.Windows.Forms.Keys keyData)
        {
            // Return false to allow dialog selection processing to also occur
            return false;
        }
        #endregion
    }
}
