/*
 * Has the same pointer-and-count shape as the request callback, applied to revocation.
 */
namespace DordaVio.DataAccess
{
    unsafe public delegate void RevokeChannelsCallbackDelegate(long* pnIds, int nCount);
}
