// Stand-in for the telemetry converter's licence provider, whose code is lost. A licence server or
// dongle cannot be had here, so this stand-in always refuses: it grants no feature.
namespace DordaVio.Toolbox.TelemetryConverter.Components
{
    /// <summary>
    /// Stand-in licence provider: hands out licensed features by number.
    /// </summary>
    public sealed class ComponentManager
    {
        private ComponentManager()
        {
        }

        public static ComponentManager Instance { get; } = new ComponentManager();

        /// <summary>
        /// Returns the licensed feature with the given number, or null when it is not licensed,
        /// which here is always.
        /// </summary>
        public IFeature ObtainFeature(int featureId)
        {
            return null;
        }
    }
}
