/*
 * Checks how PairingResultState turns a pairing outcome into what the result view shows: the
 * success title and checkmark image, the failure title and subtitle for each failure reason, and
 * the weak-signal flag. Each test calls UpdateFromPairingResult and then reads the state's
 * properties. xUnit makes a new instance for every test, so the constructor runs the app setup
 * before each one.
 */
using ControlCenter.Helper.Discovery;
using ControlCenter.Helper.Pairing;
using ControlCenter.Helper.Pairing.WiFi;
using ControlCenter.ViewModels;
using Obvoto.BaseClasses.Localization;
using Xunit;

namespace ControlCenter.Tests
{
    public class PairingResultStateTests
    {
        public PairingResultStateTests()
        {
            AppTestSetup.InitializeApp();
        }

        /// <summary>
        /// Wraps an access point with the given signal strength as a pairable device; the more
        /// negative the RSSI, the weaker the signal.
        /// </summary>
        private static WiFiPairableDevice AccessPoint(int rssi) =>
            new WiFiPairableDevice(new WiFiNetwork { SSID = "Key Light Setup", Name = "Key Light", Rssi = rssi });

        [Fact]
        public void Success_NamesDeviceAndNetwork()
        {
            var state = new PairingResultState();

            state.UpdateFromPairingResult(PairingFailureReason.None, "Key Light", "HomeNet");

            Assert.True(state.IsSuccess);
            // The expected title comes from the same localized format string, filled with the
            // device name and then the network name, so the check holds in any language.
            Assert.Equal(string.Format(Loc.GetString("AddWifiAccessoryWindow_SuccessfullyConnectedTo"), "Key Light", "HomeNet"), state.TitleText);
            Assert.EndsWith("checkmark_icon.svg", state.ImageSource.ToString());
        }

        [Fact]
        public void Failure_NamesTheCauseAndDropsTheHint()
        {
            var state = new PairingResultState();

            state.UpdateFromPairingResult(PairingFailureReason.InvalidCredentials, "Key Light", "HomeNet");

            Assert.False(state.IsSuccess);
            // For this reason the subtitle carries no hint, and the texts are compared as
            // literals.
            Assert.Equal("Connection failed", state.TitleText);
            Assert.Equal("Failed to connect to the accessory's WiFi network: HomeNet", state.SubtitleText);
        }

        [Fact]
        public void UnlistedFailure_AddsTheNetworkHint()
        {
            var state = new PairingResultState();

            state.UpdateFromPairingResult(PairingFailureReason.Unknown, "Key Light", "HomeNet");

            // An unlisted reason gets the hint appended after two newlines, and only the network
            // name fills the hint.
            Assert.Equal(string.Format(Loc.GetString("AddWifiAccessoryWindow_FailedToConnectTo"), "Key Light", "HomeNet") + "\n\n" +
                         string.Format(Loc.GetString("AddWifiAccessoryWindow_FailedHint"), "HomeNet"), state.SubtitleText);
        }

        [Fact]
        public void WeakSignalHint_OnlyForAccessPointFailuresBelowTheThreshold()
        {
            var state = new PairingResultState();

            // The same state object is reused, so every call must set HasWeakSignal again: -80
            // counts as weak and -50 does not, while a credentials failure is never flagged, even
            // at -80.
            state.UpdateFromPairingResult(PairingFailureReason.ConnectionFailed, "Key Light", "HomeNet", pairedDevice: AccessPoint(-80));
            Assert.True(state.HasWeakSignal);

            state.UpdateFromPairingResult(PairingFailureReason.ConnectionFailed, "Key Light", "HomeNet", pairedDevice: AccessPoint(-50));
            Assert.False(state.HasWeakSignal);

            state.UpdateFromPairingResult(PairingFailureReason.InvalidCredentials, "Key Light", "HomeNet", pairedDevice: AccessPoint(-80));
            Assert.False(state.HasWeakSignal);
        }
    }
}
