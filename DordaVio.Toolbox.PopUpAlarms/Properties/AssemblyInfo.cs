// The host lists the tools of an assembly from this attribute; without it nothing here is found.
using DordaVio.Toolbox.PopUpAlarms;
using DordaVio.Toolbox.Tools;

[assembly: ContainsTools(new[] { typeof(PopUpAlarmsTool) })]
