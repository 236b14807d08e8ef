using Microsoft.Practices.Prism.Events;

namespace Qualefen.Toolbox.Events
{
    //evt to notify that the GPSCircuitMap has been set
    public class GPSCircuitMapSetEvent : CompositePresentationEvent<GPSCircuitMap>
    {
    }
}
