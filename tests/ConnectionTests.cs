/*
 * Drives the client's connection controller against the server process that the class fixture
 * starts. It covers logging on and off, the status tuple the controller publishes, the server's
 * change callbacks, refusal of a duplicate client id, one-tick channel timeouts, and a connection
 * type that yields no channel. Most tests take clients from the fixture, which logs on with
 * retries and waits for the controllers to read the server's data. Others build a client and call
 * LogOn directly to watch it fail. Assertions compare the tuple's first item, a resource key, not
 * formatted text.
 */
using System;
using System.Linq;
using System.ServiceModel;
using System.Threading.Tasks;
using De.Lantavo.Client.Common;
using De.Lantavo.Client.Example;
using De.Lantavo.Common;
using De.Lantavo.Exceptions;
using Xunit;

namespace De.Lantavo.Client.Tests
{
    /// <summary>
    /// Jobs 1 and 2: log on and off, server status, change notifications.
    /// </summary>
    public sealed class ConnectionTests : IClassFixture<LantavoServerFixture>
    {
        /// <summary>
        /// xUnit's class fixture shares one server process across all tests of this class, so each
        /// test sees whatever state earlier tests left on it.
        /// </summary>
        private readonly LantavoServerFixture _server;

        public ConnectionTests(LantavoServerFixture server)
        {
            _server = server;
        }

        [Fact]
        public async Task LogOnGivesTheVersionClaimAndLogOffEndsTheSession()
        {
            using var client = _server.NewClient();
            var claims = await LantavoServerFixture.LogOnAsync(client);
            await client.WaitForControllersAsync();
            // Assert.Single fails on zero or several version claims. The claim's Resource must
            // equal the version string of the assembly holding ILantavoService, so a differing
            // version fails here.
            var version = Assert.Single(claims, c => c.ClaimType == LantavoClaim.VersionClaimType);
            Assert.Equal(typeof(ILantavoService).Assembly.GetName().Version.ToString(), version.Resource);
            Assert.True(await LantavoExampleClient.WaitForAsync(() => client.ConnectionController.ServerStatusTextTuple?.Item1 == "ServerStatus_LoggedOn_Format"));

            client.ConnectionController.LogOff();
            // This is a fixed pause, not a polling wait, so IsLoggedOn is read once after 1.5
            // seconds; a log-off that takes longer fails the assertion.
            await Task.Delay(1500);
            Assert.False(client.ConnectionController.IsLoggedOn);
        }

        [Fact]
        public async Task ServerChangeReachesTheRegisteredHelperThroughTheCallback()
        {
            using var first = await _server.LoggedOnClientAsync();
            // The client count only shows once the first client's status helper has its answer, so
            // the baseline is captured after that text appears.
            Assert.True(await LantavoExampleClient.WaitForAsync(() => StatusText(first).Contains("client(s)")));
            var before = StatusText(first);

            using var second = await _server.LoggedOnClientAsync();

            // The second log-on changes the server's status; the server calls back UpdateView and
            // the first client's status helper asks the server again.
            Assert.True(await LantavoExampleClient.WaitForAsync(() => StatusText(first) != before), before);
        }

        [Fact]
        public void NothingListeningFailsTheLogOn()
        {
            // FreePort returns a loopback port whose listener was already stopped, so nothing
            // accepts the connection.
            using var client = new LantavoExampleClient("localhost", LantavoServerFixture.FreePort(), Guid.NewGuid());
            var failed = false;
            client.ConnectionController.LogOnFailed += (s, e) => failed = true;

            // The assertions follow without any wait, so the failure event and the disconnected
            // status key must both be set before LogOn returns.
            client.ConnectionController.LogOn();

            Assert.False(client.ConnectionController.IsLoggedOn);
            Assert.True(failed);
            Assert.Equal("ServerStatus_Disconnected_Format", client.ConnectionController.ServerStatusTextTuple.Item1);
        }

