using System;
using System.Text;
using System.Security.Cryptography;

namespace Evtavan.Protocols.Websockets {
	public class WebsocketConnection {
		public delegate void BinaryFrameHandler(WebsocketConnection websocket, byte type, bool fin, bool continuation, bool mask, byte[] data);
		public delegate void BinaryMessageHandler(WebsocketConnection websocket, byte[] message);
		public delegate void ErrorHandler(WebsocketConnection websocket, string error);
		public delegate void TextFrameHandler(WebsocketConnection websocket, byte type, bool fin, bool continuation, bool mask, string text);
		public delegate void TextMessageHandler(WebsocketConnection websocket, string message);
		public delegate void WebsocketConnectionClosedHandler(WebsocketConnection websocket);
		public delegate void WebsocketConnectionEstablishedHandler(WebsocketConnection websocket);

		private Connection connection = null;
		private TextConnection textConnection = null;
		private TextProtocol handshakeLines = new TextProtocol (Encoding.UTF8, "\r\n");

		private bool receivingRequest = false;

		private bool binaryMode = false;

		private byte state = 0;
		private int frameDataLength = 0;
		private byte[] frameData;
		private int frameDataIndex;
		private bool fin = false;
		private bool mask = false;
		private byte frameType = 0;
		private byte messageType = 0;
		private byte[] message;
		private bool closing = false;

		private string guid = "258EAFA5-E914-47DA-95CA-C5AB0DC85B11";
		private string secWebSocketKey = string.Empty;
		private string secWebSocketProtocol = string.Empty;
		private string handshakeStatus = null;
		private string secWebSocketAccept = string.Empty;
		private byte[] key = new byte[] { 0, 0, 0, 0 };

		private WebsocketMode mode;
		private bool isClient = false;
		private WebsocketConfig config;

		public WebsocketConnection(Connection connection, WebsocketMode mode, bool isClient, WebsocketConfig config = null) {
			textConnection = new TextConnection (connection, Encoding.UTF8, "\r\n");
			this.mode = mode;
			this.isClient = isClient;
			if (config == null) {
				this.config = new WebsocketConfig ();
			} else {
				this.config = config;
			}
			message = new byte[0];
			connection.OnDataReceived += Connection_OnDataReceived;
			this.connection = connection;
			if (isClient) {
				SendUpgradeRequest (this.config);
			}
		}

		public bool Connected { 
			get {
				return connection != null && connection.Connected && textConnection == null;
			}
		}

		public void Close() {
			if (Connected) {
				SendCloseFrame (1000);
			}
			connection.Close ();
		}

		#region Upgrading methods

		private void TextConnection_OnTextReceived (TextConnection textConnection, string text) {
			if (isClient) {
				this.OnStringReceived_client (text);
			} else {
				this.OnStringReceived_server (text);
			}
		}

		private void SendUpgradeRequest (WebsocketConfig wsConfig) {
			SendString ("GET " + wsConfig.path + " HTTP/" + wsConfig.httpVersion, false);
			SendString ("Host: " + wsConfig.host, false);
			SendString ("Upgrade: websocket", false);
			SendString ("Connection: Upgrade", false);
			SendString ("Sec-WebSocket-Key: " + wsConfig.websocketKey, false);
			SendString ("Origin: " + wsConfig.origin, false);
			SendString ("Sec-WebSocket-Protocol: " + wsConfig.protocol, false);
			SendString ("Sec-WebSocket-Version: " + wsConfig.websocketVersion, false);
			SendString (string.Empty, true);
		}

		#endregion

		#region Basic receiving and sending functionality

		public event BinaryMessageHandler OnBinaryMessage;
		public event TextMessageHandler OnTextMessage;
		public event BinaryFrameHandler OnBinaryFrame;
		public event TextFrameHandler OnTextFrame;
		public event ErrorHandler OnError;
		public event WebsocketConnectionEstablishedHandler OnWebsocketConnectionEstablished;
		public event WebsocketConnectionClosedHandler OnWebsocketConnectionClosed;

		private void SendString(string text, bool flush) {
			textConnection.SendText (text, flush);
		}

