/*
 * Keeps the indicator part's visual-state animations proportional to the control. The storyboards
 * of every visual state are scanned the first time both a size and the indicator part are known.
 * Each To, From, By and key frame value on an X or Y target is then wrapped in an adapter that
 * remembers that value as a ratio. Every later width change stops the collected storyboards,
 * rewrites the values from the ratios and begins them again, and applying a new template clears
 * the adapter lists so the next update rescans.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Qualefen.UI.Controls
{
   /// <summary>
   /// A progress indicator control that scales the animations of its indicator template part to its own size.
   /// 
   /// The visual state storyboards of the indicator part are searched for double animations whose target
   /// property path ends with "X" or "Y". Their To, From and By values and key frame values are treated as
   /// ratios, which are multiplied by the current width (for "X") or height (for "Y") of the control
   /// whenever the template is applied or the width of the control changes.
   /// </summary>
   [TemplatePart(Name = PART_Indicator, Type = typeof(FrameworkElement)), TemplateVisualState(GroupName = CommonStatesGroup, Name = NormalState)]
   public class ProgressIndicator : Control
   {
      #region Types

      /// <summary>
      /// Base for the objects that rescale one animation value; the ratio is captured once at
      /// construction, so repeated updates start from the original value instead of compounding.
      /// </summary>
      private abstract class AnimationValueAdapter
      {
         private readonly double m_ratio;

         protected abstract void SetValue(double value);

         protected AnimationValueAdapter(double ratio)
         {
            m_ratio = ratio;
         }

         /// <summary>
         /// Writes length times the stored ratio, e.g. a ratio of 0.5 with a length of 200 sets
         /// 100.
         /// </summary>
         public void Update(double length)
         {
            double value = length * m_ratio;
            SetValue(value);
         }
         
      }

      private sealed class DoubleAnimationFrameAdapter : AnimationValueAdapter
      {
         private readonly DoubleKeyFrame m_frame;

         public DoubleAnimationFrameAdapter(DoubleKeyFrame frame)
            : base(frame.Value)
         {
            m_frame = frame;
         }

         protected override void SetValue(double value)
         {
            m_frame.Value = value;
         }
      }

      private sealed class DoubleAnimationToAdapter : AnimationValueAdapter
      {
         private readonly DoubleAnimation m_animation;

         /// <summary>
         /// The base call reads To.Value, so To must have a value;
         /// LookForDoubleAnimationContainingProportions creates this adapter only when To.HasValue,
         /// and likewise for From and By.
         /// </summary>
         public DoubleAnimationToAdapter(DoubleAnimation animation)
            : base(animation.To.Value)
         {
            m_animation = animation;
         }

         protected override void SetValue(double value)
         {
            m_animation.To = value;
         }
      }

      private sealed class DoubleAnimationFromAdapter : AnimationValueAdapter
      {
         private readonly DoubleAnimation m_animation;

         public DoubleAnimationFromAdapter(DoubleAnimation animation)
            : base(animation.From.Value)
         {
            m_animation = animation;
         }

         protected override void SetValue(double value)
         {
            m_animation.From = value;
         }
      }

      private sealed class DoubleAnimationByAdapter : AnimationValueAdapter
      {
         private readonly DoubleAnimation m_animation;

         public DoubleAnimationByAdapter(DoubleAnimation animation)
            : base(animation.By.Value)
         {
            m_animation = animation;
         }

         protected override void SetValue(double value)
         {
            m_animation.By = value;
         }
      }
      #endregion

      #region Fields

      /// <summary>
      /// Last width and height taken from a render size change; both start at 0, which keeps
      /// UpdateAnimations idle until the first layout.
      /// </summary>
      private double m_width;
      private double m_height;
      /// <summary>
      /// Adapters scaled by width and by height; null means the indicator's storyboards have not
      /// been scanned yet, and both lists are created together.
      /// </summary>
      private List<AnimationValueAdapter> m_widthAnimations;
      private List<AnimationValueAdapter> m_heightAnimations;
      private FrameworkElement m_indicator;

      private const string NormalState = "Normal";
      private const string CommonStatesGroup = "CommonStates";
      private const string PART_Indicator = "PART_Indicator";
      /// <summary>
      /// Storyboards that contributed at least one adapter; they are stopped before and begun after
      /// each rescale.
      /// </summary>
      private readonly List<Storyboard> m_storyboards = new List<Storyboard>();
      #endregion

      #region Constructors

      /// <summary>
      /// Initializes a new instance of the <see cref="ProgressIndicator"/> class.
      /// </summary>
      public ProgressIndicator()
      {
         VisualStateManager.GoToState(this, NormalState, false);
      }
      #endregion

      #region Private Methods

      /// <summary>
      /// Called when the size changes.
      /// </summary>
      /// <param name="sizeInfo">
      /// Size of the info.
      /// </param>
      protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
      {
         if (sizeInfo == null) throw new ArgumentNullException("sizeInfo");
         base.OnRenderSizeChanged(sizeInfo);
         // Only a width change triggers rescaling; the height is refreshed at the same time, so a
         // height-only change leaves the Y animations at the old height until the width next
         // changes.
         if (sizeInfo.WidthChanged)
         {
            m_width = sizeInfo.NewSize.Width;
            m_height = sizeInfo.NewSize.Height;
            UpdateAnimations();
         }
      }

      /// <summary>
      /// Executes when the template is applied.
      /// </summary>
      public override void OnApplyTemplate ()
      {
         base.OnApplyTemplate();
         // Yields null when the template has no FrameworkElement named PART_Indicator, in which
         // case UpdateAnimations does nothing.
         m_indicator = Template.FindName(PART_Indicator, this) as FrameworkElement;
         // Clearing both lists forces a rescan of the new template's storyboards instead of
         // reusing adapters built for the old indicator.
         m_widthAnimations = null;
         m_heightAnimations = null;
         UpdateAnimations();
         VisualStateManager.GoToState(this, NormalState, false);
      }

      private void UpdateAnimations()
      {
         // Whether the size or the template arrives first, the work happens on whichever of the
         // two callers comes second.
         if (m_width > 0 && m_height > 0 && m_indicator != null)
         {
            // The storyboards are stopped here and begun only after the values are rewritten, so
            // they start again with the rescaled values.
            foreach (Storyboard storyboard in m_storyboards)
            {
               storyboard.Stop(m_indicator);
            }

            // The scan runs once per template, because a second scan would read the already scaled
            // values as new ratios.
            if (m_widthAnimations == null)
            {
               m_widthAnimations = new List<AnimationValueAdapter>();
               m_heightAnimations = new List<AnimationValueAdapter>();

               foreach (VisualStateGroup vgroup in VisualStateManager.GetVisualStateGroups(m_indicator))
               {
                  if (vgroup != null)
                  {
                     foreach (VisualState vstate in vgroup.States)
                     {
                        if (vstate != null)
                        {
                           LookForAnimationsContainingProportions(vstate.Storyboard);
                        }
                     }
                  }
               }
            }

            foreach (AnimationValueAdapter va in m_widthAnimations)
            {
               va.Update(m_width);
            }
            foreach (AnimationValueAdapter va in m_heightAnimations)
            {
               va.Update(m_height);
            }
            foreach (Storyboard storyboard in m_storyboards)
            {
               storyboard.Begin(m_indicator);
            }
         }
      }

      private void LookForAnimationsContainingProportions(Storyboard storyboard)
      {
         if (storyboard != null)
         {
            bool hasStoryboard = false;
            foreach (Timeline timeline in storyboard.Children)
            {
               PropertyPath ppath = Storyboard.GetTargetProperty(timeline);
               if (ppath != null && !string.IsNullOrEmpty(ppath.Path))
               {
                  List<AnimationValueAdapter> adapters = null;
                  // The last character of the target path decides the dimension with an ordinal,
                  // case-sensitive check; other paths are ignored, as are timelines other than
                  // DoubleAnimation and DoubleAnimationUsingKeyFrames.
                  if (ppath.Path.EndsWith("X", StringComparison.Ordinal))
                     adapters = m_widthAnimations;
                  else if (ppath.Path.EndsWith("Y", StringComparison.Ordinal))
                     adapters = m_heightAnimations;
                  if (adapters != null)
                  {
                     DoubleAnimation doubleAnimation = timeline as DoubleAnimation;
                     if (doubleAnimation != null)
                     {
                        hasStoryboard |= LookForDoubleAnimationContainingProportions(doubleAnimation, adapters);
                     }
                     else
                     {
                        DoubleAnimationUsingKeyFrames doubleAnimationWithKeyFrames = timeline as DoubleAnimationUsingKeyFrames;
                        if (doubleAnimationWithKeyFrames != null)
                        {
                           hasStoryboard |= LookForDoubleAnimationWithKeyFramesContainingProportions(doubleAnimationWithKeyFrames, adapters);
                        }
                     }
                  }
               }
            }

            // A storyboard is kept for stopping and restarting only if one of its timelines
            // produced an adapter.
            if (hasStoryboard)
            {
               m_storyboards.Add(storyboard);
            }
         }
      }

      private static bool LookForDoubleAnimationWithKeyFramesContainingProportions(DoubleAnimationUsingKeyFrames animationWithKeyFrames, List<AnimationValueAdapter> animations)
      {
         bool hasStoryboard = false;
         // Every key frame becomes an adapter regardless of its value, so an animation with no
         // frames returns false.
         foreach (DoubleKeyFrame frame in animationWithKeyFrames.KeyFrames)
         {
            animations.Add(new DoubleAnimationFrameAdapter(frame));
            hasStoryboard = true;
         }
         return hasStoryboard;
      }

      private static bool LookForDoubleAnimationContainingProportions(DoubleAnimation animation, List<AnimationValueAdapter> animations)
      {
         bool hasStoryboard = false;
         // To, From and By are checked separately, so one animation can contribute up to three
         // adapters, all scaled by the same length.
         if (animation.To.HasValue)
         {
            animations.Add(new DoubleAnimationToAdapter(animation));
            hasStoryboard = true;
         }
         if (animation.From.HasValue)
         {
            animations.Add(new DoubleAnimationFromAdapter(animation));
            hasStoryboard = true;
         }
         if (animation.By.HasValue)
         {
            animations.Add(new DoubleAnimationByAdapter(animation));
            hasStoryboard = true;
         }
         return hasStoryboard;
      }
      #endregion
   }
}
