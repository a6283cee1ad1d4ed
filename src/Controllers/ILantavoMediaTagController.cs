using System.Collections.Generic;
using System.ComponentModel;
using De.Lantavo.Common.Model;
using System.Collections.ObjectModel;

namespace De.Lantavo.Client.Common.Controllers
{
    /// <summary>
    /// Contract for the tags applied to media and to print modes.
    /// </summary>
    public interface ILantavoMediaTagController : ILantavoController, ILantavoDownloadAcceptor, INotifyPropertyChanged
    {
        /// <summary>
        /// Tags that can be assigned to media via SetMediaTags.
        /// </summary>
        ObservableCollection<LantavoTag> MediaTags
        {
            get;
        }

        /// <summary>
        /// Tags that can be assigned to print modes via SetPrintModeTags.
        /// </summary>
        ObservableCollection<LantavoPrintModeTag> PrintModeTags
        {
            get;
        }

        #region New Tag Concept classes

        /// <summary>
        /// Media groups prepared for display.
        /// </summary>
        ObservableCollection<LantavoMediaGroupDisplayer> MediaGroupDisplayer
        {
            get;
        }

        #endregion

        /// <summary>
        /// Adds a media tag with the given name.
        /// </summary>
        void CreateMediaTag(string tagName);
        /// <summary>
        /// Adds a print mode tag with the given name.
        /// </summary>
        void CreatePrintModeTag(string tagName);

        /// <summary>
        /// Sets tags for a given LantavoMedia-Entity.
        /// </summary>
        /// <param name="tags">A list of selected tags.</param>
        void SetMediaTags(long mediaId, long mediaGroupId, IEnumerable<int> tags);

        /// <summary>
        /// Sets printmode tags for a given LantavoPrintMode-Entity.
        /// </summary>
        /// <param name="printModeForTag">The print mode for each selected tag.</param>
        void SetPrintModeTags(LantavoMediaIdentifier mediaIdentifier, IDictionary<int, int> printModeForTag);
        
    }
}
