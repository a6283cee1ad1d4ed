using System;
using De.Lantavo.Common;
using De.Lantavo.Common.FileSystem;

namespace De.Lantavo.Client.Common.Controllers
{
    /// <summary>
    /// Interface for clients which are able to accept and handle downloads.
    /// </summary>
    public interface ILantavoDownloadAcceptor
    {
        /// <summary>
        /// Determines the path for a download of the specified file.
        /// </summary>
        /// <param name="interactionId">The interactionId.</param>
        /// <param name="customId">A mark to identify the interaction afterwards for user and clients</param>
        /// <param name="interactionCategory">The interactionCategory</param>
        /// <param name="fileInfoBasic">Information about the file which should be downloaded.</param>
        /// <returns>
        /// A tuple with the full path for the specified file 
        /// and a value indicating whether the download should be started.
        /// </returns>
        Tuple<string, bool> GetDownloadPath(Guid interactionId, Guid? customId, LantavoInteractionCategory interactionCategory, ILantavoFileInfoBasic fileInfoBasic);
        /// <summary>
        /// Informs the download receiver that the download has been finished.
        /// </summary>
        /// <param name="interactionId">The interactionId.</param>
        /// <param name="customId">A mark to identify the interaction afterwards for user and clients</param>
        /// <param name="interactionCategory">The interactionCategory</param>
        /// <param name="canceled">Whether the download has been finished by canceling it.</param>
        /// <param name="finalFilePath">The final file path.</param>
        /// <returns><c>true</c> if the handling of the downloaded file could be started, <c>false</c> otherwise.</returns>
        bool InformDownloadFinished(Guid interactionId, Guid? customId, LantavoInteractionCategory interactionCategory, bool canceled, string finalFilePath);
    }
}
