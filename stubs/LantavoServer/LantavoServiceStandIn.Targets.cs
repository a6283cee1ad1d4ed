// Stand-in for the Lantavo server: targets, media, tags and page sizes, kept in memory. The host
// printer is the device the server drives; here it is a plain record with a roll feeder and a
// sheet feeder, and its actions and counter resets are only written to the console.
using System;
using System.Collections.Generic;
using System.Linq;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;
using De.Lantavo.Printer;

namespace De.Lantavo.StandIn
{
    public sealed partial class LantavoServiceStandIn
    {
        private const long HostPrinterId = 1;
        private static readonly List<LantavoInstalledPrinter> Printers = new List<LantavoInstalledPrinter> { CreateHostPrinter() };
        private static readonly List<LantavoPrinterInfo> PrinterInfos = new List<LantavoPrinterInfo>
        {
            new LantavoPrinterInfo { Template = new LantavoPrinterTemplate { Id = 1, MediaGroupId = HostPrinterId }, PrinterDescription = new LantavoPrinterDescription { DisplayName = "Host printer model" } }
        };
        private static readonly List<LantavoMediaInfoSubset> Media = new List<LantavoMediaInfoSubset>
        {
            NewMedium(1, HostPrinterId, "Plain paper", "1", true, 1, LantavoMediaCreator.System)
        };
        private static readonly List<LantavoMediaInfoSubset> MediaTemplates = new List<LantavoMediaInfoSubset>
        {
            NewMedium(0, 0, "Plain paper template", "1", false, 1, LantavoMediaCreator.System),
            NewMedium(0, 0, "Coated paper template", "2", false, 2, LantavoMediaCreator.System)
        };
        private static readonly Dictionary<string, int[]> MediaTagAssignments = new Dictionary<string, int[]>();
        private static readonly Dictionary<string, Dictionary<int, int>> PrintModeTagAssignments = new Dictionary<string, Dictionary<int, int>>();
        private static readonly List<LantavoTag> MediaTags = new List<LantavoTag>();
        private static readonly List<LantavoPrintModeTag> PrintModeTags = new List<LantavoPrintModeTag>();
        private static readonly List<LantavoPageSizeHelper> PageSizes = new List<LantavoPageSizeHelper>();
        private static readonly List<LantavoPageSizeGroupHelper> PageSizeGroups = new List<LantavoPageSizeGroupHelper>();
        private static readonly List<LantavoPageSizeMainGroup> PageSizeMainGroups = new List<LantavoPageSizeMainGroup>();

        private static LantavoInstalledPrinter CreateHostPrinter()
        {
            var printer = new LantavoInstalledPrinter
            {
                Id = HostPrinterId,
                DisplayName = "Host printer",
                IsHostPrinter = true,
                PrinterDescription = new LantavoPrinterDescription { DisplayName = "Host printer model" },
                Placement = new LantavoPlacement { AnchorRoll = LantavoAnchorRoll.Center, AutoRotation = LantavoAutoRotation.On, MaximumWastage = 50 },
                Margins = { new LantavoPrinterMargin { MarginType = LantavoMarginType.Standard, Border = new LantavoMillimeterBorderPlain { Top = 5, Left = 3, Bottom = 5, Right = 3 } } },
                AvailableMediaTypeSlots = { new LantavoMediaTypeSlot { MediaType = 1, Slot = 1, DisplayName = "Roll 1" } }
            };
            printer.PrinterStateInfo.Feeders.Add(new LantavoFeeder
            {
                Type = LantavoFeederType.Roll,
                Installed = new LantavoFeederInstallation { Installed = true },
                PossibleSizes = { new LantavoMillimeterSizePlain(610, 0) { Id = 1, DisplayName = "610 mm" }, new LantavoMillimeterSizePlain(914, 0) { Id = 2, DisplayName = "914 mm" } }
            });
            printer.PrinterStateInfo.Feeders.Add(new LantavoFeeder
            {
                Type = LantavoFeederType.AutoRoll,
                Installed = new LantavoFeederInstallation { Installed = true },
                PossibleSizes = { new LantavoMillimeterSizePlain(210, 297) { Id = 11, DisplayName = "A4" }, new LantavoMillimeterSizePlain(297, 420) { Id = 12, DisplayName = "A3" } }
            });
            printer.PrinterStateInfo.MediaSizes.MediaSizes.Add(new LantavoMediaSize { MediaId = "1", FeederType = LantavoFeederType.Roll, Size = new LantavoMillimeterSizePlain(914, 0) { Id = 2, DisplayName = "914 mm" } });
            return printer;
        }

