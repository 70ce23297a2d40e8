/*
 * These tests feed WifiInformationElementParser with information-element bytes that they build
 * themselves. Element writes an id, a length byte and a body, and Ies joins elements into one
 * buffer. The tests cover auth algorithms read from RSN and WPA elements, the fallback when a
 * secured network has neither, parsing that stops at an element running past the end, phy types
 * that depend on the frequency, and reading the accessory element that Wac builds.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ControlCenter.Helper;
using NativeWifi.Wlan;
using Xunit;

namespace ControlCenter.Tests
{
    public class WifiInformationElementParserTests
    {
        /// <summary>
        /// The length byte is the body length.
        /// </summary>
        private static byte[] Element(byte id, params byte[] body) => new[] { id, (byte)body.Length }.Concat(body).ToArray();

        private static byte[] Ies(params byte[][] elements) => elements.SelectMany(e => e).ToArray();

        /// <summary>
        /// Element 0 with the name "HomeNet". It comes first in most buffers, so every parse has to
        /// walk past it.
        /// </summary>
        private static readonly byte[] Ssid = Element(0, Encoding.ASCII.GetBytes("HomeNet"));

        // RSN: version 1, group CCMP, one pairwise CCMP, AKMs PSK (2) and SAE (8).
        private static readonly byte[] Rsn = Element(48, 0x01, 0x00, 0x00, 0x0F, 0xAC, 0x04, 0x01, 0x00, 0x00, 0x0F, 0xAC, 0x04,
            0x02, 0x00, 0x00, 0x0F, 0xAC, 0x02, 0x00, 0x0F, 0xAC, 0x08);

        // WPA1 vendor element (00-50-F2, type 1): version 1, group TKIP, one pairwise TKIP, AKM PSK.
        private static readonly byte[] Wpa1 = Element(221, 0x00, 0x50, 0xF2, 0x01, 0x01, 0x00, 0x00, 0x50, 0xF2, 0x02, 0x01, 0x00,
            0x00, 0x50, 0xF2, 0x02, 0x01, 0x00, 0x00, 0x50, 0xF2, 0x02);

        /// <summary>
        /// This builds a vendor element (id 221). It starts with four fixed bytes, followed by
        /// sub-elements of type, length and value: 0 flags, 1 name, 2 manufacturer, 3 model, 7
        /// device id.
        /// </summary>
        private static byte[] Wac(byte[] flags, string name, params byte[] deviceId)
        {
            var body = new List<byte> { 0x00, 0xA0, 0x40, 0x00 };
            body.AddRange(new byte[] { 0, (byte)flags.Length }.Concat(flags));
            // The length byte is the character count, which equals the UTF-8 byte count only for
            // ASCII names like the ones used here.
            body.AddRange(new byte[] { 1, (byte)name.Length }.Concat(Encoding.UTF8.GetBytes(name)));
            body.AddRange(new byte[] { 2, 6 }.Concat(Encoding.UTF8.GetBytes("Obvoto")));
            body.AddRange(new byte[] { 3, 8 }.Concat(Encoding.UTF8.GetBytes("KeyLight")));
            body.AddRange(new byte[] { 7, (byte)deviceId.Length }.Concat(deviceId));
            return Element(221, body.ToArray());
        }

        [Fact]
        public void AuthAlgorithms_ComeFromRsnAndWpaElements()
        {
            // The RSN element gives RSNA_PSK and WPA3_SAE, and the WPA1 element gives WPA_PSK.
            // Sorting both sides makes the comparison ignore order.
            var algorithms = WifiInformationElementParser.GetSupportedAuthAlgorithms(Ies(Ssid, Rsn, Wpa1), true, Dot11AuthAlgorithm.RSNA_PSK);

            Assert.Equal(new[] { Dot11AuthAlgorithm.WPA_PSK, Dot11AuthAlgorithm.RSNA_PSK, Dot11AuthAlgorithm.WPA3_SAE }.OrderBy(a => a),
                algorithms.OrderBy(a => a));
        }

        [Fact]
        public void AuthAlgorithms_SuiteAfterAnotherVendorsSuiteIsRead()
        {
            // RSN with AKMs 00-40-96 type 0 (another vendor's) and then PSK (2); WPA1 likewise, then PSK.
            var rsn = Element(48, 0x01, 0x00, 0x00, 0x0F, 0xAC, 0x04, 0x01, 0x00, 0x00, 0x0F, 0xAC, 0x04,
                0x02, 0x00, 0x00, 0x40, 0x96, 0x00, 0x00, 0x0F, 0xAC, 0x02);
            // The AKM count here is 2, so the PSK suite comes after the other vendor's suite.
            var wpa1 = Element(221, 0x00, 0x50, 0xF2, 0x01, 0x01, 0x00, 0x00, 0x50, 0xF2, 0x02, 0x01, 0x00,
                0x00, 0x50, 0xF2, 0x02, 0x02, 0x00, 0x00, 0x40, 0x96, 0x00, 0x00, 0x50, 0xF2, 0x02);

            // IEEE80211_Open is passed, so a PSK in the result can come only from the element.
            Assert.Contains(Dot11AuthAlgorithm.RSNA_PSK, WifiInformationElementParser.GetSupportedAuthAlgorithms(Ies(Ssid, rsn), true, Dot11AuthAlgorithm.IEEE80211_Open));
            Assert.Contains(Dot11AuthAlgorithm.WPA_PSK, WifiInformationElementParser.GetSupportedAuthAlgorithms(Ies(Ssid, wpa1), true, Dot11AuthAlgorithm.IEEE80211_Open));
        }

        [Fact]
        public void AuthAlgorithms_SecuredWithoutElements_IsSharedKey()
        {
            // The buffer holds only the SSID, so the result rests on the secured flag.
            var secured = WifiInformationElementParser.GetSupportedAuthAlgorithms(Ssid, true, Dot11AuthAlgorithm.IEEE80211_Open);
            var open = WifiInformationElementParser.GetSupportedAuthAlgorithms(Ssid, false, Dot11AuthAlgorithm.IEEE80211_Open);

            Assert.Contains(Dot11AuthAlgorithm.IEEE80211_SharedKey, secured);
            // An open network gets exactly the algorithm passed in.
            Assert.Equal(Dot11AuthAlgorithm.IEEE80211_Open, Assert.Single(open));
        }

        [Fact]
        public void Elements_StopAtALengthPastTheEnd()
        {
            // The RSN element claims 40 body bytes but only 7 follow, so parsing stops before it.
            var truncated = Ies(Ssid, new byte[] { 48, 40, 1, 0, 0, 0x0F, 0xAC, 4, 1 });

            var elements = WifiInformationElementParser.ParseInformationElements(truncated);

            Assert.Single(elements);
            // Data holds only the body, without the id and length bytes.
            Assert.Equal("HomeNet", Encoding.ASCII.GetString(elements.First().Data.ToArray()));
        }

        [Fact]
        public void PhyTypes_AddTheBandTypeOnlyBelowErp()
        {
            // Element 45 with a zeroed body of 26 bytes is enough to add HT.
            var ht = WifiInformationElementParser.GetSupportedPhyTypes(Ies(Ssid, Element(45, new byte[26])), 5180000, Dot11PhyType.OFDM);
            var legacy5GHz = WifiInformationElementParser.GetSupportedPhyTypes(Ssid, 5180000, Dot11PhyType.Unknown);
            // These frequencies lie in the 5 GHz and the 2.4 GHz band. With no HT element, the
            // band decides the added type.
            var legacy2_4GHz = WifiInformationElementParser.GetSupportedPhyTypes(Ssid, 2437000, Dot11PhyType.Unknown);

            Assert.Contains(Dot11PhyType.HT, ht);
            Assert.Contains(Dot11PhyType.OFDM, legacy5GHz);
            Assert.DoesNotContain(Dot11PhyType.HRDSSS, legacy5GHz);
            Assert.Contains(Dot11PhyType.HRDSSS, legacy2_4GHz);
        }

        [Fact]
        public void Wac_UnconfiguredAccessoryIsRead()
        {
            // The first flags byte is 0x40, and the device id has six bytes.
            var ies = Ies(Ssid, Rsn, Wac(new byte[] { 0x40, 0x02, 0x00 }, "Key Light 1A2B", 0x0A, 0x1B, 0x2C, 0x3D, 0x4E, 0x5F));

            Assert.True(WifiInformationElementParser.TryParseWacInformationElement(ies, out var wac));
            // The device id is formatted as upper-case hex pairs joined by colons.
            Assert.Equal("0A:1B:2C:3D:4E:5F", wac.DeviceID);
            Assert.Equal("Key Light 1A2B", wac.Name);
            Assert.Equal("Obvoto", wac.Manufacturer);
            Assert.Equal("KeyLight", wac.Model);
            Assert.True(wac.Flags.HasFlag(WifiInformationElementParser.AppleInformationElementFlags.Supports2point4GHzWiFiNetwork));
        }

        [Fact]
        public void Wac_ConfiguredOrWithoutDeviceId_IsNoAccessory()
        {
            // The only difference from the accepted case is the first flags byte, 0x00.
            var configured = Ies(Ssid, Wac(new byte[] { 0x00, 0x02, 0x00 }, "Key Light", 1, 2, 3, 4, 5, 6));
            // A three-byte device id is refused.
            var shortId = Ies(Ssid, Wac(new byte[] { 0x40, 0x02, 0x00 }, "Key Light", 1, 2, 3));

            Assert.False(WifiInformationElementParser.TryParseWacInformationElement(configured, out _));
            Assert.False(WifiInformationElementParser.TryParseWacInformationElement(shortId, out _));
            // Without the vendor element there is nothing to read.
            Assert.False(WifiInformationElementParser.TryParseWacInformationElement(Ies(Ssid, Rsn), out _));
        }
    }
}
