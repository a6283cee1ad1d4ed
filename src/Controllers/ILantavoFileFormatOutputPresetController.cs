using System;
using System.Collections.Generic;
using System.ComponentModel;
using De.Lantavo.Common;
using De.Lantavo.Common.FileSystem;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Client.Common.Controllers
{
    /// <summary>
    /// Contract for the file format output presets, kept as a list of entries like other list entry
    /// controllers and adding the format-specific lookups a preset editor needs.
    /// </summary>
    public interface ILantavoFileFormatOutputPresetController : ILantavoListEntryController<LantavoFileFormatOutputPreset>, INotifyPropertyChanged
    {
        /// <summary>
        /// Returns a new output setting with default values; callers get a fresh instance to fill
        /// in rather than one shared with a stored preset.
        /// </summary>
        LantavoFileFormatOutputSetting CreateDefaultSetting();

        /// <summary>
        /// Returns which setup fields apply to the given output format, so an editor can show only
        /// the fields that format uses.
        /// </summary>
        LantavoFileFormatOutputPresetSetupFields FileFormatOutputPresetSetupFields(LantavoImageDataOutputFormat imageDataFormat);
        /// <summary>
        /// Gets the file compression value information.
        /// </summary>
        /// <param name="fileCompressionMethod">The file compression method.</param>
        /// <returns>A tuple describing the compression value of the specified method.</returns>
        Tuple<bool, int, int, int> FileCompressionValueInformation(LantavoFileCompressionMethod fileCompressionMethod);
        /// <summary>
        /// Gets the file compression methods related to the image data format and the file image color.
        /// </summary>
        /// <param name="imageDataFormat">The image data format</param>
        /// <param name="fileImageColor">The file image color</param>
        /// <returns>The file compression methods associated with the given values</returns>
        IEnumerable<LantavoFileCompressionMethod> FileCompressionMethods(LantavoImageDataOutputFormat imageDataFormat, LantavoColorDepths fileImageColor);
    }
}
