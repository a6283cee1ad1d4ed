using System;
using System.Collections.Generic;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Client.Common
{
    /// <summary>
    /// Communication context for the main service. It adds offline server file operations, whose
    /// results can be null.
    /// </summary>
    public interface ILantavoCommunicationContext : ILantavoCommunicationContextBase<ILantavoService, ILantavoServiceCallback>
    {
        ILantavoClientConnectionSettingReadOnly ReadConnectionSettingForWorkingOffline();

        /// <summary>
        /// Returns null when the call itself fails, so a failed call can be told apart from a false
        /// result.
        /// </summary>
        bool? WriteConnectionSettingForWorkingOffline(ILantavoClientConnectionSettingReadOnly connectionSetting);

        /// <summary>
        /// Copies an image file
        /// </summary>
        /// <param name="sourcePath">Source path</param>
        /// <param name="tagType">preset type</param>
        /// <param name="overwrite">Overwrites existing images</param>
        /// <returns>Is successful (can return null on error)</returns>
        bool? CopyImageFile(string sourcePath, LantavoTagType tagType, bool overwrite);

        /// <summary>
        /// Save the List entry items stored in xml File
        /// </summary>
        /// <typeparam name="T">Type of file item</typeparam>
        /// <param name="items">File items to be saved</param>
        /// <returns>Is successful (can return null)</returns>
        bool? WriteXmlFiles<T>(IEnumerable<T> items) where T : ILantavoListEntry;
    }
}
