using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Shapes;

namespace DordaVio.Icd.Controls
{
  /// <summary>
  /// Rectangle control
  /// </summary>
  [SuppressMessage(
    "Microsoft.Maintainability", 
    "CA1506:AvoidExcessiveClassCoupling", 
    Justification = "Requires reference to System.Windows for rendering")]
  public partial class RectangleControl
  {
    /// <summary>
    /// Default stroke thickness
    /// </summary>
    public const double DefaultStrokeThickness = 2.0;

    /// <summary>
    /// Default stroke color
    /// </summary>
    public static readonly Color DefaultStroke = Colors.Gray;

    /// <summary>
    /// Default fill color
    /// </summary>
    public static readonly Color DefaultFill = Colors.Transparent;

    /// <summary>
    /// Default stroke name
    /// </summary>
    public const string DefaultStrokeName = nameof(Colors.Gray);

    /// <summary>
    /// Default fill name
    /// </summary>
    public const string DefaultFillName = nameof(Colors.Transparent);

    /// <summary>
    /// Default radius x
    /// </summary>
    public const double DefaultRadiusX = 0.0;

    /// <summary>
    /// Default radius y
    /// </summary>
    public const double DefaultRadiusY = 0.0;

    /// <summary>
    /// The stroke thickness property
    /// </summary>
    public static DependencyProperty StrokeThicknessProperty = DependencyProperty.Register(
        nameof(StrokeThickness), 
        typeof(double), 
        typeof(RectangleControl), 
        new PropertyMetadata(
          DefaultStrokeThickness, 
          OnStrokeThicknessPropertyChanged));

    /// <summary>
    /// The stroke property
    /// </summary>
    public static DependencyProperty StrokeProperty = DependencyProperty.Register(
        nameof(Stroke), 
        typeof(Color), 
        typeof(RectangleControl), 
        new PropertyMetadata(DefaultStroke, OnStrokePropertyChanged));

    /// <summary>
    /// The stroke source property
    /// </summary>
    public static DependencyProperty StrokeSourceProperty = DependencyProperty.Register(
        nameof(StrokeSource), 
        typeof(ColorSource), 
        typeof(RectangleControl), 
        new PropertyMetadata(null, OnStrokeSourcePropertyChanged));

    /// <summary>
    /// The fill property
    /// </summary>
    public static DependencyProperty FillProperty = DependencyProperty.Register(
        nameof(Fill), 
        typeof(Color), 
        typeof(RectangleControl), 
        new PropertyMetadata(DefaultFill, OnFillPropertyChanged));

    /// <summary>
    /// The fill source property
    /// </summary>
    public static DependencyProperty FillSourceProperty = DependencyProperty.Register(
        nameof(FillSource), 
        typeof(ColorSource), 
        typeof(RectangleControl), 
        new PropertyMetadata(null, OnFillSourcePropertyChanged));

    /// <summary>
    /// The radius X property
    /// </summary>
    public static DependencyProperty RadiusXProperty = DependencyProperty.Register(
        nameof(RadiusX), 
        typeof(double), 
        typeof(RectangleControl),
        new PropertyMetadata(
          DefaultRadiusX,
          OnRadiusXPropertyChanged));

    /// <summary>
    /// The radius Y property
    /// </summary>
    public static DependencyProperty RadiusYProperty = DependencyProperty.Register(
        nameof(RadiusY), 
        typeof(double), 
        typeof(RectangleControl),
        new PropertyMetadata(
          DefaultRadiusY,
          OnRadiusYPropertyChanged));

    /// <summary>
    /// The description property
    /// </summary>
    public static DependencyProperty DescriptionProperty = DependencyProperty.Register(
      nameof(Description),
      typeof(string),
      typeof(RectangleControl),
      new PropertyMetadata(string.Empty, OnDescriptionPropertyChanged));

    /// <summary>
    /// Loaded?
    /// </summary>
    private bool m_loaded;

    /// <summary>
    /// The rectangle
    /// </summary>
    private Rectangle m_rectangle;

