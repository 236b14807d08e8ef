/*
 * Holds one ADM reference for a configuration page and tells listeners through SourceChanged
 * whenever that reference changes. The Source setter is the only place the reference is swapped:
 * it moves the Terminating subscription from the old ADM to the new one, so when the held ADM
 * terminates, its handler clears Source and listeners hear about it. Dispose clears Source the
 * same way, which also detaches from the last ADM.
 */
using DordaVio.DataAnalysis;
using DordaVio.Toolbox.Displays;
using System;
using System.Collections.Generic;

namespace DordaVio.Toolbox
{
    sealed class ConfigurationPageSource : ISource,
        IDisposable
    {
        private ADM m_source;

        private EventHandler m_sourceChanged;

        public event EventHandler SourceChanged
        {
            [System.Diagnostics.DebuggerNonUserCode]
            add
            {
                m_sourceChanged = (EventHandler)Delegate.Combine(m_sourceChanged, value);
            }
            [System.Diagnostics.DebuggerNonUserCode]
            remove
            {
                m_sourceChanged = (EventHandler)Delegate.Remove(m_sourceChanged, value);
            }
        }

        private void raise_SourceChanged(object sender, EventArgs args)
        {
            // The delegate is copied to a local first, so a handler removed on another thread
            // between the null check and the call cannot lead to invoking null.
            EventHandler handler = m_sourceChanged;

            if (handler != null)
                handler(sender, args);
        }

        public ConfigurationPageSource()
        {
            m_sourceChanged = null;
            m_source = null;
        }
        void ADMTerminating(object sender, EventArgs e)
        {
            Source = null;
        }

        private void CleanUpADM()
        {
            this.Source = null;
        }

        private void ReleaseSource()
        {
            this.Source = null;
        }

        public ADM Source
        {
            get
            {
                return this.m_source;
            }
            set
            {
                var adm = this.m_source;
                // Assigning the value already held does nothing and raises no event.
                if ((adm != value))
                {
                    if ((adm != null))
                    {
                        this.m_source.Terminating -= new EventHandler(this.ADMTerminating);
                    }
                    this.m_source = value;
                    if ((value != null))
                    {
                        this.m_source.Terminating += new EventHandler(this.ADMTerminating);
                    }
                    this.raise_SourceChanged(this, new EventArgs());
                }
            }
        }
        protected void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.Source = null;
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
