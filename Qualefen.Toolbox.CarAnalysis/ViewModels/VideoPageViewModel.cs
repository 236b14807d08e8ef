using Qualefen.Toolbox.Infrastructure;

namespace Qualefen.Toolbox.CarAnalysis.ViewModels
{
	///////////////////////////////////////////////////////////////////////////////
	/// <summary>
	/// ViewModel for the view that shows a video
	/// </summary>
	///////////////////////////////////////////////////////////////////////////////
	public class VideoPageViewModel
	{
		///////////////////////////////////////////////////////////////////////////
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="comparisonSource">provides access to comparison data</param>
		/// <param name="distanceModeManager">responsible for keeping the video playback in sync with the distance playback</param>
		/// <param name="channelAliasResolver">
		/// used to resolve the names of the channels that will be displayed
		/// </param>
		///////////////////////////////////////////////////////////////////////////
		public VideoPageViewModel(IComparisonTaskSource comparisonSource,
									IDistanceModeManager distanceModeManager,
									ChannelAliasResolver channelAliasResolver)
		{
			// This view model only holds references for binding. It takes no null checks, hooks no
			// events and is not disposable, so nothing needs releasing.
			DistanceModeManager = distanceModeManager;
			DataSource = comparisonSource;
			ChannelAliasResolver = channelAliasResolver;
		}


		///////////////////////////////////////////////////////////////////////////
		/// <summary>
		/// Gets the object responsible for keeping the video playback in sync with the distance playback
		/// </summary>
		///////////////////////////////////////////////////////////////////////////
		public IDistanceModeManager DistanceModeManager { get; private set; }

		///////////////////////////////////////////////////////////////////////////
		/// <summary>
		/// Gets the object providing access to comparison data
		/// </summary>
		///////////////////////////////////////////////////////////////////////////
		public IComparisonTaskSource DataSource { get; private set; }

		///////////////////////////////////////////////////////////////////////////
		/// <summary>
		/// Gets the object used to resolve channel names
		/// </summary>
		///////////////////////////////////////////////////////////////////////////
		public ChannelAliasResolver ChannelAliasResolver { get; private set; }
	}
}
