using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace DordaVio.Toolbox.Controls.Controls
{
    /// <summary>
    /// Base of the WPF displays: property change notification, and the scaling of the template's
    /// outer element (<see cref="ScalingElement"/>) so that its content fits the display.
    /// </summary>
    public abstract class Display : Control, INotifyPropertyChanged
    {
        private readonly bool m_scaleContent;
        private FrameworkElement m_scalingElement;

        /// <summary>
        /// Initializes a new display.
        /// </summary>
        /// <param name="scaleContent">Whether the <see cref="ScalingElement"/> is scaled to fit the display.</param>
        protected Display(bool scaleContent)
        {
            m_scaleContent = scaleContent;
            SizeChanged += (sender, e) => UpdateScale();
        }

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Gets or sets the element (the template's outer grid) whose natural size is scaled to fit the display.
        /// </summary>
        protected FrameworkElement ScalingElement
        {
            get { return m_scalingElement; }
            set
            {
                if (m_scalingElement != null)
                {
                    m_scalingElement.LayoutTransform = Transform.Identity;
                }
                m_scalingElement = value;
                UpdateScale();
            }
        }

        /// <summary>
        /// Raises <see cref="PropertyChanged"/> for the named property.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Raises <see cref="PropertyChanged"/>.
        /// </summary>
        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            PropertyChanged?.Invoke(this, e);
        }

        private void UpdateScale()
        {
            if (!m_scaleContent || m_scalingElement == null || ActualWidth <= 0 || ActualHeight <= 0)
            {
                return;
            }
            m_scalingElement.LayoutTransform = Transform.Identity;
            m_scalingElement.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            Size natural = m_scalingElement.DesiredSize;
            if (natural.Width <= 0 || natural.Height <= 0)
            {
                return;
            }
            double scale = Math.Min(ActualWidth / natural.Width, ActualHeight / natural.Height);
            m_scalingElement.LayoutTransform = new ScaleTransform(scale, scale);
        }
    }
}
