/*
 * Writes a fixed BootstrapperApplicationData.xml beside the assembly that holds
 * BootstrapperApplicationData, then checks what that class reads from it. The class reads the file
 * only once per process, so the static constructor writes the file before any test touches the
 * class. The tests check which WixBalCondition entries become launch conditions and which display
 * names come from WixPackageProperties.
 */
using System.IO;
using System.Linq;
using Qualefen.BootstrapperApplication;
using Xunit;

namespace Bootstrapper.Tests
{
    /// <summary>
    /// BootstrapperApplicationData reads, once per process, the BootstrapperApplicationData.xml
    /// that Burn writes beside the bootstrapper application's assembly.
    /// </summary>
    public class BootstrapperApplicationDataTests
    {
        /// <summary>
        /// The condition without a Message is left out of LaunchConditions. NetFx48 appears twice,
        /// and AfterDuplicate comes after that duplicate, which the display-name test uses.
        /// </summary>
        private const string s_data =
@"<?xml version='1.0' encoding='utf-8'?>
<BootstrapperApplicationData xmlns='http://schemas.microsoft.com/wix/2010/BootstrapperApplicationData'>
  <WixBalCondition Condition='VersionNT &gt;= v6.1' Message='Needs Windows 7 or later.' />
  <WixBalCondition Condition='Installed' />
  <WixBalCondition Condition='NETFRAMEWORK45 &gt;= 528040' Message='Needs .NET Framework 4.8.' />
  <WixPackageProperties Package='NetFx48' DisplayName='.NET Framework 4.8' />
  <WixPackageProperties Package='ToolboxMsi' />
  <WixPackageProperties Package='LicensingMsi' DisplayName='Software Licensing' />
  <WixPackageProperties Package='NetFx48' DisplayName='Duplicate entry' />
  <WixPackageProperties Package='AfterDuplicate' DisplayName='Never read' />
</BootstrapperApplicationData>";

        /// <summary>
        /// Runs before the first test in this class, so the file exists when
        /// BootstrapperApplicationData first reads it.
        /// </summary>
        static BootstrapperApplicationDataTests()
        {
            string folder = Path.GetDirectoryName(typeof(BootstrapperApplicationData).Assembly.Location);
            File.WriteAllText(Path.Combine(folder, "BootstrapperApplicationData.xml"), s_data);
        }

        [Fact]
        public void LaunchConditionsAreTheCompleteWixBalConditions()
        {
            // The expected conditions have the XML's &gt; unescaped to >.
            Assert.Equal(
                new[] { "VersionNT >= v6.1|Needs Windows 7 or later.", "NETFRAMEWORK45 >= 528040|Needs .NET Framework 4.8." },
                BootstrapperApplicationData.LaunchConditions.Select(c => c.Condition + "|" + c.FailureMessage));
        }

        [Fact]
        public void DisplayNamesComeFromPackagePropertiesUpToADuplicate()
        {
            Assert.Equal(".NET Framework 4.8", BootstrapperApplicationData.GetDisplayName("NetFx48"));
            Assert.Equal("Software Licensing", BootstrapperApplicationData.GetDisplayName("LicensingMsi"));
            // ToolboxMsi has no DisplayName attribute. AfterDuplicate is only listed after the
            // repeated NetFx48, so neither has a name.
            Assert.Null(BootstrapperApplicationData.GetDisplayName("ToolboxMsi"));
            Assert.Null(BootstrapperApplicationData.GetDisplayName("AfterDuplicate"));
            // A null package name gives an empty string, not null.
            Assert.Equal(string.Empty, BootstrapperApplicationData.GetDisplayName(null));
        }
    }
}
