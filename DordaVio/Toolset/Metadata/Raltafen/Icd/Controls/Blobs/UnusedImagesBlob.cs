/*
 * An images blob named "UnusedDisplayImages" with no data of its own. It saves a version number
 * ahead of the base image data and checks that version on load. A reset only clears the images.
 */
using System;
using System.IO;


namespace DordaVio.Toolset.Metadata.Raltafen.Icd.Controls.Blobs
{
    public sealed class UnusedImagesBlob
      : ImagesBlob
    {
        public UnusedImagesBlob()
          : base(s_name, false)
        {
        }

        public UnusedImagesBlob(BlobLoader loader)
          : base(s_name, false)
        {
            Init(loader);
        }

        protected override void OnReset()
        {
            ResetImages();
        }

        protected override Boolean OnLoad(BinaryReader reader)
        {
            var result = false;

            var version = reader.ReadInt32();
            if (version <= s_currentVersion)
            {
                // The base class reads the image data that follows the version number.
                result = base.OnLoad(reader);
            }
            else
            {
                // For data from a newer version, the base data is not read and the load returns
                // false.
                AddErrorMessage(BlobResources.PersistenceVersionTooNew);
            }
            return result;
        }

        protected override void OnSave(BinaryWriter writer)
        {
            // The version must come before the base data, which is the order OnLoad expects.
            writer.Write(s_currentVersion);
            base.OnSave(writer);
        }


        private const Int32 s_currentVersion = 1;
        private const String s_name = "UnusedDisplayImages";
    }
}
