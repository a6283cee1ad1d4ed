using System.ComponentModel;
using De.Lantavo.Common;

namespace De.Lantavo.Client.Common.Controllers
{
    /// <summary>
    /// Interface for a controller which is responsible for synchronizing to and processing software updates
    /// </summary>
    public interface ILantavoSoftwareUpdateController : ILantavoController, ILantavoDownloadAcceptor, INotifyPropertyChanged, ILantavoServiceCallbackSoftwareUpdate
    {
        /// <summary>
        /// Gets or sets a value indicating whether a restart is needed to finish processing software updates
        /// </summary>
        bool RestartRequired
        {
            // Settable so the update handling can mark that a restart is needed and callers can
            // reset the mark afterwards.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the storage location of the local files produced by the updates
        /// </summary>
        string LocalFileStorageDirectory
        {
            // Folder where files produced by updates are stored; set this before updates are
            // processed.
            get;
            set;
        }

        /// <summary>
        /// Requests the controller to stop, i.e. close all open ressources such as file access, and using a synchronous call
        /// </summary>
        void Stop();
    }
}
