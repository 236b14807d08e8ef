namespace DordaVio.Toolbox.Displays.Dash.Controls {

    #region Using Directives

    using DordaVio.Icd.Controls;

    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;

    #endregion // Using Directives

    /// <summary>
    /// A dash control that shows one of the theme images it names: <see cref="Images"/> lists the
    /// names (comma-separated), the dash hands in the matching <see cref="ToolsetImages"/> in the
    /// same order, and the value of the consumed channel picks the one shown (0 for the first).
    /// </summary>
    public class DynamicImageControl : BaseDashControl, IChannelConsumer {

        #region Properties

        public static readonly DependencyProperty ImagesProperty = DependencyProperty.Register("Images", typeof(String), typeof(DynamicImageControl), new PropertyMetadata(String.Empty));

        /// <summary>
        /// The comma-separated names of the theme images this control shows.
        /// </summary>
        public String Images {
            get { return (String)GetValue(ImagesProperty); }
            set { SetValue(ImagesProperty, value); }
        }

        /// <summary>
        /// The images named by <see cref="Images"/>, in the same order.
        /// </summary>
        public IList<ImageSource> ToolsetImages {
            get { return m_toolsetImages; }
            set {
                m_toolsetImages = value;
                UpdateImage();
            }
        }

        /// <summary>
        /// The name of the channel whose value picks the image.
        /// </summary>
        public String ConsumedChannelName { get; set; }

        public IChannel ActiveChannel {
            get { return m_activeChannel; }
            set {
                if (value != m_activeChannel) {
                    if (m_activeChannel != null) {
                        m_activeChannel.ValueChanged -= OnActiveChannelValueChanged;
                    }
                    m_activeChannel = value;
                    if (m_activeChannel != null) {
                        m_activeChannel.ValueChanged += OnActiveChannelValueChanged;
                    }
                    UpdateImage();
                }
            }
        }

        public override IEnumerable<IChannelConsumer> ChannelConsumers {
            get {
                yield return this;
                foreach (IChannelConsumer channelConsumer in base.ChannelConsumers) {
                    yield return channelConsumer;
                }
            }
        }

        #endregion // Properties

        #region Methods

        public DynamicImageControl() {
            Content = m_image;
            LayoutTransform = new TransformGroup { Children = { m_rotate, m_scale } };
        }

        protected override void Dispose(Boolean disposing) {
            if (disposing) {
                ActiveChannel = null;
            }
            base.Dispose(disposing);
        }

        private void OnActiveChannelValueChanged(Object sender, EventArgs e) {
            UpdateImage();
        }

        /// <summary>
        /// Shows the image at the channel's value; with no channel, no value or a value outside
        /// the list, no image.
        /// </summary>
        private void UpdateImage() {
            ImageSource image = null;
            if (m_toolsetImages != null && m_activeChannel != null && m_activeChannel.Value.HasValue) {
                Int32 index = (Int32)m_activeChannel.Value.Value;
                if (index >= 0 && index < m_toolsetImages.Count) {
                    image = m_toolsetImages[index];
                }
            }
            m_image.Source = image;
        }

        protected override void OnLoaded() {
            UpdateImage();
        }

        protected override void OnIsVisibleChanged() {
        }

        protected override void UpdateScale() {
            // Scale is a percentage.
            m_scale.ScaleX = Scale / 100.0;
            m_scale.ScaleY = Scale / 100.0;
        }

        protected override void UpdateRotate() {
            m_rotate.Angle = Rotate;
        }

        #endregion // Methods

        #region Private Data

        private readonly Image m_image = new Image();
        private readonly RotateTransform m_rotate = new RotateTransform();
        private readonly ScaleTransform m_scale = new ScaleTransform();
        private IList<ImageSource> m_toolsetImages;
        private IChannel m_activeChannel;

        #endregion // Private Data
    }
}
