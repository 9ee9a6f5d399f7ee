/*
 * Sorts a host's addresses into IPv4 and IPv6 lists; each Supported property only checks whether
 * its list is non-empty.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;

namespace Evtavan
{
	/// <summary>Resolves a host and tells which address families it can be reached on.</summary>
	public class IPSupport
	{
		public List<IPAddress> IPv4Addresses = new List<IPAddress>();
		public List<IPAddress> IPv6Addresses = new List<IPAddress>();

		public bool IPv4Supported { get { return IPv4Addresses.Count > 0; } }
		public bool IPv6Supported { get { return IPv6Addresses.Count > 0; } }

		public void GetIPSupport(string host)
		{
			// Clearing first means a repeated call reflects only the latest host.
			IPv4Addresses.Clear();
			IPv6Addresses.Clear();
			IPAddress literal;
			IPAddress[] addresses = IPAddress.TryParse(host, out literal) ? new[] { literal } : Dns.GetHostAddresses(host);
			foreach (IPAddress address in addresses) {
				if (address.AddressFamily == AddressFamily.InterNetwork) IPv4Addresses.Add(address);
				else if (address.AddressFamily == AddressFamily.InterNetworkV6) IPv6Addresses.Add(address);
			}
		}
	}
}
