// The host lists the displays of an assembly from this attribute; without it nothing here is found.
using DordaVio.Toolbox.Displays;
using DordaVio.Toolbox.Displays.Times;

[assembly: ContainsDisplays(new[] { typeof(TimeOfDayDisplay), typeof(TimeChannelsDisplay) })]
