using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

using JaltaTec.Util;

namespace JaltaTec.EvtaVel.AB.Legacy.Net
{
	/// <summary>
	/// Allen-Bradley legacy (PCCC) channel: PCCC requests to PLC-5, SLC 500 and MicroLogix controllers over
	/// the driver its Driver property names (EIP, ENI, CLX_GW or CSP).
	/// </summary>
	[Serializable]
	[LicenseProvider(typeof(ProductLicenseProvider))]
	public partial class Channel : EvtaVel.Channel
	{
		public Channel()
		{
			ValidateLicenseLocked(typeof(Channel), "7E571A35-700C-4B04-AE45-BDE75EC27BDA");

			if (Description.Length == 0)
			{
				Description = GetType().ToString().Substring("JaltaTec.EvtaVel.AB.Legacy.Net.".Length);
			}
		}

		protected Channel(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			ReadDevices(info, typeof(Device));
			try
			{
				driver = (Driver)info.GetValue("Driver", typeof(Driver));
			}
			catch (SerializationException) { }

			ValidateLicenseLocked(typeof(Channel), "61562264-217B-4B6E-8F6E-AE41E3E86A48");
		}

		#region Protocol settings and connection state

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private Driver driver = Driver.EIP;

		[NonSerialized]
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private TcpTransport transport = new TcpTransport(EipPort);

		[NonSerialized]
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private IPEndPoint currentEndPoint;

		[NonSerialized]
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private bool sessionRegistered;

		[NonSerialized]
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private uint sessionHandle;

		[NonSerialized]
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private ushort transactionNumber = DataHelper.LOWORD(DateTime.Now.Millisecond);

		private const int EipPort = 44818;
		private const int CspPort = 2222;

		/// <summary>
		/// Requestor id sent with Execute PCCC (0x4B): length 7, vendor id, serial number.
		/// </summary>
		private static readonly byte[] RequestorId = { 0x07, 0x4D, 0x00, 0x4A, 0x54, 0x45, 0x56 };

