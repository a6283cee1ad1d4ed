using System;
using System.Collections.Generic;
using System.Linq;
using De.Lantavo.Common;
using De.Lantavo.Common.FileSystem;
using De.Lantavo.Common.Model;
using De.Lantavo.GraphicsEngine;

namespace De.Lantavo.Client.Common
{
    /// <summary>
    /// The graphics engine provider interface.
    /// </summary>
    public interface ILantavoGraphicsEngineProvider
    {
        /// <summary>
        /// True once Initialize has completed.
        /// </summary>
        bool Initialized
        {
            get;
        }

        string GraphicsEngineVersion
        {
            get;
        }

        /// <summary>
        /// Must run before previews or file details are requested.
        /// </summary>
        void Initialize();

        /// <summary>
        /// Creates a (standard sized) preview with the active graphics engine of the provider.
        /// </summary>
        /// <param name="customId">custom id of the preview request, can be used to identify the transport in the provider.</param>
        /// <param name="fileDetail">the preview target file</param>
        /// <param name="pageIndex">the page to create a preview of</param>
        /// <param name="previewPath">the already working preview path</param>
        /// <param name="standardPreviewSize">the standard size of the preview that is to be created</param>
        void CreatePreview(Guid customId, LantavoFileDetail fileDetail, int pageIndex, string previewPath, LantavoStandardPreviewSize standardPreviewSize, Action<bool> previewCallback);

        /// <summary>
        /// Renders only the given tiles of a page at the given size and scaling, with the given
        /// filters applied.
        /// </summary>
        void CreateTilePreview(Guid customId, LantavoFileDetail fileDetail, int pageIndex, IEnumerable<LantavoGffPreviewTile> tiles, LantavoPixelSizeWithScaling previewSizeWithScaling, LantavoTilePreviewFilterContainer filterContainer, Action<bool> previewCallback);

        /// <summary>
        /// Cancels previews by the custom ids passed to the create calls.
        /// </summary>
        void CancelPreviewCreation(IEnumerable<Guid> customIds);

        /// <summary>
        /// calculates file details
        /// </summary>
        void CalculateFileDetails(Guid interactionId, Guid? customId, ILantavoFileInfoBasic fileInfoBasic, bool isExtended, bool detectColor);

        /// <summary>
        /// stops the file detail calculation for the given interactions
        /// </summary>
        void CancelFileDetailCalculation(IEnumerable<Guid> interactionIds);

        /// <summary>
        /// Raised when file detail calculation starts and when it ends; each page detail is
        /// reported as it becomes available.
        /// </summary>
        event EventHandler<LantavoGraphicsEngineProviderFileDetailEventArgs> FileDetailsInitialized;

        event EventHandler<LantavoGraphicsEngineProviderFileDetailEventArgs> FileDetailsDone;

        event EventHandler<LantavoGraphicsEngineProviderPageDetailEventArgs> PageDetailAvailable;

        /// <summary>
        /// Erases the graphics engine.
        /// </summary>
        bool EraseGraphicsEngine();

        /// <summary>
        /// Erases the gffVersion file in the data directory of the graphics engine.
        /// Use to enforce gff initialization when Initialize is next called.
        /// </summary>
        void EraseGraphicsEngineVersion();

        /// <summary>
        /// Asynchronously stops the graphics engine.
        /// </summary>
        void StopGraphicsEngine();

        /// <summary>
        /// Checks whether a filedetail can be handled from within the client.
        /// </summary>
        bool CanDoDetectionInClient(ILantavoFileInfoBasic fileInfo);

        /// <summary>
        /// Overload for a file that already has calculated details.
        /// </summary>
        bool CanDoDetectionInClient(LantavoFileDetail fileDetail);

        /// <summary>
        /// True when the preview for this file can be rendered locally.
        /// </summary>
        bool CanDoPreviewInClient(LantavoFileDetail fileDetail);
    }
}
