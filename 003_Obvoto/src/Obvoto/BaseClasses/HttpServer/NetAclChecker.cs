/*
 * Reserves and releases HTTP URL ACL entries by running netsh through cmd.exe, and pairs a range
 * of reservations with a firewall rule through Firewall. AddAddress and DeleteAddress check their
 * arguments against a character list, build a netsh command line, start a hidden process with the
 * runas verb and wait for it to finish. DeleteAllAddressesForSubDir lists the current
 * reservations, collects the lines that match, then calls DeleteAddress for each one.
 * AddAddressRangeAndFirewallRule opens the firewall for the ports first and then reserves one URL
 * per port.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;

using System.Security.Principal;
using System.Reflection;
using System.Net;
using System.Windows;
using System.Security;

namespace Obvoto.BaseClasses.HttpServer
{
    public static class NetAclChecker
    {
        /// <summary>
        /// These are characters that cmd.exe treats specially: command separators, redirection, its
        /// escape character, quotes, variable expansion and line breaks.
        /// </summary>
        private static readonly char[] UnsafeCommandChars = new[] { '&', '|', '<', '>', '^', '"', '%', '\r', '\n' };

        private static bool IsSafeArgument(string value)
        {
            // Null passes this check. Any value containing a listed character fails it, and the
            // callers then return without running anything.
            return value == null || value.IndexOfAny(UnsafeCommandChars) < 0;
        }

        public static void AddAddress(string address)
        {
            // The BUILTIN\Users SID is translated to its local account name, so the name matches
            // whatever language the system uses.
            string localAccount = (new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null)).Translate(typeof(NTAccount)).ToString();
            AddAddress(address, "", localAccount);
        }

        public static void AddAddress(string address, string domain, string user)
        {
            if (!IsSafeArgument(address) || !IsSafeArgument(domain) || !IsSafeArgument(user))
                return;

            // With an empty domain only the user name is sent; for example, domain "D" and user
            // "U" give user=D\U.
            string cmdArguments =
                String.Format(@"/c netsh http add urlacl url={0} user={1}", address, String.IsNullOrEmpty(domain) ? user : domain + @"\" + user);


            string filename = "cmd.exe";
            ProcessStartInfo startInfo = new ProcessStartInfo(filename, cmdArguments)
            {
                Verb = "runas",
                CreateNoWindow = true,
                WindowStyle = ProcessWindowStyle.Hidden,
                UseShellExecute = true
            };
            try
            {
                // Failures to start or wait on the process are caught and ignored, so the caller
                // gets no sign of whether netsh succeeded.
                Process.Start(startInfo).WaitForExit();
            }
            catch (Exception e)
            {
            }
        }

        public static void DeleteAddress(string address)
        {
            if (!IsSafeArgument(address))
                return;

            string cmdArguments = String.Format(@"/c netsh http delete urlacl url={0}", address);
            const string filename = "cmd.exe";

            var startInfo = new ProcessStartInfo
            {
                FileName = filename,
                Verb = "runas",
                Arguments = cmdArguments,
                CreateNoWindow = true,
                WindowStyle = ProcessWindowStyle.Hidden,
                UseShellExecute = true
            };

            try
            {
                Process.Start(startInfo).WaitForExit();
            }
            catch (Exception e)
            {
            }
        }


        /* DeleteAllAddressesForSubDir
         * 
         * Deletes all addresses that contain the subfolder you are specifying
         * *** Use / not \ or \\ or % or %% because those all won't work.
         * */
        public static void DeleteAllAddressesForSubDir(string subDirectory)
        {
            if(String.IsNullOrEmpty(subDirectory))
                return;
            // The trailing slash makes the match end at the end of a path segment.
            subDirectory = subDirectory + @"/";
            string cmd = @"/c netsh http show urlacl";
            const string filename = "cmd.exe";
            var startInfo = new ProcessStartInfo
            {
                FileName = filename,
                Verb = "runas",
                Arguments = cmd,
                CreateNoWindow = true,
                WindowStyle = ProcessWindowStyle.Hidden,
                UseShellExecute = false, //Set this to false so that you can redirect output to a variavble not in cmdlines.
                RedirectStandardOutput = true //and this to redirect,. Both needed in this order.
            };
            Process process = new Process { StartInfo = startInfo };
            List<string> toDelete = new List<string>();
            process.Start();
            // All of the output is read before WaitForExit is called.
            while (!process.StandardOutput.EndOfStream)
            {
                string line = process.StandardOutput.ReadLine();
                if (!line.Contains(subDirectory))
                    continue;

                toDelete.Add(line);
            }
            process.WaitForExit();
            process.Dispose();
            foreach (string del in toDelete)
            {
                /* substring(indexOf(http) to end of str), with surrounding whitespace trimmed
                 */
                int startIndex = del.IndexOf("http");
                // The URL is taken from the first "http" on the line through to the end of the
                // line, then trimmed.
                string url = del.Substring(startIndex);
                DeleteAddress(url.Trim());

            }
        }

        /* AddAddressRangeAndFirewallRule
         * 
         * Reserves a range of addresses and opens a firewall rule for the ports.
         *
         * */
        public static void AddAddressRangeAndFirewallRule(int startport, int length, string subDirectory, string authorizedAppName, string groupName)
        {
            Firewall firew = new Firewall();
            firew.AuthorizedAppName = authorizedAppName;
            firew.GroupName = groupName;
            // The firewall rule is tied to the file of the assembly that contains NetAclChecker.
            firew.AuthorizedAppPath = typeof(NetAclChecker).Assembly.Location;
            firew.Description = "Cool";
            firew.OpenFirewall(Firewall.Rule.AllowInbound, startport, length);

            
            if (!String.IsNullOrEmpty(subDirectory))
            {
                // The slash is added so the reserved URLs end in a trailing slash.
                subDirectory = subDirectory + "/";
            }
            for (int i = startport; i < startport + length; i++)
            {
                UriBuilder ub = new UriBuilder(Uri.UriSchemeHttp, IPAddress.Any.ToString(), i, subDirectory);
                AddAddress(ub.ToString());
            }
        }

        public static void RemoveFirewallRule(string authorizedAppName, string groupName)
        {
            Firewall firew = new Firewall();
            // The rule to remove is picked out by the same app name and group name that were given
            // when it was opened.
            firew.RemoveRule(authorizedAppName, groupName);
        }
    }
}
