using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;

namespace Evtavan.Core
{
	/// <summary>
	/// Connected event arguments.
	/// </summary>
	internal class ConnectedEventArgs
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="Evtavan.Core.ConnectedEventArgs"/> class.
		/// </summary>
		public ConnectedEventArgs()
		{
		}
	}
}
