/*
 * Checks the settings controller against the shared server: SMTP update, the test e-mail result
 * event, notification entries and placeholders, server time, the reboot flag of network changes
 * and a licence key code. Each test logs on its own client, and changes that come back from the
 * server are polled with WaitForAsync.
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
    /// Job 4: server settings, notifications, test e-mail, time, network and licence.
    /// </summary>
    public sealed class SettingTests : IClassFixture<LantavoServerFixture>
    {
        private readonly LantavoServerFixture _server;

        public SettingTests(LantavoServerFixture server)
        {
            _server = server;
        }

        [Fact]
        public async Task SettingIsUpdatedAndTestEmailResultArrives()
        {
            using var client = await _server.LoggedOnClientAsync();
            var settings = client.SettingController;
            var update = new LantavoSystemSetting();
            // The update starts from the current setting merged in, so only its SMTP part differs
            // from what the server already holds.
            update.Merge(settings.Setting);
            update.SmtpSetting = new LantavoSmtpSetting { Host = "localhost", Port = LantavoServerFixture.FreePort(), Sender = "lantavo@localhost" };

            settings.UpdateSetting(update);
            // The port is compared because the server answers the update asynchronously.
            Assert.True(await LantavoExampleClient.WaitForAsync(() => settings.Setting.SmtpSetting.Port == update.SmtpSetting.Port));

            var interactionId = Guid.NewGuid();
            var result = new TaskCompletionSource<int>(TaskCreationOptions.RunContinuationsAsynchronously);
            // A result for any other interaction id maps to int.MinValue, so the last assertion
            // rules out an event that belongs to another request.
            settings.TestEmailSent += (s, e) => result.TrySetResult(e.Id == interactionId ? e.SmtpResult : int.MinValue);
            settings.SendTestEmail(settings.Setting.SmtpSetting, interactionId, "someone@localhost", "subject", "body");
            // WhenAny returns whichever task ends first; Same fails if the 20-second delay won.
            Assert.Same(result.Task, await Task.WhenAny(result.Task, Task.Delay(20000)));
            // Nothing listens at that port: the result names the failure.
            Assert.NotEqual(0, result.Task.Result);
            Assert.NotEqual(int.MinValue, result.Task.Result);
        }

        [Fact]
        public async Task NotificationsTimeNetworkAndLicence()
        {
            using var client = await _server.LoggedOnClientAsync();
            var settings = client.SettingController;
            var name = "notification-" + Guid.NewGuid().ToString("N");

            settings.AddOrUpdateListEntry(new LantavoNotificationEntry { DisplayName = name });
            Assert.True(await LantavoExampleClient.WaitForAsync(() => settings.ActiveListEntries.Any(n => n.DisplayName == name)));
            Assert.Contains("UserName", settings.NotificationPlaceholders.Select(p => p.DisplayName));

            // A fixed time in the future makes the retrieved value checkable; one minute of slack
            // covers the time between setting and reading.
            var time = new DateTime(2030, 1, 2, 3, 4, 0);
            settings.SetServerTime(time, "UTC");
            var timeSetting = settings.RetrieveCurrentTimeSetting();
            Assert.InRange(timeSetting.CurrentTime, time, time.AddMinutes(1));
            Assert.Equal("UTC", timeSetting.TimeZoneId);

            var network = settings.RetrieveCurrentNetworkSetting();
            // Sending back the current network setting leaves no reboot pending, a changed host
            // name with a static address sets the flag, and the last call restores the original
            // setting.
            settings.ServiceSetNetworkSetting(network);
            Assert.False(settings.RebootPending);
            settings.ServiceSetNetworkSetting(new LantavoNetworkSetting { HostName = network.HostName + "-new", UseDhcp = false, IpAddress = "192.0.2.10" });
            Assert.True(settings.RebootPending);
            settings.ServiceSetNetworkSetting(network);

            // This key code is not taken: level 0, an empty key code and no feature switched on.
            settings.SetKeyCode("ABCD-EFGH");
            Assert.Equal(0, settings.KeyCodeData.LicenseLevel);
            Assert.Equal(string.Empty, settings.KeyCodeData.KeyCode);
            Assert.All(settings.KeyCodeData.Features, f => Assert.False(f.Item1));
        }
    }
}
