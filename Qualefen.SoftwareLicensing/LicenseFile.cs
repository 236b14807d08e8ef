using System;
using System.Globalization;
using System.IO;
using Microsoft.Win32;

namespace Qualefen.SoftwareLicensing
{
    /// <summary>
    /// A licence file (V2C) made for another computer: a loan, a transfer or a cancelled loan. Its
    /// name tells what it holds: "{type}_{container id}_{time}.v2c".
    /// </summary>
    public class LicenseFile
    {
        private const string s_extension = ".v2c";

        public string FilePath { get; set; }

        /// <summary>Gets the id of the container the file was made from.</summary>
        public string Key { get; private set; }

        public LicenseType Type { get; private set; }

        public bool IsValid { get; private set; }

        /// <summary>
        /// Reads the type and container id from the name of an existing licence file.
        /// </summary>
        public void ProcessFile(string filePath)
        {
            FilePath = filePath;
            Key = null;
            Type = default(LicenseType);
            IsValid = false;

            string[] parts = Path.GetFileNameWithoutExtension(filePath ?? string.Empty).Split('_');

            if (File.Exists(filePath) && parts.Length >= 2 && !string.IsNullOrWhiteSpace(parts[1])
                && Enum.TryParse(parts[0], out LicenseType type) && Enum.IsDefined(typeof(LicenseType), type))
            {
                Key = parts[1];
                Type = type;
                IsValid = true;
            }
        }

        /// <summary>
        /// Loans a product to the computer that made the recipient file, for the given number of days.
        /// </summary>
        /// <param name="file">Set to the chosen file once it is created; stays empty when the user cancels.</param>
        public static void Detach(string containerId, string productId, string productName, int days, Stream recipient, ref string file)
        {
            if (ChooseFile(LicenseType.Loan, containerId, productName, ref file))
            {
                Write(file, () => Native.Detach(containerId, productId, days, recipient));
            }
        }

        /// <summary>
        /// Transfers a container to the computer that made the recipient file.
        /// </summary>
        public static void Rehost(string containerId, Stream recipient, ref string file)
        {
            if (ChooseFile(LicenseType.Transfer, containerId, null, ref file))
            {
                Write(file, () => Native.Rehost(containerId, recipient));
            }
        }

        /// <summary>
        /// Returns a loaned container to the computer it came from.
        /// </summary>
        public static void CancelLoan(string containerId, ref string file)
        {
            if (ChooseFile(LicenseType.CancelledLoan, containerId, null, ref file))
            {
                Write(file, () => Native.CancelLoan(containerId));
            }
        }

        private static bool ChooseFile(LicenseType type, string containerId, string productName, ref string file)
        {
            string name = string.Format(CultureInfo.InvariantCulture, "{0}_{1}_{2:yyyyMMdd_HHmmss}", type, containerId, DateTime.Now);
            if (!string.IsNullOrEmpty(productName))
            {
                name += "_" + string.Join("-", productName.Split(Path.GetInvalidFileNameChars()));
            }

            SaveFileDialog saveFileDialog = new SaveFileDialog()
            {
                Filter = LicensingResources.LicenseFileFilter,
                DefaultExt = s_extension,
                FileName = name + s_extension
            };

            if (saveFileDialog.ShowDialog() == true)
            {
                file = saveFileDialog.FileName;
                return true;
            }

            return false;
        }

        /// <summary>
        /// The file is created before the licence is made, so no licence is made that cannot be
        /// saved; when the runtime refuses, the file is removed.
        /// </summary>
        internal static void Write(string file, Func<Stream> makeLicense)
        {
            try
            {
                using (FileStream output = File.Create(file))
                using (Stream license = makeLicense())
                {
                    license.CopyTo(output);
                }
            }
            catch (LicensingException)
            {
                File.Delete(file);
                throw;
            }
        }
    }
}
