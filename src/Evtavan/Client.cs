/*
 * Opens one outgoing TCP connection and reports the result through TaskManager instead of on the
 * socket thread. Connect resolves the host and picks the first IPv6 address if IPv6 is reported,
 * else the first IPv4 address, then starts an asynchronous connect. ConnectedCallback wraps the
 * socket in a Connection, plain or secure depending on config.secureConfig, and queues a
 * TASK_CONNECTION task. PerformTask runs later on whichever thread drains the queue; it raises
 * OnConnected and only then starts reading. Each failure, including errors the Connection reports
 * later, is queued as a TASK_ERROR that carries a message string.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Security;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Evtavan
{
	public class Client: ITaskProcessor
	{
		public delegate void ConnectedHandler(Connection connection);
		public event ConnectedHandler OnConnected;
		public delegate void ErrorHandler(string error);
		public event ErrorHandler OnError;

		private const byte TASK_CONNECTION = 1;
		private const byte TASK_ERROR = 2;

		private Connection connection;
		/// <summary>
		/// True from the start of Connect until the callback succeeds or fails; together with
		/// connection it blocks repeated Connect calls.
		/// </summary>
		private bool connecting;

		ClientConfig config;

		public Client(ClientConfig config)
		{
			connecting = false;
			if (config == null) {
				this.config = new ClientConfig();
			}
			else {
				this.config = config;
			}
		}


		public void Connect(string host, int port)
		{
			// connection is never cleared in this class, so once one connect succeeds, later calls
			// do nothing.
			if (connection == null && !connecting) {
				connecting = true;
				try {
					// This call may not be needed in full IPv6 environment. Test on IPv6 only devices.
					IPSupport ipSupport = new IPSupport ();
					ipSupport.GetIPSupport (host);

					AddressFamily family = AddressFamily.Unspecified;
					if(ipSupport.IPv6Supported) {
						family = AddressFamily.InterNetworkV6;
					} else if (ipSupport.IPv4Supported) {
						family = AddressFamily.InterNetwork;
					}

					if (family != AddressFamily.Unspecified) {						
						IPAddress ipaddress = family == AddressFamily.InterNetwork? ipSupport.IPv4Addresses[0] : ipSupport.IPv6Addresses[0];
						Socket clientSocket = new Socket(family, SocketType.Stream, ProtocolType.Tcp);
						// realTime sets NoDelay, so small writes are sent at once instead of being
						// batched.
						clientSocket.NoDelay = config.realTime;
						IPEndPoint ipEndPoint = new IPEndPoint(ipaddress, port);
						clientSocket.BeginConnect(ipEndPoint, new AsyncCallback(ConnectedCallback), clientSocket);
					} else {
						connecting = false;
						TaskManager.AddTask(new Task(this, TASK_ERROR, "No " + family + " address found"));
					}
				} catch(Exception e) {
					connecting = false;
					TaskManager.AddTask(new Task(this, TASK_ERROR, e.Message)); 
				}
			}
		}

		void ConnectedCallback (IAsyncResult asyn)
		{
			try {
				Socket clientSocket = asyn.AsyncState as Socket;
				clientSocket.EndConnect(asyn);

				connection = config.secureConfig != null ? new Connection(clientSocket, config.secureConfig) : new Connection(clientSocket);
				connection.OnError += new Connection.ErrorHandler(connection_OnError);
				connecting = false;
				TaskManager.AddTask(new Task(this, TASK_CONNECTION, connection));
			}
			catch(Exception e) {
				connecting = false;
				TaskManager.AddTask(new Task(this, TASK_ERROR, e.Message)); 
			}
		}

		void connection_OnError (Connection connection, string error)
		{
			TaskManager.AddTask(new Task(this, TASK_ERROR, error));
		}

		public void PerformTask (Task task)
		{
			switch (task.taskId) {
			case TASK_CONNECTION:
				if (OnConnected != null)OnConnected.Invoke(task.data as Connection);
				// Reading starts only after OnConnected returns, so handlers attached there, such
				// as a TextConnection subscribing to OnDataReceived, receive the first bytes.
				connection.StartReading();
				break;
			case TASK_ERROR:
				if (OnError != null)OnError.Invoke(task.data as string);
				break;
			}
		}




	}
}
