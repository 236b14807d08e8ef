/*
 * LicenseFile.Write must let a refused detach's LicensingException through with its status and
 * leave no file at the target path.
 */
using System.IO;
using Qualefen.SoftwareLicensing;
using Xunit;

namespace Licensing.Tests
{
    public class LicenseFileTests
    {
        [Fact]
        public void RefusedLoanLeavesNoLicenceFile()
        {
            string file = Path.Combine(Path.GetTempPath(), "Loan_99_" + Path.GetRandomFileName() + ".v2c");

            var refusal = Assert.Throws<LicensingException>(() => LicenseFile.Write(file, () => Native.Detach("99", "1", 7, new MemoryStream(new byte[] { 1 }))));

            Assert.Equal(Status.HaspNotFound, refusal.Status);
            Assert.False(File.Exists(file));
        }
    }
}
