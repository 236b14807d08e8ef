#region Using directives

using Qualefen.Toolbox.Infrastructure;
using DordaVio.DataAnalysis;
using DordaVio.Toolbox;
using System;
using System.Resources;
using DordaVio;

#endregion

namespace Qualefen.Toolbox {
    /// <summary>
    /// An implementation of the IQuantityResolver interface, that resolves
    /// friendly aliases to the full name and associated metadata of 
    /// quantities in a supplied <see cref="ADM"/>.
    /// </summary>
    public class DisplayPropertiesAliasResolver<TProperties> : AliasResolver<TProperties>
        where TProperties : DisplayProperties {
        #region Fields

        /// <summary>
        /// Null until Configure is called and again after the ADM raises Terminating.
        /// </summary>
        private ADM m_adm;
        private IUnitSchemeManager m_unitSchemeManager;

        #endregion

        #region Public properties

        /// <summary>
        /// Provides access to the was-configured ADM, or null if
        /// the Configure method has not yet been called.
        /// </summary>
        protected ADM ADM {
            get { return m_adm; }
        }

        /// <summary>
        /// Gets/sets the unit scheme manager used by all new, and already existing, 
        /// DisplayProperties. The unit scheme manager can only be set once.
        /// </summary>
        public IUnitSchemeManager UnitSchemeManager {
            get { return m_unitSchemeManager; }
            internal set {
                // Set-once: every stored DisplayProperties already holds this manager, so swapping
                // it would leave them on the old one.
                if (m_unitSchemeManager != null) {
                    throw new InvalidOperationException("The unit scheme manager has already been set");
                }

                if (value == null) {
                    throw new ArgumentNullException("value");
                }

                // The null check comes after the already-set check, so a second assignment of null
                // reports the already-set error.
                m_unitSchemeManager = value;
            }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Configures the resolver with an ADM, from which it will obtain quantity data.
        /// </summary>
        /// <param name="adm"></param>
        public void Configure(ADM adm) {
            if (adm == null) {
                throw new ArgumentNullException("adm", "The ADM must be supplied.");
            }

            // Calling Configure twice subscribes to each ADM without unsubscribing the earlier
            // one.
            m_adm = adm;

            // Listen for the parent ADM being terminated so this object's ADM 
            // reference can be cleaned up.
            m_adm.Terminating += m_adm_Terminating;

            // Call virtual OnADMSet method so that derived classes can receive notification
            // that the ADM has been set.
            OnADMSet();
        }

        #endregion

        #region Alias methods

        /// <summary>
        /// Adds the specified alias, matching it up to the supplied properties.
        /// </summary>
        /// <param name="alias">
        /// The new or updated alias.
        /// </param>
        /// <param name="properties">
        /// Display properties to associate with the alias.
        /// </param>
        /// <exception cref="System.InvalidOperationException">
        /// Thrown if the unit scheme manager has not been configured.
        /// </exception>
        public override void Add(string alias, TProperties properties) {
            // Must be set before any Add, since IsSupported and unit selection depend on the
            // manager held by the properties.
            if (m_unitSchemeManager == null) {
                throw new InvalidOperationException("The unit scheme manager has not been configured.");
            }
            
            // Set the properties up with a reference to our unit scheme manager.
            properties.SetUnitSchemeManager(m_unitSchemeManager);

            // Store the properties against the alias in the base implementation if
            // they are supported.
            if (properties.IsSupported) {
                // Properties unsupported by the current scheme are dropped silently: no entry, no
                // AliasChanged and no OnAliasAdded. They are not re-added if the scheme later
                // changes.
                base.Add(alias, properties);

                // Call OnAliasAdded to allow any derived class to respond to the alias
                // addition.
                OnAliasAdded(properties);
            }
        }

        #endregion

        #region ADM events

        void m_adm_Terminating(object sender, EventArgs e) {
            // The guard skips unsubscribing if the reference is already cleared, but OnADMCleared
            // is still called each time.
            if (m_adm != null) {
                m_adm.Terminating -= m_adm_Terminating;
                m_adm = null;
            }

            // Call the virtual OnADMCleared method, so that derived classes can receive notification
            // that the owned ADM has been cleared.
            OnADMCleared();
        }

        #endregion

        #region Virtual method stubs

        /// <summary>
        /// Protected virtual method that is called once the resolver has been 
        /// configured with an ADM.
        /// </summary>
        protected virtual void OnADMSet() { }

        /// <summary>
        /// Protected virtual method that is called when the configured
        /// ADM has been cleared (e.g. because it is terminating).
        /// </summary>
        protected virtual void OnADMCleared() { }

        /// <summary>
        /// Protected virtual method that is called when an alias
        /// has been added.
        /// </summary>
        protected virtual void OnAliasAdded(TProperties properties) { }

        #endregion

    }
}
