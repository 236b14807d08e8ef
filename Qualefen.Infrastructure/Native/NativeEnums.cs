namespace Qualefen.Infrastructure.Native
{
    /// <summary>
    /// Win32 SYSGEOCLASS: the class of geographical locations to enumerate.
    /// </summary>
    internal enum SYSGEOCLASS
    {
        GEOCLASS_ALL = 0,
        GEOCLASS_REGION = 14,
        GEOCLASS_NATION = 16
    }

    /// <summary>
    /// Win32 SYSGEOTYPE: the kind of information GetGeoInfo returns.
    /// </summary>
    internal enum SYSGEOTYPE
    {
        GEO_NATION = 1,
        GEO_LATITUDE = 2,
        GEO_LONGITUDE = 3,
        GEO_ISO2 = 4,
        GEO_ISO3 = 5,
        GEO_RFC1766 = 6,
        GEO_LCID = 7,
        GEO_FRIENDLYNAME = 8,
        GEO_OFFICIALNAME = 9,
        GEO_TIMEZONES = 10,
        GEO_OFFICIALLANGUAGES = 11,
        GEO_ISO_UN_NUMBER = 12,
        GEO_PARENT = 13
    }
}