    /// <summary>
    /// The fill source
    /// </summary>
    private ColorSource m_fillSource;

    /// <summary>
    /// The stroke source
    /// </summary>
    private ColorSource m_strokeSource;

    /// <summary>
    /// Initializes a new instance of the RectangleControl class
    /// </summary>
    public RectangleControl()
    {
      ResourceLoader.Load();
      InitializeComponent();
    }

    #region Properties

    /// <summary>
    /// Gets or sets the stroke thickness
    /// </summary>
    [Category("Toolset  - Layout")]
    [Description("The stroke thickness")]
    public double StrokeThickness
    {
      get
      {
        return (double)GetValue(StrokeThicknessProperty);
      }

      set
      {
        this.SetValue(StrokeThicknessProperty, value);
      }
    }

    /// <summary>
    /// Gets or sets the stroke
    /// </summary>
    [Category("Toolset  - Layout")]
    [Description("The stroke")]
    public Color Stroke
    {
      get
      {
        // With a source attached, the stored color is only the fallback passed to the source. WPF
        // bindings read the stored value directly and do not go through this getter.
        Color result = (Color)GetValue(StrokeProperty);

        if (m_strokeSource != null)
        {
          // No channel is passed, so the color comes from the source's own state.
          IChannel channelNotNeeded = null;
          result = m_strokeSource.GetColor(result, channelNotNeeded);
        }

        return result;
      }

      set
      {
        this.SetValue(StrokeProperty, value);
      }
    }

    /// <summary>
    /// Gets or sets the source of stroke color
    /// </summary>
    [Category("Toolset  - Layout")]
    [Description("The source of the stroke color")]
    public ColorSource StrokeSource
    {
      get
      {
        return (ColorSource)GetValue(StrokeSourceProperty);
      }

      set
      {
        this.SetValue(StrokeSourceProperty, value);
      }
    }

    /// <summary>
    /// Gets or sets the fill
    /// </summary>
    [Category("Toolset  - Layout")]
    [Description("The fill")]
    public Color Fill
    {
      get
      {
        // As with Stroke, the source takes precedence over the stored Fill color when one is
        // attached.
        Color result = (Color)GetValue(FillProperty);

        if (m_fillSource != null)
        {
          IChannel channelNotNeeded = null;
          result = m_fillSource.GetColor(result, channelNotNeeded);
        }

        return result;
      }

      set
      {
        this.SetValue(FillProperty, value);
      }
    }

    /// <summary>
    /// Gets or sets the source of fill color
    /// </summary>
    [Category("Toolset  - Layout")]
    [Description("The source of the fill color")]
    public ColorSource FillSource
    {
      get
      {
        return (ColorSource)GetValue(FillSourceProperty);
      }

      set
      {
        this.SetValue(FillSourceProperty, value);
      }
    }

    /// <summary>
    /// Gets or sets the corner radius in X
    /// </summary>
    [Category("Toolset  - Layout")]
    [Description("The corner radius in X")]
    public double RadiusX
    {
      get
      {
        return (double)GetValue(RadiusXProperty);
      }

      set
      {
        this.SetValue(RadiusXProperty, value);
      }
    }

    /// <summary>
    /// Gets or sets the corner radius in Y
    /// </summary>
    [Category("Toolset  - Layout")]
    [Description("The corner radius in Y")]
    public double RadiusY
    {
      get
      {
        return (double)GetValue(RadiusYProperty);
      }
      set
      {
        this.SetValue(RadiusYProperty, value);
      }
    }

    /// <summary>
    /// Gets or sets the description. Not used in UI.
    /// </summary>
    [Category("Toolset - Data")]
    [Description("Describes the control usage")]
    public string Description
    {
      get
      {
        return (string)GetValue(DescriptionProperty);
      }
      set
      {
        this.SetValue(DescriptionProperty, value);
      }
    }

