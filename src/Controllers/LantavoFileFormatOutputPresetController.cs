/*
 * Manages file-format output presets as a list entry controller: the base class gets a fetch
 * delegate calling ServiceGetFileFormatOutputPresets, a save delegate calling
 * ServiceAddUpdateFileFormatOutputPresets, and the FileFormatOutputPresets change kind. On top of
 * the list handling it answers option questions for output settings: a default setting, which
 * setup fields belong to an image format, the value range of a compression method, and which
 * compression methods fit a format and color depth. These lookups are fixed tables that read no
 * controller state. Construction registers the instance in the provider registry and only then
 * calls FinalizeConstructor.
 */
namespace De.Lantavo.Client.Common.Controllers
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using De.Lantavo.Common;
    using De.Lantavo.Common.Model;

    #endregion

    /// <summary>
    ///     Implements a list entry controller for file preset output formats.
    /// </summary>
    public class LantavoFileFormatOutputPresetController : LantavoListEntryController<LantavoFileFormatOutputPreset>, ILantavoFileFormatOutputPresetController
    {
        #region Constructors and Destructors

        /// <summary>
        ///     Initializes a new instance of the <see cref="LantavoFileFormatOutputPresetController" /> class.
        /// </summary>
        /// <param name="communicationContext">The communication context.</param>
        /// <param name="changesManager">The changes manager.</param>
        /// <param name="connectionController">The connection controller.</param>
        /// <param name="providers">The providers.</param>
        /// <remarks>
        ///     Registers itself as file format output preset provider.
        ///     Works with changes <see cref="LantavoChanges.FileFormatOutputPresets" />.
        /// </remarks>
        /// <exception cref="ArgumentNullException">If either argument is null.</exception>
        public LantavoFileFormatOutputPresetController(ILantavoCommunicationContext communicationContext, ILantavoChangesManager changesManager, ILantavoConnectionController connectionController, ILantavoProviders providers)
            : base(
                communicationContext,
                changesManager,
                connectionController,
                context => context.Execute(service => service.ServiceGetFileFormatOutputPresets()),
                (context, entries) => context.Execute(service => service.ServiceAddUpdateFileFormatOutputPresets(entries)),
                LantavoChanges.FileFormatOutputPresets)
        {
            // This check runs only after the base constructor has already run with the other
            // arguments, so a null providers still throws but after the base part is set up.
            if (providers == null)
            {
                throw new ArgumentNullException("providers");
            }

            // Registration comes before FinalizeConstructor, so the provider slot already points
            // at this instance when finalization runs.
            providers.FileFormatOutputPresetProvider = this;
            FinalizeConstructor();
        }

        #endregion

        #region ILantavoFileFormatOutputPresetController

        /// <summary>
        ///     Creates a default setting.
        /// </summary>
        /// <returns>
        ///     A default setting.
        /// </returns>
        public LantavoFileFormatOutputSetting CreateDefaultSetting()
        {
            var setting = new LantavoFileFormatOutputSetting();
            // The default setting is built from the BmpOs2 output format, which
            // FileFormatOutputPresetSetupFields maps to its BmpOs2 field set.
            setting.ResetToDefault(LantavoImageDataOutputFormat.BmpOs2);
            return setting;
        }

        /// <summary>
        ///     Gets the file format output preset setup fields.
        /// </summary>
        /// <param name="imageDataFormat">The image data format.</param>
        /// <returns>
        ///     A <see cref="LantavoFileFormatOutputPresetSetupFields" />.
        /// </returns>
        public LantavoFileFormatOutputPresetSetupFields FileFormatOutputPresetSetupFields(LantavoImageDataOutputFormat imageDataFormat)
        {
            // Each known format maps to the setup field set of the same name; any other value,
            // including an out-of-range enum value, falls to None.
            switch (imageDataFormat)
            {
                case LantavoImageDataOutputFormat.Png:
                    return LantavoFileFormatOutputPresetSetupFields.Png;
                case LantavoImageDataOutputFormat.Jpeg2000J2k:
                    return LantavoFileFormatOutputPresetSetupFields.Jpeg2000J2k;
                case LantavoImageDataOutputFormat.Jpeg:
                    return LantavoFileFormatOutputPresetSetupFields.Jpeg;
                case LantavoImageDataOutputFormat.Tiff:
                    return LantavoFileFormatOutputPresetSetupFields.Tiff;
                case LantavoImageDataOutputFormat.BmpWindows30:
                    return LantavoFileFormatOutputPresetSetupFields.BmpWindows30;
                case LantavoImageDataOutputFormat.BmpOs2:
                    return LantavoFileFormatOutputPresetSetupFields.BmpOs2;
                default:
                    return LantavoFileFormatOutputPresetSetupFields.None;
            }
        }

        /// <summary>
        ///     Gets the file compression value information, e.g. whether it is multiple choice and default value.
        /// </summary>
        /// <param name="fileCompressionMethod">The file compression method.</param>
        /// <returns>
        ///     A <see cref="Tuple" /> containing whether value is multiple choice (i.e. radio buttons vice check boxes) plus the minimum, maximum and default value.
        /// </returns>
        public Tuple<bool, int, int, int> FileCompressionValueInformation(LantavoFileCompressionMethod fileCompressionMethod)
        {
            // The tuple reads (isMultipleChoice, minimum, maximum, default); for example Jpeg2000
            // gives a range of 10 to 100 with default 80, and each default lies inside its range.
            switch (fileCompressionMethod)
            {
                case LantavoFileCompressionMethod.Jpeg:
                    return Tuple.Create(true, 1, 5, 3);
                case LantavoFileCompressionMethod.Jpeg2000:
                    return Tuple.Create(true, 10, 100, 80);
                case LantavoFileCompressionMethod.Jpeg2000Lossless:
                    return Tuple.Create(true, 1, 2000, 25);
            }

            // Methods without a tunable value, such as Flate, Rle or None, get false with all
            // three numbers zero.
            return Tuple.Create(false, 0, 0, 0);
        }

        /// <summary>
        ///     Gets an enumeration of the compression methods allowed for the given output options.
        /// </summary>
        /// <param name="imageDataFormat">A <see cref="LantavoImageDataOutputFormat" />.</param>
        /// <param name="fileImageColor">Image color.</param>
        /// <returns>
        ///     An enumeration of <see cref="LantavoFileCompressionMethod" /> independent of the application state.
        ///     In any case the first is most older and can always be used as fallback.
        /// </returns>
        public IEnumerable<LantavoFileCompressionMethod> FileCompressionMethods(LantavoImageDataOutputFormat imageDataFormat, LantavoColorDepths fileImageColor)
        {
            // Exactly one color-depth flag must be given: zero, or two flags combined such as
            // ColorLess with Color8Bit8Bpp, has a set-bit count other than one and throws.
            if (((uint)fileImageColor).NumberOfSetBits() != 1)
            {
                throw new InvalidOperationException(String.Format(CultureInfo.CurrentCulture, "Exactly one bit must be set! {0}=0x{1:x}", "fileImageColor", (uint)fileImageColor));
            }

            // Order in each list matters because callers take the first entry as the default and
            // fallback; a pair with no matching case leaves the list empty.
            var list = new List<LantavoFileCompressionMethod>(); // First entry is default in all cases
            switch (imageDataFormat)
            {
                case LantavoImageDataOutputFormat.Png:
                    // For Png the three 8-bit depths break without adding anything, so only
                    // ColorLess yields a method (Flate).
                    switch (fileImageColor)
                    {
                        case LantavoColorDepths.Color8Bit2Bpp:
                        case LantavoColorDepths.Color8Bit4Bpp:
                        case LantavoColorDepths.Color8Bit8Bpp:
                            break;
                        case LantavoColorDepths.ColorLess:
                            list.Add(LantavoFileCompressionMethod.Flate);
                            break;
                    }
                    break;
                // Color8Bit4Bpp has no case here or in any later format, so for every format
                // except Png it yields an empty list, the same as for Png's own 8-bit depths.
                case LantavoImageDataOutputFormat.Jpeg2000J2k:
                    switch (fileImageColor)
                    {
                        // Colorless J2k output offers Flate then Jpeg, while 2 and 8 bits per
                        // pixel offer Jpeg then Jpeg2000.
                        case LantavoColorDepths.ColorLess:
                            list.AddRange(new[] { LantavoFileCompressionMethod.Flate, LantavoFileCompressionMethod.Jpeg });
                            break;
                        case LantavoColorDepths.Color8Bit2Bpp:
                        case LantavoColorDepths.Color8Bit8Bpp:
                            list.AddRange(new[] { LantavoFileCompressionMethod.Jpeg, LantavoFileCompressionMethod.Jpeg2000 });
                            break;
                    }
                    break;
                case LantavoImageDataOutputFormat.Jpeg:
                    switch (fileImageColor)
                    {
                        // Jpeg output offers nothing for ColorLess and only Jpeg2000 for the 2 and
                        // 8 bits per pixel depths.
                        case LantavoColorDepths.ColorLess:
                            break;
                        case LantavoColorDepths.Color8Bit2Bpp:
                        case LantavoColorDepths.Color8Bit8Bpp:
                            list.Add(LantavoFileCompressionMethod.Jpeg2000);
                            break;
                    }
                    break;
                // Tiff has the longest lists, and like both Bmp formats it ends every non-empty
                // list with None.
                case LantavoImageDataOutputFormat.Tiff:
                    switch (fileImageColor)
                    {
                        case LantavoColorDepths.ColorLess:
                            list.AddRange(new[] { LantavoFileCompressionMethod.Flate, LantavoFileCompressionMethod.Rle, LantavoFileCompressionMethod.RleNoLut, LantavoFileCompressionMethod.Jpeg, LantavoFileCompressionMethod.None });
                            break;
                        case LantavoColorDepths.Color8Bit2Bpp:
                        case LantavoColorDepths.Color8Bit8Bpp:
                            list.AddRange(new[] { LantavoFileCompressionMethod.Rle, LantavoFileCompressionMethod.RleNoLut, LantavoFileCompressionMethod.Jpeg, LantavoFileCompressionMethod.Jpeg2000, LantavoFileCompressionMethod.Jpeg2000Lossless, LantavoFileCompressionMethod.None });
                            break;
                    }
                    break;
                // BmpWindows30 matches the Tiff lists except that RleNoLut is left out for both
                // colorless and 8-bit depths.
                case LantavoImageDataOutputFormat.BmpWindows30:
                    switch (fileImageColor)
                    {
                        case LantavoColorDepths.ColorLess:
                            list.AddRange(new[] { LantavoFileCompressionMethod.Flate, LantavoFileCompressionMethod.Rle, LantavoFileCompressionMethod.Jpeg, LantavoFileCompressionMethod.None });
                            break;
                        case LantavoColorDepths.Color8Bit2Bpp:
                        case LantavoColorDepths.Color8Bit8Bpp:
                            list.AddRange(new[] { LantavoFileCompressionMethod.Rle, LantavoFileCompressionMethod.Jpeg, LantavoFileCompressionMethod.Jpeg2000, LantavoFileCompressionMethod.Jpeg2000Lossless, LantavoFileCompressionMethod.None });
                            break;
                    }
                    break;
                // BmpOs2 matches Tiff for ColorLess, while its 8-bit list omits Jpeg2000Lossless:
                // Rle, RleNoLut, Jpeg, Jpeg2000, None.
                case LantavoImageDataOutputFormat.BmpOs2:
                    switch (fileImageColor)
                    {
                        case LantavoColorDepths.ColorLess:
                            list.AddRange(new[] { LantavoFileCompressionMethod.Flate, LantavoFileCompressionMethod.Rle, LantavoFileCompressionMethod.RleNoLut, LantavoFileCompressionMethod.Jpeg, LantavoFileCompressionMethod.None });
                            break;
                        case LantavoColorDepths.Color8Bit2Bpp:
                        case LantavoColorDepths.Color8Bit8Bpp:
                            list.AddRange(new[] { LantavoFileCompressionMethod.Rle, LantavoFileCompressionMethod.RleNoLut, LantavoFileCompressionMethod.Jpeg, LantavoFileCompressionMethod.Jpeg2000, LantavoFileCompressionMethod.None });
                            break;
                    }
                    break;
            }

            // A new list is built on each call, so changes a caller makes to the result do not
            // affect later calls.
            return list;
        }

        #endregion
    }
}
