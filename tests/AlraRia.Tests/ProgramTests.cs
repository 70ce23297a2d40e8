/*
 * Calls the program's non-public static Main through reflection with the given arguments and
 * captures what it writes to the console. The tests then check the exit code and the Enable and
 * Disable lines printed for a named adapter, for no arguments and for a malformed id.
 */
using System;
using System.IO;
using System.Management;
using System.Net.NetworkInformation;
using System.Reflection;
using Xunit;

namespace AlraRia.Tests
{
    // Program.Main runs against the WMI stand-in (stubs/System.Management): one adapter row for each
    // network interface of this machine, none of them Wi-Fi.
    public class ProgramTests
    {
        /// <summary>
        /// Console.Out is restored and the output read in finally, so a Main that throws still
        /// leaves the console as it was and still assigns the out value.
        /// </summary>
        private static int RunMain(out string output, params string[] args)
        {
            MethodInfo main = typeof(NetworkDiscovery).Assembly.GetType("AlraRia.Program").GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic);
            TextWriter previous = Console.Out;
            var writer = new StringWriter();
            Console.SetOut(writer);
            try
            {
                return (int)main.Invoke(null, new object[] { args });
            }
            finally
            {
                Console.SetOut(previous);
                output = writer.ToString();
            }
        }

        [Fact]
        public void NamedAdapterIsEnabledAgainAndExitsZero()
        {
            NetworkInterface loopback = Array.Find(NetworkInterface.GetAllNetworkInterfaces(), n => n.NetworkInterfaceType == NetworkInterfaceType.Loopback);
            Guid id = ManagementObjectSearcher.AdapterGuid(loopback.Id);

            Assert.Equal(0, RunMain(out string output, "-i", id.ToString()));
            Assert.Contains("Enable " + loopback.Name, output);
            Assert.DoesNotContain("Disable", output);
        }

        [Fact]
        public void NoWiFiAdapterExitsOne()
        {
            Assert.Equal(1, RunMain(out string output));
            Assert.DoesNotContain("Enable", output);
        }

        [Fact]
        public void MalformedGuidFailsBeforeAnyAdapter()
        {
            // Invoke wraps whatever Main throws in TargetInvocationException, so the
            // FormatException from the bad id arrives as its inner exception.
            var error = Assert.Throws<TargetInvocationException>(() => RunMain(out string output, "-i", "notaguid"));
            Assert.IsType<FormatException>(error.InnerException);
        }
    }
}
