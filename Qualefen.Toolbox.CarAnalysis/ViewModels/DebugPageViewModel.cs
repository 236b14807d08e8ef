/*
 * Hands the debug page a comparison task source and a channel alias resolver, both received
 * through the constructor. Both are exposed as properties that only the constructor sets, so no
 * change notification is raised.
 */
using Microsoft.Practices.Prism.ViewModel;

namespace Qualefen.Toolbox.CarAnalysis.ViewModels
{
    public class DebugPageViewModel : NotificationObject
    {
        #region Construction

        public DebugPageViewModel(
            Infrastructure.IComparisonTaskSource taskSource,
            ChannelAliasResolver channelAliasResolver
            )
        {
            // Neither argument is checked for null, so a null value is stored as is.
            DataSource = taskSource;
            ChannelAliasResolver = channelAliasResolver;
        }

        #endregion

        #region Properties

        public Infrastructure.IComparisonTaskSource DataSource
        {
            get;
            private set;
        }

        public ChannelAliasResolver ChannelAliasResolver
        {
            get;
            private set;
        }

        #endregion
    }
}
