/*
 * Tests the user settings. These cover culture detection and scheme changes in UnitSchemeManager,
 * display properties and aliases that follow the scheme, stored recent and favourite outings,
 * change tracking in the outing collection, and account save and load with its version check. The
 * storage classes are used as they are, so what one instance saves is what a new instance loads,
 * and the assembly runs its test classes one at a time.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Threading;
using DordaVio;
using Qualefen.Toolbox;
using Qualefen.Toolbox.Accounts;
using Qualefen.Toolbox.Infrastructure;
using Qualefen.Toolbox.ViewModels;
using Xunit;

namespace Toolbox.App.Tests
{
    /// <summary>
    /// Settings: the unit scheme and the units it picks, the recent outing lists and the saved
    /// accounts.
    /// </summary>
    public class SettingsTests
    {
        /// <summary>
        /// The thread culture is swapped only while a manager is built and its detected scheme
        /// read, and restored in finally so later tests keep the previous culture.
        /// </summary>
        private static UnitScheme DetectedIn(string culture)
        {
            CultureInfo previous = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo(culture);
            try
            {
                return new UnitSchemeManager().DetectedUnitScheme;
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = previous;
            }
        }

        [Fact]
        public void AutomaticSchemeIsDetectedFromTheCultureOnFirstReadWithoutAChangeEvent()
        {
            // en-GB is detected as UK and en-US as US.
            Assert.Equal(UnitScheme.UK, DetectedIn("en-GB"));
            Assert.Equal(UnitScheme.US, DetectedIn("en-US"));

            var manager = new UnitSchemeManager();
            bool raised = false;
            manager.UnitSchemeChanged += (s, e) => raised = true;
            // The saved default is Auto, which the manager treats as not yet detected.
            manager.UnitScheme = UnitScheme.Auto;

            // Assigning Auto makes UnitScheme read back as the detected scheme, and no
            // UnitSchemeChanged event is raised for it.
            Assert.Equal(manager.DetectedUnitScheme, manager.UnitScheme);
            Assert.False(raised);
        }

        [Fact]
        public void DisplayPropertiesFollowTheUnitSchemeForUnitRangeAndSupport()
        {
            var manager = new UnitSchemeManager { UnitScheme = UnitScheme.Metric };
            // Under Metric the speed uses kph, a range of 0 to 300 and the name "Speed (kph)".
            // Switching the manager to US changes the unit to mph and the range to the US range of
            // 0 to 200, with no second SetUnitSchemeManager call, so the properties follow the
            // manager's change.
            var speed = new ChannelDisplayProperties("Speed", "Speed", Quantity.Velocity, Unit.Kph, Unit.Mph, Unit.Mph, 0, Color.Blue,
                displayRange: new Qualefen.Toolbox.Range(0, 300), usDisplayRange: new Qualefen.Toolbox.Range(0, 200));
            speed.SetUnitSchemeManager(manager);

            Assert.Equal(Unit.Kph, speed.Unit);
            Assert.Equal(300, speed.DisplayRange.Maximum);
            Assert.Equal("Speed (kph)", speed.NameAndUnit);

            manager.UnitScheme = UnitScheme.US;
            Assert.Equal(Unit.Mph, speed.Unit);
            Assert.Equal(200, speed.DisplayRange.Maximum);
        }

        [Fact]
        public void UnitStringFollowsASchemeChangeAfterItWasRead()
        {
            var manager = new UnitSchemeManager { UnitScheme = UnitScheme.Metric };
            var speed = new ChannelDisplayProperties("Speed", "Speed", Quantity.Velocity, Unit.Kph, Unit.Mph, Unit.Mph, 0, Color.Blue);
            speed.SetUnitSchemeManager(manager);
            // UnitString is read before the change so the test shows that an earlier read is not
            // kept: NameAndUnit afterwards reads mph.
            Assert.Equal("kph", speed.UnitString);

            manager.UnitScheme = UnitScheme.US;
            Assert.Equal("Speed (mph)", speed.NameAndUnit);
        }

        [Fact]
        public void AliasesNeedAUnitSchemeManagerAndSkipPropertiesTheSchemeDoesNotSupport()
        {
            var resolver = new MetricAliasResolver();
            var metricOnly = new MetricDisplayProperties("Top Speed", "Top Speed", "kph", 0, null, supportedUnitSchemes: SupportedUnitScheme.Metric);

            // Adding an alias before a UnitSchemeManager is assigned throws
            // InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => resolver.Add("Top Speed", metricOnly));

            var manager = new UnitSchemeManager { UnitScheme = UnitScheme.UK };
            resolver.UnitSchemeManager = manager;
            // Under UK the metric-only property is accepted, but Resolve gives null for it.
            // Assigning the manager a second time throws, even when it is the same manager.
            resolver.Add("Top Speed", metricOnly);
            Assert.Null(resolver.Resolve("Top Speed"));
            Assert.Throws<InvalidOperationException>(() => resolver.UnitSchemeManager = manager);

            manager.UnitScheme = UnitScheme.Metric;
            // Once the scheme is Metric, adding the alias again makes Resolve return the very same
            // instance.
            resolver.Add("Top Speed", metricOnly);
            Assert.Same(metricOnly, resolver.Resolve("Top Speed"));
        }

        [Fact]
        public void RecentAndFavouriteOutingsAreSavedApartForCurrentAndDatumOutings()
        {
            var current = new RecentCurrentOutingsListStorage();
            var datum = new RecentDatumOutingsListStorage();
            var opened = new DateTime(2024, 5, 1, 10, 30, 0);

            // The current and datum lists are stored apart: saving an empty datum list leaves the
            // current list alone. The recent list is read back through a new storage object, so
            // FileLocation and FileLastOpenedDate come from what was saved and not from the
            // instance.
            current.SaveRecentOutings(new List<OutingInfo> { new OutingInfo { OutingName = "Run 3", FileLocation = "run3.pds", FileLastOpenedDate = opened } });
            current.SaveFavoriteOutings(new List<OutingInfo> { new OutingInfo { OutingName = "Best", FileLocation = "best.pds", IsFavorite = true } });
            datum.SaveRecentOutings(new List<OutingInfo>());

            OutingInfo recent = Assert.Single(new RecentCurrentOutingsListStorage().LoadRecentOutings());
            Assert.Equal("run3.pds", recent.FileLocation);
            Assert.Equal(opened, recent.FileLastOpenedDate);
            Assert.True(Assert.Single(current.LoadFavoriteOutings()).IsFavorite);
            Assert.Empty(datum.LoadRecentOutings());
        }

        [Fact]
        public void AnOutingPutInPlaceOfAnotherIsWatchedAndTheOneReplacedIsNot()
        {
            var outings = new OutingInfoViewModelsCollection { new OutingInfoViewModel { OutingName = "Run 1" } };
            OutingInfoViewModel replaced = outings[0];
            var replacement = new OutingInfoViewModel { OutingName = "Run 2" };
            // The item is replaced through the indexer, and the handler is attached afterwards so
            // only the later renames count. Renaming the replaced item must raise nothing.
            // Renaming the replacement raises CollectionChanged with it as the new item, so the
            // collection stops watching the old item and watches the new one.
            outings[0] = replacement;
            var changed = new List<object>();
            outings.CollectionChanged += (sender, e) => changed.Add(e.NewItems[0]);

            replaced.OutingName = "Run 1 again";
            replacement.OutingName = "Run 2 again";

            Assert.NotEmpty(changed);
            Assert.All(changed, item => Assert.Same(replacement, item));
        }

        [Fact]
        public void AccountsAreSavedAndLoadedAndAnotherVersionIsRefused()
        {
            // A default AccountManager is saved and then loaded by another manager. Position equal
            // to Length shows Load reads exactly what Save wrote, and the YouTube account comes
            // back logged out.
            var stream = new MemoryStream();
            using (var manager = new AccountManager())
                manager.Save(new BinaryWriter(stream));

            stream.Position = 0;
            using (var manager = new AccountManager())
            {
                manager.Load(new BinaryReader(stream));
                Assert.Equal(stream.Length, stream.Position);
                Assert.Equal(AccountStatus.LoggedOut, manager.GetAccount(AccountType.YouTube).Status);
            }

            var other = new MemoryStream();
            // An int 2 at the start of the stream is refused by Load with
            // InvalidOperationException.
            new BinaryWriter(other).Write(2);
            other.Position = 0;
            using (var manager = new AccountManager())
                Assert.Throws<InvalidOperationException>(() => manager.Load(new BinaryReader(other)));
        }
    }
}
