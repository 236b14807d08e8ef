/*
 * Builds licence containers, products and features from licensing XML, both the entitlement form
 * (attributes) and the admin form (child elements), and checks how ids, flags, seats and expiry
 * are read. Expiry dates are day counts from the start of 1900: DaysSince1900 turns a UTC date
 * into that count and ToLicensingDateTime turns a count back. A product has expired when all its
 * features have, and a container when all its products have, so empty ones count as expired.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using Qualefen.SoftwareLicensing;
using SafeNet.Sentinel;
using Xunit;

namespace Licensing.Tests
{
    public class LicenseContainerTests
    {
        /// <summary>
        /// Whole days, truncated; a count of 30 maps back to 30 days after the base, as the last
        /// check of the expiry test confirms.
        /// </summary>
        static int DaysSince1900(DateTime date) => (int)(date - new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalDays;

        [Fact]
        public void ContainerProductsAndFeaturesAreReadFromTheLicensingResponse()
        {
            var xml = XElement.Parse(
                "<hasp id='1234' detachable='true' attached='false'>" +
                "  <product id='10' name='Analysis' detachable='true'>" +
                "    <feature name='A' license_type='perpetual' export='local' usable='true' />" +
                $"    <feature name='B' exp_date='{DaysSince1900(DateTime.UtcNow.AddDays(30))}' export='network' seats='-1' />" +
                "    <feature name='C' export='network' seats='x' />" +
                "    <feature export='local' />" +
                "  </product>" +
                "  <product name='no id' />" +
                "</hasp>");

            var container = LicenseContainer.CreateFromResponse(xml, "localhost");

            Assert.Equal("1234", container.Id);
            Assert.True(container.IsDetachable);
            Assert.False(container.IsAttached);
            var product = Assert.Single(container.Products);
            Assert.Equal("Analysis", product.Name);
            Assert.Same(container, product.Container);
            Assert.Equal(new[] { "A", "B", "C" }, product.Features.Select(f => f.Name));

            var perpetual = product.Features[0];
            // license_type perpetual makes the feature perpetual and unexpired; export local makes
            // it node-locked.
            Assert.True(perpetual.IsPerpetual && perpetual.IsNodeLocked && perpetual.IsUsable && !perpetual.HasExpired);
            Assert.Equal(int.MaxValue, product.Features[1].Seats);
            Assert.Equal(-1, product.Features[2].Seats);
            Assert.False(product.HasExpired);
            Assert.False(container.HasExpired);
        }

        [Fact]
        public void ContainerWithoutIdIsRejected()
        {
            // An id of only whitespace counts as missing, so the result is null, not a container.
            Assert.Null(LicenseContainer.CreateFromResponse(XElement.Parse("<hasp id=' ' />"), "localhost"));
        }

        [Fact]
        public void FeaturesExpireOnTheirDateAndProductsWhenAllFeaturesHave()
        {
            var xml = XElement.Parse(
                "<hasp id='1'>" +
                $"  <product id='1'><feature name='Old' exp_date='{DaysSince1900(DateTime.UtcNow.AddDays(-1))}' /></product>" +
                "  <product id='2'><feature name='NoDate' /></product>" +
                "  <product id='3' />" +
                "</hasp>");

            var container = LicenseContainer.CreateFromResponse(xml, "localhost");

            Assert.All(container.Products, product => Assert.True(product.HasExpired));
            Assert.True(container.HasExpired);
            Assert.Equal(new DateTime(1900, 1, 31, 0, 0, 0, DateTimeKind.Utc), 30L.ToLicensingDateTime());
        }

        [Fact]
        public void AdminResponseIsReadButTheRefusedProductQueryLeavesTheContainerExpired()
        {
            var xml = XElement.Parse("<hasp><haspid>77</haspid><detachable>1</detachable><iscommuter>1</iscommuter><has_products>1</has_products></hasp>");

            // The container asks the admin API for its products; that query is refused here, so it
            // keeps none and counts as expired.
            var container = LicenseContainer.CreateFromAdminResponse(xml, "localhost", new AdminApi("localhost"));

            Assert.Equal("77", container.Id);
            // Flags in the admin form are 1 for true.
            Assert.True(container.IsDetachable && container.IsAttached);
            Assert.Empty(container.Products);
            Assert.True(container.HasExpired);
        }

        [Fact]
        public void AdminFeatureElementsAreRead()
        {
            var feature = Feature.CreateFromAdminResponse(XElement.Parse(
                "<feature><featurename>F</featurename><localnettext>Network</localnettext><loginlimit>5</loginlimit><unusable>0</unusable></feature>"));

            Assert.False(feature.IsNodeLocked);
            Assert.Equal(5, feature.Seats);
            Assert.True(feature.IsUsable);
            Assert.True(feature.HasExpired);
        }

        [Fact]
        public void EntitlementQueryIsRefusedWithoutALicenceKey()
        {
            // With no licence key present, the query returns null and sets error to the
            // HaspNotFound status's text.
            var licenses = ServerEntitlements.GetEntitlements("localhost", true, out string error);

            Assert.Null(licenses);
            Assert.Equal(Status.HaspNotFound.ToErrorText(), error);
            Assert.Empty(ServerEntitlements.GetProductIdForContainer("1"));
        }
    }
}
