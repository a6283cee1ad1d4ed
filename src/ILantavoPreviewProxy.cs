using System;
using System.Collections.Generic;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;
using De.Lantavo.GraphicsEngine;

namespace De.Lantavo.Client.Common
{
    /// <summary>
    /// Requests previews from the server by file fingerprint and page. The bool results report
    /// whether the request was accepted.
    /// </summary>
    public interface ILantavoPreviewProxy
    {
        /// <param name="fileFingerprint">Fingerprint of the file.</param>
        /// <param name="pageIndex">the page index</param>
        /// <param name="standardPreviewSize">the standard size of the preview.</param>
        /// <param name="customId">Optional custom id.</param>
        bool RequestPreviewTransfer(string fileFingerprint, int pageIndex, LantavoStandardPreviewSize standardPreviewSize, Guid? customId);

        /// <param name="fileFingerprint">Fingerprint of the file.</param>
        /// <param name="pageIndex">the page index</param>
        /// <param name="previewSize">the prepared preview size.</param>
        /// <param name="customId">Optional custom id.</param>
        bool RequestPreviewTransfer(string fileFingerprint, int pageIndex, LantavoPixelSize previewSize, Guid? customId);

        /// <summary>
        /// don't wait for previews to finish being cancelled, they may be disposed already..
        /// </summary>
        void CancelPreviewCreation(IEnumerable<Guid> requestIds);

        /// <param name="fileFingerprint">Fingerprint of the file.</param>
        /// <param name="pageIndex">the page index</param>
        /// <param name="tiles">the requested tiles.</param>
        /// <param name="previewSizeWithScaling">the size of the preview with its scaling.</param>
        /// <param name="customId">Optional custom id.</param>
        /// <param name="filterContainer">the filters to apply.</param>
        bool RequestTilePreviewTransfer(string fileFingerprint, int pageIndex, IEnumerable<LantavoGffPreviewTile> tiles, LantavoPixelSizeWithScaling previewSizeWithScaling, Guid? customId, LantavoTilePreviewFilterContainer filterContainer);
    }
}
