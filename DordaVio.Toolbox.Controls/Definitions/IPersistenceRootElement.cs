/*
 * Lets persistence code notify a root element that its saved state changed.
 */
namespace DordaVio.Toolbox.Controls.Definitions
{
    public interface IPersistenceRootElement
    {
        void FirePersistedStateChanged();
    }
}
