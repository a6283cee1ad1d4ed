using System.Collections.Generic;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Client.Common
{
    /// <summary>
    /// Controls the local server that is used while working offline, and its stored setting and
    /// data files.
    /// </summary>
    public interface ILantavoClientOfflineServerManager
    {
        /// <summary>
        /// Gets true, when the local offline server is currently running.
        /// Else, gets false.
        /// </summary>
        bool IsOfflineServerRunning
        {
            get;
        }

        /// <summary>
        /// Starts an instance of the local offline server.
        /// </summary>
        /// <param name="serverType">The serverType to instantiate as.</param>
        void StartOfflineServer(LantavoServerType serverType);

        /// <summary>
        /// Stops the local offline server.
        /// </summary>
        void StopOfflineServer();

        /// <summary>
        /// Reads the connection setting stored for offline work.
        /// </summary>
        ILantavoClientConnectionSettingReadOnly ReadConnectionSettingForWorkingOffline();

        /// <summary>
        /// Stores the given setting for offline work. Returns false when it could not be written.
        /// </summary>
        bool WriteConnectionSettingForWorkingOffline(ILantavoClientConnectionSettingReadOnly connectionSetting);

        /// <summary>
        /// Copies an image file
        /// </summary>
        /// <param name="sourcePath">Source path</param>
        /// <param name="tagType">preset type</param>
        /// <param name="overwrite">Overwrites existing images</param>
        /// <returns>Is successful</returns>
        bool CopyImageFile(string sourcePath, LantavoTagType tagType, bool overwrite);

        /// <summary>
        /// Save the List entry items stored in xml File
        /// </summary>
        /// <typeparam name="T">Type of file item</typeparam>
        /// <param name="items">File items to be saved</param>
        /// <returns>Is successful</returns>
        bool WriteXmlFiles<T>(IEnumerable<T> items) where T : ILantavoListEntry;
    }
}
