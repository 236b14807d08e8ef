using System;

namespace Qualefen.SoftwareLicensing.Authentication
{
    /// <summary>
    /// Thrown when the user cancels the sign-in.
    /// </summary>
    public class AuthenticationCancelledException : Exception
    {
        public AuthenticationCancelledException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