        private static LantavoMediaInfoSubset NewMedium(long mediaId, long mediaGroupId, string name, string mediaType, bool isFavorite, int order, LantavoMediaCreator creator)
        {
            return new LantavoMediaInfoSubset
            {
                Identifier = new LantavoMediaIdentifier { MediaId = mediaId, MediaGroupId = mediaGroupId },
                DisplayName = name,
                IsFavorite = isFavorite,
                Order = order,
                Creator = creator,
                MediaType = new LantavoMediaType { MediaTypeParameter = mediaType, MediaSubTypeParameter = "0" }
            };
        }

        private static T Changed<T>(T result, LantavoChanges changes)
        {
            InformChanges(changes);
            return result;
        }

        public IEnumerable<LantavoInstalledPrinter> ServiceGetInstalledPrinters()
        {
            lock (Sync)
            {
                return Printers.ToList();
            }
        }

        public long ServiceAddInstalledPrinter(LantavoInstalledPrinter installedPrinter)
        {
            lock (Sync)
            {
                installedPrinter.Id = Printers.Max(x => x.Id) + 1;
                installedPrinter.IsHostPrinter = false;
                Printers.Add(installedPrinter);
            }
            return Changed(installedPrinter.Id, LantavoChanges.Targets | LantavoChanges.MediaInfo);
        }

        public void ServiceDeleteTarget(long targetId)
        {
            lock (Sync)
            {
                Printers.RemoveAll(x => x.Id == targetId && !x.IsHostPrinter);
            }
            InformChanges(LantavoChanges.Targets | LantavoChanges.MediaInfo);
        }

        public void ServiceUpdateInstalledPrinter(LantavoInstalledPrinter installedPrinter)
        {
            lock (Sync)
            {
                var index = Printers.FindIndex(x => x.Id == installedPrinter.Id);
                if (index >= 0)
                {
                    installedPrinter.IsHostPrinter = Printers[index].IsHostPrinter;
                    Printers[index] = installedPrinter;
                }
            }
            InformChanges(LantavoChanges.Targets);
        }

        public void ServiceExecuteHostPrinterAction(LantavoOpenApiExecuteFunction function, int additionalParameter)
        {
            Console.WriteLine("host printer action: " + function + " " + additionalParameter);
        }

        public void ServiceResetHostPrinterCounter(LantavoHostPrinterCounterReset option)
        {
            Console.WriteLine("host printer counter reset: " + option);
        }

        public IEnumerable<LantavoPrintServiceInfo> ServiceGetPrintServiceInfos()
        {
            return new[] { new LantavoPrintServiceInfo { Id = 1, DisplayName = "Print service of " + Environment.MachineName } };
        }

        public IEnumerable<LantavoPrinterInfo> ServiceGetPrinterInfos()
        {
            lock (Sync)
            {
                return PrinterInfos.ToList();
            }
        }

        public IEnumerable<LantavoMediaInfoSubset> ServiceGetMediaInfoSubsetsByTargetId(long targetId)
        {
            // The stand-in gives each printer the media group with its own id.
            return ServiceGetMediaInfoSubsetsByMediaGroupId(targetId);
        }

