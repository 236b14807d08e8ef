/*
 * Holds a single on/off distance-mode flag and raises IsDistanceModeChanged only when its value
 * actually changes.
 */
using System;
using Qualefen.Infrastructure;
using Qualefen.Toolbox.Infrastructure;
using Qualefen.Toolbox.Models;
using DordaVio.Toolbox.Integration;

namespace Qualefen.Toolbox
{
    public class DistanceModeManager : IDistanceModeManager
    {
        public event EventHandler IsDistanceModeChanged;

        private bool m_isDistanceMode;

        public bool IsDistanceMode
        {
            get
            {
                return m_isDistanceMode;
            }
            set
            {
                if (m_isDistanceMode != value)
                {
                    m_isDistanceMode = value;
                    RaiseIsDistanceModeChanged();
                }
            }
        }

        protected void RaiseIsDistanceModeChanged()
        {
            // The handler is copied first, so a handler removed between the null check and the
            // call cannot cause a null invocation.
            var eh = IsDistanceModeChanged;
            if (eh != null)
            {
                eh(this, EventArgs.Empty);
            }
        }
    }

}
