using System;

namespace Qualefen.Infrastructure
{
    /// <summary>
    /// Tells whether this computer's user is signed in to the company's own Windows domain, where
    /// beta releases and in-house plug-ins are allowed.
    /// </summary>
    public static class QualefenDomain
    {
        private const string s_domainName = "QUALEFEN";

        /// <summary>
        /// Read once per process.
        /// </summary>
        public static bool IsOnQualefenDomain { get; } = string.Equals(Environment.UserDomainName, s_domainName, StringComparison.OrdinalIgnoreCase);
    }
}
