using System.IO;
using De.Lantavo.Common;

namespace De.Lantavo.Client.Common
{
    /// <summary>
    /// Turns received scan preview data into an image. Reset clears the manager's state.
    /// </summary>
    public interface ILantavoScanPreviewUpdateManager
    {
        /// <summary>
        /// Called when received data are to be transfered to the physical layer.
        /// </summary>
        /// <param name="imageStream">The bitmap data.</param>
        /// <param name="previewInfoResponse">The meta data.</param>
        LantavoMillimeterSizePlain ConvertStreamToImage(Stream imageStream, LantavoPreviewInfoResponse previewInfoResponse);

        /// <summary>
        /// Clears state between scans.
        /// </summary>
        void Reset();
    }
}
