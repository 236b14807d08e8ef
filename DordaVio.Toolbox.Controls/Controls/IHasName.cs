/*
 * Contracts for items that expose a QuantifiedName, or a StatusChannelDefinition, to the
 * name-picking controls.
 */
using DordaVio.DataAnalysis;

namespace DordaVio.Toolbox.Controls.Controls
{
    public interface IHasName
    {
        QuantifiedName Name { get; }
    }

    public interface IHasStatusChannelDefinition
    {
        StatusChannelDefinition StatusChannelDefinition { get; }
    }
}