		internal void OnStringReceived_client (string str) {
			if (handshakeStatus == null) {
				handshakeStatus = str; // The reply's first line is its status line
			} else if (str.StartsWith ("Sec-WebSocket-Accept:", StringComparison.OrdinalIgnoreCase)) {
				secWebSocketAccept = str.Substring (str.IndexOf (':') + 1).Trim ();
			} else if (str.Length == 0) {
				string[] status = handshakeStatus.Split (new char[] { ' ' });
				string acceptValue = System.Convert.ToBase64String (SHA1.Create ().ComputeHash (Encoding.UTF8.GetBytes (config.websocketKey + guid)));
				if (status.Length > 1 && status[1] == "101" && secWebSocketAccept == acceptValue) {
					SwitchToBinary (); // First empty line denotes switch from text to binary protocol
				} else {
					if (OnError != null) {
						OnError.Invoke (this, "Upgrade reply without a 101 status or the right Sec-WebSocket-Accept");
					}
					connection.Close ();
				}
			}
		}

		private void SwitchToBinary() {
			binaryMode = true;
			state = 0;
			textConnection = null;
			connection.OnConnectionClosed += Connection_OnConnectionClosed;
			if (OnWebsocketConnectionEstablished != null) {
				OnWebsocketConnectionEstablished.Invoke (this);
			}
		}

		private void Connection_OnConnectionClosed (Connection connection) {
			connection.OnConnectionClosed -= Connection_OnConnectionClosed;
			if (OnWebsocketConnectionClosed != null) {
				OnWebsocketConnectionClosed.Invoke (this);
			}
		}

		private void Connection_OnDataReceived (Connection connection, byte[] data) {
			// The handshake is read a byte at a time, so frames that follow its end in the same read are kept
			int i = 0;
			for (; i < data.Length && textConnection != null; i++) {
				foreach (string line in handshakeLines.Decode (new byte[] { data [i] })) {
					TextConnection_OnTextReceived (textConnection, line);
				}
			}
			BinaryDataReceived (data [i..]);
		}

		internal void OnStringReceived_server (string str) {
			
			if (!receivingRequest) {
				if (str.StartsWith ("GET")) {
					receivingRequest = true;
				}
			} else if (str.Length == 0) {
				if (secWebSocketKey.Length > 0) {
					// Upgrade process is happening, it is a server
					string value = secWebSocketKey + guid;
					byte[] valueBytes = ASCIIEncoding.UTF8.GetBytes (value);
					byte[] acceptBytes = SHA1.Create ().ComputeHash (valueBytes);
					string acceptValue = System.Convert.ToBase64String (acceptBytes);
					SendString ("HTTP/1.1 101 Switching Protocols", false);
					SendString ("Connection: Upgrade", false);
					SendString ("Upgrade: websocket", false);
					SendString ("Sec-WebSocket-Accept: " + acceptValue, false);
					if (secWebSocketProtocol.Length > 0) {
						SendString ("Sec-WebSocket-Protocol: " + secWebSocketProtocol, false);
					}
					SendString (string.Empty, true);
					SwitchToBinary (); // Counting all of the received HTTP request has ended (and the response which has required a mutual agreement about the key)
				} else {
					if (OnError != null) {
						OnError.Invoke (this, "Upgrade attempt with no Sec-Websocket-Key defined");
					}
				}
			} else if (str.StartsWith ("Sec-WebSocket-Key: ")) {
				secWebSocketKey = str.Split (new char[] { ' ' })[1];
			} else if (str.StartsWith ("Sec-WebSocket-Protocol: ")) {
				secWebSocketProtocol = str.Split (new char[] { ' ', ',' })[1]; // the first protocol the client offers
			}
		}

