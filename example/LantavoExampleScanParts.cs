using System;
using System.IO;
using De.Lantavo.Client.Common;
using De.Lantavo.Client.Common.Helpers;
using De.Lantavo.Common;

namespace De.Lantavo.Client.Example
{
    /// <summary>
    /// The example's preview sink: keeps the preview's bytes and gives its size in millimetres.
    /// </summary>
    public sealed class LantavoExamplePreviewManager : ILantavoScanPreviewUpdateManager
    {
        public byte[] LastPreview { get; private set; }

        public LantavoMillimeterSizePlain ConvertStreamToImage(Stream imageStream, LantavoPreviewInfoResponse previewInfoResponse)
        {
            using (var copy = new MemoryStream())
            {
                imageStream.CopyTo(copy);
                LastPreview = copy.ToArray();
            }
            return new LantavoMillimeterSizePlain(previewInfoResponse.PixelWidth / previewInfoResponse.Resolution * 25.4, previewInfoResponse.PixelHeight / previewInfoResponse.Resolution * 25.4);
        }

        public void Reset()
        {
            LastPreview = null;
        }
    }

    /// <summary>
    /// The example controls no services: the scan service runs in the stand-in server.
    /// </summary>
    public sealed class LantavoExampleServiceHelper : ILantavoServiceHelper
    {
        public bool StartService(string serviceName, TimeSpan timeOut) => false;

        public bool StopService(string serviceName, TimeSpan timeOut) => false;
    }
}
