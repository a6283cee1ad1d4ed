/*
 * Checks targets, media presets and tags, and page sizes against the shared server, whose host
 * printer is reported some time after logon. Each test uses GUID-based names so entries from other
 * tests on the same server don't match its queries. Every change is followed by WaitForAsync
 * because the controllers' lists only change when the server answers. Unknown target identifiers
 * are expected to give null or zero defaults instead of exceptions.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using De.Lantavo.Client.Common.Controllers.ListEntriesAdministration;
using De.Lantavo.Client.Example;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;
using De.Lantavo.Printer;
using Xunit;

namespace De.Lantavo.Client.Tests
{
    /// <summary>
    /// Jobs 5 to 7: targets, media and tags, page sizes.
    /// </summary>
    public sealed class TargetMediaTests : IClassFixture<LantavoServerFixture>
    {
        private readonly LantavoServerFixture _server;

        public TargetMediaTests(LantavoServerFixture server)
        {
            _server = server;
        }

        [Fact]
        public async Task PrinterIsAddedUpdatedDeletedAndHostPrinterAnswersSizes()
        {
            using var client = await _server.LoggedOnClientAsync();
            var targets = client.TargetController;
            Assert.True(await LantavoExampleClient.WaitForAsync(() => targets.HostPrinter != null));
            var name = "printer-" + Guid.NewGuid().ToString("N");

            var added = new LantavoInstalledPrinter { DisplayName = name, IsGuestPrinter = true };
            targets.AddTarget(added);
            // AddTarget gives the printer its identifier before returning, so the Id can be
            // checked right away.
            Assert.True(added.Id > 0);
            // The count of exactly one checks that the added printer is not listed twice among the
            // installed printers.
            Assert.True(await LantavoExampleClient.WaitForAsync(() => targets.GuestPrinters.Any(x => x.Id == added.Id) && targets.InstalledPrinters.Count(x => x.Id == added.Id) == 1));

            var update = new LantavoInstalledPrinter();
            // Copying the current target first keeps all other properties, so only the name
            // changes.
            update.CopyPropertiesFrom(targets.GetTargetById(added.Id));
            update.DisplayName = name + "-renamed";
            targets.UpdateTarget(update);
            Assert.True(await LantavoExampleClient.WaitForAsync(() => (targets.GetTargetById(added.Id) as LantavoInstalledPrinter)?.DisplayName == update.DisplayName));

            // The update object carries the same Id, so it removes the added printer.
            targets.DeleteTarget(update);
            Assert.True(await LantavoExampleClient.WaitForAsync(() => targets.GetTargetById(added.Id) == null && targets.GuestPrinters.All(x => x.Id != added.Id)));

            var host = targets.HostPrinter.Id;
            // The medium's group is the host printer's own identifier.
            var medium = new LantavoMediaIdentifier { MediaId = 1, MediaGroupId = host };
            Assert.Equal(914, targets.GetMaximumSize(host, medium).Width);
            // For the roll feeder the available sizes include the 914 mm maximum width.
            Assert.Contains("914 mm", targets.GetAvailableSizes(host, medium, LantavoFeederType.Roll, -1).Select(x => x.DisplayName));
            // Nothing is loaded in the sheet feeder for the medium: its possible sizes answer.
            Assert.Equal(new[] { "A4", "A3" }, targets.GetSizes(host, medium, LantavoFeederType.AutoRoll, -1).Select(x => x.DisplayName));
            // The host printer's standard margin has a top border of 5, and its roll placement is
            // centred.
            Assert.Equal(5, targets.GetPrinterBorder(host, LantavoMarginType.Standard).Top);
            Assert.Equal(LantavoAnchorRoll.Center, targets.GetPlacement(host).AnchorRoll);
        }

        [Fact]
        public async Task UnknownTargetAnswersDefaults()
        {
            using var client = await _server.LoggedOnClientAsync();
            var targets = client.TargetController;
            var medium = new LantavoMediaIdentifier { MediaId = 1, MediaGroupId = 1 };

            // 999 names no target, so each query gives its default: null, zero width, a zero
            // border on all four sides.
            Assert.Null(targets.GetTargetById(999));
            Assert.Equal(0, targets.GetMaximumSize(999, medium).Width);
            Assert.Null(targets.GetSizes(999, medium, LantavoFeederType.Roll, -1));
            Assert.Null(targets.GetPossibleSizes(999, LantavoFeederType.Roll, -1));
            var border = targets.GetPrinterBorder(999, LantavoMarginType.Standard);
            Assert.Equal(0, border.Top + border.Left + border.Bottom + border.Right);
            var placement = targets.GetPlacement(999);
            // Comparing a tuple checks all three placement defaults in one assertion.
            Assert.Equal((LantavoAnchorRoll.Left, LantavoAutoRotation.Off, -1d), (placement.AnchorRoll, placement.AutoRotation, placement.MaximumWastage));
        }

        [Fact]
        public async Task HostPrinterMediaSizeChangeRebuildsRollSizes()
        {
            using var client = await _server.LoggedOnClientAsync();
            var targets = client.TargetController;
            Assert.True(await LantavoExampleClient.WaitForAsync(() => targets.HostPrinter != null));
            // Selecting medium 1 rebuilds the roll size list, which starts with an Auto entry and
            // has only 914 mm checked.
            targets.MediaIdAsString = "1";
            Assert.Equal("Auto", targets.RollSizesWrapper.Items.First().RollSizeInfo.Name);
            Assert.Equal(new[] { "914 mm" }, targets.RollSizesWrapper.Items.Select(x => x.RollSizeInfo).Where(x => x.IsChecked).Select(x => x.Name));

            var update = new LantavoInstalledPrinter();
            update.CopyPropertiesFrom(targets.HostPrinter);
            // The extra 610 mm roll size is added to the copy sent with UpdateTarget, not to the
            // controller's own host printer.
            update.PrinterStateInfo.MediaSizes.MediaSizes.Add(new LantavoMediaSize { MediaId = "1", FeederType = LantavoFeederType.Roll, Size = new LantavoMillimeterSizePlain(610, 0) { Id = 1, DisplayName = "610 mm" } });
            targets.UpdateTarget(update);

            // The server's answer rebuilds the list, and the new size shows up checked.
            Assert.True(await LantavoExampleClient.WaitForAsync(() => targets.RollSizesWrapper.Items.Any(x => x.RollSizeInfo.Name == "610 mm" && x.RollSizeInfo.IsChecked)));
        }

        [Fact]
        public async Task MediaPresetsAndTagsOfThePrinter()
        {
            using var client = await _server.LoggedOnClientAsync();
            Assert.True(await LantavoExampleClient.WaitForAsync(() => client.TargetController.HostPrinter != null));
            var host = client.TargetController.HostPrinter;
            var media = client.MediaInfoController;
            var name = "medium-" + Guid.NewGuid().ToString("N");

            // The preset controller works on the media controller; UpdatePrinterAsync loads the
            // host printer's templates before any preset is added.
            var presets = new LantavoMediaPresetController(media);
            await presets.UpdatePrinterAsync(host);
            // A template is matched by its display name joined to its extension, here the name
            // followed by " (1)".
            Assert.Contains("Plain paper template (1)", presets.MediaTemplates.Select(x => x.DisplayName + x.DisplayExtension));
            presets.AddOrUpdateListEntry(new LantavoMediaPreset { DisplayName = name, MediaTypeParameter = "2", MediaSubTypeParameter = "0", IsActive = false });
            Assert.True(await LantavoExampleClient.WaitForAsync(() => presets.AllListEntries.Any(x => x.DisplayName == name)));
            // The preset is looked up again because the server's copy carries the Id and medium
            // used below.
            var preset = presets.AllListEntries.Single(x => x.DisplayName == name);
            Assert.Equal(LantavoTagType.User, preset.TagType);
            // Only favourite media are listed as the printer's media; every medium is found by identifier.
            Assert.True(await LantavoExampleClient.WaitForAsync(() => media.GetMediaInfoSubsetForTargetByIdentifier(host.Id, preset.MediaInfoSubset.Identifier)?.DisplayName == name));
            Assert.DoesNotContain(media.GetMediaInfoSubsetsForTarget(host.Id), x => x.DisplayName == name);

            // Saving under the same Id with IsActive true renames the preset and makes its medium
            // a favourite, so it now appears in the target's media list.
            presets.AddOrUpdateListEntry(new LantavoMediaPreset { Id = preset.Id, DisplayName = name + "-fav", MediaInfoSubset = preset.MediaInfoSubset, IsActive = true });
            Assert.True(await LantavoExampleClient.WaitForAsync(() => media.GetMediaInfoSubsetsForTarget(host.Id).Any(x => x.DisplayName == name + "-fav")));
            // Cleanup runs once the preset controller is no longer used.
            presets.Cleanup();

            // One name is used for both tags; the print mode tag comes back with graphics mode
            // Custom.
            client.MediaTagController.CreateMediaTag(name);
            client.MediaTagController.CreatePrintModeTag(name);
            Assert.True(await LantavoExampleClient.WaitForAsync(() => client.MediaTagController.MediaTags.Any(x => x.DisplayName == name)
                && client.MediaTagController.PrintModeTags.Any(x => x.DisplayName == name && x.GraphicsMode == "Custom")));
            // Media group 1 is shown under the host printer's model name.
            Assert.Contains(client.MediaTagController.MediaGroupDisplayer, x => x.MediaGroupId == 1 && x.DisplayName == "Host printer model");
        }

        [Fact]
        public async Task PageSizeIsSavedAndHiddenWithAnInactiveGroup()
        {
            using var client = await _server.LoggedOnClientAsync();
            var groups = client.PageSizeController.PageSizeGroupHelperController;
            var sizes = client.PageSizeController.PageSizeHelperController;
            var name = "size-" + Guid.NewGuid().ToString("N");

            groups.AddOrUpdateListEntry(new LantavoPageSizeGroupHelper { DisplayName = name, TagType = LantavoTagType.PaperType });
            // The second group is inactive, so it is kept in AllListEntries but left out of
            // VisibleListEntries.
            groups.AddOrUpdateListEntry(new LantavoPageSizeGroupHelper { DisplayName = name + "-inactive", TagType = LantavoTagType.PaperType, IsActive = false });
            // StartsWith matches both the plain and the suffixed name, so the count of 2 means
            // both groups arrived.
            Assert.True(await LantavoExampleClient.WaitForAsync(() => groups.AllListEntries.Count(x => x.DisplayName.StartsWith(name)) == 2));
            Assert.DoesNotContain(groups.VisibleListEntries, x => x.DisplayName == name + "-inactive");

            sizes.AddOrUpdateListEntry(new LantavoPageSizeHelper { DisplayName = name, PageSizeGroupHelper = groups.AllListEntries.Single(x => x.DisplayName == name) });
            // This page size sets no flag of its own, yet it is hidden because its group is
            // inactive.
            sizes.AddOrUpdateListEntry(new LantavoPageSizeHelper { DisplayName = name + "-hidden", PageSizeGroupHelper = groups.AllListEntries.Single(x => x.DisplayName == name + "-inactive") });
            Assert.True(await LantavoExampleClient.WaitForAsync(() => sizes.AllListEntries.Count(x => x.DisplayName.StartsWith(name)) == 2));
            Assert.Contains(sizes.VisibleListEntries, x => x.DisplayName == name);
            Assert.DoesNotContain(sizes.VisibleListEntries, x => x.DisplayName == name + "-hidden");
        }
    }
}
