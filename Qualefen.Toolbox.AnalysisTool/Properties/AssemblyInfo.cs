// The ADM lists the tools of an assembly in its Tools folder from this attribute; without it the
// Consumer Data Analysis tool is not found.
using DordaVio.Toolbox.Tools;
using Qualefen.Toolbox.AnalysisTool;

[assembly: ContainsTools(new[] { typeof(ConsumerDataFactory) })]
