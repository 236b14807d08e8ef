/*
 * Holder for three settable addresses behind IUriProvider: update information, track update
 * information and the company; each is null until assigned.
 */
using System;
using Qualefen.Toolbox.Infrastructure;

namespace Qualefen.Toolbox
{
    public class UriProvider : IUriProvider
    {
        #region IUriProvider Members
        public Uri UpdateInfoFileUri
        {
            get;
            set;
        } 

        public Uri TracksUpdateInfoFileUri
        {
            get;
            set;
        }

        public Uri CompanyUri
        {
            get;
            set;
        }
        #endregion
    }
}
