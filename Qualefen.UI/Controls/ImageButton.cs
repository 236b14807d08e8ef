/*
 * A button that draws a Geometry image and exposes per-state brushes (disabled, hover, pressed,
 * focused) for its theme template to bind to. The static constructor registers every dependency
 * property and points DefaultStyleKey at ImageButton, so the ImageButton theme style supplies the
 * template. OnApplyTemplate caches the PART_Border and PART_Background borders. SetCornerRadius
 * then gives both borders one corner radius: zero when IsRounded is false, otherwise half the
 * border's shorter side. It runs when IsRounded changes and on every render-size change, because
 * the radius depends on the laid-out size.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Qualefen.UI.Controls
{
    /// <summary>
    /// The names declared here are the same constants that OnApplyTemplate looks up, so the
    /// template contract and the lookup cannot drift apart.
    /// </summary>
    [TemplatePart(Name = PART_Border, Type = typeof(Border))]
    [TemplatePart(Name = PART_Background, Type = typeof(Border))]
    public class ImageButton : Button
    {
        public static readonly DependencyProperty ImageDataProperty;

        public Geometry ImageData
        {
            get { return (Geometry)GetValue(ImageDataProperty); }
            set { SetValue(ImageDataProperty, value); }
        }

        /// <summary>
        /// Registered with plain PropertyMetadata and a default of 0.0, so changing it sets no
        /// layout or render flags of its own.
        /// </summary>
        public static readonly DependencyProperty ImageStrokeThicknessProperty;

        public double ImageStrokeThickness
        {
            get { return (double)GetValue(ImageStrokeThicknessProperty); }
            set { SetValue(ImageStrokeThicknessProperty, value); }
        }

        public static readonly DependencyProperty FillImageProperty;

        public bool FillImage
        {
            get { return (bool)GetValue(FillImageProperty); }
            set { SetValue(FillImageProperty, value); }
        }

        public static readonly DependencyProperty StrokeImageProperty;

        public bool StrokeImage
        {
            get { return (bool)GetValue(StrokeImageProperty); }
            set { SetValue(StrokeImageProperty, value); }
        }

        /// <summary>
        /// Registered with AffectsMeasure, so choosing another ImageButtonSize makes the control
        /// measure itself again.
        /// </summary>
        public static readonly DependencyProperty SizeProperty;

        public ImageButtonSize Size
        {
            get { return (ImageButtonSize)GetValue(SizeProperty); }
            set { SetValue(SizeProperty, value); }
        }  

        public static readonly DependencyProperty IsRoundedProperty;

        /// <summary>
        /// Determines if the shape of the button should be round or rectangular.
        /// </summary>
        public bool IsRounded
        {
            get { return (bool)GetValue(IsRoundedProperty); }
            set { SetValue(IsRoundedProperty, value); }
        }

        public static readonly DependencyProperty ShowBorderProperty;

        /// <summary>
        /// Determines if a border should be shown around the button.
        /// </summary>
        public bool ShowBorder
        {
            get { return (bool)GetValue(ShowBorderProperty); }
            set { SetValue(ShowBorderProperty, value); }
        }        

        /// <summary>
        /// The brush properties below default to system colours. Pressed and focused borders
        /// default to Transparent, so by default only hover outlines the button.
        /// </summary>
        public static readonly DependencyProperty DisabledForegroundProperty;

        public Brush DisabledForeground
        {
            get { return (Brush)GetValue(DisabledForegroundProperty); }
            set { SetValue(DisabledForegroundProperty, value); }
        }

        public static readonly DependencyProperty HoverBackgroundProperty;

        public Brush HoverBackground
        {
            get { return (Brush)GetValue(HoverBackgroundProperty); }
            set { SetValue(HoverBackgroundProperty, value); }
        }

        public static readonly DependencyProperty HoverForegroundProperty;

        public Brush HoverForeground
        {
            get { return (Brush)GetValue(HoverForegroundProperty); }
            set { SetValue(HoverForegroundProperty, value); }
        }

        public static readonly DependencyProperty HoverBorderBrushProperty;

        public Brush HoverBorderBrush
        {
            get { return (Brush)GetValue(HoverBorderBrushProperty); }
            set { SetValue(HoverBorderBrushProperty, value); }
        }

        public static readonly DependencyProperty PressedBackgroundProperty;

        public Brush PressedBackground
        {
            get { return (Brush)GetValue(PressedBackgroundProperty); }
            set { SetValue(PressedBackgroundProperty, value); }
        }

        public static readonly DependencyProperty PressedForegroundProperty;

        public Brush PressedForeground
        {
            get { return (Brush)GetValue(PressedForegroundProperty); }
            set { SetValue(PressedForegroundProperty, value); }
        }

        public static readonly DependencyProperty PressedBorderBrushProperty;

        public Brush PressedBorderBrush
        {
            get { return (Brush)GetValue(PressedBorderBrushProperty); }
            set { SetValue(PressedBorderBrushProperty, value); }
        }

        public static readonly DependencyProperty FocusedBackgroundProperty;

        public Brush FocusedBackground
        {
            get { return (Brush)GetValue(FocusedBackgroundProperty); }
            set { SetValue(FocusedBackgroundProperty, value); }
        }

        public static readonly DependencyProperty FocusedForegroundProperty;

        public Brush FocusedForeground
        {
            get { return (Brush)GetValue(FocusedForegroundProperty); }
            set { SetValue(FocusedForegroundProperty, value); }
        }

        public static readonly DependencyProperty FocusedBorderBrushProperty;

        public Brush FocusedBorderBrush
        {
            get { return (Brush)GetValue(FocusedBorderBrushProperty); }
            set { SetValue(FocusedBorderBrushProperty, value); }
        }

        /// <summary>
        /// Both fields stay null until OnApplyTemplate has run. Until then SetCornerRadius returns
        /// without doing anything.
        /// </summary>
        private Border m_partBorder;
        private Border m_partBackground;

        /// <summary>
        /// These must match the x:Name values of the Border elements in the control template.
        /// </summary>
        private const string PART_Border = "PART_Border";
        private const string PART_Background = "PART_Background";

        static ImageButton()
        {
            // SubPropertiesDoNotAffectRender means changes inside the Geometry do not trigger a
            // re-render. Only assigning a different instance does.
            ImageDataProperty = DependencyProperty.Register("ImageData", typeof(Geometry), typeof(ImageButton), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.SubPropertiesDoNotAffectRender));
            ImageStrokeThicknessProperty = DependencyProperty.Register("ImageStrokeThickness", typeof(double), typeof(ImageButton), new PropertyMetadata(0.0));
            // By default the image is filled and not stroked.
            FillImageProperty = DependencyProperty.Register("FillImage", typeof(bool), typeof(ImageButton), new PropertyMetadata(true));
            StrokeImageProperty = DependencyProperty.Register("StrokeImage", typeof(bool), typeof(ImageButton), new PropertyMetadata(false));
            SizeProperty = DependencyProperty.Register("Size", typeof(ImageButtonSize), typeof(ImageButton), new FrameworkPropertyMetadata(ImageButtonSize.Default, FrameworkPropertyMetadataOptions.AffectsMeasure));
            // The change callback recomputes the corners immediately, rather than waiting for the
            // next resize.
            IsRoundedProperty = DependencyProperty.Register("IsRounded", typeof(bool), typeof(ImageButton), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender, OnIsRoundedChanged));
            ShowBorderProperty = DependencyProperty.Register("ShowBorder", typeof(bool), typeof(ImageButton), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender));
            DisabledForegroundProperty = DependencyProperty.Register("DisabledForeground", typeof(Brush), typeof(ImageButton), new FrameworkPropertyMetadata(SystemColors.GrayTextBrush, FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.SubPropertiesDoNotAffectRender));
            HoverBackgroundProperty = DependencyProperty.Register("HoverBackground", typeof(Brush), typeof(ImageButton), new FrameworkPropertyMetadata(SystemColors.ControlDarkBrush, FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.SubPropertiesDoNotAffectRender));
            HoverForegroundProperty = DependencyProperty.Register("HoverForeground", typeof(Brush), typeof(ImageButton), new FrameworkPropertyMetadata(SystemColors.ControlTextBrush, FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.SubPropertiesDoNotAffectRender));
            HoverBorderBrushProperty = DependencyProperty.Register("HoverBorderBrush", typeof(Brush), typeof(ImageButton), new FrameworkPropertyMetadata(SystemColors.HotTrackBrush, FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.SubPropertiesDoNotAffectRender));
            PressedBackgroundProperty = DependencyProperty.Register("PressedBackground", typeof(Brush), typeof(ImageButton), new FrameworkPropertyMetadata(SystemColors.ControlBrush, FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.SubPropertiesDoNotAffectRender));
            PressedForegroundProperty = DependencyProperty.Register("PressedForeground", typeof(Brush), typeof(ImageButton), new FrameworkPropertyMetadata(SystemColors.ControlTextBrush, FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.SubPropertiesDoNotAffectRender));
            PressedBorderBrushProperty = DependencyProperty.Register("PressedBorderBrush", typeof(Brush), typeof(ImageButton), new FrameworkPropertyMetadata(Brushes.Transparent, FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.SubPropertiesDoNotAffectRender));
            FocusedBackgroundProperty = DependencyProperty.Register("FocusedBackground", typeof(Brush), typeof(ImageButton), new FrameworkPropertyMetadata(SystemColors.ControlBrush, FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.SubPropertiesDoNotAffectRender));
            FocusedForegroundProperty = DependencyProperty.Register("FocusedForeground", typeof(Brush), typeof(ImageButton), new FrameworkPropertyMetadata(SystemColors.ControlTextBrush, FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.SubPropertiesDoNotAffectRender));
            FocusedBorderBrushProperty = DependencyProperty.Register("FocusedBorderBrush", typeof(Brush), typeof(ImageButton), new FrameworkPropertyMetadata(Brushes.Transparent, FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.SubPropertiesDoNotAffectRender));

            // Without this override the control would pick up the plain Button style instead of
            // its own template.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ImageButton), new FrameworkPropertyMetadata(typeof(ImageButton)));
        }

        /// <summary>
        /// Static because dependency-property callbacks are shared. The instance arrives as d and
        /// is cast back to ImageButton.
        /// </summary>
        private static void OnIsRoundedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ImageButton)d).SetCornerRadius();
        }

        /// <summary>
        /// ActualWidth and ActualHeight only change after a size change, so the radius is
        /// recomputed here to keep a rounded button round as it resizes.
        /// </summary>
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);

            SetCornerRadius();
        }

        /// <summary>
        /// Works on the border's laid-out size, so it gives a meaningful radius only after layout.
        /// </summary>
        private void SetCornerRadius()
        {
            if (m_partBorder != null)
            {
                double radius = 0;

                if (this.IsRounded)
                {
                    // Example: a border 24 high and 40 wide gets radius min(24, 40) / 2 = 12,
                    // making the ends semicircles. A 30 by 30 border gets 15, which makes it a
                    // circle.
                    double height = m_partBorder.ActualHeight;
                    double width = m_partBorder.ActualWidth;

                    // If only one dimension is NaN, half of the other is used. If both are NaN,
                    // radius stays 0.
                    if (double.IsNaN(height))
                    {
                        if (!double.IsNaN(width))
                        {
                            radius = width / 2;
                        }
                    }
                    else if (double.IsNaN(width))
                    {
                        if (!double.IsNaN(height))
                        {
                            radius = height / 2;
                        }
                    }
                    else
                    {
                        // Using the shorter side keeps the radius from exceeding half of either
                        // dimension.
                        radius = Math.Min(height, width) / 2;
                    }
                }

                // The same radius goes to both borders, so the background's corners match the
                // outline.
                m_partBorder.CornerRadius = new CornerRadius(radius);
                m_partBackground.CornerRadius = new CornerRadius(radius);
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // FindName returns null when a part is absent. That null passes through the cast, and
            // SetCornerRadius then skips its work. An element of another type under that name
            // makes the cast throw. Corners are not set here; they are set on the next size change
            // or IsRounded change.
            m_partBorder = (Border)Template.FindName(PART_Border, this);
            m_partBackground = (Border)Template.FindName(PART_Background, this);
        }
    }
}
