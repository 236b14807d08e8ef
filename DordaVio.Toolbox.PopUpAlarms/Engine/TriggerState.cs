/*
 * Enumerates three trigger states, and Healthy, being 0, is the default value.
 */
namespace DordaVio.Toolbox.PopUpAlarms.Engine
{
    public enum TriggerState
    {
        Healthy,
        Triggered,
        Latched,
    }
}