    /// <summary>
    /// Gets the channel consumers of this control, including
    /// the fill and stroke color sources.
    /// </summary>
    public override IEnumerable<IChannelConsumer> ChannelConsumers
    {
      get
      {
        // Base consumers come first, then the fill source and then the stroke source. An absent
        // source is skipped, so the sequence can be empty only if the base yields nothing.
        foreach (var item in base.ChannelConsumers)
        {
          yield return item;
        }

        if (m_fillSource != null)
        {
          yield return m_fillSource;
        }

        if (m_strokeSource != null)
        {
          yield return m_strokeSource;
        }
      }
    }

    #endregion

    /// <summary>
    /// Called when the visibility has changed
    /// </summary>
    protected override void OnIsVisibleChanged()
    {
    }

    /// <summary>
    /// Called after loading
    /// </summary>
    protected override void OnLoaded()
    {
      this.m_rectangle = (Rectangle)Content;
      // The flag must be set before UpdateRectangle, since every update it makes is guarded by it.
      m_loaded = true;
      UpdateRectangle();
    }

    /// <summary>
    /// Called when the content has been changed
    /// </summary>
    /// <param name="oldContent">
    /// The old content
    /// </param>
    /// <param name="newContent">
    /// The content
    /// </param>
    protected override void OnContentChanged(object oldContent, object newContent)
    {
      base.OnContentChanged(oldContent, newContent);
      // The new content must be a Rectangle or null; any other type makes this cast throw.
      this.m_rectangle = (Rectangle)newContent;
      UpdateRectangle();
    }

    /// <summary>
    /// Update the rectangle value to the root elements if needed
    /// </summary>
    private void UpdateRectangle()
    {
      // m_rectangle is only assigned once loading has started. Every update is skipped until then,
      // and OnLoaded replays them all in one pass.
      if (m_loaded)
      {
        // Each step either copies the value the rectangle already has into an unset setup element,
        // or applies this control's value to the rectangle. The two never both happen for one
        // property.
        if (!UpdateSetupElementIfNotSet(StrokeThicknessProperty, this.m_rectangle.StrokeThickness))
        {
          m_rectangle.StrokeThickness = StrokeThickness;
        }

        SolidColorBrush cb = this.m_rectangle.Stroke as SolidColorBrush;
        // A stroke that is not a SolidColorBrush, including none at all, is reported to the setup
        // element as DefaultStroke.
        if (!UpdateSetupElementIfNotSet(StrokeProperty, cb != null ? cb.Color : DefaultStroke))
        {
          UpdateStroke();
        }

        SolidColorBrush fb = this.m_rectangle.Fill as SolidColorBrush;
        if (!UpdateSetupElementIfNotSet(FillProperty, fb != null ? fb.Color : DefaultFill))
        {
          UpdateFill();
        }

        if (!UpdateSetupElementIfNotSet(RadiusXProperty, this.m_rectangle.RadiusX))
        {
          m_rectangle.RadiusX = RadiusX;
        }

        if (!UpdateSetupElementIfNotSet(RadiusYProperty, this.m_rectangle.RadiusY))
        {
          m_rectangle.RadiusY = RadiusY;
        }
      }
    }

