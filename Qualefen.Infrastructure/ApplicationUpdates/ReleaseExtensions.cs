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
        /// <param name="release">The first value</param>
        /// <param name="version">The second value</param>
        /// <returns>True if <paramref name="release"/> is greater than <paramref name="version"/></returns>
        public static bool IsGreaterThan(this Release release, Version version)
        {
            bool isLater = false;
            if (release.Major > version.Major)
            {
                isLater = true;
            }
            else if (release.Major == version.Major)
            {
                if (release.Minor > version.Minor)
                {
                    isLater = true;
                }
                else if (release.Minor == version.Minor)
                {
                    if (release.Build > version.Build)
                    {
                        isLater = true;
                    }
                    else if (release.Build == version.Build)
                    {
                        if (release.Patch > version.Revision)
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
        /// <param name="release">The first value</param>
        /// <param name="version">The second value</param>
        /// <returns>True if <paramref name="release"/> is greater than <paramref name="version"/></returns>
        public static bool IsGreaterThanBuildOnly(this Release release, Version version)
        {
            bool isLater = false;
            if (release.Major == version.Major)
            {
                if (release.Minor == version.Minor)
                {
                    if (release.Build > version.Build)
                    {
                        isLater = true;
                    }
                    else if (release.Build == version.Build)
                    {
                        if (release.Patch > version.Revision)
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
