/*
 * Wraps a connected socket as a plain or TLS byte stream, reads from it continuously and sends to
 * it under a write lock. Reads, errors and closing are never raised as events directly from the
 * I/O thread. Each is queued on TaskManager as a Task carrying an id and a payload, and
 * PerformTask turns that id back into the matching event. A constructor initializes the socket
 * and, when given a config, performs the TLS handshake synchronously. StartReading must then be
 * called to begin the receive loop.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Net.Security;
using System.Security;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Evtavan {
	public class Connection : ITaskProcessor {
		public delegate void ConnectionClosedHandler(Connection connection);
		public event ConnectionClosedHandler OnConnectionClosed;

		public delegate void DataReceivedHandler(Connection connection, byte[] data);
		public event DataReceivedHandler OnDataReceived;

		public delegate void ErrorHandler(Connection connection, string error);
		public event ErrorHandler OnError;

		/// <summary>
		/// Gets the address of remote endpoint connected to.
		/// </summary>
		/// <value>The remote end point.</value>
		public string RemoteEndPoint { get; private set; }

		/// <summary>
		/// Gets a value indicating whether this <see cref="Evtavan.Connection"/> is connected.
		/// </summary>
		/// <value><c>true</c> if connected; otherwise, <c>false</c>.</value>
		public Boolean Connected {
			get {
				// Reports the socket's last known state, so it can stay true until an operation on
				// the socket fails; an uninitialized connection has no socket and reports false.
				if (socket != null) return socket.Connected;
				else return false;
			}
		}

		/// <summary>
		/// One shared buffer receives every read; ReadCallback copies out the filled part before
		/// the next BeginRead overwrites it.
		/// </summary>
		private Byte[] receivingBuffer;
		private Socket socket;
		private Stream stream;

		private SecureClientConfig secureClientConfig;
		private SecureServerConfig secureServerConfig;

		/// <summary>
		/// Task ids shared by the methods that queue tasks and by PerformTask, which dispatches on
		/// them.
		/// </summary>
		private const Int32 TASK_DISCONNECTED = 1;
		private const Int32 TASK_DATA = 2;
		private const Int32 TASK_ERROR = 3;

		private const Int32 RECEIVING_BUFFER_SIZE = 1024;

		/// <summary>
		/// Object for locking the Stream.Write operation.
		/// </summary>
		private object writeSync = new object();

		internal Connection(Socket socket) {
			Initialize(socket);
		}
		
		/// <summary>
		/// Secure has no catch, so a failed handshake or an unreadable certificate throws out of
		/// this constructor; a socket that fails Initialize is left unsecured with no stream.
		/// </summary>
		internal Connection(Socket socket, SecureClientConfig secureConfig) {
			if (Initialize (socket)) { 
				this.secureClientConfig = secureConfig;
				Secure ();
			}
		}

		internal Connection (Socket socket, SecureServerConfig secureConfig)
		{
			if (Initialize (socket)) { 
				this.secureServerConfig = secureConfig;
				Secure ();
			}
		}


		/// <summary>
		/// Initializes the specified socket.
		/// </summary>
		/// <returns><c>true</c>, if successfull, <c>false</c> otherwise.</returns>
		/// <param name="socket">Socket.</param>
		private Boolean Initialize(Socket socket) {
			// Leaves socket and stream null, so Connected is false and Send and Close do nothing.
			if (socket == null || !socket.Connected) {
				RemoteEndPoint = string.Empty; 
				return false;
			} else {
				RemoteEndPoint = socket.RemoteEndPoint.ToString();
				receivingBuffer = new Byte[RECEIVING_BUFFER_SIZE];
				this.socket = socket;
				// The stream does not own the socket, so the socket is closed explicitly in
				// CloseSocket rather than through the stream.
				this.stream = new NetworkStream(socket, false);
				return true;
			}
		}

		/// <summary>
		/// Secure connection
		/// </summary>
		private void Secure() {
			if(this.secureClientConfig != null) {
				RemoteCertificateValidationCallback validationCallback = new RemoteCertificateValidationCallback(CertificateValidationCallback);
				// if validation callback is set, use custom, otherwise use callback above
				if(this.secureClientConfig.remoteCertificateValidationCallback != null) validationCallback = this.secureClientConfig.remoteCertificateValidationCallback;
				// Replaces the plain stream; all later reads and writes go through TLS, and
				// disposing the SslStream also disposes the inner NetworkStream.
				this.stream = new SslStream(this.stream, false, validationCallback);

				if(this.secureClientConfig.certificate != null) {
					X509Certificate2 clientCertificate = new X509Certificate2(this.secureClientConfig.certificate, this.secureClientConfig.password);
					X509Certificate2Collection clientCertificateCollection = new X509Certificate2Collection(new X509Certificate2[]{ clientCertificate });
					// SslProtocols.None leaves protocol choice to the operating system, and the
					// final false disables revocation checking.
					if((this.stream as SslStream) != null) (this.stream as SslStream).AuthenticateAsClient(this.secureClientConfig.targetHost, clientCertificateCollection, SslProtocols.None, false);
				} else {
					if((this.stream as SslStream) != null) (this.stream as SslStream).AuthenticateAsClient(this.secureClientConfig.targetHost);
				}
			} else if(this.secureServerConfig != null) {
				this.stream = new SslStream(this.stream, false, CertificateValidationCallback);
				// Certificate is a PKCS, but can contain certificate and private key.
				X509Certificate2 serverCertificate = new X509Certificate2(this.secureServerConfig.certificate, this.secureServerConfig.password);
				if((this.stream as SslStream) != null) (this.stream as SslStream).AuthenticateAsServer(serverCertificate, this.secureServerConfig.clientCertificateRequired, SslProtocols.None, false);
			}
        }

		/// <summary>
		/// Set the keep alive status
		/// </summary>
		/// <param name="value"></param>
		public void SetKeepAliveStatus(bool value) {
			socket.SetSocketOption (System.Net.Sockets.SocketOptionLevel.Socket, System.Net.Sockets.SocketOptionName.KeepAlive, value);
		}

		/// <summary>
		/// Callback method for certificate validation; accepts only certificates without policy errors
		/// </summary>
		bool CertificateValidationCallback(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
		{
			// For example, a client that sends no certificate to a server with
			// clientCertificateRequired false yields RemoteCertificateNotAvailable, which the next
			// line accepts; any other error is rejected.
			if (sslPolicyErrors == SslPolicyErrors.None) return true;
			// a server that does not require a client certificate accepts clients without one
			return secureServerConfig != null && !secureServerConfig.clientCertificateRequired && sslPolicyErrors == SslPolicyErrors.RemoteCertificateNotAvailable;
		}

		/// <summary>
		/// Closes the socket.
		/// </summary>
		private void CloseSocket() {
			try {
				socket.Close();
			}
			catch (Exception e) { LaunchErrorEvent("Connection.CloseSocket :: " + e.Message); }

			// Queued even when Close threw, so subscribers always get the disconnect; the
			// connection itself is the payload PerformTask passes on.
			TaskManager.AddTask(new Task(this, TASK_DISCONNECTED, this));
		}

		/// <summary>
		/// Launchs the error event.
		/// </summary>
		/// <param name="message">Message.</param>
		private void LaunchErrorEvent(String message) {
			TaskManager.AddTask(new Task(this, TASK_ERROR, message));
		}

		/// <summary>
		/// Begins the reading from the socket.
		/// </summary>
		private void BeginRead() {
			try {
				if (stream.CanRead) {
					// Only one read is outstanding at a time, because ReadCallback issues the next
					// BeginRead only after handling the current one.
					stream.BeginRead(receivingBuffer, 0, RECEIVING_BUFFER_SIZE, new AsyncCallback(ReadCallback), stream);
				}
			}
			catch (Exception e) {
				CloseSocket();
				LaunchErrorEvent("Connection.BeginRead :: " + e.Message); 
			}
		}

		/// <summary>
		/// Reads the callback.
		/// </summary>
		/// <param name="asyn">Asyn.</param>
		private void ReadCallback (IAsyncResult asyn) {
			Stream stream = asyn.AsyncState as Stream;
			try {
				Int32 read = stream.EndRead(asyn);
				// Zero bytes means the remote side finished sending, which ends the loop and
				// queues the disconnect.
				if (read == 0) CloseSocket();
				else {
					// For example, a 300-byte read yields a new 300-byte array, so queued data is
					// not changed by later reads into the shared buffer.
					Byte[] readBytes = new Byte[read];
					Buffer.BlockCopy(receivingBuffer, 0, readBytes, 0, read);
					TaskManager.AddTask(new Task(this, TASK_DATA, readBytes));
					BeginRead();
				}
			}
			catch (Exception e) {
				LaunchErrorEvent("Connection.ReadCallback :: " + e.Message);
				CloseSocket();
			}
		}

		internal void StartReading() {
			BeginRead();
		}

		/// <summary>
		/// Casts each payload back to the type its task id was queued with: bytes, an error string,
		/// or the connection.
		/// </summary>
		public void PerformTask(Task task) {
			switch (task.taskId) {
			case TASK_DATA:
				if (OnDataReceived != null) OnDataReceived.Invoke(this, task.data as Byte[]);
				break;
			case TASK_ERROR:
				if (OnError != null) OnError.Invoke(this, task.data as String);
				break;
			case TASK_DISCONNECTED:
				if (OnConnectionClosed != null) OnConnectionClosed.Invoke(task.data as Connection);
				break;
			}
		}

		/// <summary>
		/// Sends the specified data, starting at the specified index and with the specified length
		/// </summary>
		/// <param name="data">Data.</param>
		/// <param name="index">Index.</param>
		/// <param name="length">Length.</param>
		/// <param name="flush">If set to <c>true</c> flush.</param>
		public void Send (Byte[] data, Int32 index, Int32 length, Boolean flush = true) {
			// Sending on a closed or uninitialized connection silently does nothing, and write
			// failures surface only through OnError, never as exceptions to the caller.
			if (Connected) {
				try {
					// Serializes writes so concurrent Send calls cannot interleave bytes or
					// overlap writes on an SslStream.
					lock(writeSync) {
						if (stream.CanWrite) {
							stream.Write(data, index, length);
							if (flush) { stream.Flush(); }
						}
					}
				}
				catch (Exception e) {
					LaunchErrorEvent("Connection.Send :: " + e.Message);
				}
			}
		}

		/// <summary>
		/// Closes the connection.
		/// </summary>
		public void Close() {
			if (Connected) {
				try { 
					lock(writeSync) {
						// Takes the write lock so pending buffered data goes out before the
						// shutdown. The socket is only shut down here. Closing it and queueing the
						// disconnect happen when the pending read ends through ReadCallback's
						// zero-byte or error path.
						stream.Flush();
						socket.LingerState.Enabled = false;
						socket.Shutdown (SocketShutdown.Both);
					}
				}
				catch (Exception e) {
					LaunchErrorEvent("Connection.Close :: " + e.Message);
				}
			}
		}
	}
}
