// The host lists this assembly's configuration pages from this attribute (and finds a display's
// pages through its ConfigurationPageReference attributes).
using DordaVio.Toolbox.Displays;

[assembly: ContainsConfigurationPages(new[] {
    typeof(ChannelSelectionConfigurationPage),
    typeof(MetricSelectionConfigurationPage),
    typeof(DisplayMetricPropertiesConfigurationPage),
    typeof(GlobalMetricPropertiesConfigurationPage) })]
