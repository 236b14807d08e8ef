/*
 * Fades a FrameworkElement between two opacities set through the attached VisibleOpacity and
 * HiddenOpacity properties. Setting HiddenOpacity applies that opacity at once and adds a delayed
 * fade back to it when the pointer leaves. Setting VisibleOpacity wires keyboard, button and
 * pointer-move handlers to a polling timer, which fades the element in while there has been recent
 * input and fades it out once input stops. Both fades come from CreateStoryboard, which animates
 * Opacity toward the value of the chosen attached property. The per-element state lives in
 * closures captured by those handlers, not in static fields.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace Qualefen.UI.AttachedProperties
{
    public static class AutoOverlay
    {
        /// <summary>
        /// The default is double.MinValue, so the change callback, which wires up the handlers,
        /// runs on the first assignment of any ordinary opacity.
        /// </summary>
        public static readonly DependencyProperty VisibleOpacityProperty =
            DependencyProperty.RegisterAttached("VisibleOpacity", typeof(double), typeof(AutoOverlay),
                new FrameworkPropertyMetadata(double.MinValue, OnVisibleOpacityChanged));

        public static readonly DependencyProperty HiddenOpacityProperty =
            DependencyProperty.RegisterAttached("HiddenOpacity", typeof(double), typeof(AutoOverlay),
                new FrameworkPropertyMetadata(double.MinValue, OnHiddenOpacityChanged));

        /// <summary>
        /// Poll interval of the activity timer: the first check runs about 100 ms after an input
        /// event, then every 100 ms while the timer runs.
        /// </summary>
        private static readonly TimeSpan HoverEnterThreshold = TimeSpan.FromMilliseconds(100);
        /// <summary>
        /// Used as the BeginTime of the mouse-leave fade, so that fade starts 2 s after the pointer
        /// leaves.
        /// </summary>
        private static readonly TimeSpan HoverExitThreshold = TimeSpan.FromSeconds(2);

        private static readonly TimeSpan AnimationDuration = TimeSpan.FromMilliseconds(500);
        /// <summary>
        /// Once the last input is older than this, the next timer tick fades the element out and
        /// stops polling.
        /// </summary>
        private static readonly TimeSpan MouseInactivityPeriod = TimeSpan.FromSeconds(3);

        public static double GetVisibleOpacity(DependencyObject obj)
        {
            {
                if (obj is null)
                    throw new ArgumentNullException(nameof(obj));
            }

            return (double)obj.GetValue(VisibleOpacityProperty);
        }

        public static void SetVisibleOpacity(DependencyObject obj, double value)
        {
            if (obj == null)
                throw new ArgumentNullException(nameof(obj));

            obj.SetValue(VisibleOpacityProperty, value);
        }

        private static void OnVisibleOpacityChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The cast throws InvalidCastException if the property is attached to something that
            // is not a FrameworkElement.
            var control = (FrameworkElement)d;

            CreateShowStoryboard(control);
        }

        public static double GetHiddenOpacity(DependencyObject obj)
        {
            {
                if (obj is null)
                    throw new ArgumentNullException(nameof(obj));
            }

            return (double)obj.GetValue(HiddenOpacityProperty);
        }

        public static void SetHiddenOpacity(DependencyObject obj, double value)
        {
            if (obj == null)
                throw new ArgumentNullException(nameof(obj));

            obj.SetValue(HiddenOpacityProperty, value);
        }

        private static void OnHiddenOpacityChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (FrameworkElement)d;

            CreateHideStoryboard(control);

            // Sets Opacity directly so the element shows the hidden value before any animation has
            // run.
            control.Opacity = (double)e.NewValue;
        }

        private static void CreateShowStoryboard(FrameworkElement control)
        {
            var storyboard = CreateStoryboard(control, VisibleOpacityProperty, TimeSpan.Zero);
            var hideStoryboard = CreateStoryboard(control, HiddenOpacityProperty, TimeSpan.Zero);
            // lastVisibleEventTime, originalPosition and timer are captured by the handlers below,
            // so each element gets its own copies of them.
            var lastVisibleEventTime = DateTime.Now;
            var timer = new DispatcherTimer() { Interval = HoverEnterThreshold };
            control.PreviewKeyDown += (sender, e) =>
            {
                lastVisibleEventTime = DateTime.Now;
                timer.Start();
            };

            // Kept so that a MouseMove raised without any real change of position does not count
            // as input.
            var originalPosition = Mouse.GetPosition(control);
            MouseEventHandler? mouseMoveHandler = (sender, e) =>
             {
                 var position = e.GetPosition(control);

                 if (position != originalPosition)
                 {
                     lastVisibleEventTime = DateTime.Now;
                     originalPosition = position;
                     timer.Start();
                 }
             };

            control.PreviewMouseDown += (sender, e) =>
             {
                 lastVisibleEventTime = DateTime.Now;
                 timer.Start();
             };

            control.MouseMove += mouseMoveHandler;

            // Stopping here means no further tick fades the element in or out after the pointer
            // has left.
            control.MouseLeave += (sender, e) =>
             {
                 timer.Stop();
             };

            timer.Tick += (sender, e) =>
             {
                 // Example: a move at t = 0 starts the timer, and ticks at 0.1 s, 0.2 s and so on
                 // keep beginning the show fade until the first tick at or after 3 s takes the
                 // else branch.
                 if ((DateTime.Now - lastVisibleEventTime) < MouseInactivityPeriod)
                 {
                     // SnapshotAndReplace replaces whatever opacity animation is running,
                     // including a hide fade that is still in progress.
                     storyboard.Begin(control, HandoffBehavior.SnapshotAndReplace);
                 }
                 else
                 {
                     // All handlers stay attached. The pointer position is recorded so only an
                     // actual move, key or button press restarts this timer and shows the overlay.
                     timer.Stop();
                     originalPosition = Mouse.GetPosition(control);
                     hideStoryboard.Begin(control, HandoffBehavior.SnapshotAndReplace);
                 }
             };
        }

        private static void CreateHideStoryboard(FrameworkElement control)
        {
            var storyboard = CreateStoryboard(control, HiddenOpacityProperty, HoverExitThreshold);

            control.MouseLeave += (sender, e) =>
             {
                 // Compose adds this animation alongside any running one instead of replacing it.
                 storyboard.Begin(control, HandoffBehavior.Compose);
             };
        }

        private static Storyboard CreateStoryboard(FrameworkElement control, DependencyProperty targetValue, TimeSpan beginTime)
        {
            // From is the attached property's value at the moment the storyboard is built, while
            // To is bound below to the same property on the control; the ratios ease the 500 ms
            // fade in over its first tenth and out over its last quarter.
            var doubleAnimation = new DoubleAnimation((double)control.GetValue(targetValue), new Duration(AnimationDuration))
            {
                AccelerationRatio = 0.1,
                DecelerationRatio = 0.25,
                BeginTime = beginTime
            };

            BindingOperations.SetBinding(doubleAnimation, DoubleAnimation.ToProperty, new Binding()
            {
                Path = new PropertyPath(targetValue),
                Source = control
            });

            // Only the target property is set here, because Begin(control, ...) supplies the
            // control as the target.
            Storyboard.SetTargetProperty(doubleAnimation, new PropertyPath(nameof(UIElement.Opacity)));

            var storyboard = new Storyboard
            {
                Children = { doubleAnimation }
            };

            return storyboard;
        }
    }
}
