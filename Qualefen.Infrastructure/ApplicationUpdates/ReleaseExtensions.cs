namespace Qualefen.Infrastructure.ApplicationUpdates
{
    using System;
    using Qualefen.Infrastructure.ApplicationUpdates.XML;

    /// <summary>
    /// Provides extension methods for comparing a <see cref="Release"/> with a <see cref="Version"/>.
    /// </summary>
    public static class ReleaseExtensions
    {
        /// <summary>
        /// Gets the version of a <see cref="Release"/>; the patch number is the revision.
        /// </summary>
        public static Version ToVersion(this Release release)
        {
            return new Version(release.Major, release.Minor, release.Build, release.Patch);
        }

        /// <summary>
        /// Gets the version of a <see cref="MinimumApplicationVersion"/>; the patch number is the revision.
        /// </summary>
        public static Version ToVersion(this MinimumApplicationVersion version)
        {
            return new Version(version.Major, version.Minor, version.Build, version.Patch);
        }

        /// <summary>
        /// Determines whether a <see cref="Release"/> is greater than a <see cref="Version"/>
        /// </summary>
        /// <param name="release1">The first value</param>
        /// <param name="release2">The second value</param>
        /// <returns>True if <paramref name="release1"/> is greater than <paramref name="release2"/></returns>
        public static bool IsGreaterThan(this Release release1, Version release2)
        {
            bool isLater = false;
            if (release1.Major > release2.Major)
            {
                isLater = true;
            }
            else if (release1.Major == release2.Major)
            {
                if (release1.Minor > release2.Minor)
                {
                    isLater = true;
                }
                else if (release1.Minor == release2.Minor)
                {
                    if (release1.Build > release2.Build)
                    {
                        isLater = true;
                    }
                    else if (release1.Build == release2.Build)
                    {
                        if (release1.Patch > release2.Revision)
                        {
                            isLater = true;
                        }
                    }
                }
            }

            return isLater;
        }

        /// <summary>
        /// Determines whether a <see cref="Release"/> is greater than a <see cref="Version"/>, considering the build and patches only
        /// </summary>
        /// <param name="release1">The first value</param>
        /// <param name="release2">The second value</param>
        /// <returns>True if <paramref name="release1"/> is greater than <paramref name="release2"/></returns>
        public static bool IsGreaterThanBuildOnly(this Release release1, Version release2)
        {
            bool isLater = false;
            if (release1.Major == release2.Major)
            {
                if (release1.Minor == release2.Minor)
                {
                    if (release1.Build > release2.Build)
                    {
                        isLater = true;
                    }
                    else if (release1.Build == release2.Build)
                    {
                        if (release1.Patch > release2.Revision)
                        {
                            isLater = true;
                        }
                    }
                }
            }

            return isLater;
        }
    }
}
