using System;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Client.Common
{
    /// <summary>
    /// Provides information about the LantavoFileDetail of GraphicsEngine that are to be pushed
    /// to the GraphicsEngine
    /// </summary>
    public class LantavoGraphicsEngineProviderFileDetailEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the LantavoFileDetail of the file with specific engine instructions
        /// </summary>
        public LantavoFileDetail FileDetail { get; private set; }

        /// <summary>
        /// Gets a unique id for the engine interaction
        /// </summary>
        public Guid InteractionId { get; private set; }

        /// <summary>
        /// Gets an optional custom interaction id
        /// </summary>
        public Guid? CustomId { get; private set; }

        /// <summary>
        /// Initializes a new instance of the LantavoGraphicsEngineProviderFileDetailEventArgs class
        /// </summary>
        /// <param name="fileDetail">the filedetail</param>
        /// <param name="interactionId">the interaction id</param>
        /// <param name="customId">an optional custom id</param>
        public LantavoGraphicsEngineProviderFileDetailEventArgs(LantavoFileDetail fileDetail, Guid interactionId, Guid? customId)
            : base()
        {
            // All values are fixed at construction. CustomId is null when no custom id was given,
            // and InteractionId is stored as passed, with no check of its value.
            FileDetail = fileDetail;
            InteractionId = interactionId;
            CustomId = customId;
        }
    }

    /// <summary>
    /// Provides information about the LantavoPageDetail of GraphicsEngine that are to be pushed
    /// to the GraphicsEngine
    /// </summary>
    public class LantavoGraphicsEngineProviderPageDetailEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the LantavoPageDetail of the file and the page with specific engine instructions
        /// </summary>
        public LantavoPageDetail PageDetail { get; private set; }

        /// <summary>
        /// Gets the index of the current page detail within the complete page details to be able to load it
        /// </summary>
        public int IndexWithinPageDetails { get; private set; }

        /// <summary>
        /// Gets a unique id for the engine interaction
        /// </summary>
        public Guid InteractionId { get; private set; }

        /// <summary>
        /// Gets an optional custom interaction id
        /// </summary>
        public Guid? CustomId { get; private set; }

        /// <summary>
        /// Initializes a new instance of the LantavoGraphicsEngineProviderPageDetailEventArgs class
        /// </summary>
        /// <param name="pageDetail">the pagedetail</param>
        /// <param name="indexWithinPageDetails">the index in a list if pagedetails</param>
        /// <param name="interactionId">the interaction id</param>
        /// <param name="customId">an optional custom id</param>
        public LantavoGraphicsEngineProviderPageDetailEventArgs(LantavoPageDetail pageDetail, int indexWithinPageDetails, Guid interactionId, Guid? customId)
            : base()
        {
            // All values are fixed at construction. IndexWithinPageDetails is the position of
            // PageDetail in the full list of page details and is stored without a range check.
            PageDetail = pageDetail;
            IndexWithinPageDetails = indexWithinPageDetails;
            InteractionId = interactionId;
            CustomId = customId;
        }
    }
}