        public IEnumerable<LantavoMediaInfoSubset> ServiceGetMediaInfoSubsetsByMediaGroupId(long mediaGroupId)
        {
            lock (Sync)
            {
                return Media.Where(x => x.Identifier.MediaGroupId == mediaGroupId).ToList();
            }
        }

        public IEnumerable<LantavoMediaInfoSubset> ServiceGetMediaTemplateSubsetsByTargetId(long targetId)
        {
            lock (Sync)
            {
                return Printers.Any(x => x.Id == targetId) ? MediaTemplates.ToList() : new List<LantavoMediaInfoSubset>();
            }
        }

        public LantavoMediaPrintModeVersionPath ServiceGetMediaPrintModeVersionPath(LantavoMediaPrintModeIdentifier mediaPrintModeIdentifier)
        {
            var media = mediaPrintModeIdentifier.MediaIdentifier;
            return new LantavoMediaPrintModeVersionPath { Path = media.MediaGroupId + "/" + media.MediaId + "/" + mediaPrintModeIdentifier.PrintModeId };
        }

        public LantavoMediaInfo ServiceGetMediaInfo(LantavoMediaIdentifier identifier)
        {
            lock (Sync)
            {
                var medium = Media.FirstOrDefault(x => x.Identifier.IsSameMedia(identifier));
                return medium == null ? null : new LantavoMediaInfo
                {
                    Identifier = medium.Identifier, DisplayName = medium.DisplayName, IsFavorite = medium.IsFavorite,
                    Order = medium.Order, Creator = medium.Creator, MediaType = medium.MediaType
                };
            }
        }

        public long ServiceGetUniqueMediaIdForTarget(long targetId)
        {
            lock (Sync)
            {
                return Media.Select(x => x.Identifier.MediaId).DefaultIfEmpty(0).Max() + 1;
            }
        }

        public void ServiceChangeMedia(long mediaId, long mediaGroupId, string newName, bool isFavorite, int order)
        {
            ChangeMedium(mediaId, mediaGroupId, x =>
            {
                x.DisplayName = newName;
                x.IsFavorite = isFavorite;
                x.Order = order;
            });
        }

        public void ServiceRenameMedia(long mediaId, long mediaGroupId, string newName)
        {
            ChangeMedium(mediaId, mediaGroupId, x => x.DisplayName = newName);
        }

        public void ServiceDeleteMedium(long mediaId, long mediaGroupId)
        {
            lock (Sync)
            {
                Media.RemoveAll(x => x.Identifier.MediaId == mediaId && x.Identifier.MediaGroupId == mediaGroupId);
            }
            InformChanges(LantavoChanges.MediaInfo);
        }

        public long ServiceCreateMediaByCloningMedia(long mediaId, long mediaGroupId, string newMediaName, string newMediaTypeBidi, bool isFavorite, int order)
        {
            LantavoMediaInfoSubset medium;
            lock (Sync)
            {
                var source = Media.First(x => x.Identifier.MediaId == mediaId && x.Identifier.MediaGroupId == mediaGroupId);
                medium = NewMedium(ServiceGetUniqueMediaIdForTarget(mediaGroupId), mediaGroupId, newMediaName, newMediaTypeBidi ?? source.MediaType.MediaTypeParameter, isFavorite, order, LantavoMediaCreator.User);
                medium.MediaType.MediaSubTypeParameter = source.MediaType.MediaSubTypeParameter;
                Media.Add(medium);
            }
            return Changed(medium.Identifier.MediaId, LantavoChanges.MediaInfo);
        }

