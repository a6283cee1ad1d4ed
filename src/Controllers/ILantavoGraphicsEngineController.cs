using System.ComponentModel;
using De.Lantavo.Common.Model;
using De.Lantavo.Common.FileSystem;

namespace De.Lantavo.Client.Common.Controllers
{
    /// <summary>
    /// Interface for a controller which is responsible for retrieving the graphics engine.
    /// </summary>
    public interface ILantavoGraphicsEngineController : ILantavoController, ILantavoDownloadAcceptor, INotifyPropertyChanged
    {
        /// <summary>
        /// Requests the graphics engine.
        /// </summary>
        void RequestGraphicsEngineDownload();
        /// <summary>
        /// Gets the version of the graphics engine available on the server.
        /// </summary>
        /// <returns>The version of the graphics engine on the server.</returns>
        string GetServerGraphicsEngineVersion();
        /// <summary>
        /// Starts the graphics engine provider.
        /// </summary>
        bool StartGraphicsEngineProvider();
        /// <summary>
        /// Gets the graphics engine provider.
        /// </summary>
        ILantavoGraphicsEngineProvider GraphicsEngineProvider
        {
            // Only meaningful after StartGraphicsEngineProvider has returned true; before that the
            // provider may not be ready.
            get;
        }
    }
}
