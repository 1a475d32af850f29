using System;

namespace JaltaTec.EvtaVel
{
	/// <summary>
	/// The encapsulation command of a request and the session it belongs to.
	/// </summary>
	class CipService
	{
		internal ServiceCode Command;
		internal uint Session;

		internal CipService(ServiceCode command) : this(command, 0) { }

		internal CipService(ServiceCode command, uint session)
		{
			Command = command;
			Session = session;
		}
	}

	/// <summary>
	/// One EtherNet/IP encapsulation packet: the 24-byte header (command, length, session, status,
	/// context, options), then the command data. Requests carrying a CIP message build their
	/// common packet format body at construction: unconnected (SendRRData, optionally wrapped in an
	/// Unconnected Send along a route) or connected (SendUnitData with connection id and sequence).
	/// </summary>
	class CipRequest : ByteWriterBase
	{
		internal const int HeaderSize = 24;

		// Number of bytes to send once the packet is complete.
		internal int _nextPosition;

		private uint connectionId;

		internal CipRequest(CipService service) : base(HeaderSize)
		{
			AppendBytes((ushort)service.Command);
			AppendBytes((ushort)0);				// length, set by WriteTable
			AppendBytes(service.Session);
			AppendBytes((uint)0);				// status
			AppendBytes((ulong)0);				// sender context
			AppendBytes((uint)0);				// options
		}

		/// <summary>
		/// A connected request on the given connection; its body comes with addTransaction.
		/// </summary>
		internal CipRequest(CipService service, uint connectionId) : this(service)
		{
			this.connectionId = connectionId;
		}

		/// <summary>
		/// An unconnected request; with a route (port/slot bytes) it is wrapped in an Unconnected
		/// Send to the Connection Manager.
		/// </summary>
		internal CipRequest(CipService service, ItemRequest request, byte[] routePath) : this(service)
		{
			AppendBytes((uint)0);				// interface handle
			AppendBytes((ushort)0);				// timeout
			byte[] message = request.GetBytes();
			PathWriter data = new PathWriter(PathWriter.ItemType.UnconnectedData);
			if (routePath != null)
			{
				data.AddByte(0x52);
				data.AddByte(2);
				data.AddByte(0x20);
				data.AddByte(6);
				data.AddByte(0x24);
				data.AddByte(1);
				data.AddByte(10);					// tick 1024 ms
				data.AddByte(5);					// 5 ticks
				data.AddUInt16((ushort)message.Length);
				data.AddBytes(message);
				if ((message.Length & 1) == 1)
					data.AddByte(0);
				data.AddByte((byte)(routePath.Length / 2));
				data.AddByte(0);
				data.AddBytes(routePath);
			}
			else
			{
				data.AddBytes(message);
			}
			RoutePathBuilder2 cpf = new RoutePathBuilder2();
			cpf.Add(new PathWriter(PathWriter.ItemType.Null));
			cpf.Add(data);
			WriteBytes(cpf.GetBytes());
			WriteTable();
		}

		/// <summary>
		/// A connected request carrying one message.
		/// </summary>
		internal CipRequest(CipService service, ItemRequest request, uint connectionId, ushort sequence) : this(service, connectionId)
		{
			AddConnected(request.GetBytes(), sequence);
		}

		/// <summary>
		/// Fills a connected request with the Multiple Service Packet built by the writer.
		/// </summary>
		internal void addTransaction(PacketWriter writer, ushort sequence)
		{
			AddConnected(writer.GetBytes(), sequence);
		}

		private void AddConnected(byte[] message, ushort sequence)
		{
			AppendBytes((uint)0);				// interface handle
			AppendBytes((ushort)0);				// timeout
			PathWriter address = new PathWriter(PathWriter.ItemType.ConnectedAddress);
			address.AddUInt32(connectionId);
			PathWriter data = new PathWriter(PathWriter.ItemType.ConnectedData);
			data.AddUInt16(sequence);
			data.AddBytes(message);
			RoutePathBuilder2 cpf = new RoutePathBuilder2();
			cpf.Add(address);
			cpf.Add(data);
			WriteBytes(cpf.GetBytes());
			WriteTable();
		}

		/// <summary>
		/// Sets the length field to the bytes after the header.
		/// </summary>
		override internal void WriteTable()
		{
			ushort length = (ushort)(Length - HeaderSize);
			SetByte(2, JaltaTec.Util.DataHelper.LOBYTE(length));
			SetByte(3, JaltaTec.Util.DataHelper.HIBYTE(length));
			_nextPosition = Length;
		}
	}

	/// <summary>
	/// A received encapsulation packet; its common packet format starts after the header,
	/// interface handle and timeout (byte 30).
	/// </summary>
	class CipResponse
	{
		internal byte[] Bytes;
		private ResponseFrame frame;

		internal CipResponse(byte[] bytes)
		{
			Bytes = bytes;
			frame = new ResponseFrame(bytes, 30);
		}

		internal ResponseFrame Data => frame;
		internal ResponseFrame packet_data => frame;
	}

	/// <summary>
	/// The common packet format: an item count followed by the items.
	/// </summary>
	class RoutePathBuilder2
	{
		private System.Collections.Generic.List<PathWriter> items = new System.Collections.Generic.List<PathWriter>();

		internal void Add(PathWriter item)
		{
			items.Add(item);
		}

		internal byte[] GetBytes()
		{
			var bytes = new System.Collections.Generic.List<byte>();
			bytes.AddRange(BitConverter.GetBytes((ushort)items.Count));
			foreach (PathWriter item in items)
				bytes.AddRange(item.GetBytes());
			return bytes.ToArray();
		}
	}

	/// <summary>
	/// One common packet format item: type id, length, data.
	/// </summary>
	class PathWriter
	{
		internal enum ItemType : ushort
		{
			Null = 0x00,
			ConnectedAddress = 0xA1,
			ConnectedData = 0xB1,
			UnconnectedData = 0xB2
		}

		private ItemType type;
		private System.Collections.Generic.List<byte> data = new System.Collections.Generic.List<byte>();

		internal PathWriter(ItemType type)
		{
			this.type = type;
		}

		internal void AddByte(byte value)
		{
			data.Add(value);
		}

		internal void AddUInt16(ushort value)
		{
			data.AddRange(BitConverter.GetBytes(value));
		}

		internal void AddUInt32(uint value)
		{
			data.AddRange(BitConverter.GetBytes(value));
		}

		internal void AddBytes(byte[] values)
		{
			data.AddRange(values);
		}

		internal byte[] GetBytes()
		{
			var bytes = new System.Collections.Generic.List<byte>();
			bytes.AddRange(BitConverter.GetBytes((ushort)type));
			bytes.AddRange(BitConverter.GetBytes((ushort)data.Count));
			bytes.AddRange(data);
			return bytes.ToArray();
		}
	}
}
