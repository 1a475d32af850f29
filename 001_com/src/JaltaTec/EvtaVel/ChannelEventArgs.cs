using System;
using System.Diagnostics;
using System.Net.Sockets;

namespace JaltaTec.EvtaVel
{
	/// <summary>
	/// This class contains channel error information.
	/// </summary>
	public class ChannelEventArgs : EventArgs
	{
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private Categories cat;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		internal int errorNumber;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		internal string messageText;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private DateTime timestamp;

		/// <summary>
		/// Constructs a ChannelEventArgs class with a SocketException content.
		/// </summary>
		/// <param name="sockEx">SocketException thrown by Socket class.</param>
		internal ChannelEventArgs(SocketException sockEx)
		{
			// Socket errors keep the socket's own message and its error code, shown in Message by
			// the SOCKET branch.
			cat = Categories.SOCKET;
			messageText = sockEx.Message;
			errorNumber = sockEx.ErrorCode;
			// Timestamp is local time at construction, not when the event reaches subscribers.
			timestamp = DateTime.Now;
		}

		//===============================================
		/// <summary>
		/// Constructs a ChannelEventArgs class with a Code error content.
		/// </summary>
		/// <param name="errCode">An ERRORCODES value that represents the error.</param>
		internal ChannelEventArgs(ErrorCodes errCode)
		{
			// General errors carry only a code; messageText stays null, and the text comes from
			// the code in Message.
			cat = Categories.GENERAL;
			errorNumber = (int) errCode;
			timestamp = DateTime.Now;
		}

		//===============================================
		/// <summary>
		/// Constructs a ChannelEventArgs class with a custom content.
		/// </summary>
		/// <param name="mssg">The custom message describing the error.</param>
		internal ChannelEventArgs(String mssg)
		{
			// System errors carry only text; errorNumber stays 0, which ErrorCode reports and
			// which is not a code here.
			cat = Categories.SYSTEM;
			messageText = mssg;
			timestamp = DateTime.Now;
		}

		/// <summary>
		/// Gets the current implementation of the <see cref="Timestamp" />  property.
		/// </summary>
		/// <value>The current value of the <see cref="Timestamp" /> property.</value>
		public DateTime Timestamp
		{
			get
			{
				return timestamp;
			}
		}

		/// <summary>
		/// Gets the current implementation of the <see cref="Category" /> property.
		/// </summary>
		/// <value>The current value of the <see cref="Category" /> property.</value>
		public Categories Category
		{
			get
			{
				return cat;
			}
		}

		/// <summary>
		/// Gets the current implementation of the <see cref="ErrorCode" />  property.
		/// </summary>
		/// <value>The current value of the <see cref="ErrorCode" /> property.</value>
		public int ErrorCode
		{
			get
			{
				return errorNumber;
			}
		}

		/// <summary>
		/// Gets the current implementation of the <see cref="Message" />  property.
		/// </summary>
		/// <value>The current value of the <see cref="Message" /> property.</value>
		public String Message
		{
			get
			{
				// The text is built on each read from category and code, not stored.
				switch (cat)
				{
				case Categories.SYSTEM:
					return ResourceStrings2.Lookup(15251) + messageText;
				case Categories.GENERAL:
					switch (errorNumber)
					{
					case (int) ErrorCodes.DATATYPE_NOT_SUPPORTED:
						return ResourceStrings2.Lookup(823);
					case (int) ErrorCodes.TRANSACTION_TIMEOUT:
						return ResourceStrings2.Lookup(641);
					case (int) ErrorCodes.REGISTERING_SESSION:
						// This is the only listed code whose text includes the numeric code
						// between two fixed pieces.
						return ResourceStrings2.Lookup(532) + errorNumber.ToString() + ResourceStrings2.Lookup(442);
					case (int) ErrorCodes.ERROR_SOCKET_SEND:
						return ResourceStrings2.Lookup(356);
					case (int) ErrorCodes.ERROR_SOCKET_RECV:
						return ResourceStrings2.Lookup(1749);
					case (int) ErrorCodes.ERROR_PACKET_FRAMING:
						return ResourceStrings2.Lookup(1630);
					case (int) ErrorCodes.ERROR_INVALID_ROUTEPATH:
						return ResourceStrings2.Lookup(1587);
					case (int) ErrorCodes.ERROR_REPLY_EXCEEDS_BUFFER:
						return ResourceStrings2.Lookup(30689);
					case (int) ErrorCodes.ERROR_DUPLICATE_LABEL:
						return ResourceStrings2.Lookup(30655);
					case (int) ErrorCodes.ERROR_MB_PROTOCOL_ID:
						return ResourceStrings2.Lookup(30500);
					case (int) ErrorCodes.ERROR_TRANSACTION_ID:
						return ResourceStrings2.Lookup(30367);
					case (int) ErrorCodes.CIP_FORWARD_OPEN:
						return ResourceStrings2.Lookup(30304);
					case (int) ErrorCodes.ERROR_REPLY_PACKET_LENGTH:
						return ResourceStrings2.Lookup(30165);
					case (int) ErrorCodes.CHECKSUM_ERROR:
						return ResourceStrings2.Lookup(30102);
					case (int) ErrorCodes.PACKET_FRAMING_ERROR:
						return ResourceStrings2.Lookup(29975);
					case (int) ErrorCodes.INVALID_COMM_SETTINGS:
						return ResourceStrings2.Lookup(29911);
					case (int) ErrorCodes.RECEIVED_PARTIAL_REPLY:
						return ResourceStrings2.Lookup(29851);
					case (int) ErrorCodes.ERROR_OPENING_PORT:
						return ResourceStrings2.Lookup(29771);
					case (int) ErrorCodes.ERROR_READING_PORT:
						return ResourceStrings2.Lookup(29748);
					case (int) ErrorCodes.ERROR_WRITING_PORT:
						return ResourceStrings2.Lookup(27536);
					case (int) ErrorCodes.SEQUENCE_ERROR:
						return ResourceStrings2.Lookup(27445);
					case (int) ErrorCodes.ISO_CONNECT_ERROR:
						return ResourceStrings2.Lookup(27315);
					case (int) ErrorCodes.GE_SRTP_SESSION_RESPONSE_TIMEOUT:
						return ResourceStrings2.Lookup(27015);
					case (int) ErrorCodes.INFO_SOCKET_CLOSED_BY_REMOTE_HOST:
						return ResourceStrings2.Lookup(26805);
					case (int) ErrorCodes.S7COMM_PROTOCOL_ID_NOT_SUPPORTED:
						return ResourceStrings2.Lookup(28354);
					default:
						// Codes with no matching case, such as values cast outside the enum, still
						// get a text with the number included.
						return ResourceStrings2.Lookup(28322) + errorNumber.ToString() + ResourceStrings2.Lookup(28240);
					}//switch
				case Categories.SOCKET:
					// The socket code is formatted with a format string taken from the lookup,
					// then joined with the socket's own message.
					return ResourceStrings2.Lookup(28197) + errorNumber.ToString(ResourceStrings2.Lookup(28097)) + ResourceStrings2.Lookup(28098) + messageText;
				default:
					// Unreachable for the three defined categories; only a category value cast
					// outside the enum reaches this branch.
					return messageText;
				}//switch
			}
		}

