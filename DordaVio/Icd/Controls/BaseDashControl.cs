/*
 * Provides the base for dashboard user controls that are scaled and rotated either by fixed
 * dependency-property values or by live values from named channels. Scale and rotate each combine
 * a mode, a fixed value and a channel name with a private active channel, which outside code
 * assigns through the two consumers returned by ChannelConsumers. When an active channel is set
 * and its mode is ChannelValue, the control subscribes to the channel's ValueChanged, caches each
 * new non-null value, and the Scale and Rotate getters return that cache instead of the fixed
 * value. Mode, value and channel-name changes only re-hook and re-apply once the Loaded event has
 * set m_loaded. Dispose detaches the control's own event handlers and both channel subscriptions.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace DordaVio.Icd.Controls
{
    /// <summary>
    /// A <see cref="System.Windows.Controls.UserControl"/> that implements <see cref="IDashControl"/>.
    /// </summary>
    public abstract class BaseDashControl : UserControl, IDashControl, IDisposable
    {
        /// <summary>
        /// A <see cref="DependencyProperty"/> for the <see cref="RotateMode"/> property.
        /// </summary>
        public static DependencyProperty RotateModeProperty = DependencyProperty.Register("RotateMode", typeof(RotateMode), typeof(BaseDashControl),
            new PropertyMetadata(RotateMode.Fixed, new PropertyChangedCallback(OnRotateModePropertyChanged)));
        /// <summary>
        /// A <see cref="DependencyProperty"/> for the <see cref="Rotate"/> property.
        /// </summary>
        public static DependencyProperty RotateProperty = DependencyProperty.Register("Rotate", typeof(double), typeof(BaseDashControl),
            new PropertyMetadata(0.0, new PropertyChangedCallback(OnRotatePropertyChanged)));
        /// <summary>
        /// A <see cref="DependencyProperty"/> for the <see cref="RotateChannel"/> property.
        /// </summary>
        public static DependencyProperty RotateChannelProperty = DependencyProperty.Register("RotateChannel", typeof(string), typeof(BaseDashControl),
            new PropertyMetadata(null, new PropertyChangedCallback(OnRotateChannelPropertyChanged)));
        /// <summary>
        /// A <see cref="DependencyProperty"/> for the <see cref="ScaleMode"/> property.
        /// </summary>
        public static DependencyProperty ScaleModeProperty = DependencyProperty.Register("ScaleMode", typeof(ScaleMode), typeof(BaseDashControl),
            new PropertyMetadata(ScaleMode.Fixed, new PropertyChangedCallback(OnScaleModePropertyChanged)));
        /// <summary>
        /// A <see cref="DependencyProperty"/> for the <see cref="Scale"/> property.
        /// </summary>
        public static DependencyProperty ScaleProperty = DependencyProperty.Register("Scale", typeof(double), typeof(BaseDashControl),
            new PropertyMetadata(100.0, new PropertyChangedCallback(OnScalePropertyChanged)));
        /// <summary>
        /// A <see cref="DependencyProperty"/> for the <see cref="ScaleChannel"/> property.
        /// </summary>
        public static DependencyProperty ScaleChannelProperty = DependencyProperty.Register("ScaleChannel", typeof(string), typeof(BaseDashControl),
            new PropertyMetadata(null, new PropertyChangedCallback(OnScaleChannelPropertyChanged)));

        /// <summary>
        /// Set to true by the Loaded handler and never cleared here; every property-changed
        /// callback checks it, so changes made before loading are applied by the first
        /// UpdateScale/UpdateRotate in the Loaded handler.
        /// </summary>
        private bool m_loaded;

        private IChannel m_activeScaleChannel;
        /// <summary>
        /// Starts at 1 so that Scale in channel mode returns 1 * 100 = 100 before any channel value
        /// arrives, matching the ScaleProperty default of 100.
        /// </summary>
        private double m_activeScaleChannelValue = 1;
        /// <summary>
        /// True only while m_activeScaleChannel_ValueChanged is attached to m_activeScaleChannel;
        /// this prevents double subscription and ensures unhook removes only a handler that was
        /// added.
        /// </summary>
        private bool m_activeScaleChannelHookedUp;

        private IChannel m_activeRotateChannel;
        /// <summary>
        /// Starts at 0, matching the RotateProperty default, so Rotate is unchanged until the
        /// channel reports a value.
        /// </summary>
        private double m_activeRotateChannelValue;
        private bool m_activeRotateChannelHookedUp;

        /// <summary>
        /// Created once in the constructor and returned by ChannelConsumers; outside code sets the
        /// active channels only through these.
        /// </summary>
        private readonly IChannelConsumer m_scaleChannelConsumer;
        private readonly IChannelConsumer m_rotateChannelConsumer;

        /// <summary>
        /// Initializes a <see cref="BaseDashControl"/>.
        /// </summary>
        protected BaseDashControl()
        {
            ResourceLoader.Load();

            Loaded += BaseDashControl_Loaded;
            IsVisibleChanged += BaseDashControl_IsVisibleChanged;

            // The lambdas read ScaleChannel each time they run, so the consumer always reports the
            // current name; assigning ActiveChannel goes through the ActiveScaleChannel setter and
            // so re-subscribes.
            m_scaleChannelConsumer = new ChannelConsumer(() => ScaleChannel, () => ActiveScaleChannel, c => ActiveScaleChannel = c);
            m_rotateChannelConsumer = new ChannelConsumer(() => RotateChannel, () => ActiveRotateChannel, c => ActiveRotateChannel = c);
        }

        /// <summary>
        /// Adapts three delegates to IChannelConsumer, so one class serves both scale and rotate
        /// while the state stays in the outer control.
        /// </summary>
        private class ChannelConsumer : IChannelConsumer
        {
            private readonly Func<string> m_getName;
            private readonly Func<IChannel> m_getActiveChannel;
            private readonly Action<IChannel> m_setActiveChannel;

            public ChannelConsumer(Func<string> getName, Func<IChannel> getActiveChannel, Action<IChannel> setActiveChannel)
            {
                m_getName = getName;
                m_getActiveChannel = getActiveChannel;
                m_setActiveChannel = setActiveChannel;
            }

            public string ConsumedChannelName => m_getName();

            /// <summary>
            /// Both accessors call straight into the outer control, so reading right after a set
            /// returns the channel the outer setter stored.
            /// </summary>
            public IChannel ActiveChannel { get => m_getActiveChannel(); set => m_setActiveChannel(value); }
        }

        #region IDisposable Members

        /// <summary>
        /// Frees and releases resources on which the <see cref="BaseDashControl"/> depends.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Frees and releases resources on which the <see cref="BaseDashControl"/> depends.
        /// </summary>
        /// <param name="disposing"><c>true</c> if the method is being called from <see cref="Dispose"/>,
        /// <c>false</c> if the method is being called from the finalizer.</param>
        protected virtual void Dispose(bool disposing)
        {
            // With disposing false, nothing is released.
            if (disposing)
            {
                Loaded -= BaseDashControl_Loaded;
                IsVisibleChanged -= BaseDashControl_IsVisibleChanged;

                // Only detaches the ValueChanged handlers; the active channel references and
                // cached values stay as they were.
                UnhookActiveScaleChannel();
                UnhookActiveRotateChannel();
            }
        }

        #endregion

        #region IDashControl Members

        /// <summary>
        /// A mode controlling the scaling of the <see cref="BaseDashControl"/>.
        /// </summary>
        [System.ComponentModel.Category("Toolset - Data"), System.ComponentModel.Description("The mode controlling the control scaling")]
        public ScaleMode ScaleMode
        {
            get { return (ScaleMode)GetValue(ScaleModeProperty); }
            set { SetValue(ScaleModeProperty, value); }
        }

        private static void OnScaleModePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ((BaseDashControl)obj).OnScaleModePropertyChanged(args);
        }

        /// <summary>
        /// Unhooking before hooking means leaving ChannelValue drops the subscription, while
        /// entering it subscribes, because HookupActiveScaleChannel only attaches when the mode is
        /// ChannelValue.
        /// </summary>
        private void OnScaleModePropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            if (m_loaded)
            {
                UnhookActiveScaleChannel();
                HookupActiveScaleChannel();
                UpdateScale();
            }
        }

        /// <summary>
        /// A number from 0.0 to 100.0 indicating the scale of the <see cref="BaseDashControl"/>.
        /// </summary>
        [System.ComponentModel.Category("Toolset - Data"), System.ComponentModel.Description("The scale at which the control should be rendered")]
        public double Scale
        {
            get
            {
                // A non-Fixed mode with an active channel overrides the stored value, and the
                // cached channel value is multiplied by 100: a channel value of 0.75 makes Scale
                // return 75.
                if (ScaleMode != ScaleMode.Fixed && m_activeScaleChannel != null)
                    return m_activeScaleChannelValue * 100.0;

                return (double)GetValue(ScaleProperty);
            }
            set { SetValue(ScaleProperty, value); }
        }

        private static void OnScalePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ((BaseDashControl)obj).OnScalePropertyChanged(args);
        }

        private void OnScalePropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            if (m_loaded)
                UpdateScale();
        }

        /// <summary>
        /// Gets the name of the <see cref="IChannel"/> that specifies the
        /// scale amount (if <see cref="ScaleMode"/> is <see cref="ScaleMode.ChannelValue"/>).
        /// </summary>
        [System.ComponentModel.Category("Toolset - Data"), System.ComponentModel.Description("The channel used to drive the control scaling")]
        public string ScaleChannel
        {
            get { return (string)GetValue(ScaleChannelProperty); }
            set { SetValue(ScaleChannelProperty, value); }
        }

        private static void OnScaleChannelPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ((BaseDashControl)obj).OnScaleChannelPropertyChanged(args);
        }

        private void OnScaleChannelPropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            if (m_loaded)
            {
                // Unhook-then-hook makes hookup re-check its conditions; the active channel object
                // itself is replaced only via the consumer, not here.
                UnhookActiveScaleChannel();
                HookupActiveScaleChannel();
                UpdateScale();
            }
        }

        private IChannel ActiveScaleChannel
        {
            get
            {
                return m_activeScaleChannel;
            }
            set
            {
                // A reference comparison; assigning the channel that is already active does
                // nothing, so no second handler is attached.
                if (value != m_activeScaleChannel)
                {
                    // Must run before the field is replaced, because it removes the handler from
                    // whatever m_activeScaleChannel currently holds.
                    UnhookActiveScaleChannel();
                    m_activeScaleChannel = value;
                    HookupActiveScaleChannel();
                }
            }
        }

        /// <summary>
        /// A mode controlling the rotation of the <see cref="BaseDashControl"/>.
        /// </summary>
        [System.ComponentModel.Category("Toolset - Data"), System.ComponentModel.Description("The mode controlling the control rotation")]
        public RotateMode RotateMode
        {
            get { return (RotateMode)GetValue(RotateModeProperty); }
            set { SetValue(RotateModeProperty, value); }
        }

        private static void OnRotateModePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ((BaseDashControl)obj).OnRotateModePropertyChanged(args);
        }

        private void OnRotateModePropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            if (m_loaded)
            {
                UnhookActiveRotateChannel();
                HookupActiveRotateChannel();
                UpdateRotate();
            }
        }

        /// <summary>
        /// A number indicating the degree by which the <see cref="BaseDashControl"/> is rotated.
        /// </summary>
        [System.ComponentModel.Category("Toolset - Data"), System.ComponentModel.Description("The angle by which the control should be rotated")]
        public double Rotate
        {
            get
            {
                // Unlike Scale, the channel value is returned as is, with no factor of 100.
                if (RotateMode != RotateMode.Fixed && m_activeRotateChannel != null)
                    return m_activeRotateChannelValue;

                return (double)GetValue(RotateProperty);
            }
            set { SetValue(RotateProperty, value); }
        }

        private static void OnRotatePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ((BaseDashControl)obj).OnRotatePropertyChanged(args);
        }

        private void OnRotatePropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            if (m_loaded)
                UpdateRotate();
        }

        /// <summary>
        /// Gets the name of the <see cref="IChannel"/> that specifies the
        /// rotation amount (if <see cref="RotateMode"/> is <see cref="RotateMode.ChannelValue"/>).
        /// </summary>
        [System.ComponentModel.Category("Toolset - Data"), System.ComponentModel.Description("The channel used to drive the control rotation")]
        public string RotateChannel
        {
            get { return (string)GetValue(RotateChannelProperty); }
            set { SetValue(RotateChannelProperty, value); }
        }

        private static void OnRotateChannelPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ((BaseDashControl)obj).OnRotateChannelPropertyChanged(args);
        }

        private void OnRotateChannelPropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            if (m_loaded)
            {
                // Same re-check as for scale: the subscription follows the current RotateMode and
                // active channel.
                UnhookActiveRotateChannel();
                HookupActiveRotateChannel();
                UpdateRotate();
            }
        }

        private IChannel ActiveRotateChannel
        {
            get
            {
                return m_activeRotateChannel;
            }
            set
            {
                // Unhook uses the old field value, so the order of these three steps matters.
                if (value != m_activeRotateChannel)
                {
                    UnhookActiveRotateChannel();
                    m_activeRotateChannel = value;
                    HookupActiveRotateChannel();
                }
            }
        }

        /// <summary>
        /// A list of channels that this dash control consumes.
        /// </summary>
        public virtual IEnumerable<IChannelConsumer> ChannelConsumers
        {
            // Yields the scale consumer, then the rotate consumer; being virtual, subclasses can
            // override it to report further consumers.
            get
            {
                yield return m_scaleChannelConsumer;
                yield return m_rotateChannelConsumer;
            }
        }

        #endregion

        /// <summary>
        /// Invoked when the visual tree is applied.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Templates applied before Loaded skip this, since the Loaded handler performs the
            // first update.
            if (m_loaded)
            {
                UpdateScale();
                UpdateRotate();
            }
        }

        /// <summary>
        /// Sets the flag first so that property callbacks fired from UpdateScale, UpdateRotate or
        /// the subclass's OnLoaded already see the control as loaded.
        /// </summary>
        private void BaseDashControl_Loaded(object sender, RoutedEventArgs e)
        {
            m_loaded = true;

            UpdateScale();
            UpdateRotate();

            OnLoaded();
        }

        private void BaseDashControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            OnIsVisibleChanged();
        }

        private void HookupActiveScaleChannel()
        {
            // All three must hold: not yet subscribed, a channel is present, and the mode is
            // exactly ChannelValue; otherwise nothing happens and the cached value stays as it
            // was.
            if (!m_activeScaleChannelHookedUp && m_activeScaleChannel != null && ScaleMode == ScaleMode.ChannelValue)
            {
                m_activeScaleChannel.ValueChanged += m_activeScaleChannel_ValueChanged;
                m_activeScaleChannelHookedUp = true;

                // Runs whether or not the control has loaded, because hookup can be reached from
                // the ActiveScaleChannel setter at any time.
                UpdateScale();
            }
        }

        private void UnhookActiveScaleChannel()
        {
            // When the flag is true the channel is non-null, since it is set only together with a
            // non-null channel and the setter unhooks before replacing the field.
            if (m_activeScaleChannelHookedUp)
            {
                m_activeScaleChannel.ValueChanged -= m_activeScaleChannel_ValueChanged;
                m_activeScaleChannelHookedUp = false;
            }
        }

        private void HookupActiveRotateChannel()
        {
            // Same three conditions as for scale, checked against RotateMode.
            if (!m_activeRotateChannelHookedUp && m_activeRotateChannel != null && RotateMode == RotateMode.ChannelValue)
            {
                m_activeRotateChannel.ValueChanged += m_activeRotateChannel_ValueChanged;
                m_activeRotateChannelHookedUp = true;

                // Like scale hookup, this update is not gated by m_loaded.
                UpdateRotate();
            }
        }

        private void UnhookActiveRotateChannel()
        {
            // Checking the flag makes repeated unhooks, e.g. from Dispose after a mode change,
            // harmless.
            if (m_activeRotateChannelHookedUp)
            {
                m_activeRotateChannel.ValueChanged -= m_activeRotateChannel_ValueChanged;
                m_activeRotateChannelHookedUp = false;
            }
        }

        /// <summary>
        /// Reads m_activeScaleChannel rather than sender; a null channel value is ignored, so the
        /// last non-null value stays cached.
        /// </summary>
        private void m_activeScaleChannel_ValueChanged(object sender, EventArgs e)
        {
            if (m_activeScaleChannel.Value.HasValue)
            {
                var newValue = m_activeScaleChannel.Value.Value;
                // Equal values skip the update, so repeated identical readings do not rerender.
                if (newValue != m_activeScaleChannelValue)
                {
                    m_activeScaleChannelValue = newValue;

                    // The cache is updated even if this check fails, so a later switch back to
                    // ChannelValue starts from the latest value.
                    if (ScaleMode == ScaleMode.ChannelValue)
                        UpdateScale();
                }
            }
        }

        private void m_activeRotateChannel_ValueChanged(object sender, EventArgs e)
        {
            // As with scale, a null reading keeps the previous rotation.
            if (m_activeRotateChannel.Value.HasValue)
            {
                var newValue = m_activeRotateChannel.Value.Value;
                if (newValue != m_activeRotateChannelValue)
                {
                    m_activeRotateChannelValue = newValue;

                    // Rotation is re-applied only in ChannelValue mode; in other modes the new
                    // value just waits in the cache.
                    if (RotateMode == RotateMode.ChannelValue)
                        UpdateRotate();
                }
            }
        }

        /// <summary>
        /// Invoked when the dash control has loaded.
        /// </summary>
        protected abstract void OnLoaded();

        /// <summary>
        /// Invoked when the dash control visibility has changed.
        /// </summary>
        protected abstract void OnIsVisibleChanged();

        /// <summary>
        /// Invoked when the dash control's scale has been updated.
        /// </summary>
        protected abstract void UpdateScale();

        /// <summary>
        /// Invoked when the dash control's rotate has been updated.
        /// </summary>
        protected abstract void UpdateRotate();
    }
}
