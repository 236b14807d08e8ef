/*
 * Adds a new password to the confirmation key/value data, and can be filled from a query string
 * through the base constructor.
 */
using System.Collections.Specialized;

namespace Qualefen.Live.Contracts.V1
{
    public class ConfirmResetPasswordDataContract : ConfirmationDataContract
    {
        public ConfirmResetPasswordDataContract()
            : base()
        {
        }
        public ConfirmResetPasswordDataContract(NameValueCollection queryString)
            : base(queryString)
        {
        }
        public string NewPassword { get; set; }
    }
}