		private void BinaryDataReceived(byte[] data) {
			int i = 0;

			if (binaryMode) {
				for (i = 0; i < data.Length && binaryMode; i++) {
					byte b = data [i];
					switch (state) {
						case 0:
							// The first byte contains the FIN bit, the Reserved bits and the Opcode
							fin = (b & 0x80) > 0;
							frameType = (byte) (b & 0x0F);
							if (frameType == 1 || frameType == 2) {
								// Only store the type of the first frame of a possibly multiframe message
								messageType = frameType;
							}
							state = 1;
							break;
						case 1:
							byte aux = b;
							// The second byte contains the mask flag and the payload length (or extended
							// payload length)
							if (aux > 127) {
								aux -= 128;
								mask = true;
							} else {
								mask = false;
							}
							if (aux < 126) {
								frameDataLength = aux;
								if (mask) {
									state = 12; // mask is set: the client must send a mask encription key
								} else if (frameDataLength == 0) {
									state = 0;
									frameData = new byte[0];
									ProcessFrame();
								} else {
									state = 16;
									frameDataIndex = 0;
									frameData = new byte[frameDataLength];
								}
							} else if (aux == 126) {
								state = 2; // frameDataLength > 125 and frameDataLength <= 65535 means that there are 2 bytes representing the new longer frameDataLength
							} else if (aux == 127) { // aux == 127
								frameDataLength = 0;
								state = 4; // frameDataLength > 65535 : the frameDataLength is represented in the next 8 bytes
							}
							break;
						case 2:
							// The first extended byte of Payload length
							frameDataLength = (int) b;
							state = 3;
							break;
						case 3:
							// The second extended byte of Payload length
							frameDataLength = (frameDataLength << 8) + (int)b;
							// Payload length is coded in an unsigned integer of 16 bits
							if (mask) {
								state = 12; // frameDataLength > 125 and mask is set: the client must send a mask encription key
							} else {
								state = 16;
								frameDataIndex = 0;
								frameData = new byte[frameDataLength];
							}
							break;
						case 4: case 5: case 6: case 7: case 8: case 9: case 10:
							// Payload length is coded in an unsigned integer of 64 bits
							if (frameDataLength > (int.MaxValue >> 8)) {
								RejectFrameLength ();
								return;
							}
							frameDataLength = (frameDataLength << 8) + (int)b;
							state++;
							break;
						case 11:
							if (frameDataLength > (int.MaxValue >> 8)) {
								RejectFrameLength ();
								return;
							}
							frameDataLength = (frameDataLength << 8) + (int)b;
							if (mask) {
								state = 12; // frameDataLength > 125 and mask is set: the client must send a mask encription key
							} else {
								state = 16;
								frameDataIndex = 0;
								frameData = new byte[frameDataLength];
							}
							break;
						case 12: case 13: case 14:
							key[state - 12] = b;
							state++;
							break;
						case 15:
							key[3] = b;
							if (frameDataLength == 0) {
								state = 0;
								frameData = new byte[0];
								ProcessFrame();
							} else {
								state = 16;
								frameDataIndex = 0;
								frameData = new byte[frameDataLength];
							}
							break;
						case 16:
							int length = Math.Min(data.Length - i, frameDataLength - frameDataIndex);
							Buffer.BlockCopy(data, i, frameData, frameDataIndex, length);
							frameDataIndex += length;
							i += length - 1;
							if (frameDataIndex >= frameDataLength) {
								state = 0;
								if (mask) {
									DecodeMessage();
								}
								ProcessFrame();
							}
							break;
					}
				}
			}
		}

		private void RejectFrameLength() {
			binaryMode = false;
			if (OnError != null) {
				OnError.Invoke (this, "Frame payload length exceeds the supported size");
			}
			connection.Close ();
		}

		private void DecodeMessage() {
			for (long i = 0; i < frameDataLength; i++) {
				frameData [i] = (byte)((int)frameData [i] ^ (int)key [i % 4]);
			}
		}

		private void ProcessMessage() {
			int messageOldLength = message.Length;
			if (frameData.Length > int.MaxValue - messageOldLength) {
				RejectFrameLength ();
				return;
			}
			Array.Resize<byte> (ref message, messageOldLength + frameData.Length);
			Buffer.BlockCopy (frameData, 0, message, messageOldLength, frameData.Length);
			if (fin) {
				// Entire message (which can be multiframe) has been received: let's send it to the application
				if (messageType == 1 && OnTextMessage != null) {
					string text = Encoding.UTF8.GetString (message);
					OnTextMessage (this, text);
				} else if (messageType == 2 && OnBinaryMessage != null) {
					OnBinaryMessage (this, message);
				}
			}
		}