        [Fact]
        public async Task SecondLogOnOfTheSameClientIdIsRefused()
        {
            using var first = await _server.LoggedOnClientAsync();
            // The second client reuses this id while the first client still holds it logged on.
            var clientId = first.ClientSetting.ActiveConnectionSetting.ClientId;
            using var second = _server.NewClient(clientId);
            var failed = false;
            second.ConnectionController.LogOnFailed += (s, e) => failed = true;

            // A second try only when Mono's listener lost the connection (see LogOnAsync).
            for (var attempt = 0; attempt < 2 && second.ConnectionController.ServerStatusTextTuple?.Item1 != "ServerStatus_DefaultLogOnException_Format"; attempt++)
            {
                // The loop ends as soon as the refusal key shows, after at most two calls.
                second.ConnectionController.LogOn();
            }

            Assert.True(first.ConnectionController.IsLoggedOn);
            Assert.False(second.ConnectionController.IsLoggedOn);
            Assert.True(failed);
            Assert.Equal("ServerStatus_DefaultLogOnException_Format", second.ConnectionController.ServerStatusTextTuple.Item1);
            // ExecuteNoCatch lets the service's refusal surface as the typed exception, while
            // LogOn above only reports it through the event and the status key.
            Assert.Throws<LantavoConcurrentLogOnException>(() =>
                second.CommunicationContext.ExecuteNoCatch(s => s.ServiceLogOn(clientId, LantavoClientTypes.Windows), "ServiceLogOn"));
        }

        [Fact]
        public async Task TimedOutLogOnAndLogOffFailAndLeaveNoOperationPending()
        {
            using var first = _server.NewClient();
            // The opened callback gives the channel a one-tick operation timeout, so calls made on
            // it time out.
            first.CommunicationContext.RegisterOpenedCallback((s, e) => ((IContextChannel)s).OperationTimeout = TimeSpan.FromTicks(1));
            var logOnFailures = 0;
            first.ConnectionController.LogOnFailed += (s, e) => logOnFailures++;

            first.ConnectionController.LogOn();
            // The repeated call must fail the same way, raising LogOnFailed a second time, so the
            // first timed-out attempt left nothing that alters the next one.
            first.ConnectionController.LogOn();

            Assert.Equal(2, logOnFailures);
            Assert.False(first.ConnectionController.IsLoggedOn);
            Assert.Equal("ServerStatus_DefaultLogOnException_Format", first.ConnectionController.ServerStatusTextTuple.Item1);

            // The log-off case needs a client that really is logged on; the first client never got
            // that far.
            using var second = await _server.LoggedOnClientAsync();
            var logOffFailed = false;
            second.ConnectionController.LogOffFailed += (s, e) => logOffFailed = true;
            ((IContextChannel)second.CommunicationContext.CommunicationChannel).OperationTimeout = TimeSpan.FromTicks(1);

            // Even though the log-off call times out, the controller ends up logged off with the
            // log-off error key as its status.
            second.ConnectionController.LogOff();

            Assert.True(logOffFailed);
            Assert.False(second.ConnectionController.IsLoggedOn);
            Assert.Equal("ServerStatus_DefaultLogOffException_Format", second.ConnectionController.ServerStatusTextTuple.Item1);
        }

        [Fact]
        public void ConnectionTypeWithoutAddressGivesNoChannel()
        {
            using var client = _server.NewClient();
            // Copies the active setting and changes only the connection type, to None.
            var setting = new LantavoClientConnectionSetting(client.ClientSetting.ActiveConnectionSetting) { ClientConnectionType = LantavoClientConnectionType.None };

            Assert.Null(client.ChannelBuilder.BuildChannelWithSetting(setting));
            // With no channel to build, updating the communication layer with that setting reports
            // false.
            Assert.False(client.CommunicationContext.UpdateCommunicationLayerViaExistingChannelBuilderAndNewSetting(setting, true));
        }

        private static string StatusText(LantavoExampleClient client)
        {
            // Joins the tuple's arguments with spaces. It returns an empty string when the tuple
            // or its arguments are null, so the polling lambdas work before any status arrives.
            var status = client.ConnectionController.ServerStatusTextTuple;
            return status?.Item2 == null ? "" : string.Join(" ", status.Item2);
        }
    }
}
