/*
 * Accepts incoming TCP connections on one IPv4 endpoint and hands each one to the application
 * through TaskManager. The constructor creates and binds the socket, so a bad ip or a busy port
 * throws there. Start then listens and posts the first asynchronous accept. Each
 * NewConnectionCallback finishes one accept, posts the next one, and queues a TASK_CONNECTED task
 * holding a plain or secure Connection. PerformTask later raises OnClientConnected and then starts
 * reading. Errors are queued with the Exception itself and raised through OnError as
 * ErrorEventArgs.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.IO;
using System.Security;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;



namespace Evtavan
{
	public class Server : ITaskProcessor
	{
		public delegate void NewConnectionHandler(Connection connection);
		public event NewConnectionHandler OnClientConnected;

		public event ErrorEventHandler OnError;


		private Socket socket;

		private ServerConfig config;

		private const Byte TASK_CONNECTED = 1;
		private const Byte TASK_ERROR = 2;

		public Server (ServerConfig config) {
			if (config == null) {
				this.config = new ServerConfig();
			}
			else {
				this.config = config;
			}

			socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
			socket.Bind(new IPEndPoint(IPAddress.Parse(this.config.ip), this.config.port));
			}

		public void Start() {
			try {
				socket.Listen(config.connectionQueueSize);
				socket.BeginAccept(new AsyncCallback(NewConnectionCallback), null);

			}
			catch (Exception e) {
				TaskManager.AddTask(new Task(this, TASK_ERROR, e));
			}
		}

		void NewConnectionCallback(IAsyncResult asyn) {
			Socket socket = null;
			try {
                socket = this.socket.EndAccept(asyn);
            }
            catch (Exception e)
            {
                TaskManager.AddTask(new Task(this, TASK_ERROR, e));
            }
			// The next accept is posted before this socket is set up, and also when EndAccept
			// failed, so one bad accept does not end listening.
			try {
                this.socket.BeginAccept(new AsyncCallback(NewConnectionCallback), null);
				if (socket != null) {
					socket.NoDelay = config.realTime;
					Connection connection = config.secureConfig != null ? new Connection(socket, config.secureConfig) : new Connection(socket);
					TaskManager.AddTask(new Task(this, TASK_CONNECTED, connection));
				}

			}


			catch (Exception e) {
				TaskManager.AddTask(new Task(this, TASK_ERROR, e));
			}
		}

		public void PerformTask (Task task)
		{
			switch (task.taskId) {
			case TASK_CONNECTED:
				Connection connection = task.data as Connection;
				if (OnClientConnected != null)OnClientConnected.Invoke(connection);
				// Reading begins only after the handler returns, so the handler can attach
				// protocol wrappers first.
				connection.StartReading();
				break;
			case TASK_ERROR:
				if (OnError != null) OnError.Invoke( this, new ErrorEventArgs(task.data as Exception));
				break;
			}
		}

		public void Stop() {
			this.socket.Close();
		}
	}
}
