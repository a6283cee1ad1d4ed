/*
 * Handles the preset commands for one kind, chosen by name from the client's PresetKinds. It
 * returns null when the command is not a preset command or has no arguments, so the caller can try
 * another handler. It returns 2 for an unknown kind. Otherwise it either prints the kind's entry
 * lists, or sends an add or edit through the kind and polls its lists until the change shows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Client.Example
{
    /// <summary>
    /// Job 8: the presets of each kind.
    /// </summary>
    public static partial class Program
    {
        private static async Task<int?> RunPresetCommandAsync(LantavoExampleClient client, string command, string[] arguments)
        {
            // Any command beginning with "preset" passes this check. Empty arguments also return
            // null here, before arguments[0] could be read.
            if (!command.StartsWith("preset") || arguments.Length == 0)
            {
                return null;
            }
            // For an unknown kind name, the known names are printed and 2 is returned, which
            // differs from the 1 used for other failures.
            if (!client.PresetKinds.TryGetValue(arguments[0], out var kind))
            {
                Console.WriteLine("Kinds: " + string.Join(", ", client.PresetKinds.Keys));
                return 2;
            }
            switch (command)
            {
                case "presets":
                    Console.WriteLine("All: " + Describe(kind, kind.AllListEntries));
                    Console.WriteLine("Visible: " + Describe(kind, kind.VisibleListEntries));
                    Console.WriteLine("Active: " + Describe(kind, kind.ActiveListEntries));
                    // The provided list is printed only when the kind offers one. Giving an
                    // identifier and a password first authenticates that user; the result of that
                    // attempt is not checked, so the line below shows whoever is authenticated
                    // afterwards.
                    if (kind.ProvidedListEntries != null)
                    {
                        if (arguments.Length > 2)
                        {
                            client.UserAccountingController.TryAuthenticateUser(new LantavoCredential { Identifier = arguments[1], Password = arguments[2] }, null);
                        }
                        Console.WriteLine($"For {client.UserAccountingController.Authentication?.User?.DisplayName ?? "anonymous"}: " + Describe(kind, kind.ProvidedListEntries));
                    }
                    return 0;
                case "preset-add":
                    // Id 0 marks a new entry. The optional third argument fills the same parameter
                    // that preset-edit fills with the entry's current UserId, and int.Parse throws
                    // if it is not a number.
                    kind.AddOrUpdate(0, arguments[1], true, arguments.Length > 2 ? int.Parse(arguments[2]) : 0);
                    // The match is by display name, so an entry that already carries this name
                    // satisfies the wait at once.
                    return await WaitAndSayAsync(() => kind.AllListEntries.Any(x => x.DisplayName == arguments[1]),
                        () => "Preset added: " + Describe(kind, kind.AllListEntries.Where(x => x.DisplayName == arguments[1])));
                case "preset-edit":
                    var id = int.Parse(arguments[1]);
                    // Any argument equal to "inactive", in any position, marks the entry inactive.
                    var active = !arguments.Contains("inactive");
                    // The entry's current UserId is kept, or 0 if no entry has this id.
                    kind.AddOrUpdate(id, arguments[2], active, kind.AllListEntries.FirstOrDefault(x => x.Id == id)?.UserId ?? 0);
                    return await WaitAndSayAsync(() => kind.AllListEntries.Any(x => x.Id == id && x.DisplayName == arguments[2] && x.IsActive == active),
                        () => "Preset edited: " + Describe(kind, kind.AllListEntries.Where(x => x.Id == id)));
                default:
                    return null;
            }
        }

        /// <summary>
        /// Joins one text per entry, for example id 3, "A", inactive, private to user 7, with kind
        /// text "x" gives "3 A (inactive) (private to user 7) [x]". kind.Describe is called twice
        /// per entry.
        /// </summary>
        private static string Describe(ILantavoExamplePresetKind kind, IEnumerable<ILantavoListEntry> entries)
        {
            return string.Join(", ", entries.Select(x => $"{x.Id} {x.DisplayName}" + (x.IsActive ? "" : " (inactive)") + (x.IsPrivate ? $" (private to user {x.UserId})" : "")
                + (string.IsNullOrEmpty(kind.Describe(x)) ? "" : $" [{kind.Describe(x)}]")));
        }
    }
}
