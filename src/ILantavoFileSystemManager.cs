using System.Collections.ObjectModel;
using De.Lantavo.Common;
using De.Lantavo.Common.FileSystem;

namespace De.Lantavo.Client.Common
{
    /// <summary>
    /// An interface for a file system manager.
    /// </summary>
    public interface ILantavoFileSystemManager
    {
        /// <summary>
        /// Filled by Initialize and not updated automatically.
        /// </summary>
        ObservableCollection<ILantavoDirectoryInfo> RemovableStorageDevices
        {
            get;
        }

        /// <summary>
        /// True, when the <see cref="Initialize"/> method has been previously called successfully.
        /// </summary>
        bool Initialized
        {
            get;
        }

        /// <summary>
        /// Gets the list of removable storage devices attached to the computer.
        /// This is a manual method call, no automatic observation is provided.
        /// </summary>
        void Initialize();

        /// <summary>
        /// Creates a module for accessing the given mailbox.
        /// </summary>
        ILantavoMailboxModule CreateMailboxModule(LantavoMailboxInfo mailboxInfo);
    }
}