		private void ProcessFrame () {

			switch (this.frameType) {
				case 0:// Continuation frame
				case 1:// Text frame
				case 2:// Binary frame
					// If we are dealing with a single frame message or a multiframe message, we must give to the upper application the received frame (or part of the message that this frame contains)
					if (this.mode == WebsocketMode.FRAME || this.mode == WebsocketMode.BOTH) {
						if (messageType == 1 && OnTextFrame != null) {
							OnTextFrame (this, messageType, fin, frameType == 0, mask, Encoding.UTF8.GetString (this.frameData));
						} else if (messageType == 2 && OnBinaryFrame != null) {
							OnBinaryFrame (this, messageType, fin, frameType == 0, mask, this.frameData);
						}
					}
					// If we are also using message assembling: in case of having received the last frame, the entire message received can be reassembled and sent to the upper application
					if (this.mode == WebsocketMode.MESSAGE || this.mode == WebsocketMode.BOTH) {
						if (frameType != 0) { // First frame of multiframe: just starting message
							message = new byte[0];
						}
						ProcessMessage ();
					}
					break;
				case 8:// Close frame
					if (closing) { // The client or server has already sent the close frame and the connection can be terminated because the received frame confirms the delivery of our message
						connection.Close ();
					} else {
						SendCloseFrame (1000);
					}
					break;
				case 9:// Ping frame
					SendFrame (10, true, false, isClient, this.frameData, 0, this.frameData.Length);
					break;
				case 10:// Pong frame
					break;
			}
		}

		#endregion

		#region Sending methods

		public void SendCloseFrame (int reason) {
			closing = true;
			SendFrame (8, true, false, isClient, new byte[] { (byte)(reason >> 8), (byte)reason }, 0, 2); // network byte order
		}

		public void SendPingFrame (string msg) {
			byte[] buf = Encoding.UTF8.GetBytes (msg);
			SendFrame (9, true, false, isClient, buf, 0, buf.Length);
		}

		public void SendBinaryFrame (bool fin, bool continuation, bool mask, byte[] data) {
			SendFrame (2, fin, continuation, mask, data, 0, data.Length);
		}

		public void SendTextFrame (bool fin, bool continuation, bool mask, string text) {
			byte[] data = Encoding.UTF8.GetBytes (text);
			SendFrame (1, fin, continuation, mask, data, 0, data.Length);
		}

		private void SendFrame (byte opcode, bool fin, bool continuation, bool mask, byte[] data, int offset, int length) {
			if (continuation) {
				opcode = 0;
			}
			if (fin) {
				opcode += 128;
			}
			byte[] payloadLengthArray = BitConverter.GetBytes (Convert.ToUInt64 (length));
			byte[] hdr;
			if (length < 126) {
				hdr = new byte[2];
				hdr [1] = payloadLengthArray [0];
			} else if (length < 65536) {
				hdr = new byte[4];
				hdr [1] = 126;
				hdr [2] = payloadLengthArray [1];
				hdr [3] = payloadLengthArray [0];
			} else {
				hdr = new byte[10];
				hdr [1] = 127;
				hdr [2] = payloadLengthArray [7];
				hdr [3] = payloadLengthArray [6];
				hdr [4] = payloadLengthArray [5];
				hdr [5] = payloadLengthArray [4];
				hdr [6] = payloadLengthArray [3];
				hdr [7] = payloadLengthArray [2];
				hdr [8] = payloadLengthArray [1];
				hdr [9] = payloadLengthArray [0];
			}
			hdr [0] = opcode;
			if (mask) {
				hdr [1] += 128;
			}
			connection.Send (hdr, 0, hdr.Length, true);

			if (mask) {
				byte[] maskArray = new byte[4];
				maskArray [0] = 0x00;
				maskArray [1] = 0x00;
				maskArray [2] = 0x00;
				maskArray [3] = 0x00;
				connection.Send (maskArray, 0, 4, true); // Mask is set to 0
			}
			connection.Send (data, offset, length, true);		
		}

		public void SendTextMessage (string text, int frameSize) { 
			byte[] data = Encoding.UTF8.GetBytes (text);
			SendMultiFrame (1, data, 0, data.Length, frameSize);
		}

		public void SendBinaryMessage(byte[] message, int offset, int size, int frameSize) {
			SendMultiFrame (2, message, offset, size, frameSize);
		}

		private void SendMultiFrame (byte opcode, byte[] data, int offset, int size, int frameSize) {
			int limit = offset + size;
			int pos = offset;
			bool continuation = false;
			while (pos < limit) {
				int length = frameSize;
				int remaining = limit - pos;
				if (remaining < frameSize) {
					length = remaining;
				}
				SendFrame (opcode, (remaining <= frameSize), continuation, isClient, data, pos, length);
				continuation = true;
				pos += frameSize;
			}
		}
		#endregion
	}
}
