using System.Threading.Tasks;

namespace Qualefen.SoftwareLicensing.Interfaces
{
    /// <summary>
    /// Interface for C2V upload operations
    /// </summary>
    public interface IC2VUploadService
    {
        /// <summary>
        /// Uploads C2V data to the subscription service
        /// </summary>
        /// <param name="c2vData">The C2V data to upload</param>
        /// <returns>True if the upload was successful, false otherwise</returns>
        Task<bool> UploadC2VAsync(string c2vData);
    }
}
