using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;
namespace Qualefen.UI.Controls
{
    /// <summary>
    /// Provides auto-fading for FrameworkElment objects. This class cannot be
    /// instantiated.
    /// </summary>
    public static class AutoOverlay
    {
        private static readonly TimeSpan HoverEnterThreshold = TimeSpan.FromMilliseconds(100);
        /// <summary>
        /// Delay after the pointer leaves before the hide animation begins.
        /// </summary>
        private static readonly TimeSpan HoverExitThreshold = TimeSpan.FromSeconds(2);
        private static readonly TimeSpan AnimationDuration = TimeSpan.FromMilliseconds(500);
        /// <summary>
        /// Input-free time after which the overlay fades even while the pointer stays over it.
        /// </summary>
        private static readonly TimeSpan MouseInactivityPeriod = TimeSpan.FromSeconds(3);
        /// <summary>
        /// Identifies the Qualefen.UI.Controls.AutoOverlay.VisibleOpacityProperty attached
        /// read-write DependencyProperty.
        /// </summary>
        public static readonly DependencyProperty VisibleOpacityProperty =
            DependencyProperty.RegisterAttached("VisibleOpacity", typeof(double),
                typeof(AutoOverlay),
                    new FrameworkPropertyMetadata(double.MinValue, OnVisibleOpacityChanged));
        /// <summary>
        /// Gets the value of the VisibleOpacity attached DependencyProperty for the specified
        /// DependencyObject.
        /// </summary>
        /// <param name="obj">The DependencyObject whose VisibleOpacity property is wanted.
        /// </param>
        /// <returns>The property's value.</returns>
        public static double GetVisibleOpacity(DependencyObject obj)
        {
            return (double)obj.GetValue(VisibleOpacityProperty);
        }
        /// <summary>
        /// Sets the value of the VisibleOpacity attached DependencyProperty for the specified
        /// DependencyObject.
        /// </summary>
        /// <param name="obj">The DependencyObject whose VisibleOpacity property is set.
        /// </param>
        /// <param name="value">The new value.</param>
        public static void SetVisibleOpacity(DependencyObject obj, double value)
        {
            obj.SetValue(VisibleOpacityProperty, value);
        }
        /// <summary>
        /// Called when the VisibleOpacity property is changed.
        /// </summary>
        /// <param name="d">Control that owns the property being changed.</param>
        /// <param name="e">Arguments describing the change to the property.</param>
        private static void OnVisibleOpacityChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Attaching this property to an object that is not a FrameworkElement throws
            // InvalidCastException here.
            var control = (FrameworkElement)d;
            CreateShowStoryboard(control);
        }
        /// <summary>
        /// Identifies the Qualefen.UI.Controls.AutoOverlay.HiddenOpacityProperty attached
        /// read-write DependencyProperty.
        /// </summary>
        public static readonly DependencyProperty HiddenOpacityProperty =
            DependencyProperty.RegisterAttached("HiddenOpacity", typeof(double),
                typeof(AutoOverlay),
                    new FrameworkPropertyMetadata(double.MinValue, OnHiddenOpacityChanged));
        /// <summary>
        /// Gets the value of the HiddenOpacity attached DependencyProperty for the specified
        /// DependencyObject.
        /// </summary>
        /// <param name="obj">The DependencyObject whose HiddenOpacity property is wanted.
        /// </param>
        /// <returns>The property's value.</returns>
        public static double GetHiddenOpacity(DependencyObject obj)
        {
            return (double)obj.GetValue(HiddenOpacityProperty);
        }
        /// <summary>
        /// Sets the value of the HiddenOpacity attached DependencyProperty for the specified
        /// DependencyObject.
        /// </summary>
        /// <param name="obj">The DependencyObject whose HiddenOpacity property is set.
        /// </param>
        /// <param name="value">The new value.</param>
        public static void SetHiddenOpacity(DependencyObject obj, double value)
        {
            obj.SetValue(HiddenOpacityProperty, value);
        }
        /// <summary>
        /// Called when the HiddenOpacity property is changed.
        /// </summary>
        /// <param name="d">Control that owns the property being changed.</param>
        /// <param name="e">Arguments describing the change to the property.</param>
        private static void OnHiddenOpacityChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Attaching this property to an object that is not a FrameworkElement throws
            // InvalidCastException here.
            var control = (FrameworkElement)d;
            CreateHideStoryboard(control);
            // The control starts at the hidden opacity until the first activity shows it.
            control.Opacity = (double)e.NewValue;
        }
        /// <summary>
        /// Creates a storyboard which shows a control.
        /// </summary>
        /// <param name="control">Control to show.</param>
        private static void CreateShowStoryboard(FrameworkElement control)
        {
            Storyboard storyboard = CreateStoryboard(control, VisibleOpacityProperty, TimeSpan.Zero);
            // Starting the activity clock now makes the first tick after any input fall inside the
            // 3 s window.
            DateTime lastVisibleEventTime = DateTime.Now;
            DispatcherTimer timer = new DispatcherTimer();
            timer.Interval = HoverEnterThreshold;
            KeyEventHandler keyDownHandler = (sender, e) =>
                {
                    lastVisibleEventTime = DateTime.Now;
                    timer.Start();
                };
            control.PreviewKeyDown += keyDownHandler;
            // Baseline position for telling real movement apart from events that repeat the same
            // point.
            Point originalPosition = Mouse.GetPosition(control);
            MouseEventHandler mouseMoveHandler = (sender, e) =>
                {
                    Point newPosition = e.GetPosition(control);
                    // Mouse events that report an unchanged position do not count as activity.
                    // Only real pointer movement restarts the timer.
                    if (newPosition != originalPosition)
                    {
                        lastVisibleEventTime = DateTime.Now;
                        originalPosition = newPosition;
                        timer.Start();
                    }
                };
            MouseButtonEventHandler mouseDownHandler = (sender, e) =>
                {
                    lastVisibleEventTime = DateTime.Now;
                    timer.Start();
                };
            control.PreviewMouseDown += mouseDownHandler;
            control.MouseMove += mouseMoveHandler;
            // Stopping the timer on leave halts the show restarts. This lets the 2 s delayed hide
            // storyboard attached by CreateHideStoryboard take effect.
            MouseEventHandler mouseLeaveHandler = (sender, e) => timer.Stop();
            control.MouseLeave += mouseLeaveHandler;
            timer.Tick += (sender, e) =>
                {
                    // Ticks arrive every 100 ms while active. Within 3 s of the last input each
                    // tick restarts the show animation from the current opacity. The first tick
                    // past 3 s hands over to the hide-until-move chain instead.
                    if (DateTime.Now - lastVisibleEventTime < MouseInactivityPeriod)
                    {
                        storyboard.Begin(control, HandoffBehavior.SnapshotAndReplace);
                    }
                    else
                    {
                        // The handlers of this cycle are removed before hiding. Otherwise pointer movement
                        // would keep refreshing the activity time while the control is hidden.
                        control.MouseMove -= mouseMoveHandler;
                        control.PreviewKeyDown -= keyDownHandler;
                        control.PreviewMouseDown -= mouseDownHandler;
                        control.MouseLeave -= mouseLeaveHandler;
                        timer.Stop();
                        CreateHideUntilMouseMovesStoryboard(control);
                    }
                };
        }
        /// <summary>
        /// Hides a control until the mouse moves.
        /// </summary>
        /// <param name="control">Control to hide.</param>
        private static void CreateHideUntilMouseMovesStoryboard(FrameworkElement control)
        {
            Storyboard hideStoryboard = CreateStoryboard(control, HiddenOpacityProperty, TimeSpan.Zero);
            hideStoryboard.Begin(control, HandoffBehavior.SnapshotAndReplace);
            // Baseline taken when hiding starts. Any move away from it shows the control again.
            Point originalPosition = Mouse.GetPosition(control);
            MouseEventHandler mouseMoveHandler = null;
            mouseMoveHandler = (sender, e) =>
                {
                    Point newPosition = e.GetPosition(control);
                    if (newPosition != originalPosition)
                    {
                        originalPosition = newPosition;
                        // The handler detaches itself on the first real movement, so a single move
                        // starts exactly one new show cycle.
                        control.MouseMove -= mouseMoveHandler;
                        CreateShowStoryboard(control);
                    }
                };
            control.MouseMove += mouseMoveHandler;
        }
        /// <summary>
        /// Creates a storyboard which hides a control.
        /// </summary>
        /// <param name="control">Control to hide.</param>
        private static void CreateHideStoryboard(FrameworkElement control)
        {
            Storyboard storyboard = CreateStoryboard(control, HiddenOpacityProperty, HoverExitThreshold);
            // The hide begins HoverExitThreshold (2 s) after the pointer leaves. Compose lets it
            // follow whatever opacity animation is still running.
            control.MouseLeave += (sender, e) => storyboard.Begin(control, HandoffBehavior.Compose);
        }
        /// <summary>
        /// Creates a fade storyboard for a control.
        /// </summary>
        /// <param name="control">Control whose opacity will be animated.</param>
        /// <param name="targetValue">DependencyProperty to animate.</param>
        /// <param name="beginTime">Time to wait before beginning animation.</param>
        /// <returns>Storyboard to apply the animation.</returns>
        private static Storyboard CreateStoryboard(FrameworkElement control,
            DependencyProperty targetValue, TimeSpan beginTime)
        {
            // From is read once here from the attached property. To follows that property through
            // the binding below.
            var animation = new DoubleAnimation((double)control.GetValue(targetValue), new Duration(AnimationDuration))
            {
                AccelerationRatio = 0.1,
                DecelerationRatio = 0.25,
                BeginTime = beginTime,
            };
            BindingOperations.SetBinding(animation, DoubleAnimation.ToProperty,
                new Binding { Path = new PropertyPath(targetValue), Source = control });
            var storyboard = new Storyboard
            {
                Children =
                {
                    animation
                }
            };
            // The property path has no target object. It applies to the element passed to Begin.
            Storyboard.SetTargetProperty(animation, new PropertyPath("Opacity"));
            return storyboard;
        }
    }
}
