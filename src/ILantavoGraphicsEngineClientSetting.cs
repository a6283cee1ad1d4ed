using De.Lantavo.Common;

namespace De.Lantavo.Client.Common
{
    /// <summary>
    /// Provides an interface for reconfiguring the gff settings of a client.
    /// </summary>
    public interface ILantavoGraphicsEngineClientSetting : ILantavoClientSetting
    {
        /// <summary>
        /// true - enables the graphics engines verbose mode
        /// </summary>
        bool GffVerboseMode
        {
            get;
            set;
        }

        /// <summary>
        /// true - the graphics engine will be periodically stopped when being idle for a while.
        /// </summary>
        bool GffKillIdleGraphicsEngines
        {
            get;
            set;
        }

        /// <summary>
        /// The number of graphics engines that are initialized for compression/decompression when the client wants to create a preview or when the client is about to submit a file.
        /// </summary>
        int NumberOfGffThreads
        {
            get;
            set;
        }

        /// <summary>
        /// Directory that holds the graphics engine's data.
        /// </summary>
        string GraphicsEngineDataPath
        {
            get;
            set;
        }

        /// <summary>
        /// Directory for the graphics engine's debug output.
        /// </summary>
        string GraphicsEngineDebugPath
        {
            get;
            set;
        }
    }
}
