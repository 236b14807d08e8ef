using System;
using System.Linq;

namespace Qualefen.SoftwareLicensing.Authentication
{
    /// <summary>
    /// Registration of this program with the sign-in service.
    /// </summary>
    public class AuthenticationConfiguration
    {
        public string ClientId { get; set; }

        public string Authority { get; set; }

        public string RedirectUri { get; set; }

        public string[] Scopes { get; set; }

        /// <summary>Gets or sets the customer portal address used for sign-up links.</summary>
        public string CustomerPortalUrl { get; set; }

        /// <summary>
        /// Throws <see cref="InvalidOperationException"/> when a value needed to sign in is missing.
        /// </summary>
        public void Validate()
        {
            if (string.IsNullOrWhiteSpace(ClientId))
                throw new InvalidOperationException("The authentication client id is not set.");
            if (string.IsNullOrWhiteSpace(Authority))
                throw new InvalidOperationException("The authentication authority is not set.");
            if (string.IsNullOrWhiteSpace(RedirectUri))
                throw new InvalidOperationException("The authentication redirect address is not set.");
            if (Scopes == null || !Scopes.Any(scope => !string.IsNullOrWhiteSpace(scope)))
                throw new InvalidOperationException("No authentication scope is set.");
        }
    }
}
