/*
 * These tests exercise the USB transport in three steps: packing a payload into packets, parsing
 * notification text that arrives in packets, and running the client against an in-memory device.
 * UsbRequestMessage splits a payload into numbered packets, and UsbResponseMessage joins them back
 * and reads the status from them. The last test gives the client a DeviceStream and sends requests
 * through CommunicationClient. The stream rebuilds each request from the reports written to it,
 * records it and queues a fixed reply. Pushed notifications go into the same queue, so the
 * client's reads return replies and notifications in the order they were queued.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using ControlCenter.Helper.Communication;
using ControlCenter.Helper.Communication.Usb;
using ControlCenter.Models;
using Xunit;

namespace ControlCenter.Tests
{
    /// <summary>
    /// The USB transport: the framing of messages into HID packets, the notifications that the
    /// firmware pushes, and the client over a device made of a stream.
    /// </summary>
    public class UsbTests
    {
        /// <summary>
        /// One packet, without the report id byte that the HID reports add in the last test.
        /// </summary>
        private const ushort PacketSize = 64;

        [Fact]
        public async Task MessageSplitIntoPacketsJoinsBackWithItsStatus()
        {
            // Six light objects, so the text is 162 characters long and needs more than one
            // packet.
            string text = "{\"lights\":[" + string.Join(",", Enumerable.Repeat("{\"on\":1,\"brightness\":42}", 6)) + "]}";
            byte[] payload = Encoding.UTF8.GetBytes(text);

            // A device answers with STAT where a request has CMD.
            var message = new UsbRequestMessage(PacketSize, UsbPacket.STAT_OK, payload);
            // A 64-byte packet carries at most 57 payload bytes, so the count is the payload
            // length divided by 57, rounded up: (162 + 56) / 57 = 3.
            Assert.Equal((payload.Length + 56) / 57, message.Packets.Count);
            for (int i = 0; i < message.Packets.Count; i++)
            {
                UsbPacket packet = message.Packets[i];
                Assert.Equal(UsbPacket.STX_OK, packet.STX);
                // SEQ counts from zero, and every packet carries the total count in RCNT.
                Assert.Equal(i, packet.SEQ);
                Assert.Equal(message.Packets.Count, packet.RCNT);
                // The ETX byte sits right after the payload, at offset HeaderLength + LEN.
                Assert.Equal(UsbPacket.ETX_OK, packet.Buffer[UsbPacket.HeaderLength + packet.LEN]);
            }
            // The last packet holds the remainder: 162 - 57 * 2 = 48 bytes.
            Assert.Equal(payload.Length - 57 * (message.Packets.Count - 1), message.Packets.Last().LEN);

            var response = new UsbResponseMessage(message.Packets);
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Equal(text, await response.ReadAsStringAsync());

            // The status byte alone decides the HTTP status, even with an empty payload.
            var notFound = new UsbResponseMessage(new UsbRequestMessage(PacketSize, UsbPacket.STAT_NOT_FOUND, new byte[0]).Packets);
            Assert.Equal(HttpStatusCode.NotFound, notFound.StatusCode);
            Assert.False(notFound.IsSuccessStatusCode);

            // A message that lacks a packet is refused.
            Assert.Throws<ArgumentOutOfRangeException>(() => new UsbResponseMessage(message.Packets.Take(2).ToList()));
        }

        /// <summary>
        /// A request's payload is its method, path and body joined by spaces, and it is marked
        /// CMD_JSON.
        /// </summary>
        [Fact]
        public void RequestCarriesMethodPathAndBody()
        {
            var request = UsbRequestFactory.CreateJsonRequest(PacketSize, Endpoints.PutLights, "{\"numberOfLights\":1}");
            Assert.Equal(UsbRequestFactory.CMD_JSON, request.Packets[0].CMD);
            Assert.Equal("PUT /obvoto/lights {\"numberOfLights\":1}", request.GetCombinedStringPayload());
        }

        /// <summary>
        /// The method is accepted in lower case and may be followed by several spaces, and a
        /// missing body gives "". DELETE, a path outside /obvoto and a leading space are all
        /// refused.
        /// </summary>
        [Theory]
        [InlineData("PUT /obvoto/lights/settings {\"brightness\":23, \"temperature\":3010}", true, "/obvoto/lights/settings", "{\"brightness\":23, \"temperature\":3010}")]
        [InlineData("get   /obvoto/lights", true, "/obvoto/lights", "")]
        [InlineData("DELETE /obvoto/lights {}", false, "", "")]
        [InlineData("PUT /other/lights {}", false, "", "")]
        [InlineData(" PUT /obvoto/lights {}", false, "", "")]
        public void NotificationIsParsedFromItsPackets(string notification, bool parsed, string path, string body)
        {
            // 20-byte packets, so that a notification spans several.
            var packets = new UsbRequestMessage(20, UsbPacket.STAT_NOTIFICATION, Encoding.UTF8.GetBytes(notification)).Packets;

            // On refusal both outputs are empty strings, as the cases above expect.
            Assert.Equal(parsed, UsbNotificationParser.TryParse(packets, out string relativePath, out string parsedBody));
            Assert.Equal(path, relativePath);
            Assert.Equal(body, parsedBody);
        }

        [Fact]
        public async Task ClientAnswersRequestsAndServesPushedNotifications()
        {
            // Each report holds one 64-byte packet plus a leading report id byte, so it is 65
            // bytes long.
            var device = new DeviceStream(PacketSize + 1);
            // The client's constructor is reached through reflection with non-public binding
            // flags. It gets the stream, 65 twice and a default CommunicationConfig.
            var client = (IClient)Activator.CreateInstance(typeof(UsbRequestMessage).Assembly.GetType("ControlCenter.Helper.Communication.Usb.UsbClient"),
                BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { device, PacketSize + 1, PacketSize + 1, new CommunicationConfig() }, null);
            try
            {
                var communication = new CommunicationClient(client);
                var info = await communication.SendAsync(Endpoints.GetAccessoryInfo);
                // The body is empty, so the text ends with the space that separates it from the
                // path.
                Assert.Equal("GET /obvoto/accessory-info ", device.Requests.Single());
                Assert.True(info.Succeeded);
                // DeviceStream answers every complete request with the same accessory-info JSON.
                Assert.Equal("Obvoto Key Light Neo", info.Parse().ProductName);

                // Firmware that pushes is not polled.
                client.GetType().GetProperty("HasHidNotifications").SetValue(client, true);
                var lights = new TaskCompletionSource<Response<WiFiAccessoryLightsValues>>();
                // TrySetResult keeps a second notification from throwing once the task is
                // complete.
                communication.RegisterForNotifications(Endpoints.GetLights, r => { lights.TrySetResult(r); return Task.CompletedTask; }, () => false);
                device.Push("PUT /obvoto/lights {\"numberOfLights\":1,\"lights\":[{\"on\":1,\"brightness\":23,\"temperature\":250}]}");

                // This waits up to five seconds for the notification before the test fails.
                Assert.Same(lights.Task, await Task.WhenAny(lights.Task, Task.Delay(5000)));
                Assert.Equal((double?)23, lights.Task.Result.Parse().Values[0].Brightness);
                // Only the accessory-info request was written, so the lights came from the push
                // and not from a request for them.
                Assert.Single(device.Requests);
            }
            finally
            {
                // The client is disposed in finally, so this runs even when an assert fails.
                await client.DisposeAsync();
            }
        }

        /// <summary>
        /// A HID device as the client sees it: reports of a report id byte and one packet. It answers
        /// each request with accessory info and pushes what a test gives it.
        /// </summary>
        private sealed class DeviceStream : Stream
        {
            /// <summary>
            /// This length includes the report id byte.
            /// </summary>
            private readonly int _reportLength;
            /// <summary>
            /// Reports wait here for Read, in the order they were sent.
            /// </summary>
            private readonly BlockingCollection<byte[]> _reports = new BlockingCollection<byte[]>();
            /// <summary>
            /// This buffer collects the payload of a request across its packets until the last one
            /// arrives.
            /// </summary>
            private readonly MemoryStream _request = new MemoryStream();

            public DeviceStream(int reportLength) => _reportLength = reportLength;

            public ConcurrentQueue<string> Requests { get; } = new ConcurrentQueue<string>();

            public void Push(string notification) => Send(UsbPacket.STAT_NOTIFICATION, notification);

            private void Send(byte stat, string text)
            {
                // Each packet is one byte shorter than a report, which leaves room for the report
                // id.
                foreach (UsbPacket packet in new UsbRequestMessage((ushort)(_reportLength - 1), stat, Encoding.UTF8.GetBytes(text)).Packets)
                {
                    // A zero report id is put in front of each packet.
                    _reports.Add(new byte[] { 0 }.Concat(packet.Buffer).ToArray());
                }
            }

            /// <summary>
            /// Each call holds one report. The report id at offset is skipped, and the rest is
            /// copied in as a packet.
            /// </summary>
            public override void Write(byte[] buffer, int offset, int count)
            {
                var packet = new UsbPacket((ushort)(count - 1));
                Array.Copy(buffer, offset + 1, packet.Buffer, 0, count - 1);
                // Only the payload bytes are kept: LEN bytes after the header.
                _request.Write(packet.Buffer, UsbPacket.HeaderLength, packet.LEN);
                // The packet with SEQ equal to RCNT - 1 is the last one. Only then is the request
                // recorded, the buffer cleared and one reply queued.
                if (packet.SEQ + 1 == packet.RCNT)
                {
                    Requests.Enqueue(Encoding.UTF8.GetString(_request.ToArray()));
                    _request.SetLength(0);
                    Send(UsbPacket.STAT_OK, "{\"productName\":\"Obvoto Key Light Neo\",\"serialNumber\":\"NE01\"}");
                }
            }

            public override int Read(byte[] buffer, int offset, int count)
            {
                // A timeout of -1 waits without limit. TryTake returns false only after
                // CompleteAdding, once the queue is empty, and 0 then signals the end of the
                // stream.
                if (!_reports.TryTake(out byte[] report, -1))
                {
                    return 0;
                }
                Array.Copy(report, 0, buffer, offset, report.Length);
                return report.Length;
            }

            /// <summary>
            /// CompleteAdding wakes a Read that is waiting, and that Read then returns 0.
            /// </summary>
            protected override void Dispose(bool disposing) => _reports.CompleteAdding();

            public override bool CanRead => true;
            public override bool CanSeek => false;
            public override bool CanWrite => true;
            public override long Length => throw new NotSupportedException();
            public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
            public override void Flush() { }
            public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
            public override void SetLength(long value) => throw new NotSupportedException();
        }
    }
}
