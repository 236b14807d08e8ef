/*
 * A Prism composite event whose payload is a Track.
 */
using Qualefen.Toolbox.Tracks;
using Microsoft.Practices.Prism.Events;

namespace Qualefen.Toolbox.Events
{
    public class CurrentTrackSetEvent
        : CompositePresentationEvent<Track>
    {
    }
}