		[DefaultValue(Driver.EIP)]
		[Category("Channel Settings")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[Description("Gets or sets the network driver: EIP (EtherNet/IP, port 44818), CSP (port 2222), ENI (EtherNet/IP through a 1761-NET-ENI) or CLX_GW (through a ControlLogix gateway; RoutePath IP,1,slot[,A|B,node]).")]
		public Driver Driver
		{
			get { return driver; }
			set
			{
				if (driver == value) return;
				driver = value;
				ResetConnection();
			}
		}

		#endregion

		#region Transact

		internal override void Transact(IList<EvtaVel.Item> items, IList<Result> results, EvtaVel.Device device)
		{
			CheckTransact(typeof(Channel), items, results, device);
			TransactCore(items, null, results, device);
		}

		internal override async Task TransactAsync(IList<EvtaVel.Item> items, IList<Result> results, EvtaVel.Device device)
		{
			CheckTransact(typeof(Channel), items, results, device);
			await Task.Run(() => TransactCore(items, null, results, device)).ConfigureAwait(false);
		}

		internal override void Transact(IList<EvtaVel.Item> items, object[] values, IList<Result> results, EvtaVel.Device device)
		{
			CheckTransact(typeof(Channel), items, results, device);
			if (values == null) throw new ArgumentNullException("values");
			TransactCore(items, values, results, device);
		}

		internal override async Task TransactAsync(IList<EvtaVel.Item> items, object[] values, IList<Result> results, EvtaVel.Device device)
		{
			CheckTransact(typeof(Channel), items, results, device);
			if (values == null) throw new ArgumentNullException("values");
			await Task.Run(() => TransactCore(items, values, results, device)).ConfigureAwait(false);
		}

		/// <summary>
		/// The work behind the licence check: connect (and register a session), then one PCCC
		/// read or write per item. values == null reads.
		/// </summary>
		internal void TransactCore(IList<EvtaVel.Item> items, object[] values, IList<Result> results, EvtaVel.Device device)
		{
			Transactions++;
			Device legacyDevice = (Device)device;
			using (channelState.Lock())
			{
				// Values are loaded before the work, so an item that fails stays BAD when its
				// Values are read (the getter would load them as UNCERTAIN).
				foreach (EvtaVel.Item item in items)
					item?.LoadValues();
				try
				{
					ConnectToDevice(legacyDevice);
				}
				catch (Exception ex) when (ex is ChannelException || ex is DeviceException)
				{
					FailTransaction(ex, items, results, device);
					throw;
				}

				bool allGood = true;
				for (int i = 0; i < items.Count; i++)
				{
					Item item = (Item)items[i];
					if (item == null) continue;
					try
					{
						if (values == null)
							item.WriteValues(ReadItem(item, legacyDevice));
						else
							WriteItem(item, values[i], legacyDevice);
						results[i].ClearEvArgs();
					}
					catch (ItemException iex)
					{
						allGood = false;
						ItemEventArgs args = new ItemEventArgs(iex.Category, iex.ErrorCode);
						if (values == null) item.MarkBad();
						item.RaiseError(args, IsDisposed);
						results[i].SetEvArgs(args);
					}
					catch (ChannelException cex)
					{
						FailTransaction(cex, items, results, device);
						throw new DeviceException(new DeviceEventArgs(values == null ? DeviceEventArgs.ErrorCodes.ERROR_READ_ONE_OR_MORE_ITEMS : DeviceEventArgs.ErrorCodes.ERROR_WRITE_ONE_OR_MORE_ITEMS));
					}
					catch (DeviceException dex)
					{
						FailTransaction(dex, items, results, device);
						throw;
					}
					catch (Exception ex)
					{
						allGood = false;
						if (values == null) item.MarkBad();
						item.RaiseError(new ItemEventArgs(ex.Message), IsDisposed);
						results[i].SetSystemMessage(ex.Message);
					}
				}

				if (!allGood)
					throw new DeviceException(new DeviceEventArgs(values == null ? DeviceEventArgs.ErrorCodes.ERROR_READ_ONE_OR_MORE_ITEMS : DeviceEventArgs.ErrorCodes.ERROR_WRITE_ONE_OR_MORE_ITEMS));
			}
		}

		#endregion

		#region Connection

		/// <summary>
		/// Opens the TCP connection to the first part of the route path ("IP" or "IP:port"; the
		/// port defaults to 2222 for CSP and 44818 otherwise), then registers an EtherNet/IP session
		/// or opens a CSP connection once per socket.
		/// </summary>
		internal void ConnectToDevice(Device device)
		{
			string[] pathParts = device.RoutePath.Split(',');
			string ip = pathParts[0].Trim();
			if (ip.Length == 0 || (driver == Driver.CLX_GW) != (pathParts.Length > 1))
				throw new ChannelException(new ChannelEventArgs(ChannelEventArgs.ErrorCodes.ERROR_INVALID_ROUTEPATH));
			IPEndPoint ep = ParseEndPoint(ip, driver == Driver.CSP ? CspPort : EipPort);

			if (currentEndPoint != null && !currentEndPoint.Equals(ep))
				ResetConnection();
			if (!transport.IsConnected())
			{
				sessionRegistered = false;
				transport.Connect(ep, device.TimeoutConnect);
				currentEndPoint = ep;
			}
			if (sessionRegistered) return;

			if (driver == Driver.CSP)
			{
				transport.Write3(new RequestHeader(CommandCode.Standard, CommandCode2.Open, 0u).Bytes, device.TimeoutTransaction);
				ReceiveCsp(device, out sessionHandle);
			}
			else
			{
				// A Register Session request has the layout of its reply with session handle 0.
				SessionReply register = new SessionReply(new byte[8], 0u);
				transport.Write3(register.ToArray(), device.TimeoutTransaction);
				ReceiveEip(device, out sessionHandle);
			}
			sessionRegistered = true;
		}

		private void ResetConnection()
		{
			sessionRegistered = false;
			currentEndPoint = null;
			if (transport != null) transport.Close();
		}

		private byte[] Receive(int count, Device device)
		{
			byte[] buffer = new byte[count];
			if (count > 0 && transport.Read3(buffer, device.TimeoutTransaction) != count)
			{
				ResetConnection();
				throw new ChannelException(new ChannelEventArgs(ChannelEventArgs.ErrorCodes.INFO_SOCKET_CLOSED_BY_REMOTE_HOST));
			}
			return buffer;
		}

		/// <summary>
		/// Reads a 24-byte EtherNet/IP header and its data; a non-zero encapsulation status is a
		/// device error.
		/// </summary>
		private byte[] ReceiveEip(Device device, out uint session)
		{
			byte[] header = Receive(24, device);
			EipRequest reply = new EipRequest(header);
			byte[] data = Receive(reply.Length, device);
			uint status = BitConverter.ToUInt32(header, 8);
			if (status != 0)
				throw new DeviceException(new DeviceEventArgs(DeviceEventArgs.Categories.EIP, (int)status));
			session = reply.SessionHandle;
			return data;
		}

		/// <summary>
		/// Reads a 28-byte CSP header (big-endian) and its data; a non-zero status is a device error.
		/// </summary>
		private byte[] ReceiveCsp(Device device, out uint session)
		{
			EncapsulationHeader header = new EncapsulationHeader(Receive(EncapsulationHeader.HeaderLength, device));
			byte[] data = Receive(header.Length, device);
			if (header.Status != 0)
				throw new DeviceException(new DeviceEventArgs(DeviceEventArgs.Categories.AB_CSP, (int)header.Status));
			session = header.SessionHandle;
			return data;
		}

		#endregion

		#region PCCC

		/// <summary>
		/// Sends one PCCC command on the channel's driver and returns the reply's data (after CMD,
		/// STS and TNS). A reply status is an item error: STS, or 0xF000 | EXT STS when STS is 0xF0.
		/// </summary>
		internal byte[] ExecutePccc(byte[] command, Device device)
		{
			byte[] reply;
			uint session;
			if (driver == Driver.CSP)
			{
				byte[] prefix = new byte[4];
				RequestHeader header = new RequestHeader(CommandCode.Standard, CommandCode2.ExecutePccc, sessionHandle);
				header.Offset = (ushort)(prefix.Length + command.Length);
				byte[] frame = new byte[RequestHeader.HeaderLength + prefix.Length + command.Length];
				Buffer.BlockCopy(header.Bytes, 0, frame, 0, RequestHeader.HeaderLength);
				Buffer.BlockCopy(command, 0, frame, RequestHeader.HeaderLength + prefix.Length, command.Length);
				transport.Write3(frame, device.TimeoutTransaction);
				byte[] body = ReceiveCsp(device, out session);
				int prefixLength = body.Length > 3 && body[3] == 1 ? 15 : 4;
				reply = new byte[Math.Max(0, body.Length - prefixLength)];
				Buffer.BlockCopy(body, body.Length - reply.Length, reply, 0, reply.Length);
			}
			else
			{
				byte[] request = new byte[6 + RequestorId.Length + command.Length];
				new byte[] { 0x4B, 0x02, 0x20, 0x67, 0x24, 0x01 }.CopyTo(request, 0);
				RequestorId.CopyTo(request, 6);
				command.CopyTo(request, 6 + RequestorId.Length);
				if (driver == Driver.CLX_GW)
					request = UnconnectedSend(request, device);

				byte[] frame = new byte[24 + 16 + request.Length];
				BitConverter.GetBytes((ushort)ServiceCode.SendRRData).CopyTo(frame, 0);
				BitConverter.GetBytes((ushort)(16 + request.Length)).CopyTo(frame, 2);
				BitConverter.GetBytes(sessionHandle).CopyTo(frame, 4);
				BitConverter.GetBytes((ushort)(device.TimeoutTransaction / 1000 + 1)).CopyTo(frame, 28);
				BitConverter.GetBytes((ushort)2).CopyTo(frame, 30);
				BitConverter.GetBytes((ushort)0xB2).CopyTo(frame, 36);
				BitConverter.GetBytes((ushort)request.Length).CopyTo(frame, 38);
				request.CopyTo(frame, 40);
				transport.Write3(frame, device.TimeoutTransaction);

				CipRequestPacket packet = new CipRequestPacket(ReceiveEip(device, out session));
				byte[] mr = packet.GetItem(1).Data;
				// Message Router reply: service | 0x80, 0, general status, extended status size (words)
				if (mr[2] != 0)
					throw new DeviceException(new DeviceEventArgs(DeviceEventArgs.Categories.AB_CIP, mr[3] > 0 ? mr[2] | (BitConverter.ToUInt16(mr, 4) << 8) : mr[2]));
				int position = 4 + mr[3] * 2;
				position += mr[position];
				reply = new byte[mr.Length - position];
				Buffer.BlockCopy(mr, position, reply, 0, reply.Length);
			}

			if (reply.Length < 4 || reply[0] != (command[0] | 0x40) || reply[2] != command[2] || reply[3] != command[3])
				throw new DeviceException(new DeviceEventArgs(DeviceEventArgs.Categories.AB_PCCC, 0x10));
			if (reply[1] != 0)
				throw new ItemException(new ItemEventArgs(ItemEventArgs.Categories.AB_PCCC, reply[1] == 0xF0 && reply.Length > 4 ? 0xF000 | reply[4] : reply[1]));
			byte[] data = new byte[reply.Length - 4];
			Buffer.BlockCopy(reply, 4, data, 0, data.Length);
			return data;
		}

		/// <summary>
		/// Wraps a request in an Unconnected Send (0x52) to the connection manager, routed by the
		/// route path after the IP: pairs of port (a number, or A/B for DH+ channels 2/3) and link.
		/// </summary>
		private static byte[] UnconnectedSend(byte[] request, Device device)
		{
			string[] pathParts = device.RoutePath.Split(',');
			List<byte> route = new List<byte>();
			for (int i = 1; i < pathParts.Length; i++)
			{
				string part = pathParts[i].Trim().ToUpper();
				route.Add(part == "A" ? (byte)2 : part == "B" ? (byte)3 : Byte.Parse(part));
			}
			if ((route.Count & 1) == 1) route.Add(0);

			List<byte> send = new List<byte>(new byte[] { 0x52, 0x02, 0x20, 0x06, 0x24, 0x01, 0x0A, 0x0E });
			send.AddRange(BitConverter.GetBytes((ushort)request.Length));
			send.AddRange(request);
			if ((request.Length & 1) == 1) send.Add(0);
			send.Add((byte)(route.Count / 2));
			send.Add(0);
			send.AddRange(route);
			return send.ToArray();
		}

		private ushort NextTransactionNumber()
		{
			return ++transactionNumber;
		}

		/// <summary>
		/// One address field of an SLC command: one byte, or 0xFF and a 16-bit value.
		/// </summary>
		private static void AddField(List<byte> command, int value)
		{
			if (value < 255)
			{
				command.Add((byte)value);
			}
			else
			{
				command.Add(0xFF);
				command.AddRange(BitConverter.GetBytes((ushort)value));
			}
		}

		private List<byte> NewCommand(byte function)
		{
			ushort tns = NextTransactionNumber();
			return new List<byte> { 0x0F, 0x00, DataHelper.LOBYTE(tns), DataHelper.HIBYTE(tns), function };
		}

		/// <summary>
		/// Bytes an item takes in the data table: whole words for bits, one word per element for a
		/// sub-element, else the file's element size.
		/// </summary>
		private static int ItemSize(Item item, out int unit)
		{
			TagAddress2 address = item.State;
			if (address.IsIndirect)
			{
				unit = 2;
				return (address.BitNumber + item.Elements + 15) / 16 * 2;
			}
			unit = address.HasSubElement ? 2 : address.ElementSize;
			return unit * item.Elements;
		}

		/// <summary>
		/// SLC 500 / MicroLogix protected typed logical command with three address fields (0xA2
		/// read, 0xAA write, 0xAB masked write). Its size is one byte: a larger item is refused.
		/// </summary>
		internal List<byte> SlcCommand(byte function, TagAddress2 address, int size)
		{
			if (size > 255)
				throw new ItemException(new ItemEventArgs(ItemEventArgs.ErrorCodes.DATA_BOUNDRY_EXCEEDED));
			List<byte> command = NewCommand(function);
			command.Add((byte)size);
			AddField(command, address.FileNumber);
			command.Add(address.FileTypeCode);
			AddField(command, address.Element);
			AddField(command, address.HasSubElement ? address.SubElement : 0);
			return command;
		}

		/// <summary>
		/// PLC-5 typed read (0x68) or typed write (0x67): packet offset, total elements and the
		/// logical binary address.
		/// </summary>
		internal List<byte> Plc5Command(byte function, Item item, int count)
		{
			List<byte> command = NewCommand(function);
			command.AddRange(BitConverter.GetBytes((ushort)0));
			command.AddRange(BitConverter.GetBytes((ushort)count));
			command.AddRange(RequestBuilder.BuildRequestBytes(item.State, 0, true));
			return command;
		}

		/// <summary>
		/// Reads an item's data from the PLC and decodes it into Elements values.
		/// </summary>
		internal object[] ReadItem(Item item, Device device)
		{
			int unit;
			int size = ItemSize(item, out unit);
			byte[] data;
			if (device.Model == Model.PLC5)
			{
				List<byte> command = Plc5Command(0x68, item, size / unit);
				command.AddRange(BitConverter.GetBytes((ushort)(size / unit)));
				byte[] reply = ExecutePccc(command.ToArray(), device);
				ElementInfo descriptor = new ElementInfo(reply, 0);
				data = new byte[reply.Length - descriptor.DescriptorSize];
				Buffer.BlockCopy(reply, descriptor.DescriptorSize, data, 0, data.Length);
			}
			else
			{
				data = ExecutePccc(SlcCommand(0xA2, item.State, size).ToArray(), device);
			}
			if (data.Length < size)
				throw new ItemException(new ItemEventArgs(ItemEventArgs.ErrorCodes.DATA_BOUNDRY_EXCEEDED));
			return DecodeValues(item.GetValueType(), data, item.Elements, item.State.BitNumber, device.Model);
		}

		/// <summary>
		/// Writes a value (one value, or an array of Elements values) to an item.
		/// </summary>
		internal void WriteItem(Item item, object value, Device device)
		{
			Type type = item.GetValueType();
			object[] values = (value is Array && !(value is string)) ? new object[((Array)value).Length] : new object[] { value };
			if (value is Array && !(value is string)) ((Array)value).CopyTo(values, 0);
			if (values.Length < item.Elements)
				throw new ItemException(new ItemEventArgs(ItemEventArgs.ErrorCodes.DATA_BOUNDRY_EXCEEDED));

			if (type == typeof(Boolean))
			{
				// Each bit is written on its own with a mask, leaving the other bits of the word.
				for (int i = 0; i < item.Elements; i++)
				{
					int bit = item.State.BitNumber + i;
					ushort mask = (ushort)(1 << (bit % 16));
					ushort bits = Convert.ToBoolean(values[i]) ? mask : (ushort)0;
					TagAddress2 address = new TagAddress2(item.State);
					if (bit / 16 > 0)
						address.AddToElement((short)(bit / 16));
					List<byte> command;
					if (device.Model == Model.PLC5)
					{
						// read-modify-write: AND mask, then OR mask
						command = NewCommand(0x26);
						command.AddRange(RequestBuilder.BuildRequestBytes(address, 0, true));
						command.AddRange(BitConverter.GetBytes((ushort)(bits == 0 ? ~mask : 0xFFFF)));
						command.AddRange(BitConverter.GetBytes(bits));
					}
					else
					{
						command = SlcCommand(0xAB, address, 2);
						command.AddRange(BitConverter.GetBytes(mask));
						command.AddRange(BitConverter.GetBytes(bits));
					}
					ExecutePccc(command.ToArray(), device);
				}
				return;
			}

			byte[] data = EncodeValues(type, values, item.Elements, device.Model);
			int unit;
			ItemSize(item, out unit);
			if (device.Model == Model.PLC5)
			{
				List<byte> command = Plc5Command(0x67, item, data.Length / unit);
				command.AddRange(Plc5Descriptor(item, unit, data.Length / unit));
				command.AddRange(data);
				ExecutePccc(command.ToArray(), device);
			}
			else
			{
				List<byte> command = SlcCommand(0xAA, item.State, data.Length);
				command.AddRange(data);
				ExecutePccc(command.ToArray(), device);
			}
		}

		/// <summary>
		/// PLC-5 type/size descriptor of an array of count elements: 0x9A 0x09 and the array size,
		/// then the element's type id (4 integer, 5 timer, 6 counter, 7 control, 8 float, 3 string)
		/// and size.
		/// </summary>
		private static byte[] Plc5Descriptor(Item item, int unit, int count)
		{
			byte typeId = 4;
			if (!item.State.HasSubElement)
			{
				switch (item.State.FileTypeCode)
				{
					case 134: typeId = 5; break;
					case 135: typeId = 6; break;
					case 136: typeId = 7; break;
					case 138: typeId = 8; break;
					case 141: typeId = 3; break;
				}
			}
			byte[] element = typeId > 7
				? new byte[] { 0x99, typeId, (byte)unit }
				: new byte[] { (byte)((typeId << 4) | 0x09), (byte)unit };
			int arraySize = element.Length + unit * count;
			byte[] descriptor = new byte[4 + element.Length];
			descriptor[0] = 0x9A;
			descriptor[1] = 9;
			BitConverter.GetBytes((ushort)arraySize).CopyTo(descriptor, 2);
			element.CopyTo(descriptor, 4);
			return descriptor;
		}

		/// <summary>
		/// Data-table bytes (little-endian words) to values of the item's type. Strings are ST
		/// elements: a length word and 82 packed characters.
		/// </summary>
		internal static object[] DecodeValues(Type type, byte[] data, int elements, int bitNumber, Model model)
		{
			object[] values = new object[elements];
			for (int i = 0; i < elements; i++)
			{
				if (type == typeof(Boolean))
				{
					int bit = bitNumber + i;
					values[i] = (BitConverter.ToUInt16(data, bit / 16 * 2) & (1 << (bit % 16))) != 0;
				}
				else if (type == typeof(Single))
					values[i] = BitConverter.ToSingle(data, i * 4);
				else if (type == typeof(Int32))
					values[i] = BitConverter.ToInt32(data, i * 4);
				else if (type == typeof(String))
				{
					object[] words = new object[41];
					for (int w = 0; w < words.Length; w++)
						words[w] = BitConverter.ToInt16(data, i * 84 + 2 + w * 2);
					int length = Math.Min(Math.Max((int)BitConverter.ToInt16(data, i * 84), 0), 82);
					values[i] = Item.UnpackAsciiData(words, model).Substring(0, length);
				}
				else if (type == typeof(Data.Timer))
					values[i] = new Data.Timer(data, 0, i, model);
				else if (type == typeof(Data.Counter))
					values[i] = new Data.Counter(data, 0, i, model);
				else if (type == typeof(Data.Control))
					values[i] = new Data.Control(data, 0, i, model);
				else
					values[i] = BitConverter.ToInt16(data, i * 2);
			}
			return values;
		}

		/// <summary>
		/// Values to data-table bytes, the reverse of DecodeValues.
		/// </summary>
		internal static byte[] EncodeValues(Type type, object[] values, int elements, Model model)
		{
			List<byte> data = new List<byte>();
			for (int i = 0; i < elements; i++)
			{
				object value = values[i];
				if (type == typeof(Single))
					data.AddRange(BitConverter.GetBytes(Convert.ToSingle(value)));
				else if (type == typeof(Int32))
					data.AddRange(BitConverter.GetBytes(Convert.ToInt32(value)));
				else if (type == typeof(String))
				{
					string text = Convert.ToString(value);
					if (text.Length > 82) text = text.Substring(0, 82);
					data.AddRange(BitConverter.GetBytes((short)text.Length));
					foreach (short word in Item.PackAsciiData(text.PadRight(82, '\0'), model))
						data.AddRange(BitConverter.GetBytes(word));
				}
				else if (type == typeof(Data.Timer))
					data.AddRange(((Data.Timer)value).ToBytes());
				else if (type == typeof(Data.Counter))
					data.AddRange(((Data.Counter)value).ToBytes());
				else if (type == typeof(Data.Control))
					data.AddRange(((Data.Control)value).ToBytes());
				else
					data.AddRange(BitConverter.GetBytes(Convert.ToInt16(value)));
			}
			return data.ToArray();
		}

		#endregion

		protected override void Dispose(bool disposing)
		{
			if (disposing && transport != null)
				transport.Close();
			base.Dispose(disposing);
		}

		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			WriteDevices(info, typeof(Device));
			info.AddValue("Driver", driver, typeof(Driver));
		}
	}
}