    /// <summary>
    /// Update the given tool set property to the value set on the setup element
    /// if it has been not already been set as a channel binding or custom color 
    /// source.
    /// </summary>
    /// <param name="property">
    /// The property
    /// </param>
    /// <param name="value">
    /// The value
    /// </param>
    /// <returns>
    /// The <see cref="bool"/>.
    /// </returns>
    private bool UpdateSetupElementIfNotSet(DependencyProperty property, object value)
    {
      // Returns true only when it has written the rectangle's current value into the setup
      // element. In that case the caller keeps the rectangle as it is and skips applying this
      // control's own value. It returns false when the property has no local binding, when the
      // source is not yet resolved, or when the source has neither companion property.
      bool result = false;

      // Only a binding set locally on this control is seen here. A plain value, or a binding that
      // comes from a style, is not a BindingExpression, so no setup element is updated.
      BindingExpression be = ReadLocalValue(property) as BindingExpression;

      if (be != null)
      {
        // ResolvedSource stays null until the binding has resolved, for example while the data
        // context is not set. Nothing is pushed then.
        if (be.ResolvedSource != null)
        {
          // This is a binding
          object resolved = be.ResolvedSource;
          Type resolvedType = resolved.GetType();

          // Check for "Set" property
          PropertyInfo setPi = resolvedType.GetProperty(be.ResolvedSourcePropertyName + "Set");

          if (setPi != null)
          {
            // The Set companion must be a bool. Any other type, or a null value, makes this cast
            // throw. Once the flag is true, the setup element's value wins and is never
            // overwritten from here.
            if (!(bool)setPi.GetValue(resolved))
            {
              result = true;
              Type type = resolved.GetType();
              type.GetProperty(be.ResolvedSourcePropertyName).SetValue(
                resolved, 
                value);
            }
          }
          else
          {
            // Check for color source
            PropertyInfo pi = resolvedType.GetProperty(be.ResolvedSourcePropertyName + "ColorSource");

            // This is only checked when there is no Set companion. The source must then expose,
            // for example, FillColorSource next to Fill.
            if (pi != null)
            {
              ColorSource cs = (ColorSource)pi.GetValue(resolved);

              // The rectangle's value is written to the setup element only when that color source
              // is of type Default.
              if (cs.ColorSourceType == ColorSourceType.Default)
              {
                result = true;
                Type type = resolved.GetType();
                type.GetProperty(be.ResolvedSourcePropertyName).SetValue(
                  resolved, 
                  value);
              }
            }
          }
        }
      }

      return result;
    }

    /// <summary>
    /// Update the control scale
    /// </summary>
    protected override void UpdateScale()
    {
      // Scale is a percentage, so 150 gives a factor of 1.5. The same factor on both axes keeps
      // the aspect ratio.
      double s = Scale / 100.0;
      LayoutScale.ScaleX = s;
      LayoutScale.ScaleY = s;
    }

    /// <summary>
    /// Update the control rotation
    /// </summary>
    protected override void UpdateRotate()
    {
      // RotateTransform takes the angle in degrees.
      LayoutRotate.Angle = Rotate;
    }

    /// <summary>
    /// Called when the stroke thickness property has changed
    /// </summary>
    /// <param name="obj">
    /// The object
    /// </param>
    /// <param name="args">
    /// The arguments
    /// </param>
    private static void OnStrokeThicknessPropertyChanged(
      DependencyObject obj, 
      DependencyPropertyChangedEventArgs args)
    {
      RectangleControl control = (RectangleControl)obj;
      control.OnStrokeThicknessPropertyChanged(args);
    }

    /// <summary>
    /// Called when the stroke thickness property has changed
    /// </summary>
    /// <param name="args">
    /// The arguments
    /// </param>
    private void OnStrokeThicknessPropertyChanged(DependencyPropertyChangedEventArgs args)
    {
      // Changes made before loading are not lost. UpdateRectangle applies the current value once
      // loaded, unless the setup element takes the rectangle's value instead.
      if (m_loaded)
      {
        this.m_rectangle.StrokeThickness = StrokeThickness;
      }
    }

    /// <summary>
    /// Called when the stroke property has changed
    /// </summary>
    /// <param name="obj">
    /// The object
    /// </param>
    /// <param name="args">
    /// The arguments
    /// </param>
    private static void OnStrokePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
    {
      RectangleControl control = (RectangleControl)obj;
      control.OnStrokePropertyChanged(args);
    }

    /// <summary>
    /// Called when the stroke property has changed
    /// </summary>
    /// <param name="args">
    /// The arguments
    /// </param>
    private void OnStrokePropertyChanged(DependencyPropertyChangedEventArgs args)
    {
      // UpdateStroke only applies the stroke source, so changing Stroke alone does not alter the
      // rectangle's brush.
      UpdateStroke();
    }

    /// <summary>
    /// Called when the stroke source property has changed
    /// </summary>
    /// <param name="obj">
    /// The object
    /// </param>
    /// <param name="args">
    /// The arguments
    /// </param>
    private static void OnStrokeSourcePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
    {
      RectangleControl control = (RectangleControl)obj;
      control.OnStrokeSourcePropertyChanged(args);
    }

