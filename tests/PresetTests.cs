/*
 * Tests preset lists of several kinds. Each kind comes from the example client's PresetKinds,
 * looked up by a name and cast to the typed kind. AddAsync gives a preset a unique display name,
 * sends it through the list controller and waits until the server's list holds it. It then returns
 * the list's own entry instead of the object passed in. The tests cover adding and retiring an
 * entry, hiding private presets from providers until their user authenticates, finding active
 * presets by setting, and the font, stamp and file format queries.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Client.Common.Controllers.ListEntriesAdministration;
using De.Lantavo.Client.Example;
using De.Lantavo.Common.Model;
using De.Lantavo.Printer;
using Xunit;

namespace De.Lantavo.Client.Tests
{
    /// <summary>
    /// Job 8: presets of every kind.
    /// </summary>
    public sealed class PresetTests : IClassFixture<LantavoServerFixture>
    {
        private readonly LantavoServerFixture _server;

        public PresetTests(LantavoServerFixture server)
        {
            _server = server;
        }

        /// <summary>
        /// The cast fails when the name belongs to a kind of another entry type.
        /// </summary>
        private static LantavoExamplePresetKind<T> Kind<T>(LantavoExampleClient client, string name) where T : LantavoListEntry, new()
        {
            return (LantavoExamplePresetKind<T>)client.PresetKinds[name];
        }

        private static async Task<T> AddAsync<T>(LantavoExamplePresetKind<T> kind, T preset) where T : LantavoListEntry, new()
        {
            preset.DisplayName = "preset-" + Guid.NewGuid().ToString("N");
            kind.ListController.AddOrUpdateListEntry(preset);
            Assert.True(await LantavoExampleClient.WaitForAsync(() => kind.ListController.AllListEntries.Any(x => x.DisplayName == preset.DisplayName)));
            // Returns the entry held in AllListEntries, so later Same assertions compare against
            // the controller's own object.
            return kind.ListController.AllListEntries.Single(x => x.DisplayName == preset.DisplayName);
        }

        [Fact]
        public async Task PresetIsAddedEditedAndRetiredThroughTheServer()
        {
            using var client = await _server.LoggedOnClientAsync();
            var hpgl = Kind<LantavoHpglPreset>(client, "hpgl");
            var name = "hpgl-" + Guid.NewGuid().ToString("N");

            // Id 0 creates a new entry, and true makes it active; the server then gives it a
            // positive id.
            hpgl.AddOrUpdate(0, name, true, 0);
            Assert.True(await LantavoExampleClient.WaitForAsync(() => hpgl.ActiveListEntries.Any(x => x.DisplayName == name)));
            var added = hpgl.ListController.AllListEntries.Single(x => x.DisplayName == name);
            Assert.True(added.Id > 0);
            Assert.NotNull(added.Setting);

            // Passing the existing id updates the same object: the test polls the DisplayName of
            // the object it already holds.
            hpgl.AddOrUpdate(added.Id, name + "-retired", false, 0);
            Assert.True(await LantavoExampleClient.WaitForAsync(() => added.DisplayName == name + "-retired"));
            // A retired entry stays visible in the list but leaves both the controller's and the
            // provider's active lists.
            Assert.Contains(added, hpgl.ListController.VisibleListEntries);
            Assert.DoesNotContain(added, hpgl.ListController.ActiveListEntries);
            Assert.DoesNotContain(added, hpgl.Provider.ActiveListEntries);

            var colorProfiles = Kind<LantavoColorProfile>(client, "color-profile");
            // The color profile list holds exactly these two entries in this order.
            Assert.Equal(new[] { "Coated FOGRA39", "sRGB" }, colorProfiles.ListController.AllListEntries.Select(x => x.DisplayName));
            colorProfiles.AddOrUpdate(0, name, true, 0);
            // Adding a color profile does not take: WaitForAsync returns false after two seconds
            // without the name appearing.
            Assert.False(await LantavoExampleClient.WaitForAsync(() => colorProfiles.AllListEntries.Any(x => x.DisplayName == name), 2));
        }

        [Fact]
        public async Task ProviderShowsPrivatePresetOnlyToItsUser()
        {
            using var client = await _server.LoggedOnClientAsync();
            var users = client.UserAccountingController;
            var userName = "user-" + Guid.NewGuid().ToString("N");
            // Creates a user that the private preset will belong to.
            users.SaveOrDeleteUsers(new[] { new LantavoUser { DisplayName = userName, Password = "secret" } }, null, false);
            Assert.True(await LantavoExampleClient.WaitForAsync(() => users.ActiveUsers.Any(u => u.DisplayName == userName)));
            var userId = users.AllUsers.Single(u => u.DisplayName == userName).Id;
            var folding = Kind<LantavoFoldingPreset>(client, "folding");
            var shared = await AddAsync(folding, new LantavoFoldingPreset());
            // This preset is private to the new user; the shared one has no owner.
            var own = await AddAsync(folding, new LantavoFoldingPreset { IsPrivate = true, UserId = userId });
            var provider = folding.Provider;

            // While that user is not authenticated, the provider shows the shared preset but not
            // the private one.
            Assert.True(await LantavoExampleClient.WaitForAsync(() => provider.ActiveListEntries.Contains(shared)));
            Assert.DoesNotContain(own, provider.ActiveListEntries);
            // FindActiveListEntryById only sees what the provider shows, while
            // FindAllListEntryById also returns the hidden private entry.
            Assert.Null(provider.FindActiveListEntryById(own.Id));
            Assert.Same(own, provider.FindAllListEntryById(own.Id));

            // Once authenticated as that user, the provider's active list gains the private
            // preset.
            Assert.True(users.TryAuthenticateUser(new LantavoCredential { Identifier = userName, Password = "secret" }, false));
            Assert.True(await LantavoExampleClient.WaitForAsync(() => provider.ActiveListEntries.Contains(own)));
            // The kind's provider is the same instance as the client's FoldingPresetProvider.
            Assert.Same(client.Providers.FoldingPresetProvider, provider);
        }

        [Fact]
        public async Task PresetsAreFoundBySetting()
        {
            using var client = await _server.LoggedOnClientAsync();
            var hpgl = (LantavoHpglPresetController)Kind<LantavoHpglPreset>(client, "hpgl").ListController;
            // A random width of at least 1000 keeps this preset from matching presets other tests
            // left on the shared server.
            var width = new Random().Next(1000, int.MaxValue);
            var thin = await AddAsync(Kind<LantavoHpglPreset>(client, "hpgl"), new LantavoHpglPreset { Setting = new LantavoHpglSetting { LineWidth = width, MergeLines = true } });
            var retired = await AddAsync(Kind<LantavoHpglPreset>(client, "hpgl"), new LantavoHpglPreset { IsActive = false, Setting = new LantavoHpglSetting { LineWidth = width + 1, MergeLines = true } });

            // Matching needs every member equal, so the same width without MergeLines finds
            // nothing.
            Assert.Same(thin, hpgl.FindActiveListEntryBySetting(new LantavoHpglSetting { LineWidth = width, MergeLines = true }));
            Assert.Null(hpgl.FindActiveListEntryBySetting(new LantavoHpglSetting { LineWidth = width }));
            // An inactive preset is not found, even by its exact setting.
            Assert.Null(hpgl.FindActiveListEntryBySetting(retired.Setting));
            // A unitary setting compares only the members that all files share.
            Assert.Same(thin, hpgl.FindActiveListEntryBySetting(new LantavoUnitaryHpglSetting { Setting = new LantavoHpglSetting { LineWidth = width } }));
            // A null unitary setting finds nothing instead of throwing.
            Assert.Null(hpgl.FindActiveListEntryBySetting((LantavoUnitaryHpglSetting)null));

            var scalingKind = Kind<LantavoScalingPlacementPreset>(client, "scaling-placement");
            var percent = new Random().Next(1000, int.MaxValue);
            var centered = await AddAsync(scalingKind, new LantavoScalingPlacementPreset { Setting = new LantavoScalingPlacementSetting
            {
                ScalingSetting = new LantavoScalingSetting { ScalingPercent = percent },
                PlacementSetting = new LantavoPlacementSetting { AnchorRoll = LantavoAnchorRoll.Center }
            } });
            var scalingController = (LantavoScalingPlacementPresetController)scalingKind.ListController;
            var scaling = new LantavoUnitaryScalingSetting { Setting = new LantavoScalingSetting { ScalingPercent = percent } };
            // Both the scaling and the centered placement must match for the preset to be found.
            Assert.Same(centered, scalingController.FindActiveListEntryBySetting(scaling, new LantavoUnitaryPlacementSetting { Setting = new LantavoPlacementSetting { AnchorRoll = LantavoAnchorRoll.Center } }));
            var mixedPlacement = new LantavoUnitaryPlacementSetting { Setting = new LantavoPlacementSetting() };
            // A placement setting left at its defaults does not match the centered preset.
            Assert.Null(scalingController.FindActiveListEntryBySetting(scaling, mixedPlacement));

            var qualityKind = Kind<LantavoPrintQualityPreset>(client, "print-quality");
            var quality = await AddAsync(qualityKind, new LantavoPrintQualityPreset { PrintModeTag = percent, Setting = new LantavoPrintQualitySetting { Resolution = 600 } });
            var qualityController = (LantavoPrintQualityPresetController)qualityKind.ListController;
            // The print mode tag can be given as a print mode subset or as a plain number. With
            // the same resolution, tag percent finds the preset and percent + 1 finds nothing.
            Assert.Same(quality, qualityController.FindActiveListEntryBySetting(new LantavoPrintQualitySetting { Resolution = 600 }, new LantavoPrintModeSubset { PrintModeTag = percent }));
            Assert.Null(qualityController.FindActiveListEntryBySetting(new LantavoPrintQualitySetting { Resolution = 600 }, percent + 1));
        }

        [Fact]
        public async Task FontsStampsAndFileFormatsAnswerTheirQuestions()
        {
            using var client = await _server.LoggedOnClientAsync();
            var fonts = (LantavoFontPresetController)Kind<LantavoFontEntry>(client, "font").ListController;
            // 'helvetica, bold' counts as installed, while a bare 'Helvetica' does not.
            Assert.True(fonts.CheckIfGSRelatedFontIsInstalledOnController("helvetica, bold"));
            Assert.False(fonts.CheckIfGSRelatedFontIsInstalledOnController("Helvetica"));
            // The font source matters: Symbol counts as installed for Symbols but not for
            // GeneralStoreProduct.
            Assert.True(fonts.CheckIfFontIsInstalledOnController("Symbol", LantavoFontSource.Symbols));
            Assert.False(fonts.CheckIfFontIsInstalledOnController("Symbol", LantavoFontSource.GeneralStoreProduct));
            // An Undefined source and a blank name are both rejected with ArgumentException.
            Assert.Throws<ArgumentException>(() => fonts.CheckIfFontIsInstalledOnController("Symbol", LantavoFontSource.Undefined));
            Assert.Throws<ArgumentException>(() => fonts.CheckIfGSRelatedFontIsInstalledOnController(" "));

            var stamps = Kind<LantavoStampPreset>(client, "stamp");
            // A plain file name resolves to itself.
            Assert.Equal("logo.png", ((LantavoStampPresetProvider)stamps.Provider).ResolveImagePath("logo.png"));
            Assert.Same(client.Providers.StampPresetProvider, stamps.Provider);

            var formats = (LantavoFileFormatOutputPresetController)Kind<LantavoFileFormatOutputPreset>(client, "file-format-output").ListController;
            Assert.Equal(LantavoImageDataOutputFormat.BmpOs2, formats.CreateDefaultSetting().ImageDataOutputFormat);
            // For Tiff at 8 bits per pixel Rle is offered first, and at 4 bits per pixel nothing
            // is offered. A depth that combines two flags throws InvalidOperationException.
            Assert.Equal(LantavoFileCompressionMethod.Rle, formats.FileCompressionMethods(LantavoImageDataOutputFormat.Tiff, LantavoColorDepths.Color8Bit8Bpp).First());
            Assert.Empty(formats.FileCompressionMethods(LantavoImageDataOutputFormat.Tiff, LantavoColorDepths.Color8Bit4Bpp));
            Assert.Throws<InvalidOperationException>(() => formats.FileCompressionMethods(LantavoImageDataOutputFormat.Tiff, LantavoColorDepths.ColorLess | LantavoColorDepths.Color8Bit2Bpp));
        }
    }
}
