/*
 * Wraps a ChannelComparison model with the ShowResultView flag passed in by its creator; it
 * subscribes to no model events and adds no validation.
 */
using System;
using DordaVio.Toolbox.Controls.Utility;

namespace DordaVio.Toolbox.PopUpAlarms.Definitions.ViewModels
{
    internal class ChannelComparisonViewModel : ViewModelBase
    {
        public ChannelComparisonViewModel(ChannelComparison comparison, Boolean showResultView) : base(comparison)
        {
            Comparison = comparison;
            ShowResultView = showResultView;
        }

        public ChannelComparison Comparison { get; private set; }

        public Boolean ShowResultView { get; private set; }
    }
}
