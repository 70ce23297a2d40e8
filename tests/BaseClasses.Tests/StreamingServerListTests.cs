/*
 * Starts connection tests for 31 servers at a local address where nothing listens. It waits until
 * each has raised StatusChanged, then checks that every refused connect leaves ResponseMs at -1.
 */
using System.Linq;
using System.Threading;
using Obvoto.BaseClasses.Streaming;
using Xunit;

namespace BaseClasses.Tests
{
	public class StreamingServerListTests
	{
		[Fact]
		public void TestConnections_ProbesMoreServersThanSlots_AndARefusedConnectGivesNoTime()
		{
			// Nothing listens on this machine's RTMP port (1935), so each connect is refused at once.
			StreamingServerList servers = new StreamingServerList(Enumerable.Range(0, 31)
				.Select(i => new StreamingServer { name = "server " + i, url_template = "rtmp://127.0.0.1/live" }).ToList());
			// Counts down once per StatusChanged event; a server that reported twice would signal
			// once too often, and Signal throws when the count is already zero.
			CountdownEvent answered = new CountdownEvent(servers.Count);
			foreach (StreamingServer server in servers)
				server.StatusChanged += (s, e) => answered.Signal();

			servers.StartTestConnectionsOnce();

			Assert.True(answered.Wait(30000), "servers still unanswered: " + answered.CurrentCount);
			Assert.All(servers, server => Assert.Equal(-1, server.ResponseMs));
		}
	}
}
