using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Practices.Unity;
using Qualefen.Toolbox.CarAnalysis.ViewModels;
using Qualefen.Toolbox.Infrastructure;
using Qualefen.Toolbox.Infrastructure.Controls;

namespace Qualefen.Toolbox.CarAnalysis.Views
{
	/////////////////////////////////////////////////////////////////////////////
	/// <summary>
	/// This View allows sharing the car and driver performance information
	/// </summary>
	/////////////////////////////////////////////////////////////////////////////
	[DisplaysTimeRegions]
	public partial class SharePage : UserControlWithTitle
	{
		/// <summary>
		/// These sizes are in WPF device-independent units and are compared against ContainerGrid's
		/// actual size.
		/// </summary>
		private const Double s_tallTransitionHeight = 830;
		private const Double s_tallTransitionWidth = 740;
		private const Double s_portraitAspectRatioThreshold = 1.0;
		private const Double s_normalAspectRatioThreshold = 2.5;

		///////////////////////////////////////////////////////////////////////
		/// <summary>
		/// Initiates a new instance of the view.
		/// </summary>
		///////////////////////////////////////////////////////////////////////
		public SharePage()
		{
			InitializeComponent();
		}

		protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
		{
			base.OnRenderSizeChanged(sizeInfo);
			ArrangeControls();
		}

		///////////////////////////////////////////////////////////////////////
		/// <summary>
		/// Gets/sets the viewmodel that provides data to the view
		/// </summary>
		///////////////////////////////////////////////////////////////////////
		[Dependency]
		public SharePageViewModel ViewModel
		{
			get
			{
				return (SharePageViewModel)DataContext;
			}
			set
			{
				DataContext = value;
			}
		}

		private void ArrangeControls()
		{
			// ActualHeight is 0 before the first layout pass. Dividing by it would give Infinity
			// or NaN, which would fall through to the landscape branch, so the normal layout is
			// forced instead.
			if (ContainerGrid.ActualHeight == 0)
			{
				/* The pane hasn't be realized yet - _MUST_ assume normal layout */
				SetNormalLayout();

				return;
			}

			// For example, 1600×500 gives 3.2, which is landscape. 1200×600 gives 2.0 with width
			// over 740, which is normal. 700×600 gives about 1.17 with height under 830 and width
			// at most 740, which is portrait. A ratio of exactly 1.0 falls in the middle band, and
			// exactly 2.5 counts as landscape.
			Double aspectRatio = ContainerGrid.ActualWidth / ContainerGrid.ActualHeight;

			if (aspectRatio < s_portraitAspectRatioThreshold)
			{
				/* Aspect is closer to portrait than landscape - use portrait layout */
				SetPortraitLayout();
			}
			else if (aspectRatio < s_normalAspectRatioThreshold)
			{
				/* Middle-range aspect-ratio - in between landscape and portrait */
				if (ContainerGrid.ActualHeight < s_tallTransitionHeight && ContainerGrid.ActualWidth <= s_tallTransitionWidth)
				{
					/* Use portrait layout - height and/or aspect ratio is restrictive */
					SetPortraitLayout();
				}
				else
				{
					/* Use normal layout - landscape is closer, but doesn't stretch wide enough */
					SetNormalLayout();
				}
			}
			else
			{
				/* Aspect is closer to landscape than portrait - use landscape layout */
				SetLandscapeLayout();
			}
		}

		private void SetLandscapeLayout()
		{
		}

		private void SetNormalLayout()
		{
		}

		private void SetPortraitLayout()
		{
		}

		/// <summary>
		/// The span defaults of 1 are always written, so an element moved into a new layout does
		/// not keep a span from the previous one.
		/// </summary>
		private static void SetGridPosition(FrameworkElement element, Int32 column, Int32 row, Int32 columnSpan = 1, Int32 rowSpan = 1)
		{
			Grid.SetColumn(element, column);
			Grid.SetRow(element, row);
			Grid.SetColumnSpan(element, columnSpan);
			Grid.SetRowSpan(element, rowSpan);
		}
	}
}
