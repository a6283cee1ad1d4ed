/*
 * Enumerations for the model's tags, templates, job types, font sources, output formats,
 * output-preset fields, compression methods and colour depths. LantavoJobTypes and
 * LantavoColorDepths are bit flags whose members combine by OR, while the other enums hold one
 * value at a time.
 */
using System;

namespace De.Lantavo.Common.Model
{
    public enum LantavoTagType
    {
        Common,
        Custom,
        PaperType,
        User
    }

    public enum LantavoTemplateType
    {
        Undefined,
        Template,
        PredefinedTemplate,
        WorkingTemplate
    }

    [Flags]
    public enum LantavoJobTypes
    {
        Undefined = 0,
        PrintMono = 1,
        PrintColor = 2,
        CopyMono = 4,
        CopyColor = 8,
        ScanMono = 16,
        ScanColor = 32,
        JustWaitAndForget = 64,
        /// <summary>
        /// PerformCopying is 12 (4 | 8), so a test such as (types &amp; PerformCopying) != 0
        /// matches either copy bit, and so does PerformScanning (48) for either scan bit.
        /// </summary>
        PerformCopying = CopyMono | CopyColor,
        PerformScanning = ScanMono | ScanColor
    }

    public enum LantavoFontSource
    {
        Undefined,
        GeneralStoreProduct,
        Symbols
    }

    public enum LantavoImageDataOutputFormat
    {
        Png,
        Jpeg2000J2k,
        Jpeg,
        Tiff,
        BmpWindows30,
        BmpOs2
    }

    /// <summary>
    /// The setup fields that an editor of a file format output preset shows, named by the format they belong to.
    /// </summary>
    public enum LantavoFileFormatOutputPresetSetupFields
    {
        None,
        Png,
        Jpeg2000J2k,
        Jpeg,
        Tiff,
        BmpWindows30,
        BmpOs2
    }

    public enum LantavoFileCompressionMethod
    {
        None,
        Flate,
        Rle,
        RleNoLut,
        Jpeg,
        Jpeg2000,
        Jpeg2000Lossless
    }

    [Flags]
    public enum LantavoColorDepths : uint
    {
        /// <summary>
        /// No member is 0, so default(LantavoColorDepths) names no depth; ResetToDefault in the
        /// presets sets ColorLess explicitly.
        /// </summary>
        ColorLess = 1,
        Color8Bit2Bpp = 2,
        Color8Bit4Bpp = 4,
        Color8Bit8Bpp = 8
    }
}
