/*
 * Runs the target, media, tag and page size commands, each through its own controller on the
 * client. Commands that change data send a request and then poll with WaitAndSayAsync until the
 * change shows on the client. An id or name that cannot be resolved gives Unknown and exit code 1.
 * The media preset commands go to RunMediaPresetCommandAsync, which builds a preset controller for
 * one printer and always cleans it up. Commands this handler does not know return null.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using De.Lantavo.Common;
using De.Lantavo.Client.Common.Controllers.ListEntriesAdministration;
using De.Lantavo.Common.Model;
using De.Lantavo.Printer;

namespace De.Lantavo.Client.Example
{
    /// <summary>
    /// Jobs 5 to 7: targets, media and tags, page sizes.
    /// </summary>
    public static partial class Program
    {
        private static async Task<int?> RunTargetCommandAsync(LantavoExampleClient client, string command, string[] arguments)
        {
            var targets = client.TargetController;
            switch (command)
            {
                case "targets":
                    foreach (var printer in targets.InstalledPrinters)
                    {
                        Console.WriteLine($"Printer {printer.Id}: {printer.DisplayName}{(printer.IsHostPrinter ? " (host)" : "")}{(printer.IsGuestPrinter ? " (guest)" : "")}");
                    }
                    // Targets is counted as a whole, while only installed printers are listed
                    // above.
                    Console.WriteLine($"Targets: {targets.Targets.Count}; host printer: {targets.HostPrinter?.DisplayName}; guest printers: {string.Join(", ", targets.GuestPrinters.Select(x => x.DisplayName))}");
                    Console.WriteLine("Print services: " + string.Join(", ", targets.PrintServices.Select(x => x.DisplayName)));
                    return 0;
                case "target-add":
                    // IsGuestPrinter is set when any argument equals "guest". The Id is left unset
                    // here and is expected to be filled in on this same object.
                    var added = new LantavoInstalledPrinter { DisplayName = arguments[0], IsGuestPrinter = arguments.Contains("guest") };
                    targets.AddTarget(added);
                    // The wait needs exactly one printer with the name and a positive Id on the
                    // object that was sent. The message is built only after the wait, so it shows
                    // that Id.
                    return await WaitAndSayAsync(() => targets.InstalledPrinters.Count(x => x.DisplayName == arguments[0]) == 1 && added.Id > 0, () => $"Printer added: {added.Id} {added.DisplayName}");
                case "target-update":
                    // A new object is filled from the stored target and only DisplayName is
                    // changed, so the other properties are sent unchanged.
                    var update = new LantavoInstalledPrinter();
                    update.CopyPropertiesFrom(targets.GetTargetById(long.Parse(arguments[0])));
                    update.DisplayName = arguments[1];
                    targets.UpdateTarget(update);
                    // The as cast gives null for a target that is not an installed printer, and
                    // then the wait can only time out.
                    return await WaitAndSayAsync(() => (targets.GetTargetById(update.Id) as LantavoInstalledPrinter)?.DisplayName == arguments[1], "Printer updated: " + arguments[1]);
                case "target-delete":
                    // An id that is missing or belongs to another kind of target is reported as
                    // unknown before anything is sent.
                    if (!(targets.GetTargetById(long.Parse(arguments[0])) is LantavoInstalledPrinter deleted))
                    {
                        return Unknown("printer", arguments[0]);
                    }
                    targets.DeleteTarget(deleted);
                    // The id is parsed again on each poll; the wait ends when the target can no
                    // longer be found.
                    return await WaitAndSayAsync(() => targets.GetTargetById(long.Parse(arguments[0])) == null, "Printer deleted: " + arguments[0]);
                case "target-sizes":
                    var targetId = long.Parse(arguments[0]);
                    // The target id also serves as the media group id of the medium.
                    var medium = new LantavoMediaIdentifier { MediaId = long.Parse(arguments[1]), MediaGroupId = targetId };
                    var maximum = targets.GetMaximumSize(targetId, medium);
                    Console.WriteLine($"Maximum size: {maximum.Width} x {maximum.Height} mm");
                    // Each value of LantavoFeederType is queried, with -1 as the last argument of
                    // all three size calls.
                    foreach (LantavoFeederType feeder in Enum.GetValues(typeof(LantavoFeederType)))
                    {
                        Console.WriteLine($"{feeder}: possible {Sizes(targets.GetPossibleSizes(targetId, feeder, -1))}; available {Sizes(targets.GetAvailableSizes(targetId, medium, feeder, -1))}; sizes {Sizes(targets.GetSizes(targetId, medium, feeder, -1))}");
                    }
                    var border = targets.GetPrinterBorder(targetId, LantavoMarginType.Standard);
                    var placement = targets.GetPlacement(targetId);
                    Console.WriteLine($"Border: top {border.Top}, left {border.Left}, bottom {border.Bottom}, right {border.Right}; placement: {placement.AnchorRoll}, rotation {placement.AutoRotation}, wastage {placement.MaximumWastage}");
                    return 0;
                case "roll-sizes":
                    // The media id is set from the raw argument string before the roll sizes are
                    // read.
                    targets.MediaIdAsString = arguments[0];
                    foreach (var entry in targets.RollSizesWrapper.Items.Select(x => x.RollSizeInfo))
                    {
                        // Checked roll sizes are marked "[x]", the others "[ ]".
                        Console.WriteLine($"[{(entry.IsChecked ? "x" : " ")}] {entry.FeederType} {entry.Name}");
                    }
                    return 0;
                case "media":
                    foreach (var subset in client.MediaInfoController.GetAllMediaInfoSubsetsForTarget(long.Parse(arguments[0])))
                    {
                        Console.WriteLine($"Medium {subset.Identifier.MediaId}: {subset.DisplayName} (type {subset.MediaType.MediaTypeParameter}, {subset.Creator}{(subset.IsFavorite ? ", favourite" : "")})");
                    }
                    return 0;
                // These three commands share one handler, which builds its own preset controller.
                case "media-presets":
                case "media-preset-add":
                case "media-preset-edit":
                    return await RunMediaPresetCommandAsync(client, command, arguments);
                case "tags":
                    Console.WriteLine("Media tags: " + string.Join(", ", client.MediaTagController.MediaTags.Select(x => x.DisplayName)));
                    Console.WriteLine("Print-mode tags: " + string.Join(", ", client.MediaTagController.PrintModeTags.Select(x => x.DisplayName)));
                    Console.WriteLine("Media groups: " + string.Join(", ", client.MediaTagController.MediaGroupDisplayer.Select(x => x.MediaGroupId + " " + x.DisplayName)));
                    return 0;
                case "tag-add":
                    client.MediaTagController.CreateMediaTag(arguments[0]);
                    return await WaitAndSayAsync(() => client.MediaTagController.MediaTags.Any(x => x.DisplayName == arguments[0]), "Media tag added: " + arguments[0]);
                case "print-mode-tag-add":
                    client.MediaTagController.CreatePrintModeTag(arguments[0]);
                    return await WaitAndSayAsync(() => client.MediaTagController.PrintModeTags.Any(x => x.DisplayName == arguments[0]), "Print-mode tag added: " + arguments[0]);
                case "page-sizes":
                    var pageSizes = client.PageSizeController;
                    Console.WriteLine("Main groups: " + string.Join(", ", pageSizes.PageSizeMainGroupController.AllListEntries.Select(x => x.DisplayName)));
                    Console.WriteLine("Groups: " + string.Join(", ", pageSizes.PageSizeGroupHelperController.VisibleListEntries.Select(x => x.DisplayName)));
                    Console.WriteLine("Sizes: " + string.Join(", ", pageSizes.PageSizeHelperController.VisibleListEntries.Select(x => x.DisplayName + " (" + x.PageSizeGroupHelper?.DisplayName + ")")));
                    return 0;
                case "page-size-group-add":
                    // New groups are always created with TagType PaperType.
                    client.PageSizeController.PageSizeGroupHelperController.AddOrUpdateListEntry(new LantavoPageSizeGroupHelper { DisplayName = arguments[0], TagType = LantavoTagType.PaperType });
                    return await WaitAndSayAsync(() => client.PageSizeController.PageSizeGroupHelperController.VisibleListEntries.Any(x => x.DisplayName == arguments[0]), "Page size group added: " + arguments[0]);
                case "page-size-add":
                    var sizes = client.PageSizeController.PageSizeHelperController;
                    // The group may only just have been added, so this waits for it to appear and
                    // reports it unknown if it never does.
                    if (!await LantavoExampleClient.WaitForAsync(() => client.PageSizeController.PageSizeGroupHelperController.AllListEntries.Any(x => x.DisplayName == arguments[1])))
                    {
                        return Unknown("page size group", arguments[1]);
                    }
                    // If several groups share the name, the first one is used.
                    var group = client.PageSizeController.PageSizeGroupHelperController.AllListEntries.First(x => x.DisplayName == arguments[1]);
                    sizes.AddOrUpdateListEntry(new LantavoPageSizeHelper { DisplayName = arguments[0], PageSizeGroupHelper = group });
                    return await WaitAndSayAsync(() => sizes.VisibleListEntries.Any(x => x.DisplayName == arguments[0]), "Page size added: " + arguments[0]);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Returns int rather than int?, because the caller passes only the three media preset
        /// commands. arguments[0] is the printer id; add takes the new name in arguments[1]; edit
        /// takes the old name in arguments[1] and the new name in arguments[2].
        /// </summary>
        private static async Task<int> RunMediaPresetCommandAsync(LantavoExampleClient client, string command, string[] arguments)
        {
            // An unknown printer returns before the preset controller exists, so there is nothing
            // to clean up.
            if (!(client.TargetController.GetTargetById(long.Parse(arguments[0])) is LantavoInstalledPrinter printer))
            {
                return Unknown("printer", arguments[0]);
            }
            // The controller is built on the client's MediaInfoController. Cleanup in the finally
            // block runs on every return inside try, including Unknown, and on exceptions.
            var presets = new LantavoMediaPresetController(client.MediaInfoController);
            try
            {
                // The printer is loaded first; templates and preset lists are read only after this
                // await.
                await presets.UpdatePrinterAsync(printer);
                switch (command)
                {
                    case "media-preset-add":
                        // The new preset takes the media type of the first template, and First
                        // throws when there are no templates. The subtype is fixed at "0".
                        presets.AddOrUpdateListEntry(new LantavoMediaPreset { DisplayName = arguments[1], MediaTypeParameter = presets.MediaTemplates.First().MediaType.MediaTypeParameter, MediaSubTypeParameter = "0", IsActive = true });
                        return await WaitAndSayAsync(() => presets.AllListEntries.Any(x => x.DisplayName == arguments[1]), "Media preset added: " + arguments[1]);
                    case "media-preset-edit":
                        var preset = presets.AllListEntries.FirstOrDefault(x => x.DisplayName == arguments[1]);
                        if (preset == null)
                        {
                            return Unknown("media preset", arguments[1]);
                        }
                        // The edit keeps the preset's Id, media subset, active flag and order, so
                        // only the name differs.
                        presets.AddOrUpdateListEntry(new LantavoMediaPreset { Id = preset.Id, DisplayName = arguments[2], MediaInfoSubset = preset.MediaInfoSubset, IsActive = preset.IsActive, Order = preset.Order });
                        // The wait looks only for the new name, so renaming to the same name
                        // succeeds at once.
                        return await WaitAndSayAsync(() => presets.AllListEntries.Any(x => x.DisplayName == arguments[2]), "Media preset renamed: " + arguments[2]);
                    default:
                        // This branch is reached only by "media-presets" and lists templates and
                        // presets without changing anything.
                        Console.WriteLine("Templates: " + string.Join(", ", presets.MediaTemplates.Select(x => x.DisplayName + x.DisplayExtension)));
                        foreach (var entry in presets.AllListEntries)
                        {
                            Console.WriteLine($"Preset {entry.Id}: {entry.DisplayName} ({entry.TagType}{(entry.IsActive ? ", active" : "")})");
                        }
                        return 0;
                }
            }
            finally
            {
                presets.Cleanup();
            }
        }

        /// <summary>
        /// A null list prints "none". An entry without DisplayName is shown by its measures, for
        /// example width 210 and height 297 as "[210 x 297]".
        /// </summary>
        private static string Sizes(System.Collections.Generic.IEnumerable<LantavoMillimeterSizePlain> sizes)
        {
            return sizes == null ? "none" : "[" + string.Join(", ", sizes.Select(x => x.DisplayName ?? $"{x.Width} x {x.Height}")) + "]";
        }
    }
}
