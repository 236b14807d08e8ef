namespace Qualefen.Live.Sdk
{
    /// <summary>
    /// Claim types under which a signed-in user's service token and its expiry are kept.
    /// </summary>
    public static class CustomClaimTypes
    {
        public const string Token = "http://schemas.qualefen.live/claims/token";

        public const string TokenExpiryUtc = "http://schemas.qualefen.live/claims/tokenexpiryutc";
    }
}
