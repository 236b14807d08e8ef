// The host lists the displays of an assembly from this attribute; without it nothing here is found.
// The controls' default styles are in this assembly's Themes/Generic.xaml.
using System.Windows;
using DordaVio.Toolbox.Displays;

[assembly: ContainsDisplays(new[] { typeof(MetricLapDisplay), typeof(MetricOutingComparisionDisplay), typeof(MetricBetweenEventDisplay) })]
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
