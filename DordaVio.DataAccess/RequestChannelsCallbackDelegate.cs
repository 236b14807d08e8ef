/*
 * Callback that takes a raw pointer to nCount long identifiers, so it needs unsafe code.
 */
namespace DordaVio.DataAccess
{
    unsafe public delegate void RequestChannelsCallbackDelegate(long* pnIds, int nCount);
}
