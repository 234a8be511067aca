/*
 * Looks up the local machine's IPv4 addresses and their reverse-DNS host names. HostNames calls
 * GetIpAddresses and resolves each address in turn, so its order and length follow the address
 * list.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;

namespace Cysaren.WebAccessMvc.Classes
{
    public static class NetworkLib
    {
        public static IList<string> HostNames
        {
            get
            {
                IPAddress[] ipAddresses = GetIpAddresses();
                var hostNames = new List<string>();
                foreach (var ipAddress in ipAddresses)
                {
                    // One DNS query per address; a failing lookup throws and aborts the whole
                    // list.
                    var hostEntry = Dns.GetHostEntry(ipAddress);
                    hostNames.Add(hostEntry.HostName);
                }
                return hostNames;
            }
        }

        public static IPAddress[] GetIpAddresses()
        {
            // An empty name asks for the local host; the filter keeps IPv4 addresses and drops
            // IPv6.
            return Array.FindAll(Dns.GetHostEntry(string.Empty).AddressList,
                a => a.AddressFamily == AddressFamily.InterNetwork);
        }
    }
}
