using ControlCenter.Helper.Utils;
using NativeWifi.Wlan;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ControlCenter.Helper
{
    /// <summary>
    /// Reads raw information element bytes from a beacon or probe response. Truncated input ends
    /// parsing early rather than reading past the array.
    /// </summary>
    public static class WifiInformationElementParser
    {
        /// <summary>
        /// Splits the buffer into id, length and body triples, and null gives an empty list. Each
        /// Data is an ArraySegment over the input array, so nothing is copied and later changes to
        /// the array show through.
        /// </summary>
        public static ICollection<WifiInformationElement> ParseInformationElements(byte[] inInformationElement)
        {
            var informationElements = new List<WifiInformationElement>();
            if (inInformationElement == null)
            {
                return informationElements;
            }

            var pointer = 0;
            while (pointer < inInformationElement.Length)
            {
                // Parsing stops once six or fewer bytes remain from the current position, so a
                // trailing element shorter than that is not returned.
                if (pointer + 6 >= inInformationElement.Length)
                {
                    break;
                }

                var elementId = inInformationElement[pointer++];
                var length = inInformationElement[pointer++];
                // A length byte that claims more than the buffer holds ends parsing, and the
                // elements read so far are still returned.
                if (pointer + length > inInformationElement.Length)
                {
                    break;
                }

                var informationElement = new ArraySegment<byte>(inInformationElement, pointer, length);

                informationElements.Add(new WifiInformationElement
                {
                    Id = elementId,
                    Data = informationElement
                });

                pointer += length;
            }

            return informationElements;
        }

        /// <summary>
        /// Collects every authentication mode from RSN (id 48) and vendor (id 221) elements. The
        /// result is never empty, because fallback is always added, even when elements were found.
        /// </summary>
        public static ISet<Dot11AuthAlgorithm> GetSupportedAuthAlgorithms(byte[] inInformationElement, bool isSecured, Dot11AuthAlgorithm fallback)
        {
            var authAlgos = new HashSet<Dot11AuthAlgorithm>();

            var elements = ParseInformationElements(inInformationElement);
            foreach (var element in elements)
            {
                // RSN
                if (element.Id == 48)
                {
                    authAlgos.UnionWith(ParseRsnElement(element.Data.ToArray()));
                }

                // WPA1
                if (element.Id == 221)
                {
                    authAlgos.UnionWith(ParseWpa1Element(element.Data.ToArray()));
                }
            }

            // A secured network with no recognised RSN or WPA element is reported as shared key.
            if (authAlgos.Count == 0 && isSecured)
            {
                authAlgos.Add(Dot11AuthAlgorithm.IEEE80211_SharedKey);
            }

            authAlgos.Add(fallback);

            return authAlgos;
        }

        /// <summary>
        /// frequency is in kHz, as Is2_4GHz and Is5GHz expect. Ids 42, 45 and 191 are the ERP, HT
        /// and VHT elements.
        /// </summary>
        public static ISet<Dot11PhyType> GetSupportedPhyTypes(byte[] inInformationElement, uint frequency, Dot11PhyType fallback)
        {
            var phyTypes = new HashSet<Dot11PhyType> { fallback };

            var elements = ParseInformationElements(inInformationElement);
            foreach (var element in elements)
            {
                // 802.11g
                if (element.Id == 42)
                {
                    phyTypes.Add(Dot11PhyType.ERP);
                }

                // 802.11n
                if (element.Id == 45)
                {
                    phyTypes.Add(Dot11PhyType.HT);
                }

                // 802.11ac
                if (element.Id == 191)
                {
                    phyTypes.Add(Dot11PhyType.VHT);
                }
            }

            // Dot11PhyType values 6 and above are ERP and newer. The band adds 802.11a on 5 GHz or
            // 802.11b on 2.4 GHz only when neither the fallback nor any element reached that
            // level.
            if (!phyTypes.Any(type => type >= Dot11PhyType.ERP))
            {
                if (ControlCenterExtensions.Is5GHz(frequency))
                {
                    phyTypes.Add(Dot11PhyType.OFDM);
                }

                if (ControlCenterExtensions.Is2_4GHz(frequency))
                {
                    phyTypes.Add(Dot11PhyType.HRDSSS);
                }
            }

            return phyTypes;
        }

        public class AppleInformationElement
        {
            public string DeviceID { get; set; }

            public string Name { get; set; }

            public string Manufacturer { get; set; }
            
            public string Model { get; set; }

            public AppleInformationElementFlags Flags { get; set; }
        }
        
        [Flags]
        public enum AppleInformationElementFlags
        {
             SupportsAirPlay                 = 0x00800000,
             AccessoryIsNotConfigured        = 0x00400000,
             SupportsMFiConfigurationV1      = 0x00200000,
             Reserved1                       = 0x00100000,

             Reserved2                       = 0x00080000,
             Reserved3                       = 0x00040000,

             SupportsWPS                     = 0x00020000,
             WPSIsActiveOnTheAccessory       = 0x00010000,

             SupportsAirPrint                = 0x00008000,
             Reserved4                       = 0x00004000,
             SupportsCarPlayOverWireless     = 0x00002000,
             ProvidesInternetAccess          = 0x00001000,
             Reserved5                       = 0x00000800,
             Reserved6                       = 0x00000400,
             Supports2point4GHzWiFiNetwork   = 0x00000200,
             Supports5GHzWiFiNetwork         = 0x00000100,
             Reserved7                       = 0x00000080,
             SupportsHomeKitAccessoryProtocolV1  = 0x00000040,
        }
        
        /// <summary>
        /// informationElement is always non-null and keeps whatever was parsed, even when false is
        /// returned.
        /// </summary>
        public static bool TryParseWacInformationElement(byte[] inInformationElement, out AppleInformationElement informationElement)
        {
            informationElement = new AppleInformationElement();
            if (inInformationElement == null)
            {
                return false;
            }

            var pointer = 0u;
            while (pointer < inInformationElement.Length)
            {
                if (pointer + 6 >= inInformationElement.Length)
                {
                    break;
                }

                var elementId = inInformationElement[pointer++];
                var length = inInformationElement[pointer++];
                var elementEnd = pointer + length;
                if (elementEnd > inInformationElement.Length)
                {
                    break;
                }

                // The check above leaves at least five bytes after the length byte, so these four
                // reads stay inside the array even when this element's body is shorter. They are
                // only used when the id also matches.
                var oui = $"{inInformationElement[pointer]:X02}{inInformationElement[pointer + 1]:X02}{inInformationElement[pointer + 2]:X02}";
                var typeId = inInformationElement[pointer + 3];

                if (elementId == 221 && oui == "00A040" && typeId == 0)
                {
                    var appleHomeKitPtr = pointer + 4;
                    // Nested fields are bounded by elementEnd rather than the array end, so a
                    // nested length cannot run into the next element.
                    while (appleHomeKitPtr + 2 <= elementEnd)
                    {
                        var elementType = inInformationElement[appleHomeKitPtr++];
                        var elementLength = inInformationElement[appleHomeKitPtr++];

                        if (appleHomeKitPtr + elementLength > elementEnd)
                        {
                            break;
                        }

                        if (elementType == 0)
                        {
                            // Up to three bytes, most significant first, fill bits 16 to 23, 8 to
                            // 15 and 0 to 7. Missing bytes leave zeros and extra bytes are
                            // ignored. Example: 40 02 00 gives 0x400200, which is
                            // AccessoryIsNotConfigured plus Supports2point4GHzWiFiNetwork.
                            uint flags = 0;
                            if (elementLength > 0)
                            {
                                flags |= (uint)inInformationElement[appleHomeKitPtr] << 16;
                            }
                            if (elementLength > 1)
                            {
                                flags |= (uint)inInformationElement[appleHomeKitPtr + 1] << 8;
                            }
                            if (elementLength > 2)
                            {
                                flags |= inInformationElement[appleHomeKitPtr + 2];
                            }

                            informationElement.Flags = (AppleInformationElementFlags)flags;
                        }
                        else if (elementType == 1)
                        {
                            informationElement.Name = Encoding.UTF8.GetString(inInformationElement, (int)appleHomeKitPtr, elementLength);
                        }
                        else if (elementType == 2)
                        {
                            informationElement.Manufacturer = Encoding.UTF8.GetString(inInformationElement, (int)appleHomeKitPtr, elementLength);
                        }
                        else if (elementType == 3)
                        {
                            informationElement.Model = Encoding.UTF8.GetString(inInformationElement, (int)appleHomeKitPtr, elementLength);
                        }
                        else if (elementType == 7 && elementLength >= 6)
                        {
                            // A field shorter than six bytes leaves DeviceID unset. Otherwise the
                            // first six bytes become colon-separated uppercase hex, such as
                            // 0A:1B:2C:3D:4E:5F.
                            informationElement.DeviceID = $"{inInformationElement[appleHomeKitPtr]:X02}:{inInformationElement[appleHomeKitPtr + 1]:X02}:{inInformationElement[appleHomeKitPtr + 2]:X02}:{inInformationElement[appleHomeKitPtr + 3]:X02}:{inInformationElement[appleHomeKitPtr + 4]:X02}:{inInformationElement[appleHomeKitPtr + 5]:X02}";
                        }

                        appleHomeKitPtr += (uint)elementLength;

                        if (appleHomeKitPtr >= inInformationElement.Length)
                        {
                            break;
                        }
                    }
                }

                pointer += length;
            }

            // True only when the element was found with the not-configured flag, a device id and a
            // name.
            return IsWACDevice(informationElement);
        }

        private static bool IsWACDevice(AppleInformationElement informationElement)
        {
            if ((informationElement.Flags & AppleInformationElementFlags.AccessoryIsNotConfigured) != AppleInformationElementFlags.AccessoryIsNotConfigured)
            {
                return false;
            }

            if (string.IsNullOrWhiteSpace(informationElement.DeviceID))
            {
                return false;
            }

            if (string.IsNullOrWhiteSpace(informationElement.Name))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Expects the RSN layout: version (must be 1), group cipher suite, pairwise count and
        /// list, then the AKM count and list. A short read before the AKM list returns an empty
        /// set.
        /// </summary>
        private static HashSet<Dot11AuthAlgorithm> ParseRsnElement(byte[] body)
        {
            var algos = new HashSet<Dot11AuthAlgorithm>();

            var pointer = 0;
            if (!TryReadUnsignedShort(body, ref pointer, out var version))
            {
                return algos;
            }

            if (version != 1)
            {
                return algos;
            }

            if (!TryReadUnsignedInt(body, ref pointer, out _))
            {
                // Ignore GroupSuite
                return algos;
            }

            //Pairwise proto
            if (!TryReadUnsignedShort(body, ref pointer, out var protos))
            {
                return algos;
            }

            // Each suite is four bytes, and a count of at most 65535 keeps 4 * protos from
            // overflowing an int.
            if (body.Length < pointer + 4 * protos)
            {
                return algos;
            }

            pointer += 4 * protos;

            if (!TryReadUnsignedShort(body, ref pointer, out var suites))
            {
                return algos;
            }

            // Guarantees the whole AKM list fits, so the per-suite reads below succeed.
            if (body.Length < pointer + 4 * suites)
            {
                return algos;
            }

            var i = 0;
            while (i++ < suites)
            {
                if (!TryReadOui(body, ref pointer, out var oui))
                {
                    break;
                }

                // 0x0FAC is OUI 00-0F-AC read in byte order. AKM types 1, 2 and 8 are 802.1X, PSK
                // and SAE.
                if (oui == 0x0FAC)
                {
                    if (!TryReadByte(body, ref pointer, out var type))
                    {
                        break;
                    }

                    switch (type)
                    {
                        case 1: algos.Add(Dot11AuthAlgorithm.RSNA); break;
                        case 2: algos.Add(Dot11AuthAlgorithm.RSNA_PSK); break;
                        case 8: algos.Add(Dot11AuthAlgorithm.WPA3_SAE); break;
                        default:
                            break;
                    }
                }
                else
                {
                    pointer += 1;
                }
            }

            // A well-formed RSN element with no recognised AKM is still reported as RSNA.
            if (algos.Count == 0)
            {
                algos.Add(Dot11AuthAlgorithm.RSNA);
            }

            return algos;
        }

        /// <summary>
        /// Only a vendor element with OUI 00-50-F2 and type 1 is parsed as WPA. Other vendor
        /// elements return an empty set and skip the RSNA default below.
        /// </summary>
        private static HashSet<Dot11AuthAlgorithm> ParseWpa1Element(byte[] body)
        {
            var algos = new HashSet<Dot11AuthAlgorithm>();

            var pointer = 0;
            if (!TryReadOui(body, ref pointer, out var oui))
            {
                return algos;
            }

            if (oui != 0x0050F2)
            {
                return algos;
            }

            if (!TryReadByte(body, ref pointer, out var type))
            {
                return algos;
            }

            if (type != 1)
            {
                return algos;
            }

            if (!TryReadUnsignedShort(body, ref pointer, out var version))
            {
                return algos;
            }

            if (version != 1)
            {
                return algos;
            }

            if (!TryReadUnsignedInt(body, ref pointer, out _))
            {
                // Ignore GroupSuite
                return algos;
            }

            //Pairwise proto
            if (!TryReadUnsignedShort(body, ref pointer, out var protos))
            {
                return algos;
            }

            if (body.Length < pointer + 4 * protos)
            {
                return algos;
            }

            pointer += 4 * protos;

            if (!TryReadUnsignedShort(body, ref pointer, out var suites))
            {
                return algos;
            }

            if (body.Length < pointer + 4 * suites)
            {
                return algos;
            }

            var i = 0;
            while (i++ < suites)
            {
                if (!TryReadOui(body, ref pointer, out var suiteOui))
                {
                    break;
                }

                if (suiteOui == 0x0050F2)
                {
                    if (!TryReadByte(body, ref pointer, out var suiteType))
                    {
                        break;
                    }

                    switch (suiteType)
                    {
                        case 1: algos.Add(Dot11AuthAlgorithm.WPA); break;
                        case 2: algos.Add(Dot11AuthAlgorithm.WPA_PSK); break;
                        default:
                            break;
                    }
                }
                else
                {
                    pointer += 1;
                }
            }

            if (algos.Count == 0)
            {
                algos.Add(Dot11AuthAlgorithm.RSNA);
            }

            return algos;
        }

        /// <summary>
        /// These readers return false without moving index when too few bytes remain.
        /// </summary>
        private static bool TryReadByte(byte[] array, ref int index, out byte value)
        {
            value = 0;
            if (array.Length < index + 1)
            {
                return false;
            }

            value = array[index];
            index += 1;

            return true;
        }

        private static bool TryReadUnsignedShort(byte[] array, ref int index, out ushort value)
        {
            value = 0;
            if (array.Length < index + 2)
            {
                return false;
            }

            // Multi-byte fields are little endian, so bytes 01 00 read as version 1.
            value = (ushort)(array[index] | (array[index + 1] << 8));
            index += 2;

            return true;
        }

        private static bool TryReadOui(byte[] array, ref int index, out uint value)
        {
            value = 0;
            if (array.Length < index + 3)
            {
                return false;
            }

            // An OUI is read most significant byte first, so bytes 00 0F AC give 0x000FAC.
            value = ((uint)array[index] << 16) | ((uint)array[index + 1] << 8) | array[index + 2];
            index += 3;

            return true;
        }

        private static bool TryReadUnsignedInt(byte[] array, ref int index, out uint value)
        {
            value = 0;
            if (array.Length < index + 4)
            {
                return false;
            }

            value = array[index] | ((uint)array[index + 1] << 8) | ((uint)array[index + 2] << 16) | ((uint)array[index + 3] << 24);
            index += 4;

            return true;
        }

        public class WifiInformationElement
        {
            public int Id { get; set; }

            public ArraySegment<byte> Data { get; set; }
        }

    }
}