        public long ServiceCreateMediaByCloningTemplate(long printerId, string mediaTypeParameter, string mediaSubTypeParameter, string newMediaName, bool isFavorite)
        {
            LantavoMediaInfoSubset medium;
            lock (Sync)
            {
                var order = Media.Where(x => x.Identifier.MediaGroupId == printerId).Select(x => x.Order).DefaultIfEmpty(0).Max() + 1;
                medium = NewMedium(ServiceGetUniqueMediaIdForTarget(printerId), printerId, newMediaName, mediaTypeParameter, isFavorite, order, LantavoMediaCreator.User);
                medium.MediaType.MediaSubTypeParameter = mediaSubTypeParameter;
                Media.Add(medium);
            }
            return Changed(medium.Identifier.MediaId, LantavoChanges.MediaInfo);
        }

        private static void ChangeMedium(long mediaId, long mediaGroupId, Action<LantavoMediaInfoSubset> change)
        {
            lock (Sync)
            {
                Media.Where(x => x.Identifier.MediaId == mediaId && x.Identifier.MediaGroupId == mediaGroupId).ToList().ForEach(change);
            }
            InformChanges(LantavoChanges.MediaInfo);
        }

        public IEnumerable<LantavoTag> ServiceGetMediaTags() => Get(MediaTags);

        public void ServiceAddUpdateMediaTags(IEnumerable<LantavoTag> entries) => AddUpdate(MediaTags, entries, LantavoChanges.MediaTagsChanged);

        public IEnumerable<LantavoPrintModeTag> ServiceGetPrintModeTags() => Get(PrintModeTags);

        public void ServiceAddUpdatePrintModeTags(IEnumerable<LantavoPrintModeTag> entries) => AddUpdate(PrintModeTags, entries, LantavoChanges.PrintModeTagsChanged);

        public void ServiceSetUserMediaTags(long mediaId, long mediaGroupId, IEnumerable<int> tags)
        {
            lock (Sync)
            {
                MediaTagAssignments[mediaGroupId + "/" + mediaId] = tags.ToArray();
            }
            InformChanges(LantavoChanges.MediaInfo);
        }

        public void ServiceSetUserPrintModeTags(LantavoMediaIdentifier mediaIdentifier, IDictionary<int, int> printModeForTag)
        {
            lock (Sync)
            {
                PrintModeTagAssignments[mediaIdentifier.MediaGroupId + "/" + mediaIdentifier.MediaId] = new Dictionary<int, int>(printModeForTag);
            }
            InformChanges(LantavoChanges.MediaInfo);
        }

        public IEnumerable<LantavoPageSizeHelper> ServiceGetPageSizeHelpers() => Get(PageSizes);

        public void ServiceAddUpdatePageSizeHelper(IEnumerable<LantavoPageSizeHelper> entries) => AddUpdate(PageSizes, entries, LantavoChanges.ListPageSizeUpdated);

        public IEnumerable<LantavoPageSizeGroupHelper> ServiceGetPageSizeGroupHelpers() => Get(PageSizeGroups);

        public void ServiceAddUpdatePageSizeGroupHelper(IEnumerable<LantavoPageSizeGroupHelper> entries) => AddUpdate(PageSizeGroups, entries, LantavoChanges.ListPageSizeGroupUpdated);

        public IEnumerable<LantavoPageSizeMainGroup> ServiceGetPageSizeMainGroups() => Get(PageSizeMainGroups);

        public void ServiceAddUpdatePageSizeMainGroup(IEnumerable<LantavoPageSizeMainGroup> entries) => AddUpdate(PageSizeMainGroups, entries, LantavoChanges.ListPageSizeMainGroupUpdated);

        private static IEnumerable<T> Get<T>(List<T> list)
        {
            lock (Sync)
            {
                return list.ToList();
            }
        }

        /// <summary>
        /// Saves list entries: id 0 is a new entry and gets the next id.
        /// </summary>
        private static void AddUpdate<T>(List<T> list, IEnumerable<T> entries, LantavoChanges changes) where T : LantavoListEntry
        {
            lock (Sync)
            {
                foreach (var entry in entries)
                {
                    Save(list, entry, x => x.Id, (x, id) => x.Id = id);
                }
            }
            InformChanges(changes);
        }
    }
}
