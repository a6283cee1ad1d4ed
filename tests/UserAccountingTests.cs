/*
 * Checks the user accounting controller: roles with features, users, credential checks, anonymous
 * use, secure printing modes and accounting items. Each test logs on its own client and polls for
 * the server's answers. The anonymous-use test changes server settings and restores them in a
 * finally block, since other tests on the same server expect anonymous use to be allowed.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using De.Lantavo.Client.Example;
using De.Lantavo.Common.Model;
using Xunit;

namespace De.Lantavo.Client.Tests
{
    /// <summary>
    /// Job 3: users, roles, authentication, anonymous use and accounting.
    /// </summary>
    public sealed class UserAccountingTests : IClassFixture<LantavoServerFixture>
    {
        private readonly LantavoServerFixture _server;

        public UserAccountingTests(LantavoServerFixture server)
        {
            _server = server;
        }

        [Fact]
        public async Task UserWithRoleIsSavedAuthenticatedAndDeleted()
        {
            using var client = await _server.LoggedOnClientAsync();
            var users = client.UserAccountingController;
            var name = "user-" + Guid.NewGuid().ToString("N");

            // Feature ids 1 and 2 are expected to come back named Print and Copy, in that order.
            users.SaveRole(new LantavoRole { DisplayName = name, FeatureIds = { 1, 2 } });
            Assert.True(await LantavoExampleClient.WaitForAsync(() => users.ActiveRoles.Any(r => r.DisplayName == name)));
            var role = users.AvailableRoles.Single(r => r.DisplayName == name);
            Assert.Equal(new[] { "Print", "Copy" }, role.Features.Select(f => f.DisplayName));

            // The first list holds users to save, the second users to delete.
            users.SaveOrDeleteUsers(new[] { new LantavoUser { DisplayName = name, Password = "secret", RoleIds = { role.Id } } }, null, false);
            Assert.True(await LantavoExampleClient.WaitForAsync(() => users.ActiveUsers.Any(u => u.DisplayName == name)));
            var user = users.AllUsers.Single(u => u.DisplayName == name);
            // The password is not sent back with the stored user.
            Assert.Null(user.Password);
            // Same checks that the user's role is the very object listed in AvailableRoles.
            Assert.Same(role, user.Roles.Single());

            // A successful check sets Authentication to the user and allows the additional-data
            // secure printing mode.
            Assert.True(users.TryAuthenticateUser(new LantavoCredential { Identifier = name, Password = "secret" }, false));
            Assert.Equal(user.Id, users.Authentication.User.Id);
            Assert.Contains(LantavoSecurePrintingMode.AdditionalData, users.AllowedSecurePrintingModes);

            // A failed check clears Authentication instead of keeping the earlier user.
            Assert.False(users.TryAuthenticateUser(new LantavoCredential { Identifier = name, Password = "wrong" }, false));
            Assert.Null(users.Authentication);

            users.SaveOrDeleteUsers(null, new[] { user }, false);
            Assert.True(await LantavoExampleClient.WaitForAsync(() => users.AllUsers.All(u => u.DisplayName != name)));
            // After deletion the correct password no longer authenticates.
            Assert.False(users.TryAuthenticateUser(new LantavoCredential { Identifier = name, Password = "secret" }, false));
        }

        [Fact]
        public async Task AnonymousUseFollowsServerFlagAndEnforcedSecurePrint()
        {
            using var client = await _server.LoggedOnClientAsync();
            var users = client.UserAccountingController;
            // Anonymous use shows as an Authentication whose User is null.
            Assert.True(await LantavoExampleClient.WaitForAsync(() => users.Authentication != null));
            Assert.True(users.IsAnonymousUsageAllowed);
            Assert.Null(users.Authentication.User);
            var required = false;
            users.UserAuthenticationRequired += (s, e) => required = true;
            try
            {
                // Turning anonymous use off on the server clears the anonymous authentication and
                // raises UserAuthenticationRequired; an empty credential is then rejected.
                users.UpdateSetting(new LantavoUserAccountingSetting { IsAnonymousUsageAllowed = false });
                Assert.True(await LantavoExampleClient.WaitForAsync(() => !users.IsAnonymousUsageAllowedByServer));
                Assert.False(users.IsAnonymousUsageAllowed);
                Assert.Null(users.Authentication);
                Assert.True(required);
                Assert.False(users.TryAuthenticateUser(new LantavoCredential(), null));

                // With enforced secure printing the combined flag is false although the server
                // allows anonymous use, and the account-info mode is not offered.
                users.UpdateSetting(new LantavoUserAccountingSetting { IsAnonymousUsageAllowed = true, EnforceSecuredPrint = true });
                Assert.True(await LantavoExampleClient.WaitForAsync(() => users.EnforceSecuredPrint && users.IsAnonymousUsageAllowedByServer));
                Assert.False(users.IsAnonymousUsageAllowed);
                Assert.DoesNotContain(LantavoSecurePrintingMode.AccountInfo, users.AllowedSecurePrintingModes);

                // Enforcement alone, with the server flag unchanged, decides the combined flag.
                users.UpdateSetting(new LantavoUserAccountingSetting { EnforceSecuredPrint = false });
                Assert.True(await LantavoExampleClient.WaitForAsync(() => users.IsAnonymousUsageAllowed));
            }
            finally
            {
                // Restores the server's defaults and waits for the anonymous authentication to
                // return.
                users.UpdateSetting(new LantavoUserAccountingSetting { IsAnonymousUsageAllowed = true, EnforceSecuredPrint = false });
                await LantavoExampleClient.WaitForAsync(() => users.IsAnonymousUsageAllowed && users.Authentication != null);
            }
        }

        [Fact]
        public async Task AccountingItemSavedIntoTheLiveFieldRaisesItsEvent()
        {
            using var client = await _server.LoggedOnClientAsync();
            var users = client.UserAccountingController;
            // The test relies on the accounting field with tag 1, the same tag the item is saved
            // under.
            var field = users.AccountingFields.Single(f => f.TagId == 1);
            var itemsUpdated = false;
            field.ItemsUpdatedSuccessfully += (s, e) => itemsUpdated = true;
            var name = "cc-" + Guid.NewGuid().ToString("N");

            // The first list holds items to save, the second items to delete, and 1 is the field's
            // tag.
            users.SaveOrDeleteAccountingItems(new[] { new LantavoAccountingItem { DisplayName = name, Password = "1234" } }, null, 1, false);

            Assert.True(await LantavoExampleClient.WaitForAsync(() => field.Items.Any(i => i.DisplayName == name)));
            Assert.True(await LantavoExampleClient.WaitForAsync(() => itemsUpdated));
            // Validation and authentication both look up the saved item by name; an unknown name
            // or a wrong password gives false or null.
            Assert.True(users.AccountingValueValid(name, 1));
            Assert.False(users.AccountingValueValid("unknown", 1));
            Assert.Equal(name, users.AuthenticateAccountingItem(new LantavoCredential { Identifier = name, Password = "1234" })?.DisplayName);
            Assert.Null(users.AuthenticateAccountingItem(new LantavoCredential { Identifier = name, Password = "0000" }));
        }
    }
}
