/*
 * Runs one command from the command line against a server. Main checks the arguments, logs on,
 * waits for the client's controllers and then offers the command to each handler in turn. The
 * first handler that returns a non-null exit code wins. The exit codes are 2 for bad usage or an
 * unknown command, 1 for a failed log-on, and otherwise whatever the handler returns.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using De.Lantavo.Common;

namespace De.Lantavo.Client.Example
{
    /// <summary>
    /// Usage: HOST PORT COMMAND [ARGUMENTS]. Each command logs on, runs one job and logs off.
    /// </summary>
    public static partial class Program
    {
        public static async Task<int> Main(string[] args)
        {
            // HOST, PORT and COMMAND are required, and PORT must parse as an int; "srv abc logon"
            // ends here with 2 before any connection is made.
            if (args.Length < 3 || !int.TryParse(args[1], out var port))
            {
                Console.Error.WriteLine("usage: HOST PORT COMMAND [ARGUMENTS]; commands: see README.md");
                return 2;
            }
            // The using block disposes the client on every return below, the failed log-on
            // included.
            using (var client = new LantavoExampleClient(args[0], port, Guid.NewGuid()))
            {
                // The claims that LogOn returns are kept only for the "logon" command in RunAsync.
                var claims = client.ConnectionController.LogOn();
                if (!client.ConnectionController.IsLoggedOn)
                {
                    Console.WriteLine("Log-on failed: " + string.Join(" ", client.ConnectionController.ServerStatusTextTuple?.Item1));
                    return 1;
                }
                // The controllers must be ready before any command handler uses them.
                await client.WaitForControllersAsync();
                // Each handler returns null for a command it does not know, so the first non-null
                // result decides. The handlers are awaited one after another in this order, so a
                // command name claimed by an earlier handler never reaches a later one.
                var result = await RunAsync(client, args[2], args.Skip(3).ToArray(), claims)
                    ?? await RunUserCommandAsync(client, args[2], args.Skip(3).ToArray())
                    ?? await RunSettingCommandAsync(client, args[2], args.Skip(3).ToArray())
                    ?? await RunTargetCommandAsync(client, args[2], args.Skip(3).ToArray())
                    ?? await RunPresetCommandAsync(client, args[2], args.Skip(3).ToArray())
                    ?? await RunFileCommandAsync(client, args[2], args.Skip(3).ToArray())
                    ?? await RunScanCommandAsync(client, args[2], args.Skip(3).ToArray())
                    ?? await RunJobCommandAsync(client, args[2], args.Skip(3).ToArray());
                if (result == null)
                {
                    Console.Error.WriteLine("unknown command: " + args[2]);
                }
                // A null result means that no handler knew the command, which maps to the usage
                // code 2.
                return result ?? 2;
            }
        }

        private static async Task<int?> RunAsync(LantavoExampleClient client, string command, string[] arguments, System.Collections.Generic.IEnumerable<LantavoClaim> claims)
        {
            switch (command)
            {
                case "logon":
                    foreach (var claim in claims)
                    {
                        Console.WriteLine("Claim " + claim.ClaimType + ": " + claim.Resource);
                    }
                    // The status is only printed once its format key shows the logged-on state;
                    // other states reported just after log-on are waited out.
                    await LantavoExampleClient.WaitForAsync(() => client.ConnectionController.ServerStatusTextTuple?.Item1 == "ServerStatus_LoggedOn_Format");
                    var status = client.ConnectionController.ServerStatusTextTuple;
                    // Item2 holds the format arguments; when it is null an empty array is joined,
                    // so only the key is printed.
                    Console.WriteLine("Server status (" + status.Item1 + "): " + string.Join(" ", status.Item2 ?? new object[0]));
                    return 0;
                default:
                    return null;
            }
        }
    }
}
