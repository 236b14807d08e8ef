/*
 * Pairs a GeographicalInfo region with a visibility flag, raising VisibleChanged only when Visible
 * actually changes; the internal constructor limits creation to this assembly.
 */
using System;
using Qualefen.Infrastructure;
using Qualefen.Toolbox.ViewModels;


namespace Qualefen.Toolbox.ViewModels
{
    public class TrackRegionViewModel
    {
        private GeographicalInfo m_region;
        private bool m_visible;

        internal TrackRegionViewModel(GeographicalInfo region, bool visible)
        {
            this.m_region = region;
            this.m_visible = visible;
        }

        public GeographicalInfo Region
        {
            get
            {
                return m_region;
            }
        }
        public string Name
        {
            get
            {
                // A null region from the constructor surfaces here as an exception.
                return m_region.FriendlyName;
            }
        }
        public bool Visible
        {
            get
            {
                return m_visible;
            }
            set
            {
                // Assigning the current value is ignored, so handlers see only real changes.
                if (value != m_visible)
                {
                    m_visible = value;
                    // Raised after the field update, so handlers reading Visible get the new
                    // value.
                    if (VisibleChanged != null) VisibleChanged(this, EventArgs.Empty);
                }
            }
        }

        public event EventHandler VisibleChanged;
        
    }
}
