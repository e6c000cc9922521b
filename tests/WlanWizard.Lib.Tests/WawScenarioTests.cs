using System;
using System.IO.Pipes;
using System.Threading.Tasks;
using Waw;
using WlanWizard.Lib.Common.Data.Command;
using WlanWizard.Lib.Common.Data.Wlan;
using WlanWizard.Lib.Scenario.Waw;
using Xunit;

namespace WlanWizard.Lib.Tests
{
    /// <summary>
    /// Each test starts the companion stand-in, connects, runs its job and exits, which ends the
    /// stand-in.
    /// </summary>
    [Collection("Companion pipe")]
    public class WawScenarioTests
    {
        private static async Task WithCompanion(Func<WawScenario, Task> job)
        {
            var companion = Task.Run(WawServer.Run);
            var scenario = new WawScenario();
            Assert.True(await scenario.ConnectNamedPipeAsync());

            await job(scenario);

            await scenario.ExitScenarioAsync();
            Assert.Same(companion, await Task.WhenAny(companion, Task.Delay(5000)));
            // The pending read ends after Disconnect without taking the process down.
            await Task.Delay(200);
        }

        [Fact]
        public Task ConnectAndExit() => WithCompanion(_ => Task.CompletedTask);

        [Fact]
        public async Task CompanionClosingThePipeEndsTheReadLoop()
        {
            using (var companion = new NamedPipeServerStream("wlanpipe"))
            {
                var accepted = companion.WaitForConnectionAsync();
                Assert.True(await new WawScenario().ConnectNamedPipeAsync());
                await accepted;
            }
            // The pending read ends at the closed pipe without taking the process down, and the
            // wizard can connect to the companion started anew.
            await Task.Delay(500);
            await WithCompanion(_ => Task.CompletedTask);
        }

        [Fact]
        public Task FirstSetupSucceeds() => WithCompanion(async scenario =>
            Assert.Equal(WawResult.Success, await scenario.FirstSetupScenarioAsync()));

        [Fact]
        public Task UserSetupSucceedsOrIsCanceled() => WithCompanion(async scenario =>
        {
            Assert.Equal(WawResult.Success, await scenario.UserSetupScenarioAsync());

            var setup = scenario.UserSetupScenarioAsync();
            await Task.Delay(200);
            await scenario.UserSetupCancelScenarioAsync();
            Assert.Equal(WawResult.Canceled, await setup);
        });

        [Fact]
        public Task SendWlanSettingsChecksTheSettings() => WithCompanion(async scenario =>
        {
            Assert.Equal(WawResult.Success, await scenario.SendWlanSettingsAsync(new PcWlanSettings { Ssid = "HomeNet", Key = "home-pass-1", Auth = "WPA2PSK", Enc = "AES" }));
            Assert.Equal(WawResult.Failed, await scenario.SendWlanSettingsAsync(new PcWlanSettings { Ssid = "", Key = "k", Auth = "WPA2PSK", Enc = "AES" }));
        });
    }
}
