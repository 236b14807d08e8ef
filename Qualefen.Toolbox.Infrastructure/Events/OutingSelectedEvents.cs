using Microsoft.Practices.Prism.Events;
using DordaVio.DataAnalysis;

namespace Qualefen.Toolbox.Infrastructure.Events
{
    /// <summary>
    /// Published when an outing is opened as the current outing.
    /// </summary>
    public class CurrentOutingSelectedEvent : CompositePresentationEvent<Outing>
    {
    }

    /// <summary>
    /// Published when an outing is opened as the datum (reference) outing.
    /// </summary>
    public class DatumOutingSelectedEvent : CompositePresentationEvent<Outing>
    {
    }
}
