/*
 * Runs the server setting commands through the client's SettingController. The SMTP change sends a
 * full setting copy and waits for the new host to come back. The test e-mail and reboot commands
 * subscribe to an event before sending their request. They then race the event against a fixed
 * delay of 30 and 10 seconds, returning 1 when the delay wins. Time, network and key code changes
 * print the state read right after the call.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Client.Example
{
    /// <summary>
    /// Job 4: server settings, notifications, test e-mail, time, network, licence.
    /// </summary>
    public static partial class Program
    {
        private static async Task<int?> RunSettingCommandAsync(LantavoExampleClient client, string command, string[] arguments)
        {
            var settings = client.SettingController;
            switch (command)
            {
                case "settings":
                    var smtp = settings.Setting.SmtpSetting;
                    // When SmtpSetting is null, the host, port and sender parts print empty.
                    Console.WriteLine($"SMTP: {smtp?.Host}:{smtp?.Port} from {smtp?.Sender}");
                    Console.WriteLine($"Server version: {settings.StaticSetting.ServerVersion}");
                    // Each feature is a pair: Item1 tells whether it is licensed and Item2 is the
                    // text printed.
                    Console.WriteLine($"Licence level {settings.KeyCodeData.LicenseLevel}, key code '{settings.KeyCodeData.KeyCode}': {string.Join(", ", settings.KeyCodeData.Features.Select(f => f.Item2 + (f.Item1 ? " (licensed)" : " (not licensed)")))}");
                    Console.WriteLine($"Notifications: {string.Join(", ", settings.AllListEntries.Select(n => n.DisplayName))}");
                    Console.WriteLine($"Notification placeholders: {string.Join(", ", settings.NotificationPlaceholders.Select(p => p.DisplayName))}");
                    Console.WriteLine($"Stamp placeholders: {string.Join(", ", settings.StampPlaceholders.Select(p => p.DisplayName))}");
                    var time = settings.RetrieveCurrentTimeSetting();
                    Console.WriteLine($"Time: {time.CurrentTime:yyyy-MM-dd HH:mm} {time.TimeZoneId}");
                    var network = settings.RetrieveCurrentNetworkSetting();
                    Console.WriteLine($"Network: host {network.HostName}, DHCP {network.UseDhcp}, address {network.IpAddress}");
                    return 0;
                case "smtp":
                    // A new setting is filled from the current one with Merge, and then only
                    // SmtpSetting is replaced, so the other values in the update come from the
                    // current setting.
                    var setting = new LantavoSystemSetting();
                    setting.Merge(settings.Setting);
                    setting.SmtpSetting = new LantavoSmtpSetting { Host = arguments[0], Port = int.Parse(arguments[1]), Sender = arguments[2] };
                    settings.UpdateSetting(setting);
                    // Only the host is compared; the port and sender are not checked.
                    return await WaitAndSayAsync(() => settings.Setting.SmtpSetting?.Host == arguments[0], $"SMTP server is now {arguments[0]}:{arguments[1]}");
                case "test-email":
                    // The id ties this request to its TestEmailSent event; events carrying other
                    // ids are ignored by the handler.
                    var interactionId = Guid.NewGuid();
                    // Continuations run asynchronously, so the awaiting code does not run inside
                    // the event handler. TrySetResult makes a second event with the same id
                    // harmless.
                    var result = new TaskCompletionSource<int>(TaskCreationOptions.RunContinuationsAsynchronously);
                    // The handler is attached before the request is sent, so a fast reply is not
                    // missed.
                    settings.TestEmailSent += (s, e) =>
                    {
                        if (e.Id == interactionId)
                        {
                            result.TrySetResult(e.SmtpResult);
                        }
                    };
                    settings.SendTestEmail(settings.Setting.SmtpSetting, interactionId, arguments[0], "Test e-mail", "Sent as a test.");
                    // If no matching event arrives within 30000 ms, the command fails with 1.
                    if (await Task.WhenAny(result.Task, Task.Delay(30000)) != result.Task)
                    {
                        Console.WriteLine("No test e-mail result arrived.");
                        return 1;
                    }
                    // A result of 0 counts as sent. Any other SMTP result is printed, but the
                    // command still returns 0 because a result did arrive.
                    Console.WriteLine(result.Task.Result == 0 ? "Test e-mail sent." : $"Test e-mail failed with SMTP result {result.Task.Result}.");
                    return 0;
                case "notification-add":
                    settings.AddOrUpdateListEntry(new LantavoNotificationEntry { DisplayName = arguments[0] });
                    return await WaitAndSayAsync(() => settings.AllListEntries.Any(n => n.DisplayName == arguments[0]), "Notification added: " + arguments[0]);
                case "time-set":
                    // The time must match "yyyy-MM-ddTHH:mm" exactly, parsed with the invariant
                    // culture, otherwise ParseExact throws.
                    settings.SetServerTime(DateTime.ParseExact(arguments[0], "yyyy-MM-ddTHH:mm", CultureInfo.InvariantCulture), arguments[1]);
                    var newTime = settings.RetrieveCurrentTimeSetting();
                    Console.WriteLine($"Time: {newTime.CurrentTime:yyyy-MM-dd HH:mm} {newTime.TimeZoneId}");
                    return 0;
                case "network-set":
                    // With only a host name, DHCP is used and IpAddress stays null. A second
                    // argument switches DHCP off and becomes the address.
                    settings.ServiceSetNetworkSetting(new LantavoNetworkSetting { HostName = arguments[0], UseDhcp = arguments.Length < 2, IpAddress = arguments.ElementAtOrDefault(1) });
                    Console.WriteLine($"Network set; reboot pending: {settings.RebootPending}");
                    return 0;
                case "keycode":
                    settings.SetKeyCode(arguments[0]);
                    Console.WriteLine($"Licence level {settings.KeyCodeData.LicenseLevel}, key code '{settings.KeyCodeData.KeyCode}'");
                    return 0;
                case "reboot":
                    // The shutdown notice is awaited on the connection controller, not the setting
                    // controller. The handler is attached before the reboot request so the notice
                    // cannot be missed.
                    var shutdown = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
                    client.ConnectionController.ServerShutdownPending += (s, e) => shutdown.TrySetResult(true);
                    settings.ServiceDoReboot(false);
                    var noticed = await Task.WhenAny(shutdown.Task, Task.Delay(10000)) == shutdown.Task;
                    // After the notice, IsLoggedOn shows whether the client has already been
                    // logged off.
                    Console.WriteLine(noticed ? "The server reboots; logged off: " + !client.ConnectionController.IsLoggedOn : "No shutdown notice arrived.");
                    return noticed ? 0 : 1;
                default:
                    return null;
            }
        }
    }
}
