// The host lists the displays of an assembly from this attribute; without it nothing here is found.
// The control's default style is in this assembly's Themes/Generic.xaml.
using System.Windows;
using DordaVio.Toolbox.Displays;
using DordaVio.Toolbox.Displays.MetricOverviewChart.Controls;

[assembly: ContainsDisplays(new[] { typeof(MetricOverviewChartControl) })]
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