    /// <summary>
    /// Called when the stroke source property has changed
    /// </summary>
    /// <param name="args">
    /// The arguments
    /// </param>
    private void OnStrokeSourcePropertyChanged(DependencyPropertyChangedEventArgs args)
    {
      // Detaching from the old source stops it from updating this control. It also stops the old
      // source from keeping this control referenced through its event.
      if (m_strokeSource != null)
      {
        m_strokeSource.ColorChanged -= m_strokeSource_ColorChanged;
      }

      // The field mirrors StrokeSource. Getters, ChannelConsumers and the update methods read the
      // field.
      m_strokeSource = StrokeSource;

      if (m_strokeSource != null)
      {
        m_strokeSource.ColorChanged += m_strokeSource_ColorChanged;
      }

      UpdateStroke();
    }

    /// <summary>
    /// Called when the stroke source has changed
    /// </summary>
    /// <param name="sender">The sender</param>
    /// <param name="e">The arguments</param>
    private void m_strokeSource_ColorChanged(object sender, EventArgs e)
    {
      // A color change inside the attached source is reapplied at once, but only after loading.
      UpdateStroke();
    }

    /// <summary>
    /// Update the control value
    /// </summary>
    private void UpdateStroke()
    {
      if (m_loaded)
      {
        // Without a color source, or with one of type Default, the rectangle's Stroke is set to
        // UnsetValue. The control's own Stroke color is not used in that case.
        object value = DependencyProperty.UnsetValue;
        if (m_strokeSource != null)
        {
          switch (m_strokeSource.ColorSourceType)
          {
            case ColorSourceType.Default:
              break;

            // Fixed, Channel and ChannelValue sources all supply their brush directly.
            case ColorSourceType.Fixed:
            case ColorSourceType.Channel:
            case ColorSourceType.ChannelValue:
              value = m_strokeSource.Brush;
              break;

            case ColorSourceType.None:
              value = Brushes.Transparent;
              break;

            // Gradient is not supported here. It throws, and so does any value outside the enum.
            case ColorSourceType.Gradient:
            default:
              // throw
              throw new UnexpectedEnumValueException(
                nameof(m_strokeSource) + "." + nameof(m_strokeSource.ColorSourceType),
                (int)m_strokeSource.ColorSourceType,
                typeof(ColorSourceType));
          }
        }

        // SetCurrentValue changes the effective value without replacing a binding or local value
        // already set on the rectangle.
        m_rectangle.SetCurrentValue(Shape.StrokeProperty, value);
      }
    }

    /// <summary>
    /// Called when the fill property has changed
    /// </summary>
    /// <param name="obj">
    /// The object
    /// </param>
    /// <param name="args">
    /// The arguments
    /// </param>
    private static void OnFillPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
    {
      RectangleControl control = (RectangleControl)obj;
      control.OnFillPropertyChanged(args);
    }

    /// <summary>
    /// Called when the fill property has changed
    /// </summary>
    /// <param name="args">
    /// The arguments
    /// </param>
    private void OnFillPropertyChanged(DependencyPropertyChangedEventArgs args)
    {
      // As with Stroke, the Fill color by itself does not reach the rectangle; only the fill
      // source is applied.
      UpdateFill();
    }

    /// <summary>
    /// Called when the fill source property has changed
    /// </summary>
    /// <param name="obj">
    /// The object
    /// </param>
    /// <param name="args">
    /// The arguments
    /// </param>
    private static void OnFillSourcePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
    {
      RectangleControl control = (RectangleControl)obj;
      control.OnFillSourcePropertyChanged(args);
    }

    /// <summary>
    /// Called when the fill source property has changed
    /// </summary>
    /// <param name="args">
    /// The arguments
    /// </param>
    private void OnFillSourcePropertyChanged(DependencyPropertyChangedEventArgs args)
    {
      // The previous fill source is detached for the same reasons as the stroke source.
      if (m_fillSource != null)
      {
        m_fillSource.ColorChanged -= m_fillSource_ColorChanged;
      }

      m_fillSource = FillSource;

      if (m_fillSource != null)
      {
        m_fillSource.ColorChanged += m_fillSource_ColorChanged;
      }

      UpdateFill();
    }

