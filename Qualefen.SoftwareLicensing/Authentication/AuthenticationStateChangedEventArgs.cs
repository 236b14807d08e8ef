/*
 * Carries the authentication state before and after a change, both fixed at construction, to
 * handlers of a state-change event.
 */
using System;

namespace Qualefen.SoftwareLicensing.Authentication
{
    public class AuthenticationStateChangedEventArgs : EventArgs
    {
        public AuthenticationStateChangedEventArgs(AuthenticationState oldState, AuthenticationState newState)
        {
            OldState = oldState;
            NewState = newState;
        }

        public AuthenticationState OldState { get; }

        public AuthenticationState NewState { get; }
    }
}
