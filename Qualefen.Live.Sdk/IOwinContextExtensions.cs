/*
 * Links the remote Live service to OWIN cookie sign-in. Login gets a Service, reads the user's
 * profile, and stores name, email, access token and expiry as claims. Later calls rebuild a
 * Service from those token claims. Logoff ends the remote session and then clears the local
 * sign-in. Each Service these methods obtain is disposed before the call returns.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Claims;
using System.Threading.Tasks;
using Microsoft.Owin;
using Microsoft.Owin.Security;

namespace Qualefen.Live.Sdk
{
    public static class IOwinContextExtensions
    {
        public static async Task LiveRegisterAsync(this IOwinContext owinContext, Uri serverUri, string clientId, string clientSecret, RegistrationDetails registrationDetails)
        {
            using (var service = await Service.CreateAnonymous(serverUri, clientId, clientSecret))
            {
                // When no service is returned, the method finishes quietly without registering or
                // signing in.
                if (service != null)
                {
                    await service.RegisterAsync(registrationDetails);
                    // Signs in straight after registration with the same email and password,
                    // always non-persistent.
                    await owinContext.LiveLoginAsync(serverUri, clientId, clientSecret, registrationDetails.Email, registrationDetails.Password, false);
                }
            }
        }
        
        public static async Task LiveLoginAsync(this IOwinContext owinContext, Uri serverUri, string clientId, string clientSecret, string email, string password, bool isPersistent)
        {
            using (var service = await Service.CreateFromCredentials(serverUri, clientId, clientSecret, email, password))
            {
                if (service != null)
                {
                    var userProfile = await service.GetUserProfileAsync();

                    var claims = new List<Claim>();
                    // String.Format renders a null name part as empty, so a missing first name
                    // gives ", Last".
                    claims.Add(new Claim(ClaimsIdentity.DefaultNameClaimType, string.Format("{0}, {1}", userProfile.FirstName, userProfile.LastName)));
                    claims.Add(new Claim(ClaimTypes.Email, email));
                    claims.Add(new Claim(CustomClaimTypes.Token, service.AccessToken));
                    // Invariant culture keeps the stored expiry text independent of the server's
                    // culture. LiveGetCurrentService later passes this text to CreateFromToken.
                    claims.Add(new Claim(CustomClaimTypes.TokenExpiryUtc, service.AccessTokenExpiresUtc.ToString(System.Globalization.CultureInfo.InvariantCulture)));

                    var claimsIdentity = new ClaimsIdentity(claims, "ApplicationCookie");
                    var authenticationProperties = new AuthenticationProperties();
                    authenticationProperties.IsPersistent = isPersistent;
                    
                    var authenticationManager = owinContext.Authentication;
                    authenticationManager.SignIn(authenticationProperties, claimsIdentity);
                }
            }
        }

        public static async Task LiveLogoffAsync(this IOwinContext owinContext, Uri serverUri)
        {
            // This is null when the user has no token claims, and then only the local sign-out
            // runs.
            using (var service = owinContext.LiveGetCurrentService(serverUri))
            {
                if (service != null)
                {
                    await service.LogoutAsync();
                }
            }

            // Runs after the service is disposed, whether or not a remote logout happened.
            var authenticationManager = owinContext.Authentication;
            authenticationManager.SignOut();
        }

        public static Service LiveGetCurrentService(this IOwinContext owinContext, Uri serverUri)
        {
            Service service = null;

            var authenticationManager = owinContext.Authentication;
            var claimsPrincipal = authenticationManager.User;

            var accessToken = claimsPrincipal.FindFirst(CustomClaimTypes.Token);
            var accessTokenExpiry = claimsPrincipal.FindFirst(CustomClaimTypes.TokenExpiryUtc);
            // Both claims must be present, otherwise null is returned. The caller owns the
            // returned Service and disposes it, as LiveLogoffAsync does with using.
            if (accessToken != null && accessTokenExpiry != null)
            {
                service = Service.CreateFromToken(serverUri, accessToken.Value, accessTokenExpiry.Value);
            }

            return service;
        }
    }
}
