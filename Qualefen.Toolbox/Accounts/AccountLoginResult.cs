/*
 * Immutable login outcome: Result reports success, and Message holds the failure reason or any
 * post-login message.
 */
using System;

namespace Qualefen.Toolbox.Accounts
{
    public sealed class AccountLoginResult
    {
        internal AccountLoginResult(Boolean success, String message)
        {
            // Initialisation.
            Result = success;
            Message = message;
        }

        public Boolean Result { get; private set; }

        public String Message { get; private set; }
    }
}
