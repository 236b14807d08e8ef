// The host lists the displays and configuration pages of an assembly from these attributes;
// without them nothing here is found.
using DordaVio.Toolbox.Displays;
using DordaVio.Toolbox.Displays.Dash.ConfigurationPages;
using DordaVio.Toolbox.Displays.Dash.Controls;

[assembly: ContainsDisplays(new[] { typeof(DashControl) })]
[assembly: ContainsConfigurationPages(new[] { typeof(DashSelectionConfigurationPage) })]
