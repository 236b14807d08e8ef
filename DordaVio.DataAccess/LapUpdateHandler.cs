/*
 * Event handler signature that delivers a LapUpdate inside GenericEventArgs.
 */
namespace DordaVio.DataAccess
{
    public delegate void LapUpdateHandler(object sender, GenericEventArgs<LapUpdate> e);
}