		/// <summary>
		/// ENUMERATIONS
		/// </summary>
		public enum Categories : int 
		{
			/// <summary>
			/// System error category.
			/// </summary>
			SYSTEM= 0, 
			/// <summary>
			/// General error category.
			/// </summary>
			GENERAL= 1,
			/// <summary>
			/// Socket error category.
			/// </summary>
			SOCKET= 2
		}
		/// <summary>
		/// Values are exposed as plain ints through ErrorCode and matched in Message, so
		/// renumbering an entry changes what callers and the message switch see.
		/// </summary>
		public enum ErrorCodes : int 
		{
			/// <summary>
			/// Datatype not supported.
			/// </summary>
			DATATYPE_NOT_SUPPORTED = 0, 
			/// <summary>
			/// Transaction timeout.
			/// </summary>
			TRANSACTION_TIMEOUT = 1, 
			/// <summary>
			/// Registered Session error.
			/// </summary>
			REGISTERING_SESSION = 2,
			/// <summary>
			/// Socket send error.
			/// </summary>
			ERROR_SOCKET_SEND = 3, 
			/// <summary>
			/// Socket receive error.
			/// </summary>
			ERROR_SOCKET_RECV = 4, 
			/// <summary>
			/// Framing error.
			/// </summary>
			ERROR_PACKET_FRAMING = 5, 
			/// <summary>
			/// Invalid Routepath error.
			/// </summary>
			ERROR_INVALID_ROUTEPATH = 6, 
			/// <summary>
			/// Reply exceeds buffer error.
			/// </summary>
			ERROR_REPLY_EXCEEDS_BUFFER = 7,
			/// <summary>
			/// Duplicate device label error.
			/// </summary>
			ERROR_DUPLICATE_LABEL = 8,
			/// <summary>
			/// Protocol Identifier expected for Modbus Message error.
			/// </summary>
			ERROR_MB_PROTOCOL_ID = 9,
			/// <summary>
			/// Transaction identifier mismatch error.
			/// </summary>
			ERROR_TRANSACTION_ID = 10,
			/// <summary>
			/// Error establishing CIP Routepath connection.
			/// </summary>
			CIP_FORWARD_OPEN = 11,
			/// <summary>
			/// Invalid Reply Packet Length error.
			/// </summary>
			ERROR_REPLY_PACKET_LENGTH = 12,
			/// <summary>
			/// Invalid checksum error.
			/// </summary>
			CHECKSUM_ERROR = 13,
			/// <summary>
			/// Framing error.
			/// </summary>
			PACKET_FRAMING_ERROR = 14,
			/// <summary>
			/// Invalid communication settings error.
			/// </summary>
			INVALID_COMM_SETTINGS = 15,
			/// <summary>
			/// Received a partial reply message error.
			/// </summary>
			RECEIVED_PARTIAL_REPLY = 16,
			/// <summary>
			/// Error opening serial port.
			/// </summary>
			ERROR_OPENING_PORT = 17,
			/// <summary>
			/// Error reading from serial port.
			/// </summary>
			ERROR_READING_PORT = 18,
			/// <summary>
			/// Error writing to serial port.
			/// </summary>
			ERROR_WRITING_PORT = 19,
			/// <summary>
			/// Sequence error.
			/// </summary>
			SEQUENCE_ERROR = 20,
			/// <summary>
			/// Error connecting to peer.
			/// </summary>
			ISO_CONNECT_ERROR = 21,
			/// <summary>
			/// GE SRTP session response timeout.
			/// </summary>
			GE_SRTP_SESSION_RESPONSE_TIMEOUT = 22,
			/// <summary>
			/// Socket was closed by remote host.
			/// </summary>
			INFO_SOCKET_CLOSED_BY_REMOTE_HOST= 23,
			/// <summary>
			/// S7Comm protocol identifier not supported.
			/// </summary>
			S7COMM_PROTOCOL_ID_NOT_SUPPORTED = 24
		} //ERRORCODES enum

	} //ChannelEventArgs class
}
