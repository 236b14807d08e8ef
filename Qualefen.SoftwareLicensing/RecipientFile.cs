using System;
using System.IO;
using Microsoft.Win32;

namespace Qualefen.SoftwareLicensing
{
    /// <summary>
    /// The recipient file of a computer, which a licence holder needs to make a loan or a transfer
    /// for it.
    /// </summary>
    public class RecipientFile
    {
        private const string s_extension = ".id";

        public string FilePath { get; set; }

        /// <summary>Gets the content of the imported recipient file, or null.</summary>
        public Stream Stream { get; private set; }

        /// <summary>
        /// Lets the user choose a recipient file and reads it; nothing changes when the user cancels.
        /// </summary>
        public void Import()
        {
            OpenFileDialog openFileDialog = new OpenFileDialog()
            {
                Filter = LicensingResources.RecipientFileFilter,
                FileName = FilePath
            };

            if (openFileDialog.ShowDialog() == true)
            {
                Stream = new MemoryStream(File.ReadAllBytes(openFileDialog.FileName));
                FilePath = openFileDialog.FileName;
            }
        }

        /// <summary>
        /// Saves the recipient information of this computer to a file the user chooses.
        /// </summary>
        public static void Generate()
        {
            using (Stream recipient = Native.GetRecipientInformation())
            {
                SaveFileDialog saveFileDialog = new SaveFileDialog()
                {
                    Filter = LicensingResources.RecipientFileFilter,
                    DefaultExt = s_extension,
                    FileName = Environment.MachineName + s_extension
                };

                if (saveFileDialog.ShowDialog() == true)
                {
                    using (FileStream output = File.Create(saveFileDialog.FileName))
                    {
                        recipient.CopyTo(output);
                    }
                }
            }
        }
    }
}
