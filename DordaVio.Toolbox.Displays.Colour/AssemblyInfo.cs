// The host lists the displays of an assembly from this attribute; without it nothing here is found.
using DordaVio.Toolbox.Displays;
using DordaVio.Toolbox.Displays.Colour;

[assembly: ContainsDisplays(new[] { typeof(ColourDisplay) })]
