using System;
using System.Linq;
using System.Xml.Linq;

namespace Qualefen.SoftwareLicensing
{
    [System.Diagnostics.DebuggerDisplay("Feature: '{Name}' - Expires: {ExpiryDate}")]
    public class Feature
    {
        private const string s_expirationDataAttribute = "exp_date";
        private const string s_licenseTypeAttribute = "license_type";
        private const string s_licenseTypePerpetual = "perpetual";
        /// <summary>
        /// Used to mean unlimited seats, translated from a reply value of -1.
        /// </summary>
        private const int s_unlimitedSeats = int.MaxValue;
        /// <summary>
        /// Also used as Seats when the seat count is missing or unparsable. It only equals the
        /// reply's "unlimited" value in raw input.
        /// </summary>
        private const int s_unknownSeats = -1;

        /// <summary>
        /// Prevent public instantiation, instantiate only through factory methods.
        /// </summary>
        private Feature(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
        public bool IsPerpetual { get; private set; }
        public DateTime ExpiryDate { get; private set; }
        /// <summary>
        /// A non-perpetual feature whose expiry date was missing or unparsable keeps ExpiryDate at
        /// DateTime.MinValue, so it reports as expired. The comparison is against UTC, so
        /// ExpiryDate is assumed to be in UTC.
        /// </summary>
        public bool HasExpired { get { return !IsPerpetual && ExpiryDate < DateTime.UtcNow; } }
        public int Seats { get; private set; }

        /// <summary>
        /// A feature is usable if its local to the machine requesting it, or it is available on the server
        /// over the network.
        /// </summary>
        public bool IsUsable { get; internal set; }

        /// <summary>
        /// A feature is always local if it is intended to be accessed by one client only. 
        /// </summary>
        public bool IsNodeLocked { get; private set; }

        /// <summary>
        /// Returns null when the name attribute is missing or blank, so callers must check before
        /// use.
        /// </summary>
        internal static Feature CreateFromResponse(XElement xml)
        {
            Feature feature = null;

            // Feature name attribute is mandatory to create a valid feature.
            XAttribute nameAttribute = xml.Attribute("name");
            if (nameAttribute != null && !string.IsNullOrWhiteSpace(nameAttribute.Value))
            {
                feature = new Feature(nameAttribute.Value);

                XAttribute licenseTypeAttribute = xml.Attribute(s_licenseTypeAttribute);
                // Only the exact, case-sensitive text "perpetual" makes a feature perpetual. Any
                // other value falls through to the expiry date.
                if (licenseTypeAttribute != null && !string.IsNullOrWhiteSpace(licenseTypeAttribute.Value)
                    && licenseTypeAttribute.Value == s_licenseTypePerpetual)
                {
                    feature.IsPerpetual = true;
                }
                else
                {
                    // 'exp_date' attribute represents the feature's expiry date represented as 
                    // days since 1st January 1900.
                    XAttribute expiryAtribute = xml.Attribute(s_expirationDataAttribute);
                    long licenseDateInt;
                    // If the expiry is missing or not a whole number, ExpiryDate is left unset
                    // rather than the feature being rejected.
                    if (expiryAtribute != null && long.TryParse(expiryAtribute.Value, out licenseDateInt))
                        feature.ExpiryDate = licenseDateInt.ToLicensingDateTime();
                }

                // a networked feature is one that can be accessed by another computer on the network.
                // A value of 'network lockable' determines this. Node lockable means that it can be accessed 
                // on the local machine (depending on the lockable value.)
                // A number greater than 0 indicates that the feature is served from a license server.
                XAttribute exportAttribute = xml.Attribute("export");
                // This is a case-sensitive substring test, so any value containing "network"
                // counts as networked.
                if (exportAttribute != null && exportAttribute.Value.Contains("network"))
                {
                    feature.IsNodeLocked = false;
                    XAttribute lockableAttribute = xml.Attribute("seats");
                    // A reply value of -1 is stored as int.MaxValue (unlimited). A missing or
                    // non-numeric value is stored as -1, so a Seats value of -1 means unknown, not
                    // unlimited.
                    if (lockableAttribute != null && int.TryParse(lockableAttribute.Value, out int seatsValue))
                    {
                        // seatsValue of 0 means that any number of servers can function with the feature, but only one
                        // client can get checked out at any one time.
                        // A seat value of -1 means that the number of seats is unlimited. A specific number indicates the
                        // maximum number of concurrent checkouts of this feature from the server.
                        feature.Seats = seatsValue != s_unknownSeats ? seatsValue : s_unlimitedSeats;
                    }
                    else
                    {
                        feature.Seats = s_unknownSeats;
                    }
                }
                else
                {
                    // Node-locked features never set Seats, so they report 0 seats.
                    feature.IsNodeLocked = true;
                }

                XAttribute usableAttribute = xml.Attribute("usable");
                if (usableAttribute != null)
                {
                    // This is an exact, case-sensitive match, so "True" gives false. If the
                    // attribute is missing, IsUsable keeps its default of false.
                    feature.IsUsable = usableAttribute.Value == "true";
                }
            }

            return feature;
        }

        /// <summary>
        /// Unlike the regular reply, the name, export, seats and usable values here come from child
        /// elements. Only license_type is still read as an attribute. Returns null when
        /// "featurename" is missing or blank.
        /// </summary>
        internal static Feature CreateFromAdminResponse(XElement xml)
        {
            Feature feature = null;

            // Feature name attribute is mandatory to create a valid feature.
            XElement nameAttribute = xml.Element("featurename");
            if (nameAttribute != null && !string.IsNullOrWhiteSpace(nameAttribute.Value))
            {
                feature = new Feature(nameAttribute.Value);

                XAttribute licenseTypeAttribute = xml.Attribute(s_licenseTypeAttribute);
                if (licenseTypeAttribute != null && !string.IsNullOrWhiteSpace(licenseTypeAttribute.Value)
                    && licenseTypeAttribute.Value == s_licenseTypePerpetual)
                {
                    feature.IsPerpetual = true;
                }
                else
                {
                    // 'exp_date' attribute represents the feature's expiry date represented as 
                    // days since 1st January 1900.
                    XElement expiryAtribute = xml.Descendants(s_expirationDataAttribute).FirstOrDefault();
                    long licenseDateInt;
                    if (expiryAtribute != null && long.TryParse(expiryAtribute.Value, out licenseDateInt))
                        feature.ExpiryDate = licenseDateInt.ToLicensingDateTime();
                }

                // a networked feature is one that can be accessed by another computer on the network.
                // A value of 'network lockable' determines this. Node lockable means that it can be accessed 
                // on the local machine (depending on the lockable value.)
                // A number greater than 0 indicates that the feature is served from a license server.
                XElement exportAttribute = xml.Element("localnettext");
                // This is a case-sensitive substring test on "Net", so "Network" matches but "net"
                // does not.
                if (exportAttribute != null && exportAttribute.Value.Contains("Net"))
                {
                    feature.IsNodeLocked = false;
                    XElement lockableAttribute = xml.Element("loginlimit");
                    // Same mapping as the regular reply: "loginlimit" of -1 becomes int.MaxValue,
                    // and a missing or non-numeric value becomes -1 (unknown).
                    if (lockableAttribute != null && int.TryParse(lockableAttribute.Value, out int seatsValue))
                    {
                        // seatsValue of 0 means that any number of servers can function with the feature, but only one
                        // client can get checked out at any one time.
                        // A seat value of -1 means that the number of seats is unlimited. A specific number indicates the
                        // maximum number of concurrent checkouts of this feature from the server.
                        feature.Seats = seatsValue != s_unknownSeats ? seatsValue : s_unlimitedSeats;
                    }
                    else
                    {
                        feature.Seats = s_unknownSeats;
                    }
                }
                else
                {
                    feature.IsNodeLocked = true;
                }

                XElement usableAttribute = xml.Element("unusable");
                if (usableAttribute != null)
                {
                    // The admin element is inverted: only "0" under "unusable" marks the feature
                    // usable. Any other text gives false, and a missing element leaves the default
                    // false.
                    feature.IsUsable = usableAttribute.Value == "0";
                }
            }

            return feature;
        }

    }
}