    /// <summary>
    /// Called when the fill source has changed
    /// </summary>
    /// <param name="sender">The sender</param>
    /// <param name="e">The arguments</param>
    private void m_fillSource_ColorChanged(object sender, EventArgs e)
    {
      // A color change inside the attached fill source is reapplied at once, but only after
      // loading.
      UpdateFill();
    }

    /// <summary>
    /// Update the control value
    /// </summary>
    private void UpdateFill()
    {
      if (m_loaded)
      {
        // Same rules as UpdateStroke. Without a source, or with a Default source, the rectangle's
        // Fill is set to UnsetValue and the Fill color is not used.
        object value = DependencyProperty.UnsetValue;
        if (m_fillSource != null)
        {
          switch (m_fillSource.ColorSourceType)
          {
            case ColorSourceType.Default:
              break;

            case ColorSourceType.Fixed:
            case ColorSourceType.Channel:
            case ColorSourceType.ChannelValue:
              value = m_fillSource.Brush;
              break;

            case ColorSourceType.None:
              value = Brushes.Transparent;
              break;

            // Gradient fills are rejected the same way as gradient strokes.
            case ColorSourceType.Gradient:
            default:
              // throw
              throw new UnexpectedEnumValueException(
                nameof(m_fillSource) + "." + nameof(m_fillSource.ColorSourceType),
                (int)m_fillSource.ColorSourceType,
                typeof(ColorSourceType));
          }
        }

        // SetCurrentValue leaves any binding on the rectangle's Fill in place.
        m_rectangle.SetCurrentValue(Shape.FillProperty, value);
      }
    }

    /// <summary>
    /// Called when the corner radius property in x has changed
    /// </summary>
    /// <param name="obj">
    /// The object
    /// </param>
    /// <param name="args">
    /// The arguments
    /// </param>
    private static void OnRadiusXPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
    {
      RectangleControl control = (RectangleControl)obj;
      control.OnRadiusXPropertyChanged(args);
    }

    /// <summary>
    /// Called when the corner radius property in x has changed
    /// </summary>
    /// <param name="args">
    /// The arguments
    /// </param>
    private void OnRadiusXPropertyChanged(DependencyPropertyChangedEventArgs args)
    {
      // The same load guard as the stroke thickness applies here.
      if (m_loaded)
      {
        this.m_rectangle.RadiusX = RadiusX;
      }
    }

    /// <summary>
    /// Called when the corner radius property in y has changed
    /// </summary>
    /// <param name="obj">
    /// The object
    /// </param>
    /// <param name="args">
    /// The arguments
    /// </param>
    private static void OnRadiusYPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
    {
      RectangleControl control = (RectangleControl)obj;
      control.OnRadiusYPropertyChanged(args);
    }

    /// <summary>
    /// Called when the corner radius property in y has changed
    /// </summary>
    /// <param name="args">
    /// The arguments
    /// </param>
    private void OnRadiusYPropertyChanged(DependencyPropertyChangedEventArgs args)
    {
      // The same load guard as RadiusX applies here.
      if (m_loaded)
      {
        this.m_rectangle.RadiusY = RadiusY;
      }
    }

    /// <summary>
    /// Called when the description property has changed
    /// </summary>
    /// <param name="obj">
    /// The object
    /// </param>
    /// <param name="args">
    /// The arguments
    /// </param>
    private static void OnDescriptionPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
    {
      RectangleControl control = (RectangleControl)obj;
      control.OnDescriptionPropertyChanged(args);
    }

    /// <summary>
    /// Called when the description property has changed
    /// </summary>
    /// <param name="args">
    /// The arguments
    /// </param>
    private void OnDescriptionPropertyChanged(DependencyPropertyChangedEventArgs args)
    {
      // the description is not used in the UI
    }
  }
}
