using System;
using System.Windows;
using System.Windows.Media;

namespace DordaVio.Toolbox.Integration
{
    /// <summary>
    ///     This presentation source hosts the video surface visual in a different dispatcher,
    ///     so that the renderer may drive the video rendering independently from the graphics 
    ///     for the main window.
    ///     We don't want to reference presentation source directly as that will impose a 
    ///     thread affinity onto the presentation source and the underlying visual target.
    ///     If the presentation source class has an affinity to the dispatcher on which
    ///     it was created, calling Invalidate (which is what visual target calls when
    ///     scheduling the render task) will cause a validation failure in
    ///     CDispatchNotifier::VerifyPrecondition.
    /// 
    /// Rather than reimplementing the presentation source class here, we just want
    /// to avoid the thread affinity.  This class exists to achieve that.
    /// </summary>
    class Direct3DVideoPresentationSource : PresentationSource, IDisposable
    {
        /// <summary>
        /// Created on the thread that constructs this source, and null after Dispose.
        /// </summary>
        private VisualTarget m_visualTarget;
        private bool m_isDisposed;

        public Direct3DVideoPresentationSource(HostVisual hostVisual)
        {
            m_visualTarget = new VisualTarget(hostVisual);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                m_isDisposed = true;

                if (m_visualTarget != null)
                {
                    m_visualTarget.Dispose();
                    m_visualTarget = null;
                }
            }
        }

        public override Visual RootVisual
        {
            get
            {
                if (m_visualTarget == null) return null;
                return m_visualTarget.RootVisual;
            }

            set
            {
                // Must not be set after Dispose, because the target is then null.
                Visual oldRoot = m_visualTarget.RootVisual;

                // Set the root visual on the VisualTarget.
                m_visualTarget.RootVisual = value;
                
                // Request layout of the visual tree under the VisualTarget
                UIElement rootElement = m_visualTarget.RootVisual as UIElement;
                if (rootElement != null)
                {
                    // Measuring against an infinite size lets the root take its own desired size.
                    // Arranging at the origin with that size gives the tree a layout, because no
                    // parent element drives one.
                    rootElement.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                    rootElement.Arrange(new Rect(rootElement.DesiredSize));
                }

                // Signal the PresentationSource base that the root has changed.
                RootChanged(oldRoot, value);
            }
        }

        /// <summary>
        /// The VisualTarget is the composition target for this source. It is null once disposed.
        /// </summary>
        protected override CompositionTarget GetCompositionTargetCore()
        {
            return m_visualTarget;
        }

        /// <summary>
        /// Becomes true only through Dispose(true).
        /// </summary>
        public override bool IsDisposed
        {
            get { return m_isDisposed; }
        }
    }
}
