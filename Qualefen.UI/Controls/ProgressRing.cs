/*
 * Derives the ring's layout values from its rendered width: each render size change sets
 * MaxSideLength, EllipseDiameter and EllipseOffset, which have private setters so outside code can
 * only read them.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Qualefen.UI.Controls
{
   /// <summary>
   /// Provides a progress ring control.
   /// </summary>
   public class ProgressRing : Control
   {
      /// <summary>
      /// Identifies the <see cref="MaxSideLength"/> dependency property.
      /// </summary>
      public static readonly DependencyProperty MaxSideLengthProperty;

      /// <summary>
      /// One eighth of the last rendered width.
      /// </summary>
      public static readonly DependencyProperty EllipseDiameterProperty;

      /// <summary>
      /// Top margin equal to half the last rendered width; the other sides are 0.
      /// </summary>
      public static readonly DependencyProperty EllipseOffsetProperty;

      static ProgressRing()
      {
         MaxSideLengthProperty = DependencyProperty.Register("MaxSideLength", typeof(double), typeof(ProgressRing), new PropertyMetadata(0.0));
         EllipseDiameterProperty = DependencyProperty.Register("EllipseDiameter", typeof(double), typeof(ProgressRing), new PropertyMetadata(0.0));
         EllipseOffsetProperty = DependencyProperty.Register("EllipseOffset", typeof(Thickness), typeof(ProgressRing), new PropertyMetadata(new Thickness()));
         DefaultStyleKeyProperty.OverrideMetadata(typeof(ProgressRing), new FrameworkPropertyMetadata(typeof(ProgressRing)));
      }

      #region Dependency properties

      /// <summary>
      /// Gets the side length of the ring, which is never less than the minimum width.
      /// </summary>
      public double MaxSideLength
      {
         get { return (double)GetValue(MaxSideLengthProperty); }
         private set { SetValue(MaxSideLengthProperty, value); }
      }

      public double EllipseDiameter
      {
         get { return (double)GetValue(EllipseDiameterProperty); }
         private set { SetValue(EllipseDiameterProperty, value); }
      }

      public Thickness EllipseOffset
      {
         get { return (Thickness)GetValue(EllipseOffsetProperty); }
         private set { SetValue(EllipseOffsetProperty, value); }
      }

      #endregion

      /// <summary>
      /// Divisor of the width that yields the ellipse diameter.
      /// </summary>
      private const double s_inverseEllipseDiameterProportion = 8.0;

      protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
      {
         if (sizeInfo == null) throw new ArgumentNullException("sizeInfo");
         base.OnRenderSizeChanged(sizeInfo);
         double newLength = sizeInfo.NewSize.Width;
         // Only the width is used and the height is ignored. Example: a width of 80 gives
         // MaxSideLength 80, EllipseDiameter 10 and an offset top of 40; a width of 20 with
         // MinWidth 40 gives MaxSideLength 40 but EllipseDiameter 2.5 and offset 10, because those
         // use the raw width.
         MaxSideLength = newLength <= MinWidth ? MinWidth : newLength;
         EllipseDiameter = newLength / s_inverseEllipseDiameterProportion;
         EllipseOffset = new Thickness(0, newLength / 2, 0, 0);
      }
   }
}
