/*
 * Printer-side model: output targets, margins, placement, feeders, the media sizes loaded in them,
 * and the installed printer that answers size queries. Targets are matched by their long id alone.
 * When an installed printer is refreshed, its members are copied, but the loaded media sizes are
 * merged into its own watched collection by medium, feeder type and size id. Size lookups prefer
 * loaded sizes and fall back to what the feeders can take, and GetMaximumSize builds on that over
 * the installed feeders. The provider interfaces ask the same questions by target id.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Printer
{
    public enum LantavoFeederType
    {
        Roll,
        Plotter,
        AutoRoll
    }

    public enum LantavoMarginType
    {
        Standard,
        Borderless
    }

    public enum LantavoAnchorRoll
    {
        Left,
        Center,
        Right
    }

    public enum LantavoAutoRotation
    {
        Off,
        On
    }

    public enum LantavoOpenApiExecuteFunction
    {
        Undefined,
        WakeUp,
        Calibrate
    }

    public enum LantavoHostPrinterCounterReset
    {
        Undefined,
        PrintedArea,
        PrintedPages
    }

    /// <summary>
    /// An output target of the server: a printer or a copier.
    /// </summary>
    public interface ILantavoTarget
    {
        long Id { get; }

        void CopyPropertiesFrom(ILantavoTarget other);
    }

    public abstract class LantavoTarget : LantavoModelBase, ILantavoTarget
    {
        /// <summary>
        /// Two targets count as equal whenever their Id values match, whatever their other members
        /// hold.
        /// </summary>
        public static IEqualityComparer<ILantavoTarget> IdComparer { get; } = LantavoTransformationComparer.Create<ILantavoTarget, long>(x => x.Id);

        public long Id { get; set; }

        public string DisplayName { get; set; }

        /// <summary>
        /// Overridden where a member must keep its own instance instead of being replaced by the
        /// other's.
        /// </summary>
        public virtual void CopyPropertiesFrom(ILantavoTarget other)
        {
            CopyMembersFrom(other);
        }
    }

    public static class LantavoTargetExtensions
    {
        /// <summary>
        /// The printer the server belongs to, or null.
        /// </summary>
        public static LantavoInstalledPrinter HostPrinter(this IEnumerable<ILantavoTarget> targets)
        {
            // OfType skips targets that are not installed printers. The first one flagged as host
            // wins, and null comes back when none is flagged or the sequence is empty.
            return targets.OfType<LantavoInstalledPrinter>().FirstOrDefault(x => x.IsHostPrinter);
        }
    }

    public class LantavoMillimeterBorderPlain
    {
        public double Top { get; set; }

        public double Left { get; set; }

        public double Bottom { get; set; }

        public double Right { get; set; }
    }

    public class LantavoMillimeterBorder : LantavoMillimeterBorderPlain
    {
        /// <summary>
        /// Arguments run top, left, bottom, right: new LantavoMillimeterBorder(5, 3, 5, 3) gives 5
        /// mm at top and bottom and 3 mm at the sides.
        /// </summary>
        public LantavoMillimeterBorder(double top, double left, double bottom, double right)
        {
            Top = top;
            Left = left;
            Bottom = bottom;
            Right = right;
        }
    }

    public class LantavoPrinterMargin
    {
        public LantavoMarginType MarginType { get; set; }

        public LantavoMillimeterBorderPlain Border { get; set; }
    }

    public class LantavoPlacement
    {
        public LantavoAnchorRoll AnchorRoll { get; set; }

        public LantavoAutoRotation AutoRotation { get; set; }

        public double MaximumWastage { get; set; }
    }

    public class LantavoFeederInstallation
    {
        public bool Installed { get; set; }
    }

    /// <summary>
    /// A feeder of a printer with the sizes it can take.
    /// </summary>
    public class LantavoFeeder
    {
        public LantavoFeederType Type { get; set; }

        /// <summary>
        /// A fresh installation object has Installed false, so a new feeder counts as not installed
        /// and GetMaximumSize skips it until this is set.
        /// </summary>
        public LantavoFeederInstallation Installed { get; set; } = new LantavoFeederInstallation();

        public List<LantavoMillimeterSizePlain> PossibleSizes { get; set; } = new List<LantavoMillimeterSizePlain>();
    }

    /// <summary>
    /// A size that is loaded in a feeder for a medium.
    /// </summary>
    public class LantavoMediaSize
    {
        /// <summary>
        /// Keys an entry by medium id, feeder type name and size id joined with '|', e.g.
        /// "M1|Roll|7". A null Size leaves the last part empty, and CopyPropertiesFrom matches
        /// loaded sizes by this key.
        /// </summary>
        public static IEqualityComparer<LantavoMediaSize> KeyComparer { get; } =
            LantavoTransformationComparer.Create<LantavoMediaSize, string>(x => LantavoNewToolsPortable.InvariantFormat("{0}|{1}|{2}", x.MediaId, x.FeederType, x.Size?.Id));

        public string MediaId { get; set; }

        public LantavoFeederType FeederType { get; set; }

        public LantavoMillimeterSizePlain Size { get; set; }
    }

    public class LantavoMediaSizes
    {
        /// <summary>
        /// CopyPropertiesFrom updates this collection in place, so the instance stays the same for
        /// whoever watches it.
        /// </summary>
        public ObservableCollection<LantavoMediaSize> MediaSizes { get; set; } = new ObservableCollection<LantavoMediaSize>();
    }

    public class LantavoPrinterStateInfo
    {
        public List<LantavoFeeder> Feeders { get; set; } = new List<LantavoFeeder>();

        public LantavoMediaSizes MediaSizes { get; set; } = new LantavoMediaSizes();
    }

    public class LantavoMediaTypeSlot
    {
        public int MediaType { get; set; }

        public int Slot { get; set; }

        public string DisplayName { get; set; }
    }

    public class LantavoPrintServiceInfo
    {
        public long Id { get; set; }

        public string DisplayName { get; set; }
    }

    /// <summary>
    /// A printer installed as a target of the server.
    /// </summary>
    public class LantavoInstalledPrinter : LantavoTarget
    {
        public bool IsHostPrinter { get; set; }

        public bool IsGuestPrinter { get; set; }

        public LantavoPrinterDescription PrinterDescription { get; set; } = new LantavoPrinterDescription();

        public LantavoPrinterStateInfo PrinterStateInfo { get; set; } = new LantavoPrinterStateInfo();

        public List<LantavoPrinterMargin> Margins { get; set; } = new List<LantavoPrinterMargin>();

        public LantavoPlacement Placement { get; set; } = new LantavoPlacement();

        public List<LantavoMediaTypeSlot> AvailableMediaTypeSlots { get; set; } = new List<LantavoMediaTypeSlot>();

        /// <summary>
        /// Copies the other printer's values; the media sizes are merged into the own collection,
        /// so those who watch it see the change.
        /// </summary>
        public override void CopyPropertiesFrom(ILantavoTarget other)
        {
            // Leaves out the state info, which would otherwise replace the object that holds the
            // watched media-size collection.
            CopyMembersFrom(other, nameof(PrinterStateInfo));
            // Only another installed printer supplies state; for any other target kind, or a null
            // state, the current feeders and media sizes are kept.
            var state = (other as LantavoInstalledPrinter)?.PrinterStateInfo;
            if (state != null)
            {
                // Feeders are taken by reference, so this printer and the other then share one
                // list.
                PrinterStateInfo.Feeders = state.Feeders;
                // Merges into the existing collection by KeyComparer rather than assigning a new
                // one, so its watchers see the change.
                PrinterStateInfo.MediaSizes.MediaSizes.UpdateCollectionFrom(state.MediaSizes.MediaSizes, LantavoMediaSize.KeyComparer);
            }
        }

        /// <summary>
        /// The sizes the feeders of the type can take; a mediaSizeId below 0 takes all.
        /// </summary>
        public IEnumerable<LantavoMillimeterSizePlain> GetPossibleSizes(LantavoFeederType feederType, int mediaSizeId)
        {
            // Each feeder of the type adds its sizes, so a size listed by two such feeders appears
            // twice. With mediaSizeId 7 only sizes whose Id is 7 remain; with -1 all remain.
            // ToList fixes the result at call time.
            return PrinterStateInfo.Feeders.Where(x => x.Type == feederType)
                .SelectMany(x => x.PossibleSizes)
                .Where(x => mediaSizeId < 0 || x.Id == mediaSizeId)
                .ToList();
        }

        /// <summary>
        /// The sizes loaded in the feeders of the type for the medium.
        /// </summary>
        public IEnumerable<LantavoMillimeterSizePlain> GetAvailableSizes(string mediaId, LantavoFeederType feederType, int mediaSizeId)
        {
            // Only entries loaded for this medium and feeder type count, and media ids compare
            // with ordinal, case-sensitive string equality.
            return PrinterStateInfo.MediaSizes.MediaSizes
                .Where(x => x.FeederType == feederType && x.MediaId == mediaId && (mediaSizeId < 0 || x.Size.Id == mediaSizeId))
                .Select(x => x.Size)
                .ToList();
        }

        /// <summary>
        /// The loaded sizes for the medium, or the possible ones when none is loaded.
        /// </summary>
        public IEnumerable<LantavoMillimeterSizePlain> GetSizes(string mediaId, LantavoFeederType feederType, int mediaSizeId)
        {
            var available = GetAvailableSizes(mediaId, feederType, mediaSizeId);
            // Falls back whenever the filtered loaded list is empty. With sizes loaded only for
            // another medium, or none with the asked size id, the feeders' possible sizes of that
            // id are returned instead.
            return available.Any() ? available : GetPossibleSizes(feederType, mediaSizeId);
        }

        /// <summary>
        /// The largest width and height over the installed feeders' sizes for the medium.
        /// </summary>
        public LantavoMillimeterSizePlain GetMaximumSize(string mediaId)
        {
            // Only installed feeders count, each asked with -1 for all sizes, so a feeder with
            // nothing loaded for the medium adds every size it can take.
            var sizes = PrinterStateInfo.Feeders.Where(x => x.Installed.Installed)
                .SelectMany(x => GetSizes(mediaId, x.Type, -1))
                .ToList();
            // Width and height are maximised separately, so the result need not be a real size:
            // 914x1200 and 1067x600 give 1067x1200. With no sizes, DefaultIfEmpty gives 0 for
            // both.
            return new LantavoMillimeterSizePlain(sizes.Select(x => x.Width).DefaultIfEmpty().Max(), sizes.Select(x => x.Height).DefaultIfEmpty().Max());
        }

        public LantavoMillimeterBorderPlain PrinterMillimeterBorder(LantavoMarginType marginType)
        {
            // The first margin of the type wins. With none, or a null border, a new all-zero
            // border is returned, so the result is never null.
            return Margins.FirstOrDefault(x => x.MarginType == marginType)?.Border ?? new LantavoMillimeterBorderPlain();
        }
    }

    public interface ILantavoTargetProvider
    {
        ILantavoTarget GetTargetById(long targetId);
    }

    public interface ILantavoMediaSizeProvider
    {
        /// <summary>
        /// These queries mirror those of LantavoInstalledPrinter but take a target id, and a medium
        /// identifier in place of the media id string.
        /// </summary>
        LantavoMillimeterSizePlain GetMaximumSize(long targetId, LantavoMediaIdentifier mediaIdentifier);

        IEnumerable<LantavoMillimeterSizePlain> GetSizes(long targetId, LantavoMediaIdentifier mediaIdentifier, LantavoFeederType feederType, int mediaSizeId);

        IEnumerable<LantavoMillimeterSizePlain> GetAvailableSizes(long targetId, LantavoMediaIdentifier mediaIdentifier, LantavoFeederType feederType, int mediaSizeId);

        IEnumerable<LantavoMillimeterSizePlain> GetPossibleSizes(long targetId, LantavoFeederType feederType, int mediaSizeId);

        LantavoMillimeterBorder GetPrinterBorder(long targetId, LantavoMarginType marginType);

        LantavoPlacement GetPlacement(long targetId);
    }
}
