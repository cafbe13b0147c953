/*
 * Resolves the machine's own host name through DNS and returns the first IPv4 address listed,
 * skipping IPv6 entries and throwing if there is no IPv4 address.
 */
using System.Net;
using System.Net.Sockets;

namespace box
{
    public static class Net
    {
        public static string GetLocalIPAddress()
        {
            var host = Dns.GetHostEntry(Dns.GetHostName());
            foreach (var ip in host.AddressList)
            {
                if (ip.AddressFamily == AddressFamily.InterNetwork)
                {
                    return ip.ToString();
                }
            }
            throw new System.Exception("No network adapters with an IPv4 address in the system!");
        }
    }
}
