/*
 * Runs the user, role, authentication and accounting commands through the client's
 * UserAccountingController. It also holds the helpers the other command handlers share: Unknown
 * reports a name or id that could not be resolved, and WaitAndSayAsync polls until a change sent
 * to the server shows on the client. Both helpers return the exit code, 0 for success and 1 for
 * failure.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Client.Example
{
    /// <summary>
    /// Job 3: users, roles, authentication and accounting.
    /// </summary>
    public static partial class Program
    {
        private static async Task<int?> RunUserCommandAsync(LantavoExampleClient client, string command, string[] arguments)
        {
            var users = client.UserAccountingController;
            switch (command)
            {
                case "users":
                    foreach (var feature in users.AvailableFeatures)
                    {
                        Console.WriteLine($"Feature {feature.Id}: {feature.DisplayName}");
                    }
                    foreach (var role in users.AvailableRoles)
                    {
                        Console.WriteLine($"Role {role.Id}: {role.DisplayName} (features {string.Join(",", role.Features.Select(f => f.DisplayName))})");
                    }
                    foreach (var user in users.AllUsers)
                    {
                        Console.WriteLine($"User {user.Id}: {user.DisplayName}{(user.IsActive ? "" : " (inactive)")} (roles {string.Join(",", user.Roles.Select(r => r.DisplayName))})");
                    }
                    return 0;
                case "role-add":
                    // Every argument after the name is parsed as a feature id; with none, the role
                    // gets an empty list.
                    users.SaveRole(new LantavoRole { DisplayName = arguments[0], FeatureIds = arguments.Skip(1).Select(int.Parse).ToList() });
                    return await WaitAndSayAsync(() => users.AvailableRoles.Any(r => r.DisplayName == arguments[0]), "Role added: " + arguments[0]);
                case "user-add":
                    // Arguments after the name and password are parsed as role ids.
                    var newUser = new LantavoUser { DisplayName = arguments[0], Password = arguments[1], RoleIds = arguments.Skip(2).Select(int.Parse).ToList() };
                    // The first parameter takes users to save and the second takes users to
                    // delete; here only the save list is given.
                    users.SaveOrDeleteUsers(new[] { newUser }, null, false);
                    return await WaitAndSayAsync(() => users.AllUsers.Any(u => u.DisplayName == arguments[0]), "User added: " + arguments[0]);
                case "user-delete":
                    // Every user with the given name is deleted in one call; when there is none,
                    // nothing is sent.
                    var deleted = users.AllUsers.Where(u => u.DisplayName == arguments[0]).ToList();
                    if (deleted.Count == 0)
                    {
                        return Unknown("user", arguments[0]);
                    }
                    users.SaveOrDeleteUsers(null, deleted, false);
                    // The wait ends only when no user carries the name any more.
                    return await WaitAndSayAsync(() => users.AllUsers.All(u => u.DisplayName != arguments[0]), "User deleted: " + arguments[0]);
                case "authenticate":
                    // Without arguments the credential is left empty, which tries anonymous use.
                    // With one argument the password is null.
                    var credential = arguments.Length == 0 ? new LantavoCredential() : new LantavoCredential { Identifier = arguments[0], Password = arguments.ElementAtOrDefault(1) };
                    var authenticated = users.TryAuthenticateUser(credential, null);
                    var named = users.Authentication?.User?.DisplayName;
                    // A success for some other user than the one named is still reported as
                    // refused for that identifier.
                    if (credential.Identifier != null && named != credential.Identifier)
                    {
                        Console.WriteLine("Authentication of " + credential.Identifier + " refused");
                    }
                    Console.WriteLine(authenticated ? "Authenticated " + (named ?? "anonymously") : "Authentication refused");
                    // Exit code 0 needs success and a matching name. For an anonymous attempt both
                    // names are null, so success alone gives 0.
                    return authenticated && named == credential.Identifier ? 0 : 1;
                case "accounting":
                    Console.WriteLine($"Anonymous use allowed: {users.IsAnonymousUsageAllowed} (server {users.IsAnonymousUsageAllowedByServer}, client {users.IsAnonymousUsageAllowedByClient}); enforce secured print: {users.EnforceSecuredPrint}");
                    foreach (var field in users.AccountingFields)
                    {
                        Console.WriteLine($"Field {field.TagId}: {field.DisplayName} ({field.Restriction}): {string.Join(", ", field.Items.Select(i => i.DisplayName))}");
                    }
                    return 0;
                case "accounting-item-add":
                    var tagId = int.Parse(arguments[0]);
                    // The new item goes into the accounting field whose TagId equals the first
                    // argument.
                    users.SaveOrDeleteAccountingItems(new[] { new LantavoAccountingItem { DisplayName = arguments[1] } }, null, tagId, false);
                    return await WaitAndSayAsync(() => users.AccountingFields.Any(f => f.TagId == tagId && f.Items.Any(i => i.DisplayName == arguments[1])), "Accounting item added: " + arguments[1]);
                case "accounting-setting":
                    var value = bool.Parse(arguments[1]);
                    // Only "enforce" changes secured print; any other first argument changes
                    // anonymous use. Each sent setting sets just that one flag.
                    users.UpdateSetting(arguments[0] == "enforce"
                        ? new LantavoUserAccountingSetting { EnforceSecuredPrint = value }
                        : new LantavoUserAccountingSetting { IsAnonymousUsageAllowed = value });
                    // For anonymous use, the server-side flag is compared. The message, built
                    // after the wait, also shows the combined IsAnonymousUsageAllowed.
                    return await WaitAndSayAsync(() => (arguments[0] == "enforce" ? users.EnforceSecuredPrint : users.IsAnonymousUsageAllowedByServer) == value,
                        () => $"Accounting setting {arguments[0]} is {value}; anonymous use allowed: {users.IsAnonymousUsageAllowed}");
                default:
                    return null;
            }
        }

        /// <summary>
        /// Says that the name or id is not known; nothing is sent.
        /// </summary>
        private static int Unknown(string what, string nameOrId)
        {
            Console.WriteLine($"Unknown {what}: {nameOrId}");
            return 1;
        }

        /// <summary>
        /// Waits for the change to come back from the server and says so, or says it did not.
        /// </summary>
        private static async Task<int> WaitAndSayAsync(Func<bool> changed, string message)
        {
            // The fixed text is wrapped in a function so both overloads share one wait.
            return await WaitAndSayAsync(changed, () => message);
        }

        /// <summary>
        /// The message function runs only after the change has arrived, so it can show values the
        /// server set, such as new ids.
        /// </summary>
        private static async Task<int> WaitAndSayAsync(Func<bool> changed, Func<string> message)
        {
            if (await LantavoExampleClient.WaitForAsync(changed))
            {
                Console.WriteLine(message());
                return 0;
            }
            Console.WriteLine("The change did not arrive.");
            return 1;
        }
    }
}
