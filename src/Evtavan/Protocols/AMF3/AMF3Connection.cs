/*
 * Layers AMF3 object messaging over a Connection. Incoming bytes from OnDataReceived are pushed
 * into an AMF3Decoder, while a background thread repeatedly decodes whole objects and queues each
 * one as a task. PerformTask then raises OnObjectReceived for each object. Outgoing objects are
 * encoded and sent with a flush.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Evtavan.Protocols.AMF3
{
	/// <summary>
	/// An AMF3Connection is used to receive Objects decoded from AMF3 and to send Objects encoded in AMF3.
	/// </summary>
	public class AMF3Connection : ITaskProcessor
	{
		/// <summary>
		/// This delegate defines the data structure for the OnObjectReceived callback.
		/// </summary>
		public delegate void ObjectReceivedHandler(AMF3Connection amf3Connection, Object obj);
		/// <summary>
		/// This event is fired when AMF3Connection receives a new object.
		/// </summary>
		public event ObjectReceivedHandler OnObjectReceived;

		private const byte TASK_OBJECT = 1;

		public Connection connection;

		AMF3Encoder encoder;
		AMF3Decoder decoder;

		/// <summary>
		/// AMF3Connection encodes and decodes objects sent through an underlying Connection object.
		/// </summary>
		/// <param name="connection">An active Connection object.</param>
		public AMF3Connection (Connection connection) {
			this.connection = connection;
			connection.OnDataReceived += new Connection.DataReceivedHandler(Connection_OnDataReceived);

			encoder = new AMF3Encoder();
			decoder = new AMF3Decoder();

			// A background thread is used because Decode blocks until enough bytes arrive, and
			// being a background thread it cannot keep the process alive.
			Thread decodingThread = new Thread(new ThreadStart(DecodingThread));
			decodingThread.IsBackground = true;
			decodingThread.Start();
			// Interrupting wakes the thread from the decoder's wait, and the
			// ThreadInterruptedException ends the loop below.
			connection.OnConnectionClosed += c => decodingThread.Interrupt();
		}

		private void DecodingThread() {
			// keep on reading and decoding from the connection until it closes, this save waiting for each decode operation
			try {
				while (true) {
					TaskManager.AddTask(new Task(this, TASK_OBJECT, decoder.Decode()));
				}
			} catch (ThreadInterruptedException) {
			}
		}

		public void PerformTask (Task task)
		{
			switch(task.taskId) {
			case TASK_OBJECT:
				if (OnObjectReceived != null) OnObjectReceived.Invoke(this, task.data);
				break;
			}
		}

		private void Connection_OnDataReceived (Connection connection, byte[] data)
		{
      	decoder.AddData(data);
		}

		/// <summary>
		/// Sends a given object through the active connection. The object given must conform to the rules of encoding with AMF3.
		/// </summary>
		/// <param name="obj">Dictionary, List, Array, String, Int32, UInt32, DateTime, Double, Single, Boolean, or null</param>
        public void SendObject(Object obj)
        {
            // Encoding and sending run on the caller's thread; Connection.Send reports its
            // failures through OnError instead of throwing.
            byte[] data = encoder.Encode(obj);
            connection.Send(data, 0, data.Length, true);
        }
    }
}
